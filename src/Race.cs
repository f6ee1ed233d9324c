using System;
using System.Collections.Generic;

namespace Predestination {
	[Serializable()]
	public partial class Race {
		/// <summary>
		/// Binary-formatter serialised game state: every field without [NonSerialized] is written
		/// to the save, so renaming, retyping or removing a field breaks loading of existing saves.
		/// </summary>
		public GalaxyAI galaxyAI;
		public Leader leader;
		public int totalRP;

		public List<Planet.EnvironmentType> environmentsCanPlaceColonyIn;
		public List<Planet.EnvironmentType> environmentsCanAccessResourcesIn;
		/// <summary>
		/// Kept apart from environmentsCanPlaceColonyIn, so colonisation checks must pick the list
		/// that matches whether building unlocks count.
		/// </summary>
		public List<Planet.EnvironmentType> environmentsCanPlaceColonyInReal; //this does not include environments that can be unlocked via building

		//set up by race parameters
		public Planet.EnvironmentType homePlanetType; //defined by race

		//bonuses
		public int infrastructurePopulationMaintenance; //population cost to run infrastructure administration buildings
		public int infrastructureAdditionalEnergyCost; //extra cost on infrastructure administration buildings in energy
		public int oreAdditionalOre; //bonus to ore extraction on deposits
		public int fossilFuelAdditionalFuel;
		public int taxMoralePenalty;
		public int groundCombatBonusTech; //on top of the race itself being special at groundcombat, this bonus affects ground combat because of tech upgrades
		public int baseTaxRate; //sets the default tax rate in the game settings ingame
		/// <summary>
		/// Derived each turn from baseTaxRate and GDP, so any value written here is overwritten on
		/// the next turn.
		/// </summary>
		public int taxFromGDP; //calculated every turn based on base tax rate and GDP

		public int homeSystem;
		public int number;
		public int homePlanet;
		public int homePlanetSize;
		public int homeSystemStarType;
		public int expeditionCostInMetal;
		public int expeditionCostInMoney;
		public int expeditionCostInPopulation;

		public int colonyCostInMetal;
		public int colonyCostInMoney;
		public int colonyCostInPopulation;

		//diplomacy
		public List<Diplomacy.Threat> recentThreats;
		public List<Diplomacy.Treaty> treaties;
		/// <summary>
		/// Indexed by race number, one entry per race in the game; the list must be sized to the
		/// race count before any lookup.
		/// </summary>
		public List<int> contactCounter; //number of turns we have been in contact with each race
		/// <summary>
		/// Indexed like contactCounter, so both lists must stay the same length.
		/// </summary>
		public List<int> cutOffContact; //number of turns we have been NOT in contact with each race
		public List<int> recentDiplomacyOffers;
		public List<Diplomacy.MemoryEvent> memoryEvents = new List<Diplomacy.MemoryEvent>();
		/// <summary>
		/// Parallel lists: disasterImmunityCounter[i] belongs to disasterImmunity[i], so add and
		/// remove entries in both together.
		/// </summary>
		public List<string> disasterImmunity;
		public List<int> disasterImmunityCounter;
		/// <summary>
		/// Limit and remaining claims start equal, so a new race can make two star claims; raising
		/// the limit later does not raise starClaimsLeft by itself.
		/// </summary>
		public int starClaimLimit = 2;
		public int starClaimsLeft = 2;

		/// <summary>
		/// -1 is the default set here and appears to act as a sentinel for no cap rather than a
		/// real limit, so compare against it before treating the value as a number.
		/// </summary>
		public int researchCap = -1;

		public Ship missileDesign;
		public Ship droneDesign;
		public Ship droneDesignHeavy; //used for revenants
		public Ship mineDesign;
		public Ship planetShip;
		public Ship orbitalCannonDesign;
		public Ship satelliteDesign;

