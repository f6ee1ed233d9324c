/*
 * Runs the fleet combat screen's input handling for each frame, and also advances the parts of
 * combat that are driven by frames. HandleInput tracks drag distance so that a short press-release
 * counts as a click. It feeds the tooltips and the main UI, advances the combat state queue, and
 * resolves self-destruct countdowns and finished warp effects. It then lets the side windows claim
 * the cursor before the map sees it, and handles buttons, the radial menu, deployment, explosions,
 * retreat and the camera. Shared.interactedWithMenu is cleared at the start of each call and set
 * by the windows and buttons, and it gates ship picking, the radial menu and map camera control.
 * ProcessMouseOverShip reads the hovered hex `over` before ProcessMouseOverGrid recomputes it, and
 * every camera move rebuilds the camera at mapPosition and backs it off along its forward axis by
 * a distance scaled by zoomLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows;
using Predestination;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
	public partial class FleetCombat : GameScreen
	{
        public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // A new press zeroes the accumulator, so each drag is measured from the moment of its
            // own press, and the per-frame deltas add up while the button stays down.
            if (click)
            {
                xdragleft = 0;
                ydragleft = 0;
            }
            if (leftmousedown)
            {
                xdragleft += xdif;
                ydragleft += ydif;
            }

            if (rightClick)
            {
                xdragright = 0;
                ydragright = 0;
            }
            if (rightmousedown)
            {
                xdragright += xdif;
                ydragright += ydif;
            }

            // This is the straight-line length of the accumulated drag. A drag of (1,1) gives
            // about 1.41, so its release still counts as a click, while a drag of (3,0) gives 3
            // and does not.
            float z_dragleft = new Vector2(xdragleft, ydragleft).Length();
            float z_dragright = new Vector2(xdragright, ydragright).Length();

            // A release counts as a tooltip click only if the mouse moved less than 2 units since
            // the press, so the end of a camera drag does not act on tooltips.
            bool click_tooltip = clickRelease && z_dragleft < 2;
            bool rightClick_tooltip = rightClickRelease && z_dragright < 2;
            MainUI.tooltips.HandleInput(x, y, click_tooltip, rightClick_tooltip, false);

            // This flag is cleared here on every frame. The windows and buttons below set it
            // again, and once set it blocks ship picking, radial menu toggling and map camera
            // control for the rest of the frame.
            Shared.interactedWithMenu = false;

            // The highlighted weapon is reset on every frame unless the state is Animating.
            if (State.state != FleetCombatState.FleetCombatStateInternal.Animating)
            {
                FleetCombatState.defaultState.weaponBeingHighlighted = null;
            }

            // The queued combat states advance by the frame's delta time before any window or
            // button reads the state.
            FleetCombatState.ProcessStateQueue(Shared.deltaTime);

            // The grayed-out flag is reset here and worked out again in ProcessButtonClicks later
            // in the same frame.
            endTurnButton.grayedOut = false;

            // All arguments are passed by reference, so the rest of this method uses whatever
            // coordinates and button flags MainUI.HandleInput leaves in them.
            MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);

            // Self-destructs are resolved only while no popup is queued and the dialog popup is
            // neither animating nor active, so combat does not move on under a modal window.
            if (MainUI.popupQueue.Count == 0 && !MainUI.dialogPopup.animating && !MainUI.dialogPopup.isActive)
            {
                for (int i = 0; i < ships.Count; ++i)
                {
                    if (ships[i] == null)
                    {
                        continue;
                    }

                    if (ships[i].selfdestructing)
                    {
                        // The countdown ticks only while the ship is the active ship, and each
                        // tick ends its turn. With a countdown of 2, the ship's next two turns are
                        // each spent on a tick, and the ship detonates on the next frame this loop
                        // runs after the count reaches 0, whichever ship is active then.
                        if (ships[i].selfdestructCountdown > 0)
                        {
                            if (ships[i] == activeShip)
                            {
                                ships[i].selfdestructCountdown--;
                                EndTurn();
                            }
                        }
                        else
                        {
                            // The detonation uses the Self Destruct weapon for the ship's race and
                            // class. Its range is the self-destruct size for that class, and it
                            // may hit the hex the ship occupies.
                            Weapon selfDestruct = Weapon.Fetch("Self Destruct", Level.races[ships[i].owner], ships[i].shipClass);
                            selfDestruct.range = Ship.SelfdestructSize(ships[i].shipClass);
                            selfDestruct.hitsOwnHex = true;

                            // A PreparingToFire state aimed at the ship's own centre hex
                            // interrupts the state queue, and the turn ends once it has fired.
                            FleetCombatState newState = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                                newState.shipAttacking = ships[i];
                                
                                newState.weaponBeingFired = selfDestruct;
                                newState.hexBeingAttacked = ships[i].centreSquare;
                                newState.endTurnAfterFire = true;
                                FleetCombatState.Interrupt(newState);

                                // Once the shot is queued, the ship is put into the Destroyed
                                // state with no armour and no shields, and both of its chances are
                                // set to 1.0. Clearing selfdestructing makes sure the blast is
                                // queued only once.
                                ships[i].armour = 0;
                                ships[i].state = Ship.ShipState.Destroyed;
                                ships[i].shields = new List<Shield>();
                                ships[i].dodgeChance = 1.0f;
                                ships[i].missChance = 1.0f;

                                ships[i].selfdestructing = false;
                        }
                    }
                }
            }
            // While the movement tutorial block is on, left-button input is hidden from everything
            // below. The tooltips and MainUI above have already seen the real values.
            if (blockMovementTutorial)
            {
                click_tooltip = false;
                clickRelease = false;
                leftmousedown = false;
            }

            // Update returns true once a warp effect has finished. Its ship, found by the warp's
            // index into ships, becomes visible, and a warp-out explosion plays on the warp's
            // squares. RemoveAt(i--) keeps the index on the element that slides into the freed
            // slot.
            for (int i = 0; i < warps.Count; ++i)
            {
                bool toRemove = warps[i].Update();

                if (toRemove)
                {
                    int range = 0;
                    ships[warps[i].i].visible = true;
                    range = ships[warps[i].i].size;
                    explosions.Add(new Explosion(Nebula.NebulaType.Warpout, warps[i].squares, false, false, Planet.EnvironmentType.INVALID));
                    Sound.Play("Jump Drive");
                    warps.RemoveAt(i--);
                }
            }

            // Move costs for the active ship are worked out once and then cached until the flag is
            // cleared, which happens while the state is Firing.
            if (grids != null)
            {
                if (!workedOutMoveCosts)
                {
                    WorkOutMoveCostForMap(activeShip);

                    workedOutMoveCosts = true;
                }
            }

			//This has to go before the newWeaponWindow check!
			int UIoptionHovered = shipListWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif, currentShipTurn);

            // These two windows add nothing to UIoptionHovered. Their bounds clear the hovered hex
            // further down instead.
            newWeaponWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
            newInitiativeWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
			// UIoptionHovered adds up the hover results of the ship list, the stat window and the
			// victory window, and any total of 1 or more counts as the cursor being on the UI.
			UIoptionHovered += statWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);

			// Hovering any of the five action buttons hides the HP display in the stat window.
			if (moveForwardButton.Contains(x, y))
				statWindow.showHP = false;

			if (moveCounterClockwiseButton.Contains(x, y))
				statWindow.showHP = false;

			if (moveClockwiseButton.Contains(x, y))
				statWindow.showHP = false;

			if (autoButton.Contains(x, y))
				statWindow.showHP = false;

			if (endTurnButton.Contains(x, y))
				statWindow.showHP = false;


			int menuOption = victoryWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif, currentShipTurn);
            UIoptionHovered += menuOption;


            // A victory window result of 40 or more returns at once. That skips the buttons, the
            // map, the camera and the keyboard-lock reset at the end of this method.
            if (menuOption >= 40)
            {
                return;
            }

            // Ship picking happens only when no window reported a hover. Otherwise mousedOverShip
            // keeps the value it had before this frame.
            if (UIoptionHovered >= 1)
            {
                Shared.interactedWithMenu = true;
            }
            else
            {
                ProcessMouseOverShip();
            }
            

			// While the stat window is open it follows the mouse. Hovering a living ship other
			// than the one whose turn it is shows that ship with HP forced on, and otherwise the
			// window goes back to the active ship. The -99 sentinel is checked before ships is
			// indexed.
			if (statWindow.open)
			{
                if (mousedOverShip != -99 && ships[mousedOverShip].state == Ship.ShipState.Alive && mousedOverShip != currentShipTurn)
                {
                    if (statWindow.shipNumber != mousedOverShip)
                    {
                        statWindow.OpenOrUpdate(ships[mousedOverShip], mousedOverShip);
                        statWindow.showHPOverride = true;
                    }
                }
                else if (statWindow.shipNumber != currentShipTurn)
				{
					statWindow.OpenOrUpdate(activeShip, mousedOverShip);
					statWindow.showHPOverride = false;
				}
			}


            ProcessButtonClicks(x, y, click);

            if (grids != null)
            {
                // This recomputes `over`, the hex under the cursor, each frame that the grid
                // exists.
                ProcessMouseOverGrid(x, y);
            }

            // With the cursor over the weapon window or the initiative window, no hex counts as
            // hovered, so clicks on these windows do not reach the map beneath them.
            if (newWeaponWindow.background.bounds.Contains(x, y))
            {
                over = -99;
            }

            if (newInitiativeWindow.background.bounds.Contains(x, y))
            {
                over = -99;
            }

            // The menu animates on every frame while it exists. A right release over a hex greater
            // than 0, with no menu interaction this frame, toggles it, but only when neither
            // component of the accumulated right drag is positive. An open menu is placed at the
            // cursor.
            if (radialMenu != null)
            {
                radialMenu.Animate();

                if (rightClickRelease && over > 0 && Shared.interactedWithMenu == false)
                {
                    if (xdragright <= 0 && ydragright <= 0)
                    {
                        if (radialMenu.isOpen)
                        {
                            radialMenu.Close();
                        }
                        else
                        {
                            radialMenu.Open(x, y, true);
                        }
                    }
                }
                else if (radialMenu.isOpen)
                {
                    // Each overlay option flips its own display flag and rebuilds the attack-area
                    // map. The centring and grid options flip global GameOptions values and also
                    // trigger the rebuild.
                    string option = radialMenu.HandleInput(x, y, click, rightClickRelease);
                    if (option == "Map Enemy Reactive")
                    {
                        displayReactiveArea = !displayReactiveArea;
                        WorkOutAttackAreaForMap();
                    }
                    if (option == "Map Enemy Weapons")
                    {
                        displayFiringArea = !displayFiringArea;
                        WorkOutAttackAreaForMap();
                    }
                    if (option == "Map Friendly Reactive")
                    {
                        displayReactiveAreaFriendly = !displayReactiveAreaFriendly;
                        WorkOutAttackAreaForMap();
                    }
                    if (option == "Map Friendly Weapons")
                    {
                        displayFiringAreaFriendly = !displayFiringAreaFriendly;
                        WorkOutAttackAreaForMap();
                    }
                    if (option == "Map Toggle Centre")
                    {
                        GameOptions.fleetCombatAutoMoveCameraToShipEachTurn = !GameOptions.fleetCombatAutoMoveCameraToShipEachTurn;
                        WorkOutAttackAreaForMap();
                    }
                    if (option == "Map Toggle Grid")
                    {
                        GameOptions.fleetCombatShowGrid = !GameOptions.fleetCombatShowGrid;
                        WorkOutAttackAreaForMap();
                    }
                }
            }

            if (deploymentPhase)
            {
                ProcessDeploymentPhase(click, leftmousedown);
            }

            ProcessShipExplosions();

            // The retreat counter counts frames. It is set to 30 when the active ship retreats, so
            // EndTurn runs on the 30th call after that.
            if (retreatingCounter > 0)
            {
                retreatingCounter--;

                if (retreatingCounter == 0)
                {
                    EndTurn();
                }
            }
            else if (State.state == FleetCombatState.FleetCombatStateInternal.Firing)
            {
                // When no retreat is pending and a shot is being fired, the cached move costs are
                // marked stale, so they are worked out again on the next frame that the grid
                // exists.
                workedOutMoveCosts = false;
            }
            // Engine sounds for every ship are stopped on each frame that is not in the Moving
            // state.
            if (State.state != FleetCombatState.FleetCombatStateInternal.Moving)
            {
                for(int i=0; i<ships.Count; ++i)
                {
                    Sound.Stop(ships[i].engineFile);
                }
            }

            // A retreat is turned into the Retreated state once, because the flag is cleared here.
            // The stasis, dampening and plasma web effects are then recalculated with the ship's
            // new state.
            if (activeShip.retreating)
            {
                activeShip.state = Ship.ShipState.Retreated;
                Sound.Play("warp in");
                explosions.Add(new Explosion(Nebula.NebulaType.Warpout, activeShip.squares, false, false, Planet.EnvironmentType.INVALID));
                activeShip.retreating = false;
                retreatingCounter = 30;
                UpdateStasisEffects();
                UpdateDampeningEffects();
                UpdatePlasmaWebEffects();
            }

            // Hex colouring receives the tooltip click values, which the tutorial block may have
            // cleared.
            ProcessMapHexColours(click, leftmousedown, rightmousedown, click_tooltip, rightClick_tooltip);
            ProcessMapControls(xdif, ydif, scrolldif, leftmousedown, rightmousedown);

            // In debug mode, holding D orbits the camera at a tenth of the arrow-key rate. Each
            // orbit places the camera at mapPosition, changes the angle, rebuilds the matrix, and
            // then pulls back along Forward by PRIVATEmaxStarSystemJumpDistance times zoomLevel.
            if (GameOptions.CHEAT_DEBUG_MODE_ENABLED)
            {
                if (KeyboardHandler.IsKeyHeld(Keys.D))
                {
                    Shared.cameraFleet.cameraPosition = mapPosition;
                    Shared.cameraFleet.leftrightRot += Shared.deltaTime * 0.1f;
                    Shared.cameraFleet.Update();
                    Shared.cameraFleet.cameraPosition -= Shared.cameraFleet.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
                }
            }
            // The arrow keys orbit the camera around mapPosition in the same way, scaled by
            // deltaTime. Left raises leftrightRot, Right lowers it, Up lowers updownRot and Down
            // raises it.
            if (KeyboardHandler.keyboardLock == false)
            {
                if (KeyboardHandler.IsKeyHeld(Keys.Left))
                {
                    Shared.cameraFleet.cameraPosition = mapPosition;
                    Shared.cameraFleet.leftrightRot += Shared.deltaTime * 1f;
                    Shared.cameraFleet.Update();
                    Shared.cameraFleet.cameraPosition -= Shared.cameraFleet.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
                }
                if (KeyboardHandler.IsKeyHeld(Keys.Right))
                {
                    Shared.cameraFleet.cameraPosition = mapPosition;
                    Shared.cameraFleet.leftrightRot -= Shared.deltaTime * 1f;
                    Shared.cameraFleet.Update();
                    Shared.cameraFleet.cameraPosition -= Shared.cameraFleet.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
                }
                if (KeyboardHandler.IsKeyHeld(Keys.Up))
                {
                    Shared.cameraFleet.cameraPosition = mapPosition;
                    Shared.cameraFleet.updownRot -= Shared.deltaTime * 1f;
                    Shared.cameraFleet.Update();
                    Shared.cameraFleet.cameraPosition -= Shared.cameraFleet.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
                }

                if (KeyboardHandler.IsKeyHeld(Keys.Down))
                {
                    Shared.cameraFleet.cameraPosition = mapPosition;
                    Shared.cameraFleet.updownRot += Shared.deltaTime * 1f;
                    Shared.cameraFleet.Update();
                    Shared.cameraFleet.cameraPosition -= Shared.cameraFleet.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
                }

                // T ends the turn under the same conditions that enable the end-turn button: the
                // state is Animating and the active ship belongs to the player.
                if (KeyboardHandler.IsKeyPressed(Keys.T))
                {
                    if (State.state == FleetCombatState.FleetCombatStateInternal.Animating && activeShip.owner == Level.myRace)
                    {
                        EndTurn();
                        Sound.Play("button clicked");
                    }

                }

                if (KeyboardHandler.IsKeyPressed(Keys.Escape))
                {
                    ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
                }
            }
            // The lock is cleared at the end of every call that gets this far, so whatever sets it
            // must set it again for each frame it should block keys. The early return after the
            // victory window skips this reset.
            KeyboardHandler.keyboardLock = false;

            Shared.cameraFleet.Update();
        }

		/// <summary>
		/// A weapon that carries marines, either directly or by teleport, is disabled when the ship
		/// has no crew and no marines. The marines count as none when the list is null or empty.
		/// Nothing here enables the weapon again.
		/// </summary>
		void ProcessMarineDisabling(Ship ship, Weapon weapon)
		{
			if (weapon.marines > 0 || weapon.teleportMarines > 0)
			{
				if (ship.crew.crewList.Count == 0 && (ship.marines == null || ship.marines.crewList.Count == 0))
				{
					weapon.disabled = true;
				}
			}
		}

		/// <summary>
		/// The result starts at the -99 sentinel and is taken from living ships only. During
		/// deployment only the player's own ships count, and enemy ships that are cloaked and
		/// undiscovered are skipped. If several ships cover the hovered hex, the one with the
		/// highest index wins.
		/// </summary>
		void ProcessMouseOverShip()
		{
			mousedOverShip = -99;

			for (int i = 0; i < ships.Count; ++i)
			{
				if (ships[i].state != Ship.ShipState.Alive)
				{
					continue;
				}

                if (deploymentPhase)
                {
                    if (ships[i].owner != Level.myRace)
                    {
                        continue;
                    }
                }

				if ((ships[i].squares).Contains(over) && !(ships[i].owner != Level.myRace && ships[i].cloaked && !ships[i].discovered))
				{
					mousedOverShip = i;
				}
			}
		}

		/// <summary>
		/// The auto button is never grayed out here. The end-turn and movement buttons are grayed
		/// out unless it is the player's ship and the state is Animating. Hovering any enabled
		/// button sets interactedWithMenu even without a click.
		/// </summary>
		void ProcessButtonClicks(int x, int y, bool click)
		{
			autoButton.grayedOut = false;

			endTurnButton.grayedOut = false;
			moveClockwiseButton.grayedOut = false;
			moveCounterClockwiseButton.grayedOut = false;
			moveForwardButton.grayedOut = false;

			if (activeShip.owner != Level.myRace || State.state != FleetCombatState.FleetCombatStateInternal.Animating)
			{
				endTurnButton.grayedOut = true;
				moveClockwiseButton.grayedOut = true;
				moveCounterClockwiseButton.grayedOut = true;
				moveForwardButton.grayedOut = true;
			}

			if (endTurnButton.Contains(x, y) && !endTurnButton.grayedOut)
			{
				Shared.interactedWithMenu = true;

				if (click)
				{
					EndTurn();
					Sound.Play("button clicked");
				}
			}

			if (autoButton.Contains(x, y) && !autoButton.grayedOut)
			{
				Shared.interactedWithMenu = true;

				if (click)
				{
					Sound.Play("button clicked");

					if (autoCombat)
					{
						autoCombat = false; 
					}
					else
					{
						autoCombat = true;
						turn -= 1;
						EndTurn(false);
					}
				}
			}

			// The three movement buttons respond only while the active ship has move points left.
			if (activeShip.movePointsLeft > 0)
			{
				if (moveForwardButton.Contains(x, y) && !moveForwardButton.grayedOut)
				{
					Shared.interactedWithMenu = true;

					if (click)
					{
						// The forward hex is the first hex left from a radius-1 Sniper-arc search
						// in the ship's facing, once its own centre is removed. Index 0 and the
						// last index are rejected, so on a 10x8 grid hexes 0 and 79 play the error
						// sound.
						List<int> forwardHex = Shared.RecursiveHexList(activeShip.centreSquare, numGridsx, numGridsy, 1, Weapon.WeaponArc.Sniper, activeShip.facing);
						forwardHex.Remove(activeShip.centreSquare);

						if (forwardHex == null || forwardHex.Count <= 0 || forwardHex[0] <= 0 || forwardHex[0] >= numGridsx * numGridsy - 1)
						{
							Sound.Play("error");
						}
						else
						{
							bool IsOkay = true;
							// The ship's footprint at the forward hex must not overlap any other
							// living ship that is not a missile. Any overlap plays the error sound
							// instead of moving.
							List<int> squares = activeShip.Squares(activeShip.facing, forwardHex[0]);

							for (int i = 0; i < ships.Count; ++i)
							{
								if (ships[i] != activeShip && ships[i].missile == false && ships[i].state == Ship.ShipState.Alive)
								{
									for (int k = 0; k < ships[i].squares.Count; ++k)
									{
										if (squares.Contains(ships[i].squares[k]))
										{
											IsOkay = false;
										}
									}
								}
							}

							if (IsOkay == false)
							{
								Sound.Play("error");
							}
							else
							{
								FleetCombatState.Interrupt(FleetCombatState.CreateMove(activeShip, forwardHex[0], activeShip.centreSquare, activeShip.facing, activeShip.facing, 1.0f));
								Sound.Play("button clicked");
							}
						}
					}
				}

				if (moveClockwiseButton.Contains(x, y) && !moveClockwiseButton.grayedOut)
				{
					Shared.interactedWithMenu = true;

					if (click)
					{
						bool IsOkay = true;
						// Facings run from 0 to 5, so this steps clockwise with wrap-around. For
						// example, facing 5 becomes (5+1+6)%6 = 0.
						int newFacing = (activeShip.facing + 1 + 6) % 6;
						// The footprint is rotated in place and must not overlap any other living
						// ship that is not a missile.
						List<int> squares = activeShip.Squares(newFacing);
						for (int i = 0; i < ships.Count; ++i)
						{
							if (ships[i] != activeShip && ships[i].missile == false && ships[i].state == Ship.ShipState.Alive)
							{
								for (int k = 0; k < ships[i].squares.Count; ++k)
								{
									if (squares.Contains(ships[i].squares[k]))
									{
										IsOkay = false;
									}
								}
							}
						}

						if (IsOkay == false)
						{
							Sound.Play("error");
						}
						else
						{
							FleetCombatState.Interrupt(FleetCombatState.CreateMove(activeShip, activeShip.centreSquare, activeShip.centreSquare, newFacing, activeShip.facing, 1.0f));
							Sound.Play("button clicked");
						}
					}
				}

				if (moveCounterClockwiseButton.Contains(x, y) && !moveCounterClockwiseButton.grayedOut)
				{
					Shared.interactedWithMenu = true;

					if (click)
					{
						bool IsOkay = true;
						// Adding 6 keeps the left operand non-negative, because the C# % operator
						// keeps the sign of the dividend. Facing 0 becomes (0-1+6)%6 = 5.
						int newFacing = (activeShip.facing - 1 + 6) % 6;
						List<int> squares = activeShip.Squares(newFacing);
						for (int i = 0; i < ships.Count; ++i)
						{
							if (ships[i] != activeShip && ships[i].missile == false && ships[i].state == Ship.ShipState.Alive)
							{
								for (int k = 0; k < ships[i].squares.Count; ++k)
								{
									if (squares.Contains(ships[i].squares[k]))
									{
										IsOkay = false;
									}
								}
							}
						}

						if (IsOkay == false)
						{
							Sound.Play("error");
						}
						else
						{
							FleetCombatState.Interrupt(FleetCombatState.CreateMove(activeShip, activeShip.centreSquare, activeShip.centreSquare, newFacing, activeShip.facing, 1.0f));
							Sound.Play("button clicked");
						}
					}
				}
			}
		}

		/// <summary>
		/// The cursor is unprojected at two extreme depths to build a picking ray, which is
		/// intersected with a horizontal plane built from the first grid's Y. The hovered hex is
		/// the centre nearest to that point, found by a linear scan over all numGridsx * numGridsy
		/// centres. The result stays -99 only if no distance comes out below float.MaxValue.
		/// </summary>
		void ProcessMouseOverGrid(int x, int y)
		{
			Vector3 near = Shared.cameraFleet.Viewport.Unproject(new Vector3(x, y, -1000000f), Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
			Vector3 far = Shared.cameraFleet.Viewport.Unproject(new Vector3(x, y, 1000000f), Shared.cameraFleet.projection, Shared.cameraFleet.viewMatrix, Matrix.Identity);
			Vector3 eye = far - near;
			Ray ray = new Ray(near, eye);

			Plane plane = new Plane(Vector3.Up, grids[0].Position.Y); //Plane for raytrace
			Vector3 intersectpoint = GetRayPlaneIntersectionPoint(ray, plane);

			float mindist = float.MaxValue;
			float dist = float.MaxValue;
			Vector3 point = new Vector3(0, 0, 0);

			over = -99;

			for (int i = 0; i < numGridsx * numGridsy; ++i)
			{
				dist = Vector3.Distance(centres[i].Position, intersectpoint);

				if (dist < mindist)
				{
					mindist = dist;
					over = i;
				}
			}
		}

		void ProcessDeploymentPhase(bool click, bool leftmousedown)
		{
            bool friendlyLineIsOnLeftSide = true;

            // Each deployment area is built the first time it is found null and is kept while it
            // stays non-null. The ship area comes from the friendly line, the cannon area is a
            // strip one hex high offset by two columns, and the nebula and mine areas are centred
            // on the middle of the map.
            if (shipDeploymentArea == null)
            {
                shipDeploymentArea = new List<int>();

                if (friendlyLineIsOnLeftSide)
                {
                    shipDeploymentArea = DefaultShipDeployment(friendlyLineIsOnLeftSide, friendlyLineStartsOnX, numGridsy / 2, friendlyLineHeight * 2, friendlyLineWidth * 2);
                }
                else
                {
                    shipDeploymentArea = DefaultShipDeployment(friendlyLineIsOnLeftSide, friendlyLineStartsOnX, numGridsy / 2, friendlyLineHeight * 2, friendlyLineWidth * 2);
                }
            }

            if (nebulaDeploymentArea == null)
            {
                nebulaDeploymentArea = new List<int>();
                nebulaDeploymentArea = DefaultShipDeployment(true, numGridsx / 2, numGridsy / 2, numGridsx / 4, numGridsy / 2 - 1);
            }

            if (cannonDeploymentArea == null)
            {
                cannonDeploymentArea = new List<int>();

                if (friendlyLineIsOnLeftSide)
                {
                    cannonDeploymentArea = DefaultShipDeployment(friendlyLineIsOnLeftSide, friendlyLineStartsOnX + 2, numGridsy / 2, 1, friendlyLineWidth * 2);
                }
                else
                {
                    cannonDeploymentArea = DefaultShipDeployment(friendlyLineIsOnLeftSide, friendlyLineStartsOnX - 2, numGridsy / 2, 1, friendlyLineWidth * 2);
                }
            }

            if (mineDeploymentArea == null)
            {
                mineDeploymentArea = new List<int>();
                if (friendlyLineIsOnLeftSide)
                {
                    mineDeploymentArea = DefaultShipDeployment(friendlyLineIsOnLeftSide, numGridsx / 2, numGridsy / 2, numGridsx / 4, friendlyLineWidth * 2 + 1);
                }
                else
                {
                    mineDeploymentArea = DefaultShipDeployment(friendlyLineIsOnLeftSide, numGridsx / 2, numGridsy / 2, numGridsx / 4, friendlyLineWidth * 2 + 1);
                }
            }

            //Mouse/ship selection
            if (mousedOverShip != -99 && click)
            {
                // Clicking a hovered ship starts dragging it and makes it the current and active
                // ship. It also opens that ship's row in the ship list at its position in the
                // initiative order.
                draggyShip = mousedOverShip;
                currentShipTurn = draggyShip;
                activeShip = ships[currentShipTurn];
                shipListWindow.ActivateDropDown(shipInitiativeOrder.IndexOf(currentShipTurn));
            }

            if (draggyShip != -99)
            {
                if (ships[draggyShip].shipClass == Ship.ShipClass.Structure)
                {
                    deployingCannons = true;
                }
                else
                {
                    deployingShips = true;
                }
            }

			if (draggyShip != -99 && over != -99)
			{
				// Structures may only be placed in the cannon area and other ships only in the
				// ship area. The ship's footprint at its current facing must miss every other
				// visible ship and every asteroid. Pushing both loop indices past their limits
				// ends both loops at the first overlap.
				if (
					(ships[draggyShip].shipClass == Ship.ShipClass.Structure && cannonDeploymentArea.Contains(over)) ||
					(ships[draggyShip].shipClass != Ship.ShipClass.Structure && shipDeploymentArea.Contains(over))
				)
				{
					bool IsOkay = true;
					List<int> squares = ships[draggyShip].Squares(ships[draggyShip].facing, over);

					for (int i = 0; i < ships.Count; ++i)
					{
						if (i != draggyShip && ships[i].visible)
						{
							for (int k = 0; k < squares.Count; ++k)
							{
								if ((ships[i].squares).Contains(squares[k]))
								{
									IsOkay = false;
									k = squares.Count + 1;
									i = ships.Count + 1;
								}
							}
						}
					}

					for (int i = 0; i < asteroids.Count; ++i)
					{
						for (int k = 0; k < squares.Count; ++k)
						{
							if (asteroids[i].squares.Contains(squares[k]))
							{
								IsOkay = false;
								k = squares.Count + 1;
								i = asteroids.Count + 1;
							}
						}
					}

					if (IsOkay)
					{
						ships[draggyShip].Move(over);
					}
				}
			}

			// The drag ends once the left button is neither clicked nor held. draggedAShip records
			// that a ship was being held at that moment.
			if (click == false && leftmousedown == false)
			{
				if (draggyShip != -99)
				{
					draggedAShip = true;
				}
				draggyShip = -99;
			}
		}

		void ProcessShipExplosions()
		{
            // Each ship flagged as exploding gets one explosion at its centre, and the flag is
            // cleared so the explosion plays once. The explosion size is 1 when the ship's size is
            // above 2 and 0 otherwise. Ships of class Missile are passed over, and their flag is
            // left set.
            for (int i = 0; i < ships.Count; ++i)
			{
				if (ships[i].exploding)
				{
					if (ships[i].shipClass != Ship.ShipClass.Missile)
					{
						int explosionSize = 0;

						if (ships[i].size > 2)
						{
							explosionSize++;
						}

						Nebula.NebulaType type = Nebula.NebulaType.PurpleExplosion;

						// Ships with the missile flag get the green explosion and the missile
						// sound, and all others get the purple explosion.
						if (ships[i].missile)
						{
							type = Nebula.NebulaType.GreenExplosion;
							Sound.Play("missile explosion");
						}
						else
						{
							Sound.Play("ship explosion");
						}

						explosions.Add(new Explosion(type, ships[i].centreSquare, explosionSize, false));
						ships[i].exploding = false;
					}
				}
			}
		}

		void ProcessGravityWeapon(Ship attacker, Ship defender, int squaresmoved)
		{

		}

        void ProcessMapControls(int xdif, int ydif, int scrolldif, bool leftmousedown, bool rightmousedown)
        {
            // Camera control applies only when no menu was used this frame, no ship is being
            // dragged, and the MouseHandler position is outside both side windows. Scrolling wins
            // over a left drag, and a left drag wins over a right drag.
            if (!Shared.interactedWithMenu && draggyShip == -99 &&
                !newWeaponWindow.background.bounds.Contains(MouseHandler.x, MouseHandler.y) &&
                !newInitiativeWindow.background.bounds.Contains(MouseHandler.x, MouseHandler.y))
            {
                if (scrolldif != 0)
                {
                    Shared.cameraFleet.cameraPosition = mapPosition;
                    // Zoom is multiplicative, so each step is proportional to the current zoom.
                    // With zoom 1.0 and a scroll of 120, zoom becomes 1.0 - 120*0.001*1.0 = 0.88,
                    // and the result is then clamped to the range 0.4 to 20.
                    zoomLevel -= scrolldif * 0.001f * zoomLevel;

                    if (zoomLevel < 0.4f)
                        zoomLevel = 0.4f;

                    if (zoomLevel > 20.0f)
                        zoomLevel = 20.0f;

                    movedyet = false;
                }
                else if (leftmousedown)
                {
                    // A left drag cancels any pending camera glide and orbits the camera by 0.003
                    // per unit of mouse movement.
                    m_movingCamera = false;
                    m_newCameraPosition = Vector3.Zero;

                    Shared.cameraFleet.cameraPosition = mapPosition;
                    Shared.cameraFleet.leftrightRot -= xdif * 0.003f;
                    Shared.cameraFleet.updownRot -= ydif * 0.003f;

                    movedyet = false;
                }
                else if (rightmousedown)
                {
                    m_movingCamera = false;
                    m_newCameraPosition = Vector3.Zero;

                    // A right drag pans mapPosition on X and Z only. Horizontal movement follows
                    // the camera's Left axis, and vertical movement follows both its Up and
                    // Forward axes. The step is 0.06 times zoom divided by uiScale.
                    mapPosition.X += (((xdif / Shared.uiScale) * zoomLevel * 0.06f) * Shared.cameraFleet.cameraMatrix.Left).X;
                    mapPosition.Z += (((xdif / Shared.uiScale) * zoomLevel * 0.06f) * Shared.cameraFleet.cameraMatrix.Left).Z;

                    mapPosition.X += (((ydif / Shared.uiScale) * zoomLevel * 0.06f) * Shared.cameraFleet.cameraMatrix.Up).X;
                    mapPosition.Z += (((ydif / Shared.uiScale) * zoomLevel * 0.06f) * Shared.cameraFleet.cameraMatrix.Up).Z;

                    mapPosition.X += (((ydif / Shared.uiScale) * zoomLevel * 0.06f) * Shared.cameraFleet.cameraMatrix.Forward).X;
                    mapPosition.Z += (((ydif / Shared.uiScale) * zoomLevel * 0.06f) * Shared.cameraFleet.cameraMatrix.Forward).Z;

                    // The pan is clamped to a box sized by the grid. With numGridsx = 10, X stays
                    // between -280 and 180.
                    if (mapPosition.X > 18 * numGridsx) { mapPosition.X = 18 * numGridsx; }
                    if (mapPosition.Z > 12 * numGridsy) { mapPosition.Z = 12 * numGridsy; }
                    if (mapPosition.X < -28 * numGridsx) { mapPosition.X = -28 * numGridsx; }
                    if (mapPosition.Z < -24 * numGridsy) { mapPosition.Z = -24 * numGridsy; }
                }
            }

            // The camera is rebuilt on every call, even without input, so it always orbits
            // mapPosition at a distance scaled by the current zoomLevel.
            Shared.cameraFleet.cameraPosition = mapPosition;
            Shared.cameraFleet.Update();
            Shared.cameraFleet.cameraPosition -= Shared.cameraFleet.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
        }
    }
}
