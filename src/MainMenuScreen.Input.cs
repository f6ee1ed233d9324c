/*
 * Runs the main menu's input handling: a staged first-time startup, the menu's clicks, and the
 * actions that run once a fade to black finishes. While Shared.GameInitialised is false, every
 * HandleInput call walks the whole step list with a counter i starting at 0, and runs only the
 * step whose position equals firstOpenCounter, which this code reads but never changes. Most
 * subsystems take two steps: one sets FadeMessage, and a later call does the work, so the label is
 * in place before the slow part starts. Menu clicks only set flags such as startingNewGame,
 * startingTutorial, startingStory, startingChallenge or loadingLevel, and then call FadeToBlack.
 * FadeBlackCommandHandler reads those flags and runs the one chosen action. It then sets
 * justReOpened, and the next HandleInput call uses that to put the menu back to its default state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public partial class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Runs at most one action per fade, picked by the else-if chain in this order: new game,
        /// story mission, challenge, leaving new-game setup, starting a game, tutorial, then
        /// loading a save. A flag that is set is cleared inside its own branch, so a later fade
        /// does not repeat the action. The Load command is parsed before the chain, so a quick load
        /// or load-slot click reaches the loadingLevel branch, as long as no earlier flag is set.
        /// </summary>
        public override void FadeBlackCommandHandler(string command, string commandTag)
        {
            // The load panel fades with "LoadN"; its slot is what the loadingLevel branch below loads.
            if (command.StartsWith("Load")) loadingLevel = int.Parse(command.Substring(4));

            // The tutorial button sets startingTutorial but does not clear startingNewGame.
            // Clearing it here stops the new-game branch, which comes first in the chain, from
            // running in place of the tutorial.
            if (startingTutorial)
            {
                startingNewGame = false;
            }

            if (startingNewGame)
            {
                startingNewGame = false;
                // Rebuilds the preview galaxy from the galaxy window's current settings, passing
                // numRaces + 1 as the race count, as the startup preview step does. Setting
                // mainMenu to false makes HandleInput send later input to HandleInputNewGame.
                UpdateGalaxy(galaxyWindow.galaxySize, galaxyWindow.galaxyAge, galaxyWindow.galaxyType, galaxyWindow.numRaces + 1, galaxyWindow.gasColour, galaxyWindow.galaxy2DMap);

                mainMenu = false;
            }
            else if (startingStory)
            {
                startingStory = false;
                // loadingMission is the story index that HandleInputMainMenu stored when the
                // mission was clicked. justReOpened makes the next HandleInput call set it back to
                // -1 and return the menu to its default panel.
                missionStory[loadingMission].ActivateMissionFromMainMenu();
                justReOpened = true;
            }
            else if (startingChallenge)
            {
                startingChallenge = false;
                // Works the same way as the story branch, using the challenge index that
                // HandleInputMainMenu stored in loadingChallenge.
                missionChallenge[loadingChallenge].ActivateMissionFromMainMenu();
                justReOpened = true;
            }
            else if (exitingNewGame)
            {
                exitingNewGame = false;
                // Returns from new-game setup to the main menu without setting justReOpened, so
                // the open panel and the other menu state stay as they were.
                mainMenu = true;
            }
            else if (startingGame)
            {
                //initialise tutorial popups
                TutorialPopup.Initialise();

                startingGame = false;
                Race.CrashedShipType crashType = Race.CrashedShipType.None;
                // Converts the selected crashed-ship index into its type: 0 Science, 1 Industry, 2
                // Colony, 3 Warship. Any other value keeps None. For example, selectedShip 2 gives
                // Colony.
                if (raceSelectWindow.selectedShip == 0) crashType = Race.CrashedShipType.Science;
                if (raceSelectWindow.selectedShip == 1) crashType = Race.CrashedShipType.Industry;
                if (raceSelectWindow.selectedShip == 2) crashType = Race.CrashedShipType.Colony;
                if (raceSelectWindow.selectedShip == 3) crashType = Race.CrashedShipType.Warship;

                // Builds the real game from the galaxy window and race window choices. The
                // player's race is races[selectedRace], and the race count is numRaces + 1,
                // matching the preview.
                Level.Create("", galaxyWindow.galaxyAge, galaxyWindow.galaxySize, galaxyWindow.galaxyType, galaxyWindow.galaxy2DMap, galaxyWindow.wormholes,
                    galaxyWindow.numRaces + 1, raceSelectWindow.races[raceSelectWindow.selectedRace], galaxyWindow.gasColour,
                    false, galaxyWindow.empireAge, galaxyWindow.planetSize, galaxyWindow.revenantAttacks, galaxyWindow.difficulty, raceSelectWindow.selectedColour, crashType);

                // Settings are written only after the level has been created, so the chosen
                // options are saved along with starting the game.
                GameOptions.SaveSettingsToFile();
                justReOpened = true;
            }
            else if (startingTutorial)
            {
                //initialise tutorial popups
                TutorialPopup.Initialise();

                // Initialise runs first, and then the first tutorial script is loaded from its
                // text file.
                TutorialPopup.LoadTutorials("Content/Tutorials/1.txt");

                // Creates a fixed small tutorial galaxy and then plays two turns. Each
                // Level.EndTurn is followed by its Shared.EndTurnThreadCleanupAndUI call, so the
                // player starts after both turns have already been processed.
                Game1.tutorial.Reset();
                Level.Create("Tutorial3", Galaxy.GalaxyAge.Young, Galaxy.GalaxySize.Tiny, Galaxy.GalaxyType.ElipticalCluster, false, false, 2,
                    new Race("Renegades", 0, 2, false), 5, false, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off, PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.None);
                Level.EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
                Level.EndTurn();
                Shared.EndTurnThreadCleanupAndUI();
                startingTutorial = false;
                GameOptions.SaveSettingsToFile();
                justReOpened = true;

                //Set easy start settings
                GameOptions.planetScreenAdvancedRoadsEnabled = false;
                // Leaves only the infrastructure tab active on the planet screen's global window
                // for the tutorial start. This runs in the same call as setting justReOpened,
                // before the reset on the next HandleInput call.
                PlanetScreen.instance.globalWindow.infrastructureTab.activated = true;
                PlanetScreen.instance.globalWindow.servicesTab.activated = false;
                PlanetScreen.instance.globalWindow.statsTab.activated = false;
            }
            else if (loadingLevel >= 0)
            {
                // loadingLevel holds the slot number parsed from the LoadN command, so Load3 loads
                // slot 3. Both loadingLevel and savingLevel are reset to -1 afterwards, which
                // keeps this branch from firing on a later fade.
                Level.Load(loadingLevel);
                loadingLevel = -1;
                savingLevel = -1;
                justReOpened = true;
            }
        }

        //HandleInput
        public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif,
                                         ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // The local counter i starts again at 0 on each call, and every if compares
            // firstOpenCounter with i++. Any change to the number or order of steps therefore
            // moves the position of every step after it.
            if (!Shared.GameInitialised)
            {
                //-----------Initialisation----------
                int i = 0;
                modelsLeftToInitialise = 0;
                // The race folders are listed again on every initialisation call. The race-model
                // loop adds two steps per folder, so the positions of all later steps depend on
                // how many folders exist. If that count changes during startup, the steps run out
                // of order. modelsLeftToInitialise is set to this count.
                string[] raceDirectories = System.IO.Directory.GetDirectories("Content/Races/");
                modelsLeftToInitialise = raceDirectories.Length;
                for (int m = 0; m < raceDirectories.Length; m++)
                {
                    // Strips the parent path so only the folder name is left for the progress
                    // message, for example Content/Races/Name becomes Name.
                    raceDirectories[m] = raceDirectories[m].Replace("Content/Races/", "");
                }
                //Camera
                if (firstOpenCounter == i++) { TransitionPosition = 0.5f; canAdvanceAFrame = true; FadeMessage = "Initialising Cameras..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; }

                //Seed
                System.Random rand = new System.Random();
                // This is not a counted step, so it runs on every initialisation call. The seed
                // and Shared.random are rebuilt each time, and the values left in place are those
                // from the final startup call. The seed is two numbers from 12345 up to 54320
                // joined by a dash, for example 23456-40000.
                Shared.seed = rand.Next(12345, 54321) + "-" + rand.Next(12345, 54321);
                Shared.random = new Random(Shared.seed.GetHashCode() + 555); //reset so its reproduceable (and previous menu creation doesn't affect later anything past this point)

                // Music.Initialise loads each race's music from Race.raceImages, so the images come first.
                //Race Images
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Race Images..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Race.InitialiseImages(); }
                //Music
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Music..."; }
                // Music starts playing as soon as it has been initialised, so it is heard through
                // the rest of the loading steps.
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Music.Initialise(); Music.Play("Galaxy", 1f); }

                //Sound
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Sound..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Sound.Initialise(); }

                //Speech
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Voice..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Speech.Initialise(); }

                //Colours
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Colours..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Colours.Initialise(); }

                //Road
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Roads..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Road.Initialise(); }

                //Race Messages
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Race Messages..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Race.InitialiseMessages(); }

                //Star
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Star Names..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Star.Initialise(); }

                //CrewMember
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Ship Crew..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; CrewMember.Initialise(); }

                //Race Model
                for (int k = 0; k < raceDirectories.Length; k++)
                {
                    if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Race Models (" + raceDirectories[k] + ")..."; }
                    if (firstOpenCounter == i++) { canAdvanceAFrame = true; Race.InitialiseModels(k); }
                }

                //Race Default Design
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Race Ship Designs..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Race.InitialiseDefaultShipDesigns(); }

                //Leaders
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Race Leaders..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Race.Leader.Initialise(); }

                //Weapon
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Weapons..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Weapon.Initialise(); }

                //Module
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Modules..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Module.Initialise(); }

                //Building
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Buildings..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Building.Initialise(); }

                //ModularShipModel
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Ship Models..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; ModularShipModel.Initialise(); }

                //Asteroid
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Asteroid Models..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; AsteroidModel.Initialise(); }

                //Nebula
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Nebulae..."; }
                if (firstOpenCounter == i++)
                {
                    canAdvanceAFrame = true;

                    // Both nebula textures are loaded once and handed to TemporalRift and to
                    // Galaxy. Galaxy also receives the fixed value 12345.
                    Texture2D nebula = Shared.Content.Load<Texture2D>("Nebulae\\gas3");
                    Texture2D nebulaOutline = Shared.Content.Load<Texture2D>("Nebulae\\gas4");

                    TemporalRift.Initialise(nebula, nebulaOutline);
                    Galaxy.Initialise(nebula, nebulaOutline, 12345);
                }

                //Planet Maps
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Planet Maps..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; PlanetScreen.CreatePlanetMaps(); }

                //QuadBatches
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Quad Batches..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Quad.Initialise(); QuadBatch.Initialise(); }

                //Disasters
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Disasters..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Disaster.Initialise(); }

                //Spying
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Spy Missions..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Spying.SpyMission.Initialise(); }

                //captain
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Commanders..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; ShipCaptain.Initialise(); PlanetLeader.Initialise(); }

                //taskbar
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Taskbar..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; TaskBar.Initialise(); }

                //PlanetGen
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Planet Generator..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; PlanetGenerator.Initialise(); }

                //DebugMode
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Debug Mode..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Debug_Mode.Initialise(); }

                //Singleplayer
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Singleplayer..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; SingleplayerMission.Initialise(); }

                //Planet Cache System
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Planet Cache System..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; PlanetCacheSystem.Initialise(); }

                //galaxy
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Mock Galaxy..."; }
                if (firstOpenCounter == i++)
                {
                    canAdvanceAFrame = true;
                    // Raises the stored race count to 2 when it is 1 or less.
                    if (!(GameOptions.galaxyNumRaces > 1))
                    {
                        GameOptions.galaxyNumRaces = 2;
                    }
                    // Creates a throwaway level so that Level.galaxy exists. The planet preview
                    // step further down writes into Level.galaxy.stars[0].
                    Level.Create("bap", Galaxy.GalaxyAge.Ancient, Galaxy.GalaxySize.Small, Galaxy.GalaxyType.StellarNursery, false, false, 1, new Race("Kazzir", 0, 2, true), 5, true, Level.EmpireAge.PreWarp, 0, Galaxy.RevenantAttackType.Off, PlanetAI.PlanetAIDifficulty.Easy, 0, Race.CrashedShipType.None);
                }

                //planet
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Planet Screen..."; }
                // The screens are constructed and stored in Game1 fields here. The content steps
                // below then pass these same instances to the screen manager.
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.planetScreen = new PlanetScreen(); }

                //galaxy
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Galaxy Screen..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.galaxyScreen = new GalaxyScreen(); }

                //diplomacy
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Diplomacy Screen..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.diplomacyScreen = new DiplomacyScreen(); }

                //shipyard
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Shipyard Screen..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.shipyardScreen = new ShipYardScreen(); }

                //fleetcombat
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Fleet Combat..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.fleetcombatScreen = new FleetCombat(); }

                //Galaxy Planet Diplomacy Shipyard LoadContent
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Loading Galaxy Screen Content..."; }
                // Each screen is added to the screen manager and removed again straight away, a
                // step its message labels as loading that screen's content. The screen is not left
                // on the stack, so the menu stays on top.
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.reference.screenManager.AddScreenInstantly(Game1.galaxyScreen, null); Game1.reference.screenManager.RemoveScreen(Game1.galaxyScreen); }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Loading Planet Screen Content..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.reference.screenManager.AddScreenInstantly(Game1.planetScreen, null); Game1.reference.screenManager.RemoveScreen(Game1.planetScreen); }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Loading Diplomacy Screen Content..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.reference.screenManager.AddScreenInstantly(Game1.diplomacyScreen, null); Game1.reference.screenManager.RemoveScreen(Game1.diplomacyScreen); }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Loading Shipyard Screen Content..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Game1.reference.screenManager.AddScreenInstantly(Game1.shipyardScreen, null); Game1.reference.screenManager.RemoveScreen(Game1.shipyardScreen); }

                //Deposit
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Resource Deposits..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Deposit.Initialise(); }

                //Special
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Star Specials..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; Star.Special.Initialise(); }

                //ModularShip
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Modular Ship Rendertarget..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; ModularShip.Initialise(); }

                //New Game navigation Windows
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising New Game Windows..."; }
                // Builds the new-game windows. galaxyWindow and raceSelectWindow are read by the
                // preview step below and by every HandleInput call once startup is done.
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; LoadNewGameWindows(); }

                //Initialise tooltips and icons
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising New Game Tooltips..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; LoadRaceIconsAndTooltips(); UpdateTooltips(); }

                //Initialise the mission panel
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Mission Panel..."; }
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; UpdateMissionStory(); }

                //mock galaxy
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Galaxy Preview..."; }
                // Builds the first galaxy preview from the galaxy window's settings, using the
                // same call as the new-game branch in FadeBlackCommandHandler.
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; UpdateGalaxy(galaxyWindow.galaxySize, galaxyWindow.galaxyAge, galaxyWindow.galaxyType, galaxyWindow.numRaces + 1, galaxyWindow.gasColour, galaxyWindow.galaxy2DMap); }

                //planet preview
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Initialising Planet Preview..."; }
                if (firstOpenCounter == i++)
                {
                    canAdvanceAFrame = true;
                    // Uses its own unseeded Random, so the preview planet is different on each run
                    // and does not use up values from Shared.random. Next(1, 11) returns an
                    // environment type from 1 to 10.
                    Random random = new Random();
                    // Replaces star 0's planets with one fake, non-homeworld planet, generates it,
                    // and shows it on the planet screen as star 0, planet 0.
                    Level.galaxy.stars[0].planets = new List<Planet>();
                    Level.galaxy.stars[0].planets.Add(new Planet(12345, -1, (Planet.EnvironmentType)random.Next(1, 11), 50, 0, Level.galaxy.stars[0]));
                    Level.galaxy.stars[0].planets[0].Homeworld = false;
                    Level.galaxy.stars[0].planets[0].fakePlanet = true;
                    Level.galaxy.stars[0].planets[0].GeneratePlanet(null, null);
                    PlanetScreen.instance.SetPlanet(0, 0);
                }

                //done
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; FadeMessage = "Loading Complete..."; }
                // The last step marks the game as initialised and starts the fade from black. It
                // clears justReOpened, so the next call does not run the reset branch. Because
                // GameInitialised becomes true during this same call, menu input below runs
                // straight away.
                if (firstOpenCounter == i++) { canAdvanceAFrame = true; justReOpened = false; ScreenState = ScreenState.FadingFromBlack; Shared.GameInitialised = true; }
                // Runs on every initialisation call, including the last, and holds the transition
                // at its midpoint. The first step sets the same value.
                TransitionPosition = 0.5f;
            }

            // After a fade action completes, this call only resets the menu and handles no input.
            // It closes any panel, shows the main menu, fades in from fully black, clears the
            // chosen mission and challenge, and frees memory.
            if (justReOpened)
            {
                panelMode = MainMenuScreen.PanelMode.None;
                mainMenu = true;
                justReOpened = false;
                TransitionPosition = 1.0f;
                FadeMessage = "";
                ScreenState = ScreenState.FadingFromBlack;
                loadingMission = -1;
                loadingChallenge = -1;
                startingChallenge = false; startingStory = false;

                //fix memory creep
                Shared.generationProgress = 0;
                // The same save-data refresh runs each time the load panel is opened.
                UpdateSaveRaces();
                Shared.MemoryCleanup(true, true);
            }
            else
            {
                // Menu input is skipped entirely while the galaxy screen is anywhere on the screen
                // stack.
                GameScreen[] gameScreens = Game1.reference.screenManager.GetScreens();

                //Don't run if galaxy screen is on top of main menu screen
                for (int i = 0; i < gameScreens.Length; i++) if (gameScreens[i] == GalaxyScreen.instance) return;

                // Tooltips and MainUI get input even while startup is still running. Everything
                // after the GameInitialised check waits for the last startup step.
                if (MainUI.tooltips != null) MainUI.tooltips.HandleInput(x, y, click, rightClick, false);
                MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);

                if (!Shared.GameInitialised) return;

                // Both windows animate on every handled call, whether the main menu or new-game
                // setup is showing.
                galaxyWindow.Animate();
                raceSelectWindow.Animate();

                // mainMenu decides which handler gets the click. It is set to false when a new
                // game starts and to true on leaving new-game setup or after a reset.
                if (mainMenu) HandleInputMainMenu(ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);
                else HandleInputNewGame(ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);
            }
        }

        /// <summary>
        /// The hover fields are checked as one else-if chain, so a click acts on at most one of
        /// them, in this order: quick load, delete, load slot, challenge, story mission. The button
        /// checks after it are separate ifs tested on the same click.
        /// </summary>
        public void HandleInputMainMenu(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif,
                                ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // Quick load does something only when a slot has been saved (lastSavedSlotNumber >
            // -1). The slot travels inside the fade command, so slot 3 becomes Load3, which
            // FadeBlackCommandHandler parses back into loadingLevel 3. Clearing the tutorial,
            // story and challenge flags lets the handler reach its loadingLevel branch.
            if (quickLoadOver && click)
            {
                if (GameOptions.lastSavedSlotNumber > -1)
                {
                    startingTutorial = false;
                    startingChallenge = false; startingStory = false;
                    FadeToBlack("Load" + GameOptions.lastSavedSlotNumber, "", "Loading Most Recent Save ...");
                }
            }
            else if ((deleteOver >= 0) & click)
            {
                // The save folders are numbered from 1, so deleteOver 0 checks Save1. A delete
                // popup is queued only if that folder exists, and the deletion is handled through
                // the popup.
                string dir = GameOptions.GetSaveDirectory() + "Save" + (deleteOver + 1);
                if (System.IO.Directory.Exists(dir))
                {
                    MainUI.PopupInfo pi = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveGameDelete);
                    pi.AddSaveGameDelete(deleteOver + 1);
                    MainUI.AddPopupToOpenedQueue(pi);
                }
            }
            else if ((loadingOver >= 0) & click)
            {
                // The load slots are also numbered from 1, so loadingOver 0 sends Load1. This fade
                // shows no message.
                startingTutorial = false;
                startingChallenge = false; startingStory = false;
                FadeToBlack("Load" + (loadingOver + 1), "", "");
            }
            else if ((challengeOver >= 0) & click)
            {
                // Stores the hovered challenge index for FadeBlackCommandHandler and clears the
                // story and new-game flags, so the challenge branch is the one it runs.
                startingNewGame = false;
                startingChallenge = true;
                startingStory = false;
                loadingChallenge = challengeOver;
                FadeToBlack("", "", "Loading Challenge Map ...");
            }
            else if ((missionOver >= 0) & click)
            {
                // The same as the challenge case, but for story missions, stored in
                // loadingMission.
                startingNewGame = false;
                startingChallenge = false;
                startingStory = true;
                loadingMission = missionOver;
                FadeToBlack("", "", "Loading Story Mission ...");
            }

            // Sets loadingLevel to -1 so no save is loaded, and marks a new game. The fade handler
            // then switches to the new-game windows.
            if (click && (!newGameButton.grayedOut) && newGameButton.Contains(x, y))
            {
                loadingLevel = -1;
                startingNewGame = true;
                startingChallenge = false; startingStory = false;
                FadeToBlack("", "", "");
            }

            // Sets startingTutorial, which the fade handler checks first so the new-game branch
            // cannot take over.
            if (click && (!tutorialButton.grayedOut) && tutorialButton.Contains(x, y))
            {
                loadingLevel = -1;
                startingTutorial = true;
                startingChallenge = false; startingStory = false;
                FadeToBlack("", "", "Loading Tutorial ...");
            }

            // Clicking the quick load button again closes the load panel. When the panel opens,
            // UpdateSaveRaces runs first.
            if (click && (!quickLoadButton.grayedOut) && quickLoadButton.Contains(x, y))
            {
                //expand load game area
                if (panelMode == MainMenuScreen.PanelMode.LoadGame) panelMode = MainMenuScreen.PanelMode.None;
                else
                {
                    UpdateSaveRaces();
                    panelMode = MainMenuScreen.PanelMode.LoadGame;
                }
            }

            // Clears the story button's grayed-out state on every call, so the check below always
            // sees it enabled.
            storyModeButton.grayedOut = false;
            if (click && (!storyModeButton.grayedOut) && storyModeButton.Contains(x, y))
            {
                //expand play missions area
                if (panelMode == MainMenuScreen.PanelMode.Options) GameOptions.SaveSettingsToFile();
                if (panelMode == MainMenuScreen.PanelMode.StoryMode) panelMode = MainMenuScreen.PanelMode.None;
                else
                {
                    UpdateMissionStory();
                    panelMode = MainMenuScreen.PanelMode.StoryMode;
                }
            }

            // Toggles the challenge panel. UpdateMissionStory refreshes the entries before the
            // panel opens, as it does for the story panel.
            if (click && (!challengeMapsButton.grayedOut) && challengeMapsButton.Contains(x, y))
            {
                //expand play missions area
                if (panelMode == MainMenuScreen.PanelMode.Options) GameOptions.SaveSettingsToFile();
                if (panelMode == MainMenuScreen.PanelMode.ChallengeMap) panelMode = MainMenuScreen.PanelMode.None;
                else
                {
                    UpdateMissionStory();
                    panelMode = MainMenuScreen.PanelMode.ChallengeMap;
                }
            }

            if (click && (!multiplayerButton.grayedOut) && multiplayerButton.Contains(x, y))
            {
                // Multiplayer only saves the settings if the options panel was open, then closes
                // any open panel.
                if (panelMode == MainMenuScreen.PanelMode.Options) GameOptions.SaveSettingsToFile();
                panelMode = MainMenuScreen.PanelMode.None;
            }

            if (click && (!downloadModsButton.grayedOut) && downloadModsButton.Contains(x, y))
            {
                // Download mods saves the settings if the options panel is open and does nothing
                // else.
                if (panelMode == MainMenuScreen.PanelMode.Options) GameOptions.SaveSettingsToFile();
            }

            if (click && (!optionsButton.grayedOut) && optionsButton.Contains(x, y))
            {
                //expand options area
                if (panelMode == MainMenuScreen.PanelMode.Options) GameOptions.SaveSettingsToFile();
                if (panelMode == MainMenuScreen.PanelMode.Options) panelMode = MainMenuScreen.PanelMode.None;
                else
                {
                    UpdateOptionsPanel();
                    panelMode = MainMenuScreen.PanelMode.Options;
                }
            }

            if (click && reportButton.Contains(x, y) && !reportButton.grayedOut)
            {
                // The two start-sequence options are overridden only while LogoScreen is
                // constructed and added, so it is built as a first load without skipping. Their
                // previous values are put back straight afterwards. The second constructor
                // argument is therefore always true.
                bool bufferfaf = GameOptions.firstLoadSequence;
                bool bufferfas = GameOptions.skipStartSequence;
                GameOptions.firstLoadSequence = true;
                GameOptions.skipStartSequence = false;

                Game1.reference.screenManager.AddScreen(new LogoScreen(true, GameOptions.firstLoadSequence), null);

                GameOptions.skipStartSequence = bufferfas;
                GameOptions.firstLoadSequence = bufferfaf;
            }

            if (click && feedbackButton.Contains(x, y) && !feedbackButton.grayedOut)
            {
                // Pushes a new CreditsScreen onto the screen manager.
                Game1.reference.screenManager.AddScreen(new CreditsScreen(), null);
            }

            if (click && quitButton.Contains(x, y))
            {
                // Unlike the other buttons, quit is not checked for grayedOut.
                Shared.QuitGame();
            }

            if (panelMode == MainMenuScreen.PanelMode.Options)
            {
                // Gameplay checkboxes are hit-tested on the control itself, while graphics
                // checkboxes use their checkbox member.
                for (int i = 0; i < optionsCheckboxesGameplay.Count; i++)
                {
                    if (optionsCheckboxesGameplay[i].Contains(x, y) && click)
                    {
                        optionsCheckboxesGameplay[i].Toggle();
                    }
                }

                for (int i = 0; i < optionsSlidersGameplay.Count; i++)
                {
                    // Sliders follow the held button rather than the click, so dragging updates
                    // them on every call. The scroll wheel adjusts a slider only while the button
                    // is not held over it.
                    if (optionsSlidersGameplay[i].sliderBackground.Contains(x, y) && leftmousedown)
                    {
                        optionsSlidersGameplay[i].Mousedown(x, y);
                    }
                    else if (optionsSlidersGameplay[i].sliderBackground.Contains(x, y) && scrolldif != 0)
                    {
                        optionsSlidersGameplay[i].Scroll(scrolldif);
                    }
                }

                for (int i = 0; i < optionsCheckboxesGraphics.Count; i++)
                {
                    if (optionsCheckboxesGraphics[i].checkbox.Contains(x, y) && click)
                    {
                        optionsCheckboxesGraphics[i].Toggle();
                    }
                }

                for (int i = 0; i < optionsSlidersGraphics.Count; i++)
                {
                    if (optionsSlidersGraphics[i].sliderBackground.Contains(x, y) && leftmousedown)
                    {
                        optionsSlidersGraphics[i].Mousedown(x, y);
                    }
                    else if (optionsSlidersGraphics[i].sliderBackground.Contains(x, y) && scrolldif != 0)
                    {
                        optionsSlidersGraphics[i].Scroll(scrolldif);
                    }
                }
            }
        }
    }
}