		//ship production
		public List<Ship.ShipClass> unlockedShips; //ships unlocked by the race itself (e.g. fighter for nl and guards). Tech unlocked ship are handled by the research field object
		/// <summary>
		/// Parallel to unlockedShips: entry i is the modifier for the ship class at index i in that
		/// list.
		/// </summary>
		public List<int> unlockedShipsBaseArmour; //base armour modifier per ship class, based on race and bonuses
		public List<int> unlockedShipsBaseSpeed; //base speed modifier, based on race and bonuses
		public List<int> unlockedShipsBasePower; //base power modifier, based on race and bonuses
		public List<Ship.ShipClass> totalShips; //includes unlocked ships by the research fields
		/// <summary>
		/// Parallel to totalShips in the same way; when a class is added to totalShips, the
		/// matching armour, speed and power entries must be added at the same index.
		/// </summary>
		public List<int> totalShipsBaseArmour; //updated with tech unlocked shipclasses... same goes for weapon modifiers
		public List<int> totalShipsBaseSpeed;
		public List<int> totalShipsBasePower;
		/// <summary>
		/// Excluded from the save, so this list is null after deserialisation until it is rebuilt;
		/// code that reads it after a load must repopulate it first.
		/// </summary>
		[NonSerialized]
		public List<Ship> shipDesigns;
		public List<Building> cityBuildings;

		//layout blueprints
		public ColonyBlueprint farmingBlueprint;
		public ColonyBlueprint industryBlueprint;
		public ColonyBlueprint scienceBlueprint;
		public ColonyBlueprint militaryBlueprint;
		public ColonyBlueprint residentialBlueprint;
		public ColonyBlueprint newPlanetBlueprint;
		public ColonyBlueprint capitolBlueprint;
		public ColonyBlueprint tutorialBlueprint;
		/// <summary>
		/// Starts false so blueprints are built once; the blueprint fields above stay null until
		/// this flag is set.
		/// </summary>
		public bool initBlueprints = false;
		public bool canBeRolledAsAI;
		public List<ColonyBlueprint> blueprintList;

		//graphic settings
		public Microsoft.Xna.Framework.Color colour; //drawing colour in system view, spacedock and diplomacy screen
		public Colour hexColourInTacticalCombat; //colour of sensors and alert rings for this race in Warpath
		public Colour hexColourInTacticalCombatGlow; //colour of the planet select glow indicator in warpath
		/// <summary>
		/// Not saved, so images must be reassigned after loading, presumably from the static
		/// raceImages lookup keyed by string.
		/// </summary>
		[NonSerialized()]
		public Race.RaceImages images;

		//name
		public string name;                         //usable as singular for a player/race (e.g. "The Civilian")
		public string properName;                   //usable in propaganda, planet names, speeches and the like (e.g. "Civilians")
		public string demonym;                      //usable as a varying singular in propaganda / descriptions of planets
		public string demonymplural;                //plural of above, used for nationality variations
		public string lore; //initial comic popup and creation description
		public string homeSystemName;
		public string homePlanetName;

		public string statsString;

		public Archetype archetype;

		//each turn a flag set by another race that has just invented this tech, for this race to set as a reminder event when they research a new thing
		public Technology justResearched;

		public int pauseResearch;

		public List<Deposit> strategicResources;
		public List<Deposit> strategicResourcesForTrade;

		//AI
		public float AIFleetCombatShieldFactor; //modifier to how much value the race puts into shields when building ships
		public float AIFleetCombatArmourFactor; //modifier to how much value the race puts into armour when building ships
		public float AIFleetCombatDeathFactor;
		public float AIFleetCombatMovingIntoFireRangeFactor;
		public float AIFleetCombatReactiveStrikeFactor;
		public float AIFleetCombatDistanceFactor;
		public float AIFleetCombatRecklessFactor;
		public float AIFleetCombatSafetyFactor;
		public float AIFleetCombatDealDamageFactor;
		public int AIFleetCombatAttackSimulations;
		public bool AIOnlyColonisesScannedPlanets;
		public bool AIPrefersCapturingPlanets;

		public bool AICanFireWarpMissiles;
		public bool AIPrefersBeams;
		public bool AIPrefersMissiles;
		public bool AIPrefersProjectiles;
		public bool AIPrefersDrones;
		public bool AIPrefersShields;
		public bool AIPrefersSpeed;
		public bool AIPrefersSmallerShips;
		public bool AIPrefersLargerShips;

