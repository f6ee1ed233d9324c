/*
 * Shows a fleet-combat side panel for one ship and turns clicks on it into combat actions. The
 * panel shows the ship's name, move points, offensive and defensive bonus percentages and captain,
 * plus a scrollable grid of weapon, active-module and special-move buttons. Activate must run
 * first: it stores the ship and rebuilds the button lists, where each button's tag holds its
 * Weapon or Module, and it appends retreat and self-destruct as special moves. Draw lays the
 * sections out top to bottom inside a stencil mask, passing the running x/y position and a per-row
 * counter by ref through DrawWeapons, DrawModules and DrawSpecial. HandleInput and DrawWeapons
 * both read and change FleetCombat.instance.State.weaponBeingHighlighted, and the close methods
 * null the ship so Draw stops after the background animation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Predestination
{
	/// <summary>
	/// Every UI element is created once in the constructor and only moved at draw time, so a single
	/// instance such as header, boxBottom or an icon is repositioned and drawn many times per
	/// frame.
	/// </summary>
	public class FleetCombatWeaponsWindow
	{												
		// for drawing
		public ColouredUIElement background;
		/// <summary>
		/// Its bounds define the scrollable area. The same rectangle is the click region
		/// HandleInput tests and the stencil shape that clips the button grid, and the scrollbar is
		/// built on it.
		/// </summary>
		ColouredUIElement modulePanelMask;
		/// <summary>
		/// Stretched each frame across the top edge of the module panel.
		/// </summary>
		public ColouredUIElement line;
		/// <summary>
		/// One header element is moved and drawn again for each section title (Weapons, Active
		/// Modules, Special Moves).
		/// </summary>
		ColouredUIElement header;

		ColouredUIElement topBar;

		/// <summary>
		/// Uses the same image as every grid button, so its height also serves as the row step the
		/// Draw* methods add after a partly filled last row.
		/// </summary>
		ColouredUIElement captainBox;
		ColouredUIElement bigbox;
		/// <summary>
		/// Shared strip drawn along the bottom of every grid button and of the captain box, where
		/// damage, cooldown, toggle and XP text go.
		/// </summary>
		ColouredUIElement boxBottom;
		ColouredUIElement bigboxBottom;

		ColouredUIElement infoButton;
		ColouredUIElement deleteButton;

		ColouredUIElement statCombatSpeed;
		ColouredUIElement statWarpSpeed;
		/// <summary>
		/// Drawn with the total defensive bonus, covering both shields and armour.
		/// </summary>
		ColouredUIElement statArmourHP;
		ColouredUIElement statShieldHP;
		ColouredUIElement statArmourRegen;
		ColouredUIElement statShieldRegen;                         
		/// <summary>
		/// Drawn with the total offensive bonus, covering every weapon type, not only beam damage.
		/// </summary>
		ColouredUIElement statBeamWeapon;
		ColouredUIElement statProjectileWeapon;
		ColouredUIElement statMissileWeapon;
		ColouredUIElement statDroneWeapon;

		/// <summary>
		/// These icons and the weapon icons below are single shared instances, redrawn once per
		/// button at that button's centre.
		/// </summary>
		ColouredUIElement armourModuleIcon;
		ColouredUIElement cloakModuleIcon;
		ColouredUIElement engineModuleIcon;
		ColouredUIElement shieldModuleIcon;
		ColouredUIElement specialModuleIcon;

		ColouredUIElement beamWeaponIcon;
		ColouredUIElement projectileWeaponIcon;
		ColouredUIElement droneWeaponIcon;
		ColouredUIElement missileWeaponIcon;
		ColouredUIElement bombWeaponIcon;

		/// <summary>
		/// Rebuilt by every Activate call. Each element's tag holds the Module it stands for, and
		/// weaponButtons and specialButtons hold Weapon tags.
		/// </summary>
		List<ColouredUIElement> moduleButtons;
		List<ColouredUIElement> weaponButtons;
		List<ColouredUIElement> specialButtons;

		/// <summary>
		/// Null until Activate and again after any close method. Draw returns early while it is
		/// null.
		/// </summary>
		Ship ship;
		ShipCaptain captain;
		/// <summary>
		/// Cached bonus percentages. They are recomputed in Activate and at the start of every
		/// Draw, so mid-combat changes show up on the next frame.
		/// </summary>
		int offensiveBonus = 0;
		int defensiveBonus = 0;

		public Scrollbar scrollbar;
		/// <summary>
		/// While its shouldDraw flag is set, this window takes over both HandleInput and the part
		/// of Draw after the background.
		/// </summary>
		public ShipDetailInfoWindow shipDetailInfoWindow;

		/// <summary>
		/// Positions are all zero here because Draw moves every element before drawing it. Activate
		/// replaces the background bounds set by Centre().
		/// </summary>
		public FleetCombatWeaponsWindow()
		{		 
            background = new ColouredUIElement("", "Fleet Combat Weapons Background", "", 0, 0);
            background.Centre();
			
			header = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);

			captainBox = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
            boxBottom = new ColouredUIElement("XP Button");
            bigbox = new ColouredUIElement("PlanetScreen\\Small Territory Icon");
            bigboxBottom = new ColouredUIElement("XP Button Big");
            infoButton = new ColouredUIElement("Tiny Info Button");
            deleteButton = new ColouredUIElement("Tiny Cancel Button");

            modulePanelMask = new ColouredUIElement("", "\\Fleet Combat Weapons Mask", "", 0, 0);

            armourModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Armour HP", "", 0, 0);
            cloakModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Lucky", "", 0, 0);
            engineModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Combat Speed", "", 0, 0);
            shieldModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Shield HP", "", 0, 0);
            specialModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Warlord", "", 0, 0);

			// The scrollbar is tied to the panel mask, and its moduleListScrollOffset shifts the
			// grid's starting y in Draw.
			scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

			topBar = new ColouredUIElement("", "Fleet Combat Weapons Top", "", 0, 0);

			beamWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Beam Weapon Damage", "", 0, 0);
			projectileWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Projectile Weapon Damage", "", 0, 0);
			droneWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Drone Weapon Damage", "", 0, 0);
			missileWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "", 0, 0);
			bombWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "", 0, 0);

            // Stat icons are fixed at 32 pixels square, scaled by Shared.uiScale.
            statCombatSpeed = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.combatSpeed].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
            statWarpSpeed = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.ftlSpeed].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
            statArmourHP = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.armourHP].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
            statShieldHP = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.shieldHP].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
            statArmourRegen = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.armourRegen].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
            statShieldRegen = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.shieldRegen].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
			statBeamWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.beamDamage].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
			statProjectileWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.projectileDamage].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
			statMissileWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.missileDamage].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));
			statDroneWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.droneDamage].whiteImage, new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32)));

            line = new ColouredUIElement("\\PlanetScreen\\Line", 0, 0);

            line.forceableMouseOver = true;

			// Tooltips are registered once per element here, because these elements survive across
			// Activate calls. Retreat and self-destruct buttons are new each time, so Activate
			// registers theirs.
			MainUI.tooltips.Register(statCombatSpeed, "Combat Speed", "The number of movement points your ship has left this turn. Moving forward or turning the ship 30 degrees will use one movement point.");
			MainUI.tooltips.Register(statArmourHP, "Defensive Bonus", "All shield and armour hitpoints on this ship are being increased by this percentage. These bonuses come from ship modules, technologies, starbase structures, planet buildings, and crew on board.");
			MainUI.tooltips.Register(statBeamWeapon, "Offensive Bonus", "All damage this ship deals with any weapon type is being increased by this percentage. Bonuses come from ship modules, technologies, starbase structures, planet buildings, and crew on board.");
		
			shipDetailInfoWindow = new ShipDetailInfoWindow(false, false, false);
		}
				
		/// <summary>
		/// Processes clicks first, then always runs the highlight check below, even on frames
		/// without a click. Call Activate before this, because every list and the ship are read
		/// without null checks.
		/// </summary>
		public void HandleInput(bool click, bool clickRelease, bool rightClick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
		{	
			// The open detail window swallows all input so clicks do not fall through to the
			// buttons beneath it.
			if (shipDetailInfoWindow.shouldDraw)
			{
				shipDetailInfoWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
				return;
			}

			// module panel
			if (click)
			{
                if (modulePanelMask.bounds.Contains(x, y))
                {
                    // Only the player's own non-missile ships react to clicks. Other ships' panels
                    // still draw but ignore them.
                    if (ship.owner == Level.myRace && !ship.missile)
                    {
                        for (int i = 0; i < weaponButtons.Count; i++)
                        {
                            if (weaponButtons[i].Contains(x, y))
                            {
                                Weapon weap = (Weapon)weaponButtons[i].tag;

                                // Weapons flagged auto-fire skip highlighting and go straight to a
                                // PreparingToFire state, with this ship as both attacker and
                                // target.
                                if (weap.autoFireOnActivate)
                                {														
                                    FleetCombatState state = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                                    state.shipAttacking = ship;
                                    state.weaponBeingFired = weap;
                                    state.shipBeingAttacked = ship;
                                    FleetCombatState.Interrupt(state);
                                }
                                else
                                {
                                    // Clicking the highlighted weapon again turns its highlight
                                    // off. Every change of highlight also sets workedOutMoveCosts
                                    // to false.
                                    if (FleetCombat.instance.State.weaponBeingHighlighted != null && weap == FleetCombat.instance.State.weaponBeingHighlighted)
                                    {
                                        FleetCombat.instance.workedOutMoveCosts = false;
                                        FleetCombat.instance.State.weaponBeingHighlighted = null;
                                    }
                                    else
                                    {
                                        // A weapon that cannot fire is not highlighted, and the
                                        // click is otherwise ignored.
                                        if (weap.CanFire())
                                        {
                                            FleetCombat.instance.workedOutMoveCosts = false;
                                            FleetCombat.instance.State.weaponBeingHighlighted = weap;
                                        }
                                    }
                                }
                            }
                        }
                        for (int i = 0; i < specialButtons.Count; i++)
                        {
                            // grayedOut is refreshed from CanFire in DrawSpecial each frame and is
                            // also set by Activate for disabled retreat or self-destruct, so the
                            // last drawn state decides whether a click counts.
                            if (specialButtons[i].Contains(x, y) && !specialButtons[i].grayedOut)
                            {
                                Weapon weap = (Weapon)specialButtons[i].tag;

                                if (weap.CanFire())
                                {
                                    if (weap.autoFireOnActivate)
                                    {													
                                        FleetCombatState state = new FleetCombatState(FleetCombatState.FleetCombatStateInternal.PreparingToFire);
                                        state.shipAttacking = ship;
                                        state.weaponBeingFired = weap;
                                        state.shipBeingAttacked = null;
                                        // Auto-fire special moves target the ship's own centre hex
                                        // rather than a ship, with shipBeingAttacked set to null.
                                        state.hexBeingAttacked = ship.centreSquare;
                                        FleetCombatState.Interrupt(state);
                                    }
                                    else
                                    {
                                        if (FleetCombat.instance.State.weaponBeingHighlighted != null && weap == FleetCombat.instance.State.weaponBeingHighlighted)
                                        {
                                            FleetCombat.instance.workedOutMoveCosts = false;
                                            FleetCombat.instance.State.weaponBeingHighlighted = null;
                                        }
                                        else
                                        {
                                            if (weap.CanFire())
                                            {
                                                FleetCombat.instance.workedOutMoveCosts = false;
                                                FleetCombat.instance.State.weaponBeingHighlighted = weap;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A toggled-on module is switched off. Otherwise it is activated if its
                        // cooldown is zero and it has an active effect.
                        for (int i = 0; i < moduleButtons.Count; i++)
                        {
                            // Modules with no active effect are never drawn, but their buttons
                            // still get moved, so a click can land on them. The else-if below then
                            // does nothing because activeEffect is empty.
                            if (moduleButtons[i].Contains(x, y))
                            {
                                Module module = (Module)moduleButtons[i].tag;

                                if (module.active && module.toggle)
                                {
                                    module.active = false;
                                }

                                else if (module.cooldownLeft == 0 && module.activeEffect.Count > 0)
                                {
                                    module.Activate(ship);
                                }
                            }
                        }
                    }
                }
			}


			// This runs every input call, not only on a click. A highlight is kept only while it
			// matches a weapon or special move button whose weapon can still fire. Otherwise it is
			// cleared, for example once the weapon runs out of ammo or a different ship's weapon
			// was highlighted.
			bool allClear = false;

			// Special buttons only confirm that the highlight is still valid. Unlike weapon
			// buttons, their activated flag is not changed here.
			for (int i = 0; i < specialButtons.Count; i++)
			{
				Weapon special = (Weapon)specialButtons[i].tag;

				if (FleetCombat.instance.State.weaponBeingHighlighted != null && special == FleetCombat.instance.State.weaponBeingHighlighted && special.CanFire())
				{
					allClear = true;
				}
			}

			for (int i = 0; i < weaponButtons.Count; i++)
			{
				Weapon weap = (Weapon)weaponButtons[i].tag;
											
                if (FleetCombat.instance.State.weaponBeingHighlighted != null && weap == FleetCombat.instance.State.weaponBeingHighlighted)
				{
					if (weap.CanFire())
					{
						// The activated flag follows the highlight, so only the highlighted
						// weapon's button stays activated and all other weapon buttons are reset
						// each call.
						weaponButtons[i].activated = true;

						allClear = true;
					}
				}
				else
				{
					weaponButtons[i].activated = false;
				}
			}


			if (!allClear)
			{
                if (FleetCombat.instance.State.weaponBeingHighlighted != null)
				{
                    FleetCombat.instance.workedOutMoveCosts = false;
                    FleetCombat.instance.State.weaponBeingHighlighted = null;
				}
			}
		}

		/// <summary>
		/// Opens the detail view over the same rectangle as this panel. From then on Draw and
		/// HandleInput hand over to it until it stops drawing.
		/// </summary>
		internal void ScanShip(Ship ship)
		{
			shipDetailInfoWindow.Open(ship, background.bounds, false);
		}
		
		/// <summary>
		/// Draws the background first, then the title and stats, then the clipped button grid and
		/// scrollbar, and finally the ship model after switching graphics states. With
		/// justStencillableParts set, only the background is drawn.
		/// </summary>
		public void Draw(bool justStencillableParts)
		{						
			if (background.animating) background.Animate();
			// The background keeps animating after a close. Only the content needs a ship.
			if (ship == null) return;
			
			offensiveBonus = ship.CalculateOffensiveBonus();
			defensiveBonus = ship.CalculateDefensiveBonus();
			
			float opac = 1;

			// fullwid is the on-screen width of the panel, because Activate places it partly off
			// the right edge. For example, screenWidth 1920 and finalBounds.X 1500 give fullwid
			// 420, so at uiScale 1 the content column centre x is bounds.X + 210 + 12.
			int fullwid = GameOptions.screenWidth - background.finalBounds.X;
			int x = background.bounds.X + fullwid / 2 + (int)(Shared.uiScale * 12);
			// ten is the base spacing unit (10 pixels scaled by uiScale). Nearly every offset in
			// the layout is a multiple of it.
			int ten = (int)(Shared.uiScale * 10);
			
			float backOpac = opac;

			Color white = new Color(1, 1, 1, backOpac);

			Vector4 racecol = Level.races[ship.owner].colour.ToVector4();
			Color racecolor = new Color(racecol.X, racecol.Y, racecol.Z, racecol.W * backOpac);
						
			// Screen position for the 2D ship model drawn at the very end: a sixth of fullwid in
			// from the left, and 59 scaled pixels down.
			Vector2 position = new Vector2(background.bounds.X + fullwid / 6, background.bounds.Y + (int)(ten * 5.9f));
			int width = (int)(position.X + fullwid / 4);
			int height = background.bounds.Y + ten * 8;
			
			// background
			SpriteBatchXNA.Draw(GalaxyScreen.instance.systemWindow.background.whiteImage, background.bounds, new Color(1, 1, 1, opac));

			// The stencil-only pass stops here, so nothing after this point lands in that pass.
			if (justStencillableParts) return;
			
			// The background is already drawn, so the detail window appears on top of it in place
			// of the panel contents.
			if (shipDetailInfoWindow.shouldDraw)
			{
				shipDetailInfoWindow.Draw();
				return;
			}

			topBar.Move(background.bounds.X, background.bounds.Y);
			topBar.Draw(white, white, 0);
			
			// The captain box is centred three tens in from the right screen edge and just below
			// the top of the panel.
			DrawCaptain(GameOptions.screenWidth - captainBox.bounds.Width / 2 - ten * 3, background.bounds.Y + ten + captainBox.bounds.Height / 2 + ten / 2, ten, white, racecolor);


			DrawShipStats(opac, fullwid, x, ten, ref width, ref height);
			
			// Keeps the mask's own size but anchors it to the bottom-left corner of the background
			// every frame, so it follows the panel's animation.
			modulePanelMask.bounds = new Rectangle(background.bounds.X, background.bounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
			// From here until the End call further down, every sprite is clipped to the mask
			// shape.
			DrawPanelMask();
			
			line.bounds = new Rectangle(modulePanelMask.bounds.X, modulePanelMask.bounds.Y, modulePanelMask.bounds.Width, line.bounds.Height);
			line.Draw(new Color(1, 1, 1, opac), new Color(1, 1, 1, opac), 0);
			
			// The grid starts two tens below the mask top, moved up by the scroll offset. For
			// example, an offset of 50 with ten 10 puts the first header 30 pixels above the mask
			// top, where the stencil hides it.
			height = modulePanelMask.bounds.Y + ten * 2;
			height += -scrollbar.moduleListScrollOffset;
			
			int tempwidth = width;
			int tempheight = height;
			
			ColouredUIElement.ResetScrollbar();

			if (backOpac > 0)
			{
				// pt counts buttons per section so rows wrap after four. Each Draw* method resets
				// it, and sections stack in the order weapons, modules, specials, each starting at
				// the y the previous one left.
				int pt = 0;
				DrawWeapons(x, ten, ref width, ref height, ref white, ref pt);
				DrawModules(x, ten, ref width, ref height, ref white, ref pt);
				
				// Don't draw special buttons at tutorial
				if (TutorialPopup.tutorials != null && TutorialPopup.tutorials.Count > 0)
				{
				}
				else
				{
					DrawSpecial(x, ten, ref width, ref height, ref white, ref pt);
				}

			}

			// Drawn while the stencil batch is still open.
			scrollbar.Draw(white);		
			
			// Ends the stencil sprite batch and switches to alpha blending with depth read/write
			// and no culling for the 3D ship model. This method leaves the sprite batch ended.
			SpriteBatchXNA.End();
			GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
			GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
			GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
			
			float z = 0.03f;
            ship.Draw2D(FleetCombat.instance.staticCamera, position, new Vector3(70, 0, 0), z, opac, 1);
		}
		
		/// <summary>
		/// Expects a sprite batch to be open because it begins with End. It clears the stencil to
		/// 0, writes the mask image into the stencil using the alpha-test effect so only the mask's
		/// opaque pixels count, then reopens a batch that draws only where the stencil was written.
		/// </summary>
		private void DrawPanelMask()
		{
			SpriteBatchXNA.End();
			Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
			SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);			
			SpriteBatchXNA.End();
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
		}
		
		/// <summary>
		/// The ref x and y parameters are not changed here. The name is centred above three stat
		/// icons placed seven tens apart on one line: with ten 10, at centreX − 70, centreX and
		/// centreX + 70, each with its value drawn one ten below.
		/// </summary>
		private void DrawShipStats(float alpha, int fullwid, int centreX, int ten, ref int x, ref int y)
		{			
			// Skips all stats when the owner index is outside Level.races, because the race colour
			// is read from that list.
			if (ship.owner < Level.races.Count)
			{
				Color white = new Color(1, 1, 1, alpha);
				Vector4 raceCol = Level.races[ship.owner].colour.ToVector4();
				Color c = new Color(raceCol.X, raceCol.Y, raceCol.Z, raceCol.W * alpha);
				
				Shared.DrawText(16, true, ship.name, new Vector2(centreX, background.bounds.Y + ten), c, Shared.CentreAxis.xAxis, true);
													
				statCombatSpeed.Move(centreX - ten * 7, background.bounds.Y + ten * 7);
				statCombatSpeed.Centre();
				statCombatSpeed.Draw(white, white, 0);
				Shared.DrawText(10, true, "" + ship.movePointsLeft, new Vector2(statCombatSpeed.bounds.Center.X, statCombatSpeed.bounds.Bottom + ten), white, Shared.CentreAxis.xAxis, true);

				int offensiveBonus = this.offensiveBonus;
				statBeamWeapon.Move(centreX, background.bounds.Y + ten * 7);
				statBeamWeapon.Centre();
				statBeamWeapon.Draw(white, white, 0);
				Shared.DrawText(10, true, "+" + offensiveBonus + "%", new Vector2(statBeamWeapon.bounds.Center.X, statBeamWeapon.bounds.Bottom + ten), white, Shared.CentreAxis.xAxis, true);

				int defensiveBonus = this.defensiveBonus;
				statArmourHP.Move(centreX + ten * 7, background.bounds.Y + ten * 7);
				statArmourHP.Centre();
				statArmourHP.Draw(white, white, 0);
				Shared.DrawText(10, true, "+" + defensiveBonus + "%", new Vector2(statArmourHP.bounds.Center.X, statArmourHP.bounds.Bottom + ten), white, Shared.CentreAxis.xAxis, true);
			}
		}
		
		
		/// <summary>
		/// Lays weapon buttons out in rows of four, left-aligned with the header, with two tens
		/// between buttons. It returns at once for an empty list, so no header is drawn and y is
		/// not advanced.
		/// </summary>
		private void DrawWeapons(int centreX, int ten, ref int x, ref int y, ref Color white, ref int pt)
		{
			if (weaponButtons.Count == 0) return;

			x = centreX - header.bounds.Width / 2;

			header.Move(x, y);
			
			header.Draw(white, white, 0);
			Shared.DrawText(14, true, "Weapons", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes, true);

			y += header.bounds.Height + ten;

			// spacing calc
			pt = 0;
			// end

			for (int i = 0; i < weaponButtons.Count; i++)
			{
				weaponButtons[i].parent = modulePanelMask;

				weaponButtons[i].Move(x, y);
				Weapon weapon = (Weapon)weaponButtons[i].tag;
				// grayedOut is only visual for normal weapons. HandleInput checks CanFire itself
				// before highlighting.
				weaponButtons[i].grayedOut = !weapon.CanFire();

                // specialModuleIcon is the fallback for any weapon type not matched below. Each
                // matching if overwrites the choice.
                ColouredUIElement weaponButton = specialModuleIcon;

                if (weapon.type == Weapon.WeaponType.AreaBeam) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.AreaEffect) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Beam) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Bomb) weaponButton = bombWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Drone) weaponButton = droneWeaponIcon;
                if (weapon.type == Weapon.WeaponType.DroneHeavy) weaponButton = droneWeaponIcon;
                if (weapon.type == Weapon.WeaponType.DumbMissile) weaponButton = missileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.DumbTrackerMissile) weaponButton = missileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Projectile) weaponButton = projectileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.SingleSquareEffect) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.SmartMissile) weaponButton = missileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.SmartTrackerMissile) weaponButton = missileWeaponIcon;

                // The icon is shared by all buttons, so its state is reset before every draw to
                // keep one button's look from carrying into the next.
                weaponButton.mouseoverOnActivated = true;
                weaponButton.activated = false;

				weaponButtons[i].Draw(white, white, i);
                // Raised by a third of the strip height so the icon sits in the part of the button
                // above the bottom strip.
                weaponButton.Move(weaponButtons[i].bounds.Center.X, weaponButtons[i].bounds.Center.Y - boxBottom.bounds.Height / 3);
                weaponButton.Centre();
                weaponButton.Draw(white, white, 0);

				boxBottom.grayedOut = false;
				boxBottom.mouseoverOnActivated = true;
				boxBottom.Move(weaponButtons[i].bounds.X, weaponButtons[i].bounds.Bottom - boxBottom.bounds.Height);
				boxBottom.Draw(white, white, i);

                if (weapon.hasAmmo)
                {
                    // Ammo goes in the lower-right quarter: the box starts at the button centre
                    // and is half the button in each dimension.
                    Shared.DrawTextInBox(12, true, "x" + weapon.ammo, new Rectangle(weaponButtons[i].bounds.Center.X, weaponButtons[i].bounds.Center.Y, weaponButtons[i].bounds.Width / 2, weaponButtons[i].bounds.Height / 2), white, Shared.CentreAxis.bothAxes, true);
                }

                if (weaponButtons[i].bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    // The name box is inset by a fifth of the button on each side, with the strip
                    // height taken off the bottom. For a 64×64 button with a 16-pixel strip:
                    // offset 12, width 64 − 24 = 40, height 64 − 24 − 16 = 24.
                    Rectangle textRect = new Rectangle(weaponButtons[i].bounds.X + weaponButtons[i].bounds.Width / 5, 
                                                             weaponButtons[i].bounds.Y + weaponButtons[i].bounds.Height / 5, 
                                                             weaponButtons[i].bounds.Width - weaponButtons[i].bounds.Width / 5 * 2,
                                                             weaponButtons[i].bounds.Height - weaponButtons[i].bounds.Height / 5 * 2 - boxBottom.bounds.Height);
                    Shared.DrawTextInBox(10, true, weapon.name ?? "", textRect, white, Shared.CentreAxis.bothAxes, true);

                    // The warhead's damage for the owner race is shown when there is one.
                    // Otherwise the weapon's own damage is used.
                    if (weapon.warhead(ship.owner) != null)
                    {
                        Shared.DrawTextInBox(10, true, weapon.warhead(ship.owner).damage + " damage", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
                    }
                    else
                    {
                        Shared.DrawTextInBox(10, true, weapon.damage + " damage", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
                    }
                }





				// The same key, i + 55000, is passed to AddHighlight and RemoveHighlight, so a
				// weapon that loses the highlight has that exact glow removed on the next frame.
				if (FleetCombat.instance.State.weaponBeingHighlighted != null && FleetCombat.instance.State.weaponBeingHighlighted == weapon)
				{
					ScreenManager.AddHighlight(weaponButtons[i], Shared.blue, i + 55000);
				}
				else
				{
					ScreenManager.RemoveHighlight(weaponButtons[i], i + 55000, false);
				}

				x += weaponButtons[i].bounds.Width + ten * 2;

				// spacing calc
				if (pt % 4 == 3)
				{
					y += weaponButtons[i].bounds.Height + ten;
					x = centreX - header.bounds.Width / 2;
				}
				pt += 1;
			}

			// With a partly filled last row (6 % 4 = 2), y has not yet passed that row, so one row
			// height plus ten is added. A full last row was already stepped over inside the loop.
			if (pt % 4 != 0)
			{
				y += captainBox.bounds.Height + ten;
			}

		}
		
		/// <summary>
		/// Same four-per-row layout as DrawWeapons but with draw ids offset by 2000. Hovering shows
		/// Enabled or Disabled instead of damage.
		/// </summary>
		private void DrawSpecial(int centreX, int ten, ref int x, ref int y, ref Color white, ref int pt)
		{
			if (specialButtons.Count == 0) return;
			
			x = centreX - header.bounds.Width / 2;
			
			header.Move(x, y);
			
			header.Draw(white, white, 0);
			Shared.DrawText(14, true, "Special Moves", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes, true);
			
			y += header.bounds.Height + ten;
			
			// spacing calc
			pt = 0;
			// end
			
			for (int i = 0; i < specialButtons.Count; i++)
			{
				specialButtons[i].parent = modulePanelMask;

				specialButtons[i].Move(x, y);
				
				Weapon weapon = (Weapon)specialButtons[i].tag;

                ColouredUIElement weaponButton = specialModuleIcon;

                if (weapon.type == Weapon.WeaponType.AreaBeam) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.AreaEffect) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Beam) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Bomb) weaponButton = bombWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Drone) weaponButton = droneWeaponIcon;
                if (weapon.type == Weapon.WeaponType.DroneHeavy) weaponButton = droneWeaponIcon;
                if (weapon.type == Weapon.WeaponType.DumbMissile) weaponButton = missileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.DumbTrackerMissile) weaponButton = missileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.Projectile) weaponButton = projectileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.SingleSquareEffect) weaponButton = beamWeaponIcon;
                if (weapon.type == Weapon.WeaponType.SmartMissile) weaponButton = missileWeaponIcon;
                if (weapon.type == Weapon.WeaponType.SmartTrackerMissile) weaponButton = missileWeaponIcon;

                weaponButton.mouseoverOnActivated = true;
                weaponButton.activated = false;

				// Recomputed from CanFire every frame, which replaces the grayedOut value Activate
				// set. HandleInput's special-move loop tests this flag.
				specialButtons[i].grayedOut = !weapon.CanFire();
				specialButtons[i].Draw(white, white, i + 2000);

                weaponButton.Move(specialButtons[i].bounds.Center.X, specialButtons[i].bounds.Center.Y - boxBottom.bounds.Height / 3);
                weaponButton.Centre();
                weaponButton.Draw(white, white, 0);

				boxBottom.grayedOut = false;
				boxBottom.mouseoverOnActivated = true;
				boxBottom.Move(specialButtons[i].bounds.X, specialButtons[i].bounds.Bottom - boxBottom.bounds.Height);
				boxBottom.Draw(white, white, i + 2000);

                if (specialButtons[i].bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    Rectangle textRect = new Rectangle(specialButtons[i].bounds.X + specialButtons[i].bounds.Width / 5,
                                                       specialButtons[i].bounds.Y + specialButtons[i].bounds.Height / 5,
                                                       specialButtons[i].bounds.Width - specialButtons[i].bounds.Width / 5 * 2,
                                                       specialButtons[i].bounds.Height - specialButtons[i].bounds.Height / 5 * 2 - boxBottom.bounds.Height);
                    Shared.DrawTextInBox(10, true, weapon.name ?? "", textRect, white, Shared.CentreAxis.bothAxes, true);

                    if (weapon.CanFire())
                    {
                        Shared.DrawTextInBox(10, true, "Enabled", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);						
                    }
                    else
                    {
                        Shared.DrawTextInBox(10, true, "Disabled", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);												
                    }
                }

				x += specialButtons[i].bounds.Width + ten * 2;
				
				// spacing calc
				if (pt % 4 == 3)
				{
					y += specialButtons[i].bounds.Height + ten;
					x = centreX - header.bounds.Width / 2;
				}
				pt += 1;
			}
			
			if (pt % 4 != 0)
			{
				y += captainBox.bounds.Height + ten;
			}
		}

		/// <summary>
		/// Only modules with an active effect are drawn and counted toward pt. Passive modules take
		/// no grid slot, although the header is still drawn whenever the list is non-empty.
		/// </summary>
		private void DrawModules(int centreX, int ten, ref int x, ref int y, ref Color white, ref int pt)
		{
			Color whitish = new Color(white.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, 0.7f));

			if (moduleButtons.Count == 0) return;

			x = centreX - header.bounds.Width / 2;

			header.Move(x, y);

			header.Draw(white, white, 0);
			Shared.DrawText(14, true, "Active Modules:", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes, true);

			y += header.bounds.Height + ten;

			// spacing calc
			pt = 0;
			// end

			for (int i = 0; i < moduleButtons.Count; i++)
			{
				moduleButtons[i].parent = modulePanelMask;

				moduleButtons[i].Move(x, y);
				Module module = (Module)moduleButtons[i].tag;

				// After these checks the button is grayed out exactly when the module is on
				// cooldown.
				if (module.activeEffect.Count > 0)
				{
					moduleButtons[i].grayedOut = true;

					if (module.activeEffect.Count > 0)
					{
						moduleButtons[i].grayedOut = false;
					}

					if (module.cooldownLeft > 0)
					{
						moduleButtons[i].grayedOut = true;
					}

                    ColouredUIElement weaponButton = specialModuleIcon;

                    if (module.type == Module.ModuleType.Armour) weaponButton = armourModuleIcon;
                    if (module.type == Module.ModuleType.Cloak) weaponButton = cloakModuleIcon;
                    if (module.type == Module.ModuleType.Engine) weaponButton = engineModuleIcon;
                    if (module.type == Module.ModuleType.Shield) weaponButton = shieldModuleIcon;
                    if (module.type == Module.ModuleType.Special) weaponButton = specialModuleIcon;

					moduleButtons[i].Draw(white, white, i + 3000);
                    weaponButton.Move(moduleButtons[i].bounds.Center.X, moduleButtons[i].bounds.Center.Y - boxBottom.bounds.Height / 3);
                    weaponButton.Centre();
                    weaponButton.Draw(white, white, 0);

					// Active modules glow, keyed by i + 9050 for both adding and removing the
					// highlight.
					if (module.active)
					{
						ScreenManager.AddHighlight(moduleButtons[i], Shared.blue, i + 9050);
					}
					else
					{
						ScreenManager.RemoveHighlight(moduleButtons[i], i + 9050, false);
					}

					boxBottom.Move(moduleButtons[i].bounds.X, moduleButtons[i].bounds.Bottom - boxBottom.bounds.Height);
					boxBottom.grayedOut = module.activeEffect.Count > 0;
					boxBottom.mouseoverOnActivated = true;
					boxBottom.Draw(white, white, i + 3000);

                    if (moduleButtons[i].bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        Rectangle textRect = new Rectangle(moduleButtons[i].bounds.X + moduleButtons[i].bounds.Width / 5,
                                                           moduleButtons[i].bounds.Y + moduleButtons[i].bounds.Height / 5,
                                                           moduleButtons[i].bounds.Width - moduleButtons[i].bounds.Width / 5 * 2,
                                                           moduleButtons[i].bounds.Height - moduleButtons[i].bounds.Height / 5 * 2 - boxBottom.bounds.Height);
                        Shared.DrawTextInBox(10, true, module.name ?? "", textRect, white, Shared.CentreAxis.bothAxes, true);

                        if (module.activeEffect.Count == 0)
                        {
                            Shared.DrawTextInBox(10, true, "Passive", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
                        }
                    }

					// Strip label priority: cooldown first, then toggle state, then plain
					// Activate. For example, a toggle module with cooldownLeft 2 shows "Cooldown:
					// 2" whatever its active state.
					if (module.cooldownLeft > 0)
					{
						Shared.DrawTextInBox(10, true, "Cooldown: " + module.cooldownLeft, boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
					}
					else if (module.toggle && module.active == true)
					{
						Shared.DrawTextInBox(10, true, "Toggle Off", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
					}
					else if (module.toggle && module.active == false)
					{
						Shared.DrawTextInBox(10, true, "Toggle On", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);

					}
					else if (module.activeEffect.Count > 0)
					{
						Shared.DrawTextInBox(10, true, "Activate", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
					}

					// Advancing only inside the active-effect block keeps passive modules from
					// leaving gaps in the grid.
					x += moduleButtons[i].bounds.Width + ten * 2;

					// spacing calc
					if (pt % 4 == 3)
					{
						y += moduleButtons[i].bounds.Height + ten;
						x = centreX - header.bounds.Width / 2;
					}
					pt += 1;
				}
			}

			if (pt % 4 != 0)
			{
				y += captainBox.bounds.Height + ten;
			}

		}

        /// <summary>
        /// With no captain, the box is greyed out and labelled "No Captain". Otherwise the portrait
        /// is drawn under the box frame, with a star rating in the top-right quarter and an XP bar
        /// in the bottom strip.
        /// </summary>
        private void DrawCaptain(int locCenterX, int locCenterY, int ten, Color white, Color raceCol)
		{
			int x = locCenterX;
			int y = locCenterY;

			captainBox.Move(x, y);
			captainBox.Centre();
			captainBox.grayedOut = ship.captain == null;

			if (ship.captain != null)
			{
				SpriteBatchXNA.Draw(ship.captain.Image(), captainBox.bounds, white);
			}

			captainBox.Draw(white, white, 0);

			if (ship.captain == null)
			{
				Shared.DrawTextInBox(10, true, "No Captain", captainBox.bounds, white, Shared.CentreAxis.bothAxes, true);
			}
			else
			{
				//displaying leader stars
				boxBottom.Move(captainBox.bounds.X, captainBox.bounds.Bottom - boxBottom.bounds.Height);
				boxBottom.Draw(white, white, 0);

				// The rating texture is indexed by level − 1, so captain levels are expected to
				// start at 1 and stay within the texture array.
				SpriteBatchXNA.Draw(PlanetScreen.instance.combatQuadStarRatingsTex[ship.captain.level - 1], new Rectangle(captainBox.bounds.Center.X, captainBox.bounds.Y, captainBox.bounds.Width / 2, captainBox.bounds.Height / 2), white);

				// XP
				float xpPercent = (ship.captain.xp % 100) / 100.0f;
				// Both the destination width and the source width are scaled by the same fraction,
				// so the bar image is cropped rather than squashed.
				SpriteBatchXNA.Draw(boxBottom.whiteImage, new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y, (int)(boxBottom.bounds.Width * xpPercent), boxBottom.bounds.Height), new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * xpPercent), boxBottom.whiteImage.Height), raceCol);
				SpriteBatchXNA.Draw(boxBottom.whiteImage, new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y, (int)(boxBottom.bounds.Width * xpPercent), boxBottom.bounds.Height), new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * xpPercent), boxBottom.whiteImage.Height), raceCol);

				if (captainBox.bounds.Contains(MouseHandler.x, MouseHandler.y))
				{				
					Shared.DrawTextInBox(10, true, ship.captain.name ?? "", captainBox.bounds, white, Shared.CentreAxis.bothAxes, true);

					// XP
					if (ship.captain.level == 9)
					{
						// Shows the total XP against (level + 1) × 100. For example, level 2 with
						// 250 XP reads "250 / 300 XP".
						Shared.DrawTextInBox(10, true, ship.captain.xp + " / " + (ship.captain.level + 1) * 100 + " XP", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
					}
					else
					{
						Shared.DrawTextInBox(10, true, ship.captain.xp + " / " + (ship.captain.level + 1) * 100 + " XP", boxBottom.bounds, white, Shared.CentreAxis.bothAxes, true);
					}
				}
			}
		}

		/// <summary>
		/// Sets up the panel for a new ship. It rebuilds all button lists from the ship's weapons
		/// and modules, adds the two fixed special moves, and positions the background.
		/// </summary>
		public void Activate(Ship shipToShowData, bool warpDissipatorInEffect)
		{
			// The panel is placed so only three quarters of its width is on screen, and it is
			// centred vertically. For example, a 560-wide panel on a 1920 screen gets X = 1920 −
			// 420 = 1500.
			Rectangle bounds = new Rectangle(GameOptions.screenWidth - (int)(background.bounds.Width * 0.75f), GameOptions.screenHeight / 2 - background.bounds.Height / 2, background.bounds.Width, background.bounds.Height);

			ship = shipToShowData;

			offensiveBonus = ship.CalculateOffensiveBonus();
			defensiveBonus = ship.CalculateDefensiveBonus();

			weaponButtons = new List<ColouredUIElement>();
			specialButtons = new List<ColouredUIElement>();

			for (int i = 0; i < ship.weapons.Count; i++)
			{
				ColouredUIElement weaponButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
				weaponButton.tag = ship.weapons[i];
				
				// Weapons flagged special go to the Special Moves section. All others go to the
				// Weapons grid.
				if (ship.weapons[i].special)
				{
					specialButtons.Add(weaponButton);
				}
				else
				{
					weaponButtons.Add(weaponButton);
				}
			}

			moduleButtons = new List<ColouredUIElement>();

			for (int i = 0; i < ship.modules.Count; i++)
			{
				ColouredUIElement moduleButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
				moduleButton.tag = ship.modules[i];

				moduleButtons.Add(moduleButton);
			}

			ColouredUIElement retreatButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
			// Retreat is always appended after the ship's own special weapons. It is taken from
			// Weapon.pool through Clone() before being changed for this ship.
			Weapon retreatWeapon = Weapon.pool["Retreat Ship"].Clone();
			retreatButton.tag = retreatWeapon;
			specialButtons.Add(retreatButton);
			
			// The first matching case wins: planet, then structure, then missile or probe, then
			// warp dissipator. Each sets grayedOut, sets disabled and registers a tooltip
			// explaining why.
			if (ship.isPlanet)
			{
				// Planets can't retreat
				retreatButton.grayedOut = true;
				retreatWeapon.disabled = true;
				MainUI.tooltips.Register(retreatButton, "Retreat Ship", "Don't be silly, planets can't retreat!");
			}
			else if (ship.shipClass == Ship.ShipClass.Structure)
			{
				// Starbases can't retreat
				retreatButton.grayedOut = true;
				retreatWeapon.disabled = true;
				MainUI.tooltips.Register(retreatButton, "Retreat Ship", "ERROR: This structure is stationary and not capable of entering warp and retreating from battle.");
			}
			else if (ship.shipClass == Ship.ShipClass.Missile || ship.shipClass == Ship.ShipClass.Probe)
			{
				// Missiles/Probes can't retreat
				retreatButton.grayedOut = true;
				retreatWeapon.disabled = true;
				MainUI.tooltips.Register(retreatButton, "Retreat Ship", "ERROR: Missiles and Probes are not capable of entering warp and retreating from battle.");
			}
			else if (warpDissipatorInEffect)
			{
				// Can't retreat because someone has warp dissipator at this point
				retreatButton.grayedOut = true;
				retreatWeapon.disabled = true;
				MainUI.tooltips.Register(retreatButton, "Retreat Ship", "WARNING: The enemy race has Warp Dissipator technology. Your ships will not be able to retreat during this battle.");
			}
			else
			{
				MainUI.tooltips.Register(retreatButton, "Retreat Ship", "Warp out and retreat to the nearest friendly star system. Charging the warp drive will take one full combat round.");
			}

			// Self-destruct range and damage depend on ship class. The damage is the pool weapon's
			// damage times the class multiplier: for example, 100 × 2.5 gives 250, and that figure
			// appears in the tooltip.
			int selfDestructRange = Ship.SelfdestructSize(ship.shipClass);
			float selfDestructDamage = Ship.SelfDestructDamage(ship.shipClass);
			
			ColouredUIElement selfDestructButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
			Weapon selfDestructWeapon = Weapon.pool["Self Destruct"].Clone();
			selfDestructWeapon.range = selfDestructRange;
			selfDestructWeapon.damage = selfDestructWeapon.damage * selfDestructDamage;				
			selfDestructButton.tag = selfDestructWeapon;
			specialButtons.Add(selfDestructButton);
			
			if (ship.isPlanet)
			{
				// Planets can't self-destruct
				MainUI.tooltips.Register(selfDestructButton, "SELF DESTRUCT!", "You want to self-destruct a planet?");
				selfDestructWeapon.disabled = true;
				selfDestructButton.grayedOut = true;
			}
			else if (selfDestructRange > 0)
			{
				MainUI.tooltips.Register(selfDestructButton, "SELF DESTRUCT!", "As a last resort tactic, this ship can be self-destructed to produce a massive explosion, dealing " + selfDestructWeapon.damage + " damage in each hex within a circular range of " + selfDestructWeapon.range + " hex.");	
				selfDestructButton.grayedOut = false;
			}




			background.activated = true;
			// All three bounds are set to the same rectangle. Draw reads finalBounds.X to work out
			// the visible width.
			background.finalBounds = bounds;

			background.bounds = bounds;
			background.originalBounds = bounds;
			
			background.fadein = true;
			background.framesCalc = 300;
			
			// Built after the background bounds are set, so the scrollbar is built with the panel
			// already in place.
			scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.LeftWithAngle);
		}
		
		/// <summary>
		/// Nulling the ship makes Draw stop after the background animation. The ship models drawn
		/// by Draw2D are then unloaded.
		/// </summary>
		public void Close(int animFrames)
		{
			Sound.Play("button clicked");
			Shared.interactedWithMenu = true;

			Shared.paused = false;
			
			ship = null;

			Shared.UnloadShipModels();
		}
		
		/// <summary>
		/// Same as Close but without the click sound.
		/// </summary>
		public void CloseSilently(int animFrames)
		{
			Shared.interactedWithMenu = true;
			
			Shared.paused = false;
			
			ship = null;

			Shared.UnloadShipModels();
		}	
		
		/// <summary>
		/// Same as CloseSilently, without the frame-count parameter.
		/// </summary>
		internal void CloseInstantly()
		{
			Shared.interactedWithMenu = true;

			Shared.paused = false;

			ship = null;

			Shared.UnloadShipModels();
		}
	}
}
