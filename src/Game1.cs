/*
 * Hosts the game and keeps the display in step with the saved options. The constructor creates the
 * graphics device manager and the screen manager. Initialize loads options, sets the working
 * directory to the executable's folder, applies back buffer settings and builds the shared content
 * loader. LoadContent then adds the first screen. On device preparation the previous size is kept
 * in static fields and the size may be replaced by the adapter's display mode; on device reset
 * that saved size is compared with the current one to decide whether the UI and screens are
 * rebuilt. Screens, ships and the galaxy sit in public static fields, so other code reaches them
 * through this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Predestination.ContentTracker;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Reflection;

using Environment = System.Environment;
using Point = Microsoft.Xna.Framework.Point;

namespace Predestination
{
	/// <summary>
	/// This is the main type for your game.
	/// </summary>
	public class Game1 : Game
    {
        /// <summary>
        /// Set in the constructor so static code can reach the running game instance, for example
        /// to change its time-step setting.
        /// </summary>
        public static Game1 reference;

        public static MainMenuScreen mainmenu;

        public static ModularShip testModularShip;
        public static ModularShip surveyShip;
        public static ModularShip colonyShip;
        public static ModularShip scoutShip;
        public static ModularShip testMissile;
        public static ModularShip testDrone;

        public readonly GraphicsDeviceManager graphics;

        public AudioEngine audioEngine;

        public GameWindow form;

        public static PlanetScreen planetScreen;
        public static GalaxyScreen galaxyScreen;
        public static DiplomacyScreen diplomacyScreen;
        public static ShipYardScreen shipyardScreen;
        public static FleetCombat fleetcombatScreen;

        public static Tutorial tutorial;

        public static GameStatistics gameStatistics;

        public static Galaxy galaxy;

        public static MouseCursor cursorStandard;
        public static MouseCursor cursorThinking;
        public static MouseCursor cursorWait;

        public static MouseCursor cursor;
        /// <summary>
        /// Screen size from before graphics_PreparingDeviceSettings may overwrite the options;
        /// graphics_ResetDevice compares it with the current size to detect a resolution change.
        /// </summary>
        static int oldWidth;
        static int oldHeight;
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            graphics.GraphicsProfile = GraphicsProfile.HiDef;

            reference = this;

            // Added to Components so the base Game updates and draws it. It has to exist before
            // LoadContent adds the first screen.
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
        }
        protected override void Initialize()
        {
            gameStatistics = new GameStatistics();

            // Options must be loaded first, because the border flag and screen size are read
            // below.
            GameOptions.Initialize();

            // The game window is kept so its border style can be set directly.
            form = Window;
            // IsFullScreen stays false below, so this flag gives a borderless window sized by the
            // options rather than exclusive full screen.
            if (GameOptions.graphicsBorderlessRESETADAPTOR)
            {
                form.IsBorderless = true;
            }
            cursorStandard = MouseCursor.Arrow;
            cursorThinking = MouseCursor.Wait;
            cursorWait = MouseCursor.Wait;
            cursor = cursorStandard;
            Mouse.SetCursor(cursor);

            // Both the process directory and Environment.CurrentDirectory point at the
            // executable's folder, so relative paths such as the "Content" root resolve the same
            // way whatever directory the game was launched from.
            string startPath = Assembly.GetExecutingAssembly().Location;
            startPath = Path.GetDirectoryName(startPath);
            Directory.SetCurrentDirectory(startPath);
            Environment.CurrentDirectory = startPath;

            reference.IsFixedTimeStep = false;
            graphics.PreferMultiSampling = true;
            // The handlers are attached before ApplyChanges, so device preparation and resets from
            // here on pass through them.
            graphics.PreparingDeviceSettings += graphics_PreparingDeviceSettings;
            graphics.DeviceReset += graphics_ResetDevice;
            graphics.PreferredBackBufferWidth = GameOptions.screenWidth;
            graphics.PreferredBackBufferHeight = GameOptions.screenHeight;
            graphics.IsFullScreen = false;

            // The time step is variable, so Update runs once per drawn frame, and vertical sync
            // ties that rate to the display refresh.
            graphics.SynchronizeWithVerticalRetrace = true;

            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;

            graphics.ApplyChanges();

            reference.IsFixedTimeStep = false;

            // The UI scale is the smaller of the two ratios to a 1920x1080 reference, so the whole
            // UI fits on both axes. At 2560x1080 it is min(1.333, 1.0) = 1.0; at 1280x1024 it is
            // min(0.667, 0.948) = 0.667.
            float x = (GameOptions.screenWidth / 1920.0f);
            float y = (GameOptions.screenHeight / 1080.0f);
            Shared.uiScale = Math.Min(x, y);

            Shared.backgroundTilt = Matrix.CreateRotationZ(0);
            Shared.tint = new Color(1.0f, 1.0f, 1.0f);
            Shared.galaxyColour = new Color(0, 0, 0);

            Shared.Device = graphics.GraphicsDevice;

            // The tracker loads raw source assets: .x files as models and .png or .jpg files as
            // textures, from the same root directory as the standard content manager.
            Shared.Content = new ContentTracker.ContentTracker(this.Services);
            Shared.Content.RootDirectory = Content.RootDirectory;
            Shared.Content.UseSourceAssets = true;

            Shared.Content.RegisterSourceAssetLoader(typeof(Model), new[] { ".x" }, ContentTracker.ContentTracker.LoadModelSource);
            Shared.Content.RegisterSourceAssetLoader(typeof(Texture2D), new[] { ".png", ".jpg" }, ContentTracker.ContentTracker.LoadTextureSource);

            MainUI.PreInitialize();

            // Starts as an empty list, so later code can add disasters without a null check.
            disasters = new List<Disaster>();

            IsMouseVisible = true;
            Window.Title = "Predestination";
            
            TutorialPopup.Initialise();
            
            base.Initialize();
        }
        /// <summary>
        /// Does nothing until the galaxy screen exists. After that, each reset gives the four
        /// cameras the new viewport. The fleet camera uses a near depth of 0.01 and a far depth of
        /// 1,500,000; the others use 1 to 15,000,000. If the size recorded during device
        /// preparation differs from the current options, every screen is removed and the UI is
        /// rebuilt at the new scale. The settings are saved, and the screens are put back.
        /// </summary>
        private void graphics_ResetDevice(Object Sender, EventArgs e)
        {
            if (Game1.galaxyScreen != null)
            {
                Shared.cameraFleet.Viewport = Shared.Device.Viewport;
                Shared.cameraFleet.Viewport.MinDepth = 0.01f;
                Shared.cameraFleet.Viewport.MaxDepth = 1500000f;
                Shared.cameraFleet.Update(false);

                Shared.cameraPlanet.Viewport = Shared.Device.Viewport;
                Shared.cameraPlanet.Viewport.MinDepth = 1f;
                Shared.cameraPlanet.Viewport.MaxDepth = 15000000f;
                Shared.cameraPlanet.Update(false);

                Shared.cameraGalaxy.Viewport = Shared.Device.Viewport;
                Shared.cameraGalaxy.Viewport.MinDepth = 1f;
                Shared.cameraGalaxy.Viewport.MaxDepth = 15000000f;
                Shared.cameraGalaxy.Update(false);

                Shared.cameraShipyard.Viewport = Shared.Device.Viewport;
                Shared.cameraShipyard.Viewport.MinDepth = 1f;
                Shared.cameraShipyard.Viewport.MaxDepth = 15000000f;
                Shared.cameraShipyard.Update(false);

                if (oldWidth != GameOptions.screenWidth || oldHeight != GameOptions.screenHeight)
                {
                    List<GameScreen> screenList = new List<GameScreen>();
                    

                    // The screens are copied into a list before they are removed, so they can be
                    // re-added in their original order once the UI has been rebuilt.
                    GameScreen[] screens = screenManager.GetScreens();
                    foreach (var t in screens)
                    {
                        screenList.Add(t);
                    }

                    for (int i = 0; i < screens.Length; i++)
                    {                        
                        screenManager.RemoveScreen(screens[i]);
                    }

                    float ux = (GameOptions.screenWidth / 1920.0f);
                    float uy = (GameOptions.screenHeight / 1080.0f);
                    Shared.uiScale = Math.Min(ux, uy);

                    // The settings are saved here because the new size may come from the adapter's
                    // display mode rather than from the user's choice.
                    GameOptions.SaveSettingsToFile();

                    MainUI.PreInitialize();

                    MainUI.Initialize();

                    // These windows are replaced with new instances created at zero position and
                    // size, so none keeps layout from the old resolution.
                    Game1.galaxyScreen.systemWindow = new SystemWindow(0, 0, 0, 0);
                    Game1.galaxyScreen.systemWindow2 = new SystemWindow(0, 0, 0, 0);
                    Game1.shipyardScreen.SetUpStencilBufferAndTarget();

                    shipyardScreen.header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
                    shipyardScreen.transformPanel = new ShipDesignerTransformPanel();
                    shipyardScreen.designWindow = new ShipDesignWindow("", 0, 0, 0, 0);
                    shipyardScreen.partWindow = new ShipDesignerPartWindow("Ship Designer", 0, 0, 0, 0);
                    shipyardScreen.queueWindow = new ShipQueueWindow("", 0, 0, 0, 0);

                    planetScreen.resourceWindow = new PlanetScreenResourceWindow("", 0, 0, 0, 0);
                    planetScreen.colonyWindow = new PlanetScreenColonyWindow("", 0, 0, 0, 0);
                    planetScreen.hostileWindow = new PlanetScreenHostileWindow("", 0, 0, 0, 0);
                    planetScreen.globalWindow = new PlanetScreenOverviewWindow("", 0, 0, 0, 0);
                    planetScreen.infrastructureStatWindow = new PlanetScreenInfrastructureStatWindow("", 0, 0, 0, 0);

                    // The screens go back in their original order, except the planet screen and
                    // the shipyard screen. The shipyard is never re-added here.
                    for (int i = 0; i < screenList.Count; i++)
                    {
                        int planetNumber = -1;
                        int systemNumber = -1;
                        // The planet screen is not re-added directly. Its planet and star numbers
                        // only flag that it was open, and the code then reopens the planet screen
                        // on the player race's home system and home planet.
                        if (screenList[i] == planetScreen)
                        {
                            planetNumber = planetScreen.planet.planetNumber;
                            systemNumber = planetScreen.planet.parentStar.starNumber;
                        }
                        else
                        {
                            if (screenList[i] != shipyardScreen)
                            {
                                screenManager.AddScreenInstantly(screenList[i], null);
                            }
                        }

                        if (systemNumber >= 0 && planetNumber >= 0)
                        {
                            Shared.SwitchToPlanetScreen(Level.races[Level.myRace].homeSystem, Level.races[Level.myRace].homePlanet, false);
                        }
                    }
                }
                else
                {
                    // With the size unchanged, only the two system windows and the shipyard's
                    // stencil buffer and render target are recreated.
                    Game1.galaxyScreen.systemWindow = new SystemWindow(0, 0, 0, 0);
                    Game1.galaxyScreen.systemWindow2 = new SystemWindow(0, 0, 0, 0);
                    Game1.shipyardScreen.SetUpStencilBufferAndTarget();
                }

                Shared.MemoryCleanup(false, false);
            }
        }

        /// <summary>
        /// Runs before the device is created or reset. It forces the HiDef profile and picks the
        /// adapter whose index is stored in the options; any exception, such as an index out of
        /// range, falls back to the default adapter.
        /// </summary>
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.GraphicsProfile = GraphicsProfile.HiDef;

            // The window is centred on the default adapter's display mode. For a 1920x1080 display
            // and a 1280x720 window the position is (320, 180). This first placement uses the size
            // from before it may be replaced below.
            Window.Position = new Point((GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width) / 2 - GameOptions.screenWidth / 2, (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height) / 2 - GameOptions.screenHeight / 2);

            try
            {
                e.GraphicsDeviceInformation.Adapter = GraphicsAdapter.Adapters[GameOptions.graphicsAdapter];
            }
            catch (Exception)
            {
                e.GraphicsDeviceInformation.Adapter = GraphicsAdapter.DefaultAdapter;
            }

            // The size is recorded before it may be overwritten, so graphics_ResetDevice can tell
            // whether the resolution changed.
            oldWidth = GameOptions.screenWidth;
            oldHeight = GameOptions.screenHeight;
            // Unless keepScreenSize is set, the game takes the chosen adapter's current display
            // resolution, and the window is re-centred for that size.
            if (!GameOptions.keepScreenSize)
            {
                GameOptions.screenWidth = e.GraphicsDeviceInformation.Adapter.CurrentDisplayMode.Width;
                GameOptions.screenHeight = e.GraphicsDeviceInformation.Adapter.CurrentDisplayMode.Height;
            }

            Window.Position = new Point((GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width) / 2 - GameOptions.screenWidth / 2, (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height) / 2 - GameOptions.screenHeight / 2);

            e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = GameOptions.screenWidth;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = GameOptions.screenHeight;
            // PreserveContents keeps the back buffer's contents when render targets are switched.
            // A multisample count of 0 overrides the PreferMultiSampling request made in
            // Initialize.
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 0;
        }

        public ScreenManager screenManager;
        public List<Disaster> disasters;

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Shared setup, graphics states and the sprite batch are prepared before any screen is
            // added, because the first screen is drawn from the next frame on.
            Shared.Initialize();

            GraphicsStates.Initialise();
            SpriteBatchXNA.Initialise();

            // The scale is computed again here because device preparation may have replaced the
            // screen size since Initialize.
            float ux = (GameOptions.screenWidth / 1920.0f);
            float uy = (GameOptions.screenHeight / 1080.0f);
            Shared.uiScale = Math.Min(ux, uy);

            // The first screen is the logo sequence unless skipStartSequence is set; in that case
            // the main menu is added directly.
            if (!GameOptions.skipStartSequence)
            {
                LogoScreen l = new LogoScreen(false, GameOptions.firstLoadSequence);
                screenManager.AddScreenInstantly(l, null);
            }
            else
            {
                screenManager.AddScreenInstantly(new MainMenuScreen(), null);
            }
        }
	}
}
