/*
 * Partial Race members that total research per turn, unlock and path-lock technologies, roll for
 * artifacts from excavations, rebuild strategic resource and colony blueprint lists, and take on
 * leaders and captains. CalculateResearchPoints adds up owned planets, hacked enemy planets and
 * technology stats, caps non-player races against the player's figure, and then adds research
 * treaties. CompleteResearch and the name-based grant methods walk the researchFields → eras →
 * blocks → technologies tree and hand every match to AddTechnology. The artifact methods roll
 * against a chance that is certain on the first excavation, and they remove each find from the
 * Level pool it came from. RefreshStrategicResources replaces strategicResources, and
 * RefreshStrategicResourceTrade then appends deposits that other races share, so trade additions
 * made before a rebuild are lost.
 */
using System;
using System.Collections.Generic;
using static Predestination.Diplomacy;
using static Predestination.Spying;

namespace Predestination
{
	public partial class Race
	{
		/// <summary>
		/// Bonuses by difficulty, applied only when galaxyAI is set. difficulty holds a single
		/// value, so at most one tier block runs. Every change is relative (+= or *=), so a second
		/// call without resetting these totals would stack the bonus again.
		/// </summary>
		private void ApplyDifficultyModification()
		{
			if (galaxyAI != null)
			{
				if (galaxyAI.difficulty == PlanetAI.PlanetAIDifficulty.Easy)
				{
					infrastructurePopulationMaintenance += 0;
					groundCombatBonusTech += 0;
					if (archetype == Archetype.Robotic)
					{
						armourHPTotal += 0f;
					}
					if (enableEliteCrew && warlord && eliteCrewChance < 1f)
					{
						eliteCrewChance += 0f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
					{
						researchFactorTotal += 0f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
					{
						foodProductionFactor += 0f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Balanced)
					{
						foodProductionFactor += 0f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Industrial)
					{
						metalProductionFactor += 0f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Military)
					{
						beamWeaponDamageTotal += 0f;
						missileWeaponDamageTotal += 0f;
						projectileWeaponDamageTotal += 0f;
						droneWeaponDamageTotal += 0f;
					}
					moraleIncreaseGlobal += 0;
					spyRollBonusTotal += 0;
					populationGrowthRateTotal *= 1f;
				}
				// Normal tier, for example with an Industrial leader:
				// infrastructurePopulationMaintenance -50, groundCombatBonusTech +10,
				// metalProductionFactor +0.05, morale, security and spy roll +10 each, and
				// population growth ×1.1.
				if (galaxyAI.difficulty == PlanetAI.PlanetAIDifficulty.Normal)
				{
					infrastructurePopulationMaintenance -= 50;
					groundCombatBonusTech += 10;
					if (archetype == Archetype.Robotic)
					{
						armourHPTotal += 0.05f;
					}
					// The elite crew chance is raised only while it is still below 1. The check
					// runs before the addition.
					if (enableEliteCrew && warlord && eliteCrewChance < 1f)
					{
						eliteCrewChance += 0.1f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
					{
						researchFactorTotal += 0.05f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
					{
						foodProductionFactor += 0.05f;
					}
					// Balanced leaders get the same food bonus as Agricultural ones. No other
					// production factor changes for them.
					if (leader.personality == PlanetAI.PlanetAIPersonality.Balanced)
					{
						foodProductionFactor += 0.05f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Industrial)
					{
						metalProductionFactor += 0.05f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Military)
					{
						beamWeaponDamageTotal += 0.05f;
						missileWeaponDamageTotal += 0.05f;
						projectileWeaponDamageTotal += 0.05f;
						droneWeaponDamageTotal += 0.05f;
					}
					moraleIncreaseGlobal += 10;
					securityIncreaseGlobal += 10;
					spyRollBonusTotal += 10;
					// Growth is multiplied rather than added, so it scales with the current rate:
					// 2.0 becomes 2.2 on Normal.
					populationGrowthRateTotal *= 1.1f;
				}
				if (galaxyAI.difficulty == PlanetAI.PlanetAIDifficulty.Hard)
				{
					infrastructurePopulationMaintenance -= 100;
					groundCombatBonusTech += 20;
					if (archetype == Archetype.Robotic)
					{
						armourHPTotal += 0.1f;
					}
					if (enableEliteCrew && warlord && eliteCrewChance < 1f)
					{
						eliteCrewChance += 0.2f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
					{
						researchFactorTotal += 0.1f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
					{
						foodProductionFactor += 0.1f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Balanced)
					{
						foodProductionFactor += 0.1f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Industrial)
					{
						metalProductionFactor += 0.1f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Military)
					{
						beamWeaponDamageTotal += 0.1f;
						missileWeaponDamageTotal += 0.1f;
						projectileWeaponDamageTotal += 0.1f;
						droneWeaponDamageTotal += 0.1f;
					}
					moraleIncreaseGlobal += 20;
					securityIncreaseGlobal += 20;
					spyRollBonusTotal += 20;
					populationGrowthRateTotal *= 1.2f;
				}
				// Impossible doubles Hard's personality bonuses (0.1 → 0.2) and its elite crew
				// step (0.2 → 0.4). The flat bonuses and maintenance go up by the same step as
				// between the other tiers.
				if (galaxyAI.difficulty == PlanetAI.PlanetAIDifficulty.Impossible)
				{
					infrastructurePopulationMaintenance -= 150;
					groundCombatBonusTech += 30;
					if (archetype == Archetype.Robotic)
					{
						armourHPTotal += 0.15f;
					}
					if (enableEliteCrew && warlord && eliteCrewChance < 1f)
					{
						eliteCrewChance += 0.4f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
					{
						researchFactorTotal += 0.2f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
					{
						foodProductionFactor += 0.2f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Balanced)
					{
						foodProductionFactor += 0.2f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Industrial)
					{
						metalProductionFactor += 0.2f;
					}
					if (leader.personality == PlanetAI.PlanetAIPersonality.Military)
					{
						beamWeaponDamageTotal += 0.2f;
						missileWeaponDamageTotal += 0.2f;
						projectileWeaponDamageTotal += 0.2f;
						droneWeaponDamageTotal += 0.2f;
					}
					moraleIncreaseGlobal += 30;
					securityIncreaseGlobal += 30;
					spyRollBonusTotal += 30;
					populationGrowthRateTotal *= 1.3f;
				}
			}
		}

		/// <summary>
		/// For every existing planet this race owns with at least one colony, finishes the scout
		/// mission on each unused anomaly whose square this race has already explored.
		/// </summary>
		private void RevealAnomaliesInExploredAreas()
		{
			foreach (Star star in Level.galaxy.stars)
			{
				// Stars without a planet list are skipped, not treated as errors.
				if (star.planets == null)
				{
					continue;
				}
				foreach (Planet planet in star.planets)
				{
					if (!planet.exists || planet.colonies.Count <= 0 || planet.owner != number)
					{
						continue;
					}
					for (int i = 0; i < planet.anomalies.Count; i++)
					{
						if (!planet.anomalies[i].used && planet.map[planet.anomalies[i].sq].isExplored[number])
						{
							// A null scout is passed together with this race's number, so the
							// mission completes for the race without any scout unit taking part.
							planet.CompleteScoutMission(planet.anomalies[i].sq, (PlanetScout)null, number);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same scan as the anomaly reveal, but for deposits of one type. Each match is passed to
		/// FindDeposit by its index in planet.deposits.
		/// </summary>
		public void RevealDepositsInExploredAreas(Deposit.DepositType depositType)
		{
			foreach (Star star in Level.galaxy.stars)
			{
				if (star.planets == null)
				{
					continue;
				}
				foreach (Planet planet in star.planets)
				{
					if (!planet.exists || planet.colonies.Count <= 0 || planet.owner != number)
					{
						continue;
					}
					for (int i = 0; i < planet.deposits.Count; i++)
					{
						if (planet.deposits[i].type == depositType && planet.map[planet.deposits[i].sq].isExplored[number])
						{
							planet.FindDeposit(i, number);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the blueprint unless an existing entry is equal to it under Equals. Duplicates are
		/// skipped silently.
		/// </summary>
		public void AddBlueprint(ColonyBlueprint blueprint)
		{
			foreach (ColonyBlueprint existing in blueprintList)
			{
				if (existing.Equals(blueprint))
				{
					return;
				}
			}
			blueprintList.Add(blueprint);
		}

		/// <summary>
		/// Returns the race's own list rather than a copy, so changes made by a caller affect the
		/// race's blueprints directly.
		/// </summary>
		public List<ColonyBlueprint> GetBlueprints()
		{
			return blueprintList;
		}

		internal void DiscoverRandomTech(int chance)
		{
			if (Level.random.Next(0, 100) <= chance)
			{
			}
		}

		internal void CalculateResearchPoints()
		{
			// Both totals are cleared before the pause check, so a race with paused research
			// reports zero for the turn.
			calculatedResearchPerTurn = 0;
			calculatedResearchPerTurnWithoutTreaties = 0;
			if (pauseResearch > 0)
			{
				return;
			}
			foreach (Star star in Level.galaxy.stars)
			{
				foreach (Planet planet in star.planets)
				{
					if (planet.exists)
					{
						if (planet.owner == number)
						{
							// UpdateStats runs first so that researchPerTurn reflects the planet's
							// current state before it is read.
							planet.UpdateStats();
							calculatedResearchPerTurn += (int)planet.researchPerTurn;
							if (planet.forgeScienceActive)
							{
								// Integer division: 5000 stored population adds 2 points, and
								// anything under 2000 adds nothing.
								calculatedResearchPerTurn += planet.populationStored / 2000;
							}
						}
						else if (planet.spiesInstalled != null && planet.spiesInstalled.Length != 0 && planet.spiesInstalled[number].Count > 0)
						{
							// A foreign planet counts only if this race has spies installed there
							// and its active mission is HackComputers. It then yields 5% of that
							// planet's output, truncated, so 150 gives 7.
							if (planet.spyMissionActive[number].type == SpyMission.MissionType.HackComputers)
							{
								planet.UpdateStats();
								calculatedResearchPerTurn += (int)(planet.researchPerTurn * 0.05f);
							}
						}
					}
				}
			}
			// Technologies that carry stats can add a flat ResearchPerTurn value on top of planet
			// output.
			for (int i = 0; i < technology.Count; i++)
			{
				if (technology[i].stats.Count > 0)
				{
					calculatedResearchPerTurn += (int)technology[i].FetchStat(Technology.Stat.ResearchPerTurn);
				}
			}
			// Caps races other than the player's when they have galaxyAI. Cap = player's
			// calculatedResearchPerTurn × (own researchFactor / player's researchFactor) ×
			// difficulty multiplier. Example: factors 1.2 and 1.0 on Hard give 1.2 × 1.3 = 1.56,
			// so with the player at 100 the cap is 156. The cap reads whatever the player's total
			// currently holds, so the player's race must be computed first for the cap to use this
			// turn's figure.
			if (number != Level.myRace && galaxyAI != null)
			{
				float researchRatio = researchFactor / Level.races[Level.myRace].researchFactor;
				if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Easy)
				{
					researchRatio *= 1f;
				}
				if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Normal)
				{
					researchRatio *= 1.1f;
				}
				if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
				{
					researchRatio *= 1.3f;
				}
				if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
				{
					researchRatio *= 1.6f;
				}
				int researchCap = (int)((float)Level.races[Level.myRace].calculatedResearchPerTurn * researchRatio);
				if (calculatedResearchPerTurn > researchCap)
				{
					calculatedResearchPerTurn = researchCap;
				}
			}
			Level.AddResearchFromCommanders();
			// Snapshot of the total before treaty income, kept separately from the full figure.
			calculatedResearchPerTurnWithoutTreaties = calculatedResearchPerTurn;
			// Treaties are stored on each race, so the lists of all races are scanned. A Research
			// treaty adds effectForInitiator when this race started it and effectForReceiver when
			// it received it.
			for (int j = 0; j < Level.races.Count; j++)
			{
				for (int k = 0; k < Level.races[j].treaties.Count; k++)
				{
					if (Level.races[j].treaties[k].type != Treaty.TreatyType.Research)
					{
						continue;
					}
					if (Level.races[j].treaties[k].raceOfInitiator == number)
					{
						calculatedResearchPerTurn += Level.races[j].treaties[k].effectForInitiator;
					}
					if (Level.races[j].treaties[k].raceOfReceiver == number)
					{
						calculatedResearchPerTurn += Level.races[j].treaties[k].effectForReceiver;
					}
				}
			}
		}

		internal bool ResourceBadlyNeeded(string p)
		{
			return false;
		}

		internal bool HasPlentyOfResource(string p)
		{
			return false;
		}

		internal float HowFarAheadAreYou()
		{
			return 1f;
		}

		internal bool LearnRandomShipArtifact(int researchPointsInvested, Planet whatPlanetDidItHappenOn, int whatDepositDidItHappenOn)
		{
			// The casts to object force a reference comparison with the revenant home planet.
			// Excavations there use the revenant pool; all others use the standard pool.
			if ((object)whatPlanetDidItHappenOn == (object)Level.galaxy.stars[Level.revenants.homeSystem].planets[Level.revenants.homePlanet])
			{
				return LearnRandomShipArtifactRevenant(researchPointsInvested, whatPlanetDidItHappenOn, whatDepositDidItHappenOn);
			}
			return LearnRandomShipArtifactStandard(researchPointsInvested, whatPlanetDidItHappenOn, whatDepositDidItHappenOn);
		}

		internal bool LearnRandomShipArtifactStandard(int researchPointsInvested, Planet whatPlanetDidItHappenOn, int whatDepositDidItHappenOn)
		{
			bool result = false;
			int roll = Level.random.Next(0, 100);
			// Chance: 25, or 50 with ship museums; 100 on the first ship excavated; +25 on the
			// second, giving 50 or 75.
			int chance = 25;
			if (enableResearchMuseumsShips)
			{
				chance = 50;
			}
			if (shipsExcavated == 0)
			{
				chance = 100;
			}
			else if (shipsExcavated == 1)
			{
				chance += 25;
			}
			// The counter advances on every attempt, whether or not an artifact is found.
			shipsExcavated++;
			// A roll of 101 can never be below a chance of at most 100. A homeworld deposit on the
			// crashed ship square therefore yields no artifact here, although it still counts as
			// an excavation.
			if (whatPlanetDidItHappenOn.Homeworld && whatPlanetDidItHappenOn.deposits[whatDepositDidItHappenOn].sq == whatPlanetDidItHappenOn.crashedship)
			{
				roll = 101;
			}
			if (roll < chance)
			{
				// Only artifacts whose researchPointCost does not exceed the research points
				// invested can be drawn. A successful roll with no affordable artifact still
				// returns false.
				List<Technology> candidates = new List<Technology>();
				List<Technology> artifacts = Level.shipArtifacts;
				for (int i = 0; i < artifacts.Count; i++)
				{
					if (artifacts[i].researchPointCost <= researchPointsInvested)
					{
						candidates.Add(artifacts[i]);
					}
				}
				if (candidates.Count > 0)
				{
					Technology technology = candidates[Level.random.Next(0, candidates.Count)];
					AddTechnology(technology, true, true);
					if (number == Level.myRace && MainUI.taskBar != null)
					{
						MainUI.taskBar.AddFoundArtifact(whatPlanetDidItHappenOn, technology, false);
					}
					// The artifact is removed from the shared pool, so it cannot be drawn again
					// from there by any race.
					Level.shipArtifacts.Remove(technology);
					result = true;
				}
			}
			return result;
		}

		internal bool LearnRandomShipArtifactRevenant(int researchPointsInvested, Planet whatPlanetDidItHappenOn, int whatDepositDidItHappenOn)
		{
			bool result = false;
			int roll = Level.random.Next(0, 100);
			int chance = 25;
			if (enableResearchMuseumsShips)
			{
				chance = 50;
			}
			// The revenant counter is checked first, but the shipsExcavated check after it can
			// override it: a first ship excavation sets the chance to 100 regardless. With both
			// counters at 1 and no museums, the chance is 25 + 25 + 25 = 75.
			if (revenantTech == 0)
			{
				chance = 100;
			}
			else if (revenantTech == 1)
			{
				chance += 25;
			}
			if (shipsExcavated == 0)
			{
				chance = 100;
			}
			else if (shipsExcavated == 1)
			{
				chance += 25;
			}
			shipsExcavated++;
			if (roll < chance)
			{
				// revenantTech advances on a successful roll even if the revenant pool turns out
				// to be empty. Unlike the standard path, no cost filter applies.
				revenantTech++;
				List<Technology> artifacts = Level.shipArtifactsRevenant;
				if (artifacts.Count > 0)
				{
					int index = Level.random.Next(0, artifacts.Count);
					Technology technology = artifacts[index];
					AddTechnology(technology, true, true);
					if (number == Level.myRace && MainUI.taskBar != null)
					{
						MainUI.taskBar.AddFoundArtifact(whatPlanetDidItHappenOn, technology, false);
					}
					Level.shipArtifactsRevenant.Remove(technology);
					Level.RollRevenantRevealChance(whatPlanetDidItHappenOn);
					result = true;
				}
			}
			return result;
		}

		internal Infrastructure LearnRandomRuinsArtifact(int researchPointsInvested, Planet whatPlanetDidItHappenOn, int whatDepositDidItHappenOn)
		{
			Infrastructure result = null;
			int roll = Level.random.Next(0, 100);
			int chance = 25;
			if (enableResearchMuseumsRuins)
			{
				chance = 50;
			}
			if (ruinsExcavated == 0)
			{
				chance = 100;
			}
			else if (ruinsExcavated == 1)
			{
				chance += 25;
			}
			ruinsExcavated++;
			// On a homeworld the roll is forced to 0, which is always below the chance (at least
			// 25), so the attempt succeeds whenever an affordable ruin exists.
			if (whatPlanetDidItHappenOn.Homeworld)
			{
				roll = 0;
			}
			if (roll < chance)
			{
				List<Technology> candidates = new List<Technology>();
				List<Technology> artifacts = Level.ruinArtifacts;
				for (int i = 0; i < artifacts.Count; i++)
				{
					if (artifacts[i].researchPointCost <= researchPointsInvested)
					{
						candidates.Add(artifacts[i]);
					}
				}
				if (candidates.Count > 0)
				{
					int index = Level.random.Next(0, candidates.Count);
					Technology technology = candidates[index];
					// The technology's infrastructure is returned to the caller instead of being
					// added to this race's technologies.
					result = technology.infrastructure;
					ancientRuinsReactivated++;
					// Size counters by cost: 4000 or more counts as large, 2000–3999 as medium,
					// and 1000–1999 as small. Below 1000, only ancientRuinsReactivated goes up.
					if (technology.researchPointCost >= 4000)
					{
						ancientRuinsReactivatedLarge++;
					}
					else if (technology.researchPointCost >= 2000)
					{
						ancientRuinsReactivatedMedium++;
					}
					else if (technology.researchPointCost >= 1000)
					{
						ancientRuinsReactivatedSmall++;
					}
					Level.ruinArtifacts.Remove(technology);
					return result;
				}
			}
			return null;
		}

		public void RefreshStrategicResourceTrade()
		{
			bool sharedByCouncil = false;
			// Council sharing applies only if this race is a council member and a
			// StrategicResourceShare resolution has been accepted.
			if (Level.council.members.Contains(number))
			{
				for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
				{
					if (Level.council.resolutionsAccepted[i].type == GalacticCouncil.CouncilResolution.ResolutionType.StrategicResourceShare)
					{
						sharedByCouncil = true;
					}
				}
			}
			for (int j = 0; j < Level.races.Count; j++)
			{
				for (int k = 0; k < Level.races[j].strategicResourcesForTrade.Count; k++)
				{
					// With council sharing on, every tradable deposit of every race is appended;
					// otherwise only deposits whose sharedWith lists this race. The list is
					// appended to, not rebuilt.
					if (sharedByCouncil || Level.races[j].strategicResourcesForTrade[k].sharedWith.Contains(number))
					{
						strategicResources.Add(Level.races[j].strategicResourcesForTrade[k]);
					}
				}
			}
		}

		public void RefreshStrategicResources()
		{
			if (strategicResources == null)
			{
				strategicResources = new List<Deposit>();
			}
			// The old list is kept by reference so it can be compared with the rebuilt one.
			List<Deposit> previousResources = strategicResources;
			bool changed = false;
			strategicResources = new List<Deposit>();
			strategicResourcesForTrade = new List<Deposit>();
			for (int i = 0; i < Level.galaxy.stars.Count; i++)
			{
				for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
				{
					Planet planet = Level.galaxy.stars[i].planets[j];
					if (!planet.exists || planet.colonies.Count <= 0 || planet.owner != number)
					{
						continue;
					}
					for (int k = 0; k < planet.infrastructure.Count; k++)
					{
						for (int l = 0; l < planet.infrastructure[k].depositsConnected.Count; l++)
						{
							// depositsConnected holds indices into planet.deposits. A strategic
							// deposit connected to two infrastructures is added once for each.
							if (planet.deposits[planet.infrastructure[k].depositsConnected[l]].strategic)
							{
								strategicResources.Add(planet.deposits[planet.infrastructure[k].depositsConnected[l]]);
								strategicResourcesForTrade.Add(planet.deposits[planet.infrastructure[k].depositsConnected[l]]);
							}
						}
					}
				}
			}
			// changed becomes true if any deposit was lost or gained, checked in both directions.
			for (int m = 0; m < previousResources.Count; m++)
			{
				if (!strategicResources.Contains(previousResources[m]))
				{
					changed = true;
				}
			}
			for (int n = 0; n < strategicResources.Count; n++)
			{
				if (!previousResources.Contains(strategicResources[n]))
				{
					changed = true;
				}
			}
		}

		/// <summary>
		/// Sums the full researchPointCost of every entry in technology, not the points actually
		/// spent.
		/// </summary>
		internal int totalRPInTechs()
		{
			int total = 0;
			for (int i = 0; i < technology.Count; i++)
			{
				total += technology[i].researchPointCost;
			}
			return total;
		}

		internal void RefreshBlueprints()
		{
			// Runs only when colony blueprints are enabled and initialised.
			if (!enableColonyBlueprints || !initBlueprints)
			{
				return;
			}
			// Tutorial mode counts as active while any tutorial is queued, unless the race has
			// already broken the warp barrier.
			bool tutorialActive = false;
			if (TutorialPopup.tutorials.Count > 0)
			{
				tutorialActive = true;
			}
			if (tutorialActive && brokeWarpBarrier)
			{
				tutorialActive = false;
			}
			// Each type follows the same pattern: build a fresh blueprint, keep the first instance
			// ever built as the lasting object, and copy the new building list and name into it.
			// The object already held in blueprintList therefore stays the same one across
			// refreshes.
			ColonyBlueprint farming = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Farming, this);
			if (farmingBlueprint == null)
			{
				farmingBlueprint = farming;
			}
			farmingBlueprint.SetBuildingList(farming.blueprintBuildings);
			farmingBlueprint.blueprintName = farming.blueprintName;
			if (!blueprintList.Contains(farmingBlueprint))
			{
				blueprintList.Add(farmingBlueprint);
			}
			ColonyBlueprint industry = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Industry, this);
			if (industryBlueprint == null)
			{
				industryBlueprint = industry;
			}
			industryBlueprint.SetBuildingList(industry.blueprintBuildings);
			industryBlueprint.blueprintName = industry.blueprintName;
			if (!blueprintList.Contains(industryBlueprint))
			{
				blueprintList.Add(industryBlueprint);
			}
			ColonyBlueprint science = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Science, this);
			if (scienceBlueprint == null)
			{
				scienceBlueprint = science;
			}
			scienceBlueprint.SetBuildingList(science.blueprintBuildings);
			scienceBlueprint.blueprintName = science.blueprintName;
			if (!blueprintList.Contains(scienceBlueprint))
			{
				blueprintList.Add(scienceBlueprint);
			}
			ColonyBlueprint military = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.PureMilitary, this);
			if (militaryBlueprint == null)
			{
				militaryBlueprint = military;
			}
			militaryBlueprint.SetBuildingList(military.blueprintBuildings);
			militaryBlueprint.blueprintName = military.blueprintName;
			// Military and residential blueprints are held back from the list while tutorial mode
			// is active.
			if (!tutorialActive && !blueprintList.Contains(militaryBlueprint))
			{
				blueprintList.Add(militaryBlueprint);
			}
			ColonyBlueprint residential = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Residential, this);
			if (residentialBlueprint == null)
			{
				residentialBlueprint = residential;
			}
			residentialBlueprint.SetBuildingList(residential.blueprintBuildings);
			residentialBlueprint.blueprintName = residential.blueprintName;
			if (!tutorialActive && !blueprintList.Contains(residentialBlueprint))
				blueprintList.Add(residentialBlueprint);
			// The new-planet and capitol blueprints are refreshed but not added to blueprintList
			// here, and their names are not copied.
			ColonyBlueprint newPlanet = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.NewPlanet, this);
			if (newPlanetBlueprint == null) newPlanetBlueprint = newPlanet;
			newPlanetBlueprint.SetBuildingList(newPlanet.blueprintBuildings);
			ColonyBlueprint capitol = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Capitol, this);
			if (capitolBlueprint == null) capitolBlueprint = capitol;
			capitolBlueprint.SetBuildingList(capitol.blueprintBuildings);
			// The military blueprint is added even during a tutorial once a turret, missile or
			// drone building is available. The tutorial hold therefore lasts only until one of
			// them exists.
			if (!blueprintList.Contains(militaryBlueprint))
			{
				BlueprintCreator.BuildingLookup lookup = new BlueprintCreator.BuildingLookup(this);
				if (lookup.turret != null || lookup.missile != null || lookup.drone != null)
				{
					blueprintList.Add(militaryBlueprint);
				}
			}
		}

		/// <summary>
		/// raceID -1 means this race. The technology is looked up in the tree of raceIndex but
		/// completed and added on this race, and every entry with a matching name is granted, not
		/// just the first.
		/// </summary>
		public bool GrantTechnology(string techname, int raceID)
		{
			int raceIndex = raceID;
			if (raceIndex == -1)
			{
				raceIndex = number;
			}
			bool found = false;
			for (int i = 0; i < Level.races[raceIndex].researchFields.Count; i++)
			{
				for (int j = 0; j < Level.races[raceIndex].researchFields[i].eras.Count; j++)
				{
					for (int k = 0; k < Level.races[raceIndex].researchFields[i].eras[j].blocks.Count; k++)
					{
						for (int l = 0; l < Level.races[raceIndex].researchFields[i].eras[j].blocks[k].technologies.Length; l++)
						{
							Technology technology = Level.races[raceIndex].researchFields[i].eras[j].blocks[k].technologies[l];
							if (technology != null && technology.name == techname)
							{
								CompleteResearch(Level.races[raceIndex].researchFields[i].eras[j].blocks[k].technologies[l], true, true);
								AddTechnology(Level.races[raceIndex].researchFields[i].eras[j].blocks[k].technologies[l], true, true);
								found = true;
							}
						}
					}
				}
			}
			// The research panel is refreshed only when at least one match was found.
			if (found)
			{
				((ResearchPanel)MainUI.researchMenu.panels[0]).Refresh(false);
			}
			return found;
		}

		public void GrantTechnology(Technology techno)
		{
			AddTechnology(techno, true, false);
		}

		/// <summary>
		/// Completes every entry in this race's tree with a matching name, as research of its own
		/// (not a gift).
		/// </summary>
		public void CompleteResearch(string techname)
		{
			for (int i = 0; i < researchFields.Count; i++)
			{
				for (int j = 0; j < researchFields[i].eras.Count; j++)
				{
					for (int k = 0; k < researchFields[i].eras[j].blocks.Count; k++)
					{
						for (int l = 0; l < researchFields[i].eras[j].blocks[k].technologies.Length; l++)
						{
							Technology technology = researchFields[i].eras[j].blocks[k].technologies[l];
							if (technology != null && technology.name == techname)
							{
								CompleteResearch(researchFields[i].eras[j].blocks[k].technologies[l], true, false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks the given tech complete wherever it appears in the tree, unlocks what follows it,
		/// locks alternatives on the chosen path, and then spreads path locks down the tree. An
		/// entry matches by IsSameTech, or by name when either entry is cantselectmanually.
		/// </summary>
		public void CompleteResearch(Technology tech, bool canRefreshShipDesigns, bool receivedAsGift)
		{
			for (int i = 0; i < researchFields.Count; i++)
			{
				for (int j = 0; j < researchFields[i].eras.Count; j++)
				{
					for (int k = 0; k < researchFields[i].eras[j].blocks.Count; k++)
					{
						for (int l = 0; l < researchFields[i].eras[j].blocks[k].technologies.Length; l++)
						{
							Technology technology = researchFields[i].eras[j].blocks[k].technologies[l];
							if (technology == null)
							{
								continue;
							}
							bool sameTech = Technology.IsSameTech(technology, tech);
							bool sameName = technology.name == tech.name && (technology.cantselectmanually || tech.cantselectmanually);
							if (!sameTech && !sameName)
							{
								continue;
							}
							// Research progress is set to full cost, which the unlock and lock
							// checks below treat as finished.
							technology.researchPoints = technology.researchPointCost;
							AddTechnology(technology, canRefreshShipDesigns, true);
							// If another block follows in the same era, the entries at the
							// techUnlocks indices of block k+1 become unlocked.
							if (researchFields[i].eras[j].blocks.Count > k + 1)
							{
								for (int m = 0; m < technology.techUnlocks.Count; m++)
								{
									int unlockIndex = technology.techUnlocks[m];
									Technology unlockedTech = researchFields[i].eras[j].blocks[k + 1].technologies[unlockIndex];
									bool canUnlock = true;
									// Synergy rule: an unlock is held back while another
									// unfinished synergy tech in the same block also lists that
									// index. Example: if A and B are both synergy techs unlocking
									// index 2, finishing A leaves index 2 locked until B is
									// finished.
									if (technology.synergy)
									{
										for (int n = 0; n < researchFields[i].eras[j].blocks[k].technologies.Length; n++)
										{
											Technology sibling = researchFields[i].eras[j].blocks[k].technologies[n];
											if (sibling != null && sibling.researchPoints < sibling.researchPointCost && sibling.synergy && sibling.techUnlocks.Contains(unlockIndex) && sibling != technology)
											{
												canUnlock = false;
											}
										}
									}
									// Techs that are already finished are left as they are.
									if (unlockedTech != null && unlockedTech.researchPoints < unlockedTech.researchPointCost && canUnlock)
									{
										unlockedTech.locked = false;
									}
								}
							}
							else if (researchFields[i].eras.Count > j + 1 && j > 0)
							{
								for (int t = 0; t < researchFields[i].eras[j + 1].blocks[0].technologies.Length; t++)
								{
									if (researchFields[i].eras[j + 1].blocks[0].technologies[t] != null)
									{
										Technology nextEraTech = researchFields[i].eras[j + 1].blocks[0].technologies[t];
										if (nextEraTech.researchPoints < nextEraTech.researchPointCost)
										{
											nextEraTech.locked = false;
										}
									}
								}
								if (j > 0)
								{
									firstContactSignalUnlock = true;
								}
							}
							// Path choice: for each parent in block k-1 that unlocks this tech,
							// every tech that parent unlocks (this one included) is marked locked
							// and lockedByTechPath if it has unlocks of its own or is synergy or
							// improvement. Leaf techs with none of these stay open. Creative mode,
							// gifts and first blocks skip this.
							if (!creative && !receivedAsGift && k > 0)
							{
								for (int p = 0; p < researchFields[i].eras[j].blocks[k - 1].technologies.Length; p++)
								{
									Technology previousTech = researchFields[i].eras[j].blocks[k - 1].technologies[p];
									if (previousTech == null || !previousTech.techUnlocks.Contains(l))
									{
										continue;
									}
									for (int q = 0; q < previousTech.techUnlocks.Count; q++)
									{
										Technology alternativeTech = researchFields[i].eras[j].blocks[k].technologies[previousTech.techUnlocks[q]];
										if (alternativeTech == null)
										{
											continue;
										}
										if (alternativeTech.techUnlocks.Count > 0 || alternativeTech.synergy || alternativeTech.improvement)
										{
											alternativeTech.lockedByTechPath = true;
											alternativeTech.locked = true;
										}
									}
								}
							}
						}
					}
				}
			}
			// Spreads path locks: a tech after a first block keeps lockByPath only if every parent
			// that lists it is both lockedByTechPath and unfinished. Blocks are scanned in
			// ascending order, so a lock set on one block is seen by the next block in the same
			// pass. The pass sets only lockedByTechPath and never clears it. The last research
			// field is not included in the scan.
			if (!creative)
			{
				for (int field = 0; field < researchFields.Count - 1; field++)
				{
					for (int era = 0; era < researchFields[field].eras.Count; era++)
					{
						for (int block = 0; block < researchFields[field].eras[era].blocks.Count; block++)
						{
							for (int index = 0; index < researchFields[field].eras[era].blocks[block].technologies.Length; index++)
							{
								Technology candidate = researchFields[field].eras[era].blocks[block].technologies[index];
								if (candidate == null)
								{
									continue;
								}
								bool lockByPath = true;
								if (block > 0)
								{
									for (int parentIndex = 0; parentIndex < researchFields[field].eras[era].blocks[block - 1].technologies.Length; parentIndex++)
									{
										Technology parent = researchFields[field].eras[era].blocks[block - 1].technologies[parentIndex];
										if (parent == null)
										{
											continue;
										}
										for (int u = 0; u < parent.techUnlocks.Count; u++)
										{
											Technology child = researchFields[field].eras[era].blocks[block].technologies[parent.techUnlocks[u]];
											if (child != null && child == candidate)
											{
												if (!parent.lockedByTechPath)
												{
													lockByPath = false;
												}
												if (!(parent.researchPoints < parent.researchPointCost))
												{
													lockByPath = false;
												}
											}
										}
									}
								}
								else
								{
									lockByPath = false;
								}
								if (lockByPath)
								{
									candidate.lockedByTechPath = true;
								}
							}
						}
					}
				}
			}
			// UI refreshes below happen only for the player's race.
			if (Level.myRace != number)
			{
				return;
			}
			((ResearchPanel)MainUI.researchMenu.panels[0]).scheduleRefresh = true;
			// An open planet screen recomputes its planet's stats and schedules its windows to
			// redraw, since new techs can change what they show.
			if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive)
			{
				PlanetScreen.instance.planet.UpdateStats();
				PlanetScreen.instance.colonyWindow.scheduleRefresh = true;
				PlanetScreen.instance.globalWindow.scheduleRefresh = true;
				PlanetScreen.instance.hostileWindow.scheduleRefresh = true;
			}
		}

		/// <summary>
		/// whichType 1 selects scientist names, 2 soldier names, and any other value diplomat
		/// names. The chosen list must be non-empty, because Next(0, 0) returns 0 and indexing an
		/// empty list throws.
		/// </summary>
		internal string GenerateLeaderName(int whichType)
		{
			List<string> names = raceMessages[name].LeaderNamesDiplomat;
			if (whichType == 1)
			{
				names = raceMessages[name].LeaderNamesScientist;
			}
			if (whichType == 2)
			{
				names = raceMessages[name].LeaderNamesSoldier;
			}
			return names[Shared.random.Next(0, names.Count)];
		}

		/// <summary>
		/// Moves the captain from the shared pool to this race. If the captain carries a tech name,
		/// the first matching tech in this race's tree is added.
		/// </summary>
		internal void AddShipCaptain(ShipCaptain shipCaptain)
		{
			Level.availableCaptains.Remove(shipCaptain);
			shipCaptain.owner = number;
			if (shipCaptain.technology != null && shipCaptain.technology.Length > 0)
			{
				bool techAdded = false;
				// !techAdded in every loop condition stops the search after the first match,
				// unlike GrantTechnology, which grants all matches.
				for (int i = 0; i < researchFields.Count && !techAdded; i++)
				{
					for (int j = 0; j < researchFields[i].eras.Count && !techAdded; j++)
					{
						for (int k = 0; k < researchFields[i].eras[j].blocks.Count && !techAdded; k++)
						{
							for (int l = 0; l < researchFields[i].eras[j].blocks[k].technologies.Length && !techAdded; l++)
							{
								Technology technology = researchFields[i].eras[j].blocks[k].technologies[l];
								if (technology != null && technology.name == shipCaptain.technology)
								{
									AddTechnology(technology, true, false);
									techAdded = true;
								}
							}
						}
					}
				}
			}
			shipCaptains.Add(shipCaptain);
		}

		/// <summary>
		/// Same flow as AddShipCaptain for planet leaders: remove from Level.availableLeaders, take
		/// ownership, add at most one tech by name, then store.
		/// </summary>
		internal void AddPlanetLeader(PlanetLeader planetLeader)
		{
			Level.availableLeaders.Remove(planetLeader);
			planetLeader.owner = number;
			if (planetLeader.technology != null && planetLeader.technology.Length > 0)
			{
				bool techAdded = false;
				for (int i = 0; i < researchFields.Count && !techAdded; i++)
				{
					for (int j = 0; j < researchFields[i].eras.Count && !techAdded; j++)
					{
						for (int k = 0; k < researchFields[i].eras[j].blocks.Count && !techAdded; k++)
						{
							for (int l = 0; l < researchFields[i].eras[j].blocks[k].technologies.Length && !techAdded; l++)
							{
								Technology technology = researchFields[i].eras[j].blocks[k].technologies[l];
								if (technology != null && technology.name == planetLeader.technology)
								{
									AddTechnology(technology, true, false);
									techAdded = true;
								}
							}
						}
					}
				}
			}
			planetLeaders.Add(planetLeader);
		}
	}
}
