/*
 * Manages one animated tooltip panel that can show plain text, text with an icon, or detailed
 * cards for a planet, colony, building, infrastructure, deposit or colony blueprint. A caller
 * loads content with Switch, which stores the payload and the TooltipType, then starts the open
 * animation with Open or OpenFrom, and later ends it with Close. HandleInput runs Update, which
 * steps the background animation, derives alpha from it and counts the open and close delays, and
 * then sets shouldDraw from the background's state. Draw dispatches on type to one private layout
 * routine; these routines share the scratch UI elements and place rows downward using a running y
 * coordinate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Predestination
{
	/// <summary>
	/// Holds the payload for whichever tooltip type is current. Switch fills only the field that
	/// matches the type. HandleInput nulls all payload fields and resets type to Text once the
	/// background is neither animating nor activated.
	/// </summary>
	public class TooltipWindow
	{
		/// <summary>
		/// background is the element that is actually drawn and animated. Initialise points it at
		/// backgroundLarge, and DrawTooltipDeposit checks whether it is backgroundSmall to choose
		/// between bold and regular text.
		/// </summary>
		public ColouredUIElement background, backgroundSmall, backgroundLarge;
		/// <summary>
		/// Text payload for the Text, TextIcon and TextIconSplit types. notificationBigString is
		/// read only by the split layout, which draws it as the large centred line above the body.
		/// </summary>
		private string notificationString, notificationTitle, notificationBigString;
		/// <summary>
		/// Inner area for plain text. Initialise insets it by a tenth on every side, but Draw
		/// rebuilds it every frame with a twentieth inset on the left and right, so the Initialise
		/// value lasts only until the first draw.
		/// </summary>
		private Rectangle textBoundingBox;
		public bool forceActivated;
		private Texture2D icon;
		/// <summary>
		/// Payload references set by Switch for the planet-screen and galaxy types. Each is cast
		/// from the object passed to Switch, so that object must be of the matching class.
		/// </summary>
		public Infrastructure infrastructure;
		public ColonyBlueprint blueprint;
		public Colony city;
		public Planet planet;
		public Deposit deposit;
		public Building building;

		/// <summary>
		/// Shared layout pieces. Each draw routine calls Move on them before use, so a position is
		/// only meaningful within the call that placed it.
		/// </summary>
		private ColouredUIElement iconBox, bigMediumIconBox, smallIconBox, mediumIconBox;
		private ColouredUIElement leftHeader;
		private ColouredUIElement header;
		private ColouredUIElement leftHeaderShort;
		private ColouredUIElement metalIcon, moneyIcon, energyIcon, foodIcon, popIcon;

		//behaviour
		private bool disableClicking, disableMapMovement, pauseGame, isOpening, isActive;
		/// <summary>
		/// Controls whether Draw does anything. HandleInput overwrites it after Update on every
		/// call, using the background's animating and activated flags, so values that Update sets
		/// here are short-lived.
		/// </summary>
		public bool shouldDraw;
		/// <summary>
		/// frameDelayBeforeKeyboardInput counts down the open animation, during which Enter is
		/// ignored. framesBeforeClose counts down the close animation; -1 means no close has been
		/// started.
		/// </summary>
		private int frameDelayBeforeKeyboardInput, framesBeforeClose;
		/// <summary>
		/// Latched dialog outcome. HandleInput sets it to CLOSE on Enter, and Update then calls
		/// Close while it is not NONE. Only Open resets it to NONE.
		/// </summary>
		private DialogResult result;

		/// <summary>
		/// Kept between frames, so a Text tooltip without a title still places its body text from
		/// the last stored title position.
		/// </summary>
		private Vector2 titlePosition;
		/// <summary>
		/// Fade value used in every colour the draw routines build. It is set to 1 minus the
		/// background's percentageOfInitial while the background animates; DrawTooltipPlanet forces
		/// it to 1 when given a location override.
		/// </summary>
		public float alpha;
		public TooltipType type;
		/// <summary>
		/// When true, the three disable flags are never copied from the constructor arguments, and
		/// Update never writes Shared.paused. Close still clears Shared.paused regardless of this
		/// flag.
		/// </summary>
		private bool dontusedisables;
		//stuff for planets

		public List<Texture2D> planetIcons;
		public Texture2D starIcon;

		/// <summary>
		/// Builds a text tooltip. dontusedisables must be stored before Initialise runs, because
		/// Initialise reads it to decide whether to keep the pause and input flags.
		/// </summary>
		public TooltipWindow(string backgroundImageSmall, string backgroundImageLarge, string popupText, bool disableClicking, bool disableMapMovement, 
			bool pauseGame, bool dontusedisables)
		{
			this.dontusedisables = dontusedisables;
			type = TooltipType.Text;
			Initialise(backgroundImageSmall, backgroundImageLarge, popupText, disableClicking, disableMapMovement, pauseGame);
		}

		/// <summary>
		/// Creates both background sizes centred on the screen and derives the first text area from
		/// the large one. It also resets the dialog state and loads every UI element and preview
		/// texture the draw routines use, so it must finish before any Draw call.
		/// </summary>
		private void Initialise(string backgroundnameSmall, string backgroundnameLarge, string popupText, bool disableClicking, bool disableMapMovement, bool pauseGame)
		{
			notificationTitle = "";

			backgroundSmall = new ColouredUIElement ("blank", backgroundnameSmall, "blank", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
			backgroundSmall.Centre ();
			backgroundLarge = new ColouredUIElement ("blank", backgroundnameLarge, "blank", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
			backgroundLarge.Centre ();
			// The large background is the default, and the text area below is measured from it.
			background = backgroundLarge;

			notificationString = popupText;
			// Example: a 600 by 400 background at (100, 50) gives a text box at (160, 90) sized
			// 480 by 320, trimming a tenth from each side.
			textBoundingBox = new Rectangle(background.finalBounds.X + background.finalBounds.Width/10, background.finalBounds.Y + background.finalBounds.Height/10,
				background.finalBounds.Width-background.finalBounds.Width/5, background.finalBounds.Height-background.finalBounds.Height/5);
			// With dontusedisables set, the three flags keep their default value of false.
			if (!dontusedisables) {
				this.disableClicking = disableClicking;
				this.disableMapMovement = disableMapMovement;
				this.pauseGame = pauseGame;
			}
			isActive = false;
			// -1 keeps the close countdown idle, because Update acts only on values of 0 or more.
			framesBeforeClose = -1;
			result = DialogResult.NONE;


			leftHeader = new ColouredUIElement ("PlanetScreen\\Tooltip Left Header", 0, 0);
			leftHeaderShort = new ColouredUIElement ("PlanetScreen\\Tooltip Left Header Short", 0, 0);
			header = new ColouredUIElement ("PlanetScreen\\Tooltip Header", 0, 0);
			iconBox = new ColouredUIElement ("PlanetScreen\\Small Territory Icon", 0, 0);
			smallIconBox = new ColouredUIElement ("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);
			mediumIconBox = new ColouredUIElement ("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
			bigMediumIconBox = new ColouredUIElement ("PlanetScreen\\Medium Territory Icon", 0, 0);
			popIcon = new ColouredUIElement ("", "populationicon", "", 0, 0);
			metalIcon = new ColouredUIElement ("", "metalicon", "", 0, 0);
			moneyIcon = new ColouredUIElement ("", "moneyicon", "", 0, 0);
			energyIcon = new ColouredUIElement ("", "powericonon", "", 0, 0);
			foodIcon = new ColouredUIElement ("", "foodicon", "", 0, 0);
			//planet stuffs

			planetIcons = new List<Texture2D>();
			// DrawTooltipPlanet indexes these previews by the planet's environment type cast to
			// int, so files 0 to 12 are loaded in that order. The list must cover every value used
			// there.
			for (int i = 0; i < 13; i++) {
				planetIcons.Add (Shared.Content.Load<Texture2D> ("PlanetMaps\\SmallPreviews\\"+i+".png"));
			}
			starIcon = Shared.Content.Load<Texture2D> ("PlanetMaps\\SmallPreviews\\invalid.png");
		}

		/// <summary>
		/// Per-frame entry point. It advances state through Update, then shows the window only
		/// while the background is animating or activated. It returns CLOSE on a frame where Enter
		/// is pressed after the open delay has run out; every other call returns NONE.
		/// </summary>
		public DialogResult HandleInput(int cursorX, int cursorY, bool mouseClicked, bool isEnterPressed)
		{
			Update();
			// This replaces whatever Update set for shouldDraw, so visibility follows the
			// background element alone.
			if (background.animating || background.activated)
				shouldDraw = true;
			else
			{
				shouldDraw = false;
				// Once the close animation has finished, the payloads are dropped and the type
				// falls back to Text. Nothing from the previous tooltip is drawn again until the
				// next Switch.
				building = null;
				infrastructure = null;
				blueprint = null;
				city = null;
				planet = null;
				deposit = null;
				type = TooltipType.Text;
			}

			DialogResult result = DialogResult.NONE;
			// Enter is honoured only after the window is active and the open countdown has reached
			// zero, so pressing Enter during the open animation has no effect.
			if (isActive && frameDelayBeforeKeyboardInput <= 0)
			{
				if (isEnterPressed && frameDelayBeforeKeyboardInput <= 0)
				{
					// Storing CLOSE in the field makes the next Update call Close; the local copy
					// is what this call returns.
					this.result = DialogResult.CLOSE;
					result = DialogResult.CLOSE;
				}
				if (disableClicking)
					mouseClicked = false;
			}
			return result;
		}

		/// <summary>
		/// Loads new content without opening the window; which fields are written depends on type,
		/// and the type itself is committed last. Text types replace the title and strings, and the
		/// icon types also cast newobject to Texture2D. The planet and galaxy types cast newobject
		/// to their class and leave the text fields untouched. An object of the wrong class makes
		/// the cast throw InvalidCastException.
		/// </summary>
		public void Switch(TooltipType type, string newtitle,string newstring, string newbigstring, object newobject){
			
			if (type == TooltipType.Text) {
				notificationTitle = newtitle;
				notificationString = newstring;
			}
			if (type == TooltipType.TextIcon) {
				// A null newobject passes the cast, but the icon layouts read icon.Width, so these
				// types need a real texture.
				icon = (Texture2D)newobject;
				notificationTitle = newtitle;
				notificationString = newstring;
			}
			if (type == TooltipType.TextIconSplit) {
				icon = (Texture2D)newobject;
				notificationTitle = newtitle;
				notificationString = newstring;
				notificationBigString = newbigstring;
			}
			if (type == TooltipType.PlanetTooltipInfrastructure) {
				infrastructure = (Infrastructure)newobject;
			}
			if (type == TooltipType.PlanetTooltipDeposit) {
				deposit = (Deposit)newobject;
			}
			if (type == TooltipType.PlanetTooltipCity) {
				city = (Colony)newobject;
			}
			if (type ==TooltipType.PlanetTooltipBlueprint) {
				blueprint = (ColonyBlueprint)newobject;
			}
			if (type == TooltipType.GalaxyTooltipPlanet) {
				planet = (Planet)newobject;
			}
			if (type == TooltipType.PlanetTooltipBuilding) {
				building = (Building)newobject;
			}

			// The other payload fields are left as they were; only the one belonging to this type
			// is replaced.
			this.type = type;
		}

		/// <summary>
		/// Advances one frame in this order: it steps the background animation and alpha, closes a
		/// galaxy planet tooltip whose context has gone, and runs the open delay. After the delay
		/// it runs either the close countdown or the active state, depending on result.
		/// </summary>
		public void Update()
		{
			// alpha changes only while the background is animating. For example, a
			// percentageOfInitial of 0.25 gives alpha 0.75, and alpha keeps its last value once
			// the animation stops.
			if (background.animating) {
				background.Animate ();
				alpha = 1 - background.percentageOfInitial;
			}
			// This check runs only while the tooltip is fully open. A galaxy planet tooltip stays
			// while the colonies menu is opening or open. Otherwise it closes when the galaxy
			// screen is inactive, when the system window is not activated, or when planetOvered is
			// below 0.
			if (shouldDraw && background.activated && !background.animating) 
			{
				if (type == TooltipType.GalaxyTooltipPlanet) {
					if (MainUI.coloniesMenu.openingMenu || MainUI.coloniesMenu.menuOpen) {
						//don't close while the colonies menu is in use
					} else if (!GalaxyScreen.instance.IsActive) {
						Close ();
					} else if (!GalaxyScreen.instance.systemWindow.activated) {
						Close ();
					} else if (GalaxyScreen.instance.systemWindow.activated) {
						if (GalaxyScreen.instance.systemWindow.planetOvered < 0) {
							Close ();
						}
					}
				}

			}
			// During the open delay, the game's pause flag follows pauseGame every frame, unless
			// dontusedisables is set.
			if (frameDelayBeforeKeyboardInput > 0)
			{
				frameDelayBeforeKeyboardInput--;
				if (!dontusedisables) {
					Shared.paused = pauseGame;
				}
			}
			else
			{
				// After the open delay, the close countdown runs. When it reaches 0 it unpauses
				// the game (again subject to dontusedisables) and clears shouldDraw.
				// framesBeforeClose then stays at 0, so this branch repeats on later frames until
				// Close sets it again.
				if (framesBeforeClose > 0)
					framesBeforeClose--;
				else if (framesBeforeClose == 0)
				{
					if (!dontusedisables) {
						Shared.paused = false;
					}
					shouldDraw = false;
				}

				isOpening = false;


				// While no outcome is latched, every frame past the open delay marks the window
				// active and visible and reapplies the pause setting.
				if (this.result == DialogResult.NONE)
				{
					if (!dontusedisables) {
						Shared.paused = pauseGame;
					}
					isActive = true;
					shouldDraw = true;
				}
				else
				{
					// Close clears isActive, so once result is CLOSE, Close is called a single
					// time rather than every frame; this holds until Open resets result.
					if (isActive)
						Close();
				}
			}
		}

		/// <summary>
		/// Draws the current type when shouldDraw is set. The text area is rebuilt from finalBounds
		/// first, because the text layouts read it.
		/// </summary>
		public void Draw(bool showCloseButton)
		{
			if (shouldDraw) {
				// finalBounds is copied here and written back after drawing, so it ends each call
				// with the value it started with.
				Rectangle oldBounds = new Rectangle (background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);

				// Unlike the box from Initialise, this one is inset by a twentieth of the width on
				// each side: a 600-wide background gives X + 30 and a width of 540.
				textBoundingBox = new Rectangle (background.finalBounds.X + background.finalBounds.Width / 20, background.finalBounds.Y + background.finalBounds.Height / 10,
					background.finalBounds.Width - background.finalBounds.Width / 10, background.finalBounds.Height - background.finalBounds.Height / 5);


				if (type == TooltipType.Text)
					DrawTooltipText ();
				if (type == TooltipType.TextIcon)
					DrawTooltipTextIcon ();
				if (type == TooltipType.TextIconSplit)
					DrawTooltipTextIconSplit ();
				//planet tooltips!
				if (type == TooltipType.PlanetTooltipInfrastructure)
					DrawTooltipInfrastructure ();
				if (type == TooltipType.PlanetTooltipBuilding)
					DrawTooltipBuilding ();
				if (type == TooltipType.PlanetTooltipDeposit)
					DrawTooltipDeposit ();
				if (type == TooltipType.PlanetTooltipCity)
					DrawTooltipCity ();
				if (type == TooltipWindow.TooltipType.PlanetTooltipBlueprint)
					DrawTooltipBlueprint ();
				if (type == TooltipWindow.TooltipType.GalaxyTooltipPlanet)
					DrawTooltipPlanet();
				
				// Writes the saved copy back. background.bounds, which each routine rewrites, is
				// not restored.
				background.finalBounds = new Rectangle (oldBounds.X, oldBounds.Y, oldBounds.Width, oldBounds.Height);
			}
		}

		/// <summary>
		/// Sizes and draws a plain text box. The background height grows with the text and title
		/// but never falls below a quarter of the final width, and the height used is returned.
		/// </summary>
		private float DrawTooltipText()
		{
			if (notificationString == null)
				notificationString = "";
			if (notificationTitle == null)
				notificationTitle = "";
			float rtninBounds = 0;
			// Newlines are removed only for measuring; the drawn text keeps them.
			string s = notificationString.Replace ("\n", "");
			Vector2 stringMeasurement = Shared.MeasureString (14f, s);
			// Estimates the wrapped line count from the single-line width plus 15% slack, then
			// adds half a line. Example: 600 px of text in a 400 px box gives 690 / 400 = 1.725,
			// rounded up to 2, so 2.5 lines.
			float numLines = (int)Math.Ceiling ((stringMeasurement.X * 1.15f) / textBoundingBox.Width) + 0.5f;
			float textheight = 0;
			Color backgroundColour;
			if (notificationTitle.Length > 0) {
				Vector2 titleMeasurement = Shared.MeasureString (14f, notificationTitle);
				titlePosition = new Vector2 ((float)background.bounds.Center.X, (float)(background.bounds.Top + (titleMeasurement.Y / 2)));
				textheight += titleMeasurement.Y;
			}
			// Example: 20 px lines, 2.5 lines and a 20 px title need 50 + 40 = 90 px. An 800-wide
			// background has a floor of 200, so the panel is 200 px tall.
			if (background.finalBounds.Width / 4 < numLines * stringMeasurement.Y + textheight*2) {
				rtninBounds = (numLines * stringMeasurement.Y + textheight*2);
			} else {
				rtninBounds = background.finalBounds.Width / 4;
			}
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, (int)rtninBounds);
			// The body starts one and a quarter title heights below titlePosition.Y, which holds
			// the title's centre. With no title, textheight is 0, so the body starts at the stored
			// titlePosition.Y.
			textBoundingBox = new Rectangle (textBoundingBox.X, (int)(titlePosition.Y + textheight + textheight / 4f), textBoundingBox.Width, (int)rtninBounds);

			backgroundColour = new Color (1f, 1f, 1f, alpha);
			background.Draw(alpha);
			if (notificationTitle.Length > 0) {
				Shared.DrawText (14f, true, notificationTitle, titlePosition, backgroundColour, Shared.CentreAxis.xAxis);
			}
			Shared.DrawTextInBox (14f, false, notificationString, textBoundingBox, backgroundColour);
			return rtninBounds;
		}

		/// <summary>
		/// Lays out a title across the top, the icon in a box below it, and the message split in
		/// two parts. Words that fit beside the icon go there, and the rest flow underneath across
		/// the panel. The icon must have been set by Switch.
		/// </summary>
		private float DrawTooltipTextIcon()
		{
			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			int margin = (int)(10f * Shared.uiScale);

			string message = "";
			string title = "";

			if (notificationString != null)
				message = notificationString;
			if (notificationTitle != null)
				title = notificationTitle;
			// The title box is twice the measured title height and inset two margins on each side,
			// with the text centred both ways.
			Vector2 titleMeasurement = Shared.MeasureString (14f, true, title);
			Shared.DrawTextInBox (14f, true, title, new Rectangle (background.bounds.X + margin*2, background.bounds.Top + margin,
				background.bounds.Width-margin*4, (int)(titleMeasurement.Y*2f)), black, Shared.CentreAxis.bothAxes,true);

			//Draw first bit

			bigMediumIconBox.Move (background.bounds.X + margin * 2, (int)(background.bounds.Top + titleMeasurement.Y * 2f + margin));


			// The icon keeps its own pixel size, scaled by uiScale and centred on the icon box, so
			// a large texture can spill past the box.
			Rectangle iconLocation = new Rectangle((int)(bigMediumIconBox.bounds.Center.X - icon.Width * Shared.uiScale * 0.5f),
				(int)(bigMediumIconBox.bounds.Center.Y - icon.Height * Shared.uiScale * 0.5f),
				(int)(icon.Width * Shared.uiScale), (int)(icon.Height * Shared.uiScale));

			SpriteBatchXNA.Draw (icon, iconLocation, black);

			float stringSize = 12f;
			bool wantBold = true;
			// Text area to the right of the icon. It runs from one margin after the icon box to
			// one margin before the panel's right edge, and is two margins taller than the icon
			// box.
			Rectangle box = new Rectangle(bigMediumIconBox.bounds.Right + margin, bigMediumIconBox.bounds.Top, background.bounds.Right-margin - (bigMediumIconBox.bounds.Right+margin), bigMediumIconBox.bounds.Height+margin*2);
			string[] brokenupString = message.Split (' ');
			string firstPart = "";
			string secondPart = "";
			int linesBuilt = brokenupString.Length;
			float height = 0f;
			// Greedy word fit: each trial adds the next word to firstPart and asks DrawTextInBox,
			// called with its extra flags, for the resulting height. The first word whose trial
			// height reaches the box height ends the loop, and its index is stored in linesBuilt.
			// Example: for "one two three four", if the trial with "three" no longer fits,
			// linesBuilt is 2 and "three four" go to the second part.
			for (int i = 0; i < brokenupString.Length; i++) {
				float tempHeight = Shared.DrawTextInBox (stringSize, wantBold, firstPart +" "+ brokenupString [i] + " ", box, Microsoft.Xna.Framework.Color.White, Shared.CentreAxis.none, true, 1f, true, false);
				if (tempHeight < box.Height) {
					firstPart = firstPart +" "+ brokenupString [i];
				} else {
					linesBuilt = i;
					i = brokenupString.Length + 1;
					break;
				}
				// height keeps the first trial's height, which the overflow box below uses as the
				// height of one line.
				if (height == 0) {
					height = tempHeight;
				}
			}
			// If every word fitted, linesBuilt equals the word count and secondPart stays empty.
			// Both parts begin with a space left over from the joining.
			for (int i = linesBuilt; i < brokenupString.Length; i++) {
				secondPart = secondPart +" "+ brokenupString [i];
			}

			// The overflow box starts at the icon box's left edge and is lifted two thirds of a
			// line height above the first box's bottom. Its height is measured from the first
			// box's bottom down to one margin above the panel's bottom.
			Rectangle boxSecond = new Rectangle(bigMediumIconBox.bounds.X, (int)(box.Bottom - height + height/3),
				background.bounds.Width-(bigMediumIconBox.bounds.X-background.bounds.X), (int)(background.bounds.Bottom-box.Bottom-margin));
			Shared.DrawTextInBox(stringSize,wantBold,firstPart,box, black, Shared.CentreAxis.none,true);
			Shared.DrawTextInBox(stringSize,wantBold,secondPart,boxSecond, black, Shared.CentreAxis.none,true);
			return 0f;
		}

		/// <summary>
		/// Uses the same frame as the icon layout, but draws notificationBigString large and
		/// centred in a box level with the icon, with notificationString filling the area below. No
		/// word splitting is done here.
		/// </summary>
		private float DrawTooltipTextIconSplit()
		{
			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			int margin = (int)(10f * Shared.uiScale);

			string message = "";
			string title = "";
			string message2 = "";

			if (notificationString != null)
				message = notificationString;
			if (notificationTitle != null)
				title = notificationTitle;
			if (notificationBigString != null)
				message2 = notificationBigString;
			Vector2 titleMeasurement = Shared.MeasureString (14f, true, title);
			Shared.DrawTextInBox (18f, true, title, new Rectangle (background.bounds.X + margin*2, background.bounds.Top + margin,
				background.bounds.Width-margin*4, (int)(titleMeasurement.Y*2f)), black, Shared.CentreAxis.bothAxes,true);

			//Draw first bit

			bigMediumIconBox.Move (background.bounds.X + margin *4 , (int)(background.bounds.Top + titleMeasurement.Y * 2f + margin/2));


			Rectangle iconLocation = new Rectangle((int)(bigMediumIconBox.bounds.Center.X - icon.Width * Shared.uiScale * 0.5f),
				(int)(bigMediumIconBox.bounds.Center.Y - icon.Height * Shared.uiScale * 0.5f),
				(int)(icon.Width * Shared.uiScale), (int)(icon.Height * Shared.uiScale));

			SpriteBatchXNA.Draw (icon, iconLocation, black);

			float stringSize = 12f;
			bool wantBold = true;
			// Both boxes start at the icon box's left edge and are narrowed by that same left
			// offset on the right side, so they sit centred in the panel.
			Rectangle box = new Rectangle(bigMediumIconBox.bounds.X, bigMediumIconBox.bounds.Top, background.bounds.Width - (bigMediumIconBox.bounds.X-background.bounds.X)*2, bigMediumIconBox.bounds.Height);

			Rectangle boxSecond = new Rectangle(bigMediumIconBox.bounds.X, (int)(box.Bottom + margin),
				background.bounds.Width-(bigMediumIconBox.bounds.X-background.bounds.X)*2, (int)(background.bounds.Bottom-box.Bottom-margin*2));
			// The big string is drawn at 1.5 times the body size, so 12 points becomes 18.
			Shared.DrawTextInBox(stringSize+stringSize/2f,wantBold,message2,box, black, Shared.CentreAxis.bothAxes,true);
			Shared.DrawTextInBox(stringSize,wantBold,message,boxSecond, black, Shared.CentreAxis.none,true);
			return 0f;
		}

		/// <summary>
		/// Infrastructure card: a title, a description beside the icon frame, then rows that depend
		/// on whether the building is built. Built infrastructure shows staffing, power, net money
		/// and a status line. Unbuilt infrastructure shows required deposits, bonus deposits,
		/// allowed environments, and base staff and power. The model is drawn last, with the sprite
		/// batch ended.
		/// </summary>
		private void DrawTooltipInfrastructure()
		{
			// The home planet of race 0 is passed to DrawBuilding2D, in the slot that DrawBuilding
			// names planetForLighting.
			Planet myPlanet = Level.galaxy.stars[Level.races [0].homeSystem].planets[Level.races [0].homePlanet];

			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			float margin = 10f * Shared.uiScale;

			string title = infrastructure.name;
			Vector2 titleMeasurement = Shared.MeasureString (14f, true, title);
			Shared.DrawText (14f, true, title, new Vector2 ((float)background.bounds.Center.X, (float)(background.bounds.Top + titleMeasurement.Y / 2+margin/2)), black, Shared.CentreAxis.xAxis,true);

			iconBox.Move ((int)(background.bounds.X + margin * 2), (int)(background.bounds.Top + titleMeasurement.Y * 2 +margin/2));
			iconBox.Draw (black, black);

			Rectangle descriptionBox = new Rectangle ((int)(iconBox.bounds.Right + margin * 2), iconBox.bounds.Top, 
					(int)(background.bounds.Right - margin * 2 - (iconBox.bounds.Right + margin*2)), (int)(iconBox.bounds.Height + margin*2));
			Shared.DrawTextInBox (10f, false, infrastructure.building.description, descriptionBox, black,Shared.CentreAxis.none,true);

			// upBit is the running top of the next row. It starts at one margin below the icon box
			// minus one header height, so the first row, after advancing by a header height plus
			// half a margin, lands one and a half margins under the icon box.
			int upBit = (int)(iconBox.bounds.Bottom + margin*2 - leftHeader.bounds.Height-margin);
			leftHeader.Move (iconBox.bounds.X, upBit);

			int iconplacement = (int)(leftHeader.bounds.Right + margin *2);

			// leftHeader is reused for every row. Each row moves it down, replaces its label with
			// AddText and draws it, then places the values starting two margins to its right.
			if (infrastructure.building.built) {
				iconplacement = (int)(leftHeader.bounds.Right + margin * 2);
				upBit += (int)(leftHeader.bounds.Height + margin/2);
				leftHeader.Move (leftHeader.bounds.X, upBit);
				leftHeader.AddText (10f, true, "Staff:", black, black);
				leftHeader.Draw (black, black);

				SpriteBatchXNA.Draw (PlanetScreen.instance.populationIcon, new Rectangle(iconplacement, upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), black);
				iconplacement += (int)(leftHeader.bounds.Height *2);

				if (infrastructure.staffed)
					Shared.DrawText (10f, true, infrastructure.staffAmount + " / " + infrastructure.building.staff, new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), black, Shared.CentreAxis.yAxis);
				else
					Shared.DrawText (10f, true, infrastructure.staffAmount + " / " + infrastructure.building.staff, new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), redc, Shared.CentreAxis.yAxis);

				iconplacement = (int)(leftHeader.bounds.Right + margin *2);
				upBit += (int)(leftHeader.bounds.Height + margin/2);
				leftHeader.Move (leftHeader.bounds.X, upBit);
				leftHeader.AddText (10f, true, "Power:", black, black);
				leftHeader.Draw (black, black);

				SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle(iconplacement, upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), black);
				iconplacement += (int)(leftHeader.bounds.Height *2);

				// When powered, the row shows the requirement over itself; when unpowered, it
				// shows 0 over the requirement in red. Math.Abs hides the sign of energyPerTurn.
				if (infrastructure.powered)
					Shared.DrawText (10f, true, Math.Abs (infrastructure.building.energyPerTurn) + " / " + Math.Abs (infrastructure.building.energyPerTurn), new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), black, Shared.CentreAxis.yAxis);
				else
					Shared.DrawText (10f, true, "0 / " + Math.Abs (infrastructure.building.energyPerTurn), new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), redc, Shared.CentreAxis.yAxis);
				

				iconplacement = (int)(leftHeader.bounds.Right + margin *2);
				upBit += (int)(leftHeader.bounds.Height + margin/2);
				leftHeader.Move (leftHeader.bounds.X, upBit);

				SpriteBatchXNA.Draw (PlanetScreen.instance.moneyIcon, new Rectangle(iconplacement, upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), black);
				iconplacement += (int)(leftHeader.bounds.Height *2);

				// Net money per turn is income minus maintenance, so a positive value is shown in
				// green as a gain.
				float tempCost = -infrastructure.building.maintenanceCostPerTurn;
				tempCost += infrastructure.building.moneyPerTurn;
				leftHeader.AddText (10f, true, "Upkeep:", black, black);
				leftHeader.Draw (black, black);

				string numberCost = "";
				// Only one decimal is shown, and it is truncated. Example: -2.35 gives remainder 3
				// and whole part -2, printed as "-2.3 BC". A value of -0.5 prints as "-0.5 BC",
				// because the sign comes from the comparison, not from the truncated integer.
				int remainderCost = (int)(Math.Abs(tempCost) % 1 * 10);
				if (remainderCost > 0)
					numberCost = "." + remainderCost;
				
				if (tempCost > 0f)
					Shared.DrawText (10f, true, "+" + (int)tempCost + numberCost+ " BC", new Vector2((float)iconplacement, (float)leftHeader.bounds.Center.Y), greenc, Shared.CentreAxis.yAxis);
				else if (tempCost == 0f)
					Shared.DrawText (10f, true, "---", new Vector2((float)iconplacement, (float)leftHeader.bounds.Center.Y), black, Shared.CentreAxis.yAxis);
				else
					Shared.DrawText (10f, true, "-" + Math.Abs((int)tempCost) + numberCost + " BC", new Vector2((float)iconplacement, (float)leftHeader.bounds.Center.Y), redc, Shared.CentreAxis.yAxis);
				upBit += (int)(leftHeader.bounds.Height + margin/2);
				header.Move (leftHeader.bounds.X, upBit);

				header.AddText (10f, true, "Infrastructure is operating normally.",greenc,greenc);
				// The green message is added first. A missing road link is checked before resource
				// depletion, so at most one warning is added even if both apply.
				if (infrastructure.linkedColonyIndex < 0)
					header.AddText (10f, true, "Connect this to a city by road!", redc, redc);
				else if (infrastructure.shutdownDueToResourceDepletion)
					header.AddText(10f,true, "Resource deposit has run out.", redc,redc);
				
				// The status line is drawn from header's text and colour, centred three margins
				// above the panel's bottom, instead of drawing the header element itself.
				Shared.DrawText (10f, true, header.text, new Vector2((float)background.bounds.Center.X, (float)(background.bounds.Bottom - margin*3)), header.textColour, Shared.CentreAxis.bothAxes);
			} else {
				// Required deposits get one icon each, in a single row to the right of the label,
				// spaced by the icon width plus half a margin.
				if (infrastructure.building.depositRequired.Count > 0) {
					upBit += (int)(leftHeader.bounds.Height + margin/2);
					leftHeader.Move (leftHeader.bounds.X, upBit);
					leftHeader.AddText (10f, true, "Requires Deposit:", black, black);
					leftHeader.Draw (black, black);

					for (int i = 0; i < infrastructure.building.depositRequired.Count; i++) {
						smallIconBox.Move ((int)(leftHeader.bounds.Right + margin) + i * (int)(smallIconBox.bounds.Width + margin/2), leftHeader.bounds.Top);
						smallIconBox.Draw (black, black);
						Texture2D depositIcon = null;

						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.AncientRuins)
							depositIcon = PlanetScreen.instance.ancientruinsIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Coal)
							depositIcon = PlanetScreen.instance.coalIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.CrashedShip)
							depositIcon = PlanetScreen.instance.crashedshipIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Crystals)
							depositIcon = PlanetScreen.instance.crystalsIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Food)
							depositIcon = PlanetScreen.instance.foodIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Cactus)
							depositIcon = PlanetScreen.instance.cactusIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.GeothermalVent)
							depositIcon = PlanetScreen.instance.unknownIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.GoldDeposits)
							depositIcon = PlanetScreen.instance.golddepositsIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Ore)
							depositIcon = PlanetScreen.instance.mineralIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Research)
							depositIcon = PlanetScreen.instance.researchIcon;
						if (infrastructure.building.depositRequired [i] == Deposit.DepositType.Uranium)
							depositIcon = PlanetScreen.instance.uraniumIcon;

						if (depositIcon != null)
							SpriteBatchXNA.Draw (depositIcon, new Rectangle (smallIconBox.bounds.X + smallIconBox.bounds.Width / 10, smallIconBox.bounds.Y + smallIconBox.bounds.Height / 10,
								smallIconBox.bounds.Width - smallIconBox.bounds.Width / 10 * 2, smallIconBox.bounds.Height - smallIconBox.bounds.Height / 10 * 2), black);
					}
				}

				// gotone is true when at least one allowed deposit is not also required, since
				// required deposits were already shown above.
				bool gotone = false;

				for (int i = 0; i < infrastructure.building.depositAllowed.Count; i++) {
					if (!infrastructure.building.depositRequired.Contains (infrastructure.building.depositAllowed[i])) {
						gotone = true;
					}
				}
				if (gotone) {
					upBit += (int)(leftHeader.bounds.Height + margin /2);
					leftHeader.Move (leftHeader.bounds.X, upBit);
					leftHeader.AddText (10f, true, "Gets Bonuses From:", black, black);
					leftHeader.Draw (black, black);
					int spacesUsed = 0;
					// Bonus icons skip required deposits and the excavated ruin and ship types.
					// The mapping from type to texture here is separate from the one above, and a
					// type with no matching branch gets an empty frame.
					for (int i = 0; i < infrastructure.building.depositAllowed.Count; i++) {
						if (!infrastructure.building.depositRequired.Contains (infrastructure.building.depositAllowed[i])) {
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.ExcavatedRuins 
								|| infrastructure.building.depositAllowed [i] == Deposit.DepositType.ExcavatedRuins2 
								|| infrastructure.building.depositAllowed [i] == Deposit.DepositType.ExcavatedShip) {
								continue;
							}
							int trueY = 0;
							int trueX = 0;

							// Icons go four per row. The fifth icon (spacesUsed 4) pushes upBit
							// down by one icon height plus a quarter margin, and every later icon
							// drops by that amount and shifts back four slots. With a 30 px square
							// box and a 10 px margin, slot 4 sits at 4 × 35 − 4 × 35 = 0, directly
							// under the first icon.
							if (spacesUsed == 4) {
								upBit += (int)(smallIconBox.bounds.Height + margin /4f);
							}
							if (spacesUsed >= 4) {
								trueY = (int)(smallIconBox.bounds.Height + margin /4f);
								trueX = -(int)(smallIconBox.bounds.Height + margin /2)*4;
							}

							smallIconBox.Move ((int)(leftHeader.bounds.Right + margin) + trueX + spacesUsed * (int)(smallIconBox.bounds.Width + margin/2), leftHeader.bounds.Top + trueY);
							smallIconBox.Draw (black, black);
							Texture2D depositIcon = null;

							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.AncientRuins)
								depositIcon = PlanetScreen.instance.ancientruinsIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Coal)
								depositIcon = PlanetScreen.instance.coalIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.CrashedShip)
								depositIcon = PlanetScreen.instance.crashedshipIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Crystals)
								depositIcon = PlanetScreen.instance.crystalsIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Food)
								depositIcon = PlanetScreen.instance.foodIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Cactus)
								depositIcon = PlanetScreen.instance.cactusIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.GeothermalVent)
								depositIcon = PlanetScreen.instance.golddepositsIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.GoldDeposits)
								depositIcon = PlanetScreen.instance.golddepositsIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Ore)
								depositIcon = PlanetScreen.instance.mineralIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Research)
								depositIcon = PlanetScreen.instance.researchIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Uranium)
								depositIcon = PlanetScreen.instance.uraniumIcon;

							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Fish)
								depositIcon = PlanetScreen.instance.fishIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.CoffeeBeans)
								depositIcon = PlanetScreen.instance.coffeebeanIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.CoralMetal)
								depositIcon = PlanetScreen.instance.coralIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.GasAmmonia)
								depositIcon = PlanetScreen.instance.gasAmmoniaIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.GasMethane)
								depositIcon = PlanetScreen.instance.gasMethaneIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.GasXenon)
								depositIcon = PlanetScreen.instance.gasXenonIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Helium3)
								depositIcon = PlanetScreen.instance.heliumIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.LandAnimals)
								depositIcon = PlanetScreen.instance.landanimalsIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Neodymium)
								depositIcon = PlanetScreen.instance.neodymiumIcon;
							if (infrastructure.building.depositAllowed [i] == Deposit.DepositType.Osmium)
								depositIcon = PlanetScreen.instance.osmiumIcon;

							if (depositIcon != null)
								SpriteBatchXNA.Draw (depositIcon, new Rectangle (smallIconBox.bounds.X + smallIconBox.bounds.Width / 10, smallIconBox.bounds.Y + smallIconBox.bounds.Height / 10,
									smallIconBox.bounds.Width - smallIconBox.bounds.Width / 10 * 2, smallIconBox.bounds.Height - smallIconBox.bounds.Height / 10 * 2), black);
							spacesUsed++;
						}
					}
				}
				// The environment row appears only when the list has fewer than 9 entries. Icons
				// are placed in rows of four using i % 4 and i / 4.
				if (infrastructure.building.viableInWhichEnvironments.Count < 9) {
					upBit += (int)(leftHeader.bounds.Height + margin/2);
					leftHeader.Move (leftHeader.bounds.X, upBit);
					leftHeader.AddText (10f, true, "Needs Environment:", black, black);
					leftHeader.Draw (black, black);

					for (int i = 0; i < infrastructure.building.viableInWhichEnvironments.Count; i++) {
						smallIconBox.Move ((int)(leftHeader.bounds.Right + margin ) + (i%4) * (int)(smallIconBox.bounds.Width + margin/2), leftHeader.bounds.Top+smallIconBox.bounds.Height*(i/4));
						smallIconBox.Draw (black, black);
						Texture2D depositIcon = null;

						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Barren)
							depositIcon = PlanetScreen.instance.barrenHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Desert)
							depositIcon = PlanetScreen.instance.desertHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Gaia)
							depositIcon = PlanetScreen.instance.gaiaHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Molten)
							depositIcon = PlanetScreen.instance.moltenHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Ocean)
							depositIcon = PlanetScreen.instance.oceanHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Terran)
							depositIcon = PlanetScreen.instance.terranHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Toxic)
							depositIcon = PlanetScreen.instance.toxicHexIcon;
						if (infrastructure.building.viableInWhichEnvironments [i] == Planet.EnvironmentType.Ice)
							depositIcon = PlanetScreen.instance.iceHexIcon;
						if (depositIcon != null)
							SpriteBatchXNA.Draw (depositIcon, new Rectangle (smallIconBox.bounds.X, smallIconBox.bounds.Y, smallIconBox.bounds.Width,
								smallIconBox.bounds.Height), black);

						// Setting i past the end stops the loop after index 3, so at most the
						// first four environments are drawn.
						if (i == 3) {
							i = 9999;
						}
					}
				}
			}
			// Unbuilt infrastructure also shows its base staff and power. The energy icon turns
			// red when energyPerTurn is negative, while the number keeps its sign.
			if (!infrastructure.building.built) {
				upBit += (int)(leftHeader.bounds.Height + margin/2);
				leftHeader.Move (leftHeader.bounds.X, upBit);
				leftHeader.AddText (10f, true, "Staff & Power:", black, black);
				leftHeader.Draw (black, black);

				SpriteBatchXNA.Draw (PlanetScreen.instance.populationIcon, new Rectangle((int)(leftHeader.bounds.Right + margin), upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), black);
				Shared.DrawText (10f, true, infrastructure.building.staff + "", new Vector2(leftHeader.bounds.Right+leftHeader.bounds.Height+margin+margin/4f, (float)(upBit + leftHeader.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

				if (infrastructure.building.energyPerTurn < 0)
					SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle (leftHeader.bounds.Right + leftHeader.bounds.Width / 2, upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), redc);
				else
					SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle (leftHeader.bounds.Right + leftHeader.bounds.Width / 2, upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), black);

				Shared.DrawText (10f, true, infrastructure.building.energyPerTurn + "", new Vector2(leftHeader.bounds.Right + leftHeader.bounds.Width/2+leftHeader.bounds.Height, (float)(upBit + leftHeader.bounds.Height/2	)), black, Shared.CentreAxis.yAxis,true);
			}
			// The model drawing that follows runs with the sprite batch ended, and the Begin at
			// the end reopens the batch for the caller's remaining sprite draws.
			SpriteBatchXNA.End ();


			Vector2 locationOfObject = new Vector2 ((float)iconBox.bounds.Center.X, (float)iconBox.bounds.Center.Y);
			// Non-satellite buildings with at least one shipInFleetCombat entry are shown as the
			// first listed ship design. Everything else, satellites included, is drawn as the
			// building model at the icon box's centre.
			if (infrastructure.building.orbitalType != Building.OrbitalType.Satellite && infrastructure.building.shipInFleetCombat != null && infrastructure.building.shipInFleetCombat.Count > 0) {
				
				string shipid = infrastructure.building.shipInFleetCombat [0];
				int race = infrastructure.owner;
				// The design is looked up on the building's original owner when that value is 0 or
				// more, otherwise on the infrastructure's owner. If no design is found, nothing is
				// drawn.
				if (infrastructure.building.originalOwner >= 0)
					race = infrastructure.building.originalOwner;

				Ship ship = Level.races [race].FindShipDesign (shipid);
				if (ship != null) {
					ship.Draw2D (PlanetScreen.instance.cameraPlanetBuffer, locationOfObject, Vector3.Zero, 0.04f, alpha);
				}
			} else {
				Shared.DrawBuilding2D (Shared.cameraPlanet, alpha, infrastructure.building, locationOfObject, 3f, myPlanet, 1f / Shared.uiScale);
			}

			SpriteBatchXNA.Begin ();
		}
		/// <summary>
		/// Building card: a title, a description beside the icon frame, a power row, and a
		/// remaining build time row for unbuilt buildings. The building model is drawn through
		/// DrawBuilding while the sprite batch is ended.
		/// </summary>
		private void DrawTooltipBuilding()
		{
			Planet myPlanet = Level.galaxy.stars[Level.races [0].homeSystem].planets[Level.races [0].homePlanet];

			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			float margin = 10f * Shared.uiScale;

			string title = building.name;
			Vector2 titleMeasurement = Shared.MeasureString (14f, true, title);
			Shared.DrawText (14f, true, title, new Vector2 ((float)background.bounds.Center.X,(float)(background.bounds.Top + titleMeasurement.Y / 2)), black, Shared.CentreAxis.xAxis,true);

			iconBox.Move ((int)(background.bounds.X + margin * 2), (int)(background.bounds.Top + titleMeasurement.Y * 2));
			iconBox.Draw (black, black);

			Rectangle descriptionBox = new Rectangle ((int)(iconBox.bounds.Right + margin), iconBox.bounds.Top, 
				(int)(background.bounds.Right - margin - (iconBox.bounds.Right + margin)), (int)(iconBox.bounds.Height + margin));
			Shared.DrawTextInBox (10f, false, building.description, descriptionBox, black,Shared.CentreAxis.none,true);

			int upBit = (int)(iconBox.bounds.Bottom + margin*2 - leftHeader.bounds.Height-margin);
			leftHeader.Move (iconBox.bounds.X, upBit);


			// Values in this card start one margin past the label, not two as in the
			// infrastructure card.
			int iconplacement = (int)(leftHeader.bounds.Right + margin *1);

			upBit += (int)(leftHeader.bounds.Height + margin/2);
			leftHeader.Move (leftHeader.bounds.X, upBit);
			leftHeader.AddText (10f, true, "Power:", black, black);
			leftHeader.Draw (black, black);

			SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle(iconplacement, upBit, leftHeader.bounds.Height, leftHeader.bounds.Height), black);
			iconplacement += (int)(leftHeader.bounds.Height * 1.5f);

			if (building.powered)
				Shared.DrawText (10f, true, Math.Abs (building.energyPerTurn) + " / " + Math.Abs (building.energyPerTurn), new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), black, Shared.CentreAxis.yAxis);
			else
				Shared.DrawText (10f, true, "0 / " + Math.Abs (building.energyPerTurn), new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), redc, Shared.CentreAxis.yAxis);

			// Only unbuilt buildings show a build time, given as the absolute value of buildTime
			// followed by "turns left".
			if (!building.built) {
				iconplacement = (int)(leftHeader.bounds.Right + margin *1);
				upBit += (int)(leftHeader.bounds.Height + margin/2);
				leftHeader.Move (leftHeader.bounds.X, upBit);
				leftHeader.AddText (10f, true, "Build Time:", black, black);
				leftHeader.Draw (black, black);

				Shared.DrawText (10f, true, Math.Abs (building.buildTime) + " turns left", new Vector2 ((float)iconplacement, (float)leftHeader.bounds.Center.Y), black, Shared.CentreAxis.yAxis);

			}

			// DrawBuilding draws at the centre of the icon box placed above, so iconBox must
			// already have been moved by this point.
			SpriteBatchXNA.End ();

			DrawBuilding (myPlanet);

			SpriteBatchXNA.Begin ();
		}

		/// <summary>
		/// Deposit card: a title and an icon that hide the type when the player's race doesn't know
		/// it, a description, then a lower section. Deposits with sq below 0 stop after the
		/// description. Known deposits list up to three infrastructure types from the planet screen
		/// that can use them. Unknown deposits show a "Resource Identified" section that names the
		/// type.
		/// </summary>
		private void DrawTooltipDeposit()
		{
			Planet myPlanet = Level.galaxy.stars[Level.races [0].homeSystem].planets[Level.races [0].homePlanet];

			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			float margin = 10f * Shared.uiScale;

			// Names, icons and descriptions come from Deposit's static arrays, indexed by the
			// type's integer value. The unknown override applies only when sq is 0 or more.
			string title = Deposit.name[(int)deposit.type];
			if (!deposit.known[Level.myRace] && deposit.sq >= 0) {
				title = "Unknown Resource";
			}
			Vector2 titleMeasurement = Shared.MeasureString (14f, true, title);
			Shared.DrawText (14f, true, title, new Vector2 ((float)background.bounds.Center.X,(float)(background.bounds.Top + titleMeasurement.Y / 2)), black, Shared.CentreAxis.xAxis,true);

			bigMediumIconBox.Move ((int)(background.bounds.X + margin * 2), (int)(background.bounds.Top + titleMeasurement.Y * 2));
			bigMediumIconBox.Draw (black, black);

			Texture2D icon = Deposit.icon [(int)deposit.type];
			if (deposit.type == Deposit.DepositType.Invalid)
				icon = PlanetScreen.instance.errorIcon;
			if (!deposit.known [Level.myRace] && deposit.sq >= 0)
				icon = PlanetScreen.instance.unknownIcon;

			if (icon != null)
				SpriteBatchXNA.Draw (icon, new Rectangle (bigMediumIconBox.bounds.X + bigMediumIconBox.bounds.Width / 10, bigMediumIconBox.bounds.Y + bigMediumIconBox.bounds.Height / 10,
					bigMediumIconBox.bounds.Width - bigMediumIconBox.bounds.Width / 10 * 2, bigMediumIconBox.bounds.Height - bigMediumIconBox.bounds.Height / 10 * 2), black);

			//new description text

			Rectangle descriptionBox = new Rectangle ((int)(bigMediumIconBox.bounds.Right + margin * 2), bigMediumIconBox.bounds.Top, 
				(int)(background.bounds.Right - margin * 3 - (bigMediumIconBox.bounds.Right + margin)), (int)(bigMediumIconBox.bounds.Height + margin*2));
			string description = Deposit.description [(int)deposit.type];
			if (!deposit.known [Level.myRace] && deposit.sq >= 0) {
				description = "Readings indicate that there may be a useful resource here, but you don't have the technology to use it. The deposit will be revealed when you research the technology that uses it.";
			}

			// Bold text is used with the small background and regular text with the large one.
			if (background == backgroundSmall)
				Shared.DrawTextInBox (11f, true, description, descriptionBox, black, Shared.CentreAxis.none, true);
			else
				Shared.DrawTextInBox (11f, false, description, descriptionBox, black, Shared.CentreAxis.none, true);

			int upBit = (int)(bigMediumIconBox.bounds.Bottom + margin*2);
			header.Move (bigMediumIconBox.bounds.X, upBit);

			// sq below 0 ends the card after the description, whatever the knowledge state.
			if (deposit.sq < 0) {
				//deposit outside boundaries - nothing else to show
			} else if (deposit.known[Level.myRace]) {
				// The list is drawn only when the planet screen exists, is active, has its
				// territory icons, and shows a planet owned by the player's race.
				if (PlanetScreen.instance != null && PlanetScreen.instance.globalWindow != null && PlanetScreen.instance.globalWindow.territoryIcon != null
					&& PlanetScreen.instance.IsActive && PlanetScreen.instance.planet.owner == Level.myRace) {
					header.AddText (10f, true, "Infrastructure that can use this:", black, black);
					header.Draw (black, black);
					int infraCount = 0;
					// Three passes walk the same territory icons with the same filter and the same
					// cap of three items, so frames, models and names line up. The frames are
					// drawn first, then the models with the sprite batch ended, then the names on
					// top. Each pass resets infraCount and stops by pushing i past the end after
					// three matches. Each icon's tag is cast to Infrastructure, so every entry
					// must carry one.
					for (int i = 0; i < PlanetScreen.instance.globalWindow.territoryIcon.Count; i++) {

						Infrastructure inf = (Infrastructure)PlanetScreen.instance.globalWindow.territoryIcon [i].tag;
						if (inf.building.depositAllowed.Contains (deposit.type) || inf.building.depositRequired.Contains (deposit.type)) {
							Vector2 newloc = new Vector2 (header.bounds.X + margin + infraCount % 3 * (bigMediumIconBox.bounds.Width + margin * 2),
								header.bounds.Bottom + margin * 2);
							bigMediumIconBox.Move ((int)newloc.X, (int)newloc.Y);
							bigMediumIconBox.Draw (black, black);
							infraCount++;
							if (infraCount >= 3) {
								i = 99999;
							}
						}
					}
					infraCount = 0;
					SpriteBatchXNA.End ();
					// Models are positioned by their centre, half a box width and half a box
					// height in from the frame's corner.
					for (int i = 0; i < PlanetScreen.instance.globalWindow.territoryIcon.Count; i++) {

						Infrastructure inf = (Infrastructure)PlanetScreen.instance.globalWindow.territoryIcon [i].tag;
						if (inf.building.depositAllowed.Contains (deposit.type) || inf.building.depositRequired.Contains (deposit.type)) {
							Vector2 newloc = new Vector2 (header.bounds.X + margin + infraCount % 3 * (bigMediumIconBox.bounds.Width + margin * 2) + bigMediumIconBox.bounds.Width/2,
								header.bounds.Bottom + margin * 2 + bigMediumIconBox.bounds.Height/2);
							bigMediumIconBox.Move ((int)newloc.X, (int)newloc.Y);
							Shared.DrawBuilding2D (Shared.cameraPlanet, alpha, inf.building, newloc, 1.5f, myPlanet, 1f);
							infraCount++;
							if (infraCount >= 3) {
								i = 99999;
							}
						}
					}
					infraCount = 0;
					SpriteBatchXNA.Begin ();
					for (int i = 0; i < PlanetScreen.instance.globalWindow.territoryIcon.Count; i++) {

						Infrastructure inf = (Infrastructure)PlanetScreen.instance.globalWindow.territoryIcon [i].tag;
						if (inf.building.depositAllowed.Contains (deposit.type) || inf.building.depositRequired.Contains (deposit.type)) {
							Vector2 newloc = new Vector2 (header.bounds.X + margin + infraCount % 3 * (bigMediumIconBox.bounds.Width + margin * 2),
								header.bounds.Bottom + margin * 2);
							bigMediumIconBox.Move ((int)newloc.X, (int)newloc.Y);
							Shared.DrawTextInBox (10f, true, inf.name,bigMediumIconBox.bounds, black, Shared.CentreAxis.bothAxes, true);
							infraCount++;
							if (infraCount >= 3) {
								i = 99999;
							}
						}
					}
				}
			} else {
				// This branch handles a deposit that is inside the boundaries but unknown to the
				// player's race. It shows the actual icon and name, with a deep-core note when
				// deposit.deepcore is set.
				header.AddText (10f, true, "Resource Identified:", black, black);
				header.Draw (black, black);
				icon = Deposit.icon [(int)deposit.type];
				if (deposit.type == Deposit.DepositType.Invalid)
					icon = PlanetScreen.instance.errorIcon;

				Vector2 newloc = new Vector2 (header.bounds.X + margin, header.bounds.Bottom + margin * 2);
				bigMediumIconBox.Move ((int)newloc.X, (int)newloc.Y);
				bigMediumIconBox.Draw (black, black);

				if (icon != null)
					SpriteBatchXNA.Draw (icon, new Rectangle (bigMediumIconBox.bounds.X + bigMediumIconBox.bounds.Width / 10, bigMediumIconBox.bounds.Y + bigMediumIconBox.bounds.Height / 10,
						bigMediumIconBox.bounds.Width - bigMediumIconBox.bounds.Width / 10 * 2, bigMediumIconBox.bounds.Height - bigMediumIconBox.bounds.Height / 10 * 2), black);

				// The text box has a fixed size of 22 by 8 margins beside the icon, rather than a
				// size derived from the panel.
				Rectangle textbox = new Rectangle ((int)(bigMediumIconBox.bounds.Right + margin), bigMediumIconBox.bounds.Top, (int)(margin*22), (int)(margin*8));
				string deepcore = "";
				if (deposit.deepcore) {
					deepcore = "(Requires Deep Core Mining)";
				}
				Shared.DrawTextInBox (10f, true, "Resource has been identified as " + Deposit.name [(int)deposit.type] +". \n \n " + deepcore,
					textbox, black);
			}
		}

		/// <summary>
		/// Colony card; it returns before drawing anything when the planet's owner or original
		/// owner is negative. The title and description come from the capital check or from the
		/// colony's specialisation, using the original owner's race data. The rows below show net
		/// energy, total staff, upkeep, and per-turn metal, food and research.
		/// </summary>
		private void DrawTooltipCity()
		{
			if (city.planet.owner < 0)
				return;
			if (city.planet.originalOwner < 0)
				return;

			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			float margin = 10f * Shared.uiScale;

			string title = Level.races [city.planet.originalOwner].demonym + " City";
			string description = "This city is inhabited by the " + Level.races [city.planet.originalOwner].demonym + ".";

			// The capital is the first colony on the player's race's home planet, and that planet
			// must also be a homeworld.
			if (Level.galaxy.stars [city.starNumber].planets [city.planetNumber].Homeworld && city.starNumber == Level.races[Level.myRace].homeSystem
				&& city.planetNumber == Level.races[Level.myRace].homePlanet && 
				city == Level.galaxy.stars [city.starNumber].planets [city.planetNumber].colonies [0]) {
				// A capital with no labs, factories or food stores recalculates its specialisation
				// first, so the counts read below may change.
				if (city.numResearchLabs == 0 && city.numFactories == 0 && city.numFoodStores == 0) {
					city.WorkOutSpecialisation ();
				}
				title = Level.races [city.planet.originalOwner].demonym + " Capital City";
				description = "This is the capital city, built where the original ship crash-landed on the planet.";
				// The three building checks run in order, and each one replaces the description.
				// With several kinds present, the research text wins over food, and food wins over
				// factories.
				if (city.numFactories > 0) {
					string plural = "factory";
					if (city.numFactories > 1) {
						plural = "factories";
					}
					description = "This is the capital city. It has " + city.numFactories + " " + plural +". Ore Refineries connected to this city will produce " + 
						city.bonusFactory + "% more metal.";
				}
				if (city.numFoodStores > 0) {
					string plural = "food processor";
					if (city.numFoodStores > 1) {
						plural = "food processors";
					}
					description = "This is the capital city. It has " + city.numFoodStores + " " + plural +". Farms connected to this city will produce " + 
						city.bonusFarm + "% more food.";
				}
				if (city.numResearchLabs > 0) {
					string plural = "research lab";
					if (city.numResearchLabs > 1) {
						plural = "research labs";
					}
					description = "This is the capital city. It has " + city.numResearchLabs + " " + plural +". Connect Artifact Excavations to this city for a research boost and chance of finding ancient technologies.";
				}
			} else if (city.specialisation == Colony.ColonySpecialisation.Research) {
				title = Level.races [city.planet.originalOwner].demonym + " Research City";
				string plural = "research lab";
				if (city.numResearchLabs > 1) {
					plural = "research labs";
				}
				description = "This city has " + city.numResearchLabs + " " + plural +", specialising it for research. Connect Artifact Excavations to this city for a research boost and chance of finding ancient technologies.";
			} else if (city.specialisation == Colony.ColonySpecialisation.Industrial) {
				title = Level.races [city.planet.originalOwner].demonym + " Industrial City";
				string plural = "factory";
				if (city.numFactories > 1) {
					plural = "factories";
				}
				description = "This city has " + city.numFactories + " " + plural +", specialising it for industry. Ore Refineries connected to this city will produce " + 
					city.bonusFactory + "% more metal.";
			} else if (city.specialisation == Colony.ColonySpecialisation.Farming && Level.races [city.planet.originalOwner].archetype == Race.Archetype.Robotic) {
				title = Level.races [city.planet.originalOwner].demonym + " Farming City?";
				string plural = "food processor";
				if (city.numFoodStores > 1) {
					plural = "food processors";
				}
				description = "LOGIC ERROR: This city has " + city.numFoodStores + " " + plural +", specialising it for farming food for squishy organic races. It serves no logical purpose in this Robotic society.";
			} else if (city.specialisation == Colony.ColonySpecialisation.Farming && Level.races [city.planet.originalOwner].archetype != Race.Archetype.Robotic) {
				title = Level.races [city.planet.originalOwner].demonym + " Farming City";
				string plural = "food processor";
				if (city.numFoodStores > 1) {
					plural = "food processors";
				}
				description = "This city has " + city.numFoodStores + " " + plural +", specialising it for farming and food storage. Farms connected to this city will produce " + 
					city.bonusFarm + "% more food.";
			} else if (city.specialisation == Colony.ColonySpecialisation.Residential && Level.races [city.planet.originalOwner].archetype == Race.Archetype.Robotic) {
				title = Level.races [city.planet.originalOwner].demonym + " Robot City";
				description = "This residential city is specialised for housing thousands of robots, who produce no tax but will contribute to any distributed computing tasks unlocked by technologies.";
			} else if (city.specialisation == Colony.ColonySpecialisation.Residential && Level.races [city.planet.originalOwner].archetype != Race.Archetype.Robotic) {
				title = Level.races [city.planet.originalOwner].demonym + " Residential City";
				description = "This residential city is specialised for tax generation. Build housing to increase tax revenue, and entertainment centres to keep morale up when tax rates are high.";
			} else if (city.specialisation == Colony.ColonySpecialisation.Defense) {
				title = Level.races [city.planet.originalOwner].demonym + " Military Outpost";
				description = "This city is specialised for military strength and defense.";
			}
			int size = 10;
			// oiboi is an inset of a twelfth of the header height, trimmed from each side of the
			// small resource icons.
			int oiboi = (int)(header.bounds.Height/12f);

			Vector2 titleMeasurement = Shared.MeasureString (14f, true, title);
			Shared.DrawText (14f, true, title, new Vector2 ((float)background.bounds.Center.X,(float)(background.bounds.Top + titleMeasurement.Y / 2)), black, Shared.CentreAxis.xAxis,true);

			mediumIconBox.Move ((int)(background.bounds.X + margin * 2), (int)(background.bounds.Top + titleMeasurement.Y * 2));
			// After the Move, the icon area is widened to 2.14 times and heightened to 1.85 times
			// the element's original size. The description box and the rows are measured from this
			// larger box.
			mediumIconBox.bounds = new Rectangle (mediumIconBox.bounds.X, mediumIconBox.bounds.Y, (int)((float)mediumIconBox.originalBounds.Width*2.14f),
				(int)((float)mediumIconBox.originalBounds.Height*1.85f));
			// The race hex is drawn at half its texture size times uiScale, independent of the box
			// size.
			SpriteBatchXNA.Draw (Level.races[city.planet.originalOwner].images.diplomacyHex, new Rectangle(mediumIconBox.bounds.X, mediumIconBox.bounds.Y,
				(int)(Level.races[city.planet.originalOwner].images.diplomacyHex.Width * .5f * Shared.uiScale),
				(int)(Level.races[city.planet.originalOwner].images.diplomacyHex.Height * .5f * Shared.uiScale)), black);

			Rectangle descriptionBox = new Rectangle ((int)(mediumIconBox.bounds.Right + margin), mediumIconBox.bounds.Top, 
				(int)(background.bounds.Right - margin - (mediumIconBox.bounds.Right + margin)), (int)(mediumIconBox.bounds.Height + margin));
			Shared.DrawTextInBox (10f, false, description, descriptionBox, black,Shared.CentreAxis.none,true);

			int upBit = (int)(mediumIconBox.bounds.Bottom + margin*2 - leftHeader.bounds.Height-margin);
			leftHeader.Move (mediumIconBox.bounds.X, upBit);

			upBit += (int)(leftHeader.bounds.Height + margin*1);
			leftHeader.Move (leftHeader.bounds.X, upBit);
			leftHeader.AddText ((float)size, true, "Energy:", black, black);
			leftHeader.Draw (black, black);
			// Net energy is production minus use: 12 produced and 15 used shows a red icon and -3,
			// while 0 or more is shown with a plus sign.
			int onetext = city.energyProduced - city.energyUsed;
			if (onetext >= 0) {
				SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle (
					(int)(leftHeader.bounds.Right + margin * 2f)+oiboi, upBit + oiboi, leftHeader.bounds.Height-oiboi*2, leftHeader.bounds.Height-oiboi*2), black);
				Shared.DrawText (size, true, "+" + onetext, new Vector2 (
					leftHeader.bounds.Right + leftHeader.bounds.Height + margin*4+margin/4f, (float)(upBit + leftHeader.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);
			} else {
				SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle (
					(int)(leftHeader.bounds.Right + margin * 2f)+oiboi, upBit + oiboi, leftHeader.bounds.Height-oiboi*2, leftHeader.bounds.Height-oiboi*2), redc);
				Shared.DrawText (size, true, onetext + "", new Vector2 (
					leftHeader.bounds.Right + leftHeader.bounds.Height + margin*4+margin/4f, (float)(upBit + leftHeader.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);
			}


			upBit += (int)(leftHeader.bounds.Height + margin/2);
			leftHeader.Move (leftHeader.bounds.X, upBit);
			leftHeader.AddText ((float)size, true, "Staff:", black, black);
			leftHeader.Draw (black, black);
			// Staff is the sum of staffAmount over the colony's infrastructure, not a stored
			// total.
			int onetext2 = 0;
			for (int i = 0; i < city.infrastructure.Count; i++) {
				onetext2 += city.infrastructure [i].staffAmount;
			}
			SpriteBatchXNA.Draw (PlanetScreen.instance.populationIcon, new Rectangle (
				(int)(leftHeader.bounds.Right + margin * 2f)+oiboi, upBit + oiboi, leftHeader.bounds.Height-oiboi*2, leftHeader.bounds.Height-oiboi*2), black);
			Shared.DrawText (size, true, onetext2+"", new Vector2 (
				leftHeader.bounds.Right + leftHeader.bounds.Height + margin*4+margin/4f, (float)(upBit + leftHeader.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

			upBit += (int)(leftHeader.bounds.Height + margin/2);
			leftHeader.Move (leftHeader.bounds.X, upBit);


			// Upkeep is shown as negated maintenance, with the same one-decimal truncation as the
			// infrastructure card. Maintenance of 3.75 prints "-3.7 BC" in red, and zero prints
			// "---".
			float lol = -city.maintenance;
			leftHeader.AddText (10f, true, "Upkeep:", black, black);
			leftHeader.Draw (black, black);

			SpriteBatchXNA.Draw (PlanetScreen.instance.moneyIcon, new Rectangle (
				(int)(leftHeader.bounds.Right + margin * 2f)+oiboi, upBit+oiboi, leftHeader.bounds.Height-oiboi*2, leftHeader.bounds.Height-oiboi*2), black);

			string numberCost = "";
			int remainderCost = (int)(Math.Abs(lol) % 1 * 10);
			if (remainderCost > 0)
				numberCost = "." + remainderCost;

			if (lol > 0f)
				Shared.DrawText (10f, true, "+" + (int)lol + numberCost + " BC", new Vector2(leftHeader.bounds.Right + leftHeader.bounds.Height + margin*4+margin/4f, (float)(leftHeader.bounds.Center.Y)), greenc, Shared.CentreAxis.yAxis);
			else if (lol == 0f)
				Shared.DrawText (10f, true, "---", new Vector2(leftHeader.bounds.Right + leftHeader.bounds.Height + margin*4+margin/4f, (float)(leftHeader.bounds.Center.Y)), black, Shared.CentreAxis.yAxis);
			else
				Shared.DrawText (10f, true, "-" + Math.Abs((int)lol) + numberCost + " BC", new Vector2(leftHeader.bounds.Right + leftHeader.bounds.Height + margin*4+margin/4f, (float)(leftHeader.bounds.Center.Y)), redc, Shared.CentreAxis.yAxis);

			upBit += (int)(leftHeader.bounds.Height + margin/2);
			header.Move (leftHeader.bounds.X, upBit);
			header.AddText ((float)size, true, "Resources produced at this City:", black, black);
			header.Draw (black, black);

			upBit += leftHeader.bounds.Height;

			// The three resources sit at the header's left edge and at one third and two thirds of
			// its width.
			SpriteBatchXNA.Draw (PlanetScreen.instance.metalIcon, new Rectangle (
				(int)(header.bounds.X + margin*3)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			Shared.DrawText (size, true, "+" + city.metalProduced, new Vector2(header.bounds.X + header.bounds.Height + margin*4+margin/4f, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

			SpriteBatchXNA.Draw (PlanetScreen.instance.foodIcon, new Rectangle (
				(int)(header.bounds.X + header.bounds.Width/3 + oiboi + margin*2), upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			Shared.DrawText (size, true, "+" + city.foodProduced, new Vector2(header.bounds.X + header.bounds.Width/3 + margin*2 + header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

			SpriteBatchXNA.Draw (PlanetScreen.instance.researchIcon, new Rectangle (
				(int)(header.bounds.X + header.bounds.Width/3*2 + oiboi + margin*2), upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			float researchMultiplier = 1f;
			int researchToDraw = (int)(city.researchPerTurn * researchMultiplier);
			Shared.DrawText (size, true, "+" + researchToDraw, new Vector2(header.bounds.X + margin*2 + header.bounds.Width/3*2 + header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);
		}
		/// <summary>
		/// Blueprint card: the blueprint's building list is tallied to pick a title and
		/// description. The estimated production and storage of all its buildings are then drawn in
		/// two rows.
		/// </summary>
		private void DrawTooltipBlueprint()
		{
			Color redc = new Color (1f*.75f, 0.4f*1f, 0.4f*1f, 1f*alpha);
			Color greenc = new Color (0.4f*1f, 0.75f*1f, 0.4f*1f, 1f*alpha);
			Color black =  new Color (1f, 1f, 1f, alpha);
			background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);
			background.Draw(black, black);

			float margin = 10f * Shared.uiScale;

			// Tallies: research counts one-square buildings that produce research and aren't
			// shipyards, while food and industry count buildings with farm and refinery bonuses.
			// popInc counts population buildings, plus one for any morale contribution and one for
			// any tax contribution, and is then divided by 3.
			List<Building> buildings = blueprint.GetBlueprintBuildingList ();

			//create statistics to base the 'flavour' text on
			int research = 0, industry = 0, food = 0, energy = 0;
			int popInc = 0;
			float totalMetalBonus = 0, totalFoodBonus = 0, taxMultiplier = 0;
			int moraleBoost = 0;
			bool hasShipYard = false;
			for (int i = 0; i < buildings.Count; i++) {
				if (buildings [i].researchPerTurn > 0 && !buildings[i].hasShipyard && buildings[i].sizeInSquares == 1) {
					research++;
				}
				if (buildings [i].farmBonus > 0) {
					food++;
				}
				if (buildings [i].oreRefineryBonus > 0) {
					industry++;
				}
				if (buildings [i].maxPopulation > 0) {
					popInc++;
				}
				if (buildings [i].oreRefineryBonus > 0) {
					totalMetalBonus += buildings [i].oreRefineryBonus;
				}
				if (buildings [i].farmBonus > 0) {
					totalFoodBonus += buildings [i].farmBonus;
				}
				if (buildings [i].taxMultiplier > 0) {
					taxMultiplier += buildings [i].taxMultiplier;
				}
				if (buildings [i].moraleIncrease > 0) {
					moraleBoost += buildings [i].moraleIncrease;
				}
				if (buildings [i].hasShipyard || buildings[i].shipyard != null) {
					hasShipYard = true;
				}
			}
			if (moraleBoost > 0) {
				popInc++;
			}
			if (taxMultiplier > 0) {
				popInc++;
			}
			// Integer division: 4 housing buildings plus morale and tax give 6, which becomes 2; a
			// count of 2 alone becomes 0.
			popInc /= 3;

			int bonustomet = (int)(totalMetalBonus);
			int bonustofood = (int)(totalFoodBonus);

			// The default is General City. A specialised title needs one tally strictly above the
			// other three, so a tie for the top keeps the default.
			string title = "General City";
			string description = "This blueprint is a general purpose city design that isn't specialised for Research, Farming, Industry, Tax or Military purposes.";

			// A list of one building or none is treated as building a city without a blueprint,
			// and this check runs before the shipyard check.
			if (buildings.Count <= 1) {
				title = "New City";
				description = "Build a new city without using a blueprint. You can pick a blueprint to use later or simply place buildings manually.";
			} else if (hasShipYard) {
				title = Level.races [Level.myRace].name + " Shipyard City";
				title = Level.races [Level.myRace].name + " Shipyard";
				description = "This city has a Shipyard that can be used to build ships.";
				// With a shipyard, the title stays the shipyard one. At most one of these
				// description checks can pass, since each needs a strict maximum; on a tie the
				// plain shipyard text stays.
				if (industry >= 0 && industry > food && industry > research && industry > popInc) {
					string plural = "factory";
					if (industry > 1) {
						plural = "factories";
					}
					description = "This city has " + industry + " " + plural + " and a Shipyard. Ore Refineries connected to this city will produce " +	bonustomet + "% more metal.";
				}
				if (food >= 0 && food > research && food > industry && food > popInc) {
					string plural = "food processor";
					if (food > 1) {
						plural = "food processors";
					}
					description = "This city has " + food + " " + plural + " and a Shipyard. Farms connected to this city will produce " + 
						bonustofood + "% more food.";
				}
				if (research >= 0 && research > food && research > industry && research > popInc) {
					string plural = "research lab";
					if (research > 1) {
						plural = "research labs";
					}
					description = "This city has " + research + " " + plural + " and a Shipyard. Connect Artifact Excavations to this city for a research boost and chance of finding ancient technologies.";
				}
			} else if (research > food && research > industry && research > popInc) {
				title = Level.races [Level.myRace].name + " Research City";
				string plural = "research lab";
				if (research > 1) {
					plural = "research labs";
				}
				description = "This blueprint has " + research + " " + plural + ", specialising it for research. Connect Artifact Excavations to this city for a research boost and chance of finding ancient technologies.";
			} else if (industry > food && industry > research && industry > popInc) {
				title = Level.races [Level.myRace].name + " Industrial City";
				string plural = "factory";
				if (industry > 1) {
					plural = "factories";
				}
				description = "This blueprint has " + industry + " " + plural + ", specialising it for industry. Ore Refineries connected to this city will produce " + 
					bonustomet + "% more metal.";
			} else if (food > research && food > industry && food > popInc) {
				title = Level.races [Level.myRace].name + " Farming City";
				string plural = "food processor";
				if (food > 1) {
					plural = "food processors";
				}
				description = "This blueprint has " + food + " " + plural + ", specialising it for farming and food storage. Farms connected to this city will produce " + 
					bonustofood + "% more food.";
			} else if (popInc > food && popInc > industry && popInc > research) {
				title = Level.races [Level.myRace].name + " Residential City";
				description = "This blueprint is specialised for tax generation. Build housing to increase tax revenue, and entertainment centres to keep morale up when tax rates are high.";
			}

			// The icon inset here is a sixth of the header height, twice the inset the colony card
			// uses.
			int oiboi = (int)(header.bounds.Height/6f);

			Vector2 titleMeasurement = Shared.MeasureString (14f, true, blueprint.GetBlueprintName());
			Shared.DrawText (14f, true, blueprint.GetBlueprintName(), new Vector2 ((float)background.bounds.Center.X,(float)(background.bounds.Top + titleMeasurement.Y / 2)), black, Shared.CentreAxis.xAxis,true);

			mediumIconBox.Move ((int)(background.bounds.X + margin * 2), (int)(background.bounds.Top + titleMeasurement.Y * 2));
			// Here the race hex fills the icon box exactly, unlike in the colony card.
			SpriteBatchXNA.Draw (Level.races[Level.myRace].images.diplomacyHex, mediumIconBox.bounds, black);

			Rectangle descriptionBox = new Rectangle ((int)(mediumIconBox.bounds.Right + margin), mediumIconBox.bounds.Top, 
				(int)(background.bounds.Right - margin - (mediumIconBox.bounds.Right + margin)), (int)(mediumIconBox.bounds.Height + margin));
			Shared.DrawTextInBox (10f, false, description, descriptionBox, black,Shared.CentreAxis.none,true);

			int upBit = (int)(mediumIconBox.bounds.Bottom + margin*2 - leftHeader.bounds.Height-margin);
			leftHeader.Move (mediumIconBox.bounds.X, upBit);

			int energy_amount = 0;
			int metal_amount = 0;
			int food_amount = 0;
			int research_amount = 0;
			int food_storage = 0;
			int metal_storage = 0;
			int energy_storage = 0;
			int totalPop = 0;
			// Total population is summed first, because the per-thousand outputs below depend on
			// it.
			for (int i = 0; i < buildings.Count; i++) {
				totalPop += buildings [i].maxPopulation;
			}
			// Example: with totalPop 2500, a building with metalPerThousandPop 4 adds (int)(4 ×
			// 2.5) = 10 metal. Each building's population-based share is truncated separately.
			for (int i = 0; i < buildings.Count; i++) {
				energy_amount += buildings [i].baseEnergyPerTurn;
				metal_amount += buildings[i].metalPerTurn;
				metal_amount += (int)((float)buildings[i].metalPerThousandPop * ((float)totalPop / 1000f));
				research_amount += buildings [i].researchPerTurn;
				research_amount += (int)(buildings [i].researchPerK * ((float)totalPop / 1000f));
				metal_storage += buildings[i].metalStorage;
				food_storage += buildings[i].foodStorage;
				energy_storage += buildings[i].energyStorage;
			}
			// Race factors apply once to the totals and truncate again: 10 metal at a factor of
			// 1.25 becomes 12.
			metal_amount = (int)((float)metal_amount * Level.races [Level.myRace].metalProductionFactor);
			research_amount = (int)((float) research_amount * Level.races [Level.myRace].researchFactorTotal);

			upBit += (int)(leftHeader.bounds.Height+margin*2);
			leftHeader.Move (leftHeader.bounds.X, upBit);

			upBit += (int)(leftHeader.bounds.Height + margin/2);
			header.Move (leftHeader.bounds.X, upBit);
			header.AddText (10f, true, "Resources produced in this blueprint:",black,black);
			header.Draw (black, black);

			upBit += leftHeader.bounds.Height;

			// Production row: four columns at quarter widths of the header, with a plus sign for
			// positive values and a red energy icon when the energy total is negative.
			SpriteBatchXNA.Draw (PlanetScreen.instance.metalIcon, new Rectangle (
				(int)(header.bounds.X + margin)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			string plus = "";
			if (metal_amount >0) plus = "+";
			Shared.DrawText (10f, true, plus+metal_amount, new Vector2(header.bounds.X + header.bounds.Height + margin+margin/4f, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);
			SpriteBatchXNA.Draw (PlanetScreen.instance.foodIcon, new Rectangle (
				(int)(header.bounds.X + header.bounds.Width/4)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			plus = "";
			if (food_amount>0) plus = "+";
			Shared.DrawText (10f, true, plus+food_amount, new Vector2(header.bounds.X + header.bounds.Width/4 + header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

			if (energy_amount >= 0) {
				SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle (
					(int)(header.bounds.X + header.bounds.Width / 4*2)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
				Shared.DrawText (10f, true, "+"+energy_amount, new Vector2(header.bounds.X + header.bounds.Width/4*2+ header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);
			} else {
				SpriteBatchXNA.Draw(PlanetScreen.instance.energyIcon, new Rectangle(
					(int)(header.bounds.X + header.bounds.Width / 4 * 2) + oiboi, upBit + oiboi, header.bounds.Height - oiboi * 2, header.bounds.Height - oiboi * 2), redc);
				Shared.DrawText(10f, true, energy_amount + "", new Vector2(header.bounds.X + header.bounds.Width / 4 * 2 + header.bounds.Height, (float)(upBit + header.bounds.Height / 2)), black, Shared.CentreAxis.yAxis, true);
			}

			SpriteBatchXNA.Draw (PlanetScreen.instance.researchIcon, new Rectangle (
				(int)(header.bounds.X + header.bounds.Width/4*3)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			plus = "";
			if (research_amount >0) plus = "+";
			Shared.DrawText (10f, true, plus+research_amount, new Vector2(header.bounds.X + header.bounds.Width/4*3 + header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

			upBit += (int)(leftHeader.bounds.Height + margin/2);
			header.Move (leftHeader.bounds.X, upBit);
			header.AddText (10f, true, "Storage capacity in this blueprint:",black,black);
			header.Draw (black, black);

			upBit += leftHeader.bounds.Height;

			// The storage row uses three columns at thirds of the header width.
			SpriteBatchXNA.Draw (PlanetScreen.instance.metalIcon, new Rectangle (
				(int)(header.bounds.X + margin)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			Shared.DrawText (10f, true, metal_storage+"", new Vector2(header.bounds.X + header.bounds.Height + margin+margin/4f, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);
			SpriteBatchXNA.Draw (PlanetScreen.instance.foodIcon, new Rectangle (
				(int)(header.bounds.X + header.bounds.Width/3)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			Shared.DrawText (10f, true, food_storage+"", new Vector2(header.bounds.X + header.bounds.Width/3 + header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

			SpriteBatchXNA.Draw (PlanetScreen.instance.energyIcon, new Rectangle (
				(int)(header.bounds.X + header.bounds.Width/3*2)+oiboi, upBit + oiboi, header.bounds.Height-oiboi*2, header.bounds.Height-oiboi*2), black);
			Shared.DrawText (10f, true, energy_storage+"", new Vector2(header.bounds.X + header.bounds.Width/3*2+ header.bounds.Height, (float)(upBit + header.bounds.Height/2)), black, Shared.CentreAxis.yAxis,true);

		}

		/// <summary>
		/// Draws the planet card in its own panel at the usual position.
		/// </summary>
		private void DrawTooltipPlanet()
		{
			DrawTooltipPlanet (true, Vector2.Zero,0);
		}
		/// <summary>
		/// Planet card, also callable from outside with the background skipped or moved. A nonzero
		/// locationOverride moves the panel there and forces full opacity. With drawbackground
		/// false, the panel and name are skipped and the pips widen. For a planet the player
		/// doesn't own, and whose star's special isn't on it, a colonise question is shown whose
		/// width is bounded by rightbit.
		/// </summary>
		public void DrawTooltipPlanet(bool drawbackground, Vector2 locationOverride, int rightbit)
		{
			// Without a colonies list or a parent star, nothing is drawn, and the window closes
			// unless it is mid-animation.
			if (planet.colonies == null || planet.parentStar == null) {
				if (!background.animating) {
					Close ();
				}
				return;
			} else {
				if (locationOverride != Vector2.Zero) {
					alpha = 1f;
				}
				Color redc = new Color (1f * .75f, 0.4f * 1f, 0.4f * 1f, 1f * alpha);
				Color greenc = new Color (0.4f * 1f, 0.75f * 1f, 0.4f * 1f, 1f * alpha);
				Color black =  new Color (1f, 1f, 1f, alpha);
				Color greycol =  new Color (0.5f, 0.5f, 0.5f, alpha);
				background.bounds = new Rectangle(background.finalBounds.X, background.finalBounds.Y, background.finalBounds.Width, background.finalBounds.Height);

				float margin = 10f * Shared.uiScale;

				int oiboi = (int)(header.bounds.Height/6);

				Vector2 titleMeasurement = Shared.MeasureString (14f, true, planet.name);
				if (locationOverride != Vector2.Zero) {
					background.Move ((int)locationOverride.X, (int)locationOverride.Y);
				}
				if (drawbackground) {
					background.Draw (black, black);
					Shared.DrawText (14f, true, planet.name, new Vector2 ((float)background.bounds.Center.X, (float)(background.bounds.Top + titleMeasurement.Y / 2)), black, Shared.CentreAxis.xAxis,true);
				}


				int x, y;
				iconBox.Move ((int)(background.bounds.X + margin * 2.8f), (int)(background.bounds.Top + titleMeasurement.Y * 2.15f));
				iconBox.Draw (black, black);

				// The star's special bonus appears in a frame to the right of the planet icon, but
				// only when it belongs to this planet and the planet isn't the player's.
				if(planet.parentStar.special != null && planet.parentStar.special.planet >= 0 && planet.planetNumber == planet.parentStar.special.planet
					&& planet.owner != Level.myRace){
					Rectangle bonusupperdraw = new Rectangle ((int)(iconBox.bounds.Right + margin*6), iconBox.bounds.Y, iconBox.bounds.Width, iconBox.bounds.Height);
					Rectangle bonusIcon = new Rectangle ((int)(bonusupperdraw.X+margin), (int)(bonusupperdraw.Y+margin), (int)(bonusupperdraw.Width-margin*2), (int)(bonusupperdraw.Height-margin*2));
					SpriteBatchXNA.Draw (Star.Special.icons [(int)(planet.parentStar.special.type)], bonusIcon, black);
					SpriteBatchXNA.Draw (iconBox.whiteImage, bonusupperdraw, black);
					Shared.DrawText(10f,true,"Special:", new Vector2((float)bonusupperdraw.Center.X,(float)bonusupperdraw.Top+margin),black,Shared.CentreAxis.bothAxes,true);
					Shared.DrawText(10f,true,Star.Special.namesSmall [(int)(planet.parentStar.special.type)] ?? "", new Vector2((float)bonusupperdraw.Center.X,(float)bonusupperdraw.Bottom-margin),black,Shared.CentreAxis.bothAxes,true);
				}

				// Smaller planets get a bigger inset. With a 10 px margin, sizeClass 3 gives (7 −
				// 3) × 5 = 20 px on each side, sizeClass 7 fills the box, and sizeClass 8 gives
				// −5, so the image overflows by 5 px.
				int envOffset = (int)((7 - planet.sizeClass) * margin/2f);

				SpriteBatchXNA.Draw (planetIcons[(int)planet.environmentType],new Rectangle((int)(iconBox.bounds.X+envOffset),(int)(iconBox.bounds.Y+envOffset),
					iconBox.bounds.Height-envOffset*2,iconBox.bounds.Height-envOffset*2), black);

				int temp = (int)(48 * Shared.uiScale);
				Rectangle uppperrightdraw = new Rectangle ((int)(iconBox.bounds.Right + margin), iconBox.bounds.Top, (int)(background.bounds.Right - margin - (iconBox.bounds.Right + margin)), (int)(iconBox.bounds.Height + margin));
				// Size names step up with sizeClass: anything below 2 stays Tiny, and 8 or more is
				// Immense.
				string lbank = "Tiny";
				if (planet.sizeClass >= 1) {
					lbank = "Tiny";
				}
				if (planet.sizeClass >= 2) {
					lbank = "Small";
				}
				if (planet.sizeClass >= 3) {
					lbank = "Medium";
				}
				if (planet.sizeClass >= 4) {
					lbank = "Large";
				}
				if (planet.sizeClass >= 5) {
					lbank = "Huge";
				}
				if (planet.sizeClass >= 6) {
					lbank = "Giant";
				}
				if (planet.sizeClass >= 7) {
					lbank = "Colossal";
				}
				if (planet.sizeClass >= 8) {
					lbank = "Immense";
				}
				string stringMeasurement = lbank + " " + planet.environmentType.ToString ();
				Rectangle lowerleftdraw = new Rectangle (iconBox.bounds.X, iconBox.bounds.Bottom - iconBox.bounds.Height/4, iconBox.bounds.Width, iconBox.bounds.Height/4);
				// Uninhabited planets are labelled as such. Otherwise the current owner's proper
				// name is shown in that race's colour.
				if (planet.colonies == null || planet.colonies.Count <= 0) {
					Shared.DrawTextInBox (10f, true, "[Uninhabited]", lowerleftdraw, black, Shared.CentreAxis.bothAxes,true);
				} else {
					Color teamColour = new Color (Level.races [planet.owner].colour, alpha);
					Shared.DrawTextInBox (10f, true, Level.races [planet.owner].properName ?? "", lowerleftdraw, teamColour, Shared.CentreAxis.bothAxes,true);
				}
				Shared.DrawTextInBox (10f, true, stringMeasurement, new Rectangle (iconBox.bounds.X, iconBox.bounds.Y+temp/16,iconBox.bounds.Width,iconBox.bounds.Height),
					black, Shared.CentreAxis.xAxis,true);

				y = uppperrightdraw.Y;
				x = uppperrightdraw.X + temp/4;
				leftHeaderShort.bounds.Height = (int)(34 * Shared.uiScale);
				leftHeaderShort.Move (x, y);
				// The production grid appears only for the player's planets, with food and metal
				// on the first line and energy and population on the second. Each value gets a
				// plus sign when it is 0 or more and red text when it is negative.
				if (planet.owner == Level.myRace) {
					leftHeaderShort.Move (x, y);
					leftHeaderShort.AddText (11f, true, "Producing:", black, black);
					leftHeaderShort.Draw (black, black);
					y += (int)(leftHeaderShort.bounds.Height + margin);
					x += temp / 4;
					foodIcon.bounds = new Rectangle (x, y, (int)(margin * 3), (int)(margin * 3));
					foodIcon.Draw (alpha);
					// Net food is produced plus imported minus exported minus used, truncated
					// toward zero: 10.8 produced and 12 used shows -1.
					int foodToDraw = (int)(planet.foodProduced + planet.foodImported - planet.foodExported - planet.foodUsed);
					string wholeFood = "";
					if (foodToDraw >= 0) {
						wholeFood = "+";
					}
					Color foodcolour;
					foodcolour = black;
					if (foodToDraw < 0) {
						foodcolour = redc;
					}
					Shared.DrawText (10f, true, wholeFood + foodToDraw, new Vector2 ((float)(x + foodIcon.bounds.Width + foodIcon.bounds.Width / 4), (float)foodIcon.bounds.Center.Y), foodcolour, Shared.CentreAxis.yAxis);
					x = leftHeaderShort.bounds.Center.X + temp / 4;
					metalIcon.bounds = new Rectangle (x, y, (int)(margin * 3), (int)(margin * 3));
					metalIcon.Draw (alpha);
					// Metal comes from the planet's own CalculateNetMetal rather than from a sum
					// built here.
					int metalToDraw = (int)(planet.CalculateNetMetal ());
					string wholeMetal = "";
					if (metalToDraw >= 0) {
						wholeMetal = "+";
					}
					Color metalcolour;
					metalcolour = black;
					if (metalToDraw < 0) {
						metalcolour = redc;
					}
					Shared.DrawText (10f, true, wholeMetal + metalToDraw, new Vector2 ((float)(x + metalIcon.bounds.Width + metalIcon.bounds.Width / 4), (float)metalIcon.bounds.Center.Y), metalcolour, Shared.CentreAxis.yAxis);
					x = leftHeaderShort.bounds.Center.X + temp / 4;
					y += temp / 2;

					y += temp / 4;
					x = uppperrightdraw.X + temp / 4 + temp / 4;
					energyIcon.bounds = new Rectangle (x, y, (int)(margin * 3), (int)(margin * 3));
					energyIcon.Draw (alpha);
					int energyToDraw = (int)(planet.energyProduced + planet.energyImported - planet.energyExported - planet.energyUsed);
					string powerToDraw = "";
					if (energyToDraw >= 0) {
						powerToDraw = "+";
					}
					Color energycolour;
					energycolour = black;
					if (energyToDraw < 0) {
						energycolour = redc;
					}
					Shared.DrawText (10f, true, powerToDraw + energyToDraw, new Vector2 ((float)(x + energyIcon.bounds.Width + energyIcon.bounds.Width / 4), (float)energyIcon.bounds.Center.Y), energycolour, Shared.CentreAxis.yAxis);

					x = leftHeaderShort.bounds.Center.X + temp / 4;
					popIcon.bounds = new Rectangle (x, y, (int)(margin * 3), (int)(margin * 3));
					popIcon.Draw (alpha);
					int popToDraw = (int)(planet.populationGrowth + planet.populationImported - planet.populationExported - planet.populationDeaths);
					string wholePopulation = "";
					if (popToDraw >= 0) {
						wholePopulation = "+";
					}
					Color popcolour;
					popcolour = black;
					if (popToDraw < 0) {
						popcolour = redc;
					}
					Shared.DrawText (10f, true, wholePopulation + popToDraw, new Vector2 ((float)(x + popIcon.bounds.Width + popIcon.bounds.Width / 4), (float)popIcon.bounds.Center.Y), popcolour, Shared.CentreAxis.yAxis);

					x = leftHeaderShort.bounds.Center.X + temp / 4;
				} else if (!drawbackground && (planet.parentStar.special == null || planet.parentStar.special.planet != planet.planetNumber)) {
					// The question box starts a quarter of temp to the right of the icon box, and
					// its width is cut off at rightbit.
					Shared.DrawTextInBox (12f, true, "Are you sure you want to colonise "+ planet.name +"?", 
						new Rectangle (iconBox.bounds.Right + temp/4,iconBox.bounds.Y+temp/16,rightbit-temp/8-(iconBox.bounds.Right+temp/2),iconBox.bounds.Height), black, Shared.CentreAxis.xAxis, true);
				}

				// The rating rows start just under the icon box. Each row moves leftHeaderShort
				// down and fills pips to its right: six per row, or ten for exploration. Lit pips
				// are drawn in full colour and the rest in grey.
				y = (int)(iconBox.bounds.Bottom + margin*2 - leftHeaderShort.bounds.Height-margin);
				x = iconBox.bounds.Left;
				leftHeaderShort.Move (iconBox.bounds.X, y);
				y += leftHeaderShort.bounds.Height;

				leftHeaderShort.Move (leftHeaderShort.bounds.X, y);
				leftHeaderShort.AddText (11f, true, "Minerals:", black, black);
				leftHeaderShort.Draw (black, black);
				// Pip width grows from 2.69 to 4 margins when the background isn't drawn.
				int nodeWidth = (int)(margin * 2.69);
				if (!drawbackground) {
					nodeWidth = (int)(margin * 4f);
				}
				for (int i = 0; i < 6; i++) {
					if (i < planet.mineralRoll) {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 3) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), black);
					} else {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 3) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), greycol);
					}
				}

				y += (int)(leftHeaderShort.bounds.Height + margin/3);
				leftHeaderShort.Move (leftHeaderShort.bounds.X, y);
				leftHeaderShort.AddText (11f, true, "Organics:", black, black);
				leftHeaderShort.Draw (black, black);
				nodeWidth = (int)(margin * 2.69);
				if (!drawbackground) {
					nodeWidth = (int)(margin * 4f);
				}
				for (int i = 0; i < 6; i++) {
					if (i < planet.foodRoll) {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 3) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), black);
					} else {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 3) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), greycol);
					}
				}

				y += (int)(leftHeaderShort.bounds.Height + margin/3);
				leftHeaderShort.Move (leftHeaderShort.bounds.X, y);
				leftHeaderShort.AddText (11f, true, "Technology:", black, black);
				leftHeaderShort.Draw (black, black);
				nodeWidth = (int)(margin * 2.69);
				if (!drawbackground) {
					nodeWidth = (int)(margin * 4f);
				}
				// Technology pips count uranium deposits, one for a toxic environment, ruins,
				// crashed ships, and one if the planet has colonies. A total above 6 still lights
				// only six pips.
				int totalTechnologyToShow = 0;
				int numberTechSetting = 0;
				totalTechnologyToShow += planet.uraniumnum;
				if (planet.environmentType == Planet.EnvironmentType.Toxic) {
					totalTechnologyToShow += 1;
				}
				numberTechSetting += planet.ruins;
				numberTechSetting += planet.crashedship;
				if (planet.colonies != null && planet.colonies.Count > 0) {
					numberTechSetting += 1;
				}
				for (int i = 0; i < 6; i++) {
					if (i < totalTechnologyToShow + numberTechSetting) {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 3) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), black);
					} else {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 3) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), greycol);
					}
				}

				y += (int)(leftHeaderShort.bounds.Height + margin/3);
				leftHeaderShort.Move (leftHeaderShort.bounds.X, y);
				leftHeaderShort.AddText (11f, true, "Explored:", black, black);
				leftHeaderShort.Draw (black, black);
				nodeWidth = (int)(margin * 1.6f);
				if (!drawbackground) {
					nodeWidth = (int)(margin * 2.43f);
				}
				for (int i = 0; i < 10; i++) {
					// Exploration lights pip i when i is at most the fraction × 9 and the fraction
					// is above 0. A fraction of 0.5 lights pips 0 to 4, 1 lights all ten, 0.05
					// lights only the first, and 0 lights none.
					if (i <= planet.explorationPercentage [Level.myRace] * 9 && planet.explorationPercentage [Level.myRace] > 0) {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 6) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), black);
					} else {
						SpriteBatchXNA.Draw (smallIconBox.whiteImage, new Rectangle ((int)(leftHeaderShort.bounds.Right + margin + (nodeWidth + margin / 6) * i), (int)(leftHeaderShort.bounds.Y + margin / 4), 
							nodeWidth, (int)(leftHeaderShort.bounds.Height - margin / 2)), greycol);
					}
				}

				// The footer appears only for inhabited planets. A blockade is reported first;
				// otherwise the player's own planets show open trade routes.
				if (planet.colonies != null)
				if (planet.colonies.Count > 0) {
					int upBit3 = (int)(background.bounds.Bottom - margin *2.5f);
					if (planet.blockaded) {
						Shared.DrawText (10f, true, "Planet Blockaded", new Vector2((float)background.bounds.Center.X, (float)upBit3), redc,Shared.CentreAxis.bothAxes,true);
					} else if (planet.owner == Level.myRace) {
						Shared.DrawText (11f, true, "Trade Routes Open", new Vector2((float)background.bounds.Center.X, (float)upBit3), greenc,Shared.CentreAxis.bothAxes,true);
					}
				}
			}
		}
		/// <summary>
		/// Starts the open animation from the current originalBounds. It clears any latched result
		/// and marks the window inactive until Update finishes the open delay. The background gets
		/// the same frame count as that delay.
		/// </summary>
		public void Open()
		{
			result = DialogResult.NONE;
			isActive = false;
			background.activated = false;
			frameDelayBeforeKeyboardInput = GameOptions.timerTooltipAnimationFramesOpen;
			background.framesCalc = frameDelayBeforeKeyboardInput;
			background.StartAnimating ();
			shouldDraw = true;
		}

		/// <summary>
		/// Starts the close animation and sets Shared.interactedWithMenu. Shared.paused is cleared
		/// here regardless of dontusedisables. The window stays visible through the animation,
		/// because HandleInput bases shouldDraw on the background.
		/// </summary>
		public void Close()
		{
			isActive = false;
			Shared.interactedWithMenu = true;
			Shared.paused = false;
			// The countdown length comes from GameOptions.timerTutorialAnimationFramesClose, and
			// Update clears shouldDraw when the countdown reaches 0.
			framesBeforeClose = GameOptions.timerTutorialAnimationFramesClose;
			background.framesCalc = framesBeforeClose;
			background.StartAnimating ();
		}

		/// <summary>
		/// Sets originalBounds to a zero-size rectangle at (x, y) and opens, leaving finalBounds
		/// where it was.
		/// </summary>
		internal void OpenFrom(int x, int y)
		{
			background.originalBounds = new Rectangle (x, y, 0, 0);
			Open ();
		}

		/// <summary>
		/// Works like the two-argument form, but also moves finalBounds to (tox, toy) with its size
		/// unchanged. Draw keeps that position, since it restores finalBounds after every frame.
		/// </summary>
		internal void OpenFrom(int x, int y,int tox, int toy)
		{
			background.originalBounds = new Rectangle (x, y, 0, 0);
			background.finalBounds = new Rectangle (tox, toy, background.finalBounds.Width, background.finalBounds.Height);
			Open ();
		}

		/// <summary>
		/// Draws the current building's model at the icon box's centre with planetForLighting,
		/// passing 3f and 1.5f where the infrastructure card passes 3f and 1 / uiScale.
		/// DrawTooltipBuilding calls it while the sprite batch is ended.
		/// </summary>
		internal void DrawBuilding(Planet planetForLighting)
		{

			Vector2 locationOfObject = new Vector2 ((float)iconBox.bounds.Center.X, (float)iconBox.bounds.Center.Y);
			Shared.DrawBuilding2D (Shared.cameraPlanet, alpha, building, locationOfObject, 3f, planetForLighting, 1.5f);
		}

		/// <summary>
		/// The layouts the window can show. Switch decides which payload field each one fills, and
		/// Draw maps each one to its routine.
		/// </summary>
		public enum TooltipType{
			Text, TextIcon, TextIconSplit, GalaxyTooltipPlanet, PlanetTooltipCity, PlanetTooltipInfrastructure, PlanetTooltipDeposit, PlanetTooltipBlueprint, PlanetTooltipBuilding
		}

	}
}
