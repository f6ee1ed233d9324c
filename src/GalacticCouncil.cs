using static Predestination.Diplomacy;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
namespace Predestination
{
    /// <summary>
    /// This class controls the galaxy-wide Galactic Council feature.
    /// </summary>
    [Serializable]
    public class GalacticCouncil
    {
        /// <summary>
        /// Sub-class defining what a Galactic Council resolution is and does.
        /// </summary>
        [Serializable]
        public class CouncilResolution
        {
            /// <summary>
            /// Indicates what game feature or destination stat is affected by the resolution.
            /// </summary>
            public ResolutionType type;

            /// <summary>
            /// Indicates when this resolution becomes available to be passed.
            /// None = available at game start, otherwise choose a milestone that has to be reached first.
            /// </summary>
            public enum DisabledUntil
            {
                None,
                RevenantRevealed,
                RevenantTriggered
            }
            public DisabledUntil disabledUntil;

            /// <summary>
            /// The name of this resolution in the resolution table.
            /// </summary>
            public string name;

            /// <summary>
            /// The longer description of the resolution displayed on the popup shown in-game.
            /// </summary>
            public string description;

            /// <summary>
            /// Each string in this table represents the name of another resolution which must be passed before this one can be tabled for consideration.
            /// </summary>
            public List<string> prerequisites;

            /// <summary>
            /// Each string in this table represents a technology field (i.e. a race property containing the string member of the technology field in a list) that must be true in order for a race to table this resolution.
            /// </summary>
            public List<string> techPrerequisites;

            /// <summary>
            /// The value this resolution costs to table, paid out of a race's council point pool.
            /// </summary>
            public int pointCostToTable;

            /// <summary>
            /// Value that influences the potency of the resolution.
            /// For example, a Food increasing resolution with a +10 effectStrength will increase food production by 10% for all races.
            /// Note: Some resolutions have strengths you should NOT set above 100!
            /// </summary>
            public int effectStrength;

            /// <summary>
            /// This string parameter will set what infrastructure building should be banned.
            /// </summary>
            public string bannedInfrastructure;

            /// <summary>
            /// This string parameter will set what building should be banned.
            /// </summary>
            public string bannedBuilding;
            public string bannedWeapon;
            public string bannedModule;

            /// <summary>
            /// Determines how many turns this resolution lasts.
            /// -1 = permanent.
            /// </summary>
            public int turnsEffective;

            /// <summary>
            /// Only used temporarily during voting to keep track of which race is proposing the resolution. Otherwise has no function for council resolutions.
            /// </summary>
            public int tabledBy;

            /// <summary>
            /// Default constructor which initializes the lists and strings present in this class.
            /// </summary> 
            public CouncilResolution()
            {
                type = ResolutionType.Aid;
                name = "";
                description = "";
                prerequisites = new List<string>();
                techPrerequisites = new List<string>();
                pointCostToTable = 10;
                effectStrength = 0;
                bannedInfrastructure = "";
                bannedBuilding = "";
                turnsEffective = -1;
                tabledBy = 0;
                disabledUntil = DisabledUntil.None;
            }

            /// <summary>
            /// The kinds of effect a resolution can have.
            /// </summary>
            public enum ResolutionType
            {
                Aid,
                Stimulus,
                Research,
                Food,
                Metal,
                Shipyard,
                Morale,
                CombatRating,
                Health,
                Security,
                VoteLeader,
                BanSpying,
                BanInfrastructure,
                BanBuilding,
                BanWeapon,
                BanModule,
                IncreaseTax,
                DecreaseTax,
                TaxTradeRoute,
                LimitMilitary, 
                StrategicResourceShare,
                SensorShare,
                VictoryPlanet,        //  Revenant home system became discovered.
                VictoryPeace,         //  Universal peace won in diplomacy
                VictoryTrigger,       //  The Council triggered the Revenant warning
                VictoryTriggerMilitary, // The Council triggered the Revenant warning and declared war on the home system
                VictoryRevenantDamage
            }
        }

        /// <summary>
        /// Which races are on the council?
        /// </summary>
        public List<int> members;

        /// <summary>
        /// Each race has a pool of points to be used to table proposals.
        /// </summary>
        public List<int> memberPoints;

        /// <summary>
        /// All resolutions that have been passed and are actively affecting the galaxy.
        /// </summary>
        public List<CouncilResolution> resolutionsAccepted;

        /// <summary>
        /// The one resolution that is currently being voted on.
        /// </summary>
        public CouncilResolution resolutionTabled;

        /// <summary>
        /// What race is the leader of the council? Accrues an extra point every turn.
        /// </summary>
        public int leader;

        /// <summary>
        /// How many more turns does the council have to wait before they can vote again?
        /// </summary>
        public int turnsLeftBeforeVote;

        /// <summary>
        /// The galactic tax rate
        /// </summary>
        public int taxRate;

        /// <summary>
        /// The galactic tax pool
        /// </summary>
        public int taxPool;

        /// <summary>
        /// Maximum galactic tax rate
        /// </summary>
        public int maxTaxRate;

        /// <summary>
        /// Minimum galactic tax rate
        /// </summary>
        public int minTaxRate;

        /// <summary>
        /// All resolutions loaded from the resolution file that have not been passed yet.
        /// </summary>
        private List<CouncilResolution> possibleResolutions;

        /// <summary>
        /// Constructor which initializes all the values in the class and loads the resolution file.
        /// </summary>
        public GalacticCouncil()
        {
            members = new List<int>();
            memberPoints = new List<int>();
            resolutionsAccepted = new List<CouncilResolution>();
            resolutionTabled = null;
            leader = -1;
            turnsLeftBeforeVote = -1;
            taxRate = 10;
            maxTaxRate = 20;
            minTaxRate = 0;

            LoadResolutionsFromFile();
        }

