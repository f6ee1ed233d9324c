/*
 * Shows and edits one race's trade routes that touch a planet, or a whole star system when the
 * planet number is negative, as a scrollable list of rows. Activate gathers and sorts the matching
 * routes from Level.tradeRoutes. It also builds the per-row lists imports, pressedTime* and
 * lastTime*, which must stay index-aligned with tradeRoutes. Draw renders the rows in three blend
 * passes and also handles their clicks: deleting a route, cycling its cargo type, flipping its
 * direction and stepping its amount with hold-to-repeat. A click on the new-route bar raises a
 * flag that the next HandleInput call turns into a switch to the galaxy screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// One instance of each UI element serves every row. Draw moves an element to the current row
    /// before drawing or hit-testing it, so a Contains test is only meaningful after that Move in
    /// the same loop iteration.
    /// </summary>
    public class TradeRouteWindow : Window
    {
        /// <summary>
        /// Drawn as the panel background when drawBackground is set. The scrollbar is built on it,
        /// and DrawStencil writes its image into the stencil buffer.
        /// </summary>
        private ColouredUIElement modulePanelMask;
        /// <summary>
        /// Built once with its prompt; Draw updates and draws it every frame after the list.
        /// </summary>
        private Dialog_ConfirmCancel confirmDeleteTradeRoute;
        private ColouredUIElement header;
        /// <summary>
        /// Top-left of the list as passed to Activate. Draw adds its offsets to this and subtracts
        /// the scroll offset every frame.
        /// </summary>
        private int xTopLeft;
        private int yTopLeft;

        /// <summary>
        /// Routes of the owner that touch the shown planet or star, filled and sorted by Activate.
        /// Row i of every per-row list below refers to entry i here.
        /// </summary>
        public List<TradeRoute> tradeRoutes;
        /// <summary>
        /// Per-row milliseconds accumulated while the minus button is held. Longer holds shorten
        /// the repeat interval in Draw.
        /// </summary>
        private List<double> pressedTimeLeft;
        /// <summary>
        /// Same role as pressedTimeLeft, for the plus button.
        /// </summary>
        private List<double> pressedTimeRight;
        /// <summary>
        /// Per-row game time in milliseconds of the last minus step or the last reset. The next
        /// repeat fires once the time since this exceeds the current interval.
        /// </summary>
        private List<double> lastTimeLeft;
        /// <summary>
        /// Same role as lastTimeLeft, for the plus button.
        /// </summary>
        private List<double> lastTimeRight;
        

        private ColouredUIElement meter;
        private ColouredUIElement territoryHeader;
        private ColouredUIElement smallTerritoryIcon;
        private ColouredUIElement tradeRouteBar;
        private ColouredUIElement blankButton;

        /// <summary>
        /// Computed by EstimateHeight during Activate only; Draw does not recompute it after
        /// deleting a route.
        /// </summary>
        public int estimatedHeight;
        private bool drawBackground;
        /// <summary>
        /// Set by Activate, but Draw overwrites it every frame from the device's current stencil
        /// state. The value then selects the StencilUse or the plain Draw blend states.
        /// </summary>
        private bool stencil;
        private bool drawScrollBar;
        /// <summary>
        /// Raised by Draw when the new-route bar is clicked and cleared by HandleInput, which
        /// performs the screen switch outside the drawing pass.
        /// </summary>
        private bool switchToGalaxy;
        public ColouredUIElement arrowImport;
        public ColouredUIElement arrowExport;
        public ColouredUIElement arrowLeft;
        public ColouredUIElement arrowRight;
        public ColouredUIElement arrowLeftAmt;
        public ColouredUIElement arrowRightAmt;
        public ColouredUIElement deleteButton;
        public ColouredUIElement routeExhaustedButton;
        public ColouredUIElement routeBlockadedButton;
        public ColouredUIElement routeEnding5TurnsButton;
        public ColouredUIElement routeEnding1TurnButton;
        public ColouredUIElement routeUnsustainableButton;
        public ColouredUIElement routeOKButton;
        /// <summary>
        /// Race index into Level.races. Activate drops routes with any other owner, and this race's
        /// cargo-pod flags decide whether the list is shown and which cargo types can be chosen.
        /// </summary>
        private int owner;
        /// <summary>
        /// Per-row flag that is true when the shown planet or star is not the route's origin. Draw
        /// swaps the two ends for such rows and flips the flag when the direction is changed.
        /// </summary>
        private bool[] imports;
        private ColouredUIElement metalIcon;
        private ColouredUIElement moneyIcon;
        private ColouredUIElement energyIcon;
        private ColouredUIElement foodIcon;
        private ColouredUIElement popIcon;

        private bool drawTradeRouteBar;
        /// <summary>
        /// Reset at the start of every Draw and set after a deletion, so no later row and not the
        /// new-route bar react to the same press in that frame.
        /// </summary>
        private bool disableclick;
        private int starNumber;
        /// <summary>
        /// A negative value puts the window in star mode, where every route with either end in
        /// starNumber is listed.
        /// </summary>
        private int planetNumber;

        public Scrollbar scrollbar;
        

        /// <summary>
        /// Only builds the reusable elements and registers tooltips. Position, owner and route list
        /// are set later by Activate, which must run before Draw does anything beyond the base
        /// window.
        /// </summary>
        public TradeRouteWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("ShipQueue", topLeftX, topLeftY, width, height)
        {
            background = new ColouredUIElement("", @"\Windows\ShipQueue", "", topLeftX, topLeftY);
            modulePanelMask = new ColouredUIElement("", @"\ShipDesign Background", "", topLeftX, topLeftY);
            confirmDeleteTradeRoute = new Dialog_ConfirmCancel("Are you sure you want to delete this Trade Route?", true, true, true);
            // The scrollbar is attached to the panel mask; Activate rebuilds it when scrollbar
            // graphics are requested.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            meter = new ColouredUIElement(@"PlanetScreen\Stats Button", 0, 0);
            territoryHeader = new ColouredUIElement("", @"PlanetScreen\Territory Header White", "", 0, 0);
            territoryHeader.AddText(16, true, "Territory Infrastructure:", Color.White, Color.White, true);
            tradeRouteBar = new ColouredUIElement(@"PlanetScreen\TradeRoute Bar", 0, 0);
            tradeRouteBar.AddText(12, "", Color.Gray, Color.White, false);
            // Import and export arrows sit in the middle of a row; only the one matching the row's
            // direction is drawn and clickable.
            arrowImport = new ColouredUIElement("", @"PlanetScreen\importArrow", @"PlanetScreen\importArrow", 0, 0);
            arrowExport = new ColouredUIElement("", @"PlanetScreen\exportArrow", @"PlanetScreen\exportArrow", 0, 0);
            
            // arrowLeft and arrowRight cycle the cargo type, while the Amt pair, labelled minus
            // and plus, step the amount.
            arrowLeft = new ColouredUIElement("Left Selector", 0, 0);
            arrowRight = new ColouredUIElement("Right Selector", 0, 0);
            arrowLeftAmt = new ColouredUIElement("Left Selector", 0, 0);
            arrowRightAmt = new ColouredUIElement("Right Selector", 0, 0);
            arrowLeftAmt.AddText(14, true, "-", Color.White, Color.White);
            arrowRightAmt.AddText(14, true, "+", Color.White, Color.White);

            // Shares its art with routeExhaustedButton but is drawn at half its final size in each
            // row's lower-left corner.
            deleteButton = new ColouredUIElement(@"RadialMenus\No Button", 0, 0);
            blankButton = new ColouredUIElement(@"RadialMenus\Blank", 0, 0);

            routeExhaustedButton = new ColouredUIElement(@"RadialMenus\No Button", 0, 0);
            routeBlockadedButton = new ColouredUIElement(@"RadialMenus\Planet Enter Button", 0, 0);
            routeEnding5TurnsButton = new ColouredUIElement(@"RadialMenus\Info Button", 0, 0);
            routeEnding1TurnButton = new ColouredUIElement(@"RadialMenus\Info Button", 0, 0);
            routeUnsustainableButton = new ColouredUIElement(@"RadialMenus\Planet Info Button", 0, 0);
            routeOKButton = new ColouredUIElement(@"RadialMenus\Blank", 0, 0);
            // Each status icon gets its tooltip registered once here. Draw only rebinds the icon's
            // bounds to each row's status box.
            MainUI.tooltips.Register(routeExhaustedButton, "Exhausted!", "The planet does not have sufficient stores to supply this trade route for even a single turn, so it has shut down. It will automatically restart once sufficient surplus is built up to allow one turn of operation.");
            MainUI.tooltips.Register(routeBlockadedButton, "Blockaded!", "The destination or origin planet is currently being blockaded by enemy ships, and supplies can't get through. The Trade route has shut down until the blockade is lifted or a Non-Aggression pact is signed.");
            MainUI.tooltips.Register(routeEnding5TurnsButton, "Running Low", "There is only enough of this resource to fulfill the trade route for a few more turns, after which it will shut down. The route will restart once a surplus is built up.");
            MainUI.tooltips.Register(routeEnding1TurnButton, "Almost Empty!", "There is only enough of this resource to fulfill a single turn of the trade route, after which it will shut down. The route will restart once a surplus is built up.");
            MainUI.tooltips.Register(routeUnsustainableButton, "Unsustainable", "The planet is not producing enough to supply this trade route indefinitely. The trade route is consuming the planetary reserves and has enough supply to continue for over five turns.");
            MainUI.tooltips.Register(routeOKButton, "Trade Route OK", "This trade route is running smoothly and there is sufficient production to fulfill the route every turn.");


            // Cargo icons for the route types. Draw picks one per row and resizes it to half a
            // row's width.
            popIcon = new ColouredUIElement("", @"populationicon", "", 0, 0);
            metalIcon = new ColouredUIElement("", @"metalicon", "", 0, 0);
            moneyIcon = new ColouredUIElement("", @"moneyicon", "", 0, 0);
            energyIcon = new ColouredUIElement("", @"powericonon", "", 0, 0);
            foodIcon = new ColouredUIElement("", @"foodicon", "", 0, 0);

            header = new ColouredUIElement("", @"shipDesignHeader", "", 0, 0);
        }

        /// <summary>
        /// Rebuilds everything from scratch: options, route list, per-row state, window bounds,
        /// estimated height and scrollbar. Calling it again discards any held-button timing. The
        /// order matters, because EstimateHeight counts the rows and reads drawTradeRouteBar, both
        /// set above it.
        /// </summary>
        public void Activate(int starsystemnumber, int planetnumber, int ownerRace, int xPos, int yPos, bool useStencil, bool drawScrollBarGraphics, bool drawBackgroundGraphics, bool drawNewTradeRouteBar)
        {
            owner = ownerRace;
            xTopLeft = xPos;
            yTopLeft = yPos;
            stencil = useStencil;
            drawScrollBar = drawScrollBarGraphics;
            drawBackground = drawBackgroundGraphics;
            planetNumber = planetnumber;
            starNumber = starsystemnumber;
            drawTradeRouteBar = drawNewTradeRouteBar;
            // A new list each time, so routes added to or removed from Level.tradeRoutes since the
            // last activation are picked up.
            tradeRoutes = new List<TradeRoute>();
            // Planet mode: a route matches when either of its ends is exactly this star and planet
            // pair.
            if (planetnumber >= 0)
            {
                for (int i = 0; i < Level.tradeRoutes.Count; i++)
                {
                    if ((Level.tradeRoutes[i].starDestination == starsystemnumber && Level.tradeRoutes[i].planetDestination == planetnumber) || (Level.tradeRoutes[i].starOrigin == starsystemnumber && Level.tradeRoutes[i].planetOrigin == planetnumber))
                    {
                        // The Contains check keeps a route that appears more than once in
                        // Level.tradeRoutes from becoming two rows.
                        if (!tradeRoutes.Contains(Level.tradeRoutes[i]))
                        {
                            tradeRoutes.Add(Level.tradeRoutes[i]);
                        }
                    }
                }
            }
            else
            {
                // Star mode: a route matches when either end lies in this star, including routes
                // between two planets of the same star.
                for (int i = 0; i < Level.tradeRoutes.Count; i++)
                {
                    if (Level.tradeRoutes[i].starDestination == starsystemnumber || Level.tradeRoutes[i].starOrigin == starsystemnumber)
                    {
                        if (!tradeRoutes.Contains(Level.tradeRoutes[i]))
                        {
                            tradeRoutes.Add(Level.tradeRoutes[i]);
                        }
                    }
                }
            }
            // RemoveAt(i--) re-examines the element that slid into slot i, so runs of consecutive
            // foreign routes are all removed.
            for (int i = 0; i < tradeRoutes.Count; i++)
            {
                if (tradeRoutes[i].owner != ownerRace)
                {
                    tradeRoutes.RemoveAt(i--);
                }
            }

            // Sorted with TradeRoute's default ordering before any per-row list is built, so those
            // lists follow the sorted order.
            tradeRoutes.Sort();
            imports = new bool[tradeRoutes.Count];
            // Example: with star 3, planet 1 shown, a route from 3/1 is an export (false), and a
            // route from 5/0 to 3/1 is an import. In star mode only the origin star is compared,
            // so a route between two planets of star 3 counts as an export.
            for (int i = 0; i < tradeRoutes.Count; i++)
            {
                bool isImport = false;
                if (planetnumber >= 0 && (tradeRoutes[i].planetOrigin != planetnumber || tradeRoutes[i].starOrigin != starsystemnumber))
                {
                    isImport = true;
                } else if (planetnumber < 0 && tradeRoutes[i].starOrigin != starsystemnumber)
                {
                    isImport = true;
                }

                imports[i] = isImport;
            }

            // Hold timers start at zero, one entry per route, kept aligned with tradeRoutes.
            pressedTimeLeft = new List<double>();
            pressedTimeRight = new List<double>();
            lastTimeLeft = new List<double>();
            lastTimeRight = new List<double>();
            for (int i = 0; i < tradeRoutes.Count; i++)
            {
                pressedTimeLeft.Add(0);
                pressedTimeRight.Add(0);
                lastTimeLeft.Add(0);
                lastTimeRight.Add(0);
            }
            // The size comes from the background texture times the UI scale. bounds, finalBounds
            // and originalBounds start equal, and Close animates back to originalBounds.
            int width = (int)(background.whiteImage.Width * Shared.uiScale);
            int height = (int)(background.whiteImage.Height * Shared.uiScale);
            bounds = new Rectangle(xTopLeft, yTopLeft, width, height);
            finalBounds = new Rectangle(xTopLeft, yTopLeft, width, height);
            originalBounds = new Rectangle(xTopLeft, yTopLeft, width, height);
            EstimateHeight();
            
            if (drawScrollBar)
            {
                scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
            }
            activated = true;
        }

        /// <summary>
        /// Reads this frame's mouse state and forwards it to the Window base overload, returning
        /// that overload's result.
        /// </summary>
        public int HandleInput()
        {
            bool leftClicked = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool leftHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool leftReleased = MouseHandler.IsButtonReleased(MouseButton.LEFT);
            bool rightClicked = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rightHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);
            int mousePosX = MouseHandler.GetMouseX();
            int deltaMouseX = MouseHandler.GetMouseXDelta();
            int mousePosY = MouseHandler.GetMouseY();
            int deltaMouseY = MouseHandler.GetMouseYDelta();
            int scrollDelta = MouseHandler.GetMouseScrollDelta();


            // A galaxy switch requested by a click during Draw is carried out here, on the next
            // input pass, rather than in the middle of drawing.
            if (switchToGalaxy)
            {
                switchToGalaxy = false;
                Shared.SwitchToGalaxyScreen();
            }

            return HandleInput(leftClicked, leftReleased, rightClicked, rightHeld, leftHeld, mousePosX, mousePosY, deltaMouseX, deltaMouseY);
        }
        /// <summary>
        /// Animates the window back to originalBounds over twice the configured window animation
        /// frame count; with 10 frames configured, it takes 20.
        /// </summary>
        public override void Close(int frames)
        {
            AnimateTo(GameOptions.timerWindowAnimationFrames * 2, originalBounds);
        }

        /// <summary>
        /// Adds nothing to the base window's animation.
        /// </summary>
        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// The height is 0 when the owner race has no cargo pod enabled; Draw then shows no list.
        /// Otherwise each row adds 64 + 10 pixels and the new-route bar adds 64 + 20, all scaled,
        /// plus the header height. Example: at uiScale 1, three routes and the bar give 3 × 74 + 84
        /// = 306. Scaling truncates each term, so at uiScale 1.5 a row adds 96 + 15 = 111.
        /// </summary>
        private void EstimateHeight()
        {
            estimatedHeight = 0;
            // Uses the same visibility rule as Draw, so an empty estimate matches an undrawn list.
            bool show = Level.races[owner].enableFoodCargoPod || Level.races[owner].enableMetalCargoPod || Level.races[owner].enableEnergyCargoPod || Level.races[owner].enableColonistCargoPod;
            
            if (show)
            {
                int tradeWidth = (int)(64 * Shared.uiScale);
                int tradeHeight = (int)(10 * Shared.uiScale);
                for (int i = 0; i < tradeRoutes.Count; i++)
                {
                    estimatedHeight += tradeWidth + tradeHeight;
                }
                if (drawTradeRouteBar)
                {
                    estimatedHeight += tradeWidth + tradeHeight * 2;
                }

                estimatedHeight += territoryHeader.bounds.Height;
            }
        }
        /// <summary>
        /// Renders the list and processes its clicks in the same pass, so changes take effect
        /// within the frame they are made. With justStencillableParts, only the base window is
        /// drawn. Otherwise nothing is drawn until Activate has run. The method opens its own
        /// batches and ends with a batch begun in the stencil or plain alpha-blend state. Clicks
        /// are accepted only while the cursor is inside boundarea.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts, int xOffset, int yOffset, Rectangle boundarea)
        {
            if (justStencillableParts)
            {
                base.Draw(white, uiColour);
            }
            else
            {
                // Everything fades with the alpha of the planet screen's services tab, so each
                // colour below carries that alpha.
                float globalA = PlanetScreen.instance.globalWindow.servicesTab.alpha;
                Color globalWhite = new Color(white.ToVector4() * new Vector4(1,1,1,globalA));
                Color globalRed = new Color(white.ToVector4() * new Vector4(1, .5f, .5f, globalA));
                Color globalUIcolour = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, globalA));
                // A translucent grey, used only for the empty-list message.
                Color darkGray = new Color(0.7f, 0.7f, 0.7f, 0.7f * globalA);

                disableclick = false;
                // y starts above the anchor by the scroll offset, so scrolling shifts every row by
                // the same amount.
                int x = xTopLeft + xOffset;
                int y = yTopLeft - this.scrollbar.moduleListScrollOffset + yOffset;
                // The blend states chosen below depend on whether the stencil test is currently
                // enabled on the device, not on the Activate argument.
                stencil = Shared.Device.DepthStencilState.StencilEnable;

                if (activated)
                {

                    if (drawBackground)
                    {
                        modulePanelMask.Draw(0);
                    }
                    if (stencil)
                    {
                        SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                    }
                    else
                    {
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                    }

                    // Hover overrides are cleared every frame and set again during click handling
                    // only for elements the cursor is over.
                    arrowLeft.containmentOverride = false;
                    arrowRight.containmentOverride = false;
                    arrowImport.containmentOverride = false;
                    arrowExport.containmentOverride = false;
                    int tradeWidth;
                    int tradeHeight;
                    int xStart;
                    int yStart;
                    // The list appears only when the owner has at least one cargo pod type
                    // enabled. Otherwise only the background, scrollbar and dialog are drawn.
                    bool show = Level.races[owner].enableFoodCargoPod || Level.races[owner].enableMetalCargoPod || Level.races[owner].enableEnergyCargoPod || Level.races[owner].enableColonistCargoPod ;

                    if (show)
                    {
                        // Here tradeHeight is the header's height. Half of it is added above the
                        // header and a quarter below it as padding.
                        tradeHeight = territoryHeader.bounds.Height;
                        y += tradeHeight / 2;
                        territoryHeader.Move(x, y - this.scrollbar.moduleListScrollOffset);
                        territoryHeader.text = "Trade Routes:";
                        this.territoryHeader.Draw(0.75f * globalA, 0);

                        y += territoryHeader.bounds.Height;

                        y += tradeHeight / 4;

                        // Index of the last row changed this frame, or -1. After the loop, only
                        // that route and its two planets are recalculated.
                        int planetDisplayed = -1;

                        // Row geometry: each row is tradeWidth (64, scaled) tall plus an eighth of
                        // that as gap, which is 72 pixels per row at uiScale 1.
                        tradeWidth = (int)(64 * Shared.uiScale);
                        xStart = x;
                        yStart = y;

                        // First pass: plain alpha-blended bars form a base under the coloured
                        // additive pass.
                        for (int i = 0; i < tradeRoutes.Count; i++)
                        {
                            tradeRouteBar.Move(x + tradeWidth / 2, y + tradeWidth / 2 - territoryHeader.bounds.Height / 2);
                            tradeRouteBar.text = "";
                            tradeRouteBar.mouseoverOnActivated = true;
                            tradeRouteBar.Draw(Color.White, Color.White, globalA, 0);
                            y += tradeWidth;
                            y += tradeWidth / 8;
                        }

                        // The second pass switches to additive blending so the same bars can be
                        // tinted by route state. xStart and yStart let each pass retrace the same
                        // rows.
                        SpriteBatchXNA.End();

                        if (stencil)
                        {
                            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive, SpriteSortMode.Immediate);
                        }
                        else
                        {
                            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                        }


                        x = xStart;
                        y = yStart;
                        routeExhaustedButton.containmentOverride = false;
                        routeEnding5TurnsButton.containmentOverride = false;
                        routeEnding1TurnButton.containmentOverride = false;
                        routeUnsustainableButton.containmentOverride = false;
                        routeOKButton.containmentOverride = false;
                        routeBlockadedButton.containmentOverride = false;
                        for (int i = 0; i < tradeRoutes.Count; i++)
                        {
                            TradeRoute route = tradeRoutes[i];
                            bool import = imports[i];

                            tradeRouteBar.Move(x + tradeWidth / 2, y + tradeWidth / 2 - territoryHeader.bounds.Height / 2);
                            // Bar colour follows the route state: blue by default, then purple,
                            // yellow, orange or red as supply worsens. The state holds a single
                            // value, so at most one of these checks applies.
                            Color color = Shared.blue;
                            if (route.state == TradeRoute.TradeRouteState.ExceedsProduction)
                            {
                                color = Shared.purple;
                            }
                            if (route.state == TradeRoute.TradeRouteState.RunsOutInFiveTurns)
                            {
                                color = Shared.yellow;
                            }
                            if (route.state == TradeRoute.TradeRouteState.RunsOutInOneTurn)
                            {
                                color = Shared.orange;
                            }
                            if (route.state == TradeRoute.TradeRouteState.Empty)
                            {
                                color = Shared.red;
                            }
                            // Drawn three times under additive blending, so the tint adds up three
                            // times and the bar reads brighter than a single draw.
                            tradeRouteBar.Draw(color, color, globalA, 0);
                            tradeRouteBar.Draw(color, color, globalA, 0);
                            tradeRouteBar.Draw(color, color, globalA, 0);
                            tradeRouteBar.mouseoverOnActivated = true;


                            // The status box is a blank-button-sized square at the same
                            // coordinates the third pass gives blankButton for the amount box.
                            Rectangle boundsarea = new Rectangle(tradeRouteBar.bounds.Right - tradeRouteBar.bounds.Width / 3, tradeRouteBar.bounds.Center.Y - blankButton.bounds.Height / 2, blankButton.bounds.Width, blankButton.bounds.Height);

                            // An Empty route shows the blockade icon when blockaded and the
                            // exhausted icon otherwise. Other states get their own icon, and
                            // anything else gets the OK icon at a tenth of the alpha. Each icon is
                            // shared, so it is rebound to this row's box and flagged when the
                            // cursor is inside that box.
                            if (route.state == TradeRoute.TradeRouteState.Empty && !route.blockaded)
                            {
                                if (boundsarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    routeExhaustedButton.containmentOverride = true;
                                }

                                routeExhaustedButton.bounds = boundsarea;
                                routeExhaustedButton.mouseoverOnActivated = true;
                                routeExhaustedButton.Draw(color, color, globalA, 0);

                            } else if (route.state == TradeRoute.TradeRouteState.Empty && route.blockaded)
                            {
                                if (boundsarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    routeBlockadedButton.containmentOverride = true;
                                }

                                routeBlockadedButton.bounds = boundsarea;
                                routeBlockadedButton.mouseoverOnActivated = true;
                                routeBlockadedButton.Draw(color, color, globalA, 0);
                            }
                            else if (route.state == TradeRoute.TradeRouteState.RunsOutInOneTurn)
                            {
                                if (boundsarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    routeEnding1TurnButton.containmentOverride = true;
                                }

                                routeEnding1TurnButton.bounds = boundsarea;
                                routeEnding1TurnButton.mouseoverOnActivated = true;
                                routeEnding1TurnButton.Draw(color, color, globalA, 0);
                            }
                            else if (route.state == TradeRoute.TradeRouteState.RunsOutInFiveTurns)
                            {
                                if (boundsarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    routeEnding5TurnsButton.containmentOverride = true;
                                }

                                routeEnding5TurnsButton.bounds = boundsarea;
                                routeEnding5TurnsButton.mouseoverOnActivated = true;
                                routeEnding5TurnsButton.Draw(color, color, globalA, 0);
                            }
                            else if (route.state == TradeRoute.TradeRouteState.ExceedsProduction)
                            {
                                if (boundsarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    routeUnsustainableButton.containmentOverride = true;
                                }

                                routeUnsustainableButton.bounds = boundsarea;
                                routeUnsustainableButton.mouseoverOnActivated = true;
                                routeUnsustainableButton.Draw(color, color, globalA, 0);
                            }
                            else
                            {
                                if (boundsarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    routeOKButton.containmentOverride = true;
                                }

                                routeOKButton.bounds = boundsarea;
                                routeOKButton.mouseoverOnActivated = true;
                                routeOKButton.Draw(color, color, .1f * globalA, 0);
                            }


                            y += tradeWidth;
                            y += tradeWidth / 8;
                        }

                        // Third pass, back to alpha blending: row contents plus all click
                        // handling.
                        SpriteBatchXNA.End();

                        if (stencil)
                        {
                            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                        }
                        else
                        {
                            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                        }
                        x = xStart;
                        y = yStart;
                        for (int i = 0; i < tradeRoutes.Count; i++)
                        {
                            TradeRoute route = tradeRoutes[i];
                            bool import = imports[i];
                            tradeRouteBar.Move(x + tradeWidth / 2, y + tradeWidth / 2 - territoryHeader.bounds.Height / 2);

                            // Planets are looked up by star and planet index in Level.galaxy; the
                            // indices come straight from the route.
                            Planet origin = Level.galaxy.stars[route.starOrigin].planets[route.planetOrigin];
                            Planet destination = Level.galaxy.stars[route.starDestination].planets[route.planetDestination];
                            // For imports, the ends are swapped so the left slot always shows the
                            // local end (the shown planet, or the end in the shown star) and the
                            // right slot the remote one.
                            if (import)
                            {
                                Planet temp = origin;
                                origin = destination;
                                destination = temp;
                            }
                            else
                            {

                            }
                            Rectangle leftRect = new Rectangle(x, y, tradeWidth, tradeWidth);
                            // The right slot is aligned to the header's right edge, so a row spans
                            // the header's width.
                            Rectangle rightRect = new Rectangle(territoryHeader.bounds.Right - tradeWidth, y, tradeWidth, tradeWidth);



                            SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)origin.environmentType], leftRect, globalWhite);
                            SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)destination.environmentType], rightRect, globalWhite);

                            // Each planet's name is drawn centred over its icon.
                            Shared.DrawTextInBox(10, true, origin.name, leftRect, Color.White, Shared.CentreAxis.bothAxes, true);
                            Shared.DrawTextInBox(10, true, destination.name, rightRect, Color.White, Shared.CentreAxis.bothAxes, true);

                            // Left third of the bar: the cargo type box, flanked by the two type
                            // arrows.
                            blankButton.Move(tradeRouteBar.bounds.X + tradeRouteBar.bounds.Width / 3 - blankButton.bounds.Width, tradeRouteBar.bounds.Center.Y - blankButton.bounds.Height / 2);
                            blankButton.mouseoverOnActivated = true;
                            blankButton.Draw(globalA, 0);

                            arrowLeft.Move(blankButton.bounds.X - arrowLeft.bounds.Width, blankButton.bounds.Center.Y - arrowLeft.bounds.Height / 2);
                            arrowLeft.Draw(globalA, 0);
                            arrowRight.Move(blankButton.bounds.Right, blankButton.bounds.Center.Y - arrowLeft.bounds.Height / 2);
                            arrowRight.Draw(globalA, 0);

                            // Colonists, and any type not matched below, show the population icon.
                            ColouredUIElement cargoIconPanel = popIcon;

                            if ((route.type == TradeRoute.TradeRouteType.Energy))
                            {
                                cargoIconPanel = energyIcon;
                            }
                            else if ((route.type == TradeRoute.TradeRouteType.Food))
                            {
                                cargoIconPanel = foodIcon;
                            }
                            else if ((route.type == TradeRoute.TradeRouteType.Metal))
                            {
                                cargoIconPanel = metalIcon;
                            }
                            // The icon is half a row's width square, centred in the type box; with
                            // tradeWidth 64 it is 32×32.
                            cargoIconPanel.bounds = new Rectangle(blankButton.bounds.Center.X - tradeWidth / 4, blankButton.bounds.Center.Y - tradeWidth / 4, tradeWidth / 2, tradeWidth / 2);
                            cargoIconPanel.Draw(globalA, 0);

                            // The shared blankButton moves again, to the right third, where it
                            // frames the amount and its minus and plus buttons.
                            blankButton.Move(tradeRouteBar.bounds.Right - tradeRouteBar.bounds.Width / 3, tradeRouteBar.bounds.Center.Y - blankButton.bounds.Height / 2);
                            blankButton.mouseoverOnActivated = true;
                            blankButton.Draw(globalA, 0);

                            // The type arrows are greyed out when fewer than two of the four cargo
                            // pod types are enabled for the owner.
                            int tally = 0;

                            if (Level.races[owner].enableColonistCargoPod)
                            {
                                tally++;
                            }
                            if (Level.races[owner].enableFoodCargoPod)
                            {
                                tally++;
                            }
                            if (Level.races[owner].enableEnergyCargoPod)
                            {
                                tally++;
                            }
                            if (Level.races[owner].enableMetalCargoPod)
                            {
                                tally++;
                            }
                            arrowLeft.grayedOut = tally < 2;
                            arrowRight.grayedOut = tally < 2;

                            // The minus and plus buttons are positioned with arrowLeft's size,
                            // beside the amount box.
                            arrowLeftAmt.Move(blankButton.bounds.X - arrowLeft.bounds.Width, blankButton.bounds.Center.Y - arrowLeft.bounds.Height / 2);
                            arrowLeftAmt.text = " -";
                            arrowLeftAmt.Draw(globalA, 0);
                            arrowRightAmt.Move(blankButton.bounds.Right, blankButton.bounds.Center.Y - arrowLeft.bounds.Height / 2);
                            arrowRightAmt.text = "+ ";
                            arrowRightAmt.Draw(globalA, 0);

                            // Amounts of 1000 or more show as thousands with one truncated
                            // decimal. Example: 12345 gives 12345/100 = 123.45, which truncates to
                            // 123, shown as 12 and 3, that is "12.3k". The value 999 stays "999".
                            string text = "" + route.amount;
                            if (route.amount >= 1000)
                            {
                                text = (int)(route.amount / 100f) / 10 + "." + (int)(route.amount / 100f) % 10 + "k";
                            }
                            Shared.DrawText(12, true, text, new Vector2(blankButton.bounds.Center.X, blankButton.bounds.Center.Y), Color.White, Shared.CentreAxis.bothAxes, true);

                            if (import)
                            {
                                arrowImport.Move(tradeRouteBar.bounds.Center.X - arrowImport.bounds.Width / 2, tradeRouteBar.bounds.Center.Y - arrowImport.bounds.Height / 2);
                                arrowImport.Draw(globalA, 0);
                            }
                            else
                            {
                                arrowExport.Move(tradeRouteBar.bounds.Center.X - arrowExport.bounds.Width / 2, tradeRouteBar.bounds.Center.Y - arrowExport.bounds.Height / 2);
                                arrowExport.Draw(globalA, 0);
                            }
                            // The delete box is half the button's final size, placed at the row's
                            // lower-left. A 40×40 final size gives a 20×20 box whose top is 20
                            // pixels above the row's bottom.
                            deleteButton.bounds = new Rectangle(x, y + tradeWidth - deleteButton.finalBounds.Height / 2, deleteButton.finalBounds.Width / 2, deleteButton.finalBounds.Height / 2);
                            deleteButton.mouseoverOnActivated = false;
                            deleteButton.Draw(globalA, 0);

                            // y advances before click handling, so a deletion has to step it back.
                            y += tradeWidth;
                            y += tradeWidth / 8;
                            // Clicks count only inside boundarea and only if no deletion has
                            // already happened this frame.
                            if (!disableclick && boundarea.Contains(MouseHandler.x, MouseHandler.y))
                            {
                                // A deletion removes the route from this list and from
                                // Level.tradeRoutes, then recomputes all routes. Entry i is
                                // removed from every parallel list to keep them aligned. y steps
                                // back one row, and i-- makes the route that slid into slot i
                                // next, drawn at the same position.
                                if (deleteButton.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                                {
                                    tradeRoutes.Remove(route);
                                    Level.tradeRoutes.Remove(route);
                                    Level.UpdateAllTradeRoutes();
                                    disableclick = true;
                                    List<bool> remainingImports = new List<bool>(imports);
                                    remainingImports.RemoveAt(i);
                                    imports = remainingImports.ToArray();
                                    pressedTimeLeft.RemoveAt(i);
                                    pressedTimeRight.RemoveAt(i);
                                    lastTimeLeft.RemoveAt(i);
                                    lastTimeRight.RemoveAt(i);
                                    y -= tradeWidth + tradeWidth / 8;
                                    i--;
                                    continue;
                                }
                                // Counts the route types. The wrap arithmetic below treats their
                                // values as 0 to maxVal-1.
                                int maxVal = System.Enum.GetNames(typeof(TradeRoute.TradeRouteType)).Length;
                                // The right arrow steps to the previous type value: adding
                                // maxVal-1 modulo maxVal subtracts one with wrap, so with 4 types,
                                // 0 becomes 3. Types whose cargo pod is disabled are skipped, and
                                // the loop ends because at least one pod is enabled whenever this
                                // code runs.
                                if (arrowRight.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                                {
                                    bool redo = false;
                                    do
                                    {
                                        redo = false;
                                        route.type = (TradeRoute.TradeRouteType)(((int)route.type + maxVal - 1) % maxVal);
                                        if (route.type == TradeRoute.TradeRouteType.Colonists && !Level.races[owner].enableColonistCargoPod)
                                        {
                                            redo = true;
                                        }
                                        else if (route.type == TradeRoute.TradeRouteType.Energy && !Level.races[owner].enableEnergyCargoPod)
                                        {
                                            redo = true;
                                        }
                                        else if (route.type == TradeRoute.TradeRouteType.Food && !Level.races[owner].enableFoodCargoPod)
                                        {
                                            redo = true;
                                        }
                                        else if (route.type == TradeRoute.TradeRouteType.Metal && !Level.races[owner].enableMetalCargoPod)
                                        {
                                            redo = true;
                                        }
                                    } while (redo);
                                    // Any change of cargo type resets the amount to 0.
                                    route.amount = 0; 
                                    planetDisplayed = i;
                                }
                                // The left arrow steps to the next type value with wrap; with 4
                                // types, 3 becomes 0. Disabled types are skipped the same way.
                                if (arrowLeft.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                                {
                                    bool redo = false;
                                    do
                                    {
                                        redo = false;
                                        route.type = (TradeRoute.TradeRouteType)(((int)route.type + maxVal + 1) % maxVal);
                                        if (route.type == TradeRoute.TradeRouteType.Colonists && !Level.races[owner].enableColonistCargoPod)
                                        {
                                            redo = true;
                                        }
                                        else if (route.type == TradeRoute.TradeRouteType.Energy && !Level.races[owner].enableEnergyCargoPod)
                                        {
                                            redo = true;
                                        }
                                        else if (route.type == TradeRoute.TradeRouteType.Food && !Level.races[owner].enableFoodCargoPod)
                                        {
                                            redo = true;
                                        }
                                        else if (route.type == TradeRoute.TradeRouteType.Metal && !Level.races[owner].enableMetalCargoPod)
                                        {
                                            redo = true;
                                        }
                                    } while (redo);
                                    route.amount = 0;
                                    planetDisplayed = i;
                                }
                                // Hover flags are set only after the arrows have been moved to
                                // this row, so they reflect this row's positions.
                                if (arrowLeft.Contains(MouseHandler.x, MouseHandler.y)) {
                                    arrowLeft.containmentOverride = true;
                                }
                                if (arrowRight.Contains(MouseHandler.x, MouseHandler.y)) {
                                    arrowRight.containmentOverride = true;
                                }
                                if (arrowExport.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    arrowExport.containmentOverride = true;
                                }
                                if (arrowImport.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    arrowImport.containmentOverride = true;
                                }
                                // arrowImport is moved only on import rows and arrowExport only on
                                // export rows, so the import check keeps a stale position from an
                                // earlier row from taking the click. A swap flips the route, flips
                                // the row's flag and recalculates both planets.
                                if (import && arrowImport.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                                {
                                    route.SwapImportExport();
                                    imports[i] = false;
                                    Level.galaxy.stars[route.starOrigin].planets[route.planetOrigin].UpdateStats();
                                    Level.galaxy.stars[route.starDestination].planets[route.planetDestination].UpdateStats();
                                    planetDisplayed = i;
                                }
                                else if (!import && arrowExport.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                                {
                                    route.SwapImportExport();
                                    imports[i] = true;
                                    Level.galaxy.stars[route.starOrigin].planets[route.planetOrigin].UpdateStats();
                                    Level.galaxy.stars[route.starDestination].planets[route.planetDestination].UpdateStats();
                                    planetDisplayed = i;
                                }
                                // Hold-to-repeat for minus: a fresh press steps at once. While the
                                // button is held, a step fires when the time since the last step
                                // exceeds factor milliseconds. factor starts at 200 and drops to
                                // 140, 100, 60, 40 and 20 as held time passes 1, 5, 10, 15 and 20
                                // seconds.
                                if (arrowLeftAmt.Contains(MouseHandler.x, MouseHandler.y) && (MouseHandler.IsButtonHeld(MouseButton.LEFT) || MouseHandler.IsButtonPressed(MouseButton.LEFT)))
                                {
                                    double delay = Shared.time.TotalGameTime.TotalMilliseconds - lastTimeLeft[i];
                                    int factor = 200;
                                    int mulfactor = 1;
                                    if (route.type == TradeRoute.TradeRouteType.Food) {
                                        mulfactor = 10;
                                    }
                                    if (pressedTimeLeft[i] > 1000)
                                    {
                                        factor -= 60;
                                    }
                                    if (pressedTimeLeft[i] > 5000)
                                    {
                                        factor -= 40;
                                    }
                                    if (pressedTimeLeft[i] > 10000)
                                    {
                                        factor -= 40;
                                    }
                                    if (pressedTimeLeft[i] > 15000)
                                    {
                                        factor -= 20;
                                    }
                                    if (pressedTimeLeft[i] > 20000)
                                    {
                                        factor -= 20;
                                    }

                                    // factor doubles at amounts of 250 and again at 1000. Example:
                                    // held 6 s at amount 300 gives 200 - 60 - 40 = 100, doubled to
                                    // 200 ms between steps.
                                    if (route.amount >= 250)
                                    {
                                        factor *= 2;
                                    }
                                    if (route.amount >= 1000)
                                    {
                                        factor *= 2;
                                    }
                                    bool forceClick = MouseHandler.IsButtonPressed(MouseButton.LEFT);
                                    if (delay > factor || forceClick)
                                    {
                                        lastTimeLeft[i] = Shared.time.TotalGameTime.TotalMilliseconds;
                                        // Step size grows with the amount: 1 below 250, 10 up to
                                        // 999 and 100 from 1000 on. Food uses 10 and 100 in the
                                        // first two ranges. Results below 0 are clamped to 0.
                                        if (route.amount < 250)
                                        {
                                            route.amount -= mulfactor;
                                        }
                                        else if (route.amount < 1000)
                                        {
                                            route.amount -= mulfactor * 10;
                                        }
                                        else
                                        {
                                            route.amount -= 100;
                                        }
                                        route.amount = Math.Max(route.amount, 0);
                                        planetDisplayed = i;
                                    }
                                    // On every held frame this adds the time since the last step,
                                    // not since the last frame, so the thresholds above are
                                    // reached faster than the same seconds of holding.
                                    pressedTimeLeft[i] += delay;
                                    if (forceClick)
                                    {
                                        pressedTimeRight[i] = 0;
                                        lastTimeRight[i] = Shared.time.TotalGameTime.TotalMilliseconds;
                                    }
                                }
                                else
                                {
                                    // When the button is not held over, the timers reset, so the
                                    // next hold starts again at the slow rate.
                                    pressedTimeLeft[i] = 0;
                                    lastTimeLeft[i] = Shared.time.TotalGameTime.TotalMilliseconds;
                                }

                                // Plus follows the same repeat timing and step sizes as minus,
                                // applied upward.
                                if (arrowRightAmt.Contains(MouseHandler.x, MouseHandler.y) && (MouseHandler.IsButtonHeld(MouseButton.LEFT) || MouseHandler.IsButtonPressed(MouseButton.LEFT)))
                                {
                                    double delay = Shared.time.TotalGameTime.TotalMilliseconds - lastTimeRight[i];
                                    int factor = 200;
                                    int mulfactor = 1;
                                    if (route.type == TradeRoute.TradeRouteType.Food) {
                                        mulfactor = 10;
                                    }
                                    if (pressedTimeRight[i] > 1000)
                                    {
                                        factor -= 60;
                                    }
                                    if (pressedTimeRight[i] > 5000)
                                    {
                                        factor -= 40;
                                    }
                                    if (pressedTimeRight[i] > 10000)
                                    {
                                        factor -= 40;
                                    }
                                    if (pressedTimeRight[i] > 15000)
                                    {
                                        factor -= 20;
                                    }
                                    if (pressedTimeRight[i] > 20000)
                                    {
                                        factor -= 20;
                                    }

                                    if (route.amount >= 250)
                                    {
                                        factor *= 2;
                                    }
                                    if (route.amount >= 1000)
                                    {
                                        factor *= 2;
                                    }
                                    bool forceClick = MouseHandler.IsButtonPressed(MouseButton.LEFT);
                                    if (delay > factor || forceClick)
                                    {
                                        lastTimeRight[i] = Shared.time.TotalGameTime.TotalMilliseconds;
                                        if (route.amount < 250)
                                        {
                                            route.amount += mulfactor;
                                        }
                                        else if (route.amount < 1000)
                                        {
                                            route.amount += mulfactor * 10;
                                        }
                                        else
                                        {
                                            route.amount += 100;
                                        }
                                        planetDisplayed = i;
                                    }
                                    pressedTimeRight[i] += delay;
                                    // A fresh press restarts the plus button's acceleration from
                                    // zero.
                                    if (forceClick)
                                    {
                                        pressedTimeRight[i] = 0;
                                        lastTimeRight[i] = Shared.time.TotalGameTime.TotalMilliseconds;
                                    }
                                }
                                else
                                {
                                    pressedTimeRight[i] = 0;
                                    lastTimeRight[i] = Shared.time.TotalGameTime.TotalMilliseconds;
                                }
                            }
                        }

                        // Recalculation runs once per frame, for the last changed row: the route,
                        // both its planets and the owner race's totals.
                        if (planetDisplayed >= 0)
                        {
                            tradeRoutes[planetDisplayed].Update();
                            Level.galaxy.stars[tradeRoutes[planetDisplayed].starOrigin].planets[tradeRoutes[planetDisplayed].planetOrigin].UpdateStats();
                            Level.galaxy.stars[tradeRoutes[planetDisplayed].starDestination].planets[tradeRoutes[planetDisplayed].planetDestination].UpdateStats();
                            Level.UpdateStats(owner);
                        }

                        // The new-route bar sits below the last row, with the local planet's icon
                        // at its left.
                        if (drawTradeRouteBar)
                        {
                            tradeRouteBar.mouseoverOnActivated = false;
                            Rectangle leftRect = new Rectangle(x, y, tradeWidth, tradeWidth);
                            tradeRouteBar.grayedOut = false;
                            tradeRouteBar.Move(x + tradeWidth / 2, y + tradeWidth / 2 - territoryHeader.bounds.Height / 2);
                            tradeRouteBar.text = "<New Trade Route>";
                            tradeRouteBar.Draw(globalA * .75f, 0);
                            SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)Level.galaxy.stars[starNumber].planets[planetNumber].environmentType], leftRect, globalWhite);
                            
                            
                            if (!disableclick)
                            {
                                if (boundarea.Contains(MouseHandler.x, MouseHandler.y))
                                {
                                    // A click starts exporting from this planet on the galaxy
                                    // screen, set to rewind to the planet services tab, and leaves
                                    // the screen switch to HandleInput. Nothing is started when
                                    // planetNumber is negative.
                                    if (tradeRouteBar.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
                                    {
                                        if (planetNumber >= 0)
                                        {
                                            GalaxyScreen.instance.BeginExporting(starNumber, planetNumber, GalaxyScreen.ExportUIRewind.PlanetServicesTab);
                                            switchToGalaxy = true;
                                        }
                                    }
                                }
                                
                            }
                        }
                        else if (tradeRoutes.Count == 0)
                        {
                            // With no routes and no new-route bar, a message fills the panel's
                            // width and a quarter of its height just under the header.
                            Shared.DrawTextInBox(12, true, "No Trade Routes", new Rectangle(x + tradeWidth / 2, territoryHeader.bounds.Bottom, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height / 4), darkGray, Shared.CentreAxis.bothAxes, true);
                        }
                    }
                    if (drawScrollBar)
                    {
                        scrollbar.Draw(globalWhite);
                    }
                    // The confirmation dialog is updated and drawn in a plain alpha-blend batch
                    // whatever the stencil setting. Afterwards a batch is reopened in the state
                    // that matches stencil.
                    SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                    confirmDeleteTradeRoute.Update();
                    confirmDeleteTradeRoute.Draw();
                    SpriteBatchXNA.End();
                    if (stencil)
                    {
                        SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                    }
                    else
                    {
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the current batch and clears the stencil buffer to 0. It then draws the panel mask
        /// image in the StencilMaskDraw state with the alpha-test effect, so only the mask's opaque
        /// enough pixels mark the stencil. Depth reads and writes are off for both the mask and the
        /// plain alpha-blend batch reopened afterwards.
        /// </summary>
        private void DrawStencil()
        {
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
        }
    }
}
