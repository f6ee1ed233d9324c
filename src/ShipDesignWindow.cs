/*
 * Shows the player's race's ship designs as a scrolling three-column grid on three tabs (ships,
 * missiles and starbases), and turns clicks on that grid into build, edit, delete, inspect or
 * new-design actions. SetShipList sorts a design list into per-tab static lists. For each design
 * it records which attached weapons and modules the race's technology provides, and an overall
 * buildable flag. RefreshShipList then points the active lists at the selected tab's set. Draw
 * lays out the grid each frame and records which tile or button the mouse is over. HandleInput
 * acts on those recorded indices, so clicks depend on the most recent Draw. Deleting a design goes
 * through a confirm dialog whose result is polled on later input passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Window for browsing designs. Every list and the tab and selection indices are static, so all
    /// instances read and write the same state.
    /// </summary>
    public class ShipDesignWindow : Window
    {
        /// <summary>
        /// One element reused for every tile: Draw moves and draws it once per design, then once
        /// more for the "Create New Design" tile.
        /// </summary>
        public ColouredUIElement designButton;

        /// <summary>
        /// Like designButton, each of these three is a single element that is repositioned and
        /// drawn on every tile that needs it.
        /// </summary>
        public ColouredUIElement deleteButton;
        public ColouredUIElement editButton;
        public ColouredUIElement buildButton;
        /// <summary>
        /// The three tabs share one image and are placed side by side above the grid panel in Draw.
        /// </summary>
        public ColouredUIElement shipDesignTab;
        public ColouredUIElement missileDesignTab;
        public ColouredUIElement starbasesDesignTab;

      
        /// <summary>
        /// Polled in every HandleInput call, and a design is removed only when it returns CONFIRM
        /// while SelectedShip is not -1.
        /// </summary>
        Dialog_ConfirmCancel confirmDeleteShipDesign;

        Texture2D moneyicon;
        Texture2D metalicon;
        /// <summary>
        /// Drawn in place of the panel mask's own image when the panel is at least 60% of the
        /// screen height tall.
        /// </summary>
        Texture2D squareBackground;

        /// <summary>
        /// Index into Ships of the tile whose delete button is under the mouse, or -1 for none.
        /// Like the other hover fields, Draw resets it to -1 and recomputes it each frame, and
        /// HandleInput reads it. It stays 0 until the first activated Draw runs.
        /// </summary>
        int deleteOver;
        int editOver;
        int shipOver;
        int buildOver;
        /// <summary>
        /// True while the mouse is over the "Create New Design" tile. Draw updates it only when
        /// that tile is drawn.
        /// </summary>
        bool newDesignOver;
        /// <summary>
        /// Rectangle of the scrolling grid. Draw renders it into the stencil buffer so tiles are
        /// clipped to it, and HandleInput ignores clicks outside it. Its bounds are recomputed in
        /// RefreshShipList and on every Draw.
        /// </summary>
        ColouredUIElement modulePanelMask;

        public Scrollbar scrollbar;
        /// <summary>
        /// Only the header's width and height are used, to size and offset the grid panel.
        /// </summary>
        ColouredUIElement header;
        int buttonsWide;


        /// <summary>
        /// 0 = ships, 1 = missiles, 2 = starbases. For any other value RefreshShipList leaves the
        /// active lists as they were.
        /// </summary>
        static int selectedTab;
        public int SelectedTab { get => selectedTab; set => selectedTab = value; }

        /// <summary>
        /// Index into the current Ships list, or -1 for no selection. Because the field is static,
        /// writing ShipYardScreen.instance.designWindow.SelectedShip changes this same value.
        /// </summary>
        static int selectedShip;
        public int SelectedShip { get => selectedShip; set => selectedShip = value; }

        /// <summary>
        /// Active view for the selected tab. It holds the same list references as one of the
        /// per-tab sets, not copies. Ships, Buildable, WeaponAttac, WeaponAvail, ModuleAttac and
        /// ModuleAvail are parallel by design index.
        /// </summary>
        static List<Ship> ships;
        public List<Ship> Ships { get => ships; set => ships = value; }

        /// <summary>
        /// Entry i lists design i's attached weapon names in slot order, duplicates included.
        /// </summary>
        static List<List<string>> weaponAttac;
        public List<List<string>> WeaponAttac { get => weaponAttac; set => weaponAttac = value; }

        /// <summary>
        /// WeaponAvail[i][j] is true when any technology of the player's race lists
        /// WeaponAttac[i][j] among its weapons.
        /// </summary>
        static List<List<bool>> weaponAvail;
        public List<List<bool>> WeaponAvail { get => weaponAvail; set => weaponAvail = value; }

        /// <summary>
        /// Module counterparts of WeaponAttac and WeaponAvail, built the same way from
        /// modulesAttached.
        /// </summary>
        static List<List<string>> moduleAttac;
        public List<List<string>> ModuleAttac { get => moduleAttac; set => moduleAttac = value; }

        static List<List<bool>> moduleAvail;
        public List<List<bool>> ModuleAvail { get => moduleAvail; set => moduleAvail = value; }

        /// <summary>
        /// Per-design result of SetShipList's checks. Draw also adds live checks for money and
        /// command points on top of it.
        /// </summary>
        static List<bool> buildable;
        public List<bool> Buildable { get => buildable; set => buildable = value; }



        /// <summary>
        /// Storage for the ships tab, filled only by SetShipList. The missile and starbase sets
        /// below have the same layout.
        /// </summary>
        static List<Ship> shipList;
        public List<Ship> ShipList { get => shipList; set => shipList = value; }

        static List<List<string>> weaponAttacShips;
        public List<List<string>> WeaponAttacShips { get => weaponAttacShips; set => weaponAttacShips = value; }

        static List<List<bool>> weaponAvailShips;
        public List<List<bool>> WeaponAvailShips { get => weaponAvailShips; set => weaponAvailShips = value; }

        static List<List<string>> moduleAttacShips;
        public List<List<string>> ModuleAttacShips { get => moduleAttacShips; set => moduleAttacShips = value; }

        static List<List<bool>> moduleAvailShips;
        public List<List<bool>> ModuleAvailShips { get => moduleAvailShips; set => moduleAvailShips = value; }

        static List<bool> buildableShips;
        public List<bool> BuildableShips { get => buildableShips; set => buildableShips = value; }




        /// <summary>
        /// Missile designs, meaning those whose ship class is Missile and which are neither
        /// Structure nor orbital cannon.
        /// </summary>
        static List<Ship> missileList;
        public List<Ship> MissileList { get => missileList; set => missileList = value; }

        static List<List<string>> weaponAttacMissiles;
        public List<List<string>> WeaponAttacMissiles { get => weaponAttacMissiles; set => weaponAttacMissiles = value; }

        static List<List<bool>> weaponAvailMissiles;
        public List<List<bool>> WeaponAvailMissiles { get => weaponAvailMissiles; set => weaponAvailMissiles = value; }

        static List<List<string>> moduleAttacMissiles;
        public List<List<string>> ModuleAttacMissiles { get => moduleAttacMissiles; set => moduleAttacMissiles = value; }

        static List<List<bool>> moduleAvailMissiles;
        public List<List<bool>> ModuleAvailMissiles { get => moduleAvailMissiles; set => moduleAvailMissiles = value; }

        static List<bool> buildableMissiles;
        public List<bool> BuildableMissiles { get => buildableMissiles; set => buildableMissiles = value; }



        /// <summary>
        /// Structure-class and orbital-cannon designs.
        /// </summary>
        static List<Ship> starbaseList;
        public List<Ship> StarbaseList { get => starbaseList; set => starbaseList = value; }

        static List<List<string>> weaponAttacStarbases;
        public List<List<string>> WeaponAttacStarbases { get => weaponAttacStarbases; set => weaponAttacStarbases = value; }

        static List<List<bool>> weaponAvailStarbases;
        public List<List<bool>> WeaponAvailStarbases { get => weaponAvailStarbases; set => weaponAvailStarbases = value; }

        static List<List<string>> moduleAttacStarbases;
        public List<List<string>> ModuleAttacStarbases { get => moduleAttacStarbases; set => moduleAttacStarbases = value; }

        static List<List<bool>> moduleAvailStarbases;
        public List<List<bool>> ModuleAvailStarbases { get => moduleAvailStarbases; set => moduleAvailStarbases = value; }

        static List<bool> buildableStarbases;
        public List<bool> BuildableStarbases { get => buildableStarbases; set => buildableStarbases = value; }


        /// <summary>
        /// The windowName argument is not used; the base window is always named "ShipDesign".
        /// Screen bounds are not set here but in Activate. Setting SelectedShip to -1 clears the
        /// shared static selection for every instance.
        /// </summary>
        public ShipDesignWindow(string windowName, int topLeftX, int topLeftY, int width, int height) : base("ShipDesign", topLeftX, topLeftY, width, height)
        {
            SelectedShip = -1;

            newDesignOver = false;

            // Window background. Activate later sizes the window from this image's dimensions.
            background = new ColouredUIElement("", "\\Windows\\ShipDesign", "", topLeftX, topLeftY);

            modulePanelMask = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);
            // Scrollbar for the grid, attached to the panel mask.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.RightBlock);

            confirmDeleteShipDesign = new Dialog_ConfirmCancel("Are you sure you want to delete this ship design? Cannot be undone.", true, true, true);

            // Icon and panel textures are loaded from the folder of the current UI theme.
            metalicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\metalicon.png");
            moneyicon = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\moneyicon.png");
            squareBackground = Shared.Content.Load<Texture2D>("UIimages\\"+GameOptions.UIName+"\\Ship Design Panel Background.png");

            designButton = new ColouredUIElement("ShipDesignButton", 0, 0);
            deleteButton = new ColouredUIElement("ShipQueueDeleteButton", 0, 0);
            editButton = new ColouredUIElement("ShipQueueEditButton", 0, 0);
            buildButton = new ColouredUIElement("ShipQueueBuildButton", 0, 0);


            // All four tile buttons are parented to the grid panel.
            buildButton.parent = modulePanelMask;
            editButton.parent = modulePanelMask;
            deleteButton.parent = modulePanelMask;
            designButton.parent = modulePanelMask;

            // Each tab is its own element, but all three load the same image.
            shipDesignTab = new ColouredUIElement("Ship Design Tab", 0, 0);
            missileDesignTab = new ColouredUIElement("Ship Design Tab", 0, 0);
            starbasesDesignTab = new ColouredUIElement("Ship Design Tab", 0, 0);
            header = new ColouredUIElement("", "shipDesignHeader", "", 0, 0);


            
        }

        /// <summary>
        /// Repoints the active lists at the selected tab's set, then recomputes the grid panel
        /// rectangle and rebuilds the scrollbar. It must run after SetShipList or a tab change,
        /// otherwise Ships and its parallel lists still refer to the previous set.
        /// </summary>
        public void RefreshShipList()
        {

            if (SelectedTab == 0)
            {
                Ships = ShipList;

                Buildable = BuildableShips;

                WeaponAttac = WeaponAttacShips;
                WeaponAvail = WeaponAvailShips;

                ModuleAttac = ModuleAttacShips;
                ModuleAvail = ModuleAvailShips;


            }
            if (SelectedTab == 1)
            {
                Ships = MissileList;

                Buildable = BuildableMissiles;

                WeaponAttac = WeaponAttacMissiles;
                WeaponAvail = WeaponAvailMissiles;

                ModuleAttac = ModuleAttacMissiles;
                ModuleAvail = ModuleAvailMissiles;

            }
            if (SelectedTab == 2)
            {
                Ships = StarbaseList;

                Buildable = BuildableStarbases;

                WeaponAttac = WeaponAttacStarbases;
                WeaponAvail = WeaponAvailStarbases;

                ModuleAttac = ModuleAttacStarbases;
                ModuleAvail = ModuleAvailStarbases;
            }

            // Panel geometry example: finalBounds (1340, 216, 560, 800), screenWidth 1920, uiScale
            // 1 and a 500x40 header. startX is 10 and barWidth is 580, which is capped to 560.
            // centreX is 1340+280+10 = 1630. The mask becomes X 1380, Y 1016-400+50 = 666, width
            // 500, height 400-80 = 320.
            int startX = (int)(10 * Shared.uiScale);
            int barWidth = (GameOptions.screenWidth - finalBounds.X);

            if ((finalBounds.Width < barWidth))
                barWidth = finalBounds.Width;

            int centreX = (finalBounds.X + barWidth / 2) + startX;

            modulePanelMask.bounds = new Rectangle(centreX - header.bounds.Width / 2, finalBounds.Bottom - finalBounds.Height / 2 + (int)(header.bounds.Height * 1.25f), header.bounds.Width, (finalBounds.Height / 2 - (int)(header.bounds.Height * 2f)));


            // Rebuilt so the scroll range matches the new content.
            scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.NoChange);
        }

        /// <summary>
        /// Rebuilds all eighteen per-tab lists from scratch, then adds one entry per qualifying
        /// design to exactly one tab. The entry goes into that tab's Ship list, weapon lists,
        /// module lists and Buildable list, so their indices stay aligned. It finishes with
        /// RefreshShipList.
        /// </summary>
        public void SetShipList(List<Ship> shipDesignList)
        {
            ShipList = new List<Ship>();

            BuildableShips = new List<bool>();

            WeaponAttacShips = new List<List<string>>();
            WeaponAvailShips = new List<List<bool>>();

            ModuleAttacShips = new List<List<string>>();
            ModuleAvailShips = new List<List<bool>>();

            MissileList = new List<Ship>();

            BuildableMissiles = new List<bool>();

            WeaponAttacMissiles = new List<List<string>>();
            WeaponAvailMissiles = new List<List<bool>>();

            ModuleAttacMissiles = new List<List<string>>();
            ModuleAvailMissiles = new List<List<bool>>();


            StarbaseList = new List<Ship>();

            BuildableStarbases = new List<bool>();

            WeaponAttacStarbases = new List<List<string>>();
            WeaponAvailStarbases = new List<List<bool>>();

            ModuleAttacStarbases = new List<List<string>>();
            ModuleAvailStarbases = new List<List<bool>>();

            // Designs that fail the filter below are left out entirely, so indices in these lists
            // do not match indices in shipDesignList.
            for (int i = 0; i < shipDesignList.Count; i++)
            { 

                // A design is kept only if it is buildable or its first hull is Structure, it has
                // no module named "VOID", and it is not hidden from starbases. Reading hulls[0]
                // needs at least one hull.
                if ((shipDesignList[i].shipDesign.buildable || shipDesignList[i].shipDesign.hulls[0].shipClass == Ship.ShipClass.Structure) && !shipDesignList[i].shipDesign.modulesAttached.Contains("VOID") && !shipDesignList[i].shipDesign.hideFromStarbase)
                {
                    bool buildable = true;
                    List<string> weaponAttac = new List<string>();
                    List<bool> weaponAvail = new List<bool>();

                    List<string> moduleAttac = new List<string>();
                    List<bool> moduleAvail = new List<bool>();

                    // The tab is chosen by the ship's own shipClass. An orbital cannon goes to
                    // starbases whatever its class.
                    if (shipDesignList[i].shipClass == Ship.ShipClass.Structure | shipDesignList[i].isOrbitalCannon)
                    {
                        StarbaseList.Add(shipDesignList[i]);
                    }
                    else if(shipDesignList[i].shipClass == Ship.ShipClass.Missile)
                    {
                        MissileList.Add(shipDesignList[i]);
                    }
                    else
                    {
                        ShipList.Add(shipDesignList[i]);
                    }


                    

                    // Each weapon slot is checked separately. Any weapon missing from all
                    // technologies makes the design unbuildable. The scan has no early exit, so it
                    // costs technologies times weapons per slot.
                    for (int j = 0; j < shipDesignList[i].shipDesign.weaponsAttached.Count; j++)
                    {
                        weaponAttac.Add(shipDesignList[i].shipDesign.weaponsAttached[j]);

                        bool avail = false;

                        for (int k = 0; k < Level.races[Level.myRace].technology.Count; k++)
                        {
                            for (int m = 0; m < Level.races[Level.myRace].technology[k].weapons.Count; m++)
                            {
                                if (Level.races[Level.myRace].technology[k].weapons[m] == shipDesignList[i].shipDesign.weaponsAttached[j])
                                {
                                    avail = true;
                                }
                            }
                        }

                        weaponAvail.Add(avail);

                        if (!avail)
                        {
                            buildable = false;
                        }

                    }

                    // The same availability scan as for weapons, run over the design's modules and
                    // each technology's module list.
                    for (int j = 0; j < shipDesignList[i].shipDesign.modulesAttached.Count; j++)
                    {
                        moduleAttac.Add(shipDesignList[i].shipDesign.modulesAttached[j]);

                        bool avail = false;

                        for (int k = 0; k < Level.races[Level.myRace].technology.Count; k++)
                        {
                            for (int m = 0; m < Level.races[Level.myRace].technology[k].modules.Count; m++)
                            {
                                if (Level.races[Level.myRace].technology[k].modules[m] == shipDesignList[i].shipDesign.modulesAttached[j])
                                {
                                    avail = true;
                                }
                            }
                        }

                        moduleAvail.Add(avail);

                        if (!avail)
                        {
                            buildable = false;
                        }

                    }

                    

                    // Must branch on the same test as the list-choice above. If the two differed,
                    // the weapon and module lists would drift out of step with the Ship lists.
                    if (shipDesignList[i].shipClass == Ship.ShipClass.Structure || shipDesignList[i].isOrbitalCannon)
                    {
                        WeaponAttacStarbases.Add(weaponAttac);
                        WeaponAvailStarbases.Add(weaponAvail);
                        ModuleAttacStarbases.Add(moduleAttac);
                        ModuleAvailStarbases.Add(moduleAvail);

                        // A hull class not yet unlocked by the race makes the design unbuildable
                        // even when every part is available.
                        if (!Level.races[Level.myRace].unlockedShips.Contains(shipDesignList[i].shipClass))
                        {
                            buildable = false;
                        }

                        BuildableStarbases.Add(buildable);
                    }
                    else if (shipDesignList[i].shipClass == Ship.ShipClass.Missile)
                    {
                        WeaponAttacMissiles.Add(weaponAttac);
                        WeaponAvailMissiles.Add(weaponAvail);
                        ModuleAttacMissiles.Add(moduleAttac);
                        ModuleAvailMissiles.Add(moduleAvail);

                        if (!Level.races[Level.myRace].unlockedShips.Contains(shipDesignList[i].shipClass))
                        {
                            buildable = false;
                        }
                        BuildableMissiles.Add(buildable);
                    }
                    else
                    {
                        WeaponAttacShips.Add(weaponAttac);
                        WeaponAvailShips.Add(weaponAvail);
                        ModuleAttacShips.Add(moduleAttac);
                        ModuleAvailShips.Add(moduleAvail);

                        // The ships tab also requires the design to be buildable, not hidden, not
                        // Structure-class, not an orbital cannon and not a planet. Any one of
                        // these turns the flag false.
                        if (!Level.races[Level.myRace].unlockedShips.Contains(shipDesignList[i].shipClass))
                        {
                            buildable = false;
                        }
                        if (!shipDesignList[i].shipDesign.buildable)
                        {
                            buildable = false;
                        }
                        if (shipDesignList[i].shipDesign.hideFromStarbase)
                        {
                            buildable = false;
                        }
                        if (shipDesignList[i].shipDesign.shipClass == Ship.ShipClass.Structure)
                        {
                            buildable = false;
                        }
                        if (shipDesignList[i].isOrbitalCannon)
                        {
                            buildable = false;
                        }
                        if (shipDesignList[i].isPlanet)
                        {
                            buildable = false;
                        }


                        BuildableShips.Add(buildable);
                    }



                }
            }

         

            // Without this refresh the active view would still point at the lists that were just
            // replaced.
            RefreshShipList();
        }

        /// <summary>
        /// Places the window at a fixed offset from the right edge, 20% down the screen, sized by
        /// the scaled background image. Example: screen 1920x1080 at uiScale 1 gives X 1920-580 =
        /// 1340 and Y 216. originalBounds and finalBounds are set first so the opening animation
        /// starts from these bounds.
        /// </summary>
        public void Activate()
        {
            
            int bgWidth = (int)(background.whiteImage.Width * Shared.uiScale);
            int bgHeight = (int)(background.whiteImage.Height * Shared.uiScale);
            bounds = new Rectangle((GameOptions.screenWidth - (int)(580 * Shared.uiScale)), (int)(GameOptions.screenHeight * (0.20f)), bgWidth, bgHeight);

            
            originalBounds = bounds;
            finalBounds = bounds;


            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);
            
            activated = true;
        }

        /// <summary>
        /// Processes one frame of mouse input and returns 0 whenever it stops early. The order is:
        /// two blocking checks, the menu-interaction flag, the transition check, the delete dialog,
        /// tab clicks and then grid clicks. Otherwise it returns what the base window returns.
        /// </summary>
        public int HandleInput(bool frommenu)
        {
            // Mouse state is sampled once at the start so every check in this call sees the same
            // frame.
            bool leftMouse = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool leftMouseHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool leftMouseReleased = MouseHandler.IsButtonReleased(MouseButton.LEFT);
            bool rightMouse = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rightMouseHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);
            int mouseX = MouseHandler.GetMouseX(); int mouseXDelta = MouseHandler.GetMouseXDelta();
            int mouseY = MouseHandler.GetMouseY(); int mouseYDelta = MouseHandler.GetMouseYDelta();
            int wheelDelta = MouseHandler.GetMouseScrollDelta();

            // While the ship info window is showing, grid input is ignored unless the call comes
            // from a menu.
            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
            {

                if (!frommenu)
                    return 0;
            }

            // In the shipyard's EditShip mode this window ignores all input, even calls from a
            // menu.
            if (ShipYardScreen.instance.IsActive && ShipYardScreen.instance.mode == ShipYardScreen.ShipYardScreenMode.EditShip)
                return 0;

            // Any press or hold over the window marks the menu as used, which happens before the
            // remaining early returns.
            if (bounds.Contains(mouseX, mouseY))
            {
                if (leftMouse || leftMouseHeld || rightMouse || rightMouseHeld)
                {
                    Shared.interactedWithMenu = true;
                }
            }

                // While the shipyard screen is still transitioning, non-menu calls are ignored.
                if (!frommenu)
                {
                    if (ShipYardScreen.instance.TransitionPosition > 0)
                    return 0;
                }

            // A confirm deletes the design at SelectedShip and then clears the selection, because
            // the list is rebuilt and indices shift.
            DialogResult result = confirmDeleteShipDesign.HandleInput();
            if (result == DialogResult.CONFIRM)
            {
                if (SelectedShip != -1)
                {
                    //delete ship design here 
                    DeleteShipFromDesignList(SelectedShip);
                    SelectedShip = -1;
                }
            }
            if (bounds.Contains(mouseX, mouseY))
            {
                Shared.interactedWithMenu = true;
            }

            bool fromTutorial = false;

            for (int i = 0; i < TutorialPopup.tutorials.Count; i++)
            {
                if (TutorialPopup.tutorials[i].open)
                {
                    fromTutorial = true;
                }
            }

            // A tab click switches the view, resets the scroll to the top and clears the
            // selection. It returns at once so the same click cannot also hit a tile.
            if (shipDesignTab.Contains(mouseX, mouseY) & leftMouse)
            {
                selectedTab = 0;
                RefreshShipList();
                scrollbar.moduleListScrollOffset = 0;
                Shared.interactedWithMenu = true;
                SelectedShip = -1;
                return 0;
            }
            else if (missileDesignTab.Contains(mouseX, mouseY) & leftMouse)
            {
                selectedTab = 1;
                RefreshShipList();
                scrollbar.moduleListScrollOffset = 0;
                Shared.interactedWithMenu = true;
                SelectedShip = -1;
                return 0;
            }
            else if (starbasesDesignTab.Contains(mouseX, mouseY) & leftMouse)
            {
                selectedTab = 2;
                RefreshShipList();
                scrollbar.moduleListScrollOffset = 0;
                Shared.interactedWithMenu = true;
                SelectedShip = -1;
                return 0;
            }

            if (ShipYardScreen.instance != null)
            if (ShipYardScreen.instance != null)
            {
                    // Clicks only count inside the grid panel, which ignores tiles that are
                    // scrolled out of view and clipped.
                    if (modulePanelMask.Contains(mouseX, mouseY))
                    {
                        if (leftMouse)
                        {
                            // Checked in the order delete, edit, build, tile, new design. The
                            // small buttons sit on top of the tile, so they must win over the tile
                            // itself.
                            if (deleteOver >= 0)
                            {
                                SelectedShip = deleteOver;

                                // The number of planets using this design decides which warning
                                // the dialog shows.
                                int numberOfStarbases = ShipYardScreen.WorkOutHowManyPlanetsUsingThisDesign(Ships[deleteOver].shipDesign);
                                
                                if (SelectedTab == 3)
                                {
                                    confirmDeleteShipDesign.SetText("This Starbase design is not being used on any planets in your empire, and is safe to delete. \n \n Proceed?");
                                }

                                // If any planet uses the design, the text warns that those
                                // starbases will revert to the default design. Otherwise the plain
                                // confirmation is used.
                                if (numberOfStarbases > 0)
                                {
                                    confirmDeleteShipDesign.SetText("This Starbase design is currently being used on " + numberOfStarbases + " planets in your empire. If you delete this design, those starbases will revert to the default Starbase design. \n \n Proceed?");
                                    
                                }
                                else
                                {
                                    confirmDeleteShipDesign.SetText("Are you sure you want to delete this ship design? This cannot be undone.");
                                   
                                }

                                // Only opens the dialog. The deletion itself happens in a later
                                // HandleInput call when the dialog returns CONFIRM.
                                confirmDeleteShipDesign.Open();
                            }
                            else if (editOver >= 0)
                            {

                                ClickShipEditButton(editOver);
                            }
                            else if (buildOver >= 0)
                            {
                                ClickShipBuildButton(buildOver);
                            }
                            else if (shipOver >= 0)
                            {

                                ClickShipButton(shipOver);
                            }
                            else if (newDesignOver)
                            {
                                ClickNewDesignButton();
                            }
                        }

                        // A right-click on a tile selects it and opens the ship info window for
                        // that design.
                        if (rightMouse)
                        {
                            if (shipOver >= 0)
                            {

                            ClickShipButton(shipOver);

                            // Inside the shipyard the info window uses the shipyard design
                            // window's bounds. Otherwise it gets a computed rectangle.
                            if (ShipYardScreen.instance.IsActive)
                            {
                                GalaxyScreen.instance.shipInfoWindow.Open(Ships[shipOver], ShipYardScreen.instance.designWindow.finalBounds, true);
                            }
                            else
                            {
                                // The rectangle is sized like the system window and centred
                                // vertically. Its X is then replaced so it sits 16 scaled pixels
                                // to the right of the research menu.
                                Rectangle openBounds = new Rectangle(GameOptions.screenWidth - (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Width * Shared.uiScale), GameOptions.screenHeight / 2 - (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Height * Shared.uiScale) / 2, (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Width * Shared.uiScale), (int)(GalaxyScreen.instance.systemWindow.background.whiteImage.Height * Shared.uiScale));

                                openBounds.X = (int)(MainUI.researchMenu.bounds.Right +16 * Shared.uiScale);

                                GalaxyScreen.instance.shipInfoWindow.Open(Ships[shipOver], openBounds, true);
                            }


                            }
                        }
                    }
              


            }
            // Input not consumed above goes to the base window for dragging and similar behaviour.
            return base.HandleInput(leftMouse, leftMouseReleased, rightMouse, rightMouseHeld, leftMouseHeld, mouseX, mouseY, mouseXDelta, mouseYDelta);
        }

        /// <summary>
        /// Queues one ship only if the race's money covers the design's money cost and its free
        /// command points cover the ship's commandPoints. Otherwise it plays the error sound.
        /// Example: money 500, cost 300, commandPoints 10 with 7 used, and the ship needs 2. Since
        /// 3 &gt;= 2 the ship is queued and money drops to 200. This method subtracts only
        /// spaceMoney.
        /// </summary>
        void ClickShipBuildButton(int i)
        {
            ModularShip newShip = Ships[i].GetDesign();
            int cost = newShip.moneyCost;
            if (Level.races[Level.myRace].spaceMoney >= cost)
                if (Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed >= Ships[i].commandPoints)
                {
                    Level.races[Level.myRace].spaceMoney -= cost;
                    ShipYardScreen.instance.shipyard.AddShip(Ships[i], false);
                    // The queue window is refreshed so the new entry appears straight away.
                    ShipYardScreen.instance.queueWindow.RefreshFromShipyardScreen();
                }
                else
                {
                    Sound.Play("error");
                }
            else
            {
                Sound.Play("error");
            }
        }

        /// <summary>
        /// Maps the view index to the race's design list by reference with IndexOf. It returns
        /// without change if the design is not found or is not editable. It then removes the design
        /// and rebuilds every tab list.
        /// </summary>
        void DeleteShipFromDesignList(int shipToDeleteInt)
        {
            int i = Level.races[Level.myRace].shipDesigns.IndexOf(Ships[shipToDeleteInt]);
            if (i < 0)
                return;

            if (!Level.races[Level.myRace].shipDesigns[i].shipDesign.editable)
                return;

            // Before a Structure design is removed, planets using it are switched to the race's
            // "Starbase" design.
            if (Level.races[Level.myRace].shipDesigns[i].shipDesign.hulls[0].shipClass == Ship.ShipClass.Structure)
            {
                ShipYardScreen.ReplaceStarbase(Level.races[Level.myRace].shipDesigns[i].shipDesign, Level.races[Level.myRace].FindShipDesign("Starbase").shipDesign, Building.Fetch("Starbase").description);
            }

            Level.races[Level.myRace].shipDesigns.RemoveAt(i);
          
            // Rebuilding shifts the indices, which is why the caller resets SelectedShip
            // afterwards.
            SetShipList(Level.races[Level.myRace].shipDesigns);
        }

        /// <summary>
        /// A left-click on a tile selects it and puts the shipyard into DisplayShip mode.
        /// </summary>
        void ClickShipButton(int i)
        {
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;
            SelectedShip = i;
            ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.DisplayShip, false);
        }
        
        
        
        /// <summary>
        /// Opens the design at index i for editing. It copies the index and current tab onto the
        /// shipyard's design window, which shares this class's static fields. If the shipyard is
        /// not open, it opens a new one for the player's race, enters EditShip mode and closes any
        /// open main menus.
        /// </summary>
        void ClickShipEditButton(int i)
        {
            
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;
            SelectedShip = i;
            ShipYardScreen.instance.designWindow.SelectedShip = i;
            ShipYardScreen.instance.designWindow.SelectedTab = SelectedTab;

            if (!ShipYardScreen.instance.IsActive)
            {
                Shared.OpenShipyard(new Shipyard(0, 0, Level.myRace, -1), null);

                // Written again after OpenShipyard, just before switching into EditShip mode.
                ShipYardScreen.instance.designWindow.SelectedShip = i;

                ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.EditShip, true);
                

                if (MainUI.fleetMenu.menuOpen) MainUI.fleetMenu.Close();
                if (MainUI.researchMenu.menuOpen) MainUI.researchMenu.Close();
                if (MainUI.menuMenu.menuOpen) MainUI.menuMenu.Close();
                if (MainUI.coloniesMenu.menuOpen) MainUI.coloniesMenu.Close();
                if (MainUI.diplomacyMenu.menuOpen) MainUI.diplomacyMenu.Close();
            }
            else
            {
                ShipYardScreen.instance.designWindow.SelectedShip = i;
                ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.EditShip, false);
            }
            
        }
        /// <summary>
        /// Starts a new design with no selection (SelectedShip -1) in EditShip mode. Unlike
        /// editing, it closes the open main menus whether or not the shipyard was already active.
        /// </summary>
        void ClickNewDesignButton()
        {
            Sound.Play("button clicked");
            Shared.interactedWithMenu = true;
            SelectedShip = -1;

            if (!ShipYardScreen.instance.IsActive)
            {
                ShipYardScreen.instance.designWindow.SelectedShip = -1; 

                // The tab is passed on only when the shipyard is opened here. When the shipyard is
                // already active, its shared tab value is already the same field.
                ShipYardScreen.instance.designWindow.SelectedTab = SelectedTab;
                Shared.OpenShipyard(new Shipyard(0, 0, Level.myRace, -1), null);
                

                ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.EditShip, true);
            }
            else
            {
                ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.EditShip, false);
            }
            
            if (MainUI.fleetMenu.menuOpen) MainUI.fleetMenu.Close();
            if (MainUI.researchMenu.menuOpen) MainUI.researchMenu.Close();
            if (MainUI.menuMenu.menuOpen) MainUI.menuMenu.Close();
            if (MainUI.coloniesMenu.menuOpen) MainUI.coloniesMenu.Close();
            if (MainUI.diplomacyMenu.menuOpen) MainUI.diplomacyMenu.Close();

         }

        /// <summary>
        /// Closing starts the animation and then sets the flag.
        /// </summary>
        public override void Close(int frames)
        {
            AnimateUsingExistingBounds(frames);
            closing = true;
        }

        public override void Animate()
        {
          base.Animate();
        }

        /// <summary>
        /// Renders the window. With justStencillableParts it draws only the base window and
        /// returns. Otherwise it draws tabs, missing-part text, the stencil-clipped grid, 3D ship
        /// models and tile overlays, and records hover indices for HandleInput. It expects a sprite
        /// batch to be open on entry, because it calls End. It also leaves a DrawAlphaBlend batch
        /// open for the caller.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts, float alphap, bool drawBuildButton = true)
        {
            ColouredUIElement.ResetScrollbar();

            if (justStencillableParts)
                {

                  
                    base.Draw(white, uiColour);
                    return;
                }
                

            float alpha = 1;

            // While the ship info window is shown and build buttons are wanted, this window's
            // alpha follows that window's fade value.
            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw && drawBuildButton == true)
            {
                if (GalaxyScreen.instance.shipInfoWindow.isActive)
                {
                    alpha = GalaxyScreen.instance.shipInfoWindow.background.percentageOfInitial;
                }
                if (GalaxyScreen.instance.shipInfoWindow.isOpening)
                {
                    alpha = GalaxyScreen.instance.shipInfoWindow.background.percentageOfInitial;
                }
                if (GalaxyScreen.instance.shipInfoWindow.isClosing)
                {
                    alpha = GalaxyScreen.instance.shipInfoWindow.background.percentageOfInitial;
                }
            }
                // The caller's alpha multiplies any fade taken from the info window.
                alpha *=  alphap;
            



                // The red variant halves green and blue. It is used for the missing-parts list.
                Color whiteButUserAlpha = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));
                Color whiteButUserAlphaButRed = new Color(white.ToVector4() * new Vector4(1, 0.5f, 0.5f, alpha));
                Color coloured = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));
                // Dimmed grey used for designs that can never be built with current technology.
                Color moduleDimColour = new Color(0.7f, 0.7f, 0.7f, 0.7f * alpha);

                // From here on coloured equals whiteButUserAlpha, so the uiColour argument tints
                // nothing further.
                coloured = whiteButUserAlpha;

                base.Draw(whiteButUserAlpha, coloured);
                Shared.lensFlarelightpos = new Vector3(-3, 0, 0);


                // The dialog is updated once per Draw, and drawn at the very end so it appears on
                // top.
                confirmDeleteShipDesign.Update();

                // The same panel formula as in RefreshShipList, recomputed every frame so the grid
                // follows any change to finalBounds.
                int startX = (int)(10 * Shared.uiScale);
                int barWidth = (GameOptions.screenWidth - finalBounds.X);

                if ((finalBounds.Width < barWidth))
                    barWidth = finalBounds.Width;

                int centreX = (finalBounds.X + barWidth / 2) + startX;

                modulePanelMask.bounds = new Rectangle(centreX - header.bounds.Width / 2, finalBounds.Bottom - finalBounds.Height / 2 + (int)(header.bounds.Height * 1.25f), header.bounds.Width, (finalBounds.Height / 2 - (int)(header.bounds.Height * 2f)));

                // The tabs sit just above the panel, each offset by the width of shipDesignTab.
                shipDesignTab.Move(modulePanelMask.bounds.Left, modulePanelMask.bounds.Y - shipDesignTab.bounds.Height);
                missileDesignTab.Move(modulePanelMask.bounds.Left + shipDesignTab.bounds.Width, modulePanelMask.bounds.Y - shipDesignTab.bounds.Height);
                starbasesDesignTab.Move(modulePanelMask.bounds.Left + shipDesignTab.bounds.Width * 2, modulePanelMask.bounds.Y - shipDesignTab.bounds.Height);


                shipDesignTab.AddText(12, true, "Ships", whiteButUserAlpha, whiteButUserAlpha, true);
                missileDesignTab.AddText(12, true, "Missiles", whiteButUserAlpha, whiteButUserAlpha, true);
                starbasesDesignTab.AddText(12, true, "Starbases", whiteButUserAlpha, whiteButUserAlpha, true);

                var cannotBuildColourV4 = whiteButUserAlpha.ToVector4();

                // The alpha for the missing-parts text is further scaled by the taskbar's alpha.
                Color cannotBuildColour = new Color(cannotBuildColourV4.X, cannotBuildColourV4.Y, cannotBuildColourV4.Z, cannotBuildColourV4.W *  MainUI.taskbarAlpha);

                var cannotBuildDescriptionColourV4 = whiteButUserAlphaButRed.ToVector4();

                Color cannotBuildDescriptionColour = new Color(cannotBuildDescriptionColourV4.X, cannotBuildDescriptionColourV4.Y, cannotBuildDescriptionColourV4.Z, cannotBuildDescriptionColourV4.W *  MainUI.taskbarAlpha);


                // For a selected design, collects the distinct weapons and modules not yet
                // available. Example: weapons Laser, Laser, Torpedo with availability false,
                // false, true produce a single "Missing Weapon: Laser" line.
                if (SelectedShip >= 0)
                {
                    List<string> savedWeaponAttac = WeaponAttac[SelectedShip];
                    List<bool> savedWeaponAvail = WeaponAvail[SelectedShip];

                    List<string> savedModuleAttac = ModuleAttac[SelectedShip];
                    List<bool> savedModuleAvail = ModuleAvail[SelectedShip];

                    List<string> listOfWeaponsRequired = new List<string>();
                    List<string> listOfModulesRequired = new List<string>();

                    for (int j = 0; j < savedWeaponAttac.Count; j++)
                    {
                        if (!savedWeaponAvail[j])
                        {
                            if (!listOfWeaponsRequired.Contains(savedWeaponAttac[j]))
                                listOfWeaponsRequired.Add(savedWeaponAttac[j]);
                        }
                    }

                    for (int j = 0; j < savedModuleAttac.Count; j++)
                    {
                        if (!savedModuleAvail[j])
                        {
                            if (!listOfModulesRequired.Contains(savedModuleAttac[j]))
                                listOfModulesRequired.Add(savedModuleAttac[j]);
                        }
                    }

                    string wordsToDraw = "";

                    string wordsToDraw2 = "";

                    // Structure designs and orbital cannons show no missing-parts text.
                    if (Ships[SelectedShip].shipDesign.shipClass == Ship.ShipClass.Structure)
                    {
                        wordsToDraw = "";
                    }
                    else if (Ships[SelectedShip].isOrbitalCannon==true)
                    {
                        wordsToDraw = "";
                    }
                    else
                    {

                        // The heading appears when any part is missing or the hull class is
                        // locked. One line per problem follows in wordsToDraw2.
                        if (listOfWeaponsRequired.Count > 0 || listOfModulesRequired.Count > 0 || !Level.races[Level.myRace].unlockedShips.Contains(Ships[SelectedShip].shipClass))
                        {
                            wordsToDraw = "Can't build this ship design:";
                        }
                        if (!Level.races[Level.myRace].unlockedShips.Contains(Ships[SelectedShip].shipClass))
                        {
                            wordsToDraw2 += "Missing " + Ships[SelectedShip].shipClass.ToString() + " Hull";
                            wordsToDraw2 += '\n';
                        }
                        for (int j = 0; j < listOfWeaponsRequired.Count; j++)
                        {
                            wordsToDraw2 += "Missing Weapon: " + listOfWeaponsRequired[j];
                            wordsToDraw2 += '\n';
                        }
                        for (int j = 0; j < listOfModulesRequired.Count; j++)
                        {
                            wordsToDraw2 += "Missing Module: " + listOfModulesRequired[j];
                            wordsToDraw2 += '\n';
                        }
                    }
                    // The text is anchored at 1/20 of the screen width and 60% of its height, for
                    // example (96, 648) on 1920x1080. The detail lines start 32 scaled pixels
                    // lower.
                    Vector2 topLeftWordsV = new Vector2(GameOptions.screenWidth / 20f, GameOptions.screenHeight * 0.6f);

                    Shared.DrawText(16, true, wordsToDraw, topLeftWordsV, cannotBuildColour);
                    Shared.DrawText(12, true, wordsToDraw2, topLeftWordsV + new Vector2(0, 32 * Shared.uiScale), cannotBuildDescriptionColour);
                }



                shipDesignTab.Draw(whiteButUserAlpha, whiteButUserAlpha, 0);
                missileDesignTab.Draw(whiteButUserAlpha, whiteButUserAlpha, 0);
                starbasesDesignTab.Draw(whiteButUserAlpha, whiteButUserAlpha, 0);

                // The batch is ended so the stencil buffer can be cleared to 0 before the mask
                // pass.
                SpriteBatchXNA.End();

                Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);

                // Draws the panel shape into the stencil buffer through the alpha-test effect.
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

                // Example: on a 1080-high screen the threshold is 648 pixels. A shorter panel uses
                // the mask's own image and a taller one uses squareBackground. The same choice is
                // repeated for the visible pass below.
                if (modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
                {
                    SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, whiteButUserAlpha);
                }
                else
                {
                    SpriteBatchXNA.Draw(squareBackground ,modulePanelMask.bounds, whiteButUserAlpha);
                }

                SpriteBatchXNA.End();

                // Later sprites in this batch use the stencil state prepared by the mask pass.
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);



                if (modulePanelMask.bounds.Height < GameOptions.screenHeight * 0.6f)
                {
                    modulePanelMask.Draw(whiteButUserAlpha, coloured);

                }
                else
                {

                    SpriteBatchXNA.Draw(squareBackground, modulePanelMask.bounds, whiteButUserAlpha);
                }


                // The grid is drawn and hover indices are set only once the window has been
                // activated. Each frame starts with all hover indices at -1.
                if (activated)
                {
                    ColouredUIElement.ResetScrollbar();
                    deleteOver = -1;
                    editOver = -1;
                    shipOver = -1;
                    buildOver = -1;

                    System.Collections.Generic.List<Vector2> topLefts = new List<Vector2>();

                    // A tile is greyed when the design costs more money than the race has, its
                    // hull is locked, free command points are too few, or Buildable is false.
                    // Starbase and orbital-cannon tiles are never greyed.
                    for (int i = 0; i < Ships.Count; i++)
                    {
                        ModularShip design = Ships[i].GetDesign();
                        int cost = design.moneyCost;
                        int costMetal = design.metalCost;


                        designButton.grayedOut = false;

                        bool canBuild = true;

                        if (cost > Level.races[Level.myRace].spaceMoney)
                        {
                            canBuild = false;
                        }
                        if (!Level.races[Level.myRace].unlockedShips.Contains(Ships[i].shipClass))
                        {
                            canBuild = false;
                        }
                        if (Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed < Ships[i].commandPoints)
                        {
                            canBuild = false;
                        }
                        if (!Buildable[i])
                        {
                            canBuild = false;
                        }

                        designButton.grayedOut = !canBuild;

                        if (Ships[i].shipDesign.shipClass == Ship.ShipClass.Structure || Ships[i].isOrbitalCannon)
                        {
                            // starbase is inherently unbuildable, but its fine! because its special! its buildable via some other method
                            designButton.grayedOut = false;
                        }

                        // Places tiles in three columns: column i % 3 and row i / 3, each step
                        // being the tile size plus startX. Example with startX 10 and i = 4:
                        // column 1, row 1, so X is mask.X + 10 + (width + 10).
                        designButton.Move(modulePanelMask.bounds.X + startX + (designButton.bounds.Width + startX) * (i % 3), modulePanelMask.bounds.Top + startX + (designButton.bounds.Height + startX) * (i / 3));

                        // Shifts tiles up by the scroll offset. Tiles pushed outside the panel are
                        // clipped by the stencil.
                        designButton.MoveBy(0, -scrollbar.moduleListScrollOffset);

                    
                        designButton.Draw(whiteButUserAlpha, coloured, 1, i);



                        if (designButton.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            shipOver = i;
                        }


                        // Records each tile's centre, raised by an eighth of the tile height, as
                        // the anchor for the 3D model drawn later.
                        topLefts.Add(new Vector2(designButton.bounds.Center.X, designButton.bounds.Center.Y - designButton.bounds.Height / 8));

                    
                }


                // The create tile takes slot Ships.Count, right after the last design. It is drawn
                // only when the tab has at least one design, and otherwise newDesignOver keeps its
                // last value.
                if (Ships != null && Ships.Count > 0)
                {
                    designButton.grayedOut = false;
                    designButton.Move(modulePanelMask.bounds.X + startX + (designButton.bounds.Width + startX) * (Ships.Count % 3), modulePanelMask.bounds.Top + startX + (designButton.bounds.Height + startX) * (Ships.Count / 3));
                    designButton.MoveBy(0, -scrollbar.moduleListScrollOffset);

                        if (designButton.Contains(MouseHandler.x, MouseHandler.y))
                        {
                            newDesignOver = true;
                        }
                        else
                        {
                            newDesignOver = false;
                        }

                        designButton.Draw(whiteButUserAlpha, coloured, 1, 1111);

                        Shared.DrawTextInBox(16, true, "Create New Design", designButton.bounds, whiteButUserAlpha, Shared.CentreAxis.bothAxes, true);
                    }

                    // The sprite batch ends after the scrollbar so the 3D ship models can be drawn
                    // outside any batch.
                    scrollbar.Draw(whiteButUserAlpha);

                    SpriteBatchXNA.End();

                    // Starbase models are drawn at a larger scale than ships and missiles.
                    float scale = .025f;

                    if (SelectedTab == 2)
                    {
                        scale = .034f;
                    }

                for (int i = 0; i < Ships.Count; i++)
                    {
                        // The tilt follows Shared.bounce, ranging from 30 upward with a spread of
                        // 60 times the bounce value.
                        Vector3 spinShip = new Vector3(30 + 60 * Shared.bounce, 0, 0);

                        // Each model is drawn startX above its recorded tile anchor.
                        Ships[i].Draw2D(Shared.cameraGalaxy, new Vector2(topLefts[i].X, topLefts[i].Y - startX), spinShip, scale, alpha, i);
                    }

                    // A new stencil batch is opened so overlays stay clipped to the panel and draw
                    // above the models.
                    SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);

                    // Positions are recomputed because designButton was last moved to the create
                    // tile. The formula must match the first loop or the overlays would miss their
                    // tiles.
                    for (int i = 0; i < Ships.Count; i++)
                    {
                        designButton.Move(modulePanelMask.bounds.X + startX + (designButton.bounds.Width + startX) * (i % 3), modulePanelMask.bounds.Top + startX + (designButton.bounds.Height + startX) * (i / 3));
                        designButton.MoveBy(0, -scrollbar.moduleListScrollOffset);

                    // Edit and delete appear only on editable designs, so editOver and deleteOver
                    // never point at a locked design.
                    if (Ships[i].IsEditable())
                        {
                            deleteButton.Move(designButton.bounds.Right - deleteButton.bounds.Width, designButton.bounds.Top);

                            deleteButton.Draw(whiteButUserAlpha, coloured, 1, i);
                            if (deleteButton.Contains(MouseHandler.x, MouseHandler.y))
                            {
                                deleteOver = i;
                            }

                            editButton.Move(designButton.bounds.Left, designButton.bounds.Top);

                            editButton.Draw(whiteButUserAlpha, coloured, 1, i);
                            if (editButton.Contains(MouseHandler.x, MouseHandler.y))
                            {
                                editOver = i;
                            }
                        }


                        buildButton.Move(designButton.bounds.Left, designButton.bounds.Bottom - buildButton.bounds.Height);


                        // The build button is greyed for a locked hull, Buildable false or too few
                        // free command points. Affordability is handled separately further down
                        // through cannotAfford.
                        bool canBuild = true;

                        if (Level.races[Level.myRace].spaceMoney > Level.races[Level.myRace].spaceMoney)
                        {
                            canBuild = false;
                        }
                        if (!Level.races[Level.myRace].unlockedShips.Contains(Ships[i].shipClass))
                        {
                            canBuild = false;
                        }
                        if (!Buildable[i])
                        {
                            canBuild = false;
                        }
                        if (Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed < Ships[i].commandPoints)
                        {
                            canBuild = false;
                        }

                        buildButton.grayedOut = !canBuild;

                        // Starbase and orbital-cannon build buttons are always greyed. The hover
                        // test below then never sets buildOver for them.
                        if (Ships[i].shipDesign.shipClass == Ship.ShipClass.Structure || Ships[i].isOrbitalCannon)
                        {
                            // starbase is inherently unbuildable, but its fine! because its special! its buildable via some other method
                            buildButton.grayedOut = true;
                        }
                        // For a design whose first module gives Colonists, and while tutorials
                        // exist, the build button's image and bounds are handed to the shipyard
                        // tutorial. It is created once and then only its bounds are updated, so
                        // the last such design drawn wins.
                        if (Ships[i].modules != null && Ships[i].modules.Count > 0 && Ships[i].modules[0].passiveEffect.Contains(Module.PassiveEffect.Colonists) && TutorialPopup.tutorials.Count > 0)
                        {
                            if (ShipYardScreen.instance.tutorial != null)
                            {
                                if (ShipYardScreen.instance.tutorial.buildButton == null)
                                {
                                    ShipYardScreen.instance.tutorial.buildButton = new ColouredUIElement(buildButton.whiteImage, buildButton.bounds);
                                }
                                else
                                {
                                    ShipYardScreen.instance.tutorial.buildButton.bounds = buildButton.bounds;
                                }
                            }
                        }

                       

                        // A design with no name is shown with an empty label rather than failing
                        // on ToUpperInvariant.
                        string text = Ships[i].GetName();
                        if (text == null)
                            text = "";

                        ModularShip design = Ships[i].GetDesign();

                        // Unbuildable designs get the dim colour, except that Structure designs
                        // and orbital cannons always use full colour.
                        Color theColourToUse = whiteButUserAlpha;

                        if (!Buildable[i])
                        {
                            theColourToUse = moduleDimColour;

                        }

                        if (Ships[i].shipDesign.shipClass == Ship.ShipClass.Structure)
                        {
                            theColourToUse = whiteButUserAlpha;

                        }
                        if (Ships[i].isOrbitalCannon == true)
                        {
                            theColourToUse = whiteButUserAlpha;

                        }


                    // The name box starts at the tile's vertical centre, is inset 10% from the
                    // left, and covers 80% of the width and 30% of the height.
                    Rectangle rectUsedForText = new Rectangle((int)(designButton.bounds.X + designButton.bounds.Width / 10f), designButton.bounds.Center.Y, (int)(designButton.bounds.Width* 0.8f), (int)(designButton.bounds.Height * 0.3f));

                        // Here starbase is true only for a buildable design that is not Structure,
                        // orbital cannon or planet. Only those rows show costs and a build button.
                        bool starbase = Ships[i].shipDesign.buildable;

                        if (Ships[i].shipDesign.shipClass == Ship.ShipClass.Structure)
                        {
                            starbase = false;
                        }
                        if (Ships[i].isOrbitalCannon == true)
                        {
                            starbase = false;
                        }

                        if (Ships[i].isPlanet == true)
                        {
                            starbase = false;
                        }

                        // With a build button, the name moves up by three quarters of the button's
                        // height. Rows without costs move down 12 scaled pixels instead.
                        if (drawBuildButton == true & starbase == true) { 
                            rectUsedForText.Y -= (int)(buildButton.bounds.Height*0.75f);
                        }

                        if (starbase == false)
                        {
                            rectUsedForText.Y += (int)(24f * Shared.uiScale) / 2;
                        }
                        Shared.DrawTextInBox(10, true, text.ToUpperInvariant(), rectUsedForText, theColourToUse, Shared.CentreAxis.bothAxes, true);



                        if (starbase == true) {
                            int cost = design.moneyCost;
                            int costMetal = design.metalCost;

                            string savedCost = cost.ToString();
                            string savedMetal = costMetal.ToString();
                            if (cost >= 1000)
                            {
                                // Abbreviated to thousands with two truncated decimals. 12345
                                // becomes "12.34k" and 1005 becomes "1.00k".
                                savedCost = ((int)((float)cost / 1000f)) + "." + ((cost - ((int)((float)cost / 1000f)) * 1000)/10).ToString("00") + "k";
                            }
                            // Uses the same thousands abbreviation as the money cost. Example:
                            // 2500 becomes "2.50k".
                            if (costMetal >= 1000)
                            {
                                savedMetal = ((int)((float)costMetal / 1000f)) + "." + ((costMetal - ((int)((float)costMetal / 1000f)) * 1000) / 10).ToString("00") + "k";
                            }

                            // Icons are 24 scaled pixels. The metal icon starts half an icon in
                            // from the build button's left edge, and the money icon half an icon
                            // right of its centre. Each value sits in a box six icons wide beside
                            // its icon.
                            int iconWidth = (int)(24 * Shared.uiScale);
                            int iconHeight = (int)(24 * Shared.uiScale);
                            Rectangle iconSourceMetal = new Rectangle(buildButton.bounds.Left + iconWidth / 2, rectUsedForText.Bottom, iconWidth, iconHeight);

                            SpriteBatchXNA.Draw(metalicon, iconSourceMetal, theColourToUse);


                            Shared.DrawTextInBox(10, true, savedMetal, new Rectangle(iconSourceMetal.Right, iconSourceMetal.Top, (int)(iconWidth * 6f), iconSourceMetal.Height), theColourToUse, Shared.CentreAxis.yAxis, true);


                            Color buildButtonColour = whiteButUserAlpha;
                            // If the race cannot afford the design, the button turns pinkish. A
                            // false Buildable flag is checked afterwards, so the dim colour
                            // overrides it.
                            bool cannotAfford = false;

                            if (cost > Level.races[Level.myRace].spaceMoney)
                            {
                                buildButtonColour = new Color(1, .5f, .5f, 1 * alpha);
                                cannotAfford = true;
                            }

                            if (!Buildable[i])
                            {
                                buildButtonColour = moduleDimColour;
                            }

                            Rectangle iconSourceMoney = new Rectangle(buildButton.bounds.Center.X + iconWidth/2 , rectUsedForText.Bottom, iconWidth, iconHeight);
                            SpriteBatchXNA.Draw(moneyicon, iconSourceMoney, theColourToUse);


                            Shared.DrawTextInBox(10, true, savedCost, new Rectangle(iconSourceMoney.Right, iconSourceMoney.Top, (int)(iconWidth * 6f), iconSourceMoney.Height), theColourToUse, Shared.CentreAxis.yAxis, true);


                            // Build hover is recorded only when the button is drawn, affordable
                            // and not greyed. So buildOver always points at a clickable build.
                            if (drawBuildButton == true)
                            {
                                buildButton.Draw(buildButtonColour, buildButtonColour, 1, i);

                                if (buildButton.Contains(MouseHandler.x, MouseHandler.y) && !cannotAfford && !buildButton.grayedOut)
                                {
                                    buildOver = i;
                                }
                            }
                        }
                        
                    }

                    // The overlay batch ends before the tab highlights are updated.
                    SpriteBatchXNA.End();

                    // Highlights the selected tab in blue and removes the highlight from the other
                    // two. A SelectedTab outside 0 to 2 changes no highlight.
                    Color blue = new Color(Shared.blue.ToVector4() * new Vector4(1, 1, 1, alpha));

                    if (SelectedTab == 0)
                    {
                    ScreenManager.AddHighlight(shipDesignTab, blue, 1);
                    ScreenManager.RemoveHighlight(missileDesignTab);
                    ScreenManager.RemoveHighlight(starbasesDesignTab);

                }
                    else if (SelectedTab == 1)
                    {
                    ScreenManager.AddHighlight(missileDesignTab, blue, 1);
                    ScreenManager.RemoveHighlight(shipDesignTab);
                    ScreenManager.RemoveHighlight(starbasesDesignTab);

                }
                    else if (SelectedTab == 2)
                    {
                    ScreenManager.AddHighlight(starbasesDesignTab, blue, 1);
                    ScreenManager.RemoveHighlight(missileDesignTab);
                    ScreenManager.RemoveHighlight(shipDesignTab);
                }    

                // Reopens a plain alpha-blend batch, draws the confirm dialog last so it sits on
                // top, and leaves the batch open for the caller.
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

                confirmDeleteShipDesign.Draw();   
                }
        }

        /// <summary>
        /// Restarts the opening animation from the existing bounds and clears the closing flag.
        /// Unlike Activate, it does not recompute the bounds.
        /// </summary>
        internal void Reactivate()
        {
            AnimateUsingExistingBounds(GameOptions.timerWindowAnimationFrames);

            closing = false;

        }

    }
}