        /// <summary>
        /// If a race is not already a member of the Galactic Council, they can join with this method.
        /// </summary>
        /// <param name="racenumber"></param>
        public void JoinCouncil(int racenumber)
		{
            // Kicked-out, Revenant and eliminated races can never join. Kicked-out races stay
            // barred because the flag is never cleared here.
            if (Level.races[racenumber].kickedOutOfCouncil == true)
                return;

            if (Level.races[racenumber].revenant == true)
                return;

            if (Level.races[racenumber].eliminated)
                return;

			if (members.Contains (racenumber))
				return;
			
			// The first race to join founds the council. Founding in turn calls JoinCouncil for
			// every race, so one call seats all eligible races.
			if (members.Count == 0) {
				FoundCouncil (racenumber);
				return;
			}

            members.Add(racenumber);
            // memberPoints runs parallel to members: the same index is the same race, so the two
            // lists must always be added to and removed from together.
            memberPoints.Add(20);
		}

        /// <summary>
        /// Creates a council and sets the subject race as the leader.
        /// </summary>
        /// <param name="racenumber"></param>
        public void FoundCouncil (int racenumber)
		{
            // The founder is added before the join loop so that the Contains check keeps it from
            // being added twice, and so that Count is no longer 0 and joining does not recurse
            // back into founding.
            members.Add(racenumber);
            memberPoints.Add(20);
			leader = racenumber;

			for (int i = 0; i < Level.races.Count; i++)
				JoinCouncil (i);

			string Title = "Galactic Council Founded";
			string Name = Level.races[racenumber].leader.title + " " + Level.races[racenumber].leader.name;
			string Government = Level.races[racenumber].properName + " " + Race.Leader.governmentNames[Level.races[racenumber].leader.governmentType];
			// Stardate is derived from the turn counter. For example, turn 25 gives
			// (35/10+1000).(35%10) = 1003.5.
			string Stardate = ((Level.turn + 10) / 10 + 1000) + "." + ((Level.turn + 10) % 10);
			string Message = Government + " has founded the Galactic Council on Stardate " + Stardate + ". \n \n As the founding member, " + Name + " has been named as council leader. All empires have been granted a seat on the council and may propose resolutions.";

			MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
			popupInfo.AddRightButton("OK", DialogResult.CLOSE);
			popupInfo.AddTitle(Title, 16f, true);
            popupInfo.AddImage(Race.raceImages[Level.races[racenumber].name].diplomat, 0.2f, false, new Vector2(0.05f, 0.1f));
			popupInfo.AddText(Message, 12f, true, 0.1f, 0.9f);
			popupInfo.AddJingle("Jingle Big Discovery", 0.5f);
			MainUI.popupQueue.Add(popupInfo);
		}

        /// <summary>
        /// Table a proposal to be voted on by all councilmembers.
        /// </summary>
        /// <param name="resolution"></param>
        /// <param name="race"></param>
        public void TableResolution (CouncilResolution resolution, int race)
		{
            if (members.Count == 0)
                return;

            if (!members.Contains (race))
				return;
			
			int raceNumber = -1;
			for (int i = 0; i < members.Count; i++) {
				if (members [i] == race)
					raceNumber = i;
			}
			if (raceNumber == -1)
				return;

			if (resolutionTabled != null)
				return;

			// The full cost must be affordable, so points never go negative. On refusal nothing
			// changes and the caller is not told.
			if (memberPoints [raceNumber] < resolution.pointCostToTable)
				return;

			// tabledBy is written onto the shared resolution object taken from
			// possibleResolutions, so it reflects only the most recent proposer.
			resolution.tabledBy = race;
			resolutionTabled = resolution;
			// Ten turns are allowed before the vote, counted down in EndTurn.
			turnsLeftBeforeVote = 10;
			memberPoints [raceNumber] -= resolution.pointCostToTable;

			// Only proposals from other races raise a taskbar notice. The local player's own
			// proposals do not.
			if (race != Level.myRace) {
				MainUI.PopupInfo popupInfo = new MainUI.PopupInfo (MainUI.PopupInfo.PopupType.Basic);
				popupInfo.AddRightButton ("OK", DialogResult.CLOSE);
				popupInfo.AddTitle ("Galactic Council Proposal", 16f, true);
				popupInfo.AddImage (Race.raceImages [Level.races [race].name].diplomat, 0.2f, false, new Vector2 (0.05f, 0.1f));
				string Stardate = ((Level.turn + 10) / 10 + 1000) + "." + ((Level.turn + 10) % 10);
				string Description = resolution.description;
				Description = Description.Replace ("%race%", Level.races [race].properName);
				string Name = resolution.name + ":";
				Name = Name.Replace ("%race%", Level.races [race].properName);
				popupInfo.AddText (Level.races [race].properName + " have proposed a resolution for Galactic Council vote on stardate " + Stardate + ": \n \n " + Name, 12f, true, 0.05f, 0.9f);
                MainUI.taskBar.AddPopup (TaskBar.TaskbarType.GalacticCouncil, popupInfo, false);
			}
		}

