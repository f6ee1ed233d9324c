/*
 * Shows an animated panel describing one ship: its name and race, combat stats, captain and crew,
 * weapons and modules, and a 3D model of the ship, plus an overlay for choosing the ship's
 * captain. Open positions the panel and starts its animation. HandleInput and Draw both call
 * Update, which turns a finished opening animation into the active state and a finished closing
 * animation into the hidden state. Draw lays content out from top to bottom by passing x and y by
 * reference through DrawShipStats, DrawCaptainSelector, DrawCaptainAndCrew and
 * DrawModulesAndWeapons, and clips the scrollable part with a stencil mask written in
 * DrawPanelMask. Clicks on tiles inside the scrolled area are read from MouseHandler while
 * drawing, not in HandleInput.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Predestination
{
    /// <summary>
    /// An instance can be reopened for another ship, because Open resets the per-ship state. The
    /// same ColouredUIElement objects and lists are therefore reused for every ship it shows.
    /// </summary>
    public class ShipDetailInfoWindow
    {
        /// <summary>
        /// The animation state of this element (animating, activated, percentageOfInitial) acts as
        /// the panel's clock. Update derives isActive and shouldDraw from it, and Draw derives the
        /// fade alpha from it.
        /// </summary>
        public ColouredUIElement background;
        /// <summary>
        /// Clicking inside its bounds in HandleInput closes the panel. Open places it just left of
        /// the panel's left edge and centres it vertically.
        /// </summary>
        public ColouredUIElement closeCaret;
        /// <summary>
        /// Defines the scrollable, clipped region. Draw anchors it to the bottom of background each
        /// frame, DrawPanelMask writes it into the stencil buffer, the scrollbar is built on it,
        /// and every list tile uses it as its parent.
        /// </summary>
        private ColouredUIElement modulePanelMask;
        /// <summary>
        /// Drawn as a rule along the top edge of the masked region, at the mask's full width.
        /// </summary>
        public ColouredUIElement line;

        private bool disableClicking;
        private bool disableMapMovement;
        /// <summary>
        /// Copied into Shared.paused by Update once the opening animation has stopped, so the game
        /// pauses only after the panel has finished opening.
        /// </summary>
        private bool pauseGame;
        /// <summary>
        /// Lifecycle flags. Open sets isOpening and shouldDraw, Update sets isActive once the open
        /// animation stops, and CloseSilently sets isClosing. Update clears shouldDraw and isActive
        /// when the close animation reaches percentageOfInitial 1.
        /// </summary>
        public bool isOpening;
        public bool isActive;
        public bool isClosing;
        public bool shouldDraw;
        /// <summary>
        /// Open sets this to NONE and CloseInstantly sets it to CLOSE. Update only activates the
        /// panel while it is NONE.
        /// </summary>
        private DialogResult result;

        /// <summary>
        /// Screen rectangles for the panel and the close caret. Open recomputes all four from the
        /// rectangle it is given, and each closed rectangle is the open one moved right by the
        /// panel width.
        /// </summary>
        Rectangle openBounds;
        Rectangle closedBounds;
        Rectangle caretOpenBounds;
        Rectangle caretClosedBounds;

        /// <summary>
        /// Shared layout elements. One header and one box/boxBottom pair are moved and redrawn for
        /// every heading and tile, so their bounds only describe the most recently drawn tile. Any
        /// size read from them, such as box.bounds.Height for row spacing, is the same for every
        /// tile.
        /// </summary>
        ColouredUIElement header;
        ColouredUIElement box;
        ColouredUIElement bigbox;
        ColouredUIElement boxBottom;
        ColouredUIElement bigboxBottom;
        /// <summary>
        /// Drawn in the top-left and top-right corners of each captain tile in the selector.
        /// Clicking them queues a report popup or a dismiss popup.
        /// </summary>
        ColouredUIElement infoButton;
        ColouredUIElement deleteButton;

        /// <summary>
        /// Stat icons for the two stat columns, each a 32 × uiScale square with a tooltip
        /// registered in the constructor.
        /// </summary>
        ColouredUIElement statCombatSpeed;
        ColouredUIElement statWarpSpeed;
        ColouredUIElement statArmourHP;
        ColouredUIElement statShieldHP;

        ColouredUIElement statArmourRegen;
        ColouredUIElement statShieldRegen;

        ColouredUIElement statBeamWeapon;
        ColouredUIElement statProjectileWeapon;
        ColouredUIElement statMissileWeapon;
        ColouredUIElement statDroneWeapon;

        /// <summary>
        /// Parallel lists: assignments[i] is the ship that currently carries captains[i], or null
        /// when that captain is free. OpenCaptainSelector rebuilds both together, and
        /// DrawCaptainSelector calls it again whenever their counts differ.
        /// </summary>
        private List<ShipCaptain> captains;
        private List<Ship> assignments;
        /// <summary>
        /// Copied from captainSelectAnimator.alpha each Draw. The module list is drawn at (1 -
        /// captainSelectAlpha) × alpha, so the selector and the module list fade in opposite
        /// directions.
        /// </summary>
        private float captainSelectAlpha;
        /// <summary>
        /// Only Animate and alpha are used on this element, as a fade value rather than as a
        /// visible image. OpenCaptainSelector starts it from percentageOfInitial 0, and
        /// CloseCaptainSelector starts it from 1.
        /// </summary>
        ColouredUIElement captainSelectAnimator;
        ColouredUIElement changeCaptainButton;

        ColouredUIElement armourModuleIcon;
        ColouredUIElement cloakModuleIcon;
        ColouredUIElement engineModuleIcon;
        ColouredUIElement shieldModuleIcon;
        ColouredUIElement specialModuleIcon;

        /// <summary>
        /// DrawModulesAndWeapons picks one of these per weapon type and falls back to
        /// specialModuleIcon for any type it does not list.
        /// </summary>
        ColouredUIElement beamWeaponIcon;
        ColouredUIElement projectileWeaponIcon;
        ColouredUIElement droneWeaponIcon;
        ColouredUIElement missileWeaponIcon;
        ColouredUIElement bombWeaponIcon;
        
        public enum DialogResult
        {
            NONE,
            CONFIRM,
            CANCEL,
            CLOSE
        };

        /// <summary>
        /// Set by Open. Draw produces nothing while it is null, and every Draw helper reads ship
        /// without checking it again.
        /// </summary>
        Ship ship;
        /// <summary>
        /// When true, Draw skips the captain and crew section and starts the weapon list closer to
        /// the top.
        /// </summary>
        public bool openedFromDesignScreen;

        public Scrollbar scrollbar;
        /// <summary>
        /// The three flags are only stored here. The panel starts inactive with result NONE and
        /// draws nothing until Open supplies a ship and bounds.
        /// </summary>
        public ShipDetailInfoWindow(bool disableClicking, bool disableMapMovement, bool pauseGame)
        {
            this.background = new ColouredUIElement("", "Windows\\System", "");
            // Centres the background element. Open later overwrites its bounds with the rectangle
            // it is given.
            this.background.Centre();

            captains = new List<ShipCaptain>();
            assignments = new List<Ship>();
            // The selector animator starts hidden at percentageOfInitial 0, so the selector stays
            // invisible until OpenCaptainSelector runs.
            captainSelectAnimator = new ColouredUIElement("", "uraniumicon", "", 0, 0);
            captainSelectAnimator.fadein = true;
            captainSelectAnimator.visible = false;
            captainSelectAnimator.activated = false;
            captainSelectAnimator.animating = false;
            captainSelectAnimator.percentageOfInitial = 0.0f;

            //bounds
            openBounds = new Rectangle(GameOptions.screenWidth - 200, 0, 0, 0);

            header = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "");
            box = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
            boxBottom = new ColouredUIElement("XP Button");
            bigbox = new ColouredUIElement("PlanetScreen\\Small Territory Icon");
            bigboxBottom = new ColouredUIElement("XP Button Big");

            infoButton = new ColouredUIElement("Tiny Info Button");
            deleteButton = new ColouredUIElement("Tiny Cancel Button");
            changeCaptainButton = new ColouredUIElement("Tiny Captain Button");

            modulePanelMask = new ColouredUIElement("", "\\panelmaskshipinfo", "", 0, 0);
            // The scrollbar scrolls whatever is clipped by modulePanelMask. Open rebuilds it for
            // each ship, and Draw subtracts its moduleListScrollOffset from the list's start y.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            armourModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Armour HP", "");
            cloakModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Lucky", "");
            engineModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Combat Speed", "");
            shieldModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Shield HP", "");
            specialModuleIcon = new ColouredUIElement("", "\\RaceStatIcons\\Warlord", "");

            beamWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Beam Weapon Damage", "");
            projectileWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Projectile Weapon Damage", "");
            droneWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Drone Weapon Damage", "");
            missileWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "");
            bombWeaponIcon = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "");

            // With openBounds of width zero, the closed rectangle starts equal to the open one.
            // Open recomputes both.
            this.closedBounds = openBounds;
            closedBounds.X += openBounds.Width;

            // Each stat icon uses the white image of the matching captain stat type and is scaled
            // to 32 × uiScale pixels, for example 48 × 48 at uiScale 1.5.
            statCombatSpeed = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.combatSpeed].whiteImage,
                new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                );
            statWarpSpeed = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.ftlSpeed].whiteImage,
                new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                );
            statArmourHP = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.armourHP].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );
            statShieldHP = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.shieldHP].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );

            statArmourRegen = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.armourRegen].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );
            statShieldRegen = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.shieldRegen].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );
            statBeamWeapon = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.beamDamage].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );
            statProjectileWeapon = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.projectileDamage].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );
            statMissileWeapon = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.missileDamage].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );
            statDroneWeapon = new ColouredUIElement(
                ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.droneDamage].whiteImage,
                 new Rectangle(0, 0, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32))
                 );

            // forceableMouseOver is set on the line element before it is drawn under the mask.
            line = new ColouredUIElement("\\PlanetScreen\\Line", 0, 0);
            line.forceableMouseOver = true;

            // Tooltips are registered once per element. Because the stat icons are moved every
            // frame rather than recreated, the registrations stay attached to the same objects.
            MainUI.tooltips.Register(statCombatSpeed, "Combat Speed", "This is the number of hexes a ship can move in tactical fleet combat. It's based on the type of drive you've researched, the size class of the ship, and any Auxiliary Engine modules attached to the ship.");
            MainUI.tooltips.Register(statWarpSpeed, "Warp Speed", "This is the maximum warp speed of the ship in lightyears per turn. All ships in your empire are automatically upgraded to the latest warp drive when it's researched.");
            MainUI.tooltips.Register(statArmourHP, "Armour Hitpoints", "If your ship has no shields or the shields are depleted, incoming damage will start to destroy the ship's armour. Once the ship runs out of armour, it'll explode.");
            MainUI.tooltips.Register(statShieldHP, "Shield Hitpoints", "Shield emitters will block and absorb incoming damage before it reaches the ship's armour. Shields automatically regenerate a percentage of their hitpoints each round while in combat.");

            MainUI.tooltips.Register(statArmourRegen, "Armour Regeneration", "Ships with armour regeneration automatically repair a certain number of hitpoints each turn in tactical fleet combat. Certain ship modules grant armour regeneration, and some races and ship captains also have an innate ability to interface with ship systems and coordinate damage control efforts, providing further bonuses to armour regeneration.");
            MainUI.tooltips.Register(statShieldRegen, "Shield Regeneration", "Shields automatically regenerate 10% of their hitpoints each turn in tactical fleet combat. Certain ship modules can increase shield regeneration further, and some races and ship captains also have an innate skill with shield systems that increases their regeneration further.");

            MainUI.tooltips.Register(statBeamWeapon, "Beam Weapon", "pew pew");
            MainUI.tooltips.Register(statProjectileWeapon, "Projectile Weapon", "ratta-tatta-tat");
            MainUI.tooltips.Register(statMissileWeapon, "Missile Weapon", "whoosh boom");
            MainUI.tooltips.Register(statDroneWeapon, "Drone Weapon", "zoom pew pew pew zoom");

            MainUI.tooltips.Register(deleteButton, "Dismiss Captain", "This option will dismiss the ship captain from your service. Dismissed captains will no longer be available to command your ships and will no longer draw a salary from your empire's treasury.");
            MainUI.tooltips.Register(infoButton, "Captain Info", "Look up information on this Ship Captain, including the stats he grants ships under his control, his current level and XP, and the salary he draws from your empire's trasury each turn.");
            // Starts at the screen centre. Open moves it beside the panel and sets its original,
            // final and current bounds.
            closeCaret = new ColouredUIElement("Windows\\closeChevron", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
            MainUI.tooltips.Register(closeCaret, "Close Ship Info", "Close the ship info pane and go back to the previous window.");

            // pauseGame is used by Update; the other two flags are only stored here.
            this.disableClicking = disableClicking;
            this.disableMapMovement = disableMapMovement;
            this.pauseGame = pauseGame;
            this.isActive = false;
            result = DialogResult.NONE;
        }

        /// <summary>
        /// Runs Update only while the panel is animating, activated or drawing, so a closed panel
        /// does nothing. A click inside the close caret then starts an animated close with the
        /// sound from Close.
        /// </summary>
        public void HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            if (background.animating || background.activated || shouldDraw)
            {
                Update();
            }

            // The click test uses the caret's current bounds, so a click still closes the panel
            // while it is closing. That click restarts the close animation with the same frame
            // count.
            if (closeCaret.bounds.Contains(x, y) && click)
            {
                Close(GameOptions.timerWindowAnimationFrames);
            }
        }

        /// <summary>
        /// Advances the open or close animation. Once the animation has stopped, it settles the
        /// lifecycle flags. It runs from both HandleInput and Draw, and each step is idempotent
        /// once the animation has ended.
        /// </summary>
        public void Update()
        {
            if(background.animating)
            {
                // The caret is only animated while background is animating, so the two elements
                // move on the same frames.
                background.Animate();
                closeCaret.Animate();
            }
            else
            {
                // Any stopped animation ends the opening phase, whether it was an open or a close.
                isOpening = false;
                // CloseInstantly stores CLOSE and clears isActive, so it stays closed. Any other
                // value would make an active panel start closing.
                if (result == DialogResult.NONE)
                {
                    // Pauses the game only if the constructor asked for it. CloseSilently and
                    // CloseInstantly both unpause.
                    Shared.paused = pauseGame;
                    isActive = true;
                    shouldDraw = true;
                }
                else if (isActive && !isClosing)
                {
                    Close(GameOptions.timerWindowAnimationFrames);
                }

                // A close is finished once percentageOfInitial reaches 1. Draw's alpha, 1 -
                // percentageOfInitial, is 0 at that point, so hiding the panel here causes no
                // visible jump.
                if (isClosing)
                {
                    if (background.percentageOfInitial >= 1f)
                    {
                        Shared.paused = false;
                        shouldDraw = false;
                        isActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clips the scrollable lists to modulePanelMask. It ends the current sprite batch, clears
        /// the stencil buffer to 0, and draws the mask texture under the StencilMaskDraw state with
        /// alpha testing. It then restarts the batch under StencilUseAlphaBlend, so everything
        /// drawn afterwards in this batch is tested against that stencil.
        /// </summary>
        private void DrawPanelMask()
        {
            SpriteBatchXNA.End();
            // The stencil is cleared before the mask is drawn, so a mask written on a previous
            // frame at a different scroll or panel position does not add to this one.
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            // The restarted batch uses immediate sort mode, so tiles appear in the order drawn.
            // This lets the XP bars drawn after each boxBottom sit on top of it.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Runs Update first so this frame uses current flags. It then draws the header and stats,
        /// the masked lists (selector, captain and crew, weapons and modules), the scrollbar, and
        /// finally the 3D ship model. Tiles are laid out by passing x and y through the helpers in
        /// that order.
        /// </summary>
        public void Draw()
        {
            Update();

            // Both conditions are needed: shouldDraw comes from the lifecycle, and ship is only
            // set by Open.
            if (shouldDraw && ship != null)
            {
                float alpha = 1f;
                if (isOpening)
                {
                    alpha = 1f - background.percentageOfInitial;
                }
                if (isClosing)
                {
                    alpha = background.percentageOfInitial;
                }

                // This assignment decides the alpha used below. It is 1 at percentageOfInitial 0
                // and 0 at 1; for example, 0.25 gives 0.75.
                alpha = 1f - background.percentageOfInitial;
                // Width available for content: from the panel's final left edge to the screen's
                // right edge, plus 16 × uiScale. For example, screenWidth 1920, finalBounds.X 1520
                // and uiScale 1 give 416, so centreX is bounds.X + 208.
                int fullwid = GameOptions.screenWidth - background.finalBounds.X + (int)(Shared.uiScale * 16);
                int centreX = background.bounds.X + fullwid / 2;
                // ten is the layout unit, 10 pixels at uiScale 1. Every gap and offset below is a
                // multiple of it, so the layout scales with uiScale.
                int ten = (int)(Shared.uiScale * 10);

                // Screen point where the ship model is drawn. With fullwid 416 and ten 10, it lies
                // 118 pixels right of the panel's left edge and 140 pixels below its top.
                Vector2 axis = new Vector2((float)(background.bounds.X + (int)(fullwid / 3.5f)), (float)(background.bounds.Y + ten * 14));

                // Left stat column: a quarter of fullwid right of the model axis, starting eight
                // units below the panel top.
                int x = (int)(axis.X + (int)(fullwid / 4f));
                int y = background.bounds.Y + ten * 8;

                // The galaxy system window's background texture is drawn behind the panel only
                // when the galaxy screen is active and that window is not activated itself.
                if (GalaxyScreen.instance.IsActive && !GalaxyScreen.instance.systemWindow.activated)
                {
                    SpriteBatchXNA.Draw(GalaxyScreen.instance.systemWindow.background.whiteImage, openBounds, new Color(1f, 1f, 1f, alpha));
                }

                // x and y are passed by reference. On return, x is the second stat column and y is
                // below it. Draw resets y itself before the masked section.
                DrawShipStats(alpha, fullwid, centreX, ten, ref x, ref y);

                // The animator is stepped before its alpha is read at captainSelectAlpha, so this
                // frame's crossfade uses the value it has just advanced to.
                captainSelectAnimator.Animate();
                // Keeps the mask's size and anchors it to the panel's bottom-left corner, so the
                // scroll region always fills the bottom of the panel whatever height Open gave it.
                modulePanelMask.bounds = new Rectangle(background.bounds.X, background.bounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);

                // Must come after the unmasked stats and caret are drawn. Otherwise they would be
                // clipped to the scroll region as well.
                DrawPanelMask();

                line.bounds = new Rectangle(modulePanelMask.bounds.X, modulePanelMask.bounds.Y, modulePanelMask.bounds.Width, line.bounds.Height);
                line.Draw(new Color(1f, 1f, 1f, alpha), new Color(1f, 1f, 1f, alpha));

                ColouredUIElement.ResetScrollbar();

                // While the selector is fully shown (alpha 1), moduleAlpha is 0 and the module
                // list is skipped entirely. At alpha 0.4 with the panel fully open, the list draws
                // at 0.6.
                captainSelectAlpha = captainSelectAnimator.alpha;
                float moduleAlpha = (1f - captainSelectAlpha) * alpha;

                // The masked list starts two units above the mask's top edge and moves up as the
                // scrollbar offset grows. An offset of 120, for example, lifts every tile by 120
                // pixels.
                y = modulePanelMask.bounds.Y - ten * 2;
                y += -scrollbar.moduleListScrollOffset;

                // The selector and the module list share this starting point, because they occupy
                // the same area and crossfade into each other.
                int retX = x, retY = y;
                DrawCaptainSelector(alpha, centreX, ten, ref x, ref y);

                x = retX;
                y = retY;
                if (moduleAlpha > 0)
                {
                    Color white = new Color(1, 1, 1, moduleAlpha);
                    Vector4 raceColVec = Level.races[ship.owner].colour.ToVector4();
                    Color raceCol = new Color(raceColVec.X, raceColVec.Y, raceColVec.Z, raceColVec.W * moduleAlpha);

                    int counter = 0;
                    if (!openedFromDesignScreen)
                    {
                        // Missile and probe hulls get no captain and crew section, only a
                        // five-unit gap before the weapons heading.
                        if(ship.shipClass == Ship.ShipClass.Missile || ship.shipClass == Ship.ShipClass.Probe)
                        {
                            y = retY + ten * 5;
                        }
                        else
                        {
                            // The returned counter is passed as pt to DrawModulesAndWeapons, which
                            // resets it to 0 before each of its sections.
                            counter = DrawCaptainAndCrew(centreX, ten, ref x, ref y, ref white, ref raceCol);
                        }
                    }
                    else
                    {
                        // Ships shown from the design screen have no captain section, only a
                        // three-unit gap.
                        y = retY + ten * 3;
                    }

                    DrawModulesAndWeapons(centreX, ten, ref x, ref y, ref white, ref counter);
                }

                scrollbar.Draw(new Color(1, 1, 1, alpha));

                // The sprite batch is ended here, and depth read/write and no culling are set
                // before the ship model is drawn with Draw2D. The batch is not restarted in this
                // method.
                SpriteBatchXNA.End();
                GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                float drawScale = 0.03f;

                // The model is drawn at axis with drawScale 0.03 and the panel's alpha. Its
                // rotation vector adds Shared.bounce × 60 to the X component.
                ship.Draw2D(Shared.cameraGalaxy, axis, new Vector3(30f + (Shared.bounce * 60f), 0f, 0f), drawScale, alpha, 1);
            }
        }

        /// <summary>
        /// Draws the caret, the ship's name and race/class line, and two columns of stat rows. The
        /// left column shows combat speed, armour HP and shield HP; the right shows warp speed,
        /// armour regen and shield regen. Each row is an icon with its value text vertically
        /// centred to the icon's right, and y advances by the icon height plus half a unit.
        /// </summary>
        private void DrawShipStats(float alpha, int fullwid, int centreX, int ten, ref int x, ref int y)
        {
            // Nothing in this method is drawn, not even the close caret, if the ship's owner index
            // is not a valid index into Level.races.
            if (ship.owner < Level.races.Count)
            {
                Color white = new Color(1, 1, 1, alpha);
                Vector4 raceColVec = Level.races[ship.owner].colour.ToVector4();
                Color raceCol = new Color(raceColVec.X, raceColVec.Y, raceColVec.Z, raceColVec.W * alpha);

                closeCaret.Draw(white, white);

                Shared.DrawText(16, true, ship.name, new Vector2(centreX, background.bounds.Y + ten), raceCol, Shared.CentreAxis.xAxis);
                // The subtitle is built from the race's properName and the enum name of the ship
                // class, for example "(Human Destroyer)" for a race named Human.
                Shared.DrawText(12, true, "(" + Level.races[ship.owner].properName + " " + ship.shipClass.ToString() + ")", new Vector2(centreX, background.bounds.Y + ten * 4), raceCol, Shared.CentreAxis.xAxis);

                statCombatSpeed.Move(x, y);
                statCombatSpeed.Draw(white, white);
                Shared.DrawText(10, true, ship.speed + " Moves", new Vector2(x + statCombatSpeed.bounds.Width + ten, y + statCombatSpeed.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                y += statCombatSpeed.bounds.Height + ten / 2;

                statArmourHP.Move(x, y);
                statArmourHP.Draw(white, white);

                // An armour value of exactly 0 is shown as "??? HP" rather than "0 HP".
                if (ship.armour == 0)
                {
                    Shared.DrawText(10, true, "??? HP", new Vector2(x + statArmourHP.bounds.Width + ten, y + statArmourHP.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                else
                {
                    Shared.DrawText(10, true, ship.armour + " HP", new Vector2(x + statArmourHP.bounds.Width + ten, y + statArmourHP.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                y += statArmourHP.bounds.Height + ten / 2;

                //add together all the hp of all the shields, then divide it by the number of shields to get the average of the shields' hp
                //since it's the same for each shield on the same ship
                int shieldHP = 0;
                // Example: two shields with maxHP 300 and 200 give 500 / 2 = 250. Each maxHP is
                // cut to an int before summing, and the division is integer division.
                int shieldCounter = 0;
                if (ship.shields != null && ship.shields.Count > 0)
                {
                    for (int i = 0; i < ship.shields.Count; i++)
                    {
                        shieldCounter++;
                        shieldHP += (int)ship.shields[i].maxHP;
                    }
                    if (shieldCounter > 0)
                    {
                        shieldHP = shieldHP / shieldCounter;
                    }
                }
                statShieldHP.Move(x, y);
                statShieldHP.Draw(white, white);
                // A ship with no shields, or shields averaging 0 HP, shows "---" instead of a
                // number.
                if (shieldHP == 0)
                {
                    Shared.DrawText(10, true, "---", new Vector2(x + statShieldHP.bounds.Width + ten, y + statShieldHP.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                else
                {
                    Shared.DrawText(10, true, shieldHP + " HP", new Vector2(x + statShieldHP.bounds.Width + ten, y + statShieldHP.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
               
                

                // Moves to the second column a quarter of fullwid to the right, and resets y to
                // the same top row as the first column.
                x += (int)(fullwid / 4f);
                y = background.bounds.Y + ten * 8;

                statWarpSpeed.Move(x, y);
                statWarpSpeed.Draw(white, white);

                // Warp speed is the race's ftlSpeedTotal, lowered to the ship's own cap when that
                // cap is 0 or more and smaller. For example, race 8 with cap 5 gives 5, and cap -1
                // leaves 8.
                int ftlSpeedMax = Level.races[ship.owner].ftlSpeedTotal;
                if(ship.ftlSpeedCap >= 0 && ship.ftlSpeedCap < ftlSpeedMax)
                {
                    ftlSpeedMax = ship.ftlSpeedCap;
                }
                if (ftlSpeedMax == 0)
                {
                    Shared.DrawText(10, true, "---", new Vector2(x + statWarpSpeed.bounds.Width + ten, y + statWarpSpeed.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                else
                {
                    Shared.DrawText(10, true, ftlSpeedMax + " ly", new Vector2(x + statWarpSpeed.bounds.Width + ten, y + statWarpSpeed.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                y += statWarpSpeed.bounds.Height + ten / 2;

                statArmourRegen.Move(x, y);
                statArmourRegen.Draw(white, white);
                // Regeneration per turn in HP: the ship's armourRegen fraction times maxArmour,
                // cut to an int. For example, 0.05 × 400 gives 20, so "20 HP".
                int armourRegen = (int)(ship.armourRegen * ship.maxArmour);
                if (ship.armour == 0)
                {
                    Shared.DrawText(10, true, "??? HP", new Vector2(x + statArmourRegen.bounds.Width + ten, y + statArmourRegen.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                else if(armourRegen == 0)
                {
                    Shared.DrawText(10, true, "---", new Vector2(x + statArmourRegen.bounds.Width + ten, y + statArmourRegen.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                else
                {
                    Shared.DrawText(10, true, armourRegen + " HP", new Vector2(x + statArmourRegen.bounds.Width + ten, y + statArmourRegen.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                y += statArmourRegen.bounds.Height + ten / 2;

                //add together all the hp of all the shields, then divide it by the number of shields to get the average of the shields' hp
                //since it's the same for each shield on the same ship
                int shieldRegen = 0;
                // The shield regen value is the average shield maxHP times shieldRechargeRate, cut
                // to an int. For example, an average of 250 at 0.1 gives 25. It stays 0 when there
                // are no shields.
                shieldCounter = 0;
                if (ship.shields != null && ship.shields.Count > 0)
                {
                    for (int i = 0; i < ship.shields.Count; i++)
                    {
                        shieldCounter++;
                        shieldRegen += (int)ship.shields[i].maxHP;
                    }
                    if (shieldCounter > 0)
                    {
                        shieldRegen = shieldRegen / shieldCounter;
                    }

                    //now apply the ship's shield recharge rate
                    shieldRegen = (int)(shieldRegen * ship.shieldRechargeRate);
                }
                statShieldRegen.Move(x, y);
                statShieldRegen.Draw(white, white);
                // This branch tests the shieldHP average from the left column, so a ship with no
                // shields shows "---" in both shield rows.
                if (shieldHP == 0)
                {
                    Shared.DrawText(10, true, "---", new Vector2(x + statShieldRegen.bounds.Width + ten, y + statShieldRegen.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                else
                {
                    Shared.DrawText(10, true, shieldRegen + " HP", new Vector2(x + statShieldRegen.bounds.Width + ten, y + statShieldRegen.bounds.Height / 2), white, Shared.CentreAxis.yAxis);
                }
                y += statShieldRegen.bounds.Height + ten / 2;
            }
        }

        /// <summary>
        /// Draws three sections, each a header followed by a grid of four tiles per row: all
        /// weapons, modules with at least one active effect, and modules with none. Each module is
        /// scanned by both module loops but drawn by only one of them. pt counts the tiles drawn in
        /// the current section and is reset to 0 at the start of each section.
        /// </summary>
        private void DrawModulesAndWeapons(int centreX, int ten, ref int x, ref int y, ref Color white, ref int pt)
        {
            // Every row starts at the header's left edge, so the grids line up under the centred
            // headers.
            x = centreX - header.bounds.Width / 2;
            header.Move(x, y);
            header.Draw(white, white);
            Shared.DrawText(14, true, "Weapons:", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes);
            y += header.bounds.Height + ten;

            pt = 0;
            for (int i = 0; i < ship.weapons.Count; i++)
            {
                box.Move(x, y);
                Weapon w = ship.weapons[i];

                // Defaults to the special module icon for any weapon type not matched below. The
                // checks are independent ifs, so the last matching check decides the icon.
                ColouredUIElement icon = specialModuleIcon;
                if (w.type == Weapon.WeaponType.AreaBeam)
                {
                    icon = beamWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.AreaEffect)
                {
                    icon = beamWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.Beam)
                {
                    icon = beamWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.Bomb)
                {
                    icon = bombWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.Drone)
                {
                    icon = droneWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.DroneHeavy)
                {
                    icon = droneWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.DumbMissile)
                {
                    icon = missileWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.DumbTrackerMissile)
                {
                    icon = missileWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.Projectile)
                {
                    icon = projectileWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.SingleSquareEffect)
                {
                    icon = beamWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.SmartMissile)
                {
                    icon = missileWeaponIcon;
                }
                if (w.type == Weapon.WeaponType.SmartTrackerMissile)
                {
                    icon = missileWeaponIcon;
                }

                // The icon elements are shared by all tiles. Their activated state and parent are
                // set again for each tile because the previous tile's draw may have changed them.
                icon.mouseoverOnActivated = true;
                icon.activated = false;

                // Setting the parent to the mask before drawing ties the tile to the scroll
                // region.
                box.parent = modulePanelMask;
                box.Draw(white, white, i + 55555);

                // Move places the icon's corner at the box centre, and Centre then shifts it so
                // the icon sits centred in the box.
                icon.Move(box.bounds.Center.X, box.bounds.Center.Y);
                icon.Centre();
                icon.parent = modulePanelMask;
                icon.Draw(white, white, i + 155555);

                boxBottom.parent = modulePanelMask;
                boxBottom.Move(box.bounds.X, box.bounds.Bottom - boxBottom.bounds.Height);
                boxBottom.Draw(white, white, i + 255555);

                // On hover, the weapon's name is shown over the tile. The damage shown is from the
                // weapon's warhead for this owner when there is one, and otherwise the weapon's
                // own damage.
                if (box.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    Shared.DrawTextInBox(10, true, w.name ?? "", box.bounds, white, Shared.CentreAxis.bothAxes);
                    if (w.warhead(ship.owner) != null)
                    {
                        Shared.DrawTextInBox(10, true, (w.warhead(ship.owner).damage + " damage"), boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                    }
                    else
                    {
                        Shared.DrawTextInBox(10, true, (w.damage + " damage"), boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                    }
                }

                x += box.bounds.Width + ten * 2;
                // Wraps after the fourth tile of a row (pt 3, 7, 11, ...): y moves down one tile
                // plus a unit and x returns to the row start.
                if(pt % 4 == 3)
                {
                    y += (box.bounds.Height + ten);
                    x = centreX - header.bounds.Width / 2;
                }
                pt++;
            }

            y += ten * 2;
            // Adds a row's height unless the last tile already wrapped. For example, 5 tiles give
            // (4+4)%4 = 0, so a row is added; 4 tiles give 7%4 = 3, so none is added. An empty
            // section gives (-1+4)%4 = 3, so no empty row is added either.
            if (((pt - 1 + 4) % 4) != 3)
            {
                y += (box.bounds.Height + ten);
            }

            x = centreX - header.bounds.Width / 2;
            header.Move(x, y);
            header.Draw(white, white);
            Shared.DrawText(14, true, "Active Modules:", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes);
            y += header.bounds.Height + ten;

            pt = 0;
            for (int i = 0; i < ship.modules.Count; i++)
            {
                box.Move(x, y);
                Module m = ship.modules[i];

                // Active modules are those whose activeEffect list is non-empty. pt only advances
                // for drawn tiles, so skipped modules leave no gaps in the grid.
                if (m.activeEffect.Count > 0)
                {
                    ColouredUIElement icon = specialModuleIcon;
                    if (m.type == Module.ModuleType.Armour)
                    {
                        icon = armourModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Cloak)
                    {
                        icon = cloakModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Engine)
                    {
                        icon = engineModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Shield)
                    {
                        icon = shieldModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Special)
                    {
                        icon = specialModuleIcon;
                    }

                    box.parent = modulePanelMask;
                    box.Draw(white, white, i + 131333);

                    icon.Move(box.bounds.Center.X, box.bounds.Center.Y);
                    icon.Centre();
                    icon.parent = modulePanelMask;
                    icon.Draw(white, white, i + 231333);

                    boxBottom.parent = modulePanelMask;
                    boxBottom.Move(box.bounds.X, box.bounds.Bottom - boxBottom.bounds.Height);
                    boxBottom.Draw(white, white, i + 331333);

                    if (box.bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        Shared.DrawTextInBox(10, true, m.name ?? "", box.bounds, white, Shared.CentreAxis.bothAxes);
                        if (m.activeEffect.Count > 0)
                        {
                            Shared.DrawTextInBox(10, true, "Active", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                        }
                        else
                        {
                            Shared.DrawTextInBox(10, true, "Passive", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                        }
                    }

                    x += box.bounds.Width + ten * 2;
                    if (pt % 4 == 3)
                    {
                        y += (box.bounds.Height + ten);
                        x = centreX - header.bounds.Width / 2;
                    }
                    pt++;
                }
            }

            y += ten * 2;
            if (((pt - 1 + 4) % 4) != 3)
            {
                y += (box.bounds.Height + ten);
            }

            x = centreX - header.bounds.Width / 2;
            header.Move(x, y);
            header.Draw(white, white);
            Shared.DrawText(14, true, "Passive Modules:", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes);
            y += header.bounds.Height + ten;

            pt = 0;
            for (int i = 0; i < ship.modules.Count; i++)
            {
                box.Move(x, y);
                Module m = ship.modules[i];

                // The passive section draws the modules skipped above, the ones with an empty
                // activeEffect list, with the same tile layout.
                if (m.activeEffect.Count == 0)
                {
                    ColouredUIElement icon = specialModuleIcon;
                    if (m.type == Module.ModuleType.Armour)
                    {
                        icon = armourModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Cloak)
                    {
                        icon = cloakModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Engine)
                    {
                        icon = engineModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Shield)
                    {
                        icon = shieldModuleIcon;
                    }
                    if (m.type == Module.ModuleType.Special)
                    {
                        icon = specialModuleIcon;
                    }

                    box.parent = modulePanelMask;
                    box.Draw(white, white, i + 0x0000007B);

                    icon.Move(box.bounds.Center.X, box.bounds.Center.Y);
                    icon.Centre();
                    icon.parent = modulePanelMask;
                    icon.Draw(white, white, i + 0x000004D2);

                    boxBottom.parent = modulePanelMask;
                    boxBottom.Move(box.bounds.X, box.bounds.Bottom - boxBottom.bounds.Height);
                    boxBottom.Draw(white, white, i + 0x00003039);

                    if (box.bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        Shared.DrawTextInBox(10, true, m.name ?? "", box.bounds, white, Shared.CentreAxis.bothAxes);
                        if (m.activeEffect.Count > 0)
                        {
                            Shared.DrawTextInBox(10, true, "Active", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                        }
                        else
                        {
                            Shared.DrawTextInBox(10, true, "Passive", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                        }
                    }

                    x += box.bounds.Width + ten * 2;
                    if (pt % 4 == 3)
                    {
                        y += (box.bounds.Height + ten);
                        x = centreX - header.bounds.Width / 2;
                    }
                    pt++;
                }
            }
        }

        /// <summary>
        /// Draws the captain tile followed by one tile per crew member, four tiles per row, with
        /// the captain in the first slot. Clicking the captain tile, or the empty slot when
        /// captains are available, opens the selector. Returns how many slots were used, counting
        /// the captain's.
        /// </summary>
        int DrawCaptainAndCrew(int centreX, int ten, ref int x, ref int y, ref Color white, ref Color raceCol)
        {
            // A four-unit gap separates this section from the point Draw handed in.
            y += ten * 4;
            x = centreX - header.bounds.Width / 2;
            header.Move(x, y);
            header.Draw(white, white);
            Shared.DrawText(14, true, "Captain & Crew:", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes);
            y += header.bounds.Height + ten;
            int counter;

            // The captain tile shows the portrait, a star rating in the top-right quarter, and an
            // XP bar. On hover it shows the captain's name and XP, and a left click there opens
            // the selector.
            if (ship.captain != null)
            {

                // row 1
                box.Move(x, y);

                SpriteBatchXNA.Draw(ship.captain.Image(), box.bounds, white);
                box.parent = modulePanelMask;
                box.Draw(white, white, 398);

                boxBottom.parent = modulePanelMask;
                boxBottom.Move(box.bounds.X, box.bounds.Bottom - boxBottom.bounds.Height);
                boxBottom.Draw(white, white, 323);


                // The star texture is indexed by level - 1, so captain level 1 uses index 0. A
                // captain level below 1 would index out of range.
                SpriteBatchXNA.Draw(
                    PlanetScreen.instance.combatQuadStarRatingsTex[ship.captain.level - 1],
                    new Rectangle(box.bounds.Center.X, box.bounds.Y, box.bounds.Width / 2, box.bounds.Height / 2),
                    white);

                // The bar fill is the XP within the current hundred. For example, 250 XP gives
                // 0.5, and the destination and source rectangles are both cut to that fraction so
                // the texture is cropped rather than squeezed.
                float xpPercent = ((ship.captain.xp % 100) / 100f);
                SpriteBatchXNA.Draw(
                    boxBottom.whiteImage,
                    new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y, (int)(boxBottom.bounds.Width * xpPercent), boxBottom.bounds.Height),
                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * xpPercent), boxBottom.whiteImage.Height),
                    raceCol);

                SpriteBatchXNA.Draw(
                    boxBottom.whiteImage,
                    new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y, (int)(boxBottom.bounds.Width * xpPercent), boxBottom.bounds.Height),
                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * xpPercent), boxBottom.whiteImage.Height),
                    raceCol);

                if (box.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    Shared.DrawTextInBox(10, true, ship.captain.name ?? "", box.bounds, white, Shared.CentreAxis.bothAxes);
                    if (ship.captain.level == 9)
                    {
                        Shared.DrawTextInBox(10, true, $"{ship.captain.xp} / {(ship.captain.level + 1) * 100} XP", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                    }
                    else
                    {
                        Shared.DrawTextInBox(10, true, $"{ship.captain.xp} / {(ship.captain.level + 1) * 100} XP", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                    }

                    // OpenCaptainSelector itself returns early for ships the player does not own.
                    if (MouseHandler.IsButtonPressed(MouseButton.LEFT))
                    {
                        OpenCaptainSelector();
                    }
                }
            }
            else
            {
                box.parent = modulePanelMask;
                box.Move(x, y);
                box.Draw(white, white, 442);
                // With no captain aboard, the owner's ship offers "Assign Ship Captain" only while
                // the race has captains. Other races' ships only show "No Captain On-board".
                if (ship.owner == Level.myRace)
                {
                    if (Level.races[ship.owner].shipCaptains.Count > 0)
                    {
                        Shared.DrawTextInBox(10, true, "Assign Ship Captain", box.bounds, white, Shared.CentreAxis.bothAxes);
                        if (box.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                        {
                            OpenCaptainSelector();
                        }
                    }
                    else
                    {
                        Shared.DrawTextInBox(10, true, "No Captains Available", box.bounds, white, Shared.CentreAxis.bothAxes);
                    }
                }
                else
                {
                    Shared.DrawTextInBox(10, true, "No Captain On-board", box.bounds, white, Shared.CentreAxis.bothAxes);
                }
            }
            // The captain slot is followed by a gap of one unit, while crew tiles are separated by
            // two.
            x += box.bounds.Width + ten;


            // counter starts at 1 because the captain occupies the first slot. Wrapping at
            // counter%4 == 3 puts the captain plus three crew in row one, then four crew per row.
            counter = 1;
            for (int i = 0; i < ship.crew.crewList.Count; i++)
            {
                box.Move(x, y);
                CrewMember crewman = ship.crew.crewList[i];

                // The icon defaults to the race's diplomat image. Each crew type then picks one of
                // the race's diplomat, soldier or scientist images.
                Texture2D icon = Race.raceImages[Level.races[ship.owner].name].diplomat;
                if (crewman.type == CrewMember.CrewType.Civilian)
                {
                    icon = Race.raceImages[Level.races[ship.owner].name].diplomat;
                }
                if (crewman.type == CrewMember.CrewType.Crewman)
                {
                    icon = Race.raceImages[Level.races[ship.owner].name].soldier;
                }
                if (crewman.type == CrewMember.CrewType.Engineer)
                {
                    icon = Race.raceImages[Level.races[ship.owner].name].scientist;
                }
                if (crewman.type == CrewMember.CrewType.Scientist)
                {
                    icon = Race.raceImages[Level.races[ship.owner].name].scientist;
                }
                if (crewman.type == CrewMember.CrewType.Soldier)
                {
                    icon = Race.raceImages[Level.races[ship.owner].name].soldier;
                }

                box.parent = modulePanelMask;
                box.Draw(white, white, i + 888);

                // Scales the crew portrait to the box height above the XP bar, keeping its aspect
                // ratio. For example, a 64-pixel box with a 16-pixel bar and a 96 × 128 image
                // gives ratio 0.375, so 36 × 48, centred and resting on the bar.
                float ratio = (box.bounds.Height - boxBottom.bounds.Height) / (float)icon.Height;
                int height = (int)(icon.Height * ratio);
                int width = (int)(icon.Width * ratio);

                Rectangle iconBounds = new Rectangle(box.bounds.Center.X - width / 2, box.bounds.Bottom - boxBottom.bounds.Height - height, width, height);

                SpriteBatchXNA.Draw(icon, iconBounds, white);

                boxBottom.parent = modulePanelMask;
                boxBottom.Move(box.bounds.X, box.bounds.Bottom - boxBottom.bounds.Height);
                boxBottom.Draw(white, white, i + 1888);

                float starScale = 0.75f * Shared.uiScale;

                // Crew star textures are indexed by crewman.level directly, scaled by 0.75 ×
                // uiScale, and pinned to the tile's top-right corner.
                int height2 = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[crewman.level].Height * starScale);
                int width2 = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[crewman.level].Width * starScale);

                Rectangle starBounds = new Rectangle(box.bounds.Right - width2, box.bounds.Y, width2, height2);

                SpriteBatchXNA.Draw(
                    PlanetScreen.instance.combatQuadStarRatingsTex[crewman.level],
                    starBounds,
                    white);

                float xpPercent = ((crewman.currentXP % 100) / 100f);
                SpriteBatchXNA.Draw(
                    boxBottom.whiteImage,
                    new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y, (int)(boxBottom.bounds.Width * xpPercent), boxBottom.bounds.Height),
                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * xpPercent), boxBottom.whiteImage.Height),
                    raceCol);

                SpriteBatchXNA.Draw(
                    boxBottom.whiteImage,
                    new Rectangle(boxBottom.bounds.X, boxBottom.bounds.Y, (int)(boxBottom.bounds.Width * xpPercent), boxBottom.bounds.Height),
                    new Rectangle(0, 0, (int)(boxBottom.whiteImage.Width * xpPercent), boxBottom.whiteImage.Height),
                    raceCol);

                if (box.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    Shared.DrawTextInBox(10, true, crewman.name ?? "", box.bounds, white, Shared.CentreAxis.bothAxes);
                    // At level 9 the XP target shown is level × 100 (900). Below that it is the
                    // next threshold, (level + 1) × 100; for example, level 2 shows "/ 300 XP".
                    if (crewman.level == 9)
                    {
                        Shared.DrawTextInBox(10, true, $"{crewman.currentXP} / {crewman.level * 100} XP", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                    }
                    else
                    {
                        Shared.DrawTextInBox(10, true, $"{crewman.currentXP} / {(crewman.level + 1) * 100} XP", boxBottom.bounds, white, Shared.CentreAxis.bothAxes);
                    }
                }

                x += box.bounds.Width + ten * 2;
                if (counter % 4 == 3)
                {
                    y += (box.bounds.Height + ten);
                    x = centreX - header.bounds.Width / 2;
                }
                counter++;
            }
            // Closes a partly filled last row. When counter is a multiple of 4 the last tile
            // already wrapped y, so nothing is added.
            if ((counter % 4) != 0)
            {
                y += (box.bounds.Height + ten * 2);
            }

            return counter;
        }

        /// <summary>
        /// Draws the captain selection grid, three large tiles per row plus a final "Assign No
        /// Captain" tile, while the selector's fade is visible. Each tile supports assign, reassign
        /// (through a popup), report and dismiss actions. It reads the race's captain list every
        /// frame, so hires or dismissals made through popups appear on the next frame.
        /// </summary>
        void DrawCaptainSelector(float alpha, int centreX, int ten, ref int x, ref int y)
        {
            // Drawn only while the combined alpha is positive and the animator is activated or
            // animating. Otherwise it returns without moving x or y.
            if (captainSelectAlpha * alpha > 0f && (captainSelectAnimator.activated || captainSelectAnimator.animating))
            {
                float newAlpha = captainSelectAlpha * alpha;
                Color white = new Color(1f, 1f, 1f, newAlpha);
                Color shaded = new Color(0.6f, 0.6f, 0.6f, newAlpha);

                Vector4 raceColVec = Level.races[ship.owner].colour.ToVector4();
                Color raceCol = new Color(raceColVec.X, raceColVec.Y, raceColVec.Z, raceColVec.W * newAlpha);
                Color blue = new Color(Shared.blue, newAlpha);

                y += (ten * 4);
                x = centreX - header.bounds.Width / 2;
                header.Move(x, y);
                header.Draw(white, white);
                Shared.DrawText(14, true, "Select a Captain:", new Vector2(header.bounds.Center.X, header.bounds.Center.Y), white, Shared.CentreAxis.bothAxes);
                y += (header.bounds.Height + ten);

                // A null captain list on the race is replaced with an empty one, so the loop below
                // and OpenCaptainSelector can rely on a list.
                if(Level.races[ship.owner].shipCaptains == null)
                {
                    Level.races[ship.owner].shipCaptains = new List<ShipCaptain>();
                }
                captains = Level.races[ship.owner].shipCaptains;
                // A count mismatch means captains were added or removed since assignments was
                // built. Rebuilding before the loop keeps assignments[i] valid for every captain
                // index used below.
                if (assignments.Count != captains.Count)
                {
                    OpenCaptainSelector();
                }

                for (int i = 0; i < captains.Count; i++)
                {
                    ShipCaptain captain = captains[i];

                    bigbox.parent = modulePanelMask;
                    bigbox.Move(x, y);

                    // Free captains are drawn at full brightness. Captains already serving on a
                    // ship are drawn greyed at 0.6.
                    if (assignments[i] == null)
                    {
                        SpriteBatchXNA.Draw(captain.Image(), bigbox.bounds, white);
                        bigbox.Draw(white, white, 4914 + i);

                    }
                    else
                    {
                        SpriteBatchXNA.Draw(captain.Image(), bigbox.bounds, shaded);
                        bigbox.Draw(shaded, shaded, 4914 + i);
                    }

                    bigboxBottom.parent = modulePanelMask;
                    bigboxBottom.Move(bigbox.bounds.X, bigbox.bounds.Bottom - bigboxBottom.bounds.Height);
                    bigboxBottom.Draw(white, white, 5914 + i);

                    // The captain stars use a fixed 0.75 scale and sit above the bottom bar at the
                    // tile's right edge, indexed by level - 1 like the captain tile.
                    float starScale = 0.75f;

                    int height = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[captain.level - 1].Height * starScale);
                    int width = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[captain.level - 1].Width * starScale);

                    Rectangle starBounds = new Rectangle(bigbox.bounds.Right - width, bigboxBottom.bounds.Y - height, width, height);

                    SpriteBatchXNA.Draw(
                        PlanetScreen.instance.combatQuadStarRatingsTex[captain.level - 1],
                        starBounds,
                        white);

                    // Set when the delete or info button consumed the click. The tile-body click
                    // below then does not also assign the captain on the same frame.
                    bool drawnNested = false;

                    infoButton.parent = modulePanelMask;
                    infoButton.Move(bigbox.bounds.X, bigbox.bounds.Y);
                    infoButton.Draw(white, white, 11414 + i);

                    deleteButton.parent = modulePanelMask;
                    deleteButton.Move(bigbox.bounds.Right - deleteButton.bounds.Width, bigbox.bounds.Y);
                    deleteButton.Draw(white, white, 21414 + i);

                    // The corner buttons lie inside the tile, so they are tested first. The
                    // else-if chain means the tile hover text is not drawn while the pointer is
                    // over a pressed button.
                    if (deleteButton.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                    {
                        drawnNested = true;

                        MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainDismiss);

                        string title = "Really Dismiss " + captain.name + "?!";
                        popup.AddTitle(title, 16, true);
                        popup.AddShipCaptain(captain, false, false, true);

                        MainUI.AddPopupToOpenedQueue(popup);
                    }
                    else if (infoButton.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                    {
                        drawnNested = true;
                        MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainOffer);

                        string title = "Report on " + captain.name;
                        popup.AddTitle(title, 16, true);

                        popup.AddShipCaptain(captain, false, true, false);

                        MainUI.AddPopupToOpenedQueue(popup);
                    }
                    else if (bigbox.bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        // Assigned captains show the ship they are on under their name, separated
                        // by a line break.
                        if (assignments[i] != null)
                        {
                            Shared.DrawTextInBox(10, true, captain.name + " \n (on " + assignments[i].name + ")", bigbox.bounds, white, Shared.CentreAxis.bothAxes);
                        }
                        else
                        {
                            Shared.DrawTextInBox(10, true, captain.name ?? "", bigbox.bounds, white, Shared.CentreAxis.bothAxes);
                        }
                        Shared.DrawTextInBox(10, true, $"{captain.xp} / {(captain.level + 1) * 100} XP", bigboxBottom.bounds, white, Shared.CentreAxis.bothAxes);

                        if (!drawnNested && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                        {

                            // A free captain is assigned at once. A captain serving elsewhere
                            // needs confirmation through a popup that receives the captain, the
                            // current ship and this ship.
                            if (assignments[i] == null)
                            {
                                AssignShipCaptain(captain);
                            }
                            else
                            {
                                MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainAssign);

                                string title = "Reassign " + captain.name + "?";
                                popup.AddTitle(title, 16, true);

                                popup.AddShipCaptainAssignment(captain, assignments[i], ship);

                                MainUI.AddPopupToOpenedQueue(popup);                                
                            }
                        }
                    }
                    // XP within the current hundred, drawn in blue over the bottom bar. For
                    // example, 430 XP fills 30%.
                    float percent = ((captain.xp % 100) / 100f);
                    SpriteBatchXNA.Draw(
                        bigboxBottom.whiteImage,
                        new Rectangle(bigboxBottom.bounds.X, bigboxBottom.bounds.Y, (int)(bigboxBottom.bounds.Width * percent), bigboxBottom.bounds.Height),
                        new Rectangle(0, 0, (int)(bigboxBottom.whiteImage.Width * percent), bigboxBottom.whiteImage.Height),
                        blue);

                    x += bigbox.bounds.Width + ten * 2;
                    // Three captains per row: x wraps after indices 2, 5, 8 and so on. The
                    // following "Assign No Captain" tile takes the next slot in the same grid.
                    if (i % 3 == 2)
                    {
                        y += (bigbox.bounds.Height + ten);
                        x = centreX - header.bounds.Width / 2;
                    }
                }
                bigbox.parent = modulePanelMask;
                bigbox.Move(x, y);
                bigbox.Draw(white, white, 77719);
                Shared.DrawTextInBox(12, true, "Assign No Captain", bigbox.bounds, white, Shared.CentreAxis.bothAxes);
                if(bigbox.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                {
                    // Removing a captain raises the UI refresh flag only when one was aboard, but
                    // the ship's stats are recalculated and the selector is closed in every case.
                    if (ship.captain != null)
                    {
                        ship.captain = null;
                        MainUI.uiUpdateShipCaptains = true;                        
                    }
                    ship.UpdateStats();

                    CloseCaptainSelector();
                }
            }
        }

        /// <summary>
        /// The captain goes onto the ship before UpdateStats runs, so the recalculated stats
        /// include the captain. The selector then fades out and the UI refresh flag is set.
        /// </summary>
        public void AssignShipCaptain(ShipCaptain captain)
        {
            ship.captain = captain;
            ship.UpdateStats();

            CloseCaptainSelector();
            MainUI.uiUpdateShipCaptains = true;
        }

        /// <summary>
        /// Starts the animator from percentageOfInitial 1 with activated set. DrawCaptainSelector
        /// keeps drawing it while it animates, so the grid fades out while the module list fades
        /// back in.
        /// </summary>
        public void CloseCaptainSelector()
        {
            captainSelectAnimator.percentageOfInitial = 1.0f;
            captainSelectAnimator.activated = true;
            captainSelectAnimator.AnimateTo(Rectangle.Empty, GameOptions.timerWindowAnimationFrames);
        }

        /// <summary>
        /// Starts the selector fade-in from percentageOfInitial 0 and rebuilds captains and
        /// assignments for the player's race. Each captain is first searched for on the player's
        /// fleets and, only if not found there, in the player's shipyard build queues.
        /// </summary>
        void OpenCaptainSelector()
        {
            // Only the player's own ships can have their captain changed. For any other owner the
            // selector stays closed and the lists keep their previous contents.
            if (ship.owner != Level.myRace)
            {
                return;
            }
            this.captainSelectAnimator.activated = false;
            this.captainSelectAnimator.animating = false;
            this.captainSelectAnimator.percentageOfInitial = 0f;
            this.captainSelectAnimator.AnimateTo(Rectangle.Empty, GameOptions.timerWindowAnimationFrames);

            if (Level.races[ship.owner].shipCaptains == null)
            {
                Level.races[ship.owner].shipCaptains = new List<ShipCaptain>();
            }
            this.captains = Level.races[ship.owner].shipCaptains;
            // A new list is built rather than cleared, and it is filled with one null per captain,
            // so assignments[i] can be set by index below.
            this.assignments = new List<Ship>();

            for (int i = 0; i < captains.Count; i++)
            {
                assignments.Add(null);
            }

            for (int i = 0; i < captains.Count; i++)
            {
                bool foundFleet = false;

                // guys on-board a fleet
                for (int j = 0; j < Level.fleets.Count; j++)
                {
                    // Only fleets owned by the player are searched, since the captains list
                    // belongs to the player's race.
                    if (Level.fleets[j].owner != Level.myRace)
                    {
                        continue;
                    }

                    for (int k = 0; k < Level.fleets[j].ships.Count; k++)
                    {
                        if (Level.fleets[j].ships[k].captain == null || Level.fleets[j].ships[k].captain != captains[i])
                        {
                            continue;
                        }

                        // The search does not stop at the first match. If a captain appears on
                        // several ships, the last one found is recorded.
                        assignments[i] = Level.fleets[j].ships[k];
                        foundFleet = true;
                    }
                }

                // A captain found in a fleet is not searched for in the shipyards.
                if (foundFleet)
                {
                    continue;
                }

                // guys in production at a shipyard
                for (int j = 0; j < Level.galaxy.stars.Count; j++)
                {
                    // Stars without a shipyard reference, or without one for the player's race,
                    // are skipped.
                    if (Level.galaxy.stars[j].shipyardReference == null || Level.galaxy.stars[j].shipyardReference[Level.myRace] == null)
                    {
                        continue;
                    }

                    Shipyard yard = Level.galaxy.stars[j].shipyardReference[Level.myRace];

                    for (int k = 0; k < yard.buildQueue.Count; k++)
                    {
                        if (yard.buildQueue[k].captain != captains[i])
                        {
                            continue;
                        }

                        // A ship still in a build queue counts as an assignment, so that captain
                        // is shown greyed with the queued ship's name.
                        assignments[i] = yard.buildQueue[k];
                        foundFleet = true;
                    }
                }
            }

            if (assignments.Count != captains.Count)
            {
                throw new Exception("Mismatch of captain count and assignment count.");
            }
        }

        /// <summary>
        /// Prepares the panel for a ship and starts its animation. It recalculates the ship's
        /// stats, sets the lifecycle flags to the opening state, derives the panel and caret
        /// rectangles from bounds, rebuilds the scrollbar and hides the captain selector. Call it
        /// before the first Draw for that ship, since Draw does nothing until ship is set.
        /// </summary>
        public void Open(Ship shipToShowData, Rectangle bounds, bool fromDesignScreen = false)
        {
            // Ships coming from the design screen are reset before their stats are recalculated.
            if (fromDesignScreen)
            {
                shipToShowData.Reset();
            }
            shipToShowData.UpdateStats();

            this.openedFromDesignScreen = fromDesignScreen;
            // Clearing result lets Update activate the panel again after a CloseInstantly, which
            // left result at CLOSE.
            result = DialogResult.NONE;
            isActive = false;
            this.isOpening = true;
            this.isClosing = false;
            background.activated = false;
            this.openBounds = bounds;
            this.closedBounds = bounds;
            this.closedBounds.X += bounds.Width;

            this.caretOpenBounds = bounds;
            // The caret overlaps the panel's left edge by a quarter of its width. For example, a
            // 40-pixel image at uiScale 1 starts 30 pixels left of bounds.X, and 40 × 3 / 4 is
            // worked out in integers before scaling.
            caretOpenBounds.X -= (int)(closeCaret.whiteImage.Width * 3 / 4 * Shared.uiScale);

            // Vertically centred on the panel. For example, a height of 1080 with a 64-pixel caret
            // puts its top at bounds.Top + 508.
            caretOpenBounds.Y = bounds.Top + ((bounds.Height - (int)(closeCaret.whiteImage.Height * Shared.uiScale)) / 2);
            caretOpenBounds.Width = (int)(closeCaret.whiteImage.Width * Shared.uiScale);
            caretOpenBounds.Height = (int)(closeCaret.whiteImage.Height * Shared.uiScale);

            // The caret's original size is set to its scaled size before its bounds are assigned
            // below.
            closeCaret.originalBounds.Width = caretOpenBounds.Width;
            closeCaret.originalBounds.Height = caretOpenBounds.Height;

            this.caretClosedBounds = caretOpenBounds;
            caretClosedBounds.X += bounds.Width;

            // The last of these assignments leave background's current and original bounds equal
            // to the open rectangle, with fadein set.
            background.finalBounds = this.openBounds;
            background.bounds = this.closedBounds;
            background.originalBounds = this.closedBounds;
            background.fadein = true;
            background.bounds = background.finalBounds;
            background.originalBounds = background.finalBounds;
            background.fadein = true;
            
            closeCaret.finalBounds = caretOpenBounds;
            closeCaret.originalBounds = caretOpenBounds;
            closeCaret.bounds = caretOpenBounds;

            // The opening uses a fixed frame count of 300, while closing uses the frame count
            // passed to Close or CloseSilently.
            background.framesCalc = 300;
            background.StartAnimating();
            shouldDraw = true;

            ship = shipToShowData;

            // The scrollbar is rebuilt for each opening, so its extent matches the current mask.
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);

            // The selector is reset hidden for every ship, so a selector left open on the previous
            // ship does not carry over.
            captainSelectAlpha = 0f;

            captainSelectAnimator.percentageOfInitial = 0f;
            captainSelectAnimator.animating = false;
            captainSelectAnimator.activated = false;
            captainSelectAnimator.alpha = 0f;
        }

        /// <summary>
        /// Plays the button sound, then starts the same animated close as CloseSilently.
        /// </summary>
        public void Close(int animFrames)
        {
            Sound.Play("button clicked");
            CloseSilently(animFrames);
        }

        /// <summary>
        /// Starts the animated close. The game is unpaused at once rather than when the animation
        /// ends, and ship models are unloaded now. Update hides the panel when the animation
        /// completes.
        /// </summary>
        public void CloseSilently(int animFrames)
        {
            isOpening = false;
            isClosing = true;
            Shared.interactedWithMenu = true;
            // Unpauses even if this panel did not pause the game when it opened.
            Shared.paused = false;
            background.framesCalc = animFrames;
            closeCaret.framesCalc = animFrames;
            closeCaret.StartAnimating();
            background.StartAnimating();

            Shared.UnloadShipModels();
        }

        /// <summary>
        /// Hides the panel without animation. It clears every lifecycle flag and resets both
        /// elements' animation state to rest. result is set to CLOSE, which keeps Update from
        /// activating the panel again until the next Open.
        /// </summary>
        internal void CloseInstantly()
        {
            isOpening = false;
            isClosing = false;
            isActive = false;
            shouldDraw = false;
            result = DialogResult.CLOSE;
            Shared.interactedWithMenu = true;
            Shared.paused = false;
            background.activated = false;
            closeCaret.activated = false;
            background.animating = false;
            closeCaret.animating = false;
            background.percentageOfInitial = 0f;
            closeCaret.percentageOfInitial = 0f;

            Shared.UnloadShipModels();
        }

        /// <summary>
        /// Accessor kept alongside the public field of the same name; IsActive and ShouldDraw below
        /// follow the same pattern.
        /// </summary>
        public bool IsOpening()
        {
            return isOpening;
        }

        public bool IsActive()
        {
            return isActive;
        }
        public bool ShouldDraw()
        {
            return shouldDraw;
        }
    }
}
