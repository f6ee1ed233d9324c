/*
 * Shows a centred popup with a title, body text and two buttons: one opens a given fleet on the
 * galaxy screen and the other closes the popup. The constructor places both buttons from the same
 * scaled 600 by 400 rectangle that it gives the base window. Input acts on mouse release and then
 * falls through to the base handler. Closing shrinks the window to its centre, and the buttons and
 * text are drawn only once the window is activated and no longer animating.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
	public class FleetOpenWindow : Window
	{
		public ColouredUIElement background;
		public ColouredUIElement goToButton, closeButton;

		private Fleet fleetover;
		private string title, text;

		public FleetOpenWindow(string title, string text, string buttonText, Fleet fleet)
			: base("Ship", GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300f), GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200f), (int)(Shared.uiScale * 600f), (int)(Shared.uiScale * 400f))
		{
			this.fleetover = fleet;
			this.title = title;
			this.text = text;

			// With uiScale 1 on a 1920 by 1080 screen this gives x=660, y=340, w=600, h=400.
			int x = GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300f);
			int y = GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200f);
			int w = (int)(Shared.uiScale * 600f);
			int h = (int)(Shared.uiScale * 400f);

			// The button sits on the bottom edge at 2/7 of the width (1200/7 = 171, so 831 in that
			// example) and is raised by its own height. The close button mirrors it at w minus
			// 171.
			goToButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", x + 2 * w / 7, y + h);
			goToButton.MoveBy(0, -goToButton.bounds.Height);
			goToButton.Centre();
			goToButton.AddText(10f, buttonText, new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);

			closeButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", x + (w - 2 * w / 7), y + h);
			closeButton.MoveBy(0, -closeButton.bounds.Height);
			closeButton.Centre();
			closeButton.AddText(10f, "Close", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);
		}

        public override int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif)
		{
			if (bounds.Contains(x, y))
			{
				if (click || leftmousedown || rightclick || rightmousedown)
				{
					Shared.interactedWithMenu = true;
				}
			}
			if (clickRelease && closeButton.bounds.Contains(x, y))
			{
				Close(200);
			}
			if (clickRelease && goToButton.bounds.Contains(x, y))
			{
				MainUI.researchMenu.Close();
				MainUI.coloniesMenu.Close();
				MainUI.diplomacyMenu.Close();
				MainUI.fleetMenu.Close();
				MainUI.menuMenu.Close();
				Shared.SwitchToGalaxyScreen();

				Game1.galaxyScreen.OpenFleet(fleetover);

				Close(GameOptions.timerWindowAnimationFrames);
			}

			return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
		}

		public override void Close(int frames)
		{
			// The target is a zero-size rectangle at the centre of the settled bounds, so the
			// window shrinks to a point. The local takes its values from this.finalBounds, not
			// from itself.
			Rectangle finalBounds = new Rectangle(this.finalBounds.Center.X, this.finalBounds.Center.Y, 0, 0);

			AnimateTo(frames, finalBounds);
			closing = true;
		}

		public override void Draw(Color white, Color uiColour)
		{
			base.Draw(white, uiColour);

			if (activated && !animating)
			{
				closeButton.Draw(0);
				goToButton.Draw(0);

				// The text box is inset by a tenth on each side, so 600 by 400 gives a 480 by 320
				// box. The body starts twice the title's measured height lower.
				Rectangle tempRect = new Rectangle(this.finalBounds.X + this.finalBounds.Width / 10, this.finalBounds.Y + this.finalBounds.Height / 10, this.finalBounds.Width - (this.finalBounds.Width / 10) * 2, this.finalBounds.Height - (this.finalBounds.Height / 10) * 2);
				Shared.DrawTextInBox(14f, title, tempRect, Color.White);
				tempRect.Offset(0, (int)(Shared.MeasureString(14f, title).Y * 2));
				Shared.DrawTextInBox(12f, text, tempRect, Color.White);
			}

		}



		#region Functions that should've been inherited from Window//but aren't

		/// <summary>
		/// These are hit tests against the current bounds, for a rectangle, a point or another
		/// window.
		/// </summary>
		public bool Intersects(Rectangle rectangle)
		{
			return bounds.Intersects(rectangle);
		}

		public bool Intersects(int x, int y)
		{
			return bounds.Contains(x, y);
		}

		public bool Intersects(Window windowIn)
		{
			return bounds.Intersects(windowIn.bounds);
		}

		#endregion

	}
}
