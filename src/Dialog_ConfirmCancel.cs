/*
 * Shows a centred modal popup with a message and Confirm and Cancel buttons, run as a per-frame
 * cycle: Open starts the background growing from a zero-size rectangle at its centre, Update
 * advances that animation and two counters, HandleInput reports the choice and Draw renders it.
 * frameDelayBeforeKeyboardInput is -1 while idle and 0 once opened. framesBeforeClose is -1 until
 * Close sets it to the closing animation length, after which Update counts it down and hides the
 * dialog at zero. Once HandleInput records a result, the next Update calls Close. The result is
 * kept until the next Open.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public class Dialog_ConfirmCancel
    {
        /// <summary>
        /// The panel's finalBounds fix the position of both buttons and the text box.
        /// </summary>
        ColouredUIElement background;
        ColouredUIElement cancelButton, confirmButton;

        string notificationString;
        Rectangle textBoundingBox;

        bool disableClicking, disableMapMovement, pauseGame;
        public bool isOpening;
        public bool isActive;
        public bool shouldDraw;
        int frameDelayBeforeKeyboardInput, framesBeforeClose;

        /// <summary>
        /// Set by HandleInput and reset only by Open, so HandleInput keeps returning the same
        /// choice while the dialog stays active.
        /// </summary>
        DialogResult result;

        public Dialog_ConfirmCancel(string popupText, bool disableClicking, bool disableMapMovement, bool pauseGame = true)
        {
            // The layout below reads background.finalBounds, so the background has to be placed
            // before the buttons are moved.
            background = new ColouredUIElement("blank", "tutorialbackground", "blank", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            background.Centre();

            cancelButton = new ColouredUIElement(@"FleetCombat\\Close Button Colour", @"FleetCombat\\Close Button White", @"FleetCombat\\Close Button Mouseover", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            // Cancel sits 35 pixels in from the right edge and 5 above the bottom: an 80x40 button
            // on a panel ending at x 600, y 400 moves to (485, 355).
            cancelButton.Move(background.finalBounds.Right - (cancelButton.finalBounds.Width + 35), 
                              background.finalBounds.Bottom - (cancelButton.finalBounds.Height + 5));
            cancelButton.AddText(14, "Cancel", Color.LightGray, Color.White);

            confirmButton = new ColouredUIElement(@"FleetCombat\\Close Button Colour", @"FleetCombat\\Close Button White", @"FleetCombat\\Close Button Mouseover", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            // Confirm mirrors Cancel, 35 pixels in from the left edge and at the same height.
            confirmButton.Move(background.finalBounds.Left + 35,
                              background.finalBounds.Bottom - (confirmButton.finalBounds.Height + 5));
            confirmButton.AddText(14, "Confirm", Color.LightGray, Color.White);

            notificationString = popupText;
            // A 500x300 panel at (100,100) gives (150,160,400,240): the box starts a fifth of the
            // way down and its bottom reaches the panel's bottom edge, the band the buttons
            // occupy.
            textBoundingBox = new Rectangle(background.finalBounds.X + (background.finalBounds.Width / 10),
                                            background.finalBounds.Y + (background.finalBounds.Height / 5), 
                                            background.finalBounds.Width - (background.finalBounds.Width / 5), 
                                            background.finalBounds.Height - (background.finalBounds.Height / 5));

            this.disableClicking = disableClicking;
            this.disableMapMovement = disableMapMovement;
            this.pauseGame = pauseGame;

            // At -1, Update only steps the animation and does nothing else until Open runs.
            frameDelayBeforeKeyboardInput = -1;
            shouldDraw = false;
            isActive = false;
            framesBeforeClose = -1;
            this.result = DialogResult.NONE;
        }

        /// <summary>
        /// Returns NONE unless the dialog is active. When nothing is pressed, it returns the stored
        /// result, so a caller sees the choice until Update closes the dialog.
        /// </summary>
        public DialogResult HandleInput()
        {
            if (isActive && (frameDelayBeforeKeyboardInput <= 0))
            {
                int mouseX = MouseHandler.GetMouseX();
                int mouseY = MouseHandler.GetMouseY();
                bool leftClick = MouseHandler.IsButtonPressed(MouseButton.LEFT);

                bool enter = KeyboardHandler.IsKeyPressed(Keys.Enter);
                if (frameDelayBeforeKeyboardInput <= 0)
                {
                    if (KeyboardHandler.IsKeyPressed(Keys.Enter))
                    {
                        result = DialogResult.CONFIRM;
                    }
                    else if (KeyboardHandler.IsKeyPressed(Keys.Escape))
                    {
                        result = DialogResult.CANCEL;
                    }
                }

                // The click test runs after the keys, so pressing Enter while clicking Cancel
                // yields CANCEL.
                if (leftClick)
                {
                    if (cancelButton.Contains(mouseX, mouseY))
                    {
                        result = DialogResult.CANCEL;
                    }
                    else if (confirmButton.Contains(mouseX, mouseY))
                    {
                        result = DialogResult.CONFIRM;
                    }
                }

                if (disableClicking)
                    leftClick = false;
            }
            else
                return DialogResult.NONE;

            return result;
        }

        /// <summary>
        /// Only the message changes and the text box stays as it is; the next Draw shows the new
        /// text.
        /// </summary>
        public void SetText(string text)
        {
            notificationString = text;
        }

        /// <summary>
        /// Must run every frame after Open. With the delay at 0 and no close in progress, it either
        /// keeps the dialog active and applies the pauseGame setting, or calls Close once a result
        /// exists.
        /// </summary>
        public void Update()
        {
            if (background.animating)
            {
                background.Animate();
            }

            // Open sets the delay to 0 here, so the dialog goes active on the first Update after
            // opening.
            if (frameDelayBeforeKeyboardInput > 0)
            {
                frameDelayBeforeKeyboardInput--;
                Shared.paused = pauseGame;
            }
            else if (frameDelayBeforeKeyboardInput == 0)
            {
                if (framesBeforeClose > 0)
                {
                    framesBeforeClose--;
                }
                else if (framesBeforeClose == 0)
                {
                    Shared.paused = false;
                    shouldDraw = false;
                    isActive = false;
                    frameDelayBeforeKeyboardInput = -1;
                }
                else
                {
                    isOpening = false;

                    if (result == DialogResult.NONE)
                    {
                        Shared.paused = pauseGame;
                        isActive = true;
                        shouldDraw = true;
                    }
                    else
                    {
                        // This guard makes Close run only once: Close clears isActive and sets
                        // framesBeforeClose, so later Updates take the countdown branch.
                        if (isActive)
                        {
                            Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The panel is drawn whenever shouldDraw is set, which shows both animations. Text and
        /// buttons wait until the dialog is active and the growth has stopped, so they are also
        /// hidden during closing.
        /// </summary>
        public void Draw()
        {
            if (shouldDraw)
            {
                background.Draw(0);

                if (isActive && !background.animating)
                {
                    Shared.DrawTextInBox(14, notificationString, textBoundingBox, Color.White);

                    cancelButton.Draw(0);
                    confirmButton.Draw(0);
                }
            }
        }

        /// <summary>
        /// Resets the result and both counters so the dialog can be reopened after closing. The
        /// zero-size bounds make the panel grow from its centre point.
        /// </summary>
        public void Open()
        {
            result = DialogResult.NONE;
            isActive = false;
            background.activated = false;
            frameDelayBeforeKeyboardInput = 0;
            framesBeforeClose = -1;

            background.originalBounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);
            background.bounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);

            background.framesCalc = GameOptions.timerTutorialAnimationFramesOpen;
            background.StartAnimating();
            shouldDraw = true;
        }

        /// <summary>
        /// Unpauses at once rather than after the animation. The countdown and the closing
        /// animation are given the same frame count.
        /// </summary>
        public void Close()
        {
            isOpening = false;
            isActive = false;
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;
            Shared.paused = false;

            framesBeforeClose = GameOptions.timerTutorialAnimationFramesClose;
            background.framesCalc = framesBeforeClose;
            background.StartAnimating();
        }
    }
}
