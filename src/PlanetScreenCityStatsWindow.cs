/*
 * Shows the stats of one colony (a city) on a planet owned by Level.myRace: a grid of linked
 * infrastructure slots, three bonus rows and eight city stat rows, all laid out inside a
 * scrollable panel mask. Activate or Refresh checks the selection and stores it, and
 * BuildBuildingList rebuilds the slot icons, stat icons and their tooltips. HandleInput turns a
 * click on a filled slot into a zoom on the planet screen. Each frame Draw copies its bounds from
 * the colony window, lays out the rows with the scroll offset, ends the sprite batch and then
 * draws a model over each filled slot. Activate must succeed before Draw, because Draw reads the
 * icon lists that it builds.
 */
using System;
using SlimDX.Direct3D9;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
namespace Predestination
{
    public class PlanetScreenCityStatsWindow : Window
    {
        /// <summary>
        /// Icon elements created in the constructor. Only numberhex and the territory and stat
        /// lists are drawn by the methods below.
        /// </summary>
        private ColouredUIElement metalIcon;
        private ColouredUIElement energyIcon;
        private ColouredUIElement energyIconNegative;
        /// <summary>
        /// The planet and colony shown. Activate sets both only after every check passes, so they
        /// always refer to a colony of a planet owned by Level.myRace when they were set.
        /// </summary>
        public Planet planet;
        public Colony colony;
        /// <summary>
        /// Index of the shown colony in planet.colonies. It starts at -1, so the first real
        /// Activate counts as a colony change. Infrastructure is matched against it through
        /// linkedColonyIndex.
        /// </summary>
        public int colonyNum;
        private List<Building> buildings;
        private ColouredUIElement foodIcon;
        private ColouredUIElement mineralIcon;
        private ColouredUIElement uraniumIcon;
        private ColouredUIElement researchIcon;
        private ColouredUIElement coalIcon;
        private ColouredUIElement meter;
        private ColouredUIElement territoryHeader;
        /// <summary>
        /// One hex element shared by every stat row. DrawStatEconomyIcon moves it twice per row:
        /// first as the backing of the icon, then as the box that holds the value.
        /// </summary>
        private ColouredUIElement numberhex;
        private ColouredUIElement header;
        /// <summary>
        /// One slot per infrastructure linked to this colony, padded to at least six. The tag holds
        /// the Infrastructure, or null for an empty slot, and input, layout and model drawing all
        /// read it.
        /// </summary>
        private List<ColouredUIElement> territoryIcon;
        private Matrix view;
        private Vector3 rot;
        private Vector3 camPos;
        /// <summary>
        /// Clipping and scroll region for the whole panel. Draw replaces its bounds each frame with
        /// those of the colony window's mask, and the scrollbar and every icon are attached to it.
        /// </summary>
        private ColouredUIElement modulePanelMask;

        /// <summary>
        /// Each value tags one stat icon and selects both the label and the value drawn for that
        /// row. The rows are drawn in the order of statIcon, not in the order of this enum.
        /// </summary>
        public enum StatType
        {
            Population,
            Employment,
            GroundTroops,
            CombatRating,
            Research,
            ScienceBonus,
            FoodBonus,
            IndustryBonus,
            ShieldStrength,
            ShieldRatio,
            AntiMissileChance}

