/*
 * Draws the main menu screen in three passes. DrawUnderUI renders the 3D backdrop: a skybox, then
 * the galaxy star chart, nebulas, dust and stars, then a planet globe. Each of these fades or
 * hides by a scaler taken from TransitionPosition or from the galaxy and race-select window
 * transitions. DrawUIMasks and DrawUI draw the main menu when mainMenu is true and the new-game
 * routines otherwise. DrawUI positions and labels the buttons, draws the logo and version, draws
 * the open side panel clipped by a stencil mask, and highlights the button for that panel. The
 * panel drawers set the hover fields (loadingOver, deleteOver, quickLoadOver, challengeOver), and
 * both menu methods reset these first, so the fields only reflect the current frame's mouse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Predestination
{
    public partial class MainMenuScreen : GameScreen
    {
        #region DRAW_CODE

        /// <summary>
        /// Renders everything beneath the UI. The galaxy layers and the planet both need
        /// Shared.GameInitialised, and the planet also needs mainMenu. Before initialisation only
        /// the skybox is drawn.
        /// </summary>
        public override void DrawUnderUI(ref GameTime gameTime)
        {
            // While uninitialised, TransitionPosition is pinned at 0.5, which is exactly the value
            // at which the (0.5 - TransitionPosition) * 2 fade scalers below evaluate to zero.
            if (!Shared.GameInitialised)
            { TransitionPosition = 0.5f; }

            // The skybox is drawn on every call with the galaxy camera, before any other layer, so
            // everything else composites over it.
            Skybox.Draw(Shared.cameraGalaxy, gameTime);

            // Draw galaxy map in background
            if (Shared.GameInitialised)
            {
                if (Game1.galaxyScreen != null && Galaxy.nebulas != null && Galaxy.dust != null)
                {
                    // Runs before any galaxy layer reads Shared.cameraGalaxy's position, view and
                    // projection.
                    UpdateCameraPosition();

                    // Worked values: a TransitionPosition of 0 gives 1, of 0.25 gives 0.5, and of
                    // 0.5 or more gives 0 or less, which skips the layers. An open galaxy window
                    // overrides this with the square of its transition (0.5 gives 0.25). The
                    // race-select window is checked last, so it wins and gives 1 - t² (0.5 gives
                    // 0.75).
                    float starMapScaler = (0.5f - TransitionPosition) * 2.0f;
                    if (galaxyWindow != null && galaxyWindow.transition > 0.0f)
                    { starMapScaler = galaxyWindow.transition * galaxyWindow.transition; }
                    if (raceSelectWindow != null && raceSelectWindow.transition > 0.0f)
                    { starMapScaler = 1.0f - raceSelectWindow.transition * raceSelectWindow.transition; }

                    // Fade the starmap only
                    if (starMapScaler > 0.0f)
                    {
                        // Galaxy background
                        // Turn off the depth buffer
                        GraphicsStates.SetState(GraphicsStates.State.DrawPreMultipliedAlpha);
                        // With depth reads and writes off, the chart plane neither tests against
                        // nor fills the depth buffer, so the layers after it draw over it in
                        // submission order.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

                        // Details
                        Game1.galaxyScreen.DrawStarChartPlane(0.1f * starMapScaler, GameOptions.galaxyScreenStarHeightLineAlpha, false, starMapScaler, starMapScaler, null);

                        // Turn off the depth buffer
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        // Each layer sets blend, depth and cull state again before it draws, so
                        // its look does not depend on what the previous draw call left behind.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                        // Nebulas are added on top of the chart at a quarter of the scaler's
                        // strength.
                        Galaxy.nebulas.Draw(Game1.galaxyScreen.starEffect, true, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, 1f, 0.25f * starMapScaler, true);
                        // Dust uses subtractive blending, so it darkens what the nebulas added, at
                        // half the scaler's strength.
                        GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                        // Dust is drawn with a slightly larger size argument (1.2) than the
                        // nebulas (1).
                        Galaxy.dust.Draw(Game1.galaxyScreen.starEffect, true, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, 1.2f, 0.5f * starMapScaler, true);

                        // Stars
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        // Stars write depth without reading it, so they always draw but leave
                        // depth values behind for anything drawn later in the frame.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn)
                        ;
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                        // The alpha is stored on the shared starfield object before DrawGlow, so
                        // the stars fade with starMapScaler. The value stays on that object after
                        // this method returns.
                        Game1.galaxyScreen.playableStarField.alpha = starMapScaler;
                        Game1.galaxyScreen.playableStarField.DrawGlow(Game1.galaxyScreen.starEffect, false, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, -1, 1f);
                    }
                }

                // Draw planet on the main menu
                if (mainMenu && Game1.planetScreen != null && PlanetScreen.instance.terrain != null)
                {
                    // Fade the thing out
                    float galaxyMapScaler = (0.5f - TransitionPosition) * 2.0f;
                    // The same override order as the galaxy scaler applies: the galaxy window's
                    // transition squared, then the race-select window's 1 - t², which takes
                    // priority.
                    if (galaxyWindow != null && galaxyWindow.transition > 0.0f)
                    { galaxyMapScaler = galaxyWindow.transition * galaxyWindow.transition; }

                    if (raceSelectWindow != null && raceSelectWindow.transition > 0.0f)
                    { galaxyMapScaler = 1.0f - raceSelectWindow.transition * raceSelectWindow.transition; }

                    // Here the scaler only decides whether the globe is drawn. It is not passed to
                    // any planet draw call.
                    if (galaxyMapScaler > 0.0f)
                    {
                        // Calculate the distance matrix
                        Matrix rotationMatrix = Matrix.CreateRotationX(Shared.cameraPlanet.updownRot) *
                                                Matrix.CreateRotationY(Shared.cameraPlanet.leftrightRot) *
                                                Matrix.CreateRotationZ(Shared.cameraPlanet.zRot);

                        // Our coord system is not the same, so we need to rotate the globe to face the correct way
                        Matrix coordinateSystemFudgeMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(180.0f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-90.0f));
                        // XNA multiplies row vectors, so this world matrix applies the camera
                        // rotations first, then the axis re-orientation, and then (after the next
                        // step) the translation.
                        Matrix centrePlanetWorld = Matrix.Multiply(rotationMatrix, coordinateSystemFudgeMatrix);

                        Vector3 planetCentrePosition = new Vector3(861280f, 1325920f, 1613120f);

                        centrePlanetWorld = Matrix.Multiply(centrePlanetWorld, Matrix.CreateTranslation(planetCentrePosition));

                        Matrix view = Matrix.Invert(centrePlanetWorld);

                        Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(Shared.cameraPlanet.field), Shared.cameraPlanet.Viewport.Width / (float)Shared.cameraPlanet.Viewport.Height, Shared.cameraPlanet.Viewport.MinDepth, Shared.cameraPlanet.Viewport.MaxDepth);

                        // The planet camera is forced to fixed angles and a fixed position on
                        // every frame this runs, so the menu globe always shows the same framing
                        // whatever was in cameraPlanet before.
                        Shared.cameraPlanet.leftrightRot = 0.0f;
                        Shared.cameraPlanet.updownRot = -1.55f;
                        Shared.cameraPlanet.zRot = -0.68f;
                        Shared.cameraPlanet.cameraPosition = new Vector3(861280f, 1585920f, 1613120f);

                        // Update rebuilds the camera's view and projection from the values just
                        // assigned. The matrices and position read on the next lines come from
                        // that rebuild.
                        Shared.cameraPlanet.Update(false);
                        view = Shared.cameraPlanet.viewMatrix;
                        projection = Shared.cameraPlanet.projection;
                        planetCentrePosition = Shared.cameraPlanet.cameraPosition;
                        Shared.cameraPlanet.Update(false);//so that the position isn't offset in the next frame rendering.

                        // The terrain's light direction is set to a fixed vector before any
                        // terrain pass, so shading on the menu globe is the same every frame.
                        PlanetScreen.instance.terrain.dayLightVector = new Vector4(-25000, -15418, 5440, 1);

                        // Enable alpha blending
                        GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                        // The solid terrain is drawn with depth testing and writing on and
                        // clockwise culling, so nearer faces of the globe hide farther ones.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);

                        // Render terrain first
                        PlanetScreen.instance.terrain.Draw(Shared.frame, view, projection, planetCentrePosition);

                        // As the globe is semi-transparent use additive
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        // Water and fog are drawn additively with depth off, so they brighten the
                        // terrain beneath instead of being blocked by the depth the terrain just
                        // wrote.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                        PlanetScreen.instance.terrain.DrawWater(Shared.animTime);

                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                        // The fog pass uses the same frame, view, projection and centre as the
                        // terrain pass, so both line up on the globe.
                        PlanetScreen.instance.terrain.DrawJustFog(Shared.frame, view, projection, planetCentrePosition);

                        // Enable alpha blending
                        GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                        // Alpha blending with depth read and write is restored here, so code
                        // drawing after the globe starts from that state.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
                    }
                }
            }

            // Outside the main menu, the new-game background is drawn over the galaxy and planet
            // layers rendered above.
            if (!mainMenu)
            {
                DrawNewGameUnderUI(ref gameTime);
            }

            // The counter moves at most once for each time canAdvanceAFrame is true. Clearing the
            // flag here means it must be set again before the next increment.
            if (mainMenu && canAdvanceAFrame)
            {
                firstOpenCounter++;
                canAdvanceAFrame = false;
            }
        }

        /// <summary>
        /// Mask pass: mirrors DrawUI's choice between the main menu and the new-game screen, so the
        /// mask shapes match what that mode draws.
        /// </summary>
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            if (mainMenu)
            {
                DrawMainMenuMask();
            }
            else
            {
                DrawNewGameUIMask(ref gameTime);
            }
        }

        /// <summary>
        /// UI pass. The main menu branch also repositions and relabels its buttons each frame,
        /// inside DrawMainMenu.
        /// </summary>
        public override void DrawUI(ref GameTime gameTime)
        {
            if (mainMenu)
            {
                DrawMainMenu(ref gameTime);
            }
            else
            {
                DrawNewGameUI(ref gameTime);
            }
        }

        /// <summary>
        /// Lays out the button column and sets button texts every frame. It then draws the logo,
        /// buttons, version label and the open panel, and finally the blue highlight behind the
        /// button whose panel is open.
        /// </summary>
        public void DrawMainMenu(ref GameTime gameTime)
        {
            // Need to position buttons and panels
            int drawLeft = (int)(80 * Shared.uiScale);
            // The column starts a quarter of the way down the screen plus the height of panelTop.
            // Only panelTop's height is read here, so it does not matter that panelTop is moved
            // later in this method. For example, with a screen height of 1080 and a panel top 60
            // high, the column starts at 330.
            int drawY = GameOptions.screenHeight / 4 + panelTop.bounds.Height;
            // Gap between buttons, 2 pixels at a uiScale of 1.
            int barBuffer = (int)(2 * Shared.uiScale);

            #region RepositionButtons
            // Position buttons
            tutorialButton.Move(drawLeft, drawY);
            // Every step below moves down by tutorialButton's height plus barBuffer, whatever the
            // height of the button just placed.
            drawY += tutorialButton.bounds.Height + barBuffer;

            // Half-height gaps split the column into groups. With a button height of 40 and
            // uiScale 1, if tutorial sits at Y, new game sits at Y + 42 + 20 = Y + 62.
            drawY += tutorialButton.bounds.Height / 2;

            newGameButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            storyModeButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            challengeMapsButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            drawY += tutorialButton.bounds.Height / 2;

            quickLoadButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            drawY += tutorialButton.bounds.Height / 2;
            // A full extra row plus a half gap are added here, so options sits 1.5 rows plus
            // barBuffer below the slot that would follow load game.
            drawY += tutorialButton.bounds.Height + barBuffer;

            optionsButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            drawY += tutorialButton.bounds.Height / 2;

            reportButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            feedbackButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            drawY += tutorialButton.bounds.Height / 2;

            quitButton.Move(drawLeft, drawY);
            drawY += tutorialButton.bounds.Height + barBuffer;

            // The tick goes at the tutorial button's right edge and top, and only once the
            // tutorial has been completed. The same flag gates its drawing below.
            if (GameOptions.gameplayCompletedTutorial)
            {
                tutorialTick.Move(tutorialButton.bounds.Right, tutorialButton.bounds.Y);
            }
            #endregion

            #region Texts
            // Texts and grayed-out flags are reassigned on every call, so changes made elsewhere
            // to these fields last only until the next DrawMainMenu.
            tutorialButton.text = "Tutorial";
            tutorialButton.grayedOut = false;

            newGameButton.text = "Sandbox Game";
            newGameButton.grayedOut = false;

            storyModeButton.text = "Story Missions";
            storyModeButton.grayedOut = false;

            challengeMapsButton.text = "Challenge Maps";
            challengeMapsButton.grayedOut = false;

            quickLoadButton.text = "Load Game";
            quickLoadButton.grayedOut = false;

            multiplayerButton.text = "Multiplayer";
            multiplayerButton.grayedOut = true;

            downloadModsButton.text = "Modding";
            downloadModsButton.grayedOut = true;

            optionsButton.text = "Options";
            optionsButton.grayedOut = false;

            reportButton.text = "Intro Sequence";
            reportButton.grayedOut = false;

            feedbackButton.text = "Credits";
            feedbackButton.grayedOut = false;

            quitButton.text = "Quit Game";
            quitButton.grayedOut = false;

            #endregion

            //  Now draw the menu itself
            float fadeTransparency = 1.0f;
            int ten = (int)(10 * Shared.uiScale);
            Microsoft.Xna.Framework.Color white = new Color(1f, 1f, 1f, 1f * fadeTransparency);
            Microsoft.Xna.Framework.Color gray = new Color(0.7f, 0.7f, 0.7f, 0.7f * fadeTransparency);

            // Reset all these
            loadingOver = -1;
            deleteOver = -1;
            quickLoadOver = false;
            missionOver = -1;
            challengeOver = -1;

            //  Main menu logo - start
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

            // The logo is centred horizontally at its scaled size, and its top sits 10% of its
            // scaled height below the screen top. For example, an 800×200 logo at uiScale 1 gives
            // x = width/2 - 400, y = 20, size 800×200.
            Rectangle logoRect = new Rectangle(GameOptions.screenWidth / 2 - (int)(logo.Width * 0.5f * Shared.uiScale), (int)(logo.Height * Shared.uiScale * 0.1f), (int)(logo.Width * Shared.uiScale), (int)(logo.Height * Shared.uiScale));

            SpriteBatchXNA.Draw(logo, logoRect, Color.White);

            // Now the main menu buttons
            quitButton.Draw(0);
            feedbackButton.Draw(0);
            reportButton.Draw(0);
            optionsButton.Draw(0);
            quickLoadButton.Draw(0);
            challengeMapsButton.Draw(0);
            storyModeButton.Draw(0);
            newGameButton.Draw(0);
            tutorialButton.Draw(0);
            if (GameOptions.gameplayCompletedTutorial)
            {
                tutorialTick.Draw(0);
            }

            // The version string is centred in a 300-wide box anchored to the top-right corner, 10
            // scaled pixels down.
            Shared.DrawTextInBox(16, true, "V" + versionName,
                new Rectangle(GameOptions.screenWidth - (int)(300 * Shared.uiScale), (int)(10 * Shared.uiScale), (int)(300 * Shared.uiScale), (int)(80 * Shared.uiScale)),
                Microsoft.Xna.Framework.Color.White, Shared.CentreAxis.bothAxes);

            // Draw the panel
            if ((MainUI.menuMenu != null))
            {
                // Any open panel places panelTop centred horizontally at a quarter of the screen
                // height. panelSquare hangs directly below it with the same X and width and a
                // fixed height scaled by uiScale.
                if (panelMode != PanelMode.None)
                {
                    panelTop.Move(GameOptions.screenWidth / 2 - panelTop.bounds.Width / 2, GameOptions.screenHeight / 4);
                    panelSquare.bounds = new Rectangle(panelTop.bounds.X,
                        panelTop.bounds.Bottom, panelTop.bounds.Width,
                        (int)(666 * Shared.uiScale));

                    panelTop.Draw(white, white, 0);
                    panelSquare.Draw(white, white, 0);

                    // The batch must end before the stencil clear and the change of state, because
                    // state is set per Begin.
                    SpriteBatchXNA.End();

                    // Use the alpha channel to get the mask of the main panel
                    Shared.Device.Clear(ClearOptions.Stencil, Color.Transparent, 0.0f, 0);
                    // Clearing stencil to 0 and then drawing panelSquare with the alpha-test
                    // effect writes a stencil mark only where panelSquare's pixels pass the alpha
                    // test. That mark is the panel's shape.
                    SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

                    panelSquare.Draw(white, white, 0);

                    SpriteBatchXNA.End();

                    // Then draw the rest of the screen with anything outside this mask
                    SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                }

                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

                // Things to go on this panel, depending on the panel mode
                #region Things!
                if (panelMode == PanelMode.LoadGame)
                {
                    // Only one panel's contents is drawn, chosen by panelMode. PanelMode.None
                    // draws nothing here.
                    DrawPanelLoadGame(ten, ref white, ref gray);
                }
                else if (panelMode == PanelMode.Options)
                {
                    DrawPanelOptions(ten, ref white, ref gray);
                }
                else if (panelMode == PanelMode.ChallengeMap)
                {
                    // For the scrolled panels the scrollbar offset is negated, so rows move up as
                    // it grows. An offset of 120 starts the first row 120 pixels higher.
                    ColouredUIElement.ResetScrollbar();
                    DrawPanelChallengeMap(ten, ref white, ref gray, -challengeScrollbar.moduleListScrollOffset);
                    challengeScrollbar.Draw(white);
                }
                else if (panelMode == PanelMode.StoryMode)
                {
                    // Same scrolled layout as the challenge panel, driven by storyScrollbar's
                    // offset.
                    ColouredUIElement.ResetScrollbar();
                    DrawPanelStoryMode(ten, ref white, ref gray, -storyScrollbar.moduleListScrollOffset);
                    storyScrollbar.Draw(white);
                }


                #endregion
            }

            // Closes the batch that the panel contents were drawn in.
            SpriteBatchXNA.End();

            // Draw the backgrounds to the buttons

            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);

            // After the panel, the open panel's button gets an additive Shared.blue overlay in its
            // own batch. No overlay is drawn when panelMode is None.
            if (panelMode == PanelMode.LoadGame)
            {
                SpriteBatchXNA.Draw(quickLoadButton.whiteImage, quickLoadButton.bounds, Shared.blue);
            }
            else if (panelMode == PanelMode.StoryMode)
            {
                SpriteBatchXNA.Draw(storyModeButton.whiteImage, storyModeButton.bounds, Shared.blue);
            }
            else if (panelMode == PanelMode.ChallengeMap)
            {
                SpriteBatchXNA.Draw(challengeMapsButton.whiteImage, challengeMapsButton.bounds, Shared.blue);
            }
            else if (panelMode == PanelMode.Options)
            {
                SpriteBatchXNA.Draw(optionsButton.whiteImage, optionsButton.bounds, Shared.blue);
            }

            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Draws the button and panel shapes for the mask pass. It opens no sprite batch of its own
        /// and never moves the buttons, so it uses the positions DrawMainMenu last assigned. Only
        /// quitButton's text is set here.
        /// </summary>
        public void DrawMainMenuMask()
        {
            quitButton.text = "Quit Game";
            quitButton.grayedOut = false;

            // Now draw the menu itself
            float fadeTransparency = 1.0f;
            int ten = (int)(10 * Shared.uiScale);
            Microsoft.Xna.Framework.Color white = new Color(1f, 1f, 1f, 1f * fadeTransparency);
            Microsoft.Xna.Framework.Color gray = new Color(0.7f, 0.7f, 0.7f, 0.7f * fadeTransparency);

            // Reset all these
            loadingOver = -1;
            deleteOver = -1;
            quickLoadOver = false;
            missionOver = -1;
            challengeOver = -1;
            
            quitButton.Draw(0);
            feedbackButton.Draw(0);
            reportButton.Draw(0);
            optionsButton.Draw(0);
            quickLoadButton.Draw(0);
            challengeMapsButton.Draw(0);
            storyModeButton.Draw(0);
            newGameButton.Draw(0);
            tutorialButton.Draw(0);
            if (GameOptions.gameplayCompletedTutorial)
            {
                tutorialTick.Draw(0);
            }
            
            // Draw the panel
            if ((MainUI.menuMenu != null))
            {
                if (panelMode != PanelMode.None)
                {
                    // Panel placement is identical to DrawMainMenu's, so the mask covers the same
                    // rectangle the UI pass draws.
                    panelTop.Move(GameOptions.screenWidth / 2 - panelTop.bounds.Width / 2, GameOptions.screenHeight / 4);
                    panelSquare.bounds = new Rectangle(panelTop.bounds.X,
                        panelTop.bounds.Bottom, panelTop.bounds.Width,
                        (int)(666 * Shared.uiScale));

                    panelTop.Draw(white, white, 0);
                    panelSquare.Draw(white, white, 0);
                }
            }
        }

        /// <summary>
        /// Draws ten slots in two columns of five. Slot 9 is a "Latest Save" shortcut. Slots 0–8
        /// show a save button, a delete button when the slot has races, a heading, and a row of
        /// race hexes.
        /// </summary>
        private void DrawPanelLoadGame(int ten, ref Color white, ref Color gray)
        {
            // Panel index 2 of MainUI.menuMenu supplies the slot button images and labels, the
            // delete images (buttons[i + 9]) and the headings.
            Panel loadGame = MainUI.menuMenu.panels[2];

            Shared.DrawTextInBox(25, true, "Load Game:",
                panelTop.bounds, white, Shared.CentreAxis.bothAxes);

            for (int i = 0; i < 10; i++)
            {
                // first column or second column
                int j = i;
                // Slots 0–4 use the left column. Slots 5–9 move to the panel's centre X and
                // restart the row index j at 0.
                int x = panelTop.bounds.X + ten / 3;
                int y;

                if (i >= 5)
                {
                    j = i - 5;
                    x = panelTop.bounds.Center.X + ten / 4;
                }

                // At uiScale 1 (ten = 10), row j sits at bottom + 5 + 132·j, so j = 4 lands at
                // bottom + 533. Each slot is 130 high and half the panel width minus 5 wide.
                y = panelTop.bounds.Bottom + ten / 2
                    + ((int)(654 * Shared.uiScale) / 5 + ten / 4) * j;

                int width = panelTop.bounds.Width / 2 - ten / 2;
                int height = (int)(655 * Shared.uiScale) / 5 - ten / 10;

                panelRectangle.bounds = new Rectangle(x, y, width, height);

                panelRectangle.Draw(white, white, 0);

                // this is the Play button
                Rectangle slotbutton = new Rectangle(0, 0, 0, 0);
                // Slot 9 is not a save slot. It shows the latest save's label, or "(None)" when no
                // save number is recorded.
                if (i == 9)
                {
                    string text = "Latest Save:";

                    // The line break is added unless the latest save number is 9 itself.
                    if (GameOptions.lastSavedSlotNumber != 9)
                    { text += " \n"; }

                    slotbutton = new Rectangle(panelRectangle.bounds.X + ten + ten / 2,
                        panelRectangle.bounds.Y + ten + ten / 2, (int)(loadGame.buttons[i - 1].whiteImage.Width * Shared.uiScale),
                        (int)(loadGame.buttons[i - 1].whiteImage.Height * Shared.uiScale));

                    // A negative latest-save number takes the grayed "(None)" branch. That branch
                    // sets no hover marker, so it cannot be clicked through quickLoadOver.
                    if(GameOptions.lastSavedSlotNumber >= 0)
                    {
                        if (slotbutton.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            SpriteBatchXNA.Draw(loadGame.buttons[i - 1].whiteImage, slotbutton, white);
                            // Set only while the mouse is inside the shortcut's rectangle, and
                            // reset to false at the start of each menu draw.
                            quickLoadOver = true;
                        }

                        Shared.DrawTextInBox(10, true, loadGame.buttons[i].text, slotbutton,
                            white, Shared.CentreAxis.bothAxes);

                        // The latest slot's label comes from buttons[number - 1]. For example, a
                        // latest save of 3 appends buttons[2]'s text.
                        text += loadGame.buttons[GameOptions.lastSavedSlotNumber - 1].text;

                        // Draw the button after the text
                        SpriteBatchXNA.Draw(loadGame.buttons[i - 1].whiteImage, slotbutton,
                            white);
                        Shared.DrawTextInBox(10, true, text, slotbutton,
                            white, Shared.CentreAxis.bothAxes);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(loadGame.buttons[i - 1].whiteImage, slotbutton,
                            gray);

                        text += " \n (None)";

                        Shared.DrawTextInBox(10, true, text, slotbutton,
                            gray, Shared.CentreAxis.bothAxes);
                    }

                }
                else
                {
                    slotbutton = new Rectangle(panelRectangle.bounds.X + ten + ten / 2,
                        panelRectangle.bounds.Y + ten + ten / 2, (int)(loadGame.buttons[i].whiteImage.Width * Shared.uiScale),
                        (int)(loadGame.buttons[i].whiteImage.Height * Shared.uiScale));
                    
                    // A slot counts as occupied only when saveRaces has an entry for it with at
                    // least one race. Otherwise it is drawn grayed, without a delete button or
                    // hover marker.
                    if (saveRaces.Count > i && saveRaces[i].Count > 0)
                    {
                        SpriteBatchXNA.Draw(loadGame.buttons[i].whiteImage, slotbutton,
                            white);

                        // While hovered, the slot image is drawn a second time over itself and
                        // loadingOver records the slot index.
                        if (slotbutton.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            SpriteBatchXNA.Draw(loadGame.buttons[i].whiteImage, slotbutton, white);
                            loadingOver = i;
                        }

                        Shared.DrawTextInBox(10, true, loadGame.buttons[i].text, slotbutton,
                            white, Shared.CentreAxis.bothAxes);

                        // Delete button
                        Rectangle deleteButton = new Rectangle(slotbutton.X + ten / 4
                            , slotbutton.Bottom - ten * 3 - ten / 2,
                            (int)(loadGame.buttons[i + 9].whiteImage.Width * Shared.uiScale),
                            (int)(loadGame.buttons[i + 9].whiteImage.Height * Shared.uiScale));

                        SpriteBatchXNA.Draw(loadGame.buttons[i + 9].whiteImage, deleteButton,
                            white);

                        // deleteOver is checked separately from loadingOver. Because the delete
                        // button sits inside the slot button, both can be set in the same frame.
                        if (deleteButton.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            SpriteBatchXNA.Draw(loadGame.buttons[i + 9].whiteImage, deleteButton,
                                white);
                            deleteOver = i;
                        }
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(loadGame.buttons[i].whiteImage, slotbutton,
                            gray);

                        Shared.DrawTextInBox(10, true, loadGame.buttons[i].text, slotbutton,
                            gray, Shared.CentreAxis.bothAxes);
                    }

                    // The heading text and colour come from headings[i]. They are drawn centred on
                    // a point 64 scaled pixels left of the slot's right edge and 7 above its
                    // bottom.
                    Microsoft.Xna.Framework.Color headingColour =
                        loadGame.headings[i].textColor;
                    string headingText = loadGame.headings[i].heading;
                    Vector2 headingDraw = new Vector2(slotbutton.Right - Shared.uiScale * 64,
                        slotbutton.Bottom - Shared.uiScale * 7);

                    Shared.DrawText(10, true, headingText, headingDraw, headingColour, Shared.CentreAxis.bothAxes);
                }

                // Draw the buttons with races on them
                if (saveRaces.Count > i)
                {
                    List<string> raceList = saveRaces[i];

                    int n = 0;

                    for (int raceIndex = 0; raceIndex < 8; raceIndex++)
                    {
                        int x2 = slotbutton.Right + ten / 2
                            + blankHex.bounds.Width * (n % 4);
                        int y2 = slotbutton.Top;

                        if (raceIndex > 3)
                        {
                            x2 += blankHex.bounds.Width / 2;
                            y2 += (int)(blankHex.bounds.Height * 0.75f);
                        }

                        n++;

                        // A grayed blank hex is drawn at every position first, so empty positions
                        // still show an outline. Positions without a race stop after this.
                        blankHex.grayedOut = true;

                        blankHex.Move(x2, y2);
                        blankHex.Draw(white, white, 0);

                        if (raceList.Count <= raceIndex)
                        {
                            continue;
                        }

                        // Race icons are looked up by the race name stored for the save.
                        Race.RaceImages raceImage = Race.raceImages[raceList[raceIndex]];

                        raceImage.smallhexDiplomat.Move(x2, y2);
                        raceImage.smallhexDiplomat.Draw(white, white, 0);

                        // saveRacesEliminated is indexed by slot and race position, parallel to
                        // saveRaces. It overlays the eliminated marker on that hex.
                        if (saveRacesEliminated[i][raceIndex])
                        {
                            eliminated.Move(x2, y2);
                            eliminated.Draw(white, white, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one row per challenge mission, shifted by the scroll offset. Each row has an icon,
        /// a lock when locked, a name, a description and three medal icons. challengeOver records
        /// the hovered unlocked row.
        /// </summary>
        private void DrawPanelChallengeMap(int ten, ref Color white, ref Color gray, int scrollbarOffset)
        {
            Shared.DrawTextInBox(25, true, "Challenge Maps:",
                panelTop.bounds, white, Shared.CentreAxis.bothAxes);

            int x = panelTop.bounds.X + ten / 4;
            int y = panelTop.bounds.Bottom + ten / 4;

            // The offset is added to y here, once, and every row is placed from y.
            y += scrollbarOffset;

            // The row width leaves ten/2 plus 16 scaled pixels of the panel unused on the right.
            int width = panelTop.bounds.Width - ten / 2 - (int)(Shared.uiScale * 16);

            // Rows are 130 scaled pixels high and spaced by ten, so at uiScale 1 row i starts at y
            // + 140·i.
            int height = (int)(130 * Shared.uiScale);
            for (int i = 0; i < missionChallenge.Count; i++)
            {
                SingleplayerMission mission = missionChallenge[i];

                panelRectangle.bounds = new Rectangle(x, y, width, height);

                panelRectangle.Draw(white, white, 0);
                // Locked missions are never highlighted and never set challengeOver. The hover
                // highlight briefly switches the batch to additive to redraw the row background,
                // then reopens it with alpha blending.
                if (!mission.locked && panelRectangle.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    SpriteBatchXNA.End();
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                    panelRectangle.Draw(white, white, 0);
                    SpriteBatchXNA.End();
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                    challengeOver = i;
                }

                missionChallengeIcons[i].Move(x + ten / 5, y + ten / 5);
                missionChallengeIcons[i].Draw(white, white, 0);

                // The "Play Mission" label appears over the icon only on the row hovered in this
                // frame, because challengeOver is reset to -1 before drawing.
                if (challengeOver == i)
                {
                    Shared.DrawTextInBox(18, true, "Play \n Mission", missionChallengeIcons[i].bounds, white, Shared.CentreAxis.bothAxes);
                }

                if (mission.locked)
                {
                    lockIcon.bounds = missionChallengeIcons[i].bounds;
                    lockIcon.Draw(white, white, 0);
                }

                // The description box starts a quarter of the row width in, a quarter of its
                // height down plus ten/2, and covers 61% of the width and 67% of the height. The
                // name box reuses its X and width but spans the row's top 30%.
                Rectangle textRectangle = new Rectangle(panelRectangle.bounds.X + panelRectangle.bounds.Width / 4,
                    panelRectangle.bounds.Y + panelRectangle.bounds.Height / 4 + ten / 2,
                    (int)(panelRectangle.bounds.Width * 0.61f), (int)(panelRectangle.bounds.Height * 0.67f));

                Shared.DrawTextInBox(10, true, mission.description, textRectangle, white, Shared.CentreAxis.none);

                textRectangle = new Rectangle(textRectangle.X, panelRectangle.bounds.Y,
                    textRectangle.Width, (int)(panelRectangle.bounds.Height * 0.30f));

                Shared.DrawTextInBox(14, true, mission.name, textRectangle, white, Shared.CentreAxis.bothAxes);

                // Bronze is placed near the row's right edge and a third of the way down. Silver
                // sits half an icon to the left and three-quarters of an icon lower. Gold sits
                // directly right of silver, at silver's height.
                bronzeIcon.Move(panelRectangle.bounds.Right - bronzeIcon.bounds.Width - bronzeIcon.bounds.Width / 2 - ten * 2,
                    panelRectangle.bounds.Y + panelRectangle.bounds.Height / 3 - bronzeIcon.bounds.Height / 2 - ten / 2);
                // Each medal is grayed out until that tier of the mission has been completed.
                bronzeIcon.grayedOut = !mission.missionCompletedBronze;
                bronzeIcon.Draw(white, white, 0);

                silverIcon.Move(bronzeIcon.bounds.X - (int)(bronzeIcon.bounds.Width * 0.5f),
                    bronzeIcon.bounds.Y + (int)(bronzeIcon.bounds.Height * 0.75f));
                silverIcon.grayedOut = !mission.missionCompletedSilver;
                silverIcon.Draw(white, white, 0);

                goldIcon.Move(silverIcon.bounds.Right,
                    silverIcon.bounds.Y);
                goldIcon.grayedOut = !mission.missionCompletedGold;
                goldIcon.Draw(white, white, 0);

                // The next row starts ten pixels below this one.
                y += panelRectangle.bounds.Height + ten;
            }
        }

        /// <summary>
        /// Splits the panel into three background columns. Graphics checkboxes and sliders go in
        /// the first column and gameplay ones in the second. The third column gets only its
        /// background here.
        /// </summary>
        private void DrawPanelOptions(int ten, ref Color white, ref Color gray)
        {
            Shared.DrawTextInBox(25, true, "Options:",
                    panelTop.bounds, white, Shared.CentreAxis.bothAxes);

            int x = panelSquare.bounds.X + ten * 3;
            int y = panelSquare.bounds.Y + ten * 3;

            // Panel gfx
            panelRectangle.bounds = new Rectangle(panelSquare.bounds.X + ten / 5, panelSquare.bounds.Y + ten / 5,
                panelSquare.bounds.Width / 3 - ten / 5, panelSquare.bounds.Height - ten / 5 * 2);

            panelRectangle.Draw(white, white, 0);
            // Each shift moves the background a third of the panel width minus ten/5*2/3. In
            // integer arithmetic with ten = 10, that extra term is 2*2/3 = 1.
            panelRectangle.MoveBy(panelSquare.bounds.Width / 3 - ten / 5 * 2 / 3, 0);
            panelRectangle.Draw(white, white, 0);
            panelRectangle.MoveBy(panelSquare.bounds.Width / 3 - ten / 5 * 2 / 3, 0);
            panelRectangle.Draw(white, white, 0);

            // Graphics
            sliderHeader.Move(x, y);
            sliderHeader.Draw(white, white, 0);

            Shared.DrawTextInBox(12, true, "Graphics:", sliderHeader.bounds,
                white, Shared.CentreAxis.bothAxes);

            y += sliderHeader.bounds.Height + ten * 3;

            // Each checkbox has its label drawn ten pixels right of the box and vertically centred
            // on it. The next checkbox goes below, at the box height plus ten/2.
            for(int i = 0; i < optionsCheckboxesGraphics.Count;i++)
            {
                optionsCheckboxesGraphics[i].Move(x, y);
                optionsCheckboxesGraphics[i].Draw(white, white, 1f);

                Shared.DrawText(12, true, optionsCheckboxesGraphicsText[i],
                    new Vector2(optionsCheckboxesGraphics[i].checkbox.bounds.Right + ten,
                    optionsCheckboxesGraphics[i].checkbox.bounds.Center.Y), white, Shared.CentreAxis.yAxis);

                // Uses the checkbox's own height, so taller checkboxes push the rows below further
                // down.
                y += optionsCheckboxesGraphics[i].checkbox.bounds.Height + ten / 2;
            }


            #region Graphics
            // Graphics
            y += ten * 2;
            // Each slider gets a header with its label and then the slider right beneath it. y
            // advances by the slider background's height plus ten/2.
            for(int i = 0; i < optionsSlidersGraphics.Count; i++)
            {
                sliderHeader.Move(x, y);
                sliderHeader.Draw(white, white, 0);

                Shared.DrawTextInBox(12, true, optionsSlidersGraphicsText[i], sliderHeader.bounds,
                    white, Shared.CentreAxis.bothAxes);

                y += sliderHeader.bounds.Height;

                optionsSlidersGraphics[i].Move(x, y);
                optionsSlidersGraphics[i].Draw(white, white, 1f);

                y += optionsSlidersGraphics[i].sliderBackground.bounds.Height + ten / 2;
            }
            #endregion

            #region Gameplay
            // The gameplay column starts one third of the panel width across plus three tens, and
            // it restarts at the same top as the graphics column.
            x = panelSquare.bounds.X + panelSquare.bounds.Width / 3 + ten * 3;
            y = panelSquare.bounds.Y + ten * 3;
            
            sliderHeader.Move(x, y);
            sliderHeader.Draw(white, white, 0);

            Shared.DrawTextInBox(12, true, "Gameplay:", sliderHeader.bounds,
                white, Shared.CentreAxis.bothAxes);

            y += sliderHeader.bounds.Height + ten * 3;

            for (int i = 0; i < optionsCheckboxesGameplay.Count; i++)
            {
                optionsCheckboxesGameplay[i].Move(x, y);
                // Gameplay checkboxes use the single-colour Draw overload, while graphics
                // checkboxes pass two colours and 1f.
                optionsCheckboxesGameplay[i].Draw(white);
                Shared.DrawText(12, true, optionsCheckboxesGameplayText[i],
                    new Vector2(optionsCheckboxesGameplay[i].checkbox.bounds.Right + ten,
                    optionsCheckboxesGameplay[i].checkbox.bounds.Center.Y), white, Shared.CentreAxis.yAxis);

                y += optionsCheckboxesGameplay[i].checkbox.bounds.Height + ten / 2;
            }

            y += ten * 2;
            // Same header-then-slider layout as the graphics sliders, using the gameplay lists and
            // their matching text lists by index.
            for (int i = 0; i < optionsSlidersGameplay.Count; i++)
            {
                sliderHeader.Move(x, y);
                sliderHeader.Draw(white, white, 0);

                Shared.DrawTextInBox(12, true, optionsSlidersGameplayText[i], sliderHeader.bounds,
                    white, Shared.CentreAxis.bothAxes);

                y += sliderHeader.bounds.Height;

                optionsSlidersGameplay[i].Move(x, y);
                optionsSlidersGameplay[i].Draw(white, white, 1f);

                y += optionsSlidersGameplay[i].sliderBackground.bounds.Height + ten / 2;
            }
            #endregion
        }
        #endregion
    }
}
