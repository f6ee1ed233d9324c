/*
 * Shows a shipyard's build queue and a refit tab as a scrolling three-column grid of ship buttons,
 * and turns clicks into queue deletions, rush builds and refits. Each frame, Draw lays out the
 * buttons and records which slot, delete button or refit design is under the cursor. HandleInput
 * then acts on those recorded indices when the left button goes down, so Draw must have run for
 * the current layout before input is handled. The build queue is three parallel lists (ships,
 * total cost, metal gathered) indexed together. Methods that read or change the queue lock the
 * shipyard screen first and then the build queue.
 */
#region Using declarations

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Predestination
{
	public class ShipQueueWindow : Window
	{
		/// <summary>
		/// Stencil region for the scrolling grid. Draw recomputes its bounds every frame, it is the
		/// parent of shipButton, and grid clicks count only while the cursor is inside it.
		/// </summary>
		private ColouredUIElement modulePanelMask;
		/// <summary>
		/// A single element reused for every grid slot: each pass moves it to slot i before drawing
		/// or hit-testing, so its bounds only describe the last slot handled.
		/// </summary>
		public ColouredUIElement shipButton;
		/// <summary>
		/// Moved in turn to the top-right corner of each build-queue slot, like shipButton.
		/// </summary>
		public ColouredUIElement deleteButton;
		/// <summary>
		/// Moved to the bottom strip of each slot; its mouseover image serves as both the
		/// background and the fill of the progress bar.
		/// </summary>
		public ColouredUIElement buildButton;
		/// <summary>
		/// Queue index waiting for the delete confirmation, or -1 when no delete is pending.
		/// </summary>
		public int selectedShip;
		/// <summary>
		/// True while the build queue has at least one entry; HandleInput recomputes it at the
		/// start of every call.
		/// </summary>
		public bool buildingship;

		/// <summary>
		/// Chooses which tab Draw shows; within the refit tab, whether refitList is null decides
		/// between the fleet list and the design selector.
		/// </summary>
		public bool refitTabActivated;

		/// <summary>
		/// The hover fields below are reset and refilled by Draw every frame (to -1, null or 0,
		/// then set for the slot under the cursor) and read by HandleInput.
		/// </summary>
		private int shipOver;
		private int deleteOver;
		private int shipRefitOver;
		/// <summary>
		/// Fleet that the shipRefitOver index refers to; DrawRefitTab sets both together.
		/// </summary>
		private Fleet shipRefitOverFleet;
		/// <summary>
		/// Candidate designs for refittingShip. A non-null list switches the refit tab from the
		/// fleet list to the design selector.
		/// </summary>
		private List<Ship> refitList;
		/// <summary>
		/// Design hovered in the selector, or null; together with the two prices below it is filled
		/// by DrawRefitSelector and consumed by ClickRefitSelector.
		/// </summary>
		private Ship shipOverRefitNewDesign;
		private Ship refittingShip;
		private int shipOverRefitMoney = 0;
		private int shipOverRefitMetal = 0;
		private Dialog_ConfirmCancel confirmDeleteShipDesign;

		private Texture2D moneyicon;
		private Texture2D metalicon;

		private ColouredUIElement header;
		private ColouredUIElement buildQueueTabButton;
		private ColouredUIElement refitShipTabButton;
		private int buttonsWide;

		public Scrollbar scrollbar;

		/// <summary>
		/// windowName is not passed on; the base always receives the fixed name "ShipQueue". The
		/// position given here is provisional, because Activate recomputes the bounds.
		/// </summary>
		public ShipQueueWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("ShipQueue", topLeftX, topLeftY, width, height)
		{
			selectedShip = -1;

			background = new ColouredUIElement("", "\\Windows\\ShipQueue", "", topLeftX, topLeftY);

			modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);

			// The scrollbar is tied to the panel mask, so it scrolls the grid area.
			scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.RightBlock);

			confirmDeleteShipDesign = new Dialog_ConfirmCancel("Are you sure you want to cancel this ship build? Cannot be undone.",true,true,true);

			// Icon textures are loaded from the folder of the current UI theme.
			metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
			moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");

			shipButton = new ColouredUIElement("ShipDesignButton", 0, 0);
			deleteButton = new ColouredUIElement("ShipQueueDeleteButton", 0, 0);
			buildButton = new ColouredUIElement("ShipQueueBuildButton", 0, 0);
			header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
			buildQueueTabButton = new ColouredUIElement("", "Shipyard Build Queue Tab", "", 0, 0);
			refitShipTabButton = new ColouredUIElement("", "Shipyard Refit Tab", "", 0, 0);
		}

		/// <summary>
		/// Places the window 580 scaled pixels in from the right screen edge and a fifth of the way
		/// down the screen, sized to the background image at UI scale. For example, width 1920 at
		/// scale 1 gives X = 1340. It then starts the opening animation and clears every tab,
		/// selection and hover value, so the window always opens on the build-queue tab.
		/// </summary>
		public void Activate()
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
					int w = (int)(background.whiteImage.Width * Shared.uiScale);
					int h = (int)(background.whiteImage.Height * Shared.uiScale);

					bounds = new Rectangle(GameOptions.screenWidth - (int)(580 * Shared.uiScale), (int)(GameOptions.screenHeight *
																										0.2f), w, h);
					finalBounds = bounds;
					originalBounds = bounds;

					// The bounds must be set before this call, since the animation starts from the
					// existing bounds.
					AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);

					buildingship = false;


					// The scrollbar is rebuilt so its range matches the current queue length.
					scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);

					activated = true;

					deleteOver = -1;

					shipRefitOver = -1;				
					shipOver = -1;

					shipOverRefitMoney = 0;
					shipOverRefitMetal = 0;
					shipOverRefitNewDesign = null;

					refitTabActivated = false;
					selectedShip = -1;
					refitList = null;
					refittingShip = null;
				}
			}
		}

		/// <summary>
		/// Called after the queue changes so the scrollbar length fits the new entry count.
		/// buildingship is cleared here and recomputed from the queue on the next HandleInput.
		/// </summary>
		public void RefreshFromShipyardScreen()
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
					buildingship = false;

					scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
				}
			}
		}

		/// <summary>
		/// Returns 0 without handling anything while the ship info window is shown. Otherwise it
		/// processes the dialog, tab and grid clicks and returns whatever the base window's input
		/// handling returns.
		/// </summary>
		public int HandleInput()
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
				bool leftMouseJustPressed = (MouseHandler.IsButtonPressed(MouseButton.LEFT));
				bool leftMouseDown = (MouseHandler.IsButtonHeld(MouseButton.LEFT));
				bool leftMouseJustReleased = (MouseHandler.IsButtonReleased(MouseButton.LEFT));

				bool rightMouseJustPressed = (MouseHandler.IsButtonPressed(MouseButton.RIGHT));
				bool rightMouseDown = (MouseHandler.IsButtonHeld(MouseButton.RIGHT));

				int mouseX = MouseHandler.GetMouseX();
				int mouseDeltaX = MouseHandler.GetMouseXDelta();
				int mouseY = MouseHandler.GetMouseY();
				int mouseDeltaY = MouseHandler.GetMouseYDelta();
				int mouseScrollDelta = MouseHandler.GetMouseScrollDelta();

				buildingship = ShipYardScreen.instance.shipyard.buildQueue.Count > 0;

				if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
					return(0);

				 // Any press or hold inside the window sets the shared menu-interaction flag, even
				 // when no button is hit.
				 if (bounds.Contains(mouseX, mouseY))
				{
					if (leftMouseJustPressed || leftMouseDown || rightMouseJustPressed || rightMouseDown)
						Shared.interactedWithMenu = true;
				} 

				// The dialog is polled every frame. A confirm deletes the entry whose index was
				// stored in selectedShip when its delete button was clicked, possibly several
				// frames earlier.
				DialogResult confirmResult = confirmDeleteShipDesign.HandleInput();
				if (confirmResult == DialogResult.CONFIRM)
				{
					if (selectedShip != -1)
					{
						DeleteShipFromQueue(selectedShip);
						selectedShip = -1;
					}
				}

				// Tab and grid clicks act only on the frame the left button goes down; the grid
				// handling below sits inside this block.
				if (leftMouseJustPressed)
				{
					if (refitShipTabButton.Contains(mouseX, mouseY))
					{
						refitTabActivated = true;
					}
					// Returning to the build-queue tab discards any refit in progress, so the
					// refit tab next opens on the fleet list. Switching to the refit tab keeps its
					// state.
					if (buildQueueTabButton.Contains(mouseX, mouseY))
					{
						refitTabActivated = false;
						selectedShip = -1;

						shipOverRefitNewDesign = null;
						refitList = null;
						shipRefitOver = -1;
						shipOverRefitMetal = 0;
						shipOverRefitMoney = 0;
						refittingShip = null;
					}

				// A delete click wins over rush building, since the delete button lies inside the
				// ship button. Build-queue and refit hovers never coexist, because Draw fills them
				// from one tab routine per frame. shipRefitOver and shipOverRefitNewDesign also
				// exclude each other, because refitList decides which refit routine runs.
				if (modulePanelMask.Contains(mouseX, mouseY))
				{
					if (deleteOver >= 0)
					{
						selectedShip = deleteOver;
						confirmDeleteShipDesign.Open();
					}
					else if (shipOver >= 0)
					{
						ClickShipButton(shipOver);
					}
					if (shipRefitOver >= 0)
					{
						ClickRefitButton(shipRefitOver);
					}
					if (shipOverRefitNewDesign != null)
					{
						ClickRefitSelector();
					}
				}
				}

				return (base.HandleInput(leftMouseJustPressed, leftMouseJustReleased, rightMouseJustPressed, rightMouseDown, leftMouseDown, mouseX, mouseY, mouseDeltaX, mouseDeltaY));
				}
			}
		}

		/// <summary>
		/// Removes the same index from all three parallel lists so ships, costs and metal stay
		/// aligned. Deleting index 1 of three entries moves the former index 2 to 1 in each list.
		/// The parameter hides the field of the same name.
		/// </summary>
		private void DeleteShipFromQueue(int selectedShip)
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
				ShipYardScreen.instance.shipyard.buildQueue.RemoveAt(selectedShip);
				ShipYardScreen.instance.shipyard.buildQueueCost.RemoveAt(selectedShip);
				ShipYardScreen.instance.shipyard.buildQueueMetal.RemoveAt(selectedShip);

				// Monitor locks are reentrant, so calling this while both locks are already held
				// does not block.
				RefreshFromShipyardScreen();
				}
			}
		}

		/// <summary>
		/// Stores the clicked fleet ship as the one to refit and collects the candidate designs:
		/// the player race's designs with the same ship class that are buildable and not hidden
		/// from starbases. If nothing matches, the list is empty but non-null, so the selector
		/// opens with no slots.
		/// </summary>
		private void ClickRefitButton(int i)
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
				Shared.interactedWithMenu = true;

				refittingShip = shipRefitOverFleet.ships[i];
				refitList = new List<Ship>();
				for (int j = 0; j < Level.races[Level.myRace].shipDesigns.Count; j++)
				{
					if (Level.races[Level.myRace].shipDesigns[j].shipClass == refittingShip.shipClass)
					{
						if (Level.races[Level.myRace].shipDesigns[j].shipDesign.buildable)
						{
							if (!Level.races[Level.myRace].shipDesigns[j].shipDesign.hideFromStarbase)
							{
								refitList.Add(Level.races[Level.myRace].shipDesigns[j]);
							}
						}
					}
				}
				Sound.Play("button clicked");
				}
			}
		}

		/// <summary>
		/// Replaces refittingShip with a clone of the hovered design. Crew and captain carry over,
		/// the old ship is removed from its fleet, and the clone is queued at the shipyard. Only
		/// money is checked here; the metal part of the price is paid by the new queue entry
		/// starting part-built.
		/// </summary>
		private void ClickRefitSelector()
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
				if (Level.races[Level.myRace].spaceMoney >= shipOverRefitMoney)
				{
					Ship replacementShip = shipOverRefitNewDesign.Clone();
					replacementShip.crew = refittingShip.crew;
					replacementShip.captain = refittingShip.captain;
					shipRefitOverFleet.RemoveShip(refittingShip);
					ShipYardScreen.instance.shipyard.AddShip(replacementShip,true);

					// The last queue entry is taken as the one just added, and its metal is preset
					// so only shipOverRefitMetal remains to gather. Example: an entry cost of 600
					// and a refit metal price of 250 give 350 already done, leaving 250.
					ShipYardScreen.instance.shipyard.buildQueueMetal[ShipYardScreen.instance.shipyard.buildQueueMetal.Count - 1] = ShipYardScreen.instance.shipyard.buildQueueCost[ShipYardScreen.instance.shipyard.buildQueueCost.Count - 1] - shipOverRefitMetal;

					Level.races[Level.myRace].spaceMoney -= shipOverRefitMoney;
					// Command points are recomputed after the fleet lost the old ship and the
					// queue gained the new one.
					Level.UpdateCommandPoints(Level.myRace);

					RefreshFromShipyardScreen();

					Sound.Play("button clicked");
					Shared.interactedWithMenu = true;

					// Clearing the refit state returns the refit tab to the fleet list.
					selectedShip = -1;
					shipOverRefitNewDesign = null;
					refitList = null;
					shipRefitOver = -1;
					shipOverRefitMetal = 0;
					shipOverRefitMoney = 0;
					refittingShip = null;
					ScreenManager.RemoveHighlight(shipButton, -1, true);	
				}
				else
				{
					Sound.Play("error");
				}
				Shared.interactedWithMenu = true;
				selectedShip = -1;


				}
			}
		}

		/// <summary>
		/// Rush builds queue entry i. The price is the unbuilt part (cost minus metal gathered),
		/// times 0.75 for a race with the black market, truncated to an int. Example: cost 500 and
		/// metal 200 give 300, or 225 with the black market. The race also needs enough free
		/// command points for the ship; otherwise an error sound plays and nothing changes.
		/// </summary>
		private void ClickShipButton(int i)
		{
			lock (ShipYardScreen.instance)
			{
				lock(ShipYardScreen.instance.shipyard.buildQueue)
				{
				Shared.interactedWithMenu = true;
				// This also drops any delete index still waiting for confirmation.
				selectedShip = -1;
				float moneyCostPercentile = 1;
				if (Level.races[Level.myRace].blackMarket)
					moneyCostPercentile = 0.75f;
				int costMoney = (int)((ShipYardScreen.instance.shipyard.buildQueueCost[i] - ShipYardScreen.instance.shipyard.buildQueueMetal[i]) * moneyCostPercentile);
				bool hasCP = (Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed >= ShipYardScreen.instance.shipyard.buildQueue[i].commandPoints);
				if (Level.races[Level.myRace].spaceMoney >= costMoney && hasCP)
		{
		// The ship is finished first, then the money is taken and command points are updated to
		// count the new ship.
		ShipYardScreen.instance.shipyard.FinishBuildingShip(i);
		Level.races[Level.myRace].spaceMoney -= costMoney;
		Level.UpdateCommandPoints(Level.myRace);
					RefreshFromShipyardScreen();

					Sound.Play("button clicked");
				}
				else
				{
					Sound.Play("error");
				}
				}
			}
		}

		/// <summary>
		/// Only plays the closing animation and sets the flag; state is kept for Reactivate.
		/// </summary>
		public override void Close(int frames)
		{
			AnimateUsingExistingBounds(frames);
			closing = true;
		}

		public override void Animate()
		{
			base.Animate();
		}

		/// <summary>
		/// With justStencillableParts set, only the base window is drawn. Otherwise the opacity
		/// comes from the transition, scaled by the ship info window's fade while that window
		/// shows. The tabs and grid are drawn only while activated and while that opacity is above
		/// zero.
		/// </summary>
		public void Draw(Color white, Color uiColour, bool justStencillableParts)
		{
			ColouredUIElement.ResetScrollbar();

			if (justStencillableParts)
			{
				base.Draw(white, uiColour);
				return;
			}

			lock (ShipYardScreen.instance)
			{
				lock (ShipYardScreen.instance.shipyard.buildQueue)
				{
					// The name says squared, but this is the cube: transition 0.5 gives 0.125, so
					// the fade speeds up near the end.
					float transitionThroughSquared = transition * transition * transition;

					// fade together with the ship info window while it is shown
					float alphaMod = 1;
					if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
					{
						if (GalaxyScreen.instance.shipInfoWindow.isActive)
						{
							alphaMod = GalaxyScreen.instance.shipInfoWindow.background.percentageOfInitial;
						}
						if (GalaxyScreen.instance.shipInfoWindow.isOpening)
						{
							alphaMod = GalaxyScreen.instance.shipInfoWindow.background.percentageOfInitial;
						}
						if (GalaxyScreen.instance.shipInfoWindow.isClosing)
						{
							alphaMod = GalaxyScreen.instance.shipInfoWindow.background.percentageOfInitial;
						}
					}
					
					transitionThroughSquared *= alphaMod;
					
					Color alphaWhite = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, transitionThroughSquared));
					// The red variant halves green and blue; it marks prices that cannot be
					// afforded.
					Color alphaRed = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, transitionThroughSquared));
					Color alphauiColour = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, transitionThroughSquared));

					int ten = (int)(10 * Shared.uiScale);
					// x is the middle of the span from the window's left edge to the screen's
					// right edge, plus ten scaled pixels. With X 1340 and width 1920 that is 1630
					// + 10. The panel is centred on it with the header's width.
					int x = (finalBounds.X + (((GameOptions.screenWidth) - finalBounds.X) / 2)) + ten;

					// The panel starts 1.75 header heights below the window top, and its height is
					// half the window minus two header heights.
					modulePanelMask.bounds = new Rectangle(x - header.bounds.Width / 2, finalBounds.Y + (int)(header.bounds.Height * 1.75f), header.bounds.Width, finalBounds.Height / 2 - (int)(header.bounds.Height * 2));

					buildQueueTabButton.Move(modulePanelMask.bounds.X, modulePanelMask.bounds.Top - header.bounds.Height);
					bool hasCP = false;
					int numCommandPointsAvailable = Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed;
					// The tab label looks only at the front of the queue. If that ship fits the
					// free command points, the label reads plain. An empty queue reads Empty, and
					// any other case reads Paused.
					if (ShipYardScreen.instance.shipyard.buildQueue.Count > 0)
					{
						if (numCommandPointsAvailable >= ShipYardScreen.instance.shipyard.buildQueue[0].commandPoints)
							hasCP = true;
					}
					if (hasCP)
						buildQueueTabButton.AddText(14, true,"Build Queue", alphaWhite,alphaWhite, true);
					else if (ShipYardScreen.instance.shipyard.buildQueue.Count == 0)
						buildQueueTabButton.AddText(14, true,"Build Queue (Empty)", alphaWhite,alphaWhite, true);
					else
						buildQueueTabButton.AddText(14, true,"Build Queue (Paused)", alphaWhite,alphaWhite, true);

						// draw menus routines here
					if (activated)
					{
						confirmDeleteShipDesign.Update();
						
						base.Draw(white, uiColour);
					}

					refitShipTabButton.Move(buildQueueTabButton.bounds.Right, modulePanelMask.bounds.Top - header.bounds.Height);
					refitShipTabButton.AddText(14, true,"Refit Ships", alphaWhite,alphaWhite, true);
					if (activated && transitionThroughSquared > 0)
					{
						buildQueueTabButton.hasMouseover = true;
						refitShipTabButton.hasMouseover = true;
						buildQueueTabButton.Draw(alphaWhite, alphauiColour,0);
						refitShipTabButton.Draw(alphaWhite, alphauiColour,0);
						if (refitTabActivated)
						{
							ScreenManager.AddHighlight(refitShipTabButton, Shared.blue, 1, false);
						}
						else
						{
							ScreenManager.RemoveHighlight(refitShipTabButton, 1, false);
						}

						if (!refitTabActivated)
						{
							ScreenManager.AddHighlight(buildQueueTabButton, Shared.blue, 1, false);
						}
						else
						{
							ScreenManager.RemoveHighlight(buildQueueTabButton, 1, false);
						}

						// The dialog is drawn here under the grid and again after the grid,
						// outside the stencil.
						confirmDeleteShipDesign.Draw();

						// The stencil mask must be written before the panel and grid, which are
						// drawn against it.
						DrawPanelMask();
						
						modulePanelMask.Draw(alphaWhite, alphauiColour, 0);

						ColouredUIElement.ResetScrollbar();
					
						// Hover state is cleared before the tab routine runs, so only the slot
						// under the cursor this frame stays set for HandleInput.
						deleteOver = -1;

						shipRefitOver = -1;
						shipOver = -1;

						shipOverRefitMoney = 0;
						shipOverRefitMetal = 0;
						shipOverRefitNewDesign = null;


						if (refitTabActivated)
						{
							
						if (refitList != null)
						{
							DrawRefitSelector(transitionThroughSquared, alphaWhite, alphaRed, alphauiColour, ten);													
						}
						else
						{
							DrawRefitTab(transitionThroughSquared, alphaWhite, alphaRed, alphauiColour, ten);
						}

						}
						else
						{
							DrawBuildQueue(transitionThroughSquared, alphaWhite, alphaRed, alphauiColour, ten);							
						}

						// Ends the stencilled batch and starts a plain alpha-blend batch, so the
						// dialog drawn here lies over the grid and is not cut to the panel.
						SpriteBatchXNA.End();

						SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
						confirmDeleteShipDesign.Draw();
					}
				}
			}
		}

		/// <summary>
		/// Lists the ships of the shipyard owner's fleet parked at the shipyard's star. When
		/// several fleets match, the last one in Level.fleets wins; with none, the method returns
		/// before drawing anything. Drawing runs in three passes over the same slot layout: buttons
		/// and hover first, then ship models with the sprite batch ended, then names in a
		/// stencilled batch.
		/// </summary>
		private void DrawRefitTab(float alpha, Color alphaWhite, Color alphaRed, Color alphauiColour, int ten)
		{
			List<Vector2> modelPos = new List<Vector2>();

			Star star = Level.galaxy.stars[ShipYardScreen.instance.shipyard.starNumber];
			Fleet starFleet = null;
			for (int i = 0; i < Level.fleets.Count; i++)
			{
				if ((!Level.fleets[i].moving) && (Level.fleets[i].startStar == ShipYardScreen.instance.shipyard.starNumber))
				{
					if (Level.fleets[i].owner == ShipYardScreen.instance.shipyard.owner)
					{
						starFleet = Level.fleets[i];
					}
				}
			}
			if (starFleet == null)
				return;

			for (int i = 0; i < starFleet.ships.Count; i++)
			{
				shipButton.parent = modulePanelMask;
				// Slot i sits in column i % 3 and row i / 3; i = 4 is column 1, row 1. Each step
				// is the button size plus ten scaled pixels.
				shipButton.Move(
					(((modulePanelMask.bounds.X + ten) + (shipButton.bounds.Width + ten) * (i % 3))),
					(((modulePanelMask.bounds.Top + ten) + (shipButton.bounds.Height + ten) * (i / 3))));

				// Rows are shifted up by the scrollbar offset; the stencil hides slots that scroll
				// out of the panel.
				shipButton.MoveBy(0,-scrollbar.moduleListScrollOffset);
				shipButton.Draw(alphaWhite, alphauiColour, 1, i);

					if (shipButton.Contains(MouseHandler.x, MouseHandler.y))
					{
						shipRefitOver = i;
						shipRefitOverFleet = starFleet;
					}
				// The model centre sits an eighth of the button height above the button's middle,
				// leaving room for the name below.
				modelPos.Add(new Vector2(shipButton.bounds.Center.X, shipButton.bounds.Center.Y - (shipButton.bounds.Height / 8)));
							
			}
			scrollbar.Draw(alphaWhite);

			// The sprite batch is ended so the ship models can be drawn, then reopened in the
			// stencil state for the text.
			SpriteBatchXNA.End();

			for (int i = 0; i < starFleet.ships.Count; i++)
			{
									starFleet.ships[i].Draw2D(Shared.cameraGalaxy, modelPos[i], new Vector3(30 + Shared.bounce * 60, 0, 0), 0.025f, alpha, i);
			}

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
			for (int i = 0; i < starFleet.ships.Count; i++)
			{
				shipButton.parent = modulePanelMask;
				shipButton.Move(
					(((modulePanelMask.bounds.X + ten) + (shipButton.bounds.Width + ten) * (i % 3))),
					(((modulePanelMask.bounds.Top + ten) + (shipButton.bounds.Height + ten) * (i / 3))));

				shipButton.MoveBy(0,-scrollbar.moduleListScrollOffset);
		
				// The hovered slot prefixes its name with "Refit" as the click prompt.
				if (shipButton.Contains(MouseHandler.x, MouseHandler.y))
				{
					Rectangle box2 = new Rectangle(shipButton.bounds.X + shipButton.bounds.Width / 6, shipButton.bounds.Center.Y, ((shipButton.bounds.Width) - (shipButton.bounds.Width / 3)), (shipButton.bounds.Height / 2));
					Shared.DrawTextInBox(12, true, ("Refit " + starFleet.ships[i].name).ToUpperInvariant(), box2, alphaWhite, Shared.CentreAxis.bothAxes, true);

				}
				else
				{
					Rectangle box2 = new Rectangle(shipButton.bounds.X + shipButton.bounds.Width / 6, shipButton.bounds.Center.Y, ((shipButton.bounds.Width) - (shipButton.bounds.Width / 3)), (shipButton.bounds.Height / 2));
					Shared.DrawTextInBox(12, true, (starFleet.ships[i].name).ToUpperInvariant(), box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
					
				}
				
			}


		}

		/// <summary>
		/// Shows each design in refitList with its price for refitting refittingShip: the new
		/// design's cost minus half the old design's cost, floored at zero, separately for money
		/// and metal. Example: a new money cost of 400 and an old one of 300 give 400 − 150 = 250,
		/// while an old cost of 900 gives 0. The first pass stores the hovered design and its price
		/// for ClickRefitSelector.
		/// </summary>
		private void DrawRefitSelector(float alpha, Color alphaWhite, Color alphaRed, Color alphauiColour, int ten)
		{
			bool hasEnoughMoney = false;
			List<Vector2> modelPos = new List<Vector2>();

			for (int i = 0; i < refitList.Count; i++)
			{
				Ship refit = refitList[i];
				Ship refitfrom = refittingShip;

				shipButton.parent = modulePanelMask;
				shipButton.Move(
					(((modulePanelMask.bounds.X + ten) + (shipButton.bounds.Width + ten) * (i % 3))),
					(((modulePanelMask.bounds.Top + ten) + (shipButton.bounds.Height + ten) * (i / 3))));
				
				shipButton.MoveBy(0,-scrollbar.moduleListScrollOffset);
				shipButton.Draw(alphaWhite, alphauiColour, 1, i);

				
					if (shipButton.Contains(MouseHandler.x, MouseHandler.y))
					{
						int buildCost = refit.shipDesign.moneyCost;
						int metallevel = refit.shipDesign.metalCost;

						int shipValueMoney = refitfrom.shipDesign.moneyCost / 2;
						int shipValueMetal = refitfrom.shipDesign.metalCost / 2;

						shipOverRefitMoney = Math.Max(buildCost - shipValueMoney, 0);
						shipOverRefitMetal = Math.Max(metallevel - shipValueMetal, 0);
						if (Level.races[Level.myRace].spaceMoney >= shipOverRefitMoney)
						{
							hasEnoughMoney = true;
						}
						shipOverRefitNewDesign = refit;
					}
				modelPos.Add(new Vector2(shipButton.bounds.Center.X, shipButton.bounds.Center.Y - (shipButton.bounds.Height / 8)));
			}
			scrollbar.Draw(alphaWhite);
			SpriteBatchXNA.End();


			for (int i = 0; i < refitList.Count; i++)
			{
				refitList[i].Draw2D(Shared.cameraGalaxy, modelPos[i], new Vector3(30 + Shared.bounce * 60, 0, 0), 0.025f, alpha, i);
			}

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
			for (int i = 0; i < refitList.Count; i++)
			{
				Ship refit = refitList[i];
				Ship refitfrom = refittingShip;
				
				
				// Here shipValueMoney is the new design's cost and buildCost is half the old
				// design's cost; the formula matches the hover pass, repeated per slot so every
				// slot shows its own price.
				int shipValueMoney = refit.shipDesign.moneyCost;
				int shipValueMetal = refit.shipDesign.metalCost;
				
				int buildCost = refitfrom.shipDesign.moneyCost / 2;
				int metallevel = refitfrom.shipDesign.metalCost / 2;

				int totalcost = Math.Max(shipValueMoney - buildCost, 0);
				int totalcostMetal = Math.Max(shipValueMetal - metallevel, 0);
				
				shipButton.Move(
					(((modulePanelMask.bounds.X + ten) + (shipButton.bounds.Width + ten) * (i % 3))),
					(((modulePanelMask.bounds.Top + ten) + (shipButton.bounds.Height + ten) * (i / 3))));
				shipButton.MoveBy(0,-scrollbar.moduleListScrollOffset);
				
				buildButton.Move(shipButton.bounds.Left, shipButton.bounds.Bottom);
				buildButton.MoveBy(0, -buildButton.bounds.Height);
				
				// Comparing by reference picks the slot whose design the first pass stored as
				// hovered.
				if (shipOverRefitNewDesign == refit)
				{
					Rectangle box2 = new Rectangle(shipButton.bounds.X + shipButton.bounds.Width / 6, shipButton.bounds.Y, ((shipButton.bounds.Width) - (shipButton.bounds.Width / 3)), (shipButton.bounds.Height));
					Shared.DrawTextInBox(14, true, ("Refit to " + refit.name), box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					Rectangle box2 = new Rectangle(shipButton.bounds.X + shipButton.bounds.Width / 6, shipButton.bounds.Y, ((shipButton.bounds.Width) - (shipButton.bounds.Width / 3)), (shipButton.bounds.Height));
					Shared.DrawTextInBox(14, true, (refit.name), box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
				}
				
				string strCostinMetal = "" + totalcostMetal;
				string strCostinBC = "" + totalcost;
				// Values of 1000 or more are shown in thousands with two decimals, rounded up to
				// the next ten: 12345 becomes 1235 tens, shown as "12.35k".
				if (totalcost >= 1000)
				{
					strCostinBC = "" + ((int)Math.Ceiling(totalcost / 10.0) / 100) + "." + ((int)Math.Ceiling(totalcost / 10.0) % 100).ToString("00") + "k";
		}
				if (totalcostMetal >= 1000)
				{
					strCostinMetal = "" + ((int)Math.Ceiling(totalcostMetal / 10.0) / 100) + "." + ((int)Math.Ceiling(totalcostMetal / 10.0) % 100).ToString("00") + "k";
		}
				int s2 = (int)(24 * Shared.uiScale);
				int outer2 = (int)(24 * Shared.uiScale);
				// The metal price sits at the left of the bottom strip and the money price starts
				// from its centre.
				Rectangle mIconPosForStandard2 = new Rectangle(buildButton.bounds.Left + s2 / 2, shipButton.bounds.Bottom - ten*3, s2, outer2);
				SpriteBatchXNA.Draw(metalicon,mIconPosForStandard2 , alphaWhite);
				Shared.DrawTextInBox(10, true, strCostinMetal, new Rectangle(mIconPosForStandard2.Right, mIconPosForStandard2.Top, s2* 6, mIconPosForStandard2.Height), alphaWhite, Shared.CentreAxis.yAxis, true);
				
				Color moneycolour = alphaWhite;
				Color alphaMod = alphaWhite;
				int s = (int)(24 * Shared.uiScale);
				int outer = (int)(24 * Shared.uiScale);
				Rectangle mIconPosForStandard = new Rectangle(buildButton.bounds.Center.X + s / 2, shipButton.bounds.Bottom - ten*3, s, outer);
				SpriteBatchXNA.Draw(moneyicon, mIconPosForStandard, alphaWhite);

				Shared.DrawTextInBox(10, true, strCostinBC,new Rectangle(mIconPosForStandard.Right, mIconPosForStandard.Top, s* 6, mIconPosForStandard.Height), moneycolour, Shared.CentreAxis.yAxis, true);
			}
		}

		/// <summary>
		/// Draws each queued ship with its delete button and a progress strip filled by metal
		/// gathered over total cost. The hovered slot shows the rush price, worked out as in
		/// ClickShipButton, and a status: not enough command points, rush build, or can't afford in
		/// red. Other slots show metal as gathered / total.
		/// </summary>
		private void DrawBuildQueue(float alpha, Color alphaWhite, Color alphaRed, Color alphauiColour, int ten)
		{
			int totalcost = 0;
			bool hasEnoughMoney = false;
			List<Vector2> modelPos = new List<Vector2>();
			
			for (int i = 0; i < ShipYardScreen.instance.shipyard.buildQueue.Count; i++)
			{
				shipButton.parent = modulePanelMask;
				shipButton.Move(
					(((modulePanelMask.bounds.X + ten) + (shipButton.bounds.Width + ten) * (i % 3))),
				(((modulePanelMask.bounds.Top + ten) + (shipButton.bounds.Height + ten) * (i / 3))));
				
				shipButton.MoveBy(0,-scrollbar.moduleListScrollOffset);
				shipButton.Draw(alphaWhite, alphauiColour, 1, i);
				
				
				// totalcost and hasEnoughMoney are set only for the hovered slot and are later
				// read only for that slot, through shipOver == i.
				if (shipButton.Contains(MouseHandler.x, MouseHandler.y))
				{
					float moneyCostPercentile = 1;
					if (Level.races[Level.myRace].blackMarket)
						moneyCostPercentile = 0.75f;

					totalcost = (int)((ShipYardScreen.instance.shipyard.buildQueueCost[i] - ShipYardScreen.instance.shipyard.buildQueueMetal[i]) * moneyCostPercentile);
					if (Level.races[Level.myRace].spaceMoney >= totalcost)
					{
						hasEnoughMoney = true;
					}
					shipOver = i;
				}
				modelPos.Add(new Vector2(shipButton.bounds.Center.X, shipButton.bounds.Center.Y - (shipButton.bounds.Height / 8)));
			}
			scrollbar.Draw(alphaWhite);


			SpriteBatchXNA.End();

			for (int i = 0; i < ShipYardScreen.instance.shipyard.buildQueue.Count; i++)
			{
				ShipYardScreen.instance.shipyard.buildQueue[i].Draw2D(Shared.cameraGalaxy, modelPos[i], new Vector3(30 + Shared.bounce * 60, 0, 0), 0.025f, alpha, i);
			}

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
			for (int i = 0; i < ShipYardScreen.instance.shipyard.buildQueue.Count; i++)
			{
				shipButton.Move(
					(((modulePanelMask.bounds.X + ten) + (shipButton.bounds.Width + ten) * (i % 3))),
					(((modulePanelMask.bounds.Top + ten) + (shipButton.bounds.Height + ten) * (i / 3))));
				shipButton.MoveBy(0,-scrollbar.moduleListScrollOffset);

				ModularShip shipDesign = ShipYardScreen.instance.shipyard.buildQueue[i].GetDesign();
				int moneyCost = shipDesign.moneyCost;
				int metalCost = shipDesign.metalCost;

				// Fraction built: 150 metal of 600 gives 0.25.
				float progress = (float)ShipYardScreen.instance.shipyard.buildQueueMetal[i] / (float)ShipYardScreen.instance.shipyard.buildQueueCost[i];
				
				deleteButton.Move(shipButton.bounds.Right - deleteButton.bounds.Width, shipButton.bounds.Top);
				
				buildButton.Move(shipButton.bounds.Left, shipButton.bounds.Bottom);
				buildButton.MoveBy(0, -buildButton.bounds.Height);

				deleteButton.Draw(alphaWhite, alphauiColour, 1, i);
				if (deleteButton.Contains(MouseHandler.x, MouseHandler.y))
				{
					deleteOver = i;
				}

				//Progress
				Rectangle pmask = new Rectangle(0, 0, (int)(buildButton.whiteImage.Width * progress), buildButton.whiteImage.Height);
				// The source rectangle crops the unscaled image to the progress fraction, while
				// the destination scales that width by uiScale, so the fill grows from the left. A
				// 200-pixel image at 0.25 uses 50 source pixels.
				Rectangle progressDisplayRect = new Rectangle(buildButton.bounds.X, buildButton.bounds.Y, (int)(buildButton.whiteImage.Width*Shared.uiScale * progress), (int)(buildButton.whiteImage.Height*Shared.uiScale));
				
				// The full strip is drawn first, then the fill tinted blue at the window opacity.
				SpriteBatchXNA.Draw(buildButton.mouseoverImage, buildButton.bounds, alphaWhite);
				Vector4 highlightColour = Shared.blue.ToVector4();
				highlightColour.W = highlightColour.W * alpha;
				SpriteBatchXNA.Draw(buildButton.mouseoverImage, progressDisplayRect, pmask, new Color(highlightColour));

				deleteButton.Draw(alpha, 0);

				string buildShipName = ShipYardScreen.instance.shipyard.buildQueue[i].GetName();

				
				bool hasCP = (Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed >= ShipYardScreen.instance.shipyard.buildQueue[i].commandPoints);

				if (shipOver == i)
				{
					Shared.DrawText(10, true, buildShipName.ToUpperInvariant(), new Vector2(shipButton.bounds.Center.X, shipButton.bounds.Bottom - shipButton.bounds.Height / 5 * 2), alphaWhite, Shared.CentreAxis.bothAxes);
					
					// The command-point check comes before the money check, so a slot short of
					// both shows only the command-point warning.
					if (!hasCP)
					{
						Shared.DrawText(10, true, "[NOT ENOUGH CP]", new Vector2(shipButton.bounds.Center.X, (int)(shipButton.bounds.Bottom - shipButton.bounds.Height / 5 * 1.35f)), alphaWhite, Shared.CentreAxis.bothAxes);
						Shared.DrawTextInBox(10, true, totalcost + " BC", buildButton.bounds, alphaWhite, Shared.CentreAxis.bothAxes, true);
						
						SpriteBatchXNA.Draw(moneyicon, new Rectangle(buildButton.bounds.Right - ten*3, buildButton.bounds.Y + ten/3, ten*2, ten*2), alphaWhite);
					}
					else if (hasEnoughMoney)
					{
						Shared.DrawText(10, true, "[RUSH BUILD]", new Vector2(shipButton.bounds.Center.X, (int)(shipButton.bounds.Bottom - shipButton.bounds.Height / 5 * 1.35f)), alphaWhite, Shared.CentreAxis.bothAxes);
						Shared.DrawTextInBox(10, true, totalcost + " BC", buildButton.bounds, alphaWhite, Shared.CentreAxis.bothAxes, true);
						
						SpriteBatchXNA.Draw(moneyicon, new Rectangle(buildButton.bounds.Right - ten*3, buildButton.bounds.Y + ten/3, ten*2, ten*2), alphaWhite);
					}
					else if (!hasEnoughMoney)
					{
						Shared.DrawText(10, true, "[CAN'T AFFORD]", new Vector2(shipButton.bounds.Center.X, (int)(shipButton.bounds.Bottom - shipButton.bounds.Height / 5 * 1.35f)), alphaRed, Shared.CentreAxis.bothAxes);
						Shared.DrawTextInBox(10, true, totalcost + " BC", buildButton.bounds, alphaRed, Shared.CentreAxis.bothAxes, true);
						
						SpriteBatchXNA.Draw(moneyicon, new Rectangle(buildButton.bounds.Right - ten*3, buildButton.bounds.Y + ten/3, ten*2, ten*2), alphaRed);
					}
				}
				else
				{
					Shared.DrawText(10, true, buildShipName.ToUpperInvariant(), new Vector2(shipButton.bounds.Center.X, shipButton.bounds.Bottom - shipButton.bounds.Height / 5 * 2), alphaWhite, Shared.CentreAxis.bothAxes);
					
					SpriteBatchXNA.Draw(metalicon, new Rectangle(buildButton.bounds.Right - ten*3, buildButton.bounds.Y + ten/3, ten*2, ten*2), alphaWhite);
					Shared.DrawTextInBox(10, true, ShipYardScreen.instance.shipyard.buildQueueMetal[i] + " / " + ShipYardScreen.instance.shipyard.buildQueueCost[i], buildButton.bounds, alphaWhite, Shared.CentreAxis.bothAxes, true);
				}
			}
		}

		/// <summary>
		/// Ends the current batch, clears the stencil buffer, and draws the panel's white image in
		/// the mask-drawing state with the alpha-test effect. It then leaves a batch open in the
		/// stencil-use state, so the grid routines draw against that mask.
		/// </summary>
		private void DrawPanelMask()
		{
			SpriteBatchXNA.End();

			Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

			SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);

			SpriteBatchXNA.End();

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
		}

		/// <summary>
		/// Replays the window animation and clears the closing flag. Unlike Activate, it keeps the
		/// current tab, refit list and selection.
		/// </summary>
		internal void Reactivate()
		{
			AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
			closing = false;
		}
	}
}
