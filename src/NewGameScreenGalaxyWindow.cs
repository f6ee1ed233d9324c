/*
 * Runs the galaxy options panel of the new game screen. The constructor builds one row per
 * setting: a text button with an outline arrow and a filled arrow on each side. It then loads the
 * saved choices from GameOptions through SetGalaxyOptions, and GrayOutButtons sets the arrow
 * states and labels to match. After that, HandleInput steps a setting up or down when an arrow is
 * clicked, keeping the grayed flags and the label text in step with the value. Draw lays the rows
 * out down the panel every frame, scaled by Shared.uiScale, and fades them with the window
 * transition. Open and Close ask the base Window to animate between its rectangles.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Panel window whose public fields hold the chosen galaxy settings. The grayedOut flags on the
    /// left and right arrows double as the record of whether the value sits at the low or high end
    /// of its range.
    /// </summary>
    public class NewGameScreenGalaxyWindow : Window
    {
        /// <summary>
        /// Each setting has five elements: the selector button that shows the label, the outline
        /// arrows that take clicks and carry the grayedOut state, and the filled arrows that Draw
        /// lays over an outline arrow only while that arrow is not grayed out.
        /// </summary>
        ColouredUIElement difficultySelector;
        ColouredUIElement difficultyLeft;
        ColouredUIElement difficultyRight;
        ColouredUIElement difficultyLeftFilled;
        ColouredUIElement difficultyRightFilled;

        ColouredUIElement galaxySizeSelector;
        ColouredUIElement galaxySizeLeft;
        ColouredUIElement galaxySizeRight;
        ColouredUIElement galaxySizeLeftFilled;
        ColouredUIElement galaxySizeRightFilled;

        ColouredUIElement galaxyAgeSelector;
        ColouredUIElement galaxyAgeLeft;
        ColouredUIElement galaxyAgeRight;
        ColouredUIElement galaxyAgeLeftFilled;
        ColouredUIElement galaxyAgeRightFilled;

        ColouredUIElement empireAgeSelector;
        ColouredUIElement empireAgeLeft;
        ColouredUIElement empireAgeRight;
        ColouredUIElement empireAgeLeftFilled;
        ColouredUIElement empireAgeRightFilled;

        ColouredUIElement map2DSelector;
        ColouredUIElement map2DLeft;
        ColouredUIElement map2DRight;
        ColouredUIElement map2DLeftFilled;
        ColouredUIElement map2DRightFilled;

        ColouredUIElement revenantSelector;
        ColouredUIElement revenantLeft;
        ColouredUIElement revenantRight;
        ColouredUIElement revenantLeftFilled;
        ColouredUIElement revenantRightFilled;

        ColouredUIElement wormholesSelector;
        ColouredUIElement wormholesLeft;
        ColouredUIElement wormholesRight;
        ColouredUIElement wormholesLeftFilled;
        ColouredUIElement wormholesRightFilled;

        ColouredUIElement gasSelector;
        ColouredUIElement gasLeft;
        ColouredUIElement gasRight;
        ColouredUIElement gasLeftFilled;
        ColouredUIElement gasRightFilled;

        ColouredUIElement planetSizeSelector;
        ColouredUIElement planetSizeLeft;
        ColouredUIElement planetSizeRight;
        ColouredUIElement planetSizeLeftFilled;
        ColouredUIElement planetSizeRightFilled;

        ColouredUIElement galaxyTypeSelector;
        ColouredUIElement galaxyTypeLeft;
        ColouredUIElement galaxyTypeRight;
        ColouredUIElement galaxyTypeLeftFilled;
        ColouredUIElement galaxyTypeRightFilled;

        ColouredUIElement numRacesSelector;
        ColouredUIElement numRacesLeft;
        ColouredUIElement numRacesRight;
        ColouredUIElement numRacesLeftFilled;
        ColouredUIElement numRacesRightFilled;

        /// <summary>
        /// Header image for the panel. Draw pins it to the right screen edge and writes the "Galaxy
        /// Options:" title inside it.
        /// </summary>
        ColouredUIElement optionsTop;
        
        /// <summary>
        /// Current selections. The constructor gives them defaults, SetGalaxyOptions overwrites
        /// them from GameOptions, and HandleInput changes them as arrows are clicked.
        /// </summary>
        public Galaxy.GalaxyAge galaxyAge;
        public Galaxy.GalaxyType galaxyType;
        public Galaxy.GalaxySize galaxySize;
        public bool galaxy2DMap;
        /// <summary>
        /// Not set in the constructor itself; SetGalaxyOptions copies it from
        /// GameOptions.galaxyWormholes before GrayOutButtons reads it.
        /// </summary>
        public bool wormholes;
        public PlanetAI.PlanetAIDifficulty difficulty;
        public Level.EmpireAge empireAge;
        /// <summary>
        /// Plain index whose ends GrayOutButtons treats as 0 and 5.
        /// </summary>
        public int gasColour;
        /// <summary>
        /// Count of enemy races shown in the label. It is held one below
        /// GameOptions.galaxyNumRaces, so a stored 3 is shown as "Enemy Races: 2".
        /// </summary>
        public int numRaces;
        /// <summary>
        /// Plain index whose ends GrayOutButtons treats as 0 and 3. It is shown as a number in the
        /// label.
        /// </summary>
        public int planetSize;
        public Galaxy.RevenantAttackType revenantAttacks;

        /// <summary>
        /// Builds every row, sizes the panel from its background image, marks it as open and fully
        /// shown, and then loads and reflects the saved options. The base constructor is always
        /// given "PlanetColony" as the window name.
        /// </summary>
        public NewGameScreenGalaxyWindow(string windowName, int topLeftX, int topLeftY, int width, int height):base ("PlanetColony", topLeftX, topLeftY, width, height)
        {
            // Every element starts at -1000,-1000, which is off-screen. Draw moves the rows it
            // shows to their real positions every frame, so these starting coordinates only matter
            // before the first draw.
            optionsTop = new ColouredUIElement("", "New Game Options Top", "", -1000, -1000);

            // All selectors use the same button image. Because of this, Draw can use the height of
            // the difficulty selector as the row pitch for every row.
            difficultySelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            difficultySelector.AddText(14.0f, false, "Difficulty: Easy", Color.White, Color.White);
            difficultyLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            difficultyRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            difficultyLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            difficultyRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            // Fallback value. It stays only if no PlanetAIDifficulty name matches
            // GameOptions.galaxyDifficulty in SetGalaxyOptions.
            difficulty = PlanetAI.PlanetAIDifficulty.Easy;

            galaxySizeSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            galaxySizeSelector.AddText(14.0f, false, "Size: Medium", Color.White, Color.White);
            galaxySizeLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            galaxySizeRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            galaxySizeLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            galaxySizeRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            galaxySize = Galaxy.GalaxySize.Medium;

            galaxyAgeSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            galaxyAgeSelector.AddText(14.0f, false, "Age: Young", Color.White, Color.White);
            galaxyAgeLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            galaxyAgeRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            galaxyAgeLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            galaxyAgeRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            galaxyAge = Galaxy.GalaxyAge.Young;
            
            map2DSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            map2DSelector.AddText(14.0f, false, "3D Map", Color.White, Color.White);
            map2DLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            map2DRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            map2DLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            map2DRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            galaxy2DMap = false;

            revenantSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            revenantSelector.AddText(14.0f, false, "Revenant Attacks: Average", Color.White, Color.White);
            revenantLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            revenantRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            revenantLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            revenantRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            // This flag, like the wormholesLeft flag below, is reset by GrayOutButtons at the end
            // of the constructor, so its value here does not last.
            revenantLeft.grayedOut = false;
            revenantAttacks = Galaxy.RevenantAttackType.Average;
            
            wormholesSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            wormholesSelector.AddText(14.0f, false, "Wormholes On", Color.White, Color.White);
            wormholesLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            wormholesRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            wormholesLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            wormholesRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            wormholesLeft.grayedOut = true;
            
            galaxyTypeSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            galaxyTypeSelector.AddText(14.0f, false, "Type: Elliptical Dwarf Galaxy", Color.White, Color.White);
            galaxyTypeLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            galaxyTypeRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            galaxyTypeLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            galaxyTypeRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            // Fallback type, which GrayOutButtons treats as the right-hand end of the type range;
            // StellarNursery is the left-hand end.
            galaxyType = Galaxy.GalaxyType.ElipticalCluster;

            gasSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            gasSelector.AddText(14.0f, false, "Stellar Gas: Nitrogen", Color.White, Color.White);
            gasLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            gasRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            gasLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            gasRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            // Fallback gas index at the top of its 0 to 5 range. SetGalaxyOptions replaces it with
            // GameOptions.galaxyGasColour.
            gasColour = 5;

            numRacesSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            numRacesSelector.AddText(14.0f, false, "Enemy Races: 2", Color.White, Color.White);
            numRacesLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            numRacesRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            numRacesLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            numRacesRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            // Fallback count. SetGalaxyOptions always replaces it with GameOptions.galaxyNumRaces
            // minus one.
            numRaces = 2;

            planetSizeSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            planetSizeSelector.AddText(14.0f, false, "Planet Sizes: Small", Color.White, Color.White);
            planetSizeLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            planetSizeRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            planetSizeLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            planetSizeRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            // Fallback planet size. SetGalaxyOptions always replaces it with
            // GameOptions.galaxyPlanetSize.
            planetSize = 0;

            empireAgeSelector = new ColouredUIElement("FleetCombat\\Extended Button", -1000, -1000);
            empireAgeSelector.AddText(14.0f, false, "Empire Age: Pre-Warp", Color.White, Color.White);
            empireAgeLeft = new ColouredUIElement("", "New Game Left Arrow", "", -1000, -1000);
            empireAgeRight = new ColouredUIElement("", "New Game Right Arrow", "", -1000, -1000);
            empireAgeLeftFilled = new ColouredUIElement("", "New Game Left Arrow Filled", "", -1000, -1000);
            empireAgeRightFilled = new ColouredUIElement("", "New Game Right Arrow Filled", "", -1000, -1000);
            empireAge = Level.EmpireAge.PreWarp;

            // The panel takes the size of its background image scaled by the UI scale. For
            // example, a 500 by 700 image at uiScale 1.5 gives a 750 by 1050 panel.
            int xWidth = (int)(background.whiteImage.Width * Shared.uiScale);
            int yHeight = (int)(background.whiteImage.Height * Shared.uiScale);
            // Sets the left edge 540 scaled pixels from the right screen edge and centres the
            // panel vertically. For example, at 1920x1080, uiScale 1 and a height of 600, the
            // panel sits at x = 1380 and y = 540 - 300 = 240.
            bounds = new Rectangle((int)(GameOptions.screenWidth - (540 * Shared.uiScale)), GameOptions.screenHeight/2 - yHeight/2, xWidth, yHeight);
            // finalBounds and originalBounds get the same rectangle. Close animates back to
            // originalBounds and Open animates to bounds.
            finalBounds = new Rectangle((int)(GameOptions.screenWidth - (540 * Shared.uiScale)), GameOptions.screenHeight / 2 - yHeight / 2, xWidth, yHeight);
            originalBounds = new Rectangle((int)(GameOptions.screenWidth - (540 * Shared.uiScale)), GameOptions.screenHeight / 2 - yHeight / 2, xWidth, yHeight);
            
            // Starts the panel as shown. A transition of 1 gives full opacity in Draw, and
            // activated lets Draw lay out the rows.
            activated = true;
            transition = 1.0f;

            // Order matters here. GrayOutButtons reads the loaded values to decide which arrows to
            // gray and what each label says, so it must run after SetGalaxyOptions.
            SetGalaxyOptions();
            GrayOutButtons();
        }

        /// <summary>
        /// Brings every arrow and label in line with the current field values. Each row first
        /// clears both arrows and then grays the arrow at whichever end the value has reached, so
        /// stale flags from construction never survive. Use it after changing fields directly;
        /// HandleInput instead updates only the row it touches.
        /// </summary>
        private void GrayOutButtons()
        {
            // Both arrows are cleared before the end checks. A value at neither end therefore
            // leaves both arrows active, and a value that is somehow at both ends grays both.
            difficultyLeft.grayedOut = false;
            difficultyRight.grayedOut = false;

            if (difficulty == PlanetAI.PlanetAIDifficulty.Easy)
            {
                difficultyLeft.grayedOut = true;
            }

            if (difficulty == PlanetAI.PlanetAIDifficulty.Impossible)
            {
                difficultyRight.grayedOut = true;
            }

            galaxySizeLeft.grayedOut = false;
            galaxySizeRight.grayedOut = false;

            if (galaxySize == Galaxy.GalaxySize.Tiny)
            {
                galaxySizeLeft.grayedOut = true;
            }
            if (galaxySize == Galaxy.GalaxySize.Colossal)
            {
                galaxySizeRight.grayedOut = true;
            }

            galaxyAgeLeft.grayedOut = false;
            galaxyAgeRight.grayedOut = false;
            if (galaxyAge == Galaxy.GalaxyAge.Primordial)
            {
                galaxyAgeLeft.grayedOut = true;
            }
            if (galaxyAge == Galaxy.GalaxyAge.Ancient)
            {
                galaxyAgeRight.grayedOut = true;
            }

            // Left is grayed while the 3D map is chosen and right while the 2D map is chosen. So
            // the left arrow selects 3D and the right arrow selects 2D.
            map2DLeft.grayedOut = false;
            map2DRight.grayedOut = false;
            if (!galaxy2DMap)
            {
                map2DLeft.grayedOut = true;
            }
            if (galaxy2DMap)
            {
                map2DRight.grayedOut = true;
            }
            
            revenantLeft.grayedOut = false;
            revenantRight.grayedOut = false;
            if (revenantAttacks == Galaxy.RevenantAttackType.Off)
            {
                revenantLeft.grayedOut = true;
            }
            if (revenantAttacks == Galaxy.RevenantAttackType.Insane)
            {
                revenantRight.grayedOut = true;
            }

            // For wormholes the arrows work the other way from the map row. Left is grayed while
            // wormholes are on and right while they are off, so left turns them on and right turns
            // them off, which matches HandleInput.
            wormholesLeft.grayedOut = false;
            wormholesRight.grayedOut = false;
            if (wormholes)
            {
                wormholesLeft.grayedOut = true;
            }
            if (!wormholes)
            {
                wormholesRight.grayedOut = true;
            }

            // These flags are set here, but Draw does not lay out the type, gas or planet size
            // rows, and HandleInput has no branches for their arrows.
            galaxyTypeLeft.grayedOut = false;
            galaxyTypeRight.grayedOut = false;
            if (galaxyType == Galaxy.GalaxyType.StellarNursery)
            {
                galaxyTypeLeft.grayedOut = true;
            }
            if (galaxyType == Galaxy.GalaxyType.ElipticalCluster)
            {
                galaxyTypeRight.grayedOut = true;
            }

            gasLeft.grayedOut = false;
            gasRight.grayedOut = false;
            if (gasColour == 0)
            {
                gasLeft.grayedOut = true;
            }
            if (gasColour == 5)
            {
                gasRight.grayedOut = true;
            }

            numRacesLeft.grayedOut = false;
            numRacesRight.grayedOut = false;
            // The ends checked here are 0 and 5. HandleInput clamps its lower end at 1, so a
            // loaded value of 0 grays the left arrow even though clicks never reach 0.
            if (numRaces == 0)
            {
                numRacesLeft.grayedOut = true;
            }
            if (numRaces == 5)
            {
                numRacesRight.grayedOut = true;
            }

            planetSizeLeft.grayedOut = false;
            planetSizeRight.grayedOut = false;
            if (planetSize == 0)
            {
                planetSizeLeft.grayedOut = true;
            }
            if (planetSize == 3)
            {
                planetSizeRight.grayedOut = true;
            }

            empireAgeLeft.grayedOut = false;
            empireAgeRight.grayedOut = false;
            if (empireAge == Level.EmpireAge.PreWarp)
            {
                empireAgeLeft.grayedOut = true;
            }
            if (empireAge == Level.EmpireAge.SpaceColonisation)
            {
                empireAgeRight.grayedOut = true;
            }

            // Registers the tooltip for whichever empire age is selected. HandleInput registers
            // the same texts again on each change, so the hover text follows the value.
            if (empireAge == Level.EmpireAge.PreWarp)
            {
                MainUI.tooltips.Register(empireAgeSelector, "Pre-Warp", "The Pre-Warp empire age begins at the very start of the game when your ship has crash-landed on a planet and established your first city. This allows 100% customisation of the homeworld and technology choices in the Pre-Warp tech era.");
            }
            if (empireAge == Level.EmpireAge.SpaceExploration)
            {
                MainUI.tooltips.Register(empireAgeSelector, "Space Exploration", "The Space Exploration empire age skips to the point at which you've repaired and launched your ship. All races start with the Pre-Warp era technology trees completed, with a random selection for races without the Creative race trait.");
            }
            if (empireAge == Level.EmpireAge.SpaceColonisation)
            {
                MainUI.tooltips.Register(empireAgeSelector, "Space Colonisation", "The Space Colonisation empire age is an ideal start version of the Space Exploration era. All races start with all of the technologies in the Pre-Warp era unlocked as if they had the Creative race trait.");
            }

            // These labels use the enum name exactly as ToString gives it, for example "Empire
            // Age: PreWarp". The HandleInput branches for empire age write spaced names such as
            // "Empire Age: Pre-Warp" instead.
            empireAgeSelector.text = "Empire Age: " + empireAge.ToString();
            planetSizeSelector.text = "Planet Sizes: " + planetSize;
            numRacesSelector.text = "Enemy Races: " + numRaces;
            if (wormholes)
            { 
                wormholesSelector.text = "Wormholes On";
            }
            else
            {
                wormholesSelector.text = "Wormholes Off";
            }
            if (galaxy2DMap)
            {
                map2DSelector.text = "2D Map";
            }
            else
            {
                map2DSelector.text = "3D Map";
            }
            revenantSelector.text = "Revenant Attacks: " + revenantAttacks;
            galaxyAgeSelector.text = "Age: " + galaxyAge;
            galaxySizeSelector.text = "Size: " + galaxySize;
            difficultySelector.text = "Difficulty: " + difficulty;
        }

        /// <summary>
        /// Copies the saved galaxy settings out of GameOptions. The numeric and bool options are
        /// copied directly. Each enum option is found by comparing every name of that enum with the
        /// saved string, ignoring case, so "ancient" matches GalaxyAge.Ancient. If no name matches,
        /// the field keeps its constructor default.
        /// </summary>
        private void SetGalaxyOptions()
        {
            galaxy2DMap = GameOptions.galaxy2D;
            wormholes = GameOptions.galaxyWormholes;
            gasColour = GameOptions.galaxyGasColour;
            // Stored options count one more than the number shown here. For example,
            // galaxyNumRaces 4 becomes numRaces 3.
            numRaces = GameOptions.galaxyNumRaces - 1;
            planetSize = GameOptions.galaxyPlanetSize;

            // Enum.GetValues walks every value of the enum. The comparison uses ToLowerInvariant
            // on both sides so that stored text in any letter case still selects the value.
            foreach (Galaxy.GalaxyAge gAge in Enum.GetValues(typeof(Galaxy.GalaxyAge)))
            {
                if (gAge.ToString().ToLowerInvariant() == GameOptions.galaxyAge.ToLowerInvariant())
                {
                    galaxyAge = gAge;
                }
            }

            foreach (Galaxy.GalaxyType gType in Enum.GetValues(typeof(Galaxy.GalaxyType)))
            {
                if (gType.ToString().ToLowerInvariant() == GameOptions.galaxyType.ToLowerInvariant())
                {
                    galaxyType = gType;
                }
            }

            foreach (Galaxy.GalaxySize gSize in Enum.GetValues(typeof(Galaxy.GalaxySize)))
            {
                if (gSize.ToString().ToLowerInvariant() == GameOptions.galaxySize.ToLowerInvariant())
                {
                    galaxySize = gSize;
                }
            }

            foreach (PlanetAI.PlanetAIDifficulty gDifficulty in Enum.GetValues(typeof(PlanetAI.PlanetAIDifficulty)))
            {
                if (gDifficulty.ToString().ToLowerInvariant() == GameOptions.galaxyDifficulty.ToLowerInvariant())
                {
                    difficulty = gDifficulty;
                }
            }

            foreach (Level.EmpireAge gEmpireAge in Enum.GetValues(typeof(Level.EmpireAge)))
            {
                if (gEmpireAge.ToString().ToLowerInvariant() == GameOptions.galaxyEmpireAge.ToLowerInvariant())
                {
                    empireAge = gEmpireAge;
                }
            }

            foreach (Galaxy.RevenantAttackType gRevenant in Enum.GetValues(typeof(Galaxy.RevenantAttackType)))
            {
                if (gRevenant.ToString().ToLowerInvariant() == GameOptions.galaxyRevenantAttacks.ToLowerInvariant())
                {
                    revenantAttacks = gRevenant;
                }
            }
        }

        /// <summary>
        /// Handles one frame of mouse input for the panel. Only the first arrow in the else-if
        /// chain that is under the pointer, not grayed out, and pressed this frame with a click is
        /// acted on. That branch moves its value one step, updates the opposite arrow and the
        /// label, and returns at once. The difficulty and wormhole branches return 0 and the other
        /// arrow branches return 1; a frame with no arrow hit also returns 0.
        /// </summary>
        public override int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif)
        {
            // Any press or held button inside the panel marks the menu as used through
            // Shared.interactedWithMenu. This happens whether or not an arrow is hit. The arrow
            // tests below do not depend on this bounds check.
            if (bounds.Contains(x, y))
            {
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }
            // The grayedOut test is what stops a value from stepping past its end. For example, at
            // Easy the left arrow is grayed, so a click on it is ignored before any of the
            // branches below can run.
            if (difficultyLeft.Contains(x, y) && !difficultyLeft.grayedOut && click)
            {
                // Any step down leaves room to step back up, so the right arrow is always
                // re-enabled first. Only reaching the bottom value re-grays the left arrow.
                difficultyRight.grayedOut = false;
                if (difficulty == PlanetAI.PlanetAIDifficulty.Impossible)
                {
                    difficulty = PlanetAI.PlanetAIDifficulty.Hard;
                }
                else if (difficulty == PlanetAI.PlanetAIDifficulty.Hard)
                {
                    difficulty = PlanetAI.PlanetAIDifficulty.Normal;
                }
                else if (difficulty == PlanetAI.PlanetAIDifficulty.Normal)
                {
                    difficulty = PlanetAI.PlanetAIDifficulty.Easy;
                    difficultyLeft.grayedOut = true;
                }
                // The label is rebuilt from the enum name after the step, so it always shows the
                // new value.
                difficultySelector.text = "Difficulty: " + difficulty.ToString();
                return 0;
            }
            else if (difficultyRight.Contains(x, y) && !difficultyRight.grayedOut && click)
            {
                difficultyLeft.grayedOut = false;
                if (difficulty == PlanetAI.PlanetAIDifficulty.Easy)
                {
                    difficulty = PlanetAI.PlanetAIDifficulty.Normal;
                }
                else if (difficulty == PlanetAI.PlanetAIDifficulty.Normal)
                {
                    difficulty = PlanetAI.PlanetAIDifficulty.Hard;
                }
                else if (difficulty == PlanetAI.PlanetAIDifficulty.Hard)
                {
                    difficulty = PlanetAI.PlanetAIDifficulty.Impossible;
                    difficultyRight.grayedOut = true;
                }
                difficultySelector.text = "Difficulty: " + difficulty.ToString();
                return 0;
            }
            else if (galaxySizeLeft.Contains(x, y) && !galaxySizeLeft.grayedOut && click)
            {
                galaxySizeRight.grayedOut = false;
                if (galaxySize == Galaxy.GalaxySize.Colossal)
                {
                    galaxySize = Galaxy.GalaxySize.Huge;
                }
                else if (galaxySize == Galaxy.GalaxySize.Huge)
                {
                    galaxySize = Galaxy.GalaxySize.Large;
                }
                else if (galaxySize == Galaxy.GalaxySize.Large)
                {
                    galaxySize = Galaxy.GalaxySize.Medium;
                }
                else if (galaxySize == Galaxy.GalaxySize.Medium)
                {
                    galaxySize = Galaxy.GalaxySize.Small;
                }
                else if (galaxySize == Galaxy.GalaxySize.Small)
                {
                    galaxySize = Galaxy.GalaxySize.Tiny;
                    galaxySizeLeft.grayedOut = true;
                }
                galaxySizeSelector.text = "Size: " + galaxySize.ToString();
                return 1;
            }
            else if (galaxySizeRight.Contains(x, y) && !galaxySizeRight.grayedOut && click)
            {
                galaxySizeLeft.grayedOut = false;
                if (galaxySize == Galaxy.GalaxySize.Huge)
                {
                    galaxySize = Galaxy.GalaxySize.Colossal;
                    galaxySizeRight.grayedOut = true;
                }
                else if (galaxySize == Galaxy.GalaxySize.Large)
                {
                    galaxySize = Galaxy.GalaxySize.Huge;
                }
                else if (galaxySize == Galaxy.GalaxySize.Medium)
                {
                    galaxySize = Galaxy.GalaxySize.Large;
                }
                else if (galaxySize == Galaxy.GalaxySize.Small)
                {
                    galaxySize = Galaxy.GalaxySize.Medium;
                }
                else if (galaxySize == Galaxy.GalaxySize.Tiny)
                {
                    galaxySize = Galaxy.GalaxySize.Small;
                }
                galaxySizeSelector.text = "Size: " + galaxySize.ToString();
                return 1;
            }
            else if (galaxyAgeLeft.Contains(x, y) && !galaxyAgeLeft.grayedOut && click)
            {
                galaxyAgeRight.grayedOut = false;
                if (galaxyAge == Galaxy.GalaxyAge.Ancient)
                {
                    galaxyAge = Galaxy.GalaxyAge.Old;
                }
                else if (galaxyAge == Galaxy.GalaxyAge.Old)
                {
                    galaxyAge = Galaxy.GalaxyAge.Average;
                }
                else if (galaxyAge == Galaxy.GalaxyAge.Average)
                {
                    galaxyAge = Galaxy.GalaxyAge.Young;
                }
                else if (galaxyAge == Galaxy.GalaxyAge.Young)
                {
                    galaxyAge = Galaxy.GalaxyAge.Primordial;
                    galaxyAgeLeft.grayedOut = true;
                }
                galaxyAgeSelector.text = "Age: " + galaxyAge.ToString();
                return 1;
            }
            else if (galaxyAgeRight.Contains(x, y) && !galaxyAgeRight.grayedOut && click)
            {
                galaxyAgeLeft.grayedOut = false;
                if (galaxyAge == Galaxy.GalaxyAge.Old)
                {
                    galaxyAge = Galaxy.GalaxyAge.Ancient;
                    galaxyAgeRight.grayedOut = true;
                }
                else if (galaxyAge == Galaxy.GalaxyAge.Average)
                {
                    galaxyAge = Galaxy.GalaxyAge.Old;
                }
                else if (galaxyAge == Galaxy.GalaxyAge.Young)
                {
                    galaxyAge = Galaxy.GalaxyAge.Average;
                }
                else if (galaxyAge == Galaxy.GalaxyAge.Primordial)
                {
                    galaxyAge = Galaxy.GalaxyAge.Young;
                }
                galaxyAgeSelector.text = "Age: " + galaxyAge.ToString();
                return 1;
            }
            else if (map2DLeft.Contains(x, y) && !map2DLeft.grayedOut && click)
            {
                map2DRight.grayedOut = false;
                map2DLeft.grayedOut = true;
                galaxy2DMap = false;
                map2DSelector.text = "3D map";
                return 1;
            }
            else if (map2DRight.Contains(x, y) && !map2DRight.grayedOut && click)
            {
                map2DLeft.grayedOut = false;
                map2DRight.grayedOut = true;
                galaxy2DMap = true;
                map2DSelector.text = "2D map";
                return 1;
            }
            else if (revenantLeft.Contains(x, y) && !revenantLeft.grayedOut && click)
            {
                revenantRight.grayedOut = false;
                if (revenantAttacks == Galaxy.RevenantAttackType.Insane)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Large;
                    revenantSelector.text = "Revenant Attacks: Large";
                }
                else if (revenantAttacks == Galaxy.RevenantAttackType.Large)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Average;
                    revenantSelector.text = "Revenant Attacks: Average";
                }
                else if (revenantAttacks == Galaxy.RevenantAttackType.Average)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Small;
                    revenantSelector.text = "Revenant Attacks: Small";
                }
                else if (revenantAttacks == Galaxy.RevenantAttackType.Small)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Off;
                    revenantSelector.text = "Revenant Attacks: Off";
                    revenantLeft.grayedOut = true;
                }
                return 1;
            }
            else if (revenantRight.Contains(x, y) && !revenantRight.grayedOut && click)
            {
                revenantLeft.grayedOut = false;
                if (revenantAttacks == Galaxy.RevenantAttackType.Off)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Small;
                    revenantSelector.text = "Revenant Attacks: Small";
                }
                else if (revenantAttacks == Galaxy.RevenantAttackType.Small)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Average;
                    revenantSelector.text = "Revenant Attacks: Average";
                }
                else if (revenantAttacks == Galaxy.RevenantAttackType.Average)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Large;
                    revenantSelector.text = "Revenant Attacks: Large";
                }
                else if (revenantAttacks == Galaxy.RevenantAttackType.Large)
                {
                    revenantAttacks = Galaxy.RevenantAttackType.Insane;
                    revenantSelector.text = "Revenant Attacks: Insane";
                    revenantRight.grayedOut = true;
                }
                return 1;
            }
            else if (wormholesLeft.Contains(x, y) && !wormholesLeft.grayedOut && click)
            {
                wormholesRight.grayedOut = false;
                wormholesLeft.grayedOut = true;
                wormholes = true;
                wormholesSelector.text = "Wormholes On";
                return 0;
            }
            else if (wormholesRight.Contains(x, y) && !wormholesRight.grayedOut && click)
            {
                wormholesLeft.grayedOut = false;
                wormholesRight.grayedOut = true;
                wormholes = false;
                wormholesSelector.text = "Wormholes Off";
                return 0;
            }
            else if (numRacesLeft.Contains(x, y) && !numRacesLeft.grayedOut && click)
            {
                numRaces--;
                numRacesRight.grayedOut = false;
                if (numRaces <= 1)
                {
                    numRaces = 1;
                    numRacesLeft.grayedOut = true;
                }
                numRacesSelector.text = "Enemy Races: " + numRaces;
                return 1;
            }
            else if (numRacesRight.Contains(x, y) && !numRacesRight.grayedOut && click)
            {
                // Increments and clamps at 5. For example, 4 becomes 5 and grays the right arrow,
                // and a later click is then blocked by that grayed flag.
                numRaces++;
                numRacesLeft.grayedOut = false;
                if (numRaces >= 5)
                {
                    numRaces = 5;
                    numRacesRight.grayedOut = true;
                }
                numRacesSelector.text = "Enemy Races: " + numRaces;
                return 1;
            }
            else if (empireAgeLeft.Contains(x, y) && !empireAgeLeft.grayedOut && click)
            {
                empireAgeRight.grayedOut = false;
                if (empireAge == Level.EmpireAge.SpaceExploration)
                {
                    empireAge = Level.EmpireAge.PreWarp;
                    empireAgeSelector.text = "Empire Age: Pre-Warp";
                    empireAgeLeft.grayedOut = true;
                    MainUI.tooltips.Register(empireAgeSelector, "Pre-Warp", "The Pre-Warp empire age begins at the very start of the game when your ship has crash-landed on a planet and established your first city. This allows 100% customisation of the homeworld and technology choices in the Pre-Warp tech era.");
                }
                else if (empireAge == Level.EmpireAge.SpaceColonisation)
                {
                    empireAge = Level.EmpireAge.SpaceExploration;
                    empireAgeSelector.text = "Empire Age: Space Exploration";
                    MainUI.tooltips.Register(empireAgeSelector, "Space Exploration", "The Space Exploration empire age skips to the point at which you've repaired and launched your ship. All races start with the Pre-Warp era technology trees completed, with a random selection for races without the Creative race trait.");
                }
                return 1;
            }
            else if (empireAgeRight.Contains(x, y) && !empireAgeRight.grayedOut && click)
            {
                empireAgeLeft.grayedOut = false;
                if (empireAge == Level.EmpireAge.PreWarp)
                {
                    empireAge = Level.EmpireAge.SpaceExploration;
                    empireAgeSelector.text = "Empire Age: Space Exploration";
                    MainUI.tooltips.Register(empireAgeSelector, "Space Exploration", "The Space Exploration empire age skips to the point at which you've repaired and launched your ship. All races start with the Pre-Warp era technology trees completed, with a random selection for races without the Creative race trait.");
                }
                else if (empireAge == Level.EmpireAge.SpaceExploration)
                {
                    empireAge = Level.EmpireAge.SpaceColonisation;
                    empireAgeSelector.text = "Empire Age: Space Colonisation";
                    empireAgeRight.grayedOut = true;
                    MainUI.tooltips.Register(empireAgeSelector, "Space Colonisation", "The Space Colonisation empire age is an ideal start version of the Space Exploration era. All races start with all of the technologies in the Pre-Warp era unlocked as if they had the Creative race trait.");
                }
                return 1;
            }
            
            // Reached when no active arrow was clicked this frame.
            return 0;
        }

        /// <summary>
        /// Starts the closing animation back to originalBounds and flags the window as closing. The
        /// rows keep drawing while the base reports that it is animating.
        /// </summary>
        public void Close()
        {
            AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(originalBounds.X, originalBounds.Y, originalBounds.Width, originalBounds.Height));
            closing = true;
        }

        /// <summary>
        /// Animates to the current bounds, marks the window as active, and clears the closing flag
        /// set by Close.
        /// </summary>
        public override void Open()
        {
            AnimateTo(GameOptions.timerWindowAnimationFrames, bounds);
            activated = true;
            closing = false;
        }

        /// <summary>
        /// Draws the panel. With justStencillableParts set, only the base window is drawn.
        /// Otherwise the colours are faded by the transition, the header and each setting row are
        /// laid out and drawn, and the base window is drawn last.
        /// </summary>
        public void Draw(Color white, Color uiColor, bool justStencillableParts = false)
        {
            if (justStencillableParts)
            {
                base.Draw(white, uiColor);
            }
            else
            {
                // Squaring the transition makes the fade ease in. For example, a transition of 0.5
                // gives an alpha of 0.25 and 1.0 gives full opacity. Only the alpha channel of
                // both colours is scaled.
                float opacity = transition * transition;
                white = new Color(white.ToVector4() * new Vector4(1.0f, 1.0f, 1.0f, opacity));
                uiColor = new Color(uiColor.ToVector4() * new Vector4(1.0f, 1.0f, 1.0f, opacity));

                // All spacing scales with the UI scale. At uiScale 1 the border is 10 pixels.
                float border = 10.0f * Shared.uiScale;
                // The rows are laid out only while the panel is shown or animating, so a closed,
                // settled panel draws just the base window.
                if (activated || animating)
                {
                    // The header is aligned so its right edge meets the screen edge, one border
                    // below the top of the panel.
                    optionsTop.Move(GameOptions.screenWidth - optionsTop.bounds.Width, bounds.Top + (int)(border));

                    optionsTop.Draw(white, uiColor, 0);

                    Shared.DrawTextInBox(24.0f, true, "Galaxy Options:", optionsTop.bounds, white, Shared.CentreAxis.bothAxes, true);

                    galaxySizeSelector.mouseoverOnActivated = true;
                    // Rows sit at bounds.Top + 8*border + k*(selector height + border). For
                    // example, with a 40 pixel button at uiScale 1 the step is 50, so this size
                    // row (k = 1.5) lands 80 + 75 = 155 pixels below the top of the panel.
                    galaxySizeSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + (int)(((difficultySelector.bounds.Height + (1 * border)) * 1.5f))));
                    // Each outline arrow is placed one border away from the selector on its side.
                    // The left one is offset by its own width so that its right edge ends one
                    // border before the selector.
                    galaxySizeLeft.Move((int)(galaxySizeSelector.bounds.X - galaxySizeLeft.bounds.Width - border), galaxySizeSelector.bounds.Y);
                    galaxySizeRight.Move((int)(galaxySizeSelector.bounds.Right + border), galaxySizeSelector.bounds.Y);
                    // Filled arrows take the same positions as the outline arrows, so drawing one
                    // lays it exactly over the other.
                    galaxySizeLeftFilled.Move((int)(galaxySizeSelector.bounds.X - galaxySizeLeft.bounds.Width - border), galaxySizeSelector.bounds.Y);
                    galaxySizeRightFilled.Move((int)(galaxySizeSelector.bounds.Right + border), galaxySizeSelector.bounds.Y);
                    // Text colour is set from the faded white every frame, so the label fades with
                    // the rest of the panel.
                    galaxySizeSelector.textColour = white;
                    galaxySizeSelector.Draw(white, uiColor, 0);
                    galaxySizeLeft.Draw(white, uiColor, 0);
                    galaxySizeRight.Draw(white, uiColor, 0);
                    // The filled arrow is drawn only while its side can still be clicked, so a
                    // grayed arrow shows as an outline alone.
                    if (!galaxySizeLeft.grayedOut)
                    {
                        galaxySizeLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!galaxySizeRight.grayedOut)
                    {
                        galaxySizeRightFilled.Draw(white, uiColor, 0);
                    }

                    galaxyAgeSelector.mouseoverOnActivated = true;
                    // Age row at k = 2.5, one row pitch below size.
                    galaxyAgeSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + (int)(((difficultySelector.bounds.Height + (1 * border)) * 2.5f))));
                    galaxyAgeLeft.Move((int)(galaxyAgeSelector.bounds.X - galaxyAgeLeft.bounds.Width - border), galaxyAgeSelector.bounds.Y);
                    galaxyAgeRight.Move((int)(galaxyAgeSelector.bounds.Right + border), galaxyAgeSelector.bounds.Y);
                    galaxyAgeLeftFilled.Move((int)(galaxyAgeSelector.bounds.X - galaxyAgeLeft.bounds.Width - border), galaxyAgeSelector.bounds.Y);
                    galaxyAgeRightFilled.Move((int)(galaxyAgeSelector.bounds.Right + border), galaxyAgeSelector.bounds.Y);
                    galaxyAgeSelector.textColour = white;
                    galaxyAgeSelector.Draw(white, uiColor, 0);
                    galaxyAgeLeft.Draw(white, uiColor, 0);
                    galaxyAgeRight.Draw(white, uiColor, 0);
                    if (!galaxyAgeLeft.grayedOut)
                    {
                        galaxyAgeLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!galaxyAgeRight.grayedOut)
                    {
                        galaxyAgeRightFilled.Draw(white, uiColor, 0);
                    }

                    difficultySelector.mouseoverOnActivated = true;
                    // Difficulty row at k = 4.25, which leaves a wider gap above it than between
                    // the size and age rows.
                    difficultySelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + (int)(((difficultySelector.bounds.Height + (1 * border)) * 4.25f))));
                    difficultyLeft.Move((int)(difficultySelector.bounds.X - difficultyLeft.bounds.Width - border), difficultySelector.bounds.Y);
                    difficultyRight.Move((int)(difficultySelector.bounds.Right + border), difficultySelector.bounds.Y);
                    difficultyLeftFilled.Move((int)(difficultySelector.bounds.X - difficultyLeft.bounds.Width - border), difficultySelector.bounds.Y);
                    difficultyRightFilled.Move((int)(difficultySelector.bounds.Right + border), difficultySelector.bounds.Y);
                    difficultySelector.textColour = white;
                    difficultySelector.Draw(white, uiColor, 0);
                    difficultyLeft.Draw(white, uiColor, 0);
                    difficultyRight.Draw(white, uiColor, 0);
                    if (!difficultyLeft.grayedOut)
                    {
                        difficultyLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!difficultyRight.grayedOut)
                    {
                        difficultyRightFilled.Draw(white, uiColor, 0);
                    }

                    numRacesSelector.mouseoverOnActivated = true;
                    // Race count row at k = 5.25, one row pitch below difficulty.
                    numRacesSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + (int)(((difficultySelector.bounds.Height + (1 * border)) * 5.25f))));
                    numRacesLeft.Move((int)(numRacesSelector.bounds.X - numRacesLeft.bounds.Width - border), numRacesSelector.bounds.Y);
                    numRacesRight.Move((int)(numRacesSelector.bounds.Right + border), numRacesSelector.bounds.Y);
                    numRacesLeftFilled.Move((int)(numRacesSelector.bounds.X - numRacesLeft.bounds.Width - border), numRacesSelector.bounds.Y);
                    numRacesRightFilled.Move((int)(numRacesSelector.bounds.Right + border), numRacesSelector.bounds.Y);
                    numRacesSelector.textColour = white;
                    numRacesSelector.Draw(white, uiColor, 0);
                    numRacesLeft.Draw(white, uiColor, 0);
                    numRacesRight.Draw(white, uiColor, 0);
                    if (!numRacesLeft.grayedOut)
                    {
                        numRacesLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!numRacesRight.grayedOut)
                    {
                        numRacesRightFilled.Draw(white, uiColor, 0);
                    }

                    empireAgeSelector.mouseoverOnActivated = true;
                    // Empire age row at k = 6.25.
                    empireAgeSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + (int)(((difficultySelector.bounds.Height + (1 * border)) * 6.25f))));
                    empireAgeLeft.Move((int)(empireAgeSelector.bounds.X - empireAgeLeft.bounds.Width - border), empireAgeSelector.bounds.Y);
                    empireAgeRight.Move((int)(empireAgeSelector.bounds.Right + border), empireAgeSelector.bounds.Y);
                    empireAgeLeftFilled.Move((int)(empireAgeSelector.bounds.X - empireAgeLeft.bounds.Width - border), empireAgeSelector.bounds.Y);
                    empireAgeRightFilled.Move((int)(empireAgeSelector.bounds.Right + border), empireAgeSelector.bounds.Y);
                    empireAgeSelector.textColour = white;
                    empireAgeSelector.Draw(white, uiColor, 0);
                    empireAgeLeft.Draw(white, uiColor, 0);
                    empireAgeRight.Draw(white, uiColor, 0);
                    if (!empireAgeLeft.grayedOut)
                    {
                        empireAgeLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!empireAgeRight.grayedOut)
                    {
                        empireAgeRightFilled.Draw(white, uiColor, 0);
                    }

                    map2DSelector.mouseoverOnActivated = true;
                    // Here k is a whole number, so the product stays a float and is added before
                    // the single outer cast to int. The earlier rows cast the product on its own.
                    map2DSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + ((difficultySelector.bounds.Height + (1 * border)) * 8f)));
                    map2DLeft.Move((int)(map2DSelector.bounds.X - map2DLeft.bounds.Width - border), map2DSelector.bounds.Y);
                    map2DRight.Move((int)(map2DSelector.bounds.Right + border), map2DSelector.bounds.Y);
                    map2DLeftFilled.Move((int)(map2DSelector.bounds.X - map2DLeft.bounds.Width - border), map2DSelector.bounds.Y);
                    map2DRightFilled.Move((int)(map2DSelector.bounds.Right + border), map2DSelector.bounds.Y);
                    map2DSelector.textColour = white;
                    map2DSelector.Draw(white, uiColor, 0);
                    map2DLeft.Draw(white, uiColor, 0);
                    map2DRight.Draw(white, uiColor, 0);
                    if (!map2DLeft.grayedOut)
                    {
                        map2DLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!map2DRight.grayedOut)
                    {
                        map2DRightFilled.Draw(white, uiColor, 0);
                    }

                    wormholesSelector.mouseoverOnActivated = true;
                    // Wormholes row at k = 9, one pitch below the map row.
                    wormholesSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + ((difficultySelector.bounds.Height + (1 * border)) * 9f)));
                    wormholesLeft.Move((int)(wormholesSelector.bounds.X - wormholesLeft.bounds.Width - border), wormholesSelector.bounds.Y);
                    wormholesRight.Move((int)(wormholesSelector.bounds.Right + border), wormholesSelector.bounds.Y);
                    wormholesLeftFilled.Move((int)(wormholesSelector.bounds.X - wormholesLeft.bounds.Width - border), wormholesSelector.bounds.Y);
                    wormholesRightFilled.Move((int)(wormholesSelector.bounds.Right + border), wormholesSelector.bounds.Y);
                    wormholesSelector.textColour = white;
                    wormholesSelector.Draw(white, uiColor, 0);
                    wormholesLeft.Draw(white, uiColor, 0);
                    wormholesRight.Draw(white, uiColor, 0);
                    if (!wormholesLeft.grayedOut)
                    {
                        wormholesLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!wormholesRight.grayedOut)
                    {
                        wormholesRightFilled.Draw(white, uiColor, 0);
                    }

                    revenantSelector.mouseoverOnActivated = true;
                    // Revenant row at k = 10, the last row laid out.
                    revenantSelector.Move((int)(bounds.Left + 10 * border), (int)(bounds.Top + 8 * border + ((difficultySelector.bounds.Height + (1 * border)) * 10f)));
                    revenantLeft.Move((int)(revenantSelector.bounds.X - revenantLeft.bounds.Width - border), revenantSelector.bounds.Y);
                    revenantRight.Move((int)(revenantSelector.bounds.Right + border), revenantSelector.bounds.Y);
                    revenantLeftFilled.Move((int)(revenantSelector.bounds.X - revenantLeft.bounds.Width - border), revenantSelector.bounds.Y);
                    revenantRightFilled.Move((int)(revenantSelector.bounds.Right + border), revenantSelector.bounds.Y);
                    revenantSelector.textColour = white;
                    revenantSelector.Draw(white, uiColor, 0);
                    revenantLeft.Draw(white, uiColor, 0);
                    revenantRight.Draw(white, uiColor, 0);
                    if (!revenantLeft.grayedOut)
                    {
                        revenantLeftFilled.Draw(white, uiColor, 0);
                    }
                    if (!revenantRight.grayedOut)
                    {
                        revenantRightFilled.Draw(white, uiColor, 0);
                    }
                }

                // The base window is drawn after the rows.
                base.Draw(white, uiColor);
            }
        }
    }
}
