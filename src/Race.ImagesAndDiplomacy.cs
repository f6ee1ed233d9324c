using System;
using System.Collections.Generic;
using System.Linq;

#if WINDOWS
using System.Windows.Forms;
#endif

namespace Predestination
{
    public partial class Race
    {
        public class RaceImages
        {
            public static bool initialised = false;
            public Microsoft.Xna.Framework.Graphics.Texture2D icon;
            public Microsoft.Xna.Framework.Graphics.Texture2D diplomacyHex;
            public Microsoft.Xna.Framework.Graphics.Texture2D scientist;
            public Microsoft.Xna.Framework.Graphics.Texture2D soldier;
            public Microsoft.Xna.Framework.Graphics.Texture2D diplomat;
            public Microsoft.Xna.Framework.Graphics.Texture2D background;
            public Microsoft.Xna.Framework.Graphics.Texture2D header;
            public Microsoft.Xna.Framework.Graphics.Texture2D noiseTexture;
            public Microsoft.Xna.Framework.Graphics.Texture2D scrollTexture;
            public string effectNameBackground;
            public string effectNameCharacter;

            public ColouredUIElement fleeticon;
            public ColouredUIElement smallhexDiplomat;
            public ColouredUIElement smallhexSoldier;
            public ColouredUIElement smallhexScientist;

            public Microsoft.Xna.Framework.Vector3 mainScreenBackgroundPos;
            public Microsoft.Xna.Framework.Vector3 mainScreenSoldierPos;
            public Microsoft.Xna.Framework.Vector3 mainScreenDiplomatPos;
            public Microsoft.Xna.Framework.Vector3 mainScreenScientistPos;
            public Microsoft.Xna.Framework.Vector3 diplomacyScreenBackgroundPos;
            public Microsoft.Xna.Framework.Vector3 diplomacyScreenDiplomatPos;
            public Microsoft.Xna.Framework.Vector2 mainScreenGenericData;
            public Microsoft.Xna.Framework.Vector2 diplomacyScreenGenericData;

            public Microsoft.Xna.Framework.Graphics.Effect shipEffect;
        }

        public partial class RaceMessages
        {
            public List<string> LeaderNamesScientist;
            public List<string> LeaderNamesDiplomat;
            public List<string> LeaderNamesSoldier;
            public List<string> CounterOfferMade;
            public List<string> CounterOfferMadeAudioFile;
            public List<string> WiseDecision;
            public List<string> WiseDecisionAudioFile;
            public List<string> GreetingFriendly;
            public List<string> GreetingFriendlyAudioFile;
            public List<string> GreetingNeutral;
            public List<string> GreetingNeutralAudioFile;
            public List<string> GreetingHostile;
            public List<string> GreetingHostileAudioFile;
            public List<string> OffendedByDeal;
            public List<string> OffendedByDealAudioFile;
            public List<string> RejectDealNeutral;
            public List<string> RejectDealNeutralAudioFile;
            public List<string> RejectDealFairPositive;
            public List<string> RejectDealFairPositiveAudioFile;
            public List<string> AcceptDealBegrudgingly;
            public List<string> AcceptDealBegrudginglyAudioFile;
            public List<string> AcceptDealNeutralFair;
            public List<string> AcceptDealNeutralFairAudioFile;
            public List<string> AcceptDealPositive;
            public List<string> AcceptDealPositiveAudioFile;
            public List<string> AcceptGiftGenerous;
            public List<string> AcceptGiftGenerousAudioFile;
            public List<string> DiplomatBusyAngry;
            public List<string> DiplomatBusyAngryAudioFile;
            public List<string> DiplomatBusyNeutral;
            public List<string> DiplomatBusyNeutralAudioFile;
            public List<string> DiplomatBusyWar;
            public List<string> DiplomatBusyWarAudioFile;
            public List<string> FirstContactScoutShip;
            public List<string> FirstContactScoutShipAudioFile;
            public List<string> FirstContactCombatShip;
            public List<string> FirstContactCombatShipAudioFile;
            public List<string> FirstContactColonyShip;
            public List<string> FirstContactColonyShipAudioFile;
            public List<string> FirstContactAmbassadorShip;
            public List<string> FirstContactAmbassadorShipAudioFile;
            public List<string> FirstContactPlanetInRange;
            public List<string> FirstContactPlanetInRangeAudioFile;
            public List<string> FirstContactMissile;
            public List<string> FirstContactMissileAudioFile;
            public List<string> FirstContactWormhole;
            public List<string> FirstContactWormholeAudioFile;
            public List<string> DealCancelledHappy;
            public List<string> DealCancelledHappyAudioFile;
            public List<string> DealCancelledNeutral;
            public List<string> DealCancelledNeutralAudioFile;
            public List<string> DealCancelledAngry;
            public List<string> DealCancelledAngryAudioFile;
            public List<string> TheirDealIsRejectedPositive;
            public List<string> TheirDealIsRejectedPositiveAudioFile;
            public List<string> TheirDealIsRejectedNeutral;
            public List<string> TheirDealIsRejectedNeutralAudioFile;
            public List<string> TheirDealIsRejectedHostile;
            public List<string> TheirDealIsRejectedHostileAudioFile;
            public List<string> CaughtSpy;
            public List<string> CaughtSpyAudioFile;
        }