        ;
        public Scrollbar scrollbar;
        /// <summary>
        /// Eleven icons in a fixed order: indexes 0 to 2 are the bonus rows and 3 onward are the
        /// city stats. Draw splits the two sections by these indexes.
        /// </summary>
        public List<ColouredUIElement> statIcon;
        public PlanetScreenCityStatsWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
        : base("PlanetColony", topLeftX, topLeftY, width, height)
        {
            // Starting at -1 means no real colony index equals it, so the first Activate always
            // rebuilds the lists.
            colonyNum = -1;
            metalIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            energyIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            energyIconNegative = new ColouredUIElement("", "powericonoff", "", 0, 0);
            numberhex = new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\numberhex", "", 0, 0);
            foodIcon = new ColouredUIElement("", "foodicon", "", 0, 0);
            mineralIcon = new ColouredUIElement("", "mineralicon", "", 0, 0);
            uraniumIcon = new ColouredUIElement("", "uraniumicon", "", 0, 0);
            coalIcon = new ColouredUIElement("", "coalicon", "", 0, 0);
            researchIcon = new ColouredUIElement("", "researchicon", "", 0, 0);
            meter = new ColouredUIElement("PlanetScreen\\Stats Button", 0, 0);
            territoryHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            territoryHeader.AddText(16f, true, "Territory Infrastructure:", Color.White, Color.White, true);
            header = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            rot = new Vector3(0, 0, 0);
            camPos = new Vector3(0, 1f, 0);
            // The mask is placed at the bottom-left corner of the window and then raised by its
            // own height, so its bottom edge sits on the window's bottom. Draw later overwrites
            // these bounds.
            modulePanelMask = new ColouredUIElement("", "\\PlanetScreen\\panelmask", "", bounds.Left, bounds.Bottom);
            modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);
            // The scrollbar is bound to the mask, and its moduleListScrollOffset shifts every row
            // drawn inside it.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);
        }

        /// <summary>
        /// Selects a planet and colony and shows the window. The change flags are worked out before
        /// any check, so they compare against the previous selection. If any check fails, nothing
        /// is changed and activated stays as it was. A negative colonyNumber keeps the current
        /// colonyNum. For example, with colonyNum 2, Activate(samePlanet, -1) gives colonyNumber 2
        /// and both flags false, so nothing is rebuilt and only activated is set.
        /// </summary>
        public void Activate(Planet planetToActivate, int colonyNumber)
        {
            bool planetRefreshed = (planet != planetToActivate);
            if (colonyNumber < 0)
                colonyNumber = this.colonyNum;
            bool colonyRefreshed = (colonyNumber != this.colonyNum);

            // Rejects a null or non-existent planet, a planet not owned by the local race, no
            // colony list, an index past the end of the list, or a null colony entry.
            if (planetToActivate == null)
                return;
            if (!planetToActivate.exists)
                return;
            if (planetToActivate.owner != Level.myRace)
                return;
            if (planetToActivate.colonies == null)
                return;
            if (planetToActivate.colonies.Count <= colonyNumber)
                return;
            if (planetToActivate.colonies[colonyNumber] == null)
                return;
            planet = planetToActivate;
            colony = planet.colonies[colonyNumber];
            this.colonyNum = colonyNumber;

            // The lists are rebuilt only on a change of planet or colony, so reactivating the same
            // pair keeps the current icons and scroll state.
            if (colonyRefreshed || planetRefreshed)
            {
                BuildBuildingList();
                // planetRefreshed is passed on, so switching between colonies of the same planet
                // calls BuildScrollbar with false.
                scrollbar.BuildScrollbar(planetRefreshed, Scrollbar.ScrollbarType.NoChange);
            }
            this.activated = true;
        }

        /// <summary>
        /// Rebuilds the icon lists and scrollbar for the stored selection, using the same checks as
        /// Activate. Unlike Activate, it always rebuilds and never changes activated.
        /// </summary>
        internal void Refresh()
        {
            if (planet == null)
                return;
            if (!planet.exists)
                return;
            if (planet.owner != Level.myRace)
                return;
            if (planet.colonies == null)
                return;
            if (planet.colonies.Count <= colonyNum)
                return;
            if (planet.colonies[colonyNum] == null)
                return;
            // Copies the planet and star numbers onto the colony before the rebuild, so the
            // colony's location fields match the planet it belongs to.
            planet.colonies[colonyNum].planetNumber = planet.planetNumber;
            planet.colonies[colonyNum].starNumber = planet.parentStar.starNumber;
            BuildBuildingList();
            scrollbar.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
        }

