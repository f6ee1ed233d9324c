/*
 * Runs an automated governor for one owned planet. SetPlanet binds the planet and seeds the
 * city-specialisation tables. UpdateCommandList rebuilds scored candidate lists of infrastructure
 * placements (farm, power, money, heatsink, morale and general), each sorted best first. TakeTurn,
 * run once per turn, first does upkeep through Maintenance and then commits at most one new
 * placement, chosen by a fixed need-based priority. City siting is a separate chain:
 * WorkOutCityableHexes scores free hexes per specialisation, SubtractCityDist penalises hexes near
 * existing cities, ReScoreCitySpecialisations ranks which kind of city to found, and
 * BuildCityActions turns the winning blueprint into city actions. The planet reference and every
 * candidate list are NonSerialized, so after loading, SetPlanet (the only shown setter of planet)
 * must run before TakeTurn.
 */
using System;
using System.Collections.Generic;


namespace Predestination
{
	/// <summary>
	/// Only the public tuning fields, banCities, the road-cost fields, colonyList and the two mode
	/// flags survive serialisation; the planet, every action list and every score cache are
	/// NonSerialized and are rebuilt through SetPlanet and UpdateCommandList.
	/// </summary>
	[Serializable] public class PlanetAI
	{
		/// <summary>
		/// Caps the infrastructure count that keeps maintenance mode on in TakeTurn, through
		/// Math.Min with maxColonies * 6. With 1000, the per-planet figure is the one that binds
		/// until a planet allows 167 or more cities, since 167 * 6 = 1002.
		/// </summary>
		public int maxInfsToCareAbout = 1000; 

		/// <summary>
		/// Parameterless constructor, kept private; it leaves difficulty, personality and
		/// specialisation at their first enum values (Easy, Military, Military).
		/// </summary>
		private PlanetAI ()
		{
		}

		/// <summary>
		/// Stores the three settings that steer scoring. Difficulty sets the metal top-up in
		/// TakeTurn. Specialisation adds score bonuses for matching cities and buildings. Of the
		/// personalities, only the race leader's Military value is tested in this class.
		/// </summary>
		public PlanetAI (PlanetAIDifficulty AIDifficulty, PlanetAIPersonality AIPersonality, PlanetAISpecialisation planetSpecialisation)
		{ 
			difficulty=AIDifficulty;
			personality=AIPersonality;
			specialisation = planetSpecialisation;
			maxInfsToCareAbout = 1000;
		}  


		/// <summary>
		/// Binds the governor to a planet and resets its city tables. A planet with owner below 0
		/// is ignored outright, so every field keeps its previous value, including a null planet on
		/// a fresh governor.
		/// </summary>
		public void SetPlanet (Planet planet)
		{
			if (planet.owner < 0) {
				return;
			}
			this.planet = planet;
			// citySpecialisations and citySpecialisationScores are filled in the same enum order
			// and must stay index-aligned: BuildCityActions sorts them as a pair, and the
			// hex-score lists are indexed by the same positions. The starting score of -10000
			// stands until ReScoreCitySpecialisations runs.
			citySpecialisations = new List <Colony.ColonySpecialisation> ();
			citySpecialisationScores = new List <int> ();
			foreach (Colony.ColonySpecialisation cs in Enum.GetValues(typeof (Colony.ColonySpecialisation))) {
				citySpecialisations.Add (cs);
				citySpecialisationScores.Add (-10000);
			}
			// Snapshot of the colonies' square indices; TakeTurn compares it with the current
			// colonies to notice a city gained or lost and then rebuilds the command list.
			colonyList = new List<int> ();
			for (int i = 0; i < planet.colonies.Count; i++) {
				colonyList.Add (planet.colonies [i].sq);
			}
			// reserve some metal for maintenance
			planet.metalReserved = 300;
			// In maintenance mode the candidate lists and cityable hexes are not built here. They
			// stay as they were (null on a fresh governor) until UpdateCommandList or
			// WorkOutCityableHexes runs elsewhere.
			if (maintenanceMode) {
				return;
			}

			// Order matters: UpdateCommandList calls FindInfrastructureAndRoadsEtc, which fills
			// foodInfs, and WorkOutCityableHexes reads foodInfs to collect the environments that
			// farming cities should sit near.
			UpdateCommandList ();
			WorkOutCityableHexes ();
		}



		/// <summary>
		/// Discards and rebuilds all six infrastructure candidate lists. It also empties
		/// cityActions, which only BuildCityActions refills. Callers that need city candidates must
		/// therefore call BuildCityActions afterwards, as TakeTurn and ExecuteAction do.
		/// </summary>
		public void UpdateCommandList ()
		{
			// Stats are refreshed before the scans because the scorers and
			// FindViableHexesForInfrastructure read current production, deposits and
			// infrastructure.
			planet.UpdateStats (true);
			actions = new List <AIAction> ();
			farmActions = new List <AIAction> ();
			powerActions = new List <AIAction> ();
			cityActions = new List <AIAction> ();
			moneyActions = new List <AIAction> ();
			moraleActions = new List<AIAction> ();
			heatsinkActions = new List<AIAction> ();
			// FindInfrastructureAndRoadsEtc must run first. It picks the tech buildings (foodInfs,
			// powerInfs, moneyInf, refinery and the others) and the best road type and costs that
			// the two builders and IsActionAffordable use.
			FindInfrastructureAndRoadsEtc ();
			BuildPriorityActions ();
			BuildInfrastructureActions ();

			// Every list is already sorted by descending score, so trimming to 100 keeps the best
			// 100. For example, 130 farm actions lose indices 100 to 129, which is 30 entries.
			int howManyActionsWeWantToConsider = 100;
			if (actions.Count > howManyActionsWeWantToConsider) {
				actions.RemoveRange(howManyActionsWeWantToConsider, actions.Count - howManyActionsWeWantToConsider);
			}
			if (farmActions.Count > howManyActionsWeWantToConsider) {
				farmActions.RemoveRange(howManyActionsWeWantToConsider, farmActions.Count - howManyActionsWeWantToConsider);
			}
			if (powerActions.Count > howManyActionsWeWantToConsider) {
				powerActions.RemoveRange(howManyActionsWeWantToConsider, powerActions.Count - howManyActionsWeWantToConsider);
			}
			if (moneyActions.Count > howManyActionsWeWantToConsider) {
				moneyActions.RemoveRange (howManyActionsWeWantToConsider, moneyActions.Count - howManyActionsWeWantToConsider);
			}
			if (moraleActions.Count > howManyActionsWeWantToConsider) {
				moraleActions.RemoveRange (howManyActionsWeWantToConsider, moraleActions.Count - howManyActionsWeWantToConsider);
			}
			if (cityActions.Count > howManyActionsWeWantToConsider) {
				cityActions.RemoveRange (howManyActionsWeWantToConsider, cityActions.Count - howManyActionsWeWantToConsider);
			}
			if (heatsinkActions.Count > howManyActionsWeWantToConsider) {
				heatsinkActions.RemoveRange (howManyActionsWeWantToConsider, heatsinkActions.Count - howManyActionsWeWantToConsider);
			}
			// Closes the refresh with UpdateStats(false), the same form TakeTurn uses before
			// reading the metal production it compares against the difficulty top-up.
			planet.UpdateStats (false);
		}



		/// <summary>
		/// One governor turn. In order, it skips contested planets, disowns empty ones, runs
		/// Maintenance, and (outside maintenance mode) works out needs for food, power, money and
		/// morale. It then tries one action list by priority, may found a new city, and finally
		/// decides whether to enter or leave maintenance mode. ignoreStaff skips the worker checks,
		/// both here and in IsActionAffordable.
		/// </summary>
		public void TakeTurn (bool ignoreStaff)
		{

			// A contested planet gets no upkeep, no building and no change to maintenance mode
			// this turn.
			if (planet.contested) {
				return;
			}


			// With no colonies left, the planet is disowned and the turn ends before any stats or
			// lists are touched.
			if (planet.colonies.Count == 0) {
				planet.Disown ();
				return;
			}

			// Metal production is read after UpdateStats(false) and before the later refreshes, so
			// the difficulty top-up below compares against this figure and not against figures
			// changed by Maintenance.
			planet.UpdateStats (false);
			int oldMetalProduction = planet.metalProduced;
			planet.UpdateStats (true);
			planet.UpdateStats (true);
			// Maintenance can demolish, replace or add infrastructure, or disown the planet; the
			// refreshes after it pick up those changes.
			Maintenance ();
				
			// keep the stats current so the user can see them even when the ai is managing the planet
			planet.UpdateStats (true);
			planet.UpdateStats (true);

			// planetBombed is set outside this class. It forces a list rebuild and pulls the
			// planet out of maintenance mode, and it is cleared so the rebuild happens once per
			// bombing.
			if (planetBombed) {
				UpdateCommandList ();
				maintenanceMode = false;
				planetBombed = false;
			}



			if (maintenanceMode == false) {

				// Sets the metal reserve for this turn from the current reserve and storage
				// capacity. With metalReserved 300 and metalStorage 500, 500 < 600 sets the
				// reserve to 0; with metalStorage 800, it is set to 1000.
				if (planet.metalStorage < planet.metalReserved*2) {
					planet.metalReserved = 0;
				} else {
					planet.metalReserved = 1000;
				}

				// are we building something?

				bool buildSomething = false;
				// Looks for any colony building hex holding a building that is not paid for. If
				// one exists, the turn ends at the check after Explore, so no new infrastructure
				// is started while a colony building is still being paid for.
				for (int i = 0; i < planet.colonies.Count; i++) {
					for (int bh = 0; bh < planet.colonies[i].buildingHexes.Length; bh++) {
						if (planet.colonies[i].buildingHexes[bh].building != null) {
							if (!planet.colonies [i].buildingHexes [bh].building.paidFor) {
								buildSomething = true;
							}
						}
					}
				}


				// The difficulty picks a flat metal grant. It is added to metalStored only when
				// last turn's production was below that same amount. For example, on Hard with 40
				// metal produced, 40 < 50 adds 50.
				int amountToLoad10 = 0;
				if (difficulty == PlanetAIDifficulty.Easy) {
					amountToLoad10 = 25;
				}
				if (difficulty == PlanetAIDifficulty.Normal) {
					amountToLoad10 = 34;
				}
				if (difficulty == PlanetAIDifficulty.Hard) {
					amountToLoad10 = 50;
				}
				if (difficulty == PlanetAIDifficulty.Impossible) {
					amountToLoad10 = 75;
				}
				// oldMetalProduction was captured before Maintenance; a planet with no difficulty
				// match keeps amountToLoad10 at 0 and never gets the grant.
				if (oldMetalProduction < amountToLoad10) {

					planet.metalStored += amountToLoad10;
				}

				// Explore has an empty body, so this call has no effect.
				Explore ();

				// Ends the turn while a colony building is unpaid, after the stats refresh, so
				// none of the need checks or actions below run.
				if (buildSomething == true) {
					planet.UpdateStats ();
					return;
					} 
				// evaluate food situation

				int amountToPlan = planet.foodProduced + planet.foodImported - planet.foodExported - planet.populationStored;
				bool needFarm = (planet.foodProduced + planet.foodImported - planet.foodExported - planet.populationStorage < 0);
				// A throwaway fish deposit is built only to read the default fish depletionRate,
				// which is used below as the growth per fish deposit.
				Deposit fish = new Deposit (Deposit.DepositType.Fish, 0, null, null);
				int fishGrowRatePerDeposit = fish.depletionRate;
				// Away from the homeworld, and unless staff is ignored, expected fish growth is
				// added to the plan. For each fish-growing building, the code counts territory
				// hexes of its grow environment, subtracts deposits already connected, and
				// multiplies by the per-deposit rate. For example, 4 matching hexes and 1
				// connected deposit at rate 20 add 60, and 60 / 5 = 12 goes into amountToPlan.
				if (ignoreStaff == false && planet.Homeworld == false) {
					int tempVal = 0;
					foreach (Infrastructure fisher in planet.infrastructure) {
						if (fisher.building.growDeposit == Deposit.DepositType.Fish) {
							int tempInt = 0;
							for (int i = 0; i < fisher.territory.Count; i++) {
								if (planet.map [fisher.territory [i]].environment == fisher.building.growDepositEnv) {
									tempInt++;
								}
							}
							tempVal += fishGrowRatePerDeposit * (tempInt - fisher.depositsConnected.Count);
						}
					}
					amountToPlan += tempVal / 5;
					// Replaces the capacity-based test: a farm is needed when the plan is
					// negative, or when it is under 1000 while at least 1000 population slots are
					// free. For example, storage 3000, 1500 stored and a plan of 800 gives true.
					needFarm = (amountToPlan < 0 || ( amountToPlan < 1000 && planet.populationStorage - planet.populationStored > 999));
				}

				// evaluate power situation

				bool needPower = planet.energyProduced + planet.energyImported - planet.energyExported - planet.energyUsed < 0;


				// money here
				bool needMoney = (planet.tax - planet.upkeep < 0 && moneyInf != null);

				// needMorale is only evaluated when a morale building exists. It sums
				// moraleIncrease over all infrastructure plus the permanent bonus, and subtracts
				// 40 on a conquered, untraded planet when the race lacks conquer morale.
				bool needMorale = false;
				if (moraleInf != null) {
					int tempVal = 0;
					for (int i = 0; i < planet.infrastructure.Count; i++) {
						tempVal += planet.infrastructure [i].building.moraleIncrease;
					}
					tempVal += planet.permanentBonusMorale;
					if (Level.races [planet.owner].enableConquerMorale == false) {
						if (planet.owner != planet.originalOwner && planet.traded == false) {
							tempVal -= 40;
						}
					}
					// Buildings still needed to reach 30 morale, truncated. With a total of 10 and
					// 8 per building, (30 - 10) / 8 = 2.5 becomes 2, so needMorale is true.
					// moraleInf was chosen for moraleIncrease > 0, so the divisor is never zero.
					int amountToAdd = (int)(((30 - tempVal) / (float)moraleInf.building.moraleIncrease));
					if (amountToAdd > 0) {
						needMorale = true;
					}
				}
				// The list is rebuilt when any list is null (a fresh or reloaded governor, or
				// SetPlanet in maintenance mode), when all main lists are empty, when a needed
				// category has no candidates, or when the general list is empty and neither food
				// nor power is needed.
				if (actions == null || farmActions == null || powerActions == null || cityActions == null) {
					UpdateCommandList ();
				} else if (actions.Count==0 && farmActions.Count==0 && powerActions.Count==0 && cityActions.Count==0) {
					UpdateCommandList (); // this will need to be the only action for very underdeveloped planets, let's jump to it
				} else if (farmActions.Count == 0 && needFarm || powerActions.Count == 0 && needPower || moneyActions.Count == 0 && needMoney || (moraleActions.Count == 0 && needMorale)) {
					UpdateCommandList ();
				} else if (actions.Count == 0 && needFarm == false && needPower == false) {
					UpdateCommandList ();
				}

				// Rechecked because earlier steps in this turn (Maintenance, rebuilds) can leave
				// the planet without colonies.
				if (planet.colonies.Count == 0) {
					planet.Disown ();
					return;
				}
				// A freshly researched tech may unlock new buildings, so the lists are rebuilt.
				// Otherwise a rebuild happens only if the set of colony squares changed.
				if (Level.races [planet.owner].justResearched != null) {
					UpdateCommandList ();
				} else {
					// rebuild the command list if the set of colonies has changed
					bool needUpdateCmndList = false;
					// The current and stored square sets are compared in both directions, so a
					// lost city and a new city both trigger a rebuild. colonyList is only
					// refreshed in this branch, not in the justResearched branch.
					List<int> tempList = new List<int> ();
					for (int i = 0; i < planet.colonies.Count; i++) {
						tempList.Add (planet.colonies [i].sq);
					}
					for (int i=0; i < colonyList.Count; i++) {
						if (!tempList.Contains (colonyList [i])) {
							needUpdateCmndList = true;
						}
					}
					for (int i = 0; i < tempList.Count; i++) {
						if (!colonyList.Contains (tempList [i])) {
							needUpdateCmndList = true;
						}
					}
					if (needUpdateCmndList == true) {
						UpdateCommandList ();
					}
					// Stores this turn's snapshot for the next turn's comparison.
					colonyList = tempList;
				}	

				// Only the first matching branch below runs. The order is food, power, money,
				// heatsink (needs no flag, only candidates), morale, then general actions, the
				// last only when neither food nor power is needed. The non-short-circuit & on the
				// bool operands gives the same result as && here.
				bool actionCommitted = false; 
				// priorities are food over power over expanding to new planets
		
				if (farmActions.Count > 0 & needFarm) {
					// TryAction removes impossible candidates from the list it is given and
					// executes at most one action, trying up to
					// GameOptions.AIPlanetActionsToConsider possible ones.
					bool executedAction = TryAction (farmActions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
					// Either outcome ends the turn. With several colonies it returns here; with
					// one colony, actionCommitted makes the check below return, so no city is
					// founded in the same turn.
					if (executedAction == true && planet.colonies.Count>1) {
						return;
					} else if (executedAction == true) {
						actionCommitted = true;
					}
				} else if (powerActions.Count > 0 & needPower) {
					bool executedAction = TryAction (powerActions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
					if (executedAction == true && planet.colonies.Count>1) {
						return;
					} else if (executedAction == true) {
						actionCommitted = true;
					}
				} else if (moneyActions.Count > 0 & needMoney) {
					bool executedAction = TryAction (moneyActions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
					if (executedAction == true && planet.colonies.Count>1) {
						return;
					} else if (executedAction == true) {
						actionCommitted = true;
					}
				} else if (heatsinkActions.Count > 0) {
					// The heatsink branch runs whenever candidates exist and no earlier need
					// applied; heatsinkActions is only filled when heatsinkInf was found.
					bool executedAction = TryAction (heatsinkActions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
					if (executedAction == true && planet.colonies.Count>1) {
						return;
					} else if (executedAction == true) {
						actionCommitted = true;
					}
				} else if (moraleActions.Count > 0 & needMorale) {
					bool executedAction = TryAction (moraleActions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
					if (executedAction == true && planet.colonies.Count>1) {
						return;
					} else if (executedAction == true) {
						actionCommitted = true;
					}
				} else if (actions.Count > 0 && needFarm == false && needPower==false) {
					// Unlike the priority branches, a successful general action returns at once,
					// whatever the colony count.
					bool executedAction = TryAction (actions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
					if (executedAction==true) {
						return;
					}
				}

				// Stops here so a successful priority action and a new city are never made in the
				// same turn.
				if (actionCommitted == true) {
					return;
				}
				// even if above code doesn't flag to create a new city, still maybe we should anyways
				if (planet.colonies.Count < planet.maxColonies && banCities == false) {
					// Expansion is blocked when stored population cannot staff the infrastructure
					// planned for the current cities. For example, 2 colonies, 12 infrastructure
					// and 100 workers each give Math.Min(12, 13) * 100 = 1200 needed.
					bool dontExpand = false;
					int InfrastructureWeNeedThisManyFor = Math.Min (planet.colonies.Count * 6, planet.infrastructure.Count + 1);
					int InfrastructurePopReq = InfrastructureWeNeedThisManyFor * Level.races [planet.owner].infrastructurePopulationMaintenance;
					if (InfrastructurePopReq > planet.populationStored) {
						dontExpand = true;
					}
					// A new city is only considered once the infrastructure count is at least six
					// per existing colony.
					if (dontExpand==false && planet.infrastructure.Count >= planet.colonies.Count * 6) {

						// rescore city specialisations which would be better for this planet
						if (cityActions.Count == 0) {
							// City candidates are built lazily, only when the list is empty, after
							// specialisation scores are refreshed so BuildCityActions picks the
							// currently most needed blueprint.
							ReScoreCitySpecialisations ();
							BuildCityActions (18, null);
						}

						// City actions pass through the same possible/affordable/necessary checks;
						// IsActionNecessary always accepts cities.
						bool EA = TryAction (cityActions, GameOptions.AIPlanetActionsToConsider, ignoreStaff);
						if (EA) {
							// After a city is founded, every list is rebuilt so the new colony
							// gets infrastructure candidates, and the city list is rebuilt with
							// the new colony's distance penalties.
							UpdateCommandList ();
							ReScoreCitySpecialisations ();
							BuildCityActions (18, null);
							return;

						}

					}
				}
			}

			// Leaves maintenance mode as soon as a city slot opens or infrastructure falls below
			// the target, for example after a demolition in Maintenance.
			if (maintenanceMode == true) {
				// leave maintenance mode if there are free city slots or too little infrastructure
				if (planet.colonies.Count < planet.maxColonies) {
					maintenanceMode = false;
				}
				// The target is Math.Min(maxInfsToCareAbout, maxColonies * 6). For example, 4 max
				// colonies give 24, so 23 infrastructure leaves maintenance mode.
				if (planet.infrastructure.Count < Math.Min (maxInfsToCareAbout, planet.maxColonies * 6)) {
					maintenanceMode = false;
				}
			}
			// go into maintenance mode once cities and infrastructure are maxed
			else if (planet.colonies.Count >= planet.maxColonies) {
				// Maintenance mode is entered only when both cities and infrastructure are at
				// their maximums. While it is on, the building block above is skipped and
				// Maintenance releases the metal reserve.
				if (planet.infrastructure.Count >= planet.maxColonies * 6) {
					planet.UpdateStats (true);
					maintenanceMode = true;
				}
			}
				
		}//end of takeTurn


		/// <summary>
		/// Walks a list sorted best first and executes the first action that is possible,
		/// affordable and necessary. Impossible actions are removed for good. Possible but rejected
		/// ones count against actionsToConsider, and the scan stops when that reaches zero.
		/// IsActionPossible must run before IsActionAffordable, because it sets action.path, which
		/// the cost calculation reads.
		/// </summary>
		bool TryAction (List <AIAction> actionList, int actionsToConsider, bool ignoreStaff)
		{
			// see if it's possible and affordable
			for (int i = 0; i < actionList.Count; i++) {
				// RemoveAt with i-- keeps the index on the element that slid into the removed
				// slot, so no candidate is skipped.
				if (!IsActionPossible (actionList [i])) {
					actionList.RemoveAt (i--);
				} else {
					bool affordable = IsActionAffordable (actionList [i], ignoreStaff);
					bool necessary = IsActionNecessary (actionList [i]);
					if (affordable && necessary) {
						ExecuteAction (actionList [i]);
						return true;
					} else {
						// Only possible actions count toward the limit. For example, with a limit
						// of 3, three affordable-but-unneeded or unaffordable candidates end the
						// scan, while any number of impossible ones are just removed.
						actionsToConsider--;
						if (actionsToConsider == 0) {
							i = actionList.Count + 2;
						}
					}
				}
			}
			return false;
		}







// private methods 


		void Maintenance ()
		{

			// In maintenance mode no metal is held back, so the whole store is available.
			if (maintenanceMode == true) {
				
				planet.metalReserved = 0;

			}
			// Disown and stop when no colony is left; this check repeats at later stages.
			if (planet.colonies.Count == 0) {
				planet.Disown ();
				return;
			}


			// For a robotic original owner with free population room, one batch of robots is
			// bought per turn if metal covers the race's robot cost. For example, a cost of 100
			// with 150 stored leaves 50 and adds howmanyRobotsToBuild.
			if (Level.races [planet.originalOwner].archetype == Race.Archetype.Robotic) {
				if (planet.populationStorage - planet.populationStored > 0) {
					if (planet.metalStored >= Level.races [planet.originalOwner].metalCostOfRobots) {
						planet.metalStored -= Level.races [planet.originalOwner].metalCostOfRobots;
						planet.populationStored += Level.races [planet.originalOwner].howmanyRobotsToBuild;
					}
				}
			}
				

			// Update specialisations
		
			for (int i = 0; i < planet.colonies.Count; i++) {
				// Gives each colony without a blueprint a blueprint, except the race's home
				// colony: index 0 of the home planet, and only if that planet is the homeworld.
				if (planet.colonies [i].blueprint == null) {

					Colony colony = planet.colonies [i];
					bool homeColonyZero = ((colony.starNumber == Level.races [planet.owner].homeSystem && colony.planetNumber == Level.races [planet.owner].homePlanet && colony==Level.galaxy.stars [colony.starNumber].planets [colony.planetNumber].colonies[0]
						) && Level.galaxy.stars [colony.starNumber].planets [colony.planetNumber].Homeworld);
					if (homeColonyZero == false) {
						// An empty colony takes the blueprint of the best city candidate, falling
						// back to the science blueprint when none can be built. BuildCityActions
						// returns an empty list when the planet is already at maxColonies, which
						// is the usual case for an existing colony.
						if (planet.colonies [i].infrastructure.Count == 0) {
							if (cityActions == null || cityActions.Count == 0) {
								BuildCityActions (18, null);
							}
							// After a candidate blueprint is used, the city list is rebuilt so
							// later colonies see fresh choices.
							if (cityActions.Count > 0) {
								planet.colonies [i].ApplyBlueprint (cityActions [0].city, true, false, false);
								BuildCityActions (18, null);
							} else {
								planet.colonies [i].ApplyBlueprint (Level.races [planet.owner].scienceBlueprint, true, false, false);
							}
						}
						else {
							// A colony that already has infrastructure is upgraded by what it
							// produces. Any science building means science. Otherwise more metal
							// than food means industry, more food than metal means farming, and a
							// tie means residential. For example, 2 metal and 2 food buildings
							// with no science give residential.
							int metalProducingComplexes = 0;
							int energyProducingComplexes = 0;
							int scienceProducingComplexes = 0;
							int foodProducingComplexes = 0;
							for (int b = 0; b < planet.colonies [i].infrastructure.Count; b++) {
								if (planet.colonies [i].infrastructure [b].building.metalPerTurn > 0) {
									metalProducingComplexes++;
								}
								if (planet.colonies [i].infrastructure [b].building.baseEnergyPerTurn > 0) {
									energyProducingComplexes++;
								}
								if (planet.colonies [i].infrastructure [b].building.researchPercentageBonus > 0) {
									scienceProducingComplexes++;
								}
								if (planet.colonies [i].infrastructure [b].building.foodPerTurn > 0 || planet.colonies [i].infrastructure [b].building.foodPerHex > 0) {
									foodProducingComplexes++;
								}
							}
							if (scienceProducingComplexes > 0) {
								planet.colonies [i].UpgradeBlueprint (Level.races [planet.owner].scienceBlueprint, true);
							} else if (metalProducingComplexes > foodProducingComplexes) {
								planet.colonies [i].UpgradeBlueprint (Level.races [planet.owner].industryBlueprint, true);
							} else if (foodProducingComplexes > metalProducingComplexes) {
								planet.colonies [i].UpgradeBlueprint (Level.races [planet.owner].farmingBlueprint, true);
							} else {
								planet.colonies [i].UpgradeBlueprint (Level.races [planet.owner].residentialBlueprint, true);
							}
						}
					}

				}
			}
			if (planet.colonies.Count == 0) {
				planet.Disown ();
				return;
			}
				
			// sell off infrastructure on depleted coal or without a colony
			// sell off roads that go nowhere
	
			List <int> sqtl = new List <int> ();
			// Marks infrastructure with a depleted coal deposit connected, and any infrastructure
			// whose linkedColonyIndex is below 0. Squares are collected first and demolished in a
			// separate pass.
			for (int i = 0; i < planet.infrastructure.Count; i++) {
				bool sellthis = false;
				for (int j = 0; j < planet.infrastructure [i].depositsConnected.Count; j++) {
					if (planet.deposits [planet.infrastructure [i].depositsConnected [j]].type == Deposit.DepositType.Coal && planet.deposits [planet.infrastructure [i].depositsConnected [j]].depleted == true) {
						sellthis = true;
					}
				}
				if (sellthis == true) {
					sqtl.Add (planet.infrastructure [i].sq);
				}
				if (planet.infrastructure [i].linkedColonyIndex < 0) {
					sqtl.Add (planet.infrastructure [i].sq);
				} 
			}
			for (int i = 0; i < sqtl.Count; i++) {
				planet.DemolishInfrastructureInSquare (sqtl [i]);
			}

			sqtl = new List <int> ();
			// Roads flagged terminal are collected, then demolished in their own pass.
			for (int i = 0; i < planet.roads.Count; i++) {
				if (planet.roads [i].terminal == true) {
					sqtl.Add (planet.roads [i].sq);
				} 

			}
			for (int i = 0; i < sqtl.Count; i++) {
				planet.DemolishRoadInSquare (sqtl [i], true);
			}

			// Picks the last surface infrastructure (orbitalType None) that draws energy and
			// produces no food and no research bonus. It is the slot that the shipyard, scanner
			// satellite or terraformer below replace. It stays -1 when no building matches, which
			// blocks all three replacements.
			int foodInfIndex = -1;
			for (int i = 0; i < planet.infrastructure.Count; i++) {
				if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.None && planet.infrastructure [i].building.baseEnergyPerTurn < 0 && planet.infrastructure [i].building.foodPerHex == 0 && planet.infrastructure [i].building.foodPerTurn == 0 && planet.infrastructure [i].building.researchPercentageBonus == 0) {
					foodInfIndex = i;
				}
			}
			// Only on a full planet (cities at a maximum above 1, infrastructure at maxColonies *
			// 6), with shipyards enabled and no starbase, is the chosen slot replaced by the last
			// researched shipyard building. Deposits connected to the replaced building are
			// destroyed, and the star looks for its shipyard again.
			if (Level.races [planet.owner].enableShipyard && planet.hasStarbase == false) {
				if (planet.colonies.Count == planet.maxColonies && planet.maxColonies > 1 && planet.infrastructure.Count >= planet.maxColonies * 6) {
					Infrastructure building = null;
					for (int i = 0; i < Level.races [planet.owner].technology.Count; i++) {
						if (Level.races [planet.owner].technology [i].infrastructure != null) {
							if (Level.races [planet.owner].technology [i].infrastructure.building.hasShipyard) {
								building = Level.races [planet.owner].technology [i].infrastructure; 
							}
						}
					}
					if (building != null && foodInfIndex >= 0) {
						for (int i = 0; i < planet.infrastructure [foodInfIndex].depositsConnected.Count; i++) {
							planet.deposits [planet.infrastructure [foodInfIndex].depositsConnected [i]].Destroy ();
						}
						planet.ReplaceInfrastructure (building, foodInfIndex);
						// maintenanceMode on planet.aiGovernor is cleared only around this
						// UpdateStats(true) call and then set again, so the replacement turn also
						// leaves the planet in maintenance mode.
						planet.aiGovernor.maintenanceMode = false;
						planet.UpdateStats (true);
						planet.aiGovernor.maintenanceMode = true;
						planet.parentStar.FindShipyard ();
						return;
					}
				}
			} else if (Level.races [planet.owner].enableShipyard && planet.hasStarbase == true) {
				// With a starbase already present, the same full-planet test allows one satellite
				// upgrade per turn: first a scanning satellite, then a terraforming one.
				if (planet.colonies.Count == planet.maxColonies && planet.maxColonies > 1 && planet.infrastructure.Count >= planet.maxColonies * 6) {

					// The last researched satellite with a global scan range is chosen; only one
					// may exist among the owner's planets around this star, matched by building
					// name.
					Infrastructure building = null;
					for (int i = 0; i < Level.races [planet.owner].technology.Count; i++) {
						if (Level.races [planet.owner].technology [i].infrastructure != null) {
							if (Level.races [planet.owner].technology [i].infrastructure.building.globalScanRange > 0 && Level.races [planet.owner].technology [i].infrastructure.building.orbitalType == Building.OrbitalType.Satellite) {
								building = Level.races [planet.owner].technology [i].infrastructure; 
							}
						}
					}
					bool alreadyMade = false;
					if (building != null) {
						//Check if already made
						foreach (Planet p in planet.parentStar.planets) { // Check each planet in this star system.
							if (p.exists && p.owner == planet.owner) { // only if the planet exist and we own it.
								for (int i = 0; i < p.infrastructure.Count; i++) {
									if (p.infrastructure [i].building.name == building.building.name) { // there will never be more than one of these.
										alreadyMade = true;
									}
								}
							}
						}
					}
					if (alreadyMade == false && building != null && foodInfIndex >= 0) {
						for (int i = 0; i < planet.infrastructure [foodInfIndex].depositsConnected.Count; i++) {
							planet.deposits [planet.infrastructure [foodInfIndex].depositsConnected [i]].Destroy ();
						}
						planet.ReplaceInfrastructure (building, foodInfIndex);
						planet.aiGovernor.maintenanceMode = false;
						planet.UpdateStats (true);
						planet.aiGovernor.maintenanceMode = true;
						return;
					}

					// The terraformer is the last researched satellite with terraforming. It is
					// placed once per planet, and only when the planet's original environment
					// differs from the first environment the original owner can settle.
					Infrastructure terraformer = null;
					for (int i = 0; i < Level.races [planet.owner].technology.Count; i++) {
						if (Level.races [planet.owner].technology [i].infrastructure != null) {
							if (Level.races [planet.owner].technology [i].infrastructure.building.terraforming > 0 && Level.races [planet.owner].technology [i].infrastructure.building.orbitalType == Building.OrbitalType.Satellite) {
								terraformer = Level.races [planet.owner].technology [i].infrastructure; 
							}
						}
					}
					bool alreadyTerraformed = false;
					if (terraformer != null) {
						//Check if already made
						for (int i = 0; i < planet.infrastructure.Count; i++) {
							if (planet.infrastructure [i].building.name == terraformer.building.name) { // there will never be more than one of these.
								alreadyTerraformed = true;
							}
						}
					}
					// environmentsCanPlaceColonyIn[0] is read unchecked, so every race is expected
					// to list at least one colony environment.
					if (alreadyTerraformed == false && terraformer != null && foodInfIndex >= 0 && planet.environmentTypeOriginal != Level.races [planet.originalOwner].environmentsCanPlaceColonyIn [0]) {
						for (int i = 0; i < planet.infrastructure [foodInfIndex].depositsConnected.Count; i++) {
							planet.deposits [planet.infrastructure [foodInfIndex].depositsConnected [i]].Destroy ();
						}
						planet.ReplaceInfrastructure (terraformer, foodInfIndex);
						planet.aiGovernor.maintenanceMode = false;
						planet.UpdateStats (true);
						planet.aiGovernor.maintenanceMode = true;
						return;
					}
				}
			}
			if (planet.colonies.Count == 0) {
				planet.Disown ();
				return;
			}

			// all planets demolish excessive food production
			int foodDataGoalkeeper = planet.foodProduced - planet.populationStorage;
			// The surplus is foodProduced minus populationStorage; above 740, one weak food
			// producer may be demolished this turn.
			if (foodDataGoalkeeper > 740) {
				int foodInfToRemove = -1;
				int foodInfToRemoveProductionValue = 9999999;
				for (int i = 0; i < planet.infrastructure.Count; i++) {
					Infrastructure inf = planet.infrastructure [i];
					// Estimates each linked food building's output: base food, plus the
					// depletionRate of each connected deposit, plus environment bonuses for each
					// matching territory hex, then the colony farm bonus. For example, a base of
					// 100 plus deposits of 20 at a 10% farm bonus gives 120 * 1.1 = 132. Buildings
					// without foodPerTurn > 0 stay at zero or below and are never chosen.
					int possibleFF = inf.building.foodPerTurn;
					if (possibleFF > 0 && inf.linkedColonyIndex >= 0) {
						for (int j = 0; j < inf.depositsConnected.Count; j++) {
							possibleFF += planet.deposits [inf.depositsConnected [j]].depletionRate;
						}
						if (inf.building.bonusFromEnvironment.Count > 0) {
							for (int k = 0; k < inf.territory.Count; k++) {
								for (int j = 0; j < inf.building.bonusFromEnvironment.Count; j++) {
									if (inf.building.bonusFromEnvironment [j] == planet.map [inf.territory [k]].environment) {
										possibleFF += inf.building.bonusFromEnvironmentAmt [j];
									}
								}
							}
						}
						// The farm bonus is applied as a percentage and rounded half away from
						// zero, so 112.5 becomes 113.
						float farmBonus = planet.colonies [inf.linkedColonyIndex].farmBonus;
						if (farmBonus > 0) {
							float newValueF = possibleFF * (1f + farmBonus / 100f);
							double newValueD = Math.Round ((double)newValueF, MidpointRounding.AwayFromZero);
							possibleFF = (int)newValueD;
						}
					}
					if (possibleFF > 0 && possibleFF < foodInfToRemoveProductionValue) {
						foodInfToRemove = i;
						foodInfToRemoveProductionValue = possibleFF;
					}
				}
				if (foodInfToRemove >= 0) {
					// At full population, the weakest producer goes if the surplus exceeds its
					// output. Otherwise the surplus is first divided by 1.2. For example, a
					// surplus of 900 against a 700 farm demolishes it either way (900 or 750),
					// while an 800 farm survives when population is not full, since 750 < 800.
					if (planet.populationStored == planet.populationStorage && foodDataGoalkeeper > foodInfToRemoveProductionValue) {
						planet.DemolishInfrastructureInSquare (planet.infrastructure [foodInfToRemove].sq);
					} else if ((int)(foodDataGoalkeeper / 1.2f) > foodInfToRemoveProductionValue) {
						planet.DemolishInfrastructureInSquare (planet.infrastructure [foodInfToRemove].sq);
					}
				}
			}

		}



		// build city actions both during planet generation and during maintenance
		void BuildCityActions (int howManyToConsider, ColonyBlueprint blueprintOverride)
		{
			// cityActions is always reset first, so every early return below leaves an empty list,
			// never stale candidates.
			cityActions = new List<AIAction> ();
			if (planet.colonies.Count >= planet.maxColonies) {
				return;
			}
			// The score list is empty after ReScoreCitySpecialisations runs on a full planet,
			// which yields no city actions.
			if (citySpecialisationScores.Count == 0) {
				return;
			}
			ColonyBlueprint chosenCity = null;
			if (blueprintOverride == null) {
				// Array.Sort(keys, items) sorts scores ascending and moves the specialisations in
				// step, so walking from the end visits the highest-scoring specialisation first.
				// For example, with Farming 5, Industrial 12 and Research 3, Industrial is tried
				// first. The blueprint used is the last one in the race's list with that
				// specialisation.
				int[] scores = citySpecialisationScores.ToArray ();
				Colony.ColonySpecialisation[] types = citySpecialisations.ToArray ();
				Array.Sort (scores, types);
				for (int i = types.Length - 1; i > 0; i--) {
					if (chosenCity != null) {
						break;
					}

					if (types [i] != Colony.ColonySpecialisation.None) {
						for (int j = Level.races [planet.owner].blueprintList.Count - 1; j > 0; j--) {
							if (Level.races [planet.owner].blueprintList [j].specialisation == types [i]) {
								chosenCity = Level.races [planet.owner].blueprintList [j];
								break;
							}
						}
					}

				}
			} else {
				chosenCity = blueprintOverride;
			}
			int specialisationIndex = -1;
			if (chosenCity == null) {
				return;
			}
			// Finds the chosen blueprint's specialisation in citySpecialisations; that index
			// selects the matching row of citySpecialisationHexScores.
			for (int i = 0; i < citySpecialisations.Count; i++) {
				if (citySpecialisations [i] == chosenCity.specialisation) {
					specialisationIndex = i;
				}
			}
			// The chosen specialisation's hex scores are sorted with their hexes and walked from
			// the highest score. A hex is skipped when any hex within radius 1 is not empty.
			// Accepted hexes become city actions until howManyToConsider runs out.
			if (chosenCity != null && citySpecialisationHexScores != null && citySpecialisationHexScores.Count > 0 && cityableHexes.Count > 0) {
				int[] scores = citySpecialisationHexScores [specialisationIndex].ToArray ();
				int[] hexes = cityableHexes.ToArray ();
				Array.Sort (scores, hexes);
				for (int i = hexes.Length-1; i > 0; i--) {
					// don't want to build a city with no space around it on its first turn.
					List<int> tempList = Shared.RecursiveHexList (hexes [i], planet.numGridsx, planet.numGridsy, 1, true);
					// blankSpace turns false as soon as one neighbouring hex, or the hex itself,
					// holds anything.
					bool blankSpace = true;
					for (int j = 0; j < tempList.Count; j++) {
						if (planet.map [tempList [j]].isEmpty == false) {
							blankSpace = false;
						}
					}
					if (blankSpace == false) {
						continue;
					}
					cityActions.Add (new AIAction (chosenCity, scores [i], hexes [i]));
					howManyToConsider--;
					if (howManyToConsider <= 0) {
						break;
					}

				}
			}



			if (cityActions.Count > 0) {
				// Re-sorted by descending score so TryAction and callers that read cityActions[0]
				// get the best site first.
				cityActions.Sort ((x, y) => y.score.CompareTo (x.score));
			}
		}



		/// <summary>
		/// Filters actions that TryAction already found possible and affordable. Food buildings
		/// count only while foodProduced &lt; populationStorage, and power only while
		/// energyProduced &lt; energyUsed. Cities and every other building are always accepted.
		/// </summary>
		bool IsActionNecessary (AIAction aIAction)
		{
			if (aIAction.infrastructure != null) {
				if (aIAction.infrastructure.building.foodPerTurn > 0 || aIAction.infrastructure.building.foodPerHex > 0) {
					
					// This test is narrower than TakeTurn's needFarm. A farm picked because of low
					// planned food is rejected when production already equals capacity; for
					// example, 600 produced against 600 storage returns false.
					bool needFarm = (planet.foodProduced < planet.populationStorage);
				
					if (!needFarm) {
						return false;
					}
				}
				// A building that both makes food and power has to pass both tests.
				if (aIAction.infrastructure.building.baseEnergyPerTurn > 0) {
					if (!(planet.energyProduced < planet.energyUsed)) {
						return false;
					}

				}

			}
			return true;
		}

		/// <summary>
		/// Has an empty body; TakeTurn calls it each non-maintenance turn with no effect.
		/// </summary>
		void Explore ()
		{
		}




		/// <summary>
		/// Applies an action that TryAction or BuildAllCities accepted. Infrastructure is placed,
		/// roads are laid along the precomputed path, the used hexes are dropped from the city
		/// candidates, the map is refreshed, and the cost is charged. A city action colonises the
		/// hex, applies the blueprint and recomputes the city tables.
		/// </summary>
		void ExecuteAction (AIAction action)
		{
			if (action.infrastructure != null) {
				// If AddInfrastructure returns null, nothing else happens and nothing is charged.
				Infrastructure aIC = planet.AddInfrastructure (action.infrastructure, action.hexIndex, planet.owner, true);
				if (aIC != null) {
					int infIndex = -1;
					for (int i = 0; i < planet.infrastructure.Count; i++) {
						if (planet.infrastructure [i] == aIC) {
							infIndex = i;
						}
					}
					// Roads follow action.path with the best road type and stop at the first road
					// that cannot be added. Each road hex that was laid stops being a city site.
					for (int i = 0; i < action.path.Count; i++) {
						if (!planet.AddRoad (bestRoadType, action.path [i], infIndex)) {
							break;

						}
						RemoveCityableHex (action.path [i]);
					}
					for (int i = 0; i < planet.infrastructure[infIndex].territory.Count; i++) {
						RemoveCityableHex (planet.infrastructure [infIndex].territory [i]);
					}
					planet.UpdateStats (true);
					planet.UpdateDeposits ();
					planet.UpdateMap (false);
					planet.RefreshMapEmpty ();
					// The charge matches IsActionAffordable: building cost plus road cost per path
					// hex. For example, 50 metal plus 2 per road over 5 hexes costs 60 metal.
					planet.metalStored -= action.infrastructure.costMetal + bestRoadMetalCost * action.path.Count;
					Level.races [planet.owner].spaceMoney -= action.infrastructure.costMoney + bestRoadMoneyCost * action.path.Count;
				}
			} else if (action.city != null) {
				// The new colony is taken as the last entry of planet.colonies when its blueprint
				// is applied.
				planet.ColonisePlanet (action.hexIndex, planet.owner);

				planet.colonies [planet.colonies.Count - 1].ApplyBlueprint (action.city, false, false, false);
				planet.metalStored -= Level.races [planet.owner].colonyCostInMetal;
				Level.races [planet.owner].spaceMoney -= Level.races [planet.owner].colonyCostInMoney;
				planet.ProcessBuildQueue ();
				planet.UpdateStats (true);
				// A new city changes both free hexes and distance penalties, so the cityable hexes
				// and specialisation scores are rebuilt from scratch.
				WorkOutCityableHexes ();
				ReScoreCitySpecialisations ();

			}
		}

		/// <summary>
		/// Removes one hex from the city candidates while keeping the parallel lists aligned.
		/// Position i in cityableHexes matches position i in every per-specialisation score list,
		/// both prepared and raw, so the same index is removed from all of them. If the cache was
		/// never built, it is built first.
		/// </summary>
		void RemoveCityableHex (int hexToRemove) {
			if (cityableHexes == null) {
				WorkOutCityableHexes ();
			}
			if (!cityableHexes.Contains(hexToRemove)) {
				return;
			}
			// An unknown hex returns early above, so IndexOf is never -1 here.
			int index = cityableHexes.IndexOf (hexToRemove);
			cityableHexes.RemoveAt (index);
			for (int i = 0; i < citySpecialisationHexScores.Count; i++) {
				citySpecialisationHexScores [i].RemoveAt (index);
				citySpecialisationHexScoresUnprep [i].RemoveAt (index);
			}
		}

		/// <summary>
		/// Decides whether an action can be placed now. It tests shipyard limits, the robotic
		/// refinery cap, a free road start next to the linked colony, overlap with cities,
		/// territory, deposits and roads, planet and hex environments, a reachable road path and
		/// city spacing. For infrastructure, it also stores the shortest road path in action.path.
		/// </summary>
		bool IsActionPossible (AIAction action)
		{
			// tests the legality of an AI action: overlap with cities, other infrastructure, deposits and roads,
			// environments, and whether a road path to the site exists

			List <int> allaffectedHexes = new List <int> ();
			// justInfAffected is the footprint that the overlap tests use: sizeInSquares for
			// buildings, radius 1 for cities.
			List <int> justInfAffected = new List <int> ();
			if (action.infrastructure != null) {
                // At most one shipyard per planet, and none on a planet that already has a
                // starbase.
                if (action.infrastructure.building.hasShipyard)
                {
					if (planet.hasStarbase) {
						return false;
					}
					for (int i = 0; i < planet.infrastructure.Count; i++) {
						if (planet.infrastructure [i].building.hasShipyard == true) {
							return false;
						}
					}
				}
				// For robotic owners, ore-refinery-bonus buildings in the linked colony are capped
				// at maxColonies. For example, 3 such buildings on a 3-city planet reject a
				// fourth.
				int refineries  = 0;
				if (planet.owner >= 0) {
					if (Level.races [planet.owner].archetype == Race.Archetype.Robotic) {
						if (action.infrastructure.building.oreRefineryBonus > 0) {
							for (int b = 0; b < planet.colonies[action.colonyLink].infrastructure.Count; b++) {
								if (planet.colonies[action.colonyLink].infrastructure[b].building.oreRefineryBonus > 0) {
									refineries++;
								}
							}
							if (refineries >= planet.maxColonies) {
								return false;
							}
						}
					}
				}
				allaffectedHexes = Shared.RecursiveHexList (action.hexIndex, planet.numGridsx, planet.numGridsy, action.infrastructure.building.sizeInSquares + 1, true);
				justInfAffected = Shared.RecursiveHexList (action.hexIndex, planet.numGridsx, planet.numGridsy, action.infrastructure.building.sizeInSquares, true);
			} else if (action.city != null) {
				allaffectedHexes = Shared.RecursiveHexList (action.hexIndex, planet.numGridsx, planet.numGridsy, 2, true);
				justInfAffected = Shared.RecursiveHexList (action.hexIndex, planet.numGridsx, planet.numGridsy, 1, true);
			}
			List <int> adjacentHexes = new List <int> ();
			// The linked colony needs a neighbouring hex free of roads to start a road from. With
			// every neighbour already a road, no infrastructure can be added for that colony.
			if (action.infrastructure != null) {
				adjacentHexes = Shared.RecursiveHexList (planet.colonies [action.colonyLink].sq, planet.numGridsx, planet.numGridsy, 1, true);
				adjacentHexes.Remove (planet.colonies [action.colonyLink].sq);
				for (int i = 0; i < planet.roads.Count; i++) {
					adjacentHexes.Remove (planet.roads [i].sq);
				}
				if (adjacentHexes.Count == 0) {
					return false;
				}
			}

			// The footprint must not touch any hex within radius 1 of any city.
			for (int i = 0; i < planet.colonies.Count; i++) {
				List <int> thisCitySpace = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1);
				for (int j = 0; j < thisCitySpace.Count; j++) {
					if (justInfAffected.Contains (thisCitySpace [j])) {
						return false;
					}
				}
			}

			// No footprint hex may belong to existing infrastructure territory.
			for (int i = 0; i < planet.infrastructure.Count; i++) {
				for (int j = 0; j < planet.infrastructure [i].territory.Count; j++) {
					if (justInfAffected.Contains (planet.infrastructure [i].territory [j])) {
						return false;
					}
				}
			}

			// Every deposit under the footprint must be a type the building allows.
			if (action.infrastructure != null) {
				for (int i = 0; i < planet.deposits.Count; i++) {
					if (justInfAffected.Contains (planet.deposits [i].sq) && !action.infrastructure.building.depositAllowed.Contains (planet.deposits [i].type)) {
						return false;
					}
				}
			}
			// A city may not be placed over a road.
			if (action.city != null) {
				for (int i = 0; i < planet.roads.Count; i++) {
					if (justInfAffected.Contains (planet.roads [i].sq)) {
						return false;
					}
				}
			}
		

            // environments

            if (action.infrastructure != null) {
                // The building must suit the planet's overall type before hex environments are
                // checked.
                if (!action.infrastructure.building.viableInWhichPlanetTypes.Contains(planet.environmentType)) {
                    return false;


                }
                
                // A negative hex or an unviable hex environment rejects the action. The exception
                // is a race with expedition biospheres that is not robotic, for which the empty
                // branch lets the check pass.
                if (action.hexIndex < 0 || !action.infrastructure.building.viableInWhichEnvironments.Contains (planet.map [action.hexIndex].environment)) {
					// expeditionary logistics
					if (Level.races [planet.owner].enableExpeditionBiospheres && Level.races [planet.owner].archetype != Race.Archetype.Robotic) {
					
					} else {
						return false;
					}
				}
                // Tries a road from every free neighbour of the colony to every footprint hex and
                // keeps the shortest path TestRoadPath returns. For example, paths of length 4 and
                // 2 keep the 2.
                if (adjacentHexes.Count > 0) {
					List <int> shortestPath = new List <int> ();
					int count = int.MaxValue;
					int arrivesAt = -1;
					for (int i = 0; i < adjacentHexes.Count; i++) {
						for (int j = 0; j < justInfAffected.Count; j++) {
							// For multi-hex buildings the centre hex is not a road target; only
							// the hexes around it are.
							if (!(action.infrastructure.building.sizeInSquares > 0 && justInfAffected [j] == action.hexIndex)) {
								List <int> possiblePath = planet.TestRoadPath (adjacentHexes [i], justInfAffected [j]);
								if (possiblePath != null) {
									if (possiblePath.Count < count) {
										shortestPath = possiblePath;
										count = possiblePath.Count;
										arrivesAt = justInfAffected [j];
									}

								}
							}
						}
					}
					if (shortestPath.Count == 0) {
						return false;
					}
					// An empty shortest path rejects above, so the stored path always has at least
					// one hex; IsActionAffordable and ExecuteAction rely on it.
					action.path = shortestPath;
				} else {
					return false;
				}
			}
			if (action.city != null) {
				// sited cities need some field space
				for (int i = 0; i < planet.colonies.Count; i++) {
					// Every existing city must be at least sizeClass away. For example, with
					// sizeClass 5, a site at distance 4 is rejected.
					int distAccordingToTest = planet.TestDistance (planet.colonies [i].sq, action.hexIndex);
					if (distAccordingToTest < planet.sizeClass) {
						return false;
					}
				}
			}
			return true;

		}

		/// <summary>
		/// Checks the race's money and the planet's metal against the full cost. For
		/// infrastructure, it also checks free workers unless staff is ignored. action.path must
		/// already be set by IsActionPossible, because the road cost uses its length.
		/// </summary>
		bool IsActionAffordable (AIAction action, bool ignoreStaff)
		{
			if (action.infrastructure != null) {

				// Road cost is charged per path hex at the best road type's price, the same figure
				// ExecuteAction deducts.
				int metalCost = action.infrastructure.costMetal + bestRoadMetalCost * action.path.Count;
				int moneyCost = action.infrastructure.costMoney + bestRoadMoneyCost * action.path.Count;
				if (Level.races [planet.owner].spaceMoney < moneyCost) {
					return false;
				}

				if (planet.metalStored < metalCost) {
					return false;
				}
				// Staff estimate: maintenance workers times the infrastructure count, minus 50 for
				// each building when the best road is Teleporter or UnderGround. For example, 100
				// per building with 10 buildings and teleporters gives 1000 - 500 = 500.
				int estPop = Level.races [planet.owner].infrastructurePopulationMaintenance * planet.infrastructure.Count;
				foreach (Infrastructure inf in planet.infrastructure) {
					if (bestRoadType == Road.RoadType.Teleporter || bestRoadType == Road.RoadType.UnderGround) {
						estPop -= 50;
					}
				}

				// Free workers must cover one more building unless it makes food or power. For
				// example, 1050 stored against an estimate of 1000 leaves 50, under a maintenance
				// of 100, so a refinery is refused but a farm passes.
				int infPop =  planet.populationStored - estPop;
				if (ignoreStaff == false) {
					if (infPop < Level.races [planet.owner].infrastructurePopulationMaintenance && action.infrastructure.building.foodPerTurn <= 0 && action.infrastructure.building.foodPerHex <= 0 && action.infrastructure.building.baseEnergyPerTurn <= 0) {
						return false;
					}
				}
            
				return true;

			} else if (action.city != null) {
				// A city costs the race's fixed colony price; workers are not checked.
				int metalCost = Level.races [planet.owner].colonyCostInMetal;
				int moneyCost = Level.races [planet.owner].colonyCostInMoney;
				if (Level.races [planet.owner].spaceMoney < moneyCost) {
					return false;
				}
				if (planet.metalStored < metalCost) {
					return false;
				}
				return true;
			}
			// An action with neither a building nor a city counts as affordable.
			return true;
		}


		// more general methods 
		public void FindInfrastructureAndRoadsEtc () // public because planetview calls it every now and then
		{
			// An unowned planet keeps whatever tech choices were found before.
			if (planet.owner < 0) {
				return;
			}

			// Single-building picks are cleared and lists recreated so buildings from a previous
			// owner or scan do not linger.
			refinery = null;
			excavation = null;
			moneyInf = null;
			heatsinkInf = null;
			moraleInf = null;
			shipyardInfs = new List <Infrastructure> ();
			orbitalInfs = new List <Infrastructure> ();
			foodInfs = new List <Infrastructure> ();
			powerInfs = new List <Infrastructure> ();

			bestRoadType = Road.RoadType.Road;
			bestRoadMoneyCost = 0;
			bestRoadMetalCost = 0;
			float bestResearchExtractionPercentage = 0;
			// Each researched building goes to the first matching category: shipyard, orbital
			// (non-empty orbitalName), food, power, morale, money or heatsink (both only for a
			// robotic original owner), refinery, then excavation. For single slots the last match
			// wins, except excavation, which keeps the highest researchPercentageBonus. A refinery
			// is a metal building with no research, or, on a Toxic planet, a metal building that
			// also gives research.
			for (int i = 0; i < Level.races [planet.owner].technology.Count; i++) {
				if (Level.races [planet.owner].technology [i].infrastructure != null) {
					if (Level.races [planet.owner].technology [i].infrastructure.building != null) {
						if (Level.races [planet.owner].technology [i].infrastructure.building.hasShipyard) {
							shipyardInfs.Add (Level.races [planet.owner].technology [i].infrastructure);
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.orbitalName != null && Level.races [planet.owner].technology [i].infrastructure.building.orbitalName != "") {
							orbitalInfs.Add (Level.races [planet.owner].technology [i].infrastructure);
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.foodPerTurn > 0) {
							foodInfs.Add (Level.races [planet.owner].technology [i].infrastructure);
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.foodPerHex > 0) {
							foodInfs.Add (Level.races [planet.owner].technology [i].infrastructure);
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.baseEnergyPerTurn > 0) {
							powerInfs.Add (Level.races [planet.owner].technology [i].infrastructure);
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.moraleIncrease > 0) {
							moraleInf = Level.races [planet.owner].technology [i].infrastructure;
						} else if (Level.races [planet.originalOwner].archetype == Race.Archetype.Robotic && Level.races [planet.owner].technology [i].infrastructure.building.moneyPerTurn > 0) {
							moneyInf = Level.races [planet.owner].technology [i].infrastructure;
						} else if (Level.races [planet.originalOwner].archetype == Race.Archetype.Robotic && Level.races [planet.owner].technology [i].infrastructure.building.oreRefineryBonus > 0) {
							heatsinkInf = Level.races [planet.owner].technology [i].infrastructure;
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.metalPerTurn > 0 && Level.races [planet.owner].technology [i].infrastructure.building.researchPerTurn == 0 && planet.environmentType != Planet.EnvironmentType.Toxic) {
							refinery = Level.races [planet.owner].technology [i].infrastructure;
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.metalPerTurn > 0 && Level.races [planet.owner].technology [i].infrastructure.building.researchPerTurn > 0 && planet.environmentType == Planet.EnvironmentType.Toxic) {
							refinery = Level.races [planet.owner].technology [i].infrastructure;
						} else if (Level.races [planet.owner].technology [i].infrastructure.building.researchPercentageBonus > bestResearchExtractionPercentage) {
							excavation = Level.races [planet.owner].technology [i].infrastructure;
							bestResearchExtractionPercentage = excavation.building.researchPercentageBonus;
						}
					}
					// The best road is the last entry in the race's road list. It is set once for
					// each tech that has infrastructure; with no such tech it stays Road at zero
					// cost.
					bestRoadType = Level.races [planet.owner].roadTypes [Level.races [planet.owner].roadTypes.Count - 1].type;
					bestRoadMoneyCost = Level.races [planet.owner].roadTypes [Level.races [planet.owner].roadTypes.Count - 1].costMoney;
					bestRoadMetalCost = Level.races [planet.owner].roadTypes [Level.races [planet.owner].roadTypes.Count - 1].costMetal;
				}
			}
			// Only the four list categories go through Level.council.PruneInfrastructureList; the
			// single-building picks are not filtered.
			shipyardInfs = Level.council.PruneInfrastructureList (shipyardInfs, planet.owner);
			powerInfs = Level.council.PruneInfrastructureList (powerInfs, planet.owner);
			foodInfs = Level.council.PruneInfrastructureList (foodInfs, planet.owner);
			orbitalInfs = Level.council.PruneInfrastructureList (orbitalInfs, planet.owner);


		}


		/// <summary>
		/// Builds the food, power, money, heatsink and morale candidate lists. For each colony with
		/// a free road start, every viable hex of each building is scored against that colony, and
		/// only positive scores are kept. The viable hexes are planet-wide, so one hex can appear
		/// once per colony, with scores that differ by distance.
		/// </summary>
		void BuildPriorityActions ()
		{
			// The road-start test here matches the one in IsActionPossible, so colonies that could
			// never start a road add no candidates.
			for (int i = 0; i < planet.colonies.Count; i++) {
				List <int> adjacentHexes = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1, true);

				adjacentHexes.Remove (planet.colonies [i].sq);
				for (int j = 0; j < planet.roads.Count; j++) {
					adjacentHexes.Remove (planet.roads [j].sq);
				}
				if (adjacentHexes.Count > 0) {
					// Every food building researched is considered, not only the best one, so
					// lower-tier farms can still win on local score.
					for (int j = 0; j < foodInfs.Count; j++) {
						List <int> eligibleHexes = FindViableHexesForInfrastructure (foodInfs [j]);

						for (int k = 0; k < eligibleHexes.Count; k++) {
							int score = ScoreFarm (eligibleHexes [k], foodInfs [j], planet.colonies [i]);
							if (score > 0) {
								farmActions.Add (new AIAction (foodInfs [j], score, eligibleHexes [k], i));
							}

						}
					}
				}
			}
			// Sorted by descending score so trimming and TryAction take the best first.
			if (farmActions.Count > 0) {
				farmActions.Sort ((x, y) => y.score.CompareTo (x.score));
			}

			for (int i = 0; i < planet.colonies.Count; i++) {
				List <int> adjacentHexes = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1, true);


				adjacentHexes.Remove (planet.colonies [i].sq);
				for (int j = 0; j < planet.roads.Count; j++) {
					adjacentHexes.Remove (planet.roads [j].sq);
				}
				if (adjacentHexes.Count > 0) {
					for (int j = 0; j < powerInfs.Count; j++) {
						List <int> eligibleHexes = FindViableHexesForInfrastructure (powerInfs [j]);
					
						for (int k = 0; k < eligibleHexes.Count; k++) {
						
							int score = ScorePower (eligibleHexes [k], powerInfs [j], planet.colonies [i]);
							if (score > 0) {
								powerActions.Add (new AIAction (powerInfs [j], score, eligibleHexes [k], i));
							}

						}
					}
				}
			}
			if (powerActions.Count > 0) {
				powerActions.Sort ((x, y) => y.score.CompareTo (x.score));
			}
			if (moneyInf != null) {
				for (int i = 0; i < planet.colonies.Count; i++) {
					List <int> adjacentHexes = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1, true);


					adjacentHexes.Remove (planet.colonies [i].sq);
					for (int j = 0; j < planet.roads.Count; j++) {
						adjacentHexes.Remove (planet.roads [j].sq);
					}
					if (adjacentHexes.Count > 0) {
						List <int> eligibleHexes = FindViableHexesForInfrastructure (moneyInf);
						for (int k = 0; k < eligibleHexes.Count; k++) {
							int score = ScoreMoney (eligibleHexes [k], moneyInf, planet.colonies [i]);
							if (score > 0) {
								moneyActions.Add (new AIAction (moneyInf, score, eligibleHexes [k], i));
							}

						}

					}
				}
			}
			if (moneyActions.Count > 0) {
				moneyActions.Sort ((x, y) => y.score.CompareTo (x.score));
			}
			// Heatsink candidates skip colonies that already hold maxColonies ore-refinery-bonus
			// buildings, the same cap IsActionPossible enforces.
			if (heatsinkInf != null) {
				for (int i = 0; i < planet.colonies.Count; i++) {
					int refineries = 0;
					for (int j = 0; j < planet.colonies [i].infrastructure.Count; j++) {
						if (planet.colonies [i].infrastructure [j].building.oreRefineryBonus > 0) {
							refineries += 1;
						}
					}
					// continue skips only this colony; the other colonies are still considered.
					if (refineries >= planet.maxColonies) {
						continue;
					}
					List <int> adjacentHexes = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1, true);


					adjacentHexes.Remove (planet.colonies [i].sq);
					for (int j = 0; j < planet.roads.Count; j++) {
						adjacentHexes.Remove (planet.roads [j].sq);
					}
					if (adjacentHexes.Count > 0) {
						List <int> eligibleHexes = FindViableHexesForInfrastructure (heatsinkInf);

						for (int k = 0; k < eligibleHexes.Count; k++) {
						
							int score = ScoreHeatSink (eligibleHexes [k], heatsinkInf, planet.colonies [i]);
							if (score > 0) {
								heatsinkActions.Add (new AIAction (heatsinkInf, score, eligibleHexes [k], i));
							}
						}

					}
				}
			}
			if (heatsinkActions.Count > 0) {
				heatsinkActions.Sort ((x, y) => y.score.CompareTo (x.score));
			}
			// Morale candidates are built only for a non-robotic original owner. Their target is
			// 40, higher than the 30 that TakeTurn uses for needMorale.
			if (Level.races [planet.originalOwner].archetype != Race.Archetype.Robotic && moraleInf != null) {
				int tempVal = 0;
				for (int i = 0; i < planet.infrastructure.Count; i++) {
					tempVal += planet.infrastructure [i].building.moraleIncrease;
				}
				tempVal += planet.permanentBonusMorale;
				if (Level.races [planet.owner].enableConquerMorale == false) {
					if (planet.owner != planet.originalOwner && planet.traded == false) {
						tempVal -= 40;
					}
				}
				// Rounded up here, so with a total of 25 and 8 per building, (40 - 25) / 8 = 1.875
				// becomes 2 and candidates are built.
				int amountToAdd = (int)Math.Ceiling ((double)((40 - tempVal) / (float)moraleInf.building.moraleIncrease));
				if (amountToAdd > 0) {
					for (int i = 0; i < planet.colonies.Count; i++) {
						List <int> adjacentHexes = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1, true);


						adjacentHexes.Remove (planet.colonies [i].sq);
						for (int j = 0; j < planet.roads.Count; j++) {
							adjacentHexes.Remove (planet.roads [j].sq);
						}
						if (adjacentHexes.Count > 0) {

							List <int> eligibleHexes = FindViableHexesForInfrastructure (moraleInf);

							for (int k = 0; k < eligibleHexes.Count; k++) {
								int score = ScoreMorale (eligibleHexes [k], moraleInf, planet.colonies [i]);
								if (score > 0) {
									moraleActions.Add (new AIAction (moraleInf, score, eligibleHexes [k], i));
								}
							}
						}
					}
				}
			}
			if (moraleActions.Count > 0) {
				moraleActions.Sort ((x, y) => y.score.CompareTo (x.score));
			}
		}

