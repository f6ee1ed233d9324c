/*
 * Runs per-turn planet upkeep and a few map actions for the Planet class: wiping a planet's
 * surface, draining or excavating deposits worked by infrastructure, spending stored metal on
 * colony build queues and blueprint upgrades, advancing shipyards, recomputing the resource and
 * loyalty warning lights, and placing roads. The turn steps share the planet's colonies,
 * infrastructure and deposits lists. Infrastructure entries point into deposits by index through
 * depositsConnected, and to a colony through linkedColonyIndex. UpdateResourceWarnings reads
 * stored and per-turn figures such as energyProduced, foodUsed and morale as they stand when it is
 * called, and compares its results with the old* fields so that a popup is raised only when a
 * light first turns red. Road placement and deposit visibility read race flags from Level.races,
 * indexed by race number.
 */
using System;
using System.Collections.Generic;
using Predestination;
using CrashReporterDotNET;
using static Predestination.Diplomacy;
using static Predestination.Spying;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SlimDX;

namespace Predestination
{
    public partial class Planet
    {
        /// <summary>
        /// Clears everything on the planet and turns it into resultingType. hexB is the square that
        /// gets the floating message and the final explosion chain, and firingRace is passed on
        /// when revenants own the planet. When the planet is on screen, the environment change is
        /// handed to the last explosion; otherwise it is applied at once at the end.
        /// </summary>
        public void DestroyPlanet(int hexB, int firingRace, string destroyedMessage, Planet.EnvironmentType resultingType)
        {
            // A revenant-owned planet first has Level remove the revenants, given the firing race
            // and this planet's star number.
            if (this.owner == Level.revenants.number)
            {
                Level.DestroyRevenants(firingRace, this.parentStar.starNumber);
            }
            // Explosions and the message are shown only when the planet screen exists, is active
            // and is showing this exact planet.
            bool onPlanetScreen = false;
            if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet != null && PlanetScreen.instance.planet == this)
            {
                onPlanetScreen = true;
            }
            if (onPlanetScreen)
            {
                // Each colony square gets one explosion with a random start delay between 30 and
                // 60, so they do not all go off at once. Cities pass 2 as the third argument and
                // infrastructure passes 1 below.
                for (int i = 0; i < this.colonies.Count; i++)
                {
                    PlanetScreen.instance.AddExplosion(this.colonies[i].sq, Shared.random.Next(30, 60), 2, Nebula.NebulaType.PlanetCityExplosion, this, false, Planet.EnvironmentType.INVALID);
                }
                for (int j = 0; j < this.infrastructure.Count; j++)
                {
                    PlanetScreen.instance.AddExplosion(this.infrastructure[j].sq, Shared.random.Next(30, 60), 1, Nebula.NebulaType.PlanetInfrastructureExplosion, this, false, Planet.EnvironmentType.INVALID);
                }
            }
            if (PlanetScreen.instance != null)
            {
                // This runs whenever a planet screen exists, even if it is inactive or showing
                // another planet.
                PlanetScreen.instance.terrain.neverDrawn = true;
            }
            // The same index 0 is passed each time, so the loop ends only once DestroyColony has
            // taken every colony out of the list; stepping a rising index over a shrinking list
            // would skip entries.
            while (this.colonies.Count > 0)
            {
                this.DestroyColony(0, false);
            }
            // Infrastructure, sensor range, spies, spy missions, scouts, spy satellites and the
            // survey ship are reset. The per-race arrays are re-sized to the current race count.
            this.infrastructure = new List<Infrastructure>();
            this.sensorRange = 0f;
            this.spiesInstalled = new List<Spy>[Level.races.Count];
            this.spyMissionActive = new SpyMission[Level.races.Count];
            this.spyMissionActiveTurns = new int[Level.races.Count];
            // Each race slot needs its own empty list, because new List<Spy>[n] only creates null
            // entries.
            for (int k = 0; k < Level.races.Count; k++)
            {
                this.spiesInstalled[k] = new List<Spy>();
            }
            this.scoutDrones = new List<PlanetScout>();
            this.spySatelliteInOrbit = new Ship[Level.races.Count];
            this.surveyShipInOrbit = null;
            // The test is true when the type is one of AncientRuins, Coal, CoffeeBeans,
            // CoralMetal, ExcavatedRuins, ExcavatedRuins2, Fish, Food or Cactus, or is
            // LandAnimals. Those deposits are destroyed; every other type, such as Ore, is left in
            // place.
            for (int l = 0; l < this.deposits.Count; l++)
            {
                if (!(this.deposits[l].type != Deposit.DepositType.AncientRuins && this.deposits[l].type != Deposit.DepositType.Coal && this.deposits[l].type != Deposit.DepositType.CoffeeBeans && this.deposits[l].type != Deposit.DepositType.CoralMetal && this.deposits[l].type != Deposit.DepositType.ExcavatedRuins && this.deposits[l].type != Deposit.DepositType.ExcavatedRuins2 && this.deposits[l].type != Deposit.DepositType.Fish && this.deposits[l].type != Deposit.DepositType.Food && this.deposits[l].type != Deposit.DepositType.Cactus) || this.deposits[l].type == Deposit.DepositType.LandAnimals)
                {
                    this.deposits[l].Destroy();
                }
            }
            if (onPlanetScreen)
            {
                MainUI.damageNumbers.Add(new DamageNumber(this.mapHex[hexB].center, destroyedMessage, DamageNumber.DamageType.MessagePurple, Shared.cameraPlanet));
                // Ten explosions at hexB start at delays 0, 5, …, 45 with third argument 1 through
                // 10. The closing one starts at delay 50 with 20, passes true and carries
                // resultingType.
                int delay = 0;
                for (int m = 0; m < 10; m++)
                {
                    PlanetScreen.instance.AddExplosion(hexB, delay, m + 1, Nebula.NebulaType.PlanetBuildingExplosion, this, false, Planet.EnvironmentType.INVALID);
                    delay += 5;
                }
                PlanetScreen.instance.AddExplosion(hexB, delay, 20, Nebula.NebulaType.PlanetInfrastructureExplosion, this, true, resultingType);
            }
            else
            {
                // Off screen there is no explosion chain, so the new environment is set directly
                // and generated is cleared.
                this.environmentType = resultingType;
                this.generated = false;
            }
        }

