/*
 * Resolves one weapon hit on a planet hex: it may trigger war, then either wrecks the whole
 * planet, mind-controls nearby cities, or rolls damage and applies it to colonies, roads and
 * infrastructure around the target. For each colony, building proximity defences roll first, then
 * shields absorb damage by draining the planet's stored energy, and whatever passes through hits
 * random buildings; losing the building in the slot at index 0 + 14 * 6 destroys the city. Status
 * effects (factory pause, EMP, terraforming or a full regeneration of the planet) follow. The
 * weapon's ammo or cooldown, diplomatic penalties and spent missile ships are then handled.
 * On-screen numbers and map refreshes happen only while the planet screen is open on this planet.
 */
using System;
using System.Collections.Generic;

namespace Predestination
{
	public partial class Planet
	{
		//BOMBING
		public void DropBombOnPlanet(Weapon bomb, int hexB, int firingRace, bool bypassDefences)
		{
			// True only when the planet screen is active and showing this exact planet object; it
			// gates every on-screen message in the method.
			bool updatePlanet = false;
			if (PlanetScreen.instance != null)
			{
				if (PlanetScreen.instance.IsActive)
				{
					if (PlanetScreen.instance.planet != null)
					{
						if (ReferenceEquals(PlanetScreen.instance.planet, this))
						{
							updatePlanet = true;
						}
					}
				}
			}

			if (aiGovernor != null)
			{
				aiGovernor.planetBombed = true;
			}

			// An unowned planet (owner below zero) or a hit by the owner or by the revenants never
			// starts a war. Otherwise, if the two races are at peace, only an owner with a galaxy
			// AI declares war on the firing race.
			if (owner >= 0)
			{
				if (firingRace != owner)
				{
					if (firingRace != Level.revenants.number)
					{
						bool weAreAtWar = Level.RacesAtWar(firingRace, owner);
						if (weAreAtWar == false)
						{
							if (Level.races[owner].galaxyAI != null)
							{
								Diplomacy.DeclareWar(owner, firingRace, true);
							}
						}
					}
				}
			}

			// Captured before any damage so the UI refresh at the end can compare the old
			// contested state with the new one.
			bool wasContested = contested;

			string splashDamageImage = "crater.png";
			int splashDamageRange = 0;
			//decide explosion sprite to use
			if (bomb.type == Weapon.WeaponType.Beam)
			{
				splashDamageImage = "laser.png";
			}
			if (bomb.type == Weapon.WeaponType.Projectile)
			{
				splashDamageImage = "projectile.png";
			}
			if (bomb.type == Weapon.WeaponType.DumbMissile)
			{
				splashDamageImage = "missile.png";
				splashDamageRange = bomb.warhead(firingRace).range;
			}
			if (bomb.type == Weapon.WeaponType.DumbTrackerMissile)
			{
				splashDamageImage = "missile.png";
				splashDamageRange = bomb.warhead(firingRace).range;
			}
			if (bomb.type == Weapon.WeaponType.SmartMissile)
			{
				splashDamageImage = "missile.png";
				splashDamageRange = bomb.warhead(firingRace).range;
			}
			if (bomb.type == Weapon.WeaponType.SmartTrackerMissile)
			{
				splashDamageImage = "missile.png";
				splashDamageRange = bomb.warhead(firingRace).range;
			}
			if (bomb.type == Weapon.WeaponType.Bomb)
			{
				splashDamageImage = "missile.png";
				splashDamageRange = bomb.range;
			}
			if (bomb.type == Weapon.WeaponType.AreaEffect)
			{
				splashDamageImage = "missile.png";
				splashDamageRange = bomb.range;
			}


			// Planet destruction happens before the damage roll and returns at once, so none of
			// the later effects, council penalties or ship clean-up run for this weapon.
			if (bomb.effect.Contains(Weapon.WeaponSpecialEffect.DestroyPlanet))
			{
				DestroyPlanet(hexB, firingRace, "PLANET DESTROYED!", EnvironmentType.AsteroidField);
				if (bomb.cooldown > 0)
				{
					bomb.cooldownLeft = bomb.cooldown;
				}
				if (bomb.hasAmmo)
				{
					bomb.ammo--;
				}

				bombedIntoOblivion = true;
				return;
			}

			// Damage range setup: x is the upper bound and z the lower. Beams, projectiles and
			// area weapons use damage to 2 × damage. Bombs use a flat damage value, and missiles
			// with a warhead use the warhead's damage for both bounds.
			int x = (int)(bomb.damage * 2.0f);
			int z = (int)(bomb.damage);
			if (bomb.type == Weapon.WeaponType.Bomb)
			{
				x = (int)(bomb.damage);
			}
			if (bomb.type == Weapon.WeaponType.DumbMissile || bomb.type == Weapon.WeaponType.DumbTrackerMissile || bomb.type == Weapon.WeaponType.SmartMissile || bomb.type == Weapon.WeaponType.SmartTrackerMissile)
			{
				if (bomb.warhead(firingRace) != null)
				{
					z = (int)(bomb.warhead(firingRace).damage);
					x = (int)(bomb.warhead(firingRace).damage);
				}
			}

			// Random.Next excludes its upper bound. With damage 10 on a beam, z = 10 and x = 20,
			// so the roll is Next(8, 22), giving 8 to 21. A bomb with damage 10 rolls Next(8, 12),
			// giving 8 to 11.
			int damage = Shared.random.Next(z - (z / 5), x + (z / 5));

			bool foundRecipient = false;

			if (TutorialPopup.tutorials.Count > 0)
			{
				//doing this for easier test purposes
				damage *= 2;
			}

			//splash damage is normally zero
			if (bomb.type != Weapon.WeaponType.Bomb)
			{
				// From here only Bomb-type weapons keep a splash range, so every other type
				// affects just the target hex.
				splashDamageRange = 0;
			}

			List<int> hexList = new List<int>();
			if (splashDamageRange == 0)
			{
				hexList.Add(hexB);
			}
			else
				hexList.AddRange(Shared.RecursiveHexList(hexB, numGridsx, numGridsy, splashDamageRange, true));


			// Psionic weapons deal no damage. Each colony whose own hex or adjacent hexes overlap
			// the affected hexes is captured along with its current troops. This branch then
			// spends ammo or cooldown and skips everything else, including council penalties and
			// UI refresh.
			if (bomb.effect.Contains(Weapon.WeaponSpecialEffect.Psionic))
			{
				for (int i = 0; i < colonies.Count; i++)
				{
					List<int> checkCity = Shared.RecursiveHexList(colonies[i].sq, numGridsx, numGridsy, 1);
					bool inList = false;
					for (int j = 0; j < hexList.Count; j++)
					{
						if (checkCity.Contains(hexList[j]))
						{
							inList = true;
						}
					}

					if (inList)
					{
						CaptureCity(firingRace, i, colonies[i].groundCombatTroops, "Mind Controlled!", "cheer");
					}
				}


				if (bomb.ammo > 0)
				{
					bomb.ammo--;
				}
				else
				{
					if (bomb.cooldown > 0)
					{
						bomb.cooldownLeft = bomb.cooldown;
					}
				}
			}
			else
			{

				// A colony is hit when any affected hex lies on its centre or on one of the hexes
				// next to it.
				for (int i = 0; i < colonies.Count; i++)
				{
					List<int> checkCity = Shared.RecursiveHexList(colonies[i].sq, numGridsx, numGridsy, 1);
					bool inList = false;
					for (int j = 0; j < hexList.Count; j++)
					{
						if (checkCity.Contains(hexList[j]))
						{
							inList = true;
						}
					}

					if (inList)
					{
						foundRecipient = true;


						bool blockedByProximityDefence = false;
						bool damageProceed = true;
						// Every building with a shoot-down chance rolls independently against
						// bombs and missiles, and any single success stops this colony from taking
						// damage. Beams, projectiles and area weapons are never intercepted.
						if (!bypassDefences)
						{
							if (bomb.type == Weapon.WeaponType.Bomb || bomb.type == Weapon.WeaponType.DumbMissile || bomb.type == Weapon.WeaponType.DumbTrackerMissile || bomb.type == Weapon.WeaponType.SmartMissile || bomb.type == Weapon.WeaponType.SmartTrackerMissile)
							{
								List<Building> buildingList = colonies[i].BuildingList(false, false);
								for (int j = 0; j < buildingList.Count; j++)
								{
									if (buildingList[j].chanceOfDestroyBomb > 0)
									{
										if (rand.NextDouble() < buildingList[j].chanceOfDestroyBomb)
										{
											blockedByProximityDefence = true;
											damageProceed = false;
										}
									}
								}
								if (blockedByProximityDefence)
								{
									if (updatePlanet)
									{
										if (bomb.type == Weapon.WeaponType.Bomb)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "Bomb\nShot Down", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
										}
										else
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "Missile\nShot Down", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
										}

										PlanetScreen.instance.AddExplosion(colonies[i].sq, 0, 0, Nebula.NebulaType.PlanetMissTroopExplosion, this, false, EnvironmentType.INVALID);
									}
								}
							}
						}

						if (damageProceed)
						{

							// Shields: shieldBlock is the sum over all shield buildings, and cost
							// is the average energy spent per point of damage absorbed.
							List<Building> buildingList = colonies[i].BuildingList(false, false);
							int shieldBlock = 0;
							float cost = 0;
							int count = 0;
							for (int j = 0; j < buildingList.Count; j++)
							{
								if (buildingList[j].shieldBlock > 0)
								{
									count++;
									shieldBlock += buildingList[j].shieldBlock;
									cost += buildingList[j].shieldEnergyPerDamage;
								}
							}
							if (count > 0)
							{
								cost /= count;
							}



							// Here undamaged holds the damage that passes the shields and reaches
							// buildings. It is 0 when shields absorb everything, and the full roll
							// when there are no shields or defences are bypassed.
							int undamaged = 0;
							int rolledDamage = damage;
							if (count > 0 && bypassDefences == false)
							{
								// The flat shield block applies only while stored energy exceeds
								// the per-point cost. Either way, remaining damage drains energy.
								// Example: damage 30, block 10, cost 0.5, energy 8. The block
								// leaves 20, which uses round(10) = 10 energy. Energy falls to -2,
								// so undamaged = 2 / 0.5 = 4, energy is clamped to 0, and the
								// shield number shows 16.
								if (energyStored > cost)
								{
									damage -= shieldBlock;
								}

								if (damage > 0)
								{

									int use = (int)(Math.Round((float)(damage * cost), MidpointRounding.AwayFromZero));
									energyStored -= use;
									if (energyStored < 0)
									{
										undamaged = (int)(-energyStored / (float)cost);
										energyStored = 0;
									}

									if (updatePlanet)
									{
										if (bomb.lastShotWasCrit)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, damage - undamaged, DamageNumber.DamageType.CriticalShield, Shared.cameraPlanet));
										}
										else
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, damage - undamaged, DamageNumber.DamageType.ShieldNumber, Shared.cameraPlanet));
										}
									}
								}
								else if ((((bomb.damage) > (0)) & (updatePlanet)))
								{
									MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "Damage Blocked", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
								}
							}
							else
							{
								undamaged = damage;
							}
							// Restores the full roll so the next colony, the roads and the
							// infrastructure each start from the unreduced damage instead of the
							// shield-reduced value.
							damage = rolledDamage;


				
							// The building in this slot counts as the city's headquarters. Random
							// targeting avoids it while other buildings remain, and the city falls
							// once the slot is empty.
							Building headquarters = colonies[i].buildingHexes[0 + (14 * 6)].building;
							
							if (undamaged > 0)
							{
								// Disassembly removes one randomly chosen infrastructure belonging
								// to this colony, and only when some damage got through the
								// shields.
								if (bomb.disassembler)
								{
									if (colonies[i].infrastructure == null || colonies[i].infrastructure.Count == 0)
									{
										if (updatePlanet)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "No Infrastructure\nTo Disassemble", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
										}
									}
									else
									{
										int randNum = rand.Next(0, colonies[i].infrastructure.Count);
										int sq = colonies[i].infrastructure[randNum].sq;
										if (updatePlanet)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, colonies[i].infrastructure[randNum].name + "\nDisassembled!", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
										}

										DemolishInfrastructureInSquare(sq);
									}
								}

								if (bomb.popKill > 0)
								{
									// Kills are capped by the colony's cached population and
									// scaled down by the owner's bio-toxin resistance. Example:
									// popKill 10, population 8, resistance 0.25 gives 8 − 2 = 6.
									// The loss comes from the planet-wide populationStored.
									int loss = Math.Min(bomb.popKill, colonies[i].populationLivingHereCache);

									if (Level.races[owner].resistanceToBioToxin > 0)
									{
										loss -= (int)(loss * Level.races[owner].resistanceToBioToxin);
									}
									if (Level.races[owner].resistanceToBioToxin >= 1)
									{
										loss = 0;
									}

									loss = Math.Max(loss, 0);

									this.populationStored -= loss;

									if (updatePlanet)
									{
										MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, loss + " Population Killed!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
									}
								}
								if (bomb.troopKill > 0)
								{
									// Same cap and resistance scaling as population, applied to
									// this colony's ground troops.
									int loss = Math.Min(bomb.troopKill, colonies[i].groundCombatTroops);
									
									if (Level.races[owner].resistanceToBioToxin > 0)
									{
										loss -= (int)(loss * Level.races[owner].resistanceToBioToxin);
									}
									if (Level.races[owner].resistanceToBioToxin >= 1)
									{
										loss = 0;
									}

									loss = Math.Max(loss, 0);

									colonies[i].groundCombatTroops -= loss;

									if (updatePlanet && loss > 0)
									{
										if (Level.races[owner].resistanceToBioToxin >= 1)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "Immune To Bio-Toxin!", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
										}
										else
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, loss + " Troops Killed!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
										}
									}
								}
								if (bomb.groundCombatPenalty > 0)
								{
									// Capped at the current bonus, so the reduction cannot take a
									// non-negative bonus below zero.
									int redux = Math.Min(bomb.groundCombatPenalty, colonies[i].groundCombatBonus);
									colonies[i].groundCombatBonus -= redux;
									if (updatePlanet)
									{
										MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "-" + redux + " Troop Rating!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
									}
								}
								if (bomb.moralePenalty > 0)
								{
									permanentBonusMorale -= bomb.moralePenalty;
									if (updatePlanet)
									{
										MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "-" + bomb.moralePenalty + " Morale!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
									}
									this.UpdateStats();
								}




								List<Building> buildingList2 = colonies[i].BuildingList(false, false);
								int buildings = 0;
								int hold = undamaged;
								// Damage that got through is spent on random buildings until it
								// runs out or none are left. A building that survives stays in the
								// list and can be picked again.
								while (undamaged > 0 && buildingList2.Count > 0)
								{
									Building refBuilding = buildingList2[Shared.random.Next(0,buildingList2.Count)];
									while (buildingList2.Count > 1 && refBuilding == headquarters)
									{
										refBuilding = buildingList2[Shared.random.Next(0, buildingList2.Count)];
									}
									
										int hp = refBuilding.hp;
										if (refBuilding.built == false)
										{
											if (refBuilding.baseBuildTime > 0)
											{
												// A building still under construction only has hit
												// points in proportion to the share of its build
												// time already completed.
												float f = (refBuilding.baseBuildTime - refBuilding.buildTime) / refBuilding.baseBuildTime;
												hp = (int)(hp * f);
											}
										}
										// Armour doubles a building's effective hit points, and
										// the leftover is halved when stored. Example: hp 50 with
										// armour is treated as 100. Taking 30 leaves 70, which is
										// stored as 35 and uses up all the damage. Taking 120
										// leaves 0 and carries 20 on to the next building.
										if (Level.races[owner].enableBuildingArmour)
										{
											hp *= 2;
										}
										int remainder = hp - undamaged;
										undamaged -= hp;
										if (undamaged < 0)
										{
											undamaged = 0;
										}
										if (remainder < 0)
										{
											remainder = 0;
										}
										if (Level.races[owner].enableBuildingArmour)
										{
											refBuilding.hp = remainder/2;
										} else
										refBuilding.hp = remainder;
										if (refBuilding.hp <= 0)
										{
											buildingList2.Remove(refBuilding);
											colonies[i].DestroyBuilding(refBuilding, false, true);
											buildings++;
											if (updatePlanet)
											{
												MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, refBuilding.name + " Destroyed!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
											}

										}
								}
								// Shows the total damage that got through to buildings, not the
								// damage dealt to each one.
								if (hold > 0)
								{
									if (updatePlanet )
									{
										if (bomb.lastShotWasCrit)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, hold, DamageNumber.DamageType.CriticalArmour, Shared.cameraPlanet));
										}
										else
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, hold, DamageNumber.DamageType.ArmourNumber, Shared.cameraPlanet));
										}
									}
								}
							}

							// City destruction: records the attacker, handles the revenants, and
							// removes the colony. The explosions around the city are queued even
							// when this planet is not on screen.
							if (colonies[i].buildingHexes[0 + (14 * 6)].building == null)
							{
								if (updatePlanet)
								{
									MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "City Destroyed!", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
								}

								List<int> around = Shared.RecursiveHexList(colonies[i].sq, numGridsx, numGridsy, 1);
								for (int j = 0; j < around.Count; j++)
								{
									PlanetScreen.instance.AddExplosion(around[j], Shared.random.Next(20, 30), 0, Nebula.NebulaType.PlanetCityExplosion, this, false, EnvironmentType.INVALID);
								}


								if (owner >= 0)
								{
									Level.races[owner].lastRaceToBomb = firingRace;
								}
								if (owner == Level.revenants.number)
								{
									Level.DestroyRevenants(firingRace, parentStar.starNumber);
								}

								DestroyColony(i, true);



								if (aiGovernor != null)
								{
									aiGovernor.planetBombed = true;
								}


							}
						}
						else
						{
							if (updatePlanet && !blockedByProximityDefence)
							{
								MainUI.damageNumbers.Add(new DamageNumber(mapHex[colonies[i].sq].center, "Blocked", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
							}
						}
					}
				}

				// Roads take the full roll only when their own hex is among the affected hexes.
				// Roads already at 0 hp or below are skipped, and the road network is refreshed
				// after each hit.
				for (int i = 0; i < roads.Count; i++)
				{
					if (roads[i].hp > 0)
					{

						if (hexList.Contains(roads[i].sq))
						{
							foundRecipient = true;




							roads[i].hp -= damage;

							if (updatePlanet)
							{
								if (roads[i].hp < 0)
								{
									MainUI.damageNumbers.Add(new DamageNumber(mapHex[roads[i].sq].center, "Road Damaged!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
									PlanetScreen.instance.AddExplosion(roads[i].sq, Shared.random.Next(10, 20), 0, Nebula.NebulaType.PlanetRoadExplosion, this, false, EnvironmentType.INVALID);
								}
								else
								{
									if (bomb.lastShotWasCrit)
									{
										MainUI.damageNumbers.Add(new DamageNumber(mapHex[roads[i].sq].center, damage, DamageNumber.DamageType.CriticalArmour, Shared.cameraPlanet));
									}
									else
									{
										MainUI.damageNumbers.Add(new DamageNumber(mapHex[roads[i].sq].center, damage, DamageNumber.DamageType.ArmourNumber, Shared.cameraPlanet));
									}
									PlanetScreen.instance.AddExplosion(roads[i].sq, Shared.random.Next(10, 20), 0, Nebula.NebulaType.PlanetMissBeamExplosion, this, false, EnvironmentType.INVALID);
								}
							}




							RefreshRoads(false);

							if (aiGovernor != null)
							{
								aiGovernor.planetBombed = true;
							}
						}
					}
				}

				// Infrastructure is hit when any affected hex falls inside its territory, and it
				// takes the full roll.
				for (int i = 0; i < infrastructure.Count; i++)
				{
					bool inList = false;
					for (int j = 0; j < hexList.Count; j++)
					{
						if (infrastructure[i].territory.Contains(hexList[j]))
						{
							inList = true;
						}
					}

					if (inList)
					{
						foundRecipient = true;

						infrastructure[i].hp -= damage;
						
						if (updatePlanet)
						{
							if (infrastructure[i].hp < 0)
							{
								MainUI.damageNumbers.Add(new DamageNumber(mapHex[infrastructure[i].sq].center, infrastructure[i].name + " Destroyed!", DamageNumber.DamageType.MessageRed, Shared.cameraPlanet));
								PlanetScreen.instance.AddExplosion(infrastructure[i].sq, Shared.random.Next(10, 20), infrastructure[i].building.sizeInSquares, Nebula.NebulaType.PlanetInfrastructureExplosion, this, false, EnvironmentType.INVALID);
							}
							else
							{
								if (bomb.lastShotWasCrit)
								{
									MainUI.damageNumbers.Add(new DamageNumber(mapHex[infrastructure[i].sq].center, damage, DamageNumber.DamageType.CriticalArmour, Shared.cameraPlanet));
								}
								else
								{
									MainUI.damageNumbers.Add(new DamageNumber(mapHex[infrastructure[i].sq].center, damage, DamageNumber.DamageType.ArmourNumber, Shared.cameraPlanet));
								}
								PlanetScreen.instance.AddExplosion(infrastructure[i].sq, 0, 0, Nebula.NebulaType.PlanetMissBeamExplosion, this, false, EnvironmentType.INVALID);
							}
						}



						if (infrastructure[i].hp <= 0)
						{
							
							// If the planet is unowned, the infrastructure's own owner decides
							// whether the radiation filter protects against a meltdown.
							int who = owner;
							if (who < 0)
							{
								who = infrastructure[i].owner;
							}

							//the cheesy effect
							if (infrastructure[i].building.nuclear)
							{
								if (Level.races[who].enableRadiationFilter == false)
								{
									// A nuclear meltdown disaster fires only if this weapon is not
									// itself named "nuclear meltdown", which stops it from
									// chaining. The last matching disaster allowed on this
									// environment runs its third option.
									if (bomb.name.ToLowerInvariant() != "nuclear meltdown")
									{
										Disaster disaster = null;
										for (int j = 0; j < Disaster.disasters.Count; j++)
										{
											if (Disaster.disasters[j].iconName.ToLowerInvariant() == "nuclear meltdown")
											{
												if (Disaster.disasters[j].requiredPlanetType.Contains(environmentType))
												{
													disaster = Disaster.disasters[j];
												}
											}
										}
										if (disaster != null)
										{
											disaster.options[2].ExecuteOption(this, parentStar);
										}

										if (updatePlanet)
										{
											MainUI.damageNumbers.Add(new DamageNumber(mapHex[infrastructure[i].sq].center, "NUCLEAR MELTDOWN!", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
										}
									}
								}
							}

							// A destroyed infrastructure clears infrastructure from every affected
							// hex, not only from its own square.
							for (int j = 0; j < hexList.Count; j++)
							{
								DemolishInfrastructureInSquare(hexList[j]);
							}
						}

						if (aiGovernor != null)
						{
							aiGovernor.planetBombed = true;
						}
					}
				}


				bool updateMap = false;
				// Factory pause and EMP overwrite the planet's current values with the weapon's
				// values rather than adding to them.
				if (bomb.pauseFactories > 0)
				{
					pauseFactories = bomb.pauseFactories;
					pauseFactoryReason = bomb.pauseFactoryReason;
					if (updatePlanet)
					{
						MainUI.damageNumbers.Add(new DamageNumber(mapHex[hexB].center, pauseFactoryReason ?? "", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
					}
					this.UpdateStats();
				}

				if (bomb.EMP > 0)
				{
					empEffect = bomb.EMP;
					empReason = bomb.empReason;
					if (updatePlanet)
					{
						MainUI.damageNumbers.Add(new DamageNumber(mapHex[hexB].center, empReason ?? "", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
					}
					this.UpdateStats();
				}

				bool clearMap = false;
				// Terraforming needs the current environment to be in the weapon's allowed source
				// list. An amount strictly between 0 and 100 shifts the planet partially. Any
				// other amount runs a full regeneration.
				if (bomb.terraformGlobal != EnvironmentType.INVALID)
				{
					if (bomb.terraformFrom.Contains(environmentType))
					{
						if (bomb.terraformAmount > 0 && bomb.terraformAmount < 100)
						{
							Terraform(bomb.terraformAmount, bomb.terraformGlobal);
							if (updatePlanet)
							{
								MainUI.damageNumbers.Add(new DamageNumber(mapHex[hexB].center, "Terraformed\nby " + bomb.terraformAmount + "%", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
							}
						}
						else
						{
							// Full regeneration weights the new terrain toward the first colony
							// environment of the firing ship's owner, defaulting to Terran. This
							// branch reads bomb.firedFromShip without a null check.
							terraformTerran = 1;
							terraformDesert = 0;
							terraformOcean = 0;
							terraformIce = 0;
							if (Level.races[bomb.firedFromShip.owner].environmentsCanPlaceColonyIn[0] == EnvironmentType.Ocean)
							{
								terraformTerran = 0;
								terraformDesert = 0;
								terraformOcean = 1;
								terraformIce = 0;
							}
							if (Level.races[bomb.firedFromShip.owner].environmentsCanPlaceColonyIn[0] == EnvironmentType.Desert)
							{
								terraformTerran = 0;
								terraformDesert = 1;
								terraformOcean = 0;
								terraformIce = 0;
							}
							if (Level.races[bomb.firedFromShip.owner].environmentsCanPlaceColonyIn[0] == EnvironmentType.Ice)
							{
								terraformTerran = 0;
								terraformDesert = 0;
								terraformOcean = 0;
								terraformIce = 1;
							}

							if (updatePlanet)
							{
								for (int i = 0; i < colonies.Count; i++)
								{
									PlanetScreen.instance.AddExplosion(colonies[i].sq, Shared.random.Next(30, 60), 2, Nebula.NebulaType.PlanetCityExplosion, this, false, EnvironmentType.INVALID);
								}
								for (int i = 0; i < infrastructure.Count; i++)
								{
									PlanetScreen.instance.AddExplosion(infrastructure[i].sq, Shared.random.Next(30, 60), 1, Nebula.NebulaType.PlanetInfrastructureExplosion, this, false, EnvironmentType.INVALID);
								}
							}

							environmentType = EnvironmentType.Terran;

							//need to remember deposits since they are not added in generate normally
							List<Deposit> copyDeposits = new List<Deposit>();
							for (int i = 0; i < deposits.Count; i++)
							{
								if (deposits[i].type == Deposit.DepositType.AncientRuins || deposits[i].type == Deposit.DepositType.CrashedShip || deposits[i].type == Deposit.DepositType.Crystals || deposits[i].type == Deposit.DepositType.ExcavatedRuins || deposits[i].type == Deposit.DepositType.ExcavatedRuins2 || deposits[i].type == Deposit.DepositType.ExcavatedShip || deposits[i].type == Deposit.DepositType.GoldDeposits || deposits[i].type == Deposit.DepositType.Neodymium || deposits[i].type == Deposit.DepositType.Osmium || deposits[i].type == Deposit.DepositType.Uranium)
								{
									copyDeposits.Add(deposits[i]);
								}
							}

							//must go before killing colonies
							if (owner >= 0)
							{
								Level.races[owner].lastRaceToBomb = firingRace;
							}
							if (owner == Level.revenants.number)
							{
								Level.DestroyRevenants(firingRace, parentStar.starNumber);
							}

							// Every colony goes, along with drones, infrastructure, deposits and
							// roads, before the surface is regenerated.
							while (colonies.Count > 0)
							{
								DestroyColony(0, false);
							}



							scoutDrones = new List<PlanetScout>();

							infrastructure = new List<Infrastructure>();

							deposits = new List<Deposit>();

							roads = new List<Road>();

							RefreshRoads(false);

							UpdateMap(false);

							RefreshMapEmpty();


							generated = false;
							ruins = 0;
							crashedship = 0;
							crystals = 0;
							gold = 0;
							uraniumnum = 0;
							extrauraniumnum = 0;
							foodRoll = 6;
							// The cache file is picked with a generator seeded from the planet
							// seed plus 12, so the same planet always regenerates from the same
							// file.
							planetCacheFile = PickCacheFile(environmentType, sizeClass, new Random(this.seed + 12));
							this.GeneratePlanet(null, null);
							// Deposits created by generation are thrown away, and only the saved
							// special deposits are put back.
							deposits = new List<Deposit>();

							for (int i = 0; i < copyDeposits.Count; i++)
							{
								deposits.Add(copyDeposits[i]);
							}

							//fake out scout drone in ruins too
							for (int i = 0; i < map.Length; i++)
							{
								// Marks every map square as scouted by the firing race.
								this.CompleteScoutMission(i, null, firingRace);
							}

							this.TakeTurn();
							if (updatePlanet)
							{
								MainUI.damageNumbers.Add(new DamageNumber(mapHex[hexB].center, "Genesis Complete!", DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
							}

						}

						if (updatePlanet)
						{
							updateMap = true;
						}
						foundRecipient = true;
					}
					else
					{
						if (updatePlanet)
						{
							MainUI.damageNumbers.Add(new DamageNumber(mapHex[hexB].center, "Incompatible Environment", DamageNumber.DamageType.MessageWhite, Shared.cameraPlanet));
						}
						// On an incompatible environment the method returns early, so ammo,
						// cooldown, council and ship handling are all skipped for this shot.
						return;
					}
				}


				// The miss explosion is queued on the planet screen even when this planet is not
				// the one being shown.
				if (!foundRecipient)
				{
					PlanetScreen.instance.AddExplosion(hexB, 0, 0, Nebula.NebulaType.PlanetMissBeamExplosion, this, false, EnvironmentType.INVALID);
					if (updatePlanet)
					{
						MainUI.damageNumbers.Add(new DamageNumber(mapHex[hexB].center, "Miss", DamageNumber.DamageType.MissShot, Shared.cameraPlanet));
					}
				}

				// Each accepted council resolution banning this weapon by name (case-insensitive)
				// applies its own penalty, so two matching bans apply it twice.
				for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
				{
					if (Level.council.resolutionsAccepted[i].bannedWeapon != null && Level.council.resolutionsAccepted[i].bannedWeapon.ToLowerInvariant() == bomb.name.ToLowerInvariant())
					{
						
							Level.races[firingRace].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.UseCouncilBannedWeapon, -20, owner, 100);
						
					}
				}

				// A weapon with ammo loses one round. Otherwise its cooldown restarts.
				if (bomb.ammo > 0)
				{
					bomb.ammo--;
				}
				else
				{
					bomb.cooldownLeft = bomb.cooldown;
				}


				bool removableShip = false;
				if (bomb.firedFromShip != null)
				{
					// The bio-weapon penalty applies only when the weapon kills both troops and
					// population.
					if (bomb.troopKill > 0 && bomb.popKill > 0)
					{
						Level.races[bomb.firedFromShip.owner].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.UseBioWeapon, -20, owner, 100);
					}

					// A missile or probe ship with no ammo left on any of its weapons stops
					// existing, and the fleets are merged again.
					if (bomb.firedFromShip.shipClass == Ship.ShipClass.Missile || bomb.firedFromShip.shipClass == Ship.ShipClass.Probe)
					{
						bool found = false;
						for (int i = 0; i < bomb.firedFromShip.weapons.Count; i++)
						{
							if (bomb.firedFromShip.weapons[i].ammo > 0)
							{
								found = true;
							}
						}
						if (found == false)
						{
							removableShip = true;
							bomb.firedFromShip.state = Ship.ShipState.Unexist;
							Level.MergeFleets();
						}
					}
				}

				this.UpdateStats();

				// A regenerated planet reloads the whole planet screen. Otherwise, a removed ship
				// makes the hostile window refresh.
				if (updatePlanet)
				{
					if (updateMap)
					{
						PlanetScreen.instance.SetPlanet(parentStar.starNumber, this.planetNumber); //even though we are here on this planet!
						UpdateDeposits();
						UpdateMap(true);
						PlanetScreen.instance.RefreshMap();
						PlanetScreen.instance.terrain.neverDrawn = true;
					}
					else if (removableShip)
					{
						PlanetScreen.instance.hostileWindow.Activate(this);
					}

					RefreshPlanetUI(wasContested);
				}


				// Mission goals are not re-evaluated while end-of-turn processing is running.
				if (!Shared.executingEndTurnMethod)
				{
					if (Level.singleplayerMission.realMission)
					{
						Level.singleplayerMission.Evaluate(false);

					}
				}




			}
		}
	}
}
