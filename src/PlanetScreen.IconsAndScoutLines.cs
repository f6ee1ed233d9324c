/*
 * Draws the planet screen's overlays inside one sprite batch: radial menus, the zoom-out button,
 * scout icons with turn estimates and, while the colony window is open, building labels and
 * upgrade buttons. UpdatePlanetScoutLines rebuilds the scout data: it fills parallel lists of
 * screen positions, alphas and turn counts, plus the surveyLines vertex array, and
 * DrawPlanetScoutIcons reads those lists. SetUpScoutLineCurved writes line segments into
 * surveyLines through a cursor shared by reference and returns a turn count. Warp projects world
 * points to the screen with a height- and distance-dependent drop. ReselectQuadLists swaps icon
 * quad sets by planet size class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAInput = Microsoft.Xna.Framework.Input;

using CrashReporterDotNET;
using Microsoft.Xna.Framework.Audio;

namespace Predestination
{
	public partial class PlanetScreen  : GameScreen
	{
		public void DrawIconsEtc()
		{
			// Every draw below, including the cursor icon drawn inside UpdatePlanetScoutLines,
			// needs this batch open; it is closed by the End at the bottom of the method.
			// FrontToBack orders sprites by layer depth, not by call order.
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.FrontToBack);

			radialMenuInfrastructure.Draw(Color.White, GameOptions.uiColour);
			radialMenuBuilding.Draw(Color.White, GameOptions.uiColour);
			radialMenuPlanet.Draw(Color.White, GameOptions.uiColour);
			radialMenuCity.Draw(Color.White, GameOptions.uiColour);
			radialMenuRoad.Draw(Color.White, GameOptions.uiColour);

			zoomOutButton.Draw(1f - cameraHeight, 0);

			if (!colonyWindow.activated)
			{
				// Scout lines are rebuilt only when no turn is ending and the turn's cleanup has
				// finished, so the lists are not rebuilt while scout state may still be changing.
				if (!Shared.endingTurn && Shared.endingTurnCleanedUp)
				{
					UpdatePlanetScoutLines();
				}

				DrawPlanetScoutIcons();
			}

			for (int i = 0; i < planet.colonies.Count; i++)
			{
				float distance = Vector3.Distance(new Vector3(planet.colonies[i].loc.X - Shared.cameraPlanet.cameraPosition.X,
				                                        0.0f,
				                                        planet.colonies[i].loc.Z - Shared.cameraPlanet.cameraPosition.Z),
				                            Vector3.Zero);


				// This is the same curvature drop that Warp applies, but here it is offset by
				// terrain.zoffset on Z rather than 50. With distance 1600 and camera Y 1300000,
				// tempvalue is 2560000/2560000 × (1081722/1081722) = 1.
				float tempvalue = distance * distance / 2560000f;
				tempvalue *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;

				Vector3 screenSpace = Shared.cameraPlanet.Viewport.Project(planet.colonies[i].loc - new Vector3(0.0f, Shared.cameraPlanet.cameraPosition.Y / 2 + tempvalue, terrain.zoffset), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

				float extraAlpha = 1;

				// Past 1548000 units from the camera the alpha falls by 1 for each further 500000,
				// so at 1798000 it is 0.5. Nearer than that, the alpha follows cameraHeight minus
				// 0.05.
				if (distance > 1548000)
				{
					extraAlpha = 1 - (distance - 1548000) / 500000;
				}
				else
				{
					extraAlpha = cameraHeight - 0.05f;
				}

				if (planet.colonies[i].IsVisible())
				{
				}
			}

			if (colonyWindow.activated)
			{
				if (colonyNearest >= 0)
				{
					// Raising to the 20th power makes labels fade sharply as the camera lifts:
					// cameraHeight 0 gives 1, and 0.1 gives 0.9^20, about 0.12.
					float planetaryControlAlpha = (float) Math.Pow(1 - cameraHeight, 20);

					Color planetaryControlColour = new Color(1, 1, 1, planetaryControlAlpha);
					Color planetaryControlColourRed = new Color(1, 0.5f, 0.5f, Shared.pulse * planetaryControlAlpha);

					List<Building> drawList = planet.colonies[colonyNearest].BuildingList();

					// The upgrade header appears only when the view is fully zoomed in, not
					// mid-zoom, and the camera is below 0.02 height.
					if (zoomedin && !zooming && cameraHeight < 0.02f)
					{
						if (planet.colonies[colonyNearest].upgradingToBlueprint != null)
						{
							Color white = new Color(1, 1, 1, MainUI.taskbarAlpha);
							Vector2 taskBarLocation = new Vector2((int)(GameOptions.screenWidth * 0.25f), (int)(GameOptions.screenHeight * 0.05f));
							territoryHeader.AddText(14, true, "Upgrading to " + planet.colonies[colonyNearest].upgradingToBlueprint.blueprintName, white, white, true);
							territoryHeader.Move((int)taskBarLocation.X, (int)taskBarLocation.Y);
							territoryHeader.Draw(white, white, 0);

							string upgradingText = "Awaiting " + planet.colonies[colonyNearest].upgradingToBlueprintCost + " More Metal";

							// Once the metal cost is paid (0 or less), the text switches from the
							// metal still owed to the turns remaining, using "Turn" for exactly 1.
							if (planet.colonies[colonyNearest].upgradingToBlueprintCost <= 0)
							{
								if (planet.colonies[colonyNearest].upgradingToBlueprintTime == 1)
								{
									upgradingText = planet.colonies[colonyNearest].upgradingToBlueprintTime + " Turn Left";
								}
								else
								{
									upgradingText = planet.colonies[colonyNearest].upgradingToBlueprintTime + " Turns Left";
								}
							}

							// Shifts the header down by its own height so the second, smaller line
							// sits below the blueprint name.
							territoryHeader.MoveBy(0, territoryHeader.bounds.Height);
							territoryHeader.AddText(10, true, upgradingText, white, white, true);
 							territoryHeader.Draw(white, white, 0);
						}
					}

					// These are cleared every frame and set again only while the mouse is over an
					// enabled upgrade button, so they describe the current hover and nothing
					// earlier.
					buildingToUpgrade = null;
					buildingToUpgradeTo = null;

					foreach (Building building in drawList)
					{
						Vector3 screenSpace = Shared.cameraPlanet.Viewport.Project(building.lastDrawnLocation + new Vector3(0, 1000, 0), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

						// Points projected beyond the viewport's maximum depth are skipped, so no
						// icons or text are drawn for them.
						if (screenSpace.Z < Shared.cameraPlanet.Viewport.MaxDepth)
						{
							if (building.built && !building.powered)
							{
								// The no-power icon is drawn at half the metal icon's size, with
								// its top-left corner half a full icon up and left of the
								// projected point. Its alpha pulses with Shared.pulse.
								SpriteBatchXNA.Draw(noEnergyIcon, new Rectangle((int)(screenSpace.X - metalIcon.Width / 2), (int)(screenSpace.Y - metalIcon.Height / 2), metalIcon.Width/2, metalIcon.Height/2), planetaryControlColourRed);
							}

							// An upgrade button needs: the player owns the planet, the building
							// has an upgrade tier, no upgrade is already under way, the building
							// is built and paid for, and the view is fully zoomed in.
							if (planet.owner == Level.myRace && colonyWindow.activated && building.upgradeTier > 0 && building.upgradingTo == null && zoomedin && !zooming && cameraHeight < 0.02f && (building.paidFor && building.built))
							{
								Building upgradeTo = null;
								List<Building> upgradeOptions = planet.colonies[colonyNearest].WorkOutBuildingOptions(true);

								// If several options match, the last match in the list is the one
								// offered.
								for (int i = 0; i < upgradeOptions.Count; i++)
								{
									if (Building.IsUpgradeOf(building, upgradeOptions[i]))
									{
										upgradeTo = upgradeOptions[i];
									}
								}

								if (upgradeTo != null)
								{
									// The button is sized to 0.75 of its image times uiScale, then
									// moved to 80 × uiScale pixels above the building point and
									// centred there.
									upgradeButton.bounds = new Rectangle(0,0,(int)(upgradeButton.whiteImage.Width * 0.75f * Shared.uiScale), (int)(upgradeButton.whiteImage.Height * 0.75f * Shared.uiScale));

									int spacing = (int)(80f * Shared.uiScale);

									upgradeButton.Move((int) screenSpace.X, (int) screenSpace.Y - spacing);
									upgradeButton.Centre();

									upgradeButton.grayedOut = true;

									// The button is enabled only when both money and stored metal
									// cover the cost. Only then can hovering it record the
									// building and target name.
									if (Level.races[Level.myRace].spaceMoney >= upgradeTo.buildCostInMoney && planet.metalStored >= upgradeTo.buildCostInMetal)
									{
										if (upgradeButton.Contains(MouseHandler.x, MouseHandler.y))
										{
											buildingToUpgrade = building;
											buildingToUpgradeTo = upgradeTo.name;
										}

										upgradeButton.grayedOut = false;
									}

									upgradeButton.Draw(Color.White, Color.White, 0);

									// The cost row is laid out in eighths of the button width. For
									// a width of 160, gap is 20: the metal icon is a 20×20 box at
									// x+10, and its top edge is 30 above the bottom. The money
									// icon uses the same offsets from the centre.
									int gap = upgradeButton.bounds.Width / 8;

									Color donetextColour = Color.White;

									// Each cost is drawn in red when the matching resource falls
									// short.
									if (planet.metalStored < upgradeTo.buildCostInMetal)
									{
										donetextColour = Shared.red;
									}

									Rectangle metalIconBox = new Rectangle(upgradeButton.bounds.X + gap / 2, upgradeButton.bounds.Bottom - gap - gap / 2, gap, gap);
									SpriteBatchXNA.Draw(metalIcon, metalIconBox, donetextColour);
									Shared.DrawText(10, true, "" + upgradeTo.buildCostInMetal, new Vector2(metalIconBox.Right + gap / 4, metalIconBox.Center.Y), donetextColour, Shared.CentreAxis.yAxis);

									donetextColour = Color.White;

									if (Level.races[Level.myRace].spaceMoney < upgradeTo.buildCostInMoney)
									{
										donetextColour = Shared.red;
									}

									Rectangle moneyIconBox = new Rectangle(upgradeButton.bounds.Center.X + gap / 2, upgradeButton.bounds.Bottom - gap - gap / 2, gap, gap);
									SpriteBatchXNA.Draw(moneyIcon, moneyIconBox, donetextColour);
									Shared.DrawText(10, true, "" + upgradeTo.buildCostInMoney, new Vector2(moneyIconBox.Right + gap / 4, moneyIconBox.Center.Y), donetextColour, Shared.CentreAxis.yAxis);
								}
							}

							if (KeyboardHandler.IsKeyHeld(XNAInput.Keys.LeftControl) || mousedOverBuilding == building)
							{
								// The name label is suppressed once an upgrade button is hovered
								// this frame, so it does not overlap the button.
								if (buildingToUpgrade == null)
								{
									string buildingVersionText = building.name;
									float textSpacing = 0;

									// Each word goes on its own line, but "Tier" and "Class" are
									// joined back to the word that follows. So "Mine Tier 2"
									// becomes "Mine" on one line and "Tier 2" on the next.
									buildingVersionText = buildingVersionText.Replace(" ", "\n");
									buildingVersionText = buildingVersionText.Replace("Tier\n", "Tier ");
									buildingVersionText = buildingVersionText.Replace("Class\n", "Class ");

									if (building.upgradingTo != null)
									{
										if (building.upgradingToCost == 0)
										{
											buildingVersionText += "\n(Upgraded in " + building.upgradingToTurns + " Turns)";
											textSpacing = Shared.uiScale * (8 + 6 * (building.sizeInSquares + 1));
										}
										else
										{
											buildingVersionText += "\n(Upgrade Awaiting\n" + building.upgradingToCost + " Metal)";
											textSpacing = Shared.uiScale * (8 + 6 * (building.sizeInSquares + 1));
										}

										textSpacing = Shared.uiScale * 14;
									}

									if (!building.built)
									{
										if (building.buildTime > 0)
										{
											if (building.paidFor)
											{
												buildingVersionText += "\n(Built In " + building.buildTime + " Turns)";
												textSpacing = Shared.uiScale * (8 + 6 * (building.sizeInSquares + 1));
											}
											else
											{
												buildingVersionText += "\n(Awaiting\n" + building.buildCostInMetal + " Metal)";
												textSpacing = Shared.uiScale * (8 + 6 * (building.sizeInSquares + 1)) * 0.5f;
											}

											textSpacing = Shared.uiScale * 14;
										}
									}

									// Font size grows with footprint: 8 + 6 × (sizeInSquares + 1),
									// so a size-1 building gets 20.
									Shared.DrawText(8 + 6 * (building.sizeInSquares + 1), true, buildingVersionText, new Vector2(screenSpace.X, screenSpace.Y - textSpacing), planetaryControlColour, Shared.CentreAxis.bothAxes);
								}
							}
						}
					}
				}
			}

			SpriteBatchXNA.End();
		}

		private void DrawPlanetScoutIcons()
		{
			// A negative owner marks an unowned planet, which has no exploration entry to index,
			// so nothing is drawn.
			if (planet.owner < 0)
			{
				return;
			}

			// A fully explored planet (percentage 1 or more) needs no scout markers.
			if (planet.explorationPercentage[planet.owner] >= 1)
			{
				return;
			}

			// The lists are built on first use, so they can be drawn before any rebuild has run
			// from DrawIconsEtc.
			if (planetScoutIconLocations == null)
			{
				UpdatePlanetScoutLines();
			}

			if (planetScoutIconLocations == null)
			{
				return;
			}

			for (int i = 0; i < planetScoutIconLocations.Count; i++)
			{
				Color colour = new Color(1, 1, 1, planetScoutIconAlpha[i]);
				SpriteBatchXNA.Draw(scouticon, new Vector2(planetScoutIconLocations[i].X - scouticon.Width / 2f, planetScoutIconLocations[i].Y - scouticon.Height / 2f), colour);
			}

			for (int i = 0; i < planetScoutIconText.Count; i++)
			{
				string text = "";

				// When both estimates are equal, one figure is shown; otherwise a range is shown.
				// Both are shown plus one, so stored values 4 and 10 read "5 - 11 Turns".
				if (planetScoutIconTurnsFinal[i] == planetScoutIconTurns[i])
				{
					text = (planetScoutIconTurns[i] + 1) + " Turns";
				}
				else
				{
					text = (planetScoutIconTurns[i] + 1) + " - " + (planetScoutIconTurnsFinal[i] + 1) + " Turns";
				}

				Color colour = new Color(1, 1, 1, planetScoutIconTurnsAlpha[i] * 0.5f);

				Shared.DrawText(10, true, text, planetScoutIconText[i], colour, Shared.CentreAxis.xAxis);
			}
		}

		/// <summary>
		/// Rebuilds every scout list from scratch each call, adding entries for each scout and each
		/// of its queued missions, plus an optional preview toward the hovered hex. It also stores
		/// each scout's remaining turns on the scout.
		/// </summary>
		private void UpdatePlanetScoutLines()
		{
			int count = 0;
			int missions = 0;

			foreach (PlanetScout scout in planet.scoutDrones)
			{
				missions += scout.surveyMissions.Count;
			}

			int lines = GameOptions.planetScreenScoutLineParts;

			// Room for 2 vertices per segment and lines segments per mission, plus one extra path
			// for the preview and 2 spare. With 3 missions and 10 parts that is 60 + 20 + 2 = 82.
			surveyLines = new VertexPositionColor[(missions * 2 * lines) + (2 * lines) + 2];

			planetScoutIconLocations = new List<Vector2>();
			planetScoutIconAlpha = new List<float>();

			planetScoutIconTurns = new List<int>();
			planetScoutIconTurnsFinal = new List<int>();
			planetScoutIconTurnsAlpha = new List<float>();
			planetScoutIconText = new List<Vector2>();

			foreach (PlanetScout scout in planet.scoutDrones)
			{
				Vector3 centre = scout.currentLocation;

				float tempwarp = 1;
				// The ref overload also returns the horizontal distance from the camera, and that
				// distance drives the fade below.
				Vector3 screenSpace = Warp(centre + new Vector3(-terrain.xoffset, 0, -terrain.zoffset), ref tempwarp);

				float alpha = 1;

				// Beyond 1752000 units the alpha drops by 1 per 500000, giving 0.5 at 2002000 and
				// 0 at 2252000. A camera below 80000 replaces that value: at Y 50000 the alpha is
				// 0.5, and at 20000 it is 0.
				if (tempwarp > 1752000)
				{
					alpha = 1 - (tempwarp - 1752000) / 500000;
				}

				if (Shared.cameraPlanet.cameraPosition.Y < 80000)
				{
					alpha = 1 - (80000 - Shared.cameraPlanet.cameraPosition.Y) / 60000;
				}

				// Faded-out scouts add no entry, so the location and alpha lists stay aligned with
				// each other but not with planet.scoutDrones.
				if (alpha > 0)
				{
					planetScoutIconLocations.Add(new Vector2(screenSpace.X, screenSpace.Y));
					planetScoutIconAlpha.Add(alpha);
				}

				int totalDistance = 0;

				for (int i = 0; i < scout.surveyMissions.Count; i++)
				{
					// The first leg starts from the scout's current position and later legs start
					// from each mission's recorded start point. The running total is passed in and
					// also receives the returned leg turns, and each manual mission adds 18 more.
					if (i == 0)
					{
						totalDistance += SetUpScoutLineCurved(ref count, lines, scout.currentLocation, scout.surveyMissions[i], Colours.planetScoutLine, totalDistance, scout.surveyMissionManual[i], Level.races[scout.owner].scoutTravelSpeed);
						
						if (scout.surveyMissionManual[i])
						{
							totalDistance += 18;
						}
					}
					else
					{
						totalDistance += SetUpScoutLineCurved(ref count, lines, scout.surveyMissionStartLocation[i], scout.surveyMissions[i], Colours.planetScoutLine, totalDistance, scout.surveyMissionManual[i], Level.races[scout.owner].scoutTravelSpeed);
						
						if (scout.surveyMissionManual[i])
						{
							totalDistance += 18;
						}
					}

					int totalTurns = totalDistance;

					// The divisor is 3, or 2 for slow scouts, and doubled when double speed is on
					// (6 or 4). A running total of 49 at divisor 3 gives 16.
					int speed = 3;

					if (Level.races[scout.owner].slowScouts)
					{
						speed = 2;
					}

					if (Level.races[scout.owner].enableDoubleScoutSpeed)
					{
						speed *= 2;
					}

					totalTurns /= speed;

					Vector3 centre2 = scout.surveyMissions[i];

					float distance = Vector3.Distance(new Vector3(centre2.X - Shared.cameraPlanet.cameraPosition.X,
					                                            0.0f,
					                                            centre2.Z - Shared.cameraPlanet.cameraPosition.Z),
					                                Vector3.Zero);


					float tempvalue = distance * distance / 2560000f;
					tempvalue *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;

					Vector3 screenSpace2 = Shared.cameraPlanet.Viewport.Project(centre2 - new Vector3(0.0f, Shared.cameraPlanet.cameraPosition.Y / 2 + tempvalue, 50), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

					Vector3 centre3 = centre2;

					float tempwarp2 = 1;
					Vector3 screenSpace3 = Warp(centre3 + new Vector3(-terrain.xoffset, 0, -terrain.zoffset), ref tempwarp2);

					float alpha2 = 1;

					if (tempwarp2 > 1752000)
					{
						alpha2 = 1 - (tempwarp2 - 1752000) / 500000;
					}

					if (Shared.cameraPlanet.cameraPosition.Y < 80000)
					{
						alpha2 = 1 - (80000 - Shared.cameraPlanet.cameraPosition.Y) / 60000;
					}

					// Only manual missions get a turn label, and both of its values hold the same
					// cumulative estimate, so a single figure is shown.
					if (scout.surveyMissionManual[i])
					{
						planetScoutIconText.Add(new Vector2(screenSpace2.X, screenSpace2.Y));

						planetScoutIconTurns.Add(totalTurns);
						planetScoutIconTurnsFinal.Add(totalTurns);
						planetScoutIconTurnsAlpha.Add(alpha2);
					}
				}

				int speed2 = 3;

				if (Level.races[scout.owner].slowScouts)
				{
					speed2 = 2;
				}

				if (Level.races[scout.owner].enableDoubleScoutSpeed)
				{
					speed2 *= 2;
				}

				// The total for all legs, divided by the same speed rule, becomes the scout's
				// remaining turns.
				totalDistance /= speed2;

				scout.turnsLeft = totalDistance;
			}

			// The preview runs only when the planet has a colony and a scout is selected. It draws
			// the scout icon at the cursor, and the batch opened in DrawIconsEtc must be active.
			if (planet.colonies.Count > 0)
			{
				if (globalWindow.selectedScout >= 0)
				{
					SpriteBatchXNA.Draw(scouticon, new Vector2((int)(MouseHandler.x - scouticon.Width / 2), (int)(MouseHandler.y - scouticon.Height / 2)), Color.White);

					int mousedoverHex = closestHexToMouse;

					if (mousedoverHex > -1)
					{
						Vector3 centre = planet.mapHex[mousedoverHex].center;

						// Only hexes still unexplored by the player's race get a preview path and
						// estimate.
						if (!planet.map[mousedoverHex].isExplored[Level.myRace])
						{
							float distance = Vector3.Distance(new Vector3(centre.X - Shared.cameraPlanet.cameraPosition.X,
														0.0f,
														centre.Z - Shared.cameraPlanet.cameraPosition.Z),
											Vector3.Zero);


							float tempvalue = distance * distance / 2560000f;
							tempvalue *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;

							Vector3 screenSpace = Shared.cameraPlanet.Viewport.Project(centre - new Vector3(0.0f, Shared.cameraPlanet.cameraPosition.Y / 2 + tempvalue, 50), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

							Vector3 pos0 = screenSpace + new Vector3(10, 10, 0);
							Vector3 pos2 = screenSpace - new Vector3(10, 10, 0);

							int selectedScout = globalWindow.selectedScout;

							if (selectedScout > -1)
							{
								Vector3 scoutLoc = planet.scoutDrones[selectedScout].currentLocation;

								if (planet.scoutDrones[selectedScout].surveyMissions.Count > 0)
								{
									// A scout with queued missions is previewed from the end of
									// its last mission rather than from where it stands now.
									scoutLoc = planet.scoutDrones[selectedScout].surveyMissions[planet.scoutDrones[selectedScout].surveyMissions.Count - 1];
								}

								float screenDist = Vector3.Distance(scoutLoc, planet.mapHex[mousedoverHex].center);
								float screenDist2 = Vector3.Distance(scoutLoc, planet.mapHex[mousedoverHex].center + new Vector3(9830400f, 0, 0));
								float screenDist3 = Vector3.Distance(scoutLoc, planet.mapHex[mousedoverHex].center - new Vector3(9830400f, 0, 0));

								screenDist = Math.Min(screenDist, Math.Min(screenDist2, screenDist3));

								// The preview segments go into the spare slots after the mission
								// lines, because count continues from where the mission loop
								// stopped.
								int totalDistance = SetUpScoutLineCurved(ref count, lines, scoutLoc, centre, Colours.planetScoutLine, 0, true, Level.races[Level.myRace].scoutTravelSpeed);

								int totalTurns = totalDistance;

								for (int i = 0; i < planet.scoutDrones[selectedScout].surveyMissions.Count; i++)
								{
									// Each queued leg is recomputed as ceiling(distance ÷ (speed ÷
									// distanceFactor)), and manual legs add 18 to both totals.
									int dist = (int)Math.Ceiling(planet.scoutDrones[selectedScout].surveyMissionDistance[i] / (Level.races[planet.scoutDrones[selectedScout].owner].scoutTravelSpeed / planet.distanceFactor));

									totalDistance += dist;
									totalTurns += dist;

									if (planet.scoutDrones[selectedScout].surveyMissionManual[i])
									{
										totalDistance += 18;
										totalTurns += 18;
									}
								}

								// Only the upper estimate adds 18 for the new manual mission. For
								// example, a preview of 20 plus 30 queued gives 50 and 68, which
								// at divisor 3 become 16 and 22 and display as "17 - 23 Turns".
								totalTurns += 18;

								int speed = 3;

								if (Level.races[Level.myRace].slowScouts)
								{
									speed = 2;
								}

								if (Level.races[Level.myRace].enableDoubleScoutSpeed)
								{
									speed *= 2;
								}

								totalDistance /= speed;
								totalTurns /= speed;

								Vector3 centre3 = centre;

								float tempwarp2 = 1;
								Vector3 screenSpace3 = Warp(centre3 + new Vector3(-terrain.xoffset, 0, -terrain.zoffset), ref tempwarp2);

								float alpha2 = 1;

								if (tempwarp2 > 1752000)
								{
									alpha2 = 1 - (tempwarp2 - 1752000) / 500000;
								}

								if (Shared.cameraPlanet.cameraPosition.Y < 80000)
								{
									alpha2 = 1 - (80000 - Shared.cameraPlanet.cameraPosition.Y) / 60000;
								}

								planetScoutIconText.Add(new Vector2(screenSpace.X, screenSpace.Y));
								planetScoutIconTurns.Add(totalDistance);
								planetScoutIconTurnsFinal.Add(totalTurns);
								planetScoutIconTurnsAlpha.Add(alpha2);

							}
						}
					}
				}
			}

			planetScoutsUpdated = true;
		}

		/// <summary>
		/// Splits the start-to-end path into segments, appends two coloured vertices per segment at
		/// surveyLines[p] and advances p. It returns the leg's raw turns, which is distance ÷
		/// (speed ÷ distanceFactor), truncated, plus 1: 3000 ÷ 100 with factor 1 gives 31.
		/// </summary>
		private int SetUpScoutLineCurved(ref int p, int numlineparts, Vector3 start, Vector3 end, Colour lineColour, int addTurns, bool manual, float speed)
		{
			float distance = Vector3.Distance(start, end);

			int turns = ((int)(distance / (speed / planet.distanceFactor))) + 1;
			int turnsAfter = turns + addTurns;

			int speed2 = 3;

			if (Level.races[Level.myRace].slowScouts)
			{
				speed2 = 2;
			}

			if (Level.races[Level.myRace].enableDoubleScoutSpeed)
			{
				speed2 *= 2;
			}

			turnsAfter /= speed2;

			// This writes 10 into the shared option, so each call emits 20 vertices, and later
			// calls to UpdatePlanetScoutLines read 10 when sizing the array.
			GameOptions.planetScreenScoutLineParts = 10;

			//For each line...
			float adjust = 1 / (float)GameOptions.planetScreenScoutLineParts;

			for (int i = 0; i < GameOptions.planetScreenScoutLineParts; i++)
			{
				//Set up start point and end point.
				Vector3 newStart;
				Vector3 newEnd;

				// At i = 0 the weight on end is 1, so segments run from end toward start. The
				// first segment spans from end to 0.1 start + 0.9 end.
				newStart = (start * (i * adjust)) + (end * (1 - (i * adjust)));
				newEnd = (start * ((i + 1) * adjust)) + (end * (1 - ((i + 1) * adjust)));
				
				float tempwarp = 1;

				float alpha = 1;

				if (tempwarp > 1752000)
				{
					alpha = 1 - (tempwarp - 1752000) / 500000;
				}

				if (Shared.cameraPlanet.cameraPosition.Y < 80000)
				{
					alpha = 1 - (80000 - Shared.cameraPlanet.cameraPosition.Y) / 60000;
				}

				//Set up the colours.
				Vector4 startColourFloat = lineColour.Get(i % 6).ToVector4();
				Color startColour = new Color(startColourFloat.X, startColourFloat.Y, startColourFloat.Z, startColourFloat.W * alpha);

				Vector4 endColourFloat = lineColour.Get((i + 1) % 6).ToVector4();
				Color endColour = new Color(endColourFloat.X, endColourFloat.Y, endColourFloat.Z, endColourFloat.W * alpha);

				//Push into lines array.
				surveyLines[p++] = new VertexPositionColor(newStart, startColour);
				surveyLines[p++] = new VertexPositionColor(newEnd, endColour);
			}

			return turns;
		}

		/// <summary>
		/// Finds the horizontal distance d from the camera and lowers the point by half the camera
		/// height plus d² ÷ 2560000 × (cameraY − 218278) ÷ 1081722, then projects it. At camera Y
		/// 218278 the distance term is 0. At Y 1300000 and d 160000, the point drops 650000 +
		/// 10000.
		/// </summary>
		public static Vector3 Warp(Vector3 pos)
		{
			float distance = Vector3.Distance(
								 new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X,
									 0.0f,
									 pos.Z - Shared.cameraPlanet.cameraPosition.Z),
							 Vector3.Zero);


			float tempvalue = distance * distance / 2560000f;
			tempvalue *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;


			Vector3 screenSpace = Shared.cameraPlanet.Viewport.Project(pos - new Vector3(0.0f, Shared.cameraPlanet.cameraPosition.Y / 2 + tempvalue, 50),
									  Shared.cameraPlanet.projection,
									  Shared.cameraPlanet.viewMatrix,
									  Matrix.Identity);

			return screenSpace;
		}

		/// <summary>
		/// Works the same as the other overload, but also writes the horizontal camera distance
		/// into warp, which callers use for the distance fade.
		/// </summary>
		public static Vector3 Warp(Vector3 pos, ref float warp)
		{
			warp = Vector3.Distance(
								 new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X,
									 0.0f,
									 pos.Z - Shared.cameraPlanet.cameraPosition.Z),
							 Vector3.Zero);


			float tempvalue = warp * warp / 2560000f;
			tempvalue *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;


			Vector3 screenSpace = Shared.cameraPlanet.Viewport.Project(pos - new Vector3(0.0f, Shared.cameraPlanet.cameraPosition.Y / 2 + tempvalue, 50),
									  Shared.cameraPlanet.projection,
									  Shared.cameraPlanet.viewMatrix,
									  Matrix.Identity);

			return screenSpace;
		}

		/// <summary>
		/// Size classes are 1-based, so class 1 selects index 0 of each list. Every list must hold
		/// an entry for the planet's class. A null planet leaves the current quads unchanged.
		/// </summary>
		public void ReselectQuadLists()
		{
			if (planet == null)
			{
				return;
			}
			
			coffeebeanIconQuad = coffeebeanIconQuadList[planet.sizeClass - 1];
			fishIconQuad = fishIconQuadList[planet.sizeClass - 1];
			cactusIconQuad = cactusIconQuadList[planet.sizeClass - 1];
			coralIconQuad = coralIconQuadList[planet.sizeClass - 1];
			gasMethaneIconQuad = gasMethaneIconQuadList[planet.sizeClass - 1];
			gasXenonIconQuad = gasXenonIconQuadList[planet.sizeClass - 1];
			gasAmmoniaIconQuad = gasAmmoniaIconQuadList[planet.sizeClass - 1];
			heliumIconQuad = heliumIconQuadList[planet.sizeClass - 1];
			landanimalsIconQuad = landanimalsIconQuadList[planet.sizeClass - 1];
			osmiumIconQuad = osmiumIconQuadList[planet.sizeClass - 1];
			neodymiumIconQuad = neodymiumIconQuadList[planet.sizeClass - 1];
			
			combatQuadStarRatings = combatQuadStarRatingsList[planet.sizeClass - 1];
			numbersQuads = numbersQuadsList[planet.sizeClass - 1];
			percentQuads = percentQuadsList[planet.sizeClass - 1];
			
			energyIconQuad = energyIconQuadList[planet.sizeClass - 1];
			mineralIconQuad = mineralIconQuadList[planet.sizeClass - 1];
			coalIconQuad = coalIconQuadList[planet.sizeClass - 1];
			researchIconQuad = researchIconQuadList[planet.sizeClass - 1];
			cropIconQuad = cropIconQuadList[planet.sizeClass - 1];
			uraniumIconQuad = uraniumIconQuadList[planet.sizeClass - 1];
			geothermalIconQuad = geothermalIconQuadList[planet.sizeClass - 1];

			unknownIconQuad = unknownIconQuadList[planet.sizeClass - 1];
			errorIconQuad = errorIconQuadList[planet.sizeClass - 1];

			populationIconQuad = populationIconQuadList[planet.sizeClass - 1];
			metalIconQuad = metalIconQuadList[planet.sizeClass - 1];
			foodIconQuad = foodIconQuadList[planet.sizeClass - 1];
			moneyIconQuad = moneyIconQuadList[planet.sizeClass - 1];
			
			ancientruinsIconQuad = ancientruinsIconQuadList[planet.sizeClass - 1];
			crashedshipIconQuad = crashedshipIconQuadList[planet.sizeClass - 1];
			crystalsIconQuad = crystalsIconQuadList[planet.sizeClass - 1];
			golddepositsIconQuad = golddepositsIconQuadList[planet.sizeClass - 1];
			splintercolonyIconQuad = splintercolonyIconQuadList[planet.sizeClass - 1];
			tribeIconQuad = tribeIconQuadList[planet.sizeClass - 1];
			
			combatQuadHex = combatQuadHexList[planet.sizeClass - 1];
			combatQuadHealthBackground = combatQuadHealthBackgroundList[planet.sizeClass - 1];
			combatQuadHealthRed = combatQuadHealthRedList[planet.sizeClass - 1];
			shieldQuad = shieldQuadList[planet.sizeClass - 1];
		}
	}
}
