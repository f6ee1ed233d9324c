/*
 * Part of Planet: resolves an orbital bombing run, turns a non-home planet into ruins, checks
 * build limits, removes spies, nets out metal, strips ownership, and generates and filters surface
 * anomalies. AutomaticBombing counts colonies, shields, buildings and energy, sorts the attackers'
 * weapons into bomb and troop lists, and fires them through DropBombOnPlanet in phases. It then
 * recounts and builds a damage text from the differences. TemporalExpand scatters ruins around
 * each colony, destroys it and then calls Disown, which clears stockpiles, shipyards, trade routes
 * and ownership. Anomaly settles its type first and its text second, and CanBeFound decides per
 * race whether it can be discovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public partial class Planet
    {
        /// <summary>
        /// Overload with no target city; -1 makes the longer overload choose targets itself.
        /// </summary>
        internal string AutomaticBombing(List<Ship> attackers, bool displayResults, bool bypassDefences)
        {
            return AutomaticBombing(attackers, displayResults, bypassDefences, -1);
        }

        /// <summary>
        /// Returns "" when attackers is null or empty. The owner of the first ship is treated as
        /// the attacking side throughout. With a valid specificCity index every usable weapon fires
        /// at that colony's square; any other value, including -1 or an index past the end, uses
        /// the three-phase targeting below.
        /// </summary>
        internal string AutomaticBombing(List<Ship> attackers, bool displayResults, bool bypassDefences, int specificCity)
        {
            if (attackers == null || attackers.Count == 0) return "";
            string txt = ""; // response

            // Snapshot before firing: cons counts all colonies, cban those not owned by the
            // attacker, build their buildings, and aa the colonies with a shield while the planet
            // holds energy. The same counts are taken again after firing to measure the damage.
            int cons = colonies.Count, cban = 0;
            int build = 0;
            int energ = 0, aa = 0;
            bool hadshield = false;
            int attackerOwner = attackers[0].owner;
            for (int i = 0; i < colonies.Count; i++)
            {
                // energyStored is planet-wide, so when it is zero no colony counts as shielded
                // even if it has a shield object.
                if (colonies[i].shield != null && energyStored > 0)
                {
                    aa++;
                    hadshield = true;
                }
                if (colonies[i].owner != attackerOwner) cban++;
                build += colonies[i].BuildingList(false, false).Count;
            }
            energ = energyStored;

            List<Weapon> bombardingOrTroopDrop = new List<Weapon>();
            for (int i = 0; i < attackers.Count; i++)
            {
                for (int j2 = 0; j2 < attackers[i].weapons.Count; j2++)
                {
                    Weapon w = attackers[i].weapons[j2];
                    // A bomb weapon must be usable as a bomb, have ammo or not use ammo, be
                    // enabled and carry no marines of either kind; marine carriers go to
                    // troopDrops instead.
                    if (w.canBeUsedAsBomb && (w.ammo != 0 || !w.hasAmmo) && !w.disabled && w.marines == 0 && w.teleportMarines == 0)
                    {
                        bombardingOrTroopDrop.Add(w);
                    }
                    // Psionic weapons are added to the bomb list when the ship owner's race has
                    // enableConquerMorale; otherwise Remove takes out the entry added just above,
                    // if there is one.
                    if (w.synergiesType == Weapon.WeaponSynergiesType.Psionic) {
                        if (Level.races[attackers[i].owner].enableConquerMorale) {
                            bombardingOrTroopDrop.Add(w);
                        } else {
                            bombardingOrTroopDrop.Remove(w);
                        }
                    }
                }
            }

            List<Weapon> troopDrops = new List<Weapon>();
            for (int i = 0; i < attackers.Count; i++)
            {
                for (int j2 = 0; j2 < attackers[i].weapons.Count; j2++)
                {
                    Weapon w = attackers[i].weapons[j2];
                    // Same ammo and disabled checks as the bomb list, but only weapons carrying
                    // marines or teleport marines qualify.
                    if ((w.ammo != 0 || !w.hasAmmo) && !w.disabled && (w.marines > 0 || w.teleportMarines > 0))
                    {
                        troopDrops.Add(w);
                    }
                }
            }

            // Bomb weapons fire first, then troop weapons, each only if CanFire reports true.
            if (specificCity >= 0 && colonies.Count > specificCity)
            {
                int c = colonies[specificCity].sq;

                for (int i = 0; i < bombardingOrTroopDrop.Count; i++) if (bombardingOrTroopDrop[i].CanFire()) DropBombOnPlanet(bombardingOrTroopDrop[i], c, attackerOwner, bypassDefences);
                for (int i = 0; i < troopDrops.Count; i++) if (troopDrops[i].CanFire()) DropBombOnPlanet(troopDrops[i], c, attackerOwner, bypassDefences);
            }
            else
            {
                // 1. try to kill bombing or teleporting weapon
                for (int i = 0; i < bombardingOrTroopDrop.Count; i++)
                {
                    // Setting j2 to colonies.Count ends the inner loop, so a weapon fires at most
                    // once per phase, at the first colony that qualifies; CanFire is checked again
                    // in every later phase.
                    for (int j2 = 0; j2 < colonies.Count; j2++)
                    {
                        // Phase 1 uses only pure bombs with no ground-combat, troop or population
                        // effect, and aims them at enemy colonies whose shields are powered.
                        if (bombardingOrTroopDrop[i].CanFire() && bombardingOrTroopDrop[i].groundCombatPenalty == 0 && bombardingOrTroopDrop[i].troopKill == 0 && bombardingOrTroopDrop[i].popKill == 0)
                        {
                            if (colonies[j2].owner != attackerOwner && colonies[j2].shield != null && energyStored > 0)
                            {
                                DropBombOnPlanet(bombardingOrTroopDrop[i], colonies[j2].sq, attackerOwner, bypassDefences);
                                j2 = colonies.Count;
                            }
                        }
                    }
                }

                // 2. if no shield, then try to kill defending troops
                for (int i = 0; i < bombardingOrTroopDrop.Count; i++)
                {
                    for (int j2 = 0; j2 < colonies.Count; j2++)
                    {
                        // Phase 2 targets enemy colonies that are unshielded or whose shields lack
                        // energy and that still have ground troops, using only weapons with a
                        // ground-combat, troop or population effect.
                        if (colonies[j2].owner != attackerOwner && (colonies[j2].shield == null || energyStored == 0))
                        {
                            if (colonies[j2].groundCombatTroops > 0)
                            {
                                if (bombardingOrTroopDrop[i].CanFire() && (bombardingOrTroopDrop[i].groundCombatPenalty > 0 || bombardingOrTroopDrop[i].troopKill > 0 || bombardingOrTroopDrop[i].popKill > 0))
                                {
                                    DropBombOnPlanet(bombardingOrTroopDrop[i], colonies[j2].sq, attackerOwner, bypassDefences);
                                    j2 = colonies.Count;
                                }
                            }
                        }
                    }
                }

                // 3. killing defending troops didn't work, try to enemy reduce morale
                if (troopDrops.Count > 0)
                {
                    // When any troop weapons exist, each fires at the first enemy colony without a
                    // powered shield, and the bomb weapons do not fire again in this phase.
                    for (int i = 0; i < troopDrops.Count; i++)
                    {
                        for (int j2 = 0; j2 < colonies.Count; j2++)
                        {
                            if (colonies[j2].owner != attackerOwner && (colonies[j2].shield == null || energyStored == 0))
                            {
                                if (troopDrops[i].CanFire() && colonies[j2].owner != attackerOwner)
                                {
                                    DropBombOnPlanet(troopDrops[i], colonies[j2].sq, attackerOwner, bypassDefences);
                                    j2 = colonies.Count;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // OR 3. killing defending troops didn't work, don't drop troops, just bomb misc.
                    for (int i = 0; i < bombardingOrTroopDrop.Count; i++)
                    {
                        // With no troop weapons, the bombs fire at the first enemy colony,
                        // shielded or not.
                        for (int j2 = 0; j2 < colonies.Count; j2++)
                        {
                            if (colonies[j2].owner != attackerOwner)
                            {
                                if (bombardingOrTroopDrop[i].CanFire())
                                {
                                    DropBombOnPlanet(bombardingOrTroopDrop[i], colonies[j2].sq, attackerOwner, bypassDefences);
                                    j2 = colonies.Count;
                                }
                            }
                        }
                    }
                }

            }

            // ---- post calculate ----

            int conspost = colonies.Count, cbanpost = 0;
            int buildpost = 0;
            int energpost = 0;
            int j3 = 0;
            for (int i = 0; i < colonies.Count; i++)
            {
                if (colonies[i].shield != null && energyStored > 0)
                {
                    j3++;
                }
                if (colonies[i].owner != attackerOwner) cbanpost++;
                buildpost += colonies[i].BuildingList(false, false).Count;
            }
            // After the recount, killedcons counts every colony lost and killedbans subtracts
            // those from the drop in enemy colonies to leave captures: 4 enemy colonies before, 1
            // after and 1 destroyed gives 4 - 1 - 1 = 2 captured. The planet counts as lost when
            // no colonies remain, and as taken when some remain and the planet owner is now the
            // attacker.
            energpost = energyStored;


            // generate string....
            int killedcons = cons - conspost, killedbans = cban - cbanpost - killedcons, killedbuild = build - buildpost, killedenergy = energ - energpost;

            // does planet still exist?
            bool killedplanet = (colonies.Count == 0), taken = (colonies.Count > 0 && owner == attackerOwner);

            // bomb things that died after
            int deide = 0; bool revenant = Level.races[attackerOwner].revenant;

            for (int i = 0; i < attackers.Count; i++)
            {
                // Ships flagged dieOnBombPlanet are removed after the run, whether or not any of
                // their weapons fired.
                if (attackers[i].dieOnBombPlanet)
                {
                    attackers[i].state = Ship.ShipState.Unexist;
                    deide++;
                }
            }

            if (displayResults)
            {
                txt += "Damage Report: \n \n ";

                // j3 - aa is zero when the powered-shield count is unchanged, so the no-damage
                // message needs every count to be unchanged.
                if (killedcons == 0 && killedbans == 0 && killedbuild == 0 && killedenergy == 0 && j3 - aa == 0)
                {
                    txt += "No Damage Detected!";
                }
                else
                {
                    if (killedbuild == 1)
                    {
                        txt += " - " + killedbuild + " building destroyed \n ";
                    }
                    if (killedbuild > 1)
                    {
                        txt += " - " + killedbuild + " buildings destroyed \n ";
                    }
                    if (killedcons == 1)
                    {
                        txt += " - " + killedcons + " city destroyed \n ";
                    }
                    if (killedcons > 1)
                    {
                        txt += " - " + killedcons + " cities destroyed \n ";
                    }
                    if (killedbans == 1)
                    {
                        txt += " - " + killedbans + " city captured \n ";
                    }
                    if (killedbans > 1)
                    {
                        txt += " - " + killedbans + " cities captured \n ";
                    }

                    // When the planet is lost or taken, the energy and shield lines are not
                    // reported.
                    if (killedplanet) txt += " - Planet lost due to bombardment!";
                    else if (taken) txt += " - Planet captured by ground forces!";
                    else
                    {
                        // The loss is shown over the starting store, since energyStored +
                        // killedenergy equals energ: 120 before and 80 after prints 40 / 120. Only
                        // losses above 1 are reported.
                        if (killedenergy > 1)
                        {
                            txt += " - " + killedenergy + " / " + (energyStored + killedenergy) + " energy depleted \n ";
                        }
                        if (hadshield && j3 == aa)
                        {
                            txt += " - All city shields remain operational \n ";
                        }
                        if (hadshield && j3 < aa)
                        {
                            txt += " - " + (aa - j3) + " City Shields went down \n ";
                        }
                    }
                }
                // The self-destruct note depends on the attacking race's revenant flag, not on
                // whether any ship was flagged to die.
                if (revenant)
                {
                    txt += " \n The Revenant ships self-destructed after the bombing run.";
                }
            }

            // UI refresh flags are raised even when displayResults is false.
            MainUI.uiUpdatePlanetEmpire = true;
            MainUI.uiUpdatePlanetLeader = true;
            MainUI.uiUpdateShipCaptains = true;

            return txt;
        }

        /// <summary>
        /// Returns false and changes nothing on a homeworld. Otherwise it clears infrastructure and
        /// roads, replaces each colony with ruins, disowns the planet and records the ruins count
        /// on the parent star.
        /// </summary>
        internal bool TemporalExpand()
        {
            if (Homeworld) return false;

            infrastructure = new List<Infrastructure>();
            roads = new List<Road>();
            int ruinsPlaced = 0;
            // The loop ends only because DestroyColony(0, false) takes colonies out, so index 0 is
            // always the next colony.
            while (colonies.Count > 0)
            {
                // Candidate squares come from Shared.RecursiveHexList around the colony square
                // with 1 as its last argument. List.Remove drops one match per call, so the three
                // calls strip up to three copies of the colony square.
                List<int> list = Shared.RecursiveHexList(colonies[0].sq, numGridsx, numGridsy, 1);

                list.Remove(colonies[0].sq);
                list.Remove(colonies[0].sq);
                list.Remove(colonies[0].sq);

                // Next(1, 4) excludes 4, so each colony yields 1 to 3 ruins; two colonies drawing
                // 2 and 3 place 5 ruins.
                int rand = Shared.random.Next(1, 4);

                for (int i = 0; i < rand; i++)
                {
                    int newSq = list[Shared.random.Next(0, list.Count)];

                    Deposit d = new Deposit(Deposit.DepositType.AncientRuins, newSq, Shared.random, this);
                    placeDeposit(d, "preplaced");
                    ruinsPlaced++;
                    // Scouting is completed for the current owner before Disown resets the owner.
                    // The chosen square is then taken out of the list, up to three copies, so it
                    // cannot be picked again.
                    CompleteScoutMission(newSq, null, owner);
                    list.Remove(newSq);
                    list.Remove(newSq);
                    list.Remove(newSq);
                }

                DestroyColony(0, false);
            }
            Disown();

            // The star special records this planet's number and the ruins count.
            parentStar.special = new Star.Special(Star.Special.SpecialType.AncientRuins, planetNumber, ruinsPlaced, ruinsPlaced);

            return true;
        }

        public enum WarningLight
        {
            Green,
            Amber,
            Red
        }
        //--- functions for the class ---
        internal bool CanBuildMore(Infrastructure inf)
        {
            // Shipyard-type orbitals are refused once the planet has a starbase. One-per-planet
            // buildings are refused when any existing infrastructure has a building of the same
            // name. Everything else is allowed.
            if (inf.building.orbitalType == Building.OrbitalType.Shipyard)
            {
                if (hasStarbase) return false;
            }

            if (inf.building.onePerPlanet)
            {
                for (int i = 0; i < infrastructure.Count; i++)
                {
                    if (infrastructure[i].building.name == inf.building.name)
                    {
                        return false;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Removes the spy from its owner's installed list and, when the planet screen is active
        /// and its hostile window is open, refreshes that window.
        /// </summary>
        internal void SpyKill(Spying.Spy spy)
        {
            spiesInstalled[spy.owner].Remove(spy);

            if (PlanetScreen.instance.IsActive && PlanetScreen.instance.hostileWindow.activated)
            {
                PlanetScreen.instance.hostileWindow.Refresh();
            }
        }

        /// <summary>
        /// Production minus use, plus imports, minus exports, minus the industry tax: 50 - 20 + 10
        /// - 5 - 3 = 32.
        /// </summary>
        public int CalculateNetMetal()
        {
            return metalProduced - metalUsed + metalImported - metalExported - CalculateIndustryTaxed();
        }

        /// <summary>
        /// One static list shared by all planets rather than a per-planet field.
        /// </summary>
        [NonSerialized]
        public static List<Planet> planetAsyncTakeTurnActive = new List<Planet>();

        public enum EnvironmentType
        {
            /// <summary>
            /// INVALID is -1, so the real types start at 0 with Gaia; MapHex uses INVALID for unset
            /// environment and terraform values.
            /// </summary>
            INVALID = -1,
            Gaia,
            Terran,
            Ocean,
            Ice,
            Desert,
            Swamp,
            Arid,
            Tundra,
            Barren,
            Molten,
            Toxic,
            Revenant,
            AsteroidField
        }

        /// <summary>
        /// The economy, shipyard and trade-route teardown runs only when the planet exists, but
        /// aiGovernor, owner and leader are cleared in every case.
        /// </summary>
        internal void Disown()
        {
            if (exists)
            {
                scoutDrones = new List<PlanetScout>();

                energyStored = 0;
                metalStored = 0;
                foodStored = 0;
                populationStored = 0;

                if (infrastructure != null && infrastructure.Count > 0)
                {
                    // Shipyard squares are collected first so that demolition happens after the
                    // foreach over infrastructure has finished; the star then searches for a
                    // shipyard again.
                    List<int> ints = new List<int>();
                    foreach (Infrastructure inf in infrastructure)
                    {
                        Shipyard yard = inf.building.shipyard;

                        if (yard != null || inf.building.orbitalType == Building.OrbitalType.Shipyard)
                        {
                            ints.Add(inf.sq);
                        }
                    }

                    if (ints.Count > 0)
                    {
                        for (int i = 0; i < ints.Count; i++)
                        {
                            DemolishInfrastructureInSquare(ints[i]);
                        }

                        parentStar.FindShipyard();
                    }
                }

                bool remove = false;
                for (int i = 0; i < Level.tradeRoutes.Count; i++)
                {
                    if (Level.galaxy.stars[Level.tradeRoutes[i].starOrigin].planets[Level.tradeRoutes[i].planetOrigin] == this || Level.galaxy.stars[Level.tradeRoutes[i].starDestination].planets[Level.tradeRoutes[i].planetDestination] == this)
                    {
                        // RemoveAt(i--) steps back so the route that shifts into slot i is also
                        // checked. A route matches when either of its endpoint planets is this
                        // one.
                        Level.tradeRoutes.RemoveAt(i--);
                        remove = true;
                    }
                }

                if (remove)
                {
                    // Routes are recomputed only when one was removed, and the system window is
                    // reset if it is showing this planet's star.
                    Level.UpdateAllTradeRoutes();

                    if (GalaxyScreen.instance.systemWindow.activated && GalaxyScreen.instance.systemWindow.star == parentStar)
                    {
                        GalaxyScreen.instance.systemWindow.SetStar(GalaxyScreen.instance.systemWindow.starNumber);
                    }
                }
            }

            aiGovernor = null;
            owner = -99;
            leader = null;
        }

        public enum CanTradeResponse
        {
            CanTrade,
            NotOwnRace,
            OutOfRange,
            SamePlanet
        }

        /// <summary>
        /// A find on one planet square: a type, plus an amount and text set by SetDesc, plus the
        /// flags that CanBeFound checks. Once used is set, CanBeFound rejects it.
        /// </summary>
        [Serializable]
        public class Anomaly
        {
            public enum AnomalyType
            {
                Metal,
                Research,
                Money,
                Colonists,
                SplinterColony,
            }

            public AnomalyType type;
            public int amount;
            public string name;
            public string description;
            public bool requiresColony;
            public bool used;
            public bool subterranean;
            public int sq;
            public bool requiresUncolonised;

            private Anomaly()
            {
            }

            /// <summary>
            /// Random type at a known square. GenerateRandom must run before SetDesc, which
            /// branches on type; rand is used only by SetDesc.
            /// </summary>
            public Anomaly(Planet parentPlanet, bool subterranean, int square, int raceExploring, System.Random rand)
            {
                bool homeworld = parentPlanet.Homeworld;
                this.sq = square;
                this.subterranean = subterranean;
                GenerateRandom(parentPlanet, subterranean, square, raceExploring, homeworld);
                SetDesc(rand);
            }

            /// <summary>
            /// Fixed type with a drawn square: GenerateType sets type and sq using rand, then
            /// SetDesc fills in the amount and text.
            /// </summary>
            public Anomaly(Planet parentPlanet, AnomalyType type, bool subterranean, int raceExploring, System.Random rand)
            {
                bool homeworld = parentPlanet.Homeworld;
                this.subterranean = subterranean;
                GenerateType(parentPlanet, type, subterranean, raceExploring, homeworld, rand);
                SetDesc(rand);
            }

            /// <summary>
            /// Random.Next excludes its upper bound, so amounts are 500-999 colonists, 100-999
            /// metal, 100-249 credits, 100-199 research and 1000-1999 for a splinter colony. The
            /// %planet% token is left in the text unchanged.
            /// </summary>
            void SetDesc(System.Random random)
            {
                if (type == AnomalyType.Colonists)
                {
                    amount = random.Next(500, 1000);//1000
                    name = "Stranded Colonists";
                    description = "You've found " + amount + " colonists who ejected during your original ship's crash-landing and got separated from your empire. They are happy to return to your cities.";
                    // requiresColony means CanBeFound needs the planet to have a colony and to be
                    // owned by the scanning race.
                    requiresColony = true;
                    requiresUncolonised = false;
                }
                else if (type == AnomalyType.Metal)
                {
                    amount = random.Next(100, 1000);//1000
                    name = "Scrap Metal";
                    description = "You've found a cargo pod on the surface of %planet%. The pod contains " + amount + " scrap metal, which you were able to salvage.";
                    requiresColony = true;
                    requiresUncolonised = false;
                }
                else if (type == AnomalyType.Money)
                {
                    amount = random.Next(100, 250);
                    name = "Trade Goods";
                    description = "You've found a cargo pod on the surface of %planet%. The pod contains valuable trade goods, which you were able to auction off to your population for " + amount + " credits.";
                    requiresColony = false;
                    requiresUncolonised = false;
                }
                else if (type == AnomalyType.Research)
                {
                    amount = random.Next(100, 200);
                    name = "A Data Disk";
                    description = "What a find! You've found a data disk on %planet% belonging to one of the ships sent back in time. The database is partially in-tact and will help your scientists with their research";
                    requiresColony = false;
                    requiresUncolonised = false;
                }
                else if (type == AnomalyType.SplinterColony)
                {
                    amount = random.Next(1000, 2000);
                    name = "A Splinter Colony";
                    description = "Incredible! Another ship belonging to your race crash-landed on %planet% years ago and founded a colony. They've agreed to join your empire, giving you a free planet.";
                    requiresColony = false;
                    // A splinter colony can be found only while the planet has no colonies.
                    requiresUncolonised = true;
                }
            }

            /// <summary>
            /// Redraws the type until no rule rejects it. Colonists and splinter colonies need one
            /// of eight habitable planet environments, and colonists also need a homeworld. Every
            /// splinter colony draw is rejected outright, so the loop only ends on Metal, Research,
            /// Money, or Colonists on a habitable homeworld.
            /// </summary>
            void GenerateRandom(Planet parentPlanet, bool subterranean, int square, int raceExploring, bool homeworld)
            {
                bool b = false;

                do
                {
                    b = false;

                    type = Shared.RandomEnum<AnomalyType>();

                    for (int i = 0; i < parentPlanet.anomalies.Count; i++)
                    {
                        if (parentPlanet.anomalies[i].type == AnomalyType.SplinterColony && type == AnomalyType.SplinterColony)
                        {
                            b = true;
                        }
                    }

                    if ((type == AnomalyType.SplinterColony || type == AnomalyType.Colonists) &&
                    (parentPlanet.environmentType != EnvironmentType.Gaia
                    && parentPlanet.environmentType != EnvironmentType.Swamp
                    && parentPlanet.environmentType != EnvironmentType.Arid
                    && parentPlanet.environmentType != EnvironmentType.Tundra
                    && parentPlanet.environmentType != EnvironmentType.Ocean
                    && parentPlanet.environmentType != EnvironmentType.Desert
                    && parentPlanet.environmentType != EnvironmentType.Terran
                    && parentPlanet.environmentType != EnvironmentType.Ice)) b = true;

                    if (!homeworld && type == AnomalyType.Colonists) b = true;//probably a super tiny planet

                    if (homeworld && type == AnomalyType.SplinterColony) b = true;

                    if (subterranean && type == AnomalyType.SplinterColony) b = true; // so we don't have to put in the case of subterranean and no underwater layers, to avoid an infinite loop

                    if (type == AnomalyType.SplinterColony) b = true;

                    if (type == AnomalyType.SplinterColony)//when race colonises new planet it gets free credits, so nullify profit as an exploit
                    {
                        if (square < (int)(parentPlanet.numGridsx * parentPlanet.numGridsy * 0.15f)) b = true;

                        if (square > (int)(parentPlanet.numGridsx * parentPlanet.numGridsy * 0.85f)) b = true;

                        for (int i = 0; i < parentPlanet.anomalies.Count; i++)
                        {
                            if (parentPlanet.anomalies[i].type == AnomalyType.SplinterColony)
                            {
                                b = true;
                            }

                        }

                        if (!Level.races[raceExploring].environmentsCanPlaceColonyInReal.Contains(parentPlanet.map[square].environment)) b = true;
                    }
                }
                while (b);
            }

            /// <summary>
            /// Checks run in order and the first match returns false: race toggles for colonist and
            /// metal/money finds, subterranean finds needing enableDoubleAnomalyRate, the colony
            /// requirements, colony finds needing the scanning race as owner, and finds already
            /// used.
            /// </summary>
            public bool CanBeFound(Planet parentPlanet, int raceScanning)
            {
                if ((type == AnomalyType.SplinterColony || type == AnomalyType.Colonists) && !Level.races[raceScanning].enableAnomaliesColonists) {
                    return false;
                } else if ((type == AnomalyType.Metal || type == AnomalyType.Money) && !Level.races[raceScanning].enableAnomaliesMetalMoney) {
                    return false;
                } else if (subterranean && !Level.races[raceScanning].enableDoubleAnomalyRate) {
                    return false;
                } else if (parentPlanet.colonies.Count > 0 && requiresUncolonised) {
                    return false;
                } else if (parentPlanet.colonies.Count == 0 && requiresColony) {
                    return false;
                } else if (parentPlanet.owner != raceScanning && requiresColony) {
                    return false;
                } else if (used) {
                    return false;
                } else return true;
            }

            /// <summary>
            /// Applies the same type rules as GenerateRandom but keeps the given type. If any rule
            /// rejects it, no square is drawn and sq keeps its default of 0.
            /// </summary>
            void GenerateType(Planet parentPlanet, AnomalyType type, bool subterranean, int raceExploring, bool homeworld, System.Random rand)
            {
                bool b = false;

                this.type = type;

                if ((type == AnomalyType.SplinterColony || type == AnomalyType.Colonists) &&
                    (parentPlanet.environmentType != EnvironmentType.Gaia
                    && parentPlanet.environmentType != EnvironmentType.Swamp
                    && parentPlanet.environmentType != EnvironmentType.Arid
                    && parentPlanet.environmentType != EnvironmentType.Tundra
                    && parentPlanet.environmentType != EnvironmentType.Ocean
                    && parentPlanet.environmentType != EnvironmentType.Desert
                    && parentPlanet.environmentType != EnvironmentType.Terran
                    && parentPlanet.environmentType != EnvironmentType.Ice)) b = true;

                if (!homeworld && type == AnomalyType.Colonists) b = true;//probably a super tiny planet

                if (homeworld && type == AnomalyType.SplinterColony) b = true;

                if (subterranean && type == AnomalyType.SplinterColony) b = true; // so we don't have to put in the case of subterranean and no underwater layers, to avoid an infinite loop

                if (type == AnomalyType.SplinterColony)
                {
                    for (int i = 0; i < parentPlanet.anomalies.Count; i++)
                    {
                        if (parentPlanet.anomalies[i].type == AnomalyType.SplinterColony) b = true;
                    }
                }

                if (!b)
                {
                    do
                    {
                        b = false;

                        // Next(0, map.Length - 1) gives 0 to map.Length - 2. Squares in the first
                        // or last 15% of numGridsx * numGridsy are redrawn: a 20 by 10 map gives
                        // 200, so sq must fall between 30 and 170.
                        sq = rand.Next(0, (parentPlanet.map.Length - 1));

                        if (sq < (int)(parentPlanet.numGridsx * parentPlanet.numGridsy * 0.15f)) b = true;

                        if (sq > (int)(parentPlanet.numGridsx * parentPlanet.numGridsy * 0.85f)) b = true;

                        if (type == AnomalyType.SplinterColony)//when race colonises new planet it gets free credits, so nullify profit as an exploit
                        {
                            // A splinter colony also needs a square whose environment the
                            // exploring race can colonise.
                            if (!Level.races[raceExploring].environmentsCanPlaceColonyInReal.Contains(parentPlanet.map[sq].environment)) b = true;
                        }
                    }
                    while (b);
                }
            }
        }
    }
}
