/*
 * Holds a planet's generated and per-turn state in a serializable partial class whose other
 * members live elsewhere. The seeded constructor drives generation: it allocates per-race
 * containers, sets orbit values through RecalculateOrbits, then draws size class, wind, minerals,
 * food, coal, uranium, ruins and crashed ships from one Random built from the seed. Because every
 * draw comes from that one sequence, the order of the draws decides the result for a given seed.
 * Imprint copies another planet's fields onto this one and shares its lists and arrays rather than
 * duplicating them. SpyEndTurn ages spy satellites and updates infiltration each turn, and two
 * static helpers pick cache files by environment and size or by race.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using System.IO;

namespace Predestination
{
    [Serializable]
    public partial class Planet
    {

        /// <summary>
        /// Created by the seeded constructor with TakeTurn as its entry point but never started
        /// here. Being NonSerialized, it is not restored when a planet is deserialized, and Imprint
        /// does not copy it either.
        /// </summary>
        [NonSerialized] public Thread takeTurnThread;
        /// <summary>
        /// Both trade route lists are created empty by the seeded constructor. As NonSerialized
        /// fields they are not part of saved data, and Imprint leaves them untouched.
        /// </summary>
        [NonSerialized] public List<TradeRoute> imports;
        [NonSerialized] public List<TradeRoute> exports;

        /// <summary>
        /// Assigned from the constructor argument and may be null; every star-based modifier in the
        /// constructor is skipped when it is.
        /// </summary>
        [NonSerialized] public Star parentStar;
        /// <summary>
        /// Points at the PlanetScreen.maps entry for this planet's size class, so all planets of
        /// the same size class share one array.
        /// </summary>
        [NonSerialized] public MapHexGraphics[] mapHex;
        [NonSerialized] public Texture2D environmentMap;
        [NonSerialized] public Texture2D heightMap;
        /// <summary>
        /// Set to -1 by the parameterless constructor and to homeworldOwner by the seeded one.
        /// </summary>
        public int originalOwner;
        public bool contested;
        public bool blockaded;
        public int blockadedRace;
        public PlanetAI aiGovernor;
        public string modString;

        public Ship surveyShipInOrbit;

        /// <summary>
        /// Values 0 - 100.
        /// </summary>
        public float[] explorationPercentage;

        /// <summary>
        /// Is a value between zero and one. Added to environment percentage if contains the environment type.
        /// Eg. Arctic gives tundra a 0.5f, resulting ice becoming 50%. A 50% ice planet becomes 100% ice.
        /// </summary>
        public float terraformTerran;
        /// <summary>
        /// The seeded constructor sets these from the environment: 1 for a pure type, 0.5 on each
        /// of two components for Swamp, Arid and Tundra, and 0 for every other environment.
        /// </summary>
        public float terraformDesert;
        public float terraformOcean;
        public float terraformIce;

        public int pauseFactories;
        public int pauseFarms;
        public int pauseResearch;

        int colouredSquareCounter;
        /// <summary>
        /// The seeded constructor starts this at -99 with canPlaceColony false. Imprint copies this
        /// value and placingColonyFromOrbit but not canPlaceColony.
        /// </summary>
        public int placingColonySquare;
        public bool canPlaceColony;
        public bool placingColonyFromOrbit;

        public bool strikeIndustrial;
        public bool strikeScientific;
        public bool strikeAdministrative;


        /// <summary>
        /// The three water heights are set together in the constructor: all zero when WaterHeight
        /// returns 0, and otherwise a minimum of at least 450 and a maximum of 2000.
        /// </summary>
        public int waterHeight;
        public int maxWaterHeight;
        public int minWaterHeight;
        public int spacePort;
        public float mountainHeight;
        /// <summary>
        /// Assigned nowhere else here; Imprint shares the same list reference with the source
        /// planet.
        /// </summary>
        private List<int> usedSquares;
        public List<Road> roads;
        public List<Infrastructure> infrastructure;

        int nuclearPlantCounter, fossilPlantCounter;
        /// <summary>
        /// windFactor is rolled in the constructor and forced to 0 for Barren, Molten and Toxic
        /// worlds.
        /// </summary>
        float nuclearSickness, fossilSickness, windFactor;


        public int farmsquare, oresquare, coalsquare;
        public int scoutsAvailable;
        public List<PlanetScout> scoutDrones;
        public List<Anomaly> anomalies;
        public List<int> oilDrilled;

        bool powerfailures, starvation;
        public int energyProduced, energyUsed, energyStorage, energyStored;
        public int foodProduced, foodUsed, foodStorage, foodStored;
        public int metalProduced, metalUsed, metalStorage, metalStored, metalReserved;
        public int surpluspop, populationStorage, populationStored, populationGrowth, populationDeaths;
        public int commandPoints;
        public float moneyFromMetalMarket, moneyFromFoodMarket, moneyFromEnergyMarket;
        public float researchPerTurn;
        public float shipXP;
        public int populationExported;
        public int populationImported;
        public int energyExported;
        public int energyImported;
        public int foodExported;
        public int foodImported;
        public int metalExported;
        public int metalImported;
        public int moraleIncrease;
        public int securityIncrease;
        public int hospitalIncrease;
        public int security;
        public int morale;
        public int health;
        public float sicknessRate;
        public float crimeRate;
        public int tax;
        public int upkeep;
        public float tradeRouteCost;
        public int oreRefineryBonusGlobal;
        public WarningLight energyWarning, foodWarning, metalWarning, populationWarning, loyaltyWarning;
        public WarningLight oldEnergyWarning, oldFoodWarning, oldMetalWarning, oldPopulationWarning, oldLoyaltyWarning;
        public string energyWarningMessage, foodWarningMessage, metalWarningMessage, populationWarningMessage, loyaltyWarningMessage;

        /// <summary>
        /// Together with numGridsx, numGridsy, maxColonies and distanceFactor, these come from
        /// PlanetScreen tables indexed by sizeClass minus one.
        /// </summary>
        public int gridSize;
        public int distanceFactor;

        /// <summary>
        /// -1 after the parameterless constructor. The seeded constructor copies homeworldOwner
        /// here, and a value of zero or more also marks the planet as a homeworld.
        /// </summary>
        public int owner;
        public int totalGDP = 0;

        /// <summary>
        /// True only when the seeded constructor got a homeworldOwner of zero or more; it selects
        /// the race-defined resource values over random rolls.
        /// </summary>
        public bool Homeworld;
        public bool autoScout;
        public bool fakePlanet;


        public bool exists;

        /// <summary>
        /// Raw size that the constructor turns into sizeClass by dividing by 25 and clamping to
        /// 1..5.
        /// </summary>
        public int planetSize;

        /// <summary>
        /// A whole number from 0 to 359, drawn in RecalculateOrbits.
        /// </summary>
        public int orbitOffset;

        public EnvironmentType environmentType;
        /// <summary>
        /// Keeps the environment passed to the seeded constructor, while environmentType starts
        /// with the same value.
        /// </summary>
        public EnvironmentType environmentTypeOriginal;
        public float orbitSpeed;
        public Vector3 planetLocation;
        public Vector3 locTransformed;
        public Rectangle planetBounds;

        public string name;

        public float orbitOffsetX, orbitOffsetY;

        /// <summary>
        /// The range depends on distanceFromSun; see RecalculateOrbits for the cases.
        /// </summary>
        public int orbitEccentricity;
        public float orbitAxialTilt;

        public float distanceFromSun;
        /// <summary>
        /// Equals the clamped size step 1..5 plus Level.planetSize. It is used minus one as an
        /// index into the PlanetScreen tables, so the sum must stay within their length.
        /// </summary>
        public int sizeClass;
        public int maxColonies;
        /// <summary>
        /// Both rolls start at 1..6 and are clamped back to 1..6 after the star modifier. The
        /// constructor sets foodRoll to 0 for worlds without an atmosphere, and a homeworld takes
        /// both values from its race.
        /// </summary>
        public int mineralRoll;
        public int foodRoll;
        public int uraniumnum;
        public int researchnum;
        public int coalnum;

        /// <summary>
        /// Computed once as planetSize times mineralRoll halved with integer division, so a
        /// mineralRoll of 1 gives 0.
        /// </summary>
        public int gravity;
        public int extracoalnum;
        public int extrauraniumnum;
        public int crystals;
        public int ruins;
        public int gold;
        public int crashedship;
        public int splinterColony;
        public int tribe;

        public List<Colony> colonies;
        public List<Deposit> deposits;
        /// <summary>
        /// Seeded with seed plus 12, so the same seed replays the same generation. Imprint shares
        /// the same Random object, so both planets then draw from one sequence.
        /// </summary>
        public Random rand;
        public bool loaded;

        public int numGridsx, numGridsy;

        public MapHex[] map;

        public bool updated;

        public int planetNumber;
        public int seed;

        public int whichNoiseTexture;

        public bool generated;

        public float percentageTerran;
        public float percentageDesert;
        public float percentageIce;
        public float percentageBarren;
        public float percentageToxic;
        public float percentageMolten;

        public PlanetLeader leader;

        /// <summary>
        /// Filled only for homeworlds, with the hex squares within six steps of a fixed point;
        /// other planets keep an empty list.
        /// </summary>
        public List<int> range6Squares;
        public bool testForConqueredPlanet = false;

        public bool hasStarbase;
        public int temporalFreeze;
        public int temporalAcceleration;

        public bool cloaked;

        public bool updateScreen;

        /// <summary>
        /// One slot per race, indexed by race number; SpyEndTurn sets a slot to null once that
        /// satellite's dieInXTurns reaches zero.
        /// </summary>
        public Ship[] spySatelliteInOrbit;
        public int spyDefense;

        /// <summary>
        /// The three spy arrays are indexed by race. The seeded constructor creates each
        /// spiesInstalled list, while mission slots start null and turn counters start at 0.
        /// </summary>
        public List<Spying.Spy>[] spiesInstalled;
        public Spying.SpyMission[] spyMissionActive;
        public int[] spyMissionActiveTurns;

        public bool forgeSecurityScanActive;
        public bool forgeSpyScanActive;
        public bool forgeScienceActive;
        public bool forgeMoneyActive;
        public bool forgeGrowthActive;

        public string pauseFactoryReason;

        public string empReason;
        public int empEffect;

        public float sensorRange;

        public bool underCivilianControl;

        public int permanentBonusMetal;
        public int permanentBonusResearch;
        public int permanentBonusFood;
        public int permanentBonusMorale;
        public int permanentBonusSecurity;
        public int permanentBonusHealth;

        public int populationGrowthBonusPercentage;
        public int populationGrowthBonusFlat;

        public bool traded;

        public int civilUnrestLevel;

        public List<string> asteroidChunks;
        public List<Vector3> asteroidChunkLocs;
        public List<Vector3> asteroidChunkRots;

        public int seismicExcavations = 0;
        public string planetCacheFile;
        public bool bombedIntoOblivion;

        public int researchPerTurnInt;
        public int farmBonusGlobal;
        public int researchBonusGlobal;

        /// <summary>
        /// Replaces the list instead of clearing it, so a planet that shares the old list through
        /// Imprint keeps its existing scouts.
        /// </summary>
        internal void ResetScouts()
        {
            scoutDrones = new List<PlanetScout>();
        }

        /// <summary>
        /// Gives each deposit its own position in the list, so reordering deposits changes the
        /// index each one receives.
        /// </summary>
        internal void RecalculateRuins()
        {
            for (int i = 0; i < this.deposits.Count; i++)
            {
                this.deposits[i].AssignRuinsRP(this, i);
            }
        }

        /// <summary>
        /// Overwrites this planet's fields with the other planet's by plain assignment. Value
        /// fields are copied, but lists, arrays, the Random, the map and the leader end up shared,
        /// so a change made through either planet appears in both. The NonSerialized fields and
        /// canPlaceColony are not assigned and keep this planet's values.
        /// </summary>
        internal void Imprint(Planet planet)
        {
            this.originalOwner = planet.originalOwner;
            this.contested = planet.contested;
            this.blockaded = planet.blockaded;
            this.blockadedRace = planet.blockadedRace;
            this.aiGovernor = planet.aiGovernor;
            this.modString = planet.modString;

            this.surveyShipInOrbit = planet.surveyShipInOrbit;

            this.explorationPercentage = planet.explorationPercentage;

            this.terraformTerran = planet.terraformTerran;
            this.terraformDesert = planet.terraformDesert;
            this.terraformOcean = planet.terraformOcean;
            this.terraformIce = planet.terraformIce;

            this.pauseFactories = planet.pauseFactories;
            this.pauseFarms = planet.pauseFarms;
            this.pauseResearch = planet.pauseResearch;

            this.colouredSquareCounter = planet.colouredSquareCounter;
            this.placingColonySquare = planet.placingColonySquare;
            this.placingColonyFromOrbit = planet.placingColonyFromOrbit;

            this.strikeIndustrial = planet.strikeIndustrial;
            this.strikeScientific = planet.strikeScientific;
            this.strikeAdministrative = planet.strikeAdministrative;


            this.waterHeight = planet.waterHeight;
            this.maxWaterHeight = planet.maxWaterHeight;
            this.minWaterHeight = planet.minWaterHeight;
            this.spacePort = planet.spacePort;
            this.mountainHeight = planet.mountainHeight;
            this.usedSquares = planet.usedSquares;
            this.roads = planet.roads;
            this.infrastructure = planet.infrastructure;

            this.nuclearPlantCounter = planet.nuclearPlantCounter;
            this.fossilPlantCounter = planet.fossilPlantCounter;
            this.nuclearSickness = planet.nuclearSickness;
            this.fossilSickness = planet.fossilSickness;
            this.windFactor = planet.windFactor;


            this.farmsquare = planet.farmsquare;
            this.oresquare = planet.oresquare;
            this.coalsquare = planet.coalsquare;
            this.scoutsAvailable = planet.scoutsAvailable;
            this.scoutDrones = planet.scoutDrones;
            this.anomalies = planet.anomalies;
            this.oilDrilled = planet.oilDrilled;



            this.powerfailures = planet.powerfailures;
            this.starvation = planet.starvation;
            this.energyProduced = planet.energyProduced;
            this.energyUsed = planet.energyUsed;
            this.energyStorage = planet.energyStorage;
            this.energyStored = planet.energyStored;
            this.foodProduced = planet.foodProduced;
            this.foodUsed = planet.foodUsed;
            this.foodStorage = planet.foodStorage;
            this.foodStored = planet.foodStored;
            this.metalProduced = planet.metalProduced;
            this.metalUsed = planet.metalUsed;
            this.metalStorage = planet.metalStorage;
            this.metalStored = planet.metalStored;
            this.metalReserved = planet.metalReserved;
            this.surpluspop = planet.surpluspop;
            this.populationStorage = planet.populationStorage;
            this.populationStored = planet.populationStored;
            this.populationGrowth = planet.populationGrowth;
            this.populationDeaths = planet.populationDeaths;
            this.commandPoints = planet.commandPoints;
            this.moneyFromMetalMarket = planet.moneyFromMetalMarket;
            this.moneyFromFoodMarket = planet.moneyFromFoodMarket;
            this.moneyFromEnergyMarket = planet.moneyFromEnergyMarket;
            this.researchPerTurn = planet.researchPerTurn;
            this.shipXP = planet.shipXP;
            this.populationExported = planet.populationExported;
            this.populationImported = planet.populationImported;
            this.energyExported = planet.energyExported;
            this.energyImported = planet.energyImported;
            this.foodExported = planet.foodExported;
            this.foodImported = planet.foodImported;
            this.metalExported = planet.metalExported;
            this.metalImported = planet.metalImported;
            this.moraleIncrease = planet.moraleIncrease;
            this.securityIncrease = planet.securityIncrease;
            this.hospitalIncrease = planet.hospitalIncrease;
            this.security = planet.security;
            this.morale = planet.morale;
            this.health = planet.health;
            this.sicknessRate = planet.sicknessRate;
            this.crimeRate = planet.crimeRate;
            this.tax = planet.tax;
            this.upkeep = planet.upkeep;
            this.tradeRouteCost = planet.tradeRouteCost;
            this.oreRefineryBonusGlobal = planet.oreRefineryBonusGlobal;
            this.energyWarning = planet.energyWarning;
            this.foodWarning = planet.foodWarning;
            this.metalWarning = planet.metalWarning;
            this.populationWarning = planet.populationWarning;
            this.loyaltyWarning = planet.loyaltyWarning;
            this.oldEnergyWarning = planet.oldEnergyWarning;
            this.oldFoodWarning = planet.oldFoodWarning;
            this.oldMetalWarning = planet.oldMetalWarning;
            this.oldPopulationWarning = planet.oldPopulationWarning;
            this.oldLoyaltyWarning = planet.oldLoyaltyWarning;
            this.energyWarningMessage = planet.energyWarningMessage;
            this.foodWarningMessage = planet.foodWarningMessage;
            this.metalWarningMessage = planet.metalWarningMessage;
            this.populationWarningMessage = planet.populationWarningMessage;
            this.loyaltyWarningMessage = planet.loyaltyWarningMessage;


            this.gridSize = planet.gridSize;
            this.distanceFactor = planet.distanceFactor;

            this.owner = planet.owner;
            this.totalGDP = planet.totalGDP;

            this.Homeworld = planet.Homeworld;
            this.autoScout = planet.autoScout;
            this.fakePlanet = planet.fakePlanet;


            this.exists = planet.exists;

            this.planetSize = planet.planetSize;

            this.orbitOffset = planet.orbitOffset;

            this.environmentType = planet.environmentType;
            this.environmentTypeOriginal = planet.environmentTypeOriginal;
            this.orbitSpeed = planet.orbitSpeed;
            this.planetLocation = planet.planetLocation;
            this.locTransformed = planet.locTransformed;
            this.planetBounds = planet.planetBounds;

            this.name = planet.name;

            this.orbitOffsetX = planet.orbitOffsetX;
            this.orbitOffsetY = planet.orbitOffsetY;

            this.orbitEccentricity = planet.orbitEccentricity;
            this.orbitAxialTilt = planet.orbitAxialTilt;

            this.distanceFromSun = planet.distanceFromSun;
            this.sizeClass = planet.sizeClass;
            this.maxColonies = planet.maxColonies;
            this.mineralRoll = planet.mineralRoll;
            this.foodRoll = planet.foodRoll;
            this.uraniumnum = planet.uraniumnum;
            this.researchnum = planet.researchnum;
            this.coalnum = planet.coalnum;

            this.gravity = planet.gravity;
            this.extracoalnum = planet.extracoalnum;
            this.extrauraniumnum = planet.extrauraniumnum;
            this.crystals = planet.crystals;
            this.ruins = planet.ruins;
            this.gold = planet.gold;
            this.crashedship = planet.crashedship;
            this.splinterColony = planet.splinterColony;
            this.tribe = planet.tribe;

            this.colonies = planet.colonies;
            this.deposits = planet.deposits;
            this.rand = planet.rand;

            this.loaded = planet.loaded;

            this.numGridsx = planet.numGridsx;
            this.numGridsy = planet.numGridsy;

            this.map = planet.map;

            this.updated = planet.updated;
            this.planetNumber = planet.planetNumber;
            this.seed = planet.seed;
            this.whichNoiseTexture = planet.whichNoiseTexture;
            this.generated = planet.generated;

            this.percentageTerran = planet.percentageTerran;
            this.percentageDesert = planet.percentageDesert;
            this.percentageIce = planet.percentageIce;
            this.percentageBarren = planet.percentageBarren;
            this.percentageToxic = planet.percentageToxic;
            this.percentageMolten = planet.percentageMolten;

            this.leader = planet.leader;

            this.range6Squares = planet.range6Squares;
            this.testForConqueredPlanet = planet.testForConqueredPlanet;

            this.hasStarbase = planet.hasStarbase;
            this.temporalFreeze = planet.temporalFreeze;
            this.temporalAcceleration = planet.temporalAcceleration;

            this.cloaked = planet.cloaked;

            this.updateScreen = planet.updateScreen;

            this.spySatelliteInOrbit = planet.spySatelliteInOrbit;
            this.spyDefense = planet.spyDefense;

            this.spiesInstalled = planet.spiesInstalled;
            this.spyMissionActive = planet.spyMissionActive;
            this.spyMissionActiveTurns = planet.spyMissionActiveTurns;

            this.forgeSecurityScanActive = planet.forgeSecurityScanActive;
            this.forgeSpyScanActive = planet.forgeSpyScanActive;
            this.forgeScienceActive = planet.forgeScienceActive;
            this.forgeMoneyActive = planet.forgeMoneyActive;
            this.forgeGrowthActive = planet.forgeGrowthActive;

            this.pauseFactoryReason = planet.pauseFactoryReason;
            this.empReason = planet.empReason;
            this.empEffect = planet.empEffect;

            this.sensorRange = planet.sensorRange;

            this.underCivilianControl = planet.underCivilianControl;

            this.permanentBonusMetal = planet.permanentBonusMetal;
            this.permanentBonusResearch = planet.permanentBonusResearch;
            this.permanentBonusFood = planet.permanentBonusFood;
            this.permanentBonusMorale = planet.permanentBonusMorale;
            this.permanentBonusSecurity = planet.permanentBonusSecurity;
            this.permanentBonusHealth = planet.permanentBonusHealth;

            this.populationGrowthBonusPercentage = planet.populationGrowthBonusPercentage;
            this.populationGrowthBonusFlat = planet.populationGrowthBonusFlat;

            this.traded = planet.traded;

            this.civilUnrestLevel = planet.civilUnrestLevel;

            this.asteroidChunks = planet.asteroidChunks;
            this.asteroidChunkLocs = planet.asteroidChunkLocs;
            this.asteroidChunkRots = planet.asteroidChunkRots;

            this.seismicExcavations = planet.seismicExcavations;
            this.planetCacheFile = planet.planetCacheFile;
            this.bombedIntoOblivion = planet.bombedIntoOblivion;

            this.researchPerTurnInt = planet.researchPerTurnInt;
            this.farmBonusGlobal = planet.farmBonusGlobal;
            this.researchBonusGlobal = planet.researchBonusGlobal;
        }

        /// <summary>
        /// Builds an empty placeholder: it does not exist, has owner and originalOwner -1, and
        /// allocates no lists, so members that need them must not be used until data is loaded or
        /// imprinted.
        /// </summary>
        public Planet()
        {
            exists = false;
            owner = -1;
            originalOwner = -1;
            underCivilianControl = false;
        }

        public int GetPlanetSize()
        {
            return this.planetSize;
        }

        public int GetOrbitOffset()
        {
            return this.orbitOffset;
        }


        /// <summary>
        /// Generates a planet from a seed, environment, size and orbit slot. Everything random
        /// comes from rand in a fixed order, so inserting, removing or reordering draws changes
        /// every later result for existing seeds.
        /// </summary>
        public Planet(int seed, int homeworldOwner, EnvironmentType environmentTypeIn, int sizeIn, int planetNumberIn, Star parentStar)
        {
            this.takeTurnThread = new Thread(new ThreadStart(TakeTurn));

            sensorRange = 0;

            // Sized from the race count at construction time, so these arrays do not grow if races
            // are added later.
            this.spiesInstalled = new List<Spying.Spy>[Level.races.Count];
            this.spyMissionActive = new Spying.SpyMission[Level.races.Count];
            this.spyMissionActiveTurns = new int[Level.races.Count];

            // Only spiesInstalled gets a list for each race; spyMissionActive stays null and
            // spyMissionActiveTurns stays zero until missions are set.
            for (int spyCounter = 0; spyCounter < Level.races.Count; spyCounter++)
            {
                this.spiesInstalled[spyCounter] = new List<Spying.Spy>();
            }

            scoutDrones = new List<PlanetScout>();
            spySatelliteInOrbit = new Ship[Level.races.Count];

            this.seed = seed;
            this.parentStar = parentStar;

            autoScout = true;
            owner = homeworldOwner;
            originalOwner = homeworldOwner;
            planetNumber = planetNumberIn;

            deposits = new List<Deposit>();
            colonies = new List<Colony>();
            roads = new List<Road>();
            infrastructure = new List<Infrastructure>();

            canPlaceColony = false;
            placingColonySquare = -99;

            oilDrilled = new List<int>();

            this.Homeworld = false;
            if (homeworldOwner >= 0)
            {
                this.Homeworld = true;
            }

            exports = new List<TradeRoute>();
            imports = new List<TradeRoute>();

            // rand must exist before RecalculateOrbits, which draws from it. planetNumber is
            // assigned earlier for the same reason, since the orbit distance and speed depend on
            // it.
            rand = new Random(seed + 12);


            explorationPercentage = new float[Level.races.Count];


            // Runs first among the draws, so it takes the first values of the seeded sequence,
            // before the wind and resource rolls.
            RecalculateOrbits();

            planetSize = sizeIn;

            exists = true;

            environmentType = environmentTypeIn;
            environmentTypeOriginal = environmentTypeIn;

            // Only the eight environments listed count as having an atmosphere. Any other type,
            // including Barren, Molten and Toxic, later loses its coal and food.
            bool hasAtmosphere = false;

            if (
                environmentType == EnvironmentType.Gaia ||
                environmentType == EnvironmentType.Terran ||
                environmentType == EnvironmentType.Ocean ||
                environmentType == EnvironmentType.Swamp ||
                environmentType == EnvironmentType.Desert ||
                environmentType == EnvironmentType.Ice ||
                environmentType == EnvironmentType.Arid ||
                environmentType == EnvironmentType.Tundra)
            {
                hasAtmosphere = true;
            }



            // For example, planetSize 60 gives 60 / 25 = 2, within 1..5, so sizeClass is 2 plus
            // Level.planetSize. A size of 10 rounds to 0 and is raised to 1, and a size of 200
            // gives 8 and is capped at 5.
            sizeClass = Math.Min(Math.Max(1, planetSize / 25), 5) + Level.planetSize;
            numGridsx = PlanetScreen.numGridsx[sizeClass - 1];
            maxColonies = PlanetScreen.maxColonies[sizeClass - 1];
            numGridsy = PlanetScreen.numGridsy[sizeClass - 1];
            gridSize = PlanetScreen.gridSize[sizeClass - 1];
            distanceFactor = PlanetScreen.distanceFactor[sizeClass - 1];


            // The array is not copied, so later changes made through it affect every planet of
            // this size class.
            mapHex = PlanetScreen.maps[sizeClass - 1];



            range6Squares = new List<int>();

            // For example, a draw of 0.5 with sizeClass 3 gives (1.5 + 0.3) / 5 = 0.36. The draw
            // happens even for Barren, Molten and Toxic worlds, which then set the value to 0, so
            // the random sequence does not depend on environment here.
            windFactor = (float)(rand.NextDouble() * 3 + 0.1f * sizeClass) / 5f;
            if (environmentType == EnvironmentType.Barren)
            {
                windFactor = 0;
            }
            if (environmentType == EnvironmentType.Molten)
            {
                windFactor = 0;
            }
            if (environmentType == EnvironmentType.Toxic)
            {
                windFactor = 0;
            }

            // Next(1, 7) returns 1..6. The star modifier can push the value outside that range,
            // and the two clamps pull it back; for example, 6 + 2 becomes 6 and 1 - 3 becomes 1.
            mineralRoll = rand.Next(1, 7);
            if (parentStar != null)
            {
                mineralRoll += Galaxy.StarMineralModifiers[parentStar.spectralClass];
            }
            mineralRoll = Math.Min(mineralRoll, 6);
            mineralRoll = Math.Max(mineralRoll, 1);


            foodRoll = rand.Next(1, 7);
            if (parentStar != null)
            {
                foodRoll += Galaxy.StarEnvironmentModifiers[parentStar.spectralClass];
            }
            foodRoll = Math.Min(foodRoll, 6);
            foodRoll = Math.Max(foodRoll, 1);



            // Next excludes its upper bound, so Arid and Desert get 1..2 coal, Gaia, Ice and
            // Tundra 2..4, and Ocean, Swamp and Terran 1..3. Only the matching environment draws,
            // so each type consumes a different number of random values.
            coalnum = 0;

            if (environmentType == EnvironmentType.Arid)
            {
                coalnum += rand.Next(1, 3);
            }
            if (environmentType == EnvironmentType.Desert)
            {
                coalnum += rand.Next(1, 3);
            }
            if (environmentType == EnvironmentType.Gaia)
            {
                coalnum += rand.Next(2, 5);
            }
            if (environmentType == EnvironmentType.Ice)
            {
                coalnum += rand.Next(2, 5);
            }
            if (environmentType == EnvironmentType.Ocean)
            {
                coalnum += rand.Next(1, 4);
            }
            if (environmentType == EnvironmentType.Swamp)
            {
                coalnum += rand.Next(1, 4);
            }
            if (environmentType == EnvironmentType.Terran)
            {
                coalnum += rand.Next(1, 4);
            }
            if (environmentType == EnvironmentType.Tundra)
            {
                coalnum += rand.Next(2, 5);
            }
            if (!hasAtmosphere)
            {
                coalnum = 0;
                foodRoll = 0;
            }




            // Integer halving: a coalnum of 3 gives 1 extra coal, and 1 gives 0.
            extracoalnum = coalnum / 2;


            uraniumnum = 0;

            int uraniumStarModifier = 0;
            if (parentStar != null)
            {
                uraniumStarModifier = Galaxy.StarPlanetUraniumModifiers[parentStar.spectralClass];
            }

            // Draws from 0 up to mineralRoll plus the star modifier; only draws of 3 or more give
            // uranium. For example, mineralRoll 4 with modifier 0 draws 0..4, so 2 of 5 values
            // succeed, while mineralRoll 1 with modifier 0 draws 0..1 and never succeeds. A
            // negative sum would make Next throw.
            if (!(rand.Next(0, mineralRoll + 1 + uraniumStarModifier) < 3))
            {
                uraniumnum = 1;
            }

            // A separate draw with the same odds. extrauraniumnum is only ever set to 1 here and
            // otherwise keeps its default of 0.
            if (!(rand.Next(0, mineralRoll + 1 + uraniumStarModifier) < 3))
            {
                extrauraniumnum = 1;
            }


            crystals = 0;
            ruins = 0;
            gold = 0;
            crashedship = 0;
            splinterColony = 0;
            tribe = 0;

            // A homeworld takes its race's fixed resource values instead of the random rolls, but
            // those rolls were already drawn above, so the random sequence is the same either way.
            if (Homeworld)
            {
                foodRoll = Level.races[owner].homePlanetFood;
                mineralRoll = Level.races[owner].homePlanetOre;
                coalnum = Level.races[owner].homePlanetCoal;
                extracoalnum = Level.races[owner].homePlanetCoalExtra;
                uraniumnum = Level.races[owner].homePlanetUranium;
                extrauraniumnum = Level.races[owner].homePlanetUraniumExtra;
                crashedship = Level.races[owner].homePlanetCrashedShips;
                ruins = Level.races[owner].homePlanetAncientRuins;
                gold = Level.races[owner].homePlanetGold;

                range6Squares = new List<int>();
                // GetSquare maps this fixed world position to a grid square, and RecursiveHexList
                // gathers the squares within six hex steps of it on this planet's grid.
                int centreHome = GetSquare(new Vector3(4915200f, 0, 2457600f));
                range6Squares = Shared.RecursiveHexList(centreHome, numGridsx, numGridsy, 6, true);

            }
            else if (!Homeworld)
            {
                // The two rolls are drawn only for non-homeworlds. roll decides ruins and roll2
                // decides crashed ships, and each roll is tested against both the normal and the
                // poor threshold.
                double roll = rand.NextDouble();
                double roll2 = rand.NextDouble();
                double ancientRuinChance = 0.1f;
                double crashedShipChance = 0.1f;

                double poorAncientRuinChance = 0.05f;
                double poorCrashedShipChance = 0.05f;

                // Environment overrides: Molten raises both normal chances to 0.25 and removes the
                // poor ones, Barren favours ruins, and Toxic favours crashed ships.
                if (environmentType == EnvironmentType.Molten)
                {
                    ancientRuinChance = 0.25f;
                    crashedShipChance = 0.25f;
                    poorAncientRuinChance = 0;
                    poorCrashedShipChance = 0;
                }
                if (environmentType == EnvironmentType.Barren)
                {
                    ancientRuinChance = 0.5f;
                    poorAncientRuinChance = 0.1f;
                }

                if (environmentType == EnvironmentType.Toxic)
                {
                    crashedShipChance = 0.5f;
                    poorCrashedShipChance = 0.1f;
                }

                // Star modifiers scale only the normal chances, not the poor ones. For example, a
                // ruin chance of 0.1 with a modifier of 0.5 becomes 0.15.
                if (parentStar != null)
                {
                    ancientRuinChance *= (1f + Galaxy.StarPlanetAncientRuinsModifiers[parentStar.spectralClass]);
                    crashedShipChance *= (1f + Galaxy.StarPlanetCrashedShipsModifiers[parentStar.spectralClass]);

                }

                // Mission multipliers scale both the normal and the poor chances, and apply only
                // when the mission is marked real.
                if (Level.singleplayerMission != null)
                {
                    if (Level.singleplayerMission.realMission)
                    {
                        ancientRuinChance *= Level.singleplayerMission.mapAncientRuinsChanceMultiplier;
                        crashedShipChance *= Level.singleplayerMission.mapCrashedShipChanceMultiplier;

                        poorAncientRuinChance *= Level.singleplayerMission.mapAncientRuinsChanceMultiplier;
                        poorCrashedShipChance *= Level.singleplayerMission.mapCrashedShipChanceMultiplier;
                    }
                }

                // Both tests reuse the same roll, so a roll below both thresholds gives two. With
                // the default chances, a roll of 0.03 gives 2 ruins, 0.07 gives 1, and 0.2 gives
                // none.
                if (roll < ancientRuinChance)
                {
                    ruins += 1;
                }
                if (roll2 < crashedShipChance)
                {
                    crashedship += 1;
                }

                if (roll < poorAncientRuinChance)
                {
                    ruins += 1;
                }
                if (roll2 < poorCrashedShipChance)
                {
                    crashedship += 1;
                }

            }


            // Caps the per-planet counts for real missions; homeworlds are exempt, so race values
            // can exceed the cap.
            if (Level.singleplayerMission != null)
            {
                if (Level.singleplayerMission.realMission)
                {
                    if (!Homeworld)
                    {
                        ruins = Math.Min(ruins, Level.singleplayerMission.mapAncientRuinsPerPlanetMax);
                        crashedship = Math.Min(crashedship, Level.singleplayerMission.mapCrashedShipsPerPlanetMax);
                    }
                }
            }

            crystals = 0;
            splinterColony = 0;
            tribe = 0;


            researchnum = 0;

            // This check runs after the homeworld override, so a homeworld without an atmosphere
            // also ends with no coal or food, whatever its race specifies.
            if (!hasAtmosphere)
            {
                tribe = 0;
                splinterColony = 0;
                coalnum = 0;
                foodRoll = 0;
            }
            // Doubling turns a rolled 1 into 2. It also doubles a homeworld's race uranium value
            // when the environment is Toxic.
            if (environmentType == EnvironmentType.Toxic)
            {
                uraniumnum *= 2;
            }

            // A zero water height marks a dry world, and both bounds are zero. Otherwise the
            // minimum is a third of the height but never below 450; for example, 1800 gives 600
            // and 900 gives 450.
            waterHeight = WaterHeight(environmentType);


            if (waterHeight == 0)
            {
                minWaterHeight = 0;
                maxWaterHeight = 0;
            }
            else
            {
                minWaterHeight = Math.Max(450, waterHeight / 3);
                maxWaterHeight = 2000;
            }
            metalReserved = 0;

            // For example, planetSize 60 with mineralRoll 5 gives 60 * 2 = 120, because 5 / 2 is 2
            // in integer arithmetic.
            gravity = (planetSize) * (mineralRoll / 2);


            terraformTerran = 0;
            terraformDesert = 0;
            terraformIce = 0;
            terraformOcean = 0;
            if (environmentType == EnvironmentType.Terran)
            {
                terraformTerran = 1;
            }
            else if (environmentType == EnvironmentType.Desert)
            {
                terraformDesert = 1;
            }
            else if (environmentType == EnvironmentType.Ice)
            {
                terraformIce = 1;
            }
            else if (environmentType == EnvironmentType.Ocean)
            {
                terraformOcean = 1;
            }
            else if (environmentType == EnvironmentType.Swamp)
            {
                terraformOcean = 0.5f;
                terraformTerran = 0.5f;
            }
            else if (environmentType == EnvironmentType.Arid)
            {
                terraformDesert = 0.5f;
                terraformTerran = 0.5f;
            }
            else if (environmentType == EnvironmentType.Tundra)
            {
                terraformIce = 0.5f;
                terraformTerran = 0.5f;
            }


            // Set only after all fields above are filled, so a planet built this way reports
            // loaded once construction finishes.
            loaded = true;


        }

        /// <summary>
        /// Derives orbit distance, eccentricity, offsets, tilt, starting angle and speed from
        /// planetNumber and rand. It consumes several draws, so calling it again advances the
        /// sequence and changes later rolls.
        /// </summary>
        public void RecalculateOrbits()
        {
            // Next(-15, 15) gives -15..14, and the two additions add 45. For example, planet 2
            // lands between 110 and 139.
            distanceFromSun = ((float)planetNumber * 40) + rand.Next(-15, 15);
            distanceFromSun += 30;
            distanceFromSun += 15;


            // This draw happens every time, even when a later branch replaces it, so the number of
            // draws taken does not depend on distance.
            orbitEccentricity = rand.Next(0, 10);
            if (distanceFromSun < 30)
            {
                orbitEccentricity = rand.Next(0, 100);
            }
            // From planet 7 outward the distance is at least 310, so eccentricity becomes 0 up to
            // a fifth of the distance; for example, 365 gives Next(0, 73).
            if (distanceFromSun >= 300)
            {
                orbitEccentricity = rand.Next(0, (int)distanceFromSun / 5);
            }

            // With eccentricity 9, both offsets fall in -4..3. An eccentricity of 0 or 1 gives
            // equal bounds, for which Next returns 0.
            this.orbitOffsetX = rand.Next(-this.orbitEccentricity / 2, this.orbitEccentricity / 2);
            this.orbitOffsetY = rand.Next(-this.orbitEccentricity / 2, this.orbitEccentricity / 2);
            orbitAxialTilt = rand.Next(-this.orbitEccentricity * 4, this.orbitEccentricity * 4);
            if (distanceFromSun < 30)
            {
                orbitAxialTilt /= 10;
            }


            // Starting angle 0..359, drawn after the shape values.
            orbitOffset = rand.Next(0, 360);



            // Inner slots orbit fastest. Speed falls from 25 for slot 0 to 2 for slot 9, and every
            // slot beyond that uses 1.
            switch (planetNumber)
            {
                case 0:
                    orbitSpeed = 25;
                    break;
                case 1:
                    orbitSpeed = 20;
                    break;
                case 2:
                    orbitSpeed = 16;
                    break;
                case 3:
                    orbitSpeed = 12;
                    break;
                case 4:
                    orbitSpeed = 10;
                    break;
                case 5:
                    orbitSpeed = 8;
                    break;
                case 6:
                    orbitSpeed = 6;
                    break;
                case 7:
                    orbitSpeed = 4;
                    break;
                case 8:
                    orbitSpeed = 3;
                    break;
                case 9:
                    orbitSpeed = 2;
                    break;
                default:
                    orbitSpeed = 1;
                    break;
            }

        }

        /// <summary>
        /// Runs once per turn. It first ages and removes expired spy satellites, then calls
        /// SpyReInitialisation, then raises and caps infiltration per race, and finally rolls spy
        /// removals.
        /// </summary>
        public void SpyEndTurn()
        {
            for (int i = 0; i < this.spySatelliteInOrbit.Length; i++)
            {
                if (spySatelliteInOrbit[i] != null)
                {
                    // A satellite is dropped when its countdown reaches zero or below; for
                    // example, 1 becomes 0 and is removed on this call.
                    spySatelliteInOrbit[i].dieInXTurns -= 1;
                    if (spySatelliteInOrbit[i].dieInXTurns <= 0)
                    {
                        spySatelliteInOrbit[i] = null;

                        // Refreshes the hostile window only when it is open on this very planet,
                        // so it stops showing a satellite that is gone.
                        if (PlanetScreen.instance.IsActive)
                        {
                            if (PlanetScreen.instance.planet == this)
                            {
                                if (PlanetScreen.instance.hostileWindow.activated)
                                {
                                    // Saves the three tab flags before Activate and restores them
                                    // afterwards, so the refresh keeps whichever tabs were active,
                                    // whatever Activate does to them.
                                    bool spyingTabEnabled = PlanetScreen.instance.hostileWindow.spyingTab.activated;
                                    bool statsTabEnabled = PlanetScreen.instance.hostileWindow.statsTab.activated;
                                    bool bombingTabEnabled = PlanetScreen.instance.hostileWindow.bombingTab.activated;

                                    PlanetScreen.instance.hostileWindow.Activate(this);

                                    PlanetScreen.instance.hostileWindow.spyingTab.activated = spyingTabEnabled;
                                    PlanetScreen.instance.hostileWindow.statsTab.activated = statsTabEnabled;
                                    PlanetScreen.instance.hostileWindow.bombingTab.activated = bombingTabEnabled;
                                }
                            }
                        }



                    }
                }
            }

            // Called after expired satellites are cleared and before infiltration is updated, so
            // it sees the current satellite state.
            this.SpyReInitialisation();

            for (int i = 0; i < this.spiesInstalled.Length; i++)
            {

                // Reset for each race so the shared value only comes from that race's own spies.
                int highestInfiltration = 0;

                for (int j = 0; j < this.spiesInstalled[i].Count; j++)
                {
                    // The Hide check sits inside the spy loop, so each of the race's spies gains
                    // the per-turn amount once. For example, spies at 40 and 70 with 10 per turn
                    // become 50 and 80.
                    if (spyMissionActive[i] != null)
                    {
                        switch (spyMissionActive[i].type)
                        {
                            case Spying.SpyMission.MissionType.Hide:
                                this.spiesInstalled[i][j].infiltrationRating += Level.races[i].spyInfiltrationPerTurn;
                                break;
                        }
                    }

                    // Caps infiltration at 100; for example, 95 plus 10 becomes 100. The highest
                    // value is recorded after the cap, so it never exceeds 100.
                    if (this.spiesInstalled[i][j].infiltrationRating >= 100)
                        this.spiesInstalled[i][j].infiltrationRating = 100;

                    // Cap all spies to the highest infiltration rating, if we're this race and we've got shared infiltration enabled.
                    if (spiesInstalled[i][j].infiltrationRating > highestInfiltration)
                        highestInfiltration = spiesInstalled[i][j].infiltrationRating;
                        
                }


                // With sharing on, every spy of the race is set to the best one's value; in the
                // example above, both spies end at 80.
                if (Level.races[i].enableSpySharedInfiltration)
                {
                    for (int j = 0; j < this.spiesInstalled[i].Count; j++)
                    {
                        this.spiesInstalled[i][j].infiltrationRating = highestInfiltration;
                    }
                }
                
            }

            // Chance for spies to die
            float spyDeathChance = 0;

            // The chance is read as a percentage, because Next(0, 100) returns 0..99; a chance of
            // 25 would remove a spy on rolls of 0 through 24.
            for (int i = 0; i < this.spiesInstalled.Length; i++)
            {
                for (int j = 0; j < this.spiesInstalled[i].Count; j++)
                {
                    if (Shared.random.Next(0, 100) < spyDeathChance)
                    {
                        // Clears the mission slot of the spy's own owner, which can differ from
                        // the race index of the list it sits in.
                        int owner = this.spiesInstalled[i][j].owner;

                        this.spyMissionActive[owner] = null;
                        this.spiesInstalled[i].RemoveAt(j);
                    }
                }
            }

        }

        /// <summary>
        /// Picks a random cache file name from the table for this environment and size class;
        /// randomR is drawn only when the list has entries.
        /// </summary>
        public static string PickCacheFile(EnvironmentType envType, int sizeClass, Random randomR)
        {
            // An environment or size with no cache table returns an empty string, and so does an
            // empty file list.
            if ((int)envType >= PlanetCacheSystem.planetCacheFiles.Count || sizeClass > PlanetCacheSystem.planetCacheFiles[(int)envType].Count)
                return "";

            // Tables are indexed from zero, so sizeClass 3 reads the third list of the
            // environment's table.
            List<string> planetCacheFiles = PlanetCacheSystem.planetCacheFiles[(int)envType][sizeClass - 1];

            string cacheFile = "";
            if (planetCacheFiles.Count > 0)
            {
                int whichCache = randomR.Next(0, planetCacheFiles.Count);
                cacheFile = planetCacheFiles[whichCache];
            }

            return cacheFile;
        }

        /// <summary>
        /// Picks a random .pln file from the race's Homeworlds folder and returns an empty string
        /// when there are none; randomR is drawn only when files exist.
        /// </summary>
        public static string PickHomeworldCacheFile(string raceName, Random randomR)
        {
            // The path is relative, so it resolves against the process's current directory.
            string homeworldPath = "Content/Races/" + raceName + "/Homeworlds/";

            // Directory.GetFiles throws if the folder is missing and returns paths that include
            // the folder prefix, so the chosen name can be opened as it stands.
            string[] planetCacheFiles = Directory.GetFiles(homeworldPath, "*.pln");
            List<string> planetCacheFilesList = new List<string>(planetCacheFiles);

            string cacheFile = "";
            if (planetCacheFilesList.Count > 0)
            {
                int whichCache = randomR.Next(0, planetCacheFilesList.Count);
                cacheFile = planetCacheFilesList[whichCache];
            }

            return cacheFile;
        }

    }
}