        /// <summary>
        /// Per-turn resource step for infrastructure. It is skipped when the list is null, when the
        /// planet has no owner (owner &lt; 0) or before turn 2. Only items that are powered,
        /// staffed and linked to a colony do work: those with a research bonus dig artifacts, and
        /// all others mine their connected deposits.
        /// </summary>
        private void ProcessInfrastructureDepletion()
        {
            if (this.infrastructure == null)
            {
                return;
            }
            if (this.owner < 0)
            {
                return;
            }
            if (Level.turn < 2)
            {
                return;
            }
            List<int> toDemolish = new List<int>();
            for (int i = 0; i < this.infrastructure.Count; i++)
            {
                if (this.infrastructure[i].powered && this.infrastructure[i].staffed && this.infrastructure[i].linkedColonyIndex >= 0)
                {
                    if (this.infrastructure[i].building.researchPercentageBonus > 0f)
                        ProcessInfrastructureDepletionResearch(i);
                    else
                        ProcessInfrastructureDepletionBasic(i);
                }
            }
            for (int j = 0; j < toDemolish.Count; j++)
            {
                this.DemolishInfrastructureInSquare(toDemolish[j]);
            }
        }

        /// <summary>
        /// Mining for infrastructure i. It lowers the item's own depositAmount by its
        /// depletionRate, floored at 0, then drains each connected deposit; depositsConnected holds
        /// indexes into this.deposits.
        /// </summary>
        private void ProcessInfrastructureDepletionBasic(int i)
        {
            this.infrastructure[i].depositAmount -= this.infrastructure[i].depletionRate;
            if (this.infrastructure[i].depositAmount < 0)
            {
                this.infrastructure[i].depositAmount = 0;
            }
            for (int j = 0; j < this.infrastructure[i].depositsConnected.Count; j++)
            {
                Deposit deposit = this.deposits[this.infrastructure[i].depositsConnected[j]];
                // The ore rate is reset to 2 each turn before the race bonuses add to it, so the
                // bonuses do not pile up across turns. With deep-bore on a barren planet and
                // carbonide drills both enabled, ore drains 4 per turn.
                if (deposit.type == Deposit.DepositType.Ore)
                {
                    deposit.depletionRate = 2;
                }
                // On a barren planet with deep-bore mining, every connected deposit of any type is
                // made non-depleting and un-depleted each turn, so the subtraction below is
                // skipped for it.
                if (Level.races[this.owner].enableDeepBoreMineBarren && this.environmentType == EnvironmentType.Barren)
                {
                    deposit.canDeplete = false;
                    deposit.depleted = false;
                    if (deposit.type == Deposit.DepositType.Ore)
                    {
                        deposit.depletionRate++;
                    }
                }
                if (Level.races[this.owner].enableCarbonideDrills && deposit.type == Deposit.DepositType.Ore)
                {
                    deposit.depletionRate++;
                }
                if (deposit.canDeplete && !deposit.depleted)
                {
                    deposit.depositAmount -= deposit.depletionRate;
                }
                // The race bonus counts toward what is left but is never subtracted. Coal at 0
                // with fossilFuelAdditionalFuel 3 gives 0 + 3 > 0, so it is not marked depleted.
                // Ore at -5 with oreAdditionalOre 3 gives -2, so it is.
                int raceBonus = 0;
                if (deposit.type == Deposit.DepositType.Coal)
                {
                    raceBonus = Level.races[this.owner].fossilFuelAdditionalFuel;
                }
                if (deposit.type == Deposit.DepositType.Ore)
                {
                    raceBonus = Level.races[this.owner].oreAdditionalOre;
                }
                if (deposit.depositAmount + raceBonus <= 0)
                {
                    deposit.depleted = true;
                    // Coal that feeds an energy-producing building becomes permanent instead of
                    // depleted.
                    if (deposit.type == Deposit.DepositType.Coal && this.infrastructure[i].building.energyPerTurn > 0)
                    {
                        deposit.depleted = false;
                        deposit.canDeplete = false;
                    }
                    // Ore that feeds a metal-producing building is turned into OreDepleted in
                    // place. A template Deposit is built at the same square with the planet's
                    // rand, and its state fields are copied onto the existing list entry. This
                    // keeps the same object in the list, along with fields that are not copied,
                    // such as sq.
                    if (deposit.type == Deposit.DepositType.Ore && this.infrastructure[i].building.metalPerTurn > 0)
                    {
                        Deposit deposit2 = new Deposit(Deposit.DepositType.OreDepleted, deposit.sq, rand, this);
                        this.deposits[this.infrastructure[i].depositsConnected[j]].depleted = deposit2.depleted;
                        this.deposits[this.infrastructure[i].depositsConnected[j]].canDeplete = deposit2.canDeplete;
                        this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmount = deposit2.depositAmount;
                        this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmountMax = deposit2.depositAmountMax;
                        this.deposits[this.infrastructure[i].depositsConnected[j]].special = deposit2.special;
                        this.deposits[this.infrastructure[i].depositsConnected[j]].type = deposit2.type;
                        this.deposits[this.infrastructure[i].depositsConnected[j]].depletionRate = deposit2.depletionRate;
                    }
                }
            }
        }

