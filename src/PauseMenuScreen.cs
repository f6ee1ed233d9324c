/*
 * Pause popup with resume, instructions, feedback, bug-report and exit buttons. The constructor
 * lays the buttons out at an enlarged UI scale, HandleInput reacts to clicks and the Escape key,
 * and DrawUI dims the screens below before drawing the buttons. Exiting removes every screen
 * except the main menu and resets the main menu's launch flags and the mission state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
	internal class PauseMenuScreen : GameScreen
	{
		private bool first;

		private ColouredUIElement resumeButton;
        private ColouredUIElement exitButton;
        private ColouredUIElement helpButton;
        private ColouredUIElement feedbackButton;
        private ColouredUIElement reportButton;

		public PauseMenuScreen()
		{
			// Marked as a popup so the screen manager treats it as drawn over the screen beneath
			// it.
			IsPopup = true;

			first = true;

			// uiScale is raised by a quarter only while the buttons are built, so their positions
			// scale by 1.25: at uiScale 1, resume sits at (250, 375) and exit at (250, 750).
			float temp = Shared.uiScale;
			Shared.uiScale *= 1.25f;

			resumeButton = new ColouredUIElement("FleetCombat\\Close Button", (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 300));
			resumeButton.AddText(14f, "Resume Game", Color.White, Color.White);

            helpButton = new ColouredUIElement("FleetCombat\\Close Button", (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 450));
            helpButton.AddText(14f, "Instructions & Help", Color.White, Color.White);

            feedbackButton = new ColouredUIElement("FleetCombat\\Close Button", (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 500));
            feedbackButton.AddText(14f, "General Feedback!", Color.White, Color.White);

            reportButton = new ColouredUIElement("FleetCombat\\Close Button", (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 550));
            reportButton.AddText(14f, "Report a Bug", Color.White, Color.White);

            exitButton = new ColouredUIElement("FleetCombat\\Close Button", (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 600));
			exitButton.AddText(14f, "Exit to Main Menu", Color.White, Color.White);

            
			// Restoring the saved value keeps the enlarged scale from leaking into every other
			// screen.
			Shared.uiScale = temp;

            
		}

		public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
		{
			// Each button's check runs independently of the others, so every handler whose button
			// contains the click point runs.
			if (resumeButton.Contains(x, y) & click)
			{
				this.ScreenManager.RemoveScreen(this);
			}

			// Exit closes the dialog popup and any open tax window and resets the tutorial. It
			// then clears the main menu's launching and starting flags and the generation
			// progress, so a later new game starts from scratch.
			if (exitButton.Contains(x, y) & click)
			{
				ScreenManager.RemoveScreen(this);
				MainUI.dialogPopup.Close();

				TutorialPopup.Reset();

				MainMenuScreen.instance.justReOpened = true;
				if (MainUI.taxWindow.activated)
                {
					MainUI.taxWindow.Close();
                }
				
					// Every screen that is not a MainMenuScreen is removed, so only the main menu
					// remains afterwards.
					var screens = Game1.reference.screenManager.GetScreens();
					for (int i = 0; i < screens.Length; i++)
					{
						if(screens[i].GetType() != typeof(MainMenuScreen))
						Game1.reference.screenManager.RemoveScreen(screens[i]);
					}
					MainMenuScreen.instance.launchingGame = false;
					MainMenuScreen.instance.startingGame = false;
					MainMenuScreen.instance.justReOpened = true;
					Shared.generationProgress = 0;
					Level.ResetMission();
			}

			// Escape closes the popup in the same way as Resume.
			if (KeyboardHandler.IsKeyPressed(Keys.Escape))
			{
				ScreenManager.RemoveScreen(this);
			}

            // These three buttons open a web page through the operating system shell and leave the
            // popup open.
            if (click && reportButton.Contains(x, y))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://game-support.example/bugreportgalaxy2") { UseShellExecute = true });
            }

            if (click && feedbackButton.Contains(x, y))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://game-support.example/feedbackgalaxy2") { UseShellExecute = true });
            }

            if (click && helpButton.Contains(x, y))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://game-support.example/helpgalaxy2") { UseShellExecute = true });
            }

        }

		public override void DrawUI(ref GameTime gameTime)
		{
			// The backdrop's darkness follows the popup's transition and reaches two thirds of
			// full opacity when the popup is fully shown.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

			SpriteBatchXNA.Begin();

			resumeButton.Draw();
			exitButton.Draw();
            helpButton.Draw();
            feedbackButton.Draw();
            reportButton.Draw();

            SpriteBatchXNA.End();
		}
	}
}