		//country
		public float populationGrowthRate;
		public float populationGrowthRateTotal;
		public float foodProductionFactor; //modifies how much food each populus produces
		public float metalProductionFactor; //modifies how much metal each populus produces
		public float foodProductionFactorRace; //modifies the race specific part of food production (collector pop per planet)
		public float metalProductionFactorRace; //modifies the race specific part of metal production (miner pop per planet)
		public float researchFactor; //modifies how much each populus generates research
		public float taxBonus; //modifies how much tax each populus generates
		public float tradeFactor; //modifies how much extra every manufactured product sold via trade is worth in metal

		public float beamWeaponDamage; //percentage bonus to beam weapon damage
		public float projectileWeaponDamage; //percentage bonus to projectile weapon damage
		public float missileWeaponDamage; //percentage bonus to missile weapon damage
		public float droneWeaponDamage; //percentage bonus to drone weapon damage
		public float armourHP;
		public float shieldHP;
		public float shieldRegen;
		public float armourRegen;

		public float beamWeaponDamageTotal;
		public float projectileWeaponDamageTotal;
		public float missileWeaponDamageTotal;
		public float droneWeaponDamageTotal;
		public float armourHPTotal;
		public float shieldHPTotal;
		public float shieldRegenTotal;
		public float armourRegenTotal;
		public float groundCannonWeaponDamageTotal;

		//combat
		public int combatSpeedBonus;
		public int combatSpeedBonusTotal;

		public int spyRollBonusRace; //Success rate bonus
		public int spyRollBonusTotal;

		public int groundCombatBonusRace; //ground combat power adjustment for troops due to race

		//diplomacy
		public int diplomacy; //modifies chances with other races (success in persuasion threat psionics etc)
		public float scanRange; //how far the race can detect planets and fleets
		public float resistanceToBioToxin;
		public float baseTaxPerThousandColonists;

		public float globalDodgeChance; //probability when you miss, the enemy actually misses
		public float eliteCrewChance; //increased chance of getting elite crews when executing combat

		public float populationCapBonus; //affects the global cap of a race other bonuses work off of

		//local colony bonus
		public int productionTax; //how much of a colony's goods are retained by central government

		public int colonyTerritorySize; //how large is the radius of influence around a planet
		/// <summary>
		/// Selects hex or square colony grids, so consumers must read it as a shape choice and not
		/// as a size.
		/// </summary>
		public int colonyGridSize; //is a colony a hex or a square?

		//home planet
		public const int standardHomePlanetOre = 4;
		public const int standardHomePlanetFood = 4;
		public const int standardHomePlanetGold = 0;
		public const int standardHomePlanetEnergyCrystals = 0;
		public const int standardHomePlanetCoal = 4;
		public const int standardHomePlanetUranium = 1;
		public const int standardHomePlanetAncientRuins = 2;
		public const int standardHomePlanetCrashedShips = 2;
		public const int standardHomePlanetCoalExtra = 2;
		public const int standardHomePlanetUraniumExtra = 0;

		public const int standardHomePlanetStartingCoal = 1;
		public const int standardHomePlanetStartingUranium = 0;
		public const int standardHomePlanetStartingCrashedShips = 1;
		public const int standardHomePlanetStartingRuins = 0;

		public const int standardHomePlanetAnomaliesCargo = 4;
		public const int standardHomePlanetAnomaliesLifesigns = 4;

		public int homePlanetOre;
		public int homePlanetFood;
		public int homePlanetGold;
		public int homePlanetEnergyCrystals;
		public int homePlanetCoal;
		public int homePlanetUranium;
		public int homePlanetAncientRuins;
		public int homePlanetCrashedShips;
		public int homePlanetCoalExtra;
		public int homePlanetUraniumExtra;

		public int homePlanetStartingCoal;
		public int homePlanetStartingUranium;
		public int homePlanetStartingCrashedShips;
		public int homePlanetStartingRuins;

		public int homePlanetAnomaliesCargo;
		public int homePlanetAnomaliesLifesigns;

