using System;
using Microsoft.Xna.Framework;

namespace Predestination
{
	/// <summary>
	/// Represents a route between two planets that transports resources, population, or energy.
	/// </summary>
	[Serializable]
	public class TradeRoute : IComparable
	{
		#region VARIABLES & CONSTRUCTORS

		/// <summary>
		/// The type, or contents, of the trade route. Used for calculating cost and resource pools.
		/// </summary>
		public TradeRouteType type;
		/// <summary>
		/// The state and efficacy of the route. Non-functioning routes are useless and waste money.
		/// </summary>
		public TradeRouteState state;
		/// <summary>
		/// How much energy/resource/population this route transports.
		/// </summary>
		public int amount;
		/// <summary>
		/// The number of turns this transfer has been ongoing.
		/// </summary>
		public int turnsTotal;
		/// <summary>
		/// Whether or not the route is disrupted, for example by a blockade.
		/// </summary>
		public bool blockaded;
		/// <summary>
		/// The race who owns the trade route.
		/// </summary>
		public int owner;
		/// <summary>
		/// The cost of the route, in energy, which is taken from the empire's energy pool every turn.
		/// </summary>
		public float costPerTurn;
		/// <summary>
		/// The star for the origin planet of the trade.
		/// </summary>
		public int starOrigin;
		/// <summary>
		/// The star for the destination planet of trade.
		/// </summary>
		public int starDestination;
		/// <summary>
		/// The orbit of the origin planet
		/// </summary>
		public int planetOrigin;
		/// <summary>
		/// The orbit of the destination planet.
		/// </summary>
		public int planetDestination;
		/// <summary>
		/// The ID of this trade route, for readily editing a trade route.
		/// The id of the first route set to 0 the the next route will have the value 1, and so on.
		/// </summary>
		public int id;

		/// <summary>
		/// Kept private so outside code cannot build a route without taking an id from the counter.
		/// </summary>
		private TradeRoute() { }

		public TradeRoute(int creatorRaceID)
		{
			// Ids come from the shared counter and are assigned before it is incremented, so the
			// first route gets 0, the next 1, and so on.
			this.owner = creatorRaceID;
			this.id = Level.tradeRouteIDMax;
			Level.tradeRouteIDMax++;
		}
		#endregion

		#region METHODS

		/// <summary>
		/// Flips the two ends of the route, reversing the flow from one planet to another.
		/// </summary>
		public void SwapImportExport()
		{
			// Both ends are copied first so each field can be overwritten without losing the value
			// it swaps with.
			int starTempO = this.starOrigin;
			int starTempD = this.starDestination;
			int planetTempO = this.planetOrigin;
			int planetTempD = this.planetDestination;

			this.starOrigin = starTempD;
			this.starDestination = starTempO;
			this.planetOrigin = planetTempD;
			this.planetDestination = planetTempO;
		}

		/// <summary>
		/// Sorts by ID in ascending order
		/// </summary>
		public int CompareTo(object obj)
		{
 			// Ordering uses only id, so two routes with the same id compare as equal.
 			TradeRoute compared = obj as TradeRoute;
			if (compared.id < this.id) return 1;
			if (compared.id > this.id) return -1;
			return 0;

		}

		/// <summary>
		/// Determines the cost of a route, in units of energy, per turn. Used when calculating the resource cost of a trade route, 
		/// taking into account galactic council resolutions and such.
		/// </summary>
		/// <param name="route">The route to calculate with</param>
		public static int CalculateCostOfRoute(TradeRoute route)
		{
			// A route within one star system costs nothing, and the council tax is not added to
			// it.
			if (route.starOrigin == route.starDestination) return 0;
			// The base cost is 1, or 2 for colonists and energy. Each accepted trade tax
			// resolution adds its strength, but only if the owner sits on the council. For
			// example, an energy route taxed by resolutions of strength 1 and 2 costs 2 + 1 + 2 =
			// 5.
			int result = 1;
			if (route.type == TradeRouteType.Colonists || route.type == TradeRouteType.Energy) result = 2;
			if (Level.council.members.Contains(route.owner))
			{
				for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
				{
					if (Level.council.resolutionsAccepted[i].type == GalacticCouncil.CouncilResolution.ResolutionType.TaxTradeRoute)
					{
						result += Level.council.resolutionsAccepted[i].effectStrength;
					}
				}
			}

			return result;
		}

