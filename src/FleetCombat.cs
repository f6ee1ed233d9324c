/*
 * Builds and runs the setup of a turn-based fleet battle screen on a grid of numbered squares. The
 * constructor calls Initialise once, which loads the models, shaders, nebula graphics and UI, and
 * stores the object in the static instance field. Start then takes the two fleets and an optional
 * Planet or TemporalRift, resets the per-battle flags and registers the screen. LoadContent builds
 * the battle: it merges both fleets into ships, adds boarding weapons and cloaks, flags AI ships,
 * sizes the grid and camera through SetUpMap, rolls initiative and selects the first living ship.
 * AutoDeploy later places one side's ships onto free squares of that side's deployment line.
 */
namespace Predestination
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public partial class FleetCombat : GameScreen
    {
        /// <summary>
        /// Starts at -99 rather than a valid list index.
        /// </summary>
        public int draggyShip = -99;
        public bool loaded = false;
        bool movedyet = false;
        /// <summary>
        /// Assigned in both the constructor and Initialise, so it always refers to the most
        /// recently constructed or initialised screen.
        /// </summary>
        public static FleetCombat instance;
        /// <summary>
        /// Reset to -99 by Start at the beginning of each battle.
        /// </summary>
        public int over = -99;
        private int mousedOverShip = -99;
        /// <summary>
        /// Start resets this to -1, not to the -99 used by the neighbouring fields.
        /// </summary>
        public int shipmouseovercache;
        bool debug = false;
        public float attackerFleetDamage = 0.0f, attackerFleetDodge = 0.0f;
        public float defenderFleetDamage = 0.0f, defenderFleetDodge = 0.0f;
        public Texture2D sunFrame, planetFrame;
        /// <summary>
        /// SetUpMap replaces this starting value with 6.7 whichever side the player is on.
        /// </summary>
        private float zoomLevel = 2.0f;
        public int cursor;
        private bool draggedAShip = false;
        private bool enemyReact;

        Model projectileBullet;
        Model shieldArcModel, shieldArcModel2, shieldArcModel3, shieldArcModel4;
        Effect stasisEffect;
        public bool autoCombat = false;
        public bool preservePath = false;
        /// <summary>
        /// Set to -99 by both Start and LoadContent, so every battle begins with this value.
        /// </summary>
        private int winner;
        private BasicEffect basicEffect;
        public Texture2D background;
        private Texture2D mainUIPanel;
        /// <summary>
        /// SetUpMap first gives this a fixed value, then overwrites it with a point 700 units along
        /// X from the centre of the first ship of the player's side.
        /// </summary>
        private Vector3 mapPosition;
        public bool alwaysdeploy = false;
        public bool justReactiveStriked = false;
        /// <summary>
        /// Start resets this to -1 for each battle.
        /// </summary>
        private int retreatingCounter;

        #region temporal stuff

        /// <summary>
        /// LoadContent sets this to true at the start of every battle.
        /// </summary>
        public bool deploymentPhase = false;
        List<Deployable> deployables;
        public bool deployingShips = false;
        public bool deployingMines = false;
        public bool deployingCannons = false;
        public bool deployingNebulae = false;

        public List<WarpIn> warps;
        public FleetCombatVictoryWindow victoryWindow;

        public Vector3 lightVector;
        public float mainStarIntensity;
        public bool mainStarInCombat = false;
        /// <summary>
        /// Filled by LoadContent with the defending fleet's ships first and the attacking fleet's
        /// after, so at that point every index below defendingFleet.ships.Count is a defender.
        /// </summary>
        public List<Ship> ships;
        /// <summary>
        /// Holds indices into ships in the order returned by RollInitiative, and turn indexes into
        /// this list.
        /// </summary>
        List<int> shipInitiativeOrder;

        private Building buildingBeingPlaced;
        public Effect starEffect;
        public Matrix projection;
        Texture2D starBillboard;
        Model cylinder, sphere;
        /// <summary>
        /// Reads the first entry of FleetCombatState.fleetCombatStates as the current state, and
        /// falls back to defaultState when the list is empty, so callers never get an index error.
        /// </summary>
        public FleetCombatState State
        {
            get
            {
                if (FleetCombatState.fleetCombatStates.Count == 0)
                {
                    return FleetCombatState.defaultState;
                }
                return FleetCombatState.fleetCombatStates[0];
            }
        }

        Matrix viewMatrix;
        bool activatedButtons = false;

        /// <summary>
        /// This group, like the webening and stasis groups below, is recreated empty in
        /// LoadContent, so nothing carries over between battles.
        /// </summary>
        public List<Weapon> dampeningWeaponsActive;
        public List<Ship> dampeningWeaponsTarget;
        public List<int> dampeningWeaponsAmount;
        public List<Ship> dampeningWeaponsEmitter;


        public List<Weapon> webeningWeaponsActive;
        public List<Ship> webeningWeaponsTarget;
        public List<int> webeningWeaponsAmount;
        public List<Ship> webeningWeaponsEmitter;


        public List<Weapon> stasisWeaponsActive;
        public List<Ship> stasisWeaponsTarget;
        public List<int> stasisWeaponsAmount;
        public List<Ship> stasisWeaponsEmitter;

        /// <summary>
        /// turn is a position in shipInitiativeOrder, while currentShipTurn is an index into ships;
        /// Start resets both to 0.
        /// </summary>
        public int turn, currentShipTurn, round;

        int bigframe = 0;



        Vector3 starpos = new Vector3(0.0f, 0.0f, 0.0f);
        float starscale;
        float planetPhase = 0.0f;
        float planetOrbitPhase = 0.0f;

        /// <summary>
        /// SetUpMap sets these; with the minimum unit of 18 they come out as 63 by 90 squares, or
        /// 36 by 50 in a tutorial.
        /// </summary>
        public int numGridsx, numGridsy;
        public int[] moveCost, moveFacing;

        public VertexPositionColor[] beam;

        public VertexPositionColor[] grids, gridsCombined, gridsBorder, gridsBorderCombined;
        int[] gridindices;

        public VertexPositionColor[] galaxyPlaneVertices = null;
        private int[] galaxyPlaneIndices = null;

        private VertexPositionColor[] lines = null;

        private Texture2D icon;
        Quad[] turnNumberIcons;
        Quad targetIcon;
        Quad arrowIcon;

        int xdragleft = 0, ydragleft = 0, xdragright = 0, ydragright = 0;



        #endregion

        List<int>[] movePaths;

        Vector3 m_newCameraPosition;
        public bool m_movingCamera = false;

        public List<int> shipDeploymentArea;
        public List<int> nebulaDeploymentArea;
        public List<int> cannonDeploymentArea;
        public List<int> mineDeploymentArea;

        Model missileModel;
        Model droneModel;
        public bool blockMovementTutorial = false;
        public ModularShip asteroidShipDesign, asteroidLargeShipDesign;
        public List<Explosion> explosions;
        public bool workedOutMoveCosts = false;
        
        // Grid square stuff
        public List<Asteroid> asteroids;
        public List<Nebula> nebulae;
        public Dictionary<Nebula.NebulaType, List<NebulaGraphics>> nebulaGraphics;
        /// <summary>
        /// Indexed by square number; LoadContent and SetUpMap read its Position to point the camera
        /// at a ship's centreSquare.
        /// </summary>
        public VertexPositionColor[] centres;

        public bool enemyAdvantage = false, friendlyAdvantage = false;

        public float mapBlendFactor;

        private FleetCombatMoveList moveList;

        private bool isMouseOverEnemyShip = false;
        /// <summary>
        /// LoadContent replaces this with an empty list for each battle.
        /// </summary>
        public List<int> threatenedHexes;



        #region UI

        /// <summary>
        /// SetUpMap sets these deployment-line values, and AutoDeploy passes them to
        /// DefaultShipDeployment.
        /// </summary>
        int friendlyLineStartsOnX, friendlyLineHeight, friendlyLineWidth;
        int enemyLineStartsOnX, enemyLineHeight, enemyLineWidth;

 
        public FleetCombatShipWindow shipListWindow;

        public Planet planet;
        public TemporalRift rift;


        #endregion


        
        private Effect shieldEffect;

        public FleetCombatStatWindow statWindow;

        /// <summary>
        /// LoadContent sets this to the first Alive ship in initiative order, then calls Reset on
        /// it and opens the weapon window for it.
        /// </summary>
        public Ship activeShip;
        public Fleet defendingFleet;
        public Fleet attackingFleet;
        public Camera staticCamera, skyboxCamera;

        public Tutorial tutorial;
        public Vector3 originalMapPosition;

        public int waitOnEndTurn = 0;

        public FleetCombatWeaponsWindow newWeaponWindow;
        public FleetCombatInitiativeWindow newInitiativeWindow;
        public bool warpDissipatorInEffect;
        
        public RadialMenu radialMenu;
        private ColouredUIElement enemyWeapons, enemyReactive, friendlyReactive, friendlyWeapons, centreShip, showMap, endTurnButton, autoButton;
        private ColouredUIElement moveForwardButton, moveClockwiseButton, moveCounterClockwiseButton;

        public bool displayFiringAreaFriendly;
        public bool displayFiringArea;
        public bool displayReactiveAreaFriendly;
        public bool displayReactiveArea;
        private List<List<int>> enemyfireSquares;
        private List<List<int>> friendlyfireSquares;
        private List<List<int>> enemyreactSquares;
        private List<List<int>> friendlyreactSquares;

        /// <summary>
        /// Creating the screen loads every shared asset through Initialise and leaves the screen
        /// Hidden until Start adds it to the screen manager.
        /// </summary>
        public FleetCombat() 
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(1.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
            ScreenState = ScreenState.Hidden;

            instance = this;
            Initialise();
            FleetCombatState.Initialise();

        }

        public void Start(Fleet defendingFleet, Fleet attackingFleet, object battleScenarioObject)
        {
            // The transition times are set again on every Start, so each battle uses the same fade
            // durations.
            this.TransitionOnTime = TimeSpan.FromSeconds(1.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);

            FleetCombatState.Initialise();

            // Generate radial menus
            Race player = Level.races[Level.myRace];
            // other is the attacking fleet's race, unless the player owns the attacking fleet, in
            // which case it is the defending fleet's race; when neither fleet belongs to the
            // player, other stays the attacker's race.
            Race other = Level.races[attackingFleet.owner];
            if (attackingFleet.owner == Level.myRace)
            {
                other = Level.races[defendingFleet.owner];
            }
            BuildRadialMenu(player, other);


            this.defendingFleet = defendingFleet;
            this.attackingFleet = attackingFleet;
            // The nebula list is replaced for each battle, so nebulae from the previous fight do
            // not remain.
            nebulae = new List<Nebula>();
            planet = null;
            this.rift = null;

            // The exact-type checks mean that only an object whose runtime type is Planet or
            // TemporalRift is picked up, not a subclass. When neither matches, or the object is
            // null, both planet and rift stay null.
            if (battleScenarioObject != null && battleScenarioObject.GetType() == typeof(Planet))
            {
                this.planet = (Planet)battleScenarioObject;
            }

            if (battleScenarioObject != null && battleScenarioObject.GetType() == typeof(TemporalRift))
            {
                this.rift = (TemporalRift)battleScenarioObject;
            }

            // The victory window and its background animation are returned to a closed, unanimated
            // state, so it does not reopen partway through an animation in the new battle.
            victoryWindow.open = false;
            victoryWindow.background.activated = false;
            victoryWindow.background.percentageOfInitial = 0;
            victoryWindow.background.animating = false;

            over = -99;

            autoCombat = false;
            winner = -99;
            workedOutMoveCosts = false;
            turn = 0;
            shipmouseovercache = -1;
            retreatingCounter = -1;
            justReactiveStriked = false;
            isMouseOverEnemyShip = false;
            enemyReact = false;
            currentShipTurn = 0;
            // loaded stays false until SetUpMap has built the grid and deployed the fleets.
            loaded = false;

            // Adding the screen hands it to the screen manager; the battle itself is built later
            // in LoadContent.
            Game1.reference.screenManager.AddScreen(this, null);
        }

        public void Initialise()
        {
            this.loaded = false;

            instance = this;
            // Creates a fixed buffer of 10 vertices for drawing beams.
            this.beam = new VertexPositionColor[10];

            this.basicEffect = new BasicEffect(Shared.Device);

            this.projectileBullet = Shared.Content.Load<Model>("Models\\mossyrock1b");

            
            this.starEffect = Shared.Content.Load<Effect>("Shaders\\galaxybillboard");
            this.starBillboard = Shared.Content.Load<Texture2D>("Nebulae\\gas3");

            this.shieldArcModel = Shared.Content.Load<Model>("Models\\shieldarc");
            
            
            this.shieldArcModel2 = Shared.Content.Load<Model>("Models\\shieldarc2");
            this.shieldArcModel3 = Shared.Content.Load<Model>("Models\\shieldarc3");
           

            this.shieldArcModel4 = Shared.Content.Load<Model>("Models\\shieldarc4");
            


            this.shieldEffect = Shared.Content.Load<Effect>("Shaders\\shield");
            this.stasisEffect = Shared.Content.Load<Effect>("Shaders\\stasisField");
            // One noise texture is bound to the "perlin" parameter of both the stasis and the
            // shield effect.
            var perlin = Shared.Content.Load<Texture2D>("Races\\Kazzir\\noise.png");
            this.stasisEffect.Parameters["perlin"].SetValue(perlin);
            this.shieldEffect.Parameters["perlin"].SetValue(perlin);
            // Every mesh part of all four shield arc models shares the single shieldEffect
            // instance, so a parameter set on it applies to whichever arc is drawn.
            foreach (ModelMesh mesh in shieldArcModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = shieldEffect;
                }
            }

            foreach (ModelMesh mesh in shieldArcModel2.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = shieldEffect;
                }
            }

            foreach (ModelMesh mesh in shieldArcModel3.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = shieldEffect;
                }
            }
            
            foreach (ModelMesh mesh in shieldArcModel4.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = shieldEffect;
                }
            }

            // The two asteroid designs are loaded from the content root under the race name
            // "Revenants".
            string renpath = System.IO.Path.Combine(Shared.Content.RootDirectory, "Races/Renegades/DefaultShipDesigns/");
            this.asteroidShipDesign = ModularShip.Load(renpath + "Asteroid.ship", "Revenants");
            this.asteroidLargeShipDesign = ModularShip.Load(renpath + "AsteroidLarge.ship", "Revenants");

            // Twelve turn-number icons are created; slot n uses texture numberIcon(n+1), so slot 0
            // shows numberIcon1 and slot 11 shows numberIcon12.
            this.turnNumberIcons = new Quad[12];

            for (int n = 0; n < 12; n++)
            {
                this.turnNumberIcons[n] = new Quad(Vector3.Zero, Vector3.Backward, Vector3.Up, 10.0f, 10.0f, Shared.Content.Load<Texture2D>("UIimages\\numberIcon" + (n + 1).ToString()), 0.25f);
            }

            this.arrowIcon = new Quad(Vector3.Zero, Vector3.Backward, Vector3.Up, 14.0f, 14.0f, Shared.Content.Load<Texture2D>("UIimages\\arrowIcon"), 0.2f);

            // Load organic nebulae
            this.nebulaGraphics = new Dictionary<Nebula.NebulaType, List<NebulaGraphics>>();
            this.nebulae = new List<Nebula>();

            // For each NebulaType, isOrganic starts true except for FlameGas and IceCloud, and the
            // listed types are then forced to false, so only types outside that list are organic.
            // Ten NebulaGraphics instances are created per type, all with a second argument of 0.
            foreach(Nebula.NebulaType type in Enum.GetValues( typeof( Nebula.NebulaType ) ) )
            {
                bool isOrganic = (type != Nebula.NebulaType.FlameGas && type != Nebula.NebulaType.IceCloud);

                if( type == Nebula.NebulaType.CloakingField ||
                    type == Nebula.NebulaType.DustCloud ||
                    type == Nebula.NebulaType.FlameGas ||
                    type == Nebula.NebulaType.GravityWell ||
                    type == Nebula.NebulaType.IceCloud ||
                    type == Nebula.NebulaType.IonStorm ||
                    type == Nebula.NebulaType.LightningStorm ||
                    type == Nebula.NebulaType.TemporalRift ||
                    type == Nebula.NebulaType.TemporalRiftHole ||
                    type == Nebula.NebulaType.Warpout)
                {
                    isOrganic = false;
                }

                List<NebulaGraphics> list = new List<NebulaGraphics>();
                for(int n = 0; n < 10; n++)
                {
                    NebulaGraphics g = new NebulaGraphics(type, 0, isOrganic);
                    list.Add( g );
                }

                this.nebulaGraphics.Add(type, list);
            }


            // Set up non-static UI
            this.BuildUI();
        }
        /// <summary>
        /// Builds a battle from the fleets and scenario set by Start, so Start must run first. The
        /// order matters: ships are merged and refreshed, then SetUpMap sizes the grid and places
        /// the fleets, then initiative is rolled, then the planet or rift is loaded, StartBattle
        /// runs, and finally the first Alive ship becomes active.
        /// </summary>
        public override void LoadContent()
        {
         
            Game1.reference.IsMouseVisible = true;

            this.ScreenState = Predestination.ScreenState.TransitionOn;


            this.deploymentPhase = true;
            this.deployables = new List<Deployable>();

            // Lighting is set up before the map, and when a planet is present it also points
            // PlanetScreen at that planet.
            LoadLighting();

            this.dampeningWeaponsActive = new List<Weapon>();
            this.dampeningWeaponsAmount = new List<int>();
            this.dampeningWeaponsTarget = new List<Ship>();
            this.dampeningWeaponsEmitter = new List<Ship>();
            this.webeningWeaponsActive = new List<Weapon>();
            this.webeningWeaponsAmount = new List<int>();
            this.webeningWeaponsTarget = new List<Ship>();
            this.webeningWeaponsEmitter = new List<Ship>();
            this.stasisWeaponsActive = new List<Weapon>();
            this.stasisWeaponsAmount = new List<int>();
            this.stasisWeaponsTarget = new List<Ship>();
            this.stasisWeaponsEmitter = new List<Ship>();

            List<List<int>> dampenfields = new List<List<int>>();
            List<List<int>> webenfields = new List<List<int>>();
            List<List<int>> stasisfields = new List<List<int>>();
            List<List<int>> deflectorfields = new List<List<int>>();

            this.asteroids = new List<Asteroid>();

            winner = -99;
            this.threatenedHexes = new List<int>();

            // Explosion.Reset runs first, then explosions refers to the same shared list object as
            // Explosion.explosions, so both names see the same entries.
            Explosion.Reset();
            this.explosions = Explosion.explosions;

            // add on orbital cannon ships
            if (this.planet != null)
            {
                // For each defending ship, its owner's orbitalCannonDesign is cloned
                // orbitalCannonsToDeploy times and added to the defending fleet. Count is read
                // again on each pass, so cannons added here are also visited and their own
                // orbitalCannonsToDeploy value is applied.
                for (int n = 0; n < defendingFleet.ships.Count; n++)
                {
                    for (int i = 0; i < defendingFleet.ships[n].orbitalCannonsToDeploy; i++)
                    {
                        int race = defendingFleet.ships[n].owner;
                        Ship cannon = Level.races[race].orbitalCannonDesign.Clone();
                        defendingFleet.AddShip(cannon);
                    }
                }
            }

            this.ships = new List<Ship>();

            foreach (Ship s in defendingFleet.ships)
            {
                ships.Add(s);
            }
            foreach (Ship s in attackingFleet.ships)
            {
                ships.Add(s);
            }

            for (int n = 0; n < ships.Count; n++)
            {
                var s = ships[n];
                // Planets skip this step. For other ships, retreating is cleared and modules,
                // weapons and stats are refreshed. FTLSpoolupTimeLeft is assigned again after
                // UpdateStats so that it matches whatever FTLSpoolupTime holds after the refresh.
                if (!s.isPlanet)
                {
                    s.retreating = false;
                    s.FTLSpoolupTimeLeft = s.FTLSpoolupTime;

                    s.UpdateModulesAndWeaponsAttached(); // this updates all modules, weapons, and shields
                    s.UpdateStats();
                    s.FTLSpoolupTimeLeft = s.FTLSpoolupTime;

                }

                // Set up the marine boarding attack
                if (Level.races[s.owner].enableBoarding &&
                    s.isPlanet == false &&
                    ((s.marines != null && s.marines.crewList.Count > 0) || s.crew.crewList.Count > 0))
                {
                    // The boarding weapon gets crew plus marines as its marine count; for example,
                    // 4 crew and 6 marines give 10. This is added only when the owner's race
                    // enables boarding, the ship is not a planet, and it has at least one crew
                    // member or marine.
                    Weapon boardingWeapon = Weapon.Fetch("Boarding Party", Level.races[s.owner], s.shipClass).Clone();
                    boardingWeapon.marines = s.crew.crewList.Count;
                    if (s.marines != null) boardingWeapon.marines += s.marines.crewList.Count;

                    // Check for Mobile Boarding Platform
                    bool structuralFound = false;
                    // The scan does not stop at the first StructuralMount, but the result is the
                    // same: one or more such modules give +1 range and a full-circle arc.
                    for (int m = 0; m < s.modules.Count; m++)
                    {
                        if (s.modules[m].passiveEffect.Contains(Module.PassiveEffect.StructuralMount))
                        {
                            structuralFound = true;
                        }
                    }

                    if(structuralFound)
                    {
                        boardingWeapon.range++;
                        boardingWeapon.arc = Weapon.WeaponArc.Circle;
                    }

                    s.weapons.Add(boardingWeapon);

                }

                // Cloak modules are activated at the start of battle on every ship, planets
                // included.
                foreach (Module module in s.modules)
                {
                    if (module.activeEffect.Contains(Module.ActivateEffect.Cloak))
                    {
                        module.Activate(s);
                    }
                }
            }

            // Runs only after every boarding weapon has been added, so those weapons are passed to
            // ProcessMarineDisabling as well.
            foreach (Ship s in ships)
            {
                foreach (Weapon w in s.weapons)
                {
                    ProcessMarineDisabling(s, w);
                }
            }

            // Flag automated vessels
            foreach(Ship s in ships)
            {
                // A ship is flagged ai when its race has a galaxyAI and is not the player's race,
                // or when its race is revenant. The flag is only ever set here, never cleared, so
                // an earlier true value stays.
                if (Level.races[s.owner].galaxyAI != null &&
                    s.owner != Level.myRace )
                {
                    s.ai = true;
                }
                if(Level.races[s.owner].revenant)
                {
                    s.ai = true;
                }
            }

            // The move list is created before SetUpMap, and initiative is rolled only after the
            // map has placed every ship.
            moveList = new FleetCombatMoveList(this);
            SetUpMap();
            shipInitiativeOrder = RollInitiative(ships);

            // The lists are passed by ref, so the window holds this screen's ships and initiative
            // order.
            this.shipListWindow.Activate(
                ref this.ships,
                ref this.shipInitiativeOrder);

            // Places the ship list window flush with the bottom of the screen.
            this.shipListWindow.YOverride(GameOptions.screenHeight - this.shipListWindow.startHeight);

            if (this.planet != null)
            {
                LoadPlanet();
            }
            if (this.rift != null)
            {
                LoadRift();
            }
            this.warpDissipatorInEffect = false;
            // The warp dissipator applies only in planet battles whose planet owner's race enables
            // it.
            if (this.planet != null &&
                Level.races[this.planet.owner].enableWarpDissipator)
            {
                this.warpDissipatorInEffect = true;
            }
            
            foreach (Ship s in ships)
            {
                if (!s.notAShip)
                {
                    s.Move(0, 0);
                    

                }

            }
            

            StartBattle();
            this.alwaysdeploy = true;

            // sort out initialisation
            while (ships[this.currentShipTurn].state != Ship.ShipState.Alive)
            {
                this.turn += 1;
                this.currentShipTurn = this.shipInitiativeOrder[this.turn];
    
            }

            this.activeShip = this.ships[this.currentShipTurn];

            this.activeShip.Reset();

            // The camera only glides to the active ship once SetUpSectorGrid has built centres.
            if( this.centres != null )
            {
                this.m_newCameraPosition = this.centres[activeShip.centreSquare].Position;
                this.m_movingCamera = true;
            }

            this.newWeaponWindow.Activate(this.activeShip, this.warpDissipatorInEffect);

            // Mirrors the weapon window horizontally. For example, with a screen width of 1920 and
            // a weapon window at X 1500 and width 300, xstart is 420 and the initiative window
            // spans 120 to 420.
            int xstart = GameOptions.screenWidth - this.newWeaponWindow.background.bounds.X;
            Rectangle initiativeBounds = new Rectangle(xstart - this.newWeaponWindow.background.bounds.Width,
                this.newWeaponWindow.background.bounds.Y,
                this.newWeaponWindow.background.bounds.Width,
                this.newWeaponWindow.background.bounds.Height);
            this.newInitiativeWindow.Activate(this.ships, this.shipInitiativeOrder, initiativeBounds, this.warpDissipatorInEffect);

            // Resets the game clock so the time spent loading is not counted as elapsed time in
            // the next update.
            ScreenManager.Game.ResetElapsedTime();
        }
        private void LoadLighting()
        {
            // Defaults to race 0's home star and planet, and uses the battle planet instead when
            // there is one.
            Star starEmit = Level.galaxy.stars[Level.races[0].homeSystem];
            Planet par = starEmit.planets[Level.races[0].homePlanet];

            if (this.planet != null)
            {
                starEmit = this.planet.parentStar;
                par = this.planet;
                PlanetScreen.instance.SetPlanet(starEmit.starNumber, par.planetNumber);
                // Marks the terrain neverDrawn after switching PlanetScreen to the battle planet.
                PlanetScreen.instance.terrain.neverDrawn = true;
            }
            // The sun angle is first computed at phase 0.85 and lifted by 0.34 on Y to place the
            // lens flare. It is then recomputed at phase 0.6 and lowered by 0.34 on Y for combat
            // lighting. Neither vector is normalised again after its Y shift.
            this.planetPhase = 0.85f;
            this.planetOrbitPhase = 0.0f;
            this.lightVector = Shared.WorkOutSunAngle(starEmit, par.planetNumber, planetPhase, this.planetOrbitPhase);
            this.lightVector.Normalize();

            this.lightVector.Y += 0.34f;

            Shared.lensFlarelightpos = this.lightVector;
            Shared.lensFlarecolour = starEmit.starColour.ToVector3();

            this.planetPhase -= 0.25f;
            this.lightVector = Shared.WorkOutSunAngle(starEmit, par.planetNumber, planetPhase, this.planetOrbitPhase);
            this.lightVector.Normalize();

            this.lightVector.Y -= 0.34f;

            // Rotating by -90 degrees about X turns the combat light into the terrain's local
            // axes, and the result is stored with W set to 1.
            Matrix switchxy = Matrix.CreateRotationX(MathHelper.ToRadians(-90));
            Vector3 localLight = Vector3.Transform(this.lightVector, switchxy);

            PlanetScreen.instance.terrain.dayLightVector = new Vector4(localLight, 1.0f);


            this.mainStarInCombat = true;

            // The star's intensity comes from the planet's distance from its sun, whether that is
            // the battle planet or the default home planet.
            this.mainStarIntensity = Shared.StarLightIntensity(par.distanceFromSun);
        }
        /// <summary>
        /// Every ship of each fleet is given the grid size, hidden, and moved onto a single square
        /// per fleet. With a 63 by 90 grid, defenders go to 21 + (45*63)/3 = 966 and attackers to
        /// 31 + (45*63)/2 = 1448. Both fleets get facing 0 when the player does not defend,
        /// otherwise facing 3.
        /// </summary>
        private void LoadContentDeployment()
        {
            bool reverse = (defendingFleet.owner != Level.myRace);

            for (int n = 0; n < defendingFleet.ships.Count; n++)
            {
                defendingFleet.ships[n].numGridsx = this.numGridsx;
                defendingFleet.ships[n].numGridsy = this.numGridsy;
                defendingFleet.ships[n].visible = false;

                if (reverse)
                {
                    defendingFleet.ships[n].Move(this.numGridsx / 3 + (this.numGridsy / 2) * this.numGridsx / 3, 0);
                }
                else
                {
                    defendingFleet.ships[n].Move(this.numGridsx / 3 + (this.numGridsy / 2) * this.numGridsx / 3, 3);
                }
            }
            for (int n = 0; n < attackingFleet.ships.Count; n++)
            {
                attackingFleet.ships[n].numGridsx = this.numGridsx;
                attackingFleet.ships[n].numGridsy = this.numGridsy;
                attackingFleet.ships[n].visible = false;

                if (reverse)
                {
                    attackingFleet.ships[n].Move(this.numGridsx / 2 + (this.numGridsy / 2) * this.numGridsx / 2, 0);
                }
                else
                {
                    attackingFleet.ships[n].Move(this.numGridsx / 2 + (this.numGridsy / 2) * this.numGridsx / 2, 3);
                }
            }

            
        }
        private void SetUpMap()
        {

            // An active tutorial blocks movement and, further down, shrinks the map.
            if (TutorialPopup.tutorials.Count > 0)
            {
                this.blockMovementTutorial = true;
            }

            // initialise combat dimensions
            int defendingtotalSize = 0;
            foreach (Ship s in defendingFleet.ships)
            {
                defendingtotalSize += s.size;
            }

            int attackingtotalSize = 0;
            foreach (Ship s in attackingFleet.ships)
            {
                attackingtotalSize += s.size;
            }

            // Grid size scales with the larger fleet's total ship size, with a minimum unit of 18.
            // For example, totals of 30 and 75 give unit 25, which makes the grid 87 by 125 (87.5
            // truncated); any larger total below 57 gives unit 18 and a 63 by 90 grid.
            int unit = System.Math.Max(defendingtotalSize, attackingtotalSize) / 3;

            unit = System.Math.Max(unit, 18);

            this.numGridsx = (int)(unit * 3.5f);
            this.numGridsy = (int)(unit * 5.0f);

            bool reverse = (defendingFleet.owner != Level.myRace);

            this.friendlyLineHeight = 7;
            this.friendlyLineWidth = unit / 2;



            this.enemyLineHeight = 7;
            this.enemyLineWidth = unit / 2;


            int zeroCorner = this.friendlyLineHeight;
            this.friendlyLineStartsOnX = this.numGridsx / 2 - zeroCorner;
            this.enemyLineStartsOnX = this.numGridsx - this.numGridsx / 2 + zeroCorner;

            if (TutorialPopup.tutorials.Count > 0)
            {
                unit = 18;

                this.numGridsx = (int)(unit * 2.0f);
                this.numGridsy = (int)(unit * 2.8f);

                this.friendlyLineHeight = 5;
                this.friendlyLineWidth = unit / 2;

                this.enemyLineHeight = 5;
                this.enemyLineWidth = unit / 2;


                this.friendlyLineStartsOnX = this.numGridsx / 2;
                this.enemyLineStartsOnX = this.numGridsx - this.numGridsx / 2;
            }

            // The sector grid is built only after the dimensions are final. loaded is set before
            // LoadContentDeployment and the camera code, which rely on centres.
            this.SetUpSectorGrid(0.0f);

            this.loaded = true;
            LoadContentDeployment();

            Shared.cameraFleet.Viewport = Shared.Device.Viewport;
            Shared.cameraFleet.Viewport.MaxDepth = (float)1.50e+07;
            Shared.cameraFleet.Viewport.MinDepth = 0.5f;
            // A fixed starting view is applied and then copied into staticCamera. The skybox
            // camera sits at the origin and copies the fleet camera's rotation.
            this.mapPosition = new Vector3(145.7479f,   0, -215.2727f);
            Shared.cameraFleet.updownRot = -0.8879997f;
            Shared.cameraFleet.leftrightRot = -1.5899996f;
            Shared.cameraFleet.Update(false);
            this.staticCamera = Shared.cameraFleet.Clone();
            this.skyboxCamera = Shared.cameraGalaxy.Clone();
            this.skyboxCamera.cameraPosition = Vector3.Zero;
            this.skyboxCamera.leftrightRot = Shared.cameraFleet.leftrightRot;
            this.skyboxCamera.updownRot = Shared.cameraFleet.updownRot;
            this.skyboxCamera.zRot = Shared.cameraFleet.zRot;
            this.skyboxCamera.Update(false);

            // The view centres on the first ship of the player's side, which needs that fleet to
            // be non-empty. The rotations are set twice, and the second pair is what Update uses;
            // cameraPosition and zoomLevel keep the first values.
            if (!reverse)
            {
                Shared.cameraFleet.cameraPosition = new Vector3(108.8701f, 0, -152.4732f);
                Shared.cameraFleet.updownRot = -0.7139993f;
                Shared.cameraFleet.leftrightRot = 1.5899996f;
                this.zoomLevel = 6.7f;

                int square = this.defendingFleet.ships[0].centreSquare;
                this.mapPosition = this.centres[square].Position + new Vector3(-700.0f, 0, 0);
                Shared.cameraFleet.updownRot = -0.8879997f;
                Shared.cameraFleet.leftrightRot = -1.5899996f;
                Shared.cameraFleet.Update(false);

            }
            else
            {
                Shared.cameraFleet.cameraPosition = new Vector3(-108.5765f, 0, -152.4379f);
                Shared.cameraFleet.updownRot = -0.7139993f;
                Shared.cameraFleet.leftrightRot = -5.093992f;
                this.zoomLevel = 6.7f;

                int square = this.attackingFleet.ships[0].centreSquare;
                this.mapPosition = this.centres[square].Position + new Vector3(700.0f, 0, 0);
                Shared.cameraFleet.updownRot = -0.87599945f;
                Shared.cameraFleet.leftrightRot = -4.731f;
                Shared.cameraFleet.Update(false);
                
            }
        }

        public void AutoDeploy(List<Ship> shipsToDeploy, bool deployOnlyInvisible, bool isattacker)
        {
            // Defenders take squares from the friendly line and attackers from the enemy line,
            // both centred on row numGridsy/2.
            List<int> squares = new List<int>();

            if (!isattacker)
            {
                squares = DefaultShipDeployment(true, this.friendlyLineStartsOnX, this.numGridsy / 2, this.friendlyLineHeight, this.friendlyLineWidth);
            }
            else
            {
                squares = DefaultShipDeployment(false, this.enemyLineStartsOnX, this.numGridsy / 2, this.enemyLineHeight, this.enemyLineWidth);

            }
            for (int n = 0; n < this.asteroids.Count; n++)
            {
                for (int i = 0; i < this.asteroids[n].squares.Count; i++)
                {
                    // A while loop is used because List.Remove drops only the first match, so this
                    // clears every duplicate of the square.
                    while (squares.Contains(this.asteroids[n].squares[i]))
                    {
                        squares.Remove(this.asteroids[n].squares[i]);
                    }
                }
            }
            for (int n = 0; n < this.ships.Count; n++)
            {

                // Any ship without cached squares has them computed from its facing and stored, as
                // a side effect of this call.
                if (ships[n].squares == null)
                {
                    ships[n].squares = ships[n].Squares(ships[n].facing);
                }
                // The squares of every ship in the battle are removed, including the ships about
                // to be deployed.
                for (int i = 0; i < ships[n].squares.Count; i++)
                {
                    while (squares.Contains(ships[n].squares[i]))
                    {
                        squares.Remove(ships[n].squares[i]);
                    }
                }
            }

            // Defenders are deployed with facing 3 and attackers with facing 0.
            int face = 3;
            if (isattacker)
            {
                face = 0;
            }

            // Only the squares left after removing asteroids and occupied squares are offered to
            // DeployShips.
            DeployShips(shipsToDeploy, squares, face, deployOnlyInvisible);
        }
    }
}
