/*
 * Builds, updates and draws the shared top bar, five dropdown menus, resource icons, taskbar and
 * end turn button, and runs the popup and diplomacy event queues behind them. Initialize must run
 * first. It lays out the top line, then builds the dropdowns and their panels and the icons, and
 * ends by filling the save slot labels through SaveUpdate. Each frame HandleInput hands the mouse
 * in a fixed priority order to dialogs, queued popups, menus, taskbar and end turn. Draw,
 * DrawUIContents and DrawWindowsOpen then render the same static state. PopupInfo records one
 * queued dialog, and HandlePopupQueue turns the head entry into DialogPopup sections.
 */
namespace Predestination
{
    public static class MainUI
    {
        /// <summary>
        /// Bottom taskbar, created 5 px from the left edge and 105 scaled px above the screen
        /// bottom. HandleTaskbar passes it clicks only once taskbarAlpha has reached 1.
        /// </summary>
        public static TaskBar taskBar;
        /// <summary>
        /// The five top-bar dropdowns. When one of them reports "Open Menu" in HandleMenus, the
        /// other four are closed, so at most one stays open.
        /// </summary>
        public static MenuDropdown menuMenu;
        public static MenuDropdown coloniesMenu;
        public static MenuDropdown diplomacyMenu;
        public static MenuDropdown fleetMenu;
        public static MenuDropdown researchMenu;
        public static ColouredUIElement cluster;
        /// <summary>
        /// The four hex icons overlap, so Draw marks as hovered only the one whose centre is
        /// nearest the mouse, and HandleMenus reacts to clicks on the research and money icons.
        /// </summary>
        public static ColouredUIElement researchIcon;
        public static ColouredUIElement populationIcon;
        public static ColouredUIElement moneyIcon;
        public static ColouredUIElement commandIcon;
        /// <summary>
        /// BlurSwap exchanges the images of lineEdge and line with their noblur twins. Which pair
        /// holds the visible image therefore depends on how many times blur has been toggled.
        /// </summary>
        public static ColouredUIElement lineEdge;
        public static ColouredUIElement line;
        public static ColouredUIElement lineEdgeNoBlur;
        public static ColouredUIElement lineNoBlur;
        /// <summary>
        /// Created first in Initialize and moved to the bottom-right corner in every Draw.
        /// HandleInput and HandleEndTurn test clicks against its current bounds.
        /// </summary>
        public static ColouredUIElement endTurnButton;
        /// <summary>
        /// A click returns to the galaxy map from the planet screen, or exits the shipyard, when
        /// the player's race has the star map enabled.
        /// </summary>
        public static ColouredUIElement galaxyButton;
        /// <summary>
        /// Fade level of the taskbar, kept between 0 and 1 by HandleInput. It rises while no
        /// dropdown is open or opening and falls otherwise, and DrawUIContents uses it as the
        /// taskbar's alpha.
        /// </summary>
        public static float taskbarAlpha;
        public static System.Collections.Generic.List<DamageNumber> damageNumbers;
        /// <summary>
        /// Single dialog reused for every queued popup. HandlePopupQueue resets and refills it, and
        /// only does so while it is neither shown nor animating.
        /// </summary>
        public static DialogPopup dialogPopup;
        /// <summary>
        /// Recomputed in each HandleInput. It is true while the dialog popup is shown or animating,
        /// a popup is queued, or the victory window is open. When set, HandleMenus still runs, so
        /// windows keep animating, but it gets no clicks.
        /// </summary>
        public static bool menusDisabled;
        /// <summary>
        /// When true, HandleTaskbar still animates the taskbar but passes it no clicks.
        /// </summary>
        public static bool taskbarDisabled;
        public static ColouredUIElement criticalNumber;
        /// <summary>
        /// Alpha of the black strip Draw puts behind the top bar, read from the second value of
        /// UIDetails.txt. It stays 0 when that value does not parse.
        /// </summary>
        private static float uiTopBarBlackFactor;
        /// <summary>
        /// Elements Draw renders with the button colour each frame. Initialize adds only the top
        /// line to it.
        /// </summary>
        private static System.Collections.Generic.List<ColouredUIElement> uiElements;
        public static Microsoft.Xna.Framework.Graphics.Texture2D blank;
        public static Microsoft.Xna.Framework.Graphics.Texture2D blankwhite;
        private static Microsoft.Xna.Framework.Graphics.Effect blurEffect;
        public static Microsoft.Xna.Framework.Graphics.Texture2D resolveScreen;
        public static Microsoft.Xna.Framework.Graphics.Texture2D resolveScreen2;
        /// <summary>
        /// Open windows in stacking order. DrawWindowsOpen draws from index 0 upward, so the last
        /// entry is on top, and HandleMenus moves a clicked window to the end.
        /// </summary>
        public static System.Collections.Generic.List<Window> windowsOpen;
        /// <summary>
        /// Save and load tabs of the Menu dropdown. SaveUpdate rewrites their first nine buttons
        /// and headings in place, so the slot buttons must stay at indices 0 to 8.
        /// </summary>
        private static Panel savePanel;
        private static Panel loadPanel;
        /// <summary>
        /// Save names by slot, index 0 for slot 1, rebuilt by SaveUpdate. An empty slot holds an
        /// empty string. HandlePopupQueue reads it to prefill the name when overwriting a slot.
        /// </summary>
        public static System.Collections.Generic.List<string> saveStrings;
        /// <summary>
        /// Game time of the last end turn started by a single press. Key or button repeat only arms
        /// once 300 ms have passed since it.
        /// </summary>
        private static System.TimeSpan endturnRepeatTimer;
        /// <summary>
        /// Game time of the last repeated end turn. While the key or button is held, another turn
        /// ends each time 300 ms have passed since this value.
        /// </summary>
        private static System.TimeSpan repeatTimer;
        /// <summary>
        /// True once the 300 ms hold delay has passed. It is cleared on any frame where neither
        /// automatic ending nor a held key or button is active.
        /// </summary>
        private static bool repeatEndTurn;
        public static TooltipManager tooltips;
        /// <summary>
        /// Set at the end of Initialize. A later call to Initialize sees it and refreshes the newly
        /// built research panel.
        /// </summary>
        public static bool initialised;
        /// <summary>
        /// Set by UpdateEndTurnBlock when no research project is chosen yet one could be.
        /// HandleEndTurn then ignores end turn input, and Draw greys the button.
        /// </summary>
        private static bool endTurnBlocked;
        /// <summary>
        /// Toggled from the money icon in HandleMenus, closed whenever the shipyard is active, and
        /// drawn by Draw while activated or animating.
        /// </summary>
        public static TaxWindow taxWindow;
        public static string planetAttackedBombDamage;
        /// <summary>
        /// These six dirty flags are each consumed once by HandleMenus, which refreshes the
        /// matching colonies or fleet panel and clears the flag. While the end turn method is
        /// executing, the refresh waits for a later frame.
        /// </summary>
        public static bool uiUpdatePlanetEmpire;
        public static bool uiUpdatePlanetExplore;
        public static bool uiUpdatePlanetLeader;
        public static bool uiUpdateShipFleets;
        public static bool uiUpdateShipDesigns;
        public static bool uiUpdateShipCaptains;
        public static ColouredUIElement tutorialExitButton;
        /// <summary>
        /// Pending dialogs. HandlePopupQueue acts only on the head entry per call and removes it
        /// once handled, so entries are dealt with one at a time.
        /// </summary>
        public static System.Collections.Generic.List<PopupInfo> popupQueue;
        public static ColouredUIElement test1;
        public static ColouredUIElement test2;
        /// <summary>
        /// What a window's HandleInput returns when it took the input: Window while it shows,
        /// FleetCombatVictory (40 or more ends fleet combat input) on the frame it closes.
        /// </summary>
        public enum HandledWindow { Window = 1, FleetCombatVictory = 40 }
        /// <summary>
        /// Queues at the front, so the most recently added popup is shown before older ones still
        /// waiting.
        /// </summary>
        public static void AddPopupToOpenedQueue(MainUI.PopupInfo popupInfo)
        {
            MainUI.AddPopupToOpenedQueue(popupInfo, true);
        }
        /// <summary>
        /// Besides queueing, this sets Shared.interactedWithMenu. HandleInput skips menus, taskbar
        /// and end turn input while that flag is set, so the click that raised the popup does not
        /// also act on the UI beneath it.
        /// </summary>
        public static void AddPopupToOpenedQueue(MainUI.PopupInfo popupInfo, bool insertAtStart)
        {
            if (insertAtStart)
            {
                MainUI.popupQueue.Insert(0, popupInfo);
            }
            else
            {
                MainUI.popupQueue.Add(popupInfo);
            }
            Predestination.Shared.interactedWithMenu = true;
        }
        public static void PreInitialize()
        {
        }
        /// <summary>
        /// Builds every element from scratch, and the order of steps matters. line.bounds must be
        /// set before the Build*Menu calls, because each Generate takes the line height. savePanel
        /// must exist before SaveUpdate fills the slot labels at the end. The layout file
        /// Content/UIimages/&lt;UIName&gt;/UIDetails.txt is read early, and if it cannot be read
        /// the call throws with only the first few objects built.
        /// </summary>
        public static void Initialize()
        {
            MainUI.endTurnButton = new ColouredUIElement("End Turn Button", 0, 0);
            MainUI.tooltips = new TooltipManager(false);
            GameOptions.timerTooltipTimer = 1000;
            MainUI.windowsOpen = new System.Collections.Generic.List<Window>();
            MainUI.uiElements = new System.Collections.Generic.List<ColouredUIElement>();
            // At uiScale 1 on a 1080 px tall screen, the taskbar rectangle is x 5, y 975, 1000
            // wide and 100 high.
            MainUI.taskBar = new TaskBar(new Microsoft.Xna.Framework.Rectangle(5, GameOptions.screenHeight - (int)(Predestination.Shared.uiScale * 105f), (int)(Predestination.Shared.uiScale * 1000f), (int)(Predestination.Shared.uiScale * 100f)), false);
            MainUI.dialogPopup = new DialogPopup(false, false, true);
            // The queue must exist before anything calls AddPopupToOpenedQueue. HandleInput and
            // HandlePopupQueue both treat a null queue as empty.
            MainUI.popupQueue = new System.Collections.Generic.List<PopupInfo>();
            // UIDetails.txt holds comma-separated values. The first is extra horizontal spacing
            // between menu buttons, before scaling. The second is the opacity of the black strip
            // behind the top bar. The file must exist and contain at least one comma, or
            // ReadAllText or the index into details throws.
            string path = "Content/UIimages/" + GameOptions.UIName + "/UIDetails.txt";
            string text = System.IO.File.ReadAllText(path);
            string[] details = text.Split(new char[]
            {
                ','
            });
            int x = 0;
            MainUI.uiTopBarBlackFactor = 0f;
            // TryParse leaves x at 0 when the first value is not an integer, so menu buttons then
            // sit exactly one image width apart.
            int.TryParse(details[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x);
            float.TryParse(details[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out MainUI.uiTopBarBlackFactor);
            MainUI.galaxyButton = new ColouredUIElement("galaxyButton", 0, 0);
            MainUI.lineEdge = new ColouredUIElement("\\Menus\\LineEdge", 0, 0, 0, 0);
            MainUI.line = new ColouredUIElement("\\Menus\\Line", 0, 0, 0, 0);
            // Each dropdown is given the scaled height of the line image, and all five share the
            // same arguments apart from their label.
            MainUI.menuMenu = new MenuDropdown("Menu", 18, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.coloniesMenu = new MenuDropdown("Empire", 18, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.diplomacyMenu = new MenuDropdown("Diplomacy", 18, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.fleetMenu = new MenuDropdown("Fleet", 18, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.researchMenu = new MenuDropdown("Research", 18, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            // Spacing between button slots, taken from the Diplomacy button image. For example, a
            // 150 px image with spacing 10 at uiScale 1 gives a step of 160, so the slots start at
            // x 0, 160, 320, 480 and 640.
            int buttonStep = (int)((MainUI.diplomacyMenu.button.whiteImage.Width + x) * Predestination.Shared.uiScale);
            MainUI.moneyIcon = new ColouredUIElement("\\Money Hex Icon", 0, 0);
            // All menu buttons share the Menu button's size. They are laid out left to right at
            // multiples of buttonStep, starting at x 0.
            Microsoft.Xna.Framework.Rectangle menuButtonBounds = new Microsoft.Xna.Framework.Rectangle(0, 0, (int)(MainUI.menuMenu.button.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.menuMenu.button.whiteImage.Height * Predestination.Shared.uiScale));
            Microsoft.Xna.Framework.Rectangle slot1Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot1Bounds.Offset(buttonStep, 0);
            Microsoft.Xna.Framework.Rectangle slot2Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot2Bounds.Offset(buttonStep * 2, 0);
            Microsoft.Xna.Framework.Rectangle slot3Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot3Bounds.Offset(buttonStep * 3, 0);
            Microsoft.Xna.Framework.Rectangle slot4Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot4Bounds.Offset(buttonStep * 4, 0);
            Microsoft.Xna.Framework.Rectangle lineEdgeBounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, (int)(MainUI.lineEdge.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.lineEdge.whiteImage.Height * Predestination.Shared.uiScale));
            lineEdgeBounds.Offset(buttonStep * 4, 0);
            // The top line runs from x 0 to two money icon widths short of the right edge, leaving
            // room for the icon cluster. This is why a money icon is created above, before the
            // line is sized.
            Microsoft.Xna.Framework.Rectangle lineBounds = new Microsoft.Xna.Framework.Rectangle(0, 0, GameOptions.screenWidth - MainUI.moneyIcon.bounds.Width * 2, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            // Left to right, Menu is shown in slot 0, Fleet in slot 1, Diplomacy in slot 2, Empire
            // in slot 3 and Research in slot 4. For Empire and Diplomacy, originalBounds holds the
            // other button's slot (2 and 3), while bounds gives the slot each is drawn in.
            MainUI.menuMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            MainUI.menuMenu.button.bounds = menuButtonBounds;
            MainUI.coloniesMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot2Bounds.X, slot2Bounds.Y, slot2Bounds.Width, slot2Bounds.Height);
            MainUI.coloniesMenu.button.bounds = slot3Bounds;
            MainUI.diplomacyMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot3Bounds.X, slot3Bounds.Y, slot3Bounds.Width, slot3Bounds.Height);
            MainUI.diplomacyMenu.button.bounds = slot2Bounds;
            MainUI.fleetMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot1Bounds.X, slot1Bounds.Y, slot1Bounds.Width, slot1Bounds.Height);
            MainUI.fleetMenu.button.bounds = slot1Bounds;
            MainUI.researchMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot4Bounds.X, slot4Bounds.Y, slot4Bounds.Width, slot4Bounds.Height);
            MainUI.researchMenu.button.bounds = slot4Bounds;
            MainUI.line.mouseoverOnActivated = true;
            MainUI.line.bounds = lineBounds;
            MainUI.uiElements.Add(MainUI.line);
            MainUI.BuildMenuMenu();
            MainUI.BuildDiplomacyMenu();
            MainUI.BuildFleetMenu();
            MainUI.BuildResearchMenu();
            MainUI.BuildColoniesMenu();
            // On a first run initialised is false and the panel is left as constructed. On a
            // re-run the freshly built research panel is refreshed at once.
            if (MainUI.initialised)
            {
                ResearchPanel researchPanel = (ResearchPanel)MainUI.researchMenu.panels[0];
                researchPanel.Refresh(true);
            }
            // These noblur images are only texture holders. BlurSwap trades their textures with
            // line and lineEdge when the blur option changes.
            MainUI.lineEdgeNoBlur = new ColouredUIElement("\\Menus\\LineEdge noblur", 0, 0, 0, 0);
            MainUI.lineNoBlur = new ColouredUIElement("\\Menus\\Line noblur", 0, 0, 0, 0);
            MainUI.criticalNumber = new ColouredUIElement("", "\\Critical Number White", "", 0, 0, 0, 0);
            MainUI.cluster = new ColouredUIElement("\\Cluster", 0, 0, 0, 0);
            MainUI.cluster.mouseoverOnActivated = true;
            MainUI.researchIcon = new ColouredUIElement("\\Research Hex Icon", 0, 0, 0, 0);
            MainUI.populationIcon = new ColouredUIElement("\\Population Hex Icon", 0, 0, 0, 0);
            // moneyIcon was already created earlier only to measure its width for lineBounds. It is
            // created again here with explicit bounds arguments, and this is the instance that
            // stays in use.
            MainUI.moneyIcon = new ColouredUIElement("\\Money Hex Icon", 0, 0, 0, 0);
            MainUI.commandIcon = new ColouredUIElement("\\Command Hex Icon", 0, 0, 0, 0);
            MainUI.researchIcon.mouseoverOnActivated = true;
            MainUI.populationIcon.mouseoverOnActivated = true;
            MainUI.moneyIcon.mouseoverOnActivated = true;
            MainUI.commandIcon.mouseoverOnActivated = true;
            // The icons get empty text here. Draw later fills it and clears it again for money and
            // command, and draws those figures with its own text calls.
            MainUI.populationIcon.AddText(14f, true, "", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            MainUI.researchIcon.AddText(14f, true, "", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            MainUI.moneyIcon.AddText(14f, true, "", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            MainUI.commandIcon.AddText(14f, true, "", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            // The icons form a staggered group at the right edge. With a 1920 px screen and 100 px
            // wide icons at uiScale 1: cluster and research at x 1820, population at 1770, money
            // at 1720 and command at 1670. Population and command are dropped by 0.74 of an icon
            // height into a second row.
            MainUI.cluster.bounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(MainUI.cluster.whiteImage.Width * Predestination.Shared.uiScale), 0, (int)(MainUI.cluster.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.cluster.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.researchIcon.bounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(MainUI.researchIcon.whiteImage.Width * Predestination.Shared.uiScale), 0, (int)(MainUI.researchIcon.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.researchIcon.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.populationIcon.bounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(MainUI.populationIcon.whiteImage.Width * Predestination.Shared.uiScale * 1.5f), (int)(MainUI.populationIcon.whiteImage.Height * Predestination.Shared.uiScale * 0.74f), (int)(MainUI.populationIcon.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.populationIcon.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.moneyIcon.bounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(MainUI.moneyIcon.whiteImage.Width * Predestination.Shared.uiScale * 2f), 0, (int)(MainUI.moneyIcon.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.moneyIcon.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.commandIcon.bounds = new Microsoft.Xna.Framework.Rectangle(GameOptions.screenWidth - (int)(MainUI.commandIcon.whiteImage.Width * Predestination.Shared.uiScale * 2.5f), (int)(MainUI.commandIcon.whiteImage.Height * Predestination.Shared.uiScale * 0.74f), (int)(MainUI.commandIcon.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.commandIcon.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.tooltips.Register(MainUI.researchIcon, "<No Current Research>", "You are currently not researching anything. Click to open the Research pane.");
            MainUI.tooltips.Register(MainUI.moneyIcon, "Treasury:", "Shows how much money you have in your treasury. Click to set your empire's tax rate.");
            MainUI.tooltips.Register(MainUI.commandIcon, "Command Points:", "Shows how many command points your empire currently has. This limits the size of your fleet.");
            // The population icon is registered as the stardate, which matches the year Draw
            // prints on it.
            MainUI.tooltips.Register(MainUI.populationIcon, "Stardate:", "Shows the current Stardate. Each game turn on the galaxy map adds 0.1 standard stellar years.");
            MainUI.tutorialExitButton = new ColouredUIElement("FleetCombat\\Close Button", 0, 0);
            MainUI.tutorialExitButton.AddText(14f, "Exit Tutorial", new Microsoft.Xna.Framework.Color(0.8f, 0.8f, 0.8f, 1f), Microsoft.Xna.Framework.Color.White);
            // blank holds the black texture and blankwhite the white one. Draw uses blank, tinted
            // by uiTopBarBlackFactor, for the strip behind the top bar.
            MainUI.blank = Predestination.Shared.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("blankblack");
            MainUI.blankwhite = Predestination.Shared.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("blank");
            MainUI.taxWindow = new TaxWindow();
            // Fills the slot labels from disk. SaveUpdate returns without effect if savePanel is
            // null, so it depends on BuildMenuMenu having run above.
            MainUI.SaveUpdate();
            MainUI.initialised = true;
        }
        /// <summary>
        /// Builds the four tabs of the Menu dropdown: gameplay options at index 0, graphics options
        /// at 1, save slots at 2 and load slots at 3. The indices passed to AddPanel follow the
        /// label order given to Generate. Rows are stacked with a running y offset, so inserting a
        /// row moves every row below it.
        /// </summary>
        private static void BuildMenuMenu()
        {
            MainUI.menuMenu.Generate(new string[]
            {
                "Gameplay",
                "Graphics",
                "Save Game",
                "Load Game"
            }, MainUI.line.bounds.Height);
            Panel panel = new Panel(MainUI.menuMenu.bounds);
            // Margins are a tenth of the panel width. AddOptionCheckbox uses the margin both as
            // the left inset and as an extra top offset.
            int margin = panel.bounds.Width / 10;
            int y = 0;
            // This checkbox serves as a measuring template. Its height sets the row spacing for
            // both option tabs.
            Panel.CheckBox checkBox = new Panel.CheckBox(panel.bounds.Left + margin, panel.bounds.Top + margin * 2, "uiBlur", false);
            // The first row starts two checkbox heights down, on top of the margin that
            // AddOptionCheckbox adds.
            y = checkBox.checkbox.bounds.Height * 2;
            int distBetweenCheckBoxGroups = (int)(Predestination.Shared.uiScale * 10f);
            // Rows within a group advance by one checkbox height plus distBetweenCheckBoxGroups
            // (10 scaled px). A double checkbox height marks the gap before a new group, as after
            // Advanced Roads.
            MainUI.AddOptionCheckbox(panel, margin, y, checkBox, "gameplayAutoEndTurn", "Auto End Turn", "The End Turn button becomes a toggle button. Turns occur automatically until a notification appears.", null, false);
            y += checkBox.checkbox.bounds.Height + distBetweenCheckBoxGroups;
            MainUI.AddOptionCheckbox(panel, margin, y, checkBox, "gameplayAutoSave", "Enable Autosave", "The game will be saved to the Autosave slot every 40 turns.", null, false);
            y += checkBox.checkbox.bounds.Height + distBetweenCheckBoxGroups;
            MainUI.AddOptionCheckbox(panel, margin, y, checkBox, "planetScreenAdvancedRoadsEnabled", "Advanced Roads", "Build roads individually hex-by-hex instead of letting the AI automatically build roads for you.", null, false);
            y += checkBox.checkbox.bounds.Height * 2;
            MainUI.AddOptionCheckbox(panel, margin, y, checkBox, "gameplaySendOnlyExcessColonists", "Send Excess Population", "When a trade route is sending population to another planet, only send excess population that isn't needed to run the planet's infrastructure.", "Send Only Excess Population", false);
            y += checkBox.checkbox.bounds.Height + distBetweenCheckBoxGroups;
            MainUI.AddOptionCheckbox(panel, margin, y, checkBox, "gameplayAutoWormholes", "Use Wormholes", "When moving a fleet, if there is a shorter route to the destination via a wormhole, the fleet will automatically use it.", "Automatically use Wormholes", false);
            y += checkBox.checkbox.bounds.Height;
            // A larger gap of 100 scaled px separates the checkboxes from the volume sliders.
            y += (int)(100f * Predestination.Shared.uiScale);
            // Each slider gets a grey label above it. The labels are added with AddButton, so they
            // count among the panel's buttons.
            ColouredUIElement musicLabel = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", margin, y);
            musicLabel.mouseoverOnActivated = true;
            panel.AddButton(musicLabel, "Music Volume", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            // AddText applies to the button that AddButton just appended, found as the last entry
            // of panel.buttons.
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Music Volume", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            y += musicLabel.bounds.Height;
            // Each volume slider has 20 notches and is tied to the option named by the string
            // argument.
            MainUI.AddOptionSlider(panel, margin, y, "musicVolume", 20, "Music Volume", "Set the volume of the music using this slider.");
            // The next label starts below the slider just added, read back as the last slider,
            // plus 10 scaled px.
            y += panel.sliders[panel.sliders.Count - 1].sliderBackground.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            ColouredUIElement soundLabel = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", margin, y);
            soundLabel.mouseoverOnActivated = true;
            panel.AddButton(soundLabel, "Sound Volume", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Sound Volume", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            y += soundLabel.bounds.Height;
            MainUI.AddOptionSlider(panel, margin, y, "soundVolume", 20, "Sound Volume", "Set the volume of the sound effects using this slider.");
            y += panel.sliders[panel.sliders.Count - 1].sliderBackground.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            ColouredUIElement voiceLabel = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", margin, y);
            voiceLabel.mouseoverOnActivated = true;
            panel.AddButton(voiceLabel, "Voiceover Volume", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Voice Volume", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            y += voiceLabel.bounds.Height;
            MainUI.AddOptionSlider(panel, margin, y, "voiceVolume", 20, "Voice Volume", "Set the volume of all voiceovers using this slider.");
            y += panel.sliders[panel.sliders.Count - 1].sliderBackground.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            y += (int)(100f * Predestination.Shared.uiScale);
            // The four action buttons share one image. Their AddButton names match the strings
            // MenuAction checks for: Quick Load, Report Bugs, Give Feedback and Exit to Main Menu.
            ColouredUIElement menuButton = new ColouredUIElement("\\Menus\\Menu\\Quit", margin, y);
            panel.AddButton(menuButton, "Quick Load", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Quick Load ", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            y += menuButton.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            menuButton = new ColouredUIElement("\\Menus\\Menu\\Quit", margin, y);
            panel.AddButton(menuButton, "Report Bugs", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Report Bugs", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            y += menuButton.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            menuButton = new ColouredUIElement("\\Menus\\Menu\\Quit", margin, y);
            panel.AddButton(menuButton, "Give Feedback", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Give Feedback", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            y += menuButton.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            menuButton = new ColouredUIElement("\\Menus\\Menu\\Quit", margin, y);
            panel.AddButton(menuButton, "Exit to Main Menu", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            panel.buttons[panel.buttons.Count - 1].AddText(12f, true, "Exit to Main Menu", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            y += menuButton.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            MainUI.menuMenu.AddPanel(panel, 0);
            // The graphics tab reuses the measuring checkbox and restarts y at two checkbox
            // heights.
            Panel panel2 = new Panel(MainUI.menuMenu.bounds);
            margin = panel2.bounds.Width / 10;
            y = checkBox.checkbox.bounds.Height * 2;
            MainUI.AddOptionCheckbox(panel2, margin, y, checkBox, "galaxyScreenShowSensorSpheres", "Show Sensor Range", "Display a coloured sphere around each star showing the limits of your sensor range.", "Show Sensor Range", false);
            y += checkBox.checkbox.bounds.Height + distBetweenCheckBoxGroups;
            MainUI.AddOptionCheckbox(panel2, margin, y, checkBox, "galaxyScreenShowStarChartPlane", "Show Galaxy Plane", "Display the galaxy plane to give a visual point of reference for judging star depth.", null, false);
            y += checkBox.checkbox.bounds.Height + distBetweenCheckBoxGroups;
            MainUI.AddOptionCheckbox(panel2, margin, y, checkBox, "galaxyScreenShowTradeRoutes", "Show Trade Routes", "Display all inter-system trade routes as lines on the galaxy map.", null, false);
            y += checkBox.checkbox.bounds.Height * 2;
            MainUI.AddOptionCheckbox(panel2, margin, y, checkBox, "graphicsBorderlessRESETADAPTOR", "Borderless Window", "Toggle borderless or bordered window.", null, false);
            y += checkBox.checkbox.bounds.Height * 2;
            y += (int)(100f * Predestination.Shared.uiScale);
            ColouredUIElement starLinesLabel = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", margin, y);
            starLinesLabel.mouseoverOnActivated = true;
            panel2.AddButton(starLinesLabel, "Star Lines", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            panel2.buttons[panel2.buttons.Count - 1].AddText(12f, true, "Star Lines", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            y += starLinesLabel.bounds.Height;
            MainUI.AddOptionSlider(panel2, margin, y, "galaxyScreenStarHeightLineAlpha", 20, "Star Lines", "Change the brightness of lines between stars and the galactic plane.");
            y += panel2.sliders[panel2.sliders.Count - 1].sliderBackground.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            ColouredUIElement nameFadeLabel = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", margin, y);
            nameFadeLabel.mouseoverOnActivated = true;
            panel2.AddButton(nameFadeLabel, "Star Name Fade", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            panel2.buttons[panel2.buttons.Count - 1].AddText(12f, true, "Star Name Fade", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            y += nameFadeLabel.bounds.Height;
            MainUI.AddOptionSlider(panel2, margin, y, "galaxyScreenStarNameFadeFactor", 20, "Star Name Fade", "Change the distance at which uncolonised star names fade out");
            y += panel2.sliders[panel2.sliders.Count - 1].sliderBackground.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            ColouredUIElement nameSizeLabel = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", margin, y);
            nameSizeLabel.mouseoverOnActivated = true;
            panel2.AddButton(nameSizeLabel, "Star Name Size", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            panel2.buttons[panel2.buttons.Count - 1].AddText(12f, true, "Star Name Size", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f));
            y += nameSizeLabel.bounds.Height;
            MainUI.AddOptionSlider(panel2, margin, y, "galaxyScreenStarNameSizeFactor", 20, "Star Name Size", "Change the size of the star names on the galaxy map");
            y += panel2.sliders[panel2.sliders.Count - 1].sliderBackground.bounds.Height + (int)(10f * Predestination.Shared.uiScale);
            y += (int)(100f * Predestination.Shared.uiScale);
            MainUI.menuMenu.AddPanel(panel2, 1);
            // Save tab layout is eight manual slots, then a greyed autosave slot, each followed by
            // a heading that SaveUpdate fills with version text. Headings and slot buttons are
            // added in the same order, so heading k belongs to slot k + 1.
            MainUI.savePanel = new Panel(MainUI.menuMenu.bounds);
            int slot = 0;
            // topMargin is the top margin and slotGap both the left margin and the vertical gap between
            // slots. For example, at uiScale 1 with 60 px slots, slot k (counting from 0) has its
            // top at panel top + 15 + k * 68.
            int topMargin = (int)(Predestination.Shared.uiScale * 15f);
            int slotGap = (int)(Predestination.Shared.uiScale * 8f);
            // The first slot sits directly at the top margin. Later slots use the formula above,
            // with slot counting those already placed.
            ColouredUIElement saveSlot1 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin);
            MainUI.savePanel.AddButton(saveSlot1, "Save Game In Slot 1", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            // The heading sits 64 scaled px left of the slot's right edge and 7 above its bottom,
            // centred on both axes. Its text stays empty until SaveUpdate runs.
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot2 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot2, "Save Game In Slot 2", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot3 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot3, "Save Game In Slot 3", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot4 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot4, "Save Game In Slot 4", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot5 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot5, "Save Game In Slot 5", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot6 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot6, "Save Game In Slot 6", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot7 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot7, "Save Game In Slot 7", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement saveSlot8 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin + slot * (saveSlot1.bounds.Height + slotGap));
            MainUI.savePanel.AddButton(saveSlot8, "Save Game In Slot 8", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            // The autosave slot gets twice the top margin, so it sits one extra margin below slot
            // 8. At uiScale 1 with 60 px slots its top is at panel top + 30 + 8 * 68 = 574.
            ColouredUIElement saveSlot9 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.savePanel.bounds.Left + slotGap, MainUI.savePanel.bounds.Top + topMargin * 2 + slot * (saveSlot1.bounds.Height + slotGap));
            // The autosave button is named "Nothing", a string MenuAction does not act on, and it
            // is greyed. So the autosave slot cannot be written from this tab.
            MainUI.savePanel.AddButton(saveSlot9, "Nothing", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            saveSlot9.grayedOut = true;
            MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.menuMenu.AddPanel(MainUI.savePanel, 2);
            MainUI.tooltips.Register(saveSlot9, "Autosave", "The game automatically saves into this slot every 40 turns. You can't manually overwrite this save game file.");
            MainUI.savePanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.savePanel.buttons[MainUI.savePanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            // Delete buttons are added after all slot buttons, so buttons[0] to buttons[8] are
            // still the nine slots while this loop runs. Each small cancel button sits at its
            // slot's bottom-left corner and is named with the 1-based slot number that MenuAction
            // parses.
            for (int i = 0; i < 9; i++)
            {
                ColouredUIElement deleteButton = new ColouredUIElement("\\Tiny Cancel Button", 0, 0);
                int x2 = MainUI.savePanel.buttons[i].bounds.X;
                int y2 = MainUI.savePanel.buttons[i].bounds.Bottom - deleteButton.bounds.Height;
                deleteButton.bounds = new Microsoft.Xna.Framework.Rectangle(x2, y2, deleteButton.bounds.Width, deleteButton.bounds.Height);
                // The element was built at 0,0, so bounds, originalBounds and finalBounds are all
                // set to the placed rectangle.
                deleteButton.originalBounds = deleteButton.bounds;
                deleteButton.finalBounds = deleteButton.bounds;
                MainUI.tooltips.Register(deleteButton, "Delete Save Game", "Click this button to delete the save game in slot " + (i + 1) + ".");
                MainUI.savePanel.AddButton(deleteButton, "Delete Game In Slot " + (i + 1), "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            }
            // The load tab mirrors the save tab, using the same topMargin and slotGap. Its slot 9,
            // however, is a real "Load Game In Slot 9" button for loading the autosave.
            MainUI.loadPanel = new Panel(MainUI.menuMenu.bounds);
            slot = 0;
            ColouredUIElement loadSlot1 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin);
            slot = 0;
            MainUI.loadPanel.AddButton(loadSlot1, "Load Game In Slot 1", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot2 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot2, "Load Game In Slot 2", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot3 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot3, "Load Game In Slot 3", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot4 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot4, "Load Game In Slot 4", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot5 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot5, "Load Game In Slot 5", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot6 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot6, "Load Game In Slot 6", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot7 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot7, "Load Game In Slot 7", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot8 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot8, "Load Game In Slot 8", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            ColouredUIElement loadSlot9 = new ColouredUIElement("\\Menus\\Menu\\emptyslot", MainUI.loadPanel.bounds.Left + slotGap, MainUI.loadPanel.bounds.Top + topMargin * 2 + slot * (loadSlot1.bounds.Height + slotGap));
            MainUI.loadPanel.AddButton(loadSlot9, "Load Game In Slot 9", "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].AddText(12f, true, "Empty", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            slot++;
            MainUI.menuMenu.AddPanel(MainUI.loadPanel, 3);
            MainUI.tooltips.Register(loadSlot9, "Load Last Autosave", "Return to the last autosave point. The game automatically saves into this slot every 40 turns.");
            MainUI.loadPanel.AddHeading(10f, "", new Microsoft.Xna.Framework.Vector2(MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Right - Predestination.Shared.uiScale * 64f, MainUI.loadPanel.buttons[MainUI.loadPanel.buttons.Count - 1].bounds.Bottom - Predestination.Shared.uiScale * 7f), 0f, Predestination.Shared.CentreAxis.bothAxes, Microsoft.Xna.Framework.Color.White, true, 0);
            // Placement matches the save tab's delete buttons, and deleting from either tab goes
            // through the same MenuAction case.
            for (int j = 0; j < 9; j++)
            {
                ColouredUIElement colouredUIElement27 = new ColouredUIElement("\\Tiny Cancel Button", 0, 0);
                int x3 = MainUI.loadPanel.buttons[j].bounds.X;
                int y3 = MainUI.loadPanel.buttons[j].bounds.Bottom - colouredUIElement27.bounds.Height;
                colouredUIElement27.bounds = new Microsoft.Xna.Framework.Rectangle(x3, y3, colouredUIElement27.bounds.Width, colouredUIElement27.bounds.Height);
                colouredUIElement27.originalBounds = colouredUIElement27.bounds;
                colouredUIElement27.finalBounds = colouredUIElement27.bounds;
                MainUI.tooltips.Register(colouredUIElement27, "Delete Save Game", "Click this button to delete the save game in slot " + (j + 1) + ".");
                MainUI.loadPanel.AddButton(colouredUIElement27, "Delete Game In Slot " + (j + 1), "", new Microsoft.Xna.Framework.Color(0.7f, 0.7f, 0.7f, 1f), Microsoft.Xna.Framework.Color.White);
            }
        }
        /// <summary>
        /// Passes x and y straight to the slider. AddOptionCheckbox, by contrast, adds the panel's
        /// left and top edges itself.
        /// </summary>
        private static void AddOptionSlider(Panel optionsPanel, int x, int y, string variableName, int numNotches, string name, string description)
        {
            Panel.Slider slider = new Panel.Slider(x, y, variableName, numNotches);
            slider.SetTooltip(name, description);
            optionsPanel.AddSlider(slider);
        }
        /// <summary>
        /// Adds a checkbox tied to gameOption and a label to its right. The checkbox lands at panel
        /// left + wid and panel top + wid + hei, so wid is both the left inset and an extra top
        /// offset. When header is null the label falls back to name.
        /// </summary>
        private static void AddOptionCheckbox(Panel optionsPanel, int wid, int hei, Panel.CheckBox blurcheckbox, string gameOption, string name, string description, string header, bool smallcheckbox)
        {
            if (header == null)
            {
                header = name;
            }
            Panel.CheckBox checkBox = new Panel.CheckBox(optionsPanel.bounds.Left + wid, optionsPanel.bounds.Top + wid + hei, gameOption, smallcheckbox);
            checkBox.SetTooltip(name, description);
            optionsPanel.AddCheckBox(checkBox, 0);
            // The label starts wid px right of the checkbox and is as tall as it. Its width runs
            // from the checkbox's right edge to the panel's right edge.
            Panel.TextBox textBox = new Panel.TextBox(10f, true, header, new Microsoft.Xna.Framework.Rectangle(checkBox.checkbox.bounds.Right + wid, checkBox.checkbox.bounds.Y, optionsPanel.bounds.Right - checkBox.checkbox.bounds.Right, checkBox.checkbox.bounds.Height), Microsoft.Xna.Framework.Color.White, true, Predestination.Shared.CentreAxis.yAxis);
            optionsPanel.AddTextBox(textBox, 0);
        }
        /// <summary>
        /// Panel indices 0 to 2 must stay in this order, because HandleMenus casts
        /// coloniesMenu.panels[0], [1] and [2] to these three types when refreshing.
        /// </summary>
        private static void BuildColoniesMenu()
        {
            MainUI.coloniesMenu.Generate(new string[]
            {
                "Your Planets",
                "Exploration",
                "Planet Leaders"
            }, MainUI.line.bounds.Height);
            PlanetEmpirePanel pnl = new PlanetEmpirePanel(MainUI.coloniesMenu.bounds);
            MainUI.coloniesMenu.AddPanel(pnl, 0);
            PlanetExplorePanel pnl2 = new PlanetExplorePanel(MainUI.coloniesMenu.bounds);
            MainUI.coloniesMenu.AddPanel(pnl2, 1);
            PlanetLeaderPanel pnl3 = new PlanetLeaderPanel(MainUI.coloniesMenu.bounds);
            MainUI.coloniesMenu.AddPanel(pnl3, 2);
        }
        private static void BuildDiplomacyMenu()
        {
            MainUI.diplomacyMenu.Generate(new string[]
            {
                "Diplomacy",
                "Galactic Council"
            }, MainUI.line.bounds.Height);
            DiplomacyPanel pnl = new DiplomacyPanel(MainUI.diplomacyMenu.bounds);
            MainUI.diplomacyMenu.AddPanel(pnl, 0);
            CouncilPanel pnl2 = new CouncilPanel(MainUI.diplomacyMenu.bounds);
            MainUI.diplomacyMenu.AddPanel(pnl2, 1);
        }
        /// <summary>
        /// HandleMenus casts fleetMenu.panels[0] to [2] to FleetPanel, ShipDesignPanel and
        /// ShipCaptainPanel, so the order here is fixed.
        /// </summary>
        private static void BuildFleetMenu()
        {
            MainUI.fleetMenu.Generate(new string[]
            {
                "Manage Fleets",
                "Ship Designs",
                "Ship Captains"
            }, MainUI.line.bounds.Height);
            FleetPanel pnl = new FleetPanel(MainUI.fleetMenu.bounds);
            MainUI.fleetMenu.AddPanel(pnl, 0);
            ShipDesignPanel pnl2 = new ShipDesignPanel(MainUI.fleetMenu.bounds);
            MainUI.fleetMenu.AddPanel(pnl2, 1);
            ShipCaptainPanel pnl3 = new ShipCaptainPanel(MainUI.fleetMenu.bounds);
            MainUI.fleetMenu.AddPanel(pnl3, 2);
        }
        /// <summary>
        /// Research has no tab labels. Its single ResearchPanel at index 0 is the panel Initialize
        /// refreshes on re-runs.
        /// </summary>
        private static void BuildResearchMenu()
        {
            MainUI.researchMenu.Generate(new string[0], MainUI.line.bounds.Height);
            ResearchPanel pnl = new ResearchPanel(MainUI.researchMenu.bounds);
            MainUI.researchMenu.AddPanel(pnl, 0);
        }
        /// <summary>
        /// Draws the dialog popup, then either the victory window or, when no victory window
        /// exists, every open window in stacking order. With justStencillableParts only window
        /// backgrounds are drawn and the dialog is drawn as if inactive. isActive is restored
        /// straight after, so input handling sees no change.
        /// </summary>
        public static void DrawWindowsOpen(bool justStencillableParts)
        {
            if (MainUI.dialogPopup.isActive || MainUI.dialogPopup.animating)
            {
                if (justStencillableParts)
                {
                    bool isActive = MainUI.dialogPopup.isActive;
                    MainUI.dialogPopup.isActive = false;
                    MainUI.dialogPopup.Draw();
                    MainUI.dialogPopup.isActive = isActive;
                }
                else
                {
                    MainUI.dialogPopup.Draw();
                }
            }
            if (Predestination.Shared.victoryWindow != null)
            {
                if (Predestination.Shared.victoryWindow.open)
                {
                    Predestination.Shared.victoryWindow.Draw(justStencillableParts);
                }
            }
            else if (MainUI.windowsOpen.Count > 0)
            {
                for (int i = 0; i < MainUI.windowsOpen.Count; i++)
                {
                    // Alpha is 0.01 + transition^4, so windows stay nearly invisible for most of
                    // the fade. For example, transition 0.5 gives 0.0725 and 0.9 gives about
                    // 0.666. Transition 1 gives 1.01, which the Color conversion clamps to 1.
                    Microsoft.Xna.Framework.Color colour = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(1f, 1f, 1f, 0.01f + (float)System.Math.Pow(MainUI.windowsOpen[i].transition, 4.0)));
                    Microsoft.Xna.Framework.Color colour2 = new Microsoft.Xna.Framework.Color(new Microsoft.Xna.Framework.Vector4(GameOptions.uiColour.R, GameOptions.uiColour.G, GameOptions.uiColour.B, 0.01f + (float)System.Math.Pow(MainUI.windowsOpen[i].transition, 4.0)));
                    if (justStencillableParts)
                    {
                        MainUI.windowsOpen[i].background.Draw(colour, colour2, 0);
                    }
                    else
                    {
                        MainUI.windowsOpen[i].Draw(colour, colour2);
                    }
                }
            }
        }
        /// <summary>
        /// Routes one frame of input through the UI layers in a fixed priority order, returning
        /// early wherever a higher layer owns the frame. Every parameter is passed by ref, but none
        /// is reassigned here. The taskbar fade at the end is updated only on frames that get that
        /// far.
        /// </summary>
        public static void HandleInput(GameScreen callingScreen, ref Microsoft.Xna.Framework.GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // The tutorial exit button is checked before everything else, at the position Draw
            // last moved it to. Clicking it drops every tutorial and leaves for the main menu.
            if (TutorialPopup.tutorials.Count > 0 && MainUI.tutorialExitButton.bounds.Contains(x, y) && click)
            {
                TutorialPopup.opened = false;
                TutorialPopup.opening = false;
                TutorialPopup.closing = false;
                TutorialPopup.tutorials.Clear();
                MainUI.MenuAction("Exit to Main Menu");
                return;
            }
            // While the end turn method runs, the only input accepted is switching automatic turn
            // ending off, with T, Space or a click on the end turn button. That works only when
            // auto end turn is on and currently running.
            if (Predestination.Shared.executingEndTurnMethod)
            {
                if (GameOptions.gameplayAutoEndTurn && GameOptions.PRIVATEendingTurnsAutomatically && (((KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.T) || KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Space)) || (MainUI.endTurnButton.Contains(x, y) && click))))
                {
                    GameOptions.PRIVATEendingTurnsAutomatically = !GameOptions.PRIVATEendingTurnsAutomatically;
                }
                return;
            }
            // menusDisabled starts false on each frame and is set by any of the three blocking
            // conditions below.
            MainUI.menusDisabled = false;
            if (MainUI.dialogPopup != null && (MainUI.dialogPopup.isActive || MainUI.dialogPopup.animating))
            {
                MainUI.menusDisabled = true;
            }
            if (MainUI.popupQueue != null && MainUI.popupQueue.Count > 0)
            {
                MainUI.menusDisabled = true;
            }
            if (Predestination.Shared.victoryWindow != null && Predestination.Shared.victoryWindow.open)
            {
                MainUI.menusDisabled = true;
            }
            // When the diplomacy screen is up it takes all input, so neither the dialog popup nor
            // the queues are read.
            if (DiplomacyScreen.instance != null && DiplomacyScreen.instance.IsActive)
            {
                return;
            }
            if (MainUI.dialogPopup != null)
            {
                // The dialog gets input first. The victory window receives input only once the
                // dialog is closed and finished animating, and the final -1 is forwarded as is.
                DialogResult dialogResult = MainUI.dialogPopup.HandleInput();
                if (!MainUI.dialogPopup.isActive && !MainUI.dialogPopup.animating && Predestination.Shared.victoryWindow != null && Predestination.Shared.victoryWindow.open)
                {
                    Predestination.Shared.victoryWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif, -1);
                }
            }
            // Queued popups wait while fleet combat shows any explosion whose type is not a
            // temporal rift or rift hole. The head of the queue is handled only when there are no
            // explosions or all are of those two types.
            if (MainUI.popupQueue != null && MainUI.popupQueue.Count > 0)
            {
                if (Predestination.FleetCombat.instance != null && Predestination.FleetCombat.instance.IsActive && Predestination.FleetCombat.instance.explosions != null && Predestination.FleetCombat.instance.explosions.Count > 0)
                {
                    for (int i = 0; i < Predestination.FleetCombat.instance.explosions.Count; i++)
                    {
                        if (Predestination.FleetCombat.instance.explosions[i].type != Nebula.NebulaType.TemporalRift && Predestination.FleetCombat.instance.explosions[i].type != Nebula.NebulaType.TemporalRiftHole)
                        {
                            return;
                        }
                    }
                }
                MainUI.HandlePopupQueue();
            }
            // From here on, input continues only on screens other than fleet combat, and only
            // while a diplomacy screen instance exists and is inactive. The main menu also stops
            // right after tooltips.
            if (callingScreen.GetType() == typeof(Predestination.FleetCombat))
            {
                return;
            }
            if (DiplomacyScreen.instance == null || DiplomacyScreen.instance.IsActive)
            {
                return;
            }
            MainUI.tooltips.HandleInput(x, y, click, rightClick, false);
            if (callingScreen == Predestination.MainMenuScreen.instance)
            {
                return;
            }
            // Diplomacy events, the end turn block and menu animation are updated on every frame
            // that reaches this point, whatever the value of interactedWithMenu.
            MainUI.HandleDiplomacyQueue();
            MainUI.UpdateEndTurnBlock();
            MainUI.AnimateMenus();
            // When Shared.interactedWithMenu is set, menus, taskbar and end turn are skipped for
            // this frame. If menus are disabled, HandleMenus still runs with every button false,
            // so open windows keep animating and pending panel refreshes still happen.
            if (!Predestination.Shared.interactedWithMenu)
            {
                if (MainUI.menusDisabled)
                {
                    MainUI.HandleMenus(false, false, false, false, false, x, y, xdif, ydif, scrolldif, false);
                }
                else
                {
                    MainUI.HandleMenus(click, leftmousedown, clickRelease, rightClick, rightmousedown, x, y, xdif, ydif, scrolldif, doubleClick);
                }
                if (MainUI.taskbarDisabled)
                {
                    MainUI.HandleTaskbar(false, false, false, x, y);
                }
                else
                {
                    MainUI.HandleTaskbar(click, leftmousedown, rightClick, x, y);
                }
                MainUI.HandleEndTurn(click, leftmousedown, x, y);
            }
            // The end turn button wins where the two overlap, since Draw places the galaxy button
            // a quarter of its width over it. From a planet screen the switch happens only once
            // its transition has finished. From the shipyard, either path simply exits the screen.
            if (!MainUI.endTurnButton.Contains(x, y) && Level.races[Level.myRace].enableStarMap && MainUI.galaxyButton.Contains(x, y) && !MainUI.galaxyButton.grayedOut && click)
            {
                Explosion.Reset();
                if (callingScreen == PlanetScreen.instance && PlanetScreen.instance.TransitionPosition == 0f)
                {
                    Predestination.Shared.SwitchToGalaxyScreen();
                }
                else if (callingScreen == Predestination.ShipYardScreen.instance)
                {
                    if (Predestination.ShipYardScreen.instance.previousPlanet != null)
                    {
                        Predestination.ShipYardScreen.instance.ExitScreen();
                        return;
                    }
                    Predestination.ShipYardScreen.instance.ExitScreen();
                    return;
                }
            }
            // While no dropdown is open or opening, the taskbar fades in by an additive and then a
            // multiplicative step, and otherwise fades out the same way. With animMult 1 from 0:
            // 0.01, then 0.0105; next frame 0.0205, then about 0.0215. The steps grow as the value
            // rises and are clamped to 0..1 below.
            if (!MainUI.menuMenu.openingMenu && !MainUI.menuMenu.menuOpen && !MainUI.researchMenu.openingMenu && !MainUI.researchMenu.menuOpen && !MainUI.coloniesMenu.openingMenu && !MainUI.coloniesMenu.menuOpen && !MainUI.fleetMenu.openingMenu && !MainUI.fleetMenu.menuOpen && !MainUI.diplomacyMenu.openingMenu && !MainUI.diplomacyMenu.menuOpen)
            {
                MainUI.taskbarAlpha += 0.01f * Predestination.Shared.animMult;
                MainUI.taskbarAlpha *= 1f + 0.05f * Predestination.Shared.animMult;
            }
            else
            {
                MainUI.taskbarAlpha *= 1f - 0.05f * Predestination.Shared.animMult;
                MainUI.taskbarAlpha -= 0.01f * Predestination.Shared.animMult;
            }
            if (MainUI.taskbarAlpha <= 0f)
            {
                MainUI.taskbarAlpha = 0f;
            }
            if (MainUI.taskbarAlpha >= 1f)
            {
                MainUI.taskbarAlpha = 1f;
            }
        }
        /// <summary>
        /// Blocks ending the turn when the player has no current research project but at least one
        /// technology could be chosen by hand. Such a technology is not locked, not fully
        /// researched, not a synergy or improvement, selectable manually and not locked by its tech
        /// path. If nothing qualifies the block is lifted, so a finished tree never stops the turn.
        /// </summary>
        private static void UpdateEndTurnBlock()
        {
            MainUI.endTurnBlocked = false;
            // The scan of the technology tree below only runs when there is no current research
            // project.
            if (Level.races[Level.myRace].currentResearchProject == null)
            {
                MainUI.endTurnBlocked = true;
            }
            if (!MainUI.endTurnBlocked)
            {
                return;
            }
            bool anyPickable = false;
            for (int i = 0; i < Level.races[Level.myRace].researchFields.Count - 1; i++)
            {
                for (int j = 0; j < Level.races[Level.myRace].researchFields[i].eras.Count; j++)
                {
                    for (int k = 0; k < Level.races[Level.myRace].researchFields[i].eras[j].blocks.Count; k++)
                    {
                        for (int l = 0; l < Level.races[Level.myRace].researchFields[i].eras[j].blocks[k].technologies.Length; l++)
                        {
                            Technology technology = Level.races[Level.myRace].researchFields[i].eras[j].blocks[k].technologies[l];
                            if (technology != null && !technology.locked && technology.researchPoints < technology.researchPointCost && !technology.synergy && !technology.improvement && !technology.cantselectmanually && !technology.lockedByTechPath)
                            {
                                anyPickable = true;
                            }
                        }
                    }
                }
            }
            if (!anyPickable)
            {
                MainUI.endTurnBlocked = false;
            }
        }
        /// <summary>
        /// Resolves at most one event per call, the head of Level.diplomacyQueue, and removes it at
        /// the end. It waits while the diplomacy screen is active or still transitioning
        /// (TransitionPosition below 1). The steps run in order: favour penalty and reaction,
        /// treaty breaking, war or surrender, opening the diplomacy screen for the player, and
        /// settling deals between AI races with a random roll.
        /// </summary>
        public static void HandleDiplomacyQueue()
        {
            if (DiplomacyScreen.instance.IsActive || DiplomacyScreen.instance.TransitionPosition < 1f)
            {
                return;
            }
            if (Level.diplomacyQueue.Count > 0)
            {
                // First contact passes the event's firstContactFavour to DiplomaticPenalty, and no
                // reaction check follows.
                if (Level.diplomacyQueue[0].firstContactCondition != Diplomacy.Event.FirstContactCondition.None)
                {
                    Level.races[Level.diplomacyQueue[0].raceTarget].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.FirstContact, Level.diplomacyQueue[0].firstContactFavour, Level.diplomacyQueue[0].raceOrigin, -1);
                }
                else if (Level.diplomacyQueue[0].spyCaught)
                {
                    // A caught spy passes a penalty of -10, or -25 when the target already holds a
                    // spy mission lock against the origin. The origin's favour toward the target
                    // decides the reaction: below 10 break every treaty and declare war, below 25
                    // break every treaty, below 50 a coin flip may break one. For example, favour
                    // 30 with a roll of 0.4 breaks one random treaty if any exist.
                    int spyPenalty = -10;
                    if (Level.races[Level.diplomacyQueue[0].raceTarget].spyMissionLock[Level.diplomacyQueue[0].raceOrigin] > 0)
                    {
                        spyPenalty = -25;
                    }
                    Level.races[Level.diplomacyQueue[0].raceTarget].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.SpyCaught, spyPenalty, Level.diplomacyQueue[0].raceOrigin, 100);
                    if (Level.races[Level.diplomacyQueue[0].raceOrigin].favour[Level.diplomacyQueue[0].raceTarget] < 10f)
                    {
                        // War is only flagged here. The war steps further below run for any event
                        // whose declareWar is set.
                        Diplomacy.Event e = Level.diplomacyQueue[0];
                        System.Collections.Generic.List<Diplomacy.Treaty> breakTreaties = Level.WorkOutTreatiesBetweenTwoRaces(e.raceTarget, e.raceOrigin);
                        Level.diplomacyQueue[0].breakTreaties = breakTreaties;
                        Level.diplomacyQueue[0].declareWar = true;
                    }
                    else if (Level.races[Level.diplomacyQueue[0].raceOrigin].favour[Level.diplomacyQueue[0].raceTarget] < 25f)
                    {
                        Diplomacy.Event e2 = Level.diplomacyQueue[0];
                        System.Collections.Generic.List<Diplomacy.Treaty> breakTreaties2 = Level.WorkOutTreatiesBetweenTwoRaces(e2.raceTarget, e2.raceOrigin);
                        Level.diplomacyQueue[0].breakTreaties = breakTreaties2;
                    }
                    else if (Level.races[Level.diplomacyQueue[0].raceOrigin].favour[Level.diplomacyQueue[0].raceTarget] < 50f)
                    {
                        if (Predestination.Shared.random.NextDouble() < 0.5)
                        {
                            Diplomacy.Event e3 = Level.diplomacyQueue[0];
                            System.Collections.Generic.List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(e3.raceTarget, e3.raceOrigin);
                            // A fresh list replaces any earlier one, so at most one treaty is
                            // broken, picked uniformly from those between the two races.
                            Level.diplomacyQueue[0].breakTreaties = new System.Collections.Generic.List<Diplomacy.Treaty>();
                            if (treaties.Count > 0)
                            {
                                Level.diplomacyQueue[0].breakTreaties.Add(treaties[Predestination.Shared.random.Next(0, treaties.Count)]);
                            }
                        }
                    }
                }
                else if (Level.diplomacyQueue[0].claimViolated)
                {
                    // A violated star claim passes -10, or -20 when the origin is a warlord race.
                    // Warlords also react at higher favour: war below 15 instead of 10, break all
                    // below 30 instead of 15, break one below 40 instead of 20. For example,
                    // favour 25 breaks every treaty for a warlord origin but changes nothing for
                    // any other race.
                    int favourMod = -10;
                    if (Level.races[Level.diplomacyQueue[0].raceOrigin].warlord)
                    {
                        favourMod = -20;
                    }
                    Level.races[Level.diplomacyQueue[0].raceTarget].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.StarClaimViolated, favourMod, Level.diplomacyQueue[0].raceOrigin, 200);
                    int warBelow = 10;
                    int breakAllBelow = 15;
                    int breakOneBelow = 20;
                    if (Level.races[Level.diplomacyQueue[0].raceOrigin].warlord)
                    {
                        warBelow = 15;
                        breakAllBelow = 30;
                        breakOneBelow = 40;
                    }
                    if (Level.races[Level.diplomacyQueue[0].raceOrigin].favour[Level.diplomacyQueue[0].raceTarget] < warBelow)
                    {
                        Diplomacy.Event e4 = Level.diplomacyQueue[0];
                        System.Collections.Generic.List<Diplomacy.Treaty> breakTreaties3 = Level.WorkOutTreatiesBetweenTwoRaces(e4.raceTarget, e4.raceOrigin);
                        Level.diplomacyQueue[0].breakTreaties = breakTreaties3;
                        Level.diplomacyQueue[0].declareWar = true;
                    }
                    else if (Level.races[Level.diplomacyQueue[0].raceOrigin].favour[Level.diplomacyQueue[0].raceTarget] < breakAllBelow)
                    {
                        Diplomacy.Event e5 = Level.diplomacyQueue[0];
                        System.Collections.Generic.List<Diplomacy.Treaty> breakTreaties4 = Level.WorkOutTreatiesBetweenTwoRaces(e5.raceTarget, e5.raceOrigin);
                        Level.diplomacyQueue[0].breakTreaties = breakTreaties4;
                    }
                    else if (Level.races[Level.diplomacyQueue[0].raceOrigin].favour[Level.diplomacyQueue[0].raceTarget] < breakOneBelow && Predestination.Shared.random.NextDouble() < 0.5)
                    {
                        Diplomacy.Event e6 = Level.diplomacyQueue[0];
                        System.Collections.Generic.List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(e6.raceTarget, e6.raceOrigin);
                        Level.diplomacyQueue[0].breakTreaties = new System.Collections.Generic.List<Diplomacy.Treaty>();
                        if (treaties.Count > 0)
                        {
                            Level.diplomacyQueue[0].breakTreaties.Add(treaties[Predestination.Shared.random.Next(0, treaties.Count)]);
                        }
                    }
                }
                // Breaking runs for whatever list the event carries, whether it was filled above
                // or was already present on the event.
                if (Level.diplomacyQueue[0].breakTreaties != null && Level.diplomacyQueue[0].breakTreaties.Count > 0)
                {
                    for (int i = 0; i < Level.diplomacyQueue[0].breakTreaties.Count; i++)
                    {
                        Diplomacy.BreakTreaty(Level.diplomacyQueue[0].breakTreaties[i], -1, -1);
                    }
                }
                // War first removes shared strategic resources in both directions and breaks any
                // treaties still in force. It then raises cutOffContact by 10 and resets
                // contactCounter for both races, and finally adds the War treaty.
                if (Level.diplomacyQueue[0].declareWar)
                {
                    int raceOrigin = Level.diplomacyQueue[0].raceOrigin;
                    int raceTarget = Level.diplomacyQueue[0].raceTarget;
                    for (int j = 0; j < Level.races[raceTarget].strategicResources.Count; j++)
                    {
                        Level.races[raceTarget].strategicResources[j].sharedWith.Remove(raceOrigin);
                    }
                    for (int k = 0; k < Level.races[raceOrigin].strategicResources.Count; k++)
                    {
                        Level.races[raceOrigin].strategicResources[k].sharedWith.Remove(raceTarget);
                    }
                    System.Collections.Generic.List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(raceOrigin, raceTarget);
                    for (int l = 0; l < treaties.Count; l++)
                    {
                        Diplomacy.BreakTreaty(treaties[l], -1, -1);
                    }
                    Level.races[raceTarget].cutOffContact[raceOrigin] += 10;
                    Level.races[raceOrigin].cutOffContact[raceTarget] += 10;
                    Level.races[raceTarget].contactCounter[raceOrigin] = 0;
                    Level.races[raceOrigin].contactCounter[raceTarget] = 0;
                    Diplomacy.AddTreaty(raceOrigin, new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.War, raceOrigin, raceTarget));
                }
                if (Level.diplomacyQueue[0].surrender)
                {
                    int race = Level.diplomacyQueue[0].raceOrigin;
                    int otherRace = Level.diplomacyQueue[0].raceTarget;
                    MainUI.Surrender(race, otherRace);
                }
                // The screen opens only for events sent to the player by a non-revenant race, and
                // only while the player's race is not AI-controlled. During a tutorial, war
                // declarations and eliminated first contacts are left out.
                if (Level.diplomacyQueue[0].raceOrigin != Level.myRace && Level.diplomacyQueue[0].raceTarget == Level.myRace && !Level.races[Level.diplomacyQueue[0].raceOrigin].revenant && Level.races[Level.myRace].galaxyAI == null)
                {
                    if (TutorialPopup.tutorials.Count > 0)
                    {
                        if (!Level.diplomacyQueue[0].declareWar && Level.diplomacyQueue[0].firstContactCondition != Diplomacy.Event.FirstContactCondition.Eliminated)
                        {
                            Predestination.Shared.OpenDiplomacy(Level.diplomacyQueue[0]);
                        }
                    }
                    else
                    {
                        Predestination.Shared.OpenDiplomacy(Level.diplomacyQueue[0]);
                    }
                }
                // Deals are settled here by chance when neither side is the player, or when the
                // player's race is AI-controlled, and no revenant race may be involved. For
                // example, acceptChance 0.3 with a roll of 0.25 executes the deal, while a roll of
                // 0.31 rejects it.
                if (((Level.diplomacyQueue[0].raceOrigin != Level.myRace && Level.diplomacyQueue[0].raceTarget != Level.myRace) || ((Level.diplomacyQueue[0].raceOrigin == Level.myRace || Level.diplomacyQueue[0].raceTarget == Level.myRace) && Level.races[Level.myRace].galaxyAI != null)) && !Level.races[Level.diplomacyQueue[0].raceOrigin].revenant && !Level.races[Level.diplomacyQueue[0].raceTarget].revenant && Level.diplomacyQueue[0].deal != null)
                {
                    Race receiver = Level.races[Level.diplomacyQueue[0].deal.raceOfReceiver];
                    Race initiator = Level.races[Level.diplomacyQueue[0].deal.raceOfInitiator];
                    float acceptChance = Level.diplomacyQueue[0].deal.SimulateDealChances(receiver.leader.personality);
                    DiplomacyScreen.instance.aiCounterOfferInEffect = true;
                    double roll = Predestination.Shared.random.NextDouble();
                    if (roll <= (double)acceptChance)
                    {
                        Level.diplomacyQueue[0].deal.ExecuteDeal();
                    }
                    else
                    {
                        Level.diplomacyQueue[0].deal.RejectDeal();
                    }
                }
                // Removal happens whether or not any branch applied, so each event is looked at
                // once.
                Level.diplomacyQueue.RemoveAt(0);
            }
        }
        /// <summary>
        /// Hands race over to otherRace. Shared resources and treaties between them are dropped,
        /// every existing planet race owns is conquered by otherRace, and fleets and their ships
        /// change owner. Captains and leaders move across in their original order. Finally race is
        /// flagged as surrendered to otherRace, and both races recompute through Update.
        /// </summary>
        private static void Surrender(int race, int otherRace)
        {
            for (int i = 0; i < Level.races[otherRace].strategicResources.Count; i++)
            {
                Level.races[otherRace].strategicResources[i].sharedWith.Remove(race);
            }
            for (int j = 0; j < Level.races[race].strategicResources.Count; j++)
            {
                Level.races[race].strategicResources[j].sharedWith.Remove(otherRace);
            }
            System.Collections.Generic.List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(race, otherRace);
            for (int k = 0; k < treaties.Count; k++)
            {
                Diplomacy.BreakTreaty(treaties[k], -1, -1);
            }
            for (int l = 0; l < Level.galaxy.stars.Count; l++)
            {
                for (int m = 0; m < Level.galaxy.stars[l].planets.Count; m++)
                {
                    if (Level.galaxy.stars[l].planets[m].exists && Level.galaxy.stars[l].planets[m].owner == race)
                    {
                        Level.galaxy.stars[l].planets[m].ConquerPlanet(otherRace, true);
                    }
                }
            }
            for (int n = 0; n < Level.fleets.Count; n++)
            {
                if (Level.fleets[n].owner == race)
                {
                    Level.fleets[n].owner = otherRace;
                    for (int s = 0; s < Level.fleets[n].ships.Count; s++)
                    {
                        Level.fleets[n].ships[s].owner = otherRace;
                    }
                }
            }
            Level.FleetCleanup();
            while (Level.races[race].shipCaptains.Count > 0)
            {
                Level.races[otherRace].shipCaptains.Add(Level.races[race].shipCaptains[0]);
                Level.races[race].shipCaptains.RemoveAt(0);
            }
            while (Level.races[race].planetLeaders.Count > 0)
            {
                Level.races[otherRace].planetLeaders.Add(Level.races[race].planetLeaders[0]);
                Level.races[race].planetLeaders.RemoveAt(0);
            }
            Level.races[race].surrenderedTo = otherRace;
            Level.races[race].surrendered = true;
            Level.races[race].Update();
            Level.races[otherRace].Update();
        }
        /// <summary>
        /// Handles only the head entry. Star arrivals without a blockade and fleet entries act at
        /// once without the dialog, even while it is open. Other entries wait while the dialog is
        /// showing or animating. Otherwise the dialog is reset, given a section for every PopupInfo
        /// field that is set, opened, and the head is removed. One entry can therefore produce
        /// several sections.
        /// </summary>
        public static void HandlePopupQueue()
        {
            if (MainUI.popupQueue == null || MainUI.popupQueue.Count == 0)
            {
                return;
            }
            // A plain arrival moves the galaxy system window to the star instead of opening a
            // dialog. If that window is already showing, its contents are first copied to
            // systemWindow2, which then closes, before the first window animates from the entry's
            // start rectangle.
            if (MainUI.popupQueue[0].arriveAtStar != null && MainUI.popupQueue[0].arriveAtStarBlockaded == null)
            {
                Microsoft.Xna.Framework.Rectangle bounds = MainUI.popupQueue[0].arriveAtStarStartRect;
                if (GalaxyScreen.instance.systemWindow.activated)
                {
                    GalaxyScreen.instance.systemWindow2.Imprint(GalaxyScreen.instance.systemWindow);
                    GalaxyScreen.instance.systemWindow2.CloseWindow();
                }
                GalaxyScreen.instance.systemWindow.SetStar(MainUI.popupQueue[0].arriveAtStar.starNumber);
                GalaxyScreen.instance.systemWindow.background.bounds = bounds;
                GalaxyScreen.instance.systemWindow.background.originalBounds = bounds;
                GalaxyScreen.instance.systemWindow.background.StartAnimating();
                Predestination.Shared.SwitchToGalaxyScreen();
                MainUI.popupQueue.RemoveAt(0);
                return;
            }
            // A fleet entry switches to the galaxy map and opens that fleet, again without using
            // the dialog.
            if (MainUI.popupQueue[0].fleet != null)
            {
                Predestination.Shared.SwitchToGalaxyScreen();
                GalaxyScreen.instance.OpenFleet(MainUI.popupQueue[0].fleet);
                MainUI.popupQueue.RemoveAt(0);
                return;
            }
            if (MainUI.dialogPopup.isActive || MainUI.dialogPopup.animating)
            {
                return;
            }
            MainUI.dialogPopup.Reset();
            MainUI.PopupInfo popupInfo = MainUI.popupQueue[0];
            // A disaster on a planet that no longer has an owner (owner below 0) is dropped
            // without showing anything.
            if (popupInfo.disaster != null && popupInfo.disasterPlanet.owner < 0)
            {
                MainUI.popupQueue.RemoveAt(0);
                return;
            }
            MainUI.dialogPopup.popupType = popupInfo.type;
            if (popupInfo.name != null)
            {
                MainUI.dialogPopup.AddTitle(popupInfo.name, 16f, true);
            }
            if (popupInfo.leftButtonText != null)
            {
                MainUI.dialogPopup.AddLeftButton(popupInfo.leftButtonText, popupInfo.leftButtonObject);
            }
            if (popupInfo.rightButtonText != null)
            {
                MainUI.dialogPopup.AddRightButton(popupInfo.rightButtonText, popupInfo.rightButtonObject);
            }
            if (popupInfo.planetTooltip != null)
            {
                MainUI.dialogPopup.AddPlanetTooltip(popupInfo.planetTooltip, popupInfo.planetTooltipLoc);
            }
            if (popupInfo.disaster != null)
            {
                MainUI.dialogPopup.AddDisaster(popupInfo.disaster, popupInfo.disasterPlanet, popupInfo.disasterStar);
            }
            // Captains and leaders each have two mutually exclusive forms, chosen by the assign
            // flags that AddShipCaptainAssignment and AddPlanetLeaderAssignment set.
            if (popupInfo.shipCaptain != null && !popupInfo.commanderAssignCap)
            {
                MainUI.dialogPopup.AddShipCaptain(popupInfo.shipCaptain, popupInfo.commanderFree, popupInfo.commanderInfo, popupInfo.commanderFire);
            }
            if (popupInfo.shipCaptain != null && popupInfo.commanderAssignCap)
            {
                MainUI.dialogPopup.AddShipCaptainAssign(popupInfo.shipCaptain, popupInfo.commanderAssignCurShip, popupInfo.commanderAssignNewShip);
            }
            if (popupInfo.planetLeader != null && popupInfo.commanderAssignPla)
            {
                MainUI.dialogPopup.AddPlanetLeaderAssign(popupInfo.planetLeader, popupInfo.commanderAssignCurPlanet, popupInfo.commanderAssignNewPlanet);
            }
            if (popupInfo.planetLeader != null && !popupInfo.commanderAssignPla)
            {
                MainUI.dialogPopup.AddPlanetLeader(popupInfo.planetLeader, popupInfo.commanderFree, popupInfo.commanderInfo, popupInfo.commanderFire);
            }
            if (popupInfo.typingArea)
            {
                MainUI.dialogPopup.AddTypingArea(popupInfo.typingAreaStart, popupInfo.typingAreaEnd);
            }
            if (popupInfo.topleftImages != null)
            {
                // The four image lists are read with one shared index. This holds because
                // PopupInfo.AddImage appends to all of them together.
                for (int i = 0; i < popupInfo.topleftImages.Count; i++)
                {
                    MainUI.dialogPopup.AddImage(popupInfo.topleftImages[i], popupInfo.topleftImagesScale[i], popupInfo.topleftImagesCentred[i], popupInfo.topleftImagesPositionPercentage[i]);
                }
            }
            if (popupInfo.description != null)
            {
                int fontSize = 12;
                MainUI.dialogPopup.AddText(popupInfo.description, fontSize, true, popupInfo.textAreaStart, popupInfo.textAreaEnd);
            }
            // The following sections pass template text with %...% placeholders to the dialog,
            // together with the object to describe.
            if (MainUI.popupQueue[0].foundDeposit != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "%depositName% found on %planet%", "%deposit% has been found on %planet%: \n \n %depositName%: %depositDesc%", MainUI.popupQueue[0].foundDeposit);
            }
            // The two excavation messages here and at the next check are chosen only by whether
            // openInfrastructure is set.
            if (MainUI.popupQueue[0].excavationComplete && MainUI.popupQueue[0].openInfrastructure == null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Excavation completed on %planet%", "An excavation has been completed on %planet%. Unfortunately, no advanced technologies were discovered. \n \n The site is still a valuable source of information for your scientists, and will continue to give a +50% bonus to research in the connected city.", MainUI.popupQueue[0].openInfrastructure);
            }
            if (MainUI.popupQueue[0].excavationComplete && MainUI.popupQueue[0].openInfrastructure != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Artifact Uncovered on %planet%", "The excavation of an ancient ruin on %planet% has revealed a fully working piece of ancient planetary infrastructure, which is now online: \n \n %infrastructureName%: %infrastructureDesc%", MainUI.popupQueue[0].openInfrastructure);
            }
            if (MainUI.popupQueue[0].excavationComplete && MainUI.popupQueue[0].foundTechnology != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Artifact Uncovered on %planet%", "The excavation of a crashed ship on %planet% has revealed a fully working piece of ancient ship technology, which you can now use on your ships: \n \n %techName%: %techDesc%", MainUI.popupQueue[0].foundTechnology);
            }
            if (MainUI.popupQueue[0].foundAnomaly != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "%anomName% Found on %planet%", "Your scouts on %planet% have found %anomName%: \n \n %anomName%: %anomDesc%", MainUI.popupQueue[0].foundAnomaly, MainUI.popupQueue[0].anomalyRPAppliedToTech);
            }
            if (MainUI.popupQueue[0].foundSplinterColony && MainUI.popupQueue[0].foundSplinterColonyDead)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Dead Colony Found on %planet%", "It looks like another ship belonging to your race crash-landed on %planet% years ago and founded a colony. Unfortunately, the colony didn't survive and all that's left is a pile of planetary infrastructure.", null);
            }
            if (MainUI.popupQueue[0].foundSplinterColony && !MainUI.popupQueue[0].foundSplinterColonyDead)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Splinter Colony Found on %planet%", "Incredible! Another ship belonging to your race crash-landed on %planet% years ago and founded a colony. They've agreed to join your empire, giving you a free planet.", null);
            }
            // planetOpen is copied from the entry whether or not any planet section was added.
            MainUI.dialogPopup.planetOpen = MainUI.popupQueue[0].openPlanet;
            // There are three strike kinds, each with a started and an ended message.
            // AddStrikeAction sets only one kind per entry.
            if (MainUI.popupQueue[0].industrialStrike && MainUI.popupQueue[0].strikeEnded)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Strike Ended on %planet%", "The Industrial strike on %planet% has ended due to improved planetary morale. All factories and ore refineries have started up again and are now producing metal at 100% capacity again.", null);
            }
            if (MainUI.popupQueue[0].scientificStrike && MainUI.popupQueue[0].strikeEnded)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Strike Ended on %planet%", "The Scientific strike on %planet% has ended due to improved planetary morale. All research labs have started up again and are now producing research points at 100% capacity again.", null);
            }
            if (MainUI.popupQueue[0].administrativeStrike && MainUI.popupQueue[0].strikeEnded)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Strike Ended on %planet%", "The Administrative strike on %planet% has ended due to improved planetary morale. All cities have resumed the collection of taxes at the normal rate again.", null);
            }
            if (MainUI.popupQueue[0].industrialStrike && !MainUI.popupQueue[0].strikeEnded)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Industrial Union Strike", "The Industrial union on %planet% has initiated strike action due to low planetary morale and poor living conditions of employees. The metal output of all factories and ore refineries will be reduced by 50% while the strike is in effect. The strike will end a few turns after planetary morale is restored.", null);
            }
            if (MainUI.popupQueue[0].scientificStrike && !MainUI.popupQueue[0].strikeEnded)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Scientific Union Strike", "The Scientific union on %planet% has initiated strike action due to low planetary morale and poor living conditions of employees. The research output of all Research Labs will be reduced by 50% while the strike is in effect. The strike will end a few turns after planetary morale is restored.", null);
            }
            if (MainUI.popupQueue[0].administrativeStrike && !MainUI.popupQueue[0].strikeEnded)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Adminsitrative Union Strike", "The Adminsitrative union on %planet% has initiated strike action due to low planetary morale and poor living conditions of employees. Taxes collected from the planet will be reduced by 50% while the strike is in effect. The strike will end a few turns after planetary morale is restored.", null);
            }
            if (MainUI.popupQueue[0].powercut != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, "Power Outage on %planet%", "The power generation on %planet% isn't enough to sustain all the buildings and infrastructure there, and planetary reserves have run out. Buildings and infrastructure may go offline.", null);
            }
            // Conquest messages and resource warnings carry their own title and body text, which
            // is shown as given.
            if (MainUI.popupQueue[0].conqueredMessageTitle != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, MainUI.popupQueue[0].conqueredMessageTitle, MainUI.popupQueue[0].conqueredMessageBody, null);
            }
            if (MainUI.popupQueue[0].resourceWarningTitle != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].openPlanet, MainUI.popupQueue[0].resourceWarningTitle, MainUI.popupQueue[0].resourceWarningBody, null);
            }
            // A blockaded arrival goes through this dialog rather than the system window move at
            // the top. The arriveAtStarBlockaded string appears twice in the text.
            if (MainUI.popupQueue[0].arriveAtStar != null && MainUI.popupQueue[0].arriveAtStarBlockaded != null)
            {
                MainUI.dialogPopup.AddOpenStar(MainUI.popupQueue[0].openPlanet, "Trade Routes in %starName% Blockaded!", MainUI.popupQueue[0].arriveAtStarBlockaded + " combat ships have entered the %starName% system and are now blockading all trade routes in and out of the system. You can break the blockade by stationing at least one of your own ships in the system, destroying the offending ships, or securing a Peace treaty with the " + MainUI.popupQueue[0].arriveAtStarBlockaded + ".", MainUI.popupQueue[0].arriveAtStar);
            }
            // A survey with null contents shows an empty body.
            if (MainUI.popupQueue[0].planetSurvey != null)
            {
                MainUI.dialogPopup.AddOpenPlanet(MainUI.popupQueue[0].planetSurvey, "Survey of %planet% Complete!", MainUI.popupQueue[0].planetSurveyContents ?? "", null);
            }
            // A finished technology links the dialog to panel 0 of the research menu.
            if (MainUI.popupQueue[0].finishedTech != null)
            {
                MainUI.dialogPopup.AddOpenMenu(MainUI.researchMenu, 0, "Breakthrough: %techName%", "Your scientists researching %techName% have made a breakthrough! \n \n %techDesc%", MainUI.popupQueue[0].finishedTech);
            }
            // The two treasury warnings differ by archetype only in their last sentence. The
            // deficit shown is the race's current spaceMoney.
            if (MainUI.popupQueue[0].openTaxWindow && Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
            {
                MainUI.dialogPopup.AddOpenTaxWindow("Warning: Low Treasury", "Your empire's treasury is running on a deficit of " + Level.races[Level.myRace].spaceMoney + ". If you don't remedy the situation, individual planets may override your leadership and leave your empire.");
            }
            if (MainUI.popupQueue[0].openTaxWindow && Level.races[Level.myRace].archetype != Race.Archetype.Robotic)
            {
                MainUI.dialogPopup.AddOpenTaxWindow("Warning: Low Treasury", "Your empire's treasury is running on a deficit of " + Level.races[Level.myRace].spaceMoney + ". If you don't remedy the situation, morale will drop on your planets and they may evenutally leave your empire.");
            }
            // Both slot fields start at -1 in the PopupInfo constructor, so these checks fire only
            // for entries that set a slot.
            if (MainUI.popupQueue[0].saveGameDeleteSlot > 0)
            {
                MainUI.dialogPopup.AddDeleteSaveGame("REALLY DELETE SAVE GAME?", "You are attempting to delete the save game in slot number " + MainUI.popupQueue[0].saveGameDeleteSlot + ". This cannot be undone. \n \n Are you sure you would like to delete this save game?", MainUI.popupQueue[0].saveGameDeleteSlot);
            }
            if (MainUI.popupQueue[0].saveGameOverwriteSlot > 0 && MainUI.popupQueue[0].saveGameOverwriteSlotFull)
            {
                MainUI.dialogPopup.AddOverwriteSaveGameName("Overwrite Save Game?", "There is already a save in this slot. \n \n Enter a name for your save game to overwrite it, or press Cancel to cancel:", MainUI.popupQueue[0].saveGameOverwriteSlot);
                MainUI.dialogPopup.AddTypingArea(0.6f, 0.8f);
                MainUI.dialogPopup.userInputString = "";
                // The name box is prefilled with the slot's current save name, cut at its first "
                // \n". For example, a stored name "Alpha \n 12" becomes "Alpha". Without a
                // matching saveStrings entry the box stays empty.
                if (MainUI.saveStrings != null && MainUI.saveStrings.Count > MainUI.popupQueue[0].saveGameOverwriteSlot - 1)
                {
                    string text = MainUI.saveStrings[MainUI.popupQueue[0].saveGameOverwriteSlot - 1];
                    if (text.Contains(" \n"))
                    {
                        text = text.Substring(0, text.IndexOf(" \n"));
                    }
                    MainUI.dialogPopup.userInputString = text;
                }
            }
            // A new save in an empty slot gets a typing area from 0.5 to 0.8 of the dialog,
            // against 0.6 to 0.8 when overwriting.
            if (MainUI.popupQueue[0].saveGameOverwriteSlot > 0 && !MainUI.popupQueue[0].saveGameOverwriteSlotFull)
            {
                MainUI.dialogPopup.AddOverwriteSaveGameName("Enter a Name:", "Enter a name for your save game:", MainUI.popupQueue[0].saveGameOverwriteSlot);
                MainUI.dialogPopup.AddTypingArea(0.5f, 0.8f);
            }
            // If the only defender is the planet itself, it does not count as a defence, so the
            // bombardment text is used, the same as with no defenders. planetAttackedOwner picks
            // the viewpoint: another owner means the player is the side attacking, and the
            // player's own planet means the player defends.
            if (MainUI.popupQueue[0].planetAttacked != null)
            {
                bool hasDefenders = MainUI.popupQueue[0].planetAttackedDefenders.Count > 0;
                if (MainUI.popupQueue[0].planetAttackedDefenders.Count == 1 && MainUI.popupQueue[0].planetAttackedDefenders[0].isPlanet)
                {
                    hasDefenders = false;
                }
                if (MainUI.popupQueue[0].planetAttackedOwner != Level.myRace)
                {
                    if (!hasDefenders)
                    {
                        MainUI.dialogPopup.AddPlanetAttacked(MainUI.popupQueue[0].planetAttacked, "%planet% bombed by %enemy%!", "%enemy% forces have entered orbit of %planet% and the enemy has nothing to defend with. You have begun orbital bombardment of the surface. \n \n " + MainUI.popupQueue[0].planetAttackedBombDamage, MainUI.popupQueue[0].planetAttackedAttackers, MainUI.popupQueue[0].planetAttackedDefenders, MainUI.popupQueue[0].planetAttackedRaceOfAttacker);
                    }
                    else
                    {
                        MainUI.dialogPopup.AddPlanetAttacked(MainUI.popupQueue[0].planetAttacked, "%planet% attacked by %enemy%!", "%enemy% forces are approaching %planet% with hostile intent. The enemy has %defense% to defend with, and you have %attack%. \n \n Do you want to engage the enemy in tactical fleet combat or auto-resolve the conflict?", MainUI.popupQueue[0].planetAttackedAttackers, MainUI.popupQueue[0].planetAttackedDefenders, MainUI.popupQueue[0].planetAttackedRaceOfAttacker);
                    }
                }
                else if (!hasDefenders)
                {
                    MainUI.dialogPopup.AddPlanetAttacked(MainUI.popupQueue[0].planetAttacked, "%planet% bombed by %enemy%!", "%enemy% forces have entered orbit of %planet% and you have nothing to defend with. The enemy has begun orbital bombardment of the surface. \n \n " + MainUI.popupQueue[0].planetAttackedBombDamage, MainUI.popupQueue[0].planetAttackedAttackers, MainUI.popupQueue[0].planetAttackedDefenders, MainUI.popupQueue[0].planetAttackedRaceOfAttacker);
                }
                else
                {
                    MainUI.dialogPopup.AddPlanetAttacked(MainUI.popupQueue[0].planetAttacked, "%planet% attacked by %enemy%!", "%enemy% forces are approaching %planet% with hostile intent. You have %defense% to defend with, and the %enemy% has %attack%. \n \n Do you want to engage the enemy in tactical fleet combat or auto-resolve the conflict?", MainUI.popupQueue[0].planetAttackedAttackers, MainUI.popupQueue[0].planetAttackedDefenders, MainUI.popupQueue[0].planetAttackedRaceOfAttacker);
                }
            }
            // A space battle gets text only when the player owns one of the two fleets. Otherwise
            // no section is added here.
            if (MainUI.popupQueue[0].type == MainUI.PopupInfo.PopupType.AttackInSpace)
            {
                if (MainUI.popupQueue[0].attackInSpaceAttackFleet.owner == Level.myRace)
                {
                    MainUI.dialogPopup.AddAttackInSpace(MainUI.popupQueue[0].attackInSpaceAttackFleet, MainUI.popupQueue[0].attackInSpaceDefenseFleet, "Engaging %defender% Forces!", "Your ships have engaged the %defender% forces in the %star% system outside the orbit of any planets. \n \n Do you want to engage the enemy in tactical fleet combat or auto-resolve the conflict?");
                }
                else if (MainUI.popupQueue[0].attackInSpaceDefenseFleet.owner == Level.myRace)
                {
                    MainUI.dialogPopup.AddAttackInSpace(MainUI.popupQueue[0].attackInSpaceAttackFleet, MainUI.popupQueue[0].attackInSpaceDefenseFleet, "%attacker% Forces Attack!", "%attacker% forces in the %star% system have engaged your ships outside the orbit of any planets. \n \n Do you want to engage the enemy in tactical fleet combat or auto-resolve the conflict?");
                }
            }
            if (MainUI.popupQueue[0].riftAttacked != null)
            {
                MainUI.dialogPopup.AddRiftInvestigation(MainUI.popupQueue[0].riftAttacked, "Temporal Rift Investigation", "Your fleet is in the vicinity of a Temporal Rift which is about to open. You have %turns% full combat rounds to get your ships into position or retreat them before the rift opens and something from the future comes through.", MainUI.popupQueue[0].riftAttackedAttackers, MainUI.popupQueue[0].riftAttackedDefenders);
            }
            if (MainUI.popupQueue[0].temporalRiftInRange != null)
            {
                MainUI.dialogPopup.AddTemporalRiftInRange(MainUI.popupQueue[0].temporalRiftInRange, "Temporal Rift Appeared in Range", "A Temporal Rift has spawned within sensor range of your empire. Sensors indicate that it will open in %turns% turns. \n \n Send ships to the rift before it opens to investigate it.");
            }
            // Wording depends on whether the player started the fight and on who won. The %attack%
            // and %defense% counts swap places in the defending texts, so "You lost" always counts
            // the player's side.
            if (MainUI.popupQueue[0].fleetCombatResults)
            {
                if (MainUI.popupQueue[0].fleetCombatResultsAttacker.number == Level.myRace)
                {
                    if (MainUI.popupQueue[0].fleetCombatResultsAttackerWon)
                    {
                        MainUI.dialogPopup.AddFleetCombatAutoResolveResults(MainUI.popupQueue[0].fleetCombatResultsAttacker, MainUI.popupQueue[0].fleetCombatResultsDefender, MainUI.popupQueue[0].fleetCombatResultsDestroyedAttackers, MainUI.popupQueue[0].fleetCombatResultsDestroyedDefenders, MainUI.popupQueue[0].fleetCombatResultsAttackerWon, "Fleet Combat results!", "You attacked the %enemy% forces and emerged victorious! \n \n You lost %attack% ships in the battle and the %enemy% lost %defense%.");
                    }
                    else
                    {
                        MainUI.dialogPopup.AddFleetCombatAutoResolveResults(MainUI.popupQueue[0].fleetCombatResultsAttacker, MainUI.popupQueue[0].fleetCombatResultsDefender, MainUI.popupQueue[0].fleetCombatResultsDestroyedAttackers, MainUI.popupQueue[0].fleetCombatResultsDestroyedDefenders, MainUI.popupQueue[0].fleetCombatResultsAttackerWon, "Fleet Combat results!", "You attacked the %enemy% forces and were unfortunately unsuccessful. \n \n You lost %attack% ships in the battle and the %enemy% lost %defense%.");
                    }
                }
                else if (MainUI.popupQueue[0].fleetCombatResultsAttackerWon)
                {
                    MainUI.dialogPopup.AddFleetCombatAutoResolveResults(MainUI.popupQueue[0].fleetCombatResultsAttacker, MainUI.popupQueue[0].fleetCombatResultsDefender, MainUI.popupQueue[0].fleetCombatResultsDestroyedAttackers, MainUI.popupQueue[0].fleetCombatResultsDestroyedDefenders, MainUI.popupQueue[0].fleetCombatResultsAttackerWon, "Fleet Combat results!", "The %enemy% have defeated your forces. \n \n You lost %defense% ships in the battle and the %enemy% lost %attack%.");
                }
                else
                {
                    MainUI.dialogPopup.AddFleetCombatAutoResolveResults(MainUI.popupQueue[0].fleetCombatResultsAttacker, MainUI.popupQueue[0].fleetCombatResultsDefender, MainUI.popupQueue[0].fleetCombatResultsDestroyedAttackers, MainUI.popupQueue[0].fleetCombatResultsDestroyedDefenders, MainUI.popupQueue[0].fleetCombatResultsAttackerWon, "Fleet Combat results!", "You have defeated the attacking %enemy% forces! \n \n You lost %defense% ships in the battle and the %enemy% lost %attack%.");
                }
            }
            // The jingle starts just before the dialog opens, and only when a non-empty name was
            // given.
            if (popupInfo.jingleName != null && popupInfo.jingleName.Length > 0)
            {
                Music.PlayJingle(popupInfo.jingleName, popupInfo.jingleVolume);
            }
            MainUI.dialogPopup.Open();
            MainUI.popupQueue.RemoveAt(0);
        }
        /// <summary>
        /// Handles T, Space and the end turn button. It first finishes any completed turn: when no
        /// turn is ending and cleanup has not run, EndTurnThreadCleanupAndUI is called, even while
        /// the button is blocked. In manual mode a press starts one turn and holding repeats. In
        /// auto mode a press toggles automatic ending, which then drives the same repeat path as a
        /// held key.
        /// </summary>
        private static void HandleEndTurn(bool click, bool leftmousedown, int x, int y)
        {
            if (DiplomacyScreen.instance != null && DiplomacyScreen.instance.IsActive)
            {
                return;
            }
            if (!Predestination.Shared.endingTurn && !Predestination.Shared.endingTurnCleanedUp)
            {
                Predestination.Shared.EndTurnThreadCleanupAndUI();
            }
            if (MainUI.endTurnBlocked || Predestination.Shared.paused)
            {
                return;
            }
            if ((KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.T) || KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Space)) || (MainUI.endTurnButton.Contains(x, y) && click))
            {
                if (!GameOptions.gameplayAutoEndTurn)
                {
                    if (!Predestination.Shared.endingTurn && !MainUI.endTurnButton.grayedOut)
                    {
                        Predestination.Sound.Stop("auto end turn");
                        Predestination.Sound.Play("auto end turn", false);
                        Predestination.Shared.EndTurnThread();
                        Predestination.Shared.interactedWithMenu = true;
                        // The start time is recorded so that holding begins to repeat only after
                        // 300 ms.
                        MainUI.endturnRepeatTimer = new System.TimeSpan(Predestination.Shared.time.TotalGameTime.Ticks);
                    }
                }
                else
                {
                    GameOptions.PRIVATEendingTurnsAutomatically = !GameOptions.PRIVATEendingTurnsAutomatically;
                }
            }
            if (Predestination.Shared.endingTurn)
            {
                return;
            }
            // Arms repeating 300 ms after the last single-press end turn. For example, pressed at
            // 0 ms and still held at 301 ms, repeatTimer is set to 301, and the next turn ends on
            // the first frame past 601 ms, then about every 300 ms.
            if (!MainUI.repeatEndTurn && Predestination.Shared.time != null && Predestination.Shared.time.TotalGameTime.Subtract(MainUI.endturnRepeatTimer).TotalMilliseconds > 300.0)
            {
                MainUI.repeatEndTurn = true;
                MainUI.repeatTimer = new System.TimeSpan(Predestination.Shared.time.TotalGameTime.Ticks);
            }
            if (GameOptions.PRIVATEendingTurnsAutomatically || ((KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.T) || KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.Space)) || (MainUI.endTurnButton.Contains(x, y) && leftmousedown)))
            {
                if (MainUI.repeatEndTurn)
                {
                    // In debug mode, holding Left Shift ends a turn on every frame once repeating
                    // is armed, without the 300 ms spacing.
                    if (GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyHeld(Microsoft.Xna.Framework.Input.Keys.LeftShift))
                    {
                        Predestination.Shared.EndTurnThread();
                        return;
                    }
                    if (Predestination.Shared.time.TotalGameTime.Subtract(MainUI.repeatTimer).TotalMilliseconds > 300.0)
                    {
                        Predestination.Shared.EndTurnThread();
                        MainUI.repeatTimer = new System.TimeSpan(Predestination.Shared.time.TotalGameTime.Ticks);
                        Predestination.Sound.Stop("auto end turn");
                        Predestination.Sound.Play("auto end turn", false);
                        return;
                    }
                }
            }
            else
            {
                MainUI.repeatEndTurn = false;
            }
        }
        private static void AnimateMenus()
        {
            MainUI.menuMenu.AnimateOpenClose();
            MainUI.researchMenu.AnimateOpenClose();
            MainUI.coloniesMenu.AnimateOpenClose();
            MainUI.diplomacyMenu.AnimateOpenClose();
            MainUI.fleetMenu.AnimateOpenClose();
        }
        /// <summary>
        /// Gives input first to open windows, then to the five dropdowns, the research and money
        /// icons and the tax window, and finally runs any pending panel refreshes. The dropdown and
        /// icon part is skipped while the game is paused. The refreshes are skipped while the end
        /// turn method runs.
        /// </summary>
        private static void HandleMenus(bool click, bool leftmousedown, bool clickRelease, bool rightclick, bool rightmousedown, int x, int y, int xdif, int ydif, int scrolldif, bool doubleclick)
        {
            if (DiplomacyScreen.instance != null && DiplomacyScreen.instance.IsActive)
            {
                return;
            }
            // Windows are visited from the top of the stack down. A click inside a window that is
            // not already last moves it to the end, bringing it to the front for drawing and for
            // the next frame's input.
            for (int i = MainUI.windowsOpen.Count - 1; i >= 0; i--)
            {
                MainUI.windowsOpen[i].Animate();
                MainUI.windowsOpen[i].HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
                if (i > -1 && MainUI.windowsOpen[i].bounds.Contains(x, y))
                {
                    if (click || leftmousedown || rightclick || rightmousedown)
                    {
                        Predestination.Shared.interactedWithMenu = true;
                    }
                    if (i < MainUI.windowsOpen.Count - 1 && click)
                    {
                        MainUI.windowsOpen.Add(MainUI.windowsOpen[i]);
                        MainUI.windowsOpen.RemoveAt(i);
                    }
                }
            }
            // Windows that deactivated during input are dropped from the list.
            for (int j = 0; j < MainUI.windowsOpen.Count; j++)
            {
                if (!MainUI.windowsOpen[j].activated)
                {
                    MainUI.windowsOpen.RemoveAt(j);
                    j = 0;
                }
            }
            if (!Predestination.Shared.paused)
            {
                // While any dropdown is still opening, clicks are withheld from all five, so a
                // click cannot land on a menu that is mid-animation.
                bool anyMenuOpening = MainUI.menuMenu.openingMenu || MainUI.researchMenu.openingMenu || MainUI.coloniesMenu.openingMenu || MainUI.diplomacyMenu.openingMenu || MainUI.fleetMenu.openingMenu;
                string action = MainUI.menuMenu.HandleInput(x, y, click && !anyMenuOpening, scrolldif, doubleclick, leftmousedown);
                if (action == "Open Menu")
                {
                    MainUI.researchMenu.Close();
                    MainUI.coloniesMenu.Close();
                    MainUI.diplomacyMenu.Close();
                    MainUI.fleetMenu.Close();
                }
                else if (action.Length > 0)
                {
                    MainUI.MenuAction(action);
                }
                action = MainUI.researchMenu.HandleInput(x, y, click && !anyMenuOpening, scrolldif, doubleclick, leftmousedown);
                if (action == "Open Menu")
                {
                    MainUI.menuMenu.Close();
                    MainUI.coloniesMenu.Close();
                    MainUI.diplomacyMenu.Close();
                    MainUI.fleetMenu.Close();
                }
                else if (action.Length > 0)
                {
                    MainUI.MenuAction(action);
                }
                action = MainUI.coloniesMenu.HandleInput(x, y, click && !anyMenuOpening, scrolldif, doubleclick, leftmousedown);
                if (action == "Open Menu")
                {
                    MainUI.researchMenu.Close();
                    MainUI.menuMenu.Close();
                    MainUI.diplomacyMenu.Close();
                    MainUI.fleetMenu.Close();
                }
                else if (action.Length > 0)
                {
                    MainUI.MenuAction(action);
                }
                action = MainUI.diplomacyMenu.HandleInput(x, y, click && !anyMenuOpening, scrolldif, doubleclick, leftmousedown);
                if (action == "Open Menu")
                {
                    MainUI.researchMenu.Close();
                    MainUI.coloniesMenu.Close();
                    MainUI.menuMenu.Close();
                    MainUI.fleetMenu.Close();
                }
                else if (action.Length > 0)
                {
                    MainUI.MenuAction(action);
                }
                action = MainUI.fleetMenu.HandleInput(x, y, click && !anyMenuOpening, scrolldif, doubleclick, leftmousedown);
                if (action == "Open Menu")
                {
                    MainUI.researchMenu.Close();
                    MainUI.coloniesMenu.Close();
                    MainUI.diplomacyMenu.Close();
                    MainUI.menuMenu.Close();
                }
                else if (action.Length > 0)
                {
                    MainUI.MenuAction(action);
                }
                // Clicking the research icon closes the other menus and opens the research menu by
                // setting openingMenu directly. Both icons are tested against MouseHandler's
                // position rather than x and y.
                if (MainUI.researchIcon.Contains(MouseHandler.x, MouseHandler.y) && click)
                {
                    MainUI.menuMenu.Close();
                    MainUI.coloniesMenu.Close();
                    MainUI.diplomacyMenu.Close();
                    MainUI.fleetMenu.Close();
                    MainUI.researchMenu.openingMenu = true;
                }
                // The money icon toggles the tax window. Opening it needs currency enabled for the
                // player's race and the shipyard inactive, and an active shipyard forces the
                // window closed below.
                if (MainUI.moneyIcon.Contains(MouseHandler.x, MouseHandler.y) && click && !Predestination.ShipYardScreen.instance.IsActive)
                {
                    if (MainUI.taxWindow.activated)
                    {
                        MainUI.taxWindow.Close();
                    }
                    else if (Level.races[Level.myRace].enableCurrency)
                    {
                        MainUI.taxWindow.Open();
                    }
                }
                if (Predestination.ShipYardScreen.instance.IsActive && MainUI.taxWindow.activated)
                {
                    MainUI.taxWindow.Close();
                }
                MainUI.taxWindow.HandleInput();
            }
            if (Predestination.Shared.executingEndTurnMethod)
            {
                return;
            }
            // Each refresh casts a panel by fixed index, matching the order used in
            // BuildColoniesMenu and BuildFleetMenu.
            if (MainUI.uiUpdatePlanetEmpire)
            {
                ((PlanetEmpirePanel)MainUI.coloniesMenu.panels[0]).empireWindow.RefreshPlanetList();
                MainUI.uiUpdatePlanetEmpire = false;
            }
            if (MainUI.uiUpdatePlanetExplore)
            {
                ((PlanetExplorePanel)MainUI.coloniesMenu.panels[1]).exploreWindow.RefreshPlanetList();
                MainUI.uiUpdatePlanetExplore = false;
            }
            if (MainUI.uiUpdatePlanetLeader)
            {
                ((PlanetLeaderPanel)MainUI.coloniesMenu.panels[2]).Update();
                MainUI.uiUpdatePlanetLeader = false;
            }
            if (MainUI.uiUpdateShipFleets)
            {
                ((FleetPanel)MainUI.fleetMenu.panels[0]).Update();
                MainUI.uiUpdateShipFleets = false;
            }
            if (MainUI.uiUpdateShipDesigns)
            {
                ((ShipDesignPanel)MainUI.fleetMenu.panels[1]).Update();
                MainUI.uiUpdateShipDesigns = false;
            }
            if (MainUI.uiUpdateShipCaptains)
            {
                ((ShipCaptainPanel)MainUI.fleetMenu.panels[2]).Update();
                MainUI.uiUpdateShipCaptains = false;
            }
        }
        /// <summary>
        /// Animates the taskbar on every call. Clicks and right clicks reach it only when it is
        /// fully faded in (taskbarAlpha at 1) and the mouse is over it.
        /// </summary>
        private static void HandleTaskbar(bool click, bool leftmousedown, bool rightclick, int x, int y)
        {
            MainUI.taskBar.Animate();
            if (MainUI.taskbarAlpha < 1f)
            {
                return;
            }
            if (!MainUI.taskBar.Intersects(x, y))
            {
                return;
            }
            if (click)
            {
                MainUI.taskBar.MouseDown(x, y);
            }
            if (rightclick)
            {
                MainUI.taskBar.RightClick(x, y);
            }
        }
        /// <summary>
        /// Dispatches a menu action string. Slot actions take the number after a fixed prefix:
        /// "Load Game In Slot " and "Save Game In Slot " are 18 characters and "Delete Game In Slot
        /// " is 20. For example, "Delete Game In Slot 7" parses to 7 and checks the Save7 folder.
        /// int.Parse throws if the rest is not a number. Actions that match nothing have no effect.
        /// </summary>
        private static void MenuAction(string action)
        {
            if (action == "New Game")
            {
                return;
            }
            if (action == "Quit Game")
            {
                return;
            }
            // Loading starts only if the slot folder exists. Otherwise the call reaches the end
            // without effect.
            if (action.StartsWith("Load Game In Slot "))
            {
                int prefixAt = action.IndexOf("Load Game In Slot ");
                int slot = int.Parse(action.Substring(prefixAt + 18, action.Length - (prefixAt + 18)));
                string savePath = GameOptions.GetSaveDirectory() + "Save" + slot;
                if (System.IO.Directory.Exists(savePath))
                {
                    ScreenManager.FadeTopScreen("Load" + slot, "", "");
                    return;
                }
            }
            else
            {
                // Saving always goes through a naming popup. Whether the folder already exists
                // only selects the overwrite wording.
                if (action.StartsWith("Save Game In Slot "))
                {
                    int prefixAt = action.IndexOf("Save Game In Slot ");
                    int slot = int.Parse(action.Substring(prefixAt + 18, action.Length - (prefixAt + 18)));
                    string path = GameOptions.GetSaveDirectory() + "Save" + slot;
                    if (!System.IO.Directory.Exists(path))
                    {
                        MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveGameOverwriteName);
                        popupInfo.AddSaveGameOverwrite(slot, false);
                        MainUI.AddPopupToOpenedQueue(popupInfo);
                        return;
                    }
                    MainUI.PopupInfo popupInfo2 = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveGameOverwriteName);
                    popupInfo2.AddSaveGameOverwrite(slot, true);
                    MainUI.AddPopupToOpenedQueue(popupInfo2);
                    return;
                }
                else
                {
                    // Deletion asks for confirmation through a popup, and an empty slot does
                    // nothing.
                    if (action.StartsWith("Delete Game In Slot "))
                    {
                        int prefixAt = action.IndexOf("Delete Game In Slot ");
                        int slot = int.Parse(action.Substring(prefixAt + 20, action.Length - (prefixAt + 20)));
                        string path2 = GameOptions.GetSaveDirectory() + "Save" + slot;
                        if (System.IO.Directory.Exists(path2))
                        {
                            MainUI.PopupInfo popupInfo3 = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveGameDelete);
                            popupInfo3.AddSaveGameDelete(slot);
                            MainUI.AddPopupToOpenedQueue(popupInfo3);
                            return;
                        }
                    }
                    else
                    {
                        // Quick Load reloads the slot recorded in lastSavedSlotNumber. A value of
                        // -1 means none, and the action is then ignored.
                        if (action.StartsWith("Quick Load"))
                        {
                            if (GameOptions.lastSavedSlotNumber > -1)
                            {
                                ScreenManager.FadeTopScreen("Load" + GameOptions.lastSavedSlotNumber, "", "Quick Loading...");
                                return;
                            }
                        }
                        // Opens the bug report page through the shell's default handler.
                        if (action.StartsWith("Report Bugs"))
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://studio.example/bugreportearlyaccess") { UseShellExecute = true });
                            return;
                        }
                        if (action.StartsWith("Give Feedback"))
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://studio.example/feedbackearlyaccess") { UseShellExecute = true });
                            return;
                        }
                        // Returning to the main menu closes the dialog and tax window, resets
                        // tutorials, removes every screen except the main menu screen and resets
                        // the level state.
                        if (action.StartsWith("Exit to Main Menu"))
                        {
                            MainUI.dialogPopup.Close();
                            TutorialPopup.Reset();
                            Predestination.MainMenuScreen.instance.justReOpened = true;
                            if (MainUI.taxWindow.activated)
                            {
                                MainUI.taxWindow.Close();
                            }
                            GameScreen[] screens = Game1.reference.screenManager.GetScreens();
                            for (int i = 0; i < screens.Length; i++)
                            {
                                if (screens[i].GetType() != typeof(Predestination.MainMenuScreen))
                                {
                                    Game1.reference.screenManager.RemoveScreen(screens[i]);
                                }
                            }
                            Predestination.MainMenuScreen.instance.launchingGame = false;
                            Predestination.MainMenuScreen.instance.startingGame = false;
                            Predestination.MainMenuScreen.instance.justReOpened = true;
                            Predestination.Shared.generationProgress = 0;
                            Level.ResetMission();
                            return;
                        }
                        // The option flag and the swapped images must change together. BlurSwap
                        // undoes itself when called again, so toggling twice restores both.
                        if (action.StartsWith("Toggle UI Blur"))
                        {
                            GameOptions.uiBlur = !GameOptions.uiBlur;
                            MainUI.BlurSwap();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes the labels of slots 1 to 9 on both tabs from the save folders. A slot counts
        /// as used when Save&lt;i&gt;/SaveFileInfo.svi exists, and its text is the shown name. Slot
        /// i writes buttons and headings at index i - 1. Empty slots read "Empty" and are greyed on
        /// the load tab.
        /// </summary>
        public static void SaveUpdate()
        {
            if (MainUI.savePanel == null)
            {
                return;
            }
            System.Collections.Generic.List<string> saveNames = new System.Collections.Generic.List<string>();
            // Version of the running assembly, compared as text with each save's version file.
            string str = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            for (int i = 1; i < 10; i++)
            {
                string path = string.Concat(new object[]
                {
                    GameOptions.GetSaveDirectory(),
                    "Save",
                    i,
                    "/SaveFileInfo.svi"
                });
                if (System.IO.File.Exists(path))
                {
                    string path2 = string.Concat(new object[]
                    {
                        GameOptions.GetSaveDirectory(),
                        "Save",
                        i,
                        "/SaveFileInfo.ver"
                    });
                    // The heading shows V plus the saved version: white when it equals the running
                    // version, yellow for another version that is still compatible, and red
                    // "Incompatible" below Shared.lastCompatibleSaveVersion. Without a .ver file
                    // the heading reads "Old Version".
                    if (System.IO.File.Exists(path2))
                    {
                        string version = System.IO.File.ReadAllText(path2);
                        MainUI.savePanel.headings[i - 1].heading = "V" + System.IO.File.ReadAllText(path2);
                        MainUI.loadPanel.headings[i - 1].heading = "V" + System.IO.File.ReadAllText(path2);
                        int versionNumber = 0;
                        // The version is compared as an integer with the dots removed. For
                        // example, "1.2.3" becomes 123. When parsing fails, versionNumber stays 0 and the
                        // save counts as incompatible unless it matches exactly.
                        int.TryParse(version.Replace(".", ""), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out versionNumber);
                        if (version == str)
                        {
                            MainUI.savePanel.headings[i - 1].textColor = Microsoft.Xna.Framework.Color.White;
                            MainUI.loadPanel.headings[i - 1].textColor = Microsoft.Xna.Framework.Color.White;
                        }
                        else if (versionNumber < Predestination.Shared.lastCompatibleSaveVersion)
                        {
                            MainUI.savePanel.headings[i - 1].textColor = Microsoft.Xna.Framework.Color.Red;
                            MainUI.loadPanel.headings[i - 1].textColor = Microsoft.Xna.Framework.Color.Red;
                            MainUI.savePanel.headings[i - 1].heading = "Incompatible";
                            MainUI.loadPanel.headings[i - 1].heading = "Incompatible";
                        }
                        else
                        {
                            MainUI.savePanel.headings[i - 1].textColor = Microsoft.Xna.Framework.Color.Yellow;
                            MainUI.loadPanel.headings[i - 1].textColor = Microsoft.Xna.Framework.Color.Yellow;
                        }
                        MainUI.loadPanel.headings[i - 1].fontBold = false;
                        MainUI.savePanel.headings[i - 1].fontBold = false;
                        MainUI.savePanel.headings[i - 1].border = false;
                        MainUI.loadPanel.headings[i - 1].border = false;
                    }
                    else
                    {
                        MainUI.savePanel.headings[i - 1].textColor = new Microsoft.Xna.Framework.Color(0.75f, 0.4f, 0.4f, 0.75f);
                        MainUI.loadPanel.headings[i - 1].textColor = new Microsoft.Xna.Framework.Color(0.75f, 0.4f, 0.4f, 0.75f);
                        MainUI.savePanel.headings[i - 1].heading = "Old Version";
                        MainUI.loadPanel.headings[i - 1].heading = "Old Version";
                        MainUI.savePanel.headings[i - 1].fontBold = false;
                        MainUI.loadPanel.headings[i - 1].fontBold = false;
                        MainUI.savePanel.headings[i - 1].border = false;
                        MainUI.loadPanel.headings[i - 1].border = false;
                    }
                    string saveName = System.IO.File.ReadAllText(path);
                    // The raw name goes into saveStrings before the autosave suffix is appended,
                    // so prefilled names never include it.
                    saveNames.Add(saveName);
                    if (i == 9)
                    {
                        saveName += "(Autosave) \n ";
                    }
                    MainUI.savePanel.buttons[i - 1].fontSize = 10f;
                    MainUI.loadPanel.buttons[i - 1].fontSize = 10f;
                    MainUI.savePanel.buttons[i - 1].text = (saveName ?? "");
                    MainUI.loadPanel.buttons[i - 1].text = (saveName ?? "");
                    MainUI.loadPanel.buttons[i - 1].grayedOut = false;
                }
                else
                {
                    string emptyLabel = "Empty \n ";
                    saveNames.Add("");
                    if (i == 9)
                    {
                        emptyLabel += "(Autosave) \n \n ";
                    }
                    MainUI.savePanel.buttons[i - 1].text = emptyLabel;
                    MainUI.loadPanel.buttons[i - 1].text = emptyLabel;
                    MainUI.loadPanel.buttons[i - 1].grayedOut = true;
                }
            }
            MainUI.saveStrings = saveNames;
        }
        /// <summary>
        /// Draws the top bar each frame, updating icon text and hover state as it goes, so hover
        /// highlighting follows Draw rather than HandleInput. After the tutorial exit button, and
        /// unless the diplomacy screen is active, it draws the black strip, uiElements, icons, tax
        /// window, dropdown buttons, end turn button and galaxy button. The last two are moved
        /// here, so clicks are tested where they were last drawn.
        /// </summary>
        public static void Draw(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.Color buttonColour)
        {
            if (TutorialPopup.tutorials.Count > 0)
            {
                // The tutorial exit button is placed 60 scaled px left of and above the end turn
                // button, using the end turn position from the previous draw.
                MainUI.tutorialExitButton.Move(MainUI.endTurnButton.bounds.Left - (int)(60f * Predestination.Shared.uiScale), MainUI.endTurnButton.bounds.Top - (int)(60f * Predestination.Shared.uiScale));
                MainUI.tutorialExitButton.Draw(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0);
            }
            if (DiplomacyScreen.instance != null && DiplomacyScreen.instance.IsActive)
            {
                return;
            }
            // The strip is a fixed 2000 px wide and as tall as the Diplomacy button. Its alpha
            // comes from UIDetails.txt.
            Microsoft.Xna.Framework.Rectangle rectangle = new Microsoft.Xna.Framework.Rectangle(0, 0, 2000, MainUI.diplomacyMenu.button.bounds.Height);
            SpriteBatchXNA.Draw(MainUI.blank, rectangle, new Microsoft.Xna.Framework.Color(0f, 0f, 0f, MainUI.uiTopBarBlackFactor));
            for (int i = 0; i < MainUI.uiElements.Count; i++)
            {
                MainUI.uiElements[i].Draw(Microsoft.Xna.Framework.Color.White, buttonColour, 0);
            }
            float moneyDistance = Microsoft.Xna.Framework.Vector2.Distance(new Microsoft.Xna.Framework.Vector2(MainUI.moneyIcon.bounds.Center.X, MainUI.moneyIcon.bounds.Center.Y), new Microsoft.Xna.Framework.Vector2(MouseHandler.x, MouseHandler.y));
            float populationDistance = Microsoft.Xna.Framework.Vector2.Distance(new Microsoft.Xna.Framework.Vector2(MainUI.populationIcon.bounds.Center.X, MainUI.populationIcon.bounds.Center.Y), new Microsoft.Xna.Framework.Vector2(MouseHandler.x, MouseHandler.y));
            float researchDistance = Microsoft.Xna.Framework.Vector2.Distance(new Microsoft.Xna.Framework.Vector2(MainUI.researchIcon.bounds.Center.X, MainUI.researchIcon.bounds.Center.Y), new Microsoft.Xna.Framework.Vector2(MouseHandler.x, MouseHandler.y));
            float commandDistance = Microsoft.Xna.Framework.Vector2.Distance(new Microsoft.Xna.Framework.Vector2(MainUI.commandIcon.bounds.Center.X, MainUI.commandIcon.bounds.Center.Y), new Microsoft.Xna.Framework.Vector2(MouseHandler.x, MouseHandler.y));
            bool moneyHovered = MainUI.moneyIcon.Contains(MouseHandler.x, MouseHandler.y);
            bool populationHovered = MainUI.populationIcon.Contains(MouseHandler.x, MouseHandler.y);
            bool researchHovered = MainUI.researchIcon.Contains(MouseHandler.x, MouseHandler.y);
            bool commandHovered = MainUI.commandIcon.Contains(MouseHandler.x, MouseHandler.y);
            // The hex icons' rectangles overlap, so when the mouse is inside any of them, only the
            // icon with the strictly nearest centre is marked active. On an exact tie, no icon is
            // active.
            if (moneyHovered || populationHovered || researchHovered || commandHovered)
            {
                moneyHovered = false;
                populationHovered = false;
                researchHovered = false;
                commandHovered = false;
                if (moneyDistance < populationDistance && moneyDistance < researchDistance && moneyDistance < commandDistance)
                {
                    moneyHovered = true;
                }
                if (populationDistance < moneyDistance && populationDistance < researchDistance && populationDistance < commandDistance)
                {
                    populationHovered = true;
                }
                if (researchDistance < moneyDistance && researchDistance < populationDistance && researchDistance < commandDistance)
                {
                    researchHovered = true;
                }
                if (commandDistance < moneyDistance && commandDistance < populationDistance && commandDistance < researchDistance)
                {
                    commandHovered = true;
                }
            }
            MainUI.moneyIcon.activated = moneyHovered;
            MainUI.populationIcon.activated = populationHovered;
            MainUI.researchIcon.activated = researchHovered;
            MainUI.commandIcon.activated = commandHovered;
            // Command points show in light red when usage exceeds the total.
            MainUI.commandIcon.text = Level.races[Level.myRace].commandPointsUsed + " / " + Level.races[Level.myRace].commandPoints;
            if (Level.races[Level.myRace].commandPointsUsed > Level.races[Level.myRace].commandPoints)
            {
                MainUI.commandIcon.textColour = new Microsoft.Xna.Framework.Color(255, 128, 128, 255);
                MainUI.commandIcon.textMousedOverColour = new Microsoft.Xna.Framework.Color(255, 128, 128, 255);
            }
            else
            {
                MainUI.commandIcon.textColour = Microsoft.Xna.Framework.Color.White;
                MainUI.commandIcon.textMousedOverColour = Microsoft.Xna.Framework.Color.White;
            }
            // A plus sign is shown for zero or positive income, while negative values carry their
            // own minus.
            string incomeSign = "";
            if (Level.races[Level.myRace].spaceMoneyPerTurn >= 0)
            {
                incomeSign = "+";
            }
            MainUI.moneyIcon.text = string.Concat(new object[]
            {
                Level.races[Level.myRace].spaceMoney,
                " BC \n ",
                incomeSign,
                Level.races[Level.myRace].spaceMoneyPerTurn
            });
            Microsoft.Xna.Framework.Color color = new Microsoft.Xna.Framework.Color(1f, 0.4f, 0.4f, 1f);
            Microsoft.Xna.Framework.Color color2 = new Microsoft.Xna.Framework.Color(1f, 1f, 1f, 1f);
            if (Level.races[Level.myRace].spaceMoneyPerTurn < 0 || Level.races[Level.myRace].spaceMoney < 0)
            {
                MainUI.moneyIcon.textColour = color;
                MainUI.moneyIcon.textMousedOverColour = color;
            }
            else
            {
                MainUI.moneyIcon.textColour = color2;
                MainUI.moneyIcon.textMousedOverColour = color2;
            }
            MainUI.populationIcon.text = "";
            Technology currentResearchProject = Level.races[Level.myRace].currentResearchProject;
            // Research icon text, by priority: N/A with no project, HALT while research is paused,
            // research points per turn while hovered, dashes when income is zero or less,
            // otherwise turns left rounded up. For example, cost 500 with 120 points done at 40
            // per turn gives 380 / 40 = 9.5, shown as 10 turns.
            if (currentResearchProject == null)
            {
                MainUI.researchIcon.text = "N/A";
            }
            else
            {
                int calculatedResearchPerTurn = Level.races[Level.myRace].calculatedResearchPerTurn;
                int pointsLeft = currentResearchProject.researchPointCost - currentResearchProject.researchPoints;
                // The division is done in float, so zero research per turn gives infinity or NaN
                // rather than an exception. That case is taken by the <= 0 branch before turnsLeft
                // is shown.
                float exactTurns = pointsLeft / (float)calculatedResearchPerTurn;
                int turnsLeft = (int)System.Math.Ceiling((double)exactTurns);
                if (Level.races[Level.myRace].pauseResearch > 0)
                {
                    MainUI.researchIcon.text = "HALT";
                }
                else if (MainUI.researchIcon.Contains(MouseHandler.x, MouseHandler.y))
                {
                    MainUI.researchIcon.text = calculatedResearchPerTurn + " \n RP";
                }
                else if (calculatedResearchPerTurn <= 0)
                {
                    MainUI.researchIcon.text = "---- \n turns";
                }
                else if (turnsLeft <= 1)
                {
                    MainUI.researchIcon.text = "1 \n turn";
                }
                else
                {
                    MainUI.researchIcon.text = turnsLeft + " \n turns";
                }
            }
            // lineGap is 16 scaled px. The upper line of each two-line icon sits half a gap above
            // the centre and the lower line a full gap below it.
            int lineGap = (int)(Predestination.Shared.uiScale * 16f);
            // The icon's own text is cleared before drawing, because the two money lines are drawn
            // separately, spaced lineGap apart around the icon centre.
            MainUI.moneyIcon.text = "";
            MainUI.moneyIcon.Draw(0);
            Predestination.Shared.DrawText(14f, true, string.Concat(Level.races[Level.myRace].spaceMoney), new Microsoft.Xna.Framework.Vector2(MainUI.moneyIcon.bounds.Center.X, MainUI.moneyIcon.bounds.Center.Y - lineGap / 2), Microsoft.Xna.Framework.Color.White, Predestination.Shared.CentreAxis.bothAxes, true);
            Predestination.Shared.DrawText(14f, true, incomeSign + Level.races[Level.myRace].spaceMoneyPerTurn, new Microsoft.Xna.Framework.Vector2(MainUI.moneyIcon.bounds.Center.X, MainUI.moneyIcon.bounds.Center.Y + lineGap), Microsoft.Xna.Framework.Color.White, Predestination.Shared.CentreAxis.bothAxes, true);
            MainUI.populationIcon.Draw(0);
            Predestination.Shared.DrawText(14f, true, "Year:", new Microsoft.Xna.Framework.Vector2(MainUI.populationIcon.bounds.Center.X, MainUI.populationIcon.bounds.Center.Y - lineGap / 2), Microsoft.Xna.Framework.Color.White, Predestination.Shared.CentreAxis.bothAxes, true);
            // The stardate is 1000 plus a tenth of the turn count, with the remainder after the
            // dot. For example, turn 123 shows 1012.3.
            int year = 1000 + Level.turn / 10;
            Predestination.Shared.DrawText(14f, true, string.Concat(new object[]
            {
                year,
                ".",
                Level.turn % 10
            }), new Microsoft.Xna.Framework.Vector2(MainUI.populationIcon.bounds.Center.X, MainUI.populationIcon.bounds.Center.Y + lineGap), Microsoft.Xna.Framework.Color.White, Predestination.Shared.CentreAxis.bothAxes, true);
            MainUI.commandIcon.text = "";
            MainUI.commandIcon.Draw(0);
            Predestination.Shared.DrawText(14f, true, string.Concat(new object[]
            {
                Level.races[Level.myRace].commandPointsUsed,
                " / ",
                Level.races[Level.myRace].commandPoints
            }), new Microsoft.Xna.Framework.Vector2(MainUI.commandIcon.bounds.Center.X, MainUI.commandIcon.bounds.Center.Y), Microsoft.Xna.Framework.Color.White, Predestination.Shared.CentreAxis.bothAxes, true);
            if (MainUI.taxWindow.activated || MainUI.taxWindow.animating)
            {
                MainUI.taxWindow.Draw(Microsoft.Xna.Framework.Color.White, buttonColour, false, 1f);
            }
            MainUI.researchIcon.Draw(0);
            MainUI.menuMenu.Draw(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.coloniesMenu.Draw(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.fleetMenu.Draw(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.diplomacyMenu.Draw(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.researchMenu.Draw(Microsoft.Xna.Framework.Color.White, buttonColour);
            // The end turn button is anchored 10 unscaled px from the bottom-right corner.
            MainUI.endTurnButton.Move(GameOptions.screenWidth - (MainUI.endTurnButton.bounds.Width + 10), GameOptions.screenHeight - (MainUI.endTurnButton.bounds.Height + 10));
            MainUI.endTurnButton.grayedOut = MainUI.endTurnBlocked;
            // In manual mode the button also greys while a turn is being processed. In auto mode
            // it stays live so that it can switch automatic ending off.
            if ((Predestination.Shared.endTurnThread.IsAlive || Predestination.Shared.endingTurn) && !GameOptions.gameplayAutoEndTurn)
            {
                MainUI.endTurnButton.grayedOut = true;
            }
            MainUI.endTurnButton.Draw(0);
            // The galaxy button sits left of the end turn button, overlapping it by a quarter of
            // its own width. It is drawn only when the star map is enabled for the player's race.
            MainUI.galaxyButton.Move(MainUI.endTurnButton.bounds.X - (int)(MainUI.galaxyButton.bounds.Width * 0.75f), GameOptions.screenHeight - (MainUI.galaxyButton.bounds.Height + 10));
            if (Level.races[Level.myRace].enableStarMap)
            {
                MainUI.galaxyButton.Draw(0);
            }
        }
        /// <summary>
        /// Draws the open dropdown contents in an alpha-blended batch, then the taskbar faded by
        /// taskbarAlpha, then an additive batch for research feedback on the research button and
        /// icon.
        /// </summary>
        public static void DrawUIContents(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.Color buttonColour)
        {
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate);
            MainUI.menuMenu.DrawMenuContents(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.coloniesMenu.DrawMenuContents(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.fleetMenu.DrawMenuContents(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.diplomacyMenu.DrawMenuContents(Microsoft.Xna.Framework.Color.White, buttonColour);
            MainUI.researchMenu.DrawMenuContents(Microsoft.Xna.Framework.Color.White, buttonColour);
            SpriteBatchXNA.End();
            Microsoft.Xna.Framework.Color colour = new Microsoft.Xna.Framework.Color(1f, 1f, 1f, MainUI.taskbarAlpha);
            MainUI.taskBar.Draw(colour, colour);
            Technology currentResearchProject = Level.races[Level.myRace].currentResearchProject;
            if (currentResearchProject == null)
            {
                MainUI.researchIcon.text = "N/A";
            }
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate);
            // With no project, the research button and icon are overdrawn additively in purple, so
            // they glow until a project is chosen.
            if (currentResearchProject == null)
            {
                MainUI.researchMenu.button.Draw(Predestination.Shared.purple, Predestination.Shared.purple, 0);
                MainUI.researchIcon.Draw(Predestination.Shared.purple, Predestination.Shared.purple, 0);
            }
            else
            {
                // Progress fills the icon from the bottom. For example, an 80 px tall icon at 25 %
                // progress fills its bottom 20 px, using the lower quarter of the source image
                // from 0.75 of its height. The fill is drawn twice, once in pure blue and once in
                // Shared.blue.
                int researchPointCost = currentResearchProject.researchPointCost;
                float progress = currentResearchProject.researchPoints / (float)researchPointCost;
                if (currentResearchProject.researchPoints > 0)
                {
                    int fillHeight = (int)(MainUI.researchIcon.bounds.Height * progress);
                    Microsoft.Xna.Framework.Rectangle destinationRectangle = new Microsoft.Xna.Framework.Rectangle(MainUI.researchIcon.bounds.X, MainUI.researchIcon.bounds.Bottom - fillHeight, MainUI.researchIcon.bounds.Width, fillHeight);
                    Microsoft.Xna.Framework.Rectangle value = new Microsoft.Xna.Framework.Rectangle(0, (int)(MainUI.researchIcon.whiteImage.Height * (1f - progress)), MainUI.researchIcon.whiteImage.Width, (int)(MainUI.researchIcon.whiteImage.Height * progress));
                    SpriteBatchXNA.Draw(MainUI.researchIcon.whiteImage, destinationRectangle, value, new Microsoft.Xna.Framework.Color(0f, 0f, 1f, 1f));
                    SpriteBatchXNA.Draw(MainUI.researchIcon.whiteImage, destinationRectangle, value, Predestination.Shared.blue);
                }
            }
            SpriteBatchXNA.End();
        }
        /// <summary>
        /// Switches every dropdown and the top line between blurred and unblurred images by
        /// swapping textures with their noblur twins. It does not read GameOptions.uiBlur, so it
        /// must be called exactly once per change of that flag.
        /// </summary>
        internal static void BlurSwap()
        {
            MainUI.menuMenu.SwitchBlur();
            MainUI.coloniesMenu.SwitchBlur();
            MainUI.diplomacyMenu.SwitchBlur();
            MainUI.fleetMenu.SwitchBlur();
            MainUI.researchMenu.SwitchBlur();
            Microsoft.Xna.Framework.Graphics.Texture2D whiteImage = MainUI.lineEdge.whiteImage;
            MainUI.lineEdge.whiteImage = MainUI.lineEdgeNoBlur.whiteImage;
            MainUI.lineEdgeNoBlur.whiteImage = whiteImage;
            whiteImage = MainUI.line.whiteImage;
            MainUI.line.whiteImage = MainUI.lineNoBlur.whiteImage;
            MainUI.lineNoBlur.whiteImage = whiteImage;
        }
        /// <summary>
        /// Recomputes the top line width, dropdown heights and button slots for the current screen
        /// width and uiScale, using the same UIDetails.txt values and slot rules as Initialize. It
        /// does not rebuild the menus or move the icons, taskbar or save slots.
        /// </summary>
        internal static void RescaleResolution()
        {
            string path = "Content/UIimages/" + GameOptions.UIName + "/UIDetails.txt";
            string text = System.IO.File.ReadAllText(path);
            string[] details = text.Split(new char[]
            {
                ','
            });
            int x = 0;
            MainUI.uiTopBarBlackFactor = 0f;
            int.TryParse(details[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x);
            float.TryParse(details[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out MainUI.uiTopBarBlackFactor);
            // A new money icon is built here only to measure its width, and the live moneyIcon is
            // left untouched.
            ColouredUIElement moneyIconTemplate = new ColouredUIElement("\\Money Hex Icon", 0, 0);
            Microsoft.Xna.Framework.Rectangle lineBounds = new Microsoft.Xna.Framework.Rectangle(0, 0, GameOptions.screenWidth - moneyIconTemplate.bounds.Width * 2, (int)(MainUI.line.whiteImage.Height * Predestination.Shared.uiScale));
            MainUI.line.bounds = lineBounds;
            int buttonStep = (int)((MainUI.diplomacyMenu.button.whiteImage.Width + x) * Predestination.Shared.uiScale);
            MainUI.menuMenu.CalculateHeight(MainUI.line.bounds.Height);
            MainUI.coloniesMenu.CalculateHeight(MainUI.line.bounds.Height);
            MainUI.diplomacyMenu.CalculateHeight(MainUI.line.bounds.Height);
            MainUI.fleetMenu.CalculateHeight(MainUI.line.bounds.Height);
            MainUI.researchMenu.CalculateHeight(MainUI.line.bounds.Height);
            Microsoft.Xna.Framework.Rectangle menuButtonBounds = new Microsoft.Xna.Framework.Rectangle(0, 0, (int)(MainUI.menuMenu.button.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.menuMenu.button.whiteImage.Height * Predestination.Shared.uiScale));
            Microsoft.Xna.Framework.Rectangle slot1Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot1Bounds.Offset(buttonStep, 0);
            Microsoft.Xna.Framework.Rectangle slot2Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot2Bounds.Offset(buttonStep * 2, 0);
            Microsoft.Xna.Framework.Rectangle slot3Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot3Bounds.Offset(buttonStep * 3, 0);
            Microsoft.Xna.Framework.Rectangle slot4Bounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            slot4Bounds.Offset(buttonStep * 4, 0);
            Microsoft.Xna.Framework.Rectangle lineEdgeBounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, (int)(MainUI.lineEdge.whiteImage.Width * Predestination.Shared.uiScale), (int)(MainUI.lineEdge.whiteImage.Height * Predestination.Shared.uiScale));
            lineEdgeBounds.Offset(buttonStep * 4, 0);
            MainUI.menuMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(menuButtonBounds.X, menuButtonBounds.Y, menuButtonBounds.Width, menuButtonBounds.Height);
            MainUI.menuMenu.button.bounds = menuButtonBounds;
            MainUI.coloniesMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot2Bounds.X, slot2Bounds.Y, slot2Bounds.Width, slot2Bounds.Height);
            MainUI.coloniesMenu.button.bounds = slot3Bounds;
            MainUI.diplomacyMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot3Bounds.X, slot3Bounds.Y, slot3Bounds.Width, slot3Bounds.Height);
            MainUI.diplomacyMenu.button.bounds = slot2Bounds;
            MainUI.fleetMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot1Bounds.X, slot1Bounds.Y, slot1Bounds.Width, slot1Bounds.Height);
            MainUI.fleetMenu.button.bounds = slot1Bounds;
            MainUI.researchMenu.button.originalBounds = new Microsoft.Xna.Framework.Rectangle(slot4Bounds.X, slot4Bounds.Y, slot4Bounds.Width, slot4Bounds.Height);
            MainUI.researchMenu.button.bounds = slot4Bounds;
        }
        /// <summary>
        /// Removes the slot folder recursively if present, then refreshes the slot labels. If the
        /// slot recorded for Quick Load no longer exists, the record is reset to -1 so Quick Load
        /// does nothing. The main menu's save list is refreshed when that screen is active.
        /// </summary>
        internal static void DeleteSaveGame(int slotNumber)
        {
            string path = GameOptions.GetSaveDirectory() + "Save" + slotNumber;
            if (System.IO.Directory.Exists(path))
            {
                System.IO.Directory.Delete(path, true);
            }
            MainUI.SaveUpdate();
            string path2 = GameOptions.GetSaveDirectory() + "Save" + GameOptions.lastSavedSlotNumber;
            if (!System.IO.Directory.Exists(path2))
            {
                GameOptions.lastSavedSlotNumber = -1;
            }
            if (MainMenuScreen.instance.IsActive)
            {
                MainMenuScreen.instance.UpdateSaveRaces();
            }
        }
        internal static void FlashObjectiveComplete(SingleplayerMission.Stage stage, SingleplayerMission.Objective objective)
        {
        }
        internal static void FlashObjectiveFailed(SingleplayerMission.Stage stage, SingleplayerMission.Objective objective)
        {
        }
        internal static void FlashAllObjectives()
        {
        }

        /// <summary>
        /// Describes one queued dialog as a set of optional parts. HandlePopupQueue adds a section
        /// for each part that is set, so the Add methods can be combined. Unset reference fields
        /// stay null and both slot numbers start at -1, which is how HandlePopupQueue tells what to
        /// show.
        /// </summary>
        public class PopupInfo
        {
            /// <summary>
            /// Passed to the dialog as popupType. Of these values, HandlePopupQueue itself tests
            /// only AttackInSpace.
            /// </summary>
            public enum PopupType
            {
                Basic,
                SaveShip,
                SaveShipAs,
                DiscardShipChanges,
                PlanetSpecial,
                ResearchComplete,
                RandomEvent,
                ColonisePlanet,
                OverwriteBlueprint,
                OverwriteByBlueprint,
                SaveNewBlueprintAs,
                ChangeShipHull,
                PlanetLeaderOffer,
                ShipCaptainOffer,
                PlanetLeaderDismiss,
                ShipCaptainDismiss,
                ShipCaptainAssign,
                PlanetLeaderAssign,
                OpenPlanet,
                OpenFleet,
                OpenStar,
                OpenMenu,
                OpenTaxWindow,
                PlanetAttacked,
                FleetCombatResolveResults,
                SaveGameOverwrite,
                SaveGameOverwriteName,
                SaveGameDelete,
                RiftInvestigate,
                AttackInSpace,
                RenamePlanet
            }

            public MainUI.PopupInfo.PopupType type;
            public string name;
            public string description;
            public System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D> topleftImages;
            public System.Collections.Generic.List<float> topleftImagesScale;
            public System.Collections.Generic.List<bool> topleftImagesCentred;
            public System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2> topleftImagesPositionPercentage;
            public string leftButtonText;
            public string rightButtonText;
            public object leftButtonObject;
            public object rightButtonObject;
            public Planet planetTooltip;
            public Microsoft.Xna.Framework.Vector2 planetTooltipLoc;
            public bool typingArea;
            public float typingAreaStart;
            public float typingAreaEnd;
            public float textAreaStart;
            public float textAreaEnd;
            public Star disasterStar;
            public Planet disasterPlanet;
            public Disaster disaster;
            public PlanetLeader planetLeader;
            public ShipCaptain shipCaptain;
            public bool commanderFree;
            public bool commanderInfo;
            public bool commanderFire;
            public bool commanderAssignCap;
            public Ship commanderAssignCurShip;
            public Ship commanderAssignNewShip;
            public string jingleName;
            public float jingleVolume;
            public Star arriveAtStar;
            /// <summary>
            /// Rectangle the system window animates from on a plain arrival. AddArriveAtStar does
            /// not set it.
            /// </summary>
            public Microsoft.Xna.Framework.Rectangle arriveAtStarStartRect;
            public Fleet fleet;
            public Deposit foundDeposit;
            public Planet openPlanet;
            public Infrastructure openInfrastructure;
            public Technology foundTechnology;
            public bool excavationComplete;
            public Planet.Anomaly foundAnomaly;
            public Technology anomalyRPAppliedToTech;
            public bool foundSplinterColony;
            public bool foundSplinterColonyDead;
            public bool industrialStrike;
            public bool scientificStrike;
            public bool administrativeStrike;
            public bool strikeEnded;
            /// <summary>
            /// Number of buildings that are neither powered nor online, held as text.
            /// HandlePopupQueue only checks that it is not null.
            /// </summary>
            public string powercut;
            public string resourceWarningTitle;
            public string resourceWarningBody;
            public string conqueredMessageTitle;
            public string conqueredMessageBody;
            /// <summary>
            /// Name of the blockading side. When set, an arrival shows the blockade dialog instead
            /// of moving the system window.
            /// </summary>
            public string arriveAtStarBlockaded;
            public Planet planetSurvey;
            public string planetSurveyContents;
            public Technology finishedTech;
            public bool openTaxWindow;
            public bool commanderAssignPla;
            public Planet commanderAssignCurPlanet;
            public Planet commanderAssignNewPlanet;
            public Planet planetAttacked;
            /// <summary>
            /// Race number compared with Level.myRace to pick between the player-attacking and
            /// player-defending wording.
            /// </summary>
            public int planetAttackedOwner;
            public System.Collections.Generic.List<Ship> planetAttackedAttackers;
            public System.Collections.Generic.List<Ship> planetAttackedDefenders;
            public int planetAttackedRaceOfAttacker;
            public TemporalRift riftAttacked;
            public System.Collections.Generic.List<Ship> riftAttackedAttackers;
            public System.Collections.Generic.List<Ship> riftAttackedDefenders;
            public bool fleetCombatResults;
            public bool fleetCombatResultsAttackerWon;
            public System.Collections.Generic.List<Ship> fleetCombatResultsDestroyedAttackers;
            public System.Collections.Generic.List<Ship> fleetCombatResultsDestroyedDefenders;
            public Race fleetCombatResultsAttacker;
            public Race fleetCombatResultsDefender;
            public TemporalRift temporalRiftInRange;
            public string planetAttackedBombDamage;
            /// <summary>
            /// Both slot numbers are 1-based, and -1 means the entry has no save action.
            /// </summary>
            public int saveGameOverwriteSlot;
            public int saveGameDeleteSlot;
            public bool saveGameOverwriteSlotFull;
            public bool attackInSpace;
            public Fleet attackInSpaceAttackFleet;
            public Fleet attackInSpaceDefenseFleet;
            /// <summary>
            /// Creates the four image lists up front, so AddImage and HandlePopupQueue can use them
            /// without null checks. Both save slots are marked unused with -1.
            /// </summary>
            public PopupInfo(MainUI.PopupInfo.PopupType type)
            {
                this.topleftImages = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D>();
                this.topleftImagesScale = new System.Collections.Generic.List<float>();
                this.topleftImagesCentred = new System.Collections.Generic.List<bool>();
                this.topleftImagesPositionPercentage = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector2>();
                this.type = type;
                this.saveGameDeleteSlot = -1;
                this.saveGameOverwriteSlot = -1;
            }
            public void AddText(string s, float textSize, bool textBold, float ystart, float yend)
            {
                this.description = s;
                this.textAreaStart = ystart;
                this.textAreaEnd = yend;
            }
            /// <summary>
            /// Appends to all four image lists together, keeping them the same length so one index
            /// reads a whole image entry.
            /// </summary>
            public void AddImage(Microsoft.Xna.Framework.Graphics.Texture2D image, float scale, bool centre, Microsoft.Xna.Framework.Vector2 positionPercentage)
            {
                this.topleftImages.Add(image);
                this.topleftImagesCentred.Add(centre);
                this.topleftImagesScale.Add(scale);
                this.topleftImagesPositionPercentage.Add(positionPercentage);
            }
            public void AddTitle(string s, float fontSize, bool fontBold = true)
            {
                this.name = s;
            }
            public void AddTypingArea(float ystart, float yend)
            {
                this.typingArea = true;
                this.typingAreaStart = ystart;
                this.typingAreaEnd = yend;
            }
            public void AddLeftButton(string buttonText, object buttonObject)
            {
                this.leftButtonText = buttonText;
                this.leftButtonObject = buttonObject;
            }
            public void AddRightButton(string buttonText, object buttonObject = null)
            {
                this.rightButtonText = buttonText;
                this.rightButtonObject = buttonObject;
            }
            internal void AddPlanetTooltip(Planet planet, Microsoft.Xna.Framework.Vector2 position)
            {
                this.planetTooltip = planet;
                this.planetTooltipLoc = position;
            }
            public void AddDisaster(Disaster disaster, Planet disasterPlanet, Star disasterStar)
            {
                this.disaster = disaster;
                this.disasterPlanet = disasterPlanet;
                this.disasterStar = disasterStar;
            }
            internal void AddPlanetLeader(PlanetLeader leader, bool free, bool justinfo, bool actuallyFire)
            {
                this.commanderFire = actuallyFire;
                this.commanderFree = free;
                this.commanderInfo = justinfo;
                this.planetLeader = leader;
            }
            internal void AddShipCaptain(ShipCaptain captain, bool free, bool justinfo, bool actuallyFire)
            {
                this.commanderFire = actuallyFire;
                this.commanderFree = free;
                this.commanderInfo = justinfo;
                this.shipCaptain = captain;
            }
            /// <summary>
            /// Sets the assign flag, so HandlePopupQueue shows the assignment section instead of
            /// the captain offer, and clears the other captain flags.
            /// </summary>
            internal void AddShipCaptainAssignment(ShipCaptain captain, Ship currentShip, Ship newShip)
            {
                this.shipCaptain = captain;
                this.commanderInfo = false;
                this.commanderFree = false;
                this.commanderFire = false;
                this.commanderAssignCap = true;
                this.commanderAssignCurShip = currentShip;
                this.commanderAssignNewShip = newShip;
            }
            /// <summary>
            /// Sets the assign flag, so HandlePopupQueue shows the leader assignment section
            /// instead of the plain leader section, and clears the other leader flags.
            /// </summary>
            internal void AddPlanetLeaderAssignment(PlanetLeader leader, Planet currentPlanet, Planet newPlanet)
            {
                this.planetLeader = leader;
                this.commanderInfo = false;
                this.commanderFree = false;
                this.commanderFire = false;
                this.commanderAssignPla = true;
                this.commanderAssignCurPlanet = currentPlanet;
                this.commanderAssignNewPlanet = newPlanet;
            }
            internal void AddArriveAtStar(Star star)
            {
                this.arriveAtStar = star;
            }
            /// <summary>
            /// Setting both fields routes the entry to the blockade dialog rather than the system
            /// window move.
            /// </summary>
            internal void AddStarBlockaded(Star star, string whoIsBlockadingMe)
            {
                this.arriveAtStarBlockaded = whoIsBlockadingMe;
                this.arriveAtStar = star;
            }
            /// <summary>
            /// Also sets openPlanet, which becomes the dialog's planetOpen.
            /// </summary>
            internal void AddSurveyReport(Planet planet, string surveyReport)
            {
                this.planetSurvey = planet;
                this.planetSurveyContents = surveyReport;
                this.openPlanet = planet;
            }
            internal void AddFleet(Fleet fleet)
            {
                this.fleet = fleet;
            }
            internal void AddFoundDeposit(Deposit deposit, Planet planet)
            {
                this.foundDeposit = deposit;
                this.openPlanet = planet;
            }
            internal void AddFoundArtifact(Infrastructure planetArtifact, Planet planet)
            {
                this.excavationComplete = true;
                this.openInfrastructure = planetArtifact;
                this.openPlanet = planet;
            }
            internal void AddFoundArtifact(Technology shipArtifact, Planet planet)
            {
                this.excavationComplete = true;
                this.foundTechnology = shipArtifact;
                this.openPlanet = planet;
            }
            internal void AddFoundNoArtifact(Planet planet)
            {
                this.excavationComplete = true;
                this.openPlanet = planet;
            }
            internal void AddFoundAnomaly(Planet.Anomaly anomaly, Planet planet, Technology techpromoted)
            {
                this.foundAnomaly = anomaly;
                this.openPlanet = planet;
                this.anomalyRPAppliedToTech = techpromoted;
            }
            internal void AddSplinterColony(Planet planet, bool hasDied)
            {
                this.foundSplinterColony = true;
                this.foundSplinterColonyDead = hasDied;
                this.openPlanet = planet;
            }
            /// <summary>
            /// whichStrike 1, 2 and 3 mean industrial, scientific and administrative. Any other
            /// value leaves the entry unchanged, openPlanet included.
            /// </summary>
            internal void AddStrikeAction(Planet planet, bool strikeEnded, int whichStrike)
            {
                if (whichStrike < 1 || whichStrike > 3)
                {
                    return;
                }
                this.strikeEnded = strikeEnded;
                if (whichStrike == 1)
                {
                    this.industrialStrike = true;
                }
                if (whichStrike == 2)
                {
                    this.scientificStrike = true;
                }
                if (whichStrike == 3)
                {
                    this.administrativeStrike = true;
                }
                this.openPlanet = planet;
            }
            /// <summary>
            /// Counts the buildings across all colonies that are neither powered nor online, and
            /// stores the count as text. For example, two such buildings give "2".
            /// </summary>
            internal void AddPowerCut(Planet planet)
            {
                System.Collections.Generic.List<Building> unpowered = new System.Collections.Generic.List<Building>();
                for (int i = 0; i < planet.colonies.Count; i++)
                {
                    System.Collections.Generic.List<Building> buildings = planet.colonies[i].BuildingList(true, false);
                    for (int j = 0; j < buildings.Count; j++)
                    {
                        if (!buildings[j].powered && !buildings[j].online)
                        {
                            unpowered.Add(buildings[j]);
                        }
                    }
                }
                this.powercut = unpowered.Count + "";
                this.openPlanet = planet;
            }
            internal void AddResourceWarning(Planet planet, string resourceWarningTitle, string resourceWarningBody)
            {
                this.resourceWarningBody = resourceWarningBody;
                this.resourceWarningTitle = resourceWarningTitle;
                this.openPlanet = planet;
            }
            internal void AddPlanetConquer(Planet planet, string conqueredMessageTitle, string conqueredMessageBody)
            {
                this.conqueredMessageBody = conqueredMessageBody;
                this.conqueredMessageTitle = conqueredMessageTitle;
                this.openPlanet = planet;
            }
            internal void AddResearchComplete(Technology technology)
            {
                this.finishedTech = technology;
            }
            internal void AddTaxOpen()
            {
                this.openTaxWindow = true;
            }
            internal void AddJingle(string jingleName, float jingleVolume = 0.5f)
            {
                this.jingleName = jingleName;
                this.jingleVolume = jingleVolume;
            }
            /// <summary>
            /// The defender list is read for its count and for whether its single member is the
            /// planet, which decides between the attack and bombardment texts.
            /// </summary>
            internal void AddPlanetAttacked(Planet planet, int planetAttackedOwner, System.Collections.Generic.List<Ship> attackers, System.Collections.Generic.List<Ship> defenders, string bombDamage, int raceOfAttacker)
            {
                this.planetAttacked = planet;
                this.planetAttackedOwner = planetAttackedOwner;
                this.planetAttackedAttackers = attackers;
                this.planetAttackedDefenders = defenders;
                this.planetAttackedBombDamage = bombDamage;
                this.planetAttackedRaceOfAttacker = raceOfAttacker;
            }
            internal void AddRiftAttacked(TemporalRift temporalRift, System.Collections.Generic.List<Ship> attackers, System.Collections.Generic.List<Ship> defenders)
            {
                this.riftAttacked = temporalRift;
                this.riftAttackedAttackers = attackers;
                this.riftAttackedDefenders = defenders;
            }
            /// <summary>
            /// Stores the same fields as AddRiftAttacked. Both lead to the rift investigation
            /// dialog.
            /// </summary>
            internal void AddRiftInvestigate(TemporalRift temporalRift, System.Collections.Generic.List<Ship> attackers, System.Collections.Generic.List<Ship> defenders)
            {
                this.riftAttacked = temporalRift;
                this.riftAttackedAttackers = attackers;
                this.riftAttackedDefenders = defenders;
            }
            /// <summary>
            /// Marks the entry as combat results. The first race's number compared with
            /// Level.myRace selects the player's viewpoint.
            /// </summary>
            internal void AddFleetCombatAutoResolveResults(Race fleetCombatResultsAttacker, Race fleetCombatResultsDefender, System.Collections.Generic.List<Ship> fleetCombatResultsDestroyedAttackers, System.Collections.Generic.List<Ship> fleetCombatResultsDestroyedDefenders, bool fleetCombatResultsAttackerWon)
            {
                this.fleetCombatResults = true;
                this.fleetCombatResultsAttackerWon = fleetCombatResultsAttackerWon;
                this.fleetCombatResultsDestroyedAttackers = fleetCombatResultsDestroyedAttackers;
                this.fleetCombatResultsDestroyedDefenders = fleetCombatResultsDestroyedDefenders;
                this.fleetCombatResultsAttacker = fleetCombatResultsAttacker;
                this.fleetCombatResultsDefender = fleetCombatResultsDefender;
            }
            internal void AddTemporalRift(TemporalRift rift)
            {
                this.temporalRiftInRange = rift;
            }
            /// <summary>
            /// isSlotFull selects the overwrite wording and the prefill from saveStrings. Otherwise
            /// a plain name prompt is shown.
            /// </summary>
            internal void AddSaveGameOverwrite(int slotnumber, bool isSlotFull)
            {
                this.saveGameOverwriteSlot = slotnumber;
                this.saveGameOverwriteSlotFull = isSlotFull;
            }
            internal void AddSaveGameDelete(int slotnumber)
            {
                this.saveGameDeleteSlot = slotnumber;
            }
        }
    }
}
