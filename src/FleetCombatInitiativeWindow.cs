/*
 * Lists the ships of a fleet combat in initiative order inside a scrolling panel that is clipped
 * by a stencil mask. Each row shows a stat window, the ship's name in its owner's race colour, and
 * buttons to center the camera on the ship or scan it. Activate must run before Draw or
 * HandleInput: it builds shipsInOrder, statWindows and five button lists, all sharing the same
 * index, and it sets the background bounds and the scrollbar. Each frame, Draw lays the rows out
 * in three passes from the scrollbar offset, and HandleInput hit-tests the buttons at the
 * positions Draw last gave them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using Color = Microsoft.Xna.Framework.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Path = System.IO.Path;
using Point = System.Drawing.Point;

namespace Predestination
{
    public class FleetCombatInitiativeWindow
    {
        /// <summary>
        /// Draw reads every position from these bounds, which Activate sets. The rectangle is
        /// filled using the system window's white image, not this element's own image.
        /// </summary>
        public ColouredUIElement background;
        /// <summary>
        /// Sets the stencil clip area for the rows. Draw keeps it pinned to the bottom of the
        /// background, HandleInput ignores clicks outside it, and the scrollbar is built on it.
        /// </summary>
        private ColouredUIElement modulePanelMask;
        /// <summary>
        /// Drawn as a strip along the top edge of the mask, using the mask's width and its own
        /// height.
        /// </summary>
        public ColouredUIElement line;
        /// <summary>
        /// These elements are shared by every row and moved before each draw. The heights of block
        /// and blocktop set the row pitch. header is drawn once, fully transparent, after the last
        /// row.
        /// </summary>
        private ColouredUIElement block, blocktop, header, leftheader;
        private ColouredUIElement topBar;
        private ColouredUIElement captainBox, bigbox;
        private ColouredUIElement boxBottom, bigboxBottom;
        private ColouredUIElement infoButton, deleteButton;

        private ColouredUIElement statCombatSpeed, statWarpSpeed, statArmourHP, statShieldHP,
                                  statArmourRegen, statShieldRegen,
                                  statBeamWeapon, statProjectileWeapon, statMissileWeapon, statDroneWeapon;

        private ColouredUIElement armourModuleIcon, cloakModuleIcon,
                                  engineModuleIcon, shieldModuleIcon, specialModuleIcon;

        private ColouredUIElement beamWeaponIcon, projectileWeaponIcon, droneWeaponIcon, missileWeaponIcon, bombWeaponIcon;

        /// <summary>
        /// The five button lists are parallel to shipsInOrder: index i belongs to shipsInOrder[i].
        /// Activate rebuilds all of them together.
        /// </summary>
        private List<ColouredUIElement> centerButtons;
        private List<ColouredUIElement> scanButtons;
        private List<ColouredUIElement> raceButtons;
        private List<ColouredUIElement> cloakedButtons;
        private List<ColouredUIElement> engineDisabledButtons;

        /// <summary>
        /// Holds one stat window per ship, built in initiative order, so statWindows[i] describes
        /// shipsInOrder[i].
        /// </summary>
        private List<FleetCombatStatWindow> statWindows;
        private List<Ship> shipsInOrder;

        /// <summary>
        /// Its moduleListScrollOffset is subtracted from the y of the first row, so a larger offset
        /// moves every row up.
        /// </summary>
        public Scrollbar scrollbar;

        /// <summary>
        /// Loads the images, which stay the same across activations. Each stat icon is a square of
        /// 32 * uiScale pixels, so at uiScale 1.5 it is 48 px. Tooltips for three of those icons
        /// are registered once here, not in each Activate.
        /// </summary>
        public FleetCombatInitiativeWindow()
        {
            background = new ColouredUIElement("", "Fleet Combat Initiative Background", "", 0, 0);
            block = new ColouredUIElement("", "Fleet Combat Initiative Block", "", 0, 0);
            blocktop = new ColouredUIElement("", "Fleet Combat Initiative Block Top", "", 0, 0);
            header = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            leftheader = new ColouredUIElement("", "PlanetScreen\\Tooltip Left Header White", "", 0, 0);
            captainBox = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
            boxBottom = new ColouredUIElement("XP Button");

            bigbox = new ColouredUIElement("PlanetScreen\\Small Territory Icon");
            bigboxBottom = new ColouredUIElement("XP Button Big");

            infoButton = new ColouredUIElement("Tiny Info Button");
            deleteButton = new ColouredUIElement("Tiny Cancel Button");

            modulePanelMask = new ColouredUIElement("", "\\Fleet Combat Initiative Mask", "", 0, 0);

            armourModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Armour HP", "", 0, 0);
            cloakModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Lucky", "", 0, 0);
            engineModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Combat Speed", "", 0, 0);
            shieldModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Shield HP", "", 0, 0);
            specialModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Warlord", "", 0, 0);
            // Built here with LeftWithAngle. Activate rebuilds it with RightWithAngle each time
            // the window opens.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);
            topBar = new ColouredUIElement("", "Fleet Combat Initiative Top", "", 0, 0);

            beamWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Beam Weapon Damage", "", 0, 0);
            projectileWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Projectile Weapon Damage", "", 0, 0);
            droneWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Drone Weapon Damage", "", 0, 0);
            missileWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "", 0, 0);
            bombWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "", 0, 0);

            statCombatSpeed = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.combatSpeed].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statWarpSpeed = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.ftlSpeed].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statArmourHP = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.armourHP].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statShieldHP = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.shieldHP].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statArmourRegen = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.armourRegen].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statShieldRegen = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.shieldRegen].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statBeamWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.beamDamage].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statProjectileWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.projectileDamage].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statMissileWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.missileDamage].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));
            statDroneWeapon = new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.droneDamage].whiteImage, new Rectangle(0, 0, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale)));

            line = new ColouredUIElement("\\PlanetScreen\\Line", 0, 0);
            line.forceableMouseOver = true;

            MainUI.tooltips.Register(statCombatSpeed, "Combat Speed", "The number of movement points your ship has left this turn. Moving forward or turning the ship 30 degrees will use one movement point.");
            MainUI.tooltips.Register(statArmourHP, "Defensive Bonus", "All shield and armour hitpoints on this ship are being increased by this percentage. These bonuses come from ship modules, technologies, starbase structures, planet buildings, and crew on board.");
            MainUI.tooltips.Register(statBeamWeapon, "Offensive Bonus", "All damage this ship deals with any weapon type is being increased by this percentage. Bonuses come from ship modules, technologies, starbase structures, planet buildings, and crew on board.");
        }

        /// <summary>
        /// Both loops run over shipsInOrder.Count and index the button lists. They rely on Activate
        /// having filled those lists to the same length, and shipsInOrder is null until Activate
        /// has run.
        /// </summary>
        public void HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            // Buttons of rows scrolled out of view keep their last drawn positions even though the
            // stencil hides them. Requiring the click to be inside the mask stops hidden buttons
            // from reacting.
            if (click && modulePanelMask.bounds.Contains(x, y))
            {
                // Scan the ship
                for (int i = 0; i < shipsInOrder.Count; i++)
                {
                    if (scanButtons[i].Contains(x, y))
                    {
                        Ship s = this.shipsInOrder[i];
                        // Hands the chosen ship to the fleet combat weapon window's ScanShip. This
                        // window does not change its own state.
                        FleetCombat.instance.newWeaponWindow.ScanShip(s);
                    }
                }

                // Center the camera on the ship
                for (int i = 0; i < shipsInOrder.Count; i++)
                {
                    if (centerButtons[i].Contains(x, y))
                    {
                        Ship s = this.shipsInOrder[i];
                        // Looks up the ship's centreSquare in FleetCombat's centres and moves the
                        // camera to that entry's Position.
                        FleetCombat.instance.CentreCameraOnLoc(FleetCombat.instance.centres[s.centreSquare].Position);
                    }
                }
            }

            // The stat windows get every input event, whether or not the click was inside the
            // mask.
            for (int i = 0; i < statWindows.Count; i++)
                statWindows[i].HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
        }

        /// <summary>
        /// When justStencillableParts is true, only the background rectangle is drawn and the
        /// method returns. Otherwise the title, mask, rows and scrollbar follow.
        /// </summary>
        public void Draw(bool justStencillableParts)
        {
            // Advancing the fade-in here can change background.bounds. Everything drawn later
            // reads those bounds, so it follows the animation.
            if (background.animating)
                background.Animate();

            float colourIntensity = 1;
            int diff = GameOptions.screenWidth - background.finalBounds.X;
            int left = background.bounds.X + diff / 2;
            // At uiScale 1 the gap is 10 px, so the first row starts 50 px below the top of the
            // mask.
            int gap = (int)(10 * Shared.uiScale);

            float textIntensity = colourIntensity;
            Color temp = new Color(1f, 1f, 1f, textIntensity);

            SpriteBatchXNA.Draw(GalaxyScreen.instance.systemWindow.background.whiteImage, background.bounds, new Color(1f, 1f, 1f, colourIntensity));

            if (justStencillableParts) return;

            // Right-aligns the top bar with the background's top edge. The title is centred across
            // the width from x 0 to background.bounds.Right.
            topBar.Move(background.bounds.Right - topBar.bounds.Width, background.bounds.Y);
            topBar.Draw(temp, temp, 0);
            Shared.DrawTextInBox(25, "Initiative Order", new Rectangle(0, topBar.bounds.Y, background.bounds.Right, topBar.bounds.Height), temp, Shared.CentreAxis.bothAxes, true);

            // Keeps the mask's own size and only moves it, so its bottom edge matches the
            // background's bottom edge.
            modulePanelMask.bounds = new Rectangle(background.bounds.X, background.bounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
            // Once this returns, the sprite batch is running with the stencil test, so the line
            // and the rows are clipped to the mask.
            DrawPanelMask();
            line.bounds = new Rectangle(modulePanelMask.bounds.X, modulePanelMask.bounds.Y, modulePanelMask.bounds.Width, line.bounds.Height);
            line.Draw(new Color(1f, 1f, 1f, colourIntensity), new Color(1f, 1f, 1f, colourIntensity), 0);

            // The first row's y is the mask top plus five gaps minus the scroll offset. With a
            // mask y of 200, a gap of 10 and an offset of 30, the first row starts at 220.
            int top = modulePanelMask.bounds.Y + gap * 5;
            top += -scrollbar.moduleListScrollOffset;

            // Horizontal anchor for the rows. With background.Right at 600, slideBack is 200: stat
            // windows sit at x 100 + 40 = 140, and center buttons are centred on x 400.
            int slideBack = background.bounds.Right / 3;
            ColouredUIElement.ResetScrollbar();

            // Sets the row pitch. With block 100, blocktop 20 and a gap of 10, rows are 130 px
            // apart.
            int wndHeight = block.bounds.Height + blocktop.bounds.Height + gap;

            // Each of the three passes starts again from this saved y, so the block backgrounds,
            // ship models and overlays land on the same rows.
            int moveBack = top;
            // First pass: draws every row's block background before anything else, so the later
            // passes draw on top of it.
            for (int i = 0; i < statWindows.Count; i++)
            {
                blocktop.Move(background.bounds.Right / 2 - gap - gap / 2, top);
                blocktop.Centre();
                // After Centre adjusts blocktop, the block body is placed at blocktop's x,
                // directly under its bottom edge.
                block.Move(blocktop.bounds.X, blocktop.bounds.Bottom);

                block.hasMouseover = false;
                block.Draw(0);

                top += wndHeight;
            }

            top = moveBack;
            // Second pass: draws each ship model at the vertical middle of its row.
            for (int i = 0; i < statWindows.Count; i++)
            {
                statWindows[i].MoveTo(slideBack / 2 + slideBack / 5, top + wndHeight / 2);
                statWindows[i].DrawShip();

                top += wndHeight;
            }

            // Draw the stat boxes
            top = moveBack;

            // Third pass: restarts the batch with the stencil test, so the stat windows, names and
            // buttons are clipped to the mask.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
            // Indexes statWindows and every button list with the same i. Activate builds all of
            // them at the same length.
            for (int i = 0; i < shipsInOrder.Count; i++)
            {
                Ship s = shipsInOrder[i];
                Vector4 colour = Level.races[s.owner].colour.ToVector4();
                // Uses the owner race's colour for the ship name. Alpha is scaled by
                // colourIntensity, which is fixed at 1 in this method.
                Color nameColour = new Color(colour.X, colour.Y, colour.Z, colour.W * colourIntensity);

                // Uses the same position as the second pass, so the stat panel lines up with the
                // ship model drawn before it.
                statWindows[i].MoveTo(slideBack / 2 + slideBack / 5, top + wndHeight / 2);
                statWindows[i].Draw(false);

                blocktop.Move(background.bounds.Right / 2 - gap - gap / 2, top);
                blocktop.Centre();

                blocktop.hasMouseover = false;
                blocktop.Draw(0);

                Shared.DrawTextInBox(14, true, s.name ?? "", blocktop.bounds, nameColour, Shared.CentreAxis.bothAxes, true);

                // The center button is centred on x slideBack * 2, one header height below the row
                // top. HandleInput hit-tests this position.
                centerButtons[i].Move(slideBack * 2 - centerButtons[i].bounds.Width / 2, top + header.bounds.Height);
                centerButtons[i].hasMouseover = true;
                centerButtons[i].Draw(0);

                // The race icon sits 1.25 button widths to the left of the center button and the
                // scan button sits 1.25 widths to the right. With a width of 32, they are at X -
                // 40 and X + 40.
                raceButtons[i].Move(centerButtons[i].bounds.X - (int)(centerButtons[i].bounds.Width * 1.25f), centerButtons[i].bounds.Y);
                raceButtons[i].hasMouseover = false;
                raceButtons[i].Draw(0);
                
                scanButtons[i].Move(centerButtons[i].bounds.X + (int)(centerButtons[i].bounds.Width * 1.25f), centerButtons[i].bounds.Y);
                scanButtons[i].hasMouseover = true;
                scanButtons[i].Draw(0);

                // The tooltip is registered again each frame so its text shows the current number
                // of paralyzed turns. The icon sits halfway toward the scan button and 0.87 button
                // heights down.
                if (s.paralyzed > 0)
                {
                    MainUI.tooltips.Register(engineDisabledButtons[i], "Engines Disabled", "The engines on this ship have been disabled for another " + s.paralyzed + " turns.", true);
                    engineDisabledButtons[i].Move(centerButtons[i].bounds.X + (int)(centerButtons[i].bounds.Width * 1.25f * 0.5f), centerButtons[i].bounds.Y + (int)(centerButtons[i].bounds.Height * 0.87f));
                    engineDisabledButtons[i].hasMouseover = false;
                    engineDisabledButtons[i].Draw(0);
                }

                // Mirrors the engine-disabled icon: it sits halfway toward the race icon, at the
                // same height.
                if (s.cloaked)
                {
                    MainUI.tooltips.Register(cloakedButtons[i], "Ship Cloaked", "The ship is cloaked and can't be detected, but it must decloak to fire.", true);
                    cloakedButtons[i].Move(centerButtons[i].bounds.X - (int)(centerButtons[i].bounds.Width * 1.25f * 0.5f), centerButtons[i].bounds.Y + (int)(centerButtons[i].bounds.Height * 0.87f));
                    cloakedButtons[i].hasMouseover = false;
                    cloakedButtons[i].Draw(0);
                }

                top += wndHeight;
            }

            // After the loop, top is one row pitch past the last row. The header is drawn there
            // with a transparent colour.
            header.Move(background.bounds.Right / 2 - gap - gap / 2, top);
            header.Centre();
            header.Draw(Color.Transparent, Color.Transparent, 0);

            // Drawn last, so the scrollbar sits above the rows.
            scrollbar.Draw(temp);
        }

        /// <summary>
        /// Ends the current batch, so a batch must already be running. It clears the stencil to 0
        /// and writes the mask image into the stencil with the alpha test effect. It then leaves a
        /// batch running in StencilUseAlphaBlend mode for the caller to keep drawing into.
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
        /// initiativeOrder holds indices into ships. For example, [2,0,1] gives shipsInOrder
        /// ships[2], ships[0], ships[1]. An index out of range throws, and a repeated index adds
        /// that ship twice, with its own stat window and buttons.
        /// </summary>
        public void Activate(List<Ship> ships, List<int> initiativeOrder, Rectangle bounds, bool warpDissipatorInEffect)
        {
            // Order the ships in initiative order and generate the windows
            shipsInOrder = new List<Ship>();
            statWindows = new List<FleetCombatStatWindow>();

            // Update all ship stats
            for (int i = 0; i < ships.Count; i++)
                ships[i].UpdateStats();

            for (int i = 0; i < initiativeOrder.Count; i++)
            {
                shipsInOrder.Add(ships[initiativeOrder[i]]);
                FleetCombatStatWindow fcsw = new FleetCombatStatWindow();
                // Each stat window gets the ship and its index in the ships list, not its position
                // in the initiative order.
                fcsw.OpenOrUpdate(ships[initiativeOrder[i]], initiativeOrder[i]);
                statWindows.Add(fcsw);
            }

            // All five lists are replaced, so buttons from an earlier activation are dropped, not
            // reused.
            scanButtons = new List<ColouredUIElement>();
            raceButtons = new List<ColouredUIElement>();
            centerButtons = new List<ColouredUIElement>();
            cloakedButtons = new List<ColouredUIElement>();
            engineDisabledButtons = new List<ColouredUIElement>();

            // Determine the icon image offsets
            for (int i = 0; i < shipsInOrder.Count; i++)
            {
                Ship s = shipsInOrder[i];
                // The race icon's rectangle copies the bounds of the owner race's smallhexSoldier
                // image. Draw then only moves it.
                Rectangle recOffsetWithMask = new Rectangle(Race.raceImages[Level.races[s.owner].name].smallhexSoldier.bounds.X, Race.raceImages[Level.races[s.owner].name].smallhexSoldier.bounds.Y,
                                                             Race.raceImages[Level.races[s.owner].name].smallhexSoldier.bounds.Width, Race.raceImages[Level.races[s.owner].name].smallhexSoldier.bounds.Height);

                ColouredUIElement uiScan = new ColouredUIElement("", "Fleet Combat Scan Ship", "", 0, 0);
                scanButtons.Add(uiScan);
                MainUI.tooltips.Register(uiScan, "Scan Ship", "Scan this ship to see all of the modules, weapons, and crew on it.");

                ColouredUIElement uiRace = new ColouredUIElement(Race.raceImages[Level.races[s.owner].name].smallhexSoldier.whiteImage, recOffsetWithMask);
                // The tooltip title joins the race's proper name and the ship class, for example
                // the race name followed by the class name.
                MainUI.tooltips.Register(uiRace, Level.races[s.owner].properName + " " + s.shipClass.ToString(), "This ship belongs to " + Level.races[s.owner].properName + ".");
                raceButtons.Add(uiRace);

                ColouredUIElement uiCentre = new ColouredUIElement("", "Fleet Combat Center Ship", "", 0, 0);
                MainUI.tooltips.Register(uiCentre, "Center On Ship", "Click this button to re-center the map on this ship.");
                centerButtons.Add(uiCentre);

                ColouredUIElement uiEngine = new ColouredUIElement("", "Fleet Combat Engine Disabled", "", 0, 0);
                engineDisabledButtons.Add(uiEngine);

                ColouredUIElement uiCloak = new ColouredUIElement("", "Fleet Combat Cloaked Ship", "", 0, 0);
                cloakedButtons.Add(uiCloak);
            }

            // Sets bounds, finalBounds and originalBounds to the same rectangle, then starts a
            // fade-in with framesCalc set to 300.
            this.background.activated = true;
            this.background.finalBounds = bounds;
            this.background.bounds = bounds;
            this.background.originalBounds = bounds;

            this.background.fadein = true;
            this.background.framesCalc = 300;

            // Rebuilds the scrollbar for the new list of rows, with the RightWithAngle style.
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.RightWithAngle);
        }

        /// <summary>
        /// Close, CloseSilently and CloseInstantly clear the same state. Only Close plays the click
        /// sound, and none of them use animFrames. The button lists are left as they are; the
        /// emptied shipsInOrder means HandleInput checks none of the leftover buttons.
        /// </summary>
        public void Close(int animFrames)
        {
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;
            // Clears the paused flag whether or not the game was paused when the window was
            // opened.
            Shared.paused = false;

            shipsInOrder = new List<Ship>();
            statWindows = new List<FleetCombatStatWindow>();

            // Runs after both lists are replaced, so a later Draw loops over no rows and no stat
            // windows.
            Shared.UnloadShipModels();
        }

        public void CloseSilently(int animFrames)
        {
            Shared.interactedWithMenu = true;
            Shared.paused = false;

            shipsInOrder = new List<Ship>();
            statWindows = new List<FleetCombatStatWindow>();

            Shared.UnloadShipModels();
        }

        internal void CloseInstantly()
        {
            Shared.interactedWithMenu = true;
            Shared.paused = false;

            shipsInOrder = new List<Ship>();
            statWindows = new List<FleetCombatStatWindow>();
            Shared.UnloadShipModels();
        }
    }
}
