/*
 * Moves a group of ships across the galaxy map one turn at a time and carries out their orders
 * when they arrive. SetDestination rounds a trip up to whole turns and may reroute it through a
 * wormhole by queueing the remaining legs in autoPilot. AdvanceOneTurn then subtracts the per-turn
 * speed until the distance runs out and calls ArriveAtStar. ArriveAtStar marks the star visited,
 * grants first-visit rewards, resolves colonise, survey, spy and attack orders on the last leg,
 * refills at an owned shipyard and starts the next queued leg. RecalculateSpeed is rerun after
 * every change of ships, stars or state, and SetTestDestination repeats the route planning on
 * separate test fields so a move can be previewed.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Predestination
{
    /// <summary>
    /// Holds both the fleet's contents and its current trip; Split copies the trip fields one by
    /// one, so a new trip field has to be copied there as well.
    /// </summary>
    [Serializable]
    public class Fleet
    {
        /// <summary>
        /// Index of the owning race in Level.races; it also indexes per-race arrays such as a
        /// star's visited flags and shipyardReference.
        /// </summary>
        public int owner;
        /// <summary>
        /// Ships travelling together; RecalculateSpeed takes the slowest positive cap among them,
        /// and AdvanceOneTurn does nothing while this list is empty.
        /// </summary>
        public List<Ship> ships;
        public List<Missile> missiles;

        /// <summary>
        /// True while travelling between stars; RecalculateSpeed applies its wormhole override and
        /// the test star gate override only while this is false.
        /// </summary>
        public bool moving;
        /// <summary>
        /// RecalculateSpeed recomputes this as true only when every ship is missile class,
        /// overwriting any earlier value; an empty ship list also gives true.
        /// </summary>
        public bool missile; //whether this fleet has a missile move rate, which makes it get a speed bonus

        /// <summary>
        /// Preview counterpart of moving, set by SetTestDestination; RecalculateSpeed does not read
        /// it.
        /// </summary>
        public bool testMoving;

        /// <summary>
        /// Distance covered per turn, in the same units as Vector3.Distance between star positions;
        /// AdvanceOneTurn subtracts it from distanceLeftToGo once per turn.
        /// </summary>
        public float speed;
        /// <summary>
        /// Same as speed but priced against testDestinationStar for the previewed route.
        /// </summary>
        public float testSpeed;

        /// <summary>
        /// Star index the fleet is parked at or left from; ArriveAtStar replaces it with
        /// destinationStar on arrival.
        /// </summary>
        public int startStar;
        public int destinationStar;
        public int testDestinationStar;

        /// <summary>
        /// After SetDestination this is the point where the current move began (currentLoc at order
        /// time), not necessarily a star position, so a mid-flight redirect interpolates from
        /// there.
        /// </summary>
        public Vector3 startStarLoc;
        public Vector3 destinationStarLoc;
        public Vector3 testDestinationStarLoc;

        /// <summary>
        /// Current position; AdvanceOneTurn places it on the line between startStarLoc and
        /// destinationStarLoc.
        /// </summary>
        public Vector3 currentLoc;

        /// <summary>
        /// Remaining distance, rounded by SetDestination to a whole number of turns times speed;
        /// the fleet arrives once it drops to 0.1 or less.
        /// </summary>
        public float distanceLeftToGo;
        public float testDistanceLeftToGo;
        /// <summary>
        /// Length of the whole rounded leg; AdvanceOneTurn divides by it to find how far along the
        /// line currentLoc should be.
        /// </summary>
        public float distanceFullToGo;

        /// <summary>
        /// Queue of star indices still to visit after the current destination; ArriveAtStar pops
        /// the head and flies on, and arrival orders run only when the queue is empty.
        /// </summary>
        public List<int> autoPilot;
        public List<int> testAutoPilot;
        /// <summary>
        /// Kept in step with autoPilot: each entry is the turn count of the matching leg, and
        /// ArriveAtStar removes both heads together. The constructors do not create it;
        /// SetDestination does, before anything is queued.
        /// </summary>
        public List<int> autoPilotTurns;
        public List<int> testAutoPilotTurns; //record how many turns a star is supposed to take

        public Rectangle iconRect;

        Fleet()
        {
        }

        /// <summary>
        /// Creates a parked fleet at starToStartAt. Star positions are read only when
        /// GalaxyScreen.instance exists; otherwise startStarLoc, destinationStarLoc and currentLoc
        /// all stay at the zero vector.
        /// </summary>
        public Fleet(int ownerRace, int starToStartAt, List<Ship> selectedShips)
        {
            //Constructor for ship fleets
            owner = ownerRace;
            startStar = starToStartAt;

            if (GalaxyScreen.instance != null)
            {
                startStarLoc = Level.galaxy.stars[startStar].StarPosition;
            }

            destinationStarLoc = new Vector3(startStarLoc.X, startStarLoc.Y, startStarLoc.Z);
            currentLoc = new Vector3(startStarLoc.X, startStarLoc.Y, startStarLoc.Z);

            // Destination equal to start with zero distance left marks the fleet as parked;
            // RecalculateSpeed below reads these indices, so they are set first.
            destinationStar = startStar;

            distanceLeftToGo = 0;

            // A new list, so later edits to selectedShips do not change this fleet, though the
            // Ship objects themselves are shared.
            ships = new List<Ship>(selectedShips);

            RecalculateSpeed();

            moving = false;

            autoPilot = new List<int>();
            testAutoPilot = new List<int>();
        }

        /// <summary>
        /// Same setup as the ship constructor, but stores the launched missiles in missiles and
        /// starts with an empty ships list.
        /// </summary>
        public Fleet(int ownerRace, int starToStartAt,  List<Missile> launchedMissiles)
        {
            //Constructor for missiles
            owner = ownerRace;
            startStar = starToStartAt;

            if (GalaxyScreen.instance != null)
            {
                startStarLoc = Level.galaxy.stars[startStar].StarPosition;
            }
            destinationStarLoc = new Vector3(startStarLoc.X, startStarLoc.Y, startStarLoc.Z);
            currentLoc = new Vector3(startStarLoc.X, startStarLoc.Y, startStarLoc.Z);

            destinationStar = startStar;

            distanceLeftToGo = 0;

            missiles = new List<Missile>(launchedMissiles);
            ships = new List<Ship>();

            // RecalculateSpeed below recomputes this flag from ships; with the empty list it comes
            // out true again.
            missile = true;

            RecalculateSpeed();

            moving = false;

            autoPilot = new List<int>();
            testAutoPilot = new List<int>();
        }

        /// <summary>
        /// Called once per game turn. A parked fleet only checks whether a pending attack order is
        /// still valid; a moving fleet recomputes speed, closes the distance and then either
        /// arrives or moves currentLoc along its line.
        /// </summary>
        public void AdvanceOneTurn()
        {
            //step one turn closer to target
            if (ships.Count == 0)
            {
                //NOOP
            }
            else
            {
                // Split and Combine take the same lock, so they cannot change ships or trip fields
                // in the middle of a turn step.
                lock (this)
                {
                    MainUI.uiUpdateShipFleets = true;

                    if (ships.Count == 0)
                    {
                        return;
                    }

                    // A parked fleet with an attack order on a planet at its own star starts
                    // moving when the target is still that race's colonised planet; since
                    // destinationStar equals startStar and the distance is 0, the step below
                    // arrives at once and runs the attack. Only the first ship's order is checked.
                    if (!moving)
                    {
                        if (ships != null && ships.Count > 0 && ships[0].attackOnArrival)
                        {
                            if (Level.galaxy.stars[startStar].planets[ships[0].attackPlanet] != null
                                && Level.galaxy.stars[startStar].planets[ships[0].attackPlanet].exists
                                && Level.galaxy.stars[startStar].planets[ships[0].attackPlanet].owner >= 0
                                && Level.galaxy.stars[startStar].planets[ships[0].attackPlanet].colonies != null
                                && Level.galaxy.stars[startStar].planets[ships[0].attackPlanet].colonies.Count > 0
                                && Level.galaxy.stars[startStar].planets[ships[0].attackPlanet].owner == ships[0].attackingRace)
                            {
                                moving = true;
                            }
                            else
                            {
                                // The target changed hands or lost its colonies, so the attack
                                // order is dropped from every ship, not just the first.
                                for (int i = 0; i < ships.Count; i++)
                                {
                                    ships[i].attackingRace = -1;
                                    ships[i].attackOnArrival = false;
                                    ships[i].attackPlanet = -1;
                                }
                            }
                        }
                    }

                    if (!moving)
                    {
                        return;
                    }

                    // Refreshed every turn because ships, captains and the ownership of the start
                    // and destination stars can change mid-trip.
                    RecalculateSpeed();

                    distanceLeftToGo -= speed;

                    if (startStar < Level.galaxy.stars.Count)
                    {
                        // A leg from a wormhole to its partner star is crossed in a single turn,
                        // whatever the distance.
                        if (Level.galaxy.stars[startStar].wormhole == destinationStar)
                        {
                            distanceLeftToGo = 0;
                        }
                    }

                    // The tolerance absorbs float leftovers. Example: full 12 and speed 4 give 8,
                    // 4, then 0, so the fleet arrives on the third turn.
                    if (distanceLeftToGo <= .1f)
                    {
                        distanceLeftToGo = 0;
                        ArriveAtStar();
                    }
                    else
                    {
                        float lol = distanceFullToGo;
                        // Fraction of the leg done. Example: full 12 and left 8 give t = 1/3,
                        // placing currentLoc a third of the way from startStarLoc to
                        // destinationStarLoc.
                        float t = 1 - distanceLeftToGo / lol;
                        currentLoc = (float)t * destinationStarLoc + (float)(1 - t) * startStarLoc;
                    }
                }
            }
        }

        /// <summary>
        /// Lands the fleet at destinationStar and applies everything tied to arriving. Orders,
        /// attacks and starbase refills run only when no autopilot leg remains; otherwise the next
        /// queued leg is started at the end. Level.FleetCleanup runs last, after ships may have
        /// been marked Unexist.
        /// </summary>
        void ArriveAtStar()
        {
            for (int i = 0; i < ships.Count; i++)
            {
                ships[i].arrivedTurn = Level.turn;
            }
            
            // Only arrivals of the local player's fleets flag the planet exploration UI for
            // refresh.
            if (owner == Level.myRace)
            {
                MainUI.uiUpdatePlanetExplore = true;
            }

            // Taken before startStar is overwritten: true when the fleet arrived at the star it
            // was already at, which skips the starbase refill below.
            bool backupVis = startStar == destinationStar;
            startStar = destinationStar;
            startStarLoc = destinationStarLoc;
            currentLoc = new Vector3(destinationStarLoc.X, destinationStarLoc.Y, destinationStarLoc.Z);
            moving = false;

            // Read before the visited flags are set below, so first-visit rewards fire only once
            // per race.
            bool firstVisit = !Level.galaxy.stars[destinationStar].visited[owner];

            if (Level.revenants != null && Level.revenants.revenant && Level.revenants.homeSystem == destinationStar)
            {
                //negated decloak conditions: they're already decloaked, they're being released, or their planet's colonised
                if (!Level.galaxy.revenantsDecloaked && !Level.galaxy.revenantsReleased && !Level.galaxy.revenantPlanetColonised)
                {
                    //check for a new revenant decloak condition (a ship that can detect cloaked planets?)
                    bool decloakCondition = false;
                    // One module with DetectCloakedPlanet on any ship in this fleet is enough to
                    // trigger the event.
                    for (int i = 0; i < ships.Count; i++)
                    {
                        for (int j = 0; j < ships[i].modules.Count; j++)
                        {
                            if (ships[i].modules[j].passiveEffect.Contains(Module.PassiveEffect.DetectCloakedPlanet))
                            {
                                decloakCondition = true;
                            }
                        }
                    }

                    //decloak the revenants if not already decloaked
                    if (decloakCondition)
                    {
                        Level.RevenantDecloakEvent();
                    }
                }
            }
            /*END REVENANT BS*/


            if (owner == Level.myRace)
            {
                // First arrival of the local player's race logs the system and, when the star has
                // a special and the race is not AI controlled, shows its discovery popup.
                if (!Level.galaxy.stars[destinationStar].visited[Level.myRace])
                {
                    Level.galaxy.stars[destinationStar].visited[Level.myRace] = true;

                    if (MainUI.taskBar != null)
                    {
                        MainUI.taskBar.AddArrivedAtSystem(Level.galaxy.stars[destinationStar]);
                    }

                    // An AI-run player race skips the popup and with it the SpaceDebris money
                    // below.
                    if (Level.galaxy.stars[destinationStar].special != null && Level.races[Level.myRace].galaxyAI == null)
                    {
                        Level.galaxy.stars[destinationStar].special.Refresh(destinationStar);

                        MainUI.PopupInfo pop = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.PlanetSpecial);
                        pop.AddJingle("Jingle Discovery", .5f);
                        pop.AddRightButton("OK!", Level.galaxy.stars[destinationStar].special);

                        Planet p = null;
                        // A negative special.planet means the special is not tied to a planet, so
                        // only the special's own icon is added.
                        if (Level.galaxy.stars[destinationStar].special.planet >= 0)
                        {
                            p = Level.galaxy.stars[destinationStar].planets[Level.galaxy.stars[destinationStar].special.planet];
                        }

                        if (p != null)
                        {
                            pop.AddImage(MainUI.tooltips.tooltip.planetIcons[(int)p.environmentType], .35f, true, new Vector2(.2f, .25f));
                        }
                        pop.AddImage(Star.Special.icons[(int)Level.galaxy.stars[destinationStar].special.type], 1f, true, new Vector2(.2f, .25f));
                        pop.AddTitle(Level.galaxy.stars[destinationStar].special.name, 16);
                        pop.AddText(Level.galaxy.stars[destinationStar].special.description, 12, true, .1f, .8f);
                        MainUI.AddPopupToOpenedQueue(pop);

                        if (Level.galaxy.stars[destinationStar].special.type == Star.Special.SpecialType.SpaceDebris)
                        {
                            // SpaceDebris pays its number into spaceMoney once, on this first
                            // visit.
                            Level.races[owner].spaceMoney += Level.galaxy.stars[destinationStar].special.number;
                        }
                    }
                }
            }

            // Every race's visit is recorded here, not only the player's.
            Level.galaxy.stars[destinationStar].visited[owner] = true;

            // Orders are only handled at the final stop; while autoPilot still holds legs, ships
            // keep their orders for later.
            if (autoPilot == null || autoPilot.Count == 0)
            {
                // Ends up holding the last valid attacker's target; every ship with a valid attack
                // order is pooled into one battle against that planet.
                int planetToAttackNumber = -1;
                List<Ship> attackingShips = new List<Ship>();
                for (int i = 0; i < ships.Count; i++)
                {
                    /*COLONISE?*/
                    if (ships[i].coloniseOnArrival)
                    {
                        if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].exists)
                        {
                            // An occupied planet blocks colonisation and the ship keeps its
                            // coloniseOnArrival flag. The local owner here is the planet's owner
                            // and hides the field.
                            if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].colonies.Count > 0)
                            {
                                int owner = Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].owner;
                                if (this.owner == Level.myRace)
                                {
                                    MainUI.taskBar.AddConquerMessage(Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet], "Colonisation Blocked", "Colonisation of " +
                                    Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].name + " has been blocked as there is already a colony on the surface. \n \n " +
                                    "The planet belongs to the " + Level.races[owner].properName + ".");
                                }
                            }
                            else
                            {
                                // Here owner is the fleet's field again. Manual colonisation by
                                // the local player opens the colonise screen and leaves the order
                                // set; AI races or ships with a coloniseAI colonise straight away
                                // and clear it.
                                if (this.owner == Level.myRace && ships[i].coloniseAI == null)
                                {
                                    GalaxyScreen.instance.TriggerColoniseScreen(destinationStar, ships[i].destinationPlanet, ships[i]);
                                }
                                else
                                {
                                    GalaxyScreen.instance.ColonisePlanet(owner, destinationStar, ships[i].destinationPlanet, ships[i]);
                                    ships[i].coloniseOnArrival = false;
                                    ships[i].coloniseAI = null;
                                }
                            }
                        }
                    }

                    /*SCAN?*/
                    if (ships[i].scanOnArrival)
                    {
                        if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].exists)
                        {
                            // Only one survey ship per planet; a blocked ship stays in the fleet.
                            if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].surveyShipInOrbit != null)
                            {
                                int owner = Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].surveyShipInOrbit.owner;
                                if (this.owner == Level.myRace)
                                {
                                    MainUI.taskBar.AddConquerMessage(Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet], "Survey Mission Blocked", "Survey Mission at " +
                                    Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].name + " has been blocked as there is already another survey mission in progress. \n \n " +
                                    "The survey is being conducted by a " + Level.races[owner].demonym + " " + Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].surveyShipInOrbit.name + ".");
                                }
                            }
                            else if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].explorationPercentage[owner] < 1)
                            {
                                Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].surveyShipInOrbit = ships[i];
                                ships[i].state = Ship.ShipState.Unexist;
                            }
                        }
                        // Cleared whether or not the survey started.
                        ships[i].scanOnArrival = false;
                    }

                    /*SPY?*/
                    if (ships[i].spyOnArrival)
                    {
                        if (ships[i].destinationPlanet >= 0)
                        {
                            if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].exists)
                            {
                                // A spy is installed only when the race already has a spy list on
                                // that planet and is still below its spyLimit; the ship is then
                                // spent. Otherwise it stays in the fleet with the order cleared.
                                if (Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].spiesInstalled[ships[i].owner] != null && Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].spiesInstalled[ships[i].owner].Count < Level.races[ships[i].owner].spyLimit)
                                {
                                    Level.galaxy.stars[destinationStar].planets[ships[i].destinationPlanet].InstallSpyInColony(ships[i].owner, 0); 
                                    ships[i].state = Ship.ShipState.Unexist;
                                }
                            }
                        }
                        ships[i].spyOnArrival = false;
                    }

                    /*ATTACK?*/
                    if (ships[i].attackOnArrival)
                    {
                        Planet p = Level.galaxy.stars[destinationStar].planets[ships[i].attackPlanet];
                        // The attack is kept only if the planet still belongs to the race the
                        // order targeted and the two races are at war, or the ship is a revenant.
                        if (ships[i].attackingRace == p.owner)
                        {
                            if (ships[i].owner == Level.revenants.number || Level.RacesAtWar(ships[i].owner, p.owner))
                            {
                                planetToAttackNumber = ships[i].attackPlanet;
                                attackingShips.Add(ships[i]);
                            }
                            else
                            {
                                //not at war, cancel the attack
                                ships[i].attackOnArrival = false;
                            }
                        }
                        else
                        {
                            // The target changed owner: revenant ships and dieOnBombPlanet ships
                            // are removed anyway, while other ships' attack flags are left as they
                            // are here.
                            if (ships[i].owner == Level.revenants.number || ships[i].dieOnBombPlanet) //missiles die when they get there whatever happens
                            {
                                ships[i].state = Ship.ShipState.Unexist;
                            }
                        }
                    }

                    //arrived at new system check the number of planets to add research
                    if (firstVisit)
                    {
                        int habitables = 0;
                        for (int z = 0; z < Level.galaxy.stars[destinationStar].planets.Count; z++)
                        {
                            if (Level.galaxy.stars[destinationStar].planets[z].exists)
                            {
                                Planet p = Level.galaxy.stars[destinationStar].planets[z];
                                // Counts existing planets of the eight listed environment types.
                                if (p.environmentType == Planet.EnvironmentType.Arid
                                           || p.environmentType == Planet.EnvironmentType.Desert
                                           || p.environmentType == Planet.EnvironmentType.Gaia
                                           || p.environmentType == Planet.EnvironmentType.Ice
                                           || p.environmentType == Planet.EnvironmentType.Ocean
                                           || p.environmentType == Planet.EnvironmentType.Swamp
                                           || p.environmentType == Planet.EnvironmentType.Terran
                                           || p.environmentType == Planet.EnvironmentType.Tundra)
                                {
                                    habitables++;
                                }
                            }
                        }
                        if (habitables > 0)
                        {
                            for (int z = 0; z < ships[i].modules.Count; z++)
                            {
                                for (int j = 0; j < ships[i].modules[z].passiveEffect.Count; j++)
                                {
                                    if (ships[i].modules[z].passiveEffect[j] == Module.PassiveEffect.RPPerOrganicPlanetVisited)
                                    {
                                        // Example: module strength 5 and 3 matching planets add 15
                                        // points; nothing is stored when the race has no current
                                        // research project.
                                        int research = (int)ships[i].modules[z].effectStrengthPassive[j];
                                        Technology target = Level.races[ships[i].owner].currentResearchProject;
                                        if (target != null)
                                        {
                                            target.researchPoints += research * habitables;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                
                // CODE FOR ATTACKER
                if (planetToAttackNumber >= 0)
                {
                    // ADD OTHER SHIPS TO ATTACKING FLEET IF OWNED BY THE RACE DOING THE ATTACKING
                    for (int b = 0; b < Level.fleets.Count; b++)
                    {
                        if (!Level.fleets[b].moving && Level.fleets[b].startStar == destinationStar && Level.fleets[b].owner == owner)
                        {
                            for (int h = 0; h < Level.fleets[b].ships.Count; h++)
                            {
                                if (Level.fleets[b].ships[h].weapons.Count > 0)
                                {
                                    if (!attackingShips.Contains(Level.fleets[b].ships[h]))
                                    {
                                        attackingShips.Add(Level.fleets[b].ships[h]);
                                    }
                                    else
                                    {
                                        //?? this ship is already in the fight?
                                    }
                                }
                            }
                        }
                    }
                }

                // Refill only when the race has a shipyard reference at this star, the star is not
                // a temporal rift, and the fleet actually travelled here.
                if (!Level.galaxy.stars[destinationStar].temporalRift && Level.galaxy.stars[destinationStar].shipyardReference != null
                    && Level.galaxy.stars[destinationStar].shipyardReference.Length > owner
                    && Level.galaxy.stars[destinationStar].shipyardReference[owner] != null)
                {
                    if (!backupVis)
                    {
                        RefillAtStarbase();
                    }
                }
                //CODE FOR DEFENDER
                if (attackingShips.Count > 0)
                {
                    // attackingShips is only filled after a target was chosen, so
                    // planetToAttackNumber is valid here.
                    Planet p = Level.galaxy.stars[destinationStar].planets[planetToAttackNumber];

                    //PLANET EXISTS, HOPEFULLY MUST HAVE COLONIES, IF NO COLONIES JUST ASSUME LD DESTRUCTION OF PLAINTARY DEFENSES
                    if (p != null && p.exists && p.colonies.Count > 0 && p.owner == attackingShips[0].attackingRace)
                    {
                        List<Ship> defenders = p.GenerateDefenseFleet(true, p.owner);

                        List<Ship> attackers = attackingShips;

                        int attackOwner = attackers[0].owner;
                        string s = "";
                        int defOwner = p.owner;

                        if (p.owner < 0)
                        {
                            for (int z = 0; z < attackers.Count; z++)
                            {
                                if (attackers[z].dieOnBombPlanet)
                                {
                                    attackers[z].state = Ship.ShipState.Unexist;
                                }
                            }

                        }
                        //PLANET HAS DETERMINED TO FIGHT TO THE DEATH...WELL, AT LEAST TO OR REAR ADMIRAL
                        else
                        {

                            // A defence list holding only the planet itself is not a fleet battle;
                            // the attackers bomb the planet instead and s keeps the bombing report
                            // for the popup.
                            bool doCombat = defenders.Count > 0;
                            if (defenders.Count == 1 && defenders[0].isPlanet)
                            {
                                doCombat = false;
                            }
                            if (!doCombat)
                            {
                                s = p.AutomaticBombing(attackers, true, false);
                            }

                            // When the local player is on either side and plays manually, a
                            // PlanetAttacked popup is queued; with an AI-run player race, or when
                            // the player is not involved, combat is auto-resolved here and
                            // dieOnBombPlanet attackers are spent afterwards.
                            if (defOwner == Level.myRace || attackOwner == Level.myRace)
                            {
                                if (Level.races[Level.myRace].galaxyAI == null)
                                {
                                    MainUI.PopupInfo pop = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.PlanetAttacked);
                                    pop.AddPlanetAttacked(p, defOwner, attackers, defenders, s, attackOwner);
                                    pop.AddJingle("Jingle Enemies Attacking");
                                    MainUI.popupQueue.Add(pop);
                                }
                                else
                                {
                                    if (doCombat)
                                    {
                                        Shared.AutoResolveFleetCombat(defenders, attackers, p, p.parentStar.starNumber);

                                        for (int z = 0; z < attackers.Count; z++)
                                        {
                                            if (attackers[z].dieOnBombPlanet)
                                            {
                                                attackers[z].state = Ship.ShipState.Unexist;
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                if (doCombat)
                                {
                                    Shared.AutoResolveFleetCombat(defenders, attackers, p, p.parentStar.starNumber);

                                    for (int z = 0; z < attackers.Count; z++)
                                    {
                                        if (attackers[z].dieOnBombPlanet)
                                        {
                                            attackers[z].state = Ship.ShipState.Unexist;
                                        }
                                    }
                                }
                            }
                                

                            // The planet changed hands during the fight, so this fleet's ships
                            // drop their now-stale attack orders.
                            if (defOwner != p.owner)
                            {
                                for (int z = 0; z < ships.Count; z++)
                                {
                                    ships[z].attackingRace = -1;
                                    ships[z].attackOnArrival = false;
                                    ships[z].attackPlanet = -1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The target is no longer a valid colonised planet of that race, so bombs
                        // are spent and this fleet's attack orders cleared.
                        for (int j = 0; j < ships.Count; j++)
                        {
                            if (ships[j].dieOnBombPlanet)
                            {
                                ships[j].state = Ship.ShipState.Unexist;
                            }
                        }
                        for (int j = 0; j < ships.Count; j++)
                        {
                            ships[j].attackingRace = -1;
                            ships[j].attackOnArrival = false;
                            ships[j].attackPlanet = -1;
                        }
                    }

                }
            }


            // Starts the next leg, keeping arrival orders and the rest of the queue, and without a
            // new wormhole search.
            if (autoPilot != null && autoPilot.Count > 0)
            {
                int n = autoPilot[0];

                autoPilot.RemoveAt(0);
                // autoPilotTurns must be at least as long as autoPilot at this point, or RemoveAt
                // throws.
                autoPilotTurns.RemoveAt(0);

                SetDestination(n, false, false, true);
            }

            // Runs after every order above, including those that marked ships Unexist.
            Level.FleetCleanup();
        }

        /// <summary>
        /// Restores ships at a friendly shipyard: rebuilds modules and stats, fills crew and
        /// marines, and re-enables weapons with no cooldown. Weapon and module ammo is refilled on
        /// every ship except missile-class ones.
        /// </summary>
        public void RefillAtStarbase()
        {
            for (int i = 0; i < ships.Count; i++)
            {
                ships[i].UpdateModulesAndWeaponsAttached();
                ships[i].UpdateStats();
                ships[i].crew.AutoFillCrew();
                if (ships[i].marines != null)
                {
                    ships[i].marines.AutoFillCrew();
                }

                for (int j = 0; j < ships[i].weapons.Count; j++)
                {
                    if (ships[i].shipClass != Ship.ShipClass.Missile)
                    {
                        ships[i].weapons[j].ammo = ships[i].weapons[j].maxAmmo;
                    }
                    ships[i].weapons[j].disabled = false;
                    ships[i].weapons[j].cooldownLeft = 0;
                }

                for (int j = 0; j < ships[i].modules.Count; j++)
                {
                    if (ships[i].modules[j].hasAmmo)
                    {
                        if (ships[i].shipClass != Ship.ShipClass.Missile)
                        {
                            ships[i].modules[j].ammo = ships[i].modules[j].maxAmmo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Player-facing overload: clears orders by default, searches wormholes when the game
        /// option is on or the race is AI run, and starts a fresh autopilot.
        /// </summary>
        public void SetDestination(int starToGoTo, bool elimateCommands = true)
        {
            SetDestination(starToGoTo, elimateCommands, (GameOptions.gameplayAutoWormholes || Level.races[owner].galaxyAI != null), false);
        }

        /// <summary>
        /// Points the fleet at starToGoTo from its current position, rounds the trip up to whole
        /// turns and, when allowed and the trip takes more than one turn, routes via the fastest
        /// wormhole. Ends with Level.MergeFleets.
        /// </summary>
        public void SetDestination(int starToGoTo, bool elimateCommands, bool autoWormholes, bool keepAutoPilot = false)
        {
            MainUI.uiUpdateShipFleets = true;

            destinationStar = starToGoTo;
            destinationStarLoc = Level.galaxy.stars[destinationStar].StarPosition;
            // Measured from currentLoc, so a redirect in flight starts from where the fleet is
            // now.
            distanceLeftToGo = Vector3.Distance(currentLoc, destinationStarLoc);
            startStarLoc = currentLoc;
            moving = true;

            // Checked before the autopilot lists are reset below, so a fleet already on a queued
            // route keeps its arrival orders even when this call replaces the route.
            if (elimateCommands && (autoPilot == null || autoPilot.Count == 0))
            {
                for (int i = 0; i < ships.Count; i++)
                {
                    ships[i].coloniseAI = null;
                    ships[i].coloniseOnArrival = false;
                    ships[i].scanOnArrival = false;
                    ships[i].destinationPlanet = -1;
                    ships[i].attackOnArrival = false;
                    ships[i].attackPlanet = -1;
                    ships[i].attackingRace = -1;
                }
            }

            if (!keepAutoPilot)
            {
                autoPilot = new List<int>();
                autoPilotTurns = new List<int>();
            }
            else
            {
                if (autoPilot == null)
                {
                    autoPilot = new List<int>();
                }
                if (autoPilotTurns == null)
                {
                    autoPilotTurns = new List<int>();
                }
            }

            // An order to a point within 0.1 is an instant arrival, which runs ArriveAtStar and
            // its orders immediately.
            if (distanceLeftToGo <= .1f || (!moving && startStar == destinationStar))
            {
                ArriveAtStar();
                moving = false;
            }
            else
            {
                // Refreshes an open system window's ship listing while holding that window's lock.
                lock (Game1.galaxyScreen.systemWindow.lockShipsByRace)
                {
                    if (Game1.galaxyScreen.systemWindow != null && Game1.galaxyScreen.systemWindow.activated)
                    {
                        Game1.galaxyScreen.systemWindow.UpdateShipsEtc();
                    }
                }

                // Saved because the wormhole search below overwrites startStar while pricing legs.
                int oldStar = startStar;
                RecalculateSpeed();

                // Example: distance 10 and speed 4 give 3 turns and distanceLeftToGo 12, so three
                // AdvanceOneTurn steps end exactly at 0.
                int turns = (int)Math.Ceiling(distanceLeftToGo / speed);

                // The int cast drops fractions: speed 2.5 over distance 6 gives 3 turns and 7,
                // still reached on the third step.
                distanceLeftToGo = (int)(turns * speed);
                distanceFullToGo = distanceLeftToGo;

                //wormhole dirty hax
                if (autoWormholes && turns > 1)
                {
                    // bestWormholeTurns starts at the direct turn count, so a wormhole is chosen
                    // only when strictly faster.
                    int bestWormhole = -1;
                    int bestWormholeTurns = turns;
                    int bestWormholeTurns2 = 0;

                    // For each wormhole star the real fields are overwritten so RecalculateSpeed
                    // prices each leg: current position to the entrance, then exit to target, plus
                    // 1 for the jump turn. Example: direct 5, entrance 1 and exit-to-target 2 give
                    // 4, so that wormhole wins.
                    for (int i = 0; i < Level.galaxy.stars.Count; i++)
                    {
                        if (Level.galaxy.stars[i].wormhole >= 0)
                        {
                            destinationStar = i;
                            destinationStarLoc = Level.galaxy.stars[destinationStar].StarPosition;
                            distanceLeftToGo = Vector3.Distance(currentLoc, destinationStarLoc);
                            float distance = Vector3.Distance(currentLoc, Level.galaxy.stars[i].StarPosition);
                            moving = true;
                            RecalculateSpeed();

                            int goHereTurns = (int)Math.Ceiling((float)distance / speed);

                            startStar = Level.galaxy.stars[i].wormhole;
                            destinationStar = starToGoTo;
                            destinationStarLoc = Level.galaxy.stars[destinationStar].StarPosition;
                            distanceLeftToGo = Vector3.Distance(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition, destinationStarLoc);
                            distance = Vector3.Distance(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition, Level.galaxy.stars[destinationStar].StarPosition);
                            moving = true;
                            RecalculateSpeed();

                            int goThereTurns = (int)Math.Ceiling((float)distance / speed);

                            int stupidBestTurns = goHereTurns + goThereTurns + 1;

                            if (stupidBestTurns < bestWormholeTurns)
                            {
                                bestWormhole = i;
                                bestWormholeTurns = stupidBestTurns;
                                bestWormholeTurns2 = goThereTurns;
                            }
                        }
                    }

                    destinationStar = starToGoTo;

                    // Fly to the entrance first; the queue then holds the exit with 1 turn and the
                    // final target with its leg's turn count.
                    if (bestWormhole >= 0)
                    {
                        destinationStar = bestWormhole;

                        autoPilot.Add(Level.galaxy.stars[bestWormhole].wormhole);
                        autoPilotTurns.Add(1);

                        autoPilot.Add(starToGoTo);
                        autoPilotTurns.Add(bestWormholeTurns2);
                    }
                }


                // Rebuilds the real leg to destinationStar, either starToGoTo or the chosen
                // entrance, with startStar restored.
                destinationStarLoc = Level.galaxy.stars[destinationStar].StarPosition;
                distanceLeftToGo = Vector3.Distance(currentLoc, destinationStarLoc);
                startStar = oldStar;
                moving = true;
                RecalculateSpeed();

                turns = (int)Math.Ceiling(distanceLeftToGo / speed);

                distanceLeftToGo = (int)(turns * speed);
                distanceFullToGo = distanceLeftToGo;
            }
            // Runs on every call, including instant arrivals.
            Level.MergeFleets();
        }

        /// <summary>
        /// Preview of SetDestination that writes test fields and testAutoPilot; a negative star
        /// just clears testMoving. Wormholes are offered only when the owner has visited the exit
        /// star and CanSendShipToStar allows both ends.
        /// </summary>
        public void SetTestDestination(int starToGoTo, bool autoWormholes = true)
        {
            if (starToGoTo < 0)
            {
                testMoving = false;
            }
            else
            {
                testDestinationStar = starToGoTo;
                testDestinationStarLoc = Level.galaxy.stars[testDestinationStar].StarPosition;
                testDistanceLeftToGo = Vector3.Distance(currentLoc, testDestinationStarLoc);
                testAutoPilot = new List<int>();
                testAutoPilotTurns = new List<int>();

                // startStar is borrowed during the search and restored below; the RecalculateSpeed
                // calls also rewrite speed from whatever start and destination are set at that
                // moment.
                int oldStar = startStar;
                testMoving = true;
                RecalculateSpeed();

                // Same rounding as SetDestination, using testSpeed.
                int turns = (int)Math.Ceiling(testDistanceLeftToGo / testSpeed);
                testDistanceLeftToGo = (int)(turns * testSpeed);

                //wormhole dirty hax
                if (autoWormholes && turns > 1)
                {
                    int bestWormhole = -1;
                    int bestWormholeTurns = turns;
                    int bestWormholeTurns2 = 0;

                    //try to find a wormhole with a destination that we're allowed to visit
                    for (int i = 0; i < Level.galaxy.stars.Count; i++)
                    {
                        if (Level.galaxy.stars[i].wormhole >= 0 &&
                            Level.galaxy.stars[Level.galaxy.stars[i].wormhole].visited[owner] == true &&
                            GalaxyScreen.instance.CanSendShipToStar(i, this) &&
                            GalaxyScreen.instance.CanSendShipToStar(Level.galaxy.stars[i].wormhole, this))
                        {
                            testDestinationStar = i;
                            testDestinationStarLoc = Level.galaxy.stars[testDestinationStar].StarPosition;
                            testDistanceLeftToGo = Vector3.Distance(currentLoc, testDestinationStarLoc);
                            float distance = Vector3.Distance(currentLoc, Level.galaxy.stars[i].StarPosition);
                            testMoving = true;
                            RecalculateSpeed();

                            int goHereTurns = (int)Math.Ceiling((float)distance / testSpeed);

                            startStar = Level.galaxy.stars[i].wormhole;
                            testDestinationStar = starToGoTo;
                            testDestinationStarLoc = Level.galaxy.stars[testDestinationStar].StarPosition;
                            testDistanceLeftToGo = Vector3.Distance(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition, testDestinationStarLoc);
                            distance = Vector3.Distance(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition, Level.galaxy.stars[testDestinationStar].StarPosition);
                            testMoving = true;
                            RecalculateSpeed();

                            int goThereTurns = (int)Math.Ceiling((float)distance / testSpeed);

                            int stupidBestTurns = goHereTurns + goThereTurns + 1;

                            if (stupidBestTurns < bestWormholeTurns)
                            {
                                bestWormhole = i;
                                bestWormholeTurns = stupidBestTurns;
                                bestWormholeTurns2 = goThereTurns;
                            }
                        }
                    }

                    testDestinationStar = starToGoTo;

                    if (bestWormhole >= 0)
                    {
                        testDestinationStar = bestWormhole;

                        testAutoPilot.Add(Level.galaxy.stars[bestWormhole].wormhole);
                        testAutoPilotTurns.Add(1);

                        testAutoPilot.Add(starToGoTo);
                        testAutoPilotTurns.Add(bestWormholeTurns2);
                    }

                    //do the thing
                    testDestinationStarLoc = Level.galaxy.stars[testDestinationStar].StarPosition;
                    testDistanceLeftToGo = Vector3.Distance(currentLoc, testDestinationStarLoc);
                    startStar = oldStar;
                    testMoving = true;
                    RecalculateSpeed();

                    turns = (int)Math.Ceiling(testDistanceLeftToGo / testSpeed);
                    testDistanceLeftToGo = (int)(turns * testSpeed);

                }
            }
        }

        /// <summary>
        /// A new ship can change the slowest cap, captain bonus and missile flag, so speed is
        /// recalculated.
        /// </summary>
        public void AddShip(Ship ship)
        {
            MainUI.uiUpdateShipFleets = true;

            ships.Add(ship);
            RecalculateSpeed();
        }

        /// <summary>
        /// Removing a ship can lift the speed cap or change the missile flag, so speed is
        /// recalculated.
        /// </summary>
        public void RemoveShip(Ship ship)
        {
            MainUI.uiUpdateShipFleets = true;

            ships.Remove(ship);
            RecalculateSpeed();
        }

        /// <summary>
        /// Moves the listed ships into a new fleet with the same trip state and recalculates this
        /// fleet's speed. The new fleet is only returned, not added to Level.fleets here; its speed
        /// is copied rather than recalculated, and the autopilot queue is not copied.
        /// </summary>
        public Fleet Split(List<Ship> shipsToSplit)
        {
            MainUI.uiUpdateShipFleets = true;

            lock (this)
            {
                // The constructor parks the new fleet at startStar; the assignments below
                // overwrite that with the current trip.
                Fleet newFleet = new Fleet(owner, startStar, shipsToSplit);
                newFleet.moving = moving;
                newFleet.missile = missile;
                newFleet.speed = speed;
                newFleet.startStar = startStar;
                newFleet.destinationStar = destinationStar;
                newFleet.startStarLoc = startStarLoc;
                newFleet.destinationStarLoc = destinationStarLoc;
                newFleet.currentLoc = currentLoc;
                newFleet.distanceLeftToGo = distanceLeftToGo;
                newFleet.distanceFullToGo = distanceFullToGo;

                for (int z = 0; z < shipsToSplit.Count; z++)
                {
                    ships.Remove(shipsToSplit[z]);
                }

                RecalculateSpeed();

                return newFleet;
            }
        }

        /// <summary>
        /// Single-ship form of Split with the same copying and the same caveats.
        /// </summary>
        public Fleet Split(Ship shipToSplit)
        {
            MainUI.uiUpdateShipFleets = true;

            lock (this)
            {
                List<Ship> temp = new List<Ship>();
                temp.Add(shipToSplit);

                Fleet newFleet = new Fleet(owner, startStar, temp);
                newFleet.moving = moving;
                newFleet.missile = missile;
                newFleet.speed = speed;
                newFleet.startStar = startStar;
                newFleet.destinationStar = destinationStar;
                newFleet.startStarLoc = startStarLoc;
                newFleet.destinationStarLoc = destinationStarLoc;
                newFleet.currentLoc = currentLoc;
                newFleet.distanceLeftToGo = distanceLeftToGo;
                newFleet.distanceFullToGo = distanceFullToGo;

                ships.Remove(shipToSplit);

                RecalculateSpeed();

                return newFleet;
            }
        }

        /// <summary>
        /// Takes over all ships of fleet and removes that fleet from Level.fleets; the other
        /// fleet's own list is left unchanged.
        /// </summary>
        public void Combine(Fleet fleet)
        {
            MainUI.uiUpdateShipFleets = true;
            lock (this)
            {
                ships.AddRange(fleet.ships);
                Level.fleets.Remove(fleet);

                RecalculateSpeed();
            }
        }

        /// <summary>
        /// Rebuilds speed and testSpeed in order: race base speed, capped by the slowest ship,
        /// hyperspace gate bonus, captain bonus, warp missile bonus, then star gate and wormhole
        /// overrides that replace the result. Example: base 6, caps 4 and 0 give 4; owned start and
        /// destination add 2 for 6; best captain 1.5 adds 1 for 7; all missiles with warp speed
        /// give 10.5.
        /// </summary>
        public void RecalculateSpeed()
        {
            // Without races nothing can be priced, so both speeds keep their previous values.
            if (Level.races.Count == 0)
            {
                return;
            }

            speed = Level.races[owner].ftlSpeedTotal;
            testSpeed = speed;

            for (int i = 0; i < ships.Count; i++)
            {
                // A cap of 0 or less counts as no limit.
                if (ships[i].ftlSpeedCap < speed && ships[i].ftlSpeedCap > 0)
                {
                    speed = ships[i].ftlSpeedCap;
                }
            }
            testSpeed = speed;

            // Hyperspace gates add 2 only when both ends of the leg are owned by this race.
            if (Level.races[owner].enableHyperspaceGates)
            {
                if (startStar < Level.galaxy.stars.Count)
                {
                    if (Level.galaxy.stars[startStar].Owner(owner) && Level.galaxy.stars[destinationStar].Owner(owner))
                    {
                        speed += 2;
                    }
                    if (Level.galaxy.stars[startStar].Owner(owner) && Level.galaxy.stars[testDestinationStar].Owner(owner))
                    {
                        testSpeed += 2;
                    }
                }
            }

            /*DEMON CORE - FTL SPEED BONUS */
            float demoncoreBonus = 0;
            // Only the single best ftlSpeed captain among ships with a non-zero cap counts, and
            // the bonus is truncated to an integer.
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].ftlSpeedCap != 0)
                {
                    /*Captains FTL speed bonus*/
                    ShipCaptain sc = ships[i].captain;
                    if (sc != null)
                    {
                        sc.UpdateStats();
                        for (int j = 0; j < sc.stats.Count; j++)
                        {
                            if (sc.stats[j] == ShipCaptain.ShipCaptainStatType.ftlSpeed)
                            {
                                demoncoreBonus = Math.Max(demoncoreBonus, sc.statTotal[j]);
                            }
                        }
                    }
                    /*END Captains BONUS*/
                }
            }
            speed += (int)demoncoreBonus;
            testSpeed += (int)demoncoreBonus;
            /*END DEMON CORE - FTL SPEED BONUS */

            missile = true;
            // An empty ship list leaves missile true.
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].shipClass != Ship.ShipClass.Missile)
                {
                    missile = false;
                }
            }
            if (missile)
            {
                // Adds half again: speed 7 becomes 10.5.
                if (Level.races[owner].enableWarpMissileSpeed)
                {
                    speed = speed + speed / 2;
                    testSpeed = testSpeed + testSpeed / 2;
                }
            }

            if (Level.races[owner].enableStarGate)
            {
                if (startStar >= 0 && startStar < Level.galaxy.stars.Count)
                {
                    if (destinationStar >= 0 && destinationStar < Level.galaxy.stars.Count)
                    {
                        if (Level.galaxy.stars[startStar].Owner(owner) && Level.galaxy.stars[destinationStar].Owner(owner))
                        {
                            // A star gate between two owned stars sets speed to the whole gap plus
                            // one, so the jump takes a single turn. It also applies while the
                            // fleet is moving, because SetDestination sets moving before it
                            // reads speed.
                            speed = Vector3.Distance(Level.galaxy.stars[startStar].StarPosition, Level.galaxy.stars[destinationStar].StarPosition) + 1;
                        }
                    }
                    if (testDestinationStar >= 0 && testDestinationStar < Level.galaxy.stars.Count)
                    {
                        if (Level.galaxy.stars[startStar].Owner(owner) && Level.galaxy.stars[testDestinationStar].Owner(owner) && moving == false)
                        {
                            testSpeed = Vector3.Distance(Level.galaxy.stars[startStar].StarPosition, Level.galaxy.stars[testDestinationStar].StarPosition) + 1;
                        }
                    }
                }
            }

            // The wormhole override applies only while parked, in either direction of the link;
            // during travel AdvanceOneTurn handles wormholes by zeroing the distance. Distance
            // plus 1 makes the leg round to one turn.
            if (startStar >= 0 && startStar < Level.galaxy.stars.Count)
            {
                if (moving == false)
                {
                    if (destinationStar >= 0 && destinationStar < Level.galaxy.stars.Count)
                    {
                        if (Level.galaxy.stars[startStar].wormhole == destinationStar || Level.galaxy.stars[destinationStar].wormhole == startStar)
                        {
                            speed = Vector3.Distance(Level.galaxy.stars[startStar].StarPosition, Level.galaxy.stars[destinationStar].StarPosition) + 1;
                        }
                    }
                    if (testDestinationStar >= 0 && testDestinationStar < Level.galaxy.stars.Count)
                    {
                        if (Level.galaxy.stars[startStar].wormhole == testDestinationStar || Level.galaxy.stars[testDestinationStar].wormhole == startStar)
                        {
                            testSpeed = Vector3.Distance(Level.galaxy.stars[startStar].StarPosition, Level.galaxy.stars[testDestinationStar].StarPosition) + 1;
                        }
                    }
                }
            }
        }
    }
}
