/*
 * Runs espionage: creating spies, holding the fixed catalogue of mission types, and resolving one
 * mission attempt against a planet. GenerateSpy builds a Spy for a race. A caller picks a
 * SpyMission from the static missions list, which Initialise fills and Icon triggers lazily, and
 * can check IsMissionPossible and SimulateSuccessChance before calling Execute. Execute rolls
 * Success, Fail or Caught from a chance clamped to 0–100: the mission's base chance plus the spy's
 * offense minus the planet's defense. A success then goes to a private Execute* effect method, and
 * several of those pick a sub-effect with further draws from Shared.random. Game state is read and
 * changed through the global Level tables, and popups appear only for the local player's spies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    public static class Spying
    {
        /// <summary>
        /// One agent belonging to a race. Its infiltration rating feeds the offense part of every
        /// mission roll.
        /// </summary>
        [Serializable]
        public class Spy
        {
            public string name;

            /// <summary>
            /// Set from the spyValue passed to the constructor. GenerateSpy draws that value from
            /// the owning race's start proficiency range.
            /// </summary>
            public int baseSpyValue;

            /// <summary>
            /// Builds up through successful Hide missions. ExecuteMakeContacts caps it at 100, and
            /// CalculateSpyOffenseRating adds a fifth of it to the roll, so 100 gives +20.
            /// </summary>
            public int infiltrationRating;

            /// <summary>
            /// Index into Level.races. It selects the race's bonuses, its spy list in
            /// planet.spiesInstalled and its satellite slot in planet.spySatelliteInOrbit.
            /// </summary>
            public int owner;

            public int successfulMissions;

            public int colonyIn;

            /// <summary>
            /// Leaves every field at its default. It is private, so outside code has to supply a
            /// value and an owner through the public constructor.
            /// </summary>
            private Spy()
            {
            }

            /// <summary>
            /// Starts the spy with a fixed display name and zero infiltration and mission count.
            /// GenerateSpy overwrites infiltrationRating right after calling this.
            /// </summary>
            public Spy(int spyValue, int raceID)
            {
                name = "Spy";
                baseSpyValue = spyValue;
                infiltrationRating = 0;
                owner = raceID;
                successfulMissions = 0;
            }
        }

        /// <summary>
        /// Describes one kind of mission: its text, base success chance, cost and turn count. It
        /// also holds the rules that resolve an attempt of that kind against a planet and apply the
        /// result.
        /// </summary>
        [Serializable]
        public class SpyMission
        {
            /// <summary>
            /// Execute dispatches on this value. Hide always succeeds and only raises infiltration.
            /// The other values lead to their own Execute* effects.
            /// </summary>
            public enum MissionType
            {
                Hide,
                HackComputers,
                SabotageComputers,
                Terrorism,
                InciteCivilUnrest,
                AssassinateLeader
            }

            /// <summary>
            /// Fail has no effect. Caught kills the spy and queues a diplomacy event. Success
            /// applies the mission's effect.
            /// </summary>
            public enum MissionOutcome
            {
                Success,
                Fail,
                Caught
            }

            public string name;

            public string description;

            /// <summary>
            /// Chooses the icon, the hack bonus in both rating methods, and the branch Execute
            /// takes on success.
            /// </summary>
            public SpyMission.MissionType type;

            /// <summary>
            /// The starting point of the success chance, before offense is added and defense
            /// subtracted. The catalogue uses values from 0 to 50.
            /// </summary>
            public int baseChance;

            public int cost;

            public int turns;

            /// <summary>
            /// Shared by every mission and keyed by type. It stays null until Initialise runs,
            /// which Icon checks for.
            /// </summary>
            [NonSerialized]
            private static Dictionary<SpyMission.MissionType, Texture2D> icons;

            /// <summary>
            /// The mission catalogue, rebuilt from scratch each time Initialise runs. It is null
            /// before the first call.
            /// </summary>
            [NonSerialized]
            public static List<SpyMission> missions;

            /// <summary>
            /// Leaves all fields at their defaults. It is private, so missions are only created
            /// through the full constructor, as Initialise does.
            /// </summary>
            private SpyMission()
            {
            }

            /// <summary>
            /// Rebuilds both static tables: one icon per MissionType, then six catalogue entries in
            /// enum order. Calling it again replaces the existing dictionary and list rather than
            /// adding to them, so duplicate keys never reach icons.Add.
            /// </summary>
            public static void Initialise()
            {
                icons = new Dictionary<SpyMission.MissionType, Texture2D>();
                // The texture path depends on GameOptions.UIName, so the UI name has to be set
                // before this runs.
                Texture2D texture2D = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Spy Mission Default Icon.png");
                Texture2D texture2D2 = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Spy Mission Default Icon.png");
                Texture2D texture2D3 = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Spy Mission Default Icon.png");
                Texture2D texture2D4 = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Spy Mission Default Icon.png");
                Texture2D texture2D5 = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Spy Mission Default Icon.png");
                Texture2D texture2D6 = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Spy Mission Default Icon.png");
                icons.Add(SpyMission.MissionType.Hide, texture2D);
                icons.Add(SpyMission.MissionType.HackComputers, texture2D2);
                icons.Add(SpyMission.MissionType.SabotageComputers, texture2D3);
                icons.Add(SpyMission.MissionType.Terrorism, texture2D4);
                icons.Add(SpyMission.MissionType.InciteCivilUnrest, texture2D5);
                icons.Add(SpyMission.MissionType.AssassinateLeader, texture2D6);
                // Constructor argument order is name, description, baseChance, type, cost, turns.
                // For example, Espionage has base chance 20, cost 2 and 20 turns.
                missions = new List<SpyMission>();
                // Hide is the only mission that costs nothing. Its base chance of 50 never
                // matters, because RollOutcome returns Success for Hide before comparing the roll.
                missions.Add(new SpyMission("Hide", "Infiltrate the planet and lay low awaiting further orders, giving all of your spies on the planet +1 infiltration rating each turn. This is the default mission and doesn't cost anything.", 50, SpyMission.MissionType.Hide, 0, 40));
                missions.Add(new SpyMission("Espionage", "Hack the planet's computer systems to steal 5% of the planet's research output. Spies will attempt to steal enemy maps or even complete technologies once every 20 turns.", 20, SpyMission.MissionType.HackComputers, 2, 20));
                missions.Add(new SpyMission("Sabotage", "Plant viruses in the planet's computer systems, disrupting security coverage for up to 8,000 citizens. Spies will attempt to use the virus to shut down the planet's research labs, farms, and factories or ore refineries every 20 turns.", 30, SpyMission.MissionType.SabotageComputers, 1, 20));
                missions.Add(new SpyMission("Terrorism", "Conduct acts of terrorism across the planet, killing 50 population per turn. Spies will attempt to blow up cities, buildings, infrastructure, starbases, and ships in orbit once every 20 turns.", 50, SpyMission.MissionType.Terrorism, 1, 20));
                missions.Add(new SpyMission("Rebellion", "Incite civil unrest among the population, reducing planetary morale by -40%. Spies will attempt to organise a riot that will cost the enemy money or permanently reduce morale once every 30 turns.", 30, SpyMission.MissionType.InciteCivilUnrest, 2, 20));
                // The %planetleader% token is stored literally in the description. With a base
                // chance of 0, only offense above defense gives this mission any chance of
                // success.
                missions.Add(new SpyMission("Assassination", "Attempt to assassinate %planetleader% currently stationed on this planet. An attempt will be made every 20 turns until the spy is successful or is caught.", 0, SpyMission.MissionType.AssassinateLeader, 2, 20));
            }

            /// <summary>
            /// Lazily builds the static tables the first time any mission's icon is requested. All
            /// the success popups call this for their image, so they work even if Initialise was
            /// never called directly.
            /// </summary>
            public Texture2D Icon()
            {
                if (icons == null)
                {
                    Initialise();
                }
                // Every MissionType value is added in Initialise, so this lookup finds a texture
                // for any type.
                return icons[type];
            }

            public SpyMission(string missionName, string missionDescription, int missionBaseChance, SpyMission.MissionType missionType, int costInMoney, int turnsToComplete)
            {
                name = missionName;
                description = missionDescription;
                baseChance = missionBaseChance;
                type = missionType;
                cost = costInMoney;
                turns = turnsToComplete;
            }

            /// <summary>
            /// Computes the clamped chance, draws a roll from 0 to 100 inclusive, and then makes a
            /// separate capture roll. For example, base 20 + offense 20 − defense 25 gives 15, so
            /// rolls 0–14 (15 of 101 values) succeed. A success is then caught 10% of the time, and
            /// a failure 25% of the time.
            /// </summary>
            public SpyMission.MissionOutcome RollOutcome(Spying.Spy spy, Planet planet, Random random)
            {
                int defense = CalculateSpyDefenseRating(planet);
                int offense = CalculateSpyOffenseRating(spy, planet);
                int chance = baseChance + offense - defense;
                // Clamping keeps the chance in 0–100. A chance of 0 never succeeds, and 100 still
                // fails on a roll of exactly 100.
                chance = Math.Min(chance, 100);
                chance = Math.Max(chance, 0);
                // The roll is drawn before the Hide check, so Hide missions also use up a value
                // from the random sequence.
                int roll = random.Next(0, 101);
                if (type == SpyMission.MissionType.Hide)
                {
                    return SpyMission.MissionOutcome.Success;
                }
                if (roll < chance)
                {
                    int captureChance = 10;
                    int captureRoll = random.Next(0, 100);
                    if (captureRoll < captureChance)
                    {
                        return SpyMission.MissionOutcome.Caught;
                    }
                    return SpyMission.MissionOutcome.Success;
                }
                else
                {
                    // The atomiser implant on the spy's race turns every failed attempt into a
                    // plain Fail, so a failing spy is never captured.
                    if (Level.races[spy.owner].enableAtomiserImplant)
                    {
                        return SpyMission.MissionOutcome.Fail;
                    }

                    int captureChance = 25;
                    int captureRoll = random.Next(0, 100);
                    if (captureRoll < captureChance)
                    {
                        return SpyMission.MissionOutcome.Caught;
                    }
                    return SpyMission.MissionOutcome.Fail;
                }

            }

            /// <summary>
            /// Sums the target planet's resistance: a fifth of its security, its owner race's spy
            /// roll bonus, the planet's own spyDefense, 10 more against hacking when the owner has
            /// enableSpyMissions, and the leader's spyDefense stat. For example, security 60, race
            /// bonus 5 and spyDefense 3 with no leader gives 12 + 5 + 3 = 20.
            /// </summary>
            private int CalculateSpyDefenseRating(Planet planet)
            {
                int rating = 0;
                rating += planet.security / 5;
                // planet.owner is used as an index into Level.races, so this expects an owned
                // planet. IsMissionPossible requires owner ≥ 0.
                rating += Level.races[planet.owner].spyRollBonusTotal;
                rating += planet.spyDefense;
                if (Level.races[planet.owner].enableSpyMissions && type == SpyMission.MissionType.HackComputers)
                {
                    rating += 10;
                }
                if (planet.leader != null)
                {
                    // The leader's stat is cast to int, so any fractional part is dropped.
                    rating += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.spyDefense);
                }
                return rating;
            }

            /// <summary>
            /// Sums the spy's attack strength: a fifth of its infiltration, the owner race's spy
            /// roll bonus, 10 when hacking with enableSpyMissions, a bonus per fellow spy, and the
            /// passive strengths of the owner's spy satellite modules. For example, infiltration 50
            /// with two other spies gives 10 + 5 + 5 = 20 before the race and satellite bonuses.
            /// </summary>
            private int CalculateSpyOffenseRating(Spying.Spy spy, Planet planet)
            {
                int rating = 0;
                rating += spy.infiltrationRating / 5;
                rating += Level.races[spy.owner].spyRollBonusTotal;
                if (Level.races[spy.owner].enableSpyMissions && type == SpyMission.MissionType.HackComputers)
                {
                    rating += 10;
                }
                // planet.spiesInstalled[spy.owner] must exist for the spy's race. The loop skips
                // only this exact spy object.
                for (int i = 0; i < planet.spiesInstalled[spy.owner].Count; i++)
                {
                    Spying.Spy spy2 = planet.spiesInstalled[spy.owner][i];
                    if (spy2 != spy)
                    {
                        // Each other spy adds the executing spy's own infiltration rating divided
                        // by 10. A spy with infiltration 0 therefore gains nothing here, however
                        // many spies are present.
                        rating += spy.infiltrationRating / 10;
                    }
                }
                // The length check makes sure the per-race satellite array covers every race
                // before it is indexed by spy.owner. A null array or a null entry simply adds
                // nothing.
                if (planet.spySatelliteInOrbit != null && planet.spySatelliteInOrbit.Length >= Level.races.Count && planet.spySatelliteInOrbit[spy.owner] != null)
                {
                    for (int j = 0; j < planet.spySatelliteInOrbit[spy.owner].modules.Count; j++)
                    {
                        for (int k = 0; k < planet.spySatelliteInOrbit[spy.owner].modules[j].passiveEffect.Count; k++)
                        {
                            // Adds the strength of every passive effect on every module, whatever
                            // kind of effect it is. Each value is truncated to int.
                            rating += (int)planet.spySatelliteInOrbit[spy.owner].modules[j].effectStrengthPassive[k];
                        }
                    }
                }
                return rating;
            }

            /// <summary>
            /// Resolves one attempt end to end: rolls the outcome, then either does nothing,
            /// handles a capture, or routes a success to an effect method by mission type. One
            /// extra uniform draw, roll, is shared by the Terrorism and HackComputers branches to
            /// pick their sub-effect.
            /// </summary>
            public void Execute(Planet planet, Spying.Spy spy)
            {
                SpyMission.MissionOutcome missionOutcome = RollOutcome(spy, planet, Shared.random);
                if (missionOutcome == SpyMission.MissionOutcome.Fail)
                {
                    // Nothing
                }
                else if (missionOutcome == SpyMission.MissionOutcome.Caught)
                {
                    // The event names the spy's race as raceTarget and the planet owner as
                    // raceOrigin. It is queued for later handling rather than applied here.
                    Diplomacy.Event @event = new Diplomacy.Event();
                    @event.raceTarget = spy.owner;
                    @event.raceOrigin = planet.owner;
                    @event.spyCaught = true;
                    @event.spyCaughtPlanet = planet;
                    Level.diplomacyQueue.Add(@event);
                    // The spy is removed only after the event is queued, so the event already has
                    // the owner and planet it needs.
                    planet.SpyKill(spy);
                }
                else if (missionOutcome == SpyMission.MissionOutcome.Success)
                {
                    // Drawn for every success, even for mission types that do not use it.
                    double roll = Shared.random.NextDouble();
                    if (type == SpyMission.MissionType.AssassinateLeader)
                    {
                        ExecuteAssassinateLeader(planet, spy);
                    }
                    else if (type == SpyMission.MissionType.Hide)
                    {
                        ExecuteMakeContacts(planet, spy);
                    }
                    else
                    {
                        // A successful InciteCivilUnrest applies its effect and returns here.
                        if (type == SpyMission.MissionType.InciteCivilUnrest)
                        {
                            ExecuteInciteCivilUnrest(planet, spy);
                            return;
                        }
                        // Terrorism splits the roll into a city bombing (below 0.4, 40%), a ship
                        // sabotage (0.4 to below 0.6, 20%) and a starbase attack (the remaining
                        // 40%).
                        if (type == SpyMission.MissionType.Terrorism)
                        {
                            if (roll < 0.4)
                            {
                                ExecuteSabotageCity(planet, spy);
                            }
                            else if (roll < 0.6)
                            {
                                ExecuteSabotageShipInOrbit(planet, spy);
                            }
                            else
                            {
                                ExecuteSabotageStarbase(planet, spy);
                            }
                        }
                        else if (type == SpyMission.MissionType.SabotageComputers)
                        {
                            ExecuteSabotageComputers(planet, spy);
                        }
                        else if (type == SpyMission.MissionType.HackComputers)
                        {
                            // Stolen maps are only an option while the spy's race has not fully
                            // explored the planet. Once exploration reaches 1, the choice is 50/50
                            // between money and research. Before that, it is 30% money, 30%
                            // research and 40% maps.
                            if (planet.explorationPercentage[spy.owner] >= 1f)
                            {
                                if (roll < 0.5)
                                {
                                    ExecuteStealMoney(planet, spy);
                                    return;
                                }
                                ExecuteStealResearch(planet, spy);
                                return;
                            }
                            else
                            {
                                if (roll < 0.3)
                                {
                                    ExecuteStealMoney(planet, spy);
                                    return;
                                }
                                if (roll < 0.6)
                                {
                                    ExecuteStealResearch(planet, spy);
                                    return;
                                }
                                ExecuteStealMap(planet, spy);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// With no leader present, the mission only reports that the target left, and nothing
            /// changes. Otherwise the owner race is told of the assassination, the leader is
            /// cleared and morale drops by 50, floored at 0. For example, morale 30 becomes 0.
            /// </summary>
            private void ExecuteAssassinateLeader(Planet planet, Spying.Spy spy)
            {
                if (planet.leader == null)
                {
                    // Popups are shown only when a taskbar exists and the spy belongs to the local
                    // player. AI spies' missions take effect without any message.
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " attempted to assassinate the legendary leader in charge of the planet, but he was tranferred off the planet before the plan could be enacted.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                        return;
                    }
                }
                else
                {
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo2 = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo2.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo2.AddTitle("Spy Mission Successful!", 16f, true);
                        // The popup is built before planet.leader is cleared, because the text
                        // reads the leader's name.
                        popupInfo2.AddText("Your spy on " + planet.name + " has successfully assassinated " + planet.leader.name + ", eliminating his influence on the planet. Morale on the planet has dropped by 50% as the people mourn their leader's loss.", 12f, true, 0.2f, 0.8f);
                        popupInfo2.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo2);
                    }
                    // The leader object is passed to the owner race before the planet drops its
                    // reference, which is why this comes before the null assignment.
                    Level.races[planet.owner].AssassinateLeader(planet.leader);
                    planet.leader = null;
                    planet.morale -= 50;
                    if (planet.morale < 0)
                    {
                        planet.morale = 0;
                    }
                }
            }

            /// <summary>
            /// Looks for a stationary fleet at the planet's star and destroys one random ship from
            /// it. A captain's survival is reported according to whether any of the ship's modules
            /// has the CaptainSurvival passive. If no such fleet exists, only a message is shown.
            /// </summary>
            private void ExecuteSabotageShipInOrbit(Planet planet, Spying.Spy spy)
            {
                Ship ship = null;
                Fleet fleet = null;
                // Each matching fleet overwrites the previous choice, so the last stationary fleet
                // in Level.fleets at this star is used. A fleet counts as present when its
                // startStar equals the planet's star number and it is not moving.
                for (int i = 0; i < Level.fleets.Count; i++)
                {
                    if (Level.fleets[i].startStar == planet.parentStar.starNumber && !Level.fleets[i].moving)
                    {
                        fleet = Level.fleets[i];
                        ship = Level.fleets[i].ships[Shared.random.Next(0, Level.fleets[i].ships.Count)];
                    }
                }
                if (ship == null)
                {
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " attempted to gain access to a ship in orbit in order to overload its engines and destroy it. Unfortunately, there were no ships in orbit when the plan was scheduled to be enacted.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                        return;
                    }
                }
                else
                {
                    string captainFate = "";
                    if (ship.captain != null)
                    {
                        bool survivalPod = false;
                        // Modules and stats are refreshed first so that the module list checked
                        // for a survival pod reflects the ship's current fit.
                        ship.UpdateModulesAndWeaponsAttached();
                        ship.UpdateStats();
                        for (int j = 0; j < ship.modules.Count; j++)
                        {
                            if (ship.modules[j].passiveEffect.Contains(Module.PassiveEffect.CaptainSurvival))
                            {
                                survivalPod = true;
                            }
                        }
                        if (survivalPod)
                        {
                            captainFate = " \n Legendary commander " + ship.captain.name + " ejected in a Survival Pod and was not killed in the explosion.";
                        }
                        else
                        {
                            captainFate = " \n Legendary commander " + ship.captain.name + " was killed in the explosion.";
                        }
                    }
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo2 = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo2.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo2.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo2.AddText("Your spy on " + planet.name + " successfully planted a virus in the computer of the " + ship.name + " in orbit of the planet, overloading the ship's engines and causing it to explode. " + captainFate, 12f, true, 0.2f, 0.8f);
                        popupInfo2.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo2);
                    }
                    // The popup text reads ship.name before the ship is removed. MergeFleets then
                    // runs over the fleets in Level.fleets after one of them has lost a ship.
                    fleet.RemoveShip(ship);
                    Level.MergeFleets();
                }
            }

            /// <summary>
            /// Picks one riot result with weighted odds and applies it. The weights are about 35%
            /// result 1 (message only), 30% result 2 (population cut to 80%), 15% result 3
            /// (security −10), 14% result 5 (morale −10) and 6% result 4 (morale +10). Some results
            /// are redrawn when the planet's permanent bonuses are already at a limit.
            /// </summary>
            private void ExecuteInciteCivilUnrest(Planet planet, Spying.Spy spy)
            {
                int outcome = 0;
                bool accepted = false;
                // The loop always ends, because results 1 and 2 are never rejected. Each pass
                // draws a fresh roll, plus an extra coin flip when one of the soft limits applies.
                while (!accepted)
                {
                    accepted = true;
                    double roll = Shared.random.NextDouble();
                    if (roll < 0.34999999403953552)
                    {
                        outcome = 1;
                    }
                    else if (roll < 0.64999997615814209)
                    {
                        outcome = 2;
                    }
                    else if (roll < 0.800000011920929)
                    {
                        outcome = 3;
                    }
                    else if (roll < 0.93999999761581421)
                    {
                        outcome = 5;
                    }
                    else
                    {
                        outcome = 4;
                    }
                    // The morale-raising result is always redrawn once permanentBonusMorale has
                    // reached 20, so it cannot push the bonus past 20 + 10.
                    if (outcome == 4 && planet.permanentBonusMorale >= 20)
                    {
                        accepted = false;
                    }
                    // At morale −40 or below, a morale penalty is redrawn half the time. It still
                    // lands the other half, so the penalty can go below −40.
                    if (outcome == 5 && planet.permanentBonusMorale <= -40 && Shared.random.NextDouble() > 0.5)
                    {
                        accepted = false;
                    }
                    // Same soft limit as for morale, applied to permanentBonusSecurity and the
                    // security penalty.
                    if (outcome == 3 && planet.permanentBonusSecurity <= -40 && Shared.random.NextDouble() > 0.5)
                    {
                        accepted = false;
                    }
                }
                if (outcome == 1)
                {
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OpenPlanet);
                        popupInfo.openPlanet = planet;
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has incited a riot in one of the cities. The planet's government decided to ignore the riots and several buildings were destroyed in the ensuing violence, costing the planet's government 250 BC in damages.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        popupInfo.AddLeftButton("Open Planet", DialogResult.CONFIRM);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
                else if (outcome == 2)
                {
                    // Float multiply then truncate. For example, 1,234 stored population becomes
                    // (int)987.2 = 987.
                    planet.populationStored = (int)((float)planet.populationStored * 0.8f);
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OpenPlanet);
                        popupInfo.openPlanet = planet;
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has incited a riot in one of the cities. The planet's government decided to ignore the riots and 20% of the planet's population were killed in the ensuing violence.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        popupInfo.AddLeftButton("Open Planet", DialogResult.CONFIRM);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
                else if (outcome == 3)
                {
                    planet.permanentBonusSecurity -= 10;
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OpenPlanet);
                        popupInfo.openPlanet = planet;
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has incited a riot in one of the cities. The planet's government confiscated weapons from its citizens to limit the scale of the disturbance, reducing the planet's security rating permanently by -10. All permanent planetary bonuses and penalties are eliminated when a planet is conquered.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        popupInfo.AddLeftButton("Open Planet", DialogResult.CONFIRM);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
                // Results 4 and 5 are checked with separate ifs rather than else-if, but outcome
                // holds a single value, so at most one branch runs.
                if (outcome == 4)
                {
                    planet.permanentBonusMorale += 10;
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OpenPlanet);
                        popupInfo.openPlanet = planet;
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has incited a riot in one of the cities. The planet's government unfortunately spent 500 BC and 5,000 metal on a regeneration project in the city to end the disturbance, increasing morale on the planet permanently by +10. All permanent planetary bonuses and penalties are eliminated when a planet is conquered.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        popupInfo.AddLeftButton("Open Planet", DialogResult.CONFIRM);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
                if (outcome == 5)
                {
                    planet.permanentBonusMorale -= 10;
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.OpenPlanet);
                        popupInfo.openPlanet = planet;
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has incited a riot in one of the cities. The planet's government declared martial law in the offending city, decreasing planetary morale permanently by -10. All permanent planetary bonuses and penalties are eliminated when a planet is conquered.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        popupInfo.AddLeftButton("Open Planet", DialogResult.CONFIRM);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
            }

            /// <summary>
            /// Runs under a lock on ShipYardScreen.instance. It chooses index 1 (bomb the shipyard
            /// square and destroy the first queued ship), index 2 (destroy the first queued ship
            /// only) or index 3 (no effect and no popup), then applies that choice.
            /// </summary>
            private void ExecuteSabotageStarbase(Planet planet, Spying.Spy spy)
            {
                lock (ShipYardScreen.instance)
                {
                    Weapon weapon = Weapon.pool["Destroy Building"];
                    int index = 0;
                    double roll = Shared.random.NextDouble();
                    // Before the checks below, index 1 is picked 30% of the time and index 2
                    // otherwise.
                    if (roll < 0.30000001192092896)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = 2;
                    }
                    // Without a shipyard record for the owner at this star, nothing can be
                    // attacked, so the attempt becomes index 3.
                    if (planet.parentStar.shipyardReference[planet.owner] == null)
                    {
                        index = 3;
                    }
                    else
                    {
                        lock (planet.parentStar.shipyardReference[planet.owner].buildQueue)
                        {
                            // An index-2 attempt with an empty build queue is promoted to index 1,
                            // which bombs the shipyard instead of destroying a ship that isn't
                            // there.
                            if (index == 2 && planet.parentStar.shipyardReference[planet.owner].buildQueue.Count == 0)
                            {
                                index = 1;
                            }
                        }
                    }
                    int shipyardSquare = -1;
                    // When several infrastructure entries have a shipyard, the last one's square
                    // is the bombing target.
                    for (int i = 0; i < planet.infrastructure.Count; i++)
                    {
                        if (planet.infrastructure[i].building.hasShipyard)
                        {
                            shipyardSquare = planet.infrastructure[i].sq;
                        }
                    }
                    // Index 1 needs both a shipyard square to bomb and a starbase. Missing either
                    // turns it into index 3.
                    if (shipyardSquare == -1 && index == 1)
                    {
                        index = 3;
                    }
                    else if (!planet.hasStarbase && index == 1)
                    {
                        index = 3;
                    }
                    // A starbase without any shipyard building cancels the attempt outright, even
                    // for index 2.
                    if (planet.hasStarbase && shipyardSquare == -1)
                    {
                        index = 3;
                    }
                    if (index == 1)
                    {
                        // The build queue is locked again so that the count, the name of the first
                        // entry and its destruction stay consistent with each other.
                        lock (planet.parentStar.shipyardReference[planet.owner].buildQueue)
                        {
                            int count = planet.parentStar.shipyardReference[planet.owner].buildQueue.Count;
                            string shipName = "";
                            if (count > 0)
                            {
                                shipName = planet.parentStar.shipyardReference[planet.owner].buildQueue[0].name;
                                planet.parentStar.shipyardReference[planet.owner].DestroyShip(1);
                            }
                            // The bomb uses the pool's "Destroy Building" weapon on the shipyard
                            // square, credited to the spy's race. It is dropped whether or not a
                            // ship was queued.
                            planet.DropBombOnPlanet(weapon, shipyardSquare, spy.owner, true);
                            if (MainUI.taskBar != null && spy.owner == Level.myRace)
                            {
                                MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                                popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                                popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                                if (count > 0)
                                {
                                    popupInfo.AddText("Your spy on " + planet.name + " successfully planted a bomb on the planet's starbase, destroying the entire orbital structure, the ground station, and the " + shipName + " that was under construction.", 12f, true, 0.2f, 0.8f);
                                }
                                else
                                {
                                    popupInfo.AddText("Your spy on " + planet.name + " successfully planted a bomb on the planet's starbase, destroying the entire orbital structure and ground station. No ships were under construction at the time the bomb went off.", 12f, true, 0.2f, 0.8f);
                                }
                                popupInfo.AddRightButton("Close", null);
                                MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                                return;
                            }

                        }
                        return;
                    }
                    if (index == 2)
                    {
                        lock (planet.parentStar.shipyardReference[planet.owner].buildQueue)
                        {
                            // Index 2 only survives the checks above when the queue was found
                            // non-empty, so entry 0 is expected to exist here.
                            string name = planet.parentStar.shipyardReference[planet.owner].buildQueue[0].name;
                            planet.parentStar.shipyardReference[planet.owner].DestroyShip(1);
                            if (MainUI.taskBar != null && spy.owner == Level.myRace)
                            {
                                MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                                popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                                popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                                popupInfo.AddText("Your spy on " + planet.name + " successfully planted a bomb on the planet's starbase, destroying the " + name + " that was in construction.", 12f, true, 0.2f, 0.8f);
                                popupInfo.AddRightButton("Close", null);
                                MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Detonates 2 to 5 copies of the spy race's best frigate bomb, or of the pool's
            /// Nuclear Bomb when Fetch finds none. The bombing is delegated to
            /// planet.AutomaticBombing, and its returned text goes into the popup.
            /// </summary>
            private void ExecuteSabotageCity(Planet planet, Spying.Spy spy)
            {
                Weapon weapon = Weapon.Fetch("Best Bomb", Level.races[spy.owner], Ship.ShipClass.Frigate);
                if (weapon == null)
                {
                    weapon = Weapon.pool["Nuclear Bomb"];
                }
                // Random.Next excludes the upper bound, so the count is 2, 3, 4 or 5.
                int bombCount = Shared.random.Next(2, 6);
                List<Weapon> bombs = new List<Weapon>();
                for (int i = 0; i < bombCount; i++)
                {
                    // Each entry is a separate Clone of the chosen weapon, not the same object
                    // repeated.
                    bombs.Add(weapon.Clone());
                }
                // Draws from 1 to colonies.Count − 1. With exactly one colony, Next(1, 1) returns
                // 1.
                int incapacitate = Shared.random.Next(1, planet.colonies.Count);
                string message = string.Concat(new object[]
                {
                    "Your spy on ",
                    planet.name,
                    " has detonated ",
                    bombCount,
                    " ",
                    weapon.name,
                    "s inside a ",
                    Level.races[planet.owner].demonym,
                    " city. \n "
                });
                // One time in four the spy dies in its own attack. The bombing still goes ahead
                // and the popup mentions the death.
                if (Shared.random.NextDouble() < 0.25)
                {
                    planet.SpyKill(spy);
                    message += " Your spy was killed when the bombs went off.";
                }
                message = message + " \n \n " + planet.AutomaticBombing(bombs, true, true, spy.owner, incapacitate);
                if (MainUI.taskBar != null && spy.owner == Level.myRace)
                {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                    popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                    popupInfo.AddText(message, 12f, true, 0.2f, 0.8f);
                    popupInfo.AddRightButton("Close", null);
                    MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                }
            }

            /// <summary>
            /// Raises the infiltration of every spy the race has on the planet by 50, capped at
            /// 100. For example, 70 becomes 100 and 20 becomes 70. Nothing happens once the
            /// executing spy itself is at 100, even if other spies are lower.
            /// </summary>
            private void ExecuteMakeContacts(Planet planet, Spying.Spy spy)
            {
                if (spy.infiltrationRating < 100)
                {
                    foreach (Spying.Spy current in planet.spiesInstalled[spy.owner])
                    {
                        current.infiltrationRating += 50;
                        if (current.infiltrationRating >= 100)
                        {
                            current.infiltrationRating = 100;
                        }
                    }
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has made contact with subversive groups and individuals on the planet, which will help in any future spy missions. The infiltration ratings of all spies on the planet has risen by 50%.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
            }

            /// <summary>
            /// Either steals a whole technology (a 25% branch, when Diplomacy.TechnologiesForTrade
            /// returns any) or research points toward the spy race's current project. It grants the
            /// technology, or adds the points, and reports the result.
            /// </summary>
            private void ExecuteStealResearch(Planet planet, Spying.Spy spy)
            {
                Technology technology = null;
                int stolenPoints = 0;
                double roll = Shared.random.NextDouble();
                if (roll < 0.25)
                {
                    List<Technology> tradableTechs = new List<Technology>();
                    List<Technology> technologyListTotal = new List<Technology>();
                    tradableTechs = Diplomacy.TechnologiesForTrade(technologyListTotal, spy.owner, planet.owner);
                    if (tradableTechs.Count > 0)
                    {
                        technology = tradableTechs[Shared.random.Next(0, tradableTechs.Count)];
                    }
                }
                // Points are the fallback whenever the roll was 0.25 or higher, or when the
                // technology branch found nothing to take.
                if (roll >= 0.25 || technology == null)
                {
                    if (Level.races[planet.owner].currentResearchProject != null)
                    {
                        // Lower security raises the share: below 75 it is 7.5%, below 50 it is
                        // 10%, below 25 it is 12.5% and below 10 it is 15%. The thresholds are
                        // tested in falling order, so the lowest one passed wins.
                        float stealPercent = 5f;
                        if (planet.security < 75)
                        {
                            stealPercent = 7.5f;
                        }
                        if (planet.security < 50)
                        {
                            stealPercent = 10f;
                        }
                        if (planet.security < 25)
                        {
                            stealPercent = 12.5f;
                        }
                        if (planet.security < 10)
                        {
                            stealPercent = 15f;
                        }
                        // Based on the target's current project cost. For example, a cost of 1,000
                        // at security 40 gives 1,000 / 100 × 10 = 100 points.
                        stolenPoints = (int)(Level.races[planet.owner].currentResearchProject.researchPointCost / 100f * stealPercent);
                    }
                    else if (Level.races[spy.owner].currentResearchProject != null)
                    {
                        float stealPercent = 5f;
                        if (planet.security < 75)
                        {
                            stealPercent = 7.5f;
                        }
                        if (planet.security < 50)
                        {
                            stealPercent = 10f;
                        }
                        if (planet.security < 25)
                        {
                            stealPercent = 12.5f;
                        }
                        if (planet.security < 10)
                        {
                            stealPercent = 15f;
                        }
                        stolenPoints = (int)(Level.races[spy.owner].currentResearchProject.researchPointCost / 100f * stealPercent);
                    }
                }
                if (stolenPoints > 0 && Level.races[spy.owner].currentResearchProject != null)
                {
                    // Caps the haul at what the spy race's project still needs. For example, 100
                    // stolen points with 60 remaining gives 60.
                    int pointsNeeded = Level.races[spy.owner].currentResearchProject.researchPointCost - Level.races[spy.owner].currentResearchProject.researchPoints;
                    stolenPoints = Math.Min(pointsNeeded, stolenPoints);
                }
                if (technology != null)
                {
                    // The technology popup appears only when GrantTechnology returns true.
                    // Otherwise this mission ends without any effect or message.
                    if (Level.races[spy.owner].GrantTechnology(technology.name, spy.owner))
                    {
                        if (MainUI.taskBar != null && spy.owner == Level.myRace)
                        {
                            MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                            popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                            popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                            popupInfo.AddText("Your spy on " + planet.name + " has successfully broken into the " + Level.races[planet.owner].demonym + " scientific computer network and stolen the plans for a new technology: \n " + technology.name + ": " + technology.description, 12f, true, 0.2f, 0.8f);
                            popupInfo.AddRightButton("Close", null);
                            MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                            return;
                        }
                    }
                }
                else if (stolenPoints > 0 && Level.races[spy.owner].currentResearchProject != null)
                {
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText(string.Concat(new object[]
                        {
                            "Your spy on ",
                            planet.name,
                            " has successfully broken into the ",
                            Level.races[planet.owner].demonym,
                            " scientific computer networks and stolen research data, providing ",
                            stolenPoints,
                            " research points toward your ",
                            Level.races[spy.owner].currentResearchProject.name,
                            " project."
                        }), 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                    // The points are added after the popup has been built. The popup shows the
                    // capped amount, which is exactly what is credited here.
                    Level.races[spy.owner].currentResearchProject.researchPoints += stolenPoints;
                }
            }

            /// <summary>
            /// Moves a security-based share of the target race's treasury to the spy's race. Only
            /// the first 5,000 BC count: a treasury of 12,000 at security 30 gives 5,000 × 10% =
            /// 500 BC. A result of 0 produces the empty-treasury message.
            /// </summary>
            private void ExecuteStealMoney(Planet planet, Spying.Spy spy)
            {
                float stealPercent = 5f;
                if (planet.security < 75)
                {
                    stealPercent = 7.5f;
                }
                if (planet.security < 50)
                {
                    stealPercent = 10f;
                }
                if (planet.security < 25)
                {
                    stealPercent = 12.5f;
                }
                if (planet.security < 10)
                {
                    stealPercent = 15f;
                }
                // Math.Min caps the base at 5,000. A negative treasury gives a negative result,
                // which skips the transfer and leads to the empty-treasury branch.
                int stealableMoney = Math.Min(Level.races[planet.owner].spaceMoney, 5000);
                int stolenMoney = (int)(stealableMoney / 100f * stealPercent);
                if (stolenMoney > 0)
                {
                    // The same amount is added to one race and taken from the other, so the total
                    // money between the two is unchanged.
                    Level.races[spy.owner].spaceMoney += stolenMoney;
                    Level.races[planet.owner].spaceMoney -= stolenMoney;
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText(string.Concat(new object[]
                        {
                            "Your spy on ",
                            planet.name,
                            " has successfully broken into the ",
                            Level.races[planet.owner].demonym,
                            " financial network and has stolen ",
                            stolenMoney,
                            " BC from their treasury."
                        }), 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                        return;
                    }
                }
                else if (MainUI.taskBar != null && spy.owner == Level.myRace)
                {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                    popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                    popupInfo.AddText("Your spy on " + planet.name + " has successfully broken into the " + Level.races[planet.owner].demonym + " financial networks. Unfortunately, it looks like the " + Level.races[planet.owner].demonym + " treasury is empty.", 12f, true, 0.2f, 0.8f);
                    popupInfo.AddRightButton("Close", null);
                    MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                }
            }

            /// <summary>
            /// Calls planet.CompleteScoutMission for every index of the planet's map on behalf of
            /// the spy's race, passing null as its second argument.
            /// </summary>
            private void ExecuteStealMap(Planet planet, Spying.Spy spy)
            {
                for (int i = 0; i < planet.map.Length; i++)
                {
                    planet.CompleteScoutMission(i, null, spy.owner);
                }
                if (MainUI.taskBar != null && spy.owner == Level.myRace)
                {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                    popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                    popupInfo.AddText("Your spy on " + planet.name + " has successfully stolen maps of the entire planet, revealing the locations of all hidden infrastructure, roads, and resources on the planet.", 12f, true, 0.2f, 0.8f);
                    popupInfo.AddRightButton("Close", null);
                    MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                }
            }

            /// <summary>
            /// Finds which of farms, factories and research the planet has, then picks one of those
            /// at random and pauses it. Research and factories are paused for 10 turns, farms for
            /// 5. A planet with none of the three ends the mission silently.
            /// </summary>
            private void ExecuteSabotageComputers(Planet planet, Spying.Spy spy)
            {
                int target = 0;
                bool hasFarms = false;
                bool hasResearch = false;
                bool hasFactories = false;
                for (int i = 0; i < planet.infrastructure.Count; i++)
                {
                    // A building counts as a farm if it yields food per hex or per turn, and as a
                    // factory if it yields metal per turn or per ore deposit.
                    if (planet.infrastructure[i].building.foodPerHex > 0 || planet.infrastructure[i].building.foodPerTurn > 0)
                    {
                        hasFarms = true;
                    }
                    if (planet.infrastructure[i].building.metalPerTurn > 0 || planet.infrastructure[i].building.metalPerOreDeposit > 0)
                    {
                        hasFactories = true;
                    }
                }
                // Research is a target only above 10 points per turn, not for any nonzero output.
                if (planet.researchPerTurn > 10f)
                {
                    hasResearch = true;
                }
                if (!hasFarms && !hasResearch && !hasFactories)
                {
                    return;
                }
                bool accepted = false;
                // Each available target gets an equal share of about a third, redrawing until the
                // choice is available. The loop ends because the early return above guarantees at
                // least one target exists.
                while (!accepted)
                {
                    accepted = true;
                    double roll = Shared.random.NextDouble();
                    if (roll < 0.33000001311302185)
                    {
                        target = 1;
                    }
                    else if (roll < 0.6600000262260437)
                    {
                        target = 2;
                    }
                    else
                    {
                        target = 3;
                    }
                    if (target == 1 && !hasFarms)
                    {
                        accepted = false;
                    }
                    if (target == 2 && !hasFactories)
                    {
                        accepted = false;
                    }
                    if (target == 3 && !hasResearch)
                    {
                        accepted = false;
                    }
                }
                if (target == 3)
                {
                    // Each pause counter is set, not added to, so a repeated hit resets it to the
                    // full duration rather than stacking.
                    planet.pauseResearch = 10;
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has successfully used a computer virus to disrupt the " + Level.races[planet.owner].demonym + " scientific computer network, shutting down all research labs on the planet for the next 10 turns.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                        return;
                    }
                }
                else if (target == 2)
                {
                    planet.pauseFactories = 10;
                    planet.pauseFactoryReason = "a virus in the computer systems";
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has successfully used a computer virus to disrupt the " + Level.races[planet.owner].demonym + " industrial control computer network, shutting down all factories and refineries on the planet for the next 10 turns.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                        return;
                    }
                }
                else if (target == 1)
                {
                    planet.pauseFarms = 5;
                    if (MainUI.taskBar != null && spy.owner == Level.myRace)
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                        popupInfo.AddImage(Icon(), 1f, false, new Vector2(0.05f, 0.1f));
                        popupInfo.AddTitle("Spy Mission Successful!", 16f, true);
                        popupInfo.AddText("Your spy on " + planet.name + " has successfully used a computer virus to disrupt the " + Level.races[planet.owner].demonym + " agricultural control computer network, shutting down all food production on the planet for the next 5 turns.", 12f, true, 0.2f, 0.8f);
                        popupInfo.AddRightButton("Close", null);
                        MainUI.taskBar.AddPopup(TaskBar.TaskbarType.SpyMissionSuccess, popupInfo);
                    }
                }
            }

            /// <summary>
            /// Returns the same clamped 0–100 chance RollOutcome compares against, without drawing
            /// any random numbers or weighing capture. For Hide it still returns the computed
            /// figure, even though RollOutcome always succeeds for Hide.
            /// </summary>
            public int SimulateSuccessChance(Spying.Spy spy, Planet planet)
            {
                int defense = CalculateSpyDefenseRating(planet);
                int offense = CalculateSpyOffenseRating(spy, planet);
                int chance = baseChance + offense - defense;
                chance = Math.Min(chance, 100);
                chance = Math.Max(chance, 0);
                return chance;
            }

            /// <summary>
            /// A mission is possible when the planet belongs to another race (owner ≥ 0 and not the
            /// spy's owner) and has at least one colony. Assassination also requires a leader to be
            /// present.
            /// </summary>
            internal static bool IsMissionPossible(SpyMission spyMission, Planet planet, int spyOwner)
            {
                return planet.owner != spyOwner && planet.owner >= 0 && planet.colonies.Count > 0 && (spyMission.type != SpyMission.MissionType.AssassinateLeader || planet.leader != null);
            }
        }

        /// <summary>
        /// Draws the new spy's value from the race's start proficiency range, where the +1 makes
        /// the maximum reachable. It then replaces the constructor's zero infiltration with the
        /// race's start infiltration.
        /// </summary>
        internal static Spying.Spy GenerateSpy(int attackingRace)
        {
            int spyValue = Shared.random.Next(Level.races[attackingRace].spyStartProficiencyMin, Level.races[attackingRace].spyStartProficiencyMax + 1);
            Spying.Spy spy = new Spy(spyValue, attackingRace);
            spy.infiltrationRating = Level.races[attackingRace].spyStartInfiltration;
            return spy;
        }
    }
}
