/*
 * Sets up the races for a new game and gives them a starting position. It builds the static races
 * list from races.txt, from mission race setups or from a fixed tutorial trio, and always puts the
 * Revenants last. It then assigns colours, grants starting technologies and, for AI races or later
 * start ages, develops each homeworld by running simulated turns under a planet AI governor. It
 * also reads planet leaders and ship captains from key=value text files and loads the artifact and
 * special-mission research fields into flat tech lists. The methods share the static races,
 * galaxy, random, revenants and singleplayerMission fields, so later steps index races by the
 * numbers the PickRaces overloads give them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq;
using System.IO;
using System.Globalization;

namespace Predestination
{
    public static partial class Level
    {
        /// <summary>
        /// Develops race i's homeworld at game start. Revenants are skipped. Every other race gets
        /// a full food store; AI races also have every map tile scouted. For AI races, or when the
        /// start age is not the zero enum value, the planet is then built up over simulated turns
        /// with resources topped up, and finally given a normal stock level.
        /// </summary>
        private static void ColoniseHomeworldManually(int i, EmpireAge empireAge)
        {
            if (!races[i].revenant)
            {
                // The homeworld is found by indexing galaxy.stars with the race's homeSystem and
                // that star's planets with homePlanet.
                Planet p = galaxy.stars[races[i].homeSystem].planets[races[i].homePlanet];
                p.foodStored = p.foodStorage;
                if (races[i].galaxyAI != null)
                {
                    // Runs a scout mission for every map index, so the whole surface is revealed
                    // before any building happens.
                    for (int j = 0; j < p.map.Length; j++)
                    {
                        p.CompleteScoutMission(j, null, i);
                    }
                }
            }

            if (!races[i].revenant)
            {
                // A human race is only developed here when the start age is beyond the zero value;
                // AI races are always developed.
                if (races[i].galaxyAI != null || empireAge != 0)
                {
                    Planet p = galaxy.stars[races[i].homeSystem].planets[races[i].homePlanet];

                    for (int j = 0; j < p.map.Length; j++)
                    {
                        p.CompleteScoutMission(j, null, i);
                    }

                    // Records whether the governor was created here, so it can be removed after
                    // the simulation and a player's planet is not left under AI control.
                    bool setTempAI = false;
                    if (p.aiGovernor == null)
                    {
                        p.PutAIInControl(PlanetAI.PlanetAIDifficulty.Normal, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
                        setTempAI = true;
                    }

                    // Saved because the loop below overwrites the race's spaceMoney on every pass;
                    // it is restored once the simulation ends.
                    int spaceMoney = races[i].spaceMoney;

                    p.metalStored = 10000;
                    p.foodStored = Math.Max(5000, p.foodStorage);
                    // BuildAllCities goes through aiGovernor, which is why a governor is put in
                    // place just above when the planet has none.
                    p.aiGovernor.BuildAllCities();
                    // Ten simulated turns. Before each one, metal, money and population are
                    // refilled so building is never short of stock. Food is assigned twice and the
                    // later assignment wins: with foodStorage 3000 the food stock becomes 5000.
                    for (int k = 0; k < 10; k++)
                    {
                        p.metalStored = 10000; p.foodStored = 50000; races[i].spaceMoney = 10000; p.populationStored = p.populationStorage; p.foodStored = Math.Max(5000, p.foodStorage);
                        p.TakeTurn();
                    }

                    // Only a governor created by this method is removed; a governor that was
                    // already there stays.
                    if (setTempAI) { p.aiGovernor = null; }

                    // Sets the post-simulation stock: metal 1000, the saved money, and population
                    // at 90% of storage truncated to an int. For example, storage 1250 gives 1125.
                    p.metalStored = 1000;
                    races[i].spaceMoney = spaceMoney;
                    p.populationStored = (int)(p.populationStorage * 0.9f);
                    p.foodStored = Math.Max(5000, p.foodStorage);

                    // Two more turns with food kept at least 5000 before each. The stock then ends
                    // exactly at foodStorage.
                    p.TakeTurn();
                    p.foodStored = Math.Max(5000, p.foodStorage);
                    p.TakeTurn();
                    p.foodStored = p.foodStorage;

                    // Catch-all fix for the missing roads that breaks the AI
                    p.RefreshRoads();
                    // Runs after RefreshRoads, so the empty-tile state is computed from the
                    // rebuilt road network.
                    p.RefreshMapEmpty();

                    // Tax rates are set last so the simulated turns above do not run with these
                    // values.
                    SetDefaultTaxRates(i);

                }
            }
        }

        /// <summary>
        /// Robotic races get 0 for both GDP tax and production tax; every other archetype gets 30
        /// for both.
        /// </summary>
        private static void SetDefaultTaxRates(int racenum)
        {
            if (races[racenum].archetype != Race.Archetype.Robotic)
            {
                races[racenum].taxFromGDP = 30;
                races[racenum].productionTax = 30;
            }
            else
            {
                races[racenum].taxFromGDP = 0;
                races[racenum].productionTax = 0;
            }
        }

        /// <summary>
        /// Advances the game by two full end-turn cycles during level creation. The player's
        /// homeworld is refilled to full food, energy, population and metal after each cycle, so
        /// the start does not drain its stores.
        /// </summary>
        public static void CreateLevelForceTwoTurns()
        {
            // The player's homeworld is looked up once, through myRace, and reused after both
            // turns.
            Planet hwp = galaxy.stars[races[myRace].homeSystem].planets[races[myRace].homePlanet];
            // galaxy.generated is false only while the two forced turns run; it is set back to
            // true at the end.
            galaxy.generated = false;

            EndTurn();
            Shared.EndTurnThreadCleanupAndUI();
            hwp.foodStored = hwp.foodStorage;
            hwp.energyStored = hwp.energyStorage;
            hwp.populationStored = hwp.populationStorage;
            hwp.metalStored = hwp.metalStorage;

            // The second cycle repeats the first exactly, including the cleanup call and the
            // refill to full storage.
            EndTurn();
            Shared.EndTurnThreadCleanupAndUI();
            hwp.foodStored = hwp.foodStorage;
            hwp.energyStored = hwp.energyStorage;
            hwp.populationStored = hwp.populationStorage;
            hwp.metalStored = hwp.metalStorage;

            galaxy.generated = true;
        }

        /// <summary>
        /// Grants starting research. The research panel is refreshed first. One pass then gives
        /// every non-revenant race each tech that carries any of four enabling effects. A second
        /// pass, for AI races or non-zero start ages, completes era-0 techs in every field except
        /// the last, plus era-1 shipyard techs.
        /// </summary>
        public static void CreateLevelResearch(EmpireAge empireAge)
        {
            // Refresh the research panel; MainUI.researchMenu.panels[0] is our guaranteed ResearchPanel
            if (((ResearchPanel)MainUI.researchMenu.panels[0]).initialised)
            {
                ((ResearchPanel)MainUI.researchMenu.panels[0]).ScrollPage(100, 100, false, -10000, true, false);

            }
            ((ResearchPanel)MainUI.researchMenu.panels[0]).Refresh(true);
            // ScrollPage is called both before and after Refresh, and only while the panel reports
            // it is initialised.
            if (((ResearchPanel)MainUI.researchMenu.panels[0]).initialised)
            {
                ((ResearchPanel)MainUI.researchMenu.panels[0]).ScrollPage(100, 100, false, -10000, true, false);

            }

            // give all races all staring techs
            for (int i = 0; i < races.Count; i++)
            {
                // Revenants get no starting techs in either pass.
                if (races[i].revenant != true)
                {
                    for (int h = 0; h < races[i].researchFields.Count; h++)
                    {
                        for (int j = 0; j < races[i].researchFields[h].eras.Count; j++)
                        {
                            for (int k = 0; k < races[i].researchFields[h].eras[j].blocks.Count; k++)
                            {
                                for (int l = 0; l < races[i].researchFields[h].eras[j].blocks[k].technologies.Length; l++)
                                {
                                    Technology t = races[i].researchFields[h].eras[j].blocks[k].technologies[l];
                                    if (t != null)
                                    {
                                        // Contains matches whole effect names in the list, so a
                                        // tech qualifies if any one of the four names is present.
                                        if (t.effects.Contains("enableAutomaticScouts") || t.effects.Contains("enableCurrency") || t.effects.Contains("enableRobot") || t.effects.Contains("enableResearch"))
                                        {
                                            races[i].CompleteResearch(t, false, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // give all civilised races the early shipyard infrastructure
            for (int i = 0; i < races.Count; i++)
            {
                if (races[i].revenant != true)
                {

                    if ((races[i].galaxyAI != null || empireAge != 0))
                    {
                        // The bound is Count - 1, so the last research field in each race's list
                        // is never processed by this pass.
                        for (int h = 0; h < races[i].researchFields.Count - 1; h++)
                        {
                            bool setupComplete = false;
                            // Each pass gathers candidate techs and completes one or more of them.
                            // The loop ends only when a pass finds no era-0 tech that is non-null,
                            // not locked and not lockedByTechPath.
                            while (setupComplete == false)
                            {
                                List<Technology> technolopo = new List<Technology>();
                                // j stays 0, so only the first era of the field is ever scanned
                                // for candidates.
                                int j = 0;
                                for (int k = 0; k < races[i].researchFields[h].eras[j].blocks.Count; k++)
                                {
                                    for (int l = 0; l < races[i].researchFields[h].eras[j].blocks[k].technologies.Length; l++)
                                    {
                                        Technology t = races[i].researchFields[h].eras[j].blocks[k].technologies[l];
                                        if (t != null && t.lockedByTechPath == false && t.locked == false)
                                        {
                                            technolopo.Add(t);
                                        }
                                    }
                                }

                                // if we have no techs to acquire then we're done for this field
                                if (technolopo.Count == 0)
                                {
                                    setupComplete = true;
                                }
                                else
                                {
                                    // if it's space colonisation, just instantly unlock everything - it's the final start age
                                    if (empireAge == EmpireAge.SpaceColonisation)
                                    {
                                        // For SpaceColonisation, every non-null tech in every
                                        // era-0 block is completed in a single pass, whatever its
                                        // lock state. The next pass then decides whether any
                                        // candidates remain.
                                        for (int jj = 0; jj < races[i].researchFields[h].eras[j].blocks.Count; jj++)
                                        {
                                            for (int k = 0; k < races[i].researchFields[h].eras[0].blocks[jj].technologies.Length; k++)
                                            {
                                                Technology tech = races[i].researchFields[h].eras[0].blocks[jj].technologies[k];
                                                if (tech != null)
                                                {
                                                    races[i].CompleteResearch(tech, false, false);
                                                }
                                            }
                                        }
                                    } // if this isn't a space colonisation start, just unlock normally
                                    else
                                    {
                                        // For other ages, one tech is completed per pass, so the
                                        // order PickPriorityTech imposes decides which techs a
                                        // race gets first.
                                        Technology tech = PickPriorityTech(technolopo, random, races[i]);
                                        races[i].CompleteResearch(tech, false, false);
                                    }
                                }
                            }

                            // Guarded by the era count. After era 0 is done, only the first block
                            // of era 1 is checked, and only techs whose infrastructure building
                            // has the Shipyard orbital type are completed.
                            if (races[i].researchFields[h].eras.Count > 1)
                            {
                                for (int l = 0; l < races[i].researchFields[h].eras[1].blocks[0].technologies.Length; l++)
                                {
                                    Technology tech = races[i].researchFields[h].eras[1].blocks[0].technologies[l];
                                    if (tech != null && tech.infrastructure != null)
                                    {
                                        if (tech.infrastructure.building.orbitalType == Building.OrbitalType.Shipyard)
                                        {
                                            races[i].CompleteResearch(tech, false, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one tech from a non-empty candidate list. The random index d is drawn before the
        /// scan, so the random sequence advances once per call whichever branch returns. Candidates
        /// are checked in list order, and the first match under the race's rules is returned. If
        /// nothing matches, the tech at index d is the result.
        /// </summary>
        private static Technology PickPriorityTech(List<Technology> technolopo, Random random, Race race)
        {
            int d = random.Next(0, technolopo.Count);

            for (int i = 0; i < technolopo.Count; i++)
            {
                Technology checkTech = technolopo[i];

                // For warlord races, a candidate wins when the building named first in its
                // buildings list gives a ground combat bonus or ground combat troops. Only that
                // first building is examined, through Building.Fetch.
                if (race.warlord == true)
                {
                    if (checkTech.buildings != null && checkTech.buildings.Count > 0)
                    {
                        if (Building.Fetch(checkTech.buildings[0]).groundCombatBonus > 0)
                        {
                            return checkTech;
                        }
                        else if (Building.Fetch(checkTech.buildings[0]).groundCombatTroops > 0)
                        {
                            return checkTech;
                        }
                    }
                }

                // For Robotic races, a candidate wins when one of its effects is exactly
                // "enableForgeStorage". Because both checks run per candidate, an earlier
                // candidate matching either rule beats a later one matching the other.
                if (race.archetype == Race.Archetype.Robotic)
                {
                    if (checkTech.effects != null)
                    {
                        for (int j = 0; j < checkTech.effects.Count; j++)
                        {
                            if (checkTech.effects[j] == "enableForgeStorage")
                            {
                                return checkTech;
                            }
                        }
                    }

                    if (checkTech.raceLockRace == Race.Archetype.Robotic)
                    {
                        if (checkTech.infrastructure != null)
                        {
                            if (checkTech.infrastructure.building.foodPerTurn > 0)
                            {
                                continue;
                            }
                        }
                    }
                }


            }
            // This fallback is reached only when no candidate matched a priority rule. The list
            // must be non-empty, which the caller ensures before calling.
            return technolopo[d];
        }

        /// <summary>
        /// Rebuilds availableLeaders from a key=value text file, by default
        /// Content/planetleaders.txt. The file is normalised and split into lines. Each "name" line
        /// starts a new leader, and the previous leader, if it has a name, gets UpdateStats and is
        /// added to the list. The other keys fill fields on the leader currently being built.
        /// </summary>
        private static void LoadPlanetLeaders(string directoryOverride = null)
        {
            availableLeaders = new List<PlanetLeader>();
            string filepath = "Content/planetleaders.txt";
            // A null or empty override is ignored; otherwise the override is used as the whole
            // file path.
            if (directoryOverride != null && directoryOverride.Length > 0)
            {
                filepath = directoryOverride;
            }
            string data = File.ReadAllText(filepath);

            // get rid of excess spaces
            data = data.Replace(" = ", "=");
            // Together with the lines either side, this strips one space on each side of '=' so
            // keys and values carry no padding. Only single spaces next to '=' are removed.
            data = data.Replace("= ", "=");
            data = data.Replace(" =", "=");

            // replace linebreaks with †
            data = data.Replace("\r", "†");
            // Every carriage return and newline becomes a † marker, so a CRLF line end becomes two
            // markers until the collapse below.
            data = data.Replace("\r", "†");
            data = data.Replace("\n", "†");
            data = data.Replace("\n", "†");

            // clear out tabs
            data = data.Replace("\t", "");
            data = data.Replace("\t", "");

            // get rid of excess †
            data = data.Replace("††", "†");
            // Two passes of pair replacement shrink runs of up to four markers to one. Any longer
            // run leaves empty entries, which the loop skips.
            data = data.Replace("††", "†");
            List<string> alllines = new List<string>();

            // create an empty leader as a holder
            PlanetLeader nextLeader = new PlanetLeader("", "");

            // for each line...
            string[] lines = data.Split('†');
            // Each line is handled on its own; the leader being built carries state from one line
            // to the next.
            for (int i = 0; i < lines.Length; i++)
            {
                // make sure it's valid
                if ((lines[i].Length == 0 || lines[i].StartsWith(@"//")) || lines[i].StartsWith("#")) { continue; }

                // split the line into it's parts 
                string[] linepart = lines[i].Split('=');

                // process
                if (linepart[0].ToLowerInvariant() == "name")
                {
                    // The first holder has an empty name, so the first "name" line just fills it
                    // in without adding anything to the list.
                    if (nextLeader.name.Length > 0)
                    {
                        nextLeader.UpdateStats();
                        availableLeaders.Add(nextLeader);
                        nextLeader = new PlanetLeader("", "");
                    }
                    nextLeader.name = linepart[1];
                }

                if (linepart[0].ToLowerInvariant() == "lore")
                {
                    nextLeader.description = (linepart[1]);
                }

                if (linepart[0].ToLowerInvariant() == "stat")
                {
                    PlanetLeader.PlanetLeaderStatType t = PlanetLeader.PlanetLeaderStatType.NONE;
                    // A stat value has the form type,low,high with optional percent signs. For
                    // example, "stat=X,5%,10%" becomes type X, low 5 and high 10.
                    linepart[1] = linepart[1].Replace("%", "");
                    float low, high;
                    string[] statparts = linepart[1].Split(',');
                    foreach (PlanetLeader.PlanetLeaderStatType type in Enum.GetValues(typeof(PlanetLeader.PlanetLeaderStatType)))
                    {
                        // The stat type is matched case-insensitively against the enum names; an
                        // unknown name leaves the type as NONE.
                        if (type.ToString().ToLowerInvariant() == statparts[0].ToLowerInvariant())
                        {
                            t = type;
                        }
                    }
                    // A failed TryParse leaves its output at 0, so a malformed bound is added as 0
                    // rather than throwing.
                    float.TryParse(statparts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out low);
                    float.TryParse(statparts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out high);
                    nextLeader.AddStat(t, low, high);
                }

                // Keys are compared in lower case, so "Earliest Turn" matches; values keep their
                // original case.
                if (linepart[0].ToLowerInvariant() == "earliest turn")
                {
                    int t;
                    // The integer keys below all parse with the invariant culture and also fall
                    // back to 0 when the text is not a number.
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.earliestTurn = t;
                }

                if (linepart[0].ToLowerInvariant() == "starting xp")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.xp = t;
                }

                if (linepart[0].ToLowerInvariant() == "cost to hire")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.costToHire = t;
                }

                if (linepart[0].ToLowerInvariant() == "cost per turn")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.costPerTurn = t;
                }

                if (linepart[0].ToLowerInvariant() == "technology")
                {
                    nextLeader.technology = linepart[1];
                }

                if (linepart[0].ToLowerInvariant() == "archetype restriction")
                {
                    // Unlike stat types, the archetype must match an enum name exactly, case
                    // included. With no match, neither archetype nor archetypeRestriction changes.
                    foreach (Race.Archetype type in Enum.GetValues(typeof(Race.Archetype)))
                    {
                        if (type.ToString() == linepart[1])
                        {
                            nextLeader.archetype = type;
                            nextLeader.archetypeRestriction = true;
                        }
                    }
                }

                if (linepart[0].ToLowerInvariant() == "trait restriction")
                {
                    // The trait restriction, technology and image values are stored as raw text;
                    // nothing here checks them.
                    nextLeader.traitRestriction = linepart[1];
                }

                if (linepart[0].ToLowerInvariant() == "image")
                {
                    nextLeader.imageName = linepart[1];
                }


            }
        }


        /// <summary>
        /// Rebuilds availableCaptains from Content/shipcaptains.txt, or from an override path. It
        /// uses the same normalisation, comment skipping, "name" boundaries and key set as the
        /// planet-leader loader, but builds ShipCaptain objects with their own stat enum.
        /// </summary>
        private static void LoadShipCaptains(string directoryOverride = null)
        {
            availableCaptains = new List<ShipCaptain>();
            string filepath = "Content/shipcaptains.txt";
            if (directoryOverride != null && directoryOverride.Length > 0)
            {
                filepath = directoryOverride;
            }
            string data = File.ReadAllText(filepath);

            // get rid of excess spaces
            data = data.Replace(" = ", "=");
            data = data.Replace("= ", "=");
            data = data.Replace(" =", "=");

            // replace linebreaks with †
            data = data.Replace("\r", "†");
            // As in the leader loader, line breaks become † markers and doubled markers are
            // collapsed afterwards.
            data = data.Replace("\r", "†");
            data = data.Replace("\n", "†");
            data = data.Replace("\n", "†");

            // clear out tabs
            data = data.Replace("\t", "");
            data = data.Replace("\t", "");

            // get rid of excess †
            data = data.Replace("††", "†");
            // The two collapse passes reduce runs of up to four markers to one; empty entries left
            // over are skipped by the length check.
            data = data.Replace("††", "†");
            List<string> alllines = new List<string>();

            // create an empty leader as a holder
            ShipCaptain nextLeader = new ShipCaptain("", "");

            // for each line...
            string[] lines = data.Split('†');
            for (int i = 0; i < lines.Length; i++)
            {
                // make sure it's valid
                if ((lines[i].Length == 0 || lines[i].StartsWith(@"//")) || lines[i].StartsWith("#")) { continue; }

                // split the line into it's parts 
                string[] linepart = lines[i].Split('=');

                // process
                if (linepart[0].ToLowerInvariant() == "name")
                {
                    // A captain is added only when the next "name" line arrives, and only if the
                    // captain being built already has a name.
                    if (nextLeader.name.Length > 0)
                    {
                        nextLeader.UpdateStats();
                        availableCaptains.Add(nextLeader);
                        nextLeader = new ShipCaptain("", "");
                    }
                    nextLeader.name = linepart[1];
                }

                if (linepart[0].ToLowerInvariant() == "lore")
                {
                    nextLeader.description = (linepart[1]);
                }

                if (linepart[0].ToLowerInvariant() == "stat")
                {
                    ShipCaptain.ShipCaptainStatType t = ShipCaptain.ShipCaptainStatType.NONE;
                    linepart[1] = linepart[1].Replace("%", "");
                    float low, high;
                    string[] statparts = linepart[1].Split(',');
                    foreach (ShipCaptain.ShipCaptainStatType type in Enum.GetValues(typeof(ShipCaptain.ShipCaptainStatType)))
                    {
                        // Stat type names match case-insensitively; unknown names stay NONE, and
                        // bounds that fail to parse become 0.
                        if (type.ToString().ToLowerInvariant() == statparts[0].ToLowerInvariant())
                        {
                            t = type;
                        }
                    }
                    float.TryParse(statparts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out low);
                    float.TryParse(statparts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out high);
                    nextLeader.AddStat(t, low, high);
                }

                if (linepart[0].ToLowerInvariant() == "earliest turn")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.earliestTurn = t;
                }

                if (linepart[0].ToLowerInvariant() == "starting xp")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.xp = t;
                }

                if (linepart[0].ToLowerInvariant() == "cost to hire")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.costToHire = t;
                }

                if (linepart[0].ToLowerInvariant() == "cost per turn")
                {
                    int t;
                    int.TryParse(linepart[1], NumberStyles.Any, CultureInfo.InvariantCulture, out t);
                    nextLeader.costPerTurn = t;
                }

                if (linepart[0].ToLowerInvariant() == "technology")
                {
                    nextLeader.technology = linepart[1];
                }

                if (linepart[0].ToLowerInvariant() == "archetype restriction")
                {
                    foreach (Race.Archetype type in Enum.GetValues(typeof(Race.Archetype)))
                    {
                        // Archetype names must match exactly, case included, before the
                        // restriction flag is set.
                        if (type.ToString() == linepart[1])
                        {
                            nextLeader.archetype = type;
                            nextLeader.archetypeRestriction = true;
                        }
                    }
                }

                if (linepart[0].ToLowerInvariant() == "trait restriction")
                {
                    nextLeader.traitRestriction = linepart[1];
                }

                if (linepart[0].ToLowerInvariant() == "image")
                {
                    nextLeader.imageName = linepart[1];
                }


            }
        }

        /// <summary>
        /// Replaces races with numPicked default Race objects, each with home star type 2 and a
        /// Terran home planet. No Revenants entry is added, and no race numbers or techs are
        /// assigned.
        /// </summary>
        public static void FakePickRaces(int numPicked)
        {
            Level.races = new List<Race>();
            for (int i = 0; i < numPicked; i++)
            {
                Race r = new Race();
                r.homeSystemStarType = 2;
                r.homePlanetType = Planet.EnvironmentType.Terran;
                Level.races.Add(r);
            }
        }

        /// <summary>
        /// When tutorials are loaded, builds a fixed three-race setup: Renegades with a science
        /// crashed ship, Sauros, and Revenants last, each with a fixed government. Otherwise it
        /// wraps the player's race in a list and hands it to the List&lt;Race&gt; overload.
        /// </summary>
        public static void PickRaces(int numPlayers, Race playersRace, bool fakeGen)
        {
            if (TutorialPopup.tutorials != null && TutorialPopup.tutorials.Count > 0)
            {
                races = new List<Race>();
                // The constructor receives the name, the race's index and a total of 3, matching
                // the three races built here.
                races.Add(new Race("Renegades", 0, 3, fakeGen));
                races.Add(new Race("Sauros", 1, 3, fakeGen));
                races.Add(new Race("Revenants", 2, 3, fakeGen));
                revenants = races[races.Count - 1];

                races[0].leader = new Race.Leader(races[0], Race.Leader.GovernmentType.Democracy);
                races[1].leader = new Race.Leader(races[1], Race.Leader.GovernmentType.Monarchy);
                races[2].leader = new Race.Leader(races[2], Race.Leader.GovernmentType.Collective);

                races[0].crashedShipType = Race.CrashedShipType.Science;
                races[1].crashedShipType = Race.CrashedShipType.None;
                races[2].crashedShipType = Race.CrashedShipType.None;

                // Each race gets its index as number, then Update, then starting tech for its
                // archetype; revenants is reassigned to whichever race is flagged revenant.
                for (int i = 0; i < races.Count; i++)
                {
                    races[i].number = i;
                    races[i].Update();
                    races[i].LoadStartingTech(races[i].archetype);
                    if (races[i].revenant == true)
                    {
                        revenants = races[i];
                    }
                }
            }
            else
            {
                // A null playersRace leaves the list empty, so every non-revenant race is drawn at
                // random.
                List<Race> preSelectedRaceData = new List<Race>();
                if (playersRace != null)
                {
                    preSelectedRaceData.Add(playersRace);
                }

                PickRaces(numPlayers, preSelectedRaceData, fakeGen);
            }
        }

        /// <summary>
        /// Turns mission race setups into Race objects at indices 0..n-1, using a total of
        /// numPlayers + 1. For most numeric overrides a negative value means keep the Race default.
        /// Boolean flags are only ever switched on, and names apply only when non-empty. After the
        /// main overload places these races, preMeet links are applied by name.
        /// </summary>
        public static void PickRaces(int numPlayers, List<SingleplayerMission.RaceSetup> preSelectedRaceData, bool fakeGen)
        {
            List<Race> preSelectedRaces = new List<Race>();
            for (int i = 0; i < preSelectedRaceData.Count; i++)
            {
                Race r = new Race(preSelectedRaceData[i].name, i, numPlayers + 1, fakeGen);

                r.crashedShipType = preSelectedRaceData[i].crashedShip;
                if (preSelectedRaceData[i].crashedShipsStarting >= 0)
                {
                    r.homePlanetStartingCrashedShips = preSelectedRaceData[i].crashedShipsStarting;
                }
                if (preSelectedRaceData[i].crashedShipsTotal >= 0)
                {
                    r.homePlanetCrashedShips = preSelectedRaceData[i].crashedShipsTotal;
                }

                if (preSelectedRaceData[i].homeworldAnomaliesCargo >= 0)
                {
                    r.homePlanetAnomaliesCargo = preSelectedRaceData[i].homeworldAnomaliesCargo;
                }

                if (preSelectedRaceData[i].homeworldAnomaliesLifesigns >= 0)
                {
                    r.homePlanetAnomaliesLifesigns = preSelectedRaceData[i].homeworldAnomaliesLifesigns;
                }

                if (preSelectedRaceData[i].ruinsStarting >= 0)
                {
                    r.homePlanetStartingRuins = preSelectedRaceData[i].ruinsStarting;
                }
                if (preSelectedRaceData[i].ruinsTotal >= 0)
                {
                    r.homePlanetAncientRuins = preSelectedRaceData[i].ruinsTotal;
                }

                if (preSelectedRaceData[i].homeworldGoldDeposits >= 0)
                {
                    r.homePlanetGold = preSelectedRaceData[i].homeworldGoldDeposits;
                }

                // Coal uses > 0 rather than >= 0, so a setup value of 0 cannot override the
                // default.
                if (preSelectedRaceData[i].homeworldCoalDeposits > 0)
                {
                    r.homePlanetStartingCoal = preSelectedRaceData[i].homeworldCoalDeposits;
                }

                if (preSelectedRaceData[i].homeworldRevenantConquer == true)
                {
                    r.homeworldRevenantConquer = true;
                }

                if (preSelectedRaceData[i].homeworldDelete == true)
                {
                    r.nohomeworld = true;
                }

                if (preSelectedRaceData[i].homeworldRename != null && preSelectedRaceData[i].homeworldRename.Length > 0)
                {
                    r.homePlanetName = preSelectedRaceData[i].homeworldRename;
                }

                if (preSelectedRaceData[i].homeworldStarRename != null && preSelectedRaceData[i].homeworldStarRename.Length > 0)
                {
                    r.homeSystemName = preSelectedRaceData[i].homeworldStarRename;
                }

                if (preSelectedRaceData[i].homeworldOrbit >= 0)
                {
                    r.homeworldOrbit = preSelectedRaceData[i].homeworldOrbit;
                }

                if (preSelectedRaceData[i].manualPlanetCreation == true)
                {
                    r.manualPlanetCreation = true;
                }

                // The colonise-all options are copied as a group, and only when the list is
                // non-empty; the same holds for the colonise-half and home-system-create groups
                // below.
                if (preSelectedRaceData[i].coloniseAll != null && preSelectedRaceData[i].coloniseAll.Count > 0)
                {
                    r.coloniseAll = preSelectedRaceData[i].coloniseAll;
                    r.coloniseAllRange = preSelectedRaceData[i].coloniseAllRange;
                    r.coloniseAllAvoidHomeworld = preSelectedRaceData[i].coloniseAllAvoidHomeworld;
                    r.coloniseAllLimit = preSelectedRaceData[i].coloniseAllLimit;
                }

                if (preSelectedRaceData[i].coloniseHalf != null && preSelectedRaceData[i].coloniseHalf.Count > 0)
                {
                    r.coloniseHalf = preSelectedRaceData[i].coloniseHalf;
                    r.coloniseHalfRange = preSelectedRaceData[i].coloniseHalfRange;
                    r.coloniseHalfAvoidHomeworld = preSelectedRaceData[i].coloniseHalfAvoidHomeworld;
                }

                // The destroy-all-planets flag and the three steal-planet fields are copied
                // unconditionally, even when the setup leaves them at their defaults.
                r.homeSystemDestroyAllPlanets = preSelectedRaceData[i].homeSystemDestroyAllPlanets;
                if (preSelectedRaceData[i].homeSystemCreate != null && preSelectedRaceData[i].homeSystemCreate.Count > 0)
                {
                    r.homeSystemCreate = preSelectedRaceData[i].homeSystemCreate;
                    r.homeSystemCreateNumber = preSelectedRaceData[i].homeSystemCreateNumber;
                    r.homeSystemCreateSize = preSelectedRaceData[i].homeSystemCreateSize;
                    r.homeSystemCreateName = preSelectedRaceData[i].homeSystemCreateName;
                    r.homeSystemCreateAncientRuins = preSelectedRaceData[i].homeSystemCreateAncientRuins;
                }

                r.stealPlanetFromRace = preSelectedRaceData[i].stealPlanetFromRace;
                r.stealPlanetFromRaceCondition = preSelectedRaceData[i].stealPlanetFromRaceCondition;
                r.stealPlanetFromRaceType = preSelectedRaceData[i].stealPlanetFromRaceType;

                preSelectedRaces.Add(r);
            }

            // Dispatches to the List<Race> overload, which keeps these races first and in order,
            // so setup entry i becomes races[i].
            PickRaces(numPlayers, preSelectedRaces, fakeGen);

            for (int i = 0; i < preSelectedRaceData.Count; i++)
            {
                for (int j = 0; j < Level.races.Count; j++)
                {
                    // Setups are matched to races by exact, case-sensitive name equality.
                    if (preSelectedRaceData[i].name == Level.races[j].name)
                    {
                        if (preSelectedRaceData[i].preMeet != null && preSelectedRaceData[i].preMeet.Count > 0)
                        {
                            for (int k = 0; k < preSelectedRaceData[i].preMeet.Count; k++)
                            {
                                // preMeet entries are indices into Level.races and are applied in
                                // both directions. For example, a race at index 0 with preMeet [2]
                                // sets races[0].metRaces[2] and races[2].metRaces[0].
                                int m = preSelectedRaceData[i].preMeet[k];
                                Level.races[j].metRaces[m] = true;
                                Level.races[m].metRaces[j] = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the final races list. Explicit races come first in their given order. Random
        /// distinct names from races.txt fill the list up to numPlayers, and Revenants are appended
        /// last with a Collective leader. With 2 explicit races and numPlayers 5, three names are
        /// drawn and the list holds 6 races.
        /// </summary>
        public static void PickRaces(int numPlayers, List<Race> racesToExplicitlyPick, bool fakeGen)
        {
            races = new List<Race>();
            string filepath = "Content/Races/races.txt";
            string data = File.ReadAllText(filepath);

            // get rid of excess spaces
            data = data.Replace(" ; ", ";");
            // Spaces around ';' are removed, and line breaks and tabs are deleted entirely, so
            // names in the file must be separated by ';' rather than by newlines alone.
            data = data.Replace("; ", ";");
            data = data.Replace(" ;", ";");
            // clear out line breaks
            data = data.Replace("\r", "");
            data = data.Replace("\n", "");
            // clear out tabs
            data = data.Replace("\t", "");

            string[] racenames = data.Split(';');
            List<string> racenames_noduplicates = new List<string>();
            for (int i = 0; i < racenames.Length; i++)
            {
                // Entries of three characters or fewer are dropped, which includes empty entries
                // from a trailing ';'.
                if (racenames[i].Length > 3)
                {
                    bool duplicate = false;
                    for (int j = 0; j < racesToExplicitlyPick.Count; j++)
                    {
                        // A name already used by an explicit race, compared case-insensitively, is
                        // left out of the random pool.
                        if (racesToExplicitlyPick[j].name.ToLowerInvariant() == racenames[i].ToLowerInvariant())
                        {
                            duplicate = true;
                        }
                    }

                    if (!duplicate)
                    {
                        racenames_noduplicates.Add(racenames[i]);
                    }
                }
            }
            // Holds pool indices already drawn, so no random name is picked twice.
            List<int> usedraces = new List<int>();
            usedraces.Add(-1);

            for (int i = 0; i < racesToExplicitlyPick.Count; i++)
            {
                races.Add(racesToExplicitlyPick[i]);
            }

            int humanCount = racesToExplicitlyPick.Count;

            // Draws are repeated until an unused index comes up. The pool must hold at least
            // numPlayers minus the explicit count names, or this loop never ends.
            for (int i = humanCount; i < numPlayers; i++)
            {
                int n = -1;
                do
                {
                    n = random.Next(0, racenames_noduplicates.Count);
                }
                while (usedraces.Contains(n));
                // Each random race gets its list index i and a total of numPlayers + 1, the same
                // total the other overloads pass.
                races.Add(new Race(racenames_noduplicates[n], i, numPlayers + 1, fakeGen));
                usedraces.Add(n);
            }

            races.Add(new Race("Revenants", numPlayers, numPlayers + 1, fakeGen));
            revenants = races[races.Count - 1];
            // move back to one leader please
            revenants.leader = new Race.Leader(revenants, Race.Leader.GovernmentType.Collective);

            // When fakeGen is true, races keep the numbers their constructors were given and get
            // no starting tech here.
            if (fakeGen == false)
            {
                for (int i = 0; i < races.Count; i++)
                {
                    races[i].number = i;
                    races[i].LoadStartingTech(races[i].archetype);
                    if (races[i].revenant == true)
                    {
                        revenants = races[i];
                    }
                }
            }
        }

        /// <summary>
        /// Colours the races from an eight-colour palette. Race 0 takes palette[playerColour],
        /// which must be 0..7, and that colour leaves the pool. Revenants are grey. Every other
        /// race takes a random remaining colour without replacement, so at most seven other
        /// non-revenant races can be coloured.
        /// </summary>
        public static void PickRaceColours(int playerColour, Random rand)
        {
            List<Color> cols = new List<Color>();
            cols.Add(new Color(47, 204, 113));
            cols.Add(new Color(232, 76, 61));
            cols.Add(new Color(241, 196, 15));
            cols.Add(new Color(231, 126, 35));
            cols.Add(new Color(53, 97, 221));
            cols.Add(new Color(52, 188, 222));
            cols.Add(new Color(156, 89, 184));
            cols.Add(new Color(222, 52, 196));

            for (int i = 0; i < races.Count; i++)
            {
                if (i == 0)
                {
                    races[i].colour = cols[playerColour];
                    cols.RemoveAt(playerColour);
                }
                else if (races[i].revenant)
                {
                    races[i].colour = new Color(128, 128, 128);
                }
                else
                {
                    // r is drawn from the shrinking pool and removed at once, so no two races
                    // share a palette colour.
                    int r = rand.Next(0, cols.Count);
                    races[i].colour = cols[r];
                    cols.RemoveAt(r);
                }
                // The glow colour is built with half the base colour's brightness. For example,
                // (232,76,61) scales to about (116,38,30).
                races[i].hexColourInTacticalCombat = new Colour(races[i].colour);
                races[i].hexColourInTacticalCombatGlow = new Colour(races[i].colour, new Color(races[i].colour.ToVector3() / 2f), 2, false);
            }
        }

        /// <summary>
        /// Loads three artifact research fields from the Artifacts folder with 999 as the third
        /// argument, and flattens each into its own tech list for ruins, ships and Revenant ships.
        /// </summary>
        private static void LoadArtifacts()
        {
            ResearchField r = Race.LoadResearchFieldFromFileAndProcess(null, "Ruin Artifacts", 999, singleplayerMission, "Artifacts");
            ruinArtifacts = r.Flatten();

            ResearchField r2 = Race.LoadResearchFieldFromFileAndProcess(null, "Ship Artifacts", 999, singleplayerMission, "Artifacts");
            shipArtifacts = r2.Flatten();

            ResearchField r3 = Race.LoadResearchFieldFromFileAndProcess(null, "Revenant Ship Artifacts", 999, singleplayerMission, "Artifacts");
            shipArtifactsRevenant = r3.Flatten();
        }

        /// <summary>
        /// Loads the special mission tech field from the default folder and stores the flattened
        /// list on singleplayerMission, which must be non-null when this runs.
        /// </summary>
        private static void LoadSpecialTechs()
        {
            ResearchField r = Race.LoadResearchFieldFromFileAndProcess(null, "Special Mission Techs", 999, singleplayerMission, "");
            singleplayerMission.specialTechs = r.Flatten();
        }

    }
}