		//scan settings
		public int scoutTravelSpeed; //how fast the race can travel in Ly per turn
		public int scoutArea; //radius the race will reveal when scouting a system

		//home planet settings
		public bool homePlanetOrbitalScan; //if the homeworld has a sensor satelitte
		public bool lithovore;
		public bool eatscoal;
		public bool lowmetabolism;
		public bool telepathic;
		public bool creative;
		public bool uncreative;
		public bool warlord;
		public bool blackMarket;
		public bool charismatic;
		public bool lucky;
		public bool unlucky;
		public bool transdimensional;
		public bool enableExtraCity;
		public bool homePlanetShipCruiser;
		public bool homeworldRevenantConquer;

		public int ftlSpeedTotal;

		// Favour towards player (used for scenario) indexed by race.
		public List<float> favour;

		public bool enableNuclearDrive;
		public bool enableFusionDrive;
		public bool enableGravitonDrive;
		public bool enableAntiMatterDrive;
		public bool enableInterphasedDrive;
		public bool enableTritaniumArmour;
		public bool enableBytaniumArmour;
		public bool enableDragoniumArmour;
		public bool enableNeutroniumArmour;
		public bool enableNornIronArmour;
		public bool enableEnrichFossilFuels;
		public bool enableMedicalTesting;
		public bool enableBreedingProgramme;
		public bool enableDoubleMetalStore;
		public bool enableRefineryEfficiency;
		public bool enableEnhancedBatteries;
		public bool enableEnvironmentalSensors;
		public bool enableResourceSensors;
		public bool enableSolarSensors;
		public bool enableEnvironmentalSensorGlobal;
		public bool enableResourceSensorAccuracy;

		public bool enableDeepCoreMining;
		public bool enableDoubleScoutSpeed;
		public bool enableGeothermalVents;
		public bool enableArtifactDeposits;
		public bool enableUranium;
		public bool enableEnrichedUranium;
		public bool enableExpeditionBiospheres;
		public bool enableAutomaticScouts;
		public bool enableManualScouts;
		public bool enableExtraScoutPerPlanet;
		public bool enableScoutEnergyUpgrade;
		public bool enableScoutAreaUpgrade;
		public bool enableLongRangeSensors;
		public bool enableColonyBlueprints;

		public bool enableOrbitalSatellite;
		public bool enableAquaticTubes;
		public bool enableSealedTubes;
		public bool enableRadiationFilter;

		public bool enableLandColony;
		public bool enableAutomatedExpeditions;
		public bool enableWasteManagement;
		public bool enableResearchMuseumsRuins;
		public bool enableResearchMuseumsShips;
		public bool enableHalvedBuildingBuildTime;
		public bool enableShipyard50BuildRate;
		public bool enableEnrichedFossilFuels;
		public bool enableSmogFilter;

		public bool enableXeno;
		public bool enableAncientHullDesign; //mothershipping
		public bool enableShipyardEfficiency; //more energy efficient, requires mothershipping
		public bool enableHyperspaceGates; //perfect stargates within system radius, requires stargate

		public bool enableAnomaliesMetalMoney;
		public bool enableAnomaliesColonists;
		public bool enableDoubleAnomalyRate;

		public bool enableDepletedUranium;

		public bool enableTaxChange;
		public bool enableNegativeTax;
		public bool enableFirstContactPolicy;

		public bool enableTemporalRift;
		public bool enableAstroSurvey;

		public bool enableAstronomyResearch;
		public bool enableDamageControl;

		public bool enableCityBiospheres;

		public bool enableSoilEnrichment;
		public bool enableOilDrilling;
		public bool enableTerraformingSatellites;

		public bool enableBoarding;
		public bool enableRedShirtTroopDrops;

		public bool enableLeaders;
		public bool enableShipyard;

		public bool enableFrigateHull;
		public bool enableCargoPodMetal;
		public bool enableCombatBoosters; //+1 speed on fighters for combat
		public bool enableBattleSuit;
		public bool enableEducationConstruction;
		public bool enablePsionics;
		public bool enableCloning;

