/*
 * Lists the player's fleets in a scrollable panel, each as a header naming its route or home star
 * above a grid of ship buttons with 2D ship previews. RefreshPlanetList snapshots Level.fleets
 * into four parallel lists (fleets, shipsInFleets, headers and blocks), which must share indices.
 * It has to run before HandleInput or Draw, because the lists stay null until then. Draw lays
 * everything out on each call, placing headers and blocks and recording the hovered ship.
 * HandleInput then hit-tests that same layout, so a click is judged against the positions from the
 * last Draw. The list is drawn after the panel mask has been written into the stencil buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public class FleetWindow : Window
	{
		ColouredUIElement modulePanelMask;
		Texture2D moneyicon;
		Texture2D metalicon, squareBackground, softLine, popicon, foodicon, coalicon, energyicon, researchicon;
		ColouredUIElement header;
		ColouredUIElement tinyButton;

        /// <summary>
        /// A list of what fleets we can click to open up ships screens
        /// </summary>
		public List<Fleet> fleets;

        /// <summary>
        /// Has to match up perfectly with 'fleets'
        /// </summary>
		public List<List<Ship>> shipsInFleets;

        /// <summary>
        /// These are the headers for each fleet list of ships
        /// </summary>
		public List<ColouredUIElement> headers;

        /// <summary>
        /// These are the little blocks that have all the ships in the list
        /// </summary>
		public List<ColouredUIElement> blocks;

		/// <summary>
		/// Holds the ship under the cursor as found during the last Draw. It is reset to null at
		/// the start of each activated draw and read by HandleInput for right clicks.
		/// </summary>
		public Ship mouseoverShip;

		public Scrollbar scrollbar;

        public ColouredUIElement smallTab, mediumTab;

		public ColouredUIElement square;

        Texture2D planetIconFuzzy;
        Texture2D planetIconNone;

		public FleetWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
			: base("ShipDesign", topLeftX, topLeftY, width, height)
		{
            background = new ColouredUIElement("", "\\Windows\\ShipDesign", "", topLeftX, topLeftY);
			modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);

            softLine = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\softline.png");
			metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
			moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");
			popicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\populationicon.png");
			foodicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\foodicon.png");
			coalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\coalicon.png");
			energyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\powericonon.png");
			researchicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\researchicon.png");


			smallTab = new ColouredUIElement("", "PlanetScreen\\PlanetScreen Small Tab", "", 0, 0);
			mediumTab = new ColouredUIElement("", "PlanetScreen\\PlanetScreen Medium Tab", "", 0, 0);
			square = new ColouredUIElement("PlanetScreen\\Territory Icon", 0, 0);
			squareBackground = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");
			tinyButton = new ColouredUIElement("", "Menus\\Fleet Menu Square", "", 0, 0);

			// The scrollbar works against modulePanelMask, and its moduleListScrollOffset shifts
			// the whole list up in Draw.
			scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.FarRightBlock);

			planetIconFuzzy = Shared.Content.Load<Texture2D>("PlanetMaps\\SmallPreviews\\fuzzy.png");
			planetIconNone = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\Medium Territory Icon White.png");

			header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
		}

		public void RefreshPlanetList()
		{
			// The lock is held for the whole scan, so other code locking the same list cannot
			// change it mid-rebuild.
			lock (Level.fleets)
			{
				fleets = new List<Fleet>();
				headers = new List<ColouredUIElement>();
				blocks = new List<ColouredUIElement>();
				shipsInFleets = new List<List<Ship>>();
				List<List<Ship>> thingy = new List<List<Ship>>();
				List<Fleet> moreFleets = new List<Fleet>();

				List<ColouredUIElement> moreHeaders = new List<ColouredUIElement>();
				List<ColouredUIElement> moreBlocks = new List<ColouredUIElement>();
				// Null fleets and fleets not owned by Level.myRace are skipped. Moving fleets go
				// straight into the output lists, while standing fleets are buffered, so all
				// moving fleets come first: for example, standing A, moving B, standing C yields
				// B, A, C.
				for (int i = 0; i < Level.fleets.Count; i++)
				{
					if (Level.fleets[i] == null)
					{
						continue;
					}
					if (Level.fleets[i].owner != Level.myRace)
					{
						continue;
					}
					if (Level.fleets[i].moving)
					{
						fleets.Add(Level.fleets[i]);
						// Ships are copied into a new list, so later changes to the fleet's own
						// list do not shift indices until the next refresh.
						List<Ship> shipsInFleet = new List<Ship>();
						for (int j = 0; j < Level.fleets[i].ships.Count; j++)
						{
							shipsInFleet.Add(Level.fleets[i].ships[j]);
						}
						shipsInFleets.Add(shipsInFleet);
						headers.Add(new ColouredUIElement("", "Menus\\Fleet Menu Header", "", 0, 0));
						blocks.Add(new ColouredUIElement("", "Menus\\Fleet Menu Block", "", 0, 0));
						headers[headers.Count - 1].mouseoverOnActivatedAndMouseover = true;
						blocks[blocks.Count - 1].mouseoverOnActivatedAndMouseover = true;
					}
					else
					{
						moreFleets.Add(Level.fleets[i]);
						List<Ship> shipsInFleet = new List<Ship>();
						for (int j = 0; j < Level.fleets[i].ships.Count; j++)
						{
							shipsInFleet.Add(Level.fleets[i].ships[j]);
						}
						thingy.Add(shipsInFleet);
						moreHeaders.Add(new ColouredUIElement("", "Menus\\Fleet Menu Header", "", 0, 0));
						moreBlocks.Add(new ColouredUIElement("", "Menus\\Fleet Menu Block", "", 0, 0));
						moreHeaders[moreHeaders.Count - 1].mouseoverOnActivatedAndMouseover = true;
						moreBlocks[moreBlocks.Count - 1].mouseoverOnActivatedAndMouseover = true;
					}
				}
				// Appending the buffered standing fleets in one step keeps all four lists in the
				// same order.
				if (moreFleets.Count > 0)
				{
					fleets.AddRange(moreFleets);
					shipsInFleets.AddRange(thingy);
					headers.AddRange(moreHeaders);
					blocks.AddRange(moreBlocks);
				}
			}
		}

		public void Activate()
		{
			int width = (int)(background.whiteImage.Width * Shared.uiScale);
			int height = (int)(background.whiteImage.Height * Shared.uiScale);

			// The window is sized from the background image and placed 16 scaled pixels right of
			// the research menu and 20% down the screen. Original, final and current bounds all
			// start equal.
			bounds = new Rectangle(MainUI.researchMenu.bounds.Right + (int)(16f * Shared.uiScale), (int)(GameOptions.screenHeight * 0.2f), width, height);
			originalBounds = bounds;
			finalBounds = bounds;

			AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
			activated = true;
		}


        public int HandleInput(bool frommenu)
		{
			bool clickstart = MouseHandler.IsButtonPressed(MouseButton.LEFT);
			bool mouseDown = MouseHandler.IsButtonHeld(MouseButton.LEFT);
			bool clickend = MouseHandler.IsButtonReleased(MouseButton.LEFT);
			bool rightClickDown = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
			bool rightClickHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);

			int x = MouseHandler.GetMouseX();
			int x_dif = MouseHandler.GetMouseXDelta();
			int y = MouseHandler.GetMouseY();
			int y_dif = MouseHandler.GetMouseYDelta();
			int scroll = MouseHandler.GetMouseScrollDelta();

			// While the ship info window is shown, input is ignored unless frommenu is true.
			if (GalaxyScreen.instance.shipInfoWindow.shouldDraw == true && !frommenu)
				return 0;

			if (bounds.Contains(x, y))
			{
				if (clickstart || mouseDown || rightClickDown || rightClickHeld)
				{
					Shared.interactedWithMenu = true;
				}
			}

			if (bounds.Contains(x, y))
				Shared.interactedWithMenu = true;

			// Outside the list area the method returns 0 without reaching the base handler. The
			// modulePanelMask bounds are set in Draw from the fleet menu's first panel.
			if (!modulePanelMask.Contains(x, y))
			{
				return 0;
			}

			if (mouseoverShip != null)
			{
				if (rightClickDown)
				{
					Sound.Play("button clicked");
					Shared.interactedWithMenu = true;
					// The ship info rectangle is sized like the system window's background image
					// and centred vertically. Its X is then set to the same position that Activate
					// gives this window.
					Rectangle finalShipInfoRect = new Rectangle(GameOptions.screenWidth - (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Width * Shared.uiScale), (GameOptions.screenHeight / 2) - (int)((GalaxyScreen.instance.systemWindow.background.whiteImage.Height * Shared.uiScale) / 2), (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Width * Shared.uiScale), (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Height * Shared.uiScale));
					finalShipInfoRect.X = (int)(MainUI.researchMenu.bounds.Right + 16f * Shared.uiScale);

					GalaxyScreen.instance.shipInfoWindow.Open(mouseoverShip, finalShipInfoRect, true);
				}
			}

			bool didActivate = false;
			// Highlights are cleared and recomputed on every call, so a header or block stays lit
			// only while the cursor is over it. A left press on a moving fleet opens it on the
			// galaxy screen. On a standing fleet, it shows the fleet's start star in the system
			// window.
			for (int i = 0; i < headers.Count; i++)
			{
				headers[i].activated = false;
				blocks[i].activated = false;
				if (headers[i].Contains(x, y) ||
					blocks[i].Contains(x, y))
				{
					if (didActivate == false)
					{
						headers[i].activated = true;
						blocks[i].activated = true;
						if (clickstart == true)
						{
							Sound.Play("button clicked");
							Shared.interactedWithMenu = true;

							if (fleets[i].moving)
							{
								GalaxyScreen.instance.OpenFleet(fleets[i]);
							}
							else
							{
								GalaxyScreen.instance.systemWindow.SetStar(fleets[i].startStar);
							}
						}
					}
				}
			}

			return base.HandleInput(clickstart, clickend, rightClickDown, rightClickHeld, mouseDown, x, y, x_dif, y_dif);
		}


		public override void Close(int frames)
		{
			// Close and Reactivate make the same animation call and differ only in the closing
			// flag they set.
			AnimateUsingExistingBounds(frames);
			closing = true;
		}

        public override void Animate()
        {
            base.Animate();
        }

		public void Draw(Color white, Color uiColour, bool justStencillableParts, float alphap)
		{
			// The stencil-only pass draws just the base window; the fleet list is drawn only in
			// the full pass.
			if (justStencillableParts)
			{
				base.Draw(white, uiColour);
			}
			else
			{

				float alpha = alphap;

				Color colour = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));
				Color colour2 = new Color(white.ToVector4() * new Vector4(1, 0.5f, 0.5f, alpha));

				Color colour3 = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));
				Color colour4 = new Color(0.7f, 0.7f, 0.7f, 0.7f * alpha);

				colour3 = colour;

				base.Draw(colour, colour3);

				int scrollbarSize = (int)(10 * Shared.uiScale);
				// The mask follows the fleet menu's first panel, narrowed by two scrollbar widths.
				modulePanelMask.bounds = new Rectangle(MainUI.fleetMenu.panels[0].bounds.X, MainUI.fleetMenu.panels[0].bounds.Y, MainUI.fleetMenu.panels[0].bounds.Width - scrollbarSize * 2, MainUI.fleetMenu.panels[0].bounds.Height);

				// The stencil is cleared and the mask shape drawn in the StencilMaskDraw state.
				// The list batch is then begun in the StencilUseAlphaBlend state against that
				// mask. Panels taller than 60% of the screen use the panel background texture as
				// the mask instead.
				SpriteBatchXNA.End();
				Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
				SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

                if (modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
                {
                    SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, colour);
                }
                else
                {
                    SpriteBatchXNA.Draw(squareBackground, modulePanelMask.bounds, colour);
                }
				SpriteBatchXNA.End();

				SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

				List<Ship> shipsToDraw = new List<Ship>();
				List<Vector2> shipPositions = new List<Vector2>();

				int scrollOffset = (int)(Shared.uiScale * 38);

				if (activated)
				{
					ColouredUIElement.ResetScrollbar();

					int x = modulePanelMask.bounds.X + scrollbarSize / 8;
					// The starting y is shifted up by the scroll offset, so scrolling 100 pixels
					// moves every row 100 pixels up.
					int y = modulePanelMask.bounds.Y - scrollbar.moduleListScrollOffset + scrollbarSize;

					mouseoverShip = null;

					for (int i = 0; i < fleets.Count; i++)
					{
						Fleet fleet = fleets[i];
						List<Ship> ptr = shipsInFleets[i];
						// Ships are laid out in rows of eight, rounded up: 10 ships gives 10/8 =
						// 1, plus one for the remainder, so 2 rows.
						int numberDown = ptr.Count / 8;
						if (ptr.Count % 8 != 0)
						{
							numberDown += 1;
						}

						headers[i].Move(x, y);
						headers[i].Draw(colour, colour, 0);

						string tex = "";

						if (fleet.moving)
						{
							// Turns left are rounded up: distance 25 at speed 10 gives 2, plus 1
							// for the remainder of 5, so 3 turns.
							int turns2 = (int)(fleet.distanceLeftToGo / fleet.speed);
							if ((fleet.distanceLeftToGo % fleet.speed) != 0)
							{
								turns2 += 1;
							}

							tex = Level.galaxy.stars[fleet.startStar].name + " >>> " + Level.galaxy.stars[fleet.destinationStar].name + " (" + turns2 + " turns)";
						}
						else
						{
							tex = "Standing Fleet: " + Level.galaxy.stars[fleet.startStar].name;
						}

						Shared.DrawTextInBox(12f, true, tex, headers[i].bounds, colour, Shared.CentreAxis.bothAxes, true);

						y += headers[i].bounds.Height;

						// The block height fits every row plus spacing. With uiScale 1,
						// scrollbarSize is 10 and the gap is 3, so 2 rows of 30-pixel buttons give
						// 33*2 + 10 = 76.
						blocks[i].bounds = new Rectangle(x, y, headers[i].bounds.Width, (tinyButton.bounds.Height + scrollbarSize / 3) * numberDown + scrollbarSize);
						blocks[i].Draw(colour, colour, 0);

						y += scrollbarSize / 2;

						for (int j = 0; j < ptr.Count; j++)
						{
							// Ship j sits in column j%8 and row j/8, so j=9 is column 1, row 1.
							int offsetX = (j % 8) * (tinyButton.bounds.Width + scrollbarSize / 3);
							int offsetY = (j / 8) * (tinyButton.bounds.Height + scrollbarSize / 3);

							tinyButton.Move(x + offsetX + scrollbarSize / 3, y + offsetY);
							tinyButton.mouseoverOnActivated = true;
							tinyButton.activated = false;

							// Hover is tested here during drawing against the live mouse position;
							// this is how mouseoverShip gets set for the next input call.
							if (tinyButton.Contains(MouseHandler.x, MouseHandler.y))
							{
								tinyButton.activated = true;

								mouseoverShip = ptr[j];
							}
							tinyButton.Draw(colour, colour, 0);

							shipPositions.Add(new Vector2(tinyButton.bounds.Center.X, tinyButton.bounds.Center.Y));
							shipsToDraw.Add(ptr[j]);
						}

						y += blocks[i].bounds.Height;

						y += scrollbarSize;
					}


					// Ship previews are drawn after the batch ends, at the button centres recorded
					// above. Positions equal to Vector2.Zero are skipped.
					SpriteBatchXNA.End();

					for (int i = 0; i < shipPositions.Count; i++)
					{
						if (shipPositions[i] != Vector2.Zero)
						{
							float sca = 0.018f;

							Shared.lensFlarelightpos = new Vector3(Shared.cycle, 0, 0);

							shipsToDraw[i].shipDesign.Draw2D(Shared.cameraGalaxy, new Vector2(shipPositions[i].X, shipPositions[i].Y), new Vector3(-20, -10, 0), sca, Ship.ShipState.Alive, alpha, 1, 1 / Shared.uiScale);
						}
					}

					// The stencil is cleared again, with a depth value of 1, and a plain
					// alpha-blend batch is begun for the scrollbar and left open for the caller.
					// When the window is not activated, the batch begun with StencilUseAlphaBlend
					// stays open instead.
					Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 1, 0);
					SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

					scrollbar.Draw(colour);
				}
			}
		}

		internal void Reactivate()
		{
			AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
			closing = false;
		}
	}
}
