/*
 * Runs the galaxy screen's pop-up panel for one star system. It shows the rendered sun and
 * planets, a radial action menu for each planet, hover tooltips, a star-claim icon, and a
 * scrolling lower panel clipped by a stencil mask with three tabs: planet stats, the player's
 * ships and other races' ships. SetStar binds the window to a star, rebuilds the per-race ship
 * lists from fleets parked there and animates the window out from the star's screen position. Each
 * frame Draw records the hovered planet, ship and interceptable race, and HandleInput acts on the
 * values the latest Draw left behind. Ship lists are guarded by the lockShipsByRace monitor. Ships
 * selected on the friendly tab build up newFakeFleet, which ConfirmFakeFleet files into fakeFleets
 * and globalSendShips so pending travel can be shown.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Predestination {
    /// <summary>
    /// Builds on Window, whose bounds, finalBounds, transition, animating and closing fields drive
    /// the zoom in and out. A single instance is reused across stars: SetStar rebinds it, and the
    /// lists and flags below are rebuilt for each star.
    /// </summary>
    public class SystemWindow : Window {
        /////////////STORED FRAMES///////////////
        private SunRenderer systemRenderer;
        /// <summary>
        /// Cached render results. Draw returns early while either is null, so nothing of the system
        /// appears until ReDrawFrames or Imprint has filled both.
        /// </summary>
        private Texture2D sunFrame;
        private Texture2D planetFrame;

        ///////////////UI//////////////
        public RadialMenu[] radialMenus;
        /// <summary>
        /// Icons for a planet with a survey ship in orbit. scanIcon is used for fighter-class
        /// probes and scanIconReusable for other survey ships, each with its own tooltip text.
        /// </summary>
        public ColouredUIElement scanIcon;
        public ColouredUIElement scanIconReusable;
        /// <summary>
        /// claimIcon's image is swapped for a race hex when the star is claimed. claimIconBackup
        /// keeps the unclaimed image so UpdateClaimIcon can put it back when the claim is released.
        /// </summary>
        public ColouredUIElement claimIcon;
        public ColouredUIElement claimIconBackup;

        /// <summary>
        /// Number of columns in the ship grids. RefreshScrollbar uses it to count rows, and the
        /// draw loops use it in their wrap test.
        /// </summary>
        private int buttonsWide = 4;
        private bool planetHasBeenClicked;
        private bool forcedOpen;
        /// <summary>
        /// Game time in milliseconds when the hovered planet last changed or hover was lost. The
        /// planet tooltip is forced open once the hover has lasted longer than
        /// GameOptions.timerTooltipTimer.
        /// </summary>
        private double mouseoverPlanetTimer;
        /// <summary>
        /// Hovered planet as of the previous HandleInput call, compared with planetOvered to detect
        /// a change and restart the tooltip timer.
        /// </summary>
        private int mouseoverPlanet;
        /// <summary>
        /// Index of the planet under the cursor, or -1. Draw clears it and DrawPlanetOverlays fills
        /// it, so HandleInput always works with the value from the most recent draw.
        /// </summary>
        public int planetOvered;
        /// <summary>
        /// Planet whose radial menu is open, or -1. A right click on that same planet, or on empty
        /// space, closes the menus again.
        /// </summary>
        private int infoPlanet;
        private int panePlanet;
        private int openPaneCounter;
        private int openingPane;
        public Star star;
        /// <summary>
        /// Availability flags for this star, cached by CheckForColonyAndSurveyShips.
        /// ActivatePlanetButtons and the click handlers read them, so they are refreshed before
        /// each of those uses.
        /// </summary>
        private bool hasPlayerGotColonyShips;
        private bool hasPlayerGotSurveyShip;
        private bool hasPlayerGotShipsInOrbit;
        private bool hasPlayerGotSpyPods;
        /// <summary>
        /// Index into Level.galaxy.stars of the star being shown. Fleets, fake fleets, trade routes
        /// and radial-menu commands are all matched against it.
        /// </summary>
        public int starNumber;
        /// <summary>
        /// Race of the ship under the cursor. The ship-tab draw methods set it together with
        /// mouseOverShip, so a right click can look the ship up as
        /// shipsByRace[mouseOverShipRaceID][mouseOverShip].
        /// </summary>
        public int mouseOverShipRaceID;
        public ColouredUIElement metalIcon;
        public ColouredUIElement foodIcon;
        public ColouredUIElement populationIcon;
        public ColouredUIElement energyIcon;
        public ColouredUIElement moneyIcon;
        /// <summary>
        /// Red No and blue Yes markers drawn over planets while resources are being exported.
        /// DrawPlanetExportInfo both draws them and hit-tests them.
        /// </summary>
        public ColouredUIElement noTrade;
        public ColouredUIElement canTrade;
        private ColouredUIElement smallIconBox;
        private ColouredUIElement mediumIconBox;
        private ColouredUIElement leftHeader;
        private ColouredUIElement header;
        private ColouredUIElement bigHeader;
        public ColouredUIElement statsTab;
        public ColouredUIElement friendlyShipsTab;
        public ColouredUIElement enemyShipsTab;
        public ColouredUIElement shipButton;
        public ColouredUIElement shipyardButton;
        public ColouredUIElement selectAllShipsButton;
        public ColouredUIElement scrapShipsButton;
        /// <summary>
        /// True while the scroll notch is being dragged. It is cleared on button release, or as
        /// soon as the left button is no longer down, even outside the panel.
        /// </summary>
        private bool scrollingpanel;
        /// <summary>
        /// Largest value moduleListScrollOffset may take, set by CreateScrollBar. It is zero or
        /// negative when the list fits, and then wheel and notch input are ignored.
        /// </summary>
        private int moduleWindowScrollDownMax;
        /// <summary>
        /// Wheel step in pixels, set to half a ship button's height by CreateScrollBar.
        /// </summary>
        private int moduleListScrollIncrement;
        /// <summary>
        /// Ratio of visible panel height to list height. Multiplying by it turns a list offset into
        /// notch movement, and dividing by it turns a notch drag back into a list offset.
        /// </summary>
        private float moduleListScrollFactorForNotch;
        /// <summary>
        /// Pixels by which the tab contents are shifted up. Each tab draw method subtracts it from
        /// its starting y, and HandleInput keeps it within 0 to moduleWindowScrollDownMax.
        /// </summary>
        private int moduleListScrollOffset;

        /// <summary>
        /// Its image is drawn into the stencil buffer to clip the tab contents, and its bounds are
        /// the panel area in which input reaches the tabs and the scroll controls.
        /// </summary>
        private ColouredUIElement modulePanelMask;
        private ColouredUIElement scrollup;
        private ColouredUIElement scrolldown;
        private ColouredUIElement scrollbar;
        private ColouredUIElement scrollnotch;
        /// <summary>
        /// Ships sitting at this star, indexed by race id. The player's entry is the player fleet's
        /// own ships list, not a copy, so ships removed from that fleet also disappear from this
        /// entry.
        /// </summary>
        private List<List<Ship>> shipsByRace;
        /// <summary>
        /// Selection flags in step with shipsByRace[Level.myRace]: index i in both lists refers to
        /// the same ship.
        /// </summary>
        public List<bool> selectedShips;

        private TradeRouteWindow tradeRouteWindow;
        /// <summary>
        /// Index of the ship button under the cursor in the active ship tab, or -1. It is reset at
        /// the start of each ship-tab draw.
        /// </summary>
        public int mouseOverShip;
        /// <summary>
        /// Refund preview for the selected ships, computed by JustSelectedShip: half their summed
        /// money cost and a quarter of their summed metal cost, using integer division.
        /// </summary>
        public int moneyScrap;
        public int metalScrap;
        /// <summary>
        /// Race id whose hex is hovered and whose fleet can be intercepted, or -1. A click on the
        /// enemy tab then queues an attack popup.
        /// </summary>
        public int mouseOverCombat;
        public Dialog_ConfirmCancel confirmScrapShips;
        /// <summary>
        /// The player's existing planets here and each one's free metal capacity (storage minus
        /// stored), with the sum kept in totMetalStore. UpdateShipsEtc rebuilds all three.
        /// </summary>
        private List<Planet> myplanets;
        private List<int> myPlanetsMetalStoreLeft;
        private int totMetalStore;
        /// <summary>
        /// Last stationary player fleet at this star found by UpdateShipsEtc.
        /// </summary>
        public Fleet friendlyFleet;
        /// <summary>
        /// Pending animated scroll. smoothScrollingTo holds the remaining distance, which is used
        /// up a sixth at a time (at least one pixel per frame) while the cursor is over the panel.
        /// </summary>
        private bool smoothScroll;
        private int smoothScrollingTo;
        /// <summary>
        /// Preview fleet holding the ships currently selected on the friendly tab. It is recreated
        /// empty on SetStar and after ConfirmFakeFleet.
        /// </summary>
        public Fleet newFakeFleet;
        /// <summary>
        /// Confirmed preview fleets. The friendly tab reads their distance, speed and autopilot
        /// data to show travel turns.
        /// </summary>
        public List<Fleet> fakeFleets;
        /// <summary>
        /// Ships that have a confirmed pending destination. DrawFriendlyShipsTab shows travel info
        /// for exactly these ships.
        /// </summary>
        public List<Ship> globalSendShips;
        private ColouredUIElement temporalFreeze;
        private ColouredUIElement temporalAcceleration;
        /// <summary>
        /// Per-race, per-ship visibility in step with shipsByRace. A ship with an InvisibleOnMap
        /// module effect is hidden unless the player has phased sensors.
        /// </summary>
        private List<List<bool>> shipsByRaceVisible;
        /// <summary>
        /// Monitor object for the ship lists. SetStar, Draw, DrawFriendlyShipsTab and
        /// UpdateShipsEtc lock on it while reading or replacing shipsByRace and selectedShips.
        /// </summary>
        public string lockShipsByRace = "lock";
        public ColouredUIElement researchIcon;
        public ColouredUIElement securityIcon;
        public ColouredUIElement iconBox;
        /// <summary>
        /// Fleets for an interception in open space. DrawEnemyShipsTab fills them while a race hex
        /// is hovered, and HandleEnemyShipsTab hands them to the attack popup on click.
        /// </summary>
        private Fleet mouseOverCombatMyFleet;
        private Fleet mouseOverCombatEnemyFleet;
        /// <summary>
        /// Overlay drawn across a race hex whose fleet cannot be intercepted.
        /// </summary>
        private readonly Texture2D eliminatedHexBig;


        /// <summary>
        /// Builds every UI element once; the window is shown only after SetStar binds it to a star.
        /// The position arguments only place the panel mask, because finalBounds is worked out from
        /// the background size, the screen size and the research menu.
        /// </summary>
        public SystemWindow(int topLeftX, int topLeftY, int width, int height)
            : base("System", topLeftX, topLeftY, width, height) {
            finalBounds.X = GameOptions.screenWidth - (int) (background.whiteImage.Width*Shared.uiScale);
            // Centres the window vertically. For example, a 1080-pixel screen and a 600-pixel
            // background at scale 1 give 540 - 300 = 240.
            finalBounds.Y = (GameOptions.screenHeight/2) - (int) (background.whiteImage.Height*Shared.uiScale)/2;
            finalBounds.Width = (int) (background.whiteImage.Width*Shared.uiScale);
            finalBounds.Height = (int) (background.whiteImage.Height*Shared.uiScale);

            // Replaces the X just computed so the window sits 16 scaled pixels right of the
            // research menu. SetStar computes finalBounds again before each opening animation.
            finalBounds.X = (int) (MainUI.researchMenu.bounds.Right + 16*Shared.uiScale);

            systemRenderer = new SunRenderer(559, 341);
            populationIcon = new ColouredUIElement("", "populationicon", "", 0, 0);
            metalIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            moneyIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);
            energyIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            foodIcon = new ColouredUIElement("", "foodicon", "", 0, 0);
            researchIcon = new ColouredUIElement("", "researchicon", "", 0, 0);
            securityIcon = new ColouredUIElement("", "populationicon", "", 0, 0);
            metalIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            moneyIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);
            energyIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            // The large elimination hex comes from the active UI theme's diplomacy folder,
            // selected by GameOptions.UIName.
            eliminatedHexBig = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\DiplomacyScreen\\eliminated.png");
            claimIcon = new ColouredUIElement("", "Planet Unclaimed Button White", "", 0, 0);
            claimIconBackup = new ColouredUIElement("", "Planet Unclaimed Button White", "", 0, 0);
            confirmScrapShips = new Dialog_ConfirmCancel("Are you sure you want to scrap these ships?", true, true);
            tradeRouteWindow = new TradeRouteWindow("", 0, 0, 0, 0);
            // The tabs start far off screen so hit tests miss them until Draw moves them into
            // place beside the panel.
            statsTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            statsTab.AddText(10, false, "Stats", Color.White, Color.White);
            statsTab.mouseoverOnActivatedAndMouseover = true;
            statsTab.activated = false;
            friendlyShipsTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            friendlyShipsTab.AddText(10, false, "Your Ships", Color.White, Color.White);
            friendlyShipsTab.mouseoverOnActivatedAndMouseover = true;
            statsTab.activated = false;
            shipsByRaceVisible = new List<List<bool>>();

            myplanets = new List<Planet>();
            myPlanetsMetalStoreLeft = new List<int>();
            totMetalStore = 0;

            globalSendShips = new List<Ship>();
            enemyShipsTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            enemyShipsTab.AddText(10, false, "Other Ships", Color.White, Color.White);
            enemyShipsTab.mouseoverOnActivatedAndMouseover = true;
            statsTab.activated = false;
            fakeFleets = new List<Fleet>();
            temporalFreeze = new ColouredUIElement("RadialMenus\\No Button", 0, 0, 0, 0);
            temporalAcceleration = new ColouredUIElement("RadialMenus\\Yes Button", 0, 0, 0, 0);
            noTrade = new ColouredUIElement("RadialMenus\\No Button", 0, 0, 0, 0);
            canTrade = new ColouredUIElement("RadialMenus\\Yes Button", 0, 0, 0, 0);
            leftHeader = new ColouredUIElement("PlanetScreen\\Tooltip Left Header", 0, 0);
            bigHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            header = new ColouredUIElement("", "PlanetScreen\\Tooltip Header White", "", 0, 0);
            smallIconBox = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);
            mediumIconBox = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
            shipButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
            shipyardButton = new ColouredUIElement("Shipyard Button", 0, 0);
            selectAllShipsButton = new ColouredUIElement("Select All Ships Button", 0, 0);
            scrapShipsButton = new ColouredUIElement("Scrap Ships Button", 0, 0);
            iconBox = new ColouredUIElement("PlanetScreen\\Small Territory Icon");
            scanIcon = new ColouredUIElement("RadialMenus\\Planet Scan Button", 0, 0, 0, 0);
            // Probe and reusable survey ship get different tooltips because one is used up by the
            // scan and the other can be sent on again.
            MainUI.tooltips.Register(scanIcon, "Survey Probe",
                "A survey probe is scanning this planet. When it's finished, it will crash into the planet and self-destruct.");
            scanIconReusable = new ColouredUIElement("RadialMenus\\Planet Scan Button", 0, 0, 0, 0);
            MainUI.tooltips.Register(scanIconReusable, "Survey Ship",
                "A survey ship is scanning this planet. When it's finished, it will leave orbit and can be sent to scan another planet.");
            // One radial menu per planet slot, six in all, indexed by planet number. Each button's
            // command string carries that number, such as "Colonise Planet 3", and HandleInput
            // parses it back out.
            radialMenus = new RadialMenu[6];
            fakeFleets = new List<Fleet>();
            for (var i = 0; i < 6; i++) {
                var info = new ColouredUIElement("RadialMenus\\Planet Info Button", 0, 0, 0, 0);
                var colonise = new ColouredUIElement("RadialMenus\\Planet Colonise Button", 0, 0, 0, 0);
                var spy = new ColouredUIElement("RadialMenus\\Planet Spy Button", 0, 0, 0, 0);
                var scan = new ColouredUIElement("RadialMenus\\Planet Scan Button", 0, 0, 0, 0);
                var enter = new ColouredUIElement("RadialMenus\\Planet Enter Button", 0, 0, 0, 0);
                var bomb = new ColouredUIElement("RadialMenus\\Planet Bomb Button", 0, 0, 0, 0);


                MainUI.tooltips.Register(info, "Orbital Scans",
                    "Open the orbital scan pane for detailed information on the planet.");
                MainUI.tooltips.Register(colonise, "Colonise Planet",
                    "Send the nearest Colony Ship to colonise this planet.");
                MainUI.tooltips.Register(spy, "Infiltrate Planet",
                    "Send the nearest ship with a Spy Module to install a spy on the planet.");
                MainUI.tooltips.Register(scan, "Survey Planet",
                    "Send the nearest Survey Ship to scan this planet from orbit.");
                MainUI.tooltips.Register(enter, "Enter Planet View",
                    "Enter the planet view to manage your colonies on the surface.");
                MainUI.tooltips.Register(bomb, "Bombard Planet!", "Attack the planet with your ships in the system.");


                // Buttons are identified by the short names Enter, Scan, Colonise, Spy and Bomb,
                // which ActivatePlanetButtons passes to DisableButton.
                radialMenus[i] = new RadialMenu();
                radialMenus[i].AddButton(enter, "Enter", "Open Planet " + i);
                radialMenus[i].AddButton(scan, "Scan", "Scan Planet " + i);
                radialMenus[i].AddButton(colonise, "Colonise", "Colonise Planet " + i);
                radialMenus[i].AddButton(spy, "Spy", "Spy Planet " + i);
                radialMenus[i].AddButton(bomb, "Bomb", "Bomb Planet " + i);
            }

            modulePanelMask = new ColouredUIElement("", "\\System Window Mask", "", topLeftX, topLeftY);

            // The scroll controls are 16 scaled pixels square and start against the mask's right
            // edge; CreateScrollBar moves them to their final places.
            var buttonSize = (int) (Shared.uiScale*16);
            scrollup = new ColouredUIElement("Windows\\ShipyardWindows\\scrollup",
                modulePanelMask.bounds.Right - buttonSize, modulePanelMask.bounds.Top, buttonSize, buttonSize);
            scrolldown = new ColouredUIElement("Windows\\ShipyardWindows\\scrolldown",
                modulePanelMask.bounds.Right - buttonSize, modulePanelMask.bounds.Bottom - buttonSize, buttonSize,
                buttonSize);
            scrollbar = new ColouredUIElement("Windows\\ShipyardWindows\\scrollbar",
                modulePanelMask.bounds.Right - buttonSize, modulePanelMask.bounds.Top, scrollup.bounds.Width,
                modulePanelMask.bounds.Height);
            scrollnotch = new ColouredUIElement("Windows\\ShipyardWindows\\scrollnotch",
                modulePanelMask.bounds.Right - buttonSize, modulePanelMask.bounds.Top + scrollup.bounds.Height,
                scrollup.bounds.Width, modulePanelMask.bounds.Height - scrollup.bounds.Height - scrolldown.bounds.Height);
            // Starts with an empty list, so the scroll controls stay hidden until a tab refresh
            // supplies real heights.
            CreateScrollBar(0, 0);
            moduleListScrollOffset = 0;


            // The tax window is closed so it does not stay open on top of the system window.
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }

            // -1 means no planet is hovered, no radial menu is open and no pane is pending.
            planetOvered = -1;
            infoPlanet = -1;
            panePlanet = -1;
            openingPane = -1;
        }

        /// <summary>
        /// Lays out the scroll track, buttons and notch for a list of listHeight pixels shown
        /// through a panel heightOfWindow tall. It also sets the scroll limit, step and notch
        /// factor that HandleInput uses, and shows the controls only when the list overflows.
        /// </summary>
        private void CreateScrollBar(int heightOfWindow, int listHeight) {
            // Only four fifths of the given height count as visible, so 500 becomes 400; every
            // position and ratio below uses the reduced value.
            heightOfWindow -= heightOfWindow/5;
            //determine how far down its possible to scroll
            moduleWindowScrollDownMax = 0;
            moduleListScrollIncrement = 0;
            moduleListScrollFactorForNotch = 0;
            scrollingpanel = false;

            // Anchors the mask 11 scaled pixels in from the window's left and bottom, using
            // finalBounds so the layout matches where the window comes to rest rather than its
            // animating bounds.
            modulePanelMask.bounds = new Rectangle((int) (finalBounds.X + Math.Ceiling(11*Shared.uiScale)),
                (int) (finalBounds.Bottom - modulePanelMask.bounds.Height - 11*Shared.uiScale),
                modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
            scrollup.bounds = new Rectangle(modulePanelMask.bounds.X, modulePanelMask.bounds.Y, scrollup.bounds.Width,
                scrollup.bounds.Height);
            scrolldown.bounds = new Rectangle(modulePanelMask.bounds.X,
                modulePanelMask.bounds.Y + heightOfWindow - scrolldown.bounds.Height, scrollup.bounds.Width,
                scrolldown.bounds.Height);
            scrollnotch.bounds = new Rectangle(modulePanelMask.bounds.X, modulePanelMask.bounds.Y, scrollup.bounds.Width,
                heightOfWindow);
            scrollbar.bounds = new Rectangle(modulePanelMask.bounds.X, modulePanelMask.bounds.Y + scrollup.bounds.Height,
                scrollup.bounds.Width, heightOfWindow - scrolldown.bounds.Height);

            // Room for the notch: the track height minus two button heights.
            var notchMaxHeight = heightOfWindow - (scrollup.bounds.Height*2);

            //calculate the proportion of the screen taken up by the window
            var proportionAmountSeen = 1 - ((float) listHeight - (float) heightOfWindow)/listHeight;
            // The notch shrinks only when the list overflows; otherwise it keeps the full track
            // height.
            if (listHeight > heightOfWindow) {
                notchMaxHeight = (int) (notchMaxHeight*proportionAmountSeen);
            }
            // The notch is never shorter than its own scaled image, however long the list.
            if (notchMaxHeight < (int) (scrollnotch.whiteImage.Height*Shared.uiScale)) {
                notchMaxHeight = (int) (scrollnotch.whiteImage.Height*Shared.uiScale);
            }

            scrollnotch.bounds = new Rectangle(scrollbar.bounds.X, scrollup.bounds.Bottom + 1,
                scrollup.bounds.Width, notchMaxHeight);
            // originalBounds keeps the notch's top position, which HandleInput offsets from as the
            // list scrolls.
            scrollnotch.originalBounds = new Rectangle(scrollbar.bounds.X, scrollup.bounds.Bottom + 1,
                scrollup.bounds.Width, notchMaxHeight);


            //set the amount user is allowed to scroll
            moduleWindowScrollDownMax = (int) (listHeight - heightOfWindow - scrollup.bounds.Height/proportionAmountSeen);
            moduleListScrollIncrement = shipButton.bounds.Height/2;
            moduleListScrollFactorForNotch = proportionAmountSeen;
            // The controls appear only when part of the list is hidden. A proportion of 1 or more,
            // or NaN from an empty list (NaN < 1 is false), hides them.
            if (proportionAmountSeen < 1) {
                scrollup.visible = true;
                scrolldown.visible = true;
                scrollnotch.visible = true;
                scrollbar.visible = true;
            }
            else {
                scrollup.visible = false;
                scrolldown.visible = false;
                scrollnotch.visible = false;
                scrollbar.visible = false;
            }
        }

        /// <summary>
        /// Binds the window to star starNumin and opens it. Everything runs under the ship-list
        /// monitor so Draw cannot see half-built lists, and any open ship windows are closed first.
        /// </summary>
        public void SetStar(int starNumin) {
            lock (lockShipsByRace) {
                if (Game1.galaxyScreen.shipWindow != null && Game1.galaxyScreen.shipWindow.activated) {
                    Game1.galaxyScreen.shipWindow.Close(GameOptions.timerWindowAnimationFrames);
                }
                if (Game1.galaxyScreen.shipWindow2 != null && Game1.galaxyScreen.shipWindow2.activated) {
                    Game1.galaxyScreen.shipWindow2.Close(GameOptions.timerWindowAnimationFrames);
                }
                if (Game1.galaxyScreen.shipInfoWindow != null && Game1.galaxyScreen.shipInfoWindow.background.activated) {
                    Game1.galaxyScreen.shipInfoWindow.Close(GameOptions.timerWindowAnimationFrames);
                }

                // Falls back to the stats tab when none is active, for example after Draw turned
                // off all three for an unexplored star.
                if (!statsTab.activated && !friendlyShipsTab.activated && !enemyShipsTab.activated) {
                    statsTab.activated = true;
                }
                if (MainUI.taxWindow.activated) {
                    MainUI.taxWindow.Close();
                }
                // Re-opening the star already shown keeps the current bounds and skips the
                // zoom-out animation.
                var wasAlreadyActivated = (starNumber == starNumin) && activated;
                starNumber = starNumin;

                // Rebinds the trade route window to this star for the player. The stats tab draws
                // it, and RefreshScrollbar reads its estimated height.
                tradeRouteWindow.Activate(starNumin, -1, Level.myRace, 0, 0, false, false, false, false);

                //reset new fake fleet
                newFakeFleet = new Fleet(Level.myRace, starNumber, new List<Ship>());
                // The renderer is given the new star before any frames are redrawn.
                star = Level.galaxy.stars[starNumber];
                systemRenderer.SetStar(star);
                // Projects the star into screen space. A fresh open starts as a zero-size
                // rectangle at that point and grows to finalBounds through AnimateTo.
                var starV3 = Shared.cameraGalaxy.Viewport.Project(star.StarPosition, Shared.cameraGalaxy.projection,
                    Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
                var starV2 = new Vector2(starV3.X, starV3.Y);
                activated = true;
                animating = true;
                if (!wasAlreadyActivated) {
                    bounds = new Rectangle((int) starV2.X, (int) starV2.Y, 0, 0);
                    // Places the window three tab widths plus 32 scaled pixels in from the right
                    // screen edge, centred vertically, at the background's scaled size.
                    finalBounds.X = GameOptions.screenWidth - statsTab.bounds.Width*3 -
                                    (int) (32*Shared.uiScale);
                    finalBounds.Y = (GameOptions.screenHeight/2) -
                                    (int) (background.whiteImage.Height*Shared.uiScale)/2;
                    finalBounds.Width = (int) (background.whiteImage.Width*Shared.uiScale);
                    finalBounds.Height = (int) (background.whiteImage.Height*Shared.uiScale);
                    AnimateTo(500, finalBounds);
                }
                // The order matters: availability flags first, then the ship lists (which also
                // refresh the scroll bar), then the claim icon, which needs star to be set.
                CheckForColonyAndSurveyShips();
                UpdateShipsEtc();
                UpdateClaimIcon();
            }
        }

        /// <summary>
        /// Chooses the claim icon's image, grey state and tooltip from star.starClaim (negative
        /// means unclaimed) and the player's remaining claims. It deregisters the old tooltip first
        /// so only the current text stays bound to the icon.
        /// </summary>
        private void UpdateClaimIcon() {
            MainUI.tooltips.DeRegister(claimIcon);
            claimIcon.grayedOut = false;
            if (star.starClaim < 0) {
                // Unclaimed and no claims left: the icon is greyed out and explains the limit.
                // HandleInput also refuses the click in this case.
                if (Level.races[Level.myRace].starClaimsLeft <= 0) {
                    claimIcon.whiteImage = claimIconBackup.whiteImage;
                    claimIcon.grayedOut = true;
                    MainUI.tooltips.Register(claimIcon, "Claim Limit Reached",
                        "You have already reached your maximum limit of " + Level.races[Level.myRace].starClaimLimit +
                        " claimed uninhabited star systems. Colonise or release existing claims.", true);
                }
                else {
                    claimIcon.whiteImage = claimIconBackup.whiteImage;
                    MainUI.tooltips.Register(claimIcon, "Unclaimed Star System",
                        "This star system is unclaimed. You have " + Level.races[Level.myRace].starClaimsLeft + " / " +
                        Level.races[Level.myRace].starClaimLimit +
                        " star system claims remaining. \n \n <Click to transmit a claim>", true);
                }
            }
            else {
                // A claim held by the player over a system where the player owns a planet counts
                // as permanent and cannot be released. Otherwise the tooltip offers release, which
                // HandleInput carries out on click.
                if (star.starClaim == Level.myRace) {
                    claimIcon.whiteImage = Race.raceImages[Level.races[star.starClaim].name].smallhexDiplomat.whiteImage;
                    var raceName = Level.races[star.starClaim].properName;
                    if (star.Owner(Level.myRace)) {
                        MainUI.tooltips.Register(claimIcon, "Colonised System",
                            "You were the first to colonise this star system and hold a permanent claim to it. It no longer counts against your claim limit.", true);
                    }
                    else {
                    MainUI.tooltips.Register(claimIcon, "Claimed By " + raceName,
                        "You have claimed this star system and have " + Level.races[Level.myRace].starClaimsLeft +
                        " remaining star system claims. \n \n <Click to release this claim>", true);
                    }
                }
                else {
                    // A claim held by another race shows that race's small diplomat hex, and
                    // clicks do nothing.
                    claimIcon.whiteImage = Race.raceImages[Level.races[star.starClaim].name].smallhexDiplomat.whiteImage;
                    var raceName = Level.races[star.starClaim].properName;
                    MainUI.tooltips.Register(claimIcon, "Claimed By " + raceName,
                        "This star system has been claimed by " + raceName +
                        ". Colonising a planet in it may cause diplomatic tension.", true);
                }
            }
        }

        /// <summary>
        /// Copies another system window's star, geometry and animation state into this one. Its
        /// rendered frames are copied through this window's renderer.
        /// </summary>
        public void Imprint(SystemWindow toCopy) {
            systemRenderer.SetStar(toCopy.star);
            var thisWindowTemp = toCopy.CopyWindow();
            bounds = thisWindowTemp.bounds;
            originalBounds = thisWindowTemp.originalBounds;
            finalBounds = thisWindowTemp.finalBounds;
            dragging = thisWindowTemp.dragging;
            animating = thisWindowTemp.animating;
            activated = thisWindowTemp.activated;
            closing = thisWindowTemp.closing;
            startTime = thisWindowTemp.startTime;
            timeCalc = thisWindowTemp.timeCalc;
            animTime = thisWindowTemp.animTime;
            transition = thisWindowTemp.transition;
            buttonPressed = thisWindowTemp.buttonPressed;
            resizex = thisWindowTemp.resizex;
            resizey = thisWindowTemp.resizey;
            star = toCopy.star;

            sunFrame = systemRenderer.ImprintSunFrame(toCopy.sunFrame);
            planetFrame = systemRenderer.ImprintPlanetFrame(toCopy.planetFrame);
            // Leaves the device drawing to the shared global render target once the frames have
            // been copied.
            Shared.Device.SetRenderTarget(ScreenManager.renderTargetGlobal);
        }

        /// <summary>
        /// Opens the radial menu for one planet with only the actions the player can take right
        /// now. Every other menu is closed first, and asteroid fields and empty slots get no menu
        /// at all.
        /// </summary>
        public void ActivatePlanetButtons(int selectedPlanet) {
            DeActivateAllPlanetButtons();
            if (star == null) {
                return;
            }
            if (star.planets[selectedPlanet] == null) {
                return;
            }
            if (star.planets[selectedPlanet].environmentType == Planet.EnvironmentType.AsteroidField) {
                return;
            }
            // All menus are re-enabled, then only the selected planet's menu is pruned below, so a
            // disabled state never carries over from a planet looked at earlier.
            for (var i = 0; i < radialMenus.Length; i++) {
                radialMenus[i].EnableAllButtons();
            }

            CheckForColonyAndSurveyShips();
            var playerIn3DRange = GalaxyScreen.instance.CanSendShipTo3DCoordinates(star.StarPosition, Level.myRace);
            var playerOwnsPlanet = false;
            var anyRaceOwnsPlanet = false;
            // A planet counts as owned only while it also has colonies, so an owner id with no
            // colonies blocks neither Enter nor Colonise.
            if (star.planets[selectedPlanet].owner == Level.myRace && star.planets[selectedPlanet].colonies.Count > 0) {
                playerOwnsPlanet = true;
            }
            if (star.planets[selectedPlanet].owner >= 0 && star.planets[selectedPlanet].colonies.Count > 0) {
                anyRaceOwnsPlanet = true;
            }
            var colonyShipAlreadyComingToPlanet = Star.ColonyShipAlreadySentToPlanet(starNumber, selectedPlanet,
                Level.myRace);
            var surveyShipAlreadyComingToPlanet = Star.SurveyShipAlreadySentToPlanet(starNumber, selectedPlanet,
                Level.myRace);
            var playerShipInOrbit = Star.CheckForShipsInOrbit(starNumber, Level.myRace);
            var hasSpiesLeft = false;
            // Spying needs a planet held by another race with fewer of the player's spies
            // installed than the race's spyLimit; for example, 2 installed against a limit of 3
            // leaves room.
            if (star.planets[selectedPlanet].owner >= 0 && star.planets[selectedPlanet].owner != Level.myRace) {
                if (star.planets[selectedPlanet].spiesInstalled != null &&
                    star.planets[selectedPlanet].spiesInstalled[Level.myRace].Count < Level.races[Level.myRace].spyLimit) {
                    hasSpiesLeft = true;
                }
            }
            var spyShipAlreadyComingToPlanet = Star.SpyPodsAlreadySentToPlanet(starNumber, selectedPlanet, Level.myRace);

            // A survey already under way counts as scanned, so a second survey cannot be sent to
            // the same planet.
            var alreadyScanned = false;
            if (star.planets[selectedPlanet].surveyShipInOrbit != null) {
                //planet scan is already taking place
                alreadyScanned = true;
            }
            if (star.planets[selectedPlanet].explorationPercentage[Level.myRace] >= 1f) {
                alreadyScanned = true;
            }
            // Enter stays available if the player owns the planet, has fully or currently scanned
            // it, or has any ship in orbit at the star.
            if (!playerOwnsPlanet && !alreadyScanned && !playerShipInOrbit) {
                //player doesn't own planet
                //player hasn't scanned planet and doesn't have a ship in orbit - cannot enter
                radialMenus[selectedPlanet].DisableButton("Enter");
            }
            // Colonise needs an uncolonised planet, no colony ship already heading there, and a
            // colony ship available.
            if (anyRaceOwnsPlanet | colonyShipAlreadyComingToPlanet || !hasPlayerGotColonyShips) {
                //player cannot send colony ship
                radialMenus[selectedPlanet].DisableButton("Colonise");
            }
            if (!hasSpiesLeft || !hasPlayerGotSpyPods || spyShipAlreadyComingToPlanet) {
                radialMenus[selectedPlanet].DisableButton("Spy");
            }
            // Scan needs an available survey ship, a planet not yet scanned, and no survey ship
            // already on its way.
            if (!hasPlayerGotSurveyShip || alreadyScanned || surveyShipAlreadyComingToPlanet) {
                radialMenus[selectedPlanet].DisableButton("Scan");
            }
            if (!hasPlayerGotShipsInOrbit) {
                radialMenus[selectedPlanet].DisableButton("Bomb");
            }
            // Planet positions are in window space, so they are scaled by uiScale and offset by
            // the window origin to find the screen point where the menu opens.
            var locationOnScreen2 = new Vector2(star.planets[selectedPlanet].locTransformed.X*Shared.uiScale,
                star.planets[selectedPlanet].locTransformed.Y*Shared.uiScale);
            locationOnScreen2 += new Vector2(bounds.X, bounds.Y);

            var planetScreenCoordinatesx = (int) locationOnScreen2.X;
            var planetScreenCoordinatesy = (int) locationOnScreen2.Y;

            radialMenus[selectedPlanet].Open(planetScreenCoordinatesx, planetScreenCoordinatesy, true);
            infoPlanet = selectedPlanet;
        }

        /// <summary>
        /// Closes all six radial menus and clears infoPlanet. HandleInput calls it after any menu
        /// command, and CloseWindow calls it when the window shrinks away.
        /// </summary>
        public void DeActivateAllPlanetButtons() {
            infoPlanet = -1;
            for (var i = 0; i < radialMenus.Length; i++) {
                radialMenus[i].Close();
            }
        }

        /// <summary>
        /// Handles one frame of input and returns 0 when a radial menu command was used or the ship
        /// info window blocks input; otherwise it returns base.HandleInput's result. Animation
        /// advances first so the window keeps moving even on frames that return early.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x,
            int y, int xdif, int ydif, int scrolldif) {
            background.Animate();
            systemRenderer.Rotate();
            Animate();
            if (statsTab.Contains(x, y) & click) {
                statsTab.activated = true;
                friendlyShipsTab.activated = false;
                enemyShipsTab.activated = false;
                RefreshScrollbar();
            }
            if (friendlyShipsTab.Contains(x, y) & click) {
                statsTab.activated = false;
                friendlyShipsTab.activated = true;
                enemyShipsTab.activated = false;
                RefreshScrollbar();
            }
            if (enemyShipsTab.Contains(x, y) & click) {
                statsTab.activated = false;
                friendlyShipsTab.activated = false;
                enemyShipsTab.activated = true;
                RefreshScrollbar();
            }
            // Keeps at least one tab active, falling back to stats.
            if (!statsTab.activated && !friendlyShipsTab.activated && !enemyShipsTab.activated) {
                statsTab.activated = true;
            }
            if (scrollingpanel && !leftmousedown) {
                scrollingpanel = false;
            }
            // While the ship info window is showing, the system window ignores all further input
            // and reports 0.
            if (Game1.galaxyScreen.shipInfoWindow.shouldDraw) {
                return 0;
            }
            if (modulePanelMask.bounds.Contains(x, y)) {
                // Any click, press or wheel movement over the panel marks the input as used by a
                // menu so the galaxy view behind does not react to it.
                if (((click | leftmousedown) || scrolldif != 0) || (rightmousedown | rightclick) || scrollingpanel) {
                    Shared.interactedWithMenu = true;
                }
                //scrolling
                if (click && scrollnotch.bounds.Contains(x, y)) {
                    scrollingpanel = true;
                }

                //stop scrolling if mouse release
                if (scrollingpanel && clickRelease) {
                    scrollingpanel = false;
                }
                var mouseScrolling = false;
                var offset = 0;
                // The wheel counts only inside the window's final bounds.
                if (finalBounds.Contains(x, y) && scrolldif != 0) {
                    mouseScrolling = true;
                }
                // Example: a pending scroll of 30 gives steps of 5, 4, 3, 3, 2, 2, then 1 per
                // frame until it reaches 0. A negative target steps by at least -1 the same way.
                if (smoothScroll) {
                    if (smoothScrollingTo < 0) {
                        offset = Math.Min((smoothScrollingTo)/6, -1);
                    }
                    else {
                        offset = Math.Max((smoothScrollingTo)/6, 1);
                    }
                    smoothScrollingTo -= offset;
                    if (smoothScrollingTo == 0) {
                        smoothScrollingTo = 0;
                        smoothScroll = false;
                    }
                }
                // Wheel down (negative scrolldif) lowers offset, which raises the list offset and
                // scrolls the content up. Nothing moves when the list fits (max of 0 or less).
                if (mouseScrolling) {
                    if (scrolldif != 0) {
                        //up/down
                        if (moduleWindowScrollDownMax > 0) {
                            if (scrolldif < 0) {
                                offset -= moduleListScrollIncrement;
                            }
                            else if (scrolldif > 0) {
                                offset += moduleListScrollIncrement;
                            }
                        }
                    }
                }
                else {
                    if (scrollingpanel) {
                        if (ydif != 0) {
                            //up/down
                            if (moduleWindowScrollDownMax > 0) {
                                // Notch drags are converted into list movement. With a factor of
                                // 0.5, a ydif of 10 makes offset -20, which raises the list offset
                                // by 20 and moves the notch 10 pixels, so notch and cursor travel
                                // together.
                                offset -= (int) (ydif/moduleListScrollFactorForNotch);
                            }
                        }
                    }
                }
                // Clamps the list offset to 0..moduleWindowScrollDownMax. For example, with a max
                // of 368, an offset of 360 plus a 20-pixel step becomes 368.
                if (offset != 0) {
                    moduleListScrollOffset -= offset;
                    if (moduleListScrollOffset > moduleWindowScrollDownMax) {
                        offset -= (moduleWindowScrollDownMax - moduleListScrollOffset);
                        moduleListScrollOffset = moduleWindowScrollDownMax;
                    }
                    if (moduleListScrollOffset < 0) {
                        offset += moduleListScrollOffset;
                        moduleListScrollOffset = 0;
                    }
                    // The notch moves by offset times factor from its resting y; at an offset of
                    // 368 and factor 0.5 it sits 184 pixels lower.
                    scrollnotch.bounds = new Rectangle(scrollnotch.bounds.X,
                        scrollnotch.originalBounds.Y + (int) (moduleListScrollOffset*moduleListScrollFactorForNotch),
                        scrollnotch.bounds.Width, scrollnotch.bounds.Height);
                }

                //Do mouseover/click handling for whichever tab is activated
                if (statsTab.activated) {
                    HandleStatsTab(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
                }
                if (friendlyShipsTab.activated) {
                    HandleFriendlyShipsTab(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
                }
                if (enemyShipsTab.activated) {
                    HandleEnemyShipsTab(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
                }
            }
            // The scrap confirmation dialog is updated every frame whether or not it is open.
            confirmScrapShips.Update();
            var noneOnes = true;
            for (var i = 0; i < selectedShips.Count; i++) {
                if (selectedShips[i]) {
                    noneOnes = false;
                }
            }
            // With no ship selected, the scrap button is turned off and the refund preview
            // cleared.
            if (selectedShips.Count == 0 | noneOnes) {
                scrapShipsButton.activated = false;
                moneyScrap = 0;
                metalScrap = 0;
            }
            if (confirmScrapShips.isActive) {
                var result = confirmScrapShips.HandleInput();
                // On confirm, each selected ship is marked Unexist and loses its captain, then
                // removed from every fleet. The lists are rebuilt and the money refund computed by
                // JustSelectedShip is credited.
                if (result == DialogResult.CONFIRM) {
                    for (var i = 0; i < selectedShips.Count; i++) {
                        if (selectedShips[i]) {
                            shipsByRace[Level.myRace][i].state = Ship.ShipState.Unexist;
                            shipsByRace[Level.myRace][i].captain = null;
                            MainUI.uiUpdateShipCaptains = true;
                        }
                    }
                    for (var i = 0; i < Level.fleets.Count; i++) {
                        for (var j = 0; j < Level.fleets[i].ships.Count; j++) {
                            if (Level.fleets[i].ships[j].state == Ship.ShipState.Unexist) {
                                // The j-- steps back so the ship that moves into the freed slot is
                                // also checked, as long as RemoveShip takes the ship out of that
                                // same list.
                                Level.fleets[i].RemoveShip(Level.fleets[i].ships[j--]);
                            }
                        }
                    }
                    // Fleets are merged and this window's lists rebuilt before command points are
                    // recounted, so the scrapped ships are gone by then.
                    Level.MergeFleets();
                    UpdateShipsEtc();
                    Level.UpdateCommandPoints(Level.myRace);


                    Level.races[Level.myRace].spaceMoney += moneyScrap;
                }
            }
            // A change of hovered planet restarts the tooltip timer and closes any tooltip already
            // open, so it does not stay on the previous planet.
            if (!(planetOvered == mouseoverPlanet)) {
                mouseoverPlanet = planetOvered;
                mouseoverPlanetTimer = Shared.time.TotalGameTime.TotalMilliseconds;
                if (MainUI.tooltips.opened) {
                    MainUI.tooltips.ForceClose();
                    forcedOpen = false;
                }
            }
            var mouseoverDuration = Shared.time.TotalGameTime.TotalMilliseconds - mouseoverPlanetTimer;
            // Only a real, non-asteroid planet gets the hand cursor and the delayed tooltip;
            // otherwise the timer keeps restarting every frame.
            if (star != null && star.planets != null && mouseoverPlanet >= 0 && mouseoverPlanet < star.planets.Count &&
                star.planets[mouseoverPlanet].environmentType != Planet.EnvironmentType.AsteroidField) {
                Game1.cursor = Microsoft.Xna.Framework.Input.MouseCursor.Hand;
                if (mouseoverDuration > GameOptions.timerTooltipTimer)
                    if (!MainUI.tooltips.opened) {
                        // The tooltip's hover area is an 80-pixel scaled square centred on the
                        // cursor.
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.GalaxyTooltipPlanet, "", "", "",
                            star.planets[mouseoverPlanet],
                            new Rectangle((int) (x - (40*Shared.uiScale)), (int) (y - (40*Shared.uiScale)),
                                (int) (80*Shared.uiScale), (int) (80*Shared.uiScale)), false);
                        forcedOpen = true;
                    }
            }
            else {
                mouseoverPlanetTimer = Shared.time.TotalGameTime.TotalMilliseconds;
            }
            // A click on the claim icon claims an unclaimed star while claims remain, or releases
            // the player's own claim on a system where the player owns no planet. Both update the
            // race's claim count and the icon.
            if (click && claimIcon.Contains(x, y)) {
                if (star.starClaim < 0 && Level.races[Level.myRace].starClaimsLeft > 0) {
                    star.Claim(Level.myRace);
                    Level.races[Level.myRace].UpdateStarClaims();
                    UpdateClaimIcon();
                    //unhighlight it
                    MainUI.tooltips.ForceClose();
                }
                else if (star.starClaim == Level.myRace && !star.Owner(Level.myRace)) {
                    star.starClaim = -1;
                    Level.races[Level.myRace].UpdateStarClaims();
                    UpdateClaimIcon();
                    MainUI.tooltips.ForceClose();
                }
            }
            // Every radial menu is polled. The returned string names the action and the planet,
            // and any non-empty result marks the click as used.
            var buttonPressed = -1;
            for (var i = 0; i < radialMenus.Length; i++) {
                var result = radialMenus[i].HandleInput(x, y, click, rightclick);
                // The planet index is the text after the prefix, so "Open Planet 4" opens planet 4
                // of this star.
                if (result.StartsWith("Open Planet ")) {
                    GalaxyScreen.instance.OpenPlanet(starNumber, int.Parse(result.Replace("Open Planet ", "")));
                }
                if (result.StartsWith("Scan Planet ")) {
                    if (hasPlayerGotSurveyShip) {
                        GalaxyScreen.instance.SendSurveyShipToPlanet(starNumber,
                            int.Parse(result.Replace("Scan Planet ", "")), Level.myRace);
                    }
                }
                if (result.StartsWith("Spy Planet ")) {
                    GalaxyScreen.instance.SendSpyToPlanet(starNumber,
                        int.Parse(result.Replace("Spy Planet ", "")), Level.myRace);
                }
                if (result.StartsWith("Colonise Planet ")) {
                    if (hasPlayerGotColonyShips) {
                        GalaxyScreen.instance.SendColonyShip(starNumber, int.Parse(result.Replace("Colonise Planet ", "")),
                            Level.myRace);
                    }
                }
                // Bomb opens the planet view, the same as Enter.
                if (result.StartsWith("Bomb Planet ")) {
                    GalaxyScreen.instance.OpenPlanet(starNumber,
                        int.Parse(result.Replace("Bomb Planet ", "")));
                }
                if (result.Length > 0) {
                    buttonPressed = 0;
                }
            }
            openingPane = -1;
            // Right click with no menu command: closes the open menu when clicking its own planet
            // or empty space, otherwise opens the hovered planet's menu.
            if (rightclick && buttonPressed == -1) {
                if (infoPlanet >= 0 && (infoPlanet == planetOvered || planetOvered == -1)) {
                    DeActivateAllPlanetButtons();
                }
                else if (planetOvered >= 0) {
                    CheckForColonyAndSurveyShips();
                    ActivatePlanetButtons(planetOvered);
                    planetHasBeenClicked = true;
                    openPaneCounter = 0;
                    openingPane = -1;
                }
            }
            // A left click on a planet opens the planet view when the player owns it, has ships in
            // orbit, a survey ship or spy satellite there, or spies installed. The first matching
            // case wins.
            if (click && buttonPressed == -1) {
                if (planetOvered >= 0) {
                    CheckForColonyAndSurveyShips();
                    // While resources are being exported a left click on a planet does nothing
                    // here; DrawPlanetExportInfo handles those clicks.
                    if (Game1.galaxyScreen.exportingResources) {
                    }
                    else if (star.planets[planetOvered].exists && star.planets[planetOvered].owner == Level.myRace) {
                        GalaxyScreen.instance.OpenPlanet(starNumber, planetOvered);
                    } //player owns planet
                    else if (star.planets[planetOvered].exists && star.planets[planetOvered].owner != Level.myRace &&
                             hasPlayerGotShipsInOrbit) {
                        // When tutorials exist, an orbit click opens only planets owned by some
                        // race; unowned ones stay closed.
                        if (TutorialPopup.tutorials == null || TutorialPopup.tutorials.Count == 0 ||
                            star.planets[planetOvered].owner >= 0) {
                            GalaxyScreen.instance.OpenPlanet(starNumber, planetOvered);
                        }
                        //open planet screen to blitz if a player owns a planet
                    }
                    //player has a ship at the planet
                    else if (star.planets[planetOvered].exists && star.planets[planetOvered].surveyShipInOrbit != null &&
                             star.planets[planetOvered].surveyShipInOrbit.owner == Level.myRace) {
                        if (TutorialPopup.tutorials == null || TutorialPopup.tutorials.Count <= 0) {
                            GalaxyScreen.instance.OpenPlanet(starNumber, planetOvered);
                        }
                        //open planet screen if the player has a survey ship in orbit
                    }
                    //player has a spy satellite in orbit
                    else if (star.planets[planetOvered].exists && star.planets[planetOvered].spySatelliteInOrbit != null &&
                             star.planets[planetOvered].spySatelliteInOrbit[Level.myRace] != null) {
                        if (TutorialPopup.tutorials == null || TutorialPopup.tutorials.Count <= 0) {
                            GalaxyScreen.instance.OpenPlanet(starNumber, planetOvered);
                        }
                        //open planet screen if player has a spy in orbit
                    }
                    // player has a spy on planet
                    else if (star.planets[planetOvered].exists && star.planets[planetOvered].spiesInstalled != null &&
                             star.planets[planetOvered].spiesInstalled.Length > 0 &&
                             star.planets[planetOvered].spiesInstalled[Level.myRace] != null &&
                             star.planets[planetOvered].spiesInstalled[Level.myRace].Count > 0) {
                        GalaxyScreen.instance.OpenPlanet(starNumber,
                            planetOvered); //open planet screen if player has a spy on the planet
                    }
                }
            }
            // A used menu command closes all menus and reports 0, so base input handling is
            // skipped for this frame.
            if (buttonPressed != -1) {
                DeActivateAllPlanetButtons();
                panePlanet = -1;
                infoPlanet = -1;
                return buttonPressed;
            }
            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

        /// <summary>
        /// Queues an animated scroll of the panel; HandleInput applies it gradually, and only while
        /// the cursor is over the panel.
        /// </summary>
        internal void SmoothScroll(int scroll) {
            smoothScroll = true;
            smoothScrollingTo = scroll;
        }

        /// <summary>
        /// Shrinks the window toward the star's projected position when the star lies within the
        /// viewport's depth range, otherwise toward the window's own centre. The ship info window
        /// is closed and ship models unloaded.
        /// </summary>
        public override void Close(int frames) {
            var closeLocation = new Vector3(bounds.Center.X, bounds.Center.Y, 0);
            if (star.projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth) {
                closeLocation = star.projectedPosition;
            }
            var closeLocation2 = new Rectangle((int) closeLocation.X, (int) closeLocation.Y, 0, 0);
            AnimateTo(frames, closeLocation2);
            closing = true;

            Game1.galaxyScreen.shipInfoWindow.Close(GameOptions.timerWindowAnimationFrames);

            Shared.UnloadShipModels();
        }

        /// <summary>
        /// Hides the window at once with no animation, resetting both background and window to zero
        /// size and closing the ship info window immediately.
        /// </summary>
        internal void CloseInstantly() {
            background.activated = false;
            background.animating = false;
            background.percentageOfInitial = 0;
            percentageOfInitial = 0;
            activated = false;
            closing = false;
            Game1.galaxyScreen.shipInfoWindow.CloseInstantly();
            Shared.UnloadShipModels();
        }

        /// <summary>
        /// Recomputes the active tab's content height and rebuilds the scroll bar, then returns the
        /// list to the top. Each switch of tab therefore starts scrolled to the top.
        /// </summary>
        private void RefreshScrollbar() {
            if (friendlyShipsTab.activated) {
                // Friendly rows are ceil((ships - 1) / 4) + 2, each a button plus 20 scaled pixels
                // tall. For example, 5 ships give 1 + 2 = 3 rows, and 0 ships give 2.
                var listHeight = (int) (Math.Ceiling((shipsByRace[Level.myRace].Count - 1f)/buttonsWide) + 2)*
                                 (shipButton.bounds.Height + (int) (Shared.uiScale*20));
                CreateScrollBar(modulePanelMask.bounds.Height, listHeight);
            }
            else if (enemyShipsTab.activated) {
                var listHeight = 0;
                for (var i = 0; i < shipsByRace.Count; i++) {
                    if (shipsByRace[i].Count > 0) {
                        if (i != Level.myRace) {
                            // Each other race with ships gets (count - 1) / 4 + 2 rows in integer
                            // division, so 5 ships take 3 rows and 1 ship takes 2.
                            listHeight += (int) (shipsByRace[i].Count - 1)/buttonsWide + 2;
                        }
                    }
                }
                listHeight = listHeight*(shipButton.bounds.Height + (int) (Shared.uiScale*20));
                CreateScrollBar(modulePanelMask.bounds.Height, listHeight);
            }
            else if (statsTab.activated) {
                // The stats height is the trade route estimate plus a sixth of it, plus either the
                // icon row and headers when the player has colonised planets here, or a fifth of
                // the panel for the empty message.
                var planetcounter = 0;
                for (var i = 0; i < star.planets.Count; i++) {
                    if (star.planets[i].exists && star.planets[i].colonies.Count > 0 && star.planets[i].owner == Level.myRace) {
                        planetcounter++;
                    }
                }
                var listHeight = 0;
                listHeight += tradeRouteWindow.estimatedHeight;
                listHeight += tradeRouteWindow.estimatedHeight/6;
                // With no trade routes, a fifth of the panel is added as room for an empty
                // message.
                if (tradeRouteWindow.tradeRoutes.Count == 0) {
                    listHeight += modulePanelMask.bounds.Height/5;
                }
                if (planetcounter > 0) {
                    listHeight += iconBox.bounds.Height;
                    listHeight += bigHeader.bounds.Height*2;
                    listHeight += (int) (10*Shared.uiScale)*6;
                }
                else {
                    listHeight += modulePanelMask.bounds.Height/5;
                }
                CreateScrollBar(modulePanelMask.bounds.Height, listHeight);
            }
            else {
                CreateScrollBar(0, 0);
            }
            moduleListScrollOffset = 0;
        }

        /// <summary>
        /// Acts on what DrawEnemyShipsTab recorded during the last draw: a right click opens the
        /// hovered ship's info, and a click on an interceptable race queues an attack popup.
        /// </summary>
        private void HandleEnemyShipsTab(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown,
            int x, int y, int xdif, int ydif) {
            if (modulePanelMask.Contains(x, y)) {
                if (((mouseOverShip >= 0) & (rightclick)) && mouseOverShipRaceID >= 0) {
                    Game1.galaxyScreen.shipInfoWindow.Open(shipsByRace[mouseOverShipRaceID][mouseOverShip], bounds);
                }
                if ((mouseOverCombat >= 0) & (click)) {
                    // The popup carries both fleets, the target race's diplomat portrait and a
                    // jingle, and is queued rather than shown at once.
                    var popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.AttackInSpace);
                    popupInfo.attackInSpaceAttackFleet = mouseOverCombatMyFleet;
                    popupInfo.attackInSpaceDefenseFleet = mouseOverCombatEnemyFleet;
                    popupInfo.attackInSpace = true;
                    popupInfo.AddImage(Race.raceImages[Level.races[mouseOverCombat].name].diplomat, 0.2f, false,
                        new Vector2(0.05f, 0.1f));
                    popupInfo.AddJingle("Jingle Enemies Attacking", 0.5f);
                    MainUI.popupQueue.Add(popupInfo);
                }
            }
        }

        /// <summary>
        /// Handles selection, select-all, shipyard and scrap clicks on the friendly tab, keeping
        /// newFakeFleet in step with selectedShips.
        /// </summary>
        private void HandleFriendlyShipsTab(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown,
            int x, int y, int xdif, int ydif) {
            //Code for handling mouse input on your ship tab.
            if (modulePanelMask.Contains(x, y)) {
                // A click toggles the hovered ship's flag and adds it to or removes it from
                // newFakeFleet to match.
                if (((mouseOverShip >= 0) & (click)) && shipsByRace[Level.myRace][mouseOverShip] != null) {
                    selectedShips[mouseOverShip] = !selectedShips[mouseOverShip];
                    if (selectedShips[mouseOverShip]) {
                        newFakeFleet.AddShip(shipsByRace[Level.myRace][mouseOverShip]);
                    }
                    else {
                        newFakeFleet.RemoveShip(shipsByRace[Level.myRace][mouseOverShip]);
                    }
                    JustSelectedShip();
                }
                else if (((mouseOverShip >= 0) & (rightclick))) {
                    Game1.galaxyScreen.shipInfoWindow.Open(shipsByRace[Level.myRace][mouseOverShip], bounds);
                }
                // Select all works as a toggle: when already on it deselects and removes every
                // ship, otherwise it selects and adds every ship. Only ships whose state changes
                // are added or removed, so none is added twice.
                if (selectAllShipsButton.Contains(MouseHandler.x, MouseHandler.y) & click) {
                    for (var i = 0; i < selectedShips.Count; i++) {
                        if (selectAllShipsButton.activated) {
                            if (selectedShips[i]) {
                                newFakeFleet.RemoveShip(shipsByRace[Level.myRace][i]);
                            }
                            selectedShips[i] = false;
                        }
                        else {
                            if (!selectedShips[i]) {
                                newFakeFleet.AddShip(shipsByRace[Level.myRace][i]);
                            }
                            selectedShips[i] = true;
                        }
                    }
                    selectAllShipsButton.activated = !selectAllShipsButton.activated;
                    scrapShipsButton.activated = selectAllShipsButton.activated;
                    JustSelectedShip();
                }
                //open the player's shipyard
                if (shipyardButton.Contains(x, y) && click && shipyardButton.visible && !shipyardButton.grayedOut) {
                    // The shipyard opens only when the player has a shipyard reference at this
                    // star, with the design window reset to no ship and the first tab.
                    if (star.shipyardReference[Level.myRace] != null) {
                        ShipYardScreen.instance.designWindow.SelectedShip = -1;
                        ShipYardScreen.instance.designWindow.SelectedTab = 0;
                        Shared.OpenShipyard(star.shipyardReference[Level.myRace]);
                    }
                }
                // Scrapping needs confirmation; the dialog result is handled in HandleInput.
                if (scrapShipsButton.Contains(MouseHandler.x, MouseHandler.y) & click && scrapShipsButton.activated) {
                    confirmScrapShips.Open();
                }
            }
        }

        /// <summary>
        /// Updates the select-all and scrap buttons and the refund preview after the selection
        /// changes. noneOnes stays true only when every ship is selected, and oneOnes when at least
        /// one is.
        /// </summary>
        private void JustSelectedShip() {
            var noneOnes = true;
            var oneOnes = false;
            for (var i = 0; i < selectedShips.Count; i++) {
                if (!selectedShips[i]) {
                    noneOnes = false;
                }
                if (selectedShips[i]) {
                    oneOnes = true;
                }
            }
            selectAllShipsButton.activated = noneOnes;
            scrapShipsButton.activated = oneOnes;
            metalScrap = 0;
            moneyScrap = 0;
            for (var i = 0; i < selectedShips.Count; i++) {
                if (selectedShips[i]) {
                    if (shipsByRace[Level.myRace][i].shipDesign != null) {
                        metalScrap += shipsByRace[Level.myRace][i].shipDesign.metalCost;
                        moneyScrap += shipsByRace[Level.myRace][i].shipDesign.moneyCost;
                    }
                }
            }
            // Refund example: ships costing 100 metal / 60 money and 50 metal / 30 money give 150
            // / 4 = 37 metal and 90 / 2 = 45 money. Ships without a design add nothing.
            metalScrap /= 4;
            moneyScrap /= 2;
        }

        private void HandleStatsTab(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown,
            int x, int y, int xdif, int ydif) {
        }

        /// <summary>
        /// Shrinks the window back onto the star's screen position over 500 and closes the radial
        /// menus. The ship info window is closed even when this window was not open.
        /// </summary>
        public void CloseWindow() {
            if (star != null && activated) {
                background.StartAnimating();
                var starV3 = Shared.cameraGalaxy.Viewport.Project(star.StarPosition, Shared.cameraGalaxy.projection,
                    Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
                AnimateTo(500, new Rectangle((int) starV3.X, (int) starV3.Y, 0, 0));
                closing = true;
                DeActivateAllPlanetButtons();
            }
            if (Game1.galaxyScreen.shipInfoWindow != null && Game1.galaxyScreen.shipInfoWindow.background.activated) {
                Game1.galaxyScreen.shipInfoWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
        }

        /// <summary>
        /// Renders fresh sun and planet frames; the hovered planet is passed so the renderer can
        /// mark it.
        /// </summary>
        public void ReDrawFrames() {
            sunFrame = systemRenderer.Draw(transition, planetOvered);
            planetFrame = systemRenderer.DrawPlanets(transition, planetOvered);
        }

        /// <summary>
        /// Draws the window for this frame and, while it is not animating, records hover state for
        /// HandleInput (planetOvered, mouseOverShip, mouseOverCombat). Sun and planet frames fade
        /// in over the second half of the open animation.
        /// </summary>
        public void Draw(Color color, bool thisIsTopWindow, float fadeStarPlanetFrames) {
            // As the top window only the plain background is drawn.
            if (thisIsTopWindow) {
                SpriteBatchXNA.Draw(background.whiteImage, bounds, color);
                return;
            }
            if (sunFrame == null || planetFrame == null || !activated) {
                return;
            }
            lock (lockShipsByRace) {
                // Rebuilds the ship lists when they are missing or shorter than the current race
                // or ship counts, for example after fleets arrived since the last rebuild.
                if ((selectedShips == null || shipsByRace.Count < Level.races.Count) ||
                    selectedShips.Count < shipsByRace[Level.myRace].Count) {
                    UpdateShipsEtc();
                }
                // Alpha is 0 until transition passes 0.5 and then rises to 1, so a transition of
                // 0.75 gives 0.5. The star and planet colour is further scaled by
                // fadeStarPlanetFrames.
                var colourReduced = new Color(color.R/255f, color.G/255f, color.B/255f, Math.Max(transition - 0.5f, 0)*2);
                var colourWhiteTransparent = new Color(1, 1, 1, Math.Max(transition - 0.5f, 0)*2*fadeStarPlanetFrames);
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);
                base.Draw(Color.White, colourReduced);
                
                // During the open or close animation only the window frame is drawn.
                if (animating || thisIsTopWindow) {
                    SpriteBatchXNA.End();
                    return;
                }
                //planets
                if (star.visited[Level.myRace] || GameOptions.CHEAT_OMNISCIENT) {
                    // Planets are drawn only for a star the player has visited, or when the
                    // omniscient cheat is on.
                    SpriteBatchXNA.Draw(planetFrame,
                        new Rectangle(bounds.X, bounds.Y, (int) (planetFrame.Width*transition*Shared.uiScale),
                            (int) (planetFrame.Height*transition*Shared.uiScale)), colourWhiteTransparent);
                }

                SpriteBatchXNA.End();
                //sun
                var xOffset = (int) (Shared.uiScale*1.5f);
                var yOffset = (int) (Shared.uiScale*1.5f);
                // The sun is drawn with additive blending, offset 1.5 scaled pixels right and
                // down.
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive);
                SpriteBatchXNA.Draw(sunFrame,
                    new Rectangle(bounds.X + xOffset, bounds.Y + yOffset, (int) (sunFrame.Width*transition*Shared.uiScale),
                        (int) (sunFrame.Height*transition*Shared.uiScale)), colourWhiteTransparent);

                SpriteBatchXNA.End();
                // Tabs, overlays and the panel are drawn only once the window is still and the
                // ship info window is not showing.
                if (!animating && !Game1.galaxyScreen.shipInfoWindow.shouldDraw) {
                    // The tab row sits just above the panel mask, with a 15-pixel scaled gap.
                    var location = new Vector2(bounds.X + 11*Shared.uiScale,
                        bounds.Bottom - modulePanelMask.bounds.Height -
                        statsTab.bounds.Height - (Shared.uiScale*15));
                    var smallGap = (int) (16*Shared.uiScale);
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);
                    //top global tab
                    statsTab.grayedOut = false;
                    friendlyShipsTab.grayedOut = false;
                    enemyShipsTab.grayedOut = false;

                    // Hover is cleared first so it stays -1 for an unexplored star, where no
                    // planet overlays run.
                    planetOvered = -1;
                    // For an unexplored star the window shows long-range scans (if the race has
                    // that sensor), a placeholder title and greyed tabs. All tabs are turned off
                    // so no panel contents are drawn; HandleInput turns stats back on and this
                    // turns it off again each frame.
                    if (!star.visited[Level.myRace] && !GameOptions.CHEAT_OMNISCIENT) {
                        if (Level.races[Level.myRace].enableLongRangeSensors) {
                            DrawLongRangeScans(colourWhiteTransparent, colourReduced, (int) (bounds.X + sunFrame.Width*0.5f) + smallGap/2,
                                bounds.Bottom - modulePanelMask.bounds.Height);
                        }

                        var starNamePos = new Vector2((int) (bounds.X + sunFrame.Width*Shared.uiScale*0.5f) + smallGap/2,
                            (int) (bounds.Y + sunFrame.Height*Shared.uiScale*0.7f));
                        if (!star.temporalRift) {
                            Shared.DrawText(14, true, "Unexplored Star", starNamePos, new Color(0.7f, 0.7f, 0.7f, .7f),
                                Shared.CentreAxis.bothAxes);
                        }
                        else {
                            Shared.DrawText(14, true, "Temporal Rift", starNamePos, new Color(0.7f, 0.7f, 0.7f, .7f),
                                Shared.CentreAxis.bothAxes);
                        }
                        statsTab.grayedOut = true;
                        friendlyShipsTab.grayedOut = true;
                        enemyShipsTab.grayedOut = true;
                        statsTab.activated = false;
                        friendlyShipsTab.activated = false;
                        enemyShipsTab.activated = false;
                    }
                    else {
                        // The overlays run before the text so planetOvered is up to date.
                        DrawPlanetOverlays(thisIsTopWindow);
                        var starNamePos = new Vector2((int) (bounds.X + sunFrame.Width*Shared.uiScale*0.5f) + smallGap/3*2,
                            (int) (bounds.Y + sunFrame.Height*Shared.uiScale*0.075f));
                        Shared.DrawText(14, true, star.name, starNamePos, new Color(0.7f, 0.7f, 0.7f, .7f),
                            Shared.CentreAxis.bothAxes);
                        var startSizeTextPos = starNamePos + new Vector2(0, Shared.uiScale*20);
                        var startSizeText = "";
                        // Maps spectralClass 0 to 9 onto a label. Any other value leaves the label
                        // empty, and a temporal rift replaces the label and suppresses the line.
                        if (star.spectralClass == 9) {
                            startSizeText = "Black Hole";
                        }
                        if (star.spectralClass == 6) {
                            startSizeText = "Class A Star";
                        }
                        if (star.spectralClass == 7) {
                            startSizeText = "Class B Giant";
                        }
                        if (star.spectralClass == 8) {
                            startSizeText = "Neutron Star";
                        }
                        if (star.spectralClass == 3) {
                            startSizeText = "Class K5 Star";
                        }
                        if (star.spectralClass == 2) {
                            startSizeText = "Class K2 Star";
                        }
                        if (star.spectralClass == 0) {
                            startSizeText = "Class M Red Giant";
                        }
                        if (star.spectralClass == 1) {
                            startSizeText = "Class M Red Dwarf";
                        }
                        if (star.spectralClass == 5) {
                            startSizeText = "Class F Star";
                        }
                        if (star.spectralClass == 4) {
                            startSizeText = "Class G Star";
                        }
                        if (star.temporalRift) {
                            startSizeText = "Temporal Rift";
                        }
                        else {
                            Shared.DrawText(10, true, "(" + startSizeText + ")", startSizeTextPos,
                            new Color(0.7f, 0.7f, 0.7f, .7f), Shared.CentreAxis.bothAxes);
                        }
                        // The claim icon is centred one icon size in from the window's top-left
                        // corner.
                        claimIcon.Move(bounds.X + claimIcon.bounds.Width, bounds.Y + claimIcon.bounds.Height);
                        claimIcon.Centre();
                        claimIcon.Draw(colourWhiteTransparent, colourWhiteTransparent);
                        
                    }
                    //line under tab buttons
                    SpriteBatchXNA.Draw(MainUI.line.whiteImage,
                        new Rectangle((int) location.X,
                            (int) location.Y - MainUI.line.bounds.Height + statsTab.bounds.Height + (int) (4*Shared.uiScale),
                            sunFrame.Width, MainUI.line.bounds.Height), Color.Black);
                    //stats tab button
                    statsTab.Move((int) location.X + smallGap/4, (int) location.Y);
                    statsTab.Draw(colourWhiteTransparent, colourReduced);
                    //friendly ships tab button
                    friendlyShipsTab.Move(statsTab.bounds.Right + smallGap/2, statsTab.bounds.Y);
                    friendlyShipsTab.Draw(colourWhiteTransparent, colourReduced);
                    //enemy ships tab button
                    enemyShipsTab.Move(friendlyShipsTab.bounds.Right + smallGap/2, friendlyShipsTab.bounds.Y);
                    enemyShipsTab.Draw(colourWhiteTransparent, colourReduced);
                    // Radial menus are drawn before the mask so they are not clipped to the panel.
                    for (var i = 0; i < radialMenus.Length; i++) {
                        radialMenus[i].Draw(colourWhiteTransparent, colourReduced);
                    }
                    // Export markers are also drawn before the mask; while exporting, the tab
                    // contents and scroll controls are not drawn.
                    if(Game1.galaxyScreen.exportingResources) {
                        DrawPlanetExportInfo();
                    }
                    //mask everything that is rendered in the tabs
                    DrawPanelMask();
                    // DrawPanelMask has already opened a stencil-clipped batch, so everything
                    // drawn in the tabs below is clipped to the panel.
                    if (Game1.galaxyScreen.exportingResources) {
                        
                    } else {
                    if (statsTab.activated) {
                        DrawStatsTab(colourWhiteTransparent, colourReduced);
                    }
                    if (friendlyShipsTab.activated) {
                        DrawFriendlyShipsTab(colourWhiteTransparent, colourReduced);
                    }
                    if (enemyShipsTab.activated) {
                        DrawEnemyShipsTab(colourWhiteTransparent, colourReduced);
                    }
                    // The track is redrawn each frame as inactive and unhighlighted; the buttons
                    // and notch draw with their own states.
                    scrollbar.additiveHighlight = false;
                    scrollbar.mouseoverOnActivated = true;
                    scrollbar.activated = false;
                    scrollbar.Draw();
                    scrolldown.Draw();
                    scrollup.Draw();
                    scrollnotch.Draw();
                }
                    // Ends the batch that DrawPanelMask began.
                    SpriteBatchXNA.End();
                }
            }
        }

        /// <summary>
        /// Sets up clipping for the tab contents. It ends the open batch, clears stencil to 0, and
        /// writes the mask image into the stencil with alpha testing so only its opaque pixels
        /// count. It then leaves a batch open that draws only where the stencil was written, and
        /// the caller must end it.
        /// </summary>
        private void DrawPanelMask() {
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Draws one block per other race with visible ships: the race hex in the first grid slot,
        /// then its ships. It records hovered ship and interceptable race for HandleEnemyShipsTab.
        /// Each block is drawn in three passes (button backgrounds, 3D models, text) because models
        /// cannot go through the sprite batch.
        /// </summary>
        private void DrawEnemyShipsTab(Color white, Color uiColor) {
            mouseOverCombat = -1;
            mouseOverShip = -1;
            mouseOverCombatMyFleet = null;
            mouseOverCombatEnemyFleet = null;
            // The attacking fleet is built from all the player's ships here on every draw, ready
            // for a click.
            mouseOverCombatMyFleet = new Fleet(Level.myRace, starNumber, shipsByRace[Level.myRace]);
            // Stays true when the player has no ships here, which also blocks interception.
            var noneHaveAnyWeapons = true;
            for (var i = 0; i < shipsByRace[Level.myRace].Count; i++) {
                if (shipsByRace[Level.myRace][i].weapons.Count > 0) {
                    noneHaveAnyWeapons = false;
                }
            }
            var bigGap = (int) (16*Shared.uiScale);
            // Ships start two gaps in from the stats tab and below it, shifted up by the scroll
            // offset.
            var location = new Vector2(statsTab.bounds.X + bigGap + bigGap,
                statsTab.bounds.Bottom + bigGap - moduleListScrollOffset);
            var thisLocationx = (int) location.X;
            var thisLocationy = (int) location.Y;
            var currentLocationx = thisLocationx;
            var currentLocationy = thisLocationy;
            var otherShips = new Color(0.7f, 0.7f, 0.7f, .7f);
            var otherShipsIntercept = new Color(1f, 0.4f, 0.4f, .7f);
            var widthSpace = shipButton.bounds.Width + bigGap;
            var heightSpace = shipButton.bounds.Height + bigGap;
            var foundSomethingElse = 0;
            for (var race = 0; race < shipsByRace.Count; race++) {
                currentLocationx = thisLocationx;
                var thisYWouldBe = currentLocationy;
                var tempList = new List<Ship>();
                tempList.AddRange(shipsByRace[race]);
                if (tempList.Count == 0) {
                    continue;
                }
                // The player's own race is skipped; foundSomethingElse counts the races that do
                // get a block.
                if (race != Level.myRace) {
                    //first we will draw the overlay
                    foundSomethingElse++;
                    shipButton.Move(currentLocationx, currentLocationy);

                    // The hex is drawn at half its image size, centred on the first grid slot.
                    var hexWidth = (int) (Shared.uiScale*Level.races[race].images.diplomacyHex.Width*0.5f);
                    var hexHeight = (int) (Shared.uiScale*Level.races[race].images.diplomacyHex.Height*0.5f);
                    var locationOfSizedHex = new Rectangle(shipButton.bounds.Center.X - hexWidth/2,
                        shipButton.bounds.Center.Y - hexHeight/2,
                        hexWidth, hexHeight);
                    SpriteBatchXNA.Draw(Level.races[race].images.diplomacyHex, locationOfSizedHex,
                        new Color(1, 1, 1, 1));
                    
                    // Lightens the race colour halfway toward white, so pure red (1, 0, 0) becomes
                    // (1, 0.5, 0.5), for the pulsing hover overlay.
                    var colorOverlay = Level.races[race].colour.ToVector3()*0.5f + new Vector3(0.5f, 0.5f, 0.5f);
                    if (shipsByRace[race].Count > 0 && locationOfSizedHex.Contains(MouseHandler.x, MouseHandler.y)) {
                        var playerHasControlOfHomeworldOrSystem = false;
                        for (var i = 0; i < star.planets.Count; i++) {
                            if (star.planets[i].owner == race) {
                                playerHasControlOfHomeworldOrSystem = true;
                            }
                        }
                        // A fleet cannot be intercepted when its race owns any planet in this
                        // system or none of the player's ships have weapons; the hex is then
                        // greyed and crossed out with an explanation.
                        if (playerHasControlOfHomeworldOrSystem | noneHaveAnyWeapons) {
                            SpriteBatchXNA.Draw(Level.races[race].images.diplomacyHex, locationOfSizedHex,
                                new Color(0.5f, 0.5f, 0.5f, 0.5f));
                            SpriteBatchXNA.Draw(eliminatedHexBig, locationOfSizedHex,
                                new Color(1, 1, 1, 1));
                        }
                        if (noneHaveAnyWeapons) {
                            Shared.DrawTextInBox(11, true, "No Ships Available To Intercept",
                                locationOfSizedHex, Color.White, Shared.CentreAxis.bothAxes, true);
                            
                        }
                        else if (playerHasControlOfHomeworldOrSystem) {
                            Shared.DrawTextInBox(11, true, "Can't Intercept Fleet With Planets In System",
                                locationOfSizedHex, Color.White, Shared.CentreAxis.bothAxes, true);

                        }
                        else {
                            // Only an interceptable hover sets the enemy fleet and
                            // mouseOverCombat, which HandleEnemyShipsTab needs to queue the
                            // attack.
                            mouseOverCombatEnemyFleet = new Fleet(race, starNumber, shipsByRace[race]);
                            SpriteBatchXNA.Draw(Level.races[race].images.diplomacyHex, locationOfSizedHex,
                                new Color(colorOverlay.X, colorOverlay.Y, colorOverlay.Z,
                                    Shared.pulse));
                            Shared.DrawTextInBox(11, true, "Intercept Fleet In Empty Space",
                                locationOfSizedHex, Color.White, Shared.CentreAxis.bothAxes, true);
                            mouseOverCombat = race;
                        }
                    }

                    // The first ship goes one slot right of the hex.
                    currentLocationx += shipButton.bounds.Width + bigGap;
                    //next for loop is drawing button backgrounds
                    
                    for (var i = 0; i < tempList.Count; i++) {
                        // Hidden ships are skipped in all three passes, so they are neither drawn
                        // nor hoverable.
                        if (!shipsByRaceVisible[race][i]) {
                            continue;
                        }
                        shipButton.mouseoverOnActivatedAndMouseover = true;
                        shipButton.activated = false;
                        shipButton.grayedOut = true;
                        shipButton.Move(currentLocationx, currentLocationy);
                        shipButton.parent = modulePanelMask;
                        shipButton.Draw(otherShips, otherShips, 1, i);
                        if (shipButton.Contains(MouseHandler.x, MouseHandler.y)) {
                            mouseOverShip = i;
                            mouseOverShipRaceID = race;
                        }
                        
                        // With 4 columns the wrap fires after indices 2, 6, 10 and so on, moving
                        // back three slots and down a row. The first row therefore holds three
                        // ships beside the hex, and each later row holds four starting under the
                        // hex.
                        if ((i + 1)%buttonsWide == buttonsWide - 1) {
                            currentLocationx -= widthSpace*3;
                            currentLocationy += heightSpace;
                        }
                        else {
                            currentLocationx += widthSpace;
                        }
                    }
                    // Each race block ends 1.25 button heights below the top of its last row.
                    currentLocationy += shipButton.bounds.Height/4;
                    currentLocationy += shipButton.bounds.Height;
                    // The sprite batch is ended so 3D models can be drawn; the stencil state is
                    // set again so the models are also clipped to the panel.
                    SpriteBatchXNA.End();
                    //ship models for overlay, we need to switch back to stencil alpha.
                    GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);
                    GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                    currentLocationx = thisLocationx;
                    // Each pass returns to the block's top so models and labels land on the
                    // buttons drawn in the first pass.
                    currentLocationy = thisYWouldBe;

                    currentLocationx += shipButton.bounds.Width + bigGap;
                    Shared.lensFlarelightpos = new Vector3(-3, 0, 0);
                    for (var i = 0; i < tempList.Count; i++) {
                        if (!shipsByRaceVisible[race][i]) {
                            continue;
                        }
                        shipButton.Move(currentLocationx, currentLocationy);
                        tempList[i].Draw2D(Shared.cameraGalaxy,
                            new Vector2(currentLocationx + shipButton.bounds.Width/2,
                                currentLocationy + shipButton.bounds.Height/2),
                            new Vector3(30 + 60*Shared.bounce, 0, 0), 0.02f, 1f, i);
                        if ((i + 1)%buttonsWide == buttonsWide - 1) {
                            currentLocationx -= widthSpace*3;
                            currentLocationy += heightSpace;
                        }
                        else {
                            currentLocationx += widthSpace;
                        }
                    }
                    // A stencil-clipped batch is reopened for the text pass, and the caller ends
                    // it.
                    SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                    currentLocationx = thisLocationx;
                    currentLocationy = thisYWouldBe;

                    currentLocationx += shipButton.bounds.Width + bigGap;
                    //next for loop is drawing button backgrounds text
                    for (var i = 0; i < tempList.Count; i++) {
                        if (!shipsByRaceVisible[race][i]) {
                            continue;
                        }
                        shipButton.Move(currentLocationx, currentLocationy);
                        Shared.DrawTextInBox(10, true, tempList[i].name, new Rectangle(shipButton.bounds.X,
                            shipButton.bounds.Y + bigGap/8, shipButton.bounds.Width, shipButton.bounds.Height/3),
                            otherShips, Shared.CentreAxis.bothAxes, true);
                        // Ships with an FTL cap of 0 get a red "No FTL Drive" label.
                        if (tempList[i].ftlSpeedCap == 0) {
                            Shared.DrawTextInBox(10, true, "No FTL Drive", new Rectangle(shipButton.bounds.X + bigGap/2,
                                shipButton.bounds.Bottom - bigGap*2, shipButton.bounds.Width - bigGap, bigGap*2),
                                otherShipsIntercept, Shared.CentreAxis.bothAxes, true);
                        }
                        if ((i + 1)%buttonsWide == buttonsWide - 1) {
                            currentLocationx -= widthSpace*3;
                            currentLocationy += heightSpace;
                        }
                        else {
                            currentLocationx += widthSpace;
                        }
                    }
                    currentLocationy += shipButton.bounds.Height/4;
                    currentLocationy += shipButton.bounds.Height;
                    
                }
            }
            // With no other race present, a placeholder message fills the area.
            if (foundSomethingElse == 0) {
                Shared.DrawTextInBox(12, true, "No enemy ships detected",
                    new Rectangle(thisLocationx, thisLocationy, GameOptions.screenWidth - thisLocationx, (bounds.Bottom - thisLocationy)/2),
                    otherShips, Shared.CentreAxis.bothAxes, true);
            }
        }

        /// <summary>
        /// Draws the friendly tab: shipyard, select-all and scrap buttons, then the player's ship
        /// grid with selection highlights, 3D models, names and pending travel info. It records the
        /// hovered ship for HandleFriendlyShipsTab. It runs under the ship-list monitor and works
        /// on a copy of the player's list.
        /// </summary>
        private void DrawFriendlyShipsTab(Color white, Color uiColor) {
            mouseOverShip = -1;
            var bigGap = (int) (16*Shared.uiScale);
            var location = new Vector2(statsTab.bounds.X + bigGap + bigGap,
                statsTab.bounds.Bottom + bigGap - moduleListScrollOffset);
            var thisLocationx = (int) location.X;
            var thisLocationy = (int) location.Y;
            var currentLocationx = thisLocationx;
            var currentLocationy = thisLocationy;
            lock (lockShipsByRace) {
                var tempList = new List<Ship>();
                tempList.AddRange(shipsByRace[Level.myRace]);
                selectAllShipsButton.parent = modulePanelMask;
                scrapShipsButton.parent = modulePanelMask;
                shipyardButton.parent = modulePanelMask;
                var baseColour = new Color(0.7f, 0.7f, 0.7f, .7f);
                var errorColour = new Color(1f, 0.4f, 0.4f, .7f);
                var widthSpace = shipButton.bounds.Width + bigGap;
                var heightSpace = shipButton.bounds.Height + bigGap;
                var playerPlanetInSystem = false;
                for (var i = 0; i < star.planets.Count; i++) {
                    if (star.planets[i].owner == Level.myRace && star.planets[i].exists) {
                        playerPlanetInSystem = true;
                    }
                }

                if (star.shipyardReference[Level.myRace] != null) {
                    shipyardButton.grayedOut = false;
                }
                else {
                    shipyardButton.grayedOut = true;
                }
                if (!playerPlanetInSystem) {
                    shipyardButton.grayedOut = true;
                }
                shipyardButton.Move(currentLocationx, currentLocationy);
                // Without a shipyard reference for the player at this star the button is drawn
                // greyed with "No Shipyard".
                if (star.shipyardReference[Level.myRace] != null) {
                    shipyardButton.grayedOut = false;
                    shipyardButton.Draw();
                }
                else {
                    shipyardButton.grayedOut = true;
                    shipyardButton.Draw();
                    Shared.DrawTextInBox(12f, true, "No Shipyard", shipyardButton.bounds,
                        baseColour, Shared.CentreAxis.bothAxes, true);                    
                }
                currentLocationx += shipyardButton.bounds.Width + bigGap;
                // With no ships, select-all and scrap are greyed and switched off, and a message
                // is shown under the buttons.
                if (tempList.Count == 0) {
                    selectAllShipsButton.grayedOut = true;
                    scrapShipsButton.grayedOut = true;
                    selectAllShipsButton.activated = false;
                    scrapShipsButton.activated = false;
                    Shared.DrawTextInBox(12, true, "No Friendly Ships In System",
                            new Rectangle(modulePanelMask.bounds.X, shipyardButton.bounds.Bottom, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height/2),
                            baseColour, Shared.CentreAxis.bothAxes, true);
                }
                else {
                    selectAllShipsButton.grayedOut = false;
                    scrapShipsButton.grayedOut = false;
                }
                selectAllShipsButton.mouseoverOnActivatedAndMouseover = true;
                selectAllShipsButton.Move(currentLocationx, currentLocationy);
                // The select-all highlight follows its activated state, which JustSelectedShip
                // keeps equal to "every ship selected".
                if (selectAllShipsButton.activated) {
                    ScreenManager.AddHighlight(selectAllShipsButton, white);
                }
                else {
                    ScreenManager.RemoveHighlight(selectAllShipsButton);
                }
                selectAllShipsButton.Draw(white, white);
                if (tempList.Count == 0) {
                    Shared.DrawTextInBox(10, true, "Select All Ships", selectAllShipsButton.bounds,
                        baseColour, Shared.CentreAxis.bothAxes, true);
                }
                else {
                    Shared.DrawTextInBox(10, true, "Select All Ships", selectAllShipsButton.bounds,
                        white, Shared.CentreAxis.bothAxes, true);
                }
                currentLocationx += selectAllShipsButton.bounds.Width + bigGap;
                scrapShipsButton.mouseoverOnActivatedAndMouseover = true;
                scrapShipsButton.Move(currentLocationx, currentLocationy);
                // The ship grid starts one button row below the shipyard row.
                currentLocationx = thisLocationx;
                currentLocationy += shipyardButton.bounds.Height + bigGap;
                var selectedShipsCount = 0;
                for (var i = 0; i < tempList.Count; i++) {
                    shipButton.mouseoverOnActivatedAndMouseover = true;
                    shipButton.grayedOut = false;
                    shipButton.Move(currentLocationx, currentLocationy);
                    var drawColour = white;
                    // While a turn is ending the selection list is neither rebuilt nor counted.
                    if (!Shared.endingTurn) {
                        // If the ship count changed since the flags were built, all flags are
                        // rebuilt as unselected.
                        if (selectedShips.Count != tempList.Count) {
                            //our list has been disposed, lets reinit
                            selectedShips = new List<bool>();
                            foreach (var ship in tempList) {
                                selectedShips.Add(false);
                            }
                        }
                        if (selectedShips[i]) {
                            selectedShipsCount++;
                        }
                    }
                    shipButton.parent = modulePanelMask;
                    shipButton.Draw(drawColour, drawColour, 1, i);
                    if (shipButton.Contains(MouseHandler.x, MouseHandler.y)) {
                        mouseOverShip = i;
                        mouseOverShipRaceID = Level.myRace;
                    }
                    // Each button's highlight is keyed by an id taken from its index, so
                    // highlights for different ships stay apart.
                    if (selectedShips[i]) {
                        ScreenManager.AddHighlight(shipButton, Shared.blue, i + 19000);
                    }
                    else {
                        ScreenManager.RemoveHighlight(shipButton, i + 19000);
                    }
                    // Moves to the next slot with the same wrap test as the model and label
                    // passes, so all three line up.
                    if ((i + 1)%buttonsWide == buttonsWide - 1) {
                        currentLocationx -= widthSpace*3;
                        currentLocationy += heightSpace;
                    }
                    else {
                        currentLocationx += widthSpace;
                    }
                }
                currentLocationx = thisLocationx;
                currentLocationy = thisLocationy;
                // The refund icon is placed left of the button's centre by half the amount's text
                // width, so icon and number sit roughly centred together.
                var moneyTextsize = Shared.MeasureString(10, true, moneyScrap + "");
                if (tempList.Count == 0) {
                    Shared.DrawTextInBox(10, true, "Scrap Ships", new Rectangle(scrapShipsButton.bounds.X + bigGap/2,
                            scrapShipsButton.bounds.Y + bigGap/2, scrapShipsButton.bounds.Width - bigGap,
                            scrapShipsButton.bounds.Height/2),
                            baseColour, Shared.CentreAxis.bothAxes, true);
                }
                else {
                    Shared.DrawTextInBox(10, true, "Scrap Ships", new Rectangle(scrapShipsButton.bounds.X + bigGap/2,
                            scrapShipsButton.bounds.Y + bigGap/2, scrapShipsButton.bounds.Width - bigGap,
                            scrapShipsButton.bounds.Height/2),
                            white, Shared.CentreAxis.bothAxes, true);
                }
                // The scrap button is greyed whenever nothing is selected.
                scrapShipsButton.grayedOut = selectedShipsCount == 0;
                scrapShipsButton.Draw(white, white);
                // The money refund appears under the scrap button only while that button is
                // activated.
                if (scrapShipsButton.activated) {
                    var widthSpace12 = bigGap + bigGap/2;
                    var ironRect = new Rectangle(
                        (int) (scrapShipsButton.bounds.Center.X - moneyTextsize.X/2f - widthSpace12),
                        scrapShipsButton.bounds.Bottom - bigGap*2,
                        widthSpace12,
                        widthSpace12);
                    SpriteBatchXNA.Draw(moneyIcon.whiteImage, ironRect, Color.White);
                    Shared.DrawText(13, true, moneyScrap + "",
                        new Vector2(ironRect.Right + widthSpace12/4, ironRect.Center.Y),
                        Color.White, Shared.CentreAxis.yAxis);
                }
                // Ends the sprite batch for the 3D model pass; the stencil state keeps the models
                // clipped to the panel.
                SpriteBatchXNA.End();
                //ship models
                GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                currentLocationx = thisLocationx;
                currentLocationy = thisLocationy;
                currentLocationy += shipyardButton.bounds.Height + bigGap;
                Shared.lensFlarelightpos = new Vector3(-3, 0, 0);
                // Models use the same slot positions as the buttons above.
                for (var i = 0; i < tempList.Count; i++) {
                    shipButton.Move(currentLocationx, currentLocationy);
                    tempList[i].Draw2D(Shared.cameraGalaxy,
                        new Vector2(currentLocationx + shipButton.bounds.Width/2,
                            currentLocationy + shipButton.bounds.Height/2),
                        new Vector3(30 + 60*Shared.bounce, 0, 0), 0.02f, 1f, i);
                    if ((i + 1)%buttonsWide == buttonsWide - 1) {
                        currentLocationx -= widthSpace*3;
                        currentLocationy += heightSpace;
                    }
                    else {
                        currentLocationx += widthSpace;
                    }
                }

                // Text pass, in a new stencil-clipped batch that Draw ends.
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                currentLocationx = thisLocationx;
                currentLocationy = thisLocationy;
                currentLocationy += shipyardButton.bounds.Height + bigGap;
                for (var i = 0; i < tempList.Count; i++) {
                    shipButton.Move(currentLocationx, currentLocationy);
                    Shared.DrawTextInBox(10, true, tempList[i].name, new Rectangle(shipButton.bounds.X,
                        shipButton.bounds.Y + bigGap/8, shipButton.bounds.Width, shipButton.bounds.Height/3),
                        white, Shared.CentreAxis.bothAxes, true);
                    if (tempList[i].ftlSpeedCap == 0) {
                        Shared.DrawTextInBox(10, true, "No FTL Drive", new Rectangle(shipButton.bounds.X,
                            shipButton.bounds.Bottom - bigGap*2, shipButton.bounds.Width, bigGap*2),
                            errorColour, Shared.CentreAxis.bothAxes, true);
                    }
                    // Ships with a pending send show turns and destination, taken from the last
                    // confirmed fake fleet that contains the ship.
                    if (globalSendShips.Contains(tempList[i])) {
                        var fakeFleetIndex = -1;
                        for (var j = 0; j < fakeFleets.Count; j++) {
                            for (var k = 0; k < fakeFleets[j].ships.Count; k++) {
                                if (fakeFleets[j].ships[k] == tempList[i]) {
                                    fakeFleetIndex = j;
                                }
                            }
                        }
                        if (fakeFleetIndex != -1) {
                            //we found a fake fleet to tell user about
                            var turns = (int) (fakeFleets[fakeFleetIndex].testDistanceLeftToGo/
                                               (float) fakeFleets[fakeFleetIndex].testSpeed);
                            // A fleet going through its start star's wormhole to the destination
                            // arrives in 1 turn.
                            if (Level.galaxy.stars[fakeFleets[fakeFleetIndex].startStar].wormhole ==
                                fakeFleets[fakeFleetIndex].testDestinationStar) {
                                turns = 1;
                            }
                            var extraSLetter = "";
                            if (turns > 1) {
                                extraSLetter = "s";
                            }
                            var finalStar = Level.galaxy.stars[tempList[i].fakeFleetStarDest].name;
                            // Destinations the player has not visited are shown as "???".
                            if (!Level.galaxy.stars[tempList[i].fakeFleetStarDest].visited[Level.myRace]) {
                                finalStar = "???";
                            }
                            var timeColour = new Color(0.5f, 1, 0.5f, 1.0f);
                            // Autopilot legs add their turns, and the shown destination becomes
                            // the last star in the autopilot route.
                            if (fakeFleets[fakeFleetIndex].testAutoPilot != null &&
                                fakeFleets[fakeFleetIndex].testAutoPilot.Count > 0) {
                                for (var k = 0; k < fakeFleets[fakeFleetIndex].testAutoPilotTurns.Count; k++) {
                                    turns += fakeFleets[fakeFleetIndex].testAutoPilotTurns[k];
                                    var index = fakeFleets[fakeFleetIndex].testAutoPilot[
                                        fakeFleets[fakeFleetIndex].testAutoPilot.Count - 1];
                                    finalStar = Level.galaxy.stars[index].name;
                                    if (!Level.galaxy.stars[index].visited[Level.myRace]) {
                                        finalStar = "???";
                                    }
                                }
                            }
                            Shared.DrawTextInBox(10, true, turns + " turn" + extraSLetter + " to " + finalStar,
                                new Rectangle(shipButton.bounds.X + bigGap/2,
                                    shipButton.bounds.Bottom - bigGap*2, shipButton.bounds.Width - bigGap, bigGap*2),
                                timeColour, Shared.CentreAxis.bothAxes, true);
                        }
                    }
                    if ((i + 1)%buttonsWide == buttonsWide - 1) {
                        currentLocationx -= widthSpace*3;
                        currentLocationy += heightSpace;
                    }
                    else {
                        currentLocationx += widthSpace;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the stats tab: totals of research, tax and population across the player's
        /// colonised planets here, shown as three icon boxes, followed by the trade route window.
        /// Text uses a fixed 70% alpha white rather than the faded colour passed in.
        /// </summary>
        private void DrawStatsTab(Color white, Color uiColor) {
            var bigGap = (int) (16*Shared.uiScale);
            var baseColour = new Color(0.7f, 0.7f, 0.7f, .7f);
            white = new Color(1, 1, 1, .7f);
            // Stats begin level with the stats tab's left edge, shifted up by the scroll offset.
            var location = new Vector2(statsTab.bounds.X, statsTab.bounds.Bottom + bigGap - moduleListScrollOffset);
            var thisLocationx = (int) location.X;
            var thisLocationy = (int) location.Y;
            var currentLocationx = thisLocationx;
            var totalResearchIncrease = 0;
            var totalTaxIncrease = 0;
            var totalPopulation = 0;
            var totalPlanet = 0;

            // Only planets that exist, have colonies and belong to the player count. Research is
            // truncated per planet before it is added.
            for (var i = 0; i < star.planets.Count; i++) {
                if (star.planets[i].exists && star.planets[i].colonies.Count > 0 && star.planets[i].owner == Level.myRace) {
                    totalResearchIncrease += (int) star.planets[i].researchPerTurn;
                    totalTaxIncrease += star.planets[i].CalculateSpaceMoneyPerTurn();
                    totalPopulation += star.planets[i].populationStored;
                    totalPlanet += 1;
                }
            }
            bigHeader.Move(modulePanelMask.bounds.Center.X, thisLocationy + bigHeader.bounds.Height/2);
            bigHeader.Centre();
            bigHeader.Draw();
            Shared.DrawTextInBox(14, true, "Your Planet Stats:", bigHeader.bounds,
                white, Shared.CentreAxis.bothAxes, true);
            thisLocationy += bigHeader.bounds.Height + bigGap/2;
            // With no such planet, a message takes a sixth of the panel height in place of the
            // icons.
            if (totalPlanet == 0) {
                Shared.DrawTextInBox(12, true, "No Friendly Planets In System",
                    new Rectangle(modulePanelMask.bounds.X, thisLocationy, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height/6),
                        baseColour, Shared.CentreAxis.bothAxes, true);
                thisLocationy += modulePanelMask.bounds.Height/6;
            }
            else {
                // Three boxes, research, net tax and citizens, are laid left to right two text
                // spacings apart, each with a label on top, the icon in the middle half and the
                // value at the bottom.
                iconBox.mouseoverOnActivated = true;
                var baseSpacingForText = (int) (Shared.uiScale*10);
                thisLocationy += baseSpacingForText;
                iconBox.Move(bigHeader.bounds.X + baseSpacingForText/2, thisLocationy);
                iconBox.Draw(white, white);
                researchIcon.bounds = new Rectangle(iconBox.bounds.X + iconBox.bounds.Width/4,
                    iconBox.bounds.Y + iconBox.bounds.Height/4, iconBox.bounds.Width/2, iconBox.bounds.Height/2);
                researchIcon.Draw(white, white);
                Shared.DrawTextInBox(14, true, "Research:", new Rectangle(iconBox.bounds.X, iconBox.bounds.Y,
                    iconBox.bounds.Width, iconBox.bounds.Height/4), white, Shared.CentreAxis.bothAxes, true);
                Shared.DrawTextInBox(14, true, totalResearchIncrease + " RP",
                    new Rectangle(iconBox.bounds.X, iconBox.bounds.Bottom - iconBox.bounds.Height/4, iconBox.bounds.Width,
                        iconBox.bounds.Height/4), white, Shared.CentreAxis.bothAxes, true);

                iconBox.Move(iconBox.bounds.Right + baseSpacingForText*2, thisLocationy);
                iconBox.Draw(white, white);
                moneyIcon.bounds = new Rectangle(iconBox.bounds.X + iconBox.bounds.Width/4,
                    iconBox.bounds.Y + iconBox.bounds.Height/4, iconBox.bounds.Width/2, iconBox.bounds.Height/2);
                moneyIcon.Draw(white, white);
                Shared.DrawTextInBox(14, true, "Net Tax:", new Rectangle(iconBox.bounds.X, iconBox.bounds.Y,
                    iconBox.bounds.Width, iconBox.bounds.Height/4), white, Shared.CentreAxis.bothAxes, true);
                Shared.DrawTextInBox(14, true, totalTaxIncrease + " BC", new Rectangle(iconBox.bounds.X,
                    iconBox.bounds.Bottom - iconBox.bounds.Height/4, iconBox.bounds.Width, iconBox.bounds.Height/4), white,
                    Shared.CentreAxis.bothAxes, true);

                iconBox.Move(iconBox.bounds.Right + baseSpacingForText*2, thisLocationy);
                iconBox.Draw(white, white);
                populationIcon.bounds = new Rectangle(iconBox.bounds.X + iconBox.bounds.Width/4,
                    iconBox.bounds.Y + iconBox.bounds.Height/4, iconBox.bounds.Width/2, iconBox.bounds.Height/2);
                populationIcon.Draw(white, white);
                Shared.DrawTextInBox(14, true, "Citizens:", new Rectangle(iconBox.bounds.X, iconBox.bounds.Y,
                    iconBox.bounds.Width, iconBox.bounds.Height/4), white, Shared.CentreAxis.bothAxes, true);
                Shared.DrawTextInBox(14, true, totalPopulation + "", new Rectangle(iconBox.bounds.X,
                    iconBox.bounds.Bottom - iconBox.bounds.Height/4, iconBox.bounds.Width, iconBox.bounds.Height/4), white,
                    Shared.CentreAxis.bothAxes, true);
                thisLocationy += iconBox.bounds.Height + baseSpacingForText;
            }
            currentLocationx = bigHeader.bounds.X;
            var spacer = new Vector2(currentLocationx, thisLocationy);
            // The trade route window draws below the stats, clipped to the panel mask's bounds.
            tradeRouteWindow.Draw(white, uiColor, false, (int) spacer.X, (int) spacer.Y,
                modulePanelMask.bounds);
        }

        /// <summary>
        /// Shows three rows of 12 boxes summarising an unexplored system's resources when the race
        /// has long-range sensors. Metal is the sum of mineral rolls, organics the sum of food
        /// rolls, and technology adds uranium, toxic worlds, ruins, crashed ships and colonised
        /// planets. It returns the colour it was given.
        /// </summary>
        private Color DrawLongRangeScans(Color white, Color uiColor, int x, int y) {
            var hugeGap = (int) (16*Shared.uiScale);
            y += (hugeGap*2);
            if (Level.races[Level.myRace].enableLongRangeSensors) {
                // Shifts left by 3.5 eighths of the sun frame width, using integer division first,
                // so a width of 560 gives 70 * 3.5 = 245 pixels.
                x -= (int) ((sunFrame.Width/8)*3.5f);
                y += (hugeGap*3);
                Shared.DrawText(14, true, "Long-Range Scans:", new Vector2(friendlyShipsTab.bounds.Center.X, y - (hugeGap*3)),
                    new Color(0.7f, 0.7f, 0.7f, .7f), Shared.CentreAxis.bothAxes, true);

                var richFood = 0;
                var richMetal = 0;
                var richUranium = 0;
                var richAncient = 0;
                var totPlanets = 0;
                // Slots with no planet are skipped, so only existing planets add to the totals.
                for (var i = 0; i < star.planets.Count; i++) {
                    if (!star.planets[i].exists) {
                        continue;
                    }
                    totPlanets++;
                    richMetal += star.planets[i].mineralRoll;
                    richFood += star.planets[i].foodRoll;
                    richUranium += star.planets[i].uraniumnum;
                    if (star.planets[i].environmentType == Planet.EnvironmentType.Toxic) {
                        richUranium++;
                    }
                    richAncient += star.planets[i].ruins;
                    richAncient += star.planets[i].crashedship; //crashed ships are treated as ruins
                    if (star.planets[i].colonies != null && star.planets[i].colonies.Count > 0) {
                        richAncient++;
                    }
                }
                var white3 = new Color(0.5f, 0.5f, 0.5f, .5f);
                leftHeader.Move(x, y);
                leftHeader.AddText(12, true, "Minerals:", white, white);
                leftHeader.Draw(white, white);

                var possibleSize = hugeGap;
                // At scale 1 the boxes are 16 pixels wide every 21 pixels, starting 16 pixels
                // right of the header. A total of 5 lights boxes 0 to 4, and totals above 12
                // simply light all 12.
                for (var i = 0; i < 12; i++) {
                    if (i < richMetal) {
                        SpriteBatchXNA.Draw(smallIconBox.whiteImage,
                            new Rectangle(leftHeader.bounds.Right + hugeGap + (possibleSize + hugeGap/3)*i,
                                leftHeader.bounds.Y + hugeGap/4, possibleSize, leftHeader.bounds.Height - hugeGap/2),
                            white);
                    }
                    else {
                        SpriteBatchXNA.Draw(smallIconBox.whiteImage,
                            new Rectangle(leftHeader.bounds.Right + hugeGap + (possibleSize + hugeGap/3)*i,
                                leftHeader.bounds.Y + hugeGap/4, possibleSize, leftHeader.bounds.Height - hugeGap/2), white3);
                    }
                }
                y += leftHeader.bounds.Height + hugeGap/2;
                leftHeader.Move(x, y);
                leftHeader.AddText(12, true, "Organics:", white, white);
                leftHeader.Draw(white, white);
                for (var i = 0; i < 12; i++) {
                    if (i < richFood) {
                        SpriteBatchXNA.Draw(smallIconBox.whiteImage,
                            new Rectangle(leftHeader.bounds.Right + hugeGap + (possibleSize + hugeGap/3)*i,
                                leftHeader.bounds.Y + hugeGap/4, possibleSize, leftHeader.bounds.Height - hugeGap/2),
                            white);
                    }
                    else {
                        SpriteBatchXNA.Draw(smallIconBox.whiteImage,
                            new Rectangle(leftHeader.bounds.Right + hugeGap + (possibleSize + hugeGap/3)*i,
                                leftHeader.bounds.Y + hugeGap/4, possibleSize, leftHeader.bounds.Height - hugeGap/2), white3);
                    }
                }
                y += leftHeader.bounds.Height + hugeGap/2;
                leftHeader.Move(x, y);
                leftHeader.AddText(12, true, "Technology:", white, white);

                leftHeader.Draw(white, white);
                for (var i = 0; i < 12; i++) {
                    // The technology row lights one box per uranium, toxic world, ruin, crashed
                    // ship and colonised planet combined.
                    if (i < richUranium + richAncient) {
                        SpriteBatchXNA.Draw(smallIconBox.whiteImage,
                            new Rectangle(leftHeader.bounds.Right + hugeGap + (possibleSize + hugeGap/3)*i,
                                leftHeader.bounds.Y + hugeGap/4, possibleSize, leftHeader.bounds.Height - hugeGap/2),
                            white);
                    }
                    else {
                        SpriteBatchXNA.Draw(smallIconBox.whiteImage,
                            new Rectangle(leftHeader.bounds.Right + hugeGap + (possibleSize + hugeGap/3)*i,
                                leftHeader.bounds.Y + hugeGap/4, possibleSize, leftHeader.bounds.Height - hugeGap/2), white3);
                    }
                }
                y += leftHeader.bounds.Height + hugeGap/2;
            }
            return white;
        }

        /// <summary>
        /// While resources are being exported, marks each planet as a valid (blue Yes) or invalid
        /// (red No) destination. A left click on a valid one creates the trade route and ends
        /// export mode; hovering an invalid one can show why.
        /// </summary>
        private void DrawPlanetExportInfo() {
            if (star.visited[Level.myRace] || GameOptions.CHEAT_OMNISCIENT) {
                noTrade.mouseoverOnActivated = true;
                canTrade.mouseoverOnActivated = true;
                var v2Location = new Vector2();
                var planetRectangle = new Rectangle();
                // Planets are walked from last to first, and the method returns as soon as a route
                // is created, so later planets are skipped that frame.
                for (var i = star.planets.Count - 1; i >= 0; i--) {
                    if (star.planets[i].exists) {
                        //basically testing to see if its possible to export anything to this planet
                        var sunSize = (2.5f + star.planets[i].GetPlanetSize()*.3f)*.05f + 0.02f;
                        v2Location = new Vector2(star.planets[i].locTransformed.X*Shared.uiScale,
                            star.planets[i].locTransformed.Y*Shared.uiScale);
                        v2Location += new Vector2(bounds.X, bounds.Y);
                        // Markers grow with the square root of the planet's depth value and are
                        // never smaller than 8 scaled pixels. The height follows the Yes image's
                        // aspect ratio.
                        var sunSizex = (int) ((sunSize*.14f*Math.Sqrt(star.planets[i].locTransformed.Z*100) + 8)*
                                              Shared.uiScale);
                        var sunSizey = (int) ((sunSize*.14f*Math.Sqrt(star.planets[i].locTransformed.Z*100)*
                                               ((float) canTrade.whiteImage.Height/canTrade.whiteImage.Width) + 8)*
                                              Shared.uiScale);
                        planetRectangle = new Rectangle((int) v2Location.X - sunSizex/2,
                            (int) v2Location.Y - sunSizey/2, sunSizex, sunSizey);
                        var returnStatement = star.planets[i].CanTradeWith(Level.myRace,
                            GalaxyScreen.instance.exportingResourceStar,
                            GalaxyScreen.instance.exportingResourcePlanet);
                        if (returnStatement == Planet.CanTradeResponse.CanTrade) {
                            canTrade.DrawAt(Shared.blue, Shared.blue, planetRectangle);
                            if (canTrade.Contains(MouseHandler.x, MouseHandler.y) &&
                                MouseHandler.IsButtonPressed(MouseButton.LEFT)) {
                                var route = new TradeRoute(Level.myRace);
                                route.planetOrigin = GalaxyScreen.instance.exportingResourcePlanet;
                                route.starOrigin = GalaxyScreen.instance.exportingResourceStar;
                                route.starDestination = starNumber;
                                route.planetDestination = i;
                                // The route carries metal unless metal pods are disabled, then
                                // food, energy or colonists, in that order, whichever is enabled
                                // first. With none enabled it stays metal.
                                route.type = TradeRoute.TradeRouteType.Metal;
                                if (!Level.races[Level.myRace].enableMetalCargoPod) {
                                    if (Level.races[Level.myRace].enableFoodCargoPod) {
                                        route.type = TradeRoute.TradeRouteType.Food;
                                    }
                                    else if (Level.races[Level.myRace].enableEnergyCargoPod) {
                                        route.type = TradeRoute.TradeRouteType.Energy;
                                    }
                                    else if (Level.races[Level.myRace].enableColonistCargoPod) {
                                        route.type = TradeRoute.TradeRouteType.Colonists;
                                    }
                                }
                                // After adding the route, stats are updated and export mode is
                                // ended with flags telling the galaxy screen to switch back.
                                Level.tradeRoutes.Add(route);
                                Level.UpdateStats();
                                GalaxyScreen.instance.exportingResources = false;
                                Game1.galaxyScreen.justReOpened = true;
                                GalaxyScreen.instance.exportingResourcesSwitchBack = true;
                                // The singleplayer mission is checked at once, except while the
                                // end-of-turn method is running.
                                if (!Shared.executingEndTurnMethod) {
                                    if (Level.singleplayerMission.realMission) {
                                        Level.singleplayerMission.Evaluate();
                                    }
                                }
                                return;
                            }
                        }
                        else {
                            noTrade.DrawAt(Shared.red, Shared.red, planetRectangle);
                            if (noTrade.Contains(MouseHandler.x, MouseHandler.y)) {
                                var dripAmount = (int) (10*Shared.uiScale);
                                var colourError = new Color(1f, 0, 0, 0.75f);
                                var errorSpace = new Rectangle(planetRectangle.Right + dripAmount,
                                    planetRectangle.Center.Y - dripAmount*3, dripAmount*10, dripAmount*6);
                                // The error box sits right of the planet and flips to the left
                                // when it would reach past the right screen edge.
                                if (errorSpace.Contains(GameOptions.screenWidth, errorSpace.Center.Y)) {
                                    errorSpace = new Rectangle(planetRectangle.Left - dripAmount*10, planetRectangle.Center.Y - dripAmount*3, dripAmount*10, dripAmount*6);
                                }
                                // Only an out-of-range response shows text; the other responses
                                // show none.
                                switch (returnStatement) {
                                    case Planet.CanTradeResponse.NotOwnRace:
                                        break;
                                    case Planet.CanTradeResponse.OutOfRange:
                                        var dist =
                                            Vector3.Distance(
                                                Level.galaxy.stars[GalaxyScreen.instance.exportingResourceStar].StarPosition,
                                                Level.galaxy.stars[starNumber].StarPosition);
                                        // The distance is cut to two decimals, so 12.3456 becomes
                                        // 1234 and then 12.34.
                                        var round = (int) (dist*100);
                                        dist = round/100f;
                                        Shared.DrawTextInBox(10, true, "Out of range \n (" + dist + " ly)", errorSpace, colourError, Shared.CentreAxis.bothAxes, true);
                                        break;
                                    case Planet.CanTradeResponse.SamePlanet:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests planets against the cursor and draws their labels and status icons.
        /// planetOvered ends up as the planet, among those whose box contains the cursor, whose
        /// centre is closest to it.
        /// </summary>
        private void DrawPlanetOverlays(bool thisIsTopWindow) {
            planetOvered = -1;
            if (activated && !animating) {
                var v2Location = Vector2.Zero;
                var closestPlanet = float.MaxValue;
                if (star.visited[Level.myRace] || GameOptions.CHEAT_OMNISCIENT) {
                    // Runs from last to first; a planet replaces the current pick only when
                    // strictly closer, so on a tie the later index wins.
                    for (var i = star.planets.Count - 1; i >= 0; i--) {
                        if (star.planets[i].exists) {
                            var sunSize = (2.5f + star.planets[i].GetPlanetSize()*.3f)*.05f + 0.02f;
                            v2Location = new Vector2(star.planets[i].locTransformed.X*Shared.uiScale,
                                star.planets[i].locTransformed.Y*Shared.uiScale);
                            v2Location += new Vector2(bounds.X, bounds.Y);
                            // The hit box is a square whose side scales with planet size and the
                            // square root of its depth value, 1.5 times the base size. The boxes
                            // are stored in planetBounds.
                            var sunSizex = (int) (1.5*(sunSize*.24f*Math.Sqrt(star.planets[i].locTransformed.Z*100)*
                                                       Shared.uiScale));
                            var sunSizey = (int) (1.5*(sunSize*.24f*
                                                       Math.Sqrt(star.planets[i].locTransformed.Z*100)*Shared.uiScale));
                            star.planets[i].planetBounds = new Rectangle((int) v2Location.X - sunSizex/2,
                                (int) v2Location.Y - sunSizey/2, sunSizex, sunSizey);
                            var distance =
                                Vector2.Distance(new Vector2(v2Location.X, v2Location.Y),
                                    new Vector2(MouseHandler.x, MouseHandler.y));
                            if (!star.planets[i].planetBounds.Contains(MouseHandler.x, MouseHandler.y) ||
                                !(distance < closestPlanet)) {
                                continue;
                            }
                            planetOvered = i;
                            closestPlanet = distance;
                        }
                    }
                    // Second pass for labels and icons; planets without a name are skipped.
                    for (var i = star.planets.Count - 1; i >= 0; i--) {
                        if (!star.planets[i].exists || star.planets[i].name==null) {
                            continue;
                        }
                        var sunSize = (2.5f + star.planets[i].GetPlanetSize()*.3f)*.05f + 0.02f;
                        v2Location = new Vector2(star.planets[i].locTransformed.X*Shared.uiScale,
                            star.planets[i].locTransformed.Y*Shared.uiScale);
                        v2Location += new Vector2(bounds.X, bounds.Y);
                        var namePos = new Vector2(v2Location.X, v2Location.Y);
                        namePos.Y += (int) (Shared.uiScale*24f);
                        var textColour = new Color(0.7f, 0.7f, 0.7f, 1f);
                        // Planets owned by a race use that race's colour; unowned ones stay grey.
                        if (star.planets[i].owner > -1) {
                            textColour = new Color(Level.races[star.planets[i].owner].colour.ToVector3());
                        }
                        var text = star.planets[i].name;
                        // A temporal freeze draws a purple icon over the planet and notes it under
                        // the name; acceleration draws its icon at the name position.
                        if (star.planets[i].temporalFreeze > 0) {
                            var sizeOfIcon = (int) (sunSize*32);
                            temporalFreeze.bounds = new Rectangle((int) v2Location.X - sizeOfIcon/2,
                                (int) v2Location.Y - sizeOfIcon/2, sizeOfIcon, sizeOfIcon);
                            temporalFreeze.Draw(Shared.purple, Shared.purple);
                            text += "\n(Temporal Freeze)";
                        }
                        if (star.planets[i].temporalAcceleration > 0) {
                            temporalAcceleration.Move((int) namePos.X, (int) namePos.Y);
                            temporalAcceleration.Centre();
                            temporalAcceleration.Draw(Shared.purple, Shared.purple);
                            text += "\n(Temporal Acceleration)";
                        }
                        // Asteroid fields never show a label. A hovered non-asteroid planet shows
                        // its name and any temporal notes.
                        if (star.planets[i].environmentType == Planet.EnvironmentType.AsteroidField) {
                            text = "Asteroid Field";
                            if(star.planets[i].environmentTypeOriginal != Planet.EnvironmentType.AsteroidField) {
                                text = "Asteroid Field \n (Destroyed Planet)";
                            }
                        }
                        else {
                            if (i == planetOvered) {
                                Shared.DrawText(10, text, namePos, textColour, Shared.CentreAxis.bothAxes);
                            }
                        }

                        var icon1size = (int) (10*Shared.uiScale);
                        //Scan icons
                        if (star.planets[i].surveyShipInOrbit != null) {
                            // A survey ship in orbit shows a pulsing scan icon in its owner's
                            // colour, with the player's exploration percentage; for example, 0.456
                            // shows as 45%.
                            var colourOfTerritory = new Color(Level.races[star.planets[i].surveyShipInOrbit.owner].colour.ToVector3());
                            if (star.planets[i].surveyShipInOrbit.shipClass == Ship.ShipClass.Fighter) {
                                scanIcon.DrawAt(new Color(colourOfTerritory, Shared.pulse*.75f + .25f),
                                    new Color(colourOfTerritory, Shared.pulse*.75f + .25f),
                                    new Rectangle((int) (namePos.X + icon1size*1.5f), (int) (namePos.Y - icon1size*4),
                                        (int) (icon1size*2), (int) (icon1size*2)));
                            }
                            else {
                                scanIconReusable.DrawAt(new Color(colourOfTerritory, Shared.pulse*.75f + .25f),
                                    new Color(colourOfTerritory, Shared.pulse*.75f + .25f),
                                    new Rectangle((int) (namePos.X + icon1size*1.5f), (int) (namePos.Y - icon1size*4),
                                        (int) (icon1size*2), (int) (icon1size*2)));
                            }
                            var percentage = (int) (star.planets[i].explorationPercentage[Level.myRace]*100);
                            Shared.DrawText(10, percentage + "%",
                                new Vector2((int) (namePos.X + icon1size*1.5f), (int) (namePos.Y - icon1size*2)),
                                new Color(Color.White, Shared.pulse*.75f + .25f), Shared.CentreAxis.none, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds everything taken from fleets at this star: the player's planets and free metal
        /// capacity, per-race ship lists, visibility flags and a cleared selection. It then
        /// refreshes the scroll bar, which also scrolls the panel back to the top.
        /// </summary>
        public void UpdateShipsEtc() {
            // Holds the fleet list lock and the ship-list monitor while the lists are replaced, so
            // no partly built list is seen.
            lock (Level.fleets) {
                lock (lockShipsByRace) {

                    myplanets = new List<Planet>();
                    myPlanetsMetalStoreLeft = new List<int>();
                    // Planets count here when they exist and belong to the player, colonised or
                    // not.
                    for (var i = 0; i < star.planets.Count; i++) {
                        if (star.planets[i].exists && star.planets[i].owner == Level.myRace) {
                            myplanets.Add(star.planets[i]);
                            myPlanetsMetalStoreLeft.Add(star.planets[i].metalStorage - star.planets[i].metalStored);
                        }
                    }
                    totMetalStore = 0;
                    for (var i = 0; i < myPlanetsMetalStoreLeft.Count; i++) {
                        totMetalStore += myPlanetsMetalStoreLeft[i];
                    }

                    shipsByRace = new List<List<Ship>>();
                    for (var i = 0; i < Level.races.Count; i++) {
                        shipsByRace.Add(new List<Ship>());
                    }
                    shipsByRaceVisible = new List<List<bool>>();
                    for (var i = 0; i < Level.races.Count; i++) {
                        shipsByRaceVisible.Add(new List<bool>());
                    }
                    var count = 0;
                    while (count >= 0 && count < Level.fleets.Count) {
                        if (Level.fleets[count] == null) {
                            count++;
                            continue;
                        }
                        // Only fleets at rest here count: not moving, and with both start and
                        // destination set to this star.
                        if (!Level.fleets[count].moving && Level.fleets[count].startStar == starNumber &&
                            Level.fleets[count].destinationStar == starNumber) {
                            if (Level.fleets[count].owner == Level.myRace) {
                                friendlyFleet = Level.fleets[count];
                                // The player's entry is the fleet's own list, so if more than one
                                // such fleet exists the last one found wins. Other races' fleets
                                // are appended together.
                                shipsByRace[Level.fleets[count].owner] = Level.fleets[count].ships;
                            }
                            else {
                                shipsByRace[Level.fleets[count].owner].AddRange(Level.fleets[count].ships);
                            }
                        }
                        count++;
                    }
                    // Every ship starts visible. Any InvisibleOnMap module effect hides it unless
                    // the player has phased sensors, and that applies to the player's own ships
                    // too.
                    for (var i = 0; i < shipsByRace.Count; i++) {
                        for (var j = 0; j < shipsByRace[i].Count; j++) {
                            shipsByRaceVisible[i].Add(true);
                            for (var k = 0; k < shipsByRace[i][j].modules.Count; k++) {
                                for (var l = 0; l < shipsByRace[i][j].modules[k].passiveEffect.Count; l++) {
                                    if (shipsByRace[i][j].modules[k].passiveEffect[l] == Module.PassiveEffect.InvisibleOnMap) {
                                        if (!Level.races[Level.myRace].enablePhasedSensors) {
                                            shipsByRaceVisible[i][j] = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Selection is cleared to match the new player list, so indices line up again.
                    selectedShips = new List<bool>();
                    for (var i = 0; i < shipsByRace[Level.myRace].Count; i++) {
                        selectedShips.Add(false);
                    }
                }
            }
            // Called outside the locks; it reads the lists just built.
            RefreshScrollbar();
        }


        /// <summary>
        /// Caches colony, survey, orbit and spy availability for the player at this star. The
        /// results stay as they are until this is called again.
        /// </summary>
        public void CheckForColonyAndSurveyShips() {
            hasPlayerGotColonyShips = Star.CheckForColonyShipsAvailable(starNumber, Level.myRace);
            hasPlayerGotSurveyShip = Star.CheckForSurveyShipsAvailable(starNumber, Level.myRace);
            hasPlayerGotShipsInOrbit = Star.CheckForShipsInOrbit(starNumber, Level.myRace);
            hasPlayerGotSpyPods = Star.CheckForSpyShipsAvailable(starNumber, Level.myRace);
        }

        /// <summary>
        /// Files the current selection as a pending send. Each selected ship is first removed from
        /// globalSendShips so it is never listed twice. It is added back with its destination and
        /// autopilot route only when starOvered differs from the start star and the ship has FTL;
        /// otherwise the pending send is cancelled.
        /// </summary>
        internal void ConfirmFakeFleet(int starOvered) {
            fakeFleets.Add(newFakeFleet);
            for (var i = 0; i < selectedShips.Count; i++) {
                if (selectedShips[i]) {
                    globalSendShips.Remove(shipsByRace[Level.myRace][i]);
                    if (starOvered != newFakeFleet.startStar) {
                        if (shipsByRace[Level.myRace][i].ftlSpeedCap != 0) {
                            globalSendShips.Add(shipsByRace[Level.myRace][i]);
                            shipsByRace[Level.myRace][i].fakeFleetStarDest = newFakeFleet.testDestinationStar;
                            shipsByRace[Level.myRace][i].fakeFleetStarOrig = newFakeFleet.startStar;
                            // The fleet's test route and turns become its autopilot, and each ship
                            // keeps a reference to them for the travel display.
                            newFakeFleet.autoPilot = newFakeFleet.testAutoPilot;
                            newFakeFleet.autoPilotTurns = newFakeFleet.testAutoPilotTurns;
                            shipsByRace[Level.myRace][i].fakeFleetAutoPilotRoute = newFakeFleet.autoPilot;
                            shipsByRace[Level.myRace][i].fakeFleetAutoPilotRouteTurns = newFakeFleet.autoPilotTurns;
                        }
                    }
                }
            }
            // Clears the selection and starts a new empty preview fleet. The fleet just appended
            // may hold no pending ships, and the pruning below removes it in that case.
            for (var i = 0; i < selectedShips.Count; i++) {
                selectedShips[i] = false;
            }
            newFakeFleet = new Fleet(Level.myRace, starNumber, new List<Ship>());
            TestForEmptySentFleets();
            scrapShipsButton.activated = false;
        }

        /// <summary>
        /// Removes fake fleets that start at this star when no pending ship in globalSendShips is
        /// headed to their test destination. The j-- compensates for the shift after RemoveAt so no
        /// fleet is skipped.
        /// </summary>
        private void TestForEmptySentFleets() {
            for (var j = 0; j < fakeFleets.Count; j++) {
                if (fakeFleets[j].startStar == starNumber) {
                    var removeMe = true;
                    for (var i = 0; i < globalSendShips.Count; i++) {
                        if (globalSendShips[i].fakeFleetStarDest == fakeFleets[j].testDestinationStar) {
                            removeMe = false;
                        }
                    }
                    if (removeMe) {
                        fakeFleets.RemoveAt(j--);
                    }
                }
            }
        }
    }
}