		public bool enableTemporalShields;
		public bool enableLaserBeamHighFocus;
		public bool enableLaserBeamHeavyMount;
		public bool enableLaserBeamPointDefense;
		public bool enableArmourPiercingMassDriver;
		public bool enablePhasedSensors;
		public bool enableShieldModulation;
		public bool enableMultiPhasedShields;
		public bool enableNanoMaterials;
		public bool enableMissileRacks;
		public bool enableStarGate;
		public bool enableArtemis;
		public bool enableFusionBeamContinuous;
		public bool enableFusionBeamHeavyMount;
		public bool enableFusionBeamHighFocus;
		public bool enableOverloadedMissiles;
		public bool enableMagneticRailgunDoubleCritical;
		public bool enablePlasmaCannonEnveloping;
		public bool enablePlasmaCannonHeavy;
		public bool enablePlasmaCannonSniper;
		public bool enablePlasmaMineRadiusIncrease;
		public bool enableGravitonBeamPointDefense;
		public bool enableGravitonBeamHeavyMount;
		public bool enableGravitonBeamExtraSecondaryEffect;
		public bool enableMissileNeuralCircuits;
		public bool enableBioMorphicFungi;
		public bool enableVirtualReality;
		public bool enableAndroids;
		public bool enableAISingularity;
		public bool enableGalacticCouncil;
		public bool enableRevenantTreaty;
		public bool enableSociologyEndgame;
		public bool enableScientificVictory;
		public bool enableRoads;
		public bool enableRailway;
		public bool enableGroundTeleporters;
		public bool enableUnderGroundTunnels;
		public bool enableRiftManipulator;
		public bool enableSatelliteCalibration;
		public bool enableSensorScans;
		public bool enableRevenantBattlePlan;
		public List<Road> roadTypes;
		public bool enableTemporalSatellite;

		//galactic council
		public bool enableGalacticCouncilExtraPoints; //+1 point per turn
		public bool enableGalacticCouncilBanWeapon; //allows a weapon type to be banned via exotic resources
		public bool enableGalacticCouncilBanInfrastructure; //allows an infrastructure type to be banned via commonplace resources
		public bool enableGalacticCouncilSecurity; //additional votes adding up to 1 added on to security percentile bonus
		public bool enableGalacticCouncilHealth; //as above, but health, receiver pays
		public bool enableGalacticCouncilCombatRating; //allows a ship combat rating to be banned via scarce resources
		public bool enableGalacticCouncilShipyard; //allows an increased city shipyard OR a strategic resource planet shipyard to be banned completely via exotic costs
		public bool enableGalacticCouncilMorale; //allows a morale bonus to be banned via commonplace resources, receiver pays
		public bool enableGalacticCouncilMetal; //allows a metal surplus tax via metal cost & money, receiver pays
		public bool enableGalacticCouncilFood; //allows a food surplus tax via metal cost & money, receiver pays
		public bool enableGalacticCouncilScience; //allows a research surplus tax via metal cost, receiver pays
		public bool enableGalacticCouncilSensorShare; //allows sharing sensors via communal resources
		public bool enableGalacticCouncilStrategicResource; //allows initiating a resource ban via scarce resources
		public bool enableGalacticCouncilLimitMilitary; //allows initiating a military limitation via scarce resources
		public bool enableGalacticCouncilOpenTrade; //strategic resource trade resctriction removal
		public bool enableGalacticCouncilFinancialStimulus; //financial aid top tier resolution
		public bool enableGalacticCouncilFinancialAid100; //metal aid top tier resolution, 100% success
		public bool enableGalacticCouncilFinancialAid50; //metal aid top tier resolution, 50% success
		public bool enableGalacticCouncilFinancialAid25; //metal aid top tier resolution, 25% success

		public bool enableSubversion;
		public bool enableSpying; //allows spies and espionage while at peace
		public bool enableSystemsAnalysis;
		public bool enableSelfDestruct;
		public bool enableSpyMissions;

		public bool kickedOutOfCouncil;

