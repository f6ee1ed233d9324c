/*
 * Holds the nested types a race uses for diplomacy and ship rendering. RaceMessages keeps one list
 * of message lines per category and one list of audio file paths per category. LoadMessages fills
 * the message lists from sectioned text, then reads the leader name files and scans one audio
 * folder per category under the race's content folder. Leader depends on static lookup tables that
 * Initialise builds: personality to government types, and government type to title, display name
 * and representative. Initialise must therefore run before either Leader constructor. RaceModels
 * carries glow, noise, pulse and scroll tuning values, plus the race's ship parts with a lookup by
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public partial class Race
    {
        public enum Archetype
        {
            Aquatic,
            Humanoid,
            Robotic,
            Reptilian,
            Defensive
        }

        public enum CrashedShipType
        {
            Warship,
            Science,
            Industry,
            Colony,
            None
        }

        /// <summary>
        /// Each member name matches, one for one, a section header that LoadMessages recognises, a
        /// message list, an audio list and a DiplomacyAudio subfolder, 29 in all; a new member
        /// needs all of these to be loadable.
        /// </summary>
        public enum MessageType
        {
            CounterOfferMade,
            WiseDecision,
            GreetingFriendly,
            GreetingNeutral,
            GreetingHostile,
            OffendedByDeal,
            RejectDealNeutral,
            RejectDealFairPositive,
            AcceptDealBegrudgingly,
            AcceptDealNeutralFair,
            AcceptDealPositive,
            AcceptGiftGenerous,
            DiplomatBusyAngry,
            DiplomatBusyNeutral,
            DiplomatBusyWar,
            FirstContactScoutShip,
            FirstContactCombatShip,
            FirstContactColonyShip,
            FirstContactAmbassadorShip,
            FirstContactPlanetInRange,
            FirstContactMissile,
            FirstContactWormhole,
            DealCancelledHappy,
            DealCancelledNeutral,
            DealCancelledAngry,
            TheirDealIsRejectedPositive,
            TheirDealIsRejectedNeutral,
            TheirDealIsRejectedHostile,
            CaughtSpy
        }

        //Messages are strings that are displayed on the encounters screen. This class stores messages, and reads them in from
        //the message files associated with each race.
        public partial class RaceMessages
        {
            /// <summary>
            /// Every list starts empty, so LoadMessages can Add and AddRange without null checks.
            /// The three leader name lists are replaced by LoadMessages rather than appended to.
            /// </summary>
            public RaceMessages()
            {
                CounterOfferMade = new List<string>();
                WiseDecision = new List<string>();

                LeaderNamesDiplomat = new List<string>();
                LeaderNamesScientist = new List<string>();
                LeaderNamesSoldier = new List<string>();

                GreetingFriendly = new List<string>();
                GreetingHostile = new List<string>();
                GreetingNeutral = new List<string>();

                OffendedByDeal = new List<string>();
                RejectDealNeutral = new List<string>();
                RejectDealFairPositive = new List<string>();
                AcceptDealBegrudgingly = new List<string>();
                AcceptDealNeutralFair = new List<string>();
                AcceptDealPositive = new List<string>();
                AcceptGiftGenerous = new List<string>();

                DiplomatBusyAngry = new List<string>();
                DiplomatBusyNeutral = new List<string>();
                DiplomatBusyWar = new List<string>();

                FirstContactScoutShip = new List<string>();
                FirstContactCombatShip = new List<string>();
                FirstContactColonyShip = new List<string>();
                FirstContactAmbassadorShip = new List<string>();
                FirstContactPlanetInRange = new List<string>();
                FirstContactMissile = new List<string>();
                FirstContactWormhole = new List<string>();

                DealCancelledHappy = new List<string>();
                DealCancelledNeutral = new List<string>();
                DealCancelledAngry = new List<string>();

                CaughtSpy = new List<string>();

                TheirDealIsRejectedPositive = new List<string>();
                TheirDealIsRejectedNeutral = new List<string>();
                TheirDealIsRejectedHostile = new List<string>();

                CounterOfferMadeAudioFile = new List<string>();
                WiseDecisionAudioFile = new List<string>();

                GreetingFriendlyAudioFile = new List<string>();
                GreetingHostileAudioFile = new List<string>();
                GreetingNeutralAudioFile = new List<string>();


                OffendedByDealAudioFile= new List<string>();
                RejectDealNeutralAudioFile= new List<string>();
                RejectDealFairPositiveAudioFile= new List<string>();
                AcceptDealBegrudginglyAudioFile= new List<string>();
                AcceptDealNeutralFairAudioFile= new List<string>();
                AcceptDealPositiveAudioFile= new List<string>();
                AcceptGiftGenerousAudioFile= new List<string>();

                DiplomatBusyAngryAudioFile= new List<string>();
                DiplomatBusyNeutralAudioFile= new List<string>();
                DiplomatBusyWarAudioFile= new List<string>();

                FirstContactScoutShipAudioFile= new List<string>();
                FirstContactCombatShipAudioFile= new List<string>();
                FirstContactColonyShipAudioFile= new List<string>();
                FirstContactAmbassadorShipAudioFile= new List<string>();
                FirstContactPlanetInRangeAudioFile= new List<string>();
                FirstContactMissileAudioFile= new List<string>();
                FirstContactWormholeAudioFile= new List<string>();

                DealCancelledHappyAudioFile= new List<string>();
                DealCancelledNeutralAudioFile= new List<string>();
                DealCancelledAngryAudioFile= new List<string>();
                CaughtSpyAudioFile= new List<string>();

                TheirDealIsRejectedPositiveAudioFile= new List<string>();
                TheirDealIsRejectedNeutralAudioFile= new List<string>();
                TheirDealIsRejectedHostileAudioFile= new List<string>();

        }

            /// <summary>
            /// Routes each line of messageList into the list of the most recent "[Section]" header.
            /// It then loads the leader names and scans the audio folders under
            /// Content/Races/{name}/. Message and audio lists are appended to, so a second call on
            /// the same instance adds further copies of the same entries.
            /// </summary>
            public void LoadMessages(string name, string[] messageList)
            {
                // Message lines that come before any header go into AcceptDealBegrudgingly,
                // because it is the starting section.
                List<string> currentList = AcceptDealBegrudgingly;
                for (int index = 0; index < messageList.Length; index++)
                {
                    // Null lines, empty lines and lines starting with '#' are skipped, so they
                    // never become messages or headers.
                    if (messageList[index] != null && messageList[index].Length > 0 &&
                        !messageList[index].StartsWith("#"))
                    {
                        if (messageList[index].StartsWith("["))
                        {
                            // Drops the first and last characters, so "[GreetingFriendly]" (length
                            // 18) becomes Substring(1, 16) = "GreetingFriendly". Trailing spaces
                            // after ']' leave a name that matches nothing. A line that is just "["
                            // gives a length of -1, which makes Substring throw
                            // ArgumentOutOfRangeException.
                            string e = messageList[index].Substring(1, messageList[index].Length - 2);

                            // Names are compared exactly and case-sensitively. An unknown header
                            // leaves currentList unchanged, so the lines after it keep going into
                            // the previous section.
                            if (e == "AcceptDealBegrudgingly")
                            {
                                currentList = AcceptDealBegrudgingly;
                            }

                            if (e == "AcceptDealNeutralFair")
                            {
                                currentList = AcceptDealNeutralFair;
                            }

                            if (e == "AcceptDealPositive")
                            {
                                currentList = AcceptDealPositive;
                            }

                            if (e == "AcceptGiftGenerous")
                            {
                                currentList = AcceptGiftGenerous;
                            }

                            if (e == "OffendedByDeal")
                            {
                                currentList = OffendedByDeal;
                            }

                            if (e == "RejectDealFairPositive")
                            {
                                currentList = RejectDealFairPositive;
                            }

                            if (e == "RejectDealNeutral")
                            {
                                currentList = RejectDealNeutral;
                            }

                            if (e == "DiplomatBusyWar")
                            {
                                currentList = DiplomatBusyWar;
                            }

                            if (e == "DiplomatBusyNeutral")
                            {
                                currentList = DiplomatBusyNeutral;
                            }

                            if (e == "DiplomatBusyAngry")
                            {
                                currentList = DiplomatBusyAngry;
                            }

                            if (e == "CaughtSpy")
                            {
                                currentList = CaughtSpy;
                            }

                            if (e == "FirstContactAmbassadorShip")
                            {
                                currentList = FirstContactAmbassadorShip;
                            }

                            if (e == "FirstContactColonyShip")
                            {
                                currentList = FirstContactColonyShip;
                            }

                            if (e == "FirstContactCombatShip")
                            {
                                currentList = FirstContactCombatShip;
                            }

                            if (e == "FirstContactMissile")
                            {
                                currentList = FirstContactMissile;
                            }

                            if (e == "FirstContactPlanetInRange")
                            {
                                currentList = FirstContactPlanetInRange;
                            }

                            if (e == "FirstContactScoutShip")
                            {
                                currentList = FirstContactScoutShip;
                            }

                            if (e == "FirstContactWormhole")
                            {
                                currentList = FirstContactWormhole;
                            }

                            if (e == "DealCancelledHappy")
                            {
                                currentList = DealCancelledHappy;
                            }

                            if (e == "DealCancelledNeutral")
                            {
                                currentList = DealCancelledNeutral;
                            }

                            if (e == "DealCancelledAngry")
                            {
                                currentList = DealCancelledAngry;
                            }

                            if (e == "GreetingFriendly")
                            {
                                currentList = GreetingFriendly;
                            }

                            if (e == "GreetingHostile")
                            {
                                currentList = GreetingHostile;
                            }

                            if (e == "GreetingNeutral")
                            {
                                currentList = GreetingNeutral;
                            }

                            if (e == "TheirDealIsRejectedPositive")
                            {
                                currentList = TheirDealIsRejectedPositive;
                            }

                            if (e == "TheirDealIsRejectedNeutral")
                            {
                                currentList = TheirDealIsRejectedNeutral;
                            }

                            if (e == "TheirDealIsRejectedHostile")
                            {
                                currentList = TheirDealIsRejectedHostile;
                            }

                            if (e == "CounterOfferMade")
                            {
                                currentList = CounterOfferMade;
                            }

                            if (e == "WiseDecision")
                            {
                                currentList = WiseDecision;
                            }
                        }
                        else
                        {
                            // Lines are stored verbatim, including any leading or trailing
                            // whitespace.
                            currentList.Add(messageList[index]);
                        }
                    }
                }

                // The path is relative, so it resolves against the process working directory.
                // ReadAllLines throws if the file or folder is missing. Every line, blank ones
                // included, becomes a candidate name, and the new list replaces the one from the
                // constructor.
                LeaderNamesDiplomat = new List<string>(File.ReadAllLines("Content/Races/" + name + "/LeaderNamesDiplomat.txt"));
                LeaderNamesScientist = new List<string>(File.ReadAllLines("Content/Races/" + name + "/LeaderNamesScientist.txt"));
                LeaderNamesSoldier = new List<string>(File.ReadAllLines("Content/Races/" + name + "/LeaderNamesSoldier.txt"));

                // GetFiles returns paths prefixed with the directory string as given here, not
                // bare file names. It throws DirectoryNotFoundException if the folder is missing,
                // so every category folder must exist even if empty. The order of the returned
                // files is not guaranteed.
                AcceptDealBegrudginglyAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/AcceptDealBegrudgingly/","*.xnb"));
                AcceptDealNeutralFairAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/AcceptDealNeutralFair/", "*.xnb"));
                AcceptDealPositiveAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/AcceptDealPositive/", "*.xnb"));
                AcceptGiftGenerousAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/AcceptGiftGenerous/", "*.xnb"));
                CaughtSpyAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/CaughtSpy/", "*.xnb"));
                CounterOfferMadeAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/CounterOfferMade/", "*.xnb"));
                DealCancelledAngryAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/DealCancelledAngry/", "*.xnb"));
                DealCancelledHappyAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/DealCancelledHappy/", "*.xnb"));
                DealCancelledNeutralAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/DealCancelledNeutral/", "*.xnb"));
                DiplomatBusyAngryAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/DiplomatBusyAngry/", "*.xnb"));
                DiplomatBusyNeutralAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/DiplomatBusyNeutral/", "*.xnb"));
                DiplomatBusyWarAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/DiplomatBusyWar/", "*.xnb"));
                FirstContactAmbassadorShipAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactAmbassadorShip/", "*.xnb"));
                FirstContactColonyShipAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactColonyShip/", "*.xnb"));
                FirstContactCombatShipAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactCombatShip/", "*.xnb"));
                FirstContactMissileAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactMissile/", "*.xnb"));
                FirstContactPlanetInRangeAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactPlanetInRange/", "*.xnb"));
                FirstContactScoutShipAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactScoutShip/", "*.xnb"));
                FirstContactWormholeAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/FirstContactWormhole/", "*.xnb"));
                GreetingFriendlyAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/GreetingFriendly/", "*.xnb"));
                GreetingHostileAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/GreetingHostile/", "*.xnb"));
                GreetingNeutralAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/GreetingNeutral/", "*.xnb"));
                OffendedByDealAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/OffendedByDeal/", "*.xnb"));
                RejectDealFairPositiveAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/RejectDealFairPositive/", "*.xnb"));
                RejectDealNeutralAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/RejectDealNeutral/", "*.xnb"));
                TheirDealIsRejectedHostileAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/TheirDealIsRejectedHostile/", "*.xnb"));
                TheirDealIsRejectedNeutralAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/TheirDealIsRejectedNeutral/", "*.xnb"));
                TheirDealIsRejectedPositiveAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/TheirDealIsRejectedPositive/", "*.xnb"));
                WiseDecisionAudioFile.AddRange(Directory.GetFiles("Content/Races/" + name + "/DiplomacyAudio/WiseDecision/","*.xnb"));
                
            }
        }

        /// <summary>
        /// Only the instance fields belong to a leader's serialized state. The static tables are
        /// never serialized and exist only after Initialise has run.
        /// </summary>
        [Serializable]
        public class Leader/*This class is used by the Diplomacy screen for race encounters*/
        {
            /// <summary>
            /// Maps each non-Random government type to the leader's title and is filled by
            /// Initialise. Democracy and Republic both map to "President".
            /// </summary>
            [NonSerialized] static public Dictionary<GovernmentType, string> governmentTitles;

            /// <summary>
            /// Maps each non-Random government type to the display name of the government, for
            /// example Council to "Ruling Council".
            /// </summary>
            [NonSerialized] static public Dictionary<GovernmentType, string> governmentNames;

            /// <summary>
            /// Every member except Random appears in exactly one personality list in Initialise.
            /// Random has no entry in any table and is replaced by a real type in the override
            /// constructor.
            /// </summary>
            public enum GovernmentType
            {
                Council,
                Collective,
                Democracy,
                Dictatorship,
                Corporatocracy,
                Hegemony,
                Sodality,
                Theocracy,
                Technocracy,
                Republic,
                Monarchy,
                State,
                Society,
                Commune,
                Cooperative,
                Random
            }

            public string name; //The name of the leader
            /// <summary>
            /// Both constructors set this from governmentTitles, keyed by the chosen
            /// governmentType.
            /// </summary>
            public string
                title; //Their title (right now, this is automatically generated from a personality-to-title mapping)

            /// <summary>
            /// Holds one of "All", "Diplomat", "Scientist" or "Soldier" from the representatives
            /// table. The constructors turn it into a leader name type code.
            /// </summary>
            public string
                representative; //indicates who the leader will speak to - so a leader that has the title 'Democracy' speaks to diplomats

            /// <summary>
            /// Never Random once either constructor has finished.
            /// </summary>
            public GovernmentType
                governmentType; //Is the leader a monarch? dictator? etc. this is the true underlying type of government

            /// <summary>
            /// The override constructor replaces this with the personality whose government list
            /// contains governmentType, whatever the race's own personality is.
            /// </summary>
            public PlanetAI.PlanetAIPersonality
                personality; //The personality of the leader - determined by that of their race

            /// <summary>
            /// Maps each non-Random government type to the kind of representative the leader speaks
            /// through.
            /// </summary>
            [NonSerialized] public static Dictionary<GovernmentType, string> representatives;

            /// <summary>
            /// Has keys only for Agricultural, Balanced, Industrial, Military, Intelligent and
            /// Erratic. Indexing it with any other personality throws KeyNotFoundException, and
            /// using it before Initialise gives a NullReferenceException.
            /// </summary>
            [NonSerialized] public static Dictionary<PlanetAI.PlanetAIPersonality, List<GovernmentType>> govs;

            /// <summary>
            /// Private, so outside code has to build a leader through a constructor that takes a
            /// race.
            /// </summary>
            private Leader()
            {
                
            }


            //This function generates the titles, named, personalities, etc for leaders
            public static void Initialise()
            {
                // Builds new dictionaries on every call, so calling it again resets the tables
                // instead of failing on duplicate Add calls. Each block below registers one
                // personality's list and, for each government in it, one title, one name and one
                // representative.
                govs = new Dictionary<PlanetAI.PlanetAIPersonality, List<GovernmentType>>();
                governmentTitles = new Dictionary<GovernmentType, string>();
                governmentNames = new Dictionary<GovernmentType, string>();
                representatives = new Dictionary<GovernmentType, string>();
                List<GovernmentType> l1 = new List<GovernmentType>();
                l1.Add(Race.Leader.GovernmentType.Commune);
                l1.Add(Race.Leader.GovernmentType.Cooperative);
                govs.Add(PlanetAI.PlanetAIPersonality.Agricultural, l1);
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Commune, "Chief Speaker");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Commune, "Commune");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Commune, "All");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Cooperative, "First Minister");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Cooperative, "Co-operative");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Cooperative, "All");


                // Balanced has five options, so the first constructor gives each of Council,
                // Democracy, Monarchy, Dictatorship and Republic a one-in-five chance. The other
                // personalities have two options each.
                List<GovernmentType> l2 = new List<GovernmentType>();
                l2.Add(Race.Leader.GovernmentType.Council);
                l2.Add(Race.Leader.GovernmentType.Democracy);
                l2.Add(Race.Leader.GovernmentType.Monarchy);
                l2.Add(Race.Leader.GovernmentType.Dictatorship);
                l2.Add(Race.Leader.GovernmentType.Republic);
                govs.Add(PlanetAI.PlanetAIPersonality.Balanced, l2);
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Council, "Proconsul");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Council, "Ruling Council");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Council, "All");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Democracy, "President");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Democracy, "Democratic Union");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Democracy, "Diplomat");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Monarchy, "First Monarch");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Monarchy, "Kingdom");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Monarchy, "Diplomat");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Dictatorship, "Chairman");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Dictatorship, "Dictatorship");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Dictatorship, "Diplomat");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Republic, "President");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Republic, "Republic");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Republic, "Diplomat");

                
                List<GovernmentType> l3 = new List<GovernmentType>();
                l3.Add(Race.Leader.GovernmentType.Corporatocracy);
                l3.Add(Race.Leader.GovernmentType.Society);
                govs.Add(PlanetAI.PlanetAIPersonality.Industrial, l3);
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Corporatocracy, "Director");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Corporatocracy, "Corporate Directorship");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Corporatocracy, "All");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Society, "Chancellor");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Society, "Social Union");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Society, "All");

                List<GovernmentType> l4 = new List<GovernmentType>();
                l4.Add(Race.Leader.GovernmentType.Collective);
                l4.Add(Race.Leader.GovernmentType.State);
                govs.Add(PlanetAI.PlanetAIPersonality.Military, l4);
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Collective, "Commander");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Collective, "Military Collective");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Collective, "Soldier");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.State, "Admiral");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.State, "State Forces");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.State, "Soldier");

                List<GovernmentType> l5 = new List<GovernmentType>();
                l5.Add(Race.Leader.GovernmentType.Sodality);
                l5.Add(Race.Leader.GovernmentType.Technocracy);
                govs.Add(PlanetAI.PlanetAIPersonality.Intelligent, l5);
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Sodality, "Associate");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Sodality, "Sodality");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Sodality, "Scientist");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Technocracy, "Administrator");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Technocracy, "Technocracy");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Technocracy, "Scientist");
                
                List<GovernmentType> l6 = new List<GovernmentType>();
                l6.Add(Race.Leader.GovernmentType.Hegemony);
                l6.Add(Race.Leader.GovernmentType.Theocracy);
                govs.Add(PlanetAI.PlanetAIPersonality.Erratic, l6);
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Hegemony, "Grand Vizier");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Hegemony, "Hegemony");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Hegemony, "Diplomat");
                Race.Leader.governmentTitles.Add(Race.Leader.GovernmentType.Theocracy, "Prime Archon");
                Race.Leader.governmentNames.Add(Race.Leader.GovernmentType.Theocracy, "Theocracy");
                Race.Leader.representatives.Add(Race.Leader.GovernmentType.Theocracy, "Diplomat");
            }

            //This is a constructor for the leader.
            //It determines appropriate title, name, etc
            public Leader(Race race)
            {
                // Balanced is the fallback when the race has no galaxyAI.
                personality = PlanetAI.PlanetAIPersonality.Balanced;
                if (race.galaxyAI != null)
                {
                    personality = race.galaxyAI.personality;
                }

                // Throws if the personality has no entry in govs.
                List<GovernmentType> governments = govs[personality];
                // The upper bound of Next is exclusive, so the index runs from 0 to Count - 1. For
                // Military, Next(0, 2) yields Collective or State with equal chance.
                governmentType = governments[Shared.random.Next(0, governments.Count)];
                representative = representatives[governmentType];
                title = governmentTitles[governmentType];

                // The code is 0 for diplomat, 1 for scientist and 2 for soldier. "All" matches
                // none of the checks and stays 0, so Commune (representative "All") gets 0 and
                // Technocracy ("Scientist") gets 1. The comparisons ignore case.
                int type = 0;

                if (representative.ToLowerInvariant() == "diplomat")
                {
                    type = 0;
                }

                if (representative.ToLowerInvariant() == "scientist")
                {
                    type = 1;
                }

                if (representative.ToLowerInvariant() == "soldier")
                {
                    type = 2;
                }

                // The type code picks which kind of leader name the race produces.
                name = race.GenerateLeaderName(type);
            }

            //Alternative constructor that allows a specific leader type to be forced upon us
            public Leader(Race race, GovernmentType governmentTypeOverride)
            {
                // This value is overwritten by the personality search further down whenever that
                // loop completes.
                personality = PlanetAI.PlanetAIPersonality.Balanced;
                if (race.galaxyAI != null)
                {
                    personality = race.galaxyAI.personality;
                }

                governmentType = governmentTypeOverride;

                // GetValues returns 16 members, Random among them, so each draw has a 1 in 16
                // chance of landing on Random again and repeating. A non-Random override skips the
                // loop entirely.
                while (governmentType == GovernmentType.Random)
                {
                    Array values = Enum.GetValues(typeof(GovernmentType));
                    governmentType = (GovernmentType) values.GetValue(Shared.random.Next(values.Length));
                }

                // An override cast from an undefined integer has no table entry and throws
                // KeyNotFoundException here.
                representative = representatives[governmentType];
                title = governmentTitles[governmentType];


                // Indexes govs for every PlanetAIPersonality value, so each value must have an
                // entry or this throws. Each government type sits in exactly one list, so exactly
                // one personality matches. Forcing Theocracy, for example, makes the leader
                // Erratic.
                Array plaitypes= Enum.GetValues(typeof(PlanetAI.PlanetAIPersonality));
                foreach (PlanetAI.PlanetAIPersonality plaitype in plaitypes)
                {
                    if (govs[plaitype].Contains(governmentType))
                    {
                        personality = plaitype;
                    }
                }

                // Uses the same mapping from representative to type code as the first constructor,
                // with "All" falling back to 0.
                int type = 0;

                if (representative.ToLowerInvariant() == "diplomat")
                {
                    type = 0;
                }

                if (representative.ToLowerInvariant() == "scientist")
                {
                    type = 1;
                }

                if (representative.ToLowerInvariant() == "soldier")
                {
                    type = 2;
                }

                name = race.GenerateLeaderName(type);
            }
        }

        /// <summary>
        /// Holds per-race tuning values with fixed defaults, plus the catalogue of modular ship
        /// parts for the race's ships.
        /// </summary>
        public class RaceModels
        {
            //this class stores the RGB colours associated with the energy glow and scrolling parts of ship textures
            public float noiseMult = 1;
            public float noiseMultAfter = 1;
            public float noisePow = 1;
            public float noiseSpeed = 1;

            /// <summary>
            /// glowMult defaults to 8, while the other multipliers and powers default to 1.
            /// </summary>
            public float glowMult = 8;
            public float glowPow = 1;
            public float glowMultAfter = 1;
            public float glowOffsetPerPart = 0;
            /// <summary>
            /// Pulse speed and strength default to 150 and 8.
            /// </summary>
            public float pulseSpeed = 150f;
            public float pulseStrength = 8f;

            /// <summary>
            /// The default positive glow vector has only its third component set, to 1.5. The
            /// negative vector sets its first two components to 1.1.
            /// </summary>
            public Vector3 glowPositive = new Vector3(0, 0, 1.5f);
            public Vector3 glowNegative = new Vector3(1.1f, 1.1f, 0);

            /// <summary>
            /// Every channel is 0 by default, so the scroll colour starts fully transparent.
            /// </summary>
            public Color scrollColour = new Color(0, 0, 0, 0);
            /// <summary>
            /// The scroll vector is zero by default.
            /// </summary>
            public Vector2 scrollVector = new Vector2(0, 0);

            /// <summary>
            /// Starts empty and is filled by code outside this class. GetPartByName searches it.
            /// </summary>
            public List<ModularShipPart> shipParts;

            public RaceModels()
            {
                shipParts = new List<ModularShipPart>();
            }

            /// <summary>
            /// Scans the list in order and returns the first part whose name equals the argument
            /// exactly, compared ordinally and case-sensitively. Duplicate names resolve to the
            /// earliest part, and no match returns null, which callers must handle.
            /// </summary>
            internal ModularShipPart GetPartByName(string name)
            {
                for (int i = 0; i < shipParts.Count; i++)
                {
                    if (shipParts[i].name == name)
                    {
                        return shipParts[i];
                    }
                }

                return null;
            }
        }
    }
}
