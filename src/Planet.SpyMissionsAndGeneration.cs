/*
 * Runs each race's spy missions at end of turn and builds a planet's contents: asteroid chunk
 * layouts, surfaces loaded from a cache file, or freshly generated deposits and anomalies. Spy
 * state lives in three per-race arrays (spiesInstalled, spyMissionActive, spyMissionActiveTurns)
 * indexed by race number, which SpyReInitialisation allocates or regrows before use. Generation
 * runs LoadImages → GeneratePlanet → PlanetGenerator.SetPlanet, and most deposit placement draws
 * from the planet's rand, which GeneratePlanet reseeds from seed. The Execute* surface actions
 * instead add deposits beside existing ones using Shared.random.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Predestination.Spying;

namespace Predestination
{
	public partial class Planet
	{
		#region Spy Missions

		/// <summary>
		/// For each race slot, the spy with the highest infiltration drives that race's mission.
		/// With no spy left, the mission is cleared. If the mission is no longer possible for the
		/// spy's owner, it is swapped for SpyMission.missions[0]. Otherwise its countdown drops by
		/// one, and at zero it executes and restarts. Example: a mission with turns = 3 counts 2,
		/// 1, 0, executes on the third end-turn, then resets to 3.
		/// </summary>
		public void SpyMissionsEndTurn()
		{
			// The arrays must exist and cover every current race before they are indexed below.
			SpyReInitialisation();

			for (int i = 0; i < spyMissionActive.Length; i++)
			{
				Spy b = TopSpy(i);

				if (spyMissionActive[i] != null)
				{
					if (b == null)
						spyMissionActive[i] = null;
					else if (!SpyMission.IsMissionPossible(spyMissionActive[i], this, b.owner))
						BeginSpyMission(SpyMission.missions[0], b);
					else
					{
						spyMissionActiveTurns[i]--;
						if (spyMissionActiveTurns[i] <= 0)
						{
							if (b != null)
							{
								spyMissionActive[i].Execute(this, b);
								// Resetting rather than clearing the mission makes it repeat every
								// `turns` end-turns until it becomes impossible or the spies are
								// gone.
								spyMissionActiveTurns[i] = spyMissionActive[i].turns;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the spy in this race's list with the highest infiltrationRating. The comparison
		/// is strict, so on a tie the earlier spy wins. An empty list returns null, as does a list
		/// whose ratings are all -1 or lower, because the starting bar is -1.
		/// </summary>
		Spy TopSpy(int race)
		{
			Spy maxSpy = null;
			int maxInfiltration = -1;

			for (int i = 0; i < spiesInstalled[race].Count; i++)
			{
				if (spiesInstalled[race][i].infiltrationRating > maxInfiltration)
				{
					maxSpy = spiesInstalled[race][i];
					maxInfiltration = spiesInstalled[race][i].infiltrationRating;
				}
			}

			return maxSpy;
		}

		/// <summary>
		/// Each array is replaced only when it is null or shorter than the current race count.
		/// Replacing an array discards its old contents. The spy lists and the mission arrays are
		/// checked separately, so regrowing one leaves the other intact. Null list slots are then
		/// filled with empty lists so TopSpy can iterate them without null checks.
		/// </summary>
		void SpyReInitialisation()
		{
			if (spiesInstalled == null || spiesInstalled.Length < Level.races.Count)
				spiesInstalled = new List<Spy>[Level.races.Count];
			if (spyMissionActive == null || spyMissionActive.Length < Level.races.Count)
			{
				spyMissionActive = new SpyMission[Level.races.Count];
				spyMissionActiveTurns = new int[Level.races.Count];
			}
			for (int i = 0; i < Level.races.Count; i++)
			{
				if (spiesInstalled[i] == null)
					spiesInstalled[i] = new List<Spy>();
			}
		}

		/// <summary>
		/// Indexed by the spy's owner. Setting the countdown to mission.turns means the mission
		/// first executes after that many SpyMissionsEndTurn calls.
		/// </summary>
		public void BeginSpyMission(SpyMission mission, Spy spy)
		{
			SpyReInitialisation();
			spyMissionActive[spy.owner] = mission;
			spyMissionActiveTurns[spy.owner] = mission.turns;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a fixed water level per environment. Waterless types (Barren, Desert, Molten),
		/// and any type not listed such as AsteroidField, give 0. Ocean is highest at 2500.
		/// </summary>
		public static int WaterHeight(EnvironmentType type)
		{
			int height = 0;
			switch (type)
			{
				case EnvironmentType.Barren:
					height = 0;
					break;
				case EnvironmentType.Desert:
					height = 0;
					break;
				case EnvironmentType.Gaia:
					height = 600;
					break;
				case EnvironmentType.Molten:
					height = 0;
					break;
				case EnvironmentType.Ocean:
					height = 2500;
					break;
				case EnvironmentType.Swamp:
					height = 750;
					break;
				case EnvironmentType.Arid:
					height = 350;
					break;
				case EnvironmentType.Tundra:
					height = 750;
					break;
				case EnvironmentType.Terran:
					height = 600;
					break;
				case EnvironmentType.Toxic:
					height = 600;
					break;
				case EnvironmentType.Ice:
					height = 750;
					break;
				default:
					height = 0;
					break;
			}

			return height;
		}

		/// <summary>
		/// A planet that is not yet generated is built first. GeneratePlanet is called here without
		/// the continent or mountain data, and SetPlanet then runs again with the data supplied.
		/// Colony heights are refreshed last so colonies sit on the terrain just set.
		/// </summary>
		public void LoadImages(List<PlanetGenerator.ContinentFileData> continentData = null, List<PlanetGenerator.ContinentFileData> mountainData = null)
		{
			if (!generated)
			{
				GeneratePlanet();

				PlanetGenerator.SetPlanet(this, continentData, mountainData);
			}
			else
			{
                PlanetGenerator.SetPlanet(this, continentData, mountainData);
            }

			UpdateColonyHeights();
		}

		/// <summary>
		/// Turns an asteroid field into a barren planet. Both the current and the original type
		/// change, so GeneratePlanet takes the fresh-surface path rather than either asteroid path.
		/// Clearing generated makes the next LoadImages rebuild the planet. Other types are left
		/// unchanged.
		/// </summary>
		public void ConstructPlanetFromAsteroids()
		{
			if (environmentType == EnvironmentType.AsteroidField)
			{
				environmentType = EnvironmentType.Barren;
				environmentTypeOriginal = EnvironmentType.Barren;
				this.generated = false;
			}
		}

		/// <summary>
		/// Chooses one of four paths: a native asteroid field, debris of a destroyed planet, a
		/// surface loaded from planetCacheFile, or fresh generation. Survey ship, spy satellites
		/// and orbit offset are saved first, because the cache load and regeneration can overwrite
		/// them; both surface paths restore them afterwards.
		/// </summary>
		public void GeneratePlanet( List<PlanetGenerator.ContinentFileData> continentData = null, List<PlanetGenerator.ContinentFileData> mountainData = null)
		{
			Ship tempSurveyShip = surveyShipInOrbit;

			Ship[] tempSpySatellite = spySatelliteInOrbit;

			int tempOrbitOffset = orbitOffset;

			// An asteroid field drops its cache file name. If it later becomes a surface planet
			// through ConstructPlanetFromAsteroids, it is then generated fresh instead of loaded
			// from the old cache.
			if (environmentType == EnvironmentType.AsteroidField)
			{
				planetCacheFile = "";
			}
			
			// Reseeding here makes the deposit and anomaly rolls below start from the same
			// sequence for a given seed.
			rand = new Random(seed);

			// Native field: planetSize/2 large cores plus planetSize*4 small rocks, e.g.
			// planetSize 10 gives 5 + 40 = 45 chunks. The y offset is only -10..9, so the field is
			// a flat disc. The r2 generator, seeded separately, keeps these draws out of rand.
			if (environmentType == EnvironmentType.AsteroidField && environmentTypeOriginal == EnvironmentType.AsteroidField)
			{
				asteroidChunks = new List<string>();
				asteroidChunkLocs = new List<Vector3>();
				asteroidChunkRots = new List<Vector3>();
				Random r2 = new Random(seed);
				for (int i = 0; i < planetSize / 2; i++)
				{
					asteroidChunks.Add(AsteroidModel.rockCores[r2.Next(0, AsteroidModel.rockCores.Count)]);
					Vector3 loc = new Vector3(r2.Next(-1000, 1000), r2.Next(-10, 10), r2.Next(-1000, 1000));
					// Each component from -1000..999 is scaled by 200..800, so chunks spread up to
					// about 800000 units from the centre on x and z.
					loc *= (200 + (float)r2.NextDouble() * 600);
					asteroidChunkLocs.Add(loc);
					// Next(0, 0) returns 0, so these rocks only ever turn about x and z.
					Vector3 rot = new Vector3(r2.Next(0, 360), r2.Next(0, 0), r2.Next(0, 360));
					rot *= (float)r2.NextDouble();
					asteroidChunkRots.Add(rot);
				}
				for (int i = 0; i < planetSize * 4; i++)
				{
					asteroidChunks.Add(AsteroidModel.rockSmall[r2.Next(0, AsteroidModel.rockSmall.Count)]);
					Vector3 loc = new Vector3(r2.Next(-1000, 1000), r2.Next(-10, 10), r2.Next(-1000, 1000));
					loc *= (200 + (float)r2.NextDouble() * 600);
					asteroidChunkLocs.Add(loc);
					Vector3 rot = new Vector3(r2.Next(0, 360), r2.Next(0, 0), r2.Next(0, 360));
					rot *= (float)r2.NextDouble();
					asteroidChunkRots.Add(rot);
				}
				generated = true;
			}
			else if (environmentType == EnvironmentType.AsteroidField && environmentTypeOriginal != EnvironmentType.AsteroidField)
			{
				asteroidChunks = new List<string>();
				asteroidChunkLocs = new List<Vector3>();
				asteroidChunkRots = new List<Vector3>();
				Random r2 = new Random(seed);
				for (int i = 0; i < planetSize / 4; i++)
				{
					asteroidChunks.Add(AsteroidModel.moltenCores[r2.Next(0, AsteroidModel.moltenCores.Count)]);
					Vector3 loc = new Vector3(r2.Next(-1000, 1000), r2.Next(-1000, 1000), r2.Next(-1000, 1000));
					loc *= (float)r2.NextDouble() * (200);
					asteroidChunkLocs.Add(loc);
					Vector3 rot = new Vector3(r2.Next(0, 360), r2.Next(0, 360), r2.Next(0, 360));
					rot *= (float)r2.NextDouble();
					asteroidChunkRots.Add(rot);
				}
				for (int i = 0; i < planetSize / 2; i++)
				{
					asteroidChunks.Add(AsteroidModel.moltenSmall[r2.Next(0, AsteroidModel.moltenSmall.Count)]);
					Vector3 loc = new Vector3(r2.Next(-1000, 1000), r2.Next(-1000, 1000), r2.Next(-1000, 1000));
					loc *= (200 + (float)r2.NextDouble() * 200);
					asteroidChunkLocs.Add(loc);
					Vector3 rot = new Vector3(r2.Next(0, 360), r2.Next(0, 360), r2.Next(0, 360));
					rot *= (float)r2.NextDouble();
					asteroidChunkRots.Add(rot);
				}
				for (int i = 0; i < planetSize / 2; i++)
				{
					asteroidChunks.Add(AsteroidModel.moltenSmall[r2.Next(0, AsteroidModel.moltenSmall.Count)]);
					Vector3 loc = new Vector3(r2.Next(-1000, 1000), r2.Next(-1000, 1000), r2.Next(-1000, 1000));
					loc *= (400 + (float)r2.NextDouble() * 200);
					asteroidChunkLocs.Add(loc);
					Vector3 rot = new Vector3(r2.Next(0, 360), r2.Next(0, 360), r2.Next(0, 360));
					rot *= (float)r2.NextDouble();
					asteroidChunkRots.Add(rot);
				}
				generated = true;
			}
			else if (environmentType != EnvironmentType.AsteroidField && planetCacheFile != null && planetCacheFile.Length > 0)
			{
				#region
				int tempRuins = ruins;
				int tempCrashed = crashedship;
				PlanetCacheSystem.LoadCacheFile(this, planetCacheFile, Level.races.Count, -94, name);
				UpdateUsedSquares();
				ruins = tempRuins;
				crashedship = tempCrashed;

				generated = true;
				PlanetGenerator.lastPlanetGenerated = null;

				surveyShipInOrbit = tempSurveyShip;
				// Resized to the current race count, copying old entries only up to the shorter
				// length, so satellites of races beyond the new count are dropped.
				spySatelliteInOrbit = new Ship[Level.races.Count];
				if (tempSpySatellite != null)
				{
					for (int i = 0; i < Math.Min(tempSpySatellite.Length, spySatelliteInOrbit.Length); i++)
					{
						spySatelliteInOrbit[i] = tempSpySatellite[i];
					}
				}
				orbitOffset = tempOrbitOffset;

				// Ruins and crashed ships from the cache are destroyed here and then placed again
				// from the saved counts below.
				for (int i = 0; i < deposits.Count; i++)
				{
					if (deposits[i].type == Deposit.DepositType.AncientRuins || deposits[i].type == Deposit.DepositType.CrashedShip)
					{
						deposits[i].Destroy();
					}
				}

				// mapHex must be set before placeDeposit runs, because placement reads
				// mapHex[location].center. sizeClass is 1-based here.
				mapHex = PlanetScreen.maps[sizeClass - 1];

				for (int i = 0; i < tempRuins; i++)
				{
					this.placeDeposit(Deposit.DepositType.AncientRuins);
				}

				for (int i = 0; i < tempCrashed; i++)
				{
					this.placeDeposit(Deposit.DepositType.CrashedShip);
				}
				#endregion
			}
			else
			{
				// Terrain is set first because deposit placement reads map heights, slopes and
				// environments.
				PlanetGenerator.SetPlanet(this, continentData, mountainData);

				// Fake planets get terrain only, with no deposits, anomalies or colonies.
				if (this.fakePlanet)
				{
					generated = true;
				}
				else
				{
					this.colonies = new List<Colony>();
					this.deposits = new List<Deposit>();
					this.infrastructure = new List<Infrastructure>();
					roads = new List<Road>();

					// One geothermal vent per size class, or two on toxic worlds.
					int udGeoVents = sizeClass;
					if (environmentType == EnvironmentType.Toxic)
						udGeoVents = sizeClass * 2;

					// Homeworlds reserve a radius-4 hex neighbourhood around a fixed central world
					// position. Putting those squares in usedSquares keeps the deposits placed
					// below off them.
					int centerSquare = GetSquare(new Vector3(4915200f, 0, 2457600f));

					usedSquares = new List<int>();

					if (Homeworld)
						usedSquares = Shared.RecursiveHexList(centerSquare, numGridsx, numGridsy, 4, true);

					#region Mineral Deposits

					// Toxic: sizeClass*2 methane splats, after which some methane is converted to
					// ammonia and xenon. Next(mineralRoll, 2*mineralRoll) has an exclusive upper
					// bound, so mineralRoll 3 converts 3 to 5 per pass, and mineralRoll 0 converts
					// none. Ore splats number sizeClass/2, so size class 1 gets no ore.
					if (environmentType == EnvironmentType.Toxic)
					{
						for (int i = 0; i < sizeClass * 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.GasMethane, this.mineralRoll * 4, this.mineralRoll * 5, 0);
						}

						for (int i = 0; i < sizeClass; i++)
						{
							this.replaceDeposit(Deposit.DepositType.GasMethane, Deposit.DepositType.GasAmmonia, this.rand.Next(this.mineralRoll, this.mineralRoll * 2));
						}

						for (int i = 0; i < sizeClass; i++)
						{
							this.replaceDeposit(Deposit.DepositType.GasMethane, Deposit.DepositType.GasXenon, this.rand.Next(this.mineralRoll, this.mineralRoll * 2));
						}

						for (int i = 0; i < sizeClass / 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Ore, this.mineralRoll * 2, this.mineralRoll * 4, this.mineralRoll);
						}
					}
					else if (environmentType == EnvironmentType.Ocean)
					{
						// Integer division: oceans of size class 1 get no ore splats, only coral
						// metal.
						for (int i = 0; i < sizeClass / 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Ore, this.mineralRoll * 2, this.mineralRoll * 4, this.mineralRoll);
						}

						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.CoralMetal, this.mineralRoll * 2, this.mineralRoll * 4, this.mineralRoll);
						}
					}
					else if (environmentType == EnvironmentType.Swamp)
					{
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Ore, this.mineralRoll * 2, this.mineralRoll * 4, this.mineralRoll);
						}

						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.CoralMetal, this.mineralRoll * 2, this.mineralRoll * 4, this.mineralRoll);
						}
					}
					else
					{
						// Environments not handled above get sizeClass*2 ore splats.
						for (int i = 0; i < sizeClass * 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Ore, this.mineralRoll * 2, this.mineralRoll * 4, this.mineralRoll);
						}
					}

					#endregion

					#region Food Deposits

					if (environmentType == EnvironmentType.Ocean)
					{
						for (int i = 0; i < sizeClass * 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Fish, this.foodRoll, this.foodRoll * 2, 0);
						}
						// NextDouble is the left operand, so it is drawn even for homeworlds. This
						// keeps later rand draws aligned whatever the Homeworld value.
						if (this.rand.NextDouble() < 0.5 || Homeworld)
						{
							for (int i = 0; i < sizeClass; i++)
							{
								this.placeDepositSplat(Deposit.DepositType.Fish, this.foodRoll, this.foodRoll * 2, 0);
							}
						}
					}
					else if (environmentType == EnvironmentType.Swamp)
					{
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Fish, this.foodRoll, this.foodRoll * 2, 0);
						}
						if (this.rand.NextDouble() < 0.5 || Homeworld)
						{
							for (int i = 0; i < sizeClass; i++)
							{
								this.placeDepositSplat(Deposit.DepositType.Fish, this.foodRoll, this.foodRoll * 2, 0);
							}
						}
					}
					else if (environmentType == EnvironmentType.Terran)
					{
						for (int i = 0; i < sizeClass * 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
						if (this.rand.NextDouble() < 0.5 || Homeworld)
						{
							this.placeDepositSplat(Deposit.DepositType.LandAnimals, this.foodRoll, this.foodRoll * 2, 0);
						}
					}
					else if (environmentType == EnvironmentType.Desert)
					{
						for (int i = 0; i < sizeClass * 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Cactus, this.foodRoll, this.foodRoll * 2, 0);
						}
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
						if (this.rand.NextDouble() < 0.5 || Homeworld)
						{
							this.placeDepositSplat(Deposit.DepositType.Cactus, this.foodRoll, this.foodRoll * 2, 0);
						}
					}
					else if (environmentType == EnvironmentType.Arid)
					{
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Cactus, this.foodRoll, this.foodRoll * 2, 0);
						}
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
						if (this.rand.NextDouble() < 0.5 || Homeworld)
						{
							this.placeDepositSplat(Deposit.DepositType.Cactus, this.foodRoll, this.foodRoll * 2, 0);
						}
					}
					else if (environmentType == EnvironmentType.Tundra)
					{
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
						if (this.rand.NextDouble() < 0.5 || Homeworld)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
					}
					else if (environmentType == EnvironmentType.Ice)
					{
						for (int i = 0; i < sizeClass; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
					}
					else if (foodRoll > 0)
					{
						for (int i = 0; i < sizeClass * 2; i++)
						{
							this.placeDepositSplat(Deposit.DepositType.Food, this.foodRoll, this.foodRoll * 2, 0);
						}
					}

					#endregion

					for (int i = 0; i < this.uraniumnum; i++)
					{
						this.placeDeposit(Deposit.DepositType.Uranium);
					}

					for (int i = 0; i < this.ruins; i++)
					{
						this.placeDeposit(Deposit.DepositType.AncientRuins);
					}

					for (int i = 0; i < this.crashedship; i++)
					{
						this.placeDeposit(Deposit.DepositType.CrashedShip);
					}

					for (int i = 0; i < udGeoVents; i++)
					{
						this.placeDeposit(Deposit.DepositType.GeothermalVent);
					}

					for (int i = 0; i < this.extrauraniumnum; i++)
					{
						// Extra uranium is flagged deepcore through the extraCommand string.
						this.placeDeposit(Deposit.DepositType.Uranium, "deepcore");
					}

					// Only one group of four is placed as splats; whatever is left goes singly.
					// Example: coalnum 6 and extracoalnum 3 take the first branch (leaving 2 and
					// 1), then one deep splat (leaving 1 and 0), then one single coal. These
					// subtractions change the planet's stored coal counts.
					if (this.coalnum > 0)
					{

						if (this.coalnum >= 4 && this.extracoalnum >= 2)
						{
							this.placeDepositSplat(Deposit.DepositType.Coal, 2, 2, 1);
							this.placeDepositSplat(Deposit.DepositType.Coal, 2, 2, 1);
							this.coalnum -= 4;
							this.extracoalnum -= 2;
						}
						else if (this.coalnum >= 4 && this.extracoalnum >= 1)
						{
							this.placeDepositSplat(Deposit.DepositType.Coal, 2, 2, 0);
							this.placeDepositSplat(Deposit.DepositType.Coal, 2, 2, 1);
							this.coalnum -= 4;
							this.extracoalnum -= 1;
						}
						else if (this.coalnum >= 4)
						{
							this.placeDepositSplat(Deposit.DepositType.Coal, 2, 2, 0);
							this.placeDepositSplat(Deposit.DepositType.Coal, 2, 2, 0);
							this.coalnum -= 4;
						}
						if (this.coalnum > 0 && this.extracoalnum > 0)
						{
							this.placeDepositSplat(Deposit.DepositType.Coal, 1, 1, 1);
							this.coalnum -= 1;
							this.extracoalnum -= 1;
						}
						if (this.coalnum > 0)
						{
							for (int i = 0; i < this.coalnum; i++)
							{
								this.placeDeposit(Deposit.DepositType.Coal);
							}
						}
						if (this.extracoalnum > 0)
						{
							for (int i = 0; i < this.extracoalnum; i++)
							{
								this.placeDeposit(Deposit.DepositType.Coal, "deepcore");
							}
						}
					}

					// The star's special feature applies only to the planet whose number it names.
					if (parentStar.special != null && parentStar.special.planet == planetNumber)
					{
						if (parentStar.special.type == Star.Special.SpecialType.AncientRuins)
						{
							this.placeDepositSplat(Deposit.DepositType.AncientRuins, 2, 4, 0);
							this.placeDepositSplat(Deposit.DepositType.AncientRuins, 2, 4, 0);
						}
						if (parentStar.special.type == Star.Special.SpecialType.CrashedShips)
						{
							this.placeDepositSplat(Deposit.DepositType.CrashedShip, 2, 4, 0);
							this.placeDepositSplat(Deposit.DepositType.CrashedShip, 2, 4, 0);
						}
						if (parentStar.special.type == Star.Special.SpecialType.Helium3Deposits)
						{
							// Next(1, 3) yields 1 or 2 replacements.
							this.replaceDeposit(Deposit.DepositType.GasMethane, Deposit.DepositType.Helium3, this.rand.Next(1, 3));
						}
						if (parentStar.special.type == Star.Special.SpecialType.NeodymiumDeposits)
						{
							this.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.Neodymium, this.rand.Next(1, 3));
						}
						if (parentStar.special.type == Star.Special.SpecialType.OsmiumDeposits)
						{
							this.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.Osmium, this.rand.Next(1, 3));
						}
						if (parentStar.special.type == Star.Special.SpecialType.CoffeeDeposits)
						{
							this.replaceDeposit(Deposit.DepositType.Food, Deposit.DepositType.CoffeeBeans, this.rand.Next(1, 3));
						}
						if (parentStar.special.type == Star.Special.SpecialType.GoldDeposits)
						{
							// Next(2, 3) always yields 2, so this converts 2 × mineralRoll ore
							// deposits.
							this.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.GoldDeposits, this.rand.Next(2, 3) * mineralRoll);
						}
						if (parentStar.special.type == Star.Special.SpecialType.CrystalDeposits)
						{
							this.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.Crystals, this.rand.Next(2, 3) * mineralRoll);
						}
					}
					// Planet-level gold and crystal counts convert that many ore deposits, on top
					// of any star special.
					if (this.gold > 0)
					{
						this.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.GoldDeposits, this.gold);
					}
					if (this.crystals > 0)
					{
						this.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.Crystals, this.crystals);
					}

					bool hasLifeForms = environmentType == EnvironmentType.Arid
						|| environmentType == EnvironmentType.Desert
						|| environmentType == EnvironmentType.Gaia
						|| environmentType == EnvironmentType.Ice
						|| environmentType == EnvironmentType.Ocean
						|| environmentType == EnvironmentType.Swamp
						|| environmentType == EnvironmentType.Terran
						|| environmentType == EnvironmentType.Tundra;

					anomalies = new List<Anomaly>();

					// Each count is 0..2*sizeClass-1. Both are drawn even when overridden or
					// zeroed below, so later rand draws do not shift.
					int cargoAnomalies = rand.Next(0, sizeClass * 2);
					int lifeAnomalies = rand.Next(0, sizeClass * 2);

					if (Homeworld)
					{
						cargoAnomalies = Level.races[this.originalOwner].homePlanetAnomaliesCargo;
						lifeAnomalies = Level.races[this.originalOwner].homePlanetAnomaliesLifesigns;
					}

					if (!hasLifeForms)
					{
						lifeAnomalies = 0;
					}
					// Anomalies exist only on planets with crashed ships or a CrashedShips star
					// special; otherwise both counts are zeroed.
					if (crashedship == 0 && (parentStar == null || parentStar.special == null || parentStar.special.type != Star.Special.SpecialType.CrashedShips))
					{
						lifeAnomalies = 0;
						cargoAnomalies = 0;
					}

					for (int i = 0; i < lifeAnomalies; i++)
					{
						anomalies.Add(new Anomaly(this, Anomaly.AnomalyType.Colonists, false, Level.myRace, rand));
					}

					// Each cargo anomaly has a 15% chance of being research; otherwise even
					// indices give metal and odd give money.
					for (int i = 0; i < cargoAnomalies; i++)
					{
						if (rand.Next(0, 100) < 15)
						{
							anomalies.Add(new Anomaly(this, Anomaly.AnomalyType.Research, false, Level.myRace, rand));
						}
						else if (i % 2 == 0)
						{
							anomalies.Add(new Anomaly(this, Anomaly.AnomalyType.Metal, false, Level.myRace, rand));
						}
						else
						{
							anomalies.Add(new Anomaly(this, Anomaly.AnomalyType.Money, false, Level.myRace, rand));
						}
					}

					surveyShipInOrbit = tempSurveyShip;
					spySatelliteInOrbit = new Ship[Level.races.Count];
					if (tempSpySatellite != null)
					{
						for (int i = 0; i < Math.Min(tempSpySatellite.Length, spySatelliteInOrbit.Length); i++)
						{
							spySatelliteInOrbit[i] = tempSpySatellite[i];
						}
					}
					orbitOffset = tempOrbitOffset;

					generated = true;

					// SetPlanet ran on this planet above, so when the planet screen is showing a
					// different real planet, SetPlanet runs again for that one.
					if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet != null)
					{
						if (PlanetScreen.instance.planet != this)
						{
							if (!PlanetScreen.instance.planet.fakePlanet)
							{
								PlanetGenerator.SetPlanet(PlanetScreen.instance.planet, null, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the occupied-square list from deposits, infrastructure squares and their
		/// territory, colonies and roads. Null lists are skipped, and the result is sorted with
		/// duplicates removed.
		/// </summary>
		void UpdateUsedSquares()
		{
			usedSquares = new List<int>();
			if (deposits != null)
			{
				for (int i = 0; i < deposits.Count; i++)
				{
					usedSquares.Add(deposits[i].sq);
				}
			}
			if (infrastructure != null)
			{
				for (int i = 0; i < infrastructure.Count; i++)
				{
					usedSquares.Add(infrastructure[i].sq);
					usedSquares.AddRange(infrastructure[i].territory);
				}
			}
			if (colonies != null)
			{
				for (int i = 0; i < colonies.Count; i++)
				{
					usedSquares.Add(colonies[i].sq);
				}
			}
			if (roads != null)
			{
				for (int i = 0; i < roads.Count; i++)
				{
					usedSquares.Add(roads[i].sq);
				}
			}
			Shared.SortAndRemoveDuplicates(usedSquares);
		}

		/// <summary>
		/// Adds 2 × sizeClass food deposits on empty Terran squares next to existing food, then
		/// raises foodRoll, which later food splats use as their size.
		/// </summary>
		public void ExecuteEnrichSoil(bool safeAndFree = false)
		{
			this.AddDepositsNearExistingDeposits(Deposit.DepositType.Food, 2 * this.sizeClass, EnvironmentType.Terran);
			this.foodRoll++;
		}

		/// <summary>
		/// Candidates are empty neighbours of every deposit of the given type, matching
		/// viableEnvironment; INVALID accepts any environment. Square 0 and the last square are
		/// excluded. A square bordering two deposits is listed twice, so it is twice as likely to
		/// be picked. After each placement every copy of it is removed, so no square gets two
		/// deposits. Once candidates run out, the remaining requested deposits are skipped.
		/// </summary>
		public void AddDepositsNearExistingDeposits(Deposit.DepositType depositType, int numberOfNewDeposits, EnvironmentType viableEnvironment)
		{
			List<int> viableSquares = new List<int>();
			for (int i = 0; i < this.deposits.Count; i++)
			{
				if (this.deposits[i].type == depositType)
				{
					int[] surroundSquares = Shared.HexList(this.deposits[i].sq, this.numGridsx, this.numGridsy, true);
					for (int j = 0; j < surroundSquares.Length; j++)
					{
						if (surroundSquares[j] > 0 && surroundSquares[j] < this.map.Length - 1 && this.map[surroundSquares[j]].isEmpty && (viableEnvironment == EnvironmentType.INVALID || viableEnvironment == this.map[surroundSquares[j]].environment))
						{
							viableSquares.Add(surroundSquares[j]);
						}
					}
				}
			}
			for (int i = 0; i < numberOfNewDeposits; i++)
			{
				if (viableSquares.Count > 0)
				{
					int location = Shared.random.Next(0, viableSquares.Count);
					int loc = viableSquares[location];

					Deposit d = new Deposit(depositType, loc, null, this);
					// On an owned planet the new deposit is immediately known, accessible and not
					// hidden to the owner.
					if (this.owner >= 0)
					{
						d.known[this.owner] = true;
						d.accessible[this.owner] = true;
						d.hidden[this.owner] = false;
					}
					d.used = false;
					d.special = true;
					this.deposits.Add(d);

					while (viableSquares.Contains(loc))
					{
						viableSquares.Remove(loc);
					}
				}
			}
		}

		/// <summary>
		/// Adds one coal deposit next to an existing one, in any environment.
		/// </summary>
		public void ExecuteDrillForOil(bool safeAndFree = false)
		{
			this.AddDepositsNearExistingDeposits(Deposit.DepositType.Coal, 1, EnvironmentType.INVALID);
		}

		/// <summary>
		/// Adds 6 × sizeClass ore deposits next to existing ore and raises mineralRoll. Unless
		/// safeAndFree, the excavation is counted and a roll of 0.05 or less destroys the planet
		/// into an asteroid field.
		/// </summary>
		public void ExecuteSeismicExcavation(bool safeAndFree = false)
		{
			this.AddDepositsNearExistingDeposits(Deposit.DepositType.Ore, 6 * this.sizeClass, EnvironmentType.INVALID);
			this.mineralRoll++;

			if (!safeAndFree)
			{
				this.seismicExcavations++;

				double roll = Shared.random.NextDouble();
				if (roll <= 0.05)
				{
					DestroyPlanet(map.Length / 2, this.owner, "CATASTROPHIC EXPLOSION", EnvironmentType.AsteroidField);
				}
			}
		}

		/// <summary>
		/// Picks distinct deposits of the old type at random and replaces each in place with a new
		/// deposit of the new type on the same square; only the square carries over. -1 means all
		/// of them. Asking for more than exist replaces all. Example: 5 ore with howMany 2 converts
		/// 2 of the 5.
		/// </summary>
		public void replaceDeposit(Deposit.DepositType oldDepositType, Deposit.DepositType newDepositType, int howMany = -1)
		{
			List<int> oldDeps = new List<int>();
			for (int i = 0; i < this.deposits.Count; i++)
			{
				if (this.deposits[i].type == oldDepositType)
				{
					oldDeps.Add(i);
				}
			}
			if (howMany == -1)
				howMany = oldDeps.Count;

			for (int i = 0; i < howMany; i++)
			{
				if (oldDeps.Count > 0)
				{
					int location = this.rand.Next(0, oldDeps.Count);
					this.deposits[oldDeps[location]] = new Deposit(newDepositType, this.deposits[oldDeps[location]].sq, this.rand, this);
					oldDeps.RemoveAt(location);
				}
			}
		}

		public void placeDeposit(Deposit.DepositType depositType)
		{
			this.placeDeposit(depositType, "");
		}
		public void placeDeposit(Deposit deposit)
		{
			this.placeDeposit(deposit, "");
		}

		public void placeDeposit(Deposit.DepositType depositType, string extraCommand)
		{
			// The deposit starts at square -1; placeDeposit assigns its real square.
			this.placeDeposit(new Deposit(depositType, -1, this.rand, this), extraCommand);
		}

		/// <summary>
		/// Flags are found as case-insensitive substrings of extraCommand, so "deepcore grown" sets
		/// both. "preplaced" keeps deposit.sq. Otherwise squares are drawn at random until one is
		/// unused, outside a homeworld's range6Squares, free of deposits, colonies and roads, and
		/// suitable for the type by height and slope. Coal, cactus, food and coffee are silently
		/// not placed on environments outside the life-bearing list.
		/// </summary>
		public void placeDeposit(Deposit deposit, string extraCommand)
		{
			if (this.map == null)
				return;

			if (this.map.Length == 0)
				return;


			bool DeepCore = false;
			bool PreplacedLoc = false;
			bool grown = false;
			bool depleted = false;
			if (extraCommand != null && extraCommand.Length > 0)
			{
				if (extraCommand.ToLowerInvariant().Contains("deepcore"))
					DeepCore = true;
				if (extraCommand.ToLowerInvariant().Contains("grown"))
					grown = true;
				if (extraCommand.ToLowerInvariant().Contains("preplaced"))
					PreplacedLoc = true;
				if (extraCommand.ToLowerInvariant().Contains("depleted"))
					depleted = true;
			}
			Deposit.DepositType depositType = deposit.type;
			int location = 0;
			if (PreplacedLoc)
			{
				location = deposit.sq;
			}
			else
			{
				if (depositType == Deposit.DepositType.Coal || depositType == Deposit.DepositType.Cactus || depositType == Deposit.DepositType.Food || depositType == Deposit.DepositType.CoffeeBeans)
				{
					if (!(this.environmentType == EnvironmentType.Terran || this.environmentType == EnvironmentType.Ice || this.environmentType == EnvironmentType.Swamp || this.environmentType == EnvironmentType.Ocean || this.environmentType == EnvironmentType.Arid || this.environmentType == EnvironmentType.Tundra || this.environmentType == EnvironmentType.Desert || this.environmentType == EnvironmentType.Gaia))
						return;
				}

				do
				{
					location = this.rand.Next(0, this.map.Length);
				} while (!(usedSquares.Contains(location) == false && (Homeworld == false || (Homeworld == true && range6Squares.Contains(location) == false)) && this.CheckIfDepositHere(location) == false && this.CheckIfColonyHere(location) == false && CheckifRoadHere(location) == false && CheckIfDepositLocationSuitable(mapHex[location].center, location, depositType, map[location].heightOfTerrainUnderCenter, map[location].slopeOfTerrainUnderCenter)));

				// Square 0 is never used, so a draw landing there drops the deposit.
				if (location <= 0)
				{
					return;
				}
			}

			deposit.sq = location;
			this.deposits.Add(deposit);
			// Flags are set after the deposit joins the list; the list holds the same object, so
			// they still apply.
			if (DeepCore)
			{
				deposit.deepcore = true;
			}
			if (grown)
			{
				deposit.grown = true;
			}
			if (depleted)
			{
				deposit.depleted = true;
			}
		}

		
		#endregion
	}
}