		public int spyLimit; //maximum number of agents that can be owned simultaneously
		public int baseSpyLimit; //unit type increases minimum spy cap
		public int baseSpyDeployCost; //construction unit type
		public int spyDeployCost; //deploy cost of agent after all other bonuses
		public bool enableSpyingExtraSpies; //Application of monetary and transdimensional
		public bool enableSpyingFreeDeployment; //Free deployment policy

		public int spyStartInfiltration; //numerical value of initial infiltration per spy
		public int spyStartProficiencyMin;
		public int spyStartProficiencyMax;
		public int spyInfiltrationPerTurn;

		//cyber
		public bool enableAtomiserImplant;

		//biotech
		public bool enablePsionics2;
		public bool enableCloud;

		// Only when enablePeaceTreaty is called. Countdown until the race can sue for peace again.
		public List<int> sueForPeaceTimer;

		public CrashedShipType crashedShipType;
		public List<ShipCaptain> shipCaptains;
		public List<PlanetLeader> planetLeaders;
		public int leaderOfferCounter;
		public bool revenant;
		public bool nohomeworld;
		public bool eliminated;
		public int lastRaceToBomb;
		public int eliminatedBy;
		public Ship crashedShipDesign; //so that material can be destroyed
		public Ship crashedShipDesignColony;
		public Ship crashedShipDesignMiner;
		public Ship crashedShipDesignScience;
		public Ship crashedShipDesignWar;

		//GENETIC ENGINEERING
		public bool enableGeneticEnhancementInt;
		public bool enableGeneticEnhancementVis;
		public bool enableGeneticEnhancementHap;
		public bool enableGeneticEnhancementArm;
		public bool enableGeneticEnhancementMini;

		public bool enableNeuralScanner;
		public bool enableUniversalAntidote;
		public bool enableBuildingArmour;
		public bool enableMissileArmour;
		public bool enableEducationPiloting;
		public bool enableEducationWeapons;

		public bool enableAncientAlloy;
		public bool enableAncientShield;
		public bool enableSpaceSensors;
		public bool enableWarpDrive;
		public bool enableGravitonSensors;
		public bool enableScanRangeOverride;

		public bool enableCruiserHull;
		public bool enableMissileHull;
		public bool enableBattleshipHull;
		public bool enableTitanHull;
		public bool enableDreadnoughtHull;
		public bool enableSpaceProgramme;
		public bool enableEliteCrew;
		public bool enableWarpMissileSpeed;
		public bool enableCarbonCapture;
		public bool enableScoutEfficiency;

		//extractors
		public bool enableCarbonideDrills;
		public bool enableRifleLaser;
		public bool enableRifleFusion;
		public bool enableRiflePlasma;
		public bool enableRiflePhasor;
		public bool enableRifleTemporal;
		public bool enableRifleRevenant;
		public bool enableBarrenBiospheres;
		public bool enableMoltenBiospheres;
		public bool enableOceanBiospheres;
		public bool enableToxicBiospheres;

		public bool enableDeepBoreMineBarren;

		//nano
		public bool enableHappyPills;

		public bool enableCarbonSteel;

		//computing
		public bool enableTaxPolicies; //allows profit tax and labor redistribution policies
		public bool enableCurrency; //increases every manufacturing upkeep cost on income produced
		public bool enableCybernetics;
		public bool enableNeuralTraining;
		public bool enableDiplomacyComputer;

		public bool enableDiplomacyAdvisors;
		public bool enableLegalSystem;
		public bool enableSurveillance;

		public bool enableRepairedShip;
		public bool enableAdvancedColonyModule;
		public bool enableMetalCargoPod;
		public bool enableFoodCargoPod;
		public bool enableEnergyCargoPod;
		public bool enableColonistCargoPod;
		public bool enableApprenticeship;

		public bool enableResearchTreaty;
		public bool enableTradePact;
		public bool enableOpenBorders;
		public bool enablePeaceTreaty;

		//Xenotech
		public bool enableBiogenicResearch;
		public bool enableGeoShieldShunt;
		public bool enableSeismicExcavation;
		public bool enableGeoWeaponShunt;

		public bool enableEnvironmentalBattleSuit;
		public bool enablePreSeededReefs;
		public bool enableDoubleOilChance;

