/*
 * Runs the computer-controlled empires on the galaxy map. Each turn it picks research, queues and
 * rushes ship production, sends colony, survey, scout and spy ships, chooses spy missions, and
 * moves warships toward threatened stars and temporal rifts. Per-race data lives in static lists
 * indexed by race number and shared by every GalaxyAI instance. Initialise sizes those lists.
 * EvaluateAllRaces refreshes ship counts and goals, then rebuilds the planet, star and spy-target
 * lists. Each instance's TakeTurn reads those lists for its own race. The dispatch and deploy
 * steps call EvaluateShipsOwnedByRace again after moving ships, so later steps in the same turn
 * see current counts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
namespace Predestination
{
    /// <summary>
    /// Serialization writes only the instance fields (difficulty, personality, goal, racenum, the
    /// dispersal flag). The static lists are never written, so they have to be rebuilt through
    /// Initialise and EvaluateAllRaces.
    /// </summary>
    [Serializable()]
    public class GalaxyAI
    {
		/// <summary>
		/// The goal is set by EvaluateGoal. TakeTurn uses it to decide whether colonisation is
		/// wanted, ScorePlanet uses it to double scores for new or already-held systems, and
		/// ShouldWeSendSpyToPlanet uses Conquer to force spying.
		/// </summary>
		public enum AIGoal
        {
            Expand,
            Consolidate,
            Conquer,
			Diplomacy,
			Defend,
            None,
            Research
        }
        public PlanetAI.PlanetAIDifficulty difficulty;
        public PlanetAI.PlanetAIPersonality personality;
        /// <summary>
        /// Starts as Expand and is overwritten by EvaluateGoal on every EvaluateAllRaces pass while
        /// this instance is still attached to its race.
        /// </summary>
        public AIGoal goal = AIGoal.Expand;

        /// <summary>
        /// Index into Level.races and into every static per-race list below, so it must stay below
        /// the count those lists were built with.
        /// </summary>
        private int racenum;
        /// <summary>
        /// Gates the redistribution of warships between owned stars in DeployCombatShips. It is set
        /// every tenth turn for this race and after each reaction to an incoming fleet, and cleared
        /// when a redistribution pass starts.
        /// </summary>
        private bool disruptedFleetDispersal=false;

        /// <summary>
        /// Written at the end of EvaluateAllRaces with the turn on which the per-race lists were
        /// last rebuilt.
        /// </summary>
        public static int lastEvaluatedTurn = 0;

        /// <summary>
        /// Set in Initialise to the same list object as Level.races, so changes to that list's
        /// contents are visible here without reassignment.
        /// </summary>
        public static List<Race> races;
        /// <summary>
        /// Filled in EvaluateAllRaces with each race's totalRPInTechs result.
        /// </summary>
        public static List<int> totalRP;
        /// <summary>
        /// Sum of MilitaryScore over every ship in fleets the race owns, written by
        /// EvaluateShipsOwnedByRace.
        /// </summary>
        public static List<int> militaryFleetStrengthScore;

        /// <summary>
        /// Parallel to scoutsFleet: scouts[r][k] is a scout ship and scoutsFleet[r][k] is the fleet
        /// holding it at the last evaluation. DispatchScoutShip relies on this pairing to split the
        /// right ship out.
        /// </summary>
        public static List<List<Ship>> scouts;
        public static List<List<Fleet>> scoutsFleet;
        /// <summary>
        /// Star indices within the race's sensor range that the race has not yet visited. These are
        /// the candidate scout destinations.
        /// </summary>
        public static List<List<int>> unexploredStars;
        /// <summary>
        /// Ship counts per race, refreshed by EvaluateShipsOwnedByRace from the fleets actually in
        /// space, not from build queues.
        /// </summary>
        public static List<int> numberOfColonyShips;
        public static List<int> numberOfSurveyShips;
        public static List<int> numberOfScoutShips;
        public static List<int> numberOfBomberShips;
        public static List<int> numberOfSpyShips;
        public static List<int> numberOfTroopShips;
        public static List<int> friendliness;

        /// <summary>
        /// Planets owned by each race, in galaxy star-then-planet order. planetDefenseScore[r][k]
        /// belongs to planetsControlled[r][k], so the two lists must be rebuilt together.
        /// </summary>
        public static List<List<Planet>> planetsControlled;
        /// <summary>
        /// Unowned, habitable, uncolonised planets in visited systems that the race has explored to
        /// at least half and that no colony ship is heading for. These are the first choice for
        /// DispatchColonyShip.
        /// </summary>
        public static List<List<Planet>> exploredGoodPlanets;
        /// <summary>
        /// Like exploredGoodPlanets, but explored below half, with no survey ship in orbit and
        /// nothing already on the way. These are the targets for survey ships and the fallback
        /// colony targets.
        /// </summary>
        public static List<List<Planet>> unexploredGoodPlanets;
        public static List<List<Planet>> planetsVisited;
        /// <summary>
        /// Foreign-owned planets in visited systems that the race may still place spies on and
        /// wants to watch, per ShouldWeSendSpyToPlanet.
        /// </summary>
        public static List<List<Planet>> planetsShouldSendSpyTo;
        public static List<List<Ship>> shipsOwned;
        /// <summary>
        /// Star indices where the race owns at least one existing planet. EvaluateGoal compares its
        /// size against 3.
        /// </summary>
        public static List<List<int>> starsOwned;
        /// <summary>
        /// Per-planet defense totals built from weapon, shield and fleet-combat ship buildings,
        /// aligned with planetsControlled.
        /// </summary>
        public static List<List<int>> planetDefenseScore;
        /// <summary>
        /// Average planet defense for the race; militaryTotalScore adds it to the fleet score.
        /// </summary>
        public static List<int> militaryAveragePlanetScore;
        public static List<int> militaryTotalScore;
        /// <summary>
        /// For race i, one entry per race j: i's total strength divided by a divisor chosen from
        /// personality, difficulty and the treaties between i and j.
        /// </summary>
        public static List<List<int>> militaryWarThresholds;

        /// <summary>
        /// Per-race turn counter. Every call to TakeTurn on any instance lowers all entries by one,
        /// never below zero. A race's own entry is reset to 12 or 6 when the player out-researches
        /// it.
        /// </summary>
        public static List<int> AICheatCooldown;

        

        /// <summary>
        /// Parameterless constructor; leaves racenum at 0 and goal at Expand.
        /// </summary>
        private GalaxyAI()
        {

        }

        public GalaxyAI(PlanetAI.PlanetAIDifficulty AIDifficulty, int raceNumber)
        {
            racenum = raceNumber;
            if (Level.races[raceNumber].leader == null)
                Level.races[raceNumber].leader = new Race.Leader(Level.races[raceNumber]);
            goal = AIGoal.Expand;
            difficulty = AIDifficulty;
            personality = Level.races[raceNumber].leader.personality;
        }

        /// <summary>
        /// Creates every static per-race list and gives each one a zeroed or empty slot per race.
        /// This must run before EvaluateAllRaces or TakeTurn, because both write and read these
        /// lists by race index rather than by Add.
        /// </summary>
        public static void Initialise()
        {
            shipsOwned = new List<List<Ship>>();
            militaryFleetStrengthScore = new List<int>();
            militaryAveragePlanetScore = new List<int>();
            militaryTotalScore = new List<int>();
            militaryWarThresholds = new List<List<int>>();
            AICheatCooldown = new List<int>();
            totalRP = new List<int>();
            scouts = new List<List<Ship>>();
            scoutsFleet = new List<List<Fleet>>();
            unexploredStars = new List<List<int>>();
            numberOfColonyShips = new List<int>();
            numberOfSurveyShips = new List<int>();
            numberOfScoutShips = new List<int>();
            numberOfBomberShips = new List<int>();
            numberOfTroopShips = new List<int>();
            numberOfSpyShips = new List<int>();
            friendliness = new List<int>();
            planetsControlled = new List<List<Planet>>();
            exploredGoodPlanets = new List<List<Planet>>();
            unexploredGoodPlanets = new List<List<Planet>>();
            planetsVisited = new List<List<Planet>>();
            shipsOwned = new List<List<Ship>>();
            starsOwned = new List<List<int>>();
            planetDefenseScore = new List<List<int>>();
            planetsShouldSendSpyTo = new List<List<Planet>>();

            races = Level.races;
            // The bound stops at Count - 1, so the last entry in Level.races gets no slot. Any
            // race index equal to that last position would be out of range in these lists.
            for (int i = 0; i < races.Count - 1; i++)
            {
                AICheatCooldown.Add(0);
                shipsOwned.Add(new List<Ship>());
                militaryFleetStrengthScore.Add(0);
                totalRP.Add(0);
                scouts.Add(new List<Ship>());
                scoutsFleet.Add(new List<Fleet>());
                unexploredStars.Add(new List<int>());
                numberOfColonyShips.Add(0);
                numberOfSurveyShips.Add(0);
                numberOfScoutShips.Add(0);
                numberOfBomberShips.Add(0);
                numberOfSpyShips.Add(0);
                numberOfTroopShips.Add(0);
                militaryWarThresholds.Add(new List<int>());
                militaryTotalScore.Add(0);
                militaryAveragePlanetScore.Add(0);
                friendliness.Add(0);
                planetsControlled.Add(new List<Planet>());
                exploredGoodPlanets.Add(new List<Planet>());
                unexploredGoodPlanets.Add(new List<Planet>());
                planetsVisited.Add(new List<Planet>());
                shipsOwned.Add(new List<Ship>());
                starsOwned.Add(new List<int>());
                planetDefenseScore.Add(new List<int>());
                planetsShouldSendSpyTo.Add(new List<Planet>());
            }
        }

        /// <summary>
        /// Per-turn driver for one AI race. After the early-exit checks it compares the race with
        /// the player's race, chooses what to build, rushes production, dispatches support ships,
        /// runs spy, rift and combat logic, and finally refreshes this race's ship statistics.
        /// </summary>
        public void TakeTurn()
        {
            // No AI activity happens on turn 0.
            if (Level.turn < 1)
                return;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Runs before the galaxy, status, tutorial and warp-barrier checks below, so cooldowns
            // keep counting down even on turns when one of those checks ends the AI's turn early.
            // The null test covers calls made before Initialise.
            for (int i = 0; AICheatCooldown != null && i < AICheatCooldown.Count; i++)
            {
                AICheatCooldown[i]--;
                if (AICheatCooldown[i] <= 0)
                    AICheatCooldown[i] = 0;
            }

            if (!Level.galaxy.generated)
                return;

            // A revenant, eliminated or surrendered race drops its GalaxyAI reference and stops
            // here. From then on, SelectResearchTech counts any such race that is not a revenant
            // among the races that set the research threshold.
            if (Level.races[racenum].revenant)
            {
                Level.races[racenum].galaxyAI = null;
                return;
            }

            if (Level.races[racenum].eliminated)
            {
                Level.races[racenum].galaxyAI = null;
                return;
            }

            if (Level.races[racenum].surrendered)
            {
                Level.races[racenum].galaxyAI = null;
                return;
            }

            // Any open tutorial popup suspends all AI activity for this call.
            if (TutorialPopup.tutorials.Count > 0)
                return;

            // The AI stays idle until the player's race has broken the warp barrier;
            // EvaluateAllRaces uses the same gate.
            if (!Level.races[Level.myRace].brokeWarpBarrier)
                return;

            int turnmod = Level.turn % Level.races.Count;

            // Diplomacy runs every turn before any ship decisions.
            Diplomacy.ExecuteSpontaneousAI(Level.races[racenum]);

            // Spying AI runs for every race except the last entry, on every instance's TakeTurn.
            // With several AI instances, each race's ExecuteSpyingAI is therefore called once per
            // instance.
            for (int i = 0; i < Level.races.Count - 1; i++)
            {
                Level.races[i].ExecuteSpyingAI();
            }

            // A non-member joins the council with probability 5% times the share of races not yet
            // on it. Example: 3 members among 9 counted races gives 0.05 × (1 − 0.333) ≈ 3.3% per
            // turn.
            if (Level.council.members.Count > 0)
            {
                if (!Level.council.members.Contains(racenum))
                {
                    float proportionOnCouncil = Level.council.members.Count / (float)(Level.races.Count - 1);
                    double val = Shared.random.NextDouble();
                    if (val < 0.05f * (1 - proportionOnCouncil))
                    {
                        Level.council.JoinCouncil(racenum);
                    }
                }
            }

            if (shipsOwned == null)
            {
                Initialise();
            }
            // The 0 index <= 1, the 1 index >= 1, .5 indicates ahead by 50%, 2 indicates twice as much, 
            // .1 indicates ten percent as much
            // for example 1,.3, indicates very ahead 1, but very behind in 2.
            // ex .8, 2, indicates slightly behind in 1, but atleast twice as much in 2.
            bool behindPlayerInFleet = Level.BehindInFleet(racenum, Level.myRace);
            bool behindPlayerInPop = Level.BehindInPopulation(racenum, Level.myRace);
            bool behindPlayerInPlanets = Level.BehindInPlanets(racenum, Level.myRace);
            bool behindPlayerInRP = Level.BehindInResearchPoints(racenum, Level.myRace);

            // The same four comparisons with the two race arguments swapped.
            bool playerAheadInFleet = Level.BehindInFleet(Level.myRace, racenum);
            bool playerAheadInPop = Level.BehindInPopulation(Level.myRace, racenum);
            bool playerAheadInPlanets = Level.BehindInPlanets(Level.myRace, racenum);
            bool playerAheadInRP = Level.BehindInResearchPoints(Level.myRace, racenum);

            // The same comparisons with an extra argument of 2. The RP result shortens the
            // cooldown set below.
            bool AIbehindPlayerInFleet = Level.BehindInFleet(racenum, Level.myRace, 2);
            bool AIbehindPlayerInPop = Level.BehindInPopulation(racenum, Level.myRace, 2);
            bool AIbehindPlayerInPlanets = Level.BehindInPlanets(racenum, Level.myRace, 2);
            bool AIbehindPlayerInRP = Level.BehindInResearchPoints(racenum, Level.myRace, 2);

		    //hack added to eliminate issues with the AI not spending RP!
		    SelectResearchTech();

            // When the swapped RP comparison holds, this race has no cooldown running and a
            // project is under way, the cooldown is set to 12 turns, or to 6 when the stricter RP
            // comparison also holds.
            if (playerAheadInRP && !(AICheatCooldown[racenum] > 0))
                if (Level.races[racenum].currentResearchProject != null)
                {
                    // Points still missing on the current project. Example: cost 500 with 320
                    // accumulated gives 180, and grant equals that value.
                    int diff = Level.races[racenum].currentResearchProject.researchPointCost - Level.races[racenum].currentResearchProject.researchPoints;
                    int grant = (int)((double)diff * 1);

                    AICheatCooldown[racenum] = 12;
                    if (AIbehindPlayerInRP)
                    {
                        AICheatCooldown[racenum] = 6;
                    }
                }
            // Races numbered 0 to 9 each match one turn in ten, which re-enables fleet
            // redistribution for that race; higher race numbers never match this test.
            if (Level.turn % 10 == racenum)
                disruptedFleetDispersal = true;

            Ship scoutShip = null;
            Ship surveyShip = null;
            Ship colonyShip = null;
            Ship spyShip = null;
            Ship bombShip = null;

            // Fills each role from the race's current designs. A role stays null when no design
            // fits, and the build checks below test for null before using it.
            LocateShipDesigns(ref scoutShip, ref surveyShip, ref colonyShip, ref spyShip, ref bombShip);

            bool colonise = false;

            // Colonisation is wanted for Expand and Consolidate goals, and for Defend or Diplomacy
            // only when IsOurEmpireSmallerThanAverage holds. Conquer never colonises through this
            // path.
            if (goal == AIGoal.Expand)
                colonise = true;
            else if (goal == AIGoal.Consolidate)
                colonise = true;
            else if (goal == AIGoal.Defend && IsOurEmpireSmallerThanAverage(racenum))
                colonise = true;
            else if (goal == AIGoal.Diplomacy && IsOurEmpireSmallerThanAverage(racenum))
                colonise = true;

            bool buildColony = false;
            bool buildSurvey = false;
            bool buildScout = false;
            bool buildWarShip = false;
            bool buildSpy = false;
            bool atWar = AtWarWithSomeone();

            // A colony ship is requested only when none is in space; BuildShips then also checks
            // the queues.
            if (colonyShip != null)
                if (colonise && numberOfColonyShips[racenum] == 0)
                    buildColony = true;

            // Survey ships are requested until there is one per unexplored good planet.
            if (surveyShip != null)
                if (colonise && numberOfSurveyShips[racenum] < unexploredGoodPlanets[racenum].Count)
                    buildSurvey = true;

            // One scout is enough while unexplored stars remain in sensor range.
            if (scoutShip != null)
                if (numberOfScoutShips[racenum] == 0 && unexploredStars[racenum].Count > 0)
                    buildScout = true;

            // Any spare command point allows a warship to be considered.
            if (races[racenum].commandPoints - races[racenum].commandPointsUsed > 0)
                buildWarShip = true;

            if ((spyShip != null))
                if (numberOfSpyShips[racenum] < planetsShouldSendSpyTo[racenum].Count)
                    buildSpy = true;

            // Race flags veto the matching requests after the normal rules have run.
            if (races[racenum].AIDoesNotColonise)
                buildColony = false;
            if (races[racenum].AIDoesNotScout)
                buildScout = false;
            if (races[racenum].AIDoesNotScan)
                buildSurvey = false;
            if (races[racenum].AIDoesNotSpy)
                buildSpy = false;

            // BuildShips runs before RushProduction, so RushProduction sees any ship BuildShips
            // has just queued and can finish it on the same turn.
            BuildShips(scoutShip, surveyShip, colonyShip, spyShip, bombShip, buildColony, buildSurvey, buildScout, buildWarShip, buildSpy, atWar);
            RushProduction(behindPlayerInPlanets, behindPlayerInPop, behindPlayerInRP, behindPlayerInFleet, atWar);

            // Each dispatch step needs both a target list entry and a ship of the right role
            // counted by the last EvaluateShipsOwnedByRace, and each step refreshes those counts
            // after it moves a ship.
            if (numberOfColonyShips[racenum] > 0 && !races[racenum].AIDoesNotColonise)
                DispatchColonyShip();

            if (unexploredStars[racenum].Count > 0 && scouts[racenum].Count > 0 && !races[racenum].AIDoesNotScout)
                DispatchScoutShip();

            if (unexploredGoodPlanets[racenum].Count > 0 && numberOfSurveyShips[racenum] > 0 && !races[racenum].AIDoesNotScan)
                DispatchSurveyShip();

            if (planetsShouldSendSpyTo[racenum].Count > 0 && numberOfSpyShips[racenum] > 0 && !races[racenum].AIDoesNotSpy)
                DispatchSpyPod();

            // Spy missions are chosen every turn for planets where this race already has spies
            // installed.
            SelectSpyMission();

            ExploreTemporalRifts();
            DeployCombatShips();
            // Merges fleets after rift and combat dispatches, then recounts this race's ships for
            // the next turn's decisions.
            Level.MergeFleets();
            EvaluateShipsOwnedByRace(racenum);

            sw.Stop();
        }

        /// <summary>
        /// A design can satisfy more than one role. Within each role, the last matching design in
        /// shipDesigns wins because later matches overwrite earlier ones.
        /// </summary>
        private void LocateShipDesigns(ref Ship scoutShip, ref Ship surveyShip, ref Ship colonyShip, ref Ship spyShip, ref Ship bombShip)
        {
            for (int j = 0; j < races[racenum].shipDesigns.Count; j++)
            {
                if (races[racenum].shipDesigns[j].IsScout())
                    scoutShip = races[racenum].shipDesigns[j];
                if (races[racenum].shipDesigns[j].IsSurveyShip())
                    surveyShip = races[racenum].shipDesigns[j];
                if (races[racenum].shipDesigns[j].IsColonyShip())
                    colonyShip = races[racenum].shipDesigns[j];
                if (races[racenum].shipDesigns[j].IsSpyShip())
                    spyShip = races[racenum].shipDesigns[j];
                if (races[racenum].shipDesigns[j].IsBomber())
                    bombShip = races[racenum].shipDesigns[j];
            }
        }

        /// <summary>
        /// Tests every race index, including this race's own; the result is true if any pair is at
        /// war.
        /// </summary>
        private bool AtWarWithSomeone()
        {
            bool atWar = false;
            for (int j = 0; j < Level.races.Count; j++)
            {
                if (Level.RacesAtWar(racenum, j))
                    atWar = true;
            }
            return atWar;
        }

        /// <summary>
        /// For each closed rift that still has turns left before opening and that this race can
        /// reach, and that none of its fleets is already heading to, it gathers armed
        /// frigate-or-larger ships from idle fleets that can arrive before the rift opens. It then
        /// splits two to four of them off at random toward the rift. Any exception ends the pass
        /// silently, including the final DispatchFleets call.
        /// </summary>
        private void ExploreTemporalRifts()
        {
            try
            {
                for (int i = 0; i < Level.galaxy.rifts.Count; i++)
                {
                    TemporalRift tr = Level.galaxy.rifts[i];

                    if (tr == null)
                        continue;
                    // Skips rifts already open or with no turns left on their countdown.
                    if (tr.numberofTurnsUntilOpen <= 0)
                        continue;
                    if (tr.open)
                        continue;

                    if (GalaxyScreen.instance.CanSendShipTo3DCoordinates(tr.star.StarPosition, racenum, false))
                    {
                        // Any fleet of ours already bound for the rift's star means the rift is
                        // covered, so no more ships are sent there.
                        bool alreadydispatched = false;
                        for (int j = 0; j < Level.fleets.Count; j++)
                        {
                            if (Level.fleets[j].destinationStar == tr.star.starNumber)
                            {
                                if (Level.fleets[j].owner == racenum)
                                {
                                    alreadydispatched = true;
                                }
                            }
                        }
                        if (alreadydispatched)
                            continue;

                        List<Ship> warship = new List<Ship>();
                        List<Fleet> warshipfleet = new List<Fleet>();

                        for (int j = 0; j < Level.fleets.Count; j++)
                        {
                            if (Level.fleets[j].moving)
                                continue;
                            if (Level.fleets[j].owner != racenum)
                                continue;

                            // Idle fleets are measured from their start star's position.
                            float dist = Vector3.Distance(Level.galaxy.stars[Level.fleets[j].startStar].StarPosition, tr.star.StarPosition);
                            // Example: distance 250 at speed 60 gives ceil(4.17) = 5 turns. A rift
                            // opening in 5 turns is skipped, because the ship must arrive strictly
                            // earlier.
                            int turns = (int)Math.Ceiling((double)(dist / Level.fleets[j].speed));

                            if (turns >= tr.numberofTurnsUntilOpen)
                                continue;


                            for (int k = 0; k < Level.fleets[j].ships.Count; k++)
                            {
                                Ship ship = Level.fleets[j].ships[k];

                                // Only frigate, cruiser, battleship and titan classes with a
                                // positive MilitaryScore qualify.
                                if (ship.shipClass != Ship.ShipClass.Frigate && ship.shipClass != Ship.ShipClass.Cruiser && ship.shipClass != Ship.ShipClass.Battleship && ship.shipClass != Ship.ShipClass.Titan)
                                    continue;

                                if (ship.MilitaryScore() <= 0)
                                    continue;

                                warship.Add(ship);
                                warshipfleet.Add(Level.fleets[j]);
                            }

                        }

                        // The upper bound of Random.Next is exclusive, so 2, 3 or 4 ships are
                        // sent, or fewer if fewer candidates exist.
                        int dispatchedfleets = Shared.random.Next(2, 5);

                        for (int j = 0; j < dispatchedfleets; j++)
                        {
                            if (warship.Count > 0)
                            {
                                int pickedship = Shared.random.Next(0, warship.Count);

                                Fleet castingFromFleet = warshipfleet[pickedship];

                                Ship pickedShipToCast = warship[pickedship];
                                // Splits the chosen ship into its own fleet, which is then added
                                // to Level.fleets and routed to the rift star.
                                Fleet newFleet = castingFromFleet.Split(pickedShipToCast);

                                newFleet.SetDestination(tr.star.starNumber);
                                Level.fleets.Add(newFleet);

                                // Removing the same index from both lists keeps each ship paired
                                // with the fleet it came from.
                                warship.RemoveAt(pickedship);
                                warshipfleet.RemoveAt(pickedship);
                            }
                        }
                    }
                }
                // One dispatch call covers every rift fleet created in the loop.
                Level.DispatchFleets();
            }
            catch (Exception)
            {
            }
        }

        #region Fleet Management
        /// <summary>
        /// Works in two modes. If foreign fleets are moving toward stars this race owns, it
        /// reinforces the star targeted by the strongest one from idle fleets that can arrive in
        /// time. Otherwise, when no foreign fleet sits at an owned star and the dispersal flag is
        /// set, it weighs nearby foreign strength against each owned star's defense and moves
        /// surplus ships to the star with the largest shortfall.
        /// </summary>
        private void DeployCombatShips()
        {
            List<int> friendlyFleetsStars = new List<int>();
            List<int> enemyFleetsStars = new List<int>();
            List<int> ourFleetStrength = new List<int>();
            List<int> theirFleetIndex = new List<int>();

            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].owner == racenum)
                    continue;
                // Foreign fleets at locations this race cannot send ships to are ignored entirely.
                if (!GalaxyScreen.instance.CanSendShipTo3DCoordinates(Level.fleets[i].currentLoc, racenum))
                    continue;

                // enemy fleet, heading somewhere
                if (Level.fleets[i].moving && Level.galaxy.stars[Level.fleets[i].destinationStar].Owner(racenum))
                {
                    enemyFleetsStars.Add(Level.fleets[i].destinationStar);

                    // Incoming fleet strength is the plain sum of its ships' MilitaryScore;
                    // ourFleetStrength holds these foreign scores, aligned with enemyFleetsStars
                    // and theirFleetIndex.
                    int score = 0;

                    for (int j = 0; j < Level.fleets[i].ships.Count; j++)
                    {
                        score += Level.fleets[i].ships[j].MilitaryScore();
                    }

                    ourFleetStrength.Add(score);
                    theirFleetIndex.Add(i);
                }
                else if (!Level.fleets[i].moving && Level.galaxy.stars[Level.fleets[i].destinationStar].Owner(racenum))
                {
                    // A stationary foreign fleet at an owned star blocks the redistribution branch
                    // below.
                    friendlyFleetsStars.Add(Level.fleets[i].destinationStar);
                }

            }

            // incoming fleet!
            if (enemyFleetsStars.Count > 0)
            {
                // Picks the strongest incoming fleet; on equal scores the first one found is kept.
                int target = -1;
                int maxscore = -1;

                for (int j = 0; j < enemyFleetsStars.Count; j++)
                {
                    if (ourFleetStrength[j] > maxscore)
                    {
                        target = j;
                        maxscore = ourFleetStrength[j];
                    }
                }
                // Averages the defense of our existing planets at the threatened star. Each planet
                // is matched by reference to its slot in planetsControlled, which gives the index
                // into planetDefenseScore. Example: planets scored 40 and 80 give 60.
                int numplanets = 0;
                float totaldefense = 0;
                for (int j = 0; j < Level.galaxy.stars[enemyFleetsStars[target]].planets.Count; j++)
                {
                    if (!Level.galaxy.stars[enemyFleetsStars[target]].planets[j].exists)
                        continue;
                    if (Level.galaxy.stars[enemyFleetsStars[target]].planets[j].owner != racenum)
                        continue;

                    numplanets++;

                    if (planetDefenseScore != null && planetDefenseScore.Count > 0)
                    {
                        for (int k = 0; k < planetsControlled[racenum].Count; k++)
                        {
                            if (planetsControlled[racenum][k] == Level.galaxy.stars[enemyFleetsStars[target]].planets[j])
                                totaldefense += planetDefenseScore[racenum][k];
                        }
                    }
                }
                if (numplanets > 0)
                    totaldefense /= numplanets;

                // Reinforcements are sent only when the incoming score exceeds 90% of that
                // average. Example: average 60 gives 54, and an incoming 70 triggers a response.
                if (ourFleetStrength[target] > (int)((float)totaldefense * 0.90f))
                {
                    int needed = (int)((float)totaldefense * 0.90f) - (ourFleetStrength[target]);

                    // Turns until the enemy arrives; a defending fleet must arrive in at most this
                    // many turns to be used.
                    int turns = (int)Math.Ceiling((double)(Level.fleets[theirFleetIndex[target]].distanceLeftToGo / Level.fleets[theirFleetIndex[target]].speed));

                    List<Ship> homefleetReqsShips = new List<Ship>();
                    List<Fleet> homefleetReqsFleet = new List<Fleet>();

                    for (int j = 0; j < Level.fleets.Count; j++)
                    {
                        if (Level.fleets[j].owner != racenum)
                            continue;

                        if (Level.fleets[j].moving)
                            continue;

                        Level.fleets[j].RecalculateSpeed();
                        Level.fleets[j].SetTestDestination(enemyFleetsStars[target]);

                        float speedtogo = Level.fleets[j].testSpeed;
                        int testTurns = (int)Math.Ceiling((double)((float)Vector3.Distance(Level.fleets[j].currentLoc, Level.galaxy.stars[enemyFleetsStars[target]].StarPosition) / speedtogo));

                        if (testTurns > turns)
                            continue;

                        for (int k = 0; k < Level.fleets[j].ships.Count; k++)
                        {
                            // Ships that arrived this turn or later stay where they are.
                            if (Level.fleets[j].ships[k].arrivedTurn >= Level.turn)
                                continue;

                            homefleetReqsShips.Add(Level.fleets[j].ships[k]);
                            homefleetReqsFleet.Add(Level.fleets[j]);
                        }
                        Level.fleets[j].SetTestDestination(-1);
                    }
                    List<Ship> actualShips = new List<Ship>();
                    List<Fleet> actualFleets = new List<Fleet>();

                    // Adds candidate ships in list order, counting each one's score toward the
                    // defense, until 90% of that defense reaches the incoming score. Example:
                    // defense 60 against 70, plus a 20-point ship, gives 80; 0.9 × 80 = 72, which
                    // is no longer below 70, so one ship goes.
                    while (homefleetReqsShips.Count > 0 && ourFleetStrength[target] > (int)((float)totaldefense * 0.90f))
                    {
                        totaldefense += homefleetReqsShips[0].MilitaryScore();
                        actualShips.Add(homefleetReqsShips[0]);
                        actualFleets.Add(homefleetReqsFleet[0]);

                        homefleetReqsShips.RemoveAt(0);
                        homefleetReqsFleet.RemoveAt(0);
                    }
                    for (int j = 0; j < actualShips.Count; j++)
                    {
                        List<Ship> fleetshift = new List<Ship>();
                        fleetshift.Add(actualShips[j]);

                        // Each chosen ship leaves its fleet alone, heads for the threatened star
                        // and moves once immediately. MergeFleets then regroups ships that share a
                        // location and route.
                        Fleet newFleet = actualFleets[j].Split(fleetshift);
                        newFleet.SetDestination(enemyFleetsStars[target]);
                        newFleet.AdvanceOneTurn();
                        Level.fleets.Add(newFleet);
                    }
                    Level.MergeFleets();
                    EvaluateShipsOwnedByRace(racenum);
                }
                // Set even when no reinforcement was needed, so redistribution can run on a later
                // turn once the threat is gone.
                disruptedFleetDispersal = true;
            }
            else if (friendlyFleetsStars.Count == 0 && disruptedFleetDispersal)
            {
                // get all the fleets
                disruptedFleetDispersal = false;

                bool friendlyWeaponry = false;
                List<int> mydefenses = new List<int>();
                List<int> theirOffenses = new List<int>();
                List<int> targetSystems = new List<int>();
                List<List<Ship>> shipsWithinStar = new List<List<Ship>>();
                List<List<Fleet>> fleetsWithinStar = new List<List<Fleet>>();

                // theirOffenses gets one entry per owned star in galaxy order. targetSystems,
                // mydefenses and the per-star ship lists are built over the same stars in the same
                // order, so all of them share indices.
                for (int j = 0; j < Level.galaxy.stars.Count; j++)
                {
                    if (!Level.galaxy.stars[j].Owner(racenum))
                        continue;

                    int strengthToAdd = 0;
                    for (int k = 0; k < Level.fleets.Count; k++)
                    {
                        if (Level.fleets[k].owner == racenum)
                            continue;
                        // Only foreign fleets that can reach this star contribute to the threat.
                        if (!GalaxyScreen.instance.CanSendShipToStar(j, Level.fleets[k]))
                            continue;

                        float distance = Vector3.Distance(Level.galaxy.stars[j].StarPosition, Level.fleets[k].currentLoc);

                        for (int i = 0; i < Level.fleets[k].ships.Count; i++)
                        {
                            int militaryscore = Level.fleets[k].ships[i].MilitaryScore();

                            // Threat falls off with distance: full score within 50, half within
                            // 100, a quarter within 150, a tenth beyond, using integer division.
                            // Example: a 30-point ship at distance 120 adds 7.
                            if (distance <= 50)
                                strengthToAdd += militaryscore;
                            else if (distance <= 100)
                                strengthToAdd += militaryscore / 2;
                            else if (distance <= 150)
                                strengthToAdd += militaryscore / 4;
                            else
                                strengthToAdd += militaryscore / 10;
                        }

                    }
                    theirOffenses.Add(strengthToAdd);
                    if (strengthToAdd > 0)
                        friendlyWeaponry = true;
                }
                // this eliminates situations where we have no details on enemy fleets (so no AI should spam movements)
                if (friendlyWeaponry)
                {
                    // Each owned star's defense is its average planet defense plus the full score
                    // of our ships stationed there or inbound.
                    for (int j = 0; j < Level.galaxy.stars.Count; j++)
                    {
                        if (!Level.galaxy.stars[j].Owner(racenum))
                            continue;

                        targetSystems.Add(j);

                        int numplanets = 0;
                        float totaldefense = 0;
                        for (int k = 0; k < Level.galaxy.stars[j].planets.Count; k++)
                        {
                            if (!Level.galaxy.stars[j].planets[k].exists)
                                continue;
                            if (Level.galaxy.stars[j].planets[k].owner != racenum)
                                continue;

                            numplanets++;
                            if (planetDefenseScore != null && planetDefenseScore.Count > 0)
                            {
                                for (int l = 0; l < planetsControlled[racenum].Count; l++)
                                {
                                    if (planetsControlled[racenum][l] == Level.galaxy.stars[j].planets[k])
                                        totaldefense += planetDefenseScore[racenum][l];
                                }
                            }
                        }
                        if (numplanets > 0)
                            totaldefense /= numplanets;

                        List<Ship> fleetShips = new List<Ship>();
                        List<Fleet> fleetFleet = new List<Fleet>();
                        for (int k = 0; k < Level.fleets.Count; k++)
                        {
                            // Stationary fleets count at their start star, and moving fleets count
                            // at their destination star.
                            if (!Level.fleets[k].moving && Level.fleets[k].startStar == j || Level.fleets[k].moving && Level.fleets[k].destinationStar == j)
                            {
                                if (Level.fleets[k].owner == racenum)
                                {
                                    for (int i = 0; i < Level.fleets[k].ships.Count; i++)
                                    {
                                        fleetShips.Add(Level.fleets[k].ships[i]);
                                        fleetFleet.Add(Level.fleets[k]);
                                    }
                                }
                            }
                        }

                        shipsWithinStar.Add(fleetShips);
                        fleetsWithinStar.Add(fleetFleet);

                        for (int k = 0; k < fleetShips.Count; k++)
                        {
                            totaldefense += fleetShips[k].MilitaryScore();
                        }
                        mydefenses.Add((int)totaldefense);
                    }

                    List<Ship> shipsCanMove = new List<Ship>();
                    List<Fleet> fleetsCanMove = new List<Fleet>();

                    for (int i = 0; i < targetSystems.Count; i++)
                    {
                        // At a star whose defense exceeds the threat, ships are marked movable
                        // while the remaining defense stays above the threat. Example: defense 100
                        // against threat 40: a 30-point ship leaves 70, so it may move; a
                        // following 35-point ship would leave 35, so it stays.
                        if (theirOffenses[i] < mydefenses[i])
                        {
                            int mydefense = 0;
                            for (int j = 0; j < shipsWithinStar[i].Count; j++)
                            {
                                int militaryscore = shipsWithinStar[i][j].MilitaryScore();
                                if (mydefenses[i] - (mydefense + militaryscore) > theirOffenses[i])
                                {
                                    // Ships that arrive after this turn cannot be moved yet.
                                    if (shipsWithinStar[i][j].arrivedTurn > Level.turn)
                                        continue;

                                    shipsCanMove.Add(shipsWithinStar[i][j]);
                                    fleetsCanMove.Add(fleetsWithinStar[i][j]);
                                    mydefense += militaryscore;
                                }
                            }
                        }
                    }

                    bool shiftedFleet = false;
                    // Each round finds the star with the largest positive shortfall, sends the
                    // first movable ship there and credits its score to that star. The loop ends
                    // when no star is short or no movable ship remains.
                    while (shipsCanMove.Count > 0 && !shiftedFleet)
                    {
                        int maxDiff = -1;
                        int index = -1;

                        for (int i = 0; i < theirOffenses.Count; i++)
                        {
                            int diff = theirOffenses[i] - mydefenses[i];
                            if (diff > maxDiff && diff > 0)
                            {
                                maxDiff = diff;
                                index = i;
                            }
                        }

                        // No star has a threat above its defense, so the loop stops.
                        if (index == -1)
                            shiftedFleet = true;
                        else
                        {
                            int score = shipsCanMove[0].MilitaryScore();

                            Fleet newFleet = fleetsCanMove[0].Split(shipsCanMove[0]);
                            newFleet.SetDestination(targetSystems[index]);
                            newFleet.AdvanceOneTurn();
                            Level.fleets.Add(newFleet);
                            shipsCanMove.RemoveAt(0);
                            fleetsCanMove.RemoveAt(0);

                            mydefenses[index] += score;
                        }
                    }
                }
            }
        }

        #endregion



        /// <summary>
        /// Chooses a mission for every foreign-owned planet where this race has spies installed,
        /// using only the first installed spy. Each mission is scored from a random base plus
        /// modifiers for the target's state and its owner's personality, and the highest score
        /// wins.
        /// </summary>
        private void SelectSpyMission()
        {
            for (int i = 0; i < planetsControlled.Count; i++)
            {
                if (i == racenum)
                    continue;

                for (int j = 0; j < planetsControlled[i].Count; j++)
                {
                    // Skips planets where this race has no spy list or an empty one.
                    if (planetsControlled[i][j].spiesInstalled == null || planetsControlled[i][j].spiesInstalled[racenum] == null || planetsControlled[i][j].spiesInstalled[racenum].Count == 0)
                        continue;

                    Spying.Spy s = planetsControlled[i][j].spiesInstalled[racenum][0];

                    // A spy with infiltration below 100 is held on the first mission in the list.
                    if (s.infiltrationRating < 100)
                    {
                        planetsControlled[i][j].spyMissionActive[racenum] = Spying.SpyMission.missions[0];
                        continue;
                    }

                    List<float> choicebuilder = new List<float>();
                    float topScore = 0;
                    int topSelection = 0;

                    for (int k = 0; k < Spying.SpyMission.missions.Count; k++)
                    {
                        Spying.SpyMission mission = Spying.SpyMission.missions[k];
                        float score = 100.0f;

                        // always a decent treat
                        score += Shared.random.Next(0, 20);

                        if ((mission.type == Spying.SpyMission.MissionType.AssassinateLeader))
                        {
                            score *= 1.5f;
                        }

                        if ((mission.type == Spying.SpyMission.MissionType.HackComputers))
                        {
                            // HackComputers replaces the random base with 1.5 times the planet's
                            // research per turn, and 1.5 times more when the owner is Intelligent.
                            // Example: 40 research gives 60, or 90.
                            score = planetsControlled[i][j].researchPerTurn * 1.5f;

                            if (Level.races[planetsControlled[i][j].owner].leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
                                score *= 1.5f;
                        }

                        if ((mission.type == Spying.SpyMission.MissionType.InciteCivilUnrest))
                        {
                            if (planetsControlled[i][j].morale < 100)
                                score *= 1.5f;

                            if (Level.races[planetsControlled[i][j].owner].leader.personality == PlanetAI.PlanetAIPersonality.Military)
                                score *= 1.5f;
                        }

                        if ((mission.type == Spying.SpyMission.MissionType.SabotageComputers))
                        {
                            if (planetsControlled[i][j].security < 100)
                                score *= 1.5f;
                        }

                        if ((mission.type == Spying.SpyMission.MissionType.Terrorism))
                        {
                            if (Level.RacesAtWar(racenum, planetsControlled[i][j].owner))
                                score *= 1.5f;

                            if (Level.races[planetsControlled[i][j].owner].leader.personality == PlanetAI.PlanetAIPersonality.Military)
                                score *= 1.5f;
                        }

                        // AssassinateLeader is ruled out whenever the planet has a leader.
                        if (mission.type == Spying.SpyMission.MissionType.AssassinateLeader)
                        {
                            if (planetsControlled[i][j].leader != null)
                                score = -999.0f;
                        }

                        // Missions that IsMissionPossible rejects get a score far below any real
                        // one.
                        if (!Spying.SpyMission.IsMissionPossible(mission, planetsControlled[i][j], racenum))
                            score = -888.0f;

                        choicebuilder.Add(score);

                        // The greater-or-equal test lets later missions win ties. Because topScore
                        // starts at 0, if every score is negative the first mission in the list is
                        // used.
                        if (score>=topScore)
                        {
                            topScore=score;
                            topSelection=k;
                        }
                    }

                    planetsControlled[i][j].spyMissionActive[racenum] = Spying.SpyMission.missions[topSelection];
                }
            }
        }


        #region Build Stuff

        /// <summary>
        /// Finishes queued ships instantly in the race's shipyards, depending on how the race
        /// compares with the player and whether it is at war. It collects every queued ship
        /// together with the shipyard it sits in, then completes colony, survey, troop, bomber and
        /// warship entries under per-category limits and the command-point budget.
        /// </summary>
        private void RushProduction(bool behindPlayerInPlanets, bool behindPlayerInPop, bool behindPlayerInRP, bool behindPlayerInFleet, bool atWar)
        {
            // Holds the same lock as BuildShips, so queue changes from the two methods do not
            // interleave with other code that locks this instance.
            lock (ShipYardScreen.instance)
            {
                List<Shipyard> shipyards = new List<Shipyard>();
                List<Ship> ships = new List<Ship>();
                List<Shipyard> shipyardrefs = new List<Shipyard>();

                // Each distinct shipyard referenced by a star holding one of our planets is
                // visited once. ships[k] and shipyards[k] pair each queued ship with its yard.
                for (int j = 0; j < planetsControlled[racenum].Count; j++)
                {
					if (planetsControlled[racenum][j].parentStar.shipyardReference[racenum] != null)
					{
						if (!shipyardrefs.Contains(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]))
						{ 
							shipyardrefs.Add(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]);
							if (planetsControlled[racenum][j].parentStar.shipyardReference[racenum].buildQueue.Count > 0)
							{
								for (int k = 0; k < planetsControlled[racenum][j].parentStar.shipyardReference[racenum].buildQueue.Count; k++)
								{
									shipyards.Add(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]);
									ships.Add(planetsControlled[racenum][j].parentStar.shipyardReference[racenum].buildQueue[k]);
								}
							}
						}
					}
                }

                // Behind in planets: if no colony ship is in space, one queued colony ship is
                // finished; if no survey ship is in space and survey targets exist, one queued
                // survey ship is finished.
                if (behindPlayerInPlanets)
                {
                    if (numberOfColonyShips[racenum] <= 0 && !races[racenum].AIDoesNotColonise)
                    {
                        int shipCount = numberOfColonyShips[racenum];
                        int numshipstobuild = 1;
                        for (int j = 0; j < ships.Count; j++)
                        {
                            if (ships[j].IsColonyShip())
                            {
                                // The ship is looked up in the queue again at call time rather
                                // than by its position when collected. If it is missing, nothing
                                // is finished.
                                int index = shipyards[j].buildQueue.IndexOf(ships[j]);

                                if (index >= 0)
                                {
                                    shipyards[j].FinishBuildingShip(index);
                                    shipCount += 1;
                                }
                                else
                                {
                                    //failed!
                                }
                            }

                            if (shipCount >= numshipstobuild)
                            {
                                // Jumps the index past the end to stop the loop once the quota is
                                // met.
                                j = ships.Count + 1;
                            }

                        }
                    }
                    if (numberOfSurveyShips[racenum] <= 0 && unexploredGoodPlanets[racenum].Count > 0 && !races[racenum].AIDoesNotColonise)
                    {
                        int shipCount = numberOfSurveyShips[racenum];
                        int numshipstobuild = 1;
                        for (int j = 0; j < ships.Count; j++)
                        {
                            if (ships[j].IsSurveyShip())
                            {
                                int index = shipyards[j].buildQueue.IndexOf(ships[j]);

                                if (index >= 0)
                                {
                                    shipyards[j].FinishBuildingShip(index);
                                    shipCount += 1;
                                }
                                else
                                {
                                    //failed!
                                }
                            }

                            if (shipCount >= numshipstobuild)
                            {
                                j = ships.Count + 1;
                            }

                        }
                    }

                }

                // At war, every queued troop ship and bomber is finished, with no command-point
                // check.
                if (atWar)
                {
                    for (int j = 0; j < ships.Count; j++)
                    {
                        if (ships[j].IsTroop() || ships[j].IsBomber())
                        {
                            int index = shipyards[j].buildQueue.IndexOf(ships[j]);

                            if (index >= 0)
                            {
                                shipyards[j].FinishBuildingShip(index);
                            }
                            else
                            {
                                //failed!
                            }
                        }
                    }
                }

                int commandPoints = Level.races[racenum].commandPoints - Level.races[racenum].commandPointsUsed;

                // Behind in fleet: finishes armed ships that cost positive command points within
                // the remaining budget. Troop ships and bombers are skipped. Up to 1 ship is
                // finished, or up to 3 at war. Example: 10 spare points with queued costs 4, 8, 3
                // at war: 4 is finished (6 left), 8 is skipped, and 3 is finished (3 left).
                if (behindPlayerInFleet && commandPoints > 0)
                {
                    int shipCount = 0;
                    int numshipstobuild = 1;

                    if (atWar)
                        numshipstobuild = 3;

                    for (int j = 0; j < ships.Count; j++)
                    {
                        if ((ships[j].weapons.Count <= 0 && ships[j].shipDesign.weaponsAttached.Count <= 0) && (ships[j].shipDesign.weaponsAttachedExtra.Count <= 0))
                            continue;

                        if (ships[j].commandPoints <= 0)
                            continue;
                        if (ships[j].commandPoints > commandPoints)
                            continue;
						if (ships[j].IsBomber() || ships[j].IsTroop())
                            continue;

                        int index = shipyards[j].buildQueue.IndexOf(ships[j]);

                        if (index >= 0)
                        {
                            shipyards[j].FinishBuildingShip(index);
                            commandPoints -= ships[j].commandPoints;
                            shipCount += 1;
                        }
                        else
                        {
                            //failed!
                        }

                        if (shipCount >= numshipstobuild)
                        {
                            j = ships.Count + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues at most one support ship plus possibly one warship in the race's shipyards, then
        /// scraps weak warships to make room for command points. Shipyards are first split into
        /// busy ones and idle ones, recording each star's metal output and counting queued ships by
        /// role. Support roles are tried in a fixed priority order, warship designs are scored, and
        /// each chosen ship goes to the fastest-building yard whose star makes more than 50 metal.
        /// </summary>
        private void BuildShips(Ship scoutShip, Ship surveyShip, Ship colonyShip, Ship spyShip, Ship bombShip, bool buildCol, bool buildSur, bool buildSco, bool buildWar, bool buildSpy,bool atWar)
        {
			lock (ShipYardScreen.instance)
			{
				List<Shipyard> shipyards = new List<Shipyard>();
				List<Shipyard> readyshipyards = new List<Shipyard>();
				List<int> productions = new List<int>();
				List<int> readyproductions = new List<int>();

				int colCounted = 0;
				int scoCounted = 0;
				int spyCounted = 0;
				int surCounted = 0;
				int warCounted = 0;
				int bombCounted = 0;
				int troopCounted = 0;

				List<Ship> incompleteShips = new List<Ship>();
				List<Shipyard> incompleteYards = new List<Shipyard>();

				// readyshipyards/readyproductions hold yards with a non-empty queue, and
				// incompleteYards/productions hold yards with an empty queue. Each pair is
				// index-aligned.
				for (int j = 0; j < planetsControlled[racenum].Count; j++)
				{
					if (planetsControlled[racenum][j].parentStar.shipyardReference[racenum] != null)
					{
						if (!shipyards.Contains(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]))
						{
							shipyards.Add(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]);

							// Production is the metal made by all of our existing planets at the
							// yard's star, not just the planet that led to it.
							int production = 0;
							for (int k = 0; k < planetsControlled[racenum][j].parentStar.planets.Count; k++)
							{
								if (planetsControlled[racenum][j].parentStar.planets[k].exists && planetsControlled[racenum][j].parentStar.planets[k].owner == racenum)
								{
									production += planetsControlled[racenum][j].parentStar.planets[k].metalProduced;
								}
							}

							if (planetsControlled[racenum][j].parentStar.shipyardReference[racenum].buildQueue.Count > 0)
							{
								readyshipyards.Add(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]);
								readyproductions.Add(production);
								for (int k = 0; k < planetsControlled[racenum][j].parentStar.shipyardReference[racenum].buildQueue.Count; k++)
								{
									Ship s = planetsControlled[racenum][j].parentStar.shipyardReference[racenum].buildQueue[k];
									// Stats are refreshed before the role tests read weapons and
									// class.
									s.UpdateStats();

									if (s.IsColonyShip())
										colCounted++;

									if (s.IsSurveyShip())
										surCounted++;

									if (s.IsScout())
										scoCounted++;

									if (s.IsBomber())
										bombCounted++;

									// Spy, troop and armed ships are counted exclusively in that
									// order. Bombers are counted separately, so an armed bomber
									// also raises warCounted.
									if (s.IsSpyShip())
									{
										spyCounted++;
									}
									else if (s.IsTroop())
									{
										troopCounted++;
									}
									else if (s.weapons.Count > 0 || s.shipDesign.weaponsAttached.Count>0)
									{
										warCounted++;
									}

									incompleteShips.Add(s);
								}
							}
							else
							{
								incompleteYards.Add(planetsControlled[racenum][j].parentStar.shipyardReference[racenum]);
								productions.Add(production);
							}
						}

					}
				}

				int colShips = numberOfColonyShips[racenum];
				int scoShips = numberOfScoutShips[racenum];
				int spyShips = numberOfSpyShips[racenum];
				int surShips = numberOfSurveyShips[racenum];
				int bombShips = numberOfBomberShips[racenum];
				int troopShips = numberOfTroopShips[racenum];
				// Spare command points before anything new is queued.
				int commandPoints = races[racenum].commandPoints - races[racenum].commandPointsUsed;

				bool leftscrapping = false;
				Ship leftLeaveatleast1 = null;
				// A spy ship is only considered when at least one of the other four build flags is
				// set.
				if (buildCol || buildSco || buildSur || buildWar)
				{
					List<Ship> chosenShip = new List<Ship>();

					// Priority order is scout, survey, colony, spy, and only the first branch that
					// applies is used. Survey and colony ships are allowed while one is already in
					// space; scouts and spies only when none are. TakeTurn sets the build flags
					// only when the matching design exists, so Clone has a design to copy.
					if (buildSco && scoCounted == 0 && scoShips<=0)
					{
						chosenShip.Add(scoutShip.Clone());
						leftscrapping = true;
						leftLeaveatleast1 = scoutShip;
					}
					else if (buildSur && surCounted == 0 && surShips<=1)
					{
						chosenShip.Add(surveyShip.Clone());
						leftscrapping = true;
						leftLeaveatleast1 = surveyShip;
					}
					else if (buildCol && colCounted == 0 && colShips<=1)
					{
						chosenShip.Add(colonyShip.Clone());
						leftscrapping = true;
						leftLeaveatleast1 = colonyShip;
					}
					else if (buildSpy && spyCounted==0 && spyShips<=0)
					{
						chosenShip.Add(spyShip.Clone());
						leftscrapping = true;
						leftLeaveatleast1 = spyShip;
					}


					// By operator precedence, a warship is considered when fewer than 3 are
					// queued, and either no support ship was chosen with at most one idle yard, or
					// more than one yard is idle. With two or more idle yards, a warship can be
					// queued next to a support ship.
					if (chosenShip.Count == 0 && warCounted<3 && incompleteYards.Count<=1 || (warCounted<3 && incompleteYards.Count>1))
					{
						// Command points already committed to queued ships come off the budget
						// first.
						for (int k = 0; k < incompleteShips.Count; k++)
							commandPoints -= incompleteShips[k].commandPoints;
						if (commandPoints > 0)
						{
							Ship toBuild = null;
							// Designs compete on MilitaryScore adjusted by the race's size
							// preferences. Hidden, unbuildable, missile and weaponless designs are
							// excluded.
							int scoreBuild = -111110;

							for (int j = 0; j < races[racenum].shipDesigns.Count; j++)
							{
								if (races[racenum].shipDesigns[j].shipDesign.buildable)
								{
									if (races[racenum].shipDesigns[j].shipDesign.hideFromStarbase)
										continue;

									Ship s = races[racenum].shipDesigns[j];
									if (s.shipClass == Ship.ShipClass.Missile)
										continue;

									int score = s.MilitaryScore();
									// Larger-ship races halve frigate and multi-hull scores and
									// cut cruisers by a quarter. Smaller-ship races raise
									// multi-hulls by 15%, halve titans and cut battleships by a
									// quarter.
									if (races[racenum].AIPrefersLargerShips && s.shipClass == Ship.ShipClass.Frigate)
										score = (int)(score * 0.5f);
									if (races[racenum].AIPrefersLargerShips && s.shipClass == Ship.ShipClass.Cruiser)
										score = (int)(score * 0.75f);
									if (races[racenum].AIPrefersLargerShips && s.shipDesign.hulls[0].multiHull)
										score = (int)(score * 0.5f);
									if (races[racenum].AIPrefersSmallerShips && s.shipDesign.hulls[0].multiHull)
										score = (int)(score * 1.15f);
									if (races[racenum].AIPrefersSmallerShips && s.shipClass == Ship.ShipClass.Titan)
										score = (int)(score * 0.5f);
									if (races[racenum].AIPrefersSmallerShips && s.shipClass == Ship.ShipClass.Battleship)
										score = (int)(score * 0.75f);

									// Bombers for races that do not prefer capturing, and troop
									// ships for those that do, are wanted only at war. The target
									// is 3 plus one per ten planets, capped at 6. Example: 25
									// planets gives 3 + 2 = 5; with 2 in space and 1 queued, the
									// score is multiplied by 10.
									if (s.IsBomber() && !Level.races[racenum].AIPrefersCapturingPlanets)
									{

										int totalplanets = numberOfBomberShips[racenum] + bombCounted;
										int wantedplanets = 3 + Math.Min(planetsControlled[racenum].Count / 10, 3);
										if (!atWar)
											wantedplanets = 0;

										if (totalplanets < wantedplanets)
											score = score * 10;
										else
											score = scoreBuild - 100;
									}
									else if (s.IsTroop() && Level.races[racenum].AIPrefersCapturingPlanets)
									{
										int totalplanets = numberOfTroopShips[racenum] + troopCounted;
										int wantedplanets = 3 + Math.Min(planetsControlled[racenum].Count / 10, 3);
										if (!atWar)
											wantedplanets = 0;

										if (totalplanets < wantedplanets)
											score = score * 10;
										else
											score = scoreBuild - 100;
									}

									if (score <= scoreBuild)
										continue;
									if (s.shipDesign.weaponsAttached.Count == 0)
										continue;

									toBuild = s;
									scoreBuild = score;
								}
							}
							// A design is queued only when its final score is positive.
							if (toBuild != null && scoreBuild > 0)
							{
								chosenShip.Add(toBuild.Clone());
								commandPoints -= toBuild.commandPoints;
							}
						}
					}
					// For each chosen ship, the fastest idle yard whose star makes more than 50
					// metal is preferred; the fallback is the fastest busy yard meeting the same
					// output rule. Ties keep the first yard, and if no yard qualifies the ship is
					// not queued.
					for (int i = 0; i < chosenShip.Count; i++)
					{
						Shipyard bestShipyard = null;
						int bestRate = 0;

						for (int j = 0; j < incompleteYards.Count; j++)
						{
							int rate = incompleteYards[j].buildRate;
							if (rate > bestRate && productions[j] > 50)
							{
								bestRate = rate;
								bestShipyard = incompleteYards[j];
							}
						}

						if (bestShipyard == null)
						{
							for (int j = 0; j < readyshipyards.Count; j++)
							{
								int rate = readyshipyards[j].buildRate;
								if (rate > bestRate && readyproductions[j] > 50)
								{
									bestRate = rate;
									bestShipyard = readyshipyards[j];
								}
							}
						}

						if (bestShipyard != null)
						{
							bestShipyard.AddShip(chosenShip[i], false);
							// A yard that just received a ship moves to the busy lists with its
							// production, so the next chosen ship prefers a different idle yard.
							if (incompleteYards.Contains(bestShipyard))
							{
								int index = incompleteYards.IndexOf(bestShipyard);
								incompleteYards.Remove(bestShipyard);
								readyshipyards.Add(bestShipyard);
								readyproductions.Add(productions[index]);
								productions.RemoveAt(index);
							}
						}

					}

				}

				commandPoints = races[racenum].commandPoints - races[racenum].commandPointsUsed;
				// If a support ship was queued and the spare command points now fall short of its
				// cost, the weakest armed ship is scrapped.
				if (leftscrapping && commandPoints < leftLeaveatleast1.commandPoints && leftLeaveatleast1.commandPoints > 0)
				{
					ScrapShip(FindWorstWarship());
				}
				// clear up ships not in use!
				for (int j = 0; j < incompleteShips.Count; j++)
				{
					// For each queued ship that costs more than the spare points, the weakest
					// armed ship is scrapped. For a colony ship this happens only when none is in
					// space, and for a scout only when none is in space. For an armed queued ship,
					// the scrap happens only if the new ship scores more per command point, and
					// its points are credited back.
					if (commandPoints < incompleteShips[j].commandPoints)
					{
						if (incompleteShips[j].IsColonyShip() && colShips == 0)
						{
							ScrapShip(FindWorstWarship());
						}
						else if (incompleteShips[j].IsSurveyShip())
						{
							ScrapShip(FindWorstWarship());
						}
						else if (incompleteShips[j].IsScout() && scoShips == 0)
						{
							ScrapShip(FindWorstWarship());
						}
						else if (incompleteShips[j].IsSpyShip())
						{
							ScrapShip(FindWorstWarship());
						}
						else if (incompleteShips[j].weapons.Count > 0)
						{
							Ship worst = FindWorstWarship();
							bool betterShip = worst != null && IsNewShipBetterThan(incompleteShips[j],worst);
							if (betterShip)
							{
								commandPoints += worst.commandPoints;
								ScrapShip(worst);
							}
						}
					}
				}



				for (int j = 0; j < readyshipyards.Count; j++)
				{
					if (readyshipyards[j].buildQueue.Count > 0)
					{
						// Busy yards at stars making 50 metal or less get DestroyShip called with
						// their queue length.
						if (readyproductions[j] <= 50)
						{
							readyshipyards[j].DestroyShip(readyshipyards[j].buildQueue.Count);
						}
					}
				}
			}
		}

        /// <summary>
        /// Compares MilitaryScore per command point. Example: 120 over 4 is 30 and 50 over 2 is 25,
        /// so the new ship is better. Float division by a zero cost gives infinity or NaN rather
        /// than an exception.
        /// </summary>
        private bool IsNewShipBetterThan(Ship newShip, Ship oldShip)
        {
            float newValue = newShip.MilitaryScore() / (float)newShip.commandPoints;
            float oldValue = oldShip.MilitaryScore() / (float)oldShip.commandPoints;
            return (newValue>oldValue);
        }

        /// <summary>
        /// Returns the armed ship with the lowest MilitaryScore in shipsOwned, keeping the first
        /// one on ties, or null if the race has no armed ship. shipsOwned is only as current as the
        /// last EvaluateShipsOwnedByRace call.
        /// </summary>
        private Ship FindWorstWarship()
        {
            Ship lowestWarship = null;
            int minScore = int.MaxValue;
            for (int i = 0; i < shipsOwned[racenum].Count; i++)
            {
                if (shipsOwned[racenum][i].weapons.Count > 0)
                {
                    int score = shipsOwned[racenum][i].MilitaryScore();
                    if (score < minScore)
                    {
                        minScore = score;
                        lowestWarship = shipsOwned[racenum][i];
                    }
                }
            }
            return lowestWarship;
        }

        /// <summary>
        /// Removes the ship from every fleet that holds it and from shipsOwned, and marks it
        /// Unexist. Level.FleetCleanup then runs once at the end.
        /// </summary>
        private void ScrapShip(Ship lowestWarship)
        {
            if (lowestWarship == null)
                return;

            for (int j = 0; j < Level.fleets.Count; j++)
            {
                for (int k = 0; k < Level.fleets[j].ships.Count; k++)
                {
                    if (Level.fleets[j].ships[k] == lowestWarship)
                    {
                        Level.fleets[j].RemoveShip(lowestWarship);
                        shipsOwned[racenum].Remove(lowestWarship);
                        lowestWarship.state = Ship.ShipState.Unexist;
                    }
                }
            }
            Level.FleetCleanup();
        }



        #endregion

        #region Send Stuff
        private void DispatchSpyPod()
        {
            // Targets are chosen uniformly at random among the current spy candidates.
            int target = Shared.random.Next(0, planetsShouldSendSpyTo[racenum].Count);
            GalaxyScreen.instance.SendSpyToPlanet(
                planetsShouldSendSpyTo[racenum][target].parentStar.starNumber,
                planetsShouldSendSpyTo[racenum][target].planetNumber,
                racenum);
            Level.MergeFleets();
            EvaluateShipsOwnedByRace(racenum);
        }

        /// <summary>
        /// Sends a survey ship to the highest-scoring unowned planet among the unexplored good
        /// planets. If every candidate is owned or scores negative, score stays negative and the
        /// method returns before index is used.
        /// </summary>
        private void DispatchSurveyShip()
        {
            int index = -1;
            int score = -1000;
            for (int j = 0; j < unexploredGoodPlanets[racenum].Count; j++)
            {
                if (unexploredGoodPlanets[racenum][j].owner >= 0)
                    continue;

                int possiblescore = ScorePlanet(unexploredGoodPlanets[racenum][j], races[racenum]);
                if (possiblescore > score)
                {
                    index = j;
                    score = possiblescore;
                }
            }
            if (score < 0)
                return;

            GalaxyScreen.instance.SendSurveyShipToPlanet(unexploredGoodPlanets[racenum][index].parentStar.starNumber,
                unexploredGoodPlanets[racenum][index].planetNumber,
                racenum);

            Level.MergeFleets();
            EvaluateShipsOwnedByRace(racenum);
        }

        /// <summary>
        /// Picks the unexplored star nearest the home system, then sends the lowest-indexed idle
        /// scout that arrived before this turn. The scout is split out, routed and advanced one
        /// turn.
        /// </summary>
        private void DispatchScoutShip()
        {
            int index = -1;
            float distance = float.MaxValue;
            for (int j = 0; j < unexploredStars[racenum].Count; j++)
            {
                float dist = Vector3.Distance(Level.galaxy.stars[unexploredStars[racenum][j]].StarPosition, Level.galaxy.stars[races[racenum].homeSystem].StarPosition);
                if (dist < distance)
                {
                    index = j;
                    distance = dist;
                }
            }

            int idleScout = -1;
            // Searching backwards leaves idleScout at the lowest index of a scout that is idle and
            // arrived before this turn.
            for (int j = scoutsFleet[racenum].Count - 1; j >= 0; j--)
            {
                if (!scoutsFleet[racenum][j].moving && scouts[racenum][j].arrivedTurn < Level.turn)
                    idleScout = j;
            }

            // No idle scout means nothing moves this turn.
            if (idleScout < 0)
                return;

            Fleet castingFromFleet = scoutsFleet[racenum][idleScout];
            List<Ship> ships = new List<Ship>();
            ships.Add(scouts[racenum][idleScout]);
            // Splitting needs the fleet recorded alongside the scout at the last evaluation.
            Fleet newFleet = castingFromFleet.Split(ships);

            newFleet.SetDestination(unexploredStars[racenum][index]);
            newFleet.AdvanceOneTurn();
            Level.fleets.Add(newFleet);
            Level.MergeFleets();
            EvaluateShipsOwnedByRace(racenum);
        }

        /// <summary>
        /// Chooses the best-scoring unowned explored good planet. If there is none and the race
        /// does not restrict itself to scanned planets, it falls back to unexplored ones. It then
        /// sends a colony ship carrying a Balanced planet AI with this race's difficulty and
        /// personality.
        /// </summary>
        private void DispatchColonyShip()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int index = -1;
            // Starting at int.MinValue means any candidate is taken, even one scored -5000 by
            // ScorePlanet.
            int score = int.MinValue;
            bool addSurvey = false;

            for (int j = 0; j < exploredGoodPlanets[racenum].Count; j++)
            {
                if (exploredGoodPlanets[racenum][j].owner >= 0)
                    continue;

                int possiblescore = ScorePlanet(exploredGoodPlanets[racenum][j], races[racenum]);
                if (possiblescore > score)
                {
                    index = j;
                    score = possiblescore;
                }
            }

            if (index == -1 && !races[racenum].AIOnlyColonisesScannedPlanets)
            {
                for (int j = 0; j < unexploredGoodPlanets[racenum].Count; j++)
                {
                    if (unexploredGoodPlanets[racenum][j].owner >= 0)
                        continue;

                    int possiblescore = ScorePlanet(unexploredGoodPlanets[racenum][j], races[racenum]);
                    if (possiblescore > score)
                    {
                        index = j;
                        score = possiblescore;
                        // Marks that index refers to unexploredGoodPlanets rather than
                        // exploredGoodPlanets.
                        addSurvey = true;
                    }
                }
            }


            if (index < 0)
                return;

            int starnum = -1;
            int planetnum = -1;
            if (addSurvey)
            {
                starnum = unexploredGoodPlanets[racenum][index].parentStar.starNumber;
                planetnum = unexploredGoodPlanets[racenum][index].planetNumber;
            }
            else
            {
                starnum = exploredGoodPlanets[racenum][index].parentStar.starNumber;
                planetnum = exploredGoodPlanets[racenum][index].planetNumber;
            }

            PlanetAI ai = new PlanetAI(difficulty, personality, PlanetAI.PlanetAISpecialisation.Balanced);
            GalaxyScreen.instance.SendColonyShip(
                starnum,
                planetnum,
                racenum, ai);
            Level.MergeFleets();
            EvaluateShipsOwnedByRace(racenum);
        }
        #endregion

        #region war preparation stuff
        /// <summary>
        /// Derives the race's goal step by step. The default is Expand. Meeting at least two other
        /// races while owning at least three stars gives Consolidate, and the no-colonise flag
        /// gives Defend. If no active AI currently has Expand, the race takes Conquer when its
        /// total military score is the largest, otherwise Defend. Defend becomes Diplomacy when
        /// most met races regard it with favour of at least 50.
        /// </summary>
        private static void EvaluateGoal(int racenum)
        {
            AIGoal myGoal = AIGoal.Expand;

            int numRaces = 0;
            for (int j = 0; j < races[racenum].metRaces.Length; j++)
            {
                if (j == racenum)
                    continue;
                if (!races[racenum].metRaces[j])
                    continue;

                numRaces++;
            }

            // starsOwned still holds the previous evaluation here, because EvaluateAllRaces
            // rebuilds it only after calling this.
            if (numRaces >= 2)
            {
                if (starsOwned != null && starsOwned[racenum].Count >= 3)
                    myGoal = AIGoal.Consolidate;
            }

            if (races[racenum].AIDoesNotColonise)
                myGoal = AIGoal.Defend;

            // this ensures someone always tries to expand

            bool anyPositive = true;
            // Reads every active AI's current goal, including goals already updated earlier in the
            // same pass. The race's own previous goal is read as well, since this race's new goal
            // is not written until the end.
            for (int AInum = 0; AInum < Level.races.Count - 1; AInum++)
            {
                if (Level.races[AInum].galaxyAI == null)
                    continue;
                if (Level.races[AInum].galaxyAI.goal == AIGoal.Expand)
                {
                    anyPositive = false;
                }
            }

            // This override replaces both Consolidate and the no-colonise Defend.
            if (anyPositive)
            {
                if (IsOurEmpireTheLargest(racenum))
                    myGoal = AIGoal.Conquer;
                else
                    myGoal = AIGoal.Defend;
            }

            if (myGoal == AIGoal.Defend)
            {
                int dyswinAllyCount = 0;
                int nondyswinAllyCount = 0;
                // Counts met, living, non-revenant races, including this race's own index if it is
                // marked as met. Example: 3 races at favour 50 or above and 2 below gives
                // Diplomacy.
                for (int j = 0; j < Level.races.Count; j++)
                {
                    if (Level.races[j].eliminated)
                        continue;
                    if (Level.races[j].revenant)
                        continue;
                    if (!Level.races[racenum].metRaces[j])
                        continue;
                    if (Level.races[j].favour[racenum] >= 50)
                    {
                        dyswinAllyCount++;
                    }
                    else
                    {
                        nondyswinAllyCount++;
                    }
                }
                if (dyswinAllyCount > nondyswinAllyCount)
                    myGoal = AIGoal.Diplomacy;
            }

            // The goal is written only if the race still has an AI; a cleared race keeps no goal.
            if (Level.races[racenum].galaxyAI != null)
                Level.races[racenum].galaxyAI.goal = myGoal;
        }
        #endregion

        #region research
        /// <summary>
        /// Runs only when the race has no current project. It sets a ceiling from the best
        /// technology of non-AI, non-revenant races, scaled by difficulty, and stops if this race
        /// is past that ceiling or its research cap. Otherwise it scores every unlocked, available,
        /// unfinished, selectable technology and sets the highest-scoring one as the project.
        /// </summary>
        public void SelectResearchTech()
        {
            if (Level.races[racenum].currentResearchProject == null)
            {
                // Highest researchPoints on any single technology among races without a GalaxyAI
                // that are not revenants.
                int threshhold = 0;
                for (int i = 0; i < Level.races.Count; i++)
                {
                    if (Level.races[i].galaxyAI == null && !Level.races[i].revenant)
                    {
                        for (int j = 0; j < Level.races[i].technology.Count; j++)
                        {
                            if (Level.races[i].technology[j].researchPoints > threshhold)
                            {
                                threshhold = Level.races[i].technology[j].researchPoints;
                            }
                        }
                    }
                }
                int selfthresh = 0;
                for (int j = 0; j < Level.races[racenum].technology.Count; j++)
                {
                    if (Level.races[racenum].technology[j].researchPoints > selfthresh)
                    {
                        selfthresh = Level.races[racenum].technology[j].researchPoints;
                    }
                }
                // Difficulty multiplies the ceiling by 1, 2, 4 or 8. Example: a best of 300 on
                // Hard gives 1200, so an AI whose best is 1100 keeps researching and one at 1300
                // stops.
                if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Easy)
                    threshhold = (int)(threshhold * 1.0f);
                if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Normal)
                    threshhold = (int)(threshhold * 2.0f);
                if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
                    threshhold = (int)(threshhold * 4.0f);
                if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
                    threshhold = (int)(threshhold * 8.0f);
                // we're behind difficulty, so allow ourselves to expand the threshold eg to make the ai hit it faster.

                if (Level.races[racenum].researchCap >= 0 && selfthresh >= Level.races[racenum].researchCap)
                    return;
                if (selfthresh > threshhold)//this is what throttles ai's, if they are too far ahead this stops it advancing.
                    return;//selfthreshhold is the tech value of the highest researched tech

                List<int> techAverage = new List<int>();

                // For each race except the last entry, records the highest researchPointCost
                // across all its technologies, whether researched or not.
                for (int j = 0; j < Level.races.Count - 1; j++)
                {
                    int weightedCost = 0;
                    for (int k = 0; k < Level.races[j].technology.Count; k++)
                    {
                        weightedCost = Math.Max(weightedCost, Level.races[j].technology[k].researchPointCost);
                    }
                    techAverage.Add(weightedCost);
                }

                int numAheadOf = 0;
                int totalDif = 0;

                for (int j = 0; j < techAverage.Count; j++)
                {
                    if (j != racenum && techAverage[racenum] > techAverage[j] && !Level.races[j].eliminated)
                        numAheadOf++;

                    totalDif += techAverage[j] - techAverage[racenum];
                }

                Technology bestSoFar = null;

                int bestScore = int.MinValue;
                List<int> TCosts = new List<int>();
                List<int> MaxTCost = new List<int>();
                List<int> TLeadership = new List<int>();

                // TCosts[i] sums the costs of finished technologies in research field i, and
                // MaxTCost[i] keeps the largest of those costs.
                for (int i = 0; i < Level.races[racenum].researchFields.Count; i++)
                {
                    TCosts.Add(0);
                    MaxTCost.Add(0);
                    for (int j = 0; j < Level.races[racenum].researchFields[i].eras.Count; j++)
                    {
                        for (int k = 0; k < Level.races[racenum].researchFields[i].eras[j].blocks.Count; k++)
                        {
                            for (int l = 0; l < Level.races[racenum].researchFields[i].eras[j].blocks[k].technologies.Length; l++)
                            {
                                Technology tech = Level.races[racenum].researchFields[i].eras[j].blocks[k].technologies[l];

                                if (tech == null)
                                    continue;
                                if (tech.researchPoints < tech.researchPointCost)
                                    continue;
                                TCosts[i] += tech.researchPointCost;
                                MaxTCost[i] = Math.Max(MaxTCost[i], tech.researchPointCost);
                            }
                        }
                    }
                }

                // A field's leadership is the number of other fields with a smaller finished
                // total. Fields this race already leads are pushed down, which spreads research
                // across fields.
                for (int i = 0; i < TCosts.Count; i++)
                {
                    int leadership = 0;
                    for (int j = 0; j < TCosts.Count; j++)
                    {
                        if (i == j)
                            continue;
                        if (TCosts[i] > TCosts[j])
                            leadership++;
                    }
                    TLeadership.Add(leadership);
                }

                for (int i = 0; i < Level.races[racenum].researchFields.Count; i++)
                {
                    for (int j = 0; j < Level.races[racenum].researchFields[i].eras.Count; j++)
                    {
                        for (int k = 0; k < Level.races[racenum].researchFields[i].eras[j].blocks.Count; k++)
                        {
                            for (int l = 0; l < Level.races[racenum].researchFields[i].eras[j].blocks[k].technologies.Length; l++)
                            {
                                Technology tech = Level.races[racenum].researchFields[i].eras[j].blocks[k].technologies[l];

                                if (tech == null)
                                    continue;
                                if (tech.locked)
                                    continue;
                                if (!tech.available)
                                    continue;
                                if (tech.researchPoints >= tech.researchPointCost)
                                    continue;
                                if (tech.cantselectmanually)
                                    continue;

                                // The base score is the negative number of turns the technology
                                // would take at the current research rate. Example: cost 600 at 40
                                // per turn gives -15.
                                int score = -(int)(tech.researchPointCost / (float)Level.races[racenum].calculatedResearchPerTurn);


                                // Each field led costs 4 points. Example: leading 2 fields turns
                                // -15 into -23.
                                score -= (TLeadership[i]*4);


                                // Fixed bonuses favour shipyards (40 for infrastructure, 12 for
                                // buildings), nuclear and scanning buildings, and metal, farm and
                                // research buildings.
                                if (tech.infrastructure != null && tech.infrastructure.building != null && tech.infrastructure.building.orbitalType == Building.OrbitalType.Shipyard)
                                    score += 40;
                                if (tech.infrastructure != null && tech.infrastructure.building != null && tech.infrastructure.building.nuclear)
                                    score += 12;
                                if (tech.infrastructure != null && tech.infrastructure.building != null && tech.infrastructure.building.globalScanRange>0)
                                    score += 12;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).orbitalType == Building.OrbitalType.Shipyard)
                                    score += 12;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).nuclear)
                                    score += 12;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).globalScanRange>0)
                                    score += 12;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).metalPerOreDeposit > 0)
                                    score += 6;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).farmBonus > 0)
                                    score += 6;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).researchPerTurn > 0)
                                    score += 6;
                                if (tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).researchPerK > 0)
                                    score += 6;
                                // Colonist modules (+3000) and survey scanner modules (+6000)
                                // outweigh every other modifier except the equally large
                                // race-specific ones.
                                if (tech.modules != null && tech.modules.Count > 0 && Module.Fetch(tech.modules[0]).passiveEffect.Contains(Module.PassiveEffect.Colonists))
                                    score += 3000;
								if (tech.modules != null && tech.modules.Count > 0 && Module.Fetch(tech.modules[0]).passiveEffect.Contains(Module.PassiveEffect.SurveyScanner))
                                    score += 6000;

                                // Shipyard-granting technologies get 90 more while the race has no
                                // shipyard enabled.
                                if (!Level.races[racenum].enableShipyard && tech.infrastructure != null && tech.infrastructure.building != null && tech.infrastructure.building.hasShipyard)
                                    score += 90;
                                if (!Level.races[racenum].enableShipyard && tech.buildings != null && tech.buildings.Count > 0 && Building.Fetch(tech.buildings[0]).hasShipyard)
                                    score += 90;

                                // Each listed effect string found adds 6 points.
                                if (tech.effects != null)
                                {
                                    for (int j2 = 0; j2 < tech.effects.Count; j2++)
                                    {
                                        if (tech.effects[j2] == "enableSpaceSensors" || tech.effects[j2] == "enableSpaceProgramme"
                                            || tech.effects[j2] == "enableBattleshipHull" || tech.effects[j2] == "enableCruiserHull" || tech.effects[j2] == "enableGravitonSensors" || tech.effects[j2] == "enableStarMap"
                                            || tech.effects[j2] == "enableFuelCells" || tech.effects[j2] == "enableOrbitalDock" || tech.effects[j2] == "enableFrigateHull"
                                            || tech.effects[j2] == "enableUranium" || tech.effects[j2] == "enableArtifactDeposits" || tech.effects[j2] == "enableLeaders")
                                            score += 6;
                                    }
                                }

                                // Warlord races add 3000 for each ground-combat bonus or troop
                                // field on the first building.
                                if (races[racenum].warlord)
                                {
                                    if (tech.buildings != null && tech.buildings.Count>0)
                                    {
                                        if (Building.Fetch(tech.buildings[0]).groundCombatBonus > 0)
                                            score += 3000;
                                        if (Building.Fetch(tech.buildings[0]).groundCombatTroops > 0)
                                            score += 3000;
                                    }
                                }

                                // Robotic races add 3000 per enableForgeStorage effect, and
                                // another 3000 for a Robotic race-locked technology that has
                                // infrastructure.
                                if (races[racenum].archetype == Race.Archetype.Robotic)
                                {
                                    if (tech.effects != null)
                                        for (int j2 = 0; j2 < tech.effects.Count; j2++)
                                        {
                                            //improve refining
                                            if (tech.effects[j2] == "enableForgeStorage")
                                                score += 3000;
                                        }
                                    //if a racelock, its probably something special, and should thus be given extreme priortity
                                    if (tech.raceLockRace == Race.Archetype.Robotic)
                                        if (tech.infrastructure != null)
                                            score += 3000;
                                }

                                // Personality blocks add small bonuses for matching themes.
                                // Military gets 3 per combat-related item and 30 for energy per
                                // 1BC; Intelligent, Industrial and Agricultural get mostly 12 per
                                // item.
                                if (personality == PlanetAI.PlanetAIPersonality.Military)
                                {
                                    if (tech.effects != null)
                                        for (int j2 = 0; j2 < tech.effects.Count; j2++)
                                        {
                                            if (tech.effects[j2] == "enableShipyard50BuildRate")
                                                score += 3;
                                            if (tech.effects[j2] == "enableDepletedUranium")
                                                score += 3;
                                            if (tech.effects[j2] == "enableBattleSuit")
                                                score += 3;
                                            if (tech.effects[j2] == "enableCombatBoosters")
                                                score += 3;
                                            if (tech.effects[j2] == "enableGeneticEnhancementVis")
                                                score += 3;
                                            if (tech.effects[j2] == "enableEliteCrew")
                                                score += 3;
                                        }
                                    if (tech.weapons != null && tech.weapons.Count > 0)
                                        score += 3;

                                    if (tech.modules != null && tech.modules.Count > 0)
                                        score += 3;

                                    if (tech.infrastructure != null && tech.infrastructure.building != null)
                                    {
                                        if (tech.infrastructure.building.shipInFleetCombat != null && tech.infrastructure.building.shipInFleetCombat.Count > 0)
                                            score += 3;
                                        if (tech.infrastructure.building.weaponInFleetCombat != null)
                                            score += 3;
                                        if (tech.infrastructure.building.groundCombatBonus > 0)
                                            score += 3;
                                        if (tech.infrastructure.building.groundCombatTroops > 0)
                                            score += 3;
                                        if (tech.infrastructure.building.chanceOfDestroyBomb > 0)
                                            score += 3;
                                        if (tech.infrastructure.building.energyPer1BC > 0)
                                            score += (int)(1*30f);
                                    }
                                    if (tech.buildings != null && tech.buildings.Count > 0)
                                    {
                                        if (Building.Fetch(tech.buildings[0]).shipInFleetCombat != null && Building.Fetch(tech.buildings[0]).shipInFleetCombat.Count > 0)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).weaponInFleetCombat != null)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).groundCombatBonus > 0)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).groundCombatTroops > 0)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).chanceOfDestroyBomb > 0)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).energyPer1BC > 0)
                                            score += (int)(1 * 30f);
                                    }
                                }
                                if (personality == PlanetAI.PlanetAIPersonality.Intelligent)
                                {
                                    if (tech.effects != null)
                                        for (int j2 = 0; j2 < tech.effects.Count; j2++)
                                        {
                                            if (tech.effects[j2] == "enableResearchMuseums")
                                                score += 12;
                                            if (tech.effects[j2] == "enableArtifactDeposits")
                                                score += 12;
                                            if (tech.effects[j2] == "enableAstronomyResearch")
                                                score += 12;
                                            if (tech.effects[j2] == "enableGeneticEnhancementInt")
                                                score += 12;
                                            
                                        }
                                    if (tech.infrastructure != null && tech.infrastructure.building != null)
                                    {
                                        if (tech.infrastructure.building.researchPercentageBonus > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.researchPerTurn > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.researchPerK > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.chanceOfDestroyBomb > 0)
                                            score += 3;
                                    }
                                    if (tech.buildings != null && tech.buildings.Count > 0)
                                    {
                                        if (Building.Fetch(tech.buildings[0]).researchPercentageBonus > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).researchPerTurn > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).researchPerK > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).chanceOfDestroyBomb > 0)
                                            score += 3;
                                    }
                                }
                                if (personality == PlanetAI.PlanetAIPersonality.Industrial)
                                {
                                    if (tech.effects != null)
                                        for (int j2 = 0; j2 < tech.effects.Count; j2++)
                                        {
                                            if (tech.effects[j2] == "enableDoubleMetalStore")
                                                score += 12;
                                            if (tech.effects[j2] == "enableDeepCoreMining")
                                                score += 12;
                                            if (tech.effects[j2] == "enableShipyard50BuildRate")
                                                score += 12;
                                            if (tech.effects[j2] == "enableGeneticEnhancementHap")
                                                score += 12;
                                        }
                                    if (tech.infrastructure != null && tech.infrastructure.building != null)
                                    {
                                        if (tech.infrastructure.building.metalPerOreDeposit > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.metalPerTurn > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.metalPerThousandPop > 0)
                                            score += 6;
                                        if (tech.infrastructure.building.oreRefineryBonus > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.metalStorage > 0)
                                            score += 3;
                                        if (tech.infrastructure.building.metalPer1BC > 0)
                                            score += (int)(1 * 30f);
                                    }
                                    if (tech.buildings != null && tech.buildings.Count > 0)
                                    {
                                        if (Building.Fetch(tech.buildings[0]).metalPerOreDeposit > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).metalPerTurn > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).metalPerThousandPop > 0)
                                            score += 6;
                                        if (Building.Fetch(tech.buildings[0]).oreRefineryBonus > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).metalStorage > 0)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).metalPer1BC > 0)
                                            score += (int)(1 * 30f);
                                    }
                                }
                                if (personality == PlanetAI.PlanetAIPersonality.Agricultural)
                                {
                                    if (tech.effects != null)
                                        for (int j2 = 0; j2 < tech.effects.Count; j2++)
                                        {
                                            if (tech.effects[j2] == "enableSoilEnrichment")
                                                score += 12;
                                            if (tech.effects[j2] == "enableTerraformingSatellites")
                                                score += 12;
                                        }
                                    if (tech.infrastructure != null && tech.infrastructure.building != null)
                                    {
                                        if (tech.infrastructure.building.foodPerHex > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.foodPerTurn > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.farmBonus > 0)
                                            score += 12;
                                        if (tech.infrastructure.building.maxPopulation > 0)
                                            score += 6;
                                        if (tech.infrastructure.building.foodPer1BC > 0)
                                            score += (int)(12*0.5f);
                                        if (tech.infrastructure.building.hospitalIncrease > 0)
                                            score += 3;
                                        if (tech.infrastructure.building.securityIncrease > 0)
                                            score += 3;
                                    }

                                    if (tech.buildings != null && tech.buildings.Count > 0)
                                    {
                                        if (Building.Fetch(tech.buildings[0]).foodPerHex > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).foodPerTurn > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).farmBonus > 0)
                                            score += 12;
                                        if (Building.Fetch(tech.buildings[0]).maxPopulation > 0)
                                            score += 6;
                                        if (Building.Fetch(tech.buildings[0]).foodPer1BC > 0)
                                            score += 6;
                                        if (Building.Fetch(tech.buildings[0]).hospitalIncrease > 0)
                                            score += 3;
                                        if (Building.Fetch(tech.buildings[0]).securityIncrease > 0)
                                            score += 3;
                                    }
                                }

                                // A strictly greater score is required, so the first technology
                                // found keeps ties.
                                if (score <= bestScore)
                                    continue;

                                bestScore = score;
                                bestSoFar = tech;
                            }
                        }
                    }
                }
                if (bestSoFar != null)
                {
                    Level.races[racenum].currentResearchProject = bestSoFar;
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns true when the race holds fewer than 3 planets, or fewer than 75% of the average
        /// held by other living races, excluding the last race entry. Example: an average of 8
        /// gives a cutoff of 6, so 5 planets counts as smaller.
        /// </summary>
        private static bool IsOurEmpireSmallerThanAverage(int racenum)
        {
            if (planetsControlled == null || planetsControlled.Count == 0)
                return false;

            float averagePlanets = 0;
            int otherRaces = 0;

            for (int i = 0; i < races.Count - 1; i++)
            {
                if (races[i].eliminated)
                    continue;
                if (i == racenum)
                    continue;

                averagePlanets += planetsControlled[i].Count;
                otherRaces++;
            }

            // With no other living AI race, otherRaces is 0.
            averagePlanets /= otherRaces;

            if (planetsControlled[racenum].Count < 3 || (planetsControlled[racenum].Count < averagePlanets * 0.75f))
                return true;

            return false;
        }
        /// <summary>
        /// Returns true when the race holds more than 3 planets and more than 125% of the average
        /// of other living races. Example: an average of 8 gives a cutoff of 10, so 11 planets
        /// counts as larger.
        /// </summary>
        private static bool IsOurEmpireLargerThanAverage(int racenum)
        {
            if (planetsControlled == null || planetsControlled.Count == 0)
                return false;

            float averagePlanets = 0;
            int otherRaces = 0;

            for (int i = 0; i < races.Count - 1; i++)
            {
                if (races[i].eliminated)
                    continue;
                if (i == racenum)
                    continue;

                averagePlanets += planetsControlled[i].Count;
                otherRaces++;
            }

            averagePlanets /= otherRaces;

            if (planetsControlled[racenum].Count > 3 && (planetsControlled[racenum].Count > averagePlanets * 1.25f))
                return true;

            return false;
        }
        /// <summary>
        /// Returns true when no other living race, excluding the last entry, has a strictly higher
        /// militaryTotalScore, so ties count as largest. Returns false before the scores list
        /// exists.
        /// </summary>
        private static bool IsOurEmpireTheLargest(int racenum)
        {
            if (militaryTotalScore == null || militaryTotalScore.Count == 0)
                return false;

            int larger = 0;

            for (int i = 0; i < races.Count - 1; i++)
            {
                if (races[i].eliminated)
                    continue;

                if (i == racenum)
                    continue;

                if (militaryTotalScore[i] > militaryTotalScore[racenum])
                    larger++;
            }

            if (larger > 0)
                return false;

            return true;
        }
        /// <summary>
        /// Counts other living races with fewer planets and returns true only when there are none,
        /// so ties count as smallest.
        /// </summary>
        private static bool IsOurEmpireTheSmallest(int racenum)
        {
            if (planetsControlled == null || planetsControlled.Count == 0)
                return false;

            int larger = 0;

            for (int i = 0; i < races.Count - 1; i++)
            {
                if (races[i].eliminated)
                    continue;

                if (i == racenum)
                    continue;

                if (planetsControlled[i].Count < planetsControlled[racenum].Count)
                    larger++;
            }

            if (larger > 0)
                return false;

            return true;
        }


        /// <summary>
        /// Decides whether colonising is worthwhile. It returns true below 3 planets or below 75%
        /// of the average, and false above 3 planets and 130% of the average. Otherwise it returns
        /// true if any unowned explored target scores above 12, if candidates exist before first
        /// contact, or if every owned planet is full with at least five infrastructure items per
        /// colony.
        /// </summary>
        private bool EvaluateColonise()
        {
            float averagePlanets = 0;
            int otherRaces = 0;

            for (int i = 0; i < races.Count - 1; i++)
            {
                if (races[i].eliminated)
                    continue;
                if (i == racenum)
                    continue;

                averagePlanets += planetsControlled[i].Count;
                otherRaces++;
            }

            averagePlanets /= otherRaces;

            if (planetsControlled[racenum].Count < 3 || (planetsControlled[racenum].Count < averagePlanets * 0.75f))
                return true;

            if (planetsControlled[racenum].Count > 3 && (planetsControlled[racenum].Count > averagePlanets * 1.3f))
                return false;


            for (int k = 0; k < exploredGoodPlanets[racenum].Count; k++)
            {
                if (exploredGoodPlanets[racenum][k].owner >= 0)
                    continue;

                if (ScorePlanet(exploredGoodPlanets[racenum][k], races[racenum]) > 12)
                    return true;
            }

            if (exploredGoodPlanets[racenum].Count > 0 && !Level.races[racenum].madeFirstContact)
                return true;

            // aware of unexplored good planet, just not explored it.
            if (unexploredGoodPlanets[racenum].Count > 0 && !Level.races[racenum].madeFirstContact)
                return true;

            int numFull = 0;

            for (int j = 0; j < planetsControlled[racenum].Count; j++)
            {
                // A planet counts as full when it has all its colonies, is at least 75% populated,
                // and every colony has at least 5 infrastructure entries.
                if (planetsControlled[racenum][j].colonies.Count >= planetsControlled[racenum][j].maxColonies)
                {
                    if (planetsControlled[racenum][j].populationStored >= planetsControlled[racenum][j].populationStorage * 0.75f)
                    {
                        bool systemOkNow = true;
                        for (int k = 0; k < planetsControlled[racenum][j].colonies.Count; k++)
                        {
                            if (planetsControlled[racenum][j].colonies[k].infrastructure.Count < 5)
                                systemOkNow = false;
                        }

                        if (systemOkNow)
                            numFull++;
                    }
                }
            }

            if (numFull == planetsControlled[racenum].Count)
                return true;

            return false;
        }

        /// <summary>
        /// Builds a colonisation score from the planet's rolls, deposits and environment. The score
        /// is doubled for goal fit, wormholes and special resources, then adjusted when other races
        /// hold planets in the system. It reads race.galaxyAI.goal, so the race must still have an
        /// AI attached. Example: mineral 6 plus half of food 8 is 10, plus 8 for a perfect fit
        /// gives 18; Expand into a new system doubles it to 36, and a wormhole doubles it to 72.
        /// </summary>
        private int ScorePlanet(Planet planet, Race race)
        {
            // Uninhabitable planets, and deserts for Aquatic races, get -5000, far below any real
            // score, so they are never chosen.
            if (!TestHabitabilityOfPlanet(race, planet))
                return -5000;

            if (race.archetype == Race.Archetype.Aquatic && planet.environmentType == Planet.EnvironmentType.Desert)
                return -5000;

            float score = 0;

            score += planet.mineralRoll;

            // Robotic races skip the food term and get 6 extra on Ice worlds.
            if (race.archetype == Race.Archetype.Robotic && planet.environmentType == Planet.EnvironmentType.Ice)
                score += 6;

            if (race.archetype != Race.Archetype.Robotic)
                score += (planet.foodRoll) / 2;

            // Each deposit adds only the first branch it matches, from +1 for ruins and wrecks
            // down to +0.25 for crystals and vents. Strategic deposits add 2 only if no earlier
            // branch matched.
            for (int i = 0; i < planet.deposits.Count; i++)
            {
                if (planet.deposits[i].type == Deposit.DepositType.AncientRuins)
                    score += 1;
                else if (planet.deposits[i].type == Deposit.DepositType.CrashedShip)
                    score += 1;
                else if (planet.deposits[i].type == Deposit.DepositType.Crystals)
                    score += 0.25f;
                else if (planet.deposits[i].type == Deposit.DepositType.GeothermalVent)
                    score += 0.25f;
                else if (planet.deposits[i].type == Deposit.DepositType.GeothermalVent && (race.archetype == Race.Archetype.Robotic && !race.eatscoal))
                    score += 0.25f;
                else if (planet.deposits[i].type == Deposit.DepositType.GoldDeposits)
                    score += 0.5f;
                else if (planet.deposits[i].type == Deposit.DepositType.Uranium)
                    score += 0.5f;
                else if (planet.deposits[i].type == Deposit.DepositType.Coal && race.eatscoal)
                    score += 0.5f;
                else if (planet.deposits[i].strategic)
                    score += 2f;
            }

            // The race's first listed environment matching the planet adds 8.
            if (TestPerfectHabitabilityOfPlanet(race, planet))
                score += 8f;

            if (planet.environmentType == Planet.EnvironmentType.Barren)
                score -= 5f;

            if (planet.environmentType == Planet.EnvironmentType.Molten)
                score -= 5f;

            if (planet.environmentType == Planet.EnvironmentType.Toxic)
                score -= 5f;

            // Records whether this race already has a planet in the system, and whether any other
            // race does.
            bool anyPlanetsInSystemOwned = false;
            bool anyPlanetGood = false;
            for (int i = 0; i < planet.parentStar.planets.Count; i++)
            {
                if (planet.parentStar.planets[i].owner == race.number)
                {
                    anyPlanetsInSystemOwned = true;
                }
                else if (planet.parentStar.planets[i].owner >= 0)
                {
                    anyPlanetGood = true;
                }
            }

            // Expand doubles scores for systems where we own nothing; Consolidate doubles scores
            // for systems where we already own a planet.
            if (race.galaxyAI.goal == AIGoal.Expand && !anyPlanetsInSystemOwned)
            {
                score *= 2.0f;
            }
            else if (race.galaxyAI.goal == AIGoal.Consolidate && anyPlanetsInSystemOwned)
            {
                score *= 2.0f;
            }

            if (planet.parentStar.wormhole >= 0)
            {
                score *= 2.0f;
            }

            // Doubles the score when the star's special resource sits on this exact planet and is
            // one of the listed resource types.
            if (planet.parentStar.special != null && planet.parentStar.special.planet == planet.planetNumber && (planet.parentStar.special.type == Star.Special.SpecialType.AncientRuins || planet.parentStar.special.type == Star.Special.SpecialType.CoffeeDeposits || planet.parentStar.special.type == Star.Special.SpecialType.CrashedShips 
                || planet.parentStar.special.type == Star.Special.SpecialType.CrystalDeposits || planet.parentStar.special.type == Star.Special.SpecialType.GoldDeposits || 
                planet.parentStar.special.type == Star.Special.SpecialType.Helium3Deposits || planet.parentStar.special.type == Star.Special.SpecialType.NeodymiumDeposits || planet.parentStar.special.type == Star.Special.SpecialType.OsmiumDeposits))
            {
                score *= 2.0f;
            }

            // Applied after the multipliers, so this +2 or -5 is never doubled.
            if (anyPlanetGood)
            {
                if (race.diplomacy > 0 || race.leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
                {
                    score += 2;
                }
                else
                {
                    score -= 5;
                }
            }
            return (int)score;
        }

        /// <summary>
        /// Refreshes shared AI state for every race except the last entry. It first updates
        /// research totals, ship statistics and goals. It then rebuilds the planet, star and spy
        /// lists by scanning every planet of every star, and finally adds unvisited stars in sensor
        /// range as scouting targets.
        /// </summary>
        public static void EvaluateAllRaces(bool turnoverride)
        {
            if (!Level.races[Level.myRace].brokeWarpBarrier)
                return;

            // Build Military Lists
            for (int j = 0; j < races.Count - 1; j++)
            {
                // These calls still see the previous turn's planet lists and defense scores, which
                // are rebuilt only after this loop.
                totalRP[j] = races[j].totalRPInTechs();
                EvaluateShipsOwnedByRace(j);
                EvaluateGoal(j);
            }

            // New list objects replace the old ones, and each race's lists are appended in race
            // order, so index i in each list belongs to race i.
            friendliness = new List<int>();
            planetsControlled = new List<List<Planet>>();
            planetDefenseScore = new List<List<int>>();
            planetsVisited = new List<List<Planet>>();
            unexploredStars = new List<List<int>>();
            unexploredGoodPlanets = new List<List<Planet>>();
            exploredGoodPlanets = new List<List<Planet>>();
            starsOwned = new List<List<int>>();
            planetsShouldSendSpyTo = new List<List<Planet>>();


            // Find useful Planets
            for (int i = 0; i < races.Count - 1; i++)
            {
                //AI Colonies Behaviour
                List<Planet> planetsVisit = new List<Planet>();
                List<Planet> planetsControll = new List<Planet>();
                List<int> planetsDefScore = new List<int>();
                List<int> unexploreStar = new List<int>();
                List<Planet> unexploreGoodPlanet = new List<Planet>();
                List<Planet> exploreGoodPlanet = new List<Planet>();
                List<int> starOwned = new List<int>();
                List<Planet> spyTo = new List<Planet>();

                for (int j = 0; j < Level.galaxy.stars.Count; j++)
                {
                    for (int k = 0; k < Level.galaxy.stars[j].planets.Count; k++)
                    {
                        if (Level.galaxy.stars[j].planets[k].exists)
                        {
                            // A star counts as owned as soon as any one of its existing planets
                            // belongs to the race.
                            if (Level.galaxy.stars[j].planets[k].owner == i)
                            {
                                if (!starOwned.Contains(j))
                                    starOwned.Add(j);
                            }

                            if (Level.galaxy.stars[j].visited[i])
                            {
                                if (Level.galaxy.stars[j].planets[k].exists && Level.galaxy.stars[j].planets[k].owner >= 0 && Level.galaxy.stars[j].planets[k].owner != i)
                                {
                                    // Spy candidates must be foreign-owned, in a visited system,
                                    // and below the race's spy limit for this race. Any inbound
                                    // spy ship of ours to that star rules the planet out.
                                    if ((Level.races[i].spyLimit > 0) && (Level.galaxy.stars[j].planets[k].spiesInstalled[i] == null || Level.galaxy.stars[j].planets[k].spiesInstalled[i].Count < Level.races[i].spyLimit))
                                    {
                                        bool alreadyutilised = false;
                                        bool alreadyutilisedByUs = false;
                                        for (int l = 0; l < Level.fleets.Count; l++)
                                        {
                                            if (Level.fleets[l].moving && Level.fleets[l].destinationStar == j)
                                            {
                                                for (int m = 0; m < Level.fleets[l].ships.Count; m++)
                                                {
                                                    if (Level.fleets[l].ships[m].spyOnArrival)
                                                    {
                                                        alreadyutilised = true;
                                                        if (Level.fleets[l].owner == i)
                                                            alreadyutilisedByUs = true;
                                                    }
                                                }
                                            }
                                        }
                                        // ShouldWeSendSpyToPlanet makes the final call using
                                        // alliances, favour, mission locks and the Conquer goal.
                                        if (ShouldWeSendSpyToPlanet(i, Level.galaxy.stars[j].planets[k]) && !alreadyutilisedByUs)
                                            spyTo.Add(Level.galaxy.stars[j].planets[k]);
                                    }
                                }
                                // Colonisation candidates must be unowned, existing, in a visited
                                // system and habitable for the race.
                                if (Level.galaxy.stars[j].visited[i] && Level.galaxy.stars[j].planets[k].exists && Level.galaxy.stars[j].planets[k].owner < 0)
                                {
                                    //now test habitability
                                    Race myRace = Level.races[i];
                                    Planet planet = Level.galaxy.stars[j].planets[k];
                                    bool habitable = TestHabitabilityOfPlanet(myRace, planet);
                                    if (habitable)
                                    {
                                        // Marks the star as already receiving a survey ship, from
                                        // any owner or from this race, among moving fleets bound
                                        // for it.
                                        bool alreadyutilised = false;
                                        bool alreadyutilisedByUs = false;
                                        for (int l = 0; l < Level.fleets.Count; l++)
                                        {
                                            if (Level.fleets[l].moving && Level.fleets[l].destinationStar == j)
                                            {
                                                for (int m = 0; m < Level.fleets[l].ships.Count; m++)
                                                {
                                                    if (Level.fleets[l].ships[m].scanOnArrival)
                                                    {
                                                        alreadyutilised = true;
                                                        if (Level.fleets[l].owner == i)
                                                            alreadyutilisedByUs = true;
                                                    }                                                       
                                                }
                                            }
                                        }

                                        // Any moving fleet of any owner carrying a
                                        // colonise-on-arrival ship to this star removes its
                                        // planets from both candidate lists.
                                        bool alreadyOccupated = false;
                                        bool alreadyOccupatedByUs = false;
                                        for (int l = 0; l < Level.fleets.Count; l++)
                                        {
                                            if (Level.fleets[l].moving && Level.fleets[l].destinationStar == j)
                                            {
                                                for (int m = 0; m < Level.fleets[l].ships.Count; m++)
                                                {
                                                    if (Level.fleets[l].ships[m].coloniseOnArrival)
                                                    {
                                                        alreadyOccupated = true;
                                                        if (Level.fleets[l].owner == i)
                                                            alreadyOccupatedByUs = true;
                                                    }
                                                }
                                            }
                                        }
                                        // A claim on the star by another race excludes its
                                        // planets, unless the race ignores claims. Races that
                                        // ignore half of claims get a new 50% roll per planet on
                                        // every evaluation.
                                        bool willBeCovered = false;
                                        if (Level.galaxy.stars[j].starClaim >= 0 && Level.galaxy.stars[j].starClaim != i)
                                            willBeCovered = true;
                                        if (willBeCovered && Level.races[i].AIIgnoresTerritorialClaims)
                                            willBeCovered = false;
                                        if (willBeCovered && Level.races[i].AIIgnoresHalfTerritorialClaims)
                                        {
                                            if (Shared.random.NextDouble() < 0.5)
                                                willBeCovered = false;
                                        }

                                        if (!willBeCovered)
                                        {
                                            if (Level.galaxy.stars[j].planets[k].explorationPercentage != null)
                                            {
                                                // Below half explored, with no survey ship in orbit,
                                                // no colonies and nothing already inbound, the
                                                // planet becomes a survey target.
                                                if (Level.galaxy.stars[j].planets[k].explorationPercentage[i] < 0.5f)
                                                {
                                                    if (Level.galaxy.stars[j].planets[k].surveyShipInOrbit == null)
                                                    {
                                                        if (Level.galaxy.stars[j].planets[k].colonies == null || Level.galaxy.stars[j].planets[k].colonies.Count == 0)
                                                        {
                                                            if (!alreadyOccupated && !alreadyutilisedByUs)
                                                                unexploreGoodPlanet.Add(Level.galaxy.stars[j].planets[k]);
                                                        }
                                                    }
                                                }

                                                if (Level.galaxy.stars[j].planets[k].explorationPercentage != null)
                                                {
                                                    // At half explored or more, with no colonies and no
                                                    // colony ship inbound, the planet becomes a colony
                                                    // target. The explored and unexplored cases cannot
                                                    // both apply to one planet.
                                                    if (Level.galaxy.stars[j].planets[k].explorationPercentage[i] >= 0.5f)
                                                    {
                                                        if (Level.galaxy.stars[j].planets[k].colonies == null || Level.galaxy.stars[j].planets[k].colonies.Count == 0)
                                                        {
                                                            if (!alreadyOccupated)
                                                                exploreGoodPlanet.Add(Level.galaxy.stars[j].planets[k]);
                                                        }
                                                    }
                                                }

                                                
                                            }
                                        }
                                    }
                                }
                            }

                            if (Level.galaxy.stars[j].visited[i])
                                planetsVisit.Add(Level.galaxy.stars[j].planets[k]);//used only by the UI

                            if (Level.galaxy.stars[j].planets[k].owner == i)
                            {
                                planetsControll.Add(Level.galaxy.stars[j].planets[k]);

                                // Defense sums, over every building in every colony, 3 × weapon
                                // damage, 3 × shield block, and the MilitaryScore of each
                                // fleet-combat ship design. Example: a weapon of damage 10 and a
                                // shield block of 5 give 30 + 15 = 45.
                                int def = 0; // calculates def statistic!
                                for (int l = 0; l < Level.galaxy.stars[j].planets[k].colonies.Count; l++)
                                {
                                    List<Building> blist = Level.galaxy.stars[j].planets[k].colonies[l].BuildingList(true,true);
                                    for (int m = 0; m < blist.Count; m++)
                                    {
                                        if (blist[m].weaponInFleetCombat != null && blist[m].weaponInFleetCombat.Length > 0)
                                        {
                                            Weapon w = Weapon.Fetch(blist[m].weaponInFleetCombat, Level.races[i],Ship.ShipClass.Structure);
                                            // Ground cannons are scored as the race's Best Beam
                                            // cruiser weapon instead of their structure weapon.
                                            if (blist[m].weaponInFleetCombat.ToLowerInvariant() == "ground cannon")
                                                w = Weapon.Fetch("Best Beam", Level.races[i], Ship.ShipClass.Cruiser);
                                                
                                            def += (int)(w.damage * 3);
                                        }

                                        if (blist[m].shieldBlock > 0)
                                        {
                                            def += (int)((blist[m].shieldBlock) * 3f);
                                        }
                                        
                                        //right now this only counts your actual military buildings.
                                        //additional defensive boosts that some building grant will have to hijack something similar to this
                                        //but targeting some other allocated unused stat.
                                        if (blist[m].shipInFleetCombat != null && blist[m].shipInFleetCombat.Count > 0)
                                        {
                                            for (int n = 0; n < blist[m].shipInFleetCombat.Count; n++)
                                            {
                                                int race = Level.galaxy.stars[j].planets[k].owner;
                                                // Ship designs come from the building's original
                                                // owner when one is recorded, otherwise from the
                                                // planet's owner.
                                                if (blist[m].originalOwner >= 0)
                                                    race = blist[m].originalOwner;

                                                Ship s = Level.races[race].FindShipDesign(blist[m].shipInFleetCombat[n]);
                                                def += s.MilitaryScore();
                                            }
                                        }
                                    }
                                }

                                planetsDefScore.Add(def);
                            }
                        }
                    }
                }


                // STAR SEEN SYSTEM
                // Now deal with the problem of stars that are within sensor range of shared fleets – those are visisted stars.


                List<int> starsInRange = new List<int>();
                List<int> starsInDeepRange = new List<int>();

                // Fills starsInRange with stars within this race's sensor range; only the first
                // list is used here.
                GalaxyScreen.instance.WorkOutStarsWithinSensorRange(i, starsInRange, starsInDeepRange);

                // Stars in range that the race has not visited become scouting targets.
                for (int j = 0; j < starsInRange.Count; j++)
                {
                    if (!Level.galaxy.stars[starsInRange[j]].visited[i])
                        unexploreStar.Add(starsInRange[j]);
                }

                planetsVisited.Add(planetsVisit);
                planetsControlled.Add(planetsControll);
                planetDefenseScore.Add(planetsDefScore);
                unexploredStars.Add(unexploreStar);
                unexploredGoodPlanets.Add(unexploreGoodPlanet);
                exploredGoodPlanets.Add(exploreGoodPlanet);
                starsOwned.Add(starOwned);
                planetsShouldSendSpyTo.Add(spyTo);
            }

            lastEvaluatedTurn = Level.turn;
        }
        /// <summary>
        /// Unowned planets are never spy targets. An owned planet is excluded if its owner is
        /// allied, regarded with favour above 90, or under a spy-mission lock, but a Conquer goal
        /// overrides all three exclusions.
        /// </summary>
        private static bool ShouldWeSendSpyToPlanet(int raceID, Planet planet)
        {
            Race race = Level.races[raceID];
            bool wannaSee = true;
            if (planet.owner >= 0)
            {
                if (Level.RacesHaveAlliance(race.number, planet.owner))
                    wannaSee = false;

                if (race.favour[planet.owner] > 90)
                    wannaSee = false;

                if (race.spyMissionLock != null && race.spyMissionLock[planet.owner] > 0)
                    wannaSee = false;

                if (race.galaxyAI != null && race.galaxyAI.goal == AIGoal.Conquer)
                    wannaSee = true;
            }
            else
                wannaSee = false;
            return wannaSee;
        }
        #region evaluations
        /// <summary>
        /// Recounts a race's ships by role across every fleet it owns and stores the results in its
        /// slots. It then adds the average planet defense to the fleet score and derives one war
        /// threshold per race. This writes by index, so Initialise must already have sized the
        /// lists.
        /// </summary>
        private static void EvaluateShipsOwnedByRace(int i)
        {
            int fleetScore = 0;
            int numOfColonyShips = 0;
            int numOfScoutShips = 0;
            int numOfSurveyShips = 0;
            int numOfBomberShips = 0;
            int numOfTroopShips = 0;
            int numOfSpyShips = 0;

            List<Ship> scout = new List<Ship>();
            List<Fleet> scoutFleet = new List<Fleet>();

            List<Ship> myships = new List<Ship>();

            for (int j = 0; j < Level.fleets.Count; j++)
            {
                if (Level.fleets[j].owner == i)
                {
                    for (int k = 0; k < Level.fleets[j].ships.Count; k++)
                    {
                        myships.Add(Level.fleets[j].ships[k]);

                        // Every ship adds its MilitaryScore, whatever its role.
                        fleetScore += Level.fleets[j].ships[k].MilitaryScore();

                        if (Level.fleets[j].ships[k].IsSurveyShip())
                            numOfSurveyShips++;
                        if (Level.fleets[j].ships[k].IsColonyShip())
                            numOfColonyShips++;
                        if (Level.fleets[j].ships[k].IsSpyShip())
                            numOfSpyShips++;
                        if (Level.fleets[j].ships[k].IsScout())
                        {
                            scout.Add(Level.fleets[j].ships[k]);
                            scoutFleet.Add(Level.fleets[j]);
                            numOfScoutShips++;
                        }
                        // A ship counted as a bomber is not also counted as a troop ship.
                        if (Level.fleets[j].ships[k].IsBomber())
                        {
                            numOfBomberShips++;
                        }
						else if (Level.fleets[j].ships[k].IsTroop())
						{
						    numOfTroopShips++;
						}
                    }
                }
            }

            shipsOwned[i] = myships;
            militaryFleetStrengthScore[i] = fleetScore;
            numberOfColonyShips[i] = numOfColonyShips;
            scouts[i] = scout;
            scoutsFleet[i] = scoutFleet;
            numberOfSurveyShips[i] = numOfSurveyShips;
            numberOfScoutShips[i] = numOfScoutShips;
            numberOfBomberShips[i] = numOfBomberShips;
			numberOfTroopShips[i] = numOfTroopShips;

            numberOfSpyShips[i] = numOfSpyShips;

            // Averages planetDefenseScore for this race; with no planets the defense stays 0.
            float defenseScore = 0;
            if (planetDefenseScore != null && planetDefenseScore.Count > 0)
            {
                for (int j = 0; j < planetDefenseScore[i].Count; j++)
                {
                    defenseScore += planetDefenseScore[i][j];
                }
                if (planetDefenseScore[i].Count > 0)
                    defenseScore /= planetDefenseScore[i].Count;
            }

            militaryAveragePlanetScore[i] = (int)defenseScore;

            // Example: fleet score 500 plus average defense 100 gives a total of 600.
            militaryTotalScore[i] = (int)(militaryFleetStrengthScore[i] + defenseScore);

            // The divisor defaults to 3. Military leaders use 2, Erratic leaders a random value in
            // [2, 3), and Agricultural leaders 3.5.
            float stalemateThreshhold = 3.0f;
            if (Level.races[i].leader.personality == PlanetAI.PlanetAIPersonality.Military)
                stalemateThreshhold = 2.0f;
            if (Level.races[i].leader.personality == PlanetAI.PlanetAIPersonality.Erratic)
                stalemateThreshhold = 2.0f + (float)Shared.random.NextDouble();
            if (Level.races[i].leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
                stalemateThreshhold = 3.5f;

            // An alliance doubles the divisor and a peace treaty adds 1. Hard multiplies all three
            // divisors by 0.75 and Impossible by 0.55.
            float friendlyThreshhold = stalemateThreshhold *2.0f;
            float currentTreaty = stalemateThreshhold +1 ;
            if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
            {
                stalemateThreshhold *= 0.75f;
                currentTreaty *= 0.75f;
                friendlyThreshhold *= 0.75f;
            }
            else if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
            {
                stalemateThreshhold *= 0.55f;
                currentTreaty *= 0.55f;
                friendlyThreshhold *= 0.55f;
            }

            // One threshold per race index, including this race itself. Example: a total of 600
            // with the default divisors gives 200 with no treaty, 150 under peace and 100 under an
            // alliance; on Hard, 600 / 2.25 gives 266 with no treaty.
            List<int> thresholds = new List<int>();
            for (int j = 0; j < militaryFleetStrengthScore.Count; j++)
            {
                // An alliance takes precedence over a peace treaty when both are present.
                List<Diplomacy.Treaty> treatiesSwapped = Level.WorkOutTreatiesBetweenTwoRaces(i, j);
                bool peaceTreaty = false;
                bool alliance = false;

                for (int k = 0; k < treatiesSwapped.Count; k++)
                {
                    if (treatiesSwapped[k].type == Diplomacy.Treaty.TreatyType.Alliance)
                        alliance = true;

                    if (treatiesSwapped[k].type == Diplomacy.Treaty.TreatyType.Peace)
                        peaceTreaty = true;
                }
                float treatyModiefier = stalemateThreshhold;
                if (alliance)
                    treatyModiefier = friendlyThreshhold;
                else if (peaceTreaty)
                    treatyModiefier = currentTreaty;


                thresholds.Add((int)((float)(militaryFleetStrengthScore[i] + defenseScore) / treatyModiefier));
            }
            militaryWarThresholds[i] = thresholds;
        }
        #endregion

        /// <summary>
        /// Barren, Molten and Toxic planets fit only races that list that exact environment.
        /// Desert, Terran, Ice, Gaia, Ocean, Swamp, Arid and Tundra planets fit any race that lists
        /// Desert, Terran, Ocean or Ice. Example: a race listing Ocean fits a Swamp world, while a
        /// race listing only Barren does not fit a Terran one.
        /// </summary>
        public static bool TestHabitabilityOfPlanet(Race race, Planet planet)
        {
            bool goodfit = false;

            for (int o = 0; o < race.environmentsCanPlaceColonyIn.Count; o++)
            {
                if (race.environmentsCanPlaceColonyIn[o] == Planet.EnvironmentType.Barren && planet.environmentType == Planet.EnvironmentType.Barren)
                    goodfit = true;
                if (race.environmentsCanPlaceColonyIn[o] == Planet.EnvironmentType.Molten && planet.environmentType == Planet.EnvironmentType.Molten)
                    goodfit = true;
                if (race.environmentsCanPlaceColonyIn[o] == Planet.EnvironmentType.Toxic && planet.environmentType == Planet.EnvironmentType.Toxic)
                    goodfit = true;
                if (planet.environmentType == Planet.EnvironmentType.Desert || planet.environmentType == Planet.EnvironmentType.Terran || planet.environmentType == Planet.EnvironmentType.Ice 
                    || planet.environmentType == Planet.EnvironmentType.Gaia || planet.environmentType == Planet.EnvironmentType.Ocean 
                    || planet.environmentType == Planet.EnvironmentType.Swamp || planet.environmentType == Planet.EnvironmentType.Arid || planet.environmentType == Planet.EnvironmentType.Tundra)
                    if (race.environmentsCanPlaceColonyIn[o] == Planet.EnvironmentType.Desert || race.environmentsCanPlaceColonyIn[o] == Planet.EnvironmentType.Terran || race.environmentsCanPlaceColonyIn[o] == Planet.EnvironmentType.Ocean || race.environmentsCanPlaceColonyIn[o]== Planet.EnvironmentType.Ice)
                        goodfit = true;

            }

            return goodfit;
        }
        /// <summary>
        /// Applies the same rules using only the race's first listed environment. The list must
        /// therefore have at least one entry, or the index throws.
        /// </summary>
        public static bool TestPerfectHabitabilityOfPlanet(Race race, Planet planet)
        {
            bool goodfit = false;
            if (race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Barren && planet.environmentType == Planet.EnvironmentType.Barren)
                goodfit = true;
            if (race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Molten && planet.environmentType == Planet.EnvironmentType.Molten)
                goodfit = true;
            if (race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Toxic && planet.environmentType == Planet.EnvironmentType.Toxic)
                goodfit = true;
            if (planet.environmentType == Planet.EnvironmentType.Desert || planet.environmentType == Planet.EnvironmentType.Terran || planet.environmentType == Planet.EnvironmentType.Ice
                    || planet.environmentType == Planet.EnvironmentType.Gaia || planet.environmentType == Planet.EnvironmentType.Ocean
                    || planet.environmentType == Planet.EnvironmentType.Swamp || planet.environmentType == Planet.EnvironmentType.Arid || planet.environmentType == Planet.EnvironmentType.Tundra)
                if (race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Desert || race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Terran || race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ocean || race.environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ice)            
                    goodfit = true;
            return goodfit;
        }

    }

}
