/*
 * Sets up scripted mission starts and recalculates diplomacy and revenant state as turns pass. The
 * mission routines change planets around race home systems. One colonises matching planets within
 * a range of each home star. Another converts or removes chosen home-system planets. A third turns
 * all other home-system planets into barren, molten, toxic or asteroid worlds. Each turn, revenant
 * attacks are counted down and launched, memory events age and expire, and favour is rebuilt.
 * RecalculateTreatyFavour gets each race pair's scores from CalculateMemoryScores, which reads the
 * shared treaties from WorkOutTreatiesBetweenTwoRaces, and keeps favour between 0 and 100 around a
 * base of 50.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using CrashReporterDotNET;
using System.Security.Permissions;
using System.Runtime.ExceptionServices;
using System.Security;

namespace Predestination
{
    public static partial class Level
    {
        /// <summary>
        /// Each of coloniseAll and coloniseHalf is read together with the lists of the same index
        /// ct (limit, avoid-homeworld distance and range). Every existing planet of the listed
        /// environment in each qualifying star becomes a colony of race e. A star qualifies when it
        /// has no homeworld planet, is not too close to another race's home star, and lies within
        /// range of e's own home star.
        /// </summary>
        private static void GenerateMissionColonisePlanets()
        {
            for (int e = 0; e < races.Count; e++)
            {
                if (races[e].nohomeworld || races[e].homeSystem < 0)
                {
                    continue;
                }
                // races[e].Update() runs with galaxyAI set to null. The saved reference is put
                // back only after both colonise passes for this race have finished.
                GalaxyAI keepAIFlag = races[e].galaxyAI;
                races[e].galaxyAI = null;
                races[e].Update();

                if (races[e].coloniseAll != null)
                {
                    for (int ct = 0; ct < races[e].coloniseAll.Count; ct++)
                    {
                        int numberCreated = 0;
                        Planet.EnvironmentType envToCreate = races[e].coloniseAll[ct];

                        for (int st = 0; st < galaxy.stars.Count; st++)
                        {
                            // A limit of zero or less means no cap. The cap is checked once per
                            // star, before that star's planets are walked, so one star can push
                            // the count past it: with limit 2 and count 1, a star with three
                            // matching planets brings the count to 4.
                            if (races[e].coloniseAllLimit[ct] > 0)
                            {
                                if (numberCreated >= races[e].coloniseAllLimit[ct])
                                {
                                    continue;
                                }
                            }

                            // A star is skipped if any of its planets has the Homeworld flag. The
                            // same is true if another race's home star is nearer than the avoid
                            // distance.
                            bool avoidThisSystem = false;
                            for (int sp = 0; sp < galaxy.stars[st].planets.Count; sp++)
                            {
                                if (galaxy.stars[st].planets[sp].Homeworld)
                                {
                                    avoidThisSystem = true;
                                }
                                // The distance test depends only on the star, not on planet sp. It
                                // is repeated for each planet, but the outcome is the same each
                                // time.
                                if (races[e].coloniseAllAvoidHomeworld[ct] > 0)
                                {
                                    // 9999 serves as "no other home found". If no other race has a
                                    // home system, the star is avoided only when the avoid
                                    // distance is above 9999.
                                    float closestDistance = 9999f;
                                    for (int ra = 0; ra < races.Count; ra++)
                                    {
                                        // Race e's own home star and races with no home are left
                                        // out of the nearest-home search.
                                        if (races[ra].nohomeworld || races[ra].homeSystem < 0 || ra == e)
                                        {
                                            continue;
                                        }
                                        float d = Vector3.Distance(galaxy.stars[races[ra].homeSystem].StarPosition, galaxy.stars[st].StarPosition);
                                        if (d < closestDistance)
                                        {
                                            closestDistance = d;
                                        }
                                    }
                                    // Example: with an avoid distance of 30 and the nearest other
                                    // home star at 25, the system is skipped.
                                    if (closestDistance < races[e].coloniseAllAvoidHomeworld[ct])
                                    {
                                        avoidThisSystem = true;
                                    }
                                }
                            }

                            if (avoidThisSystem)
                            {
                                continue;
                            }

                            // The range is measured from race e's home star to the candidate star.
                            float distance = Vector3.Distance(galaxy.stars[races[e].homeSystem].StarPosition, galaxy.stars[st].StarPosition);
                            if (distance > races[e].coloniseAllRange[ct])
                            {
                                continue;
                            }

                            for (int sp = 0; sp < galaxy.stars[st].planets.Count; sp++)
                            {
                                // Null, non-existent or wrong-environment slots are passed over,
                                // so only planets already of the listed type are colonised.
                                if (galaxy.stars[st].planets[sp] == null || !galaxy.stars[st].planets[sp].exists || galaxy.stars[st].planets[sp].environmentType != envToCreate)
                                {
                                    continue;
                                }

                                Planet p = galaxy.stars[st].planets[sp];

                                // manualPlanetCreation is cleared before the cached colony is
                                // loaded. The load reuses the existing planet's seed and number,
                                // so the same slot is refilled.
                                races[e].manualPlanetCreation = false;
                                galaxy.stars[st].LoadHomeworldFromCache(e, EmpireAge.SpaceColonisation, races[e], p.seed, p.planetNumber, false);

                                // The slot is read again after the load. The settings below
                                // therefore apply to whatever planet object now sits there, not to
                                // the one held before.
                                p = galaxy.stars[st].planets[sp];
                                // Environment and original environment are forced back to the
                                // requested type. Homeworld is cleared so the colony does not
                                // count as a homeworld for the avoid checks.
                                p.environmentType = envToCreate;
                                p.environmentTypeOriginal = envToCreate;
                                p.Homeworld = false;
                                p.parentStar = galaxy.stars[st];
                                // parentStar must be set before RenumberPlanets is called on it.
                                // starClaim then marks the star as claimed by race e.
                                p.parentStar.RenumberPlanets();
                                p.parentStar.starClaim = e;

                                // The flag passed is true for every race except myRace.
                                ColoniseAllCleanup(p, e != myRace);

                                numberCreated++;
                            }
                        }
                    }
                }

                // Works like the coloniseAll pass, but with no creation limit. Each star is also
                // skipped at random half of the time.
                if (races[e].coloniseHalf != null)
                {
                    for (int ct = 0; ct < races[e].coloniseHalf.Count; ct++)
                    {
                        Planet.EnvironmentType envToCreate = races[e].coloniseHalf[ct];

                        for (int st = 0; st < galaxy.stars.Count; st++)
                        {
                            bool avoidThisSystem = false;
                            for (int sp = 0; sp < galaxy.stars[st].planets.Count; sp++)
                            {
                                if (galaxy.stars[st].planets[sp].Homeworld)
                                {
                                    avoidThisSystem = true;
                                }
                                if (races[e].coloniseHalfAvoidHomeworld[ct] > 0)
                                {
                                    float closestDistance = 9999f;
                                    for (int ra = 0; ra < races.Count; ra++)
                                    {
                                        if (races[ra].nohomeworld || races[ra].homeSystem < 0 || ra == e)
                                        {
                                            continue;
                                        }
                                        float d = Vector3.Distance(galaxy.stars[races[ra].homeSystem].StarPosition, galaxy.stars[st].StarPosition);
                                        if (d < closestDistance)
                                        {
                                            closestDistance = d;
                                        }
                                    }
                                    if (closestDistance < races[e].coloniseHalfAvoidHomeworld[ct])
                                    {
                                        avoidThisSystem = true;
                                    }
                                }
                            }

                            // The coin is tossed for every star, including ones already being
                            // avoided. So one random draw is used per star, in star order.
                            if (random.NextDouble() < 0.5)
                            {
                                avoidThisSystem = true;
                            }

                            if (avoidThisSystem)
                            {
                                continue;
                            }

                            float distance = Vector3.Distance(galaxy.stars[races[e].homeSystem].StarPosition, galaxy.stars[st].StarPosition);
                            if (distance > races[e].coloniseHalfRange[ct])
                            {
                                continue;
                            }

                            for (int sp = 0; sp < galaxy.stars[st].planets.Count; sp++)
                            {
                                if (galaxy.stars[st].planets[sp] == null || !galaxy.stars[st].planets[sp].exists || galaxy.stars[st].planets[sp].environmentType != envToCreate)
                                {
                                    continue;
                                }

                                Planet p = galaxy.stars[st].planets[sp];

                                races[e].manualPlanetCreation = false;
                                galaxy.stars[st].LoadHomeworldFromCache(e, EmpireAge.SpaceColonisation, races[e], p.seed, p.planetNumber, false);

                                p = galaxy.stars[st].planets[sp];
                                p.environmentType = envToCreate;
                                p.environmentTypeOriginal = envToCreate;
                                p.Homeworld = false;
                                p.parentStar = galaxy.stars[st];
                                p.parentStar.RenumberPlanets();
                                p.parentStar.starClaim = e;

                                ColoniseAllCleanup(p, e != myRace);

                                // Integer halving of the infrastructure count, so 7 infrastructure
                                // items give 3.
                                p.aiGovernor.maxInfsToCareAbout = p.infrastructure.Count / 2;
                            }
                        }
                    }
                }

                // Restores the AI reference that was removed before races[e].Update().
                races[e].galaxyAI = keepAIFlag;
            }
        }

        /// <summary>
        /// For each race with a homeSystemCreate list, edits planets in its home star. openplanets
        /// holds the indices of existing planets other than homePlanet. Each entry either removes a
        /// planet (INVALID) or rebuilds it with the given environment. The same index of
        /// homeSystemCreateNumber, homeSystemCreateSize, homeSystemCreateAncientRuins and
        /// homeSystemCreateName refines each entry.
        /// </summary>
        private static void GenerateMissionConstructPlanets()
        {
            for (int ra = 0; ra < races.Count; ra++)
            {
                if (races[ra].nohomeworld || races[ra].homeSystem < 0)
                {
                    continue;
                }

                if (races[ra].homeSystemCreate != null)
                {
                    Star s = galaxy.stars[races[ra].homeSystem];

                    List<int> openplanets = new List<int>();
                    for (int p1 = 0; p1 < s.planets.Count; p1++)
                    {
                        if (s.planets[p1] != null && s.planets[p1].exists && p1 != races[ra].homePlanet)
                        {
                            openplanets.Add(p1);
                        }
                    }

                    for (int p1 = 0; p1 < races[ra].homeSystemCreate.Count; p1++)
                    {
                        // Once every open planet has been used, the remaining entries are ignored.
                        if (openplanets.Count <= 0)
                        {
                            continue;
                        }

                        Planet.EnvironmentType envToCreate = races[ra].homeSystemCreate[p1];
                        // A random open planet is drawn even when an explicit number follows. That
                        // draw still uses up a value from random.
                        int planet = openplanets[random.Next(0, openplanets.Count)];
                        int size = s.planets[planet].sizeClass;

                        // An explicit index of 0 or more replaces the random pick and is used as
                        // given. It is not checked against openplanets, so the later Remove has no
                        // effect when that index is not listed.
                        if (races[ra].homeSystemCreateNumber[p1] >= 0)
                        {
                            planet = races[ra].homeSystemCreateNumber[p1];
                            size = s.planets[planet].sizeClass;
                        }
                        // A size of 0 or more overrides the size class taken from the chosen
                        // planet. The override changes only the cache file picked, not the
                        // planet's sizeClass.
                        if (races[ra].homeSystemCreateSize[p1] >= 0)
                        {
                            size = races[ra].homeSystemCreateSize[p1];
                        }

                        // INVALID means "delete": the planet is marked non-existent rather than
                        // taken out of the list.
                        if (envToCreate == Planet.EnvironmentType.INVALID)
                        {
                            s.planets[planet].exists = false;
                            openplanets.Remove(planet);
                        }
                        else
                        {
                            s.planets[planet].environmentType = envToCreate;
                            s.planets[planet].environmentTypeOriginal = envToCreate;
                            // generated is cleared before GeneratePlanet so the planet is built
                            // again from the new cache file. The file choice is seeded from the
                            // planet's own seed, so the same seed always gets the same file.
                            s.planets[planet].generated = false;
                            s.planets[planet].planetCacheFile = Planet.PickCacheFile(envToCreate, size, new Random(s.planets[planet].seed));

                            openplanets.Remove(planet);

                            s.planets[planet].parentStar = s;
                            s.planets[planet].ruins = races[ra].homeSystemCreateAncientRuins[p1];
                            s.planets[planet].crashedship = 0;
                            s.planets[planet].GeneratePlanet(null, null);
                        }
                    }

                    // Renumbering happens once, after every entry has been applied.
                    s.RenumberPlanets();

                    // Custom names are set after renumbering, and only for entries that have an
                    // explicit planet number. That number is used as an index into s.planets.
                    for (int p1 = 0; p1 < races[ra].homeSystemCreate.Count; p1++)
                    {
                        if (races[ra].homeSystemCreateName[p1] != null && races[ra].homeSystemCreateName[p1].Length > 0)
                        {
                            if (races[ra].homeSystemCreateNumber[p1] >= 0)
                            {
                                s.planets[races[ra].homeSystemCreateNumber[p1]].name = races[ra].homeSystemCreateName[p1];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each race with homeSystemDestroyAllPlanets set, every existing planet in its home
        /// star except homePlanet is rebuilt as a dead world. The planet's size class and seed are
        /// kept.
        /// </summary>
        private static void GenerateMissionDestroyPlanets()
        {
            for (int e = 0; e < races.Count; e++)
            {
                if (!races[e].homeSystemDestroyAllPlanets)
                {
                    continue;
                }

                Star s = galaxy.stars[races[e].homeSystem];
                for (int p1 = 0; p1 < s.planets.Count; p1++)
                {
                    if (s.planets[p1] != null && s.planets[p1].exists && p1 != races[e].homePlanet)
                    {
                        Planet.EnvironmentType envToCreate = Planet.EnvironmentType.AsteroidField;

                        // The roll is seeded from the planet's seed, so a given planet always gets
                        // the same result. Below 0.2 it becomes Barren, below 0.4 Molten, below
                        // 0.6 Toxic, and otherwise it stays AsteroidField, about 40% of the time.
                        // For example, a roll of 0.5 gives Toxic.
                        Random r = new Random(s.planets[p1].seed);
                        double d = r.NextDouble();
                        if (d < 0.2f)
                        {
                            envToCreate = Planet.EnvironmentType.Barren;
                        }
                        else if (d < 0.4f)
                        {
                            envToCreate = Planet.EnvironmentType.Molten;
                        }
                        else if (d < 0.6f)
                        {
                            envToCreate = Planet.EnvironmentType.Toxic;
                        }

                        s.planets[p1].environmentType = envToCreate;
                        s.planets[p1].environmentTypeOriginal = envToCreate;
                        // generated is cleared and a new cache file is chosen before
                        // GeneratePlanet, so the planet is rebuilt with the new environment.
                        s.planets[p1].generated = false;

                        s.planets[p1].parentStar = s;
                        s.planets[p1].planetCacheFile = Planet.PickCacheFile(envToCreate, s.planets[p1].sizeClass, new Random(s.planets[p1].seed));

                        s.planets[p1].GeneratePlanet(null, null);
                    }
                }
                // Renumbering is done once per race, after all its home-system planets have been
                // changed.
                s.RenumberPlanets();
            }
        }

        /// <summary>
        /// Both loops stop at races.Count - 1, so the last race in the list is never handled here.
        /// The first pass colonises by hand any home planet that has no cache file yet. The second
        /// pass breaks the warp barrier and calls UnlockEra(e, 1) for the races it picks.
        /// </summary>
        private static void CreateLevelColoniseHomeworlds(EmpireAge empireAge)
        {
            for (int e = 0; e < races.Count - 1; e++)
            {
                if(races[e].nohomeworld || races[e].homeSystem < 0)
                {
                    continue;
                }

                Planet hp = galaxy.stars[races[e].homeSystem].planets[races[e].homePlanet];
                // A home planet that already has a cache file is taken to be set up, and
                // ColoniseHomeworldManually is not called for it.
                if(hp.planetCacheFile != null && hp.planetCacheFile.Length > 0)
                {
                    continue;
                }

                ColoniseHomeworldManually(e, empireAge);
            }

            for (int e = 0; e < races.Count - 1; e++)
            {
                // In the SpaceColonisation age only races that have a galaxyAI get the era unlock.
                // In every other age, all races reach the revenant and barrier checks.
                if (races[e].galaxyAI == null && empireAge == EmpireAge.SpaceColonisation)
                {
                    continue;
                }

                // Revenants and races that have already broken the barrier are skipped, so
                // UnlockEra runs at most once for each race per call.
                if (races[e].revenant || races[e].brokeWarpBarrier)
                {
                    continue;
                }

                races[e].brokeWarpBarrier = true;
                UnlockEra(e, 1);
            }
        }

        /// <summary>
        /// Marks every star as visited by each race that owns an existing planet there. The visited
        /// array is indexed by owner number, and entries are only ever set to true here, never
        /// cleared.
        /// </summary>
        public static void ReFindPlanets()
        {
            for (int e = 0; e < galaxy.stars.Count; e++)
            {
                for (int p = 0; p < galaxy.stars[e].planets.Count; p++)
                {
                    if (!galaxy.stars[e].planets[p].exists)
                    {
                        continue;
                    }

                    Planet pp = galaxy.stars[e].planets[p];
                    // An owner below 0 means the planet is unowned and marks no visit.
                    if(pp.owner < 0)
                    {
                        continue;
                    }

                    galaxy.stars[e].visited[pp.owner] = true;
                }
            }
        }

        /// <summary>
        /// Returns true only when an attack is launched this call. It returns false if revenants
        /// are not released yet, if the countdown is still above zero after this decrement, or if
        /// no planet can be targeted.
        /// </summary>
        private static bool ProcessRevenantHomeworld()
        {
            if (!galaxy.revenantsReleased)
            {
                return false;
            }

            galaxy.revenantAttackCounter--;
            if (galaxy.revenantAttackCounter > 0)
            {
                return false;
            }

            // The races are re-evaluated before targets are chosen and before
            // militaryFleetStrengthScore is read below.
            GalaxyAI.EvaluateAllRaces(true);
            List<Planet> selectPlanet = new List<Planet>();
            for (int e = 0; e < galaxy.stars.Count; e++)
            {
                for (int p = 0; p < galaxy.stars[e].planets.Count; p++)
                {
                    // A target must exist and have an owner. It must have at least one colony, not
                    // belong to the revenants, and its owner must not have revenantImmunity.
                    if (galaxy.stars[e].planets[p].exists && galaxy.stars[e].planets[p].owner >= 0 && galaxy.stars[e].planets[p].colonies != null && galaxy.stars[e].planets[p].colonies.Count > 0 &&
                        galaxy.stars[e].planets[p].owner != revenants.number && !races[galaxy.stars[e].planets[p].owner].revenantImmunity)
                    {
                        selectPlanet.Add(galaxy.stars[e].planets[p]);
                    }
                }
            }

            if (selectPlanet.Count == 0)
            {
                return false;
            }

            // One target is picked evenly at random from the candidates.
            Planet targetPlanet = selectPlanet[Shared.random.Next(0, selectPlanet.Count)];

            revenants.Update();

            // The attacking fleet is sized to match the target owner's military fleet strength
            // score. It is sent from the orion star to the target's star and planet.
            int strength = GalaxyAI.militaryFleetStrengthScore[targetPlanet.owner];

            Fleet fleet = ShipDesignCreator.CreateRevenantFleet(strength, true);
            Shared.DispatchRevenants(fleet.ships, targetPlanet.planetNumber, galaxy.orion.starNumber, targetPlanet.parentStar.starNumber, false);

            // The next countdown is the frequency plus a random offset from -variance up to
            // variance - 1, then halved with integer division. Example: frequency 20 and variance
            // 4 give 16 to 23 before halving, then 8 to 11.
            galaxy.revenantAttackCounter = galaxy.revenantAttackFrequency + Shared.random.Next(-galaxy.revenantAttackVariance, galaxy.revenantAttackVariance);
            galaxy.revenantAttackCounter /= 2;

            Fleet revenantFleet = null;
            // The loop does not stop at the first match, so the last non-moving revenant fleet in
            // the list is the one kept.
            for (int f = 0; f < fleets.Count; f++)
            {
                if (fleets[f].owner == revenants.number && !fleets[f].moving)
                {
                    revenantFleet = fleets[f];
                }
            }
            if (revenantFleet != null)
            {
                // The idle fleet's strength is the sum of its ships' MilitaryScore values.
                int strength2 = 0;
                for (int s = 0; s < revenantFleet.ships.Count; s++)
                {
                    strength2 += revenantFleet.ships[s].MilitaryScore();
                }

                int newStrength = GalaxyAI.militaryFleetStrengthScore[targetPlanet.owner];

                // If the target owner's strength is above the idle fleet's total, that fleet is
                // removed. A new fleet of the owner's strength is added at the orion star, told to
                // stay there, and advanced one turn.
                if (newStrength > strength2)
                {
                    fleets.Remove(revenantFleet);
                    int fleetStrength = GalaxyAI.militaryFleetStrengthScore[targetPlanet.owner];
                    Fleet f = ShipDesignCreator.CreateRevenantFleet(fleetStrength, true);
                    fleets.Add(f);

                    f.startStar = galaxy.orion.starNumber;
                    f.SetDestination(galaxy.orion.starNumber, true, false, false);
                    f.AdvanceOneTurn();
                }
            }

            return true;
        }

        /// <summary>
        /// Ages each race's memory events by one step. Events whose Increment call returns true are
        /// removed.
        /// </summary>
        public static void AdvanceMemoryEvents()
        {
            for (int r = 0; r < races.Count; r++)
            {
                // Expired events are gathered first and removed after the walk, so removal does
                // not shift the indices being iterated.
                List<Diplomacy.MemoryEvent> list = new List<Diplomacy.MemoryEvent>();
                for (int m = 0; m < races[r].memoryEvents.Count; m++)
                {
                    bool expired = races[r].memoryEvents[m].Increment();
                    if (expired)
                    {
                        list.Add(races[r].memoryEvents[m]);
                    }
                }
                for (int m = 0; m < list.Count; m++)
                {
                    races[r].memoryEvents.Remove(list[m]);
                }
            }
        }

        /// <summary>
        /// First drops every treaty whose initiator or receiver race has been eliminated. Then it
        /// rebuilds favour[r2] of each race r1, except the last race, as 50 + totalPositive +
        /// totalNegative, clamped to 0..100.
        /// </summary>
        public static void RecalculateTreatyFavour()
        {
            for (int r = 0; r < races.Count; r++)
            {
                for (int t = 0; t < races[r].treaties.Count; t++)
                {
                    if (races[races[r].treaties[t].raceOfReceiver].eliminated || races[races[r].treaties[t].raceOfInitiator].eliminated)
                    {
                        // The t-- after RemoveAt keeps the loop on the treaty that moved into the
                        // removed slot.
                        races[r].treaties.RemoveAt(t--);
                    }
                }
            }

            for (int r1 = 0; r1 < races.Count - 1; r1++)
            {
                for (int r2 = 0; r2 < races[r1].favour.Count; r2++)
                {
                    List<Diplomacy.MemoryEvent> memoryEvents = new List<Diplomacy.MemoryEvent>();
                    List<Diplomacy.MemoryEvent> memoryEventsToOthers = new List<Diplomacy.MemoryEvent>();
                    // otherRace is r1 and race is r2. So the events scored are those held in r2's
                    // memory whose raceEventOccurredTo is r1. r2's leaders, captains and diplomacy
                    // stat supply the bonuses.
                    int otherRace = r1;
                    int race = r2;

                    int unfairdeals, fairdeals, gifts, extortion, ambassadorReceiver, leaderBonusPositive, leaderBonusNegative;
                    int treatyturns, allianceturns, brokenalliancetreaties;
                    int spycaughtpenalty, mistreatpenalty, bioweaponpenalty, bannedweaponpenalty, surpriseattacks, threatsandcoercions, rejecteddeals;
                    int peacemediator, starclaimsviolated;
                    bool atWar;

                    CalculateMemoryScores(memoryEvents, memoryEventsToOthers, otherRace, race, out unfairdeals, out fairdeals, out gifts, out extortion, out ambassadorReceiver, out leaderBonusPositive, out leaderBonusNegative, out treatyturns,
                        out allianceturns, out brokenalliancetreaties, out spycaughtpenalty, out mistreatpenalty,
                        out bioweaponpenalty, out bannedweaponpenalty, out surpriseattacks, out threatsandcoercions, out atWar, out rejecteddeals, out peacemediator, out starclaimsviolated);

                    // Only positive parts are added here. Fair deals, gifts, treaty turns and
                    // alliance turns add only when above zero.
                    int totalPositive = 0;
                    if (fairdeals > 0)
                    {
                        totalPositive += fairdeals;
                    }
                    if (gifts > 0)
                    {
                        totalPositive += gifts;
                    }
                    if (treatyturns > 0)
                    {
                        totalPositive += treatyturns;
                    }
                    if (allianceturns > 0)
                    {
                        totalPositive += allianceturns;
                    }
                    // Among positive-strength events, only FirstContact, AllianceReached100Turns
                    // and Unknown are added directly. The other types arrive through the totals
                    // from CalculateMemoryScores.
                    for (int x = 0; x < memoryEvents.Count; x++)
                    {
                        if (memoryEvents[x].eventEffectStrength <= 0)
                        {
                            continue;
                        }

                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.FirstContact)
                        {
                            totalPositive += memoryEvents[x].eventEffectStrength;
                        }
                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.AllianceReached100Turns)
                        {
                            totalPositive += memoryEvents[x].eventEffectStrength;
                        }
                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.Unknown)
                        {
                            totalPositive += memoryEvents[x].eventEffectStrength;
                        }
                    }
                    if (races[r2].diplomacy > 0)
                    {
                        totalPositive += races[r2].diplomacy;
                    }
                    if (ambassadorReceiver > 0)
                    {
                        totalPositive += ambassadorReceiver;
                    }
                    if (leaderBonusPositive > 0)
                    {
                        totalPositive += leaderBonusPositive;
                    }
                    if (peacemediator > 0)
                    {
                        totalPositive += peacemediator;
                    }

                    // Only the negative parts of each score are added here, so a positive total in
                    // a negative category adds nothing.
                    int totalNegative = 0;
                    if (unfairdeals < 0)
                    {
                        totalNegative += unfairdeals;
                    }
                    if (rejecteddeals < 0)
                    {
                        totalNegative += rejecteddeals;
                    }
                    if (extortion < 0)
                    {
                        totalNegative += extortion;
                    }
                    if (brokenalliancetreaties < 0)
                    {
                        totalNegative += brokenalliancetreaties;
                    }
                    if (surpriseattacks < 0)
                    {
                        totalNegative += surpriseattacks;
                    }
                    // Being at war costs a flat 50 points on top of any other penalties.
                    if (atWar)
                    {
                        totalNegative -= 50;
                    }
                    // Among negative-strength events, only FirstContact, WarReached100Turns,
                    // WarReached200Turns and Unknown are added directly.
                    for (int x = 0; x < memoryEvents.Count; x++)
                    {
                        if (memoryEvents[x].eventEffectStrength >= 0)
                        {
                            continue;
                        }

                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.FirstContact)
                        {
                            totalNegative += memoryEvents[x].eventEffectStrength;
                        }
                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.WarReached100Turns)
                        {
                            totalNegative += memoryEvents[x].eventEffectStrength;
                        }
                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.WarReached200Turns)
                        {
                            totalNegative += memoryEvents[x].eventEffectStrength;
                        }
                        if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.Unknown)
                        {
                            totalNegative += memoryEvents[x].eventEffectStrength;
                        }
                    }
                    if (races[r2].diplomacy < 0)
                    {
                        totalNegative += races[r2].diplomacy;
                    }
                    if (ambassadorReceiver < 0)
                    {
                        totalNegative += ambassadorReceiver;
                    }
                    if (leaderBonusNegative < 0)
                    {
                        totalNegative += leaderBonusNegative;
                    }
                    if (spycaughtpenalty < 0)
                    {
                        totalNegative += spycaughtpenalty;
                    }
                    if (mistreatpenalty < 0)
                    {
                        totalNegative += mistreatpenalty;
                    }
                    if (bioweaponpenalty < 0)
                    {
                        totalNegative += bioweaponpenalty;
                    }
                    if (bannedweaponpenalty < 0)
                    {
                        totalNegative += bannedweaponpenalty;
                    }
                    if (threatsandcoercions < 0)
                    {
                        totalNegative += threatsandcoercions;
                    }
                    if (starclaimsviolated < 0)
                    {
                        totalNegative += starclaimsviolated;
                    }

                    // Example: 12 fair deals plus 10 treaty turns, with -5 from unfair deals and
                    // no war, gives 50 + 22 - 5 = 67. A total below 0 or above 100 is clamped to
                    // that bound.
                    races[r1].favour[r2] = 50 + totalPositive + totalNegative;
                    races[r1].favour[r2] = Math.Max(races[r1].favour[r2], 0);
                    races[r1].favour[r2] = Math.Min(races[r1].favour[r2], 100);
                }
            }
        }

        /// <summary>
        /// Splits race's memory events into those about otherRace and those about any other race,
        /// and appends them to the two lists passed in without clearing them. It then scores them
        /// by type, adds ambassador, leader and captain diplomacy values, scores the treaties the
        /// two races share, and checks whether they are at war.
        /// </summary>
        public static void CalculateMemoryScores(List<Diplomacy.MemoryEvent> memoryEvents, List<Diplomacy.MemoryEvent> memoryEventsToOthers, int otherRace, int race,
            out int unfairDeals, out int fairDeals, out int gifts, out int extortion, out int ambassadorReceiver, out int leaderbonusPositive, out int leaderbonusNegative,
            out int treatyturns, out int allianceturns, out int brokentreaties,
            out int spycaughtpenalty, out int mistreatpenalty, out int bioweaponpenalty, out int bannedweaponpenalty, out int surpriseattacks, out int threatsandcoercions, out bool atWar, out int rejecteddeals,
            out int peacemediator, out int starclaimsviolated)
        {
            // Missing memory lists on either race are replaced with empty lists, so both races
            // have a list after this call.
            if (races[otherRace].memoryEvents == null)
            {
                races[otherRace].memoryEvents = new List<Diplomacy.MemoryEvent>();
            }
            if (races[race].memoryEvents == null)
            {
                races[race].memoryEvents = new List<Diplomacy.MemoryEvent>();
            }
            for (int memoryEvent = 0; memoryEvent < races[race].memoryEvents.Count; memoryEvent++)
            {
                if (races[race].memoryEvents[memoryEvent].raceEventOccurredTo == otherRace)
                {
                    memoryEvents.Add(races[race].memoryEvents[memoryEvent]);
                }
                else
                {
                    memoryEventsToOthers.Add(races[race].memoryEvents[memoryEvent]);
                }
            }

            fairDeals = 0;
            unfairDeals = 0;
            gifts = 0;
            extortion = 0;
            rejecteddeals = 0;
            peacemediator = 0;
            // These sums add the signed strength of every matching event, so one category can mix
            // gains and losses.
            for (int m = 0; m < memoryEvents.Count; m++)
            {
                if (memoryEvents[m].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.UnfairDeal)
                {
                    unfairDeals = unfairDeals + memoryEvents[m].eventEffectStrength;
                }
                if (memoryEvents[m].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.FairDeal)
                {
                    fairDeals = fairDeals + memoryEvents[m].eventEffectStrength;
                }
                if (memoryEvents[m].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.GenerousGift)
                {
                    gifts = gifts + memoryEvents[m].eventEffectStrength;
                }
                if (memoryEvents[m].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.Extortion)
                {
                    extortion = extortion + memoryEvents[m].eventEffectStrength;
                }
                if (memoryEvents[m].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.RejectedDeal)
                {
                    rejecteddeals = rejecteddeals + memoryEvents[m].eventEffectStrength;
                }
                if (memoryEvents[m].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.PeaceMediator)
                {
                    peacemediator = peacemediator + memoryEvents[m].eventEffectStrength;
                }
            }

            // The argument order is otherRace then race. The result feeds favour on either side
            // according to its sign.
            ambassadorReceiver = RaceAmbassadorMax(otherRace, race);
            int ambassadorInitiator = RaceAmbassadorMax(race, otherRace);
            leaderbonusPositive = 0;
            leaderbonusNegative = 0;
            for (int ldr = 0; ldr < races[race].planetLeaders.Count; ldr++)
            {
                // The stat is cast to int, which truncates toward zero: 2.7 becomes 2 and -1.5
                // becomes -1. Positive and negative values are summed into separate totals.
                int diplo = (int)races[race].planetLeaders[ldr].FetchStat(PlanetLeader.PlanetLeaderStatType.diplomacyFactor);
                if (diplo > 0)
                {
                    leaderbonusPositive = leaderbonusPositive + diplo;
                }
                if (diplo < 0)
                {
                    leaderbonusNegative = leaderbonusNegative + diplo;
                }
            }
            for (int ldr = 0; ldr < races[race].shipCaptains.Count; ldr++)
            {
                int diplo = (int)races[race].shipCaptains[ldr].FetchStat(ShipCaptain.ShipCaptainStatType.diplomacyFactor, 1.0f);
                if (diplo > 0)
                {
                    leaderbonusPositive = leaderbonusPositive + diplo;
                }
                if (diplo < 0)
                {
                    leaderbonusNegative = leaderbonusNegative + diplo;
                }
            }

            treatyturns = 0;
            brokentreaties = 0;
            allianceturns = 0;

            List<Diplomacy.Treaty> sharedTreaties = WorkOutTreatiesBetweenTwoRaces(race, otherRace);
            // Each shared treaty gives a base plus one point per full 25 turns of age, up to a
            // cap. Trade, research and sensors give 5 to 10, so age 60 gives 2 + 5 = 7, and age
            // 200 would give 13 but is capped at 10. Peace gives 10 to 15, and alliance 10 to 20.
            for (int t = 0; t < sharedTreaties.Count; t++)
            {
                if (sharedTreaties[t].type == Diplomacy.Treaty.TreatyType.Trade)
                {
                    treatyturns += Math.Min((int)(sharedTreaties[t].age / 25.0f) + 5, 10);
                }
                else if (sharedTreaties[t].type == Diplomacy.Treaty.TreatyType.Research)
                {
                    treatyturns += Math.Min((int)(sharedTreaties[t].age / 25.0f) + 5, 10);
                }
                else if (sharedTreaties[t].type == Diplomacy.Treaty.TreatyType.Sensors)
                {
                    treatyturns += Math.Min((int)(sharedTreaties[t].age / 25.0f) + 5, 10);
                }
                else if (sharedTreaties[t].type == Diplomacy.Treaty.TreatyType.Peace)
                {
                    treatyturns += Math.Min((int)(sharedTreaties[t].age / 25.0f) + 10, 15);
                }
                else if (sharedTreaties[t].type == Diplomacy.Treaty.TreatyType.War)
                {
                    brokentreaties += Math.Min((int)(sharedTreaties[t].age / 25.0f) + 1, 10);
                }
                else if (sharedTreaties[t].type == Diplomacy.Treaty.TreatyType.Alliance)
                {
                    allianceturns += Math.Min((int)(sharedTreaties[t].age / 25.0f) + 10, 20);
                }
            }
            // brokentreaties is set again from zero here. Its final value comes only from the
            // strengths of BrokeAllianceTreaty, BrokeOtherTreaty and BrokePeaceTreaty events.
            brokentreaties = 0;
            for (int i = 0; i < memoryEvents.Count; i++)
            {
                if (memoryEvents[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.BrokeAllianceTreaty)
                {
                    brokentreaties = brokentreaties + memoryEvents[i].eventEffectStrength;
                }
                if (memoryEvents[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.BrokeOtherTreaty)
                {
                    brokentreaties = brokentreaties + memoryEvents[i].eventEffectStrength;
                }
                if (memoryEvents[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.BrokePeaceTreaty)
                {
                    brokentreaties = brokentreaties + memoryEvents[i].eventEffectStrength;
                }
            }
            spycaughtpenalty = 0;
            mistreatpenalty = 0;
            bioweaponpenalty = 0;
            bannedweaponpenalty = 0;
            surpriseattacks = 0;
            threatsandcoercions = 0;
            starclaimsviolated = 0;
            // Only negative-strength events count as penalties.
            for (int x = 0; x < memoryEvents.Count; x++)
            {
                if (memoryEvents[x].eventEffectStrength >= 0)
                {
                    continue;
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.SurpriseAttack)
                {
                    surpriseattacks = surpriseattacks + memoryEvents[x].eventEffectStrength;
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.SpyCaught)
                {
                    spycaughtpenalty = spycaughtpenalty + memoryEvents[x].eventEffectStrength;
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.MistreatCitizens)
                {
                    mistreatpenalty = mistreatpenalty + memoryEvents[x].eventEffectStrength;
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.UseBioWeapon)
                {
                    // Weapon penalties take the single worst event, not a sum: events of -20 and
                    // -30 give -30.
                    bioweaponpenalty = Math.Min(bioweaponpenalty, memoryEvents[x].eventEffectStrength);
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.UseCouncilBannedWeapon)
                {
                    bannedweaponpenalty = Math.Min(bannedweaponpenalty, memoryEvents[x].eventEffectStrength);
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.DiplomaticThreats)
                {
                    threatsandcoercions = threatsandcoercions + memoryEvents[x].eventEffectStrength;
                }
                if (memoryEvents[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.StarClaimViolated)
                {
                    starclaimsviolated = starclaimsviolated + memoryEvents[x].eventEffectStrength;
                }
            }


            // Acts toward third races count for less. Spy and threat penalties are divided by 4,
            // with truncation toward zero, so -10 gives -2. Weapon penalties are halved and take
            // the worst event. Mistreatment counts in full. SurpriseAttack and StarClaimViolated
            // toward other races are not counted.
            for (int x = 0; x < memoryEventsToOthers.Count; x++)
            {
                if (memoryEventsToOthers[x].eventEffectStrength >= 0)
                {
                    continue;
                }
                if (memoryEventsToOthers[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.SpyCaught)
                {
                    spycaughtpenalty = spycaughtpenalty + (memoryEventsToOthers[x].eventEffectStrength / 4);
                }
                if (memoryEventsToOthers[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.MistreatCitizens)
                {
                    mistreatpenalty = mistreatpenalty + memoryEventsToOthers[x].eventEffectStrength;
                }
                if (memoryEventsToOthers[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.UseBioWeapon)
                {
                    bioweaponpenalty = Math.Min(bioweaponpenalty, memoryEventsToOthers[x].eventEffectStrength / 2);
                }
                if (memoryEventsToOthers[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.UseCouncilBannedWeapon)
                {
                    bannedweaponpenalty = Math.Min(bannedweaponpenalty, memoryEventsToOthers[x].eventEffectStrength / 2);
                }
                if (memoryEventsToOthers[x].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.DiplomaticThreats)
                {
                    threatsandcoercions = threatsandcoercions + (memoryEventsToOthers[x].eventEffectStrength / 4);
                }
            }
            // race gets an extra -10 mistreatment penalty when it has cadavers enabled and
            // otherRace does not.
            if (races[race].enableCadavers && !races[otherRace].enableCadavers)
            {
                mistreatpenalty -= 10;
            }

            atWar = RacesAtWar(race, otherRace);
            // At war, fair deals and gifts keep only a tenth of their value, using integer
            // division, so 25 becomes 2.
            if (atWar)
            {
                fairDeals /= 10;
                gifts /= 10;
            }
        }

        /// <summary>
        /// Collects every non-war treaty between the two races, in either direction, from raceone's
        /// treaty list and then from racetwo's. A treaty object held in both lists appears twice in
        /// the result and is scored twice by the caller.
        /// </summary>
        public static List<Diplomacy.Treaty> WorkOutTreatiesBetweenTwoRaces(int raceone, int racetwo)
        {
            List<Diplomacy.Treaty> allSharedTreaties = new List<Diplomacy.Treaty>();
            for (int t = 0; t < races[raceone].treaties.Count; t++)
            {
                if ((races[raceone].treaties[t].raceOfInitiator == racetwo && races[raceone].treaties[t].raceOfReceiver == raceone) ||
                    (races[raceone].treaties[t].raceOfInitiator == raceone && races[raceone].treaties[t].raceOfReceiver == racetwo))
                {
                    if (races[raceone].treaties[t].type != Diplomacy.Treaty.TreatyType.War)
                    {
                        allSharedTreaties.Add(races[raceone].treaties[t]);
                    }
                }
            }
            for (int t = 0; t < races[racetwo].treaties.Count; t++)
            {
                if ((races[racetwo].treaties[t].raceOfInitiator == racetwo && races[racetwo].treaties[t].raceOfReceiver == raceone) ||
                    (races[racetwo].treaties[t].raceOfInitiator == raceone && races[racetwo].treaties[t].raceOfReceiver == racetwo))
                {
                    if (races[racetwo].treaties[t].type != Diplomacy.Treaty.TreatyType.War)
                    {
                        allSharedTreaties.Add(races[racetwo].treaties[t]);
                    }
                }
            }
            return allSharedTreaties;
        }
    }
}
