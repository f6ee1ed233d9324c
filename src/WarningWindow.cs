/*
 * Shows a centred modal-style message box with a title, body text and a single Close button. It
 * reuses the base Window's "Ship" background and open/close animation. The size is 600 by 400
 * scaled by Shared.uiScale, so at a scale of 1 on a 1920 by 1080 screen the window spans (660,
 * 340) to (1260, 740). The text and button appear only once the window is active and has stopped
 * animating.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class WarningWindow : Window
    {
        public ColouredUIElement background;
        public ColouredUIElement closeButton;

        object source;

        string title;
        string text;

        public WarningWindow(string title, string text, object sourceobject)
            : base("Ship", GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300), GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200),
            (int)(Shared.uiScale * 600), (int)(Shared.uiScale * 400))
        {
            this.title = title;
            this.text = text;

            int x = GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300);
            int y = GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200);
            int width = (int)(Shared.uiScale * 600);
            int height = (int)(Shared.uiScale * 400);

            // The button's anchor starts two sevenths of the width in from the right edge, at the
            // bottom edge. It is then lifted by its own height so it sits inside the window. The
            // button is not in elements, so Move and MoveBy leave it in place.
            closeButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", x + width - 2 * width / 7, y + height);
            closeButton.MoveBy(0, -closeButton.bounds.Height);
            closeButton.Centre();

            closeButton.AddText(10, "Close", new Color(0.7f, 0.7f, 0.7f, 1), Color.White);

            source = sourceobject;
        }

        public override int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif)
        {
            if (bounds.Contains(x, y))
            {
                // Any press inside the window sets the shared flag, so clicks on the dialog count
                // as menu interaction.
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }

            if (clickRelease && closeButton.bounds.Contains(x, y))
            {
                Close(GameOptions.timerWindowAnimationFrames);
            }

            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

        public override void Close(int frames)
        {
            // Shrinks to a zero-size point at the centre of the target bounds, unlike the base
            // class's 50 by 50 box.
            Rectangle shrink = new Rectangle(finalBounds.Center.X, finalBounds.Center.Y, 0, 0);

            AnimateTo(frames, shrink);
            // Must follow AnimateTo, which resets closing to false.
            closing = true;
        }

        public override void Draw(Color white, Color uiColour)
        {
            base.Draw(white, uiColour);

            if (activated && !animating)
            {
                closeButton.Draw(0);

                // Insets the text area by a tenth of each dimension on every side. A width of 600
                // gives a 60-pixel margin and a 480-wide box.
                Rectangle b = new Rectangle(finalBounds.X + finalBounds.Width / 10, finalBounds.Y + finalBounds.Height / 10,
                    finalBounds.Width - finalBounds.Width / 10 * 2, finalBounds.Height - finalBounds.Height / 10 * 2);

                Shared.DrawTextInBox(14, title, b, Color.White);

                // Body text starts two title-line heights below the title.
                b.Offset(0, (int)(Shared.MeasureString(14, title).Y * 2));

                Shared.DrawTextInBox(12, text, b, Color.White);
            }
        }
    }
}