		//instructions for building
		public bool enableNaniteEngineering;
		public bool enableForgeGrowth;
		public bool enableForgeStorage;
		public bool enableForgeEfficiency;
		public bool enableRobot;
		public bool enableDistributedComputing;
		public bool enableForgeCheap;
		public bool enableForgePatchAntiVirus;
		public bool enableForgePatchCanabalism;
		public bool enableForgePatchSpyScan;

		public int warCounter;
		public bool surrendered;
		public int surrenderedTo;

		public bool enablePlaceholder;

		//CONQUEROR
		public bool enableConquerMorale;

		public bool enableFuelPelletConservation;
		public bool enableSlaveConscription;
		public bool enableSlaveLabour;
		public bool enableCrimewatch;
		public bool enableCadavers;
		public bool enableCheaperTradeRoutes;
		public bool enableGravityLoader;
		public bool enableResearch;

		public bool enableNightSkySurvey;
		public bool enableTrainingExercises;
		public bool enableStarMap;

		public bool enableForgePatchScience;
		public bool enableForgePatchMoney;
		public int forgeEnergyCostGrowth;
		public int forgeEnergyCostMoney;
		public int forgeEnergyCostScience;
		public int forgeEnergyCostSecurityScan;
		public int forgeEnergyCostSpyScan;

		//power plants
		public bool enableFuelCells;

		public bool enableOrbitalDock;
		public bool enableOrbitalCannon;

		public bool enableSpySharedInfiltration;
		public bool enablePeaceMediator;

		/// <summary>
		/// Indexed per spy, holding a target race number; the array length must match the spy slots
		/// it is read for.
		/// </summary>
		public int[] spyMissionLock; //value of target race for which the spy is incapable of taking any missions


		//race data
		public bool brokeWarpBarrier;

		/// <summary>
		/// Arrays indexed by race number; metRacesLastTurn holds the previous turn's values so a
		/// new meeting can be detected by comparing the two.
		/// </summary>
		public bool[] metRaces;
		public bool[] metRacesLastTurn;
		public object[] metRacesRepresentative;
		public bool madeFirstContact;
		public bool firstContactSignal;
		public bool firstContactSignalUnlock;

		public bool slowScouts;

		//persistent patches
		public int attemptPeaceOverride; //whether attempting to make peace should be overirden to Yes (1), No (-1) or the default behaviour
		/// <summary>
		/// Counts down the turns left, while attemptPeaceOverridePersistence holds the full length
		/// to reset the count to when the preference is set again.
		/// </summary>
		public int attemptPeaceOverridePersistenceTurns; //number of turns remaining before the attempt peace preference expires
		public int attemptPeaceOverridePersistence; //number of turns that the attempt peace preference lasts once set
		/// <summary>
		/// Sign selects the mediator: 1 means a friend mediates, -1 means an enemy mediates.
		/// </summary>
		public int attemptPeaceOverrideMediator; //if > 0, use ideology algorithm for attempting peace. If = 1, a friend will attempt to mediate. If = -1, an enemy will attempt to mediate
		public int predefinedFriendsWith; //if the race shoudl be modelled after some prescribed behaviour for AI
		public int predefinedEnemiesWith; //if the race shoudl be modelled after some prescribed behaviour for AI

		public bool enableCoolingVents;

		//scavenger commander patches
		public int riftsInvestigated;
		public int revenantAttacksSurvived;
		public bool enableDauntlessGuidance;
		public int moraleIncreaseRaceBonus;

		//AI special
		public bool ancient;

		public bool enableWarpDissipator; //if AI should disable their warp capabilities, so they stay in one place

		/// <summary>
		/// Taking the full claims ignore rule together with the half-claims one lets the AI
		/// colonise systems at either claim level.
		/// </summary>
		public bool AIIgnoresTerritorialClaims; //if the AI is aggressive enough to colonise systems that already have star claims
		public bool AIIgnoresHalfTerritorialClaims; //if the AI is aggressive enough to colonise systems that have half full star claims

		public bool enableSilentEra2Unlock;

