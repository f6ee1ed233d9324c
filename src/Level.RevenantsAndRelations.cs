/*
 * Holds static Level helpers for the Revenant faction's life cycle, along with fleet merging,
 * per-turn income refresh, and treaty, ambassador and spy queries between races. The Revenant path
 * is staged through flags on galaxy. RollRevenantRevealChance or other callers call
 * RevenantActivateNextTurn, which sets revenantsReleaseNextTurn. A later RevenantActivateEvent
 * sees that flag, sets revenantsReleased and rebuilds the home planet through
 * RevenantActivateEventForced. RevenantDecloakEvent only uncloaks the homeworld, and
 * DestroyRevenants records how the faction fell. The ambassador matrix is cached on galaxy and
 * rebuilt lazily by RaceAmbassadorMax when it is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Predestination
{
    public static partial class Level
    {

        public static int cleanupBROKEN = 0;

        /// <summary>
        /// Declared in ascending order, so the default underlying values run from 0 for PreWarp to
        /// 4 for GalacticEmpire.
        /// </summary>
        public enum EmpireAge
        {
            PreWarp,
            SpaceExploration,
            SpaceColonisation,
            FirstContact,
            GalacticEmpire
        }

		/// <summary>
		/// Decides whether the fleets at indices i and j in fleets may be merged. Both indices must
		/// be valid, because both fleets are read before the i == j test.
		/// </summary>
		static bool ShouldCombine(int i, int j)
		{
			Fleet fleet1 = fleets[i];
			Fleet fleet2 = fleets[j];

			if (i == j)
				return false;

			if (fleet1.owner != fleet2.owner)
				return false;

			// A moving fleet is never merged with a stationary one, whatever their stars.
			if (fleet1.moving != fleet2.moving)
				return false;

			// Stationary fleets only need to share the star they sit at; owner has already been
			// matched.
			if (!fleet1.moving && !fleet2.moving)
			{
				if (fleet1.startStar != fleet2.startStar)
				{
					return false;
				}
			}

			if (fleet1.moving && fleet2.moving)
			{
				if (fleet1.destinationStar != fleet2.destinationStar)
				{
					return false;
				}
				if (fleet1.startStar != fleet2.startStar)
				{
					return false;
				}

				// Moving fleets count as together only within half a unit of remaining distance.
				// For example, 3.2 and 3.6 differ by 0.4 and pass, but 3.2 and 3.8 differ by 0.6
				// and fail.
				if (Math.Abs(fleet1.distanceLeftToGo - fleet2.distanceLeftToGo) > 0.5f)
				{
					return false;
				}

				// One fleet on autopilot and the other not means their future routes differ, so
				// they stay apart.
				if (fleet1.autoPilot != null && fleet2.autoPilot == null)
				{
					return false;
				}

				if (fleet1.autoPilot == null && fleet2.autoPilot != null)
				{
					return false;
				}

				// Waypoint lists must match in length and at every position, compared with !=, so
				// the same stops in another order still fail.
				if (fleet1.autoPilot != null && fleet2.autoPilot != null)
				{
					if (fleet1.autoPilot.Count != fleet2.autoPilot.Count)
					{
						return false;
					}
					for (int k = 0; k < fleet1.autoPilot.Count; k++)
					{
						if (fleet1.autoPilot[k] != fleet2.autoPilot[k])
						{
							return false;
						}
					}
				}
			}

			if (fleet1.ships[0].attackOnArrival != fleet2.ships[0].attackOnArrival || fleet1.ships[0].attackingRace != fleet2.ships[0].attackingRace || fleet1.ships[0].attackPlanet != fleet2.ships[0].attackPlanet)
			{
				bool notallarmed1 = true;
				bool notallarmed2 = true;
				for (int k = 0; k < fleet1.ships.Count; k++)
				{
					if (fleet1.ships[k].weapons.Count == 0)
					{
						notallarmed1 = false;
					}
				}
				for (int k = 0; k < fleet2.ships.Count; k++)
				{
					if (fleet2.ships[k].weapons.Count == 0)
					{
						notallarmed2 = false;
					}
				}
			}

			// Any pair that survives every check above is mergeable.
			return true;
		}

        /// <summary>
        /// Rebuilds every race's spaceMoneyPerTurn from scratch. Each pass visits every star before
        /// the next pass starts, so no star computes propaganda or income before all stars have
        /// refreshed their stats. The race-level totals come last, after all star figures are
        /// current.
        /// </summary>
        public static void RefreshMoneyPerTurn()
        {
            // clear races's dump money
            for (int k = 0; k < races.Count; k++)
            {
                races[k].spaceMoneyPerTurn = 0;
            }
            // stars can update their own dump money
            for (int n = 0; n < galaxy.stars.Count; n++)
            {
                galaxy.stars[n].UpdateStats();
            }
            // recalculate stars' propaganda levels
            for (int n = 0; n < galaxy.stars.Count; n++)
            {
                galaxy.stars[n].UpdatePropaganda();
            }

            // now recalculate the dump money generated
            for (int n = 0; n < galaxy.stars.Count; n++)
            {
                galaxy.stars[n].UpdateSpaceMoneyPerTurn();
            }

            for (int n = 0; n < races.Count; n++)
            {
                UpdateSpaceMoneyPerTurn(n);
            }

        }

        /// <summary>
        /// Reveals the Revenant homeworld without releasing the faction. The guardian flag only
        /// chooses whether an orbiting ship is spawned and which popup text is shown.
        /// </summary>
        internal static void RevenantDecloakEvent(bool guardian = true)
        {
			// Only a real mission can suppress the reveal; a non-mission game or a practice
			// mission always proceeds.
			if (singleplayerMission != null && singleplayerMission.realMission && singleplayerMission.revenantDecloakDisabled)
			{
				return;
			}

            galaxy.revenantsDecloaked = true;
			galaxy.orion.planets[revenants.homePlanet].cloaked = false;
			if (guardian)
            {
				// Loads the guardian design from the content root and locks it against editing
				// before building a single-ship fleet owned by the Revenants.
				string path = Path.Combine(Shared.Content.RootDirectory, "RevenantGuardian.ship");
				ModularShip t = ModularShip.Load(path, "Renegades");
                t.editable = false;
                Ship g = new Ship(t, revenants.number);
                ShipDesignCreator.CreateRevenantShip(g);
                List<Ship> sh = new List<Ship>();
                sh.Add(g);
                Fleet f = new Fleet(revenants.number, galaxy.orion.starNumber, sh);
                fleets.Add(f);
                f.startStar = galaxy.orion.starNumber;
                // The fleet is sent to the star it already sits at and advanced once, so it is
                // treated as parked at Orion from the next turn.
                f.SetDestination(galaxy.orion.starNumber, true, false, false);
                f.AdvanceOneTurn();

                MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                popup.AddRightButton("OK", DialogResult.CLOSE);
                popup.AddTitle("Revenant Planet Detected!", 16, true);
                popup.AddImage(Race.raceImages[revenants.name].scientist, 0.2f, false, new Vector2(0.05f, 0.1f));
                popup.AddText("Sensors detect a vast cloaking field collapsing in the " + galaxy.stars[revenants.homeSystem].name + " system, revealing the hidden Revenant homeworld. \n \n The planet is littered with decaying Revenant ships filled with advanced weapons technology. A powerful automated Revenant guardian ship has been detected in orbit.", 12, true, 0.1f, 0.9f);
                // The popup is only queued, not shown here, so it appears when MainUI next drains
                // popupQueue.
                MainUI.popupQueue.Add(popup);
            }
            else
            {
                MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                popup.AddRightButton("OK", DialogResult.CLOSE);
                popup.AddTitle("Revenant Planet Detected!", 16, true);
                popup.AddImage(Race.raceImages[revenants.name].scientist, 0.2f, false, new Vector2(0.05f, 0.1f));
                popup.AddText("Sensors detect a vast cloaking field collapsing in the " + galaxy.stars[revenants.homeSystem].name + " system, revealing the hidden Revenant homeworld. \n \n The planet is littered with decaying Revenant ships filled with advanced weapons technology. No ships have been detected in orbit.", 12, true, 0.1f, 0.9f);
                MainUI.popupQueue.Add(popup);
            }
        }

        /// <summary>
        /// Arms the release for the next call to RevenantActivateEvent. It does nothing if a
        /// release is already done or pending, so repeated calls keep the first counter.
        /// </summary>
        internal static void RevenantActivateNextTurn()
        {
            if (galaxy.revenantsReleased || galaxy.revenantsReleaseNextTurn)
            {
                return;
            }
			if (singleplayerMission != null && singleplayerMission.realMission && singleplayerMission.revenantReleaseDisabled)
			{
				return;
			}
            galaxy.revenantsReleaseNextTurn = true;
            // Random.Next has an exclusive upper bound, so the offset lies in [-variance, variance
            // - 1], and variance must not be negative. For example, frequency 20 and variance 4
            // give 16 to 23, which the halving turns into 8 to 11 by integer division.
            galaxy.revenantAttackCounter = galaxy.revenantAttackFrequency + Shared.random.Next(-galaxy.revenantAttackVariance, galaxy.revenantAttackVariance);
            // halve counter cos we're releasing next turn, double the game's pace
            galaxy.revenantAttackCounter /= 2;
        }

        /// <summary>
        /// Second half of the two-step release. It only acts after RevenantActivateNextTurn has set
        /// revenantsReleaseNextTurn, and it clears that flag so the release fires once.
        /// </summary>
        internal static void RevenantActivateEvent()
        {
            if (galaxy.revenantsReleased)
            {
                return;
            }

            if (!galaxy.revenantsReleaseNextTurn) // DO NOT REMOVE THIS, this is why it takes 2 turns to release
            {
                return;
            }

			if (singleplayerMission != null && singleplayerMission.realMission && singleplayerMission.revenantReleaseDisabled)
			{
				return;
			}

            // revenantsReleased is set before the forced setup runs, so any code in that setup
            // that checks the flag already sees the faction as released.
            galaxy.revenantsReleased = true;
            galaxy.revenantsReleaseNextTurn = false;
            RevenantActivateEventForced();

            Diplomacy.Event evt = new Diplomacy.Event();
            evt.firstContactCondition = Diplomacy.Event.FirstContactCondition.RevenantAwaken;
            evt.raceOrigin = revenants.number;
            evt.raceTarget = Level.myRace;

            // The first-contact notice is queued only when the local race has no galaxyAI
            // attached.
            if (Level.races[Level.myRace].galaxyAI == null)
            {
                Shared.diplomacyEventQueue.Add(evt);
            }
		}
		/// <summary>
		/// Performs the release unconditionally: it seizes and rebuilds the homeworld, spawns a
		/// guardian fleet and gives the Revenants a military capital blueprint. Callers are
		/// expected to have done the flag checks.
		/// </summary>
		private static void RevenantActivateEventForced()
        {
            Planet origPlanet = galaxy.orion.planets[revenants.homePlanet];
            origPlanet.cloaked = false;
			if (origPlanet.owner >= 0)
            {
                // An owned homeworld is first conquered for the Revenants, and then its
                // infrastructure and roads are wiped so the layout below starts empty.
                origPlanet.ConquerPlanet(revenants.number, true);
            }

            List<int> blackout = new List<int>();
            origPlanet.infrastructure = new List<Infrastructure>();
            origPlanet.roads = new List<Road>();
            // A full planet loses its last colony to make room for the colony founded below.
            if (origPlanet.colonies.Count == origPlanet.maxColonies)
            {
                origPlanet.DestroyColony(origPlanet.colonies.Count - 1, false);
            }

            // Scores are re-evaluated first so the guardian is scaled to the strongest current
            // military score. The maximum starts at 0, so scores of zero or below yield 0.
            GalaxyAI.EvaluateAllRaces(true);

            int maxScore = 0;
            for (int i = 0; i < GalaxyAI.militaryFleetStrengthScore.Count; i++)
            {
                if (GalaxyAI.militaryFleetStrengthScore[i] > maxScore)
                {
                    maxScore = GalaxyAI.militaryFleetStrengthScore[i];
                }
            }

            if (singleplayerMission != null && singleplayerMission.realMission)
            {
				// A mission score of zero or more replaces the computed strength; a negative score
				// keeps the galaxy-derived value.
				if (singleplayerMission.revenantGuardianFleetScore >= 0)
                {
                    maxScore = singleplayerMission.revenantGuardianFleetScore;
                }
            }

            // CREATE GUARDIAN
            Fleet guardian = ShipDesignCreator.CreateRevenantFleet(maxScore, false);
            fleets.Add(guardian);
            guardian.startStar = galaxy.orion.starNumber;
            guardian.destinationStar = galaxy.orion.starNumber;
            guardian.currentLoc = galaxy.orion.StarPosition;
            guardian.SetDestination(galaxy.orion.starNumber, true, false, false);
            guardian.AdvanceOneTurn(); // get ready for next turn, so they launch BEFORE player

            // PLANET BUILDINGS
            revenants.enableAISingularity = true;
            revenants.enableGravitonDrive = true;
            ColonyBlueprint militaryColonyBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.MilitaryShipyard, revenants);
            revenants.capitolBlueprint = militaryColonyBlueprint;

            // PLANET SETUP
            origPlanet.ColonisePlanet(origPlanet.numGridsy * origPlanet.numGridsx / 2, revenants.number);
            origPlanet.colonies[origPlanet.colonies.Count - 1].ApplyBlueprint(militaryColonyBlueprint, false, true, true);
            int sq = origPlanet.colonies[origPlanet.colonies.Count - 1].sq;

            // MAKE INFRASTRUCTURE
            List<int> posibs = Shared.RecursiveHexList(sq, origPlanet.numGridsx, origPlanet.numGridsy, 5, true);
            List<int> remove = Shared.RecursiveHexList(sq, origPlanet.numGridsx, origPlanet.numGridsy, 2, true);
            for (int i = 0; i < remove.Count; i++)
            {
                posibs.Remove(remove[i]);
            }

            // Each pick removes its own radius-1 neighbourhood from the candidates, so the five
            // buildings never share or touch a cell. If the ring runs out, Random.Next(0, 0)
            // returns 0 and posibs[0] throws.
            int infrImp = posibs[Shared.random.Next(0, posibs.Count)];
            remove = Shared.RecursiveHexList(infrImp, origPlanet.numGridsx, origPlanet.numGridsy, 1, true);
            for (int i = 0; i < remove.Count; i++)
            {
                posibs.Remove(remove[i]);
            }

            int infrMil = posibs[Shared.random.Next(0, posibs.Count)];
            remove = Shared.RecursiveHexList(infrMil, origPlanet.numGridsx, origPlanet.numGridsy, 1, true);
            for (int i = 0; i < remove.Count; i++)
            {
                posibs.Remove(remove[i]);
            }

            int infrCom = posibs[Shared.random.Next(0, posibs.Count)];
            remove = Shared.RecursiveHexList(infrCom, origPlanet.numGridsx, origPlanet.numGridsy, 1, true);
            for (int i = 0; i < remove.Count; i++)
            {
                posibs.Remove(remove[i]);
            }

            int infrNRG = posibs[Shared.random.Next(0, posibs.Count)];
            remove = Shared.RecursiveHexList(infrNRG, origPlanet.numGridsx, origPlanet.numGridsy, 1, true);
            for (int i = 0; i < remove.Count; i++)
            {
                posibs.Remove(remove[i]);
            }

            int infrFood = posibs[Shared.random.Next(0, posibs.Count)];

            origPlanet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Planetary Shield"), infrImp, revenants.number, origPlanet.numGridsx, origPlanet.numGridsy), infrImp, revenants.number, true);
            origPlanet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Ground Cannon"), infrMil, revenants.number, origPlanet.numGridsx, origPlanet.numGridsy), infrMil, revenants.number, true);
            origPlanet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Storage Bunker"), infrCom, revenants.number, origPlanet.numGridsx, origPlanet.numGridsy), infrCom, revenants.number, true);
            origPlanet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Nuclear Reactor"), infrNRG, revenants.number, origPlanet.numGridsx, origPlanet.numGridsy), infrNRG, revenants.number, true);
            origPlanet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Subterranean Farm"), infrFood, revenants.number, origPlanet.numGridsx, origPlanet.numGridsy), infrFood, revenants.number, true);

            // Only the five buildings placed above are joined to the new capital by underground
            // roads, matched by their grid squares.
            for (int i = 0; i < origPlanet.infrastructure.Count; i++)
            {
                if (origPlanet.infrastructure[i].sq == infrImp || origPlanet.infrastructure[i].sq == infrMil || origPlanet.infrastructure[i].sq == infrCom || origPlanet.infrastructure[i].sq == infrNRG || origPlanet.infrastructure[i].sq == infrFood)
                {
                    origPlanet.AutoRoad(origPlanet.colonies.Count - 1, i, Road.RoadType.UnderGround);
                }
            }

            // Ownership is forced on the planet and on every colony, including any that
            // ConquerPlanet left behind.
            origPlanet.originalOwner = revenants.number;
            origPlanet.owner = revenants.number;

            for (int i = 0; i < origPlanet.colonies.Count; i++)
            {
                origPlanet.colonies[i].owner = revenants.number;
            }
        }

        /// <summary>
        /// Marks the Revenants as destroyed. It separately records whether a stationary fleet of
        /// the firing race at that star carries a TemporalField module. The loop does not stop
        /// early, so the flag is set if any such ship is found.
        /// </summary>
        internal static void DestroyRevenants(int firingRace, int starNumber)
        {
            galaxy.revenantsDestroyed = true;
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (!Level.fleets[i].moving && Level.fleets[i].destinationStar == starNumber && Level.fleets[i].owner == firingRace)
                {
                    foreach (Ship ship in Level.fleets[i].ships)
                    {
                        for (int k = 0; k < ship.modules.Count; k++)
                        {
							if (ship.modules[k].passiveEffect.Contains(Module.PassiveEffect.TemporalField))
							{
								galaxy.revenantsDestroyedByTemporalShips = true;
							}
						}
                    }
                }
            }
        }

        /// <summary>
        /// Triggers a pending release when a planet is checked. A planet with no CrashedShip
        /// deposits always triggers it, and one with any number of crashed ships does so with a 10%
        /// chance per roll. The deposit count only matters as zero or non-zero.
        /// </summary>
        internal static void RollRevenantRevealChance(Planet planet)
        {
            if (singleplayerMission != null)
            {
                if (singleplayerMission.realMission && singleplayerMission.revenantReleaseDisabled)
                {
                    return;
                }
            }

            if (galaxy.revenantsReleased)
            {
                return;
            }

            int numArtifacts = 0;
            for (int i = 0; i < planet.deposits.Count; i++)
            {
                if (planet.deposits[i].type == Deposit.DepositType.CrashedShip)
                {
                    numArtifacts += 1;
                }
            }

            double roll = Shared.random.NextDouble();
            if (roll < 0.10f || numArtifacts == 0)
            {
                // RevenantActivateNextTurn ignores repeat calls, so several triggering planets in
                // one turn still arm a single release.
                RevenantActivateNextTurn();
            }
        }

        public static bool RacesAtWar(int race, int otherRace)
        {
            return RacesHaveTreaty(race, otherRace, Diplomacy.Treaty.TreatyType.War);
        }
        public static bool RacesHaveAlliance(int race, int otherRace)
        {
            return RacesHaveTreaty(race, otherRace, Diplomacy.Treaty.TreatyType.Alliance);
        }
        public static bool RacesHavePeace(int race, int otherRace)
        {
            return RacesHaveTreaty(race, otherRace, Diplomacy.Treaty.TreatyType.Peace);
        }
        /// <summary>
        /// Treaties may be stored on either race's list and with either race as initiator, so both
        /// lists are scanned and both roles matched. This makes the result the same when race and
        /// otherRace are swapped.
        /// </summary>
        public static bool RacesHaveTreaty(int race, int otherRace, Diplomacy.Treaty.TreatyType type)
        {
            for (int k = 0; k < races[race].treaties.Count; k++)
            {
                if (races[race].treaties[k].type == type && (races[race].treaties[k].raceOfReceiver == otherRace || races[race].treaties[k].raceOfInitiator == otherRace))
                {
                    return true;
                }
            }
            for (int k = 0; k < races[otherRace].treaties.Count; k++)
            {
                if (races[otherRace].treaties[k].type == type && (races[otherRace].treaties[k].raceOfReceiver == race || races[otherRace].treaties[k].raceOfInitiator == race))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a races-by-races matrix of the strongest Ambassador effect each race has at
        /// planets owned by each other race. Rows are indexed by fleet owner and columns by planet
        /// owner, and all entries start at 0.
        /// </summary>
        internal static void UpdateRaceAmbassadors()
        {
            List<List<int>> ambassadorScores = new List<List<int>>();
            for (int i = 0; i < races.Count; i++)
            {
                List<int> scores = new List<int>();
                for (int j = 0; j < races.Count; j++)
                {
                    scores.Add(0);
                }
                ambassadorScores.Add(scores);
            }

            for (int i = 0; i < fleets.Count; i++)
            {
                int race = fleets[i].owner;
                // Only fleets stopped at a star count. Every owned planet in that star system is
                // credited, including the fleet owner's own planets.
                if (!fleets[i].moving)
                {
                    for (int k = 0; k < galaxy.stars[fleets[i].startStar].planets.Count; k++)
                    {
                        int otherRace = galaxy.stars[fleets[i].startStar].planets[k].owner;
                        if (otherRace >= 0)
                        {
                            for (int j = 0; j < fleets[i].ships.Count; j++)
                            {
                                for (int l = 0; l < fleets[i].ships[j].modules.Count; l++)
                                {
                                    for (int m = 0; m < fleets[i].ships[j].modules[l].passiveEffect.Count; m++)
                                    {
                                        if (fleets[i].ships[j].modules[l].passiveEffect[m] == Module.PassiveEffect.Ambassador)
                                        {
                                            // Strengths are truncated to int before comparing, so
                                            // 2.7 counts as 2. With modules of 2.7 and 3.0, the
                                            // entry ends at 3.
                                            float effectScore = (int)fleets[i].ships[j].modules[l].effectStrengthPassive[m];
                                            if (effectScore > ambassadorScores[race][otherRace])
                                            {
                                                ambassadorScores[race][otherRace] = (int)effectScore;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The whole matrix is replaced, so races without a qualifying fleet drop back to 0.
            galaxy.ambassadorScores = ambassadorScores;
        }

        /// <summary>
        /// Reads the cached matrix with the initiator as the row (fleet owner) and the receiver as
        /// the column (planet owner). It rebuilds the matrix only when it is null or empty, so an
        /// existing matrix is not refreshed here.
        /// </summary>
        public static int RaceAmbassadorMax(int raceOfReceiver, int raceOfInitiator)
        {
            if (galaxy.ambassadorScores == null || galaxy.ambassadorScores.Count == 0)
            {
                UpdateRaceAmbassadors();
            }

            return galaxy.ambassadorScores[raceOfInitiator][raceOfReceiver];
        }

        /// <summary>
        /// Counts planets owned by race2 with at least one colony where race1 has installed spies,
        /// not the number of spies. With returnOnceFoundAny it stops at the first match and returns
        /// 1, so the result is then only 0 or 1.
        /// </summary>
        internal static int RaceSpyingOn(int race1, int race2, bool returnOnceFoundAny, bool countHidingSpies)
        {
            int found = 0;
            for (int i = 0; i < galaxy.stars.Count; i++)
            {
                for (int j = 0; j < galaxy.stars[i].planets.Count; j++)
                {
                    Planet planet = galaxy.stars[i].planets[j];
                    if (planet.exists && planet.colonies.Count > 0 && planet.owner == race2)
                    {
                        if (planet.spiesInstalled[race1].Count > 0)
                        {
                            // When countHidingSpies is false, planets whose active mission for
                            // race1 is missions[0] are skipped.
                            if (countHidingSpies || planet.spyMissionActive[race1] != Spying.SpyMission.missions[0])
                            {
                                if (returnOnceFoundAny)
                                {
                                    return 1;
                                }
                                else
                                {
                                    found++;
                                }
                            }
                        }
                    }
                }
            }
            return found;
        }
    }
}