        internal bool MeetsRestrictions(string p)
        {
            if (p == null)
            {
                return true;
            }

            string restictionsLower = p.ToLowerInvariant();

            if (restictionsLower.Contains("eatscoal"))
            {
                if (!eatscoal)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("eatsenergy"))
            {
                if (eatscoal)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("eatscoal"))
            {
                if (archetype != Archetype.Robotic)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("eatsenergy"))
            {
                if (archetype != Archetype.Robotic)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("midmoney"))
            {
                if (spaceMoneyPerTurn > 30)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("midmoney"))
            {
                if (spaceMoney > 5000)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowmoney"))
            {
                if (spaceMoneyPerTurn > 0)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowmoney"))
            {
                if (spaceMoney > 1000)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowresearch"))
            {
                if (calculatedResearchPerTurn > 250)
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowresearch"))
            {
                if (!Level.BehindInResearchPoints(number, Level.myRace, 1.0f))
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowplanets"))
            {
                if (!Level.BehindInPlanets(number, Level.myRace, 1.0f))
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowpopulation"))
            {
                if (!Level.BehindInPopulation(number, Level.myRace, 1.0f))
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowfleet"))
            {
                if (!Level.BehindInFleet(number, Level.myRace, 1.0f))
                {
                    return false;
                }
            }

            if (restictionsLower.Contains("lowmetal"))
            {
                if (metalPerTurnCache > 400)
                {
                    return false;
                }
            }

            return true;
        }

        internal void DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType memoryEventType, int penaltyStrength, int raceID, int turnsLast)
        {
            if (turnsLast >= 0)
            {
                turnsLast *= 2;
            }

            if (memoryEventType == Diplomacy.MemoryEvent.MemoryEventType.FirstContact)
            {
                if (penaltyStrength >= 0)
                {
                    if (raceID >= 0 && predefinedFriendsWith == raceID)
                    {
                        DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.Unknown, penaltyStrength + 10, raceID, -1);
                    }

                    if (raceID >= 0 && predefinedEnemiesWith == raceID)
                    {
                        DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.Unknown, penaltyStrength * -1 - 20, raceID, -1);
                    }
                }
                else
                {
                    if (raceID >= 0 && predefinedFriendsWith == raceID)
                    {
                        DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.Unknown, penaltyStrength * -1 + 10, raceID, -1);
                    }

                    if (raceID >= 0 && predefinedEnemiesWith == raceID)
                    {
                        DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.Unknown, -20, raceID, -1);
                    }
                }
            }
            else
            {
                if (raceID >= 0 && predefinedFriendsWith == raceID && turnsLast >= 0)
                {
                    if (penaltyStrength > 0)
                    {
                        penaltyStrength *= 3;
                        turnsLast *= 2;
                    }

                    if (penaltyStrength < 0)
                    {
                        turnsLast = turnsLast / 2;
                    }
                }

                if (raceID >= 0 && predefinedEnemiesWith == raceID && turnsLast >= 0)
                {
                    if (penaltyStrength > 0)
                    {
                        turnsLast = turnsLast / 2;
                    }

                    if (penaltyStrength < 0)
                    {
                        penaltyStrength *= 3;
                        turnsLast *= 2;
                    }
                }
            }

            Diplomacy.MemoryEvent mem = new Diplomacy.MemoryEvent(memoryEventType, Level.turn, penaltyStrength, raceID, turnsLast);
            memoryEvents.Add(mem);
            Level.RecalculateTreatyFavour();
        }

        internal void LearnTechFrom(Building building, float odds, Planet planet)
        {
            string buildingNameThis = building.name.ToLowerInvariant();
            bool listedAlready = false;

            for (int i = 0; i < technology.Count; i++)
            {
                for (int j = 0; j < technology[i].buildings.Count; j++)
                {
                    string buildingNameBeingResearched = technology[i].buildings[j].ToLowerInvariant();
                    if (buildingNameBeingResearched == buildingNameThis)
                    {
                        listedAlready = true;
                    }
                }

                if (technology[i].infrastructure != null)
                {
                    string buildingInfrastructureNameBeingResearched = technology[i].infrastructure.building.name.ToLowerInvariant();
                    if (buildingInfrastructureNameBeingResearched == buildingNameThis)
                    {
                        listedAlready = true;
                    }
                }
            }

            if (!listedAlready)
            {
                double roll = Shared.random.NextDouble();
                if (roll < odds)
                {
                    string techNameToLearn = FindTechnologyNameByBuildingOrInfrastructure(buildingNameThis);

                    if (techNameToLearn != null && techNameToLearn.Length > 0)
                    {
                        GrantTechnology(techNameToLearn, number);

                        if (number == Level.myRace)
                        {
                            string popupHeader = "Technology Recovered!";
                            string popupContent = "Following an intensive analysis of computers found on the newly conquered planet " + planet.name + ", your scientists have uncovered schematics for the " + techNameToLearn + " technology. \n \n This technology has now been unlocked for free.";

                            MainUI.PopupInfo popNewTech = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                            popNewTech.AddImage(MainUI.researchIcon.whiteImage, 1f, false, new Microsoft.Xna.Framework.Vector2(0.075f, 0.1f));
                            popNewTech.AddTitle(popupHeader, 16.0f, true);
                            popNewTech.AddText(popupContent, 12.0f, true, 0.1f, 0.75f);
                            popNewTech.AddRightButton("Close", null);
                            popNewTech.AddJingle("Jingle Big Discovery", 0.5f);
                            MainUI.taskBar.AddPopup(TaskBar.TaskbarType.ResearchComplete, popNewTech, false);
                        }
                    }
                }
            }
        }

        internal void LearnTechFrom(Ship ship, float odds)
        {
            ship.UpdateModulesAndWeaponsAttached();
            ship.UpdateStats();

            for (int i = 0; i < ship.modules.Count; i++)
            {
                string moduleNameThis = ship.modules[i].name.ToLowerInvariant();
                bool listedAlready = false;
                for (int j = 0; j < technology.Count; j++)
                {
                    for (int k = 0; k < technology[j].modules.Count; k++)
                    {
                        string moduleNameBeingResearched = technology[j].modules[k].ToLowerInvariant();
                        if (moduleNameBeingResearched == moduleNameThis)
                        {
                            listedAlready = true;
                        }
                    }
                }

                if (!listedAlready)
                {
                    double roll = Shared.random.NextDouble();
                    if (roll < odds)
                    {
                        string techNameToLearn = Level.races[ship.owner].FindTechnologyNameByModuleOrWeapon(moduleNameThis);

                        if (techNameToLearn != null && techNameToLearn.Length > 0)
                        {
                            GrantTechnology(techNameToLearn, ship.owner);

                            if (number == Level.myRace)
                            {
                                string popupHeader = "Technology Recovered!";
                                string popupContent = "Following an intensive analysis of the computers on board the newly captured ship \"" + ship.name + "\", your scientists have uncovered schematics for its " + techNameToLearn + " technology. \n \n This technology has now been unlocked for free.";

                                MainUI.PopupInfo popNewTech = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                                popNewTech.AddImage(MainUI.researchIcon.whiteImage, 1f, false, new Microsoft.Xna.Framework.Vector2(0.075f, 0.1f));
                                popNewTech.AddTitle(popupHeader, 16.0f, true);
                                popNewTech.AddText(popupContent, 12.0f, true, 0.1f, 0.75f);
                                popNewTech.AddRightButton("Close", null);
                                popNewTech.AddJingle("Jingle Big Discovery", 0.5f);
                                MainUI.taskBar.AddPopup(TaskBar.TaskbarType.ResearchComplete, popNewTech, false);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < ship.weapons.Count; i++)
            {
                string weaponNameThis = ship.weapons[i].name.ToLowerInvariant();
                bool listedAlready = false;
                for (int j = 0; j < technology.Count; j++)
                {
                    for (int k = 0; k < technology[j].weapons.Count; k++)
                    {
                        string weaponNameBeingResearched = technology[j].weapons[k].ToLowerInvariant();
                        if (weaponNameBeingResearched == weaponNameThis)
                        {
                            listedAlready = true;
                        }
                    }
                }

                if (!listedAlready)
                {
                    double roll = Shared.random.NextDouble();
                    if (roll < odds)
                    {
                        string techNameToLearn = FindTechnologyNameByModuleOrWeapon(weaponNameThis);

                        if (techNameToLearn != null && techNameToLearn.Length > 0)
                        {
                            GrantTechnology(techNameToLearn, ship.owner);

                            if (ship.owner == Level.myRace)
                            {
                                string popupHeader = "Technology Recovered!";
                                string popupContent = "Following an intensive analysis of the computers on board the newly captured ship \"" + ship.name + "\", your scientists have uncovered schematics for its " + techNameToLearn + " technology. \n \n This technology has now been unlocked for free.";

                                MainUI.PopupInfo popNewTech = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                                popNewTech.AddImage(MainUI.researchIcon.whiteImage, 1f, false, new Microsoft.Xna.Framework.Vector2(0.075f, 0.1f));
                                popNewTech.AddTitle(popupHeader, 16.0f, true);
                                popNewTech.AddText(popupContent, 12.0f, true, 0.1f, 0.75f);
                                popNewTech.AddRightButton("Close", null);
                                popNewTech.AddJingle("Jingle Big Discovery", 0.5f);
                                MainUI.taskBar.AddPopup(TaskBar.TaskbarType.ResearchComplete, popNewTech, false);
                            }
                        }
                    }
                }
            }
        }

        private string FindTechnologyNameByModuleOrWeapon(string moduleOrWeaponNameThis)
        {
            for (int i = 0; i < researchFields.Count; i++)
            {
                for (int j = 0; j < researchFields[i].eras.Count; j++)
                {
                    for (int k = 0; k < researchFields[i].eras[j].blocks.Count; k++)
                    {
                        for (int t = 0; t < researchFields[i].eras[j].blocks[k].technologies.Length; t++)
                        {
                            if (researchFields[i].eras[j].blocks[k].technologies[t] != null)
                            {
                                Technology technology = researchFields[i].eras[j].blocks[k].technologies[t];

                                for (int l = 0; l < technology.modules.Count; l++)
                                {
                                    if (technology.modules[l].ToLowerInvariant() == moduleOrWeaponNameThis.ToLowerInvariant())
                                    {
                                        return technology.name;
                                    }
                                }

                                for (int l = 0; l < technology.weapons.Count; l++)
                                {
                                    if (technology.weapons[l].ToLowerInvariant() == moduleOrWeaponNameThis.ToLowerInvariant())
                                    {
                                        return technology.name;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }

        private string FindTechnologyNameByBuildingOrInfrastructure(string buildingOrInfrastructure)
        {
            for (int i = 0; i < researchFields.Count; i++)
            {
                for (int j = 0; j < researchFields[i].eras.Count; j++)
                {
                    for (int k = 0; k < researchFields[i].eras[j].blocks.Count; k++)
                    {
                        for (int t = 0; t < researchFields[i].eras[j].blocks[k].technologies.Length; t++)
                        {
                            if (researchFields[i].eras[j].blocks[k].technologies[t] != null)
                            {
                                Technology technology = researchFields[i].eras[j].blocks[k].technologies[t];

                                for (int l = 0; l < technology.buildings.Count; l++)
                                {
                                    if (technology.buildings[l].ToLowerInvariant() == buildingOrInfrastructure.ToLowerInvariant())
                                    {
                                        return technology.name;
                                    }
                                }

                                if (technology.infrastructure != null)
                                {
                                    if (technology.infrastructure.building.name.ToLowerInvariant() == buildingOrInfrastructure.ToLowerInvariant())
                                    {
                                        return technology.name;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }

        internal void AssassinateLeader(PlanetLeader planetLeader)
        {
            planetLeaders.Remove(planetLeader);

            if (number == Level.myRace)
            {
                if (PlanetScreen.instance.IsActive && PlanetScreen.instance.planet.leader == planetLeader)
                {
                    PlanetScreen.instance.planet.leader = null;

                    if (PlanetScreen.instance.globalWindow.activated)
                        PlanetScreen.instance.globalWindow.Refresh();

                    if (PlanetScreen.instance.hostileWindow.activated)
                        PlanetScreen.instance.hostileWindow.Refresh();
                }
            }
        }

        /// <summary>
        /// Select a suitable message for the recipient.
        /// </summary>
        /// <param name="otherRace">The race whose message set is used (0-indexed)</param>
        /// <param name="speakerRace">The other race involved in the exchange (0-indexed)</param>
        /// <param name="messageType">The type of message being relayed.</param>
        /// <param name="playAudio">Whether the matching voice file is played.</param>
        /// <returns>One of the potential messages.</returns>
        public static string SelectMessage(int otherRace, int speakerRace, MessageType messageType, bool playAudio)
        {
            List<string> listOfResponses = new List<string>();
            if (messageType == Race.MessageType.AcceptDealBegrudgingly) { listOfResponses = raceMessages[Level.races[otherRace].name].AcceptDealBegrudgingly; }
            if (messageType == Race.MessageType.AcceptDealNeutralFair) { listOfResponses = raceMessages[Level.races[otherRace].name].AcceptDealNeutralFair; }
            if (messageType == Race.MessageType.AcceptDealPositive) { listOfResponses = raceMessages[Level.races[otherRace].name].AcceptDealPositive; }
            if (messageType == Race.MessageType.AcceptGiftGenerous) { listOfResponses = raceMessages[Level.races[otherRace].name].AcceptGiftGenerous; }
            if (messageType == Race.MessageType.CaughtSpy) { listOfResponses = raceMessages[Level.races[otherRace].name].CaughtSpy; }
            if (messageType == Race.MessageType.CounterOfferMade) { listOfResponses = raceMessages[Level.races[otherRace].name].CounterOfferMade; }
            if (messageType == Race.MessageType.DealCancelledAngry) { listOfResponses = raceMessages[Level.races[otherRace].name].DealCancelledAngry; }
            if (messageType == Race.MessageType.DealCancelledHappy) { listOfResponses = raceMessages[Level.races[otherRace].name].DealCancelledHappy; }
            if (messageType == Race.MessageType.DealCancelledNeutral) { listOfResponses = raceMessages[Level.races[otherRace].name].DealCancelledNeutral; }
            if (messageType == Race.MessageType.DiplomatBusyAngry) { listOfResponses = raceMessages[Level.races[otherRace].name].DiplomatBusyAngry; }
            if (messageType == Race.MessageType.DiplomatBusyNeutral) { listOfResponses = raceMessages[Level.races[otherRace].name].DiplomatBusyNeutral; }
            if (messageType == Race.MessageType.DiplomatBusyWar) { listOfResponses = raceMessages[Level.races[otherRace].name].DiplomatBusyWar; }
            if (messageType == Race.MessageType.FirstContactAmbassadorShip) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactAmbassadorShip; }
            if (messageType == Race.MessageType.FirstContactColonyShip) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactColonyShip; }
            if (messageType == Race.MessageType.FirstContactCombatShip) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactCombatShip; }
            if (messageType == Race.MessageType.FirstContactMissile) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactMissile; }
            if (messageType == Race.MessageType.FirstContactPlanetInRange) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactPlanetInRange; }
            if (messageType == Race.MessageType.FirstContactScoutShip) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactScoutShip; }
            if (messageType == Race.MessageType.FirstContactWormhole) { listOfResponses = raceMessages[Level.races[otherRace].name].FirstContactWormhole; }
            if (messageType == Race.MessageType.GreetingFriendly) { listOfResponses = raceMessages[Level.races[otherRace].name].GreetingFriendly; }
            if (messageType == Race.MessageType.GreetingHostile) { listOfResponses = raceMessages[Level.races[otherRace].name].GreetingHostile; }
            if (messageType == Race.MessageType.GreetingNeutral) { listOfResponses = raceMessages[Level.races[otherRace].name].GreetingNeutral; }
            if (messageType == Race.MessageType.OffendedByDeal) { listOfResponses = raceMessages[Level.races[otherRace].name].OffendedByDeal; }
            if (messageType == Race.MessageType.RejectDealFairPositive) { listOfResponses = raceMessages[Level.races[otherRace].name].RejectDealFairPositive; }
            if (messageType == Race.MessageType.RejectDealNeutral) { listOfResponses = raceMessages[Level.races[otherRace].name].RejectDealNeutral; }
            if (messageType == Race.MessageType.TheirDealIsRejectedHostile) { listOfResponses = raceMessages[Level.races[otherRace].name].TheirDealIsRejectedHostile; }
            if (messageType == Race.MessageType.TheirDealIsRejectedNeutral) { listOfResponses = raceMessages[Level.races[otherRace].name].TheirDealIsRejectedNeutral; }
            if (messageType == Race.MessageType.TheirDealIsRejectedPositive) { listOfResponses = raceMessages[Level.races[otherRace].name].TheirDealIsRejectedPositive; }
            if (messageType == Race.MessageType.WiseDecision) { listOfResponses = raceMessages[Level.races[otherRace].name].WiseDecision; }

            if (listOfResponses.Count <= 0)
            {
                return "";
            }

            int selector = Shared.random.Next(0, listOfResponses.Count);
            string responseMessage = listOfResponses[selector];
            responseMessage = ProcessResponseMessage(responseMessage, otherRace, speakerRace);

            if (playAudio && GameOptions.voiceVolume > 0f)
            {
                List<string> audioResponseList = new List<string>();
                if (messageType == Race.MessageType.AcceptDealBegrudgingly) { audioResponseList = raceMessages[Level.races[otherRace].name].AcceptDealBegrudginglyAudioFile; }
                if (messageType == Race.MessageType.AcceptDealNeutralFair) { audioResponseList = raceMessages[Level.races[otherRace].name].AcceptDealNeutralFairAudioFile; }
                if (messageType == Race.MessageType.AcceptDealPositive) { audioResponseList = raceMessages[Level.races[otherRace].name].AcceptDealPositiveAudioFile; }
                if (messageType == Race.MessageType.AcceptGiftGenerous) { audioResponseList = raceMessages[Level.races[otherRace].name].AcceptGiftGenerousAudioFile; }
                if (messageType == Race.MessageType.CaughtSpy) { audioResponseList = raceMessages[Level.races[otherRace].name].CaughtSpyAudioFile; }
                if (messageType == Race.MessageType.CounterOfferMade) { audioResponseList = raceMessages[Level.races[otherRace].name].CounterOfferMadeAudioFile; }
                if (messageType == Race.MessageType.DealCancelledAngry) { audioResponseList = raceMessages[Level.races[otherRace].name].DealCancelledAngryAudioFile; }
                if (messageType == Race.MessageType.DealCancelledHappy) { audioResponseList = raceMessages[Level.races[otherRace].name].DealCancelledHappyAudioFile; }
                if (messageType == Race.MessageType.DealCancelledNeutral) { audioResponseList = raceMessages[Level.races[otherRace].name].DealCancelledNeutralAudioFile; }
                if (messageType == Race.MessageType.DiplomatBusyAngry) { audioResponseList = raceMessages[Level.races[otherRace].name].DiplomatBusyAngryAudioFile; }
                if (messageType == Race.MessageType.DiplomatBusyNeutral) { audioResponseList = raceMessages[Level.races[otherRace].name].DiplomatBusyNeutralAudioFile; }
                if (messageType == Race.MessageType.DiplomatBusyWar) { audioResponseList = raceMessages[Level.races[otherRace].name].DiplomatBusyWarAudioFile; }
                if (messageType == Race.MessageType.FirstContactAmbassadorShip) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactAmbassadorShipAudioFile; }
                if (messageType == Race.MessageType.FirstContactColonyShip) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactColonyShipAudioFile; }
                if (messageType == Race.MessageType.FirstContactCombatShip) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactCombatShipAudioFile; }
                if (messageType == Race.MessageType.FirstContactMissile) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactMissileAudioFile; }
                if (messageType == Race.MessageType.FirstContactPlanetInRange) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactPlanetInRangeAudioFile; }
                if (messageType == Race.MessageType.FirstContactScoutShip) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactScoutShipAudioFile; }
                if (messageType == Race.MessageType.FirstContactWormhole) { audioResponseList = raceMessages[Level.races[otherRace].name].FirstContactWormholeAudioFile; }
                if (messageType == Race.MessageType.GreetingFriendly) { audioResponseList = raceMessages[Level.races[otherRace].name].GreetingFriendlyAudioFile; }
                if (messageType == Race.MessageType.GreetingHostile) { audioResponseList = raceMessages[Level.races[otherRace].name].GreetingHostileAudioFile; }
                if (messageType == Race.MessageType.GreetingNeutral) { audioResponseList = raceMessages[Level.races[otherRace].name].GreetingNeutralAudioFile; }
                if (messageType == Race.MessageType.OffendedByDeal) { audioResponseList = raceMessages[Level.races[otherRace].name].OffendedByDealAudioFile; }
                if (messageType == Race.MessageType.RejectDealFairPositive) { audioResponseList = raceMessages[Level.races[otherRace].name].RejectDealFairPositiveAudioFile; }
                if (messageType == Race.MessageType.RejectDealNeutral) { audioResponseList = raceMessages[Level.races[otherRace].name].RejectDealNeutralAudioFile; }
                if (messageType == Race.MessageType.TheirDealIsRejectedHostile) { audioResponseList = raceMessages[Level.races[otherRace].name].TheirDealIsRejectedHostileAudioFile; }
                if (messageType == Race.MessageType.TheirDealIsRejectedNeutral) { audioResponseList = raceMessages[Level.races[otherRace].name].TheirDealIsRejectedNeutralAudioFile; }
                if (messageType == Race.MessageType.TheirDealIsRejectedPositive) { audioResponseList = raceMessages[Level.races[otherRace].name].TheirDealIsRejectedPositiveAudioFile; }
                if (messageType == Race.MessageType.WiseDecision) { audioResponseList = raceMessages[Level.races[otherRace].name].WiseDecisionAudioFile; }

                Speech.Stop();
                Speech.PlayFile(audioResponseList[selector]);
            }

            return responseMessage;
        }

        private static string ProcessResponseMessage(string responseMessage, int speakerRace, int enemyRace)
        {
            string edits = responseMessage;

            edits = edits.Replace("%ownrace%", Level.races[enemyRace].properName) ?? "";
            edits = edits.Replace("%ownracedemonym%", Level.races[enemyRace].demonym);
            edits = edits.Replace("%ownnamedemonym%", Level.races[enemyRace].demonym);
            edits = edits.Replace("%ownracedemonymplural%", Level.races[enemyRace].demonymplural);

            if (edits.Contains("%latestweapontech%"))
            {
                Weapon bestWeapon = Weapon.Fetch("Best Weapon", Level.races[speakerRace], Ship.ShipClass.Structure);
                edits = edits.Replace("%latestweapontech%", bestWeapon.name);
            }

            return edits;
        }

        internal void StopSpying(int raceOfThreatener, int turns)
        {
            for (int l = 0; l < Level.galaxy.stars.Count; l++)
            {
                for (int m = 0; m < Level.galaxy.stars[l].planets.Count; m++)
                {
                    Planet planet = Level.galaxy.stars[l].planets[m];
                    if (planet.exists && planet.colonies.Count > 0 && planet.owner == raceOfThreatener)
                    {
                        planet.spyMissionActive[number] = Spying.SpyMission.missions[0];
                    }
                }
            }

            spyMissionLock[raceOfThreatener] = turns;
        }

        public void ExecuteSpyingAI()
        {
            for (int l = 0; l < Level.galaxy.stars.Count; l++)
            {
                for (int m = 0; m < Level.galaxy.stars[l].planets.Count; m++)
                {
                    Planet planet = Level.galaxy.stars[l].planets[m];
                    if (planet.exists && planet.colonies.Count > 0 && planet.owner != number)
                    {
                        if (Level.races[number].spyMissionLock[planet.owner] > 0)
                        {
                            Level.races[number].spyMissionLock[planet.owner] -= 1;
                        }
                        else
                        {
                            if (planet.spiesInstalled[number].Count > 0)
                            {
                                if (planet.spyMissionActive[number] == Spying.SpyMission.missions[0]) //None, assign a mission.
                                {
                                    List<Spying.SpyMission> possibleMissions = new List<Spying.SpyMission>();

                                    for (int o = 0; o < Spying.SpyMission.missions.Count; o++)
                                    {
                                        bool possible = Spying.SpyMission.IsMissionPossible(Spying.SpyMission.missions[o], planet, number);

                                        if (possible)
                                        {
                                            possibleMissions.Add(Spying.SpyMission.missions[o]);
                                        }
                                    }

                                    if (possibleMissions.Count > 0)
                                    {
                                        planet.spyMissionActive[number] = possibleMissions[Shared.random.Next(0, possibleMissions.Count)];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal void DeclareSystemOffLimits(int starClaim)
        {
            for (int i = 0; i < Level.fleets.Count; i++)
            {
                if (Level.fleets[i].owner == number && Level.fleets[i].moving && Level.fleets[i].destinationStar == starClaim)
                {
                    for (int j = 0; j < Level.fleets[i].ships.Count; j++)
                    {
                        if (Level.fleets[i].ships[j].coloniseOnArrival)
                        {
                            Level.fleets[i].ships[j].coloniseOnArrival = false;
                        }
                    }
                }
            }
        }
    }
}
