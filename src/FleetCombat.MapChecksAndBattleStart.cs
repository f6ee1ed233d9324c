/*
 * Builds the movement search, star-chart drawing, battle setup, threat highlighting and ship
 * bobbing for fleet combat. CheckMap recursively walks forward steps and rotations from a ship's
 * square and writes the cheapest cost, arrival facing and path for each reachable square into
 * moveCost, moveFacing and movePaths. DrawStarChartPlane then shows the hovered square's cost from
 * moveCost, and CalculateThreatenedHexes reads moveCost and moveFacing to fill threatenedHexes,
 * which DrawThreatenedHexes tints. StartBattle places the planet and shipyard, deploys both
 * fleets, queues WarpIn arrivals in initiative order, sets up cloaking, Artemis damage and mines,
 * and then hands over to EndTurn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
    public partial class FleetCombat : GameScreen
    {
        /// <summary>
        /// Depth-first search. Each call tries one step into the hex ahead in the current facing,
        /// then recurses on the same square turned one facing each way at ship.rotationCost.
        /// Rotations reuse the incoming path, because turning adds no square. moveCost is only ever
        /// lowered, so its entries need to start above any reachable cost for a square to be
        /// recorded.
        /// </summary>
        void CheckMap(int pos, int facing, int movesLeft, int movesused, int maxturnsleft, List<int> path, Ship ship, int targetHex)
        {
            // Check we are on a square first...
            if (pos <= 0 || pos >= numGridsx * numGridsy - 1) return;
            // Non-missiles are always treated as Smart. Only a Dumb AI lets the mover pass through
            // squares held by other ships, and asteroids block every AI.
            Ship.ShipAI workingAi = Ship.ShipAI.Smart;  // default this to smart ships 
            if (ship.missile == true)
            {
                workingAi = ship.missileAI;

            }


            // The grid is row-major. For example, with numGridsx 20, pos 45 gives column 5 and row
            // 2.
            int ncol = pos % numGridsx;
            int nrow = pos / numGridsx;
            // No more movesleft to allocate? Then return
            if (movesLeft <= 0) return;
            // Off the edge of the grid?
            if (ncol >= numGridsx || ncol < 0) return;
            if (nrow >= numGridsy || nrow < 0) return;
            // Is there an enemy ship there? If so they stop movement, this square is free for us to use though. Ships on our team that we pass through
            bool okSquare = true;
            // Paths - as we iterate we need to build up the path we are taking to get there to know what squares we need to move through since we might pass through
            // a friendly square.
            if (path == null) path = new List<int>();

            // Which way are we advancing? Straight forward. This is the SQUARE WE ARE MOVING INTO.
            int[] nhexes = Shared.HexList(pos, numGridsx, numGridsy, false);
            // Copy current path over
            List<int> npath = new List<int>(path);

            // When the hex ahead is the target, the blocking tests are skipped, so the ship can
            // still end on an occupied target. (facing + 6) % 6 equals facing for facings 0 to 5.
            if (nhexes[(facing + 6) % 6] != targetHex)
            {
                // These squares come from ship.Squares for the hex ahead with the current facing,
                // and they are what the blocking tests below check against other ships and
                // asteroids.
                List<int> squaresTravelingThrough = ship.Squares(facing, nhexes[(facing + 6) % 6], false);

                #region Blocking check
                // Can we fly through these squares or are they occupied by other ships?
                for (int i = 0; i < ships.Count; i++)
                {
                    // Only live ships that are not holograms, missiles or mines block, so
                    // holograms, missiles and mines can be flown through.
                    if (ships[i] != ship && ships[i].state == Ship.ShipState.Alive  && ships[i].hologram == false && ships[i].missile == false && ships[i].mine == false)
                    {
                        List<int> squaresList = new List<int>();

                        // The overlapping squares are gathered, but only whether any exist is
                        // used.
                        for (int n = 0; n < squaresTravelingThrough.Count; n++)
                        {
                            if (ships[i].squares.Contains(squaresTravelingThrough[n]))
                                squaresList.Add(squaresTravelingThrough[n]);
                        }

                        if (squaresList.Count > 0)
                        {
                            // A Dumb missile ignores ship overlap, while any other AI is blocked
                            // by it.
                            if (workingAi != Ship.ShipAI.Dumb)
                            {
                                okSquare = false; // Can't fly through it
                            }
                        }
                    }
                }
                // Asteroids
                for (int i = 0; i < asteroids.Count; i++)
                {
                    for (int n = 0; n < squaresTravelingThrough.Count; n++)
                    {
                        if (asteroids[i].squares.Contains(squaresTravelingThrough[n]))
                            okSquare = false; // Can't fly through it
                    }
                }
                #endregion
            }
            // Nebula - traversing costs 2 moves. I can't really do this properly because of the way the system works but I can fudge it
            // a bit by assuming if you want to use a square with a nebula in then you have to double the cost of using that square
            int squaresNebula = 1;
            // Square we are flying through IS a nebula, cost increases. Compute at start not at the end when moving into, that would make moving INTO it 
            // cost extra			
            for (int i = 0; i < ship.squares.Count; i++)
            {
                // If any square the ship covers now lies in a gravity well, leaving it costs 2
                // points instead of 1. The loop below applies the same rule to the current centre
                // pos.
                int square = ship.squares[i];

                for (int n = 0; n < nebulae.Count; n++)
                {
                    if (nebulae[n].type == Nebula.NebulaType.GravityWell && nebulae[n].squaresCovered.Contains(square))
                    {
                        squaresNebula = 2;
                    }
                }
            }

            // Remember, nebula is blocking - but it costs 2 moves to go into it
            for (int i = 0; i < nebulae.Count; i++)
            {
                if (nebulae[i].type == Nebula.NebulaType.GravityWell && nebulae[i].squaresCovered.Contains(pos))
                {
                    squaresNebula = 2;
                }
            }
            // Are enough moves left to move into this nebula?
            if (movesLeft < squaresNebula) return;
            // This is the column-plus-row distance between the current square and the hex ahead.
            // With numGridsx 20, pos 39 (column 19, row 1) and hex 40 (column 0, row 2) give 19 +
            // 1 = 20, which is over 6, so the step is refused.
            int endHexFromShipInCol = nhexes[(facing + 6) % 6] % numGridsx;
            int endHexFromShipInRow = nhexes[(facing + 6) % 6] / numGridsx;
            int hexesSeperated = Math.Abs(endHexFromShipInCol - ncol) + Math.Abs(endHexFromShipInRow - nrow);
            if (hexesSeperated > 6) okSquare = false;
            // Negative or out-of-range neighbour indices are skipped, so only real grid squares
            // get a cost.
            if (okSquare && nhexes[(facing + 6) % 6] < moveCost.Length && (nhexes[(facing + 6) % 6] >= 0))
            {
                // Keep track of our path. Starting square (where ship is) will not be here
                npath.Add(nhexes[(facing + 6) % 6]);

                // Set the movement data
                if (movesused + squaresNebula < moveCost[nhexes[(facing + 6) % 6]])
                {
                    // The entry is only replaced when this route is cheaper. The search still
                    // recurses forward either way, limited only by movesLeft.
                    moveCost[nhexes[(facing + 6) % 6]] = movesused + squaresNebula;
                    moveFacing[nhexes[(facing + 6) % 6]] = facing;
                    // npath is never changed after this, because deeper calls copy it before
                    // adding to it, so the stored path stays intact.
                    movePaths[nhexes[(facing + 6) % 6]] = npath;
                }

                // Recursively call fwd
                CheckMap(nhexes[(facing + 6) % 6], facing, movesLeft - squaresNebula, movesused + squaresNebula, maxturnsleft, npath, ship, targetHex);
            }

            // Move on by rotating backward
            CheckMap(pos, (facing + 5 + 6) % 6, movesLeft - ship.rotationCost, movesused + ship.rotationCost, maxturnsleft - ship.rotationCost, path, ship, targetHex);
            // Move on by rotating forward
            CheckMap(pos, (facing + 1 + 6) % 6, movesLeft - ship.rotationCost, movesused + ship.rotationCost, maxturnsleft - ship.rotationCost, path, ship, targetHex);
        }

        /// <summary>
        /// Draws the faint grid, every ship's movement line, a count icon on squares holding
        /// several live missiles, and the move cost under the cursor.
        /// </summary>
        public void DrawStarChartPlane(float blend)
        {
            // Draw the base star chart grid
            basicEffect.View = viewMatrix;
            basicEffect.TextureEnabled = false;
            // The grid fades with blend at one tenth strength, so blend 1 gives alpha 0.1.
            basicEffect.Alpha = (blend * 0.1f);
            basicEffect.CurrentTechnique.Passes[0].Apply();
            // The line list uses two indices per primitive, and the triangle list below uses
            // three.
            Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, gridsBorder, 0, gridsBorder.Length, gridindices, 0, gridindices.Length / 2);
            Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, grids, 0, grids.Length, galaxyPlaneIndices, 0, galaxyPlaneIndices.Length / 3);

            // Draw ship paths
            for (int i = 0; i < ships.Count; i++)
            {
                // The movement path is rebuilt every frame before drawing. Its vertices are paired
                // into line segments.
                ships[i].CreateMovementPath();
                if (ships[i].path.Length != 0)
                    Shared.Device.DrawUserPrimitives(PrimitiveType.LineList, ships[i].path, 0, ships[i].path.Length / 2);
            }


            // Count the live missiles sharing each square
            List<int> ships2 = new List<int>();
            // These are parallel lists: ships2 holds the centre squares and squares2 holds the
            // live missile count at the same index.
            List<int> squares2 = new List<int>();

            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].missile == true && ships[i].state == Ship.ShipState.Alive)
                {
                    bool found = false;
                    for (int n = 0; n < ships2.Count; n++)
                    {
                        if (ships2[n] == ships[i].centreSquare)
                        {
                            squares2[n]++;
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        ships2.Add(ships[i].centreSquare);
                        squares2.Add(1);
                    }
                }
            }

            for (int i = 0; i < ships2.Count; i++)
            {
                // Only counts from 2 to 11 get an icon, indexed count minus 1, so three missiles
                // on one square draw turnNumberIcons[2].
                if (squares2[i] > 1 && squares2[i] < 12)
                {
                    Matrix world = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-180.0f)) * Matrix.CreateTranslation(centres[ships2[i]].Position);
                    turnNumberIcons[squares2[i] - 1].Draw(world, Shared.cameraFleet.viewMatrix, Shared.cameraFleet.projection);
                    turnNumberIcons[squares2[i] - 1].Draw(world, Shared.cameraFleet.viewMatrix, Shared.cameraFleet.projection);
                    turnNumberIcons[squares2[i] - 1].Draw(world, Shared.cameraFleet.viewMatrix, Shared.cameraFleet.projection);
                }
            }

            // Show the move cost of the square under the cursor
            if (over != -99)
            {
                // over is -99 when no square is hovered.
                Matrix world = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-180.0f)) * Matrix.CreateTranslation(centres[over].Position);
                Matrix world2 = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(90.0f) + MathHelper.ToRadians(activeShip.facing * 60)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-180.0f)) * Matrix.CreateTranslation(centres[over].Position);
                Matrix world3 = Matrix.CreateRotationX(MathHelper.ToRadians(90.0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(90.0f) + MathHelper.ToRadians(moveFacing[over] * 60)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-180.0f)) * Matrix.CreateTranslation(centres[over].Position);
                // A cost of 0 shows nothing, and a cost of c draws icon c - 1. The icon appears
                // only while combat is Idle.
                if (moveCost[over] < turnNumberIcons.Length && moveCost[over] > 0)
                {
                    if (State.state == FleetCombatState.FleetCombatStateInternal.Idle)
                    {
                        turnNumberIcons[moveCost[over] - 1].Draw(world, Shared.cameraFleet.viewMatrix, Shared.cameraFleet.projection);
                    }
                }
            }
        }

        /// <summary>
        /// Returns Vector3.Zero when the ray misses or runs parallel to the plane.
        /// </summary>
        Vector3 GetRayPlaneIntersectionPoint(Ray ray, Plane plane)
        {
            // compute distance of intersection from ray origin
            float? dist = ray.Intersects(plane);
            return dist.HasValue ? ray.Position + ray.Direction * dist.Value : Vector3.Zero;
        }

        /// <summary>
        /// Must run once, after ships and fleets are set up. It ends deployment and calls
        /// EndTurn(true) to start play.
        /// </summary>
        public void StartBattle()
        {
            #region Planet
            int planetInt = -1;
            int shipyardInt = -1;
            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].isPlanet == true)
                {
                    int gridOffset = 0;
                    // The planet goes on the middle row. With an even row count it moves to column
                    // 1. For example, numGridsy 10 and numGridsx 20 give 5 * 20 + 1 = 101.
                    if (numGridsy % 2 == 0)
                    {
                        gridOffset += 1;
                    }

                    ships[i].Move((numGridsy / 2) * numGridsx + gridOffset);
                    ships[i].visible = true;
                    planetInt = i;
                }
                else if (ships[i].shipClass == Ship.ShipClass.Structure)
                {
                    if (ships[i].buildings != null && ships[i].buildings.Count > 0)
                    {
                        if (ships[i].buildings[0].hasShipyard == true)
                        {
                            // A structure whose first building has a shipyard goes to column 7 of
                            // the middle row. If there are several planets or shipyards, only the
                            // last index of each is kept.
                            ships[i].Move((numGridsy / 2) * numGridsx + 7);
                            ships[i].visible = true;
                            shipyardInt = i;
                        }
                    }
                }
            }

            // Remove planet and shipyards from deployment phase as theres no point rolling for them
            if (planetInt >= 0)
                shipInitiativeOrder.Remove(planetInt);

            if (shipyardInt >= 0)
                shipInitiativeOrder.Remove(shipyardInt);
            #endregion

            // Defenders are deployed first, then attackers, then deployables, so the warp-ins
            // below use the squares they were given.
            AutoDeploy(defendingFleet.ships, true, false);
            AutoDeploy(attackingFleet.ships, true, true);
            AutoDeployDeployables(false);
            warps = new List<WarpIn>();
            for (int i = 0; i < shipInitiativeOrder.Count; i++)
            {
                // The frame delay is a random 0 to 9 plus 5 per initiative place, so the ship at
                // place 2 waits 10 to 19 frames after its warpInDelay rounds. Each ship stays
                // hidden until then.
                WarpIn warp = new WarpIn(true, shipInitiativeOrder[i], ships[shipInitiativeOrder[i]].squares, Shared.random.Next(0, 10) + (5 * i), ships[shipInitiativeOrder[i]].warpInDelay);
                warps.Add(warp);
                ships[shipInitiativeOrder[i]].visible = false;

            }
            if (shipyardInt >= 0)
                shipInitiativeOrder.Add(shipyardInt);

            if (planetInt >= 0)
                shipInitiativeOrder.Add(planetInt);

            shipListWindow.Update(currentShipTurn);
            for (int n = 0; n < ships.Count; n++)
            {
                ships[n].Reset();
                ships[n].RefreshAllWeaponArcs(numGridsx, numGridsy);
            }

            // Check for cloaked ships
            for (int i = 0; i < ships.Count; i++)
            {
                // Cloaking is rebuilt from scratch. Any cloak module is switched on, and a
                // cloaking-field nebula over the centre square also cloaks the ship. Either one
                // leaves the ship undiscovered.
                ships[i].cloaked = false;

                for (int n = 0; n < ships[i].modules.Count; n++)
                {
                    if (ships[i].modules[n].activeEffect.Contains(Module.ActivateEffect.Cloak))
                    {
                        ships[i].modules[n].active = true;
                        ships[i].cloaked = true;
                        ships[i].discovered = false;
                    }
                }

                for (int k = 0; k < FleetCombat.instance.nebulae.Count; k++)
                {
                    if (FleetCombat.instance.nebulae[k].type == Nebula.NebulaType.CloakingField)
                    {
                        if (FleetCombat.instance.nebulae[k].squaresCovered.Contains(ships[i].centreSquare))
                        {
                            ships[i].cloaked = true;
                            ships[i].discovered = false;
                        }
                    }
                }
            }

            // This runs after cloaking is set, so cloaked attackers keep full armour and shields.
            // For example, maxArmour 200 becomes 100.
            if (planet != null)
            {
                if (planet.owner >= 0)
                {
                    // Artemis - if the defender has the artemis tech, uncloaked enemy ships start with 50% armour and 50% shields
                    if (Level.races[planet.owner].enableArtemis == true)
                    {
                        for (int i = 0; i < attackingFleet.ships.Count; i++)
                        {
                            if (attackingFleet.ships[i].owner != planet.owner)
                            {
                                if (attackingFleet.ships[i].cloaked == false)
                                {
                                    attackingFleet.ships[i].armour = attackingFleet.ships[i].maxArmour * 0.5f;

                                    for (int n = 0; n < attackingFleet.ships[i].shields.Count; n++)
                                    {
                                        attackingFleet.ships[i].shields[n].currentHP = attackingFleet.ships[i].shields[n].maxHP * 0.5f;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #region Mine Placement
            // Place mines on the squares of the attacking ships when a planet is involved

            if (planet != null)
            {
                // These are the squares covered by every attacking ship not owned by the planet's
                // owner, as the mines' landing spots.
                List<int> attackingSquares = new List<int>();
                for (int i = 0; i < attackingFleet.ships.Count; i++)
                {
                    if (attackingFleet.ships[i].owner != planet.owner)
                        attackingSquares.AddRange(attackingFleet.ships[i].Squares(attackingFleet.ships[i].facing));
                }

                for (int i = 0; i < ships.Count; i++)
                {
                    if (ships[i].mine)
                    {
                        // Each mine takes a random attacker square, and that square is then
                        // removed. Once one square is left it is reused, so with 3 squares and 4
                        // mines the last two mines share it.
                        int rnd = Shared.random.Next(0, attackingSquares.Count);

                        ships[i].Move(attackingSquares[rnd]);

                        for (int n = 0; n < ships[i].weapons.Count; n++)
                        {
                            // Setting these to -1 means they cannot match any real facing or
                            // square when the firing map is rebuilt at the new spot.
                            ships[i].weapons[n].lastFacing = -1;
                            ships[i].weapons[n].lastSq = -1;
                            ships[i].weapons[n].UpdateFiringMap(ships[i], numGridsx, numGridsy);
                        }

                        if (attackingSquares.Count > 1)
                            attackingSquares.RemoveAt(rnd);
                    }
                }
            }
            #endregion

            deploymentPhase = false;

            turn--;
            EndTurn(true);
        }

        /// <summary>
        /// For each square whose cost fits the remaining points, checks every enabled weapon from
        /// that square, turned up to 3 facings each way. The square is marked if any non-player
        /// ship square lies in range. The list is not cleared here, and one square can be added
        /// many times.
        /// </summary>
        public void CalculateThreatenedHexes()
        {
            if (GameOptions.fleetCombatHighlightThreatenedHexes == false)
                return;

            if (activeShip == null || activeShip.movePointsLeft == 0)
                return;

            if (moveCost == null)
                return;

            List<int> range = new List<int>();
            int leftMoves = activeShip.movePointsLeft;
            int hex;
            int rotations;

            for (int i = 0; i < moveCost.Length; i++)
            {
                if (moveCost[i] > leftMoves)
                    continue;

                rotations = (moveFacing[i] + 12) % 6;

                // j runs over the spare points, capped at 3. With 5 points left and a cost of 3, j
                // is 0, 1 and 2.
                for (int j = 0; j <= leftMoves - moveCost[i] && j < 4; j++)
                {
                    hex = i;

                    foreach (Weapon weapon in activeShip.weapons)
                    {
                        if (weapon == null || weapon.disabled)
                            continue;

                        // A captain adds beamRange to beam and area-beam weapons and
                        // projectileRange to projectiles, cut down to an int. Other weapon types
                        // get nothing.
                        int extraRange = 0;
                        if (weapon.type == Weapon.WeaponType.Beam && activeShip.captain != null)
                            extraRange = (int)activeShip.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, activeShip.captainBonus);
                        if (weapon.type == Weapon.WeaponType.AreaBeam && activeShip.captain != null)
                            extraRange = (int)activeShip.captain.FetchStat(ShipCaptain.ShipCaptainStatType.beamRange, activeShip.captainBonus);
                        if (weapon.type == Weapon.WeaponType.Projectile && activeShip.captain != null)
                            extraRange = (int)activeShip.captain.FetchStat(ShipCaptain.ShipCaptainStatType.projectileRange, activeShip.captainBonus);

                        range.Clear();
                        // Adding 12 keeps the facing non-negative before % 6. Facing 0 with j 3
                        // and weapon facing 0 gives 9 % 6 = 3.
                        range = Shared.RecursiveHexList(
                          hex,
                          numGridsx,
                          numGridsy,
                          weapon.range + extraRange, weapon.arc, (activeShip.facing - j + weapon.facing + 12) % 6);
                        foreach (Ship enemyship in ships)
                        {
                            if (enemyship == null || enemyship.owner == Level.myRace)
                                continue;

                            for (int k = 0; k < enemyship.squares.Count; k++)
                            {
                                if (range.Contains(enemyship.squares[k]))
                                {
                                    // The break leaves only this enemy's square loop, so the same
                                    // hex is added again for each enemy, weapon and turn that
                                    // reaches it.
                                    threatenedHexes.Add(i);
                                    break;
                                }
                            }
                        }

                        // j of 0 is the same facing both ways, so the opposite turn is only
                        // checked for j above 0.
                        if (j != 0)
                        {
                            range.Clear();
                            range = Shared.RecursiveHexList(
                              hex,
                              numGridsx,
                              numGridsy,
                              weapon.range + extraRange, weapon.arc, (activeShip.facing + j + weapon.facing + 12) % 6);
                            foreach (Ship enemyship in ships)
                            {
                                if (enemyship == null || enemyship.owner == Level.myRace)
                                    continue;

                                for (int k = 0; k < enemyship.squares.Count; k++)
                                {
                                    if (range.Contains(enemyship.squares[k]))
                                    {
                                        threatenedHexes.Add(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the option is off or CalculateThreatenedHexes has found nothing.
        /// Otherwise it tints the whole set at 0.8, then each hex again at 0.4.
        /// </summary>
        public void DrawThreatenedHexes()
        {
            if (GameOptions.fleetCombatHighlightThreatenedHexes == false)
                return;

            if (threatenedHexes == null || threatenedHexes.Count == 0)
                return;

            // Top and border colours
            MergeHexColour(threatenedHexes, Colours.threatenedHex, 0.8f, true);

            // Interior colour fill
            for (int i = 0; i < threatenedHexes.Count; i++)
            {
                MergeHexColour(threatenedHexes[i], Colours.threatenedHex, 0.4f, false);
            }
        }

        /// <summary>
        /// Gives a bob of 0 to 2 units from a triangle wave with period 360 + 20i and phase 30i.
        /// Different i values bob out of step. For i 0 and animTime 270: 270 / 180 = 1.5, which
        /// folds to 0.5, giving a lift of 1.
        /// </summary>
        static Vector3 FloatShip(Vector3 modelPosition, int i)
        {
            float shipOscilationTime = (Shared.animTime % (360 + (20 * i)) + (30 * i));
            shipOscilationTime %= 360 + (20 * i);
            shipOscilationTime /= (180 + (10 * i));
            if (shipOscilationTime > 1)
                shipOscilationTime = 2 - shipOscilationTime;
            modelPosition = modelPosition + new Vector3(0, shipOscilationTime * 2, 0);

            return modelPosition;
        }


    }
}
