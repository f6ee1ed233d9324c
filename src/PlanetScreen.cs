/*
 * Holds the state of PlanetScreen, a GameScreen. It covers hover and placement flags, the ghost
 * road's path, costs and message, camera and zoom values, grid and plane geometry buffers, icon
 * textures with their Quad lists, road handlers, radial menus and the screen's sub-windows. The
 * members marked static, among them the maps, the per-map integer lists and instance, are shared
 * by every PlanetScreen rather than held per object. Reference fields without an initializer start
 * null and value fields start at zero or false, so each must be assigned before it is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Timers;

namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {
        /// <summary>
        /// The field is a double but its initializer is the float literal 0f. C# widens it
        /// implicitly, so it starts at exactly 0.0.
        /// </summary>
        private double mouseoverHexTimer = 0f;

        public int mouseoverHex;

        public Tutorial tutorial;
        /// <summary>
        /// This list is static, so every PlanetScreen reads and writes the same list, and each
        /// entry is a whole MapHexGraphics array. Like the static lists below it, it stays null
        /// until something assigns it.
        /// </summary>
        public static List<MapHexGraphics[]> maps;
        /// <summary>
        /// numGridsx, maxColonies, gridSize, numGridsy and distanceFactor are five independent
        /// static lists. Nothing in their declarations ties their lengths or order to maps, so code
        /// that reads them at a shared index must keep them aligned itself.
        /// </summary>
        public static List<int> numGridsx;
        public static List<int> maxColonies;
        public static List<int> gridSize;
        public static List<int> numGridsy;
        public static List<int> distanceFactor;
        public static Texture2D buildingFrame;
        VertexPositionColor[] orbitalLines;
        public bool movingMap = false;

        public bool forcedOpen = false;
        public bool movedMap = false;
        private int closestHexToMouseCityBuffer;
        /// <summary>
        /// This single static slot holds at most one PlanetScreen, and assigning it replaces
        /// whatever reference it held before.
        /// </summary>
        public static PlanetScreen instance;
        public bool imagesDirty = false;
        public Texture2D sunFrame, planetFrame;
        public float cameraHeight = 40f;
        public float zoomLimit = 0.25f;
        Effect planeEffect;
        /// <summary>
        /// Each of these two texture arrays is paired with the Quad array of matching name below
        /// it. The lists of Quad arrays further down are of the same kinds.
        /// </summary>
        private Texture2D[] numbers;
        private Texture2D[] percents;
        private Quad[] numbersQuads;
        private Quad[] percentQuads;
        private Quad shieldQuad;
        private Texture2D shieldTex;
        public Building largescaffolding;
        public Building smallscaffolding;
        /// <summary>
        /// The message starts null, while the validity flag and the two costs below it start at
        /// false and 0.
        /// </summary>
        private String ghostRoadMessage = null;
        public bool ghostRoadValid = false;
        public int ghostRoadMetalCost = 0;
        public int ghostRoadMoneyCost = 0;
        public List<Road> ghostRoad;
        /// <summary>
        /// This field is kept private, while ghostRoad beside it is public. Both are null until a
        /// list is created for them.
        /// </summary>
        private List<int> ghostRoadInts;
        private int lastColonyAt;
        private List<int> buildingBeingPlacedSquares;
        public bool zoomingin = false;
        public bool zoomingout = false;
        public bool opened;
        private bool musicStarted;
        private int planetNumber, starNumber;
        public bool zoomedout = false;
        public bool zoomedin = false;
        public bool errorinbar = false;
        public bool opendepositsgraph = false;
        public bool finishedtutorial = false;
        public Vector2 errorbarvec2 = new Vector2(0, 0);
        public Vector3 firstscoutpos = new Vector3(0, 0, 0);
        public Vector3 firstfoodpos = new Vector3(0, 0, 0);
        private double lastClickedTime = 0.0;
        /// <summary>
        /// It starts at -1, which equals no valid array index, so a first comparison against any
        /// real hex number always finds a difference.
        /// </summary>
        private int previousMouseoverHex = -1;
        /// <summary>
        /// The ghost road kind starts as the plain Road member of Road.RoadType.
        /// </summary>
        private Road.RoadType ghostRoadType = Road.RoadType.Road;
        private bool plantedRecently;
        /// <summary>
        /// -1 here also equals no valid index.
        /// </summary>
        private int ghostRoadColony = -1;
        private Building biosphereMetal;
        private Building biosphereGlass;
        private Building biosphereGlassRed;
        private Building biosphereGlassPurple;
        private Building biosphereGlassGray;
        private ColouredUIElement galaxyButton;
        private ColouredUIElement upgradeButton;
        private BasicEffect basicEffect;
        public Texture2D sellCursor;
        public Texture2D background;
        private Matrix rotXPiOver2;
        public Building mouseOverOrbital;
        public Building buildingBeingPlaced;
        public Infrastructure infrastructureBeingPlaced;
        public Road roadBeingPlaced;
        public bool infraenvactivate = false;
        public ColonyBlueprint cityBeingPlacedBlueprint;
        public int colonyNearest;
        public Ship colonyShip;
        private List<Quad[]> combatQuadStarRatingsList;

        private List<Quad[]> numbersQuadsList;
        private List<Quad[]> percentQuadsList;
        /// <summary>
        /// All of these Quad lists are declared in one statement, so they share the type
        /// List&lt;Quad&gt; and private access. None of them has an initializer, so each is null
        /// until assigned.
        /// </summary>
        private List<Quad> energyIconQuadList, mineralIconQuadList, coalIconQuadList, researchIconQuadList,
                           cropIconQuadList, uraniumIconQuadList, geothermalIconQuadList, unknownIconQuadList, 
                           errorIconQuadList, populationIconQuadList, metalIconQuadList, foodIconQuadList, moneyIconQuadList, 
                           ancientruinsIconQuadList, crashedshipIconQuadList, crystalsIconQuadList, 
                           golddepositsIconQuadList, splintercolonyIconQuadList, tribeIconQuadList, combatQuadHexList, combatQuadHealthBackgroundList,
                           combatQuadHealthRedList, shieldQuadList,
                           coffeebeanIconQuadList, fishIconQuadList, cactusIconQuadList, coralIconQuadList, heliumIconQuadList, landanimalsIconQuadList,
                           osmiumIconQuadList, neodymiumIconQuadList, gasAmmoniaIconQuadList, gasMethaneIconQuadList, gasXenonIconQuadList;

        double plantTime = 0;

        public Matrix projection;
        /// <summary>
        /// It starts at -1, which no frame counter or index at zero or above can match.
        /// </summary>
        int xyzLastFrame = -1;
        VertexPositionColor[] grids;
        int[] planeIndices;
        VertexPositionColor[] gridsBorder;
        int[] gridindices;
        /// <summary>
        /// The ByClass fields are jagged arrays with one inner array per class index, standing
        /// beside the single arrays above. Their inner arrays can differ in length from each other.
        /// </summary>
        VertexPositionColor[][] gridsByClass;
        int[][] planeIndicesByClass;
        VertexPositionColor[][] gridsBorderByClass;
        int[][] gridindicesByClass;
        public bool planetScoutsUpdated = true;
        public Vector3[] colonyPlaneCentres;
        VertexPositionColor[] colonyPlaneVertices;
        int[] colonyPlaneIndices;
        VertexPositionColor[] colonyLines;
        int[] colonyLineIndices;
        /// <summary>
        /// Three separate Vector3 arrays hold the centre, Plus and Minus values. Their ByClass
        /// forms below follow the same jagged layout.
        /// </summary>
        Vector3[] hexCenterScreenSpace;
        Vector3[] hexCenterScreenSpacePlus;
        Vector3[] hexCenterScreenSpaceMinus;
        Vector3[][] hexCenterScreenSpaceByClass;
        Vector3[][] hexCenterScreenSpacePlusByClass;
        Vector3[][] hexCenterScreenSpaceMinusByClass;
        VertexPositionColor[] centres;
        VertexPositionColor[][] centresByClass;
        Vector3 planetCenter;
        float planetRadius;
        /// <summary>
        /// These are per-class arrays of centres and radii matching the single planetCenter and
        /// planetRadius fields.
        /// </summary>
        Vector3[] planetCenterByClass;
        float[] planetRadiusByClass;

        VertexPositionColor[] surveyLines;

        /// <summary>
        /// Each scout icon attribute is a separate list. Where they describe the same icons by
        /// index, adding or removing an icon means changing every list at that same index.
        /// </summary>
        private List<Vector2> planetScoutIconLocations;
        private List<int> planetScoutIconTurns;
        private List<float> planetScoutIconAlpha;
        private List<float> planetScoutIconTurnsAlpha;
        private List<int> planetScoutIconTurnsFinal;
        private List<Vector2> planetScoutIconText;
        public Texture2D scouticon, colonyshipicon;

        private int lowerButtonWidth;
        private int lowerButtonHeight;

        /// <summary>
        /// [NonSerialized] tells runtime serialization formatters such as BinaryFormatter, imported
        /// above, to skip this field. A deserialized PlanetScreen therefore has terrain set to
        /// null.
        /// </summary>
        [NonSerialized]
        public Terrain terrain;

        public int speed;
        /// <summary>
        /// These two float fields carry per-axis amounts, and as fields their values persist from
        /// one frame to the next.
        /// </summary>
        private float xnotmovedyet;
        private float ynotmovedyet;

        private int scanCounter;

        public bool placingBuilding;

        public bool placeOnlyOne;

        public bool canPlaceBuildingHere;

        public int buildingBeingPlacedSquare;

        public bool placingCity;

        public PlanetScreenHostileWindow hostileWindow;
        public PlanetScreenOverviewWindow globalWindow;
        public PlanetScreenColonyWindow colonyWindow;
        public PlanetScreenResourceWindow resourceWindow;
        public PlanetScreenInfrastructureStatWindow infrastructureStatWindow;

        public Vector3 placedlabpos;
        public bool placedlab;

        public Matrix oldViewMatrix;

        GameTime curGameTime;

        float zoomPercentage;

        public int closestHexToMouse;

        /// <summary>
        /// A location, a z offset and a camera rotation are stored as three separate fields, so
        /// code that saves or restores them must handle all three.
        /// </summary>
        Vector3 originalToLocation;
        int originalToZOffset;
        float originalToCameraRot;
        public bool zooming = false;
        public Vector3 zoomToLocation;
        public Planet planet;
        /// <summary>
        /// It starts false, which is also the default for bool.
        /// </summary>
        bool drawui = false;

        public Building mousedOverBuilding;

        public ColouredUIElement zoomInButton, zoomOutButton, meter, territoryHeader;

        public Texture2D terranHexIcon, desertHexIcon, iceHexIcon, oceanHexIcon, toxicHexIcon, barrenHexIcon, moltenHexIcon, swampHexIcon, gaiaHexIcon,
                         hardyLandIcon,
                        coalIcon, mineralIcon, researchIcon, cropIcon, uraniumIcon, unknownIcon, errorIcon;
        /// <summary>
        /// These Quads are public, like the textures they sit beside.
        /// </summary>
        public Quad coalIconQuad, mineralIconQuad, researchIconQuad, cropIconQuad, uraniumIconQuad, geothermalIconQuad, unknownIconQuad, errorIconQuad;
        public Texture2D ancientruinsIcon, crashedshipIcon, crystalsIcon, golddepositsIcon, splintercolonyIcon, tribeIcon, geothermalIcon;
        public Quad ancientruinsIconQuad, crashedshipIconQuad, crystalsIconQuad, golddepositsIconQuad, splintercolonyIconQuad, tribeIconQuad;
        public Texture2D populationIcon, metalIcon, energyIcon, foodIcon, moneyIcon, cactusIcon;
        public Quad populationIconQuad, energyIconQuad, metalIconQuad, foodIconQuad, moneyIconQuad, cactusIconQuad;

        public Texture2D coffeebeanIcon, fishIcon, heliumIcon, coralIcon, landanimalsIcon, osmiumIcon, neodymiumIcon, gasAmmoniaIcon, gasMethaneIcon, gasXenonIcon;
     
        public Quad coffeebeanIconQuad, fishIconQuad, heliumIconQuad, coralIconQuad, landanimalsIconQuad, osmiumIconQuad, neodymiumIconQuad, gasAmmoniaIconQuad, gasMethaneIconQuad, gasXenonIconQuad;
        
        public Quad combatQuadHex, combatQuadHealthBackground, combatQuadHealthRed;
        public Quad[] combatQuadStarRatings;

        public Texture2D combatQuadHexTex, combatQuadHealthBackgroundTex, combatQuadHealthRedTex;
        public Texture2D[] combatQuadStarRatingsTex;
        
        public Texture2D waterIcon, noEnergyIcon, houseIcon;

        /// <summary>
        /// Ten RoadHandler fields are declared, a plain and a ghost handler for each of Road,
        /// Railway, Tube, Underground and Teleporter.
        /// </summary>
        public RoadHandler roadHandler, roadHandlerRailway, roadHandlerTube, roadHandlerUnderground, roadHandlerTeleporter,
                           ghostroadHandler, ghostroadHandlerRailway, ghostroadHandlerTube, ghostroadHandlerUnderground, ghostroadHandlerTeleporter;

        /// <summary>
        /// Twenty textures are declared, with a straight and a curved texture for each of five
        /// numbered variants, in plain and in ghost sets.
        /// </summary>
        private Texture2D roadTex, roadTexCurved, roadTex2, roadTexCurved2, roadTex3, roadTexCurved3, roadTex4, roadTexCurved4, roadTex5, roadTexCurved5,
                          ghostroadTex, ghostroadTexCurved, ghostroadTex2, ghostroadTexCurved2, ghostroadTex3, ghostroadTexCurved3, ghostroadTex4, ghostroadTexCurved4, ghostroadTex5, ghostroadTexCurved5;
        private int repairRoadOver;
        private int repairRoadOverCostMetal;
        private int repairRoadOverCostMoney;

        /// <summary>
        /// Five radial menus are declared: building, infrastructure, city, planet and road.
        /// </summary>
        public RadialMenu radialMenuBuilding, radialMenuInfrastructure, radialMenuCity, radialMenuPlanet, radialMenuRoad;

        public Camera skyboxCamera;

        public Camera cameraPlanetBuffer;

        private Building buildingToUpgrade;
        private String buildingToUpgradeTo;

        public Colony openPlanetZoomToColony;

        public Deposit openPlanetZoomToDeposit;

        public Infrastructure openPlanetZoomToInfrastructure;

        /// <summary>
        /// This list of Planet.EnvironmentType values is public and null until assigned.
        /// </summary>
        public List<Planet.EnvironmentType> envs;
    }
}
