/*
 * Shows a centred popup with a title, body text, a Close button and an optional button that sends
 * the player to a chosen tab of a dropdown menu. Button placement, text layout and the
 * shrink-to-centre close match the fleet popup, but the action button is drawn and clickable only
 * when its text is non-empty. On release over it, the target menu's selected tab is set to the
 * stored panel index, the five main menus are closed and the target menu is flagged as opening.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
	public class MenuOpenWindow : Window
	{
		public ColouredUIElement background;
		public ColouredUIElement goToButton, closeButton;

        private object source;
		private int panel;
		private string title, text;

        /// <summary>
        /// This dropdown's selectedTab and openingMenu are written when the action button is
        /// released; panel is the tab index given to it.
        /// </summary>
        private MenuDropdown menu;

		public MenuOpenWindow(string title, string text, string buttonText, object sourceobject, MenuDropdown menu, int panel)
			: base("Ship", GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300f), GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200f), (int)(Shared.uiScale * 600f), (int)(Shared.uiScale * 400f))
		{
			this.panel = panel;
			this.menu = menu;
			this.title = title;
			this.text = text;

			int x = GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300f);
			int y = GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200f);
			int w = (int)(Shared.uiScale * 600f);
			int h = (int)(Shared.uiScale * 400f);

			goToButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", x + 2 * w / 7, y + h);
			goToButton.MoveBy(0, -goToButton.bounds.Height);
			goToButton.Centre();
			goToButton.AddText(10f, buttonText, new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);

			closeButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", x + (w - 2 * w / 7), y + h);
			closeButton.MoveBy(0, -closeButton.bounds.Height);
			closeButton.Centre();
			closeButton.AddText(10f, "Close", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);

			source = sourceobject;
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

			// Close passes the standard animation frame count, while the action button below
			// passes 200.
			if (clickRelease && closeButton.bounds.Contains(x, y))
			{
				Close(GameOptions.timerWindowAnimationFrames);
			}
			// An empty button text hides the button and disables its click, leaving a plain notice
			// with only Close.
			if (goToButton.text.Length > 0)
				if (clickRelease && goToButton.bounds.Contains(x, y))
				{
					menu.selectedTab = panel;
					MainUI.researchMenu.Close();
					MainUI.coloniesMenu.Close();
					MainUI.diplomacyMenu.Close();
					MainUI.fleetMenu.Close();
					MainUI.menuMenu.Close();
					menu.openingMenu = true;

					Close(200);
				}
			return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
		}

		public override void Close(int frames)
		{
            // The target is a zero-size rectangle at the centre of the settled bounds, so the
            // window shrinks to a point.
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
				if (goToButton.text.Length > 0)
				{
					goToButton.Draw(0);
				}

				// The layout matches the fleet popup: a tenth of inset on each side, with the body
				// starting twice the title's measured height below the title.
				Rectangle tempRect = new Rectangle(this.finalBounds.X + this.finalBounds.Width / 10, this.finalBounds.Y + this.finalBounds.Height / 10, this.finalBounds.Width - (this.finalBounds.Width / 10) * 2, this.finalBounds.Height - (this.finalBounds.Height / 10) * 2);
				Shared.DrawTextInBox(14f, title, tempRect, Color.White);
				tempRect.Offset(0, (int)(Shared.MeasureString(14f, title).Y * 2));
				Shared.DrawTextInBox(12f, text, tempRect, Color.White);
			}

		}



		#region Functions that should've been inherited from Window//but aren't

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
