/*
 * Shows up to six buttons in a hexagonal ring around a screen point. Each button is tied by index
 * to a name and an action string. Open pads the ring to six with grayed Blank buttons, clamps the
 * centre on screen, lays out the visible buttons and starts their animation. HandleInput also
 * advances animation through Animate, and returns the chosen action, "close" or an empty string.
 * Draw shows the ring while it is open or still animating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public class RadialMenu
    {

        Rectangle container;

        public List<ColouredUIElement> buttons;

        ColouredUIElement blank;

        /// <summary>
        /// names and actions line up with buttons by index; AddButton is the only place that
        /// appends to all three.
        /// </summary>
        List<string> names;
        List<string> actions;

        public bool isOpen;
        public bool animating;

        public RadialMenu()
        {
            buttons = new List<ColouredUIElement>();
            actions = new List<string>();
            names = new List<string>();

            isOpen = false;

            number = -1;

            delay2Second = 1f;
        }

        public void AddButton(ColouredUIElement button, string name, string action)
        {
            // Buttons past the sixth are dropped silently, since the layout has six slots.
            if (buttons.Count >= 6)
            {
                return;
            }

            buttons.Add(button);
            actions.Add(action);
            names.Add(name);

            button.additiveHighlight = true;
        }

        public void EnableAllButtons()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (names[i] == "Blank")
                {
                    buttons[i].visible = true;
                    buttons[i].grayedOut = true;
                }
                else
                {
                    buttons[i].visible = true;
                    buttons[i].grayedOut = false;
                }
            }
        }

        public void DisableButton(int i)
        {
            buttons[i].visible = true;
            buttons[i].grayedOut = true;
        }


        public void DisableButton(string buttonName)
        {
            // Every button with this name is disabled, not just the first.
            for (int i = 0; i < names.Count; i++)
            {
                if (names[i] == buttonName)
                {
                    buttons[i].visible = true;
                    buttons[i].grayedOut = true;
                }
            }
        }

        /// <summary>
        /// When zero or more, it is appended to the chosen action; -1 means no suffix. The overload
        /// without a number leaves the previous value in place.
        /// </summary>
        public int number;

        public void Open(int x, int y, int number, bool actuallyOpen)
        {
            this.number = number;
            Open(x, y, actuallyOpen);
        }

        public float delay2Second;

        public void Open(int x, int y, bool actuallyOpen)
        {
            int buttonHeightScaled;
            int buttonWidthScaled;
            int[] xpos;
            int[] ypos;
            int count, i;

            if ((buttons == null) || (buttons.Count == 0))
            {
                return;
            }

            // Opening is skipped when the point lies inside the bounds of the task bar's last
            // dismissed element.
            if ((MainUI.taskBar.lastDismissed != null) && (MainUI.taskBar.lastDismissed.bounds.Contains(x, y)))
            {
                return;
            }

            if (MainUI.tooltips.opened)
            {
                MainUI.tooltips.ForceClose();
            }

            delay2Second = 1f;


            // Blanks go into the button list itself, so they persist and later opens already find
            // six buttons.
            if (buttons.Count < 6)
            {
                for (int i2 = buttons.Count; i2 < 6; i2++)
                {
                    ColouredUIElement i3 = new ColouredUIElement("RadialMenus\\Blank");
                    i3.grayedOut = true;
                    i3.visible = true;
                    this.AddButton(i3, "Blank", "None");
                }
            }

            if (buttons.Count > 0)
            {
                buttonWidthScaled = (int)(Shared.uiScale * (float)buttons[0].whiteImage.Width);
                buttonHeightScaled = (int)(Shared.uiScale * (float)buttons[0].whiteImage.Height);

                // Keeps the centre at least 1.5 button sizes from every edge. With 64-pixel
                // buttons at uiScale 1 on a 1280-wide screen, x = 1250 becomes 1184.
                if (x + buttonWidthScaled * 1.5f > GameOptions.screenWidth)
                {
                    x = (int)(GameOptions.screenWidth - buttonWidthScaled * 1.5f);
                }

                if (x < buttonWidthScaled * 1.5f)
                {
                    x = (int)(buttonWidthScaled * 1.5f);
                }

                if (y + buttonHeightScaled * 1.5f > GameOptions.screenHeight)
                {
                    y = (int)(GameOptions.screenHeight - buttonHeightScaled * 1.5f);
                }

                if (y < buttonHeightScaled * 1.5f)
                {
                    y = (int)(buttonHeightScaled * 1.5f);
                }
            }


            buttonWidthScaled = (int)(Shared.uiScale * (float)buttons[0].whiteImage.Width);
            buttonHeightScaled = (int)(Shared.uiScale * (float)buttons[0].whiteImage.Height);

            xpos = new int[6];
            ypos = new int[6];

            // Slots run clockwise from the upper right: 0 upper right, 1 right, 2 lower right, 3
            // lower left, 4 left, 5 upper left. The diagonal slots sit 0.75 of a button height
            // above or below the centre.
            xpos[5] = x - buttonWidthScaled / 2;
            ypos[5] = (int)(y - buttonHeightScaled * 0.75);
            xpos[0] = x + buttonWidthScaled / 2;
            ypos[0] = (int)(y - buttonHeightScaled * 0.75);
            xpos[4] = x - buttonWidthScaled;
            ypos[4] = y;
            xpos[1] = x + buttonWidthScaled;
            ypos[1] = y;
            xpos[3] = x - buttonWidthScaled / 2;
            ypos[3] = (int)(y + buttonHeightScaled * 0.75);
            xpos[2] = x + buttonWidthScaled / 2;
            ypos[2] = (int)(y + buttonHeightScaled * 0.75);

            count = 0;


            for (i = 0; i < buttons.Count; i++)
            {
                ScreenManager.RemoveHighlight(buttons[i],  -1, false);
                // Only visible buttons take a slot and advance count, so the next visible button
                // moves into a hidden button's place.
                if (buttons[i].visible)
                {
                    // Each button starts as a zero-size rectangle at the centre and animates to
                    // its slot over 10 frames.
                    buttons[i].originalBounds = new Rectangle(x, y, 0, 0);
                    buttons[i].finalBounds = new Rectangle(xpos[count] - buttonWidthScaled / 2, ypos[count] - buttonHeightScaled / 2, buttonWidthScaled, buttonHeightScaled);
                    buttons[i].framesCalc = 10;
                    // With actuallyOpen false, the layout is computed but nothing animates and
                    // isOpen is left unchanged.
                    if (actuallyOpen)
                    {
                        buttons[i].StartAnimating();
                    }

                    count++;
                }

            }

            if (actuallyOpen)
            {
                isOpen = true;
            }
        }

        public void Close()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                // Only activated buttons that aren't already animating restart, here over 20
                // frames.
                if ((buttons[i].activated) && (!buttons[i].animating))
                {
                    buttons[i].framesCalc = 20;
                    buttons[i].StartAnimating();
                }
            }

            if (isOpen)
            {
                isOpen = false;
            }

            delay2Second = 1f;
        }

        public string HandleInput(int x, int y, bool click, bool rightclick)
        {
            // Animating first keeps bounds and the animating flag current for this frame's hit
            // tests.
            this.Animate();

            for (int i = 0; i < buttons.Count; i++)
            {
                // A pick needs an activated, visible, enabled, settled button under a left click.
                // Action "Attack" with number 3 returns "Attack3".
                if ((buttons[i].activated) && (buttons[i].visible) && (!buttons[i].grayedOut) && (!buttons[i].animating) && (buttons[i].bounds.Contains(x, y)) && (click))
                {
                    this.Close();

                    if (number >= 0)
                    {
                        return actions[i] + number;
                    }
                    else
                    {
                        return actions[i];
                    }
                }
            }

            // Any other click or right-click while the ring is open and settled closes it; clicks
            // during animation do nothing here.
            if ((isOpen) && (!animating) && ((rightclick) || (click)))
            {
                Close();
                return "close";
            }

            return "";
        }

        public void Animate()
        {

            delay2Second -= Shared.deltaTime;

            if (delay2Second <= 0f)
            {
                delay2Second = 0f;
            }

            animating = false;

            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].animating)
                {
                    buttons[i].Animate();
                    animating = true;
                }
                ScreenManager.UpdateBoundsOnly(buttons[i], -1);
            }
        }

        public void Draw(Microsoft.Xna.Framework.Color white, Microsoft.Xna.Framework.Color uiColour)
        {
            int i;

            // Drawing continues while animating, so buttons stay visible during the animation that
            // Close starts after clearing isOpen.
            if (this.isOpen || this.animating)
            {

                for (i = 0; i < buttons.Count; i++)
                {
                    if ((buttons[i].bounds.Width > 0))
                    {
                        buttons[i].Draw(white, uiColour, 0);
                    }
                }

            }

        }
    }
}
