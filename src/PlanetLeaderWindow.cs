/*
 * Shows the player's race's planet leaders as a scrolling list, one row per leader, clipped with
 * the stencil buffer to the first panel of the colonies menu. RefreshPlanetList must run before
 * HandleInput or Draw. It builds the button lists and planet assignments that run in parallel with
 * the leaders list, and it sizes the panel and scrollbar. Each Draw recomputes every row's layout
 * and writes the info and dismiss button bounds, which the next HandleInput hit-tests. Clicking a
 * button queues a popup on MainUI, and clicking a checkbox toggles its activated flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Predestination
{
    // A Window is a list of visual components (depending on the type of Window) and some functions to interact with them.
    public class PlanetLeaderWindow : Window
    {
        /// <summary>
        /// Its bounds are recomputed in RefreshPlanetList and again on every Draw from the colonies
        /// menu's first panel. It is both the stencil mask shape and the area HandleInput accepts
        /// clicks in.
        /// </summary>
        private ColouredUIElement modulePanelMask; // the scrollable list of planets containing planet leaders
        /// <summary>
        /// Loaded once in the constructor from the UI theme folder named by GameOptions.UIName, so
        /// a theme change needs a new window instance.
        /// </summary>
        private Texture2D moneyicon, metalicon, squareBackground, softLine, popicon, foodicon, coalicon, energyicon, researchicon;

        ColouredUIElement header;
        ColouredUIElement tinyButton;

        /// <summary>
        /// Holds the race's own planetLeaders list, not a copy. The per-leader lists and
        /// assignments below are sized to its count at refresh time, so RefreshPlanetList should
        /// run again after leaders are added or removed.
        /// </summary>
        public List<PlanetLeader> leaders;

        /// <summary>
        /// These three lists match leaders index for index. Draw places the info and dismiss
        /// buttons each frame, and HandleInput tests clicks against those placements.
        /// </summary>
        public List<ColouredUIElement> leaderDismiss;
        public List<ColouredUIElement> leaderInfo;
        public List<ColouredUIElement> leaderAuto;

        /// <summary>
        /// These shared elements are moved and redrawn once per row during Draw, so their bounds
        /// only describe the row drawn last.
        /// </summary>
        public ColouredUIElement smallTab;
        public ColouredUIElement mediumTab;
        public ColouredUIElement square;

        /// <summary>
        /// When several existing planets name the same leader, the one found last in star order,
        /// then planet order, is kept.
        /// </summary>
        List<Planet> assignments; // parallel to leaders, lists assigned planet (or null)


        private Texture2D planetIconFuzzy;
        private Texture2D planetIconNone;

        /// <summary>
        /// tooltipTimer counts down in milliseconds of game time and is reloaded from
        /// GameOptions.timerTooltipTimer.
        /// </summary>
        private ColouredUIElement tooltipOver;
        private int tooltipTimer;

        /// <summary>
        /// Only loads textures and builds the fixed UI elements. No leader data is read here, so
        /// the lists used by Draw and HandleInput stay null until RefreshPlanetList runs.
        /// </summary>
        public PlanetLeaderWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("ShipDesign", topLeftX, topLeftY, width, height)
        {
            tooltipTimer = 0;

            background = new ColouredUIElement("", "\\Windows\\ShipDesign", "", topLeftX, topLeftY);
            modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);
            // The scrollbar is bound to the mask element, so its scroll range follows the mask
            // bounds set later in RefreshPlanetList.
            this.scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.RightBlock);

            softLine = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\softline.png");

            metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
            moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");
            popicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\populationicon.png");
            foodicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\foodicon.png");
            coalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\coalicon.png");
            energyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\powericonon.png");
            researchicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\researchicon.png");

            this.smallTab = new ColouredUIElement("", "PlanetScreen\\PlanetScreen Small Tab", "", 0, 0);
            this.mediumTab = new ColouredUIElement("", "PlanetScreen\\PlanetScreen Medium Tab", "", 0, 0);
            this.square = new ColouredUIElement("PlanetScreen\\Territory Icon", 0, 0);

            squareBackground = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");
            this.tinyButton = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);

            this.planetIconFuzzy = Shared.Content.Load<Texture2D>("PlanetMaps\\SmallPreviews\\fuzzy.png");
            this.planetIconNone = Shared.Content.Load<Texture2D>("PlanetMaps\\SmallPreviews\\noplanet.png");

            header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
        }

        /// <summary>
        /// Rebuilds all per-leader state from the current level: fresh button elements, the planet
        /// assignment of each leader, and the panel and scrollbar geometry.
        /// </summary>
        public void RefreshPlanetList()
        {
            leaders = Level.races[Level.myRace].planetLeaders;

            leaderDismiss = new List<ColouredUIElement>();
            leaderInfo = new List<ColouredUIElement>();
            leaderAuto = new List<ColouredUIElement>();

            for (int i = 0; i < leaders.Count; i++)
            {
                leaderDismiss.Add(new ColouredUIElement("RadialMenus\\No Button", 0, 0));
                leaderInfo.Add(new ColouredUIElement("RadialMenus\\Info Button", 0, 0));

                leaderAuto.Add(new ColouredUIElement("Checkbox", 0, 0));
                leaderAuto[leaderAuto.Count - 1].mouseoverOnActivatedAndMouseover = true;
            }

            // Filling with null first makes index l valid for every leader. Leaders whose planet
            // is not found stay null, and Draw shows them as "NONE".
            this.assignments = new List<Planet>();

            for (int i = 0; i < leaders.Count; i++)
            {
                assignments.Add(null);
            }

            // Scans every planet of every star once per leader, so the cost is leaders times
            // planets. For example, 5 leaders over 200 planets makes 1000 checks.
            for (int l = 0; l < leaders.Count; l++)
            {
                for (int i = 0; i < Level.galaxy.stars.Count; i++)
                {
                    for (int k = 0; k < Level.galaxy.stars[i].planets.Count; k++)
                    {
                        // Planets whose exists flag is false are skipped even if they still
                        // reference a leader.
                        if (Level.galaxy.stars[i].planets[k].exists)
                            if (Level.galaxy.stars[i].planets[k].leader != null)
                                if (Level.galaxy.stars[i].planets[k].leader == leaders[l])
                                    assignments[l] = Level.galaxy.stars[i].planets[k];
                    }
                }
            }

            // The border scales with the UI. At uiScale 1.5 it is 15 pixels, and the mask is 7
            // pixels narrower than the panel because of the integer division.
            int border = (int)(10.0f * Shared.uiScale);
            modulePanelMask.bounds = new Rectangle(MainUI.coloniesMenu.panels[0].bounds.X,
                MainUI.coloniesMenu.panels[0].bounds.Y,
                MainUI.coloniesMenu.panels[0].bounds.Width - border / 2,
                MainUI.coloniesMenu.panels[0].bounds.Height);

            // This is called after the mask bounds are set, so the scrollbar is built against the
            // current panel size.
            this.scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
        }

        // Return 0 for general input handling by other Windows; return 1 to stop input for other window (i.e. this mouse input consumed)
        public int HandleInput(bool frommenu)
        {
            // The mouse state is read once at the top, so every check below sees the same frame's
            // values.
            bool pressed = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool held = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool released = MouseHandler.IsButtonReleased(MouseButton.LEFT);

            bool rightPressed = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rightHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);

            int mouseX = MouseHandler.GetMouseX();
            int mouseDeltaX = MouseHandler.GetMouseXDelta();

            int mouseY = MouseHandler.GetMouseY();
            int mouseDeltaY = MouseHandler.GetMouseYDelta();

            int mouseScrollDelta = MouseHandler.GetMouseScrollDelta();

            // While the ship info window is showing, calls not made from the menu return 0 right
            // away, before interactedWithMenu is set or any button is tested.
            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
            {
                // The shipInfoWindow is drawn above other windows, and should be handled first,
                // this saves the player from scrolling over the second rather than the first
                if (!frommenu)
                    return 0;
            }

            //Inside window
            if (bounds.Contains(mouseX, mouseY))
                if (pressed || held || rightPressed || rightHeld)
                    Shared.interactedWithMenu = true;			// This (slightly weird) shared variable is used to deselect a selected planet, when the player clicks on an uncovered area of the screen

            //Above window
            if (bounds.Contains(mouseX, mouseY))
                Shared.interactedWithMenu = true;

            // Input outside the list panel returns 0 after interactedWithMenu may already have
            // been set, so the base window input and tooltips are not processed.
            if (!modulePanelMask.Contains(mouseX, mouseY))
                return 0;


            // Uses the Milliseconds component of the frame time, which stays within 0 to 999 per
            // frame.
            HandleTooltips(mouseX, mouseY, pressed, Shared.time.ElapsedGameTime.Milliseconds);

            // Bounds come from the last Draw, so a click lands on the buttons where they were
            // drawn in the previous frame. That includes rows scrolled past the panel edge, but
            // only inside the mask area.
            for (int i = 0; i < leaderDismiss.Count; i++)
            {
                if (leaderDismiss[i].Contains(mouseX, mouseY) & pressed)
                {
                    Sound.Play("button clicked");
                    Shared.interactedWithMenu = true;
                    // This only queues a confirmation popup; the leader is not removed here.
                    MainUI.PopupInfo pi = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainDismiss);
                    string str = "Really Dismiss " + this.leaders[i].name + "?!";
                    pi.AddTitle(str, 16.0f, true);
                    pi.AddPlanetLeader(this.leaders[i], false, false, true);
                    MainUI.AddPopupToOpenedQueue(pi);
                }
                if (leaderInfo[i].Contains(mouseX, mouseY) & pressed)
                {
                    Sound.Play("button clicked");
                    Shared.interactedWithMenu = true;
                    // The same leader entry builder is used as for dismissal, but with different
                    // flags, so the popup is shown as a report.
                    MainUI.PopupInfo pi = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ShipCaptainOffer);
                    string str = "Report on " + this.leaders[i].name;
                    pi.AddTitle(str, 16.0f, true);
                    pi.AddPlanetLeader(this.leaders[i], false, true, false);
                    MainUI.AddPopupToOpenedQueue(pi);
                }
                if (leaderAuto[i].Contains(mouseX, mouseY) & pressed)
                {
                    Sound.Play("button clicked");
                    Shared.interactedWithMenu = true;
                    // Flips the checkbox state on each press, but leaderAuto is not positioned in
                    // Draw here, so its bounds are whatever the element was created with.
                    leaderAuto[i].activated = !leaderAuto[i].activated;
                }
            }

            // The base window handles the remaining input, and its result becomes this method's
            // return value.
            return base.HandleInput(pressed, released, rightPressed, rightHeld, held, mouseX, mouseY, mouseDeltaX, mouseDeltaY);
        }

        /// <summary>
        /// Counts tooltipTimer down by elapsed while a tooltip is tracked. Because tooltipOver is
        /// cleared just before the test, the branch below runs on every call: any open tooltip is
        /// force-closed and the timer is reloaded.
        /// </summary>
        private void HandleTooltips(int x, int y, bool click, int elapsed)
        {
            bool tooltipPersists = false;

            if (tooltipOver != null && tooltipTimer > 0)
            {
                tooltipTimer -= elapsed;
                if (tooltipTimer <= 0)
                    tooltipPersists = true;
            }

            ColouredUIElement pastTooltip = tooltipOver;

            tooltipOver = null;

            if (tooltipOver == null || tooltipOver != pastTooltip)
            {
                if (MainUI.tooltips.opened)
                    MainUI.tooltips.ForceClose();
                tooltipTimer = GameOptions.timerTooltipTimer;
            }
        }

        /// <summary>
        /// Plays the closing animation from the current bounds and marks the window as closing.
        /// Reactivate undoes this.
        /// </summary>
        public override void Close(int frames)
        {
            AnimateUsingExistingBounds(frames);
            this.closing = true;
        }

        /// <summary>
        /// Adds nothing to the base animation.
        /// </summary>
        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// Names the fields leaders could be ordered by. The choice is kept in the order field.
        /// </summary>
        public enum PlanetLeaderOrdering
        {
            Name,
            Citizens,
            Food,
            Energy,
            Metal,
            NetTax,
            Research,
            Morale
        };

        public PlanetLeaderOrdering order;

        public Scrollbar scrollbar;

        /// <summary>
        /// Draws the window frame, then paints the mask shape into the stencil buffer, then draws
        /// the leader rows so that only pixels inside that shape appear.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts, float alphap)
        {
            // Resets the shared scrollbar state before any element of this window is drawn.
            ColouredUIElement.ResetScrollbar();

            // In this pass only the base window is drawn, with unfaded colours, and the masked
            // list is skipped.
            if (justStencillableParts)
            {
                base.Draw(white, uiColour);
                return;
            }

            float alpha = alphap;

            // Multiplies only the alpha channel. For example, with alphap 0.5 an opaque white
            // becomes white at half alpha.
            Color white2 = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));

            Color white3 = new Color(white.ToVector4() * new Vector4(1, 0.5f, 0.5f, alpha));
            Color white3_shadow = new Color(0.7f, 0.7f, 0.7f, 0.7f * alpha);
            Color uiColour2 = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));

            // From here on everything, the base window included, is tinted with white2 rather than
            // the UI colour.
            uiColour2 = white2;
            base.Draw(white2, uiColour2);

            int border = (int)(10.0f * Shared.uiScale);
            // The same computation as in RefreshPlanetList, repeated every frame so the mask
            // follows the colonies panel if it moves or resizes.
            modulePanelMask.bounds = new Rectangle(MainUI.coloniesMenu.panels[0].bounds.X,
                MainUI.coloniesMenu.panels[0].bounds.Y,
                MainUI.coloniesMenu.panels[0].bounds.Width - border / 2,
                MainUI.coloniesMenu.panels[0].bounds.Height);

            // clear the stencil buffer to inverse of desired (i.e. 0)
            SpriteBatchXNA.End();
            // Clears only the stencil to 0, so the colour already drawn is kept and the stencil
            // holds a value only where the mask is drawn next.
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

            // draw to the stencil buffer
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, sortMode: SpriteSortMode.Immediate, effect: SpriteBatchXNA.alphaTestEffect);

            // Panels shorter than 60 percent of the screen get the plain white image as the mask
            // shape. On a 1080-pixel screen that threshold is 648 pixels.
            if (modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
                SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, uiColour2);
            else
                SpriteBatchXNA.Draw(squareBackground, modulePanelMask.bounds, uiColour2);

            // Ends the mask pass so the next batch can start with the stencil test state.
            SpriteBatchXNA.End();

            // draw the contents of the window, masked to the area not already drawn
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, sortMode: SpriteSortMode.Immediate);

            int squareWidth = (int)(Shared.uiScale * 38);

            // Rows and the scrollbar are drawn only while the window is activated. Otherwise only
            // the frame and the stencil mask are drawn.
            if (activated)
            {
                int pos = modulePanelMask.bounds.X;
                // The first row starts above the panel top by the scroll offset. A 120-pixel
                // offset puts row 0 at 120 pixels above the mask, where the stencil hides it.
                int height = modulePanelMask.bounds.Y - this.scrollbar.moduleListScrollOffset;
                for (int n = 0; n < leaders.Count; n++)
                {
                    // background for the panel
                    Rectangle bg = new Rectangle(
                        pos,
                        height,
                        modulePanelMask.bounds.Width,
                        (int)(square.bounds.Height * 1.0f) + border * 4);
                    // Each row is the square's height plus four borders tall. This is the same
                    // amount height advances by at the end of the loop.
                    SpriteBatchXNA.Draw(this.squareBackground, bg, uiColour2);

                    this.square.mouseoverOnActivated = true;
                    // The portrait square sits two borders in from the row's left and top edges.
                    this.square.Move(pos + border * 2, height + border * 2);
                    this.square.Draw(uiColour2, uiColour2, 0);
                    SpriteBatchXNA.Draw(leaders[n].Image(), square.bounds, uiColour2);

                    // The leader's name is centred in the bottom quarter of the portrait.
                    Shared.DrawTextInBox(14, centreText: true, this.leaders[n].name,
                        new Rectangle((int)this.square.bounds.X,
                            (int)this.square.bounds.Bottom - this.square.bounds.Height / 4,
                            (int)this.square.bounds.Width,
                            (int)this.square.bounds.Height / 4), uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    // The info button goes in the portrait's top-left corner at three quarters of
                    // its final size. The dismiss button mirrors it at the top-right corner. These
                    // bounds are what HandleInput tests.
                    this.leaderInfo[n].bounds = new Rectangle(this.square.bounds.X, this.square.bounds.Y, (int)(this.leaderInfo[n].finalBounds.Width * 0.75f), (int)(this.leaderInfo[n].finalBounds.Height * 0.75f));
                    this.leaderInfo[n].Draw(uiColour2, uiColour2, 0);

                    this.leaderDismiss[n].bounds = new Rectangle(this.square.bounds.Right - (int)(this.leaderDismiss[n].finalBounds.Width * 0.75f), this.square.bounds.Y, (int)(this.leaderDismiss[n].finalBounds.Width * 0.75f), (int)(this.leaderDismiss[n].finalBounds.Height * 0.75f));
                    this.leaderDismiss[n].Draw(uiColour2, uiColour2, 0);

                    this.mediumTab.mouseoverOnActivated = true;
                    this.mediumTab.Move(this.square.bounds.Right + border * 2, this.square.bounds.Y);
                    this.mediumTab.Draw(uiColour2, uiColour2, 0);
                    Shared.DrawTextInBox(14, centreText: true, "Leader Bonuses", this.mediumTab.bounds, uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    // Each stat line is stacked below the medium tab, one stat image height plus
                    // half a border apart. A 20-pixel image with a 10-pixel border gives steps of
                    // 25 pixels.
                    for (int i = 0; i < this.leaders[n].stats.Count; i++)
                    {
                        ColouredUIElement statImage = PlanetLeader.StatImages[this.leaders[n].stats[i]];
                        Rectangle bounds;
                        bounds = new Rectangle(mediumTab.bounds.X + border / 2, mediumTab.bounds.Bottom + statImage.bounds.Height / 2 - border / 2 + (statImage.bounds.Height + border / 2) * i, statImage.bounds.Width, statImage.bounds.Height);

                        SpriteBatchXNA.Draw(statImage.whiteImage, bounds, uiColour2);

                        Rectangle textBounds;
                        textBounds = new Rectangle(bounds.Right + border, bounds.Y, mediumTab.bounds.Width - bounds.Width - border, bounds.Height);

                        string text = PlanetLeader.StatText[this.leaders[n].stats[i]];
                        // For a negative total the plus sign is removed from the template, so a
                        // template like "+%bonus%" with a total of -3 reads "-3" rather than
                        // "+-3".
                        if (this.leaders[n].statTotal[i] < 0)
                            text = text.Replace("+", "");
                        text = text.Replace("%bonus%", "" + this.leaders[n].statTotal[i]);

                        Shared.DrawTextInBox(10, centreText: true, text, textBounds, uiColour2, Shared.CentreAxis.yAxis, true, 1);
                    }

                    this.smallTab.mouseoverOnActivated = true;
                    this.smallTab.Move(this.mediumTab.bounds.Right + border * 2, this.square.bounds.Y);
                    this.smallTab.Draw(uiColour2, uiColour2, 0);
                    Shared.DrawTextInBox(14, centreText: true, "Salary", this.smallTab.bounds, uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    // The salary line uses a square money icon the height of the tab, with the
                    // cost text filling the rest of the width.
                    SpriteBatchXNA.Draw(this.moneyicon, new Rectangle(this.smallTab.bounds.X + border, this.smallTab.bounds.Bottom + border / 2, smallTab.bounds.Height, smallTab.bounds.Height), uiColour2);
                    Shared.DrawTextInBox(16, centreText: true, "-" + this.leaders[n].costPerTurn + " BC", new Rectangle((int)this.smallTab.bounds.X + this.smallTab.bounds.Height + border,
                        (int)this.smallTab.bounds.Bottom + border / 2,
                        (int)this.smallTab.bounds.Width - this.smallTab.bounds.Height - border,
                        (int)this.smallTab.bounds.Height), uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    // The same small tab is reused for the level box, moved down by one tab height
                    // plus three borders below the salary line.
                    this.smallTab.Move(this.mediumTab.bounds.Right + border * 2, this.smallTab.bounds.Bottom + this.smallTab.bounds.Height + border * 3);
                    this.smallTab.Draw(uiColour2, uiColour2, 0);
                    Shared.DrawTextInBox(14, centreText: true, "Level " + this.leaders[n].level, this.smallTab.bounds, uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    // The star texture is indexed by level minus 1, so level must be at least 1
                    // and no more than the number of rating textures.
                    SpriteBatchXNA.Draw(PlanetScreen.instance.combatQuadStarRatingsTex[this.leaders[n].level - 1], new Rectangle(this.smallTab.bounds.X + border, this.smallTab.bounds.Bottom + border / 2, smallTab.bounds.Height, smallTab.bounds.Height), uiColour2);
                    Shared.DrawTextInBox(16, centreText: true, "" + this.leaders[n].xp + " XP", new Rectangle((int)this.smallTab.bounds.X + this.smallTab.bounds.Height + border,
                        (int)this.smallTab.bounds.Bottom + border / 2,
                        (int)this.smallTab.bounds.Width - this.smallTab.bounds.Height - border,
                        (int)this.smallTab.bounds.Height), uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    // The third tab is placed right of the level tab, which shares its X position
                    // with the salary tab, so it lines up with the row's other top tabs.
                    this.smallTab.Move(this.smallTab.bounds.Right + border * 2, this.square.bounds.Y);
                    this.smallTab.Draw(uiColour2, uiColour2, 0);
                    Shared.DrawTextInBox(14, centreText: true, "Planet", this.smallTab.bounds, uiColour2, Shared.CentreAxis.bothAxes, true, 1);

                    Rectangle planet;
                    // A square box inset two borders on each side, as tall as it is wide.
                    planet = new Rectangle(this.smallTab.bounds.X + border * 2, this.smallTab.bounds.Bottom + border * 2,
                        this.smallTab.bounds.Width - border * 4, this.smallTab.bounds.Width - border * 4);
                    if (assignments[n] == null)
                    {
                        SpriteBatchXNA.Draw(planetIconNone, planet, uiColour2);
                        Shared.DrawTextInBox(16, centreText: true, "NONE", planet, uiColour2, Shared.CentreAxis.bothAxes, true, 1);
                    }
                    else
                    {
                        // The planet icon is chosen by casting the environment type to an index
                        // into the tooltip's planet icon array.
                        Texture2D image = MainUI.tooltips.tooltip.planetIcons[(int)assignments[n].environmentType];
                        Rectangle bg2 = new Rectangle(planet.X - border,
                                planet.Y - border,
                                planet.Width + border * 2,
                                planet.Height + border * 2);
                        Rectangle fg2 = new Rectangle(planet.X - border / 2,
                                planet.Y - border / 2,
                                planet.Width + border,
                                planet.Height + border);
                        // The outer glow takes its colour from the star and planet number. For
                        // owned planets (owner of 0 or more) its alpha pulses as 0.25 + 0.5 ×
                        // Shared.pulse, scaled by alpha.
                        Color planetColour = new Color(new Vector4(SunRenderer.GetPlanetColour(assignments[n].parentStar, assignments[n].planetNumber), 1.0f * alpha));
                        if (assignments[n].owner >= 0)
                            planetColour = new Color(new Vector4(SunRenderer.GetPlanetColour(assignments[n].parentStar, assignments[n].planetNumber), (0.25f + 0.5f * Shared.pulse) * alpha));
                        SpriteBatchXNA.Draw(planetIconFuzzy, bg2, planetColour);

                        // A smaller black fuzzy ring is drawn over the glow before the planet
                        // icon, leaving only the outer halo coloured.
                        planetColour = new Color(0f, 0f, 0f, 1 * alpha);
                        SpriteBatchXNA.Draw(planetIconFuzzy, fg2, planetColour);

                        SpriteBatchXNA.Draw(image, planet, uiColour2);

                        Shared.DrawTextInBox(10, centreText: true, assignments[n].name,
                            new Rectangle((int)planet.X,
                            (int)planet.Center.Y + border,
                            (int)planet.Width, (int)planet.Height / 2), uiColour2, Shared.CentreAxis.bothAxes, true);
                    }

                    // Moves down by the row height computed for bg, so rows tile with no gaps.
                    height += bg.Height;
                }

                // Switches back to plain alpha blending so the scrollbar is drawn without the
                // stencil mask.
                SpriteBatchXNA.End();
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, sortMode: SpriteSortMode.Immediate);

                this.scrollbar.Draw(white);
            }
        }

        /// <summary>
        /// Replays the opening animation from the existing bounds and clears the closing flag set
        /// by Close.
        /// </summary>
        internal void Reactivate()
        {
            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
            this.closing = false;
        }
    }

}
