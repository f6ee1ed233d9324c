/*
 * Loads singleplayer missions from the subfolders of Content/SingleplayerMissions, where
 * GalaxySetupData.txt gives the map and per-race setup and MissionData.txt gives the stages and
 * objectives, and keeps mission unlocks, medals and memory events in two text files in the save
 * directory. Initialise builds the static missions list by calling LoadMission once per folder,
 * then reads saved progress so each mission's locked and medal flags match the disk. During play,
 * SingleplayerMission.Evaluate runs each active Stage, each Stage runs its Objectives, and each
 * Objective tests either a researched technology or a game value reached by reflection from
 * Game1.reference. A Stage that wins or fails calls back into its parent mission to start a
 * victory sequence, activate further stages or open a conversation. Draw and HandleInput share
 * static UI elements and hover indexes: Draw rewrites the hover indexes every frame, and
 * HandleInput acts on whatever the last Draw left there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Windows;
using System.IO;
using Predestination;

namespace Predestination
{
    /// <summary>
    /// Holds one mission's map settings, scripted stages and saved completion state; instances are
    /// built by LoadMission and collected in the static missions list.
    /// </summary>
    [Serializable()]
    public class SingleplayerMission
    {
        /// <summary>
        /// Setup for one preselected race, filled while GalaxySetupData.txt is parsed between an
        /// "add race" line and a "race end" line; most integer fields start at -1 so a value read
        /// from the file can be told apart from one never given.
        /// </summary>
        [Serializable()]
        public class RaceSetup
        {
            /// <summary>
            /// Set from the value of the "add race" line; stays empty for the setup that exists
            /// before the first "add race".
            /// </summary>
            public string name;
            /// <summary>
            /// Third comma-separated part of a "homeworld steal" value, kept as raw text; empty
            /// when the key is absent.
            /// </summary>
            public string stealPlanetFromRaceCondition;
            /// <summary>
            /// Second part of a "homeworld steal" value, parsed as an integer; -1 until that key
            /// appears, and 0 if the text is not a number, because TryParse writes 0 on failure.
            /// </summary>
            public int stealPlanetFromRace;

            /// <summary>
            /// Chosen by a case-insensitive match of the "race crashed ship" value against the enum
            /// names; an unmatched value leaves None.
            /// </summary>
            public Race.CrashedShipType crashedShip;

            /// <summary>
            /// From "homeworld cargo anomalies" and "homeworld life anomalies"; -1 when not given.
            /// </summary>
            public int homeworldAnomaliesCargo;
            public int homeworldAnomaliesLifesigns;


            /// <summary>
            /// "homeworld ancient ruins" fills ruinsTotal and "homeworld starting ancient ruins"
            /// fills ruinsStarting; both stay -1 when absent.
            /// </summary>
            public int ruinsTotal;
            /// <summary>
            /// Gold and coal counts start at 0 rather than -1 and are set by "homeworld gold
            /// deposits" and "homeworld coal deposits".
            /// </summary>
            public int homeworldGoldDeposits;
            public int homeworldCoalDeposits;
            public int ruinsStarting;

            /// <summary>
            /// Set by "homeworld crashed ships" and "homeworld starting crashed ships"; -1 when not
            /// given.
            /// </summary>
            public int crashedShipsTotal;
            public int crashedShipsStarting;

            /// <summary>
            /// From "race leader name"; empty by default.
            /// </summary>
            public string leaderName;

            /// <summary>
            /// Each of these five flags is turned on by its own "race does not ..." key, whatever
            /// value follows the key.
            /// </summary>
            public bool doesNotColonise;
            public bool doesNotScout;
            public bool doesNotScan;
            public bool doesNotAttack;
            public bool doesNotSpy;

            /// <summary>
            /// From "race government type"; stays Random when the key is missing or its value names
            /// no enum member.
            /// </summary>
            public Race.Leader.GovernmentType governmentType;

            /// <summary>
            /// Set by "homeworld revenant conquer" and "homeworld delete"; the key alone turns each
            /// on.
            /// </summary>
            public bool homeworldRevenantConquer;
            public bool homeworldDelete;

            /// <summary>
            /// Environment types this race colonises, one entry for each matching "race colonise
            /// all" or "race colonise half" line.
            /// </summary>
            public List<Planet.EnvironmentType> coloniseAll;
            public List<Planet.EnvironmentType> coloniseHalf;
            
            /// <summary>
            /// coloniseAllRange, coloniseAllAvoidHomeworld and coloniseAllLimit each receive one
            /// value every time a type is added to coloniseAll, so the four lists share indexes.
            /// </summary>
            public List<int> coloniseAllRange;
            /// <summary>
            /// coloniseHalfRange and coloniseHalfAvoidHomeworld get one entry for every "race
            /// colonise half" line, while coloniseHalf gets one only when the type name matches an
            /// enum member.
            /// </summary>
            public List<int> coloniseHalfRange;

            /// <summary>
            /// Fourth '='-separated field of a colonise line, parsed as an integer, which becomes 0
            /// if the text is not numeric.
            /// </summary>
            public List<int> coloniseAllAvoidHomeworld;
            /// <summary>
            /// Fifth field of a "race colonise all" line, or 0 when the line has only four fields.
            /// </summary>
            public List<int> coloniseAllLimit;
            public List<int> coloniseHalfAvoidHomeworld;

            /// <summary>
            /// Turned on by the "homesystem destroy all planets" key alone.
            /// </summary>
            public bool homeSystemDestroyAllPlanets;
            /// <summary>
            /// Planet types from "homesystem create" lines, added only when the type name matches
            /// an enum member.
            /// </summary>
            public List<Planet.EnvironmentType> homeSystemCreate;
            /// <summary>
            /// homeSystemCreateNumber takes the third '='-separated field of a "homesystem create"
            /// line and homeSystemCreateSize takes the fourth; each is -1 when its field is
            /// missing, and both grow once per line.
            /// </summary>
            public List<int> homeSystemCreateNumber;
            public List<int> homeSystemCreateSize;
            /// <summary>
            /// Sixth field of a "homesystem create" line; 0 when missing or not numeric.
            /// </summary>
            public List<int> homeSystemCreateAncientRuins;

            /// <summary>
            /// Fifth field of a "homesystem create" line, kept as text; empty when missing.
            /// </summary>
            public List<string> homeSystemCreateName;

            /// <summary>
            /// From "homeworld name" and "homesystem name"; empty means no value was given.
            /// </summary>
            public string homeworldRename;
            public string homeworldStarRename;
            
            /// <summary>
            /// From "homeworld orbit"; -1 when not given.
            /// </summary>
            public int homeworldOrbit;
            /// <summary>
            /// Set by the "homeworld no cache" key.
            /// </summary>
            public bool manualPlanetCreation;

            /// <summary>
            /// Race indexes from "race pre-meet" lines; a negative number is dropped, but
            /// non-numeric text parses to 0 and is kept.
            /// </summary>
            public List<int> preMeet;

            /// <summary>
            /// First comma part of a "homeworld steal" value, matched case-insensitively to an
            /// environment type name; keeps the enum's default when nothing matches.
            /// </summary>
            public Planet.EnvironmentType stealPlanetFromRaceType;

            /// <summary>
            /// From "race research cap"; left at 0 when the key is absent.
            /// </summary>
            public int researchCap;

            /// <summary>
            /// Gives every list an empty instance so the parser can append without null checks, and
            /// sets the -1 and empty-string defaults that tell given values from missing ones.
            /// </summary>
            public RaceSetup()
            {
                stealPlanetFromRaceCondition = "";
                stealPlanetFromRace = -1;

                name = "";
                homeworldRename = "";
                homeworldStarRename = "";

                crashedShip = Race.CrashedShipType.None;
                homeworldAnomaliesCargo = -1;
                homeworldAnomaliesLifesigns = -1;

                ruinsTotal = -1;

                homeworldOrbit = -1;

                ruinsStarting = -1;

                crashedShipsTotal = -1;
                crashedShipsStarting = -1;

                leaderName = "";
                governmentType = Predestination.Race.Leader.GovernmentType.Random;

                homeworldGoldDeposits = 0;
                homeworldCoalDeposits = 0;

                coloniseAll = new List<Planet.EnvironmentType>();
                coloniseHalf = new List<Planet.EnvironmentType>();

                coloniseAllRange = new List<int>();
                coloniseHalfRange = new List<int>();

                coloniseAllAvoidHomeworld = new List<int>();
                coloniseAllLimit = new List<int>();
                coloniseHalfAvoidHomeworld = new List<int>();

                homeSystemCreate = new List<Planet.EnvironmentType>();
                homeSystemCreateNumber = new List<int>();
                homeSystemCreateSize = new List<int>();
                homeSystemCreateAncientRuins = new List<int>();

                homeSystemCreateName = new List<string>();

                preMeet = new List<int>();





            }
        
        }

        /// <summary>
        /// Score entries kept as two parallel lists: entries[i] names the kind of score and
        /// values[i] holds its amount.
        /// </summary>
        [Serializable()]
        public class ScoreCard
        {
            /// <summary>
            /// Kinds of score line that can be recorded; the same kind may appear any number of
            /// times.
            /// </summary>
            public enum ScoreType { CanonEnding, HiddenEnding, DecreaseFavour, IncreaseFavour, DeclareWar, Peaceful, Warmonger, BonusPoints, ObjectivePoints };


            public List<ScoreType> entries;
            public List<int> values;

            public ScoreCard()
            {
                entries = new List<ScoreType>();
                values = new List<int>();
            }

            /// <summary>
            /// Appends to both lists together so they stay the same length; repeated types are kept
            /// as separate entries, not summed.
            /// </summary>
            public void AddBonusPoints(ScoreType type, int amount)
            {
                entries.Add(type);
                values.Add(amount);
            }



        }

        /// <summary>
        /// One step of a mission: a set of objectives plus what to do when they are all met or when
        /// a required one fails. A stage takes part in evaluation and drawing only while active is
        /// true.
        /// </summary>
        [Serializable()]
        public class Stage
        {


            /// <summary>
            /// Matched case-insensitively by TriggerActiveStage; any text from the first '{' on is
            /// hidden by GetName but still counts in that match.
            /// </summary>
            public string name;

            /// <summary>
            /// Filled in file order while MissionData.txt is parsed.
            /// </summary>
            public List<Objective> objectives;

            /// <summary>
            /// File name, relative to the mission folder, of a victory sequence started when the
            /// stage ends in a win or a failure.
            /// </summary>
            public string triggerVictorySequenceOnWin;
            public string triggerVictorySequenceOnFail;

            /// <summary>
            /// Conversation file names, used by Trigger only when no victory sequence and no stage
            /// list is set for that outcome.
            /// </summary>
            public string triggerConversationOnWin;
            public string triggerConversationOnFail;

            /// <summary>
            /// Names of stages to activate on each outcome; several trigger lines append to the
            /// list rather than replace it.
            /// </summary>
            public List<string> triggerStageOnWin;
            public List<string> triggerStageOnFail;

            /// <summary>
            /// Set by Trigger and never cleared here; once true, Evaluate still updates objectives
            /// but no longer decides the stage outcome, so Evaluate reaches Trigger at most once
            /// per stage.
            /// </summary>
            public bool triggered;

            /// <summary>
            /// False for newly loaded stages; TriggerActiveStage turns it on and Trigger turns it
            /// off.
            /// </summary>
            public bool active;

            /// <summary>
            /// Back-reference Trigger uses to start sequences, conversations and other stages on
            /// the owning mission.
            /// </summary>
            public SingleplayerMission parentMission;

            /// <summary>
            /// Leaves objectives, the trigger lists and parentMission null; stages built by the
            /// loader use the other constructor.
            /// </summary>
            private Stage()
            { 
            
            }

            /// <summary>
            /// Creates empty objective and trigger-stage lists so parsing can append to them
            /// directly; the victory sequence and conversation names stay null until set.
            /// </summary>
            public Stage(SingleplayerMission parent)
            {
                objectives = new List<Objective>();
                triggered = false;
                parentMission = parent;

                triggerStageOnFail = new List<string>();
                triggerStageOnWin = new List<string>();

            }

            /// <summary>
            /// Runs one pass: updates each objective, flashes the UI and refreshes statistics for
            /// any objective that became completed or failed in this pass, then checks the outcome
            /// if the stage has not yet triggered. With evaluateObjectives false only the flags are
            /// compared, so changes made elsewhere still flash.
            /// </summary>
            public void Evaluate(bool advanceOneturn, bool evaluateObjectives = true)
            {

                for (int i = 0; i < objectives.Count; i++)
                {
                    // Snapshots taken before the update, so only a change of state raises a flash;
                    // an objective that stays completed flashes just once.
                    bool completeBefore = objectives[i].completed;
                    bool failedBefore = objectives[i].failed;
                    if (evaluateObjectives)
                    {
                        // advanceOneturn is passed through so turn counters drop only when the
                        // caller says a turn has passed.
                        objectives[i].Evaluate(advanceOneturn);
                    }
                    // A survival objective that breaks sets completed and failed together, so both
                    // flashes fire for it in the same pass.
                    if (objectives[i].completed == true && completeBefore == false)
                    {
                        //completeflash
                        MainUI.FlashObjectiveComplete(this, objectives[i]);

                        Game1.gameStatistics.Update();
                    }
                    if (objectives[i].failed == true && failedBefore == false)
                    {
                        //failed flash
                        MainUI.FlashObjectiveFailed(this, objectives[i]);
                        Game1.gameStatistics.Update();
                    }

                }
                // Outcome rules: any failed required objective loses the stage; otherwise the
                // stage wins when every required objective is completed. Optional objectives never
                // affect the outcome.
                if (!triggered)
                {
                    //sort check complete

                    bool failed = false;
                    bool optionalFailed = false;
                    bool completed = false;

                    // core counts completed required objectives and coreMax counts all required
                    // ones. Example: two required objectives with one done, plus a failed optional
                    // one, gives core 1 and coreMax 2, so nothing triggers yet.
                    int core = 0;
                    int coreMax = 0;

                    for (int i = 0; i < objectives.Count; i++)
                    {
                        if (objectives[i].failed == true && objectives[i].optional == true)
                        {
                            optionalFailed = true;
                        }
                        if (objectives[i].failed == true && objectives[i].optional == false)
                        {
                            failed = true;

                        }

                        if (objectives[i].completed == true && objectives[i].optional == false)
                        {
                            core += 1;
                        }
                        if (objectives[i].optional == false)
                        {
                            
                            coreMax += 1;
                        }
                    }
                    // With no required objectives both counts are 0, so such a stage wins on its
                    // first evaluation.
                    if (core == coreMax)
                    {
                        completed = true;
                    }



                    // Failure is checked first, so a stage with one required objective completed
                    // and another failed triggers a loss.
                    if (failed == true)
                    {
                        Trigger(false);                        
                    }
                    else if (completed == true)
                    {
                        Trigger(true);                       
                    }
                }


            }

            

            /// <summary>
            /// Ends the stage and runs at most one follow-up for the given outcome, in this order:
            /// victory sequence, then stage activations, then conversation. A stage that sets both
            /// a win sequence and a win conversation only starts the sequence. If nothing is set
            /// for the outcome, the stage just deactivates.
            /// </summary>
            public void Trigger(bool win)
            {
                // Both flags are written before the follow-ups run, so a stage that names itself
                // in its own trigger list ends up active again while still marked as triggered.
                triggered = true;
                active = false;
                if (win == true && triggerVictorySequenceOnWin != null && triggerVictorySequenceOnWin.Length > 0)
                {
                    parentMission.TriggerVictorySequence(triggerVictorySequenceOnWin, true);
                }
                else if (win == false && triggerVictorySequenceOnFail != null && triggerVictorySequenceOnFail.Length > 0)
                {
                    parentMission.TriggerVictorySequence(triggerVictorySequenceOnFail, false);
                }
                else if (win == true && triggerStageOnWin != null && triggerStageOnWin.Count > 0)
                {
                    // Every named stage is activated in list order; a name that matches no stage
                    // is passed over by TriggerActiveStage.
                    for (int i = 0; i < triggerStageOnWin.Count; i++)
                    {
                        parentMission.TriggerActiveStage(triggerStageOnWin[i]);
                    }
                }
                else if (win == false && triggerStageOnFail != null && triggerStageOnFail.Count > 0)
                {
                  
                    for (int i = 0; i < triggerStageOnFail.Count; i++)
                    {
                        parentMission.TriggerActiveStage(triggerStageOnFail[i]);
                    }
                }
                else if (win == true && triggerConversationOnWin != null && triggerConversationOnWin.Length > 0)
                {
                    parentMission.TriggerConversation(triggerConversationOnWin);
                }
                else if (win == false && triggerConversationOnFail != null && triggerConversationOnFail.Length > 0)
                {
                    parentMission.TriggerConversation(triggerConversationOnFail);
                }
                else
                {
                }

            }

            /// <summary>
            /// Returns the name up to the first '{' for display. Example: "Escape{alt}" gives
            /// "Escape"; a name without '{' is returned whole.
            /// </summary>
            internal string GetName()
            {
                string stageName = name;

                if (stageName.Contains("{"))
                {
                    stageName = stageName.Substring(0, stageName.IndexOf("{"));
                }
                return stageName;
            }
        }


        /// <summary>
        /// One condition inside a stage. It is met either by researching a named technology or by
        /// comparing a value reached through a field path, optionally within a turn limit or held
        /// for a number of turns.
        /// </summary>
        [Serializable()]
        public class Objective
        {
            /// <summary>
            /// Turns left to meet the condition; -1 means no limit, and -1 is also written back
            /// once the objective completes.
            /// </summary>
            public int turnLimitRemaining;
            /// <summary>
            /// Turns for which the condition must keep holding; -1 means there is no survival
            /// requirement.
            /// </summary>
            public int turnSurvivalRemaining;


            /// <summary>
            /// name is the short line shown in the panel and text the longer description shown when
            /// expanded; both may contain the %var%, %varPerc%, %turn% and %survive% placeholders.
            /// </summary>
            public string name;
            public string text;
            /// <summary>
            /// When non-empty, Test checks only the player's technology list and ignores the
            /// variable comparison.
            /// </summary>
            public string technologyToResearch;
            /// <summary>
            /// Dot-separated field path walked from Game1.reference by GetVariable, for example
            /// "a.b[2].c".
            /// </summary>
            public string variablePathStatic;

            /// <summary>
            /// Comparison switches set by GT, LT and IS in the mission file; more than one can be
            /// set, and Test accepts the value if any of them passes.
            /// </summary>
            public bool greaterThan;
            public bool lessThan;
            public bool equalTo;

            

            /// <summary>
            /// Integer thresholds, used only when the walked value is an int; they are filled when
            /// the value in the mission file has no '.'.
            /// </summary>
            public int greaterThanInt;
            public int lessThanInt;
            public int equalToInt;

            /// <summary>
            /// Float thresholds, used only when the walked value is a float; they are filled when
            /// the value in the mission file contains '.'.
            /// </summary>
            public float greaterThanFloat;
            public float lessThanFloat;
            public float equalToFloat;

            /// <summary>
            /// Filled by an IS comparison whose value starts with a double quote, and stored
            /// exactly as written, that quote included.
            /// </summary>
            public string equalToString;


                                                
            

            /// <summary>
            /// completed and failed are both set when a survival objective breaks; Draw checks
            /// failed first, so such an objective shows the failed tick.
            /// </summary>
            public bool completed;
            public bool failed;
            /// <summary>
            /// Optional objectives are left out of the stage outcome and get an extra label in the
            /// expanded view.
            /// </summary>
            public bool optional;
            /// <summary>
            /// Hides the progress line, the turn counters and the optional labels in the expanded
            /// view.
            /// </summary>
            public bool hideprogress;

            /// <summary>
            /// From the "points" key of the objective.
            /// </summary>
            public int pointsForCompletion;

            /// <summary>
            /// Toggled by clicking the objective's info button; while true, Draw shows the
            /// description and progress lines.
            /// </summary>
            public bool expanded;

            /// <summary>
            /// Hidden objectives are skipped by Draw but are still evaluated and still count toward
            /// the stage outcome.
            /// </summary>
            public bool hidden;
            

            /// <summary>
            /// Turn counters start at -1 so an objective has no limit unless the file sets one.
            /// </summary>
            public Objective()
            {
                expanded = false;
                pointsForCompletion = 0;

                
                completed = false;
                failed = false;
                optional = false;

                turnSurvivalRemaining = -1;
                turnLimitRemaining = -1;
                technologyToResearch = "";


            }

            /// <summary>
            /// Builds the description with its placeholders filled. %var% gets the walked value
            /// (floats truncated), %varPerc% gets it times 100 followed by '%', and %turn% and
            /// %survive% get the counters followed by "turn" or "turns". Example: a float 0.456
            /// gives "45%" for %varPerc% and "0" for %var%.
            /// </summary>
            public string GetText()
            {                       
                              
                string objString = text;
                // Walked once and reused for every substitution; null leaves the %var% and
                // %varPerc% placeholders in the text.
                object variable = GetVariable();
                if (variable != null)
                {
                    if (variable.GetType() == typeof(string))
                    {
                        objString = objString.Replace("%var%", (string)variable);
                    }
                    if (variable.GetType() == typeof(int))
                    {
                        objString = objString.Replace("%var%", "" + (int)variable);
                    }
                    if (variable.GetType() == typeof(float))
                    {
                        objString = objString.Replace("%var%", "" + (int)(float)variable);
                    }

                    // An int is also multiplied by 100, so an int 3 shows as "300%".
                    if (variable.GetType() == typeof(int))
                    {
                        objString = objString.Replace("%varPerc%", "" + ((int)variable * 100) + "%");
                    }
                    if (variable.GetType() == typeof(float))
                    {
                        objString = objString.Replace("%varPerc%", "" + ((int)((float)variable * 100)) + "%");
                    }
                    
                }

                // Singular only for exactly 1; an unset counter of -1 is rendered as "-1 turns".
                if (turnLimitRemaining == 1)
                {
                    objString = objString.Replace("%turn%", "" + turnLimitRemaining + " turn");
                }
                else
                {
                    objString = objString.Replace("%turn%", "" + turnLimitRemaining + " turns");
                }

                if (turnSurvivalRemaining == 1)
                {
                    objString = objString.Replace("%survive%", "" + turnSurvivalRemaining + " turn");
                }
                else
                {
                    objString = objString.Replace("%survive%", "" + turnSurvivalRemaining + " turns");
                }

                return objString;
            }

            /// <summary>
            /// Reads a game value by reflection: the first path part is a field of Game1.reference,
            /// and each further part is a field of the previous value or, with "[n]", one element
            /// of a list or array field. Any exception ends the walk and the value reached so far
            /// is returned, so a broken path can yield an intermediate object rather than null.
            /// </summary>
            public object GetVariable()
            {
                string path = variablePathStatic;

                object gamevar = null;

                if (path != null && path.Length > 0)
                {
                    try
                    {

                        // Public and private, instance and static fields are all searched at every
                        // step.
                        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

                        // A path without dots becomes a single-element array, so only the root
                        // field is read.
                        string[] elements = new string[] { variablePathStatic };

                        if (variablePathStatic.Contains("."))
                        {
                            elements = variablePathStatic.Split('.');
                        }

                        // An index on the root part is not parsed, so such a path finds no field
                        // and the method returns null.
                        string variableName = elements[0];
                        
                        //get original object
                        gamevar = Game1.reference.GetType().GetField(variableName, flags).GetValue(Game1.reference);

                        //iterate reflection path

                        for (int i = 1; i < elements.Length; i++)
                        {
                            bool isArray = false;
                            int j = 0;
                            // Only the one character after '[' is read as the index, so positions
                            // 0 through 9 can be addressed; "x[12]" reads index 1. The bracket and
                            // what follows are then cut from the field name.
                            if (elements[i].Contains("["))
                            {
                                int arrayIndex = elements[i].IndexOf("[");
                                j = int.Parse(elements[i].Substring(arrayIndex + 1, 1));                     
                                elements[i] = elements[i].Substring(0, arrayIndex);
                                isArray = true;
                            }

                            if (isArray == true)
                            {
                                // Reads the collection field, then picks element j by matching its
                                // exact runtime type against the list and array types below; a
                                // type not listed leaves gamevar unchanged.
                                object fielddata = gamevar.GetType().GetField(elements[i], flags).GetValue(gamevar);


                                if (fielddata.GetType() == typeof(List<ColouredUIElement>))
                                {
                                    List<ColouredUIElement> arrayData = (List<ColouredUIElement>)fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<Planet>))
                                {
                                    List<Planet> arrayData = (List<Planet>)fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<Star>))
                                {
                                    List<Star> arrayData = (List<Star>)fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<RadialMenu>))
                                {
                                    List<RadialMenu> arrayData = (List<RadialMenu>)fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<Colony>))
                                {
                                    List<Colony> arrayData = (List<Colony>)fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<PlanetScout>))
                                {
                                    List<PlanetScout> arrayData = (List<PlanetScout>)fielddata;

                                    gamevar = arrayData[j];
                                }



                                if (fielddata.GetType() == typeof(List<Infrastructure>))
                                {
                                    List<Infrastructure> arrayData = (List<Infrastructure>)fielddata;

                                    gamevar = arrayData[j];
                                }




                                if (fielddata.GetType() == typeof(ColouredUIElement[]))
                                {
                                    ColouredUIElement[] arrayData = (ColouredUIElement[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(Planet[]))
                                {
                                    Planet[] arrayData = (Planet[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(Star[]))
                                {
                                    Star[] arrayData = (Star[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(RadialMenu[]))
                                {
                                    RadialMenu[] arrayData = (RadialMenu[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(Colony[]))
                                {
                                    Colony[] arrayData = (Colony[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(PlanetScout[]))
                                {
                                    PlanetScout[] arrayData = (PlanetScout[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(Infrastructure[]))
                                {
                                    Infrastructure[] arrayData = (Infrastructure[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                // Numeric elements are boxed into gamevar, so Test and GetText
                                // recognise them as int or float.
                                if (fielddata.GetType() == typeof(float[]))
                                {
                                    float[] arrayData = (float[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(int[]))
                                {
                                    int[] arrayData = (int[])fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<float>))
                                {
                                    List<float> arrayData = (List<float>)fielddata;

                                    gamevar = arrayData[j];
                                }

                                if (fielddata.GetType() == typeof(List<int>))
                                {
                                    List<int> arrayData = (List<int>)fielddata;

                                    gamevar = arrayData[j];
                                }



                            }
                            else
                            {
                                // Plain step: a missing field gives a null FieldInfo, and the
                                // resulting exception ends the walk in the catch below.
                                gamevar = gamevar.GetType().GetField(elements[i], flags).GetValue(gamevar);
                            }

                        }
                        
                    }
                    catch (Exception)
                    {
                    }
                }
                // Null for an empty path or a failed root lookup; otherwise the last value
                // reached.
                return gamevar;                
            }


            /// <summary>
            /// Updates completed and failed in one of three modes: a turn limit (meet the condition
            /// before the counter runs out), a survival count (keep the condition true while the
            /// counter runs down) or no counter (complete once the condition holds). Test runs only
            /// while the objective is neither completed nor failed.
            /// </summary>
            public void Evaluate(bool advanceOneTurn)
            {
                bool objectiveComplete = false;
                if (failed == false && completed == false)
                {
                    objectiveComplete = Test();
                }
                
                // Turn limit trace: a limit of 2 with a false test at each turn end goes from 2 to
                // 1, then from 1 to 0 and fails. A true test on any call completes the objective,
                // even on the call that brings the counter to 0, because the decrement comes
                // before the check.
                if (turnLimitRemaining > 0)
                {
                    //complete condition in turn limit
                    //fail outright if turns reach 0 but condition is not met
                    if (failed == false && completed == false)
                    {
                        if (advanceOneTurn == true)
                        {
                            turnLimitRemaining -= 1;
                        }
                        if (objectiveComplete == true)
                        {
                            completed = true;
                            // -1 removes the counter from the panel and sends later calls to the
                            // plain branch.
                            turnLimitRemaining = -1;

                        }
                        else
                        {
                            if (turnLimitRemaining == 0)
                            {
                                failed = true;                                
                            }
                        }
                    }
                }

                else if (turnSurvivalRemaining > 0)
                {
                    
                    //complete condition in survival limit
                    //fail condition while objective is met.
                    if (failed == false)
                    {
                        // Survival trace: with 1 turn left and the condition true at turn end, the
                        // counter drops to 0 and completed stays false; the next call takes the
                        // plain branch and completes as soon as the condition holds. A false test
                        // at any point fails the objective for good.
                        if (advanceOneTurn == true)
                        {
                            turnSurvivalRemaining -= 1;
                        }
                        if (objectiveComplete == false)
                        {
                            // Both flags are set, so the objective counts as finished and as
                            // failed, and the counter is cleared to -1.
                            completed = true;
                            failed = true;
                            turnSurvivalRemaining = -1;
                        }
                        else
                        {
                            // Reset on each call so Test keeps running; a survival objective is
                            // never left completed while its counter is above 0.
                            completed = false;
                        }
                    }
                }
                else
                {
                    // Plain mode can only complete; it has no way to fail.
                    if (objectiveComplete == true)
                    {
                        completed = true;
                    }
                }

            }

            /// <summary>
            /// Reports whether the condition holds right now. The technology check compares names
            /// case-insensitively against the player's race; otherwise the walked value is compared
            /// by its runtime type. Every numeric comparison is inclusive: GT means at least and LT
            /// means at most.
            /// </summary>
            public bool Test()
            {


                if (technologyToResearch != null && technologyToResearch.Length > 0)
                {
                    // Level.myRace selects the player's race; any technology with a matching name
                    // meets the objective.
                    for (int i = 0; i < Level.races[Level.myRace].technology.Count; i++)
                    {

                        if (Level.races[Level.myRace].technology[i].name.ToLowerInvariant() == technologyToResearch.ToLowerInvariant())
                        {
                            return true;
                        }

                    }

                    return false;
                }


                object variable = GetVariable();

                // A missing or failed path counts as not met, as does a value of any type other
                // than int, float or string.
                if (variable == null)
                {
                    return false;
                }

                // Example: an int value of 5 with GT 5 passes because the check is >=; if LT 4 is
                // set as well, either one passing is enough.
                if (variable.GetType() == typeof(int))
                {
                    int vari = (int)variable;
                    if (greaterThan == true)
                    {
                        if (vari >= greaterThanInt)
                        {
                            return true;
                        }
                    }
                    if (lessThan == true)
                    {
                        if (vari <= lessThanInt)
                        {
                            return true;
                        }
                    }
                    if (equalTo == true)
                    {
                        if (vari == equalToInt)
                        {
                            return true;
                        }
                    }
                }

                // A float value is compared only with the float thresholds, which are filled only
                // when the file value contains '.', so "GT 5" against a float compares with 0.
                if (variable.GetType() == typeof(float))
                {
                    float vari = (float)variable;
                    if (greaterThan == true)
                    {
                        if (vari >= greaterThanFloat)
                        {
                            return true;
                        }
                    }
                    if (lessThan == true)
                    {
                        if (vari <= lessThanFloat)
                        {
                            return true;
                        }
                    }
                    if (equalTo == true)
                    {
                        // Exact float equality; a value that only comes close to the target does
                        // not pass.
                        if (vari == equalToFloat)
                        {
                            return true;
                        }
                    }
                }

                if (variable.GetType() == typeof(string))
                {
                    string vari = (string)variable;
                    // Both strings must be non-empty; the comparison is exact and case-sensitive.
                    if (vari != null && vari.Length > 0 && equalToString != null && equalToString.Length > 0)
                    {
                        if (vari == equalToString)
                        {
                            return true;
                        }
                    }
                }





                return false;
            }
            /// <summary>
            /// Formats progress as "value / target" for the panel. For a float both sides are shown
            /// as truncated percentages, e.g. 0.456 against GT 0.75 gives "45% / 75%". If several
            /// comparisons are set, later checks overwrite the target, so IS wins over LT and LT
            /// over GT. Null gives "Not Completed".
            /// </summary>
            internal string GetVariableText()
            {
                object variable = GetVariable();

                string variablestring = "Not Completed";

                if (variable != null)
                {
                    if (variable.GetType() == typeof(string))
                    {
                        // A string value is shown as it is, with no target.
                        variablestring = (string)variable;
                    }

                    if (variable.GetType() == typeof(int))
                    {
                        string test = "";
                        if (greaterThan == true)
                        {
                            test = "" + greaterThanInt;
                        }
                        if (lessThan == true)
                        {
                            test = "" + lessThanInt;
                        }
                        if (equalTo == true)
                        {
                            test = "" + equalToInt;
                        }

                        variablestring = "" + (int)variable + " / " + test;

                    }
                    if (variable.GetType() == typeof(float))
                    {
                        string test = "";
                        if (greaterThan == true)
                        {
                            test = "" + (int)(greaterThanFloat * 100);
                        }
                        if (lessThan == true)
                        {
                            test = "" + (int)(lessThanFloat * 100);
                        }
                        if (equalTo == true)
                        {
                            test = "" + (int)(equalToFloat * 100);
                        }

                        variablestring = "" + ((int)((float)variable * 100)) + "% / " + test + "%";
                    }
                }
                return variablestring;
            }

            /// <summary>
            /// Same placeholder substitution as GetText, applied to the short name shown next to
            /// the tick.
            /// </summary>
            internal string GetName()
            {

                string objString = name;
                object variable = GetVariable();
                if (variable != null)
                {
                    if (variable.GetType() == typeof(string))
                    {
                        objString = objString.Replace("%var%", (string)variable);
                    }
                    if (variable.GetType() == typeof(int))
                    {
                        objString = objString.Replace("%var%", "" + (int)variable);
                    }
                    if (variable.GetType() == typeof(float))
                    {
                        objString = objString.Replace("%var%", "" + (int)(float)variable);
                    }

                    if (variable.GetType() == typeof(int))
                    {
                        objString = objString.Replace("%varPerc%", "" + ((int)variable * 100) + "%");
                    }
                    if (variable.GetType() == typeof(float))
                    {
                        objString = objString.Replace("%varPerc%", "" + ((int)((float)variable * 100)) + "%");
                    }

                }

                if (turnLimitRemaining == 1)
                {
                    objString = objString.Replace("%turn%", "" + turnLimitRemaining + " turn");
                }
                else
                {
                    objString = objString.Replace("%turn%", "" + turnLimitRemaining + " turns");
                }

                if (turnSurvivalRemaining == 1)
                {
                    objString = objString.Replace("%survive%", "" + turnSurvivalRemaining + " turn");
                }
                else
                {
                    objString = objString.Replace("%survive%", "" + turnSurvivalRemaining + " turns");
                }

                return objString;
            }
        }


        /// <summary>
        /// Every mission found by Initialise, in the order Directory.GetDirectories returned their
        /// folders.
        /// </summary>
        public static List<SingleplayerMission> missions;

        /// <summary>
        /// Folder paths with trailing slashes; victory sequence files, voiceovers and images are
        /// looked up under them.
        /// </summary>
        public string victoryPath;
        public string voicePath;
        public string imagePath;

        /// <summary>
        /// Mission folder path without a trailing slash; conversations are read from its
        /// Conversations subfolder.
        /// </summary>
        public string directory;

        /// <summary>
        /// Starts as the folder path and is replaced by the "name" key; progress file lines are
        /// keyed on this value, so renaming a mission loses its saved medals.
        /// </summary>
        public string name;
        public string description;

        /// <summary>
        /// Read from "start with conversation" anywhere in MissionData.txt.
        /// </summary>
        public string startWithConversation;

        /// <summary>
        /// Mission names with " Bronze" appended, so each entry matches a line of
        /// missionProgress.dat directly.
        /// </summary>
        public List<string> prerequisites;

        /// <summary>
        /// Stages in file order; Draw and TriggerActiveStage use these indexes into the shared
        /// extended list.
        /// </summary>
        public List<Stage> stages;               
        
        /// <summary>
        /// Recomputed by LoadMissionCompletion from the prerequisites and the progress file.
        /// </summary>
        public bool locked;
        /// <summary>
        /// missionCompleted is true when any medal line for this mission was found in the progress
        /// file, and TriggerVictorySequence also sets it.
        /// </summary>
        public bool missionCompleted;
        public bool missionCompletedBronze;
        public bool missionCompletedSilver;
        public bool missionCompletedGold;

        
        
        /// <summary>
        /// Outcome of the last victory sequence this mission started; cleared when the mission is
        /// launched from the main menu.
        /// </summary>
        public bool missionSuccess;

        /// <summary>
        /// Set to true only at the end of LoadMission, after both files were parsed.
        /// </summary>
        public bool realMission;

        


        /// <summary>
        /// Set by the "challenge map" and "merge techs" keys.
        /// </summary>
        public bool challengeMap;
        public bool mergeTechs;
        public List<Technology> specialTechs;

        /// <summary>
        /// LoadMission sets defaults, then GalaxySetupData.txt keys override them when their values
        /// match enum names case-insensitively.
        /// </summary>
        public Galaxy.GalaxyAge mapAge;
        public Galaxy.GalaxyType mapShape;
        public Galaxy.GalaxySize mapSize;
        public PlanetAI.PlanetAIDifficulty mapDifficulty;

        /// <summary>
        /// Parsed with TryParse; a value that is not a number becomes 0 rather than keeping the
        /// default.
        /// </summary>
        public int mapNumEnemies;
        public int mapTechEraLimit;
        public Level.EmpireAge mapEmpireAge;

        public bool mapRevenantPlanet;

        /// <summary>
        /// mapFixedSeed turns on whenever a "galaxy seed" line is present, and mapSeed keeps that
        /// line's text.
        /// </summary>
        public bool mapFixedSeed;
        public List<int> mapRacesMaxDistancesApart;
        public List<int> mapRacesMinDistancesApart;

        public string mapSeed;

        /// <summary>
        /// Created by both the constructor and LoadMission; entries are added through
        /// AddBonusPoints.
        /// </summary>
        public ScoreCard scoreCard;

        /// <summary>
        /// Star special types named by "cancel special" lines.
        /// </summary>
        public List<Star.Special.SpecialType> cancelSpecials;

        /// <summary>
        /// Set by "revenant decloak event disabled" and "revenant reveal chance disabled".
        /// </summary>
        public bool revenantDecloakDisabled;
        public bool revenantReleaseDisabled;

        /// <summary>
        /// Race index from "select my race"; 0 when absent or not a number.
        /// </summary>
        public int myRace;

        /// <summary>
        /// From "tech era completed"; mapTechEraLimit comes from "tech era limit".
        /// </summary>
        public int mapTechEraCompleted;

        /// <summary>
        /// From "coming soon" in the header part of MissionData.txt.
        /// </summary>
        public string comingSoonMessage;

        /// <summary>
        /// Shared by all missions; loaded from memoryEvents.dat and written back by
        /// SaveMemoryEvents.
        /// </summary>
        [NonSerialized()]
        public static List<string> memoryEvents;

        /// <summary>
        /// Races in the order of their "race end" lines.
        /// </summary>
        public List<RaceSetup> mapRacesPreselected;
        /// <summary>
        /// Score components named by "add score component" lines.
        /// </summary>
        public List<ScoreScreen.ScoreComponent> scoreComponentOverride;

        /// <summary>
        /// Turned on by either spelling of the revenant attack frequency key; the variance, start,
        /// strength and escalation keys only set numbers.
        /// </summary>
        public bool mapRevenantAttacks;
        public int mapRevenantAttackFrequency;
        public int mapRevenantAttackVariance;
        /// <summary>
        /// Filled from "revenant attack start" or its plural spelling.
        /// </summary>
        public int mapRevenantAttackCounter;
        public int mapRevenantAttackFlatStartScore;
        /// <summary>
        /// -1 unless "revenant guardian fleet score" is given.
        /// </summary>
        public int revenantGuardianFleetScore = -1;

        public int mapRevenantAttackEscalation;
        public float mapRevenantAttackEscalationMult;
        public float mapRevenantAttackStrength;
        /// <summary>
        /// Per-planet caps and chance multipliers, defaulting to 4, 4, 1 and 1 and overridden by
        /// their keys.
        /// </summary>
        public int mapCrashedShipsPerPlanetMax = 4;
        public int mapAncientRuinsPerPlanetMax = 4;
        public float mapAncientRuinsChanceMultiplier = 1f;
        public float mapCrashedShipChanceMultiplier = 1f;
        /// <summary>
        /// Rating thresholds read from GalaxySetupData.txt; 0 when absent.
        /// </summary>
        public int silverRatingThreshold;
        public int goldRatingThreshold;
        public int speedBonusThreshold;


        /// <summary>
        /// Set by the presence of "has canon ending" and "has secret ending"; any value after the
        /// key is ignored.
        /// </summary>
        public bool hasCanonEnding;
        public bool hasSecretEnding;

        /// <summary>
        /// Turned on by either spelling of "temporal rift frequency"; the other temporal rift keys
        /// set timers and variances without turning it on.
        /// </summary>
        public bool mapTemporalRifts;
        public int mapTemporalRiftFrequency;
        public int mapTemporalRiftVariance;
        public int mapTemporalRiftCounter;
        public int mapTemporalRiftOpenTime;
        public int mapTemporalRiftOpenTimeVariance;
        public int mapTemporalRiftCloseTime;
        public int mapTemporalRiftCloseTimeVariance;

        /// <summary>
        /// Turned on by either spelling of "legendary leader frequency".
        /// </summary>
        public bool mapLegendaryLeaders;
        public int mapLegendaryLeaderFrequency;
        public int mapLegendaryLeaderVariance;
        public int mapLegendaryLeaderCounter;

        /// <summary>
        /// True by default; "disable wormholes" turns it off.
        /// </summary>
        public bool mapWormholesEnabled;

        /// <summary>
        /// Set by "2d map".
        /// </summary>
        public bool map2D;

        /// <summary>
        /// 5 by default; "map gas colour" overrides it.
        /// </summary>
        public int mapGasColour;

        /// <summary>
        /// Evaluate does nothing while this is false; ActivateMissionFromMainMenu and LoadMission
        /// clear it.
        /// </summary>
        public bool started;

        /// <summary>
        /// Panel graphics shared by every mission, created in Initialise and moved into place on
        /// every Draw.
        /// </summary>
        private static ColouredUIElement emptyTick;
        private static ColouredUIElement successTick;
        private static ColouredUIElement failedTick;
        private static ColouredUIElement background;
        private static ColouredUIElement upArrow;
        private static ColouredUIElement downArrow;
        private static ColouredUIElement infoButton;

        /// <summary>
        /// Expanded state per stage index, 64 entries created as true; true shows the up arrow and
        /// the objectives, false only the stage name. Stage indexes must stay below 64.
        /// </summary>
        private static List<bool> extended;
        
        /// <summary>
        /// Hover targets found by the last Draw, -1 meaning none; HandleInput reads them on a
        /// click.
        /// </summary>
        private static int objectiveButtonOver;
        private static int objectiveButtonOverStage;
        private static int upArrowOver;
        private static int downArrowOver;

        /// <summary>
        /// Set by "disable standard ship designs".
        /// </summary>
        public bool dontUseDefaultShipDesigns;

        /// <summary>
        /// Set by "trigger revenant recapture event".
        /// </summary>
        public bool triggerRevenantRecaptureEvent;
        

        


        /// <summary>
        /// Clears the run flags and opens the mission's StartSequence.txt in a VictoryScreen,
        /// passing this mission along with its voice and image folders.
        /// </summary>
        public void ActivateMissionFromMainMenu() {
            started = false;
            missionCompleted = false;
            missionSuccess = false;

            Game1.reference.screenManager.AddScreen(new VictoryScreen(VictoryScreen.VictoryCondition.Lose, Level.myRace, victoryPath + "StartSequence.txt", voicePath, imagePath, this), null);
        }   
        
        /// <summary>
        /// Bare mission with empty lists; LoadMission fills in the rest.
        /// </summary>
        public SingleplayerMission()
        {
            name = "";
            dontUseDefaultShipDesigns = false;
            description = "";
            
            prerequisites = new List<string>();
            
            stages = new List<Stage>();
                        
            realMission = false;
            scoreCard = new ScoreCard();
        }
        /// <summary>
        /// Loads every mission folder, reads saved progress and memory events, and builds the
        /// shared panel graphics. It must run before any mission is drawn or evaluated, because
        /// Draw and HandleInput use the static elements and the extended list created here.
        /// </summary>
        public static void Initialise()
        {


            // Relative path, so the folder is found from the game's working directory.
            string directory = "Content" + "/" + "SingleplayerMissions" + "/";


            missions = new List<SingleplayerMission>();

            // Every subfolder is treated as a mission; one without both data files makes
            // LoadMission throw and stops the whole load.
            List<string> foldersTemp = new List<string>(Directory.GetDirectories(directory ));

            for (int i = 0; i < foldersTemp.Count; i++)
            {

                missions.Add(LoadMission(foldersTemp[i]));
            }

            // Needs the missions list filled first, since it sets flags on each mission.
            LoadMissionCompletion();
            LoadMemoryEvents();
            emptyTick = new ColouredUIElement("", "Mission Objective Incomplete", "", 0, 0);
            successTick = new ColouredUIElement("", "Mission Objective Complete", "", 0, 0);
            failedTick = new ColouredUIElement("", "Mission Objective Failed", "", 0, 0);
            upArrow = new ColouredUIElement("", "Mission Up Arrow", "", 0, 0); ;
            downArrow = new ColouredUIElement("", "Mission Down Arrow", "", 0, 0); ;

            infoButton = new ColouredUIElement("", "Mission Objective Info", "Mission Objective Info Mouseover", 0, 0); ;
            infoButton.mouseoverOnActivatedAndMouseover = true;

            background = new ColouredUIElement("", "tooltipbackground", "", 0, 0); ;
            objectiveButtonOver = -1;
            objectiveButtonOverStage = -1;
            upArrowOver = -1;
            downArrowOver = -1;

            extended = new List<bool>();

            // One entry for each stage index the panel can track, 64 in all.
            for (int i = 0; i < 64; i++)
            {
                extended.Add(true);
            }

            // Reads both save files again; each load rebuilds the flags and the memory event list
            // from disk.
            LoadMissionCompletion();
            LoadMemoryEvents();


        }

        /// <summary>
        /// Sets the locked and medal flags from missionProgress.dat. Without the file, only
        /// missions with no prerequisites are unlocked and the medal flags keep their current
        /// values. With it, a mission is unlocked when every prerequisite line appears, and each
        /// medal flag is set when its "&lt;name&gt; Bronze", "&lt;name&gt; Silver" or "&lt;name&gt;
        /// Gold" line appears.
        /// </summary>
        public static void LoadMissionCompletion() {
            string missionCompletionPath = GameOptions.GetSaveDirectory() + "missionProgress.dat";


            for (int i = 0; i < missions.Count; i++)
            {
                missions[i].locked = true;
                // Default used when no progress file exists.
                if (missions[i].prerequisites.Count == 0)
                {
                    missions[i].locked = false;
                }
            }




            if (File.Exists(missionCompletionPath) == true)
            {
                List<string> data = new List<string>(File.ReadAllLines(missionCompletionPath));



                for (int i = 0; i < missions.Count; i++)
                {
                    // Matching is whole-line and case-sensitive. Example: mission B with
                    // prerequisite A stores "A Bronze", so B unlocks only if the file has exactly
                    // that line; a file with just "A Gold" leaves B locked.
                    missions[i].locked = false;
                    for (int p = 0; p < missions[i].prerequisites.Count; p++)
                    {
                        if (data.Contains(missions[i].prerequisites[p]) == false)
                        {
                            missions[i].locked = true;
                        }
                    }
                }

                for (int i = 0; i < missions.Count; i++)
                {
                    // Cleared first, so a medal line removed from the file also clears its flag in
                    // memory.
                    missions[i].missionCompleted = false;
                    missions[i].missionCompletedBronze = false;
                    missions[i].missionCompletedSilver = false;
                    missions[i].missionCompletedGold = false;

                    if (data.Contains(missions[i].name + " Bronze"))
                    {
                        missions[i].missionCompletedBronze = true;
                        missions[i].missionCompleted = true;

                    }

                    if (data.Contains(missions[i].name + " Silver"))
                    {
                        missions[i].missionCompletedSilver = true;
                        missions[i].missionCompleted = true;

                    }

                    if (data.Contains(missions[i].name + " Gold"))
                    {
                        missions[i].missionCompletedGold = true;
                        missions[i].missionCompleted = true;

                    }
                }
            }
        }

        /// <summary>
        /// Writes one line per medal flag of every mission, replacing the whole file, then reloads
        /// it so the locks match the new data.
        /// </summary>
        public static void SaveMissionCompletion() {
            string missionCompletionPath = GameOptions.GetSaveDirectory() + "missionProgress.dat";
                                   
            string saveData = "";
            for (int i = 0; i < missions.Count; i++)
            {
                if (missions[i].missionCompletedBronze == true)
                {
                    saveData += missions[i].name + " Bronze" + "\r\n";
                }
                if (missions[i].missionCompletedSilver == true)
                {
                    saveData += missions[i].name + " Silver" + "\r\n";
                }
                if (missions[i].missionCompletedGold == true)
                {
                    saveData += missions[i].name + " Gold" + "\r\n";
                }
            }


            // Retry loop: each attempt raises the counter, and success jumps it to the limit to
            // stop. With 3 retries and constant failure it sleeps after attempts 1 and 2 and
            // rethrows on attempt 3. A limit of 0 or less writes nothing.
            int saveOverallFileIndex = 0;
            while (saveOverallFileIndex < GameOptions.saveNumberOfRetries)
            {
                try
                {
                    saveOverallFileIndex++;
                    File.WriteAllText(missionCompletionPath, saveData);
                    saveOverallFileIndex = GameOptions.saveNumberOfRetries;
                }
                catch (Exception e)
                {
                    if (saveOverallFileIndex == GameOptions.saveNumberOfRetries)
                    {
                        throw e;
                    }
                    Thread.Sleep(GameOptions.saveDelayOnRetry);
                }
            }

            // Reading the file back recomputes locked for missions whose prerequisites were just
            // earned.
            LoadMissionCompletion();
        }

        /// <summary>
        /// Fills memoryEvents from memoryEvents.dat, one event per line, skipping empty lines and
        /// lines starting with "//"; a missing file gives an empty list, which discards any events
        /// not yet saved.
        /// </summary>
        public static void LoadMemoryEvents() {
            string missionCompletionPath = GameOptions.GetSaveDirectory() + "memoryEvents.dat";


            memoryEvents = new List<string>();


            if (File.Exists(missionCompletionPath) == true)
            {
                string[] data = File.ReadAllLines(missionCompletionPath);

                memoryEvents = new List<string>();
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i].Length > 0 && data[i].StartsWith("//") == false)
                    {
                        memoryEvents.Add(data[i]);
                    }
                }
            }


              
        }

        /// <summary>
        /// Writes each event on its own line, overwriting the file, with the same retry and rethrow
        /// rules as SaveMissionCompletion.
        /// </summary>
        public static void SaveMemoryEvents() {
            string missionCompletionPath = GameOptions.GetSaveDirectory() + "memoryEvents.dat";
                                   
            string saveData = "";
            for (int i = 0; i < memoryEvents.Count; i++)
            {
                saveData += memoryEvents[i] + "\r\n";
            }


            int saveOverallFileIndex = 0;
            while (saveOverallFileIndex < GameOptions.saveNumberOfRetries)
            {
                try
                {
                    saveOverallFileIndex++;
                    File.WriteAllText(missionCompletionPath, saveData);
                    saveOverallFileIndex = GameOptions.saveNumberOfRetries;
                }
                catch (Exception e)
                {
                    if (saveOverallFileIndex == GameOptions.saveNumberOfRetries)
                    {
                        throw e;
                    }
                    Thread.Sleep(GameOptions.saveDelayOnRetry);
                }
            }



            // Reloading drops empty entries and entries that begin with "//", so the list matches
            // what the next load will see.
            LoadMemoryEvents();
        }

        /// <summary>
        /// Builds a mission from one folder in two passes: GalaxySetupData.txt sets map and race
        /// options, then MissionData.txt sets the name, prerequisites, stages and objectives. A
        /// missing file, or a line lacking the fields its key needs, throws out of this method.
        /// </summary>
        public static SingleplayerMission LoadMission(string directory)
        {

            // Resets the global player race index as a side effect of loading.
            Level.myRace = 0;
            SingleplayerMission newMission = new SingleplayerMission();

            newMission.victoryPath = directory + "/";
            newMission.voicePath = directory + "/" + "Voiceover" + "/";
            newMission.imagePath = directory + "/" + "Images" + "/";

            newMission.directory = directory;
            newMission.started = false;

            newMission.scoreCard = new ScoreCard();

            Stage stage = null;
            Objective objective = null;
            // Defaults kept when GalaxySetupData.txt does not set the value.
            newMission.mapAge = Galaxy.GalaxyAge.Average;
            newMission.mapSize = Galaxy.GalaxySize.Medium;
            newMission.mapShape = Predestination.Galaxy.GalaxyType.ElipticalCluster;
            newMission.mapDifficulty = Predestination.PlanetAI.PlanetAIDifficulty.Easy;
            newMission.mapNumEnemies = 4;
            newMission.mapEmpireAge = Level.EmpireAge.PreWarp;
            newMission.mapRevenantPlanet = false;
            newMission.mapRevenantAttacks = false;
            newMission.mapFixedSeed = false;
            newMission.mapRacesMinDistancesApart = new List<int>();
            newMission.mapRacesMaxDistancesApart = new List<int>();
            newMission.mapWormholesEnabled = true;


            newMission.mapGasColour = 5;
            newMission.map2D = false;


            // The folder path doubles as the name until a "name" line replaces it.
            newMission.name = directory;

            newMission.realMission = false;
            newMission.dontUseDefaultShipDesigns = false;


            newMission.mapRacesPreselected = new List<RaceSetup>();
            newMission.scoreComponentOverride = new List<ScoreScreen.ScoreComponent>();
            newMission.cancelSpecials = new List<Star.Special.SpecialType>();

            // Race keys seen before any "add race" apply to this setup, which the first "race end"
            // commits.
            RaceSetup raceSetup = new RaceSetup();

            List<Planet.EnvironmentType> homesystemcreate = new List<Planet.EnvironmentType>();
            List<int> distances = new List<int>();
            string GalaxyDataPath = directory + "/" + "GalaxySetupData.txt";

            string GalaxyData = File.ReadAllText(GalaxyDataPath);

            // Normalises the text: single spaces around '=' are dropped, every \r and \n becomes
            // the separator '†', tabs are removed and runs of separators are collapsed. Example:
            // "galaxy size = Large\r\n" becomes "galaxy size=Large†".
            GalaxyData = GalaxyData.Replace(" = ", "=");
            GalaxyData = GalaxyData.Replace("= ", "=");
            GalaxyData = GalaxyData.Replace(" =", "=");

            GalaxyData = GalaxyData.Replace("\r", "†");
            GalaxyData = GalaxyData.Replace("\r", "†");
            GalaxyData = GalaxyData.Replace("\n", "†");
            GalaxyData = GalaxyData.Replace("\n", "†");
            GalaxyData = GalaxyData.Replace("\t", "");
            GalaxyData = GalaxyData.Replace("\t", "");
            GalaxyData = GalaxyData.Replace("††", "†");
            GalaxyData = GalaxyData.Replace("††", "†");

            // Empty pieces left by blank lines are skipped below.
            string[] NewLines = GalaxyData.Split('†');

            for (int c = 0; c < NewLines.Length; c++)
            {
                // Lines starting with "//" or "#" are comments.
                if (NewLines[c].Length == 0 || NewLines[c].StartsWith("//") == true)
                {

                    continue;
                }
                if (NewLines[c].StartsWith("#") == true)
                {
                    continue;
                }
                // Each key is tested in its own if, so unknown keys are ignored; keys that read
                // split2[1] need a value after '='. Keys are case-insensitive, while values keep
                // their case.
                string[] split2 = NewLines[c].Split('=');
                if (split2[0].ToLowerInvariant() == "add score component")
                {
                    // Pattern used for every enum key: a case-insensitive match of the value
                    // against the member names, with no change when nothing matches.
                    foreach (ScoreScreen.ScoreComponent ctype in Enum.GetValues(typeof(ScoreScreen.ScoreComponent)))
                    {
                        if (ctype.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            newMission.scoreComponentOverride.Add(ctype);
                        }
                    }
                }
                if (split2[0].ToLowerInvariant() == "galaxy age")
                {
                    foreach (Galaxy.GalaxyAge value in Enum.GetValues(typeof(Galaxy.GalaxyAge)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            newMission.mapAge = value;
                        }
                    }
                }                              

                if (split2[0].ToLowerInvariant() == "galaxy size")
                {
                    foreach (Galaxy.GalaxySize value in Enum.GetValues(typeof(Galaxy.GalaxySize)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            newMission.mapSize = value;
                        }
                    }
                }     
                
                if (split2[0].ToLowerInvariant() == "galaxy type")
                {
                    foreach (Galaxy.GalaxyType value in Enum.GetValues(typeof(Galaxy.GalaxyType)))
                    {
                    }
                }     
                
                if (split2[0].ToLowerInvariant() == "difficulty")
                {
                    foreach (PlanetAI.PlanetAIDifficulty value in Enum.GetValues(typeof(PlanetAI.PlanetAIDifficulty)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            newMission.mapDifficulty = value;
                        }
                    }
                }      


                if (split2[0].ToLowerInvariant() == "tech era limit")
                {
                    // TryParse writes 0 to the field when the text is not a number, so a bad value
                    // replaces the default instead of keeping it.
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTechEraLimit);
                }

                if (split2[0].ToLowerInvariant() == "tech era completed")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTechEraCompleted);
                }
                                    
                if (split2[0].ToLowerInvariant() == "speed bonus threshold")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.speedBonusThreshold);
                }


                // Flag key: the line needs only the key, and any value after '=' is ignored.
                if (split2[0].ToLowerInvariant() == "has canon ending")
                {
                    newMission.hasCanonEnding = true;                    
                }

                if (split2[0].ToLowerInvariant() == "has secret ending")
                {                   
                    newMission.hasSecretEnding = true;
                }

                if (split2[0].ToLowerInvariant() == "revenant decloak event disabled")
                {
                    newMission.revenantDecloakDisabled = true;

                }

                if (split2[0].ToLowerInvariant() == "revenant reveal chance disabled")
                {
                    newMission.revenantReleaseDisabled = true;

                }

                if (split2[0].ToLowerInvariant() == "number of ai")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapNumEnemies);
                }

                // The literal is lowercased at run time so it compares against the lowercased key.
                if (split2[0].ToLowerInvariant() == "Max AncientRuins Per Planet".ToLowerInvariant())
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapAncientRuinsPerPlanetMax);
                }

                if (split2[0].ToLowerInvariant() == "Max CrashedShips Per Planet".ToLowerInvariant())
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapCrashedShipsPerPlanetMax);
                }

                if (split2[0].ToLowerInvariant() == "Ancient Ruins Chance Multiplier".ToLowerInvariant())
                {
                    float.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapAncientRuinsChanceMultiplier);
                }

                if (split2[0].ToLowerInvariant() == "Crashed Ships Chance Multiplier".ToLowerInvariant())
                {
                    float.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapCrashedShipChanceMultiplier);
                }


                // Starts a new race setup, dropping any earlier one that had no "race end".
                if (split2[0].ToLowerInvariant() == "add race")
                {
                    raceSetup = new RaceSetup();
                    raceSetup.name = split2[1];
                }                                         
                
                if (split2[0].ToLowerInvariant() == "race crashed ship")
                {                              
                    foreach (Race.CrashedShipType value in Enum.GetValues(typeof(Race.CrashedShipType)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            raceSetup.crashedShip = value;
                        }
                    }
                }

                if (split2[0].ToLowerInvariant() == "disable standard ship designs")
                {
                    newMission.dontUseDefaultShipDesigns = true;
                }

                if (split2[0].ToLowerInvariant() == "silver rating threshold")
                {
                    Int32.TryParse(split2[1], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out newMission.silverRatingThreshold);
                }

                if (split2[0].ToLowerInvariant() == "gold rating threshold")
                {
                    Int32.TryParse(split2[1], System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out newMission.goldRatingThreshold);
                }

                if (split2[0].ToLowerInvariant() == "homeworld revenant conquer")
                {
                    raceSetup.homeworldRevenantConquer = true;
                }

                if (split2[0].ToLowerInvariant() == "trigger revenant recapture event")
                {
                    newMission.triggerRevenantRecaptureEvent = true;
                }

                // Value format: environment type, race index and condition separated by commas,
                // with ", " also accepted; fewer than three parts throws.
                if (split2[0].ToLowerInvariant() == "homeworld steal")
                {

                    string[] booty = split2[1].Replace(", ", ",").Split(',');
                    foreach (Planet.EnvironmentType value in Enum.GetValues(typeof(Planet.EnvironmentType)))
                    {
                        if (value.ToString().ToLowerInvariant() == booty[0].ToLowerInvariant())
                        {
                            raceSetup.stealPlanetFromRaceType = value;
                        }
                    }
                    // A non-numeric race index becomes 0, replacing the -1 default.
                    Int32.TryParse(booty[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.stealPlanetFromRace);
                    raceSetup.stealPlanetFromRaceCondition = booty[2];                


                }

                if (split2[0].ToLowerInvariant() == "homeworld delete")
                {

                    raceSetup.homeworldDelete = true;

                }

                if (split2[0].ToLowerInvariant() == "homeworld name")
                {               

                   raceSetup.homeworldRename = split2[1];

                }

                if (split2[0].ToLowerInvariant() == "homesystem name")
                {
                    raceSetup.homeworldStarRename = split2[1];

                }
                if (split2[0].ToLowerInvariant() == "homeworld cargo anomalies")
                {

                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.homeworldAnomaliesCargo);

                }      
                
                if (split2[0].ToLowerInvariant() == "homeworld life anomalies")
                {

                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.homeworldAnomaliesLifesigns);

                }
                
                if (split2[0].ToLowerInvariant() == "homeworld crashed ships")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.crashedShipsTotal);
                }

                if (split2[0].ToLowerInvariant() == "homeworld ancient ruins")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.ruinsTotal);
                }

                if (split2[0].ToLowerInvariant() == "homeworld gold deposits")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.homeworldGoldDeposits);
                }

                if (split2[0].ToLowerInvariant() == "homeworld coal deposits")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.homeworldCoalDeposits);
                }

                if (split2[0].ToLowerInvariant() == "homeworld starting ancient ruins")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.ruinsStarting);
                }

                if (split2[0].ToLowerInvariant() == "homeworld starting crashed ships")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.crashedShipsStarting);
                }

                if (split2[0].ToLowerInvariant() == "homeworld orbit")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.homeworldOrbit);
                }

                if (split2[0].ToLowerInvariant() == "homeworld no cache")
                {

                    raceSetup.manualPlanetCreation = true;

                }
                
                if (split2[0].ToLowerInvariant() == "race government type")
                {

                    
                    foreach (Race.Leader.GovernmentType value in Enum.GetValues(typeof(Race.Leader.GovernmentType)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            raceSetup.governmentType = value;                            
                        }
                    }    

                }

                if (split2[0].ToLowerInvariant() == "race leader name")
                {

                    raceSetup.leaderName = split2[1];

                }

                if (split2[0].ToLowerInvariant() == "race does not colonise")
                {

                    raceSetup.doesNotColonise = true;

                }

                if (split2[0].ToLowerInvariant() == "race does not scout")
                {

                    raceSetup.doesNotScout = true;

                }

                if (split2[0].ToLowerInvariant() == "race does not scan")
                {

                    raceSetup.doesNotScan = true;

                }

                if (split2[0].ToLowerInvariant() == "race does not attack")
                {

                    raceSetup.doesNotAttack = true;

                }

                if (split2[0].ToLowerInvariant() == "race does not spy")
                {

                    raceSetup.doesNotSpy = true;

                }

                if (split2[0].ToLowerInvariant() == "race research cap")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out raceSetup.researchCap);
                }

                // TryParse overwrites previousRace, setting it to 0 for non-numeric text, so only
                // an explicit negative number is dropped.
                if (split2[0].ToLowerInvariant() == "race pre-meet")
                {
                    Int32 previousRace = -1;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out previousRace);

                    if (previousRace >= 0)
                    {
                        raceSetup.preMeet.Add(previousRace);
                    }
                }              

                if (split2[0].ToLowerInvariant() == "select my race")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.myRace);

                }

                if (split2[0].ToLowerInvariant() == "homesystem destroy all planets")
                {

                    raceSetup.homeSystemDestroyAllPlanets = true;

                }

                // Format: "homesystem create=<type>=<third>=<fourth>=<name>=<ruins>", with the
                // extra fields separated by '='; missing trailing fields give -1, -1, an empty
                // name and 0 ruins.
                if (split2[0].ToLowerInvariant() == "homesystem create")
                {

                    foreach (Planet.EnvironmentType value in Enum.GetValues(typeof(Planet.EnvironmentType)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            raceSetup.homeSystemCreate.Add(value);
                        }
                    }

                    int homesystemsize = -1;
                    int homesystemcount = -1;
                    string homeSystemName = "";
                    int homesystemancientruins = 0;

                    if (split2.Length >= 3)
                    {
                        Int32.TryParse(split2[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out homesystemsize);
                    }
                    if (split2.Length >= 4)
                    {
                        Int32.TryParse(split2[3], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out homesystemcount);
                    }
                    if (split2.Length >= 5)
                    {
                        homeSystemName = split2[4];
                    }
                    if (split2.Length >= 6)
                    {
                        Int32.TryParse(split2[5], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out homesystemancientruins);
                    }
                    // The third field goes to homeSystemCreateNumber and the fourth to
                    // homeSystemCreateSize. These four lists gain one entry per line even when the
                    // type name matched nothing.
                    raceSetup.homeSystemCreateNumber.Add(homesystemsize);
                    raceSetup.homeSystemCreateSize.Add(homesystemcount);
                    raceSetup.homeSystemCreateName.Add(homeSystemName);
                    raceSetup.homeSystemCreateAncientRuins.Add(homesystemancientruins);

                }                                   
                
                // Format: "race colonise all=<type>=<range>=<avoid>" with an optional "=<limit>";
                // the range and avoid fields are required. All four lists are appended together
                // only for the matching type, so their indexes stay aligned.
                if (split2[0].ToLowerInvariant() == "race colonise all")
                {
                    foreach (Planet.EnvironmentType value in Enum.GetValues(typeof(Planet.EnvironmentType)))
                    {
                        if (value.ToString().ToLowerInvariant() != split2[1].ToLowerInvariant())
                        {
                            continue;
                        }
                        raceSetup.coloniseAll.Add(value);
                        
                        int colouniseAllRange = 0;
                        Int32.TryParse(split2[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out colouniseAllRange);

                        raceSetup.coloniseAllRange.Add(colouniseAllRange);

                        int coloniseAllAvoid = 0;

                        Int32.TryParse(split2[3], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out coloniseAllAvoid);
                        raceSetup.coloniseAllAvoidHomeworld.Add(coloniseAllAvoid);
                        if (split2.Length > 4)
                        {
                            int colouniseAllLimit = 0;

                            Int32.TryParse(split2[4], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out colouniseAllLimit);
                            raceSetup.coloniseAllLimit.Add(colouniseAllLimit);
                        }
                        else
                        {
                            raceSetup.coloniseAllLimit.Add(0);

                        }
                        
                    }
                }

                // Same format as colonise all without the limit; the range and avoid values are
                // appended whether or not the type matched.
                if (split2[0].ToLowerInvariant() == "race colonise half")
                {
                    foreach (Planet.EnvironmentType value in Enum.GetValues(typeof(Planet.EnvironmentType)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            raceSetup.coloniseHalf.Add(value);
                        }
                    }
                    int colouniseAllRange = 0;
                    Int32.TryParse(split2[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out colouniseAllRange);

                    raceSetup.coloniseHalfRange.Add(colouniseAllRange);

                    int coloniseAllAvoid = 0;

                    Int32.TryParse(split2[3], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out coloniseAllAvoid);
                    raceSetup.coloniseHalfAvoidHomeworld.Add(coloniseAllAvoid);
                }

                // Commits the current setup and starts a fresh one, so races keep the order of
                // their "race end" lines.
                if (split2[0].ToLowerInvariant() == "race end")
                {

                    newMission.mapRacesPreselected.Add(raceSetup);
                    raceSetup = new RaceSetup();

                }


                if (split2[0].ToLowerInvariant() == "cancel special")
                {
                    foreach (Star.Special.SpecialType value in Enum.GetValues(typeof(Star.Special.SpecialType)))
                    {
                        if (value.ToString().ToLowerInvariant() == split2[1].ToLowerInvariant())
                        {
                            newMission.cancelSpecials.Add(value);
                        }
                    }
                }
               
               
                
               



                // Phase values are matched against fixed lowercase names; an unknown phase keeps
                // the current value.
                if (split2[0].ToLowerInvariant() == "phase" && split2[1].ToLowerInvariant() == "galactic empire")
                {
                    newMission.mapEmpireAge = Level.EmpireAge.GalacticEmpire;
                }
                if (split2[0].ToLowerInvariant() == "phase" && split2[1].ToLowerInvariant() == "first contact")
                {
                    newMission.mapEmpireAge = Level.EmpireAge.FirstContact;
                }
                if (split2[0].ToLowerInvariant() == "phase" && split2[1].ToLowerInvariant() == "space exploration")
                {
                    newMission.mapEmpireAge = Level.EmpireAge.SpaceExploration;
                }
                if (split2[0].ToLowerInvariant() == "phase" && split2[1].ToLowerInvariant() == "space colonisation")
                {
                    newMission.mapEmpireAge = Level.EmpireAge.SpaceColonisation;
                }
                if (split2[0].ToLowerInvariant() == "phase" && split2[1].ToLowerInvariant() == "pre-warp")
                {
                    newMission.mapEmpireAge = Level.EmpireAge.PreWarp;
                }
                if (split2[0].ToLowerInvariant() == "challenge map")
                {
                    newMission.challengeMap = true;

                }
                
                if (split2[0].ToLowerInvariant() == "merge techs")
                {
                    newMission.mergeTechs = true;

                }
                if (split2[0].ToLowerInvariant() == "add revenant planet")
                {
                    newMission.mapRevenantPlanet = true;

                }

                // Singular and plural spellings are both accepted for each revenant, temporal rift
                // and legendary leader key; when both appear, the later line wins.
                if (split2[0].ToLowerInvariant() == "revenant attack frequency")
                {
                    newMission.mapRevenantAttacks = true;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackFrequency);
                }
                if (split2[0].ToLowerInvariant() == "revenant attacks frequency")
                {
                    newMission.mapRevenantAttacks = true;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackFrequency);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift frequency")
                {
                    newMission.mapTemporalRifts = true;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftFrequency);
                }

                if (split2[0].ToLowerInvariant() == "temporal rifts frequency")
                {
                    newMission.mapTemporalRifts = true;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftFrequency);
                }

                if (split2[0].ToLowerInvariant() == "legendary leader frequency")
                {
                    newMission.mapLegendaryLeaders = true;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapLegendaryLeaderFrequency);
                }

                if (split2[0].ToLowerInvariant() == "legendary leaders frequency")
                {
                    newMission.mapLegendaryLeaders = true;
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapLegendaryLeaderFrequency);
                }



                if (split2[0].ToLowerInvariant() == "revenant attack variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackVariance);
                }

                if (split2[0].ToLowerInvariant() == "revenant attacks variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackVariance);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftVariance);
                }

                if (split2[0].ToLowerInvariant() == "temporal rifts variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftVariance);
                }

                if (split2[0].ToLowerInvariant() == "legendary leader variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapLegendaryLeaderVariance);
                }

                if (split2[0].ToLowerInvariant() == "legendary leaders variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapLegendaryLeaderVariance);
                }


                
                


                // Starting value for the attack counter; the rift and leader start keys below do
                // the same for their counters.
                if (split2[0].ToLowerInvariant() == "revenant attack start")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackCounter);
                }

                if (split2[0].ToLowerInvariant() == "revenant attacks start")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackCounter);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift start")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftCounter);
                }

                if (split2[0].ToLowerInvariant() == "temporal rifts start")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftCounter);
                }

                if (split2[0].ToLowerInvariant() == "legendary leader start")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapLegendaryLeaderCounter);
                }

                if (split2[0].ToLowerInvariant() == "legendary leaders start")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapLegendaryLeaderCounter);
                }

                
                

                



                if (split2[0].ToLowerInvariant() == "revenant attack strength")
                {
                    float.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackStrength);
                }

                if (split2[0].ToLowerInvariant() == "revenant attacks strength")
                {
                    float.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackStrength);
                }

                if (split2[0].ToLowerInvariant() == "revenant attack escalation")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackEscalation);
                }

                if (split2[0].ToLowerInvariant() == "revenant attacks escalation")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackEscalation);
                }

                if (split2[0].ToLowerInvariant() == "revenant attack escalation mult")
                {
                    float.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackEscalationMult);
                }

                if (split2[0].ToLowerInvariant() == "revenant attacks escalation mult")
                {
                    float.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackEscalationMult);
                }

                if (split2[0].ToLowerInvariant() == "revenant attack flat start score")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapRevenantAttackFlatStartScore);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift open timer")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftOpenTime);
                }

                if (split2[0].ToLowerInvariant() == "temporal rifts open timer")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftOpenTime);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift close timer")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftCloseTime);
                }

                if (split2[0].ToLowerInvariant() == "temporal rifts close timer")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftCloseTime);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift open timer variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftOpenTimeVariance);
                }
                if (split2[0].ToLowerInvariant() == "temporal rifts open timer variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftOpenTimeVariance);
                }

                if (split2[0].ToLowerInvariant() == "temporal rift close timer variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftCloseTimeVariance);
                }
                if (split2[0].ToLowerInvariant() == "temporal rifts close timer variance")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapTemporalRiftCloseTimeVariance);
                }





                // The seed is kept as text, and the line's presence alone turns on the fixed seed.
                if (split2[0].ToLowerInvariant() == "galaxy seed")
                {

                    newMission.mapSeed = split2[1];

                    newMission.mapFixedSeed = true;
                }

                if (split2[0].ToLowerInvariant() == "map gas colour")
                {

                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.mapGasColour);

                }

                if (split2[0].ToLowerInvariant() == "2d map")
                {

                    newMission.map2D = true;

                }
                 


                // Turns wormholes off for this mission.
                if (split2[0].ToLowerInvariant() == "disable wormholes")
                {

                    newMission.mapWormholesEnabled = false;
                }
                                                   

                if (split2[0].ToLowerInvariant() == "revenant guardian fleet score")
                {
                    Int32.TryParse(split2[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out newMission.revenantGuardianFleetScore);
                }

               
            }



            // MissionData.txt is read after the galaxy file, and its "name" line replaces the
            // folder-path name set earlier.
            string missionDataPath = directory + "/" + "MissionData.txt";

            string missionData = File.ReadAllText(missionDataPath);
                        
            
            // Comparison operators become words before '=' is used as the key separator. Example:
            // "variable = a.b >= 5" becomes "variable=a.b GT 5", which splits into the key and
            // "a.b GT 5". The same replacement also applies inside descriptions and text.
            missionData = missionData.Replace(">=", "GT");
            missionData = missionData.Replace("<=", "LT");
            missionData = missionData.Replace("==", "IS");
            missionData = missionData.Replace(" = ", "=");
            missionData = missionData.Replace("= ", "=");
            missionData = missionData.Replace(" =", "=");
            missionData = missionData.Replace("\r", "†");
            missionData = missionData.Replace("\r", "†");
            missionData = missionData.Replace("\n", "†");
            missionData = missionData.Replace("\n", "†");
            missionData = missionData.Replace("\t", "");
            missionData = missionData.Replace("\t", "");
            missionData = missionData.Replace("††", "†");
            missionData = missionData.Replace("††", "†");
                        
            // Parser state: outside any stage only header keys apply; between "new stage" and "end
            // stage" stage keys apply; after an "objective" line objective keys apply to the
            // pending objective.
            bool stageCreation = false;
            bool objectiveCreation = false;


            string[] lines = missionData.Split('†');

           


            for (int g = 0; g < lines.Length; g++)
            {
                if (lines[g].Length == 0 || lines[g].StartsWith("//") == true)
                {

                    continue;
                }
                if (lines[g].StartsWith("#") == true )
                {
                    continue;
                }

                string[] split = lines[g].Split('=');
                


                // Read in every state, so it may appear inside a stage.
                if (split[0].ToLowerInvariant() == "start with conversation")
                {
                    newMission.startWithConversation = split[1];
                }




               //first check data

                if (stageCreation == false && objectiveCreation == false)
                {
                    if (split[0].ToLowerInvariant() == "name")
                    {
                        newMission.name = split[1];
                    }

                    if (split[0].ToLowerInvariant() == "coming soon")
                    {
                        newMission.comingSoonMessage = split[1];
                    }
                                       
                    if (split[0].ToLowerInvariant() == "description")
                    {
                        newMission.description = split[1];
                    }
                    // Stored with " Bronze" so it matches the line written for a bronze medal.
                    if (split[0].ToLowerInvariant() == "prerequisite")  
                    {
                        newMission.prerequisites.Add(split[1] + " Bronze");
                    }

                    // The same line then also passes through the stage block, which has no "new
                    // stage" key, so nothing more happens to it.
                    if (split[0].ToLowerInvariant() == "new stage")
                    {
                        stage = new Stage(newMission);
                        stage.name = split[1];
                        stageCreation = true;
                    }
                }

                if (stageCreation == true)
                {


                    // Adds the pending objective unless it is already in the list, then stores the
                    // stage; a stage without "end stage" is never added.
                    if (split[0].ToLowerInvariant() == "end stage")
                    {
                        if (objective != null && stage.objectives.Contains(objective) == false)
                        {
                            stage.objectives.Add(objective);
                        }
                        newMission.stages.Add(stage);
                        stage = new Stage(newMission);
                        objective = null;
                        stageCreation = false;
                        objectiveCreation = false;

                    }

                   
                   
                    // Trigger keys accept both the joined and the spaced spelling.
                    if (split[0].ToLowerInvariant() == "triggervictorysequenceonwin")
                    {
                        stage.triggerVictorySequenceOnWin = split[1];
                    }
                    if (split[0].ToLowerInvariant() == "triggervictorysequenceonfail")
                    {
                        stage.triggerVictorySequenceOnFail = split[1];
                    }         
                    
                    if (split[0].ToLowerInvariant() == "triggerstageonwin")
                    {
                        stage.triggerStageOnWin.Add(split[1]);
                    }
                    if (split[0].ToLowerInvariant() == "triggerstageonfail")
                    {
                        stage.triggerStageOnFail.Add(split[1]);
                    }
                     
                  
                    if (split[0].ToLowerInvariant() == "trigger victory sequence on win")
                    {
                        stage.triggerVictorySequenceOnWin = split[1];
                    }
                    if (split[0].ToLowerInvariant() == "trigger victory sequence on fail")
                    {
                        stage.triggerVictorySequenceOnFail = split[1];
                    }

                    if (split[0].ToLowerInvariant() == "trigger conversation on win")
                    {
                        stage.triggerConversationOnWin = split[1];
                    }
                    if (split[0].ToLowerInvariant() == "trigger conversation on fail")
                    {
                        stage.triggerConversationOnFail = split[1];
                    }

                    if (split[0].ToLowerInvariant() == "trigger stage on win")
                    {
                        stage.triggerStageOnWin.Add(split[1]);
                    }
                    if (split[0].ToLowerInvariant() == "trigger stage on fail")
                    {
                        stage.triggerStageOnFail.Add(split[1]);
                    }




                    // A new objective line first commits the previous one; the Contains check
                    // keeps an objective from being added twice.
                    if (split[0].ToLowerInvariant() == "objective")
                    {
                        if (objective != null && stage.objectives.Contains(objective) == false)
                        {
                            stage.objectives.Add(objective);
                        }
                        objective = new Objective();
                        objective.name = split[1];                        
                        objectiveCreation = true;
                    }



                    // Objective keys apply only after an "objective" line and before "end
                    // objectives" or "end stage".
                    if (objectiveCreation == true)
                    {


                        //objective contents, assigned to placeholder "objective" which will be assigned to stage_variable upon "end objectives" 
                        if (split[0].ToLowerInvariant() == "hidden")
                        {
                            objective.hidden = true;
                        }   
                        
                        if (split[0].ToLowerInvariant() == "text")
                        {
                            objective.text = split[1];
                        }            
                        if (split[0].ToLowerInvariant() == "tech")
                        {
                            objective.technologyToResearch = split[1];
                        }
                        // Value format "<path> <op> <value>" separated by single spaces, where op
                        // is GT, LT or IS after the earlier replacement; fewer than three parts
                        // throws. A value containing '.' fills the float threshold, otherwise the
                        // int one. Example: "a.b GT 0.5" sets greaterThan and a greaterThanFloat
                        // of 0.5.
                        if (split[0].ToLowerInvariant() == "variable")
                        {
                            string[] stuff = split[1].Split(' ');

                            objective.variablePathStatic = stuff[0];

                            if (stuff[1] == "IS")
                            {
                                objective.equalTo = true;

                                // An IS value starting with a double quote is a string target and
                                // keeps its quote.
                                if (stuff[2].StartsWith("\""))
                                {
                                    objective.equalToString = stuff[2];
                                }
                                else
                                {
                                    if (stuff[2].Contains("."))
                                    {
                                        float.TryParse(stuff[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.equalToFloat);
                                    }
                                    else
                                    {
                                        Int32.TryParse(stuff[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.equalToInt);
                                    }

                                }
                            }
                            if (stuff[1] == "LT")
                            {
                                objective.lessThan = true;
                                if (stuff[2].Contains("."))
                                {
                                    float.TryParse(stuff[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.lessThanFloat);
                                }
                                else
                                {
                                    Int32.TryParse(stuff[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.lessThanInt);
                                }
                                

                            }
                            if (stuff[1] == "GT")
                            {
                                objective.greaterThan = true;
                                
                                if (stuff[2].Contains("."))
                                {
                                    float.TryParse(stuff[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.greaterThanFloat);
                                }
                                else
                                {
                                    Int32.TryParse(stuff[2], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.greaterThanInt);
                                }
                                

                            }
                        }

                        // Positive values turn on the counter modes in Objective.Evaluate; a turn
                        // limit takes precedence over survival when both are positive.
                        if (split[0].ToLowerInvariant() == "turn limit")
                        {


                            Int32.TryParse(split[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.turnLimitRemaining);


                        }
                        if (split[0].ToLowerInvariant() == "turn survival")
                        {
                            Int32.TryParse(split[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.turnSurvivalRemaining);

                        }

                        if (split[0].ToLowerInvariant() == "points")
                        {
                            Int32.TryParse(split[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out objective.pointsForCompletion);

                        }

                        if (split[0].ToLowerInvariant() == "optional")
                        {
                            objective.optional = true;

                        }

                        if (split[0].ToLowerInvariant() == "hide progress")
                        {
                            objective.hideprogress = true;

                        }

                        // Closes the objective; later lines up to "end stage" are read as stage
                        // keys again.
                        if (split[0].ToLowerInvariant() == "end objectives")
                        {
                            if (objective != null && stage.objectives.Contains(objective) == false)
                            {
                                stage.objectives.Add(objective);
                            }
                            objectiveCreation = false;
                            objective = null;
                        }
                  

                    }

                }

            }




            // Reached only when no step above threw.
            newMission.realMission = true;
                       
            return newMission;
        }



        /// <summary>
        /// Runs one evaluation pass over the active stages. It returns early while the galaxy is
        /// regenerating or not yet generated, or while the mission has not started. Pass true only
        /// when a turn has ended, since that is what makes turn counters drop. Stages are visited
        /// in index order, so a stage activated during the pass is evaluated in that same pass only
        /// if its index is higher.
        /// </summary>
        internal void Evaluate(bool advanceOneTurn = false)
        {

            if (Shared.regenerating)
            {
                return;
            }

            if (Level.galaxy.generated == false)
            {
                return;
            }

            if (started == false)
            {


                return;
            }


            Game1.gameStatistics.Update();
            for (int i = 0; i < stages.Count; i++)
            {
                if (stages[i].active == true)
                {
                    stages[i].Evaluate(advanceOneTurn);
                }
            }
        }

        /// <summary>
        /// Applies a click to whatever the last Draw marked as hovered: it flips a stage between
        /// collapsed and expanded, or toggles an objective's details. Clicks are ignored while the
        /// taskbar is less than half visible.
        /// </summary>
        public void HandleInput(int x, int y, bool click)
        {

            if (MainUI.taskbarAlpha < 0.5f)
            {
                return;
            }

            if (click == true)
            {


                // Draw draws either an up or a down arrow for each stage, so for a given stage
                // only one of these indexes can match.
                if (downArrowOver >= 0)
                {
                    extended[downArrowOver] = !extended[downArrowOver];
                }
                if (upArrowOver >= 0)
                {
                    extended[upArrowOver] = !extended[upArrowOver];
                }

                if (objectiveButtonOver >= 0)
                {
                    // objectiveButtonOverStage is set and cleared together with
                    // objectiveButtonOver, so the pair names an objective drawn in the last frame.
                    stages[objectiveButtonOverStage].objectives[objectiveButtonOver].expanded = !stages[objectiveButtonOverStage].objectives[objectiveButtonOver].expanded;
                }
            }


        }

        /// <summary>
        /// Draws the objectives panel below the main UI line: each active stage gets an arrow and
        /// its name, and an expanded stage lists its visible objectives with ticks and info
        /// buttons, plus description and progress for expanded objectives. It also records which
        /// arrow or info button the mouse is over, for HandleInput.
        /// </summary>
        public void Draw()
        {
                      
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend,SpriteSortMode.Immediate);

            // The panel fades with the taskbar and, while a conversation screen is active, also by
            // that screen's transition position.
            float opac = MainUI.taskbarAlpha;

            if (ConversationScreen.instance != null && ConversationScreen.instance.IsActive == true)
            {
                opac *= ConversationScreen.instance.TransitionPosition;
            }

            // Spacing scales with the UI: at a uiScale of 1.5 the buffer is 30 pixels.
            int buffer = (int)(Shared.uiScale * 20);

            Color textColour = new Color(1, 1, 1, opac);
            Color textColourFailed = new Color(1, 0.25f, 0.25f, opac);
            Color textColourInformation = new Color(0.25f, 0.25f, 1, opac);


            // The panel starts one buffer below the main UI line and is three quarters as wide as
            // the tooltip background.
            Rectangle area = new Rectangle(buffer, MainUI.line.bounds.Bottom + buffer, (int)(background.bounds.Width * 0.75f), background.bounds.Height);



            // Margin of one twentieth of the width, e.g. 15 pixels for a 300-pixel panel; it sets
            // the left column for arrows and ticks.
            int edge = area.Width / 20;
            int innerBarBuffer = edge;


            int xpos = area.Left + edge;
            int ypos = area.Top + edge;


            // Hover state is cleared on every frame so a target the mouse has left cannot be
            // clicked.
            objectiveButtonOver = -1;
            objectiveButtonOverStage = -1;
            upArrowOver = -1;
            downArrowOver = -1;


            for (int i = 0; i < stages.Count; i++)
            {
                if (stages[i].active == false)
                {
                    continue;
                }

                // Recomputed per stage from the running ypos; only its top and right edges are
                // used below.
                area = new Rectangle(buffer, ypos + edge, (int)(background.bounds.Width * 0.75f), background.bounds.Height);

                ypos += buffer;


                //DOWN ARROW
                if (extended[i] == false)
                {
                    // Collapsed stage: down arrow and name only, taking one buffer of height.
                    downArrow.Move(xpos, area.Top + buffer / 2);
                    downArrow.Draw(textColour, textColour, 0);

                    if (downArrow.Contains(MouseHandler.x, MouseHandler.y) == true)
                    {
                        downArrowOver = i;
                    }



                    Shared.DrawText(14.0f, true, stages[i].GetName(), new Vector2(
                        downArrow.bounds.Right + buffer, downArrow.bounds.Center.Y), textColour, Shared.CentreAxis.yAxis);
                    ypos += buffer;
                }
                else
                {

                    background.Move(area.X, area.Y);
                    //UP ARROW
                    upArrow.Move(xpos, area.Top + buffer / 2);
                    // Expanded stage: up arrow and name, followed by each visible objective.
                    upArrow.Draw(textColour, textColour, 0);

                    if (upArrow.Contains(MouseHandler.x, MouseHandler.y) == true)
                    {
                        upArrowOver = i;
                    }
                    

                    Shared.DrawText(14.0f, true, stages[i].GetName(), new Vector2(
                        upArrow.bounds.Right + buffer, upArrow.bounds.Center.Y), textColour, Shared.CentreAxis.yAxis);
                    ypos += buffer;
                    // Two buffers separate the stage name from its first objective.
                    ypos += buffer;


                    Stage stage = stages[i];

                    for (int e = 0; e < stage.objectives.Count; e++)
                    {
                        // Hidden objectives take no space in the panel.
                        if (stage.objectives[e].hidden != true)
                        {
                            Objective objective = stage.objectives[e];

                            // All three ticks share one position; only the one matching the state
                            // is drawn, with failed checked before completed.
                            failedTick.Move(xpos, ypos);
                            successTick.Move(xpos, ypos);
                            emptyTick.Move(xpos, ypos);

                            if (objective.failed == true)
                            {
                                failedTick.Draw(textColour, textColour, 0);
                            }
                            else if (objective.completed == true)
                            {
                                successTick.Draw(textColour, textColour, 0);
                            }
                            else
                            {
                                emptyTick.Draw(textColour, textColour, 0);
                            }



                            // Text starts half a buffer right of the tick and is as wide as the
                            // gap from the tick to the panel's right edge; the info button sits
                            // just past the text box.
                            Rectangle textBox = new Rectangle(emptyTick.bounds.Right + buffer / 2, emptyTick.bounds.Top, area.Right - emptyTick.bounds.Right, emptyTick.bounds.Height);

                            infoButton.Move(textBox.Right + buffer / 5, textBox.Center.Y - infoButton.bounds.Height / 2);
                            infoButton.Draw(textColour, textColour, 0);

                            // If several info buttons are under the mouse, the last one drawn this
                            // frame wins.
                            if (infoButton.bounds.Contains(MouseHandler.x, MouseHandler.y) == true)
                            {
                                objectiveButtonOver = e;
                                objectiveButtonOverStage = i;
                            }

                            Shared.DrawTextInBox(10.0f, true, objective.GetName(), textBox, textColour, Shared.CentreAxis.yAxis);

                          

                            ypos += emptyTick.bounds.Height;

                          

                            int bontux = (int)(Shared.uiScale * 20);
                            int xoffsetobjinfo = emptyTick.bounds.Width / 2;


                            // Details are stacked by adding the value each DrawTextInBox call
                            // returns to ypos.
                            if (objective.expanded == true)
                            {

                                string objectiveStatusGoesHere = objective.GetText();
                                textBox = new Rectangle(textBox.X + xoffsetobjinfo, ypos, textBox.Width - xoffsetobjinfo, textBox.Height*3);
                                // The description box is three tick heights tall and indented by
                                // half a tick width.
                                float textSizeStatusText = Shared.DrawTextInBox(10.0f, true, objectiveStatusGoesHere, textBox, textColour, Shared.CentreAxis.none);

                                ypos += (int)textSizeStatusText;

                                // Optional objectives get a red failed label or an optional label,
                                // both hidden by hideprogress.
                                if (objective.optional == true)
                                {
                                    if (objective.failed == true)
                                    {
                                        if (objective.hideprogress != true)
                                        {
                                            textBox = new Rectangle(textBox.X, ypos, textBox.Width, textBox.Height);
                                            ypos += (int)Shared.DrawTextInBox(10.0f, true, "[Objective Failed]", textBox, textColourFailed, Shared.CentreAxis.none);
                                        }
                                    }
                                    else
                                    {
                                        if (objective.hideprogress != true)
                                        {
                                            textBox = new Rectangle(textBox.X, ypos, textBox.Width, textBox.Height);
                                            ypos += (int)Shared.DrawTextInBox(10.0f, true, "[Optional Mission]", textBox, textColour, Shared.CentreAxis.none);
                                        }
                                    }
                                    
                                }
                                ypos += buffer/2;

                                // Failed objectives show no progress or counters. Survival
                                // objectives show the current value; other objectives show
                                // progress unless they use an IS comparison.
                                if (objective.failed == false)
                                {
                                    if (objective.turnSurvivalRemaining >= 0)
                                    {
                                        textBox = new Rectangle(textBox.X, ypos, textBox.Width, textBox.Height);
                                        if (objective.variablePathStatic != null && objective.variablePathStatic.Length > 0)
                                        {
                                            if (objective.hideprogress != true)
                                            {
                                                ypos += (int)Shared.DrawTextInBox(10.0f, true, "Current: (" + objective.GetVariableText() + ")", textBox, textColour, Shared.CentreAxis.none);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (objective.equalTo == false)
                                        {
                                            textBox = new Rectangle(textBox.X, ypos, textBox.Width, textBox.Height);
                                            if (objective.variablePathStatic != null && objective.variablePathStatic.Length > 0)
                                            {
                                                if (objective.hideprogress != true)
                                                {
                                                    ypos += (int)Shared.DrawTextInBox(10.0f, true, "Progress: (" + objective.GetVariableText() + ")", textBox, textColour, Shared.CentreAxis.none);
                                                }
                                            }
                                        }
                                    }

                                    if (objective.hideprogress != true)
                                    {


                                        // A counter of -1 is not shown, which also hides the limit
                                        // of a completed objective.
                                        if (objective.turnLimitRemaining >= 0)
                                        {
                                            textBox = new Rectangle(textBox.X, ypos, textBox.Width, textBox.Height);
                                            ypos += (int)Shared.DrawTextInBox(10.0f, true, "Turns Remaining: [" + objective.turnLimitRemaining + "]", textBox, textColour, Shared.CentreAxis.none);
                                        }

                                        if (objective.turnSurvivalRemaining >= 0)
                                        {
                                            textBox = new Rectangle(textBox.X, ypos, textBox.Width, textBox.Height);
                                            ypos += (int)Shared.DrawTextInBox(10.0f, true, "Turns Remaining: [" + objective.turnSurvivalRemaining + "]", textBox, textColour, Shared.CentreAxis.none);
                                        }
                                    }
                                }
                                // Extra half tick of spacing after the details block.
                                ypos += emptyTick.bounds.Height / 2;

                            }

                            // Half a tick of spacing after every visible objective.
                            ypos += emptyTick.bounds.Height / 2;
                        }

                    }

                }
            }
            // Closes the batch begun at the top of Draw.
            SpriteBatchXNA.End();




        }

        /// <summary>
        /// Marks the mission finished with the given outcome, saves memory events and medal
        /// progress, and opens the named victory sequence from the mission folder. The outcome is
        /// kept in missionSuccess, while the screen is always given VictoryCondition.Lose. If
        /// saving still fails after every retry, the exception propagates and no screen opens.
        /// </summary>
        public void TriggerVictorySequence(string name, bool successful)
        {
            missionCompleted = true;
            missionSuccess = successful;
            SaveMemoryEvents();
            SaveMissionCompletion();

            Game1.reference.screenManager.AddScreen(new VictoryScreen(VictoryScreen.VictoryCondition.Lose, Level.myRace, victoryPath + name, voicePath, imagePath, this), null);
        }

        /// <summary>
        /// Opens a conversation file from the mission's Conversations folder, with voice files from
        /// the matching voiceover subfolder.
        /// </summary>
        public void TriggerConversation(string name)
        {
            Game1.reference.screenManager.AddScreen(new ConversationScreen(Level.myRace, directory + "/" + "Conversations" + "/", name, voicePath + "Conversations/", imagePath, this), null);
        }

        /// <summary>
        /// Activates the first stage whose full name matches case-insensitively, expands it in the
        /// panel and flashes all objectives. The name is compared with any '{' suffix included. A
        /// name that matches nothing has no effect, and an already triggered stage becomes active
        /// again but stays triggered, so its outcome is not checked again.
        /// </summary>
        public void TriggerActiveStage(string stageName)
        {        
          
            for (int i = 0; i < stages.Count; i++)
            {
                if (stages[i].name.ToLowerInvariant() == stageName.ToLowerInvariant())
                {
                    stages[i].active = true;
                    extended[i] = true;
                    MainUI.FlashAllObjectives();
                    return;
                }
            }
        }

        /// <summary>
        /// Adds to the shared list only; the event reaches disk on the next SaveMemoryEvents, which
        /// TriggerVictorySequence calls. Duplicates are kept.
        /// </summary>
        internal void AddMemoryEvent(string memoryEvent)
        {
            if (memoryEvents == null)
            {
                memoryEvents = new List<string>();
            }

            memoryEvents.Add(memoryEvent);
                
        }
    }




}