        /// <summary>
        /// Excavation for research infrastructure i. Each connected CrashedShip or AncientRuins
        /// deposit gains the linked colony's researchPerTurn every turn. Once the total passes
        /// depositAmountMax, the dig yields an artifact for the infrastructure's owner and the
        /// deposit becomes an excavated type. Connected deposits of other types are ignored.
        /// </summary>
        private void ProcessInfrastructureDepletionResearch(int i)
        {
            for (int j = 0; j < this.infrastructure[i].depositsConnected.Count; j++)
            {
                Deposit deposit = this.deposits[this.infrastructure[i].depositsConnected[j]];
                if (deposit.type == Deposit.DepositType.CrashedShip || deposit.type == Deposit.DepositType.AncientRuins)
                {
                    float multiplier = 1f;
                    // With the multiplier at 1, progress equals researchPerTurn truncated to int;
                    // for example, 12.7 becomes 12.
                    int digProgress = (int)(this.colonies[this.infrastructure[i].linkedColonyIndex].researchPerTurn * multiplier);
                    deposit.depositAmount += digProgress;
                    // Completion needs the total to go above the maximum, so reaching it exactly
                    // waits another turn. For example, with max 100, 95 + 10 = 105 clamps to 100
                    // and completes, while 90 + 10 = 100 does not. The depleted check stops a
                    // finished dig from completing twice.
                    if (deposit.depositAmount > deposit.depositAmountMax && !deposit.depleted)
                    {
                        deposit.depositAmount = deposit.depositAmountMax;
                        deposit.depletionRate = 0;
                        deposit.depleted = true;
                        deposit.canDeplete = false;
                        // The finished deposit is made visible to the planet's owner.
                        deposit.hidden[this.owner] = false;
                        Infrastructure infrastructure = null;
                        if (deposit.type == Deposit.DepositType.CrashedShip)
                        {
                            // The CrashedShip state is overwritten with the ExcavatedShip template
                            // before the artifact call. The list entry's members are assigned
                            // directly, so Deposit is a reference type and deposit is that same
                            // entry. LearnRandomShipArtifact therefore receives the template's
                            // depositAmount, not the clamped maximum.
                            Deposit deposit2 = new Deposit(Deposit.DepositType.ExcavatedShip, deposit.sq, rand, this);
                            this.deposits[this.infrastructure[i].depositsConnected[j]].depleted = deposit2.depleted;
                            this.deposits[this.infrastructure[i].depositsConnected[j]].canDeplete = deposit2.canDeplete;
                            this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmount = deposit2.depositAmount;
                            this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmountMax = deposit2.depositAmountMax;
                            this.deposits[this.infrastructure[i].depositsConnected[j]].special = deposit2.special;
                            this.deposits[this.infrastructure[i].depositsConnected[j]].type = deposit2.type;
                            this.deposits[this.infrastructure[i].depositsConnected[j]].depletionRate = deposit2.depletionRate;

                            Level.races[this.infrastructure[i].owner].LearnRandomShipArtifact(deposit.depositAmount, this, this.infrastructure[i].depositsConnected[j]);
                        }
                        else if (deposit.type == Deposit.DepositType.AncientRuins)
                        {
                            // For ruins, the artifact call comes before any overwrite, so it
                            // receives the clamped maximum. A non-null result is the found
                            // artifact building.
                            infrastructure = Level.races[this.infrastructure[i].owner].LearnRandomRuinsArtifact(deposit.depositAmount, this, this.infrastructure[i].depositsConnected[j]);
                            if (infrastructure != null)
                            {
                                infrastructure.owner = this.infrastructure[i].owner;
                                // When an artifact is found, the deposit becomes ExcavatedRuins2
                                // and the artifact replaces the digging infrastructure at index i.
                                // Later connected deposits in this loop are read through whatever
                                // ReplaceInfrastructure leaves at index i.
                                Deposit deposit3 = new Deposit(Deposit.DepositType.ExcavatedRuins2, deposit.sq, rand, this);
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depleted = deposit3.depleted;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].canDeplete = deposit3.canDeplete;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmount = deposit3.depositAmount;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmountMax = deposit3.depositAmountMax;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].special = deposit3.special;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].type = deposit3.type;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depletionRate = deposit3.depletionRate;
                                this.ReplaceInfrastructure(infrastructure, i);
                                // This owner check reads the replacement's owner, which was just
                                // set to the digger's owner, so only the local player's finds
                                // reach the task bar.
                                if (MainUI.taskBar != null && this.infrastructure[i].owner == Level.myRace)
                                {
                                    MainUI.taskBar.AddFoundArtifact(this, infrastructure, false);
                                }
                            }
                            else
                            {
                                // When no artifact is returned, the ruins become plain
                                // ExcavatedRuins and the infrastructure is kept.
                                Deposit deposit4 = new Deposit(Deposit.DepositType.ExcavatedRuins, deposit.sq, rand, this);
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depleted = deposit4.depleted;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].canDeplete = deposit4.canDeplete;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmount = deposit4.depositAmount;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depositAmountMax = deposit4.depositAmountMax;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].special = deposit4.special;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].type = deposit4.type;
                                this.deposits[this.infrastructure[i].depositsConnected[j]].depletionRate = deposit4.depletionRate;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the shipyard of each built building in every colony by one turn; shipyards on
        /// unbuilt buildings do not progress.
        /// </summary>
        private void ProcessShipyardBuildQueue()
        {
            for (int i = 0; i < this.colonies.Count; i++)
            {
                List<Building> buildings = this.colonies[i].BuildingList(true, true);
                for (int j = 0; j < buildings.Count; j++)
                {
                    if (buildings[j].built && buildings[j].shipyard != null)
                    {
                        buildings[j].shipyard.AdvanceOneTurn();
                    }
                }
            }
        }

