/*
 * A tax window with two eleven-notch sliders, for the GDP tax and the metal production tax, each
 * running from 0% to 100% in steps of 10. Open reads the player race's current rates into a
 * selected copy and an original copy. HandleInput snaps mouse drags to the nearest notch.
 * CheckMorale and CheckMetal then write the selected rates straight into the race and refresh
 * money per turn, so Draw shows the resulting income at once. Close writes the original rates
 * back, and Accept first overwrites them with the selected ones, so only Accept keeps a change.
 * Draw picks a morale icon from the planet counts that CheckMorale leaves behind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
	public class TaxWindow : Window
	{
		/// <summary>
		/// Also assigned to base.background in the constructor, so this field and the base class
		/// share one element.
		/// </summary>
		public ColouredUIElement background;

		public ColouredUIElement closeButton;

		public ColouredUIElement acceptButton;

		private List<ColouredUIElement> shipButtons;

		private Texture2D imgBorder;

		private Texture2D imgOverlay;

		private Texture2D imgBackground;

		private Rectangle shipButtonArea;

		public ColouredUIElement leftHeader;

		public ColouredUIElement header;

		public ColouredUIElement smallHeader;

		public ColouredUIElement iconBox;

		public ColouredUIElement smallIconBox;

		public ColouredUIElement mediumIconBox;

		public ColouredUIElement bigMediumIconBox;

		public ColouredUIElement taxBox;

		public ColouredUIElement taxBoxHeader;

		private ColouredUIElement taxBoxGDP;

		private ColouredUIElement taxBoxMetal;

		private ColouredUIElement tick;

		private ColouredUIElement exclaim;

		private ColouredUIElement warning;

		public int moduleListScrollOffset;

		private List<int> morale;

		/// <summary>
		/// Number of existing planets owned by the player whose projected morale is below 100, as
		/// counted by CheckMorale. Draw shows the exclaim icon when it is above zero.
		/// </summary>
		private int numberOrange;

		/// <summary>
		/// Planets whose projected morale is below 50. These are also counted in numberOrange, and
		/// Draw lets this count win over it.
		/// </summary>
		private int numberRed;

		/// <summary>
		/// GDP tax percent shown on the first slider. Draw uses selectedTaxRate / 10 as a notch
		/// index, so it must stay within 0..109. A rate of 25 read from the race would draw at
		/// notch 2.
		/// </summary>
		private int selectedTaxRate;

		/// <summary>
		/// Rate that Close restores into the race. Accept copies the selected rate here before
		/// closing, which is how a change is kept.
		/// </summary>
		private int originalTaxRate;

		/// <summary>
		/// Metal tax percent on the second slider, indexed by /10 in the same way as
		/// selectedTaxRate.
		/// </summary>
		private int selectedTaxRateMetal;

		/// <summary>
		/// Restore point for the metal rate, handled the same way as originalTaxRate.
		/// </summary>
		private int originalTaxRateMetal;

		/// <summary>
		/// Set by CheckMetal from the race's cached metal per turn.
		/// </summary>
		private int metalTotal;

		/// <summary>
		/// Whole tons taken by the selected metal rate, truncated by the int cast in CheckMetal.
		/// </summary>
		private int metalTax;

		/// <summary>
		/// Screen x of the 11 GDP notches. Index i stands for i*10 percent.
		/// </summary>
		private int[] notchX;

		/// <summary>
		/// Same x values as notchX, for the metal slider.
		/// </summary>
		private int[] notchX2;

		/// <summary>
		/// Every entry holds the same y, one third of the way down the window.
		/// </summary>
		private int[] notchY;

		private int[] notchY2;

		/// <summary>
		/// Holding the left button inside this rectangle moves the GDP handle.
		/// </summary>
		private Rectangle dragArea;

		private Rectangle dragArea2;

		/// <summary>
		/// Lays out both sliders and the buttons once, from the screen size and uiScale at
		/// construction time. Open recomputes the window frame but not the notches, the drag areas
		/// or the buttons.
		/// </summary>
		public TaxWindow() : base("PlanetColony", 0, 0, 0, 0)
		{
			this.background = new ColouredUIElement("", "\\Windows\\PlanetColony", "", 0, 0);
			base.background = this.background;
			this.leftHeader = new ColouredUIElement("PlanetScreen\\Tax Button", 0, 0);
			this.taxBox = new ColouredUIElement("", "Tax Numberbox", "", 0, 0);
			this.taxBoxGDP = new ColouredUIElement("", "Tax Numberbox", "", 0, 0);
			MainUI.tooltips.Register(this.taxBoxGDP, "Tax Planet Economy", "Taxing the economy of your planets takes a cut of the economic wealth from your citizens, reducing their morale. Morale below 50% on a planet can lead to strike action and riots.");
			this.taxBoxMetal = new ColouredUIElement("", "Tax Numberbox", "", 0, 0);
			MainUI.tooltips.Register(this.taxBoxMetal, "Tax Metal Production", "Taxing your empire's industrial output sells a percentage of the metal produced across your empire inefficiently on the open market, producing 1BC per 10 tons of metal sold.");
			this.taxBoxHeader = new ColouredUIElement("", "Tax Number Header", "", 0, 0);
			this.tick = new ColouredUIElement("", "Tax Morale Tick", "", 0, 0);
			MainUI.tooltips.Register(this.tick, "Morale Positive", "Net morale on all planets will be above 50% at this tax level. No strike action or civil disturbances are expected at this level.");
			this.exclaim = new ColouredUIElement("", "Tax Morale Exclaim", "", 0, 0);
			this.warning = new ColouredUIElement("", "Tax Morale Warning", "", 0, 0);
			this.smallHeader = new ColouredUIElement("PlanetScreen\\Tooltip Left Header", 0, 0);
			this.iconBox = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			this.smallIconBox = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);
			this.mediumIconBox = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
			this.bigMediumIconBox = new ColouredUIElement("PlanetScreen\\Medium Territory Icon", 0, 0);
			// The window starts as a zero-size rectangle at the money icon's centre, so opening
			// grows it out of that icon.
			this.bounds = new Rectangle(MainUI.moneyIcon.bounds.Center.X, MainUI.moneyIcon.bounds.Center.Y, 0, 0);
			// Width and height come from the background image times uiScale, and Y centres the
			// window vertically. The X set here is replaced four lines below.
			base.finalBounds.X = GameOptions.screenWidth - (int)((float)this.background.whiteImage.Width * Shared.uiScale);
			base.finalBounds.Y = GameOptions.screenHeight / 2 - (int)((float)this.background.whiteImage.Height * Shared.uiScale) / 2;
			base.finalBounds.Width = (int)((float)this.background.whiteImage.Width * Shared.uiScale);
			base.finalBounds.Height = (int)((float)this.background.whiteImage.Height * Shared.uiScale);
			// Places the window 16 scaled pixels to the right of the research menu.
			base.finalBounds.X = (int)((float)MainUI.researchMenu.bounds.Right + 16f * Shared.uiScale);
			// margin is one layout margin, 10 pixels scaled by uiScale.
			int margin = (int)(Shared.uiScale * 10f);
			this.notchX = new int[11];
			this.notchY = new int[11];
			for (int i = 0; i < 11; i++)
			{
				// Linear interpolation between the two ends. With uiScale 1, margin 10,
				// finalBounds.X 400, a taxBox width of 100 and screenWidth 1920, notch 0 is at
				// 570, notch 10 at 1890 and notch 5 at 1230.
				float fraction = (float)i / 10f;
				this.notchX[i] = (int)(((float)(base.finalBounds.X + margin * 7 + this.taxBox.bounds.Width)) * (1f - fraction) + (float)(GameOptions.screenWidth - margin * 3) * fraction);
				// The slider is horizontal, so every notch shares this y.
				this.notchY[i] = base.finalBounds.Top + base.finalBounds.Height / 3;
			}
			// Spans the slider plus one small icon width past each end, and two small icon heights
			// above and below the line, so the grab area is larger than the line itself.
			this.dragArea = new Rectangle(this.notchX[0] - this.smallIconBox.bounds.Width, this.notchY[0] - this.smallIconBox.bounds.Height * 2, this.notchX[10] - this.notchX[0] + this.smallIconBox.bounds.Width * 2, this.smallIconBox.bounds.Height * 4);
			this.notchX2 = new int[11];
			this.notchY2 = new int[11];
			for (int j = 0; j < 11; j++)
			{
				this.notchX2[j] = this.notchX[j];
				// Moves the second slider down by two margins plus the heights of the number box
				// and its header, leaving room for the first slider's labels.
				this.notchY2[j] = this.notchY[j] + margin * 2 + this.taxBox.bounds.Height + this.taxBoxHeader.bounds.Height;
			}
			this.dragArea2 = new Rectangle(this.notchX2[0] - this.smallIconBox.bounds.Width, this.notchY2[0] - this.smallIconBox.bounds.Height * 2, this.notchX2[10] - this.notchX2[0] + this.smallIconBox.bounds.Width * 2, this.smallIconBox.bounds.Height * 4);
			int headerX = base.finalBounds.X + (GameOptions.screenWidth - base.finalBounds.X) / 2 + margin;
			// The position given here is replaced by the Move two lines below.
			this.header = new ColouredUIElement("", "shipPanelHeader", "", headerX, base.finalBounds.Y);
			int num4 = (int)(Shared.uiScale * 16f);
			this.header.Move(base.finalBounds.X + 2, base.finalBounds.Y + 2);
			this.acceptButton = new ColouredUIElement("Menus\\Button", 0, 0);
			// The Accept button's right edge sits at the midpoint between the window's left edge
			// and the screen's right edge, and its bottom sits one margin above the header's
			// bottom.
			this.acceptButton.Move(base.finalBounds.Left + (GameOptions.screenWidth - base.finalBounds.Left) / 2 - this.acceptButton.bounds.Width, this.header.bounds.Bottom - margin - this.acceptButton.bounds.Height);
			this.acceptButton.AddText(12f, true, "Accept", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);
			// Cancel starts 30 scaled pixels right of that same midpoint and shares Accept's y, so
			// the two buttons don't overlap.
			this.closeButton = new ColouredUIElement("Menus\\Button", base.finalBounds.Left + (GameOptions.screenWidth - base.finalBounds.Left) / 2 + (int)(30f * Shared.uiScale), this.header.bounds.Bottom - margin - this.acceptButton.bounds.Height);
			this.closeButton.AddText(12f, true, "Cancel", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);
			// Inactive until Open, so HandleInput and the content part of Draw do nothing before
			// then.
			base.activated = false;
		}

		public override void Open()
		{
			// Races of the Robotic archetype never get this window. Open returns before any state
			// changes.
			if (Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
			{
				return;
			}
			// Closes any ship or system window that is open or still animating, using the standard
			// animation frame count.
			if (Game1.galaxyScreen.shipWindow != null && (Game1.galaxyScreen.shipWindow.activated || Game1.galaxyScreen.shipWindow.animating))
			{
				Game1.galaxyScreen.shipWindow.CloseSilently(GameOptions.timerWindowAnimationFrames);
			}
			if (Game1.galaxyScreen.shipWindow2 != null && (Game1.galaxyScreen.shipWindow2.activated || Game1.galaxyScreen.shipWindow2.animating))
			{
				Game1.galaxyScreen.shipWindow2.CloseSilently(GameOptions.timerWindowAnimationFrames);
			}
			if (Game1.galaxyScreen.shipInfoWindow != null && (Game1.galaxyScreen.shipInfoWindow.background.activated || Game1.galaxyScreen.shipInfoWindow.background.animating))
			{
				Game1.galaxyScreen.shipInfoWindow.CloseSilently(GameOptions.timerWindowAnimationFrames);
			}
			if (Game1.galaxyScreen.systemWindow != null && (Game1.galaxyScreen.systemWindow.activated || Game1.galaxyScreen.systemWindow.animating))
			{
				Game1.galaxyScreen.systemWindow.CloseSilently(GameOptions.timerWindowAnimationFrames);
			}
			if (Game1.galaxyScreen.systemWindow2 != null && (Game1.galaxyScreen.systemWindow2.activated || Game1.galaxyScreen.systemWindow2.animating))
			{
				Game1.galaxyScreen.systemWindow2.CloseSilently(GameOptions.timerWindowAnimationFrames);
			}
			// Repeats the constructor's bounds setup, so the frame follows the current screen size
			// and uiScale. Notch positions and drag areas keep their constructor values.
			this.bounds = new Rectangle(MainUI.moneyIcon.bounds.Center.X, MainUI.moneyIcon.bounds.Center.Y, 0, 0);
			base.finalBounds.X = GameOptions.screenWidth - (int)((float)this.background.whiteImage.Width * Shared.uiScale);
			base.finalBounds.Y = GameOptions.screenHeight / 2 - (int)((float)this.background.whiteImage.Height * Shared.uiScale) / 2;
			base.finalBounds.Width = (int)((float)this.background.whiteImage.Width * Shared.uiScale);
			base.finalBounds.Height = (int)((float)this.background.whiteImage.Height * Shared.uiScale);
			base.finalBounds.X = (int)((float)MainUI.researchMenu.bounds.Right + 16f * Shared.uiScale);
			base.activated = true;
			base.AnimateTo(300, base.finalBounds);
			// Selected and original start equal. The original pair is what Close writes back.
			this.selectedTaxRate = Level.races[Level.myRace].taxFromGDP;
			this.originalTaxRate = Level.races[Level.myRace].taxFromGDP;
			this.selectedTaxRateMetal = Level.races[Level.myRace].productionTax;
			this.originalTaxRateMetal = Level.races[Level.myRace].productionTax;
			// With the selected rates equal to the race's own, these calls mainly refresh the
			// planet counts, the tooltips and the metal figures for the first Draw.
			this.CheckMorale();
			this.CheckMetal();
		}

		/// <summary>
		/// Animates back into the money icon and restores the original rates. Because dragging
		/// writes rates into the race as it happens, this restore is what undoes an unaccepted
		/// change.
		/// </summary>
		public void Close()
		{
			base.AnimateTo(300, new Rectangle(MainUI.moneyIcon.bounds.Center.X, MainUI.moneyIcon.bounds.Center.Y, 0, 0));
			base.activated = false;
			Level.races[Level.myRace].taxFromGDP = this.originalTaxRate;
			Level.races[Level.myRace].productionTax = this.originalTaxRateMetal;
			Level.RefreshMoneyPerTurn();
		}

		public void HandleInput()
		{
			if (!base.activated)
			{
				return;
			}
			int mouseX = MouseHandler.GetMouseX();
			MouseHandler.GetMouseXDelta();
			int mouseY = MouseHandler.GetMouseY();
			MouseHandler.GetMouseYDelta();
			MouseHandler.GetMouseScrollDelta();
			bool leftPressed = MouseHandler.IsButtonPressed(MouseButton.LEFT);
			bool leftHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);
			bool leftReleased = MouseHandler.IsButtonReleased(MouseButton.LEFT);
			bool rightPressed = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
			bool rightHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);
			// Raises the shared interaction flag whenever a left or right button is pressed or
			// held over the window's bounds.
			if (this.bounds.Contains(mouseX, mouseY) && (leftPressed || leftHeld || rightPressed || rightHeld))
			{
				Shared.interactedWithMenu = true;
			}
			// Both buttons act on release, not on press.
			if (leftReleased && this.closeButton.bounds.Contains(mouseX, mouseY))
			{
				this.Close();
			}
			// Copying selected into original before Close makes Close write back the accepted
			// values rather than undo them.
			if (leftReleased && this.acceptButton.bounds.Contains(mouseX, mouseY))
			{
				this.originalTaxRate = this.selectedTaxRate;
				this.originalTaxRateMetal = this.selectedTaxRateMetal;
				this.Close();
			}
			if (leftHeld && this.dragArea.Contains(mouseX, mouseY))
			{
				// Nearest-notch search. All notches share one y, so in effect this picks the
				// nearest x. With the constructor example's spacing of 132, a mouse at x 1250
				// picks notch 5, which means 50%. On a tie the strict < keeps the lower index.
				int nearestNotch = -1;
				float nearestDistance = float.MaxValue;
				for (int i = 0; i < 11; i++)
				{
					float distance = Vector2.Distance(new Vector2((float)mouseX, (float)mouseY), new Vector2((float)this.notchX[i], (float)this.notchY[i]));
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearestNotch = i;
					}
				}
				// Recalculates only when the snapped notch changes, so holding the button still
				// does not redo the planet scan every frame.
				if (nearestNotch >= 0 && nearestNotch * 10 != this.selectedTaxRate)
				{
					this.selectedTaxRate = nearestNotch * 10;
					this.CheckMorale();
				}
			}
			if (leftHeld && this.dragArea2.Contains(mouseX, mouseY))
			{
				int nearestNotch = -1;
				float nearestDistance = float.MaxValue;
				for (int j = 0; j < 11; j++)
				{
					float distance = Vector2.Distance(new Vector2((float)mouseX, (float)mouseY), new Vector2((float)this.notchX2[j], (float)this.notchY2[j]));
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearestNotch = j;
					}
				}
				if (nearestNotch >= 0 && nearestNotch * 10 != this.selectedTaxRateMetal)
				{
					// A metal change also reruns CheckMorale, which rewrites the GDP rate and
					// rebuilds the planet counts and tooltips.
					this.selectedTaxRateMetal = nearestNotch * 10;
					this.CheckMetal();
					this.CheckMorale();
				}
			}
		}

		/// <summary>
		/// Writes the selectedTaxRate field, not the argument, into the race, then recomputes money
		/// per turn so the income Draw shows follows the slider.
		/// </summary>
		private void SetTaxRate(float proposedTaxRate)
		{
			Level.races[Level.myRace].taxFromGDP = this.selectedTaxRate;
			Level.RefreshMoneyPerTurn();
		}

		/// <summary>
		/// Same as SetTaxRate, for the metal rate field.
		/// </summary>
		private void SetMetalTaxRate(float proposedTaxRate)
		{
			Level.races[Level.myRace].productionTax = this.selectedTaxRateMetal;
			Level.RefreshMoneyPerTurn();
		}

		public void Draw(Color white, Color uiColour, bool justStencillableParts, float fadealpha)
		{
			// Animation advances before the visibility check, so a closing window keeps shrinking
			// until animating ends.
			this.background.Animate();
			base.Animate();
			if (!base.activated && !base.animating)
			{
				return;
			}
			// The stencil pass draws only the base frame and ends the sprite batch here.
			if (justStencillableParts)
			{
				base.Draw(white, uiColour);
				SpriteBatchXNA.End();
				return;
			}
			// The contents fade with whichever is lower, the open transition or the caller's fade.
			float alpha = Math.Min(base.transition, fadealpha);
			Color c = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, alpha));
			Color redTint = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, alpha));
			Color col = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, alpha));
			// Sliders and labels are drawn only once the window has finished animating.
			if (!base.animating)
			{
				this.header.Draw(c, col, 0);
				this.closeButton.Draw(c, col, 0);
				this.acceptButton.Draw(c, col, 0);
				int margin = (int)(Shared.uiScale * 10f);
				Shared.DrawText(16f, true, "Empire Economy", new Vector2((float)GameOptions.screenWidth - ((float)GameOptions.screenWidth - base.finalBounds.X - 40f * Shared.uiScale) / 2f, (float)this.header.bounds.Y + Shared.uiScale * 34f), c, Shared.CentreAxis.bothAxes, true);
				SpriteBatchXNA.DrawLine(new Vector2((float)this.notchX[0], (float)this.notchY[0]), new Vector2((float)this.notchX[10], (float)this.notchY[10]), Color.White, 2f);
				// The end notches are twice as tall: with margin 10, the ends span 40 pixels and
				// the inner notches 20.
				for (int i = 0; i < 11; i++)
				{
					int notchHalfHeight = margin;
					if (i == 0 || i == 10)
					{
						notchHalfHeight *= 2;
					}
					SpriteBatchXNA.DrawLine(new Vector2((float)this.notchX[i], (float)(this.notchY[i] - notchHalfHeight)), new Vector2((float)this.notchX[i], (float)(this.notchY[i] + notchHalfHeight)), Color.White, 2f);
				}
				// The handle is half the icon's scaled width, centred on the notch x by a
				// quarter-width offset, and the icon's full scaled height, centred on the line. A
				// 40x60 image at uiScale 1 gives a 20x60 rectangle starting 10 left of the notch
				// and 30 above it.
				Rectangle taxHandle = new Rectangle((int)((float)this.notchX[this.selectedTaxRate / 10] - (float)this.mediumIconBox.whiteImage.Width * 0.25f * Shared.uiScale), (int)((float)this.notchY[this.selectedTaxRate / 10] - (float)this.mediumIconBox.whiteImage.Height * 0.5f * Shared.uiScale), (int)((float)this.mediumIconBox.whiteImage.Width * 0.5f * Shared.uiScale), (int)((float)this.mediumIconBox.whiteImage.Height * Shared.uiScale));
				SpriteBatchXNA.Draw(this.mediumIconBox.whiteImage, taxHandle, Color.White);
				// One taxBoxHeader element is moved and relabelled four times per frame. The
				// income label is placed from taxBoxMetal, and the morale label from the header's
				// own previous bounds, so the order of these blocks matters.
				this.taxBoxHeader.Move(this.notchX[0] - margin * 4 - this.taxBox.bounds.Width, this.notchY[0] - this.taxBox.bounds.Height / 2 - this.taxBoxHeader.bounds.Height / 2);
				this.taxBoxHeader.AddText(14f, false, "Tax Citizens:", Color.Gray, Color.White);
				this.taxBoxHeader.Draw(Color.White, Color.White, 0);
				this.taxBoxGDP.Move(this.taxBoxHeader.bounds.X, this.taxBoxHeader.bounds.Bottom);
				this.taxBoxGDP.AddText(14f, true, this.selectedTaxRate + "% GDP", Color.Gray, Color.White);
				this.taxBoxGDP.Draw(Color.White, Color.White, 0);
				SpriteBatchXNA.DrawLine(new Vector2((float)this.notchX2[0], (float)this.notchY2[0]), new Vector2((float)this.notchX2[10], (float)this.notchY2[10]), Color.White, 2f);
				for (int j = 0; j < 11; j++)
				{
					int notchHalfHeight = margin;
					if (j == 0 || j == 10)
					{
						notchHalfHeight *= 2;
					}
					SpriteBatchXNA.DrawLine(new Vector2((float)this.notchX2[j], (float)(this.notchY2[j] - notchHalfHeight)), new Vector2((float)this.notchX2[j], (float)(this.notchY2[j] + notchHalfHeight)), Color.White, 2f);
				}
				Rectangle metalTaxHandle = new Rectangle((int)((float)this.notchX2[this.selectedTaxRateMetal / 10] - (float)this.mediumIconBox.whiteImage.Width * 0.25f * Shared.uiScale), (int)((float)this.notchY2[this.selectedTaxRateMetal / 10] - (float)this.mediumIconBox.whiteImage.Height * 0.5f * Shared.uiScale), (int)((float)this.mediumIconBox.whiteImage.Width * 0.5f * Shared.uiScale), (int)((float)this.mediumIconBox.whiteImage.Height * Shared.uiScale));
				SpriteBatchXNA.Draw(this.mediumIconBox.whiteImage, metalTaxHandle, Color.White);
				this.taxBoxHeader.Move(this.notchX2[0] - margin * 4 - this.taxBox.bounds.Width, this.notchY2[0] - this.taxBox.bounds.Height / 2 - this.taxBoxHeader.bounds.Height / 2);
				this.taxBoxHeader.AddText(14f, false, "Tax Industry:", Color.Gray, Color.White);
				this.taxBoxHeader.Draw(Color.White, Color.White, 0);
				this.taxBoxMetal.Move(this.taxBoxHeader.bounds.X, this.taxBoxHeader.bounds.Bottom);
				this.taxBoxMetal.AddText(14f, true, "-" + this.selectedTaxRateMetal + "% Metal", Color.Gray, Color.White);
				this.taxBoxMetal.Draw(Color.White, Color.White, 0);
				int spaceMoneyPerTurn = Level.races[Level.myRace].spaceMoneyPerTurn;
				this.taxBoxHeader.Move(this.taxBoxMetal.bounds.X + this.taxBoxMetal.bounds.Width / 2, this.taxBoxMetal.bounds.Bottom + margin * 4);
				this.taxBoxHeader.AddText(14f, false, "Tax Income:", Color.Gray, Color.White);
				this.taxBoxHeader.Draw(Color.White, Color.White, 0);
				this.taxBox.Move(this.taxBoxHeader.bounds.X, this.taxBoxHeader.bounds.Bottom);
				// Clearing the element's text leaves the box empty, so only the value drawn by
				// DrawTextInBox appears in it. taxBox is reused for both income and morale.
				this.taxBox.text = "";
				Shared.DrawTextInBox(14f, true, spaceMoneyPerTurn + " BC/Turn", this.taxBox.bounds, Color.White, Shared.CentreAxis.bothAxes, true);
				this.taxBox.Draw(Color.White, Color.White, 0);
				// Displayed morale cost is twice the GDP rate, 10 less when tax policies are
				// enabled, floored at 0. At 30% with policies that is 60 - 10 = 50, shown as
				// "-50%". At 0% with policies it is -10, floored to 0 and shown as "0%".
				int moralePenalty = this.selectedTaxRate * 2;
				if (Level.races[Level.myRace].enableTaxPolicies)
				{
					moralePenalty -= 10;
				}
				if (moralePenalty < 0)
				{
					moralePenalty = 0;
				}
				string moraleText = "-" + moralePenalty + "%";
				// Only a zero penalty reaches here after the floor, and it prints without a minus
				// sign.
				if (moralePenalty <= 0)
				{
					moraleText = moralePenalty + "%";
				}
				this.taxBoxHeader.Move(this.taxBoxHeader.bounds.Right + margin * 4, this.taxBoxHeader.bounds.Y);
				this.taxBoxHeader.AddText(14f, false, "Morale:", Color.Gray, Color.White);
				this.taxBoxHeader.Draw(Color.White, Color.White, 0);
				this.taxBox.Move(this.taxBoxHeader.bounds.X, this.taxBoxHeader.bounds.Bottom);
				Shared.DrawTextInBox(14f, true, moraleText, new Rectangle(this.taxBox.bounds.X, this.taxBox.bounds.Y, (int)((float)this.taxBox.bounds.Width * 0.75f), this.taxBox.bounds.Height), Color.White, Shared.CentreAxis.bothAxes, true);
				this.taxBox.Draw(Color.White, Color.White, 0);
				// Warning if any planet is red, otherwise exclaim if any is orange, otherwise
				// tick. All three are placed using the tick's size.
				ColouredUIElement statusIcon = this.tick;
				if (this.numberOrange > 0)
				{
					statusIcon = this.exclaim;
				}
				if (this.numberRed > 0)
				{
					statusIcon = this.warning;
				}
				statusIcon.Move(this.taxBox.bounds.Center.X + this.tick.bounds.Width / 2, this.taxBox.bounds.Center.Y - this.tick.bounds.Height / 2);
				statusIcon.Draw(Color.White, Color.White, 0);
			}
			// The base frame is drawn after the contents in both the animating and the settled
			// case.
			base.Draw(white, col);
		}

		public void CheckMetal()
		{
			// Pushes the metal rate into the race before reading the cache. With 137 tons at 30%,
			// metalTax is 41.1, truncated to 41.
			this.SetMetalTaxRate((float)this.selectedTaxRateMetal);
			this.metalTotal = 0;
			this.metalTax = 0;
			this.metalTotal = Level.races[Level.myRace].metalPerTurnCache;
			this.metalTax = (int)((float)this.metalTotal * (float)this.selectedTaxRateMetal / 100f);
		}

		public void CheckMorale()
		{
			// selectedNotch is computed here but not used later in this method.
			int selectedNotch = this.selectedTaxRate / 10;
			// Both rates go into the race before the scan, so the race fields inside the loop
			// already hold the selected values.
			this.SetTaxRate((float)this.selectedTaxRate);
			this.SetMetalTaxRate((float)this.selectedTaxRateMetal);
			this.numberOrange = 0;
			this.numberRed = 0;
			for (int i = 0; i < Level.galaxy.stars.Count; i++)
			{
				for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
				{
					// Only planets that exist and belong to the player are counted.
					if (Level.galaxy.stars[i].planets[j].exists && Level.galaxy.stars[i].planets[j].owner == Level.myRace)
					{
						Planet planet = Level.galaxy.stars[i].planets[j];
						List<Module> modules = Planet.WorkOutShipModulesAffectingPlanet(planet);
						int projectedMorale = planet.morale;
						int currentTaxEffect = Level.races[planet.owner].taxFromGDP;
						// Effective tax is the rate minus 10 when tax policies are enabled,
						// floored at 0. A 30% rate with policies gives 20, and 5% gives 0.
						if (Level.races[planet.owner].enableTaxPolicies)
						{
							currentTaxEffect -= 10;
						}
						if (currentTaxEffect < 0)
						{
							currentTaxEffect = 0;
						}
						projectedMorale += currentTaxEffect;
						int selectedTaxEffect = this.selectedTaxRate;
						if (Level.races[planet.owner].enableTaxPolicies)
						{
							selectedTaxEffect -= 10;
						}
						if (selectedTaxEffect < 0)
						{
							selectedTaxEffect = 0;
						}
						projectedMorale -= selectedTaxEffect;
						// Thresholds: below 100 counts as orange, and below 50 also counts as red,
						// so red is always a subset of orange.
						if (projectedMorale < 100)
						{
							this.numberOrange++;
							if (projectedMorale < 50)
							{
								this.numberRed++;
							}
						}
					}
				}
			}
			// Only one tooltip is registered per call, and the red case wins. The wording switches
			// between singular and plural on a count of 1. When both counts are zero nothing is
			// re-registered, and the tick keeps its constructor tooltip.
			if (this.numberRed == 1)
			{
				MainUI.tooltips.Register(this.warning, "Morale Warning", string.Concat(new object[]
				{
					this.numberRed,
					" planet will drop below 50% morale at this tax level, which will make the planet easier to conquer and lead to strike actions and civil disturbances."
				}));
				return;
			}
			if (this.numberRed > 0)
			{
				MainUI.tooltips.Register(this.warning, "Morale Warning", string.Concat(new object[]
				{
					this.numberRed,
					" planets will drop below 50% morale at this tax level, which will make the planet easier to conquer and lead to strike actions and civil disturbances."
				}));
				return;
			}
			if (this.numberOrange == 1)
			{
				MainUI.tooltips.Register(this.exclaim, "Morale Problems", string.Concat(new object[]
				{
					this.numberOrange,
					" planet will drop below 100% morale at this tax level, which will make the planet easier to conquer and could lead to minor civil disturbances."
				}));
				return;
			}
			if (this.numberOrange > 0)
			{
				MainUI.tooltips.Register(this.exclaim, "Morale Problems", string.Concat(new object[]
				{
					this.numberOrange,
					" planets will drop below 100% morale at this tax level, which will make the planet easier to conquer and could lead to minor civil disturbances."
				}));
			}
		}
	}
}