        /// <summary>
        /// Recreates the slot icons and stat icons and their tooltips. It reads
        /// planet.infrastructure without a null check, so it relies on planet having been set by
        /// Activate or Refresh first.
        /// </summary>
        public void BuildBuildingList()
        {
            // The old icons are removed from the tooltip system before the lists are replaced.
            // Otherwise the tooltips would stay registered for elements that are no longer drawn.
            if (territoryIcon != null)
            {
                foreach (ColouredUIElement e in territoryIcon)
                {
                    MainUI.tooltips.DeRegister(e);
                }
            }
            territoryIcon = new List<ColouredUIElement>();
            for (int i = 0; i < planet.infrastructure.Count; i++)
            {
                // Only infrastructure linked to this colony gets a slot. The list index i is not
                // stored, so HandleInput later finds the entry again by its sq.
                if (planet.infrastructure[i].linkedColonyIndex == colonyNum) //technically shouldn't be necessary, but in rare cases infrastructure will be linked to a system or to nothing.
                {
                    ColouredUIElement ele = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                    territoryIcon.Add(ele);
                    ele.parent = this.modulePanelMask;
                    ele.tag = planet.infrastructure[i];
                    MainUI.tooltips.Register(ele, planet.infrastructure[i], TooltipWindow.TooltipType.PlanetTooltipInfrastructure);
                }
            }
            // Pads with greyed, inactive slots that have a null tag up to six. For example, 4
            // linked pieces give 2 empty slots, and 7 give 7 slots with no padding.
            while (territoryIcon.Count < 6)
            {
                ColouredUIElement ele = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
                territoryIcon.Add(ele);
                ele.tag = null;
                ele.parent = this.modulePanelMask;
                ele.mouseoverOnActivated = true;
                ele.activated = false;
                ele.grayedOut = true;
                MainUI.tooltips.Register(ele, "Empty Territory Slot", "Each city can have up to 6 pieces of infrastructure connected via roads. This slot is currently empty.");
            }
            if (statIcon != null)
            {
                foreach (ColouredUIElement e in statIcon)
                {
                    MainUI.tooltips.DeRegister(e);
                }
            }
            // Built in a fixed order that Draw depends on: science, food and industry bonuses
            // first, then research, population, employment, combat, troops, shield strength,
            // shield ratio and anti-missile. Moving an entry across index 3 moves its row into the
            // other section.
            statIcon = new List<ColouredUIElement>();
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\sciencebonus", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.ScienceBonus;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Research Bonus %", "The percentage bonus applied to all research done in this city, based on attached artifact excavations.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\foodbonus", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.FoodBonus;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Food Bonus %", "The percentage bonus applied to all food production in this city.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\industrybonus", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.IndustryBonus;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Industry Bonus %", "The percentage bonus applied to all metal production in this city.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\research", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.Research;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Research", "The total number of research points generated in this city each turn, accounting for any bonuses.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\citypopulation", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.Population;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Population", "The population that live in this city (a proportion of the planet's total population).", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\employment", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.Employment;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Employment", "The percentage employment of population in the city. Has no effect on gameplay.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\groundcombat", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.CombatRating;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Ground Combat", "The defensive rating of troops in this city against enemy ground troops, taking buildings into account.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\troopnumber", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.GroundTroops;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Ground Troops", "The number of ground troops stationed in this city, taking buildings into account.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\cityshield", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.ShieldStrength;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Shield Strength", "The strength of the shields over this city. This amount of damage is blocked from each shot fired at the city.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\cityshieldratio", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.ShieldRatio;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Shield Efficiency", "The amount of energy consumed by the shield for every point of damage dealt to it. Lower numbers mean less energy used.", true);
            statIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\antimissiledefenses", "", 0, 0));
            statIcon[statIcon.Count - 1].mouseoverOnActivated = true;
            statIcon[statIcon.Count - 1].parent = this.modulePanelMask;
            statIcon[statIcon.Count - 1].tag = StatType.AntiMissileChance;
            MainUI.tooltips.Register(statIcon[statIcon.Count - 1], "Anti-Missile Chance", "The chance of destroying any missile, bomb, spy pod, or ground troop drop pod fired at the city from orbit.", true);
        }

        /// <summary>
        /// Returns 0 without calling the base while the resource window's graph is open, so this
        /// window then takes no input at all. Otherwise it returns whatever the base HandleInput
        /// returns, and scrolldif is not passed on.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
                return 0;
            if (this.bounds.Contains(x, y))
            {
                // The non-short-circuit | evaluates all four flags. Any press inside the window
                // marks the input as used by a menu.
                if (click | leftmousedown | rightclick | rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }
            if (click)
            {
                if (this.modulePanelMask.Contains(x, y))
                {
                    // Finds the slot under the cursor. Empty slots have a null tag and are
                    // ignored.
                    for (int i = 0; i < territoryIcon.Count; i++)
                    {
                        if (territoryIcon[i].Contains(x, y))
                        {
                            Infrastructure b = (Infrastructure)territoryIcon[i].tag;
                            if (b != null)
                            {
                                // The slot order differs from planet.infrastructure because of the
                                // colony filter, so the entry is found again by matching sq. That
                                // gives the index ZoomToInfrastructure needs. The break leaves
                                // only this inner search.
                                for (int j = 0; j < planet.infrastructure.Count; j++)
                                {
                                    if (planet.infrastructure[j].sq == b.sq)
                                    {
                                        PlanetScreen.instance.ZoomToInfrastructure(j);
                                        Sound.Play("button clicked");
                                        Shared.interactedWithMenu = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }
        public override void Animate()
        {
            base.Animate();
            return;
        }
        /// <summary>
        /// Lays out and draws the whole panel and then the slot models. The mask bounds and
        /// ResetScrollbar are handled before the activated check, so the mask follows the colony
        /// window even while this window is hidden.
        /// </summary>
        public void Draw(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            this.modulePanelMask.bounds = PlanetScreen.instance.colonyWindow.modulePanelMask.bounds;
            ColouredUIElement.ResetScrollbar();
            if (!activated)
            {
                return;
            }
            // Takes over the colony window's bounds, so both windows cover the same area on
            // screen.
            this.bounds = PlanetScreen.instance.colonyWindow.bounds;
            this.originalBounds = PlanetScreen.instance.colonyWindow.originalBounds;
            this.finalBounds = PlanetScreen.instance.colonyWindow.finalBounds;

            // Layout starts at 1/20 of the mask width and 1/30 of its height from the corner. For
            // example, a 400 by 600 mask starts content 20 px right and 20 px down. The gap is 10
            // px scaled by uiScale, so 15 px at a scale of 1.5.
            int gap = (int)(Shared.uiScale * 10);
            int effectiveWidth = modulePanelMask.bounds.Width / 20;
            int effectiveHeight = modulePanelMask.bounds.Height / 30;
            int x = modulePanelMask.bounds.Left + effectiveWidth;
            int y = modulePanelMask.bounds.Top + effectiveHeight;
            int rightEdge = GameOptions.screenWidth - modulePanelMask.bounds.X;
            effectiveHeight = meter.bounds.Height + 2;
            int startingX = x;
            float statFontSize = 0f;
            int longestLength = 0;
            string spacingText = "";
            Color blue = new Color(Shared.blue, alpha);
            Color red = new Color(Shared.red, alpha);

            territoryHeader.grayedOut = false;
            territoryHeader.mouseoverOnActivated = true;
            territoryHeader.activated = false;
            // Every element is moved to y minus the scroll offset, while y itself keeps growing in
            // unscrolled content coordinates.
            territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
            territoryHeader.text = "Territory Infrastructure:";
            territoryHeader.Draw(0);
            y += territoryHeader.bounds.Height;

            x += gap;
            y += gap * 2;
            // The grid is three columns wide. DrawTerritoryIcon moves x and y itself and receives
            // gap * 2 as its spacing, and x is reset afterwards because the grid leaves x wherever
            // the last slot put it.
            for (int i = 0; i < territoryIcon.Count; i++)
            {
                DrawTerritoryIcon(gap * 2, gap * 2, ref x, ref y, i);
            }
            x = startingX;
            y += gap * 2;
            // One header element is reused for all three section titles by changing its text and
            // position and drawing it at once each time.
            territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
            territoryHeader.text = "Core Bonuses:";
            territoryHeader.grayedOut = false;
            territoryHeader.alpha = 1;
            territoryHeader.Draw(alphaWhite, alphaWhite, 0);
            y += territoryHeader.bounds.Height;
            y += gap;
            // Indexes 0 to 2 of statIcon are the bonus rows. Each call moves y down by one row
            // height.
            for (int i = 0; i < 3; i++)
            {
                DrawStatEconomyIcon(alpha, ref x, ref y, i, statIcon[i]);
            }
            y += gap * 2;
            x = startingX;
            y += gap * 2;
            territoryHeader.Move(x, y - scrollbar.moduleListScrollOffset);
            territoryHeader.text = "City Stats:";
            territoryHeader.grayedOut = false;
            territoryHeader.alpha = 1;
            territoryHeader.Draw(alphaWhite, alphaWhite, 0);
            y += territoryHeader.bounds.Height;
            y += gap;
            // The remaining icons, from index 3 on, are the city stats.
            for (int i = 3; i < statIcon.Count; i++)
            {
                DrawStatEconomyIcon(alpha, ref x, ref y, i, statIcon[i]);
            }
            y += gap * 2;

            scrollbar.Draw(alphaWhite);
            // Ends the sprite batch after the last 2D element. The models come after the layout
            // pass because they are centred on the slot bounds set during that pass.
            SpriteBatchXNA.End();

            for (int i = 0; i < territoryIcon.Count; i++)
            {
                DrawTerritoryModel(i);
            }
        }


        /// <summary>
        /// Draws one stat row: the icon over a hex, a white bar with the label, and the value in a
        /// hex at the bar's right end. It returns at once unless the planet is owned by the local
        /// race. It moves y down by one hex height and leaves x unchanged.
        /// </summary>
        private void DrawStatEconomyIcon(float alpha, ref int x, ref int y, int i, ColouredUIElement icon)
        {
            if (planet == null || (planet != null && planet.owner != Level.myRace))
                return;

            Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
            Color alphaWhite = new Color(1, 1, 1, alpha);
            Color transWhite = new Color(1, 1, 1, alpha * 0.7f);
            Color alphaGray = new Color(0.5f, 0.5f, 0.5f, alpha);
            Color playerColour = Level.races[planet.owner].colour;
            ColouredUIElement number = numberhex;
            float statFontSize = 12f;
            float valueFontSize = 12f;

            icon.grayedOut = false;
            icon.mouseoverOnActivated = true;
            icon.activated = false;

            number.grayedOut = false;
            number.mouseoverOnActivated = true;
            number.activated = false;
            // The hex first sits a quarter of its width right of x, and the icon takes the same
            // bounds so it is drawn over the hex.
            number.Move(x + number.bounds.Width / 4, y - scrollbar.moduleListScrollOffset);
            icon.bounds = number.bounds;
            StatType statType = (StatType)icon.tag;
            int gap = (int)(Shared.uiScale * 10);
            // The bar starts at the hex centre and runs to 3/4 of a hex width short of the right
            // screen edge. It is inset by 1/6 of the hex height at the top and the bottom.
            Rectangle lengthBox = new Rectangle(number.bounds.Center.X,
                number.bounds.Y + number.bounds.Height / 6,
                GameOptions.screenWidth - number.bounds.Center.X - number.bounds.Width / 2 - number.bounds.Width / 4,
                number.bounds.Height - number.bounds.Height / 3);
            SpriteBatchXNA.Draw(header.whiteImage, lengthBox, alphaWhite);
            icon.Draw(alphaWhite, alphaWhite, 0);
            // The shared hex is moved so that its centre sits on the bar's right end. From here on
            // it is the value box.
            number.Move(lengthBox.Right - number.bounds.Width / 2, number.bounds.Y);
            number.grayedOut = false;
            Color stringColour = alphaWhite;

            float value = colony.populationLivingHereCache;
            int valueAssigned = 0;
            // The staff count adds up staffAmount over the infrastructure linked to this colony.
            for (int j = 0; j < planet.infrastructure.Count; j++)
            {
                if (planet.infrastructure[j].linkedColonyIndex == colonyNum)
                {
                    valueAssigned += planet.infrastructure[j].staffAmount;
                }
            }

            // Employment is staff divided by the colony's cached population, and 0 when the
            // population is 0. For example, 300 staff and 1200 people give 0.25, shown as "25%".
            // More staff than people shows above 100%.
            float valuePerc = colony.populationLivingHereCache > 0 ? (float)valueAssigned / (float)colony.populationLivingHereCache : 0f;
            string stringPerc = ((int)(valuePerc * 100)) + "%";
            string colonygroundCombatTroops = "" + colony.groundCombatTroops;
            string colonygroundCombatBonus = "" + colony.groundCombatBonus;
            string colonyresearchPerTurn = "" + colony.researchPerTurn;
            string colonyresearchBonus = "" + (int)colony.researchBonus;
            string colonyfarmBonus = "" + (int)colony.farmBonus;
            string colonyoreRefineryBonus = "" + (int)colony.oreRefineryBonus;
            // Shield values show "---" when the colony has no shield. The anti-missile value is
            // always "0".
            string colonyshield = "---";
            string colonyshieldRatio = "---";
            string colonyantimissileChance = "" + 0;

            if (colony.shield != null)
            {
                colonyshield = "" + colony.shield.shieldBlock;
                colonyshieldRatio = "" + colony.shield.shieldEnergyPerDamage;
            }
            // The value hex is drawn before the text, so the text appears on top of it.
            number.Draw(alphaGray, alphaGray, 0);

            string value2 = "" + (int)value;
            // Populations above 999 show as thousands with one truncated decimal. For example,
            // 12345 gives 12 and (int)(0.345 * 10) = 3, so "12.3k". 999 stays "999".
            if (value > 999)
            {
                value2 = (((int)value) / 1000) + "." + (int)((value / 1000 % 1) * 10) + "k";
            }

            Rectangle box = lengthBox;

            // The label goes in the bar, and the value below goes in the hex box. Each StatType
            // matches exactly one label and one value.
            if (statType == StatType.AntiMissileChance)
                Shared.DrawTextInBox(statFontSize, true, "Anti-Missile Chance", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.CombatRating)
                Shared.DrawTextInBox(statFontSize, true, "Ground Combat", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.Employment)
                Shared.DrawTextInBox(statFontSize, true, "Employment %", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.FoodBonus)
                Shared.DrawTextInBox(statFontSize, true, "Food Bonus %", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.GroundTroops)
                Shared.DrawTextInBox(statFontSize, true, "Ground Troops", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.IndustryBonus)
                Shared.DrawTextInBox(statFontSize, true, "Industry Bonus %", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.Population)
                Shared.DrawTextInBox(statFontSize, true, "Population", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.Research)
                Shared.DrawTextInBox(statFontSize, true, "Research", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.ScienceBonus)
                Shared.DrawTextInBox(statFontSize, true, "Research Bonus %", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.ShieldRatio)
                Shared.DrawTextInBox(statFontSize, true, "Shield Efficiency", box, stringColour, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.ShieldStrength)
                Shared.DrawTextInBox(statFontSize, true, "Shield Strength", box, stringColour, Shared.CentreAxis.bothAxes, true);
            Rectangle box2 = number.bounds;

            if (statType == StatType.AntiMissileChance)
                Shared.DrawTextInBox(valueFontSize, true, colonyantimissileChance ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.CombatRating)
                Shared.DrawTextInBox(valueFontSize, true, colonygroundCombatBonus ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.Employment)
                Shared.DrawTextInBox(valueFontSize, true, stringPerc ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.FoodBonus)
                Shared.DrawTextInBox(valueFontSize, true, colonyfarmBonus ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.GroundTroops)
                Shared.DrawTextInBox(valueFontSize, true, colonygroundCombatTroops ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.IndustryBonus)
                Shared.DrawTextInBox(valueFontSize, true, colonyoreRefineryBonus ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.Population)
                Shared.DrawTextInBox(valueFontSize, true, value2 ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.Research)
                Shared.DrawTextInBox(valueFontSize, true, colonyresearchPerTurn ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.ScienceBonus)
                Shared.DrawTextInBox(valueFontSize, true, colonyresearchBonus ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.ShieldRatio)
                Shared.DrawTextInBox(valueFontSize, true, colonyshieldRatio ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);
            if (statType == StatType.ShieldStrength)
                Shared.DrawTextInBox(valueFontSize, true, colonyshield ?? "", box2, alphaWhite, Shared.CentreAxis.bothAxes, true);

            y += number.bounds.Height;
        }

        /// <summary>
        /// Draws slot i and moves the cursor for the next slot. Filled slots are tinted white when
        /// their infrastructure is both powered and staffed, and red otherwise. The name or "Empty
        /// Slot" is written in the top quarter, inset by 1/20 of the slot size.
        /// </summary>
        private void DrawTerritoryIcon(int wid, int hei, ref int x, ref int y, int i)
        {
            territoryIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            Color red = new Color(0.75f, 0.4f, 0.4f, 1);
            Color alphaWhite = new Color(1, 1, 1, 1);
            Infrastructure inf = (Infrastructure)territoryIcon[i].tag;
            if (inf != null)
            {
                int mX = territoryIcon[i].bounds.Width / 20;
                int mY = territoryIcon[i].bounds.Height / 20;
                if (inf.powered && inf.staffed)
                {
                    territoryIcon[i].Draw(alphaWhite, alphaWhite, 0);
                }
                else
                {
                    territoryIcon[i].Draw(red, red, 0);

                }
                Rectangle box = new Rectangle(territoryIcon[i].bounds.X + mX,
                    territoryIcon[i].bounds.Y + mY,
                    territoryIcon[i].bounds.Width - mX * 2,
                    territoryIcon[i].bounds.Height / 4);
                Shared.DrawTextInBox(10, true, inf.name, box, alphaWhite, Shared.CentreAxis.xAxis, true);
            }
            else
            {
                int mX = territoryIcon[i].bounds.Width / 20;
                int mY = territoryIcon[i].bounds.Height / 20;
                territoryIcon[i].Draw(0);
                Rectangle box = new Rectangle(territoryIcon[i].bounds.X + mX,
                    territoryIcon[i].bounds.Y + mY,
                    territoryIcon[i].bounds.Width - mX * 2,
                    territoryIcon[i].bounds.Height / 4);
                Shared.DrawTextInBox(10, true, "Empty Slot", box, alphaWhite, Shared.CentreAxis.xAxis, true);
            }
            // After every third slot (i = 2, 5, ...), y drops by a slot height plus hei/3 and x
            // goes back two columns. Otherwise x steps one column. For example, with wid 30 and a
            // slot 100 wide, a step is 100 + 15 + 7 = 122, and the return after the third slot is
            // 244.
            if ((i + 1) % 3 == 0)
            {
                y += territoryIcon[i].bounds.Height;
                y += hei / 3;
                x -= (territoryIcon[i].bounds.Width + wid / 2 + wid / 4) * 2;
            }
            else
            {
                x += (territoryIcon[i].bounds.Width + wid / 2 + wid / 4);
            }
        }
        /// <summary>
        /// Draws the model for a filled slot at the slot's centre. Empty slots draw nothing, and so
        /// do slots whose building has an orbital.
        /// </summary>
        private void DrawTerritoryModel(int i)
        {
            Infrastructure inf = (Infrastructure)territoryIcon[i].tag;
            if (inf != null)
            {
                Vector2 pos = new Vector2(territoryIcon[i].bounds.Center.X, territoryIcon[i].bounds.Center.Y);
                if (inf.building.orbital != null)
                {
                }
                else if (inf.building.shipInFleetCombat != null && inf.building.shipInFleetCombat.Count > 0)
                {
                    // The ship design is looked up in the race that originally owned the building
                    // when originalOwner is 0 or more, and otherwise in the planet owner's race.
                    // Only the first entry of shipInFleetCombat is drawn.
                    int owner = planet.owner;
                    if (inf.building.originalOwner >= 0)
                        owner = inf.building.originalOwner;
                    Ship buildingProject = Level.races[owner].FindShipDesign(inf.building.shipInFleetCombat[0]);
                    buildingProject.Draw2D(Shared.cameraPlanet, pos, Vector3.Zero, 0.034f, 0);
                }
                else
                {
                    // Buildings one or more squares in size are drawn at scale 5, and smaller ones
                    // (size 0 or below) at scale 3.
                    float buildScale = 3;
                    if (inf.building.sizeInSquares > 1)
                        buildScale = 5;
                    else if (inf.building.sizeInSquares == 1)
                        buildScale = 5;
                    else
                        buildScale = 3;
                    Shared.DrawBuilding2D(Shared.cameraPlanet, 1, inf.building, pos, buildScale, planet, 1f);
                }
            }
        }
    }
}