        /// <summary>
        /// Spends metal on colonies in list order. The budget is metalStored minus metalReserved
        /// and is shared across all colonies, so earlier colonies are served first. Each colony
        /// does one of three things per turn: pay off a blueprint upgrade, count down upgrade time,
        /// or pay for its building queue.
        /// </summary>
        public void ProcessBuildQueue()
        {
            int budget = this.metalStored - this.metalReserved;
            for (int i = 0; i < this.colonies.Count; i++)
            {
                if (this.colonies[i].blueprint != null)
                {
                    // Blueprints with no buildings are dropped before any metal is spent.
                    if (this.colonies[i].blueprint.blueprintBuildings.Count == 0)
                    {
                        this.colonies[i].BreakFromBlueprint();
                    }
                }
            }
            for (int i = 0; i < this.colonies.Count; i++)
            {
                // The upgrade cost is paid from the budget, in part if need be. For example, a
                // cost of 50 against a budget of 30 leaves 20 owed, lowers metalStored by 30 and
                // leaves budget 0 for later colonies. A cost equal to the budget also takes the
                // partial branch and ends at 0.
                if (this.colonies[i].upgradingToBlueprintCost > 0)
                {
                    if (this.colonies[i].upgradingToBlueprintCost < budget)
                    {
                        budget -= this.colonies[i].upgradingToBlueprintCost;
                        this.metalStored -= this.colonies[i].upgradingToBlueprintCost;
                        this.colonies[i].upgradingToBlueprintCost = 0;
                    }
                    else
                    {
                        this.colonies[i].upgradingToBlueprintCost -= budget;
                        this.metalStored -= budget;
                        budget = 0;
                    }
                }
                else
                {
                    // Once the cost is paid, upgradingToBlueprintTime drops by one per turn. The
                    // turn it reaches 0, the target blueprint is applied and cleared. The building
                    // queue is not touched while an upgrade is in progress.
                    if (this.colonies[i].upgradingToBlueprintTime > 0)
                    {
                        this.colonies[i].upgradingToBlueprintCost = 0;
                        this.colonies[i].upgradingToBlueprintTime--;
                        if (this.colonies[i].upgradingToBlueprintTime <= 0)
                        {
                            this.colonies[i].upgradingToBlueprintTime = 0;
                            this.colonies[i].ApplyBlueprint(this.colonies[i].upgradingToBlueprint, false, true, false);
                            this.colonies[i].upgradingToBlueprint = null;
                        }
                    }
                    else
                    {
                        // Buildings are paid in list order. The first unpaid, unskipped building
                        // that costs more than the remaining budget stops this colony's queue, so
                        // cheaper buildings behind it cannot jump ahead. For example, with a
                        // budget of 100 and costs 40, 80 and 10, it pays 40, stops at 80, and the
                        // 10 waits.
                        List<Building> buildings = this.colonies[i].BuildingList();
                        int b = 0;
                        while (b < buildings.Count)
                        {
                            if (!buildings[b].paidFor && !buildings[b].built && !this.ShouldBuildingBeSkipped(buildings[b]))
                            {
                                int cost = buildings[b].buildCostInMetal;
                                if (cost > budget)
                                {
                                    break;
                                }
                                this.metalStored -= cost;
                                budget -= cost;
                                buildings[b].paidFor = true;
                            }
                            // A paid building with buildTime 0 or less is marked built. This also
                            // catches buildings paid on earlier turns, but only those before the
                            // break point.
                            if (buildings[b].paidFor && !buildings[b].built && buildings[b].buildTime <= 0)
                            {
                                buildings[b].built = true;
                            }
                            b++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A building whose metal cost is above the planet's metal storage capacity is passed over
        /// by the build queue instead of blocking it.
        /// </summary>
        private bool ShouldBuildingBeSkipped(Building nextInQueue)
        {
            if (nextInQueue.buildCostInMetal > this.metalStorage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds each colony's foodUsed and then one unit per stored population.
        /// </summary>
        private static int CalculateFoodConsumption(Planet planet)
        {
            int foodConsumption = 0;
            foreach (Colony current in planet.colonies)
            {
                foodConsumption += current.foodUsed;
            }
            foodConsumption += planet.populationStored;
            return foodConsumption;
        }

        /// <summary>
        /// Recomputes the energy, food, metal, population and loyalty lights and their messages. A
        /// planet with no owner or no colonies gets all green lights, empty messages, and security,
        /// health and morale reset to 100. popup allows task-bar notices for the local player's
        /// planets.
        /// </summary>
        public void UpdateResourceWarnings(int owner, bool popup)
        {
            if (owner < 0 || this.colonies == null || this.colonies.Count == 0)
            {
                this.energyWarning = Planet.WarningLight.Green;
                this.energyWarningMessage = "";
                this.foodWarning = Planet.WarningLight.Green;
                this.foodWarningMessage = "";
                this.metalWarning = Planet.WarningLight.Green;
                this.metalWarningMessage = "";
                this.populationWarning = Planet.WarningLight.Green;
                this.populationWarningMessage = "";
                this.loyaltyWarning = Planet.WarningLight.Green;
                this.loyaltyWarningMessage = "";
                this.security = 100;
                this.health = 100;
                this.morale = 100;
                return;
            }
            this.energyWarning = Planet.WarningLight.Green;
            this.energyWarningMessage = "Energy supply is OK";
            // The loop counts from 5 down to 1, and each failing step overwrites the last, so the
            // message reports the smallest failing count. Example: energyStored 10 with net -4
            // fails at 5, 4 and 3 (-10, -6, -2) and passes at 2 and 1 (2, 6), so it reads "3
            // turns".
            for (int i = 5; i > 0; i--)
            {
                if (this.energyStored + i * (this.energyProduced - this.energyUsed + this.energyImported - this.energyExported) < 0)
                {
                    this.energyWarning = Planet.WarningLight.Amber;
                    this.energyWarningMessage = "Energy reserves will be depleted in " + i + " turns";
                }
            }
            // When one turn of net flow already goes below zero, red replaces amber. This is the
            // same test as the loop's i = 1 step.
            if (this.energyStored + (this.energyProduced - this.energyUsed + this.energyImported - this.energyExported) < 0)
            {
                this.energyWarning = Planet.WarningLight.Red;
                this.energyWarningMessage = "Energy reserves have been depleted! Power failures will occur next turn!";
            }
            this.foodWarning = Planet.WarningLight.Green;
            this.foodWarningMessage = "Food supply is OK";
            // Food uses the same five-turn look-ahead and overwrite order as energy.
            for (int i = 5; i > 0; i--)
            {
                if (this.foodStored + i * (this.foodProduced - this.foodUsed + this.foodImported - this.foodExported) < 0)
                {
                    this.foodWarning = Planet.WarningLight.Amber;
                    this.foodWarningMessage = "Food reserves will be depleted in " + i + " turns";
                }
            }
            if (this.foodStored + (this.foodProduced - this.foodUsed + this.foodImported - this.foodExported) < 0)
            {
                this.foodWarning = Planet.WarningLight.Red;
                this.foodWarningMessage = "Food reserves have been depleted! Some population are starving!";
            }
            // A farm shutdown forces red, whatever the stock figures say. The message lowercases
            // the reason text and replaces its newlines with spaces.
            if (pauseFarms > 0)
            {
                this.foodWarning = Planet.WarningLight.Red;
				string reason = pauseFactoryReason.Replace("\n", " ").ToLowerInvariant();
                this.foodWarningMessage = "Food production is shut down for the next " + pauseFarms + " turns due to " + reason + ".";
            }
            // When this star has a shipyard for the owner with ships queued, its buildRate is
            // treated as metal spent per turn.
            int netMetal = CalculateNetMetal();
            if (hasStarbase)
            {
                Shipyard shipyard = Level.galaxy.stars[this.parentStar.starNumber].shipyardReference[owner];
                if (shipyard != null)
                {
                    if (shipyard.buildQueue.Count > 0)
                    {
                        netMetal -= shipyard.buildRate;
                    }
                }
            }
            this.metalWarning = Planet.WarningLight.Green;
            this.metalWarningMessage = "Metal stores are OK";
            // Metal warns about overfilling, not shortage, looking from 3 turns down to 1.
            // Example: stored 80, storage 100 and net 8 reaches 104 at i = 3 but only 96 at i = 2,
            // so it reads "3 turns". When the metal market pays, the light stays green and shows
            // netMetal × moneyFromMetalMarket, floored at 0.
            for (int i = 3; i > 0; i--)
            {
                if (this.metalStored + i * netMetal >= this.metalStorage)
                {
                    if (moneyFromMetalMarket > 0)
                    {
                        metalWarning = Planet.WarningLight.Green;
                        this.metalWarningMessage = "Metal stores will be overfilled in " + i + " turns. Excess production will be sold in the planet's open market for " + (int)Math.Max(0f, netMetal * moneyFromMetalMarket) + " BC / turn.";
                    }
                    else
                    {
                        this.metalWarning = Planet.WarningLight.Amber;
                        this.metalWarningMessage = "Metal stores will be overfilled in " + i + " turns. Excess production will be wasted.";
                    }
                }
            }
            // These later checks override the look-ahead: first when the next turn fills the
            // silos, then when they are already full.
            if (this.metalStored + netMetal >= this.metalStorage)
            {
                if (moneyFromMetalMarket > 0)
                {
                    metalWarning = Planet.WarningLight.Green;
                    this.metalWarningMessage = "Metal stores are almost full. Excess production will being sold on the black market for " + (int)Math.Max(0, netMetal * moneyFromMetalMarket) + " BC / turn.";
                }
                else
                {
                    this.metalWarning = Planet.WarningLight.Amber;
                    this.metalWarningMessage = "Metal stores are almost full. Excess production will be wasted.";
                }
            }
            if (this.metalStored >= this.metalStorage)
            {
                if (moneyFromMetalMarket > 0)
                {
                    metalWarning = Planet.WarningLight.Green;
                    this.metalWarningMessage = "Metal stores are full. Excess production is being sold on the black market for " + (int)Math.Max(0, netMetal * moneyFromMetalMarket) + " BC / turn.";
                }
                else
                {
                    this.metalWarning = Planet.WarningLight.Amber;
                    this.metalWarningMessage = "Metal stores are full. Excess production is being wasted.";
                }
            }
            // Factory shutdown and EMP are checked last, so their red overrides every earlier
            // metal result. EMP also forces food and energy red.
            if (pauseFactories > 0)
            {
                this.metalWarning = Planet.WarningLight.Red;
				string reason = pauseFactoryReason.Replace("\n", " ").ToLowerInvariant();
                this.metalWarningMessage = "Metal production is shut down for the next " + pauseFactories + " turns due to " + reason + ".";
            }
            if (this.empEffect > 0)
            {
				string reason = this.empReason.Replace("\n", " ").ToLowerInvariant();
				// "an" is prefixed when the lowercased reason starts with "e", so the sentence
				// reads with an article.
				if (reason.StartsWith("e"))
					reason = "an " + reason;
                this.metalWarning = Planet.WarningLight.Red;
                this.metalWarningMessage = "All infrastructure is offline for the next " + this.empEffect + " turns due to " + reason + ".";
                this.foodWarning = Planet.WarningLight.Red;
                this.foodWarningMessage = "All infrastructure is offline for the next " + this.empEffect + " turns due to " + reason + ".";
                this.energyWarning = Planet.WarningLight.Red;
                this.energyWarningMessage = "All infrastructure is offline for the next " + this.empEffect + " turns due to " + reason + ".";
            }
            this.populationWarning = Planet.WarningLight.Green;
            this.populationWarningMessage = "Population growth is OK";
            // Above 90% of storage gives amber, for example 950 of 1000. Zero growth then
            // overrides, giving green, or amber when stored is below storage. Deaths above growth
            // override everything with red.
            if (this.populationStored > this.populationStorage * 0.9f)
            {
                this.populationWarning = Planet.WarningLight.Amber;
                this.populationWarningMessage = "Population reaching current planetary maximum.";
            }
            if (this.populationGrowth == 0)
            {
                this.populationWarning = Planet.WarningLight.Green;
                this.populationWarningMessage = "Population is stable.";
                if ((float)this.populationStored < this.populationStorage)
                {
                    this.populationWarning = Planet.WarningLight.Amber;
                    this.populationWarningMessage = "The population requires more food to grow.";
                }
            }
            if (this.populationDeaths > this.populationGrowth)
            {
                this.populationWarning = Planet.WarningLight.Red;
                this.populationWarningMessage = "Population declining!";
            }
            this.loyaltyWarning = Planet.WarningLight.Green;
            this.loyaltyWarningMessage = "Population is safe, healthy, and happy.";
            // Each penalty is 100 minus its rating, shown in the messages. Morale 60 gives a
            // penalty of 40.
            int securityPenalty = 100 - this.security;
            int healthPenalty = 100 - this.health;
            int moralePenalty = 100 - this.morale;
            // Checks run in priority order, and the first match wins. Morale below 0 comes first,
            // then tiers at 25, 50, 75 and 100, each checking morale, then security, then health.
            // Below 50 is red, and 50 to 99 is amber. Example: morale 60, security 40 and health
            // 20 gives the red medical crisis, because health < 25 is checked before morale or
            // security < 50.
            if (this.morale < 0)
            {
                this.loyaltyWarning = Planet.WarningLight.Red;
                this.loyaltyWarningMessage = "Loyalty Crisis! This planet is in danger of revolting.";
            }
            else
            {
                if (this.morale < 25)
                {
                    loyaltyWarning = Planet.WarningLight.Red;
                    this.loyaltyWarningMessage = "Serious morale crisis! Riots and strikes may occur! Ground Combat defense reduced by -" + moralePenalty + ".";
                }
                else
                {
                    if (this.security < 25)
                    {
                        loyaltyWarning = Planet.WarningLight.Red;
                        this.loyaltyWarningMessage = "Serious security crisis! Major crimes and riots may occur! Planetary GDP and Spy Defense reduced by " + securityPenalty + "%.";
                    }
                    else
                    {
                        if (this.health < 25)
                        {
                            loyaltyWarning = Planet.WarningLight.Red;
                            this.loyaltyWarningMessage = "Serious medical crisis! Major disease outbreaks may occur! Population Growth reduced by " + healthPenalty + "%.";
                        }
                        else
                        {
                            if (this.morale < 50)
                            {
                                loyaltyWarning = Planet.WarningLight.Red;
                                this.loyaltyWarningMessage = "Morale crisis! Workers will go on strike unless morale improves. Ground Combat defense reduced by -" + moralePenalty + ".";
                            }
                            else
                            {
                                if (this.security < 50)
                                {
                                    loyaltyWarning = Planet.WarningLight.Red;
                                    this.loyaltyWarningMessage = "Security crisis! Crimes and riots may occur. Planetary GDP and Spy Defense reduced by " + securityPenalty + "%.";
                                }
                                else
                                {
                                    if (this.health < 50)
                                    {
                                        loyaltyWarning = Planet.WarningLight.Red;
                                        this.loyaltyWarningMessage = "Medical crisis! Health Centres are over capacity! Population Growth reduced by " + healthPenalty + "%.";
                                    }
                                    else
                                    {
                                        if (this.morale < 75)
                                        {
                                            loyaltyWarning = Planet.WarningLight.Amber;
                                            this.loyaltyWarningMessage = "Low planetary morale. Minor civil disturbances may occur. Ground Combat defense reduced by -" + moralePenalty + ".";
                                        }
                                        else
                                        {
                                            if (this.security < 75)
                                            {
                                                loyaltyWarning = Planet.WarningLight.Amber;
                                                this.loyaltyWarningMessage = "Low security rating. Petty crimes may occur. Planetary GDP and Spy Defense reduced by " + securityPenalty + "%.";
                                            }
                                            else
                                            {
                                                if (this.health < 75)
                                                {
                                                    loyaltyWarning = Planet.WarningLight.Amber;
                                                    this.loyaltyWarningMessage = "Low health rating. Minor disease outbreaks may occur. Population Growth reduced by " + healthPenalty + "%.";
                                                }
                                                else
                                                {
                                                    if (this.morale < 100)
                                                    {
                                                        loyaltyWarning = Planet.WarningLight.Amber;
                                                        this.loyaltyWarningMessage = "Planetary morale below optimal levels. Ground Combat defense reduced by -" + moralePenalty + ".";
                                                    }
                                                    else
                                                    {
                                                        if (this.security < 100)
                                                        {
                                                            loyaltyWarning = Planet.WarningLight.Amber;
                                                            this.loyaltyWarningMessage = "Security rating below optimal levels. Planetary GDP and Spy Defense reduced by " + securityPenalty + "%.";
                                                        }
                                                        else
                                                        {
                                                            if (this.health < 100)
                                                            {
                                                                loyaltyWarning = Planet.WarningLight.Amber;
                                                                this.loyaltyWarningMessage = "Health rating below optimal levels. Population Growth reduced by " + healthPenalty + "%.";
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
                }
            }
            // Notices go only to the local player, and only when popup is set. Each fires on the
            // change into red, compared with the old* values, which are updated only inside this
            // block.
            if (popup && owner == Level.myRace)
            {
                if (this.energyWarning == Planet.WarningLight.Red && this.oldEnergyWarning != Planet.WarningLight.Red && GameOptions.popupShowEnergyWarning)
                {
                    // Counts built buildings per colony that are offline or unpowered. The strict
                    // > search finds a worst colony only if at least one such building exists, and
                    // the power-cut notice depends on that.
                    int[] unpoweredPerColony = new int[this.colonies.Count];
                    int unpoweredTotal = 0;
                    for (int i = 0; i < this.colonies.Count; i++)
                    {
                        List<Building> buildings = this.colonies[i].BuildingList(true, true);
                        for (int j = 0; j < buildings.Count; j++)
                        {
                            if (buildings[j].built && (!buildings[j].online || !buildings[j].powered))
                            {
                                unpoweredPerColony[i]++;
                                unpoweredTotal++;
                            }
                        }
                    }
                    int mostUnpowered = 0;
                    int worstColony = -1;
                    for (int i = 0; i < unpoweredPerColony.Length; i++)
                    {
                        if (unpoweredPerColony[i] > mostUnpowered)
                        {
                            mostUnpowered = unpoweredPerColony[i];
                            worstColony = i;
                        }
                    }
                    if (worstColony > -1)
                    {
                        if (MainUI.taskBar != null)
                        {
                            MainUI.taskBar.AddPowerCut(this, false);
                        }
                    }
                }
                // Metal turns red above only for a factory shutdown or EMP. This notice uses
                // metalProduced - metalUsed for both the amount and the BC figure.
                if (this.metalWarning == Planet.WarningLight.Red && this.oldMetalWarning != Planet.WarningLight.Red && GameOptions.popupShowMetalWarning)
                {
                    string reason = "Metal Silos full on " + this.name;
                    string description = "Metal Silos on " + this.name + " are full. " + (this.metalProduced - this.metalUsed) + " metal per turn is now being sold on the black market, generating " + (this.metalProduced - this.metalUsed) + " BC / turn.";
                    if (MainUI.taskBar != null)
                    {
                        MainUI.taskBar.AddResourceWarning(this, reason, description, false);
                    }
                }
                // This notice fires for any new red food light, whether the cause is empty stores,
                // a farm shutdown or EMP.
                if (this.foodWarning == Planet.WarningLight.Red && this.oldFoodWarning != Planet.WarningLight.Red && GameOptions.popupShowFoodWarning)
                {
                    string reason = "Starvation on " + this.name;
                    string description = "Food stores on " + this.name + " have been depleted and some of your citizens are starving.";
                    if (MainUI.taskBar != null)
                    {
                        MainUI.taskBar.AddResourceWarning(this, reason, description, false);
                    }
                }
                // The loyalty and population notices share one if/else. The population notice is
                // only considered on calls where the loyalty notice does not fire.
                if (this.loyaltyWarning == Planet.WarningLight.Red && this.oldLoyaltyWarning != Planet.WarningLight.Red && GameOptions.popupShowLoyaltyWarning)
                {
                    string reason = "Crisis on " + this.name;
                    string description = "Citizens on " + this.name + " are unhappy. /n";
                    description = description + " /n Crime Rate: " + (100 - this.security) + "%";
                    description = description + " /n Sickness: " + (100 - this.health) + "%";
                    description = description + " /n Morale: " + this.morale + "%";
                    description += " /n The population may start to revolt if these problems aren't resolved soon.";
                    if (MainUI.taskBar != null)
                    {
                        MainUI.taskBar.AddResourceWarning(this, reason, description, false);
                    }
                }
                else
                {
                    if (this.populationWarning == Planet.WarningLight.Red && this.oldPopulationWarning != Planet.WarningLight.Red && GameOptions.popupShowPopulationWarning)
                    {
                        // Notes whether any colony has a built housing building (maxPopulation >
                        // 0) that is offline, and names that as the reason in the description.
                        bool housingOffline = false;
                        int offlineHousing = -1;
                        for (int k = 0; k < this.colonies.Count; k++)
                        {
                            List<Building> buildings = this.colonies[k].BuildingList();
                            for (int l = 0; l < buildings.Count; l++)
                            {
                                if (buildings[l].built && !buildings[l].online && buildings[l].maxPopulation > 0)
                                {
                                    housingOffline = true;
                                    offlineHousing = l;
                                }
                            }
                        }
                        string reason = "Population declining on " + this.name;
                        string description = "Population is rapidly declining on " + this.name + ". \n \n ";
                        if (housingOffline)
                        {
                            description += " Reason: One or more housing buildings are offline.";
                        }
                        else
                        {
                            description += " Reason: Unknown";
                        }
                        description = description + " \n Population: " + this.populationStored + " / " + this.populationStorage;
                        description = description + " \n Growth Rate: " + this.populationGrowth + "k / turn";
                        description = description + " \n Preventable Deaths: " + this.populationDeaths + "k / turn";
                        description = description + " \n Net growth: " + (this.populationGrowth - this.populationDeaths) + "k / turn";
                        if (MainUI.taskBar != null)
                        {
                            MainUI.taskBar.AddResourceWarning(this, reason, description, false);
                        }
                    }
                }
                // The old values are stored here, so calls with popup off do not move the baseline
                // for detecting a change into red.
                this.oldEnergyWarning = this.energyWarning;
                this.oldFoodWarning = this.foodWarning;
                this.oldMetalWarning = this.metalWarning;
                this.oldPopulationWarning = this.populationWarning;
                this.oldLoyaltyWarning = this.loyaltyWarning;
            }
        }

        /// <summary>
        /// Removes square indexes outside 0 to map.Length - 1 from the list in place. The i-- after
        /// RemoveAt makes the next pass re-check the element that shifted into slot i. Example: [3,
        /// -1, -2, 5] becomes [3, 5], with both adjacent negatives removed.
        /// </summary>
        public void ClampMap(List<int> squares)
        {
            for (int i = 0; i < squares.Count; i++)
            {
                if (squares[i] < 0 || squares[i] >= this.map.Length)
                {
                    squares.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Whether deposit i is shown to race. It needs a square above 0, a real race (not -1), a
        /// deposit that is neither destroyed nor Invalid, no hidden flag for that race, and the
        /// race's tech flags for deep-core, artifact, uranium and geothermal deposits.
        /// </summary>
        internal bool IsDepositVisible(int i, int race)
        {
            if(deposits[i].sq <= 0)
                return false;
            if (race == -1)
                return false;
            if (deposits[i].destroyed)
                return false;
            if (deposits[i].type == Deposit.DepositType.Invalid)
                return false;
            if (deposits[i].hidden[race])
                return false;
            if (deposits[i].deepcore && !Level.races[race].enableDeepCoreMining)
                return false;
            if (deposits[i].type == Deposit.DepositType.AncientRuins && !Level.races[race].enableArtifactDeposits)
                return false;
            if (deposits[i].type == Deposit.DepositType.CrashedShip && !Level.races[race].enableArtifactDeposits)
                return false;
            if (deposits[i].type == Deposit.DepositType.Uranium && !Level.races[race].enableUranium)
                return false;
            if (deposits[i].type == Deposit.DepositType.GeothermalVent && !Level.races[race].enableGeothermalVents)
                return false;
            return true;
        }

        /// <summary>
        /// Applies only the race and tech checks from IsDepositVisible. Square, destroyed state,
        /// the Invalid type and hidden flags are ignored.
        /// </summary>
        internal bool IsDepositVisibleBySkill(int i, int race)
        {
            if (race == -1)
                return false;
            if (deposits[i].deepcore && !Level.races[race].enableDeepCoreMining)
                return false;
            if (deposits[i].type == Deposit.DepositType.AncientRuins && !Level.races[race].enableArtifactDeposits)
                return false;
            if (deposits[i].type == Deposit.DepositType.CrashedShip && !Level.races[race].enableArtifactDeposits)
                return false;
            if (deposits[i].type == Deposit.DepositType.Uranium && !Level.races[race].enableUranium)
                return false;
            if (deposits[i].type == Deposit.DepositType.GeothermalVent && !Level.races[race].enableGeothermalVents)
                return false;
            return true;
        }

        /// <summary>
        /// Places a road with no linked infrastructure, passing -1.
        /// </summary>
        internal bool AddRoad(Road.RoadType roadType, int closestHexToMouse)
        {
            return this.AddRoad(roadType, closestHexToMouse, -1);
        }

        /// <summary>
        /// Tries to place one road of roadType on the given hex and returns whether it was added.
        /// The whole search runs under a lock on roads. It is refused on a colony's hex, and on a
        /// deposit's hex unless that deposit is CoralMetal or Fish.
        /// </summary>
        internal bool AddRoad(Road.RoadType roadType, int closestHexToMouse, int linkToInfrastructure)
        {
            lock (this.roads)
            {
                // The neighbour's position n in this array is used as a direction: a colony found
                // there sets the road's rotation to 6 - n.
                int[] neighbours = Shared.HexList(closestHexToMouse, this.numGridsx, this.numGridsy, true);
                List<Road> candidates = new List<Road>();
                foreach(Colony c in colonies)
                {
                    if (c.sq == closestHexToMouse)
                        return false;
                }

                foreach (Deposit d in deposits)
                {
                    if (d.sq == closestHexToMouse)
                    {
                        if (d.type != Deposit.DepositType.CoralMetal && d.type != Deposit.DepositType.Fish)
                            return false;
                    }
                }

                // A colony next to the hex starts a road facing it, unless a road already sits on
                // the hex. Several adjacent colonies can each add a candidate, but only the first
                // candidate is used.
                for (int n = 0; n < neighbours.Length; n++)
                {
                    foreach (Colony c in colonies)
                    {
                        if (c.sq == neighbours[n])
                        {
                            foreach (Road r in roads)
                            {
                                if (r.sq == closestHexToMouse)
                                {
                                    return false;
                                }
                            }

                            PlaceRoad(candidates, closestHexToMouse, 6 - n, false, false, null, roadType, linkToInfrastructure);
                        }
                    }
                    // Otherwise the road extends a same-type road on a neighbouring hex, and only
                    // while nothing has been found yet. For that road's rotation r, ahead is
                    // neighbour (3 - r) mod 6, turn-plus is (2 - r) and turn-minus is (4 - r); the
                    // +12 keeps % non-negative for any r up to 14. Example: r = 1 gives indexes 2,
                    // 1 and 3. The new road keeps r, takes r + 1 or takes r - 1, each with its own
                    // turn flag.
                    foreach (Road r in roads)
                    {
                        if (r.sq == neighbours[n] && r.type == roadType && candidates.Count == 0)
                        {
                            int[] hexesToExtend = Shared.HexList(neighbours[n], this.numGridsx, this.numGridsy, true);
                            int aheadHex = hexesToExtend[(3 - r.rotate + 12) % 6];
                            int turnPlusHex = hexesToExtend[(2 - r.rotate + 12) % 6];
                            int turnMinusHex = hexesToExtend[(4 - r.rotate + 12) % 6];
                            if (closestHexToMouse == aheadHex && candidates.Count == 0)
                            {
                                this.PlaceRoad(candidates, closestHexToMouse, r.rotate, false, false, r, roadType, linkToInfrastructure);
                            }
                            else
                            {
                                if (closestHexToMouse == turnPlusHex && candidates.Count == 0)
                                {
                                    this.PlaceRoad(candidates, closestHexToMouse, r.rotate + 1, true, false, r, roadType, linkToInfrastructure);
                                }
                                else
                                {
                                    if (closestHexToMouse == turnMinusHex && candidates.Count == 0)
                                    {
                                        this.PlaceRoad(candidates, closestHexToMouse, r.rotate - 1, false, true, r, roadType, linkToInfrastructure);
                                    }
                                }
                            }
                        }
                    }
                }
                // The first candidate is appended and then connected, using its new index and its
                // linked infrastructure index.
                if (candidates.Count > 0)
                {
                    this.roads.Add(candidates[0]);
                    this.ConnectRoad(this.roads.Count - 1, roads[roads.Count - 1].linkedInfrastructureIndex);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The default refresh passes true.
        /// </summary>
        public void RefreshRoads()
        {
            this.RefreshRoads(true);
        }
    }
}
