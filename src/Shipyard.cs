/*
 * Keeps one race's ship construction queue at a planet and turns finished entries into fleets.
 * AddShip queues a ship with its cost and zero progress, and AdvanceOneTurn feeds metal from the
 * owner's starbase planets into the queue head. FinishBuildingShip makes a completed entry a
 * one-ship fleet, and DestroyShip drops entries from the front. Every method locks
 * ShipYardScreen.instance and then the queue, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    [Serializable]
    public class Shipyard
    {
        public int owner;
        public int starNumber;          //which star is it at?
        public int planetNumber;        //which planet at the star?
        /// <summary>
        /// buildQueue, buildQueueMetal and buildQueueCost are parallel: index i in each describes
        /// the same ship, so every add and remove touches all three.
        /// </summary>
        public List<Ship> buildQueue;   //list of ships to build
        public List<int> buildQueueMetal; //0 to build cost per ship to be built
        public List<int> buildQueueCost;
        /// <summary>
        /// AdvanceOneTurn spends a local copy, so this field keeps its value across turns.
        /// </summary>
        public int buildRate;           //how much metal will go into the build queue per turn?
        public int baseBuildRate;


        /// <summary>
        /// Leaves the lists null; only the public constructor creates them.
        /// </summary>
        private Shipyard()
        {
            
        }

        public Shipyard(int star, int planet, int owner, int buildSpeed)
        {
            this.starNumber = star;
            this.owner = owner;
            this.planetNumber = planet;
            this.buildQueue = new List<Ship>();
            this.buildQueueMetal = new List<int>();
            this.buildQueueCost = new List<int>();
            this.baseBuildRate = buildSpeed;
            this.buildRate = buildSpeed;
           
        }

        /// <summary>
        /// Does nothing when the race lacks free command points for the ship or, for races with a
        /// galaxyAI, when three ships are already queued. Points are checked, not reserved, so
        /// several entries can pass against the same free total.
        /// </summary>
        public void AddShip(Ship ship, bool alreadycloned = false)
        {
            lock (ShipYardScreen.instance)
            {
                lock (buildQueue)
                {
                    if (Level.races[owner].commandPoints - Level.races[owner].commandPointsUsed >= ship.commandPoints)
                    {
                        if ((Level.races[owner].galaxyAI == null || buildQueue.Count < 3))
                        {
                            if (alreadycloned)
                            {
                                buildQueue.Add(ship);
                            }
                            else
                            {
                                buildQueue.Add(ship.Clone());
                            }          //just in case    
                            // The cost is captured at enqueue time as a copied int.
                            buildQueueCost.Add(ship.shipDesign.metalCost);
                            buildQueueMetal.Add(0);
                        }
                    }

                }
            }
        }

        public void AdvanceOneTurn()
        {
            lock (ShipYardScreen.instance)
            {
                lock (buildQueue)
                {
                    // Only the head of the queue receives metal; later entries wait until it
                    // completes.
                    if (buildQueue.Count > 0)
                    {
                        int buildRate = this.buildRate;
                        int metalAvailable = 0;
                        int metalImportsMinusExports = 0;
                        for (int i = 0; i < Level.galaxy.stars[starNumber].planets.Count; i++)
                        {
                            // Only existing planets here owned by this owner with a starbase
                            // contribute, and only while free command points cover the head ship.
                            if (Level.galaxy.stars[starNumber].planets[i].exists && Level.galaxy.stars[starNumber].planets[i].owner == owner)
                            {
                                if (Level.galaxy.stars[starNumber].planets[i].hasStarbase == true)
                                {
                                    bool hasCommandPoints = false;
                                    int cmdPoints = Level.races[owner].commandPoints - Level.races[owner].commandPointsUsed;
                                    if (cmdPoints >= buildQueue[0].commandPoints)
                                    {
                                        hasCommandPoints = true;
                                    }
                                    if (hasCommandPoints)
                                    {                                                                                                                                                                      
                                        int metal = Level.galaxy.stars[starNumber].planets[i].metalStored - Level.galaxy.stars[starNumber].planets[i].metalReserved;
                                        metalAvailable += metal;
                                        metalImportsMinusExports += Level.galaxy.stars[starNumber].planets[i].metalProduced;
                                        metalImportsMinusExports -= Level.galaxy.stars[starNumber].planets[i].metalExported;
                                        metalImportsMinusExports += Level.galaxy.stars[starNumber].planets[i].metalImported;

                                        // Each planet gives its free metal (stored minus
                                        // reserved), capped by the rate left this turn and floored
                                        // at zero: with rate 50, a planet with 30 stored and 10
                                        // reserved gives 20, then a planet with 100 free gives 30.
                                        metal = Math.Min(metal, buildRate);                            
                                        metal = Math.Max(metal, 0);

                                        buildRate -= metal;

                                        int required = buildQueueCost[0] - buildQueueMetal[0];

                                        

                                        buildQueueMetal[0] += metal;
                                        Level.galaxy.stars[starNumber].planets[i].metalStored -= metal;
                                        // Metal is taken without capping at the amount still
                                        // required, so overshoot is returned to the planet that
                                        // finished the ship.
                                        if (buildQueueMetal[0] >= buildQueueCost[0])  //Ship building completed
                                        {
                                            int left = buildQueueMetal[0] - buildQueueCost[0];
                                            Level.galaxy.stars[starNumber].planets[i].metalStored += left;
                                            FinishBuildingShip(0);
                                            // Ends the planet loop, so at most one ship finishes
                                            // per turn and leftover rate does not pass to the next
                                            // entry.
                                            i = 9999;       //stop the loop
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-ship fleet at this star that stays there, runs one fleet turn and refills
        /// it before adding it to Level.fleets. AdvanceOneTurn calls it while holding both locks;
        /// C# locks are re-entrant on one thread, so this does not block.
        /// </summary>
        public void FinishBuildingShip(int p)
        {
            lock (ShipYardScreen.instance)
            {
                lock (buildQueue)
                {
                    List<Ship> ships = new List<Ship>();
                    ships.Add(buildQueue[p]);
                    Fleet fleet = new Fleet(owner, starNumber, ships);
                    fleet.SetDestination(starNumber);
                    fleet.AdvanceOneTurn();
                    fleet.RefillAtStarbase();
                    Level.fleets.Add(fleet);
                    int fleetNumber = Level.fleets.Count - 1;
                    // Only the local player's race gets a task bar entry, and only once the task
                    // bar exists.
                    if (owner == Level.myRace)
                    {
                        if (MainUI.taskBar != null)
                        {
                            MainUI.taskBar.AddFleet(fleet, false);
                        }
                    }
                    buildQueue.RemoveAt(p);
                    buildQueueCost.RemoveAt(p);
                    buildQueueMetal.RemoveAt(p);
                    Level.FleetCleanup();
                }
            }
        }

        /// <summary>
        /// Removes p entries from the front of the queue, stopping early when it empties; p of zero
        /// or less removes nothing.
        /// </summary>
        internal void DestroyShip(int p)
        {
            lock (ShipYardScreen.instance)
            {
                lock (this.buildQueue)
                {
                    for (int i = 0; i < p; i++)
                    {
                        if (this.buildQueue.Count > 0)
                        {
                            this.buildQueue.RemoveAt(0);
                            this.buildQueueCost.RemoveAt(0);
                            this.buildQueueMetal.RemoveAt(0);
                        }
                    }
                    // When the shipyard screen is showing this shipyard, it is re-activated with
                    // this shipyard and its previous planet.
                    if (ShipYardScreen.instance.IsActive && ShipYardScreen.instance.shipyard == this)
                    {
                        ShipYardScreen.instance.Activate(this,ShipYardScreen.instance.previousPlanet);
                    }
                }
            }
        }
    }
}