		/// <summary>
		/// Builds the general list: artifact excavations for research colonies, shipyards and
		/// orbitals once the planet is close to full, and refineries for the remaining colonies.
		/// Each candidate is tied to the colony it was scored for.
		/// </summary>
		void BuildInfrastructureActions ()
		{
			// Colony specialisations are refreshed first, because the excavation and refinery
			// choices below branch on them.
			for (int i = 0; i < planet.colonies.Count; i++) {
				planet.colonies [i].WorkOutSpecialisation ();
			}
			List <int> unusedResearchDeposits = new List <int> ();

			// findunusedresearchdeposits
			int unextractedResearchPoints = 0; // num things we can use the excavation on
			// Collects research-type deposits that are not inside any infrastructure territory;
			// these are the sites left for excavation.
			for (int i = 0; i < planet.deposits.Count; i++) {
				switch (planet.deposits [i].type) {
				case Deposit.DepositType.AncientRuins:
				case Deposit.DepositType.CrashedShip:
				case Deposit.DepositType.ExcavatedRuins:
				case Deposit.DepositType.ExcavatedRuins2:
				case Deposit.DepositType.ExcavatedShip:
				case Deposit.DepositType.Research:
					// available is set when some territory already covers the deposit, and only
					// uncovered deposits are counted.
					bool available = false;
					for (int j = 0; j < planet.infrastructure.Count; j++) {
						if (planet.infrastructure [j].territory.Contains (planet.deposits [i].sq)) {
							available = true;
						}
					}
					if (available == false) {
						unextractedResearchPoints += 1;
						unusedResearchDeposits.Add (planet.deposits [i].sq);
					}
					break;
				}
			}
			for (int i = 0; i < planet.colonies.Count; i++) {

				List <int> hexesAdjacent = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 1, true);
				hexesAdjacent.Remove (planet.colonies [i].sq);
				for (int j = 0; j < planet.roads.Count; j++) {
					hexesAdjacent.Remove (planet.roads [j].sq);
				}
				if (hexesAdjacent.Count > 0) {

					// Excavation candidates are added for every unused site without a score
					// filter; ScoreExcavation's -100000 for a city with no research keeps such
					// candidates at the bottom.
					if (excavation != null && planet.colonies [i].specialisation == Colony.ColonySpecialisation.Research) {
						if (unextractedResearchPoints > 0) {
							if (unusedResearchDeposits.Count > 0) {
								for (int j = 0; j < unusedResearchDeposits.Count; j++) {
									int score = ScoreExcavation (unusedResearchDeposits [j], excavation, planet.colonies [i]);
									// A Scientific planet adds sizeClass * 2 to each excavation
									// site.
									if (specialisation == PlanetAISpecialisation.Scientific) {
										score += planet.sizeClass * 2;
									}
									AIAction newAction = new AIAction (excavation, score, unusedResearchDeposits [j], i);
									actions.Add (newAction);
								}
							}
						}
					}

					if (Level.races [planet.owner].enableShipyard && planet.hasStarbase == false) {
						// Shipyards and orbitals are only offered within 4 of full infrastructure.
						// For example, 3 max colonies make the threshold 14.
						if (planet.infrastructure.Count >= (planet.maxColonies * 6) - 4) {
							if (shipyardInfs.Count > 0) {
								List <int> whereToBuild = FindViableHexesForInfrastructure (shipyardInfs [0]);
								// exclude city sites
								List <int> whereToBuildRefined1 = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 6);
								List <int> whereToBuildRefined2 = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 2);
								List <int> whereToBuildTotal = new List <int> ();
								for (int j = 0; j < whereToBuild.Count; j++) {
									// Keeps hexes inside radius 6 of the colony but outside radius
									// 2, which leaves a ring clear of the city itself; road hexes
									// are then removed.
									if (whereToBuildRefined1.Contains (whereToBuild[j]) && !whereToBuildRefined2.Contains(whereToBuild[j])) {
										whereToBuildTotal.Add (whereToBuild [j]);
									}
								}
								for (int j = 0; j < planet.roads.Count; j++) {
									whereToBuildTotal.Remove (planet.roads [j].sq);
								}
								for (int j = 0; j < shipyardInfs.Count; j++) {
									for (int k = 0; k < whereToBuildTotal.Count; k++) {
										int score = ScoreStarbase (whereToBuildTotal [k], shipyardInfs [j], planet.colonies [i], planet);
										// A Military race leader and a Military planet each add a
										// quarter. For example, 200 becomes 250, then 250 + 62 =
										// 312.
										if (Level.races [planet.owner].leader.personality == PlanetAIPersonality.Military) {
											score = score + score / 4;
										}
										if (specialisation == PlanetAISpecialisation.Military) {
											score = score + score / 4;
										}
										// ScoreStarbase returns -2000 when no ship design matches,
										// so this filter drops those shipyards.
										if (score > -1000) {
											AIAction newAction = new AIAction (shipyardInfs [j], score, whereToBuildTotal [k], i);
											actions.Add (newAction);
										}
									}
								}
							}
						}
					}
					if (orbitalInfs.Count > 0) {
						if (planet.infrastructure.Count >= (planet.maxColonies * 6) - 4) {
							List <int> whereToBuild = FindViableHexesForInfrastructure (orbitalInfs [0]);
							// exclude city sites
							List <int> whereToBuildRefined1 = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 6);
							List <int> whereToBuildRefined2 = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, 2);
							List <int> whereToBuildTotal = new List <int> ();
							for (int j = 0; j < whereToBuild.Count; j++) {
								if (whereToBuildRefined1.Contains (whereToBuild[j]) && !whereToBuildRefined2.Contains(whereToBuild[j])) {
									whereToBuildTotal.Add (whereToBuild [j]);
								}
							}
							for (int j = 0; j < planet.roads.Count; j++) {
								whereToBuildTotal.Remove (planet.roads [j].sq);
							}
							for (int j = 0; j < orbitalInfs.Count; j++) {
								// An orbital already present on this planet, matched by name, is
								// not offered again.
								bool stillNeeded = true;
								// don't build more when they're already there
								foreach (Infrastructure thisBui in planet.infrastructure) {
									if (thisBui.building.name == orbitalInfs[j].building.name) {
										stillNeeded = false;
									}
								}
								// A terraformer is only wanted on one of the listed natural
								// original environments, and not when the planet's terraform flag
								// for the race's main colony environment is already 1.
								if (stillNeeded && orbitalInfs[j].building.terraforming > 0) {
									if (planet.environmentTypeOriginal == Planet.EnvironmentType.Arid ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Desert ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Gaia ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Ice ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Ocean ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Swamp ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Terran ||
										planet.environmentTypeOriginal == Planet.EnvironmentType.Tundra) {
										if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Terran) {
											if (planet.terraformTerran == 1) {
												stillNeeded = false;
											}
										}
										if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ocean) {
											if (planet.terraformOcean == 1) {
												stillNeeded = false;
											}
										}
										if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ice) {
											if (planet.terraformIce == 1) {
												stillNeeded = false;
											}
										}
										if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Desert) {
											if (planet.terraformDesert == 1) {
												stillNeeded = false;
											}
										}

									} else {
										stillNeeded = false;
									}
								}
								if (whereToBuildTotal.Count > 0 && stillNeeded) {
									// One random ring hex is taken per orbital and removed, so two
									// orbitals for the same colony never share a hex.
									int hexRand = whereToBuildTotal [Shared.random.Next (0, whereToBuildTotal.Count)];
									whereToBuildTotal.Remove (hexRand);
									int score = ScoreOrbital (hexRand, orbitalInfs [j], planet.colonies [i], planet);
									if (score > -1000) {
										AIAction newAction = new AIAction (orbitalInfs [j], score, hexRand, i);
										actions.Add (newAction);
									}
								}
							}
						}
					}
					// Refineries are offered to colonies with no excavation work: no unused
					// research sites, no excavation tech, or a colony that does not specialise in
					// research.
					if ((unextractedResearchPoints==0 || excavation == null || planet.colonies [i].specialisation != Colony.ColonySpecialisation.Research) && refinery != null) { 
						List <int> whereToBuild = FindViableHexesForInfrastructure (refinery);
						for (int j = 0; j < whereToBuild.Count; j++) {
							int score = ScoreRefinery (whereToBuild [j], refinery, planet.colonies [i]);
							if (specialisation == PlanetAISpecialisation.Industrial) {
								score += 2;
							}

							if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Industrial) {
								score += 2;
							}
							if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Research) {
								score -= 100;
							}
							// Low metal output raises every refinery score by the shortfall. For
							// example, 10 metal produced adds 20.
							if (planet.metalProduced < 30) {
								score += 30 - planet.metalProduced;
							}
							if (score > -1000) {
								AIAction newAction = new AIAction (refinery, score, whereToBuild [j], i);
								actions.Add (newAction);
							}
						}
					}
				}
			}
			if (actions.Count > 0) {
				actions.Sort ((x, y) => y.score.CompareTo (x.score));
			}
		}




		// private methods for composing and allocating actions from the generalized stuff above

		int ScoreStarbase (int hex, Infrastructure infrastructure, Colony city, Planet planet)
		{
			// Starts at 100, adds the matching ship design's military score and subtracts the
			// distance to the city.
			int score = 0; 
			Ship starbase = null;
			for (int j = 0; j < Level.races [planet.owner].shipDesigns.Count; j++) {
				if (Level.races [planet.owner].shipDesigns [j].name == infrastructure.building.orbitalName) {
					starbase = Level.races [planet.owner].shipDesigns [j];
				}
			}
			// -2000 stays below the -1000 filter in BuildInfrastructureActions, so a shipyard
			// without a ship design never becomes an action.
			if (starbase == null) {
				return -2000;
			}
			score = 100;
			score += starbase.MilitaryScore ();

			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			return score;
		}
		int ScoreOrbital (int hex, Infrastructure infrastructure, Colony city, Planet planet)
		{
			// A flat 900 minus distance; since each orbital gets one random hex per colony, the
			// score mainly orders orbitals against other general actions.
			int score = 0;
			score = 900;

			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			return score;
		}

		/// <summary>
		/// Lists candidate hexes for a building. A building with no deposit lists takes hexes
		/// within radius 6 of each colony. One with allowed but no required deposits takes every
		/// map hex. One with required deposits takes only usable deposit sites. All three then
		/// filter by hex and planet environment, drop disallowed deposit areas, existing territory
		/// and city surroundings.
		/// </summary>
		List <int> FindViableHexesForInfrastructure (Infrastructure infr)
		{
			List <int> viableHexes = new List <int> ();
			if ((infr.building.depositRequired == null || infr.building.depositRequired.Count == 0)  && (infr.building.depositAllowed == null || infr.building.depositAllowed.Count == 0)) {
				for (int j = 0; j < planet.colonies.Count; j++) {
					List <int> adjacent = Shared.RecursiveHexList (planet.colonies [j].sq, planet.numGridsx, planet.numGridsy, 6, true);
					Shared.SortAndRemoveDuplicates (adjacent);

					for (int i = 0; i < adjacent.Count; i++) {
						if (infr.building.viableInWhichEnvironments.Contains (planet.map [adjacent [i]].environment) && infr.building.viableInWhichPlanetTypes.Contains (planet.environmentType)) {
							viableHexes.Add (adjacent [i]);
						}
					}
				}
			} else if (infr.building.depositRequired == null || infr.building.depositRequired.Count == 0) {
				for (int i = 0; i < planet.map.Length; i++) {
					if (infr.building.viableInWhichEnvironments.Contains (planet.map [i].environment) && infr.building.viableInWhichPlanetTypes.Contains (planet.environmentType)) {
						viableHexes.Add (i);
					}
				}
			} else {
				// A deposit site counts only if it is unused, not depleted, known and accessible
				// to the owner, visible, and of an allowed type.
				for (int i = 0; i < planet.deposits.Count; i++) {
					if (planet.deposits [i].used == false && planet.deposits [i].depleted == false && planet.deposits[i].known[planet.owner] == true && planet.deposits[i].accessible[planet.owner] == true && planet.IsDepositVisible (i, planet.owner)==true && infr.building.depositAllowed.Contains (planet.deposits [i].type) ) {
						if (infr.building.viableInWhichEnvironments.Contains (planet.map [planet.deposits [i].sq].environment) && infr.building.viableInWhichPlanetTypes.Contains (planet.environmentType)) {
							viableHexes.Add (planet.deposits [i].sq);
						}
					}
				}
			}
			// Take away areas with deposits that aren't allowed
			for (int i = 0; i < planet.deposits.Count; i++) {
				// A disallowed deposit removes its own hex and, for buildings with sizeInSquares >
				// 0, every hex within that radius, so no footprint can cover it. A null
				// depositAllowed skips this filter.
				if (infr.building.depositAllowed != null) {
					if (!infr.building.depositAllowed.Contains (planet.deposits [i].type)) {
						viableHexes.Remove (planet.deposits [i].sq);
						if (infr.building.sizeInSquares > 0) {
							List <int> SqDr = Shared.RecursiveHexList (planet.deposits [i].sq, planet.numGridsx, planet.numGridsy, infr.building.sizeInSquares);
							for (int j = 0; j < SqDr.Count; j++) {
								viableHexes.Remove (SqDr [j]);
							}
						}
					}
				}
			}
			// take away areas that already belong to infrastructure
			for (int i = 0; i < planet.infrastructure.Count; i++) {
				// Hexes already in any infrastructure territory are dropped.
				for (int j = 0; j < planet.infrastructure [i].territory.Count; j++) {
					viableHexes.Remove (planet.infrastructure [i].territory [j]);
				}
			}



			// Take away areas around cities
			for (int i = 0; i < planet.colonies.Count; i++) {
				// Each city hex and every hex within sizeInSquares + 1 of it are dropped, matching
				// the radius-1 city space that IsActionPossible protects.
				viableHexes.Remove (planet.colonies [i].sq);
				List <int> shitHexAdjacent = Shared.RecursiveHexList (planet.colonies [i].sq, planet.numGridsx, planet.numGridsy, infr.building.sizeInSquares + 1, true);
				for (int j = 0; j < shitHexAdjacent.Count; j++) {
					viableHexes.Remove (shitHexAdjacent [j]);
				}
			}

			return viableHexes;
		}

		int ScoreFarm (int hex, Infrastructure farm, Colony city)
		{
			// The base is food per turn divided by 30 in integer maths. For example, 90 gives 3.
			int score = farm.building.foodPerTurn / 30;
			List <int> hexesAffected = Shared.RecursiveHexList (hex, planet.numGridsx, planet.numGridsy, farm.building.sizeInSquares, true);
			// environment bonus
			if (farm.building.bonusFromEnvironment.Count > 0) {
				// For buildings with an environment bonus, each footprint hex in the race's first
				// resource environment adds 5.
				for (int i = 0; i < hexesAffected.Count; i++) {
					if (planet.map [hexesAffected [i]].environment == Level.races [planet.owner].environmentsCanAccessResourcesIn [0]) {
						score = score + 5;
					}
				}
			}
			// Both penalties can apply: a base of 0 ends at -30, a base of 3 at -7, and 10 or more
			// is untouched.
			if (score == 0) {
				score -= 20;
			}
			if (score < 10) {
				score -= 10;
			}

			// just a random bonus to only slightly promote including deposits
			for (int i = 0; i < planet.deposits.Count; i++) {
				// Each allowed deposit under the footprint adds 5, and CoffeeBeans add 100 more.
				if (farm.building.depositAllowed.Contains (planet.deposits [i].type)) {
					if (hexesAffected.Contains (planet.deposits [i].sq)) {
						score = score + 5;
						if (planet.deposits [i].type == Deposit.DepositType.CoffeeBeans) {
							score+=100;
						}
					}
				}
			}

			// The colony farm bonus counts double. For example, a 20% bonus multiplies by 1.4, so
			// 10 becomes 14.
			score = (int)(score * (1 + city.farmBonus * 2 / 100f));

			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			// Distance to the city is subtracted; BuildPriorityActions keeps only positive totals.
			score -= distTest;

			return score;

		}

		int ScorePower (int hex, Infrastructure inf, Colony city)
		{
			// Building.Update is run for this hex and city so energyPerTurn reflects this site and
			// not the last one scored.
			int score = 0;
			// run dummy energy checks to make sure score is right - we cant use the actions stats because they havent' been updated since the last infrastructure turn.

			inf.building.Update (planet, hex, city, true);
			// Energy times 10 minus distance, then fossil fuel loses 5% and nuclear gains 10%,
			// then half the city's ore refinery bonus is taken off. For example, 20 energy at
			// distance 10 gives 190, nuclear gives 209, and a 40% ore bonus scales that by 0.8 to
			// 167.
			score = inf.building.energyPerTurn;
			score = score * 10;
			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;

			// Integer division means scores under 20 lose nothing to the fossil-fuel cut.
			if (inf.building.fossilfuel) {
				score -= score / 20;
			}
			if (inf.building.nuclear) {
				score += score / 10;
			}
			float ore = city.oreRefineryBonus / 100f;
			score = (int)(score * (1 - ore * 0.5f));

			return score;

		}

		int ScoreMoney (int hex, Infrastructure inf, Colony city)
		{
			// Unlike ScorePower, the ore scaling is applied before the multiplication by 10. For
			// example, 5 money at a 20% ore bonus gives 4.5, truncated to 4, then 40 minus
			// distance.
			int score = 0;
			inf.building.Update (planet, hex, city, true);
			score = inf.building.moneyPerTurn;

			float ore = city.oreRefineryBonus / 100f;
			score = (int)(score * (1 - ore * 0.5f));
			score = score * 10;

			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			return score;
		}
		int ScoreHeatSink (int hex, Infrastructure inf, Colony city)
		{
			// The building's oreRefineryBonus is scaled down by half the city's own bonus, times
			// 10, minus distance. A city that already has a high bonus therefore rates new
			// heatsinks lower.
			int score = 0;
			// run dummy checks to make sure score is right - we cant use the actions stats because they havent' been updated since the last infrastructure turn.

			inf.building.Update (planet, hex, city, true);
			score = (int)inf.building.oreRefineryBonus;
			float ore = city.oreRefineryBonus / 100f;
			score = (int)(score * (1 - ore * 0.5f));
			score = score * 10;

			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			return score;
		}
		int ScoreMorale (int hex, Infrastructure inf, Colony city)
		{
			// Morale gain times 5 goes through the same ore scaling, times 10, minus distance. For
			// example, 8 morale at a 0% bonus gives 400 minus distance.
			int score = 0;
			// run dummy checks to make sure score is right - we cant use the actions stats because they havent' been updated since the last infrastructure turn.

			inf.building.Update (planet, hex, city, true);
			score = inf.building.moraleIncrease * 5;
			float ore = city.oreRefineryBonus / 100f;
			score = (int)(score * (1 - ore * 0.5f));
			score = score * 10;

			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			return score;
		}
		int ScoreExcavation (int hex, Infrastructure inf, Colony city)
		{	
			// Scores by the city's research, not the site: research times 30 minus distance. For
			// example, 6 research at distance 4 gives 176.
			int score = city.researchPerTurn * 3;
			score = score * 10;
	
			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			// A city with no research drops by 100000, so its excavations rank below all others.
			if (city.researchPerTurn == 0) {
				score -= 100000;
			}
			return score;
		}
		int ScoreRefinery (int hex, Infrastructure inf, Colony city)
		{
			// Reads the refinery field, not the inf parameter; the only caller passes refinery, so
			// both are the same object.
			int score = 0;
			score += refinery.building.metalPerTurn;
			List <int> hexesToExtract = Shared.RecursiveHexList (hex, planet.numGridsx, planet.numGridsy, refinery.building.sizeInSquares, true);
			int growing = 0;
			// Each footprint hex adds 4 times the depletionRate of an allowed deposit there. Gold
			// and crystals add 10, and osmium and neodymium 40, whether or not they are allowed.
			foreach (int grid in hexesToExtract) {
				bool nothingFound = true;
				for (int k = 0; k < planet.deposits.Count; k++) {
					Deposit dep = planet.deposits [k];

					if (dep.sq == grid) {
						if (refinery.building.depositAllowed.Contains (dep.type)) {
							score += dep.depletionRate * 4;
						}
						nothingFound = false;
						if (dep.type == Deposit.DepositType.GoldDeposits) {
							score += 10;
						}
						if (dep.type == Deposit.DepositType.Crystals) {
							score += 10;
						}
						if (dep.type == Deposit.DepositType.Osmium) {
							score += 40;
						}
						if (dep.type == Deposit.DepositType.Neodymium) {
							score += 40;
						}
					} 
				}
				// A hex with no deposit but with the grow environment adds twice a new grow
				// deposit's default rate to growing; that total is halved below.
				if (nothingFound == true && refinery.building.growDeposit != Deposit.DepositType.Invalid && planet.map [grid].environment == refinery.building.growDepositEnv) {
					Deposit newDeposit = new Deposit (refinery.building.growDeposit, 0, null, planet);
					growing += newDeposit.depletionRate * 2;
				}
			}
			// For example, metal 10 plus one allowed ore deposit at rate 5 gives 30. Two growable
			// hexes at rate 3 add 12, halved to 6, for 36.
			score = score + growing / 2;

			// The colony ore refinery bonus raises the score. For example, 36 at 50% gives 54,
			// before the distance is subtracted.
			score = (int)(score * (1 + city.oreRefineryBonus / 100f));
			// less scores for less nearby cities
			int distTest = planet.TestDistance (city.sq, hex);
			score -= distTest;
			return score;
		}

		/// <summary>
		/// Scores each specialisation by how much the planet needs another city of that kind. The
		/// results are index-aligned with citySpecialisations. The list is left empty on a full
		/// planet, which makes BuildCityActions produce nothing.
		/// </summary>
		public void ReScoreCitySpecialisations ()
		{
			// the aim here is to give the highest score to the specialisation that the planet has the most need of.
			// Choosing the site for the city is left to BuildCityActions

			citySpecialisationScores = new List <int> ();
			// Scores are cleared before this return, so a full planet ends with an empty score
			// list.
			if (planet.colonies.Count >= planet.maxColonies) {
				return;
			}

			foreach (Colony.ColonySpecialisation spec in citySpecialisations) {

				int score = 0;
				// Robotic original owners push farming and residential cities down by 100.
				if (spec == Colony.ColonySpecialisation.Farming && Level.races [planet.originalOwner].archetype == Race.Archetype.Robotic) {
					score -= 100;
				}
				if (spec == Colony.ColonySpecialisation.Residential && Level.races [planet.originalOwner].archetype == Race.Archetype.Robotic) {
					score -= 100;
				}

				// Matching planet specialisations add small bonuses of 1 or 2.
				if (spec == Colony.ColonySpecialisation.Industrial && specialisation == PlanetAISpecialisation.Industrial) {
					score += 2;
				}
				if (spec == Colony.ColonySpecialisation.Farming && specialisation == PlanetAISpecialisation.Residential) {
					score += 1;
				}
				if (spec == Colony.ColonySpecialisation.Residential && specialisation == PlanetAISpecialisation.Residential) {
					score += 2;
				}
				if (spec == Colony.ColonySpecialisation.Research && specialisation == PlanetAISpecialisation.Scientific) {
					score += 2;
				}
				if (spec == Colony.ColonySpecialisation.Defense && specialisation == PlanetAISpecialisation.Military) {
					score += 2;
				}
				// Research gains 3 when this owner is behind Level.myRace in research points.
				if (spec == Colony.ColonySpecialisation.Research && Level.BehindInResearchPoints (planet.owner, Level.myRace, 1f)) {
					score += 3;
				}







				// Counts unused ancient ruins and crashed ships as research sites.
				int extraResearchSites = 0;
				for (int i = 0; i < planet.deposits.Count; i++) {
					if (planet.deposits [i].type == Deposit.DepositType.AncientRuins || planet.deposits [i].type == Deposit.DepositType.CrashedShip) {
						if (planet.deposits [i].used == false) {
							extraResearchSites++;
						}
					}
				}
				// The free slots are taken from the last research colony found (6 minus its
				// infrastructure), not summed over all of them.
				int coverableResearchSites = 0;
				for (int i = 0; i < planet.colonies.Count; i++) {
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Research) {
						coverableResearchSites = 6 - planet.colonies [i].infrastructure.Count;
					}
				}
				// The surplus sites count double. For example, 5 sites and a research colony with
				// 4 buildings give 5 - 2 = 3, so +6.
				int resExdAnc = extraResearchSites - coverableResearchSites;
				if (spec == Colony.ColonySpecialisation.Research && resExdAnc > 0) {
					score += resExdAnc * 2;
				}
				// Industry adds half the planet's mineral roll, truncated.
				if (spec == Colony.ColonySpecialisation.Industrial) {
					score += planet.mineralRoll/2;
				}






				// Together with the earlier check, Defense on a Military planet gains 4 in all.
				if (spec == Colony.ColonySpecialisation.Defense && specialisation == PlanetAISpecialisation.Military) {
					score = score + 2;
				}

				// count of spec types currently
				int defSpecs = 0;
				int agSpecs = 0;
				int indSpecs = 0;
				int noSpecs = 0;
				int resSpecs = 0;
				int houseSpecs = 0;
				int shipyardSpecs = 0;
				// Counts existing colonies by specialisation for the balancing rules below.
				for (int i = 0; i < planet.colonies.Count; i++) {
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Defense) {
						defSpecs++;
					}
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Farming) {
						agSpecs++;
					}
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Industrial) {
						indSpecs++;
					}
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.None) {
						noSpecs++;
					}
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Research) {
						resSpecs++;
					}
					if (planet.colonies [i].specialisation == Colony.ColonySpecialisation.Residential) {
						houseSpecs++;
					}
					bool shipyard = false;
					List <Building> buildingList = planet.colonies [i].BuildingList (false, false);
					for (int j = 0; j < buildingList.Count; j++) {
						if (buildingList [j].shipyard != null) {
							shipyard = true;
						}
					}
				}
				// A single-city planet adds 5 to farming.
				if (spec == Colony.ColonySpecialisation.Farming && planet.maxColonies == 1) {
					score = score + 5;
				}
				// if it's only habitable for farms they need a farm
				bool arid = Level.races [planet.owner].environmentsCanPlaceColonyIn [0] == Planet.EnvironmentType.Terran && planet.percentageTerran > 0.1f;
				// Farming needs the race's first colony environment to cover more than 10% of the
				// planet, or, for Ocean, a water height above 500.
				bool desert = Level.races [planet.owner].environmentsCanPlaceColonyIn [0] == Planet.EnvironmentType.Desert && planet.percentageDesert > 0.1f;
				bool submerged = Level.races [planet.owner].environmentsCanPlaceColonyIn [0] == Planet.EnvironmentType.Ocean && planet.waterHeight > 500;
				bool arctic = Level.races [planet.owner].environmentsCanPlaceColonyIn [0] == Planet.EnvironmentType.Ice && planet.percentageIce > 0.1f;
				bool natural = planet.environmentType == Planet.EnvironmentType.Tundra || planet.environmentType == Planet.EnvironmentType.Terran || planet.environmentType == Planet.EnvironmentType.Swamp || planet.environmentType == Planet.EnvironmentType.Ocean || planet.environmentType == Planet.EnvironmentType.Ice || planet.environmentType == Planet.EnvironmentType.Gaia || planet.environmentType == Planet.EnvironmentType.Desert || planet.environmentType == Planet.EnvironmentType.Arid;
				bool farmable = (arid || desert || arctic || submerged);
				// Without a natural planet type and a farmable share, farming loses 1000, which
				// keeps it below every realistic score.
				if (spec == Colony.ColonySpecialisation.Farming && (natural == false || farmable == false)) {
					score = score - 1000;
				}
				// balance specialisations
				if (spec == Colony.ColonySpecialisation.Farming && agSpecs == 0) {
					// A first city of a kind gains: farming and industry gain sizeClass, research
					// gains 2 per surplus site, and defense gains sizeClass on planets with
					// sizeClass above 4.
					score = score + planet.sizeClass;
				}
				if (spec == Colony.ColonySpecialisation.Industrial && indSpecs == 0) {
					score = score + planet.sizeClass;
				}
				if (spec == Colony.ColonySpecialisation.Research && resSpecs == 0 && resExdAnc > 0) {
					score = score + resExdAnc * 2;
				}
				if (spec == Colony.ColonySpecialisation.Defense && defSpecs == 0 && planet.sizeClass>4) {
					score = score + planet.sizeClass;
				}

				// Repeats cost 10 per existing farm or defense city and 5 per industry, research
				// or residential city. For example, two farms already give -20.
				if (spec == Colony.ColonySpecialisation.Farming && agSpecs > 0) {
					score -= 10 * agSpecs;
				}
				if (spec == Colony.ColonySpecialisation.Defense && defSpecs > 0) {
					score -= 10 * defSpecs;
				}
				if (spec == Colony.ColonySpecialisation.Industrial && indSpecs > 0) {
					score -= 5 * indSpecs;
				}
				if (spec == Colony.ColonySpecialisation.Research && resSpecs > 0) {
					score -= 5 * resSpecs;
				}
				if (spec == Colony.ColonySpecialisation.Residential && houseSpecs > 0) {
					score -= 5 * houseSpecs;
				}
				// None loses 3 per existing colony.
				if (spec == Colony.ColonySpecialisation.None) {
					score -= 3 * planet.colonies.Count;
				}


				// Added in citySpecialisations order, keeping the two lists index-aligned.
				citySpecialisationScores.Add (score);
			}
		}

		/// <summary>
		/// Finds empty hexes where a city may go and scores each one per specialisation by nearby
		/// wanted deposits and, for farming, nearby farm environments. It stores the raw scores and
		/// then applies the city-distance penalty. Every score row stays aligned with
		/// cityableHexes.
		/// </summary>
		void WorkOutCityableHexes ()
		{
			// All three caches are replaced, so RemoveCityableHex always works on a consistent
			// set.
			citySpecialisationHexScoresUnprep = new List<List<int>> ();
			citySpecialisationHexScores = new List <List <int>> ();
			cityableHexes = new List <int> ();


			// find eligible spots
			List <int> primaryEligibleHexes = new List <int> ();
			List <int> secondaryEligibleHexes = new List <int> ();
			// Only the middle half of the map array is searched. For example, a 400-hex map scans
			// indices 100 to 299.
			for (int i = planet.map.Length/4; i < planet.map.Length*3/4; i++) {
				// Primary hexes are empty and in the race's first colony environment. Secondary
				// hexes are empty and in any other allowed environment, and are used only when no
				// primary hex exists.
				if (planet.map[i].isEmpty==true && Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == planet.map[i].environment) {
					primaryEligibleHexes.Add (i);
				} else if (planet.map[i].isEmpty==true && Level.races[planet.owner].environmentsCanPlaceColonyIn.Contains (planet.map[i].environment)) {
					secondaryEligibleHexes.Add (i);
				}
			}
			cityableHexes = primaryEligibleHexes;
			if (primaryEligibleHexes==null || primaryEligibleHexes.Count==0) {
				cityableHexes = secondaryEligibleHexes;
			}

			// Hexes within radius 1 of any deposit or road are removed.
			for (int i = 0; i < planet.deposits.Count; i++) {
				List <int> hexes = Shared.RecursiveHexList (planet.deposits [i].sq, planet.numGridsx, planet.numGridsy, 1, true);
				for (int j = 0; j < hexes.Count; j++) {
					cityableHexes.Remove (hexes [j]);
				}
			}
			for (int i = 0; i < planet.roads.Count; i++) {
				List <int> hexes = Shared.RecursiveHexList (planet.roads [i].sq, planet.numGridsx, planet.numGridsy, 1, true);
				for (int j = 0; j < hexes.Count; j++) {
					cityableHexes.Remove (hexes [j]);
				}
			}
			// With no cityable hex the score rows are left empty, which BuildCityActions treats as
			// having no site.
			if (cityableHexes.Count > 0) {
				for (int j = 0; j < citySpecialisations.Count; j++) {
					Colony.ColonySpecialisation target = citySpecialisations [j];
					List <int> hexScores = new List<int> (); 

					List <Deposit.DepositType> excavate = new List<Deposit.DepositType> ();
					List <Planet.EnvironmentType> importantEnvs = new List<Planet.EnvironmentType> ();

					// Wanted deposits depend on the specialisation and the race archetype. Uranium
					// is always wanted, and robotic races also want coal or geothermal vents,
					// depending on eatscoal.
					if (target == Colony.ColonySpecialisation.Research) {
						excavate.Add (Deposit.DepositType.AncientRuins);
						excavate.Add (Deposit.DepositType.CrashedShip);
					}
					if (target == Colony.ColonySpecialisation.Industrial) {
						excavate.Add (Deposit.DepositType.Ore);
						excavate.Add (Deposit.DepositType.GoldDeposits);
						excavate.Add (Deposit.DepositType.Crystals);
					}
					if (target == Colony.ColonySpecialisation.Farming && Level.races [planet.owner].archetype != Race.Archetype.Robotic) {
						excavate.Add (Deposit.DepositType.CoffeeBeans);
						if (Level.races [planet.owner].archetype == Race.Archetype.Aquatic) {
							excavate.Add (Deposit.DepositType.Fish);
						}
						if (Level.races [planet.owner].archetype == Race.Archetype.Reptilian) {
							excavate.Add (Deposit.DepositType.Cactus);
						}
						if (Level.races [planet.owner].archetype == Race.Archetype.Humanoid) {
							excavate.Add (Deposit.DepositType.LandAnimals);
							excavate.Add (Deposit.DepositType.Food);
						}
						for (int i = 0; i < foodInfs.Count; i++) {
							importantEnvs.AddRange (foodInfs [i].building.viableInWhichEnvironments);
						}
					}
					excavate.Add (Deposit.DepositType.Uranium);
					if (Level.races [planet.owner].archetype == Race.Archetype.Robotic) {
						if (Level.races [planet.owner].eatscoal) {
							excavate.Add (Deposit.DepositType.Coal);
						} else {
							excavate.Add (Deposit.DepositType.GeothermalVent);
						}
					}

					// Each unused wanted deposit within sizeClass + 1 adds sizeClass * 10, and
					// within sizeClass * 2 adds the same again. For example, with sizeClass 4, a
					// deposit at 5 adds 80 and one at 7 adds 40.
					for (int i = 0; i < cityableHexes.Count; i++) {
						int score = 0;
						for (int k = 0; k < planet.deposits.Count; k++) {
							int dist = planet.TestDistance (planet.deposits [k].sq, cityableHexes [i]);
							if (excavate.Contains (planet.deposits [k].type) && planet.deposits [k].used == false) {
								if (dist <= planet.sizeClass + 1) {
									score = score + planet.sizeClass * 10;
								}

								if (dist <= planet.sizeClass*2) {
									score = score + planet.sizeClass * 10;
								}
							}
							// Any deposit, wanted or not, closer than 3 costs 10000.
							if (dist < 3) {
								score = score - 10000;
							}

						}
						// Farming checks every map hex: within sizeClass a farm environment adds 1
						// and any other subtracts 1, and within twice sizeClass the same again.
						if (importantEnvs.Count > 0) {
							for (int k = 0; k < planet.map.Length; k++) {
								int dist = planet.TestDistance (k, cityableHexes [i]);

								if (dist <= planet.sizeClass) {
									if (importantEnvs.Contains (planet.map [k].environment)) {
										score += 1;
									} else {
										score -= 1;
									}

								}
								if (dist <= planet.sizeClass*2) {
									if (importantEnvs.Contains (planet.map [k].environment)) {
										score += 1;
									} else {
										score -= 1;
									}

								}
							}
						}

						// Scores follow cityableHexes order, one row per specialisation.
						hexScores.Add (score);
					}
					citySpecialisationHexScores.Add (hexScores);
				}
			}
			// The raw scores are copied into citySpecialisationHexScoresUnprep before the distance
			// penalty, so SubtractCityDist can be rerun without stacking penalties.
			citySpecialisationHexScoresUnprep = new List<List<int>> ();
			for (int i = 0; i < citySpecialisationHexScores.Count; i++) {
				List <int> newRt = new List<int> ();
				for (int j = 0; j < citySpecialisationHexScores [i].Count; j++) {
					newRt.Add (citySpecialisationHexScores [i] [j]);
				}
				citySpecialisationHexScoresUnprep.Add (newRt);
			}
			SubtractCityDist ();
		}

		/// <summary>
		/// Rebuilds the prepared scores from fresh copies of the raw ones, then subtracts a penalty
		/// for each city close to each hex. Being public, it can be rerun after colonies change.
		/// </summary>
		public void SubtractCityDist ()
		{
			// Starting from copies means repeated calls give the same result rather than adding
			// penalties again.
			citySpecialisationHexScores = new List<List<int>> ();
			for (int i = 0; i < citySpecialisationHexScoresUnprep.Count; i++) {
				List <int> newRt = new List<int> ();
				for (int j = 0; j < citySpecialisationHexScoresUnprep [i].Count; j++) {
					newRt.Add (citySpecialisationHexScoresUnprep [i] [j]);
				}
				citySpecialisationHexScores.Add (newRt);
			}
			for (int i = 0; i < cityableHexes.Count; i++) {
				for (int j = 0; j < citySpecialisations.Count; j++) {

					for (int k = 0; k < planet.colonies.Count; k++) {
						int dist = planet.TestDistance (cityableHexes [i], planet.colonies [k].sq);
						// With s = sizeClass, a city closer than 2s costs (2s - d) * s * 500, and
						// one closer than 4s costs (4s - d) * s * 500 on top. For example, s = 3
						// and d = 4 cost 3000 + 12000 = 15000.
						if (dist < planet.sizeClass*2) {
							citySpecialisationHexScores [j] [i] -= (planet.sizeClass*2 - dist) * planet.sizeClass * 500;
						}
						if (dist < planet.sizeClass*4) {
							citySpecialisationHexScores [j] [i] -= (planet.sizeClass*4 - dist) * planet.sizeClass * 500;
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the first colony and re-founds it at the best scored site. It falls back to the
		/// first cityable hex with the industry blueprint, and else to the old square. Afterwards
		/// it rebuilds the lists and tries one farm, one power and one general action, each
		/// ignoring staff and considering up to 100.
		/// </summary>
		internal void MoveFirstCity ()
		{
			// The old square is kept so the last fallback can put the city back.
			int RcolonyNum = planet.colonies [0].sq;
			planet.colonies.RemoveAt (0);
			WorkOutCityableHexes ();
			ReScoreCitySpecialisations ();
			BuildCityActions (18, null);
			ColonyBlueprint specialisation = null;
			// The best city action also fixes the blueprint. Unlike ExecuteAction, no colony cost
			// is charged here.
			if (cityActions.Count > 0) {
				
				planet.ColonisePlanet (cityActions[0].hexIndex, planet.owner);
				specialisation = cityActions [0].city;
				planet.colonies [planet.colonies.Count - 1].ApplyBlueprint (specialisation, false, false, false);
				planet.ProcessBuildQueue ();
				planet.UpdateStats (true);
			} else if (cityableHexes.Count > 0 ) {
				// cityableHexes is in map order, not score order, so this is the first free hex
				// found.
				planet.ColonisePlanet (cityableHexes[0], planet.owner);
				specialisation = Level.races [planet.owner].industryBlueprint;
				planet.colonies [planet.colonies.Count - 1].ApplyBlueprint (specialisation, false, false, false);
				planet.ProcessBuildQueue ();
				planet.UpdateStats (true);
			} else {

                // no other site found: put the city back where it was
                planet.ColonisePlanet (RcolonyNum, planet.owner);

                // The restored city gets the industry blueprint, not its old one.
                specialisation = Level.races [planet.owner].industryBlueprint;
                planet.colonies [planet.colonies.Count - 1].ApplyBlueprint (specialisation, false, false, false);
                planet.ProcessBuildQueue ();
                planet.UpdateStats (true);
			}
			// The lists must be rebuilt before the three TryAction calls, because removing and
			// founding a colony changes every colony index the old actions held.
			UpdateCommandList ();

			// The three tries run in sequence, so a farm, a power plant and a general building can
			// all be placed in this one call.
			bool doFarm = TryAction (farmActions, 100, true);
			bool doPower = TryAction (powerActions, 100, true);
			bool doActions = TryAction (actions, 100, true);
		}


		/// <summary>
		/// Fills a planet with cities at once. It sets the first colony to science and, on the
		/// homeworld, adds excavations. It then founds one city per planned specialisation and runs
		/// up to 20 simulated turns after each, with resources topped up, before restoring normal
		/// stocks.
		/// </summary>
		internal void BuildAllCities ()
		{
			
			// for cheats and AI enabling

			planet.colonies [0].blueprint = Level.races [planet.owner].scienceBlueprint;
			if (planet.Homeworld) {
				
				planet.roads = new List<Road> ();
				// Up to 6 crashed-ship or ancient-ruin sites get an excavation, each with a road
				// from colony 0 to the building just added.
				int researchDepCount = 0;
				// The excavation is fetched by name and cloned per site, so each deposit gets its
				// own instance.
				Infrastructure researcher = new Infrastructure (Building.Fetch ("Artifact Excavation").Clone (), 0, planet.owner, planet.numGridsx, planet.numGridsy);
				foreach (Deposit dep in planet.deposits) {
					if (dep.type == Deposit.DepositType.CrashedShip || dep.type == Deposit.DepositType.AncientRuins) {
						researchDepCount++;
						if (researchDepCount <= 6) {
							planet.AddInfrastructure (researcher.Clone (), dep.sq, planet.owner, true);
							planet.AutoRoad (0, planet.infrastructure.Count - 1, Road.RoadType.Road);
						}
					}
				}
			}
			planet.RefreshRoads ();
			// The city plan depends on the original owner's archetype. Robotic races get
			// Industrial, Industrial, Defense and Research; the other three archetypes get
			// Farming, Industrial, Residential and Research. The later entries need maxColonies of
			// 3, 4 and 5. For example, maxColonies 4 gives Farming, Industrial and Residential,
			// and an unlisted archetype gets none.
			List <Colony.ColonySpecialisation> cityList = new List <Colony.ColonySpecialisation> ();
			if (Level.races [planet.originalOwner].archetype == Race.Archetype.Robotic) {
				cityList.Add (Colony.ColonySpecialisation.Industrial);
	
				if (planet.maxColonies >= 3) {
					cityList.Add (Colony.ColonySpecialisation.Industrial);
				}
				if (planet.maxColonies >= 4) {
					cityList.Add (Colony.ColonySpecialisation.Defense);
				}
				if (planet.maxColonies >= 5) {
					cityList.Add (Colony.ColonySpecialisation.Research);
				}
			} else if (Level.races [planet.originalOwner].archetype == Race.Archetype.Aquatic) {
				cityList.Add (Colony.ColonySpecialisation.Farming);

				if (planet.maxColonies >= 3) {
					cityList.Add (Colony.ColonySpecialisation.Industrial);
				}
				if (planet.maxColonies >= 4) {
					cityList.Add (Colony.ColonySpecialisation.Residential);
				}
				if (planet.maxColonies >= 5) {
					cityList.Add (Colony.ColonySpecialisation.Research);
				}
			} else if (Level.races [planet.originalOwner].archetype == Race.Archetype.Reptilian) {
				cityList.Add (Colony.ColonySpecialisation.Farming);

				if (planet.maxColonies >= 3) {
					cityList.Add (Colony.ColonySpecialisation.Industrial);
				}
				if (planet.maxColonies >= 4) {
					cityList.Add (Colony.ColonySpecialisation.Residential);
				}
				if (planet.maxColonies >= 5) {
					cityList.Add (Colony.ColonySpecialisation.Research);
				}
			} else if (Level.races [planet.originalOwner].archetype == Race.Archetype.Humanoid) {
				cityList.Add (Colony.ColonySpecialisation.Farming);

				if (planet.maxColonies >= 3) {
					cityList.Add (Colony.ColonySpecialisation.Industrial);
				}
				if (planet.maxColonies >= 4) {
					cityList.Add (Colony.ColonySpecialisation.Residential);
				}
				if (planet.maxColonies >= 5) {
					cityList.Add (Colony.ColonySpecialisation.Research);
				}
			}

			// banCities keeps TakeTurn from founding its own cities while this loop places the
			// planned ones; it is cleared at the end.
			planet.aiGovernor.banCities = true;
			planet.RefreshMapEmpty ();


			// City candidates are built with the blueprint forced, and the first possible one of
			// the right specialisation is executed. Affordability is not checked, but
			// ExecuteAction still charges the colony cost.
			for (int i = 0; i < cityList.Count; i++) {
				if (cityList [i] == Colony.ColonySpecialisation.Farming) {
					BuildCityActions (16, Level.races [planet.owner].farmingBlueprint);
				}
				if (cityList [i] == Colony.ColonySpecialisation.Residential) {
					BuildCityActions (16, Level.races [planet.owner].residentialBlueprint);
				}
				if (cityList [i] == Colony.ColonySpecialisation.Defense) {
					BuildCityActions (16, Level.races [planet.owner].militaryBlueprint);
				}
				if (cityList [i] == Colony.ColonySpecialisation.Industrial) {
					BuildCityActions (16, Level.races [planet.owner].industryBlueprint);
				}
				if (cityList [i] == Colony.ColonySpecialisation.Research) {
					BuildCityActions (16, Level.races [planet.owner].scienceBlueprint);
				}


				for (int j = 0; j < cityActions.Count; j++) {
					if (cityActions [j].city.specialisation == cityList [i] && IsActionPossible (cityActions [j])) {
						ExecuteAction (cityActions [j]);
						break;
					}
				}
		
				// All colony buildings are marked paid and built, so TakeTurn's unpaid-building
				// check does not stop the simulated turns.
				for (int j = 0; j < planet.colonies.Count; j++) {
					for (int k = 0; k < planet.colonies [j].buildingHexes.Length; k++) {
						if (planet.colonies [j].buildingHexes [k].building != null) {
							planet.colonies [j].buildingHexes [k].building.paidFor = true;
							planet.colonies [j].buildingHexes [k].building.built = true;

						}
					}
				}
				planet.UpdateStats (true);

				planet.aiGovernor.UpdateCommandList ();
				int turnMaxTestSuite = 0;
				// Each pass refills metal to 10000, food to 50000, race money to 10000 and
				// population to capacity, then runs a staff-ignoring turn. Passes continue until
				// there are six buildings per colony, with 20 as the limit.
				while (planet.infrastructure.Count < planet.colonies.Count * 6 && turnMaxTestSuite < 20) {
					turnMaxTestSuite++;
					planet.metalStored = 10000;
					planet.foodStored = 50000;
					Level.races [planet.owner].spaceMoney = 10000;
					planet.populationStored = planet.populationStorage;
					planet.aiGovernor.TakeTurn (true);
					planet.UpdateStats (true);
				}
				// After the simulated turns, the planet takes a normal turn and its stocks are
				// reset: half of metal storage, full food, full population, and race money set to
				// 2000.
				planet.TakeTurn ();
				planet.metalStored = planet.metalStorage / 2;
				planet.foodStored = planet.foodStorage;
				Level.races [planet.owner].spaceMoney = 2000;
				planet.populationStored = planet.populationStorage;
				UpdateCommandList ();
			}
			planet.aiGovernor.banCities = false;

		}

		// member vars and enums
		public enum PlanetAIDifficulty
		{
			/// <summary>
			/// Difficulty only sets TakeTurn's metal grant: 25, 34, 50 or 75.
			/// </summary>
			Easy,
			Normal,
			Hard,
			Impossible
		}

		/// <summary>
		/// In this class only Military is tested, on the race leader's personality, where it raises
		/// shipyard scores by a quarter.
		/// </summary>
		public enum PlanetAIPersonality
		{
			Military,
			Intelligent,
			Industrial,
			Agricultural,
			Balanced,
			Erratic
		}

		/// <summary>
		/// Scientific, Industrial, Military and Residential change scores in this class; Shipyard
		/// and Balanced add nothing here.
		/// </summary>
		public enum PlanetAISpecialisation
		{
			Military,
			Scientific,
			Industrial,
			Shipyard,
			Residential,
			Balanced
		}

		/// <summary>
		/// Set only by SetPlanet; every method here dereferences it, so it must be set before any
		/// other call.
		/// </summary>
		[NonSerialized]
		Planet planet;
		/// <summary>
		/// General candidates (excavations, shipyards, orbitals, refineries), sorted best first and
		/// trimmed to 100.
		/// </summary>
		[NonSerialized]
		List <AIAction> actions; 
		[NonSerialized]
		List <AIAction> farmActions; 
		[NonSerialized]
		List <AIAction> powerActions; 
		[NonSerialized]
		List <AIAction> moneyActions; 
		[NonSerialized]
		List <AIAction> heatsinkActions; 
		[NonSerialized]
		List <AIAction> moraleActions; 
		[NonSerialized]
		List <AIAction> cityActions; 
		/// <summary>
		/// Every specialisation value in enum order. It is index-aligned with
		/// citySpecialisationScores and with the rows of both hex-score lists.
		/// </summary>
		[NonSerialized]
		List <Colony.ColonySpecialisation> citySpecialisations;
		[NonSerialized]
		List <int> citySpecialisationScores;
		/// <summary>
		/// Candidate city hexes. Position i matches column i of every row in
		/// citySpecialisationHexScores and citySpecialisationHexScoresUnprep.
		/// </summary>
		[NonSerialized]
		List <int> cityableHexes;
		/// <summary>
		/// Prepared hex scores: the raw scores minus the city-distance penalty from
		/// SubtractCityDist, one row per specialisation.
		/// </summary>
		[NonSerialized]
		List <List <int>> citySpecialisationHexScores;
		// we store this one so we can change score w.r.t. proximity of other cities:
		[NonSerialized]
		List <List <int>> citySpecialisationHexScoresUnprep; 
		/// <summary>
		/// The single refinery building chosen by FindInfrastructureAndRoadsEtc; ScoreRefinery
		/// reads it directly.
		/// </summary>
		[NonSerialized]
		Infrastructure refinery; 
		[NonSerialized]
		Infrastructure excavation; 
		[NonSerialized]
		List <Infrastructure> foodInfs;
		[NonSerialized]
		List <Infrastructure> powerInfs;
		[NonSerialized]
		List <Infrastructure> shipyardInfs;
		[NonSerialized]
		List <Infrastructure> orbitalInfs;
		[NonSerialized]
		Infrastructure moneyInf; 
		[NonSerialized]
		Infrastructure heatsinkInf; 	
		[NonSerialized]
		Infrastructure moraleInf; 	

		/// <summary>
		/// Serialised settings fixed by the public constructor.
		/// </summary>
		public PlanetAIDifficulty difficulty; 
		public PlanetAIPersonality personality; 
		public PlanetAISpecialisation specialisation; 
		/// <summary>
		/// While true, TakeTurn never founds a city; BuildAllCities sets it for its duration.
		/// </summary>
		public bool banCities;
		/// <summary>
		/// Set by FindInfrastructureAndRoadsEtc from the race's last road type; used for road
		/// laying and for every infrastructure cost.
		/// </summary>
		Road.RoadType bestRoadType;
		int bestRoadMoneyCost;
		int bestRoadMetalCost;
		/// <summary>
		/// Colony squares from the last check, compared in TakeTurn to detect a change in the set
		/// of cities.
		/// </summary>
		List <int> colonyList;

		/// <summary>
		/// While true, TakeTurn only runs Maintenance and the exit checks, and SetPlanet skips
		/// building the lists.
		/// </summary>
		public bool maintenanceMode;
		/// <summary>
		/// Set outside this class; TakeTurn rebuilds the lists, leaves maintenance mode and clears
		/// it.
		/// </summary>
		public bool planetBombed;


		bool hasShipyardTechBuffer;

		// small internal classes
		public class AIAction
		{
			/// <summary>
			/// Exactly one of infrastructure and city is set by the two constructors;
			/// ExecuteAction, IsActionPossible and IsActionAffordable branch on which is non-null.
			/// </summary>
			public Infrastructure infrastructure;
			public ColonyBlueprint city;
			public int score;
			public int hexIndex; 
			/// <summary>
			/// Index into planet.colonies at the time the list was built; city actions leave it 0.
			/// Any change to the colonies makes old actions stale, which is why TakeTurn rebuilds
			/// when the set of colonies changes.
			/// </summary>
			public int colonyLink;
			/// <summary>
			/// Null until IsActionPossible finds the shortest road from the colony, which the cost
			/// check and ExecuteAction then read.
			/// </summary>
			public List <int> path;

			/// <summary>
			/// Infrastructure action tied to a colony index; its path is filled later by
			/// IsActionPossible.
			/// </summary>
			public AIAction(Infrastructure inf, int score, int hex, int colony)
			{
				infrastructure = inf;
				hexIndex = hex;
				this.score = score;
				colonyLink = colony;
			}
			/// <summary>
			/// City action: blueprint, score and hex only.
			/// </summary>
			public AIAction(ColonyBlueprint city, int score, int hex)
			{
				this.city = city;
				hexIndex = hex;
				this.score = score;
			}
		}
	}
}
