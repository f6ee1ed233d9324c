/*
 * Builds a race's ship design list from design files on disk, and parses research field text files
 * into eras, blocks and technologies. LoadShipDesignList first rebuilds the tech lookup. It then
 * loads default, mission and save-slot design files, fills in modules based on file names, and
 * passes non-editable designs through HaveTechForShip. Next it records the special designs it
 * finds by name, appends premade probe and spy designs, and finally sorts the list by ship class.
 * LoadResearchFieldFromFile reads a field file line by line as key=value pairs, keeping the
 * current era, block, slot and technology as running state, then passes the finished field to
 * UpdateTechDescriptions to fill placeholders in descriptions. FindShipDesign searches the list
 * that this loading produces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
	public partial class Race
	{
		/// <summary>
		/// Rebuilds shipDesigns from scratch. If slotNumber is below zero, the race's current
		/// editable designs are kept and no save slot is read. If it is above zero, those designs
		/// are dropped and the .ship files of that save slot are added. Zero does neither. The
		/// special design fields such as mineDesign, droneDesign, satelliteDesign and the
		/// crashed-ship designs are assigned during this method.
		/// </summary>
		public void LoadShipDesignList(int slotNumber = -1)
		{
			// Runs before any design file is read, so every later step sees a freshly rebuilt
			// techlookup.
			this.UpdateTechLookup();

			/// clear it, and load in our defaults
			if (shipDesigns == null) shipDesigns = new List<Ship>();

			
			/// first, remember our custom designs
			List<Ship> oldShipDesigns = new List<Ship>();
			// Editable designs survive a reload only when no save slot is requested. With
			// slotNumber 0 or above, the list built below contains no earlier designs.
			if (slotNumber < 0)
			{
				for (int i = 0; i < shipDesigns.Count; i++)
				{
					if (shipDesigns[i].shipDesign.editable == true) oldShipDesigns.Add(shipDesigns[i]);
				}
			}
			
			shipDesigns = new List<Ship>();
			List<string> files = new List<string>();
			
			// copy my race default designs
			string race = name;
			string directoryToLook = race;
			// When this text file exists, its entire contents are used as given as the folder name
			// for default designs, so one race can read another folder's designs.
			string filename = "Content/Races/" + race + "/useModelsOverride.txt";
			if (File.Exists(filename))
			{
				directoryToLook = File.ReadAllText(filename);
			}

			// The player's race in a real mission that sets dontUseDefaultShipDesigns skips the
			// stock defaults. In every other case, all .ship files in the race's
			// DefaultShipDesigns folder under the content root are read.
			if (Level.singleplayerMission != null && Level.singleplayerMission.realMission && Level.singleplayerMission.dontUseDefaultShipDesigns && number == Level.myRace)
			{
				
			}
			else
			{
				string sourceDirectory = Path.Combine(Shared.Content.RootDirectory, "Races/" + directoryToLook + "/DefaultShipDesigns/");
				string[] fileNames = Directory.GetFiles(sourceDirectory, "*.ship");
				files.AddRange(fileNames);
			}
			
			// A real mission can add its own designs from a Ship Designs subfolder of the mission
			// directory. The folder is optional and is skipped when absent.
			if (Level.singleplayerMission != null && Level.singleplayerMission.realMission)
			{
					string sourceDir = Path.Combine(Level.singleplayerMission.directory, "Ship Designs/" + directoryToLook + "/DefaultShipDesigns/");
					if (Directory.Exists(sourceDir))
					{
						string[] fileNames = Directory.GetFiles(sourceDir, "*.ship");
						files.AddRange(fileNames);
					}
				
			}
			
			// Only positive slot numbers read saved custom designs. The slot folder is created
			// when missing, because Directory.GetFiles throws on a folder that does not exist.
			if (slotNumber > 0)
			{
				string dir = GameOptions.GetShipSaveFilePath(this.name, slotNumber);

				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				string[] customFiles = Directory.GetFiles(dir, "*.ship");
				files.AddRange(customFiles);
			}

			// Files are processed in the order gathered: race defaults, then mission designs, then
			// slot designs. A file for which ModularShip.Load returns null is skipped.
			for (int i = 0; i < files.Count; i++)
			{
				ModularShip modularShip = ModularShip.Load(files[i], this.name);

				if (modularShip != null)
				{
					Ship ship = new Ship(modularShip, number);
					ship.shipDesign.UpdateStats(number);
					
					#region check if its one of the default ships that we may need in a pinch?
					// Names are compared in lowercase. If several files carry one of these names,
					// the last one loaded wins, since each match overwrites the field.
					if (ship.shipDesign.shipName.ToLowerInvariant() == "colony ship") this.crashedShipDesignColony = ship;
					if (ship.shipDesign.shipName.ToLowerInvariant() == "asteroid miner") this.crashedShipDesignMiner = ship;
					if (ship.shipDesign.shipName.ToLowerInvariant() == "science vessel") this.crashedShipDesignScience = ship;
					if (ship.shipDesign.shipName.ToLowerInvariant() == "war cruiser") this.crashedShipDesignWar = ship;
					#endregion

					///	Auto-add missing modules
					
					if (ship.shipDesign.editable == false && ship.shipDesign.buildable == true)
					{
						// Only stock designs, meaning not editable but buildable, get modules
						// filled in here. The keyword tests look at the file name, not the design
						// name: the text after the last forward slash, minus .ship, with slashes
						// removed and underscores turned into spaces. For example, a path ending
						// in /Heavy_Missile_Frigate.ship gives Heavy Missile Frigate.
						int direc = files[i].LastIndexOf("/");
						string name = files[i];
						name = name.Substring(direc + 1, name.Length - direc - 1);
						name = name.Replace(".ship", "");
						name = name.Replace("/", "");
						name = name.Replace("\\", "");
						name = name.Replace("_", " ");

						// Each keyword test is independent and case-sensitive, so one name can
						// trigger several fills in this order. A file named Beam_Combat gets Beam
						// modules and then BestWeapon modules, and Heavy Missile Frigate gets
						// Missile modules unless its class is already Missile.
						if (name.Contains("AssaultCarrier"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.AssaultCarrier);
						}
						if (name.Contains("Beam"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.Beam);
						}
						if (name.Contains("Missile") && ship.shipDesign.shipClass != Ship.ShipClass.Missile)
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.Missile);
						}
						if (name.Contains("Projectile"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.Projectile);
						}
						if (name.Contains("Combat"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.BestWeapon);
						}
                        // The trailing space means War must be followed by another word, as in War
                        // Cruiser from War_Cruiser.ship. A name that ends in War does not match.
                        if (name.Contains("War "))
                        {
                            ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.BestWeapon);
                        }
                        if (name.Contains("Fighter Squad"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.FighterSquad);
						}
						if (name.Contains("Bomb"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.Bomber);
						}
						if (name.Contains("Troop"))
						{
							ShipDesignCreator.AddModulesToShip(ship, ShipDesignCreator.ShipType.TroopTransport);
						}
					}
					

					// Attachments and stats are refreshed after any module fill, and then
					// HaveTechForShip decides whether the design joins the list. The crashed-ship
					// fields above are set even when the design is rejected, and the editable
					// designs kept earlier are appended afterwards without this check.
					ship.UpdateModulesAndWeaponsAttached();
					ship.UpdateStats();
					bool saveShipDesign = HaveTechForShip(ship);
					if (saveShipDesign) 
					{
						shipDesigns.Add(ship);
					}
					ship.shipDesign.shipName = ship.shipDesign.shipName;
				}
			}
			
			/// add back the old designs
			shipDesigns.AddRange(oldShipDesigns);
			
			/// some blank designs in the current list can crash stuff, cull the herd a little
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				// Entries without a shipDesign are removed in place. Stepping i back ensures the
				// element that slides into slot i is not skipped.
				if (shipDesigns[i].shipDesign == null)
				{
					shipDesigns.RemoveAt(i);
					i--;
				}
			}

			// Every remaining design, including the kept editable ones, has its name copied from
			// shipDesign.shipName, and the special designs are picked out by lowercase name. Every
			// name check also requires buildable to be false, and mine and missile additionally
			// require the Fighter class.
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				#region Figure out special ship designs
				bool isAStation = false;
				bool isAnOrbitalCannon = false;
				bool isADroneFighter = false;
				bool isADroneFighterHeavy = false;
				shipDesigns[i].name = shipDesigns[i].shipDesign.shipName;

				if (shipDesigns[i].name.ToLowerInvariant() == "mine" && shipDesigns[i].shipClass == Ship.ShipClass.Fighter && shipDesigns[i].shipDesign.buildable == false)
				{
					mineDesign = shipDesigns[i];
				}
				if (shipDesigns[i].name.ToLowerInvariant() == "missile" && shipDesigns[i].shipClass == Ship.ShipClass.Fighter && shipDesigns[i].shipDesign.buildable == false)
				{
					missileDesign = shipDesigns[i];
				}
				if (shipDesigns[i].name.ToLowerInvariant() == "fighter" && shipDesigns[i].shipDesign.buildable == false)
				{
					droneDesign = shipDesigns[i];
					isADroneFighter = true;
				}
				if (shipDesigns[i].name.ToLowerInvariant() == "heavy fighter" && shipDesigns[i].shipDesign.buildable == false)
				{
					droneDesignHeavy = shipDesigns[i];
					isADroneFighterHeavy = true;
				}
				if (shipDesigns[i].name.ToLowerInvariant() == "planet" && shipDesigns[i].shipDesign.buildable == false)
				{
					planetShip = shipDesigns[i];
				}
				if (shipDesigns[i].name.ToLowerInvariant() == "satellite" && shipDesigns[i].shipDesign.buildable == false)
				{
					satelliteDesign = shipDesigns[i];
				}
				if (shipDesigns[i].name.ToLowerInvariant() == "orbital cannon" && shipDesigns[i].shipDesign.buildable == false)
				{
					orbitalCannonDesign = shipDesigns[i];
					isAnOrbitalCannon = true;
					// The module fill below gives precedence to orbital cannon, then station, then
					// drone fighter, then heavy drone. The hull check that follows can set
					// isAStation again, but the else-if chain still lets the cannon fill win.
					isAStation = false;
				}
				// A design counts as a station when its first hull is of Structure class, so every
				// design needs at least one hull here.
				if (shipDesigns[i].shipDesign.hulls[0].shipClass == Ship.ShipClass.Structure)
				{
					isAStation = true;
				}
				if (isAnOrbitalCannon)
				{
					ShipDesignCreator.AddModulesToShip(shipDesigns[i], ShipDesignCreator.ShipType.OrbitalCannon);
				}
				else if (isAStation)
				{
					ShipDesignCreator.AddModulesToShip(shipDesigns[i], ShipDesignCreator.ShipType.Station);
				}
				else if (isADroneFighter)
				{
					ShipDesignCreator.AddModulesToShip(shipDesigns[i], ShipDesignCreator.ShipType.DroneFighter);
				}
				else if (isADroneFighterHeavy)
				{
					ShipDesignCreator.AddModulesToShip(shipDesigns[i], ShipDesignCreator.ShipType.DroneFighterHeavy);
				}
				// Only designs that received a module fill in this loop have their attachments and
				// stats recomputed.
				if (isAnOrbitalCannon || isAStation || isADroneFighter || isADroneFighterHeavy)
				{
					shipDesigns[i].UpdateModulesAndWeaponsAttached();
					shipDesigns[i].UpdateStats();
				}
				#endregion
			}
			
			#region Add Probe/spy satellite/spy pod/SD
			// Looks up this race's premade designs by race name; the dictionary indexer throws if
			// the name is absent. The Probe-class premades are kept in their stored order. The
			// probe uses the first of them and both spy designs use the second, so a race that is
			// not revenant needs at least two Probe-class premades.
			List<ModularShip> raceShips = Race.racePreMadeShipDesigns[name];
			List<ModularShip> orderedShips = new List<ModularShip>();
			for (int i = 0; i < raceShips.Count; i++)
			{
				if (raceShips[i].shipClass == Ship.ShipClass.Probe)
				{
					orderedShips.Add(raceShips[i]);
				}
			}
			/// Rev can't cheat by building a survey probe
			if (!revenant)
			{
				/// Add a probe
				Ship probe = new Ship(orderedShips[0].Clone(number), number);
				// Each premade is cloned for this race's number before being wrapped, then marked
				// as a non-editable, buildable design with a fixed name and filled with modules
				// for its role. Because it is non-editable, HaveTechForShip keeps it only if every
				// module and weapon is researched and its class is unlocked.
				probe.shipDesign.editable = false;
				probe.shipDesign.buildable = true;
				probe.shipDesign.shipName = "Survey Probe";
				probe.name = "Survey Probe";
				ShipDesignCreator.AddModulesToShip(probe, ShipDesignCreator.ShipType.SurveyProbe);
				bool saveShipDesign = HaveTechForShip(probe);
				if (saveShipDesign)
				{
					shipDesigns.Add(probe);
				}

				/// Add a spy satellite
				Ship spy = new Ship(orderedShips[1].Clone(number), number);
				spy.shipDesign.editable = false;
				spy.shipDesign.buildable = true;
				spy.shipDesign.shipName = "Spy Satellite";
				spy.name = "Spy Satellite";
				ShipDesignCreator.AddModulesToShip(spy, ShipDesignCreator.ShipType.SpyCamera);
				bool saveShipDesign1 = HaveTechForShip(spy);
				if (saveShipDesign1)
				{
					shipDesigns.Add(spy);
				}

				/// Add a spy pod
				Ship pod = new Ship(orderedShips[1].Clone(number), number);
				pod.shipDesign.editable = false;
				pod.shipDesign.buildable = true;
				pod.shipDesign.shipName = "Spy Pod";
				pod.name = "Spy Pod";
				ShipDesignCreator.AddModulesToShip(pod, ShipDesignCreator.ShipType.SpyPod);
				bool saveShipDesign2 = HaveTechForShip(pod);
				if (saveShipDesign2)
				{
					shipDesigns.Add(pod);
				}
			}
			#endregion

			/// Organize the ship designs
			List<Ship> orderedDesigns = new List<Ship>();
			// The final list is grouped by class in this order: DoomStar, Titan, Battleship,
			// Cruiser, Frigate, Probe, Missile, Structure, Fighter. Each pass keeps the existing
			// order within its class. A design of any other class is not carried into the new
			// list.
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.DoomStar)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Titan)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Battleship)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Cruiser)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Frigate)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Probe)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Missile)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Structure)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
			for (int i = 0; i < shipDesigns.Count; i++)
			{
				if (shipDesigns[i].shipClass == Ship.ShipClass.Fighter)
				{
					orderedDesigns.Add(shipDesigns[i]);
				}
			}
                        
			// shipDesigns now refers to the sorted list; the unsorted list is no longer held by
			// this field.
			shipDesigns = orderedDesigns;
		}

		/// <summary>
		/// Clears techlookup and refills it with one TechLookup per ship class for nine classes,
		/// each built for this race. The third constructor argument is true for Battleship,
		/// Cruiser, DoomStar, Frigate, Structure and Titan, and false for Fighter, Probe and
		/// Missile. The fourth is false for all nine.
		/// </summary>
		public void UpdateTechLookup()
		{

			// The clear and refill happen while holding a lock on the dictionary itself, so any
			// code that also locks on it waits until the rebuild is complete.
			lock (techlookup)
			{
				if (this.techlookup == null) return;
                this.techlookup.Clear();
				this.techlookup.Add(Ship.ShipClass.Battleship, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Battleship, true, false));
				this.techlookup.Add(Ship.ShipClass.Cruiser, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Cruiser, true, false));
				this.techlookup.Add(Ship.ShipClass.DoomStar, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.DoomStar, true, false));
				this.techlookup.Add(Ship.ShipClass.Fighter, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Fighter, false, false));
				this.techlookup.Add(Ship.ShipClass.Probe, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Probe, false, false));
				this.techlookup.Add(Ship.ShipClass.Missile, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Missile, false, false));
				this.techlookup.Add(Ship.ShipClass.Frigate, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Frigate, true, false));
				this.techlookup.Add(Ship.ShipClass.Structure, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Structure, true, false));
				this.techlookup.Add(Ship.ShipClass.Titan, new ShipDesignCreator.TechLookup(this, Ship.ShipClass.Titan, true, false));
			}
		}

		/// <summary>
		/// Decides whether a design may stay in the list. A mismatch is any weapon or module name
		/// the race's technologies do not grant, or a ship class missing from unlockedShips. Only a
		/// non-editable design is rejected on a mismatch; an editable one always returns true. For
		/// example, a stock cruiser carrying one unresearched weapon returns false, while the same
		/// layout saved as an editable design returns true.
		/// </summary>
		private bool HaveTechForShip(Ship ship)
		{
			bool saveShipDesign = true;

			List<string> weaponTechs = new List<string>();
			List<string> moduleTechs = new List<string>();

			// The name lists are rebuilt on every call and may hold duplicates. List.Contains then
			// compares names exactly and case-sensitively.
			for (int j = 0; j < technology.Count; j++)
			{
				for (int k = 0; k < technology[j].weapons.Count; k++)
				{
					weaponTechs.Add(technology[j].weapons[k]);
				}

				for (int k = 0; k < technology[j].modules.Count; k++)
				{
					moduleTechs.Add(technology[j].modules[k]);
				}
			}

			// Structural Mount always counts as known, even though no technology grants it.
			moduleTechs.Add("Structural Mount");
			saveShipDesign = true;
			bool allTechsMatching = true;

			for (int k = 0; k < ship.weapons.Count; k++)
			{
				if (!weaponTechs.Contains(ship.weapons[k].name)) allTechsMatching = false;
			}
			for (int k = 0; k < ship.modules.Count; k++)
			{
				if (!moduleTechs.Contains(ship.modules[k].name)) allTechsMatching = false;
			}
			if (!unlockedShips.Contains(ship.shipClass))
			{
				allTechsMatching = false;
			}

			if (!allTechsMatching && ship.shipDesign.editable == false) saveShipDesign = false;

			return saveShipDesign;
		}

		/// <summary>
		/// Comparisons ignore case. Any name containing cannon returns orbitalCannonDesign, and any
		/// name containing satellite returns satelliteDesign, both before the list is searched.
		/// This means Spy Satellite also resolves to satelliteDesign. Otherwise the first design
		/// whose shipName equals the given name is returned, or null if there is none.
		/// </summary>
		public Ship FindShipDesign(string shipInCombat)
		{
			if (shipInCombat.ToLowerInvariant().Contains("cannon"))
			{
				return this.orbitalCannonDesign;
			}
			if (shipInCombat.ToLowerInvariant().Contains("satellite"))
			{
				return this.satelliteDesign;
			}
			for (int j = 0; j < this.shipDesigns.Count; j++)
			{
				if (this.shipDesigns[j].shipDesign.shipName.ToLowerInvariant() == shipInCombat.ToLowerInvariant()) return this.shipDesigns[j];

			}
			return null;
		}

		/// <summary>
		/// Sets initBlueprints and creates eight default blueprints through BlueprintCreator, one
		/// for each listed type, all for this race. blueprintList is replaced by a new list holding
		/// only an undeletable Blank City blueprint, so earlier entries are no longer in this
		/// field.
		/// </summary>
		public void InitDefaultBlueprints()
		{
			initBlueprints = true;
			farmingBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.MilitaryFarming, this);
			industryBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.MilitaryIndustry, this);
			scienceBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.MilitaryScience, this);
			militaryBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.PureMilitary, this);
			residentialBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.MilitaryResidential, this);
			newPlanetBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.NewPlanet, this);
			capitolBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Capitol, this);
			tutorialBlueprint = BlueprintCreator.CreateBlueprint(BlueprintCreator.BlueprintType.Tutorial, this);
			ColonyBlueprint blank = new ColonyBlueprint("Blank City");
			blank.undeletable = true;
			blueprintList = new List<ColonyBlueprint>();
			blueprintList.Add(blank);
		}

		/// <summary>
		/// Returns null when folder + fieldname + .txt does not exist, so folder must end with its
		/// separator. race may be null: raceNumber then stays 0 and every race line makes its
		/// technology available. Restriction lines, however, read race fields.
		/// </summary>
		public static ResearchField LoadResearchFieldFromFile(string folder, string fieldname, int maxEra, bool tradeable, Race race)
		{
			//populate our research tree object with data from the technologies file

			ResearchField theField = new ResearchField(fieldname);
			int raceNumber = 0;
			if (race != null) raceNumber = race.number;

			// In a real mission, a positive mapTechEraLimit replaces maxEra, and a negative maxEra
			// then becomes 4. Outside real missions maxEra is used as given.
			if (Level.singleplayerMission.realMission)
			{
				if (Level.singleplayerMission.mapTechEraLimit > 0)
				{
					maxEra = Level.singleplayerMission.mapTechEraLimit;
				}
				if (maxEra < 0) maxEra = 4;
			}

			string filename = folder + fieldname + ".txt";
			if (!File.Exists(filename)) return null;
			string data = File.ReadAllText(filename);

            // The text is normalised before splitting. Spaces before = are removed, every CR and
            // LF becomes the † separator, tabs are dropped, and runs of separators are shortened.
            // A space after = remains part of the value, and any empty lines that are left get
            // skipped by the length check below.
            data = data.Replace(" = ", "=");
			data = data.Replace(" = ", "=");
			data = data.Replace(" =", "=");
			data = data.Replace("\r", "†");
			data = data.Replace("\r", "†");
			data = data.Replace("\n", "†");
			data = data.Replace("\n", "†");
            data = data.Replace("\t", "");
            data = data.Replace("\t", "");
            data = data.Replace("††", "†");
            data = data.Replace("††", "†");

			// Parsing keeps running state. era and block say where new techs go, and tech is the
			// technology being read. currentTechNumber is its slot from 0 to 5 in the block, and
			// currentBlockCount counts blocks opened in the current era.
			// raceChecksForTechAvailability stays true until a race or restriction line is seen
			// for the pending tech.
			string[] lines = data.Split('†');
			int currentBlockCount = 0;
			int currentTechNumber = 0;
			int currentEra = 0;
			TechEra era = null;
			TechBlock block = null;
			Technology tech = null;
			bool raceChecksForTechAvailability = true;

			for (int j = 0; j < lines.Length; j++)
			{
                if (lines[j].Length > 0)
                {
                    // The key is element 0 and only element 1 is used as the value, so text after
                    // a second = is ignored. Keys are compared in lowercase.
                    string[] thisLine = lines[j].Split('=');
                    // The # test does nothing. Because the // test is a separate if, a # line
                    // still runs through the key checks below.
                    if (thisLine[0].StartsWith("#"))
                    {
                    }
                    if (thisLine[0].StartsWith("//"))
                    {

                    }
                    else if (thisLine[0].ToLowerInvariant() == "field name")
                    {
                        theField.name = thisLine[1];
                    }
                    else if (thisLine[0].ToLowerInvariant() == "era")
                    {
                        // An era line opens a new era and restarts block counting. Once past
                        // maxEra, setting j to 99999 ends the loop, so nothing after it is read.
                        // An era line must come before the first tech name, since new blocks are
                        // added to era.
                        currentEra++;
                        currentBlockCount = 0;
                        if (currentEra > maxEra)
                        {
                            j = 99999;
                        }
                        else
                        {
                            era = new TechEra(thisLine[1]);
                            theField.eras.Add(era);
                        }
                    }
                    else if (thisLine[0].ToLowerInvariant().StartsWith("tech"))
                    {

                        // The legacy tech era key opens an era just like era, then continues to
                        // the commit step below. A pending tech is therefore still placed in the
                        // previous era's last block.
                        if (thisLine[0].ToLowerInvariant() == "tech era") // obsolete methods from before we restructured the research field text
                        {
                            currentEra++;
                            currentBlockCount = 0;
                            if (currentEra > maxEra)
                            {
                                j = 99999;
                            }
                            else
                            {
                                era = new TechEra(thisLine[1]);
                                theField.eras.Add(era);
                            }

                        }


                        // A technology is committed only when a later line starting with tech
                        // arrives. With no race or restriction line it defaults to available. An
                        // unavailable one is dropped and does not use up a slot. Slots wrap after
                        // 6, so the seventh committed tech goes back to slot 0. The last tech in
                        // the file, or the one pending when maxEra stops the loop, is kept only if
                        // such a line follows it.
                        if (tech != null)
                        {
                            if (block != null)
                            {
                                if (raceChecksForTechAvailability) tech.available = true;
                                if (tech.available)
                                {
                                    block.AddTechnology(tech, currentTechNumber);
                                    raceChecksForTechAvailability = true;
                                    currentTechNumber++;
                                    if (currentTechNumber == 6) currentTechNumber = 0;
                                }
                            }
                        }
                        if (thisLine[0].ToLowerInvariant() == "tech blank") // named blank so that we can have a tech without parents
                        {
                            // A new block opens only when the slot is back at 0 and the previous
                            // tech was not dropped. If it was dropped, its slot was never used, so
                            // the block opened for it is reused instead of leaving an empty block.
                            if ((tech == null) || (tech.available))
                            {
                                if (currentTechNumber == 0)
                                {
                                    block = new TechBlock();
                                    era.blocks.Add(block);
                                    currentBlockCount++;
                                }
                            }
                            // A blank places no technology but still advances the slot, leaving a
                            // null entry in the block.
                            tech = null;
                            currentTechNumber++;
                            if (currentTechNumber == 6) currentTechNumber = 0;
                            raceChecksForTechAvailability = true;
                        }
                        else if (thisLine[0].ToLowerInvariant() == "tech name")
                        {
                            if ((tech == null) || (tech.available))
                            {
                                if (currentTechNumber == 0)
                                {
                                    block = new TechBlock();
                                    era.blocks.Add(block);
                                    currentBlockCount++;
                                }
                            }
                            // The cost defaults to 25 and then comes from the era and block table,
                            // using the block count after any block opened above. For example, the
                            // third block of era 2 costs 1600 points. Blocks past the fifth and
                            // eras past the fourth keep 25 unless an rpcost line follows.
                            tech = new Technology(thisLine[1]);
                            tech.tradeable = tradeable;
                            tech.available = false;
                            raceChecksForTechAvailability = true;
                            tech.researchPointCost = 25;
                            if (currentEra == 1)
                            {
                                if (currentBlockCount == 1) tech.researchPointCost = 120;
                                if (currentBlockCount == 2) tech.researchPointCost = 180;
                                if (currentBlockCount == 3) tech.researchPointCost = 270;
                                if (currentBlockCount == 4) tech.researchPointCost = 400;
                                if (currentBlockCount == 5) tech.researchPointCost = 600;
                            }
                            else if (currentEra == 2)
                            {
                                if (currentBlockCount == 1) tech.researchPointCost = 720;
                                if (currentBlockCount == 2) tech.researchPointCost = 1000;
                                if (currentBlockCount == 3) tech.researchPointCost = 1600;
                                if (currentBlockCount == 4) tech.researchPointCost = 2400;
                                if (currentBlockCount == 5) tech.researchPointCost = 3600;
                            }
                            else if (currentEra == 3)
                            {
                                if (currentBlockCount == 1) tech.researchPointCost = 4300;
                                if (currentBlockCount == 2) tech.researchPointCost = 6400;
                                if (currentBlockCount == 3) tech.researchPointCost = 9600;
                                if (currentBlockCount == 4) tech.researchPointCost = 14400;
                                if (currentBlockCount == 5) tech.researchPointCost = 21600;
                            }
                            else if (currentEra == 4)
                            {
                                if (currentBlockCount == 1) tech.researchPointCost = 26000;
                                if (currentBlockCount == 2) tech.researchPointCost = 34000;
                                if (currentBlockCount == 3) tech.researchPointCost = 45000;
                                if (currentBlockCount == 4) tech.researchPointCost = 60000;
                                if (currentBlockCount == 5) tech.researchPointCost = 80000;
                            }
                        }
                    }
                    else if (thisLine[0].ToLowerInvariant() == "uniqueid")
                    {
                        // Needs a preceding tech name line, because tech is null after a blank.
                        // Any [name] in the value is replaced by the technology's name.
                        tech.uniqueID = thisLine[1];
                        tech.uniqueID = tech.uniqueID.Replace("[name]", tech.name);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "description")
                    {
                        tech.description = thisLine[1];
                        tech.basedescription = thisLine[1];
                    }
                    else if (thisLine[0].ToLowerInvariant() == "building")
                    {
                        tech.buildings.Add(thisLine[1]);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "infrastructure")
                    {
                        Infrastructure infra = new Infrastructure(Building.Fetch(thisLine[1]), -1, raceNumber, -1, -1);
                        tech.infrastructure = infra;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "rpcost")
                    {
                        // Overrides the table cost. Text that does not parse sets the cost to 0,
                        // since int.TryParse writes 0 on failure.
                        int.TryParse(thisLine[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tech.researchPointCost);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "revenant")
                    {
                        tech.revenant = true;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "weapon")
                    {
                        tech.weapons.Add(thisLine[1]);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "module")
                    {
                        tech.modules.Add(thisLine[1]);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "effect")
                    {
                        tech.effects.Add(thisLine[1]);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "untradeable")
                    {
                        tech.tradeable = false;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "stat")
                    {
                        // The value has the form stat,amount. The stat name matches an enum value
                        // ignoring case, falling back to Stat.None, and an amount that fails to
                        // parse becomes 0. stats and statNumbers grow together, so index i in one
                        // pairs with index i in the other.
                        string[] statData = thisLine[1].Split(',');

                        Technology.Stat stat = Technology.Stat.None;
                        foreach (Technology.Stat ret in Enum.GetValues(typeof(Technology.Stat)))
                        {
                            if (ret.ToString().ToLowerInvariant() == statData[0].ToLowerInvariant()) stat = ret;
                        }
                        float amt = 0;
                        float.TryParse(statData[1], NumberStyles.Any, CultureInfo.InvariantCulture, out amt);
                        tech.statNumbers.Add(amt);
                        tech.stats.Add(stat);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "race")
                    {
                        // A race line replaces the default availability. Keywords are found with
                        // Contains, so one line can name several archetypes: humanoid,reptilian
                        // makes the tech available to either. raceLockRace, however, records only
                        // the first match in the order all, humanoid, reptilian, aquatic, robotic,
                        // so that line locks to Humanoid. With no race given, every tech that has
                        // a race line is available.
                        raceChecksForTechAvailability = false;
                        if (thisLine[1].ToLowerInvariant().Contains("all"))
                        {
                            tech.available = true;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("humanoid") && race != null && race.archetype == Race.Archetype.Humanoid)
                        {
                            tech.available = true;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("reptilian") && race != null && race.archetype == Race.Archetype.Reptilian)
                        {
                            tech.available = true;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("aquatic") && race != null && race.archetype == Race.Archetype.Aquatic)
                        {
                            tech.available = true;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("robotic") && race != null && race.archetype == Race.Archetype.Robotic)
                        {
                            tech.available = true;
                        }

                        if (thisLine[1].ToLowerInvariant().Contains("all"))
                        {
                            tech.raceLocked = false;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("humanoid"))
                        {
                            tech.raceLocked = true;
                            tech.raceLockRace = Race.Archetype.Humanoid;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("reptilian"))
                        {
                            tech.raceLocked = true;
                            tech.raceLockRace = Race.Archetype.Reptilian;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("aquatic"))
                        {
                            tech.raceLocked = true;
                            tech.raceLockRace = Race.Archetype.Aquatic;
                        }
                        else if (thisLine[1].ToLowerInvariant().Contains("robotic"))
                        {
                            tech.raceLocked = true;
                            tech.raceLockRace = Race.Archetype.Robotic;
                        }


                        if (race == null)
                        {
                            tech.available = true;
                        }
                    }
                    else if (thisLine[0].ToLowerInvariant() == "restriction")
                    {
                        // Each keyword present overwrites availability, and later checks win.
                        // eatsenergy needs a robotic race that does not eat coal, eatscoal needs a
                        // robotic race that does, and revenant needs a revenant race. A
                        // restriction line after a race line can therefore turn a tech off.
                        raceChecksForTechAvailability = false;
                        if (thisLine[1].ToLowerInvariant().Contains("eatsenergy"))
                        {
                            if ((!race.eatscoal && race.archetype == Race.Archetype.Robotic))
                            {
                                tech.available = true;
                            }
                            else
                            {
                                tech.available = false;
                            }
                        }
                        if (thisLine[1].ToLowerInvariant().Contains("eatscoal"))
                        {
                            if ((race.eatscoal && race.archetype == Race.Archetype.Robotic))
                            {
                                tech.available = true;
                            }
                            else
                            {
                                tech.available = false;
                            }
                        }
                        if (thisLine[1].ToLowerInvariant().Contains("revenant"))
                        {
                            if ((race.revenant))
                            {
                                tech.available = true;
                            }
                            else
                            {
                                tech.available = false;
                            }
                        }
                    }
                    else if (thisLine[0].ToLowerInvariant() == "unlocks")
                    {
                        // The file's number is stored one lower: unlocks=3 stores 2. Since
                        // int.TryParse writes 0 on failure, text that does not parse stores -1,
                        // just as 0 does. Only negative numbers are skipped.
                        int val = -1;
                        int.TryParse(thisLine[1], NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                        if (val >= 0) tech.techUnlocks.Add(val - 1);
                    }
                    else if (thisLine[0].ToLowerInvariant() == "synergy")
                    {
                        tech.synergy = true;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "improvement")
                    {
                        tech.improvement = true;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "temporal")
                    {
                        tech.temporal = true;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "cantselectmanually")
                    {
                        tech.cantselectmanually = true;
                    }
                    else if (thisLine[0].ToLowerInvariant() == "unique")
                    {
                        tech.unique = true;
                    }
                }
            }

            // The filled slots of the first block of the first era start unlocked, which requires
            // the field to have at least one era holding at least one block.
            if (theField.eras[0].blocks[0].technologies[0] != null) theField.eras[0].blocks[0].technologies[0].locked = false;
			if (theField.eras[0].blocks[0].technologies[1] != null) theField.eras[0].blocks[0].technologies[1].locked = false;
			if (theField.eras[0].blocks[0].technologies[2] != null) theField.eras[0].blocks[0].technologies[2].locked = false;
			if (theField.eras[0].blocks[0].technologies[3] != null) theField.eras[0].blocks[0].technologies[3].locked = false;
			if (theField.eras[0].blocks[0].technologies[4] != null) theField.eras[0].blocks[0].technologies[4].locked = false;
			if (theField.eras[0].blocks[0].technologies[5] != null) theField.eras[0].blocks[0].technologies[5].locked = false;

			UpdateTechDescriptions(theField);
			return theField;
		}

		/// <summary>
		/// For each non-null technology in every block, replaces %building% in basedescription with
		/// the description of a clone of the first listed building from Building.pool. It then
		/// replaces %infrastructure% in the resulting description with the text of the
		/// infrastructure's building. The building step rebuilds description from basedescription,
		/// so the infrastructure step runs second, and both placeholders can appear in one
		/// description.
		/// </summary>
		public static void UpdateTechDescriptions(ResearchField field)
		{
			/// referencing of buildings to populate techs with building descriptions
			for (int j = 0; j < field.eras.Count; j++)
			{
				for (int k = 0; k < field.eras[j].blocks.Count; k++)
				{
					for (int l = 0; l < field.eras[j].blocks[k].technologies.Length; l++)
					{
						if (field.eras[j].blocks[k].technologies[l] != null)
						{
							Technology tech = field.eras[j].blocks[k].technologies[l];
							if (tech.buildings != null && tech.buildings.Count > 0)
							{
								if (tech.basedescription.Contains("%building%"))
								{
                                    // Only the first listed building supplies the text, even when
                                    // a technology lists several.
                                    Building building = Building.pool[tech.buildings[0]].Clone();
                                    building.UpdateDescription(false);
                                    tech.description = tech.basedescription.Replace("%building%", building.description);
								}
							}
							if (tech.infrastructure != null)
							{
								if (tech.description.Contains("%infrastructure%"))
								{
									// The infrastructure is cloned and its building's description
									// updated on the clone before the text is taken.
									Infrastructure infra = tech.infrastructure.Clone();
                                    infra.building.UpdateDescription(true);					
                                    tech.description = tech.description.Replace("%infrastructure%", infra.building.description);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Forwards to the four-argument AddTechnology, passing false as the last argument.
		/// </summary>
		public void AddTechnology(Technology tech, bool canRefreshShipDesigns, bool setRPToCost)
		{
			AddTechnology(tech, canRefreshShipDesigns, setRPToCost, false);
		}
	}
}
