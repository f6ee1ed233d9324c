/*
 * Builds a galaxy of star systems from a seed string and writes it into the fields of one Galaxy
 * object. Initialise must run first: it reads three text tables into static dictionaries and
 * creates the two shared billboard handlers. GenerateGalaxy then places stars in a fixed order: a
 * ring of twelve systems with the races' home systems, a central star, companions around each,
 * rings grown outward, and random filler. After that it lays out the nebulae, sets system specials
 * and wormholes, and generates each star. Every placement goes through AddStar, which reads the
 * separation in minDistBetweenStars and the hexes table; GenerateGalaxy changes both before each
 * phase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Holds a galaxy's settings, its generated star list and nebula data, and the counters and
    /// settings for temporal rifts, legendary leaders and revenant attacks. The star list is marked
    /// NonSerialized, so it is not written out with the instance, while the nebula lists, flags and
    /// counters are.
    /// </summary>
    [Serializable()]
    public class Galaxy
    {
        /// <summary>
        /// Every star system, indexed by position. At the end of GenerateGalaxy each star's
        /// starNumber is set to its index, so home system numbers, wormhole targets and the nebula
        /// index lists in this class all point into this list.
        /// </summary>
        [NonSerialized]
        public List<Star> stars;
        /// <summary>
        /// Static and shared by every Galaxy. Initialise creates it, and GenerateNebulae resets and
        /// rebuilds it, so it only ever holds the gas of the most recently generated galaxy.
        /// </summary>
        [NonSerialized]
        public static GalaxyBillboardHandler nebulas;
        /// <summary>
        /// A second layer drawn at the same nebula centres as the gas, but larger. GenerateNebulae
        /// makes it subtractive before building it.
        /// </summary>
        [NonSerialized]
        public static GalaxyBillboardHandler dust;
        public bool generated;
        public bool flat;
        /// <summary>
        /// The seeded generator behind the layout. GenerateGalaxy recreates it from the seed, so
        /// every position drawn here follows one sequence. Adding, removing or reordering any draw
        /// changes every position drawn after it.
        /// </summary>
        private Random rand;
        /// <summary>
        /// Hashed with GetHashCode to seed rand and the separate nebula generators.
        /// </summary>
        private string seed;
        /// <summary>
        /// nebulaNames through nebcolints are parallel lists filled by GenerateNebulae, one entry
        /// per nebula. Index r in each list matches the nebulaNumber that the generation code
        /// stores on stars.
        /// </summary>
        public List<string> nebulaNames;
        public List<Vector3> nebulaNamePositions;
        public List<TemporalRift> rifts;
        public List<List<Vector3>> nebStarLocs;
        /// <summary>
        /// Seven points in the X/Z plane: the origin and the six neighbouring hexagon centres
        /// around it. GenerateGalaxy fills them and AddStar reads them, so AddStar cannot run
        /// before GenerateGalaxy has set this array.
        /// </summary>
        private Vector2[] hexes;
        public List<int> nebulaSizes;
        public List<List<Vector3>> nebposs;
        public List<int> nebvariability;
        public List<Vector3> nebwhite;
        public List<Vector3> nebcolours;
        public List<int> nebtypes;
        public List<int> nebcolints;
        /// <summary>
        /// The star placed next to the origin after the ring systems. GenerateOrion is run on it
        /// when homeworlds are generated.
        /// </summary>
        public Star orion;
        public bool wormholesEnabled;
        /// <summary>
        /// The target star count for the galaxy size, or 18 in the tutorial. It caps the outward
        /// ring growth, sets how many filler stars are added, and is the attempt budget when
        /// looking for a star to hold a deposit.
        /// </summary>
        private int numberOfStars;
        /// <summary>
        /// Five base colours indexed by colour number 0 to 4. GenerateNebulaName uses the same
        /// numbers to pick its name list: 0 blue, 1 green, 2 red, 3 orange, 4 purple.
        /// </summary>
        public Vector3[] nebulaColours;
        /// <summary>
        /// Set twice with different tables. GenerateGalaxy uses it to decide how many nebula
        /// regions to pick, and GenerateNebulae overwrites it with the number of groups that
        /// actually get drawn.
        /// </summary>
        private int numberOfNebulae;
        /// <summary>
        /// Base size of a nebula. After GenerateNebulae it is also the radius within which
        /// GenerateGalaxy tints stars with that nebula's colour.
        /// </summary>
        private int nebulaSize;
        private float nebulaDust;
        private float nebulaBrightness;
        public bool revenantsDestroyed;
        public bool revenantsDestroyedByTemporalShips;
        /// <summary>
        /// Maps each galaxy age to ten percentages in a fixed order, red giant through black hole.
        /// The position of the rolled entry becomes the star type number.
        /// </summary>
        public static Dictionary<GalaxyAge, List<int>> StarProbabilities;
        /// <summary>
        /// Maps a planet number to ten environment percentages, molten through ice, in that order.
        /// </summary>
        public static Dictionary<int, List<int>> PlanetProbabilities;
        /// <summary>
        /// This and the following tables down to StarPlanetChance are keyed by star type 0 to 9.
        /// Each end line in the modifiers file adds exactly one entry to every one of them.
        /// </summary>
        public static Dictionary<int, int> StarMineralModifiers;
        public static Dictionary<int, int> StarEnvironmentModifiers;
        public static Dictionary<int, int> StarPlanetSizeModifiers;
        public static Dictionary<int, float> StarPlanetAncientRuinsModifiers;
        public static Dictionary<int, float> StarPlanetCrashedShipsModifiers;
        public static Dictionary<int, int> StarPlanetUraniumModifiers;
        public static Dictionary<int, bool> StarPlanetPlanet1Destruction;
        public static Dictionary<int, bool> StarPlanetPlanet2Destruction;
        public static Dictionary<int, bool> StarPlanetPlanet3Destruction;
        public static Dictionary<int, bool> StarPlanetPlanet4Destruction;
        public static Dictionary<int, bool> StarPlanetPlanet5Destruction;
        public static Dictionary<int, bool> StarPlanetPlanet6Destruction;
        public static Dictionary<int, int> StarMaxPlanets;
        public static Dictionary<int, int> StarMinPlanets;
        public static Dictionary<int, int> StarPlanetChance;
        public GalaxyAge gage;
        public GalaxySize gsize;
        public GalaxyType gtype;
        public int gasColour;
        public bool revenantsReleased;
        public bool revenantsDecloaked;
        public bool revenantPlanetColonised;
        public bool revenantsReleaseNextTurn;
        public int revenantPlanetColonisedBy;
        public List<List<int>> ambassadorScores;
        public bool temporalRifts;
        public int temporalRiftFrequency;
        public int temporalRiftVariance;
        public int temporalRiftCounter;
        public int temporalRiftOpenTime;
        public int temporalRiftOpenTimeVariance;
        public int temporalRiftCloseTime;
        public int temporalRiftCloseTimeVariance;
        public bool legendaryLeaders;
        public int legendaryLeaderFrequency;
        public int legendaryLeaderVariance;
        public int legendaryLeaderCounter;
        public bool revenantAttacks;
        public int revenantAttackFrequency;
        public int revenantAttackVariance;
        public int revenantAttackCounter;
        public int revenantAttackFlatStartScore;
        public int revenantAttackEscalation;
        public float revenantAttackEscalationMult;
        public int revenantAttackEscalationTotal;
        public float revenantAttackStrength;
        public RevenantAttackType revenantAttackTypeRecorded;
        /// <summary>
        /// Star indices that seed nebulae. nebulatedGroup, below, is parallel to it and holds each
        /// entry's group number. Companion and ring stars inherit their anchor's group by appending
        /// to both lists together.
        /// </summary>
        public List<int> nebulated;
        public List<int> nebulatedGroup;
        /// <summary>
        /// The current separation scale read by AddStar. GenerateGalaxy rewrites it before every
        /// placement phase, and it is 0 while the ring systems are being set up.
        /// </summary>
        private int minDistBetweenStars = 40;

        private Galaxy()
        {
        }

        /// creates a galaxy with the given settings, ready for generation
        public Galaxy(string seedin, GalaxyAge age, GalaxySize size, GalaxyType type, bool flatten, bool wormholes, int gasColour, RevenantAttackType revenantAttackType)
        {
            // Only settings are stored here; no stars exist until GenerateGalaxy runs.
            wormholesEnabled = wormholes;
            seed = seedin;
            gage = age;
            gsize = size;
            gtype = type;
            flat = flatten;
            rifts = new List<TemporalRift>();
            this.gasColour = gasColour;
            // Starts at -1 rather than 0, because 0 is a valid index into Level.races.
            revenantPlanetColonisedBy = -1;

            // Default rift timing. These values stand unless SetTemporalRiftParameters later
            // replaces them.
            temporalRifts = true;
            temporalRiftFrequency = 40;
            temporalRiftVariance = 10;
            temporalRiftCounter = 100;
            temporalRiftOpenTime = 14;
            temporalRiftOpenTimeVariance = 2;
            temporalRiftCloseTime = 6;
            temporalRiftCloseTimeVariance = 2;

            // Default leader timing. SetLegendaryLeaderParameters uses the frequency and variance
            // to reset each race's offer counter.
            legendaryLeaders = true;
            legendaryLeaderFrequency = 80;
            legendaryLeaderVariance = 20;
            legendaryLeaderCounter = 0;

            // Defaults that the preset calls below partly replace. For Average the result is
            // frequency 80, counter 125, variance 10, strength 1, flat start score 0 and
            // escalation 0. The multiplier stays at its default of 0, because 0 is not above 1.
            revenantAttacks = true;
            revenantAttackFrequency = 100;
            revenantAttackVariance = 20;
            revenantAttackCounter = 100;
            revenantAttackTypeRecorded = revenantAttackType;

            // Every numeric argument for Off is negative, so frequency 100, counter 100 and
            // variance 20 from the lines above remain. Strength stays at its field default of 0;
            // only the enable flag is switched off.
            if (revenantAttackType == RevenantAttackType.Off)
            {
                SetRevenantAttackParameters(false, -1, -1, -1, -1f, 0, 0, 0f);
            }
            if (revenantAttackType == RevenantAttackType.Small)
            {
                SetRevenantAttackParameters(true, 80, 100, 10, 0.5f, 0, 0, 0f);
            }
            if (revenantAttackType == RevenantAttackType.Average)
            {
                SetRevenantAttackParameters(true, 80, 125, 10, 1f, 0, 0, 0f);
            }
            if (revenantAttackType == RevenantAttackType.Large)
            {
                SetRevenantAttackParameters(true, 100, 150, 10, 2f, 0, 0, 0f);
            }
            if (revenantAttackType == RevenantAttackType.Insane)
            {
                // Insane has the shortest period of the presets: frequency 40 and a first counter
                // of 50, at the Large strength of 2.
                SetRevenantAttackParameters(true, 40, 50, 10, 2f, 0, 0, 0f);
            }
        }

        /// sets the revenant attack parameters, negative values leave the current setting
        public void SetRevenantAttackParameters(bool mapRevenantAttacks, int mapRevenantAttackFrequency, int mapRevenantAttackCounter, int mapRevenantAttackVariance, float mapRevenantAttackStrength, int mapRevenantAttackFlatStartScore, int mapRevenantAttackEscalation, float mapRevenantAttackEscalationMult)
        {
            // The enable flag is always overwritten. Each numeric value is replaced only when its
            // argument passes its own test, and 0 counts as valid for the integer values.
            revenantAttacks = mapRevenantAttacks;
            if (mapRevenantAttackFrequency >= 0)
            {
                revenantAttackFrequency = mapRevenantAttackFrequency;
            }
            if (mapRevenantAttackCounter >= 0)
            {
                revenantAttackCounter = mapRevenantAttackCounter;
            }
            if (mapRevenantAttackVariance >= 0)
            {
                revenantAttackVariance = mapRevenantAttackVariance;
            }
            if (mapRevenantAttackStrength >= 0f)
            {
                revenantAttackStrength = mapRevenantAttackStrength;
            }
            if (mapRevenantAttackFlatStartScore >= 0)
            {
                revenantAttackFlatStartScore = mapRevenantAttackFlatStartScore;
            }
            if (mapRevenantAttackEscalation >= 0)
            {
                revenantAttackEscalation = mapRevenantAttackEscalation;
            }
            // This test is stricter than the others: a value of 1 or less, such as 0.5, leaves the
            // previous multiplier in place.
            if (mapRevenantAttackEscalationMult > 1f)
            {
                revenantAttackEscalationMult = mapRevenantAttackEscalationMult;
            }
        }

        /// sets the temporal rift parameters, negative values leave the current setting
        public void SetTemporalRiftParameters(bool mapTemporalRifts, int mapTemporalRiftFrequency, int mapTemporalRiftCounter, int mapTemporalRiftVariance, int mapTemporalRiftOpenTime, int mapTemporalRiftOpenTimeVariance, int mapTemporalRiftCloseTime, int mapTemporalRiftCloseTimeVariance)
        {
            // Follows the same pattern as the revenant setter: the flag is always set, and any
            // argument of 0 or more replaces its value.
            temporalRifts = mapTemporalRifts;
            if (mapTemporalRiftFrequency >= 0)
            {
                temporalRiftFrequency = mapTemporalRiftFrequency;
            }
            if (mapTemporalRiftCounter >= 0)
            {
                temporalRiftCounter = mapTemporalRiftCounter;
            }
            if (mapTemporalRiftVariance >= 0)
            {
                temporalRiftVariance = mapTemporalRiftVariance;
            }
            if (mapTemporalRiftOpenTime >= 0)
            {
                temporalRiftOpenTime = mapTemporalRiftOpenTime;
            }
            if (mapTemporalRiftOpenTimeVariance >= 0)
            {
                temporalRiftOpenTimeVariance = mapTemporalRiftOpenTimeVariance;
            }
            if (mapTemporalRiftCloseTime >= 0)
            {
                temporalRiftCloseTime = mapTemporalRiftCloseTime;
            }
            if (mapTemporalRiftCloseTimeVariance >= 0)
            {
                temporalRiftCloseTimeVariance = mapTemporalRiftCloseTimeVariance;
            }
        }

        /// sets the legendary leader parameters and resets each race's leader offer counter
        public void SetLegendaryLeaderParameters(bool mapLegendaryLeaders, int mapLegendaryLeaderFrequency = -1, int mapLegendaryLeaderCounter = -1, int mapLegendaryLeaderVariance = -1)
        {
            legendaryLeaders = mapLegendaryLeaders;
            if (mapLegendaryLeaderFrequency >= 0)
            {
                legendaryLeaderFrequency = mapLegendaryLeaderFrequency;
            }
            if (mapLegendaryLeaderCounter >= 0)
            {
                legendaryLeaderCounter = mapLegendaryLeaderCounter;
            }
            if (mapLegendaryLeaderVariance >= 0)
            {
                legendaryLeaderVariance = mapLegendaryLeaderVariance;
            }

            // Each race's counter is recomputed from the current frequency and variance. For
            // example, with frequency 80, variance 20 and a roll of 10, the counter starts at 90;
            // a race with leaders enabled drops to 90 - 22 = 68; a charismatic race then drops to
            // 68 - 22 = 46; and the final quarter gives 11.
            for (int r = 0; r < Level.races.Count; r++)
            {
                // Random.Next excludes its upper bound, so the offset ranges from -variance to
                // variance - 1. A variance of 0 gives an offset of 0.
                Level.races[r].leaderOfferCounter = legendaryLeaderFrequency + Shared.random.Next(-legendaryLeaderVariance, legendaryLeaderVariance);
                if (Level.races[r].enableLeaders)
                {
                    // Integer division, so counters below 4 are not reduced here.
                    Level.races[r].leaderOfferCounter -= Level.races[r].leaderOfferCounter / 4;
                }
                if (Level.races[r].charismatic)
                {
                    Level.races[r].leaderOfferCounter -= Level.races[r].leaderOfferCounter / 3;
                }
                // Applied last, after both trait reductions, so every race's counter is about a
                // quarter of its adjusted value.
                Level.races[r].leaderOfferCounter /= 4;
            }
        }

        /// creates the nebula graphics handlers and loads the probability tables
        public static void Initialise(Texture2D tex, Texture2D tex2, int seed)
        {
            // An int's GetHashCode is its own value, so both handlers get generators seeded with
            // seed + 30505 and start from the same sequence.
            nebulas = new GalaxyBillboardHandler(ref tex, 1.0f, new Random(seed.GetHashCode() + 30505), 200000);
            dust = new GalaxyBillboardHandler(ref tex2, 0.3f, new Random(seed.GetHashCode() + 30505), 200000);
            // The tables must be loaded before GenerateGalaxy, because GenerateNewStarAge reads
            // StarProbabilities for every star it rolls.
            LoadStarProbabilities();
            LoadPlanetProbabilities();
            LoadStarModifiers();
        }

        /// loads the star type probabilities for each galaxy age
        private static void LoadStarProbabilities()
        {
            StarProbabilities = new Dictionary<GalaxyAge, List<int>>();
            // The path is relative to the working directory, and File.ReadAllText throws if the
            // file is missing.
            string path = "Content/starprobabilities.txt";
            string text = File.ReadAllText(path);
            // Normalises the text before parsing. Spaces around '=' are removed so keys and values
            // split cleanly, '%' signs are dropped, every CR and LF becomes the '†' separator, and
            // tabs are removed.
            text = text.Replace(" = ", "=");
            text = text.Replace("= ", "=");
            text = text.Replace(" =", "=");
            text = text.Replace("%", "");
            text = text.Replace("\r", "†");
            text = text.Replace("\n", "†");
            text = text.Replace("\t", "");
            // Each pass replaces pairs of separators. Two passes turn a CRLF line end into one
            // separator, but longer runs of blank lines can still leave empty pieces. The Length
            // check in the loop skips those.
            text = text.Replace("††", "†");
            text = text.Replace("††", "†");

            // These values carry over from block to block and are never reset. A count left out of
            // a later block keeps the value from the block before.
            int redGiant = 0;
            int red = 0;
            int orange = 0;
            int orangeRed = 0;
            int yellow = 0;
            int white = 0;
            int blue = 0;
            int brightBlue = 0;
            int neutron = 0;
            int blackHole = 0;
            // Applies when a block has no galaxyage line before its end line.
            GalaxyAge age = GalaxyAge.Ancient;

            string[] lines = text.Split(new char[] { '†' });
            for (int l = 0; l < lines.Length; l++)
            {
                // Blank lines and lines starting with // or # are skipped.
                if (lines[l].Length == 0 || lines[l].StartsWith("//") || lines[l].StartsWith("#"))
                {
                    continue;
                }

                // parts[1] holds the value; any text after a second '=' is ignored.
                string[] parts = lines[l].Split(new char[] { '=' });
                string key = parts[0].ToLowerInvariant();

                // An end line commits the values gathered so far under the current age.
                // Dictionary.Add throws an ArgumentException if two blocks name the same age.
                if (key == "end")
                {
                    // This order fixes the star type numbers 0 to 9, which must match the startype
                    // mapping in LoadStarModifiers: red giant 0, red 1, orange 2 and so on up to
                    // black hole 9.
                    List<int> probabilities = new List<int>();
                    probabilities.Add(redGiant);
                    probabilities.Add(red);
                    probabilities.Add(orange);
                    probabilities.Add(orangeRed);
                    probabilities.Add(yellow);
                    probabilities.Add(white);
                    probabilities.Add(blue);
                    probabilities.Add(brightBlue);
                    probabilities.Add(neutron);
                    probabilities.Add(blackHole);
                    StarProbabilities.Add(age, probabilities);
                }

                if (key == "galaxyage")
                {
                    // A value that matches none of the five names leaves the previous age in
                    // place.
                    string value = parts[1].ToLowerInvariant();
                    if (value == "ancient")
                    {
                        age = GalaxyAge.Ancient;
                    }
                    if (value == "old")
                    {
                        age = GalaxyAge.Old;
                    }
                    if (value == "average")
                    {
                        age = GalaxyAge.Average;
                    }
                    if (value == "young")
                    {
                        age = GalaxyAge.Young;
                    }
                    if (value == "primordial")
                    {
                        age = GalaxyAge.Primordial;
                    }
                }

                if (key == "redgiantstar")
                {
                    // int.TryParse sets its output to 0 when the text does not parse, so a bad
                    // value becomes a 0 percent chance rather than an error.
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out redGiant);
                }
                else if (key == "redstar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out red);
                }
                else if (key == "orangestar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out orange);
                }
                else if (key == "orangeredstar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out orangeRed);
                }
                else if (key == "yellowstar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out yellow);
                }
                else if (key == "whitestar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out white);
                }
                else if (key == "bluestar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out blue);
                }
                else if (key == "brightbluestar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out brightBlue);
                }
                else if (key == "neutronstar")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out neutron);
                }
                else if (key == "blackhole")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out blackHole);
                }
            }
        }

        /// loads the per star type modifiers for planets and deposits
        private static void LoadStarModifiers()
        {
            StarMineralModifiers = new Dictionary<int, int>();
            StarEnvironmentModifiers = new Dictionary<int, int>();
            StarPlanetSizeModifiers = new Dictionary<int, int>();
            StarPlanetAncientRuinsModifiers = new Dictionary<int, float>();
            StarPlanetCrashedShipsModifiers = new Dictionary<int, float>();
            StarPlanetUraniumModifiers = new Dictionary<int, int>();
            StarPlanetPlanet1Destruction = new Dictionary<int, bool>();
            StarPlanetPlanet2Destruction = new Dictionary<int, bool>();
            StarPlanetPlanet3Destruction = new Dictionary<int, bool>();
            StarPlanetPlanet4Destruction = new Dictionary<int, bool>();
            StarPlanetPlanet5Destruction = new Dictionary<int, bool>();
            StarPlanetPlanet6Destruction = new Dictionary<int, bool>();
            StarMaxPlanets = new Dictionary<int, int>();
            StarPlanetChance = new Dictionary<int, int>();
            StarMinPlanets = new Dictionary<int, int>();

            // The file has the same layout and is normalised the same way as the star probability
            // file: blocks of key=value lines, each closed by an end line.
            string path = "Content/starmodifiers.txt";
            string text = File.ReadAllText(path);
            text = text.Replace(" = ", "=");
            text = text.Replace("= ", "=");
            text = text.Replace(" =", "=");
            text = text.Replace("%", "");
            text = text.Replace("\r", "†");
            text = text.Replace("\n", "†");
            text = text.Replace("\t", "");
            text = text.Replace("††", "†");
            text = text.Replace("††", "†");

            // Like the probability loader, these values carry over into later blocks. Only the
            // destroy flags are reset at each end line.
            int mineralModifier = 0;
            int sizeModifier = 0;
            int environmentModifier = 0;
            float crashedShipModifier = 0f;
            float ancientRuinsModifier = 0f;
            int uraniumModifier = 0;
            // Defaults to type 0 when a block has no startype line.
            int starType = 0;
            // The destroy flags are cleared at each end, so a flag applies only to the block that
            // sets it.
            bool destroyPlanet1 = false;
            bool destroyPlanet2 = false;
            bool destroyPlanet3 = false;
            bool destroyPlanet4 = false;
            bool destroyPlanet5 = false;
            bool destroyPlanet6 = false;
            int maxPlanets = 0;
            int minPlanets = 0;
            int planetChance = 0;

            string[] lines = text.Split(new char[] { '†' });
            for (int l = 0; l < lines.Length; l++)
            {
                if (lines[l].Length == 0 || lines[l].StartsWith("//") || lines[l].StartsWith("#"))
                {
                    continue;
                }

                string[] parts = lines[l].Split(new char[] { '=' });
                string key = parts[0].ToLowerInvariant();

                // Adds one entry per table for the current star type. Repeating a type, including
                // a block that never changes the type, makes Dictionary.Add throw.
                if (key == "end")
                {
                    StarMineralModifiers.Add(starType, mineralModifier);
                    StarEnvironmentModifiers.Add(starType, environmentModifier);
                    StarPlanetSizeModifiers.Add(starType, sizeModifier);
                    StarPlanetAncientRuinsModifiers.Add(starType, ancientRuinsModifier);
                    StarPlanetCrashedShipsModifiers.Add(starType, crashedShipModifier);
                    StarPlanetUraniumModifiers.Add(starType, uraniumModifier);
                    StarPlanetPlanet1Destruction.Add(starType, destroyPlanet1);
                    StarPlanetPlanet2Destruction.Add(starType, destroyPlanet2);
                    StarPlanetPlanet3Destruction.Add(starType, destroyPlanet3);
                    StarPlanetPlanet4Destruction.Add(starType, destroyPlanet4);
                    StarPlanetPlanet5Destruction.Add(starType, destroyPlanet5);
                    StarPlanetPlanet6Destruction.Add(starType, destroyPlanet6);
                    StarMaxPlanets.Add(starType, maxPlanets);
                    StarMinPlanets.Add(starType, minPlanets);
                    StarPlanetChance.Add(starType, planetChance);
                    destroyPlanet1 = false;
                    destroyPlanet2 = false;
                    destroyPlanet3 = false;
                    destroyPlanet4 = false;
                    destroyPlanet5 = false;
                    destroyPlanet6 = false;
                }

                // Maps each name to the type number used in StarProbabilities. An unknown name
                // leaves the previous type in place.
                if (key == "startype")
                {
                    string value = parts[1].ToLowerInvariant();
                    if (value == "redgiant")
                    {
                        starType = 0;
                    }
                    else if (value == "red")
                    {
                        starType = 1;
                    }
                    else if (value == "orange")
                    {
                        starType = 2;
                    }
                    else if (value == "orangered")
                    {
                        starType = 3;
                    }
                    else if (value == "yellow")
                    {
                        starType = 4;
                    }
                    else if (value == "white")
                    {
                        starType = 5;
                    }
                    else if (value == "blue")
                    {
                        starType = 6;
                    }
                    else if (value == "brightblue")
                    {
                        starType = 7;
                    }
                    else if (value == "neutron")
                    {
                        starType = 8;
                    }
                    else if (value == "blackhole")
                    {
                        starType = 9;
                    }
                }
                else if (key == "environmentmodifier")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out environmentModifier);
                }
                else if (key == "sizemodifier")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out sizeModifier);
                }
                else if (key == "mineralmodifier")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out mineralModifier);
                }
                else if (key == "crashedshipmodifier")
                {
                    float.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out crashedShipModifier);
                }
                else if (key == "ancientruinsmodifier")
                {
                    float.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out ancientRuinsModifier);
                }
                else if (key == "uraniummodifier")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out uraniumModifier);
                }
                else
                {
                    // The destroy keys take no value. The key keeps its inner spaces because only
                    // spaces next to '=' were removed, and it is matched after lowercasing.
                    if (key == "destroy planet 1")
                    {
                        destroyPlanet1 = true;
                    }
                    if (key == "destroy planet 2")
                    {
                        destroyPlanet2 = true;
                    }
                    if (key == "destroy planet 3")
                    {
                        destroyPlanet3 = true;
                    }
                    if (key == "destroy planet 4")
                    {
                        destroyPlanet4 = true;
                    }
                    if (key == "destroy planet 5")
                    {
                        destroyPlanet5 = true;
                    }
                    if (key == "destroy planet 6")
                    {
                        destroyPlanet6 = true;
                    }

                    // Sits inside the final else branch, so these keys are only checked when no
                    // earlier key matched.
                    if (key == "maxplanets")
                    {
                        int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out maxPlanets);
                    }
                    else if (key == "minplanets")
                    {
                        int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out minPlanets);
                    }
                    else if (key == "planetchance")
                    {
                        int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out planetChance);
                    }
                }
            }
        }

        /// loads the planet environment probabilities for each planet position
        private static void LoadPlanetProbabilities()
        {
            // Parses the same block format as the other two loaders, with planetnumber lines
            // selecting the key for each block.
            PlanetProbabilities = new Dictionary<int, List<int>>();
            string path = "Content/planetprobabilities.txt";
            string text = File.ReadAllText(path);
            text = text.Replace(" = ", "=");
            text = text.Replace("= ", "=");
            text = text.Replace(" =", "=");
            text = text.Replace("%", "");
            text = text.Replace("\r", "†");
            text = text.Replace("\n", "†");
            text = text.Replace("\t", "");
            text = text.Replace("††", "†");
            text = text.Replace("††", "†");

            // The ten counts carry over between blocks like the star percentages, and each end
            // line stores them in the order molten, barren, toxic, desert, arid, terran, swamp,
            // ocean, tundra, ice.
            int molten = 0;
            int barren = 0;
            int toxic = 0;
            int desert = 0;
            int arid = 0;
            int terran = 0;
            int swamp = 0;
            int ocean = 0;
            int tundra = 0;
            int ice = 0;
            // Defaults to planet 0 for a block that has no planetnumber line.
            int planetNumber = 0;

            string[] lines = text.Split(new char[] { '†' });
            for (int l = 0; l < lines.Length; l++)
            {
                if (lines[l].Length == 0 || lines[l].StartsWith("//") || lines[l].StartsWith("#"))
                {
                    continue;
                }

                string[] parts = lines[l].Split(new char[] { '=' });
                string key = parts[0].ToLowerInvariant();

                // A repeated planet number makes Dictionary.Add throw.
                if (key == "end")
                {
                    List<int> probabilities = new List<int>();
                    probabilities.Add(molten);
                    probabilities.Add(barren);
                    probabilities.Add(toxic);
                    probabilities.Add(desert);
                    probabilities.Add(arid);
                    probabilities.Add(terran);
                    probabilities.Add(swamp);
                    probabilities.Add(ocean);
                    probabilities.Add(tundra);
                    probabilities.Add(ice);
                    PlanetProbabilities.Add(planetNumber, probabilities);
                }

                // Like the other values, an unparsable planet number becomes 0.
                if (key == "planetnumber")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out planetNumber);
                }
                else if (key == "molten")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out molten);
                }
                else if (key == "barren")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out barren);
                }
                else if (key == "toxic")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out toxic);
                }
                else if (key == "desert")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out desert);
                }
                else if (key == "arid")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out arid);
                }
                else if (key == "terran")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out terran);
                }
                else if (key == "swamp")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out swamp);
                }
                else if (key == "ocean")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out ocean);
                }
                else if (key == "tundra")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tundra);
                }
                else if (key == "ice")
                {
                    int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out ice);
                }
            }
        }

        /// generates the whole galaxy: home systems, nearby stars, filler stars, nebulae and specials
        public void GenerateGalaxy(bool starsonly, bool generateHomeworlds, Level.EmpireAge empireAge, bool mapIs2D, bool tutorialActivated, bool fakeGen)
        {
            // The phase text and progress counter live in Shared state outside this class.
            Shared.generationPhase = "Generating Galaxy: Initialising";
            Shared.generationProgress = 0;
            rifts = new List<TemporalRift>();
            // This instance is registered as the level's galaxy before any star is created.
            Level.galaxy = this;

            // With fakeGen, the cache files are not loaded, homeworlds are not generated and the
            // final Generate pass is skipped, so only positions and nebula layout are produced.
            if (!fakeGen)
            {
                PlanetCacheSystem.LoadCacheFiles();
            }

            // The tutorial forces a Tiny galaxy without wormholes. Later it also fixes the star
            // count at 18 and gives each system a single companion.
            if (tutorialActivated)
            {
                gsize = GalaxySize.Tiny;
                wormholesEnabled = false;
            }

            // Besides the star count, each size writes its jump distance into GameOptions. The
            // hexes, rings, height limits, exclusion radii and wormhole spacing below all scale
            // with that value.
            if (gsize == GalaxySize.Tiny)
            {
                numberOfStars = GameOptions.galaxyGenNumStarsTiny;
                GameOptions.PRIVATEmaxStarSystemJumpDistance = GameOptions.galaxyGenJumpDistanceTiny;
            }
            if (gsize == GalaxySize.Small)
            {
                numberOfStars = GameOptions.galaxyGenNumStarsSmall;
                GameOptions.PRIVATEmaxStarSystemJumpDistance = GameOptions.galaxyGenJumpDistanceSmall;
            }
            if (gsize == GalaxySize.Medium)
            {
                numberOfStars = GameOptions.galaxyGenNumStarsMedium;
                GameOptions.PRIVATEmaxStarSystemJumpDistance = GameOptions.galaxyGenJumpDistanceMedium;
            }
            if (gsize == GalaxySize.Large)
            {
                numberOfStars = GameOptions.galaxyGenNumStarsLarge;
                GameOptions.PRIVATEmaxStarSystemJumpDistance = GameOptions.galaxyGenJumpDistanceLarge;
            }
            if (gsize == GalaxySize.Huge)
            {
                numberOfStars = GameOptions.galaxyGenNumStarsHuge;
                GameOptions.PRIVATEmaxStarSystemJumpDistance = GameOptions.galaxyGenJumpDistanceHuge;
            }
            if (gsize == GalaxySize.Colossal)
            {
                numberOfStars = GameOptions.galaxyGenNumStarsColossal;
                GameOptions.PRIVATEmaxStarSystemJumpDistance = GameOptions.galaxyGenJumpDistanceColossal;
            }

            if (tutorialActivated)
            {
                numberOfStars = 18;
            }

            // The 2D map differs only in spacing, 0.85, which shrinks every separation set below.
            float minDistFactor = 0.7f;
            float maxDistFactor = 1.25f;
            float spacing = 1.0f;
            if (mapIs2D)
            {
                minDistFactor = 0.7f;
                maxDistFactor = 1.25f;
                spacing = 0.85f;
            }

            // Zero during setup; the ring systems are placed directly without going through
            // AddStar.
            minDistBetweenStars = 0;
            stars = new List<Star>();
            // Reseeding here makes the layout repeatable for the same seed and settings.
            rand = new Random(seed.GetHashCode());

            // Example: with a jump distance of 100, hexHeight is 164 and hexWidth is 143.5. A star
            // at X 0, Z 90 is 74 from the hex at Z 164 but 90 from the origin, so AddStar rejects
            // it. The boundary on that axis lies at Z 82.
            float hexHeight = GameOptions.PRIVATEmaxStarSystemJumpDistance * 1.64f;
            float hexWidth = hexHeight * 0.875f;
            hexes = new Vector2[7];
            hexes[0] = new Vector2(0, 0);
            hexes[1] = new Vector2(hexes[0].X, hexes[0].Y - hexHeight);
            hexes[2] = new Vector2(hexes[0].X, hexes[0].Y + hexHeight);
            hexes[3] = new Vector2(hexes[0].X + hexWidth, hexes[0].Y + hexHeight / 2f);
            hexes[4] = new Vector2(hexes[0].X + hexWidth, hexes[0].Y - hexHeight / 2f);
            hexes[5] = new Vector2(hexes[0].X - hexWidth, hexes[0].Y + hexHeight / 2f);
            hexes[6] = new Vector2(hexes[0].X - hexWidth, hexes[0].Y - hexHeight / 2f);

            // Nine points along the Y axis come first. The ring positions appended next therefore
            // start at index 9, which is why the loop below reads r + 9.
            List<Vector3> startPositions = new List<Vector3>();
            startPositions.Add(Vector3.Zero);
            startPositions.Add(new Vector3(0, 50, 0));
            startPositions.Add(new Vector3(0, 100, 0));
            startPositions.Add(new Vector3(0, 150, 0));
            startPositions.Add(new Vector3(0, 200, 0));
            startPositions.Add(new Vector3(0, -50, 0));
            startPositions.Add(new Vector3(0, -100, 0));
            startPositions.Add(new Vector3(0, -150, 0));
            startPositions.Add(new Vector3(0, -200, 0));

            Shared.generationPhase = "Generating Galaxy: Placing home systems";

            // With a jump distance of 100, the inner ring has radius 40 and the outer ring 60.
            // Tiny and Small galaxies use 60 and 90.
            Vector3 innerRing = new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.4f, 0, 0);
            if (gsize == GalaxySize.Tiny || gsize == GalaxySize.Small)
            {
                innerRing = new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.6f, 0, 0);
            }
            Vector3 outerRing = innerRing * 1.5f;
            float jitter = GameOptions.PRIVATEmaxStarSystemJumpDistance / 3f;

            // Twelve positions 30 degrees apart around the Y axis, alternating between the inner
            // ring (even r) and the outer ring (odd r).
            for (int r = 0; r < 12; r++)
            {
                Matrix rotation = Matrix.CreateRotationY(MathHelper.ToRadians(30f * r));
                Vector3 ringPosition = Vector3.Transform(innerRing, rotation);
                if (r % 2 == 1)
                {
                    ringPosition = Vector3.Transform(outerRing, rotation);
                }
                // The random direction is normalised and scaled to jitter * 0.3, which is a tenth
                // of the jump distance. With a distance of 100, each ring position moves exactly
                // 10 units in X/Z.
                float offsetX = (float)(rand.NextDouble() - 0.5);
                float offsetZ = (float)(rand.NextDouble() - 0.5);
                Vector3 offset = new Vector3(offsetX, 0, offsetZ);
                offset.Normalize();
                offset *= jitter * 0.3f;
                startPositions.Add(ringPosition + offset);
            }

            // Even slots always get a size 150 star of type 2. Odd slots get a rolled star only in
            // Medium and larger galaxies, so Tiny and Small end up with six ring stars at indices
            // 0 to 5.
            for (int r = 0; r < 12; r++)
            {
                Vector3 position = startPositions[r + 9];
                if (r % 2 == 0)
                {
                    stars.Add(new Star(2, position.X, position.Y, position.Z, 150f, r));
                }
                else if (gsize != GalaxySize.Tiny && gsize != GalaxySize.Small)
                {
                    stars.Add(new Star(GenerateNewStarAge(), position.X, position.Y, position.Z, GenerateNewStarSize(), r));
                }
            }

            List<int> homeSystems = new List<int>();
            nebulated = new List<int>();
            nebulatedGroup = new List<int>();

            // Races flagged nohomeworld get no slot and are not counted here.
            int homeworldCount = 0;
            for (int r = 0; r < Level.races.Count; r++)
            {
                if (!Level.races[r].nohomeworld)
                {
                    homeworldCount++;
                }
            }

            // Row n - 1 spreads n home systems over the inner-ring slots. With four races, for
            // example, the slots are 0, 2, 6 and 8.
            int[][] homeSlotLayouts = new int[][]
            {
                new int[] { 0 },
                new int[] { 0, 6 },
                new int[] { 0, 4, 8 },
                new int[] { 0, 2, 6, 8 },
                new int[] { 0, 2, 4, 6, 8 },
                new int[] { 0, 2, 4, 6, 8, 10 }
            };

            int homeworldIndex = 0;
            for (int r = 0; r < Level.races.Count; r++)
            {
                if (!Level.races[r].nohomeworld)
                {
                    int slot = -44;
                    if (homeworldCount >= 1 && homeworldCount <= homeSlotLayouts.Length)
                    {
                        slot = homeSlotLayouts[homeworldCount - 1][homeworldIndex];
                    }
                    homeworldIndex++;

                    // Halving maps even slots onto the six stars of Tiny and Small galaxies: slot
                    // 4 becomes index 2. In larger galaxies a coin flip can move the home system
                    // to the next outer-ring star, so the layout {0, 4, 8} may become 1, 4, 9.
                    if (gsize == GalaxySize.Tiny || gsize == GalaxySize.Small)
                    {
                        slot /= 2;
                    }
                    else if (rand.NextDouble() > 0.5)
                    {
                        slot++;
                    }

                    // The ring star is replaced in place by a size 150 star of the race's home
                    // type at the same position. The slot index becomes the race's homeSystem.
                    Star homeStar = new Star(Level.races[r].homeSystemStarType, stars[slot].StarPosition.X, stars[slot].StarPosition.Y, stars[slot].StarPosition.Z, 150f, slot);
                    stars[slot] = homeStar;
                    Level.races[r].homeSystem = slot;
                    // Homeworld planets are only generated when requested and not faked; the race
                    // is then marked as having visited its own system.
                    if (generateHomeworlds && !fakeGen)
                    {
                        homeStar.GenerateHomeWorld(r, empireAge, tutorialActivated);
                        Shared.generationProgress++;
                        homeStar.visited[Level.races[r].number] = true;
                    }
                    homeSystems.Add(slot);
                }
            }

            // How many ring regions receive a nebula: 1 for Tiny up to 5 for Huge and Colossal.
            numberOfNebulae = 1;
            if (gsize == GalaxySize.Small)
            {
                numberOfNebulae = 2;
            }
            if (gsize == GalaxySize.Medium)
            {
                numberOfNebulae = 3;
            }
            if (gsize == GalaxySize.Large)
            {
                numberOfNebulae = 4;
            }
            if (gsize == GalaxySize.Huge)
            {
                numberOfNebulae = 5;
            }
            if (gsize == GalaxySize.Colossal)
            {
                numberOfNebulae = 5;
            }

            // Picks distinct regions from 0 to 11 and uses them as star indices. For the first 100
            // re-rolls a region next to a chosen one on the higher side is refused; until 200
            // re-rolls, one on the lower side is refused too. The counter restarts for each
            // nebula, and neighbours do not wrap from 11 back to 0.
            int nebulaAttempts = 0;
            for (int n = 0; n < numberOfNebulae; n++)
            {
                int region = rand.Next(0, 12);
                while (nebulated.Contains(region) || (nebulaAttempts < 100 && nebulated.Contains(region + 1)) || (nebulaAttempts < 200 && nebulated.Contains(region - 1)))
                {
                    region = rand.Next(0, 12);
                    nebulaAttempts++;
                }
                nebulated.Add(region);
                nebulatedGroup.Add(n);
                nebulaAttempts = 0;
            }

            // The central star lands within a quarter of a unit per 10 units of jump distance from
            // the origin; with a distance of 100 that is ±2.5 on X and Z. In the tutorial it is
            // placed at the midpoint of the first two home systems, truncated to whole units.
            float orionX = (float)((rand.NextDouble() - 0.5) * GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.05f);
            float orionZ = (float)((rand.NextDouble() - 0.5) * GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.05f);
            if (tutorialActivated)
            {
                orionX = (int)((stars[homeSystems[0]].StarPosition.X + stars[homeSystems[1]].StarPosition.X) * 0.5f);
                orionZ = (int)((stars[homeSystems[0]].StarPosition.Z + stars[homeSystems[1]].StarPosition.Z) * 0.5f);
            }
            // Appended after the ring stars, so its index is the ring star count.
            orion = new Star(GenerateNewStarAge(), orionX, 0, orionZ, 150f, stars.Count);
            stars.Add(orion);
            if (generateHomeworlds)
            {
                orion.GenerateOrion();
            }

            Shared.generationPhase = "Generating Galaxy: Nearby Stars";
            // The count is fixed here so that companions added in the loop do not get companions
            // of their own. The loop covers the ring stars and the central star.
            int initialStarCount = stars.Count;
            List<int> companions = new List<int>();
            for (int systemIndex = 0; systemIndex < initialStarCount; systemIndex++)
            {
                // At 10 * spacing, AddStar refuses a companion within 8 units of any star in 3D;
                // on the 2D map the figures are 8 and 6.
                minDistBetweenStars = (int)(10f * spacing);
                Vector3 centre = stars[systemIndex].StarPosition;

                List<Vector3> candidates = new List<Vector3>();
                // 120 candidate points at whole-number distances from 10 to 19 around the system.
                // The triple search below only reads the first 100 of them.
                for (int c = 0; c < 120; c++)
                {
                    candidates.Add(GenerateLocationNearStar(centre, rand.Next(10, 20), 1, mapIs2D));
                }

                Vector3 first = Vector3.Zero;
                Vector3 second = Vector3.Zero;
                Vector3 third = Vector3.Zero;
                // The smallest side allowed for the triangle of companions: 27 units, or 15 on the
                // 2D map.
                float minSeparation = 27f;
                if (mapIs2D)
                {
                    minSeparation = 15f;
                }

                bool found = false;
                // Tests triples of candidates until the first match. In the worst case the search
                // runs a million inner iterations.
                for (int c1 = 0; c1 < 100 && !found; c1++)
                {
                    for (int c2 = 0; c2 < 100 && !found; c2++)
                    {
                        for (int c3 = 0; c3 < 100 && !found; c3++)
                        {
                            // The three indices are tested against each other and against the
                            // system index, and only triples that pass are considered.
                            if (systemIndex != c3 && systemIndex != c2 && c2 != c3)
                            {
                                Vector3 p1 = candidates[c1];
                                Vector3 p2 = candidates[c2];
                                Vector3 p3 = candidates[c3];

                                // Flips a coordinate's sign when two candidates lie on the same
                                // side of the centre, pushing the triangle's points apart. Because
                                // the sign flip is about zero, it mirrors across the centre only
                                // when that coordinate of the centre is 0.
                                if ((p1.Y > centre.Y && p2.Y > centre.Y) || (p1.Y < centre.Y && p2.Y < centre.Y))
                                {
                                    p2 = new Vector3(p2.X, -p2.Y, p2.Z);
                                }
                                if ((p1.X > centre.X && p3.X > centre.X) || (p1.X < centre.X && p3.X < centre.X))
                                {
                                    p3 = new Vector3(-p3.X, p3.Y, p3.Z);
                                }
                                if ((p1.Z > centre.Z && p3.Z > centre.Z) || (p1.Z < centre.Z && p3.Z < centre.Z))
                                {
                                    p3 = new Vector3(p3.X, p3.Y, -p3.Z);
                                }

                                float dist12 = Vector3.Distance(p1, p2);
                                float dist13 = Vector3.Distance(p1, p3);
                                float dist23 = Vector3.Distance(p2, p3);

                                // Accepts a nearly equilateral triangle, with every pair of sides
                                // within 2 units of each other and each side longer than
                                // minSeparation. When nothing matches, all three points stay at
                                // Vector3.Zero.
                                if (Math.Abs(dist12 - dist13) < 2f && Math.Abs(dist12 - dist23) < 2f && Math.Abs(dist23 - dist13) < 2f)
                                {
                                    if (dist12 > minSeparation && dist13 > minSeparation && dist23 > minSeparation)
                                    {
                                        first = p1;
                                        second = p2;
                                        third = p3;
                                        found = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The companions are set at increasing radii: 9 to 14, 12 to 18 and 16 to 24
                // units.
                float firstDist = 9f + (float)rand.NextDouble() * 5f;
                float secondDist = 12f + (float)rand.NextDouble() * 6f;
                float thirdDist = 16f + (float)rand.NextDouble() * 8f;

                // Each point is moved onto the line from the triangle point through the centre, on
                // the far side of the centre, at its new radius. The three stay spread roughly a
                // third of a turn apart.
                Vector3 firstDir = centre - first;
                Vector3 secondDir = centre - second;
                Vector3 thirdDir = centre - third;
                firstDir.Normalize();
                secondDir.Normalize();
                thirdDir.Normalize();
                first = centre + firstDir * firstDist;
                second = centre + secondDir * secondDist;
                third = centre + thirdDir * thirdDist;

                // Companions get type 2, or the home race's star type around a home system. The
                // second and third companions add 1 and 3 to that type.
                int companionAge = 2;
                int homeRace = -1;
                for (int r = 0; r < Level.races.Count; r++)
                {
                    if (Level.races[r].homeSystem == systemIndex)
                    {
                        companionAge = Level.races[r].homeSystemStarType;
                        homeRace = r;
                    }
                }

                // AddStar returns 1 when it keeps the star, and the new star is then the last in
                // the list. MakeCompatibleWith gets true for the first companion, false for the
                // second, and is not called for the third.
                int addedFirst = AddStar(0, first.X, first.Y, first.Z, companionAge, GenerateNewStarSize());
                if (addedFirst == 1)
                {
                    stars[stars.Count - 1].minPlanets = 1;
                    if (generateHomeworlds)
                    {
                        stars[stars.Count - 1].MakeCompatibleWith(homeRace, true);
                    }
                    companions.Add(stars.Count - 1);
                    // A companion of a nebula seed joins the same group, so the nebula covers the
                    // whole cluster.
                    if (nebulated.Contains(systemIndex))
                    {
                        nebulated.Add(stars.Count - 1);
                        nebulatedGroup.Add(nebulatedGroup[nebulated.IndexOf(systemIndex)]);
                    }
                }

                if (!tutorialActivated)
                {
                    int addedSecond = AddStar(0, second.X, second.Y, second.Z, companionAge + 1, GenerateNewStarSize());
                    if (addedSecond == 1)
                    {
                        stars[stars.Count - 1].minPlanets = 1;
                        if (generateHomeworlds)
                        {
                            stars[stars.Count - 1].MakeCompatibleWith(homeRace, false);
                        }
                        companions.Add(stars.Count - 1);
                        if (nebulated.Contains(systemIndex))
                        {
                            nebulated.Add(stars.Count - 1);
                            nebulatedGroup.Add(nebulatedGroup[nebulated.IndexOf(systemIndex)]);
                        }
                    }

                    // A third companion is tried in Small, Large, Huge and Colossal galaxies only.
                    if (gsize != GalaxySize.Tiny && gsize != GalaxySize.Medium)
                    {
                        int addedThird = AddStar(0, third.X, third.Y, third.Z, companionAge + 3, GenerateNewStarSize());
                        if (addedThird == 1)
                        {
                            stars[stars.Count - 1].minPlanets = 1;
                            companions.Add(stars.Count - 1);
                            if (nebulated.Contains(systemIndex))
                            {
                                nebulated.Add(stars.Count - 1);
                                nebulatedGroup.Add(nebulatedGroup[nebulated.IndexOf(systemIndex)]);
                            }
                        }
                    }
                }
            }

            // Tiny galaxies pack every later phase a quarter closer.
            if (gsize == GalaxySize.Tiny)
            {
                spacing *= 0.75f;
            }

            // The outward rings run in four waves. Each wave tries one star per star placed in the
            // wave before, at growing distances, and stops once numberOfStars is reached.
            if (!tutorialActivated)
            {
                minDistFactor = 0.75f;
                maxDistFactor = 1.5f;

                // With a spacing of 1, the first wave uses radii 15 to 29 and AddStar refuses any
                // star within 16 units, or 8 in the plane.
                minDistBetweenStars = (int)(20f * spacing);
                List<int> firstRing = new List<int>();
                for (int c = 0; c < companions.Count && stars.Count < numberOfStars; c++)
                {
                    bool placed = GenerateStarNearLocation(stars[companions[c]].StarPosition, GenerateNewStarAge(), (int)(minDistBetweenStars * minDistFactor), (int)(minDistBetweenStars * maxDistFactor), mapIs2D);
                    if (placed)
                    {
                        firstRing.Add(stars.Count - 1);
                    }
                    // In Primordial galaxies the star added for a nebula companion joins that
                    // companion's nebula group, which widens the nebulae. The second wave does the
                    // same except in Tiny.
                    if (gage == GalaxyAge.Primordial)
                    {
                        if (nebulated.Contains(companions[c]))
                        {
                            nebulated.Add(stars.Count - 1);
                            nebulatedGroup.Add(nebulatedGroup[nebulated.IndexOf(companions[c])]);
                        }
                    }
                }

                // With a spacing of 1: radii 21 to 41 here, then 28 to 56 in the third wave.
                minDistBetweenStars = (int)(28f * spacing);
                List<int> secondRing = new List<int>();
                for (int c = 0; c < firstRing.Count && stars.Count < numberOfStars; c++)
                {
                    bool placed = GenerateStarNearLocation(stars[firstRing[c]].StarPosition, GenerateNewStarAge(), (int)(minDistBetweenStars * minDistFactor), (int)(minDistBetweenStars * maxDistFactor), mapIs2D);
                    if (placed)
                    {
                        secondRing.Add(stars.Count - 1);
                    }
                    if (gage == GalaxyAge.Primordial && gsize != GalaxySize.Tiny)
                    {
                        if (nebulated.Contains(firstRing[c]))
                        {
                            nebulated.Add(stars.Count - 1);
                            nebulatedGroup.Add(nebulatedGroup[nebulated.IndexOf(firstRing[c])]);
                        }
                    }
                }

                minDistBetweenStars = (int)(38f * spacing);
                List<int> thirdRing = new List<int>();
                for (int c = 0; c < secondRing.Count && stars.Count < numberOfStars; c++)
                {
                    bool placed = GenerateStarNearLocation(stars[secondRing[c]].StarPosition, GenerateNewStarAge(), (int)(minDistBetweenStars * minDistFactor), (int)(minDistBetweenStars * maxDistFactor), mapIs2D);
                    if (placed)
                    {
                        thirdRing.Add(stars.Count - 1);
                    }
                }

                // The last wave widens its upper bound by half again. With a spacing of 1 the
                // radii run from 36 to 107.
                minDistBetweenStars = (int)(48f * spacing);
                for (int c = 0; c < thirdRing.Count && stars.Count < numberOfStars; c++)
                {
                    GenerateStarNearLocation(stars[thirdRing[c]].StarPosition, GenerateNewStarAge(), (int)(minDistBetweenStars * minDistFactor), (int)(minDistBetweenStars * maxDistFactor * 1.5f), mapIs2D);
                }
            }

            // A snapshot of current positions. Filler stars are placed around these only, never
            // around other filler stars.
            List<Vector3> existingPositions = new List<Vector3>();
            for (int s = 0; s < stars.Count; s++)
            {
                existingPositions.Add(stars[s].StarPosition);
            }

            // Tops the galaxy up to numberOfStars around random existing stars.
            int remainingStars = numberOfStars - stars.Count;
            if (remainingStars > 0)
            {
                int failures = 0;
                minDistBetweenStars = (int)(25f * spacing);
                for (int n = 0; n < remainingStars; n++)
                {
                    bool placed = GenerateStarNearLocation(existingPositions, rand, GenerateNewStarAge(), (int)(minDistBetweenStars * minDistFactor), (int)(minDistBetweenStars * maxDistFactor), mapIs2D);
                    // A failed call already covers 51 rejected tries, and the loop counter is
                    // stepped back so the star is tried again. After more than 50 failed calls,
                    // minDistBetweenStars rises by 5 * spacing, which pushes both the search
                    // radius and AddStar's separation up.
                    if (!placed)
                    {
                        n--;
                        failures++;
                    }
                    if (failures > 50)
                    {
                        failures = 0;
                        minDistBetweenStars += (int)(5f * spacing);
                    }
                }
            }

            Shared.generationPhase = "Generating Galaxy: Creating Nebulae";
            // Left at 40 * spacing after this point; nothing later in this method calls AddStar.
            minDistBetweenStars = (int)(40f * spacing);
            if (!starsonly)
            {
                GenerateNebulae(seed, nebulated, nebulatedGroup);
                // Tints every star lying within nebulaSize of any of a nebula's centres. With a
                // size of 25, a star 20 units from a centre takes that nebula's colour and number.
                // Where nebulae overlap, the later one wins.
                for (int r = 0; r < nebposs.Count; r++)
                {
                    for (int n = 0; n < nebposs[r].Count; n++)
                    {
                        for (int s = 0; s < stars.Count; s++)
                        {
                            float dist = Vector3.Distance(nebposs[r][n], stars[s].StarPosition);
                            if (dist < nebulaSize)
                            {
                                stars[s].nebulaColour = nebcolints[r];
                                stars[s].nebulaNumber = r;
                            }
                        }
                    }
                }
            }

            // Specials and wormholes are only placed when homeworlds are generated and the
            // tutorial is off.
            if (generateHomeworlds && !tutorialActivated)
            {
                GenerateSystemSpecials();
            }

            // Temporal rift stars are appended, then every star is renumbered to its index, and
            // each star not yet generated is generated, unless fakeGen is set.
            stars.AddRange(TemporalRift.stars);
            for (int s = 0; s < stars.Count; s++)
            {
                stars[s].starNumber = s;
                if (!stars[s].generated && !fakeGen)
                {
                    stars[s].Generate(-1, false);
                }
            }

            Shared.generationProgress += 5;
            generated = true;
        }

        /// places nebula deposits, wormholes and other system specials
        private void GenerateSystemSpecials()
        {
            // Groups stars by nebulaNumber. Empty groups are dropped, so a group's index can
            // differ from its nebula number.
            List<List<Star>> nebulaGroups = new List<List<Star>>();
            for (int n = 0; n < nebcolints.Count; n++)
            {
                List<Star> nebulaStars = new List<Star>();
                for (int s = 0; s < stars.Count; s++)
                {
                    if (stars[s].nebulaNumber == n)
                    {
                        nebulaStars.Add(stars[s]);
                    }
                }
                if (nebulaStars.Count > 0)
                {
                    nebulaGroups.Add(nebulaStars);
                }
            }

            for (int s = 0; s < stars.Count; s++)
            {
                if (stars[s].nebulaColour == 0)
                {
                    rand.Next(3, 6);
                }
            }

            // Seven deposit types to place, plus 4 to 7 space debris entries. Huge and Colossal
            // add a second gold, crashed ship and ruins entry and 2 to 5 more debris.
            List<Deposit.DepositType> deposits = new List<Deposit.DepositType>();
            deposits.Add(Deposit.DepositType.CoffeeBeans);
            deposits.Add(Deposit.DepositType.Helium3);
            deposits.Add(Deposit.DepositType.Osmium);
            deposits.Add(Deposit.DepositType.Neodymium);
            deposits.Add(Deposit.DepositType.GoldDeposits);
            deposits.Add(Deposit.DepositType.CrashedShip);
            deposits.Add(Deposit.DepositType.AncientRuins);
            // These counts, like the star and planet size picks below, come from Shared.random
            // rather than the seeded rand.
            int debrisCount = Shared.random.Next(4, 8);
            if (gsize == GalaxySize.Huge || gsize == GalaxySize.Colossal)
            {
                deposits.Add(Deposit.DepositType.GoldDeposits);
                deposits.Add(Deposit.DepositType.CrashedShip);
                deposits.Add(Deposit.DepositType.AncientRuins);
                debrisCount += Shared.random.Next(2, 6);
            }
            for (int d = 0; d < debrisCount; d++)
            {
                deposits.Add(Deposit.DepositType.ExcavatedShip);
            }

            // Holds only the types placed by the nebula step. The loop further down skips those
            // types, while repeated list entries are each placed.
            List<Deposit.DepositType> placedDeposits = new List<Deposit.DepositType>();
            // exclusions and exclusionDist are parallel lists of a centre and a radius. A star
            // closer than that radius to a centre cannot take a deposit. Home systems add a radius
            // of 10.
            List<Vector3> exclusions = new List<Vector3>();
            List<float> exclusionDist = new List<float>();
            for (int r = 0; r < Level.races.Count; r++)
            {
                if (!Level.races[r].nohomeworld && Level.races[r].homeSystem >= 0)
                {
                    exclusions.Add(stars[Level.races[r].homeSystem].StarPosition);
                    exclusionDist.Add(10f);
                }
            }

            // A mission that cancels wormholes turns them off for this galaxy.
            if (wormholesEnabled)
            {
                if (Level.singleplayerMission != null && Level.singleplayerMission.realMission && Level.singleplayerMission.cancelSpecials != null && Level.singleplayerMission.cancelSpecials.Contains(Star.Special.SpecialType.Wormhole))
                {
                    wormholesEnabled = false;
                }
            }
            // Wormholes are placed before the specials and add exclusions of their own around both
            // ends.
            if (wormholesEnabled)
            {
                GenerateWormholes(exclusions, exclusionDist);
            }

            // Home systems and wormhole ends are taken out of the nebula groups so that nebula
            // specials cannot land on them.
            for (int r = 0; r < Level.races.Count; r++)
            {
                if (!Level.races[r].nohomeworld && Level.races[r].homeSystem >= 0)
                {
                    for (int g = 0; g < nebulaGroups.Count; g++)
                    {
                        nebulaGroups[g].Remove(stars[Level.races[r].homeSystem]);
                    }
                }
            }
            for (int s = 0; s < stars.Count; s++)
            {
                if (stars[s].wormhole >= 0)
                {
                    for (int g = 0; g < nebulaGroups.Count; g++)
                    {
                        nebulaGroups[g].Remove(stars[s]);
                    }
                }
            }

            List<Star.Special.SpecialType> cancelled = new List<Star.Special.SpecialType>();
            if (Level.singleplayerMission != null && Level.singleplayerMission.realMission && Level.singleplayerMission.cancelSpecials != null && Level.singleplayerMission.cancelSpecials.Count > 0)
            {
                cancelled = Level.singleplayerMission.cancelSpecials;
            }

            // One random star from each group gets its nebula's special on planet slot 3, 4 or 5.
            // Its exclusion of 0.35 times the jump distance is added even when a mission cancels
            // the special.
            for (int g = 0; g < nebulaGroups.Count; g++)
            {
                if (nebulaGroups[g].Count > 0)
                {
                    Star star = nebulaGroups[g][Shared.random.Next(0, nebulaGroups[g].Count)];
                    int planetIndex = rand.Next(3, 6);
                    if (!star.generated)
                    {
                        star.Generate(-1, false);
                    }
                    exclusions.Add(star.StarPosition);
                    exclusionDist.Add(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.35f);

                    // Colour decides the special: green gives coffee on a Terran planet, blue
                    // helium-3 on Toxic, orange neodymium on Barren, purple osmium on Molten and
                    // red ancient ruins on Desert. The new planet's size is 25 to 124, and
                    // RenumberPlanets runs after each replacement.
                    if (star.nebulaColour == 1)
                    {
                        if (!cancelled.Contains(Star.Special.SpecialType.CoffeeDeposits))
                        {
                            star.planets[planetIndex] = new Planet(star.planets[planetIndex].seed, -1, Planet.EnvironmentType.Terran, Shared.random.Next(25, 125), planetIndex, star);
                            placedDeposits.Add(Deposit.DepositType.CoffeeBeans);
                            star.special = new Star.Special(Star.Special.SpecialType.CoffeeDeposits, planetIndex, -1, -1);
                            star.RenumberPlanets();
                        }
                    }
                    else if (star.nebulaColour == 0)
                    {
                        if (!cancelled.Contains(Star.Special.SpecialType.Helium3Deposits))
                        {
                            star.planets[planetIndex] = new Planet(star.planets[planetIndex].seed, -1, Planet.EnvironmentType.Toxic, Shared.random.Next(25, 125), planetIndex, star);
                            placedDeposits.Add(Deposit.DepositType.Helium3);
                            star.special = new Star.Special(Star.Special.SpecialType.Helium3Deposits, planetIndex, -1, -1);
                            star.RenumberPlanets();
                        }
                    }
                    else if (star.nebulaColour == 3)
                    {
                        if (!cancelled.Contains(Star.Special.SpecialType.NeodymiumDeposits))
                        {
                            star.planets[planetIndex] = new Planet(star.planets[planetIndex].seed, -1, Planet.EnvironmentType.Barren, Shared.random.Next(25, 125), planetIndex, star);
                            placedDeposits.Add(Deposit.DepositType.Neodymium);
                            star.special = new Star.Special(Star.Special.SpecialType.NeodymiumDeposits, planetIndex, -1, -1);
                            star.RenumberPlanets();
                        }
                    }
                    else if (star.nebulaColour == 4)
                    {
                        if (!cancelled.Contains(Star.Special.SpecialType.OsmiumDeposits))
                        {
                            star.planets[planetIndex] = new Planet(star.planets[planetIndex].seed, -1, Planet.EnvironmentType.Molten, Shared.random.Next(25, 125), planetIndex, star);
                            placedDeposits.Add(Deposit.DepositType.Osmium);
                            star.special = new Star.Special(Star.Special.SpecialType.OsmiumDeposits, planetIndex, -1, -1);
                            star.RenumberPlanets();
                        }
                    }
                    else if (star.nebulaColour == 2)
                    {
                        if (!cancelled.Contains(Star.Special.SpecialType.AncientRuins))
                        {
                            star.planets[planetIndex] = new Planet(star.planets[planetIndex].seed, -1, Planet.EnvironmentType.Desert, Shared.random.Next(25, 125), planetIndex, star);
                            placedDeposits.Add(Deposit.DepositType.AncientRuins);
                            star.special = new Star.Special(Star.Special.SpecialType.AncientRuins, planetIndex, -1, -1);
                            star.RenumberPlanets();
                        }
                    }
                }
            }

            for (int t = 0; t < deposits.Count; t++)
            {
                if (placedDeposits.Contains(deposits[t]))
                {
                    continue;
                }

                // Draws random stars until one has no homeworld planet, no special and no
                // exclusion zone covering it. The attempt budget is numberOfStars draws.
                Star candidate = stars[Shared.random.Next(0, stars.Count)];
                int attemptsLeft = numberOfStars;
                bool suitable = true;
                while (attemptsLeft > 0)
                {
                    suitable = true;
                    if (candidate.planets != null)
                    {
                        for (int p = 0; p < candidate.planets.Count; p++)
                        {
                            if (candidate.planets[p].exists && candidate.planets[p].Homeworld)
                            {
                                suitable = false;
                            }
                        }
                    }
                    if (suitable)
                    {
                        bool excluded = false;
                        if (candidate.special != null)
                        {
                            excluded = true;
                        }
                        for (int x = 0; x < exclusions.Count; x++)
                        {
                            float dist = Vector3.Distance(exclusions[x], candidate.StarPosition);
                            if (dist < exclusionDist[x])
                            {
                                excluded = true;
                            }
                        }
                        if (!excluded)
                        {
                            attemptsLeft = 0;
                        }
                        else
                        {
                            suitable = false;
                        }
                    }
                    if (!suitable)
                    {
                        candidate = stars[Shared.random.Next(0, stars.Count)];
                        attemptsLeft--;
                    }
                }

                // When the budget runs out, the deposit is dropped.
                if (!suitable)
                {
                    continue;
                }

                // Helium-3, neodymium and osmium force their planet type, and every type not named
                // below defaults to Terran. Gold, crystals, ruins and crashed ships keep the type
                // of the planet being replaced.
                Planet.EnvironmentType environment = Planet.EnvironmentType.Terran;
                bool forceEnvironment = true;
                if (deposits[t] == Deposit.DepositType.Helium3)
                {
                    environment = Planet.EnvironmentType.Toxic;
                }
                if (deposits[t] == Deposit.DepositType.Neodymium)
                {
                    environment = Planet.EnvironmentType.Barren;
                }
                if (deposits[t] == Deposit.DepositType.Osmium)
                {
                    environment = Planet.EnvironmentType.Molten;
                }
                if (deposits[t] == Deposit.DepositType.GoldDeposits)
                {
                    forceEnvironment = false;
                }
                if (deposits[t] == Deposit.DepositType.Crystals)
                {
                    forceEnvironment = false;
                }
                if (deposits[t] == Deposit.DepositType.AncientRuins)
                {
                    forceEnvironment = false;
                }
                if (deposits[t] == Deposit.DepositType.CrashedShip)
                {
                    forceEnvironment = false;
                }

                if (!candidate.generated)
                {
                    candidate.Generate(-1, false);
                }
                // Always a middle slot, 3 to 5, drawn from the seeded rand.
                int planetIndex = rand.Next(3, 6);
                if (!forceEnvironment)
                {
                    environment = candidate.planets[planetIndex].environmentType;
                }
                // A kept type that is the enum's default or INVALID is replaced by a random type
                // from 1 to 10.
                if (environment == default(Planet.EnvironmentType) || environment == Planet.EnvironmentType.INVALID)
                {
                    environment = (Planet.EnvironmentType)rand.Next(1, 11);
                }
                // The planet is replaced even for debris, or when the special itself is cancelled.
                candidate.planets[planetIndex] = new Planet(candidate.planets[planetIndex].seed, -1, environment, Shared.random.Next(25, 125), planetIndex, candidate);

                // Debris is not tied to a planet and adds no exclusion, so several debris fields
                // can sit close together.
                if (deposits[t] == Deposit.DepositType.ExcavatedShip && !cancelled.Contains(Star.Special.SpecialType.SpaceDebris))
                {
                    candidate.special = new Star.Special(Star.Special.SpecialType.SpaceDebris, -1, 1000, 2000);
                }
                else
                {
                    if (deposits[t] == Deposit.DepositType.AncientRuins && !cancelled.Contains(Star.Special.SpecialType.AncientRuins))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.AncientRuins, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.CoffeeBeans && !cancelled.Contains(Star.Special.SpecialType.CoffeeDeposits))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.CoffeeDeposits, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.CrashedShip && !cancelled.Contains(Star.Special.SpecialType.CrashedShips))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.CrashedShips, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.Crystals && !cancelled.Contains(Star.Special.SpecialType.CrystalDeposits))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.CrystalDeposits, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.GoldDeposits && !cancelled.Contains(Star.Special.SpecialType.GoldDeposits))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.GoldDeposits, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.Helium3 && !cancelled.Contains(Star.Special.SpecialType.Helium3Deposits))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.Helium3Deposits, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.Neodymium && !cancelled.Contains(Star.Special.SpecialType.NeodymiumDeposits))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.NeodymiumDeposits, planetIndex, -1, -1);
                    }
                    if (deposits[t] == Deposit.DepositType.Osmium && !cancelled.Contains(Star.Special.SpecialType.OsmiumDeposits))
                    {
                        candidate.special = new Star.Special(Star.Special.SpecialType.OsmiumDeposits, planetIndex, -1, -1);
                    }

                    // Later deposits must keep a quarter of the jump distance away from this one
                    // in flat galaxies, and 0.35 of it otherwise.
                    exclusions.Add(candidate.StarPosition);
                    if (flat)
                    {
                        exclusionDist.Add(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.25f);
                    }
                    else
                    {
                        exclusionDist.Add(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.35f);
                    }
                }
                candidate.RenumberPlanets();
            }
        }

        /// adds a wormhole between two systems
        public void AddWormhole(int startSystem, int endSystem)
        {
            // Both ends are generated before the special is set. Each end stores the other's
            // index, so the link works in both directions.
            stars[startSystem].Generate(-1, false);
            stars[startSystem].special = new Star.Special(Star.Special.SpecialType.Wormhole, -1, 0, 0);
            stars[startSystem].wormhole = endSystem;

            stars[endSystem].Generate(-1, false);
            stars[endSystem].special = new Star.Special(Star.Special.SpecialType.Wormhole, -1, 0, 0);
            stars[endSystem].wormhole = startSystem;
        }

        /// generates a list of wormholes
        public void GenerateWormholes(List<Vector3> exclusions, List<float> exclusionDist)
        {
            // Collects candidate endpoints near home systems; the same star can appear more than
            // once when two homes' ranges overlap.
            List<int> potentialSystems = new List<int>();

            for (int r = 0; r < Level.races.Count-1; r++)
            {
                if (Level.races[r].nohomeworld || Level.races[r].homeSystem < 0)
                {
                    continue;
                }
                List<int> validPotentialSystems = new List<int>();
                for (int i = 0; i < stars.Count; i++)
                {
                    // homeSystem is used as a star index here, so races without one are skipped
                    // above.
                    if (i != Level.races[r].homeSystem)
                    {
                        float dist = Vector3.Distance(stars[i].StarPosition, stars[Level.races[r].homeSystem].StarPosition);
                        // Only stars between 30 and 150 units from the home system qualify.
                        if (dist < 150.0f && dist > 30.0f)
                        {
                            validPotentialSystems.Add(i);
                        }
                    }
                }

                // Up to four systems are picked, fewer when fewer are valid.
                for (int pick = 0; pick < 4 && validPotentialSystems.Count > 0; pick++)
                {
                    // Removing each pick means one race contributes up to four distinct stars, or
                    // fewer when fewer qualify.
                    potentialSystems.Add(validPotentialSystems[rand.Next(0, validPotentialSystems.Count)]);
                    validPotentialSystems.Remove(potentialSystems[potentialSystems.Count - 1]);
                }
            }

            List<int> finalStart = new List<int>();
            List<int> finalEnd = new List<int>();

            // 1 wormhole for Tiny and Small, 3 for Medium and Large, 4 for Huge and 5 for
            // Colossal.
            int wormHoleCount = 0;
            if (gsize == GalaxySize.Tiny)
            {
                wormHoleCount = 1;
            }
            if (gsize == GalaxySize.Small)
            {
				wormHoleCount = 1;
            }
            if (gsize == GalaxySize.Medium)
            {
				wormHoleCount = 3;
            }
            if (gsize == GalaxySize.Large)
            {
				wormHoleCount = 3;
            }
            if (gsize == GalaxySize.Huge)
            {
				wormHoleCount = 4;
            }
            if (gsize == GalaxySize.Colossal)
            {
				wormHoleCount = 5;
            }
		
            for (int i = 0; i < wormHoleCount; i++)
            {
                float dist = -1.0f;
                int start = -1;
                int end = -1;

                int attempts = 0;

                // A pair needs at least two entries in the pool; otherwise this wormhole is
                // skipped.
                if (potentialSystems.Count > 1)
                {
                    // Re-rolls until the ends are at least 35 units apart or 100 tries have been
                    // made. Drawing the same star twice gives a distance of 0 and triggers another
                    // try.
                    do
                    {
                        start = potentialSystems[rand.Next(0, potentialSystems.Count)];
                        end = potentialSystems[rand.Next(0, potentialSystems.Count)];
                        dist = Vector3.Distance(stars[start].StarPosition, stars[end].StarPosition);
                        attempts++;
                    } while (dist < 35f && attempts < 100);

                    // A pair found on the 99th or 100th try is discarded along with failed
                    // searches.
                    if (attempts < 99)
                    {
                        finalStart.Add(start);
                        finalEnd.Add(end);

                        // List.Remove takes out one occurrence, so a duplicate of the same star
                        // can stay in the pool.
                        potentialSystems.Remove(start);
                        potentialSystems.Remove(end);
                        exclusions.Add(stars[start].StarPosition);
                        exclusionDist.Add(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.2f);
                        exclusions.Add(stars[end].StarPosition);
                        exclusionDist.Add(GameOptions.PRIVATEmaxStarSystemJumpDistance * 0.2f);
                    }
                }
            }

            // Links are created only after all pairs have been chosen.
            for (int i = 0; i < finalStart.Count; i++)
            {
                AddWormhole(finalStart[i], finalEnd[i]);
            }
        }

        /// generates a number of nebulae based on group of systems
        public void GenerateNebulae(string seed, List<int> nebulaStars, List<int> nebulaGroups)
        {
            // A separate generator from the same seed picks colours, types and names, while the
            // centre offsets use rand. Name usage is cleared first, so names are unique only
            // within one generation.
            Random random = new Random(seed.GetHashCode());
            ResetNameUsage();
            numberOfNebulae = 2;
            nebulaSize = 0;
            nebulaDust = 1.0f;
            nebulaBrightness = 1.0f;
            int brightness = 6;

            // Example: an Average galaxy gets size 32 and brightness 10.
            if (gage == GalaxyAge.Ancient)
            {
                nebulaSize = 24;
                nebulaBrightness = 0.8f;
                nebulaDust = 1.25f;
                brightness = 6;
            }
            if (gage == GalaxyAge.Old)
            {
                nebulaSize = 24;
                nebulaBrightness = 0.8f;
                nebulaDust = 1.25f;
                brightness = 8;
            }
            if (gage == GalaxyAge.Average)
            {
                nebulaSize = 32;
                nebulaBrightness = 0.8f;
                nebulaDust = 1.25f;
                brightness = 10;
            }
            if (gage == GalaxyAge.Young)
            {
                nebulaSize = 32;
                nebulaBrightness = 0.8f;
                nebulaDust = 1.25f;
                brightness = 14;
            }
            if (gage == GalaxyAge.Primordial)
            {
                nebulaSize = 32;
                nebulaBrightness = 0.8f;
                nebulaDust = 1.25f;
                brightness = 16;
            }

            // Sizes are scaled and truncated. Medium turns 32 into 25, and an Ancient Tiny galaxy
            // turns 24 into 21.
            if (gsize == GalaxySize.Tiny)
            {
                numberOfNebulae = 1;
                nebulaSize = (int)(nebulaSize * 0.9f);
            }
            if (gsize == GalaxySize.Small)
            {
                numberOfNebulae = 2;
                nebulaSize = (int)(nebulaSize * 0.8f);
            }
            if (gsize == GalaxySize.Medium)
            {
                numberOfNebulae = 3;
                nebulaSize = (int)(nebulaSize * 0.8f);
            }
            if (gsize == GalaxySize.Large)
            {
                numberOfNebulae = 3;
                nebulaSize = (int)(nebulaSize * 0.9f);
            }
            if (gsize == GalaxySize.Huge)
            {
                numberOfNebulae = 4;
                nebulaSize = (int)(nebulaSize * 0.8f);
            }
            if (gsize == GalaxySize.Colossal)
            {
                numberOfNebulae = 4;
                nebulaSize = (int)(nebulaSize * 0.8f);
            }

            // Gathers the seed stars of each group number below numberOfNebulae. Because Large,
            // Huge and Colossal count one fewer here than GenerateGalaxy picked, the group with
            // the highest number gets no nebula in those sizes.
            List<List<int>> regions = new List<List<int>>();
            for (int r = 0; r < 12; r++)
            {
                // This local list of star indices hides the stars field inside this loop.
                List<int> stars = new List<int>();
                for (int s = 0; s < nebulaGroups.Count; s++)
                {
                    if (nebulaGroups[s] == r && nebulaGroups[s] < numberOfNebulae)
                    {
                        stars.Add(nebulaStars[s]);
                    }
                }
                if (stars.Count > 0)
                {
                    regions.Add(stars);
                }
            }

            // With brightness 10 the channel values are 34, 44 and 54, so colour 0 is (34, 34,
            // 44).
            int od = 24 + brightness;
            int od2 = 24 + brightness * 2;
            int od3 = 24 + brightness * 3;

            nebulaColours = new Vector3[5];
            nebulaColours[0] = new Vector3(od, od, od2);
            nebulaColours[1] = new Vector3(od, od2, od);
            nebulaColours[3] = new Vector3(od3, od2, od);
            nebulaColours[4] = new Vector3(od2, od, od2);
            nebulaColours[2] = new Vector3(od3, od2, od2);

            // The handlers are reset with the same seed offset Initialise used, before any nebula
            // is added.
            Texture2D texSmall = Shared.Content.Load<Texture2D>("Nebulae\\gas3");
            Texture2D texSmall2 = Shared.Content.Load<Texture2D>("Nebulae\\gas4");

            nebulas.Reset(ref texSmall, 1.0f, new Random(seed.GetHashCode() + 30505));
            dust.Reset(ref texSmall2, 0.3f, new Random(seed.GetHashCode() + 30505));

            // Grey for the dust layer. With brightness 10, each channel is 44 * 1.25 = 55.
            Vector3 nebWhite = new Vector3((24 + brightness * 2) * nebulaDust, (24 + brightness * 2) * nebulaDust, (24 + brightness * 2) * nebulaDust);

            // Example: brightness 10 with the 0.8 factor gives 8.
            int nebulaBrightness2 = (int)(brightness * this.nebulaBrightness);

            nebulaNames = new List<string>();
            nebulaNamePositions = new List<Vector3>();
            nebulaSizes = new List<int>();
            nebposs = new List<List<Vector3>>();
            nebvariability = new List<int>();
            nebwhite = new List<Vector3>();
            nebcolours = new List<Vector3>();
            nebtypes = new List<int>();
            nebcolints = new List<int>();
            nebStarLocs = new List<List<Vector3>>();
            for (int r = 0; r < regions.Count; r++)
            {
                // The first nebula, or every nebula when the monochromatic option is on, uses
                // gasColour when it is 0 or higher. A gasColour of 5 rolls a random colour
                // instead, and a negative one keeps the roll made on this line.
                int nebcol = random.Next(0, 5);

                if ((r == 0 || GameOptions.galaxyGenMonochromatic) && gasColour >= 0)
                {
                    nebcol = gasColour;
                }
                if ((r == 0 || GameOptions.galaxyGenMonochromatic) && gasColour == 5)
                {
                    nebcol = random.Next(0, 5);
                }

                Vector3 nebcolCols = nebulaColours[nebcol];
                // The type is either 11 or 12, since Random.Next excludes 13.
                int nebType = random.Next(11, 13);
                nebulaNames.Add(GenerateNebulaName(nebcol, random));
                nebulaSizes.Add(nebulaSize);
                nebvariability.Add(nebulaBrightness2);
                nebwhite.Add(nebWhite);
                nebcolours.Add(nebcolCols);
                nebtypes.Add(nebType);
                nebcolints.Add(nebcol);
            }

            nebposs = new List<List<Vector3>>();

            for (int r = 0; r < regions.Count; r++)
            {
                List<Vector3> nebs = new List<Vector3>();
                for (int s = 0; s < regions[r].Count; s++)
                {
                    // Ancient galaxies draw a nebula only at the first seed star of each group, so
                    // their nebulae are single clouds.
                    if (gage != GalaxyAge.Ancient || s == 0)
                    {
                        // Ancient galaxies make each cloud wider (factor 15.75) and flatter
                        // (1.155) within a smaller offset, and Old ones land in between.
                        float scalefactor = 10.5f;
                        float scalefactorh = 2.1f;
                        int rangex = 10;
                        int rangey = 2;
                        int rangez = 10;

                        if (gage == GalaxyAge.Ancient)
                        {
                            rangex /= 2;
                            rangey /= 2;
                            rangez /= 2;
                            scalefactor *= 1.5f;
                            scalefactorh *= 0.55f;
                        }
                        if (gage == GalaxyAge.Old)
                        {
                            scalefactor *= 1.25f;
                            scalefactorh *= 0.75f;
                        }

                        // Offsets reach ±10 on X and Z and ±2 on Y, halved in Ancient galaxies.
                        Vector3 offset = new Vector3((float)((rand.NextDouble() - 0.5) * 2) * rangex, (float)((rand.NextDouble() - 0.5) * 2) * rangey, (float)((rand.NextDouble() - 0.5) * 2) * rangez);
                        Vector3 neb = this.stars[regions[r][s]].StarPosition + offset;
                        nebs.Add(neb);

                        // Each cloud gets its own generator seeded from the seed hash plus 13517 +
                        // s + 123 * r, and the dust adds 1. The clouds are therefore repeatable
                        // per position in the group. With nebulaDust at 1.25 the last gas argument
                        // is 0.425.
                        NebulaGraphics.AddNebula(nebulas, new Random(seed.GetHashCode() + 13517 + s + 123 * r), 120, (int)(scalefactor * 1 * nebulaSizes[r]), (int)(nebulaSizes[r] * 2.2f * scalefactorh), neb.X, neb.Y, neb.Z, nebvariability[r], nebcolours[r], nebtypes[r], 0.8f - 0.3f * nebulaDust);
                        NebulaGraphics.AddNebula(dust, new Random(seed.GetHashCode() + 13517 + s + 123 * r + 1), 120, (int)(scalefactor * 1.25f * nebulaSizes[r]), (int)(nebulaSizes[r] * 2.5f * scalefactorh), neb.X, neb.Y, neb.Z, nebvariability[r] / 2, nebwhite[r], nebtypes[r], 0.7f);
                        int star = regions[r][s];
                        stars[star].nebulaColour = nebcolints[r];
                        stars[star].nebulaNumber = r;
                    }
                }
                nebposs.Add(nebs);
                // The label sits at the average of the cloud centres. The list is never empty,
                // because the first seed star always passes the test above.
                Vector3 middle = new Vector3(0, 0, 0);
                for (int n = 0; n < nebs.Count; n++)
                {
                    middle += nebs[n];
                }
                middle /= nebs.Count;
                nebulaNamePositions.Add(middle);
            }

            // The gas is built as is, while the dust is switched to subtractive before its build.
            nebulas.Build(false, true);
            dust.MakeSubtractive();
            dust.Build(false, true);
        }

        /// generates a star location near specificed starting positions
        private bool GenerateStarNearLocation(Vector3 companionLoc, int starage, int mindist, int maxdist, bool mapIs2D)
        {
            // itts becomes 1 once AddStar keeps a star. Each rejection adds one to itts2, and the
            // method gives up with false after 51 rejections.
            int itts = 0;
            int itts2 = 0;

            Vector3 backLoc = Vector3.Zero;
            while (itts == 0)
            {
                backLoc = GenerateLocationNearStar(companionLoc, rand.Next(mindist, maxdist), 0, mapIs2D);
                itts = AddStar(itts, backLoc.X, backLoc.Y, backLoc.Z, starage, GenerateNewStarSize());
                stars[stars.Count - 1].minPlanets = 1;
                if (itts == 0)
                {
                    itts2++;
                }
                if (itts2 > 50)
                {
                    return false;
                }
            }

            return true;
        }

        /// generates a star location near specificed starting positions
        private bool GenerateStarNearLocation(List<Vector3> companionLoc, Random rand, int starage, int mindist, int maxdist, bool mapIs2D)
        {
            // Works like the single-anchor version, but picks a fresh anchor from the list at
            // random on each try, using the Random it is given.
            int itts = 0;
            int itts2 = 0;

            Vector3 backLoc = Vector3.Zero;
            while (itts == 0)
            {
                backLoc = GenerateLocationNearStar(companionLoc[rand.Next(0, companionLoc.Count)], rand.Next(mindist, maxdist), 0, mapIs2D);
                itts = AddStar(itts, backLoc.X, backLoc.Y, backLoc.Z, starage, GenerateNewStarSize());
                stars[stars.Count - 1].minPlanets = 1;
                if (itts == 0)
                {
                    itts2++;
                }
                if (itts2 > 50)
                {
                    return false;
                }
            }

            return true;
        }

        /// generates a star location near a companion star
        private Vector3 GenerateStarNearLocation(Vector3 companionLoc, int starage, int mindist, int maxdist, bool forceAboveBelowCompanion, bool mapIs2D)
        {
            // For the first 11 tries only locations above the companion, when
            // forceAboveBelowCompanion is true, or below it otherwise, are offered to AddStar.
            // After that, or on the 2D map, any location is offered. The loop ends only when a
            // star is kept, and the returned location is where that star was placed.
            int itts = 0;
            int itts2 = 0;

            Vector3 backLoc = Vector3.Zero;
            while (itts == 0)
            {
                backLoc = GenerateLocationNearStar(companionLoc, rand.Next(mindist, maxdist), 0, mapIs2D);
                if (itts2 > 10 || mapIs2D || (forceAboveBelowCompanion && backLoc.Y > companionLoc.Y) || (!forceAboveBelowCompanion && backLoc.Y < companionLoc.Y))
                {
                    itts = AddStar(itts, backLoc.X, backLoc.Y, backLoc.Z, starage, GenerateNewStarSize());
                }
                itts2++;
            }

            return backLoc;
        }

        /// generates a nearby location to a position
        private Vector3 GenerateLocationNearStar(Vector3 baseloc, int dist, int forcebelow, bool mapIs2D)
        {
            Vector3 backLoc = Vector3.Zero;

            // Each component is drawn from -1 to 1; the vector is then normalised and scaled to
            // dist, and the Y component is zero on the 2D map.
            float xret = (float)((rand.NextDouble() - 0.5) * 2);
            float yret = (float)((rand.NextDouble() - 0.5) * 2);
            if (mapIs2D)
            {
                yret = 0;
            }
            float zret = (float)((rand.NextDouble() - 0.5) * 2);
            backLoc = new Vector3(xret, yret, zret);
            backLoc.Normalize();
            backLoc *= dist;
            backLoc += baseloc;

            // The height limit as a fraction of the jump distance, depending on galaxy size.
            float maxJumpDist = 0.5f;
            if (gsize == GalaxySize.Tiny) maxJumpDist = 0.66f;
            if (gsize == GalaxySize.Small) maxJumpDist = 0.75f;
            if (gsize == GalaxySize.Medium) maxJumpDist = 0.75f;
            if (gsize == GalaxySize.Large) maxJumpDist = 0.65f;
            if (gsize == GalaxySize.Huge) maxJumpDist = 0.5f;
            if (gsize == GalaxySize.Colossal) maxJumpDist = 0.42f;

            // A point above or below the limit is pulled back by half the limit. With a Medium
            // galaxy and a jump distance of 100 the limit is 75, so Y 90 becomes 52.5. A point far
            // beyond the limit can stay past it after one correction.
            if (backLoc.Y > GameOptions.PRIVATEmaxStarSystemJumpDistance * maxJumpDist)
            {
                backLoc.Y -= GameOptions.PRIVATEmaxStarSystemJumpDistance * maxJumpDist * 0.5f;
            }
            if (backLoc.Y < -GameOptions.PRIVATEmaxStarSystemJumpDistance * maxJumpDist)
            {
                backLoc.Y += GameOptions.PRIVATEmaxStarSystemJumpDistance * maxJumpDist * 0.5f;
            }

            if (mapIs2D)
            {
                backLoc.Y = 0;
            }

            return backLoc;
        }

        /// adds a star to the list of galactic stars
        private int AddStar(int f, float x, float y, float z)
        {
            // Rolls the type first and then the size, which fixes the order of the two rand draws.
            int age = GenerateNewStarAge();
            int size = GenerateNewStarSize();
            return AddStar(f, x, y, z, age, size);
        }

        /// adds a star to the list of galactic stars
        private int AddStar(int f, float x, float y, float z, int age, int size)
        {
            // Flat galaxies put every star at Y 0, and AddStar then uses a looser 3D separation
            // and no separate plane test.
            if (flat)
            {
                y = 0;
            }
            // The star is added first and removed again if a test fails, so after a call the last
            // list entry is the new star only when the call returned f + 1.
            stars.Add(new Star(age, x, y, z, size, stars.Count-1));

            // With minDistBetweenStars at 20, a star within 16 units in 3D is refused. When not
            // flat, a star within 8 units in the X/Z plane is refused too. A flat galaxy refuses
            // within 10 units in 3D only.
            int currStarSystemJumpMinDistance = (int)(minDistBetweenStars * 0.8f);
            int currStarSystemJumpMinDistancePlane = (int)(minDistBetweenStars * 0.4f);
            if (flat)
            {
                currStarSystemJumpMinDistance = (int)(minDistBetweenStars * 0.5f);
            }

            int closestHex = -1;

            float closestHexDist = float.MaxValue;
            for (int i = 0; i < 7; i++)
            {
                float distToHex = Vector2.Distance(new Vector2(x, z), hexes[i]);
                if (distToHex < closestHexDist)
                {
                    closestHexDist = distToHex;
                    closestHex = i;
                }
            }

            // Keeps stars inside the central hex: a point nearer to any outer hex centre is
            // refused. The test is skipped while the integer 3D threshold is 1 or less.
            if (closestHex != 0 && currStarSystemJumpMinDistance > 1)
            {
                stars.RemoveAt(stars.Count - 1);
                f--;
            }
            else
            {
                // Checks the new star against every earlier one. Setting i to the count ends the
                // loop right after a removal.
                for (int i = 0; i < stars.Count - 1; i++)
                {
                    float dist = Vector3.Distance(new Vector3(stars[stars.Count - 1].StarPosition.X, stars[stars.Count - 1].StarPosition.Y, stars[stars.Count - 1].StarPosition.Z),
                        new Vector3(stars[i].StarPosition.X, stars[i].StarPosition.Y, stars[i].StarPosition.Z));

                    float distPlane = Vector3.Distance(new Vector3(stars[stars.Count - 1].StarPosition.X, 0, stars[stars.Count - 1].StarPosition.Z), new Vector3(stars[i].StarPosition.X, 0, stars[i].StarPosition.Z));

                    if (dist < currStarSystemJumpMinDistance)
                    {
                        stars.RemoveAt(stars.Count - 1);
                        i = stars.Count;
                        f--;
                    }
                    else if (!flat && distPlane < currStarSystemJumpMinDistancePlane)
                    {
                        stars.RemoveAt(stars.Count - 1);
                        i = stars.Count;
                        f--;
                    }
                }
            }
            // Returns f + 1 when the star is kept and f when it is refused, so callers passing 0
            // get 1 or 0.
            f++;
            return f;
        }

        /// generates a new star size
        private int GenerateNewStarSize()
        {
            // Sizes run from 120 to 199; the upper bound of Next is exclusive.
            return rand.Next(120, 200);
        }

        /// generates a new star age
        private int GenerateNewStarAge()
        {
            // Returns a star type index from the table for this galaxy's age, or -1 when the roll
            // lands above the table's total.
            return Galaxy.RollCumulativeProbability(Galaxy.StarProbabilities[this.gage], rand);
        }

        /// rolls an index from a list of percentage chances, -1 if the roll falls outside them
        public static int RollCumulativeProbability(List<int> probab, Random random)
        {
            // The roll runs from 0 to 100 and is compared with running totals. For percentages
            // {10, 20, 70} the totals are {10, 30, 100}, so a roll of 25 returns 1 and a roll of 0
            // returns 0. If the percentages add up to only 30, any roll above 30 returns -1.
            int roll = random.Next(0, 101);
            List<int> cumulative = new List<int>();
            for (int i = 0; i < probab.Count; i++)
            {
                cumulative.Add(probab[i]);
                for (int j = 0; j < cumulative.Count - 1; j++)
                {
                    cumulative[i] += probab[j];
                }
            }

            for (int i = 0; i < cumulative.Count; i++)
            {
                if (roll <= cumulative[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// shifts a planet environment depending on the type of star it orbits
        public static int EnvironmentShift(int environmentType, int starType, Random random)
        {
            // The coin is always drawn, even for star types without a table, so the caller's
            // generator advances by one either way.
            bool shift = random.NextDouble() < 0.5;

            int[] whenShifted = null;
            int[] otherwise = null;

            // Only star types 0, 1, 4, 5 and 6 have tables, and any other type returns the
            // environment unchanged. Example: type 4 with environment 4 gives 6 when shifted and 4
            // otherwise.
            if (starType == 0)
            {
                whenShifted = new int[] { 0, 4, 6, 5, 8, 6, 4, 5, 8, 9, 10 };
                otherwise = new int[] { 0, 4, 6, 5, 4, 6, 4, 1, 8, 9, 10 };
            }
            if (starType == 1)
            {
                whenShifted = new int[] { 0, 6, 1, 2, 4, 1, 4, 5, 8, 9, 10 };
                otherwise = new int[] { 0, 4, 5, 4, 4, 6, 6, 6, 8, 9, 10 };
            }
            if (starType == 4)
            {
                whenShifted = new int[] { 0, 1, 2, 2, 6, 2, 5, 5, 8, 9, 10 };
                otherwise = new int[] { 0, 1, 2, 3, 4, 5, 1, 7, 8, 9, 10 };
            }
            if (starType == 5 || starType == 6)
            {
                whenShifted = new int[] { 0, 5, 3, 3, 3, 2, 6, 7, 8, 9, 10 };
                otherwise = new int[] { 0, 1, 7, 3, 4, 7, 6, 7, 8, 9, 10 };
            }

            // A value outside 0 to 10 is also returned as it is.
            if (whenShifted == null || environmentType < 0 || environmentType >= whenShifted.Length)
            {
                return environmentType;
            }

            return shift ? whenShifted[environmentType] : otherwise[environmentType];
        }

        /// picks an unused nebula name for the given colour
        public static string GenerateNebulaName(int colour, Random random)
        {
            // Colour 0, and any number other than 1 to 4, uses the blue list.
            string[] names = NamesBlue;
            bool[] taken = NameTakenBlue;
            if (colour == 1)
            {
                names = NamesGreen;
                taken = NameTakenGreen;
            }
            if (colour == 2)
            {
                names = NamesRed;
                taken = NameTakenRed;
            }
            if (colour == 4)
            {
                names = NamesPurple;
                taken = NameTakenPurple;
            }
            if (colour == 3)
            {
                names = NamesOrange;
                taken = NameTakenOrange;
            }

            // Re-rolls while the pick is taken. After 100 re-rolls the method returns "Unnamed"
            // instead.
            int attempts = 0;
            int pick = random.Next(0, names.Length);
            while (taken[pick])
            {
                pick = random.Next(0, names.Length);
                attempts++;
                if (attempts == 100)
                {
                    return "Unnamed";
                }
            }

            // The chosen name is marked in every list and at every position where it appears.
            // Picking "Sul Sha Nebula" therefore uses it up for both red and orange, and both of
            // its entries in each list.
            string name = names[pick];
            for (int i = 0; i < NamesBlue.Length; i++)
            {
                if (NamesBlue[i] == name)
                {
                    NameTakenBlue[i] = true;
                }
            }
            for (int i = 0; i < NamesGreen.Length; i++)
            {
                if (NamesGreen[i] == name)
                {
                    NameTakenGreen[i] = true;
                }
            }
            for (int i = 0; i < NamesRed.Length; i++)
            {
                if (NamesRed[i] == name)
                {
                    NameTakenRed[i] = true;
                }
            }
            for (int i = 0; i < NamesPurple.Length; i++)
            {
                if (NamesPurple[i] == name)
                {
                    NameTakenPurple[i] = true;
                }
            }
            for (int i = 0; i < NamesOrange.Length; i++)
            {
                if (NamesOrange[i] == name)
                {
                    NameTakenOrange[i] = true;
                }
            }
            return name;
        }

        /// marks all nebula names as unused
        internal static void ResetNameUsage()
        {
            // Resizes each flag array to match its name list and clears every flag.
            // GenerateNebulae calls this before naming any nebula.
            NameTakenGreen = new bool[NamesGreen.Length];
            NameTakenBlue = new bool[NamesBlue.Length];
            NameTakenOrange = new bool[NamesOrange.Length];
            NameTakenPurple = new bool[NamesPurple.Length];
            NameTakenRed = new bool[NamesRed.Length];
        }

        /// <summary>
        /// Each list repeats one name, so a colour offers at most four distinct names before
        /// "Unnamed" is returned.
        /// </summary>
        private static bool[] NameTakenGreen = new bool[4];
        private static string[] NamesGreen = new string[5] { "Verdant Cloud", "Querious Expanse", "Animus Nebula", "Animus Nebula", "The Mortal Bloom" };
        private static bool[] NameTakenRed = new bool[5];
        private static string[] NamesRed = new string[5] { "Vermilion Cloud", "Blood Expanse", "Sul Sha Nebula", "Sul Sha Nebula", "The Dead Sky" };
        private static bool[] NameTakenBlue = new bool[5];
        private static string[] NamesBlue = new string[5] { "Azure Cloud", "Cerulean Expanse", "Audisian Nebula", "Audisian Nebula", "The Endless Sea" };
        private static bool[] NameTakenPurple = new bool[5];
        private static string[] NamesPurple = new string[5] { "Indigo Cloud", "Tyrian Expanse", "Audisian Nebula", "Audisian Nebula", "The Eternal Heath" };
        private static bool[] NameTakenOrange = new bool[5];
        private static string[] NamesOrange = new string[5] { "Burning Cloud", "Kavela Expanse", "Sul Sha Nebula", "Sul Sha Nebula", "The Fires of Creation" };

        /// <summary>
        /// Keys StarProbabilities; the probability file names ages in lowercase to match these
        /// values.
        /// </summary>
        public enum GalaxyAge
        {
            Primordial = 0,
            Young = 1,
            Average = 2,
            Old = 3,
            Ancient = 4
        }

        /// <summary>
        /// Picks star count, jump distance, ring radius, nebula count, wormhole count and height
        /// limits in GenerateGalaxy and its helpers.
        /// </summary>
        public enum GalaxySize
        {
            Tiny = 0,
            Small = 1,
            Medium = 2,
            Large = 3,
            Huge = 4,
            Colossal = 5
        }

        public enum GalaxyType
        {
            StellarNursery = 0,
            GlobularCluster = 1,
            ElipticalCluster = 2,
            OpenCluster = 3
        }

        /// <summary>
        /// Small is the first member and so the enum's default value. Off switches attacks off
        /// through negative arguments to SetRevenantAttackParameters.
        /// </summary>
        public enum RevenantAttackType
        {
            Small,
            Average,
            Large,
            Insane,
            Off
        }
    }
}
