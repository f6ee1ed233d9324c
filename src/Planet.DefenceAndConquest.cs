/*
 * Handles a planet's military and territorial changes: removing roads, checking where a colony may
 * go, building the fleet that defends the planet, landing troops and spies on cities, taking
 * single cities and whole planets, checking trade route range, and stripping terraform lines from
 * the planet's mod text. Troop and spy drops resolve against each city on the target square,
 * record whether the planet was contested beforehand, and then let RefreshPlanetUI rebuild the
 * planet screen if that state changed. CaptureCity sets testForConqueredPlanet once every city
 * belongs to the attacker, and DropTroopOnPlanet reads that flag to decide whether to post a
 * per-city message. Outside an end-turn pass, drops and AI handover re-evaluate the single-player
 * mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
namespace Predestination
{
	public partial class Planet
	{
		/// <summary>
		/// Removes every road in indices, fixing road links and the remaining indices after each
		/// removal. The caller's list is changed in place. For example, removing [2, 5] first
		/// removes road 2, which turns the second entry into 4, the position where old road 5 now
		/// sits. With refreshplanet set, roads, stats, deposits and the map are rebuilt.
		/// </summary>
		public void DemolishRoad(List<int> indices, bool refreshplanet)
		{
			// Indices are handled in list order, and each pass shifts the entries still to be
			// handled.
			for (int i = 0; i < indices.Count; i++)
			{
				// Every link at or above the removed position drops by one, matching the shift
				// RemoveAt gives later roads. A negative link marks no neighbour and is never
				// shifted, because indices are non-negative.
				for (int j = 0; j < roads.Count; j++)
				{
					if (roads[j].linkedNextRoadIndex >= indices[i])
					{
						roads[j].linkedNextRoadIndex--;
					}
					if (roads[j].linkedPrevRoadIndex >= indices[i])
					{
						roads[j].linkedPrevRoadIndex--;
					}
				}
				for (int j = 0; j < indices.Count; j++)
				{
					if (indices[j] > indices[i])
					{
						indices[j]--;
					}
				}
				// Infrastructure attached to the removed road has its colony link set to -99
				// before the road goes.
				if (roads[indices[i]].linkedInfrastructureIndex >= 0)
				{
					infrastructure[roads[indices[i]].linkedInfrastructureIndex].linkedColonyIndex = -99;
				}
				roads.RemoveAt(indices[i]);
			}
			if (refreshplanet)
			{
				this.RefreshRoads();
				this.UpdateStats(false);
				this.UpdateStats(false);
				this.UpdateDeposits();
				// The map is rebuilt in full only when this planet is open on an active planet
				// screen. Otherwise it is updated without that flag and its empty state is
				// refreshed.
				if (PlanetScreen.instance != null && PlanetScreen.instance.planet == this && PlanetScreen.instance.IsActive)
				{
					this.UpdateMap(true);
				}
				else
				{
					this.UpdateMap(false);
					this.RefreshMapEmpty();
				}
			}
		}


		/// <summary>
		/// Returns the whole chain of roads that contains roads[index], in order from head to tail.
		/// It first walks prev links back to the head, then collects forward along next links. For
		/// example, with chain 3 -&gt; 7 -&gt; 1 and a starting index of 7, it walks back to 3 and
		/// returns [3, 7, 1]. A negative link ends each walk.
		/// </summary>
		internal List<int> GetRoadIndices(int index)
		{
			List<int> chain = new List<int>();
			Road road = this.roads[index];
			while (road.linkedPrevRoadIndex >= 0)
			{
				index = road.linkedPrevRoadIndex;
				road = this.roads[road.linkedPrevRoadIndex];
			}
			chain.Add(index);
			while (road.linkedNextRoadIndex >= 0)
			{
				chain.Add(road.linkedNextRoadIndex);
				road = this.roads[road.linkedNextRoadIndex];
			}
			return chain;
		}

		/// <summary>
		/// Decides whether a colony for race may be founded on square sq. Besides returning the
		/// result, it writes the square into placingColonySquare and the result into
		/// canPlaceColony. A negative square, or a planet already at maxColonies, gives false.
		/// Otherwise the new colony's territory must overlap no existing city's territory, no
		/// infrastructure territory and no deposit square.
		/// </summary>
		internal bool CheckIfCanPlaceColonyHere(int sq, int race)
		{
			this.placingColonySquare = sq;
			this.canPlaceColony = false;
			if (sq >= 0 && this.colonies.Count < this.maxColonies)
			{
				this.canPlaceColony = true;
				// The tile must be empty and explored by race, unless the colony is being placed
				// from orbit.
				if ((!this.map[sq].isEmpty || !this.map[sq].isExplored[race]) && !this.placingColonyFromOrbit)
				{
					this.canPlaceColony = false;
				}
				// The allowed environments come from Level.myRace's list, not from race's.
				if (!Level.races[Level.myRace].environmentsCanPlaceColonyInReal.Contains(this.map[sq].environment))
				{
					this.canPlaceColony = false;
				}
				List<int> newTerritory = Shared.RecursiveHexList(sq, this.numGridsx, this.numGridsy, Level.races[race].colonyTerritorySize, true);
				for (int i = 0; i < this.colonies.Count; i++)
				{
					// Existing cities' territories are sized by the planet owner's
					// colonyTerritorySize, while the new territory uses race's.
					List<int> cityTerritory = Shared.RecursiveHexList(this.colonies[i].sq, this.numGridsx, this.numGridsy, Level.races[this.owner].colonyTerritorySize);
					foreach (int item in cityTerritory)
					{
						if (newTerritory.Contains(item))
						{
							this.canPlaceColony = false;
							// Setting i past Count ends the outer loop once the current foreach
							// finishes. The same pattern is used in the two loops below.
							i = this.colonies.Count + 1;
						}
					}
				}
				for (int i = 0; i < this.infrastructure.Count; i++)
				{
					foreach (int item in this.infrastructure[i].territory)
					{
						if (newTerritory.Contains(item))
						{
							this.canPlaceColony = false;
							i = this.infrastructure.Count + 1;
						}
					}
				}
				for (int i = 0; i < this.deposits.Count; i++)
				{
					if (newTerritory.Contains(this.deposits[i].sq))
					{
						this.canPlaceColony = false;
						i = this.deposits.Count + 1;
					}
				}
			}
			return this.canPlaceColony;
		}

		/// <summary>
		/// Replaces any existing governor with a new one bound to this planet. Outside an end-turn
		/// pass, the mission is then re-checked so the change is reflected at once.
		/// </summary>
		public void PutAIInControl(PlanetAI.PlanetAIDifficulty difficulty, PlanetAI.PlanetAIPersonality personality, PlanetAI.PlanetAISpecialisation specialisation)
		{
			this.aiGovernor = new PlanetAI(difficulty, personality, specialisation);
			this.aiGovernor.SetPlanet(this);
			if (!Shared.executingEndTurnMethod)
			{
				if (Level.singleplayerMission.realMission) 
				{					
					Level.singleplayerMission.Evaluate (false);
				}
			}
		}


		/// <summary>
		/// Builds the list of ships that defend this planet for defenderRace. An unowned planet or
		/// a negative race gives an empty list. The list holds stationary allied fleets at the star
		/// when includeShipInOrbit is set, ship clones produced by built city buildings, and a
		/// planet "ship" that carries the cities' weapons and shields. Fighters, probes, missiles
		/// and ships without weapons are filtered out at the end.
		/// </summary>
		internal List<Ship> GenerateDefenseFleet(bool includeShipInOrbit, int defenderRace)
		{
			List<Ship> defenders = new List<Ship>();
			if (this.owner < 0)
			{
				return defenders;
			}
			if (defenderRace < 0)
			{
				return defenders;
			}
			if (includeShipInOrbit)
			{
				for (int i = 0; i < Level.fleets.Count; i++)
				{
					// Fleets count as in orbit when they are stopped and their destination star is
					// this planet's star. Their own Ship objects are added, not copies.
					if (!Level.fleets[i].moving && Level.fleets[i].destinationStar >= 0 && Level.galaxy.stars[Level.fleets[i].destinationStar] == this.parentStar)
					{
						if (Level.fleets[i].owner == defenderRace)
						{
							defenders.AddRange(Level.fleets[i].ships);
						}
					}
				}
			}
			List<Building> defenceBuildings = new List<Building>();
			if (this.colonies != null)
			{
				for (int i = 0; i < this.colonies.Count; i++)
				{
					if (this.colonies[i].owner == defenderRace)
					{
						// Every building in a defending city feeds the planet ship below, whether
						// built or not. Only built buildings spawn ship clones.
						List<Building> cityBuildings = this.colonies[i].BuildingList(true, true);
						for (int j = 0; j < cityBuildings.Count; j++)
						{
							if (cityBuildings[j].shipInFleetCombat != null && cityBuildings[j].shipInFleetCombat.Count > 0 && cityBuildings[j].built)
							{
								for (int k = 0; k < cityBuildings[j].shipInFleetCombat.Count; k++)
								{
									// The design is looked up under the building's originalOwner
									// when one is set, so captured buildings keep their makers'
									// designs. A design name that can't be found is skipped.
									int designOwner = this.colonies[i].owner;
									if (cityBuildings[j].originalOwner >= 0)
									{
										designOwner = cityBuildings[j].originalOwner;
									}
									string name = cityBuildings[j].shipInFleetCombat[k];
									Ship ship = Level.races[designOwner].FindShipDesign(name);
									if (!(ship == null))
									{
										// Each clone carries the building that spawned it, takes
										// the building's name, and fights for defenderRace.
										Ship item = ship.Clone();
										Level.races[ship.owner].LoadShipDesignList(-1);
										item.buildings = new List<Building>();
										item.buildings.Add(cityBuildings[j]);
										item.shipDesign.shipName = cityBuildings[j].name;
										item.UpdateStats();
										item.owner = defenderRace;
										defenders.Add(item);
									}
								}
							}
						}
						defenceBuildings.AddRange(cityBuildings);
					}
				}
			}
			string text = this.environmentType.ToString();
			// The planet ship exists only when energy is stored and at least one other defender
			// was found. A planet with no defending ships therefore gets no planet ship.
			if (this.energyStored > 0 && defenders.Count > 0)
			{
				Ship planetShip = Level.races[this.owner].planetShip.Clone();
				planetShip.shipClass = Ship.ShipClass.DoomStar;
				planetShip.speed = 0;
				planetShip.isPlanet = true;
				bool hasWeapon = false;
				float energyPerDamage = 0f;
				float shieldBlock = 0f;
				int shieldBuildings = 0;
				planetShip.buildings = new List<Building>();
				for (int l = 0; l < defenceBuildings.Count; l++)
				{
					if (defenceBuildings[l].weaponInFleetCombat != null)
					{
						// Every building with a combat weapon adds that weapon, fetched as a
						// Structure weapon of the planet owner.
						planetShip.AddWeapon(Weapon.Fetch(defenceBuildings[l].weaponInFleetCombat, Level.races[this.owner], Ship.ShipClass.Structure));
						planetShip.buildings.Add(defenceBuildings[l]);
						hasWeapon = true;
					}
					if (defenceBuildings[l].shieldBlock > 0)
					{
						// The strongest block and the highest energy-per-damage among shield
						// buildings are used. Shield buildings are not summed, and shieldBuildings counts
						// them without being read.
						shieldBlock = Math.Max(shieldBlock, defenceBuildings[l].shieldBlock);
						energyPerDamage = Math.Max(energyPerDamage, defenceBuildings[l].shieldEnergyPerDamage);
						shieldBuildings++;
						planetShip.buildings.Add(defenceBuildings[l]);
					}
				}

				// On a molten world with the geo shield shunt, the block doubles. For example,
				// shield buildings with blocks 5 and 8 and energy-per-damage values of 2 and 1.5
				// give a block of 8 and an energy per damage of 2. The shunt raises the block to
				// 16.
				if (this.environmentType == Planet.EnvironmentType.Molten && Level.races[this.owner].enableGeoShieldShunt)
				{
					shieldBlock *= 2f;
				}

				if (this.leader != null)
				{
					// The leader's stat is a percentage. A stat of 25 turns an energy per damage
					// of 2 into 2.5.
					energyPerDamage *= 1f + (float)this.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.cityShieldEfficiency) / 100f;
				}

				// The shield's capacity is the planet's stored energy. It does not regenerate and
				// covers all six arcs.
				Shield shield = new Shield(this.energyStored, shieldBlock, 0);
				shield.DamageMultiplier = energyPerDamage;
				shield.regenerates = false;
				shield.AddArc(Shield.ShieldArc.ForwardCenter, Ship.ShipClass.DoomStar);
				shield.AddArc(Shield.ShieldArc.ForwardLeft, Ship.ShipClass.DoomStar);
				shield.AddArc(Shield.ShieldArc.ForwardRight, Ship.ShipClass.DoomStar);
				shield.AddArc(Shield.ShieldArc.RearCenter, Ship.ShipClass.DoomStar);
				shield.AddArc(Shield.ShieldArc.RearLeft, Ship.ShipClass.DoomStar);
				shield.AddArc(Shield.ShieldArc.RearRight, Ship.ShipClass.DoomStar);
				// The planet ship is added only when a weapon was found. It is still configured
				// below either way, and the list holds it by reference, so the settings below
				// reach the added ship.
				if (hasWeapon)
				{
					defenders.Add(planetShip);
				}
				planetShip.shipDesign.shipName = this.name + " Defenses";
				planetShip.name = this.name + " Defenses";
				planetShip.owner = defenderRace;
				planetShip.UpdateModulesAndWeaponsAttached();
				planetShip.UpdateStats();
				planetShip.AddShield(shield, 0);

				planetShip.AddModuleTemp(new Module(Module.ModuleType.Shield, new List<Module.ActivateEffect>(), new List<Module.PassiveEffect>(), new List<float>(), new List<float>(), "City Shields", "This planet's cities are defended by shields, reducing damage against surface targets.", 0));


				// With the geo weapon shunt on a molten world, planet weapons cost no shield
				// energy to fire.
				if (this.environmentType == Planet.EnvironmentType.Molten && Level.races[this.owner].enableGeoWeaponShunt)
				{
					for (int l = 0; l < planetShip.weapons.Count; l++)
					{
						planetShip.weapons[l].shieldCostPerShot = 0;
					}
				}
				for (int l = 0; l < planetShip.weapons.Count; l++)
				{
					planetShip.weapons[l].disabled = false;
				}
			}
			for (int i = 0; i < defenders.Count; i++)
			{
				if (defenders[i].shipClass == Ship.ShipClass.Fighter)
				{
					// Stepping i back after RemoveAt keeps the next element from being skipped.
					defenders.RemoveAt(i--);
				}
				else if (defenders[i].shipClass == Ship.ShipClass.Probe)
				{
					defenders.RemoveAt(i--);
				}
				else if (defenders[i].shipClass == Ship.ShipClass.Missile)
				{
					defenders.RemoveAt(i--);
				}
				else if (defenders[i].shipDesign.weaponsAttached.Count == 0 && defenders[i].shipDesign.weaponsAttachedExtra.Count == 0 && defenders[i].weapons.Count == 0)
				{
					defenders.RemoveAt(i--);
				}
			}
			return defenders;
		}

		/// <summary>
		/// Lands one troop weapon on the city at square sq. Attacking an AI-owned planet triggers a
		/// war declaration if the two races are not already at war, except for revenants. A
		/// friendly drop reinforces the city's garrison. A hostile drop passes the city's defences
		/// and then fights a dice battle, and surviving attackers capture the city through
		/// CaptureCity. An empty ammo supply only disables the weapon.
		/// </summary>
		internal void DropTroopOnPlanet(Weapon weapon, int sq, int attackingRace, Ship weaponParentShip, bool displayDamageNumbers, bool bypassDefenses, bool standardCrew)
		{
			bool onPlanetScreen = false;
			if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet != null && PlanetScreen.instance.planet == this)
			{
				onPlanetScreen = true;
			}
			if (this.owner >= 0 && attackingRace != this.owner && attackingRace != Level.revenants.number)
			{
				if (!Level.RacesAtWar(attackingRace, this.owner))
				{
					if (Level.races[this.owner].galaxyAI != null)
					{
						Diplomacy.DeclareWar(this.owner, attackingRace, true);
					}
				}
			}


			bool wasContested = this.contested;
			if (weapon.hasAmmo && weapon.ammo <= 0)
			{
				weapon.disabled = true;
			}
			else
			{
				for (int i = 0; i < this.colonies.Count; i++)
				{
					if (this.colonies[i].sq == sq)
					{
						int defendersKilled = 0;
						int attackBlocked = 0;
						// The attacker's roll is centred on the weapon damage, and the defender's
						// on the city's ground combat bonus.
						int attackStrength =(int)weapon.damage;
						int attackers = weapon.marines + weapon.teleportMarines;
						int groundCombatDefense = this.colonies[i].groundCombatBonus;
						int groundCombatTroops = this.colonies[i].groundCombatTroops;
						if (onPlanetScreen)
						{
							if (weapon.marines > 0)
							{
								Sound.Play("missile launch");
							}
							else if (weapon.teleportMarines > 0)
							{
								Sound.Play("beam fire");
							}
						}
						// A race retaking a city on its own original planet gets +20 on its
						// homeworld and +10 elsewhere.
						if (colonies[i].owner != this.originalOwner && attackingRace == this.originalOwner)
						{
							if (this.Homeworld)
							{
								attackStrength += 20;
							}
							else
							{
								attackStrength += 10;
							}
						}
						Random random = Shared.random;
						int shieldBlocks = 0;
						if (this.colonies[i].owner == attackingRace)
						{
							// A full garrison ends the call at once, so no ammo or crew is spent
							// and no UI refresh or mission check happens.
							if (this.colonies[i].groundCombatTroops >= this.colonies[i].maxGroundCombatTroops)
							{
								if (onPlanetScreen)
								{
									if (displayDamageNumbers)
									{
										MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Max Troops Reached", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
									}
								}
								return;
							}
							this.colonies[i].groundCombatTroops++;
							if (onPlanetScreen)
							{
								if (displayDamageNumbers)
								{
									MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Reinforcement\nadded", DamageNumber.DamageType.MessageBlue, Shared.cameraPlanet));
								}
							}
						}
						else
						{
							if (!bypassDefenses)
							{
								if (attackingRace != this.colonies[i].owner)
								{
									// A city shield stops one troop while stored energy exceeds
									// ten times the shield's energy per damage. shieldBlocks marks the
									// block so the kill message is suppressed.
									if (this.colonies[i].shield != null && this.energyStored > this.colonies[i].shield.shieldEnergyPerDamage * 10)
									{
										if (onPlanetScreen)
										{
											if (weapon.teleportMarines > 0)
											{
												if (displayDamageNumbers)
												{
													MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Transporter Beam\nScattered by Shield", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
													Sound.Play("shield");
												}
											}
											else
											{
												if (displayDamageNumbers)
												{
													MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Drop Pod\nImpacted Shield", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
													Sound.Play("shield");
													PlanetScreen.instance.AddExplosion(this.colonies[i].sq, 0, 2, Nebula.NebulaType.PlanetMissTroopExplosion, this, false, Planet.EnvironmentType.INVALID);
												}
											}
										}
										attackers--;
										attackBlocked++;
										shieldBlocks++;
									}
									else if (weapon.teleportMarines == 0)
									{
										List<Building> buildings = this.colonies[i].BuildingList(false, false);
										for (int j = 0; j < buildings.Count; j++)
										{
											if (buildings[j].chanceOfDestroyBomb > 0f)
											{
												if (random.NextDouble() < buildings[j].chanceOfDestroyBomb)
												{
													if (onPlanetScreen)
													{
														if (displayDamageNumbers)
														{
															MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Drop Pod\nShot Down", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
														}
														PlanetScreen.instance.AddExplosion(this.colonies[i].sq, 0, 2, Nebula.NebulaType.PlanetMissTroopExplosion, this, false, Planet.EnvironmentType.INVALID);
													}
													attackers--;
													attackBlocked++;
												}
											}
										}
									}
								}
							}
							while (groundCombatTroops > 0 && attackers > 0)
							{
								// Random.Next excludes its upper bound, so each roll spans 60
								// values. For example, an attack strength of 60 rolls 30 to 89,
								// and a defence of 50 rolls 20 to 79.
								int attackRoll = random.Next(attackStrength - 30, attackStrength + 30);
								int defenceRoll = random.Next(groundCombatDefense - 30, groundCombatDefense + 30);
								// While any tutorial is active, the attacker always wins each
								// round.
								if (TutorialPopup.tutorials.Count > 0)
								{
									attackRoll = 100;
									defenceRoll = 50;
								}
								// A tie costs neither side and is rolled again. The loop runs
								// until one side has nobody left.
								if (attackRoll > defenceRoll)
								{
									defendersKilled++;
									groundCombatTroops--;
								}
								else if (defenceRoll > attackRoll)
								{
									attackers--;
									attackBlocked++;
								}
							}
						}
						// One ammo and one crewman or marine are spent per drop, however many
						// troops the weapon carried.
						if (weapon.hasAmmo)
						{
							weapon.ammo--;
							if (weapon.ammo <= 0)
							{
								weapon.disabled = true;
							}
						}
						if (weaponParentShip != null)
						{
							if (standardCrew)
							{
								weaponParentShip.crew.RemoveOneCrewman();
							}
							else
							{
								weaponParentShip.marines.RemoveOneCrewman();
							}
						}
						this.colonies[i].groundCombatTroops -= defendersKilled;
						// The surviving attackers become the captured city's garrison. CaptureCity
						// returns the city's former owner, which is used for the messages.
						if (this.colonies[i].groundCombatTroops <= 0 && attackers > 0)
						{
							int whichRace = - 1;
							if (displayDamageNumbers)
							{
								whichRace = this.CaptureCity(attackingRace, i, attackers, "City Captured!", "cheer");
							}
							else
							{
								whichRace = this.CaptureCity(attackingRace, i, attackers, "", "cheer");
							}
							// Once the whole planet has fallen, no per-city capture message is
							// posted.
							if (this.testForConqueredPlanet)
							{
							}
							else if (attackingRace == Level.myRace)
							{
								string notes = "Your troops on the planet " + this.name + " have sucessfully captured a city from the " + Level.races[whichRace].name + ".";
								notes += " \n \n " + Level.races[whichRace].name + " rebels may periodically lead insurgencies against your troops and could recapture the city.";
								if (MainUI.taskBar != null)
								{
									MainUI.taskBar.AddConquerMessage(this, this.name + " City Captured!", notes, false);
								}
							}
							else if (whichRace == Level.myRace)
							{
								string notes = Level.races[attackingRace].name + " freedom fighters on the planet " + this.name + " have recaptured a city from your occupying forces.";
								if (MainUI.taskBar != null)
								{
									MainUI.taskBar.AddConquerMessage(this, this.name + " City Recaptured!", notes, false);
								}
							}
						}
						else
						{
							if (displayDamageNumbers)
							{
								// A result is shown only when displayDamageNumbers is set, no
								// shield blocked the drop, and the planet screen shows this
								// planet. Defenders killed are reported before attackers lost.
								if (shieldBlocks == 0)
								{
									if (onPlanetScreen)
									{
										if (defendersKilled == 1)
										{
											MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "1 Defending\nTroop Killed", DamageNumber.DamageType.MessageBlue, Shared.cameraPlanet));
											Sound.Play("troopkill");
										}
										else if (defendersKilled > 0)
										{
											MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, defendersKilled + " Defending\nTroops Killed", DamageNumber.DamageType.MessageBlue, Shared.cameraPlanet));
											Sound.Play("troopkill");
										}
										else if (attackBlocked == 1)
										{
											MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Attacking\ntroop killed", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
											Sound.Play("troopdie");
										}
										else if (attackBlocked > 0)
										{
											MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, attackBlocked + " Attacking\nTroops Killed", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
											Sound.Play("troopdie");
										}
									}
								}
							}
						}
					}
				}
				// Refreshing against the contested state from before the drop rebuilds the screen
				// if the fight changed it.
				this.RefreshPlanetUI(wasContested);
				if (!Shared.executingEndTurnMethod)
				{
					if (Level.singleplayerMission.realMission) 
					{					
						Level.singleplayerMission.Evaluate (false);
					}
				}
			}
		}

		/// <summary>
		/// Transfers one city to attackingRace, garrisons it with groundTroopsToInstall, and marks
		/// the planet contested. It returns the city's previous owner. An empty message shows
		/// nothing, and an empty sound name falls back to "cheer". When every city now belongs to
		/// the attacker, it sets testForConqueredPlanet. Nothing here clears that flag.
		/// </summary>
		private int CaptureCity(int attackingRace, int whichColony, int groundTroopsToInstall, string captureMessage, string audioFileCheer)
		{
			bool onPlanetScreen = false;
			if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet != null && PlanetScreen.instance.planet == this)
			{
				onPlanetScreen = true;
			}
			bool hasMessage = captureMessage != null && captureMessage.Length > 0;
			if (audioFileCheer == null || audioFileCheer.Length == 0)
			{
				audioFileCheer = "cheer";
			}
			this.contested = true;
			int result = this.colonies[whichColony].owner;
			this.colonies[whichColony].owner = attackingRace;
			this.colonies[whichColony].groundCombatTroops = groundTroopsToInstall;
			if (onPlanetScreen)
			{
				if (hasMessage)
				{
					MainUI.damageNumbers.Add(new DamageNumber(this.colonies[whichColony].loc, captureMessage ?? "", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
				}
				Sound.Play(audioFileCheer);
			}
			this.colonies[whichColony].BreakFromBlueprint();
			bool allCaptured = true;
			for (int j = 0; j < this.colonies.Count; j++)
			{
				if (this.colonies[j].owner != attackingRace)
				{
					allCaptured = false;
				}
			}
			if (allCaptured)
			{
				this.testForConqueredPlanet = true;
			}
			return result;
		}

		/// <summary>
		/// Lands a spy module on the city at square sq. A charged city shield stops it, and that
		/// shield is the only defence checked. Otherwise a spy is installed for attackingRace. The
		/// planet screen then opens its hostile window on the spying tab.
		/// </summary>
		internal void DropSpyOnPlanet(Module spyModule, int sq, int attackingRace, Ship attacker, bool displayDamageNumbers, bool bypassDefenses)
		{
			this.SpyReInitialisation();
			bool onPlanetScreen = false;
			if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet != null && PlanetScreen.instance.planet == this)
			{
				onPlanetScreen = true;
			}
			bool wasContested = this.contested;
			// The drop goes ahead unless the module uses ammo and has none left.
			if (!(spyModule.hasAmmo && !(spyModule.ammo > 0)))
			{ 
				for (int i = 0; i < this.colonies.Count; i++)
				{
					if (this.colonies[i].sq == sq)
					{
						if (onPlanetScreen)
						{
							Sound.Play("missile launch");
						}
						Random random = Shared.random;
						
						int attackBlocked = 0;
						if (!bypassDefenses)
						{
							if (attackingRace != this.colonies[i].owner)
							{
								if (this.colonies[i].shield != null && this.energyStored > this.colonies[i].shield.shieldEnergyPerDamage * 10)
								{
									if (onPlanetScreen)
									{
										
										if (displayDamageNumbers)
										{
											MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Spy Pod\nImpacted Shield", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
											Sound.Play("shield");
										}
									}
									attackBlocked++;
								}
							}
						}
						if (attackBlocked == 0)
						{
							this.InstallSpyInColony(attackingRace, i);
							if (onPlanetScreen)
							{
								if (displayDamageNumbers)
								{
									MainUI.damageNumbers.Add(new DamageNumber(this.colonies[i].loc, "Spy Inserted!", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
								}
								Sound.Play("cheer");
							}
						}

						// Ammo is spent once per matching city, whether the spy got through or
						// not.
						if (spyModule.hasAmmo)
						{
							spyModule.ammo--;
						}
					}
				}

				if (attacker != null)
				{
					// A spy missile or probe that has used its last charge is removed from
					// existence, and fleets are merged afterwards.
					if (attacker.shipClass == Ship.ShipClass.Missile || attacker.shipClass == Ship.ShipClass.Probe)
					{
						if (spyModule.ammo <= 0)
						{
							attacker.state = Ship.ShipState.Unexist;
							Level.MergeFleets();
						}
					}
				}

				this.UpdateStats();

				if (onPlanetScreen)
				{
					PlanetScreen.instance.hostileWindow.Activate(this);
					PlanetScreen.instance.hostileWindow.bombingTab.activated = false;
					PlanetScreen.instance.hostileWindow.statsTab.activated = false;
					PlanetScreen.instance.hostileWindow.spyingTab.activated = true;
				}

				if (!Shared.executingEndTurnMethod)
				{
					if (Level.singleplayerMission.realMission) 
					{					
						Level.singleplayerMission.Evaluate (false);
					}
				}
			}



		}

		/// <summary>
		/// Adds a new spy for attackingRace, creating that race's spy list on first use. The first
		/// spy on the planet also starts the first listed mission, led by that race's top spy.
		/// </summary>
		public void InstallSpyInColony(int attackingRace, int colonyIndex)
		{
			if (this.spiesInstalled[attackingRace] == null)
			{
				this.spiesInstalled[attackingRace] = new List<Spying.Spy>();
			}

			Spying.Spy spy = Spying.GenerateSpy(attackingRace);
			spy.colonyIn = colonyIndex;

			this.spiesInstalled[attackingRace].Add(spy);

			if (this.spiesInstalled[attackingRace].Count == 1)
			{
				this.BeginSpyMission(Spying.SpyMission.missions[0], this.TopSpy(attackingRace));
			}
		}

		/// <summary>
		/// Resets the planet screen when contested status changed. That happens when the player's
		/// own planet has just become contested, or when any planet has stopped being contested.
		/// Selections and building placement are cleared, and the screen zooms out and reloads the
		/// planet. Nothing happens unless this planet is on the active screen.
		/// </summary>
		private void RefreshPlanetUI(bool precontested)
		{
			bool changed = false;
			if (this.contested && !precontested && this.owner == Level.myRace) {

				changed = true;

			} else if (!this.contested && precontested)
			{
				changed = true;
			}
			if (changed)
			{
				if (PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == this)
				{
					if (PlanetScreen.instance.hostileWindow != null)
					{
						PlanetScreen.instance.hostileWindow.selectedTroop = -1;
						PlanetScreen.instance.hostileWindow.selectedBomb = -1;
					}
					if (PlanetScreen.instance.globalWindow != null)
					{
						PlanetScreen.instance.globalWindow.selectedScout = -1;
						PlanetScreen.instance.placingBuilding = false;
						PlanetScreen.instance.infrastructureBeingPlaced = null;
					}
					PlanetScreen.instance.ZoomOut();
					PlanetScreen.instance.SetPlanet(this.parentStar.starNumber, this.planetNumber);
				}
			}
		}

		/// <summary>
		/// Hands the whole planet to attackingRace, either by trade or by conquest. An invalid race
		/// or an unowned planet is ignored. The planet's governor, scout drones and exploration
		/// pass to the new owner, news is posted for the player, and trade routes touching the
		/// planet are dropped. After a conquest, the new owner may also learn tech from the
		/// planet's buildings.
		/// </summary>
		public void ConquerPlanet(int attackingRace, bool trade)
		{
			lock (this)
			{


				if (attackingRace < 0 || attackingRace >= Level.races.Count)
				{
					return;
				}
				if (this.owner < 0)
				{
					return;
				}
				underCivilianControl = false;

				if (trade)
				{
					for (int i = 0; i < this.infrastructure.Count; i++)
					{
						this.infrastructure[i].owner = attackingRace;
					}
					for (int i = 0; i < this.colonies.Count; i++)
					{
						this.colonies[i].owner = attackingRace;
					}
					// On a trade, ownership moves before the bombing record, so previousOwner below holds
					// the new owner rather than the old one.
					this.owner = attackingRace;
				}

				
				// After a conquest, the losing race records who last bombed it. Cities are not
				// reassigned on this path, because they are taken one by one through CaptureCity.
				if (!trade)
				{
					Level.races[this.owner].lastRaceToBomb = attackingRace;
				}
				bool wasContested = this.contested;
				this.contested = false;
				int previousOwner = this.owner;
				this.owner = attackingRace;
				// A new owner with no galaxy AI gets no governor and has no metal reserved. AI
				// owners get a balanced governor at the level's difficulty.
				if (Level.races[attackingRace].galaxyAI == null)
				{
					this.aiGovernor = null;
					this.metalReserved = 0;
				}
				else
				{
					this.PutAIInControl(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
				}
				for (int i = 0; i < this.scoutDrones.Count; i++)
				{
					this.scoutDrones[i].owner = this.owner;
				}
				// Every tile the previous owner had explored is scouted for the new owner.
				for (int i = 0; i < this.map.Length; i++)
				{
					if (this.map[i].isExplored[previousOwner])
					{
						this.CompleteScoutMission(i, null, this.owner);
					}
				}

				traded = trade;

				string notes;
				if (attackingRace == Level.myRace)
				{
					if (attackingRace == this.originalOwner)
					{
						if (!trade)
						{
							notes = "Your freedom fighters on the planet " + this.name + " have successfully fought off the " + Level.races[previousOwner].name + " occupying forces. The planet is ours again!";
							if (MainUI.taskBar != null)
							{
								MainUI.taskBar.AddConquerMessage(this, this.name + " Liberated!", notes, false);
							}
						}
					}
					else
					{
						// When the player takes a planet that was not originally theirs, the whole
						// map is revealed to them.
						for (int i = 0; i < this.map.Length; i++)
						{
							if (!this.map[i].isExplored[attackingRace])
							{
								this.CompleteScoutMission(i, null, attackingRace);
							}
						}

						if (!trade)
						{
							notes = "Your forces have Conquered the planet " + this.name + " and added it your empire.";
							if (this.colonies.Count == this.maxColonies)
							{
								notes += " The planet is already fully colonised, ";
							}
							else
							{
								notes += " The planet is already partially colonised, ";
							}
							// A single city is worded with the race's name, and other counts use
							// its demonym.
							if (this.colonies.Count == 1)
							{
								notes = notes + "with " + this.colonies.Count + " city inhabited by conquered " + Level.races[this.originalOwner].name + " citizens.";
							}
							else
							{
								notes = notes + "with " + this.colonies.Count + " cities inhabited by conquered " + Level.races[this.originalOwner].demonym + " citizens.";
							}
							if (Level.races[attackingRace].enableConquerMorale)
							{
								notes += " \n \n Psionic Pacifiers have been installed in every city, eliminating the usual -40% morale penalty for a conquered planet and suppressing all insurgencies from the native population.";
							}
							else
							{
								notes += " \n \n The planet will suffer a -40% morale penalty while it's occupied by your empire and the original owner's empire hasn't been eliminated.";
							}
							if (MainUI.taskBar != null)
							{
								MainUI.taskBar.AddConquerMessage(this, this.name + " Conquered!", notes, false);
							}
						}
					}
				}
				else
				{
					if (previousOwner == Level.myRace)
					{
						if (!trade)
						{
							if (attackingRace == this.originalOwner)
							{
								notes = Level.races[attackingRace].name + " forces on planet " + this.name + " have successfully fought off your occupying forces and recaptured the planet.";
								if (this.Homeworld)
								{
									notes = Level.races[attackingRace].name + " forces on planet " + this.name + " have successfully fought off your occupying forces and recaptured the planet.";
								}
								if (MainUI.taskBar != null)
								{
									MainUI.taskBar.AddConquerMessage(this, this.name + " Lost!", notes, false);
								}
							}
							else
							{
								notes = Level.races[attackingRace].name + " troops have captured planet " + this.name + " from us. \n \n ";
								if (Level.races[attackingRace].enableConquerMorale)
								{
									notes += "Psionic Pacifiers have been installed in all cities, preventing the native inhabitants from leading insurgencies and attempting to recapture the planet.";
								}
								else
								{
									notes = notes + "The planet's original " + Level.races[this.originalOwner].demonym + " inhabitants may continue to resist as long as your empire exists, leading periodic uprisings against the new owners.";
								}
								if (MainUI.taskBar != null)
								{
									MainUI.taskBar.AddConquerMessage(this, this.name + " Lost!", notes, false);
								}
							}
						}
					}
				}

				if (PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == this)
				{
					this.RefreshPlanetUI(wasContested);
				}
				this.parentStar.FindShipyard();
				bool routesRemoved = false;
				// Stepping i back after RemoveAt keeps the next route from being skipped. Totals
				// are recomputed once, at the end.
				for (int i = 0; i < Level.tradeRoutes.Count; i++)
				{
					if (Level.galaxy.stars[Level.tradeRoutes[i].starOrigin].planets[Level.tradeRoutes[i].planetOrigin] == this || Level.galaxy.stars[Level.tradeRoutes[i].starDestination].planets[Level.tradeRoutes[i].planetDestination] == this)
					{
						Level.tradeRoutes.RemoveAt(i--);
						routesRemoved = true;
					}
				}
				if (routesRemoved)
				{
					Level.UpdateAllTradeRoutes();
				}
			}

			// This runs outside the lock. this.owner is now the conqueror, which learns at a rate
			// of 0.5 from every infrastructure building and every city building.
			if (Level.races[this.owner].enableSystemsAnalysis && !trade && this.owner != Level.revenants.number && attackingRace != Level.revenants.number)
			{
				for (int i = 0; i < infrastructure.Count; i++)
				{
					Level.races[this.owner].LearnTechFrom(infrastructure[i].building, 0.5f, this);
				}
				for (int j = 0; j < colonies.Count; j++)
				{
					for (int k = 0; k < colonies[j].buildingHexes.Length; k++)
					{
						if (colonies[j].buildingHexes[k].building != null)
						{
							Level.races[this.owner].LearnTechFrom(colonies[j].buildingHexes[k].building, 0.5f, this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports whether raceNum can run a trade route from the origin planet to this one. The
		/// checks go in this order: foreign owner, same planet, range, and finally ownership again,
		/// so an unowned planet out of range reports OutOfRange before NotOwnRace. Range is 50, or
		/// 100 with cheaper trade routes. A direct wormhole link between the two stars, or this
		/// star's wormhole exit lying within range of the origin, also counts. For example, stars
		/// 70 apart with no wormhole are out of range at 50 and in range at 100.
		/// </summary>
		internal Planet.CanTradeResponse CanTradeWith(int raceNum, int originStar, int originPlanet)
		{
			if (this.owner != raceNum && this.owner >= 0)
			{
				return Planet.CanTradeResponse.NotOwnRace;
			}
			if (this.parentStar.starNumber == originStar && this.planetNumber == originPlanet)
			{
				return Planet.CanTradeResponse.SamePlanet;
			}
			bool wormholeLink = Level.galaxy.stars[originStar].wormhole == this.parentStar.starNumber || this.parentStar.wormhole == originStar;
			float distance = Vector3.Distance(this.parentStar.StarPosition, Level.galaxy.stars[originStar].StarPosition);
			float range = 50f;
			if (Level.races[raceNum].enableCheaperTradeRoutes)
			{
				range = 100f;
			}
			bool wormholeInRange = false;
			if (this.parentStar.wormhole >= 0)
			{
				float wormholeDistance = Vector3.Distance(Level.galaxy.stars[this.parentStar.wormhole].StarPosition, Level.galaxy.stars[originStar].StarPosition);
				float wormholeRange = 50f;
				if (Level.races[raceNum].enableCheaperTradeRoutes)
				{
					wormholeRange = 100f;
				}
				if (wormholeDistance < wormholeRange)
				{
					wormholeInRange = true;
				}
			}
			// A distance exactly equal to the range still counts as in range here, while the
			// wormhole check above uses a strict comparison.
			if (distance > range && !wormholeLink && !wormholeInRange)
			{
				return Planet.CanTradeResponse.OutOfRange;
			}
			if (this.owner != raceNum)
			{
				return Planet.CanTradeResponse.NotOwnRace;
			}
			return Planet.CanTradeResponse.CanTrade;
		}

		/// <summary>
		/// Removes every line of modString that begins with "terraform" and keeps the rest. Null
		/// text is left alone.
		/// </summary>
		internal void Unterraform()
		{
			if (this.modString == null)
			{
				return;
			}
			// Both line-break characters become one separator. Each Replace halves a run of
			// separators, rounding up, so four passes shrink a run of up to 16 to one. A Windows
			// "\r\n\r\n" gives 4, then 2, then 1.
			string text = this.modString.Replace("\r", "†");
			text = text.Replace("\n", "†");
			text = text.Replace("††", "†");
			text = text.Replace("††", "†");
			text = text.Replace("††", "†");
			text = text.Replace("††", "†");
			string[] lines = text.Split(new char[]
			{
				'†'
			});
			string kept = "";
			foreach (string line in lines)
			{
				if (!line.StartsWith("terraform"))
				{
					// Kept lines are rejoined with "\n", which leaves a trailing newline. Any
					// empty lines left after splitting are kept as blank lines.
					kept = kept + line + "\n";
				}
			}
			this.modString = kept;
		}


		/// <summary>
		/// Wraps the weapons in a temporary ship owned by race and passes it to the ship-list
		/// overload. The caller's list object itself becomes that ship's weapons list.
		/// </summary>
		internal string AutomaticBombing(List<Weapon> weapons, bool displayResults, bool bypassDefences, int race, int specificCity)
		{
			Ship ship = new Ship(null, race);
			ship.weapons = weapons;
			List<Ship> ships = new List<Ship>();
			ships.Add(ship);
			return this.AutomaticBombing(ships, displayResults, bypassDefences, specificCity);
		}
	}
}
