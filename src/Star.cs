/*
 * Models one star system on the galaxy map: its spectral class, colour and display size, six
 * orbital planet slots, an optional special, and per-race state such as visits, propaganda morale
 * penalties and the strongest local shipyard. Planet slots are filled by Generate, which draws
 * most of its rolls from a Random seeded by the star's coordinates, or by GenerateHomeWorld and
 * GenerateOrion, which run Generate and then replace slots with a race or Revenant homeworld,
 * often loaded from a planet cache file. Star names come from a shared static pool whose taken
 * flags are reset by ResetNameUsage or Special.Initialise before a galaxy is built. Each turn
 * TakeTurn advances colonised planets and calls FindShipyard, which rebuilds per-race shipyard
 * references and build rates and moves build queues across. The static fleet helpers scan
 * Level.fleets to answer blockade, ship-availability and planet-access questions for the galaxy
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;



namespace Predestination
{
    /// <summary>
    /// Serialisable as part of a saved game; instance fields marked NonSerialized, such as
    /// shipyardReference, come back with default values after loading and are rebuilt when needed.
    /// </summary>
    [Serializable]
    public class Star
    {
        /// <summary>
        /// Spectral class codes, stored in spectralClass and used directly as indices into the
        /// Galaxy per-class tables (StarMaxPlanets, StarMinPlanets, StarPlanetSizeModifiers and
        /// others), so the values have to stay 0 through 9 in this order.
        /// </summary>
        public const int RedGiantStar = 0;
        public const int RedStar = 1;
        public const int OrangeStar = 2;
        public const int OrangeRedStar = 3;
        public const int YellowStar = 4;
        public const int WhiteStar = 5;
        public const int BlueStar = 6;
        public const int BrightBlueStar = 7;
        public const int NeutronStar = 8;
        public const int BlackHole = 9;

        /// <summary>
        /// One flag per entry of Names, set by GenerateName when that index is handed out.
        /// GenerateName draws indices in the range of this array's length and reads Names with
        /// them, and ResetNameUsage and Special.Initialise replace it with a fresh array of
        /// Names.Length so the two lengths match.
        /// </summary>
        [NonSerialized]
        private static bool[] NameTaken = new bool[176];
        
        /// <summary>
        /// Pool of star names drawn by GenerateName. Taken flags are kept per index, not per
        /// string, so a name that appears more than once in this list can be given to more than one
        /// star.
        /// </summary>
        [NonSerialized]
        private static string[] Names = { "2-April-Emmahope",
"Abeen",
"Adarkchylde",
"Adib",
"Aegis",
"AG3",
"Ahsotired",
"Aji",
"Alkadia",
"Alpha Tereza",
"Anax",
"Andromeda",
"Aontroim",
"April",
"Arcathia",
"Ard Mhacha",
"Arisia",
"Arkab",
"Arlyeh",
"Astalith",
"Asura",
"Asurav",
"Audax",
"Avalon VEM",
"Badrobit",
"Bagdei",
"Balik",
"Barv",
"Beast",
"Bethlehem",
"Bloop",
"Bofferis",
"Bogina",
"Bootes",
"Bordoy",
"Borea",
"Bozeman",
"Brachium",
"Brimstone",
"Brutum",
"Bun Dobhrain",
"Burin",
"Buttertron",
"Cabhan",
"Callisto",
"Carraig",
"Carrera V",
"Carrick",
"Cathuria",
"Cealla Beaga",
"Celaeno",
"Celtsi",
"Cephee",
"Cereflor",
"Chasvag",
"Chelseaa",
"Choo",
"Ciarri",
"Cill Dara",
"Cill Mhantain",
"Claith",
"Clar",
"Cogito",
"Colaim",
"Comain",
"Conamara",
"Concordia",
"Conn",
"Connacht",
"Connelyn",
"Corbeau",
"Corcaigh",
"Corvus",
"Craschom",
"Croth",
"Crux",
"Cursa",
"Cygni",
"Daetrin",
"Dannu",
"Degiri",
"Dendo",
"Denubius",
"Descipar",
"Detyrion",
"Dinadia",
"Doire",
"Doun",
"Draco4322",
"Drain",
"Droim mBearach",
"Duin",
"Dune",
"Dunnagal",
"Echidna",
"Edea",
"Elkis",
"Emma",
"Vessa Quorn",
"Emmahope",
"Endymoin",
"Enrico's Star",
"Epsillon",
"Erigone",
"Eso",
"Etana",
"Evael",
"FangoWolf",
"Farset",
"Fear Manach",
"Felis",
"Finnega Minor",
"Foruna",
"Gaillimh",
"Galapago",
"Gazelle",
"Gaea",
"Generfail",
"Geodesy",
"Gharne",
"Ghav",
"Ghost029",
"Gladius",
"Gorra",
"Grumium",
"Hague",
"Heiskell",
"Hellespont",
"Hensley",
"Herculis",
"Heybro",
"Honte",
"Hyades",
"Hydrae",
"Hyperion",
"Iarmhi",
"Illuminae",
"Innak",
"Innisfree",
"Iras",
"Ishtar",
"Ivielda",
"Ixion",
"Jabo",
"Jaculum",
"Jardine's Point",
"Jared",
"Jataka",
"Jinga",
"Jobe",
"Joseki",
"Jottor",
"Juka",
"Kajatta",
"Kappa Ceti Delta",
"Kar Fimbul",
"Katab",
"Katherine's Lantern",
"Khumba",
"Kif",
"Kluhn",
"Kordanor",
"Krebs",
"Kröm",
"Laighin",
"Lairge",
"Laois",
"Lar",
"Lauro",
"Orrin Caldwake",
"Leviathan XVI",
"Liatroma",
"Liosduin Bhearna",
"Lir",
"Lladrana",
"Loch Garman",
"Lolcos",
"Lone",
"Longfort",
"Lu",
"Luimneach",
"Madadh",
"Madiba",
"Magari",
"Maigh Eo",
"Malachi",
"Malevolence",
"Malus",
"MarmAmic",
"Megan's Hope",
"Merkuria",
"Mhi",
"Midgey",
"Milaff",
"Milky Star",
"Min",
"Minerva",
"Mirak",
"Mireru",
"Moles Belli",
"MonkeyBon",
"Morrig",
"Mulban",
"Mullachmor",
"Mulvenna",
"Mumhan",
"Munic",
"Muramasa",
"Musator",
"Mya",
"Myddin",
"Naam",
"Nagar",
"Dorn Ashel",
"Nekkar",
"Nessus",
"Ul Vantry",
"Niamhelias",
"Nineveh",
"Nitekrewus",
"Nivrig",
"Nydera",
"Nyphur",
"Oden",
"Olathoe",
"Omaigh",
"Omicron",
"Orf",
"Osae",
"Osiris",
"Otawa",
"Palaemon",
"Pappathan",
"Perriard",
"Pherd",
"Pictor",
"Pistrix",
"Pleides",
"Porrima",
"Poseidonis",
"Proctor",
"Proxima",
"Ptahnyx",
"Qablu",
"Quandra",
"Que",
"Quest",
"Rancor",
"Raptor",
"Ras",
"Rex",
"Rha",
"Rhea",
"Selvara Quintash",
"Rial",
"Rimway",
"Rist",
"Roscomain",
"Rosie",
"Rubuki",
"Rufus",
"Sabaki",
"Sahu",
"Saiph",
"Sargon",
"Sarkomand",
"Satyr",
"Schwan",
"Scutulum",
"Seginus",
"Seidon",
"Seki",
"Shaghar",
"Shimari",
"Shinogi",
"Shnavswivel",
"Shwing",
"Siktut",
"Silvestris",
"Sligeach",
"Smallbridge",
"Solo Star",
"Sphaera Ignifera",
"Spork",
"Stanton",
"Statius",
"Steinbok",
"Stellio",
"Sutul",
"Synergy",
"Syntaxis",
"RX Vollmark's Star 359",
"Taben",
"Tai",
"Talas",
"Tammech",
"Tancaneb",
"Tarys",
"Tera Tamar Huppi",
"Tericas",
"Terminus",
"Tewari",
"Thales",
"Thaur",
"Thok",
"Thor",
"Thraa",
"Threshold",
"Thuban",
"Tigris",
"Tilly",
"Tiobraid Arann",
"Tir Eoghain",
"T'Reese",
"Tristan",
"Tsugi",
"Tucana",
"Tulachan",
"Tullamore",
"Uaimh",
"Uibh Fhali",
"Ukmai",
"Ulaidh",
"Umm",
"Urf",
"Vaht",
"Valusia",
"Varak",
"Vasilisa Delphina",
"Vij",
"vnaki",
"Vnakiv",
"Volans",
"Vulcan",
"Vulparis",
"Wasat",
"Weg",
"Wesat",
"Wirius",
"Xanthus",
"Xengara",
"Xiphias",
"Yhe",
"Yifne",
"Yildum",
"Ynarl",
"Yrja",
"Zak",
"Zardestra",
"Zarijan",
"Zeal",
"Zelonia",
"Zib",
"Zichos",
"Zilpez",
"Tallis Brenmoor Vey",
"Zona",
"Zosma",
"Zweig",
"Eso",
"Arcathia",
"Byzantion",
"Toolie",
"Valvarie",
"Amelie",
"Oscar Cluster",
"Elgonia",
"Octonoo",
"Ptahnyx",
"Tyremevald",
"Sylvestus",
"Katie",
"Bozeman",
"Telestrian",
"Insomnia",
"PolityWorld",
"Ryugo",
"Tancaneb",
"Friedrich",
"Hafen",
"LIG",
"Kerrim"};
                
        /// <summary>
        /// A discovery attached to a star or to one of its planets. Display text comes from static
        /// template lists filled by Initialise, and Refresh turns the template for type into this
        /// instance's name and description for a given star.
        /// </summary>
        [Serializable]
        public class Special
        {
            /// <summary>
            /// The integer value of each member indexes names, descriptions, namesSmall and icons,
            /// so the members and the Add blocks in Initialise must stay in the same order.
            /// </summary>
            public enum SpecialType
            {
                Wormhole,
                AncientRuins,
                CrashedShips,
                GoldDeposits,
                CrystalDeposits,
                SpaceDebris,
                OsmiumDeposits,
                NeodymiumDeposits,
                CoffeeDeposits,
                Helium3Deposits
            };

            public SpecialType type;

            /// <summary>
            /// Slot in the parent star's planets list, or negative when the special belongs to the
            /// whole system; Refresh substitutes %planet only when this is 0 or more.
            /// </summary>
            public int planet;
            /// <summary>
            /// Rolled once by the constructor and substituted for %number% by Refresh when greater
            /// than 0; at 0 the token stays in the text as written.
            /// </summary>
            public int number;
            public string name;
            public string description;

            /// <summary>
            /// Title templates indexed by SpecialType. They may contain %star, %planet and
            /// %number%, which Refresh fills in per instance.
            /// </summary>
            [NonSerialized]
            public static List<String> names;
            [NonSerialized]
            public static List<String> descriptions;
            /// <summary>
            /// Short labels, indexed the same way as names.
            /// </summary>
            [NonSerialized]
            public static List<String> namesSmall;
            /// <summary>
            /// Icons loaded from the folder of the current GameOptions.UIName, indexed the same way
            /// as names.
            /// </summary>
            [NonSerialized]
            public static List<Texture2D> icons;

            Special()
            {

            }

            /// <summary>
            /// Fills the four parallel lists with one entry per SpecialType in enum order and
            /// clears star name usage. It loads textures through Shared.Content and reads
            /// Deposit.name and Deposit.description, so content loading and those Deposit tables
            /// must be ready first. Calling it again starts all four lists from empty instead of
            /// appending a second copy.
            /// </summary>
            public static void Initialise()
            {
                names = new List<string>();
                namesSmall = new List<string>();
                descriptions = new List<string>();
                icons = new List<Texture2D>();
                // Same reset as ResetNameUsage: every name in the pool becomes available again.
                Star.NameTaken = new bool[Star.Names.Length];
                
                // Index 0, Wormhole. Each block adds to all four lists, keeping them the same
                // length so one index reads matching entries.
                names.Add("Wormhole Detected at %star!");
                descriptions.Add("On entering the %star system, you detected a stable wormhole leading across the galaxy. Ships can travel through the wormhole in either direction in a single turn.");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Wormhole.png"));
                namesSmall.Add("Wormhole");

                names.Add("Ancient Cities Detected!");
                descriptions.Add("An ancient civilization once inhabited %planet, but has long since died off. Several ruined structures remain on the planet, which can be excavated for a research bonus and a chance to uncover ancient infrastructure.");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Ancient Ruins.png"));
                namesSmall.Add("Ancient Civ");

                names.Add("Crashed Warships Detected!");
                descriptions.Add("The remains of an ancient warship has been found on %planet. The wreckage covers several hexes, each of which can be excavated to provide a research bonus and a chance to discover ancient ship modules and weapons.");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Crashed Ship.png"));
                namesSmall.Add("Crashed Warship");

                names.Add("Gold Deposits Detected!");
                descriptions.Add("Gold Deposits have been detected on %planet. Each gold deposit harvested by an Ore Refinery will produce 1BC/turn and increases the revenue from Trade Pacts signed with other races by a further 0.5BC/turn.");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Gold.png"));
                namesSmall.Add("Gold Deposits");

                names.Add("Crystal Deposits Detected!");
                descriptions.Add("Crystal Deposits have been detected on %planet. These don't do anything right now.");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Crystals.png"));
                namesSmall.Add("Crystals");

                names.Add("Space Debris Detected!");
                // Among the texts written here, only this one uses %number%, filled from the
                // number rolled in the constructor.
                descriptions.Add("Debris from the battle with the Revenants is floating in space throughout the %star system. Salvaging the debris has brought in %number% BC.");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Space Debris.png"));
                namesSmall.Add("Space Debris");

                // The rare-deposit entries take their wording from the Deposit tables as they
                // stand at the moment Initialise runs; later changes there are not reflected.
                names.Add(Deposit.name[(int)Deposit.DepositType.Osmium] + " Detected!");
                descriptions.Add("Rare " + Deposit.name[(int)Deposit.DepositType.Osmium] + " Deposits have been detected in the %star system. \n \n " + Deposit.description[(int)Deposit.DepositType.Osmium]);
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Osmium.png"));
                namesSmall.Add(Deposit.name[(int)Deposit.DepositType.Osmium]);

                names.Add(Deposit.name[(int)Deposit.DepositType.Neodymium] + " Detected!");
                descriptions.Add("Rare " + Deposit.name[(int)Deposit.DepositType.Neodymium] + " Deposits have been detected in the %star system. \n \n " + Deposit.description[(int)Deposit.DepositType.Neodymium]);
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Neodymium.png"));
                namesSmall.Add(Deposit.name[(int)Deposit.DepositType.Neodymium]);

                names.Add(Deposit.name[(int)Deposit.DepositType.CoffeeBeans] + " Detected!");
                descriptions.Add("Rare " + Deposit.name[(int)Deposit.DepositType.CoffeeBeans] + " Deposits have been detected in the %star system. \n \n " + Deposit.description[(int)Deposit.DepositType.CoffeeBeans]);
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Coffee.png"));
                namesSmall.Add(Deposit.name[(int)Deposit.DepositType.CoffeeBeans]);

                names.Add(Deposit.name[(int)Deposit.DepositType.Helium3] + " Detected!");
                descriptions.Add("Rare " + Deposit.name[(int)Deposit.DepositType.Helium3] + " Deposits have been detected in the %star system. \n \n " + Deposit.description[(int)Deposit.DepositType.Helium3]);
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Helium3.png"));
                namesSmall.Add(Deposit.name[(int)Deposit.DepositType.Helium3]);

                // This eleventh entry sits at index 10, one past Helium3Deposits, so no
                // SpecialType member reaches it through (int)type.
                names.Add("Temporal Rift DONOTUSE");
                descriptions.Add("Temporal Rift Icon Receptor. Should not be used in the actual game");
                icons.Add(Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Planet Special Temporal Rift.png"));
                namesSmall.Add("Temporal Rift");
            }

            /// <summary>
            /// Rolls number with Shared.random.Next, whose upper bound is exclusive: a range of 50
            /// to 150 gives 50 through 149. A numberRollMax of 0 or less skips the roll and leaves
            /// number at 0; a minimum above the maximum makes Random.Next throw.
            /// </summary>
            public Special(SpecialType typeIn, int planetIn, int numberRollMin, int numberRollMax)
            {
                type = typeIn;
                planet = planetIn;

                if (numberRollMax > 0)
                    number = Shared.random.Next(numberRollMin, numberRollMax);
            }

            /// <summary>
            /// Rebuilds name and description from the templates for type, so Initialise must have
            /// run; the star and planet names are copied in at call time, so renaming either needs
            /// another Refresh. star is an index into Level.galaxy.stars. Example: a SpaceDebris
            /// special with number 75 at a star named Zona reads "...throughout the Zona system.
            /// Salvaging the debris has brought in 75 BC."
            /// </summary>
            internal void Refresh(int star)
            {
                name = names[(int)type];
                description = descriptions[(int)type];

                // A negative planet marks a system-wide special, so %planet is left untouched in
                // that case.
                if (planet >= 0)
                {
                    name = name.Replace("%planet", Level.galaxy.stars[star].planets[planet].name);
                    description = description.Replace("%planet", Level.galaxy.stars[star].planets[planet].name);
                }
                name = name.Replace("%star", Level.galaxy.stars[star].name);
                description = description.Replace("%star", Level.galaxy.stars[star].name);

                if (number > 0)
                {
                    name = name.Replace("%number%", "" + number);
                    description = description.Replace("%number%", "" + number);
                }
            }
        };

        /// <summary>
        /// Per race, the shipyard with the highest base build rate at this star, as chosen by
        /// FindShipyard; TakeTurn checks it to decide whether parked fleets refill. Not serialised,
        /// and FindShipyard allocates it when it is null.
        /// </summary>
        [NonSerialized]
        public Shipyard[] shipyardReference;
        /// <summary>
        /// Six orbit slots once generated; slots without a planet hold a Planet from the
        /// parameterless constructor, and code here tests exists before treating a slot as a
        /// planet.
        /// </summary>
        public List<Planet> planets;

        /// <summary>
        /// Galaxy coordinates; they seed the generation Random and give the distance used by
        /// UpdatePropaganda.
        /// </summary>
        public Vector3 StarPosition;
        public Vector3 projectedPosition;

        /// <summary>
        /// One flag per race. The constructor sizes it to Level.races when that list exists,
        /// otherwise to a single entry set to true.
        /// </summary>
        public bool[] visited;

        public Color starColour;
        public int nebulaColour;
        public int nebulaNumber;
        /// <summary>
        /// This star's number, compared with fleets' startStar and destinationStar and passed to
        /// shipyards and DeclareSystemOffLimits.
        /// </summary>
        public int starNumber;
        public string name;
        public string riftName;
        public float size;
        /// <summary>
        /// Per-star Random, reseeded from the star position by Generate, GenerateHomeWorld and
        /// GenerateOrion; later callers such as MakeCompatibleWith continue its sequence.
        /// </summary>
        public Random rand;
        public float distFromCamera;

        /// <summary>
        /// Count of planets rolled by Generate, less those removed by the per-class destruction
        /// tables; the other methods in this class do not update it.
        /// </summary>
        public int numberOfPlanets;

        /// <summary>
        /// One of the class constants above, taken from the constructor's colour argument.
        /// </summary>
        public int spectralClass;

        public VertexPositionColor[][] orbits;
        short[] orbitindices;

        /// <summary>
        /// Set once a layout exists; Generate returns immediately while it is true, and
        /// MakeCompatibleWith generates first when it is false.
        /// </summary>
        public bool generated;
        public bool temporalRift;

        public int minPlanets;

        public Special special;

        public int wormhole;
        public bool unstableWormhole;

        public bool homeworld;

        /// <summary>
        /// Morale penalty per race from enemy propaganda reaching this star. The constructor gives
        /// it 20 entries; UpdatePropaganda replaces it with one entry per race.
        /// </summary>
        public int[] moraleDecreaseFromPropaganda;

        public string territory = "Unclaimed";
        /// <summary>
        /// Race that claimed the system, or -1. Set by Claim and by a homeworld loaded from a cache
        /// file.
        /// </summary>
        public int starClaim = -1;

        Star()
        {

        }

        /// <summary>
        /// Sets spectral class, colour and display size. Red giants and bright blue stars are drawn
        /// at double size and neutron stars lose a third, so a size of 3.0 becomes 2.0. A colour
        /// value outside 0 to 9 leaves starColour at its default. No planets are created here;
        /// Generate or a homeworld method does that later.
        /// </summary>
        public Star(int colour, float x, float y, float z, float starSize, int index)
        {
            starClaim = -1;
            nebulaColour = -1;
            nebulaNumber = -1;

            starNumber = index;
            size = starSize;
            
            StarPosition = new Vector3(x, y, z);

            spectralClass = colour;

            // Generate assigns starColour again from the same class, with a lighter shade for red
            // giants, so these colours hold only until the system is generated.
            if (spectralClass == RedGiantStar)
            {
                starColour = new Color(128, 64, 64);
                size *= 2;
            }
            else if (spectralClass == RedStar)
            {
                starColour = new Color(255, 176, 176);
            }
            else if (spectralClass == OrangeRedStar)
            {
                starColour = new Color(255, 170, 128);
            }
            else if (spectralClass == OrangeStar)
            {
                starColour = new Color(255, 200, 128);
            }
            else if (spectralClass == YellowStar)
            {
                starColour = new Color(255, 225, 148);
            }
            else if (spectralClass == WhiteStar)
            {
                starColour = new Color(255, 255, 255);
            }
            else if (spectralClass == BlueStar)
            {
                starColour = new Color(128, 128, 255);
            }
            else if (spectralClass == BrightBlueStar)
            {
                starColour = new Color(178, 178, 255);
                size *= 2;
            }
            else if (spectralClass == NeutronStar)
            {
                starColour = new Color(255, 255, 255);
                size -= size / 3;
            }
            else if (spectralClass == BlackHole)
            {
                starColour = new Color(0, 0, 0);
            }

            // Before races exist, a single visited entry marked true is used.
            if (Level.races != null)
            visited = new bool[Level.races.Count];
            else
            {
                visited = new bool[1];
                visited[0] = true;
            }

            wormhole = -1;
            special = null;
            moraleDecreaseFromPropaganda = new int[20];
            for (int loop = 0; loop < 20; loop++)
                moraleDecreaseFromPropaganda[loop] = 0;
        }

        /// <summary>
        /// Frees every name so the next galaxy can draw from the whole pool; names already stored
        /// on stars are unaffected.
        /// </summary>
        public static void ResetNameUsage()
        {
            Star.NameTaken = new bool[Star.Names.Length];
        }

        public static void Initialise()
        {
           
            ResetNameUsage();
        }

        /// <summary>
        /// Recomputes stats for colonised planets. A negative raceOverride covers every owner,
        /// otherwise only planets owned by that race; planets that do not exist or have no colonies
        /// are skipped.
        /// </summary>
        public void UpdateStats(int raceOverride)
        {
            foreach (Planet p in planets)
            {
                if (p.owner == raceOverride || raceOverride < 0)
                    if (p.exists && p.colonies.Count > 0)
                    {
                        p.UpdateStats();
                    }
            }
        }

        /// <summary>
        /// Same filter as UpdateStats, but refreshes each planet's per-turn space income instead.
        /// </summary>
        public void UpdateSpaceMoneyPerTurn(int raceOverride)
        {
            foreach (Planet p in planets)
            {
                if (p.owner == raceOverride || raceOverride < 0)
                    if (p.exists && p.colonies.Count > 0)
                    {
                        p.UpdateSpaceMoneyPerTurn();
                    }
            }
        }

        /// <summary>
        /// Rebuilds the per-race morale penalty from scratch by scanning every planet in the
        /// galaxy. Each owned building with a propaganda amount counts when this star lies within
        /// its range, and its amount is added for every race that is neither its owner nor allied
        /// to it; buildings at this star are at distance 0. Example with three races: amount 2,
        /// range 100, 80 units away, owner race 0, race 1 allied to 0, so race 2 gains 2 and races
        /// 0 and 1 nothing.
        /// </summary>
        public void UpdatePropaganda()
        {
            // A new array each call, so penalties never carry over from the previous turn.
            moraleDecreaseFromPropaganda = new int[Level.races.Count];

            for (int loop = 0; loop < Level.galaxy.stars.Count; loop++)
                for (int planet = 0; planet < Level.galaxy.stars[loop].planets.Count; planet++)
                {
                    Planet p = Level.galaxy.stars[loop].planets[planet];
                    if (p != null && p.exists && p.owner >= 0)
                        for (int inf = 0; inf < p.infrastructure.Count; inf++)
                            if (p.infrastructure[inf].building.propagandaAmount > 0)
                                if (Vector3.Distance(this.StarPosition, Level.galaxy.stars[loop].StarPosition) <= p.infrastructure[inf].building.propagandaRange)
                                {
                                    for (int r = 0; r < Level.races.Count; r++)
                                        if (r != p.owner && !Level.RacesHaveAlliance(p.owner, r))
                                            this.moraleDecreaseFromPropaganda[r] += p.infrastructure[inf].building.propagandaAmount;
                                }
                }
        }

        /// <summary>
        /// Builds the Revenant home system. Without a Revenant race it is an ordinary Generate.
        /// Otherwise it generates the layout, fixes the homeworld in slot 3, fills it from a
        /// randomly chosen .pln file or from MakeRevenantHomeworld, passes every other existing
        /// planet to DestroyPlanet with the AsteroidField type, and renames the planets.
        /// </summary>
        internal void GenerateOrion()
        {

            if (Level.revenants == null)
            {
                this.Generate(-1, false);
                    
            }
            else
            {
                // Seed mixes the truncated coordinates with the hash of Shared.seed. Unless the
                // star is already generated, Generate reseeds rand from the coordinates alone, so
                // the file pick below follows Generate's sequence.
                int planetSeed = (int)this.StarPosition.Y + ((int)this.StarPosition.X * 1404) + ((int)this.StarPosition.Z * 1236780) + Shared.seed.GetHashCode();
                this.rand = new Random(planetSeed);

                planets = new List<Planet>();
                
                this.Generate(-1, false);

                // Draws another name from the shared pool, which is marked taken as well.
                this.name = GenerateName();

                int planet = 3;

                Level.revenants.homePlanet = planet;
                Level.revenants.homeSystem = this.starNumber;

                string folder = "Content/Races/Revenants/Homeworlds/";
                // One file is picked from this folder with the star's rand; if the folder holds no
                // .pln files, no file is picked here.
                List<string> files = new List<string>(System.IO.Directory.GetFiles(folder, "*.pln"));
                string file = "";
                if (files.Count > 0)
                {

                    int pick = rand.Next(0, files.Count);
                    file = files[pick];
                }

                string file2 = System.IO.Path.GetFileName(file);

                // Slot 3 is replaced outright, whatever Generate rolled there, by an unowned
                // Barren planet of size 100 seeded from the chosen file name.
                planets[planet] = new Planet(file2.GetHashCode(), -1, Planet.EnvironmentType.Barren, 100, planet, this);
                // With the cache enabled the homeworld comes from the file, and the homeworld,
                // cloaked and ownership fields are set after loading, overriding whatever the file
                // held.
                if (GameOptions.usePlanetCache)
                {
                    PlanetCacheSystem.LoadCacheFile(planets[planet], file, Level.races.Count, Level.revenants.number, Level.revenants.homePlanetName);
                    planets[planet].Homeworld = true;
                    planets[planet].cloaked = true;
                    planets[planet].owner = -1;
                    planets[planet].originalOwner = -1;
                }
                else
                    planets[planet].MakeRevenantHomeworld();
                planets[planet].name = Level.revenants.homePlanetName;

                for (int loop = 0; loop < this.planets.Count; loop++)
                    if (this.planets[loop].exists && loop != planet)
                    {
                        planets[loop].DestroyPlanet(1, 0, "", Planet.EnvironmentType.AsteroidField);
                    }

                // Roman numerals up to VI go to existing, uncloaked, non-asteroid slots in orbit
                // order; the counter advances only for slots that get a numeral.
                int numberPlanets = 1;
                for (int loop = 0; loop < this.planets.Count; loop++)
                    if (this.planets[loop].exists && !planets[loop].cloaked && this.planets[loop].environmentType != Planet.EnvironmentType.AsteroidField)
                    {

                        planets[loop].name = "Unnamed";
                        if (numberPlanets == 1)
                            planets[loop].name = this.name + " I";
                        if (numberPlanets == 2)
                            planets[loop].name = this.name + " II";
                        if (numberPlanets == 3)
                            planets[loop].name = this.name + " III";
                        if (numberPlanets == 4)
                            planets[loop].name = this.name + " IV";
                        if (numberPlanets == 5)
                            planets[loop].name = this.name + " V";
                        if (numberPlanets == 6)
                            planets[loop].name = this.name + " VI";

                        numberPlanets++;
                    }
                // The homeworld ends with the Revenant home planet name whatever the numbering
                // loop gave it.
                this.planets[planet].name = Level.revenants.homePlanetName;

                generated = true;
            }
        }

        /// <summary>
        /// Lays out a race's home system: reseeds rand, picks the homeworld slot, runs Generate
        /// with six planets, builds the homeworld, removes two other slots, renames the system and
        /// planets, hands AI races' homeworlds to the planet AI, and makes sure an asteroid field
        /// exists. Generate returns at once on a star already marked generated, leaving planets as
        /// the empty list created here, so the star must not be generated yet.
        /// </summary>
        public void GenerateHomeWorld(int raceNum, Level.EmpireAge empireAge, bool tutorialSetup)
        {
            var race = Level.races[raceNum];
            // Same seed formula as GenerateOrion: truncated coordinates mixed with the hash of
            // Shared.seed.
            int planetSeed = (int)this.StarPosition.Y + ((int)this.StarPosition.X * 1404) + ((int)this.StarPosition.Z * 1236780) + Shared.seed.GetHashCode();
            this.rand = new Random(planetSeed);

            planets = new List<Planet>();

            // raceNum must be within visited, which was sized to the race count when the star was
            // constructed.
            this.visited[raceNum] = true;

            // Random.Next excludes its upper bound, so the default homeworld is slot 2, 3 or 4; a
            // non-negative homeworldOrbit on the race replaces it, and the tutorial forces slot 3
            // below.
            int planet = rand.Next(2, 5);

            if(Level.races[raceNum].homeworldOrbit >= 0)
            {
                planet = Level.races[raceNum].homeworldOrbit;
            }

            // Six planets fill every slot; races with manual planet creation bypass the planet
            // cache.
            this.Generate(6, race.manualPlanetCreation);

            this.name = GenerateName();

            Level.races[raceNum].Update();

            if (tutorialSetup)
            {
                planet = 3;
            }
            race.homePlanet = planet;

            if (tutorialSetup)
            {
                planets[planet] = new Planet(planetSeed + 101, raceNum, race.homePlanetType, race.homePlanetSize, planet, this);
                planets[planet].LoadImages(null, null);
                planets[planet].MakeHomeworld(race, empireAge);
            }
            else
            {
                // Passing raceNum != Level.myRace gives every race except the local player's an AI
                // governor when the homeworld comes from the cache.
                LoadHomeworldFromCache(raceNum, empireAge, race, planetSeed, planet, raceNum != Level.myRace);
            }
            // The system takes the race's home system name; the pool name drawn above stays marked
            // taken.
            this.name = Level.races[raceNum].homeSystemName;
           

            // Two distinct slots other than the homeworld are removed by clearing exists. The
            // retry loops always finish, because six slots leave at least four candidates for each
            // pick.
            int otherplanet1 = rand.Next(0, 6);
            while (otherplanet1 == planet)
                otherplanet1 = rand.Next(0, 6);

            int otherplanet2 = rand.Next(0, 6);
            while (otherplanet2 == planet || otherplanet2 == otherplanet1)
                otherplanet2 = rand.Next(0, 6);

            planets[otherplanet1].exists = false;
            planets[otherplanet2].exists = false;

            // Tutorial layout: slot 5 gets a second planet of the homeworld's type and size, and
            // each other slot that still exists is rebuilt with a fixed type and size.
            if (tutorialSetup)
            {
                int p6 = 5;
                // Spawn new planets in the set locations
                planets[p6] = new Planet(planetSeed + 154, -1, race.homePlanetType, race.homePlanetSize, p6, this);
                planets[p6].parentStar = this;
                if (planet != 0 && planets[0].exists && p6 != 0)
                    planets[0] = new Planet(planetSeed + 111, -1, Planet.EnvironmentType.Molten, 25, 0, this);
                if (planet != 1 && planets[1].exists && p6 != 1)
                    planets[1] = new Planet(planetSeed + 222, -1, Planet.EnvironmentType.Molten, 50, 1, this);
                if (planet != 2 && planets[2].exists && p6 != 2)
                    planets[2] = new Planet(planetSeed + 333, -1, Planet.EnvironmentType.Toxic, 75, 2, this);
                if (planet != 3 && planets[3].exists && p6 != 3)
                    planets[3] = new Planet(planetSeed + 444, -1, Planet.EnvironmentType.Toxic, 52, 3, this);
                if (planet != 4 && planets[4].exists && p6 != 4)
                    planets[4] = new Planet(planetSeed + 555, -1, Planet.EnvironmentType.Barren, 44, 4, this);
                if (planet != 5 && planets[5].exists && p6 != 5)
                    planets[5] = new Planet(planetSeed + 666, -1, Planet.EnvironmentType.Barren, 88, 5, this);
            }

            // Numerals count only existing, uncloaked, non-asteroid slots: with such planets in
            // slots 0, 2 and 3 they become I, II and III.
            int numberPlanets = 1;
            for (int loop = 0; loop < this.planets.Count; loop++)
                if (this.planets[loop].exists && !planets[loop].cloaked && this.planets[loop].environmentType != Planet.EnvironmentType.AsteroidField)
                {

                    planets[loop].name = "Unnamed";
                    if (numberPlanets == 1)
                        planets[loop].name = this.name + " I";
                    if (numberPlanets == 2)
                        planets[loop].name = this.name + " II";
                    if (numberPlanets == 3)
                        planets[loop].name = this.name + " III";
                    if (numberPlanets == 4)
                        planets[loop].name = this.name + " IV";
                    if (numberPlanets == 5)
                        planets[loop].name = this.name + " V";
                    if (numberPlanets == 6)
                        planets[loop].name = this.name + " VI";

                    numberPlanets++;
                }
            this.planets[planet].name = Level.races[raceNum].homePlanetName;

            generated = true;

            // AI-controlled races get a planet AI on the homeworld, and every map square of it is
            // scouted for that race.
            if (Level.races[raceNum].galaxyAI != null)
            {
                planets[planet].PutAIInControl(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
                // scout every square of the homeworld
                for (int loop = 0; loop < planets[planet].map.Length; loop++)
                {
                    planets[planet].CompleteScoutMission(loop, null, raceNum);
                }
            }


            // If the system has no asteroid field but has an empty slot, one empty slot chosen at
            // random becomes an asteroid field.
            int numberOfAsteroidFields = 0;
            List<int> nonExistPlanets = new List<int>();
            for (int loop = 0; loop < planets.Count; loop++)
            {
                if (planets[loop].environmentType == Planet.EnvironmentType.AsteroidField)
                    numberOfAsteroidFields++;
                if (!planets[loop].exists)
                    nonExistPlanets.Add(loop);
            }
            if(numberOfAsteroidFields == 0 && nonExistPlanets.Count > 0)
            {
                // Size roll: Next(20, 130) gives 20 to 129, plus 25 per size-modifier step of the
                // spectral class, clamped to 26..125. A roll of 110 with modifier +1 gives 135,
                // cut to 125; a roll of 20 with modifier -1 gives -5, raised to 26.
                int sizeClass = Math.Max(Math.Min(rand.Next(20, 130) + (Galaxy.StarPlanetSizeModifiers[this.spectralClass] * 25), 125), 26);
                int index = nonExistPlanets[rand.Next(0, nonExistPlanets.Count)];
                planets[index] = new Planet(planetSeed + index, -1, Planet.EnvironmentType.AsteroidField, sizeClass, index, this);
                planets[index].planetCacheFile = "";
            }
        }

        /// <summary>
        /// Fills slot planet1 with the race's homeworld. When a cache file is used, the loaded
        /// planet loses its governor, leader and reserved metal, loses buildings tied to ship
        /// designs the race lacks, gets its map and stats refreshed, optionally gains a
        /// maintenance-mode AI governor, and the star is claimed for the race. The fresh-generation
        /// path leaves starClaim unchanged.
        /// </summary>
        public void LoadHomeworldFromCache(int raceNum, Level.EmpireAge empireAge, Race race, int seed, int planet1, bool assignAI)
        {

            string file = Planet.PickHomeworldCacheFile(race.name, rand);

            // Without a cache file, for the player at PreWarp, or for manually created races, the
            // homeworld is generated fresh. Otherwise it is loaded from a cache.
            if (file == null || file.Length == 0 || (empireAge == Level.EmpireAge.PreWarp && race.number == Level.myRace) || race.manualPlanetCreation)
            {
                planets[planet1] = new Planet(seed + 101, raceNum, race.homePlanetType, race.homePlanetSize, planet1, this);
                planets[planet1].LoadImages(null, null);
                planets[planet1].MakeHomeworld(race, empireAge);
            }
            else
            {
                // Built with the same seed, type and size as the fresh path before the cache file
                // fills it in.
                planets[planet1] = new Planet(seed + 101, raceNum, race.homePlanetType, race.homePlanetSize, planet1, this);
                PlanetCacheSystem.LoadCacheFile(planets[planet1], file, Level.races.Count, raceNum, Level.races[raceNum].homePlanetName);
                planets[planet1].Homeworld = true;

                planets[planet1].planetCacheFile = file;
                planets[planet1].aiGovernor = null;
                planets[planet1].metalReserved = 0;

                planets[planet1].leader = null;




                // A building that lists ships in shipInFleetCombat survives only if every listed
                // name matches one of the race's designs, by entry name or by its design's ship
                // name; with no designs at all, any such building goes. Removals are collected
                // first and demolished after the scan, so the infrastructure list is not changed
                // while it is being walked.
                List<Infrastructure> buildingsDestroyed = new List<Infrastructure>();
                for (int i = 0; i < planets[planet1].infrastructure.Count; i++)
                {
                    bool hasRequiredShip = true;
                    if (planets[planet1].infrastructure[i].building.shipInFleetCombat != null && planets[planet1].infrastructure[i].building.shipInFleetCombat.Count > 0)
                    {
                        for (int j = 0; j < planets[planet1].infrastructure[i].building.shipInFleetCombat.Count; j++)
                        {
                            string name = planets[planet1].infrastructure[i].building.shipInFleetCombat[j];

                            if (race.shipDesigns == null || race.shipDesigns.Count == 0)
                                hasRequiredShip = false;
                            else
                            {
                                bool found = false;
                                for (int k = 0; k < race.shipDesigns.Count; k++)
                                {
                                    if (race.shipDesigns[k].name == name || race.shipDesigns[k].shipDesign.shipName == name)
                                        found = true;
                                }
                                if (!found)
                                    hasRequiredShip = false;
                            }
                        }
                    }

                    if (!hasRequiredShip)
                        buildingsDestroyed.Add(planets[planet1].infrastructure[i]);
                }
                for (int loop = 0; loop < buildingsDestroyed.Count; loop++)
                    planets[planet1].DemolishInfrastructureInSquare(buildingsDestroyed[loop].sq);

                // Refreshed after the demolitions so the map and stats match the remaining
                // buildings.
                planets[planet1].UpdateMap(false);
                planets[planet1].UpdateStats();

                if (assignAI)
                {
                    planets[planet1].aiGovernor = new PlanetAI(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
                    planets[planet1].aiGovernor.maintenanceMode = true;
                    planets[planet1].aiGovernor.SetPlanet(planets[planet1]);
                }

                starClaim = raceNum;


            }

        }
        /// <summary>
        /// Rolls the planet layout into six slots, returning at once if the star is already
        /// generated. Most rolls come from a Random seeded by the coordinates, but the
        /// asteroid-field chance at the end uses Shared.random and the name uses Level.random.
        /// numPlanetsOverride above 0 fixes the planet count; bypassCache forces seeded planets
        /// instead of cache files.
        /// </summary>
        public void Generate(int numPlanetsOverride, bool bypassCache)
        {
            if (generated)
                return;

            // Generate a seed for the randomiser based on the system's coordinates so the planets will always be the same for every game
            int planetSeed = (int)this.StarPosition.X + ((int)this.StarPosition.Y * 1000) + ((int)this.StarPosition.Z * 1000000);
            // Coordinates truncate toward zero: (12.7, 3.2, -1.9) gives 12 + 3 * 1000 + (-1) *
            // 1000000 = -996988.
            this.rand = new Random(planetSeed);

            planets = new List<Planet>();

            // Reallocated with one entry per race, dropping any shipyard references held before.
            this.shipyardReference = new Shipyard[Level.races.Count];

            // Takes a name from the shared pool even when a caller renames the system afterwards.
            this.name = GenerateName();

            int maxPlanets = Galaxy.StarMaxPlanets[this.spectralClass];
            int minPlanets = Galaxy.StarMinPlanets[this.spectralClass];
            int mineralModifier = Galaxy.StarMineralModifiers[this.spectralClass];
            int planetChance = Galaxy.StarPlanetChance[this.spectralClass];

            // Starts at the class minimum and rolls once per possible extra planet. Next(0, 101)
            // yields 0 to 100, so a planetChance of 50 passes on 50 of 101 values; with minimum 2
            // and maximum 5 there are three rolls and a result of 2 to 5.
            int numPlanets = minPlanets;
            for (int loop = 0; loop < maxPlanets - minPlanets; loop++)
            {
                if (rand.Next(0, 101) < planetChance)
                    numPlanets++;
            }

            // The override replaces the count, but the rolls above have already advanced rand, so
            // every later roll is the same as without an override.
            if (numPlanetsOverride > 0)
                numPlanets = numPlanetsOverride;

            // Resets the colour from the spectral class; for red giants this differs from the
            // constructor's shade.
            if (spectralClass == RedGiantStar)
            {
                starColour = new Color(176, 96, 96);
            }
            else if (spectralClass == RedStar)
            {
                starColour = new Color(255, 176, 176);
            }
            else if (spectralClass == OrangeRedStar)
            {
                starColour = new Color(255, 170, 128);
            }
            else if (spectralClass == OrangeStar)
            {
                starColour = new Color(255, 200, 128);
            }
            else if (spectralClass == YellowStar)
            {
                starColour = new Color(255, 225, 148);
            }
            else if (spectralClass == WhiteStar)
            {
                starColour = new Color(255, 255, 255);
            }
            else if (spectralClass == BlueStar)
            {
                starColour = new Color(128, 128, 255);
            }
            else if (spectralClass == BrightBlueStar)
            {
                starColour = new Color(178, 178, 255);
            }
            else if (spectralClass == NeutronStar)
            {
                starColour = new Color(255, 255, 255);
            }
            else if (spectralClass == BlackHole)
            {
                starColour = new Color(0, 0, 0);
            }

            numberOfPlanets = 0;
            //gen planets
            int numberAsteroidPlanets = 0;
            int numGeneratedPlanets = 0;

            List<bool> gotAPlanet = new List<bool>();
            this.planets = new List<Planet>();

            // Six placeholder slots first, so any slot from 0 to 5 can be indexed below.
            for (int loop = 0; loop < 6; loop++)
            {
                this.planets.Add(new Planet());
                gotAPlanet.Add(false);
            }

            // Picks numPlanets distinct slots by retrying random picks. The loop ends only when
            // enough unused slots exist, so numPlanets has to be 6 or less.
            while (numGeneratedPlanets < numPlanets)
            {
                int position = rand.Next(0, 6);
                if (!gotAPlanet[position])
                {
                    gotAPlanet[position] = true;
                    numGeneratedPlanets++;
                }
            }

            int numVisiblePlanets = 0;

            for (int loop = 0; loop < 6; loop++)
            {
                if (gotAPlanet[loop])
                {
                    // Each orbit has its own cumulative probability table in
                    // Galaxy.PlanetProbabilities. Results 0 to 9 map to the types below; any other
                    // result leaves Gaia.
                    int type = Galaxy.RollCumulativeProbability(Galaxy.PlanetProbabilities[loop], rand);

                    Planet.EnvironmentType envType = Planet.EnvironmentType.Gaia;
                    if (type == 0)
                        envType = Planet.EnvironmentType.Molten;
                    if (type == 1)
                        envType = Planet.EnvironmentType.Barren;
                    if (type == 2)
                        envType = Planet.EnvironmentType.Toxic;
                    if (type == 3)
                        envType = Planet.EnvironmentType.Desert;
                    if (type == 4)
                        envType = Planet.EnvironmentType.Arid;
                    if (type == 5)
                        envType = Planet.EnvironmentType.Terran;
                    if (type == 6)
                        envType = Planet.EnvironmentType.Swamp;
                    if (type == 7)
                        envType = Planet.EnvironmentType.Ocean;
                    if (type == 8)
                        envType = Planet.EnvironmentType.Tundra;
                    if (type == 9)
                        envType = Planet.EnvironmentType.Ice;

                    // EnvironmentShift can then move the type according to the spectral class,
                    // using the same rand.
                    envType = (Planet.EnvironmentType)Galaxy.EnvironmentShift((int)envType, this.spectralClass, rand);

                    // Clamps the roll to 0..4 and adds 1, giving 1 to 5. The roll advances rand,
                    // so removing it would change every later roll for this star.
                    int numMinerals = Math.Min(Math.Max(rand.Next(0, 5 + mineralModifier), 0), 4) + 1;

                    int sizeClass = Math.Max(Math.Min(rand.Next(20, 130) + (Galaxy.StarPlanetSizeModifiers[this.spectralClass] * 25), 125), 26);

                    if (envType == Planet.EnvironmentType.Gaia ||
                        envType == Planet.EnvironmentType.Terran ||
                        envType == Planet.EnvironmentType.Ocean ||
                        envType == Planet.EnvironmentType.Arid ||
                        envType == Planet.EnvironmentType.Desert ||
                        envType == Planet.EnvironmentType.Swamp ||
                        envType == Planet.EnvironmentType.Tundra ||
                        envType == Planet.EnvironmentType.Ice)
                    {

                        numberAsteroidPlanets++;
                    }




                    // The cache is consulted only when no tutorials are loaded, the star has no
                    // special, the option is on and the caller did not bypass it; if no file
                    // matches, the planet is seeded from the star as usual.
                    if ((TutorialPopup.tutorials == null || TutorialPopup.tutorials.Count == 0) && this.special == null && GameOptions.usePlanetCache && !bypassCache)
                    {
                        // Search key: sizeClass / 25 clamped to 1..5, plus Level.planetSize. A
                        // sizeClass of 80 gives 3; with planetSize 1 the key is 4.
                        int cacheSearchParameter = Math.Min(Math.Max(1, sizeClass / 25), 5);
                        cacheSearchParameter += Level.planetSize;

                        string file = Planet.PickCacheFile(envType, cacheSearchParameter, rand);

                        if (file != null && file.Length > 0)
                        {
                            string name = System.IO.Path.GetFileName(file);

                            // A cached planet is seeded from its file name's hash rather than from
                            // the star seed plus slot.
                            planets[loop] = new Planet(name.GetHashCode(), -1, envType, sizeClass, loop, this);
                            planets[loop].planetCacheFile = file;
                            planets[loop].generated = false;
                        }
                        else
                            planets[loop] = new Planet(planetSeed + loop, -1, envType, sizeClass, loop, this);
                    }
                    else
                        planets[loop] = new Planet(planetSeed + loop, -1, envType, sizeClass, loop, this);

                    // numVisiblePlanets counts every rolled slot, including cloaked or asteroid
                    // ones that receive no numeral, so numerals here can skip: if slot 1 is an
                    // asteroid field and slot 3 a Terran world, the Terran world is named II.
                    // RenumberPlanets counts only named slots.
                    numVisiblePlanets++;

                    this.planets[loop].name = "Unnamed";
                    if (this.planets[loop].exists && !planets[loop].cloaked &&  this.planets[loop].environmentType != Planet.EnvironmentType.AsteroidField)
                    {
                        if (numVisiblePlanets == 1)
                            this.planets[loop].name = this.name + " I";
                        if (numVisiblePlanets == 2)
                            this.planets[loop].name = this.name + " II";
                        if (numVisiblePlanets == 3)
                            this.planets[loop].name = this.name + " III";
                        if (numVisiblePlanets == 4)
                            this.planets[loop].name = this.name + " IV";
                        if (numVisiblePlanets == 5)
                            this.planets[loop].name = this.name + " V";
                        if (numVisiblePlanets == 6)
                            this.planets[loop].name = this.name + " VI";
                    }
                    numberOfPlanets++;
                }

            }

            // Per-class flags in Galaxy then clear planets from specific orbits; each removal
            // lowers numberOfPlanets.
            if (this.planets[0].exists && Galaxy.StarPlanetPlanet1Destruction[this.spectralClass])
            {
                planets[0] = new Planet();
                numberOfPlanets--;
            }

            if (this.planets[1].exists && Galaxy.StarPlanetPlanet2Destruction[this.spectralClass])
            {
                planets[1] = new Planet();
                numberOfPlanets--;
            }
            if (this.planets[2].exists && Galaxy.StarPlanetPlanet3Destruction[this.spectralClass])
            {
                planets[2] = new Planet();
                numberOfPlanets--;
            }
            if (this.planets[3].exists && Galaxy.StarPlanetPlanet4Destruction[this.spectralClass])
            {
                planets[3] = new Planet();
                numberOfPlanets--;
            }
            if (this.planets[4].exists && Galaxy.StarPlanetPlanet5Destruction[this.spectralClass])
            {
                planets[4] = new Planet();
                numberOfPlanets--;
            }
            if (this.planets[5].exists && Galaxy.StarPlanetPlanet6Destruction[this.spectralClass])
            {
                planets[5] = new Planet();
                numberOfPlanets--;
            }

            // Each empty slot from 1 to 5 (never slot 0) has a 30% chance of an asteroid field.
            // The chance comes from Shared.random rather than the star's seeded rand, so it is not
            // tied to the star's seed, while the size still comes from this.rand. The local rand
            // hides the field, hence this.rand below.
            for (int loopuk2 = 1; loopuk2 < 6; loopuk2++)
            {
                if (!planets[loopuk2].exists)
                {
                    var rand = Shared.random.NextDouble();

                    if (rand < 0.3)
                    {
                        int sizeClass = Math.Max(Math.Min(this.rand.Next(20, 130) + (Galaxy.StarPlanetSizeModifiers[this.spectralClass] * 25), 125), 26);

                        planets[loopuk2] = new Planet(planetSeed + loopuk2, -1, Planet.EnvironmentType.AsteroidField, sizeClass, loopuk2, this);
                        planets[loopuk2].planetCacheFile = "";
                    }
                }
            }


            generated = true;
        }

        /// <summary>
        /// Records race as claimant and tells every AI race except the local player's to treat the
        /// system as off-limits; the claiming race itself is included when it is AI-controlled.
        /// </summary>
        internal void Claim(int race)
        {
            starClaim = race;

            for (int loop = 0; loop < Level.races.Count; loop++)
                if (loop != Level.myRace && Level.races[loop].galaxyAI != null)
                {
                    Level.races[loop].DeclareSystemOffLimits(this.starNumber);
                }
        }
        
        /// <summary>
        /// Position of a planet relative to its star at a given time, or zero when planets is null
        /// or the slot is empty. The horizontal ellipse is cos and sin of the phase, shifted by
        /// orbitOffsetX and orbitOffsetY in thousandths and scaled by distanceFromSun and star
        /// size, with X shortened to 95%; height is cos times orbitAxialTilt / 120, scaled by star
        /// size only. At time 0 the phase is 90, so height is 0 and Z is (1 + orbitOffsetY / 1000)
        /// * distanceFromSun * size.
        /// </summary>
        public Vector3 GetPositionOfPlanet(float time, int planet)
        {
            if (this.planets == null || !this.planets[planet].exists)
                return Vector3.Zero;

            float planetOrbit = GetPhase(time, planet);

            double xPos = Math.Cos(planetOrbit * (Math.PI / 180)) + (this.planets[planet].orbitOffsetX / 1000.0f);
            // Named zPos but used as the Vector3 Y (height) below; yPos likewise becomes the Z
            // component.
            double zPos = Math.Cos(planetOrbit * (Math.PI / 180)) * (this.planets[planet].orbitAxialTilt / 120.0);
            double yPos = Math.Sin(planetOrbit * (Math.PI / 180)) + (this.planets[planet].orbitOffsetY / 1000.0f);

            Vector3 loc = new Vector3((float)xPos * this.planets[planet].distanceFromSun * this.size * 0.95f, (float)zPos * this.size, (float)yPos * this.planets[planet].distanceFromSun * this.size);

            return loc;
        }

        /// <summary>
        /// Orbit angle in degrees, the same for every existing planet at a given time: 360 * (time
        /// + 0.25) mod 360. Time 0 gives 90 and time 0.5 gives 270; C# % keeps the sign, so time
        /// -0.5 gives -90.
        /// </summary>
        public float GetPhase(float time, int planet)
        {
            if (!this.planets[planet].exists)
                return 0;

            float planetOrbit = (((360 * (time + 0.25f)) % 360));

            return planetOrbit;
        }
        
        /// <summary>
        /// Picks a random free index with Level.random, marks it taken and returns that name. After
        /// about 100 draws that all land on taken names it returns "Unnamed" without marking
        /// anything, so a crowded pool can yield unnamed stars.
        /// </summary>
        static string GenerateName()
        {
            int loopCount = 0;
            int index = Level.random.Next(0, NameTaken.Length);
            while (NameTaken[index])
            {
                index = Level.random.Next(0, NameTaken.Length);
                loopCount++;
                if (loopCount == 100)
                    return "Unnamed";
            }

            NameTaken[index] = true;

            return Names[index];
        }
        
        /// <summary>
        /// Advances the system by one turn. Each colonised planet takes a turn unless temporally
        /// frozen, in which case one frozen turn is used up instead; an acceleration turn adds a
        /// second turn even while frozen. Planets that do not exist or have no colonies go through
        /// Disown. Shipyards are rebuilt only when some planet here is owned, and stationary fleets
        /// bound for this star refill when their owner has a shipyard here and there is no temporal
        /// rift.
        /// </summary>
        internal void TakeTurn()
        {
            bool checkSpaceStation = false;
            foreach (Planet p in planets)
            {
                if (p.exists && p.colonies != null && p.colonies.Count > 0)
                {
                    if (p.temporalFreeze > 0)
                    {                        
                        p.temporalFreeze--;
                    }
                    else
                    {
                        p.TakeTurnAsync();
                    }

                    if (p.temporalAcceleration > 0)
                    {                        
                        p.temporalAcceleration--;
                        p.TakeTurnAsync();
                    }
                }
                else
                    p.Disown();

                if (p.exists && p.surveyShipInOrbit != null)
                {
                    p.ScanFromOrbit();
                }
                if (p.exists && p.updated)
                    p.Update();

                if(p.exists && p.owner >= 0)
                {
                    checkSpaceStation = true;
                }
            }

            if (checkSpaceStation)
                FindShipyard();

            // see if any ships at this star should be repaired
            for (int loop = 0; loop < Level.fleets.Count; loop++)
                if (!Level.fleets[loop].moving && Level.fleets[loop].destinationStar == this.starNumber)
                    if (!this.temporalRift)
                        if (this.shipyardReference != null && this.shipyardReference.Length > Level.fleets[loop].owner && this.shipyardReference[Level.fleets[loop].owner] != null)
                        {
                            Level.fleets[loop].RefillAtStarbase();
                        }
        }

        /// <summary>
        /// Rebuilds shipyardReference from buildings on owned planets. Buildings with hasShipyard
        /// get a Shipyard on first sight; per race the base rates are summed and the shipyard with
        /// the highest base rate becomes the reference, whose buildRate is then that sum times a
        /// multiplier plus a flat bonus. Finally each race's previous reference hands its build
        /// queue, cost and metal to the new one.
        /// </summary>
        public void FindShipyard()
        {
            if (this.shipyardReference == null)
                this.shipyardReference = new Shipyard[Level.races.Count];

            // Keeps the previous references so their queues can be moved to whichever shipyard
            // wins this time.
            Shipyard[] buildQueues = new Shipyard[Level.races.Count];
            for (int loop = 0; loop < shipyardReference.Length; loop++)
            {
                if (shipyardReference[loop] != null)
                    buildQueues[loop] = shipyardReference[loop];
                shipyardReference[loop] = null;
            }

            List<Ship> newShipDesigns = new List<Ship>();

            int[] baseBuildSpeed = new int[Level.races.Count];

            for (int loop = 0; loop < this.planets.Count; loop++)
                if (this.planets[loop].exists && this.planets[loop].owner >= 0)
                {
                    for (int loop2 = 0; loop2 < this.planets[loop].colonies.Count; loop2++)
                    {
                        List<Building> buildings = this.planets[loop].colonies[loop2].BuildingList(true, true);

                        for (int loop3 = 0; loop3 < buildings.Count; loop3++)
                        {
                            if (buildings[loop3].hasShipyard && buildings[loop3].shipyard == null)
                                buildings[loop3].shipyard = new Shipyard(this.starNumber, loop, this.planets[loop].owner, buildings[loop3].constructionSpeed);
                            if (buildings[loop3].shipyard != null)
                            {
                                baseBuildSpeed[this.planets[loop].owner] += buildings[loop3].shipyard.baseBuildRate;

                                buildings[loop3].shipyard.starNumber = this.starNumber;

                                // keep the shipyard with the highest base build rate
                                if (this.shipyardReference[this.planets[loop].owner] == null || this.shipyardReference[this.planets[loop].owner].baseBuildRate < buildings[loop3].shipyard.baseBuildRate)
                                    this.shipyardReference[this.planets[loop].owner] = buildings[loop3].shipyard;

                                if (buildings[loop3].shipInFleetCombat != null && buildings[loop3].shipInFleetCombat.Count > 0)
                                {
                                    for (int loop4 = 0; loop4 < buildings[loop3].shipInFleetCombat.Count; loop4++)
                                    {
                                        int raceno = this.planets[loop].owner;
                                        // When originalOwner is set, the design is looked up in
                                        // that race's designs instead of the planet owner's.
                                        if (buildings[loop3].originalOwner >= 0)
                                            raceno = buildings[loop3].originalOwner;
                                        newShipDesigns.Add(Level.races[raceno].FindShipDesign(buildings[loop3].shipInFleetCombat[loop4]));

                                    }
                                }
                            }
                        }
                    }
                }


            for (int loop = 0; loop < Level.races.Count; loop++)
            {
                if (shipyardReference[loop] != null)
                {


                    // Both lock sections take ShipYardScreen.instance before any build queue;
                    // keeping one order for nested locks is what prevents lock-order deadlocks.
                    lock (ShipYardScreen.instance)
                    {
                        lock (shipyardReference[loop].buildQueue)
                        {
                            // This assignment is replaced at once by the sum of all this race's
                            // base rates at the star.
                            shipyardReference[loop].buildRate = shipyardReference[loop].baseBuildRate;
                            shipyardReference[loop].owner = loop;
                            shipyardReference[loop].buildRate = baseBuildSpeed[loop];
                            // Multiplier starts at 1.0 and gains 0.5 and 0.25 for the race perks,
                            // plus effectStrength / 100 for each accepted Shipyard council
                            // resolution when the race is a member. Example: summed base 30,
                            // multiplier 1.75 and flat bonus 5 give (int)52.5 = 52, then 57.
                            float shipyardMulti = 1.0f;

                            int flatShipyardBonus = 0;
                            if (Level.races[loop].enableShipyard50BuildRate)
                                shipyardMulti += 0.5f;
                            if (Level.races[loop].enableEducationConstruction)
                                shipyardMulti += 0.25f;

                            for (int loop2 = 0; loop2 < Level.races[loop].technology.Count; loop2++)
                            {
                                flatShipyardBonus += (int)Level.races[loop].technology[loop2].FetchStat(Technology.Stat.ShipyardBuildRate);
                            }
                            for (int loop3 = 0; loop3 < this.planets.Count; loop3++)
                            {
                                if (this.planets[loop3].exists && this.planets[loop3].owner == loop)
                                {
                                    if (this.planets[loop3].leader != null)
                                    {
                                        flatShipyardBonus += (int)this.planets[loop3].leader.FetchStat(PlanetLeader.PlanetLeaderStatType.shipyardBuildCapacity);
                                    }
                                }
                            }
                            if (Level.council.members.Contains(loop))
                            {
                                for (int loop2 = 0; loop2 < Level.council.resolutionsAccepted.Count; loop2++)
                                {
                                    if (Level.council.resolutionsAccepted[loop2].type == GalacticCouncil.CouncilResolution.ResolutionType.Shipyard)
                                    {
                                        shipyardMulti += Level.council.resolutionsAccepted[loop2].effectStrength / 100.0f;
                                    }
                                }
                            }

                            // The ShipyardExtension bonus sums modules over every design collected
                            // at this star, whichever race's buildings supplied it, and is added
                            // for each race with a shipyard here.
                            if (newShipDesigns != null)
                            {
                                for (int sd = 0; sd < newShipDesigns.Count; sd++)
                                {
                                    newShipDesigns[sd].shipDesign.UpdateStats(newShipDesigns[sd].owner);
                                    newShipDesigns[sd].UpdateModulesAndWeaponsAttached();
                                    newShipDesigns[sd].UpdateStats();
                                    for (int module = 0; module < newShipDesigns[sd].modules.Count; module++)
                                    {
                                        for (int idx = 0; idx < newShipDesigns[sd].modules[module].passiveEffect.Count; idx++)
                                        {
                                            if (newShipDesigns[sd].modules[module].passiveEffect[idx] == Module.PassiveEffect.ShipyardExtension)
                                                flatShipyardBonus += (int)(newShipDesigns[sd].modules[module].effectStrengthPassive[idx]);
                                        }
                                    }
                                }
                            }

                            // build speed multipliers
                            if (shipyardMulti > 0)
                                shipyardReference[loop].buildRate = (int)(shipyardReference[loop].buildRate * shipyardMulti);
                            // apply flat build speed bonus
                            if (flatShipyardBonus > 0)
                                shipyardReference[loop].buildRate += (int)flatShipyardBonus;
                        }

                    }


                }
            }

            // The new reference takes over the old queue, cost and metal, and every queued item is
            // regenerated against it. A race with no shipyard here this turn keeps no reference,
            // so its old queue is not carried anywhere.
            for (int loop = 0; loop < shipyardReference.Length; loop++)
                if (buildQueues[loop] != null && shipyardReference[loop] != null)
                {
                    lock (ShipYardScreen.instance)
                    {
                        lock (buildQueues[loop].buildQueue)
                        {
                            lock (shipyardReference[loop].buildQueue)
                            {
                                shipyardReference[loop].buildQueue = buildQueues[loop].buildQueue;
                                shipyardReference[loop].buildQueueCost = buildQueues[loop].buildQueueCost;
                                shipyardReference[loop].buildQueueMetal = buildQueues[loop].buildQueueMetal;

                                for (int idx = 0; idx < shipyardReference[loop].buildQueue.Count; idx++)
                                {
                                    shipyardReference[loop].buildQueue[idx].Regenerate();
                                }
                            }
                        }
                    }
                }
        }
        
        /// <summary>
        /// Does nothing when the manual infrastructure order option is on; otherwise reorders owned
        /// planets that have infrastructure, for every owner when raceOverride is negative.
        /// </summary>
        internal void ReOrderInfrastructure(int raceOverride)
        {
            if (GameOptions.gameplayManualInfrastructureOrder)
                return;


            foreach (Planet p in this.planets)
            {
                if (p.owner >= 0 && p.infrastructure != null && p.infrastructure.Count > 0)
                {
                    if (p.owner == raceOverride || raceOverride < 0)
                    {
                        p.ReOrderInfrastructure();
                    }
                }
            }

        }

        /// <summary>
        /// True when any existing planet here belongs to racenum.
        /// </summary>
        internal bool Owner(int racenum)
        {
            for (int loop = 0; loop < this.planets.Count; loop++)
                if (this.planets[loop].exists && this.planets[loop].owner == racenum)
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Recomputes each colonised planet's blockade. Fleets are merged first, even when
        /// peaceTreaty is null and nothing else happens. A stationary fleet of another race at this
        /// star blockades when neither race is a Revenant, no treaty exists in either direction and
        /// one of its ships has a military score above 0; blockadedRace ends as the last such
        /// fleet's owner. Any stationary fleet of the planet's own owner here lifts the blockade.
        /// </summary>
        internal void RefreshBlockadedStatus(List<List<bool>> peaceTreaty)
        {
            Level.MergeFleets();
            if (peaceTreaty == null)
                return;

            for (int planetnum = 0; planetnum < this.planets.Count; planetnum++)
            {
                // Cleared for every slot, colonised or not, before the recheck.
                this.planets[planetnum].blockaded = false;

                if (this.planets[planetnum] != null && (this.planets[planetnum]).exists && this.planets[planetnum].colonies != null && this.planets[planetnum].colonies.Count > 0)
                {
                    for (int fleet = 0; fleet < Level.fleets.Count; fleet++)
                    {
                        if (Level.fleets[fleet] != null)
                        {
                            // fleet owned by another race that is sitting in the blockaded system, and has no peace treaty with the owner of the planet in this star system
                            if (!Level.fleets[fleet].moving && Level.fleets[fleet].owner != this.planets[planetnum].owner && Level.fleets[fleet].startStar == this.starNumber)
                            {
                                if (!Level.races[Level.fleets[fleet].owner].revenant && !Level.races[this.planets[planetnum].owner].revenant)
                                {
                                    if (!peaceTreaty[this.planets[planetnum].owner][Level.fleets[fleet].owner] && !peaceTreaty[Level.fleets[fleet].owner][this.planets[planetnum].owner])
                                    {
                                        for (int ship = 0; ship < Level.fleets[fleet].ships.Count; ship++)
                                            if (Level.fleets[fleet].ships[ship].MilitaryScore() > 0)
                                            {
                                                this.planets[planetnum].blockaded = true;
                                                this.planets[planetnum].blockadedRace = Level.fleets[fleet].owner;
                                            }
                                    }
                                }
                            }
                        }                        
                    }

                    for (int loop = 0; loop < Level.fleets.Count; loop++)
                    {
                        if (!Level.fleets[loop].moving && Level.fleets[loop].owner == this.planets[planetnum].owner && Level.fleets[loop].startStar == this.starNumber)
                        {
                            this.planets[planetnum].blockaded = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A negative override covers every colonised planet.
        /// </summary>
        internal void UpdateStats()
        {
            this.UpdateStats(-1);
        }

        internal void UpdateSpaceMoneyPerTurn()
        {
            this.UpdateSpaceMoneyPerTurn(-1);
        }

        internal void RenumberPlanets()
        {
            int numberPlanets=0;
            for (int loop = 0; loop < this.planets.Count; loop++)
                if (this.planets[loop].exists && !planets[loop].cloaked && this.planets[loop].environmentType != Planet.EnvironmentType.AsteroidField)
                {
                    numberPlanets++;
                    if (numberPlanets == 1)
                        this.planets[loop].name = this.name + " I";
                    if (numberPlanets == 2)
                        this.planets[loop].name = this.name + " II";
                    if (numberPlanets == 3)
                        this.planets[loop].name = this.name + " III";
                    if (numberPlanets == 4)
                        this.planets[loop].name = this.name + " IV";
                    if (numberPlanets == 5)
                        this.planets[loop].name = this.name + " V";
                    if (numberPlanets == 6)
                        this.planets[loop].name = this.name + " VI";
                }
        }

        /// <summary>
        /// True if the race has a fleet that is not under way (startStar equals destinationStar),
        /// that GalaxyScreen allows to be sent to starNumber, and that holds a ship with a
        /// Colonists module; ships away from that star count only when their ftlSpeedCap is
        /// non-zero. GalaxyScreen.instance has to exist when this runs.
        /// </summary>
        internal static bool CheckForColonyShipsAvailable(int starNumber, int race)
        {
           bool found = false;
                for (int loop = 0; loop < Level.fleets.Count; loop++)
                {
                    if (Level.fleets[loop].owner == race)
                        if (Level.fleets[loop].startStar == Level.fleets[loop].destinationStar)
                            if (GalaxyScreen.instance.CanSendShipToStar(starNumber, Level.fleets[loop]))
                            {
                                for (int shipIndex = 0; shipIndex < Level.fleets[loop].ships.Count; shipIndex++)
                                {
                                    if (Level.fleets[loop].startStar == starNumber || Level.fleets[loop].ships[shipIndex].ftlSpeedCap != 0)
                                        for (int modIndex = 0; modIndex < Level.fleets[loop].ships[shipIndex].modules.Count; modIndex++)
                                            if (Level.fleets[loop].ships[shipIndex].modules[modIndex].passiveEffect.Contains(Module.PassiveEffect.Colonists))
                                            {
                                                found = true;
                                            }
                                }
                            }
                                                            
                }
                return found;
           
        }

        /// <summary>
        /// Same test as CheckForColonyShipsAvailable, with IsSurveyShip in place of the module
        /// check.
        /// </summary>
        internal static bool CheckForSurveyShipsAvailable(int starNumber, int race)
        {
            bool found = false;
                for (int loop = 0; loop < Level.fleets.Count; loop++)
                {
                    if (Level.fleets[loop].owner == race)
                        if (Level.fleets[loop].startStar == Level.fleets[loop].destinationStar)
                            if (GalaxyScreen.instance.CanSendShipToStar(starNumber, Level.fleets[loop]))
                            {
                                for (int shipIndex = 0; shipIndex < Level.fleets[loop].ships.Count; shipIndex++)
                                {
                                    if (Level.fleets[loop].startStar == starNumber || Level.fleets[loop].ships[shipIndex].ftlSpeedCap != 0)
                                        if (Level.fleets[loop].ships[shipIndex].IsSurveyShip())
                                        {
                                            found = true;
                                        }
                                }
                            }
                 
                }
            return found;
        }

        /// <summary>
        /// Same test again, with IsSpyShip in place of the module check.
        /// </summary>
        internal static bool CheckForSpyShipsAvailable(int starNumber, int race)
        {
            bool found = false;
                for (int loop = 0; loop < Level.fleets.Count; loop++)
                {
                    if (Level.fleets[loop].owner == race)
                        if (Level.fleets[loop].startStar == Level.fleets[loop].destinationStar)
                            if (GalaxyScreen.instance.CanSendShipToStar(starNumber, Level.fleets[loop]))
                            {
                                for (int shipIndex = 0; shipIndex < Level.fleets[loop].ships.Count; shipIndex++)
                                {
                                    if (Level.fleets[loop].startStar == starNumber || Level.fleets[loop].ships[shipIndex].ftlSpeedCap != 0)
                                        if (Level.fleets[loop].ships[shipIndex].IsSpyShip())
                                        {
                                            found = true;
                                        }
                                }
                            }
                   
                }
            return found;
        }

        /// <summary>
        /// True if the race has a non-empty, stationary fleet sitting at starNumber that
        /// GalaxyScreen allows to be sent there.
        /// </summary>
        internal static bool CheckForShipsInOrbit(int starNumber, int race)
        {
            bool found = false;
            for (int loop = 0; loop < Level.fleets.Count; loop++)
            {
                if (Level.fleets[loop].moving == false)
                {
                    if (Level.fleets[loop].owner == race)
                        if (Level.fleets[loop].startStar == Level.fleets[loop].destinationStar)
                            if (GalaxyScreen.instance.CanSendShipToStar(starNumber, Level.fleets[loop]))
                            {
                                if (Level.fleets[loop].ships.Count > 0)
                                    if (Level.fleets[loop].startStar == starNumber)
                                    {
                                        found = true;
                                    }
                            }
                }
            }
            return found;
        }

        /// <summary>
        /// True if any ship of the race in a fleet bound for starNumber is set to scan on arrival
        /// at selectedPlanet. The fleet's moving flag is not checked, so a fleet already parked
        /// there with the flag still set also counts.
        /// </summary>
        public static bool SurveyShipAlreadySentToPlanet(int starNumber, int selectedPlanet, int race)
        {
            bool found = false;
            for (int loop = 0; loop < Level.fleets.Count; loop++)
            {
                if (Level.fleets[loop].owner == race)
                {
                    for (int shipIndex = 0; shipIndex < Level.fleets[loop].ships.Count; shipIndex++)
                        if (Level.fleets[loop].destinationStar == starNumber)
                            if (Level.fleets[loop].ships[shipIndex].scanOnArrival && Level.fleets[loop].ships[shipIndex].destinationPlanet == selectedPlanet)
                            {
                                found = true;
                            }
                }
            }
            return found;
        }
        /// <summary>
        /// As above, for ships set to spy on arrival.
        /// </summary>
        internal static bool SpyPodsAlreadySentToPlanet(int starNumber, int selectedPlanet, int race)
        {
            bool found = false;
            for (int loop = 0; loop < Level.fleets.Count; loop++)
            {
                if (Level.fleets[loop].owner == race)
                {
                    for (int shipIndex = 0; shipIndex < Level.fleets[loop].ships.Count; shipIndex++)
                        if (Level.fleets[loop].destinationStar == starNumber)
                            if (Level.fleets[loop].ships[shipIndex].spyOnArrival && Level.fleets[loop].ships[shipIndex].destinationPlanet == selectedPlanet)
                            {
                                found = true;
                            }
                }
            }
            return found;
        }

        /// <summary>
        /// As above, for ships set to colonise on arrival.
        /// </summary>
        public static bool ColonyShipAlreadySentToPlanet(int starNumber, int selectedPlanet, int race)
        {
            bool found = false;
            for (int loop = 0; loop < Level.fleets.Count; loop++)
            {
                if (Level.fleets[loop].owner == race)
                {
                    for (int shipIndex = 0; shipIndex < Level.fleets[loop].ships.Count; shipIndex++)
                        if (Level.fleets[loop].destinationStar == starNumber)
                            if (Level.fleets[loop].ships[shipIndex].coloniseOnArrival && Level.fleets[loop].ships[shipIndex].destinationPlanet == selectedPlanet)
                            {
                                found = true;
                            }
                }
            }
            return found;
        }

        /// <summary>
        /// A planet can be opened by its owner, by any race owning another existing planet in the
        /// same system, or by a race with a stationary fleet there according to
        /// CheckForShipsInOrbit.
        /// </summary>
        internal static bool CanOpenPlanet(Planet planet, int race)
        {
            if (planet.owner == race)
                return true;

            for (int otherPlanetIndex = 0; otherPlanetIndex < planet.parentStar.planets.Count; otherPlanetIndex++)
            {
                if (planet.parentStar.planets[otherPlanetIndex].exists && planet.parentStar.planets[otherPlanetIndex].owner == race)
                    return true;
            }

            if (CheckForShipsInOrbit(planet.parentStar.starNumber, race))
                return true;

            return false;
        }

        /// <summary>
        /// Makes sure the system suits a race as a start: it needs a planet of the race's first
        /// colonisable environment and, with optimal, a rich one. A negative index or a Revenant
        /// race changes nothing, and the star is generated first if needed. A missing planet is
        /// written into a random slot from 0 to 5, whatever occupied it; then an asteroid field is
        /// added if none exists and a slot is free, and visible planets are renumbered.
        /// </summary>
        internal void MakeCompatibleWith(int racehere, bool optimal)
        {
            if (racehere < 0)
            {
                return;
            }
            var race = Level.races[racehere];
            if (race.revenant)
                return;

            if (!this.generated)
            {
                Generate(-1, false);
            }
            bool gotHabWorld = false;
            bool gotDarkGrass = false;
            // Only planets of environmentsCanPlaceColonyIn[0] count, and each one overwrites both
            // flags, so the last matching slot in orbit order decides. Coal-eating races need
            // coalnum of 3 or more for a habitable world; a rich one also needs sizeClass,
            // mineralRoll and, for non-robotic races, foodRoll of 3 or more.
            for (int loop = 0; loop < this.planets.Count; loop++)
            {
                if (planets[loop].exists)
                    if (planets[loop].environmentType == race.environmentsCanPlaceColonyIn[0])
                    {
                        gotHabWorld = true;

                        if (race.eatscoal && planets[loop].coalnum < 3)
                            gotHabWorld = false;

                        gotDarkGrass = true;
                        if (planets[loop].sizeClass < 3)
                            gotDarkGrass = false;
                        if (planets[loop].mineralRoll < 3)
                            gotDarkGrass = false;
                        if (race.archetype != Race.Archetype.Robotic && planets[loop].foodRoll < 3)
                            gotDarkGrass = false;
                    }
            }

            bool addHabWorld = !gotHabWorld;
            // The rich world is wanted only when optimal is set; when both are missing, only the
            // rich world is added.
            bool addDarkGrass = !gotDarkGrass && optimal;

            int index = rand.Next(0, 6);
            if (addDarkGrass)
            {
                 
                    // Rich world: size 100 to 125 and a cache file picked with a Random derived
                    // from the planet's seed, then raised to at least 6 coal deposits for coal
                    // eaters, mineral rating 4 and, for non-robotic races, organic rating 4.
                    planets[index] = new Planet(rand.Next(12345, 54321), -1, race.environmentsCanPlaceColonyIn[0], rand.Next(100, 126), index, this);
                    planets[index].planetCacheFile = Planet.PickCacheFile(planets[index].environmentType, planets[index].sizeClass, new Random(planets[index].seed + 12));
                    planets[index].generated = false;
                    planets[index].GeneratePlanet(null, null);
                    if (race.eatscoal)
                        AddCoalToMinimum(index, 6);
                    AddMineralRatingToMinimum(index, 4);
                    if (race.archetype != Race.Archetype.Robotic)
                        AddOrganicRatingToMinimum(index, 4);
                            
            }
            else if (addHabWorld)
            {
               
                    // Plain habitable world: size 25 to 149, then at least 4 coal deposits for
                    // coal eaters and organic and mineral ratings of at least 2.
                    planets[index] = new Planet(rand.Next(12345, 54321), -1, race.environmentsCanPlaceColonyIn[0], rand.Next(25, 150), index, this);
                    planets[index].planetCacheFile = Planet.PickCacheFile(planets[index].environmentType, planets[index].sizeClass, new Random(planets[index].seed + 12));
                    planets[index].GeneratePlanet(null, null);
                    if (race.eatscoal)
                        AddCoalToMinimum(index, 4);
                    if (race.archetype != Race.Archetype.Robotic)
                        AddOrganicRatingToMinimum(index, 2);
                    AddMineralRatingToMinimum(index, 2);
            }

            int numberOfAsteroidFields = 0;
            List<int> nonExistPlanets = new List<int>();
            for (int loop = 0; loop < planets.Count; loop++)
            {
                if (planets[loop].environmentType == Planet.EnvironmentType.AsteroidField)
                    numberOfAsteroidFields++;
                if (!planets[loop].exists)
                    nonExistPlanets.Add(loop);
            }
            if (numberOfAsteroidFields == 0 && nonExistPlanets.Count > 0)
            {
                int sizeClass = Math.Max(Math.Min(rand.Next(20, 130) + (Galaxy.StarPlanetSizeModifiers[this.spectralClass] * 25), 125), 26);
                int index2 = nonExistPlanets[rand.Next(0, nonExistPlanets.Count)];
                // Uses Generate's coordinate-only seed formula, not the one from
                // GenerateHomeWorld.
                int dummystarSeed = (int)this.StarPosition.X + ((int)this.StarPosition.Y * 1000) + ((int)this.StarPosition.Z * 1000000);
                planets[index2] = new Planet(dummystarSeed + index2, -1, Planet.EnvironmentType.AsteroidField, sizeClass, index2, this);
                planets[index2].planetCacheFile = "";
            }

            // Renumbering accounts for the replaced slot and any new field.
            RenumberPlanets();
        }

        /// <summary>
        /// Calls ExecuteEnrichSoil(true) once per missing point without rechecking foodRoll: a
        /// foodRoll of 1 with a minimum of 4 makes three calls.
        /// </summary>
        private void AddOrganicRatingToMinimum(int planetindex, int organicRating)
        {
            if (planets[planetindex].foodRoll < organicRating)
            {
                var shortfall = organicRating - planets[planetindex].foodRoll;
                for (int i = 0; i < shortfall; i++)
                {
                    planets[planetindex].ExecuteEnrichSoil(true);
                }
            }
        }

        /// <summary>
        /// Same pattern with ExecuteSeismicExcavation(true) against mineralRoll: a mineralRoll of 2
        /// with a minimum of 4 makes two calls.
        /// </summary>
        private void AddMineralRatingToMinimum(int planetindex, int minminerals)
        {
            if (planets[planetindex].mineralRoll < minminerals)
            {
                var shortfall = minminerals - planets[planetindex].mineralRoll;
                for (int i = 0; i < shortfall; i++)
                {
                    planets[planetindex].ExecuteSeismicExcavation(true);
                }
            }
        }

        /// <summary>
        /// Counts Coal deposits and places the missing number, so 2 existing with a minimum of 6
        /// places 4 more. It counts deposits, while MakeCompatibleWith tests coalnum.
        /// </summary>
        private void AddCoalToMinimum(int planetindex, int mincoal)
        {
            int coalDeposits = 0;
            for (int i = 0; i < planets[planetindex].deposits.Count; i++)
            {
                if (planets[planetindex].deposits[i].type == Deposit.DepositType.Coal)
                {
                    coalDeposits++;
                }
            }
            if (coalDeposits < mincoal)
            {
                int shortfall = mincoal - coalDeposits;
                for (int j = 0; j < shortfall; j++)
                {
                    planets[planetindex].placeDeposit(Deposit.DepositType.Coal);
                }
            }
        }
    }
}
