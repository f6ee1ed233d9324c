/*
 * Rebuilds a snapshot of counts about the player's race, homeworld, fleets and galaxy from the
 * global Level state, so other code can read them as plain fields. Update does nothing until the
 * galaxy is generated. After that, it runs a fixed series of separate scans over mission stages,
 * races, stars and their planets, fleets and their ships, trade routes and diplomacy. Each counter
 * that Update writes is reset to zero just before it is recounted, so counters reflect only the
 * state at the last call and never accumulate across calls. The player is found through
 * Level.myRace, used as an index into Level.races, and through that race's number when planet,
 * fleet or route owners are compared.
 */
using System.Collections.Generic;

namespace Predestination
{
    /// <summary>
    /// The counters are plain ints. Yes/no values such as researchPicked, homeworldHasLeader and
    /// revenantsDecloaked are stored as 0 or 1 rather than bool.
    /// </summary>
    public class GameStatistics
    {
        /// <summary>
        /// Reassigned on every Update from Level.races at index Level.myRace.
        /// </summary>
        public Race myRace;
        /// <summary>
        /// Looked up on every Update, using myRace.homeSystem as an index into galaxy.stars and
        /// homePlanet as an index into that star's planets.
        /// </summary>
        public Planet myHomeworld;
        /// <summary>
        /// Sum of the staff value of each staffed homeworld building, not a count of buildings. For
        /// example, two staffed buildings needing 3 and 5 staff give 8.
        /// </summary>
        public int homeworldJobsCreated;
        public int homeworldPowerPlantsBuilt;
        public int homeworldRefineriesBuilt;
        public int homeworldFarmsBuilt;
        public int homeworldArtifactExcavationsBuilt;
        public int homeworldShipyardBuilt;
        public int homeworldBroadcastersBuilt;
        public int homeworldFossilFuelPelletsBuilt;
        public int homeworldResearchLabsBuilt;
        public int homeworldByteCoinMinerBuilt;
        public int homeworldPoliceBuilt;
        /// <summary>
        /// Number of active mission stages, whether or not their objectives are finished.
        /// </summary>
        public int howManyUncompletedActiveMissionsLeft;
        /// <summary>
        /// Objectives inside active stages that are neither completed nor optional.
        /// </summary>
        public int howManyUncompletedActiveObjectivesLeft;
        /// <summary>
        /// Raised by both the homeworld deposit scan and the galaxy-wide deposit scan in Update. A
        /// visible, known special deposit on the homeworld therefore adds 2 to it.
        /// </summary>
        public int homeworldFoundRareResource;
        public int shipyardsBuiltTotal;
        public int homeworldPopulation;
        public int homeworldColonies;
        public int homeworldInfrastructureCount;
        public int shipsBuilt;
        public int exploredStarSystems;
        /// <summary>
        /// Copied from the player's taxFromGDP.
        /// </summary>
        public int taxRateCitizen;
        /// <summary>
        /// 1 when the player's race has a current research project, otherwise 0.
        /// </summary>
        public int researchPicked;
        public int turn;
        public int shipsDesigned;
        /// <summary>
        /// Summed over every race, not just the player's, less each race's
        /// MinusRevenantAttackSurvival technology stat.
        /// </summary>
        public int revenantAttacksSurvived;
        public int revenantsCaptured;
        public int numRevenantTechs;
        public int numBattleships;
        public int planetsDestroyed;
        public int firedStellarConverter;
        public int firedStasisField;
        public int firedSubspaceTeleporter;
        public int homeworldGroundCannons;
        /// <summary>
        /// Copy of the galaxy's revenantAttackCounter.
        /// </summary>
        public int nextRift;
        /// <summary>
        /// Ranges from 0 to 5, one for each of the homeworld's five forge flags that is active.
        /// </summary>
        public int homeworldActivatedForgePatches;
        private int ftlShipsBuilt;
        private int oreDepositsCaptured;
        private int colonyShipsBuilt;
        private int warShipsBuilt;
        private int planetsOwned;
        private int orbitalTelescopesBuilt;
        private int planetsBombedIntoOblivion;
        private int starsOwned;
        private int planetsCaptured;
        private int planetsTerraformed;
        private int tradeRoutesCreated;
        private int tradeRoutesInterSystem;
        private int homeworldAncientRuinsFound;
        private int metAlienRaces;
        private int race1Favour;
        private int starsCoOwned;
        private int groundCannonsBuilt;
        private int commandPoints;
        private int cruisersBuilt;
        private int commandPointsUsed;
        private int homeworldHasLeader;
        private int atWar;
        private int bombersBuilt;
        private int ancientRuinsFound;
        private int surveyShipsBuilt;
        private int troopShipsBuilt;
        private int numberOfTroopShips;
        private int planetsColonisedArid;
        private int planetsColonisedBarren;
        private int planetsColonisedDesert;
        private int planetsColonisedIce;
        private int planetsColonisedMolten;
        private int planetsColonisedOcean;
        private int planetsColonisedRevenant;
        private int planetsColonisedSwamp;
        private int planetsColonisedTerran;
        private int planetsColonisedToxic;
        private int planetsColonisedTundra;
        private int gravitonProbesBuilt;
        /// <summary>
        /// After Update this refers to the same list object as Level.races.
        /// </summary>
        private List<Race> races;
        private int racesExtinct;
        private int racesMadeExtinctByMe;
        private int revenantsDecloaked;
        private int gravitonProbes;
        private int revenantTech;
        /// <summary>
        /// Kept between calls. It is set only when revenants exist with non-negative home indices,
        /// or is filled once with a new empty Planet if it is still null.
        /// </summary>
        private Planet revenantHomeworld;
        private int spiesInstalled;
        private int planetLeadersAssigned;
        private int shipCaptainsAssigned;
        private int totalFoodProduction;
        private int propagandaTransmittersBuilt;
        private int battleshipsBuilt;
        /// <summary>
        /// One entry per race in Level.races: 1 where the player holds an Alliance treaty with that
        /// race, otherwise 0. It is reallocated on every Update so its length follows the race
        /// count.
        /// </summary>
        private int[] allianceWithRace;
        /// <summary>
        /// Counts modules, not money: each module on the player's ships with the MoneyPerTurn
        /// passive effect adds 1.
        /// </summary>
        private int myShipModulesMoneyPerTurn;

