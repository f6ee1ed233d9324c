/*
 * Places ships, terrain and hazards on the hex grid at the start of a fleet battle, rolls the turn
 * order, drives the camera slide and resolves one weapon firing. Hex indices are row-major, row *
 * numGridsx + column, and every placement step shares the ships, nebulae, asteroids and
 * deployables collections. LoadPlanet or LoadRift fill deployables and call AutoDeployDeployables,
 * which turns each one into nebula clouds or map ships and reserves hexes so later placements keep
 * their distance. DeployShips places fleets on candidate lists built by DefaultShipDeployment, in
 * the order RollInitiative produced. CompleteAttack sends a shot to the handler for its weapon
 * kind, then applies side effects and spends cooldown and ammo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public partial class FleetCombat : GameScreen
    {
        // A star's nebulaColour, in the order of Galaxy.nebulaColours (1 is the green one).
        public enum NebulaColour { Blue, Cyan, Red, Orange, Purple }


                /// <summary>
                /// Places the given ships on candidate hexes from preferredHexOrder, taken in
                /// order, and skips any candidate whose footprint touches the clearance zone of a
                /// ship already on the map. When onlyVisible is true, only ships whose visible flag
                /// is false are moved.
                /// </summary>
                void DeployShips(List<Ship> shipsToDeploy, List<int> preferredHexOrder, int preferredFacing, bool onlyVisible)
        {

            if (shipsToDeploy == null || shipsToDeploy.Count == 0)
            {
                return;
            }


            int pref = 0;


            //build initiative order ships to deploy:
            List<Ship> shipsToDeployOrig = shipsToDeploy;

            // Rebuilds the list in shipInitiativeOrder sequence and keeps only ships that appear
            // in the caller's list, so ships absent from shipInitiativeOrder are never placed; the
            // caller's own list object is not modified.
            shipsToDeploy = new List<Ship>();

            for (int i = 0; i < shipInitiativeOrder.Count; i++)
            {
                
                if (shipsToDeployOrig.Contains(ships[this.shipInitiativeOrder[i]]))
                {
                    shipsToDeploy.Add(ships[this.shipInitiativeOrder[i]]);
                }
            }



            //must process these ships in reverse remember.
            for (int i = shipsToDeploy.Count - 1; i >= 0; i--)
            {

                // pref is one cursor into preferredHexOrder shared by all ships, and every
                // rejected try or finished placement advances it, so each candidate is used at
                // most once. preferredHexOrder therefore needs more entries than ships plus
                // rejections, or the index runs past its end and throws.
                List<int> myPositions = shipsToDeploy[i].Squares(shipsToDeploy[i].facing, preferredHexOrder[pref], false);

                bool passed = false;

                // Retries the same ship on the next candidate hex until its whole footprint clears
                // every ship's blocked zone.
                while (passed == false)
                {

                    passed = true;

                    //recalculate these positions every loop
                    myPositions = shipsToDeploy[i].Squares(shipsToDeploy[i].facing, preferredHexOrder[pref], false);

                    for (int j = 0; j < ships.Count; j++)
                    {

                        // Built fresh for each ship j, so only one ship's zone is tested at a
                        // time, and a hit on any one ship ends the pass.
                        List<int> blockedHexes = new List<int>();

                        // Caches the footprint on first use so later checks and later ships reuse
                        // it.
                        if (ships[j].squares == null)
                        {
                            ships[j].squares = ships[j].Squares(ships[j].facing);
                        }

                        foreach (int t in ships[j].squares)
                        {
                            // The five larger classes use a radius-2 hex list around every
                            // occupied hex; all others use the HexList result, which gives them a
                            // tighter clearance.
                            if (ships[j].shipClass == Ship.ShipClass.Cruiser || ships[j].shipClass == Ship.ShipClass.Battleship || ships[j].shipClass == Ship.ShipClass.Titan || ships[j].shipClass == Ship.ShipClass.Structure || ships[j].shipClass == Ship.ShipClass.DoomStar)
                            {
                                blockedHexes.AddRange(Shared.RecursiveHexList(t, numGridsx, numGridsy, 2, false));
                            }
                            else
                            {
                                blockedHexes.AddRange(Shared.HexList(t, numGridsx, numGridsy, false));
                            }
                        }

                        for (int k = 0; k < myPositions.Count; k++)
                        {
                            //check this position isn't too close to another ship
                            if (blockedHexes.Contains(myPositions[k]))
                            {
                                // On a clash the code moves to the next candidate, pushes k and j
                                // past their bounds to leave both loops at once, and clears passed
                                // so the while loop tests the new hex from the start.
                                pref++;
                                k = myPositions.Count + 1;


                                j = ships.Count + 1;

                                passed = false;

                            }

                        }
                    }
                }

                // The condition reduces to !onlyVisible || !visible. With onlyVisible set, a
                // visible ship keeps its place but still uses up a candidate through the pref++
                // below.
                if (!onlyVisible || (onlyVisible && !shipsToDeploy[i].visible))
                {
                    // The clearance test above used the ship's current facing, while this move
                    // applies preferredFacing.
                    shipsToDeploy[i].Move(preferredHexOrder[pref], preferredFacing);
                }

                pref++;






            }



                    #region tutorials
                    // In tutorials, an armed player ship with tutorialNumber 444 moves to
                    // centreSquare - 1. In row-major numbering that is the neighbouring lower
                    // column in the same row, unless the ship sits in column 0.
                    if (TutorialPopup.tutorials.Count > 0)
                    {
                        for (int i = 0; i < shipsToDeploy.Count; i++)
                        {
                            //move on deploy:
                            if (shipsToDeploy[i].owner == Level.myRace && shipsToDeploy[i].weapons.Count > 0)
                            {
                                if (shipsToDeploy[i].tutorialNumber == 444)
                                {
                                    shipsToDeploy[i].Move(shipsToDeploy[i].centreSquare - 1, shipsToDeploy[i].facing);
                                }
                            }
                        }
                    }
                    #endregion

 


        }
        
        /// <summary>
        /// Lists candidate hexes column by column across the box centreX ± greatestXdif by centreY
        /// ± greatestYdif. Each column starts at the centre row and fans out as centre, -1, +1, -2,
        /// +2 and so on. With greatestYdif = 1, one column is centreY, centreY-1, centreY+1. After
        /// that counter resets and xdif drops by one. A defending side starts at minx and moves
        /// right; an attacking side starts at maxx and moves left.
        /// </summary>
        List<int> DefaultShipDeployment(Boolean defending, int centreX, int centreY, int greatestXdif, int greatestYdif)
        {

            int minx = centreX - greatestXdif;
            int maxx = centreX + greatestXdif;
            int miny = centreY - greatestYdif;
            int maxy = centreY + greatestYdif;

            int xnum = maxx - minx;
            int ynum = maxy - miny;

            // One entry for each hex in the box: xnum+1 columns of ynum+1 rows, and ynum+1 =
            // 2*greatestYdif+1 matches the length of the centre-out fan in each column.
            int numHexes = (xnum + 1) * (ynum + 1);

            List<int> positions = new List<int>();

            int counter = 1;
            int xdif = 0;

            for (int i = 0; i < numHexes; i++)
            {
                int y = 0;
                int x = 0;

                // Odd counters step below the centre row and even counters step above it. counter
                // / 2 gives the distance: 1→0, 2→1, 3→1, 4→2.
                if ((counter % 2) == 1)
                {
                    y = centreY + counter / 2;
                }
                else
                {
                    y = centreY - counter / 2;
                }

                // xdif only goes down, so minx - xdif walks rightward from minx and maxx + xdif
                // walks leftward from maxx.
                if (defending == true)
                {
                    x = minx - xdif;
                }
                else
                {
                    x = maxx + xdif;
                }


                positions.Add(y * numGridsx + x);

                counter++;

                // Once the fan passes greatestYdif rows from the centre, the column is full and
                // the next one begins.
                if (counter / 2 > greatestYdif)
                {
                    if (defending == false)
                    {
                        xdif--;
                    }
                    else
                    {
                        xdif--;
                    }
                    counter = 1;

                }




            }

            return positions;
        }

        /// <summary>
        /// Sets up a rift battle: the rift starts closed with its countdown reset, the emerging
        /// fleet starts hidden and delayed by the same number of turns, and only natural
        /// deployables are placed. The two rift nebulae go on the first attacker candidate hex, and
        /// an investigate popup is queued.
        /// </summary>
        public void LoadRift()
        {
            rift.numberofTurnsUntilOpen = rift.riftOpenTurns;
            rift.open = false;

            asteroids = new List<Asteroid>();

            deployables = new List<Deployable>();
            // Starts from a fresh list that holds the rift's deployables, so the placement pass
            // below works on this list.
            deployables.AddRange(rift.deployables);


            for (int i = 0; i < rift.fleetEmerge.Count; i++)
            {
                rift.fleetEmerge[i].visible = false;
                rift.fleetEmerge[i].warpInDelay = rift.riftOpenTurns;
            }

            AutoDeployDeployables(true);


            // Entry 0 is the centre row at the far column maxx = enemyLineStartsOnX +
            // enemyLineHeight, i.e. square (numGridsy/2) * numGridsx + enemyLineStartsOnX +
            // enemyLineHeight.
            List<int> rotation = DefaultShipDeployment(false, enemyLineStartsOnX, numGridsy / 2, enemyLineHeight, enemyLineWidth);
            // Both rift nebulae share that square, with sizes 2 and 0.
            CreateNebula(Nebula.NebulaType.TemporalRift, rotation[0], 2);
            CreateNebula(Nebula.NebulaType.TemporalRiftHole, rotation[0], 0);


            MainUI.PopupInfo drNumber = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.RiftInvestigate);



            drNumber.AddRiftInvestigate(rift, attackingFleet.ships, defendingFleet.ships);


            drNumber.AddJingle("Jingle Enemies Attacking", 1f);

            MainUI.popupQueue.Add(drNumber);



        }

        /// <summary>
        /// Builds a planet battle's terrain. A star with a non-negative nebulaColour adds ten
        /// copies of one nebula deployable and five of another, chosen by colour. Natural
        /// deployables are then placed before all others.
        /// </summary>
        public void LoadPlanet()
        {
         

            deployables = new List<Deployable>();

            //get nebula
            if (planet.parentStar.nebulaColour >= 0)
            {

                // nebulaColour must match one of the five enum values; any other non-negative
                // value leaves nebula1 null, and the Clone loops below then throw.
                Deployable nebula1 = null;
                Deployable nebula2 = null;


                //get the nebulas
                if (planet.parentStar.nebulaColour == (int)NebulaColour.Blue)
                {
                    nebula1 = new Deployable("First Nebula", 2, Weapon.WeaponSpawn.IceCloud);
                    nebula2 = new Deployable("Second Nebula", 1, Weapon.WeaponSpawn.IonStorm);
                }

                if (planet.parentStar.nebulaColour == (int)NebulaColour.Cyan)
                {
                    nebula1 = new Deployable("First Nebula", 2, Weapon.WeaponSpawn.CloakingField);
                    nebula2 = new Deployable("Second Nebula", 1, Weapon.WeaponSpawn.IceCloud);
                }

                if (planet.parentStar.nebulaColour == (int)NebulaColour.Orange)
                {
                    nebula1 = new Deployable("First Nebula", 2, Weapon.WeaponSpawn.DustCloud);
                    nebula2 = new Deployable("Second Nebula", 1, Weapon.WeaponSpawn.FlameGas);
                }

                if (planet.parentStar.nebulaColour == (int)NebulaColour.Purple)
                {
                    nebula1 = new Deployable("First Nebula", 2, Weapon.WeaponSpawn.IonStorm);
                    nebula2 = new Deployable("Second Nebula", 1, Weapon.WeaponSpawn.GravityWell);
                }


                if (planet.parentStar.nebulaColour == (int)NebulaColour.Red)
                {
                    nebula1 = new Deployable("First Nebula", 2, Weapon.WeaponSpawn.FlameGas);
                    nebula2 = new Deployable("Second Nebula", 1, Weapon.WeaponSpawn.DustCloud);
                }

                // Ten copies of the first template and five of the second go into deployables;
                // each copy is placed separately by AutoDeployDeployables.
                for (int i = 0; i < 10; i++)
                {

                    deployables.Add(nebula1.Clone());
                }

                for (int i = 0; i < 5; i++)
                {

                    deployables.Add(nebula2.Clone());
                }

            }



            asteroids = new List<Asteroid>();

            // The natural pass runs first, so the clouds it creates are already in nebulae when
            // the second call gathers occupied hexes.
            AutoDeployDeployables(true);

            AutoDeployDeployables(false);
        }

        /// <summary>
        /// Places every deployable whose natural flag equals onlyNatural. Visible ones keep their
        /// stored centre square; others get random positions by type, retried until the centre hex
        /// is free. Each placement reserves a ring of hexes around itself. It then spawns nebula
        /// clusters, asteroid or mine ships, or the deployable's own ship. Deployables that carry a
        /// ship are removed from the list.
        /// </summary>
        public void AutoDeployDeployables(bool onlyNatural)
        {
            // defending is true when the player's race owns the defending fleet; only the orbital
            // cannon placement uses it.
            bool defending = false;
            if (Level.myRace == defendingFleet.owner)
            {
                defending = true;
            }

            //hexes already taken by terrain
            List<int> occupiedHexes = new List<int>();

            // Occupied hexes are rebuilt on each call from nebulae and asteroids alone. Ships
            // spawned on an earlier call, such as asteroid rocks and mines, are not counted.
            for (int i = 0; i < nebulae.Count; i++)
            {
                occupiedHexes.AddRange(nebulae[i].squaresCovered);
            }

            for (int i = 0; i < asteroids.Count; i++)
            {
                occupiedHexes.AddRange(asteroids[i].squares);
            }

            if (deployables == null)
            {
                return;
            }

            for (int i = 0; i < deployables.Count; i++)
            {
                // Every entry is replaced by the result of Clone before the filter test, including
                // entries this pass skips.
                deployables[i] = deployables[i].Clone();
                Deployable deployable = deployables[i];

                if (deployable.natural != onlyNatural)
                {
                    continue;
                }

                // For visible deployables the switch is skipped, so size keeps deployable.size and
                // the cluster call below gets the same number as both count and cloud size.
                int size = deployable.size;
                int column = 0;
                int row = 0;

                if (deployable.visible)
                {
                    column = deployable.centerSquare % numGridsx;
                    row = deployable.centerSquare / numGridsx;
                }
                else
                {
                    //pick a random free spot
                    do
                    {
                        switch (deployable.type)
                        {
                            // Random.Next excludes its upper bound, so each range has width one
                            // and the column is always minColumn: friendlyLineStartsOnX +
                            // friendlyLineHeight when defending, otherwise enemyLineStartsOnX +
                            // enemyLineHeight - 1. Rows come from the middle two-thirds; numGridsy
                            // = 30 gives rows 5 to 24.
                            case Weapon.WeaponSpawn.OrbitalCannon:
                                int minColumn;
                                int maxColumn;
                                if (defending)
                                {
                                    minColumn = friendlyLineStartsOnX + friendlyLineHeight;
                                    maxColumn = friendlyLineStartsOnX + friendlyLineHeight + 1;
                                }
                                else
                                {
                                    minColumn = enemyLineStartsOnX + enemyLineHeight - 1;
                                    maxColumn = enemyLineStartsOnX + enemyLineHeight;
                                }
                                column = Shared.random.Next(minColumn, maxColumn);
                                row = Shared.random.Next(numGridsy / 2 - numGridsy / 3, numGridsy / 2 + numGridsy / 3);
                                size = 1;
                                break;

                            case Weapon.WeaponSpawn.Asteroid:
                            case Weapon.WeaponSpawn.LargeAsteroid:
                                // Asteroids stay in a narrow central band. With numGridsx = 40 the
                                // column is 20 + [-5, 5), i.e. 15 to 24. With numGridsy = 30 the
                                // row is 15 + [-14, 14), i.e. 1 to 28.
                                column = numGridsx / 2 + Shared.random.Next(-numGridsx / 8, numGridsx / 8);
                                row = numGridsy / 2 + Shared.random.Next(-numGridsy / 2 + 1, numGridsy / 2 - 1);
                                size = deployable.type == Weapon.WeaponSpawn.LargeAsteroid ? 1 : 0;
                                break;

                            case Weapon.WeaponSpawn.Mine:
                            case Weapon.WeaponSpawn.GravityWell:
                                column = numGridsx / 2 + Shared.random.Next(-numGridsx / 4, numGridsx / 4);
                                row = numGridsy / 2 + Shared.random.Next(-numGridsy / 3, numGridsy / 3);
                                size = 0;
                                break;

                            case Weapon.WeaponSpawn.IonStorm:
                            case Weapon.WeaponSpawn.CloakingField:
                            case Weapon.WeaponSpawn.FlameGas:
                            case Weapon.WeaponSpawn.DustCloud:
                            case Weapon.WeaponSpawn.IceCloud:
                                column = numGridsx / 2 + Shared.random.Next(-numGridsx / 4, numGridsx / 4);
                                row = numGridsy / 2 + Shared.random.Next(-numGridsy / 3, numGridsy / 3);
                                size = 1;
                                break;
                        }
                    }
                    while (occupiedHexes.Contains(row * numGridsx + column));
                }

                int square = row * numGridsx + column;

                // Reserves a radius of size + 1 around the centre. A size-1 cloud blocks radius 2,
                // so later random centres keep a gap from it.
                occupiedHexes.AddRange(Shared.RecursiveHexList(square, numGridsx, numGridsy, size + 1));

                // The last index in Level.races is passed here and also owns the asteroid rocks
                // below.
                deployable.Set(square, centres[square].Position, Level.races.Count - 1);

                switch (deployable.type)
                {
                    case Weapon.WeaponSpawn.Asteroid:
                    case Weapon.WeaponSpawn.LargeAsteroid:
                        // Asteroids become Ship objects marked notAShip, so they occupy hexes as
                        // ships rather than entries in the asteroids list. Random.Next(0, 7) gives
                        // a facing from 0 to 6.
                        ModularShip rockDesign = deployable.type == Weapon.WeaponSpawn.LargeAsteroid ? asteroidLargeShipDesign : asteroidShipDesign;
                        Ship rock = new Ship(rockDesign.Clone(Level.races.Count - 1), Level.races.Count - 1);
                        rock.state = Ship.ShipState.Alive;
                        rock.notAShip = true;
                        rock.Move(deployable.centerSquare, Shared.random.Next(0, 7));
                        ships.Add(rock);
                        break;

                    case Weapon.WeaponSpawn.IonStorm:
                        // deployable.size is the number of clouds in the cluster, and size, from
                        // the switch above, is the radius of each cloud.
                        DeployNebulaCluster(Nebula.NebulaType.IonStorm, deployable.centerSquare, deployable.size, size);
                        break;

                    case Weapon.WeaponSpawn.CloakingField:
                        DeployNebulaCluster(Nebula.NebulaType.CloakingField, deployable.centerSquare, deployable.size, size);
                        break;

                    case Weapon.WeaponSpawn.FlameGas:
                        DeployNebulaCluster(Nebula.NebulaType.FlameGas, deployable.centerSquare, deployable.size, size);
                        break;

                    case Weapon.WeaponSpawn.DustCloud:
                        DeployNebulaCluster(Nebula.NebulaType.DustCloud, deployable.centerSquare, deployable.size, size);
                        break;

                    case Weapon.WeaponSpawn.GravityWell:
                        DeployNebulaCluster(Nebula.NebulaType.GravityWell, deployable.centerSquare, deployable.size, size);
                        break;

                    case Weapon.WeaponSpawn.IceCloud:
                        DeployNebulaCluster(Nebula.NebulaType.IceCloud, deployable.centerSquare, deployable.size, size);
                        break;

                    case Weapon.WeaponSpawn.Mine:
                        int mineSquare = deployable.centerSquare;

                        // Mines are built from the owning race's satellite design and then
                        // stripped to a single weapon, the plasma mine explosion. That weapon is
                        // set to fire as a reactive strike, ready at once, with no cooldown left.
                        Ship mineShip = new Ship(Level.races[deployable.owner].satelliteDesign.shipDesign.Clone(deployable.owner), deployable.owner);
                        mineShip.UpdateModulesAndWeaponsAttached();
                        mineShip.UpdateStats();

                        mineShip.weapons = new List<Weapon>();
                        mineShip.weapons.Add(Weapon.Fetch("Plasma Mine Explosion", Level.races[deployable.owner], Ship.ShipClass.Fighter).Clone());

                        Weapon explosion = mineShip.weapons[0];
                        explosion.reactiveStrike = true;
                        explosion.firedReactiveStrike = false;
                        explosion.cooldownLeft = 0;
                        explosion.disabled = false;
                        explosion.dumbFire = false;

                        mineShip.cloaked = false;

                        // A race with the radius upgrade gets an explosion range one larger.
                        if (Level.races[deployable.owner].enablePlasmaMineRadiusIncrease)
                        {
                            explosion.range++;
                        }

                        mineShip.notAShip = true;
                        mineShip.mine = true;
                        mineShip.missile = false;
                        // dieOnFire makes CompleteAttack explode the mine after its one strike,
                        // and speed and move points of zero keep it in place.
                        mineShip.dieOnFire = true;
                        mineShip.speed = 0;
                        mineShip.movePointsLeft = 0;
                        mineShip.armour = mineShip.maxArmour;
                        mineShip.Move(mineSquare);
                        ships.Add(mineShip);
                        break;
                }

                //deployables that carry their own ship become a ship on the map
                if (deployable.ship != null)
                {
                    // The spawned ship keeps only its template's first weapon, so the template
                    // must have at least one.
                    Ship spawned = deployable.ship.Clone();
                    spawned.weapons = new List<Weapon>();
                    spawned.weapons.Add(deployable.ship.weapons[0].Clone());
                    spawned.Move(deployable.centerSquare);
                    spawned.ai = false;
                    spawned.notAShip = true;

                    if (deployable.type == Weapon.WeaponSpawn.Mine)
                    {
                        spawned.mine = true;
                        spawned.missile = false;
                    }

                    spawned.owner = deployable.owner;
                    spawned.dieOnFire = deployable.dieOnFire;
                    ships.Add(spawned);

                    // Removes the entry and steps i back so the loop does not skip the item that
                    // slides into slot i.
                    deployables.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Lays a chain of count clouds. The first sits on startSquare, and each later one sits on
        /// a hex that is in the radius-3 list around the previous cloud but not in its radius-2
        /// list. A count of 0 or 1 gives a single cloud.
        /// </summary>
        private void DeployNebulaCluster(Nebula.NebulaType nebulaType, int startSquare, int count, int size)
        {
            CreateNebula(nebulaType, startSquare, size);

            int current = startSquare;

            for (int i = 0; i < count - 1; i++)
            {
                //next cloud goes on the ring three hexes out
                List<int> outer = Shared.RecursiveHexList(current, numGridsx, numGridsy, 3);
                // The ring is the radius-3 list minus the radius-2 list. The chain walks from
                // cloud to cloud, so the cluster can drift away from startSquare.
                List<int> inner = Shared.RecursiveHexList(current, numGridsx, numGridsy, 2);
                List<int> ring = new List<int>();

                for (int j = 0; j < outer.Count; j++)
                {
                    if (!inner.Contains(outer[j]))
                    {
                        ring.Add(outer[j]);
                    }
                }

                // Random.Next excludes its upper bound, so the index ranges from 0 to ring.Count -
                // 2. A ring with a single hex makes the call Next(0, 0), which returns 0.
                current = ring[Shared.random.Next(0, ring.Count - 1)];
                CreateNebula(nebulaType, current, size);
            }
        }

        /// <summary>
        /// Every nebula from this screen is created with the fourth constructor argument set to
        /// false.
        /// </summary>
        private void CreateNebula(Nebula.NebulaType nebulaType, int square, int size)
        {
            nebulae.Add(new Nebula(nebulaType, square, size, false));
        }


        #region build ui
        private void BuildUI()
        {
            MainUI.damageNumbers = new List<DamageNumber>();

            debug = false;

            // The x position is startWidth*uiScale - 720*uiScale. With uiScale 1 and a start width
            // of 200 it is -520, so the window starts pushed left off screen. The list and the
            // initiative order are passed by ref, so the window sees them when they are replaced.
            shipListWindow = new FleetCombatShipWindow(0 - ((int)(720f * Shared.uiScale) - (int)(GameOptions.fleetCombatShipWindowStartWidth * Shared.uiScale)), GameOptions.screenHeight - (int)(300f * Shared.uiScale), ref ships, ref shipInitiativeOrder);
            statWindow = new FleetCombatStatWindow();
            victoryWindow = new FleetCombatVictoryWindow();


            newWeaponWindow = new FleetCombatWeaponsWindow();
            newInitiativeWindow = new FleetCombatInitiativeWindow();



            endTurnButton = new ColouredUIElement("FleetCombat\\Fleet Combat Move Next Ship", 0, 0);


            autoButton = new ColouredUIElement("FleetCombat\\Fleet Combat Move Auto", 0, 0);

            moveForwardButton = new ColouredUIElement("FleetCombat\\Fleet Combat Move Forward", 0, 0);
            moveClockwiseButton = new ColouredUIElement("FleetCombat\\Fleet Combat Move Clockwise", 0, 0);
            moveCounterClockwiseButton = new ColouredUIElement("FleetCombat\\Fleet Combat Move CounterClockwise", 0, 0);

            displayFiringArea = false;
            displayFiringAreaFriendly = false;


        }
        
        /// <summary>
        /// Creates the six toggle buttons of the map radial menu with their tooltips. The two
        /// weapon-arc buttons take their images from each race's small hex soldier, so both race
        /// names must exist in Race.raceImages.
        /// </summary>
        private void BuildRadialMenu(Race friendlyRace, Race enemyRace)
        {

            radialMenu = new RadialMenu();

            enemyWeapons = new ColouredUIElement("RadialMenus\\Blank", 0, 0);

            enemyWeapons.whiteImage = Race.raceImages[enemyRace.name].smallhexSoldier.whiteImage;
            enemyWeapons.mouseoverImage = Race.raceImages[enemyRace.name].smallhexSoldier.whiteImage;
            MainUI.tooltips.Register(enemyWeapons, "Enemy Weapons", "(Toggle) Highlight the firing arcs of all enemy weapons on the map.", true);

            enemyReactive = new ColouredUIElement("RadialMenus\\Fleet Combat Reactive Enemy", 0, 0);
            MainUI.tooltips.Register(enemyReactive, "Enemy Reactive Strike", "(Toggle) Highlight the firing arcs of any enemy weapons prepared to fire a reactive strike if you enter the area.", true);

            friendlyReactive = new ColouredUIElement("RadialMenus\\Fleet Combat Reactive Friendly", 0, 0);
            MainUI.tooltips.Register(friendlyReactive, "Friendly Reactive Strike", "(Toggle) Highlight the firing arcs of any of your weapons prepared to fire a reactive strike on enemy ships entering the area.", true);




            friendlyWeapons = new ColouredUIElement("RadialMenus\\Blank", 0, 0);

            friendlyWeapons.whiteImage = Race.raceImages[friendlyRace.name].smallhexSoldier.whiteImage;
            friendlyWeapons.mouseoverImage = Race.raceImages[friendlyRace.name].smallhexSoldier.whiteImage;

            MainUI.tooltips.Register(friendlyWeapons, "Friendly Weapons", "(Toggle) Highlight the firing arcs of all of your weapons on the map.", true);

            centreShip = new ColouredUIElement("RadialMenus\\Fleet Combat Centre Map", 0, 0);
            MainUI.tooltips.Register(centreShip, "Centre Map", "(Toggle) Automatically centre the camera on the active ship each turn.", true);

            showMap = new ColouredUIElement("RadialMenus\\Fleet Combat Show Map", 0, 0);
            MainUI.tooltips.Register(showMap, "Show Map Grid", "(Toggle) Show the full map grid. When toggled off, only ship movement areas will show.", true);






            // Buttons are added in this sequence: friendly weapons, friendly reactive, grid,
            // centre map, enemy reactive, enemy weapons.
            radialMenu.AddButton(friendlyWeapons, "Friendly Weapons", "Map Friendly Weapons");
            radialMenu.AddButton(friendlyReactive, "Friendly Reactive", "Map Friendly Reactive");
            radialMenu.AddButton(showMap, "Show Map Grid", "Map Toggle Grid");
            radialMenu.AddButton(centreShip, "Centre Map", "Map Toggle Centre");
            radialMenu.AddButton(enemyReactive, "Enemy Reactive", "Map Enemy Reactive");
            radialMenu.AddButton(enemyWeapons, "Enemy Weapons", "Map Enemy Weapons");

        }
        
        #endregion

        #region utility

        /// <summary>
        /// Returns indices into shipList, sorted from highest to lowest initiative. Each ship's own
        /// roll gets a jitter added, and tutorials also add fixed bonuses.
        /// </summary>
        public static List<int> RollInitiative(List<Ship> shipList)
        {
            // The seed is count*123 + turn, so the same ship count on the same turn always gives
            // the same jitter. For example, 4 ships on turn 10 give seed 502.
            Random iranditiveRandom = new Random(shipList.Count * 123 + Level.turn);

            List<int> initiativeOrder = new List<int>();
            List<float> initiatives = new List<float>();

            for (int j = 0; j < shipList.Count; j++)
            {
                initiatives.Add(shipList[j].RollInitiative());
                initiativeOrder.Add(j);
            }

            for (int j = 0; j < initiatives.Count; j++)
            {
                // NextDouble() - 0.5 adds a value in [-0.5, 0.5), which can reorder close rolls
                // without changing larger gaps.
                initiatives[j] += (float)(iranditiveRandom.NextDouble() - 0.5);
            }

            #region tutorials
            // Tutorials also turn on the camera auto-centre option. Armed player ships get +40 for
            // tutorialNumber 444 and +20 for 333.
            if (TutorialPopup.tutorials.Count > 0)
            {
                GameOptions.fleetCombatAutoMoveCameraToShipEachTurn = true;

                for (int i = 0; i < shipList.Count; i++)
                {
                    //move on deploy:
                    if (shipList[i].owner == Level.myRace && shipList[i].weapons.Count > 0)
                    {
                        if (shipList[i].tutorialNumber == 444)
                        {
                            initiatives[i] += 40;
                        }
                        if (shipList[i].tutorialNumber == 333)
                        {
                            initiatives[i] += 20;
                        }
                    }
                }

                // The flag limits the +5 to the first armed player ship in list order.
                bool sorted = false;
                for (int i = 0; i < shipList.Count; i++)
                {
                    if (shipList[i].owner == Level.myRace && shipList[i].weapons.Count > 0 && !sorted)
                    {
                        initiatives[i] += 5;
                        sorted = true;
                    }
                }
            }
            #endregion

            // Exchange sort: swapping whenever initiatives[j] < initiatives[i] leaves the list
            // descending. For example, [1, 2] becomes [2, 1] when i = 1. initiativeOrder is
            // swapped in step, so indices stay paired with their values.
            for (int i = 0; i < initiatives.Count; i++)
            {
                for (int j = 0; j < initiatives.Count; j++)
                {

                    if (initiatives[j] < initiatives[i])
                    {
                        float tempDouble = initiatives[i];
                        initiatives[i] = initiatives[j];
                        initiatives[j] = tempDouble;

                        int tempInt = initiativeOrder[i];
                        initiativeOrder[i] = initiativeOrder[j];
                        initiativeOrder[j] = tempInt;
                    }
                }
            }

            return initiativeOrder;
        }

        /// <summary>
        /// Opens the stat window on the active ship before the deployment flag is cleared.
        /// </summary>
        void EndDeploymentPhase()
        {
            statWindow.OpenOrUpdate(activeShip, currentShipTurn);
            deploymentPhase = false;
        }
        #endregion

        #region UPDATE AND INPUT

        /// <summary>
        /// Camera slides and sound update only while this screen has focus and is not covered; the
        /// base update always runs.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                if (m_movingCamera)
                {
                    // Each frame the blend factor shrinks by 3% and then by a further 0.012, both
                    // scaled by animMult. Starting from 1 with animMult 1 it becomes 0.958. The
                    // fixed step guarantees it reaches zero in finite time.
                    mapBlendFactor *= (1.0f - 0.03f * Shared.animMult);
                    mapBlendFactor -= 0.012f * Shared.animMult;

                    mapPosition = mapBlendFactor * originalMapPosition + (1.0f - mapBlendFactor) * m_newCameraPosition;


                    // On reaching zero the position snaps exactly to the target, which removes any
                    // leftover lerp error, and the slide stops.
                    if (mapBlendFactor <= 0.0f)
                    {
                        mapPosition = m_newCameraPosition;
                        m_movingCamera = false;
                    }

                }

                Sound.Update(gameTime);




            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #region attack

        /// <summary>
        /// this is where the attack starts getting resolved
        /// </summary>
        /// <param name="defender"></param>
        public void CompleteAttack(Ship attacker, Ship defender, Weapon weapon, bool reacting)
        {



            // Resolution order: launch or fire by weapon kind, then drone return, special effects,
            // marine disabling, removal of single-use weapons, self-destruct, refreshing the
            // stasis, dampening and plasma web effects, and finally cooldown and ammo.
            Random randy = Shared.random;

            //process missile launch,
            if (weapon.type == Weapon.WeaponType.DumbMissile || weapon.type == Weapon.WeaponType.DumbTrackerMissile || weapon.type == Weapon.WeaponType.SmartMissile || weapon.type == Weapon.WeaponType.SmartTrackerMissile)
            {

                ProcessMissileLaunch(attacker, defender, weapon);

            }
            else if (weapon.type == Weapon.WeaponType.Drone || weapon.type == Weapon.WeaponType.DroneHeavy)
            {
                ProcessDroneLaunch(attacker, defender, weapon);

            }
            else if (weapon.firesAtHex)
            {
                // Weapons that target hexes read the hexes from State.hexesBeingAttacked instead
                // of using defender.
                ProcessAreaEffectWeapon(attacker, State.hexesBeingAttacked, weapon);
            }
            else
            {
                ProcessStandardWeapon(attacker, defender, weapon);
            }

            //send drones home
            if (attacker.drone)
            {

                // This runs before the ammo decrement below, so the drone's weapons are checked
                // with the ammo they had before this shot.
                ProcessDroneReturnHome(attacker, defender);

            }



            //process SPECIAL EFFECTS.
            if (defender != null)
            {



                // With a defender, special-effect targets come from the hex-based lookup around
                // the defender's centre square.
                ProcessWeaponSpecialEffects(attacker, randy, weapon, GetShipTargetsForHexBasedAttack(attacker, weapon, defender.centreSquare));

            }
            else
            {
                //this catches area of effect weapons like the Orbital Cannon and the T-Ray.
                if (State.hexesBeingAttacked != null && State.hexesBeingAttacked.Count > 0)
                {
                    #region standard area effect weapon

                    // A living ship is added once for each attacked hex it covers. A ship spanning
                    // two hit hexes therefore appears twice and gets the effects twice.
                    List<Ship> shipsAffected = new List<Ship>();
                    for (int i = 0; i < State.hexesBeingAttacked.Count; i++)
                    {
                        for (int j = 0; j < ships.Count; j++)
                        {
                            if (ships[j].state == Ship.ShipState.Alive)
                            {
                                if (ships[j].squares.Contains(State.hexesBeingAttacked[i]))
                                {
                                    shipsAffected.Add(ships[j]);
                                }
                            }
                        }
                    }

                    ProcessWeaponSpecialEffects(attacker, randy, weapon, shipsAffected);
                    #endregion

                }

            }



            //MARINES
            foreach (Weapon w in attacker.weapons)
            {

                // Runs for every weapon on the attacker, not only the one just fired.
                ProcessMarineDisabling(attacker, w);

            }


            //check ammo
            if (weapon.useOnce == true)
            {

                attacker.weapons.Remove(weapon);
            }


            // dieOnFire ships, such as mines, explode after their single attack.
            if (attacker.dieOnFire)
            {

                attacker.Explode();
            }

            UpdateStasisEffects();
            UpdateDampeningEffects();
            UpdatePlasmaWebEffects();




            //cooldown
            if (weapon.CanFireMultipleTimesInOneRound == false || (weapon.ammo <= 0 && weapon.hasAmmo == true))
            {
                // Cooldown is set when the weapon cannot fire again this round, or when its ammo
                // was already at zero before this shot. A multi-fire weapon using its last round
                // (ammo 1 → 0) skips this step and is disabled just below.
                weapon.cooldownLeft = weapon.cooldown;
            }

            //ammo
            if (weapon.hasAmmo == true)
            {
                // Ammo is clamped at zero, and the weapon is disabled once it runs out.
                weapon.ammo -= 1;

                if (weapon.ammo <= 0)
                {
                    weapon.ammo = 0;
                    weapon.disabled = true;
                }
            }





        }
        #endregion


        /// <summary>
        /// For each of the drone's weapons whose ammo is exactly zero, the drone explodes if the
        /// ship that launched it is no longer Alive. Otherwise it targets that ship and turns
        /// passive. whoFiredMe must be set on every drone.
        /// </summary>
        void ProcessDroneReturnHome(Ship attacker, Ship defender)
        {



            for (int i = 0; i < attacker.weapons.Count; i++)
            {

                if (attacker.weapons[i].ammo == 0)
                {
                    if (attacker.whoFiredMe.state != Ship.ShipState.Alive)
                    {
                        //if who fired me has been destroyed:
                        attacker.Explode();
                    }
                    else
                    {
                        //if not destroyed, head to who fired me
                        attacker.shipTarget = attacker.whoFiredMe;
                        // passive is set together with the target change when the drone heads back
                        // to its launcher.
                        attacker.passive = true;

                    }

                }

            }


        }

        #endregion

    }
}
