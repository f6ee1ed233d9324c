/*
 * Sets up the main menu: the constructor lays out a column of menu buttons, loads the logo, panel
 * art and the holographic shader, and reads which races exist in each save slot. UI elements that
 * have no fixed place yet are created at (-1000, -1000), outside the screen. The constructor also
 * calls UpdateSaveRaces. UpdateMissionStory and LoadNewGameWindows are separate public or private
 * entry points; LoadNewGameWindows ends by calling UpdateOptionsPanel. Each of these Update
 * methods replaces its lists outright, so calling one again rebuilds its data instead of adding to
 * it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Microsoft.Xna.Framework.Input;
using System.Reflection;
using Microsoft.Xna.Framework.Content;


namespace Predestination
{
    /// <summary>
    /// Class for the main menu screen.
    /// </summary>
    public partial class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Description box texture; the constructor picks the "noblur" file when GameOptions.uiBlur
        /// is off.
        /// </summary>
        Texture2D descBox;
        
        public bool launchingGame = false;
        public bool startingGame = false;

        public bool mainMenu = true;

        bool startingNewGame = false, startingTutorial = false;
        bool exitingNewGame = false;
        
        bool startingStory = false, startingChallenge = false;
        /// <summary>
        /// Tracks which panel of the menu is open; the constructor resets it to None.
        /// </summary>
        PanelMode panelMode = PanelMode.None;
        
        Scrollbar storyScrollbar, challengeScrollbar;
        /// <summary>
        /// Index fields here start at -1, which no list index can equal.
        /// </summary>
        int loadingOver = -1, deleteOver = -1;
        bool quickLoadOver = false;
        int missionOver = -1, challengeOver = -1;

        /// <summary>
        /// Parallel to saveRacesEliminated: the outer lists always hold nine entries, entry i for
        /// folder "Save(i+1)", and inner entry j of one matches inner entry j of the other.
        /// </summary>
        List<List<string>> saveRaces;
        List<List<bool>> saveRacesEliminated;
        /// <summary>
        /// Each control list runs parallel to the text list after it, so control i is labelled by
        /// text i; UpdateOptionsPanel fills both together.
        /// </summary>
        List<Panel.CheckBox> optionsCheckboxesGameplay;
        List<string> optionsCheckboxesGameplayText;
        List<Panel.Slider> optionsSlidersGameplay;
        List<string> optionsSlidersGameplayText;
        List<Panel.CheckBox> optionsCheckboxesGraphics;
        List<string> optionsCheckboxesGraphicsText;
        List<Panel.Slider> optionsSlidersGraphics;
        List<string> optionsSlidersGraphicsText;
        ColouredUIElement sliderHeader;



        /// <summary>
        /// Story and challenge lists each pair a mission with its icon at the same index, as built
        /// by UpdateMissionStory.
        /// </summary>
        List<ColouredUIElement> missionStoryIcons;
        List<SingleplayerMission> missionStory;
        List<ColouredUIElement> missionChallengeIcons;
        List<SingleplayerMission> missionChallenge;
        
        /// <summary>
        /// Shared icon elements, each created once off screen.
        /// </summary>
        ColouredUIElement bronzeIcon, silverIcon, goldIcon, lockIcon;

        ColouredUIElement panelTop, panelSquare, panelRectangle, eliminated, blankHex;

        Texture2D background;
        Texture2D logo;

        public NewGameScreenGalaxyWindow galaxyWindow;
        public NewGameScreenRaceWindow raceSelectWindow;
        int selectedRace;
        
        Galaxy galaxy;

        ColouredUIElement backButton, nextButton;

        /// <summary>
        /// One value per race in raceSelectWindow, all starting at 0 in LoadNewGameWindows.
        /// </summary>
        List<float> alphas;

        /// <summary>
        /// Static, so the values outlive any one instance; the constructor sets them back to -1 so
        /// a new menu does not inherit them.
        /// </summary>
        static int savingLevel = -1, loadingLevel = -1, loadingMission = -1, loadingChallenge = -1;
        /// <summary>
        /// The executing assembly's version as text, read in the constructor.
        /// </summary>
        static string versionName;

        float mainmusicvol;

        ColouredUIElement tutorialButton, newGameButton, storyModeButton, challengeMapsButton, multiplayerButton, downloadModsButton, optionsButton, quitButton, reportButton, feedbackButton, quickLoadButton;

        ColouredUIElement tutorialTick, missionTick;

        ColouredUIElement blank, archetypeAquatic, archetypeHumanoid, archetypeReptilian, archetypeRobotic, armourHP, armourRegen, shieldHP, shieldRegen, combatSpeed,
            beamDamage, projectileDamage, droneDamage, missileDamage, creative, ancient, eatscoal, blackmarket, lithovore, lucky, unlucky, orbitalScan, telepathic, transdimensional, uncreative,
            warlord, homePlanetShipCruiser, tax, scanRange, spying, research, growthRate, metalProduction, foodProduction, moraleBonus, groundCombat, diplomacy, homeworldAncientRuins, homeworldCoal,
            homeworldFood, homeworldGold, homeworldOre, homeworldUranium;

        string archetypeAquaticTooltip, archetypeHumanoidTooltip, archetypeReptilianTooltip, archetypeRoboticTooltip, 
            armourHPTooltip, armourRegenTooltip, shieldHPTooltip, shieldRegenTooltip, combatSpeedTooltip,  
            beamDamageTooltip, projectileDamageTooltip, droneDamageTooltip, missileDamageTooltip, creativeTooltip, ancientTooltip, eatscoalTooltip, blackmarketTooltip, lithovoreTooltip,
            luckyTooltip, unluckyTooltip, orbitalScanTooltip, telepathicTooltip, 
            transdimensionalTooltip, uncreativeTooltip, warlordTooltip, homePlanetShipCruiserTooltip,
            taxTooltip, scanRangeTooltip, spyingTooltip, researchTooltip, growthRateTooltip, metalProductionTooltip, foodProductionTooltip, moraleBonusTooltip, groundCombatTooltip, diplomacyTooltip,
            homeworldAncientRuinsTooltip, homeworldCoalTooltip, homeworldFoodTooltip, homeworldGoldTooltip, homeworldOreTooltip, homeworldUraniumTooltip;
        
        bool archetypeAquaticPositive, archetypeHumanoidPositive, archetypeReptilianPositive, archetypeRoboticPositive, 
            armourHPPositive, armourRegenPositive, shieldHPPositive, shieldRegenPositive, combatSpeedPositive,
            beamDamagePositive, projectileDamagePositive, droneDamagePositive, missileDamagePositive, creativePositive, ancientPositive, eatscoalPositive, blackMarketPositive, lithovorePositive,
            luckyPositive, unluckyPositive, orbitalScanPositive, telepathicPositive,
            transdimensionalPositive, uncreativePositive, warlordPositive, homePlanetShipCruiserPositive,
            taxPositive, scanRangePositive, spyingPositive, researchPositive, growthRatePositive, metalProductionPositive, foodProductionPositive, moraleBonusPositive, groundCombatPositive, diplomacyPositive,
            homeworldAncientRuinsPositive, homeworldCoalPositive, homeworldFoodPositive, homeworldGoldPositive, homeworldOrePositive, homeworldUraniumPositive;

        string archetypeAquaticTooltipOriginal, archetypeHumanoidTooltipOriginal, archetypeReptilianTooltipOriginal, archetypeRoboticTooltipOriginal, 
            armourHPTooltipOriginal, armourRegenTooltipOriginal, shieldHPTooltipOriginal, shieldRegenTooltipOriginal, combatSpeedTooltipOriginal,
            beamDamageTooltipOriginal, projectileDamageTooltipOriginal, droneDamageTooltipOriginal, missileDamageTooltipOriginal, creativeTooltipOriginal, ancientTooltipOriginal, eatscoalTooltipOriginal, hardyTooltipOriginal, lithovoreTooltipOriginal,
            luckyTooltipOriginal, unluckyTooltipOriginal, orbitalScanTooltipOriginal, telepathicTooltipOriginal,
            transdimensionalTooltipOriginal, uncreativeTooltipOriginal, warlordTooltipOriginal, homePlanetShipCruiserTooltipOriginal,
            taxTooltipOriginal, scanRangeTooltipOriginal, spyingTooltipOriginal, researchTooltipOriginal, growthRateTooltipOriginal, metalProductionTooltipOriginal, foodProductionTooltipOriginal, moraleBonusTooltipOriginal,
            groundCombatTooltipOriginal, diplomacyTooltipOriginal, homeworldAncientRuinsTooltipOriginal, homeworldCoalTooltipOriginal, homeworldFoodTooltipOriginal, homeworldGoldTooltipOriginal, homeworldOreTooltipOriginal, homeworldUraniumTooltipOriginal;

        string archetypeAquaticTooltipTitle, archetypeHumanoidTooltipTitle, archetypeReptilianTooltipTitle, archetypeRoboticTooltipTitle,
            armourHPTooltipTitle, armourRegenTooltipTitle, shieldHPTooltipTitle, shieldRegenTooltipTitle, combatSpeedTooltipTitle, 
            beamDamageTooltipTitle, projectileDamageTooltipTitle, droneDamageTooltipTitle, missileDamageTooltipTitle, creativeTooltipTitle, ancientTooltipTitle, eatscoalTooltipTitle, blackmarketTooltipTitle, lithovoreTooltipTitle,
            luckyTooltipTitle, unluckyTooltipTitle, orbitalScanTooltipTitle, telepathicTooltipTitle,
            transdimensionalTooltipTitle, uncreativeTooltipTitle, warlordTooltipTitle, homePlanetShipCruiserTooltipTitle,
            taxTooltipTitle, scanRangeTooltipTitle, spyingTooltipTitle, researchTooltipTitle, growthRateTooltipTitle, metalProductionTooltipTitle, foodProductionTooltipTitle, moraleBonusTooltipTitle, groundCombatTooltipTitle,
            diplomacyTooltipTitle, homeworldAncientRuinsTooltipTitle, homeworldCoalTooltipTitle, homeworldFoodTooltipTitle, homeworldGoldTooltipTitle, homeworldOreTooltipTitle, homeworldUraniumTooltipTitle;

        ColouredUIElement descBG;

        Effect holographicEffect;

        /// <summary>
        /// Points at the most recently constructed menu; each constructor call overwrites it.
        /// </summary>
        public static MainMenuScreen instance;

        public bool justReOpened = true;

        bool canAdvanceAFrame = false;

        int firstOpenCounter = 0;

        int modelsLeftToInitialise;

        /// <summary>
        /// The panels the menu can show; panelMode holds the current one.
        /// </summary>
        enum PanelMode
        {
            None, NewGameGalaxy, NewGameRace, Options, Quit, Story, Challenge, LoadGame, ChallengeMap, StoryMode
        }

        /// <summary>
        /// Constructs a new instance of the MainMenuScreen class.
        /// </summary>
        public MainMenuScreen()
        {
            // Set first so that code reached later in this constructor can already reach the menu
            // through the static field.
            instance = this;
            justReOpened = true;
            // These statics would otherwise keep the values left by an earlier menu instance.
            savingLevel = -1;
            loadingLevel = -1;
            missionOver = -1;
            loadingMission = -1;
            loadingChallenge = -1;
            startingChallenge = false;
            startingStory = false;
            canAdvanceAFrame = false;
            panelMode = PanelMode.None;
            // Version.ToString gives the four-part form, major.minor.build.revision.
            versionName = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            panelTop = new ColouredUIElement("", "New Game Panel Top", "", -1000, -1000);
            panelSquare = new ColouredUIElement("", "New Game Panel Block", "", -1000, -1000);
            panelRectangle = new ColouredUIElement("", "New Game Panel Block", "", -1000, -1000);
            eliminated = new ColouredUIElement("", "New Game Eliminated", "", -1000, -1000);
            blankHex = new ColouredUIElement("", "New Game Blank Hex", "", -1000, -1000);
            bronzeIcon = new ColouredUIElement("", "Story Mission Star Bronze", "", -1000, -1000);
            silverIcon = new ColouredUIElement("", "Story Mission Star Silver", "", -1000, -1000);
            goldIcon = new ColouredUIElement("", "Story Mission Star Gold", "", -1000, -1000);
            lockIcon = new ColouredUIElement("", "Mission Locked", "", -1000, -1000);
            storyScrollbar = new Scrollbar(panelSquare, 0, Scrollbar.ScrollbarType.RightBlock);
            challengeScrollbar = new Scrollbar(panelSquare, 0, Scrollbar.ScrollbarType.RightBlock);

            sliderHeader = new ColouredUIElement("", "PlanetScreen\\Planet Global Tab White", "", -1000, -1000);
            sliderHeader.mouseoverOnActivated = true;
            
            // The button column has a fixed x of 120 pixels, while the starting y of 220 is
            // multiplied by the UI scale.
            int x = 120;
            int y = (int)(220 * Shared.uiScale);

            tutorialButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            tutorialButton.AddText(14, "Tutorial", Color.White, Color.White);
            // Row step equals the scaled button image height plus a 2 pixel gap; for an image 40
            // high at uiScale 1.5 that is 60 + 2 = 62.
            int spacer = (int)(tutorialButton.whiteImage.Height * Shared.uiScale) + 2;
            y += spacer;
            // The tick is placed 32 scaled pixels right of the button at the button's vertical
            // centre, then resized to the button height with its own aspect ratio kept. For a
            // 50x40 tick beside a 30 pixel button, ratio is 1.25, so w = (int)37.5 = 37 and h =
            // 30. Centre is called after the resize so it works on the final size.
            tutorialTick = new ColouredUIElement("RadialMenus\\Tick Button", (int)(tutorialButton.bounds.Right + 32f * Shared.uiScale), tutorialButton.bounds.Center.Y);
            float ratio = tutorialTick.bounds.Width / (float)tutorialTick.bounds.Height;
            int w = (int)(tutorialButton.bounds.Height * ratio);
            int h = tutorialButton.bounds.Height;
            tutorialTick.bounds = new Rectangle(tutorialTick.bounds.X, tutorialTick.bounds.Y, w, h);
            tutorialTick.Centre();

            storyModeButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            storyModeButton.AddText(14, "Singleplayer Mission", Color.White, Color.White);
            // Story mode starts greyed out, as do multiplayer, modding and options below.
            storyModeButton.GrayOut();
            y += spacer;
            // Same sizing as the tutorial tick, but measured against the story mode button.
            missionTick = new ColouredUIElement("RadialMenus\\Tick Button", (int)(storyModeButton.bounds.Right + 32f * Shared.uiScale), storyModeButton.bounds.Center.Y);
            ratio = missionTick.bounds.Width / (float)missionTick.bounds.Height;
            w = (int)(storyModeButton.bounds.Height * ratio);
            h = storyModeButton.bounds.Height;
            missionTick.bounds = new Rectangle(missionTick.bounds.X, missionTick.bounds.Y, w, h);
            missionTick.Centre();

            newGameButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            newGameButton.AddText(14, "New Game", Color.White, Color.White);
            y += spacer; 
            quickLoadButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            quickLoadButton.AddText(14, "Continue", Color.White, Color.White);
            // The second step leaves one empty row between Continue and Challenge Maps.
            y += spacer;
            y += spacer;

            challengeMapsButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            challengeMapsButton.AddText(14, "Challenge Maps", Color.White, Color.White);
            y += spacer;
            multiplayerButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            multiplayerButton.AddText(14, "Multiplayer", Color.White, Color.White);
            multiplayerButton.GrayOut();
            y += spacer;
            downloadModsButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            downloadModsButton.AddText(14, "Modding", Color.White, Color.White);
            downloadModsButton.GrayOut();
            y += spacer;
            optionsButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            optionsButton.AddText(14, "Options", Color.White, Color.White);
            optionsButton.GrayOut();
            y += spacer;

            // Another extra step, leaving a blank row before the feedback and bug report buttons.
            y += spacer;

            feedbackButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            feedbackButton.AddText(14, "Give Feedback", Color.White, Color.White);
            y += spacer;
            reportButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            reportButton.AddText(14, "Report a Bug", Color.White, Color.White);
            y += spacer;
            quitButton = new ColouredUIElement("FleetCombat\\Close Button", x, y);
            quitButton.AddText(14, "Quit Game", Color.White, Color.White);

            logo = Shared.Content.Load<Texture2D>("UIimages\\mainscreenlogo");

            // Created only to measure the button image; spacer is reused here as scaled width plus
            // 2, and ySpacer as scaled height plus 2.
            ColouredUIElement sbb = new ColouredUIElement("FleetCombat\\Close Button", 0, 0);
            spacer = (int)(sbb.whiteImage.Width * Shared.uiScale) + 2;
            int ySpacer = (int)(sbb.whiteImage.Height * Shared.uiScale) + 2;
            int border = (int)(10 * Shared.uiScale);
            // Back sits at x 100, one button height plus a border above the bottom edge. Next is
            // placed one button width plus two borders in from the right edge; with a 1920 wide
            // screen, spacer 202 and border 10 that is x = 1698.
            backButton = new ColouredUIElement("FleetCombat\\Close Button", 100, GameOptions.screenHeight - ySpacer - border);
            backButton.AddText(14, "< Back ", Color.White, Color.White);
            nextButton = new ColouredUIElement("FleetCombat\\Close Button", GameOptions.screenWidth - spacer - (border * 2), GameOptions.screenHeight - ySpacer - border);
            nextButton.AddText(14, " Next >", Color.White, Color.White);
            // The blurred texture is always loaded first and then replaced when blur is off.
            descBox = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Windows\\DiplomacyBottom.png");
            if (!GameOptions.uiBlur)
                descBox = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Windows\\DiplomacyBottom noblur.png");

            // Progress reporting starts again from zero for this menu.
            Shared.generationPhase = "Starting Generation";
            Shared.generationProgress = 0;
            // Textures and sizes handed to the shader under the parameter names it reads.
            holographicEffect = Shared.Content.Load<Effect>("Shaders\\holographicEffect");
            Texture2D perlin = Shared.Content.Load<Texture2D>("Races\\Kazzir\\noise.png");
            holographicEffect.Parameters["perlin"].SetValue(perlin);
            Texture2D n = Shared.Content.Load<Texture2D>("Races\\hexnormal.png");
            holographicEffect.Parameters["normalT"].SetValue(n);
            holographicEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            // Scale from a 1920x1080 reference to the current screen; at 1280x720 both components
            // are 1.5.
            holographicEffect.Parameters["aspect"].SetValue(new Vector2(1920f / GameOptions.screenWidth, 1080f / GameOptions.screenHeight));
            Viewport viewPort = Shared.Device.Viewport;
            // Maps pixel coordinates to clip space with y pointing down, so (0,0) is the top-left
            // of the viewport; the half-pixel translation is applied before the projection so
            // texels line up with screen pixels.
            Matrix projection = Matrix.CreateOrthographicOffCenter(0.0f, viewPort.Width, viewPort.Height, 0.0f, 0.0f, 1.0f);
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            holographicEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);
            holographicEffect.Parameters["ViewportSize"].SetValue(new Vector2(viewPort.Width, viewPort.Height));

            InitialiseCameras();

            Skybox.Initialise();

            // The default cube map is assigned after Skybox.Initialise runs.
            Skybox.skyCube = Shared.Content.Load<TextureCube>("Backgrounds\\Combined\\default");
            mainmusicvol = 0.5f;
            selectedRace = 0;
            // Save slot data is ready as soon as the menu exists.
            UpdateSaveRaces();
        }

        /// <summary>
        /// Splits SingleplayerMission.missions into story and challenge lists by challengeMap,
        /// keeping their order, and builds one icon per mission at the matching index. Every call
        /// starts with new lists, so missions removed from the source disappear here too.
        /// </summary>
        public void UpdateMissionStory()
        {
            missionStory = new List<SingleplayerMission>();
            missionStoryIcons = new List<ColouredUIElement>();
            missionChallenge = new List<SingleplayerMission>();
            missionChallengeIcons = new List<ColouredUIElement>();

            for (int i = 0; i < SingleplayerMission.missions.Count; i++)
            {
                SingleplayerMission s = SingleplayerMission.missions[i];

                if (!s.challengeMap)
                {
                    missionStory.Add(s);
                    // The icon name climbs three directories with "..\" and then appends imagePath
                    // directly before "Mission Icon", so imagePath must end with a separator for
                    // the name to form a path.
                    ColouredUIElement c = new ColouredUIElement("", ".." + "\\" + ".." + "\\" + ".." + "\\" + s.imagePath + "Mission Icon", "", -1000, -1000);
                    missionStoryIcons.Add(c);
                }
                else
                {
                    missionChallenge.Add(s);
                    ColouredUIElement c = new ColouredUIElement("", ".." + "\\" + ".." + "\\" + ".." + "\\" + s.imagePath + "Mission Icon", "", -1000, -1000);
                    missionChallengeIcons.Add(c);
                }
            }
        }

        /// <summary>
        /// Builds main menu copies of the in-game option controls: each new checkbox and slider is
        /// bound to the same gameOption as its source control and takes its label and tooltip from
        /// that control's main menu text. It needs MainUI.menuMenu to have at least two panels.
        /// </summary>
        public void UpdateOptionsPanel()
        {
            // Panel 0 supplies the gameplay options and panel 1 the graphics options.
            Panel p = MainUI.menuMenu.panels[0];

            optionsCheckboxesGameplay = new List<Panel.CheckBox>();
            optionsCheckboxesGameplayText = new List<string>();
            for (int i = 0; i < p.checkboxes.Count; i++)
            {
                Panel.CheckBox c = new Panel.CheckBox(-1000, -1000, p.checkboxes[i].gameOption, false);
                optionsCheckboxesGameplay.Add(c);
                optionsCheckboxesGameplayText.Add(p.checkboxes[i].tooltipNameForMainMenu);

                c.SetTooltip(p.checkboxes[i].tooltipNameForMainMenu, p.checkboxes[i].tooltipDescForMainMenu);
            }
            optionsSlidersGameplay = new List<Panel.Slider>();
            optionsSlidersGameplayText = new List<string>();
            for (int i = 0; i < p.sliders.Count; i++)
            {
                Panel.Slider s = new Panel.Slider(-1000, -1000, p.sliders[i].gameOption, 20);
                optionsSlidersGameplay.Add(s);
                optionsSlidersGameplayText.Add(p.sliders[i].tooltipNameForMainMenu);

                s.SetTooltip(p.sliders[i].tooltipNameForMainMenu, p.sliders[i].tooltipDescForMainMenu);
            }

            // Second panel, handled the same way for the graphics lists.
            p = MainUI.menuMenu.panels[1];
            optionsCheckboxesGraphics = new List<Panel.CheckBox>();
            optionsCheckboxesGraphicsText = new List<string>();
            for (int i = 0; i < p.checkboxes.Count; i++)
            {
                Panel.CheckBox c = new Panel.CheckBox(-1000, -1000, p.checkboxes[i].gameOption, false);
                optionsCheckboxesGraphics.Add(c);
                optionsCheckboxesGraphicsText.Add(p.checkboxes[i].tooltipNameForMainMenu);

                c.SetTooltip(p.checkboxes[i].tooltipNameForMainMenu, p.checkboxes[i].tooltipDescForMainMenu);
            }
            optionsSlidersGraphics = new List<Panel.Slider>();
            optionsSlidersGraphicsText = new List<string>();
            for (int i = 0; i < p.sliders.Count; i++)
            {
                Panel.Slider s = new Panel.Slider(-1000, -1000, p.sliders[i].gameOption, 20);
                optionsSlidersGraphics.Add(s);
                optionsSlidersGraphicsText.Add(p.sliders[i].tooltipNameForMainMenu);

                s.SetTooltip(p.sliders[i].tooltipNameForMainMenu, p.sliders[i].tooltipDescForMainMenu);
            }
        }
        /// <summary>
        /// Scans nine fixed save slots, Save1 to Save9, under the save directory; a slot with no
        /// Ships folder gets empty lists, so indexes stay aligned with slot numbers. Race order
        /// follows whatever Directory.GetDirectories returns.
        /// </summary>
        public void UpdateSaveRaces()
        {
            saveRaces = new List<List<string>>();
            saveRacesEliminated = new List<List<bool>>();
            for (int i = 0; i < 9; i++)
            {
                string dir = GameOptions.GetSaveDirectory() + "Save" + (i + 1) + "/Ships/";
                if (Directory.Exists(dir))
                {
                    List<string> races = new List<string>();
                    List<bool> elim = new List<bool>();
                    string[] files = Directory.GetDirectories(dir);

                    for (int j = 0; j < files.Length; j++)
                    {
                        // A race counts as eliminated when its folder holds an eliminated.tag
                        // file.
                        string eliminated = files[j] + "/eliminated.tag";
                        // The race name is the subfolder path with the Ships directory prefix
                        // removed; for dir ".../Save3/Ships/" and subfolder
                        // ".../Save3/Ships/Kazzir" the result is "Kazzir".
                        string raceName = files[j].Replace(dir, "");
                        // Revenants folders are left out of both lists, keeping them in step.
                        if (raceName != "Revenants")
                        {
                            elim.Add(File.Exists(eliminated));
                            races.Add(raceName);
                        }
                    }

                    saveRaces.Add(races);
                    saveRacesEliminated.Add(elim);
                }
                else
                {
                    saveRaces.Add(new List<string>());
                    saveRacesEliminated.Add(new List<bool>());
                }
            }
        }

        /// <summary>
        /// Creates both new game windows with zero size, sizes the alpha list to the race count of
        /// raceSelectWindow, then rebuilds the options controls.
        /// </summary>
        private void LoadNewGameWindows()
        {
            galaxyWindow = new NewGameScreenGalaxyWindow("System", 0, 0, 0, 0);
            raceSelectWindow = new NewGameScreenRaceWindow("System", 0, 0, 0, 0);
            alphas = new List<float>();
            for (int i = 0; i < raceSelectWindow.races.Count; i++)
            {
                alphas.Add(0);
            }

            UpdateOptionsPanel();
        }
    }
}
