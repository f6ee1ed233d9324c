/*
 * Repaints the tactical hex map every frame and turns player input and missile guidance into
 * combat states. ProcessMapHexColours paints the hexes in a fixed order: later SetHexColour calls
 * overwrite earlier colours and MergeHexColour calls blend over them. It then reads the hovered
 * hex `over` to either start a weapon attack or build a move path and follow it. Moves and attacks
 * are not carried out here; StartShipMoving, AutoTurnMissile and the click handlers queue or
 * interrupt FleetCombatState entries that run later, while TurnShip rotates the active ship
 * directly. The launch methods add mines, missiles and drones to the shared `ships` list, and
 * ProcessStandardWeapon resolves a direct hit, including reflection and nebula effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    /// <summary>
    /// Fleet Combat is the tactical level where ships are sent off to combat each other
    /// ...each ship has speed as it's mp. And mp is equal to the tiles they can move onto. They can turn on the spot though and it doesn't cost anything. But movement cannoy pass another ship.
    /// A battlefield is a graph. Each tile is a node. All a ship does is travel from node to node.
    /// When you mouse over a node, we highlight that node which as a ship uses up move
    /// </summary>
    public partial class FleetCombat : GameScreen
    {
        /// <summary>
        /// The nuts and bolts of mouseover stuff. I am sorry and forgive me.
        /// </summary>
        private void ProcessMapHexColours(bool click, bool leftmousedown, bool rightmousedown, bool leftMouseClicked, bool rightMouseClicked)
        {
            // Nothing is painted until the grid exists. Everything below runs in layers, so a
            // later section can overwrite or blend over what an earlier one painted.
            if (grids != null)
            {
                //go-to colour for when a hex is not mouse over and does not have a path on it
                for (int i = 0; i < numGridsx * numGridsy; i++)
                {
                    //only colour valid move hexes if we aren't white listing, and once we stop moving the ship and the ui represents that. Hence why this else statement is here.
                    if (FleetCombatState.GetState().weaponBeingHighlighted == null
                        && moveCost[i] < 900
                        && (activeShip.missile == false)
                        && activeShip.visible
                        )
                    {
                        // Base layer: a hex counts as a valid move when its move cost is under
                        // 900, no weapon is being highlighted, and the active ship is visible and
                        // not a missile.
                        SetHexColour(i, Colours.validMoveHex);
                    }
                    else
                    {
                        // Every other hex gets the plain grid colour, or full transparency when
                        // the grid option is off, so the overlays below start from a clean base.
                        if (GameOptions.fleetCombatShowGrid)
                        {
                            //boring default hex colour
                            SetHexColour(i, Colours.emptyHex);
                        }
                        else
                        {
                            //invisible hex colour
                            SetHexColour(i, Colours.Transparent);
                        }
                    }
                }




                // Enemy hover and fire-area overlays only apply while no single weapon is
                // selected; with a weapon selected, the firing-arc section further down takes
                // over.
                if (FleetCombatState.GetState().weaponBeingHighlighted == null)
                {
                    //(INVISIBLE ON PURPOSE) highlight all legal tiles to shoot at
                    isMouseOverEnemyShip = false;
                    // foo holds the index of the hovered enemy ship, or -1 when there is none.
                    int foo = -1;
                    // The loop stops at the first live ship that belongs to another race and
                    // covers the hovered hex, so foo is the lowest matching index.
                    for (int i = 0; i < ships.Count && !isMouseOverEnemyShip; i++)
                    {
                        // Ownership is tested against Level.myRace, the local player's race, not
                        // against the active ship's owner.
                        if (ships[i].owner != Level.myRace && ships[i].squares.Contains(over) && ships[i].state == Ship.ShipState.Alive)
                        {
                            isMouseOverEnemyShip = true;
                            foo = i;
                        }
                    }


                    // The hover state is dropped again when the active ship is not the player's,
                    // so hovering during another race's turn neither highlights nor fires.
                    if (activeShip.owner != Level.myRace) isMouseOverEnemyShip = false;



                    //friendly ships will not display beam weapon firing arcs
                    if ((activeShip.missile == false) 
                        && activeShip.drone == false
                        )
                    {
                        // The all-weapons highlight only happens while the radial menu is absent,
                        // or closed with its delay2Second countdown at zero, so a menu interaction
                        // is not read as targeting.
                        if (isMouseOverEnemyShip && (radialMenu == null || (radialMenu != null && (radialMenu.isOpen == false && radialMenu.delay2Second == 0))))
                        {
                            //with all their angles (unskewed as we are looking at everything)
                            HighlightAllActiveWeapons(currentShipTurn, foo);

                            //actually fire at those
                            if (click)
                            {
                                // A click here fires every active weapon of the active ship at the
                                // hovered enemy; the index foo is only valid because
                                // isMouseOverEnemyShip is true on this path.
                                FireAllActiveWeapons(activeShip, ships[foo]);
                            }
                        }

                        //display firing area for all ships

                        //for all ships, can turn it on, or leave it off all the time.

                        if (displayFiringArea)
                        {
                            // Each of the four display toggles paints its own square list,
                            // skipping a list that is still null. Each square is merged twice at
                            // weights 0.25 and 0.5, with the two values of the last flag.
                            if (enemyfireSquares != null)
                            {
                                // Enemy firing area.
                                for (int i = 0; i < enemyfireSquares.Count; i++)
                                {
                                    MergeHexColour(enemyfireSquares[i], Colours.firingArea, 0.25f, false);
                                    MergeHexColour(enemyfireSquares[i], Colours.firingArea, 0.5f, true);
                                }
                            }
                        }

                        // Friendly firing area, same two-pass blend with its own colour.
                        if (displayFiringAreaFriendly)
                        {
                            if (friendlyfireSquares != null)
                            {
                                // A square can sit in several of these lists; the later merges
                                // blend on top of the earlier ones rather than replacing them.
                                for (int i = 0; i < friendlyfireSquares.Count; i++)
                                {
                                    MergeHexColour(friendlyfireSquares[i], Colours.firingAreaFriendly, 0.25f, false);
                                    MergeHexColour(friendlyfireSquares[i], Colours.firingAreaFriendly, 0.5f, true);
                                }
                            }
                        }

                        // Enemy reactive-strike area.
                        if (displayReactiveArea)
                        {
                            // Skipped while the list has not been built.
                            if (enemyreactSquares != null)
                            {
                                for (int i = 0; i < enemyreactSquares.Count; i++)
                                {
                                    MergeHexColour(enemyreactSquares[i], Colours.reactiveStrike, 0.25f, false);
                                    MergeHexColour(enemyreactSquares[i], Colours.reactiveStrike, 0.5f, true);
                                }
                            }
                        }

                        // Friendly reactive-strike area.
                        if (displayReactiveAreaFriendly)
                        {
                            if (friendlyreactSquares != null)
                            {
                                // Same two-pass merge as the other three areas.
                                for (int i = 0; i < friendlyreactSquares.Count; i++)
                                {
                                    MergeHexColour(friendlyreactSquares[i], Colours.reactiveStrikeFriendly, 0.25f, false);
                                    MergeHexColour(friendlyreactSquares[i], Colours.reactiveStrikeFriendly, 0.5f, true);
                                }
                            }
                        }
                    }
                }







                #region valid deployment area
                // During deployment, the allowed area is painted over the base colours. The flags
                // are checked in this order, so only the first one that is set is drawn: ships,
                // then nebulae, cannons, mines.
                if (deployingShips == true)
                {
                    // Ship deployment hexes.
                    for (int i = 0; i < this.shipDeploymentArea.Count; i++)
                    {
                        SetHexColour(this.shipDeploymentArea[i], Colours.validDeploymentArea);
                    }
                }
                else if (deployingNebulae == true)
                {
                    // Nebula deployment hexes.
                    for (int i = 0; i < this.nebulaDeploymentArea.Count; i++)
                    {
                        SetHexColour(this.nebulaDeploymentArea[i], Colours.validDeploymentArea);
                    }
                }
                else if (deployingCannons == true)
                {
                    // Cannon deployment hexes.
                    for (int i = 0; i < this.cannonDeploymentArea.Count; i++)
                    {
                        SetHexColour(this.cannonDeploymentArea[i], Colours.validDeploymentArea);
                    }
                }
                else if (deployingMines == true)
                {
                    // Mine deployment hexes.
                    for (int i = 0; i < this.mineDeploymentArea.Count; i++)
                    {
                        SetHexColour(this.mineDeploymentArea[i], Colours.validDeploymentArea);
                    }
                }
                #endregion




                #region Fade in & out for firing arc

                // Firing arc of the selected weapon, drawn only in the Normal state so it is
                // hidden while a move or attack is animating.
                if (FleetCombatState.GetState().state == FleetCombatState.FleetCombatStateInternal.Normal
                    && FleetCombatState.GetState().weaponBeingHighlighted != null)
                {
                    //available squares to shoot at
                    if (FleetCombatState.GetState().weaponBeingHighlighted.squares != null)
                    {
                        // Each square in the weapon's range is shaded by how far it is from the
                        // shooter.
                        for (int i = 0; i < FleetCombatState.GetState().weaponBeingHighlighted.squares.Count; i++)
                        {
                            // FiringCost gives the distance steps from the active ship to that
                            // square for this weapon.
                            int steps = FleetCombatState.GetState().weaponBeingHighlighted.FiringCost(FleetCombatState.GetState().weaponBeingHighlighted.squares[i], activeShip);

                            // Fades linearly with distance. Example: range 4 gives a divisor of 5;
                            // cost 0 gives 1.0, cost 2 gives 0.6 and cost 4 gives 0.2, so no
                            // square in range reaches zero.
                            float strength = 1f - (steps / (float)(FleetCombatState.GetState().weaponBeingHighlighted.range + 1));

                            // The same strength is passed for both fade arguments.
                            SetHexColour(FleetCombatState.GetState().weaponBeingHighlighted.squares[i], Colours.firingArc, strength, strength);
                        }
                    }





                    // Missile weapons that ignore range also preview their blast around the
                    // hovered hex. The test is over > 0, so hex 0 gets no preview.
                    if (over > 0 && FleetCombatState.GetState().weaponBeingHighlighted.ignoreRange)
                    {
                        if (FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.DumbMissile ||
                                FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.DumbTrackerMissile ||
                                FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.SmartMissile ||
                                FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.SmartTrackerMissile
                            )
                        {
                            // The blast shape comes from the warhead for the active ship's owner:
                            // its range and arc, oriented by the ship's current facing.
                            List<int> explosion = new List<int>();
                            explosion = Shared.RecursiveHexList(over, numGridsx, numGridsy,
                                    FleetCombatState.GetState().weaponBeingHighlighted.warhead(activeShip.owner).range,
                                    FleetCombatState.GetState().weaponBeingHighlighted.warhead(activeShip.owner).arc, activeShip.facing);

                            // When the warhead does not hit its own hex, the centre is taken out.
                            // List.Remove only drops the first copy of that hex.
                            if (FleetCombatState.GetState().weaponBeingHighlighted.warhead(activeShip.owner).hitsOwnHex == false)
                                explosion.Remove(over);

                            // The blast colour is set, not merged, so it replaces the arc shading
                            // on those hexes.
                            for (int i = 0; i < explosion.Count; i++)
                            {
                                SetHexColour(explosion[i], Colours.firingMissileExplosionRadius);
                            }
                        }

                        
                    }
                }

                #endregion






                #region Nebulae
                // Nebulae are blended in after the arcs at 0.5. Each type listed here uses the
                // same colour; a type not listed is not tinted.
                for (int i = 0; i < nebulae.Count; i++)
                {
                    // Cloaking field.
                    if (nebulae[i].type == Nebula.NebulaType.CloakingField)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Ion storm.
                    if (nebulae[i].type == Nebula.NebulaType.IonStorm)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Temporal rift.
                    if (nebulae[i].type == Nebula.NebulaType.TemporalRift)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Temporal rift hole.
                    if (nebulae[i].type == Nebula.NebulaType.TemporalRiftHole)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Flame gas.
                    if (nebulae[i].type == Nebula.NebulaType.FlameGas)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Gravity well.
                    if (nebulae[i].type == Nebula.NebulaType.GravityWell)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Ice cloud.
                    if (nebulae[i].type == Nebula.NebulaType.IceCloud)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                    // Dust cloud.
                    if (nebulae[i].type == Nebula.NebulaType.DustCloud)
                    {
                        MergeHexColour(nebulae[i].squaresCovered, Colours.insideLightningNebula, 0.5f, false);
                    }
                }
                #endregion






                #region Asteroids
                // All asteroid squares are gathered into one list first, then set to the asteroid
                // colour.
                List<int> asteroidSquares = new List<int>();
                for (int i = 0; i < asteroids.Count; i++)
                {
                    // Duplicate squares shared by two asteroids only get painted twice with the
                    // same colour.
                    asteroidSquares.AddRange(asteroids[i].squares);
                }
                for (int i = 0; i < asteroidSquares.Count; i++)
                {
                    // SetHexColour overwrites, so asteroids hide any arc, deployment or nebula
                    // colour painted earlier.
                    SetHexColour(asteroidSquares[i], Colours.asteroidInSquare);
                }

                #endregion





                #region highlight walls/legs/gibs
                // Ship footprints are painted last among the layers, so they blend over everything
                // above.
                for (int i = 0; i < ships.Count; i++)
                {
                    // Dead ships are skipped.
                    if (ships[i].state == Ship.ShipState.Alive)
                    {
                        // Hidden ships are skipped.
                        if (ships[i].visible)
                        {
                            // Own ships always show; other races' ships show only when uncloaked
                            // or discovered.
                            if (ships[i].owner == Level.myRace || ((ships[i].owner != Level.myRace && ships[i].cloaked == false) || ships[i].discovered))
                            {
                                // Mines get a single light blend of their race colour and no path
                                // handling.
                                if (ships[i].mine)
                                {
                                    // Mine footprint at weight 0.4.
                                    MergeHexColour(ships[i].squares, Level.races[ships[i].owner].hexColourInTacticalCombat, 0.4f, false);
                                }
                                else
                                {
                                    // Unless preservePath is set, the drawn path of every ordinary
                                    // ship is cleared each frame; missiles and drones keep theirs.
                                    // The path branch further down rebuilds the active ship's
                                    // path.
                                    if (!preservePath)
                                        if (!ships[i].missile && !ships[i].drone)
                                        {
                                            // Fresh highlight points.
                                            ships[i].highlightpath = new List<Vector3>();
                                            // Empty vertex buffer.
                                            ships[i].path = new VertexPositionColor[0];
                                        }

                                    //because we are animating a move, if this is the current running ship - we want to calculate the hexes differently!
                                    float reverseHighlight = 0f;
                                    List<int> forwardsHighlight = null;

                                    // While moving, the glow is split between the ship's squares
                                    // and the footprint at the hex and facing it is moving to.
                                    if (FleetCombatState.GetState().state == FleetCombatState.FleetCombatStateInternal.Moving
                                        && FleetCombatState.GetState().shipMoving == ships[i])
                                    {
                                        // Example: at Progress 0.25, reverseHighlight is 0.75. The
                                        // ship's squares then get 0.6 × 0.25 = 0.15 and the
                                        // destination footprint gets 0.6 × 0.75 = 0.45.
                                        reverseHighlight = 1f - FleetCombatState.GetState().Progress;
                                        // Footprint the ship will cover at the target hex and
                                        // facing; the last argument is passed as false.
                                        forwardsHighlight = ships[i].Squares(FleetCombatState.GetState().shipMovingToFacing, FleetCombatState.GetState().shipMovingToHex, false);
                                    }


                                    #region own colour
                                    // The ship whose turn it is gets the brighter glow colour. All
                                    // others get the normal race colour at fixed weights.
                                    if (i == currentShipTurn)
                                    {
                                        // Two merges at 0.6 and 0.85 scaled by (1 −
                                        // reverseHighlight). When the ship is not moving, this is
                                        // simply 0.6 and 0.85.
                                        MergeHexColour(ships[i].squares, Level.races[ships[i].owner].hexColourInTacticalCombatGlow, 0.6f * (1f - reverseHighlight), false);
                                        MergeHexColour(ships[i].squares, Level.races[ships[i].owner].hexColourInTacticalCombatGlow, 0.85f * (1f - reverseHighlight), true);

                                        // Only present while the ship is animating.
                                        if (forwardsHighlight != null)
                                            MergeHexColour(forwardsHighlight, Level.races[ships[i].owner].hexColourInTacticalCombatGlow, 0.6f * (reverseHighlight), false);

                                        // Second pass on the destination footprint, matching the
                                        // 0.85 weight above.
                                        if (forwardsHighlight != null)
                                            MergeHexColour(forwardsHighlight, Level.races[ships[i].owner].hexColourInTacticalCombatGlow, 0.85f * (reverseHighlight), true);
                                    }
                                    else
                                    {
                                        // Other ships: fixed two-pass blend at 0.25 and 0.8.
                                        MergeHexColour(ships[i].squares, Level.races[ships[i].owner].hexColourInTacticalCombat, 0.25f, false);
                                        MergeHexColour(ships[i].squares, Level.races[ships[i].owner].hexColourInTacticalCombat, 0.8f, true);
                                    }
                                    #endregion
                                }
                            }


                        }
                    }
                }
                #endregion







                #region highlight ships
                //highlight ships
                if (
                        (activeShip.missile == false) &&
                        activeShip.ai == false
                    )
                {
                    // Mouse interaction only in the Normal state, with a valid hovered hex, and
                    // only when this frame's click has not already been taken by a menu. The outer
                    // check also excludes AI-controlled and missile active ships.
                    if (over >= 0 &&
                        FleetCombatState.GetState().state == FleetCombatState.FleetCombatStateInternal.Normal &&
                        activeShip.missile == false &&
                        Shared.interactedWithMenu == false
                        )
                    {
                        //we are targetting something and not constructing a path
                        if (FleetCombatState.GetState().weaponBeingHighlighted != null)
                        {

                            // -99 means no ship is under the mouse; shipmouseovercache uses the
                            // same sentinel.
                            int targetedShip = -99;

                            // Unlike the enemy hover loop above, this one does not stop early, so
                            // the highest-index match wins. It accepts ships of any owner except
                            // the one whose turn it is.
                            for (int i = 0; i < ships.Count; i++)
                            {
                                if (ships[i].state == Ship.ShipState.Alive)
                                {
                                    if (ships[i].cloaked == false || ships[i].discovered)
                                    {
                                        if ((i != currentShipTurn) && ships[i].squares.Contains(over))
                                        {
                                            targetedShip = i;
                                        }
                                    }
                                }
                            }

                            // Leaving every ship resets preservePath and the hover cache.
                            if (targetedShip == -99)
                            {
                                preservePath = false;
                                shipmouseovercache = -99;
                            }

                            // Hover feedback only while neither button is held.
                            if (leftmousedown == false && rightmousedown == false)
                            {
                                //just mouseovered, so show the firing arc to the ship for a bit, and the line of sight (mesh)
                                if (targetedShip != -99 &&
                                    ships[targetedShip].owner != activeShip.owner &&
                                                            (!ships[targetedShip].cloaked || ships[targetedShip].discovered)
                                    && (FleetCombatState.GetState().weaponBeingHighlighted.squares.Contains(over) || FleetCombatState.GetState().weaponBeingHighlighted.ignoreRange)
                                    && (FleetCombatState.GetState().weaponBeingHighlighted.CanOnlyFireAtMissiles == false ||
                                        (FleetCombatState.GetState().weaponBeingHighlighted.CanOnlyFireAtMissiles && ships[targetedShip].missile))
                                    && ((ships[targetedShip].isPlanet == true && FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.Bomb) ||
                                        (FleetCombatState.GetState().weaponBeingHighlighted.type != Weapon.WeaponType.Bomb))) //planets are broken!
                                {
                                    // The hovered hex is marked as a valid target only when all of
                                    // these hold: the ship is an enemy of the active ship and
                                    // visible, the hex is in the weapon's squares (or the weapon
                                    // ignores range), missile-only weapons target a missile, and
                                    // bombs target a planet.
                                    SetHexColour(over, Colours.firingArcMouseOverEnemy);
                                }


                                // For missile and drone weapons, the hovered target index is
                                // recorded in shipmouseovercache whenever the mouse moves onto a
                                // different ship.
                                if ((FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.DumbMissile ||
                                    FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.DumbTrackerMissile ||
                                    FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.SmartMissile ||
                                    FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.SmartTrackerMissile ||
                                    FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.Drone) ||
                                    FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.DroneHeavy)
                                {
                                    // Only runs on a change of hovered ship, so the cache
                                    // assignment happens once per hover.
                                    if (targetedShip != -99 && targetedShip != shipmouseovercache)
                                    {
                                        if (FleetCombatState.GetState().weaponBeingHighlighted.CanOnlyFireAtMissiles == false ||
                                            (FleetCombatState.GetState().weaponBeingHighlighted.CanOnlyFireAtMissiles && ships[targetedShip].missile))
                                        {
                                            shipmouseovercache = targetedShip;
                                        }

                                        if ((ships[targetedShip].isPlanet == true && FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.Bomb) ||
                                            (FleetCombatState.GetState().weaponBeingHighlighted.type != Weapon.WeaponType.Bomb))
                                        {
                                            shipmouseovercache = targetedShip;
                                        }
                                    }
                                }
                            }








                            // A left click counts only when the radial menu is absent, or closed
                            // with its countdown at zero.
                            if (leftMouseClicked && (radialMenu == null ||
                                        (radialMenu.isOpen == false && radialMenu.delay2Second == 0)))
                            {
                                // Same target test as the hover highlight above, so anything
                                // highlighted as a valid target can be clicked to fire.
                                if (targetedShip != -99 &&
                                    ships[targetedShip].owner != activeShip.owner &&
                                                                                    (!ships[targetedShip].cloaked || ships[targetedShip].discovered)
                                    && (FleetCombatState.GetState().weaponBeingHighlighted.squares.Contains(over)
                                        || FleetCombatState.GetState().weaponBeingHighlighted.ignoreRange)
                                    && (FleetCombatState.GetState().weaponBeingHighlighted.CanOnlyFireAtMissiles == false ||
                                        (FleetCombatState.GetState().weaponBeingHighlighted.CanOnlyFireAtMissiles && ships[targetedShip].missile))
                                    && ((ships[targetedShip].isPlanet == true && FleetCombatState.GetState().weaponBeingHighlighted.type == Weapon.WeaponType.Bomb) ||
                                        (FleetCombatState.GetState().weaponBeingHighlighted.type != Weapon.WeaponType.Bomb))) //can interact, or not moving and can shoot like state. Fire a weapon SAT enemy ship!
                                {
                                    // The attack is not resolved here. A PreparingToFire state
                                    // carrying attacker, weapon and target interrupts the current
                                    // state so the firing sequence runs next.
                                    FleetCombatState next = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                                    next.shipAttacking = activeShip;
                                    next.weaponBeingFired = FleetCombatState.GetState().weaponBeingHighlighted;
                                    next.shipBeingAttacked = ships[targetedShip];

                                    FleetCombatState.Interrupt(next);
                                }













                                //if fire at hex, onto hex fires, pound town

                                if (FleetCombatState.GetState().weaponBeingHighlighted != null && FleetCombatState.GetState().weaponBeingHighlighted.firesAtHex)
                                {
                                    // Hex-firing weapons build their own PreparingToFire state on
                                    // any left click, whether or not a ship is under the mouse.
                                    int hexToShoot = over;

                                    // Dumb-fire weapons ignore the hovered hex and go off at the
                                    // firing ship's own centre square.
                                    if (FleetCombatState.GetState().weaponBeingHighlighted.dumbFire)
                                    {
                                        hexToShoot = activeShip.centreSquare;
                                    }

                                    // Carries hexBeingAttacked instead of a target ship.
                                    FleetCombatState next = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                                    next.shipAttacking = activeShip;
                                    next.weaponBeingFired = FleetCombatState.GetState().weaponBeingHighlighted;
                                    next.hexBeingAttacked = hexToShoot;

                                    FleetCombatState.Interrupt(next);
                                }








                            }
                            else if (
                                   rightMouseClicked
                                    ||
                                        (radialMenu != null && (radialMenu.isOpen || radialMenu.delay2Second > 0))
                                   )
                            {
                                // A right click, or a radial menu that is open or still counting
                                // down, drops the weapon selection, returning the next frame to
                                // move-path mode.
                                FleetCombatState.GetState().weaponBeingHighlighted = null;
                            }


                        }
                        else  //not highlighting a weapon, construct a path if necessary
                        {
                            // Move mode: the preview path is rebuilt from scratch every frame from
                            // movePaths[over], the precomputed hex route to the hovered hex.
                            activeShip.highlightpath = new List<Vector3>();
                            //highlight the path or move the ship depending on click state
                            //we are currently constructing a path with that ship

                            int lastOne = activeShip.centreSquare;
                            // For each hex on the route, its centre is added, plus the midpoint to
                            // the next hex when there is one.
                            for (int i = 0; i < movePaths[over].Count; i++)
                            {
                                activeShip.highlightpath.Add(centres[movePaths[over][i]].Position);
                                //set lastOne to the current hex. Then to provide an in-between between this and the next, we want to add a vector between the two
                                if (i + 1 < movePaths[over].Count)
                                {
                                    // Midpoint between consecutive hex centres.
                                    activeShip.highlightpath.Add((centres[movePaths[over][i]].Position + centres[movePaths[over][i + 1]].Position) / 2f);
                                }
                            }
                            // After the loop, the start hex and the midpoint to the first route
                            // point are put in front. Example: route [a, b] from start C gives C,
                            // (C+a)/2, a, (a+b)/2, b. An empty route leaves the list empty.
                            if (activeShip.highlightpath.Count > 0)
                            {
                                // Midpoint is inserted first so the later Insert(0) of the start
                                // centre ends up in front of it.
                                activeShip.highlightpath.Insert(0, (centres[lastOne].Position + activeShip.highlightpath[0]) / 2f);
                                activeShip.highlightpath.Insert(0, centres[lastOne].Position);
                            }


                            // The point list is turned into the drawable path on every frame,
                            // whether or not the mouse was clicked.
                            activeShip.CreateMovementPath();
                            if (leftmousedown == false && rightmousedown == false)
                            {
                                // Hover marker only while no button is held.
                                SetHexColour(over, Colours.mouseOverHex, true);
                            }

                            if (leftMouseClicked && (radialMenu == null ||
                                        (radialMenu.isOpen == false && radialMenu.delay2Second == 0)))
                            {
                                // The move starts only if the ship has at least as many points
                                // left as the precomputed cost of the hovered hex; otherwise the
                                // click does nothing.
                                if (activeShip.movePointsLeft >= moveCost[over])
                                {
                                    //start moving the ship along the path
                                    StartShipMoving(activeShip, over);
                                }
                                //otherwise ship can't move to that hex, so don't if they click on it
                            }
                        }
                    }
                }
                #endregion
            }
        }















        /// <summary>
        /// Turns the active ship towards the hex under the mouse, one facing at a time, stopping at a collision
        /// </summary>
        private void TurnShip()
        {
            // Neighbour list of the ship's centre hex.
            int[] squares = Shared.HexList(activeShip.centreSquare, numGridsx, numGridsy, false);


            //do the work to see which way we are turning
            Vector3 from = centres[activeShip.centreSquare].Position;
            // The direction to the hovered hex is taken on the X/Z plane from the two hex centres.
            Vector3 to = centres[over].Position;
            float ox = to.X - from.X;
            float oz = to.Z - from.Z;
            // Atan2 gives (−π, π]; adding π and converting gives an angle in (0, 360] degrees.
            float angle = MathHelper.ToDegrees((float)(Math.Atan2(oz, ox) + Math.PI));

            // Three extra turns of 360 keep the value positive before the modulo; the result lies
            // in [0, 360).
            float lolAngle = 360 + angle;
            lolAngle += 360;
            lolAngle += 360;
            lolAngle %= 360;

            // The angle is mapped into one of six 60° sectors centred on 0, 60, …, 300, giving a
            // facing from 0 to 5. Angles above 330 match no test and keep the default of 0.
            float lolTo = 0f;
            float lolFrom = 0f;

            int steps;
            int lolangle;



            // Facing 0 sector.
            lolTo = -30;
            lolFrom = 30;
            lolangle = 0;
            if (lolAngle > lolTo && lolAngle < lolFrom) lolangle = 0;

            // Facing 1 sector.
            lolTo = 30;
            lolFrom = 90;
            if (lolAngle > lolTo && lolAngle < lolFrom) lolangle = 1;

            // Facing 2 sector.
            lolTo = 90;
            lolFrom = 150;
            if (lolAngle > lolTo && lolAngle < lolFrom) lolangle = 2;

            // Facing 3 sector.
            lolTo = 150;
            lolFrom = 210;
            if (lolAngle > lolTo && lolAngle < lolFrom) lolangle = 3;

            // Facing 4 sector.
            lolTo = 210;
            lolFrom = 270;
            if (lolAngle > lolTo && lolAngle < lolFrom) lolangle = 4;

            // Facing 5 sector.
            lolTo = 270;
            lolFrom = 330;
            if (lolAngle > lolTo && lolAngle < lolFrom) lolangle = 5;



            // Number of one-facing turns needed.
            steps = Math.Abs(lolangle - activeShip.facing);
            if (steps != 0) 
            {
                // Going the short way round: a difference of 4 or 5 becomes 2 or 1. Example:
                // facing 5 to facing 1 is |1 − 5| = 4, so 2 steps.
                if (steps > 3)
                steps = 6 - steps;

                bool rotateClockwise;

                // To pick a direction, both facings are shifted by the same amount until the
                // current facing sits at 3.
                int tempFacingValue = activeShip.facing;

                // Shifts up when the facing is below 3.
                while (tempFacingValue < 3)
                {
                    tempFacingValue = tempFacingValue + 1;
                    lolangle = lolangle + 1;
                }

                // Shifts down when the facing is above 3.
                while (tempFacingValue > 3)
                {
                    tempFacingValue = tempFacingValue - 1;
                    lolangle = lolangle - 1;
                }

                // After the shift, a target above 3 lies on the increasing side. Example: facing
                // 5, target 1 shifts to 3 and −1, and −1 wraps to 5, so the facing steps 5→0→1.
                // Facing 0 to target 3 shifts to 3 and 6, which wraps to 0, so the ship turns the
                // decreasing way 0→5→4→3.
                lolangle = (lolangle + 6) % 6;

                if (lolangle > tempFacingValue) rotateClockwise = true;
                else rotateClockwise = false;

                // Turning restarts from the real facing.
                tempFacingValue = activeShip.facing;

                // One facing per step. Each step is checked for collision at the same centre hex,
                // and the turn stops at the first blocked facing, so a turn can end part-way.
                for (int i = 0; i < steps; i++)
                {
                    if (rotateClockwise)
                        tempFacingValue = (tempFacingValue + 1) % 6;
                    else
                        tempFacingValue = (tempFacingValue + 5) % 6;

                    if (!activeShip.CheckForCollision(activeShip.centreSquare, tempFacingValue))
                    {
                        // Turn and record each facing actually reached.
                        activeShip.Turn(tempFacingValue);
                        moveList.Register(activeShip.centreSquare, activeShip.facing);
                    }
                    else
                    {
                        // A blocked facing stops the turn.
                        break;
                    }
                }

                // Any change of facing marks the cached move costs as stale, since the footprint
                // and reachable hexes depend on facing.
                workedOutMoveCosts = false;
            }
        }



        /// <summary>
        /// Spaceship is moving now my old friend
        /// </summary>
        /// <param name="ship"></param>
        /// <param name="shipMovingTo"></param>
        private void StartShipMoving(Ship ship, int shipMovingTo)
        {
            // Recomputes movePaths and moveFacing for this ship, so the route and facings read
            // below match its current position.
            WorkOutMoveCostForMap(ship);
            // Missiles do not move by this route; they are steered by AutoTurnMissile.
            if (!ship.missile)
            {
                // The first leg goes from the ship's centre and current facing to the first route
                // hex and its precomputed facing. The route to shipMovingTo must hold at least one
                // hex.
                FleetCombatState firstMove = FleetCombatState.CreateMove(ship, movePaths[shipMovingTo][0], ship.centreSquare,
                    moveFacing[movePaths[shipMovingTo][0]],
                    ship.facing, 1f);
                // Queued rather than interrupted, so the legs play out in order after whatever is
                // already queued.
                FleetCombatState.Queue(firstMove);

                // Each further leg runs from the previous route hex and facing to the next, so
                // consecutive states chain hex to hex.
                for (int i = 1; i < movePaths[shipMovingTo].Count; i++)
                {
                    FleetCombatState nextMove = FleetCombatState.CreateMove(ship, movePaths[shipMovingTo][i], movePaths[shipMovingTo][i - 1],
                        moveFacing[movePaths[shipMovingTo][i]],
                        moveFacing[movePaths[shipMovingTo][i - 1]],
                        1f);
                    FleetCombatState.Queue(nextMove);
                }
            }
        }

        /// <summary>
        /// Call this when we have used up our movement.
        /// </summary>
        /// <param name="ship"></param>
        private void AutoTurnMissile(Ship ship)
        {
            // When the target ship is no longer alive, the guidance branch retargets to the
            // closest live ship of another race, measured by quick hex distance; ties keep the
            // lower index.
            if (ship.shipTarget != null && ship.shipTarget.state != Ship.ShipState.Alive)
            {
                Level.races[ship.owner].enableDauntlessGuidance = true;
                if (Level.races[ship.owner].enableDauntlessGuidance)
                {
                    // Starts at int.MaxValue so the first live enemy is always taken. With no
                    // enemy alive, the dead target stays.
                    int distance = int.MaxValue;
                    for (int i = 0; i < ships.Count; i++)
                    {
                        if (ships[i].owner != ship.owner)
                        {
                            if (ships[i].state == Ship.ShipState.Alive)
                            {
                                int aDistance = DistanceBetweenHexesQuickAndDirty(ships[i].centreSquare, ship.centreSquare);
                                if (aDistance < distance)
                                {
                                    distance = aDistance;
                                    ship.shipTarget = ships[i];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without guidance the missile is destroyed and its turn processing ends here.
                    ship.Explode();
                    return;
                }
            }

            // Destination: the target ship's centre, else the target hex, else −1.
            int goTo = -1;
            if (ship.shipTarget != null)
            {
                goTo = ship.shipTarget.centreSquare;
            }
            else if (ship.hexTarget >= 0)
            {
                goTo = ship.hexTarget;
            }




            // Active drones with a target ship do not fly onto its centre. They pick the nearest
            // free hex next to any of the target's squares.
            if (ship.drone && ship.shipTarget != null && !ship.passive)
            {
                float distance = float.MaxValue;
                // Searches every hex on the map against every square of the target, so the cost
                // grows with map size × target footprint.
                for (int i = 0; i < centres.Length; i++)
                {
                    for (int j = 0; j < ship.shipTarget.squares.Count; j++)
                    {
                        // Adjacent means a quick hex distance of exactly 1 from one of the
                        // target's squares.
                        if (DistanceBetweenHexesQuickAndDirty(ship.shipTarget.squares[j], i) == 1)
                        {
                            //make sure the square is empty
                            bool isSquareOccupied = false;
                            // A hex counts as occupied only by a live ship that is neither a
                            // fighter nor a missile, so those two classes do not block the drone.
                            for (int k = 0; k < ships.Count; k++)
                            {
                                if (ships[k].state == Ship.ShipState.Alive)
                                {
                                    if (ships[k].shipClass != Ship.ShipClass.Fighter && ships[k].shipClass != Ship.ShipClass.Missile)
                                    {
                                        if (ships[k].squares.Contains(i))
                                        {
                                            isSquareOccupied = true;
                                        }
                                    }
                                }
                            }

                            //now check
                            if (!isSquareOccupied)
                            {
                                //now see if it's closer than the others!
                                //get the distance to the hex
                                float newDistance = Vector3.Distance(centres[i].Position, centres[ship.centreSquare].Position);
                                // Nearness is compared as world distance between hex centres, not
                                // hex steps.
                                if (newDistance < distance)
                                {
                                    distance = newDistance;
                                    goTo = i;
                                }
                            }
                        }
                    }
                }

                //be less strict if this doesn't work
                if (distance == float.MaxValue)
                {
                    // Fallback when every adjacent hex is occupied: any hex adjacent to the target
                    // but not part of it, ignoring occupancy.
                    for (int i = 0; i < centres.Length; i++)
                    {
                        if (!ship.shipTarget.squares.Contains(i))
                        {
                            for (int j = 0; j < ship.shipTarget.squares.Count; j++)
                            {
                                if (DistanceBetweenHexesQuickAndDirty(ship.shipTarget.squares[j], i) == 1)
                                {
                                    //now see if it's closer than the others!
                                    //get the distance to the hex
                                    float newDistance = Vector3.Distance(centres[i].Position, centres[ship.centreSquare].Position);
                                    if (newDistance < distance)
                                    {
                                        distance = newDistance;
                                        goTo = i;
                                    }
                                }
                            }
                        }
                    }
                }
            }



            //can we reach it
            int howFarWillWeMove = DistanceBetweenHexesQuickAndDirty(ship.centreSquare, goTo);
            // If the destination is within the ship's speed in hex steps, it moves there in one
            // leg, keeping its facing, and a fire state follows. Example: speed 4 and distance 3
            // means move then fire.
            if (howFarWillWeMove <= ship.speed)
            {
                FleetCombatState nextMove = FleetCombatState.CreateMove(ship, goTo, ship.centreSquare, ship.facing, ship.facing, 1f);
                // Fires weapons[0] at the ship or hex target, and ends the turn after firing. Both
                // states are queued, so firing waits for the move to finish.
                FleetCombatState fire = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                fire.shipAttacking = ship;
                fire.shipBeingAttacked = ship.shipTarget;
                fire.hexBeingAttacked = ship.hexTarget;
                fire.endTurnAfterFire = true;
                fire.weaponBeingFired = ship.weapons[0];
                FleetCombatState.Queue(nextMove);
                FleetCombatState.Queue(fire);
            }
            //don't have enough move to do so, so get as close as possible, then end turn
            else
            {
                // Stays −1 only if no hex in range is found.
                int goToAsBestCan = -1;

                // Otherwise the missile moves to the hex in speed range that is closest to the
                // target's centre, or to its target hex when it has no target ship, then ends
                // its turn.
                List<int> squaresWithinMoveRange = Shared.RecursiveHexList(ship.centreSquare, numGridsx, numGridsy, ship.speed,
                    Weapon.WeaponArc.Circle, 0, false);

                // The range list is sorted and de-duplicated before the nearest hex is searched.
                Shared.SortAndRemoveDuplicates(squaresWithinMoveRange);

                float distance = float.MaxValue;
                for (int i = 0; i < squaresWithinMoveRange.Count; i++)
                {
                    //get the distance to the hex
                    float newDistance = Vector3.Distance(centres[squaresWithinMoveRange[i]].Position, centres[ship.shipTarget != null ? ship.shipTarget.centreSquare : goTo].Position);
                    // Strictly smaller wins, so on a tie the first hex in the sorted list is kept.
                    if (newDistance < distance)
                    {
                        distance = newDistance;
                        goToAsBestCan = squaresWithinMoveRange[i];
                    }
                }

                // One leg keeping the current facing; endTurnAfterMove closes the turn instead of
                // firing.
                FleetCombatState nextMove = FleetCombatState.CreateMove(ship, goToAsBestCan, ship.centreSquare, ship.facing, ship.facing, 1f);
                nextMove.endTurnAfterMove = true;
                FleetCombatState.Queue(nextMove);
            }
        }

        #region missile launches
        /// <summary>
        /// Creates one stationary plasma mine per target hex, each built from the owner race's
        /// satellite design.
        /// </summary>
        private void ProcessMineLaunch(Ship attacker, List<int> targetHexes, Weapon weapon)
        {
            for (int i = 0; i < targetHexes.Count; i++)
            {
                int targetHex = targetHexes[i];

                // Each mine is cloned from the design, so mines do not share state with the design
                // or each other.
                Ship plasmaMine = Level.races[attacker.owner].satelliteDesign.Clone();
                plasmaMine.name = "Plasma Mine";
                plasmaMine.shipClass = Ship.ShipClass.Fighter;
                plasmaMine.notAShip = true;
                plasmaMine.shipDesign.shipName = plasmaMine.name;
                // Modules and stats are recomputed before the weapon list and the mine fields
                // below are set.
                plasmaMine.UpdateModulesAndWeaponsAttached();
                plasmaMine.UpdateStats();
                plasmaMine.weapons = new List<Weapon>();
                // The mine's only weapon is a clone of the launcher's warhead for the attacker's
                // race, turned into a reactive strike with range 1.
                Weapon plasmaBurstWeapon = weapon.warhead(attacker.owner).Clone();
                plasmaMine.weapons.Add(plasmaBurstWeapon);
                plasmaBurstWeapon.dumbFire = false;
                plasmaBurstWeapon.reactiveStrike = true;
                plasmaBurstWeapon.realWeapon = true;
                plasmaBurstWeapon.range = 1;

                // The race upgrade widens the strike range from 1 to 2.
                if (Level.races[attacker.owner].enablePlasmaMineRadiusIncrease)
                {
                    plasmaBurstWeapon.range = 2;
                }

                plasmaMine.notAShip = true;
                // Marked as a mine, so the map paints it with the mine colour; dieOnFire and zero
                // speed make it a one-shot fixture.
                plasmaMine.mine = true;
                plasmaMine.missile = false;
                plasmaMine.dieOnFire = true;
                plasmaMine.speed = 0;
                plasmaMine.movePointsLeft = 0;
                // Starts at full armour.
                plasmaMine.armour = plasmaMine.maxArmour;
                // Placed on its target hex.
                plasmaMine.Move(targetHex);
                // Keeps a link to the launching ship and weapon.
                plasmaMine.whoFiredMe = attacker;
                plasmaMine.whichWeaponWasI = weapon;

                // Mines join the ships list but, unlike missiles and drones, are not inserted into
                // shipInitiativeOrder.
                ships.Add(plasmaMine);
            }
        }

        /// <summary>
        /// Spawns one missile at the attacker's centre, aimed according to the weapon type.
        /// </summary>
        private void ProcessMissileLaunch(Ship attacker, Ship defender, Weapon weapon)
        {
            int currHex = attacker.centreSquare;

            // Speed is the design speed plus the weapon's speed, plus the captain's missile-speed
            // stat when the attacker has a captain.
            Ship shipMissile = Level.races[attacker.owner].missileDesign.Clone();
            shipMissile.speed += weapon.speed;
            if (attacker.captain != null)
            {
                shipMissile.speed += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.missileSpeed, attacker.captainBonus);
            }
            // The missile starts with its full speed as move points.
            shipMissile.movePointsLeft = shipMissile.speed;
            //this could be put in the constructor
            //this is better, later it will need to allow for a different module on the shields
            shipMissile.armour = shipMissile.maxArmour;
            // Starts on the attacker's centre hex.
            shipMissile.Move(currHex);
            // Dumb and smart missiles aim at the hex where the defender is at launch; tracker
            // missiles aim at the defender ship itself. The weapon type also picks Dumb or Smart
            // AI.
            if (weapon.type == Weapon.WeaponType.DumbMissile)
            {
                shipMissile.MissileTargetHex(defender.centreSquare);
                shipMissile.BecomeMissile(Ship.ShipAI.Dumb, weapon.warhead(attacker.owner));
            }
            if (weapon.type == Weapon.WeaponType.SmartMissile)
            {
                shipMissile.MissileTargetHex(defender.centreSquare);
                shipMissile.BecomeMissile(Ship.ShipAI.Smart, weapon.warhead(attacker.owner));
            }
            if (weapon.type == Weapon.WeaponType.DumbTrackerMissile)
            {
                shipMissile.MissileTargetShip(defender);
                shipMissile.BecomeMissile(Ship.ShipAI.Dumb, weapon.warhead(attacker.owner));
            }
            if (weapon.type == Weapon.WeaponType.SmartTrackerMissile)
            {
                shipMissile.MissileTargetShip(defender);
                shipMissile.BecomeMissile(Ship.ShipAI.Smart, weapon.warhead(attacker.owner));
            }
            // Keeps a link to the launching ship and weapon.
            shipMissile.whoFiredMe = attacker;
            shipMissile.whichWeaponWasI = weapon;

            ships.Add(shipMissile);
            // The new ship's index is inserted right after the current turn position, so it acts
            // next. Example: at turn 2 it goes to position 3 and later entries shift back by one.
            shipInitiativeOrder.Insert(turn + 1, ships.Count - 1);
        }

        /// <summary>
        /// Spawns one drone at the attacker's centre and sets it to chase the defender.
        /// </summary>
        private void ProcessDroneLaunch(Ship attacker, Ship defender, Weapon weapon)
        {
            int currHex = attacker.centreSquare;

            Ship droneShip = null;
            // Heavy drone weapons use the race's heavy drone design; every other type uses the
            // normal one.
            if (weapon.type == Weapon.WeaponType.DroneHeavy)
            {
                droneShip = Level.races[attacker.owner].droneDesignHeavy.Clone();
            }
            else
            {
                droneShip = Level.races[attacker.owner].droneDesign.Clone();
            }


            droneShip.Move(currHex);
            droneShip.armour = droneShip.maxArmour;
            if (attacker.captain != null)
            {
                // The captain's drone-speed stat adds to the design speed before move points are
                // set from it.
                droneShip.speed += (int)attacker.captain.FetchStat(ShipCaptain.ShipCaptainStatType.droneSpeed, attacker.captainBonus);
            }
            droneShip.movePointsLeft = droneShip.speed;
            // Drones always get Smart AI with the warhead for the attacker's race.
            droneShip.BecomeDrone(Ship.ShipAI.Smart, weapon.warhead(attacker.owner));
            // Always targets the defender ship, never a hex.
            droneShip.MissileTargetShip(defender);
            droneShip.whoFiredMe = attacker;
            droneShip.whichWeaponWasI = weapon;

            ships.Add(droneShip);
            // Takes the next initiative slot, as missiles do.
            shipInitiativeOrder.Insert(turn + 1, ships.Count - 1);
        }

        #endregion
        /// <summary>
        /// Resolves one direct weapon hit from attacker to defender.
        /// </summary>
        private void ProcessStandardWeapon(Ship attacker, Ship defender, Weapon weapon)
        {
            // The smallest firing cost over all the defender's squares: the nearest part of the
            // defender counts.
            int closestFiringCost = 10000000;
            for (int i = 0; i < defender.squares.Count; i++)
            {
                int cost = weapon.FiringCost(defender.squares[i], attacker);

                if (cost < closestFiringCost)
                {
                    closestFiringCost = cost;
                }
            }


            // Each Reflection effect on any defender module gets its own random roll against its
            // strength, so a ship with several can reflect more than once.
            bool reflected = false;
            /*  Reflection module  */
            float attackAngle = CalculateAngleOfAttack(attacker, defender);
            for (int i = 0; i < defender.modules.Count; i++)
            {
                Module m = defender.modules[i];
                for (int j = 0; j < m.passiveEffect.Count; j++)
                {
                    if (m.passiveEffect[j] == Module.PassiveEffect.Reflection)
                    {
                        // Only beam weapons not flagged cantReflect can be reflected.
                        if (weapon.type == Weapon.WeaponType.Beam && weapon.cantReflect == false)
                        {
                            float effectStrength = m.effectStrengthPassive[j];

                            // Example: strength 0.3 reflects on about 30% of qualifying shots.
                            if (Shared.random.NextDouble() < effectStrength)
                            {
                                // This Attack call, with the last two flags false and true, is
                                // used only for the amount it returns, which becomes the reflected
                                // damage.
                                int energyReflected = (int)defender.Attack(attacker, weapon, closestFiringCost, attackAngle, false, true);
                                // The bounce is a clone of the weapon with full arc, zero range
                                // and dissipation, the computed damage, and cantReflect set, so it
                                // cannot be reflected back again.
                                Weapon energyReflectedWeapon = weapon.Clone();
                                energyReflectedWeapon.arc = Weapon.WeaponArc.Circle;
                                energyReflectedWeapon.name = "Reflected Energy";
                                energyReflectedWeapon.description = "Energy reflected from the reflection field";
                                energyReflectedWeapon.range = 0;
                                energyReflectedWeapon.dissipation = 0;
                                energyReflectedWeapon.SetDamage(energyReflected);
                                energyReflectedWeapon.cantReflect = true;
                                energyReflectedWeapon.ignoreRange = true;
                                energyReflectedWeapon.reactiveStrike = false;
                                //reflected damage does not spill
                                bool drawDamageNumbers = instance != null && instance.IsActive;
                                // The reflected shot hits the attacker from the defender at firing
                                // cost 0, with the angle taken the other way round.
                                attacker.Attack(defender, energyReflectedWeapon, 0, CalculateAngleOfAttack(defender, attacker), false, false, drawDamageNumbers, 1f);

                                // Damage numbers and the REFLECT message are only drawn when a
                                // screen instance exists and is active.
                                if (drawDamageNumbers)
                                {
                                    MainUI.damageNumbers.Add(
                                        new DamageNumber(
                                            centres[defender.centreSquare].Position,
                                            "REFLECT!",
                                            DamageNumber.DamageType.MessagePurple,
                                            Shared.cameraFleet
                                        )
                                    );
                                }

                                // Marks this shot as reflected, which changes the cost passed to
                                // the final hit below.
                                reflected = true;
                            }
                        }
                    }
                }
            }

            //projectiles are destabilised in an ice nebula
            //also lasers inside a dust nebula are weakened


            float dissipation = 1f;

            //ships apply nebula effects only to their entire self, not hexes? (Not mentioned in manual.)
            bool applyIceDamage = false;
            // A flag is set when either ship has any square inside an ice or dust cloud.
            bool applyDustEffect = false;

            // Several overlapping clouds only set the flags; their effects do not stack.
            for (int bob = 0; bob < nebulae.Count; bob++)
            {
                for (int i = 0; i < defender.squares.Count; i++)
                {
                    if (nebulae[bob].type == Nebula.NebulaType.IceCloud)
                    {
                        if (nebulae[bob].squaresCovered.Contains(defender.squares[i]))
                        {
                            applyIceDamage = true;
                        }
                    }

                    if (nebulae[bob].type == Nebula.NebulaType.DustCloud)
                    {
                        if (nebulae[bob].squaresCovered.Contains(defender.squares[i]))
                        {
                            applyDustEffect = true;
                        }
                    }
                }

                for (int i = 0; i < attacker.squares.Count; i++)
                {
                    if (nebulae[bob].type == Nebula.NebulaType.IceCloud)
                    {
                        if (nebulae[bob].squaresCovered.Contains(attacker.squares[i]))
                        {
                            applyIceDamage = true;
                        }
                    }

                    if (nebulae[bob].type == Nebula.NebulaType.DustCloud)
                    {
                        if (nebulae[bob].squaresCovered.Contains(attacker.squares[i]))
                        {
                            applyDustEffect = true;
                        }
                    }
                }
            }

            // Ice affects projectiles; dust affects beams and area beams. Each sets the
            // dissipation factor passed to Attack to 0.5 instead of 1.
            if (applyIceDamage && weapon.type == Weapon.WeaponType.Projectile)
            {
                dissipation = 0.5f;
            }

            if (applyDustEffect && weapon.type == Weapon.WeaponType.Beam)
            {
                dissipation = 0.5f;
            }

            if (applyDustEffect && weapon.type == Weapon.WeaponType.AreaBeam)
            {
                dissipation = 0.5f;
            }

            // The original weapon still hits the defender after a reflection. A reflected shot
            // passes the fixed cost 111 in place of the closest firing cost.
            if (reflected)
            {
                defender.Attack(attacker, weapon, 111, attackAngle, false, false, dissipation);
            }
            else
            {
                // Normal hit at the nearest square's firing cost and the nebula dissipation.
                defender.Attack(attacker, weapon, closestFiringCost, attackAngle, false, false, dissipation);
            }
        }
    }
}
