/*
 * Shows a stats panel for one infrastructure on a planet, drawn over the planet screen's colony
 * window. Activate binds the planet and infrastructure index, then BuildBuildingList turns the
 * building, its connected deposits and its territory hexes into small tagged icons with tooltips,
 * summing their yields into totalBonus. Draw reads those icons and that total every frame. It lays
 * the icons out in rows of seven under a yield header, then draws meters for excavation, staff and
 * power, all clipped by a stencil mask and shifted by the scrollbar offset. Its fade follows the
 * resource window's graph and the tax window, and HandleInput gives way to the resource graph
 * while that graph is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    /// <summary>
    /// A stat panel that borrows its position and size from the colony window each frame instead of
    /// keeping its own layout.
    /// </summary>
    public class PlanetScreenInfrastructureStatWindow : Window
    {
        ColouredUIElement metalIcon;
        ColouredUIElement energyIcon;
        ColouredUIElement energyIconNegative;

        /// <summary>
        /// Cleared on every rebuild and checked for clicks in HandleInput, but BuildBuildingList
        /// adds no elements to it.
        /// </summary>
        public List<ColouredUIElement> buildingButtons;

        public Planet planet;
        public Infrastructure infrastructure;
        /// <summary>
        /// Index into planet.infrastructure; -1 until Activate is called.
        /// </summary>
        public int infrastructureNum = -1;
        
        ColouredUIElement foodIcon;
        ColouredUIElement mineralIcon;
        ColouredUIElement uraniumIcon;
        ColouredUIElement researchIcon;
        ColouredUIElement coalIcon;

        /// <summary>
        /// Only its bounds and white image are used, as the frame and fill of every meter row; its
        /// height also sets the row spacing in Draw.
        /// </summary>
        ColouredUIElement meter;

        ColouredUIElement territoryHeader;
        /// <summary>
        /// One icon per yield source, told apart by tag: -1 is the building itself, 0 or more is an
        /// index into planet.deposits, -2 to -10 are environment hexes, -11 is a high-wave hex and
        /// -12 is a high-wind hex. DrawTerritoryIcon picks each icon's image from this tag.
        /// </summary>
        List<ColouredUIElement> territoryIcon;

        /// <summary>
        /// Starts off screen at (-1000, -1000); Draw gives it its real bounds before drawing it
        /// each frame.
        /// </summary>
        public ColouredUIElement singleTab;

        /// <summary>
        /// Summed yield of every territory icon, written by BuildBuildingList and shown in the
        /// header by Draw; it is only current after a rebuild.
        /// </summary>
        int totalBonus = 0;

        Vector3 rot = new Vector3(0f, 0f, 0f);
        Vector3 camPos = new Vector3(0f, 1f, 0f);

        /// <summary>
        /// Defines the scrollable area that the panel is clipped to, and limits building-button
        /// clicks to that area.
        /// </summary>
        ColouredUIElement modulePanelMask;
        public Scrollbar scrollbar;

        public PlanetScreenInfrastructureStatWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("PlanetColony", topLeftX, topLeftY, width, height)
        {
            this.metalIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            this.energyIcon = new ColouredUIElement("", "powericonon", "", 0, 0);
            this.energyIconNegative = new ColouredUIElement("", "powericonoff", "", 0, 0);


            this.foodIcon = new ColouredUIElement("", "foodicon", "", 0, 0);
            this.mineralIcon = new ColouredUIElement("", "mineralicon", "", 0, 0);
            this.uraniumIcon = new ColouredUIElement("", "uraniumicon", "", 0, 0);
            this.coalIcon = new ColouredUIElement("", "coalicon", "", 0, 0);
            this.researchIcon = new ColouredUIElement("", "researchicon", "", 0, 0);

            this.meter = new ColouredUIElement("PlanetScreen\\Stats Button", 0, 0);

            this.territoryHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
            this.territoryHeader.AddText(16, true, "Territory Infrastructure:", Color.White, Color.White, true);

            

            // Registered with the tooltip system once here, since the tab is kept for the window's
            // whole life.
            this.singleTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
            singleTab.AddText(10, false, "Infrastructure Info", Color.White, Color.White);
            MainUI.tooltips.Register(singleTab, "Infrastructure Info", "Stats of the infrastructure.");

            // Placed at the window's bottom-left corner and then moved up by its own height, so
            // its bottom edge lines up with the window's bottom; Draw places it again each frame.
            this.modulePanelMask = new ColouredUIElement("", "\\PlanetScreen\\panelmask", "", this.bounds.Left, this.bounds.Bottom);
            this.modulePanelMask.MoveBy(0, -this.modulePanelMask.bounds.Height);

            // Scrollbar bound to the mask; its moduleListScrollOffset is subtracted from every y
            // position drawn in Draw.
            this.scrollbar = new Scrollbar(this.modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            this.buildingButtons = new List<ColouredUIElement>();
        }

        /// <summary>
        /// Must run before Draw, because Draw reads infrastructure, planet and territoryIcon, and
        /// does nothing until activated is set.
        /// </summary>
        public void Activate(Planet planet, int infrastructure)
        {
            this.planet = planet;
            this.infrastructureNum = infrastructure;
            // Resolved once here; if planet.infrastructure changes later, Activate has to be
            // called again to pick up a different entry.
            this.infrastructure = planet.infrastructure[infrastructure];

            // Built before the scrollbar so that the content is in place when the scrollbar is set
            // up.
            BuildBuildingList();

            this.scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.LeftWithAngle);

            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);

            // Set last, so Draw only renders once the icon list and scrollbar are ready.
            this.activated = true;
        }

        /// <summary>
        /// Rebuilds territoryIcon and totalBonus from the current planet and infrastructure. The
        /// building icon comes first, then deposit icons, farm hexes, wave and wind hexes, and
        /// finally solar-array hexes. Each icon's tag and text are set here so that Draw and
        /// DrawTerritoryIcon need no further lookups.
        /// </summary>
        public void BuildBuildingList()
        {
            buildingButtons = new List<ColouredUIElement>();

            ColouredUIElement clone;

            // Old icons are taken out of the tooltip system first so their registrations don't
            // outlive the list that replaces them; on the first build the list is still null.
            if (this.territoryIcon != null)
            {
                foreach (ColouredUIElement element in this.territoryIcon)
                {
                    MainUI.tooltips.DeRegister(element);
                }
            }

            this.territoryIcon = new List<ColouredUIElement>();

            // First icon stands for the building itself (tag -1); Draw renders the building model
            // centred on it.
            clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
            this.territoryIcon.Add(clone);
            clone.tag = -1;
            // The first positive of metal, food or base energy per turn becomes both the label and
            // the starting total. For example, metalPerTurn 3 gives "+3" and a total of 3, even if
            // food is also positive. With none positive the total starts at 0.
            if (this.infrastructure.building.metalPerTurn > 0)
            {
                clone.AddText(14, true, "+" + this.infrastructure.building.metalPerTurn, Color.White, Color.White, true);
                this.totalBonus = this.infrastructure.building.metalPerTurn;
            }
            else if (this.infrastructure.building.foodPerTurn > 0)
            {
                clone.AddText(14, true, "+" + this.infrastructure.building.foodPerTurn, Color.White, Color.White, true);
                this.totalBonus = this.infrastructure.building.foodPerTurn;
            }
            else if (this.infrastructure.building.baseEnergyPerTurn > 0)
            {
                clone.AddText(14, true, "+" + this.infrastructure.building.baseEnergyPerTurn, Color.White, Color.White, true);
                this.totalBonus = this.infrastructure.building.baseEnergyPerTurn;
            }
            else
            {
                this.totalBonus = 0;
            }

            // Falls back to an empty title when the infrastructure has no name.
            MainUI.tooltips.Register(clone, this.infrastructure.name ?? "", this.infrastructure.building.description);
            clone.forceableMouseOver = true;

            // Adds one icon per connected deposit, where depositsConnected holds indexes into
            // planet.deposits.
            for (int k = 0; k < this.infrastructure.depositsConnected.Count; k++)
            {
                // A building with no base energy adds each deposit's depletion rate; for example
                // two ore deposits depleting at 2 and 3 on a mine with metalPerTurn 4 total 9.
                if (this.infrastructure.building.baseEnergyPerTurn <= 0)
                {
                    this.totalBonus += this.planet.deposits[this.infrastructure.depositsConnected[k]].depletionRate;
                }

                // Each geothermal vent adds the building's base energy again, so a plant with base
                // energy 5 on two vents totals 5 + 5 + 5 = 15.
                if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.GeothermalVent)
                {
                    this.totalBonus += this.infrastructure.building.baseEnergyPerTurn;
                }

                clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
                this.territoryIcon.Add(clone);
                // Parented to the colony window's panel mask, which the other icon kinds in this
                // list do not get.
                clone.parent = PlanetScreen.instance.colonyWindow.modulePanelMask;
                clone.forceableMouseOver = true;

                // The label follows the deposit type: vents show the base energy, and research
                // deposits show the research bonus as a percentage.
                if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.GeothermalVent)
                {
                    clone.AddText(14, true, "+" + this.infrastructure.building.baseEnergyPerTurn, Color.White, Color.White, true);
                }
                else if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.AncientRuins)
                {
                    // Float times 100 turned to text; a bonus of 0.25 reads "25%".
                    clone.AddText(14, true, this.infrastructure.building.researchPercentageBonus * 100 + "%", Color.White, Color.White, true);
                }
                else if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.CrashedShip)
                {
                    clone.AddText(14, true, this.infrastructure.building.researchPercentageBonus * 100 + "%", Color.White, Color.White, true);
                }
                else if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.ExcavatedRuins)
                {
                    clone.AddText(14, true, this.infrastructure.building.researchPercentageBonus * 100 + "%", Color.White, Color.White, true);
                }
                else if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.ExcavatedRuins2)
                {
                    clone.AddText(14, true, this.infrastructure.building.researchPercentageBonus * 100 + "%", Color.White, Color.White, true);
                }
                else if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.ExcavatedShip)
                {
                    clone.AddText(14, true, this.infrastructure.building.researchPercentageBonus * 100 + "%", Color.White, Color.White, true);
                }
                else if (this.planet.deposits[this.infrastructure.depositsConnected[k]].type == Deposit.DepositType.Coal)
                {
                    // Coal deposits get an empty label but still count towards the total above.
                    clone.AddText(14, true, "", Color.White, Color.White, true);
                }
                else
                {
                    clone.AddText(14, true, "+" + this.planet.deposits[this.infrastructure.depositsConnected[k]].depletionRate, Color.White, Color.White, true);
                }
                // The deposit's index, which DrawTerritoryIcon uses to look up its type, amount
                // and icon.
                clone.tag = this.infrastructure.depositsConnected[k];

                // Title and description come from per-type arrays indexed by the deposit type's
                // integer value.
                MainUI.tooltips.Register(clone, Deposit.name[(int)this.planet.deposits[this.infrastructure.depositsConnected[k]].type] ?? "", Deposit.description[(int)this.planet.deposits[this.infrastructure.depositsConnected[k]].type] ?? "");
            }
            // Farm case: one icon per territory hex, and only for buildings that yield food per
            // hex and list environment bonuses.
            if (this.infrastructure.building.foodPerHex > 0 && this.infrastructure.building.bonusFromEnvironment.Count > 0)
            {
                for (int k = 0; k < this.infrastructure.territory.Count; k++)
                {
                    int bonusFromEnvironment = 0;
                    // If an environment appears more than once in the list, the last matching
                    // entry sets the bonus.
                    for (int k2 = 0; k2 < this.infrastructure.building.bonusFromEnvironment.Count; k2++)
                    {
                        if (this.infrastructure.building.bonusFromEnvironment[k2] == this.planet.map[this.infrastructure.territory[k]].environment)
                        {
                            bonusFromEnvironment = this.infrastructure.building.bonusFromEnvironmentAmt[k2];
                        }
                    }
                    clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
                    this.territoryIcon.Add(clone);
                    clone.forceableMouseOver = true;
                    int amount = 0;
                    // Hexes whose environment isn't listed yield 0. For example, with foodPerHex 2
                    // and a Terran bonus of 3, a Terran hex gives 5 and an unlisted Ice hex gives
                    // 0.
                    if (this.infrastructure.building.bonusFromEnvironment.Contains(this.planet.map[this.infrastructure.territory[k]].environment))
                    {
                        amount = bonusFromEnvironment + this.infrastructure.building.foodPerHex;
                    }
                    // With this race flag every hex yields at least 100, even an unlisted one.
                    if (Level.races[this.planet.owner].enableBioMorphicFungi)
                    {
                        amount = Math.Max(amount, 100);
                    }
                    this.totalBonus += amount;
                    // These tags select the hex image in DrawTerritoryIcon; an environment not
                    // checked here keeps the default tag of 0 from the constructor.
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Terran)
                    {
                        clone.tag = -2;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Desert)
                    {
                        clone.tag = -3;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Ice)
                    {
                        clone.tag = -4;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Ocean)
                    {
                        clone.tag = -5;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Toxic)
                    {
                        clone.tag = -6;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Barren)
                    {
                        clone.tag = -7;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Molten)
                    {
                        clone.tag = -8;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Swamp)
                    {
                        clone.tag = -9;
                    }
                    if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Gaia)
                    {
                        clone.tag = -10;
                    }
                    // The label and tooltip show the same amount that was just added to the total.
                    clone.AddText(14, true, "+" + amount, Color.White, Color.White, true);
                    MainUI.tooltips.Register(clone, this.planet.map[this.infrastructure.territory[k]].environment.ToString() + " Hex", "This hex within the farm's operational area provides " + amount + " food/turn.");
                }
            }
            // Wave power: every territory hex other than the building's own hex (sq) with high
            // waves adds energyPerCurrent.
            if (this.infrastructure.building.energyPerCurrent > 0)
            {
                for (int k = 0; k < this.infrastructure.territory.Count; k++)
                {
                    // The building's own hex is skipped, so three wave hexes plus a wave-covered
                    // home hex at 4 each give 12, not 16.
                    if (this.infrastructure.territory[k] != this.infrastructure.sq && this.planet.map[this.infrastructure.territory[k]].highWaves)
                    {
                        clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
                        this.territoryIcon.Add(clone);
                        clone.forceableMouseOver = true;
                        this.totalBonus += this.infrastructure.building.energyPerCurrent;
                        clone.tag = -11;
                        clone.AddText(14, true, "+" + this.infrastructure.building.energyPerCurrent, Color.White, Color.White, true);
                        MainUI.tooltips.Register(clone, "High Waves", "Each hex within the territory power plant's area that contains high wave activity provides +" + this.infrastructure.building.energyPerCurrent + " energy/turn.");
                    }
                }
            }
            // Wind power follows the same rule as waves, using highWinds and energyPerWind.
            if (this.infrastructure.building.energyPerWind > 0)
            {
                for (int k = 0; k < this.infrastructure.territory.Count; k++)
                {
                    if (this.infrastructure.territory[k] != this.infrastructure.sq && this.planet.map[this.infrastructure.territory[k]].highWinds)
                    {
                        clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
                        this.territoryIcon.Add(clone);
                        clone.forceableMouseOver = true;
                        this.totalBonus += this.infrastructure.building.energyPerWind;
                        clone.tag = -12;
                        clone.AddText(14, true, "+" + this.infrastructure.building.energyPerWind, Color.White, Color.White, true);
                        MainUI.tooltips.Register(clone, "High Wind", "Each hex within the territory power plant's area that contains high wind activity provides +" + this.infrastructure.building.energyPerWind + " energy/turn.");
                    }
                }
            }
            // Solar arrays replace what was built above: the total restarts at 0 and the building
            // icon at index 0 is dropped. Icons are only rebuilt when the building sits in each
            // hex.
            if (this.infrastructure.building.energyPerDesert > 0)
            {
                this.totalBonus = 0;
                // Assumes index 0 is still the building icon added at the start of this method.
                this.territoryIcon.RemoveAt(0);
                // Desert hexes are listed first and the rest after, so desert icons always come
                // before the others in the grid.
                if (this.infrastructure.building.buildingInEachHex)
                {
                    for (int k = 0; k < this.infrastructure.territory.Count; k++)
                    {
                        if (this.planet.map[this.infrastructure.territory[k]].environment == Planet.EnvironmentType.Desert)
                        {
                            clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
                            this.territoryIcon.Add(clone);
                            clone.forceableMouseOver = true;
                            // Base energy is split evenly over the territory by integer division.
                            // For example, base 12 over 4 hexes gives 3 per hex, so a desert hex
                            // with energyPerDesert 5 shows +8.
                            int amount = this.infrastructure.building.energyPerDesert + this.infrastructure.building.baseEnergyPerTurn / this.infrastructure.territory.Count;
                            this.totalBonus += amount;
                            clone.tag = -3;
                            clone.AddText(14, true, "+" + amount, Color.White, Color.White, true);
                            MainUI.tooltips.Register(clone, "Desert Hex", "Each solar panel in a desert hex provides +" + amount + " energy per turn.");
                        }
                    }
                    // Non-desert panels get only the even share (3 in the example above) and are
                    // tagged -1, so each one shows the building model like the building icon does.
                    for (int k = 0; k < this.infrastructure.territory.Count; k++)
                    {
                        if (this.planet.map[this.infrastructure.territory[k]].environment != Planet.EnvironmentType.Desert)
                        {
                            clone = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
                            this.territoryIcon.Add(clone);
                            clone.forceableMouseOver = true;
                            int amount = this.infrastructure.building.baseEnergyPerTurn / this.infrastructure.territory.Count;
                            this.totalBonus += amount;
                            clone.tag = -1;
                            clone.AddText(14, true, "+" + amount, Color.White, Color.White, true);
                            MainUI.tooltips.Register(clone, "Solar Panel", "Each solar panel in the array provides +" + amount + " energy per turn.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snaps straight to the resource window's final rectangle and animates towards that same
        /// rectangle, then flags the window as closing.
        /// </summary>
        public override void Close(int frames)
        {
            this.bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
            this.AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));
            this.closing = true;
        }

        /// <summary>
        /// Returns 0 while the resource graph is open, and otherwise returns the base window's
        /// result.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            // While a resource graph is showing, this panel takes no input except a click on its
            // tab, which closes the graph.
            if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
            {
                if (click && this.singleTab.bounds.Contains(x, y))
                {
                    PlanetScreen.instance.resourceWindow.CloseGraph();
                }
                return 0;
            }
            int retVal = 0;

            // Any press inside the window marks the menu as used, so other handlers can tell the
            // press was taken by the UI.
            if (bounds.Contains(x, y))
            {
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }


            // Building buttons only react when the click also falls inside the scrollable mask, so
            // buttons scrolled out of view can't be hit.
            if (click)
            {
                if (this.modulePanelMask.bounds.Contains(x, y))
                {
                    for (int i = 0; i < this.buildingButtons.Count; i++)
                    {
                        if (this.buildingButtons[i].bounds.Contains(x, y) && click)
                        {
                            ClickBuildingButton(i);
                        }
                    }
                }
            }

            // Base handling runs after the panel's own checks, including for clicks already used
            // by a building button.
            retVal = base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);

            return retVal;
        }

        /// <summary>
        /// Plays the click sound and marks the menu as used; the index isn't read.
        /// </summary>
        void ClickBuildingButton(int i)
        {
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;
        }

        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// When justStencillableParts is true nothing is drawn. Otherwise the method uses the
        /// sprite-batch state set up by the caller and leaves the batch ended at the end of a full
        /// draw.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts)
        {
            if (justStencillableParts)
            {
            }
            else
            {
                // Fades the content out as the resource graph fades in: with graphAlpha 0.8 the
                // content is capped at 0.2.
                float mainWindowTransition = transition;
                if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
                {
                    mainWindowTransition = Math.Min(transition, 1f - PlanetScreen.instance.resourceWindow.graphAlpha);
                }
                // While a previous graph type is still set, the content is hidden completely.
                if (PlanetScreen.instance.resourceWindow.graphActivatedTypePrevious != PlanetScreenResourceWindow.ResourceTypeW.None)
                {
                    mainWindowTransition = 0f;
                }
                float taxTransition = transition;

                // Both fades are scaled by the tax window's animation, growing with it while it is
                // active and shrinking with it while it animates closed.
                if (MainUI.taxWindow.activated)
                {
                    mainWindowTransition *= MainUI.taxWindow.percentageOfInitial;
                    taxTransition *= MainUI.taxWindow.percentageOfInitial;
                }
                if (!MainUI.taxWindow.activated && MainUI.taxWindow.animating)
                {
                    mainWindowTransition *= (1f - MainUI.taxWindow.percentageOfInitial);
                    taxTransition *= (1f - MainUI.taxWindow.percentageOfInitial);
                }

                // Maps 0..1 onto -1..1, so the content only appears in the second half of a
                // transition: 0.5 gives alpha 0 and 0.75 gives 0.5.
                mainWindowTransition = (mainWindowTransition * 2f) - 1f;
                taxTransition = (taxTransition * 2f) - 1f;

                // Everything below needs Activate to have run.
                if (this.activated)
                {
                    Color alphaWhite = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, mainWindowTransition));
                    Color alphaRed = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, mainWindowTransition));
                    Color alphaUIColour = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, mainWindowTransition));
                    Color alphaBlue = new Color(Shared.blue, mainWindowTransition);
                    Color alphaRedFull = new Color(Shared.red, mainWindowTransition);


                    // Takes the colony window's geometry each frame so this panel overlays it
                    // exactly, even while that window animates.
                    this.bounds = PlanetScreen.instance.colonyWindow.bounds;
                    this.originalBounds = PlanetScreen.instance.colonyWindow.originalBounds;
                    this.finalBounds = PlanetScreen.instance.colonyWindow.finalBounds;


                    // Gap of 11 units, scaled by the UI scale.
                    int xGap = (int)(Shared.uiScale * 11);

                    // The tab sits just above the mask and stretches from the inset left edge to
                    // the right edge of the screen.
                    this.singleTab.bounds = new Rectangle(this.bounds.X + xGap, modulePanelMask.bounds.Top - this.singleTab.bounds.Height, GameOptions.screenWidth - (this.bounds.X + xGap), this.singleTab.bounds.Height);

                    this.singleTab.Draw(taxTransition, 0);

                    // While a graph is open only the tab is drawn, so it stays clickable for
                    // closing the graph.
                    if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
                    {
                        return;
                    }

                    // Keeps the mask pinned to the bottom-left of the background before it is
                    // written into the stencil.
                    this.modulePanelMask.Move(background.bounds.X, background.bounds.Bottom - this.modulePanelMask.bounds.Height);
                    this.DrawPanelMask();

                    // Layout units are one thirtieth of the mask; a 300 by 600 mask gives wid 10
                    // and a left margin of 15.
                    int wid = this.modulePanelMask.bounds.Width / 30;
                    int hei = this.modulePanelMask.bounds.Height / 30;

                    int x = this.modulePanelMask.bounds.Left + wid + wid / 2;
                    int y = this.modulePanelMask.bounds.Top + hei;

                    // From here hei is the meter height plus 2 and serves as the row step.
                    hei = this.meter.bounds.Height + 2;

                    ColouredUIElement.ResetScrollbar();
                    float percent = 0f;
                    int startX = x;
                    // The header and icon grid are drawn only when BuildBuildingList produced at
                    // least one icon.
                    if (this.territoryIcon.Count > 0)
                    {
                        this.territoryHeader.Move(x, y - this.scrollbar.moduleListScrollOffset);
                        // The header unit is picked by the building's outputs in order: food,
                        // metal, energy per turn, then research. Research shows the building's own
                        // bonus instead of totalBonus.
                        if ((this.infrastructure.building.foodPerTurn > 0) || (this.infrastructure.building.foodPerHex > 0))
                        {
                            this.territoryHeader.text = this.totalBonus + " Food / turn";
                        }
                        else if (this.infrastructure.building.metalPerTurn > 0)
                        {
                            this.territoryHeader.text = this.totalBonus + " Metal / turn";
                        }
                        else if ((this.infrastructure.building.energyPerTurn > 0))
                        {
                            this.territoryHeader.text = this.totalBonus + " Energy / turn";
                        }
                        else if (this.infrastructure.building.researchPercentageBonus > 0)
                        {
                            // Truncated to a whole percent, so 0.255 shows as 25%.
                            float bonus = this.infrastructure.building.researchPercentageBonus;
                            this.territoryHeader.text = "+" + ((int)(bonus * 100f)) + "% Research in City";
                        }
                        this.territoryHeader.Draw(0.75f * mainWindowTransition, 0);
                        // Advances past the header before the grid starts.
                        y += this.territoryHeader.bounds.Height;
                        y += hei / 4;

                        for (int k = 0; k < this.territoryIcon.Count; k++)
                        {
                            this.DrawTerritoryIcon(wid, hei, ref x, ref y, k, alphaWhite, alphaRed, alphaUIColour);
                        }
                        // After the grid, y moves down by one more icon height, because
                        // DrawTerritoryIcon leaves y at the top of the last row.
                        y += this.territoryIcon[0].bounds.Height;
                        y += hei / 4;
                    }

                    y += hei / 4;

                    x = startX + wid / 2;

                    // These flags decide whether the excavation meter row is drawn.
                    string excavationString = "";
                    bool hasMeter = false;
                    bool hasSpecialMeter = false;
                    // The meter is only shown for research buildings whose first connected deposit
                    // is ancient ruins or a crashed ship.
                    if (this.infrastructure.building.researchPercentageBonus > 0 && this.infrastructure.depositsConnected != null && this.infrastructure.depositsConnected.Count > 0 && (this.planet.deposits[this.infrastructure.depositsConnected[0]].type == Deposit.DepositType.AncientRuins || this.planet.deposits[this.infrastructure.depositsConnected[0]].type == Deposit.DepositType.CrashedShip))
                    {
                        excavationString = "Excavation: ";
                        hasMeter = true;
                        hasSpecialMeter = true;
                    }
                    if (hasSpecialMeter)
                    {

                        // Extra output from race traits: coal-fuelled buildings add
                        // fossilFuelAdditionalFuel times the depletion rate. If any connected
                        // deposit is ore, oreAdditionalOre times the depletion rate is used
                        // instead.
                        int specialBonus = 0;
                        if (this.infrastructure.building.depositRequired != null && this.infrastructure.building.depositRequired.Count > 0)
                        {
                            if (this.infrastructure.building.depositRequired[0] == Deposit.DepositType.Coal)
                            {
                                specialBonus = Level.races[this.infrastructure.owner].fossilFuelAdditionalFuel * this.infrastructure.depletionRate;
                            }
                        }
                        if (this.infrastructure.depositsConnected.Count > 0)
                        {
                            bool isOre = false;

                            for (int i = 0; i < this.infrastructure.depositsConnected.Count; i++)
                            {
                                if (this.planet.deposits[this.infrastructure.depositsConnected[i]].type == Deposit.DepositType.Ore)
                                {
                                    isOre = true;
                                }
                            }
                            if (isOre)
                            {
                                specialBonus = Level.races[this.infrastructure.owner].oreAdditionalOre * this.infrastructure.depletionRate;
                            }
                        }
                        if (hasMeter)
                        {
                            // With a linked colony, the colony's research per turn gives a
                            // turns-to-finish estimate; without one only the meter is drawn.
                            if (this.infrastructure.linkedColonyIndex >= 0 && this.infrastructure.depositsConnected.Count > 0)
                            {
                                int colonyResearchPerTurn = (int)(float)this.planet.colonies[infrastructure.linkedColonyIndex].researchPerTurn;
                                Deposit targetDeposit = this.planet.deposits[infrastructure.depositsConnected[0]];

                                // For example, a deposit at 30 of 120 with colony research 15
                                // shows 25% and (120 - 30) / 15 = 6 turns.
                                int percentDepositGone = (int)(((float)targetDeposit.depositAmount / (float)targetDeposit.depositAmountMax) * 100f);
                                int turnsToCompleteExcavation = (int)((float)(targetDeposit.depositAmountMax - targetDeposit.depositAmount) / (float)colonyResearchPerTurn);

                                Shared.DrawText(12, true, excavationString, new Vector2((float)x, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.yAxis);

                                x += wid * 6;

                                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), alphaWhite);
                                // A non-negative estimate shows the amounts and turns; otherwise
                                // the percentage is shown. The meter fill comes from the
                                // infrastructure's own amounts, not from the deposit's.
                                if (turnsToCompleteExcavation >= 0)
                                {
                                    percent = (float)infrastructure.depositAmount / (float)infrastructure.baseDepositAmount;
                                    SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaBlue);
                                    Shared.DrawText(12, true, "" + targetDeposit.depositAmount + " / " + targetDeposit.depositAmountMax + " (" + turnsToCompleteExcavation + " turns)", new Vector2((float)x + meter.bounds.Width / 2, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes);
                                }
                                else
                                {
                                    percent = (float)infrastructure.depositAmount / (float)infrastructure.baseDepositAmount;
                                    SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaBlue);
                                    Shared.DrawText(12, true, "" + percentDepositGone + "%", new Vector2((float)x + meter.bounds.Width / 2, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes);
                                }
                            }
                            else if (this.infrastructure.depositsConnected.Count > 0)
                            {
                                // With no linked colony the meter is drawn without any text.
                                Deposit targetDeposit = this.planet.deposits[this.infrastructure.depositsConnected[0]];

                                int percentDepositGone = (int)(((float)targetDeposit.depositAmount / (float)targetDeposit.depositAmountMax) * 100f);

                                Shared.DrawText(12, true, excavationString, new Vector2((float)x, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.yAxis);

                                x += wid * 6;

                                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), alphaWhite);
                                percent = (float)infrastructure.depositAmount / (float)infrastructure.baseDepositAmount;
                                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaBlue);
                            }
                            
                        }
                        else
                        {
                            // Counts the trait bonus in both the amount and the capacity; for
                            // example, 40 left of 100 with a bonus of 20 gives 60 / 120 = 50%.
                            int percentOre = (int)(float)((float)((float)this.infrastructure.depositAmount + (float)specialBonus) / (float)(this.infrastructure.baseDepositAmount + specialBonus) * 100);
                            int turnsLeft = -1;
                            if (this.infrastructure.depletionRate > 0 && !hasMeter)
                            {
                                turnsLeft = (int)(float)((float)((float)this.infrastructure.depositAmount + (float)(specialBonus)) / (float)this.infrastructure.depletionRate);
                            }

                            Shared.DrawText(12, true, excavationString, new Vector2((float)x, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.yAxis);

                            x += wid * 6;

                            SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), alphaWhite);
                            if (turnsLeft >= 0)
                            {
                                percent = (float)infrastructure.depositAmount / (float)infrastructure.baseDepositAmount;
                                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaBlue);
                                Shared.DrawText(12, true, "" + (infrastructure.depositAmount + specialBonus) + "   (" + turnsLeft + " turns)", new Vector2((float)x + meter.bounds.Width / 2, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes);
                            }
                            else
                            {
                                percent = (float)infrastructure.depositAmount / (float)infrastructure.baseDepositAmount;
                                SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaBlue);
                                Shared.DrawText(12, true, "" + percentOre + "%", new Vector2((float)x + meter.bounds.Width / 2, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes);
                            }
                        }


                        x = startX + wid / 2;
                        y += hei;
                    }

                    y += hei / 4;

                    // The staff meter overlays red for missing staff: 3 of 4 required paints the
                    // left quarter red. Buildings that need no staff get no red fill.
                    int numStaff = this.infrastructure.staffAmount;
                    Shared.DrawText(12, true, "Staff: ", new Vector2((float)x, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.yAxis);

                    x += wid * 6;

                    SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), alphaWhite);
                    if (this.infrastructure.building.staff > 0)
                    {
                        percent = 1f - ((float)numStaff / (float)this.infrastructure.building.staff);
                        SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaRedFull);
                    }
                    Shared.DrawText(12, true, "" + numStaff + " / " + this.infrastructure.building.staff ?? "", new Vector2((float)x + meter.bounds.Width / 2, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes);

                    x = startX + wid / 2;
                    y += hei;

                    // Power counts as fully met when the infrastructure is powered and as 0
                    // otherwise, so the red fill is either empty or full.
                    int numPower = 0;
                    if (this.infrastructure.powered)
                    {
                        numPower = Math.Abs(this.infrastructure.building.energyPerTurn);
                    }
                    Shared.DrawText(12, true, "Power: ", new Vector2((float)x, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.yAxis);

                    x += wid * 6;

                    SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, meter.bounds.Width, meter.bounds.Height), alphaWhite);
                    // Only energy consumers (negative energyPerTurn) get the red fill; producers
                    // show just the frame and text.
                    if (this.infrastructure.building.energyPerTurn < 0)
                    {
                        percent = 1f - ((float)numPower / (float)Math.Abs(this.infrastructure.building.energyPerTurn));
                        SpriteBatchXNA.Draw(meter.whiteImage, new Rectangle(x, y - scrollbar.moduleListScrollOffset, (int)(meter.bounds.Width * percent), meter.bounds.Height), new Rectangle(0, 0, (int)(meter.whiteImage.Width * percent), meter.whiteImage.Height), alphaRedFull);
                    }
                    Shared.DrawText(12, true, "" + numPower + " / " + Math.Abs(this.infrastructure.building.energyPerTurn), new Vector2((float)x + meter.bounds.Width / 2, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaWhite, Shared.CentreAxis.bothAxes);

                    x = startX + wid / 2;
                    y += hei;

                    // Warns when the building's viable races don't include the archetype of the
                    // planet's original owner.
                    if (!this.infrastructure.building.viableRaces.Contains(Level.races[planet.originalOwner].archetype))
                    {
                        y += hei / 2;
                        Shared.DrawText(14, true, "Doesn't work for " + Level.races[planet.originalOwner].archetype.ToString() + " races.", new Vector2((float)x, (float)y - scrollbar.moduleListScrollOffset + meter.bounds.Height / 2), alphaRed, Shared.CentreAxis.yAxis);

                        x = startX + wid / 2;
                        y += hei;
                    }

                    // The batch is ended so DrawBuilding2D can draw outside it.
                    SpriteBatchXNA.End();

                    // Handle any icons with buildings
                    for (int k = 0; k < territoryIcon.Count; k++)
                    {
                        // Building icons (tag -1) get the building model drawn at their centre.
                        if (territoryIcon[k].tag != null && (int)territoryIcon[k].tag == -1)
                        {
                            Vector2 pos = new Vector2((float)territoryIcon[k].bounds.Center.X, (float)territoryIcon[k].bounds.Center.Y);
                            Shared.DrawBuilding2D(Shared.cameraPlanet, mainWindowTransition, this.infrastructure.building, pos, 2, this.planet, 1f);
                        }
                    }

                    // The batch restarts with the stencil test, so icon frames and the scrollbar
                    // are clipped to the mask and drawn over the building models.
                    SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);


                    // Frames and labels are drawn in a second pass, after the images drawn in
                    // DrawTerritoryIcon and the models.
                    for (int k = 0; k < territoryIcon.Count; k++)
                    {
                        territoryIcon[k].textColour = alphaWhite;
                        territoryIcon[k].Draw(alphaWhite, alphaUIColour, 0);
                    }
                    this.scrollbar.Draw(white);

                    SpriteBatchXNA.End();
                    }
            }
        }

        /// <summary>
        /// Writes the clip shape into the stencil buffer. The rectangle and image used are those of
        /// the global window's panel mask, not this window's.
        /// </summary>
        private void DrawPanelMask()
        {
            SpriteBatchXNA.End();
            // Clears the stencil so no shape from an earlier frame or window carries over.
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            // This pass writes the mask shape into the stencil, with alpha testing so only opaque
            // pixels count.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(PlanetScreen.instance.globalWindow.modulePanelMask.whiteImage, PlanetScreen.instance.globalWindow.modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            // Leaves the batch open in stencil-test mode for the caller's clipped drawing.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Places icon i in a grid of seven per row and draws its image by tag. x and y are
        /// advanced through the refs, so the caller must pass indexes in order, starting at 0.
        /// </summary>
        private void DrawTerritoryIcon(int wid, int hei, ref int x, ref int y, int i, Color alphaWhite, Color alphaRed, Color alphaUIColour)
        {
            // Every seventh icon starts a new row: y moves down one icon height plus hei/3, and x
            // moves back six steps. With 40-wide icons and wid 10 each step is 43, so x moves back
            // 258.
            if (i > 0 && i % 7 == 0)
            {
                y += territoryIcon[i].bounds.Height;
                y += hei / 3;
                x -= (territoryIcon[i].bounds.Width + wid / 3) * 6;
            }
            else
            {
                if (i > 0)
                {
                    x += territoryIcon[i].bounds.Width + wid / 3;
                }
            }
            // Every icon must have an int tag by now; BuildBuildingList sets one on each icon it
            // adds.
            int tag = (int)territoryIcon[i].tag;
            Color drawColour = alphaWhite;
            territoryIcon[i].Move(x, y - scrollbar.moduleListScrollOffset);
            // Deposit icons are greyed out once the deposit plus this race's trait bonus reaches
            // 0. For example, an empty coal deposit with fossilFuelAdditionalFuel 2 stays lit.
            if (tag >= 0)
            {
                territoryIcon[i].grayedOut = false;
                int addFromRaceTrait = 0;
                if (this.planet.deposits[tag].type == Deposit.DepositType.Coal)
                {
                    addFromRaceTrait = Level.races[Level.myRace].fossilFuelAdditionalFuel;
                }
                if (this.planet.deposits[tag].type == Deposit.DepositType.Ore)
                {
                    addFromRaceTrait = Level.races[Level.myRace].oreAdditionalOre;
                }
                if (this.planet.deposits[tag].depositAmount +  addFromRaceTrait <= 0)
                {
                    territoryIcon[i].grayedOut = true;
                }
                Texture2D icon = Deposit.icon[(int)this.planet.deposits[tag].type];
                SpriteBatchXNA.Draw(icon, territoryIcon[i].bounds, drawColour);
            }
            // Tags -2 to -10 pick the hex image for the environments tagged in BuildBuildingList.
            if (tag == -2)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.terranHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -3)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.desertHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -4)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.iceHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -5)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.oceanHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -6)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.toxicHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -7)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.barrenHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -8)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.moltenHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -9)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.swampHexIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -10)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.gaiaHexIcon, territoryIcon[i].bounds, drawColour);
            }
            // Wave (-11) and wind (-12) hexes share the same energy image.
            if (tag == -11)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.energyIcon, territoryIcon[i].bounds, drawColour);
            }
            if (tag == -12)
            {
                SpriteBatchXNA.Draw(PlanetScreen.instance.energyIcon, territoryIcon[i].bounds, drawColour);
            }
        }
    }
}
