/*
 * Sets up the planet view screen and switches it between planets. The constructor positions the
 * planet and skybox cameras, builds the UI (buttons, radial menus, tooltips, info windows), loads
 * road textures into one handler per road type, and precomputes hex-plane geometry for every
 * planet size class. SetPlanet later points the screen's working fields (grids, centres, radius,
 * terrain) at the precomputed set for the chosen planet's sizeClass, and rebuilds map and road
 * state only when the planet actually changes. CreatePlanetMaps separately fills static lists of
 * flat hex grids, one per size tier. Update drives window animations while the screen is active,
 * and PostUpdate applies zoom and refreshes the planet camera every frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {
        bool activated = true;
        public Vector3 oldCameraPosition = new Vector3(0f, 0f, 0f);
        public float oldUpdownRot = 0f;
        public float oldLeftrightRot = 0f;
        public float oldzRot = 0f;
        /// <summary>
        /// Both opening indices start at -1, which is not a valid index into the stars or planets
        /// arrays.
        /// </summary>
        public int openingPlanetNumber = -1;
        public int openingStarNumber = -1;

        public PlanetScreen()
        {
            // The screen takes 1.5 s to transition on and 0.5 s to transition off.
            this.TransitionOnTime = TimeSpan.FromSeconds(1.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // SetPlanet reads window bounds through PlanetScreen.instance, so the static reference
            // must point at this screen before any planet is set; the most recently constructed
            // screen wins.
            instance = this;

            placedlabpos = new Vector3(0, 0, 0);
            placedlab = false;
            infraenvactivate = false;

            Shared.cameraPlanet.Viewport = Shared.Device.Viewport;
            Shared.cameraPlanet.Viewport.MinDepth = 1f;
            Shared.cameraPlanet.Viewport.MaxDepth = 15000000f;// Just to make sure that the spheres aren't clipped

            // The starting camera sits far from the origin with updownRot of -1.57 (about -π/2, a
            // quarter turn). Update(false) rebuilds the camera from these values straight away, so
            // later code sees a consistent view.
            Shared.cameraPlanet.cameraPosition = new Vector3(1.86128E+06f, 1249000f, 1318208f);
            Shared.cameraPlanet.updownRot = -1.57f;
            Shared.cameraPlanet.leftrightRot = 0f;
            Shared.cameraPlanet.Update(false);

            MainUI.damageNumbers = new List<DamageNumber>();

            // The skybox camera copies the galaxy camera's settings but is then reset to the
            // origin with all three rotations at zero before being updated.
            skyboxCamera = Shared.cameraGalaxy.Clone();
            skyboxCamera.cameraPosition = Vector3.Zero;
            skyboxCamera.leftrightRot = 0f;
            skyboxCamera.updownRot = 0f;
            skyboxCamera.zRot = 0f;
            skyboxCamera.Update(false);

            // -1 means no hex is under the mouse yet, since hex indices start at 0.
            previousMouseoverHex = -1;

            // A fixed buffer of 180 coloured vertices is allocated once here and reused, not
            // reallocated per frame.
            orbitalLines = new VertexPositionColor[180];

            // A rotation of -1.57 rad (about -90°) about the X axis, built once and kept for
            // reuse.
            rotXPiOver2 = Matrix.CreateRotationX(-1.57f);

            Shared.backgroundTilt = Matrix.Identity;
            
            buildingBeingPlacedSquares = new List<int>();

            ghostRoadMessage = "";

            // UI
            SetUpUI();
            // Buildings are looked up by their display name, so these strings must match the names
            // the Building catalogue holds.
            smallscaffolding = Building.Fetch("SmallScaffolding");
            largescaffolding = Building.Fetch("LargeScaffolding");

            meter = new ColouredUIElement("PlanetScreen\\Stats Button", 0, 0);

            territoryHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            territoryHeader.AddText(16f, true, "Text:", Color.White, Color.White, true);

            biosphereMetal = Building.Fetch("Biosphere Metal");
            biosphereGlass = Building.Fetch("Biosphere Glass");
            biosphereGlassRed = Building.Fetch("Biosphere Glass Red");
            biosphereGlassPurple = Building.Fetch("Biosphere Glass Purple");
            biosphereGlassGray = Building.Fetch("Biosphere Glass Gray");


            // Only the metal and plain glass biosphere pieces are flagged as built; the red,
            // purple and gray glass variants keep whatever state Fetch gave them.
            biosphereMetal.built = true;
            biosphereGlass.built = true;

            // The texture path includes GameOptions.UIName, so the active UI skin decides which
            // image is loaded; every Content.Load path below follows the same pattern.
            scouticon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\scouticon.png");

            upgradeButton = new ColouredUIElement("Upgrade");

            zoomInButton = new ColouredUIElement("PlanetScreen\\Zoom In", 0, 0);
            // Centres the button horizontally against the bottom edge, e.g. a 1920-wide screen and
            // a 100-wide button give x = 910 and y = screenHeight - height. The zoom-out button
            // gets the identical position, so both occupy the same spot.
            zoomInButton.Move((GameOptions.screenWidth / 2) - zoomInButton.bounds.Width / 2, GameOptions.screenHeight - zoomInButton.bounds.Height);
            zoomOutButton = new ColouredUIElement("PlanetScreen\\Zoom Out", 0, 0);
            zoomOutButton.Move((GameOptions.screenWidth / 2) - zoomOutButton.bounds.Width / 2, GameOptions.screenHeight - zoomOutButton.bounds.Height);

            radialMenuRoad = new RadialMenu();

            radialMenuPlanet = new RadialMenu();

            radialMenuBuilding = new RadialMenu();

            radialMenuInfrastructure = new RadialMenu();

            radialMenuCity = new RadialMenu();

            // Radial buttons are created at (-200, -200), off-screen, before being handed to a
            // menu.
            ColouredUIElement radialButtonMapStandard = new ColouredUIElement("RadialMenus\\Map Button Basic", -200, -200);
            ColouredUIElement radialButtonMapResources = new ColouredUIElement("RadialMenus\\Map Button Resource", -200, -200);
            ColouredUIElement radialButtonMapEnvironment = new ColouredUIElement("RadialMenus\\Map Button Environment", -200, -200);
            ColouredUIElement radialButtonMapWind = new ColouredUIElement("RadialMenus\\Map Button Energy", -200, -200);

            // Buttons are added in this order: Basic, Resource, Environment, Energy. Each call
            // also takes an identifier and a display label.
            radialMenuPlanet.AddButton(radialButtonMapStandard, "Basic", "Map: Basic");
            radialMenuPlanet.AddButton(radialButtonMapResources, "Resource", "Map: Resource");
            radialMenuPlanet.AddButton(radialButtonMapEnvironment, "Environment", "Map: Environment");
            radialMenuPlanet.AddButton(radialButtonMapWind, "Energy", "Map: Energy");

            // Tooltips are keyed on the button objects themselves, so each radial button needs its
            // own ColouredUIElement instance even where the image is shared.
            MainUI.tooltips.Register(radialButtonMapStandard, "Standard Map", "Reset the map to the standard view.");
            MainUI.tooltips.Register(radialButtonMapResources, "Resource Sensors", "This map setting shows roughly where undiscovered resources are on the map.");
            MainUI.tooltips.Register(radialButtonMapEnvironment, "Environmental Sensors", "This map setting shows the environments on each of the planet's hexes.");
            MainUI.tooltips.Register(radialButtonMapWind, "Wind / Wave Sensors", "This map setting highlights areas of high wind in white and high wave activity in blue. "
                + "Wind and Wave power plants generate double energy in these areas.");

            ColouredUIElement radialButtonCityInfo = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
            ColouredUIElement radialButtonCityOpen = new ColouredUIElement("RadialMenus\\Zoom In Button", -200, -200);
            ColouredUIElement radialButtonCityDemolish = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
            ColouredUIElement radialButtonCityBlueprint = new ColouredUIElement("RadialMenus\\Blueprint Button", -200, -200);

            radialMenuCity.AddButton(radialButtonCityOpen, "Open", "Open City");
            radialMenuCity.AddButton(radialButtonCityBlueprint, "Blueprint", "Change Blueprint");
            radialMenuCity.AddButton(radialButtonCityDemolish, "Demolish", "Demolish City");

            MainUI.tooltips.Register(radialButtonCityInfo, "Show Info", "Show info on this City");
            MainUI.tooltips.Register(radialButtonCityOpen, "Zoom to City", "Zoom to City");
            MainUI.tooltips.Register(radialButtonCityDemolish, "Demolish City", "Demolish City");
            MainUI.tooltips.Register(radialButtonCityBlueprint, "Change Blueprint", "Change City Blueprint");

            
            ColouredUIElement radialButtonRoadInfo = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
            ColouredUIElement radialButtonRoadDemolish = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);

            radialMenuRoad.AddButton(radialButtonRoadInfo, "Info", "Info Road");
            radialMenuRoad.AddButton(radialButtonRoadDemolish, "Demolish", "Demolish Road");

            MainUI.tooltips.Register(radialButtonRoadInfo, "Show Info", "Show info on this Road");
            MainUI.tooltips.Register(radialButtonRoadDemolish, "Demolish Road", "Demolish this entire road.");
            

            ColouredUIElement radialButtonInfrastructureInfo = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
            ColouredUIElement radialButtonInfrastructureOpen = new ColouredUIElement("RadialMenus\\Zoom In Button", -200, -200);
            ColouredUIElement radialButtonInfrastructureDemolish = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
            ColouredUIElement radialButtonInfrastructureMove = new ColouredUIElement("RadialMenus\\Move Button", -200, -200);

            radialMenuInfrastructure.AddButton(radialButtonInfrastructureOpen, "Open", "Open Infrastructure");
            radialMenuInfrastructure.AddButton(radialButtonInfrastructureDemolish, "Demolish", "Demolish Infrastructure");

            MainUI.tooltips.Register(radialButtonInfrastructureInfo, "Show Info", "Show info on this Infrastructure");
            MainUI.tooltips.Register(radialButtonInfrastructureOpen, "Zoom to Infrastructure", "Zoom to Infrastructure");
            MainUI.tooltips.Register(radialButtonInfrastructureDemolish, "Demolish Infrastructure", "Demolish Infrastructure");
            MainUI.tooltips.Register(radialButtonInfrastructureMove, "Move Infrastructure", "Move Infrastructure");

            // This one is different
            ColouredUIElement radialButtonBuildingInfo = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
            ColouredUIElement radialButtonBuildingDemolish = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
            ColouredUIElement radialButtonBuildingMove = new ColouredUIElement("RadialMenus\\Move Button", -200, -200);

            radialMenuBuilding.AddButton(radialButtonBuildingInfo, "Info", "Info Building");
            radialMenuBuilding.AddButton(radialButtonBuildingDemolish, "Demolish", "Demolish Building");
            radialMenuBuilding.AddButton(radialButtonBuildingMove, "Move", "Move Building");

            MainUI.tooltips.Register(radialButtonBuildingInfo, "Show Info", "Show Info");

            MainUI.tooltips.Register(radialButtonBuildingDemolish, "Demolish Building", "Demolish Building");
            MainUI.tooltips.Register(radialButtonBuildingMove, "Move Building", "Move Building");

            // The lower-row button size comes from the environment map button's white image scaled
            // by Shared.uiScale, e.g. 64 px at scale 1.5 gives 96 px, truncated to int.
            lowerButtonWidth = (int)(radialButtonMapEnvironment.whiteImage.Width * Shared.uiScale);
            lowerButtonHeight = (int)(radialButtonMapEnvironment.whiteImage.Height * Shared.uiScale);

            // 3D stuff
            terrain = new Terrain(new Planet(123, -1, Planet.EnvironmentType.Terran, 100, 1, null));
            // The terrain is first built around a Terran planet made from fixed arguments so its
            // graphics content exists from the start. SetPlanet later repoints terrain.planet and
            // terrain.type at the real planet without recreating the terrain.
            terrain.LoadGraphicsContent(false);
            terrain.numberOfVerticesToSkip = 1;

            Game1.reference.IsMouseVisible = true;

            basicEffect = new BasicEffect(Shared.Device);
            // The sphereTransform shader is loaded once here and held in planeEffect.
            planeEffect = (Effect)Shared.Content.Load<Effect>("Shaders\\sphereTransform");

            // Every info window starts with zero-sized bounds; SetPlanet overwrites all of them
            // with the resource window's finalBounds.
            hostileWindow = new PlanetScreenHostileWindow("Ship", 0, 0, 0, 0);

            resourceWindow = new PlanetScreenResourceWindow("Ship", 0, 0, 0, 0);

            colonyWindow = new PlanetScreenColonyWindow("Ship", 0, 0, 0, 0);

            globalWindow = new PlanetScreenOverviewWindow("Ship", 0, 0, 0, 0);

            infrastructureStatWindow = new PlanetScreenInfrastructureStatWindow("Ship", 0, 0, 0, 0);

            // There are five road kinds (road, railway, sealed tube, underground, teleporter),
            // each with a straight and a curved texture.
            roadTex = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Straight.png");
            roadTexCurved = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Curved.png");
            roadTex2 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Railway Straight.png");
            roadTexCurved2 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Railway Curved.png");
            roadTex3 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Tube Straight.png");
            roadTexCurved3 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Tube Curved.png");
            roadTex4 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Underground Straight.png");
            roadTexCurved4 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Underground Curved.png");
            roadTex5 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Teleporter Straight.png");
            roadTexCurved5 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Teleporter Curved.png");

            // The ghost textures load the same asset paths as the built roads. XNA's
            // ContentManager caches assets by name, so these resolve to the same Texture2D
            // objects.
            ghostroadTex = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Straight.png");
            ghostroadTexCurved = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Curved.png");
            ghostroadTex2 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Railway Straight.png");
            ghostroadTexCurved2 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Railway Curved.png");
            ghostroadTex3 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Tube Straight.png");
            ghostroadTexCurved3 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Tube Curved.png");
            ghostroadTex4 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Underground Straight.png");
            ghostroadTexCurved4 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Underground Curved.png");
            ghostroadTex5 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Teleporter Straight.png");
            ghostroadTexCurved5 = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Road Teleporter Curved.png");

            // Each road type gets its own handler, and a second set of five ghost handlers is
            // built in parallel. The handlers receive starNumber and planetNumber as they stand at
            // construction time; SetPlanet resets the handlers but does not rebuild them.
            roadHandler = new RoadHandler(roadTex, roadTexCurved, starNumber, planetNumber, Road.RoadType.Road);
            roadHandlerRailway = new RoadHandler(roadTex2, roadTexCurved2, starNumber, planetNumber, Road.RoadType.Railway);
            roadHandlerTube = new RoadHandler(roadTex3, roadTexCurved3, starNumber, planetNumber, Road.RoadType.SealedTube);
            roadHandlerUnderground = new RoadHandler(roadTex4, roadTexCurved4, starNumber, planetNumber, Road.RoadType.UnderGround);
            roadHandlerTeleporter = new RoadHandler(roadTex5, roadTexCurved5, starNumber, planetNumber, Road.RoadType.Teleporter);

            ghostroadHandler = new RoadHandler(ghostroadTex, ghostroadTexCurved, starNumber, planetNumber, Road.RoadType.Road);
            ghostroadHandlerRailway = new RoadHandler(ghostroadTex2, ghostroadTexCurved2, starNumber, planetNumber, Road.RoadType.Railway);
            ghostroadHandlerTube = new RoadHandler(ghostroadTex3, ghostroadTexCurved3, starNumber, planetNumber, Road.RoadType.SealedTube);
            ghostroadHandlerUnderground = new RoadHandler(ghostroadTex4, ghostroadTexCurved4, starNumber, planetNumber, Road.RoadType.UnderGround);
            ghostroadHandlerTeleporter = new RoadHandler(ghostroadTex5, ghostroadTexCurved5, starNumber, planetNumber, Road.RoadType.Teleporter);

            // CreatePlaneVerticesEtc must finish before any SetPlanet call, because SetPlanet
            // indexes the ByClass arrays it fills by planet.sizeClass.
            SetUpColonyGrid();
            CreatePlaneVerticesEtc();
            BuildQuadsFirstTime();
            ReInitialise();
        }

        /// <summary>
        /// Fills six parallel static lists, one entry per tier, so index k in every list describes
        /// the same grid (tier k + 1). The loop makes eight tiers.
        /// </summary>
        public static void CreatePlanetMaps()
        {
            maps = new List<MapHexGraphics[]>();
            numGridsx = new List<int>();
            maxColonies = new List<int>();
            numGridsy = new List<int>();
            gridSize = new List<int>();
            distanceFactor = new List<int>();

            for (int i = 1; i < 9; i++)
            {
                // The i * 25 default is replaced for every tier the loop reaches, so the effective
                // widths are 50, 70, 90 … 190 hexes, increasing by 20 per tier.
                int gridxNumber = i * 25;
                if (i == 1) gridxNumber = 50;
                if (i == 2) gridxNumber = 70;
                if (i == 3) gridxNumber = 90;
                if (i == 4) gridxNumber = 110;
                if (i == 5) gridxNumber = 130;
                if (i == 6) gridxNumber = 150;
                if (i == 7) gridxNumber = 170;
                if (i == 8) gridxNumber = 190;
                if (i == 9) gridxNumber = 210;

                int suitability = i;
                // The height is 58% of the width, truncated, e.g. 50 wide gives 29 rows.
                int gridyNumber = (int)(gridxNumber * 0.58f);
                // The hex size shrinks as the grid widens, so every tier spans about the same
                // total width, e.g. 5675548.57 / 50 gives 113510. This local shadows the static
                // list of the same name, which is why the list is reached as PlanetScreen.gridSize
                // below.
                int gridSize = (int)(5675548.57f / gridxNumber);
                int distanceFactor = i;

                MapHexGraphics[] grid = new MapHexGraphics[gridxNumber * gridyNumber];

                float theSize = gridSize;
                // With a 30° angle, minorRadius = 0.5 × size and majorRadius ≈ 0.866 × size. That
                // gives a vertical pitch of 2 × size and a horizontal pitch of about 1.732 × size.
                float minorRadius = (float)System.Math.Sin(MathHelper.ToRadians(30f)) * theSize;
                float majorRadius = (float)System.Math.Cos(MathHelper.ToRadians(30f)) * theSize;
                float vertSpacingOffset = theSize + 2 * minorRadius;
                float horizSpacingOffset = 2 * majorRadius;

                for (int j = 0; j < gridxNumber * gridyNumber; j++)
                {
                    // The column is j % gridxNumber and the row is j / gridxNumber. Odd rows shift
                    // right by half a hex, and rows step down by vertSpacingOffset - minorRadius =
                    // 1.5 × size so they interlock. For example, with 50 columns, j = 51 is column
                    // 1 of row 1, and ends up with X = horiz/2 + horiz + horiz/2 = 2 × horiz.
                    float boardOffsetX = j % gridxNumber * horizSpacingOffset + j / gridxNumber % 2 * (horizSpacingOffset / 2);
                    float boardOffsetY = j / gridxNumber * vertSpacingOffset - j / gridxNumber * minorRadius;

                    // Each hex centre is offset by half a pitch so the first hex sits fully inside
                    // the positive quadrant, and every centre lies at the shared plane height.
                    grid[j] = new MapHexGraphics(new Vector3(horizSpacingOffset / 2 + boardOffsetX, GameOptions.planetScreenPlaneHeight, vertSpacingOffset / 2 + boardOffsetY));
                }

                numGridsx.Add(gridxNumber);
                // Both maxColonies and distanceFactor equal the tier number, 1 to 8.
                maxColonies.Add(suitability);
                numGridsy.Add(gridyNumber);
                PlanetScreen.gridSize.Add(gridSize);
                PlanetScreen.distanceFactor.Add(distanceFactor);
                maps.Add(grid);
            }
        }

        public void CreatePlaneVerticesEtc()
        {
            // Every table has 6 + Level.planetSize slots. The loop starts at 1, so slot 0 stays
            // null and only sizeClass values from 1 to 5 + Level.planetSize are usable.
            gridsByClass = new VertexPositionColor[6 + Level.planetSize][];
            planeIndicesByClass = new int[6 + Level.planetSize][];
            gridsBorderByClass = new VertexPositionColor[6 + Level.planetSize][];
            gridindicesByClass = new int[6 + Level.planetSize][];
            hexCenterScreenSpaceByClass = new Vector3[6 + Level.planetSize][];
            hexCenterScreenSpacePlusByClass = new Vector3[6 + Level.planetSize][];
            hexCenterScreenSpaceMinusByClass = new Vector3[6 + Level.planetSize][];
            centresByClass = new VertexPositionColor[6 + Level.planetSize][];
            planetCenterByClass = new Vector3[6 + Level.planetSize];
            planetRadiusByClass = new float[6 + Level.planetSize];

            for (int i = 1; i < 6 + Level.planetSize; i++)
            {
                // Each class uses a Terran planet of size i × 25 as the input for SetUpPlane. The
                // instance fields SetUpPlane fills (grids, planeIndices, gridsBorder, gridindices,
                // centres) are captured by reference right after each call.
                planet = new Planet(123, -1, Planet.EnvironmentType.Terran, i * 25, 0, null);

                SetUpPlane();

                gridsByClass[i] = grids;
                planeIndicesByClass[i] = planeIndices;
                gridsBorderByClass[i] = gridsBorder;
                gridindicesByClass[i] = gridindices;
                // The screen-space arrays are only allocated here, one Vector3 per hex centre;
                // they are not filled in this method.
                hexCenterScreenSpaceByClass[i] = new Vector3[centres.Length];
                hexCenterScreenSpacePlusByClass[i] = new Vector3[centres.Length];
                hexCenterScreenSpaceMinusByClass[i] = new Vector3[centres.Length];

                // The centre is the mean of all hex centres; dividing each term inside the loop
                // keeps the running sum small.
                planetCenter = new Vector3(0f, 0f, 0f);

                for (int j = 0; j < centres.Length; j++)
                {
                    planetCenter += centres[j].Position / (float)centres.Length;
                }

                // The radius is the distance from that mean to the first hex centre, e.g. centres
                // at (0,0,0) and (2,0,0) give a centre of (1,0,0) and a radius of 1.
                planetRadius = Vector3.Distance(planetCenter, centres[0].Position);

                centresByClass[i] = centres;
                planetCenterByClass[i] = planetCenter;
                planetRadiusByClass[i] = planetRadius;
            }

            // Clearing planet afterwards means the screen holds no planet until SetPlanet assigns
            // one.
            planet = null;
        }

        public override void LoadContent()
        {
            // Resetting elapsed time stops the time spent loading from arriving as one large step
            // in the next update.
            ScreenManager.Game.ResetElapsedTime();
            galaxyButton = MainUI.galaxyButton;
            MainUI.tooltips.Register(galaxyButton, "Switch to Galaxy View", "Zoom out to the Galaxy view to view the other planets in your solar system and stars in the galaxy.");
        }

        public void SetPlanet(int starNumber, int planetNumber)
        {
            // Any refresh the colony, hostile or overview window had queued for the previous
            // planet is dropped; the infrastructure stats window is not checked.
            if (colonyWindow != null)
                if (colonyWindow.scheduleRefresh)
                    colonyWindow.scheduleRefresh = false;

            if (hostileWindow != null)
                if (hostileWindow.scheduleRefresh)
                    hostileWindow.scheduleRefresh = false;

            if (globalWindow != null)
                if (globalWindow.scheduleRefresh)
                    globalWindow.scheduleRefresh = false;

            this.starNumber = starNumber;
            this.planetNumber = planetNumber;

            // Every map overlay is reset so the screen opens on the plain grid view.
            GameOptions.planetScreenShowGrid = true;
            GameOptions.PRIVATEplanetScreenShowResourceBlobs = false;
            GameOptions.PRIVATEplanetScreenShowEnvironments = false;
            GameOptions.PRIVATEplanetScreenShowEnergy = false;


            // The test below reads PlanetScreen.instance.planet before planet is reassigned, so it
            // compares against the previously shown planet. Geometry is rebuilt only when the
            // shown planet or the generator's last planet differs from the requested one, e.g.
            // reopening the same planet straight away skips the rebuild.
            bool changeToPlanet = false;

            // Only change the generated planet details if we have to
            if (PlanetScreen.instance != null && PlanetScreen.instance.planet == Level.galaxy.stars[starNumber].planets[planetNumber] && PlanetGenerator.lastPlanetGenerated == Level.galaxy.stars[starNumber].planets[planetNumber])
            {
                changeToPlanet = false;
            }
            else
            {
                changeToPlanet = true;
            }
            
            
            // The shown planet is the object held in the galaxy's tables, not a copy.
            planet = Level.galaxy.stars[starNumber].planets[planetNumber];
            Level.galaxy.stars[starNumber].planets[planetNumber].LoadImages(null, null);
            planet.UpdateStats();

            // A planet that is not yet generated always forces a rebuild, even if it is already
            // the shown planet.
            if (!planet.generated)
            {
                changeToPlanet = true;
            }
            
            resourceWindow.Activate(planet);

            // These copies run after resourceWindow.Activate, so whatever finalBounds holds after
            // that call becomes the final, original and current bounds of all five windows.
            // Rectangle is a struct, so each window gets its own copy.
            globalWindow.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            colonyWindow.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            hostileWindow.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            infrastructureStatWindow.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;

            resourceWindow.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            globalWindow.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            colonyWindow.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            hostileWindow.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            infrastructureStatWindow.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;

            resourceWindow.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            globalWindow.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            colonyWindow.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            hostileWindow.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            infrastructureStatWindow.bounds = PlanetScreen.instance.resourceWindow.finalBounds;

            // The window backgrounds get the same three bounds as their windows.
            resourceWindow.background.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            globalWindow.background.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            colonyWindow.background.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            hostileWindow.background.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            infrastructureStatWindow.background.finalBounds = PlanetScreen.instance.resourceWindow.finalBounds;

            resourceWindow.background.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            globalWindow.background.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            colonyWindow.background.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            hostileWindow.background.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;
            infrastructureStatWindow.background.originalBounds = PlanetScreen.instance.resourceWindow.finalBounds;

            resourceWindow.background.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            globalWindow.background.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            colonyWindow.background.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            hostileWindow.background.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            infrastructureStatWindow.background.bounds = PlanetScreen.instance.resourceWindow.finalBounds;
            
            // The module panel masks are bottom-aligned inside the shared bounds, e.g. a bottom of
            // 700 and a mask height of 200 move the mask to y = 500.
            globalWindow.modulePanelMask.Move(PlanetScreen.instance.resourceWindow.finalBounds.X, (PlanetScreen.instance.resourceWindow.finalBounds.Bottom - globalWindow.modulePanelMask.bounds.Height));
            colonyWindow.modulePanelMask.Move(PlanetScreen.instance.resourceWindow.finalBounds.X, (PlanetScreen.instance.resourceWindow.finalBounds.Bottom - colonyWindow.modulePanelMask.bounds.Height));
            hostileWindow.modulePanelMask.Move(PlanetScreen.instance.resourceWindow.finalBounds.X, (PlanetScreen.instance.resourceWindow.finalBounds.Bottom - hostileWindow.modulePanelMask.bounds.Height));

            // Only the resource window starts shown, with transition 1; the others start hidden,
            // with transition 0, before one of them is activated below.
            resourceWindow.activated = true;
            resourceWindow.transition = 1f;
            globalWindow.activated = false;
            globalWindow.transition = 0f;
            colonyWindow.activated = false;
            colonyWindow.transition = 0f;
            hostileWindow.activated = false;
            hostileWindow.transition = 0f;
            infrastructureStatWindow.activated = false;
            infrastructureStatWindow.transition = 0f;

            bool weOwn = false;
            bool someoneElseOwns = false;
            
            // Ownership only counts once the planet has at least one colony; a planet with no
            // colonies sets neither flag.
            if (planet.owner == Level.myRace && planet.colonies.Count > 0)
                weOwn = true;

            if (planet.owner != Level.myRace && planet.colonies.Count > 0)
                someoneElseOwns = true;

            // A contested planet is treated as foreign even when it is ours.
            if (planet.contested)
            {
                someoneElseOwns = true;
                weOwn = false;
            }
            // Asteroid fields clear both flags and cancel the geometry rebuild, even when the
            // planet was not generated.
            if (planet.environmentType == Planet.EnvironmentType.AsteroidField)
            {
                weOwn = false;
                someoneElseOwns = false;
                changeToPlanet = false;
            }

            // The overview window opens only for our own uncontested planet; every other case,
            // including unowned planets, opens the hostile window.
            if (weOwn)
            {
                globalWindow.Activate(planet);
            }
            else if (someoneElseOwns)
            {
                hostileWindow.Activate(planet);
            }
            else
            {
                hostileWindow.Activate(planet);
            }

            if (changeToPlanet)
            {
                // These are reference swaps into the precomputed tables, so the planet reuses
                // shared geometry. Writes to the screen-space arrays therefore land in the tables
                // for that size class.
                grids = gridsByClass[planet.sizeClass];
                gridsBorder = gridsBorderByClass[planet.sizeClass];
                gridindices = gridindicesByClass[planet.sizeClass];
                centres = centresByClass[planet.sizeClass];
                planeIndices = planeIndicesByClass[planet.sizeClass];
                hexCenterScreenSpace = hexCenterScreenSpaceByClass[planet.sizeClass];
                hexCenterScreenSpacePlus = hexCenterScreenSpacePlusByClass[planet.sizeClass];
                hexCenterScreenSpaceMinus = hexCenterScreenSpaceMinusByClass[planet.sizeClass];
                planetRadius = planetRadiusByClass[planet.sizeClass];
                planetCenter = planetCenterByClass[planet.sizeClass];

                // The terrain is repointed at the new planet and flagged as never drawn.
                terrain.nightglow = true;
                terrain.planet = planet;
                terrain.type = planet.environmentType;
                terrain.neverDrawn = true;

                planet.UpdateMap(true);
                planet.updated = true;
                planet.UpdateDeposits();
                // All ten road handlers, built and ghost, are cleared so no roads from the
                // previous planet survive.
                roadHandler.Reset();
                roadHandlerRailway.Reset();
                roadHandlerTube.Reset();
                roadHandlerUnderground.Reset();
                roadHandlerTeleporter.Reset();

                ghostroadHandler.Reset();
                ghostroadHandlerRailway.Reset();
                ghostroadHandlerTube.Reset();
                ghostroadHandlerUnderground.Reset();
                ghostroadHandlerTeleporter.Reset();

                // The zoom state machine is forced to fully zoomed out and idle, with cameraHeight
                // 1, before the quad lists are reselected.
                zoomedin = false;
                zoomedout = true;
                zooming = false;
                zoomingin = false;
                zoomingout = false;
                cameraHeight = 1f;
                ReselectQuadLists();
            }

            // The stats are updated both before and after the rebuild so the windows and map work
            // from current values.
            planet.UpdateStats();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Sound and window animations only advance while this screen is active and no fleet
            // combat screen is active. curGameTime is stored under the same condition, so it keeps
            // the last active frame's time.
            if (IsActive && (FleetCombat.instance == null || !FleetCombat.instance.IsActive))
            {
                Sound.Update(gameTime);

                if (resourceWindow.animating) resourceWindow.Animate();
                if (colonyWindow.animating) colonyWindow.Animate();
                if (hostileWindow.animating) hostileWindow.Animate();
                if (globalWindow.animating) globalWindow.Animate();
                if (infrastructureStatWindow.animating) infrastructureStatWindow.Animate();

                curGameTime = gameTime;
            }

            // The base update always runs, so the screen's on/off transition keeps progressing
            // even while covered.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void PostUpdate()
        {
            // PostUpdate applies zoom and then updates the planet camera every frame, whether or
            // not the screen is active. Because the camera update comes second, anything
            // ProcessZoom changes is included in this frame's view.
            ProcessZoom(0);

            Shared.cameraPlanet.Update(true);
        }
    }
}
