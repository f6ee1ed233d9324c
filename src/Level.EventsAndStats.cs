/*
 * Runs per-turn game events and bookkeeping on the shared static state of Level: the races, the
 * galaxy's stars and planets, the fleets, the trade routes and the turn counters. The commander
 * and disaster rolls each build a list of candidates, pick one at random and either queue a popup
 * for the local human race or act for the other races directly. UpdateStats is the money path: it
 * zeroes spaceMoneyPerTurn, builds a peace matrix for the blockade refresh, rebuilds trade routes,
 * runs the per-star updates and only then applies race-wide costs through UpdateSpaceMoneyPerTurn.
 * Race meetings, era unlocks with their crashed-ship start, colony-ship removal and fleet merging
 * all edit the same lists in place.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Predestination
{
    public static partial class Level
    {
        /// <summary>
        /// Counts the race's leaderOfferCounter down on every call and rolls against odds once it
        /// reaches zero. It returns true only when that roll succeeds, even if no candidate
        /// qualified or an AI race declined. The counter is reset only on success, so after a
        /// failed roll it stays at or below zero and the roll is retried on every later call.
        /// </summary>
        private static bool RollCommanderEvent(int i, float odds)
        {
            // The decrement runs even when the counter is already at or below zero, so the value
            // keeps falling between successful rolls.
            races[i].leaderOfferCounter--;

            if (races[i].leaderOfferCounter <= 0)
            {
                // NextDouble returns a value in [0, 1), so odds of 0.2 succeed about one call in
                // five.
                if (Shared.random.NextDouble() <= odds)
                {
                    ShipCaptain selectedShipCaptain = null;
                    PlanetLeader selectedPlanetLeader = null;

                    bool isLegendary = false;

                    // The two refs both start null here and the selector assigns at most one of
                    // them, so at most one of the blocks below runs. Both stay null when nothing
                    // qualifies.
                    SelectCaptainOrLeaderAtRandom(i, ref selectedShipCaptain, ref selectedPlanetLeader);

                    if (selectedPlanetLeader != null)
                    {
                        // Only the local race with no galaxy AI gets a popup offer. Any other
                        // race, including the local one while an AI runs it, goes to the random
                        // branch.
                        if (myRace == i && races[myRace].galaxyAI == null)
                        {
                            MainUI.PopupInfo thisPopup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.PlanetLeaderOffer);
                            string packagedString = "Planet Leader: " + selectedPlanetLeader.name;
                            thisPopup.AddTitle(packagedString, 16, true);
                            thisPopup.AddJingle("Jingle Discovery", 0.5f);
                            thisPopup.AddPlanetLeader(selectedPlanetLeader, isLegendary, false, false);

                            MainUI.AddPopupToOpenedQueue(thisPopup);
                        }
                        else
                        {
                            // Non-player races take the leader only 15% of the time. If they
                            // decline, the offer is lost, but the counter below still resets.
                            if (Shared.random.NextDouble() <= 0.15f)
                            {
                                races[i].AddPlanetLeader(selectedPlanetLeader);
                            }
                        }
                    }

                    if (selectedShipCaptain != null)
                    {
                        if (myRace == i && races[myRace].galaxyAI == null)
                        {
                            MainUI.PopupInfo thisPopup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainOffer);
                            string packagedString = "Ship Captain: " + selectedShipCaptain.name;
                            thisPopup.AddTitle(packagedString, 16, true);
                            thisPopup.AddJingle("Jingle Discovery", 0.5f);
                            thisPopup.AddShipCaptain(selectedShipCaptain, isLegendary, false, false);

                            MainUI.AddPopupToOpenedQueue(thisPopup);
                        }
                        else
                        {
                            if (Shared.random.NextDouble() <= 0.15f)
                            {
                                races[i].AddShipCaptain(selectedShipCaptain);
                            }
                        }
                    }

                    // Random.Next excludes its upper bound, so the new counter lies in [frequency
                    // - variance, frequency + variance - 1]. For example, frequency 20 and
                    // variance 5 give 15 to 24. A variance of 0 gives exactly the frequency.
                    races[i].leaderOfferCounter = galaxy.legendaryLeaderFrequency + Shared.random.Next(-galaxy.legendaryLeaderVariance, galaxy.legendaryLeaderVariance);
                    if (races[i].enableLeaders)
                    {
                        // Integer division cuts the counter by a quarter, rounded down: 20 becomes
                        // 20 - 5 = 15.
                        races[i].leaderOfferCounter -= races[i].leaderOfferCounter / 4;
                    }
                    if (races[i].charismatic)
                    {
                        // This applies after the enableLeaders cut, so the two traits stack: 15
                        // becomes 15 - 5 = 10.
                        races[i].leaderOfferCounter -= races[i].leaderOfferCounter / 3; //different category to warmongers!
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }





        /// <summary>
        /// Filters the captain and leader pools by timing and trait restrictions, then gives a
        /// leader on a roll of 0.5 or less when any qualify, and a captain otherwise. If no leaders
        /// qualify, a captain is chosen whenever one exists, whatever the roll. If the roll is
        /// above 0.5 and no captain qualifies, nothing is chosen even when leaders exist. The
        /// method only assigns and never clears the refs.
        /// </summary>
        public static void SelectCaptainOrLeaderAtRandom(int raceID, ref ShipCaptain shipCaptain, ref PlanetLeader planetLeader)
        {
            List<ShipCaptain> possibleShipCaptains = new List<ShipCaptain>();
            for (int i = 0; i < availableCaptains.Count; i++)
            {
                // Captains are gated by turns elapsed since commanderTurn. For example, turn 30
                // with commanderTurn 10 gives 20, which admits captains with earliestTurn up to
                // 20.
                if (turn - commanderTurn >= availableCaptains[i].earliestTurn)
                {
                    if (races[raceID].MeetsRestrictions(availableCaptains[i].traitRestriction))
                    {
                        possibleShipCaptains.Add(availableCaptains[i]);
                    }
                }
            }

            List<PlanetLeader> possiblePlanetLeaders = new List<PlanetLeader>();
            for (int i = 0; i < availableLeaders.Count; i++)
            {
                // Leaders, unlike captains, are gated by the absolute turn number.
                if (turn >= availableLeaders[i].earliestTurn)
                {
                    if (races[raceID].MeetsRestrictions(availableLeaders[i].traitRestriction))
                    {
                        possiblePlanetLeaders.Add(availableLeaders[i]);
                    }
                }
            }

            double odds = Shared.random.NextDouble();
            if (possiblePlanetLeaders.Count > 0 && odds <= 0.5f)
            {
                // Next(0, Count) returns an index from 0 to Count - 1, so each qualifying leader
                // is equally likely.
                planetLeader = possiblePlanetLeaders[Shared.random.Next(0, possiblePlanetLeaders.Count)];
            }
            else if (possibleShipCaptains.Count > 0)
            {
                shipCaptain = possibleShipCaptains[Shared.random.Next(0, possibleShipCaptains.Count)];
            }
        }

        /// <summary>
        /// Collects every (disaster, planet) pair that is possible this turn. It then ticks down
        /// the immunity timers, drops pairs whose owner is immune, rolls each remaining pair and
        /// picks one success uniformly. It returns true when any pair rolled, even if the chosen
        /// planet is not the local player's. In that case nothing more happens here, because only
        /// the player's own planet gets a popup.
        /// </summary>
        private static bool RollDisasterEvent()
        {
            bool found = false;

            // These two lists are parallel by index, so every add or remove must touch both at the
            // same position.
            List<Disaster> thisTurnsDisasters = new List<Disaster>();
            List<Planet> thisTurnsDisastersPlanets = new List<Planet>();
            for (int i = 0; i < galaxy.stars.Count; i++)
            {
                for (int i2 = 0; i2 < galaxy.stars[i].planets.Count; i2++)
                {
                    // Only existing, owned planets with at least one colony are considered. A
                    // planet appears once for each disaster whose CheckIfPossible accepts it.
                    if (galaxy.stars[i].planets[i2].exists && galaxy.stars[i].planets[i2].owner >= 0 && galaxy.stars[i].planets[i2].colonies.Count > 0)
                    {
                        for (int eventNo = 0; eventNo < Disaster.disasters.Count; eventNo++)
                        {
                            if (Disaster.disasters[eventNo].CheckIfPossible(galaxy.stars[i].planets[i2]))
                            {
                                thisTurnsDisasters.Add(Disaster.disasters[eventNo]);
                                thisTurnsDisastersPlanets.Add(galaxy.stars[i].planets[i2]);
                            }
                        }
                    }
                }
            }

            for (int raceNum = 0; raceNum < races.Count; raceNum++)
            {
                // disasterImmunity and disasterImmunityCounter are parallel lists. Timers tick
                // before the filter below, so an immunity with 1 turn left drops to 0 and is
                // removed before it can block anything this turn.
                for (int immunityNum = 0; immunityNum < races[raceNum].disasterImmunity.Count; immunityNum++)
                {
                    races[raceNum].disasterImmunityCounter[immunityNum]--;
                    if (races[raceNum].disasterImmunityCounter[immunityNum] <= 0)
                    {
                        races[raceNum].disasterImmunityCounter.RemoveAt(immunityNum);
                        // The post-decrement makes the loop revisit the index that the next entry
                        // has just shifted into.
                        races[raceNum].disasterImmunity.RemoveAt(immunityNum--);
                    }
                }
            }

            for (int i = 0; i < thisTurnsDisasters.Count; i++)
            {
                string eventNameLowered = thisTurnsDisasters[i].name.ToLowerInvariant();

                bool removeEvent = false;
                // The entry "all" blocks every disaster for that owner.
                if (races[thisTurnsDisastersPlanets[i].owner].disasterImmunity.Contains("all"))
                {
                    removeEvent = true;
                }
                else
                {
                    for (int s = 0; s < races[thisTurnsDisastersPlanets[i].owner].disasterImmunity.Count; s++)
                    {
                        // The match is a case-insensitive substring test. For example, an immunity
                        // entry "quake" removes any disaster whose lowercased name contains
                        // "quake".
                        if (eventNameLowered.Contains(races[thisTurnsDisastersPlanets[i].owner].disasterImmunity[s].ToLowerInvariant()))
                        {
                            removeEvent = true;
                        }
                    }
                }

                if (removeEvent)
                {
                    thisTurnsDisasters.RemoveAt(i);
                    // Decrementing i makes the next pass check the pair that shifted into this
                    // slot.
                    thisTurnsDisastersPlanets.RemoveAt(i--);
                }
            }

            List<Disaster> thisTurnsDisastersModified = new List<Disaster>();
            List<Planet> thisTurnsDisastersPlanetsModified = new List<Planet>();

            if (thisTurnsDisasters.Count > 0)
            {
                for (int i = 0; i < thisTurnsDisasters.Count; i++)
                {
                    Disaster disaster = thisTurnsDisasters[i];
                    Planet planet = thisTurnsDisastersPlanets[i];
                    // Each surviving pair is rolled on its own, so several can succeed in one
                    // turn, but only one is used below.
                    bool rolled = disaster.RollChance(random);
                    if (rolled)
                    {
                        thisTurnsDisastersModified.Add(disaster);
                        thisTurnsDisastersPlanetsModified.Add(planet);
                    }
                }
            }

            //If an event occurred then build an event
            if (thisTurnsDisastersModified.Count > 0)
            {
                found = true;

                // One success is chosen uniformly, and the other successes this turn are
                // discarded.
                int eventPick = random.Next(0, thisTurnsDisastersModified.Count);
                Disaster eventImageToUse = thisTurnsDisastersModified[eventPick];
                Planet chosenPlanet = thisTurnsDisastersPlanetsModified[eventPick];
                if (chosenPlanet.owner == myRace && races[myRace].galaxyAI == null)
                {

                    MainUI.PopupInfo thisPopup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.RandomEvent);

                    // The disaster's name is used as the title template. %planet% and %star% are
                    // filled from the chosen planet and its parent star.
                    string packagedString = eventImageToUse.name.Replace("%planet%", chosenPlanet.name);
                    packagedString = packagedString.Replace("%star%", chosenPlanet.parentStar.name);
                    thisPopup.AddTitle(packagedString, 16, true);

                    // iconName is used as a key into Disaster.eventIcons, so every disaster's icon
                    // name must be present there.
                    thisPopup.AddImage(Disaster.eventIcons[eventImageToUse.iconName], 1f, false, new Vector2(0.05f, 0.1f));

                    string packagedStringDescription = eventImageToUse.description.Replace("%planet%", chosenPlanet.name);
                    packagedStringDescription = packagedStringDescription.Replace("%star%", chosenPlanet.parentStar.name);
                    // options must have at least one entry. When the first option uses either
                    // close-button icon, the description is added with 0.8 as its last argument
                    // instead of 0.4.
                    if (eventImageToUse.options[0].iconName.ToLowerInvariant() == "rightclosebutton" || eventImageToUse.options[0].iconName.ToLowerInvariant() == "leftclosebutton")
                    {
                        thisPopup.AddText(packagedStringDescription, 10, true, 0.2f, 0.8f);
                    }
                    else
                    {
                        thisPopup.AddText(packagedStringDescription, 10, true, 0.2f, 0.4f);
                    }

                    thisPopup.AddDisaster(eventImageToUse, chosenPlanet, chosenPlanet.parentStar);

                    // A missing or empty jingle falls back to "Jingle Big Discovery".
                    if (eventImageToUse.jingle != null && eventImageToUse.jingle.Length > 0)
                    {
                        thisPopup.AddJingle(eventImageToUse.jingle, 0.5f);
                    }
                    else
                    {
                        thisPopup.AddJingle("Jingle Big Discovery", 0.5f);
                    }

                    MainUI.AddPopupToOpenedQueue(thisPopup);
                }
            }

            return found;
        }

        /// <summary>
        /// Recomputes per-turn money, blockades, trade routes and star stats. A negative
        /// raceOverride means all races; otherwise only that race's money is zeroed, and
        /// UpdateSpaceMoneyPerTurn below runs only for the races that were zeroed.
        /// </summary>
        public static void UpdateStats(int raceOverride)
        {
            for (int i = 0; i < races.Count; i++)
            {
                if (raceOverride == i || raceOverride < 0)
                {
                    races[i].spaceMoneyPerTurn = 0;
                }
            }

            // The matrix is races.Count by races.Count and starts all false. Cell [i][j] becomes
            // true when race i holds a Peace treaty with race j, and every star gets the matrix
            // for its blockade refresh.
            List<List<bool>> raceBlockades = new List<List<bool>>();
            for (int i = 0; i < races.Count; i++)
            {
                List<bool> rb = new List<bool>();
                for (int i2 = 0; i2 < races.Count; i2++)
                {
                    rb.Add(false);
                }
                raceBlockades.Add(rb);
            }

            for (int i = 0; i < races.Count; i++)
            {
                for (int i2 = 0; i2 < races[i].treaties.Count; i2++)
                {
                    if (races[i].treaties[i2].type == Diplomacy.Treaty.TreatyType.Peace)
                    {
                        // Only race i's own treaty list sets row i, so the matrix is symmetric
                        // only if both races store the treaty.
                        raceBlockades[i][races[i].treaties[i2].raceOfReceiver] = true;
                    }
                }
            }

            for (int i = 0; i < galaxy.stars.Count; i++)
            {
                galaxy.stars[i].RefreshBlockadedStatus(raceBlockades);
            }

            // Trade routes are rebuilt after every star has refreshed its blockade status, because
            // UpdateAllTradeRoutes reads each planet's blockaded flag.
            UpdateAllTradeRoutes();
            for (int i = 0; i < galaxy.stars.Count; i++)
            {
                // For each star, the four calls run in this fixed order, with raceOverride passed
                // through to the ones that accept it.
                galaxy.stars[i].ReOrderInfrastructure(raceOverride);
                galaxy.stars[i].UpdateStats(raceOverride);
                galaxy.stars[i].UpdatePropaganda();
                galaxy.stars[i].UpdateSpaceMoneyPerTurn(raceOverride);
            }

            for (int i = 0; i < races.Count; i++)
            {
                if (raceOverride == i || raceOverride < 0)
                {
                    // Race-wide costs and bonuses are applied after every star's per-turn money
                    // has been computed, on top of the value zeroed at the start.
                    UpdateSpaceMoneyPerTurn(i);
                }
            }
        }

        /// <summary>
        /// Clears each existing planet's imports and exports, removes routes that can no longer
        /// trade, and recomputes each route's blockade flag. It attaches only unblockaded routes to
        /// their end planets. Routes that have just become blockaded are grouped by star so that
        /// the player gets one warning per affected system. Planets that do not exist keep their
        /// old lists.
        /// </summary>
        public static void UpdateAllTradeRoutes()
        {
            for (int i = 0; i < galaxy.stars.Count; i++)
            {
                for (int i2 = 0; i2 < galaxy.stars[i].planets.Count; i2++)
                {
                    if (galaxy.stars[i].planets[i2].exists)
                    {
                        galaxy.stars[i].planets[i2].imports = new List<TradeRoute>();
                        galaxy.stars[i].planets[i2].exports = new List<TradeRoute>();
                    }
                }
            }

            Planet.CanTradeResponse whyInvalid;
            for (int i = 0; i < tradeRoutes.Count; i++)
            {
                Star starO = galaxy.stars[tradeRoutes[i].starOrigin];
                Planet planetO = starO.planets[tradeRoutes[i].planetOrigin];
                // Removal is permanent, and the index step-back keeps the scan from skipping the
                // route that shifts into slot i.
                whyInvalid = planetO.CanTradeWith(tradeRoutes[i].owner, tradeRoutes[i].starDestination, tradeRoutes[i].planetDestination);
                if (whyInvalid != Planet.CanTradeResponse.CanTrade)
                {
                    tradeRoutes.RemoveAt(i--);
                }
            }

            List<TradeRoute> newlyBlockadedRoutes = new List<TradeRoute>();
            List<Star> blockadedSystems = new List<Star>();
            List<int> blockadedRaces = new List<int>();
            List<int> blockadeRacesCount = new List<int>();
            List<bool> blockadedMine = new List<bool>();


            for (int i = 0; i < tradeRoutes.Count; i++)
            {
                // The old flag is kept so that only a change from unblockaded to blockaded counts
                // as newly blockaded.
                bool previouslyBlockaded = tradeRoutes[i].blockaded;
                tradeRoutes[i].blockaded = false;

                Star starO = galaxy.stars[tradeRoutes[i].starOrigin];
                Planet planetO = starO.planets[tradeRoutes[i].planetOrigin];
                Star starD = galaxy.stars[tradeRoutes[i].starDestination];
                Planet planetD = starD.planets[tradeRoutes[i].planetDestination];
                // A route is blockaded if either end planet is. For example, with origin blockaded
                // and destination free, the route is blockaded unless both planets share a star.
                if (planetO.blockaded || planetD.blockaded)
                {
                    tradeRoutes[i].blockaded = true;
                }
                // Routes between planets of the same star are never treated as blockaded.
                if ((starO) == (starD))
                {
                    tradeRoutes[i].blockaded = false;
                }

                if (!tradeRoutes[i].blockaded)
                {
                    // Only unblockaded routes feed the planets' import and export lists, which
                    // were reset at the top.
                    planetO.exports.Add(tradeRoutes[i]); planetD.imports.Add(tradeRoutes[i]);
                }

                // blockadedSystems, blockadeRacesCount, blockadedRaces and blockadedMine are
                // parallel lists, indexed by the order in which each star first appears.
                // blockadedRaces keeps the blockading race of the planet that first registered the
                // star.
                if (!previouslyBlockaded && tradeRoutes[i].blockaded)
                {
                    newlyBlockadedRoutes.Add(tradeRoutes[i]);
                    // A route with blockaded planets at both ends, in two different stars,
                    // registers both stars.
                    if (planetO.blockaded)
                    {
                        if (!blockadedSystems.Contains(starO))
                        {
                            blockadedSystems.Add(starO);
                            blockadeRacesCount.Add(1);
                            blockadedRaces.Add(planetO.blockadedRace);
                            blockadedMine.Add(tradeRoutes[i].owner == myRace);
                        }
                        else
                        {
                            // A star seen again only has its count increased and its mine flag
                            // OR-ed. The blockading race recorded first is kept.
                            blockadeRacesCount[blockadedSystems.IndexOf(starO)]++;
                            blockadedMine[blockadedSystems.IndexOf(starO)] |= tradeRoutes[i].owner == myRace;
                        }
                    }
                    if (planetD.blockaded)
                    {
                        if (!blockadedSystems.Contains(starD))
                        {
                            blockadedSystems.Add(starD);
                            blockadeRacesCount.Add(1);
                            blockadedRaces.Add(planetD.blockadedRace);
                            blockadedMine.Add(tradeRoutes[i].owner == myRace);
                        }
                        else
                        {
                            blockadeRacesCount[blockadedSystems.IndexOf(starD)]++;
                            blockadedMine[blockadedSystems.IndexOf(starD)] |= tradeRoutes[i].owner == myRace;
                        }
                    }
                }
            }



            for (int i = 0; i < tradeRoutes.Count; i++)
            {
                // Update runs on every surviving route, blockaded or not.
                tradeRoutes[i].Update();
            }

            if (newlyBlockadedRoutes.Count > 0)
            {
                for (int i = 0; i < blockadedSystems.Count; i++)
                {
                    // blockadedMine is parallel to blockadedSystems and is true when any newly
                    // blockaded route in that system belongs to the player.
                    if (blockadedMine[i])
                    {
                        // The warning names the blockading race recorded when the star was first
                        // added.
                        string raceName = races[blockadedRaces[i]].properName;
                        MainUI.taskBar.AddBlockadeWarning(blockadedSystems[i], raceName, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts the race's spaceMoneyPerTurn, which the stars have already filled, in these
        /// steps: minus 1 per ship the race owns in any fleet, minus each captain's and leader's
        /// cost plus their money stat, minus active spy mission costs, plus module money effects,
        /// and plus positive technology money. For example, 3 ships and one captain costing 2 with
        /// a money stat of 1 change the total by -3 - 2 + 1 = -4.
        /// </summary>
        private static void UpdateSpaceMoneyPerTurn(int i)
        {
            int usedFleets = 0;
            for (int i2 = 0; i2 < fleets.Count; i2++)
            {
                for (int i3 = 0; i3 < fleets[i2].ships.Count; i3++)
                {
                    // Ships are counted by each ship's owner, not the fleet's owner, so the
                    // variable holds a ship count.
                    if (fleets[i2].ships[i3].owner == i)
                    {
                        usedFleets++;
                    }
                }
            }
            races[i].spaceMoneyPerTurn -= usedFleets;

            for (int i2 = 0; i2 < races[i].shipCaptains.Count; i2++)
            {
                races[i].spaceMoneyPerTurn -= races[i].shipCaptains[i2].costPerTurn;
                // Casting the float stat to int truncates toward zero: 1.9 adds 1, and -1.9 adds
                // -1.
                races[i].spaceMoneyPerTurn += (int)races[i].shipCaptains[i2].FetchStat(ShipCaptain.ShipCaptainStatType.moneyPerTurn);
            }
            for (int i2 = 0; i2 < races[i].planetLeaders.Count; i2++)
            {
                races[i].spaceMoneyPerTurn -= races[i].planetLeaders[i2].costPerTurn;
                races[i].spaceMoneyPerTurn += (int)races[i].planetLeaders[i2].FetchStat(PlanetLeader.PlanetLeaderStatType.moneyPerTurn);
            }

            for (int i2 = 0; i2 < galaxy.stars.Count; i2++)
            {
                for (int i3 = 0; i3 < galaxy.stars[i2].planets.Count; i3++)
                {
                    if (galaxy.stars[i2].planets[i3].exists && galaxy.stars[i2].planets[i3].owner >= 0)
                    {
                        // spyMissionActive is indexed by race. Race i pays for its active mission
                        // on every existing, owned planet, whoever owns it.
                        if (galaxy.stars[i2].planets[i3].spyMissionActive[i] != null)
                        {
                            races[i].spaceMoneyPerTurn -= galaxy.stars[i2].planets[i3].spyMissionActive[i].cost;
                        }
                    }
                }
            }

            for (int i2 = 0; i2 < fleets.Count; i2++)
            {
                for (int i3 = 0; i3 < fleets[i2].ships.Count; i3++)
                {
                    if (fleets[i2].ships[i3].owner == i)
                    {
                        for (int i4 = 0; i4 < fleets[i2].ships[i3].modules.Count; i4++)
                        {
                            for (int i5 = 0; i5 < fleets[i2].ships[i3].modules[i4].passiveEffect.Count; i5++)
                            {
                                if (fleets[i2].ships[i3].modules[i4].passiveEffect[i5] == Module.PassiveEffect.MoneyPerTurn)
                                {
                                    races[i].spaceMoneyPerTurn += (int)fleets[i2].ships[i3].modules[i4].effectStrengthPassive[i5];
                                }
                            }
                        }
                    }
                }
            }

            for (int i2 = 0; i2 < races[i].technology.Count; i2++)
            {
                int change = (int)races[i].technology[i2].FetchStat(Technology.Stat.MoneyPerTurn);
                // Only positive technology money counts. Technologies with a negative MoneyPerTurn
                // stat have no effect here.
                if (change > 0)
                {
                    races[i].spaceMoneyPerTurn += change;
                }
            }
        }

        /// <summary>
        /// Rebuilds the race's command point budget from a base of 10. It adds the technology stat,
        /// each owned planet's commandPoints and 1 more per owned planet for warlords, then
        /// subtracts the strength of every accepted LimitMilitary resolution if the race sits on
        /// the council. For example, tech 5 and two planets worth 2 each give 19, or 21 for a
        /// warlord, and one resolution of strength 3 brings that to 18.
        /// </summary>
        public static void UpdateCommandPoints(int i)
        {
            races[i].commandPoints = 10;
            races[i].commandPointsUsed = 0;
            races[i].commandPoints += (int)Technology.FetchStat(races[i].technology, Technology.Stat.CommandPoints);

            for (int i2 = 0; i2 < fleets.Count; i2++)
            {
                // Used points count ships in fleets whose fleet owner is this race, unlike the
                // money pass, which checks each ship's owner.
                if (fleets[i2].owner == i)
                {
                    for (int i3 = 0; i3 < fleets[i2].ships.Count; i3++)
                    {
                        races[i].commandPointsUsed += fleets[i2].ships[i3].commandPoints;
                    }
                }
            }

            for (int i2 = 0; i2 < galaxy.stars.Count; i2++)
            {
                for (int i3 = 0; i3 < galaxy.stars[i2].planets.Count; i3++)
                {
                    if (galaxy.stars[i2].planets[i3].exists && galaxy.stars[i2].planets[i3].owner == i)
                    {
                        races[i].commandPoints += galaxy.stars[i2].planets[i3].commandPoints;
                    }
                }
            }

            for (int i2 = 0; i2 < galaxy.stars.Count; i2++)
            {
                for (int i3 = 0; i3 < galaxy.stars[i2].planets.Count; i3++)
                {
                    if (galaxy.stars[i2].planets[i3].exists && galaxy.stars[i2].planets[i3].owner == i)
                    {
                        if(races[i].warlord)
                        {
                            races[i].commandPoints++;
                        }
                    }
                }
            }

            // Council limits apply only to members. Non-members are unaffected by accepted
            // LimitMilitary resolutions.
            if (council.members.Contains(i))
            {
                for (int i2 = 0; i2 < council.resolutionsAccepted.Count; i2++)
                {
                    if (council.resolutionsAccepted[i2].type == GalacticCouncil.CouncilResolution.ResolutionType.LimitMilitary)
                    {
                        races[i].commandPoints -= council.resolutionsAccepted[i2].effectStrength;
                    }
                }
            }
        }

        /// <summary>
        /// Marks pairs of races as having met when one race's sensors see the other's planets or
        /// fleets. It does nothing before the galaxy is generated or on turns 0 and 1. Meetings are
        /// recorded for both sides at once, so a race with enableBlockRaceMeeting still gets met
        /// when another race's sensors find it.
        /// </summary>
        public static void TestForRaceMeeting()
        {
            if (!galaxy.generated)
            {
                return;
            }

            if (turn == 0 || turn == 1)
            {
                return;
            }
            bool[] raceAlreadyMet = new bool[races.Count];
            List<int>[] starsWithinRange = new List<int>[races.Count];
            List<int>[] planetsWithinRange = new List<int>[races.Count];
            List<int>[] fleetsWithinRange = new List<int>[races.Count];
            List<int>[] shipsWithinRange = new List<int>[races.Count];

            for (int raceNum = 0; raceNum < races.Count; raceNum++)
            {
                // The check covers every index, the race's own included, so a race counts as
                // having met everyone only when every metRaces entry, self included, is true.
                raceAlreadyMet[raceNum] = true;
                for (int otherRaceNum = 0; otherRaceNum < races.Count; otherRaceNum++)
                {
                    if (races[raceNum].metRaces[otherRaceNum] == false)
                    {
                        raceAlreadyMet[raceNum] = false;
                    }
                }

                //if met all the other races then save ourselves the trouble
                if (raceAlreadyMet[raceNum] == false)
                {
                    starsWithinRange[raceNum] = new List<int>();
                    planetsWithinRange[raceNum] = new List<int>();
                    fleetsWithinRange[raceNum] = new List<int>();
                    shipsWithinRange[raceNum] = new List<int>();

                    // Sensor ranges for all races are gathered before any meeting is recorded.
                    // Meetings made in the second loop therefore do not change which races are
                    // processed in this call.
                    GalaxyScreen.instance.WorkOutStarsWithinSensorRange(raceNum, starsWithinRange[raceNum], planetsWithinRange[raceNum]);
                    GalaxyScreen.instance.WorkOutFleetsWithinSensorRange(raceNum, fleetsWithinRange[raceNum], shipsWithinRange[raceNum]);
                }
            }

            for (int raceNum = 0; raceNum < races.Count; raceNum++)
            {
                if (raceAlreadyMet[raceNum] == false)
                {
                    bool discoveredPlanetOwner = false;

                    for (int j = 0; j < starsWithinRange[raceNum].Count; j++)
                    {
                        for (int planet = 0; planet < galaxy.stars[starsWithinRange[raceNum][j]].planets.Count; planet++)
                        {
                            if (galaxy.stars[starsWithinRange[raceNum][j]].planets[planet].exists)
                            {
                                int owner = galaxy.stars[starsWithinRange[raceNum][j]].planets[planet].owner;
                                // Only planets owned by some other race count. Negative owners are
                                // unowned planets.
                                if (owner >= 0 && owner != raceNum)
                                {
                                    if (!races[raceNum].enableBlockRaceMeeting)
                                    {
                                        races[raceNum].metRaces[owner] = true;
                                        races[owner].metRaces[raceNum] = true;

                                        //give the race something to look at when crossing the barrier
                                        races[raceNum].metRacesRepresentative[owner] = galaxy.stars[starsWithinRange[raceNum][j]];
                                        races[owner].metRacesRepresentative[raceNum] = galaxy.stars[starsWithinRange[raceNum][j]];
                                        discoveredPlanetOwner = true;
                                    }
                                }
                            }
                        }
                    }

                    // Fleets are checked only if no planet owner was met. That flag is never set
                    // when enableBlockRaceMeeting is on, although in that case the fleet loop also
                    // records nothing.
                    if (!discoveredPlanetOwner)
                    {
                        for (int j = 0; j < fleetsWithinRange[raceNum].Count; j++)
                        {
                            int owner = fleets[fleetsWithinRange[raceNum][j]].owner;
                            if (owner != raceNum)
                            {
                                // A foreign fleet counts if it is moving, or if its start star
                                // does not report Owner for the fleet's own race.
                                if (fleets[fleetsWithinRange[raceNum][j]].moving || !galaxy.stars[fleets[fleetsWithinRange[raceNum][j]].startStar].Owner(owner))
                                {
                                    if (!races[raceNum].enableBlockRaceMeeting)
                                    {
                                        races[raceNum].metRaces[owner] = true;
                                        races[owner].metRaces[raceNum] = true;

                                        //give the race something to look at when crossing the barrier
                                        races[raceNum].metRacesRepresentative[owner] = fleets[fleetsWithinRange[raceNum][j]];
                                        races[owner].metRacesRepresentative[raceNum] = fleets[fleetsWithinRange[raceNum][j]];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks, in one research field, every non-null technology in the first block of the
        /// given era that is not yet fully researched. A technology with researchPoints at or above
        /// its cost keeps its current locked state. The loop header fixes i2 to fieldToUnlock.
        /// </summary>
        private static void UnlockEraField(int i, int eraToUnlock, int fieldToUnlock)
        {
            for (int i2 = fieldToUnlock, i3 = 0; i3 < races[i].researchFields[i2].eras[eraToUnlock].blocks[0].technologies.Length; i3++)
            {
                Technology tech = races[i].researchFields[i2].eras[eraToUnlock].blocks[0].technologies[i3];
                if (tech != null)
                {
                    if (tech.researchPoints < tech.researchPointCost)
                    {
                        tech.locked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks an era in every research field except the last one. In a real singleplayer
        /// mission, eras at or beyond mapTechEraLimit are refused outright. Era 1 also grants the
        /// race's crashed-ship start: a ship added as a fleet at the home system, free research,
        /// and a popup for the local player.
        /// </summary>
        public static void UnlockEra(int i, int eraToUnlock)
        {
            if(singleplayerMission != null && singleplayerMission.realMission)
            {
                if (eraToUnlock >= singleplayerMission.mapTechEraLimit)
                {
                    return;
                }
            }
            // Count - 1 excludes the final research field from era unlocks.
            for (int i2 = 0; i2 < races[i].researchFields.Count-1; i2++)
            {
                UnlockEraField(i, eraToUnlock, i2);
            }

            if (eraToUnlock == 1)
            {
                List<Ship> crashedShip = new List<Ship>();
                string raceF = races[i].name;
                string raceName = raceF;
                // If the override file exists, its whole text is used as is as the folder name for
                // default ship designs.
                string replacementPath = "Content/Races/" + raceF + "/useModelsOverride.txt";
                if (System.IO.File.Exists(replacementPath))
                {
                    raceName = System.IO.File.ReadAllText(replacementPath);
                }
                // Revenants load their default designs from the Renegades folder.
                if (raceName == "Revenants")
                {
                    raceName = "Renegades";
                }
                string defaultPath = System.IO.Path.Combine(Shared.Content.RootDirectory,"Races/" + raceName + "/DefaultShipDesigns/");

                // Races without a homeworld skip the crashed ship and the popup. The era
                // technologies have already been unlocked above.
                if (races[i].nohomeworld || races[i].homeSystem < 0)
                {
                    return;
                }

                Planet p = galaxy.stars[races[i].homeSystem].planets[races[i].homePlanet];
                if (p.exists == false)
                {
                    return;
                }
                ///clear the infra above since it will not be possible
                for(int inf = 0; inf < p.infrastructure.Count; inf++)
                {
                    if (p.infrastructure[inf].building.baseBuildTime == 777)//777 = no infra allowed buildings
                    {
                        p.DemolishInfrastructureInSquare(p.infrastructure[inf].sq);
                    }
                }

                if (races[i].crashedShipType == Race.CrashedShipType.Colony)
                {
                    // The colony start takes 2000 stored population, which matches the 2,000
                    // volunteers named in the popup text.
                    p.populationStored -= 2000;
                    // The design file comes from the model-folder path, while Load is given the
                    // race's own name.
                    Ship s = new Ship(ModularShip.Load(defaultPath + "Colony Ship.ship", races[i].name), i);

                    s.shipDesign.UpdateStats(s.owner);
                    s.UpdateModulesAndWeaponsAttached();
                    s.UpdateStats();
                    crashedShip.Add(s);
                    races[i].CompleteResearch("Colony Module");
                }
                else if (races[i].crashedShipType == Race.CrashedShipType.Industry)
                {
                    Ship s = new Ship(ModularShip.Load(defaultPath + "Asteroid Miner.ship", races[i].name), i);
                    s.AddModule(Module.Fetch("Asteroid Miner"));
                    s.AddModule(Module.Fetch("Asteroid Miner"));
                    s.name = "Mining Barge";
                    s.shipDesign.shipName = "Mining Barge";
                    crashedShip.Add(s);
                    races[i].CompleteResearch("Asteroid Mining");
                }
                else if (races[i].crashedShipType == Race.CrashedShipType.Science)
                {
                    Ship s = new Ship(ModularShip.Load(defaultPath + "Science Vessel.ship", races[i].name), i);
                    s.shipDesign.UpdateStats(s.owner);
                    s.UpdateModulesAndWeaponsAttached();
                    s.UpdateStats();
                    crashedShip.Add(s);
                    races[i].CompleteResearch("Orbital Scanner");
                }
                else if (races[i].crashedShipType == Race.CrashedShipType.Warship)
                {
                    Ship s = new Ship(ModularShip.Load(defaultPath + "War Cruiser.ship", races[i].name), i);
                    s.AddModule(Module.Fetch("Electron Shield (Cruiser)"));
                    s.AddModule(Module.Fetch("Heavy Armour (Cruiser)"));

                    s.AddWeapon(Weapon.Fetch("Laser Beam", races[i], Ship.ShipClass.Cruiser));
                    s.AddWeapon(Weapon.Fetch("Laser Beam", races[i], Ship.ShipClass.Cruiser));
                    s.AddWeapon(Weapon.Fetch("Mass Driver", races[i], Ship.ShipClass.Cruiser));
                    s.AddWeapon(Weapon.Fetch("Mass Driver", races[i], Ship.ShipClass.Cruiser));
                    s.name = "Prototype Warship";
                    s.shipDesign.shipName = "Prototype Warship";
                    crashedShip.Add(s);
                    races[i].CompleteResearch("Electron Shield");
                    races[i].CompleteResearch("Laser Beam");
                    races[i].CompleteResearch("Laser Rifle");
                    races[i].CompleteResearch("Mass Driver");
                }

                if (crashedShip.Count > 0)
                {
                    // The fleet is created at the home system, given the home system as its
                    // destination and advanced one turn straight away.
                    Fleet f = new Fleet(i, races[i].homeSystem, crashedShip);
                    fleets.Add(f);
                    f.SetDestination(races[i].homeSystem);
                    f.AdvanceOneTurn();
                }

                if (!races[i].enableSilentEra2Unlock)
                {
                    // The popup goes only to the local race, only when the tutorials list is
                    // empty, only for a crashed-ship type other than None, and never in a real
                    // singleplayer mission.
                    if (i == myRace && TutorialPopup.tutorials.Count == 0 && races[i].crashedShipType != Race.CrashedShipType.None
                        && (singleplayerMission == null || !singleplayerMission.realMission))
                    {
                        string title = "Space Launch Successful!";
                        string textDescription = "Congratulations! Your damaged ship's hull, fuel cell and sensors have been repaired and it's been successfully flown into orbit. \n \n ";
                        if (races[i].crashedShipType == Race.CrashedShipType.Science)
                        {
                            textDescription += "Your Prototype Science Vessel has an impressive sensor array and can scan planets from orbit. The Science Vessel can be re-used multiple times and scans twice as fast as a single-use Survey Probe.";
                        }
                        if (races[i].crashedShipType == Race.CrashedShipType.Colony)
                        {
                            textDescription += "Your Prototype Colony Ship has been loaded with 2,000 volunteers, who are ready to colonise the first new world in your empire.";
                        }
                        if (races[i].crashedShipType == Race.CrashedShipType.Industry)
                        {
                            textDescription += "Your Prototype Mining Barge can mine asteroid fields in a star system, automatically depositing 25 metal per asteroid field each turn split across all of your planets in the system.";
                        }
                        if (races[i].crashedShipType == Race.CrashedShipType.Warship)
                        {
                            textDescription += "Your Prototype Warship has been equipped with Laser Beams, Mass Drivers, Electron Shield Emitters and Heavy Tritanium Armour Plating, but it has no FTL capability.";
                        }

                        MainUI.PopupInfo thisPopup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        thisPopup.AddImage(MainUI.commandIcon.whiteImage, 1, false, new Vector2(0.075f, 0.1f));
                        thisPopup.AddTitle(title, 16, true);
                        thisPopup.AddText(textDescription, 12, true, 0.1f, 0.75f);
                        thisPopup.AddRightButton("Close", null);
                        thisPopup.AddJingle("Jingle Big Discovery", 0.5f);

                        // This popup is appended to popupQueue directly, unlike the event popups,
                        // which go through AddPopupToOpenedQueue.
                        MainUI.popupQueue.Add(thisPopup);
                    }
                }
            }



        }

        private static void OldRollRandomEvent()
        {


        }
        /// <summary>
        /// Always returns the given race's home planet, with no random choice, so the race must
        /// have a valid homeSystem and homePlanet.
        /// </summary>
        private static Planet PickRandomPlanet(int racetoHitWithMeteor)
        {

            return galaxy.stars[races[racetoHitWithMeteor].homeSystem].planets[races[racetoHitWithMeteor].homePlanet];
        }
        /// <summary>
        /// Removes one ship carrying a Colonists module from the first stationary fleet whose
        /// destinationStar is starID, and flags the fleet UI for refresh. Returning right after
        /// RemoveShip means neither foreach continues once the fleet has changed. If no such ship
        /// is found, it throws.
        /// </summary>
        public static void RemoveColonyShip(int starID)
        {
            foreach (Fleet fleet in fleets)
            {
                if (!fleet.moving)
                {
                    if (fleet.destinationStar == starID)
                    {
                        foreach (Ship ship in fleet.ships)
                        {
                            bool isColonyShip = false;
                            for (int i = 0; i < ship.modules.Count; i++)
                            {
                                if (ship.modules[i].passiveEffect.Contains(Module.PassiveEffect.Colonists))
                                {
                                    isColonyShip = true;
                                }
                            }
                            if (isColonyShip)
                            {
                                fleet.RemoveShip(ship);
                                MainUI.uiUpdateShipFleets = true;
                                return;
                            }
                        }
                    }
                }
            }
            throw new Exception("Could not find colony ship in orbit around star " + galaxy.stars[starID].name);
        }
        public static void MergeFleets()
        {
            // The three locks are always taken in this order: fleets, then lockShipsByRace, then
            // lockracesSharingSensorRange. Other code taking the same locks should use the same
            // order.
            lock (fleets)
            {
                lock (GalaxyScreen.instance.systemWindow.lockShipsByRace)
                {
                    lock (GalaxyScreen.lockracesSharingSensorRange)
                    {
                        // Nulls, null ship lists and empty fleets are removed in separate passes,
                        // in this order, so each pass can safely read what the one before it
                        // checked.
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i] == null)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i].ships == null)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i].ships.Count == 0)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }

                        for (int i = 0; i < fleets.Count; i++)
                        {
                            List<Ship> newShips = new List<Ship>();
                            for (int i2 = 0; i2 < fleets[i].ships.Count; i2++)
                            {
                                // The first cleanup keeps only Alive ships and drops duplicate
                                // references. It can leave a fleet empty, which is why the removal
                                // passes run again below.
                                if (!newShips.Contains(fleets[i].ships[i2]) && fleets[i].ships[i2].state == Ship.ShipState.Alive)
                                {
                                    newShips.Add(fleets[i].ships[i2]);
                                }
                            }
                            fleets[i].ships = newShips;
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i] == null)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i].ships == null)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i].ships.Count == 0)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }

                        for (int i = 0; i < fleets.Count; i++)
                        {
                            for (int i2 = 0; i2 < fleets.Count; i2++)
                            {
                                // Every ordered pair is offered to ShouldCombine. After a merge
                                // both indices reset to 0, but the inner loop's i2++ runs next, so
                                // the scan restarts at pair (0, 1).
                                bool shouldCombine = ShouldCombine(i, i2);
                                if (shouldCombine)
                                {
                                    fleets[i].Combine(fleets[i2]);
                                    i = 0;
                                    i2 = 0;
                                }
                            }
                        }

                        //remove dead and duplicate ships
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            List<Ship> newShips = new List<Ship>();
                            for (int i2 = 0; i2 < fleets[i].ships.Count; i2++)
                            {
                                // This final cleanup drops only Unexist ships and duplicates.
                                // Ships in any other state stay, unlike the Alive-only filter
                                // before combining.
                                if (!newShips.Contains(fleets[i].ships[i2]) && fleets[i].ships[i2].state != Ship.ShipState.Unexist)
                                {
                                    newShips.Add(fleets[i].ships[i2]);
                                }
                            }
                            fleets[i].ships = newShips;
                        }

                        //delete fleets with no ships
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i] == null)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i].ships == null)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                        for (int i = 0; i < fleets.Count; i++)
                        {
                            if (fleets[i].ships.Count == 0)
                            {
                                fleets.RemoveAt(i--);
                            }
                        }
                    }
                }
            }
            // The fleet UI refresh flag is set after all three locks have been released.
            MainUI.uiUpdateShipFleets = true;
        }
    }
}
