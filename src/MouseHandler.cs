/*
 * Turns raw MonoGame mouse polling into per-frame input by keeping the current and previous
 * MouseState and deriving positions, deltas and edge-triggered button flags from their difference.
 * UpdateMouseState must run once per frame before anything reads the public fields or calls the
 * query methods. The IsButton and Get methods recompute from the same two stored states, so they
 * agree with the fields until the next update. The disableClick flag mutes only left-button
 * results, leaving right and middle untouched.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public static class MouseHandler
    {
        static MouseState currentMouseState;
        static MouseState previousMouseState;

        public static int x;
        public static int y;
        public static int scroll;
        public static int xdif;
        public static int ydif;
        public static int scrolldif;
        public static bool click;
        public static bool clickRelease;
        public static bool rightclick;
        public static bool rightclickRelease;
        public static bool leftmousedown;
        public static bool rightmousedown;
        public static bool doubleClick;
        public static bool disableClick;
        /// <summary>
        /// Game time in milliseconds of the last left-press edge, used to measure the gap for
        /// doubleClick.
        /// </summary>
        public static double lastClickedTime;

        static ButtonState leftButton;
        static ButtonState rightButton;

        public static void UpdateMouseState(ref GameTime gameTime)
        {
            // The old state must be copied before polling; reversing these two steps would make
            // both states identical and every edge and delta would read as zero.
            previousMouseState = currentMouseState;

            currentMouseState = Mouse.GetState();

            leftButton = currentMouseState.LeftButton;
            rightButton = currentMouseState.RightButton;

            x = currentMouseState.X;
            y = currentMouseState.Y;
            scroll = currentMouseState.ScrollWheelValue;
            // Deltas are current minus previous, so moving from x 100 to 104 gives xdif 4.
            xdif = currentMouseState.X - previousMouseState.X;
            ydif = currentMouseState.Y - previousMouseState.Y;
            scrolldif = currentMouseState.ScrollWheelValue -
            previousMouseState.ScrollWheelValue;

            // Press and release flags are true for exactly one update per transition, unlike
            // leftmousedown, which stays true every frame the button remains down after the first.
            click = leftButton == ButtonState.Pressed &&
            previousMouseState.LeftButton == ButtonState.Released;
            clickRelease = leftButton == ButtonState.Released &&
            previousMouseState.LeftButton == ButtonState.Pressed;

            rightclick = rightButton == ButtonState.Pressed &&
            previousMouseState.RightButton == ButtonState.Released;
            rightclickRelease = rightButton == ButtonState.Released &&
            previousMouseState.RightButton == ButtonState.Pressed;

            leftmousedown = leftButton == ButtonState.Pressed &&
            previousMouseState.LeftButton == ButtonState.Pressed;

            rightmousedown = rightButton == ButtonState.Pressed &&
            previousMouseState.RightButton == ButtonState.Pressed;

            // Evaluated before lastClickedTime is refreshed below, so it compares against the
            // earlier click: a click at 1000 ms and a new press at 1200 ms with a 250 ms threshold
            // gives 200 < 250 and sets doubleClick.
            doubleClick = leftButton == ButtonState.Pressed &&
            previousMouseState.LeftButton == ButtonState.Released &&
            gameTime.TotalGameTime.TotalMilliseconds - lastClickedTime <
             GameOptions.timerDoubleClickTime;

            if (click)
            {
                // The stamp is taken from Shared.time, not from the gameTime argument.
                lastClickedTime = Shared.time.TotalGameTime.TotalMilliseconds;
            }

            // Only click and clickRelease are cleared here; doubleClick, leftmousedown and the
            // right-button flags keep their computed values.
            if (disableClick)
            {
                click = false;
                clickRelease = false;
            }
        }

        /// <summary>
        /// True only when the button was down in both stored states, so the first frame of a press
        /// returns false. Left returns false while disableClick is set, and any other button value
        /// returns false.
        /// </summary>
        public static bool IsButtonHeld(MouseButton button)
        {
            var result = false;

            if (button == MouseButton.LEFT)
            {
                if (!disableClick)
                {
                    result = leftButton == ButtonState.Pressed &&
                    previousMouseState.LeftButton == ButtonState.Pressed;
                }
            }

            if (button == MouseButton.RIGHT)
            {
                result = rightButton == ButtonState.Pressed &&
                previousMouseState.RightButton == ButtonState.Pressed;
            }

            if (button == MouseButton.MIDDLE)
            {
                result = currentMouseState.MiddleButton == ButtonState.Pressed &&
                previousMouseState.MiddleButton == ButtonState.Pressed;
            }
            return result;
        }

        /// <summary>
        /// True only on the frame the button goes from released to pressed.
        /// </summary>
        public static bool IsButtonPressed(MouseButton button)
        {
            var result = false;
            if (button == MouseButton.LEFT)
            {
                if (!disableClick)
                {
                    result = leftButton == ButtonState.Pressed &&
                    previousMouseState.LeftButton == ButtonState.Released;
                }
            }

            if (button == MouseButton.RIGHT)
            {
                result = rightButton == ButtonState.Pressed &&
                previousMouseState.RightButton == ButtonState.Released;
            }

            if (button == MouseButton.MIDDLE)
            {
                result = currentMouseState.MiddleButton == ButtonState.Pressed &&
                previousMouseState.MiddleButton == ButtonState.Released;
            }
            return result;
        }

        /// <summary>
        /// True only on the frame the button goes from pressed to released.
        /// </summary>
        public static bool IsButtonReleased(MouseButton button)
        {
            var result = false;
            if (button == MouseButton.LEFT)
            {
                if (!disableClick)
                {
                    result = leftButton == ButtonState.Released &&
                    previousMouseState.LeftButton == ButtonState.Pressed;
                }
            }

            if (button == MouseButton.RIGHT)
            {
                result = rightButton == ButtonState.Released &&
                previousMouseState.RightButton == ButtonState.Pressed;
            }

            if (button == MouseButton.MIDDLE)
            {
                result = currentMouseState.MiddleButton == ButtonState.Released &&
                previousMouseState.MiddleButton == ButtonState.Pressed;
            }

            return result;
        }

        public static int GetMouseX()
        {
            return currentMouseState.X;
        }

        public static int GetMouseY()
        {
            return currentMouseState.Y;
        }

        public static int GetMouseXDelta()
        {
            return currentMouseState.X - previousMouseState.X;
        }

        public static int GetMouseYDelta()
        {
            return currentMouseState.Y - previousMouseState.Y;
        }

        /// <summary>
        /// Sign is previous minus current, the reverse of scrolldif: a wheel value rising from 120
        /// to 240 returns -120 here while scrolldif is 120.
        /// </summary>
        public static int GetMouseScrollDelta()
        {
            return previousMouseState.ScrollWheelValue - currentMouseState.ScrollWheelValue;
        }

        /// <summary>
        /// Makes previous equal current, so the query and delta methods report no edges or movement
        /// until the next update; the public fields keep their values.
        /// </summary>
        internal static void Reset()
        {
            previousMouseState = currentMouseState;
        }
    }
}
