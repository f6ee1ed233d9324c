using System;
using Microsoft.Xna.Framework;

namespace Predestination
{
    /// <summary>
    /// A layer the ScreenManager updates and draws. Screens fade to black to run a command
    /// (FadeToBlack, then FadeBlackCommandHandler once fully black) and fade back in afterwards.
    /// TransitionPosition runs from 0 (fully shown) to 1 (fully black).
    /// </summary>
    public abstract class GameScreen
    {
        public bool IsPopup;
        public TimeSpan TransitionOnTime = TimeSpan.Zero;
        public TimeSpan TransitionOffTime = TimeSpan.Zero;
        public float transitionPosition = 1;
        public float TransitionPosition { get { return transitionPosition; } set { transitionPosition = value; } }
        public byte TransitionAlpha { get { return (byte)(255 - transitionPosition * 255); } }
        public ScreenState ScreenState = ScreenState.TransitionOn;
        public PlayerIndex? ControllingPlayer;
        public ScreenManager ScreenManager;
        public string FadeMessage = "";
        /// <summary>
        /// True from the frame after the screen became Active, false while it transitions.
        /// </summary>
        public bool OpenedFully;
        public bool IsActive { get { return ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active || ScreenState == ScreenState.FadingFromBlack || ScreenState == ScreenState.FadingToBlack; } }

        string fadeCommand = "";
        string fadeCommandTag = "";

        public virtual void LoadContent() { }
        public virtual void UnloadContent() { }

        /// <summary>
        /// A leaving screen slides to black and is removed. A screen fading to black runs its
        /// command on the frame after it was drawn fully black (so the fade message shows while
        /// the command works), then fades back in. Any other screen slides in and becomes Active;
        /// one set back to black (as RemoveScreen does to the new top screen) fades in again.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            OpenedFully = ScreenState == ScreenState.Active;
            if (ScreenState == ScreenState.TransitionOff)
            {
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (ScreenState == ScreenState.FadingToBlack)
            {
                if (transitionPosition >= 1)
                {
                    // Set first, so a command that changes the state or the stack keeps its change.
                    ScreenState = ScreenState.FadingFromBlack;
                    FadeBlackCommandHandler(fadeCommand, fadeCommandTag);
                }
                else
                {
                    UpdateTransition(gameTime, TransitionOffTime, 1);
                }
            }
            else if (ScreenState != ScreenState.Hidden)
            {
                if (!UpdateTransition(gameTime, TransitionOnTime, -1))
                    ScreenState = ScreenState.Active;
                else if (ScreenState == ScreenState.Active)
                    ScreenState = ScreenState.TransitionOn;
            }
        }

        /// <summary>
        /// Moves the transition position one frame towards 0 (direction -1) or 1 (direction 1);
        /// returns false once it got there. A zero time gets there at once.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = 1;
            if (time > TimeSpan.Zero)
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            transitionPosition += delta * direction;
            if ((direction < 0 && transitionPosition <= 0) || (direction > 0 && transitionPosition >= 1))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        public virtual void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick) { }
        public virtual void PostUpdate() { }
        public virtual void PreDrawToRenderTargets(ref GameTime gameTime) { }
        public virtual void DrawUnderUI(ref GameTime gameTime) { }
        public virtual void DrawUI(ref GameTime gameTime) { }
        public virtual void DrawUIMasks(ref GameTime gameTime) { }

        /// <summary>
        /// Covers the screen with black as far as it is transitioned off, with the fade message
        /// in the middle.
        /// </summary>
        public virtual void DrawBlackness(ref GameTime gameTime)
        {
            if (transitionPosition <= 0)
                return;
            ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            if (FadeMessage.Length > 0)
                Shared.DrawText(20, true, FadeMessage, new Vector2(GameOptions.screenWidth / 2, GameOptions.screenHeight / 2), Color.White * Math.Min(1, transitionPosition * 2), Shared.CentreAxis.bothAxes);
        }

        public virtual void ExitCleanup() { }

        /// <summary>
        /// The commands FadeTopScreen sends: "SaveN" (commandTag is the save's name), "LoadN" and
        /// the tutorial fast-forwards. Screens with commands of their own override this.
        /// </summary>
        public virtual void FadeBlackCommandHandler(string command, string commandTag)
        {
            if (command.StartsWith("Save"))
                Level.Save(int.Parse(command.Substring(4)), commandTag);
            else if (command.StartsWith("Load"))
                Level.Load(int.Parse(command.Substring(4)));
            else if (command == "fadingToSpaceExplorationTutorial")
                Game1.tutorial.FastForwardToSpaceExploration();
            else if (command == "fadingToFirstContactTutorial")
                Game1.tutorial.FastForwardToFirstContact();
        }

        public void FadeToBlack(string command, string commandTag, string message)
        {
            // A screen already leaving keeps leaving.
            if (ScreenState == ScreenState.TransitionOff)
                return;
            fadeCommand = command;
            fadeCommandTag = commandTag;
            FadeMessage = message;
            ScreenState = ScreenState.FadingToBlack;
        }

        /// <summary>
        /// Transitions the screen off, then removes it; at once when it has no TransitionOffTime.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                ScreenState = ScreenState.TransitionOff;
        }
    }
}
