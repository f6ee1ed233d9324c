/*
 * Holds the whole game state in static fields and moves it between memory and a numbered save
 * slot. Save writes the galaxy, then each star, race, fleet and trade route one object at a time
 * after a count, then the loose lists and values. Load must read them back in exactly that order
 * before Regenerate, AI initialisation and CreateLevelCleanup rebuild derived state and the
 * screens. Create builds a new game: it seeds the generator, picks races and predefined links,
 * generates the galaxy and runs a first end turn. The Behind helpers compare two races against a
 * ratio scaled by difficulty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Reflection;
using static Predestination.PlanetAI;
namespace Predestination
{
    public static partial class Level
    {
        public static Galaxy galaxy;
        public static List<Race> races;

        /// <summary>
        /// Index into races of the local player's race; Create sets it to 0 and Load restores it
        /// from the save.
        /// </summary>
        public static int myRace;
        /// <summary>
        /// Seed text for the galaxy; Create builds one when none is given, and Load copies it into
        /// Shared.seed after reading it.
        /// </summary>
        public static string seed;
        /// <summary>
        /// Generator seeded from the seed's hash in Create; Save writes it and Load reads it back,
        /// so its sequence continues from the saved position.
        /// </summary>
        public static Random random;
        public static List<Fleet> fleets;
        /// <summary>
        /// Current turn; the save description shows it as a stardate, 1000 plus turn / 10, with
        /// turn % 10 after the dot.
        /// </summary>
        public static int turn;
        public static int fullexplored;

        public static int lastMeteorTurn;
        public static List<Technology> ruinArtifacts;
        public static List<Technology> shipArtifacts;
        public static int planetSize;

        /// <summary>
        /// Saved and loaded as a count followed by one object per route, like stars, races and
        /// fleets.
        /// </summary>
        public static List<TradeRoute> tradeRoutes;
        /// <summary>
        /// Saved and restored next to the routes, so the counter is not lost across a load.
        /// </summary>
        public static int tradeRouteIDMax;
        /// <summary>
        /// Never saved; Load, Create and CreateLevelCleanup each replace it with an empty list.
        /// </summary>
        public static List<Diplomacy.Event> diplomacyQueue;

        public static List<ShipCaptain> availableCaptains;
        public static List<PlanetLeader> availableLeaders;

        /// <summary>
        /// Set by CreateLevelCleanup to the last entry in races, which Create leaves without an AI
        /// and keeps out of the predefined pairings.
        /// </summary>
        public static Race revenants;

        /// <summary>
        /// Saved and loaded with the rest, but CreateLevelCleanup replaces it with an empty list
        /// and clears the copies held by both system windows.
        /// </summary>
        public static List<Ship> globalSendShips;
        public static int commanderTurn;

        public static List<Technology> shipArtifactsRevenant;

        public static GalacticCouncil council;
        /// <summary>
        /// Create assigns it from its parameter only after the pairings are chosen;
        /// CreateLevelCleanup reassigns it from the races that have a galaxy AI.
        /// </summary>
        public static PlanetAIDifficulty difficultyLevel;
        public static SingleplayerMission singleplayerMission;

        /// <summary>
        /// Save does not write this field; Create resets it to None.
        /// </summary>
        [NonSerialized] public static VictoryScreen.VictoryCondition victoryCondition;
        /// <summary>
        /// Reads a save slot back into the static fields, retrying on failure, then rebuilds
        /// derived state and the screens through Regenerate, CreateLevelInitialiseAI and
        /// CreateLevelCleanup.
        /// </summary>
        public static void Load(int slotNumber)
        {
            // The .ver file holds the version text that Save wrote from the assembly version.
            string verfile = GameOptions.GetSaveDirectory() + "Save" + slotNumber + "/SaveFileInfo.ver";
            string savegameVersion = File.ReadAllText(verfile);
            var str = (savegameVersion ?? "").Replace(".", "");
            int result;
            int.TryParse(str, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result);
            diplomacyQueue = new List<Diplomacy.Event>();
            // Saves with a number below Shared.lastCompatibleSaveVersion are not read; the method
            // returns with every field other than diplomacyQueue untouched.
            bool brokenversion = !(result >= Shared.lastCompatibleSaveVersion);
            if (brokenversion)
            {
               
                return;
            }            
            // Each attempt reopens the file from the start, so a partly read attempt leaves
            // nothing behind in the stream.
            for (int i = 0; i < GameOptions.loadNumberOfRetries; i++)
            {
                try
                {
                    using (FileStream fileStream = new FileStream(GameOptions.GetSaveDirectory() + "Save" + slotNumber + "/SaveFile.sav", FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { SurrogateSelector = new SerializationSurrogates() };
                        fileStream.Position = 0;
                        // Each Deserialize call below must match the matching Serialize call in
                        // Save in type and position; reordering either side misaligns every later
                        // read and fails the cast.
                        galaxy = (Galaxy)binaryFormatter.Deserialize(fileStream);
                        int starCount = (int)binaryFormatter.Deserialize(fileStream);
                        // The star list is replaced with the stars stored one by one after the
                        // galaxy object.
                        galaxy.stars = new List<Star>();
                        for (int i1 = 0; i1 < starCount; i1++)
                        {
                            galaxy.stars.Add((Star)binaryFormatter.Deserialize(fileStream));
                        }
                        int raceCount = (int)binaryFormatter.Deserialize(fileStream);
                        races = new List<Race>();
                        for (int i1 = 0; i1 < raceCount; i1++)
                        {
                            races.Add((Race)binaryFormatter.Deserialize(fileStream));
                        }
                        myRace = (int)binaryFormatter.Deserialize(fileStream);
                        seed = (string)binaryFormatter.Deserialize(fileStream);
                        // The generator comes back in its saved state, so draws after loading
                        // continue from where the game stood.
                        random = (Random)binaryFormatter.Deserialize(fileStream);
                        int fleetCount = (int)binaryFormatter.Deserialize(fileStream);
                        fleets = new List<Fleet>();
                        for (int i1 = 0; i1 < fleetCount; i1++)
                        {
                            fleets.Add((Fleet)binaryFormatter.Deserialize(fileStream));
                        }
                        turn = (int)binaryFormatter.Deserialize(fileStream);
                        int tradeRouteCount = (int)binaryFormatter.Deserialize(fileStream);
                        tradeRoutes = new List<TradeRoute>();
                        for (int i1 = 0; i1 < tradeRouteCount; i1++)
                        {
                            tradeRoutes.Add((TradeRoute)binaryFormatter.Deserialize(fileStream));
                        }
                        tradeRouteIDMax = (int)binaryFormatter.Deserialize(fileStream);
                        ruinArtifacts = (List<Technology>)binaryFormatter.Deserialize(fileStream);
                        shipArtifacts = (List<Technology>)binaryFormatter.Deserialize(fileStream);
                        shipArtifactsRevenant = (List<Technology>)binaryFormatter.Deserialize(fileStream);
                        availableCaptains = (List<ShipCaptain>)binaryFormatter.Deserialize(fileStream);
                        availableLeaders = (List<PlanetLeader>)binaryFormatter.Deserialize(fileStream);
                        globalSendShips = (List<Ship>)binaryFormatter.Deserialize(fileStream);
                        commanderTurn = (int)binaryFormatter.Deserialize(fileStream);
                        council = (GalacticCouncil)binaryFormatter.Deserialize(fileStream);
                        singleplayerMission = (SingleplayerMission)binaryFormatter.Deserialize(fileStream);
                    }
                    // Shared.seed is set only after the stream has been read in full.
                    Shared.seed = seed;
                    // Setting the counter to the limit ends the loop after a successful read.
                    i = GameOptions.loadNumberOfRetries;
                }
                catch (Exception e)
                {
                    // On the last attempt the error is rethrown only while that slot heading's
                    // text colour is white; in every other case the method waits and tries again,
                    // or leaves the loop once attempts run out.
                    if (i == GameOptions.loadNumberOfRetries - 1 && MainUI.menuMenu.panels[1].headings[slotNumber].textColor == Color.White)
                    {
                        throw e;
                    }
                    System.Threading.Thread.Sleep(GameOptions.loadDelayOnRetry);
                }
            }
            // Marks this slot as the last one used and writes the settings file before the level
            // is rebuilt.
            GameOptions.lastSavedSlotNumber = slotNumber;
            GameOptions.SaveSettingsToFile();
            // Regenerate runs before the AI evaluation and cleanup below.
            Level.Regenerate();
            CreateLevelInitialiseAI();
            CreateLevelCleanup();
        }
        /// <summary>
        /// Gives each race's home planet that race's homePlanetName, but only when the race has a
        /// homeworld, both indices are non-negative, and the planet exists and is still owned by
        /// that race's index; a captured homeworld keeps its current name.
        /// </summary>
        public static void RenameHomeworlds()
        {                        
            for (int i = 0; i < races.Count; i++)
            {
                if (!races[i].nohomeworld && races[i].homeSystem >= 0 && races[i].homePlanet >= 0)
                {
                    Planet p = Level.galaxy.stars[races[i].homeSystem].planets[races[i].homePlanet];
                    if (p.exists && p.owner == i)
                    {
                        p.name = races[i].homePlanetName;
                    }
                }
            }
        }
        /// <summary>
        /// Marks every square of each existing, owned planet as scouted by its owner, by calling
        /// CompleteScoutMission once per index of the planet's map.
        /// </summary>
        public static void ReexploreColonisedWorlds()
        {
            for (int s = 0; s < galaxy.stars.Count; s++)
            {
                for (int w = 0; w < galaxy.stars[s].planets.Count; w++)
                {
                    if (galaxy.stars[s].planets[w].exists)
                    {
                        Planet p = galaxy.stars[s].planets[w];
                        if (p.owner >= 0)
                        {
                            for (int i = 0; i < p.map.Length; i++)
                            {
                                p.CompleteScoutMission(i, null, p.owner);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Puts every excavated or unexcavated ruin and crashed ship back to a fresh, undepleted
        /// state and zeroes each race's excavation counters.
        /// </summary>
        public static void RevertAllAncientRuins()
        {
            for (int i = 0; i < races.Count; i++)
            {
                if (races[i].ruinsExcavated > 0)
                {
                    races[i].ruinsExcavated = 0;
                }
                if (races[i].shipsExcavated > 0)
                {
                    races[i].shipsExcavated = 0;
                }
            }
            for (int s = 0; s < galaxy.stars.Count; s++)
            {
                for (int w = 0; w < galaxy.stars[s].planets.Count; w++)
                {
                    if (galaxy.stars[s].planets[w].exists)
                    {
                        Planet p = galaxy.stars[s].planets[w];
                        if (p.deposits != null)
                        {
                            // Deposits are replaced in place at the same index, so the list keeps
                            // its order and length.
                            for (int i = 0; i < p.deposits.Count; i++)
                            {
                                if (p.deposits[i].type == Deposit.DepositType.AncientRuins || p.deposits[i].type == Deposit.DepositType.ExcavatedRuins|| p.deposits[i].type == Deposit.DepositType.ExcavatedRuins2)
                                {
                                    // A new generator seeded from the planet's seed plus 4141 is
                                    // built per deposit, so each deposit on the same planet starts
                                    // from the same sequence and a planet rebuilds its ruins the
                                    // same way on every call.
                                    p.deposits[i] = new Deposit(Deposit.DepositType.AncientRuins, p.deposits[i].sq, new Random(p.seed + 4141), p);
                                    p.deposits[i].depleted = false;
                                    // Depletion is cleared and the amount zeroed after
                                    // construction, whatever the Deposit constructor set.
                                    p.deposits[i].depositAmount = 0;

                                }
                                // Runs on the entry as the ruin branch above left it; a new
                                // AncientRuins deposit does not match these types, so at most one
                                // branch rebuilds a given entry.
                                if (p.deposits[i].type == Deposit.DepositType.CrashedShip || p.deposits[i].type == Deposit.DepositType.ExcavatedShip)
                                {
                                    p.deposits[i] = new Deposit(Deposit.DepositType.CrashedShip, p.deposits[i].sq, new Random(p.seed + 4141), p);
                                    p.deposits[i].depleted = false;
                                    p.deposits[i].depositAmount = 0;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the game to a slot folder in three files: SaveFile.sav with the state,
        /// SaveFileInfo.svi with the description text, and SaveFileInfo.ver with the version; each
        /// race also writes its ship designs.
        /// </summary>
        public static void Save(int slotNumber, string saveName)
        {
            // Clears any pending victory before writing.
            Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
            string path = GameOptions.GetSaveDirectory() + "Save" + slotNumber;
            Directory.CreateDirectory(path);
            string filename = path + "/SaveFile.sav";
            string path2 = path + "/SaveFileInfo.svi";
            string path3 = path + "/SaveFileInfo.ver";
            // Each attempt recreates the file from empty, so a failed attempt leaves no partial
            // tail behind; only IOException is retried, and other exceptions leave at once.
            for (int saveattempts = 0; saveattempts < GameOptions.saveNumberOfRetries; saveattempts++)
            {
                try
                {
                    using (FileStream fileStream = File.Create(filename))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { SurrogateSelector = new SerializationSurrogates() };
                        int fleetShipsSinceCleanup = 0;
                        // Rough size tally for stars written since the last memory cleanup: each
                        // existing, generated planet adds its sizeClass plus its colony count.
                        int starWeightSinceCleanup = 0;
                        binaryFormatter.Serialize(fileStream, galaxy);
                        // Stars are written one at a time after their count so memory can be
                        // released between them; Load reads the count and then exactly that many
                        // stars.
                        binaryFormatter.Serialize(fileStream, galaxy.stars.Count);
                        
                        for (int i1 = 0; i1 < galaxy.stars.Count; i1++)
                        {
                            for (int w = 0; w < galaxy.stars[i1].planets.Count; w++)
                            {
                                if (galaxy.stars[i1].planets[w].exists && galaxy.stars[i1].planets[w].generated)
                                {
                                    starWeightSinceCleanup += galaxy.stars[i1].planets[w].sizeClass;
                                    starWeightSinceCleanup += galaxy.stars[i1].planets[w].colonies.Count;
                                }
                            }
                            binaryFormatter.Serialize(fileStream, galaxy.stars[i1]);
                            // Cleanup runs once the tally passes GameOptions.saveMemorySkipValue
                            // and then restarts from zero; for example, with a threshold of 20 and
                            // stars weighing 8 each, it runs after the third star (24 > 20).
                            if (starWeightSinceCleanup > GameOptions.saveMemorySkipValue)
                            {
                                starWeightSinceCleanup = 0;
                                Shared.MemoryCleanup(true, true);
                            }
                        }
                        binaryFormatter.Serialize(fileStream, Level.races.Count);
                        for (int i1 = 0; i1 < Level.races.Count; i1++)
                        {
                            binaryFormatter.Serialize(fileStream, Level.races[i1]);
                            // Memory is cleaned after every race, with no threshold.
                            Shared.MemoryCleanup(true, true);
                        }
                        binaryFormatter.Serialize(fileStream, Level.myRace);
                        binaryFormatter.Serialize(fileStream, Level.seed);
                        binaryFormatter.Serialize(fileStream, Level.random);
                        binaryFormatter.Serialize(fileStream, Level.fleets.Count);
                       
                        for (int i1 = 0; i1 < Level.fleets.Count; i1++)
                        {
                            // Fleets use a separate tally of ships written, checked against
                            // GameOptions.saveMemorySkipValue2.
                            fleetShipsSinceCleanup += Level.fleets[i1].ships.Count;
                            binaryFormatter.Serialize(fileStream, Level.fleets[i1]);
                            if (fleetShipsSinceCleanup > GameOptions.saveMemorySkipValue2)
                            {
                                fleetShipsSinceCleanup = 0;
                                Shared.MemoryCleanup(true, true);
                            }
                        }
                        binaryFormatter.Serialize(fileStream, Level.turn);
                        // This count is written before the routes themselves, in the order Load
                        // expects.
                        binaryFormatter.Serialize(fileStream, Level.tradeRoutes.Count);
                        Shared.MemoryCleanup(true, true);
                        for (int i = 0; i < tradeRoutes.Count; i++)
                        {
                            binaryFormatter.Serialize(fileStream, Level.tradeRoutes[i]);
                        }
                        binaryFormatter.Serialize(fileStream, Level.tradeRouteIDMax);
                        // From here on, whole lists are written as single objects; Load casts each
                        // one back in this same order.
                        binaryFormatter.Serialize(fileStream, Level.ruinArtifacts);
                        binaryFormatter.Serialize(fileStream, Level.shipArtifacts);
                        binaryFormatter.Serialize(fileStream, Level.shipArtifactsRevenant);
                        binaryFormatter.Serialize(fileStream, Level.availableCaptains);
                        binaryFormatter.Serialize(fileStream, Level.availableLeaders);
                        binaryFormatter.Serialize(fileStream, Level.globalSendShips);
                        binaryFormatter.Serialize(fileStream, Level.commanderTurn);
                        binaryFormatter.Serialize(fileStream, Level.council);
                        binaryFormatter.Serialize(fileStream, Level.singleplayerMission);
                    }
                    Shared.MemoryCleanup(true, true);
                    // Setting the counter to the limit ends the retry loop after a full write.
                    saveattempts = GameOptions.saveNumberOfRetries;
                }
                catch (IOException)
                {
                    if (saveattempts == GameOptions.saveNumberOfRetries - 1) {
                        throw;
                    } else
                    {
                        System.Threading.Thread.Sleep(GameOptions.saveDelayOnRetry);
                    }
                }
            }
            // A second retry loop writes the design folders and the two small info files, so those
            // files are written only once the state file has succeeded.
            for (int loop = 0; loop < GameOptions.saveNumberOfRetries; loop++)
            {
                try
                {
                    // This folder is built from the app-data directory plus "Saves", while the
                    // files above use GetSaveDirectory.
                    string shipsFolder = Path.Combine(GameOptions.GetAppDataDirectory(), "Saves/Save" + slotNumber + "/Ships");
                    if (Directory.Exists(shipsFolder))
                    {
                        // The old Ships folder is deleted first, so designs from an earlier save
                        // in this slot do not remain beside the new ones.
                        Directory.Delete(shipsFolder, true);
                    }
                    for (int i = 0; i < races.Count; i++)
                    {
                        races[i].SaveShipDesignList(slotNumber);
                    }


                    // Builds the slot description as the save name, the player's race name in
                    // brackets, and the stardate; for example, turn 237 gives "Stardate: 1023.7".
                    string tempBuiltSaveName = saveName + " \n \n" + " [" + races[Level.myRace].properName + "] \n [" + "Stardate: " + (1000 + Level.turn / 10) + "." + (Level.turn % 10) + "] \n ";
                    File.WriteAllText(path2, tempBuiltSaveName, Encoding.ASCII);

                    string statement3 = "" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    File.WriteAllText(path3, statement3, Encoding.ASCII);
                    loop = GameOptions.saveNumberOfRetries;
                }
                catch (IOException)
                {
                    if (loop == GameOptions.saveNumberOfRetries - 1)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(GameOptions.saveDelayOnRetry);
                    }
                }
            }
            // The settings are written both before and after MainUI.SaveUpdate.
            GameOptions.lastSavedSlotNumber = slotNumber;
            GameOptions.SaveSettingsToFile();
            MainUI.SaveUpdate();
            GameOptions.SaveSettingsToFile();
        }
        /// <summary>
        /// Reports whether race racenum controls fewer planets than myRace's planet count times n /
        /// severity, where n is the difficulty ratio; a race with fewer than 4 planets is never
        /// reported behind.
        /// </summary>
        internal static bool BehindInPlanets(int racenum, int myRace, float severity = 1.0f)
        {
            float p = GalaxyAI.planetsControlled[racenum].Count;
            float pc = GalaxyAI.planetsControlled[myRace].Count;
            if (p < 4)
            {
                return false;
            }
            // The ratio is 0.5 for any difficulty other than Normal (0.625), Hard (0.75) and
            // Impossible (1.0).
            float n = 0.5f;
            if (Level.difficultyLevel == PlanetAIDifficulty.Normal)
            {
                n = 0.625f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Hard)
            {
                n = 0.75f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Impossible)
            {
                n = 1.0f;
            }
            // For example, on Hard with severity 1 and myRace holding 12 planets, the limit is 9,
            // so a race with 8 is behind; severity 2 halves the limit to 4.5.
            return p < (pc * (n / severity));
        }
        /// <summary>
        /// Like BehindInPlanets but sums populationStored over each race's controlled planets, and
        /// has no minimum size, so even a race with no planets can be reported behind.
        /// </summary>
        internal static bool BehindInPopulation(int racenum, int myRace, float severity = 1.0f)
        {
            float p = 0;
            for (int i = 0; i < GalaxyAI.planetsControlled[racenum].Count; i++)
            {
                p += GalaxyAI.planetsControlled[racenum][i].populationStored;
            }
            float pc = 0;
            for (int i = 0; i < GalaxyAI.planetsControlled[myRace].Count; i++)
            {
                pc += GalaxyAI.planetsControlled[myRace][i].populationStored;
            }            
            float n = 0.5f;
            if (Level.difficultyLevel == PlanetAIDifficulty.Normal)
            {
                n = 0.625f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Hard)
            {
                n = 0.75f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Impossible)
            {
                n = 1.0f;
            }            
            // With pc at 0 the limit is 0, and a total of 0 or more is never below it.
            return p < (pc * (n / severity));
        }
        /// <summary>
        /// Compares military fleet strength scores the same way; a race scoring under 400 is never
        /// reported behind.
        /// </summary>
        internal static bool BehindInFleet(int racenum, int myRace, float severity = 1.0f)
        {
            float p = GalaxyAI.militaryFleetStrengthScore[racenum];
            float pc = GalaxyAI.militaryFleetStrengthScore[myRace];
            if (p < 400)
            {
                return false;
            }
            float n = 0.5f;
            if (Level.difficultyLevel == PlanetAIDifficulty.Normal)
            {
                n = 0.625f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Hard)
            {
                n = 0.75f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Impossible)
            {
                n = 1.0f;
            }
            return p < (pc * (n / severity));
        }
        /// <summary>
        /// Only for a real mission: the matching entry in SingleplayerMission.missions, found by
        /// name, is reloaded from its directory, and the current mission is replaced with a newly
        /// constructed one; otherwise nothing changes.
        /// </summary>
        internal static void ResetMission()
        {
            if (singleplayerMission != null && singleplayerMission.realMission)
            {
                for (int i = 0; i < SingleplayerMission.missions.Count; i++)
                {
                    if (SingleplayerMission.missions[i].name == singleplayerMission.name)
                    {
                        SingleplayerMission.missions[i] = SingleplayerMission.LoadMission(SingleplayerMission.missions[i].directory);
                    }
                }
                singleplayerMission = new SingleplayerMission();
            }
        }
        /// <summary>
        /// Compares total research points the same way, with no minimum; on Impossible with
        /// severity 1 a race is behind as soon as its points are lower than myRace's.
        /// </summary>
        internal static bool BehindInResearchPoints(int racenum, int myRace, float severity = 1.0f)
        {
            float p = GalaxyAI.totalRP[racenum];
            float pc = GalaxyAI.totalRP[myRace];           
            float n = 0.5f;
            if (Level.difficultyLevel == PlanetAIDifficulty.Normal)
            {
                n = 0.625f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Hard)
            {
                n = 0.75f;
            }
            if (Level.difficultyLevel == PlanetAIDifficulty.Impossible)
            {
                n = 1.0f;
            }            
            return p < (pc * (n/ severity));           
        }
        /// <summary>
        /// Builds a new game from the options. With fakeGen no races are created and the galaxy is
        /// generated as PreWarp with no further setup; otherwise races, pairings, research, AI,
        /// homeworlds and the first end turn all follow.
        /// </summary>
        public static void Create(string seedin, Galaxy.GalaxyAge galaxyAge, Galaxy.GalaxySize galaxySize, Galaxy.GalaxyType galaxyType,
            bool playIn2D, bool wormholes, int numPlayers, Race playersRace, int gasColour, bool fakeGen, EmpireAge empireAge, int planetSizeSelected,
            Galaxy.RevenantAttackType revenantAttacks, PlanetAIDifficulty gDifficulty, int playercolour, Race.CrashedShipType crashedShipType)
        {
            // The static building, module and weapon tables are set up before any race or galaxy
            // is created.
            Building.Initialise();
            Module.Initialise();
            Weapon.Initialise();
            cleanupBROKEN = 0;
            Shared.generationPhase = "Starting Generation";
            Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
            victoryCondition = VictoryScreen.VictoryCondition.None;
            diplomacyQueue = new List<Diplomacy.Event>();
            MainUI.popupQueue = new List<MainUI.PopupInfo>();
            Shared.generationProgress = 0;
            planetSize = planetSizeSelected;
            council = new GalacticCouncil();
            singleplayerMission = new SingleplayerMission();
            diplomacyQueue = new List<Diplomacy.Event>();
            fleets = new List<Fleet>();
            tradeRoutes = new List<TradeRoute>();
            LoadPlanetLeaders();
            LoadShipCaptains();
            // The passed race serves only as a template: a new Race is built from its name, and
            // the crashed ship type is copied unless it is None.
            if (playersRace != null)
            {
                playersRace = new Race(playersRace.name, 0, numPlayers+1, fakeGen);
                if (crashedShipType != Race.CrashedShipType.None)
                {
                    playersRace.crashedShipType = crashedShipType;
                }
            }
            globalSendShips = new List<Ship>();
            fleets = new List<Fleet>();            
            seed = seedin;
            bool selectedTutorial = (TutorialPopup.tutorials != null && TutorialPopup.tutorials.Count > 0);
            // With no seed, three random numbers from 12345 up to 654320 are joined by hyphens,
            // for example "20000-431122-99999".
            if ((seedin == null) || (seedin.Length == 0))
            {
                Random ran = new Random();
                seed = ran.Next(12345, 654321) + "-" + ran.Next(12345, 654321) + "-" + ran.Next(12345, 654321);
            }
            Star.ResetNameUsage();
            Galaxy.ResetNameUsage();
            // Name pools are reset and crew names are reseeded from the seed's hash plus 1104, so
            // names depend on the seed.
            CrewMember.ResetNameUsage(seed.GetHashCode() + 1104);
            Shared.seed = seed;                        
            // Every random draw below, including race colours and pairing choices, comes from this
            // generator.
            random = new Random(seed.GetHashCode());
            Shared.random = random;
            myRace = 0;
            
            Shared.generationPhase = "Loading Races";
            if (fakeGen)
            {
                Level.races = new List<Race>();
            } else
            {
                PickRaces(numPlayers, playersRace, fakeGen);
                PickRaceColours(playercolour, random);
                // Race 0 (the player) and the last race get no galaxy AI and no blueprints here;
                // race 0 gets its blueprints and a leader just after the loop.
                for (int i = 0; i < Level.races.Count; i++)
                {
                    Level.races[i].Update();
                    Level.races[i].LoadShipDesignList(-1);
                    if (i != Level.myRace && i != Level.races.Count - 1)
                    {
                        Level.races[i].galaxyAI = new GalaxyAI(gDifficulty, i);                        
                        Level.races[i].InitDefaultBlueprints();                        
                    }
                    Level.races[i].recentDiplomacyOffers = new List<int>();
                    // Each race starts with twelve zero entries of recent diplomacy offers.
                    for (int d = 0; d < 12; d++)
                    {
                        Level.races[i].recentDiplomacyOffers.Add(0);
                    }
                }                
                Level.races[0].leader = new Race.Leader(Level.races[0], Race.Leader.GovernmentType.Random);
                Level.races[0].InitDefaultBlueprints();
                Level.races[0].number = 0;                
                
                
                // Both counts start at (races - 3) / 2, clamped to 0; for example, 8 races give 2
                // each.
                int predefFriendPairings = ((Level.races.Count-3) / 2);
                int predefEnemyPairings = ((Level.races.Count-3) / 2);
                
                predefFriendPairings = Math.Max(0, predefFriendPairings);
                predefEnemyPairings = Math.Max(0, predefEnemyPairings);
                // Eligible races are every race except the last; when their number is odd, one
                // count gets an extra pair at random, so 8 races (7 eligible) end with 2 and 3.
                if ((Level.races.Count - 1) % 2 == 1 && Level.races.Count > 2)
                {
                    if (random.NextDouble() < 0.5)
                    {
                        predefFriendPairings++;
                    }
                    else
                    {
                        predefEnemyPairings++;
                    }
                }
                // This reads difficultyLevel as it stood before this call, since gDifficulty is
                // assigned to it only after the galaxy is built. Hard moves one pair from the
                // first count to the second when the first is above zero.
                if (difficultyLevel == PlanetAIDifficulty.Hard)
                {
                    if (predefEnemyPairings > 0)
                    {
                        predefFriendPairings++;
                        predefEnemyPairings--;
                    }
                }
                if (difficultyLevel == PlanetAIDifficulty.Impossible)
                {
                    if (predefEnemyPairings > 0)
                    {
                        predefFriendPairings++;
                        predefEnemyPairings--;
                    }
                }
                // Impossible passes through both identical blocks, so up to two pairs move.
                if (difficultyLevel == PlanetAIDifficulty.Impossible)
                {
                    if (predefEnemyPairings > 0)
                    {
                        predefFriendPairings++;
                        predefEnemyPairings--;
                    }
                }
                if (predefFriendPairings < 0)
                {
                    predefFriendPairings = 0;
                }
                if (predefEnemyPairings < 0)
                {
                    predefEnemyPairings = 0;
                }                
                // Two pools of eligible indices: a race can be chosen once as the first member of
                // a pair and once as the second.
                List<int> predefinedFriender = new List<int>();
                List<int> predefinedFriendie = new List<int>();
                for (int i = 0; i < Level.races.Count-1; i++)
                {                    
                    predefinedFriender.Add(i);
                    predefinedFriendie.Add(i);
                }
                // The loop bounded by predefEnemyPairings sets predefinedFriendsWith on both
                // races, while the loop bounded by predefFriendPairings below sets
                // predefinedEnemiesWith.
                for (int fp = 0; fp < predefEnemyPairings; fp++)
                {
                    int fpA = predefinedFriender[random.Next(0, predefinedFriender.Count)];
                    int fpB = predefinedFriendie[random.Next(0, predefinedFriendie.Count)];
                    // Redraws until the two races differ and share no friend or enemy link in
                    // either direction.
                    while (fpA == fpB ||
                    Level.races[fpA].predefinedFriendsWith == fpB ||
                        Level.races[fpB].predefinedFriendsWith == fpA ||
                        Level.races[fpA].predefinedEnemiesWith == fpB ||
                        Level.races[fpB].predefinedEnemiesWith == fpA)                        
                        {
                        fpA = predefinedFriender[random.Next(0, predefinedFriender.Count)];
                        fpB = predefinedFriendie[random.Next(0, predefinedFriendie.Count)];
                    }
                    // Removing the chosen indices keeps a race from being drawn again in the same
                    // role, across both loops.
                    predefinedFriender.Remove(fpA);
                    predefinedFriendie.Remove(fpB);
                    Level.races[fpA].predefinedFriendsWith = fpB;
                    Level.races[fpB].predefinedFriendsWith = fpA;
                }
                for (int fp = 0; fp < predefFriendPairings; fp++)
                {
                    int fpA = predefinedFriender[random.Next(0, predefinedFriender.Count)];
                    int fpB = predefinedFriendie[random.Next(0, predefinedFriendie.Count)];
                    while (fpA == fpB ||
                        Level.races[fpA].predefinedEnemiesWith == fpB ||
                        Level.races[fpB].predefinedEnemiesWith == fpA ||
                        Level.races[fpA].predefinedFriendsWith == fpB ||
                        Level.races[fpB].predefinedFriendsWith == fpA)
                        {
                        fpA = predefinedFriender[random.Next(0, predefinedFriender.Count)];
                        fpB = predefinedFriendie[random.Next(0, predefinedFriendie.Count)];
                    }
                    predefinedFriender.Remove(fpA);
                    predefinedFriendie.Remove(fpB);
                    Level.races[fpA].predefinedEnemiesWith = fpB;
                    Level.races[fpB].predefinedEnemiesWith = fpA;
                }
            }
            if (!MainUI.initialised)
            {
                MainUI.PreInitialize();
                MainUI.Initialize();
            }
            // The galaxy is built from the seed string, which may have been generated above.
            galaxy = new Galaxy(seed, galaxyAge, galaxySize, galaxyType, playIn2D, wormholes, gasColour, revenantAttacks);
            if (!fakeGen)
            {
                turn = 0;
                // -1 means the new game has no save slot yet.
                GameOptions.lastSavedSlotNumber = -1;
                difficultyLevel = gDifficulty;
                galaxy.SetLegendaryLeaderParameters(true);
                Level.LoadArtifacts();
                Level.CreateLevelResearch(empireAge);
                // AI initialisation runs before the galaxy is generated.
                Level.CreateLevelInitialiseAI();
            }
            if (fakeGen)
            {
                galaxy.GenerateGalaxy(true, false, EmpireAge.PreWarp, playIn2D, selectedTutorial, fakeGen);
            }
            else
            {
                galaxy.GenerateGalaxy(false, true, empireAge, playIn2D, selectedTutorial, fakeGen);
            }
            Shared.generationProgress += 1000;
            Shared.generationPhase = "Eating Soup";
            if (!fakeGen)
            {
                if (GalaxyScreen.instance != null)
                {
                    GalaxyScreen.instance.BuildStarField();
                    GalaxyScreen.instance.WorkOutSensorTreaties();
                }
                // Homeworlds are colonised after generation and before the turn counter is set for
                // the chosen era.
                CreateLevelColoniseHomeworlds(empireAge);
                MainUI.taskBar.Clear();
                Level.turn = 0;
                Shared.generationProgress = 5000;
                if (empireAge == EmpireAge.SpaceExploration || empireAge == EmpireAge.SpaceColonisation)
                {
                    // These two eras start at turn 200, shown as stardate 1020.0.
                    Level.turn = 200;                    
                }
                if (empireAge == EmpireAge.FirstContact)
                {
                    CreateLevelFirstContactAdvance(empireAge);                    
                }
                if (empireAge == EmpireAge.GalacticEmpire)
                {
                    CreateLevelFirstContactAdvance(empireAge);                    
                }          
                // The steps below run in order after generation: forced turns, cleanup, tax rates,
                // homeworld names, ruin reset, planet refinding, then re-exploration of owned
                // worlds for every era but PreWarp.
                CreateLevelForceTwoTurns();
                CreateLevelCleanup();
                for (int i = 0; i < races.Count; i++)
                {
                    SetDefaultTaxRates(i);
                }
                RenameHomeworlds();
                RevertAllAncientRuins();
                ReFindPlanets();
                if (empireAge != EmpireAge.PreWarp)
                {
                    ReexploreColonisedWorlds();
                }
                Shared.generationProgress = 6000;

                // One end turn is run before the first turn is shown, and autosave is switched on
                // after it.
                EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
                GalaxyScreen.instance.autosave = true;
            }
        }
        /// <summary>
        /// Rebuilds runtime state and screens after a load or a new game: closes menus, reruns race
        /// refreshes, rebuilds the galaxy screen, and sets nebula use from the current rifts.
        /// </summary>
        private static void CreateLevelCleanup()
        {
            if (!MainUI.initialised)
            {
                MainUI.PreInitialize();
                MainUI.Initialize();
            }
            MainUI.taskBar.Clear();
            MainUI.menuMenu.Close();
            MainUI.coloniesMenu.Close();
            MainUI.researchMenu.Close();
            MainUI.fleetMenu.Close();
            MainUI.diplomacyMenu.Close();   
            // Crew names are reseeded with the seed's hash plus 1101, an offset different from the
            // one Create uses.
            CrewMember.ResetNameUsage(seed.GetHashCode() + 1101);
            // The mission is evaluated here only when no end turn is in progress.
            if (!Shared.executingEndTurnMethod)
            {
                if (singleplayerMission.realMission)
                {
                    singleplayerMission.Evaluate();                    
                }
            }
            for (int s = 0; s < galaxy.stars.Count; s++)
            {
                for (int w = 0; w < galaxy.stars[s].planets.Count; w++)
                {
                    // Ruins are recalculated only on existing planets that are already generated.
                    if (galaxy.stars[s].planets[w] != null && galaxy.stars[s].planets[w].exists)
                    {
                        if (galaxy.stars[s].planets[w].generated)
                        {
                            galaxy.stars[s].planets[w].RecalculateRuins();
                        }                        
                    }
                }
            }            
            // The research panel is scrolled before and after its refresh, but only while it is
            // initialised.
            if (((ResearchPanel)MainUI.researchMenu.panels[0]).initialised)
            {
                ((ResearchPanel)MainUI.researchMenu.panels[0]).ScrollPage(100, 100, false);
            }
            ((ResearchPanel)MainUI.researchMenu.panels[0]).Refresh();
            if (((ResearchPanel)MainUI.researchMenu.panels[0]).initialised)
            {
                ((ResearchPanel)MainUI.researchMenu.panels[0]).ScrollPage(100, 100, false);
            }
            MainUI.SaveUpdate();
            Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
            // Each refresh is a separate pass over all races, so every race finishes one step
            // before any race starts the next; trade in strategic resources is refreshed only
            // after every race's resources have been refreshed.
            for (int i = 0; i < races.Count; i++)
            {
                races[i].Update();
            }
            for (int i = 0; i < races.Count; i++)
            {
                races[i].LoadShipDesignList(-1);
            }
            for (int i = 0; i < races.Count; i++)
            {
                if (!races[i].nohomeworld && races[i].homeSystem >= 0)
                {
                    galaxy.stars[races[i].homeSystem].FindShipyard();
                }
            }
            for (int i = 0; i < races.Count; i++)
            {
                races[i].RefreshStrategicResources();
            }
            for (int i = 0; i < races.Count; i++)
            {
                races[i].RefreshStrategicResourceTrade();
            }
            // When several races have an AI, the last one's difficulty is kept.
            for (int i = 0; i < races.Count; i++)
            {
                if (races[i].galaxyAI != null)
                {
                    difficultyLevel = races[i].galaxyAI.difficulty;
                }
            }
            // The last race is taken as the revenants, matching Create, which gives it no AI.
            revenants = races[races.Count - 1];
            diplomacyQueue = new List<Diplomacy.Event>();

            GameScreen[] screens = Game1.reference.screenManager.GetScreens();
            // Any galaxy, combat, planet, diplomacy or shipyard screens still open from the
            // previous game are removed before the galaxy screen is added again.
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i] is GalaxyScreen)
                {                    
                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                }
                if (screens[i] is FleetCombat)
                {
                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                }
                if (screens[i] is PlanetScreen)
                {
                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                }
                if (screens[i] is DiplomacyScreen)
                {
                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                }
                if (screens[i] is ShipYardScreen)
                {
                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                }
            }
            Game1.reference.screenManager.AddScreenInstantly(Game1.galaxyScreen, null);
            // A player who has not broken the warp barrier starts on their home planet's screen.
            if (!races[myRace].brokeWarpBarrier)
            {
                Shared.SwitchToPlanetScreen(races[myRace].homeSystem, races[myRace].homePlanet);
            }
            Game1.galaxyScreen.WorkOutSensorTreaties();
            // Both system and ship windows are closed and their temporary fleets, ship sends and
            // select-all toggles are cleared, so nothing from the previous state carries over.
            Game1.galaxyScreen.systemWindow.CloseInstantly();
            Game1.galaxyScreen.shipWindow.CloseInstantly();
            Game1.galaxyScreen.systemWindow2.CloseInstantly();
            Game1.galaxyScreen.shipWindow2.CloseInstantly();
            Game1.galaxyScreen.systemWindow.fakeFleets = new List<Fleet>();
            Game1.galaxyScreen.systemWindow2.fakeFleets = new List<Fleet>();
            Game1.galaxyScreen.systemWindow.newFakeFleet = null;
            Game1.galaxyScreen.systemWindow2.newFakeFleet = null;
            globalSendShips = new List<Ship>();
            Game1.galaxyScreen.systemWindow.globalSendShips = new List<Ship>();
            Game1.galaxyScreen.systemWindow2.globalSendShips = new List<Ship>();
            Game1.galaxyScreen.systemWindow.selectAllShipsButton.activated = false;
            Game1.galaxyScreen.systemWindow2.selectAllShipsButton.activated = false;
            // These flags mark each UI section for refresh.
            MainUI.uiUpdatePlanetEmpire = true;            
            MainUI.uiUpdatePlanetExplore = true;                  
            MainUI.uiUpdatePlanetLeader = true;            
            MainUI.uiUpdateShipFleets = true;                            
            MainUI.uiUpdateShipDesigns = true;
            MainUI.uiUpdateShipCaptains = true;
            // Every nebula is marked unused, then only those whose indices the current rifts use
            // are marked in use again.
            for (int i = 0; i < TemporalRift.nebulasInUse.Length; i++)
            {
                TemporalRift.nebulasInUse[i] = false;
            }
            for (int i = 0; i < Level.galaxy.rifts.Count; i++)
            {
                TemporalRift.nebulasInUse[Level.galaxy.rifts[i].whichNebulaToUse] = true;
            }
            // Regenerate runs after the screens and flags are set up, followed by memory cleanup
            // and refreshed deposit descriptions.
            Regenerate();
            Shared.MemoryCleanup();            
            Deposit.UpdateDescriptions();
        }
        /// <summary>
        /// Initialises the galaxy AI and evaluates all races twice, leaving lastEvaluatedTurn at
        /// -1, a value no turn from 0 upward can equal.
        /// </summary>
        private static void CreateLevelInitialiseAI()
        {
            GalaxyAI.lastEvaluatedTurn = -1;
            GalaxyAI.Initialise();
            GalaxyAI.lastEvaluatedTurn = -1;
            GalaxyAI.EvaluateAllRaces(true);
            GalaxyAI.EvaluateAllRaces(true);
            GalaxyAI.lastEvaluatedTurn = -1;
        }
        private static void CreateLevelGalacticEmpireAdvance(EmpireAge empireAge)
        {
        }
        private static void CreateLevelFirstContactAdvance(EmpireAge empireAge)
        {
            
        }        
    }
}
