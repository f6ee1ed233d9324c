/*
 * Shows the same kind of modal popup as the two-button dialog, but with three buttons: Yes and No
 * stacked on the left, Cancel on the right, and DECLINE as an extra result. Here Open sets
 * frameDelayBeforeKeyboardInput to the opening animation length. Update counts it down, applying
 * the pauseGame setting, and HandleInput returns NONE until it reaches zero. Only then does the
 * next Update make the dialog active. After that the flow is the same: a recorded result makes
 * Update call Close, whose countdown in framesBeforeClose hides the dialog and puts the delay back
 * to -1.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public class Dialog_ConfirmCancelDecline
    {
        ColouredUIElement background;
        ColouredUIElement cancelButton, confirmButton, declineButton;

        string notificationString;
        Rectangle textBoundingBox;

        bool disableClicking, disableMapMovement, pauseGame;
        bool isOpening;
        bool isActive;
        bool shouldDraw;
        /// <summary>
        /// The delay is -1 while idle. Open sets it to the opening frame count, and input is
        /// ignored until Update brings it to 0.
        /// </summary>
        int frameDelayBeforeKeyboardInput, framesBeforeClose;

        DialogResult result;

        public Dialog_ConfirmCancelDecline(string popupText, bool disableClicking, bool disableMapMovement, bool pauseGame)
        {
            background = new ColouredUIElement("blank", "tutorialbackground", "blank", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            background.Centre();

            cancelButton = new ColouredUIElement(@"FleetCombat\\Close Button Colour", @"FleetCombat\\Close Button White", @"FleetCombat\\Close Button Mouseover", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            // Cancel and Yes sit one button height plus gap higher than in the two-button dialog,
            // leaving the bottom row for No. With 40-pixel buttons and a panel bottom of 400,
            // Cancel and Yes land at y 310 and No at y 355.
            cancelButton.Move(background.finalBounds.Right - (cancelButton.finalBounds.Width + 35), 
                              background.finalBounds.Bottom - (cancelButton.finalBounds.Height + 5) * 2);
            cancelButton.AddText(14, "Cancel", Color.LightGray, Color.White);

            confirmButton = new ColouredUIElement(@"FleetCombat\\Close Button Colour", @"FleetCombat\\Close Button White", @"FleetCombat\\Close Button Mouseover", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            confirmButton.Move(background.finalBounds.Left + 35,
                               background.finalBounds.Bottom - (confirmButton.finalBounds.Height + 5) * 2);
            confirmButton.AddText(14, "Yes", Color.LightGray, Color.White);

            declineButton = new ColouredUIElement(@"FleetCombat\\Close Button Colour", @"FleetCombat\\Close Button White", @"FleetCombat\\Close Button Mouseover", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            // No uses Yes's left offset, so it sits directly under Yes.
            declineButton.Move(background.finalBounds.Left + 35,
                              background.finalBounds.Bottom - (declineButton.finalBounds.Height + 5));
            declineButton.AddText(14, "No", Color.LightGray, Color.White);

            notificationString = popupText;
            // The box starts a tenth of the way down, not a fifth: a 500x300 panel at (100,100)
            // gives (150,130,400,240), ending at y 370.
            textBoundingBox = new Rectangle(background.finalBounds.X + (background.finalBounds.Width / 10),
                                            background.finalBounds.Y + (background.finalBounds.Height / 10), 
                                            background.finalBounds.Width - (background.finalBounds.Width / 5), 
                                            background.finalBounds.Height - (background.finalBounds.Height / 5));

            this.disableClicking = disableClicking;
            this.disableMapMovement = disableMapMovement;
            this.pauseGame = pauseGame;

            frameDelayBeforeKeyboardInput = -1;
            shouldDraw = false;
            isActive = false;
            framesBeforeClose = -1;
            this.result = DialogResult.NONE;
        }

        /// <summary>
        /// Enter maps to CONFIRM and Escape to CANCEL, so DECLINE can be reached only by clicking
        /// No. Buttons are tested in the order Cancel, Yes, No, and a click overrides a key result
        /// from the same call.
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
                    else if (declineButton.Contains(mouseX, mouseY))
                    {
                        result = DialogResult.DECLINE;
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
        /// During the opening delay each call decrements the counter and keeps the pause. The first
        /// call with the delay at 0 and no close pending activates the dialog.
        /// </summary>
        public void Update()
        {
            if (background.animating)
            {
                background.Animate();
            }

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

                    // Runs on every frame while no choice has been made, setting the pause and
                    // visibility again each time.
                    if (result == DialogResult.NONE)
                    {
                        Shared.paused = pauseGame;
                        isActive = true;
                        shouldDraw = true;
                    }
                    else
                    {
                        // Close clears isActive and starts the countdown, so this call happens
                        // once per choice.
                        if (isActive)
                        {
                            Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The text and buttons do not wait for the animation to stop. They appear as soon as
        /// isActive turns true, which happens only after the opening delay.
        /// </summary>
        public void Draw()
        {
            if (shouldDraw)
            {
                background.Draw(0);
                
                if (isActive)
                {
                    Shared.DrawTextInBox(14, notificationString, textBoundingBox, Color.White);

                    cancelButton.Draw(0);
                    confirmButton.Draw(0);
                    declineButton.Draw(0);
                }
            }
        }

        /// <summary>
        /// The delay also serves as the animation length through framesCalc, so input is unlocked
        /// once the growth's frame count has passed.
        /// </summary>
        public void Open()
        {
            result = DialogResult.NONE;
            isActive = false;
            background.activated = false;
            frameDelayBeforeKeyboardInput = GameOptions.timerTutorialAnimationFramesOpen;
            framesBeforeClose = -1;

            background.originalBounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);
            background.bounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);

            background.framesCalc = frameDelayBeforeKeyboardInput;
            background.StartAnimating();
            shouldDraw = true;
        }

        /// <summary>
        /// Unpauses immediately, and the countdown and the closing animation get the same frame
        /// count. The sound and menu flag fire whether Close is called by Update or directly.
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
