/*
 * Draws three parts of MainMenuScreen's new-game screens: a scrolling list of story missions,
 * animated race backdrops behind the UI, and the UI layer with the galaxy and race selection
 * windows and a row of trait icons. DrawNewGameUnderUI both draws and advances per-frame state
 * held on the screen: alphas, one fade value per race in raceSelectWindow.races, and mainmusicvol.
 * DrawNewGameUIMask only reads alphas, so its trait rows show whichever races the latest
 * DrawNewGameUnderUI call left visible. DrawPanelStoryMode records the hovered unlocked mission in
 * missionOver, which it also reads to label that row.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Drawing.Imaging;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public partial class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Draws one row per story mission, stacked downward from below panelTop. Each row is a
        /// framed panel holding the mission icon, the name, the description or a bracketed
        /// coming-soon text, and three medal icons. ten is the spacing unit that all offsets derive
        /// from, and scrollbarOffset shifts every row vertically so the list scrolls. Each row
        /// opens its own batches and closes them before the next row starts. missionOver is set
        /// when the mouse rests on an unlocked row but is never cleared here, so its value persists
        /// from earlier hovers.
        /// </summary>
        private void DrawPanelStoryMode(int ten, ref Color white, ref Color gray, int scrollbarOffset)
        {
            // The heading is centred inside panelTop itself, and the rows begin just beneath its
            // bottom edge.
            Shared.DrawTextInBox(25, true, "Story Missions:", panelTop.bounds, white, Shared.CentreAxis.bothAxes);
            int x1 = panelTop.bounds.X + ten / 4;
            int y1 = panelTop.bounds.Bottom + ten / 4;
            y1 += scrollbarOffset;
            // Row width is the panel width minus a ten/4 margin on each side and a 16-unit strip,
            // scaled by uiScale, kept free for the scrollbar; for example width 600, ten 10 and
            // uiScale 1 give 600 - 5 - 16 = 579.
            int w = panelTop.bounds.Width - ten / 2 - (int)(Shared.uiScale * 16); //16 for scrollbar
            // Every row has the same height, so row i starts at panelTop.bounds.Bottom + ten/4 +
            // scrollbarOffset + i × (h + ten).
            int h = (int)(130 * Shared.uiScale);
            for (var i = 0; i < missionStory.Count; i++)
            {
                var mission = missionStory[i];
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);
                // panelRectangle is one shared element whose bounds are overwritten for each row
                // before it is drawn, so after the loop its bounds belong to the last mission.
                panelRectangle.bounds = new Rectangle(x1, y1, w, h);
                panelRectangle.Draw(white, white);
                if (!mission.locked)
                {
                    // Hover only counts for unlocked missions; a locked row never becomes
                    // missionOver here.
                    if (panelRectangle.bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        // To highlight the hovered row, the alpha-blend batch is closed, the same
                        // panel is drawn once more with additive blending to brighten it, and the
                        // alpha-blend batch is reopened so the rest of the row draws as before.
                        SpriteBatchXNA.End();
                        SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive);
                        panelRectangle.Draw(white, white);
                        SpriteBatchXNA.End();
                        SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);
                        missionOver = i;
                    }
                }
                // The icon sits ten/5 in from the row's top-left corner, and its bounds are then
                // reused for the hover label and the lock overlay.
                missionStoryIcons[i].Move(x1 + ten / 5, y1 + ten / 5);
                missionStoryIcons[i].Draw(white, white);
                // The label depends on missionOver rather than on the mouse, so Play or Re-Play
                // follows whatever missionOver holds, including a value set on an earlier frame.
                if (missionOver == i)
                {
                    if (mission.missionCompleted)
                    {
                        Shared.DrawTextInBox(18, true, "Re-Play \n Mission", missionStoryIcons[i].bounds, white, Shared.CentreAxis.bothAxes);
                    }
                    else
                    {
                        Shared.DrawTextInBox(18, true, "Play \n Mission", missionStoryIcons[i].bounds, white, Shared.CentreAxis.bothAxes);
                    }
                }

                // The lock overlay copies the icon's bounds exactly and covers it.
                if (mission.locked)
                {
                    lockIcon.bounds = missionStoryIcons[i].bounds;
                    lockIcon.Draw(white, white);
                }

                // The description box sits a quarter of the row width in and a quarter of its
                // height plus ten/2 down, and uses 61% of the width and 67% of the height; for a
                // 400×130 row at (0,0) with ten 10, that is (100, 37) sized 244×87.
                Rectangle descrRect = new Rectangle(panelRectangle.bounds.X + panelRectangle.bounds.Width / 4, panelRectangle.bounds.Y + panelRectangle.bounds.Height / 4 + ten / 2, (int)(panelRectangle.bounds.Width * 0.61f), (int)(panelRectangle.bounds.Height * 0.67f));

                // A non-empty comingSoonMessage replaces the description entirely and is shown
                // bracketed and centred; null and empty strings both fall through to the
                // description.
                if (mission.comingSoonMessage != null && mission.comingSoonMessage.Length > 0)
                {
                    Shared.DrawTextInBox(11f, true, "[" + mission.comingSoonMessage + "]", descrRect, white, Shared.CentreAxis.bothAxes);
                }
                else
                {
                    Shared.DrawTextInBox(10f, true, mission.description, descrRect, white);
                }

                // The same box is reused for the title band, with the same X and width but
                // starting at the row's top and 30% of its height tall, for example 39 pixels for
                // a 130-pixel row.
                descrRect = new Rectangle(descrRect.X, panelRectangle.bounds.Y, descrRect.Width, (int)(panelRectangle.bounds.Height * 0.3f));
                Shared.DrawTextInBox(14f, true, mission.name, descrRect, white, Shared.CentreAxis.bothAxes);

                // Bronze is anchored from the row's right edge, about a third of the way down.
                // Silver is placed half an icon width left of bronze and three quarters of an icon
                // lower, and gold sits directly to silver's right, so the three form a triangle
                // with bronze above.
                bronzeIcon.Move(panelRectangle.bounds.Right - bronzeIcon.bounds.Width - bronzeIcon.bounds.Width / 2 - ten * 2, panelRectangle.bounds.Y + panelRectangle.bounds.Height / 3 - bronzeIcon.bounds.Height / 2 - ten / 2);
                // Medals not yet earned are drawn grayed out rather than hidden, so all three
                // positions always show.
                bronzeIcon.grayedOut = !mission.missionCompletedBronze;
                bronzeIcon.Draw(white, white);
                silverIcon.Move(bronzeIcon.bounds.X - (int)(bronzeIcon.bounds.Width * 0.5f), bronzeIcon.bounds.Y + (int)(bronzeIcon.bounds.Height * 0.75f));
                silverIcon.grayedOut = !mission.missionCompletedSilver;
                silverIcon.Draw(white, white);
                goldIcon.Move(silverIcon.bounds.Right, silverIcon.bounds.Y);
                goldIcon.grayedOut = !mission.missionCompletedGold;
                goldIcon.Draw(white, white);
                SpriteBatchXNA.End();
                // The tint is mid-grey with an alpha that follows Shared.pulse, so the additive
                // overlay makes earned medals glow in time with it.
                Color enhancedColor = new Color(0.5f, 0.5f, 0.5f, Shared.pulse);
                //we want them to appear very bright
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive);
                // The additive pass draws only earned medals, at the positions the first pass left
                // in their bounds.
                if (mission.missionCompletedBronze)
                {
                    bronzeIcon.Draw(enhancedColor, enhancedColor);
                }
                if (mission.missionCompletedSilver)
                {
                    silverIcon.Draw(enhancedColor, enhancedColor);
                }
                if (mission.missionCompletedGold)
                {
                    goldIcon.Draw(enhancedColor, enhancedColor);
                }
                SpriteBatchXNA.End();

                // Advances to the next row by this row's height plus one ten of gap.
                y1 += panelRectangle.bounds.Height + ten;
            }
        }
        /// <summary>
        /// Draws whatever lies behind the new-game UI and advances the fade state that
        /// DrawNewGameUIMask reads. While a game is launching, it shows galaxy generation progress.
        /// While the race window is transitioning, it crossfades toward the selected race and draws
        /// each visible race's holographic backdrop. Otherwise it raises the main music volume and
        /// fades all races out in step. alphas and mainmusicvol change only in the last two
        /// branches, so they hold still during launch.
        /// </summary>
        public void DrawNewGameUnderUI(ref GameTime gameTime)
        {
            if (launchingGame)
            {
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);
                // Text alpha is 1 minus the two windows' transitions added together, so the text
                // is fully visible only when both are 0 and is gone once they sum to 1 or more.
                Color textColor = new Color(1, 1, 1, 1 - (raceSelectWindow.transition + galaxyWindow.transition));
                string nextString = "";
                // Appends one dot per loop pass, giving a trailing run of dots whose length grows
                // and wraps with animTime modulo 10.
                for (int i = 0; i < Shared.animTime % 10; i++)
                    nextString += ".";
                // Both lines are placed using the measured size of a fixed string rather than the
                // text actually shown, so their left edge does not shift as generationPhase, the
                // dots or the percentage change.
                Vector2 loadingSize = Shared.MeasureString(18, true, "Generating Galaxy");
                Shared.DrawText(18, true, Shared.generationPhase + nextString, new Vector2(GameOptions.screenWidth / 2 - loadingSize.X / 2, GameOptions.screenHeight / 2 - loadingSize.Y / 2), textColor);
                // The percentage line starts one text height below screen centre, which leaves a
                // half-height gap under the phase line.
                Shared.DrawText(18, true, Shared.generationProgress + "% Complete", new Vector2(GameOptions.screenWidth / 2 - loadingSize.X / 2, GameOptions.screenHeight / 2 + loadingSize.Y), textColor);
                SpriteBatchXNA.End();
            }
            else if (raceSelectWindow.transition > 0)
            {
                // The selected race's fade first gets a small constant step and then grows by a
                // percentage, so it speeds up as it rises; with animMult 1 and a start at 0, it
                // goes 0.0105, then 0.0215, then about 0.033, and is capped at 1.
                alphas[raceSelectWindow.selectedRace] += 0.01f * Shared.animMult;
                alphas[raceSelectWindow.selectedRace] *= 1.0f + 0.05f * Shared.animMult;
                if (alphas[raceSelectWindow.selectedRace] > 1)
                {
                    alphas[raceSelectWindow.selectedRace] = 1;
                }

                // Main music volume is only ever pushed down here, to at most 1 minus the selected
                // race's fade, so it falls as that race fades in.
                if (mainmusicvol > 1.0f - alphas[raceSelectWindow.selectedRace])
                {
                    mainmusicvol = 1.0f - alphas[raceSelectWindow.selectedRace];
                }
                for (int r = 0; r < raceSelectWindow.races.Count; r++)
                {
                    // Every other race is held at or below 1 minus the selected race's fade, which
                    // pulls previously shown races out as the selected one comes in.
                    if (r != raceSelectWindow.selectedRace)
                    {
                        alphas[r] = Math.Min(1.0f - alphas[raceSelectWindow.selectedRace], alphas[r]);
                    }
                    // This check runs before clamping, so any race at or below zero has
                    // Music.Reset called with its name on every frame it stays hidden.
                    if (alphas[r] <= 0)
                    {
                        Music.Reset(raceSelectWindow.races[r].name);
                    }
                    // Clamps to the range 0 to 1; the stored value matters because next frame's
                    // steps build on it.
                    if (alphas[r] > 1)
                    {
                        alphas[r] = 1;
                    }
                    if (alphas[r] < 0)
                    {
                        alphas[r] = 0;
                    }
                    // Only races with some fade left get shader setup and draws.
                    if (alphas[r] > 0)
                    {
                        // The shader alpha multiplies the race fade by the window transition, so
                        // even a fully faded-in race vanishes as the window transitions out.
                        holographicEffect.Parameters["alpha"].SetValue(alphas[r] * raceSelectWindow.transition);
                        holographicEffect.Parameters["frame"].SetValue(Shared.animTime);
                        holographicEffect.Parameters["genericdata"].SetValue(raceSelectWindow.races[r].images.mainScreenGenericData);
                        holographicEffect.Parameters["fadeedges"].SetValue(true);
                        holographicEffect.Parameters["blackness"].SetValue(1f);
                        var frontColor = Color.White;
                        // The background uses the technique named by the race's images. The batch
                        // runs in Immediate mode so each draw uses the effect state at the moment
                        // it is issued.
                        holographicEffect.CurrentTechnique = holographicEffect.Techniques[raceSelectWindow.races[r].images.effectNameBackground];
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate, holographicEffect);
                        frontColor = new Color(0, 0, 1, 1);
                        Texture2D bg = raceSelectWindow.races[r].images.background;
                        Texture2D fg = raceSelectWindow.races[r].images.header;
                        Texture2D scientist = raceSelectWindow.races[r].images.scientist;
                        Texture2D soldier = raceSelectWindow.races[r].images.soldier;
                        Texture2D diplomat = raceSelectWindow.races[r].images.diplomat;
                        // deltaX and deltaY are the screen-to-texture scale on each axis. Taking
                        // the larger one, maxD, sizes the background to cover the whole screen
                        // with no gaps, cropping on the other axis, before the Z part of
                        // mainScreenBackgroundPos scales it further.
                        float deltaX = (float)GameOptions.screenWidth / bg.Width;
                        float deltaY = (float)GameOptions.screenHeight / bg.Height;
                        float minD = Math.Min(deltaX, deltaY);
                        float maxD = Math.Max(deltaX, deltaY);
                        float bgx = raceSelectWindow.races[r].images.mainScreenBackgroundPos.X;
                        float bgy = raceSelectWindow.races[r].images.mainScreenBackgroundPos.Y;
                        float bgm = raceSelectWindow.races[r].images.mainScreenBackgroundPos.Z;
                        // Example: a 1920×1080 background on a 2560×1440 screen gives maxD ≈
                        // 1.333, so with Z = 1 it is drawn at 2560×1440.
                        float bgw = bg.Width * maxD * bgm;
                        float bgh = bg.Height * maxD * bgm;
                        // X and Y from mainScreenBackgroundPos give the background's top-left
                        // corner as fractions of the screen, with X also divided by deltaX; with
                        // bgx 0.1 and deltaX 1.333 on a 2560-wide screen, bgxx is 192.
                        float bgxx = GameOptions.screenWidth * bgx / deltaX;
                        float bgyy = GameOptions.screenHeight * bgy;
                        // The vertex colour carries the destination rectangle to the shader as
                        // screen fractions in RGBA order (x, y, width, height). XNA's float Color
                        // constructor clamps each channel to 0..1 and stores it as a byte, so
                        // negative or oversized values arrive clamped, with a precision of about
                        // 1/255.
                        frontColor = new Color(bgxx / GameOptions.screenWidth, bgyy / GameOptions.screenHeight, (float)bgw / GameOptions.screenWidth, (float)bgh / GameOptions.screenHeight);



                        SpriteBatchXNA.Draw(bg, new Rectangle((int)bgxx, (int)bgyy, (int)bgw, (int)bgh), frontColor);

                        // When the characters use a different technique, the batch is ended and
                        // reopened so the new technique applies to the following draws; when the
                        // names match, the same batch carries on.
                        if (raceSelectWindow.races[r].images.effectNameBackground != raceSelectWindow.races[r].images.effectNameCharacter)
                        {
                            SpriteBatchXNA.End();
                            holographicEffect.CurrentTechnique = holographicEffect.Techniques[raceSelectWindow.races[r].images.effectNameCharacter];
                            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate, holographicEffect);
                        }

                        //scientist
                        bgx = raceSelectWindow.races[r].images.mainScreenScientistPos.X;
                        bgy = raceSelectWindow.races[r].images.mainScreenScientistPos.Y;
                        bgm = raceSelectWindow.races[r].images.mainScreenScientistPos.Z;
                        // Character sizes use the same cover scale maxD as the background times
                        // their own Z, but their X and Y are centres, so half the size is
                        // subtracted. For example, a 512×1024 texture with Z 0.5, maxD 1.333 and
                        // position (0.5, 0.6) on a 2560×1440 screen is drawn at 341×682 at (1109,
                        // 522) after truncation.
                        bgw = scientist.Width * bgm * maxD;
                        bgh = scientist.Height * bgm * maxD;
                        bgxx = GameOptions.screenWidth * bgx - bgw / 2;
                        bgyy = GameOptions.screenHeight * bgy - bgh / 2;
                        // Each character gets its own normalised rectangle in the colour, computed
                        // the same way as the background's.
                        frontColor = new Color(bgxx / GameOptions.screenWidth, bgyy / GameOptions.screenHeight, (float)bgw / GameOptions.screenWidth, (float)bgh / GameOptions.screenHeight);

                        SpriteBatchXNA.Draw(scientist, new Rectangle((int)bgxx, (int)bgyy, (int)bgw, (int)bgh), frontColor);

                        //soldier
                        bgx = raceSelectWindow.races[r].images.mainScreenSoldierPos.X;
                        bgy = raceSelectWindow.races[r].images.mainScreenSoldierPos.Y;
                        bgm = raceSelectWindow.races[r].images.mainScreenSoldierPos.Z;
                        // The soldier uses the same centre-based placement and scaling as the
                        // scientist, taken from mainScreenSoldierPos.
                        bgw = soldier.Width * bgm * maxD;
                        bgh = soldier.Height * bgm * maxD;
                        bgxx = GameOptions.screenWidth * bgx - bgw / 2;
                        bgyy = GameOptions.screenHeight * bgy - bgh / 2;
                        frontColor = new Color(bgxx / GameOptions.screenWidth, bgyy / GameOptions.screenHeight, (float)bgw / GameOptions.screenWidth, (float)bgh / GameOptions.screenHeight);

                        SpriteBatchXNA.Draw(soldier, new Rectangle((int)bgxx, (int)bgyy, (int)bgw, (int)bgh), frontColor);

                        //diplomat
                        bgx = raceSelectWindow.races[r].images.mainScreenDiplomatPos.X;
                        bgy = raceSelectWindow.races[r].images.mainScreenDiplomatPos.Y;
                        bgm = raceSelectWindow.races[r].images.mainScreenDiplomatPos.Z;
                        // The diplomat likewise uses mainScreenDiplomatPos; all three characters
                        // are drawn in the one batch that follows the technique check.
                        bgw = diplomat.Width * bgm * maxD;
                        bgh = diplomat.Height * bgm * maxD;
                        bgxx = GameOptions.screenWidth * bgx - bgw / 2;
                        bgyy = GameOptions.screenHeight * bgy - bgh / 2;
                        frontColor = new Color(bgxx / GameOptions.screenWidth, bgyy / GameOptions.screenHeight, (float)bgw / GameOptions.screenWidth, (float)bgh / GameOptions.screenHeight);

                        SpriteBatchXNA.Draw(diplomat, new Rectangle((int)bgxx, (int)bgyy, (int)bgw, (int)bgh), frontColor);

                        // Closing the batch here gives each visible race its own batch and
                        // technique selection.
                        SpriteBatchXNA.End();
                    }
                }
            }
            else
            {
                // With no race transition, main music volume climbs by a step and then by a
                // percentage scaled by deltaTime, so it speeds up on the way back to 1; from 0
                // with deltaTime 0.016, it reaches 0.016 × 1.08 ≈ 0.0173 after one frame.
                mainmusicvol += 1.0f * Shared.deltaTime;
                mainmusicvol *= 1.0f + 5.0f * Shared.deltaTime;
                if (mainmusicvol > 1)
                {
                    mainmusicvol = 1;
                }
                // Every race fade is set to 1 minus the volume, so all race backdrops reach 0
                // exactly when the music is back to full.
                for (int r = 0; r < raceSelectWindow.races.Count; r++)
                {
                    alphas[r] = 1.0f - mainmusicvol;
                }
            }

        }

        /// <summary>
        /// Draws the UI layer of the new-game screen: the back and next buttons and the galaxy and
        /// race selection windows. While the race window is transitioning, it also draws a black
        /// description band and a row of trait icons for each race that still has a fade in alphas.
        /// Those fades come from DrawNewGameUnderUI, so each row's opacity follows the crossfade
        /// set there. SpriteBatchXNA.Draw is issued here without any Begin in this method, so it
        /// relies on a batch that is already open.
        /// </summary>
        public void DrawNewGameUIMask(ref GameTime gameTime)
        {


            // sw and sh are the screen size relative to a 1920×1080 reference, and sc starts as
            // the smaller of the two.
            float sw = (float)GameOptions.screenWidth / 1920;
            float sh = (float)GameOptions.screenHeight / 1080;
            float sc = sw;
            if (sw > sh) sc = sh;

            backButton.Draw(0);
            nextButton.Draw(0);

            // ten is 10 pixels scaled by uiScale and truncated, for example 12 at uiScale 1.25.
            int ten = (int)(Shared.uiScale * 10);
            // The galaxy window is drawn before the race window, so where they overlap the race
            // window lands on top.
            galaxyWindow.Draw(Color.White, GameOptions.uiColour, true);
            raceSelectWindow.Draw(Color.White, GameOptions.uiColour, true);

            if (raceSelectWindow.transition > 0)
            {
                // The band is built by centring a half-size, uiScale-scaled descBox at
                // screenWidth/3.5 and 35% of the height. Only its Y and height are kept, and it is
                // widened to the full screen width. With descBox 800×400, uiScale 1 and a
                // 1080-high screen, it spans y 278 to 478 across the whole width.
                Vector2 centre = new Vector2(GameOptions.screenWidth / 3.5f, (int)(GameOptions.screenHeight * 0.35f));
                Rectangle descRect = new Rectangle((int)(centre.X - descBox.Width * 0.5f * Shared.uiScale * 0.5f), (int)(centre.Y - descBox.Height * 0.5f * Shared.uiScale * 0.5f), (int)(descBox.Width * Shared.uiScale * 0.5f), (int)(descBox.Height * Shared.uiScale * 0.5f));
                descRect = new Rectangle(0, descRect.Y, GameOptions.screenWidth, descRect.Height);
                SpriteBatchXNA.Draw(descBox, descRect, Color.Black);

                for (int r = 0; r < raceSelectWindow.races.Count; r++)
                {

                    // Every race with a positive fade gets a trait row, so during a crossfade the
                    // outgoing and incoming races' rows overlap at the same spot.
                    if (alphas[r] > 0)
                    {
                        sc = Math.Max(sw, sh);

                        Race myRace = raceSelectWindow.races[r];
                        // Opacity is the square of the window transition times the race fade, so
                        // it ramps in slowly; at transition 0.5 and fade 1, the alpha is 0.25.
                        Color frontColor = new Color(1.0f, 1.0f, 1.0f, raceSelectWindow.transition * raceSelectWindow.transition * alphas[r]);
                        Color frontColorAbility = new Color(0.8f, 1.0f, 0.8f, raceSelectWindow.transition * raceSelectWindow.transition * alphas[r]);
                        Color frontColorHandicap = new Color(1.0f, 0.8f, 0.8f, raceSelectWindow.transition * raceSelectWindow.transition * alphas[r]);
                        Vector2 centreAnim = new Vector2(GameOptions.screenWidth / 3.5f, (int)(GameOptions.screenHeight * 0.35f));
                        Rectangle descRectAnim = new Rectangle((int)(centreAnim.X - descBox.Width * 0.5f * Shared.uiScale * 0.5f), (int)(centreAnim.Y - descBox.Height * 0.5f * Shared.uiScale * 0.5f), (int)(descBox.Width * Shared.uiScale * 0.5f), (int)(descBox.Height * Shared.uiScale * 0.5f));

                        Vector2 headerCentre = new Vector2(GameOptions.screenWidth / 3.5f, (int)(GameOptions.screenHeight * 0.15f));
                        Texture2D headerTitle = raceSelectWindow.races[r].images.header;
                        Rectangle headerTitleRect = new Rectangle(descRectAnim.X + descRectAnim.Width / 20, (int)(descRectAnim.Y + descRectAnim.Height / 20 + Shared.uiScale * 28), descRectAnim.Width - descRectAnim.Width / 10, descRectAnim.Height - descRectAnim.Height / 10);

                        // The row starts ten×10 right of the back button and ten×10 above the
                        // screen bottom, and each icon drawn moves goodex right by its width plus
                        // ten.
                        int goodex = backButton.bounds.Right + ten * 10;
                        int goodey = GameOptions.screenHeight - ten * 10;
                        // Each true flag adds one icon, and the order of these checks sets the
                        // left-to-right order of the icons.
                        if (myRace.creative)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.ancient)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.eatscoal)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.blackMarket)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.lithovore)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.lucky)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.unlucky)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetOrbitalScan)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.telepathic)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.transdimensional)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.uncreative)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.warlord)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetShipCruiser)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        // Numeric traits are compared with a neutral value: multipliers such as
                        // armourHP against 1, and bonuses such as armourRegen against 0. A value
                        // above it adds an icon here, a value below it adds one in the second run
                        // further down, and an exactly neutral value adds none; for example,
                        // armourHP 1.2 or 0.8 each give one icon, while 1.0 gives none.
                        if (myRace.armourHP > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.armourRegen > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.shieldHP > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.shieldRegen > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.combatSpeedBonus > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.beamWeaponDamage > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.projectileWeaponDamage > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.droneWeaponDamage > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.missileWeaponDamage > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        // Tax bonus is ignored for Robotic races, in both directions.
                        if (myRace.taxBonus > 1 && myRace.archetype != Race.Archetype.Robotic)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.scanRange > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.spyRollBonusRace > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.researchFactor > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.populationGrowthRate > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.metalProductionFactorRace > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.foodProductionFactorRace > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.moraleIncreaseRaceBonus > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.groundCombatBonusRace > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.diplomacy > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        // Home planet resources use their own baselines: 2 for ancient ruins, 4
                        // for coal, food and ore, 0 for gold and 1 for uranium.
                        if (myRace.homePlanetAncientRuins > 2)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetCoal > 4)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetFood > 4)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetGold > 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetOre > 4)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetUranium > 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }

                        // From here the same traits are checked on the other side of their
                        // baselines, in the same order, so a race's above-baseline icons always
                        // come before its below-baseline ones.
                        if (myRace.armourHP < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.armourRegen < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.shieldHP < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.shieldRegen < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.combatSpeedBonus < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.beamWeaponDamage < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.projectileWeaponDamage < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.droneWeaponDamage < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.missileWeaponDamage < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        // As in the first run, Robotic races skip the tax comparison.
                        if (myRace.taxBonus < 1 && myRace.archetype != Race.Archetype.Robotic)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.scanRange < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.spyRollBonusRace < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.researchFactor < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.populationGrowthRate < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.metalProductionFactorRace < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.foodProductionFactorRace < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.moraleIncreaseRaceBonus < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.groundCombatBonusRace < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.diplomacy < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        // A race with exactly 2 ruins, 4 coal, food or ore, 0 gold or 1 uranium
                        // gets no icon for that resource in either run.
                        if (myRace.homePlanetAncientRuins < 2)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetCoal < 4)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetFood < 4)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetGold < 0)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        if (myRace.homePlanetOre < 4)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                        // The row never wraps: goodex keeps growing with each icon, however many
                        // traits a race has.
                        if (myRace.homePlanetUranium < 1)
                        {
                            blank.Move(goodex, goodey);
                            blank.Draw(frontColor, frontColor);
                            goodex += blank.bounds.Width + ten;
                        }
                    }
                }
            }
        }

    }
}