        /// <summary>
        /// Leaves every field at its default. The values only mean something once Update has run
        /// after galaxy generation.
        /// </summary>
        public GameStatistics()
        {
            
        }
        /// <summary>
        /// Calling Update twice on an unchanged game gives the same values, because each block
        /// zeroes its own counters before scanning.
        /// </summary>
        public void Update()
        {
            // Returning here leaves every field at its value from the last completed call, or at
            // its default if no call has completed.
            if(Level.galaxy.generated != true)
            {
                return;
            }
            
            turn = Level.turn;
            homeworldFoundRareResource = 0;
            howManyUncompletedActiveMissionsLeft = 0;
            howManyUncompletedActiveObjectivesLeft = 0;

            // An active stage adds 1 by itself, and each of its objectives adds 1 when it is
            // neither completed nor optional. For example, one active stage with three objectives,
            // one completed and one optional, gives 1 stage and 1 objective left.
            for(int i = 0; i < Level.singleplayerMission.stages.Count; i++)
            {
                if(Level.singleplayerMission.stages[i].active == true)
                {
                    howManyUncompletedActiveMissionsLeft++;
                    for(int j = 0; j < Level.singleplayerMission.stages[i].objectives.Count; j++)
                    {
                        if(Level.singleplayerMission.stages[i].objectives[j].completed != true && Level.singleplayerMission.stages[i].objectives[j].optional != true)
                        {
                            howManyUncompletedActiveObjectivesLeft++;
                        }
                    }
                }
            }

            racesExtinct = 0;
            racesMadeExtinctByMe = 0;
            revenantAttacksSurvived = 0;
            for(int i = 0; i < Level.races.Count; i++)
            {
                revenantAttacksSurvived += Level.races[i].revenantAttacksSurvived;
                // The technology stat is cast to int, so any fraction is truncated before it is
                // subtracted.
                revenantAttacksSurvived -= (int)Technology.FetchStat(Level.races[i].technology, Technology.Stat.MinusRevenantAttackSurvival);
                if(Level.races[i].eliminated == true)
                {
                    racesExtinct++;
                    // eliminatedBy is compared with Level.myRace, so only eliminations carried out
                    // by the player count here.
                    if(Level.races[i].eliminatedBy == Level.myRace)
                    {
                        racesMadeExtinctByMe++;
                    }
                }
            }

            nextRift = Level.galaxy.revenantAttackCounter;
            races = Level.races;
            myRace = Level.races[Level.myRace];
            taxRateCitizen = myRace.taxFromGDP;
            researchPicked = 0;
            if(myRace.currentResearchProject != null)
            {
                researchPicked = 1;
            }
            // Research labs and police are counted later from the homeworld's colony building
            // hexes; the other homeworld building counters come from the infrastructure list
            // below.
            homeworldFarmsBuilt = 0;
            homeworldFossilFuelPelletsBuilt = 0;
            homeworldPoliceBuilt = 0;
            homeworldResearchLabsBuilt = 0;
            homeworldJobsCreated = 0;
            homeworldPowerPlantsBuilt = 0;
            homeworldRefineriesBuilt = 0;
            homeworldArtifactExcavationsBuilt = 0;
            homeworldBroadcastersBuilt = 0;
            homeworldShipyardBuilt = 0;
            // homeSystem indexes galaxy.stars and homePlanet indexes that star's planets.
            myHomeworld = Level.galaxy.stars[myRace.homeSystem].planets[myRace.homePlanet];
            homeworldPopulation = myHomeworld.populationStored;
            homeworldColonies = myHomeworld.colonies.Count;
            homeworldInfrastructureCount = myHomeworld.infrastructure.Count;
            homeworldGroundCannons = 0;
            
            homeworldActivatedForgePatches = 0;
            if(myHomeworld.forgeGrowthActive == true)
            {
                homeworldActivatedForgePatches++;
            }
            if(myHomeworld.forgeMoneyActive == true)
            {
                homeworldActivatedForgePatches++;
            }
            if(myHomeworld.forgeScienceActive == true)
            {
                homeworldActivatedForgePatches++;
            }
            if(myHomeworld.forgeSecurityScanActive == true)
            {
                homeworldActivatedForgePatches++;
            }
            if (myHomeworld.forgeSpyScanActive == true)
            {
                homeworldActivatedForgePatches++;
            }

            // Buildings are sorted by their stats, not by their type, so one building can raise
            // several counters. For example, a building with foodPerHex and energyPerTurn both
            // above zero counts as both a farm and a power plant.
            for (int i = 0; i < myHomeworld.infrastructure.Count; i++)
            {
                if (myHomeworld.infrastructure[i].building.foodPerHex > 0)
                {
                    homeworldFarmsBuilt++;
                }
                // Fossil fuel pellets means food-producing buildings that need a Coal deposit.
                if (myHomeworld.infrastructure[i].building.foodPerTurn > 0 && myHomeworld.infrastructure[i].building.depositRequired.Contains(Deposit.DepositType.Coal))
                {
                    homeworldFossilFuelPelletsBuilt++;
                }
                if (myHomeworld.infrastructure[i].building.metalPerOreDeposit > 0)
                {
                    homeworldRefineriesBuilt++;
                }
                if (myHomeworld.infrastructure[i].building.energyPerTurn > 0)
                {
                    homeworldPowerPlantsBuilt++;
                }
                // Only staffed buildings add jobs, and they add their full staff value.
                if (myHomeworld.infrastructure[i].staffed == true)
                {
                    homeworldJobsCreated += myHomeworld.infrastructure[i].building.staff;
                }
                if (myHomeworld.infrastructure[i].building.researchPercentageBonus > 0)
                {
                    homeworldArtifactExcavationsBuilt++;
                }
                if (myHomeworld.infrastructure[i].building.hasShipyard == true)
                {
                    homeworldShipyardBuilt++;
                }
                if (myHomeworld.infrastructure[i].building.moraleIncrease > 0)
                {
                    homeworldBroadcastersBuilt++;
                }
                // Any building with at least one fleet-combat weapon counts as a ground cannon.
                if (myHomeworld.infrastructure[i].building.weaponInFleetCombat != null && myHomeworld.infrastructure[i].building.weaponInFleetCombat.Length > 0)
                {
                    homeworldGroundCannons++;
                }
            }
            propagandaTransmittersBuilt = 0;
            totalFoodProduction = 0;
            planetLeadersAssigned = 0;
            spiesInstalled = 0;
            shipyardsBuiltTotal = 0;
            // Owned planets add food produced, assigned leaders, propaganda buildings and
            // shipyards. Planets owned by another race add the player's installed spies. Planets
            // with a negative owner are skipped.
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                {
                    if (Level.galaxy.stars[i].planets[j] != null && Level.galaxy.stars[i].planets[j].exists)
                    {
                        if (Level.galaxy.stars[i].planets[j].owner == Level.myRace)
                        {
                            totalFoodProduction += Level.galaxy.stars[i].planets[j].foodProduced;
                            if (Level.galaxy.stars[i].planets[j].leader != null)
                            {
                                planetLeadersAssigned++;
                            }
                            for (int k = 0; k < Level.galaxy.stars[i].planets[j].infrastructure.Count; k++)
                            {
                                if (Level.galaxy.stars[i].planets[j].infrastructure[k].building.propagandaAmount > 0)
                                {
                                    propagandaTransmittersBuilt++;
                                }
                                if (Level.galaxy.stars[i].planets[j].infrastructure[k].building.hasShipyard == true)
                                {
                                    shipyardsBuiltTotal++;
                                }
                            }
                        }
                        else if(Level.galaxy.stars[i].planets[j].owner >= 0)
                        {
                            // spiesInstalled is indexed by race, so this reads only the player's
                            // own spies on the foreign planet.
                            spiesInstalled += Level.galaxy.stars[i].planets[j].spiesInstalled[Level.myRace].Count;
                        }
                    }
                }
            }

