/*
 * Lets the player choose a race, a starting ship type and an empire colour on the new-game screen.
 * The constructor reads the race names from races.txt and builds one button per race. It then
 * loads four default ship designs per race, sets up eight colour swatches, and restores earlier
 * choices from GameOptions. HandleInput turns clicks inside the scrolling panel into a race choice
 * and clicks elsewhere into ship or colour choices. Draw lays everything out again each frame and
 * uses stencil passes to clip the race list. The lists races, raceButtons and raceShipModels must
 * share one index order, because selectedRace indexes all of them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Predestination;
using System;
using System.Collections.Generic;
using System.IO;

namespace Predestination
{
	public class NewGameScreenRaceWindow : Window
	{
		/// <summary>
		/// Rectangle for the scrolling race list. Its white image is written to the stencil so race
		/// buttons only show inside it, and clicks inside it are routed to the race buttons.
		/// </summary>
		private ColouredUIElement modulePanelMask;

		public ColouredUIElement line;

		public List<ColouredUIElement> raceButtons;

		/// <summary>
		/// Index shared by races, raceButtons, raceShipModels and raceShipDescriptions.
		/// </summary>
		public int selectedRace;

		public List<Race> races;

		public Planet homeworld;

		private ColouredUIElement optionsTop;

		private ColouredUIElement optionsBottom;

		private ColouredUIElement bottomHeader;

		private List<ColouredUIElement> shipButtons;

		private List<ColouredUIElement> colourButtons;

		/// <summary>
		/// One list per race, in races order, each holding four designs in the slot order science
		/// vessel, asteroid miner, colony ship, war cruiser; a slot is null when no design with
		/// that name was found.
		/// </summary>
		private List<List<ModularShip>> raceShipModels;

		private List<List<string>> raceShipDescriptions;

		/// <summary>
		/// Eight colours whose indices match colourButtons and selectedColour.
		/// </summary>
		private List<Color> raceColours;

		public int selectedColour;

		/// <summary>
		/// Slot 0 to 3 into a race's ship list, using the same order that SetGalaxyOptions maps
		/// crashed ship types to.
		/// </summary>
		public int selectedShip;

		public Scrollbar scrollbar;

		/// <summary>
		/// The base window is created with the name PlanetColony, whatever windowName is passed.
		/// </summary>
		public NewGameScreenRaceWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("PlanetColony", topLeftX, topLeftY, width, height)
		{
			this.modulePanelMask = new ColouredUIElement("", "\\PlanetScreen\\panelmask NewGame", "", topLeftX, topLeftY + 100);
			this.scrollbar = new Scrollbar(this.modulePanelMask, 0, Scrollbar.ScrollbarType.LeftBlock);
			// Elements created at -1000,-1000 sit off screen until Draw moves them into place.
			this.optionsTop = new ColouredUIElement("", "New Game Options Top", "", -1000, -1000);
			this.optionsBottom = new ColouredUIElement("", "New Game Race Bottom", "", -1000, -1000);
			this.bottomHeader = new ColouredUIElement("", "New Game Bottom Header", "", -1000, -1000);
			this.bottomHeader.forceableMouseOver = true;
			this.line = new ColouredUIElement("\\PlanetScreen\\Line", topLeftX, topLeftY + 100);
			this.line.forceableMouseOver = true;

			// Window size is the background image scaled by uiScale, placed 540 scaled pixels from
			// the right edge and centred vertically; at uiScale 1 on a 1920-wide screen X is 1380.
			int width2 = (int)(background.whiteImage.Width * Shared.uiScale);
			int height2 = (int)(background.whiteImage.Height * Shared.uiScale);
			this.bounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(540f * Shared.uiScale), GameOptions.screenHeight / 2 - height2 / 2, width2, height2);
			// originalBounds and finalBounds start equal to bounds; Close animates back to
			// originalBounds.
			this.originalBounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(540f * Shared.uiScale), GameOptions.screenHeight / 2 - height2 / 2, width2, height2);
			this.finalBounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(540f * Shared.uiScale), GameOptions.screenHeight / 2 - height2 / 2, width2, height2);

			// Must run before LoadShipsAndColours, which loops over the races list built here.
			this.BuildRaceList();

			this.LoadShipsAndColours();

			// Zero defaults are overwritten by SetGalaxyOptions for race and colour; the ship
			// keeps 0 unless a crashed ship type name matches.
			this.selectedColour = 0;
			this.selectedShip = 0;
			this.selectedRace = 0;

			SetGalaxyOptions();

			int padding = (int)(10f * Shared.uiScale);
			int padding2 = (int)(16f * Shared.uiScale);
			this.optionsTop.Move(GameOptions.screenWidth - this.optionsTop.bounds.Width, this.bounds.Top + padding);

			// BuildRaceList placed the mask at the bottom of finalBounds; this moves it directly
			// under the options header, and Draw repeats the same placement each frame.
			this.modulePanelMask.bounds = new Rectangle(this.finalBounds.X, this.optionsTop.bounds.Bottom, this.modulePanelMask.bounds.Width, this.modulePanelMask.bounds.Height);

			this.scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
			// Draw shows nothing while activated is false, so the window stays hidden until Open
			// is called.
			this.activated = false;
			return;
		}

		/// <summary>
		/// Restores race and colour indices straight from GameOptions. The stored crashed ship type
		/// is matched against the enum names, ignoring case, and converted to a slot: Science 0,
		/// Industry 1, Colony 2, Warship 3. If no name matches, selectedShip is left unchanged.
		/// </summary>
		private void SetGalaxyOptions()
		{
			this.selectedRace = GameOptions.galaxySelectedRace;
			this.selectedColour = GameOptions.galaxyPlayerColour;
			foreach (Race.CrashedShipType crashedShipType in Enum.GetValues(typeof(Race.CrashedShipType)))
			{
				if (crashedShipType.ToString().ToLowerInvariant() == GameOptions.galaxyCrashedShipType.ToLowerInvariant())
				{
					if (crashedShipType.ToString().ToLowerInvariant() == Race.CrashedShipType.Science.ToString().ToLowerInvariant())
					{
						this.selectedShip = 0;
					}
					else if (crashedShipType.ToString().ToLowerInvariant() == Race.CrashedShipType.Industry.ToString().ToLowerInvariant())
					{
						this.selectedShip = 1;
					}
					else if (crashedShipType.ToString().ToLowerInvariant() == Race.CrashedShipType.Colony.ToString().ToLowerInvariant())
					{
						this.selectedShip = 2;
					}
					else if (crashedShipType.ToString().ToLowerInvariant() == Race.CrashedShipType.Warship.ToString().ToLowerInvariant())
					{
						this.selectedShip = 3;
					}
				}
			}
		}

		/// <summary>
		/// Builds the ship data for every race in races and the colour data.
		/// </summary>
		public void LoadShipsAndColours()
		{
			this.shipButtons = new List<ColouredUIElement>();
			// Four ship buttons, one per slot in each race's model list.
			for (int i = 0; i < 4; i++)
			{
				this.shipButtons.Add(new ColouredUIElement("", "New Game Blank Hex", "", -1000, -1000));
			}
			this.raceShipModels = new List<List<ModularShip>>();
			this.raceShipDescriptions = new List<List<string>>();
			for (int j = 0; j < this.races.Count; j++)
			{
				List<ModularShip> models = new List<ModularShip>();
				List<string> descriptions = new List<string>();
				string raceName = this.races[j].name;
				string modelFolder = raceName;
				// If the override file exists, its full text, untrimmed, replaces the race name as
				// the folder that ship designs are read from.
				string overridePath = "Content/Races/" + raceName + "/useModelsOverride.txt";
				if (File.Exists(overridePath))
				{
					modelFolder = File.ReadAllText(overridePath);
				}
				if (modelFolder == "Revenants")
				{
					modelFolder = "Renegades";
				}
				List<string> designFiles = new List<string>();
				string designFolder = Path.Combine(Shared.Content.RootDirectory, "Races/" + modelFolder + "/DefaultShipDesigns/");
				// Directory.GetFiles throws if the design folder does not exist, so each race, or
				// its override, needs a DefaultShipDesigns folder.
				string[] files = Directory.GetFiles(designFolder, "*.ship");
				designFiles.AddRange(files);
				ModularShip scienceVessel = null;
				ModularShip asteroidMiner = null;
				ModularShip colonyShip = null;
				ModularShip warCruiser = null;
				// Designs are matched by ship name, ignoring case; if two files share a name, the
				// later file in directory order wins, and files with other names are ignored.
				for (int k = 0; k < designFiles.Count; k++)
				{
					ModularShip design = ModularShip.Load(designFiles[k], this.races[j].name);
					if (design != null)
					{
						if (design.shipName.ToLowerInvariant() == "colony ship")
						{
							colonyShip = design;
						}
						if (design.shipName.ToLowerInvariant() == "asteroid miner")
						{
							asteroidMiner = design;
						}
						if (design.shipName.ToLowerInvariant() == "science vessel")
						{
							scienceVessel = design;
						}
						if (design.shipName.ToLowerInvariant() == "war cruiser")
						{
							warCruiser = design;
						}
					}
				}
				// Models and descriptions are added in the same fixed order, so slot k of each
				// list describes the same ship.
				models.Add(scienceVessel);
				descriptions.Add("(+10 Research / turn)");
				models.Add(asteroidMiner);
				descriptions.Add("(+25 Metal / turn)");
				models.Add(colonyShip);
				descriptions.Add("(+2000 Population)");
				models.Add(warCruiser);
				descriptions.Add("(+50 Energy / turn)");
				this.raceShipModels.Add(models);
				this.raceShipDescriptions.Add(descriptions);
			}
			this.colourButtons = new List<ColouredUIElement>();
			// Eight swatches; Draw lays them out as two rows of four.
			for (int l = 0; l < 8; l++)
			{
				this.colourButtons.Add(new ColouredUIElement("", "New Game Blank Hex", "", -1000, -1000));
			}
			this.raceColours = new List<Color>();
			this.raceColours.Add(new Color(47, 204, 113));
			this.raceColours.Add(new Color(232, 76, 61));
			this.raceColours.Add(new Color(241, 196, 15));
			this.raceColours.Add(new Color(231, 126, 35));
			this.raceColours.Add(new Color(53, 97, 221));
			this.raceColours.Add(new Color(52, 188, 222));
			this.raceColours.Add(new Color(156, 89, 184));
			this.raceColours.Add(new Color(222, 52, 196));
		}

		/// <summary>
		/// Animates to bounds and activates the window so Draw starts rendering it.
		/// </summary>
		public override void Open()
		{
			this.AnimateTo(GameOptions.timerWindowAnimationFrames, this.bounds);
			this.activated = true;
			this.closing = false;
		}

		/// <summary>
		/// Parses races.txt into Race objects and creates one button per race; it also replaces
		/// Level.singleplayerMission with a new instance.
		/// </summary>
		private void BuildRaceList()
		{
			this.races = new List<Race>();
			Level.singleplayerMission = new SingleplayerMission();
			string path = "Content/Races/races.txt";
			string text = File.ReadAllText(path);
			// Spaces next to semicolons are removed, and line breaks and tabs are stripped without
			// a replacement, so only semicolons separate names. Line breaks alone do not.
			text = text.Replace(" ; ", ";");
			text = text.Replace("; ", ";");
			text = text.Replace(" ;", ";");
			text = text.Replace("\r", "");
			text = text.Replace("\n", "");
			text = text.Replace("\t", "");
			string[] pieces = text.Split(new char[] { ';' });
			List<string> names = new List<string>();
			for (int i = 0; i < pieces.Length; i++)
			{
				// Pieces of three characters or fewer are dropped, which removes the empty piece
				// after a final semicolon. For example "Humans ; Renegades;\n" becomes
				// "Humans;Renegades;", gives three pieces, and keeps two names.
				if (pieces[i].Length > 3)
				{
					names.Add(pieces[i]);
				}
			}
			for (int j = 0; j < names.Count; j++)
			{
				// Each race gets its position j and the name count plus one.
				this.races.Add(new Race(names[j], j, names.Count + 1, false));
			}
			int padding = (int)(Shared.uiScale * 10f);
			this.modulePanelMask.bounds = new Rectangle(this.finalBounds.X, this.finalBounds.Bottom - this.modulePanelMask.bounds.Height, this.modulePanelMask.bounds.Width, this.modulePanelMask.bounds.Height);
			// The template button is only used for its height when spacing the buttons.
			ColouredUIElement raceButtonTemplate = new ColouredUIElement("Race Button", this.finalBounds.X + padding * 2, this.finalBounds.Y + padding * 4);
			this.raceButtons = new List<ColouredUIElement>();
			for (int k = 0; k < this.races.Count; k++)
			{
				// Buttons are stacked down from the mask top, each one button height plus padding
				// below the last; Draw repositions them every frame anyway.
				this.raceButtons.Add(new ColouredUIElement("Race Button", this.finalBounds.X + padding * 4, this.modulePanelMask.bounds.Y + padding * 2 + (raceButtonTemplate.bounds.Height + padding) * k));
			}
		}

		/// <summary>
		/// Returns the current race index after handling the click. A press of any kind inside the
		/// window marks the menu as used.
		/// </summary>
		public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
		{
			if (this.bounds.Contains(x, y))
			{
				if (click || leftmousedown || rightclick || rightmousedown)
				{
					Shared.interactedWithMenu = true;
				}
			}
			if (click)
			{
				// Clicks inside the race panel only test race buttons; any other click tests ship
				// and colour buttons, whether or not it falls inside the window.
				if (modulePanelMask.Contains(x, y))
				{
					for (int i = 0; i < this.raceButtons.Count; i++)
					{
						if (this.raceButtons[i].bounds.Contains(x, y))
						{
							this.ClickRaceButton(i);
						}
					}
				}
				else
				{
					for (int j = 0; j < this.shipButtons.Count; j++)
					{
						if (this.shipButtons[j].Contains(x, y))
						{
							// If buttons overlap, the highest matching index wins because the loop
							// does not stop.
							this.selectedShip = j;
						}
					}
					for (int k = 0; k < this.colourButtons.Count; k++)
					{
						if (this.colourButtons[k].Contains(x, y))
						{
							this.selectedColour = k;
						}
					}
				}
			}
			return this.selectedRace;
		}

		private void ClickRaceButton(int i)
		{
			// Reselecting the current race does nothing, so the sound only plays when the choice
			// changes.
			if (this.selectedRace != i)
			{
				this.selectedRace = i;
				Sound.Play("button clicked");
				Shared.interactedWithMenu = true;
			}
		}

		public void Close()
		{
			// Animates back to originalBounds and marks the window closing.
			this.AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(this.originalBounds.X, this.originalBounds.Y, this.originalBounds.Width, this.originalBounds.Height));
			this.closing = true;
			this.animating = true;
		}

		public override void Animate()
		{
			base.Animate();
		}

		public void Draw(Color white, Color uiColor, bool justStencillableParts = false)
		{
			// With justStencillableParts set, only the base window is drawn.
			if (justStencillableParts)
			{
				base.Draw(white, uiColor);
			}
			else
			{
				// Fade uses the square of transition, so a transition of 0.5 gives alpha 0.25.
				float transitioned = this.transition * this.transition;
				white = new Color((white.ToVector4() * new Vector4(1f, 1f, 1f, transitioned)));
				int padding = (int)(Shared.uiScale * 10f);
				uiColor = new Color(uiColor.ToVector4() * new Vector4(1f, 1f, 1f, transitioned));
				if (this.activated)
				{
					base.Draw(white, uiColor);
					// Elements are moved every frame so they follow the window's animated bounds.
					this.optionsTop.Move(GameOptions.screenWidth - this.optionsTop.bounds.Width, this.bounds.Top + padding);
					this.optionsTop.Draw(white, uiColor, 0);
					Shared.DrawTextInBox(24f, true, "Empire Options:", this.optionsTop.bounds, white, Shared.CentreAxis.bothAxes, true);
					this.optionsBottom.Move(GameOptions.screenWidth - this.optionsBottom.bounds.Width, this.modulePanelMask.bounds.Bottom);
					this.optionsBottom.Draw(white, uiColor, 0);
					this.bottomHeader.Move(this.optionsBottom.bounds.X + padding * 2, this.optionsBottom.bounds.Top + padding);
					this.bottomHeader.Draw(white, uiColor, 0);
					Shared.DrawTextInBox(14f, true, "Ship Type", this.bottomHeader.bounds, white, Shared.CentreAxis.bothAxes, true);
					for (int i = 0; i < this.shipButtons.Count; i++)
					{
						// Ship buttons sit side by side, one button width apart, under the Ship
						// Type header.
						this.shipButtons[i].Move(this.bottomHeader.bounds.X + this.shipButtons[i].bounds.Width * i, this.bottomHeader.bounds.Bottom + padding / 4);
						this.shipButtons[i].Draw(white, uiColor, 0);
					}
					// The caption box is four buttons wide and half a button tall, directly under
					// the ship buttons.
					Shared.DrawTextInBox(12f, true, this.raceShipModels[this.selectedRace][this.selectedShip].shipName, new Rectangle(this.shipButtons[0].bounds.X, this.shipButtons[0].bounds.Bottom, this.shipButtons[0].bounds.Width * 4, this.shipButtons[0].bounds.Height / 2), white, Shared.CentreAxis.bothAxes, true);
					// Pre-warp empires see the ship's per-turn bonus; other ages see a Free Ship
					// label.
					if (MainMenuScreen.instance.galaxyWindow.empireAge == Level.EmpireAge.PreWarp)
					{
						Shared.DrawTextInBox(10f, true, this.raceShipDescriptions[this.selectedRace][this.selectedShip], new Rectangle(this.shipButtons[0].bounds.X, this.shipButtons[0].bounds.Bottom + this.shipButtons[0].bounds.Height / 2, this.shipButtons[0].bounds.Width * 4, this.shipButtons[0].bounds.Height / 4), white, Shared.CentreAxis.bothAxes, true);
					}
					else
					{
						Shared.DrawTextInBox(10f, true, "[Free Ship]", new Rectangle(this.shipButtons[0].bounds.X, this.shipButtons[0].bounds.Bottom + this.shipButtons[0].bounds.Height / 2, this.shipButtons[0].bounds.Width * 4, this.shipButtons[0].bounds.Height / 4), white, Shared.CentreAxis.bothAxes, true);
					}
					// The same header element is moved right of its first position and drawn a
					// second time as the Colour header.
					this.bottomHeader.Move(this.bottomHeader.bounds.Right + padding * 2, this.optionsBottom.bounds.Top + padding);
					this.bottomHeader.Draw(white, uiColor, 0);
					Shared.DrawTextInBox(14f, true, "Colour", this.bottomHeader.bounds, white, Shared.CentreAxis.bothAxes, true);
					// slot % 4 gives the column; swatches 4 to 7 are shifted half a width right
					// and 0.75 of a height down. For example j=5 lands at column 1 plus half a
					// width, one row down.
					int slot = 0;
					for (int j = 0; j < this.colourButtons.Count; j++)
					{
						int buttonX = this.bottomHeader.bounds.X + this.colourButtons[j].bounds.Width * (slot % 4);
						int buttonY = this.bottomHeader.bounds.Bottom + padding / 4;
						if (j > 3)
						{
							buttonX += this.colourButtons[j].bounds.Width / 2;
							buttonY += (int)(this.colourButtons[j].bounds.Height * 0.75f);
						}
						slot++;
						this.colourButtons[j].grayedOut = false;
						this.colourButtons[j].Move(buttonX, buttonY);
						Color color = new Color(this.raceColours[j].ToVector4() * new Vector4(1f, 1f, 1f, transitioned));
						this.colourButtons[j].Draw(color, color, 0);
						this.colourButtons[j].Draw(color, color, 0);
					}
					// The mask is re-anchored under the options header, a line is drawn at its
					// bottom edge, and the line is then moved to its top edge for the second draw
					// below.
					this.modulePanelMask.bounds = new Rectangle(this.finalBounds.X, this.optionsTop.bounds.Bottom, this.modulePanelMask.bounds.Width, this.modulePanelMask.bounds.Height);
					this.line.bounds = new Rectangle(this.modulePanelMask.bounds.X, this.modulePanelMask.bounds.Bottom, this.line.bounds.Width, this.line.bounds.Height);
					this.line.Draw(transitioned, 0);
					this.line.bounds = new Rectangle(this.modulePanelMask.bounds.X, this.modulePanelMask.bounds.Y, this.line.bounds.Width, this.line.bounds.Height);
					// The sprite batch is ended and alpha blending set with depth off so the 3D
					// ship models can be drawn over the buttons.
					SpriteBatchXNA.End();
					GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
					GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
					int index = 0;
					if (this.selectedRace >= 0)
					{
						index = this.selectedRace;
					}
					List<ModularShip> models = this.raceShipModels[index];
					for (int k = 0; k < this.shipButtons.Count; k++)
					{
						// Each slot's model for the selected race is drawn at its button centre.
						models[k].Draw2D(Shared.cameraGalaxy, new Vector2(this.shipButtons[k].bounds.Center.X, this.shipButtons[k].bounds.Center.Y), new Vector3(-20f, -10f, 0f), 0.015f, Ship.ShipState.Alive, transitioned, 1, 1f / Shared.uiScale);
					}
					// Leaves a stencil-clipped sprite batch open, so the race buttons drawn next
					// only appear inside the mask.
					DrawStencil();
					for (int j = 0; j < this.raceButtons.Count; j++)
					{
						this.raceButtons[j].parent = this.modulePanelMask;
						// Buttons scroll by subtracting the scrollbar offset from their stacked
						// positions.
						this.raceButtons[j].Move(this.modulePanelMask.bounds.X + padding * 4, this.modulePanelMask.bounds.Y + padding + (this.raceButtons[j].bounds.Height + padding) * j - this.scrollbar.moduleListScrollOffset);
					}
					this.line.Move(this.bounds.X + padding * 4, this.line.bounds.Y);
					ColouredUIElement.ResetScrollbar();
					for (int j = 0; j < this.raceButtons.Count; j++)
					{
						// X is then overridden to 60 scaled pixels from the window's left edge.
						this.raceButtons[j].Move(this.bounds.X + (int)(60f * Shared.uiScale), this.raceButtons[j].bounds.Y);
						this.raceButtons[j].grayedOut = false;
						this.raceButtons[j].Draw(transitioned, 0);
						float scale = this.raceButtons[j].bounds.Height / (float)this.races[j].images.diplomacyHex.Height;
						int height = this.raceButtons[j].bounds.Height - 2;
						int hexWidth = (int)(this.races[j].images.diplomacyHex.Width * scale);
					}
					this.scrollbar.Draw(white);
					this.line.Draw(transitioned, 0);
					SpriteBatchXNA.End();
					// Additive pass, still clipped by the stencil, highlights the selected race
					// button in blue.
					SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive, SpriteSortMode.Immediate);
					if (this.selectedRace >= 0)
					{
						this.raceButtons[this.selectedRace].Draw(Shared.blue, Shared.blue, 0);
					}
					if (this.selectedRace >= 0)
					{
						this.raceButtons[this.selectedRace].Draw(Shared.blue, Shared.blue, 0);
					}
					SpriteBatchXNA.End();
					// Each race's diplomacy hex is drawn overlapping the button's left edge by a
					// third of its width, then its header image at half uiScale, vertically
					// centred on the button.
					SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
					for (int k = 0; k < this.raceButtons.Count; k++)
					{
						float hexScale = this.raceButtons[k].bounds.Height / (float)this.races[k].images.diplomacyHex.Height;
						int height2 = this.raceButtons[k].bounds.Height - 2;
						int hexWidth = (int)(this.races[k].images.diplomacyHex.Width * hexScale);
						SpriteBatchXNA.Draw(this.races[k].images.diplomacyHex, new Rectangle(this.raceButtons[k].bounds.X - hexWidth / 3, this.raceButtons[k].bounds.Center.Y - height2 / 2, hexWidth, height2), white);
						SpriteBatchXNA.Draw(this.races[k].images.header, new Vector2(this.raceButtons[k].bounds.X + hexWidth + hexWidth / 3, this.raceButtons[k].bounds.Center.Y), default(Rectangle?), white, 0f, new Vector2(0f, this.races[k].images.header.Height / 2), 0.5f * Shared.uiScale, SpriteEffects.None, 0f);
					}
					SpriteBatchXNA.End();
					// Clearing the stencil before the final pass leaves the highlights below
					// unclipped.
					Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 1f, 0);
					SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
					// The selected ship and colour swatch get a pulsing additive highlight; the
					// colour highlight is tinted by that colour.
					Color color2 = new Color(1f, 1f, 1f, transitioned * Shared.pulse);
					this.shipButtons[this.selectedShip].Draw(color2, color2, 0);
					Color color3 = new Color(new Vector4(1f, 1f, 1f, transitioned * Shared.pulse) * this.raceColours[this.selectedColour].ToVector4());
					this.colourButtons[this.selectedColour].Draw(color3, color3, 0);
					this.colourButtons[this.selectedColour].Draw(color3, color3, 0);
					SpriteBatchXNA.End();
				}
			}
		}

		/// <summary>
		/// Ends the caller's open sprite batch and clears the stencil. It then writes the mask's
		/// white image into the stencil with alpha testing and leaves a StencilUseAlphaBlend batch
		/// open, so the caller must have a batch open before the call and end this one afterwards.
		/// </summary>
		private void DrawStencil()
		{
			SpriteBatchXNA.End();
			Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
			SpriteBatchXNA.Draw(this.modulePanelMask.whiteImage, this.modulePanelMask.bounds, Color.White);
			SpriteBatchXNA.End();
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
		}
	}
}
