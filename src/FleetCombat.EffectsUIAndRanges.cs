/*
 * Draws the fleet combat scene's per-ship effects, the movement ghost, the nebulae, the skybox and
 * the 2D UI, and builds the hex grid geometry and the per-square attack, distance and move-cost
 * tables. SetUpSectorGrid fills centres, which most other methods index by square number to get
 * world positions, so it has to run before them. WorkOutMoveCostForMap fills moveCost, moveFacing
 * and movePaths, and DrawActiveShipMovementGhost reads them through the hovered square index over.
 * Both UI overrides go through DrawUI(bool): the mask pass returns before the text batch, and the
 * full pass then draws the damage numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public partial class FleetCombat : GameScreen
    {
        /// <summary>
        /// Draws each shield with HP left on ship i, only when the ship is alive and visible, as
        /// one model per arc entry at pos minus shielddif. The tint comes from the owner race
        /// colour, brightened by the remaining HP. When the mouse is over ship i, any of the active
        /// ship's weapons can fire and reach it, and the player does not own it, the arc facing the
        /// attacker is found. Shields that cover that arc are then drawn in the highlight colour at
        /// full alpha.
        /// </summary>
        private void DrawShipShields(int i, Vector3 pos, Vector3 shielddif)
        {
            if (ships[i].state == Ship.ShipState.Alive)
            {
                List<Shield> Shields = ships[i].shields;
                // Facing counts sixths of a turn, so facing 2 gives 120 degrees. The model yaw
                // below is 270 - ang + the arc's own angle.
                int ang = ships[i].facing * 60;
                float hp;
                Vector3 newShieldDif = pos - shielddif;
                Shield.ShieldArc wArc = Shield.ShieldArc.ForwardCenter;
                float arc;
                bool inCombat = false;
                Color shieldColour = new Color(0.25f, 1f, 0.25f, 0.25f);
                Color highlightColour = new Color(0.25f, 1f, 0.75f, 0.5f);
                bool weaponsCanShootThisShip = false;

                if (mousedOverShip >= 0 && mousedOverShip == i)
                {
                    //highlight different ship shield arc for when ship is going to be hit but not by your selected weapon.
                    for (int j = 0; j < activeShip.weapons.Count; j++)
                    {
                        // The first weapon that can fire and is in range decides the arc. The flag
                        // then stops later weapons from recomputing it.
                        if (!weaponsCanShootThisShip && activeShip.weapons[j].CanFire() && activeShip.weapons[j].InRange(activeShip, ships[mousedOverShip]))
                        {
                            weaponsCanShootThisShip = true;

                            arc = CalculateAngleOfAttack(ships[currentShipTurn], ships[mousedOverShip]);
                            // Brings negative angles into 0..360. For example, -45 becomes 315,
                            // which falls in the RearRight band below.
                            if (arc < 0)
                                arc = arc + 360;

                            // Six 60-degree bands centred on 0, 60, 120 and so on. Both ends of
                            // the range land on RearCenter, so 15 and 345 give the same arc. For
                            // example, 100 is under 150 and gives ForwardLeft.
                            if (arc < 30)
                                wArc = Shield.ShieldArc.RearCenter;
                            else if (arc < 90)
                                wArc = Shield.ShieldArc.RearLeft;
                            else if (arc < 150)
                                wArc = Shield.ShieldArc.ForwardLeft;
                            else if (arc < 210)
                                wArc = Shield.ShieldArc.ForwardCenter;
                            else if (arc < 270)
                                wArc = Shield.ShieldArc.ForwardRight;
                            else if (arc < 330)
                                wArc = Shield.ShieldArc.RearRight;
                            else
                                wArc = Shield.ShieldArc.RearCenter;
                        }
                    }
                }

                // Only ships not owned by Level.myRace get the highlight, so hovering over your
                // own ship never turns on the combat colouring.
                if (!(ships[i].owner == Level.myRace) & weaponsCanShootThisShip)
                {
                    inCombat = true;
                }

                if (ships[i].visible)
                {
                    for (int j = 0; j < Shields.Count; j++)
                    {
                        // Depleted shields draw nothing at all, not even a faint outline.
                        if (Shields[j].currentHP <= 0)
                            continue;

                        // Classes 1 to 3 swap the mesh, and any other class keeps the default one.
                        // The class is also used directly as the technique index below, so it must
                        // be a valid index into shieldEffect.Techniques.
                        Model model = shieldArcModel;

                        if (Shields[j].shieldClass == 1)
                        {
                            model = shieldArcModel2;
                        }

                        if (Shields[j].shieldClass == 2)
                        {
                            model = shieldArcModel3;
                        }

                        if (Shields[j].shieldClass == 3)
                        {
                            model = shieldArcModel4;
                        }

                        shieldEffect.CurrentTechnique = shieldEffect.Techniques[Shields[j].shieldClass];
                        // The HP ratio is clamped to 0.05..0.95 so even a nearly full or nearly
                        // empty shield keeps some tint and transparency. For example, 30 of 40 HP
                        // gives 0.75.
                        hp = MathHelper.Clamp(Shields[j].currentHP / Shields[j].maxHP, 0.05f, 0.95f);
                        Vector3 tempColour = Level.races[ships[i].owner].colour.ToVector3();
                        float hpShade = hp * 0.5f;
                        // Each channel is half the race colour plus half the HP ratio. With hp
                        // 0.75 (hpShade 0.375), a race channel of 1.0 becomes 0.875 and a channel
                        // of 0 becomes 0.375.
                        shieldColour = new Color(tempColour.X * 0.5f + hpShade, tempColour.Y * 0.5f + hpShade, tempColour.Z * 0.5f + hpShade, 1f);

                        for (int k = 0; k < Shields[j].shieldArcs.Count; k++) //each separate image of shield on the ship mesh
                        {
                            Vector3 scale = Shields[j].scale[k];
                            // The highlight test is per shield, so every arc image of a shield
                            // that covers wArc is highlighted, not only the image facing the
                            // attacker.
                            if (inCombat && Shields[j].shieldArcs.Contains(wArc))
                            {
                                Shared.DrawShield(Shared.cameraFleet, model, scale, Shields[j].offset[k],
                                    1f,
                                    newShieldDif,
                                    new Vector3(0, 270 - ang + Shields[j].angles[k], 0), highlightColour, i);
                            }
                            else
                            {
                                // Alpha grows with HP: hp 0.05 gives about 0.27 and hp 0.95 gives
                                // about 0.56.
                                Shared.DrawShield(Shared.cameraFleet, model, scale, Shields[j].offset[k],
                                    0.25f + 0.33f * hp,
                                    newShieldDif,
                                    new Vector3(0, 270 - ang + Shields[j].angles[k], 0), shieldColour, i);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For each active webbening entry whose emitter is ship i, draws a pulsing screen-space
        /// line from the emitter's weaponSquare to every square the target ship occupies.
        /// webeningWeaponsActive, webeningWeaponsEmitter and webeningWeaponsTarget are all read
        /// with the same index j, so they must stay aligned and hold at least as many entries as
        /// the active list.
        /// </summary>
        private void DrawWebbeningEffects(int i)
        {
            for (int j = 0; j < webeningWeaponsActive.Count; j++)
            {
                if (webeningWeaponsEmitter[j] == ships[i])
                {
                    //draw from square centre to square centre
                    for (int k = 0; k < webeningWeaponsTarget[j].squares.Count; k++)
                    {
                        int start = webeningWeaponsTarget[j].squares[k];
                        int end = ships.IndexOf(webeningWeaponsTarget[j]);

                        Vector3 point1xyz = centres[start].Position;
                        // Both ends are lifted 12 units above the grid plane before projection, so
                        // the line sits above the hex surface.
                        point1xyz.Y += 12;

                        Vector3 point2xyz = Shared.cameraFleet.Viewport.Project(point1xyz, Shared.cameraFleet.projection,
                            Shared.cameraFleet.viewMatrix, Matrix.Identity);
                        Vector2 point1 = new Vector2(point2xyz.X, point2xyz.Y);

                        Vector3 point3xyz = centres[webeningWeaponsEmitter[j].weaponSquare].Position;
                        point3xyz.Y += 12;

                        Vector3 point4xyz = Shared.cameraFleet.Viewport.Project(point3xyz,
                            Shared.cameraFleet.projection,
                            Shared.cameraFleet.viewMatrix, Matrix.Identity);
                        Vector2 point2 = new Vector2(point4xyz.X, point4xyz.Y);

                        // A square's line is drawn only when both projected depths lie between
                        // 1000 and the viewport MaxDepth. Otherwise that one line is skipped and
                        // the loop moves on to the next square.
                        if (point2xyz.Z < Shared.cameraFleet.Viewport.MaxDepth && point2xyz.Z > 1000)
                        {
                            if (point4xyz.Z < Shared.cameraFleet.Viewport.MaxDepth && point4xyz.Z > 1000)
                            {
                                // x grows by one unit per 30 ms of game time. The k * 1253 ms
                                // offset gives each target square its own phase, so the lines
                                // pulse out of step.
                                float x = (float)((Shared.time.TotalGameTime.TotalMilliseconds + k * 1253) / 30.0);
                                // Triangle waves running from 1 down to 0 and back. The first has
                                // a period of 120 units (3.6 s); for example, x = 30 gives |30 -
                                // 60| / 60 = 0.5. The second uses period 88, shifted by 27, to
                                // vary the blue channel separately.
                                float alpha = (float)(Math.Abs(x % 120 - 60) / 60.0);
                                float alpha2 = (float)(Math.Abs((x + 27) % 88 - 44) / 44.0);
                                Color line = new Color(0.5f + 0.5f * alpha, 1f, 0.5f + 0.5f * alpha2, 0.1f + 0.15f * alpha);

                                // Uses the square root of the camera distance to the emitter end,
                                // divided by 35, clamped to 0..0.75 and inverted, so nearer lines
                                // get more segments. For example, distance 400 gives sqrt 20, then
                                // 0.571, then 0.429, and 27 segments.
                                float distToCam = Vector3.Distance(Shared.cameraFleet.cameraPosition, point3xyz);
                                distToCam = (float)Math.Sqrt(distToCam);
                                distToCam /= 35; //lower is closer but it seems too close at 25
                                distToCam = Math.Min(0.75f, distToCam);
                                distToCam = Math.Max(0, distToCam);
                                distToCam = 1 - distToCam;


                                // Because the factor lies in 0.25..1, the segment count stays
                                // between 16 and 64. Any distance beyond about 689 units floors at
                                // 16.
                                int number = (int)(64 * distToCam);

                                SpriteBatchXNA.DrawWormholeLine(point1, point2, line, number);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same geometry and depth rules as the webbening lines, but driven by the dampening lists
        /// with the same index j across all three. The line is plain white, with only its alpha
        /// pulsing.
        /// </summary>
        private void DrawTractorBeamEffects(int i)
        {
            for (int j = 0; j < dampeningWeaponsActive.Count; j++)
            {
                if (dampeningWeaponsEmitter[j] == ships[i])
                {
                    //draw from square centre to square centre
                    for (int k = 0; k < dampeningWeaponsTarget[j].squares.Count; k++)
                    {
                        int start = dampeningWeaponsTarget[j].squares[k];
                        int end = ships.IndexOf(dampeningWeaponsTarget[j]);

                        Vector3 point1xyz = centres[start].Position;
                        point1xyz.Y += 12;

                        Vector3 point2xyz = Shared.cameraFleet.Viewport.Project(point1xyz, Shared.cameraFleet.projection,
                            Shared.cameraFleet.viewMatrix, Matrix.Identity);
                        Vector2 point1 = new Vector2(point2xyz.X, point2xyz.Y);

                        Vector3 point3xyz = centres[dampeningWeaponsEmitter[j].weaponSquare].Position;
                        point3xyz.Y += 12;

                        Vector3 point4xyz = Shared.cameraFleet.Viewport.Project(point3xyz,
                            Shared.cameraFleet.projection,
                            Shared.cameraFleet.viewMatrix, Matrix.Identity);
                        Vector2 point2 = new Vector2(point4xyz.X, point4xyz.Y);

                        if (point2xyz.Z < Shared.cameraFleet.Viewport.MaxDepth && point2xyz.Z > 1000)
                        {
                            if (point4xyz.Z < Shared.cameraFleet.Viewport.MaxDepth && point4xyz.Z > 1000)
                            {
                                // Same phase offset per target square and the same 3.6 s alpha
                                // pulse as the webbening lines.
                                float x = (float)((Shared.time.TotalGameTime.TotalMilliseconds + k * 1253) / 30.0);
                                float alpha = (float)(Math.Abs(x % 120 - 60) / 60.0);
                                Color line = new Color(1f, 1f, 1f, 0.1f + 0.15f * alpha);

                                // Same inverted square-root distance scaling, giving 16 to 64
                                // segments.
                                float distToCam = Vector3.Distance(Shared.cameraFleet.cameraPosition, point3xyz);
                                distToCam = (float)Math.Sqrt(distToCam);
                                distToCam /= 35; //lower is closer but it seems too close at 25
                                distToCam = Math.Min(0.75f, distToCam);
                                distToCam = Math.Max(0, distToCam);
                                distToCam = 1 - distToCam;


                                int number = (int)(64 * distToCam);

                                SpriteBatchXNA.DrawWormholeLine(point1, point2, line, number);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a translucent copy of the active ship on the hovered square, using the facing it
        /// would end with there. over == -99 means no square is hovered.
        /// </summary>
        private void DrawActiveShipMovementGhost()
        {
            if (over == -99)
                return;

            // Squares left at the 1000 cost by WorkOutMoveCostForMap never pass the movePointsLeft
            // test, so no ghost appears on unreachable squares.
            if (moveCost[over] <= activeShip.movePointsLeft && State.state == FleetCombatState.FleetCombatStateInternal.None && State.weaponBeingHighlighted == null)//we don't want a ghost ship when in targetting mode so we can see firing area
            {
                Vector3 cpos = centres[over].Position;

                //bob it up and down but with a different phase per ship            
                float starpos = Shared.animTime % (360f + 20f * currentShipTurn) + 30f * currentShipTurn;
                // The period is P = 360 + 20 * currentShipTurn, and the phase is shifted by 30 per
                // turn index. Dividing by P/2 gives 0..2, which is then folded into a 0..1..0
                // triangle. For example, with turn 1 and animTime 200: (200 + 30) / 190 = 1.21,
                // folded to 0.79, so the ship sits at height 3.79.
                starpos = starpos % (360f + 20f * currentShipTurn);
                starpos = starpos / (360f / 2f + 20f / 2f * currentShipTurn);
                if (starpos > 1f)
                {
                    starpos = 2 - starpos;
                }
                // The ghost hovers between 3 and 4 units above the square centre.
                Vector3 shipBob = new Vector3(0, 3f + starpos, 0);

                activeShip.Draw(Shared.cameraFleet, cpos + shipBob, moveFacing[over], currentShipTurn, 1.05f, 0.3f, false);//transparent
            }
        }

        private void DrawNebulae()
        {
            for (int i = 0; i < nebulae.Count; i++)
            {
                nebulae[i].Draw(Shared.cameraFleet, null);
            }
        }

        /// <summary>
        /// The mask pass draws only the stencillable window parts and returns before any text is
        /// batched.
        /// </summary>
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            DrawUI(true);
        }

        /// <summary>
        /// The damage numbers are drawn after the full UI so they sit on top of it.
        /// </summary>
        public override void DrawUI(ref GameTime gameTime)
        {
            DrawUI(false);

            //damage numbers so they're 3d ui bits but drawn after everything else
            for (int i = 0; i < MainUI.damageNumbers.Count; i++)
            {
                // Draw returns true when a number is finished. The i-- after RemoveAt keeps the
                // entry that shifts into slot i from being skipped.
                if (MainUI.damageNumbers[i].Draw(Shared.cameraFleet))
                {
                    MainUI.damageNumbers.RemoveAt(i--);
                }
            }
        }
        /// <summary>
        /// Draws the windows, the movement, end-turn and auto buttons, and the radial menu
        /// highlights. On the full pass it then draws nebula and rift labels for the hovered square
        /// inside a single sprite batch. When justStencillableParts is true, it returns after the
        /// radial menu.
        /// </summary>
        private void DrawUI(bool justStencillableParts)
        {
            newWeaponWindow.Draw(justStencillableParts);
            newInitiativeWindow.Draw(justStencillableParts);

            if (!justStencillableParts)
            {
                GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            }

            //victory window side
            victoryWindow.Draw(justStencillableParts);


            //do them all in one go so it double batches draws at the same time
            statWindow.DrawShip();
            statWindow.Draw(justStencillableParts);
            int midWindowX = (int)statWindow.center.X;
            int midWindowY = (int)statWindow.center.Y;
            // The stat window's armour base size, scaled by uiScale, anchors all the button
            // positions below. movementButtonBoundsWidth adds 24 scaled pixels on each side.
            int midWindowWidth = (int)(statWindow.armourBase.Bounds.Width * Shared.uiScale);
            int movementButtonBoundsWidth = midWindowWidth + (int)(24 * 2 * Shared.uiScale);
            int midWindowHeight = (int)(statWindow.armourBase.Bounds.Height * Shared.uiScale);

            autoButton.grayedOut = false;

            // The end-turn and movement buttons are grayed whenever the active ship isn't the
            // player's or the combat state isn't None.
            if (activeShip.owner != Level.myRace || State.state != FleetCombatState.FleetCombatStateInternal.None)
            {
                endTurnButton.grayedOut = true;
                moveClockwiseButton.grayedOut = true;
                moveCounterClockwiseButton.grayedOut = true;
                moveForwardButton.grayedOut = true;
            }
            else
            {
                endTurnButton.grayedOut = false;
                moveClockwiseButton.grayedOut = false;
                moveCounterClockwiseButton.grayedOut = false;
                moveForwardButton.grayedOut = false;
            }

            // The movement buttons' final gray state is set from movePointsLeft alone, replacing
            // the value assigned above.
            moveForwardButton.grayedOut = activeShip.movePointsLeft == 0;
            // Centres the forward button horizontally on the window, straddling its top edge.
            moveForwardButton.Move(midWindowX - moveForwardButton.bounds.Width / 2,
                midWindowY - midWindowHeight / 2 - moveForwardButton.bounds.Height / 2);
            moveForwardButton.Draw();

            moveCounterClockwiseButton.grayedOut = activeShip.movePointsLeft == 0;
            // The rotate buttons sit at the window's left and right edges, just below the forward
            // button's lower half.
            moveCounterClockwiseButton.Move(midWindowX - midWindowWidth / 2,
                midWindowY - midWindowHeight / 2 + moveForwardButton.bounds.Height / 2);
            moveCounterClockwiseButton.Draw();

            moveClockwiseButton.grayedOut = activeShip.movePointsLeft == 0;
            moveClockwiseButton.Move(midWindowX + midWindowWidth / 2 - moveClockwiseButton.bounds.Width,
                midWindowY - midWindowHeight / 2 + moveForwardButton.bounds.Height / 2);
            moveClockwiseButton.Draw();


            // The end-turn and auto buttons sit on the bottom screen edge, mirrored about the
            // window centre at plus and minus half of movementButtonBoundsWidth.
            endTurnButton.Move(midWindowX + movementButtonBoundsWidth / 2 - endTurnButton.bounds.Width / 2,
                GameOptions.screenHeight - endTurnButton.bounds.Height);
            endTurnButton.Draw();


            autoButton.Move(midWindowX - movementButtonBoundsWidth / 2 - autoButton.bounds.Width / 2,
                GameOptions.screenHeight - endTurnButton.bounds.Height);
            autoButton.Draw();
            // Highlight layer 1 shows whether auto combat is on and is cleared again when it is
            // off.
            if (autoCombat == true)
            {
                ScreenManager.AddHighlight(autoButton, Shared.blue, 1);
            }
            else
            {
                ScreenManager.RemoveHighlight(autoButton, 1);
            }

            //options menu
            if (radialMenu != null)
            {
                radialMenu.Draw(Color.White, Color.White);

                // The option highlights are added only while the radial menu is open, one for each
                // display option that is switched on.
                if (radialMenu.isOpen)
                {
                    if (displayFiringAreaFriendly)
                    {
                        ScreenManager.AddHighlight(friendlyWeapons, Shared.blue);
                    }
                    if (displayFiringArea)
                    {
                        ScreenManager.AddHighlight(enemyWeapons, Shared.blue);
                    }
                    if (displayReactiveArea)
                    {
                        ScreenManager.AddHighlight(enemyReactive, Shared.blue);
                    }
                    if (displayReactiveAreaFriendly)
                    {
                        ScreenManager.AddHighlight(friendlyReactive, Shared.blue);
                    }
                    if (GameOptions.fleetCombatShowGrid)
                    {
                        ScreenManager.AddHighlight(showMap, Shared.blue);
                    }
                    if (GameOptions.fleetCombatAutoMoveCameraToShipEachTurn)
                    {
                        ScreenManager.AddHighlight(centreShip, Shared.blue);
                    }
                }
            }

            //all the text
            if (justStencillableParts)
                return;//not needed this pass

            // One immediate-mode batch holds all the label text, and it is closed at the end of
            // this method.
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

            if (!victoryWindow.open)//avoid overlap
            {
                //hover over nebula type gets name
                bool weHaveRiftOver = false;
                // openSquare becomes the first covered square of the last TemporalRiftHole in the
                // list. The rift label is drawn there, not on the hovered square.
                int openSquare = -1;
                for (int i = 0; i < nebulae.Count; i++)
                {
                    if ((nebulae[i].type == Nebula.NebulaType.TemporalRift ||
                        nebulae[i].type == Nebula.NebulaType.TemporalRiftHole) && nebulae[i].squaresCovered.Contains(over))
                    {
                        weHaveRiftOver = true;
                    }

                    if (nebulae[i].type == Nebula.NebulaType.TemporalRiftHole)
                    {
                        openSquare = nebulae[i].squaresCovered[0];//will just have the one
                    }
                }

                if (weHaveRiftOver)
                {
                    Vector3 point1xyz = centres[openSquare].Position;
                    Vector3 point2xyz = Shared.cameraFleet.Viewport.Project(point1xyz, Shared.cameraFleet.projection,
                        Shared.cameraFleet.viewMatrix, Matrix.Identity);

                    // Only the far plane is checked here, unlike the beam lines, which also need a
                    // depth above 1000.
                    if (point2xyz.Z < Shared.cameraFleet.Viewport.MaxDepth)
                    {
                        Shared.DrawText(16, true, ("Temporal Rift"),
                        new Vector2(point2xyz.X, point2xyz.Y - 16 * Shared.uiScale), Color.White, Shared.CentreAxis.bothAxes,
                        true);

                        // The countdown line is added only while the rift still has turns left
                        // before it opens.
                        if (rift.numberofTurnsUntilOpen > 0)
                        {
                            Shared.DrawText(12, true, ("(Open in " + rift.numberofTurnsUntilOpen + " turns)"),
                            new Vector2(point2xyz.X, point2xyz.Y + 16 * Shared.uiScale), Color.White, Shared.CentreAxis.bothAxes,
                            true);
                        }
                    }
                }

                // Each call scans every nebula. If nebulae of several types cover the hovered
                // square, their labels all draw at the same screen point.
                DrawNebulaOverlay(Nebula.NebulaType.CloakingField, "Thick Nebular Gas", "(Obscures Sensors)");
                DrawNebulaOverlay(Nebula.NebulaType.IonStorm, "Ion Storm", "(Damages Ships)");
                DrawNebulaOverlay(Nebula.NebulaType.GravityWell, "Graviton Field", "(Slows and \n Damages Ships)");
                DrawNebulaOverlay(Nebula.NebulaType.IceCloud, "Ice Cloud", "(Halves Missile & \n Projectile Damage)");
                DrawNebulaOverlay(Nebula.NebulaType.DustCloud, "Dust Cloud", "(Halves Beam & \n Fighter Damage)");
                DrawNebulaOverlay(Nebula.NebulaType.FlameGas, "Hydrogen Plasma", "(Amplifies Explosions)");
            }

            //the end of everything
            SpriteBatchXNA.End();
        }
        /// <summary>
        /// Labels the hovered square with the name 8 scaled pixels above its projected centre and
        /// the effect 8 below. The labels are drawn once for each nebula of this type that covers
        /// the square.
        /// </summary>
        private void DrawNebulaOverlay(Nebula.NebulaType typ, string name, string effect)
        {
            for (int i = 0; i < nebulae.Count; i++)
            {
                if (nebulae[i].type == typ && nebulae[i].squaresCovered.Contains(over))
                {
                    Vector3 point1xyz = centres[over].Position;
                    Vector3 point2xyz = Shared.cameraFleet.Viewport.Project(point1xyz, Shared.cameraFleet.projection,
                        Shared.cameraFleet.viewMatrix, Matrix.Identity);

                    if (point2xyz.Z < Shared.cameraFleet.Viewport.MaxDepth)
                    {
                        Shared.DrawText(10, true, (name),
                                new Vector2(point2xyz.X, point2xyz.Y - 8 * Shared.uiScale), Color.White, Shared.CentreAxis.bothAxes,
                                true);
                        Shared.DrawText(8, true, (effect),
                                new Vector2(point2xyz.X, point2xyz.Y + 8 * Shared.uiScale), Color.White, Shared.CentreAxis.bothAxes,
                                true);
                    }
                }
            }
        }

        /// <summary>
        /// The skybox camera stays at the origin but copies the fleet camera's three rotations, so
        /// the sky turns with the view but never shifts as the camera moves.
        /// </summary>
        private void DrawBackground(GameTime gameTime)
        {
            skyboxCamera.cameraPosition = Vector3.Zero;
            skyboxCamera.leftrightRot = Shared.cameraFleet.leftrightRot; 
            skyboxCamera.updownRot = Shared.cameraFleet.updownRot;
            skyboxCamera.zRot = Shared.cameraFleet.zRot;
            skyboxCamera.Update(true);
            Skybox.Draw(skyboxCamera, gameTime);
        }
        /// <summary>
        /// Builds flat hex geometry at height y. With a side of 20, distHorz = sin 30 * 20 = 10 and
        /// distVert = cos 30 * 20 ≈ 17.32, so each hex is about 34.64 wide (szy) and 40 deep (szx),
        /// point to point.
        /// </summary>
        private void SetUpSectorGrid(float y)
        {
            float squareSide = 20;
            float distHorz = (float)Math.Sin(MathHelper.ToRadians(30)) * squareSide;
            float distVert = (float)Math.Cos(MathHelper.ToRadians(30)) * squareSide;

            float szx = squareSide + 2 * distHorz;
            float szy = 2 * distVert;

            // Each hex gets 6 fill vertices, one centre and 12 border vertices, one pair of
            // endpoints per edge.
            grids = new VertexPositionColor[numGridsx * numGridsy * 2 * 3];
            centres = new VertexPositionColor[numGridsx * numGridsy];
            gridsBorder = new VertexPositionColor[numGridsx * numGridsy * 2 * 3 * 2];//2 points per line, one line per side, 6 sides

            //first generate points
            for (int i = 0; i < numGridsx * numGridsy; i++)
            {
                // Odd rows shift half a hex width, and rows step szx - distHorz = 30 in z so they
                // interlock. For example, with numGridsx 10 and i = 13 (column 3, row 1): x = 3 *
                // 34.64 + 17.32 = 121.24 and z = 30, before the centring offsets. The z offset
                // uses the full 40 per row.
                float x = ((i % numGridsx) * szy + (i / numGridsx % 2) * szy / 2);
                float z = ((i / numGridsx) * szx - (i / numGridsx) * distHorz);
                x -= numGridsx * szy * 0.5f;
                z -= numGridsy * szx * 0.5f;
                // The six corners go around the perimeter in order: (0,10), (17.32,0), (34.64,10),
                // (34.64,30), (17.32,40), (0,30), relative to x and z. The index fans below depend
                // on this order.
                grids[i * 2 * 3] = new VertexPositionColor(new Vector3(0 + x, y, distHorz + z), Color.White);
                grids[i * 2 * 3 + 1] = new VertexPositionColor(new Vector3(distVert + x, y, 0 + z), Color.White);
                grids[i * 2 * 3 + 2] = new VertexPositionColor(new Vector3(szy + x, y, distHorz + z), Color.White);

                grids[i * 2 * 3 + 3] = new VertexPositionColor(new Vector3(szy + x, y, szx - distHorz + z), Color.White);
                grids[i * 2 * 3 + 4] = new VertexPositionColor(new Vector3(distVert + x, y, szx + z), Color.White);
                grids[i * 2 * 3 + 5] = new VertexPositionColor(new Vector3(0 + x, y, szx - distHorz + z), Color.White);

                // The centre sits at (17.32, 20) from the hex origin. centres[i].Position is the
                // world point the rest of the code uses for square i.
                centres[i] = new VertexPositionColor(new Vector3(szy / 2 + x, y, szx / 2 + z), Color.Red);

                // The border repeats each corner twice so that every edge has its own two
                // endpoints.
                gridsBorder[i * 2 * 3 * 2] = new VertexPositionColor(new Vector3(0 + x, y, distHorz + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 1] = new VertexPositionColor(new Vector3(distVert + x, y, 0 + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 2] = new VertexPositionColor(new Vector3(distVert + x, y, 0 + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 3] = new VertexPositionColor(new Vector3(szy + x, y, distHorz + z), Color.White);

                gridsBorder[i * 2 * 3 * 2 + 4] = new VertexPositionColor(new Vector3(szy + x, y, distHorz + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 5] = new VertexPositionColor(new Vector3(szy + x, y, szx - distHorz + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 6] = new VertexPositionColor(new Vector3(szy + x, y, szx - distHorz + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 7] = new VertexPositionColor(new Vector3(distVert + x, y, szx + z), Color.White);

                gridsBorder[i * 2 * 3 * 2 + 8] = new VertexPositionColor(new Vector3(distVert + x, y, szx + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 9] = new VertexPositionColor(new Vector3(0 + x, y, szx - distHorz + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 10] = new VertexPositionColor(new Vector3(0 + x, y, szx - distHorz + z), Color.White);
                gridsBorder[i * 2 * 3 * 2 + 11] = new VertexPositionColor(new Vector3(0 + x, y, distHorz + z), Color.White);

            }

            //then work out the indexes
            gridindices = new int[numGridsx * numGridsy * 2 * 3 * 2 * 2];

            // 24 line indices per hex join consecutive border vertices, 0-1, 1-2 and so on up to
            // 11-0. Joins between the duplicated corners give zero-length segments.
            for (int i = 0; i < numGridsx * numGridsy; i++)
            {
                gridindices[i * 24 + 0] = i * 12 + 0;
                gridindices[i * 24 + 1] = i * 12 + 1;

                gridindices[i * 24 + 2] = i * 12 + 1;
                gridindices[i * 24 + 3] = i * 12 + 2;

                gridindices[i * 24 + 4] = i * 12 + 2;
                gridindices[i * 24 + 5] = i * 12 + 3;

                gridindices[i * 24 + 6] = i * 12 + 3;
                gridindices[i * 24 + 7] = i * 12 + 4;

                gridindices[i * 24 + 8] = i * 12 + 4;
                gridindices[i * 24 + 9] = i * 12 + 5;

                gridindices[i * 24 + 10] = i * 12 + 5;
                gridindices[i * 24 + 11] = i * 12 + 6;

                gridindices[i * 24 + 12] = i * 12 + 6;
                gridindices[i * 24 + 13] = i * 12 + 7;

                gridindices[i * 24 + 14] = i * 12 + 7;
                gridindices[i * 24 + 15] = i * 12 + 8;

                gridindices[i * 24 + 16] = i * 12 + 8;
                gridindices[i * 24 + 17] = i * 12 + 9;

                gridindices[i * 24 + 18] = i * 12 + 9;
                gridindices[i * 24 + 19] = i * 12 + 10;

                gridindices[i * 24 + 20] = i * 12 + 10;
                gridindices[i * 24 + 21] = i * 12 + 11;

                gridindices[i * 24 + 22] = i * 12 + 11;
                gridindices[i * 24 + 23] = i * 12 + 0;

            }

            // 12 indices per hex form four triangles over the six fill corners: (0,1,2), (0,2,3),
            // (0,3,5) and (5,3,4).
            galaxyPlaneIndices = new int[numGridsx * numGridsy * 2 * 3 * 2];

            for (int i = 0; i < numGridsx * numGridsy; i++)
            {
                galaxyPlaneIndices[i * 12 + 0] = i * 6 + 0;
                galaxyPlaneIndices[i * 12 + 1] = i * 6 + 1;
                galaxyPlaneIndices[i * 12 + 2] = i * 6 + 2;

                galaxyPlaneIndices[i * 12 + 3] = i * 6 + 0;
                galaxyPlaneIndices[i * 12 + 4] = i * 6 + 2;
                galaxyPlaneIndices[i * 12 + 5] = i * 6 + 3;

                galaxyPlaneIndices[i * 12 + 6] = i * 6 + 0;
                galaxyPlaneIndices[i * 12 + 7] = i * 6 + 3;
                galaxyPlaneIndices[i * 12 + 8] = i * 6 + 5;

                galaxyPlaneIndices[i * 12 + 9] = i * 6 + 5;
                galaxyPlaneIndices[i * 12 + 10] = i * 6 + 3;
                galaxyPlaneIndices[i * 12 + 11] = i * 6 + 4;
            }

            // The projection matrix is copied into basicEffect at this point, so later changes to
            // the camera projection do not reach it unless this runs again.
            basicEffect.VertexColorEnabled = true;
            basicEffect.World = Matrix.Identity;
            basicEffect.Projection = Shared.cameraFleet.projection;
        }
        /// <summary>
        /// Rebuilds four lists with one square list per weapon, split by whether the player owns
        /// the ship, for the enemy and friendly fire and reactive area displays. Dead ships,
        /// cloaked ships not yet discovered, and ships held by a stasis weapon contribute nothing.
        /// </summary>
        public void WorkOutAttackAreaForMap()
        {
            enemyfireSquares = new List<List<int>>();
            friendlyfireSquares = new List<List<int>>();
            enemyreactSquares = new List<List<int>>();
            friendlyreactSquares = new List<List<int>>();

            for (int i = 0; i < ships.Count; i++)
            {
                if (ships[i].state != Ship.ShipState.Alive)
                    continue;//we don't care about ded ships
                if (ships[i].cloaked && !ships[i].discovered)
                    continue;//unless we know they are there it's pointless showing their firing area
                if (stasisWeaponsTarget != null && stasisWeaponsTarget.Contains(ships[i]))
                    continue;//we are stasised and can't make offensive moves

                for (int j = 0; j < ships[i].weapons.Count; j++)
                {
                    List<int> list = new List<int>();

                    // A weapon with no firing map yet gets one computed before its squares are
                    // read.
                    if (ships[i].weapons[j].squares == null)
                    {
                        ships[i].weapons[j].UpdateFiringMap(ships[i], numGridsx, numGridsy);
                    }
                    // The squares are copied, so the stored lists don't change when the weapon's
                    // firing map is rebuilt later.
                    for (int k = 0; k < ships[i].weapons[j].squares.Count; k++)
                    {
                        list.Add(ships[i].weapons[j].squares[k]);
                    }
                    if (!(ships[i].owner == Level.myRace))
                    {
                        enemyfireSquares.Add(list);
                    }
                    else
                    {
                        friendlyfireSquares.Add(list);
                    }

                    //getting the reactive weapon effect range
                    if (!(ships[i].weapons[j].reactiveStrike) || ships[i].weapons[j].firedReactiveStrike)
                    {
                        continue;
                    }
                    else if (!(ships[i].owner == Level.myRace))
                    {
                        enemyreactSquares.Add(list);
                        continue;
                    }
                    else
                    {
                        friendlyreactSquares.Add(list);
                    }
                }
            }
        }
        /// <summary>
        /// Counts hex steps by walking greedily. Each pass moves to the neighbour whose centre is
        /// closest in world space to the end, provided it beats the best distance found so far. For
        /// example, equal squares give 0 and adjacent squares give 1.
        /// </summary>
        public int DistanceBetweenHexes(int startPosition, int endPosition)
        {
            int current = startPosition;
            Vector3 endPos = centres[endPosition].Position;
            Vector3 currentPos = centres[startPosition].Position;

            //just use normal vector 3 distance
            float dist = Vector3.Distance(currentPos, endPos);

            int z = 0;
            while (current != endPosition)
            {
                // Gets the neighbour indices of the current square within the numGridsx by
                // numGridsy grid.
                int[] indexlist = Shared.HexList(current, numGridsx, numGridsy, false);

                for (int j = 0; j < indexlist.Length; j++)
                {
                    float d = Vector3.Distance(centres[indexlist[j]].Position, endPos);
                    if (d < dist)
                    {
                        dist = d;
                        current = indexlist[j];
                    }
                }

                // Each pass of the outer loop counts as one hex step.
                z++;//iter counter
            }

            return z;
        }
        /// <summary>
        /// Resets the per-square move tables for ship. A cost of 1000 marks a square as
        /// unreachable, and every square starts with an empty path. With teleports left, every
        /// square costs 0, keeps the current facing and has a one-square path.
        /// </summary>
        public void WorkOutMoveCostForMap(Ship ship)
        {
            movePaths = new List<int>[numGridsx * numGridsy];
            moveFacing = new int[numGridsx * numGridsy];
            moveCost = new int[numGridsx * numGridsy];
            for (int i = 0; i < numGridsx * numGridsy; i++)
            {
                moveCost[i] = 1000;
                movePaths[i] = new List<int>();//so we are sure having a null move paths doesn't cause crashes later
            }

            if (ship.teleportsLeft > 0)
            {
                for (int i = 0; i < numGridsx * numGridsy; i++)
                {
                    moveCost[i] = 0;
                    moveFacing[i] = ship.facing;
                    movePaths[i].Add(i);
                }
            }

            int start = ship.centreSquare;
            int end = -99; //an end of -99 means we never stop searching

            if (!deploymentPhase)//not deployment phase we work out how much we can move
            {
                // Missiles return before the current square is set to cost 0, so in that case the
                // tables keep only the defaults or the teleport values.
                if (ship.missile)
                    return;

                // A paralyzed ship loses its remaining move points and no search runs. Only its
                // own square becomes reachable.
                if (ship.paralyzed > 0)
                {
                    ship.movePointsLeft = 0;
                }
                else
                {
                    // CheckMap is started from the centre square with the ship's facing and
                    // remaining points. An end of -99 tells it to search without stopping.
                    CheckMap(start, ship.facing, ship.movePointsLeft, 0, 0, null, ship, end);
                }

                //make sure things don't break in the current position
                moveCost[ship.centreSquare] = 0;
                // The current square always gets cost 0, the present facing and a path containing
                // only itself, whatever CheckMap wrote there.
                moveFacing[ship.centreSquare] = ship.facing;
                List<int> l = new List<int>();
                l.Add(ship.centreSquare);
                movePaths[ship.centreSquare] = l;
            }
        }
    }
}
