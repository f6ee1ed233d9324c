/*
 * Advances the turn-by-turn state held in Level's static fields: races, fleets, galaxy, the queue
 * of ships waiting to be sent and the diplomacy queue. Temporal rifts are rolled with weighted
 * odds. The weights depend on how the chosen race compares with its rivals. Rifts are then aged,
 * and a rift that ends reroutes the fleets bound for its star and shifts every fleet's stored star
 * indices. Ships queued by the system window are grouped into new fleets, which then pass through
 * the cleanup that reroutes or drops fleets unable to reach their star. Research completion, era
 * unlock, first contact, XP, weapon reloads and diplomatic timers are also stepped here, and rift
 * rolling needs the brokeWarpBarrier flag that TestEraUnlock sets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;

namespace Predestination
{
    public static partial class Level
	
	{
        /// <summary>
        /// Tries to open one temporal rift at a planet of a randomly chosen race and returns true
        /// only when a rift was added. It returns false while tutorials are queued, until every
        /// race before the last one in races has broken the warp barrier, while
        /// galaxy.temporalRiftCounter is above zero, or when no race or planet qualifies. On
        /// success the rift type comes from a 15-entry weight table. The table is reshaped by how
        /// the target race's research, fleet strength, spare command points and commander levels
        /// compare with the others, and the countdown is then re-armed.
        /// </summary>
        public static bool RollTemporalRift()
        {
            // A queued tutorial stops the method before the countdown is touched, so the countdown
            // pauses while tutorials are pending.
            if(TutorialPopup.tutorials.Count > 0)
            {
                return false;
            }

            bool eligible = true;
            // The loop stops at races.Count-1, so the last race in the list is never required to
            // have broken the warp barrier, and the candidate loop below never picks it as a
            // target either.
            for(int r = 0; r < races.Count-1; r++)
            {
                if (!races[r].brokeWarpBarrier)
                {
                    eligible = false;
                }
            }
            if (!eligible)
            {
                return false;
            }

            // The countdown only ticks once the warp barrier condition holds, and it ticks before
            // the other checks. A counter of 1 therefore reaches 0 here, and the same call may go
            // on to open a rift.
            if(galaxy.temporalRiftCounter > 0)
            {
                galaxy.temporalRiftCounter--;
            }

            // Races are listed as weighted entries. A living race that was not the last rift
            // target appears once, or twice when enableAstroSurvey is set, which doubles its
            // chance in the uniform pick below. For example, three eligible races where one is
            // surveying give four entries, so that race is picked with probability 2/4.
            List<int> eligibleRaces = new List<int>();
            for (int r = 0; r < races.Count - 1; r++)
            {
                if (!races[r].eliminated)
                {
                    if (!races[r].lastRiftWasForMe)
                    {
                        eligibleRaces.Add(r);

                        if (races[r].enableAstroSurvey)
                        {
                            eligibleRaces.Add(r);
                        }
                    }
                }
            }

            int whichRace = -1;

            // No early exit from here on re-arms the countdown, so once it has reached zero, every
            // later call retries until a rift is actually placed.
            if(eligibleRaces.Count == 0)
            {
                return false;
            }

            if(galaxy.temporalRiftCounter > 0)
            {
                return false;
            }

            whichRace = eligibleRaces[random.Next(0, eligibleRaces.Count)];
            if(whichRace < 0)
            {
                return false;
            }

            // Candidate planets are the existing planets owned by the chosen race. If it owns
            // none, the call fails without re-arming the countdown.
            List<Planet> eligiblePlanets = new List<Planet>();
            for(int s = 0; s < galaxy.stars.Count; s++)
            {
                for (int p = 0; p < galaxy.stars[s].planets.Count; p++)
                {
                    Planet checkPlanet = galaxy.stars[s].planets[p];
                    if (checkPlanet != null && checkPlanet.exists && checkPlanet.owner >= 0)
                    { 
                        if(checkPlanet.owner == whichRace)
                        {
                            eligiblePlanets.Add(checkPlanet);
                        }
                    }
                }
            }

            Planet destination = null;
            if (eligiblePlanets.Count > 0)
            {
                // The planet is drawn uniformly with Shared.random, a different random source from
                // the one used to pick the race.
                destination = eligiblePlanets[Shared.random.Next(0, eligiblePlanets.Count)];
            }
            if (destination == null)
            {
                return false;
            }

            // Weights per rift type index, read by Galaxy.RollCumulativeProbability and cast to
            // TemporalRift.RiftType. The defaults sum to 100, so before any adjustment index 3
            // comes up 30% of the time and indices 0 and 14 never do. The blocks below overwrite
            // or shift single entries, and where two blocks set the same index, the later one
            // wins.
            List<int> raceProb = new List<int>();
            raceProb.Add(0);
            raceProb.Add(10);
            raceProb.Add(10);
            raceProb.Add(30);
            raceProb.Add(10);
            raceProb.Add(10);
            raceProb.Add(10);
            raceProb.Add(5);
            raceProb.Add(2);
            raceProb.Add(3);
            raceProb.Add(4);
            raceProb.Add(3);
            raceProb.Add(2);
            raceProb.Add(1);
            raceProb.Add(0);

            // Called before the comparisons below, which read GalaxyAI.totalRP and
            // GalaxyAI.militaryFleetStrengthScore indexed by race number.
            GalaxyAI.EvaluateAllRaces(true);

            // Each other living race counts as lower when its research total is strictly below the
            // destination owner's, and as higher otherwise, so ties count as higher.
            int numHigherRP = 0;
            int numLowerRP = 0;
            for (int a = 0; a < GalaxyAI.totalRP.Count; a++)
            {
                if (a != destination.owner && !races[a].eliminated)
                {
                    if (GalaxyAI.totalRP[a] < GalaxyAI.totalRP[destination.owner])
                    {
                        numLowerRP++;
                    }
                    else
                    {
                        numHigherRP++;
                    }
                }
            }

            // By these counts, playerLeadsInTech is true when no other living race has strictly
            // less research than the owner, and playerIsBehindInTech when none has equal or more.
            // With no other living race, both are true and the second block's values stand: index
            // 3 is 20, 4 is 5, 5 is 5 and 6 is 20.
            bool playerLeadsInTech = numLowerRP == 0;
            bool playerIsBehindInTech = numHigherRP == 0;
            if (playerLeadsInTech)
            {
                raceProb[4] = 30;
                raceProb[3] = 20;
                raceProb[6] = 0;
                raceProb[5] = 0;
            }
            if (playerIsBehindInTech)
            {
                raceProb[4] = 5;
                raceProb[3] = 20;
                raceProb[6] = 20;
                raceProb[5] = 5;
            }
           
            
            // Same counting as for research, but using fleet strength scores; ties again count as
            // higher.
            int numLowerMilitary = 0;
            int numHigherMilitary = 0;
            for (int a = 0; a < GalaxyAI.militaryFleetStrengthScore.Count; a++)
            {
                if (a != destination.owner && !races[a].eliminated )
                {
                    if(GalaxyAI.militaryFleetStrengthScore[a] < GalaxyAI.militaryFleetStrengthScore[destination.owner])
                    {                        
                        numLowerMilitary++;                        
                    }
                    else
                    {
                        numHigherMilitary++;
                    }
                }
            }

            bool playerIsStrongMilitarily = numLowerMilitary == 0;
            bool playerIsWeakMilitarily = numHigherMilitary == 0;

            // Spare command points decide the change. With 20 command points and 10 used, the 10
            // spare exceed both 2 and 20/4 = 5, so index 9 becomes 10 and indices 7 and 8 drop to
            // 0. With 18 used, 2 spare fail the first test and reach the final branch, which
            // zeroes indices 7 to 9 and adds 10 to index 3.
            if (playerIsStrongMilitarily)
            {
                int armyPoints = races[destination.owner].commandPoints - races[destination.owner].commandPointsUsed;
                if(armyPoints > 2 && armyPoints > races[destination.owner].commandPoints / 4)
                {
                    raceProb[9] = 10;
                    raceProb[8] = 0;
                    raceProb[7] = 0;
                }
                else if (armyPoints > 2 && armyPoints > races[destination.owner].commandPoints / 2)
                {
                    raceProb[9] += 10;
                    raceProb[3] -= 10;
                }
                else
                {
                    raceProb[9] = 0;
                    raceProb[8] = 0;
                    raceProb[7] = 0;
                    raceProb[3] += 10;
                }
            }
            // When no other living race has an equal or higher strength score, index 9 is zeroed.
            // Indices 7 and 8 share the weight only when galaxy.revenantAttacks is set; otherwise
            // index 8 gets all 10.
            if (playerIsWeakMilitarily)
            {
                if (galaxy.revenantAttacks)
                {
                    raceProb[9] = 0;
                    raceProb[8] = 5;
                    raceProb[7] = 5;
                }
                else
                {
                    raceProb[9] = 0;
                    raceProb[8] = 10;
                    raceProb[7] = 0;
                }
            }

            // Sums the levels of every planet leader and ship captain of the destination owner.
            // The per-race loop that follows also visits the owner itself, which lands in
            // numLowerLevelCommanders because its total equals this one.
            int totalCommanderLevels = 0;
            for(int c = 0; c < races[destination.owner].planetLeaders.Count; c++)
            {
                totalCommanderLevels += races[destination.owner].planetLeaders[c].level;
            }
            for (int c = 0; c < races[destination.owner].shipCaptains.Count; c++)
            {
                totalCommanderLevels += races[destination.owner].shipCaptains[c].level;
            }
            int numHigherLevelCommanders = 0;
            int numLowerLevelCommanders = 0;
            for (int r = 0; r < races.Count; r++)
            {
                if (!races[r].eliminated)
                {
                    int raceTotal = 0;
                    for(int c = 0; c < races[r].planetLeaders.Count; c++)
                    {
                        raceTotal += races[r].planetLeaders[c].level;
                    }
                    for (int c = 0; c < races[r].shipCaptains.Count; c++)
                    {
                        raceTotal += races[r].shipCaptains[c].level;
                    }
                    if(raceTotal > totalCommanderLevels)
                    {
                        numHigherLevelCommanders++;
                    }
                    if(raceTotal <= totalCommanderLevels)
                    {
                        numLowerLevelCommanders++;
                    }
                }
            }

            // A combined commander level below 10 sets indices 3 to 6 last, replacing whatever the
            // research comparison chose. For example, two captains at level 3 and one leader at
            // level 2 give a total of 8, and indices 3, 4, 5 and 6 become 20, 5, 20 and 5.
            if(totalCommanderLevels < 10)
            {
                raceProb[4] = 5;
                raceProb[3] = 20;
                raceProb[6] = 5;
                raceProb[5] = 20;
            }
                   
            // Any result outside 0 to 13 is rolled again, so index 14 is never used even if its
            // weight were raised. After more than 100 rerolls the value is forced to 1, which ends
            // the loop.
            int raceToUse = Galaxy.RollCumulativeProbability(raceProb, Shared.random);
            int numTimesInfinite = 0;
            while(raceToUse < 0 || raceToUse >= 14)
            {
                raceToUse = Galaxy.RollCumulativeProbability(raceProb, Shared.random);
                numTimesInfinite++;
                if(numTimesInfinite > 100)
                {
                    raceToUse = 1;
                }
            }

            GalaxyScreen.instance.AddTemporalRift(destination.parentStar.starNumber, destination.planetNumber, (TemporalRift.RiftType)raceToUse, true);
            
            // Every race's flag is cleared before the owner's is set, so exactly one race carries
            // lastRiftWasForMe and is left out of the next roll's candidate list.
            for(int r = 0; r < races.Count; r++)
            {
                races[r].lastRiftWasForMe = false;
            }
            races[destination.owner].lastRiftWasForMe = true;
            
            // Random.Next excludes its upper bound, so the next countdown is the frequency plus a
            // value from -variance up to variance-1. With frequency 20 and variance 5, it falls
            // between 15 and 24.
            galaxy.temporalRiftCounter = galaxy.temporalRiftFrequency + random.Next(-galaxy.temporalRiftVariance, galaxy.temporalRiftVariance);

            return true;
        }

        /// <summary>
        /// Gives one XP to every planet leader and every ship captain of race i.
        /// </summary>
        private static void IncrementCommandersXP(int i)
        {
            for (int c = 0; c < races[i].planetLeaders.Count; c++)
            {
                races[i].planetLeaders[c].AddXP(1);
            }
            for (int c = 0; c < races[i].shipCaptains.Count; c++)
            {
                races[i].shipCaptains[c].AddXP(1);
            }
        }

        /// <summary>
        /// Adds the researchPerTurn bonuses of each race's ship captains and planet leaders onto
        /// that race's calculatedResearchPerTurn. stats and statTotal are read as parallel lists:
        /// the type at stats[i] says whether statTotal[i] applies. Each value is truncated to int
        /// before adding, so a statTotal of 2.7 adds 2. The bonus is added to whatever value is
        /// already there, so two calls without the base being recomputed count it twice.
        /// </summary>
        public static void AddResearchFromCommanders()
        {
            for(int r = 0; r < Level.races.Count; r++)
            {
                //Ship Captain increments
                for (int ca = 0; ca < Level.races[r].shipCaptains.Count; ca++)
                {
                    for (int i = 0; i < Level.races[r].shipCaptains[ca].stats.Count; i++)
                    {
                        if (Level.races[r].shipCaptains[ca].stats[i] == ShipCaptain.ShipCaptainStatType.researchPerTurn)
                        {
                            int stat = (int)Level.races[r].shipCaptains[ca].statTotal[i];
                            Level.races[r].calculatedResearchPerTurn += stat;
                        }
                    }
                }

                //Planet Leader increments
                for (int pl = 0; pl < Level.races[r].planetLeaders.Count; pl++)
                {
                    for (int i = 0; i < Level.races[r].planetLeaders[pl].stats.Count; i++)
                    {
                        if (Level.races[r].planetLeaders[pl].stats[i] == PlanetLeader.PlanetLeaderStatType.researchPerTurn)
                        {
                            int stat = (int)Level.races[r].planetLeaders[pl].statTotal[i];
                            Level.races[r].calculatedResearchPerTurn += stat;
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Ends the turn for every rift while holding four GalaxyScreen locks, always taken in the
        /// same order. A rift that opens during this call is marked executing. A rift whose EndTurn
        /// returns true is torn down: its nebula slot is released, fleets headed to its star are
        /// sent elsewhere and fleet star references are renumbered. Its star is then moved to
        /// (10000, 10000, 10000), the rift is removed from galaxy.rifts, and any system window
        /// showing that star is closed.
        /// </summary>
        private static void IncrementTemporalRifts()
        {
            lock (GalaxyScreen.instance.playableStarFieldLock)
            {
                lock (GalaxyScreen.instance.linesLock)
                {
                    lock (GalaxyScreen.instance.gridsLock)
                    {
                        lock (GalaxyScreen.instance.starsInsideSensorRangeListLock)
                        {
                            for (int i = 0; i < galaxy.rifts.Count; i++)
                            {
                                TemporalRift rift = galaxy.rifts[i];
                                bool originallyOpen = rift.open;
                                // A true return from EndTurn marks the rift as finished, which
                                // triggers the teardown below.
                                bool end = rift.EndTurn();
                                // Comparing with the state captured before EndTurn catches only
                                // the change from closed to open, so executing is set only on the
                                // call where the rift opens.
                                if (!originallyOpen && rift.open)
                                {
                                    rift.executing = true;
                                }
                                if (end)
                                {
                                    int whichStar = rift.star.starNumber;
                                    // Marks the nebula slot used by this rift as no longer in use.
                                    TemporalRift.nebulasInUse[rift.whichNebulaToUse] = false;

                                    //Redirect fleets targeting this star
                                    List<Fleet> stuckFleets = new List<Fleet>();
                                    for (int f = 0; f < fleets.Count; f++)
                                    {
                                        if (fleets[f].destinationStar == whichStar)
                                        {
                                            stuckFleets.Add(fleets[f]);
                                        }
                                    }
                                    // Each stuck fleet goes to the nearest other star where its
                                    // owner has an existing planet, measured from that star's
                                    // position to the fleet's current location. If the owner has
                                    // no such planet outside the rift's star, the fleet heads to
                                    // its race's home system instead.
                                    for (int f = 0; f < stuckFleets.Count; f++)
                                    {
                                        float closestDistance = float.MaxValue;
                                        int closestStar = -1;

                                        for (int s = 0; s < galaxy.stars.Count; s++)
                                        {
                                            for (int p = 0; p < galaxy.stars[s].planets.Count; p++)
                                            {
                                                if (s != whichStar)
                                                {
                                                    if (galaxy.stars[s].planets[p].exists && galaxy.stars[s].planets[p].owner == stuckFleets[f].owner)
                                                    {
                                                        float distance = Vector3.Distance(galaxy.stars[s].StarPosition, stuckFleets[f].currentLoc);
                                                        if (distance < closestDistance)
                                                        {
                                                            closestStar = s;
                                                            closestDistance = distance;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (closestStar >= 0)
                                        {
                                            stuckFleets[f].SetDestination(closestStar);
                                        }
                                        else
                                        {
                                            stuckFleets[f].SetDestination(races[stuckFleets[f].owner].homeSystem);
                                        }
                                    }

                                    // Every stored star index at or above the rift's star number
                                    // is lowered by one. This runs after the redirects above, so
                                    // destinations just chosen under the old numbering are shifted
                                    // too. For example, with the rift at star 5, a fleet
                                    // redirected to star 8 ends up with destinationStar 7, and a
                                    // fleet starting at star 5 ends up with startStar 4.
                                    for (int f = 0; f < fleets.Count; f++)
                                    {
                                        if (fleets[f].startStar >= whichStar)
                                        {
                                            fleets[f].startStar--;
                                        }
                                        if (fleets[f].destinationStar >= whichStar)
                                        {
                                            fleets[f].destinationStar--;
                                        }
                                        if (fleets[f].testDestinationStar >= whichStar)
                                        {
                                            fleets[f].testDestinationStar--;
                                        }
                                    }
                                    rift.star.StarPosition = new Vector3(10000, 10000, 10000);
                                    rift.star.projectedPosition = new Vector3(10000, 10000, 10000);
                                    // Decrementing i after RemoveAt makes the next iteration read
                                    // the rift that slid into this slot.
                                    galaxy.rifts.RemoveAt(i--);

                                    // A system window that is open or still animating on the
                                    // rift's star is closed using the standard window animation
                                    // length.
                                    if (GalaxyScreen.instance.systemWindow.activated || GalaxyScreen.instance.systemWindow.animating)
                                    {
                                        if (GalaxyScreen.instance.systemWindow.starNumber == whichStar)
                                        {
                                            GalaxyScreen.instance.systemWindow.Close(GameOptions.timerWindowAnimationFrames);
                                        }
                                    }
                                    if (GalaxyScreen.instance.systemWindow2.activated || GalaxyScreen.instance.systemWindow2.animating)
                                    {
                                        if (GalaxyScreen.instance.systemWindow2.starNumber == whichStar)
                                        {
                                            GalaxyScreen.instance.systemWindow2.Close(GameOptions.timerWindowAnimationFrames);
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
        /// Turns queued ships into real fleets. Ships queued by the system window are first moved
        /// into Level.globalSendShips, and the window's queue and fake fleets are reset. Each
        /// queued ship is pulled out of any fleet holding it; living ships are then grouped into
        /// new fleets by origin, destination and auto-pilot route, and each new fleet is given its
        /// destination. FleetCleanup runs if any fleet was created. Locks are taken fleets first,
        /// then lockShipsByRace, the same order FleetCleanup uses, and FleetCleanup re-enters both
        /// on the same thread.
        /// </summary>
        public static void DispatchFleets()
        {
            lock (fleets)
            {
                lock (GalaxyScreen.instance.systemWindow.lockShipsByRace)
                {
                    if (Game1.galaxyScreen != null && Game1.galaxyScreen.systemWindow != null && Game1.galaxyScreen.systemWindow.globalSendShips != null && Game1.galaxyScreen.systemWindow.globalSendShips.Count > 0)
                    {
                        for (int i = 0; i < Game1.galaxyScreen.systemWindow.globalSendShips.Count; i++)
                        {
                            globalSendShips.Add(Game1.galaxyScreen.systemWindow.globalSendShips[i]);
                        }
                        // Fresh lists replace the window's lists so the same ships are not copied
                        // over again on the next call.
                        Game1.galaxyScreen.systemWindow.globalSendShips = new List<Ship>();
                        Game1.galaxyScreen.systemWindow.fakeFleets = new List<Fleet>();
                    }

                    //Create new fleets for ships
                    List<Fleet> newFleets = new List<Fleet>();
                    List<int> newFleetDest = new List<int>();
                    for (int i = 0; i < globalSendShips.Count; i++)
                    {
                        //Remove any ship from other fleets
                        for (int f = 0; f < fleets.Count; f++)
                        {
                            // A queued ship is removed from every existing fleet that holds it,
                            // even when it is dead. A dead queued ship therefore leaves its old
                            // fleet and joins no new one.
                            if (fleets[f].ships.Contains(globalSendShips[i]))
                            {
                                fleets[f].RemoveShip(globalSendShips[i]);
                            }
                        }

                        if (globalSendShips[i].state == Ship.ShipState.Alive)
                        {
                            //Find destination star
                            int destStar = globalSendShips[i].fakeFleetStarDest;
                            if (globalSendShips[i].fakeFleetAutoPilotRoute != null && globalSendShips[i].fakeFleetAutoPilotRoute.Count > 0)
                            {
                                destStar = globalSendShips[i].fakeFleetAutoPilotRoute[globalSendShips[i].fakeFleetAutoPilotRoute.Count - 1];
                            }

                            //Default add a new fleet to the list
                            bool addNewFleet = false;
                            for (int f = 0; f < newFleets.Count; f++)
                            {
                                if (newFleets[f].destinationStar == globalSendShips[i].fakeFleetStarDest && newFleets[f].startStar == globalSendShips[i].fakeFleetStarOrig)
                                {
                                    // A ship joins a fleet only if the fleet's autoPilot and the
                                    // ship's route are both absent, or both present with equal
                                    // length and the same star at every position. A fleet with a
                                    // route and a ship without one, or the reverse, never match.
                                    bool sameFleetIfNotMoving = true;

                                    if (newFleets[f].autoPilot == null && globalSendShips[i].fakeFleetAutoPilotRoute != null)
                                    {
                                        sameFleetIfNotMoving = false;
                                    }
                                    if (newFleets[f].autoPilot != null && globalSendShips[i].fakeFleetAutoPilotRoute == null)
                                    {
                                        sameFleetIfNotMoving = false;
                                    }
                                    if (newFleets[f].autoPilot != null && globalSendShips[i].fakeFleetAutoPilotRoute != null)
                                    {
                                        if (newFleets[f].autoPilot.Count != globalSendShips[i].fakeFleetAutoPilotRoute.Count)
                                        {
                                            sameFleetIfNotMoving = false;
                                        }
                                        else
                                        {
                                            for (int a = 0; a < newFleets[f].autoPilot.Count; a++)
                                            {
                                                if(newFleets[f].autoPilot[a] != globalSendShips[i].fakeFleetAutoPilotRoute[a])
                                                {
                                                    sameFleetIfNotMoving = false;
                                                }
                                            }
                                        }
                                    }

                                    if (sameFleetIfNotMoving)
                                    {
                                        newFleets[f].AddShip(globalSendShips[i]);
                                        addNewFleet = true;
                                    }
                                }
                            }
                            if (!addNewFleet)
                            {
                                // The fleet is built at the ship's origin star. newFleetDest gets
                                // the matching destination at the same index, so the two lists
                                // stay parallel for the dispatch loop below.
                                Fleet newFleet = new Fleet(globalSendShips[i].owner, globalSendShips[i].fakeFleetStarOrig, new List<Ship>());
                                newFleet.AddShip(globalSendShips[i]);
                                newFleets.Add(newFleet);
                                newFleetDest.Add(destStar);
                            }
                        }
                    }
                    // Cleared after grouping so each queued ship is dispatched only once.
                    globalSendShips = new List<Ship>();

                    bool cleanup = false;
                    for (int f = 0; f < newFleets.Count; f++)
                    {
                        fleets.Add(newFleets[f]);

                        // The third argument is true when the automatic wormhole option is on or
                        // the owner's galaxyAI is set. A fleet whose start star's wormhole leads
                        // straight to its destination is advanced one turn right away.
                        newFleets[f].SetDestination(newFleetDest[f], false, GameOptions.gameplayAutoWormholes || races[newFleets[f].owner].galaxyAI != null, false);
                        if (galaxy.stars[newFleets[f].startStar].wormhole == newFleetDest[f])
                        {                            
                            newFleets[f].AdvanceOneTurn();                            
                        }

                        cleanup = true;
                    }

                    if (cleanup)
                    {
                        FleetCleanup();
                    }
                }
            }

            // Set on every call, even when nothing was dispatched.
            MainUI.uiUpdateShipFleets = true;
        }

        /// <summary>
        /// Clears justResearched first. If the current project's researchPoints have reached its
        /// researchPointCost, the project is recorded in justResearched, completed and cleared from
        /// currentResearchProject; for example, 120 points against a cost of 120 completes it. For
        /// the race at myRace, a completion also adds a task bar entry, stops automatic turn ending
        /// and schedules a refresh of the first research panel.
        /// </summary>
        private static void TestForCompletedResearch(int i)
        {
            races[i].justResearched = null;
            if (races[i].currentResearchProject != null)
            {
                if (!(races[i].currentResearchProject.researchPoints < races[i].currentResearchProject.researchPointCost))
                {
                    races[i].justResearched = races[i].currentResearchProject;
                    races[i].CompleteResearch(races[i].currentResearchProject, true, false);

                    races[i].currentResearchProject = null;                    
                }
            }
            if (races[i].justResearched != null)
            {
                if (i == myRace)
                {
                    MainUI.taskBar.AddResearchComplete(races[i].justResearched);
                    GameOptions.PRIVATEendingTurnsAutomatically = false;
                    ((ResearchPanel)MainUI.researchMenu.panels[0]).scheduleRefresh = true;
                }
            }
        }

        /// <summary>
        /// Updates contact and era state for race i. The warp barrier counts as broken once all six
        /// listed techs are enabled, which unlocks era 1 the first time. Once the galaxy is
        /// generated, each race newly met since last turn queues a first contact diplomacy event
        /// whose favour and condition depend on what made the contact. For the race at myRace, an
        /// unlocked first contact signal can also force a meeting with the nearest unmet race.
        /// </summary>
        public static void TestEraUnlock(int i)
        {
            bool brokeWarpBarrier = races[i].enableWarpDrive && races[i].enableTritaniumArmour && races[i].enableStarMap && races[i].enableFuelCells && races[i].enableSpaceProgramme && races[i].enableFrigateHull;            

            bool contactWithAnother = false;

            for(int r = 0; r < races.Count; r++)
            {
                if(races[i].metRaces[r] && i != r)
                {
                    contactWithAnother = true;                    
                }
            }

            // madeFirstContact is set once any other race has been met; this method never clears
            // it.
            if (contactWithAnother && !races[i].madeFirstContact)
            {
                races[i].madeFirstContact = true;                
            }

            if (galaxy.generated)
            {
                for (int r = 0; r < races.Count; r++)
                {
                    // A contact counts as new when metRaces is set now but metRacesLastTurn is
                    // not; r equal to i is skipped. The event records r as its origin and i as its
                    // target.
                    if (races[i].metRaces[r] && i != r && !races[i].metRacesLastTurn[r])
                    {
                        Diplomacy.Event newContact = new Diplomacy.Event();
                        newContact.raceOrigin = r;
                        newContact.raceTarget = i;

                        // The kind of contact is chosen by the exact runtime type of
                        // metRacesRepresentative: Planet, Star or Fleet. A subclass of these
                        // matches none of the checks, and the event then keeps its default favour
                        // and condition.
                        if (races[i].metRacesRepresentative[r].GetType() == typeof(Planet))
                        {
                            //Contact by Planet
                            newContact.firstContactFavour = 0;
                            newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.PlanetInRange;
                        }
                        if (races[i].metRacesRepresentative[r].GetType() == typeof(Star))
                        {
                            Star orig = (Star)races[i].metRacesRepresentative[r];
                            bool original = false;

                            //Wormhole priority
                            if (orig.wormhole >= 0)
                            {
                                bool couldSendShipToOrigin = Game1.galaxyScreen.CanSendShipTo3DCoordinates(orig.StarPosition, i);
                                bool couldSendShipToMet = Game1.galaxyScreen.CanSendShipTo3DCoordinates(orig.StarPosition, r);

                                bool couldSendShipToOriginDest = Game1.galaxyScreen.CanSendShipTo3DCoordinates(galaxy.stars[orig.wormhole].StarPosition, i);
                                bool couldSendShipToMetDest = Game1.galaxyScreen.CanSendShipTo3DCoordinates(galaxy.stars[orig.wormhole].StarPosition, r);

                                newContact.firstContactFavour = 15;
                                if (races[i].leader.personality == PlanetAI.PlanetAIPersonality.Erratic)
                                {
                                    newContact.firstContactFavour = 30;
                                }
                                
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.Wormhole;
                                original = true;
                            }
                            
                            if (!original)
                            {
                                //Contact by Sensors only
                                newContact.firstContactFavour = 0;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.PlanetInRange;
                            }
                        }
                        if (races[i].metRacesRepresentative[r].GetType() == typeof(Fleet))
                        {
                            //Contact with First Contact ship or combat ship
                            Fleet checkFleet = (Fleet)races[i].metRacesRepresentative[r];

                            bool ambassador = false;
                            string ambassadorName = "";
                            bool colonyShip = false;
                            string colonyShipName = "";
                            bool surveyShip = false;
                            string surveyShipName = "";
                            bool peopleMoverShip = false;
                            string peopleMoverShipName = "";
                            bool fastAssWarship = false;
                            string fastAssWarshipName = "";

                            bool combatShip = false;

                            // Each ship in the meeting fleet can set flags: combatShip when it has
                            // weapons, and ambassador, colonyShip, surveyShip or peopleMoverShip
                            // from its modules' passive effects. Any of the four metal effects
                            // sets peopleMoverShip.
                            for (int s = 0; s < checkFleet.ships.Count; s++)
                            {
                                if (checkFleet.ships[s].weapons.Count > 0)
                                {
                                    combatShip = true;
                                }
                                else
                                {
                                    fastAssWarship = true;
                                }

                                if (checkFleet.ships[s].modules.Count > 0)
                                {
                                    for (int m = 0; m < checkFleet.ships[s].modules.Count; m++)
                                    {
                                        for (int e = 0; e < checkFleet.ships[s].modules[m].passiveEffect.Count; e++)
                                        {
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.Ambassador)
                                            {
                                                ambassador = true;
                                                ambassadorName = checkFleet.ships[s].name;
                                            }
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.Colonists)
                                            {
                                                colonyShip = true;
                                                colonyShipName = checkFleet.ships[s].name;
                                            }
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.MetalPerTurn)
                                            {
                                                peopleMoverShip = true;
                                                peopleMoverShipName = checkFleet.ships[s].name;
                                            }
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.MetalPerPlanet)
                                            {
                                                peopleMoverShip = true;
                                                peopleMoverShipName = checkFleet.ships[s].name;
                                            }
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.MetalPerUninhabitedPlanet)
                                            {
                                                peopleMoverShip = true;
                                                peopleMoverShipName = checkFleet.ships[s].name;
                                            }
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.MetalPerAsteroidField)
                                            {
                                                peopleMoverShip = true;
                                                peopleMoverShipName = checkFleet.ships[s].name;
                                            }
                                            if (checkFleet.ships[s].modules[m].passiveEffect[e] == Module.PassiveEffect.SurveyScanner)
                                            {
                                                surveyShip = true;
                                                surveyShipName = checkFleet.ships[s].name;
                                            }
                                        }
                                    }
                                }
                            }

                            bool missile = checkFleet.missile;

                            // Flags are checked in a fixed priority: ambassador +25,
                            // peopleMoverShip 0, colony -5, survey -5, missile -25, combat -15. A
                            // fleet with both an ambassador and a combat ship therefore counts as
                            // AmbassadorShip at +25. With no matching flag, the contact stays
                            // ScoutShip at 0.
                            newContact.firstContactFavour = 0;
                            newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.ScoutShip;
                            if (ambassador)
                            {
                                newContact.firstContactFavour = 25;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.AmbassadorShip;
                            }
                            else if (peopleMoverShip)
                            {
                                newContact.firstContactFavour = 0;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.ScoutShip;
                            }
                            else if (colonyShip)
                            {
                                newContact.firstContactFavour = -5;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.ColonyShip;
                            }
                            else if (surveyShip)
                            {
                                newContact.firstContactFavour = -5;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.ScoutShip;
                            }
                            else if (missile)
                            {
                                newContact.firstContactFavour = -25;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.Missile;
                            }
                            else if (combatShip)
                            {
                                newContact.firstContactFavour = -15;
                                newContact.firstContactCondition = Diplomacy.Event.FirstContactCondition.CombatShip;
                            }
                        }
                        // If either race has the first contact policy, 10 is added after the
                        // type-based value. A combat ship contact at -15 becomes -5, and an
                        // ambassador at 25 becomes 35.
                        if (races[i].enableFirstContactPolicy || races[r].enableFirstContactPolicy)
                        {
                            newContact.firstContactFavour += 10;
                        }

                        diplomacyQueue.Add(newContact);
                    }
                }
            }

            // This passes only while the stored flag is still false, and the flag is set before
            // UnlockEra runs. Era 1 is therefore unlocked on the first call that finds all six
            // techs.
            if(brokeWarpBarrier && !races[i].brokeWarpBarrier)
            {
                races[i].brokeWarpBarrier = true;
                UnlockEra(i, 1);                
            }

            if(i == myRace)
            {
                bool metRandomAlien = false;
                for (int r = 0; r < races[i].metRaces.Length; r++)
                {
                    if (races[i].metRaces[r] && r != i)
                    {
                        metRandomAlien = true;
                        
                    }
                }

                // Runs only for the race at myRace, once firstContactSignalUnlock is set and while
                // no tutorial is pending. firstContactSignal is set before the search, so even if
                // no unmet race is found, this method never runs the search again.
                if (races[i].firstContactSignalUnlock && !races[i].firstContactSignal)
                {
                    if (TutorialPopup.tutorials == null || TutorialPopup.tutorials.Count == 0)
                    {
                        races[i].firstContactSignal = true;

                        float closestDistance = float.MaxValue;
                        int closestRace = -1;

                        // Distance is measured between the two races' home systems, not to the
                        // planet itself, so every planet of one race yields the same distance.
                        for (int s = 0; s < galaxy.stars.Count; s++)
                        {
                            for (int p = 0; p < galaxy.stars[s].planets.Count; p++)
                            {
                                if (galaxy.stars[s].planets[p] != null)
                                {
                                    if (galaxy.stars[s].planets[p].exists)
                                    {
                                        if (galaxy.stars[s].planets[p].owner >= 0 && galaxy.stars[s].planets[p].owner != i)
                                        {
                                            Vector3 pos1 = galaxy.stars[races[i].homeSystem].StarPosition;
                                            Vector3 pos2 = galaxy.stars[races[galaxy.stars[s].planets[p].owner].homeSystem].StarPosition;
                                            float distance = Vector3.Distance(pos1, pos2);
                                            if (distance < closestDistance)
                                            {
                                                // Only planets of races not yet met can lower
                                                // closestDistance or become closestRace.
                                                if (!races[i].metRaces[galaxy.stars[s].planets[p].owner])
                                                {
                                                    closestDistance = distance;
                                                    closestRace = galaxy.stars[s].planets[p].owner;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (closestRace >= 0)
                        {
                            string alert2 = "Signal from the void...";
                            string alert1 = "Your technology has become advanced enough that you've detected a stray signal from the nearest alien race, " + races[closestRace].properName + "! \n \n The First Contact research tier contains all the tools needed for smooth initial contact with alien races, whether to open peaceful negotiation or to arm yourself for war.";
                            
                            MainUI.PopupInfo pi = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                            pi.AddImage(MainUI.researchIcon.whiteImage, 1, false, new Vector2(0.075f, 0.1f));
                            pi.AddTitle(alert2, 16, true);
                            pi.AddText(alert1, 12, true, 0.1f, 0.75f);
                            pi.AddRightButton("Close");
                            pi.AddJingle("Jingle Big Discovery", 0.5f);
                            MainUI.popupQueue.Add(pi);

                            // Both races are marked as met, and each records the player's home
                            // planet as the representative. If the galaxy is generated, the
                            // recursive TestEraUnlock below sees this as a new Planet contact and
                            // queues a PlanetInRange event at 0 favour, plus 10 if either race has
                            // the first contact policy. The recursion stops because
                            // firstContactSignal is already true.
                            races[closestRace].metRaces[i] = true;
                            races[closestRace].metRacesRepresentative[i] = galaxy.stars[races[i].homeSystem].planets[races[i].homePlanet];

                            races[i].metRaces[closestRace] = true;
                            races[i].metRacesRepresentative[closestRace] = galaxy.stars[races[i].homeSystem].planets[races[i].homePlanet];

                            TestEraUnlock(i);
                        }                                                
                    }
                }
            }
                                
        }
        
        /// <summary>
        /// Steps every weapon on every ship in every fleet. Cooldowns above zero drop by one. A
        /// weapon with limited ammo on a ship that is not of class Missile is fully reloaded,
        /// re-enabled, and has its cooldown and regeneration wait reset, which overrides that
        /// decrement. Missile ships keep their ammo as it is.
        /// </summary>
        public static void FleetWeaponAdvanceOneTurn()
        {
            for (int f = 0; f < fleets.Count; f++)
            {
                for (int s = 0; s < fleets[f].ships.Count; s++)
                {
                    for (int w = 0; w < fleets[f].ships[s].weapons.Count; w++)
                    {
                        if (fleets[f].ships[s].weapons[w].cooldownLeft > 0)
                        {
                            fleets[f].ships[s].weapons[w].cooldownLeft--;
                        }

                        if (fleets[f].ships[s].weapons[w].maxAmmo > 0)
                        {                            
                            if (fleets[f].ships[s].shipClass != Ship.ShipClass.Missile)
                            {
                                fleets[f].ships[s].weapons[w].ammo = fleets[f].ships[s].weapons[w].maxAmmo;
                                fleets[f].ships[s].weapons[w].ammoRegenerationTurnsWaited = 0;
                                fleets[f].ships[s].weapons[w].disabled = false;
                                fleets[f].ships[s].weapons[w].cooldownLeft = 0;
                            }                            
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Merges fleets first. Then, only while a turn is ending and the game is not regenerating,
        /// it strips captains from ships that no longer exist and reroutes fleets that can no
        /// longer reach their star. A fleet's reference star is its destination while moving and
        /// its start star otherwise. Finally, an active system window refreshes its ships.
        /// </summary>
        public static void FleetCleanup()
        {
            lock (fleets)
            {
                lock (GalaxyScreen.instance.systemWindow.lockShipsByRace)
                {
                    MergeFleets();

                    if (!Shared.regenerating)
                    {
                        if (Shared.endingTurn)
                        {
                            for (int f = 0; f < fleets.Count; f++)
                            {
                                //remove dead captains
                                for (int s = 0; s < fleets[f].ships.Count; s++)
                                {
                                    // The ship's stats are recomputed right after its captain is
                                    // removed.
                                    if (fleets[f].ships[s].state == Ship.ShipState.Unexist)
                                    {
                                        if (fleets[f].ships[s].captain != null)
                                        {
                                            fleets[f].ships[s].captain = null;
                                            fleets[f].ships[s].UpdateStats();
                                        }
                                    }
                                }

                                int startStar = fleets[f].startStar;
                                if (fleets[f].moving)
                                {
                                    startStar = fleets[f].destinationStar;
                                }

                                // When the reference star can't be reached and the start index is
                                // still inside galaxy.stars, the fleet goes to the nearest star
                                // where its owner has an existing planet. If there is no such
                                // star, the fleet is removed unless its race is revenant.
                                if (!GalaxyScreen.instance.CanSendShipToStar(startStar, fleets[f]))
                                {
                                    if (fleets[f].startStar < galaxy.stars.Count)
                                    {
                                        bool blip = GalaxyScreen.instance.CanSendShipToStar(startStar, fleets[f]);

                                        //Fleet stranded because of wormhole collapse
                                        int closestStar = -1;
                                        float closestDistance = float.MaxValue;
                                        for (int s = 0; s < galaxy.stars.Count; s++)
                                        {
                                            bool haveAPlanet = false;
                                            for (int p = 0; p < galaxy.stars[s].planets.Count; p++)
                                            {
                                                if (galaxy.stars[s].planets[p].exists && galaxy.stars[s].planets[p].owner == fleets[f].owner)
                                                {
                                                    haveAPlanet = true;
                                                }
                                            }

                                            if (haveAPlanet)
                                            {
                                                // Distance runs from the fleet's current location to
                                                // each star holding an owned planet, including the
                                                // star the fleet is at.
                                                float distance = Vector3.Distance(fleets[f].currentLoc, galaxy.stars[s].StarPosition);
                                                if (distance < closestDistance)
                                                {
                                                    closestDistance = distance;
                                                    closestStar = s;
                                                }
                                            }
                                        }

                                        bool blop = GalaxyScreen.instance.CanSendShipToStar(fleets[f].startStar, fleets[f]);

                                        if (closestStar >= 0)
                                        {
                                            fleets[f].SetDestination(closestStar);
                                        }
                                        else
                                        {
                                            if (!races[fleets[f].owner].revenant)
                                            {
                                                // Decrementing f keeps the loop from skipping the
                                                // fleet that moves into this index.
                                                fleets.RemoveAt(f--);
                                            }                                                                                            
                                        }
                                        
                                    }
                                }

                            }
                        }
                    }

                    if (Game1.galaxyScreen != null && Game1.galaxyScreen.systemWindow != null && Game1.galaxyScreen.systemWindow.activated)
                    {
                        Game1.galaxyScreen.systemWindow.UpdateShipsEtc();
                    }
                }
            }
        }

        /// <summary>
        /// A fleet's XP for the turn is the sum of its captains' crewXPBonus values, each truncated
        /// to int. When the fleet is not moving, the shipXP of the owner's existing planets at the
        /// start star is added. Every ship in the fleet then gets the full total. For example, two
        /// captains at 1.5 give 1 + 1, and a planet with shipXP 3 raises that to 5 for each ship.
        /// </summary>
        private static void IncrementXPForFleets()
        {
            for (int f = 0; f < fleets.Count; f++)
            {
                int xp = 0;

                for (int s = 0; s < fleets[f].ships.Count; s++)
                {
                    if (fleets[f].ships[s].captain != null)
                    {
                        xp += (int)fleets[f].ships[s].captain.FetchStat(ShipCaptain.ShipCaptainStatType.crewXPBonus, fleets[f].ships[s].captainBonus);
                    }
                }

                if (!fleets[f].moving)
                {
                    for (int p = 0; p < galaxy.stars[fleets[f].startStar].planets.Count; p++)
                    {
                        Planet checkPlanet = galaxy.stars[fleets[f].startStar].planets[p];
                        if (checkPlanet.exists && checkPlanet.owner == fleets[f].owner)
                        {
                            xp += (int)checkPlanet.shipXP;
                        }
                    }
                }

                if (xp > 0)
                {
                    for (int s = 0; s < fleets[f].ships.Count; s++)
                    {
                        fleets[f].ships[s].AddXP(xp);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the diplomatic timers for every race, then ends the council's turn once all races
        /// are done. Threats whose AdvanceOneTurn returns true are collected and removed after the
        /// loop, so the list is not changed while it is being walked. Signed treaties age by one,
        /// and every treaty is then updated and executed, in that order.
        /// </summary>
        private static void DiplomacyEndTurn()
        {
            for (int r = 0; r < races.Count; r++)
            {
                //Handle threats
                List<Diplomacy.Threat> removeThreats = new List<Diplomacy.Threat>();
                for (int i = 0; i < races[r].recentThreats.Count; i++)
                {
                    bool remove = races[r].recentThreats[i].AdvanceOneTurn();
                    if (remove)
                    {
                        removeThreats.Add(races[r].recentThreats[i]);
                    }
                }
                for(int i = 0; i < removeThreats.Count; i++)
                {
                    races[r].recentThreats.Remove(removeThreats[i]);
                }

                //Handle treaties
                for (int t = 0; t < races[r].treaties.Count; t++)
                {
                    if (races[r].treaties[t].state == Diplomacy.Treaty.State.Signed)
                    {
                        races[r].treaties[t].age++;
                    }

                    races[r].treaties[t].Update();
                    races[r].treaties[t].Execute();
                }

                //  mediation sensitivity  ///////////////////////////////////
                if (races[r].attemptPeaceOverridePersistence > 0)
                {
                    races[r].attemptPeaceOverridePersistenceTurns--;

                    if (races[r].attemptPeaceOverridePersistenceTurns <= 0)
                    {
                        races[r].attemptPeaceOverridePersistenceTurns = 0;
                        races[r].attemptPeaceOverridePersistence = -1;
                        races[r].attemptPeaceOverrideMediator = -1;
                    }
                }

                //  age out first contact ban and black list  /////////////////////////////
                for (int i = 0; i < races[r].contactCounter.Count; i++)
                {
                    if (races[r].contactCounter[i] > 0)
                    {
                        // contactCounter entries drop only on turns divisible by 4, so a value of
                        // 2 needs two such turns to reach 0. cutOffContact entries drop every
                        // turn.
                        if(Level.turn % 4 == 0)
                        {
                            races[r].contactCounter[i]--;
                        }
                    }
                }
                for(int i = 0; i < races[r].cutOffContact.Count; i++)
                {
                    if (races[r].cutOffContact[i] > 0)
                    {
                        races[r].cutOffContact[i]--;
                    }
                }
            }

            council.EndTurn();
        }

        private static void ExecuteDiplomacyAI()
        {
        }
    }
}
