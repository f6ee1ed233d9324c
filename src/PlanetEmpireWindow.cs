/*
 * Shows each existing planet the player's race owns in visited star systems as a scrolling list
 * clipped to a mask. Each row is a planet image followed by hexes for citizens, food, energy,
 * metal, net tax, research and morale, with odd rows shifted right so the rows interlock.
 * RefreshPlanetList gathers the planets and builds several per-row lists that must stay
 * index-aligned, and ReOrderPlanetList permutes all of them together whenever the sort column
 * changes. HandleInput turns a left click on a column tab into a new order and a click on a planet
 * into a switch to that planet's screen, and it drives the hover tooltip delay. Draw builds the
 * list on first use, places the tabs, writes the mask into the stencil buffer and then draws rows,
 * fill bars and tab highlights in separate sprite batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Window listing the player's colonies, sortable by one of eight columns; it reads the panel
    /// bounds of MainUI.coloniesMenu for its layout, so that menu must exist before
    /// RefreshPlanetList or Draw runs.
    /// </summary>
    public class PlanetEmpireWindow : Window
    {
        /// <summary>
        /// Sort keys, one per column tab, in the same left-to-right order the tabs are placed in
        /// Draw. Name sorts ascending and ignores case, Morale puts the lowest value first, and
        /// every other key puts the highest value first.
        /// </summary>
        public enum PlanetEmpireOrdering
        {
            Name,
            Citizens,
            Food,
            Energy,
            Metal,
            NetTax,
            Research,
            Morale
        }

        /// <summary>
        /// Rectangle of the scrollable list area, recomputed from the colonies menu's first panel;
        /// it is also the shape written to the stencil buffer, and clicks outside it are ignored.
        /// </summary>
        private ColouredUIElement modulePanelMask;
        /// <summary>
        /// Column tabs that choose the sort order; they all share one texture and are moved to sit
        /// in a row just above the list area on every Draw call.
        /// </summary>
        public ColouredUIElement nameTab;
        public ColouredUIElement citizensTab;
        public ColouredUIElement foodTab;
        public ColouredUIElement energyTab;
        public ColouredUIElement metalTab;
        public ColouredUIElement netTaxTab;
        public ColouredUIElement researchTab;
        public ColouredUIElement moraleTab;

        /// <summary>
        /// Hex drawn over each row's morale cell in that planet's loyalty warning colour; its
        /// texture also supplies the bottom-up morale fill drawn in the additive pass.
        /// </summary>
        public ColouredUIElement loyaltyHex;

        public int selectedTab;

        public int selectedShip;

        /// <summary>
        /// Icons and backgrounds loaded from the active UI skin folder named by GameOptions.UIName.
        /// </summary>
        Texture2D moneyicon, metalicon, squareBackground, softLine, popicon, foodicon, coalicon, energyicon, researchicon;
        /// <summary>
        /// Only this element's height is used: the list area starts that many pixels below the top
        /// of the colonies panel.
        /// </summary>
        ColouredUIElement header;

        ColouredUIElement tinyButton;
        /// <summary>
        /// Single shared pieces of a resource hex (top with icon, warning light, bottom text
        /// strip); each is moved and drawn again for every resource column of every row rather than
        /// kept per planet.
        /// </summary>
        ColouredUIElement hexTop;
        ColouredUIElement hexMiddle;
        ColouredUIElement hexWarning;
        ColouredUIElement hexBottom;

        /// <summary>
        /// Parallel per-row lists: index a in each of these refers to the same planet, so any code
        /// that adds, removes or reorders one must do the same to all of them.
        /// </summary>
        public List<Planet> planets;
        public List<ColouredUIElement> planetImages;
        public List<ColouredUIElement> planetCitizensHex;
        public List<ColouredUIElement> planetFoodHex;
        public List<ColouredUIElement> planetEnergyHex;
        public List<ColouredUIElement> planetMetalHex;
        public List<ColouredUIElement> planetNetTaxHex;
        public List<ColouredUIElement> planetResearchHex;
        public List<ColouredUIElement> planetMoraleHex;
        public List<ColouredUIElement> planetShipsInSystem;
        public List<ColouredUIElement> planetSurveyShipInOrbit;

        /// <summary>
        /// Per-row warning tints; Draw resets every entry to faded white at the start of each row
        /// and then overwrites it from the planet's warning light before the fill bars read it.
        /// </summary>
        public List<Color> populationWarningColour;
        public List<Color> foodWarningColour;
        public List<Color> metalWarningColour;
        public List<Color> energyWarningColour;
        public List<Color> loyaltyWarningColour;

        /// <summary>
        /// Current sort column; kept across refreshes so a rebuilt list returns in the same order.
        /// </summary>
        public PlanetEmpireOrdering order = PlanetEmpireOrdering.Name;

        /// <summary>
        /// Soft halo texture drawn twice behind each planet image: a planet-coloured glow with a
        /// smaller black disc on top of it.
        /// </summary>
        Texture2D planetIconFuzzy;
        
        /// <summary>
        /// Scrollbar bound to the list area; its moduleListScrollOffset shifts every row upwards
        /// when Draw lays out the rows.
        /// </summary>
        public Scrollbar scrollbar;

        /// <summary>
        /// Planet image under the cursor on the last HandleTooltips call, used to tell whether the
        /// hover has moved to a different planet.
        /// </summary>
        private ColouredUIElement tooltipOver;
        /// <summary>
        /// Milliseconds left before the hovered planet's tooltip opens; it is reset to
        /// GameOptions.timerTooltipTimer whenever the hover target changes.
        /// </summary>
        private int tooltipTimer;

        /// <summary>
        /// Loads all textures and creates the fixed UI elements; the planet rows themselves are
        /// only built by RefreshPlanetList.
        /// </summary>
        public PlanetEmpireWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("ShipDesign", topLeftX, topLeftY, width, height)
        {
            // -1 marks that no ship is selected.
            selectedShip = -1;

            tooltipTimer = 0;

            // The window background and the list mask start at the window's top-left corner;
            // RefreshPlanetList and Draw later resize the mask to fit the colonies panel.
            background = new ColouredUIElement("", "\\Windows\\ShipDesign", "", topLeftX, topLeftY);

            modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);
            // The scrollbar is created against the mask element, so it tracks the list area once
            // the mask bounds are set.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.FarRightBlock);

            // Each icon path is built as UIimages, then the skin name, then the file name, so a
            // different skin swaps every icon without code changes.
            softLine = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\softline.png");
            metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
            moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");
            popicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\populationicon.png");
            foodicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\foodicon.png");
            coalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\coalicon.png");
            energyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\powericonon.png");
            researchicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\researchicon.png");

            // Shared hex pieces start at the origin with no size; Draw gives them their size and
            // position on every row.
            hexTop = new ColouredUIElement("PlanetScreen\\Resource Top Indicator", 0, 0);
            hexMiddle = new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0);
            hexWarning = new ColouredUIElement("PlanetScreen\\Resource Warning Light", 0, 0);
            hexBottom = new ColouredUIElement("PlanetScreen\\Resource Bottom Indicator", 0, 0);
            loyaltyHex = new ColouredUIElement("PlanetScreen\\Loyalty Hex Indicator", 0, 0);

            squareBackground = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");

            // All eight tabs use the same white tab image; their labels are added in Draw.
            nameTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            citizensTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            foodTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            energyTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            metalTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            netTaxTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            researchTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            moraleTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);


            tinyButton = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);

            // The halo texture comes from the small planet previews folder, not from the UI skin.
            planetIconFuzzy = Shared.Content.Load<Texture2D>("PlanetMaps\\SmallPreviews\\fuzzy.png");

            // Header element used only for its height, which offsets the list area below the top
            // of the colonies panel.
            header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
        }

        /// <summary>
        /// Rebuilds the planet list and every parallel per-row list from the current galaxy,
        /// refreshes the dispatch icons, sorts by the saved order and resizes the list area; call
        /// it whenever colonies are gained or lost.
        /// </summary>
        public void RefreshPlanetList()
        {
            planets = new List<Planet>();

            // Only stars the player's race has visited are scanned, so an owned planet at an
            // unvisited star does not appear.
            for (int k = 0; k < Level.galaxy.stars.Count; k++)
            {
                if (Level.galaxy.stars[k].visited[Level.myRace] == true)
                {
                    for (int k2 = 0; k2 < Level.galaxy.stars[k].planets.Count; k2++)
                    {
                        Planet p = Level.galaxy.stars[k].planets[k2];

                        // Planet slots may be null or hold planets that no longer exist; both are
                        // skipped before the ownership test.
                        if (p != null && p.exists == true)
                        {
                            if (p.owner == Level.myRace)
                            {
                                planets.Add(p);
                            }
                        }
                    }
                }
            }
            
            // Every per-row list is replaced rather than cleared, so no element from a previous
            // refresh stays mixed in with the new rows.
            planetImages = new List<ColouredUIElement>();
            planetShipsInSystem = new List<ColouredUIElement>();
            planetSurveyShipInOrbit = new List<ColouredUIElement>();
            planetCitizensHex = new List<ColouredUIElement>();
            planetFoodHex = new List<ColouredUIElement>();
            planetEnergyHex = new List<ColouredUIElement>();
            planetMetalHex = new List<ColouredUIElement>();
            planetNetTaxHex = new List<ColouredUIElement>();
            planetResearchHex = new List<ColouredUIElement>();
            planetMoraleHex = new List<ColouredUIElement>();

            populationWarningColour = new List<Color>();
            foodWarningColour = new List<Color>();
            metalWarningColour = new List<Color>();
            energyWarningColour = new List<Color>();
            loyaltyWarningColour = new List<Color>();

            // Builds one entry per planet in every parallel list, in the same order as planets,
            // which keeps all indices aligned before sorting.
            for (int a = 0; a < planets.Count; a++)
            {
                // Each row gets its own middle hex per column because the row's column positions
                // and hit tests live in these elements' bounds.
                planetCitizensHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));
                planetFoodHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));
                planetEnergyHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));
                planetMetalHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));
                planetNetTaxHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));
                planetResearchHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));
                planetMoraleHex.Add(new ColouredUIElement("PlanetScreen\\Resource Middle Indicator", 0, 0));

                // Placeholder tints so every colour list has one entry per row; Draw replaces them
                // before use.
                populationWarningColour.Add(Color.White);
                foodWarningColour.Add(Color.White);
                metalWarningColour.Add(Color.White);
                energyWarningColour.Add(Color.White);
                loyaltyWarningColour.Add(Color.White);

                // The planet image is chosen by casting the planet's environment type to an index
                // into the tooltip window's planet icon list; it starts with an empty rectangle
                // because Draw places it.
                ColouredUIElement b = new ColouredUIElement(MainUI.tooltips.tooltip.planetIcons[(int)planets[a].environmentType], new Rectangle(0, 0, 0, 0));
                bool b2 = false;
                // Sets b2 when any stationary fleet of the player's race is at this planet's star.
                for (int k = 0; k < Level.fleets.Count; k++)
                {
                    if (Level.fleets[k].owner == Level.myRace && !Level.fleets[k].moving && Level.fleets[k].startStar == planets[a].parentStar.starNumber)
                    {
                        b2 = true;
                    }
                }
                if (planets[a].owner != Level.myRace && planets[a].spiesInstalled[Level.myRace].Count <= 0 && !b2)
                {
                    b.grayedOut = true;
                }
                // The planet is stored on its image so the tooltip and later lookups can get back
                // from the image to the planet.
                b.tag = planets[a];
                planetImages.Add(b);

                // Icon for ships in the system; UpdatePlanetDispatchIcons greys it out when none
                // are in orbit.
                ColouredUIElement c = new ColouredUIElement("RadialMenus\\Blueprint Button", 0, 0);
                planetShipsInSystem.Add(c);

                // Icon for a survey ship at the planet; UpdatePlanetDispatchIcons greys it out
                // unless one is in orbit or on its way.
                ColouredUIElement d = new ColouredUIElement("RadialMenus\\Planet Scan Button", 0, 0);
                planetSurveyShipInOrbit.Add(d);
            }
            // Dispatch icons are updated before sorting so their grey state moves with the planet
            // when the lists are permuted.
            UpdatePlanetDispatchIcons();
            // The Name pass gives the second pass a fixed starting order, so planets that tie in
            // the chosen column always end up in the same order whatever order the galaxy scan
            // produced.
            ReOrderPlanetList(PlanetEmpireOrdering.Name);
            ReOrderPlanetList(order);

            int buffer = (int)(10 * Shared.uiScale);
            // The list area sits under the header on the colonies menu's first panel and is
            // exactly eight tabs wide; for example, 100-pixel tabs give an 800-pixel area.
            modulePanelMask.bounds = new Rectangle(MainUI.coloniesMenu.panels[0].bounds.X,
                MainUI.coloniesMenu.panels[0].bounds.Y + header.bounds.Height,
                moraleTab.bounds.Width * 8,
                MainUI.coloniesMenu.panels[0].bounds.Height - header.bounds.Height);
            
            // The scrollbar is rebuilt after the list area is resized so its range matches the new
            // area.
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
        }

        /// <summary>
        /// Sets the grey state of each row's ships-in-system and survey icons from the current
        /// fleet and survey status of the planet's star.
        /// </summary>
        private void UpdatePlanetDispatchIcons()
        {
            for (int a = 0; a < planets.Count; a++)
            {
                // Several of the flags below are computed for every planet; only b, e and g decide
                // what is greyed out here.
                bool b = Star.CheckForShipsInOrbit(planets[a].parentStar.starNumber, Level.myRace);
                bool c = GalaxyScreen.instance.CanSendShipTo3DCoordinates(planets[a].parentStar.StarPosition, Level.myRace);
                bool d = Star.CheckForSurveyShipsAvailable(planets[a].parentStar.starNumber, Level.myRace);
                bool e = planets[a].surveyShipInOrbit != null;
                bool f = planets[a].explorationPercentage[Level.myRace] >= 1f;
                bool g = Star.SurveyShipAlreadySentToPlanet(planets[a].parentStar.starNumber, planets[a].planetNumber, Level.myRace);
                bool h = planets[a].colonies.Count > 0;
                // A null spy table counts as room for more spies, which also keeps the index into
                // it from running on null.
                bool i = planets[a].spiesInstalled == null || planets[a].spiesInstalled[Level.myRace].Count < Level.races[Level.myRace].spyLimit;
                bool j = Star.CheckForColonyShipsAvailable(planets[a].parentStar.starNumber, Level.myRace);
                bool k = Level.races[Level.myRace].environmentsCanPlaceColonyInReal.Contains(planets[a].environmentType);
                bool l = Star.ColonyShipAlreadySentToPlanet(planets[a].parentStar.starNumber, planets[a].planetNumber, Level.myRace);

                bool showsurvey = c & d & !e & !f & !g;
                bool showpsionics = c & i & h & (!(planets[a].owner == Level.myRace));
                bool showcolonise = c & j & !h & !k & !l;

                // The ships icon is greyed out when the player's race has no ships in orbit at the
                // planet's star.
                planetShipsInSystem[a].grayedOut = !b;
                // The survey icon is lit when a survey ship is already orbiting the planet or has
                // already been sent to it, and greyed out otherwise.
                planetSurveyShipInOrbit[a].grayedOut = !(g | e);
            }
        }

        /// <summary>
        /// Insertion sort that rebuilds every parallel list in the new order; each planet from the
        /// current list is inserted at a position chosen by the key, and the same position is used
        /// for all of its row elements.
        /// </summary>
        private void ReOrderPlanetList(PlanetEmpireOrdering order)
        {
            List<Planet> newPlanets = new List<Planet>();
            List<ColouredUIElement> newPlanetImages = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetCitizensHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetFoodHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetEnergyHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetMetalHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetNetTaxHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetResearchHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetMoraleHex = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetShipsInSystem = new List<ColouredUIElement>();
            List<ColouredUIElement> newPlanetSurveyShipInOrbit = new List<ColouredUIElement>();

            for (int k2 = 0; k2 < planets.Count; k2++)
            {
                // Position defaults to 0, so a planet that beats every entry already placed goes
                // to the front; each match below moves it just past that entry, and because the
                // placed list is already sorted the last match is the end of the run of entries
                // that come before it.
                int position = 0;

                //Find where to insert this planet. Work through the list from left to right
                //find an icon where this planet is more worthy
                if (order == PlanetEmpireOrdering.Name)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Case-insensitive comparison; entries that compare equal or lower stay
                        // ahead, so equal names keep their input order. For example, with "Alpha"
                        // and "beta" placed, "Beta" lands after "beta".
                        if (string.Compare(newPlanets[k].name.ToLowerInvariant(), planets[k2].name.ToLowerInvariant()) <= 0)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.Citizens)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Higher populations stay ahead, so the list runs from most to fewest
                        // citizens; a planet that ties goes in front of the equal entries already
                        // placed.
                        if (newPlanets[k].populationStored > planets[k2].populationStored)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.Energy)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Net energy is produced plus imported minus exported minus used; for
                        // example, 10 + 2 - 3 - 4 gives 5, and planets with more net energy come
                        // first.
                        int existingNetPower = newPlanets[k].energyProduced + newPlanets[k].energyImported - newPlanets[k].energyExported - newPlanets[k].energyUsed;
                        int newNetPower = planets[k2].energyProduced + planets[k2].energyImported - planets[k2].energyExported - planets[k2].energyUsed;
                        if (existingNetPower > newNetPower)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.Food)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Net food uses the same formula as energy and also sorts from highest to
                        // lowest.
                        int existingNetPower = newPlanets[k].foodProduced + newPlanets[k].foodImported - newPlanets[k].foodExported - newPlanets[k].foodUsed;
                        int newNetPower = planets[k2].foodProduced + planets[k2].foodImported - planets[k2].foodExported - planets[k2].foodUsed;
                        if (existingNetPower > newNetPower)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.Metal)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Net metal is produced plus imported minus exported minus used, highest
                        // first; the metal column in Draw shows CalculateNetMetal instead.
                        int existingMetals = newPlanets[k].metalProduced + newPlanets[k].metalImported - newPlanets[k].metalExported - newPlanets[k].metalUsed;
                        int newMetals = planets[k2].metalProduced + planets[k2].metalImported - planets[k2].metalExported - planets[k2].metalUsed;
                        if (existingMetals > newMetals)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.Morale)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // The key is the smallest of morale, security and health, and the
                        // comparison is reversed so the weakest planet comes first; for example,
                        // morale 60, security 40 and health 90 give a key of 40.
                        int existinglowestMorale = Math.Min(newPlanets[k].morale, Math.Min(newPlanets[k].security, newPlanets[k].health));
                        int newlowestMorale = Math.Min(planets[k2].morale, Math.Min(planets[k2].security, planets[k2].health));
                        if (existinglowestMorale < newlowestMorale)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.NetTax)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Sorts by CalculateSpaceMoneyPerTurn, the same figure the net tax column
                        // displays, highest first.
                        int existingTax = newPlanets[k].CalculateSpaceMoneyPerTurn();
                        int newTax = planets[k2].CalculateSpaceMoneyPerTurn();
                        if (existingTax > newTax)
                        {
                            position = k + 1;
                        }
                    }
                }

                if (order == PlanetEmpireOrdering.Research)
                {
                    for (int k = 0; k < newPlanets.Count; k++)
                    {
                        // Sorts by the floating-point research per turn, highest first; the column
                        // shows it cut to a whole number, so rows that look equal can still be in
                        // order.
                        float existingResearch = newPlanets[k].researchPerTurn;
                        float newResearch = planets[k2].researchPerTurn;
                        if (existingResearch > newResearch)
                        {
                            position = k + 1;
                        }
                    }
                }

                // The same insertion position is applied to every parallel list, which is what
                // keeps row index a pointing at the same planet in each of them.
                newPlanets.Insert(position, planets[k2]);
                newPlanetImages.Insert(position, planetImages[k2]);
                newPlanetCitizensHex.Insert(position, planetCitizensHex[k2]);
                newPlanetFoodHex.Insert(position, planetFoodHex[k2]);
                newPlanetEnergyHex.Insert(position, planetEnergyHex[k2]);
                newPlanetMetalHex.Insert(position, planetMetalHex[k2]);
                newPlanetNetTaxHex.Insert(position, planetNetTaxHex[k2]);
                newPlanetResearchHex.Insert(position, planetResearchHex[k2]);
                newPlanetMoraleHex.Insert(position, planetMoraleHex[k2]);
                newPlanetShipsInSystem.Insert(position, planetShipsInSystem[k2]);
                newPlanetSurveyShipInOrbit.Insert(position, planetSurveyShipInOrbit[k2]);
            }
            // The sorted lists replace the old ones; the warning colour lists are not permuted
            // because Draw rewrites each entry before reading it.
            planetImages = newPlanetImages;
            planets = newPlanets;
            planetCitizensHex = newPlanetCitizensHex;
            planetFoodHex = newPlanetFoodHex;
            planetEnergyHex = newPlanetEnergyHex;
            planetMetalHex = newPlanetMetalHex;
            planetNetTaxHex = newPlanetNetTaxHex;
            planetResearchHex = newPlanetResearchHex;
            planetMoraleHex = newPlanetMoraleHex;
            planetShipsInSystem = newPlanetShipsInSystem;
            planetSurveyShipInOrbit = newPlanetSurveyShipInOrbit;
        }

        /// <summary>
        /// Handles mouse input for one frame and returns the base window's result, or 0 when the
        /// input was blocked, used for a tab change or fell outside the list area.
        /// </summary>
        public int HandleInput(bool frommenu)
        {
            // Mouse state is read once at the start so every check in this frame sees the same
            // press, hold, release and position values.
            bool b = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool b2 = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool b3 = MouseHandler.IsButtonReleased(MouseButton.LEFT);
            bool b4 = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool b5 = MouseHandler.IsButtonHeld(MouseButton.RIGHT);
            int x = MouseHandler.GetMouseX();
            int d = MouseHandler.GetMouseXDelta();
            int y = MouseHandler.GetMouseY();
            int d2 = MouseHandler.GetMouseYDelta();
            int scrollamount = MouseHandler.GetMouseScrollDelta();

            // While the ship info window is showing, this window takes no input unless the call
            // comes from the menu.
            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
            {
                if (!frommenu)
                {
                    return 0;
                }
            }

            // Any left or right button activity over the window, or just hovering over it, marks
            // the frame as used by a menu.
            if (bounds.Contains(x, y))
            {
                if (b || b2 || b4 || b5)
                {
                    Shared.interactedWithMenu = true;
                }
            }

            if (bounds.Contains(x, y))
            {
                Shared.interactedWithMenu = true;
            }

            // The tab tests use the non-short-circuit & so every tab is tested; if tabs
            // overlapped, the last matching tab in this sequence would decide the order.
            bool changedTab = false;
            if (nameTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Name;
                changedTab = true;
            }

            if (citizensTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Citizens;
                changedTab = true;
            }

            if (foodTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Food;
                changedTab = true;
            }

            if (energyTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Energy;
                changedTab = true;
            }

            if (metalTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Metal;
                changedTab = true;
            }

            if (netTaxTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.NetTax;
                changedTab = true;
            }

            if (researchTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Research;
                changedTab = true;
            }

            if (moraleTab.Contains(x, y) & b)
            {
                order = PlanetEmpireOrdering.Morale;
                changedTab = true;
            }

            // A tab click sorts again, scrolls back to the top and consumes the click so it cannot
            // also open a planet on the same frame.
            if (changedTab)
            {
                Sound.Play("button clicked");
                Shared.interactedWithMenu = true;
                ReOrderPlanetList(PlanetEmpireOrdering.Name); //This one seems to work better
                ReOrderPlanetList(order);
                // Resetting the offset puts the first row of the new order in view.
                scrollbar.moduleListScrollOffset = 0;
                return 0;
            }

            // Rows scrolled past the list area are clipped on screen but still keep their bounds,
            // so only input inside the area may reach the rows.
            if (!modulePanelMask.Contains(x, y))
            {
                //This stuff is going to be drawn using the stencil.
                return 0;
            }

            // The tooltip delay counts down using this frame's elapsed game time in milliseconds.
            HandleTooltips(x, y, b, Shared.time.ElapsedGameTime.Milliseconds);

            // A left press on a planet image opens that planet, but only when Star.CanOpenPlanet
            // allows the player's race to open it.
            for (int k = 0; k < planets.Count; k++)
            {
                if (planetImages[k].Contains(x, y) & b)
                {
                    bool result = Star.CanOpenPlanet(planets[k], Level.myRace);
                    if (result)
                    {
                        Sound.Play("button clicked");
                        Shared.interactedWithMenu = true;
                        // Switches to the planet screen for the planet's star and index, then
                        // closes the colonies menu that hosts this list.
                        Shared.SwitchToPlanetScreen(planets[k].parentStar.starNumber, planets[k].planetNumber, false);
                        MainUI.coloniesMenu.Close();
                    }
                }
            }
            // The base window gets left pressed, released, right pressed, right held and left
            // held, in that order, with position and deltas.
            return base.HandleInput(b, b3, b4, b5, b2, x, y, d, d2);
        }

        /// <summary>
        /// Opens the planet tooltip once the cursor has stayed on the same planet image for the
        /// full delay, and closes it when the cursor leaves or moves to another planet; the click
        /// argument plays no part.
        /// </summary>
        private void HandleTooltips(int x, int y, bool click, int elapsed)
        {
            // Ready the tooltip for planets. This tells you what is on the planet when you mouse over it
            bool openTooltipNow = false;
            // The countdown only runs while a planet is hovered and time is left, so
            // openTooltipNow is true only on the frame the timer crosses zero. For example, 500 ms
            // at 16 ms per frame still has 4 ms left after 31 frames and opens on the 32nd.
            if (tooltipOver != null && tooltipTimer > 0)
            {
                tooltipTimer -= elapsed;
                if (tooltipTimer <= 0)
                {
                    openTooltipNow = true;
                }
            }

            // The previous target is saved before the hover is found again so a change of planet
            // can be detected below.
            ColouredUIElement wasTooltipOver = tooltipOver;
            tooltipOver = null;
            // If images overlap, the last one containing the cursor becomes the hover target.
            for (int i = 0; i < planetImages.Count; i++)
            {
                if (planetImages[i].Contains(x, y))
                {
                    tooltipOver = planetImages[i];
                    if (openTooltipNow)
                    {
                        // The tooltip gets the planet stored in the image's tag and the image
                        // bounds to anchor on.
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.GalaxyTooltipPlanet, "", "", "", planetImages[i].tag, planetImages[i].bounds, false);
                    }
                }
            }
            // Moving off all planets or onto a different one closes any open tooltip and restarts
            // the delay, so every new hover waits the full time.
            if (tooltipOver == null || tooltipOver != wasTooltipOver)
            {
                if (MainUI.tooltips.opened)
                {
                    MainUI.tooltips.ForceClose();
                }
                // On the first frame over a new planet this only loads the timer; the countdown
                // starts on the next call.
                tooltipTimer = GameOptions.timerTooltipTimer;
            }
        }

        /// <summary>
        /// Starts the closing animation from the current bounds and flags the window as closing;
        /// Reactivate undoes the flag.
        /// </summary>
        public override void Close(int frames)
        {
            AnimateUsingExistingBounds(frames);
            closing = true;
        }

        /// <summary>
        /// Adds nothing to the base animation.
        /// </summary>
        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// Draws the window for the stencil pass or in full. The full path ends one sprite batch
        /// and opens several others, so the caller must have a batch open on entry, and a batch is
        /// still open when this returns, in DrawAlphaBlend state when the rows were drawn.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts, float alphap)
        {
            // In the stencil-only pass just the base window is drawn and no batch is ended or
            // begun.
            if (justStencillableParts)
            {
                base.Draw(white, uiColour);
                return;
            }
            float alpha = alphap;
            // alphap scales only the alpha channel, fading the whole window in and out with the
            // same factor.
            Color whiteA = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));
            Color whiteSelection = new Color(white.ToVector4() * new Vector4(1.0f, 0.5f, 0.5f, alpha));
            Color uiColour2 = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));
            Color greyOut = new Color(0.7f, 0.7f, 0.7f, 0.7f * alpha);

            // From here on the window chrome and list panel use the faded white tint, not the
            // colour passed in.
            uiColour2 = whiteA;

            base.Draw(whiteA, uiColour2);

            int buffer = (int)(10 * Shared.uiScale);
            // Recomputed every frame with the same formula as RefreshPlanetList so the list area
            // follows the colonies panel while it animates or moves.
            modulePanelMask.bounds = new Rectangle(MainUI.coloniesMenu.panels[0].bounds.X,
                MainUI.coloniesMenu.panels[0].bounds.Y + header.bounds.Height,
                moraleTab.bounds.Width * 8,
                MainUI.coloniesMenu.panels[0].bounds.Height - header.bounds.Height);
            // Tabs sit side by side directly above the list area, tab n at the left edge plus n
            // tab widths; for example, with 100-pixel tabs the Morale tab starts 700 pixels in.
            nameTab.Move(modulePanelMask.bounds.Left + 0, modulePanelMask.bounds.Y - nameTab.bounds.Height);
            citizensTab.Move(modulePanelMask.bounds.Left + citizensTab.bounds.Width * 1, modulePanelMask.bounds.Y - citizensTab.bounds.Height);
            foodTab.Move(modulePanelMask.bounds.Left + foodTab.bounds.Width * 2, modulePanelMask.bounds.Y - foodTab.bounds.Height);
            energyTab.Move(modulePanelMask.bounds.Left + energyTab.bounds.Width * 3, modulePanelMask.bounds.Y - energyTab.bounds.Height);
            metalTab.Move(modulePanelMask.bounds.Left + metalTab.bounds.Width * 4, modulePanelMask.bounds.Y - metalTab.bounds.Height);
            netTaxTab.Move(modulePanelMask.bounds.Left + netTaxTab.bounds.Width * 5, modulePanelMask.bounds.Y - netTaxTab.bounds.Height);
            researchTab.Move(modulePanelMask.bounds.Left + researchTab.bounds.Width * 6, modulePanelMask.bounds.Y - researchTab.bounds.Height);
            moraleTab.Move(modulePanelMask.bounds.Left + moraleTab.bounds.Width * 7, modulePanelMask.bounds.Y - moraleTab.bounds.Height);

            // Labels are passed on every frame at size 11 in the faded white.
            moraleTab.AddText(11.0f, true, "Morale", whiteA, whiteA, true);
            energyTab.AddText(11.0f, true, "Energy", whiteA, whiteA, true);
            nameTab.AddText(11.0f, true, "Name", whiteA, whiteA, true);
            metalTab.AddText(11.0f, true, "Metal", whiteA, whiteA, true);
            citizensTab.AddText(11.0f, true, "Citizens", whiteA, whiteA, true);
            foodTab.AddText(11.0f, true, "Food", whiteA, whiteA, true);
            researchTab.AddText(11.0f, true, "Research", whiteA, whiteA, true);
            netTaxTab.AddText(11.0f, true, "Net Tax", whiteA, whiteA, true);

            // The tabs are drawn in the batch that was open on entry, before it is ended for the
            // stencil pass.
            moraleTab.Draw(whiteA, whiteA, 0);
            energyTab.Draw(whiteA, whiteA, 0);
            nameTab.Draw(whiteA, whiteA, 0);
            metalTab.Draw(whiteA, whiteA, 0);
            citizensTab.Draw(whiteA, whiteA, 0);
            foodTab.Draw(whiteA, whiteA, 0);
            researchTab.Draw(whiteA, whiteA, 0);
            netTaxTab.Draw(whiteA, whiteA, 0);

            // The current batch is ended so the stencil buffer can be cleared and drawn into with
            // a different state.
            SpriteBatchXNA.End();

            // The stencil is cleared to 0 so only the mask drawn next marks pixels.
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

            // The list area's shape is written into the stencil buffer using the alpha-test
            // effect, so only opaque texels of the mask count.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

                // Below 60% of the screen height the mask's own image is the shape; taller areas
                // use the square panel background stretched to fit. For example, on a 1080-pixel
                // screen the limit is 648 pixels.
                if (modulePanelMask.bounds.Height < (GameOptions.screenHeight * 0.6f))
                {
                    SpriteBatchXNA.Draw(modulePanelMask.whiteImage,
                    modulePanelMask.bounds,
                    whiteA);
                }
                else
                {
                    SpriteBatchXNA.Draw(squareBackground,
                        modulePanelMask.bounds,
                        whiteA);
                }
                
            SpriteBatchXNA.End();

            // Everything drawn in this batch, the panel background and the rows included, is
            // limited to the pixels marked in the stencil, so rows scrolled past the area are cut
            // off.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
                if (modulePanelMask.bounds.Height < (GameOptions.screenHeight * 0.6f))
                {
                    // The visible panel background uses the same image choice as the mask so its
                    // edges match the clipped area.
                    modulePanelMask.Draw(whiteA, uiColour2, 0);
                }
                else
                {
                    SpriteBatchXNA.Draw(squareBackground,
                        modulePanelMask.bounds,
                        whiteA);
                }

            moraleTab.Draw(whiteA, whiteA, 0);
            energyTab.Draw(whiteA, whiteA, 0);
            nameTab.Draw(whiteA, whiteA, 0);
            metalTab.Draw(whiteA, whiteA, 0);
            citizensTab.Draw(whiteA, whiteA, 0);
            foodTab.Draw(whiteA, whiteA, 0);
            researchTab.Draw(whiteA, whiteA, 0);
            netTaxTab.Draw(whiteA, whiteA, 0);

                //Individual modules
                int textRowHeight = (int)(Shared.uiScale * 38);
                // Because allowAllRows is true, the value text of every resource hex is always
                // drawn; set to false, it would show only on the hovered hex or while either Shift
                // key is held.
                bool allowAllRows = true;
                // The list is built on first draw if RefreshPlanetList has not run yet.
                if (planets == null)
                {
                    RefreshPlanetList();
                }

                // Rows, fill bars and tab highlights are only drawn while the window is activated.
                if (activated)
                {
                    ColouredUIElement.ResetScrollbar();

                    // topMostY holds the row's left x coordinate, and newHeight the top y of the
                    // current row, starting two buffers below the area top and moved up by the
                    // scroll offset.
                    int topMostY = modulePanelMask.bounds.X;
                    int newHeight = modulePanelMask.bounds.Y + buffer * 2 - scrollbar.moduleListScrollOffset;
                    for (int a = 0; a < planets.Count; a++)
                    {
                        // Every row's image is reset each frame to hover highlight, not activated
                        // and not greyed out.
                        planetImages[a].mouseoverOnActivated = true;
                        planetImages[a].activated = false;
                        planetImages[a].grayedOut = false;

                        // Tints start as faded white each row so a planet whose warning light is
                        // none of green, amber or red is drawn neutral.
                        populationWarningColour[a] = whiteA;
                        foodWarningColour[a] = whiteA;
                        metalWarningColour[a] = whiteA;
                        energyWarningColour[a] = whiteA;
                        loyaltyWarningColour[a] = whiteA;

                        // Hexes are drawn at 1.25 times their texture size times the UI scale; for
                        // example, a 60-pixel texture at scale 1 becomes 75 pixels.
                        float sizeMulti = 1.25f * Shared.uiScale;
                        planetCitizensHex[a].bounds = new Rectangle(0, 0, (int)(planetCitizensHex[a].whiteImage.Width * sizeMulti), (int)(planetCitizensHex[a].whiteImage.Height * sizeMulti));
                        hexTop.bounds = new Rectangle(0, 0, (int)(hexTop.whiteImage.Width * sizeMulti), (int)(hexTop.whiteImage.Height * sizeMulti));
                        hexWarning.bounds = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * sizeMulti), (int)(hexWarning.whiteImage.Height * sizeMulti));
                        hexBottom.bounds = new Rectangle(0, 0, (int)(hexBottom.whiteImage.Width * sizeMulti), (int)(hexBottom.whiteImage.Height * sizeMulti));
                        hexMiddle.bounds = new Rectangle(0, 0, (int)(hexMiddle.whiteImage.Width * sizeMulti), (int)(hexMiddle.whiteImage.Height * sizeMulti));
                        loyaltyHex.bounds = new Rectangle(0, 0, (int)(loyaltyHex.whiteImage.Width * sizeMulti), (int)(loyaltyHex.whiteImage.Height * sizeMulti));
                        planetFoodHex[a].bounds = new Rectangle(0, 0, (int)(planetFoodHex[a].whiteImage.Width * sizeMulti), (int)(planetFoodHex[a].whiteImage.Height * sizeMulti));
                        planetEnergyHex[a].bounds = new Rectangle(0, 0, (int)(planetEnergyHex[a].whiteImage.Width * sizeMulti), (int)(planetEnergyHex[a].whiteImage.Height * sizeMulti));
                        planetMetalHex[a].bounds = new Rectangle(0, 0, (int)(planetMetalHex[a].whiteImage.Width * sizeMulti), (int)(planetMetalHex[a].whiteImage.Height * sizeMulti));
                        planetNetTaxHex[a].bounds = new Rectangle(0, 0, (int)(planetNetTaxHex[a].whiteImage.Width * sizeMulti), (int)(planetNetTaxHex[a].whiteImage.Height * sizeMulti));
                        planetResearchHex[a].bounds = new Rectangle(0, 0, (int)(planetResearchHex[a].whiteImage.Width * sizeMulti), (int)(planetResearchHex[a].whiteImage.Height * sizeMulti));
                        planetMoraleHex[a].bounds = new Rectangle(0, 0, (int)(planetMoraleHex[a].whiteImage.Width * sizeMulti), (int)(planetMoraleHex[a].whiteImage.Height * sizeMulti));

                        // Odd rows shift right by half a hex width, and since each row only
                        // advances 0.77 of a hex height, the rows interlock like a honeycomb.
                        topMostY = modulePanelMask.bounds.X;
                        if (a % 2 == 1)
                        {
                            topMostY = (int)(modulePanelMask.bounds.X + hexMiddle.bounds.Width * 0.5f);
                        }
                        // The planet image is centred on the hex height using the image height
                        // left from the previous frame, 10 buffers; on the first frame after a
                        // refresh that height is 0, so the image sits half a frame lower for that
                        // one frame.
                        int yPos = newHeight + hexMiddle.bounds.Height / 2 - planetImages[a].bounds.Height / 2;
                        // A box one buffer larger than the image, centred on it, is set first and
                        // used as the hover test for the halo size.
                        planetImages[a].bounds = new Rectangle(topMostY + buffer - buffer / 2,
                            yPos - buffer / 2,
                            buffer * 10 + buffer / 1,
                            buffer * 10 + buffer / 1);

                        Rectangle shipTypeRect = planetImages[a].bounds;

                        // The halo takes the planet's colour from the sun renderer at full faded
                        // alpha.
                        Color sunColour = new Color(new Vector4(SunRenderer.GetPlanetColour(planets[a].parentStar, planets[a].planetNumber), 1 * alpha));
                        // Owned planets get a pulsing halo whose alpha runs 0.25 + 0.5 times
                        // Shared.pulse, scaled by the window alpha.
                        if (planets[a].owner >= 0)
                        {
                            sunColour = new Color(new Vector4(SunRenderer.GetPlanetColour(planets[a].parentStar, planets[a].planetNumber), (0.25f + 0.5f * Shared.pulse) * alpha));
                        }

                        int imgBuffer = buffer;
                        // Hovering the planet doubles the halo margin. At buffer 10 the halo is
                        // 110 pixels square, or 120 when hovered.
                        if (shipTypeRect.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            imgBuffer = buffer * 2;
                        }
                        // The coloured halo is centred on the planet box by half the margin on
                        // each side.
                        shipTypeRect = new Rectangle(topMostY + buffer - imgBuffer / 2,
                            yPos - imgBuffer / 2,
                            buffer * 10 + imgBuffer,
                            buffer * 10 + imgBuffer);
                        SpriteBatchXNA.Draw(planetIconFuzzy, shipTypeRect, sunColour);

                        // A black disc with half the margin is drawn over the coloured halo,
                        // leaving a thin coloured ring; at buffer 10 it is 105 pixels, or 110 when
                        // hovered.
                        sunColour = new Color(0.0f, 0.0f, 0.0f, alpha);
                        shipTypeRect = new Rectangle(topMostY + buffer - imgBuffer / 4,
                            yPos - imgBuffer / 4,
                            buffer * 10 + imgBuffer / 2,
                            buffer * 10 + imgBuffer / 2);
                        SpriteBatchXNA.Draw(planetIconFuzzy, shipTypeRect, sunColour);

                        sunColour = whiteA;
                        // The planet image is set back to 10 buffers square before drawing, which
                        // is the size later hit tests and tooltips use.
                        planetImages[a].bounds = new Rectangle(topMostY + buffer,
                            yPos,
                            buffer * 10,
                            buffer * 10);
                        planetImages[a].Draw(sunColour, sunColour, 0);

                        // The name sits in the lower half of the image box, starting one buffer
                        // below its centre.
                        Shared.DrawTextInBox(10, true, planets[a].name,
                            new Rectangle(
                            planetImages[a].bounds.X,
                            planetImages[a].bounds.Center.Y + buffer,
                            planetImages[a].bounds.Width,
                            planetImages[a].bounds.Height / 2),
                            whiteA,
                            Shared.CentreAxis.bothAxes,
                            true);
                        
                        //Populationsize
                        int imageSize = (int)(hexTop.bounds.Height * 0.75f);

                        // Resource icons are 75% of the hex top height and nudged 13% down from
                        // its centre; for example, a 40-pixel top gives a 30-pixel icon moved 5
                        // pixels down.
                        int shiftDown = (int)(hexTop.bounds.Height * 0.13f);

                        // The first column starts one hex width plus 4 scaled pixels right of the
                        // row's left edge, clear of the planet image.
                        int xMidPoint = topMostY + hexMiddle.bounds.Width + (int)(Shared.uiScale * 4);
                        planetCitizensHex[a].Move(xMidPoint, newHeight);
                        planetCitizensHex[a].Draw(alpha, 0);

                        // The shared top, warning and bottom pieces are stacked from the row top,
                        // each moved to the previous piece's bottom edge.
                        hexTop.Move(planetCitizensHex[a].bounds.X, newHeight);
                        hexTop.mouseoverOnActivated = true;
                        hexTop.Draw(alpha, 0);
                        SpriteBatchXNA.Draw(popicon, new Rectangle(hexTop.bounds.Center.X - imageSize / 2, hexTop.bounds.Center.Y - imageSize / 2 + shiftDown, imageSize, imageSize), whiteA);
                        string plus = "";
                        // Net population change is growth minus deaths plus imported minus
                        // exported; only a positive value gets a "+", while a negative one shows
                        // its own minus sign and zero shows "(0)". For example, 5 - 2 + 0 - 1
                        // shows "(+2)".
                        if (planets[a].populationGrowth - planets[a].populationDeaths + planets[a].populationImported - planets[a].populationExported > 0)
                        {
                            plus = "+";
                        }
                        // Bottom text is stored over storage, drawn on the warning light; the net
                        // change goes in the bottom strip.
                        string bottomText = planets[a].populationStored + " / " + planets[a].populationStorage;
                        string topText = "(" + plus + (planets[a].populationGrowth - planets[a].populationDeaths + planets[a].populationImported - planets[a].populationExported) + ")\n ";

                        // A full store gets a trailing line break in its text.
                        if (planets[a].populationStored >= planets[a].populationStorage)
                        {
                            bottomText = planets[a].populationStored + " / " + planets[a].populationStorage + "\n";
                        }

                        // When deaths exceed the stored population, "DEATH" replaces the net
                        // change.
                        if (planets[a].populationDeaths > planets[a].populationStored)
                        {
                            topText = "DEATH\n ";
                        }

                        // Green, amber and red lights map to tinted colours; the same tint is used
                        // for the fill bars in the additive pass.
                        if (planets[a].populationWarning == Planet.WarningLight.Green)
                        {
                            populationWarningColour[a] = new Color(0.25f, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].populationWarning == Planet.WarningLight.Amber)
                        {
                            populationWarningColour[a] = new Color(1, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].populationWarning == Planet.WarningLight.Red)
                        {
                            populationWarningColour[a] = new Color(1, 0.25f, 0.25f, 1 * alpha);
                        }
                        // The warning light is drawn tinted and directly under the top piece.
                        hexWarning.Move(hexTop.bounds.X, hexTop.bounds.Bottom);
                        hexWarning.mouseoverOnActivated = true;
                        hexWarning.Draw(populationWarningColour[a], populationWarningColour[a], 0);

                        hexBottom.Move(hexWarning.bounds.X, hexWarning.bounds.Bottom);
                        hexBottom.mouseoverOnActivated = true;
                        hexBottom.Draw(alpha, 0);

                        // With allowAllRows true this condition always holds; the hover and Shift
                        // tests only matter if that flag is turned off.
                        if (planetCitizensHex[a].Contains(MouseHandler.x, MouseHandler.y) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift)
                            || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightShift) || allowAllRows)
                        {
                            Shared.DrawTextInBox(8, true, bottomText, hexWarning.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                            Shared.DrawTextInBox(8, true, topText, hexBottom.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                        }
                        

                        //Food amounts
                    xMidPoint = planetCitizensHex[a].bounds.Right;
                        // Each column starts at the previous column's right edge, so the columns
                        // follow one another across the row.
                        planetFoodHex[a].Move(xMidPoint, newHeight);
                        planetFoodHex[a].Draw(alpha, 0);

                        hexTop.Move(planetFoodHex[a].bounds.X, newHeight);
                        hexTop.mouseoverOnActivated = true;
                        hexTop.Draw(alpha, 0);
                        SpriteBatchXNA.Draw(foodicon, new Rectangle(hexTop.bounds.Center.X - imageSize / 2, hexTop.bounds.Center.Y - imageSize / 2 + shiftDown, imageSize, imageSize), whiteA);
                        plus = "";
                        // Net food is produced minus used plus imported minus exported, with the
                        // same sign rules as population.
                        if (planets[a].foodProduced - planets[a].foodUsed + planets[a].foodImported - planets[a].foodExported > 0)
                        {
                            plus = "+";
                        }
                        bottomText = planets[a].foodStored + " / " + planets[a].foodStorage;
                        topText = "(" + plus + (planets[a].foodProduced - planets[a].foodUsed + planets[a].foodImported - planets[a].foodExported) + ")\n ";

                        if (planets[a].foodWarning == Planet.WarningLight.Green)
                        {
                            foodWarningColour[a] = new Color(0.25f, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].foodWarning == Planet.WarningLight.Amber)
                        {
                            foodWarningColour[a] = new Color(1, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].foodWarning == Planet.WarningLight.Red)
                        {
                            foodWarningColour[a] = new Color(1, 0.25f, 0.25f, 1 * alpha);
                        }

                        hexWarning.Move(hexTop.bounds.X, hexTop.bounds.Bottom);
                        hexWarning.mouseoverOnActivated = true;
                        hexWarning.Draw(foodWarningColour[a], foodWarningColour[a], 0);

                        hexBottom.Move(hexWarning.bounds.X, hexWarning.bounds.Bottom);
                        hexBottom.mouseoverOnActivated = true;
                        hexBottom.Draw(alpha, 0);

                        if (planetFoodHex[a].Contains(MouseHandler.x, MouseHandler.y) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift)
                            || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightShift) || allowAllRows)
                        {
                            Shared.DrawTextInBox(8, true, bottomText, hexWarning.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                            Shared.DrawTextInBox(8, true, topText, hexBottom.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                        }

                    //Energy
                    xMidPoint = planetFoodHex[a].bounds.Right;
                        // The energy column repeats the food layout with energy figures.
                        planetEnergyHex[a].Move(xMidPoint, newHeight);
                        planetEnergyHex[a].Draw(alpha, 0);

                        hexTop.Move(planetEnergyHex[a].bounds.X, newHeight);
                        hexTop.mouseoverOnActivated = true;
                        hexTop.Draw(alpha, 0);
                        SpriteBatchXNA.Draw(energyicon, new Rectangle(hexTop.bounds.Center.X - imageSize / 2, hexTop.bounds.Center.Y - imageSize / 2 + shiftDown, imageSize, imageSize), whiteA);
                        plus = "";
                        // Net energy uses the same terms as the energy sort key, so the displayed
                        // value matches the ordering.
                        if (planets[a].energyProduced - planets[a].energyUsed + planets[a].energyImported - planets[a].energyExported > 0)
                        {
                            plus = "+";
                        }
                        bottomText = planets[a].energyStored + " / " + planets[a].energyStorage;
                        topText = "(" + plus + (planets[a].energyProduced - planets[a].energyUsed + planets[a].energyImported - planets[a].energyExported) + ")\n ";

                        if (planets[a].energyWarning == Planet.WarningLight.Green)
                        {
                            energyWarningColour[a] = new Color(0.25f, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].energyWarning == Planet.WarningLight.Amber)
                        {
                            energyWarningColour[a] = new Color(1, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].energyWarning == Planet.WarningLight.Red)
                        {
                            energyWarningColour[a] = new Color(1, 0.25f, 0.25f, 1 * alpha);
                        }

                        hexWarning.Move(hexTop.bounds.X, hexTop.bounds.Bottom);
                        hexWarning.mouseoverOnActivated = true;
                        hexWarning.Draw(energyWarningColour[a], energyWarningColour[a], 0);

                        hexBottom.Move(hexWarning.bounds.X, hexWarning.bounds.Bottom);
                        hexBottom.mouseoverOnActivated = true;
                        hexBottom.Draw(alpha, 0);

                        if (planetEnergyHex[a].Contains(MouseHandler.x, MouseHandler.y) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift)
                            || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightShift) || allowAllRows)
                        {
                            Shared.DrawTextInBox(8, true, bottomText, hexWarning.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                            Shared.DrawTextInBox(8, true, topText, hexBottom.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                        }

                    //Metal
                    xMidPoint = planetEnergyHex[a].bounds.Right;
                        // The metal column takes its net value from CalculateNetMetal instead of
                        // adding up the fields.
                        planetMetalHex[a].Move(xMidPoint, newHeight);
                        planetMetalHex[a].Draw(alpha, 0);

                        hexTop.Move(planetMetalHex[a].bounds.X, newHeight);
                        hexTop.mouseoverOnActivated = true;
                        hexTop.Draw(alpha, 0);
                        SpriteBatchXNA.Draw(metalicon, new Rectangle(hexTop.bounds.Center.X - imageSize / 2, hexTop.bounds.Center.Y - imageSize / 2 + shiftDown, imageSize, imageSize), whiteA);
                        plus = "";
                        // CalculateNetMetal is called twice, once for the sign and once for the
                        // text.
                        if (planets[a].CalculateNetMetal() > 0)
                        {
                            plus = "+";
                        }
                        bottomText = planets[a].metalStored + " / " + planets[a].metalStorage;
                        topText = "(" + plus + (planets[a].CalculateNetMetal()) + ")\n ";

                        if (planets[a].metalWarning == Planet.WarningLight.Green)
                        {
                            metalWarningColour[a] = new Color(0.25f, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].metalWarning == Planet.WarningLight.Amber)
                        {
                            metalWarningColour[a] = new Color(1, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].metalWarning == Planet.WarningLight.Red)
                        {
                            metalWarningColour[a] = new Color(1, 0.25f, 0.25f, 1 * alpha);
                        }

                        hexWarning.Move(hexTop.bounds.X, hexTop.bounds.Bottom);
                        hexWarning.mouseoverOnActivated = true;
                        hexWarning.Draw(metalWarningColour[a], metalWarningColour[a], 0);

                        hexBottom.Move(hexWarning.bounds.X, hexWarning.bounds.Bottom);
                        hexBottom.mouseoverOnActivated = true;
                        hexBottom.Draw(alpha, 0);

                        if (planetMetalHex[a].Contains(MouseHandler.x, MouseHandler.y) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift)
                            || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.RightShift) || allowAllRows)
                        {
                            Shared.DrawTextInBox(8, true, bottomText, hexWarning.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                            Shared.DrawTextInBox(8, true, topText, hexBottom.bounds, whiteA, Shared.CentreAxis.bothAxes, true);
                        }

                    //Net Taxes
                    xMidPoint = planetMetalHex[a].bounds.Right;
                        // Net tax and research cells have no top or warning pieces: a large icon
                        // above and a size-14 number below.
                        planetNetTaxHex[a].Move(xMidPoint, newHeight);
                        planetNetTaxHex[a].Draw(alpha, 0);

                        // For example, a 40-pixel top gives a 60-pixel icon, with its centre
                        // shifted 16 pixels above the cell centre.
                        imageSize = (int)(hexTop.bounds.Height * 1.5f);
                        shiftDown = (int)(hexTop.bounds.Height * 0.2f);
                        // The shown tax is CalculateSpaceMoneyPerTurn, the same value the NetTax
                        // sort uses.
                        int growth = planets[a].CalculateSpaceMoneyPerTurn();
                        plus = "";
                        if (growth > 0)
                        {
                            plus = "+";
                        }
                        bottomText = plus + growth;

                        SpriteBatchXNA.Draw(moneyicon, new Rectangle(planetNetTaxHex[a].bounds.Center.X - imageSize / 2, planetNetTaxHex[a].bounds.Center.Y - imageSize / 2 - shiftDown * 2, imageSize, imageSize), whiteA);
                        
                        // The number fills a half-height box starting just above the cell's
                        // vertical centre.
                        Shared.DrawTextInBox(14, true, bottomText, new Rectangle(planetNetTaxHex[a].bounds.X, planetNetTaxHex[a].bounds.Center.Y - shiftDown / 2, planetNetTaxHex[a].bounds.Width, planetNetTaxHex[a].bounds.Height / 2), whiteA, Shared.CentreAxis.bothAxes, true);

                    //Research
                    xMidPoint = planetNetTaxHex[a].bounds.Right;
                        // The research cell reuses the net tax icon size and offset.
                        planetResearchHex[a].Move(xMidPoint, newHeight);
                        planetResearchHex[a].Draw(alpha, 0);

                        imageSize = (int)(hexTop.bounds.Height * 1.5f);
                        shiftDown = (int)(hexTop.bounds.Height * 0.2f);
                        // Research per turn is cut to a whole number toward zero, so 2.7 shows
                        // "+2" and -0.5 shows "0".
                        int research = (int)planets[a].researchPerTurn;
                        plus = "";
                        if (research > 0)
                        {
                            plus = "+";
                        }
                        bottomText = plus + research;
                        SpriteBatchXNA.Draw(researchicon, new Rectangle(planetResearchHex[a].bounds.Center.X - imageSize / 2, planetResearchHex[a].bounds.Center.Y - imageSize / 2 - shiftDown * 2, imageSize, imageSize), whiteA);

                        Shared.DrawTextInBox(14, true, bottomText, new Rectangle(planetResearchHex[a].bounds.X, planetResearchHex[a].bounds.Center.Y - shiftDown / 2, planetResearchHex[a].bounds.Width, planetResearchHex[a].bounds.Height / 2), whiteA, Shared.CentreAxis.bothAxes, true);

                    //Morale
                    xMidPoint = planetResearchHex[a].bounds.Right;
                        // The morale cell gets its base hex first, with the loyalty hex on top in
                        // the loyalty tint; its bottom-up fill comes in the additive pass.
                        planetMoraleHex[a].Move(xMidPoint, newHeight);
                        planetMoraleHex[a].Draw(alpha, 0);

                        // A green loyalty light uses a darker green than the resource lights.
                        if (planets[a].loyaltyWarning == Planet.WarningLight.Green)
                        {
                            loyaltyWarningColour[a] = new Color(0.3f, 0.5f, 0.3f, 1 * alpha);
                        }
                        if (planets[a].loyaltyWarning == Planet.WarningLight.Amber)
                        {
                            loyaltyWarningColour[a] = new Color(1, 1, 0.25f, 1 * alpha);
                        }
                        if (planets[a].loyaltyWarning == Planet.WarningLight.Red)
                        {
                            loyaltyWarningColour[a] = new Color(1, 0.25f, 0.25f, 1 * alpha);
                        }

                        // The loyalty hex takes the morale cell's position, which xMidPoint still
                        // holds.
                        loyaltyHex.Move(xMidPoint, newHeight);
                        loyaltyHex.Draw(loyaltyWarningColour[a], loyaltyWarningColour[a], 0);

                        // Rows advance by 77% of a hex height so each row overlaps the one above;
                        // for example, 100-pixel hexes step 77 pixels.
                        newHeight += (int)(hexMiddle.bounds.Height * 0.77f);
                }
                // The stencil batch ends here; the fill bars need additive blending.
                SpriteBatchXNA.End();

                // Additive blending brightens the warning lights underneath, and where the two
                // bars of a resource overlap that stretch is brighter still.
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                
                for (int a = 0; a < planets.Count; a++)
                {
                    Planet planet = planets[a];

                    //Draw the citizens, food, energy, metal and morale as partial bars
                    Rectangle source = new Rectangle(0, 0, 0, 0);
                    Rectangle drawTo = new Rectangle(0, 0, 0, 0);
                    // The light's position is found again from the row's citizens hex, one top
                    // height down, matching where it was drawn in the row pass.
                    hexWarning.Move(planetCitizensHex[a].bounds.X, planetCitizensHex[a].bounds.Y + hexTop.bounds.Height);

                    // Each fraction is clamped to 0 to 1 before use; a zero storage with a
                    // positive stock gives infinity, which clamps to a full bar.
                    float percentage = planet.populationStored / (float)planet.populationStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    // The source rectangle cuts the texture to the same fraction as the
                    // destination, so the bar shows the left part of the light instead of
                    // squashing all of it.
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, populationWarningColour[a]);

                    // The second bar adds this turn's growth; for example, stored 30, growth 10
                    // and storage 100 give bars of 0.3 and 0.4, so the growth shows as the dimmer
                    // stretch past the brighter overlap.
                    percentage = (planet.populationStored + planet.populationGrowth) / (float)planet.populationStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, populationWarningColour[a]);

                    hexWarning.Move(planetFoodHex[a].bounds.X, planetFoodHex[a].bounds.Y + hexTop.bounds.Height);

                    // The food, energy and metal bars follow the same two-bar pattern on their own
                    // columns.
                    percentage = planet.foodStored / (float)planet.foodStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, foodWarningColour[a]);

                    // The forecast bar adds produced minus used but leaves out imports and
                    // exports.
                    percentage = (planet.foodStored + planet.foodProduced - planet.foodUsed) / (float)planet.foodStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, foodWarningColour[a]);

                    hexWarning.Move(planetEnergyHex[a].bounds.X, planetEnergyHex[a].bounds.Y + hexTop.bounds.Height);

                    // Energy stock as a fraction of storage.
                    percentage = planet.energyStored / (float)planet.energyStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, energyWarningColour[a]);

                    // Energy forecast, stored plus produced minus used, over storage.
                    percentage = (planet.energyStored + planet.energyProduced - planet.energyUsed) / (float)planet.energyStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, energyWarningColour[a]);

                    hexWarning.Move(planetMetalHex[a].bounds.X, planetMetalHex[a].bounds.Y + hexTop.bounds.Height);

                    // Metal stock as a fraction of storage.
                    percentage = planet.metalStored / (float)planet.metalStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, metalWarningColour[a]);

                    // Metal forecast, stored plus produced minus used, over storage.
                    percentage = (planet.metalStored + planet.metalProduced - planet.metalUsed) / (float)planet.metalStorage;
                    percentage = Math.Min(1, Math.Max(0, percentage));
                    drawTo = new Rectangle(hexWarning.bounds.X, hexWarning.bounds.Y, (int)(hexWarning.bounds.Width * percentage), hexWarning.bounds.Height);
                    source = new Rectangle(0, 0, (int)(hexWarning.whiteImage.Width * percentage), hexWarning.whiteImage.Height);
                    SpriteBatchXNA.Draw(hexWarning.whiteImage, drawTo, source, metalWarningColour[a]);

                    // Security and health map 100 to a full bar, while morale is offset by one so
                    // morale 0 counts as full and only negative morale lowers it.
                    float security = planet.security / 100.0f;
                    float health = planet.health / 100.0f;
                    float morale = 1 + planet.morale / 100.0f;
                    // The fill is the weakest of the three, capped at 1 but not at 0; for example,
                    // security 80, health 90 and morale -30 give 0.8, 0.9 and 0.7, so 0.7.
                    percentage = Math.Min(1, Math.Min(morale, Math.Min(security, health)));

                    // The morale bar fills from the bottom: at 0.7 it starts 30% down the hex and
                    // covers the lower 70%.
                    drawTo = new Rectangle(planetMoraleHex[a].bounds.X,
                        planetMoraleHex[a].bounds.Y + (int)((1.0f - percentage) * planetMoraleHex[a].bounds.Height),
                        planetMoraleHex[a].bounds.Width,
                        (int)(planetMoraleHex[a].bounds.Height * percentage));
                    // The source takes the matching lower part of the texture, so the fill is cut
                    // off rather than squashed.
                    source = new Rectangle(0,
                        (int)((1.0f - percentage) * planetMoraleHex[a].whiteImage.Height),
                        planetMoraleHex[a].whiteImage.Width,
                        (int)(planetMoraleHex[a].whiteImage.Height * percentage));
                    SpriteBatchXNA.Draw(loyaltyHex.whiteImage, drawTo, source, loyaltyWarningColour[a]);
                }
                SpriteBatchXNA.End();

                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                // The active sort tab is drawn again additively in Shared.blue to highlight it.
                Color greenColour = new Color(Shared.blue.ToVector4() * new Vector4(1, 1, 1, 1 * alpha));
                if (order == PlanetEmpireOrdering.Morale)
                {
                    moraleTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.Energy)
                {
                    energyTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.Name)
                {
                    nameTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.Metal)
                {
                    metalTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.Citizens)
                {
                    citizensTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.Food)
                {
                    foodTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.Research)
                {
                    researchTab.Draw(greenColour, greenColour, 0);
                }
                if (order == PlanetEmpireOrdering.NetTax)
                {
                    netTaxTab.Draw(greenColour, greenColour, 0);
                }
                SpriteBatchXNA.End();

                // A batch is opened for the scrollbar and tabs and left open for the caller.
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate); //For all the backgrounds, etc. 

                //Draw our scrollbar
                scrollbar.Draw(white);

                // The tabs are drawn once more in normal blending so their labels stay readable
                // over the highlight.
                moraleTab.Draw(whiteA, whiteA, 0);
                energyTab.Draw(whiteA, whiteA, 0);
                nameTab.Draw(whiteA, whiteA, 0);
                metalTab.Draw(whiteA, whiteA, 0);
                citizensTab.Draw(whiteA, whiteA, 0);
                foodTab.Draw(whiteA, whiteA, 0);
                researchTab.Draw(whiteA, whiteA, 0);
                netTaxTab.Draw(whiteA, whiteA, 0);
            }
        }

        /// <summary>
        /// Reopens the window after Close, running the standard window animation and clearing the
        /// closing flag.
        /// </summary>
        internal void Reactivate()
        {
            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
            closing = false;
        }
    }
}
