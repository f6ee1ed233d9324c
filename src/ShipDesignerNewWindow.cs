/*
 * Lets the player choose what ship the shipyard editor starts from: an editor mode, a hull size,
 * and then either a pre-made design or, in advanced mode, a bare base hull. Activate builds the
 * hull-size buttons from the player's race model parts and fills the pre-made and base-hull lists
 * for the first size. SelectHullSize rebuilds those two lists for another size. HandleInput turns
 * left clicks inside the panel mask into a mode change, a size change or a ChangeHull call, which
 * puts a clone of the chosen ship into ShipYardScreen.instance.editingShip, refreshes the yard and
 * its part window, and closes this window. Each frame, Draw lays the buttons out in grids under a
 * header element it borrows from ShipYardScreen and keeps repositioning, clipped by a stencil mask
 * and shifted by the scrollbar. Activate must run before input or drawing use the button lists,
 * which are null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
	public class ShipDesignerNewWindow : Window
	{
		/// <summary>
		/// Clip region of the panel: it is the parent of every button, the shape written into the
		/// stencil in DrawPanelMask, the area the scrollbar scrolls, and the gate for all clicks in
		/// HandleInput.
		/// </summary>
		public ColouredUIElement modulePanelMask;

		public ColouredUIElement metalIcon;
		public ColouredUIElement powerIcon;
		public ColouredUIElement moneyIcon;

		public ColouredUIElement hullLockedIcon;

		/// <summary>
		/// hullButtons, hullButtonText, hullButtonsIcons and hullButtonsMultiHull are parallel
		/// lists filled together in GenerateHullSizes, so one index refers to the same entry in all
		/// four; each hull button's tag is a Ship.ShipClass.
		/// </summary>
		List<ColouredUIElement> hullButtons;
		/// <summary>
		/// Each tag is a ModularShip taken from the race's pre-made design list.
		/// </summary>
		List<ColouredUIElement> preMadeButtons;
		/// <summary>
		/// Each tag is a preview ModularShip assembled in GenerateHullBases.
		/// </summary>
		List<ColouredUIElement> baseHullButtons;
		List<string> hullButtonText;
		List<ColouredUIElement> hullButtonsIcons;
		List<bool> hullButtonsMultiHull;

		ColouredUIElement header;

		/// <summary>
		/// Index into hullButtons of the highlighted size; -1 until Activate, and while negative
		/// the pre-made and base-hull buttons are drawn grayed out and ignore clicks.
		/// </summary>
		int selectedSize;

		ColouredUIElement simpleModeEditorButton;
		ColouredUIElement advancedModeEditorButton;

		public Scrollbar scrollbar;

		public ShipDesignerNewWindow (string windowName, int topLeftX, int topLeftY, int width, int height)
			: base("PlanetColony", topLeftX, topLeftY, width, height)
		{
			metalIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);
			moneyIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
			powerIcon = new ColouredUIElement("", "powericonon", "", 0, 0);

			// This element belongs to ShipYardScreen, so the screen must exist before this window
			// is built; Draw moves it and changes its text once for each section heading.
			header = ShipYardScreen.instance.header;

			selectedSize = -1;

			modulePanelMask = new ColouredUIElement("", "\\Windows\\ShipDesignMaskNew", "", 0, 0);

			scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithTopAndBottomAngle);

			hullLockedIcon = new ColouredUIElement("", "hulllocked", "", 0, 0, 0, 0);

			simpleModeEditorButton = new ColouredUIElement("", "ShipDesignSimpleEditor White", "", 0, 0);
			advancedModeEditorButton = new ColouredUIElement("", "ShipDesignAdvancedEditor White", "", 0, 0);
		}

		/// <summary>
		/// Builds the size buttons, fills the lists for the first size, then animates the window
		/// into the queue window's bounds.
		/// </summary>
		public void Activate()
		{
			GenerateHullSizes ();
			// Index 0 requires at least one hull-size button, meaning the race needs a base-hex
			// part of a class other than DoomStar.
			GenerateHullBases ((Ship.ShipClass)hullButtons [0].tag, false);
			GeneratePreMadeHulls ((Ship.ShipClass)hullButtons [0].tag, false);
			selectedSize = 0;

			bounds = ShipYardScreen.instance.queueWindow.bounds;
			finalBounds = bounds;
			originalBounds = bounds;

			AnimateUsingExistingBounds (GameOptions.timerWindowAnimationFrames);

			scrollbar.BuildScrollbar (true, Scrollbar.ScrollbarType.LeftWithTopAndBottomAngle);

			activated = true;
		}

		/// <summary>
		/// Rebuilds the pre-made and base-hull lists for the button at iconIndex and highlights
		/// that button.
		/// </summary>
		public void SelectHullSize(int iconIndex, bool multiHull)
		{
			GenerateHullBases ((Ship.ShipClass)hullButtons [iconIndex].tag, multiHull);
			GeneratePreMadeHulls ((Ship.ShipClass)hullButtons [iconIndex].tag, multiHull);
			selectedSize = iconIndex;
		}

		/// <summary>
		/// Same rebuild by class; the highlight index is set to 0 whatever position the class has
		/// in hullButtons.
		/// </summary>
		public void SelectHullSize(Ship.ShipClass shipClass, bool multiHull)
		{
			GenerateHullBases (shipClass, multiHull);
			GeneratePreMadeHulls (shipClass, multiHull);
			selectedSize = 0;
		}

		/// <summary>
		/// Keeps the race's pre-made designs whose class matches and whose first hull has the
		/// requested multiHull flag, in list order, each on a button half the default size.
		/// </summary>
		void GeneratePreMadeHulls(Ship.ShipClass p, bool multiHull)
		{
			preMadeButtons = new List<ColouredUIElement> ();

			for (int i = 0; i < Race.racePreMadeShipDesigns [Level.races [Level.myRace].name].Count; i++) 
			{
				if (Race.racePreMadeShipDesigns [Level.races [Level.myRace].name][i].shipClass == p) 
				{
					bool baseMulti = Race.racePreMadeShipDesigns [Level.races [Level.myRace].name] [i].hulls [0].multiHull;
					if(baseMulti == multiHull)
					{
						ColouredUIElement base_ = new ColouredUIElement("ShipDesignButton", 0, 0);
						base_.bounds = new Rectangle (0, 0, base_.bounds.Width / 2, base_.bounds.Height / 2);

						base_.tag = Race.racePreMadeShipDesigns [Level.races [Level.myRace].name][i];

						preMadeButtons.Add (base_);
					}

				}
			}
		}

		/// <summary>
		/// Makes one size button per base-hex part of the player's race, so two base parts of the
		/// same class give two buttons.
		/// </summary>
		void GenerateHullSizes()
		{
			hullButtonsMultiHull = new List<bool> ();
			hullButtonText = new List<string> ();
			hullButtons = new List<ColouredUIElement> ();
			hullButtonsIcons = new List<ColouredUIElement> ();

			for(int i = 0; i < Race.raceModels [Level.races [Level.myRace].name].shipParts.Count; i++)
			{
				if(Race.raceModels [Level.races [Level.myRace].name].shipParts [i].baseHex)
				{
					bool multiHull = Race.raceModels [Level.races [Level.myRace].name].shipParts [i].multiHull;

					ColouredUIElement base_ = new ColouredUIElement("ShipDesignButton", 0, 0);
					base_.bounds = new Rectangle (0, 0, base_.bounds.Width / 4, base_.bounds.Height / 4);
					base_.tag = Race.raceModels [Level.races [Level.myRace].name].shipParts [i].shipClass;

					string tagString = "";

					Ship.ShipClass shipClass = Race.raceModels [Level.races [Level.myRace].name].shipParts [i].shipClass;

					// There are no else branches, so each check runs and the last match sets the
					// label; Fighter, Missile, Probe and Structure get their label whatever the
					// multiHull flag is. For example, a multi-hull Cruiser gets "Squadron" and a
					// multi-hull Titan gets "Swarm".
					if (shipClass == Ship.ShipClass.Frigate && !multiHull)
						tagString = "Frigate";
					if (shipClass == Ship.ShipClass.Cruiser && !multiHull)
						tagString = "Cruiser";
					if (shipClass == Ship.ShipClass.Battleship && !multiHull)
						tagString = "Battleship";
					if (shipClass == Ship.ShipClass.Titan && !multiHull)
						tagString = "Dreadnought";
					if (shipClass == Ship.ShipClass.DoomStar && !multiHull)
						tagString = "DoomStar";
					if (shipClass == Ship.ShipClass.Cruiser && multiHull)
						tagString = "Squadron";
					if (shipClass == Ship.ShipClass.Battleship && multiHull)
						tagString = "Swarm";
					if (shipClass == Ship.ShipClass.Titan && multiHull)
						tagString = "Swarm";
					if (shipClass == Ship.ShipClass.DoomStar && multiHull)
						tagString = "Swarm";
					
					if (shipClass == Ship.ShipClass.Fighter)
						tagString = "Fighter";
					if (shipClass == Ship.ShipClass.Missile)
						tagString = "Missile";
					if (shipClass == Ship.ShipClass.Probe)
						tagString = "Probe";
					if (shipClass == Ship.ShipClass.Structure)
						tagString = "Starbase";

					// DoomStar parts get no button, and all four parallel lists are appended only
					// inside this branch, so they stay the same length.
					if (shipClass != Ship.ShipClass.DoomStar) {
						// The icon texture name joins "hullunlocked" with the label, for example
						// "hullunlockedCruiser"; locked classes use the grayed "hulllocked" icon.
						if (Level.races [Level.myRace].unlockedShips.Contains(shipClass)) {
							ColouredUIElement h = new ColouredUIElement ("", "hullunlocked" + tagString, "", 0, 0, 0, 0);
							h.grayedOut = false;
							hullButtonsIcons.Add (h);
						} else {
							ColouredUIElement h = new ColouredUIElement ("", "hulllocked", "", 0, 0, 0, 0);
							h.grayedOut = true;
							hullButtonsIcons.Add (h);
						}

						hullButtons.Add (base_);
						hullButtonsMultiHull.Add (multiHull);
						hullButtonText.Add (tagString);
					}
				}
			}
		}

		/// <summary>
		/// Builds preview ships for the base-hull buttons by pairing each base-hex part of the
		/// given class and multiHull flag with each CrewQuarters part of the race. Two matching
		/// hulls and three crew-quarters parts give six candidates. List.Contains filters them
		/// through ModularShip's equality.
		/// </summary>
		void GenerateHullBases(Ship.ShipClass shipClass, bool multiHull)
		{
			baseHullButtons = new List<ColouredUIElement> ();

			List<ModularShip> uniqueShips = new List<ModularShip> ();
			for(int i = 0; i < Race.raceModels [Level.races [Level.myRace].name].shipParts.Count; i++)
			{
				if(Race.raceModels [Level.races [Level.myRace].name].shipParts [i].baseHex
					&& Race.raceModels [Level.races [Level.myRace].name].shipParts [i].shipClass == shipClass
					&& Race.raceModels [Level.races [Level.myRace].name].shipParts [i].multiHull == multiHull)
				{


					for(int j = 0; j < Race.raceModels [Level.races [Level.myRace].name].shipParts.Count; j++)
					{
						if(Race.raceModels [Level.races [Level.myRace].name].shipParts [j].type == ModularShipPart.ShipPartType.CrewQuarters)
						{
							ModularShip showShip = new ModularShip ();

							// The clone has its parent and IDs cleared so it can be added as the
							// root hull of a new ship.
							ModularShipPart hull = Race.raceModels [Level.races [Level.myRace].name].shipParts [i].Clone ();
							hull.parentID = -1;
							hull.parent = null;
							hull.partID = -1;
							hull.partScale = new Vector3 (hull.modelScale);
							// Hulls are flipped 180 degrees about X, except for the race named
							// "Renegades", which keeps 0 degrees.
							hull.defaultRotation = Quaternion.CreateFromAxisAngle (Vector3.UnitX, MathHelper.ToRadians (180));
							if(Level.races [Level.myRace].name == "Renegades")
							{
								hull.defaultRotation = Quaternion.CreateFromAxisAngle (Vector3.UnitX, MathHelper.ToRadians (0));
							}

							showShip.shipClass = hull.shipClass;

							showShip.AddHull (hull);

							ModularShipPart crewQuarters = Race.raceModels [Level.races [Level.myRace].name].shipParts [j].Clone ();
							Quaternion q1 = Quaternion.CreateFromAxisAngle (Vector3.UnitY, MathHelper.ToRadians (180));
							Quaternion q2 = Quaternion.CreateFromAxisAngle (Vector3.UnitZ, MathHelper.ToRadians (90));
							Quaternion q3 = Quaternion.CreateFromAxisAngle (Vector3.UnitY, MathHelper.ToRadians (0));

							// pullDown becomes the hull's Y offset; multi-hull cruisers use 6
							// instead of 8 and scale their crew quarters to 0.7 of model scale.
							float pullDown = 8.0f;
							float scale = 1.0f;

							if (hull.multiHull && hull.shipClass == Ship.ShipClass.Cruiser) {
								pullDown = 6.0f;
								scale = 0.7f;
							}

							hull.offsetPositionFromParent = new Vector3 (0, pullDown, 0);

							showShip.AttachPart (0, 1, new Vector3 (0, 0, 0), new Vector3 (0, 0, 0), crewQuarters, ModularShipPart.MirrorAxis.DISABLE, ModularShipPart.MirrorAxis.GlobalXAxis, Level.myRace);
							// The crew-quarters rotation and scale are set on the part object
							// after AttachPart has been given it.
							crewQuarters.defaultRotation = (q1 * q2 * q3);
							crewQuarters.partScale = new Vector3 (scale * crewQuarters.modelScale);

							if (!uniqueShips.Contains (showShip)) {
								uniqueShips.Add (showShip);
							}
						}
					}
				}
			}

			// Multi-hull previews get one copy of every original hull for each ship hex other than
			// the centre. Each copy is placed at that hex's offset from the centre hex times 1.9
			// and keeps its original Y. originalHullCount is read first so the newly added copies
			// are not copied again; one hull and six other hexes give seven hulls.
			for (int i = 0; i < uniqueShips.Count; i++) 
			{
				int originalHullCount = uniqueShips [i].hulls.Count;

				// This sets the shipyard's currentShipClass for each preview before reading its
				// hexes and leaves it at the last preview's class.
				ShipYardScreen.instance.currentShipClass = uniqueShips [i].hulls [0].shipClass;
				List<int> currentShipHexes = ShipYardScreen.instance.GetShipHexes ();
				currentShipHexes.Remove (ShipYardScreen.instance.centerShipHex);

				if (uniqueShips [i].hulls [0].multiHull) {
					for (int j = 0; j < currentShipHexes.Count; j++) 
					{
						for (int k = 0; k < originalHullCount; k++) 
						{
							ModularShipPart hull = uniqueShips [i].hulls [k].DeepClone ();

							hull.parentID = -1;
							hull.parent = null;
							hull.partID = -1;

							float tempYValue = hull.offsetPositionFromParent.Y;

							hull.offsetPositionFromParent = (ShipYardScreen.instance.centres [currentShipHexes [j]].Position - ShipYardScreen.instance.centres [ShipYardScreen.instance.centerShipHex].Position) * 1.9f;
							hull.offsetPositionFromParent.Y = tempYValue;

							uniqueShips [i].AddHull (hull);
						}
					}
				}
			}

			// Base-hull buttons keep the default button size; Draw later scales them from
			// finalBounds.
			for (int i = 0; i < uniqueShips.Count; i++) 
			{
				ColouredUIElement base_ = new ColouredUIElement("ShipDesignButton", 0, 0);

				base_.tag = uniqueShips[i];

				baseHullButtons.Add (base_);
			}
		}

		/// <summary>
		/// Returns 0 when the window is inactive, fully hidden (transition 0), or a button has
		/// taken the click; otherwise it returns the base window's result.
		/// </summary>
		public int HandleInput ()
		{
			if (!activated)
				return 0;
			if (transition == 0)
				return 0;

			bool pressed = MouseHandler.IsButtonPressed (MouseButton.LEFT);
			bool held = MouseHandler.IsButtonHeld (MouseButton.LEFT);
			bool rightPressed = MouseHandler.IsButtonPressed (MouseButton.RIGHT);
			bool rightHeld = MouseHandler.IsButtonHeld (MouseButton.RIGHT);
			bool released = MouseHandler.IsButtonReleased (MouseButton.LEFT);
			int mouseX = MouseHandler.GetMouseX ();
			int mouseY = MouseHandler.GetMouseY ();
			int xDelta = MouseHandler.GetMouseXDelta ();
			int yDelta = MouseHandler.GetMouseYDelta ();
			int scrollDelta = MouseHandler.GetMouseScrollDelta ();

			// Any mouse position over the window flags the menu as used for this frame.
			if(bounds.Contains(mouseX, mouseY))
			{
				Shared.interactedWithMenu = true;
			}

			if(pressed)
			{

				// Clicks count only inside the mask. Mode buttons do not return, so the same click
				// is still checked against the others; hull sizes are tested first, then pre-made
				// designs, then base hulls (advanced mode only), and grayed buttons are skipped.
				if (modulePanelMask.Contains (mouseX, mouseY)) 
				{
					if (simpleModeEditorButton.Contains (mouseX, mouseY)) {
						GameOptions.shipDesignerAdvancedEditorMode = false;
					}

					if (advancedModeEditorButton.Contains (mouseX, mouseY)) {
						GameOptions.shipDesignerAdvancedEditorMode = true;
					}

					for (int i = 0; i < hullButtons.Count; i++) 
					{
						if (hullButtons [i].Contains (mouseX, mouseY) && !hullButtons [i].grayedOut) 
						{
							SelectHullSize (i, hullButtonsMultiHull[i]);

							return 0;
						}
					}

					for (int i = 0; i < preMadeButtons.Count; i++) 
					{
						if (preMadeButtons [i].Contains (mouseX, mouseY) && !preMadeButtons [i].grayedOut) 
						{
							ModularShip ship = (ModularShip)preMadeButtons [i].tag;

							ChangeHull (ship);

							return 0;
						}
					}

					if (GameOptions.shipDesignerAdvancedEditorMode) {
						for (int i = 0; i < baseHullButtons.Count; i++) {
							if (baseHullButtons [i].Contains (mouseX, mouseY) && !baseHullButtons [i].grayedOut) {
								ModularShip ship = (ModularShip)baseHullButtons [i].tag;
								ChangeHull (ship);
								return 0;
							}
						}
					}
				}
			}

			return base.HandleInput (pressed, released, rightPressed, rightHeld, held, mouseX, mouseY, xDelta, yDelta);
		}

		/// <summary>
		/// Queues a confirmation popup whose "Yes" button carries the chosen hull and whose
		/// "Cancel" button returns DialogResult.CANCEL.
		/// </summary>
		void OpenDialogDiscardChangesChangeHull(ModularShip hull)
		{
			MainUI.PopupInfo i = new MainUI.PopupInfo (MainUI.PopupInfo.PopupType.ChangeShipHull);
			i.AddTitle ("Discard Ship Design?", 16.0f, true);
			i.AddText ("Changing to a different base hull will discard your current design and create a new blank one. Are you sure you want to do this?", 12, true, 0.1f, 0.6f);
			i.AddLeftButton ("Yes", hull);
			i.AddRightButton ("Cancel", DialogResult.CANCEL);

			MainUI.AddPopupToOpenedQueue (i);
		}

		/// <summary>
		/// Clones the chosen ship so edits never alter the preview or pre-made design, refreshes
		/// its stats and the hex colours, and marks the design changed. It reloads the part window
		/// with the parts of the shipyard owner's race for the new ship's class, then closes this
		/// window.
		/// </summary>
		public void ChangeHull(ModularShip newhull)
		{
			ShipYardScreen.instance.editingShip = newhull.Clone (Level.myRace);

			ShipYardScreen.instance.isPartRenderTargetDirty = true;

			ShipYardScreen.instance.editingShip.UpdateStats (Level.myRace);

			ShipYardScreen.instance.ResetHexGridColours ();
			ShipYardScreen.instance.RecolourThreatenedSquares ();
			ShipYardScreen.instance.changesMade = true;
			ShipYardScreen.instance.RecolourShipHexes ();

			ShipYardScreen.instance.partWindow.Activate (Race.raceModels [Level.races [ShipYardScreen.instance.shipyard.owner].name].shipParts, ShipYardScreen.instance.editingShip.shipClass);
			ShipYardScreen.instance.partWindow.UpdateEquippedParts ();

			Close (GameOptions.timerWindowAnimationFrames);
		}

		/// <summary>
		/// Starts the closing animation from the current bounds over
		/// GameOptions.timerWindowAnimationFrames and sets closing.
		/// </summary>
		public override void Close (int frames)
		{
			finalBounds = bounds;
			originalBounds = bounds;

			AnimateUsingExistingBounds (GameOptions.timerWindowAnimationFrames);

			closing = true;
		}
		
		public override void Animate()
		{
			base.Animate ();
		}
		
		/// <summary>
		/// With justStencillableParts only the base window is drawn. Otherwise alpha is transition
		/// cubed, so a transition of 0.5 gives 0.125.
		/// </summary>
		public void Draw (Color white, Color uiColour, bool justStencillableParts)
		{
			if (justStencillableParts) {
				base.Draw (white, uiColour);
			} else {
				float alpha = this.transition * transition * transition;

				Color alphaWhite = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));
				Color alphaWhite90 = new Color (white.ToVector4() * new Vector4 (0.7f, 0.7f, 0.7f, alpha * 0.7f));
				Color alphauiColour = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));
				Color alphaBlue = new Color(Shared.blue.ToVector4() * new Vector4(1, 1, 1, alpha));

				// The faded colours are computed first, but nothing is drawn while the window is
				// fully hidden.
				if (this.transition == 0)
					return;

				int ten = (int)(10 * Shared.uiScale);

				// Horizontal midpoint between the window's final left edge and the screen's right
				// edge; X 1200 on a 1920-wide screen gives 1560.
				int centreX = finalBounds.X + (GameOptions.screenWidth - finalBounds.X) / 2;

				modulePanelMask.Move (bounds.X, bounds.Y);

				if(activated)
				{
					base.Draw(alphaWhite, alphauiColour);
					DrawPanelMask();

					int x = centreX - header.bounds.Width / 2;
					int y = (int)(bounds.Top + header.bounds.Height * 1);
					// Subtracting the scroll offset moves every section up together as the
					// scrollbar moves down.
					y -= scrollbar.moduleListScrollOffset;
					ColouredUIElement.ResetScrollbar ();

					header.Move (x, y);
					header.AddText (14, true, "Select Editor Mode:", alphaWhite, alphaWhite, true);
					header.Draw (alphaWhite, alphauiColour, 0);

					// The mode buttons' flags and parent are reset every frame; the current mode
					// is shown only by the blue highlight below.
					simpleModeEditorButton.mouseoverOnActivatedAndMouseover = false;
					simpleModeEditorButton.mouseoverOnActivated = false;
					simpleModeEditorButton.activated = false;
					simpleModeEditorButton.additiveHighlight = true;
					simpleModeEditorButton.hasMouseover = true;
					simpleModeEditorButton.parent = modulePanelMask;

					advancedModeEditorButton.mouseoverOnActivatedAndMouseover = false;
					advancedModeEditorButton.mouseoverOnActivated = false;
					advancedModeEditorButton.activated = false;
					advancedModeEditorButton.additiveHighlight = true;
					advancedModeEditorButton.hasMouseover = true;
					advancedModeEditorButton.parent = modulePanelMask;

					// The simple button starts at the header's left edge and the advanced button
					// at the header's centre, both one ten-unit gap below the header.
					simpleModeEditorButton.Move (header.bounds.Left + ten, y + header.bounds.Height + ten);
					simpleModeEditorButton.Draw (alphaWhite, alphaWhite, 0);

					advancedModeEditorButton.Move (header.bounds.Center.X + ten, y + header.bounds.Height + ten);
					advancedModeEditorButton.Draw (alphaWhite, alphaWhite, 0);

					if (GameOptions.shipDesignerAdvancedEditorMode) {
						ScreenManager.AddHighlight (advancedModeEditorButton, alphaBlue, 2);
						ScreenManager.RemoveHighlight (simpleModeEditorButton, 2, false);
					} else {
						ScreenManager.AddHighlight (simpleModeEditorButton, alphaBlue, 2);
						ScreenManager.RemoveHighlight (advancedModeEditorButton, 2, false);
					}

					// Moves down past the mode buttons to the hull-size heading.
					y += header.bounds.Height * 2 - ten + simpleModeEditorButton.bounds.Height;

					header.Move (x, y);
					header.AddText (14, true, "Select Hull Size:", alphaWhite, alphaWhite, true);
					header.Draw (alphaWhite, alphauiColour, 0);

					DrawHullSizeButtons (alpha, ref alphaWhite, ref alphauiColour, ten);

					// The next heading starts below the last hull button, or below the heading
					// itself when there are none.
					x = header.bounds.X;
					if (hullButtons.Count > 0) {
						y = hullButtons [hullButtons.Count - 1].bounds.Bottom + ten * 2;
					} else {
						y = header.bounds.Bottom + ten * 2;
					}

					header.Move (x, y);
				
					if (selectedSize < 0) {
						header.AddText (14, true, "Select Pre-Made Design:", alphaWhite90, alphaWhite90, true);
					} else {
						header.AddText (14, true, "Select Pre-Made Design:", alphaWhite, alphaWhite, true);
					}

					// In simple mode the heading text is replaced after AddText, and the base-hull
					// section below is not drawn.
					if (!GameOptions.shipDesignerAdvancedEditorMode) {

						header.text = "Select Visual Design:";
					}

					header.Draw (alphaWhite, alphauiColour, 0);

					DrawPreMadeButtons (alpha, ref alphaWhite, ref alphauiColour, ten);

					if (GameOptions.shipDesignerAdvancedEditorMode) {

						x = header.bounds.X;
						if (preMadeButtons.Count > 0) {
							y = preMadeButtons [preMadeButtons.Count - 1].bounds.Bottom + ten;
						} else {
							y = header.bounds.Bottom + ten;
						}

						header.Move (x, y);
					
						if (selectedSize < 0) {
							header.AddText (14, true, "Or Select Base Hull:", alphaWhite90, alphaWhite90, true);
						} else {
							header.AddText (14, true, "Or Select Base Hull:", alphaWhite, alphaWhite, true);
						}

						header.Draw (alphaWhite, alphauiColour, 0);

						DrawBaseHullButtons (alpha, ref alphaWhite, ref alphauiColour, ten);
					}

					// The batch is restarted with the plain alpha-blend state, so the scrollbar is
					// drawn without the stencil state used for the panel contents.
					SpriteBatchXNA.End ();
					SpriteBatchXNA.Begin (GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.BackToFront);

					scrollbar.Draw (alphaWhite);
				}
			}
		}

		/// <summary>
		/// Ends the batch, clears the stencil to 0, writes the mask's shape into the stencil with
		/// alpha testing, then reopens the batch in the stencil-use state; whatever follows is
		/// drawn only where the mask was written, and the batch stays open for the caller.
		/// </summary>
		void DrawPanelMask ()
		{
			SpriteBatchXNA.End ();
			Shared.Device.Clear (ClearOptions.Stencil, Color.Black, 0, 0);
			SpriteBatchXNA.Begin ( GraphicsStates.State.StencilMaskDraw, SpriteSortMode.BackToFront, SpriteBatchXNA.alphaTestEffect);

			SpriteBatchXNA.Draw (modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);

			SpriteBatchXNA.End ();

			SpriteBatchXNA.Begin (GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.BackToFront);
		}
			
		/// <summary>
		/// Lays the base hulls out four per row at 0.75 scale. Index 5 is column 1, row 1, so x is
		/// header.X plus one scaled width plus ten.
		/// </summary>
		void DrawBaseHullButtons(float alpha, ref Color alphaWhite, ref Color alphauiColour, int ten)
		{
			float scale = 0.75f;
			int itemsPerRow = 4;

			List<Vector2> positions = new List<Vector2> ();

			for (int i = 0; i < baseHullButtons.Count; i++) 
			{
				int x = (int)(header.bounds.X + (baseHullButtons[i].finalBounds.Width * scale + ten) * (i % itemsPerRow));
				int y = (int)(header.bounds.Bottom + ten / 2 + (baseHullButtons [i].finalBounds.Height * scale + ten / 2) * (i / itemsPerRow));

				// Grayed out and unclickable until a hull size is selected.
				baseHullButtons [i].grayedOut = selectedSize < 0;
				baseHullButtons [i].parent = modulePanelMask;
				baseHullButtons [i].bounds = new Rectangle (x, y, (int)(baseHullButtons[i].finalBounds.Width * scale), (int)(baseHullButtons[i].finalBounds.Height * scale));
				baseHullButtons [i].Draw (alphaWhite, alphauiColour, 0);

				positions.Add (new Vector2 (baseHullButtons [i].bounds.Center.X, baseHullButtons [i].bounds.Center.Y));
			}

			// Draw2D runs outside the sprite batch, so the batch is ended first and reopened in
			// the stencil-use state afterwards for the remaining panel contents.
			SpriteBatchXNA.End ();

			for (int i = 0; i < baseHullButtons.Count; i++) 
			{
				ModularShip ship = (ModularShip)baseHullButtons [i].tag;

				// Each preview is drawn at its button's centre, and its rotation angle swings with
				// Shared.slowPulse.
				ship.Draw2D (Shared.cameraGalaxy, positions [i], new Vector3(30 + Shared.slowPulse * 60, 0, 0), scale * 0.036f, Ship.ShipState.Alive, alpha, i, 1 / Shared.uiScale);
			}

			SpriteBatchXNA.Begin (GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.BackToFront);
		}

		/// <summary>
		/// The same grid layout as the base hulls, with three per row at 1.02 scale and a smaller
		/// model scale.
		/// </summary>
		void DrawPreMadeButtons(float alpha, ref Color alphaWhite, ref Color alphauiColour, int ten)
		{
			float scale = 1.02f;
			int itemsPerRow = 3;

			List<Vector2> positions = new List<Vector2> ();

			for (int i = 0; i < preMadeButtons.Count; i++) 
			{
				int x = (int)(header.bounds.X + (preMadeButtons[i].finalBounds.Width * scale + ten) * (i % itemsPerRow));
				int y = (int)(header.bounds.Bottom + ten / 2 + (preMadeButtons [i].finalBounds.Height * scale + ten / 2) * (i / itemsPerRow));

				preMadeButtons [i].grayedOut = selectedSize < 0;
				preMadeButtons [i].parent = modulePanelMask;
				preMadeButtons [i].bounds = new Rectangle (x, y, (int)(preMadeButtons[i].finalBounds.Width * scale), (int)(preMadeButtons[i].finalBounds.Height * scale));
				preMadeButtons [i].Draw (alphaWhite, alphauiColour, 0);

				positions.Add (new Vector2 (preMadeButtons [i].bounds.Center.X, preMadeButtons [i].bounds.Center.Y));
			}

			SpriteBatchXNA.End ();

			for (int i = 0; i < preMadeButtons.Count; i++) 
			{
				ModularShip ship = (ModularShip)preMadeButtons [i].tag;

				ship.Draw2D (Shared.cameraGalaxy, positions[i], new Vector3(30 + Shared.slowPulse * 60, 0, 0), scale * 0.026f, Ship.ShipState.Alive, alpha, i, 1 / Shared.uiScale);
			}

			SpriteBatchXNA.Begin (GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.BackToFront);
		}

		/// <summary>
		/// Draws the size buttons four per row at 0.75 scale, then their labels, then their icons,
		/// in three passes over the same indices.
		/// </summary>
		void DrawHullSizeButtons(float alpha, ref Color alphaWhite, ref Color alphauiColour, int ten)
		{
			float scale = 0.75f;
			int itemsPerRow = 4;

			for (int i = 0; i < hullButtons.Count; i++) 
			{
				// Graying is worked out again each frame from the race's unlocked ships, which
				// HandleInput reads to block clicks.
				hullButtons [i].grayedOut = false;
				Ship.ShipClass shipClass = (Ship.ShipClass)hullButtons [i].tag;
				if (!Level.races [Level.myRace].unlockedShips.Contains (shipClass)) {
					hullButtons [i].grayedOut = true;
				}

				int x = (int)(header.bounds.X + (hullButtons[i].finalBounds.Width * scale + ten) * (i % itemsPerRow));
				int y = (int)(header.bounds.Bottom + ten / 2 + (hullButtons[i].finalBounds.Height * scale + ten / 2) * (i / itemsPerRow));

				hullButtons [i].parent = modulePanelMask;
				hullButtons[i].bounds = new Rectangle (x, y, (int)(hullButtons[i].finalBounds.Width * scale), (int)(hullButtons[i].finalBounds.Height * scale));
				hullButtons [i].Draw (alphaWhite, alphauiColour, 0);

				// Highlight ids are i + 4, one per button, so selecting a size adds its highlight
				// and removes every other button's.
				if (selectedSize == i) {
					Color alphaBlue = new Color (alphaWhite.ToVector4 () * Shared.blue.ToVector4 ());
					ScreenManager.AddHighlight (hullButtons [i], alphaBlue, i + 4);
				}
				else
				{
					ScreenManager.RemoveHighlight (hullButtons [i], i + 4, false);
				}
			}

			for (int i = 0; i < hullButtons.Count; i++) 
			{
				string text = hullButtonText [i];

				Color col = alphaWhite;

				if (hullButtons [i].grayedOut) {
					col = new Color (alphaWhite.ToVector4 () * 0.7f);
				}

				// The label sits in the lower half of its button and is dimmed to 70% when the
				// class is locked.
				Shared.DrawTextInBox(10, true, text, new Rectangle (hullButtons [i].bounds.X, hullButtons [i].bounds.Center.Y, hullButtons [i].bounds.Width, hullButtons [i].bounds.Height / 2), col, Shared.CentreAxis.bothAxes, true);
			}

			for (int i = 0; i < hullButtons.Count; i++) 
			{
				Ship.ShipClass shipClass = (Ship.ShipClass)hullButtons [i].tag;

				// The icon fills the top two thirds of its button, inset by a sixth on each side;
				// a 100 by 80 button gives an icon at X + 16, 67 wide and 54 high.
				hullButtonsIcons [i].bounds = new Rectangle (hullButtons [i].bounds.X + hullButtons [i].bounds.Width / 6, hullButtons [i].bounds.Y, hullButtons [i].bounds.Width - hullButtons [i].bounds.Width / 3, hullButtons [i].bounds.Height - hullButtons [i].bounds.Height / 3);
				hullButtonsIcons [i].Draw (alphaWhite, alphaWhite, 0);

				// The icon's gray state is set after it is drawn, so a change takes effect on the
				// next frame.
				hullButtonsIcons [i].grayedOut = !Level.races [Level.myRace].unlockedShips.Contains (shipClass);
			}
			
		}
	}
}