            myShipModulesMoneyPerTurn = 0;
            shipCaptainsAssigned = 0;
            // Walks every ship in the player's fleets, counting assigned captains and modules with
            // the MoneyPerTurn passive.
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].owner == Level.myRace)
                {
                    for (int j = 0; j < Level.fleets[i].ships.Count; j++)
                    {
                        if (Level.fleets[i].ships[j].captain != null)
                        {
                            shipCaptainsAssigned++;
                        }
                        for (int k = 0; k < Level.fleets[i].ships[j].modules.Count; k++)
                        {
                            if (Level.fleets[i].ships[j].modules[k].passiveEffect.Contains(Module.PassiveEffect.MoneyPerTurn))
                            {
                                myShipModulesMoneyPerTurn++;
                            }
                        }
                    }
                }
            }

            // generated is always true past the early return, so the else branch runs only when
            // Level.revenants is null. In that case revenantHomeworld ends up as a non-null empty
            // Planet.
            if (Level.revenants != null && Level.galaxy.generated == true)
            {
                // Negative home indices leave revenantHomeworld as it was.
                if (Level.revenants.homeSystem >= 0 && Level.revenants.homePlanet >= 0)
                {
                    revenantHomeworld = Level.galaxy.stars[Level.revenants.homeSystem].planets[Level.revenants.homePlanet];
                }
            }
            else
            {
                if (revenantHomeworld == null)
                {
                    revenantHomeworld = new Planet();
                }
            }

            // shipsBuilt is the number of ships now in the player's fleets, not a running total of
            // production.
            shipsBuilt = 0;
            numBattleships = 0;
            shipsDesigned = 0;
            revenantsCaptured = 0;
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].owner == Level.myRace)
                {
                    shipsBuilt += Level.fleets[i].ships.Count;
                    for(int j = 0; j < Level.fleets[i].ships.Count; j++)
                    {
                        if(Level.fleets[i].ships[j].shipClass == Ship.ShipClass.Battleship)
                        {
                            numBattleships++;
                        }
                        // Counted per ship, not per design, so ten ships sharing one editable
                        // design add 10.
                        if(Level.fleets[i].ships[j].shipDesign.editable == true)
                        {
                            shipsDesigned++;
                        }

                        // A captured revenant is recognised only by the text "Revenant" in its
                        // design name, matched case-sensitively.
                        if(Level.fleets[i].ships[j].shipDesign.shipName.Contains("Revenant"))
                        {
                            revenantsCaptured++;
                        }
                    }
                }
            }

            // Counts the player's technologies flagged as revenant. revenantTech below takes the
            // same value.
            numRevenantTechs = 0;
            for(int i = 0; i < Level.races[Level.myRace].technology.Count; i++)
            {
                Technology t = Level.races[Level.myRace].technology[i];
                if (t.revenant == true)
                {
                    numRevenantTechs++;
                }
            }

            revenantTech = numRevenantTechs;

            // A planet counts as destroyed when it is Molten now but was not Molten originally.
            // Only planets in stars the player has visited are checked.
            planetsDestroyed = 0;
            for(int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                if (Level.galaxy.stars[i].visited[Level.myRace] == true)
                {
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                    {
                        Planet p = Level.galaxy.stars[i].planets[j];
                        if (p.exists == true)
                        {
                            if (p.environmentTypeOriginal != Planet.EnvironmentType.Molten && p.environmentType == Planet.EnvironmentType.Molten)
                            {
                                planetsDestroyed++;
                            }
                        }
                    }
                }
            }

            exploredStarSystems = 0;
            for(int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                if (Level.galaxy.stars[i].visited[Level.myRace] == true)
                {
                    exploredStarSystems++;
                }
            }

            // A special deposit counts as a rare resource only when it is not hidden from the
            // player and is known to them. Ancient and excavated ruins among those also count as
            // ruins. ExcavatedRuins and ExcavatedRuins2 deposits that fail that test still add a
            // rare resource but no ruin.
            homeworldAncientRuinsFound = 0;
            for(int i = 0; i < myHomeworld.deposits.Count; i++)
            {
                 if (myHomeworld.deposits[i].special == true && myHomeworld.deposits[i].hidden[Level.myRace] != true && myHomeworld.deposits[i].known[Level.myRace] == true) 
                {
                     homeworldFoundRareResource++;
                    if (myHomeworld.deposits[i].type == Deposit.DepositType.AncientRuins)
                    {
                        homeworldAncientRuinsFound++;
                    }
                    else if (myHomeworld.deposits[i].type == Deposit.DepositType.ExcavatedRuins)
                    {
                        homeworldAncientRuinsFound++;
                    }
                    else if (myHomeworld.deposits[i].type == Deposit.DepositType.ExcavatedRuins2)
                    {
                        homeworldAncientRuinsFound++;
                    }
                }
                else if (myHomeworld.deposits[i].type == Deposit.DepositType.ExcavatedRuins)
                {
                    homeworldFoundRareResource++;
                }
                else if (myHomeworld.deposits[i].type == Deposit.DepositType.ExcavatedRuins2)
                {
                    homeworldFoundRareResource++;
                }              
            }

            // Scans every existing planet, homeworld included, with the same visibility test as
            // above. It keeps adding to homeworldFoundRareResource and counts ruins into
            // ancientRuinsFound.
            if (Level.galaxy.generated == true)
            {
                ancientRuinsFound = 0;
                for (int i = 0; i < Level.galaxy.stars.Count; i++)
                {
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                    {
                        if (Level.galaxy.stars[i].planets[j].exists == true)
                        {
                            Planet p = Level.galaxy.stars[i].planets[j];
                            for (int k = 0; k < p.deposits.Count; k++)
                            {
                                if (p.deposits[k].special == true && p.deposits[k].hidden[Level.myRace] != true && p.deposits[k].known[Level.myRace] == true)
                                {
                                    homeworldFoundRareResource++;
                                    if (p.deposits[k].type == Deposit.DepositType.AncientRuins)
                                    {
                                        ancientRuinsFound++;
                                    }
                                    else if (p.deposits[k].type == Deposit.DepositType.ExcavatedRuins)
                                    {
                                        ancientRuinsFound++;
                                    }
                                    else if (p.deposits[k].type == Deposit.DepositType.ExcavatedRuins2)
                                    {
                                        ancientRuinsFound++;
                                    }
                                }                                
                            }
                        }
                    }
                }
            }

            homeworldHasLeader = 0;
            if(myHomeworld.leader != null)
            {
                homeworldHasLeader = 1;
            }

            // Tests every race index, including the player's own, and counts each one for which
            // RacesAtWar returns true.
            atWar = 0;
            for(int i = 0; i < Level.races.Count; i++)
            {
                if(Level.RacesAtWar(myRace.number, i) == true)
                {
                    atWar++;
                }
            }

            // depositsConnected holds indices into the homeworld's deposits list. A deposit
            // connected to two buildings is therefore counted twice.
            oreDepositsCaptured = 0;
            homeworldByteCoinMinerBuilt = 0;
            for (int i = 0; i < myHomeworld.infrastructure.Count; i++)
            {
                for(int j = 0; j < myHomeworld.infrastructure[i].depositsConnected.Count; j++)
                {
                    Deposit d = myHomeworld.deposits[myHomeworld.infrastructure[i].depositsConnected[j]];
                    if(d.type == Deposit.DepositType.Ore || d.type == Deposit.DepositType.OreDepleted)
                    {
                        oreDepositsCaptured++;
                    }
                }
                // Any homeworld building with moneyPerTurn above zero counts here.
                if (myHomeworld.infrastructure[i].building.moneyPerTurn > 0)
                {
                    homeworldByteCoinMinerBuilt++;
                }
            }

            // A telescope is a Satellite-type orbital with globalScanRange above 1, on a planet
            // the player owns in a star the player has visited.
            orbitalTelescopesBuilt = 0;
            for(int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                if (Level.galaxy.stars[i].visited[Level.myRace] == true)
                {
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                    {
                        Planet p = Level.galaxy.stars[i].planets[j];
                        if (p.exists == true && p.owner == myRace.number)
                        {
                            for(int k = 0; k < p.infrastructure.Count; k++)
                            {
                                if(p.infrastructure[k].building.orbitalType == Building.OrbitalType.Satellite)
                                {
                                    if(p.infrastructure[k].building.globalScanRange > 1)
                                    {
                                        orbitalTelescopesBuilt++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            groundCannonsBuilt = 0;
            planetsOwned = 0;
            planetsCaptured = 0;
            planetsBombedIntoOblivion = 0;
            starsOwned = 0;

            planetsTerraformed = 0;

            planetsColonisedArid = 0;
            planetsColonisedBarren = 0;
            planetsColonisedDesert = 0;
            planetsColonisedIce = 0;
            planetsColonisedMolten = 0;
            planetsColonisedOcean = 0;
            planetsColonisedRevenant = 0;
            planetsColonisedSwamp = 0;
            planetsColonisedTerran = 0;
            planetsColonisedToxic = 0;
            planetsColonisedTundra = 0;

            // starsOwnedList receives the star index once per owned planet, so a star with two
            // owned planets appears twice. starsOwned only grows on a star's first appearance.
            List<int> starsOwnedList = new List<int>();
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                if (Level.galaxy.stars[i].planets != null)
                {
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                    {
                        if (Level.galaxy.stars[i].planets[j] != null && Level.galaxy.stars[i].planets[j].exists)
                        {
                            // A captured planet is owned by the player now but had a different,
                            // non-negative original owner. A negative originalOwner is never
                            // counted here.
                            if(Level.galaxy.stars[i].planets[j].owner == myRace.number && Level.galaxy.stars[i].planets[j].originalOwner != myRace.number && Level.galaxy.stars[i].planets[j].originalOwner >= 0)
                            {
                                planetsCaptured++;
                            }

                            // Counted for every existing planet, whoever owns it.
                            if (Level.galaxy.stars[i].planets[j].bombedIntoOblivion == true)
                            {
                                planetsBombedIntoOblivion++;
                            }

                            if (Level.galaxy.stars[i].planets[j].owner == myRace.number)
                            {
                                planetsOwned++;

                                if(Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Arid)
                                {
                                    planetsColonisedArid++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Barren)
                                {
                                    planetsColonisedBarren++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Desert)
                                {
                                    planetsColonisedDesert++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Ice)
                                {
                                    planetsColonisedIce++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Molten)
                                {
                                    planetsColonisedMolten++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Ocean)
                                {
                                    planetsColonisedOcean++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Revenant)
                                {
                                    planetsColonisedRevenant++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Swamp)
                                {
                                    planetsColonisedSwamp++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Terran)
                                {
                                    planetsColonisedTerran++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Toxic)
                                {
                                    planetsColonisedToxic++;
                                }

                                if (Level.galaxy.stars[i].planets[j].environmentType == Planet.EnvironmentType.Tundra)
                                {
                                    planetsColonisedTundra++;
                                }

                                if(starsOwnedList.Contains(i) == false)
                                {
                                    starsOwned++;
                                }
                                starsOwnedList.Add(i);
                                // Any owned planet whose environment differs from its original
                                // environment counts as terraformed.
                                if(Level.galaxy.stars[i].planets[j].environmentTypeOriginal != Level.galaxy.stars[i].planets[j].environmentType)
                                {
                                    planetsTerraformed++;
                                }
                                // Ground cannons are counted here from colony building hexes on
                                // all owned planets. This is separate from homeworldGroundCannons,
                                // which uses the infrastructure list.
                                for (int k = 0; k < Level.galaxy.stars[i].planets[j].colonies.Count; k++)
                                {
                                    for (int l = 0; l < Level.galaxy.stars[i].planets[j].colonies[k].buildingHexes.Length; l++)
                                    {
                                        if (Level.galaxy.stars[i].planets[j].colonies[k].buildingHexes[l].building != null)
                                        {
                                            Building b = Level.galaxy.stars[i].planets[j].colonies[k].buildingHexes[l].building;
                                            if (b.weaponInFleetCombat != null && b.weaponInFleetCombat.Length > 0)
                                            {
                                                groundCannonsBuilt++;
                                            }
                                            // Research labs and police are counted only when the
                                            // star and planet indices match the player's home
                                            // system and home planet.
                                            if(i == Level.races[Level.myRace].homeSystem && j == Level.races[Level.myRace].homePlanet)
                                            {
                                                if (b.researchPerTurn > 0)
                                                {
                                                    homeworldResearchLabsBuilt++;
                                                }
                                                if (b.securityIncrease > 0)
                                                {
                                                    homeworldPoliceBuilt++;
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

            // Walks starsOwnedList entry by entry, so a star repeated in it is scanned again. For
            // example, a star with two player planets and one planet of another race adds 2.
            starsCoOwned = 0;
            for(int i = 0; i < starsOwnedList.Count; i++)
            {
                for (int j = 0; j < Level.galaxy.stars[starsOwnedList[i]].planets.Count; j++)
                {
                    if (Level.galaxy.stars[starsOwnedList[i]].planets[j] != null && Level.galaxy.stars[starsOwnedList[i]].planets[j].owner >= 0 && Level.galaxy.stars[starsOwnedList[i]].planets[j].owner != myRace.number)
                    {
                        starsCoOwned++;
                    }
                }
            }

            allianceWithRace = new int[Level.races.Count];
            for (int i = 0; i < Level.races.Count; i++)
            {
                allianceWithRace[i] = 0;
                if (Level.RacesHaveTreaty(Level.myRace, i, Diplomacy.Treaty.TreatyType.Alliance) == true)
                {
                    allianceWithRace[i] = 1;
                }
            }

            colonyShipsBuilt = 0;
            warShipsBuilt = 0;
            cruisersBuilt = 0;
            battleshipsBuilt = 0;
            bombersBuilt = 0;
            surveyShipsBuilt = 0;
            gravitonProbesBuilt = 0;
            troopShipsBuilt = 0;
            ftlShipsBuilt = 0;
            // Each ship is tested against every category on its own, so one ship can count as an
            // FTL ship, a warship and a cruiser at once.
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].owner == myRace.number)
                {                    
                    for(int j = 0; j < Level.fleets[i].ships.Count; j++)
                    {
                        Ship s = Level.fleets[i].ships[j];
                        if(s.ftlSpeedCap > 0)
                        {
                            ftlShipsBuilt++;
                        }
                        if (s.IsColonyShip())
                        {
                            colonyShipsBuilt++;
                        }
                        // A ship counts as a warship if it has weapons of its own or its design
                        // lists attached weapons.
                        if (s.weapons.Count > 0 || s.shipDesign.weaponsAttached.Count > 0)
                        {
                            warShipsBuilt++;
                        }
                        if (s.shipClass == Ship.ShipClass.Cruiser)
                        {
                            cruisersBuilt++;
                        }
                        if (s.shipClass == Ship.ShipClass.Battleship)
                        {
                            battleshipsBuilt++;
                        }
                        if (s.IsBomber())
                        {
                            bombersBuilt++;
                        }
                        if (s.IsSurveyShip())
                        {
                            surveyShipsBuilt++;
                        }
                        if(s.IsTroop())
                        {
                            troopShipsBuilt++;
                        }
                        for(int k = 0; k < s.modules.Count; k++)
                        {
                            if(s.modules[k].passiveEffect.Contains(Module.PassiveEffect.DetectCloakedPlanet))
                            {
                                gravitonProbesBuilt++;
                                // Pushing k past the end ends the module loop, so a ship with
                                // several cloak-detecting modules counts once.
                                k = s.modules.Count + 1;
                            }
                        }
                    }
                }
            }
            gravitonProbes = gravitonProbesBuilt;
            numberOfTroopShips = troopShipsBuilt;
            tradeRoutesCreated = 0;
            tradeRoutesInterSystem = 0;
            // A route counts as inter-system when its origin and destination stars differ.
            for(int i = 0; i < Level.tradeRoutes.Count; i++)
            {
                if(Level.tradeRoutes[i].owner == myRace.number)
                {
                    tradeRoutesCreated++;
                    if(Level.tradeRoutes[i].starDestination != Level.tradeRoutes[i].starOrigin)
                    {
                        tradeRoutesInterSystem++;
                    }
                }
            }
            metAlienRaces = 0;
            for(int i = 0; i < myRace.metRaces.Length; i++)
            {
                if(myRace.metRaces[i] == true)
                {
                    metAlienRaces++;
                }
            }
            revenantsDecloaked = 0;
            if(Level.galaxy.revenantsDecloaked == true)
            {
                revenantsDecloaked = 1;
            }
            race1Favour = 0;
            // Reads the favour entry at index 1, and only when the list holds more than one entry.
            // The value is cast to int, which truncates it.
            if(myRace.favour.Count > 1)
            {
                race1Favour = (int)(myRace.favour[1]);
            }
            commandPointsUsed = myRace.commandPointsUsed;
            commandPoints = myRace.commandPoints;
        }
    }
}