		#endregion

		internal void Update()
		{
			// A blockaded route is marked Empty and costs nothing, and the origin planet is not
			// looked at.
			if (blockaded)
			{
				state = TradeRouteState.Empty;
				costPerTurn = 0f;
			}
			else
			{
				//Calculate cost
				costPerTurn = CalculateCostOfRoute(this);

				//Grab a reference to the origin planet
				Planet originPlanet = Level.galaxy.stars[starOrigin].planets[planetOrigin];

				//Calculate population transfer, based on origin planet and runs the trade route dry
				if (type == TradeRouteType.Colonists)
				{

					//Get the origin planet's spare colonists stored, and add the spare colonists to this trade route
					int maintenancePopulation = (Level.races[originPlanet.owner].infrastructurePopulationMaintenance * originPlanet.infrastructure.Count);
					// Only colonists above what the origin's infrastructure needs count as spare.
					// Maintenance is the per-infrastructure amount times the infrastructure count.
					int sparePopulation = originPlanet.populationStored - maintenancePopulation;

					// When this option is off, all stored colonists are available and maintenance
					// is ignored.
					if (!GameOptions.gameplaySendOnlyExcessColonists)
					{
						//We don't care if the population exceeds the stored maintenance!
						sparePopulation = originPlanet.populationStored;
					}

					//Get the origin planets production less outputs
					int popProduction = (originPlanet.populationGrowth - originPlanet.populationDeaths);

					for (int e = 0; e < originPlanet.exports.Count; e++)
					{
						// This route is skipped by id so its own amount is not taken from the
						// supply it is being checked against.
						if (originPlanet.exports[e].type == TradeRouteType.Colonists && originPlanet.exports[e].id != this.id)
						{
							popProduction -= originPlanet.exports[e].amount;
						}
					}

					//get the origin planets production, plus inputs
					for (int i = 0; i < originPlanet.imports.Count; i++)
					{
						// Imports into the origin count as extra production that can be passed on.
						if (originPlanet.imports[i].type == TradeRouteType.Colonists && originPlanet.imports[i].id != this.id)
						{
							popProduction += originPlanet.imports[i].amount;
						}
					}

					// The checks run from worst to best and the first match wins. The first check
					// asks whether stock plus one turn of net production still covers one
					// shipment. The same five thresholds are used for every resource.
					if (sparePopulation + popProduction < amount)
					{
						state = TradeRouteState.Empty;
					}
					else if (sparePopulation + popProduction * 2 < amount * 2)
					{
						state = TradeRouteState.RunsOutInOneTurn;
					}
					else if (sparePopulation + popProduction * 5 < amount * 6)
					{
						// For example, with stored 20, spare 4 and amount 8: 24 >= 8, 28 >= 16,
						// but 40 < 48, so the route runs out within five turns.
						state = TradeRouteState.RunsOutInFiveTurns;
					}
					else if (popProduction < amount)
					{
						// The stock lasts for now, but net production alone cannot keep up with
						// the shipment.
						state = TradeRouteState.ExceedsProduction;
					}
					else
					{
						state = TradeRouteState.OK;
					}
				}

				//Calculate energy transfer, based on origin planet and runs the trade route dry
				if (type == TradeRouteType.Energy)
				{
					//Get the origin planet's spare energy, and add the spare energy to this trade route
					int spareEnergy = originPlanet.energyProduced - originPlanet.energyUsed;

					//Take away any energy from a transfer
					for (int e = 0; e < originPlanet.exports.Count; e++)
					{
						if (originPlanet.exports[e].type == TradeRouteType.Energy && originPlanet.exports[e].id != this.id)
						{
							spareEnergy -= originPlanet.exports[e].amount;
						}
					}

					//Add any energy from a transfer
					for (int i = 0; i < originPlanet.imports.Count; i++)
					{
						if (originPlanet.imports[i].type == TradeRouteType.Energy && originPlanet.imports[i].id != this.id)
						{
							spareEnergy += originPlanet.imports[i].amount;
						}
					}

					// Stored energy is the stock here, and production minus use, adjusted by other
					// routes, is the per-turn change.
					if (originPlanet.energyStored + spareEnergy < amount)
					{
						state = TradeRouteState.Empty;
					}
					else if (originPlanet.energyStored + spareEnergy * 2 < amount * 2)
					{
						state = TradeRouteState.RunsOutInOneTurn;
					}
					else if (originPlanet.energyStored + spareEnergy * 5 < amount * 6)
					{
						state = TradeRouteState.RunsOutInFiveTurns;
					}
					else if (spareEnergy < amount)
					{
						state = TradeRouteState.ExceedsProduction;
					}
					else
					{
						state = TradeRouteState.OK;
					}
				}

				//Calculate food transfer, based on origin planet and runs the trade route dry
				if (type == TradeRouteType.Food)
				{
					//Get the origin planet's spare food, and add the spare food to this trade route
					int spareFood = originPlanet.foodProduced - originPlanet.foodUsed;

					for (int e = 0; e < originPlanet.exports.Count; e++)
					{
						if (originPlanet.exports[e].type == TradeRouteType.Food && originPlanet.exports[e].id != this.id)
						{
							spareFood -= originPlanet.exports[e].amount;
						}
					}

					for (int i = 0; i < originPlanet.imports.Count; i++)
					{
						if (originPlanet.imports[i].type == TradeRouteType.Food && originPlanet.imports[i].id != this.id)
						{
							spareFood += originPlanet.imports[i].amount;
						}
					}

					if (originPlanet.foodStored + spareFood < amount)
					{
						state = TradeRouteState.Empty;
					}
					else if (originPlanet.foodStored + spareFood * 2 < amount * 2)
					{
						state = TradeRouteState.RunsOutInOneTurn;
					}
					else if (originPlanet.foodStored + spareFood * 5 < amount * 6)
					{
						state = TradeRouteState.RunsOutInFiveTurns;
					}
					else if (spareFood < amount)
					{
						state = TradeRouteState.ExceedsProduction;
					}
					else
					{
						state = TradeRouteState.OK;
					}
				}

				//Calculate metal transfer, based on origin planet and runs the trade route dry
				if (type == TradeRouteType.Metal)
				{
					//Get the origin planet's spare metal, and add the spare metal to this trade route
					int spareMetal = originPlanet.metalProduced - originPlanet.metalUsed;

					//Take away metal
					for (int e = 0; e < originPlanet.exports.Count; e++)
					{
						if (originPlanet.exports[e].type == TradeRouteType.Metal && originPlanet.exports[e].id != this.id)
						{
							spareMetal -= originPlanet.exports[e].amount;
						}
					}

					//Add metal
					for (int i = 0; i < originPlanet.imports.Count; i++)
					{
						if (originPlanet.imports[i].type == TradeRouteType.Metal && originPlanet.imports[i].id != this.id)
						{
							spareMetal += originPlanet.imports[i].amount;
						}
					}

					if (originPlanet.metalStored + spareMetal < amount)
					{
						state = TradeRouteState.Empty;
					}
					else if (originPlanet.metalStored + spareMetal * 2 < amount * 2)
					{
						state = TradeRouteState.RunsOutInOneTurn;
					}
					else if (originPlanet.metalStored + spareMetal * 5 < amount * 6)
					{
						state = TradeRouteState.RunsOutInFiveTurns;
					}
					else if (spareMetal < amount)
					{
						state = TradeRouteState.ExceedsProduction;
					}
					else
					{
						state = TradeRouteState.OK;
					}
				}
			}
		}

		/// <summary>
		/// Types of resources that can be transferred
		/// </summary>
		public enum TradeRouteType
		{
			Metal,
			Food,
			Energy,
			Colonists			
		}

		/// <summary>
		/// Describes the effectiveness of the trade route, for knowing when to stop and what it's affecting
		/// </summary>
		public enum TradeRouteState
		{
			OK,
			ExceedsProduction,
			RunsOutInFiveTurns,
			RunsOutInOneTurn,
			Empty
		}
	}


}
