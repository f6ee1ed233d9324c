/*
 * Defines building types and the live state of placed buildings. LoadIntoPoolFromFile reads
 * '#'-separated text records of key=value lines, fills a Building from each, derives defaults,
 * loads its model and textures and stores it in the static pool under its name. Initialise must
 * run before Fetch, InnerBase or the loader itself, because pool is null until then. Pooled
 * entries are templates that callers get through Fetch and copy with Clone. Each turn Update
 * recomputes a placed copy's energy, staff, maintenance, trade rates and shutdown flag from its
 * planet, colony and owning race, then calls UpdateDescription to fill the placeholder tokens in
 * its text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using System.IO;

namespace Predestination
{
    /// <summary>
    /// Serves as both a pool template and the per-placement copy made from it; model, textureColour
    /// and textureNormal are excluded from serialization and are only set by LoadContent.
    /// </summary>
    [Serializable]
    public class Building
    {
        /// <summary>
        /// Set from the "type" key by a case-insensitive match on the member name, falling back to
        /// Misc; InnerBase appends the member name to a pool key, so renaming a member changes
        /// which entry it fetches.
        /// </summary>
        public enum BuildingType
        {
            Misc,
            Civilian,
            Military,
        }

        /// <summary>
        /// Holds a Clone of a ship design found by AddOrbitalBuilding; it stays at its previous
        /// value, usually null, when no design matches.
        /// </summary>
        public Ship orbital;
        /// <summary>
        /// Filled from the value of the "shipyard", "cannon" or "satellite" key, or from a "model"
        /// value of crashedship.
        /// </summary>
        public string orbitalName;
        public OrbitalType orbitalType;
        /// <summary>
        /// AddOrbitalBuilding creates ten vertices, all at the origin, each coloured by
        /// Colours.deepCoreBorder.Get with its index.
        /// </summary>
        public VertexPositionColor[] orbitalLines;

        /// <summary>
        /// These three limits and hospital are flags: the parser sets them to true when their key
        /// appears, whatever value follows it.
        /// </summary>
        public bool onePerPlanet;
        public bool onePerCity;
        public bool onePerSystem;
        public bool hospital;

        public int hexIndex = -1;
        public int buildOrder;
        /// <summary>
        /// constructionSpeed, extraScouts and the population fields here are read straight from the
        /// record and only appear in the description text.
        /// </summary>
        public int constructionSpeed = 0;
        public int extraScouts = 0;
        public int maxPopulation = 0;
        public int birthRateIncrease = 0;
        public int deathRateIncrease = 0;

        /// <summary>
        /// powered and online start true in every new Building.
        /// </summary>
        public bool powered = true;
        public bool online = true;
        /// <summary>
        /// While this is false, each Update resets buildTime from baseBuildTime, so the halved
        /// build-time bonus is reapplied to the base every turn instead of compounding.
        /// </summary>
        public bool paidFor;
        /// <summary>
        /// Set by the "unbuildable" flag key.
        /// </summary>
        public bool unplaceable;
        /// <summary>
        /// Starts false, except that the "city" key sets it to true at load time together with
        /// city.
        /// </summary>
        public bool built = false;
        /// <summary>
        /// Defaults to true in the constructor and is cleared by the "unsalvageable" flag.
        /// </summary>
        public bool salvageable;
        public bool hasShipyard;
        /// <summary>
        /// Marks a city: the parser multiplies its hp by five, and Update gives it a maintenance
        /// cost of 1 and, for a Robotic original owner, recomputes storage and energy.
        /// </summary>
        public bool city;
        /// <summary>
        /// Update clears this once the owner is resolved, then sets it when food or metal stock
        /// can't cover one turn of use or when the original owner's archetype isn't in viableRaces.
        /// </summary>
        public bool shutdownOverride;

        /// <summary>
        /// None is the value a Building starts with; the loader sets OnGround, Shipyard, Cannon or
        /// Satellite from the record, and AddOrbitalBuilding overwrites it with its argument.
        /// </summary>
        public enum OrbitalType
        {
            None,
            Satellite,
            Shipyard,
            Cannon,
            OnGround,
        }

        /// <summary>
        /// Per-square base for default hit points: hp = (sizeInSquares + 1) * baseHP, so a small
        /// building gets 25, a one-square building 50, and a city of either size five times that.
        /// </summary>
        public static int baseHP = 25;

        /// <summary>
        /// Used as the pool key, so two records with the same name leave only the later one in the
        /// pool.
        /// </summary>
        public string name = "";
        public string description = "";
        /// <summary>
        /// Keeps the template text with %field% tokens; UpdateDescription always starts from it and
        /// writes the result into description.
        /// </summary>
        public string basedescription = "";

        public bool buildingInEachHex;
        /// <summary>
        /// Paired by index with bonusFromEnvironmentAmt; a "bonusfromenvironment=Ocean,3" line
        /// appends Ocean here and 3 there in the same step, so both lists keep the same length.
        /// </summary>
        public List<Planet.EnvironmentType> bonusFromEnvironment;
        public List<int> bonusFromEnvironmentAmt;
        public Shipyard shipyard;


        /// <summary>
        /// Names a folder under Content/Models/Buildings; LoadContent uses it to pick the model and
        /// textures, and two scaffolding names select older models.
        /// </summary>
        public string modelName = "";

        public int buildCostInMetal = 0;
        public int buildCostInMoney;

        public int metalPerTurn = 0;
        public int researchPerTurn = 0;
        public int researchPerK = 0;


        /// <summary>
        /// baseEnergyPerTurn comes from the "energyperturn" key; energyPerTurn is rebuilt from it
        /// by every Update, which adds the per-desert, per-wind, per-current and per-geothermal
        /// amounts counted on the map.
        /// </summary>
        public int energyPerDesert, energyPerCurrent, energyPerWind, energyPerGeo, energyPerTurn, baseEnergyPerTurn;


        /// <summary>
        /// Both values are read as written; foodPerTurn below zero means consumption, which Update
        /// checks against the planet's stored food.
        /// </summary>
        public int foodPerHex, foodPerTurn;

        public int globalScanRange;

        public int moraleIncrease, hospitalIncrease, securityIncrease;
        //how much food, metal and energy storage the centre of the planet has
        public int metalStorage;
        public int energyStorage;
        public int foodStorage;
        public int moneyPerTurn;

        /// <summary>
        /// Read as floats from the record and only substituted into the description here.
        /// </summary>
        public float metalPerThousandPop, moneyPerThousandPop;
        public int spacePort;
        public int groundCombatTroops;
        public int taxBonusSystemWide;
        public int populationGrowthPercentage;
        public int populationGrowthPerTurn;
        /// <summary>
        /// buildTime is derived in Update: baseBuildTime, halved by integer division when the owner
        /// has halved build times, so 5 becomes 2.
        /// </summary>
        public int buildTime = 0;
        public int baseBuildTime = 4;
        //the radius of the building, typically something around 200. Used for lining up the building onscreen, and for position in orbit/atmosphere
        public float size = 200.0f;
        /// <summary>
        /// Effective trade rates. They are copied from the moneyPerSpare...Base fields at load time
        /// and again in every Update, then halved when the planet owner's race has a black market.
        /// </summary>
        public float metalPer1BC;
        public float foodPer1BC;
        public float energyPer1BC;
        /// <summary>
        /// A fraction; the description shows it as a whole percentage, so 0.25 is shown as 25.
        /// </summary>
        public float chanceOfDestroyBomb;
        public string weaponInFleetCombat;
        /// <summary>
        /// Each "shipdesigninfleetcombat" line appends one design name, so a record can list
        /// several.
        /// </summary>
        public List<string> shipInFleetCombat;

        /// <summary>
        /// Set by case-insensitive enum-name matches; a value that matches no member leaves Invalid
        /// or INVALID.
        /// </summary>
        public Deposit.DepositType growDeposit;
        public Planet.EnvironmentType growDepositEnv;
        public int growDepositTurns = 0;
        public int growDepositTurnsCounter = 0;


        public int weaponEnergyPerShot;
        public int groundCombatBonus;
        public int shipXPbonus;

        //List of environments and planet types that the building can be placed in.
        public List<Planet.EnvironmentType> viableInWhichEnvironments;
        /// <summary>
        /// The six habitable environments each also add all nine habitable planet types, while the
        /// barren, toxic and molten entries pair each environment with a planet type.
        /// </summary>
        public List<Planet.EnvironmentType> viableInWhichPlanetTypes;


        //list of deposits required and allowed for building (for example: must place a grow colony on food, or ground beasts factory on land animals.)
        public List<Deposit.DepositType> depositRequired;
        /// <summary>
        /// After parsing, every required deposit is also added here, so a required deposit always
        /// passes an allowed-deposit test as well.
        /// </summary>
        public List<Deposit.DepositType> depositAllowed;
        /// <summary>
        /// Only the "ore" value is recognised for ignored deposits; it adds both Ore and
        /// OreDepleted.
        /// </summary>
        public List<Deposit.DepositType> depositIgnored;

        /// <summary>
        /// 0 for small buildings. InnerBase treats exactly 1 as large, LoadContent uses the large
        /// fallback model for any value of 1 or more, and Update uses it as the radius of an
        /// infrastructure's hex territory.
        /// </summary>
        public int sizeInSquares = 0;
        /// <summary>
        /// Both shield values are read from the record and used here only in IsUpgradeOf and the
        /// description.
        /// </summary>
        public int shieldBlock;
        public int shieldEnergyPerDamage;

        public Vector3 lastDrawnLocation = Vector3.Zero;
        public bool shieldGlobal;
        public bool radiationfilter;

        /// <summary>
        /// Fuel flags set by the "... fueled"/"... fuelled" keys. The "solar" key sets wind, which
        /// Update uses for the barren-planet desert override. nuclear, geothermal and fossilfuel
        /// select the energy overrides for infrastructure.
        /// </summary>
        public bool nuclear, wind, geothermal, fossilfuel;

        public int commandPoints;
        public int metalPerOreDeposit;
        public float taxMultiplier;

        /// <summary>
        /// Not read from the record: Update sets it to 1 for cities and to 0.5 plus
        /// maintenanceCostIncrease for infrastructure.
        /// </summary>
        public float maintenanceCostPerTurn;
        public float maintenanceCostIncrease;

        /// <summary>
        /// maxHP is copied from hp only after the default and the city multiplier have been
        /// applied.
        /// </summary>
        public int hp, maxHP;

        /// <summary>
        /// Fractions read as floats; researchPercentageBonus is shown multiplied by 100, so 0.1 is
        /// shown as 10.
        /// </summary>
        public float oreRefineryBonus, researchPercentageBonus, farmBonus;
        public int oreRefineryBonusGlobal;

        /// <summary>
        /// Read from the "buildingtier" key; IsUpgradeOf accepts only a building exactly one tier
        /// higher.
        /// </summary>
        public int upgradeTier;
        /// <summary>
        /// Update sets this for infrastructure from the linked road and biosphere need, then
        /// subtracts it from the owner's infrastructure staffing figure.
        /// </summary>
        public int staffRequiredDifference;

        public string upgradingTo;
        public int upgradingToTurns;
        public int upgradingToCost;

        /// <summary>
        /// The "staff" key sets both fields; while the flag is true, Update replaces the computed
        /// staff with this number. An AI singularity still zeroes it afterwards.
        /// </summary>
        public int staffNumOverrideNum;
        public bool staffNumOverride;

        /// <summary>
        /// Update computes this for infrastructure only, and never lets it go below zero.
        /// </summary>
        public int staff;

        public int farmBonusGlobal;
        public int researchBonusGlobal;
        /// <summary>
        /// Maps building names to template instances; Initialise replaces it with an empty
        /// dictionary, discarding every earlier entry.
        /// </summary>
        [NonSerialized] public static Dictionary<string, Building> pool;

        //Main model of the building
        [NonSerialized] public Model model;
        
        //Main texture of the building
        [NonSerialized] public Texture2D textureColour;
        /// <summary>
        /// Loaded alongside textureColour: from a raw PNG when the base colour PNG exists on disk,
        /// otherwise from the content pipeline.
        /// </summary>
        [NonSerialized] public Texture2D textureNormal;

        //races that this building is viable for building
        public List<Race.Archetype> viableRaces;

        /// <summary>
        /// Set by the "temporal acceleration" key; the space inside the key survives parsing
        /// because the loader only removes spaces next to '='.
        /// </summary>
        public bool temporalAccelerator;
        public int terraforming;
        public Vector3 orbitalDrawPos;
        public int spyDefense;
        /// <summary>
        /// Snapshots taken after parsing. Update resets metalStorage and maxPopulation to them
        /// before adding forge bonuses, so repeated calls add 500 once and don't stack.
        /// </summary>
        public int basemetalStorage;
        public int basepopulationStorage;

        public int propagandaRange, propagandaAmount;
        /// <summary>
        /// Snapshot of the parsed moneyPerTurn; Update restarts from it before counting deposit
        /// income, so the income doesn't grow on every call.
        /// </summary>
        public int baseMoneyPerTurn = 0;
        /// <summary>
        /// Update sets this to 1 for infrastructure linked by a teleporter road and to 0 otherwise.
        /// </summary>
        public int researchPerTurnDifference = 0;
        public string orbitalRace = "";

        /// <summary>
        /// Names an existing pool entry. When that entry is already loaded, this definition is also
        /// stored under the old name, so Fetch of the old name returns the new building.
        /// </summary>
        public string replacesBuilding = "";
        public int originalOwner = -1;
        /// <summary>
        /// The three moneyPerSpare...Base fields and researchPercentageBonusBase keep the values
        /// read from the record; Update derives the working values from them each call.
        /// </summary>
        public float moneyPerSpareMetalBase;
        public float moneyPerSpareFoodBase;
        public float moneyPerSpareEnergyBase;
        public float researchPercentageBonusBase;

        public BuildingType type = BuildingType.Misc;

        /// <summary>
        /// Sets defaults and allocates the lists that parsing appends to; shipInFleetCombat is
        /// allocated by the loader for each new record.
        /// </summary>
        public Building()
        {
            orbitalRace = "";
            originalOwner = -1;
            hexIndex = -1;
            sizeInSquares = 0;
            viableInWhichEnvironments = new List<Planet.EnvironmentType>();
            viableInWhichPlanetTypes = new List<Planet.EnvironmentType>();
            depositRequired = new List<Deposit.DepositType>();
            depositAllowed = new List<Deposit.DepositType>();
            depositIgnored = new List<Deposit.DepositType>();
            bonusFromEnvironment = new List<Planet.EnvironmentType>();
            bonusFromEnvironmentAmt = new List<int>();
            powered = true;
            online = true;
            built = false;
            lastDrawnLocation = Vector3.Zero;
            viableRaces = new List<Race.Archetype>();
            replacesBuilding = "";
            modelName = "";
            buildCostInMetal = 0;
            baseMoneyPerTurn = 0;
            name = "";
            description = "";
            // Invalid and INVALID mark that no grow deposit or grow environment has been
            // configured.
            growDeposit = Deposit.DepositType.Invalid;
            growDepositEnv = Planet.EnvironmentType.INVALID;
            growDepositTurns = 0;
            growDepositTurnsCounter = 0;
            metalPerTurn = 0;
            researchPerTurn = 0;
            researchPerK = 0;
            metalPerThousandPop = 0;
            moneyPerThousandPop = 0;

            moneyPerTurn = 0;
            energyPerTurn = 0;
            foodPerTurn = 0;
            maxPopulation = 0;
            birthRateIncrease = 0;
            deathRateIncrease = 0;
            metalStorage = 0;
            foodStorage = 0;
            energyStorage = 0;
            salvageable = true;
            size = 200;
            sizeInSquares = 0;
            baseBuildTime = 4;
            spyDefense = 0;
        }

        /// <summary>
        /// Sets orbitalType, builds the line vertices, then looks for the race whose name equals
        /// ownerName and clones its ship design named orbitalModel into orbital. The scan covers
        /// every race and every design, so when several match, the last one wins.
        /// </summary>
        public void AddOrbitalBuilding(string orbitalModel, OrbitalType type, string ownerName)
        {
            orbitalType = type;
            orbitalLines = new VertexPositionColor[10];
            for (int i = 0; i < 10; i++)
            {
                // Every vertex starts at the origin; only its colour differs by index.
                orbitalLines[i] = new VertexPositionColor(new Vector3(0, 0, 0), Colours.deepCoreBorder.Get(i));
            }

            for (int i = 0; i < Level.races.Count; i++)
            {
                if (Level.races[i].name == ownerName)
                {
                    for (int j = 0; j < Level.races[i].shipDesigns.Count; j++)
                    {
                        if (Level.races[i].shipDesigns[j].name == orbitalModel)
                        {
                            // Clone gives this building its own ship instance rather than the
                            // race's design object.
                            orbital = Level.races[i].shipDesigns[j].Clone();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Picks a model in three steps, each overriding the previous one. A generic old model is
        /// chosen by size, a model in the building's own folder replaces it when that folder
        /// exists, and the scaffolding names select their old models last. Textures are loaded only
        /// in the folder case, at the GameOptions.graphicsBuildingTextureSize subfolder.
        /// </summary>
        public void LoadContent()
        {
            if (sizeInSquares >= 1)
            {

                model = Shared.Content.Load<Model>("Models\\OLDBuildings\\Large");
            }
            else
            {
                model = Shared.Content.Load<Model>("Models\\OLDBuildings\\Small");
            }

            if (Directory.Exists("Content/Models/Buildings/" + modelName))
            {
                model = Shared.Content.Load<Model>("Models\\Buildings\\" + modelName + "\\model");

                // Only the base colour PNG is checked before both PNGs are read through
                // FromFile.Tex2D; otherwise both textures come from the compiled content assets of
                // the same name.
                if (File.Exists("Content/Models/Buildings/" + modelName + "/" + GameOptions.graphicsBuildingTextureSize + "/DefaultMaterial_Base_Color.png"))
                {
                    textureColour = FromFile.Tex2D("Content/Models/Buildings/" + modelName + "/" + GameOptions.graphicsBuildingTextureSize + "/DefaultMaterial_Base_Color.png");
                    textureNormal = FromFile.Tex2D("Content/Models/Buildings/" + modelName + "/" + GameOptions.graphicsBuildingTextureSize + "/DefaultMaterial_Normal_DirectX.png");
                }
                else
                {
                    textureColour = Shared.Content.Load<Texture2D>("Models\\Buildings\\" + modelName + "\\" + GameOptions.graphicsBuildingTextureSize + "\\DefaultMaterial_Base_Color");
                    textureNormal = Shared.Content.Load<Texture2D>("Models\\Buildings\\" + modelName + "\\" + GameOptions.graphicsBuildingTextureSize + "\\DefaultMaterial_Normal_DirectX");
                }
            }


            // Checked after the folder lookup, so the scaffolding models win even when a folder
            // with that name exists.
            if (modelName == "SmallScaffolding")
            {
                model = Shared.Content.Load<Model>("Models\\OLDBuildings\\" + modelName);
            }
            if (modelName == "LargeScaffolding")
            {
                model = Shared.Content.Load<Model>("Models\\OLDBuildings\\" + modelName);
            }
        }

        /// <summary>
        /// MemberwiseClone copies value fields but shares reference fields. The lists, orbital,
        /// model and textures of a clone are the same objects as the template's, so adding to a
        /// clone's depositAllowed also changes the pooled entry.
        /// </summary>
        internal Building Clone()
        {
            Building b = (Building)MemberwiseClone();
            return b;
        }
        /// <summary>
        /// Creates the pool before loading because the loader indexes into it; calling this again
        /// empties the pool and reloads only the main definitions file.
        /// </summary>
        internal static void Initialise()
        {
            pool = new Dictionary<string, Building>();

            string loc = "Content/buildings.txt";

            LoadIntoPoolFromFile(loc);
        }

        /// <summary>
        /// Returns without changing the pool when the file is missing. Otherwise every record
        /// becomes a new Building that replaces any pooled entry with the same name, so a second
        /// file loaded after the first can override definitions by name.
        /// </summary>
        public static void LoadIntoPoolFromFile(string str)
        {
            if (!File.Exists(str))
            {
                return;
            }
            string buildings = File.ReadAllText(str);

            // Spaces next to '=' are removed so keys and values compare without padding; the same
            // happens to any " = " inside a value.
            buildings = buildings.Replace(" = ", "=");
            buildings = buildings.Replace("= ", "=");
            buildings = buildings.Replace(" =", "=");
            // CR and LF each become the '†' marker, so a Windows line ending first yields two
            // markers.
            buildings = buildings.Replace("\r", "†");
            buildings = buildings.Replace("\n", "†");
            buildings = buildings.Replace("\t", "");
            // Each pass turns a run of n markers into about n/2, so five passes collapse runs of
            // up to 32. For example, "a\r\n\r\nb" becomes "a††††b", then "a††b", then "a†b".
            buildings = buildings.Replace("††", "†");
            buildings = buildings.Replace("††", "†");
            buildings = buildings.Replace("††", "†");
            buildings = buildings.Replace("††", "†");
            buildings = buildings.Replace("††", "†");

            // Text before the first '#' is also treated as a record, so a file preamble gets
            // parsed unless its first line is empty or starts with "//".
            string[] structuresTxt = buildings.Split('#');
            for (int i = 0; i < structuresTxt.Length; i++)
            {
                // Element 0 is the rest of the '#' line and is never read as a key. A record whose
                // '#' line is empty, or starts with "//", is skipped entirely.
                string[] stringBuilding = structuresTxt[i].Split('†');
                if (stringBuilding.Length == 0 || stringBuilding[0].Length <= 0 || stringBuilding[0].StartsWith("//"))
                    continue;

                Building newBuilding = new Building();

                // A fresh Building always has baseEnergyPerTurn 0 and sizeInSquares 0, so this
                // gives every record a default of -(0 * 6 + 1) = -1, which an "energyperturn" line
                // then overwrites.
                if (newBuilding.baseEnergyPerTurn <= 0)
                {
                    newBuilding.baseEnergyPerTurn = -(newBuilding.sizeInSquares * 6 + 1);
                }


                newBuilding.type = BuildingType.Misc;
                
                newBuilding.bonusFromEnvironment = new List<Planet.EnvironmentType>();
                newBuilding.bonusFromEnvironmentAmt = new List<int>();
                newBuilding.shipInFleetCombat = new List<string>();

                newBuilding.originalOwner = -1;
                // Every line after the header is split on '='; only split[1] is used, so text
                // after a second '=' is dropped. Flag keys such as "city" work without '=' because
                // split[1] is read only after split[0] has matched.
                for (int j = 1; j < stringBuilding.Length; j++)
                {
                    string[] split = stringBuilding[j].Split('=');


                    //model for: building/orbital
                    if (split[0].ToLowerInvariant() == "model" && split[1].ToLowerInvariant() == "crashedship")
                    {
                        // A crashed-ship model doubles as the orbital name and puts the orbital on
                        // the ground.
                        newBuilding.modelName = split[1];
                        newBuilding.orbitalName = split[1];
                        newBuilding.orbitalType = OrbitalType.OnGround;
                    }
                    else if (split[0].ToLowerInvariant() == "model") { newBuilding.modelName = split[1]; }
                    //name for: building/orbital
                    else if (split[0].ToLowerInvariant() == "name") { newBuilding.name = split[1]; }
                    else if (split[0].ToLowerInvariant() == "description") { newBuilding.description = split[1]; }


                    //cost of building in metal: building/orbital
                    else if (split[0].ToLowerInvariant() == "buildcostinmetal") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.buildCostInMetal); }

                    //metal per turn for: building/orbital
                    else if (split[0].ToLowerInvariant() == "metalperturn") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.metalPerTurn); }

                    //research per turn for: building/orbital

                    else if (split[0].ToLowerInvariant() == "researchperturn") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.researchPerTurn); }

                    else if (split[0].ToLowerInvariant() == "researchperk") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.researchPerK); }
                    //energy per turn for: building/orbital
                    else if (split[0].ToLowerInvariant() == "energyperturn") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.baseEnergyPerTurn); }

                    //energy per geo vent for building
                    else if (split[0].ToLowerInvariant() == "energypergeo") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.energyPerGeo); }
                    //energy per wind building
                    else if (split[0].ToLowerInvariant() == "energyperwind") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.energyPerWind); }
                    else if (split[0].ToLowerInvariant() == "energypercurrent") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.energyPerCurrent); }
                    //energy per desert for building
                    else if (split[0].ToLowerInvariant() == "energyperdesert") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.energyPerDesert); }

                    //food per turn for: building/orbital
                    else if (split[0].ToLowerInvariant() == "foodperturn") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.foodPerTurn); }

                    //food per hex for: building
                    else if (split[0].ToLowerInvariant() == "foodperhex") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.foodPerHex); }

                    //max population for: building
                    else if (split[0].ToLowerInvariant() == "maxpopulation") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.maxPopulation); }


                    else if (split[0].ToLowerInvariant() == "birthrateincrease") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.birthRateIncrease); }
                    else if (split[0].ToLowerInvariant() == "deathrateincrease") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.deathRateIncrease); }
                    else if (split[0].ToLowerInvariant() == "metalstorage") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.metalStorage); }
                    else if (split[0].ToLowerInvariant() == "foodstorage") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.foodStorage); }
                    else if (split[0].ToLowerInvariant() == "energystorage") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.energyStorage); }
                    else if (split[0].ToLowerInvariant() == "globalscanrange") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.globalScanRange); }
                    else if (split[0].ToLowerInvariant() == "buildcostinmoney") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.buildCostInMoney); }
                    else if (split[0].ToLowerInvariant() == "commandpoints") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.commandPoints); }
                    else if (split[0].ToLowerInvariant() == "maintenancecostincrease") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.maintenanceCostIncrease); }
                    else if (split[0].ToLowerInvariant() == "spydefense") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.spyDefense); }
                    else if (split[0].ToLowerInvariant() == "propagandarange") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.propagandaRange); }
                    else if (split[0].ToLowerInvariant() == "propagandaamount") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.propagandaAmount); }
                    else if (split[0].ToLowerInvariant() == "originalowner") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.originalOwner); }
                    else if (split[0].ToLowerInvariant() == "taxmultiplier") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.taxMultiplier); }
                    else if (split[0].ToLowerInvariant() == "securityincrease") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.securityIncrease); }
                    else if (split[0].ToLowerInvariant() == "hospitalincrease") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.hospitalIncrease); }
                    else if (split[0].ToLowerInvariant() == "moraleincrease") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.moraleIncrease); }
                    else if (split[0].ToLowerInvariant() == "constructionspeed") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.constructionSpeed); }
                    else if (split[0].ToLowerInvariant() == "extrascouts") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.extraScouts); }
                    else if (split[0].ToLowerInvariant() == "populationgrowthpercentage") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.populationGrowthPercentage); }
                    else if (split[0].ToLowerInvariant() == "populationgrowthperturn") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.populationGrowthPerTurn); }

                    else if (split[0].ToLowerInvariant() == "buildingtier") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.upgradeTier); }
                    else if (split[0].ToLowerInvariant() == "staff") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.staffNumOverrideNum); newBuilding.staffNumOverride = true; }
                    else if (split[0].ToLowerInvariant() == "terraforming") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.terraforming); }

                    else if (split[0].ToLowerInvariant() == "temporal acceleration") { newBuilding.temporalAccelerator = true; }
                    else if (split[0].ToLowerInvariant() == "viablerace")
                    {
                        // Adds each archetype whose name matches case-insensitively, or all of
                        // them for "all". Repeated lines accumulate, so duplicates are possible,
                        // and a name that matches nothing adds nothing.
                        foreach (Race.Archetype rr in Enum.GetValues(typeof(Race.Archetype)))
                        {
                            if (rr.ToString().ToLowerInvariant() == split[1].ToLowerInvariant() || split[1].ToLowerInvariant() == "all")
                                newBuilding.viableRaces.Add(rr);
                        }
                    }
                    else if (split[0].ToLowerInvariant() == "growdepositturns") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.growDepositTurns); }
                    else if (split[0].ToLowerInvariant() == "growdeposit") { Deposit.DepositType gd = Deposit.DepositType.Invalid; foreach (Deposit.DepositType d in Enum.GetValues(typeof(Deposit.DepositType))) { if (d.ToString().ToLowerInvariant() == split[1].ToLowerInvariant()) { gd = d; } } newBuilding.growDeposit = gd; }
                    else if (split[0].ToLowerInvariant() == "growdepositenv") { Planet.EnvironmentType gd = Planet.EnvironmentType.INVALID; foreach (Planet.EnvironmentType d in Enum.GetValues(typeof(Planet.EnvironmentType))) { if (d.ToString().ToLowerInvariant() == split[1].ToLowerInvariant()) { gd = d; } } newBuilding.growDepositEnv = gd; }

                    else if (split[0].ToLowerInvariant() == "type") { BuildingType bt = BuildingType.Misc; foreach (BuildingType d in Enum.GetValues(typeof(BuildingType))) { if (d.ToString().ToLowerInvariant() == split[1].ToLowerInvariant()) { bt = d; } } newBuilding.type = bt; }




                    //hit points: building
                    else if (split[0].ToLowerInvariant() == "hp") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.hp); }
                    //energy cost to shoot: building/orbital
                    else if (split[0].ToLowerInvariant() == "weaponenergypershot") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.weaponEnergyPerShot); }
                    //Weapon To Use
                    else if (split[0].ToLowerInvariant() == "weapon") { newBuilding.weaponInFleetCombat = split[1]; }
                    else if (split[0].ToLowerInvariant() == "shipdesigninfleetcombat") { newBuilding.shipInFleetCombat.Add(split[1]); }

                    else if (split[0].ToLowerInvariant() == "chanceofdestroybomb") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.chanceOfDestroyBomb); }

                    else if (split[0].ToLowerInvariant() == "groundcombatbonus") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.groundCombatBonus); }
                    else if (split[0].ToLowerInvariant() == "shipxpbonus") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.shipXPbonus); }

                    else if (split[0].ToLowerInvariant() == "metalperthousandpop") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.metalPerThousandPop); }
                    else if (split[0].ToLowerInvariant() == "moneyperthousandpop") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.moneyPerThousandPop); }
                    else if (split[0].ToLowerInvariant() == "moneyperturn") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.moneyPerTurn); }
                    else if (split[0].ToLowerInvariant() == "spaceport") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.spacePort); }
                    else if (split[0].ToLowerInvariant() == "moneypersparemetal") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.moneyPerSpareMetalBase); }
                    else if (split[0].ToLowerInvariant() == "moneypersparefood") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.moneyPerSpareFoodBase); }
                    else if (split[0].ToLowerInvariant() == "moneyperspareenergy") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.moneyPerSpareEnergyBase); }

                    //base build time in turns
                    else if (split[0].ToLowerInvariant() == "buildtime") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.baseBuildTime); }

                    //size of building in pixels
                    else if (split[0].ToLowerInvariant() == "size") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.size); }

                    //unsalvageable
                    else if (split[0].ToLowerInvariant() == "unsalvageable") { newBuilding.salvageable = false; }
                    else if (split[0].ToLowerInvariant() == "city") { newBuilding.city = true; newBuilding.built = true; }

                    //size of building in squares
                    else if (split[0].ToLowerInvariant() == "sizeinsquares") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.sizeInSquares); }

                    //how much attackers must damage to penetrate a hex
                    else if (split[0].ToLowerInvariant() == "shieldblock") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.shieldBlock); }
                    //how much energy is required to replenish a hex for each block of damage sustained
                    else if (split[0].ToLowerInvariant() == "shieldenergyperdamage") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.shieldEnergyPerDamage); }





                    //whether or not it has a shipyard: building
                    else if (split[0].ToLowerInvariant() == "shipyard")
                    {
                        newBuilding.orbitalName = split[1];
                        newBuilding.hasShipyard = true;
                        newBuilding.orbitalType = OrbitalType.Shipyard;
                    }
                    else if (split[0].ToLowerInvariant() == "cannon")
                    {
                        newBuilding.orbitalName = split[1];
                        newBuilding.orbitalType = OrbitalType.Cannon;
                    }
                    else if (split[0].ToLowerInvariant() == "satellite")
                    {
                        newBuilding.orbitalName = split[1];
                        newBuilding.orbitalType = OrbitalType.Satellite;
                    }
                    else if (split[0].ToLowerInvariant() == "orbitalrace")
                    {
                        newBuilding.orbitalRace = split[1];
                    }

                    else if (split[0].ToLowerInvariant() == "replacesbuilding") { newBuilding.replacesBuilding = split[1]; }
                    else if (split[0].ToLowerInvariant() == "replaces building") { newBuilding.replacesBuilding = split[1]; }
                    else if (split[0].ToLowerInvariant() == "groundcombattroops") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.groundCombatTroops); }


                    else if (split[0].ToLowerInvariant() == "hospital") { newBuilding.hospital = true; }
                    else if (split[0].ToLowerInvariant() == "onepersystem") { newBuilding.onePerSystem = true; }
                    else if (split[0].ToLowerInvariant() == "oneperplanet") { newBuilding.onePerPlanet = true; }
                    else if (split[0].ToLowerInvariant() == "onepercity") { newBuilding.onePerCity = true; }

                    
                    else if (split[0].ToLowerInvariant() == "researchpercentagebonus") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.researchPercentageBonus); }


                    else if (split[0].ToLowerInvariant() == "farmbonus") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.farmBonus); }
                    else if (split[0].ToLowerInvariant() == "orerefinerybonus") { float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.oreRefineryBonus); }
                    else if (split[0].ToLowerInvariant() == "orerefinerybonusglobal") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.oreRefineryBonusGlobal); }
                    else if (split[0].ToLowerInvariant() == "researchbonusglobal") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.researchBonusGlobal); }
                    else if (split[0].ToLowerInvariant() == "farmbonusglobal") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.farmBonusGlobal); }
                    else if (split[0].ToLowerInvariant() == "metalperoredeposit") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.metalPerOreDeposit); }

                    else if (split[0].ToLowerInvariant() == "taxbonussystemwide") { int.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out newBuilding.taxBonusSystemWide); }
                    //can this building be viable in
                    else
                    {
                        // Becomes true when any of the six habitable environments matched on this
                        // line; each such line then appends the nine habitable planet types again.
                        bool ok = false;

                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "desert" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Desert);
                            ok = true;
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "gaia" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Gaia);
                            ok = true;
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "ocean" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Ocean);
                            ok = true;
                        }

                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "terran" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Terran);
                            ok = true;
                        }

                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "ice" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Ice);
                            ok = true;
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "revenant" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Revenant);
                            ok = true;
                        }

                        if (ok == true)
                        {
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Desert);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Gaia);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Arid);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Ice);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Ocean);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Swamp);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Terran);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Tundra);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Revenant);
                        }

                        // The hostile environments add matching environment and planet type
                        // entries; "barren on toxic" adds a Barren environment with a Toxic planet
                        // type, allowing barren hexes on toxic planets.
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "barren" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Barren);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Barren);
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "toxic" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Toxic);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Toxic);
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "molten" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Molten);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Molten);
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "barren on toxic" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Barren);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Toxic);
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "all on toxic" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Barren);
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Toxic);
                          
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Toxic);
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "barren on molten" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Barren);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Molten);
                        }
                        if (split[0].ToLowerInvariant() == "environment" && (split[1].ToLowerInvariant() == "all on molten" || split[1].ToLowerInvariant() == "all"))
                        {
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Barren);
                            newBuilding.viableInWhichEnvironments.Add(Planet.EnvironmentType.Molten);
                            newBuilding.viableInWhichPlanetTypes.Add(Planet.EnvironmentType.Molten);
                        }
                        //resources required for one to be built
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("ancient ruins")) { newBuilding.depositRequired.Add(Deposit.DepositType.AncientRuins); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("crashed ship")) { newBuilding.depositRequired.Add(Deposit.DepositType.CrashedShip); }
                        // Both excavated-ruins variants are added so that either one satisfies the
                        // record.
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("excavated ruins"))
                        {
                            newBuilding.depositRequired.Add(Deposit.DepositType.ExcavatedRuins);
                            newBuilding.depositRequired.Add(Deposit.DepositType.ExcavatedRuins2);
                        }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("excavated ship")) { newBuilding.depositRequired.Add(Deposit.DepositType.ExcavatedShip); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("ancient ruins")) { newBuilding.depositAllowed.Add(Deposit.DepositType.AncientRuins); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("crashed ship")) { newBuilding.depositAllowed.Add(Deposit.DepositType.CrashedShip); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("excavated ruins"))
                        {
                            newBuilding.depositAllowed.Add(Deposit.DepositType.ExcavatedRuins);
                            newBuilding.depositAllowed.Add(Deposit.DepositType.ExcavatedRuins2);
                        }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("excavated ship")) { newBuilding.depositAllowed.Add(Deposit.DepositType.ExcavatedShip); }


                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("coffee beans")) { newBuilding.depositRequired.Add(Deposit.DepositType.CoffeeBeans); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("coffee beans")) { newBuilding.depositAllowed.Add(Deposit.DepositType.CoffeeBeans); }

                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("fish")) { newBuilding.depositRequired.Add(Deposit.DepositType.Fish); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("fish")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Fish); }

                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("helium-3")) { newBuilding.depositRequired.Add(Deposit.DepositType.Helium3); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("helium-3")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Helium3); }

                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("land animals")) { newBuilding.depositRequired.Add(Deposit.DepositType.LandAnimals); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("land animals")) { newBuilding.depositAllowed.Add(Deposit.DepositType.LandAnimals); }

                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("neodymium")) { newBuilding.depositRequired.Add(Deposit.DepositType.Neodymium); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("neodymium")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Neodymium); }

                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("osmium")) { newBuilding.depositRequired.Add(Deposit.DepositType.Osmium); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("osmium")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Osmium); }


                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("coal")) { newBuilding.depositRequired.Add(Deposit.DepositType.Coal); }

                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("crystals")) { newBuilding.depositRequired.Add(Deposit.DepositType.Crystals); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("food")) { newBuilding.depositRequired.Add(Deposit.DepositType.Food); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("cactus")) { newBuilding.depositRequired.Add(Deposit.DepositType.Cactus); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("gold")) { newBuilding.depositRequired.Add(Deposit.DepositType.GoldDeposits); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("coralmetal")) { newBuilding.depositRequired.Add(Deposit.DepositType.CoralMetal); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("gasammonia")) { newBuilding.depositRequired.Add(Deposit.DepositType.GasAmmonia); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("gasmethane")) { newBuilding.depositRequired.Add(Deposit.DepositType.GasMethane); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("gasxenon")) { newBuilding.depositRequired.Add(Deposit.DepositType.GasXenon); }
                        // Ore always brings OreDepleted with it, so a depleted ore deposit still
                        // qualifies.
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("ore"))
                        {
                            newBuilding.depositRequired.Add(Deposit.DepositType.Ore);
                            newBuilding.depositRequired.Add(Deposit.DepositType.OreDepleted);
                        }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("research")) { newBuilding.depositRequired.Add(Deposit.DepositType.Research); }
                        if (split[0].ToLowerInvariant() == "resourcesrequired" && split[1].ToLowerInvariant().Contains("uranium")) { newBuilding.depositRequired.Add(Deposit.DepositType.Uranium); }






                        // Geothermal vents can be listed as allowed but not as required.
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("geothermal vent")) { newBuilding.depositAllowed.Add(Deposit.DepositType.GeothermalVent); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("coal")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Coal); }


                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("crystals")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Crystals); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("food")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Food); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("cactus")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Cactus); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("gold")) { newBuilding.depositAllowed.Add(Deposit.DepositType.GoldDeposits); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("coralmetal")) { newBuilding.depositAllowed.Add(Deposit.DepositType.CoralMetal); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("gasammonia")) { newBuilding.depositAllowed.Add(Deposit.DepositType.GasAmmonia); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("gasmethane")) { newBuilding.depositAllowed.Add(Deposit.DepositType.GasMethane); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("gasxenon")) { newBuilding.depositAllowed.Add(Deposit.DepositType.GasXenon); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("ore"))
                        {
                            newBuilding.depositAllowed.Add(Deposit.DepositType.Ore);
                            newBuilding.depositAllowed.Add(Deposit.DepositType.OreDepleted);
                        }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("research")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Research); }
                        if (split[0].ToLowerInvariant() == "resourcesallowed" && split[1].ToLowerInvariant().Contains("uranium")) { newBuilding.depositAllowed.Add(Deposit.DepositType.Uranium); }

                        if (split[0].ToLowerInvariant() == "resourcesignored" && split[1].ToLowerInvariant().Contains("ore"))
                        {
                            newBuilding.depositIgnored.Add(Deposit.DepositType.Ore);
                            newBuilding.depositIgnored.Add(Deposit.DepositType.OreDepleted);
                        }
                        //can this building be built?
                        if (split[0].ToLowerInvariant() == "unbuildable") { newBuilding.unplaceable = true; }
                        else if (split[0].ToLowerInvariant() == "shieldglobal") { newBuilding.shieldGlobal = true; }
                        else if (split[0].ToLowerInvariant() == "solar fueled" || split[0].ToLowerInvariant() == "solar fuelled") { newBuilding.wind = true; }
                        else if (split[0].ToLowerInvariant() == "nuclear fueled" || split[0].ToLowerInvariant() == "nuclear fuelled") { newBuilding.nuclear = true; }
                        else if (split[0].ToLowerInvariant() == "geothermal fueled" || split[0].ToLowerInvariant() == "geothermal fuelled") { newBuilding.geothermal = true; }
                        else if (split[0].ToLowerInvariant() == "fossil fueled" || split[0].ToLowerInvariant() == "fossil fuelled") { newBuilding.fossilfuel = true; }
                        else if (split[0].ToLowerInvariant() == "radiation filter") { newBuilding.radiationfilter = true; }
                        else if (split[0].ToLowerInvariant() == "buildingineachhex") { newBuilding.buildingInEachHex = true; }
                        else if (split[0].ToLowerInvariant() == "bonusfromenvironment")
                        {
                            string[] _split = split[1].Split(',');
                            Planet.EnvironmentType ee = Planet.EnvironmentType.INVALID;
                            foreach (Planet.EnvironmentType d in Enum.GetValues(typeof(Planet.EnvironmentType))) { if (d.ToString().ToLowerInvariant() == _split[0].ToLowerInvariant()) { ee = d; } }

                            int amt = 0;
                            int.TryParse(_split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out amt);
                            newBuilding.bonusFromEnvironment.Add(ee);
                            newBuilding.bonusFromEnvironmentAmt.Add(amt);
                        }
                    }
                }

                // Zero means no "hp" line; for example, sizeInSquares 1 gives (1 + 1) * 25 = 50.
                if (newBuilding.hp == 0)
                {
                    newBuilding.hp = (newBuilding.sizeInSquares + 1) * baseHP;
                }

                // With no usable "viablerace" line, the building is viable for every archetype.
                if (newBuilding.viableRaces.Count == 0)
                {
                    foreach (Race.Archetype rr in Enum.GetValues(typeof(Race.Archetype)))
                    {
                        newBuilding.viableRaces.Add(rr);
                    }
                }

                // Merges required deposits into the allowed list; the Contains check keeps this
                // step from adding duplicates.
                for (int r = 0; r < newBuilding.depositRequired.Count; r++)
                {
                    if (!newBuilding.depositAllowed.Contains(newBuilding.depositRequired[r]))
                    {
                        newBuilding.depositAllowed.Add(newBuilding.depositRequired[r]);
                    }
                }
                // Initial trade rates equal the base rates; Update recalculates them every turn.
                newBuilding.energyPer1BC = newBuilding.moneyPerSpareEnergyBase;
                newBuilding.foodPer1BC = newBuilding.moneyPerSpareFoodBase;
                newBuilding.metalPer1BC = newBuilding.moneyPerSpareMetalBase;

                // Applied after the default, so it also scales an explicit value: a city with
                // hp=40 ends up with 200.
                if (newBuilding.city)
                {
                    newBuilding.hp = newBuilding.hp * 5;
                }

                // Records the full hp after both the default and the city multiplier, and keeps
                // the unformatted text as the description template.
                newBuilding.maxHP = newBuilding.hp;
                newBuilding.basedescription = newBuilding.description ?? "";
                // Replacement only works if the target is already pooled, i.e. it came earlier in
                // this file or in an earlier load. The same instance ends up stored under both
                // names, and LoadContent runs once for each.
                if (newBuilding.replacesBuilding != null && newBuilding.replacesBuilding.Length > 0)
                {
                    if (Building.pool.ContainsKey(newBuilding.replacesBuilding))
                    {
                        newBuilding.LoadContent();
                        Building.pool[newBuilding.replacesBuilding] = newBuilding;
                    }
                }
                // Either branch loads the content and stores the record under its name; a later
                // record with the same name simply overwrites the earlier one.
                if (!pool.ContainsKey(newBuilding.name))
                {
                    newBuilding.LoadContent();
                    pool.Add(newBuilding.name, newBuilding);
                }
                else
                {
                    newBuilding.LoadContent();
                    pool[newBuilding.name] = newBuilding;
                }

                // These snapshots are taken after insertion but still reach the pooled entry,
                // since the pool holds this same object.
                newBuilding.basemetalStorage = newBuilding.metalStorage;
                newBuilding.basepopulationStorage = newBuilding.maxPopulation;

                newBuilding.baseMoneyPerTurn = newBuilding.moneyPerTurn;

                newBuilding.researchPercentageBonusBase = newBuilding.researchPercentageBonus;
            }
        }

        /// <summary>
        /// Recomputes the per-turn figures of a placed building. owner and raceID start from the
        /// planet's owner, and a colony, when given, overrides whichever of them it has set. If
        /// either stays unresolved, the method returns at once and every field keeps its previous
        /// turn's value.
        /// </summary>
        internal void Update(Planet planet, int hex, Colony city, bool isThisAnInfrastructure)
        {
            Race owner = null;
            Race raceID = null;
            if (planet != null && planet.owner >= 0)
            {
                raceID = Level.races[planet.owner];
                owner = Level.races[planet.owner];
            }
            if (city != null)
            {
                if (city.owner >= 0)
                {
                    owner = Level.races[city.owner];
                }
                if (city.raceID >= 0)
                {
                    raceID = Level.races[city.raceID];
                }
            }
            if (raceID == null)
            {
                return;
            }
            if (owner == null)
            {
                return;
            }
            shutdownOverride = false;


            // Starting from the base value each call keeps bonuses from accumulating across turns.
            energyPerTurn = baseEnergyPerTurn;

            int squaresDesert = 0;
            int squaresWind = 0;
            int squareWave = 0;
            int squaresGeothermals = 0;

            bool foundGeoVent = false;
            bool foundWind = false;
            bool foundCurrent = false;
            bool foundSolar = false;

            Infrastructure infrastructure = null;
            Road road = null;

            // Producers that use geothermal, desert or wind bonuses lose their negative base
            // permanently; the loader's default of -1 becomes 0 on the first Update, and the clamp
            // also persists for later calls.
            if (energyPerGeo > 0 || energyPerDesert > 0 || energyPerWind > 0)
            {
                if (baseEnergyPerTurn < 0)
                {
                    baseEnergyPerTurn = 0;
                }
            }

            // Finds this building's infrastructure entry by reference and its road by matching the
            // entry's index, keeping the last match. It then copies owner and race from the linked
            // colony when that index is in range.
            if (isThisAnInfrastructure)
            {
                foreach (Infrastructure inf in planet.infrastructure)
                {
                    if (inf.building == this)
                    {
                        infrastructure = inf;
                        foreach (Road r in planet.roads)
                        {
                            if (r.linkedInfrastructureIndex == planet.infrastructure.IndexOf(inf))
                            {
                                road = r;
                            }
                        }
                    }
                }
                if (infrastructure != null)
                {
                    if (infrastructure.linkedColonyIndex >= 0)
                    {
                        if (planet.colonies.Count > infrastructure.linkedColonyIndex)
                        {
                            infrastructure.owner = planet.colonies[infrastructure.linkedColonyIndex].owner;
                            infrastructure.raceID = planet.colonies[infrastructure.linkedColonyIndex].raceID;
                        }
                    }
                }
            }


            // Counts geothermal infrastructure that is linked to this colony, or all of it when
            // this building is infrastructure. When the owner can use vents, it also counts the
            // vent deposits inside that infrastructure's territory, once per vent.
            int geoVentLimitCounter = 0;
            for (int i = 0; i < planet.infrastructure.Count; i++)
            {
                if (planet.infrastructure[i].building.geothermal && ((city != null && planet.infrastructure[i].linkedColonyIndex >= 0 && planet.colonies[planet.infrastructure[i].linkedColonyIndex] == city) || isThisAnInfrastructure))
                {
                    squaresGeothermals++;
                    if (owner.enableGeothermalVents)
                    {
                        for (int k = 0; k < planet.deposits.Count; k++)
                        {
                            if (planet.deposits[k].type == Deposit.DepositType.GeothermalVent)
                            {
                                if (planet.infrastructure[i].territory.Contains(planet.deposits[k].sq))
                                {
                                    foundGeoVent = true;
                                    geoVentLimitCounter++;
                                }
                            }
                        }
                    }
                }
            }

            // Infrastructure covers a hex area with radius sizeInSquares built by
            // Shared.RecursiveHexList; any other building covers only its own hex.
            List<int> territory = new List<int>();
            if (isThisAnInfrastructure)
            {
                territory = Shared.RecursiveHexList(hex, planet.numGridsx, planet.numGridsy, sizeInSquares, true);
            }
            else
            {
                territory.Add(hex);
            }

            for (int i = 0; i < territory.Count; i++)
            {
                if (planet.map[territory[i]].environment == Planet.EnvironmentType.Desert)
                {
                    squaresDesert++;
                }

                if (planet.map[territory[i]].highWinds)
                {
                    squaresWind++;
                }
                if (planet.map[territory[i]].highWaves)
                {
                    squareWave++;
                }
            }

            //wind on barren makes this fully efficient
            if (wind && planet.environmentType == Planet.EnvironmentType.Barren)
            {
                squaresDesert = 7;
            }
            // A molten planet counts as having a vent for geothermal buildings, even if no vent
            // deposit exists.
            if (geothermal && planet.environmentType == Planet.EnvironmentType.Molten)
            {
                foundGeoVent = true;
            }

            // For colony buildings, vents add to the count of geothermal infrastructure. Two
            // geothermal sites with one vent each give 2 + 2 = 4, and energyPerGeo 5 then adds 20.
            if (!isThisAnInfrastructure && foundGeoVent)
            {
                squaresGeothermals += geoVentLimitCounter;
            }

            if (energyPerGeo > 0 && !isThisAnInfrastructure)
            {
                energyPerTurn += energyPerGeo * squaresGeothermals;
            }



            if (energyPerDesert > 0)
            {
                energyPerTurn += energyPerDesert * squaresDesert;
            }

            // Current and wind bonuses both depend on the owner's solar sensor flag.
            if (energyPerCurrent > 0 && owner.enableSolarSensors)
            {
                energyPerTurn += energyPerCurrent * squareWave;
            }

            if (energyPerWind > 0 && owner.enableSolarSensors)
            {
                energyPerTurn += energyPerWind * squaresWind;
            }




            // These overrides use assignment rather than addition, so they discard the square
            // bonuses computed above. Fossil fuel and geothermal both double the base (20 becomes
            // 40), and geothermal wins when both apply because it is checked last. Nuclear adds
            // 50, but only to a positive base.
            if (fossilfuel && owner.enableEnrichedFossilFuels && isThisAnInfrastructure)
            {
                energyPerTurn = baseEnergyPerTurn * 2;
            }
            if (nuclear && owner.enableEnrichedUranium && isThisAnInfrastructure)
            {
                if (baseEnergyPerTurn > 0)
                {
                    energyPerTurn = baseEnergyPerTurn + 50;
                }
            }
            if (geothermal && foundGeoVent && isThisAnInfrastructure && owner.enableGeothermalVents)
            {
                energyPerTurn = baseEnergyPerTurn * 2;
            }
            //build time is half for this building
            if (!paidFor)
            {
                buildTime = baseBuildTime;
                //half build time
                if (owner.enableHalvedBuildingBuildTime)
                {
                    buildTime = buildTime / 2;
                }
            }

            // Only consuming infrastructure pays the owner's extra energy cost, which makes its
            // negative value more negative.
            if (energyPerTurn < 0 && isThisAnInfrastructure)
            {
                energyPerTurn -= owner.infrastructureAdditionalEnergyCost;
            }




            // Maintenance and the Robotic forge bonuses depend on the planet's original owner, not
            // the current owner. The energy reset here also drops any bonuses computed above: with
            // forge efficiency, a base of -5 gives 20.
            if (this.city)
            {
                maintenanceCostPerTurn = 1;
                if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
                {
                    metalStorage = basemetalStorage;
                    maxPopulation = basepopulationStorage;
                    energyPerTurn = baseEnergyPerTurn;

                    if (Level.races[planet.originalOwner].enableForgeEfficiency)
                    {
                        energyPerTurn += 25;
                    }
                    if (Level.races[planet.originalOwner].enableForgeStorage)
                    {
                        metalStorage += 500;
                        maxPopulation += 500;
                    }
                }
            }

            // Staff and research differences are reset on each call, then set from the road type
            // linked to this infrastructure.
            if (isThisAnInfrastructure)
            {
                maintenanceCostPerTurn = 0.5f + maintenanceCostIncrease;
                if (infrastructure != null)
                {
                    staffRequiredDifference = 0;
                    researchPerTurnDifference = 0;

                    // Roads give energy only to non-producers, i.e. buildings whose energy is at
                    // most zero and that have no geothermal, current or wind bonus. A consumer at
                    // -8 on a railway ends at -3, on a teleporter at 2.
                    if (road != null && road.type == Road.RoadType.Railway)
                    {
                        if (energyPerTurn <= 0 && energyPerGeo <= 0 && energyPerCurrent <= 0 && energyPerWind <= 0)
                        {
                            energyPerTurn += 5;
                        }
                    }
                    if (road != null && road.type == Road.RoadType.UnderGround)
                    {
                        if (energyPerTurn <= 0 && energyPerGeo <= 0 && energyPerCurrent <= 0 && energyPerWind <= 0)
                        {
                            energyPerTurn += 5;
                        }
                        staffRequiredDifference = 50;
                    }
                    if (road != null && road.type == Road.RoadType.Teleporter)
                    {
                        if (energyPerTurn <= 0 && energyPerGeo <= 0 && energyPerCurrent <= 0 && energyPerWind <= 0)
                        {
                            energyPerTurn += 10;
                        }
                        staffRequiredDifference = 100;
                        researchPerTurnDifference = 1;
                    }

                    // A needed biosphere costs 15 more energy, and its -100 difference raises
                    // staff by 100, but only for a building that is already consuming energy.
                    bool needsBiosphere = InfrastructureRequiresBiospheres(planet, hex, raceID, road);

                    if (needsBiosphere)
                    {
                        if (energyPerTurn < 0)
                        {
                            energyPerTurn -= 15;
                            staffRequiredDifference -= 100;
                        }
                    }



                    // Income restarts from the base; each connected gold or crystal deposit adds 1
                    // money, and each methane deposit adds its depletion rate to energy.
                    moneyPerTurn = baseMoneyPerTurn;
                    //gold deposit gives goods
                    for (int i = 0; i < infrastructure.depositsConnected.Count; i++)
                    {
                        if (planet.deposits[infrastructure.depositsConnected[i]].type == Deposit.DepositType.GoldDeposits)
                            moneyPerTurn++;
                        if (planet.deposits[infrastructure.depositsConnected[i]].type == Deposit.DepositType.Crystals)
                            moneyPerTurn++;
                        if (planet.deposits[infrastructure.depositsConnected[i]].type == Deposit.DepositType.GasMethane)
                            energyPerTurn += planet.deposits[infrastructure.depositsConnected[i]].depletionRate;
                    }
                    // Staff equals the owner's maintenance figure minus the road and biosphere
                    // difference. For a figure of 200: a teleporter (100) gives 100, a teleporter
                    // plus biosphere (0) gives 200. The override and an AI singularity then
                    // replace it, and the result is clamped at zero.
                    staff = owner.infrastructurePopulationMaintenance - (staffRequiredDifference);

                    if (staffNumOverride)
                    {
                        staff = staffNumOverrideNum;
                    }

                    if (owner.enableAISingularity)
                    {
                        staff = 0;
                    }

                    staff = Math.Max(0, staff);


                }
            }
            // A consumer shuts down when stock can't cover one turn: foodPerTurn -10 with 7 food
            // stored sets the override.
            if (foodPerTurn < 0)
            {
                if (planet.foodStored < -foodPerTurn)
                {
                    shutdownOverride = true;
                }
            }
            if (metalPerTurn < 0)
            {
                if (planet.metalStored < -metalPerTurn)
                {
                    shutdownOverride = true;
                }
            }

            // Trade rates are rebuilt from the base values each call, so the black-market halving
            // never compounds; a base of 3 gives 1.5, which the description shows as 1.
            metalPer1BC = moneyPerSpareMetalBase;
            foodPer1BC = moneyPerSpareFoodBase;
            energyPer1BC = moneyPerSpareEnergyBase;
            if (Level.races[planet.owner].blackMarket)
            {
                metalPer1BC /= 2;
                foodPer1BC /= 2;
                energyPer1BC /= 2;
            }

            // Ancient owners add 0.25, so a base of 0.1 becomes 0.35 and is shown as 35; a base of
            // zero or less leaves the current value untouched.
            if (researchPercentageBonusBase > 0)
            {
                researchPercentageBonus = researchPercentageBonusBase;
                if (owner.ancient)
                {
                    researchPercentageBonus += 0.25f;
                }
            }

            // Viability is judged by the archetype of the planet's original owner.
            if (!viableRaces.Contains(Level.races[planet.originalOwner].archetype))
            {
                shutdownOverride = true;
            }

            // Called last so that the text shows this turn's recomputed values.
            UpdateDescription(isThisAnInfrastructure);
        }

        /// <summary>
        /// Returns true only when a road exists, hex is between 1 and map.Length - 1, the race's
        /// first colony environment differs from that hex's environment, and the planet isn't one
        /// of the eight listed habitable types. Every other case returns false. The planet, its map
        /// and the race's environment list stay locked while these checks run.
        /// </summary>
        private static bool InfrastructureRequiresBiospheres(Planet planet, int hex, Race race, Road road)
        {
            bool needsBiosphere = false;

            lock (planet)
            {
                lock (planet.map)
                {
                    lock (race.environmentsCanPlaceColonyIn)
                    {
                        if (road == null)
                        {
                            return needsBiosphere;
                        }
                        if (race == null)
                        {
                            return needsBiosphere;
                        }
                        if (planet.map == null)
                        {
                            return needsBiosphere;
                        }

                        if (planet.map.Length <= hex)
                        {
                            return needsBiosphere;
                        }
                        if (hex <= 0)
                        {
                            return needsBiosphere;
                        }

                        if (race.environmentsCanPlaceColonyIn.Count <= 0)
                        {
                            return needsBiosphere;
                        }
                        if (race.environmentsCanPlaceColonyIn[0] == planet.map[hex].environment)
                        {
                            return needsBiosphere;
                        }
                        if (planet.environmentType == Planet.EnvironmentType.Arid || planet.environmentType == Planet.EnvironmentType.Desert || planet.environmentType == Planet.EnvironmentType.Gaia || planet.environmentType == Planet.EnvironmentType.Ice ||
                         planet.environmentType == Planet.EnvironmentType.Ocean || planet.environmentType == Planet.EnvironmentType.Swamp || planet.environmentType == Planet.EnvironmentType.Terran || planet.environmentType == Planet.EnvironmentType.Tundra)
                        {
                            return needsBiosphere;
                        }
                        needsBiosphere = true;
                    }
                }
            }
            return needsBiosphere;
        }

        /// <summary>
        /// Returns the pooled instance itself, not a copy; the Dictionary indexer throws
        /// KeyNotFoundException for an unknown name, and Clone gives an independent value copy.
        /// </summary>
        internal static Building Fetch(string p)
        {
            return pool[p];
        }

        /// <summary>
        /// Builds the key of a base building: a city always gets "InnerBaseSmallCivilian".
        /// Otherwise "Large" is used only when sizeInSquares is exactly 1, so a one-square military
        /// building yields "InnerBaseLargeMilitary". The race argument is not read.
        /// </summary>
        internal static Building InnerBase(Building _b, Race race)
        {
            if (_b.city)
            {
                return Fetch("InnerBaseSmallCivilian");
            }
            string size = "Small";
            if (_b.sizeInSquares == 1)
            {
                size = "Large";
            }
            return Fetch("InnerBase" + size + _b.type.ToString());
        }

        internal static Building OuterBase(Building _b, Race race)
        {
            return null;
        }

        /// <summary>
        /// True when building_2 is exactly one tier above building, both share shieldGlobal, and
        /// for each of eight roles either both buildings have it or neither does. Farms with
        /// foodPerTurn 5 at tier 1 and 8 at tier 2 match; a tier-2 building with foodPerTurn 0
        /// doesn't.
        /// </summary>
        internal static bool IsUpgradeOf(Building building, Building building_2)
        {
            if (building_2.upgradeTier != building.upgradeTier + 1)
            {
                return false;
            }
            if (building.shieldGlobal != building_2.shieldGlobal)
            {
                return false;
            }
            // This first half rejects an upgrade that drops a role the lower tier has; "has" means
            // a positive value, while "lacks" means exactly zero.
            if (building.metalPerOreDeposit > 0)
            {
                if (building_2.metalPerOreDeposit == 0)
                {
                    return false;
                }
            }
            if (building.researchPerTurn > 0)
            {
                if (building_2.researchPerTurn == 0)
                {
                    return false;
                }
            }
            if (building.foodPerTurn > 0)
            {
                if (building_2.foodPerTurn == 0)
                {
                    return false;
                }
            }
            if (building.foodStorage > 0)
            {
                if (building_2.foodStorage == 0)
                {
                    return false;
                }
            }
            if (building.foodPerHex > 0)
            {
                if (building_2.foodPerHex == 0)
                {
                    return false;
                }
            }
            if (building.metalPerTurn > 0)
            {
                if (building_2.metalPerTurn == 0)
                {
                    return false;
                }
            }
            if (building.shieldBlock > 0)
            {
                if (building_2.shieldBlock == 0)
                {
                    return false;
                }
            }
            if (building.maxPopulation > 0)
            {
                if (building_2.maxPopulation == 0)
                {
                    return false;
                }
            }
            //reverse atbtribute
            if (building_2.metalPerOreDeposit > 0)
            {
                if (building.metalPerOreDeposit == 0)
                {
                    return false;
                }
            }
            if (building_2.researchPerTurn > 0)
            {
                if (building.researchPerTurn == 0)
                {
                    return false;
                }
            }
            if (building_2.foodPerTurn > 0)
            {
                if (building.foodPerTurn == 0)
                {
                    return false;
                }
            }
            if (building_2.foodStorage > 0)
            {
                if (building.foodStorage == 0)
                {
                    return false;
                }
            }
            if (building_2.foodPerHex > 0)
            {
                if (building.foodPerHex == 0)
                {
                    return false;
                }
            }
            if (building_2.metalPerTurn > 0)
            {
                if (building.metalPerTurn == 0)
                {
                    return false;
                }
            }
            if (building_2.shieldBlock > 0)
            {
                if (building.shieldBlock == 0)
                {
                    return false;
                }
            }
            if (building_2.maxPopulation > 0)
            {
                if (building.maxPopulation == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Always starts from basedescription, so repeated calls never substitute into text that
        /// has already been filled. Tokens are case-sensitive and spelled as written here (for
        /// example %shipXPBonus%), and values that are negative when consumed are shown with
        /// Math.Abs.
        /// </summary>
        internal void UpdateDescription(bool infrastructure)
        {
            string des = basedescription;
            // The %metalPerOreDeposit% token shows this figure, not the field: 2, or 3 once the
            // game is past turn 0 and the local player's race has carbonide drills.
            int metalOre = 2;

            if (Level.turn > 0 && Level.races.Count > Level.myRace && Level.races[Level.myRace].enableCarbonideDrills)
            {
                metalOre = 3;
            }

            des = des.Replace("%foodPerHex%", "" + foodPerHex);
            des = des.Replace("%foodPerTurn%", "" + Math.Abs(foodPerTurn));
            des = des.Replace("%globalScanRange%", "" + globalScanRange);

            des = des.Replace("%moraleIncrease%", "" + Math.Abs(moraleIncrease));
            des = des.Replace("%hospitalIncrease%", "" + Math.Abs(hospitalIncrease));
            des = des.Replace("%securityIncrease%", "" + Math.Abs(securityIncrease));
            // The NUM variants show 200 per point, so hospitalIncrease 2 is shown as 400.
            des = des.Replace("%hospitalIncreaseNUM%", "" + Math.Abs(hospitalIncrease * 200));
            des = des.Replace("%securityIncreaseNUM%", "" + Math.Abs(securityIncrease * 200));

            des = des.Replace("%buildCostInMetal%", "" + buildCostInMetal);
            des = des.Replace("%buildCostInMoney%", "" + buildCostInMoney);
            des = des.Replace("%deathRateIncrease%", "" + Math.Abs(deathRateIncrease));
            des = des.Replace("%birthRateIncrease%", "" + Math.Abs(birthRateIncrease));
            des = des.Replace("%maxPopulation%", "" + maxPopulation);

            des = des.Replace("%constructionSpeed%", "" + constructionSpeed);
            des = des.Replace("%extraScouts%", "" + extraScouts);

            des = des.Replace("%metalPerTurn%", "" + Math.Abs(metalPerTurn));
            des = des.Replace("%researchPerTurn%", "" + researchPerTurn);
            des = des.Replace("%researchPerK%", "" + researchPerK);
            des = des.Replace("%energyPerDesert%", "" + Math.Abs(energyPerDesert));
            des = des.Replace("%energyPerCurrent%", "" + Math.Abs(energyPerCurrent));
            des = des.Replace("%energyPerWind%", "" + Math.Abs(energyPerWind));
            des = des.Replace("%energyPerGeo%", "" + Math.Abs(energyPerGeo));

            // Shows the value from the most recent Update, so a consumer at -12 reads 12.
            des = des.Replace("%energyPerTurn%", "" + Math.Abs(energyPerTurn));
            des = des.Replace("%baseEnergyPerTurn%", "" + Math.Abs(baseEnergyPerTurn));
            des = des.Replace("%shieldBlock%", "" + shieldBlock);
            des = des.Replace("%shieldEnergyPerDamage%", "" + shieldEnergyPerDamage);
            des = des.Replace("%weaponEnergyPerShot%", "" + weaponEnergyPerShot);

            des = des.Replace("%groundCombatBonus%", "" + groundCombatBonus);
            des = des.Replace("%shipXPBonus%", "" + shipXPbonus);

            des = des.Replace("%growDepositTurns%", "" + growDepositTurns);
            des = des.Replace("%growDepositTurnsCounter%", "" + growDepositTurnsCounter);

            // The float rates are truncated to whole numbers, so 1.5 is shown as 1.
            des = des.Replace("%moneyPerSpareMetal%", "" + (int)metalPer1BC);
            des = des.Replace("%moneyPerSpareFood%", "" + (int)foodPer1BC);
            des = des.Replace("%moneyPerSpareEnergy%", "" + (int)energyPer1BC);
            des = des.Replace("%chanceOfDestroyBomb%", "" + (int)(chanceOfDestroyBomb * 100));

            des = des.Replace("%buildTime%", "" + buildTime);
            des = des.Replace("%baseBuildTime%", "" + baseBuildTime);
            des = des.Replace("%spacePort%", "" + spacePort);
            des = des.Replace("%groundCombatTroops%", "" + groundCombatTroops);
            des = des.Replace("%taxBonusSystemWide%", "" + taxBonusSystemWide);
            des = des.Replace("%populationGrowthPercentage%", "" + populationGrowthPercentage);
            des = des.Replace("%populationGrowthPerTurn%", "" + populationGrowthPerTurn);

            des = des.Replace("%moneyPerThousandPop%", "" + moneyPerThousandPop);
            des = des.Replace("%metalPerThousandPop%", "" + metalPerThousandPop);
            des = des.Replace("%metalStorage%", "" + metalStorage);
            des = des.Replace("%energyStorage%", "" + energyStorage);
            des = des.Replace("%foodStorage%", "" + foodStorage);
            des = des.Replace("%moneyPerTurn%", "" + moneyPerTurn);
            des = des.Replace("%baseMoneyPerTurn%", "" + baseMoneyPerTurn);
            des = des.Replace("%propagandaAmount%", "" + propagandaAmount);
            des = des.Replace("%propagandaRange%", "" + propagandaRange);

            des = des.Replace("%basepopulationStorage%", "" + basepopulationStorage);
            des = des.Replace("%basemetalStorage%", "" + basemetalStorage);

            des = des.Replace("%spyDefense%", "" + spyDefense);
            des = des.Replace("%terraforming%", "" + terraforming);

            des = des.Replace("%upgradeTier%", "" + upgradeTier);
            des = des.Replace("%oreRefineryBonusGlobal%", "" + oreRefineryBonusGlobal);
            des = des.Replace("%researchBonusGlobal%", "" + researchBonusGlobal);
            des = des.Replace("%farmBonusGlobal%", "" + farmBonusGlobal);

            des = des.Replace("%oreRefineryBonus%", "" + oreRefineryBonus);
            // Shown as a whole percentage: 0.35 becomes 35.
            des = des.Replace("%researchPercentageBonus%", "" + (int)(researchPercentageBonus * 100));
            des = des.Replace("%farmBonus%", "" + farmBonus);
            des = des.Replace("%baseHP%", "" + Building.baseHP);
            des = des.Replace("%maxHP%", "" + maxHP);
            // %maxHP% is replaced before %hp%; because matching is case-sensitive, the lower-case
            // token never matches inside it.
            des = des.Replace("%hp%", "" + hp);
            des = des.Replace("%maintenanceCostIncrease%", "" + maintenanceCostIncrease);



            des = des.Replace("%maintenanceCostPerTurn%", "" + maintenanceCostPerTurn);
            des = des.Replace("%taxMultiplier%", "" + taxMultiplier);
            des = des.Replace("%metalPerOreDeposit%", "" + metalOre);
            des = des.Replace("%commandPoints%", "" + commandPoints);
            des = des.Replace("%sizeInSquares%", "" + sizeInSquares);

            // Only description changes; basedescription keeps the template for the next call.
            description = des;
        }
    }
}
