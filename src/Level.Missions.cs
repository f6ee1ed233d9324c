/*
 * Sets up a singleplayer mission's whole game state from the mission's directory. GenerateMission
 * reloads the mission and resets Level's shared lists, seed and random stream. It then loads the
 * mission's unique content, picks and configures the races, and builds the galaxy. After that it
 * turns the Orion star's Revenant planet into a home for any race flagged to start there,
 * colonises homeworlds, runs the mission generation passes and finishes with cleanup.
 * GenerateMissionStealHomeworld moves a race's home onto a planet taken from another race.
 * ColoniseAllCleanup and ReAssignPlanetAIs adjust planets and their AI governors. All of these
 * share Level's static fields and Shared.random, so call order and the number of random draws
 * change the generated map.
 */
using CrashReporterDotNET;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
	public static partial class Level
	{
		public static void GenerateMission(SingleplayerMission mission)
		{
			// The argument is used only for its directory: it is replaced by a freshly loaded
			// copy, and every later read uses that copy. The caller's own object is not updated.
			mission = SingleplayerMission.LoadMission(mission.directory);
			singleplayerMission = mission;
			council = new GalacticCouncil();
			diplomacyQueue = new List<Diplomacy.Event>();
			fleets = new List<Fleet>();
			tradeRoutes = new List<TradeRoute>();

			// Each path is set only when the mission directory has that file; otherwise the loader
			// is passed an empty string.
			string nameAI = "";
			string nameP = "";
			if (System.IO.File.Exists(mission.directory + "/" + "shipcaptains.txt")) nameAI = mission.directory + "/" + "shipcaptains.txt";
			if (System.IO.File.Exists(mission.directory + "/" + "planetleaders.txt")) nameP = mission.directory + "/" + "planetleaders.txt";
			Level.LoadShipCaptains(nameAI);
			Level.LoadPlanetLeaders(nameP);
			Level.globalSendShips = new List<Ship>();
			Level.fleets = new List<Fleet>();
			Level.diplomacyQueue = new List<Diplomacy.Event>();
			// Default seed text is three draws from the current Shared.random, each in [12345,
			// 54321), joined by hyphens, for example "23456-40001-12345".
			string text = string.Concat(new object[]
			{
		Shared.random.Next(12345, 54321),
		"-",
		Shared.random.Next(12345, 54321),
		"-",
		Shared.random.Next(12345, 54321)
			});
			if (mission.mapFixedSeed)
			{
				// A fixed-seed mission uses its stored seed, and a null seed becomes an empty
				// string.
				text = mission.mapSeed ?? "";
			}
			Shared.seed = text;
			// Level.random is seeded from the seed text's hash, and Shared.random is pointed at
			// the same instance. From here on, every draw through either name advances one stream,
			// so adding or removing a draw anywhere below shifts all later results. On runtimes
			// that randomise string hashing, the same text can hash differently between processes.
			Level.random = new Random(text.GetHashCode());
			Shared.random = Level.random;
			Level.seed = text;
			Star.ResetNameUsage();
			Galaxy.ResetNameUsage();
			// Crew names get their own seed, offset from the map's hash, so they do not follow the
			// map stream.
			CrewMember.ResetNameUsage(text.GetHashCode() + 1104);

			// The pools are initialised before the mission's unique buildings, modules and weapons
			// are loaded into them from the mission directory.
			Building.Initialise();
			Module.Initialise();
			Weapon.Initialise();
			Building.LoadIntoPoolFromFile(mission.directory + "/" + "Unique Buildings.txt");
			Module.LoadIntoPoolFromFile(mission.directory + "/" + "Unique Modules.txt");
			Weapon.LoadIntoPoolFromFile(mission.directory + "/" + "Unique Weapons.txt");


			Level.myRace = mission.myRace;


			// Asks for the enemies plus the player, for example mapNumEnemies 3 gives 4 races, and
			// passes the preselected entries along.
			PickRaces(mission.mapNumEnemies + 1, mission.mapRacesPreselected, false);

			// Entry i of mapRacesPreselected configures races[i], so this relies on the
			// preselected races sitting at the front of Level.races in the same order.
			for (int i = 0; i < mission.mapRacesPreselected.Count; i++)
			{
				Level.races[i].leader = new Race.Leader(Level.races[i], mission.mapRacesPreselected[i].governmentType);
				// A null or empty leader name keeps whatever name the new Leader gave itself.
				if (mission.mapRacesPreselected[i].leaderName != null && mission.mapRacesPreselected[i].leaderName.Length > 0)
				{
					Level.races[i].leader.name = mission.mapRacesPreselected[i].leaderName;
				}
				// Each AI restriction is only ever switched on here; a false entry leaves the
				// race's existing value alone.
				if (mission.mapRacesPreselected[i].doesNotColonise)
				{
					Level.races[i].AIDoesNotColonise = true;
				}
				if (mission.mapRacesPreselected[i].doesNotScout)
				{
					Level.races[i].AIDoesNotScout = true;
				}
				if (mission.mapRacesPreselected[i].doesNotScan)
				{
					Level.races[i].AIDoesNotScan = true;
				}
				if (mission.mapRacesPreselected[i].doesNotAttack)
				{
					Level.races[i].AIDoesNotAttack = true;
				}
				if (mission.mapRacesPreselected[i].doesNotSpy)
				{
					Level.races[i].AIDoesNotSpy = true;
				}
				// The cap is copied only when positive; zero or a negative value leaves the race's
				// own research cap in place.
				if (mission.mapRacesPreselected[i].researchCap > 0)
				{
					Level.races[i].researchCap = mission.mapRacesPreselected[i].researchCap;
				}
			}
			// Colours are picked with the seeded stream, so they repeat for the same seed.
			PickRaceColours(0, Shared.random);

			for (int i = 0; i < Level.races.Count; i++)
			{
				Race.AddMissionModelsToRace(Level.races[i].name, mission);
				Level.races[i].LoadShipDesignList(-1);
				// Every race except the player and the last race in the list gets a GalaxyAI and
				// default blueprints. The last race gets neither here.
				if (i != Level.myRace && i != Level.races.Count - 1)
				{
					Level.races[i].galaxyAI = new GalaxyAI(mission.mapDifficulty, i);
					Level.races[i].InitDefaultBlueprints();
				}
				Level.races[i].recentDiplomacyOffers = new List<int>();
				// Twelve zero entries are added, one per offer slot, so later code can index them
				// directly.
				for (int j = 0; j < 12; j++)
				{
					Level.races[i].recentDiplomacyOffers.Add(0);
				}
			}
			// The player's blueprints are set up here because the loop above skips myRace.
			Level.races[Level.myRace].InitDefaultBlueprints();
			// The UI is initialised only on the first mission; later calls reuse it.
			if (!MainUI.initialised)
			{
				MainUI.PreInitialize();
				MainUI.Initialize();
			}


			// The galaxy is created with revenant attacks Off. The mission's own attack, rift and
			// legendary-leader settings are then applied by the three setters that follow.
			Level.galaxy = new Galaxy(text, mission.mapAge, mission.mapSize, mission.mapShape, false, mission.mapWormholesEnabled, mission.mapGasColour, Galaxy.RevenantAttackType.Off);
			Level.galaxy.SetRevenantAttackParameters(mission.mapRevenantAttacks, mission.mapRevenantAttackFrequency, mission.mapRevenantAttackCounter, mission.mapRevenantAttackVariance, mission.mapRevenantAttackStrength, mission.mapRevenantAttackFlatStartScore, mission.mapRevenantAttackEscalation, mission.mapRevenantAttackEscalationMult);
			Level.galaxy.SetTemporalRiftParameters(mission.mapTemporalRifts, mission.mapTemporalRiftFrequency, mission.mapTemporalRiftCounter,
				mission.mapTemporalRiftVariance, mission.mapTemporalRiftOpenTime, mission.mapTemporalRiftOpenTimeVariance, mission.mapTemporalRiftCloseTime, mission.mapTemporalRiftCloseTimeVariance);
			Level.galaxy.SetLegendaryLeaderParameters(mission.mapLegendaryLeaders, mission.mapLegendaryLeaderFrequency, mission.mapLegendaryLeaderCounter, mission.mapLegendaryLeaderVariance);
			// Artifacts, special techs and the research tree for the chosen empire age are loaded
			// before GenerateGalaxy runs.
			LoadArtifacts();
			LoadSpecialTechs();
			CreateLevelResearch(mission.mapEmpireAge);

			Level.galaxy.GenerateGalaxy(false, true, mission.mapEmpireAge, mission.map2D, false, false);

			for (int i = 0; i < Level.races.Count; i++)
			{
				Level.races[i].LoadAISettings();
				Level.races[i].LoadImages();
				Level.races[i].Update();
				// Completes eras 0 to mapTechEraCompleted − 1 for every race; for example, 2
				// researches eras 0 and 1.
				if (mission.mapTechEraCompleted > 0)
				{
					for (int j = 0; j < mission.mapTechEraCompleted; j++)
					{
						Level.races[i].ResearchEntireEra(j);
					}
				}
			}

			Level.turn = 0;
			GameOptions.lastSavedSlotNumber = -1;
			Level.difficultyLevel = mission.mapDifficulty;
			CreateLevelInitialiseAI();
			// The star field and sensor treaties are rebuilt only when a galaxy screen already
			// exists.
			if (GalaxyScreen.instance != null)
			{
				GalaxyScreen.instance.BuildStarField();
				GalaxyScreen.instance.WorkOutSensorTreaties();
			}


			Shared.victoryConditionMet = VictoryScreen.VictoryCondition.None;
			victoryCondition = VictoryScreen.VictoryCondition.None;
			// The diplomacy and popup queues are replaced after AI setup, so anything queued by
			// the earlier steps is discarded.
			Level.diplomacyQueue = new List<Diplomacy.Event>();
			MainUI.popupQueue = new List<MainUI.PopupInfo>();

			for (int r = 0; r < Level.races.Count; r++)
			{
				// A race flagged this way is given the Orion star as its home system and is marked
				// as having visited it.
				if (Level.races[r].homeworldRevenantConquer)
				{
					Planet planet = null;
					Level.races[r].homeSystem = Level.galaxy.orion.starNumber;
					Level.galaxy.orion.visited[r] = true;

					// The last Revenant-environment planet in the star's list becomes the race's
					// home planet.
					for (int i = 0; i < Level.galaxy.orion.planets.Count; i++)
					{
						if (Level.galaxy.orion.planets[i].environmentType == Planet.EnvironmentType.Revenant)
						{
							Level.races[r].homePlanet = i;
							planet = Level.galaxy.orion.planets[i];
						}
					}
					// Ruins, crashed-ship value, homeworld flag, cloaking and all deposits are
					// cleared, and the planet is renamed, before any colonies are placed.
					planet.ruins = 0;
					planet.crashedship = 0;
					planet.Homeworld = false;
					planet.cloaked = false;
					planet.name = "Revenant Homeworld";
					planet.deposits = new List<Deposit>();
					// The blueprint is built for Level.revenants, but the colony it is applied to
					// belongs to race r.
					ColonyBlueprint milShipCB = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.MilitaryShipyard, Level.revenants);
					// The first colony goes at square numGridsy * numGridsx / 2; for a 20 × 10
					// grid that is square 100. The next two colonies add numGridsx / 4 and
					// numGridsx / 2, giving squares 105 and 110.
					planet.ColonisePlanet(planet.numGridsy * planet.numGridsx / 2, r);
					planet.colonies[planet.colonies.Count - 1].ApplyBlueprint(milShipCB, false, true, true);
					int homeworldSQ = planet.colonies[planet.colonies.Count - 1].sq;
					// Candidate squares are the radius-5 list around the colony minus its radius-2
					// list, so no building lands right beside the colony.
					List<int> freeSQ = Shared.RecursiveHexList(homeworldSQ, planet.numGridsx, planet.numGridsy, 5, true);
					List<int> nearSQ = Shared.RecursiveHexList(homeworldSQ, planet.numGridsx, planet.numGridsy, 2, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}

					// Each pick removes its own radius-1 neighbourhood from the candidates, so the
					// six picks (ruin1 to ruin5, then ruin7) never share or touch each other's
					// squares.
					int ruin1SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin1SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					int ruin2SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin2SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					int ruin3SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin3SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					int ruin4SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin4SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					int ruin5SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin5SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					int ruin7SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					// All six picked squares get an ancient building for race r: two cannons, a
					// bunker, a reactor, a farm and a starbase.
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Ground Cannon"), ruin1SQ, r, planet.numGridsx, planet.numGridsy), ruin1SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Ground Cannon"), ruin2SQ, r, planet.numGridsx, planet.numGridsy), ruin2SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Storage Bunker"), ruin3SQ, r, planet.numGridsx, planet.numGridsy), ruin3SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Nuclear Reactor"), ruin4SQ, r, planet.numGridsx, planet.numGridsy), ruin4SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Subterranean Farm"), ruin5SQ, r, planet.numGridsx, planet.numGridsy), ruin5SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Starbase"), ruin7SQ, r, planet.numGridsx, planet.numGridsy), ruin7SQ, r, true);
					// Every building sitting on one of the picked squares gets an underground road
					// to the newest colony, which is the last entry in planet.colonies.
					for (int i = 0; i < planet.infrastructure.Count; i++)
					{
						if (planet.infrastructure[i].sq == ruin1SQ || planet.infrastructure[i].sq == ruin2SQ ||
							planet.infrastructure[i].sq == ruin3SQ || planet.infrastructure[i].sq == ruin4SQ ||
							planet.infrastructure[i].sq == ruin5SQ || planet.infrastructure[i].sq == ruin7SQ)
						{
							planet.AutoRoad(planet.colonies.Count - 1, i, Road.RoadType.UnderGround);
						}
					}

					// The second colony uses a Residential blueprint, with the same spacing
					// procedure as the first.
					milShipCB = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Residential, Level.revenants);
					planet.ColonisePlanet(planet.numGridsy * planet.numGridsx / 2 + planet.numGridsx / 4, r);
					planet.colonies[planet.colonies.Count - 1].ApplyBlueprint(milShipCB, false, true, true);
					homeworldSQ = planet.colonies[planet.colonies.Count - 1].sq;
					freeSQ = Shared.RecursiveHexList(homeworldSQ, planet.numGridsx, planet.numGridsy, 5, true);
					nearSQ = Shared.RecursiveHexList(homeworldSQ, planet.numGridsx, planet.numGridsy, 2, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}

					ruin1SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin1SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin2SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin2SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin3SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin3SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin4SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin4SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin5SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin5SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin7SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					// Only four of the six drawn squares get buildings here. The other draws still
					// consume random numbers, so removing them would change every later seeded
					// result.
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Research Lab"), ruin1SQ, r, planet.numGridsx, planet.numGridsy), ruin1SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Research Lab"), ruin3SQ, r, planet.numGridsx, planet.numGridsy), ruin3SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Subterranean Farm"), ruin5SQ, r, planet.numGridsx, planet.numGridsy), ruin5SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Subterranean Farm"), ruin2SQ, r, planet.numGridsx, planet.numGridsy), ruin2SQ, r, true);
					for (int i = 0; i < planet.infrastructure.Count; i++)
					{
						if (planet.infrastructure[i].sq == ruin1SQ || planet.infrastructure[i].sq == ruin2SQ ||
							planet.infrastructure[i].sq == ruin3SQ || planet.infrastructure[i].sq == ruin4SQ ||
							planet.infrastructure[i].sq == ruin5SQ || planet.infrastructure[i].sq == ruin7SQ)
						{
							planet.AutoRoad(planet.colonies.Count - 1, i, Road.RoadType.UnderGround);
						}
					}

					// The third colony uses an Industry blueprint; here the squares picked first
					// and last are drawn but not built on.
					milShipCB = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Industry, Level.revenants);
					planet.ColonisePlanet(planet.numGridsy * planet.numGridsx / 2 + planet.numGridsx / 2, r);
					planet.colonies[planet.colonies.Count - 1].ApplyBlueprint(milShipCB, false, true, true);
					homeworldSQ = planet.colonies[planet.colonies.Count - 1].sq;
					freeSQ = Shared.RecursiveHexList(homeworldSQ, planet.numGridsx, planet.numGridsy, 5, true);
					nearSQ = Shared.RecursiveHexList(homeworldSQ, planet.numGridsx, planet.numGridsy, 2, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}

					ruin1SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin1SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin2SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin2SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin3SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin3SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin4SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin4SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin5SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					nearSQ = Shared.RecursiveHexList(ruin5SQ, planet.numGridsx, planet.numGridsy, 1, true);
					for (int i = 0; i < nearSQ.Count; i++)
					{
						freeSQ.Remove(nearSQ[i]);
					}
					ruin7SQ = freeSQ[Shared.random.Next(0, freeSQ.Count)];
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Core Drill"), ruin2SQ, r, planet.numGridsx, planet.numGridsy), ruin2SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Core Drill"), ruin3SQ, r, planet.numGridsx, planet.numGridsy), ruin3SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Core Drill"), ruin4SQ, r, planet.numGridsx, planet.numGridsy), ruin4SQ, r, true);
					planet.AddInfrastructure(new Infrastructure(Building.Fetch("Ancient Subterranean Farm"), ruin5SQ, r, planet.numGridsx, planet.numGridsy), ruin5SQ, r, true);
					for (int i = 0; i < planet.infrastructure.Count; i++)
					{
						if (planet.infrastructure[i].sq == ruin1SQ || planet.infrastructure[i].sq == ruin2SQ ||
							planet.infrastructure[i].sq == ruin3SQ || planet.infrastructure[i].sq == ruin4SQ ||
							planet.infrastructure[i].sq == ruin5SQ || planet.infrastructure[i].sq == ruin7SQ)
						{
							planet.AutoRoad(planet.colonies.Count - 1, i, Road.RoadType.UnderGround);
						}
					}

					// Ownership of the planet and of every colony is set to r after all three
					// colonies are built.
					planet.originalOwner = r;
					planet.owner = r;
					for (int i = 0; i < planet.colonies.Count; i++)
					{
						planet.colonies[i].owner = r;
					}
					// A scout mission is completed for every map square, so race r sees the whole
					// planet.
					for (int i = 0; i < planet.map.Length; i++)
					{
						planet.CompleteScoutMission(i, null, r);
					}
					// The revenant flag is switched on only while CreateLevelColoniseHomeworlds
					// runs and is cleared in the loop just after it.
					Level.races[r].revenant = true;
				}
			}

			CreateLevelColoniseHomeworlds(mission.mapEmpireAge);
			for (int r = 0; r < Level.races.Count; r++)
			{
				if (Level.races[r].homeworldRevenantConquer)
				{
					Level.races[r].revenant = false;
				}
			}
			// The mission passes run in this order: destroy, construct, colonise, then steal
			// homeworlds. The steal pass therefore sees ownership as the colonise pass left it.
			GenerateMissionDestroyPlanets();
			GenerateMissionConstructPlanets();
			GenerateMissionColonisePlanets();
			GenerateMissionStealHomeworld();
			ExecuteTradeRouteAI();
			CreateLevelForceTwoTurns();
			// A forced recapture marks the revenants as released now rather than next turn and
			// re-enables release before activating the event.
			if (mission.triggerRevenantRecaptureEvent)
			{
				Level.galaxy.revenantsReleased = true;
				Level.galaxy.revenantsReleaseNextTurn = false;
				mission.revenantReleaseDisabled = false;
				RevenantActivateEventForced();
			}

			MainUI.taskBar.Clear();
			// The turn is reset again so the game starts at turn zero, whatever the steps since
			// the first reset did to it.
			Level.turn = 0;

			// First Contact and Galactic Empire ages both run the same advance step, each passed
			// its own age.
			if (mission.mapEmpireAge == Level.EmpireAge.FirstContact)
			{
				CreateLevelFirstContactAdvance(mission.mapEmpireAge);
			}
			if (mission.mapEmpireAge == Level.EmpireAge.GalacticEmpire)
			{
				CreateLevelFirstContactAdvance(mission.mapEmpireAge);
			}
			CreateLevelCleanup();

			// Each race gets default tax rates only after cleanup has run.
			for (int i = 0; i < Level.races.Count; i++)
			{
				SetDefaultTaxRates(i);
			}

			RenameHomeworlds();
			RevertAllAncientRuins();
			ReFindPlanets();

			// PreWarp games skip re-exploring, leaving colonised worlds unexplored.
			if (mission.mapEmpireAge != Level.EmpireAge.PreWarp)
			{
				ReexploreColonisedWorlds();
			}
		}

		/// <summary>
		/// Strips a planet down for colonise-all setups. Barren, molten and toxic worlds lose their
		/// food and fuel economy in favour of ore and geothermal power. Every planet loses its
		/// ruins and wrecks, and non-homeworlds are unterraformed. When assignAI is true, the
		/// planet also gets a balanced governor in maintenance mode.
		/// </summary>
		private static void ColoniseAllCleanup(Planet planet, bool assignAI)
		{
			if (planet.environmentType == Planet.EnvironmentType.Barren || planet.environmentType == Planet.EnvironmentType.Molten || planet.environmentType == Planet.EnvironmentType.Toxic)
			{
				planet.replaceDeposit(Deposit.DepositType.Coal, Deposit.DepositType.GeothermalVent);
				planet.replaceDeposit(Deposit.DepositType.CrashedShip, Deposit.DepositType.GeothermalVent);
				// One Geothermal Power Plant instance is passed as the replacement for every
				// matching building on the planet.
				Infrastructure building = new Infrastructure(Building.Fetch("Geothermal Power Plant"), 0, planet.owner, planet.numGridsx, planet.numGridsy);
				// A fossil-fuel building making over 50 energy, or a research-bonus or wind
				// building, is replaced. The second check reads infrastructure[i] after a possible
				// first replacement, so it tests the new building. For example, a fossil plant
				// making 60 energy is replaced, while one making 50 is kept.
				for (int i = 0; i < planet.infrastructure.Count; i++)
				{
					if ((planet.infrastructure[i].building.fossilfuel && planet.infrastructure[i].building.baseEnergyPerTurn > 50) || planet.infrastructure[i].building.researchPercentageBonusBase > 0)
						planet.ReplaceInfrastructure(building, i);
					if ((planet.infrastructure[i].building.fossilfuel && planet.infrastructure[i].building.baseEnergyPerTurn > 50) || planet.infrastructure[i].building.energyPerWind > 0)
						planet.ReplaceInfrastructure(building, i);
				}

				// Food deposits become ore and land animals become Invalid. Coffee becomes
				// neodymium, and cactus, fish and coral metal become ore.
				planet.foodRoll = 0;
				planet.replaceDeposit(Deposit.DepositType.Food, Deposit.DepositType.Ore);
				planet.replaceDeposit(Deposit.DepositType.LandAnimals, Deposit.DepositType.Invalid);
				planet.replaceDeposit(Deposit.DepositType.CoffeeBeans, Deposit.DepositType.Neodymium);
				planet.replaceDeposit(Deposit.DepositType.Cactus, Deposit.DepositType.Ore);
				planet.replaceDeposit(Deposit.DepositType.Fish, Deposit.DepositType.Ore);
				planet.replaceDeposit(Deposit.DepositType.CoralMetal, Deposit.DepositType.Ore);

				int numOre = 0;
				for (int i = 0; i < planet.deposits.Count; i++)
				{
					if (planet.deposits[i].type == Deposit.DepositType.Ore)
					{
						numOre++;
					}
				}

				// Ore is capped at mineralRoll × 18. For example, mineralRoll 2 gives a cap of 36,
				// so 40 ore deposits have 4 turned into Invalid.
				if (numOre > planet.mineralRoll * 6 * 3)
				{
					int difference = numOre - planet.mineralRoll * 6 * 3;
					planet.replaceDeposit(Deposit.DepositType.Ore, Deposit.DepositType.Invalid, difference);
				}

				// Invalid deposits, and any food-type deposits the replacements did not convert,
				// are destroyed.
				for (int i = 0; i < planet.deposits.Count; i++)
				{
					if (planet.deposits[i].type == Deposit.DepositType.Invalid)
					{
						planet.deposits[i].Destroy();
					}
					if (planet.deposits[i].type == Deposit.DepositType.Food)
					{
						planet.deposits[i].Destroy();
					}
					if (planet.deposits[i].type == Deposit.DepositType.LandAnimals)
					{
						planet.deposits[i].Destroy();
					}
					if (planet.deposits[i].type == Deposit.DepositType.CoffeeBeans)
					{
						planet.deposits[i].Destroy();
					}
					if (planet.deposits[i].type == Deposit.DepositType.Cactus)
					{
						planet.deposits[i].Destroy();
					}
					if (planet.deposits[i].type == Deposit.DepositType.Fish)
					{
						planet.deposits[i].Destroy();
					}
					if (planet.deposits[i].type == Deposit.DepositType.CoralMetal)
					{
						planet.deposits[i].Destroy();
					}
				}
				// The map and deposits are refreshed before the buildings are checked against
				// them.
				planet.UpdateMap(false);
				planet.UpdateDeposits();
				// Any building producing metal per ore deposit or food per hex becomes an Ore
				// Refinery; the second check again sees the replacement.
				Infrastructure infrastructure = new Infrastructure(Building.Fetch("Ore Refinery"), 0, planet.owner, planet.numGridsx, planet.numGridsy);
				for (int i = 0; i < planet.infrastructure.Count; i++)
				{
					if (planet.infrastructure[i].building.metalPerOreDeposit > 0)
					{
						planet.ReplaceInfrastructure(infrastructure, i);
					}
					if (planet.infrastructure[i].building.foodPerHex > 0)
					{
						planet.ReplaceInfrastructure(infrastructure, i);
					}
				}
			}
			// On every planet, whatever its environment, ruin, crashed-ship and excavated deposits
			// are destroyed.
			for (int i = 0; i < planet.deposits.Count; i++)
			{
				if (planet.deposits[i].type == Deposit.DepositType.AncientRuins || planet.deposits[i].type == Deposit.DepositType.CrashedShip || planet.deposits[i].type == Deposit.DepositType.ExcavatedRuins || planet.deposits[i].type == Deposit.DepositType.ExcavatedRuins2 || planet.deposits[i].type == Deposit.DepositType.ExcavatedShip)
				{
					planet.deposits[i].Destroy();
				}
			}
			// Homeworlds keep their terraforming; every other planet is unterraformed.
			if (!planet.Homeworld)
			{
				planet.Unterraform();
			}
			planet.UpdateMap(false);
			planet.UpdateDeposits();
			planet.UpdateStats(true);
			// The governor is bound to the planet and stats are recomputed so it starts from the
			// updated values.
			if (assignAI)
			{
				planet.aiGovernor = new PlanetAI(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
				planet.aiGovernor.maintenanceMode = true;
				planet.aiGovernor.SetPlanet(planet);
				planet.UpdateStats(true);
			}
		}

		/// <summary>
		/// Walks every planet in the galaxy. Planets with no owner (owner below 0), null entries
		/// and planets that no longer exist are left as they are. The player's planets lose their
		/// governor. Every other owned planet gets a new balanced maintenance-mode governor,
		/// replacing any it had.
		/// </summary>
		private static void ReAssignPlanetAIs()
		{
			for (int i = 0; i < Level.galaxy.stars.Count; i++)
			{
				for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
				{
					if (Level.galaxy.stars[i].planets[j] != null && Level.galaxy.stars[i].planets[j].exists && Level.galaxy.stars[i].planets[j].owner >= 0)
					{
						if (Level.galaxy.stars[i].planets[j].owner == Level.myRace)
						{
							Level.galaxy.stars[i].planets[j].aiGovernor = null;
						}
						else
						{
							Level.galaxy.stars[i].planets[j].aiGovernor = new PlanetAI(Level.difficultyLevel, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
							Level.galaxy.stars[i].planets[j].aiGovernor.maintenanceMode = true;
							Level.galaxy.stars[i].planets[j].aiGovernor.SetPlanet(Level.galaxy.stars[i].planets[j]);
						}
					}
				}
			}
		}

		/// <summary>
		/// For each race with stealPlanetFromRace ≥ 0, hands it a planet of the named environment
		/// type owned by that other race. Races are processed in index order, so a planet already
		/// taken for an earlier race no longer counts as the victim's for later ones.
		/// </summary>
		private static void GenerateMissionStealHomeworld()
		{
			for (int r = 0; r < Level.races.Count; r++)
			{
				if (Level.races[r].stealPlanetFromRace >= 0)
				{
					Planet.EnvironmentType envType = Level.races[r].stealPlanetFromRaceType;
					int originalOwner = Level.races[r].stealPlanetFromRace;
					string coreOrEdge = Level.races[r].stealPlanetFromRaceCondition;
					// Distances are measured from the victim race's home star.
					Star origHomeworld = Level.galaxy.stars[Level.races[Level.races[r].stealPlanetFromRace].homeSystem];
					Planet planet = null;
					float closestDistance = float.MaxValue;
					Planet edgeplanet = null;
					float edgeDistance = float.MinValue;

					List<Planet> candidates = new List<Planet>();
					// A candidate must exist, belong to the victim, match the environment type,
					// not be a homeworld, and lie outside the victim's home system.
					for (int i = 0; i < Level.galaxy.stars.Count; i++)
					{
						for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
						{
							if (Level.galaxy.stars[i].planets[j] != null && Level.galaxy.stars[i].planets[j].exists)
							{
								if (Level.galaxy.stars[i].planets[j].owner == originalOwner)
								{
									if (Level.galaxy.stars[i].planets[j].environmentType == envType)
									{
										if (!Level.galaxy.stars[i].planets[j].Homeworld)
										{
											if (!(Level.galaxy.stars[i].planets[j].parentStar.starNumber == Level.races[originalOwner].homeSystem))
											{
												candidates.Add(Level.galaxy.stars[i].planets[j]);

												// Distance is measured between stars, so planets in
												// one system tie. Strict < and > keep the first one
												// found in star and planet order. For example,
												// distances 10, 30 and 30 give core the planet at 10
												// and edge the first planet at 30.
												float distance = Vector3.Distance(Level.galaxy.stars[i].StarPosition, origHomeworld.StarPosition);
												if (distance < closestDistance)
												{
													closestDistance = distance;
													planet = Level.galaxy.stars[i].planets[j];
												}

												if (distance > edgeDistance)
												{
													edgeDistance = distance;
													edgeplanet = Level.galaxy.stars[i].planets[j];
												}
											}
										}
									}
								}
							}
						}
					}
					// The condition is compared case-insensitively against "edge" and "core". Any
					// other value, or no candidate, leaves the race's home unchanged.
					if (coreOrEdge.ToLowerInvariant() == "edge" && edgeplanet != null)
					{
						// The planet is conquered for r and made r's homeworld and home system.
						// The victim's home fields are not touched.
						edgeplanet.ConquerPlanet(r, true);
						edgeplanet.originalOwner = r;
						Level.races[r].homeSystem = edgeplanet.parentStar.starNumber;
						Level.races[r].homePlanet = edgeplanet.planetNumber;
						edgeplanet.Homeworld = true;
					}
					if (coreOrEdge.ToLowerInvariant() == "core" && planet != null)
					{
						planet.ConquerPlanet(r, true);
						planet.originalOwner = r;
						Level.races[r].homeSystem = planet.parentStar.starNumber;
						Level.races[r].homePlanet = planet.planetNumber;
						planet.Homeworld = true;
					}
				}
			}
		}
	}
}
