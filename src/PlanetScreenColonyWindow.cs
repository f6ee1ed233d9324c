/*
 * Shows the side panel of the planet screen for one of the player's own cities, with three
 * mutually exclusive tabs: a building list, a city stats breakdown and saved blueprints. Activate
 * binds a planet and a city index and slides the window in. BuildBuildingList turns the race's
 * researched buildings into tooltip-bearing buttons sorted into three groups. Draw lays out the
 * tabs and a stencil-masked, scrollable panel each frame. Positions and greyed-out flags set while
 * drawing are what HandleInput reads on the next click, so a click that picks a building queues a
 * clone of it for placement on the planet screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using SpriteSortMode = Microsoft.Xna.Framework.Graphics.SpriteSortMode;

namespace Predestination
{
    public class PlanetScreenColonyWindow : Window
    {
        /// <summary>
        /// Clipping region for the scrollable list. DrawPanelMask writes it into the stencil
        /// buffer, and it is the parent of every building button. It is re-anchored to the bottom
        /// of finalBounds whenever the list is rebuilt or drawn.
        /// </summary>
        public ColouredUIElement modulePanelMask;

        ColouredUIElement metalIcon;
        ColouredUIElement energyIcon;
        ColouredUIElement energyIconNegative;
        public ColouredUIElement line;

        ColouredUIElement metalReserveArrowLeft;
        ColouredUIElement metalReserveArrowRight;

        ColouredUIElement zoomToPlanetViewButton;

        public ColouredUIElement buildingListTab;
        public ColouredUIElement cityStatsTab;
        public ColouredUIElement blueprintTab;

        public List<ColouredUIElement> buildingButtons;
        public List<ColouredUIElement> buildingButtonsLarge;
        public List<ColouredUIElement> buildingButtonsOnePerCity;


        /// <summary>
        /// City being shown. Activate assigns it, and Refresh and input reuse it without re-reading
        /// it from the planet.
        /// </summary>
        public Colony colony;
        /// <summary>
        /// Index of the shown city within planet.colonies. It stays -1 until the first Activate. A
        /// negative index passed to Activate falls back to this value.
        /// </summary>
        public int colonyNum = -1;

        /// <summary>
        /// Forces the first Activate to rebuild the list and activate both sub-windows even when
        /// the planet and city index are unchanged.
        /// </summary>
        bool firstload = true;
        /// <summary>
        /// Other code can set this to ask for a rebuild. Draw consumes it by calling Refresh and
        /// then clearing it, so the rebuild happens at the next drawn frame.
        /// </summary>
        public bool scheduleRefresh = false;

        public PlanetScreenBlueprintWindow blueprintWindow;
        public PlanetScreenCityStatsWindow cityStatsWindow;

        /// <summary>
        /// Every non-city building the race knows from any technology, in name order. It is rebuilt
        /// by BuildBuildingList and is not filtered by what the city can afford.
        /// </summary>
        public List<Building> buildings;

        public Planet planet;

        //Icons
        ColouredUIElement foodIcon;
        ColouredUIElement mineralIcon;
        ColouredUIElement uraniumIcon;
        ColouredUIElement researchIcon;
        ColouredUIElement coalIcon;

        ColouredUIElement foodIconOff;
        ColouredUIElement mineralIconOff;
        ColouredUIElement uraniumIconOff;
        ColouredUIElement researchIconOff;
        ColouredUIElement coalIconOff;

        //Territory
        ColouredUIElement territoryIcon;
        ColouredUIElement territoryHeader;
        /// <summary>
        /// Index into the race's cityBuildings of the preset icon under the mouse. It is written
        /// only while DrawBuildingList draws presets and is read by HandleInput to swap the city's
        /// central building.
        /// </summary>
        int cityBuildingOver = -1;

        /// <summary>
        /// Rectangle with the window three quarters on screen. It is computed in the constructor.
        /// </summary>
        Rectangle activeBounds;
        /// <summary>
        /// Rectangle that parks the window fully past the right edge of the screen. The window
        /// starts here.
        /// </summary>
        Rectangle inactiveBounds;
        Texture2D seperatingFrameGraphic;
        Matrix view;
        Vector3 rot;
        Vector3 camPos;
        /// <summary>
        /// Scrollbar bound to modulePanelMask. DrawBuildingList offsets every header, icon and
        /// button by its moduleListScrollOffset.
        /// </summary>
        public Scrollbar scrollbar;

        /// <summary>
        /// Creates every icon, tab and sub-window once and computes the window's resting rectangles
        /// from the background image size and the UI scale. It leaves the window parked off-screen
        /// until Activate is called.
        /// </summary>
        public PlanetScreenColonyWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("PlanetColony", topLeftX, topLeftY, width, height)
        {
            metalIcon = new ColouredUIElement("", "metalicon", "");
            energyIcon = new ColouredUIElement("", "powericonon", "");
            energyIconNegative = new ColouredUIElement("", "powericonoff", "");

            foodIcon = new ColouredUIElement("", "foodicon", "");
            foodIconOff = new ColouredUIElement("", "foodiconoff", "");

            mineralIcon = new ColouredUIElement("", "mineralicon", "");
            mineralIconOff = new ColouredUIElement("", "mineraliconoff", "");
            uraniumIcon = new ColouredUIElement("", "uraniumicon", "");
            uraniumIconOff = new ColouredUIElement("", "uraniumiconoff", "");
            coalIcon = new ColouredUIElement("", "coalicon", "");
            coalIconOff = new ColouredUIElement("", "coaliconoff", "");
            researchIcon = new ColouredUIElement("", "researchicon", "");
            researchIconOff = new ColouredUIElement("", "researchiconoff", "");

            firstload = true;

            //Territory
            territoryIcon = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
            territoryHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White");
            territoryHeader.AddText(16, true, "Territory Infrastructure:", Color.White, Color.White, true);

            // Creates the panel mask at the window's bottom-left, then moves it up by its own
            // height so that its bottom edge sits on the window's bottom edge.
            modulePanelMask = new ColouredUIElement("", @"\PlanetScreen\panelmask", "", bounds.Left, bounds.Bottom);
            modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);

            // The scrollbar is constructed around the mask, so its scrolling region follows the
            // mask's rectangle.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            line = new ColouredUIElement(@"\PlanetScreen\Line", topLeftX, topLeftY + 100);
            line.forceableMouseOver = true;

            // Tabs start far off-screen at -1000. Draw moves them above the divider line each
            // frame, so they cannot be clicked before the first draw.
            buildingListTab = new ColouredUIElement("PlanetScreen\\Planet Build List Tab", -1000, -1000);
            buildingListTab.AddText(10, false, "Buildings", Color.White, Color.White);
            buildingListTab.mouseoverOnActivatedAndMouseover = true;
            // The building list is the default tab. Only one of the three tabs is set activated at
            // a time by HandleInput.
            buildingListTab.activated = true;
            MainUI.tooltips.Register(buildingListTab, "Building List Tab", "A list of all buildings that can currently be built at this City.");

            cityStatsTab = new ColouredUIElement("PlanetScreen\\Planet Build List Tab", -1000, -1000);
            cityStatsTab.AddText(10, false, "City Stats", Color.White, Color.White);
            cityStatsTab.mouseoverOnActivatedAndMouseover = true;
            cityStatsWindow = new PlanetScreenCityStatsWindow("Build Queue Window", 0, 0, 0, 0);
            MainUI.tooltips.Register(cityStatsTab, "City Stats Tab", "Get a stat breakdown of this city.");

            blueprintTab = new ColouredUIElement("PlanetScreen\\Planet Build List Tab", -1000, -1000);
            blueprintTab.AddText(10, false, "Blueprints", Color.White, Color.White);
            blueprintTab.mouseoverOnActivatedAndMouseover = true;
            blueprintWindow = new PlanetScreenBlueprintWindow("Blueprint Window", 0, 0, 0, 0);
            MainUI.tooltips.Register(blueprintTab, "City Blueprint Tab", "Blueprints are saved templates for cities that can be re-used later.");

            rot = new Vector3(0, 0, 0);
            camPos = new Vector3(0.0f, 1, 0.0f);

            // The divider texture is loaded from the folder of the current UI theme, so it changes
            // with GameOptions.UIName.
            seperatingFrameGraphic = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\ColonyWindowFrameDivider.png");

            buildingButtons = new List<ColouredUIElement>();
            buildingButtonsLarge = new List<ColouredUIElement>();
            buildingButtonsOnePerCity = new List<ColouredUIElement>();

            //Metal Reserve Arrows
            metalReserveArrowLeft = new ColouredUIElement("\\PlanetScreen\\ColonyWindowArrowLeft", 0, 0);
            metalReserveArrowRight = new ColouredUIElement("\\PlanetScreen\\ColonyWindowArrowRight", 0, 0);

            zoomToPlanetViewButton = new ColouredUIElement("\\PlanetScreen\\ColonyWindowPlanetViewButton", 0, 0);

            //Bounds
            finalBounds.X = GameOptions.screenWidth - (int)((float)background.whiteImage.Width * Shared.uiScale);
            finalBounds.Y = GameOptions.screenHeight / 2 - (int)((float)background.whiteImage.Height * Shared.uiScale) / 2;
            finalBounds.Width = (int)((float)background.whiteImage.Width * Shared.uiScale);
            finalBounds.Height = (int)((float)background.whiteImage.Height * Shared.uiScale);

            // Worked example: with a screen width of 1920, a background 400 pixels wide and a
            // uiScale of 1, inactive X is 1920 + 300 = 2220, which is off-screen. Active X below
            // is 1920 - 300 = 1620.
            inactiveBounds.X = GameOptions.screenWidth + (int)((float)background.whiteImage.Width * 0.75f * Shared.uiScale);
            inactiveBounds.Y = GameOptions.screenHeight / 2 - (int)((float)background.whiteImage.Height * Shared.uiScale) / 2;
            inactiveBounds.Width = (int)((float)background.whiteImage.Width * Shared.uiScale);
            inactiveBounds.Height = (int)((float)background.whiteImage.Height * Shared.uiScale);

            // The active rectangle leaves a quarter of the width past the right edge. Its width
            // and height are scaled by uiScale a second time, on top of the inactive size.
            activeBounds.X = GameOptions.screenWidth - (int)((float)background.whiteImage.Width * 0.75f * Shared.uiScale);
            activeBounds.Y = inactiveBounds.Y;
            activeBounds.Width = (int)(((float)inactiveBounds.Width * Shared.uiScale));
            activeBounds.Height = (int)(((float)inactiveBounds.Height * Shared.uiScale));

            // Both the current and the target rectangle start off-screen. Activate then animates
            // toward finalBounds when the window is not yet activated.
            bounds = inactiveBounds;
            finalBounds = inactiveBounds;
        }

        /// <summary>
        /// Binds the window to a planet and a city and starts the slide-in animation if the window
        /// is closed. It rebuilds the list and re-activates the blueprint and stats sub-windows
        /// only when the planet or city changed, or on the first call. It returns silently without
        /// touching colony if the planet is missing, dead, not the player's, or has no city at that
        /// index.
        /// </summary>
        public void Activate(Planet planetToActivate, int colonyNumber)
        {
            bool reset = false;
            if (planet != planetToActivate)
                reset = true;

            // Passing a negative index re-shows the previously selected city. For example,
            // Activate(p, -1) after Activate(p, 2) shows city 2 again.
            if (colonyNumber < 0)
                colonyNumber = colonyNum;

            // The planet is stored before the guards run. A call that fails the guards still
            // replaces planet, which changes the reset comparison on the next call.
            planet = planetToActivate;

            if (planet == null) return;
            if (!planet.exists) return;
            if (planet.owner != Level.myRace) return;
            if (planet.colonies == null) return;
            if (planet.colonies.Count <= colonyNumber) return;
            if (planet.colonies[colonyNumber] == null) return;
            colony = planet.colonies[colonyNumber];
            bool changedCityNum = false;
            // This is compared against the old colonyNum before it is overwritten. The first
            // activation of city 0 counts as a change from -1.
            if (colonyNumber != colonyNum)
                changedCityNum = true;
            colonyNum = colonyNumber;

            // The slide-in only starts from the closed state. Re-activating an open window just
            // swaps its content.
            if (!activated)
            {
                AnimateTo(GameOptions.timerWindowAnimationFrames, finalBounds);
            }

            // Rebuilds on a change of city or planet and on first load. The sub-windows get the
            // same planet and index, so all three tabs describe the same city.
            if (changedCityNum || reset || firstload)
            {
                firstload = false;

                BuildBuildingList();
                blueprintWindow.Activate(planet, colonyNumber);
                cityStatsWindow.Activate(planet, colonyNumber);
            }

            // After the block above, firstload is already false, so the first argument carries the
            // value of reset.
            scrollbar.BuildScrollbar(firstload | reset, Scrollbar.ScrollbarType.NoChange);

            activated = true;
        }

        /// <summary>
        /// Rebuilds the building list for the already bound planet and city without re-running the
        /// activation or animation logic. It passes the same guards as Activate and is called from
        /// Draw when scheduleRefresh is set.
        /// </summary>
        internal void Refresh()
        {
            if (planet == null) return;
            if (!planet.exists) return;
            if (planet.owner != Level.myRace) return;
            if (planet.colonies == null) return;
            if (planet.colonies.Count <= colonyNum) return;
            if (planet.colonies[colonyNum] == null) return;
            // Stamps the planet's and star's numbers onto the city record before the rebuild,
            // keeping the city's back-references in step with its planet.
            planet.colonies[colonyNum].planetNumber = planet.planetNumber;
            planet.colonies[colonyNum].starNumber = planet.parentStar.starNumber;

            // Uses the colony field set by the last Activate and rebuilds the scrollbar with false
            // where Activate passes its reset flag.
            BuildBuildingList();
            scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
        }

        /// <summary>
        /// Rebuilds the three button groups from scratch. It gathers every building name from all
        /// of the race's technologies, drops duplicates, sorts by name, fetches each definition,
        /// skips city buildings, and gives each remaining building a tooltip-registered button
        /// parented to the panel mask. Button positions are left at zero until DrawBuildingList
        /// moves them. The colony field must already be set.
        /// </summary>
        public void BuildBuildingList()
        {
            //Clear out our building list ready to be rebuilt.
            if (buildingButtons != null)
                for (int i = 0; i < buildingButtons.Count; i++)
                {
                    // Tooltips from the previous build are deregistered before the lists are
                    // replaced, so discarded buttons do not keep tooltip entries.
                    MainUI.tooltips.DeRegister(buildingButtons[i]);
                }
            if (buildingButtonsOnePerCity != null)
                for (int i = 0; i < buildingButtonsOnePerCity.Count; i++)
                {
                    MainUI.tooltips.DeRegister(buildingButtonsOnePerCity[i]);
                }
            if (buildingButtonsLarge != null)
                for (int i = 0; i < buildingButtonsLarge.Count; i++)
                {
                    MainUI.tooltips.DeRegister(buildingButtonsLarge[i]);
                }
            buildingButtons = new List<ColouredUIElement>();
            buildingButtonsLarge = new List<ColouredUIElement>();
            buildingButtonsOnePerCity = new List<ColouredUIElement>();

            /////////////////////////////////////////////////
            //Find out what buildings we can build currently
            var possibleBuildings = colony.WorkOutBuildingOptions(false);

            /////////////////////////////////////////////////////////////
            List<string> buildingNames = new List<string>();
            buildings = new List<Building>();

            // Two technologies that unlock the same building name add it only once. For example,
            // if two technologies both list the same name, one button results.
            for (int i = 0; i < Level.races[Level.myRace].technology.Count; i++)
            {
                if (Level.races[Level.myRace].technology[i].buildings.Count > 0)
                {
                    for (int j = 0; j < Level.races[Level.myRace].technology[i].buildings.Count; j++)
                    {
                        string buildingName = Level.races[Level.myRace].technology[i].buildings[j];
                        if (!buildingNames.Contains(buildingName))
                        {
                            buildingNames.Add(buildingName);
                        }
                    }
                }
            }
            // Sorting the names fixes the order of buttons within each group, independent of
            // technology order.
            buildingNames.Sort();
            for (int i = 0; i < buildingNames.Count; i++)
            {
                // Definitions are fetched by name. Those flagged as city buildings are left out
                // because they appear as central-city presets instead.
                Building building = Building.Fetch(buildingNames[i]);

                if (!building.city)
                    buildings.Add(building);
            }

            // Re-anchors the mask to the bottom of finalBounds before the buttons are parented to
            // it.
            modulePanelMask.bounds = new Rectangle(finalBounds.X, finalBounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);

            var buildingButton = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
            buildingButtons.Clear();

            for (int i = 0; i < buildings.Count; i++)
            {
                var button = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                button.tag = buildings[i];
                // Parenting to the mask is what ties each button to the clipped, scrolled panel.
                button.parent = modulePanelMask;
                MainUI.tooltips.Register(button, buildings[i], TooltipWindow.TooltipType.PlanetTooltipBuilding);

                // Grouping rules. Any upgrade tier above zero goes to the large group, drawn as
                // Core Buildings. Otherwise a one-per-city, one-per-planet or one-per-system flag
                // goes to the service group. Everything else is a small building. Upgrade tier is
                // checked first, so a tiered one-per-city building counts as core.
                if (buildings[i].upgradeTier > 0)
                    buildingButtonsLarge.Add(button);
                else if (buildings[i].onePerCity || buildings[i].onePerPlanet || buildings[i].onePerSystem)
                    buildingButtonsOnePerCity.Add(button);
                else
                    buildingButtons.Add(button);
            }
        }

        /// <summary>
        /// Routes a frame's mouse state. Tab clicks switch the active tab and close any open
        /// resource graph. Open blueprint or stats sub-windows take the input exclusively.
        /// Otherwise a click inside the panel can start placing a building or swap the central city
        /// building, and the rest falls through to the base window. It returns 0 when nothing is
        /// bound or a sub-window consumed the input, and -1 while a resource graph is open.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            if (planet == null) return 0;
            if (!planet.exists) return 0;
            if (planet.owner != Level.myRace) return 0;
            if (planet.colonies == null) return 0;
            if (planet.colonies.Count <= colonyNum) return 0;
            if (planet.colonies[colonyNum] == null) return 0;

            // Any button activity over the window marks the frame as menu interaction, including
            // clicks that hit no control.
            if (bounds.Contains(x, y))
            {
                //Input is over the module building window
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }

            // The three tab handlers each activate their own tab and clear the other two, keeping
            // exactly one tab selected after a click.
            if (cityStatsTab.Contains(x, y) && click)
            {
                cityStatsTab.activated = true;
                buildingListTab.activated = false;
                blueprintTab.activated = false;

                cityStatsWindow.Activate(planet, colonyNum);

                PlanetScreen.instance.resourceWindow.CloseGraph();
            }

            if (buildingListTab.Contains(x, y) && click)
            {
                cityStatsTab.activated = false;
                buildingListTab.activated = true;
                blueprintTab.activated = false;

                PlanetScreen.instance.resourceWindow.CloseGraph();
            }

            // Greyed state is refreshed from the race's blueprint flag before the blueprint tab's
            // click test, so a greyed tab ignores clicks in the same frame.
            if (Level.races[Level.myRace].enableColonyBlueprints)
                blueprintTab.grayedOut = false;
            else
                blueprintTab.grayedOut = true;

            if (blueprintTab.Contains(x, y) && click && !blueprintTab.grayedOut)
            {
                cityStatsTab.activated = false;
                buildingListTab.activated = false;
                blueprintTab.activated = true;

                PlanetScreen.instance.resourceWindow.CloseGraph();
            }

            // Each sub-window receives input only while its tab is selected and it is itself
            // activated. The early return skips the building buttons and the base window for that
            // frame.
            if (blueprintTab.activated && blueprintWindow.activated)
            {
                blueprintWindow.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
                return 0;
            }

            if (cityStatsTab.activated && cityStatsWindow.activated)
            {
                cityStatsWindow.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
                return 0;
            }

            // While a resource graph is shown, the building list fades out in Draw, and clicks are
            // refused here so hidden buttons cannot be pressed.
            if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                //Block input when the graph is activated.
                return -1;
            }

            //Check to see if player is clicking a building button
            if (click && !PlanetScreen.instance.zooming)
            {
                // Button bounds and greyed flags come from the last DrawBuildingList call, so hit
                // tests match what was last drawn, including the scroll offset.
                if (modulePanelMask.Contains(x, y))
                {
                    if (!PlanetScreen.instance.zooming)
                    {
                        for (int i = 0; i < buildingButtons.Count; i++)
                        {
                            // A button counts only when it is under the cursor, was drawn active,
                            // and the city can still build another copy. CanBuildMore is
                            // re-checked because the greyed flag is one frame old.
                            if (buildingButtons[i].bounds.Contains(x, y) && !buildingButtons[i].grayedOut)
                            {
                                Building building = (Building)buildingButtons[i].tag;

                                if (colony.CanBuildMore(building, Level.myRace))
                                {
                                    Sound.Play("button clicked");
                                    Shared.interactedWithMenu = true;

                                    // A clone is handed to the planet screen so placement edits
                                    // its own copy and not the shared definition held in the
                                    // button's tag.
                                    PlanetScreen.instance.buildingBeingPlaced = building.Clone();
                                    PlanetScreen.instance.placingBuilding = true;
                                    PlanetScreen.instance.placeOnlyOne = false;
                                }
                            }
                        }

                        for (int i = 0; i < buildingButtonsLarge.Count; i++)
                        {
                            if (buildingButtonsLarge[i].bounds.Contains(x, y) && !buildingButtonsLarge[i].grayedOut)
                            {
                                Building building = (Building)buildingButtonsLarge[i].tag;

                                if (colony.CanBuildMore(building, Level.myRace))
                                {
                                    Sound.Play("button clicked");
                                    Shared.interactedWithMenu = true;

                                    PlanetScreen.instance.buildingBeingPlaced = building.Clone();
                                    PlanetScreen.instance.placingBuilding = true;
                                    PlanetScreen.instance.placeOnlyOne = false;
                                }
                            }
                        }

                        for (int i = 0; i < buildingButtonsOnePerCity.Count; i++)
                        {
                            if (buildingButtonsOnePerCity[i].bounds.Contains(x, y) && !buildingButtonsOnePerCity[i].grayedOut)
                            {
                                Building building = (Building)buildingButtonsOnePerCity[i].tag;

                                if (colony.CanBuildMore(building, Level.myRace))
                                {
                                    Sound.Play("button clicked");
                                    Shared.interactedWithMenu = true;

                                    PlanetScreen.instance.buildingBeingPlaced = building.Clone();
                                    PlanetScreen.instance.placingBuilding = true;
                                    PlanetScreen.instance.placeOnlyOne = false;
                                }
                            }
                        }
                    }

                    //Change Type of Colony (alien territories)
                    if (cityBuildingOver >= 0)
                    {
                        // Swaps the central building. The hovered preset is cloned and placed on
                        // building hex 84, then marked built, paid for and with zero build time,
                        // so it takes effect at once. The planet's stats are then recomputed. This
                        // runs only when the click is inside the mask and a preset was hovered
                        // during the last draw.
                        var building = Level.races[Level.myRace].cityBuildings[cityBuildingOver].Clone();
                        colony.PlaceBuilding(building, 84, true);
                        colony.buildingHexes[84].building.built = true;
                        colony.buildingHexes[84].building.paidFor = true;
                        colony.buildingHexes[84].building.buildTime = 0;
                        Sound.Play("button clicked");
                        Shared.interactedWithMenu = true;
                        planet.UpdateStats();
                    }
                }
            }

            // Sub-window animations are advanced from the input pass rather than from Draw.
            if (blueprintWindow.animating)
            {
                blueprintWindow.Animate();
            }
            if (cityStatsWindow.animating)
            {
                cityStatsWindow.Animate();
            }

            // The base handler receives everything except the scroll delta, and its result becomes
            // this method's result.
            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

        void ClickBuildingButton(int i)
        {

        }

        /// <summary>
        /// Closes by snapping the window onto the resource window's final rectangle and animating
        /// to that same rectangle. The window therefore stays put, and only the closing flag marks
        /// it for the base class.
        /// </summary>
        public override void Close(int frames)
        {
            bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
            AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X,
                    PlanetScreen.instance.resourceWindow.finalBounds.Y, (int)((float)PlanetScreen.instance.resourceWindow.finalBounds.Width), (int)((float)PlanetScreen.instance.resourceWindow.finalBounds.Height)));
            closing = true;
        }

        public override void Animate()
        {
            base.Animate();

        }

        /// <summary>
        /// Draws the window for the bound city. When activated, it positions and draws the three
        /// tabs and the divider line, installs the stencil mask, and then draws only the selected
        /// tab's content inside it. It also runs a scheduled Refresh first. When
        /// justStencillableParts is true nothing is drawn. It leaves an open immediate alpha-blend
        /// sprite batch for the caller.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts)
        {
            if (planet == null) return;
            if (!planet.exists) return;
            if (planet.owner != Level.myRace) return;
            if (planet.colonies == null) return;
            if (planet.colonies.Count <= colonyNum) return;
            if (planet.colonies[colonyNum] == null) return;

            if (justStencillableParts) return;


            // Deferred rebuild requested through scheduleRefresh. It runs before any layout so
            // this frame draws the new buttons.
            if (scheduleRefresh)
            {
                Refresh();
                scheduleRefresh = false;
            }

            // Content opacity starts from the window's transition. It is capped by the inverse of
            // the graph's opacity while a graph is active, and forced to zero while the previous
            // graph type is set.
            float _alpha = transition;

            // Worked example: transition 1 and graphAlpha 0.3 give min(1, 0.7) = 0.7, which the
            // remap below turns into 0.4.
            if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                _alpha = Math.Min(transition, 1f - PlanetScreen.instance.resourceWindow.graphAlpha);
            }
            if (PlanetScreen.instance.resourceWindow.graphActivatedTypePrevious != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                _alpha = 0f;
            }
            // Maps transition range 0.5 to 1 onto opacity 0 to 1, so content stays hidden for the
            // first half of the slide. For example, 0.75 becomes 0.5, and values under 0.5 become
            // negative.
            _alpha = _alpha * 2 - 1;

            // The background and tabs use the same remap but ignore the resource graph, so they
            // stay visible while the list fades.
            float alpha_bg = transition;
            alpha_bg = alpha_bg * 2 - 1;

            // While the tax window is open, both opacities are scaled by its percentageOfInitial.
            if (MainUI.taxWindow.activated)
            {
                _alpha = _alpha * MainUI.taxWindow.percentageOfInitial;
                alpha_bg = alpha_bg * MainUI.taxWindow.percentageOfInitial;
            }

            // While the tax window animates closed, opacity is scaled by the complement instead,
            // so this panel fades back in as the tax window fades out.
            if (!MainUI.taxWindow.activated && MainUI.taxWindow.animating)
            {
                _alpha = _alpha * (1f - MainUI.taxWindow.percentageOfInitial);
                alpha_bg = alpha_bg * (1f - MainUI.taxWindow.percentageOfInitial);
            }

            if (MainUI.taxWindow.activated)
            {
                _alpha = _alpha * MainUI.taxWindow.percentageOfInitial;
                alpha_bg = alpha_bg * MainUI.taxWindow.percentageOfInitial;
            }

            if (MainUI.taxWindow.activated && MainUI.taxWindow.animating)
            {
                _alpha = _alpha * (1f - MainUI.taxWindow.percentageOfInitial);
                alpha_bg = alpha_bg * (1f - MainUI.taxWindow.percentageOfInitial);
            }

            // Pre-multiplied colours shared by this method and the sub-windows. The red variant
            // halves green and blue and is used for costs the planet cannot cover.
            Color alphaWhite = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, _alpha));
            Color alphaRed = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, _alpha));

            Color alphauiColour = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, _alpha));


            // Layout is recomputed every frame from finalBounds and the tab sizes, so it follows
            // window animation and screen size.
            if (activated)
            {
                modulePanelMask.bounds = new Rectangle(finalBounds.X, finalBounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);

                // Tabs start three tab widths from the right screen edge. With 100-pixel tabs on a
                // 1920-pixel screen, City Stats sits at 1620, Buildings at 1720 and Blueprints at
                // 1820.
                int x = GameOptions.screenWidth - cityStatsTab.bounds.Width * 3;
                line.bounds = new Rectangle(x, modulePanelMask.bounds.Y, line.bounds.Width, line.bounds.Height);


                // Each tab's bottom edge rests on the top of the divider line, and the line's top
                // is the mask's top.
                cityStatsTab.bounds = new Rectangle(x, line.bounds.Top - cityStatsTab.bounds.Height, cityStatsTab.bounds.Width, cityStatsTab.bounds.Height);
                cityStatsTab.Draw(alpha_bg, 0);
                x += cityStatsTab.bounds.Width;

                buildingListTab.bounds = new Rectangle(x, line.bounds.Top - buildingListTab.bounds.Height, buildingListTab.bounds.Width, buildingListTab.bounds.Height);
                buildingListTab.Draw(alpha_bg, 0);
                x += buildingListTab.bounds.Width;

                blueprintTab.bounds = new Rectangle(x, line.bounds.Top - blueprintTab.bounds.Height, blueprintTab.bounds.Width, blueprintTab.bounds.Height);
                // Greyed state is refreshed here too, so the blueprint tab's look follows the race
                // flag even without input.
                if (!Level.races[Level.myRace].enableColonyBlueprints)
                    blueprintTab.grayedOut = true;
                else
                    blueprintTab.grayedOut = false;
                blueprintTab.Draw(alpha_bg, 0);
                x += cityStatsTab.bounds.Width;

                // The divider texture is drawn at its native size, inset a few pixels from the
                // window corner, with full opacity.
                Rectangle frameGraphicBounds = new Rectangle(bounds.Left + 5, bounds.Top + 4, seperatingFrameGraphic.Width, seperatingFrameGraphic.Height);
                SpriteBatchXNA.Draw(seperatingFrameGraphic, frameGraphicBounds, Color.White);

                line.Draw(alpha_bg, 0);

                //filter panel
                if (blueprintTab.activated && blueprintWindow.activated)
                {
                    // The blueprint filter panel is drawn before the stencil mask is installed, so
                    // it is not clipped to the list area.
                    blueprintWindow.DrawWindows(alpha_bg, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }


                // Everything drawn after this point is clipped to the mask, and the batch is left
                // in the stencil state.
                DrawPanelMask();

                // Only one content view is drawn: blueprints take precedence, then the building
                // list, then stats.
                if (blueprintTab.activated && blueprintWindow.activated)
                {
                    blueprintWindow.Draw(_alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }
                else if (buildingListTab.activated)
                {
                    DrawBuildingList(_alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }
                else if (cityStatsWindow.activated && cityStatsTab.activated)
                {
                    cityStatsWindow.Draw(_alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
                }

                // Restarts a plain immediate alpha-blend batch so later drawing is no longer
                // stencil-clipped. DrawBuildingList ends with Begin, so this End always has an
                // open batch to close.
                SpriteBatchXNA.End();
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            }

        }

        /// <summary>
        /// Installs the panel mask as a stencil. It ends the current batch, clears the stencil
        /// buffer to zero, draws the mask image with alpha testing in a stencil-write state, and
        /// then begins an alpha-blend batch that draws only where the mask was written. The clear
        /// must come first, or the previous frame's mask would still allow drawing.
        /// </summary>
        void DrawPanelMask()
        {
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Draws the building list in one top-to-bottom pass that advances a running y. First come
        /// central-city presets when the race has more than one, then the core, service and small
        /// groups in three-column grids. It then ends the batch for a second pass that draws a 3D
        /// model on each button, a third pass of name, metal and energy labels, and extra passes
        /// for preset models and the highlight on the current preset. Positions set here are what
        /// HandleInput hit-tests.
        /// </summary>
        void DrawBuildingList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            ColouredUIElement.ResetScrollbar();

            // Base spacing unit scaled with the UI. At a uiScale of 1 it is 10 pixels, so group
            // indents are 40 pixels and the top margin is 20 pixels.
            int spacing = (int)(Shared.uiScale * 10);

            // The first column starts four spacing units inside the mask's left edge.
            int x = modulePanelMask.bounds.X + spacing * 4;
            // Scrolling moves the whole list up by moduleListScrollOffset; header and icon moves
            // subtract it.
            int y = modulePanelMask.bounds.Y + spacing * 2;

            int centreX = x + territoryHeader.bounds.Width / 2;


            // The starting corner is remembered so columns can reset to the left edge and the
            // preset passes can recompute their row.
            var initX = x;
            var initY = y;

            //Show Alien Colony Presets
            if (Level.races[Level.myRace].cityBuildings.Count > 1)
            {
                // The hovered preset is cleared only when presets are shown, and a new one is
                // recorded only when the cursor is over one of their icons this frame.
                cityBuildingOver = -1;
                // Headers and icons move by the scroll offset while y keeps unscrolled
                // coordinates, so each group's spacing is independent of scrolling.
                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);

                //Add text here for reptilians
                if (Level.races[Level.myRace].archetype == Race.Archetype.Reptilian)
                {
                    territoryHeader.text = "Change Hatchery Type:";
                    territoryHeader.textColour = alphaWhite;
                    territoryHeader.textMousedOverColour = alphaWhite;

                }
                else
                {
                    territoryHeader.text = "Change Central City Type:";
                    territoryHeader.textColour = alphaWhite;
                    territoryHeader.textMousedOverColour = alphaWhite;
                }

                territoryHeader.Draw(alphaWhite, alphaWhite, 0);
                y += territoryHeader.bounds.Height;

                for (int i = 0; i < Level.races[Level.myRace].cityBuildings.Count; i++)
                {
                    // Presets sit in a single row with one spacing unit between icons. Icon i is
                    // at x + spacing + (spacing + width) * i.
                    territoryIcon.Move(x + spacing + (spacing + territoryIcon.bounds.Width) * i, y + spacing - scrollbar.moduleListScrollOffset);
                    territoryIcon.parent = modulePanelMask;
                    territoryIcon.Draw(alphaWhite, alphaWhite, 0);


                    // Hover is tested against the global mouse position, after the scroll offset
                    // has been applied to the icon.
                    if (territoryIcon.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        cityBuildingOver = i;
                    }

                    // Each preset's name fills the lower half of its icon. An empty name is used
                    // when the building's name is null.
                    Shared.DrawTextInBox(12, true, Level.races[Level.myRace].cityBuildings[i].name ?? "", new Rectangle(territoryIcon.bounds.X, territoryIcon.bounds.Center.Y, territoryIcon.bounds.Width, territoryIcon.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes, true);
                }

                // The row height plus two spacing units separates the preset row from the core
                // group below.
                y += territoryIcon.bounds.Height + spacing * 2;
            }
            x = initX;

            //Large buildings get their own sub group
            territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
            // The core header is always drawn, even when the large group is empty.
            territoryHeader.text = "Core Buildings:";
            territoryHeader.textColour = alphaWhite;
            territoryHeader.textMousedOverColour = alphaWhite;

            territoryHeader.Draw(alphaWhite, alphaWhite, 0);
            y += territoryHeader.bounds.Height + spacing;

            for (int i = 0; i < buildingButtonsLarge.Count; i++)
            {
                // Three-column grid. With 100-pixel buttons and spacing 10, columns are at initX,
                // initX + 120 and initX + 240. Unlike the other groups, this one has no extra
                // one-spacing indent.
                x = initX + (i % 3) * (buildingButtonsLarge[i].bounds.Width + spacing * 2);
                Building building = (Building)buildingButtonsLarge[i].tag;

                //grey out if we can't build any more
                buildingButtonsLarge[i].Move(x, y - scrollbar.moduleListScrollOffset);
                // Greyed flags are refreshed every frame from CanBuildMore, and HandleInput relies
                // on them.
                buildingButtonsLarge[i].grayedOut = !colony.CanBuildMore(building, Level.myRace);
                buildingButtonsLarge[i].visible = true;

                buildingButtonsLarge[i].Draw(alpha, 0);

                // A row ends after every third button, and y advances by a button height plus one
                // and a half spacing units.
                if (i % 3 == 2 && i < buildingButtonsLarge.Count)
                {
                    y += buildingButtonsLarge[i].bounds.Height + spacing + spacing / 2;
                }
            }
            // A partly filled last row is closed here. For example, 5 buttons close one row inside
            // the loop and then add one more height here. A count divisible by three needs
            // nothing, because the loop already advanced.
            if (buildingButtonsLarge.Count % 3 != 0)
            {
                y += buildingButtonsLarge[0].bounds.Height;
            }

            // Two spacing units of gap follow each group.
            y += spacing * 2;

            //ONE PER CITY BUILDINGS
            if (buildingButtonsOnePerCity.Count > 0)
            {
                // The service and small groups are skipped entirely, header included, when empty.
                // Their grids are indented one spacing unit further than the core grid.
                x = initX;

                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Service Buildings:";
                territoryHeader.textColour = alphaWhite;
                territoryHeader.textMousedOverColour = alphaWhite;

                territoryHeader.Draw(alphaWhite, alphaWhite, 0);
                y += territoryHeader.bounds.Height + spacing;

                for (int i = 0; i < buildingButtonsOnePerCity.Count; i++)
                {
                    x = initX + spacing + (i % 3) * (buildingButtonsOnePerCity[i].bounds.Width + spacing * 2);
                    Building building = (Building)buildingButtonsOnePerCity[i].tag;

                    //grey out if we can't build any more
                    buildingButtonsOnePerCity[i].Move(x, y - scrollbar.moduleListScrollOffset);
                    buildingButtonsOnePerCity[i].grayedOut = !colony.CanBuildMore(building, Level.myRace);
                    buildingButtonsOnePerCity[i].visible = true;

                    buildingButtonsOnePerCity[i].Draw(alpha, 0);

                    if (i % 3 == 2 && i < buildingButtonsOnePerCity.Count)
                    {
                        y += buildingButtonsOnePerCity[i].bounds.Height + spacing + spacing / 2;
                    }
                }
                if (buildingButtonsOnePerCity.Count % 3 != 0)
                {
                    y += buildingButtonsOnePerCity[0].bounds.Height;
                }

                y += spacing * 2;
            }

            //Small and upgrade buildings
            if (buildingButtons.Count > 0)
            {
                x = initX;

                territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
                territoryHeader.text = "Small Buildings:";
                territoryHeader.textColour = alphaWhite;
                territoryHeader.textMousedOverColour = alphaWhite;

                territoryHeader.Draw(alphaWhite, alphaWhite, 0);
                y += territoryHeader.bounds.Height + spacing;

                for (int i = 0; i < buildingButtons.Count; i++)
                {
                    x = initX + spacing + (i % 3) * (buildingButtons[i].bounds.Width + spacing * 2);
                    Building building = (Building)buildingButtons[i].tag;

                    //grey out if we can't build any more
                    buildingButtons[i].Move(x, y - scrollbar.moduleListScrollOffset);
                    buildingButtons[i].grayedOut = !colony.CanBuildMore(building, Level.myRace);
                    buildingButtons[i].visible = true;

                    buildingButtons[i].Draw(alpha, 0);

                    if (i % 3 == 2 && i < buildingButtons.Count)
                    {
                        y += buildingButtons[i].bounds.Height + spacing + spacing / 2;
                    }
                }
                if (buildingButtons.Count % 3 != 0)
                {
                    y += buildingButtons[0].bounds.Height;
                }
                y += spacing * 2;
            }


            // The scrollbar is drawn after layout, once y has reached the bottom of the content
            // for this frame.
            scrollbar.Draw(alphaWhite);

            #region Draw Buildings in 3d
            // The sprite batch is closed so the building models can be rendered directly. The
            // stencil state is kept so models are clipped to the mask like the buttons.
            SpriteBatchXNA.End();

            GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);

            // Each button shows its building's model at scale 3, centred on the button. The
            // service group also passes the UI scale as an extra size factor.
            for (int i = 0; i < buildingButtons.Count; i++)
            {
                Vector2 pos = new Vector2(buildingButtons[i].bounds.Center.X, buildingButtons[i].bounds.Center.Y);
                Building building = (Building)buildingButtons[i].tag;
                Shared.DrawBuilding2D(Shared.cameraPlanet, alpha, building, pos, 3f, planet);
            }
            for (int i = 0; i < buildingButtonsLarge.Count; i++)
            {
                Vector2 pos = new Vector2(buildingButtonsLarge[i].bounds.Center.X, buildingButtonsLarge[i].bounds.Center.Y);
                Building building = (Building)buildingButtonsLarge[i].tag;
                Shared.DrawBuilding2D(Shared.cameraPlanet, alpha, building, pos, 3f,planet);
            }
            for (int i = 0; i < buildingButtonsOnePerCity.Count; i++)
            {
                Vector2 pos = new Vector2(buildingButtonsOnePerCity[i].bounds.Center.X, buildingButtonsOnePerCity[i].bounds.Center.Y);
                Building building = (Building)buildingButtonsOnePerCity[i].tag;
                Shared.DrawBuilding2D(Shared.cameraPlanet, alpha, building, pos, 3f, planet, 1f * Shared.uiScale);
            }

            #endregion


            #region Building Draw Labels

            // The metal and energy icons are reused for every button, so their opacity is set once
            // for this pass.
            metalIcon.alpha = alpha;
            energyIcon.alpha = alpha;
            energyIconNegative.alpha = alpha;

            // The labels go in a separate batch after the models so they draw on top of them,
            // still inside the mask.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

            // All three groups are combined so one loop labels every button. The label positions
            // come from each button's bounds, not from the grid order.
            List<ColouredUIElement> buildingButtonsComplete = new List<ColouredUIElement>();
            buildingButtonsComplete.AddRange(buildingButtons);
            buildingButtonsComplete.AddRange(buildingButtonsLarge);
            buildingButtonsComplete.AddRange(buildingButtonsOnePerCity);

            Color labelColour = alphaWhite;
            Color labelColourRed = alphaRed;

            for (int i = 0; i < buildingButtonsComplete.Count; i++)
            {

                x = initX + spacing + (i % 3) * (buildingButtonsComplete[i].bounds.Width + spacing * 2);
                Building building = (Building)buildingButtonsComplete[i].tag;

                labelColour = alphaWhite;
                labelColourRed = alphaRed;

                //Dim the labels if we cannot build this building
                if (!colony.CanBuildMore(building, Level.myRace))
                {
                    // Buildings the city cannot build more of get their labels dimmed to 70
                    // percent, including their alpha.
                    labelColour = new Color(alphaWhite.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, 0.7f));
                    labelColourRed = new Color(alphaRed.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, 0.7f));
                }

                var buttonHeight = buildingButtonsComplete[i].bounds.Height;
                // Icons are 24 pixels at a uiScale of 1. The name fills the top third of the
                // button, and the cost icons sit three spacing units above its bottom.
                var iconSize = (int)(24f * Shared.uiScale);

                //Building Name
                Shared.DrawTextInBox(10, true, building.name, new Rectangle(buildingButtonsComplete[i].bounds.X + spacing/2, buildingButtonsComplete[i].bounds.Y + spacing / 2, buildingButtonsComplete[i].bounds.Width - spacing, buildingButtonsComplete[i].bounds.Height / 3), labelColour, Shared.CentreAxis.xAxis, true);

                //Metal Icon
                if (planet.metalStored < building.buildCostInMetal)
                {
                    // The metal cost turns red when the planet's stored metal is below the build
                    // cost. For example, 40 stored against a cost of 50 shows red.
                    metalIcon.DrawAt(labelColourRed, alphauiColour, new Rectangle(buildingButtonsComplete[i].bounds.X + spacing + spacing / 2, buildingButtonsComplete[i].bounds.Bottom - spacing * 3, iconSize, iconSize));
                    Shared.DrawText(10, true, "" + building.buildCostInMetal, new Vector2(metalIcon.bounds.Right + spacing / 2, metalIcon.bounds.Center.Y), labelColourRed, Shared.CentreAxis.yAxis, true);

                }
                else
                {
                    metalIcon.DrawAt(labelColour, alphauiColour, new Rectangle(buildingButtonsComplete[i].bounds.X + spacing + spacing / 2, buildingButtonsComplete[i].bounds.Bottom - spacing * 3, iconSize, iconSize));
                    Shared.DrawText(10, true, "" + building.buildCostInMetal, new Vector2(metalIcon.bounds.Right + spacing / 2, metalIcon.bounds.Center.Y), labelColour, Shared.CentreAxis.yAxis, true);
                }

                //Energy icon
                if (building.energyPerTurn > 0)
                {
                    // A positive energy yield shows the powered icon and a plus sign. Zero or
                    // negative yields show the unpowered icon and the raw number, so a negative
                    // value keeps its minus sign.
                    energyIcon.DrawAt(labelColour, alphauiColour, new Rectangle(buildingButtonsComplete[i].bounds.Center.X + spacing, buildingButtonsComplete[i].bounds.Bottom - spacing * 3, iconSize, iconSize));
                    Shared.DrawText(10, true, "+" + building.energyPerTurn, new Vector2(energyIcon.bounds.Right, energyIcon.bounds.Center.Y), labelColour, Shared.CentreAxis.yAxis, true);
                }
                else
                {
                    energyIconNegative.DrawAt(labelColour, alphauiColour, new Rectangle(buildingButtonsComplete[i].bounds.Center.X + spacing, buildingButtonsComplete[i].bounds.Bottom - spacing * 3, iconSize, iconSize));
                    Shared.DrawText(10, true, "" + building.energyPerTurn, new Vector2(energyIconNegative.bounds.Right, energyIconNegative.bounds.Center.Y), labelColour, Shared.CentreAxis.yAxis, true);
                }
            }

            SpriteBatchXNA.End();
            #endregion

            //Alien colony Presets
            if (Level.races[Level.myRace].cityBuildings.Count > 1)
            {
                // The preset row is recomputed from the starting corner: header height plus one
                // spacing unit, matching where the icons were drawn earlier.
                x = initX;
                y = initY;
                y += territoryHeader.bounds.Height;
                y += spacing;

                for (int i = 0; i < Level.races[Level.myRace].cityBuildings.Count; i++)
                {
                    territoryIcon.Move(x + spacing + (spacing + territoryIcon.bounds.Width) * i, y - scrollbar.moduleListScrollOffset);
                    // Models sit a quarter of the icon height above its centre, in the upper half,
                    // clear of the name text in the lower half.
                    Vector2 pos = new Vector2(territoryIcon.bounds.Center.X, territoryIcon.bounds.Center.Y - territoryIcon.bounds.Height / 4);
                    GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);
                    GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

                    // Models shrink with footprint as 3 / (sizeInSquares + 1). A 2-square building
                    // draws at scale 1, and a 1-square building at 1.5.
                    Shared.DrawBuilding2D(Shared.cameraPlanet, alpha, Level.races[Level.myRace].cityBuildings[i], pos, 3f / (Level.races[Level.myRace].cityBuildings[i].sizeInSquares + 1), planet);
                }
            }

            //Alien colony Presets
            if (Level.races[Level.myRace].cityBuildings.Count > 1)
            {
                x = initX;
                y = initY;

                // Additive blending inside the stencil lights up the preset that is currently in
                // use.
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive, SpriteSortMode.Immediate);

                y += territoryHeader.bounds.Height;
                y += spacing;
                // The highlight uses the shared blue with its alpha scaled by content opacity, so
                // it fades with the list.
                Vector4 backlight = Shared.blue.ToVector4();
                backlight.W = backlight.W * alpha;
                Color backlightAlpha = new Color(backlight);

                for (int i = 0; i < Level.races[Level.myRace].cityBuildings.Count; i++)
                {
                    territoryIcon.Move(x + spacing + (spacing + territoryIcon.bounds.Width) * i, y - scrollbar.moduleListScrollOffset);
                    // A preset counts as current when its name matches the building on hex 84. The
                    // icon is drawn twice additively to strengthen the glow.
                    if (Level.races[Level.myRace].cityBuildings[i].name == colony.buildingHexes[84].building.name)
                    {
                        territoryIcon.Draw(backlightAlpha, backlightAlpha, 0);
                        territoryIcon.Draw(backlightAlpha, backlightAlpha, 0);
                    }
                }
                SpriteBatchXNA.End();
            }


            // Reopens a default batch so the caller's End after this method has a batch to close.
            SpriteBatchXNA.Begin();
        }

    }
}