        /// <summary>
        /// Loads the database of all implemented resolutions in the game from a file.
        /// </summary>
        void LoadResolutionsFromFile ()
		{
			possibleResolutions = new List<CouncilResolution>();

			string path = "Content/galacticcouncilresolutions.txt";
			string text = File.ReadAllText (path);
			// Spaces around '=' are stripped, but other spaces are kept, so names and descriptions
			// keep their inner spacing.
			text = text.Replace (" = ", "=");
			text = text.Replace ("= ", "=");
			text = text.Replace (" =", "=");
			// All line breaks become the '†' separator. Runs are collapsed, and empty pieces are
			// skipped below anyway.
			text = text.Replace ("\r", "†");
			text = text.Replace ("\r", "†");
			text = text.Replace ("\n", "†");
			text = text.Replace ("\n", "†");
			text = text.Replace ("\t", "");
			text = text.Replace ("\t", "");
			text = text.Replace ("††", "†");
			text = text.Replace ("††", "†");
			CouncilResolution newResolution = new CouncilResolution ();
			string[] lines = text.Split (new char[]{
				'†'
			});
			for (int i = 0; i < lines.Length; i++) 
			{
				if (lines [i].Length != 0 && !lines [i].StartsWith ("//") && !lines [i].StartsWith ("#")) 
				{
					// Splitting on '=' keeps only the part between the first and second '=', so
					// values must not contain '='. A line with no '=' throws when keyValue[1] is
					// read.
					string[] keyValue = lines [i].Split (new char[]{
					'='
				});
					// A "name" key starts a new record and saves the previous one. Keys before the
					// first name apply to the first record.
					if (keyValue [0].ToLowerInvariant () == "name") 
					{
						if (newResolution.name != null && newResolution.name.Length > 0) 
						{
							possibleResolutions.Add (newResolution);
							newResolution = new CouncilResolution ();
						}
						newResolution.name = keyValue [1];
					}
					if (keyValue [0].ToLowerInvariant () == "description") 
					{
						newResolution.description = keyValue [1];
					}
					if (keyValue [0].ToLowerInvariant () == "resolutiontype") 
					{
						// Enum names must match exactly, case included. Unknown values leave the
						// default from the constructor.
						foreach (CouncilResolution.ResolutionType e in Enum.GetValues (typeof(CouncilResolution.ResolutionType))) 
						
							if (e.ToString () == keyValue [1]) 
							
								newResolution.type = e;
					}
					if (keyValue [0].ToLowerInvariant () == "disableduntil") 
					{
						foreach (CouncilResolution.DisabledUntil e in Enum.GetValues (typeof(CouncilResolution.DisabledUntil))) 
						
							if (e.ToString () == keyValue [1]) 
							
								newResolution.disabledUntil = e;
					}
					if (keyValue [0].ToLowerInvariant () == "pointcost") 
					{
						// TryParse writes 0 when parsing fails, so a malformed number becomes 0
						// rather than keeping its default.
						Int32.TryParse (keyValue [1], NumberStyles.Any, CultureInfo.InvariantCulture, out newResolution.pointCostToTable);
					}
					if (keyValue [0].ToLowerInvariant () == "effectstrength") 
					{
						Int32.TryParse (keyValue [1], NumberStyles.Any, CultureInfo.InvariantCulture, out newResolution.effectStrength);
					}
					if (keyValue [0].ToLowerInvariant () == "turnseffective") 
					{
						Int32.TryParse (keyValue [1], NumberStyles.Any, CultureInfo.InvariantCulture, out newResolution.turnsEffective);
					}
					if (keyValue [0].ToLowerInvariant () == "prerequisite") {
						newResolution.prerequisites.Add (keyValue [1]);
					}
					if (keyValue [0].ToLowerInvariant () == "techprerequisite") {
						newResolution.techPrerequisites.Add (keyValue [1]);
					}
					if (keyValue [0].ToLowerInvariant () == "baninfrastructure") {
						newResolution.bannedInfrastructure = keyValue [1];
					}
					if (keyValue [0].ToLowerInvariant () == "banbuilding") {
						newResolution.bannedBuilding = keyValue [1];
					}
					if (keyValue [0].ToLowerInvariant () == "banweapon") {
						newResolution.bannedWeapon = keyValue [1];
					}
					if (keyValue [0].ToLowerInvariant () == "banmodule") {
						// The last record is never added after the loop ends, so only records
						// followed by another "name" line reach possibleResolutions.
						newResolution.bannedModule = keyValue [1];
					}
				}
			}
		}

