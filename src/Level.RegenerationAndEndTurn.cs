/*
 * Rebuilds a level's runtime state so that planets, buildings, ships, leaders and rifts point at
 * fresh definitions and at the current star list, and runs the fixed sequence of one end-of-turn.
 * Regenerate sets Shared.regenerating for its whole run, reloads the building, module and weapon
 * pools, then calls RegeneratePlanetCities, RegeneratePlanetInfrastructure and
 * RegeneratePlanetGovernorAI for every planet. EndTurn sets Shared.executingEndTurnMethod, then
 * runs AI turns, research, random events, fleet moves, star and planet turns, trade, diplomacy and
 * income, and finally increments the turn counter. ExecuteTradeRouteAI, RollRevenantAttack and
 * RollLegendaryLeader are steps inside EndTurn and read or change the same static Level and Galaxy
 * state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.Xna.Framework;

namespace Predestination
{
	public static partial class Level
	{
		private static void Regenerate()
		{
			// The flag stays set until the last line, so code called from here can tell a
			// regeneration from normal play.
			Shared.regenerating = true;
			Shared.random = Level.random;
			Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
			
			galaxy.GenerateNebulae(
				seed, 
				galaxy.nebulated, 
				galaxy.nebulatedGroup);

			// The pools are initialised before any unique files are loaded, so the mission and
			// race entries are added to freshly reset pools.
			Building.Initialise();
			Module.Initialise();
			Weapon.Initialise();

			// Mission files are loaded only for a real mission, and before the per-race files.
			if (singleplayerMission != null && singleplayerMission.realMission)
			{
				Building.LoadIntoPoolFromFile(singleplayerMission.directory + "/Unique Buildings.txt");
				Module.LoadIntoPoolFromFile(singleplayerMission.directory + "/Unique Modules.txt");
				Weapon.LoadIntoPoolFromFile(singleplayerMission.directory + "/Unique Weapons.txt");
			}
			for (int i = 0; i < races.Count; i++)
			{
				Building.LoadIntoPoolFromFile("Content/Races/" + races[i].name + "/Unique Buildings.txt");
				Module.LoadIntoPoolFromFile("Content/Races/" + races[i].name + "/Unique Modules.txt");
				Weapon.LoadIntoPoolFromFile("Content/Races/" + races[i].name + "/Unique Weapons.txt");
			}
			for (int i = 0; i < races.Count; i++)
			{
				for (int j = 0; j < races[i].technology.Count; j++)
				{
					if (races[i].technology[j].infrastructure != null)
					{
						if (races[i].technology[j].infrastructure.building != null)
						{
							// Each technology building is replaced by a clone of the pool entry
							// with the same name, so it uses the definitions just loaded.
							races[i].technology[j].infrastructure.building = Building.Fetch(races[i].technology[j].infrastructure.building.name).Clone();
						}
					}
				}

				races[i].LoadImages();

				// The lookup is replaced with an empty dictionary before UpdateTechLookup fills
				// it, so no entries remain from the old state.
				races[i].techlookup = new Dictionary<Ship.ShipClass, ShipDesignCreator.TechLookup>();
				races[i].UpdateTechLookup();
				races[i].RefreshBlueprints();

				if (singleplayerMission != null && singleplayerMission.realMission)
				{
					Race.AddMissionModelsToRace(races[i].name, singleplayerMission);
				}

				races[i].LoadShipDesignList(GameOptions.lastSavedSlotNumber);
			}
			
			// Stars are collected first and removed afterwards, so the list is not changed while
			// it is being looped over.
			List<Star> starsToRemove = new List<Star>();
			for (int i = 0; i < galaxy.stars.Count; i++)
			{
				if (galaxy.stars[i].temporalRift == true)
				{
					starsToRemove.Add(galaxy.stars[i]);
				}
			}
			for (int i = 0; i < starsToRemove.Count; i++)
			{
				galaxy.stars.Remove(starsToRemove[i]);
			}

			// Rift stars are taken from TemporalRift.stars and added at the end, then every star
			// is renumbered so that starNumber equals its index in galaxy.stars.
			galaxy.stars.AddRange(TemporalRift.stars);
			for (int i = 0; i < galaxy.stars.Count; i++)
			{
				galaxy.stars[i].starNumber = i;
			}

			foreach (Star star in galaxy.stars)
			{
				if (star.shipyardReference == null)
				{
					// The array has one slot per race and is created only when it is missing; an
					// existing array keeps its length.
					star.shipyardReference = new Shipyard[races.Count];
				}
				foreach (Planet planet in star.planets)
				{
					planet.parentStar = star;
					// Cities are rebuilt before the first UpdateStats call, while infrastructure
					// and governors are rebuilt after it.
					RegeneratePlanetCities(planet);
				}
			}
			// Looked up by starNumber, so orion becomes the entry at that index in the renumbered
			// list.
			galaxy.orion = galaxy.stars[galaxy.orion.starNumber];

			UpdateStats();

			foreach (Star star in galaxy.stars)
			{
				foreach (Planet planet in star.planets)
				{
					RegeneratePlanetInfrastructure(planet);
					RegeneratePlanetGovernorAI(planet);
				}
			}

			foreach (TemporalRift riftObject in galaxy.rifts)
			{
				riftObject.GenerateRiftGraphics(Galaxy.nebulas.billboard, riftObject.size);
				// As with orion, each rift's star is looked up again by its starNumber in the
				// current list.
				riftObject.star = galaxy.stars[riftObject.star.starNumber];
			}

			foreach (Fleet fleet in fleets)
			{
				foreach (Ship ship in fleet.ships)
				{
					ship.Regenerate();
				}
			}

			foreach (Star star in galaxy.stars)
			{
				// Set when any existing planet of the star has an owner of zero or more; only
				// those stars search for a shipyard.
				bool playerPlanet = false;
				foreach (Planet planet in star.planets)
				{
					if (planet.exists)
					{
						if (planet.owner >= 0)
						{
							playerPlanet = true;
						}
					}

					if (planet.exists)
					{
						if (planet.surveyShipInOrbit != null)
						{
							planet.surveyShipInOrbit.Regenerate();
							planet.surveyShipInOrbit.UpdateModulesAndWeaponsAttached();
						}
					}
				}
				if (playerPlanet)
				{
					star.FindShipyard();
				}
			}

			for (int i = 0; i < races.Count; i++)
			{
				for (int j = 0; j < races[i].shipCaptains.Count; j++)
				{
					races[i].shipCaptains[j].UpdateStats();
				}
				for (int j = 0; j < races[i].planetLeaders.Count; j++)
				{
					races[i].planetLeaders[j].UpdateStats();
				}
			}
			for (int j = 0; j < availableCaptains.Count; j++)
			{
				availableCaptains[j].UpdateStats();
			}
			for (int j = 0; j < availableLeaders.Count; j++)
			{
				availableLeaders[j].UpdateStats();
			}

			((CouncilPanel)MainUI.diplomacyMenu.panels[1]).UpdatePossibleProposals();

			// Victory state and the diplomacy and popup queues are reset here, after the rebuild,
			// so none of them carry over.
			Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
			victoryCondition = VictoryScreen.VictoryCondition.None;
			diplomacyQueue = new List<Diplomacy.Event>();

			MainUI.popupQueue = new List<MainUI.PopupInfo>();

			// UpdateStats runs a second time so the values reflect the rebuilt buildings,
			// infrastructure, ships and leaders.
			UpdateStats();
			Game1.galaxyScreen.WorkOutSensorTreaties();

			Game1.galaxyScreen.updateFleetLines = true;

			Shared.regenerating = false;
		}



		/// <summary>
		/// Only a planet that has an AI governor is passed back to it; a planet with none is left
		/// unchanged.
		/// </summary>
		public static void RegeneratePlanetGovernorAI(Planet planet)
		{
			if (planet.aiGovernor != null)
			{
				planet.aiGovernor.SetPlanet(planet);
			}
		}

		/// <summary>
		/// Only existing planets with an owner of zero or more and at least one infrastructure
		/// entry are changed; all other planets return with nothing done.
		/// </summary>
		public static void RegeneratePlanetInfrastructure(Planet planet)
		{
			//Infrastructure update
            if (planet.exists)
            {
                if (planet.infrastructure != null && planet.infrastructure.Count > 0)
                {
                    if (planet.owner >= 0)
                    {
                        foreach (Infrastructure inf in planet.infrastructure)
                        {
                            // The built, powered and online flags and the shipyard are read before
                            // the building is replaced and written onto the new one, so those
                            // values survive the swap.
                            bool online = inf.building.online;
                            bool powered = inf.building.powered;
                            bool built = inf.building.built;
                            Shipyard shipyard = inf.building.shipyard;
                            if (inf.building.orbitalType == Building.OrbitalType.Shipyard)
                            {
                                Ship ship = null;
                                // The ship design is searched in the building's originalOwner race
                                // when that is zero or more, and otherwise in the planet owner's
                                // race.
                                int owner = planet.owner;
                                if (inf.building.originalOwner >= 0)
                                {
                                    owner = inf.building.originalOwner;
                                }


                                // The loop does not stop on a match, so when several designs share
                                // the name, the last one in the list is used.
                                for (int j = 0; j < races[owner].shipDesigns.Count; j++)
                                {
                                    if (races[owner].shipDesigns[j].name == inf.building.shipInFleetCombat[0])
                                    {
                                        ship = races[owner].shipDesigns[j];
                                    }
                                }
                                Infrastructure newInfrastructure = Infrastructure.GenerateStarbaseFromShip(ship);
                                Building starbase = newInfrastructure.building;
                                starbase.originalOwner = inf.building.originalOwner;

                                starbase.built = built;
                                starbase.powered = powered;
                                starbase.online = online;
                                inf.building = starbase;
                                starbase.shipyard = shipyard;
                            }
                            else
                            {
                                // Non-shipyard buildings are fetched by the infrastructure entry's
                                // name and cloned, so each planet gets its own copy.
                                Building building = Building.Fetch(inf.name).Clone();

                                building.built = built;
                                building.originalOwner = inf.building.originalOwner;
                                building.powered = powered;
                                building.online = online;
                                inf.building = building;
                                building.shipyard = shipyard;
                            }
                        }
                    }
                }
            }
		}

		public static void RegeneratePlanetCities(Planet planet)
		{
			if (!planet.exists)
			{
				return;
			}
			// Maps are indexed from zero while sizeClass starts at one, so a sizeClass of 1 uses
			// maps[0].
			planet.mapHex = PlanetScreen.maps[planet.sizeClass - 1];

			//Cities
            if (planet.colonies != null && planet.colonies.Count > 0)
            {
                if (planet.leader != null)
                {
                    // The leader is matched by name to the owner race's leader list; when several
                    // names match, the last one is used and its stats are updated.
                    for (int i = 0; i < races[planet.owner].planetLeaders.Count; i++)
                    {
                        if (races[planet.owner].planetLeaders[i].name == planet.leader.name)
                        {
                            planet.leader = races[planet.owner].planetLeaders[i];
							planet.leader.UpdateStats();
                        }
                    }
                }

                foreach (Colony colony in planet.colonies)
                {
                    colony.planet = planet;
                    if (colony.blueprint != null)
                    {
                        // The blueprint is matched by blueprintName to the owner race's blueprint
                        // list, with the last match used.
                        for (int i = 0; i < races[planet.owner].blueprintList.Count; i++)
                        {
                            if (colony.blueprint.blueprintName == races[planet.owner].blueprintList[i].blueprintName)
                            {
                                colony.blueprint = races[planet.owner].blueprintList[i];
                            }
                        }
                    }

                    foreach (Colony.BuildingHex buildingHex in colony.buildingHexes)
                    {
                        Building oldBuilding = buildingHex.building;
                        if (oldBuilding != null)
                        {
                            // online, powered, built, paidFor and the shipyard are copied from the
                            // old building to its fresh clone, which is placed on the same hex.
                            bool online = oldBuilding.online;
                            bool powered = oldBuilding.powered;
                            bool built = oldBuilding.built;
                            bool paidFor = oldBuilding.paidFor;
                            Shipyard shipyard = oldBuilding.shipyard;
                            Building building = Building.Fetch(oldBuilding.name).Clone();

                            building.built = built;
                            building.powered = powered;
                            building.online = online;
                            building.paidFor = paidFor;
                            colony.PlaceBuilding(building, oldBuilding.hexIndex, true);
                            // The shipyard is assigned after PlaceBuilding, so it is on the
                            // building whatever the placement call set.
                            building.shipyard = shipyard;
                        }
                    }
                }
            }
		}


		public static void UpdateStats()
		{
			// Passes -1 to the overload that takes an argument.
			UpdateStats(-1);
		}


		public static void EndTurn()
		{
			System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
			timer.Start();

			// The flag is cleared only at the end of this method, with Shared.endingTurn.
			Shared.executingEndTurnMethod = true;

			// The race evaluation runs once, before any AI race takes its turn.
			GalaxyAI.EvaluateAllRaces(true);
			for (int i = 0; i < races.Count; i++)
			{
				if (races[i].galaxyAI != null)
				{
					// An AI race's tax rates are set before its turn: 30 for each archetype except
					// Robotic, which gets 0.
					if (races[i].archetype != Race.Archetype.Robotic)
					{
						races[i].taxFromGDP = 30;
						races[i].productionTax = 30;
					}
					else
					{
						races[i].taxFromGDP = 0;
						races[i].productionTax = 0;
					}
					System.Diagnostics.Stopwatch timer2 = new System.Diagnostics.Stopwatch();
					timer2.Start();
					

					races[i].galaxyAI.TakeTurn();


					timer2.Stop();
				}
			}

			// Research points are calculated for all races before any project is credited.
			// TestForCompletedResearch is called for every race, even one with no current project.
			for (int i = 0; i < races.Count; i++)
			{
				races[i].CalculateResearchPoints();
			}

			for (int i = 0; i < races.Count; i++)
			{
				if (races[i].currentResearchProject != null)
				{
					races[i].currentResearchProject.researchPoints += races[i].calculatedResearchPerTurn;
				}
				TestForCompletedResearch(i);
			}

			if ((Level.galaxy.revenantsReleaseNextTurn))
			{
				RevenantActivateEvent();
			}
			for (int i = 0; i < races.Count; i++)
			{
				// Each lock counter above zero goes down by one per turn and stops at zero.
				for (int j = 0; j < races[i].spyMissionLock.Length; j++)
				{
					if (races[i].spyMissionLock[j] > 0)
					{
						races[i].spyMissionLock[j]--;
					}
				}
			}

			AdvanceMemoryEvents();
			RecalculateTreatyFavour();

			for (int i = 0; i < galaxy.stars.Count; i++)
			{
				for (int j = 0; j < galaxy.stars[i].planets.Count; j++)
				{
					Planet planet = galaxy.stars[i].planets[j];
					// Only planets marked with testForConqueredPlanet are checked.
					if (planet.exists && planet.testForConqueredPlanet)
					{
						planet.TestForConqueredPlanet();
					}
				}
			}

			Game1.galaxyScreen.WorkOutSensorTreaties();

			for (int i = 0; i < races.Count; i++)
			{
				races[i].RefreshStrategicResources();
				races[i].RefreshStrategicResourceTrade();
			}


            for (int i = 0; i < races.Count; i++)
            {
                IncrementCommandersXP(i);
            }

			for (int i = 0; i < races.Count; i++)
			{
				for (int j = 0; j < races[i].recentDiplomacyOffers.Count; j++)
				{
					// The counter is decremented and then clamped, so it never goes below zero;
					// for example, 1 becomes 0 and 0 stays 0.
					races[i].recentDiplomacyOffers[j]--;
					if (races[i].recentDiplomacyOffers[j] < 0)
					{
						races[i].recentDiplomacyOffers[j] = 0;
					}
				}
			}


			bool eventOccurred = false;
			// Random events roll only when no tutorials are queued. The checks are chained on
			// eventOccurred, so at most one of these rolls succeeds per turn, taken in the order
			// shown.
			if (TutorialPopup.tutorials.Count == 0)
			{
				eventOccurred = RollDisasterEvent();
				if (eventOccurred == false && galaxy.legendaryLeaders)
				{
					eventOccurred = RollLegendaryLeader();
				}
				// Temporal rifts and revenant events also need the player's race to have broken
				// the warp barrier. The homeworld step runs only once revenants are released, and
				// the attack roll only before that.
				if (races[myRace].brokeWarpBarrier == true)
				{
					if (eventOccurred == false && galaxy.temporalRifts)
					{
						eventOccurred = RollTemporalRift();
					}
					if (eventOccurred == false && galaxy.revenantAttacks && galaxy.revenantsReleased == true)
					{
						eventOccurred = ProcessRevenantHomeworld();
					}
					if (eventOccurred == false && galaxy.revenantAttacks && !galaxy.revenantsReleased)
					{
						eventOccurred = RollRevenantAttack();
					}
				}
			}

			DispatchFleets();

			for (int i = 0; i < fleets.Count; i++)
			{
				// Null entries are skipped here, so a null fleet does not stop the other fleets
				// from moving.
				if (fleets[i] == null)
				{
					continue;
				}
				fleets[i].AdvanceOneTurn();
				Game1.galaxyScreen.updateFleetLines = true;
			}

			IncrementTemporalRifts();

			for (int i = 0; i < races.Count; i++)
			{
				if (races[i].galaxyAI != null)
				{
					races[i].spaceMoney = 10000; //Free money cheat
				}
				// The metal cache is reset for every race before UpdateStats is recalculated.
				races[i].metalPerTurnCache = 0;
			}

			UpdateStats();

			for (int i = 0; i < galaxy.stars.Count; i++)
			{
				galaxy.stars[i].TakeTurn();
			}

			// Each planet thread still running is joined, so EndTurn waits until all planet turns
			// have finished before the trade route steps.
			for (int i = 0; i < galaxy.stars.Count; i++)
			{
				for (int j = 0; j < galaxy.stars[i].planets.Count; j++)
				{
					if (galaxy.stars[i].planets[j].takeTurnThread != null)
					{
						if (galaxy.stars[i].planets[j].takeTurnThread.IsAlive)
						{
							galaxy.stars[i].planets[j].takeTurnThread.Join();
						}
					}
				}
			}

			ExecuteTradeRouteAI();

			UpdateAllTradeRoutes();
			UpdateRaceAmbassadors();
			DiplomacyEndTurn();

			for (int i = 0; i < races.Count; i++)
			{
				UpdateCommandPoints(i);
			}

			for (int i = 0; i < races.Count; i++)
			{
				// Income is added after command points are updated; only the player's race opens
				// the tax panel when its money is below zero.
				races[i].spaceMoney += races[i].spaceMoneyPerTurn;
				if (i == myRace)
				{
					if (races[i].spaceMoney < 0)
					{
						MainUI.taskBar.AddTaxOpen(false);
					}
				}
			}
			FleetCleanup();
			FleetWeaponAdvanceOneTurn();
			IncrementXPForFleets();

			Game1.galaxyScreen.combatsToResolve = new List<int>();

			FleetCleanup();
			// Empty fleets are removed in place, and i is decremented so the fleet that moves into
			// the freed index is also checked.
			for (int i = 0; i < fleets.Count; i++)
			{
				if (fleets[i].ships.Count == 0)
				{
					fleets.RemoveAt(i);
					i--;
				}
			}
			if (PlanetScreen.instance.IsActive && (PlanetScreen.instance.hostileWindow.activated == true))
			{
				PlanetScreen.instance.hostileWindow.FindSpySatellite(myRace);
			}
			if (GalaxyScreen.instance.IsActive && GalaxyScreen.instance.systemWindow.activated == true)
			{
				if (Game1.galaxyScreen.systemWindow.newFakeFleet != null)
				{
					Game1.galaxyScreen.systemWindow.newFakeFleet.testMoving = false;
					PlanetScreen.instance.hostileWindow.FindSpySatellite(myRace);
				}
			}

			// The turn counter is incremented before the mission check and the victory test, so
			// both see the new turn number.
			turn++;
			if (singleplayerMission.realMission)
			{
				singleplayerMission.Evaluate(true);
			}

			for (int i = 0; i < races.Count; i++)
			{
				if (races[i].pauseResearch > 0)
				{
					races[i].pauseResearch--;
				}
			}


			Shared.TestForVictory();

			// The autosave check uses the turn number after the increment, so it triggers on turns
			// 40, 80 and so on.
			if (GameOptions.gameplayAutoSave && turn % 40 == 0)
			{
				ScreenManager.FadeTopScreen("Save9", "", "Autosaving ...");
			}

			Shared.endingTurn = false;
			Shared.executingEndTurnMethod = false;

			timer.Stop();
		}

		/// <summary>
		/// Gives food trade routes to AI-governed planets: a planet importing more than 100 food
		/// that no route of its owner ends at gets a route from the nearest suitable planet of the
		/// same owner.
		/// </summary>
		private static void ExecuteTradeRouteAI()
		{
			
			for (int i = 0; i < galaxy.stars.Count; i++)
			{
				for (int j = 0; j < galaxy.stars[i].planets.Count; j++)
				{
					if (galaxy.stars[i].planets[j] != null)
					{
						if (galaxy.stars[i].planets[j].exists && galaxy.stars[i].planets[j].owner >= 0)
						{
							Planet planet = galaxy.stars[i].planets[j];


							///Trade Routes
							if (planet.aiGovernor != null)
							{
								if (planet.foodImported > 100)
								{
									bool tradeRouteFound2 = false;
									// Checks whether any route of the same owner already ends at
									// this planet; if one does, no new route is made.
									for (int k = 0; k < tradeRoutes.Count; k++)
									{
										if (tradeRoutes[k].owner == planet.owner)
										{
											if (tradeRoutes[k].starDestination == planet.parentStar.starNumber &&
												tradeRoutes[k].planetDestination == planet.planetNumber)
											{
												tradeRouteFound2 = true;
											}
										}
									}

									if (!tradeRouteFound2)
									{
										List<Planet> potentialPlanets = new List<Planet>();
										List<float> potentialPlanetDist = new List<float>();

										for (int k = 0; k < galaxy.stars.Count; k++)
										{
											for (int l = 0; l < galaxy.stars[k].planets.Count; l++)
											{
												if (galaxy.stars[k].planets[l] != null)
												{
													if (galaxy.stars[k].planets[l].exists && galaxy.stars[k].planets[l].owner == planet.owner && galaxy.stars[k].planets[l] != planet)
													{
														Planet planet2 = galaxy.stars[k].planets[l];
														// A source planet must produce more than 4000 food
														// and be the destination of fewer than three of its
														// owner's routes.
														if (planet2.foodProduced > 4000)
														{
															int tradeRouteFound = 0;
															for (int x = 0; x < tradeRoutes.Count; x++)
															{
																if (tradeRoutes[x].owner == planet2.owner)
																{
																	if (tradeRoutes[x].starDestination == planet2.parentStar.starNumber &&
																		tradeRoutes[x].planetDestination == planet2.planetNumber)
																	{
																		tradeRouteFound++;
																	}
																}
															}

															if (tradeRouteFound < 3)
															{
																potentialPlanets.Add(planet2);
																// Distance is measured between the two star
																// positions, so planets in the same system are at
																// distance 0.
																float dist = Vector3.Distance(planet2.parentStar.StarPosition, planet.parentStar.StarPosition);
																potentialPlanetDist.Add(dist);
															}
														}
													}
												}
											}
										}


										Planet bestPlanet = null;
										float bestPlanetDist = float.MaxValue;
										if (bestPlanet == null)
										{
											for (int k = 0; k < potentialPlanets.Count; k++)
											{
												// Only sources closer than 100 qualify, and the
												// nearest one wins. With distances 120, 40 and 60,
												// the source at 40 is chosen.
												if (potentialPlanetDist[k] < bestPlanetDist && potentialPlanetDist[k] < 100) //How far do you want it go to?
												{
													bestPlanetDist = potentialPlanetDist[k];
													bestPlanet = potentialPlanets[k];
												}
											}
										}
										
										if (bestPlanet != null)
										{
											TradeRoute tradeRoute = new TradeRoute(planet.owner);
											tradeRoute.planetOrigin = bestPlanet.planetNumber;
											tradeRoute.starOrigin = bestPlanet.parentStar.starNumber;
											tradeRoute.starDestination = planet.parentStar.starNumber;
											tradeRoute.planetDestination = planet.planetNumber;
											tradeRoute.type = TradeRoute.TradeRouteType.Food;
											// Routes added here are seen by the checks for later
											// planets in the same pass.
											tradeRoutes.Add(tradeRoute);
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
		/// Counts down to the next revenant attack. When the counter reaches zero and a rift slot
		/// is open, it picks a target race and one of its planets and opens a revenant rift there
		/// at once.
		/// </summary>
		public static bool RollRevenantAttack()
		{
			int aiEvilModifier = 400;
			if (singleplayerMission != null && singleplayerMission.realMission)
			{
				// With -1, any race scoring zero or more can be chosen in a real mission, instead
				// of needing more than 400.
				aiEvilModifier = -1;
			}

			galaxy.revenantAttackCounter--;
			if (galaxy.revenantAttackCounter <= 0)
			{
				// When no slot is open, the counter is not reset, so it stays at zero or below and
				// the attack is tried again on the next turn.
				if (TemporalRift.IsRiftSlotOpen() == false)
				{
					return false;
				}
				// Random.Next excludes its upper bound, so a frequency of 20 with a variance of 5
				// gives 15 to 24 turns.
				galaxy.revenantAttackCounter = galaxy.revenantAttackFrequency + Shared.random.Next(-galaxy.revenantAttackVariance, galaxy.revenantAttackVariance);

				List<Planet> planets = new List<Planet>();

				GalaxyAI.EvaluateAllRaces(true);
				int first = -1;
				int firstStrength = -99999;
				int second = -1;
				int secondStrength = 0;
				int third = -1;
				int thirdStrength = 0;
				// The last race is left out of the ranking, and so are races with revenantImmunity
				// or lucky set.
				for (int i = 0; i < Level.races.Count - 1; i++)
				{
					if (!Level.races[i].revenantImmunity && !Level.races[i].lucky)
					{
						if (GalaxyAI.militaryFleetStrengthScore[i] > firstStrength && GalaxyAI.militaryFleetStrengthScore[i] > aiEvilModifier)
						{
							// A race is ranked only when it beats the current first, which pushes
							// the old first and second down. For scores 500, 800 and 600, first
							// becomes race 1 and second becomes race 0, while race 2 is not
							// ranked.
							third = second;
							thirdStrength = secondStrength;
							second = first;
							secondStrength = firstStrength;
							firstStrength = GalaxyAI.militaryFleetStrengthScore[i];
							first = i;
						}
					}
				}
				
				int race = first;


				if (second >= 0)
				{
					// The target starts as first, switches to second with a 50% chance, and then
					// to third with a 25% chance; a later roll overrides an earlier one.
					if (Shared.random.NextDouble() < 0.5)
					{
						race = second;
					}
				}
				if (third >= 0)
				{
					if (Shared.random.NextDouble() < 0.25)
					{
						race = third;
					}
				}

				//balance
				if (difficultyLevel == PlanetAI.PlanetAIDifficulty.Easy)
				{
					if (Shared.random.NextDouble() < 0.1)
					{
						race = myRace;
					}
				}
				if (difficultyLevel == PlanetAI.PlanetAIDifficulty.Normal)
				{
					if (Shared.random.NextDouble() < 0.2)
					{
						race = myRace;
					}
				}
				if (difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
				{
					if (Shared.random.NextDouble() < 0.4)
					{
						race = myRace;
					}
				}
				if (difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
				{
					if (Shared.random.NextDouble() < 0.6)
					{
						race = myRace;
					}
				}


				// With only two races, the player's race is always the target.
				if (races.Count == 2)
				{
					race = myRace;
				}

				if (race == -1)
				{
					return false;
				}
				planets = new List<Planet>();
				planets.AddRange(GalaxyAI.planetsControlled[race]);
				// The homeworld is excluded except when the recorded attack type is Insane or
				// during a real mission.
				if (galaxy.revenantAttackTypeRecorded != Galaxy.RevenantAttackType.Insane && (singleplayerMission == null || !singleplayerMission.realMission))
				{
					planets.Remove(Level.galaxy.stars[Level.races[race].homeSystem].planets[Level.races[race].homePlanet]);
				}

				if (planets.Count == 0)
				{
					return false;
				}
				Planet target = planets[Shared.random.Next(0, planets.Count)];
				TemporalRift rift = Game1.galaxyScreen.AddTemporalRift(target.parentStar.starNumber, target.planetNumber, TemporalRift.RiftType.Revenants, false);

				if (rift == null)
				{
					return false;
				}

				rift.Execute();
				// The rift opens this turn, and its close countdown is halved with integer
				// division, so 7 becomes 3.
				rift.numberofTurnsUntilOpen = 0;
				rift.open = true;
				rift.numberofTurnsUntilClose /= 2;
				return true;

			}
			return false;
		}

		/// <summary>
		/// Legendary leaders can appear only when every race except the last has broken the warp
		/// barrier.
		/// </summary>
		private static bool RollLegendaryLeader()
		{
			bool canHappen = true;
			for (int i = 0; i < races.Count - 1; i++)//the admistrator doesn't count
			{
				if (!races[i].brokeWarpBarrier)
				{
					canHappen = false;
				}
			}
			if (canHappen == false)
			{
				return false;
			}
			
			// commanderTurn is set to the current turn the first time this point is reached with
			// it still at zero.
			if (commanderTurn == 0)
			{
				commanderTurn = turn;
			}
			bool eventOccurred = false;
			for (int i = 0; i < races.Count - 1; i++)
			{
				float eventModifier = 1f;
				// Every eligible race rolls with a modifier of 1, even after an earlier one has
				// succeeded; the result is true if any roll succeeded.
				if (RollCommanderEvent(i, eventModifier))
				{
					eventOccurred = true;
				}
			}

			return eventOccurred;
		}
	}
}
