/*
 * Recomputes a race's derived state from its researched technology list. Update rebuilds the city
 * building list. It clears every public bool field whose name starts with "enable" through
 * reflection, then sets true each field named by a technology effect. From those flags, owned
 * strategic deposits and Technology.FetchStat sums it derives combat, speed, damage, defence and
 * production totals, ship tables, environment lists, costs and road types. Flags from before the
 * reset are kept so that anomalies and deposits are revealed only when a flag turns from false to
 * true. It also changes shared state: Level.council, other races' met lists and the roads on this
 * race's planets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Predestination
{
    public partial class Race
    {
        /// <summary>
        /// Most totals below start again from a base field or constant, so calling this more than
        /// once does not stack bonuses. Every technology-driven value is rebuilt from scratch on
        /// each call. It reads Level.galaxy, Level.council and Level.races, so those must already
        /// be set up.
        /// </summary>
        internal void Update()
        {
            // Rebuilt from scratch on each call. Each building id listed by each technology is
            // looked up with Building.Fetch, ids that return null are skipped, and only buildings
            // flagged as city buildings are kept.
            cityBuildings = new List<Building>();
            for (int i = 0; i < technology.Count; i++)
            {
                for (int i2 = 0; i2 < technology[i].buildings.Count; i2++)
                {
                    Building building = Building.Fetch(technology[i].buildings[i2]);
                    if (building != null && building.city == true)
                    {
                        cityBuildings.Add(building);
                    }
                }
            }
            // These lists must exist before the loops further down that count Helium3,
            // CoffeeBeans, Neodymium and Osmium deposits.
            if (strategicResources == null)
            {
                strategicResources = new List<Deposit>();
            }
            if (strategicResourcesForTrade == null)
            {
                strategicResourcesForTrade = new List<Deposit>();
            }

            // Snapshot taken before the reset loop wipes the flags. The reveal step near the end
            // compares against these values so it fires only for flags newly turned on by this
            // call.
            bool oldEnableGeothermalVents = this.enableGeothermalVents;
            bool oldEnableArtifactDeposits = this.enableArtifactDeposits;
            bool oldEnableUranium = this.enableUranium;
            bool oldEnableDeepCoreMining = this.enableDeepCoreMining;
            bool oldEnableAnomaliesColonies = this.enableAnomaliesColonists;
            bool oldEnableAnomaliesMetalMoney = this.enableAnomaliesMetalMoney;

            // Reset all bools /////////////////////////////
            FieldInfo[] fieldInfo = this.GetType().GetFields();
            // Reflection reset: GetFields with no arguments returns public fields only. Any public
            // bool whose name begins with "enable" is owned by technology. A value set from
            // elsewhere lasts only until the next Update, unless it is reassigned below after the
            // technology loop.
            for (int i = 0; i < fieldInfo.Length; i++)
            {
                if (fieldInfo[i].FieldType.Name.Equals("Boolean") && fieldInfo[i].Name.StartsWith("enable"))
                {
                    fieldInfo[i].SetValue(this, false);
                }
            }

            // Update all bools from technology ////////////
            for (int i = 0; i < technology.Count; i++)
            {
                // Each effect string has to be the exact, case-sensitive name of a public bool
                // field on this type. That field is set to true. Several technologies naming the
                // same effect simply set it true again.
                for (int i2 = 0; i2 < technology[i].effects.Count; i2++)
                {
                    this.GetType().GetField(technology[i].effects[i2]).SetValue(this, true);
                }
            }

            // UN ////////////////////////
            if (enableGalacticCouncil && Level.council.members.Count == 0)
            {
                // Founding happens only once, while the council is still empty. The founding
                // race's number is passed in. The nested loop then marks races as having met each
                // other symmetrically and records each other's home star as their representative.
                // It skips null races, revenant races and races without a home system.
                Level.council.FoundCouncil(this.number);
                for (int i = 0; i < Level.races.Count - 1; i++)
                {
                    for (int i2 = 0; i2 < Level.races.Count - 1; i2++)
                    {
                        if (i != i2 && Level.races[i] != null && Level.races[i2] != null && Level.races[i].revenant == false && Level.races[i2].revenant == false)
                        {
                            // A negative homeSystem means the race has no home star; the check
                            // keeps it out of the stars index below.
                            if (Level.races[i].homeSystem >= 0 && Level.races[i2].homeSystem >= 0)
                            {
                                Level.races[i].metRaces[i2] = true;
                                Level.races[i2].metRaces[i] = true;
                                Level.races[i].metRacesRepresentative[i2] = Level.galaxy.stars[Level.races[i2].homeSystem];
                                Level.races[i2].metRacesRepresentative[i] = Level.galaxy.stars[Level.races[i].homeSystem];
                            }
                        }
                    }
                }
            }
            // These council flags are assigned after the reset and technology loops, so they are
            // on for every race whatever it has researched. Moving them above the reset loop would
            // clear them again.
            this.enableGalacticCouncilLimitMilitary = true;
            this.enableGalacticCouncilBanWeapon = true;
            this.enableGalacticCouncilBanInfrastructure = true;
            this.enableGalacticCouncilSecurity = true;
            this.enableGalacticCouncilHealth = true;
            this.enableGalacticCouncilCombatRating = true;
            this.enableGalacticCouncilMorale = true;

            // Ground combat bonus is additive. The armour block is an else-if chain, so only the
            // best armour counts. For example, BattleSuit with both Neutronium and Tritanium
            // armour gives 10 + 20 = 30 before the technology stat is added.
            this.spyRollBonusTotal = this.spyRollBonusRace;
            this.fossilFuelAdditionalFuel = 0;
            this.oreAdditionalOre = 0;
            this.groundCombatBonusTech = 0;
            if (this.enableBattleSuit == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 10;
            }
            if (this.enableCombatBoosters == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 10;
            }
            if (this.enableNornIronArmour == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 25;
            }
            else if (this.enableNeutroniumArmour == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 20;
            }
            else if (this.enableDragoniumArmour == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 15;
            }
            else if (this.enableBytaniumArmour == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 10;
            }
            else if (this.enableTritaniumArmour == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 5;
            }
            // The FetchStat sum is cast to int, which drops the fraction toward zero: 7.9 becomes
            // 7.
            this.groundCombatBonusTech += (int)Technology.FetchStat(this.technology, Technology.Stat.GroundCombat);

            ////////////////////////////// 1.0.9.0
            this.spyLimit = this.baseSpyLimit;
            // Spy limit is the race base plus 1 for spying, plus 2 for extra spies, plus the stat.
            // A base of 1 with both flags and no stat gives 4.
            if (this.enableSpying == true)
            {
                this.spyLimit++;
            }
            if (this.enableSpyingExtraSpies == true)
            {
                this.spyLimit += 2;
            }
            this.spyLimit += (int)Technology.FetchStat(this.technology, Technology.Stat.ExtraSpy);

            this.spyDeployCost = this.baseSpyDeployCost;
            if (this.enableSpyingFreeDeployment == true)
            {
                this.spyDeployCost = 0;
            }
            this.spyDeployCost = 0;

            // Newly deployed spies start with no infiltration and a proficiency range of 0 to 20,
            // whatever the technology.
            this.spyStartInfiltration = 0;
            this.spyStartProficiencyMin = 0;
            this.spyStartProficiencyMax = 20;

            // Infiltration gain starts at 1 per turn and then adds the stat sum, cast to int.
            this.spyInfiltrationPerTurn = 1;
            this.spyInfiltrationPerTurn += (int)Technology.FetchStat(this.technology, Technology.Stat.SpyInfiltrationPerTurn);

	    ////////////////////////////// 1.1.0.0
	    this.starClaimLimit = 2;
	    // The claim limit is 2 plus the StarClaims stat. UpdateStarClaims is called only after the
	    // limit is recomputed, so it runs against the current value.
	    this.starClaimLimit += (int)Technology.FetchStat(this.technology, Technology.Stat.StarClaims);
	    this.UpdateStarClaims();

            // Total stats incorporating tech bonuses ////////////////////////////
            int revenantImmunity = (int)Technology.FetchStat(this.technology, Technology.Stat.RevenantAttackDisable);
            // Any positive RevenantAttackDisable sum grants immunity. Zero or a negative sum
            // clears it, so the flag is recomputed on each call.
            if (revenantImmunity > 0)
            {
                this.revenantImmunity = true;
            }
            else
            {
                this.revenantImmunity = false;
            }
            // These bonuses add on top of the armour and stat value computed above. The rifle
            // block is again an else-if chain, so only the best rifle counts. Laser plus Plasma
            // gives +30, not +40, and Revenant and Temporal rifles both give +100.
            if (this.enableGeneticEnhancementArm == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 10;
            }
            if (this.enableNaniteEngineering == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 10;
            }
            if (this.enableRifleRevenant == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 100;
            }
            else if (this.enableRifleTemporal == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 100;
            }
            else if (this.enableRiflePhasor == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 50;
            }
            else if (this.enableRiflePlasma == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 30;
            }
            else if (this.enableRifleFusion == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 20;
            }
            else if (this.enableRifleLaser == true)
            {
                this.groundCombatBonusTech = this.groundCombatBonusTech + 10;
            }
            // Each drive check overwrites the previous one instead of adding to it. The result is
            // the value of the last enabled drive in this order. Nuclear plus Graviton gives 8.
            this.ftlSpeedTotal = 2;
            if (this.enableNuclearDrive == true)
            {
                this.ftlSpeedTotal = 4;
            }
            if (this.enableFusionDrive == true)
            {
                this.ftlSpeedTotal = 6;
            }
            if (this.enableGravitonDrive == true)
            {
                this.ftlSpeedTotal = 8;
            }
            if (this.enableAntiMatterDrive == true)
            {
                this.ftlSpeedTotal = 12;
            }
            if (this.enableInterphasedDrive == true)
            {
                this.ftlSpeedTotal = 20;
            }
            // Each owned Helium3 deposit adds 2, so two deposits add 4.
            for (int i = 0; i < strategicResources.Count; i++)
            {
                if (strategicResources[i].type == Deposit.DepositType.Helium3)
                {
                    this.ftlSpeedTotal += 2;
                }
            }
            this.ftlSpeedTotal = this.ftlSpeedTotal + (int)Technology.FetchStat(this.technology, Technology.Stat.FTLSpeed);

            // One extra point of FTL speed while the static tutorial list is non-empty.
            if (TutorialPopup.tutorials != null && TutorialPopup.tutorials.Count > 0)
            {
                this.ftlSpeedTotal += 1;
            }

	    ////////////////////////////// 1.1.0.0
            if (revenant == true)
            {
                // Revenant races ignore every drive, deposit and stat computed above: speed is 2,
                // or 8 once revenants are released. The AI singularity flag is forced on here,
                // after the reset, and this later zeroes infrastructure maintenance for them.
                ftlSpeedTotal = 2;  // Useful to balance early game.
                if (Level.galaxy.revenantsReleased == true)
                {
                    ftlSpeedTotal = 8;
                }
                enableAISingularity = true;
            }

            // Forge
            this.metalCostOfRobots = 750;
            // Robot build batch size is fixed at 250. The cheap forge flag lowers the metal cost
            // from 750 to 500.
            this.foodCostOfRobots = 250;
            this.howmanyRobotsToBuild = 250;
            if (this.enableForgeCheap == true)
            {
                this.metalCostOfRobots = 500;
                this.foodCostOfRobots = 250;
            }
            this.foodCostOfRobots = 0;

            // Spy bonuses
            this.spyRollBonusTotal = this.spyRollBonusRace;
            // Spy roll total is rebuilt from the race bonus. Each psionics level adds 10, then the
            // stat is added, and the neural scanner in the security block adds 10 more. A race
            // bonus of 5 with both psionics levels, the scanner and no stat gives 35.
            if (this.enablePsionics)
            {
                this.spyRollBonusTotal += 10;
            }
            if (this.enablePsionics2)
            {
                this.spyRollBonusTotal += 10;
            }
            this.spyRollBonusTotal += (int)Technology.FetchStat(this.technology, Technology.Stat.SpyBonus);

            // Pop growth
            this.populationGrowthRateTotal = this.populationGrowthRate;
            // Growth is multiplicative: rate × 1.25 for cloning × (1 + percentage/100). A rate of
            // 0.02 with cloning and a 20% stat gives 0.02 × 1.25 × 1.2 = 0.03.
            if (this.enableCloning == true)
            {
                this.populationGrowthRateTotal *= 1.25f;
            }
            this.populationGrowthRateTotal *= (1.0f + (Technology.FetchStat(this.technology, Technology.Stat.PopulationGrowthRatePercentage) / 100));

            // Morale
            this.moraleIncreaseGlobal = this.moraleIncreaseRaceBonus;
            // Morale starts from the race bonus, adds 10 for the happiness enhancement, then adds
            // the stat cast to int.
            if (this.enableGeneticEnhancementHap == true)
            {
                this.moraleIncreaseGlobal += 10;
            }
            this.moraleIncreaseGlobal += (int)Technology.FetchStat(this.technology, Technology.Stat.Morale);

            // Efficiency
            this.researchFactorTotal = this.researchFactor;
            // Research factor is additive. A base of 1.0 with both flags and a 10% stat gives 1.0
            // + 0.05 + 0.1 + 0.1 = 1.25. Each CoffeeBeans deposit adds a further 0.05 below.
            if (this.enableGeneticEnhancementInt == true)
            {
                this.researchFactorTotal += 0.05f;
            }
            if (this.enableVirtualReality == true)
            {
                this.researchFactorTotal += 0.1f;
            }
            this.researchFactorTotal += Technology.FetchStat(this.technology, Technology.Stat.ResearchPerTurnPercentage) / 100;

            // Cap
            this.populationCapBonus = 1;
            // Population cap multiplier starts at 1. It adds 0.2 for the mini enhancement, a whole
            // 1 for cloud, and the stat as a fraction. With mini and cloud it is 2.2 before the
            // stat.
            if (this.enableGeneticEnhancementMini == true)
            {
                this.populationCapBonus += 0.2f;
            }
            if (this.enableCloud == true)
            {
                this.populationCapBonus++;
            }
            this.populationCapBonus += (Technology.FetchStat(this.technology, Technology.Stat.PopulationCapBonus) / 100);

            // Deposits
            if (this.strategicResources == null)
            {
                this.strategicResources = new List<Deposit>();
            }
            if (this.strategicResourcesForTrade == null)
            {
                this.strategicResourcesForTrade = new List<Deposit>();
            }
            for (int i = 0; i < strategicResources.Count; i++)
            {
                if (strategicResources[i].type == Deposit.DepositType.CoffeeBeans)
                {
                    this.researchFactorTotal += 0.05f;
                }
            }

            // Security
            this.securityIncreaseGlobal = 0;
            // Security starts at 0 on each call. The neural scanner raises both security and the
            // spy roll total.
            if (this.enableLegalSystem == true)
            {
                this.securityIncreaseGlobal += 10;
            }
            if (this.enableNeuralScanner == true)
            {
                this.securityIncreaseGlobal += 10;
                this.spyRollBonusTotal += 10;
            }
            this.securityIncreaseGlobal += (int)Technology.FetchStat(this.technology, Technology.Stat.Security);

            // Health
            this.resistanceToBioToxin = 0;
            // The universal antidote sets full bio-toxin resistance, 1.0, and adds 20 health
            // before the stat.
            this.healthIncreaseGlobal = 0;
            if (this.enableUniversalAntidote == true)
            {
                this.resistanceToBioToxin = 1.0f;
                this.healthIncreaseGlobal += 20;
            }
            this.healthIncreaseGlobal += (int)Technology.FetchStat(this.technology, Technology.Stat.Health);

            // Dodge chance
            this.globalDodgeChance = 0;
            // Dodge chance is a fraction: 0.05 is five percent.
            if (this.enableEducationPiloting == true)
            {
                this.globalDodgeChance += 0.05f;
            }

            // Damage
            this.groundCannonWeaponDamageTotal = 1;
            // Damage totals are multipliers built by adding fractions. Ground cannon starts at 1,
            // and the others start from the race's base fields. A beam base of 1.0 with one
            // Neodymium deposit, weapons education, the vision enhancement and a 15% stat gives
            // 1.0 + 0.1 + 0.1 + 0.25 + 0.15 = 1.6.
            this.droneWeaponDamageTotal = this.droneWeaponDamage;
            this.beamWeaponDamageTotal = this.beamWeaponDamage;
            for (int i = 0; i < strategicResources.Count; i++)
            {
                if (strategicResources[i].type == Deposit.DepositType.Neodymium)
                {
                    this.beamWeaponDamageTotal = this.beamWeaponDamageTotal + 0.1f;
                }
            }
            this.missileWeaponDamageTotal = this.missileWeaponDamage;
            this.projectileWeaponDamageTotal = this.projectileWeaponDamage;
            if (this.enableEducationWeapons == true)
            {
                this.beamWeaponDamageTotal += 0.1f;
                this.missileWeaponDamageTotal += 0.1f;
                this.projectileWeaponDamageTotal += 0.1f;
            }
            if (this.enableGeneticEnhancementVis == true)
            {
                this.beamWeaponDamageTotal += 0.25f;
                this.projectileWeaponDamageTotal += 0.25f;
            }
            this.beamWeaponDamageTotal += Technology.FetchStat(this.technology, Technology.Stat.LaserDamagePercentage) / 100;
            this.projectileWeaponDamageTotal += Technology.FetchStat(this.technology, Technology.Stat.ProjectileDamagePercentage) / 100;
            this.missileWeaponDamageTotal += Technology.FetchStat(this.technology, Technology.Stat.MissileDamagePercentage) / 100;
            this.droneWeaponDamageTotal += Technology.FetchStat(this.technology, Technology.Stat.DroneDamagePercentage) / 100;
            this.groundCannonWeaponDamageTotal += Technology.FetchStat(this.technology, Technology.Stat.GroundCannonDamagePercentage) / 100;

            // Defensive
            this.shieldRegenTotal = this.shieldRegen;
            // Defence totals start from the race's base fields and add flat fractions. Each Osmium
            // deposit adds 0.1 armour HP, and Robotic races get 0.1 extra armour regen from their
            // archetype alone.
            this.armourRegenTotal = this.armourRegen;
            this.shieldHPTotal = shieldHP;
            this.armourHPTotal = this.armourHP;
            if (this.enableAncientAlloy == true)
            {
                this.armourHPTotal = this.armourHPTotal + 0.10f;
            }
            if (this.enableGeneticEnhancementArm == true)
            {
                this.armourHPTotal = this.armourHPTotal + 0.10f;
            }
            for (int i = 0; i < strategicResources.Count; i++)
            {
                if (strategicResources[i].type == Deposit.DepositType.Osmium)
                {
                    this.armourHPTotal = this.armourHPTotal + 0.10f;
                }
            }
            if (this.enableAncientShield == true)
            {
                this.shieldRegenTotal = this.shieldRegenTotal + 0.25f;
            }
            if (this.archetype == Race.Archetype.Robotic)
            {
                this.armourRegenTotal = this.armourRegenTotal + 0.10f;
            }
            if (this.enableCybernetics == true)
            {
                this.armourRegenTotal = this.armourRegenTotal + 0.10f;
            }
            if (this.enableNaniteEngineering == true)
            {
                this.armourRegenTotal = this.armourRegenTotal + 0.10f;
            }
            this.shieldHPTotal += (Technology.FetchStat(this.technology, Technology.Stat.ShieldHPPercentage) / 100);
            this.shieldRegenTotal += (Technology.FetchStat(this.technology, Technology.Stat.ShieldRegenPercentage) / 100);
            this.armourHPTotal += (Technology.FetchStat(this.technology, Technology.Stat.ArmourHPPercentage) / 100);
            this.armourRegenTotal += (Technology.FetchStat(this.technology, Technology.Stat.ArmourRegenPercentage) / 100);

            // Combat speed
            this.combatSpeedBonusTotal = this.combatSpeedBonus;
            // Like FTL speed, each drive overwrites the previous value, and the last enabled drive
            // in this order wins. Without a drive, the race's own combatSpeedBonus stays. Each
            // Helium3 deposit then adds 1. This must be final before the ship speed lists below,
            // which read it.
            if (this.enableNuclearDrive == true)
            {
                this.combatSpeedBonusTotal = 1;
            }
            if (this.enableFusionDrive == true)
            {
                this.combatSpeedBonusTotal = 2;
            }
            if (this.enableGravitonDrive == true)
            {
                this.combatSpeedBonusTotal = 3;
            }
            if (this.enableAntiMatterDrive == true)
            {
                this.combatSpeedBonusTotal = 4;
            }
            if (this.enableInterphasedDrive == true)
            {
                this.combatSpeedBonusTotal = 5;
            }
            for (int i = 0; i < strategicResources.Count; i++)
            {
                if (strategicResources[i].type == Deposit.DepositType.Helium3)
                {
                    this.combatSpeedBonusTotal = this.combatSpeedBonusTotal + 1;
                }
            }
            this.combatSpeedBonusTotal += (int)Technology.FetchStat(this.technology, Technology.Stat.CombatSpeed);

            ///////////////////////////////////////////////
            this.unlockedShips = new List<Ship.ShipClass>();
            // Four parallel lists: the same index describes one ship class. Each Add to one list
            // needs a matching Add to the other three, or lookups by index will pair the wrong
            // values. Probe, Fighter and Structure are always present, with Structure always last,
            // and the other hulls depend on flags.
            this.unlockedShipsBaseArmour = new List<int>();
            this.unlockedShipsBaseSpeed = new List<int>();
            this.unlockedShipsBasePower = new List<int>();
            this.unlockedShips.Add(Ship.ShipClass.Probe);
            this.unlockedShipsBaseArmour.Add(20);
            this.unlockedShipsBasePower.Add(25);
            this.unlockedShipsBaseSpeed.Add(5 + this.combatSpeedBonusTotal);
            this.unlockedShips.Add(Ship.ShipClass.Fighter);
            this.unlockedShipsBaseArmour.Add(20);
            this.unlockedShipsBasePower.Add(25);
            this.unlockedShipsBaseSpeed.Add(5 + this.combatSpeedBonusTotal);
            if (this.enableFrigateHull == true)
            {
                this.unlockedShips.Add(Ship.ShipClass.Frigate);
                this.unlockedShipsBaseArmour.Add(50);
                this.unlockedShipsBasePower.Add(100);
                this.unlockedShipsBaseSpeed.Add(3 + this.combatSpeedBonusTotal);
            }
            if (this.enableCruiserHull == true)
            {
                this.unlockedShips.Add(Ship.ShipClass.Cruiser);
                this.unlockedShipsBaseArmour.Add(150);
                this.unlockedShipsBasePower.Add(300);
                this.unlockedShipsBaseSpeed.Add(2 + this.combatSpeedBonusTotal);
            }
            if (this.enableBattleshipHull == true)
            {
                this.unlockedShips.Add(Ship.ShipClass.Battleship);
                this.unlockedShipsBaseArmour.Add(450);
                this.unlockedShipsBasePower.Add(900);
                this.unlockedShipsBaseSpeed.Add(1 + this.combatSpeedBonusTotal);
            }
            if (this.enableTitanHull == true)
            {
                this.unlockedShips.Add(Ship.ShipClass.Titan);
                this.unlockedShipsBaseArmour.Add(1350);
                this.unlockedShipsBasePower.Add(2100);
                // Heavy hulls never drop below speed 1. With a bonus of 0, Titan and DoomStar both
                // get 1. With 3, Battleship gets 4, Titan 3 and DoomStar 2.
                this.unlockedShipsBaseSpeed.Add(Math.Max(this.combatSpeedBonusTotal, 1));
            }
            if (this.enableDreadnoughtHull == true)
            {
                this.unlockedShips.Add(Ship.ShipClass.DoomStar);
                this.unlockedShipsBaseArmour.Add(4050);
                this.unlockedShipsBasePower.Add(6300);
                this.unlockedShipsBaseSpeed.Add(Math.Max(-1 + this.combatSpeedBonusTotal, 1));
            }

            //////// 1.0.4.5
            if (this.enableMissileHull == true)
            {
                this.unlockedShips.Add(Ship.ShipClass.Missile);
                this.unlockedShipsBaseArmour.Add(20);
                this.unlockedShipsBasePower.Add(25);
                this.unlockedShipsBaseSpeed.Add(5 + this.combatSpeedBonusTotal);
            }

            // Basic structure
            this.unlockedShips.Add(Ship.ShipClass.Structure);
            this.unlockedShipsBaseArmour.Add(250);
            this.unlockedShipsBasePower.Add(250);
            this.unlockedShipsBaseSpeed.Add(0);

            // For AI
            this.totalShips = new List<Ship.ShipClass>();
            // Same tables as the unlocked lists but listing every class whether unlocked or not,
            // with no power list. Indices line up across these three lists only.
            this.totalShipsBaseArmour = new List<int>();
            this.totalShipsBaseSpeed = new List<int>();
            this.totalShips.Add(Ship.ShipClass.Probe);
            this.totalShipsBaseArmour.Add(20);
            this.totalShipsBaseSpeed.Add(5 + this.combatSpeedBonusTotal);
            this.totalShips.Add(Ship.ShipClass.Fighter);
            this.totalShipsBaseArmour.Add(20);
            this.totalShipsBaseSpeed.Add(5 + this.combatSpeedBonusTotal);
            this.totalShips.Add(Ship.ShipClass.Frigate);
            this.totalShipsBaseArmour.Add(50);
            this.totalShipsBaseSpeed.Add(3 + this.combatSpeedBonusTotal);
            this.totalShips.Add(Ship.ShipClass.Cruiser);
            this.totalShipsBaseArmour.Add(150);
            this.totalShipsBaseSpeed.Add(2 + this.combatSpeedBonusTotal);
            this.totalShips.Add(Ship.ShipClass.Battleship);
            this.totalShipsBaseArmour.Add(450);
            this.totalShipsBaseSpeed.Add(1 + this.combatSpeedBonusTotal);
            this.totalShips.Add(Ship.ShipClass.Titan);
            this.totalShipsBaseArmour.Add(1350);
            this.totalShipsBaseSpeed.Add(Math.Max(this.combatSpeedBonusTotal, 1));
            this.totalShips.Add(Ship.ShipClass.DoomStar);
            this.totalShipsBaseArmour.Add(4050);
            this.totalShipsBaseSpeed.Add(Math.Max((-1 + this.combatSpeedBonusTotal), 1));
            this.totalShips.Add(Ship.ShipClass.Missile);
            this.totalShipsBaseArmour.Add(20);
            this.totalShipsBaseSpeed.Add(5 + this.combatSpeedBonusTotal);
            this.totalShips.Add(Ship.ShipClass.Structure);
            this.totalShipsBaseArmour.Add(250);
            this.totalShipsBaseSpeed.Add(0);

            // Elite crew
            this.eliteCrewChance = 0;
            // Elite crew chance is 0.35, or 0.5 for a warlord. Neural training overrides both with
            // a certain 1.0 and applies even without the elite crew flag.
            if (this.enableEliteCrew == true)
            {
                this.eliteCrewChance = 0.35f;
                if (this.warlord == true)
                {
                    this.eliteCrewChance = 0.35f + 0.15f;
                }
            }

            if (this.enableNeuralTraining == true)
            {
                this.eliteCrewChance = 1.0f;
            }

            // Production factors ////////////////////////////
            this.foodProductionFactor = this.foodProductionFactorRace;
            // Production factors start from the race values and add fractions. The gravity loader
            // adds 0.1 to both food and metal. A metal base of 1.0 with the loader, nano materials
            // and a 10% stat gives 1.0 + 0.1 + 0.25 + 0.1 = 1.45.
            this.metalProductionFactor = this.metalProductionFactorRace;
            if (this.enableGeneticEnhancementMini == true)
            {
                this.foodProductionFactor += 0.2f;
            }
            if (this.enableGravityLoader == true)
            {
                this.foodProductionFactor += 0.1f;
            }
            if (this.enableGravityLoader == true)
            {
                this.metalProductionFactor += 0.1f;
            }
            if (this.enableNanoMaterials == true)
            {
                this.metalProductionFactor += 0.25f;
            }
            this.metalProductionFactor += Technology.FetchStat(this.technology, Technology.Stat.MetalPerTurnPercentage) / 100;
            this.foodProductionFactor += Technology.FetchStat(this.technology, Technology.Stat.FoodPerTurnPercentage) / 100;

            // Environments ////////////////////////////
            this.environmentsCanAccessResourcesIn = new List<Planet.EnvironmentType>();
            // Both lists are rebuilt on each call. They start with the archetype's home
            // environment, and biosphere technologies add more. Entries can repeat: a Humanoid
            // with city biospheres holds Terran twice in the colony list.
            this.environmentsCanPlaceColonyIn = new List<Planet.EnvironmentType>();

            // Starting
            if (this.archetype == Race.Archetype.Aquatic)
            {
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Ocean);
            }
            if (this.archetype == Race.Archetype.Humanoid)
            {
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Terran);
            }
            if (this.archetype == Race.Archetype.Reptilian)
            {
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Desert);
            }
            if (this.archetype == Race.Archetype.Robotic)
            {
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Ice);
            }
            if (this.archetype == Race.Archetype.Aquatic)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Ocean);
            }
            if (this.archetype == Race.Archetype.Humanoid)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Terran);
            }
            if (this.archetype == Race.Archetype.Reptilian)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Desert);
            }
            if (this.archetype == Race.Archetype.Robotic)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Ice);
            }
            if (this.enableExpeditionBiospheres == true)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Terran);
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Desert);
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Ice);
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Ocean);
            }
            if (this.enableCityBiospheres == true)
            {
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Terran);
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Desert);
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Ice);
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Ocean);
            }
            if (this.enableBarrenBiospheres == true)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Barren);
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Barren);
            }
            if (this.enableMoltenBiospheres == true)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Molten);
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Molten);
            }
            if (this.enableToxicBiospheres == true)
            {
                this.environmentsCanAccessResourcesIn.Add(Planet.EnvironmentType.Toxic);
                this.environmentsCanPlaceColonyIn.Add(Planet.EnvironmentType.Toxic);
            }

            // Built entry by entry from the colony list, with Toxic and Molten mapped to Barren.
            // It therefore has the same length and order, and the same possible repeats.
            this.environmentsCanPlaceColonyInReal = new List<Planet.EnvironmentType>();
            for (int i = 0; i < environmentsCanPlaceColonyIn.Count; i++)
            {
                if (environmentsCanPlaceColonyIn[i] == Planet.EnvironmentType.Toxic || environmentsCanPlaceColonyIn[i] == Planet.EnvironmentType.Molten)
                {
                    this.environmentsCanPlaceColonyInReal.Add(Planet.EnvironmentType.Barren);
                }
                else
                {
                    this.environmentsCanPlaceColonyInReal.Add(environmentsCanPlaceColonyIn[i]);
                }
            }

            // Colony building ////////////////////////////
            if (this.archetype == Race.Archetype.Humanoid)
            {
                // Colony costs match across archetypes except maintenance: Robotic pays 400
                // instead of 500 and gets −5 extra energy cost with halved build time. A race
                // whose archetype is none of these four keeps the values from its previous state.
                this.colonyCostInMetal = 500;  // 500
                this.colonyCostInMoney = 200;
                this.colonyCostInPopulation = 300;
                this.infrastructurePopulationMaintenance = 500;
                this.infrastructureAdditionalEnergyCost = 0;
            }
            if (this.archetype == Race.Archetype.Reptilian)
            {
                this.colonyCostInMetal = 500;
                this.colonyCostInMoney = 200;
                this.colonyCostInPopulation = 300;
                this.infrastructurePopulationMaintenance = 500;
                this.infrastructureAdditionalEnergyCost = 0;
            }
            if (this.archetype == Race.Archetype.Robotic)
            {
                this.colonyCostInMetal = 500;
                this.colonyCostInMoney = 200;
                this.colonyCostInPopulation = 300;
                this.infrastructurePopulationMaintenance = 400;
                this.infrastructureAdditionalEnergyCost = 0;
                if (this.enableHalvedBuildingBuildTime == true)
                {
                    this.infrastructureAdditionalEnergyCost = -5;
                }
            }
            if (this.archetype == Race.Archetype.Aquatic)
            {
                this.colonyCostInMetal = 500;
                this.colonyCostInMoney = 200;
                this.colonyCostInPopulation = 300;
                this.infrastructurePopulationMaintenance = 500;
                this.infrastructureAdditionalEnergyCost = 0;
            }

            // Infrastructure maintenance ////////////////////////////
            if (this.enableAutomatedExpeditions == true)
            {
                // Each technology flag cuts 100, then the stat is added. A Robotic race with both
                // flags and no stat pays 400 − 100 − 100 = 200. The AI singularity then sets it to
                // 0, which covers every revenant because of the flag forced on above.
                this.infrastructurePopulationMaintenance -= 100;
            }
            if (this.enableWasteManagement == true)
            {
                this.infrastructurePopulationMaintenance -= 100;
            }
            this.infrastructurePopulationMaintenance += (int)Technology.FetchStat(this.technology, Technology.Stat.InfrastructureMaintenance);
            if (this.enableAISingularity == true)
            {
                this.infrastructurePopulationMaintenance = 0;
            }

            // Scouts ////////////////////////////
            this.scoutArea = 2;
            // Scout values reset to defaults on each call. Area is 2, or 3 with the upgrade.
            // Energy cost is 100, or 50. Money cost is 5, or 0. Travel speed is 800000, or 2000000
            // with double speed, plus the ScoutSpeed stat.
            if (this.enableScoutAreaUpgrade == true)
            {
                this.scoutArea = 3;
            }
            this.scoutEnergyCost = 100;
            if (this.enableScoutEnergyUpgrade == true)
            {
                this.scoutEnergyCost = 50;
            }
            this.scoutMoneyCost = 5;
            if (this.enableScoutEfficiency == true)
            {
                this.scoutMoneyCost = 0;
            }
            this.scoutTravelSpeed = 800000;
            if (this.enableDoubleScoutSpeed == true)
            {
                this.scoutTravelSpeed = 2000000;
            }
            this.scoutTravelSpeed = this.scoutTravelSpeed + (int)Technology.FetchStat(this.technology, Technology.Stat.ScoutSpeed);

            // Difficulty changes and council resolutions run after all totals above are set, so
            // they see this call's values rather than the previous ones.
            ApplyDifficultyModification();

            // UN ////////////////////////
            Level.council.ProcessCouncilResolutions (this);

            // Reveal anomalies and deposits that have just become detectable. ////////////////////////
            if (this.enableAnomaliesColonists == true && oldEnableAnomaliesColonies == false)
            {
                // Each reveal fires only when a flag was false before this call and is true now.
                // Researching the technology therefore exposes matching anomalies and deposits in
                // areas already explored, once.
                this.RevealAnomaliesInExploredAreas();
            }
            if (this.enableAnomaliesMetalMoney == true && oldEnableAnomaliesMetalMoney == false)
            {
                this.RevealAnomaliesInExploredAreas();
            }
            if (this.enableGeothermalVents == true && oldEnableGeothermalVents == false)
            {
                this.RevealDepositsInExploredAreas(Deposit.DepositType.GeothermalVent);
            }
            if (this.enableArtifactDeposits == true && oldEnableArtifactDeposits == false)
            {
                this.RevealDepositsInExploredAreas(Deposit.DepositType.AncientRuins);
            }
            if (this.enableArtifactDeposits == true && oldEnableArtifactDeposits == false)
            {
                this.RevealDepositsInExploredAreas(Deposit.DepositType.CrashedShip);
            }
            if (this.enableUranium == true && oldEnableUranium == false)
            {
                this.RevealDepositsInExploredAreas(Deposit.DepositType.Uranium);
            }
            if (this.enableDeepCoreMining == true && oldEnableDeepCoreMining == false)
            {
                // Deep core mining reveals four deposit types at once, Uranium among them, so it
                // can expose Uranium even without the Uranium flag.
                this.RevealDepositsInExploredAreas(Deposit.DepositType.Ore);
                this.RevealDepositsInExploredAreas(Deposit.DepositType.CoralMetal);
                this.RevealDepositsInExploredAreas(Deposit.DepositType.Coal);
                this.RevealDepositsInExploredAreas(Deposit.DepositType.Uranium);
            }

            // Make sure only upgraded road types are available. ////////////////////////
            int oldRoadTypesCount = 0;
            // With no road list yet the old count is 0. The new list always holds at least the
            // basic road, so the first call always counts as a change.
            if (this.roadTypes != null)
            {
                oldRoadTypesCount = this.roadTypes.Count;
            }

            // Roads are added from least to most advanced, so the last entry is the best type
            // unlocked. The retyping below relies on that order.
            this.roadTypes = new List<Road>();
            roadTypes.Add(new Road(Road.RoadType.Road, -1, 0, true));

            if (this.enableRailway == true)
            {
                roadTypes.Add(new Road(Road.RoadType.Railway, -1, 0, true));
            }
            if (this.enableUnderGroundTunnels == true)
            {
                roadTypes.Add(new Road(Road.RoadType.UnderGround, -1, 0, true));
            }
            if (this.enableGroundTeleporters == true)
            {
                roadTypes.Add(new Road(Road.RoadType.Teleporter, -1, 0, true));
            }

            // Update colonies to use the most advanced road type when the available road types change.
            if (roadTypes.Count != oldRoadTypesCount)
            {
                // Runs only when the number of road types changes. It then walks every star and
                // sets each road on existing planets owned by this race, with at least one colony,
                // to the last listed type. With railway and teleporters unlocked the list is Road,
                // Railway, Teleporter, so every such road becomes Teleporter.
                for (int i = 0; i < Level.galaxy.stars.Count; i++)
                {
                    if (Level.galaxy.stars[i].planets != null)
                    {
                        for (int i2 = 0; i2 < Level.galaxy.stars[i].planets.Count; i2++)
                        {
                            Planet planet = Level.galaxy.stars[i].planets[i2];
                            if (planet.exists == true)
                            {
                                if (planet.owner == this.number)
                                {
                                    if (planet.colonies.Count > 0)
                                    {
                                        for (int j = 0; j < planet.roads.Count; j++)
                                        {
                                            planet.roads[j].type = this.roadTypes[this.roadTypes.Count - 1].type;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
