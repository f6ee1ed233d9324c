/*
 * Builds a playable race: the constructor first gives every field a default, then, when fakeGen is
 * false, reads the race's stats.txt as key=value lines that override those defaults or add to
 * them. Percentage keys are gathered in locals during parsing and folded into the multiplier
 * fields once, after the loop. After the stats, the constructor loads the race's unique buildings,
 * modules and weapons, its research fields, AI settings and images, and calls Update last. Each
 * research field is built in layers: the base tech tree, then the archetype's tree, then an
 * optional mission tree, then the race's own tech replacements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Predestination;

namespace Predestination
{
	public partial class Race
	{
		/// <summary>
		/// With the default fakeGen of true, only defaults are set and no file, galaxy or mission
		/// state is touched. totalNumPlayers sizes the per-player arrays and the favour and contact
		/// lists.
		/// </summary>
		public Race(string raceName = null, int raceNum = 0, int totalNumPlayers = 0, bool fakeGen = true)
		{
			stealPlanetFromRace = -1;
			stealPlanetFromRaceCondition = "";
			stealPlanetFromRaceType = Planet.EnvironmentType.INVALID;
            homeworldOrbit = -1;
			eliminated = false;
			eliminatedBy = -1;
			researchCap = -1;
			surrenderedTo = -1;
			surrendered = false;
			lastRaceToBomb = -1;
			attemptPeaceOverride = -1;
			attemptPeaceOverridePersistence = -1;
			attemptPeaceOverridePersistenceTurns = -1;
			homeSystemCreate = new List<Planet.EnvironmentType>();
			blueprintList = new List<ColonyBlueprint>();
			predefinedFriendsWith = -1;
			predefinedEnemiesWith = -1;
			// These arrays get totalNumPlayers slots; with the default of 0 they are empty.
			spyMissionLock = new int[totalNumPlayers];
			technology = new List<Technology>();
			// These lists start empty and get one entry per player in the loop near the end of the
			// constructor.
			favour = new List<float>();
			contactCounter = new List<int>();
			cutOffContact = new List<int>();
			metRaces = new bool[totalNumPlayers];
			metRacesLastTurn = new bool[totalNumPlayers];
			metRacesRepresentative = new object[totalNumPlayers];
			shipCaptains = new List<ShipCaptain>();
			planetLeaders = new List<PlanetLeader>();
			techlookup = new Dictionary<Ship.ShipClass, ShipDesignCreator.TechLookup>();
			memoryEvents = new List<Diplomacy.MemoryEvent>();
            sueForPeaceTimer = new List<int>();
            warCounter = 5;
			environmentsCanPlaceColonyIn = new List<Planet.EnvironmentType>();
			environmentsCanAccessResourcesIn = new List<Planet.EnvironmentType>();
			scoutArea = 2;
			spaceMoney = 500;
			baseSpyLimit = 1;
			populationCapBonus = 1f;
			productionTax = 0;
			spyLimit = 1;
			metalCostOfRobots = 750;
			foodCostOfRobots = 250;
			howmanyRobotsToBuild = 250;
			strategicResources = new List<Deposit>();
			strategicResourcesForTrade = new List<Deposit>();
			moraleIncreaseRaceBonus = 0;
			starClaimLimit = 2;
			starClaimsLeft = 2;
			name = raceName;
			number = raceNum;
			treaties = new List<Diplomacy.Treaty>();
			recentThreats = new List<Diplomacy.Threat>();
			recentDiplomacyOffers = new List<int>();
			disasterImmunity = new List<string>();
            disasterImmunityCounter = new List<int>();
			baseTaxRate = 20;
			baseSpyDeployCost = 100;
			seedshipPopulationCost = 2000;
			seedshipMetalCost = 5000;
			homePlanetSize = 76;
			// The factors start at 1f as multipliers; percentages read from stats.txt are added to
			// them after parsing.
			populationGrowthRate = 1f;
			foodProductionFactor = 1f;
			metalProductionFactor = 1f;
			foodProductionFactorRace = 1f;
			metalProductionFactorRace = 1f;
			researchFactor = 1f;
			taxBonus = 1f;
			tradeFactor = 1f;
			beamWeaponDamage = 1f;
			projectileWeaponDamage = 1f;
			missileWeaponDamage = 1f;
			droneWeaponDamage = 1f;
			armourHP = 1f;
			shieldHP = 1f;
			shieldRegen = 1f;
			// armourRegen starts at 0f, unlike the other factors, so ArmourRegen = 10 ends at 0.1
			// rather than 1.1.
			armourRegen = 0f;
			combatSpeedBonus = 0;
			moraleIncreaseRaceBonus = 0;
			// These home planet counts are starting values that the HomePlanet... stats keys add
			// to, not replace.
			homePlanetOre = 4;
			homePlanetFood = 4;
			homePlanetGold = 0;
			homePlanetEnergyCrystals = 0;
			homePlanetCoal = 4;
			homePlanetUranium = 1;
			homePlanetAncientRuins = 2;
			homePlanetCrashedShips = 2;
			homePlanetCoalExtra = 2;
			homePlanetUraniumExtra = 0;
			homePlanetStartingCoal = 1;
			homePlanetStartingUranium = 0;
			homePlanetStartingCrashedShips = 1;
			homePlanetStartingRuins = 0;
			homePlanetAnomaliesCargo = 4;
			homePlanetAnomaliesLifesigns = 4;
			diplomacy = 0;
			scanRange = 0f;
			spyRollBonusRace = 0;
			groundCombatBonusRace = 0;
			homePlanetOrbitalScan = false;
			eatscoal = false;
			lithovore = false;
			lowmetabolism = false;
			telepathic = false;
			charismatic = false;
			creative = false;
			uncreative = false;
			warlord = false;
			blackMarket = false;
			lucky = false;
			unlucky = false;
			transdimensional = false;
			ancient = false;
			forgeEnergyCostGrowth = 50;
			forgeEnergyCostSecurityScan = 50;
			forgeEnergyCostSpyScan = 50;
			forgeEnergyCostMoney = 100;
			forgeEnergyCostScience = 100;
            colonyTerritorySize = 1;
            colonyGridSize = 3;
			crashedShipType = CrashedShipType.Science;
            archetype = Archetype.Humanoid;
            // This placeholder stays in place whenever no Lore line is read, which includes every
            // fakeGen race.
            lore = "If you're reading this, the lore message for this race has not loaded correctly. Check the race's stats.txt for mistakes. The line should read \"Lore = Text goes here\"";
            homeSystemStarType = 2;
            homeSystemName = "Home System";
            homePlanetName = "Home Planet";
			homePlanetSize = 76;
			homePlanetType = Planet.EnvironmentType.Terran;
			homePlanet = -1;
			homeSystem = -1;
			// The locals collect percentage values from the file so that each is applied once,
			// after all lines are read. An absent key leaves 0 and the factor unchanged.
			int populationGrowthPercent = 0; int foodProductionPercent = 0; int metalProductionPercent = 0; int researchPercent = 0; int tradePercent = 0; int beamWeaponDamagePercent = 0;
			int projectileWeaponDamagePercent = 0; int missileWeaponDamagePercent = 0; int droneWeaponDamagePercent = 0; int armourHPPercent = 0; int shieldHPPercent = 0; int shieldRegenPercent = 0; int armourRegenPercent = 0; int combatSpeed = 0;
			int groundCombatBonus = 0; int spyRollBonus = 0; int diplomacyBonus = 0; int scanRangeBonus = 0;
			// A missing Content/Races/<raceName>/stats.txt makes File.ReadAllText throw. A null
			// raceName gives the path "Content/Races//stats.txt".
			if (!fakeGen)
			{
				string path = "Content/Races/" + raceName + "/stats.txt";
				string statsText = File.ReadAllText(path);
				// Spaces around '=' are stripped so "Key = Value" becomes "Key=Value" before
				// splitting.
				statsText = statsText.Replace(" = ", "=");
				statsText = statsText.Replace("= ", "=");
				statsText = statsText.Replace(" =", "=");
				// Every '%' is removed from the whole text, so "Research = 15%" reads as 15. Any
				// '%' in lore or names is lost as well.
				statsText = statsText.Replace("%", "");
				// Both kinds of line break become '†' so the text can be split on that one
				// character; a Windows "\r\n" first becomes "††".
				statsText = statsText.Replace("\r", "†");
				statsText = statsText.Replace("\r", "†");
				statsText = statsText.Replace("\n", "†");
				statsText = statsText.Replace("\n", "†");
				// Tabs are removed everywhere, including inside values such as lore text.
				statsText = statsText.Replace("\t", "");
				statsText = statsText.Replace("\t", "");
				// This collapses "††" pairs, so "\r\n" ends as a single separator. Runs from
				// several blank lines can still leave empty entries, and the check below skips
				// those.
				statsText = statsText.Replace("††", "†");
				statsText = statsText.Replace("††", "†");
				List<string> startingTechs = new List<string>();
				string[] lines = statsText.Split('†');
				for (int i = 0; i < lines.Length; i++)
				{
					// A line is skipped when it is empty or starts with "//" or "#". Only the very
					// start counts, so a line that starts with a space before "//" is still
					// parsed.
					if (!(lines[i].Length != 0 && !lines[i].StartsWith("//")) || lines[i].StartsWith("#"))
                    {

                    }
					else
					{
						// Only keyValue[0] and keyValue[1] are read, so any further '=' in a value
						// cuts the value off at that point. A flag key with no '=' only ever reads
						// keyValue[0].
						string[] keyValue = lines[i].Split('=');
						// Keys are matched case-insensitively. For keys with named values, an
						// unrecognised value leaves the earlier setting. Trailing spaces are not
						// trimmed, so "Robotic " matches nothing. A line whose key needs a value
						// but has no '=' makes keyValue[1] throw.
						if (keyValue[0].ToLowerInvariant() == "archetype")
						{
							if (keyValue[1].ToLowerInvariant() == "humanoid")
							{
								this.archetype = Archetype.Humanoid;
							}
							if (keyValue[1].ToLowerInvariant() == "aquatic")
							{
								this.archetype = Archetype.Aquatic;
							}
							if (keyValue[1].ToLowerInvariant() == "robotic")
							{
								this.archetype = Archetype.Robotic;
							}
							if (keyValue[1].ToLowerInvariant() == "reptilian")
							{
								this.archetype = Archetype.Reptilian;
							}
						}
						else if (keyValue[0].ToLowerInvariant() == "lore")
                        {
                            this.lore = keyValue[1];
                        }
                        else if (keyValue[0].ToLowerInvariant() == "homesystemstartype")
						{
							// Each star name maps to a fixed integer code, for example Yellow to
							// 4. The default of 2 is the same code as Orange, so an unknown name
							// keeps Orange's code.
							if (keyValue[1].ToLowerInvariant() == "blue")
							{
								this.homeSystemStarType = 6;
							}
							if (keyValue[1].ToLowerInvariant() == "brightblue")
							{
								this.homeSystemStarType = 7;
							}
							if (keyValue[1].ToLowerInvariant() == "neutron")
							{
								this.homeSystemStarType = 8;
							}
							if (keyValue[1].ToLowerInvariant() == "orangered")
							{
								this.homeSystemStarType = 3;
							}
							if (keyValue[1].ToLowerInvariant() == "orange")
							{
								this.homeSystemStarType = 2;
							}
							if (keyValue[1].ToLowerInvariant() == "redgiant")
							{
								this.homeSystemStarType = 0;
							}
							if (keyValue[1].ToLowerInvariant() == "red")
							{
								this.homeSystemStarType = 1;
							}
							if (keyValue[1].ToLowerInvariant() == "white")
							{
								this.homeSystemStarType = 5;
							}
							if (keyValue[1].ToLowerInvariant() == "yellow")
							{
								this.homeSystemStarType = 4;
							}
							if (keyValue[1].ToLowerInvariant() == "blackhole")
							{
								this.homeSystemStarType = 9;
							}
						}
						else if (keyValue[0].ToLowerInvariant() == "racename")
						{
                            // RaceName fills properName only. name, which comes from the
                            // constructor argument, stays the folder name used in every
                            // Content/Races path.
                            this.properName = keyValue[1];
						}
						else if (keyValue[0].ToLowerInvariant() == "demonym")
                        {
                            this.demonym = keyValue[1];
                        }
                        else if (keyValue[0].ToLowerInvariant() == "demonymplural")
                        {
                            this.demonymplural = keyValue[1];
                        }
                        else if (keyValue[0].ToLowerInvariant() == "homesystemname")
						{
							this.homeSystemName = keyValue[1];
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetname")
						{
							this.homePlanetName = keyValue[1];
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetsize")
						{
							// If parsing fails, TryParse writes 0 here and overwrites the default
							// of 76.
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.homePlanetSize);
						}
						else if (keyValue[0].ToLowerInvariant() == "hugehomeworld")
						{
							// These size flags ignore any value. They and HomePlanetSize overwrite
							// each other in file order, so "HomePlanetSize=90" followed by
							// "MediumHomeworld" ends at 56.
							this.homePlanetSize = 101;
						}
						else if (keyValue[0].ToLowerInvariant() == "largehomeworld")
						{
							this.homePlanetSize = 76;
						}
						else if (keyValue[0].ToLowerInvariant() == "mediumhomeworld")
						{
							this.homePlanetSize = 56;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanettype")
						{
							// An unrecognised planet type keeps the default of Terran.
							if (keyValue[1].ToLowerInvariant() == "terran")
							{
								this.homePlanetType = Planet.EnvironmentType.Terran;
							}
							if (keyValue[1].ToLowerInvariant() == "desert")
							{
								this.homePlanetType = Planet.EnvironmentType.Desert;
							}
							if (keyValue[1].ToLowerInvariant() == "ocean")
							{
								this.homePlanetType = Planet.EnvironmentType.Ocean;
							}
							if (keyValue[1].ToLowerInvariant() == "ice")
							{
								this.homePlanetType = Planet.EnvironmentType.Ice;
							}
							if (keyValue[1].ToLowerInvariant() == "barren")
							{
								this.homePlanetType = Planet.EnvironmentType.Barren;
							}
							if (keyValue[1].ToLowerInvariant() == "gaia")
							{
								this.homePlanetType = Planet.EnvironmentType.Gaia;
							}
							if (keyValue[1].ToLowerInvariant() == "molten")
							{
								this.homePlanetType = Planet.EnvironmentType.Molten;
							}
							if (keyValue[1].ToLowerInvariant() == "swamp")
							{
								this.homePlanetType = Planet.EnvironmentType.Swamp;
							}
							if (keyValue[1].ToLowerInvariant() == "arid")
							{
								this.homePlanetType = Planet.EnvironmentType.Arid;
							}
							if (keyValue[1].ToLowerInvariant() == "tundra")
							{
								this.homePlanetType = Planet.EnvironmentType.Tundra;
							}
							if (keyValue[1].ToLowerInvariant() == "toxic")
							{
								this.homePlanetType = Planet.EnvironmentType.Toxic;
							}
						}
						else if (keyValue[0].ToLowerInvariant() == "crashedshiptype")
						{
							// An unrecognised value keeps the default of Science.
							if (keyValue[1].ToLowerInvariant() == "colony")
							{
								this.crashedShipType = CrashedShipType.Colony;
							}
							if (keyValue[1].ToLowerInvariant() == "industry")
							{
								this.crashedShipType = CrashedShipType.Industry;
							}
							if (keyValue[1].ToLowerInvariant() == "science")
							{
								this.crashedShipType = CrashedShipType.Science;
							}
							if (keyValue[1].ToLowerInvariant() == "warship")
							{
								this.crashedShipType = CrashedShipType.Warship;
							}
							if (keyValue[1].ToLowerInvariant() == "none")
							{
								this.crashedShipType = CrashedShipType.None;
							}
						}
						else if (keyValue[0].ToLowerInvariant() == "colour")
						{
							// The expected form is "R-G-B", for example "Colour = 200-40-40".
							// Fewer than three parts makes rgb[1] or rgb[2] throw. A part that
							// fails to parse becomes 0.
							string[] rgb = keyValue[1].Split('-');
							int red = 0;
							int green = 0;
							int blue = 0;
							int.TryParse(rgb[0], NumberStyles.Any, CultureInfo.InvariantCulture, out red);
							int.TryParse(rgb[1], NumberStyles.Any, CultureInfo.InvariantCulture, out green);
							int.TryParse(rgb[2], NumberStyles.Any, CultureInfo.InvariantCulture, out blue);
							// The unchecked byte cast keeps only the low 8 bits, so 300 becomes
							// 44.
							this.colour = new Color((byte)red, (byte)green, (byte)blue);
							this.hexColourInTacticalCombat = new Colour(this.colour);
							// The glow is built from the colour and a copy at half brightness;
							// 200-40-40 gives 100-20-20.
							this.hexColourInTacticalCombatGlow = new Colour(this.colour, new Color(this.colour.ToVector3() / 2f), 2, false);
						}
						else if (keyValue[0].ToLowerInvariant() == "populationgrowthrate")
						{
							// A repeated percentage key overwrites the local, so only the last
							// line counts. A value that fails to parse resets the local to 0.
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out populationGrowthPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "foodproduction")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out foodProductionPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "metalproduction")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out metalProductionPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "research")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out researchPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "trade")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tradePercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "beamweapondamage")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out beamWeaponDamagePercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "projectileweapondamage")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out projectileWeaponDamagePercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "missileweapondamage")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out missileWeaponDamagePercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "droneweapondamage")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out droneWeaponDamagePercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "armourhp")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out armourHPPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "shieldhp")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out shieldHPPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "shieldregen")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out shieldRegenPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "armourregen")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out armourRegenPercent);
						}
						else if (keyValue[0].ToLowerInvariant() == "combatspeed")
						{
							// CombatSpeed, GroundCombatBonus, SpyRollBonus, Diplomacy and
							// ScanRange are flat amounts that are added after parsing, not
							// percentages.
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out combatSpeed);
						}
						else if (keyValue[0].ToLowerInvariant() == "groundcombatbonus")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out groundCombatBonus);
						}
						else if (keyValue[0].ToLowerInvariant() == "spyrollbonus")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out spyRollBonus);
						}
						else if (keyValue[0].ToLowerInvariant() == "spylimit")
						{
							// SpyLimit writes baseSpyLimit. This constructor's own assignments
							// leave spyLimit at 1.
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.baseSpyLimit);
						}
						else if (keyValue[0].ToLowerInvariant() == "diplomacy")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out diplomacyBonus);
						}
						else if (keyValue[0].ToLowerInvariant() == "scanrange")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out scanRangeBonus);
						}
						else if (keyValue[0].ToLowerInvariant() == "spydeploycost")
						{
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.baseSpyDeployCost);
						}
						else if (keyValue[0].ToLowerInvariant() == "moraleincrease")
						{
							// MoraleIncrease goes straight into its field, with no percentage
							// scaling.
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.moraleIncreaseRaceBonus);
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetmineralrich")
						{
							// The rich flags stack on the default of 4: MineralRich gives 5,
							// UltraRich gives 6, and both together give 7. Each repeated line adds
							// again.
							this.homePlanetOre++;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetorganicrich")
						{
							this.homePlanetFood++;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetmineralultrarich")
						{
							this.homePlanetOre += 2;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetorganicultrarich")
						{
							this.homePlanetFood += 2;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonuscoal")
						{
							// Each bonus line adds its parsed value, which may be negative, to the
							// running count. Two "HomePlanetBonusCoal=2" lines give 4 + 2 + 2 = 8.
							// A value that fails to parse adds 0.
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetCoal += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusuranium")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetUranium += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusancientruins")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetAncientRuins += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusgold")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetGold += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusenergycrystals")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetEnergyCrystals += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetshipcruiser")
						{
							// Flag keys need only the key to be present and ignore any value. No
							// key clears a flag once it is set.
							this.homePlanetShipCruiser = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonuscrashedships")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetCrashedShips += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonuscoaldeepcore")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetCoalExtra += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusuraniumdeepcore")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetUraniumExtra += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusstartingcoal")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetStartingCoal += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusstartinguranium")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetStartingUranium += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusstartingcrashedships")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetStartingCrashedShips += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusstartingruins")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetStartingRuins += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusanomalycargo")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetAnomaliesCargo += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetbonusanomalylifesigns")
						{
							int bonus = 0;
							int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bonus);
							this.homePlanetAnomaliesLifesigns += bonus;
						}
						else if (keyValue[0].ToLowerInvariant() == "homeplanetorbitalscan")
						{
							this.homePlanetOrbitalScan = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "lithovore")
						{
							this.lithovore = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "eatscoal")
						{
							this.eatscoal = true;
						}
                        else if (keyValue[0].ToLowerInvariant() == "revenant")
                        {
                            this.revenant = true;
                        }
                        else if (keyValue[0].ToLowerInvariant() == "nohomeworld")
                        {
                            this.nohomeworld = true;
                        }
                        else if (keyValue[0].ToLowerInvariant() == "lowmetabolism")
						{
							this.lowmetabolism = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "telepathic")
						{
							this.telepathic = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "charismatic")
						{
							this.charismatic = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "creative")
						{
							this.creative = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "uncreative")
						{
							this.uncreative = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "warlord")
						{
							this.warlord = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "blackmarket")
						{
							this.blackMarket = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "lucky")
						{
							this.lucky = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "unlucky")
						{
							this.unlucky = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "transdimensional")
						{
							this.transdimensional = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "ancient")
						{
							this.ancient = true;
						}
						else if (keyValue[0].ToLowerInvariant() == "startingtech")
						{
							// Starting techs are collected into this startingTechs by name.
							startingTechs.Add(keyValue[1]);
						}
                        else if (keyValue[0].ToLowerInvariant() == "colonyterritorysize")
                        {
                            int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.colonyTerritorySize);
                        }
                        else if (keyValue[0].ToLowerInvariant() == "colonygridsize")
                        {
                            int.TryParse(keyValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out this.colonyGridSize);
                        }
					}
				}
				// Percentages become additive multiplier changes: Research = 15 gives 1.15 and
				// Research = -20 gives 0.8. Food and metal go to the *Race factors, not to
				// foodProductionFactor or metalProductionFactor.
				this.populationGrowthRate += populationGrowthPercent * 0.01f;
				this.foodProductionFactorRace += foodProductionPercent * 0.01f;
				this.metalProductionFactorRace += metalProductionPercent * 0.01f;
				this.researchFactor += researchPercent * 0.01f;
				this.tradeFactor += tradePercent * 0.01f;
				this.beamWeaponDamage += beamWeaponDamagePercent * 0.01f;
				this.projectileWeaponDamage += projectileWeaponDamagePercent * 0.01f;
				this.missileWeaponDamage += missileWeaponDamagePercent * 0.01f;
				this.droneWeaponDamage += droneWeaponDamagePercent * 0.01f;
				this.armourHP += armourHPPercent * 0.01f;
				this.shieldHP += shieldHPPercent * 0.01f;
				this.shieldRegen += shieldRegenPercent * 0.01f;
				this.armourRegen += armourRegenPercent * 0.01f;
				this.combatSpeedBonus += combatSpeed;
				this.groundCombatBonusRace += groundCombatBonus;
				this.spyRollBonusRace += spyRollBonus;
				this.diplomacy += diplomacyBonus;
				this.scanRange += scanRangeBonus;
				// Level.galaxy must exist when fakeGen is false. Each of enableLeaders and
				// charismatic takes off a quarter of the galaxy counter, so a counter of 20 gives
				// 20 - 5 - 5 = 10 when both hold.
				this.leaderOfferCounter = Level.galaxy.legendaryLeaderCounter;
				if (this.enableLeaders)
				{
					this.leaderOfferCounter -= Level.galaxy.legendaryLeaderCounter / 4;
				}
				if (this.charismatic)
				{
					this.leaderOfferCounter -= Level.galaxy.legendaryLeaderCounter / 4;
				}
				// Only the Robotic archetype changes anything here: tax changes are disabled and
				// taxBonus is zeroed.
				Archetype archetype = this.archetype;
                if (archetype != Archetype.Humanoid && archetype != Archetype.Aquatic && archetype != Archetype.Reptilian)
                {
					if (archetype == Archetype.Robotic)
					{
						this.enableTaxChange = false;
						this.taxBonus = 0f;
					}
				}
			}
			// Every player slot, including this race's own, gets a starting favour of 50, or 66
			// for a charismatic race, plus zeroed contact counters. Charismatic is only set from
			// the stats file, so fakeGen races always get 50.
			for (int j = 0; j < totalNumPlayers; j++)
			{
				int value = 50;
				if (this.charismatic)
				{
					value = 66;
				}
				this.favour.Add(value);
				this.contactCounter.Add(0);
				this.cutOffContact.Add(0);
			}
			// maxEra is passed to each research field load below; LoadStartingTech passes 999
			// instead.
			int maxEra = 4;
			if (!fakeGen)
			{
				// The unique content files come from the race's folder under this.name. Update
				// runs only after all of this loading has finished.
				Building.LoadIntoPoolFromFile("Content/Races/" + this.name + "/Unique Buildings.txt");
				Module.LoadIntoPoolFromFile("Content/Races/" + this.name + "/Unique Modules.txt");
				Weapon.LoadIntoPoolFromFile("Content/Races/" + this.name + "/Unique Weapons.txt");
				// Level.singleplayerMission must be non-null, because
				// LoadResearchFieldFromFileAndProcess reads mission.realMission without a check.
				this.LoadResearchFields(maxEra, Level.singleplayerMission);
				this.LoadAISettings();
				this.LoadImages();
				this.Update();
			}
		}

		/// <summary>
		/// Builds the StartingTech field through the same layering as the other fields, with an era
		/// cap of 999, then grants each technology in it through AddTechnology with both flags set
		/// to true.
		/// </summary>
		public void LoadStartingTech(Race.Archetype archetype)
		{
			ResearchField researchField = Race.LoadResearchFieldFromFileAndProcess(this, "StartingTech", 999, Level.singleplayerMission, null);
			for (int i = 0; i < researchField.eras.Count; i++)
			{
				for (int j = 0; j < researchField.eras[i].blocks.Count; j++)
				{
					for (int k = 0; k < researchField.eras[i].blocks[j].technologies.Length; k++)
					{
						// Empty slots in a block's technologies array and technologies whose
						// available is false are skipped.
						if (researchField.eras[i].blocks[j].technologies[k] != null && researchField.eras[i].blocks[j].technologies[k].available)
						{
						    this.AddTechnology(researchField.eras[i].blocks[j].technologies[k], true, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces any existing list with five fields in a fixed order, from Physics at index 0 to
		/// Synergies at index 4, each built by the same layering.
		/// </summary>
		private void LoadResearchFields(int maxEra, SingleplayerMission mission)
		{
			this.researchFields = new List<ResearchField>();
			this.researchFields.Add(Race.LoadResearchFieldFromFileAndProcess(this, "Physics", maxEra, mission, null));
			this.researchFields.Add(Race.LoadResearchFieldFromFileAndProcess(this, "Construction", maxEra, mission, null));
			this.researchFields.Add(Race.LoadResearchFieldFromFileAndProcess(this, "BioChem", maxEra, mission, null));
			this.researchFields.Add(Race.LoadResearchFieldFromFileAndProcess(this, "Sociology", maxEra, mission, null));
			this.researchFields.Add(Race.LoadResearchFieldFromFileAndProcess(this, "Synergies", maxEra, mission, null));
		}

		/// <summary>
		/// Layers are applied in order: the base tree, then the archetype tree merged onto it, then
		/// the mission tree (merged or replacing), then the race's replacement instructions. With a
		/// null race, the archetype and replacement layers are skipped and only base and mission
		/// trees are used.
		/// </summary>
		public static ResearchField LoadResearchFieldFromFileAndProcess(Race race, string fieldName, int maxEra, SingleplayerMission mission, string replaceBaseDir)
		{
			// replaceBaseDir swaps the "Base" folder, and it applies to the mission tree's base
			// folder as well.
			string baseDir = "Base";
			if (replaceBaseDir != null)
			{
				baseDir = replaceBaseDir;
			}
			ResearchField researchField = Race.LoadResearchFieldFromFile("Content/TechTrees/" + baseDir + "/", fieldName, maxEra, true, race);
			if (race != null)
			{
				// The archetype folder name is the enum name, for example
				// "Content/TechTrees/Robotic/". The archetype field is passed second to
				// MergeResearchFields.
				ResearchField overwritingResearchField = Race.LoadResearchFieldFromFile("Content/TechTrees/" + race.archetype + "/", fieldName, maxEra, true, race);
				researchField = Race.MergeResearchFields(researchField, overwritingResearchField);
			}
			// Mission trees apply only when realMission is set and the mission folder has a
			// TechTrees directory; otherwise the result so far is kept.
			if (mission.realMission)
			{
				string missionTechTreeDir = mission.directory + "/TechTrees/";
				if (Directory.Exists(missionTechTreeDir))
				{
					if (mission.mergeTechs)
					{
						ResearchField missionField = Race.LoadResearchFieldFromFile(missionTechTreeDir + baseDir + "/", fieldName, maxEra, true, race);
						if (race != null)
						{
							ResearchField missionArchetypeField = Race.LoadResearchFieldFromFile(missionTechTreeDir + race.archetype + "/", fieldName, maxEra, true, race);
							// StartingTech layers are joined with AppendResearchFields, while
							// every other field uses MergeResearchFields. The argument order
							// differs as well: the archetype field comes first when appending and
							// second when merging.
							if (fieldName == "StartingTech")
							{
								missionField = Race.AppendResearchFields(missionArchetypeField, missionField);
							}
							else
							{
								missionField = Race.MergeResearchFields(missionField, missionArchetypeField);
							}
						}
						if (fieldName == "StartingTech")
						{
							researchField = Race.AppendResearchFields(researchField, missionField);
						}
						else
						{
							researchField = Race.MergeResearchFields(researchField, missionField);
						}
					}
					else
					{
						// Without mergeTechs, the mission's base tree replaces everything built so
						// far. A non-null mission archetype tree then replaces that in turn.
						researchField = Race.LoadResearchFieldFromFile(missionTechTreeDir + baseDir + "/", fieldName, maxEra, true, race);
						if (race != null)
						{
							ResearchField missionArchetypeField = Race.LoadResearchFieldFromFile(missionTechTreeDir + race.archetype + "/", fieldName, maxEra, true, race);
							if (missionArchetypeField != null)
							{
								researchField = missionArchetypeField;
							}
						}
					}
				}
			}
			// Race-specific edits come last, so they apply on top of whichever base, archetype or
			// mission layers were used.
			if (race != null)
			{
				string basefile = "Content/Races/" + race.name + "/techReplacementInstructions";
				string folder = "Content/Races/" + race.name + "/techReplacements";
				Race.ReplaceTechsInField(researchField, basefile, folder, race, maxEra);
			}
			return researchField;
		}
	}
}