		//helper
		public int spaceMoney; //money used for policy changes, spies, leaders and construction unit type and terraforming, trade and a myriad of other things
		/// <summary>
		/// Subtracted once per turn from spaceMoney; colony income is added elsewhere, so this
		/// value alone is not the net change.
		/// </summary>
		public int spaceMoneyPerTurn; //this number is subtracted each turn.  Income per turn is local in every colony
		public int metalPerTurnCache;
		public int calculatedResearchPerTurn;
		public int calculatedResearchPerTurnWithoutTreaties;
		public int commandPoints;
		public int commandPointsUsed;

		public int scoutEnergyCost; //energy per turn use when scouting automatically
		public int scoutMoneyCost; //money per turn use when scouting automatically

		/// <summary>
		/// Default terraforming costs of 200 money and 900 energy apply until something overwrites
		/// them for this race.
		/// </summary>
		public int terraformCostMoney = 200;
		public int terraformCostEnergy = 900;
		public int metalCostOfRobots;
		public int foodCostOfRobots;
		public int howmanyRobotsToBuild;

		public int seedshipPopulationCost; //number of pop
		public int seedshipMetalCost; //number of metal

		public bool enableSeedShip;

		public int moraleIncreaseGlobal; //etc in global terms and with larger effects
		public int securityIncreaseGlobal;
		public int healthIncreaseGlobal;
		public float researchFactorTotal;

		public List<Technology> technology; //list of ALL technologies
		public List<Planet.EnvironmentType> coloniseAll;
		public List<Planet.EnvironmentType> coloniseHalf;
		/// <summary>
		/// Parallel to coloniseAll: entry i gives the range, avoid-homeworld rule and limit for the
		/// environment at index i.
		/// </summary>
		public List<int> coloniseAllRange;
		/// <summary>
		/// Parallel to coloniseHalf in the same way as the lists above.
		/// </summary>
		public List<int> coloniseHalfRange;
		public List<int> coloniseAllAvoidHomeworld;
		public List<int> coloniseAllLimit;
		public List<int> coloniseHalfAvoidHomeworld;

		public List<Planet.EnvironmentType> homeSystemCreate;
		/// <summary>
		/// Parallel to homeSystemCreate: entry i gives the count, size, name and ancient ruins for
		/// the environment at index i.
		/// </summary>
		public List<int> homeSystemCreateNumber;
		public List<int> homeSystemCreateSize;
		public List<string> homeSystemCreateName;
		public bool homeSystemDestroyAllPlanets;
		public List<int> homeSystemCreateAncientRuins;

		public Technology currentResearchProject; //the project being researched

		public int currentResearchProjectField;

		public List<ResearchField> researchFields;

		/// <summary>
		/// Static fields are never part of the binary save, so these shared lookups must be
		/// refilled at startup before any loaded race reads them.
		/// </summary>
		public static Dictionary<string, RaceImages> raceImages;

		public static Dictionary<string, RaceMessages> raceMessages;

		public static Dictionary<string, RaceModels> raceModels;

		public static Dictionary<string, List<ModularShip>> racePreMadeShipDesigns;

		public bool lastRiftWasForMe;

		public int homeworldOrbit;
		public int ruinsExcavated;
		public int shipsExcavated;

		public int revenantTech;

		public bool manualPlanetCreation;

		public int ancientRuinsReactivated;
		public int ancientRuinsReactivatedLarge;
		public int ancientRuinsReactivatedMedium;
		public int ancientRuinsReactivatedSmall;

		public bool revenantImmunity;

		public int stealPlanetFromRace;
		public string stealPlanetFromRaceCondition;
		public Planet.EnvironmentType stealPlanetFromRaceType;

		public bool enableBlockRaceMeeting;

		public bool AIDoesNotColonise;
		public bool AIDoesNotScout;
		public bool AIDoesNotScan;
		public bool AIDoesNotAttack;
		public bool AIDoesNotSpy;

		/// <summary>
		/// Not saved; after a load this dictionary is null until it is rebuilt, so callers must not
		/// assume it survives a save and reload.
		/// </summary>
		[NonSerialized]
		public Dictionary<Ship.ShipClass, ShipDesignCreator.TechLookup> techlookup;
	}
}
