/*
 * Builds and draws a scrollable table of the planets in stars visited by Level.myRace. Each row
 * covers one planet and shows its name, owner, size, mineral, organic and technology deposit
 * icons, the star special, and survey, spy and colony buttons. RefreshPlanetList collects the
 * planets and fills a set of parallel lists, with one entry per planet at the same index in every
 * list. UpdatePlanetDispatchIcons greys out the buttons for actions the race cannot take right
 * now, and ReOrderPlanetList moves all the lists together into a new order. HandleInput turns tab
 * clicks into re-sorts and button clicks into ship orders. Draw recomputes the layout every frame
 * and paints the rows inside a stencil mask, building the lists on its first full draw if nothing
 * has built them yet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Predestination;
using System;
using System.Collections.Generic;
namespace Predestination
{
    public class PlanetExploreWindow : Window
    {
        /// <summary>
        /// Rows are clipped to this region and the scrollbar is built around it. Its bounds are
        /// recomputed from the first colonies menu panel in RefreshPlanetList and again on every
        /// Draw. HandleInput ignores row clicks and tooltips while the mouse is outside it.
        /// </summary>
        private ColouredUIElement modulePanelMask;

        /// <summary>
        /// Name column tab. All eight tabs set the sort order when clicked, and Draw places them in
        /// one row above modulePanelMask: Name, Owner, Size, Minerals, Organics, Technology,
        /// Special, Dispatch, each one tab width further right.
        /// </summary>
        public ColouredUIElement nameTab;

        public ColouredUIElement ownerTab;

        public ColouredUIElement sizeTab;

        public ColouredUIElement mineralsTab;

        public ColouredUIElement organicsTab;

        public ColouredUIElement technologyTab;

        public ColouredUIElement specialTab;

        public ColouredUIElement dispatchTab;

        public int selectedTab;

        public int selectedShip;

        private Texture2D moneyicon;

        private Texture2D metalicon;

        /// <summary>
        /// Used in place of the mask image, both for the stencil and for the visible panel, once
        /// the mask grows to 60% or more of the screen height.
        /// </summary>
        private Texture2D squareBackground;

        /// <summary>
        /// Texture for the horizontal line Draw puts across a partly explored planet image, at the
        /// edge of the explored part.
        /// </summary>
        private Texture2D softLine;

        /// <summary>
        /// Only its height is used: it pushes the top of modulePanelMask down below the header area
        /// of the colonies menu panel.
        /// </summary>
        private ColouredUIElement header;

        /// <summary>
        /// One element shared by every deposit slot. Draw rewrites its bounds and grey state just
        /// before each slot is drawn, so its state between draws means nothing.
        /// </summary>
        private ColouredUIElement tinyButton;

        /// <summary>
        /// Current display order of the planets. Every per-planet list below holds its entry for
        /// planets[i] at index i, and ReOrderPlanetList keeps them aligned.
        /// </summary>
        public List<Planet> planets;

        /// <summary>
        /// One planet image per row. Its tag holds the Planet itself, which the planet tooltip
        /// receives.
        /// </summary>
        public List<ColouredUIElement> planetImages;

        /// <summary>
        /// Six slots per planet. Null marks an empty slot, and Draw shows an empty slot as a greyed
        /// tinyButton.
        /// </summary>
        public List<List<ColouredUIElement>> planetOre;

        public List<List<ColouredUIElement>> planetFood;

        /// <summary>
        /// Six technology slots per planet, holding ruins and crashed ship icons, with null for an
        /// empty slot.
        /// </summary>
        public List<List<ColouredUIElement>> planetRuins;

        /// <summary>
        /// At most one icon per planet for its star's special, or null when the special belongs to
        /// another planet or does not exist.
        /// </summary>
        public List<ColouredUIElement> planetSpecial;

        public List<ColouredUIElement> planetSurvey;

        public List<ColouredUIElement> planetSpy;

        public List<ColouredUIElement> planetColony;

        /// <summary>
        /// Drawn next to the planet image only when not greyed out, which is when the race has
        /// ships in orbit at the planet's star. A click opens that star in the galaxy screen's
        /// system window.
        /// </summary>
        public List<ColouredUIElement> planetShipsInSystem;

        public List<ColouredUIElement> planetSurveyShipInOrbit;

        /// <summary>
        /// Greyed out unless the planet's star has a claim. When a claim exists, its image is
        /// replaced by the claiming race's small hex.
        /// </summary>
        public List<ColouredUIElement> planetClaimIcon;

        /// <summary>
        /// Current sort key. HandleInput sets it and re-sorts with it, RefreshPlanetList re-applies
        /// it, and Draw highlights the matching tab.
        /// </summary>
        public PlanetExploreWindow.PlanetExploreOrdering order;

        /// <summary>
        /// Soft round texture that Draw uses twice behind each planet image: once tinted as a halo,
        /// once in black as an inner shadow.
        /// </summary>
        private Texture2D planetIconFuzzy;

        public Scrollbar scrollbar;

        /// <summary>
        /// Element the mouse was over at the end of the last HandleTooltips call, or null. The
        /// tooltip delay only counts down while this stays the same.
        /// </summary>
        private ColouredUIElement tooltipOver;

        /// <summary>
        /// Milliseconds left before the hovered element's tooltip opens. It is reset whenever the
        /// hovered element changes.
        /// </summary>
        private int tooltipTimer;

        /// <summary>
        /// Creates the fixed UI pieces and loads the textures. The per-planet lists stay null until
        /// RefreshPlanetList runs, and Draw calls it when planets is still null.
        /// </summary>
        public PlanetExploreWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("ShipDesign", topLeftX, topLeftY, width, height)
        {
            this.selectedShip = -1;
            this.tooltipTimer = 0;
            // The window background comes from the ShipDesign window image. Activate later derives
            // the window size from this image's pixel size times the UI scale.
            base.background = new ColouredUIElement("", "\\Windows\\ShipDesign", "", topLeftX, topLeftY);
            this.modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);
            // The scrollbar holds modulePanelMask, so the mask's bounds have to be current before
            // BuildScrollbar runs, as they are in RefreshPlanetList.
            this.scrollbar = new Scrollbar(this.modulePanelMask, 0, Scrollbar.ScrollbarType.FarRightBlock);
            // Each path joins the folder for the GameOptions.UIName theme with a file name. Within
            // this class they are loaded only here, once per window.
            this.softLine = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\softline.png");
            this.metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
            this.moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");
            this.squareBackground = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Ship Design Panel Background.png");
            // All eight tabs use the same white tab image. Draw spaces them by their own widths
            // and makes modulePanelMask eight dispatchTab widths wide, so the columns line up only
            // while the tabs keep equal widths.
            this.nameTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.ownerTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.sizeTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.mineralsTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.organicsTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.technologyTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.specialTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.dispatchTab = new ColouredUIElement("", "\\PlanetScreen\\Planet Dropdown Tab White", "", 0, 0);
            this.tinyButton = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon", 0, 0);
            this.planetIconFuzzy = Shared.Content.Load<Texture2D>("PlanetMaps\\SmallPreviews\\fuzzy.png");
            this.header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);
        }

        /// <summary>
        /// Rebuilds everything from current galaxy state: which planets are listed, their deposit
        /// icons, their button states and their order. The scroll position survives the rebuild.
        /// Every list gets exactly one entry per planet, appended in the same loop pass, which is
        /// what lets the other methods index all of them with one i. Each call replaces every
        /// element, so tooltipOver may still point at an element from the previous build until the
        /// next hover check.
        /// </summary>
        public void RefreshPlanetList()
        {
            this.planets = new List<Planet>();
            // Only stars marked as visited for Level.myRace contribute planets. A star that has
            // not been visited lists none of its planets, even if one of them is known in some
            // other way.
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                if (Level.galaxy.stars[i].visited[Level.myRace])
                {
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
                    {
                        Planet planet = Level.galaxy.stars[i].planets[j];
                        // Null, non-existent and cloaked planets are skipped, and so are asteroid
                        // fields, so stars can list fewer rows than they have planet entries.
                        if (planet != null && planet.exists && !planet.cloaked && planet.environmentType != Planet.EnvironmentType.AsteroidField)
                        {
                            this.planets.Add(planet);
                        }
                    }
                }
            }
            // New lists rather than cleared ones, so the elements from the previous build are
            // dropped. Any state they held, such as bounds set by Draw, is lost until the next
            // Draw.
            this.planetImages = new List<ColouredUIElement>();
            this.planetOre = new List<List<ColouredUIElement>>();
            this.planetFood = new List<List<ColouredUIElement>>();
            this.planetRuins = new List<List<ColouredUIElement>>();
            this.planetSpecial = new List<ColouredUIElement>();
            this.planetSurvey = new List<ColouredUIElement>();
            this.planetSpy = new List<ColouredUIElement>();
            this.planetColony = new List<ColouredUIElement>();
            this.planetShipsInSystem = new List<ColouredUIElement>();
            this.planetSurveyShipInOrbit = new List<ColouredUIElement>();
            this.planetClaimIcon = new List<ColouredUIElement>();
            for (int k = 0; k < this.planets.Count; k++)
            {
                // Starts with plain ore in the first mineralRoll slots and null in the rest. The
                // environment blocks below then overwrite slots from index 0 upward with that
                // environment's deposit types.
                List<ColouredUIElement> oreIcons = new List<ColouredUIElement>();
                for (int l = 0; l < 6; l++)
                {
                    // For example, mineralRoll 3 gives ore, ore, ore, null, null, null. A roll of
                    // 0 leaves all six slots empty before the gold and crystal checks.
                    if (l < this.planets[k].mineralRoll)
                    {
                        oreIcons.Add(new ColouredUIElement("", "mineralicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Ore, -1, null, null)
                        });
                    }
                    else
                    {
                        oreIcons.Add(null);
                    }
                }
                // Toxic worlds replace the first half of the roll with methane, then the first
                // quarter with ammonia. For example, mineralRoll 6 gives 6/2 = 3 methane slots,
                // then 6/4 = 1 ammonia slot at index 0: ammonia, methane, methane, ore, ore, ore.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Toxic)
                {
                    for (int m = 0; m < this.planets[k].mineralRoll / 2; m++)
                    {
                        oreIcons[m] = new ColouredUIElement("", "gasmethaneicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.GasMethane, -1, null, null)
                        };
                    }
                    for (int n = 0; n < this.planets[k].mineralRoll / 4; n++)
                    {
                        oreIcons[n] = new ColouredUIElement("", "gasammoniaicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.GasAmmonia, -1, null, null)
                        };
                    }
                }
                // Ocean worlds turn all but a quarter of the roll into coral metal. For example,
                // mineralRoll 5 gives 5 - 5/4 = 4 coral slots, leaving slot 4 as ore and slot 5
                // empty.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Ocean)
                {
                    for (int i2 = 0; i2 < this.planets[k].mineralRoll - this.planets[k].mineralRoll / 4; i2++)
                    {
                        oreIcons[i2] = new ColouredUIElement("", "coralicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.CoralMetal, -1, null, null)
                        };
                    }
                }
                // Swamp worlds turn half the roll into coral metal, rounded down. For example,
                // mineralRoll 5 gives 2 coral slots followed by 3 ore slots.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Swamp)
                {
                    for (int i3 = 0; i3 < this.planets[k].mineralRoll / 2; i3++)
                    {
                        oreIcons[i3] = new ColouredUIElement("", "coralicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.CoralMetal, -1, null, null)
                        };
                    }
                }
                // oreIcons always has six entries here, so the Count check always passes. Gold
                // therefore replaces slot 0 even when that slot was null, because the roll was 0.
                if (this.planets[k].gold > 0 && oreIcons.Count > 0)
                {
                    oreIcons[0] = new ColouredUIElement("", "golddepositsicon", "", 0, 0)
                    {
                        tag = new Deposit(Deposit.DepositType.GoldDeposits, -1, null, null)
                    };
                }
                // This check runs after the gold check and writes the same slot, so a planet with
                // both gold and crystals shows only crystals in slot 0.
                if (this.planets[k].crystals > 0 && oreIcons.Count > 0)
                {
                    oreIcons[0] = new ColouredUIElement("", "crystalsicon", "", 0, 0)
                    {
                        tag = new Deposit(Deposit.DepositType.Crystals, -1, null, null)
                    };
                }
                this.planetOre.Add(oreIcons);
                // Organic slots follow the same pattern as the ore slots: plain food fills the
                // first foodRoll slots, then environment-specific types overwrite slots from index
                // 0 upward.
                List<ColouredUIElement> foodIcons = new List<ColouredUIElement>();
                for (int i4 = 0; i4 < 6; i4++)
                {
                    if (i4 < this.planets[k].foodRoll)
                    {
                        foodIcons.Add(new ColouredUIElement("", "foodicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Food, -1, null, null)
                        });
                    }
                    else
                    {
                        foodIcons.Add(null);
                    }
                }
                // Ocean worlds make half the food roll fish. For example, foodRoll 4 gives fish,
                // fish, food, food, null, null.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Ocean)
                {
                    for (int i5 = 0; i5 < this.planets[k].foodRoll / 2; i5++)
                    {
                        foodIcons[i5] = new ColouredUIElement("", "fishicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Fish, -1, null, null)
                        };
                    }
                }
                // Swamp worlds make only a quarter of the food roll fish, so foodRoll 3 gives 3/4
                // = 0 fish slots and leaves all three as plain food.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Swamp)
                {
                    for (int i6 = 0; i6 < this.planets[k].foodRoll / 4; i6++)
                    {
                        foodIcons[i6] = new ColouredUIElement("", "fishicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Fish, -1, null, null)
                        };
                    }
                }
                // Terran worlds make a quarter of the food roll land animals. For example,
                // foodRoll 6 gives 6/4 = 1 land animal slot at index 0.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Terran)
                {
                    for (int i7 = 0; i7 < this.planets[k].foodRoll / 4; i7++)
                    {
                        foodIcons[i7] = new ColouredUIElement("", "landanimalsicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.LandAnimals, -1, null, null)
                        };
                    }
                }
                // Desert worlds make half the food roll cactus. For example, foodRoll 5 gives
                // cactus, cactus, food, food, food, null.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Desert)
                {
                    for (int i8 = 0; i8 < this.planets[k].foodRoll / 2; i8++)
                    {
                        foodIcons[i8] = new ColouredUIElement("", "cactusicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Cactus, -1, null, null)
                        };
                    }
                }
                // Tundra and Arid worlds, below, both make a quarter of the food roll cactus, half
                // as much as Desert.
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Tundra)
                {
                    for (int i9 = 0; i9 < this.planets[k].foodRoll / 4; i9++)
                    {
                        foodIcons[i9] = new ColouredUIElement("", "cactusicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Cactus, -1, null, null)
                        };
                    }
                }
                if (this.planets[k].environmentTypeOriginal == Planet.EnvironmentType.Arid)
                {
                    for (int i10 = 0; i10 < this.planets[k].foodRoll / 4; i10++)
                    {
                        foodIcons[i10] = new ColouredUIElement("", "cactusicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Cactus, -1, null, null)
                        };
                    }
                }
                this.planetFood.Add(foodIcons);
                // A null placeholder is appended first, so planetSpecial.Count - 1 is this
                // planet's index for the replacements below. When nothing replaces it, the entry
                // stays null.
                this.planetSpecial.Add(null);
                // A star has at most one special, and it is tied to one planet number. Only that
                // planet gets the icon; the other planets of the same star keep null.
                if (this.planets[k].parentStar.special != null && this.planets[k].parentStar.special.planet == this.planets[k].planetNumber)
                {
                    // Each special type maps to one icon and one Deposit tag. A type that none of
                    // these checks match leaves the entry null, and Draw then shows nothing, or
                    // "NONE" for an unowned planet.
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.CoffeeDeposits)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "coffeebeansicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.CoffeeBeans, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.AncientRuins)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "ancientruinsicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.AncientRuins, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.CrashedShips)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "crashedshipicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.CrashedShip, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.CrystalDeposits)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "crystalsicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Crystals, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.GoldDeposits)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "golddepositsicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.GoldDeposits, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.Helium3Deposits)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "helium3icon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Helium3, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.NeodymiumDeposits)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "neodymiumicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Neodymium, -1, null, null)
                        };
                    }
                    if (this.planets[k].parentStar.special.type == Star.Special.SpecialType.OsmiumDeposits)
                    {
                        this.planetSpecial[this.planetSpecial.Count - 1] = new ColouredUIElement("", "osmiumicon", "", 0, 0)
                        {
                            tag = new Deposit(Deposit.DepositType.Osmium, -1, null, null)
                        };
                    }
                }
                // The technology column always has six slots, pre-filled with null, so each
                // planet's list has the same length as its ore and food lists.
                List<ColouredUIElement> ruinIcons = new List<ColouredUIElement>();
                for (int i11 = 0; i11 < 6; i11++)
                {
                    ruinIcons.Add(null);
                }
                // Planets whose deposits have been generated are read from their real deposit
                // list. Other planets fall back to the plain ruins and crashedship counts in the
                // else branch.
                if (this.planets[k].generated)
                {
                    int slot = 0;
                    for (int i12 = 0; i12 < this.planets[k].deposits.Count; i12++)
                    {
                        if (this.planets[k].deposits[i12].type == Deposit.DepositType.AncientRuins)
                        {
                            ColouredUIElement icon = new ColouredUIElement("", "ancientruinsicon", "", 0, 0);
                            // A deposit still hidden from Level.myRace shows the unknown icon, but
                            // its tag still records the real deposit type, and that tag is what
                            // the deposit tooltip receives.
                            if (this.planets[k].deposits[i12].hidden[Level.myRace])
                            {
                                icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                            }
                            icon.tag = new Deposit(Deposit.DepositType.AncientRuins, -1, null, null);
                            // The slot index wraps at six, so a seventh technology deposit
                            // overwrites slot 0 instead of raising an index error. Deposits of any
                            // other type do not use a slot.
                            ruinIcons[slot % 6] = icon;
                            slot++;
                            continue;
                        }
                        if (this.planets[k].deposits[i12].type == Deposit.DepositType.CrashedShip)
                        {
                            ColouredUIElement icon = new ColouredUIElement("", "crashedshipicon", "", 0, 0);
                            if (this.planets[k].deposits[i12].hidden[Level.myRace])
                            {
                                icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                            }
                            icon.tag = new Deposit(Deposit.DepositType.CrashedShip, -1, null, null);
                            ruinIcons[slot % 6] = icon;
                            slot++;
                            continue;
                        }
                        // Excavated ruins and ships use the same pictures as their unexcavated
                        // kinds but are greyed out, so they still take a slot while looking spent.
                        if (this.planets[k].deposits[i12].type == Deposit.DepositType.ExcavatedRuins)
                        {
                            ColouredUIElement icon = new ColouredUIElement("", "ancientruinsicon", "", 0, 0);
                            if (this.planets[k].deposits[i12].hidden[Level.myRace])
                            {
                                icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                            }
                            icon.tag = new Deposit(Deposit.DepositType.ExcavatedRuins, -1, null, null);
                            icon.grayedOut = true;
                            ruinIcons[slot % 6] = icon;
                            slot++;
                        }
                        else if (this.planets[k].deposits[i12].type == Deposit.DepositType.ExcavatedRuins2)
                        {
                            ColouredUIElement icon = new ColouredUIElement("", "ancientruinsicon", "", 0, 0);
                            if (this.planets[k].deposits[i12].hidden[Level.myRace])
                            {
                                icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                            }
                            icon.tag = new Deposit(Deposit.DepositType.ExcavatedRuins2, -1, null, null);
                            icon.grayedOut = true;
                            ruinIcons[slot % 6] = icon;
                            slot++;
                        }
                        else if (this.planets[k].deposits[i12].type == Deposit.DepositType.ExcavatedShip)
                        {
                            ColouredUIElement icon = new ColouredUIElement("", "crashedshipicon", "", 0, 0);
                            if (this.planets[k].deposits[i12].hidden[Level.myRace])
                            {
                                icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                            }
                            icon.tag = new Deposit(Deposit.DepositType.ExcavatedShip, -1, null, null);
                            icon.grayedOut = true;
                            ruinIcons[slot % 6] = icon;
                            slot++;
                        }
                    }
                }
                else
                {
                    // Ungenerated planets list ruins first, then crashed ships, all with the
                    // unknown icon. For example, ruins 2 and crashedship 1 fill slots 0 to 2
                    // tagged AncientRuins, AncientRuins, CrashedShip.
                    int slot = 0;
                    for (int i13 = 0; i13 < this.planets[k].ruins; i13++)
                    {
                        ColouredUIElement icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                        icon.tag = new Deposit(Deposit.DepositType.AncientRuins, -1, null, null);
                        ruinIcons[slot % 6] = icon;
                        slot++;
                    }
                    for (int i14 = 0; i14 < this.planets[k].crashedship; i14++)
                    {
                        ColouredUIElement icon = new ColouredUIElement("", "unknowndepositicon", "", 0, 0);
                        icon.tag = new Deposit(Deposit.DepositType.CrashedShip, -1, null, null);
                        ruinIcons[slot % 6] = icon;
                        slot++;
                    }
                }
                this.planetRuins.Add(ruinIcons);
                // The picture is looked up by the planet's current environment, cast to an int
                // index into the tooltip's planet icon array. The ore and food icons above use
                // environmentTypeOriginal instead.
                ColouredUIElement planetImage = new ColouredUIElement(MainUI.tooltips.tooltip.planetIcons[(int)this.planets[k].environmentType], new Rectangle(0, 0, 0, 0));
                bool fleetAtStar = false;
                // Set when any fleet of Level.myRace is stopped with its startStar at this
                // planet's star. Moving fleets do not count, even if they are at or near the star.
                for (int i15 = 0; i15 < Level.fleets.Count; i15++)
                {
                    if (Level.fleets[i15].owner == Level.myRace && !Level.fleets[i15].moving && Level.fleets[i15].startStar == this.planets[k].parentStar.starNumber)
                    {
                        fleetAtStar = true;
                    }
                }
                // The image is greyed out only when all three hold: the planet is not owned by
                // Level.myRace, the race has no spies installed there, and no stopped fleet of the
                // race is at its star.
                if (this.planets[k].owner != Level.myRace && this.planets[k].spiesInstalled[Level.myRace].Count <= 0 && !fleetAtStar)
                {
                    planetImage.grayedOut = true;
                }
                planetImage.tag = this.planets[k];
                this.planetImages.Add(planetImage);
                // Six button or indicator elements are created for every planet, even when they
                // will stay greyed out. This keeps all the parallel lists the same length.
                this.planetSurvey.Add(new ColouredUIElement("RadialMenus\\Planet Scan Button", 0, 0));
                this.planetSpy.Add(new ColouredUIElement("RadialMenus\\Planet Spy Button", 0, 0));
                this.planetColony.Add(new ColouredUIElement("RadialMenus\\Planet Colonise Button", 0, 0));
                // The ships-in-system and claim indicators start with the same blueprint image.
                // UpdatePlanetDispatchIcons swaps in the claiming race's hex for claimed stars.
                this.planetShipsInSystem.Add(new ColouredUIElement("RadialMenus\\Blueprint Button", 0, 0));
                this.planetClaimIcon.Add(new ColouredUIElement("RadialMenus\\Blueprint Button", 0, 0));
                this.planetSurveyShipInOrbit.Add(new ColouredUIElement("RadialMenus\\Planet Scan Button", 0, 0));
            }
            // The offset is saved before the reorder and restored afterwards, so a refresh leaves
            // the list scrolled where the user had it. A tab click, by contrast, resets the offset
            // to 0.
            int moduleListScrollOffset = this.scrollbar.moduleListScrollOffset;
            // This has to run before the reorder, because the Dispatch ordering counts the buttons
            // that are not greyed out, and this call sets those flags.
            this.UpdatePlanetDispatchIcons();
            // A Name pass runs first so the chosen key is applied to a known starting order. The
            // descending orderings place ties in reverse of their incoming order, so equal values
            // then appear in reverse name order.
            this.ReOrderPlanetList(Predestination.PlanetExploreWindow.PlanetExploreOrdering.Name);
            this.ReOrderPlanetList(this.order);
            // The mask is as wide as eight tabs and sits under the header inside the first
            // colonies menu panel, taking the rest of that panel's height.
            this.modulePanelMask.bounds = new Rectangle(MainUI.coloniesMenu.panels[0].bounds.X, MainUI.coloniesMenu.panels[0].bounds.Y + this.header.bounds.Height, this.dispatchTab.bounds.Width * 8, MainUI.coloniesMenu.panels[0].bounds.Height - this.header.bounds.Height);
            this.scrollbar.moduleListScrollOffset = moduleListScrollOffset;
            this.scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
        }

        /// <summary>
        /// Recomputes, for each listed planet, which dispatch actions Level.myRace can take now and
        /// greys out the buttons for the rest. It changes only flags and the claim image, not the
        /// order, so after a click the rows stay where they are until the next sort.
        /// </summary>
        private void UpdatePlanetDispatchIcons()
        {
            for (int i = 0; i < this.planets.Count; i++)
            {
                // The ship availability checks are reported by Star and GalaxyScreen for the
                // planet's star and Level.myRace. reachable covers whether ships can be sent to
                // the star's position at all.
                bool shipsInOrbit = Star.CheckForShipsInOrbit(this.planets[i].parentStar.starNumber, Level.myRace);
                bool reachable = GalaxyScreen.instance.CanSendShipTo3DCoordinates(this.planets[i].parentStar.StarPosition, Level.myRace);
                bool surveyShipAvailable = Star.CheckForSurveyShipsAvailable(this.planets[i].parentStar.starNumber, Level.myRace);
                bool surveyShipInOrbit = this.planets[i].surveyShipInOrbit != null;
                bool fullyExplored = this.planets[i].explorationPercentage[Level.myRace] >= 1f;
                bool surveyShipSent = Star.SurveyShipAlreadySentToPlanet(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, Level.myRace);
                bool hasColonies = this.planets[i].colonies.Count > 0;
                // A planet whose spiesInstalled array is null counts as under the limit. Otherwise
                // the race's installed spy count must stay below its spyLimit.
                bool underSpyLimit = this.planets[i].spiesInstalled == null || this.planets[i].spiesInstalled[Level.myRace].Count < Level.races[Level.myRace].spyLimit;
                bool colonyShipAvailable = Star.CheckForColonyShipsAvailable(this.planets[i].parentStar.starNumber, Level.myRace);
                bool habitable = Level.races[Level.myRace].environmentsCanPlaceColonyInReal.Contains(this.planets[i].environmentType);
                bool colonyShipSent = Star.ColonyShipAlreadySentToPlanet(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, Level.myRace);
                bool spyPodsSent = Star.SpyPodsAlreadySentToPlanet(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, Level.myRace);
                bool spyShipAvailable = Star.CheckForSpyShipsAvailable(this.planets[i].parentStar.starNumber, Level.myRace);
                // Survey is offered only for a reachable planet that is not fully explored, has no
                // survey ship in orbit and has none already sent, and only while a survey ship is
                // available.
                bool canSurvey = reachable && surveyShipAvailable && !surveyShipInOrbit && !fullyExplored && !surveyShipSent;
                // Spy is offered only for a planet with at least one colony that Level.myRace does
                // not own, with a spy ship available, the spy limit not reached and no spy pods
                // already sent.
                bool canSpy = reachable && underSpyLimit && hasColonies && this.planets[i].owner != Level.myRace && !spyPodsSent && spyShipAvailable;
                // The colony button needs a reachable system, an available colony ship, no
                // existing colonies and no colony ship already sent. It also requires the planet's
                // environment to be listed in environmentsCanPlaceColonyInReal.
                bool canColonise = reachable && colonyShipAvailable && !hasColonies && habitable && !colonyShipSent;
                this.planetSurvey[i].grayedOut = !canSurvey;
                this.planetSpy[i].grayedOut = !canSpy;
                this.planetColony[i].grayedOut = !canColonise;
                this.planetShipsInSystem[i].grayedOut = !shipsInOrbit;
                // The survey-underway indicator shows once a survey ship has been sent or is
                // already in orbit, so it appears as soon as the survey button is used.
                this.planetSurveyShipInOrbit[i].grayedOut = !(surveyShipSent || surveyShipInOrbit);
                // Stars with a negative starClaim count as unclaimed and keep this indicator
                // hidden. Draw skips greyed-out claim icons entirely.
                this.planetClaimIcon[i].grayedOut = true;
                if (this.planets[i].parentStar.starClaim >= 0)
                {
                    this.planetClaimIcon[i].grayedOut = false;
                    // The claim icon's image is replaced with the claiming race's small diplomat
                    // hex, looked up by that race's name in Race.raceImages.
                    this.planetClaimIcon[i].whiteImage = Race.raceImages[Level.races[this.planets[i].parentStar.starClaim].name].smallhexDiplomat.whiteImage;
                }
            }
        }

        /// <summary>
        /// Sorts by building fresh lists one planet at a time, in the current order. Each planet
        /// goes in at a single insertAt index, and that same index is used for all twelve lists so
        /// they stay aligned. Each step scans every planet placed so far, so the work grows with
        /// the square of the planet count. Only the branch matching order changes insertAt, so an
        /// ordering without a branch leaves it at 0.
        /// </summary>
        private void ReOrderPlanetList(PlanetExploreWindow.PlanetExploreOrdering order)
        {
            List<Planet> sortedPlanets = new List<Planet>();
            List<ColouredUIElement> sortedImages = new List<ColouredUIElement>();
            List<List<ColouredUIElement>> sortedOre = new List<List<ColouredUIElement>>();
            List<List<ColouredUIElement>> sortedFood = new List<List<ColouredUIElement>>();
            List<List<ColouredUIElement>> sortedRuins = new List<List<ColouredUIElement>>();
            List<ColouredUIElement> sortedSpecial = new List<ColouredUIElement>();
            List<ColouredUIElement> sortedShipsInSystem = new List<ColouredUIElement>();
            List<ColouredUIElement> sortedSurvey = new List<ColouredUIElement>();
            List<ColouredUIElement> sortedSurveyShipInOrbit = new List<ColouredUIElement>();
            List<ColouredUIElement> sortedSpy = new List<ColouredUIElement>();
            List<ColouredUIElement> sortedClaimIcon = new List<ColouredUIElement>();
            List<ColouredUIElement> sortedColony = new List<ColouredUIElement>();
            for (int i = 0; i < this.planets.Count; i++)
            {
                // insertAt ends up one past the last placed planet for which the branch's test
                // holds, or 0 when none does. The placed list is already ordered, so those matches
                // form a prefix and insertAt is its end.
                int insertAt = 0;
                // Ascending case-insensitive name order. Because equal names also match the <=
                // test, a later planet goes after its equals. For example, with alpha and beta
                // placed, a new Beta gives insertAt 2.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Name)
                {
                    for (int j = 0; j < sortedPlanets.Count; j++)
                    {
                        if (string.Compare(sortedPlanets[j].name.ToLowerInvariant(), this.planets[i].name.ToLowerInvariant()) <= 0)
                        {
                            insertAt = j + 1;
                        }
                    }
                }
                // Descending owner index, so unowned planets with negative owners come last. Ties
                // go before their equals: with owners 3, 2, 2 placed, a new owner 2 matches only
                // index 0, so insertAt is 1.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Owner)
                {
                    for (int k = 0; k < sortedPlanets.Count; k++)
                    {
                        if (sortedPlanets[k].owner > this.planets[i].owner)
                        {
                            insertAt = k + 1;
                        }
                    }
                }
                // Descending mineralRoll. The icon counts shown in the Minerals column can differ
                // from the roll, because gold or crystals can fill slot 0 even when the roll is 0.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Minerals)
                {
                    for (int l = 0; l < sortedPlanets.Count; l++)
                    {
                        if (sortedPlanets[l].mineralRoll > this.planets[i].mineralRoll)
                        {
                            insertAt = l + 1;
                        }
                    }
                }
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Organics)
                {
                    for (int m = 0; m < sortedPlanets.Count; m++)
                    {
                        if (sortedPlanets[m].foodRoll > this.planets[i].foodRoll)
                        {
                            insertAt = m + 1;
                        }
                    }
                }
                // Descending sizeClass, the same value that Draw maps to the words Tiny through
                // Stupid.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Size)
                {
                    for (int n = 0; n < sortedPlanets.Count; n++)
                    {
                        if (sortedPlanets[n].sizeClass > this.planets[i].sizeClass)
                        {
                            insertAt = n + 1;
                        }
                    }
                }
                // Descending count of technology deposits: ruins, crashed ships and their
                // excavated forms. The counts are recomputed for each placed planet compared
                // against.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Technology)
                {
                    for (int j = 0; j < sortedPlanets.Count; j++)
                    {
                        int ownTechCount = 0;
                        int placedTechCount = 0;
                        // The branch is chosen by the incoming planet's generated flag alone. The
                        // same counting method is then applied to the placed planet it is compared
                        // with.
                        if (this.planets[i].generated)
                        {
                            foreach (Deposit current in this.planets[i].deposits)
                            {
                                if (current.type == Deposit.DepositType.AncientRuins || current.type == Deposit.DepositType.CrashedShip || current.type == Deposit.DepositType.ExcavatedRuins || current.type == Deposit.DepositType.ExcavatedRuins2 || current.type == Deposit.DepositType.ExcavatedShip)
                                {
                                    ownTechCount++;
                                }
                            }
                            foreach (Deposit current2 in sortedPlanets[j].deposits)
                            {
                                if (current2.type == Deposit.DepositType.AncientRuins || current2.type == Deposit.DepositType.CrashedShip || current2.type == Deposit.DepositType.ExcavatedRuins || current2.type == Deposit.DepositType.ExcavatedRuins2 || current2.type == Deposit.DepositType.ExcavatedShip)
                                {
                                    placedTechCount++;
                                }
                            }
                        }
                        else
                        {
                            // Ungenerated planets are counted from the plain ruins and crashedship
                            // totals, the same numbers RefreshPlanetList uses for their unknown
                            // icons.
                            ownTechCount = this.planets[i].crashedship + this.planets[i].ruins;
                            placedTechCount = sortedPlanets[j].crashedship + sortedPlanets[j].ruins;
                        }
                        if (ownTechCount < placedTechCount)
                        {
                            insertAt = j + 1;
                        }
                    }
                }
                // The result puts planets with a special first, in their incoming order, and then
                // the planets without one, in reverse incoming order, since each of those goes
                // straight after the last special.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Special)
                {
                    for (int j = 0; j < sortedPlanets.Count; j++)
                    {
                        // sortedSpecial is the special list being built in step with sortedPlanets. A planet goes
                        // after the last already-placed planet that has a special.
                        if (sortedSpecial[j] != null)
                        {
                            insertAt = j + 1;
                        }
                    }
                }
                // Descending number of usable dispatch buttons, from 0 to 3, counted from the
                // grayedOut flags set by UpdatePlanetDispatchIcons.
                if (order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Dispatch)
                {
                    for (int j = 0; j < sortedPlanets.Count; j++)
                    {
                        int placedDispatchCount = 0;
                        int ownDispatchCount = 0;
                        if (!sortedSurvey[j].grayedOut)
                        {
                            placedDispatchCount++;
                        }
                        if (!sortedSpy[j].grayedOut)
                        {
                            placedDispatchCount++;
                        }
                        if (!sortedColony[j].grayedOut)
                        {
                            placedDispatchCount++;
                        }
                        // this.planetSurvey and the other two lists read here are still the
                        // unsorted lists, whose index i lines up with this.planets[i]. The sorted
                        // lists only replace them after the loop.
                        if (!this.planetSurvey[i].grayedOut)
                        {
                            ownDispatchCount++;
                        }
                        if (!this.planetSpy[i].grayedOut)
                        {
                            ownDispatchCount++;
                        }
                        if (!this.planetColony[i].grayedOut)
                        {
                            ownDispatchCount++;
                        }
                        if (placedDispatchCount > ownDispatchCount)
                        {
                            insertAt = j + 1;
                        }
                    }
                }
                // The twelve inserts must stay together and use the same index. Leaving any list
                // out would shift its entries against the others, and clicks and icons would land
                // on the wrong planet.
                sortedImages.Insert(insertAt, this.planetImages[i]);
                sortedOre.Insert(insertAt, this.planetOre[i]);
                sortedFood.Insert(insertAt, this.planetFood[i]);
                sortedRuins.Insert(insertAt, this.planetRuins[i]);
                sortedSpecial.Insert(insertAt, this.planetSpecial[i]);
                sortedSpy.Insert(insertAt, this.planetSpy[i]);
                sortedSurvey.Insert(insertAt, this.planetSurvey[i]);
                sortedColony.Insert(insertAt, this.planetColony[i]);
                sortedPlanets.Insert(insertAt, this.planets[i]);
                sortedShipsInSystem.Insert(insertAt, this.planetShipsInSystem[i]);
                sortedSurveyShipInOrbit.Insert(insertAt, this.planetSurveyShipInOrbit[i]);
                sortedClaimIcon.Insert(insertAt, this.planetClaimIcon[i]);
            }
            // The sorted lists replace the fields only after the loop, so the loop reads the old
            // order throughout.
            this.planetImages = sortedImages;
            this.planetOre = sortedOre;
            this.planetFood = sortedFood;
            this.planetRuins = sortedRuins;
            this.planetSpecial = sortedSpecial;
            this.planetSpy = sortedSpy;
            this.planetSurvey = sortedSurvey;
            this.planetColony = sortedColony;
            this.planets = sortedPlanets;
            this.planetShipsInSystem = sortedShipsInSystem;
            this.planetSurveyShipInOrbit = sortedSurveyShipInOrbit;
            this.planetClaimIcon = sortedClaimIcon;
        }

        /// <summary>
        /// Sizes the window from its background image at the current UI scale, places it, then
        /// starts the opening animation from those bounds.
        /// </summary>
        public void Activate()
        {
            int width = (int)(this.background.whiteImage.Width * Shared.uiScale);
            int height = (int)(this.background.whiteImage.Height * Shared.uiScale);
            // The left edge is 16 scaled pixels right of the research menu, and the top is 20% of
            // the screen height down. At a 1080 pixel screen height that top is 216.
            this.bounds = new Rectangle(MainUI.researchMenu.bounds.Right + (int)(16f * Shared.uiScale), (int)(GameOptions.screenHeight * 0.2f), width, height);
            // originalBounds and finalBounds both equal bounds, so the animation runs with the
            // same start and end rectangle.
            this.originalBounds = this.bounds;
            this.finalBounds = this.bounds;
            base.AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
            this.activated = true;
        }

        /// <summary>
        /// Returns 0 on every early exit: the ship info window is open, a tab was clicked, or the
        /// mouse is outside the row area. Otherwise it returns whatever the base window input
        /// handling returns.
        /// </summary>
        public int HandleInput(bool frommenu)
        {
            bool leftPressed = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool leftHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool released = MouseHandler.IsButtonReleased(MouseButton.LEFT);
            bool rightPressed = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rightHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);
            int mouseX = MouseHandler.GetMouseX();
            int mouseXDelta = MouseHandler.GetMouseXDelta();
            int mouseY = MouseHandler.GetMouseY();
            int mouseYDelta = MouseHandler.GetMouseYDelta();
            int mouseScrollDelta = MouseHandler.GetMouseScrollDelta();
            // While the galaxy screen's ship info window is drawn, this window ignores input
            // unless the call comes from the menu.
            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw && !frommenu)
            {
                return 0;
            }
            if (this.bounds.Contains(mouseX, mouseY) && (leftPressed || leftHeld || rightPressed || rightHeld))
            {
                Shared.interactedWithMenu = true;
            }
            // Hovering anywhere over the window, clicked or not, marks the menu as interacted with
            // for this frame.
            if (this.bounds.Contains(mouseX, mouseY))
            {
                Shared.interactedWithMenu = true;
            }
            // A tab click needs a fresh left press, not a held button. If tabs overlap, the last
            // matching tab sets the order.
            bool tabClicked = false;
            if (this.nameTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Name;
                tabClicked = true;
            }
            if (this.ownerTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Owner;
                tabClicked = true;
            }
            if (this.sizeTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Size;
                tabClicked = true;
            }
            if (this.mineralsTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Minerals;
                tabClicked = true;
            }
            if (this.organicsTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Organics;
                tabClicked = true;
            }
            if (this.technologyTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Technology;
                tabClicked = true;
            }
            if (this.specialTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Special;
                tabClicked = true;
            }
            if (this.dispatchTab.Contains(mouseX, mouseY) && leftPressed)
            {
                this.order = Predestination.PlanetExploreWindow.PlanetExploreOrdering.Dispatch;
                tabClicked = true;
            }
            // A tab click re-sorts, first by name and then by the chosen key, jumps back to the
            // top of the list and consumes the input. The base window handling does not run for
            // that click.
            if (tabClicked)
            {
                Sound.Play("button clicked");
                Shared.interactedWithMenu = true;
                this.ReOrderPlanetList(Predestination.PlanetExploreWindow.PlanetExploreOrdering.Name);
                this.ReOrderPlanetList(this.order);
                this.scrollbar.moduleListScrollOffset = 0;
                return 0;
            }
            // Everything below applies only inside the row area. Rows scrolled out of the mask
            // keep their last drawn bounds, so this check stops clicks on them.
            if (!this.modulePanelMask.Contains(mouseX, mouseY))
            {
                return 0;
            }
            // This is the milliseconds part of the frame's elapsed game time. HandleTooltips
            // subtracts it from tooltipTimer.
            int elapsedGameTime = Shared.time.ElapsedGameTime.Milliseconds;
            this.HandleTooltips(mouseX, mouseY, leftPressed, elapsedGameTime);
            // Row elements use the bounds Draw gave them on the last frame, so input hit tests
            // match what was last drawn on screen.
            for (int i = 0; i < this.planets.Count; i++)
            {
                // This opens the star only while the galaxy screen is active. The indicator's
                // bounds are set only when Draw shows it, and it is shown only for stars with
                // ships of the race in orbit.
                if (this.planetShipsInSystem[i].Contains(mouseX, mouseY) && leftPressed && GalaxyScreen.instance.IsActive)
                {
                    GalaxyScreen.instance.systemWindow.SetStar(this.planets[i].parentStar.starNumber);
                    Sound.Play("button clicked");
                }
                // Clicking a planet opens its planet screen only if Star.CanOpenPlanet allows it
                // for Level.myRace. It then closes the colonies menu this window belongs to.
                if (this.planetImages[i].Contains(mouseX, mouseY) && leftPressed)
                {
                    if (Star.CanOpenPlanet(this.planets[i], Level.myRace))
                    {
                        Sound.Play("button clicked");
                        Shared.interactedWithMenu = true;
                        Shared.SwitchToPlanetScreen(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, false);
                        MainUI.coloniesMenu.Close();
                    }
                }
                // Greyed-out buttons are skipped here, so the checks made in
                // UpdatePlanetDispatchIcons also decide which clicks send ships.
                if (this.planetSurvey[i].Contains(mouseX, mouseY) && leftPressed && !this.planetSurvey[i].grayedOut)
                {
                    Sound.Play("button clicked");
                    Shared.interactedWithMenu = true;
                    GalaxyScreen.instance.SendSurveyShipToPlanet(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, Level.myRace);
                    // The states are recomputed right after sending, so the button can grey out at
                    // once, for example because a survey ship has now been sent.
                    this.UpdatePlanetDispatchIcons();
                }
                if (this.planetSpy[i].Contains(mouseX, mouseY) && leftPressed && !this.planetSpy[i].grayedOut)
                {
                    Sound.Play("button clicked");
                    Shared.interactedWithMenu = true;
                    GalaxyScreen.instance.SendSpyToPlanet(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, Level.myRace);
                    this.UpdatePlanetDispatchIcons();
                }
                if (this.planetColony[i].Contains(mouseX, mouseY) && leftPressed && !this.planetColony[i].grayedOut)
                {
                    Sound.Play("button clicked");
                    Shared.interactedWithMenu = true;
                    GalaxyScreen.instance.SendColonyShip(this.planets[i].parentStar.starNumber, this.planets[i].planetNumber, Level.myRace, null);
                    this.UpdatePlanetDispatchIcons();
                }
            }
            // Passes the collected mouse state to the base window handling, for example for
            // dragging the window.
            return base.HandleInput(leftPressed, released, rightPressed, rightHeld, leftHeld, mouseX, mouseY, mouseXDelta, mouseYDelta);
        }

        /// <summary>
        /// Finds the element under the mouse and opens its tooltip after a delay. tooltipTimer
        /// counts down while the same element stays hovered. When it reaches zero or below,
        /// openTooltip is true for that call only, and later calls leave the open tooltip alone.
        /// Moving to another element, or to none, closes the tooltip and restarts the delay.
        /// </summary>
        private void HandleTooltips(int x, int y, bool click, int elapsed)
        {
            bool openTooltip = false;
            // For example, if GameOptions.timerTooltipTimer were 500 and every frame took 16 ms,
            // the tooltip would open on the 32nd frame over the same element, when the timer drops
            // from 4 to -12.
            if (this.tooltipOver != null && this.tooltipTimer > 0)
            {
                this.tooltipTimer -= elapsed;
                if (this.tooltipTimer <= 0)
                {
                    openTooltip = true;
                }
            }
            // The hovered element is searched again from null on every call. The result is
            // compared with this previous value at the end to decide whether to restart the delay.
            ColouredUIElement previousOver = this.tooltipOver;
            this.tooltipOver = null;
            // Each later loop overwrites tooltipOver when it finds a match, so if elements overlap
            // the last category checked wins: ruins beat food, food beats ore, and so on back to
            // the planet image.
            for (int i = 0; i < this.planetImages.Count; i++)
            {
                if (this.planetImages[i].Contains(x, y))
                {
                    this.tooltipOver = this.planetImages[i];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.GalaxyTooltipPlanet, "", "", "", this.planetImages[i].tag, this.planetImages[i].bounds, false);
                    }
                }
            }
            for (int j = 0; j < this.planetSpecial.Count; j++)
            {
                if (this.planetSpecial[j] != null && this.planetSpecial[j].Contains(x, y))
                {
                    this.tooltipOver = this.planetSpecial[j];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipDeposit, "", "", "", this.planetSpecial[j].tag, this.planetSpecial[j].bounds, true);
                    }
                }
            }
            for (int k = 0; k < this.planetSurvey.Count; k++)
            {
                if (this.planetSurvey[k] != null && this.planetSurvey[k].Contains(x, y))
                {
                    this.tooltipOver = this.planetSurvey[k];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.TextIcon, "Survey Planet", "Send the nearest Survey Ship to scan this planet from orbit.", "", this.planetSurvey[k].whiteImage, this.planetSurvey[k].bounds, true);
                    }
                }
            }
            for (int l = 0; l < this.planetShipsInSystem.Count; l++)
            {
                if (this.planetShipsInSystem[l] != null && this.planetShipsInSystem[l].Contains(x, y))
                {
                    this.tooltipOver = this.planetShipsInSystem[l];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.TextIcon, "Ships in System", "You have ships in this system and can view this planet in the Planet Screen.", "", this.planetShipsInSystem[l].whiteImage, this.planetShipsInSystem[l].bounds, true);
                    }
                }
            }
            for (int i2 = 0; i2 < this.planetSurveyShipInOrbit.Count; i2++)
            {
                if (this.planetSurveyShipInOrbit[i2] != null && this.planetSurveyShipInOrbit[i2].Contains(x, y))
                {
                    this.tooltipOver = this.planetSurveyShipInOrbit[i2];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.TextIcon, "Survey Underway", "An orbital survey of this planet is currently underway.", "", this.planetSurveyShipInOrbit[i2].whiteImage, this.planetSurveyShipInOrbit[i2].bounds, true);
                    }
                }
            }
            // Claim indicators count as hovered even when greyed out, but their tooltip needs a
            // claimed star to have a race name to show.
            for (int i3 = 0; i3 < this.planetClaimIcon.Count; i3++)
            {
                if (this.planetClaimIcon[i3] != null && this.planetClaimIcon[i3].Contains(x, y))
                {
                    this.tooltipOver = this.planetClaimIcon[i3];
                    if (this.planets[i3].parentStar.starClaim >= 0)
                    {
                        string properName = Level.races[this.planets[i3].parentStar.starClaim].properName;
                        if (openTooltip)
                        {
                            MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.TextIcon, "System Claimed", "This planet is in a star system claimed by " + properName + ".", "", this.planetClaimIcon[i3].whiteImage, this.planetClaimIcon[i3].bounds, true);
                        }
                    }
                }
            }
            for (int i4 = 0; i4 < this.planetSpy.Count; i4++)
            {
                if (this.planetSpy[i4] != null && this.planetSpy[i4].Contains(x, y))
                {
                    this.tooltipOver = this.planetSpy[i4];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.TextIcon, "Infiltrate Planet", "Send the nearest ship with a Spy Module to install a spy on the planet.", "", this.planetSpy[i4].whiteImage, this.planetSpy[i4].bounds, true);
                    }
                }
            }
            for (int i5 = 0; i5 < this.planetColony.Count; i5++)
            {
                if (this.planetColony[i5] != null && this.planetColony[i5].Contains(x, y))
                {
                    this.tooltipOver = this.planetColony[i5];
                    if (openTooltip)
                    {
                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.TextIcon, "Colonise Planet", "Send the nearest Colony Ship to colonise this planet.", "", this.planetColony[i5].whiteImage, this.planetColony[i5].bounds, true);
                    }
                }
            }
            // The deposit lists contain null for empty slots, so each slot is null-checked before
            // its hit test. Deposit tooltips receive the Deposit tag, not the icon.
            for (int i6 = 0; i6 < this.planetOre.Count; i6++)
            {
                if (this.planetOre[i6] != null)
                {
                    for (int i7 = 0; i7 < this.planetOre[i6].Count; i7++)
                    {
                        if (this.planetOre[i6][i7] != null && this.planetOre[i6][i7].Contains(x, y))
                        {
                            this.tooltipOver = this.planetOre[i6][i7];
                            if (openTooltip)
                            {
                                MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipDeposit, "", "", "", this.planetOre[i6][i7].tag, this.planetOre[i6][i7].bounds, true);
                            }
                        }
                    }
                }
            }
            for (int i8 = 0; i8 < this.planetFood.Count; i8++)
            {
                if (this.planetFood[i8] != null)
                {
                    for (int i9 = 0; i9 < this.planetFood[i8].Count; i9++)
                    {
                        if (this.planetFood[i8][i9] != null && this.planetFood[i8][i9].Contains(x, y))
                        {
                            this.tooltipOver = this.planetFood[i8][i9];
                            if (openTooltip)
                            {
                                MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipDeposit, "", "", "", this.planetFood[i8][i9].tag, this.planetFood[i8][i9].bounds, true);
                            }
                        }
                    }
                }
            }
            for (int i10 = 0; i10 < this.planetRuins.Count; i10++)
            {
                if (this.planetRuins[i10] != null)
                {
                    for (int i11 = 0; i11 < this.planetRuins[i10].Count; i11++)
                    {
                        if (this.planetRuins[i10][i11] != null && this.planetRuins[i10][i11].Contains(x, y))
                        {
                            this.tooltipOver = this.planetRuins[i10][i11];
                            if (openTooltip)
                            {
                                MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipDeposit, "", "", "", this.planetRuins[i10][i11].tag, this.planetRuins[i10][i11].bounds, true);
                            }
                        }
                    }
                }
            }
            // A hand cursor shows whenever any row element is under the mouse, clickable or not.
            if (this.tooltipOver != null)
            {
                Game1.cursor = Microsoft.Xna.Framework.Input.MouseCursor.Hand;
            }
            // When nothing is hovered, or the hovered element changed, any open tooltip closes and
            // the delay restarts. An unchanged hover leaves both the tooltip and the timer alone.
            if (this.tooltipOver == null || this.tooltipOver != previousOver)
            {
                if (MainUI.tooltips.opened)
                {
                    MainUI.tooltips.ForceClose();
                }
                this.tooltipTimer = GameOptions.timerTooltipTimer;
            }
        }

        /// <summary>
        /// Starts the closing animation from the current bounds and sets closing. Reactivate clears
        /// the flag again.
        /// </summary>
        public override void Close(int frames)
        {
            base.AnimateUsingExistingBounds(frames);
            base.closing = true;
        }

        public override void Animate()
        {
            base.Animate();
        }

        /// <summary>
        /// Draws the window with every colour faded by alphap. When justStencillableParts is true,
        /// it draws only the base window. The method ends its caller's sprite batch and begins new
        /// ones, so a batch must already be open on entry, and one is left open on return.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts, float alphap)
        {
            if (justStencillableParts)
            {
                base.Draw(white, uiColour);
                return;
            }
            // Multiplying only the alpha channel by alphap fades the colours out with the window
            // while keeping their RGB values.
            Color fadedWhite = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, alphap));
            Color fadedUiColour = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, alphap));
            // Grey used for the "NONE" placeholder text. Its alpha also scales with alphap.
            Color dimWhite = new Color(0.7f, 0.7f, 0.7f, 0.7f * alphap);
            fadedUiColour = fadedWhite;
            base.Draw(fadedWhite, fadedUiColour);
            // unit is the base layout unit, 10 scaled pixels. Most row sizes are multiples of it.
            int unit = (int)(10f * Shared.uiScale);
            // Recomputed every frame so the mask follows the colonies menu panel if that panel
            // moves or resizes.
            this.modulePanelMask.bounds = new Rectangle(MainUI.coloniesMenu.panels[0].bounds.X, MainUI.coloniesMenu.panels[0].bounds.Y + this.header.bounds.Height, this.dispatchTab.bounds.Width * 8, MainUI.coloniesMenu.panels[0].bounds.Height - this.header.bounds.Height);
            // Each tab sits directly above the mask, its bottom edge on the mask's top, shifted
            // right by its index times the tab width. For example, 100 pixel tabs put Technology
            // at Left + 500.
            this.nameTab.Move(this.modulePanelMask.bounds.Left + 0, this.modulePanelMask.bounds.Y - this.nameTab.bounds.Height);
            this.ownerTab.Move(this.modulePanelMask.bounds.Left + this.ownerTab.bounds.Width, this.modulePanelMask.bounds.Y - this.ownerTab.bounds.Height);
            this.sizeTab.Move(this.modulePanelMask.bounds.Left + this.sizeTab.bounds.Width * 2, this.modulePanelMask.bounds.Y - this.sizeTab.bounds.Height);
            this.mineralsTab.Move(this.modulePanelMask.bounds.Left + this.mineralsTab.bounds.Width * 3, this.modulePanelMask.bounds.Y - this.mineralsTab.bounds.Height);
            this.organicsTab.Move(this.modulePanelMask.bounds.Left + this.organicsTab.bounds.Width * 4, this.modulePanelMask.bounds.Y - this.organicsTab.bounds.Height);
            this.technologyTab.Move(this.modulePanelMask.bounds.Left + this.technologyTab.bounds.Width * 5, this.modulePanelMask.bounds.Y - this.technologyTab.bounds.Height);
            this.specialTab.Move(this.modulePanelMask.bounds.Left + this.specialTab.bounds.Width * 6, this.modulePanelMask.bounds.Y - this.specialTab.bounds.Height);
            this.dispatchTab.Move(this.modulePanelMask.bounds.Left + this.dispatchTab.bounds.Width * 7, this.modulePanelMask.bounds.Y - this.dispatchTab.bounds.Height);
            // The tab labels are reapplied on every frame with the faded colour, so the label
            // alpha follows alphap.
            this.dispatchTab.AddText(11f, true, "Dispatch", fadedWhite, fadedWhite, true);
            this.mineralsTab.AddText(11f, true, "Minerals", fadedWhite, fadedWhite, true);
            this.nameTab.AddText(11f, true, "Name", fadedWhite, fadedWhite, true);
            this.organicsTab.AddText(11f, true, "Organics", fadedWhite, fadedWhite, true);
            this.ownerTab.AddText(11f, true, "Owner", fadedWhite, fadedWhite, true);
            this.sizeTab.AddText(11f, true, "Size", fadedWhite, fadedWhite, true);
            this.specialTab.AddText(11f, true, "Special", fadedWhite, fadedWhite, true);
            this.technologyTab.AddText(11f, true, "Technology", fadedWhite, fadedWhite, true);
            this.dispatchTab.Draw(fadedWhite, fadedWhite, 0);
            this.mineralsTab.Draw(fadedWhite, fadedWhite, 0);
            this.nameTab.Draw(fadedWhite, fadedWhite, 0);
            this.organicsTab.Draw(fadedWhite, fadedWhite, 0);
            this.ownerTab.Draw(fadedWhite, fadedWhite, 0);
            this.sizeTab.Draw(fadedWhite, fadedWhite, 0);
            this.specialTab.Draw(fadedWhite, fadedWhite, 0);
            this.technologyTab.Draw(fadedWhite, fadedWhite, 0);
            // The stencil is cleared, and the mask shape is drawn into it on its own. The next
            // batch then draws only where the mask was drawn, which clips the rows to the panel.
            SpriteBatchXNA.End();
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            // For example, on a 1080 pixel screen the mask image is used while the mask is shorter
            // than 648 pixels, and squareBackground is used from there up.
            if (this.modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
            {
                SpriteBatchXNA.Draw(this.modulePanelMask.whiteImage, this.modulePanelMask.bounds, fadedWhite);
            }
            else
            {
                SpriteBatchXNA.Draw(this.squareBackground, this.modulePanelMask.bounds, fadedWhite);
            }
            SpriteBatchXNA.End();
            // Everything drawn from here until this batch ends, including the row contents, is
            // limited to the stencil area set just above.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
            if (this.modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
            {
                this.modulePanelMask.Draw(fadedWhite, fadedUiColour, 0);
            }
            else
            {
                SpriteBatchXNA.Draw(this.squareBackground, this.modulePanelMask.bounds, fadedWhite);
            }
            // The tabs are drawn once more inside the stencil pass, after the panel background,
            // which would otherwise cover the parts of them that fall inside the mask area.
            this.dispatchTab.Draw(fadedWhite, fadedWhite, 0);
            this.mineralsTab.Draw(fadedWhite, fadedWhite, 0);
            this.nameTab.Draw(fadedWhite, fadedWhite, 0);
            this.organicsTab.Draw(fadedWhite, fadedWhite, 0);
            this.ownerTab.Draw(fadedWhite, fadedWhite, 0);
            this.sizeTab.Draw(fadedWhite, fadedWhite, 0);
            this.specialTab.Draw(fadedWhite, fadedWhite, 0);
            this.technologyTab.Draw(fadedWhite, fadedWhite, 0);
            // Side of one deposit icon: 38 pixels at a UI scale of 1. The owner hex and special
            // icon are twice this size.
            int iconSize = (int)(Shared.uiScale * 38f);
            // The lists are built on demand the first time a full draw finds them missing.
            if (this.planets == null)
            {
                this.RefreshPlanetList();
            }
            // Rows are laid out and drawn only once Activate has run. Until then, only the frame,
            // tabs and panel are drawn.
            if (this.activated)
            {
                int x = this.modulePanelMask.bounds.X;
                // The first row starts two units below the mask top and moves up by the scroll
                // offset, so rows scrolled above the mask fall outside the stencil and are
                // clipped.
                int rowY = this.modulePanelMask.bounds.Y + unit * 2 - this.scrollbar.moduleListScrollOffset;
                ColouredUIElement.ResetScrollbar();
                for (int i = 0; i < this.planets.Count; i++)
                {
                    this.planetImages[i].mouseoverOnActivated = true;
                    this.planetImages[i].activated = false;
                    this.planetImages[i].grayedOut = false;
                    this.planetImages[i].bounds = new Rectangle(x + unit - unit / 2, rowY - unit / 2, unit * 10 + unit / 1, unit * 10 + unit / 1);
                    Rectangle bounds = this.planetImages[i].bounds;
                    // The halo tint comes from SunRenderer for the planet's star and planet
                    // number. For owned planets the alpha pulses between 0.25 and 0.75 with
                    // Shared.pulse, times alphap.
                    Color planetColour = new Color(new Vector4(SunRenderer.GetPlanetColour(this.planets[i].parentStar, this.planets[i].planetNumber), 1f * alphap));
                    if (this.planets[i].owner >= 0)
                    {
                        planetColour = new Color(new Vector4(SunRenderer.GetPlanetColour(this.planets[i].parentStar, this.planets[i].planetNumber), (0.25f + 0.5f * Shared.pulse) * alphap));
                    }
                    int haloSize = unit;
                    // The halo doubles in size under the mouse only when a click could open the
                    // planet: ships in orbit, a survey under way, or ownership by Level.myRace.
                    if (bounds.Contains(MouseHandler.x, MouseHandler.y) && (!this.planetShipsInSystem[i].grayedOut || !this.planetSurveyShipInOrbit[i].grayedOut || this.planets[i].owner == Level.myRace))
                    {
                        haloSize = unit * 2;
                    }
                    // For example, with unit 10 the image takes 100 by 100 pixels at x + 10. The
                    // normal halo is 110 square at x + 5, rowY - 5; under the hover condition it
                    // is 120 square at x, rowY - 10.
                    bounds = new Rectangle(x + unit - haloSize / 2, rowY - haloSize / 2, unit * 10 + haloSize, unit * 10 + haloSize);
                    SpriteBatchXNA.Draw(this.planetIconFuzzy, bounds, planetColour);
                    planetColour = new Color(0f, 0f, 0f, alphap);
                    // The black inner layer adds only half the halo size, so a ring of the tinted
                    // halo shows around the planet.
                    bounds = new Rectangle(x + unit - haloSize / 4, rowY - haloSize / 4, unit * 10 + haloSize / 2, unit * 10 + haloSize / 2);
                    SpriteBatchXNA.Draw(this.planetIconFuzzy, bounds, planetColour);
                    planetColour = new Color(0.3f, 0.3f, 0.3f, alphap);
                    // These final image bounds are the ones HandleInput and HandleTooltips test
                    // against, which is why they are set after the halo work.
                    this.planetImages[i].bounds = new Rectangle(x + unit, rowY, unit * 10, unit * 10);
                    // The whole planet is drawn first in dark grey. The explored part is drawn
                    // again in full colour over it.
                    this.planetImages[i].Draw(planetColour, planetColour, 0);
                    // The explored share is drawn from the bottom up. With explored 0.4 and a 100
                    // pixel image, the colour part is the bottom 40 pixels starting 60 down, and
                    // the source rectangle takes the bottom 40% of the texture to match.
                    float explored = this.planets[i].explorationPercentage[Level.myRace];
                    int height = (int)(explored * this.planetImages[i].bounds.Height);
                    int y = (int)((1f - explored) * this.planetImages[i].bounds.Height);
                    Rectangle destinationRectangle = new Rectangle(this.planetImages[i].bounds.Left, this.planetImages[i].bounds.Y + y, this.planetImages[i].bounds.Width, height);
                    int height2 = (int)(explored * this.planetImages[i].whiteImage.Height);
                    int y2 = (int)((1f - explored) * this.planetImages[i].whiteImage.Height);
                    Rectangle value = new Rectangle(0, y2, this.planetImages[i].whiteImage.Width, height2);
                    SpriteBatchXNA.Draw(this.planetImages[i].whiteImage, destinationRectangle, new Rectangle?(value), fadedWhite);
                    // Partly explored planets get a line at the explored edge and a rounded
                    // percentage label. For example, 0.456 shows 46%. A fully explored planet
                    // shows neither.
                    if (explored > 0f && explored < 1f)
                    {
                        SpriteBatchXNA.DrawLineWithGraphic(new Vector2(destinationRectangle.X - unit, destinationRectangle.Y), new Vector2(destinationRectangle.Right + unit, destinationRectangle.Y), new Color(1f, 1f, 1f, 1f), 2, this.softLine);
                        SpriteBatchXNA.DrawLineWithGraphic(new Vector2(destinationRectangle.X - unit, destinationRectangle.Y), new Vector2(destinationRectangle.Right + unit, destinationRectangle.Y), new Color(1f, 1f, 1f, 1f), 2, this.softLine);
                        Shared.DrawTextInBox(11f, true, string.Concat((int)Math.Round((double)(explored * 100f))) + "%", this.planetImages[i].bounds, Color.White, Shared.CentreAxis.bothAxes, true);
                    }
                    else if (explored == 0f)
                    {
                        // An unexplored planet shows a large question mark instead of a
                        // percentage.
                        Shared.DrawTextInBox(24f, true, "?", this.planetImages[i].bounds, new Color(1f, 1f, 1f, alphap), Shared.CentreAxis.bothAxes, true);
                    }
                    // The name sits in the lower half of the image, starting one unit below its
                    // centre.
                    Shared.DrawTextInBox(10f, true, this.planets[i].name, new Rectangle(this.planetImages[i].bounds.X, this.planetImages[i].bounds.Center.Y + unit, this.planetImages[i].bounds.Width, this.planetImages[i].bounds.Height / 2), fadedWhite, Shared.CentreAxis.bothAxes, true);
                    // The three status indicators sit at half image size along the right edge of
                    // the planet image: ships near the top, survey at the centre, claim near the
                    // bottom. Hidden ones keep their old bounds.
                    if (!this.planetShipsInSystem[i].grayedOut)
                    {
                        int width2 = (int)(this.planetShipsInSystem[i].whiteImage.Width * 0.5f * Shared.uiScale);
                        int height3 = (int)(this.planetShipsInSystem[i].whiteImage.Height * 0.5f * Shared.uiScale);
                        this.planetShipsInSystem[i].bounds = new Rectangle(this.planetImages[i].bounds.Right, this.planetImages[i].bounds.Top + height3 / 4, width2, height3);
                        this.planetShipsInSystem[i].Draw(alphap, 0);
                    }
                    if (!this.planetSurveyShipInOrbit[i].grayedOut)
                    {
                        int width3 = (int)(this.planetSurveyShipInOrbit[i].whiteImage.Width * 0.5f * Shared.uiScale);
                        int height4 = (int)(this.planetSurveyShipInOrbit[i].whiteImage.Height * 0.5f * Shared.uiScale);
                        this.planetSurveyShipInOrbit[i].bounds = new Rectangle(this.planetImages[i].bounds.Right, this.planetImages[i].bounds.Center.Y, width3, height4);
                        this.planetSurveyShipInOrbit[i].Draw(alphap, 0);
                    }
                    if (!this.planetClaimIcon[i].grayedOut)
                    {
                        int width4 = (int)(this.planetClaimIcon[i].whiteImage.Width * 0.5f * Shared.uiScale);
                        int height5 = (int)(this.planetClaimIcon[i].whiteImage.Height * 0.5f * Shared.uiScale);
                        this.planetClaimIcon[i].bounds = new Rectangle(this.planetImages[i].bounds.Right, this.planetImages[i].bounds.Bottom - height5 - height5 / 4, width4, height5);
                        this.planetClaimIcon[i].Draw(alphap, 0);
                    }
                    // The owner, size, special and dispatch cells take their x and width from
                    // their tabs and their height from the planet image, so the columns follow the
                    // tab positions.
                    Rectangle ownerCell = new Rectangle(this.ownerTab.bounds.X, rowY, this.ownerTab.bounds.Width, this.planetImages[i].bounds.Height);
                    if (this.planets[i].owner < 0)
                    {
                        Shared.DrawTextInBox(14f, true, "NONE", ownerCell, dimWhite, Shared.CentreAxis.bothAxes, true);
                    }
                    else
                    {
                        // The hex keeps the texture's aspect ratio at twice iconSize in height.
                        // For example, a 200 by 100 texture at 76 pixels high gives a width of
                        // 152.
                        float hexAspect = Race.raceImages[Level.races[this.planets[i].owner].name].diplomacyHex.Width / (float)Race.raceImages[Level.races[this.planets[i].owner].name].diplomacyHex.Height;
                        int hexHeight = iconSize * 2;
                        int hexWidth = (int)(hexHeight * hexAspect);
                        // The owner colour is mixed half toward white. It is used only while the
                        // mouse is over the hex; otherwise the hex is drawn in plain faded white.
                        Color ownerColour = new Color((Level.races[this.planets[i].owner].colour.ToVector4() * 0.5f + new Vector4(0.5f, 0.5f, 0.5f, 0.5f)) * new Vector4(1f, 1f, 1f, alphap));
                        Rectangle ownerHex = new Rectangle(ownerCell.Center.X - hexWidth / 2, ownerCell.Center.Y - hexHeight / 2, hexWidth, hexHeight);
                        if (!ownerHex.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            ownerColour = fadedWhite;
                        }
                        SpriteBatchXNA.Draw(Race.raceImages[Level.races[this.planets[i].owner].name].diplomacyHex, ownerHex, ownerColour);
                    }
                    // sizeClass 1 to 7 maps to a word. Any other value keeps the label "Broken".
                    string text = "Broken";
                    if (this.planets[i].sizeClass == 1)
                    {
                        text = "Tiny";
                    }
                    if (this.planets[i].sizeClass == 2)
                    {
                        text = "Small";
                    }
                    if (this.planets[i].sizeClass == 3)
                    {
                        text = "Medium";
                    }
                    if (this.planets[i].sizeClass == 4)
                    {
                        text = "Large";
                    }
                    if (this.planets[i].sizeClass == 5)
                    {
                        text = "Huge";
                    }
                    if (this.planets[i].sizeClass == 6)
                    {
                        text = "Colossal";
                    }
                    if (this.planets[i].sizeClass == 7)
                    {
                        text = "Stupid";
                    }
                    Shared.DrawTextInBox(14f, true, text ?? "", new Rectangle(this.sizeTab.bounds.X, rowY, this.sizeTab.bounds.Width, this.planetImages[i].bounds.Height), fadedWhite, Shared.CentreAxis.bothAxes, true);
                    for (int j = 0; j < this.planetOre[i].Count; j++)
                    {
                        // Six slots laid out three across and two down, each iconSize square with a
                        // quarter-unit gap. Slot j sits in column j % 3 and row j / 3.
                        Rectangle slotBounds = new Rectangle(this.mineralsTab.bounds.X + unit / 2 + j % 3 * (iconSize + unit / 4), rowY + unit + j / 3 * (iconSize + unit / 4), iconSize, iconSize);
                        // With unit 10 and iconSize 38, the gap is 10/4 = 2, so slot 4 (column 1,
                        // row 1) lands at mineralsTab.X + 5 + 40 and rowY + 10 + 40.
                        if (this.planetOre[i][j] == null)
                        {
                            // Empty slots still show a greyed tinyButton backdrop, so every planet
                            // shows all six slot positions.
                            this.tinyButton.bounds = slotBounds;
                            this.tinyButton.grayedOut = true;
                            this.tinyButton.Draw(fadedWhite, fadedWhite, 0);
                        }
                        else
                        {
                            // Filled slots draw the backdrop without grey and then the icon on
                            // top. Setting the icon's bounds here is what makes its tooltip hit
                            // test work.
                            this.tinyButton.bounds = slotBounds;
                            this.tinyButton.grayedOut = false;
                            this.tinyButton.Draw(fadedWhite, fadedWhite, 0);
                            this.planetOre[i][j].bounds = slotBounds;
                            this.planetOre[i][j].Draw(fadedWhite, fadedWhite, 0);
                        }
                    }
                    // Organic deposits use the same 3 by 2 slot grid, placed under the Organics
                    // tab.
                    for (int k = 0; k < this.planetFood[i].Count; k++)
                    {
                        Rectangle slotBounds = new Rectangle(this.organicsTab.bounds.X + unit / 2 + k % 3 * (iconSize + unit / 4), rowY + unit + k / 3 * (iconSize + unit / 4), iconSize, iconSize);
                        if (this.planetFood[i][k] == null)
                        {
                            this.tinyButton.bounds = slotBounds;
                            this.tinyButton.grayedOut = true;
                            this.tinyButton.Draw(fadedWhite, fadedWhite, 0);
                        }
                        else
                        {
                            this.tinyButton.bounds = slotBounds;
                            this.tinyButton.grayedOut = false;
                            this.tinyButton.Draw(fadedWhite, fadedWhite, 0);
                            this.planetFood[i][k].bounds = slotBounds;
                            this.planetFood[i][k].Draw(fadedWhite, fadedWhite, 0);
                        }
                    }
                    // Technology deposits use the same slot grid under the Technology tab,
                    // including greyed excavated icons.
                    for (int l = 0; l < this.planetRuins[i].Count; l++)
                    {
                        Rectangle slotBounds = new Rectangle(this.technologyTab.bounds.X + unit / 2 + l % 3 * (iconSize + unit / 4), rowY + unit + l / 3 * (iconSize + unit / 4), iconSize, iconSize);
                        if (this.planetRuins[i][l] == null)
                        {
                            this.tinyButton.bounds = slotBounds;
                            this.tinyButton.grayedOut = true;
                            this.tinyButton.Draw(fadedWhite, fadedWhite, 0);
                        }
                        else
                        {
                            this.tinyButton.bounds = slotBounds;
                            this.tinyButton.grayedOut = false;
                            this.tinyButton.Draw(fadedWhite, fadedWhite, 0);
                            this.planetRuins[i][l].bounds = slotBounds;
                            this.planetRuins[i][l].Draw(fadedWhite, fadedWhite, 0);
                        }
                    }
                    Rectangle specialCell = new Rectangle(this.specialTab.bounds.X, rowY, this.specialTab.bounds.Width, this.planetImages[i].bounds.Height);
                    // The special icon is centred in its cell at twice iconSize. Without a
                    // special, "NONE" appears only for unowned planets, and an owned planet's cell
                    // stays empty.
                    if (this.planetSpecial[i] != null)
                    {
                        int specialSize = iconSize * 2;
                        this.planetSpecial[i].bounds = new Rectangle(specialCell.Center.X - specialSize / 2, specialCell.Center.Y - specialSize / 2, specialSize, specialSize);
                        this.planetSpecial[i].Draw(fadedWhite, fadedWhite, 0);
                    }
                    else if (this.planets[i].owner < 0)
                    {
                        Shared.DrawTextInBox(14f, true, "NONE", specialCell, dimWhite, Shared.CentreAxis.bothAxes, true);
                    }
                    // The buttons are placed around the cell centre: survey ends at the centre,
                    // spy starts at the centre, and colony is centred horizontally with its bottom
                    // at the centre. Each uses its own current size.
                    Rectangle dispatchCell = new Rectangle(this.dispatchTab.bounds.X, rowY, this.dispatchTab.bounds.Width, this.planetImages[i].bounds.Height);
                    this.planetSpy[i].bounds = new Rectangle(dispatchCell.Center.X, dispatchCell.Center.Y - this.planetSpy[i].bounds.Height / 4, this.planetSpy[i].bounds.Width, this.planetSpy[i].bounds.Height);
                    this.planetSurvey[i].bounds = new Rectangle(dispatchCell.Center.X - this.planetSurvey[i].bounds.Width, dispatchCell.Center.Y - this.planetSurvey[i].bounds.Height / 4, this.planetSurvey[i].bounds.Width, this.planetSurvey[i].bounds.Height);
                    this.planetColony[i].bounds = new Rectangle(dispatchCell.Center.X - this.planetColony[i].bounds.Width / 2, dispatchCell.Center.Y - this.planetColony[i].bounds.Height, this.planetColony[i].bounds.Width, this.planetColony[i].bounds.Height);
                    this.planetSpy[i].Draw(fadedWhite, fadedWhite, 0);
                    this.planetSurvey[i].Draw(fadedWhite, fadedWhite, 0);
                    this.planetColony[i].Draw(fadedWhite, fadedWhite, 0);
                    // Rows are 120 scaled pixels apart. For example, at scale 1 the fifth row
                    // starts 480 pixels below the first.
                    rowY += (int)(Shared.uiScale * 120f);
                }
                // The tab for the current order is drawn additively in the UI blue. This batch no
                // longer uses the stencil, so the highlight is not clipped.
                SpriteBatchXNA.End();
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);
                Color tabHighlight = new Color(Shared.blue.ToVector4() * new Vector4(1f, 1f, 1f, alphap));
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Dispatch)
                {
                    this.dispatchTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Minerals)
                {
                    this.mineralsTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Name)
                {
                    this.nameTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Organics)
                {
                    this.organicsTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Owner)
                {
                    this.ownerTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Size)
                {
                    this.sizeTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Special)
                {
                    this.specialTab.Draw(tabHighlight, tabHighlight, 0);
                }
                if (this.order == Predestination.PlanetExploreWindow.PlanetExploreOrdering.Technology)
                {
                    this.technologyTab.Draw(tabHighlight, tabHighlight, 0);
                }
                SpriteBatchXNA.End();
                // The scrollbar and all tabs are drawn last with alpha blending, over the
                // highlight. This batch stays open for the caller.
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                this.scrollbar.Draw(white);
                this.dispatchTab.Draw(fadedWhite, fadedWhite, 0);
                this.mineralsTab.Draw(fadedWhite, fadedWhite, 0);
                this.nameTab.Draw(fadedWhite, fadedWhite, 0);
                this.organicsTab.Draw(fadedWhite, fadedWhite, 0);
                this.ownerTab.Draw(fadedWhite, fadedWhite, 0);
                this.sizeTab.Draw(fadedWhite, fadedWhite, 0);
                this.specialTab.Draw(fadedWhite, fadedWhite, 0);
                this.technologyTab.Draw(fadedWhite, fadedWhite, 0);
            }
        }

        /// <summary>
        /// Restarts the window animation from the current bounds and clears the closing flag that
        /// Close set, without recomputing the position the way Activate does.
        /// </summary>
        internal void Reactivate()
        {
            base.AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
            base.closing = false;
        }

        /// <summary>
        /// One value per column tab. The declaration order here matches the left-to-right tab order
        /// Draw uses.
        /// </summary>
        public enum PlanetExploreOrdering
        {
            Name,
            Owner,
            Size,
            Minerals,
            Organics,
            Technology,
            Special,
            Dispatch
        }
    }
}