        /// <summary>
        /// This gets a list of all resolutions that the race can propose. Resolutions may have prerequisites, either requiring other resolution or technologies, that have to be fulfilled.
        /// </summary>
        /// <param name="raceRequestingResolutions"></param>
        /// <returns></returns>
		public List<CouncilResolution> GetViableResolutions (int raceRequestingResolutions)
		{
            // Revenants and non-members get an empty list rather than null, so callers can read
            // Count directly.
            if (Level.races[raceRequestingResolutions].revenant == true)
                return new List<CouncilResolution>();

			if (!members.Contains (raceRequestingResolutions))
				return new List<CouncilResolution>();

			List<CouncilResolution> returnList = new List<CouncilResolution>();

			// Filters run in order: already passed, resolution prerequisites, milestone, tech
			// fields, leader rule, and then whether each banned item is in use. The first one that
			// fails skips the resolution.
			for (int i = 0; i < possibleResolutions.Count; i++) {
				bool alreadyPassed = false;
				// Passed resolutions are matched by name, so two file entries with the same name
				// count as one.
				for (int j = 0; j < resolutionsAccepted.Count; j++) {
					if (possibleResolutions[i].name == resolutionsAccepted[j].name)
						alreadyPassed = true;
				}
				if (alreadyPassed)
					continue;

				bool prerequisitesMet = true;
				// Every listed prerequisite must match the name of a passed resolution. An empty
				// list always passes.
				for (int j = 0; j < possibleResolutions[i].prerequisites.Count; j++) {
					bool pairFound = false;
					for (int k = 0; k < resolutionsAccepted.Count; k++) {
						if (possibleResolutions [i].prerequisites [j] == resolutionsAccepted [k].name)
							pairFound = true;
					}
					if (!pairFound) prerequisitesMet = false;
				}
				
				if (!prerequisitesMet)
					continue;

                bool isEnabled = false;
                // Check if a resolution is still turned off. Most resolutions should be available.
                if (possibleResolutions[i].disabledUntil == CouncilResolution.DisabledUntil.None)
                    isEnabled = true;

                // This is the bit to edit to turn the resolution on when the first Revenant has been decloaked.
                if (possibleResolutions[i].disabledUntil == CouncilResolution.DisabledUntil.RevenantRevealed)
                {
                    // RevenantRevealed resolutions are offered only in the window after decloaking
                    // and before release or colonisation of the Revenant planet. Once either later
                    // milestone happens they drop out of the list again.
                    if (Level.galaxy.revenantsDecloaked && !Level.galaxy.revenantsReleased && !Level.galaxy.revenantPlanetColonised)
                        isEnabled = true;
                }

                // This is the bit that controls when the "trigger the revenant crisis diplomacy victory" resolution should turn back on.
                if (possibleResolutions[i].disabledUntil == CouncilResolution.DisabledUntil.RevenantTriggered)
                {
                    // RevenantTriggered resolutions stay available for as long as the Revenants
                    // remain released.
                    if (Level.galaxy.revenantsReleased)
                        isEnabled = true;
                }

                if (!isEnabled)
                    continue;

                bool techMet = true;
				// Tech prerequisites: check if a field INSIDE another object is true by using reflection
				// This basically loops through all the prerequisites and checks if a just field inside the race object is true
				for (int j = 0; j < possibleResolutions[i].techPrerequisites.Count; j++) {
					bool fieldTrue = false;
					// Reflection lookup: each techPrerequisite must name a public bool field of
					// Race. An unknown name makes GetField return null and the GetValue call
					// throws, and a non-bool field fails the cast.
					fieldTrue = (bool)typeof(Race).GetField (possibleResolutions [i].techPrerequisites [j]).GetValue (Level.races[raceRequestingResolutions]);
					if (fieldTrue == false)
						techMet = false;
				}

                if (techMet == false)
                    continue;

                // The current leader is not offered VoteLeader.
                if (possibleResolutions[i].type == CouncilResolution.ResolutionType.VoteLeader && leader == raceRequestingResolutions)
                    continue;

                // A ban is offered only if at least one race in the galaxy, member or not, has a
                // technology that lists the banned building. Banning something nobody can build is
                // filtered out.
                if (possibleResolutions[i].bannedBuilding != null && possibleResolutions[i].bannedBuilding.Length > 0)
                {
                    bool isCurrentlyUsed = false;
                    for (int j = 0; j < Level.races.Count; j++)
                    {
                        if (isCurrentlyUsed == false)
                        {
                            Race checkRace = Level.races[j];
                            for (int k = 0; k < checkRace.technology.Count; k++)
                            {
                                if (isCurrentlyUsed == false)
                                {
                                    for (int l = 0; l < checkRace.technology[k].buildings.Count; l++)
                                    {
                                        if (isCurrentlyUsed == false)
                                        {
                                            if (checkRace.technology[k].buildings[l].ToLowerInvariant() == possibleResolutions[i].bannedBuilding.ToLowerInvariant())
                                                isCurrentlyUsed = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (isCurrentlyUsed == false)
                        continue;
                }

                // Same rule for infrastructure. Technologies with no infrastructure are skipped,
                // so the name lookup never runs on null.
                if (possibleResolutions[i].bannedInfrastructure != null && possibleResolutions[i].bannedInfrastructure.Length > 0)
                {
                    bool isCurrentlyUsed = false;
                    for (int j = 0; j < Level.races.Count; j++)
                    {
                        if (isCurrentlyUsed == false)
                        {
                            Race checkRace = Level.races[j];
                            for (int k = 0; k < checkRace.technology.Count; k++)
                            {
                                if (isCurrentlyUsed == false)
                                {
                                    if (checkRace.technology[k].infrastructure != null && checkRace.technology[k].infrastructure.name.ToLowerInvariant() == possibleResolutions[i].bannedInfrastructure.ToLowerInvariant())
                                        isCurrentlyUsed = true;
                                }
                            }
                        }
                    }

                    if (isCurrentlyUsed == false)
                        continue;
                }

                // Same rule for weapons, matched against each technology's weapons list without
                // regard to case.
                if (possibleResolutions[i].bannedWeapon != null && possibleResolutions[i].bannedWeapon.Length > 0)
                {
                    bool isCurrentlyUsed = false;
                    for (int j = 0; j < Level.races.Count; j++)
                    {
                        if (isCurrentlyUsed == false)
                        {
                            Race checkRace = Level.races[j];
                            for (int k = 0; k < checkRace.technology.Count; k++)
                            {
                                if (isCurrentlyUsed == false)
                                {
                                    for (int l = 0; l < checkRace.technology[k].weapons.Count; l++)
                                    {
                                        if (isCurrentlyUsed == false)
                                        {
                                            if (checkRace.technology[k].weapons[l].ToLowerInvariant() == possibleResolutions[i].bannedWeapon.ToLowerInvariant())
                                                isCurrentlyUsed = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (isCurrentlyUsed == false)
                        continue;
                }

                // Same rule for modules, matched against each technology's modules list without
                // regard to case.
                if (possibleResolutions[i].bannedModule != null && possibleResolutions[i].bannedModule.Length > 0)
                {
                    bool isCurrentlyUsed = false;
                    for (int j = 0; j < Level.races.Count; j++)
                    {
                        if (isCurrentlyUsed == false)
                        {
                            Race checkRace = Level.races[j];
                            for (int k = 0; k < checkRace.technology.Count; k++)
                            {
                                if (isCurrentlyUsed == false)
                                {
                                    for (int l = 0; l < checkRace.technology[k].modules.Count; l++)
                                    {
                                        if (isCurrentlyUsed == false)
                                        {
                                            if (checkRace.technology[k].modules[l].ToLowerInvariant() == possibleResolutions[i].bannedModule.ToLowerInvariant())
                                                isCurrentlyUsed = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (isCurrentlyUsed == false)
                        continue;
                }

                returnList.Add (possibleResolutions[i]);
			}
			return returnList;
		}

        /// <summary>
        /// Triggers all start-turn events for all council members, and also additional group effects such as taxation.
        /// </summary>
		public void EndTurn ()
		{
            if (members.Count == 0)
                return;

            // This loop removes every council member that has been eliminated.
            List<int> eliminatedInCouncil = new List<int>();
			// Eliminated members are collected first and removed afterwards, because
			// KickedOutOfCouncil removes entries from members and would shift indexes mid-loop.
			for (int i = 0; i < members.Count; i++) {
				if (Level.races [members [i]].eliminated)
					eliminatedInCouncil.Add (members [i]);
			}
			for (int i = 0; i < eliminatedInCouncil.Count; i++) {
				KickedOutOfCouncil (eliminatedInCouncil [i], "Race Eliminated");
			}
			// An eliminated race could have been the last race on the council despite there being many races present in the galaxy therefore there ought to be one more check
			// For empty councils otherwise. If the Council is now empty, don't proceed any further.
			if (members.Count == 0)
				return;

            if (turnsLeftBeforeVote > 0)
            {
                turnsLeftBeforeVote--;
                // When the countdown reaches 0 the tabled resolution is cleared here whether or
                // not the vote event was queued. The event keeps its own reference to the
                // resolution, and an AI-controlled player gets no event.
                if (turnsLeftBeforeVote == 0)
                {
                    // The vote is due: queue the vote event for the player if the player is not AI controlled.
                    Diplomacy.Event diplomacyEvent = new Diplomacy.Event();
                    diplomacyEvent.raceOrigin = resolutionTabled.tabledBy;
                    diplomacyEvent.raceTarget = Level.myRace;
                    diplomacyEvent.councilVote = resolutionTabled;
                    if (Level.races[Level.myRace].galaxyAI == null)
                        Shared.diplomacyEventQueue.Add(diplomacyEvent);
 
                    resolutionTabled = null;
                    turnsLeftBeforeVote = -1;
                }
            }
            

			// Grant points
			for (int i = 0; i < members.Count; i++) {
                int taxTheft;

				memberPoints [i]++;
				if (members[i] == leader)
					memberPoints [i]++;

				// Low pop races sometimes get a bonus to prevent them being locked out of proposing resolutions.
				if (Level.races [members [i]].enableGalacticCouncilExtraPoints) {
					memberPoints [i]++;
				}

                // Tax is skimmed from each member's per-turn income at taxRate percent, then
                // truncated. For example, 57 income at 10% gives (int)5.7 = 5. The minimum is 1,
                // so a member with 0 income goes to -1.
                taxTheft = (int)(Level.races[members[i]].spaceMoneyPerTurn * (Level.council.taxRate / 100.0f));
                if (taxTheft < 1) 
                    taxTheft = 1;

                Level.races[members[i]].spaceMoneyPerTurn -= taxTheft;
                taxPool += taxTheft;
            }

            // This cast assumes the diplomacy menu's second panel is a CouncilPanel.
            CouncilPanel councilPanel = (CouncilPanel)MainUI.diplomacyMenu.panels[1];
			councilPanel.UpdatePossibleProposals();

            // New AI proposals are considered only when nothing is on the table, including the
            // turn a vote was just resolved.
            if (resolutionTabled == null)
                ExecuteAI();
        }

        /// <summary>
        /// Executes the galaxy AI for the Galactic Council, which gets a certain random chance of proposing one of its pre-written voting proposals.
        /// </summary>
        void ExecuteAI ()
		{
			if (members.Count == 0)
				return;

			if (resolutionTabled != null)
				return;

			if (Shared.diplomacyEventQueue.Count > 0)
				return;

			for (int i = 0; i < Level.races.Count; i++) {
                if (Level.races[i].revenant)
                    continue;

                if (Level.races[i].galaxyAI != null && members.Contains (i)) {
					double draw = Shared.random.NextDouble ();
					// Each AI member has a 10% chance per turn to propose. Races are checked in
					// index order and the first to table one ends the loop, so lower indexes get
					// the first try.
					if (draw < 0.1f) {
						List<CouncilResolution> viableProposals = GetViableResolutions (i);
						if (viableProposals.Count > 0) {
							int bestProposal = -1;
							int bestPriority = -1;
							List<int> priorities = new List<int> ();
							for (int j = 0; j < viableProposals.Count; j++) {
								// Base priority is 200 minus the point cost plus 0 to 49, so
								// cheaper resolutions are favoured. For example, a cost of 30 with
								// a roll of 20 gives 190.
								int priority = 200 - viableProposals [j].pointCostToTable;
								priority += Shared.random.Next (0, 50);
								if (viableProposals [j].type == CouncilResolution.ResolutionType.Research) {
									// Research gets +10% for every personality, and an Intelligent
									// leader adds a further +50% on top. For example, 190 becomes
									// 209 and then 313.
									priority += priority / 10;
								}
								if (Level.races [i].leader.personality == PlanetAI.PlanetAIPersonality.Intelligent) {
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Research) {
										priority += priority / 2;
									}
								}
								if (Level.races [i].leader.personality == PlanetAI.PlanetAIPersonality.Military) {
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Security) {
										priority += priority / 2;
									}
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Shipyard) {
										priority += priority / 2;
									}
									if (viableProposals [j].type == CouncilResolution.ResolutionType.LimitMilitary) {
										// A Military leader never favours LimitMilitary. Its
										// priority is zeroed here but still gets the final random
										// 0 to 19 added below.
										priority = 0;
									}
								}
								if (Level.races [i].leader.personality == PlanetAI.PlanetAIPersonality.Agricultural) {
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Food) {
										priority += priority / 2;
									}
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Health) {
										priority += priority / 2;
									}
								}
								if (Level.races [i].leader.personality == PlanetAI.PlanetAIPersonality.Industrial) {
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Metal) {
										priority += priority / 2;
									}
									if (viableProposals [j].type == CouncilResolution.ResolutionType.Shipyard) {
										priority += priority / 2;
									}
								}

								// The final random nudge breaks near-ties. Priorities can never go
								// below 0, so the first viable proposal always beats the initial
								// -1.
								priority += Shared.random.Next (0, 20);
								priorities.Add (priority);
								if (priority > bestPriority) {
									bestPriority = priority;
									bestProposal = j;
								}
							}
							// TableResolution can still refuse the proposal, for example when the
							// race lacks the points. That turn then ends with no proposal and no
							// other race tries.
							if (bestPriority >= 0 && bestProposal >= 0) {
								TableResolution (viableProposals [bestProposal], i);
								return;
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Activates a pre-written voting proposal when it passes vote in the Galactic Council.
        /// </summary>
        /// <param name="councilResolution"></param>
        internal void PassResolution(CouncilResolution councilResolution)
        {
            // VoteLeader, Stimulus, Aid and the tax types are one-off effects and are never added
            // to resolutionsAccepted, so they stay available to propose again.
            if (councilResolution.type == CouncilResolution.ResolutionType.VoteLeader)
            {
                leader = councilResolution.tabledBy;
            }
            else if (councilResolution.type == CouncilResolution.ResolutionType.Stimulus)
            {
                // The whole pool is split evenly with integer division and the pool is then
                // emptied, so any remainder is lost. For example, 103 over 4 members gives 25
                // each. This divides by the member count, which must not be 0.
                int taxPortion = taxPool / members.Count;
                for (int i = 0; i < members.Count; i++)
                {
                    Level.races[members[i]].spaceMoney += taxPortion;
                    if (members[i] == Level.myRace)
                    {
                        string popupTitle = "Economic Stimulus";
                        string popupText = "A proposal for a one-time universal economic stimulus has been voted on and approved by the Galactic Council. \n \n All races on the council have been granted an equal share of the tax pot, which works out as +" + taxPortion + " BC for each race.";
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(MainUI.moneyIcon.whiteImage, 1f, false, new Vector2(0.075f, 0.1f));
                        popupInfo.AddTitle(popupTitle, 16f, true);
                        popupInfo.AddText(popupText, 12f, true, 0.1f, 0.75f);
                        popupInfo.AddRightButton("Close");
                        popupInfo.AddJingle("Jingle Big Discovery", 0.5f);
                        MainUI.popupQueue.Add(popupInfo);
                    }
                }
                taxPool = 0;
            }
            else if (councilResolution.type == CouncilResolution.ResolutionType.Aid)
            {
                // Aid pays effectStrength percent of the pool to the proposer. For example, a pool
                // of 250 at 40 gives 100 and leaves 150.
                int taxPortion = taxPool * councilResolution.effectStrength / 100;
                Level.races[councilResolution.tabledBy].spaceMoney += taxPortion;
                if (councilResolution.tabledBy == Level.myRace)
                {
                    string popupTitle = "Financial Aid Approved";
                    string popupText = "A proposal for a one-time financial aid payment to your empire from the Galactic Council's central reserve has been approved. \n \n Your empire has been granted +" + taxPortion + " BC.";
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(MainUI.moneyIcon.whiteImage, 1f, false, new Vector2(0.075f, 0.1f));
                    popupInfo.AddTitle(popupTitle, 16f, true);
                    popupInfo.AddText(popupText, 12f, true, 0.1f, 0.75f);
                    popupInfo.AddRightButton("Close");
                    popupInfo.AddJingle("Jingle Big Discovery", 0.5f);
                    MainUI.popupQueue.Add(popupInfo);
                }
                taxPool -= taxPortion;
            }
            else if (councilResolution.type == CouncilResolution.ResolutionType.IncreaseTax)
            {
                // Tax changes are clamped to the range from minTaxRate to maxTaxRate.
                taxRate += councilResolution.effectStrength;
                if (taxRate > maxTaxRate)
                    taxRate = maxTaxRate;
            }
            else if (councilResolution.type == CouncilResolution.ResolutionType.DecreaseTax)
            {
                taxRate -= councilResolution.effectStrength;
                if (taxRate < minTaxRate)
                    taxRate = minTaxRate;
            }
            else
            {
                if (councilResolution.type == CouncilResolution.ResolutionType.VictoryTrigger)
                {
                    // Victory triggers return at once, so they are not recorded and the member
                    // update and screen refresh below are skipped.
                    Shared.victoryConditionMet = VictoryScreen.VictoryCondition.Diplomacy;
                    return;
                }

                if (councilResolution.type == CouncilResolution.ResolutionType.VictoryTriggerMilitary)
                {
                    Shared.victoryConditionMet = VictoryScreen.VictoryCondition.DiplomacyRevenants;
                    return;
                }

                // Cancel all wars between all races.
                if (councilResolution.type == CouncilResolution.ResolutionType.VictoryPeace)
                {
                    for (int i = 0; i < members.Count; i++)
                    {
                        // War treaties are collected first and removed afterwards, so the list is
                        // not changed while it is being read. Only the member's own list is
                        // changed here.
                        List<Diplomacy.Treaty> treatiesToDelete = new List<Treaty>();
                        for (int j = 0; j < Level.races[members[i]].treaties.Count; j++)
                        {
                            if (Level.races[members[i]].treaties[j].type == Treaty.TreatyType.War)
                            {
                                treatiesToDelete.Add(Level.races[members[i]].treaties[j]);
                            }
                        }
                        for (int k = 0; k < treatiesToDelete.Count; k++)
                        {
                            Level.races[members[i]].treaties.Remove(treatiesToDelete[k]);
                        }
                        if (members[i] == Level.myRace)
                        {
                            string title = councilResolution.name ?? "";
                            string text = "The " + councilResolution.name + " resolution has been passed by the Galactic Council, calling an end to all hostilities between council members. \n Members will no longer be able to formally declare war on each other, and any member who attacks another will be immediately expelled from the council.";
                            MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                            popupInfo.AddImage(DiplomacyScreen.instance.friendlyOptions.treatiesWindow.peaceIcon.whiteImage, 1f, false, new Vector2(0.075f, 0.1f));
                            popupInfo.AddTitle(title, 16f, true);
                            popupInfo.AddText(text, 12f, true, 0.1f, 0.75f);
                            popupInfo.AddRightButton("Close");
                            popupInfo.AddJingle("Jingle Big Discovery", 0.5f);
                            MainUI.popupQueue.Add(popupInfo);
                        }
                    }
                }
                else if (councilResolution.type == CouncilResolution.ResolutionType.VictoryPlanet)
                {
                    for (int i = 0; i < members.Count; i++)
                    {
                        if (members[i] == Level.myRace)
                        {
                            string title = councilResolution.name ?? "";
                            string text = "The " + councilResolution.name + " resolution has been passed by the Galactic Council. All council members are now prohibited from colonising the revealed Revenant homeworld, and anyone who breaks this agreement will be immediately expelled from the council.";
                            MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                            popupInfo.AddImage(DiplomacyScreen.instance.friendlyOptions.treatiesWindow.peaceIcon.whiteImage, 1f, false, new Vector2(0.075f, 0.1f));
                            popupInfo.AddTitle(title, 16f, true);
                            popupInfo.AddText(text, 12f, true, 0.1f, 0.75f);
                            popupInfo.AddRightButton("Close");
                            popupInfo.AddJingle("Jingle Big Discovery", 0.5f);
                            MainUI.popupQueue.Add(popupInfo);
                        }
                    }
                }

                // Lasting resolutions move from possible to accepted, so they are offered no more
                // and take effect through ProcessCouncilResolutions and the prune methods.
                resolutionsAccepted.Add(councilResolution);
                possibleResolutions.Remove(councilResolution);
            }

			// Each member is updated so that the new effects are applied at once.
			for (int i = 0; i < members.Count; i++) {
				Level.races [members [i]].Update ();
			}

			PlanetScreen.instance.globalWindow.Refresh ();
			PlanetScreen.instance.colonyWindow.Refresh ();
			((CouncilPanel)MainUI.diplomacyMenu.panels[1]).UpdatePossibleProposals ();
		}

        /// <summary>
        /// This method removes any buildings banned by accepted resolutions from the given list.
        /// </summary>
        /// <param name="buildingList"></param>
        /// <param name="race"></param>
        /// <returns></returns>
        public List<Building> PruneBuildingList (List<Building> buildingList, int race)
		{
            // Bans apply only to current members. Non-members and races whose council is empty get
            // the list back unchanged.
            if (members.Count == 0)
                return buildingList;

            if (!members.Contains (race))
				return buildingList;

			List<string> bannedResolutions = new List<string>();
			for (int k = 0; k < resolutionsAccepted.Count; k++) 
            {
				if (resolutionsAccepted[k].type == CouncilResolution.ResolutionType.BanBuilding) {
					bannedResolutions.Add (resolutionsAccepted[k].bannedBuilding.ToLowerInvariant());
				}
			}

			// Matches are collected first and removed afterwards, because removing during the
			// index loop would skip entries. The list passed in is changed in place and returned.
			List<Building> toRemove = new List<Building>();
			for (int i = 0; i < buildingList.Count; i++) {
				if (bannedResolutions.Contains (buildingList[i].name.ToLowerInvariant())) {
					toRemove.Add (buildingList[i]);
				}
			}
			for (int i = 0; i < toRemove.Count; i++) {
				buildingList.Remove (toRemove[i]);
			}

			return buildingList;
		}

        /// <summary>
        /// This method removes any infrastructure banned by accepted resolutions from the given list.
        /// </summary>
        /// <param name="buildingList"></param>
        /// <param name="race"></param>
        /// <returns></returns>
        public List<Infrastructure> PruneInfrastructureList(List<Infrastructure> buildingList, int race)
        {
            if (members.Count == 0)
                return buildingList;

            if (!members.Contains(race))
                return buildingList;

            List<string> bannedResolutions = new List<string>();
            for (int k = 0; k < resolutionsAccepted.Count; k++)
            {
                if (resolutionsAccepted[k].type == CouncilResolution.ResolutionType.BanInfrastructure)
                {
                    bannedResolutions.Add(resolutionsAccepted[k].bannedInfrastructure.ToLowerInvariant());
                }
            }

            List<Infrastructure> toRemove = new List<Infrastructure>();
            for (int i = 0; i < buildingList.Count; i++)
            {
                // Infrastructure is matched by the name of its building, without regard to case.
                if (bannedResolutions.Contains(buildingList[i].building.name.ToLowerInvariant()))
                {
                    toRemove.Add(buildingList[i]);
                }
            }
            for (int i = 0; i < toRemove.Count; i++)
            {
                buildingList.Remove(toRemove[i]);
            }

            return buildingList;
        }

        /// <summary>
        /// Returns true only for a member race whose infrastructure's building name matches an
        /// accepted BanInfrastructure resolution, compared without regard to case.
        /// </summary>
        internal bool InfrastructureBanned (Infrastructure infra, int race)
        {
            if (members.Count == 0)
                return false;

            if (!members.Contains(race))
                return false;

            for (int k = 0; k < resolutionsAccepted.Count; k++)
            {
                if (resolutionsAccepted[k].type == CouncilResolution.ResolutionType.BanInfrastructure)
                {
                    if (infra.building.name.ToLowerInvariant() == resolutionsAccepted[k].bannedInfrastructure.ToLowerInvariant())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method removes any weapons banned by accepted resolutions from the given list.
        /// </summary>
        /// <param name="weaponList"></param>
        /// <param name="race"></param>
        /// <returns></returns>
        public List<Weapon> PruneWeaponList(List<Weapon> weaponList, int race)
        {
            if (members.Count == 0)
                return weaponList;

            if (!members.Contains(race))
                return weaponList;

            List<string> bannedResolutions = new List<string>();
            for (int k = 0; k < resolutionsAccepted.Count; k++)
            {
                if (resolutionsAccepted[k].type == CouncilResolution.ResolutionType.BanWeapon)
                {
                    bannedResolutions.Add(resolutionsAccepted[k].bannedWeapon.ToLowerInvariant());
                }
            }

            List<Weapon> toRemove = new List<Weapon>();
            for (int i = 0; i < weaponList.Count; i++)
            {
                if (bannedResolutions.Contains(weaponList[i].name.ToLowerInvariant()))
                {
                    toRemove.Add(weaponList[i]);
                }
            }
            for (int i = 0; i < toRemove.Count; i++)
            {
                weaponList.Remove(toRemove[i]);
            }

            return weaponList;
        }

        /// <summary>
        /// This method removes any modules banned by accepted resolutions from the given list.
        /// </summary>
        /// <param name="moduleList"></param>
        /// <param name="race"></param>
        /// <returns></returns>
        public List<Module> PruneModuleList(List<Module> moduleList, int race)
        {
            if (members.Count == 0)
                return moduleList;

            if (!members.Contains(race))
                return moduleList;

            List<string> bannedResolutions = new List<string>();
            for (int k = 0; k < resolutionsAccepted.Count; k++)
            {
                if (resolutionsAccepted[k].type == CouncilResolution.ResolutionType.BanModule)
                {
                    bannedResolutions.Add(resolutionsAccepted[k].bannedModule.ToLowerInvariant());
                }
            }

            List<Module> toRemove = new List<Module>();
            for (int i = 0; i < moduleList.Count; i++)
            {
                if (bannedResolutions.Contains(moduleList[i].name.ToLowerInvariant()))
                {
                    toRemove.Add(moduleList[i]);
                }
            }
            for (int i = 0; i < toRemove.Count; i++)
            {
                moduleList.Remove(toRemove[i]);
            }

            return moduleList;
        }

        /// <summary>
        /// This method applies all the galaxy-affecting resolutions to the given race.
        /// </summary>
        /// <param name="race"></param>
        public void ProcessCouncilResolutions (Race race)
		{
           // Effects add onto the race's stats, so the race must reset these stats before each
           // call or they stack. Percent strengths become factors: for example, 10 adds 0.1.
           for (int j = 0; j < resolutionsAccepted.Count; j++) {
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.CombatRating) {
					race.groundCombatBonusTech += resolutionsAccepted [j].effectStrength;
				}
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.Food) {
					race.foodProductionFactor += resolutionsAccepted [j].effectStrength / 100.0f;
				}
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.Health) {
					race.healthIncreaseGlobal += resolutionsAccepted [j].effectStrength;
				}
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.Metal) {
					race.metalProductionFactor += resolutionsAccepted [j].effectStrength / 100.0f;
				}
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.Morale) {
					race.moraleIncreaseGlobal += resolutionsAccepted [j].effectStrength;
				}
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.Research) {
					race.researchFactorTotal += resolutionsAccepted [j].effectStrength / 100.0f;
				}
				if (resolutionsAccepted [j].type == CouncilResolution.ResolutionType.Security) {
					race.securityIncreaseGlobal += resolutionsAccepted [j].effectStrength;
				}
			}            
        }

        /// <summary>
        /// Removes a race from the Galactic Council and bans it from rejoining.
        /// </summary>
        /// <param name="raceID">The race to remove</param>
        /// <param name="reason">Eject reason string that is displayed to the player.</param>
        internal void KickedOutOfCouncil(int raceID, string reason)
        {
            bool voteLeaderChanged = false;

            int member = -1;

            for (int i = 0; i < members.Count; i++)
            {
                if (members[i] == raceID)
                    member = i;
            }

            if (member >=0 )
            {
                // Both parallel lists are cut at the same index to keep them aligned.
                members.RemoveAt(member);
                memberPoints.RemoveAt(member);

                Level.races[raceID].kickedOutOfCouncil = true;

                if (members.Count > 0 && leader == raceID)
                {
                    // When the leader is removed, the first remaining member becomes leader.
                    leader = members[0];
                    voteLeaderChanged = true;
                }
            }

            // The notice is shown to the local player even if that race was not a member, and then
            // no flag is set.
            if (raceID == Level.myRace)
            {
                string popupTitle = "Council Ejection Notice";
                string popupText = "Your empire has been ejected and banned from the Galactic Council. \n \n Reason: " + reason;
                MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                popupInfo.AddImage(DiplomacyScreen.instance.friendlyOptions.treatiesWindow.warIcon.whiteImage, 1f, false, new Vector2(0.075f, 0.1f));
                popupInfo.AddTitle(popupTitle, 16f, true);
                popupInfo.AddText(popupText, 12f, true, 0.1f, 0.75f);
                popupInfo.AddRightButton("Close");
                popupInfo.AddJingle("Jingle War Negative", 0.5f);
                MainUI.popupQueue.Add(popupInfo);
            }
        }
    }
}
