/*
 * Colours the hex tiles of the fleet-combat map and runs the end of each ship's turn. The colour
 * helpers write colours into grids (six entries per hex) and gridsBorder (twelve per hex), either
 * replacing them or blending into what is already there, and HighlightAllActiveWeapons uses them
 * to paint firing arcs. EndTurn applies hazards to the ship finishing its turn, checks for a
 * winner, then walks the initiative order to the next live ship, refreshing stasis, dampening and
 * web effects. It then hands control to the player or scores AI moves, calling itself again when
 * the AI passes. CheckForWinner sets the shared winner field, and EndTurn stops advancing once it
 * is non-negative.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Predestination
{
    public partial class FleetCombat : GameScreen
    {
        /// <summary>
        /// Colours a set of hexes as one region: the fill is optional, and the outline is drawn
        /// only on edges that face outside the set. Fill colours sit at squares[i]*6+l and each
        /// edge owns two border entries at squares[i]*12+l*2 and +1. For example, square 5, edge 2
        /// uses border entries 64 and 65.
        /// </summary>
        void SetHexColour(List<int> squares, Colour colour, bool borderOnly)
        {
            for (int i = 0; i < squares.Count; i++)
            {
                if (!borderOnly)
                {
                    for (int l = 0; l < 6; l++)
                    {
                        grids[squares[i] * 6 + l].Color = colour.Get(l);
                    }
                }
                // Edge l is paired with neighbour (l+1)%6 from this list; a neighbour that is also
                // in the set makes that edge an internal seam.
                int[] hexList = Shared.HexList(squares[i], numGridsx, numGridsy);
                for (int l = 0; l < 6; l++)
                {
                    if (!squares.Contains(hexList[(l + 1) % 6]))
                    {
                        gridsBorder[squares[i] * 12 + l * 2].Color = colour.border.Get(l);
                        gridsBorder[squares[i] * 12 + l * 2 + 1].Color = colour.border.Get(l);
                    }
                    else
                    {
                        // Internal seams are made transparent, so edges coloured by an earlier
                        // call do not linger inside the region.
                        gridsBorder[squares[i] * 12 + l * 2].Color = Color.Transparent;
                        gridsBorder[squares[i] * 12 + l * 2 + 1].Color = Color.Transparent;
                    }
                }
            }
        }

        /// <summary>
        /// Single-hex version: unlike the list overload, every one of the twelve border entries
        /// takes colour.border.Get(l) directly, and no neighbour test is made.
        /// </summary>
        void SetHexColour(int square, Colour colour, bool borderOnly)
        {
            if (square < 0)
                return;

            // centres holds one entry per hex, so its length is the upper bound for a valid square
            // index.
            if (square > centres.Length - 1)
                return;

            if (!borderOnly)
            {
                for (int l = 0; l < 6; l++)
                {
                    grids[square * 6 + l].Color = colour.Get(l);
                }
            }
            for (int l = 0; l < 12; l++)
            {
                gridsBorder[square * 12 + l].Color = colour.border.Get(l);
            }
        }

        void SetHexColour(List<int> squares, Colour colour)
        {
            SetHexColour(squares, colour, false);
        }

        void SetHexColour(int square, Colour colour)
        {
            SetHexColour(square, colour, false);
        }

        /// <summary>
        /// Scales the colour's RGB by the multipliers. ToVector3 drops alpha, so the resulting
        /// Color is fully opaque. For example, (200,100,50) at 0.5 gives (100,50,25); values above
        /// 255 clamp. Only negative squares are rejected here, with no upper bound check.
        /// </summary>
        void SetHexColour(int square, Colour colour, float colourMultiplier, float borderColourMultiplier)
        {
            if (square < 0)
                return;
            for (int l = 0; l < 6; l++)
            {
                grids[square * 6 + l].Color = new Color(colour.Get(l).ToVector3() * colourMultiplier);
            }

            for (int l = 0; l < 12; l++)
            {
                gridsBorder[square * 12 + l].Color = new Color(colour.border.Get(l).ToVector3() * borderColourMultiplier);
            }
        }


        /// <summary>
        /// Linear blend of newColour into the existing colours: result = new*p + old*(1-p), on all
        /// four channels. For example, p = 0.75, new red 200 and old red 40 give 160. With border
        /// set, both entries of each edge are blended from newColour.Get(l) rather than from its
        /// border colours.
        /// </summary>
        void MergeHexColour(int square, Colour newColour, float percentageOfNewColour, bool border)
        {
            for (int l = 0; l < 6; l++)
            {
                if (border)
                {
                    gridsBorder[square * 12 + l * 2].Color = new Color((newColour.Get(l).ToVector4() * percentageOfNewColour + gridsBorder[square * 12 + l * 2].Color.ToVector4() * (1 - percentageOfNewColour)));
                    gridsBorder[square * 12 + l * 2 + 1].Color = new Color((newColour.Get(l).ToVector4() * percentageOfNewColour + gridsBorder[square * 12 + l * 2 + 1].Color.ToVector4() * (1 - percentageOfNewColour)));
                }
                else
                {
                    grids[square * 6 + l].Color = new Color(newColour.Get(l).ToVector4() * percentageOfNewColour + grids[square * 6 + l].Color.ToVector4() * (1 - percentageOfNewColour));
                }
            }
        }

        /// <summary>
        /// Blends a whole set of hexes toward newColour. Null or empty input returns at once.
        /// </summary>
        void MergeHexColour(List<int> squares, Colour newColour, float percentageOfNewColour, bool border)
        {
            if (squares == null || squares.Count == 0)
                return;
            for (int q = 0; q < squares.Count; q++)
            {
                if (!border)
                {
                    for (int l = 0; l < 6; l++)
                    {
                        Color c = new Color(newColour.Get(l).ToVector4() * percentageOfNewColour + grids[squares[q] * 6 + l].Color.ToVector4() * (1 - percentageOfNewColour));
                        // Alpha is forced to 128 of 255 after blending, so merged hexes stay half
                        // transparent whatever the inputs held.
                        c.A = 128;
                        grids[squares[q] * 6 + l].Color = c;
                    }
                }
                else
                {
                    // In border mode, only edges facing outside the set are touched; seams keep
                    // their previous colour, unlike SetHexColour, which clears them.
                    int[] hexList = Shared.HexList(squares[q], numGridsx, numGridsy);

                    for (int l = 0; l < 6; l++)
                    {
                        // Both entries of an edge receive the colour computed from the first
                        // entry's current value.
                        var c = new Color(newColour.border.Get(l).ToVector4() * percentageOfNewColour + gridsBorder[squares[q] * 12 + l * 2].Color.ToVector4() * (1 - percentageOfNewColour));
                        c.A = 128;
                        if (!squares.Contains(hexList[(l + 1) % 6]))
                        {
                            gridsBorder[squares[q] * 12 + l * 2].Color = c;
                            gridsBorder[squares[q] * 12 + l * 2 + 1].Color = c;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints the combined firing area of every weapon on ships[attacker] that can fire now.
        /// Hexes holding live ships not owned by the player are then tinted again as in range. It
        /// does nothing if ships[defender] is not alive or ships[attacker] is a missile or drone.
        /// </summary>
        void HighlightAllActiveWeapons(int attacker, int defender)
        {
            if (ships[defender].state != Ship.ShipState.Alive)
                return;

            if (ships[attacker].missile)
                return;

            if (ships[attacker].drone)
                return;

            // squaresToColour is the union of all firing squares with duplicates removed;
            // squaresInRangeToColour may hold repeats, which are simply blended again.
            List<int> squaresToColour = new List<int>();
            List<int> squaresInRangeToColour = new List<int>();
            for (int q = 0; q < ships[attacker].weapons.Count; q++)
            {
                if (ships[attacker].weapons[q].CanFire())
                {
                    Weapon w = ships[attacker].weapons[q];
                    if (w.squares == null)
                    {
                        // Firing maps are built lazily; a weapon whose squares list is still null
                        // gets it computed from the ship's current position before use.
                        w.UpdateFiringMap(ships[attacker], numGridsx, numGridsy);
                    }
                    List<int> squares = w.squares;
                    for (int i = 0; i < squares.Count; i++)
                    {
                        if (!squaresToColour.Contains(squares[i]))
                        {
                            squaresToColour.Add(squares[i]);
                        }
                    }
                    if (w.ignoreRange)
                    {
                        // Weapons that ignore range mark the defender's own hexes as targets,
                        // provided the defender is not the player's ship.
                        if (ships[defender].owner != Level.myRace)
                        {
                            squaresInRangeToColour.AddRange(ships[defender].squares);
                        }
                    }
                }
            }

            foreach (int square in squaresToColour)
            {
                foreach (Ship s in ships)
                {
                    // A square is added once for each live non-player ship covering it.
                    if (s.owner != Level.myRace && s.squares.Contains(square) && s.state == Ship.ShipState.Alive)
                    {
                        //Check to see if the square is in range
                        squaresInRangeToColour.Add(square);
                    }
                }
            }

            #region colour

            // Order matters: the friendly arc fill (50%) and outline (75%) go down first. The
            // enemy tint then blends 50% over that result, so in-range hexes end up as a mix of
            // both colours.
            MergeHexColour(squaresToColour, Colours.firingArcShipInRangeFriendly, 0.5f, false);
            MergeHexColour(squaresToColour, Colours.firingArcShipInRangeFriendly, 0.75f, true);


            MergeHexColour(squaresInRangeToColour, Colours.firingArcMouseOverEnemy, 0.5f, false);


            #endregion
        }

        /// <summary>
        /// Runs the per-ship check on every ship without stopping early, so every exploding ship
        /// gets its cleanup. Returns true if at least one was exploding.
        /// </summary>
        public bool CheckForDeath()
        {
            bool alreadyDead = false;
            for (int l = 0; l < ships.Count; l++)
            {
                if (CheckForDeath(ships[l]))
                    alreadyDead = true;
            }

            return alreadyDead;
        }

        /// <summary>
        /// For an exploding ship, zeroes its remaining move points, cancels any retreat and clears
        /// its planned path. It also refreshes the ship list and the map overlays, then checks for
        /// a winner. Returns false with no changes for any other ship.
        /// </summary>
        public bool CheckForDeath(Ship shipToCheck)
        {
            if (shipToCheck.exploding)
            {
                shipToCheck.movePointsLeft = 0;
                shipToCheck.retreating = false;
                shipListWindow.Update(currentShipTurn);
                shipListWindow.ActivateDropDown(turn);
                UpdateMap();
                shipToCheck.highlightpath = new List<Vector3>();
                shipToCheck.path = new VertexPositionColor[0];
                CheckForWinner();
                return true;
            }

            return false;
        }

        public void CheckForWinner()
        {
            // No result is decided while a temporal rift is still counting down.
            if (rift != null && rift.numberofTurnsUntilOpen > 0)
                return;
            bool fleetOnlyHasNotAShips = true;
            for (int i = 0; i < attackingFleet.ships.Count; i++)
            {
                if (!attackingFleet.ships[i].notAShip)
                {
                    fleetOnlyHasNotAShips = false;
                }
            }
            // With a rift present, a fleet made only of notAShip entries (or an empty fleet) does
            // not end the battle.
            if (rift != null && fleetOnlyHasNotAShips)
                return;
            bool existsNormalShips = false;
            // winner uses -99 for no counting ship seen yet and -98 for at least two owners still
            // fighting. Once -98 is set it stays, since -98 never equals an owner. For example,
            // owners 2,2 give 2, while owners 2,3,2 give -98.
            winner = -99;
            for (int q = 0; q < shipInitiativeOrder.Count; q++)
            {
                // Only live ships that are not planets, missiles or notAShip entries count toward
                // victory.
                if (ships[shipInitiativeOrder[q]].state == Ship.ShipState.Alive && !ships[shipInitiativeOrder[q]].isPlanet && !ships[shipInitiativeOrder[q]].missile && !ships[shipInitiativeOrder[q]].notAShip)
                {
                    existsNormalShips = true;
                    if (winner == -99)
                    {
                        winner = ships[shipInitiativeOrder[q]].owner;
                    }
                    else
                        if (winner != ships[shipInitiativeOrder[q]].owner)
                    {
                        winner = -98;
                    }
                }
            }

            // No counting ships left on any side opens the double-KO result.
            if (!existsNormalShips)
            {
                victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.DoubleKO, rift != null);
            }
            else

           if (winner >= 0)
            {
                if (winner == Level.myRace)
                {
                    victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, rift != null);
                }
                else
                {
                    victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Defeat, rift != null);
                }
            }
        }

        /// <summary>
        /// Rebuilds map overlays after a change. The attack area is recomputed only while a firing
        /// display is switched on, but move costs are always recomputed for activeShip.
        /// </summary>
        private void UpdateMap()
        {
            if (displayFiringArea || displayFiringAreaFriendly)
            {
                WorkOutAttackAreaForMap();
            }
            WorkOutMoveCostForMap(activeShip);
        }

        /// <summary>
        /// Finishes the current ship's turn and starts the next one. resetShip controls whether the
        /// new active ship's EndTurn is called to reset it.
        /// </summary>
        public void EndTurn(bool resetShip = true)
        {
            // Fleet bonuses are refreshed first, so hazards and later attacks in this turn use
            // current values.
            UpdateFleetBonuses();
            State.endTurnAfterFire = false;
            activeShip = ships[currentShipTurn];
            // A self-destructing ship holds the turn: nothing else, including the move list or
            // hazards, is processed.
            if (activeShip != null && activeShip.selfdestructing)
                return;
            State.weaponBeingHighlighted = null;
            moveList.SetNextShip(currentShipTurn);
            // turnBeforeSpin keeps the index of the ship ending its turn, because currentShipTurn
            // is replaced when the order advances below.
            int turnBeforeSpin = currentShipTurn;

            #region Nebula
            if (ships[turnBeforeSpin].state == Ship.ShipState.Alive)
            {
                // Every square inside an ion storm gives a separate hit of 5% of max armour,
                // truncated. For example, maxArmour 300 gives 15 per hit, and three covered
                // squares give three hits. maxArmour 30 gives 1.
                for (int i = 0; i < ships[turnBeforeSpin].squares.Count; i++)
                {
                    int square = ships[turnBeforeSpin].squares[i];
                    for (int l = 0; l < nebulae.Count; l++)
                    {
                        if (nebulae[l].type == Nebula.NebulaType.IonStorm && nebulae[l].squaresCovered.Contains(square))
                        {
                            int target = 0;
                            Weapon w = new Weapon();
                            w.SetType(Weapon.WeaponType.Beam);
                            w.arc = Weapon.WeaponArc.Circle;
                            w.name = "Energy Discharge";
                            w.description = "";
                            w.range = 2;
                            w.SetDamage((int)(ships[turnBeforeSpin].maxArmour * 0.05f));
                            // The ship attacks itself with a made-up hazard weapon; the null first
                            // argument means no ship is the source.
                            ships[turnBeforeSpin].Attack(null, w, target, -1000, false, false);
                            explosions.Add(new Explosion(Nebula.NebulaType.IonStormExplosion, square, 0, false));
                            Sound.Play("ionstrike");
                        }
                    }
                }
            }
            // This is re-checked because the ion storm above may have killed the ship.
            if (ships[turnBeforeSpin].state == Ship.ShipState.Alive)
            {
                bool atgravitywell = false;
                int squareat = 0;
                for (int i = 0; i < ships[turnBeforeSpin].squares.Count; i++)
                {
                    int square = ships[turnBeforeSpin].squares[i];
                    for (int l = 0; l < nebulae.Count; l++)
                    {
                        // Gravity wells hit at most once per turn, however many squares are
                        // covered; squareat ends as the last covered square found and is only used
                        // for the explosion.
                        if (nebulae[l].type == Nebula.NebulaType.GravityWell && nebulae[l].squaresCovered.Contains(square))
                        {
                            atgravitywell = true;
                            squareat = square;

                        }
                    }
                }
                if (atgravitywell)
                {
                    int target = 0;
                    Weapon w = new Weapon();
                    w.SetType(Weapon.WeaponType.Beam);
                    w.arc = Weapon.WeaponArc.Circle;
                    w.name = "Graviton Surge";
                    w.description = "";
                    w.range = 4;
                    // 10% of max armour, truncated, plus a spin effect that always triggers
                    // (chance 1.0, strength 1).
                    w.SetDamage((int)(ships[turnBeforeSpin].maxArmour * 0.1f));
                    w.effect.Add(Weapon.WeaponSpecialEffect.SpinRandomly);
                    w.effectChance.Add(1.0f);
                    w.effectStrength.Add(1);
                    ships[turnBeforeSpin].Attack(null, w, target, -1000, false, false);
                    explosions.Add(new Explosion(Nebula.NebulaType.BlueExplosion, squareat, 0, false));
                    Sound.Play("gravityspin");
                }
            }
            #endregion

            #region webbing

            // Each plasma web on this ship grows its stored amount by the weapon's PlasmaWeb
            // strength (the last such effect if several), then hits for the full total. For
            // example, an amount of 10 with strength 5 hits for 15, then 20 next turn. No alive
            // check is made here.
            for (int i = 0; i < webeningWeaponsActive.Count; i++)
            {
                if (webeningWeaponsTarget[i] == ships[turnBeforeSpin])
                {
                    int plusDamage = 0;
                    for (int l = 0; l < webeningWeaponsActive[i].effect.Count; l++)
                        if (webeningWeaponsActive[i].effect[l] == Weapon.WeaponSpecialEffect.PlasmaWeb)
                        {
                            plusDamage = webeningWeaponsActive[i].effectStrength[l];
                        }
                    webeningWeaponsAmount[i] += plusDamage;
                    int target = 0;
                    Weapon w = new Weapon();
                    w.SetType(Weapon.WeaponType.Beam);
                    w.arc = Weapon.WeaponArc.Circle;
                    w.name = "Quantum Destabiliser";
                    w.description = "";
                    w.range = 2;
                    w.SetDamage(webeningWeaponsAmount[i]);
                    w.effect.Add(Weapon.WeaponSpecialEffect.ShieldPiercing);
                    w.effectChance.Add(1.0f);
                    // Shield piercing at strength 100 with chance 1.0 is applied to every web hit.
                    w.effectStrength.Add(100);
                    ships[turnBeforeSpin].Attack(null, w, target, -1000, false, false);
                    explosions.Add(new Explosion(Nebula.NebulaType.BlueExplosion, ships[turnBeforeSpin].centreSquare, 0, false));
                    Sound.Play("disintegrationstrike");
                }
            }

            #endregion

            #region nebula again

            // A second ion storm pass, this time using each storm's own damage value, again once
            // per covered square.
            if (ships[turnBeforeSpin].state == Ship.ShipState.Alive)
            {
                for (int i = 0; i < ships[turnBeforeSpin].squares.Count; i++)
                {
                    int square = ships[turnBeforeSpin].squares[i];
                    for (int l = 0; l < nebulae.Count; l++)
                    {
                        if (nebulae[l].type == Nebula.NebulaType.IonStorm && nebulae[l].squaresCovered.Contains(square))
                        {
                            int target = 0;
                            Weapon w = new Weapon();
                            w.SetType(Weapon.WeaponType.Beam);
                            w.arc = Weapon.WeaponArc.Circle;
                            w.name = "Energy Discharge";
                            w.description = "";
                            w.range = 2;
                            w.SetDamage(nebulae[l].damage);
                            ships[turnBeforeSpin].Attack(null, w, target, -1000, false, false);
                            explosions.Add(new Explosion(Nebula.NebulaType.IonStormExplosion, square, 0, false));
                            Sound.Play("ionstrike");
                        }
                    }
                }
            }



            //Now let's do the cloaking field nebulae.
            for (int q = 0; q < ships.Count; q++)
            {
                // Cloaking fields are applied to every ship, not just the one ending its turn;
                // this only sets cloaked and never clears it.
                for (int i = 0; i < ships[q].squares.Count; i++)
                {
                    int square = ships[q].squares[i];
                    for (int l = 0; l < nebulae.Count; l++)
                    {
                        if (nebulae[l].type == Nebula.NebulaType.CloakingField && nebulae[l].squaresCovered.Contains(square))
                        {
                            ships[q].cloaked = true;
                        }
                    }
                }
            }
            #endregion

            // The finished ship's planned AI move is dropped so it does not carry into its next
            // turn.
            ships[turnBeforeSpin].aiMove = null;
            CheckForWinner();
            // A decided battle stops here; the victory window has already been opened by
            // CheckForWinner.
            if (winner >= 0)
            {
                return;
            }

            // Counts passes of the outer search so it can give up when no ship qualifies.
            int debug = 0;
            do
            {
                debug++;
               
                do
                {
                    // Steps cyclically through the initiative order; ships still waiting to warp
                    // in are skipped by the inner loop.
                    turn++;
                    turn %= shipInitiativeOrder.Count;
                    // The rift countdown advances once per full round, when the index wraps to 0.
                    if (turn == 0 && rift != null && rift.numberofTurnsUntilOpen > 0)
                    {
                        rift.numberofTurnsUntilOpen--;
                        for (int q = 0; q < nebulae.Count; q++)
                        {
                            if (nebulae[q].type == Nebula.NebulaType.TemporalRift)
                            {
                                explosions.Add(new Explosion(Nebula.NebulaType.TemporalRift, nebulae[q].squaresCovered, false, false,Planet.EnvironmentType.INVALID));
                            }
                        }
                        // When the countdown reaches zero, each rift hole nebula plays its effect,
                        // runs the rift combat and marks the rift open.
                        if (rift.numberofTurnsUntilOpen == 0)
                        {
                            for (int q = 0; q < nebulae.Count; q++)
                            {
                                if (nebulae[q].type == Nebula.NebulaType.TemporalRiftHole)
                                {
                                    explosions.Add(new Explosion(Nebula.NebulaType.TemporalRiftHole, nebulae[q].squaresCovered, false, false, Planet.EnvironmentType.INVALID));
                                    rift.ExecuteFleetCombat();
                                    rift.open = true;
                                }
                            }
                        }
                    }

                    currentShipTurn = shipInitiativeOrder[turn];
                    // Warp entries tied to the ship now being considered get their turn counter
                    // advanced, even if that ship is skipped.
                    for (int q = 0; q < warps.Count; q++)
                    {
                        if (warps[q].i == currentShipTurn)
                        {
                            warps[q].IncrementTurns();
                        }
                    }
                } while (ships[currentShipTurn].warpInDelay > 0);

                activeShip = ships[currentShipTurn];
               
                // Non-player races with a galaxy AI, and revenant races, have their ships taken
                // over by the AI whatever the flag held before.
                if (Level.races[activeShip.owner].galaxyAI != null && activeShip.owner != Level.myRace)
                {
                    activeShip.ai = true;
                }

                if (Level.races[activeShip.owner].revenant)
                {
                    activeShip.ai = true;
                }
                // Stasis runs before dampening because UpdateDampeningEffects reads the paralyzed
                // value that stasis sets.
                UpdateStasisEffects();
                UpdateDampeningEffects();
                UpdatePlasmaWebEffects();

                //If it's paralyzed, we don't want it's beams reverting back immediately.
                if(stasisWeaponsTarget != null && stasisWeaponsTarget.Contains(activeShip))
                {
                    // resetShip is a parameter, so once cleared it stays false for any later
                    // passes of this loop.
                    resetShip = false;
                }
                if (resetShip)
                {
                    activeShip.EndTurn();
                }
                   
                workedOutMoveCosts = false;
                // turn is already below the order count, so this is true exactly when the order
                // has wrapped to 0, which starts a new round.
                if (turn % shipInitiativeOrder.Count == 0)
                {
                    round++;
                }

                // Safety exit: with 4 ships the search gives up on the sixth pass, for example
                // when every remaining ship is dead, a notAShip or spooling to retreat.
                if (debug > ships.Count + 1)
                {
                    CheckForWinner();
                    return;
                }

            } while (activeShip.notAShip || activeShip.state != Ship.ShipState.Alive || (activeShip.retreating && activeShip.FTLSpoolupTimeLeft > 0));

             // From here activeShip is the ship whose turn it is; the windows are rebuilt for it.
             statWindow.OpenOrUpdate(activeShip,currentShipTurn);
            newWeaponWindow.Activate(activeShip, warpDissipatorInEffect);

            bool autoTurnThisOne = false;
            if(GameOptions.fleetCombatAutoMoveCameraToShipEachTurn && !autoCombat)
            {
                CentreCameraOnLoc(centres[activeShip.centreSquare].Position);
            }
            // Missiles and drones always move automatically, before any AI or auto-combat
            // handling.
            if (activeShip.missile || activeShip.drone)
            {
                AutoTurnMissile(activeShip);
            }
            else if (activeShip.ai || autoCombat)
            {
                //Let's just immediately get the AI to do it's setup
                List<AIMove> foundMoves = BasicAI();
                float bestRatio = float.MinValue;
                int bestIndex = -1;
                for (int i = 0; i < foundMoves.Count; i++)
                {
                    float safetyFactor = foundMoves[i].howMuchDamageDoneToMe * GameOptions.AIFleetCombatSafetyFactor;
                    float recklessFactor = foundMoves[i].howMuchDamageDoneToEnemy * GameOptions.AIFleetCombatRecklessFactor;
                    float closingFactor = foundMoves[i].howMuchDistanceClosedIn;
                    // A ship with no weapons has its closing reversed, so it prefers to move away.
                    if (activeShip.weapons.Count == 0)
                        closingFactor = -closingFactor;

                    //If they only have point defence, then they should prefer to close with enemies if at all possible
                    bool foundGoodWeapon = false;
                    for (int l = 0; l < activeShip.weapons.Count; l++)
                    {
                        if(!activeShip.weapons[l].CanOnlyFireAtMissiles)
                        {
                            foundGoodWeapon = true;
                        }
                    }
                    // If no weapon can fire at anything but missiles, closing becomes twice the
                    // distance closed to a planet minus the distance closed to ships. With no
                    // weapons at all this also applies and replaces the reversed value above.
                    if (!foundGoodWeapon)
                    {
                        closingFactor = foundMoves[i].howMuchDistanceClosedInToPlanet * 2 - foundMoves[i].howMuchDistanceClosedInToShips;
                    }
                    float ratio = recklessFactor - safetyFactor + closingFactor;
                    if (ratio > bestRatio)
                    {
                        bestRatio = ratio;
                        bestIndex = i;
                    }
                }


                AIMove bestMoveSoFar = new AIMove(0);

                //Don't want fast enemies to change their mind at the last moment believing that they could end up in a different place and having different stuff in range after they move, only to get to their actual new destination and
                //not have their actual first choice.
                if (bestIndex >= 0 && foundMoves[bestIndex].squareToMoveTo == activeShip.centreSquare && (foundMoves[bestIndex].whichShipToFireOn == null || foundMoves[bestIndex].whichShipToFireOn.Count == 0))
                    bestIndex = -1;

                if (bestIndex == -1)
                {
                    autoTurnThisOne = true;
                }
                else if (bestRatio < -2 && activeShip.shipClass != Ship.ShipClass.Structure)
                {
                    activeShip.retreating = true;
                    autoTurnThisOne = true;
                }
                else
                {
                    bestMoveSoFar = foundMoves[bestIndex];
                    activeShip.aiMove = bestMoveSoFar;
                    // The move is queued first and the most recent state is marked to end the turn
                    // after moving. If there are targets, that flag is cleared and one fire state
                    // per target is queued, with the last of them ending the turn after firing.
                    StartShipMoving(activeShip, bestMoveSoFar.squareToMoveTo);
                    FleetCombatState.fleetCombatStates[FleetCombatState.fleetCombatStates.Count - 1].endTurnAfterMove = true;
                    if (bestMoveSoFar.whichShipToFireOn != null && bestMoveSoFar.whichShipToFireOn.Count > 0)
                    {
                        FleetCombatState.fleetCombatStates[FleetCombatState.fleetCombatStates.Count - 1].endTurnAfterMove = false;
                        for (int q = 0; q < bestMoveSoFar.whichShipToFireOn.Count; q++)
                        {
                            FleetCombatState newState = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                            newState.shipAttacking = activeShip;
                            newState.shipBeingAttacked = ships[bestMoveSoFar.whichShipToFireOn[q]];
                            // whichWeaponToFire is read in step with whichShipToFireOn, so the two
                            // lists must be the same length.
                            newState.weaponBeingFired = activeShip.weapons[bestMoveSoFar.whichWeaponToFire[q]];
                            newState.weaponBeingHighlighted = null;
                            newState.hexBeingAttacked = -1;
                            newState.reacting = false;
                            newState.shipMoving = null;
                            FleetCombatState.Queue(newState);
                        }
                        FleetCombatState.fleetCombatStates[FleetCombatState.fleetCombatStates.Count - 1].endTurnAfterFire = true;
                    }
                }
            }
            if (autoTurnThisOne)
            {
                autoTurnThisOne = false;
                // Passing turns call EndTurn again directly, so a run of passing AI ships nests
                // one call per ship before control returns.
                EndTurn(true);
            }
            // Runs after any nested EndTurn returns, so the drop-down is refreshed again with the
            // latest turn.
            shipListWindow.ActivateDropDown(turn);
        }

        /// <summary>
        /// Only records state: the target position, a blend factor reset to 1, the map position at
        /// the start, and the moving flag. Nothing moves in this method.
        /// </summary>
        public void CentreCameraOnLoc(Vector3 loc)
        {
            m_newCameraPosition = loc;
            mapBlendFactor = 1.0f;
            originalMapPosition = mapPosition;
            m_movingCamera = true;
        }


        /// <summary>
        /// Each fleet's damage and dodge bonus is the highest single ship's value, not a sum, and
        /// never below 0 since each starts from 0. For example, fleetDamage values 5, 12 and 3 give
        /// 12. Ship state is not checked.
        /// </summary>
        void UpdateFleetBonuses()
        {
            attackerFleetDamage = 0;
            attackerFleetDodge = 0;
            defenderFleetDamage = 0;
            defenderFleetDodge = 0;
            for (int q = 0; q < attackingFleet.ships.Count; q++)
            {
                if (attackingFleet.ships[q].fleetDamage > attackerFleetDamage)
                {
                    attackerFleetDamage = attackingFleet.ships[q].fleetDamage;
                }
                if (attackingFleet.ships[q].fleetDodge > attackerFleetDodge)
                {
                    attackerFleetDodge = attackingFleet.ships[q].fleetDodge;
                }
            }

            for (int q = 0; q < defendingFleet.ships.Count; q++)
            {
                if (defendingFleet.ships[q].fleetDamage > defenderFleetDamage)
                {
                    defenderFleetDamage = defendingFleet.ships[q].fleetDamage;
                }
                if (defendingFleet.ships[q].fleetDodge > defenderFleetDodge)
                {
                    defenderFleetDodge = defendingFleet.ships[q].fleetDodge;
                }
            }
        }


        /// <summary>
        /// The four stasis lists are parallel and indexed together. A pairing ends when either ship
        /// is not alive or both share an owner, which clears the target's paralysis and
        /// invulnerability and re-enables the emitting weapon.
        /// </summary>
        public void UpdateStasisEffects()
        {
            for (int q = 0; q < stasisWeaponsActive.Count; q++)
            {

                if (!(stasisWeaponsTarget[q].state == Ship.ShipState.Alive && stasisWeaponsEmitter[q].state==Ship.ShipState.Alive) || stasisWeaponsEmitter[q].owner == stasisWeaponsTarget[q].owner)
                {
                    stasisWeaponsTarget[q].paralyzed = 0;
                    stasisWeaponsTarget[q].invulnerability = 0;
                    stasisWeaponsActive[q].disabled = false;
                    stasisWeaponsActive[q].cooldownLeft = 0;
                    // All four lists lose the same index to stay aligned, and q is stepped back so
                    // the entry shifted into q is still checked.
                    stasisWeaponsActive.RemoveAt(q);
                    stasisWeaponsAmount.RemoveAt(q);
                    stasisWeaponsTarget.RemoveAt(q);
                    stasisWeaponsEmitter.RemoveAt(q);
                    q--;
                }
            }

            for (int i = 0; i < ships.Count; i++)
            {
                for (int q = 0; q < stasisWeaponsActive.Count; q++)
                {
                    if (stasisWeaponsTarget[q] == ships[i])
                    {
                        // Every remaining target is set to 2 turns of paralysis and
                        // invulnerability on each call, so the effect lasts while the pairing
                        // lives.
                        ships[i].invulnerability = 2;
                        ships[i].paralyzed = 2;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same parallel-list removal as stasis, then recomputes each ship's dampening
        /// from zero as the sum over its live pairings.
        /// </summary>
        public void UpdateDampeningEffects()
        {
            for (int q = 0; q < dampeningWeaponsActive.Count; q++)
            {

                if (!(dampeningWeaponsTarget[q].state == Ship.ShipState.Alive && dampeningWeaponsEmitter[q].state == Ship.ShipState.Alive) || dampeningWeaponsEmitter[q].owner == dampeningWeaponsTarget[q].owner)
                {
                    dampeningWeaponsActive[q].disabled = false;
                    dampeningWeaponsActive[q].cooldownLeft = 0;
                    dampeningWeaponsActive.RemoveAt(q);
                    dampeningWeaponsAmount.RemoveAt(q);
                    dampeningWeaponsTarget.RemoveAt(q);
                    dampeningWeaponsEmitter.RemoveAt(q);
                    q--;
                }
            }

            for (int i = 0; i < ships.Count; i++)
            {
                ships[i].speedDampening = 0;
                for (int q = 0; q < dampeningWeaponsActive.Count; q++)
                {
                    if (dampeningWeaponsTarget[q] == ships[i])
                    {
                        ships[i].speedDampening += dampeningWeaponsAmount[q];
                    }
                }

                if (ships[i].paralyzed > 0)
                {
                    // Paralysis overrides the sum: dampening equals speed, so the ship cannot
                    // move.
                    ships[i].speedDampening = ships[i].speed;
                }

                // For example, speed 4 with dampeners of 2 and 3 gives 5, so the ship is
                // immobilised. A ship whose speed is already 0 is immobilised even with no
                // dampening.
                ships[i].immobilised = (ships[i].speed - ships[i].speedDampening <= 0);
            }
        }

        /// <summary>
        /// Only removes web pairings whose ships died or now share an owner, and re-enables their
        /// weapons; the web damage itself is applied in EndTurn.
        /// </summary>
        public void UpdatePlasmaWebEffects()
        {
            for (int q = 0; q < webeningWeaponsActive.Count; q++)
            {

                if (!(webeningWeaponsTarget[q].state == Ship.ShipState.Alive && webeningWeaponsEmitter[q].state == Ship.ShipState.Alive) || webeningWeaponsEmitter[q].owner == webeningWeaponsTarget[q].owner)
                {
                    webeningWeaponsActive[q].disabled = false;
                    webeningWeaponsActive[q].cooldownLeft = 0;
                    webeningWeaponsActive.RemoveAt(q);
                    webeningWeaponsAmount.RemoveAt(q);
                    webeningWeaponsTarget.RemoveAt(q);
                    webeningWeaponsEmitter.RemoveAt(q);
                    q--;
                }
            }
        }
    }
}
