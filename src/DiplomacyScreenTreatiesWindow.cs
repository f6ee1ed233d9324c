/*
 * Builds and draws a scrollable panel on the diplomacy screen that lists the treaties two races
 * already hold and the treaties one can still offer the other. It also turns clicks on a treaty's
 * button into breaking that treaty, declaring war, or adding or removing the treaty in the current
 * offer. Activate fills the lists that Draw and HandleInput read, so it must run first, and
 * Refresh reruns it. Draw clears mouseoverTreaty and DrawTreaty sets it again when the cursor is
 * over a row's button, so HandleInput acts on whatever the last drawn frame found. The offer and
 * the bottom window's offerChanged flag are shared with DiplomacyScreen.instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Predestination
{
	/// <summary>
	/// Side window that holds the treaty list, two confirmation popups and a scrollbar. It keeps
	/// only one set of UI elements and moves and redraws them for every row.
	/// </summary>
	public class DiplomacyScreenTreatiesWindow : Window
	{
		/// <summary>
		/// Clipping region that is aligned to the bottom-left of the window. The list elements take
		/// it as their parent, the scrollbar is built over it, and clicks only count inside it.
		/// </summary>
		private ColouredUIElement modulePanelMask;

		/// <summary>
		/// Single elements that are reused for every row and header, so their positions are only
		/// meaningful while a row is being drawn.
		/// </summary>
		public ColouredUIElement header, button, fatbutton, smallbutton, footer, peaceTreatyButton;

		/// <summary>
		/// Existing treaties come from Level, candidates are built in Activate, and the offered
		/// list holds the candidates that are toggled into the current deal.
		/// </summary>
		public List<Diplomacy.Treaty> treatiesWithOtherRace, availableTreaties, offeredTreaties;

		public bool war;
		/// <summary>
		/// Treaty whose button was under the cursor in the last Draw, or null if there was none.
		/// </summary>
		public Diplomacy.Treaty mouseoverTreaty;

		/// <summary>
		/// The icons start off-screen at (-200, -200) until DrawTreaty moves one of them next to a
		/// row.
		/// </summary>
		public ColouredUIElement treatyTypeBox, treatyTypeBoxheader, treatyBox, allianceIcon, nonaggressionIcon, peaceIcon, researchIcon, warIcon, warIcon2,
			sensorsIcon, tradeIcon, diplomatAdvisor2;

		public int race, otherRace;
		/// <summary>
		/// Set when otherRace is the local player's race. In that case Activate offers no
		/// candidates and the list is indented further.
		/// </summary>
		public bool enemyWindow;
		public bool changedOffer;

		/// <summary>
		/// Origin of the list before scrolling. The constructor stores it and
		/// DrawColouredUIElements reads it.
		/// </summary>
		public int topLeftX, topLeftY;

		public DialogPopup confirmBreakTreaty;
		public DialogPopup confirmWarDeclaration;
		/// <summary>
		/// Treaty picked for breaking when the confirmation popup was opened. It is used once the
		/// popup is confirmed.
		/// </summary>
		public Diplomacy.Treaty breakTreaty;

		/// <summary>
		/// activeBounds is the on-screen slot and inactiveBounds sits just past the right edge of
		/// the screen.
		/// </summary>
		Rectangle activeBounds;
		Rectangle inactiveBounds;

		public Scrollbar scrollbar;

		public DiplomacyScreenTreatiesWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
			: base("DiplomacyOptions", topLeftX, topLeftY, width, height)
		{
			this.topLeftX = topLeftX;
			this.topLeftY = topLeftY;
			// The mask is created at the window's bottom-left corner and then raised by its own
			// height, so its bottom edge lines up with the window bottom.
			modulePanelMask = new ColouredUIElement("", "\\DiplomacyScreen\\panelmask", "", bounds.Left, bounds.Bottom);
			modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);

			scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

			header = new ColouredUIElement("DiplomacyScreen\\Tech Button", 0, 0);
			footer = new ColouredUIElement("DiplomacyScreen\\Info Footer", 0, 0);
			button = new ColouredUIElement("DiplomacyScreen\\Button", 0, 0);
			fatbutton = new ColouredUIElement("DiplomacyScreen\\Fatbutton", 0, 0);
			smallbutton = new ColouredUIElement("DiplomacyScreen\\SmallButton", 0, 0);
			peaceTreatyButton = new ColouredUIElement("DiplomacyScreen\\SmallButton", 0, 0);
			treatyTypeBox = new ColouredUIElement("", "Tax Numberbox", "", 0, 0);
			treatyTypeBoxheader = new ColouredUIElement("", "Tax Number Header", "", 0, 0);

			treatyBox = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);
			allianceIcon = new ColouredUIElement("RadialMenus\\Military Alliance Button", -200, -200);
			nonaggressionIcon = new ColouredUIElement("RadialMenus\\Planet Bomb Button", -200, -200);
			peaceIcon = new ColouredUIElement("RadialMenus\\Planet Enter Button", -200, -200);
			researchIcon = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
			warIcon = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
			sensorsIcon = new ColouredUIElement("RadialMenus\\Planet Scan Button", -200, -200);
			tradeIcon = new ColouredUIElement("RadialMenus\\Map Button Resource", -200, -200);
			warIcon2 = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
			diplomatAdvisor2 = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);

			confirmBreakTreaty = new DialogPopup(true, false, false);
			confirmBreakTreaty.AddTitle("Really Break Treaty?", 16, true);
			confirmBreakTreaty.AddImage(diplomatAdvisor2, false, new Vector2(0.1f, 0.1f));
			confirmBreakTreaty.AddText("If you break this treaty, it may affect your diplomatic standing with the other race and may affect how they treat you in the future. If you get a reputation for breaking treaties, the other races will be less likely to deal with you.", 12, true, 0.05f, 0.85f);
			confirmBreakTreaty.AddButtons("Yes", "Cancel");

			confirmWarDeclaration = new DialogPopup(true, false, false);
			confirmWarDeclaration.AddTitle("Really Declare War?", 16, true);
			confirmWarDeclaration.AddImage(warIcon2, false, new Vector2(0.1f, 0.1f));
			confirmWarDeclaration.AddText("If you declare war, all other treaties will be immediately broken and diplomatic contact will be cut off for the first 10 turns of the war. Declaring war before launching an attack on the enemy is considered good form and does not incurr a diplomatic penalty with other races.", 12, true, 0.05f, 0.85f);
			confirmWarDeclaration.AddButtons("Yes", "Cancel");

			// The hidden position starts one pixel past the right edge of the screen and is
			// centred vertically. For example, a 1080-high screen and a 600-high image give Y =
			// 240.
			inactiveBounds.X = GameOptions.screenWidth + 1;
			inactiveBounds.Y = (GameOptions.screenHeight - background.whiteImage.Height) / 2;
			inactiveBounds.Width = background.whiteImage.Width;
			inactiveBounds.Height = background.whiteImage.Height;

			// Only 75% of the scaled image width shows on screen. For example, with width 800,
			// uiScale 1 and a 1920-wide screen, X = 1920 - 600 = 1320.
			activeBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * 0.75f * Shared.uiScale);
			activeBounds.Y = inactiveBounds.Y;
			activeBounds.Width = inactiveBounds.Width;
			activeBounds.Height = inactiveBounds.Height;

			// Both the bounds and the animation target start at the active slot, so the window
			// begins in its open position.
			bounds = activeBounds;
			finalBounds = activeBounds;


		}

		/// <summary>
		/// Rebuilds every list for the pair of races, resets scrolling and rebuilds the scrollbar.
		/// HandleInput calls it again after a treaty is broken.
		/// </summary>
		public void Activate(int raceID, int otherRaceID)
		{
			race = raceID;
			otherRace = otherRaceID;

			enemyWindow = otherRace == Level.myRace;

			war = Level.RacesAtWar(race, otherRace);

			treatiesWithOtherRace = Level.WorkOutTreatiesBetweenTwoRaces(race, otherRace);

			// Scrolling goes back to the top because the list length may have changed.
			scrollbar.moduleListScrollOffset = 0;

			availableTreaties = new List<Diplomacy.Treaty>();
			if (!enemyWindow)
			{
				// While the races are at war, Peace is the only candidate. Otherwise the
				// candidates are five treaty types plus War.
				if (war)
				{
					availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, race, otherRace));
				}
				else
				{
					availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, race, otherRace));
					availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Sensors, race, otherRace));
					availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Trade, race, otherRace));
					availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Research, race, otherRace));
					availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Alliance, race, otherRace));

					bool councilMandateVictoryPeace = false;
					// War is left out only when both races sit on the council and any accepted
					// resolution is VictoryPeace.
					if (Level.council.members.Contains(race) && Level.council.members.Contains(otherRace))
					{
						for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
						{
							if (Level.council.resolutionsAccepted[i].type == GalacticCouncil.CouncilResolution.ResolutionType.VictoryPeace)
							{
								councilMandateVictoryPeace = true;
							}
						}
					}

					if (!councilMandateVictoryPeace)
					{
						availableTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.War, race, otherRace));
					}
				}

				// Each candidate is updated before it is shown, so its values are current.
				for (int i = 0; i < availableTreaties.Count; i++)
				{
					availableTreaties[i].Update();
				}

				// Removes a candidate whenever its type matches a treaty already in force, so that
				// type shows only under existing treaties. The j-- keeps the index in step after
				// RemoveAt.
				for (int i = 0; i < treatiesWithOtherRace.Count; i++)
				{
					for (int j = 0; j < availableTreaties.Count; j++)
					{
						if (treatiesWithOtherRace[i].type == availableTreaties[j].type)
						{
							availableTreaties.RemoveAt(j--);
							i = 0; //Start over is the fastest and safest way to make sure there's no screwy null reference and we checked every possible way for there to be a clash.
						}
					}
				}
			}

			// The offered list is rebuilt from the deal on DiplomacyScreen, and a matching
			// candidate is replaced by the deal's own treaty object. This puts the same object in
			// both lists, so the Contains and Remove calls in HandleInput find it.
			offeredTreaties = new List<Diplomacy.Treaty>();
			if (DiplomacyScreen.instance.deal != null)
			{
				Diplomacy.Deal deal = DiplomacyScreen.instance.deal;

				for (int i = 0; i < deal.offerTreaties.Count; i++)
				{
					for (int j = 0; j < availableTreaties.Count; j++)
					{
						if (availableTreaties[j].type == deal.offerTreaties[i].type)
						{
							availableTreaties[j] = deal.offerTreaties[i];
							offeredTreaties.Add(deal.offerTreaties[i]);
						}
					}
				}
			}

			// The scrollbar goes on the right when the first race is the local player and on the
			// left otherwise.
			if (raceID == Level.myRace)
			{
				scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.RightWithAngle);
			}
			else
			{
				scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.LeftWithAngle);
			}
			activated = true;
		}

		public void Refresh()
		{
			Activate(race, otherRace);
		}

		/// <summary>
		/// Returns an empty string on every path. Each call polls both popups wherever the cursor
		/// is, then reacts to a click inside the mask.
		/// </summary>
		public string HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
		{
			// Any press inside the window marks the menu as used, so the rest of the screen can
			// ignore that input.
			if(bounds.Contains(x, y))
			{
				if (click | leftmousedown | rightclick | rightmousedown)
				{
					Shared.interactedWithMenu = true;
				}
			}

			DialogResult dialogResult = confirmBreakTreaty.HandleInput();
			if (dialogResult == DialogResult.CONFIRM)
			{
				if (breakTreaty != null)
				{
					// The response text goes to the bottom window. Activate then rebuilds the
					// lists so the broken treaty leaves the existing section.
					DiplomacyScreen.instance.bottomWindow.responseMessage = Diplomacy.BreakTreaty(breakTreaty, race, otherRace);
					Activate(race, otherRace);
					DiplomacyScreen.instance.bottomWindow.offerChanged = true;
				}
			}

			DialogResult dialogResult2 = confirmWarDeclaration.HandleInput();
			if (dialogResult2 == DialogResult.CONFIRM)
			{
				Diplomacy.DeclareWar(race, otherRace, false);
			}

			// The click is routed by the treaty hovered in the last frame: a signed treaty asks
			// for break confirmation, an unsigned War asks for war confirmation, and anything else
			// is toggled in or out of the offer.
			if (modulePanelMask.Contains(x, y))
			{
				if (click)
				{
					if (mouseoverTreaty != null)
					{
						if (mouseoverTreaty.state == Diplomacy.Treaty.State.Signed)
						{
							breakTreaty = mouseoverTreaty;
							confirmBreakTreaty.Open();
						}
						else if (mouseoverTreaty.type == Diplomacy.Treaty.TreatyType.War)
						{
							confirmWarDeclaration.Open();
						}
						else
						{
							if (offeredTreaties.Contains(mouseoverTreaty))
							{
								offeredTreaties.Remove(mouseoverTreaty);
								// Either toggle sets offerChanged so the bottom window knows the
								// deal changed.
								DiplomacyScreen.instance.bottomWindow.offerChanged = true;
							}
							else
							{
								offeredTreaties.Add(mouseoverTreaty);
								DiplomacyScreen.instance.bottomWindow.offerChanged = true;
							}
						}
					}
					else
					{
						// A click on an empty spot in the list clears the pending break target.
						breakTreaty = null;
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Sets the bounds and the animation target to the same rectangle, the resource window's
		/// final bounds on PlanetScreen, and then marks the window as closing.
		/// </summary>
		public override void Close(int frames)
		{
			bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
			AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));
			closing = true;
		}

		public override void Animate()
		{
			// Keeps the mask pinned to the window's bottom-left corner while the window moves.
			// This runs before the base animation step.
			modulePanelMask.Move(bounds.X, bounds.Bottom - modulePanelMask.bounds.Height);
			base.Animate();
		}

		public void Draw(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
		{
			// Cleared first so that a cursor over no row leaves it null for HandleInput.
			mouseoverTreaty = null;
				// The mask's position is recomputed every frame from the current bounds, so it
				// follows the window's animation.
				modulePanelMask.bounds = new Rectangle(bounds.X, bounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
				DrawModulePanelMask();

				ColouredUIElement.ResetScrollbar();
				DrawColouredUIElements(alphaRed, alphaWhite);

				scrollbar.Draw(alphaWhite);

				DrawAdditiveElements(alphaRed, alphaWhite);
				DrawWindows(alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
		}

		private void DrawAdditiveElements(Color alphaRed, Color alphaWhite)
		{
			// Restarts the sprite batch in additive mode and then returns it to immediate
			// alpha-blend mode, which is the state later drawing relies on.
			SpriteBatchXNA.End();
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);

			SpriteBatchXNA.End();
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
		}

		public void DrawWindows(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
		{
			confirmBreakTreaty.Draw();
			confirmWarDeclaration.Draw();
		}

		/// <summary>
		/// Clears the stencil buffer to 0, then draws the mask texture in the StencilMaskDraw state
		/// with the alpha-test effect. It reopens the batch in StencilUseAlphaBlend, so the list
		/// that follows is drawn against the mask.
		/// </summary>
		private void DrawModulePanelMask()
		{
			SpriteBatchXNA.End();
			Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
			SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
			SpriteBatchXNA.End();

			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
		}

		private void DrawColouredUIElements(Color alphaRed, Color alphaWhite)
		{
			// These flags and every parent link are set again each frame.
			header.mouseoverOnActivatedAndMouseover = true;
			header.mouseoverOnActivated = false;

			header.parent = modulePanelMask;

			treatyBox.parent = modulePanelMask;
			treatyTypeBox.parent = modulePanelMask;
			treatyTypeBoxheader.parent = modulePanelMask;
			allianceIcon.parent = modulePanelMask;
			peaceIcon.parent = modulePanelMask;
			researchIcon.parent = modulePanelMask;
			sensorsIcon.parent = modulePanelMask;
			tradeIcon.parent = modulePanelMask;
			warIcon.parent = modulePanelMask;
			warIcon2.parent = modulePanelMask;
			button.parent = modulePanelMask;
			peaceTreatyButton.parent = modulePanelMask;
			smallbutton.parent = modulePanelMask;


			// Rows are inset by 28 scaled units, doubled for the enemy view. With uiScale 1.5 that
			// is 42, or 84 in the enemy view.
			int offsetX = topLeftX + (int)(28 * Shared.uiScale);
			if (enemyWindow)
			{
				offsetX += (int)(28 * Shared.uiScale);
			}
			// Subtracting the scroll offset moves the whole list up as the user scrolls.
			int offsetY = topLeftY - scrollbar.moduleListScrollOffset;

			offsetY += header.bounds.Height / 2;


			//existing treaties
			header.Move(offsetX, offsetY);
			header.activated = true;

			// The section header is drawn only when the section has rows.
			if (treatiesWithOtherRace.Count > 0)
			{
				header.Move(offsetX, offsetY);
				header.AddText(14, true, "Existing Treaties:", Color.White, Color.White, true);
				header.Draw(0);
				offsetY += header.bounds.Height;
				offsetY += header.bounds.Height / 3;
			}

			for (int i = 0; i < treatiesWithOtherRace.Count; i++)
			{
				// Existing rows get draw ids starting at 1 and candidate rows get ids starting at
				// 200, which keeps the two ranges apart.
				offsetY = DrawTreaty(treatiesWithOtherRace[i], offsetX, offsetY, i + 1);
				// Gap between rows. A 40-pixel header at uiScale 1 gives 44.
				offsetY += header.bounds.Height + (int)(4 * Shared.uiScale);
			}


			//Available treaties
			if (availableTreaties.Count > 0)
			{
				header.Move(offsetX, offsetY);
				header.AddText(14, true, "Offer New Treaty:", Color.White, Color.White, true);
				header.Draw(1);
				offsetY += header.bounds.Height;
				offsetY += header.bounds.Height / 3;
			}

			for (int i = 0; i < availableTreaties.Count; i++)
			{
				offsetY = DrawTreaty(availableTreaties[i], offsetX, offsetY, i + 200);
				offsetY += header.bounds.Height + (int)(4 * Shared.uiScale);
			}

		}

		/// <summary>
		/// Draws one treaty card with its top at y and returns the card's bottom. The icon, label
		/// and text are chosen by type and state.
		/// </summary>
		private int DrawTreaty(Diplomacy.Treaty treaty, int x, int y, int id)
		{
			ColouredUIElement typeImage = null;

			// Resets the label's style. The type checks below then set its text.
			treatyTypeBoxheader.AddText(10, true, "", Color.White, Color.White, true);

			fatbutton.mouseoverOnActivated = true;

			if (treaty.type == Diplomacy.Treaty.TreatyType.Alliance)
			{
				typeImage = allianceIcon;
				treatyTypeBoxheader.text = "Alliance";
			}
			if (treaty.type == Diplomacy.Treaty.TreatyType.Peace)
			{
				typeImage = peaceIcon;
				treatyTypeBoxheader.text = "Peace";
			}
			if (treaty.type == Diplomacy.Treaty.TreatyType.Research)
			{
				typeImage = researchIcon;
				treatyTypeBoxheader.text = "Research";
			}
			if (treaty.type == Diplomacy.Treaty.TreatyType.Sensors)
			{
				typeImage = sensorsIcon;
				treatyTypeBoxheader.text = "Sensors";
			}
			if (treaty.type == Diplomacy.Treaty.TreatyType.Trade)
			{
				typeImage = tradeIcon;
				treatyTypeBoxheader.text = "Trade";
			}
			if (treaty.type == Diplomacy.Treaty.TreatyType.War)
			{
				typeImage = warIcon;
				treatyTypeBoxheader.text = "War";
			}


			
			

			// A 16-unit margin, scaled, that sets the card's inner spacing in quarters and halves.
			int sideMargin = (int)(16 * Shared.uiScale);

			// The card sits below the type label and reaches from x to the header's right edge
			// minus the margin. Its height is the icon plus two button heights, so a 64-pixel icon
			// and 30-pixel buttons give 124.
			Rectangle box = new Rectangle(x, y + treatyTypeBoxheader.bounds.Height, header.bounds.Right - sideMargin - x, typeImage.bounds.Height + button.bounds.Height * 2);
			treatyBox.bounds = box;
			treatyBox.Draw(0);



			treatyTypeBoxheader.Move(x, y);
			// The label is as wide as its scaled source image.
			treatyTypeBoxheader.bounds = new Rectangle(treatyTypeBoxheader.bounds.X, treatyTypeBoxheader.bounds.Y, (int)(treatyTypeBoxheader.whiteImage.Width * Shared.uiScale), treatyTypeBoxheader.bounds.Height);
			treatyTypeBoxheader.Draw(id);

			
			typeImage.Move(box.X + sideMargin, box.Y + sideMargin / 4);
			typeImage.Draw(id);



			string text = "";
			


			// The action button is placed in the card's bottom-right corner, inset by a quarter of
			// the margin.
			smallbutton.Move(box.Right - smallbutton.bounds.Width - sideMargin / 4, box.Bottom - smallbutton.bounds.Height - sideMargin / 4);

			// A signed card describes the treaty's effects using the per-turn values stored on the
			// treaty. It offers Break Treaty and shows an age footer.
			if (treaty.state == Diplomacy.Treaty.State.Signed)
			{
				if (treaty.type == Diplomacy.Treaty.TreatyType.Alliance)
				{
					text = "We have formed a strong alliance with " + Level.races[otherRace].properName + " and agreed to join them in any military actions.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Peace)
				{
					text = "We have signed a treaty of non-aggression with " + Level.races[otherRace].properName + ". They will leave our ships and colonies alone, and we will do the same.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Research)
				{
					text = "We have signed an agreement to share some research resources. Our empire receives " + treaty.effectForInitiator + " RP/turn, and " + Level.races[otherRace].properName + " receives " + treaty.effectForReceiver + " RP/turn.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Sensors)
				{
					text = "We have agreed to share all sensor data with the " + Level.races[otherRace].properName + ". Their ships may travel in our space and we may travel in theirs.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Trade)
				{
					text = "We have signed a lucrative trade pact with " + Level.races[otherRace].properName + ". Our empire receives " + treaty.effectForInitiator + " BC/turn, and " + Level.races[otherRace].properName + " receives " + treaty.effectForReceiver + " BC/turn.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.War)
				{
					text = "We are at war with " + Level.races[otherRace].properName + ", so no other diplomatic options may be used. The war can only be ended by getting the opponent to accept a Peace treaty.";
				}

				smallbutton.AddText(10, true, "Break Treaty", Color.White, Color.Red, true);
				footer.grayedOut = true;
				footer.AddText(10, true, "Treaty Age: " + treaty.age + " turns", Color.White, Color.White);

				if (treaty.type == Diplomacy.Treaty.TreatyType.War)
				{
					footer.text = "War Age: " + treaty.age + " turns";
				}
				 
				// The footer sits to the left of the button, one margin away and level with it.
				footer.Move(smallbutton.bounds.Left - footer.bounds.Width - sideMargin, smallbutton.bounds.Y);
				footer.mouseoverOnActivated = true;
				footer.Draw(id);

			}
			else
			{
				// An unsigned card describes what the offer would do, and its button reads Offer
				// Treaty.
				if (treaty.type == Diplomacy.Treaty.TreatyType.Alliance)
				{
					text = "Offer to form a military alliance with " + Level.races[otherRace].properName + ". They will declare war on your enemies and expect you to do the same.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Peace)
				{
					text = "Offer a treaty of non-aggression with " + Level.races[otherRace].properName + ". They will leave your ships and colonies alone, and you will be expected to do the same. If you are at war, this treaty will end the war immediately.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Research)
				{
					text = "Offer a research agreement to " + Level.races[otherRace].properName + ". Both empires will gain bonus RP equal to 1% of the other race's total RP/turn. This bonus increases by 1% every 25 turns, up to a maximum of 6%.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Sensors)
				{
					text = "Offer to share sensor data with " + Level.races[otherRace].properName + ". Ships from both empires will be able to travel in each other's space and anomalies in sensor range of either race will be visible to both.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.Trade)
				{
					text = "Offer to open up taxed civilian trade with " + Level.races[otherRace].properName + ". Both empires will gain bonus income of 0.5BC/turn for each star in the other race's empire. This bonus increases by 0.5BC every 50 turns, up to a maximum of 1.5BC per star.";
				}
				if (treaty.type == Diplomacy.Treaty.TreatyType.War)
				{
					text = "Declare formal war on " + Level.races[otherRace].properName + ". Declaring war in this manner rather than launching a surprise attack will not incurr a diplomatic penalty with the other races.";
				}

				smallbutton.AddText(10, true, "Offer Treaty", Color.White, Color.Green, true);

				if (treaty.type == Diplomacy.Treaty.TreatyType.War)
				{
					// For War a second AddText is applied after Offer Treaty with the Declare War
					// label in red.
					smallbutton.AddText(10, true, "Declare War", Color.Red, Color.Red, true);
				}
			}

			// The text fills the gap between the icon and the card's right edge, and ends just
			// above the button.
			Rectangle textBounds = new Rectangle(typeImage.bounds.Right + sideMargin, box.Y + sideMargin/2, box.Right - typeImage.bounds.Right - sideMargin / 2, smallbutton.bounds.Y - box.Y - sideMargin / 4);
			Shared.DrawTextInBox(10, true, text, textBounds, Color.White);

			// Every card gets a drawn, hit-tested button except a signed War. A signed War
			// therefore can never become mouseoverTreaty, and clicking it does nothing.
			if (treaty.type != Diplomacy.Treaty.TreatyType.War || treaty.state != Diplomacy.Treaty.State.Signed)
			{
				smallbutton.Draw(id);
				if (smallbutton.Contains(MouseHandler.x, MouseHandler.y))
				{
					// The button is shared across rows, so the test uses this row's position. The
					// last row under the cursor is the one that wins.
					mouseoverTreaty = treaty;
				}

				if (treaty.type == Diplomacy.Treaty.TreatyType.Sensors)
				{
					peaceTreatyButton.bounds = smallbutton.bounds;
				}
			}
			// The caller adds its own row gap to this bottom edge.
			return y + box.Height;
		}
	}
}
