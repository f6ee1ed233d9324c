using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    /// <summary>
    /// The class holds no state of its own. Each CreateBlueprint call builds a fresh lookup and a
    /// fresh free-hex list, so separate calls do not affect each other.
    /// </summary>
    public static class BlueprintCreator
    {
        /// <summary>
        /// Each role is a pair: the chosen template and the stat value that won it. The values
        /// start at 0, so a building only takes a role when its stat is strictly positive, and a
        /// role with no qualifying building stays null. Because every comparison uses "&gt;", the
        /// first building met with the top value keeps the role when there is a tie.
        /// </summary>
        public class BuildingLookup
        {
            public Building researchLab = null; public int maxResearch = 0;
            public Building factory = null; public float maxIndustry = 0; 
            public Building farm = null; public float maxFarming = 0; 
            public Building shield = null; public int maxShieldBlock = 0; 
            public Building shipyard = null; public int shipyardTechLevel = 0; 
            public Building powerPlant = null; public int powerPlantBonus = 0; 

            public Building hospital = null; public int hospitalBonus = 0; 
            public Building barracks = null; public int barracksBonus = 0; 
            public Building police = null; public int policeBonus = 0; 

            /// <summary>
            /// For weapon roles the RPCost fields hold the research point cost of the technology
            /// that unlocked the chosen building. That cost, not the damage, decides which weapon
            /// building wins.
            /// </summary>
            public Building turret = null; public float turretDamage = 0; public int turretRPCost = 0;
            public Building missile = null; public float missileDamage = 0; public int missileRPCost = 0;
            public Building drone = null; public float droneDamage = 0; public int droneRPCost = 0;
            public Building antimissile = null; public float antiMissileChance = 0; 

            public Building housing = null; public int housingBonus = 0; 

            public Building morale = null; public int moraleBonus = 0; 

            public Building tax = null; public float taxBonus = 0; 
            public Building moneyPerK = null; public float moneyPerKBonus = 0; 
            public Building moneyPerTurn = null; public int moneyPerTurnBonus = 0; 

            public Building heatsink = null; public float heatsinkBonus = 0; 
            public Building auxForge = null; public float auxForgeBonus = 0; 
            
            public Building shipXP = null; public int shipXPBonus = 0;

            public Building sensor = null; public int sensorRange = 0; 

            public Building university = null; public int maxResearchPerK = 0; 
            public Building metalStorage = null; public int metalStoreBonus = 0; 
            public Building foodStorage = null; public int foodStoreBonus = 0; 
            public Building energyStorage = null; public int energyStoreBonus = 0; 
            /// <summary>
            /// Neither of these roles has a ranking value. The replicator is the last large
            /// building that matches its test, and the city is the last city building found.
            /// </summary>
            public Building replicator = null;
            public Building city = null;

            public BuildingLookup(Race race)
            {
                // These two lists run in parallel. techTypeVaue[i] is the research point cost of
                // the technology that unlocked buildingList[i], and both are appended in the same
                // branch so their indices stay aligned. A building unlocked by two technologies
                // appears twice, once with each cost.
                List<Building> buildingList = new List<Building>();
                List<int> techTypeVaue = new List<int>();

                for (int i = 0; i < race.technology.Count; i++)
                {
                    for (int j = 0; j < race.technology[i].buildings.Count; j++)
                    {
                        Building b = Building.Fetch(race.technology[i].buildings[j]);
                        // City buildings are kept out of every role comparison. If several
                        // technologies unlock one, the last one seen is kept, and CreateBlueprint
                        // later reads its maxPopulation.
                        if (b.city)
                        {
                            city = b;
                        }
                        else
                        {
                            buildingList.Add(b);
                            techTypeVaue.Add(race.technology[i].researchPointCost);
                        }
                    }
                }
                for (int i = 0; i < buildingList.Count; i++)
                {
                    // Buildings with a positive size compete only for the large roles in this
                    // block. Zero-size buildings compete for the small roles in the next block. A
                    // building with a negative size enters neither block.
                    if (buildingList[i].sizeInSquares > 0)
                    {
                        if (buildingList[i].shieldBlock > maxShieldBlock)
                        {
                            maxShieldBlock = buildingList[i].shieldBlock;
                            shield = buildingList[i];
                        }
                        // The shipyard is ranked by the cost of the technology that unlocked it,
                        // not by any shipyard stat.
                        if (buildingList[i].hasShipyard && techTypeVaue[i] > shipyardTechLevel)
                        {
                            shipyard = buildingList[i];
                            shipyardTechLevel = techTypeVaue[i];
                        }
                        // This test has no maximum to beat, so each later building that consumes
                        // metal and produces food replaces the earlier one.
                        if (buildingList[i].metalPerTurn < 0 && buildingList[i].foodPerTurn > 0)
                        {
                            replicator = buildingList[i];
                        }
                        // The lab excludes buildings limited to one per city, planet or system,
                        // and excludes shipyards. This matters because the Science layout places
                        // the lab in up to three slots of the same city.
                        if (buildingList[i].researchPerTurn > maxResearch && buildingList[i].sizeInSquares > 0 && !buildingList[i].onePerCity && !buildingList[i].onePerPlanet && !buildingList[i].onePerSystem && !buildingList[i].hasShipyard)
                        {
                            maxResearch = buildingList[i].researchPerTurn;
                            researchLab = buildingList[i];
                        }
                        if (buildingList[i].farmBonus > maxFarming)
                        {
                            maxFarming = buildingList[i].farmBonus;
                            farm = buildingList[i];
                        }
                        if (buildingList[i].oreRefineryBonus > maxIndustry)
                        {
                            maxIndustry = buildingList[i].oreRefineryBonus;
                            factory = buildingList[i];
                        }
                        if (buildingList[i].shipXPbonus > shipXPBonus)
                        {
                            shipXP = buildingList[i];
                            shipXPBonus = buildingList[i].shipXPbonus;
                        }
                    }
                    // Zero-size buildings are placed one per hex, so every small role below is
                    // filled from this group only.
                    if (buildingList[i].sizeInSquares == 0)
                    {
                        if (buildingList[i].baseEnergyPerTurn>powerPlantBonus)
                        {
                            powerPlant = buildingList[i];
                            powerPlantBonus = buildingList[i].baseEnergyPerTurn;
                        }
                        if (buildingList[i].globalScanRange > sensorRange)
                        {
                            sensor = buildingList[i];
                            sensorRange = buildingList[i].globalScanRange;
                        }
                        if (buildingList[i].groundCombatBonus > barracksBonus)
                        {
                            barracks = buildingList[i];
                            barracksBonus = buildingList[i].groundCombatBonus;
                        }
                        if (buildingList[i].securityIncrease > policeBonus)
                        {
                            police = buildingList[i];
                            policeBonus = buildingList[i].securityIncrease;
                        }
                        if (buildingList[i].hospitalIncrease > hospitalBonus)
                        {
                            hospital = buildingList[i];
                            hospitalBonus = buildingList[i].hospitalIncrease;
                        }
                        // The weapon is fetched with the Structure ship class. Beam weapons
                        // compete for the turret role, the four missile types for the missile
                        // role, and the two drone types for the drone role. Within each group the
                        // building from the costlier technology wins. Weapons of any other type
                        // fill no role.
                        if (buildingList[i].weaponInFleetCombat != null && buildingList[i].weaponInFleetCombat.Length > 0)
                        {
                            Weapon w = Weapon.Fetch(buildingList[i].weaponInFleetCombat, race, Ship.ShipClass.Structure);
                            if (w.type == Weapon.WeaponType.Beam && techTypeVaue[i] > turretRPCost)
                            {
                                turretRPCost = techTypeVaue[i];
                                turret = buildingList[i];
                                turretDamage = w.damage;
                            }
                            if (techTypeVaue[i] > missileRPCost && (w.type == Weapon.WeaponType.DumbMissile || w.type == Weapon.WeaponType.DumbTrackerMissile || w.type == Weapon.WeaponType.SmartMissile || w.type == Weapon.WeaponType.SmartTrackerMissile))
                            {
                                missileRPCost = techTypeVaue[i];
                                missile = buildingList[i];
                                missileDamage = w.damage;
                            }
                            if (techTypeVaue[i] > droneRPCost && (w.type == Weapon.WeaponType.Drone || w.type == Weapon.WeaponType.DroneHeavy)) {
                                droneRPCost = techTypeVaue[i];
                                drone = buildingList[i];
                            }
                        }
                        if (buildingList[i].chanceOfDestroyBomb > antiMissileChance)
                        {
                            antimissile = buildingList[i];
                            antiMissileChance = buildingList[i].chanceOfDestroyBomb;
                        }
                        // Housing must not change metal per turn. auxForge is also ranked on
                        // maxPopulation but only needs positive population growth, so one building
                        // can hold both roles.
                        if (buildingList[i].maxPopulation > housingBonus && buildingList[i].metalPerTurn == 0)
                        {
                            housing = buildingList[i];
                            housingBonus = buildingList[i].maxPopulation;
                        }
                        if (buildingList[i].maxPopulation > auxForgeBonus && buildingList[i].populationGrowthPerTurn > 0)
                        {
                            auxForge = buildingList[i];
                            auxForgeBonus = buildingList[i].maxPopulation;
                        }
                        if (buildingList[i].taxMultiplier > taxBonus)
                        {
                            tax = buildingList[i];
                            taxBonus = buildingList[i].taxMultiplier;
                        }
                        if (buildingList[i].moneyPerThousandPop > moneyPerKBonus)
                        {
                            moneyPerK = buildingList[i];
                            moneyPerKBonus = buildingList[i].moneyPerThousandPop;
                        }
                        if (buildingList[i].moneyPerTurn > moneyPerTurnBonus)
                        {
                            moneyPerTurn = buildingList[i];
                            moneyPerTurnBonus = buildingList[i].moneyPerTurn;
                        }
                        if (buildingList[i].researchPercentageBonus > heatsinkBonus)
                        {
                            heatsink = buildingList[i];
                            heatsinkBonus = buildingList[i].researchPercentageBonus;
                        }
                        if (buildingList[i].metalStorage > metalStoreBonus)
                        {
                            metalStorage = buildingList[i];
                            metalStoreBonus = buildingList[i].metalStorage;
                        }
                        // Buildings with any farm bonus are excluded here. The farm role and the
                        // food storage role therefore never share a building.
                        if (buildingList[i].foodStorage > foodStoreBonus && buildingList[i].farmBonus == 0)
                        {
                            foodStorage = buildingList[i];
                            foodStoreBonus = buildingList[i].foodStorage;
                        }
                        if (buildingList[i].energyStorage > energyStoreBonus)
                        {
                            energyStorage = buildingList[i];
                            energyStoreBonus = buildingList[i].energyStorage;
                        }
                        if (buildingList[i].moraleIncrease > moraleBonus)
                        {
                            morale = buildingList[i];
                            moraleBonus = buildingList[i].moraleIncrease;
                        }
                        // The university is picked on research per thousand population, separately
                        // from the research lab's flat researchPerTurn.
                        if (buildingList[i].researchPerK > maxResearchPerK)
                        {
                            university = buildingList[i];
                            maxResearchPerK = buildingList[i].researchPerK;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each value selects a name and a layout branch in CreateBlueprint. The Military variants
        /// use their plain layout when the race has no shield building.
        /// </summary>
        public enum BlueprintType
        {
            Science, Industry, Farming,
            MilitaryScience, MilitaryIndustry, MilitaryFarming, PureMilitary,
            Shipyard, Residential, MilitaryResidential, MilitaryShipyard,
            NewPlanet, Capitol, Tutorial
        }
        /// <summary>
        /// Returns a new blueprint whose building list holds cloned, hex-placed copies of lookup
        /// templates, each given its position in the build order. Placement stops silently once no
        /// free hexes remain, so buildings placed earlier in this method take priority over later
        /// ones.
        /// </summary>
        public static ColonyBlueprint CreateBlueprint(BlueprintType type, Race race)
        {
            // Robotic races never get a farming layout. Both farming types become plain Industry,
            // so a shielded farming request also loses its shield slot.
            if (race.archetype == Race.Archetype.Robotic && (type==BlueprintType.Farming || type == BlueprintType.MilitaryFarming))
            {
                type = BlueprintType.Industry;
            }
            // With a fixed seed the random sequence is the same on every call. The only use is
            // picking weapon buildings, so the same race and type always get the same weapons.
            Random rand = new Random(50184957);
            // "Blueprint" is kept when no branch matches. Tutorial uses the same name as Capitol
            // but gets its own layout further down.
            string name = "Blueprint";
         
            if (type == BlueprintType.Farming)
            {
                name = "Farming City";
            }
            else if (type == BlueprintType.Industry)
            {
                name = "Industrial City";
            }
            else if (type == BlueprintType.MilitaryFarming)
            {
                name = "Farming City (Shielded)";
            }
            else if (type == BlueprintType.MilitaryIndustry)
            {
                name = "Industrial City (Shielded)";
            }
            else if (type == BlueprintType.MilitaryScience)
            {
                name = "Research City (Shielded)";
            }
            else if (type == BlueprintType.PureMilitary)
            {
                name = "Military City";
            }
            else if (type == BlueprintType.Science)
            {
                name = "Research City";
            }
            else if (type == BlueprintType.Shipyard)
            {
                name = "Starbase City";
            }
            else if (type == BlueprintType.MilitaryShipyard)
            {
                name = "Starbase City (Shielded)";
            }
            else if (type == BlueprintType.Residential)
            {
                name = "Residential City";
            }
            else if (type == BlueprintType.MilitaryResidential)
            {
                name = "Residential City (Shielded)";
            }
            else if (type == BlueprintType.NewPlanet)
            {
                name = "First City on New Planet";
            }
            else if (type == BlueprintType.Capitol)
            {
                name = "Capital City on Homeworld";
            }
            else if (type == BlueprintType.Tutorial)
            {
                name = "Capital City on Homeworld";
            }
            ColonyBlueprint blueprint = new ColonyBlueprint(name);
            List<Building> listOfBuildings = new List<Building>();
            blueprint.autoGenerated = true;

            // The lookup is rebuilt on each call from the race's current technology list.
            BuildingLookup buildingLookup = new BuildingLookup(race);

            // With no shield building, each Military type falls through to its unshielded layout
            // branch below, because those branch conditions test shield == null.
            if (buildingLookup.shield == null)
            {
                //set back to unshielded types.
                if (type == BlueprintType.MilitaryFarming)
                {
                    name = "Farming City";
                }
                else if (type == BlueprintType.MilitaryIndustry)
                {
                    name = "Industrial City";
                }
                else if (type == BlueprintType.MilitaryScience)
                {
                    name = "Research City";
                }
                else if (type == BlueprintType.MilitaryShipyard)
                {
                    name = "Starbase City";
                }
                else if (type == BlueprintType.MilitaryResidential)
                {
                    name = "Residential City";
                }
            }
            // With no shipyard building, the Shipyard branch below still runs but passes a null
            // first slot. That slot's hexes are then added to the free list instead of holding a
            // shipyard.
            if (buildingLookup.shipyard == null && type == BlueprintType.Shipyard)
            {
                name = "Industrial City";
            }
            //build list of valid hexes
            List<int> validHexes = new List<int>();
            // These eight indices are the only free hexes until AddLargeBuildings appends the
            // hexes of unused slots. NextInt hands them out in this order.
            validHexes.Add(43);
            validHexes.Add(46);
            validHexes.Add(56);
            validHexes.Add(60);
            validHexes.Add(108);
            validHexes.Add(112);
            validHexes.Add(121);
            validHexes.Add(124);

            // This counts the weapon buildings placed in the loop further down. Only the
            // PureMilitary branch sets it above zero.
            int militaryBonus = 0;
            // These utility buildings are placed before any large slot frees hexes, so they
            // compete for the eight starting hexes in this order. A robotic race that qualifies
            // for every block makes more than eight requests, and the later ones receive -1 and
            // are skipped.
            if (buildingLookup.police != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.police, NextInt(validHexes));
            }
            if (buildingLookup.moneyPerK != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.moneyPerK, NextInt(validHexes));
            }
            if (buildingLookup.moneyPerTurn != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.moneyPerTurn, NextInt(validHexes));
            }
            if (buildingLookup.heatsink != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.heatsink, NextInt(validHexes));
            }
            if (buildingLookup.auxForge != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.auxForge, NextInt(validHexes));
            }
            if (race.archetype != Race.Archetype.Robotic && buildingLookup.hospital != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.hospital, NextInt(validHexes));
            }
            // This barracks is added only for warlords or governments in the Military group. A
            // further barracks is added for every type after the housing step.
            if ((race.warlord || Race.Leader.govs[PlanetAI.PlanetAIPersonality.Military].Contains(race.leader.governmentType)) && buildingLookup.barracks != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.barracks, NextInt(validHexes));
            }
            // A government in the Intelligent group gets a university in any layout. Otherwise
            // only the two residential types get one, so at most one university is placed here.
            if (Race.Leader.govs[PlanetAI.PlanetAIPersonality.Intelligent].Contains(race.leader.governmentType) && buildingLookup.university != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.university, NextInt(validHexes));
            }
            else if ((type == BlueprintType.MilitaryResidential || type == BlueprintType.Residential) && buildingLookup.university != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.university, NextInt(validHexes));
            }
            if (race.archetype == Race.Archetype.Robotic && buildingLookup.morale != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.morale, NextInt(validHexes));
            }
            // This block and the next are identical, so a robotic race gets two food storage
            // buildings at this point.
            if (race.archetype == Race.Archetype.Robotic && buildingLookup.foodStorage != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
            }
            if (race.archetype == Race.Archetype.Robotic && buildingLookup.foodStorage != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
            }
            // Only the replicator slot is used here. The other three slots are null, so their
            // hexes are freed. Sort puts all free hexes in ascending order, so the fixed run of 4
            // food, 6 energy and 9 metal storage buildings fills the lowest indices first. The
            // advanced colony module requests the same run a second time, and requests beyond the
            // free hexes are dropped.
            if (type == BlueprintType.NewPlanet)
            {
                AddLargeBuildings(listOfBuildings, buildingLookup.replicator, null, null, null, validHexes);
                validHexes.Sort();
                AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                if (race.enableAdvancedColonyModule)
                 {
                    AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.foodStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                    AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                }
            }
            else if (type == BlueprintType.Capitol)
            {
                // This layout places two research labs and a farm, and the fourth slot is freed.
                // After sorting, two energy storage and eight metal storage buildings take the
                // lowest free hexes.
                AddLargeBuildings(listOfBuildings, buildingLookup.researchLab, buildingLookup.researchLab, buildingLookup.farm, null, validHexes);
                validHexes.Sort();
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
            }
            else if (type == BlueprintType.Tutorial)
            {
                // Unlike Capitol, the second slot is also null here. Its hexes join the free list,
                // and the same ten storage buildings follow.
                AddLargeBuildings(listOfBuildings, buildingLookup.researchLab, null, buildingLookup.farm, null, validHexes);
                validHexes.Sort();
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.energyStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
                AddSmallBuilding(listOfBuildings, buildingLookup.metalStorage, NextInt(validHexes));
            }
            else if (type == BlueprintType.Science || (type == BlueprintType.MilitaryScience && buildingLookup.shield == null))
            {
                // These branches do not sort the free list. Hexes freed by an unused slot stay
                // behind any starting hexes that are left, in slot order.
                AddLargeBuildings(listOfBuildings, buildingLookup.researchLab, buildingLookup.researchLab, buildingLookup.researchLab, null, validHexes);
            }
            else if (type == BlueprintType.Industry|| (type == BlueprintType.MilitaryIndustry && buildingLookup.shield == null))
            {
                // The fourth slot gets metal storage. If that template has size 0,
                // AddLargeBuilding fills the slot's hexes and its centre with storage copies
                // instead of freeing them.
                AddLargeBuildings(listOfBuildings, buildingLookup.factory, buildingLookup.factory, buildingLookup.factory, buildingLookup.metalStorage, validHexes);
            }
            else if (type == BlueprintType.Farming || (type == BlueprintType.MilitaryFarming && buildingLookup.shield == null))
            {
                AddLargeBuildings(listOfBuildings, buildingLookup.farm, buildingLookup.farm, buildingLookup.farm, buildingLookup.farm, validHexes);
            }
            else if (type == BlueprintType.MilitaryScience && buildingLookup.shield != null)
            {
                // In the shielded variants the shield takes the first slot, leaving one slot fewer
                // for production than the unshielded layout.
                AddLargeBuildings(listOfBuildings, buildingLookup.shield, buildingLookup.researchLab, buildingLookup.researchLab, null, validHexes);
            }
            else if (type == BlueprintType.MilitaryIndustry && buildingLookup.shield != null)
            {
                AddLargeBuildings(listOfBuildings, buildingLookup.shield, buildingLookup.factory, buildingLookup.factory, null, validHexes);
            }
            else if (type == BlueprintType.MilitaryFarming && buildingLookup.shield != null)
            {
                AddLargeBuildings(listOfBuildings, buildingLookup.shield, buildingLookup.farm, buildingLookup.farm, buildingLookup.farm, validHexes);
            }
            else if (type == BlueprintType.Shipyard || (type == BlueprintType.MilitaryShipyard && buildingLookup.shield == null))
            {
                // The second slot stays empty and is freed. The third slot holds the ship XP
                // building when the race has one, and a factory otherwise.
                if (buildingLookup.shipXP == null)
                {
                    AddLargeBuildings(listOfBuildings, buildingLookup.shipyard, null, buildingLookup.factory, null, validHexes);
                }
                else
                {
                    AddLargeBuildings(listOfBuildings, buildingLookup.shipyard, null, buildingLookup.shipXP, null, validHexes);
                }
                // The sensor takes the next free hex, which may be one just freed by the empty
                // second slot.
                if (buildingLookup.sensor != null) {
                    AddSmallBuilding(listOfBuildings, buildingLookup.sensor, NextInt(validHexes));
                }
            }
            else if (type == BlueprintType.MilitaryShipyard && buildingLookup.shield != null)
            {
                if (buildingLookup.shipXP == null)
                {
                    AddLargeBuildings(listOfBuildings, buildingLookup.shipyard, buildingLookup.shield, buildingLookup.factory, null, validHexes);
                }
                else
                {
                    AddLargeBuildings(listOfBuildings, buildingLookup.shipyard, buildingLookup.shield, buildingLookup.shipXP, null, validHexes);
                }
                if (buildingLookup.sensor != null)
                {
                    AddSmallBuilding(listOfBuildings, buildingLookup.sensor, NextInt(validHexes));
                }
            }
            else if (type == BlueprintType.PureMilitary)
            {
                // Ten weapon buildings are requested, or 15 when there is no shield. Without a
                // shield all four slots are freed, which leaves more hexes for weapons.
                militaryBonus = 10;
                if (buildingLookup.shield == null)
                {
                    militaryBonus = militaryBonus + 5;
                }
                AddLargeBuildings(listOfBuildings, buildingLookup.shield, null, null, null, validHexes);
            }
            else if (type == BlueprintType.Residential || type == BlueprintType.MilitaryResidential)
            {
                // The residential layouts use only a farm slot, plus a shield slot when shielded.
                // The remaining slots are freed for housing.
                if (type == BlueprintType.MilitaryResidential && buildingLookup.shield != null)
                {
                    AddLargeBuildings(listOfBuildings, buildingLookup.farm, buildingLookup.shield, null, null, validHexes);

                }
                else
                {
                    AddLargeBuildings(listOfBuildings, buildingLookup.farm, null, null, null, validHexes);

                }
            }

            //calculate how many buildings we need
            float populationNeeded = System.Math.Max(0, race.infrastructurePopulationMaintenance * 6 - buildingLookup.city.maxPopulation);

            // populationNeeded is six times the race's infrastructure maintenance minus the city's
            // own capacity, floored at 0. For example, maintenance 1000 and city capacity 4000
            // give 6000 − 4000 = 2000, and housing of 600 then gives ceil(3.33) = 4 housing
            // buildings. The residential types skip this count because they size their housing in
            // their own loop further down.
            int housing = 0;
            if (buildingLookup.housing != null && type != BlueprintType.MilitaryResidential && type != BlueprintType.Residential)
            {
                float floatResult = (float)populationNeeded / buildingLookup.housing.maxPopulation;
                housing = System.Math.Max(0, (int)System.Math.Ceiling((double)floatResult));
            }
            // The starting health and security levels are one hospital's or one police building's
            // bonus plus the race's global increase.
            int currentHealth = buildingLookup.hospitalBonus;
            currentHealth = currentHealth + race.healthIncreaseGlobal;
            int currentPolice = buildingLookup.policeBonus;
            currentPolice = currentPolice + race.securityIncreaseGlobal;

            // For example, maintenance 1000 and a starting health of 10 give 6000/2000 − 10/10 =
            // 2. That becomes ceil(2/10) = 1 hospital below. Any positive shortfall up to 10
            // yields one building.
            float needHealth = System.Math.Max(0, (race.infrastructurePopulationMaintenance*6f / 2000f) - currentHealth / 10f);
            float needPolice = System.Math.Max(0, (race.infrastructurePopulationMaintenance*6f / 2000f) - currentPolice / 10f);
            int police = 0;
            int hospital = 0;

            if (buildingLookup.hospital != null && type != BlueprintType.MilitaryResidential && type != BlueprintType.Residential)
            {
                hospital = System.Math.Max(0, (int)System.Math.Ceiling((double)(needHealth / 10f)));
            }
            if (buildingLookup.police != null && type != BlueprintType.MilitaryResidential && type != BlueprintType.Residential)
            {
                police = System.Math.Max(0, (int)System.Math.Ceiling((double)(needPolice / 10f)));
            }

            // Housing is placed before hospitals, and hospitals before police. If hexes run short,
            // police are the first to be dropped.
            for (int i = 0; i < housing; i++)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.housing, NextInt(validHexes));
            }
            for (int i = 0; i < hospital; i++)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.hospital, NextInt(validHexes));
            }
            for (int i = 0; i < police; i++)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.police, NextInt(validHexes));
            }
            // Every type gets one barracks and one anti-missile building when the race has them.
            // These are placed after the housing, health and police requests.
            if (buildingLookup.barracks != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.barracks, NextInt(validHexes));
            }
            if (buildingLookup.antimissile != null)
            {
                AddSmallBuilding(listOfBuildings, buildingLookup.antimissile, NextInt(validHexes));
            }

            for (int i = 0; i < militaryBonus; i++)
            {
                // The list is weighted 3:2:1. With all three weapon types available there are six
                // entries, so each pick is a turret with probability 3/6. The list is rebuilt on
                // each pass but never changes between passes.
                List<Building> buildingOptions = new List<Building>();
                if (buildingLookup.turret != null)
                {
                    buildingOptions.Add(buildingLookup.turret);
                    buildingOptions.Add(buildingLookup.turret);
                    buildingOptions.Add(buildingLookup.turret);
                }
                if (buildingLookup.missile!=null)
                {
                    buildingOptions.Add(buildingLookup.missile);
                    buildingOptions.Add(buildingLookup.missile);
                }
                if (buildingLookup.drone != null)
                {
                    buildingOptions.Add(buildingLookup.drone);
                }
                // With no weapon building at all, these passes place nothing.
                if (buildingOptions.Count > 0)
                {
                    AddSmallBuilding(listOfBuildings, buildingOptions[rand.Next(0, buildingOptions.Count)], NextInt(validHexes));
                }
            }

            // Energy producers have positive baseEnergyPerTurn and lower this sum, while consumers
            // raise it. One more unit is added for each hex still free at this point, before the
            // storage and residential fills use those hexes.
            int sumCityPower = 0;
            for (int i = 0; i < listOfBuildings.Count; i++)
            {
                sumCityPower = sumCityPower - listOfBuildings[i].baseEnergyPerTurn;
            }
            sumCityPower = sumCityPower + validHexes.Count;

            // For example, an extra energy cost of 0 gives rawCost 15, or 10 with any transport
            // technology. Aquatic races use 5 regardless of the other terms.
            int rawCost = race.infrastructureAdditionalEnergyCost + 15;
            if (race.enableRailway || race.enableUnderGroundTunnels || race.enableGroundTeleporters)
            {
                rawCost = rawCost - 5;
            }
            if (race.archetype == Race.Archetype.Aquatic)
            {
                rawCost = 5;
            }
            // With those values, maintenance is 15·5 − 100 = −25, or 10·5 − 100 = −50, or −75 for
            // aquatic races. This offset is added to the power sum, so a lower rawCost means fewer
            // power plants.
            int maintenanceCost = rawCost * 5 - 100;
            int powerNeeded = sumCityPower + maintenanceCost;
            if (powerNeeded > 0)
            {
                // The division is done in float before rounding up. For example, powerNeeded 30
                // with a plant bonus of 12 gives 2.5, which rounds up to 3 plants.
                int numOfPowerPlants = (int)System.Math.Ceiling((float)(powerNeeded / (float)buildingLookup.powerPlantBonus));
                for (int i = 0; i < numOfPowerPlants; i++)
                {
                    AddSmallBuilding(listOfBuildings, buildingLookup.powerPlant, NextInt(validHexes));
                }
            }

            if ((type == BlueprintType.Residential || type == BlueprintType.MilitaryResidential) && buildingLookup.housing != null)
            {
                // For the residential fill, capacity starts at the city's own maxPopulation.
                // Health and security start from one hospital's or police building's bonus plus
                // the race's global increase.
                int maxPop = buildingLookup.city.maxPopulation;
                int maxHealth = buildingLookup.hospitalBonus;
                maxHealth = maxHealth + race.healthIncreaseGlobal;
                int maxPolice = buildingLookup.policeBonus;
                maxPolice = maxPolice + race.securityIncreaseGlobal;

                int happiness = 0;
                // distance limits the fill to the number of hexes free at this point. Each
                // placement uses one of them, so the while loop always ends.
                int distance = validHexes.Count;

                // Robotic races get no tax building. For others it takes the first remaining hex.
                if (buildingLookup.tax != null && race.archetype != Race.Archetype.Robotic)
                {
                    AddSmallBuilding(listOfBuildings, buildingLookup.tax, NextInt(validHexes));
                    distance--;
                }
                while (distance > 0 && validHexes.Count > 0)
                {
                    // A hospital is added while health is below capacity/200, using integer
                    // division. For example, capacity 4000 needs 20, so health 15 gets another
                    // hospital. Police are checked the same way, and housing is added only when
                    // both are met. Each building placed raises the matching counter.
                    if (race.archetype != Race.Archetype.Robotic && maxHealth - maxPop / 200 < 0 && buildingLookup.hospital != null)
                    {
                        AddSmallBuilding(listOfBuildings, buildingLookup.hospital, NextInt(validHexes));
                        maxHealth = maxHealth + buildingLookup.hospitalBonus;
                        distance--;
                    }
                    else if (buildingLookup.police != null && maxPolice - maxPop / 200 < 0)
                    {
                        AddSmallBuilding(listOfBuildings, buildingLookup.police, NextInt(validHexes));
                        maxPolice = maxPolice + buildingLookup.policeBonus;
                        distance--;
                    }
                    else
                    {
                        AddSmallBuilding(listOfBuildings, buildingLookup.housing, NextInt(validHexes));
                        maxPop = maxPop + buildingLookup.housingBonus;
                        distance--;
                    }
                }
                // These two final checks compare health and security against the full capacity,
                // not capacity/200. Each adds at most one building, and only if a hex is still
                // free.
                if (race.archetype != Race.Archetype.Robotic && maxHealth - maxPop < 0 && buildingLookup.hospital != null)
                {
                    AddSmallBuilding(listOfBuildings, buildingLookup.hospital, NextInt(validHexes));
                    maxHealth = maxHealth + buildingLookup.hospitalBonus;
                }
                if (maxPolice - maxPop < 0 && buildingLookup.police!=null)
                {
                    AddSmallBuilding(listOfBuildings, buildingLookup.police, NextInt(validHexes));
                    maxPolice = maxPolice + buildingLookup.policeBonus;
                }
            }

            // count is the number of hexes still free. The storage loop below requests that many
            // placements, which fills every one of them.
            int count = validHexes.Count;

            List<Building> prodEfficiency = new List<Building>();
            // The names buildings, power and science hold the metal, energy and food storage
            // templates, in that order.
            Building buildings = buildingLookup.metalStorage;
            Building power = buildingLookup.energyStorage;
            Building science = buildingLookup.foodStorage;

            // Capitol, NewPlanet and Tutorial add nothing to the list, so their leftover hexes
            // stay empty.
            if (type == BlueprintType.Capitol)
            {
                //nothing needed
            }
            if (type == BlueprintType.Farming)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
                prodEfficiency.Add(science);
            }
            if (type == BlueprintType.Industry)
            {
                prodEfficiency.Add(buildings);
            }
            if (type == BlueprintType.MilitaryFarming)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
                prodEfficiency.Add(power);
            }
            if (type == BlueprintType.MilitaryIndustry)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
            }
            if (type == BlueprintType.MilitaryResidential)
            {
                prodEfficiency.Add(science);
                prodEfficiency.Add(power);
                prodEfficiency.Add(power);
            }
            if (type == BlueprintType.MilitaryScience)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
                prodEfficiency.Add(power);
            }
            if (type == BlueprintType.MilitaryShipyard)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
            }
            if (type == BlueprintType.NewPlanet)
            {
                //nothing needed
            }
            if (type == BlueprintType.PureMilitary)
            {
                prodEfficiency.Add(power);
            }
            if (type == BlueprintType.Residential)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
                prodEfficiency.Add(science);
            }
            if (type == BlueprintType.Science)
            {
                prodEfficiency.Add(buildings);
                prodEfficiency.Add(power);
                prodEfficiency.Add(science);
            }
            if (type == BlueprintType.Shipyard)
            {
                prodEfficiency.Add(buildings);
            }
            if (prodEfficiency.Count > 0)
            {
                // Storage buildings are placed round-robin. For Science with 7 free hexes the
                // order is metal, energy, food, metal, energy, food, metal.
                for (int i = 0; i < count; i++)
                {
                    AddSmallBuilding(listOfBuildings, prodEfficiency[i % prodEfficiency.Count], NextInt(validHexes));
                }
            }

            //move buildings before those that consume space.
            List<Building> remainingBuildings = new List<Building>();
            // Each pass moves matching buildings into remainingBuildings in their current order,
            // and i-- keeps the index on the element that slides into the removed slot. The
            // priority is energy producers, then security, then hospitals, then zero-size
            // buildings, then everything else. A building goes into the first group it matches, so
            // it appears exactly once.
            for (int i = 0; i < listOfBuildings.Count; i++)
            {
                if (listOfBuildings[i].baseEnergyPerTurn > 0)
                {
                    remainingBuildings.Add(listOfBuildings[i]);
                    listOfBuildings.RemoveAt(i--);
                }
            }
            for (int i = 0; i < listOfBuildings.Count; i++)
            {
                if (listOfBuildings[i].securityIncrease > 0)
                {
                    remainingBuildings.Add(listOfBuildings[i]);
                    listOfBuildings.RemoveAt(i--);
                }
            }
            for (int i = 0; i < listOfBuildings.Count; i++)
            {
                if (listOfBuildings[i].hospitalIncrease > 0)
                {
                    remainingBuildings.Add(listOfBuildings[i]);
                    listOfBuildings.RemoveAt(i--);
                }
            }
            for (int i = 0; i < listOfBuildings.Count; i++)
            {
                if (listOfBuildings[i].sizeInSquares == 0)
                {
                    remainingBuildings.Add(listOfBuildings[i]);
                    listOfBuildings.RemoveAt(i--);
                }
            }
            // Every building left after the filtered passes is moved here, so listOfBuildings
            // always ends empty.
            for (int i = 0; i < listOfBuildings.Count; i++)
            {
                remainingBuildings.Add(listOfBuildings[i]);
                listOfBuildings.RemoveAt(i--);
            }
            for (int i = 0; i < remainingBuildings.Count; i++)
            {
                // buildOrder is simply each building's position after the reordering.
                remainingBuildings[i].buildOrder = i;
            }

            blueprint.SetBuildingList(remainingBuildings);

            return blueprint;
        }




            /// <summary>
            /// Removes and returns the first free hex, or returns -1 when none remain. Callers pass
            /// the result straight to AddSmallBuilding, which ignores -1, so requests beyond the
            /// free hexes are silently dropped.
            /// </summary>
            public static int NextInt(List<int> intList)
        {
            if (intList.Count == 0)
            {
                return -1;
            }
            int temp = intList[0];
            intList.RemoveAt(0);
            return temp;
        }

        /// <summary>
        /// A clone is placed so each placement carries its own hexIndex. The lookup template itself
        /// is never modified.
        /// </summary>
        static private void AddSmallBuilding(List<Building> buildingList, Building building, int hexLocation)
        {
            if (hexLocation == -1)
            {
                return;
            }
            Building b = building.Clone();
            b.hexIndex = hexLocation;
            buildingList.Add(b);
        }
        /// <summary>
        /// The four slots have fixed centre hexes: 58, 82, 86 and 110. A null argument leaves that
        /// slot's hexes free for later small buildings.
        /// </summary>
        static private void AddLargeBuildings(List<Building> buildingList, Building largeBuilding1, Building largeBuilding2, Building largeBuilding3, Building largeBuilding4, List<int> listOfValidHexes)
        {
            AddLargeBuilding(buildingList, largeBuilding1, listOfValidHexes, 58);
            AddLargeBuilding(buildingList, largeBuilding2, listOfValidHexes, 82);
            AddLargeBuilding(buildingList, largeBuilding3, listOfValidHexes, 86);
            AddLargeBuilding(buildingList, largeBuilding4, listOfValidHexes, 110);
        }
        /// <summary>
        /// A building of size 1 occupies only the centre hex. A zero-size building is copied onto
        /// every hex Shared.HexList returns for that centre, and onto the centre itself. In any
        /// other case, including null, those hexes and the centre are added to the free list.
        /// </summary>
        static private void AddLargeBuilding(List<Building> buildingList, Building largeBuilding1, List<int> listOfValidHexes, int number)
        {
            if (largeBuilding1 != null && largeBuilding1.sizeInSquares == 1)
            {
                Building b = largeBuilding1.Clone();
                b.hexIndex = number;
                buildingList.Add(b);
            }
            else
            {
                int[] largeBuildingCircle = Shared.HexList(number, 13, 13, false);
                if (largeBuilding1 != null && largeBuilding1.sizeInSquares == 0)
                {
                    for (int i = 0; i < largeBuildingCircle.Length; i++)
                    {
                        AddSmallBuilding(buildingList, largeBuilding1, largeBuildingCircle[i]);
                    }
                    AddSmallBuilding(buildingList, largeBuilding1, number);
                }
                else
                {
                    // Freed hexes are appended after any still unused, so NextInt only reaches
                    // them once the earlier free hexes are used, unless the caller sorts the list.
                    listOfValidHexes.AddRange(largeBuildingCircle);
                    listOfValidHexes.Add(number);
                }
            }
        }
    }
}
