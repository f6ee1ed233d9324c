/*
 * Builds the computer player's list of candidate moves for the ship whose turn it is, and draws
 * the fleet combat scene each frame. BasicAI takes every reachable square from the movement tables
 * and scores it three ways: the fire it would draw from hostile units, how much closer it brings
 * the ship to hostile ships and planets, and the damage each of its own weapons could deal from
 * there. It returns these as AIMove entries. Weapons that fire from the same square and facing are
 * merged into one entry. While scoring, it moves missiles temporarily and overwrites weapon arcs
 * and counters, so it restores all of them before returning. DrawUnderUI draws the scene in a
 * fixed order: background, optional planet, chart plane, weapon fire, missile lines, ships with
 * shields and field effects, then nebulae and explosions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX.Direct3D9;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

// NOTE: I don't put anything in here that the enemy needs to see, because the enemy might hack it. Such as it is.
namespace Predestination
{
    public partial class FleetCombat : GameScreen
    {
        #region AI

        // If you ever rewrite the AI from scratch, you'll need to completely rewrite this function. I'd focus on it first
        // if I wanted to improve the AI's fleet combat abilities. At the moment it's a one-ply algorithm, the most basic of
        // Artificial Intelligence algorithms to play games.

        // That said, I'd suggest rewriting the whole thing into a fully completed Alpha-Beta prune if you want a close-to-perfect
        // AI... but the AI would be unplayable, and would take 5 years to make, and that's not happening in modern games, 
        // and certainly not when some grad student has already spent their life writing this thing.

        // so this here will do nicely.


        // Returns lower-val things than better options
        private List<AIMove> BasicAI()
        {
            // which weapons have been fired recently

            List<int> cooldownLeft=new List<int>();
            List<int> ammoLeft = new List<int>();
            List<int> ammoRegenerationTurnsWaited = new List<int>();

            // The three lists record each weapon's cooldown, ammo and regeneration counter by
            // index. The loop near the end writes them back in the same order, so the weapons
            // leave the evaluation with the counters they entered with, whatever the simulated
            // calls below change.
            for(int i=0;i<activeShip.weapons.Count;i++)
            {
                cooldownLeft.Add(activeShip.weapons[i].cooldownLeft);
                ammoLeft.Add(activeShip.weapons[i].ammo);
                ammoRegenerationTurnsWaited.Add(activeShip.weapons[i].ammoRegenerationTurnsWaited);
            }
   

            // The AI makes it's choice based solely on this list.
            List<AIMove> possibleMoves = new List<AIMove>();

            

            // work out where it can move.
            WorkOutMoveCostForMap(activeShip);

            // Arcs are rebuilt for the ship's real square. asx keeps that square, so every
            // candidate's approach gain below is measured from where the ship stands now, not from
            // where a path ends.
            activeShip.RefreshAllWeaponArcs(numGridsx, numGridsy);
            int asx=activeShip.centreSquare;// activeShip Square index;

            // For each square it could potentially move to...
            for (int h = 0; h < moveCost.Length; h++)
            {
                // Entries of 99 or more in moveCost are treated as unreachable and skipped. Each
                // remaining index h yields one move-only candidate, plus firing candidates for the
                // square it leads to.
                if (moveCost[h] < 99)
                {

                    // How much damage would this movement cause?

                    float movementDamageDone = 0f;
                    // Until a path is read, the candidate keeps the ship on its present square
                    // with its present facing. This is also what every h yields when no move
                    // points are left, so in that case all candidates share one square and facing.
                    int moveTo = asx;
                    int moveFacingTo = activeShip.facing;
                    AIMove nextMove = new AIMove(currentShipTurn);

                    // The threat scan runs only while the ship still has move points. Without
                    // them, movementDamageDone stays 0 for every candidate.
                    if (activeShip.movePointsLeft > 0)
                    {
                        
                        // will any enemy ships fire at us from here?
                        if (movePaths[h].Count > 0)
                        {
                            // The last hex of the stored path is the destination, and moveFacing
                            // holds the facing on arrival. An empty path leaves the ship where it
                            // is.
                            moveTo = movePaths[h][movePaths[h].Count - 1];
                            moveFacingTo = moveFacing[h];
                        }
                        
                        for (int j = 0; j < ships.Count; j++)
                        {
                            // A unit counts as a possible shooter only if it is alive, owned by
                            // someone else, visible (not cloaked, or already discovered), not
                            // flagged notAShip, and not held by a stasis weapon. A null stasis
                            // list means nothing is held.
                            bool targeted = false;

                            if (ships[j].state == Ship.ShipState.Alive && ships[j].owner != activeShip.owner)
                            {
                                if (!ships[j].cloaked || ships[j].discovered)
                                {
                                    if (!ships[j].notAShip)
                                    {
                                        if (stasisWeaponsTarget == null || !stasisWeaponsTarget.Contains(ships[j]))
                                        {
                                            targeted = true;
                                        }
                                    }
                                }
                            }// and about a million other criteria

                            // find the ships that would fire at us if we moved here
                            if (targeted)
                            {
                                // if it's a missile, does it have a move to hit us this go?
                                bool allowed = true;
                                // oldJX keeps the unit's square so that a missile or drone moved
                                // for the test below can be put back afterwards.
                                int oldJX =ships[j].centreSquare;
                                bool moveTemporarilyAndBack = false;
                                // Missiles and drones count only if they can reach their goal this
                                // turn. The goal is the active ship's present square when they
                                // target it, otherwise a hex target of 0 or more. The quick
                                // distance to the goal must be strictly below the unit's speed:
                                // with speed 4, a distance of 3 passes and 4 does not. A passing
                                // unit is moved onto the goal and its arcs are rebuilt, so its
                                // weapons are tested from where it would end up.
                                if ((ships[j].missile || ships[j].drone))
                                {
                                    allowed = false;
                                    if (ships[j].shipTarget == activeShip)
                                    {
                                        if (DistanceBetweenHexesQuickAndDirty(ships[j].centreSquare, ships[j].shipTarget.centreSquare) < ships[j].speed)
                                        {
                                            allowed = true;
                                            moveTemporarilyAndBack = true;
                                            ships[j].Move(ships[j].shipTarget.centreSquare);
                                            ships[j].RefreshAllWeaponArcs(numGridsx, numGridsy);
                                        }
                                    }
                                    else if (ships[j].hexTarget >= 0)
                                    {
                                        if (DistanceBetweenHexesQuickAndDirty(ships[j].centreSquare, ships[j].hexTarget) < ships[j].speed)
                                        {
                                            allowed = true;
                                            moveTemporarilyAndBack = true;
                                            ships[j].Move(ships[j].hexTarget);
                                            ships[j].RefreshAllWeaponArcs(numGridsx, numGridsy);
                                        }
                                    }
                                }
                                

                                if (allowed)
                                {
                                    // for each ship that might fire at us
                                    for (int k = 0; k < ships[j].weapons.Count; k++)
                                    {
                                        // if this weapon is in range of us
                                        if (ships[j].weapons[k].realWeapon)
                                        {

                                            // Only real weapons whose present arc covers the
                                            // candidate square can hurt this candidate. Bombs and
                                            // weapons that can only shoot missiles are left out of
                                            // the threat.
                                            if (ships[j].weapons[k].squares.Contains(moveTo))
                                            {
                                                // The angle is taken from the shooter and the ship
                                                // at currentShipTurn as they stand now, while the
                                                // range runs from the shooter to the candidate
                                                // square. SimulateAttack's three components are
                                                // weighted by the shield, armour and death factors
                                                // and scaled by the moving-into-range factor. The
                                                // sums add up over every shooter and weapon, so a
                                                // square inside several arcs scores worse.
                                                if (ships[j].weapons[k].type != Weapon.WeaponType.Bomb && !ships[j].weapons[k].CanOnlyFireAtMissiles)
                                                {
                                                    // We have a chance of being hit by this weapon.
                                                    // So, what's the result?

                                                    // Work out the angle of attack, based on the relative facing of our ship
                                                    double angle = CalculateAngleOfAttack(ships[j], ships[currentShipTurn]);




                                                    // Tee hee. This is going to be a really really slow function for the tiny omnipotent AI computer that Stars! uses.
                                                    Vector3 aivec = activeShip.SimulateAttack(
                                                        ships[j], ships[j].weapons[k],
                                                        DistanceBetweenHexesQuickAndDirty(ships[j].centreSquare, moveTo),
                                                        (float)angle, GameOptions.AIFleetCombatAttackSimulations);

                                                    // How badly do we fare?
                                                    movementDamageDone += GameOptions.AIFleetCombatMovingIntoFireRangeFactor * (aivec.X * GameOptions.AIFleetCombatShieldFactor + aivec.Y * GameOptions.AIFleetCombatArmourFactor + aivec.Z * GameOptions.AIFleetCombatDeathFactor);
                                                }
                                            }
                                        }
                                    }


                                }// end allowed

                                // Units moved for the test go back to their old square with their
                                // move points reset to their speed and their arcs rebuilt. This
                                // keeps the board as it was for the next candidate and for real
                                // play.
                                if (moveTemporarilyAndBack)
                                {
                                    ships[j].Move(oldJX);
                                    ships[j].movePointsLeft = ships[j].speed;
                                    ships[j].RefreshAllWeaponArcs(numGridsx, numGridsy);
                                }
                            }
                        }// end j
                    }

                    // how much closer will this bring us to other ships?
                    float distanceClosedIn = 0f;
                    // Only gains count. The total starts at 0 and keeps the largest drop in world
                    // distance, from the present square to the candidate, towards any square of a
                    // live hostile unit not flagged notAShip, so moving away scores 0. The planet
                    // and ship values are set only when that maximum rises, so one of them can
                    // hold an earlier, smaller gain. For example, a ship gain of 3 followed by a
                    // planet gain of 5 leaves ships at 3, planet at 5 and the total at 5.
                    float distanceClosedInToShips = 0f;
                    float distanceClosedInToPlanet = 0f;
                    int targetSq = -1;
                    for (int j = 0; j < ships.Count; j++)
                    {
                        if (ships[j].state == Ship.ShipState.Alive && ships[j].owner != activeShip.owner)
                        {
                            if (!ships[j].notAShip)
                            {
                                for (int k = 0; k < ships[j].squares.Count; k++)
                                {
                                    int sq = ships[j].squares[k];
                                    float oldDist = Vector3.Distance(centres[asx].Position, centres[sq].Position);
                                    float newDist = Vector3.Distance(centres[moveTo].Position, centres[sq].Position);
                                    if (oldDist - newDist > distanceClosedIn)
                                    {
                                        distanceClosedIn = oldDist - newDist;
                                        if (ships[j].isPlanet)
                                        {
                                            distanceClosedInToPlanet = distanceClosedIn;
                                        }
                                        else
                                        {
                                            distanceClosedInToShips = distanceClosedIn;
                                        }
                                        targetSq = j;
                                    }

                                }
                            }

                        }
                    }

                    // The move-only candidate records the damage expected from standing here and
                    // the three gains scaled by the distance factor. It fires nothing when added,
                    // but firing entries for the same square and facing are merged into it below.
                    nextMove.howMuchDamageDoneToMe = movementDamageDone;
                    nextMove.howMuchDistanceClosedIn = distanceClosedIn * GameOptions.AIFleetCombatDistanceFactor;
                    nextMove.howMuchDistanceClosedInToPlanet = distanceClosedInToPlanet * GameOptions.AIFleetCombatDistanceFactor;
                    nextMove.howMuchDistanceClosedInToShips = distanceClosedInToShips * GameOptions.AIFleetCombatDistanceFactor;
                    nextMove.squareToMoveTo = moveTo;
                    nextMove.directionFacing = moveFacingTo;
                    possibleMoves.Add(nextMove);

                    // for each possible weapon, if we were in any given firing range, then how much damage would we do?
                    List<int> planetsThatCouldDie = new List<int>();
                    // planetsThatCouldDie holds the indices of any units, not only planets, whose
                    // simulated hit from this square showed a kill chance; later weapons at the
                    // same square skip them. It is rebuilt for each h. A ship held by a stasis
                    // weapon gets no firing candidates, only the move-only one.
                    if (stasisWeaponsTarget == null || !stasisWeaponsTarget.Contains(ships[currentShipTurn]))
                    {
                        for (int weapon = 0; weapon < activeShip.weapons.Count; weapon++)
                        {
                            List<int> squares = new List<int>();
                            // Weapons that ignore range keep an empty square list and pass on the
                            // ignoreRange test below. For the others, the firing map is worked out
                            // from a dummy ship with the same owner, speed and class, placed at
                            // the candidate square and facing. This overwrites the weapon's real
                            // squares, which is why arcs are rebuilt for the real ship before
                            // returning.
                            if (!activeShip.weapons[weapon].ignoreRange)
                            {
                                Ship dummyShip = new Ship(null, activeShip.owner);
                                dummyShip.speed = activeShip.speed;

                                dummyShip.shipClass = activeShip.shipClass;
                                dummyShip.Move(nextMove.squareToMoveTo, nextMove.directionFacing);
                                activeShip.weapons[weapon].UpdateFiringMap(dummyShip, numGridsx, numGridsy);
                                squares.AddRange(activeShip.weapons[weapon].squares);
                            }

                            {
                                for (int i = 0; i < ships.Count; i++)
                                {
                                    if (!planetsThatCouldDie.Contains(i))
                                    {
                                        if (!ships[i].notAShip)
                                        {
                                            // Missile-only weapons are paired only with missiles,
                                            // and bombs only with planets. Units flagged notAShip
                                            // are never targets.
                                            if (!activeShip.weapons[weapon].CanOnlyFireAtMissiles || ships[i].missile)
                                            {
                                                if (activeShip.weapons[weapon].type != Weapon.WeaponType.Bomb || ships[i].isPlanet)
                                                {
                                                    // Each square of a multi-hex target is tried in
                                                    // turn. The first square that is in range (or any
                                                    // square, for ignoreRange weapons) while the unit is
                                                    // alive, hostile and visible gets scored, and the
                                                    // break below stops the scan, so each target is
                                                    // scored at most once per weapon.
                                                    for (int j = 0; j < ships[i].squares.Count; j++)
                                                    {
                                                        int sq = ships[i].squares[j];


                                                        if (ships[i].state == Ship.ShipState.Alive && ships[i].owner != activeShip.owner && (activeShip.weapons[weapon].ignoreRange || squares.Contains(sq))
                                                             && (!ships[i].cloaked || ships[i].discovered))
                                                        {
                                                            float damageDealt = 0f;
                                                            // Each firing candidate starts as one weapon aimed
                                                            // at one target from the candidate square and
                                                            // facing.
                                                            AIMove nextMove2 = new AIMove(currentShipTurn);
                                                            nextMove2.squareToMoveTo = moveTo;
                                                            nextMove2.directionFacing = moveFacingTo;
                                                            nextMove2.whichShipToFireOn.Add(i);
                                                            nextMove2.whichWeaponToFire.Add(weapon);

                                                            // Tee hee. This is going to be a really really slow function for the tiny omnipotent AI computer that Stars! uses.

                                                            // Work out the angle of attack, based on the relative facing of our ship
                                                            double angle = CalculateAngleOfAttack(ships[currentShipTurn], ships[i]);


                                                            // Here the target is the side being simulated, with
                                                            // the active ship as shooter and the range running
                                                            // from the candidate square to the matched target
                                                            // square. The result is weighted with the same
                                                            // shield, armour and death factors as the threat,
                                                            // but scaled by the deal-damage factor.
                                                            Vector3 aivec = ships[i].SimulateAttack(
                                                                activeShip, activeShip.weapons[weapon],
                                                                DistanceBetweenHexesQuickAndDirty(moveTo, sq),
                                                                (float)angle, GameOptions.AIFleetCombatAttackSimulations);
                                                            // How badly do we fare?
                                                            damageDealt += GameOptions.AIFleetCombatDealDamageFactor * (aivec.X * GameOptions.AIFleetCombatShieldFactor
                                                            + aivec.Y * GameOptions.AIFleetCombatArmourFactor + aivec.Z * GameOptions.AIFleetCombatDeathFactor);
                                                            // A positive third component is taken as a kill
                                                            // chance, so this target is skipped by the remaining
                                                            // weapons at this square.
                                                            if (aivec.Z > 0f)
                                                            {
                                                                planetsThatCouldDie.Add(i);
                                                            }


                                                            nextMove2.howMuchDistanceClosedIn = distanceClosedIn * GameOptions.AIFleetCombatDistanceFactor;
                                                            nextMove2.squareToMoveTo = moveTo;
                                                            nextMove2.directionFacing = moveFacingTo;
                                                            // A firing entry carries the same damage-to-me as
                                                            // the move-only entry, and only the total distance
                                                            // gain, not the separate planet and ship gains.
                                                            nextMove2.howMuchDamageDoneToMe = movementDamageDone;
                                                            nextMove2.howMuchDamageDoneToEnemy = damageDealt;

                                                            // The merge goes into every earlier entry with the
                                                            // same square and facing that does not already use
                                                            // this weapon, including the move-only entry. A new
                                                            // entry is added only when every match already uses
                                                            // it. Example with weapons A, B and enemies X, Y at
                                                            // one square: A→X joins the move-only entry E; A→Y
                                                            // finds E holding A, so a new entry F is made; B→X
                                                            // joins both E and F; B→Y finds both holding B and
                                                            // makes G.
                                                            bool found = false;
                                                            // if it's in a list already, just attack with another weapon in the same move
                                                            foreach (AIMove move2 in possibleMoves)
                                                            {
                                                                if (move2.squareToMoveTo == nextMove2.squareToMoveTo
                                                                 && move2.directionFacing == nextMove2.directionFacing && !move2.whichWeaponToFire.Contains(nextMove2.whichWeaponToFire[0]))
                                                                {
                                                                    move2.whichShipToFireOn.Add(nextMove2.whichShipToFireOn[0]);
                                                                    move2.whichWeaponToFire.Add(nextMove2.whichWeaponToFire[0]);
                                                                    move2.howMuchDamageDoneToEnemy += nextMove2.howMuchDamageDoneToEnemy;
                                                                    found = true;
                                                                }
                                                            }

                                                            if (!found)
                                                            {
                                                                possibleMoves.Add(nextMove2);
                                                            }
                                                            // Stops the scan over this target's remaining
                                                            // squares once it has been scored for this weapon.
                                                            break;
                                                        }// end if(ships[i].targeted...
                                                    }// end for
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }// end for
                    }
                }
            }// end for h

            // Writes back the counters recorded at the start, by the same index.
            for (int i = 0; i < activeShip.weapons.Count; i++)
            {
                activeShip.weapons[i].cooldownLeft = cooldownLeft[i];
                activeShip.weapons[i].ammo = ammoLeft[i];
                activeShip.weapons[i].ammoRegenerationTurnsWaited = ammoRegenerationTurnsWaited[i];
            }

            // The move tables and arcs are rebuilt for the ship's real square, replacing the arcs
            // the dummy-ship firing maps left on the weapons, before the list is returned.
            WorkOutMoveCostForMap(activeShip);

            activeShip.RefreshAllWeaponArcs(numGridsx, numGridsy);
            return possibleMoves;
        }
        /// <summary>
        /// Splits each index by numGridsx into a quotient and a remainder, then returns the larger
        /// gap plus half the smaller, rounded down. With numGridsx 10, hexes 0 and 23 give gaps 2
        /// and 3, so the result is 3 + 2/2 = 4. The same hex gives 0. No path search is involved,
        /// so obstacles are not taken into account.
        /// </summary>
        private int DistanceBetweenHexesQuickAndDirty(int startHex, int endHex)
        {

            int startX = startHex / numGridsx;
            int startY = startHex % numGridsx;
            int endX = endHex / numGridsx;
            int endY = endHex % numGridsx;
            int xDistance = Math.Abs(startX - endX);
            int yDistance = Math.Abs(startY - endY);
            // I'm pretty sure this is suited to hex grids
            int hexyDistance = Math.Max(xDistance, yDistance) + Math.Min(xDistance, yDistance) / 2;
            return hexyDistance;


        }
        #endregion

        // I think the rule for FleetCOmbat should be that to start the game,
        // you use "FadeTo()". To finish the game, after doing lots of stuff you
        // call "EndCombat()". You don't need to do anything else. All setup code will be done
        // in the Update() function. Don't try to pre-empt that. such as putting a setup function 
        // in in FadeTo or Constuctor.


        public override void DrawUnderUI(ref GameTime gameTime)
        {
            {
                // bigframe counts calls. The first call clears and draws only the threatened
                // hexes, then clears again; every later call draws the full scene. Both depth and
                // colour are cleared to black first on every call.
                bigframe++;
                // weird XNA 4.0 bug. only happens in 64-bit version. 
                // For some reasons, depth stencil isn't initialised on the first frame
                // of drawing when set. So lets cover it up here.
                Shared.Device.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1f, 0);
                    
                // fade out music
                float u = 1f - transitionPosition;
                // Music volume follows 1 - transitionPosition, so it falls as the transition
                // advances; a transition position of 0.25 gives volume 0.75.
                Music.SetVolume("Fleet Combat", u,true);
  

                DrawThreatenedHexes();

                if (bigframe == 1)// weird XNA bug
                {
                    Shared.Device.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1f, 0);
                }
                else
                {
                    // viewMatrix keeps the camera matrix taken between the two camera updates.
                    Shared.cameraFleet.Update(true);
                    viewMatrix = Shared.cameraFleet.viewMatrix;
                    Shared.cameraFleet.Update(true);





                    DrawBackground(gameTime);

                    // draw planet in realtime, since we allow planetary bombardments from fleet combat
                    if (GameOptions.fleetCombatRealtimePlanet && planet != null)
                    {
                        // World tranforms so we can move/rotate the camera directly over the planet
                        Matrix xRot = Matrix.CreateRotationX(Shared.cameraFleet.updownRot);
                        // The planet view reuses the fleet camera's three rotation angles, follows
                        // them with a fixed base turn, moves the result to a fixed point, and
                        // inverts that into a view matrix. The planet therefore turns with the
                        // fleet camera while the eye stays in one place. The projection copies the
                        // fleet camera's field of view, aspect ratio and depth range.
                        Matrix yRot = Matrix.CreateRotationY(Shared.cameraFleet.leftrightRot);
                        Matrix zRot = Matrix.CreateRotationZ(Shared.cameraFleet.zRot);
                        Matrix baseRot = Matrix.CreateRotationX((float)Math.PI / 2) * Matrix.CreateRotationY((float)Math.PI) * Matrix.CreateRotationZ(-(float)Math.PI / 2);
                        Matrix matrix = xRot * yRot * zRot * baseRot;
                        Vector3 planetCameraPos = new Vector3(861280, 1325920, 1613120);
                        matrix *= Matrix.CreateTranslation(planetCameraPos);
                        Matrix planetViewMatrix = Matrix.Invert(matrix);
                        Matrix planetProjMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(Shared.cameraFleet.field),
                            Shared.cameraFleet.Viewport.Width / (float)Shared.cameraFleet.Viewport.Height,
                            Shared.cameraFleet.Viewport.MinDepth, Shared.cameraFleet.Viewport.MaxDepth);

                        // The terrain is drawn first, alpha blended with depth read and write on,
                        // so it fills the depth buffer.
                        GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);// planet itself
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                        PlanetScreen.instance.terrain.Draw(Shared.frame, planetViewMatrix, planetProjMatrix, planetCameraPos);

                        // oceans
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        // Water and fog follow additively with depth off, so they add light over
                        // the terrain already drawn.
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                        PlanetScreen.instance.terrain.DrawWater(Shared.animTime, planetViewMatrix, planetProjMatrix, planetCameraPos);

                        // fog of war layer
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                        PlanetScreen.instance.terrain.DrawJustFog(Shared.frame, planetViewMatrix, planetProjMatrix, planetCameraPos);
                    }


                    // The state is set back to alpha blend with depth off for the star chart plane
                    // and the movement ghost.
                    GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                    GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);


                    DrawStarChartPlane(10f);

                    DrawActiveShipMovementGhost();

                    // Beam and projectile shots are drawn here as screen-space sprites, but only
                    // while the combat state is Firing and the weapon has graphics. Other weapon
                    // types draw nothing at this point.
                    if (State.state == FleetCombatState.FleetCombatStateInternal.Firing)
                    {
                        if (!State.weaponBeingFired.noGraphics)
                        {
                            // if projectile or beam weapon, predraw up here
                            if (State.weaponBeingFired.type == Weapon.WeaponType.Beam || State.weaponBeingFired.type == Weapon.WeaponType.Projectile)
                            {
                                if (State.weaponBeingFired.type == Weapon.WeaponType.Beam)
                                {
                                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                                    GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                                }
                                else
                                {
                                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                                    GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

                                }
                                Texture2D weaponTexture = Weapon.FetchTexture(State.weaponBeingFired.weaponTexture);
                                // Sprite size starts at 5 and is set by the attacker's class:
                                // cruiser 6, battleship 8, structure 10, fighter 2, DoomStar 20.
                                // Projectiles then double it, so a battleship's projectile is 16
                                // across.
                                int spriteSize = 5;
                                if (State.shipAttacking.shipClass == Ship.ShipClass.Cruiser)
                                {
                                    spriteSize = 6;
                                }
                                if (State.shipAttacking.shipClass == Ship.ShipClass.Battleship)
                                {
                                    spriteSize = 8;
                                }
                                if (State.shipAttacking.shipClass == Ship.ShipClass.Structure)
                                {
                                    spriteSize = 10;
                                }
                                if (State.shipAttacking.shipClass == Ship.ShipClass.Fighter)
                                {
                                    spriteSize = 2;
                                }
                                if (State.shipAttacking.shipClass == Ship.ShipClass.DoomStar)
                                {
                                    spriteSize = 20;
                                }
                                if (State.weaponBeingFired.type == Weapon.WeaponType.Projectile)
                                {
                                    spriteSize *= 2;
                                }

                                Vector4 col = Level.races[State.shipAttacking.owner].colour.ToVector4();
                                col = new Vector4(1f, 1f, 1f, 1f);
                                // Only the alpha changes over State.Progress. It forms a triangle,
                                // 0 at the start and end and 1 at the middle. The first half is
                                // raised to the 8th power and multiplied by 8; the second half is
                                // squared and doubled. Progress 0.25 gives 0.5^8*8 ≈ 0.03, and
                                // 0.75 gives 0.5^2*2 = 0.5. At 0.5 it gives 2, which saturates
                                // when packed into a Color.
                                col.W *= (0.5f - Math.Abs(State.Progress - 0.5f)) * 2;
                                if (State.Progress < 0.5f)
                                {
                                    col.W = (float)Math.Pow(col.W, 8d);
                                    col.W *= 8f;
                                }
                                else
                                {
                                    col.W = (float)Math.Pow(col.W, 2d);
                                    col.W *= 2f;
                                }
                                Color color = new Color(col);

                                // Both ends are lifted 6 units and projected to screen space with
                                // the fleet camera. The beam line runs from the target's point to
                                // the attacker's.
                                Vector3 posEnd = FleetCombatState.GetPosition(State.shipBeingAttacked);
                                posEnd.Y += 6;
                                Vector3 screenPosEnd = Shared.cameraFleet.Viewport.Project(posEnd, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                                Vector2 posEnd2D = new Vector2(screenPosEnd.X, screenPosEnd.Y);

                                Vector3 pos = FleetCombatState.GetPosition(State.shipAttacking);
                                pos.Y += 6;
                                Vector3 screenPos = Shared.cameraFleet.Viewport.Project(pos, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                                Vector2 pos2D = new Vector2(screenPos.X, screenPos.Y);

                                if (State.weaponBeingFired.type == Weapon.WeaponType.Beam)
                                {
                                    SpriteBatchXNA.DrawLineWithGraphic(posEnd2D, pos2D, color, spriteSize, weaponTexture);
                                }
                                else if (State.weaponBeingFired.type == Weapon.WeaponType.Projectile)
                                {
                                    // One projectile per pattern item
                                    for (int i = 0; i < State.weaponBeingFired.bulletPattern.Length; i++)
                                    {
                                        // Each pattern slot gets an equal share of the firing
                                        // time, and a bullet shows only while its p lies in 0..1
                                        // and its slot is positive. With a 4-slot pattern at
                                        // progress 0.6, p is 2.4 - i, so only slot 2 shows, 40% of
                                        // the way from the attacker to the target.
                                        float p = ((State.Progress * State.weaponBeingFired.bulletPattern.Length) - i);
                                        if (State.weaponBeingFired.bulletPattern[i] > 0 && p >= 0 && p <= 1)
                                        {
                                            Vector2 newp = pos2D + (posEnd2D - pos2D) * p;
                                            int size = spriteSize;
                                            Rectangle posRect = new Rectangle(
                                                (int)(newp.X - size / 2),
                                                (int)(newp.Y - size / 2), size, size);
                                            SpriteBatchXNA.Draw(weaponTexture, posRect, Color.White);
                                        }
                                    }
                                }


                                SpriteBatchXNA.End();
                            }
                        }
                    }

                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                    GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

                    // Live missiles and fighters get a dotted line drawn in their owner's race
                    // colour, with an alpha that rises and falls with Shared.pulse.
                    for (int i = 0; i < ships.Count; i++)
                    {
                        if (ships[i].state == Ship.ShipState.Alive)
                        {
                            if (ships[i].shipClass == Ship.ShipClass.Missile || ships[i].shipClass == Ship.ShipClass.Fighter)
                            {
                                Vector4 col = Level.races[ships[i].owner].colour.ToVector4();
                                col.W = 0.5f + 0.5f * Shared.pulse;
                                Color color = new Color(col);

                                Vector3 pos = FleetCombatState.GetPosition(ships[i]);
                                {
                                    pos.Y += 8f;
                                }
                                Vector3 screenPos = Shared.cameraFleet.Viewport.Project(pos, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                                Vector2 pos2D = new Vector2(screenPos.X, screenPos.Y);


                                // A moving missile or fighter gets a line to the hex it is moving
                                // to. Otherwise, one with a live ship target gets a fainter line
                                // to that target.
                                if (State.state == FleetCombatState.FleetCombatStateInternal.Moving && State.shipMoving == ships[i])
                                {
                                    Vector3 posEnd = instance.centres[State.shipMovingToHex].Position;
                                    {
                                        posEnd.Y += 8f;
                                    }
                                    Vector3 screenPosEnd = Shared.cameraFleet.Viewport.Project(posEnd, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                                    Vector2 posEnd2D = new Vector2(screenPosEnd.X, screenPosEnd.Y);

                                    // The dash length shrinks as speed grows, with integer
                                    // truncation before the multiplication by 10: speed 4 gives
                                    // 15*10 = 150, and speed 7 gives 8*10 = 80.
                                    int dashLength = (int)(60f / ships[i].speed) * 10;

                                    // Don't draw line if it's off-camera
                                    if (screenPosEnd.Z < Shared.cameraFleet.Viewport.MaxDepth && screenPos.Z < Shared.cameraFleet.Viewport.MaxDepth)
                                    {
                                        SpriteBatchXNA.DrawDottedLine(pos2D, posEnd2D, color, 2f, dashLength, true);
                                    }
                                }
                                else if (ships[i].shipTarget != null && ships[i].shipTarget.state == Ship.ShipState.Alive)
                                {
                                    Vector3 pos2 = FleetCombatState.GetPosition(ships[i]);
                                    pos2.Y += 8f;
                                    Vector3 screenPos2 = Shared.cameraFleet.Viewport.Project(pos2, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                                    Vector2 pos2D2 = new Vector2(screenPos2.X, screenPos2.Y);

                                    Vector3 posEnd = FleetCombatState.GetPosition(ships[i].shipTarget);
                                    {
                                        posEnd.Y += 8f;
                                    }
                                    Vector3 screenPosEnd = Shared.cameraFleet.Viewport.Project(posEnd, Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
                                    Vector2 posEnd2D = new Vector2(screenPosEnd.X, screenPosEnd.Y);

                                    int dashLength = (int)(60f / ships[i].speed) * 10;

                                    // The targeting line keeps the colour but multiplies its alpha
                                    // by 0.2.
                                    color = new Color(color.ToVector4() * new Vector4(1f, 1f, 1f, 0.2f));

                                    // Don't draw line if it's off-camera
                                    if (screenPosEnd.Z < Shared.cameraFleet.Viewport.MaxDepth && screenPos2.Z < Shared.cameraFleet.Viewport.MaxDepth)
                                    {
                                        SpriteBatchXNA.DrawDottedLine(pos2D2, posEnd2D, color, 2f, dashLength, true);
                                    }
                                }

                            }
                        }
                    }


                    SpriteBatchXNA.End();

                    // Ships are drawn in list order, each with its model, two shield passes and
                    // its field effects.
                    for (int i = 0; i < ships.Count; i++)
                    {
                        // Note: If you edit any lines, make sure you edit their equivalents in PlanetScreen, and also the Design class 
                        //  ( ! )

                        Vector3 pos = FleetCombatState.GetPosition(ships[i]);
                        Vector3 rot = FleetCombatState.GetRotation(ships[i]);

                        Vector3 snappedFacingPos = pos;
                        // Cruisers get an offset half-way towards the centre of the neighbour at
                        // index (facing + 3) mod 6 in Shared.HexList; facing 4 uses entry 1, for
                        // example. A moving cruiser uses the facing it is turning to.
                        if (ships[i].shipClass == Ship.ShipClass.Cruiser)
                        {
                            // Used to snap on front arc so that cruisers are clearly in the right hex

                            int[] hexList = Shared.HexList(ships[i].centreSquare, numGridsx, numGridsy, true);
                            int facing = ships[i].facing;
                            if (State.state == FleetCombatState.FleetCombatStateInternal.Moving && State.shipMoving == ships[i])
                            {
                                facing = State.shipMovingToFacing;
                            }

                            // find facing centre position
                            snappedFacingPos += 0.5f * (centres[hexList[(3 + facing + 6) % 6]].Position - centres[ships[i].centreSquare].Position);
                        }

                        // For every class except cruisers, snappedFacingPos equals pos, so this
                        // vector is zero.
                        Vector3 directionFacingVector = pos - snappedFacingPos;// show ship as if it was one-hex bigger

                        // Only ships that are not paralyzed get FloatShip's offset; paralyzed ones
                        // stay on their base position. All ships are then raised by 5.
                        if (ships[i].paralyzed == 0)
                        {
                            pos = FloatShip(pos, i);
                        }

                        pos.Y += 5f;

                        // Missiles and drones are drawn only while alive. Any other unit is drawn
                        // in every state except Retreated, so its state is passed on to the model
                        // draw.
                        if ((ships[i].missile || ships[i].drone) && ships[i].state == Ship.ShipState.Alive || ((!ships[i].missile && !ships[i].drone) && ships[i].state != Ship.ShipState.Retreated))
                        {
                            float alpha = 1.0f;
                            // A cloaked ship belonging to Level.myRace is drawn faint, with an
                            // alpha starting at 0.25 and rising with both pulses. Any other
                            // cloaked ship is skipped entirely, shields and effects included.
                            if (ships[i].cloaked)
                            {
                                if (ships[i].owner == Level.myRace)
                                {
                                    alpha = 0.25f + 0.25f * Shared.pulse + 0.25f * Shared.slowPulse;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

                            // Turn missile to face target
                            Quaternion missileQuat = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(rot.Y));


                            // Missiles and fighters face their ship target's square, falling back
                            // to their hex target. A moving one faces its destination instead. The
                            // extra 90-degree turn about Forward points the model nose-first. With
                            // no target at or above 0, the Y rotation above is kept.
                            if (ships[i].shipClass == Ship.ShipClass.Missile || ships[i].shipClass == Ship.ShipClass.Fighter)
                            {


                                int hextarget = ships[i].hexTarget;
                                if (ships[i].shipTarget != null)
                                {
                                    hextarget = ships[i].shipTarget.centreSquare;
                                }
                                if (hextarget >= 0)
                                {
                                    Vector3 from = instance.centres[ships[i].centreSquare].Position;
                                    Vector3 to = instance.centres[hextarget].Position;
                                    if (State.state == FleetCombatState.FleetCombatStateInternal.Moving && State.shipMoving == ships[i])
                                    {
                                        to = instance.centres[State.shipMovingToHex].Position;
                                    }
                                    missileQuat = Shared.GetQuaternionBetweenNormalAndDirectionVector(new Vector3(0, 0, 0), to - from);
                                    // rotate 90 deg round z/x axis so missiles point front-first
                                    Quaternion rot2 = Quaternion.CreateFromAxisAngle(Vector3.Forward, MathHelper.ToRadians(90f));

                                    missileQuat *= rot2;


                                }
                            }


                            ships[i].shipDesign.DrawFleetCombat(Shared.cameraFleet, pos, Quaternion.Identity, missileQuat, ships[i].state, 1f, alpha, i);

                            // Shields are drawn twice, additively with depth on, once with
                            // clockwise culling and once with counter-clockwise culling, so both
                            // windings of the shield geometry are rendered.
                            GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
                            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                            DrawShipShields(i, pos, directionFacingVector);


                            GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
                            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullCounterClockwiseSolid);
                            DrawShipShields(i, pos, directionFacingVector);

                            // Tractor, web and stasis effects share one additive, depth-off sprite
                            // batch per ship.
                            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                            DrawTractorBeamEffects(i);
                            DrawWebbeningEffects(i);
                            DrawStasisFieldEffects(i, pos);
                            SpriteBatchXNA.End();


                        }

                    }


                    MainUI.tooltips.Draw(Color.White);

                    //
                    // render explosion effects
                    //
                    Explosion.ProcessExplosions();

                    // Explosions are advanced first, nebulae are drawn next, and the explosions
                    // are drawn last, after the nebulae.
                    DrawNebulae();

                    Explosion.Draw(Shared.cameraFleet);
                }
            }
        }

        /// <summary>
        /// Draws a shader glow over ship i's model at pos when it is held by a stasis weapon, held
        /// by a dampening weapon while immobilised, cloaked, or caught by a web weapon.
        /// </summary>
        private void DrawStasisFieldEffects(int i, Vector3 pos)
        {
            // && binds tighter than ||, so the dampening test needs immobilised, while the stasis,
            // cloak and web tests stand alone.
            if (stasisWeaponsTarget.Contains(ships[i])
                || dampeningWeaponsTarget.Contains(ships[i]) && ships[i].immobilised || ships[i].cloaked
                || webeningWeaponsTarget.Contains(ships[i]))
            {
                Color colourShield = new Color(0.8f, 0f, 0.8f, 1f);
                float alpha = 0.1f + Shared.slowPulse * 0.25f;
                float scale2 = 1.25f;
                // Later checks override earlier ones: stasis gives blue, and dampening gives
                // purple even when it was not what triggered the draw. Cloak gives white at a
                // lower alpha, and web replaces everything with the animated colour.
                if (stasisWeaponsTarget.Contains(ships[i]))
                {
                    colourShield = new Color(0.25f, 0.25f, 1f, 1f);
                }
                if (dampeningWeaponsTarget.Contains(ships[i]))
                {
                    colourShield = new Color(0.8f, 0f, 0.8f, 1f);
                }
                if (ships[i].cloaked)
                {
                    alpha = 0.05f + 0.05f * Shared.slowPulse;
                    colourShield = new Color(1f, 1f, 1f, 1f);
                    scale2 = 1.25f;
                }
                if (webeningWeaponsTarget.Contains(ships[i]))
                {

                    const float speed = 30f;
                    const float flickerSpeed = 1253;
                    // speed1 advances by 1 every 30 ms. mod1 is a triangle wave with a period of
                    // 60 units (1800 ms), and mod2 one with a period of 44 units (1320 ms),
                    // shifted by 27. At 547 ms, speed1 is 60, so mod1 = 1 and mod2 = |43 - 22|/22
                    // ≈ 0.95, giving an alpha of about 0.14.
                    float speed1 = (float)((Shared.time.TotalGameTime.TotalMilliseconds + flickerSpeed) / speed);
                    float mod1 = Math.Abs((speed1 % 60) - (60f / 2f)) / (60f / 2f);
                    float mod2 = Math.Abs(((speed1 + 27) % 44) - 22) / 22f;

                    // it annoyed me that the orb just kept looping back round to moving in the original
                    // direction. Instead, time it to toggle between opposite directions when at bounceback modifiers.

                    colourShield = new Color(0.5f + 0.5f * mod1, 1f,
                        0.5f + 0.5f * mod2, 0.1f + 0.15f * mod1);
                    alpha = 0.15f * mod1 * mod2;
                }
                // Only the colour's RGB reaches the shader. Time is passed in seconds as frame,
                // together with the chosen alpha.
                stasisEffect.Parameters["ColourShield"].SetValue(colourShield.ToVector3());
                stasisEffect.Parameters["frame"].SetValue((float)((Shared.time.TotalGameTime.TotalMilliseconds) / 1000d));

                stasisEffect.Parameters["alpha"].SetValue(alpha);
                Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(FleetCombatState.GetRotation(ships[i]).Y));
                // currentPosition is zeroed before the shader draw, which gets the Y rotation and
                // pos directly, with scale2 at 1.25 on every path.
                ships[i].shipDesign.currentPosition = Vector3.Zero;
                // because it's a stasis field!
                ships[i].shipDesign.DrawWithShader(Shared.cameraFleet, stasisEffect, rot, pos, 1f, scale2, alpha);
            }
        }
    }
}
