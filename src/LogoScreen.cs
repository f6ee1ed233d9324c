using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// The start sequence: the main menu's logo fades in from black, holds, then hands over to
    /// the main menu. Replayed from the main menu (fromMainMenu) it exits back to the menu
    /// underneath; at start it adds a new main menu.
    /// </summary>
    public class LogoScreen : GameScreen
    {
        bool fromMainMenu;
        double secondsShown;
        Texture2D logo;

        public LogoScreen(bool fromMainMenu, bool firstLoadSequence)
        {
            this.fromMainMenu = fromMainMenu;
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            logo = Shared.Content.Load<Texture2D>("UIimages\\mainscreenlogo");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!OpenedFully)
                return;
            secondsShown += gameTime.ElapsedGameTime.TotalSeconds;
            if (secondsShown > 2)
            {
                if (!fromMainMenu)
                    ScreenManager.AddScreen(new MainMenuScreen());
                ExitScreen();
            }
        }

        public override void DrawUI(ref GameTime gameTime)
        {
            SpriteBatchXNA.Draw(logo, new Vector2(GameOptions.screenWidth - logo.Width, GameOptions.screenHeight - logo.Height) / 2, Color.White);
        }
    }
}
