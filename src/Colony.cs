/*
 * Models one colony on a planet as a 13 by 13 array of BuildingHex cells that hold placed
 * buildings, plus per-turn figures derived from those buildings and from the planet's
 * infrastructure. Placement clones a building onto a centre hex and marks its footprint.
 * Demolition clears the footprint, refunds metal and can detach the colony from its blueprint.
 * UpdateStats zeroes its totals and rebuilds them from BuildingList, race flags, the planet leader
 * and connected deposits, so the energy, food, metal, research, GDP and sensor fields are only
 * current after it runs. ApplyBlueprint either queues an upgrade through UpgradeBlueprint or
 * replaces buildings directly, then hands off to planet.ProcessBuildQueue. Draw records each
 * building's lastDrawnLocation before DrawColonyBuildings renders at that spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Predestination
{
	/// <summary>
	/// planet and infrastructure are marked NonSerialized, so after deserialisation they hold null
	/// until something assigns them again; starNumber and planetNumber are the serialised link back
	/// to the planet.
	/// </summary>
	[Serializable]
	public class Colony
	{
		/// <summary>
		/// WorkOutSpecialisation only ever assigns None, Research, Industrial, Farming or
		/// Residential.
		/// </summary>
		public enum ColonySpecialisation
		{
			None,
			Research,
			Industrial,
			Farming,
			Residential,
			Defense
		}

		/// <summary>
		/// A multi-hex building is stored only on its centre cell. The other cells of its footprint
		/// carry just a status, which is why GetBuildingAt searches neighbouring cells.
		/// </summary>
		[Serializable]
		public class BuildingHex
		{
			/// <summary>
			/// IsHexOccupied treats every status except VALID as taken, while IsValidHexToPlace
			/// rejects only INVISIBLE and RESERVED. An UNLOCKABLE cell therefore passes the
			/// validity check but still blocks a normal placement.
			/// </summary>
			public enum Status
			{
				OCCUPIED,
				BLUEPRINT,
				INVISIBLE,
				UNLOCKABLE,
				RESERVED,
				VALID
			}

			public Building building;
			public Status hexStatus;

			/// <summary>
			/// INVISIBLE is the default, and GenerateBuildingHexes keeps it for cells outside both
			/// radius lists.
			/// </summary>
			public BuildingHex()
			{
				hexStatus = Status.INVISIBLE;
				building = null;
			}

			public BuildingHex(Status status)
			{
				hexStatus = status;
				building = null;
			}

			/// <summary>
			/// A cell already marked BLUEPRINT keeps that mark when its building arrives, so the
			/// colony still knows the building belongs to the plan.
			/// </summary>
			public void PutBuilding(Building l_newBuilding)
			{
				building = l_newBuilding;
				if (hexStatus != Status.BLUEPRINT)
					hexStatus = Status.OCCUPIED;
			}

			/// <summary>
			/// Used to turn cells into plain occupied ones, including BLUEPRINT cells when a plan
			/// is dropped or rebuilt.
			/// </summary>
			internal void SetOccupied(bool setOccupied)
			{
				hexStatus = Status.OCCUPIED;
			}

			internal void SetBlueprint()
			{
				hexStatus = Status.BLUEPRINT;
			}

			/// <summary>
			/// Returning the cell to VALID makes it free again for IsHexOccupied and adds it to the
			/// empty-cell maxHP count in UpdateHitpointReadings.
			/// </summary>
			internal void DestroyBuilding()
			{
				building = null;
				hexStatus = Status.VALID;
			}
		}

		/// <summary>
		/// The grid is stored as one flat array of 13 * 13 = 169 cells.
		/// </summary>
		public const int COLONY_HEX_GRID_WIDTH = 13;
		public const int COLONY_HEX_GRID_HEIGHT = 13;
		/// <summary>
		/// 13 * 6 + 6 = 84 is the middle cell (row 6, column 6) of the flat array, and every radius
		/// list in GenerateBuildingHexes is built around it.
		/// </summary>
		public const int COLONY_HEX_GRID_CENTER = 13 * 6 + 6;

		/// <summary>
		/// The constructor resolves planet from Level.galaxy using starNumber and planetNumber.
		/// </summary>
		[NonSerialized()]
		public Planet planet;

		[NonSerialized()]
		public List<Infrastructure> infrastructure;

		/// <summary>
		/// The blueprint the colony currently follows, or null if it follows none. While it is set,
		/// UpdateHitpointReadings takes maxHP from the blueprint instead of the placed buildings.
		/// </summary>
		public ColonyBlueprint blueprint;

		public Vector3 loc;
		/// <summary>
		/// This is the colony's square on the planet map. WorkOutBuildingOptions reads
		/// planet.map[sq] to refresh environment.
		/// </summary>
		public int sq;
		
		public int planetNumber;
		public int starNumber;
		
		/// <summary>
		/// These counts are recomputed by WorkOutSpecialisation. numBarracks, however, is reset and
		/// counted in UpdateStats.
		/// </summary>
		public int numResearchLabs = 0;
		public int numFactories = 0;
		public int numFoodStores = 0;
		public int numHousings = 0;
		public int numBarracks = 0;
		public int numHospitals = 0;
		public int numPolice = 0;
		
		/// <summary>
		/// These are sums from WorkOutSpecialisation. researchBonus starts at 1, but UpdateStats
		/// zeroes it and rebuilds it as a percentage.
		/// </summary>
		public float bonusFactory = 0;
		public float bonusFarm = 0;
		public float bonusTax = 0;
		public int bonusMorale = 0;
		public float researchBonus = 1;

		/// <summary>
		/// The population figure that UpdateStats uses for per-thousand yields and GDP, and that
		/// CalculateMaxGroundTroops uses for troop capacity.
		/// </summary>
		public int populationLivingHereCache;
		
		/// <summary>
		/// The constructor sets owner and raceID to the same race. UpdateStats reads some bonuses
		/// through raceID and others through owner or planet.owner.
		/// </summary>
		public int owner;
		public int raceID;
		public Planet.EnvironmentType environment;

		/// <summary>
		/// Starts false and is set true only by Find.
		/// </summary>
		private bool visible;

		public bool hasHospital;
		public bool hasBarracks;
		/// <summary>
		/// DrawOrbitals clears this every frame and sets it to the orbital under the mouse cursor.
		/// </summary>
		public Building mouseOverOrbital;
		/// <summary>
		/// UpdateStats sets this to the online building with the largest shieldBlock, or leaves it
		/// null when there is none.
		/// </summary>
		public Building shield;
		public BuildingHex[] buildingHexes;
		/// <summary>
		/// A running counter stamped onto each placed building. BuildingList sorts by that stamp,
		/// so buildings come back in placement order.
		/// </summary>
		private int buildOrder;
		public int groundCombatBonus;
		public int spyBonus = 0;
		public int maxGroundCombatTroops;
		public int groundCombatTroops;
		public int spyDefense;

		public int populationGrowthPercentage;
		public int populationGrowthPerTurn;

		public int oreRefineryBonusGlobal;
		public float troopCounter = 0;

		public bool hasStarbase;
		/// <summary>
		/// A pending upgrade. While this is non-null, UpdateToBlueprint does nothing and
		/// ApplyBlueprint applies directly instead of queuing another upgrade.
		/// </summary>
		public ColonyBlueprint upgradingToBlueprint;
		public int upgradingToBlueprintCost;
		public int upgradingToBlueprintTime;

		public ColonySpecialisation specialisation;

		public int commandPoints;

		public bool powerfailures, starvation, selfdestructing;

		/// <summary>
		/// These totals are zeroed and rebuilt by every UpdateStats call.
		/// </summary>
		public int energyProduced;
		public int energyUsed;
		public int energyStorage;
		public int foodProduced;
		public int foodUsed;
		public int foodStorage;
		public int metalProduced;
		public int metalUsed;
		public int metalStorage;
		public int populationStorage;
		public int researchPerTurn;

		/// <summary>
		/// Each holds the best rate offered by any online building; the rates are not summed.
		/// </summary>
		public float metalPer1BC;
		public float foodPer1BC;
		public float energyPer1BC;

		public int shipXP;
		public int spacePort;
		public int scoutsAvailable;

		public float oreRefineryBonus;
		public float farmBonus;
		public float taxBonus;
		public float taxFlatIncrease;
		public float taxBonusSystemWide;
		public float maintenance;
		public int moraleIncrease;
		public int hospitalIncrease;
		public int securityIncrease;
		public int totalHP;
		public int maxHP;
		public int totalGDP;
		public float sensorRange;

		private Colony()
		{
		}

		/// <summary>
		/// planet and owner must be assigned before GenerateBuildingHexes runs, because it reads
		/// Level.races[owner].colonyGridSize to size the valid area.
		/// </summary>
		public Colony(Vector3 colonyLocation, int square, Planet.EnvironmentType colonyEnvironment, float scoutSpeed, int ownerRace, int starNumberIn, int planetNumberIn)
		{
			starNumber = starNumberIn;
			planetNumber = planetNumberIn;
			planet = Level.galaxy.stars[starNumber].planets[planetNumber];
			owner = ownerRace;
			raceID = ownerRace;
			sq = square;
			
			loc = colonyLocation;
			environment = colonyEnvironment;
			visible = false;
			sensorRange = 0;
			GenerateBuildingHexes();
		}

		/// <summary>
		/// Builds the cell grid from three radius lists around the centre. A cell in the race's
		/// list becomes VALID. A cell that is only in the radius-3 list becomes UNLOCKABLE. Any
		/// other cell stays INVISIBLE. Cells in the radius-0 list are forced to INVISIBLE last. Any
		/// earlier content of buildingHexes is discarded.
		/// </summary>
		public void GenerateBuildingHexes()
		{
			buildingHexes = new BuildingHex[COLONY_HEX_GRID_WIDTH * COLONY_HEX_GRID_HEIGHT];

			List<int> unlockAbleLocations = Shared.RecursiveHexList(COLONY_HEX_GRID_CENTER, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, 3);
			// The valid radius comes from this colony's owning race.
			List<int> validLocations = Shared.RecursiveHexList(COLONY_HEX_GRID_CENTER, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, Level.races[owner].colonyGridSize);
			List<int> invisibleLocations = Shared.RecursiveHexList(COLONY_HEX_GRID_CENTER, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, 0);

			for (int i = 0; i < COLONY_HEX_GRID_WIDTH * COLONY_HEX_GRID_HEIGHT; i++)
			{
				// The valid check comes first, so a race radius larger than 3 still yields VALID
				// cells rather than UNLOCKABLE ones.
				if (validLocations.Contains(i))
					buildingHexes[i] = new BuildingHex(BuildingHex.Status.VALID);
				else if (unlockAbleLocations.Contains(i))
					buildingHexes[i] = new BuildingHex(BuildingHex.Status.UNLOCKABLE);
				else
					buildingHexes[i] = new BuildingHex();

				// This check runs after the status was chosen, so the radius-0 list overrides
				// VALID and UNLOCKABLE alike.
				if (invisibleLocations.Contains(i))
					buildingHexes[i] = new BuildingHex(BuildingHex.Status.INVISIBLE);
			}
		}

		/// <summary>
		/// Only salvageable buildings are actually removed. Even so, the shipyard search and the
		/// planet refresh run for every building passed in.
		/// </summary>
		public void DemolishBuilding(Building building, bool fullRefund, bool bombed)
		{
			if (building.salvageable)
			{
				DestroyBuilding(building, fullRefund, bombed);
			}

			// Removing a shipyard building makes the star search again for a shipyard.
			if (building.hasShipyard)
			{
				planet.parentStar.FindShipyard();
			}

			planet.UpdateDeposits();
			planet.UpdateStats();

			// This only sets a flag, so an open colony window rebuilds itself on its own schedule.
			if (PlanetScreen.instance.IsActive && PlanetScreen.instance.colonyWindow != null)
			{
				PlanetScreen.instance.colonyWindow.scheduleRefresh = true;
			}
			planet.UpdateStats();
		}

		/// <summary>
		/// An unbuilt building gets a full refund and a built one gets half. For a built building
		/// costing 25 metal, DestroyBuilding adds 25 / 2 = 12 metal after integer division.
		/// </summary>
		internal void DemolishBuilding(Building building)
		{
			if (building.built == false)
			{
				DemolishBuilding(building, true, false);
			}
			else
			{
				DemolishBuilding(building, false, false);
			}
		}

		/// <summary>
		/// Walks every building of every available technology the planet owner holds. It keeps
		/// those viable in this square's environment and on this planet type that need no deposit
		/// and pass the CanBuildMore limits, unless overrideCanHaveMore is set. It then sorts the
		/// result by name and lets the council prune it for owner.
		/// </summary>
		public List<Building> WorkOutBuildingOptions(bool overrideCanHaveMore)
		{
			// Refreshes the cached environment from the planet map before the viability tests read
			// it.
			environment = planet.map[sq].environment;

			List<Building> buildings = new List<Building>();

			for (int i = 0; i < Level.races[planet.owner].technology.Count; i++)
			{
				for (int j = 0; j < Level.races[planet.owner].technology[i].buildings.Count; j++)
				{
					Building newBuilding = Building.Fetch(Level.races[planet.owner].technology[i].buildings[j]);

					// A null result from Fetch is skipped, and buildings of technologies not yet
					// available are ignored.
					if (newBuilding != null && Level.races[planet.owner].technology[i].available)
					{
						if (newBuilding.viableInWhichEnvironments.Contains(environment) && newBuilding.viableInWhichPlanetTypes.Contains(planet.environmentType))
						{
							// Update receives this planet, square and colony before the deposit
							// and limit checks read the building.
							newBuilding.Update(planet, sq, this, false);

							// Buildings that need a deposit are never offered here.
							if (newBuilding.depositRequired.Count == 0 && (overrideCanHaveMore || CanBuildMore(newBuilding, planet.owner)))
							{
								buildings.Add(newBuilding);
							}
						}
					}
				}
			}

			for (int i = 0; i < buildings.Count; i++)
			{
				// string.Compare is culture-sensitive, so the name order follows the current
				// culture.
				buildings.Sort(new Comparison<Building>(
					delegate(Building s1, Building s2)
					{
						return string.Compare(s1.name, s2.name);
					}
						));
			}

			buildings = Level.council.PruneBuildingList(buildings, owner);


			return buildings;
		}

		/// <summary>
		/// The first matching flag decides the result. A city is never allowed. A shipyard is
		/// allowed only if no colony on the planet has one. onePerCity is checked by name within
		/// this colony. A shield building is allowed only if no building here has shieldBlock.
		/// onePerPlanet is checked by name across the planet. onePerSystem is checked by name
		/// across race-owned planets of this star. A building flagged both onePerCity and
		/// onePerPlanet is judged only by the first of these rules.
		/// </summary>
		public bool CanBuildMore(Building building, int race)
		{
			if (building.city)
			{
				return false;
			}
			else if (building.hasShipyard)
			{
				for (int i = 0; i < planet.colonies.Count; i++)
				{
					List<Building> buildings = planet.colonies[i].BuildingList();

					for (int j = 0; j < buildings.Count; j++)
					{
						if (buildings[j].hasShipyard)
						{
							return false;
						}
					}
				}
				return true;
			}
			else if (building.onePerCity)
			{
				List<Building> buildings = BuildingList();
				for (int i = 0; i < buildings.Count; i++)
				{
					if (buildings[i].name == building.name)
					{
						return false;
					}
				}
				return true;
			}
			else if (building.shieldBlock > 0)
			{
				List<Building> buildings = BuildingList();
				for (int i = 0; i < buildings.Count; i++)
				{
					if (buildings[i].shieldBlock > 0)
					{
						return false;
					}
				}
				return true;
			}
			else if (building.onePerPlanet)
			{
				for (int i = 0; i < planet.colonies.Count; i++)
				{
					List<Building> buildings = planet.colonies[i].BuildingList();

					for (int j = 0; j < buildings.Count; j++)
					{
						if (buildings[j].name == building.name)
						{
							return false;
						}
					}
				}
				return true;
			}
			else if (building.onePerSystem)
			{
				// The system is found from starNumber, not from planet.parentStar.
				Star star = Level.galaxy.stars[starNumber];

				for (int i = 0; i < star.planets.Count; i++)
				{
					Planet tempPlanet = star.planets[i];

					// Planets owned by other races, or ones that do not exist, do not count
					// against the limit.
					if (tempPlanet.exists && tempPlanet.owner == race)
					{
						for (int j = 0; j < tempPlanet.colonies.Count; j++)
						{
							List<Building> buildings = tempPlanet.colonies[j].BuildingList();

							for (int k = 0; k < buildings.Count; k++)
							{
								if (buildings[k].name == building.name)
								{
									return false;
								}
							}
						}
					}
				}

				return true;
			}

			return true;
		}

		/// <summary>
		/// Returns a snapshot of enum values, so later changes to the cells do not alter the array.
		/// </summary>
		public BuildingHex.Status[] getBuildingHexStatus()
		{
			BuildingHex.Status[] retVal = new BuildingHex.Status[buildingHexes.Length];

			for (int i = 0; i < retVal.Length; i++)
				retVal[i] = buildingHexes[i].hexStatus;

			return retVal;
		}

		/// <summary>
		/// BLUEPRINT, UNLOCKABLE, INVISIBLE and RESERVED all count as occupied here.
		/// </summary>
		public bool IsHexOccupied(int l_hex)
		{
			return (buildingHexes[l_hex].hexStatus != BuildingHex.Status.VALID);
		}

		/// <summary>
		/// Returns true if any listed cell is taken, and false for an empty list.
		/// </summary>
		public bool IsHexOccupied(List<int> l_hexes)
		{
			foreach (int l_hex in l_hexes)
				if (IsHexOccupied(l_hex))
					return true;
			return false;
		}

		/// <summary>
		/// Only INVISIBLE and RESERVED cells are rejected.
		/// </summary>
		public bool IsValidHexToPlace(int l_hex)
		{
			if (buildingHexes[l_hex].hexStatus == BuildingHex.Status.INVISIBLE)
				return false;
			else if (buildingHexes[l_hex].hexStatus == BuildingHex.Status.RESERVED)
				return false;

			return true;
		}

		/// <summary>
		/// An empty list counts as valid.
		/// </summary>
		public bool IsValidHexToPlace(List<int> l_hexes)
		{
			foreach (int l_hex in l_hexes)
				if (!IsValidHexToPlace(l_hex))
					return false;
			return true;
		}

		public bool IsVisible()
		{
			return visible;
		}

		/// <summary>
		/// Nothing in this class sets visible back to false.
		/// </summary>
		public void Find()
		{
			visible = true;
		}

		public void PlaceBuilding(Building building, int centreHex)
		{
			PlaceBuilding(building, centreHex, false);
		}

		/// <summary>
		/// Stores a clone, not the passed object. The footprint is the centre plus the radius list
		/// for sizeInSquares. Unless forceValid is set, an invalid or occupied footprint makes the
		/// method return without placing anything or advancing buildOrder. On success it marks the
		/// footprint, attaches any orbital, stamps buildOrder, creates a shipyard if needed and
		/// re-evaluates a real single-player mission.
		/// </summary>
		public void PlaceBuilding(Building build, int centreHex, bool forceValid)
		{
			Building building = build.Clone();

			List<int> consolidatedHexList = new List<int>();
			consolidatedHexList.Add(centreHex);

			building.hexIndex = centreHex;
			// A size-0 building covers only the centre cell.
			if (building.sizeInSquares > 0)
				consolidatedHexList.AddRange(Shared.RecursiveHexList(centreHex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, building.sizeInSquares));

			// PlaceBuildingFromBlueprint passes forceValid as true, so blueprint buildings skip
			// both checks.
			if (!forceValid)
			{
				if (!IsValidHexToPlace(consolidatedHexList))
					return;

				if (IsHexOccupied(consolidatedHexList))
					return;
			}

			// Only the centre cell gets the building reference.
			buildingHexes[centreHex].PutBuilding(building);

			if (building.orbitalType != Building.OrbitalType.None)
			{
				// The orbital race defaults to the owner race's name unless the building names its
				// own.
				string orbitalRace = Level.races[owner].name;

				if (building.orbitalRace != null && building.orbitalRace.Length > 0)
				{
					orbitalRace = building.orbitalRace;
				}

				building.AddOrbitalBuilding(building.orbitalName, building.orbitalType, orbitalRace);
			}

			// Footprint cells already marked BLUEPRINT keep that mark.
			foreach (int hex in consolidatedHexList)
			{
				if (!(buildingHexes[hex].hexStatus == BuildingHex.Status.BLUEPRINT))
				{
					buildingHexes[hex].SetOccupied(true);
				}
			}

			// The post-increment gives the first building order 0 and the next 1.
			building.buildOrder = buildOrder++;

			if (building.hasShipyard)
			{
				// The shipyard uses planet.owner and the building's constructionSpeed, and the
				// star then rescans for its shipyard.
				building.shipyard = new Shipyard(starNumber, planetNumber, planet.owner, building.constructionSpeed);
				Level.galaxy.stars[starNumber].FindShipyard();
			}


			// The mission check is skipped while end-of-turn processing runs.
			if (!Shared.executingEndTurnMethod)
			{
				if (Level.singleplayerMission.realMission)
				{
					Level.singleplayerMission.Evaluate(false);
				}
			}
		}

		/// <summary>
		/// Works out what the specialisation of the colony should be, based on the buildings in it.
		/// </summary>
		public void WorkOutSpecialisation()
		{
			// Staffed infrastructure is included along with the grid buildings.
			List<Building> buildings = BuildingList(true, true);

			// numBarracks is not reset here; UpdateStats handles it.
			numResearchLabs = 0;
			numFactories = 0;
			numFoodStores = 0;
			numHousings = 0;
			numHospitals = 0;
			numPolice = 0;
			bonusFactory = 0;
			bonusFarm = 0;
			bonusTax = 0;
			bonusMorale = 0;

			for (int i = 0; i < buildings.Count; i++)
			{
				// Only research buildings with sizeInSquares of 1 count as labs.
				if (buildings[i].researchPerTurn > 0 && buildings[i].sizeInSquares == 1)
				{
					numResearchLabs++;
				}

				if (buildings[i].farmBonus > 0)
				{
					numFoodStores++;
				}

				// Any building with oreRefineryBonus counts as a factory and also adds its bonus
				// to bonusFactory below.
				if (buildings[i].oreRefineryBonus > 0)
				{
					numFactories++;
				}

				if (buildings[i].maxPopulation > 0)
				{
					numHousings++;
				}

				if (buildings[i].oreRefineryBonus > 0)
				{
					bonusFactory += buildings[i].oreRefineryBonus;
				}

				if (buildings[i].farmBonus > 0)
				{
					bonusFarm += buildings[i].farmBonus;
				}

				if (buildings[i].taxMultiplier > 0)
				{
					bonusTax += buildings[i].taxMultiplier;
				}

				if (buildings[i].moraleIncrease > 0)
				{
					bonusMorale += buildings[i].moraleIncrease;
				}

				if (buildings[i].hospitalIncrease > 0)
				{
					numHospitals++;
				}

				if (buildings[i].securityIncrease > 0)
				{
					numPolice++;
				}
			}

			// Any morale bonus and any tax bonus each add one housing point before the division.
			if (bonusMorale > 0)
			{
				numHousings++;
			}

			if (bonusTax > 0)
			{
				numHousings++;
			}

			// Integer division means housing needs about three times as many points as the other
			// categories. For example, 5 housing buildings plus the morale and tax points make 7,
			// and 7 / 3 = 2.
			numHousings /= 3;


			int FactoryBonus = (int)bonusFactory;
			int FarmBonus = (int)bonusFarm;

			// Each test needs a strict lead over all three rivals, so at most one can pass. A tie,
			// such as 3 labs against 3 factories, leaves None.
			specialisation = ColonySpecialisation.None;

			if (numResearchLabs > numFoodStores && numResearchLabs > numFactories && numResearchLabs > numHousings)
			{
				specialisation = ColonySpecialisation.Research;
			}

			if (numFactories > numFoodStores && numFactories > numResearchLabs && numFactories > numHousings)
			{
				specialisation = ColonySpecialisation.Industrial;
			}

			if (numFoodStores > numResearchLabs && numFoodStores > numFactories && numFoodStores > numHousings)
			{
				specialisation = ColonySpecialisation.Farming;
			}

			if (numHousings > numFoodStores && numHousings > numFactories && numHousings > numResearchLabs)
			{
				specialisation = ColonySpecialisation.Residential;
			}
		}

		/// <summary>
		/// The built and paidFor flags are cleared on the passed object before PlaceBuilding clones
		/// it. After placement, every footprint cell is overwritten to BLUEPRINT, including the
		/// centre, which PutBuilding would otherwise have set to OCCUPIED.
		/// </summary>
		public void PlaceBuildingFromBlueprint(Building building, int centreHex)
		{
			building.built = false;
			building.paidFor = false;
			List<int> consolidatedHexList = new List<int>();
			consolidatedHexList.Add(centreHex);
			if (building.sizeInSquares > 0)
				consolidatedHexList.AddRange(Shared.RecursiveHexList(centreHex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, building.sizeInSquares));

			PlaceBuilding(building, centreHex, true);

			foreach (int hex in consolidatedHexList)
				buildingHexes[hex].SetBlueprint();
		}

		/// <summary>
		/// Zeroes the aggregates, then builds them in order: infrastructure online flags, the
		/// building list and hit points, then percentage bonuses from buildings, race, tech, leader
		/// and planet, then infrastructure deposit yields, then per-building flat amounts and race
		/// flag effects. Percentages are applied to metal, food and research, after which GDP,
		/// storage and leader adjustments follow. overrideOnline counts every building as online
		/// and every infrastructure as powered.
		/// </summary>
		public void UpdateStats(bool overrideOnline)
		{
			spyDefense = 0;
			securityIncrease = 0;
			hospitalIncrease = 0;

			moraleIncrease = 0;

			metalPer1BC = 0;
			foodPer1BC = 0;
			energyPer1BC = 0;

			taxBonus = 0;
			taxFlatIncrease = 0;
			maintenance = 0;

			spacePort = 0;

			taxBonusSystemWide = 0;

			populationGrowthPercentage = 0;
			populationGrowthPerTurn = 0;

			shipXP = 0;
			commandPoints = 0;

			energyProduced = 0;
			energyUsed = 0;
			energyStorage = 0;
			foodProduced = 0;
			foodUsed = 0;
			foodStorage = 0;
			metalProduced = 0;
			metalUsed = 0;
			metalStorage = 0;
			populationStorage = 0;

			// Every colony starts from one scout before buildings add more.
			scoutsAvailable = 1;

			researchPerTurn = 0;
			oreRefineryBonus = 0;
			farmBonus = 0;
			shield = null;

			int numFossilFuels = 0;
			bool foundFossil = false;

			int numHospitals = 0;
			hasHospital = false;

			numBarracks = 0;
			hasBarracks = false;

			int numNukes = 0;
			int numFilters = 0;
			int numCops = 0;

			hasStarbase = false;

			sensorRange = 0.0f;

			maxGroundCombatTroops = 0;

			// This overrides the field's initial value of 1, so the percentage is rebuilt from
			// zero on each call.
			researchBonus = 0;
			spyBonus = 0;

			// This must run before the building loops, because they read the online flag it sets
			// on infrastructure.
			UpdateInfrastructureOnline(overrideOnline);

			List<Module> shipModules = Planet.WorkOutShipModulesAffectingPlanet(planet);

			// Staffed infrastructure is in this list, so it contributes to both building loops as
			// well as to the deposit loop below.
			List<Building> buildings = BuildingList(true, true);

			UpdateHitpointReadings();

			// The technology part comes from owner and the racial part from raceID.
			groundCombatBonus = Level.races[owner].groundCombatBonusTech + Level.races[raceID].groundCombatBonusRace;

			foreach (Building building in buildings)
			{
				if ((building.online && building.built) || overrideOnline)
				{
					oreRefineryBonus += building.oreRefineryBonus;
					farmBonus += building.farmBonus;
					// researchPercentageBonus is a fraction, so 0.15 becomes 15 percent.
					researchBonus += building.researchPercentageBonus * 100;
				}
			}

			if (Level.races[raceID].enableFuelPelletConservation)
			{
				farmBonus += 50;
			}

			// Race factors are multipliers, so a factor of 1.25 adds 25 percent.
			farmBonus += (int)((Level.races[raceID].foodProductionFactorRace - 1.0f) * 100.0f);
			oreRefineryBonus += (int)((Level.races[raceID].metalProductionFactorRace - 1.0f) * 100.0f);
			researchBonus += (int)((Level.races[raceID].researchFactor - 1.0f) * 100.0f);

			// The total factor minus the racial factor isolates the non-racial part. A total of
			// 1.5 against a racial 1.25 adds 25 percent.
			int foodBonusTotal = (int)((Level.races[planet.owner].foodProductionFactor - Level.races[planet.owner].foodProductionFactorRace) * 100.0f);
			int metalBonusTotal = (int)((Level.races[planet.owner].metalProductionFactor - Level.races[planet.owner].metalProductionFactorRace) * 100.0f);
			int researchBonusTotal = (int)((Level.races[planet.owner].researchFactorTotal - Level.races[planet.owner].researchFactor) * 100.0f);

			farmBonus += foodBonusTotal;
			oreRefineryBonus += metalBonusTotal;
			researchBonus += researchBonusTotal;

			if (planet.leader != null)
			{
				farmBonus += planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.foodBonusPercentage);
			}

			if (planet.leader != null)
			{
				oreRefineryBonus += planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.metalBonusPercentage);
			}

			if (planet.leader != null)
			{
				researchBonus += planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.researchBonusPercentage);
			}

			if (planet.environmentType == Planet.EnvironmentType.Toxic)
			{
				if (Level.races[owner].enableBiogenicResearch)
				{
					researchBonus += 25;
				}
			}

			if (planet.environmentType == Planet.EnvironmentType.Ice)
			{
				if (Level.races[raceID].enableCoolingVents)
				{
					researchBonus += 10;
				}
			}

			if (planet.permanentBonusResearch > 0)
			{
				researchBonus += planet.permanentBonusResearch;
			}
			if (planet.permanentBonusMetal > 0)
			{
				oreRefineryBonus += planet.permanentBonusMetal;
			}

			if (planet.oreRefineryBonusGlobal > 0)
			{
				oreRefineryBonus += planet.oreRefineryBonusGlobal;
			}

			if (planet.researchBonusGlobal > 0)
			{
				researchBonus += planet.researchBonusGlobal;
			}

			if (planet.farmBonusGlobal > 0)
			{
				farmBonus += planet.farmBonusGlobal;
			}

			// Metal comes from the listed deposit types that the building allows. Research comes
			// only from allowed GasXenon deposits. Food comes from environment bonuses on the
			// footprint plus every connected deposit.
			int metalProducedFromInfrastructure = 0;
			int researchProducedFromInfrastructure = 0;
			int foodProducedFromInfrastructure = 0;

			if (infrastructure != null)
			{
				for (int i = 0; i < infrastructure.Count; i++)
				{
					// Offline infrastructure contributes nothing to these yields.
					if (infrastructure[i].building.online == true)
					{
						if (infrastructure[i].building.metalPerTurn > 0)
						{
							for (int k = 0; k < infrastructure[i].depositsConnected.Count; k++)
							{
								if(planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.GasAmmonia ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.CoralMetal ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.Crystals ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.GoldDeposits ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.Neodymium ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.Invalid ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.OreDepleted ||
									planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.Osmium)
								{
									if (infrastructure[i].building.depositAllowed.Contains(planet.deposits[infrastructure[i].depositsConnected[k]].type))
									{
										metalProducedFromInfrastructure += planet.deposits[infrastructure[i].depositsConnected[k]].depletionRate;
									}
								}
							}
						}
						if (infrastructure[i].building.researchPerTurn > 0)
						{
							for (int k = 0; k < infrastructure[i].depositsConnected.Count; k++)
							{
								if (infrastructure[i].building.depositAllowed.Contains(planet.deposits[infrastructure[i].depositsConnected[k]].type))
								{
									if (planet.deposits[infrastructure[i].depositsConnected[k]].type == Deposit.DepositType.GasXenon)
									{
										researchProducedFromInfrastructure += planet.deposits[infrastructure[i].depositsConnected[k]].depletionRate;
									}
								}
							}
						}
						if (infrastructure[i].building.foodPerTurn > 0 || infrastructure[i].building.foodPerHex > 0)
						{
							// Each footprint cell adds the amount for its matching environment
							// plus foodPerHex, and a cell with no match adds 0. With amounts 20
							// and 40 for two environments, foodPerHex 5, and cells of the first,
							// second and an unlisted environment, the sum is 25 + 45 + 0 = 70.
							// With BioMorphicFungi each cell is raised to at least 100, giving
							// 300.
							if (infrastructure[i].building.bonusFromEnvironment.Count > 0)
							{
								List<int> square = Shared.RecursiveHexList(infrastructure[i].sq, planet.numGridsx, planet.numGridsy, infrastructure[i].building.sizeInSquares, true);
								for (int j = 0; j < square.Count; j++)
								{
									int extra = 0;
									for (int k = 0; k < infrastructure[i].building.bonusFromEnvironment.Count; k++)
									{
										if (infrastructure[i].building.bonusFromEnvironment[k] == planet.map[square[j]].environment)
										{
											extra = infrastructure[i].building.bonusFromEnvironmentAmt[k] + infrastructure[i].building.foodPerHex;
										}
									}

									if (Level.races[owner].enableBioMorphicFungi)
									{
										extra = Math.Max(extra, 100);
									}

									foodProducedFromInfrastructure += extra;
								}
							}

							// Every connected deposit adds its depletion rate to food, whatever
							// its type.
							for (int k = 0; k < infrastructure[i].depositsConnected.Count; k++)
							{
								foodProducedFromInfrastructure += planet.deposits[infrastructure[i].depositsConnected[k]].depletionRate;
							}
						}

						// Every online infrastructure adds its researchPerTurnDifference, whatever
						// its deposits.
						researchProducedFromInfrastructure += infrastructure[i].building.researchPerTurnDifference;
					}
				}
			}

			// These raw sums are scaled by the percentage bonuses further down.
			metalProduced += metalProducedFromInfrastructure;
			foodProduced  += foodProducedFromInfrastructure;
			researchPerTurn += researchProducedFromInfrastructure;

			// Population-based capacity is set first, and barracks add their troops on top of it
			// in the loop below.
			maxGroundCombatTroops = CalculateMaxGroundTroops();

			foreach (Building building in buildings)
			{
				// Storage, energy and command points need only built. Food, metal, research and
				// the other yields also need online.
				if (building.built || overrideOnline)
				{
					if (building.energyPerTurn > 0)
					{
						energyProduced += building.energyPerTurn;
					}

					if (building.energyPerTurn < 0)
					{
						energyUsed += Math.Abs(building.energyPerTurn);
					}

					metalStorage += building.metalStorage;
					foodStorage += building.foodStorage;
					energyStorage += building.energyStorage;
					populationStorage += building.maxPopulation;
					commandPoints += building.commandPoints;

					if (building.online || overrideOnline)
					{
						if (building.foodPerTurn > 0)
						{
							foodProduced += building.foodPerTurn;
						}
						if (building.foodPerTurn < 0)
						{
							foodUsed += Math.Abs(building.foodPerTurn);
						}


						if (building.metalPerTurn > 0)
						{
							metalProduced += building.metalPerTurn;
						}
						if (building.metalPerTurn < 0)
						{
							metalUsed += Math.Abs(building.metalPerTurn);
						}

						if (building.metalPer1BC > 0)
						{
							metalPer1BC = Math.Max(metalPer1BC, building.metalPer1BC);
						}
						if (building.foodPer1BC > 0)
						{
							foodPer1BC = Math.Max(foodPer1BC, building.foodPer1BC);
						}
						if (building.energyPer1BC > 0)
						{
							energyPer1BC = Math.Max(energyPer1BC, building.energyPer1BC);
						}

						researchPerTurn += building.researchPerTurn;
						// Per-thousand yields use the cached population. With researchPerK 2 and
						// 4500 people, this adds 2 * 4500 / 1000 = 9.
						researchPerTurn += (int)(building.researchPerK * (float)populationLivingHereCache / 1000.0f);
						metalProduced += (int)(building.metalPerThousandPop * populationLivingHereCache / 1000.0f);
						taxFlatIncrease += (int)(building.moneyPerThousandPop * populationLivingHereCache / 1000.0f);
						taxFlatIncrease += building.moneyPerTurn;

						securityIncrease += building.securityIncrease;
						hospitalIncrease += building.hospitalIncrease;
						moraleIncrease += building.moraleIncrease;
						spacePort += building.spacePort;
						scoutsAvailable += building.extraScouts;
						shipXP += building.shipXPbonus;
						spyDefense += building.spyDefense;

						if (building.fossilfuel == true)
						{
							foundFossil = true;
							numFossilFuels++;
						}

						if (building.hospital == true)
						{
							hasHospital = true;
							numHospitals++;
						}

						if (building.groundCombatTroops > 0)
						{
							hasBarracks = true;
							numBarracks++;
						}

						if (building.nuclear == true)
						{
							numNukes++;
						}

						if (building.radiationfilter == true)
						{
							numFilters++;
						}

						if (building.securityIncrease > 0)
						{
							numCops++;
						}

						// The highest shieldBlock wins, and on a tie the first building found
						// stays.
						if (building.shieldBlock > 0)
						{
							if (shield == null)
							{
								shield = building;
							}
							else if (shield.shieldBlock < building.shieldBlock)
							{
								shield = building;
							}
						}

						// The range is the largest globalScanRange, raised to 15, 60 or 80 by the
						// sensor flags.
						if (building.globalScanRange > 0)
						{
							sensorRange = Math.Max(building.globalScanRange, sensorRange);

							if (Level.races[planet.owner].enableSpaceSensors)
							{
								if (sensorRange < 15.0f)
									sensorRange = 15.0f;
							}

							if (building.orbitalType == Building.OrbitalType.Satellite)
							{
								if (Level.races[planet.owner].enableGravitonSensors)
								{
									if (sensorRange < 60.0f)
										sensorRange = 60.0f;
								}
								if (Level.races[planet.owner].enablePhasedSensors)
								{
									if (sensorRange < 80.0f)
										sensorRange = 80.0f;
								}
							}

							// While any tutorial is listed, the range is fixed at 30 whatever the
							// floors gave.
							if (TutorialPopup.tutorials.Count > 0)
							{
								sensorRange = 30.0f;
							}
						}

						taxBonus += building.taxMultiplier;                        
						taxBonusSystemWide += building.taxBonusSystemWide;
						maintenance += building.maintenanceCostPerTurn;

						groundCombatBonus += building.groundCombatBonus;
						maxGroundCombatTroops += building.groundCombatTroops;

						populationGrowthPercentage += building.populationGrowthPercentage;
						populationGrowthPerTurn += building.populationGrowthPerTurn;
					}
				}
			}

			if (Level.races[planet.owner].enableCarbonCapture)
			{
				// Carbon capture adds 4 metal per online fossil-fuel building, before the
				// percentage is applied.
				metalProduced += 4 * numFossilFuels;
			}

			if (hasHospital)
			{
				if (Level.races[planet.owner].enableMedicalTesting)
				{
					researchPerTurn += 1;
				}
			}

			if (Level.races[planet.owner].enableRefineryEfficiency)
			{
				oreRefineryBonus += 10;
			}

			if (foundFossil)
			{
				if (Level.races[planet.owner].enableCarbonSteel)
				{
					oreRefineryBonus += 10;
				}
			}

			// Bonuses are applied once, rounding half away from zero. For example, 20 metal with a
			// 35 percent bonus becomes 27, and 10 with 25 percent becomes 12.5, which rounds to
			// 13. A zero or negative bonus sum leaves the raw figure unscaled.
			if (oreRefineryBonus > 0)
			{
				float newMetalProduced = metalProduced * (1 + (oreRefineryBonus / 100f));
				metalProduced = (int)Math.Round(newMetalProduced, MidpointRounding.AwayFromZero);
			}
			if (farmBonus > 0)
			{
				float newFoodProduced = foodProduced * (1 + (farmBonus / 100f));
				foodProduced = (int)Math.Round(newFoodProduced, MidpointRounding.AwayFromZero);
			}

			if (researchBonus > 0)
			{
				float newResearchProduced = researchPerTurn * (1 + (researchBonus / 100f));
				researchPerTurn = (int)Math.Round(newResearchProduced, MidpointRounding.AwayFromZero);
			}

			// Any shipyard among the infrastructure buildings marks a starbase, which feeds the
			// GDP multiplier.
			if (infrastructure != null)
			{
				for (int i = 0; i < infrastructure.Count; i++)
				{
					if (infrastructure[i].building.hasShipyard)
					{
						hasStarbase = true;
					}
				}
			}

			// The race's base scan range and the SensorRange technology stat are added on top of
			// the per-building value.
			sensorRange += Level.races[planet.owner].scanRange;
			sensorRange += Technology.FetchStat(Level.races[planet.owner].technology, Technology.Stat.SensorRange);

			if (Level.races[planet.owner].enableScanRangeOverride)
			{
				// The override fixes the range at 50 and discards everything computed before it.
				sensorRange = 50.0f;
			}

			if (Level.races[planet.owner].enableDistributedComputing)
			{
				// This adds 1 research per 1000 people after the research percentage, so the bonus
				// does not scale it.
				researchPerTurn += (int)(1 * (float)populationLivingHereCache / 1000.0f);
			}

			if (numCops > 0 && Level.races[planet.owner].enableSlaveConscription)
			{
				groundCombatBonus += 10;
			}

			// This is added after metalProduced has been scaled, so this call's metal output does
			// not include it.
			if (numCops > 0 && Level.races[planet.owner].enableSlaveLabour)
			{
				oreRefineryBonus += 10;
			}

			if (numCops > 0 && Level.races[planet.owner].enableCrimewatch)
			{
				moraleIncrease += 5;
			}

			if (numCops > 0 && numHospitals > 0 && Level.races[planet.owner].enableCadavers)
			{
				researchPerTurn += 2;
			}

			if (numNukes > 0 && Level.races[planet.owner].enableDepletedUranium)
			{
				groundCombatBonus += 20;
			}

			if ((planet.environmentType == Planet.EnvironmentType.Molten || planet.environmentType == Planet.EnvironmentType.Barren || planet.environmentType == Planet.EnvironmentType.Toxic) && Level.races[planet.owner].enableEnvironmentalBattleSuit)
			{
				groundCombatBonus += 30;
			}

			// A warlord race loses 5 morale in any colony without an online barracks.
			if (Level.races[planet.owner].warlord && numBarracks == 0)
			{
				moraleIncrease -= 5;
			}

			totalGDP = 0;
			// GDP is 10 per 1000 people, scaled by taxBonus percent, then by 1.5 with a space port
			// or 1.25 with only a starbase. For example, 12000 people with taxBonus 20 and a space
			// port give 120 * 1.2 * 1.5 = 216.
			float GDP = ((populationLivingHereCache / 1000f) * 10.0f);
			GDP *= (1 + (taxBonus / 100.0f));


			if (spacePort > 0)
			{
				GDP *= 1.5f;
			}
			else if (hasStarbase)
			{
				GDP *= 1.25f;
			}

			totalGDP = (int)GDP;

			// The population cap bonus comes from the planet's original owner, not the current
			// one.
			populationStorage = (int)(populationStorage * Level.races[planet.originalOwner].populationCapBonus);

			if (Level.races[planet.owner].enableDoubleMetalStore)
			{
				metalStorage *= 2;
			}
			if (Level.races[planet.owner].enableEnhancedBatteries)
			{
				energyStorage *= 2;
			}

			// The leader's energy percentage scales only energyProduced. For example, 40 energy
			// with 25 percent becomes 50.
			float energyMultiplier = 1;
			if (planet.leader != null)
			{
				energyMultiplier += ((float)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.energyBonusPercentage) / 100.0f);
			}

			if (planet.leader != null)
			{
				maxGroundCombatTroops += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.groundCombatMarines);
			}

			if (planet.leader != null)
			{
				energyProduced = (int)(energyProduced * energyMultiplier);
			}

			if (planet.leader != null)
			{
				groundCombatBonus += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.groundCombatBonus);
			}
		}

		/// <summary>
		/// Marks every infrastructure as built, and as online only if it is staffed and powered or
		/// if overrideOnline is set.
		/// </summary>
		private void UpdateInfrastructureOnline(bool overrideOnline)
		{
			if (infrastructure != null)
			{
				for (int i = 0; i < infrastructure.Count; i++)
				{
					infrastructure[i].building.built = true;
					infrastructure[i].building.online = false;

					if ((infrastructure[i].staffed && infrastructure[i].powered) || overrideOnline)
					{
						infrastructure[i].building.online = true;
					}
				}
			}
		}

		/// <summary>
		/// A built building counts its full hp. An unbuilt one counts hp in proportion to build
		/// progress: baseBuildTime 10 with 4 turns left gives 60 percent, so 200 hp becomes 120.
		/// Each empty VALID cell adds Building.baseHP to maxHP. Footprint cells hold no building
		/// and are not VALID, so they add nothing.
		/// </summary>
		private void UpdateHitpointReadings()
		{
			totalHP = 0;
			maxHP = 0;

			for (int i = 0; i < buildingHexes.Length; i++)
			{
				if (buildingHexes[i].building != null)
				{
					if (buildingHexes[i].building.built == false)
					{
						if (buildingHexes[i].building.baseBuildTime == 0)
						{
							totalHP += buildingHexes[i].building.hp;
						}
						else
						{
							float buildPercentage = (buildingHexes[i].building.baseBuildTime - buildingHexes[i].building.buildTime) / (float)buildingHexes[i].building.baseBuildTime;
							totalHP += (int)(buildingHexes[i].building.hp * buildPercentage);
						}
					}
					else
					{
						totalHP += buildingHexes[i].building.hp;
					}

					maxHP += buildingHexes[i].building.maxHP;
				}
				else if (buildingHexes[i].hexStatus == BuildingHex.Status.VALID)
				{
					maxHP += Building.baseHP;
				}
			}

			// With a blueprint, maxHP is replaced by the blueprint buildings' maxHP plus the empty
			// VALID cells, so it measures the finished plan.
			if (blueprint != null)
			{
				maxHP = 0;
				for (int i = 0; i < blueprint.blueprintBuildings.Count; i++)
				{
					maxHP += blueprint.blueprintBuildings[i].maxHP;
				}
				for (int i = 0; i < buildingHexes.Length; i++)
				{
					if (buildingHexes[i].building == null && buildingHexes[i].hexStatus == BuildingHex.Status.VALID)
					{
						maxHP += Building.baseHP;
					}
				}
			}

			// Building armour doubles both readings, leaving their ratio unchanged.
			if (Level.races[owner].enableBuildingArmour)
			{
				maxHP *= 2;
				totalHP *= 2;
			}
		}

		/// <summary>
		/// Gives 1 troop per 1000 people, or 1 per 500 for a warlord race. With 2300 people that is
		/// 2 troops, or 4 for a warlord; a negative population clamps to 0.
		/// </summary>
		private int CalculateMaxGroundTroops()
		{
			int maxGroundCombatTroops = 0;
			if (Level.races[owner].warlord)
			{
				maxGroundCombatTroops += (populationLivingHereCache / 500);
			}
			else
			{
				maxGroundCombatTroops += (populationLivingHereCache / 1000);
			}

			if (maxGroundCombatTroops < 0)
			{
				maxGroundCombatTroops = 0;
			}

			return maxGroundCombatTroops;
		}

		public List<Building> BuildingList()
		{
			return BuildingList(false, false);
		}

		/// <summary>
		/// Collects each distinct building from the cells and sorts by buildOrder. It then puts
		/// infrastructure with undamaged roads at the front, in its original order, because the
		/// list is walked backwards and inserted at index 0. onlyIncludeStaffed matters only when
		/// includeInfrastructure is true.
		/// </summary>
		public List<Building> BuildingList(bool includeInfrastructure, bool onlyIncludeStaffed = false)
		{
			List<Building> buildings = new List<Building>();

			for (int i = 0; i < buildingHexes.Length; i++)
			{
				Building building = buildingHexes[i].building;
				if (building != null)
				{
					if (!buildings.Contains(building))
					{
						buildings.Add(building);
					}
				}
			}

			buildings.Sort(new Comparison<Building>(
				delegate(Building s1, Building s2)
				{
					return (s1.buildOrder - s2.buildOrder);
				}
					));

			if (includeInfrastructure)
			{
				if (infrastructure != null && infrastructure.Count > 0)
				{
					for (int i = infrastructure.Count - 1; i >= 0; i--)
					{
						if (infrastructure[i].roadDamaged == false)
						{
							if (infrastructure[i].staffed == true || onlyIncludeStaffed == false)
							{
								buildings.Insert(0, infrastructure[i].building);
							}
						}
					}
				}
			}

			return buildings;
		}

		/// <summary>
		/// A negative index returns null. An empty cell searches its neighbours and stops at the
		/// first one holding a size-1 building, so a footprint cell resolves to its centre. If no
		/// such neighbour is found, the result is whatever the last neighbour held, which may be
		/// null.
		/// </summary>
		public Building GetBuildingAt(int hexIndex)
		{
			if (hexIndex < 0)
			{
				return null;
			}

			Building building = buildingHexes[hexIndex].building;

			if (building == null)
			{
				int[] neighbourHexes = Shared.HexList(hexIndex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, false);

				for (int i = 0; i < neighbourHexes.Length; i++)
				{
					building = buildingHexes[neighbourHexes[i]].building;
					if (building != null)
					{
						if (building.sizeInSquares == 1)
						{
							break;
						}
					}
				}
			}

			return building;
		}

		/// <summary>
		/// Does nothing for a null building, for a city that was not bombed, or when the planet is
		/// missing, nonexistent or unowned. A building that was paid for but not yet built always
		/// gets a full refund. Bombing clears the cells but skips both the refund and the blueprint
		/// break.
		/// </summary>
		public void DestroyBuilding(Building b, bool fullRefundMetal, bool bombed)
		{
			if (b == null)
			{
				return;
			}

			if (b.city)
			{
				if (bombed == false)
				{
					return;
				}
			}


			if (planet == null)
			{
				return;
			}

			if (planet.exists == false)
			{
				return;
			}

			if (planet.owner < 0)
			{
				return;
			}

			// The status is read before the cells are cleared, because clearing resets it to
			// VALID.
			BuildingHex.Status oldStatus = buildingHexes[b.hexIndex].hexStatus;

			if (b.paidFor == true && b.built == false)
			{
				fullRefundMetal = true;
			}

			// A building with a footprint clears its centre and the neighbour list from HexList.
			if (b.sizeInSquares > 0)
			{
				int[] indices = Shared.HexList(b.hexIndex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, false);
				List<int> consolidatedHexList = new List<int>();
				consolidatedHexList.Add(b.hexIndex);
				consolidatedHexList.AddRange(indices);

				for (int i = 0; i < consolidatedHexList.Count; i++)
				{
					buildingHexes[consolidatedHexList[i]].DestroyBuilding();
				}
			}
			else
			{
				buildingHexes[b.hexIndex].DestroyBuilding();
			}

			if (!bombed)
			{
				// Refunds apply only to built or paid-for buildings: the full buildCostInMetal, or
				// half of it after integer division.
				if (b.built || b.paidFor)
				{
					if (fullRefundMetal)
						planet.metalStored += b.buildCostInMetal;
					else
						planet.metalStored += b.buildCostInMetal / 2;

				}

				if (blueprint != null)
				{
					// Demolishing a BLUEPRINT cell detaches the whole colony from its blueprint.
					if (oldStatus == BuildingHex.Status.BLUEPRINT)
					{
						BreakFromBlueprint();
					}
				}
			}

		}

		/// <summary>
		/// For each built building with an orbital, this picks a node from orbitalLines and moves
		/// it to whichever of three copies, shifted by 0 or ±9830400 on X, lies nearest the camera.
		/// It then warps and draws the node. If the projected node is in front of the far plane and
		/// within 75 * scaling pixels of the mouse, it draws a larger highlight and records
		/// mouseOverOrbital.
		/// </summary>
		internal void DrawOrbitals(Vector3[] gridCentres, int terrainZOffset)
		{

			GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

			mouseOverOrbital = null;
			for (int i = 0; i < buildingHexes.Length; i++)
			{
				if (buildingHexes[i].building != null && buildingHexes[i].building.built == true)
				{
					Building building = buildingHexes[i].building;
					if (building.orbital != null)
					{
						Vector3 center = gridCentres[i] + loc;

						float dist = Vector3.Distance(new Vector3(center.X - Shared.cameraPlanet.cameraPosition.X, 0, center.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
						float terrainHeightDecrease = (dist * dist) / 2560000.0f;
						terrainHeightDecrease *= (Shared.cameraPlanet.cameraPosition.Y - 218278.0f) / 1081722.0f;

						Vector3 newLoc = center;
						newLoc.Y -= (Shared.cameraPlanet.cameraPosition.Y / 2.0f + terrainHeightDecrease);
						newLoc.Z -= terrainZOffset;


						building.lastDrawnLocation = newLoc;

						float fDistance = (float)Math.Sqrt(Vector3.Distance(newLoc, Shared.cameraPlanet.cameraPosition));

						float transparency = 1.0f;
						if (fDistance > 600)
						{
							transparency = 1.0f - (fDistance - 600) / (1100 - 600);
						}

						Vector3 orientation = Shared.cameraPlanet.cameraPosition - newLoc;
						orientation.X += 9830400.0f;
						orientation.Z += 9830400.0f;
						orientation.X /= 9830400.0f;
						orientation.Z /= 9830400.0f;
						orientation = new Vector3(270.0f - orientation.Z * 270.0f, 0, orientation.X * 360.0f);

						int timeScope = 1000000;
						if (building.orbitalType == Building.OrbitalType.Satellite)
						{
							timeScope = 400000;
						}
						if (building.orbitalType == Building.OrbitalType.Shipyard)
						{
							timeScope = 800000;
						}

						if (building.orbitalType == Building.OrbitalType.OnGround)
						{
							timeScope = 0;
						}

						Vector3 timeScopeAdd = new Vector3(0, timeScope, 0);
						Vector3 NODELocation = newLoc + timeScopeAdd;

						if (building.orbitalType == Building.OrbitalType.Satellite)
						{
							// Satellites step through their orbital line by turn number, and other
							// orbitals use the first entry.
							NODELocation = building.orbitalLines[Level.turn % building.orbitalLines.Length].Position;
							NODELocation.Y -= Shared.cameraPlanet.cameraPosition.Y / 2.0f;
						}
						else
						{
							NODELocation = building.orbitalLines[0].Position;
							NODELocation.Y -= Shared.cameraPlanet.cameraPosition.Y / 2.0f;
						}

						float dist1 = Vector3.Distance(NODELocation, Shared.cameraPlanet.cameraPosition);
						float dist2 = Vector3.Distance(NODELocation + new Vector3(9830400.0f, 0, 0), Shared.cameraPlanet.cameraPosition);
						float dist3 = Vector3.Distance(NODELocation - new Vector3(9830400.0f, 0, 0), Shared.cameraPlanet.cameraPosition);

						float lowestDist = Math.Min(dist3, Math.Min(dist1, dist2));

						if (lowestDist == dist2)
						{
							NODELocation += new Vector3(9830400.0f, 0, 0);
						}
						if (lowestDist == dist3)
						{
							NODELocation -= new Vector3(9830400.0f, 0, 0);
						}

						NODELocation = PlanetScreen.WarpNoProject(NODELocation);

						Matrix rot = Matrix.CreateRotationX(orientation.X) * Matrix.CreateRotationY(orientation.Y) * Matrix.CreateRotationZ(orientation.Z);

						float shipScale = 4000.0f;
						if (Level.races[owner].name.Contains("Starforged"))
						{
							shipScale *= 0.75f;
						}

						building.orbital.shipDesign.DrawFleetCombat(Shared.cameraPlanet, NODELocation, Quaternion.Identity, Quaternion.Identity, Ship.ShipState.Alive, shipScale, 1, 0);

						Vector3 projected = Shared.cameraPlanet.Viewport.Project(NODELocation, Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

						float scaling = 1.0f;
						float cameraDistance = Vector3.Distance(Shared.cameraPlanet.cameraPosition, NODELocation);
						cameraDistance = Math.Min(2000000, cameraDistance);
						// Camera distance is capped at 2,000,000, so scaling runs from 1 down to
						// 0.25. At 1,000,000 it is 0.625, giving a hover radius of about 47
						// pixels.
						scaling = 1.0f - 0.75f * (cameraDistance / 2000000.0f);

						if (projected.Z < Shared.cameraPlanet.Viewport.MaxDepth)
						{
							if (Vector2.Distance(new Vector2(projected.X, projected.Y), new Vector2(MouseHandler.x, MouseHandler.y)) < 75.0f * scaling)
							{
								if (Level.races[owner].name.Contains("Starforged"))
								{
									scaling *= 0.75f;
								}

								building.orbital.shipDesign.DrawFleetCombat(Shared.cameraPlanet, NODELocation, Quaternion.Identity, Quaternion.Identity, Ship.ShipState.Alive, 6000.0f, 0.5f, 0);
								mouseOverOrbital = building;
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Draws each cell's inner and outer base, stores each building's screen-space location,
		/// loads missing models and sets mousedOverBuilding for the cell indexed by the sq
		/// parameter. It then calls DrawColonyBuildings, which depends on the locations stored
		/// here. The sq parameter hides the colony's own sq field.
		/// </summary>
		public void Draw(Vector3[] gridCentres, int terrainZOffset, int sq)
		{
			GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

			Random rand = new Random(1);

			PlanetScreen.instance.mousedOverBuilding = null;

			for (int i = 0; i < buildingHexes.Length; i++)
			{
				Building innerBase = null;
				Building outerBase = null;
				if (buildingHexes[i].building != null)
				{
					innerBase = Building.InnerBase(buildingHexes[i].building, Level.races[planet.originalOwner]);
					outerBase = Building.OuterBase(buildingHexes[i].building, Level.races[planet.originalOwner]);
				}

				// Seeding with the cell index keeps each cell's random base rotation the same from
				// frame to frame.
				rand = new Random(i);
				Vector3 center = gridCentres[i] + loc;

				// When the camera is near one X edge, cells beyond the midpoint are shifted by
				// 9830400 so they are drawn on the camera's side.
				if (Shared.cameraPlanet.cameraPosition.X < 1966080.0f)
				{
					if (center.X > 4915200.0f)
					{
						center.X -= 9830400.0f;
					}
				}

				if (Shared.cameraPlanet.cameraPosition.X > 7864320.0f)
				{
					if (center.X < 4915200.0f)
					{
						center.X += 9830400.0f;
					}
				}


				float dist = Vector3.Distance(new Vector3(center.X - Shared.cameraPlanet.cameraPosition.X, center.Y - Shared.cameraPlanet.cameraPosition.Y, center.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
				// The height drop grows with the square of the distance and is scaled by the
				// camera height.
				float terrainHeightDecrease = (dist * dist) / 2560000.0f;
				terrainHeightDecrease *= (Shared.cameraPlanet.cameraPosition.Y - 218278.0f) / 1081722.0f;

				Vector3 newLoc = center;
				newLoc.Y -= (Shared.cameraPlanet.cameraPosition.Y / 2.0f + terrainHeightDecrease);
				newLoc.Z -= terrainZOffset;

				// The fade uses the square root of the distance: beyond 600 it falls linearly, so
				// a distance of 722,500 gives a root of 850 and a transparency of 1 - 250 / 500 =
				// 0.5.
				float fDistance = (float)Math.Sqrt(Vector3.Distance(newLoc, Shared.cameraPlanet.cameraPosition));

				float transparency = 1.0f;
				if (fDistance > 600)
				{
					transparency = 1.0f - (fDistance - 600) / (1100 - 600);
				}
				// rand.Next(0, 6) * 60 picks one of 0, 60, 120, 180, 240 or 300.
				Vector3 folding = new Vector3(0, rand.Next(0, 6) * 60, 0);

				if (innerBase != null)
				{
					Shared.DrawBuilding(Shared.cameraPlanet, innerBase, 205.0f, transparency, newLoc, folding, planet, false);
				}

				if (outerBase != null)
				{
					Shared.DrawBuilding(Shared.cameraPlanet, outerBase, 5.8f, transparency, newLoc, folding, planet, false);
				}

				if (buildingHexes[i].building != null)
				{
					Building building = buildingHexes[i].building;

					building.lastDrawnLocation = newLoc;

					if (building.model == null)
					{
						building.LoadContent();
					}

					if (building.name.Contains("City"))
					{
						building.size = 200.0f;
					}

					if (!building.built)
					{
						transparency *= 0.5f;
					}

					bool mouseOver = false;

					// The mouse counts as over a building when sq is its centre cell or, for a
					// building with a footprint, one of its neighbours.
					if (i == sq)
					{
						mouseOver = true;
					}
					else if (building.sizeInSquares > 0)
					{
						int[] neighbourhexes = Shared.HexList(i, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, false);

						for (int j = 0; j < neighbourhexes.Length; j++)
						{
							if (neighbourhexes[j] == sq)
							{
								mouseOver = true;
								j = 99999;
								break;
							}
						}
					}

					if (mouseOver)
					{
						PlanetScreen.instance.mousedOverBuilding = building;
					}
				}
			}

			DrawColonyBuildings();
		}

		/// <summary>
		/// Must run after Draw in the same frame, because it renders at the lastDrawnLocation Draw
		/// just stored. Unbuilt or upgrading buildings get small scaffolding at size 0 and large
		/// scaffolding at size 1; other sizes get none.
		/// </summary>
		private void DrawColonyBuildings()
		{
			GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

			for (int i = 0; i < buildingHexes.Length; i++)
			{
				if (buildingHexes[i].building != null)
				{
					Building building = buildingHexes[i].building;

					float fDistance = (float)Math.Sqrt(Vector3.Distance(building.lastDrawnLocation, Shared.cameraPlanet.cameraPosition));

					float transparency = 1.0f;
					if (fDistance > 600)
					{
						transparency = 1.0f - (fDistance - 600) / (1100 - 600);
					}

					if (!building.built)
					{
						transparency *= 0.5f;
					}

					Shared.DrawBuilding(Shared.cameraPlanet, building, building.size, transparency, building.lastDrawnLocation, Vector3.Zero, planet, false);

					if (building.built == false || building.upgradingTo != null)
					{
						if (building.sizeInSquares == 0)
						{
							Shared.DrawBuilding(Shared.cameraPlanet, PlanetScreen.instance.smallscaffolding, building.size, 1.0f, building.lastDrawnLocation, Vector3.Zero, planet, false);
						}
						else if (building.sizeInSquares == 1)
						{
							Shared.DrawBuilding(Shared.cameraPlanet, PlanetScreen.instance.largescaffolding, building.size, 1.0f, building.lastDrawnLocation, Vector3.Zero, planet, false);
						}
					}
				}
			}
		}

		public bool HasBlueprint()
		{
			return blueprint != null;
		}

		/// <summary>
		/// Costs the blueprint against the current buildings. When rejectIfMetalDestroyed is set,
		/// it declines if free metal (stored minus reserved) is below that cost: 100 stored with 30
		/// reserved cannot cover 80. Otherwise it records the pending upgrade, its cost and its
		/// time, then runs the planet's build queue.
		/// </summary>
		public void UpgradeBlueprint(ColonyBlueprint blueprint, bool rejectIfMetalDestroyed)
		{
			int buildingCost = blueprint.CalculateNetBuildingCost(BuildingList());

			List<Building> blueprintBuildings = blueprint.GetBlueprintBuildingList();

			if (rejectIfMetalDestroyed)
			{
				if (planet.metalStored - planet.metalReserved < buildingCost)
				{
					return;
				}
			}

			upgradingToBlueprint = blueprint;
			upgradingToBlueprintCost = buildingCost;
			upgradingToBlueprintTime = blueprint.WorkOutUpgradeTime(this);

			planet.ProcessBuildQueue();
		}
		
		/// <summary>
		/// If the colony already follows a blueprint, has no upgrade pending and is not told to
		/// bypass, this only queues an upgrade. Otherwise it keeps matching and untouched
		/// buildings, demolishes the rest except cities, marks the new plan's cells as BLUEPRINT
		/// and places unbuilt copies of missing buildings. An upgrade then completes everything at
		/// once.
		/// </summary>
		public void ApplyBlueprint(ColonyBlueprint blueprint, bool rejectIfMetalDestroyed, bool wasAnUpgrade, bool bypassUpgradeCheck)
		{
			if (this.blueprint != null && upgradingToBlueprint == null && !bypassUpgradeCheck)
			{
				UpgradeBlueprint(blueprint, rejectIfMetalDestroyed);
			}
			else
			{

				if (blueprint == null)
				{
					return;
				}

				int buildingCost = blueprint.CalculateNetBuildingCost(BuildingList());

				List<Building> blueprintBuildings = blueprint.GetBlueprintBuildingList();

				if (rejectIfMetalDestroyed)
				{
					if (planet.metalStored - planet.metalReserved < buildingCost)
					{
						return;
					}
				}

				List<int> protectedHexes = new List<int>();
				List<int> blueprintLocations = new List<int>();
				List<int> consolidatedBlueprintList = new List<int>();

				// A blueprint building already standing with the same name and centre is
				// protected, and every blueprint footprint is gathered into blueprintLocations.
				for (int j = 0; j < blueprintBuildings.Count; j++)
				{
					Building buildingOnColony = buildingHexes[blueprintBuildings[j].hexIndex].building;

					if (buildingOnColony != null)
					{
						if (blueprintBuildings[j].name == buildingOnColony.name && blueprintBuildings[j].hexIndex == buildingOnColony.hexIndex)
						{
							protectedHexes.Add(blueprintBuildings[j].hexIndex);
						}
					}

					blueprintLocations.Add(blueprintBuildings[j].hexIndex);
					if (blueprintBuildings[j].sizeInSquares > 0)
					{
						blueprintLocations.AddRange(Shared.RecursiveHexList(blueprintBuildings[j].hexIndex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, blueprintBuildings[j].sizeInSquares, false));
					}
				}

				// An existing building whose footprint touches no blueprint cell is left alone,
				// and its whole footprint is protected.
				for (int j = 0; j < buildingHexes.Length; j++)
				{
					if (buildingHexes[j].building != null)
					{
						List<int> hexes = Shared.RecursiveHexList(j, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, buildingHexes[j].building.sizeInSquares, false);

						bool include = false;
						for (int k = 0; k < hexes.Count; k++)
						{
							if (blueprintLocations.Contains(hexes[k]))
							{
								include = true;
							}
						}
						if (include == false)
						{
							protectedHexes.AddRange(hexes);
						}
					}
				}

				Building[] newBuildingHexes = new Building[buildingHexes.Length];

				for (int i = 0; i < buildingHexes.Length; i++)
				{
					if (buildingHexes[i].building != null)
					{
						if (protectedHexes.Contains(i) || buildingHexes[i].building.city)
						{
							newBuildingHexes[i] = buildingHexes[i].building;
							buildingHexes[i].SetOccupied(true);
						}
						else
						{
							// When wasAnUpgrade is true this passes bombed as true, so upgrade
							// demolitions give no refund and do not break the blueprint.
							DestroyBuilding(buildingHexes[i].building, false, wasAnUpgrade);
						}
					}
				}

				// Leftover BLUEPRINT marks from the previous plan are cleared before the new plan
				// is marked.
				for (int i = 0; i < buildingHexes.Length; i++)
				{
					if (buildingHexes[i].hexStatus == BuildingHex.Status.BLUEPRINT)
					{
						buildingHexes[i].SetOccupied(true);
					}
				}

				// This assignment comes after the demolition loop, because demolishing a BLUEPRINT
				// cell calls BreakFromBlueprint, which sets blueprint to null.
				this.blueprint = blueprint;

				foreach (Building building in blueprintBuildings)
				{
					List<int> hexes = Shared.RecursiveHexList(building.hexIndex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, building.sizeInSquares, false);
					for (int i = 0; i < hexes.Count; i++)
					{
						buildingHexes[hexes[i]].SetBlueprint();
					}

					if (protectedHexes.Contains(building.hexIndex))
					{
						buildingHexes[building.hexIndex].SetBlueprint();

						if (buildingHexes[building.hexIndex].building != null)
						{
							// A kept size-1 building also marks its neighbouring cells as part of
							// the plan.
							if (buildingHexes[building.hexIndex].building.sizeInSquares == 1)
							{
								int[] neighbourWithinHex = Shared.HexList(building.hexIndex, COLONY_HEX_GRID_WIDTH, COLONY_HEX_GRID_HEIGHT, false);
								for (int i = 0; i < neighbourWithinHex.Length; i++)
								{
									buildingHexes[neighbourWithinHex[i]].SetBlueprint();
								}
							}
						}
						buildingHexes[building.hexIndex].building.paidFor = true;
					}
					else
					{
						PlaceBuildingFromBlueprint(building.Clone(), building.hexIndex);
						buildingHexes[building.hexIndex].SetBlueprint();
						buildingHexes[building.hexIndex].building.paidFor = false;

						// A new building starts its full build time, halved by integer division
						// with the race flag: 7 turns becomes 3.
						buildingHexes[building.hexIndex].building.buildTime = buildingHexes[building.hexIndex].building.baseBuildTime;
						if (Level.races[planet.owner].enableHalvedBuildingBuildTime)
						{
							buildingHexes[building.hexIndex].building.buildTime /= 2;
						}
					}
				}

				if (wasAnUpgrade)
				{
					for (int i = 0; i < buildingHexes.Length; i++)
					{
						if (buildingHexes[i].building != null)
						{
							buildingHexes[i].building.paidFor = true;
							buildingHexes[i].building.built = true;
						}
					}
				}

				planet.ProcessBuildQueue();
			}
		}

		/// <summary>
		/// Returns the unbuilt buildings in buildOrder. The i-- after each removal makes the loop
		/// recheck the element that shifted into the freed index.
		/// </summary>
		public List<Building> GetBuildQueue()
		{
			List<Building> buildingsInCurrentBlueprint = BuildingList();

			for (int i = 0; i < buildingsInCurrentBlueprint.Count; i++)
			{
				if (buildingsInCurrentBlueprint[i].built)
				{
					buildingsInCurrentBlueprint.RemoveAt(i--);
				}
			}

			return buildingsInCurrentBlueprint;
		}

		/// <summary>
		/// Keeps every building but turns BLUEPRINT cells into ordinary occupied ones and drops the
		/// plan.
		/// </summary>
		public void BreakFromBlueprint()
		{
			foreach (BuildingHex bh in buildingHexes)
				if (bh.hexStatus == BuildingHex.Status.BLUEPRINT)
					bh.SetOccupied(true);
			blueprint = null;
		}

		/// <summary>
		/// Does nothing without a blueprint, when the colony already matches it, or while an
		/// upgrade is pending. Otherwise it queues an upgrade without the free-metal check.
		/// </summary>
		public void UpdateToBlueprint()
		{
			if (blueprint == null)
			{
				return;
			}

			if (blueprint.IsUpToDate(this))
			{
				return;
			}

			if (upgradingToBlueprint != null)
			{
				return;
			}

			UpgradeBlueprint(blueprint, false);
		}

	}
}
