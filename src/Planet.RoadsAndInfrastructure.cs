/*
 * Maintains a planet's road network and links it to colonies and infrastructure. It places and
 * chains road segments, finds automatic road paths, and adds, replaces, reorders and demolishes
 * infrastructure and colonies. Roads form chains through linkedPrevRoadIndex and
 * linkedNextRoadIndex, and they refer to colonies and infrastructure only by list position, so
 * methods that insert, remove or reorder those lists also rewrite the positions stored on roads.
 * RefreshRoads rebuilds power, terminal flags and links outward from each colony, and several
 * changing methods end by calling it. Path finding runs CalculateRoadPath over TestRoadPath, which
 * reads the map isEmpty flags that RefreshMapEmpty resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Predestination {
	public partial class Planet {

		/// <summary>
		/// Rebuilds each road's colony link, powered and terminal flags and each infrastructure's
		/// colony link. Unless ignoregal is true, it does nothing until the galaxy exists and is
		/// generated; ReplaceInfrastructure passes true to skip that wait.
		/// </summary>
		public void RefreshRoads(bool ignoregal) {
			// The C# lock is reentrant on one thread, so ConnectRoad, which already holds this
			// lock, can call in here.
			lock (roads) {
				if (!ignoregal && (Level.galaxy == null || !Level.galaxy.generated)) return;
				for (int i = 0; i < roads.Count; i++) {
					roads[i].ResetLinks();
				}
				for (int i = 0; i < infrastructure.Count; i++) {
					// -99 marks infrastructure with no colony link. It stays -99 when no colony's
					// road reaches it. Because the linking loop below sits inside the colony loop,
					// every entry stays -99 when the planet has no colonies.
					infrastructure[i].linkedColonyIndex = -99;
				}
				for (int c = 0; c < colonies.Count; c++) {
					// A road leaves colony c when it sits on one of the colony's neighbouring
					// hexes, and its chain is walked forward from there.
					int[] hexList = Shared.HexList(colonies[c].sq, numGridsx, numGridsy);
					for (int h = 0; h < hexList.Length; h++) {
						for (int r = 0; r < roads.Count; r++) {
							if (hexList[h] == roads[r].sq) {
								var currentRoad = roads[r];
								bool finish = false;
								while (!finish) {
									// A road with no hp is never set powered here, and any other
									// road is set powered only when it is a chain head or its
									// previous road is already powered.
									if (currentRoad.hp > 0) {
										if (currentRoad.linkedPrevRoadIndex < 0 || roads[currentRoad.linkedPrevRoadIndex].powered) {
											currentRoad.powered = true;
										}
									}
									currentRoad.linkedColonyIndex = c;
									// A road with no next index is the open, terminal end of its
									// chain. Each road stepped onto after the first is cleared to
									// non-terminal.
									if (currentRoad.linkedNextRoadIndex < 0) {
										finish = true;
										currentRoad.terminal = true;
									}
									else {
										currentRoad = roads[currentRoad.linkedNextRoadIndex];
										currentRoad.terminal = false;
									}
								}
							}
						}
					}
					// A road whose terminatingHex lies inside an infrastructure's territory gives
					// that infrastructure its colony, and roadDamaged is set when that road is
					// unpowered or destroyed. This loop repeats once per colony, so later passes
					// overwrite earlier ones. When several roads end in one territory, the last
					// road in list order sets the values.
					for (int r = 0; r < roads.Count; r++) {
						for (int i = 0; i < infrastructure.Count; i++) {
							if (infrastructure[i].territory.Contains(roads[r].terminatingHex)) {
								infrastructure[i].linkedColonyIndex = roads[r].linkedColonyIndex;
								roads[r].linkedInfrastructureIndex = i;
								roads[r].terminal = false; // never "terminal" if it's connected to an infrastructure
								infrastructure[i].roadDamaged = !roads[r].powered || roads[r].hp <= 0;
							}
							// Links infrastructure anchored on a deposit's hex to that deposit; if
							// several deposits match, the last one wins.
							for (int d = 0; d < deposits.Count; d++) {
								if (deposits[d].sq == infrastructure[i].sq) {
									infrastructure[i].linkedDepositIndex = d;
								}
							}
						}
					}
				}
				for (int r = 0; r < roads.Count; r++) {
					if (roads[r].linkedInfrastructureIndex >= 0) {
						var currentRoad = roads[r];
						bool finish = false;
						while (!finish) {
							if (currentRoad.linkedPrevRoadIndex < 0) {
								finish = true;
							}
							else {
								currentRoad = roads[currentRoad.linkedPrevRoadIndex];
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Builds one new Road into roadsToPlace, not into roads, optionally chained after attach,
		/// which must be the open terminal end of a chain. Nothing is added when the hex doesn't
		/// suit the race: aquatic races need ocean unless sealed tubes are enabled, and other races
		/// need non-ocean unless aquatic tubes are enabled. The archetype comes from originalOwner,
		/// while the tube flags come from owner.
		/// </summary>
		private void PlaceRoad(List<Road> roadsToPlace, int closestHexToMouse, int rot, bool curveleft, bool curveright, Road attach, Road.RoadType type, int linkToInfrastructure) {
			lock (roads) {
				// A road can only be attached to the open end of a previous one
				if (attach != null && !attach.terminal) return;

				int prevRoadIndex = -1;
				if (attach != null) prevRoadIndex = roads.IndexOf(attach);

				if (Level.races[originalOwner].archetype == Race.Archetype.Aquatic) {
					if (map[closestHexToMouse].environment != EnvironmentType.Ocean && !Level.races[owner].enableSealedTubes) return;
				}
				else {
					if (map[closestHexToMouse].environment == EnvironmentType.Ocean && !Level.races[owner].enableAquaticTubes) return;
				}

				int[] hexList = Shared.HexList(closestHexToMouse, numGridsx, numGridsy);
				// (rot + 6) % 6 folds any rot from -6 upward into 0..5; for example, rot -1 gives
				// 5 and rot 7 gives 1.
				Road newRoad = new Road(type, closestHexToMouse, (rot + 6) % 6, false);
				roadsToPlace.Add(newRoad);

				if (attach != null) {
					// Curving right only marks attach as curved. Curving left also turns attach
					// two steps back; for example, rotate 1 becomes (1 - 2 + 12) % 6 = 5.
					if (curveright) {
						attach.curved = true;
					}
					if (curveleft) {
						attach.curved = true;
						attach.rotate = (attach.rotate - 2 + 12) % 6;
					}
					newRoad.linkedColonyIndex = attach.linkedColonyIndex;
					// Links attach forward to roads.Count, which equals the new road's index only
					// if the road is appended to the end of roads before any other road.
					int newRoadIndex = roads.Count;
					attach.LinkRoadNext(newRoadIndex);
					newRoad.LinkRoadPrev(prevRoadIndex);
				}
				else {
					// Without attach, the road takes the colony on an adjacent hex. If several
					// colonies touch it, the last one found wins; with none, linkedColonyIndex
					// keeps what the Road constructor set.
					for (int h = 0; h < hexList.Length; h++) {
						for (int c = 0; c < colonies.Count; c++) {
							if (colonies[c].sq == hexList[h]) {
								newRoad.linkedColonyIndex = c;
							}
						}
					}
				}
				newRoad.linkedInfrastructureIndex = linkToInfrastructure;
			}
		}

		/// <summary>
		/// Tries to hook road roadInd onto an infrastructure that has no colony yet
		/// (linkedColonyIndex below zero). It checks rightHex, then leftAndRightHex, then leftHex.
		/// linkToInfrastructure -1 accepts any entry; otherwise only that index is accepted. The
		/// first match marks the road non-terminal, records terminatingHex and gives the
		/// infrastructure the road's colony.
		/// </summary>
		public void ConnectRoad(int roadInd, int linkToInfrastructure) {
			lock (roads) {
				Road testRoad = roads[roadInd];
				int[] hexList = Shared.HexList(roads[roadInd].sq, numGridsx, numGridsy);
				bool linkedToInfrastructureYet = false;
				// The neighbour slots are offset by the road's rotation, and + 12 keeps the
				// dividend of % non-negative, since C# % keeps the dividend's sign. For rotate 0
				// the slots are 3, 4 and 2; for rotate 5 they are 4, 5 and 3.
				int rightHex = hexList[((3 - roads[roadInd].rotate + 12) % 6)];
				int leftHex = hexList[((2 - roads[roadInd].rotate + 12) % 6)];
				int leftAndRightHex = hexList[((4 - roads[roadInd].rotate + 12) % 6)];

				for (int i = 0; i < infrastructure.Count; i++) {
					if (!linkedToInfrastructureYet && infrastructure[i].territory.Contains(rightHex) && infrastructure[i].linkedColonyIndex < 0 && (linkToInfrastructure == -1 || linkToInfrastructure == i)) {
						testRoad.terminal = false; // never "terminal" if it's connected to an infrastructure
						linkedToInfrastructureYet = true;
						testRoad.linkedInfrastructureIndex = i;
						infrastructure[i].linkedColonyIndex = testRoad.linkedColonyIndex;
						testRoad.terminatingHex = rightHex;
					}
				}
				for (int i = 0; i < infrastructure.Count; i++) {
					if (!linkedToInfrastructureYet && infrastructure[i].territory.Contains(leftAndRightHex) && infrastructure[i].linkedColonyIndex < 0 && (linkToInfrastructure == -1 || linkToInfrastructure == i)) {
						testRoad.terminal = false; // never "terminal" if it's connected to an infrastructure
						// Reaching the leftAndRightHex slot marks the road curved without changing
						// its rotation; the leftHex case below also turns it two steps back.
						testRoad.curved = true;
						linkedToInfrastructureYet = true;
						testRoad.linkedInfrastructureIndex = i;
						infrastructure[i].linkedColonyIndex = testRoad.linkedColonyIndex;
						testRoad.terminatingHex = leftAndRightHex;
					}
				}
				for (int i = 0; i < infrastructure.Count; i++) {
					if (!linkedToInfrastructureYet && infrastructure[i].territory.Contains(leftHex) && infrastructure[i].linkedColonyIndex < 0 && (linkToInfrastructure == -1 || linkToInfrastructure == i)) {
						testRoad.terminal = false; // never "terminal" if it's connected to an infrastructure
						testRoad.curved = true;
						testRoad.rotate = (testRoad.rotate - 2 + 12) % 6; // 12 because otherwise negative becomes positive somehow
						linkedToInfrastructureYet = true;
						testRoad.linkedInfrastructureIndex = i;
						infrastructure[i].linkedColonyIndex = testRoad.linkedColonyIndex;
						testRoad.terminatingHex = leftHex;
					}
				}
				// Once a connection is made, RefreshRoads rebuilds links for the whole planet;
				// with no match nothing else changes.
				if (linkedToInfrastructureYet) {
					RefreshRoads(false);
				}
			}
		}

		/// <summary>
		/// Places a copy of infrastructureToAdd at sq and returns it. It returns null when
		/// placement isn't allowed or the new territory overlaps an existing one. Placement is
		/// allowed for AI placement, when advanced roads are enabled, or when the active planet
		/// screen holds a valid, non-empty ghost road.
		/// </summary>
		internal Infrastructure AddInfrastructure(Infrastructure infrastructureToAdd, int sq, int owner, bool placedByAi) {
			if ((true && placedByAi) || GameOptions.planetScreenAdvancedRoadsEnabled || (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.ghostRoad != null && PlanetScreen.instance.ghostRoad.Count > 0 && PlanetScreen.instance.ghostRoadValid)) {
				// The new entry is built from the building's Clone, and the name and both
				// descriptions are then copied onto it.
				Infrastructure newInfrastructure = new Infrastructure(infrastructureToAdd.building.Clone(), sq, owner, numGridsx, numGridsy);
				newInfrastructure.name = infrastructureToAdd.name;
				newInfrastructure.building.description = infrastructureToAdd.building.description;
				newInfrastructure.building.basedescription = infrastructureToAdd.building.basedescription;
				// Any hex shared with an existing territory rejects the placement before the
				// planet's lists or resources are touched.
				foreach (Infrastructure inf in infrastructure) {
					foreach (int hexinf in inf.territory) {
						if (newInfrastructure.territory.Contains(hexinf)) {
							return null;
						}
					}
				}
				if (newInfrastructure.building.hasShipyard) {
					newInfrastructure.building.shipyard = new Shipyard(parentStar.starNumber, planetNumber, owner, newInfrastructure.building.constructionSpeed);
					Level.galaxy.stars[parentStar.starNumber].FindShipyard();
				}
				newInfrastructure.building.built = true;
				RefreshInfrastructure(newInfrastructure);
				/// reefs - auto generate for free when built
				if (!(newInfrastructure.building.growDeposit == Deposit.DepositType.Invalid)) {
					if (Level.races[owner].archetype == Race.Archetype.Aquatic) {
						int reefCount = newInfrastructure.territory.Count / 4;
						if (Level.races[owner].enablePreSeededReefs) reefCount = newInfrastructure.territory.Count / 2;
						int temp = newInfrastructure.building.growDepositTurns;
						newInfrastructure.building.growDepositTurns = 0;
						for (int i = 0; i < reefCount; i++) {
							ProcessDepositGrowth(newInfrastructure);
						}
						newInfrastructure.building.growDepositTurns = temp;
						newInfrastructure.building.growDepositTurnsCounter = 0;
					}
				}
				/// reefs end
				infrastructure.Add(newInfrastructure);
				// The new entry is last in infrastructure at this point, so Count - 1 is its index
				// until ReOrderInfrastructure moves it and remaps road links to match.
				bool ghostRoadWasUsedToBuildInfrastructure = false;
				// In simple-road mode, a human player's ghost road becomes real roads linked to
				// the new entry. Otherwise, each terminal road inside RecursiveHexList of sq with
				// size sizeInSquares + 1 is connected to it through ConnectRoad.
				if (!placedByAi && !GameOptions.planetScreenAdvancedRoadsEnabled) {
					if (PlanetScreen.instance != null && PlanetScreen.instance.ghostRoad != null && PlanetScreen.instance.ghostRoad.Count > 0 && PlanetScreen.instance.ghostRoadValid) {
						for (int r = 0; r < PlanetScreen.instance.ghostRoad.Count; r++) {
							AddRoad(PlanetScreen.instance.ghostRoad[r].type, PlanetScreen.instance.ghostRoad[r].sq, infrastructure.Count - 1);
							// AddInfrastructure doesn't use a route right away... that happens at the next turn.
							// Fortunately we can just correctly designate costs here.
						}
						// The ghost road's metal and money costs are charged once for the whole
						// route, after all its segments are added.
						metalStored -= PlanetScreen.instance.ghostRoadMetalCost;
						Level.races[owner].spaceMoney -= PlanetScreen.instance.ghostRoadMoneyCost;
					}
				}
				else {
					List<int> territoryAndAdjacents = Shared.RecursiveHexList(sq, numGridsx, numGridsy, infrastructureToAdd.building.sizeInSquares+1);
					for (int i = 0; i < roads.Count; i++) {
						if (roads[i].terminal && territoryAndAdjacents.Contains(roads[i].sq)) {
							ConnectRoad(i, infrastructure.Count - 1);
							ghostRoadWasUsedToBuildInfrastructure = true;
						}
					}
				}
				// Reordering comes after the roads are linked, so their linkedInfrastructureIndex
				// values are remapped together with the list.
				ReOrderInfrastructure();

				if (!placedByAi) Level.RefreshMoneyPerTurn();

				if (newInfrastructure.building.hasShipyard) {
					newInfrastructure.building.shipyard = new Shipyard(parentStar.starNumber, planetNumber, owner, newInfrastructure.building.constructionSpeed);
					Level.galaxy.stars[parentStar.starNumber].FindShipyard();
				}
				// These refreshes run on the final list order; mission evaluation is skipped while
				// the end-turn method is executing.
				UpdateDeposits();
				UpdateMap(false);
				RefreshMapEmpty();
				RefreshRoads(false);
				UpdateStats();
				if (!Shared.executingEndTurnMethod) {
					if (Level.singleplayerMission.realMission) {
						Level.singleplayerMission.Evaluate(false);
					}
				}
				return newInfrastructure;
			}
			return null;
		}

		/// <summary>
		/// Swaps the entry at indexOfInfrastructureToReplace for a new building of
		/// infrastructureToAdd's type. It keeps the same index and owner, so road links by index
		/// still point at it. It does no overlap test and no cost handling.
		/// </summary>
		internal void ReplaceInfrastructure(Infrastructure infrastructureToAdd, int indexOfInfrastructureToReplace) {

			// When a size-1 building is replaced by a size-0 one, the anchor moves to the
			// terminatingHex of a linked road inside the old territory, so the single-hex building
			// sits at the road's end. Otherwise the old anchor stays.
			int sq = infrastructure[indexOfInfrastructureToReplace].sq;
			/// If we're switching between 0x0 and 1x1 buildings, we may need to update the sq
			if (infrastructure[indexOfInfrastructureToReplace].building.sizeInSquares == 1 && infrastructureToAdd.building.sizeInSquares == 0) {
				// step one: find out if there's a road linked to this infrastructure
				for (int r = 0; r < roads.Count; r++) {
					if (roads[r].linkedInfrastructureIndex == indexOfInfrastructureToReplace && infrastructure[indexOfInfrastructureToReplace].territory.Contains(roads[r].terminatingHex)) {
						sq = roads[r].terminatingHex;
					}
				}
			}
			var newInfra = new Infrastructure(infrastructureToAdd.building.Clone(), sq, infrastructure[indexOfInfrastructureToReplace].owner, numGridsx, numGridsy);
			infrastructure[indexOfInfrastructureToReplace] = newInfra;
			// Passing true lets this run even before the galaxy is generated.
			RefreshRoads(true); /// this might seem excessive, replacing roads everywhere! I need to do this since if there is a planet-wide-size road this hex might be referenced in it, and we need to update those references
			RefreshInfrastructure(newInfra);
			if (!Shared.executingEndTurnMethod) {
				if (Level.singleplayerMission.realMission) {
					Level.singleplayerMission.Evaluate(false);
				}
			}
		}

		/// <summary>
		/// Recomputes an infrastructure's connected deposits, total amount, depletion rate and base
		/// amount, and evens out the amounts of its live deposits. A deposit qualifies when it lies
		/// in the territory, its type is allowed or required, it isn't deepcore unless the owner
		/// can deep-core mine, and it is accessible and not hidden to the owner.
		/// </summary>
		private void RefreshInfrastructure(Infrastructure infra) {

			infra.shutdownDueToResourceDepletion = false;

			infra.depositsConnected = new List<int>();
			int depositTotal = 0;
			int depositDepletionRate = 0;
			int depositCount = 0;
			int baseDepositTotal = 0;
			/// Reassign deposit amount based on number of deposits per infrastructure element, and track depletion rate
			for (int j = 0; j < deposits.Count; j++) {
				if (infra.territory.Contains(deposits[j].sq)
					&& (infra.building.depositAllowed.Contains(deposits[j].type) || infra.building.depositRequired.Contains(deposits[j].type))
					&& (!deposits[j].deepcore || Level.races[infra.owner].enableDeepCoreMining)
					&& (deposits[j].accessible[infra.owner])
					&& (!deposits[j].hidden[infra.owner])) {
					if (!deposits[j].depleted) {
						if (deposits[j].canDeplete) depositDepletionRate += deposits[j].depletionRate;
						depositTotal += deposits[j].depositAmount;
						baseDepositTotal += deposits[j].depositAmountMax;
						depositCount++;
					}
					// Depleted deposits still count as connected but add nothing to the totals or
					// the count.
					infra.depositsConnected.Add(j);
				}
			}
			// The truncated average is written back to every qualifying live deposit. For example,
			// amounts 10 and 15 give 25 / 2 = 12.5, so each becomes 12 and infra.depositAmount
			// becomes 24. With no live deposits this is 0 / 0f, but no deposit receives the result
			// and its product with 0 is 0.
			int amountDividedByConnections = (int)(depositTotal / (float)depositCount);
			for (int j = 0; j < deposits.Count; j++) {
				if (infra.territory.Contains(deposits[j].sq)
					&& (infra.building.depositAllowed.Contains(deposits[j].type) || infra.building.depositRequired.Contains(deposits[j].type))
					&& (!deposits[j].deepcore || Level.races[infra.owner].enableDeepCoreMining)
					&& (deposits[j].accessible[infra.owner])
					&& (!deposits[j].hidden[infra.owner])) {
					if (!deposits[j].depleted) {
						deposits[j].depositAmount = amountDividedByConnections;
					}
					else {
						// Only a depleted Coal deposit in range shuts the building down.
						if (deposits[j].type == Deposit.DepositType.Coal) infra.shutdownDueToResourceDepletion = true;
					}
				}
			}
			infra.depletionRate = depositDepletionRate;
			infra.depositAmount = amountDividedByConnections * depositCount; // the reason we do this roundabout thing is to make it so that it always divides neatly into the depositCount
			infra.baseDepositAmount = baseDepositTotal; // this is used now for knowing what the deposits were before anything was deducted

			// research bonus from asteroid research
			if (infra.building.researchPercentageBonus > 0f) {
				// For buildings with a research bonus, depletionRate is overwritten with the
				// linked colony's research: each building's researchPerTurn plus researchPerK
				// times population in thousands, truncated. For example, researchPerK 3 at 2500
				// population adds 7. Without a linked colony the value becomes 0.
				int originalResearchForcolony = 0;
				if (infra.linkedColonyIndex >= 0) {
					List<Building> buildingsWithGoobers = colonies[infra.linkedColonyIndex].BuildingList(true);
					for (int b = 0; b < buildingsWithGoobers.Count; b++) {
						originalResearchForcolony += buildingsWithGoobers[b].researchPerTurn;
						originalResearchForcolony += (int)(buildingsWithGoobers[b].researchPerK * (colonies[infra.linkedColonyIndex].populationLivingHereCache / 1000f));
					}
				}
				infra.depletionRate = originalResearchForcolony;
			}
		}

		/// <summary>
		/// Places each entry once, in the first category it matches, keeping old relative order
		/// within a category. indexOrder[newIndex] records each entry's old index for the road
		/// remap. It runs only for an existing, owned planet with a non-empty list.
		/// </summary>
		internal void ReOrderInfrastructure() {
			if (exists && !(owner < 0)) {
				if (infrastructure != null && infrastructure.Count > 0) {
					var indexOrder = new List<int>();
					var newinfrastructure = new List<Infrastructure>();
					/// Okay... THIS is going to be complicated.  We're going to reorder the infrastructure so that it fits a certain order.  This order will include:
					/// FOOD PRODUCTION FIRST // FOOD MUST BE REORDERED FIRST OR THE IMPROVED FARMS WILL NOT BE LINKED
					/// Energy production
					/// Shipyards
					/// Fleet combat buildings
					/// Anything that's an orbital
					/// anything that produces money
					/// anything that produces metals
					/// anything else

					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null) {
							// Each building's Update runs before any category test reads its
							// figures.
							infrastructure[i].building.Update(this, infrastructure[i].sq, null, true);
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && (infrastructure[i].building.foodPerTurn > 0 || infrastructure[i].building.foodPerHex > 0)) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && infrastructure[i].building.energyPerTurn > 0) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && infrastructure[i].building.hasShipyard) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && infrastructure[i].building.shipInFleetCombat != null && infrastructure[i].building.shipInFleetCombat.Count > 0) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && infrastructure[i].building.orbitalType != Building.OrbitalType.None) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && infrastructure[i].building.moneyPerTurn > 1) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null && infrastructure[i].building.metalPerOreDeposit > 0) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}

					// The final pass adds every remaining entry that has a building; an entry
					// whose building is null matches no pass and isn't carried into the new list.
					for (int i = 0; i < infrastructure.Count; i++) {
						if (infrastructure[i].building != null) {
							if (!newinfrastructure.Contains(infrastructure[i])) {
								newinfrastructure.Add(infrastructure[i]);
								indexOrder.Add(i);
							}
						}
					}
					infrastructure = newinfrastructure;
					/// Link the roads to the new order
					for (int r = 0; r < roads.Count; r++) {
						if (roads[r].linkedInfrastructureIndex >= 0) {
							// Shifting every link by 1000 first stops a road just remapped to new
							// index i from matching again as old index i later in the loop. For
							// example, an entry moving from 3 to 0 turns a link of 3 into 1003,
							// then into 0.
							roads[r].linkedInfrastructureIndex += 1000; // to make sure there won't be conflicts when we try to swap positions
						}
					}
					for (int i = 0; i < indexOrder.Count; i++) {
						for (int r = 0; r < roads.Count; r++) {
							if (roads[r].linkedInfrastructureIndex == (1000 + indexOrder[i])) {
								roads[r].linkedInfrastructureIndex = i;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a road from a colony to infrastructure linkToInfrastructure along
		/// CalculateRoadPath, adding one road per path hex in order. Returns false for negative
		/// indices, for no path, or at the first AddRoad failure; roads added before a failure
		/// stay.
		/// </summary>
		public bool AutoRoad(int originatingColony, int linkToInfrastructure, Road.RoadType type) {
			if (linkToInfrastructure < 0) return false;
			if (originatingColony < 0) return false;
			// Path finding reads isEmpty, so the flags are refreshed first.
			RefreshMapEmpty();
			List<int> roadPathToTest = CalculateRoadPath(originatingColony, linkToInfrastructure);
			if (roadPathToTest != null && roadPathToTest.Count > 0) {
				for (int i = 0; i < roadPathToTest.Count; i++) {
					if (!AddRoad(type, roadPathToTest[i], linkToInfrastructure)) {
						return false;
					}
				}
				return true;
			}
			else {
				return false;
			}
		}
		/// <summary>
		/// Finds the first index whose entry == whichInfrastructure and delegates to the index
		/// overload; returns false when the entry isn't in the list.
		/// </summary>
		public bool AutoRoad(int originatingColony, Infrastructure whichInfrastructure, Road.RoadType type) {
			for (int i = 0; i < infrastructure.Count; i++) {
				if (infrastructure[i] == whichInfrastructure) {
					return AutoRoad(originatingColony, i, type);
				}
			}
			return false;
		}
		// this option is for tools that need to track the route but don't want to add the route
		public List<int> CalculateRoadPath(int originatingColony, Infrastructure inf) {
			// As a side effect, rebuilds inf.territory from its anchor and size. It then tries
			// every colony neighbour without a road against every territory hex and keeps the
			// shortest TestRoadPath result, with ties keeping the first found. It returns null
			// when every neighbour holds a road, and an empty list when no pair yields a path.
			int[] hexList = Shared.HexList(colonies[originatingColony].sq, numGridsx, numGridsy);
			inf.territory = new List<int>();
			if (inf.building.sizeInSquares > 0) {
				inf.territory = Shared.RecursiveHexList(inf.sq, numGridsx, numGridsy, inf.building.sizeInSquares);
			}
			else {
				inf.territory.Add(inf.sq);
			}
			var hexertest = new List<int>();
			for (int i = 0; i < roads.Count; i++) {
				hexertest.Add(roads[i].sq);
			}

			var possibleSpotsToLinkRoad = new List<int>();
			for (int s = 0; s < 6; s++) {
				if (!hexertest.Contains(hexList[s]))
					possibleSpotsToLinkRoad.Add(hexList[s]);
			}
			if (!(possibleSpotsToLinkRoad.Count > 0)) return null;
			List<int> possibleRoadPathArray = new List<int>();
			int possibleRoadLength = int.MaxValue;
			for (int t = 0; t < inf.territory.Count; t++) {
				for (int i = 0; i < possibleSpotsToLinkRoad.Count; i++) {
					var possibleResult = TestRoadPath(possibleSpotsToLinkRoad[i], inf.territory[t]);
					if (possibleResult != null && possibleResult.Count < possibleRoadLength) {
						possibleRoadPathArray = possibleResult;
						possibleRoadLength = possibleResult.Count;
					}
				}
			}
			return possibleRoadPathArray;
		}
		private List<int> CalculateRoadPath(int originatingColony, int linkToInfrastructure) {
			return CalculateRoadPath(originatingColony, infrastructure[linkToInfrastructure]);
		}

		/// <summary>
		/// Walks greedily from startHex toward endHex with backtracking. The result lists the hexes
		/// to pave from startHex onward and excludes endHex, so equal hexes give an empty list. It
		/// returns null when stuck at its start or when the path or dead-end list grows past
		/// sizeClass * 15, which is 30 hexes for sizeClass 2.
		/// </summary>
		public List<int> TestRoadPath(int startHex, int endHex) {


			var possibleRoadArray = new List<int>();
			var badPaths = new List<int>();
			int currentHexFocus = startHex;
			while (currentHexFocus != endHex) {
				possibleRoadArray.Add(currentHexFocus);
				int[] hexList = Shared.HexList(currentHexFocus, numGridsx, numGridsy);
				int prevHexIndex = -1;
				// The direction of travel comes from the previous hex: on the first step it is the
				// first neighbour holding a colony, and later it is the previous path hex. With no
				// colony beside startHex there is no candidate, and the walk ends with null.
				if (possibleRoadArray.Count == 1) {
					for (int h = 0; h < hexList.Length; h++) {
						for (int c = 0; c < colonies.Count; c++) {
							if (hexList[h] == colonies[c].sq) {
								prevHexIndex = h;
								break;
							}
						}
						if (prevHexIndex >= 0) break;
					}
				}
				else {
					for (int h = 0; h < hexList.Length; h++) {
						if (hexList[h] == possibleRoadArray[possibleRoadArray.Count - 2]) {
							prevHexIndex = h;
							break;
						}
					}
				}

				float shortestDistance = float.MaxValue;
				int shortestDistanceHexIndex = -99;

				if (prevHexIndex >= 0) {
					var validHexesRightLeft = new List<int>();
					// Only three neighbours on the far side from the previous hex are candidates.
					// With the previous hex at slot 1, the rotation is 5 and the candidates are
					// slots 4, 5 and 3.
					int checkForRightRotateFromHexList = (6 - prevHexIndex) % 6;

					int hexRightFromPrev = hexList[((3 - checkForRightRotateFromHexList + 12) % 6)];
					int hexAfterPrev = hexList[((4 - checkForRightRotateFromHexList + 12) % 6)];
					int hexLeftFromPrev = hexList[((2 - checkForRightRotateFromHexList + 12) % 6)];
					validHexesRightLeft.Add(hexRightFromPrev);
					validHexesRightLeft.Add(hexAfterPrev);
					validHexesRightLeft.Add(hexLeftFromPrev);
					for (int h = 0; h < validHexesRightLeft.Count; h++) {
						bool innative = false;
						if (Level.races[originalOwner].archetype == Race.Archetype.Aquatic) {
							innative = (map[validHexesRightLeft[h]].environment == EnvironmentType.Ocean || Level.races[owner].enableSealedTubes);
						}
						else {
							innative = (map[validHexesRightLeft[h]].environment != EnvironmentType.Ocean || Level.races[owner].enableAquaticTubes);
						}
						// A candidate must be empty or the target, not already on the path or
						// marked bad, and suited to the race's environment as in PlaceRoad. It
						// must also lie outside every colony's centre and first ring.
						bool canBuildHere = true;

						/// Cannot overwrite colony buildzones... always come off them, ergo check for each colony if this hex is in its buildzone
						for (int c = 0; c < colonies.Count; c++) {
							List<int> colonyCentreAndAdjacents = Shared.RecursiveHexList(colonies[c].sq, numGridsx, numGridsy, 1);
							if (colonyCentreAndAdjacents.Contains(validHexesRightLeft[h])) {
								canBuildHere = false;
							}
						}
						bool isEmptyHex = map[validHexesRightLeft[h]].isEmpty;
						if (((isEmptyHex || validHexesRightLeft[h] == endHex) && !possibleRoadArray.Contains(validHexesRightLeft[h]) && !badPaths.Contains(validHexesRightLeft[h]))
							&& innative && canBuildHere) {
							// The distance is also measured with the candidate shifted by 9830400
							// on x in each direction, and the smallest of the three counts. The
							// closest candidate wins, with ties going to the earlier of
							// hexRightFromPrev, hexAfterPrev and hexLeftFromPrev.
							float distance = Vector3.Distance(mapHex[validHexesRightLeft[h]].center, mapHex[endHex].center);
							float distance2 = Vector3.Distance(mapHex[validHexesRightLeft[h]].center + new Vector3(9830400f, 0, 0), mapHex[endHex].center);
							float distance3 = Vector3.Distance(mapHex[validHexesRightLeft[h]].center - new Vector3(9830400f, 0, 0), mapHex[endHex].center);
							if (distance < shortestDistance) {
								shortestDistance = distance;
								shortestDistanceHexIndex = validHexesRightLeft[h];
							}
							if (distance2 < shortestDistance) {
								shortestDistance = distance2;
								shortestDistanceHexIndex = validHexesRightLeft[h];
							}
							if (distance3 < shortestDistance) {
								shortestDistance = distance3;
								shortestDistanceHexIndex = validHexesRightLeft[h];
							}
						}
					}
				}
				if (shortestDistanceHexIndex == -99) {
					/// No possible paths - back up one or abort this expedition
					/// MAX LENGTH 15 per size class (including AI special buildings)
					if (possibleRoadArray.Count > sizeClass * 15) {
						return null;
					}
					/// ALSO MAX LENGTH 15 for bad paths (to prevent it from hanging waay too long)
					if (badPaths.Count > sizeClass * 15) {
						return null;
					}
					// To backtrack, the dead-end hex is marked bad and removed, and focus returns
					// to the previous hex. That hex is removed too because the loop adds the focus
					// hex back at its top.
					if (possibleRoadArray.Count > 1 && !badPaths.Contains(currentHexFocus)) {
						badPaths.Add(currentHexFocus);
						possibleRoadArray.RemoveAt(possibleRoadArray.Count - 1);
						currentHexFocus = possibleRoadArray[possibleRoadArray.Count - 1];
						possibleRoadArray.RemoveAt(possibleRoadArray.Count - 1);
						continue;
					}
					return null;
				}
				currentHexFocus = shortestDistanceHexIndex;
			}
			return possibleRoadArray;
		}

		/// <summary>
		/// Computes hex distance between two grid indices with horizontal wrap. Each index splits
		/// into x = sq % numGridsx and y = sq / numGridsx, the distance is (|dx| + |d(x + y)| +
		/// |dy|) / 2, and the source is also tried shifted by ±numGridsx. With numGridsx 10, hexes
		/// 0 and 9 are 9 apart directly but 1 apart through the wrap, so 1 is returned.
		/// </summary>
		public int TestDistance(int startHex, int endHex) {
			int sourceRowSum = (startHex % numGridsx);
			int sourceColumnSum = ((startHex - sourceRowSum) / numGridsx);
			int destRowSum = (endHex % numGridsx);
			int destColumnSum = ((endHex - destRowSum) / numGridsx);
			int possibility = ((Math.Abs(sourceRowSum - destRowSum) + Math.Abs((sourceRowSum + sourceColumnSum) - (destRowSum + destColumnSum)) + Math.Abs(sourceColumnSum - destColumnSum)) / 2);
			int possibility2 = ((Math.Abs(sourceRowSum + numGridsx - destRowSum) + Math.Abs((sourceRowSum + numGridsx + sourceColumnSum) - (destRowSum + destColumnSum)) + Math.Abs(sourceColumnSum - destColumnSum)) / 2);
			int possibility3 = ((Math.Abs(sourceRowSum -numGridsx - destRowSum) + Math.Abs((sourceRowSum -numGridsx + sourceColumnSum) - (destRowSum + destColumnSum)) + Math.Abs(sourceColumnSum - destColumnSum)) / 2);
			int shortestDistanceWorldWrapping = Math.Min(possibility, Math.Min(possibility2, possibility3));
			return shortestDistanceWorldWrapping;
		}

		/// <summary>
		/// Resets every hex to empty, then marks occupied the hexes under non-destroyed deposits
		/// with sq above zero and each colony's hex plus its first ring. Roads and infrastructure
		/// aren't marked here. TestRoadPath treats the remaining empty hexes as buildable.
		/// </summary>
		public void RefreshMapEmpty() {
			if (map == null) return;
			if (map.Length == 0) return;
			for (int i = 0; i < map.Length; i++) {
				map[i].isEmpty = true;
			}
			if (deposits != null) {
				for (int i = 0; i < deposits.Count; i++) {
					if (deposits[i].sq > 0) {
						if (!deposits[i].destroyed) {
							map[deposits[i].sq].isEmpty = false;
						}
					}
				}
			}
			if (colonies != null) {
				for (int i = 0; i < colonies.Count; i++) {
					List<int> neighbors = Shared.RecursiveHexList(colonies[i].sq, numGridsx, numGridsy, 1);
					map[colonies[i].sq].isEmpty = false;
					for (int n = 0; n < neighbors.Count; n++) {
						map[neighbors[n]].isEmpty = false;
					}
				}
			}
		}

		/// <summary>
		/// Clears every race's isScoutSent flag on every hex, then marks the hexes covered by each
		/// scout's survey missions. Each map hex's isScoutSent is indexed by race, so it must hold
		/// an entry for every race in Level.races.
		/// </summary>
		public void RefreshScoutSent() {
			for (int r = 0; r < Level.races.Count; r++) {
				for (int h = 0; h < map.Length; h++) {
					map[h].isScoutSent[r] = false;
				}
			}

			foreach (PlanetScout scout in scoutDrones) {
				for (int s = 0; s < scout.surveyMissionSquare.Count; s++) {
					if (scout.surveyMissionManual[s]) {
						// Manual missions mark the whole area using the scout race's scoutArea,
						// while other missions mark only the target hex. Either way the marks go
						// to the scout's own race.
						List<int> area = Shared.RecursiveHexList(scout.surveyMissionSquare[s], numGridsx, numGridsy, Level.races[scout.owner].scoutArea);
						for (int a = 0; a < area.Count; a++) {
							map[area[a]].isScoutSent[scout.owner] = true;
						}
					}
					else {
						map[scout.surveyMissionSquare[s]].isScoutSent[scout.owner] = true;
						// don't mess with CanGoTo - if the scout CAN go here it has to have already been there
					}
				}
			}
		}
		/// <summary>
		/// Demolishes the first infrastructure whose territory contains sq. It refunds half the
		/// metal and money cost (integer division, so 75 refunds 37), or the full cost if the entry
		/// was placed this turn, with metal capped at metalStorage. It also removes the linked road
		/// chain and any grown deposits in the territory.
		/// </summary>
		public void DemolishInfrastructureInSquare(int sq) {
			bool notify = false;
			for (int i = 0; i < infrastructure.Count; i++) {
				for (int j = 0; j < infrastructure[i].territory.Count; j++) {
					if (infrastructure[i].territory[j] == sq) {
						int metalRefund = infrastructure[i].costMetal / 2;
						int moneyRefund = infrastructure[i].costMoney / 2;
						if (infrastructure[i].turnPlaced == Level.turn) {
							metalRefund = infrastructure[i].costMetal;
							moneyRefund = infrastructure[i].costMoney;
						}
						metalStored += metalRefund;
						metalStored = Math.Min(metalStored, metalStorage);
						if (!(owner < 0)) Level.races[owner].spaceMoney += moneyRefund;
						// The road is demolished before RemoveAt, while index i still names this
						// entry.
						DemolishRoadLinkedToInfrastructure(i);
						for (int t = 0; t < infrastructure[i].territory.Count; t++) {
							for (int d = 0; d < deposits.Count; d++) {
								if (deposits[d].sq == infrastructure[i].territory[t]) {
									if (deposits[d].grown) deposits[d].Destroy();
								}
							}
						}
						// After i--, i is one below the removed position, so > i shifts down every
						// link at the removed position and above.
						infrastructure.RemoveAt(i--);
						for (int r = 0; r < roads.Count; r++) {
							if (roads[r].linkedInfrastructureIndex > i) {
								roads[r].linkedInfrastructureIndex--;
							}
						}
						notify = true;
						// Setting both counters high and breaking ends both loops, so at most one
						// entry is demolished per call.
						i = 99999;
						j = 99999;
						break;
					}
				}
			}
			if (notify) {
				// maintenanceMode is switched off only for this UpdateStats(true) call, then
				// restored to its earlier value.
				if (aiGovernor != null) {
					bool maintainMode = aiGovernor.maintenanceMode;
					aiGovernor.maintenanceMode = false;
					UpdateStats(true);
					aiGovernor.maintenanceMode = maintainMode;

				}
				else {
					UpdateStats(false);
				}
				UpdateDeposits();
				// When this planet is open on the active planet screen, UpdateMap(true) is used;
				// otherwise UpdateMap(false) is followed by RefreshMapEmpty.
				if (PlanetScreen.instance != null && PlanetScreen.instance.planet == this && PlanetScreen.instance.IsActive) {
					UpdateMap(true);
				}
				else {
					UpdateMap(false);
					RefreshMapEmpty();
				}
			}
		}

		/// <summary>
		/// Demolishes, without a planet refresh, the road set of the first road linked to
		/// infrastructure index i; nothing happens when no road is linked.
		/// </summary>
		public void DemolishRoadLinkedToInfrastructure(int i) {
			for (int r = 0; r < roads.Count; r++) {
				if (roads[r].linkedInfrastructureIndex == i) {
					DemolishRoadInSquare(roads[r].sq, false);
					return;
				}
			}
		}
		/// <summary>
		/// Finds the first road on sq, demolishes the roads GetRoadIndices returns for it and
		/// rebuilds links. Returns false when no road is on sq.
		/// </summary>
		public bool DemolishRoadInSquare(int sq, bool refreshPlanet) {
			for (int r = 0; r < roads.Count; r++) {
				if (roads[r].sq == sq) {
					var roadsToDemolish = GetRoadIndices(r);
					DemolishRoad(roadsToDemolish, refreshPlanet);
					RefreshRoads(false);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Removes a colony. Roads on its hex or a neighbour, with the roads GetRoadIndices returns
		/// for them, lose their colony link (-1). Stored colony indices above the removed one shift
		/// down, and road links are rebuilt. With no colonies left the planet is disowned;
		/// otherwise testForConqueredPlanet is set for TestForConqueredPlanet.
		/// </summary>
		public void DestroyColony(int colonyToDestroy, bool bombed = false) {
			lock (this) {
				int oldOwner = owner;
				// This is read before anything below runs, so it reflects the owner at entry; it
				// decides whether the hostile window is reactivated.
				bool iGainedColony = (owner == Level.myRace);
				map[colonies[colonyToDestroy].sq].isEmpty = true;
				var pathToCheck = new List<int>(Shared.HexList(colonies[colonyToDestroy].sq, numGridsx, numGridsy));
				pathToCheck.Add(colonies[colonyToDestroy].sq);


				for (int h = 0; h < pathToCheck.Count; h++) {
					for (int r = 0; r < roads.Count; r++) {
						if (roads[r].sq == pathToCheck[h]) {
							var path = GetRoadIndices(r);
							for (int a = 0; a < path.Count; a++) {
								roads[path[a]].linkedColonyIndex = -1;
							}
						}
					}
				}
				// Roads and infrastructure store colony positions, so links above the removed
				// index shift down by one; for example, a link of 3 becomes 2 when colony 1 is
				// removed.
				colonies.RemoveAt(colonyToDestroy);
				for (int r = 0; r < roads.Count; r++) {
					if (roads[r].linkedColonyIndex > colonyToDestroy) {
						roads[r].linkedColonyIndex--;
					}
				}
				for (int i = 0; i < infrastructure.Count; i++) {
					if (infrastructure[i].linkedColonyIndex > colonyToDestroy) {
						infrastructure[i].linkedColonyIndex--;
					}
				}
				RefreshRoads(false);
				if (colonies.Count == 0) {
					if (PlanetScreen.instance.hostileWindow != null) {
						PlanetScreen.instance.hostileWindow.selectedBomb = -1;
						if (iGainedColony) PlanetScreen.instance.hostileWindow.Activate(this);
						// don't deactivate, because we could have just switched owners
					}
					Disown();
					if (bombed) {
						// not really killed, just lost control
						// but also exploded
						bombedIntoOblivion = true;
					}
				}
				else {
					testForConqueredPlanet = true;
				}
				UpdateStats();
				if (colonies.Count == 0) {
					MainUI.uiUpdatePlanetEmpire = true;
				}
			}
		}

		/// <summary>
		/// Settles a contested planet once a single race holds all colonies. The owner keeps it
		/// when every colony is the owner's, which also holds when no colonies remain. When the
		/// owner has none, the race that is the sole colony holder conquers it.
		/// </summary>
		public void TestForConqueredPlanet() {
			testForConqueredPlanet = false;
			List<int> racesHavingColoniesOnThePlanet = new List<int>();
			for (int r = 0; r < Level.races.Count; r++) {
				racesHavingColoniesOnThePlanet.Add(0);
			}
			bool ownerShouldConquerThisPlanet = true;
			bool ownerIsOnlyColony = true;
			for (int i = 0; i < colonies.Count; i++) {
				// colonies[i].owner indexes the per-race count, so it must be a valid race index.
				racesHavingColoniesOnThePlanet[colonies[i].owner]++;
				if (colonies[i].owner == owner) ownerShouldConquerThisPlanet = false;
				if (colonies[i].owner != owner) ownerIsOnlyColony = false;
			}
			/// Test for conquered planet

			if (contested && (ownerShouldConquerThisPlanet || ownerIsOnlyColony)) {
				// For example, owner 1 with colonies of race 2 only gives counts 0, 0, 2, so race
				// 2 is chosen; colonies of races 2 and 3 leave -1 for ConquerPlanet.
				int whoShouldConquerThisPlanet = -1;
				if (ownerIsOnlyColony) {
					whoShouldConquerThisPlanet = owner;
				}
				else {
					for (int r = 0; r < racesHavingColoniesOnThePlanet.Count; r++) {
						bool onlyOneRaceHasColony = true;
						for (int r2 = 0; r2 < racesHavingColoniesOnThePlanet.Count; r2++) {
							if (r != r2 && (racesHavingColoniesOnThePlanet[r2] > 0)) onlyOneRaceHasColony = false;
						}
						if (racesHavingColoniesOnThePlanet[r] > 0 && onlyOneRaceHasColony) {
							whoShouldConquerThisPlanet = r;
						}
					}
				}
				ConquerPlanet(whoShouldConquerThisPlanet, false);
				contested = false;
			}
		}
	}
}
