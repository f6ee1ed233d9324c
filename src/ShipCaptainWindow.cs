/*
 * Lists the player's ship captains in a scrollable panel clipped by a stencil mask, one card per
 * captain with portrait, bonuses, salary, level and assigned ship. RefreshPlanetList must run
 * before HandleInput or Draw. It takes the race's captain list, builds a dismiss button, an info
 * button and a checkbox for each captain, and finds each captain's ship in the fleets or in a
 * shipyard build queue, keeping all these lists index-aligned with leaders. HandleInput maps
 * clicks on those elements to a confirmation popup, a report popup or a checkbox toggle. Draw lays
 * out the cards inside a mask copied from the fleet menu's first panel, then draws 3D ship
 * previews after ending the sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
	public class ShipCaptainWindow : Window
	{
		/// <summary>
		/// The race's own shipCaptains list object, not a copy; every per-captain list below is
		/// indexed the same way.
		/// </summary>
		public List<ShipCaptain> leaders;

		private ColouredUIElement modulePanelMask;

		private Texture2D moneyicon;

		private Texture2D metalicon;

		private Texture2D squareBackground;

		private Texture2D softLine;

		private Texture2D popicon;

		private Texture2D foodicon;

		private Texture2D coalicon;

		private Texture2D energyicon;

		private Texture2D researchicon;

		private ColouredUIElement header;
		private ColouredUIElement tinyButton;
		/// <summary>
		/// Element i belongs to leaders[i]; all three lists are rebuilt on each refresh.
		/// </summary>
		public List<ColouredUIElement> leaderDismiss;
		public List<ColouredUIElement> leaderInfo;
		public List<ColouredUIElement> leaderAuto;
		public ColouredUIElement smallTab;
		public ColouredUIElement mediumTab;
		public ColouredUIElement square;
		/// <summary>
		/// assignments[i] is captain i's ship or null; assignmentsRefitting[i] is true when that
		/// ship was found in a shipyard build queue.
		/// </summary>
		private List<Ship> assignments;
		private List<bool> assignmentsRefitting;

		public ShipCaptainWindow.ShipCaptainOrdering order;

		private Texture2D planetIconFuzzy;

		private Texture2D planetIconNone;

		/// <summary>
		/// Element under the cursor for tooltip purposes, paired with the milliseconds left before
		/// its tooltip is due.
		/// </summary>
		private ColouredUIElement tooltipOver;

		private int tooltipTimer;

		public Scrollbar scrollbar;

		/// <summary>
		/// Loads all textures up front through Shared.Content, building each path from
		/// GameOptions.UIName, and creates the shared layout elements that Draw repositions for
		/// every card.
		/// </summary>
		public ShipCaptainWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("ShipDesign", topLeftX, topLeftY, width, height)
		{
			tooltipTimer = 0;
			this.background = new ColouredUIElement("", "\\Windows\\ShipDesign", "", topLeftX, topLeftY);
			this.modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);
			// The scrollbar is bound to the mask element, whose bounds are set from the fleet menu
			// panel later, in RefreshPlanetList and in Draw.
			this.scrollbar = new Scrollbar(this.modulePanelMask, 0, Scrollbar.ScrollbarType.RightBlock);
			this.softLine = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\softline.png");
			this.metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
			this.moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");
			this.popicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\populationicon.png");
			this.foodicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\foodicon.png");
			this.coalicon = Shared.Content.Load<Texture2D>("UIimages"+"\\"+GameOptions.UIName+"\\"+"coalicon.png");
			this.energyicon = Shared.Content.Load<Texture2D>("UIimages"+"\\"+GameOptions.UIName+"\\"+"powericonon.png");
			this.researchicon = Shared.Content.Load<Texture2D>("UIimages"+"\\"+GameOptions.UIName+"\\researchicon.png");
			this.smallTab = new ColouredUIElement("", "PlanetScreen\\PlanetScreen Small Tab", "", 0, 0);
			this.mediumTab = new ColouredUIElement("", "PlanetScreen\\PlanetScreen Medium Tab", "", 0, 0);
			this.square = new ColouredUIElement("PlanetScreen\\Territory Icon", 0, 0);
			this.squareBackground = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");
			this.tinyButton = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);
			this.planetIconFuzzy = Shared.Content.Load<Texture2D>("PlanetMaps\\SmallPreviews\\fuzzy.png");
			this.planetIconNone = Shared.Content.Load<Texture2D>("UIimages\\"+GameOptions.UIName+"\\PlanetScreen\\Medium Territory Icon White.png");
			this.header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
		}

		/// <summary>
		/// Rebuilds all per-captain state from Level. Because leaders is the race's live list, call
		/// this again whenever that list changes; HandleInput and Draw index the button and
		/// assignment lists by captain position.
		/// </summary>
		public void RefreshPlanetList()
		{
			this.leaders = Level.races[Level.myRace].shipCaptains;
			this.leaderDismiss = new List<ColouredUIElement>();
			this.leaderInfo = new List<ColouredUIElement>();
			this.leaderAuto = new List<ColouredUIElement>();
			int margin;
			for (int l = 0; l < leaders.Count; l++)
			{
				this.leaderDismiss.Add(new ColouredUIElement("RadialMenus\\No Button", 0, 0));
				this.leaderInfo.Add(new ColouredUIElement("RadialMenus\\Info Button", 0, 0));
				this.leaderAuto.Add(new ColouredUIElement("Checkbox", 0, 0));
				this.leaderAuto[this.leaderAuto.Count - 1].mouseoverOnActivatedAndMouseover = true;
			}
			this.assignments = new List<Ship>();
			this.assignmentsRefitting = new List<bool>();
			// Fleets are scanned first, then shipyard queues, and a later match overwrites an
			// earlier one. For example, a captain named on fleet ship A and on queued ship B ends
			// with assignments = B and refitting = true.
			for (int m = 0; m < leaders.Count; m++)
			{
				this.assignments.Add(null);
				this.assignmentsRefitting.Add(false);
				for (int i = 0; i < Level.fleets.Count; i++)
				{
					for (int j = 0; j < Level.fleets[i].ships.Count; j++)
					{
						if (Level.fleets[i].ships[j].captain == leaders[m])
						{
							this.assignments[m] = Level.fleets[i].ships[j];
							this.assignmentsRefitting[m] = false;
						}
					}
				}
				for (int k = 0; k < Level.galaxy.stars.Count; k++)
				{
					// Stars with no shipyard array, or with no shipyard for this race, are
					// skipped.
					if (Level.galaxy.stars[k].shipyardReference != null && Level.galaxy.stars[k].shipyardReference[Level.myRace]!=null)
					{
						Shipyard sy = Level.galaxy.stars[k].shipyardReference[Level.myRace];
						for (int l = 0; l < sy.buildQueue.Count; l++)
						{
							if (sy.buildQueue[l].captain == leaders[m])
							{
								this.assignments[m] = sy.buildQueue[l];
								this.assignmentsRefitting[m] = true;
							}
						}
					}
				}
			}
			margin = (int)(10f * Shared.uiScale);
			// The mask takes the fleet menu's first panel rectangle; the scrollbar is rebuilt
			// after that, so it works from the new bounds.
			this.modulePanelMask.bounds = new Rectangle(MainUI.fleetMenu.panels[0].bounds.X, MainUI.fleetMenu.panels[0].bounds.Y, MainUI.fleetMenu.panels[0].bounds.Width, MainUI.fleetMenu.panels[0].bounds.Height);
			this.scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
		}

		/// <summary>
		/// Sizes the window to the background image times uiScale and places it 16 scaled pixels
		/// right of the research menu and 20% down the screen (216 on a 1080-pixel screen).
		/// Original, final and current bounds start equal before the opening animation.
		/// </summary>
		public void Activate()
		{
			int width = (int)(background.whiteImage.Width * Shared.uiScale);
			int height = (int)(background.whiteImage.Height * Shared.uiScale);
			this.bounds = new Rectangle(MainUI.researchMenu.bounds.Right + (int)(16 * Shared.uiScale), (int)(GameOptions.screenHeight * 0.2f), width, height);
			this.originalBounds = this.bounds;
			this.finalBounds = this.bounds;
			AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
			this.activated = true;
		}

		/// <summary>
		/// Reads mouse state itself rather than taking it as arguments. It returns 0 without acting
		/// while the ship info window is drawn, unless frommenu is true, and whenever the cursor is
		/// outside the mask panel; otherwise it returns the base window's result.
		/// </summary>
		public int HandleInput(bool frommenu)
		{
			bool click = MouseHandler.IsButtonPressed(MouseButton.LEFT);
			bool leftmousedown = MouseHandler.IsButtonHeld(MouseButton.LEFT);
			bool clickRelease = MouseHandler.IsButtonReleased(MouseButton.LEFT);
			bool rightclick = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
			bool rightmousedown = MouseHandler.IsButtonHeld(MouseButton.RIGHT);
			int x = MouseHandler.GetMouseX();
			int xdif = MouseHandler.GetMouseXDelta();
			int y = MouseHandler.GetMouseY();
			int ydif = MouseHandler.GetMouseYDelta();
			int scrollDelta = MouseHandler.GetMouseScrollDelta();
			if (GalaxyScreen.instance.shipInfoWindow.shouldDraw && !frommenu)
			{
				return 0;
			}
			if (this.bounds.Contains(x, y) && (click || leftmousedown || rightclick || rightmousedown))
			{
				Shared.interactedWithMenu = true;
			}
			if (this.bounds.Contains(x, y))
			{
				Shared.interactedWithMenu = true;
			}
			// The cards are only visible through the stencil mask, so clicks inside the window but
			// outside the mask are ignored.
			if (!this.modulePanelMask.Contains(x, y))
			{
				return 0;
			}
			else
			{
				// Passes this frame's elapsed milliseconds to drive the tooltip countdown.
				this.HandleTooltips(x, y, click, Shared.time.ElapsedGameTime.Milliseconds);
				// Info and dismiss bounds come from the most recent Draw; the checkboxes are never
				// moved in this class, so they keep the position they were created at.
				for (int i = 0; i < this.leaderDismiss.Count; i++)
				{
					if (this.leaderDismiss[i].Contains(x, y) && click)
					{
						Sound.Play("button clicked");
						Shared.interactedWithMenu = true;
						// Dismissal is not done here; it only queues a ShipCaptainDismiss
						// confirmation popup with the captain attached.
						MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainDismiss);
						string str = "Really Dismiss " + this.leaders[i].name + "?!";
						popupInfo.AddTitle(str, 16, true);
						popupInfo.AddShipCaptain(this.leaders[i], false, false, true);
						MainUI.AddPopupToOpenedQueue(popupInfo);
					}
					if (this.leaderInfo[i].Contains(x, y) && click)
					{
						Sound.Play("button clicked");
						Shared.interactedWithMenu = true;
						// The report reuses the ShipCaptainOffer popup type, passing different
						// flags to AddShipCaptain than the dismiss popup does.
						MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainOffer);
						string str = "Report on " + this.leaders[i].name;
						popupInfo.AddTitle(str, 16, true);
						popupInfo.AddShipCaptain(this.leaders[i], false, true, false);
						MainUI.AddPopupToOpenedQueue(popupInfo);
					}
					if (this.leaderAuto[i].Contains(x, y) && click)
					{
						Sound.Play("button clicked");
						Shared.interactedWithMenu = true;
						this.leaderAuto[i].activated = !this.leaderAuto[i].activated;
					}
				}
				return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
			}
		}

		private void HandleTooltips(int x, int y, bool click, int elapsed)
		{
			bool showTooltipBox = false;
			// Counts down only while an element is recorded and time remains; reaching zero or
			// below sets showTooltipBox.
			if (this.tooltipOver != null && this.tooltipTimer > 0)
			{
				this.tooltipTimer -= elapsed;
				if (this.tooltipTimer <= 0)
				{
					showTooltipBox = true;
				}
			}
			ColouredUIElement previousElement = this.tooltipOver;
			this.tooltipOver = null;
			if (this.tooltipOver == null || this.tooltipOver != previousElement)
			{
				if (MainUI.tooltips.opened)
				{
					MainUI.tooltips.ForceClose();
				}
				this.tooltipTimer = GameOptions.timerTooltipTimer;
			}
		}

		/// <summary>
		/// Closes by animating with the current bounds and setting closing; Reactivate reverses
		/// this by animating again and clearing the flag.
		/// </summary>
		public override void Close(int frames)
		{
			AnimateUsingExistingBounds(frames);
			this.closing = true;
		}

		public override void Animate()
		{
			base.Animate();
		}

		/// <summary>
		/// When justStencillableParts is true, only the base window is drawn. Otherwise alphap
		/// scales the alpha of every colour used; for example, alphap 0.5 on opaque white gives (1,
		/// 1, 1, 0.5).
		/// </summary>
		public void Draw(Color white, Color uiColour, bool justStencillableParts, float alphap)
		{
			if (justStencillableParts)
			{
				base.Draw(white, uiColour);
			}
			else
			{
				float transparencyMultiplier = alphap;
				Color colourForBackground = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, transparencyMultiplier));
				Color colourForBackgroundSelected = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, transparencyMultiplier));
				Color uiColourBrighter = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, transparencyMultiplier));
				Color uiColourDimmed = new Color(0.7f, 0.7f, 0.7f, 0.7f * transparencyMultiplier);
				uiColourBrighter = colourForBackground;
				base.Draw(colourForBackground, uiColourBrighter);
				int menuPadding = (int)(10f * Shared.uiScale);
				// The mask is recopied from the fleet menu panel every frame, so the list follows
				// that panel if it moves or resizes.
				this.modulePanelMask.bounds = new Rectangle(MainUI.fleetMenu.panels[0].bounds.X, MainUI.fleetMenu.panels[0].bounds.Y, MainUI.fleetMenu.panels[0].bounds.Width, MainUI.fleetMenu.panels[0].bounds.Height);
				// Stencil sequence: end the open batch, clear the stencil to 0, draw the mask
				// shape in StencilMaskDraw state, then reopen in StencilUseAlphaBlend so the cards
				// drawn next are clipped to that shape.
				SpriteBatchXNA.End();
				Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
				SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
				// Panels shorter than 60% of the screen (648 pixels on a 1080 screen) use the
				// mask's own image as the stencil shape; taller ones use the plain panel
				// background texture.
				if (this.modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
				{
					SpriteBatchXNA.Draw(this.modulePanelMask.whiteImage, this.modulePanelMask.bounds, colourForBackground);
				}
				else
				{
					SpriteBatchXNA.Draw(this.squareBackground, this.modulePanelMask.bounds, colourForBackground);
				}
				SpriteBatchXNA.End();
				SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
				List<Vector2> positionsOfShipsToRender = new List<Vector2>();
				int yoffset = (int)(Shared.uiScale * 38);
				if (this.activated)
				{
					ColouredUIElement.ResetScrollbar();
					int thispos2 = this.modulePanelMask.bounds.X;
					// Cards start at the panel top, shifted up by the scroll offset; each card
					// then adds its own height to thispos.
					int thispos = this.modulePanelMask.bounds.Y - this.scrollbar.moduleListScrollOffset;
					for (int p = 0; p < leaders.Count; p++)
					{
						// Card height is twice the portrait square's height plus six paddings.
						// Once the square is laid out at 60% size, a full height of 100 with
						// padding 10 gives 60 * 2 + 60 = 180.
						Rectangle squareBounds = new Rectangle(thispos2, thispos, this.modulePanelMask.bounds.Width, (int)(square.bounds.Height * 2) + menuPadding * 6);
						SpriteBatchXNA.Draw(this.squareBackground, squareBounds, colourForBackground);
						this.square.mouseoverOnActivated = true;
						// The portrait square is shrunk to 60% of its full size and inset one
						// padding from the card corner.
						this.square.bounds = new Rectangle(0, 0, (int)(square.finalBounds.Width * 0.6f), (int)(square.finalBounds.Height * 0.6f));
						this.square.Move(thispos2 + menuPadding, thispos + menuPadding);
						square.Draw(colourForBackground, colourForBackground, 0);
						SpriteBatchXNA.Draw(leaders[p].Image(), this.square.bounds, colourForBackground);
						Shared.DrawTextInBox(10, true, this.leaders[p].name, new Rectangle(this.square.bounds.X, this.square.bounds.Bottom - this.square.bounds.Height / 4, this.square.bounds.Width, this.square.bounds.Height / 4),colourForBackground, Shared.CentreAxis.bothAxes);
						// Info and dismiss buttons are half size, pinned to the portrait's
						// top-left and top-right corners; HandleInput hit-tests these same bounds.
						this.leaderInfo[p].bounds = new Rectangle(this.square.bounds.X, this.square.bounds.Y, (int)(leaderInfo[p].finalBounds.Width*0.5f), (int)(leaderInfo[p].finalBounds.Height*0.5f));
						leaderInfo[p].Draw(colourForBackground, colourForBackground, 0);
						leaderDismiss[p].bounds = new Rectangle(this.square.bounds.Right - (int)(leaderDismiss[p].finalBounds.Width * 0.5f), this.square.bounds.Y, (int)(leaderDismiss[p].finalBounds.Width * 0.5f), (int)(leaderDismiss[p].finalBounds.Height * 0.5f));
						leaderDismiss[p].Draw(colourForBackground, colourForBackground, 0);
						this.mediumTab.mouseoverOnActivated = true;
						this.mediumTab.Move(square.bounds.Right+menuPadding, square.bounds.Y);
						mediumTab.Draw(colourForBackground, colourForBackground, 0);
						Shared.DrawTextInBox(14, true, "Captain Bonuses", this.mediumTab.bounds, colourForBackground, Shared.CentreAxis.bothAxes);
						// One row per stat, each stepping down by the image height plus a quarter
						// padding; statTotal is indexed in parallel with stats.
						for (int i = 0; i < leaders[p].stats.Count; i++)
						{
							ColouredUIElement image = ShipCaptain.StatImages[leaders[p].stats[i]];
							Rectangle imagePos = new Rectangle(this.mediumTab.bounds.X + menuPadding / 2, this.mediumTab.bounds.Bottom + image.bounds.Height/4 - menuPadding/2  + (image.bounds.Height + menuPadding/4) * i, image.bounds.Width, image.bounds.Height);
							SpriteBatchXNA.Draw(image.whiteImage, imagePos, colourForBackground);
							Rectangle y = new Rectangle(imagePos.Right + menuPadding, imagePos.Y, mediumTab.bounds.Width - imagePos.Width - menuPadding, imagePos.Height);
							string text = ShipCaptain.StatText[leaders[p].stats[i]];
							// Puts this captain's total for the stat into the %bonus% placeholder.
							text = text.Replace("%bonus%", "" + leaders[p].statTotal[i]);
							Shared.DrawTextInBox(10, true, text, y, colourForBackground, Shared.CentreAxis.yAxis);
						}
						// The same square is reused as the ship slot, moved three paddings below
						// the portrait and kept at the same size.
						this.square.Move(this.square.bounds.X, this.square.bounds.Bottom + menuPadding * 3);
						if (this.assignments[p] == null)
						{
							Shared.DrawTextInBox(10, true, "Not assigned to a ship", new Rectangle(this.square.bounds.X + this.square.bounds.Width / 8, this.square.bounds.Y + this.square.bounds.Height / 8, this.square.bounds.Width - this.square.bounds.Width / 4, this.square.bounds.Height - this.square.bounds.Height / 4),uiColourDimmed , Shared.CentreAxis.bothAxes);
							// Vector2.Zero marks "no ship", keeping positionsOfShipsToRender
							// index-aligned with leaders and assignments.
							positionsOfShipsToRender.Add(Vector2.Zero);
						}
						else
						{
							if (this.assignmentsRefitting[p])
							{
								Shared.DrawTextInBox(10, true, this.assignments[p].name + " (Refitting)", new Rectangle(this.square.bounds.X + this.square.bounds.Width / 8, this.square.bounds.Bottom - this.square.bounds.Height / 3, this.square.bounds.Width - this.square.bounds.Width / 4, this.square.bounds.Height / 3), colourForBackground, Shared.CentreAxis.bothAxes);
							}
							else
							{
								Shared.DrawTextInBox(10, true, this.assignments[p].name ?? "", new Rectangle(this.square.bounds.X + this.square.bounds.Width / 8, this.square.bounds.Bottom - this.square.bounds.Height / 3, this.square.bounds.Width - this.square.bounds.Width / 4, this.square.bounds.Height / 3), colourForBackground, Shared.CentreAxis.bothAxes);
							}
							// Slot centre where the 3D preview is drawn once the sprite batch has
							// ended.
							positionsOfShipsToRender.Add(new Vector2(this.square.bounds.Center.X, this.square.bounds.Center.Y));
						}
						this.smallTab.mouseoverOnActivated = true;
						// The small tab is drawn twice per card: once for salary at the medium
						// tab's left edge, and once for level, one tab width plus padding to the
						// right.
						this.smallTab.Move(this.mediumTab.bounds.X, this.square.bounds.Bottom - this.smallTab.bounds.Height * 2);
						smallTab.Draw(colourForBackground, colourForBackground, 0);
						Shared.DrawTextInBox(14, true, "Salary", this.smallTab.bounds, colourForBackground, Shared.CentreAxis.bothAxes);
						SpriteBatchXNA.Draw(this.moneyicon, new Rectangle(this.smallTab.bounds.X + menuPadding, this.smallTab.bounds.Bottom + menuPadding / 2, this.smallTab.bounds.Height, this.smallTab.bounds.Height), colourForBackground);
						Shared.DrawTextInBox(16, true, "-" + leaders[p].costPerTurn + " BC", new Rectangle(this.smallTab.bounds.X + this.smallTab.bounds.Height + menuPadding, this.smallTab.bounds.Bottom + menuPadding / 2, this.smallTab.bounds.Width - this.smallTab.bounds.Height - menuPadding, this.smallTab.bounds.Height), colourForBackground, Shared.CentreAxis.bothAxes);
						this.smallTab.Move(this.mediumTab.bounds.X + this.smallTab.bounds.Width + menuPadding, this.square.bounds.Bottom - this.smallTab.bounds.Height * 2);
						smallTab.Draw(colourForBackground, colourForBackground, 0);
						Shared.DrawTextInBox(14, true, "Level " + leaders[p].level, this.smallTab.bounds, colourForBackground, Shared.CentreAxis.bothAxes);
						// Level selects a star-rating texture at index level - 1, so it must be at
						// least 1 and within the texture array.
						SpriteBatchXNA.Draw(PlanetScreen.instance.combatQuadStarRatingsTex[leaders[p].level - 1], new Rectangle(this.smallTab.bounds.X + menuPadding, this.smallTab.bounds.Bottom + menuPadding / 2, this.smallTab.bounds.Height, this.smallTab.bounds.Height), colourForBackground);
						Shared.DrawTextInBox(16, true, leaders[p].xp + " XP", new Rectangle(this.smallTab.bounds.X + this.smallTab.bounds.Height + menuPadding, this.smallTab.bounds.Bottom + menuPadding / 2, this.smallTab.bounds.Width - this.smallTab.bounds.Height - menuPadding, this.smallTab.bounds.Height), colourForBackground, Shared.CentreAxis.bothAxes);
						thispos += squareBounds.Height;
					}
					// Ship previews are drawn with no sprite batch open; the batch is reopened
					// afterwards in DrawAlphaBlend state for the scrollbar.
					SpriteBatchXNA.End();
					for (int j = 0; j < positionsOfShipsToRender.Count; j++)
					{
						if (positionsOfShipsToRender[j] != Vector2.Zero)
						{
							float scale = 0.02f;
							Shared.lensFlarelightpos = new Vector3(Shared.cycle, 0f, 0f);
							// Draws the preview two paddings above the slot centre, with a first
							// rotation component of 30 + 60 * slowPulse, and passes 1/uiScale as
							// the last argument.
							assignments[j].shipDesign.Draw2D(Shared.cameraGalaxy, new Vector2(positionsOfShipsToRender[j].X, positionsOfShipsToRender[j].Y - menuPadding*2), new Vector3(30f + Shared.slowPulse * 60f, 0f, 0f), scale, Ship.ShipState.Alive, transparencyMultiplier, 1, 1f / Shared.uiScale);
						}
					}
					SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
					scrollbar.Draw(colourForBackground);
				}
			}
		}

		/// <summary>
		/// Plays the opening animation from the current bounds again and clears closing, undoing
		/// Close.
		/// </summary>
		internal void Reactivate()
		{
			AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
			this.closing = false;
		}

		public enum ShipCaptainOrdering
		{
			Name,
			Citizens,
			Food,
			Energy,
			Metal,
			NetTax,
			Research,
			Morale
		}
	}
}
