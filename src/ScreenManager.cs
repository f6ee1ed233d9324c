using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and automatically routes input to the
    /// topmost active screen.
    /// </summary>
    public class ScreenManager : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// The live stack, bottom to top; the last entry is the top screen, which gets input and
        /// the full draw path.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Scratch copy refilled every Update and popped from the end, so screens added or removed
        /// during an update do not change this frame's iteration.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        /// <summary>
        /// Screens queued by AddScreen; they join the stack in Draw only once no current screen is
        /// transitioning, hidden or fading to black.
        /// </summary>
        List<GameScreen> screensToAdd = new List<GameScreen>();

        /// <summary>
        /// The highlight lists below run in parallel: index i in each refers to the same entry.
        /// Every add, remove and clear must touch all seven lists together, or the indexes drift
        /// apart.
        /// </summary>
        public static List<ColouredUIElement> highlights = new List<ColouredUIElement>();
        public static List<Color> highlightColours = new List<Color>();
        public static List<Rectangle> highlightBounds = new List<Rectangle>();
        /// <summary>
        /// Per-entry opacity from 0 to 1. It rises while hovered and falls otherwise, and the entry
        /// is dropped once it reaches 0.
        /// </summary>
        public static List<float> mouseoverFade = new List<float>();
        /// <summary>
        /// Lets one element carry several highlights at once; an entry is keyed by the element
        /// together with this ID.
        /// </summary>
        public static List<int> highlightID = new List<int>();
        public static List<bool> highlightRequiresMouseover = new List<bool>();
        public static List<bool> highlightDeactivated = new List<bool>();

        Tutorial tutorial;

        Texture2D blankTexture;

        public static RenderTarget2D renderTargetGlobal;
        public static RenderTarget2D renderTargetBlurHorizontal;
        public static RenderTarget2D renderTargetBlurVertical;

        Effect blurEffect;

        bool isInitialized;

        bool traceEnabled;

        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game) : base(game)
        {
            // One shared tutorial instance, also published on Game1 and handed to whichever
            // tutorial-aware screen is on top.
            tutorial = new Tutorial();
            Game1.tutorial = tutorial;
        }

        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Until this is set, AddScreenInstantly and RemoveScreen skip LoadContent and
            // UnloadContent. LoadContent then loads any screens already on the stack.
            isInitialized = true;
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Tell each of the screens to load their content.
            blankTexture = Shared.Content.Load<Texture2D>("blank");
            blurEffect = Shared.Content.Load<Effect>("Shaders\\postprocessblur");
            
            // All three targets match the configured screen size, so the blur passes can copy one
            // onto another at Vector2.Zero with no scaling. PreserveContents keeps
            // renderTargetGlobal's pixels when other targets are bound in between, so Draw can
            // return to it and keep composing.
            renderTargetGlobal = new RenderTarget2D(Shared.Device, GameOptions.screenWidth, GameOptions.screenHeight, true, SurfaceFormat.Color, Shared.Device.PresentationParameters.DepthStencilFormat, Shared.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            renderTargetBlurHorizontal = new RenderTarget2D(Shared.Device, GameOptions.screenWidth, GameOptions.screenHeight, true, SurfaceFormat.Color, Shared.Device.PresentationParameters.DepthStencilFormat, Shared.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            renderTargetBlurVertical = new RenderTarget2D(Shared.Device, GameOptions.screenWidth, GameOptions.screenHeight, true, SurfaceFormat.Color, Shared.Device.PresentationParameters.DepthStencilFormat, Shared.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }

        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Update, Draw and the add and remove methods all lock the same list, so the stack
            // cannot change partway through a pass from another thread.
            lock (screens)
            {
                screensToUpdate.Clear();

                // Make a copy of the current screen list (Updates require it); we don't want to add screens until after all updates are done
                foreach (GameScreen screen in screens)
                    screensToUpdate.Add(screen);

                bool otherScreenHasFocus = false;
                bool coveredByOtherScreen = false;

                // Shared time and the input state are refreshed before tutorials and screens run,
                // so every consumer this frame sees the same snapshot.
                Shared.UpdateTime(gameTime);
                KeyboardHandler.UpdateKeyboardState();
                MouseHandler.UpdateMouseState(ref gameTime);

                // Runs before any screen's HandleInput, so a tutorial popup can absorb clicks and
                // keys first.
                HandleTutorials(ref gameTime);
                if (Shared.executingEndTurnMethod)
                {
                    Game1.cursor = MouseCursor.WaitArrow;
                }
                else
                {
                    Game1.cursor = Game1.cursorStandard;
                }


                Music.Process();

                // Walks from the top screen down. The first screen in an input-taking state gets
                // focus, and every screen under it sees otherScreenHasFocus as true.
                while (screensToUpdate.Count > 0)
                {
                    // Pop the topmost screen off the list.
                    GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                    screensToUpdate.RemoveAt(screensToUpdate.Count - 1);                    

                    // Update the screen
                    screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                    if ((screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active || screen.ScreenState == ScreenState.FadingFromBlack) || (screen.ScreenState == ScreenState.FadingToBlack))
                    {
                        // Before the game is initialised, every screen in a qualifying state gets
                        // this block, not only the topmost one.
                        if (!otherScreenHasFocus || !Shared.GameInitialised)
                        {
                            // Give the topmost screen input focus
                            if (Shared.endingTurn && !Shared.endTurnThread.IsAlive)
                            {

                            }
                            // If using another form, disable input
                            bool disableInput = false;
                            // Input is dropped while the cursor is outside the client area or
                            // another window is active, so clicks aimed at other forms never reach
                            // the game.
                            if (!(new Rectangle(0, 0, Game1.reference.form.ClientBounds.Width, Game1.reference.form.ClientBounds.Height).Contains(MouseHandler.x, MouseHandler.y)))
                            {
                                disableInput = true; ;
                            }
                            if (!Game1.reference.IsActive)
                            {
                                disableInput = true;

                            }
                            // Before initialisation, input is never disabled, whatever the cursor
                            // position or active window.
                            if(Shared.GameInitialised == false)
                            {
                                disableInput = false;
                            }
                            if (!disableInput)
                            {
                                // Screens still transitioning on or fading to black get PostUpdate
                                // and take focus, but receive no input.
                                if (screen.ScreenState == ScreenState.Active || screen.ScreenState == ScreenState.FadingFromBlack)
                                {
                                    screen.HandleInput(ref gameTime, ref MouseHandler.x, ref MouseHandler.y, ref MouseHandler.xdif, ref MouseHandler.ydif, ref MouseHandler.scrolldif, ref MouseHandler.click, ref MouseHandler.clickRelease, ref MouseHandler.rightclick, ref MouseHandler.rightclickRelease, ref MouseHandler.leftmousedown, ref MouseHandler.rightmousedown, ref MouseHandler.doubleClick);
                                    Debug_Mode.HandleDebugKeys(screen);
                                }
                            }
                            // Runs even when input was disabled, as long as the screen holds
                            // focus.
                            screen.PostUpdate();

                            otherScreenHasFocus = true;

                        }

                        // If this is a non-popup screen, this and everything below it should be covered
                        if (!screen.IsPopup)
                            coveredByOtherScreen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles tutorials and stops keyboard/mouse input as necessary
        /// </summary>
        void HandleTutorials(ref GameTime gameTime)
        {
            // With no screens there is no top screen, and the per-frame resets below are skipped
            // too.
            if (screensToUpdate.Count == 0)
                return;

            GameScreen topScreen = screensToUpdate[screensToUpdate.Count - 1];


            // We update tutorial stuff here due to input priority - mouse events should be fully absorbed at this point, making sure popups don't cause windows underneath to be updated
            if (tutorial != null && TutorialPopup.tutorials != null && TutorialPopup.tutorials.Count > 0)
                SetTutorialVariables(topScreen);

            // Clear mouse input queue
            // This is done so the top ui elements steal raw input but can use a queued response to do something on this frame
            MouseHandler.disableClick = false;
            // These flags are reset every frame and set again only if a tutorial popup reports it
            // is open, so a closed tutorial never leaves the game paused.
            Shared.paused = false;
            Shared.interactedWithMenu = false;

            KeyboardHandler.keyboardDisabled = false;

            if (tutorial != null && TutorialPopup.tutorials != null && TutorialPopup.tutorials.Count > 0)
                if (tutorial.planetscreen || tutorial.galaxyscreen || tutorial.diplomacyscreen || tutorial.shipyardscreen || tutorial.fleetcombatscreen)
                {
                    tutorial.Update();

                    // While a popup animates open or closed, clicks and keys are swallowed so they
                    // cannot act on the screen underneath.
                    if (TutorialPopup.opening || TutorialPopup.closing)
                    {
                        MouseHandler.click = false;
                        KeyboardHandler.keyboardDisabled = true;
                    }

                    int result = TutorialPopup.Update(topScreen, ref gameTime, ref MouseHandler.x, ref MouseHandler.y, ref MouseHandler.xdif, ref MouseHandler.ydif, ref MouseHandler.scrolldif, ref MouseHandler.click, ref MouseHandler.clickRelease, ref MouseHandler.rightclick, ref MouseHandler.rightclickRelease, ref MouseHandler.leftmousedown, ref MouseHandler.rightmousedown, ref MouseHandler.doubleClick);


                    // Consider game paused if tutorial is open or opening
                    if (result == 2)
                    {
                        Shared.paused = true;
                        Shared.interactedWithMenu = true;
                    }
                    else
                        Shared.paused = false;
                }

            // Remove remaining mouse clicks
            if (MouseHandler.disableClick)
            {
                MouseHandler.click = false;
                MouseHandler.leftmousedown = false;
                MouseHandler.Reset();
            }

            // The keyboard stays disabled for the whole time a popup is opened, opening or
            // closing, not only while it animates.
            if (TutorialPopup.opened || TutorialPopup.opening || TutorialPopup.closing)
                KeyboardHandler.keyboardDisabled = true;

        }

        /// <summary>
        /// Sets tutorial variables
        /// </summary>
        void SetTutorialVariables(GameScreen topScreen)
        {
            // All screen flags are cleared first, so at most one is true: the one matching the
            // current top screen.
            tutorial.planetscreen = false;
            tutorial.galaxyscreen = false;
            tutorial.shipyardscreen = false;
            tutorial.diplomacyscreen = false;
            tutorial.fleetcombatscreen = false;

            // Guarded because races may be absent or shorter than myRace before a level is set up.
            if (Level.races != null)
                if (Level.races.Count > Level.myRace)
                    tutorial.myRace = Level.races[Level.myRace];

            // Only these five screen types take part in tutorials. Any other top screen leaves
            // every flag false, and HandleTutorials then skips tutorial.Update.
            if (topScreen is GalaxyScreen)
            {
                GalaxyScreen galaxyScreen = (GalaxyScreen)topScreen;
                galaxyScreen.tutorial = tutorial;
                galaxyScreen.tutorial.galaxyscreen = true;
            }
            else if (topScreen is PlanetScreen)
            {
                PlanetScreen planetScreen = (PlanetScreen)topScreen;
                planetScreen.tutorial = tutorial;
                planetScreen.tutorial.planetscreen = true;
            }
            else if (topScreen is DiplomacyScreen)
            {
                DiplomacyScreen diplomacyScreen = (DiplomacyScreen)topScreen;
                diplomacyScreen.tutorial = tutorial;
                diplomacyScreen.tutorial.diplomacyscreen = true;
            }
            else if (topScreen is FleetCombat)
            {
                FleetCombat fleetCombatScreen = (FleetCombat)topScreen;
                fleetCombatScreen.tutorial = tutorial;
                fleetCombatScreen.tutorial.fleetcombatscreen = true;
            }
            else if (topScreen is ShipYardScreen)
            {
                ShipYardScreen shipYardScreen = (ShipYardScreen)topScreen;
                shipYardScreen.tutorial = tutorial;
                shipYardScreen.tutorial.shipyardscreen = true;
            }
        }



        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            lock (screens)
            {
                Shared.frame++;

                Mouse.SetCursor(Game1.cursor);

                // Add new screens if applicable
                if (screensToAdd.Count > 0)
                {
                    // New screens wait until every current screen has finished fading out, which
                    // AddScreen starts by calling FadeToBlack on each one.
                    bool anyTransitioning = false;
                    foreach (GameScreen screen in screens)
                    {
                        if (screen.ScreenState == ScreenState.TransitionOff || screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Hidden || screen.ScreenState == ScreenState.FadingToBlack)
                            anyTransitioning = true;
                    }
                    if (!anyTransitioning)
                    {
                        // Add all at once
                        for (int i = 0; i < screensToAdd.Count; i++)
                            AddScreenInstantly(screensToAdd[i], null);

                        screensToAdd.Clear();
                    }
                }


                if (screens.Count > 0)
                {
                    GameScreen topScreen = screens[screens.Count - 1];
                    // Runs before renderTargetGlobal is bound, so the screen can render to its own
                    // targets without overwriting the frame being built.
                    topScreen.PreDrawToRenderTargets(ref gameTime);
                    Shared.Device.SetRenderTarget(renderTargetGlobal);
                    Shared.Device.Clear(Color.Black);

                    GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

                    // The scene beneath the interface. With uiBlur on, this is what gets blurred
                    // behind the UI panels.
                    topScreen.DrawUnderUI(ref gameTime);

                    if (GameOptions.uiBlur)
                    {
                        float blurStrength = 1f;
                        float pixelSize = 3f;
                        float saturation = 0.5f;
                        // Brightness is negative (-0.65), so the blurred backdrop is darkened as
                        // well as blurred.
                        float brightness = 0.0f - 0.65f;
                        float contrast = 0.1f;

                        // pixelSize is converted to texture coordinates. On a 1920x1080 screen, 3
                        // pixels gives about (0.00156, 0.00278).
                        blurEffect.Parameters["pixelSize"].SetValue(new Vector2(pixelSize / GameOptions.screenWidth, pixelSize / GameOptions.screenHeight));
                        blurEffect.Parameters["brightness"].SetValue(brightness);
                        blurEffect.Parameters["saturation"].SetValue(saturation);
                        blurEffect.Parameters["contrast"].SetValue(contrast);
                        blurEffect.Parameters["blurStrength"].SetValue(blurStrength);

                        // Separable blur: technique 1 writes a first pass into the vertical
                        // target, then technique 0 blurs that into the horizontal target. The two
                        // passes read and write different targets.
                        Shared.Device.SetRenderTarget(renderTargetBlurVertical);
                        Shared.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Black, 1.0f, 0);
                        blurEffect.CurrentTechnique = blurEffect.Techniques[1];
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate, blurEffect);
                        SpriteBatchXNA.Draw(renderTargetGlobal, Vector2.Zero, Color.White);

                        SpriteBatchXNA.End();


                        Shared.Device.SetRenderTarget(renderTargetBlurHorizontal);
                        // Depth 1 as everywhere else: DesktopGL hands a changed clear depth to glClearDepth wrongly, after which
                        // every depth clear came out near 0 and no depth-tested 3D draw passed. This target holds only sprites.
                        Shared.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Transparent, 1.0f, 0);
                        blurEffect.CurrentTechnique = blurEffect.Techniques[0];
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate, blurEffect);
                        SpriteBatchXNA.Draw(renderTargetBlurVertical, Vector2.Zero, Color.White);
                        SpriteBatchXNA.End();

                        // Only the stencil is cleared here, so the scene drawn under the UI stays
                        // in renderTargetGlobal.
                        Shared.Device.SetRenderTarget(renderTargetGlobal);
                        Shared.Device.Clear(ClearOptions.Stencil, Color.Transparent, 0, 0);

                        SpriteBatchXNA.masking = true;
                        // UI masks, the tutorial popup and open windows are written into the
                        // stencil only. The blurred image is then drawn through that stencil, so
                        // blur appears only behind those shapes.
                        SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
                        if(GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyHeld(Keys.F11))
                        {
                            // Hide UI for screenshot
                        }
                        else
                        {
                            topScreen.DrawUIMasks(ref gameTime);
                            TutorialPopup.DrawActive();
                            if (MainUI.tooltips != null)
                            {
                                // true selects the mask pass for open windows; the later visible
                                // pass uses false.
                                MainUI.DrawWindowsOpen(true);
                                MainUI.tooltips.Draw(Color.White);
                            }
                            SpriteBatchXNA.masking = false;
                        }
                        SpriteBatchXNA.End();

                        // Draws the blurred copy where the stencil was marked, covering the sharp
                        // scene under the UI.
                        SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
                        SpriteBatchXNA.Draw(renderTargetBlurHorizontal, Vector2.Zero, Color.White);
                        SpriteBatchXNA.End();


                        // The stencil is cleared again so later stencil passes start empty.
                        Shared.Device.Clear(ClearOptions.Stencil, Color.Transparent, 0, 0);
                    }
                    GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                    if (GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyHeld(Keys.F11))
                    {
                        // Hide UI for screenshot
                    }
                    else
                    {
                        topScreen.DrawUI(ref gameTime);
                        Debug_Mode.DrawDebugOverlay(topScreen);

                        // The mission overlay is drawn only in real missions, and only while the
                        // diplomacy, shipyard and fleet combat screens are inactive.
                        // FleetCombat.instance may be null, unlike the other two instances.
                        if (Level.singleplayerMission != null)
                            if (Level.singleplayerMission.realMission)
                                if (DiplomacyScreen.instance.IsActive == false)
                                    if (ShipYardScreen.instance.IsActive == false)
                                        if (FleetCombat.instance == null || !FleetCombat.instance.IsActive)
                                            Level.singleplayerMission.Draw();
                        // The tutorial popup and tooltips are drawn after the screen UI and
                        // mission overlay, so they sit on top of them.
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                        TutorialPopup.DrawActive();
                        if (MainUI.tooltips != null)
                        {
                            MainUI.DrawWindowsOpen(false);
                            MainUI.tooltips.Draw(Color.White);
                        }
                    }
                    // DrawBlackness runs last and is outside the F11 check, so fades still show
                    // with the UI hidden. The batch begun at 412 is ended afterwards; with F11
                    // held, no batch is begun in that block.
                    topScreen.DrawBlackness(ref gameTime);
                    SpriteBatchXNA.End();

                    TutorialPopup.DrawHighlights();

                }


                // Draw open popups such as planetscreen over the top of the galaxy screen
                foreach (GameScreen screen in screens)
                {
                    // Active popups, such as the planet screen, draw in stack order after the top
                    // screen pass, over the galaxy screen.
                    if (screen.IsPopup && screen.IsActive)
                    {
                        screen.DrawUnderUI(ref gameTime);
                        screen.DrawUI(ref gameTime);
                        screen.DrawBlackness(ref gameTime);

                    }
                }

                if (GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyHeld(Keys.F11))
                {
                    // Hide UI for screenshot
                }
                else
                {
                    // Fades are advanced and dead entries removed before drawing, so this loop
                    // only sees entries whose fade is above zero.
                    ProcessHighlights();

                    // Process and draw highlights
                    Shared.Device.Clear(ClearOptions.Stencil, Color.Transparent, 0, 0);

                    
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                    // Highlights also need to be set up for occluded objects, so this is repeated
                    for (int i = 0; i < highlights.Count; i++)
                    {
                        // A highlight with a parent is clipped to the parent's shape: the parent
                        // is drawn into the stencil, then the highlight is drawn additively only
                        // where the stencil is set.
                        if (highlights[i].parent != null)
                        {
                            SpriteBatchXNA.End();
                            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
                            highlights[i].parent.Draw(0);
                            SpriteBatchXNA.End();

                            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive, SpriteSortMode.Immediate);
                        }
                        // Alpha is the mouseover fade scaled by how far the top screen has
                        // transitioned in. With fade 0.5 and transitionPosition 0.2, alpha is
                        // multiplied by 0.4.
                        Color fadeColour = new Color(highlightColours[i].ToVector4() * new Vector4(1, 1, 1, mouseoverFade[i] * (1f - screens[screens.Count - 1].transitionPosition)));

                        // Bounds recorded through AddHighlight or UpdateBounds are written back to
                        // the element before it draws, so the glow follows the element's latest
                        // reported position.
                        highlights[i].bounds = highlightBounds[i];
                        highlights[i].Draw(fadeColour, fadeColour, 0.8214f, 0);
                        if (highlights[i].parent != null)
                        {
                            SpriteBatchXNA.End();
                            // Reset stencil buffer for next draw
                            Shared.Device.Clear(ClearOptions.Stencil, Color.Transparent, 0, 0);

                            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                        }
                    }
                    SpriteBatchXNA.End();
                }
                
                // Everything so far was composed off screen. The finished frame is now copied to
                // the back buffer.
                Shared.Device.SetRenderTarget(null);
                Shared.Device.Clear(Color.Black);
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                SpriteBatchXNA.Draw(renderTargetGlobal, Vector2.Zero, Color.White);
                SpriteBatchXNA.End();
            }
        }

        /// <summary>
        /// Tells the top screen to fade to clear, telling it which command to execute when done (note that this might not fade to clear)
        /// </summary>
        public static void FadeTopScreen(string fadeCommand, string optionalCommandTag, string fadeMessage)
        {
            // The top screen is the last entry in the stack.
            GameScreen[] screens = Game1.reference.screenManager.GetScreens();
            screens[screens.Length - 1].FadeToBlack(fadeCommand, optionalCommandTag, fadeMessage);
        }

        /// <summary>
        /// Adds a new screen to the screen manager, and fades out the other screens
        /// </summary>
        public void AddScreenInstantly(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            // A screen already on the stack is ignored, so adding it twice neither reloads nor
            // reorders it.
            lock (screens)
            {
                // Dont allow multiple instances of a screen
                if (screens.Contains(screen))
                    return;

                screen.ControllingPlayer = controllingPlayer;                
                screen.ScreenManager = this;

                // Special casing for planetscreen to check if it needs to set a new active planet
                if (screen is PlanetScreen)
                {
                    PlanetScreen ps = (PlanetScreen)screen;
                    // Negative opening numbers mean no planet was requested; both are reset to -1
                    // after use, so the request applies only once.
                    if (ps.openingPlanetNumber >= 0 && ps.openingStarNumber >= 0)
                        ps.SetPlanet(ps.openingStarNumber, ps.openingPlanetNumber);
                    ps.ReInitialise();
                    ps.openingPlanetNumber = -1;
                    ps.openingStarNumber = -1;
                }

                if (isInitialized)
                {
                    screen.LoadContent();
                }

                screen.ScreenState = ScreenState.TransitionOn;
                // Starts at 1, fully off, unlike AddScreen, which starts a queued screen at 0.
                screen.TransitionPosition = 1f;
                screens.Add(screen);

                // Changing the stack drops every highlight, because their owners may belong to a
                // screen that is no longer on top.
                highlights.Clear();
                highlightID.Clear();
                highlightRequiresMouseover.Clear();
                highlightDeactivated.Clear();
                highlightColours.Clear();
                highlightBounds.Clear();
                mouseoverFade.Clear();
            }
        }

        /// <summary>
        /// Adds a new screen to the screen manager, and fades out the other screens
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null)
        {
            lock (screens)
            {
                // Queued rather than added now; Draw adds it after the current screens finish
                // fading to black.
                screensToAdd.Add(screen);

                // Fade screens out
                for (int i = 0; i < screens.Count; i++)
                {
                    ((GameScreen)screens[i]).FadeToBlack("", "", "");
                }

                screen.ScreenState = ScreenState.TransitionOn;
                screen.TransitionPosition = 0f;

                highlights.Clear();
                highlightID.Clear();
                highlightRequiresMouseover.Clear();
                highlightDeactivated.Clear();
                highlightColours.Clear();
                highlightBounds.Clear();
                mouseoverFade.Clear();
            }
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            lock (screens)
            {
                // Marked hidden and cleaned up before removal. Taking it out of screensToUpdate as
                // well stops the current Update loop from running it afterwards.
                screen.ScreenState = ScreenState.Hidden;
                screen.ExitCleanup();

                if (isInitialized)
                {
                    screen.UnloadContent();
                }

                screens.Remove(screen);
                screensToUpdate.Remove(screen);
                if (screens.Count > 0)
                {
                    // The screen now on top is set to transition position 1.
                    screens[screens.Count - 1].TransitionPosition = 1;
                }

                highlights.Clear();
                highlightID.Clear();
                highlightRequiresMouseover.Clear();
                highlightDeactivated.Clear();
                highlightColours.Clear();
                highlightBounds.Clear();
                mouseoverFade.Clear();
            }
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            lock (screens)
            {
                // A copy, so callers can iterate while screens are added or removed.
                return screens.ToArray();
            }
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = Shared.Device.Viewport;

            SpriteBatchXNA.Begin();
            // alpha is cast to a byte, so values outside 0 to 255 wrap rather than clamp.
            SpriteBatchXNA.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color((byte)0, (byte)0, (byte)0, (byte)alpha));
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToColour(int alpha, Color colour)
        {
            Viewport viewport = Shared.Device.Viewport;

            SpriteBatchXNA.Begin();

            SpriteBatchXNA.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(colour.R, colour.G, colour.B, (byte)alpha));

            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToImage(int alpha, Texture2D tex, Color colour)
        {
            Viewport viewport = Shared.Device.Viewport;

            SpriteBatchXNA.Begin();

            SpriteBatchXNA.Draw(tex, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(colour.R, colour.G, colour.B, (byte)alpha));

            SpriteBatchXNA.End();
        }

        /// <summary>
        /// UI components call this to update their highlight bounds for the next drawn frame occur
        /// </summary>
        internal static void UpdateHighlight(ColouredUIElement highlight, int id)
        {
            // Only entries matching both the element and the ID get new bounds. An unknown pair is
            // ignored, not added.
            if (highlights.Contains(highlight))
            {
                for (int i = 0; i < highlights.Count; i++)
                {
                    if (highlights[i] == highlight)
                    {
                        if (highlightID[i] == id)
                        {
                            highlightBounds[i] = new Rectangle(highlight.bounds.X, highlight.bounds.Y, highlight.bounds.Width, highlight.bounds.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UI components call this so the fade out is down to one component only
        /// Sets the activeOutglow of the highlight, so will fade out only
        /// </summary>
        internal static void RemoveHighlight(ColouredUIElement highlight, int id = -1, bool deactivateMouseoverHighlightsAlso = false)
        {
            if (highlights.Contains(highlight))
            {
                for (int i = 0; i < highlights.Count; i++)
                {
                    if (highlights[i] == highlight)
                    {
                        // An id of -1 matches every highlight on the element. Entries that require
                        // mouseover are deactivated only when deactivateMouseoverHighlightsAlso is
                        // true.
                        if (highlightID[i] == id || id == -1)
                        {
                            if (!highlightRequiresMouseover[i] | deactivateMouseoverHighlightsAlso)
                            {
                                // Deactivation does not remove the entry; ProcessHighlights fades
                                // it out and then removes it.
                                highlightDeactivated[i] = true;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// UI components call this if they need highlighting
        /// </summary>
        internal static void AddHighlight(ColouredUIElement highlight, Color highlightColour)
        {
            AddHighlight(highlight, highlightColour, 0);
        }


        /// <summary>
        /// UI components call this if they need highlighting and pass in a unique ID for that highlight (this is used for multiple highlights on the same object - such as shield and outglow)
        /// </summary>
        internal static void AddHighlight(ColouredUIElement highlight, Color highlightColour, int id)
        {
            AddHighlight(highlight, highlightColour, id, false);
        }

        /// <summary>
        /// UI components call this if they need highlighting and pass in a unique ID for that highlight (this is used for multiple highlights on the same object - such as shield and outglow).  The requiresMouseover flag causes the element to fade out when the mouse is not hovering over the element.
        /// </summary>
        internal static void AddHighlight(ColouredUIElement highlight, Color highlightColour, int id, bool requiresMouseover)
        {
            // An existing element-and-ID pair is updated in place, so calling this every frame
            // does not grow the lists. The requiresMouseover flag is kept from the first add.
            bool found = false;
            if (highlights.Contains(highlight))
            {
                for (int i = 0; i < highlights.Count; i++)
                {
                    if (highlights[i] == highlight)
                    {
                        if (highlightID[i] == id)
                        {
                            highlightColours[i] = highlightColour;
                            highlightBounds[i] = new Rectangle(highlight.bounds.X, highlight.bounds.Y, highlight.bounds.Width, highlight.bounds.Height);
                            found = true;
                        }
                    }
                }
            }
            if (!found)
            {
                highlights.Add(highlight);
                highlightID.Add(id);
                highlightRequiresMouseover.Add(requiresMouseover);
                highlightDeactivated.Add(false);
                highlightColours.Add(highlightColour);
                highlightBounds.Add(new Rectangle(highlight.bounds.X, highlight.bounds.Y, highlight.bounds.Width, highlight.bounds.Height));
                // Starts just above zero, so ProcessHighlights does not drop the entry on its
                // first pass before it can fade in.
                mouseoverFade.Add(0.01f);
            }
        }

        /// <summary>
        /// UI components call this if they need to update the bounds of an element they may have moved
        /// </summary>
        internal static void UpdateBoundsOnly(ColouredUIElement highlight, int id = -1)
        { // For if the ID is created new per button element draw, instead of assigned at a class level
            // An id of -1 updates every highlight on the element.
            if (highlights.Contains(highlight))
            {
                for (int i = 0; i < highlights.Count; i++)
                {
                    if (highlights[i] == highlight)
                    {
                        if (highlightID[i] == id || id == -1)
                        {
                            highlightBounds[i] = new Rectangle(highlight.bounds.X, highlight.bounds.Y, highlight.bounds.Width, highlight.bounds.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update ui highlights
        /// </summary>
        static void ProcessHighlights()
        {
            for (int i = 0; i < highlights.Count; i++)
            {
                bool tooltipOnElement = false;
                if (MainUI.tooltips != null && MainUI.tooltips.opened)
                {
                    // The tooltip counts as covering the element if any corner of the highlight
                    // falls inside it; the highlight then fades out.
                    if (MainUI.tooltips.tooltip.background.bounds.Contains(highlightBounds[i].Left, highlightBounds[i].Top))
                    {
                        tooltipOnElement = true;
                    }
                    if (MainUI.tooltips.tooltip.background.bounds.Contains(highlightBounds[i].Right, highlightBounds[i].Top))
                    {
                        tooltipOnElement = true;
                    }
                    if (MainUI.tooltips.tooltip.background.bounds.Contains(highlightBounds[i].Left, highlightBounds[i].Bottom))
                    {
                        tooltipOnElement = true;
                    }
                    if (MainUI.tooltips.tooltip.background.bounds.Contains(highlightBounds[i].Right, highlightBounds[i].Bottom))
                    {
                        tooltipOnElement = true;
                    }
                }
                bool mouseoverOverride = false;
                // Highlights that do not require mouseover, or elements that are activated and
                // flagged for it, count as always hovered, so they keep pulsing.
                if (!highlightRequiresMouseover[i])
                    mouseoverOverride = true;

                if (highlights[i].mouseoverOnActivated && highlights[i].activated)
                    mouseoverOverride = true;
                if (highlights[i].mouseoverOnActivatedAndMouseover && highlights[i].activated)
                    mouseoverOverride = true;

                bool mouseoverThis = highlightBounds[i].Contains(MouseHandler.x, MouseHandler.y);
                bool mouseoverParent = highlights[i].parent == null || highlights[i].parent.bounds.Contains(MouseHandler.x, MouseHandler.y);
                // A highlight whose element has not been drawn within about a tenth of a second of
                // the current game time counts as off screen, and is removed below straight away.
                bool highlightOnScreen = System.Math.Abs(highlights[i].lastdrawn - Shared.time.TotalGameTime.TotalSeconds) < 0.10000000149011612;
                if (mouseoverOverride) // Changed to mouseover all the time (so buildings/ship flash as they pulse) for elements that don't use mouse at all/don't rely on element activation
                {
                    mouseoverThis = true;
                    mouseoverParent = true;
                }

                // Deactivation, being off screen and being grayed out each override every hover
                // rule above.
                if (highlightDeactivated[i])
                {
                    mouseoverThis = false;
                    mouseoverParent = false;
                }
                if (!highlightOnScreen)
                {
                    mouseoverThis = false;
                    mouseoverParent = false;
                }

                if (highlights[i].grayedOut)
                {
                    mouseoverThis = false;
                    mouseoverParent = false;
                }

                // Nothing fades in while MainUI.tooltips is null.
                if (MainUI.tooltips != null && mouseoverThis && mouseoverParent && (!MainUI.tooltips.opened || !tooltipOnElement))
                {
                    // Fades in over a quarter of a second and out over a sixth. At 60 fps, a fully
                    // lit highlight takes about 10 frames to vanish.
                    mouseoverFade[i] += Shared.deltaTime * 4f;
                }
                else
                {
                    mouseoverFade[i] -= Shared.deltaTime * 6f;
                }

                if (mouseoverFade[i] >= 1f)
                    mouseoverFade[i] = 1f;
                if (mouseoverFade[i] <= 0f || !highlightOnScreen)
                {
                    // Removes index i from all seven lists together; i-- revisits the entry that
                    // slid into its place.
                    highlights.RemoveAt(i);
                    highlightID.RemoveAt(i);
                    highlightRequiresMouseover.RemoveAt(i);
                    highlightDeactivated.RemoveAt(i);
                    highlightColours.RemoveAt(i);
                    highlightBounds.RemoveAt(i);
                    mouseoverFade.RemoveAt(i);
                    i--;
                }
            }
        }

    }
}
