/*
 * Holds the game's user settings as public static fields and saves them to a plain "name = value"
 * text file in a per-user data folder. The fields are found by reflection rather than listed by
 * hand. Initialize must run first. It picks the data folder and moves files from an AppData folder
 * under the working directory into it. It then either loads the settings file or, when the file is
 * missing or its recorded version is older than Shared.lastCompatibleSettingsVersion, writes the
 * current field values out. A separate ".ver" file records the assembly version of the last save,
 * and the path helpers build save folder paths from the chosen data folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public static class GameOptions
    {
        /// <summary>
        /// Set to true only by LoadSettingsFromFile. It stays false after an Initialize that wrote
        /// fresh values instead of reading the file; isLoaded reports it.
        /// </summary>
        static bool settingsLoaded = false;

        /// <summary>
        /// Root folder for settings and saves, chosen by Initialize and null until then.
        /// GetSaveDirectory falls back to an empty string when it is null; the other path helpers
        /// use it as it is.
        /// </summary>
        private static string applicationDataDirectory;
        /// <summary>
        /// Set by Initialize to the Saves folder under applicationDataDirectory and checked there;
        /// the methods here do not read it afterwards.
        /// </summary>
        private static string saveFileDirectory;
        /// <summary>
        /// Full path of Predestination.ini, set by Initialize. SaveSettingsToFile and
        /// LoadSettingsFromFile both need it set before they run.
        /// </summary>
        private static string settingsFilePath;

        /// <summary>
        /// Filled by BuildPropertyDictionary with each public static field's value at that moment,
        /// keyed by field name. LoadSettingsFromFile only uses it to test that a name exists and
        /// that the field's value is not null.
        /// </summary>
        private static Dictionary<string, object> propertyNameDictionary;
        /// <summary>
        /// Field types keyed by field name, filled alongside propertyNameDictionary; the type
        /// chooses how LoadSettingsFromFile converts each text value.
        /// </summary>
        private static Dictionary<string, Type> propertyTypeDictionary;

        ////
        /// Each setting
        ////

        /// <summary>
        /// Galaxy setup
        /// </summary>
        public static bool galaxy2D = false;
        public static bool galaxyWormholes = true;
        public static int galaxyNumRaces = 2;
        public static int galaxySelectedRace = 0;
        public static int galaxyGasColour = 0;
        public static int galaxyPlayerColour = 0;
        public static int galaxyPlanetSize = 0;
        /// <summary>
        /// Enum choices are kept as their names, so the settings file holds readable text and
        /// Convert.ChangeType reads them back as plain strings.
        /// </summary>
        public static string galaxyAge = Galaxy.GalaxyAge.Average.ToString();
        public static string galaxySize = Galaxy.GalaxySize.Medium.ToString();
        public static string galaxyType = Galaxy.GalaxyType.StellarNursery.ToString();
        public static string galaxyEmpireAge = Level.EmpireAge.PreWarp.ToString();
        public static string galaxyRevenantAttacks = Galaxy.RevenantAttackType.Average.ToString();
        public static string galaxyDifficulty = PlanetAI.PlanetAIDifficulty.Easy.ToString();
        public static string galaxyCrashedShipType = Race.CrashedShipType.Science.ToString();
        public static bool galaxyGenStellarGas = true;
        public static bool galaxyGenMonochromatic = false;
        public static int galaxyGenNumStarsTiny = 32;
        public static int galaxyGenNumStarsSmall = 48;
        public static int galaxyGenNumStarsMedium = 64;
        public static int galaxyGenNumStarsLarge = 96;
        public static int galaxyGenNumStarsHuge = 128;
        public static int galaxyGenNumStarsColossal = 180;
        public static int galaxyGenJumpDistanceTiny = 48;
        public static int galaxyGenJumpDistanceSmall = 64;
        public static int galaxyGenJumpDistanceMedium = 80;
        public static int galaxyGenJumpDistanceLarge = 92;
        public static int galaxyGenJumpDistanceHuge = 128;
        public static int galaxyGenJumpDistanceColossal = 128;

        /// <summary>
        /// Display setup
        /// </summary>
        public static int graphicsAdapter = GraphicsAdapter.Adapters.IndexOf(GraphicsAdapter.DefaultAdapter);
        /// <summary>
        /// Read by ResetGraphicsAdaptor to decide the window border; it is saved and loaded like
        /// the other fields.
        /// </summary>
        public static bool graphicsBorderlessRESETADAPTOR = true;

        /// <summary>
        /// Applies the stored window settings: always windowed at screenWidth by screenHeight, with
        /// vertical sync and a Color back buffer. The border flag is first set to true and then
        /// cleared when the option is false, so the form ends borderless exactly when
        /// graphicsBorderlessRESETADAPTOR is true. ApplyChanges at the end commits the buffer
        /// settings together.
        /// </summary>
        internal static void ResetGraphicsAdaptor()
        {
            Game1.reference.form.IsBorderless = true;
            if (!GameOptions.graphicsBorderlessRESETADAPTOR)
            {
                Game1.reference.form.IsBorderless = false;
            }
            Game1.reference.graphics.PreferredBackBufferWidth = GameOptions.screenWidth;
            Game1.reference.graphics.PreferredBackBufferHeight = GameOptions.screenHeight;
            Game1.reference.graphics.IsFullScreen = false;
            Game1.reference.graphics.SynchronizeWithVerticalRetrace = true;
            Game1.reference.graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            Game1.reference.graphics.ApplyChanges();
        }

        public static int graphicsMultiSampleSamples = 0;
        public static int graphicsMultiSampleQuality = 0;
        public static int graphicsSkyBoxResolution = 2048;
        public static int graphicsBuildingTextureSize = 1024;
        public static int graphicsShipPartTextureSize = 1024;
        public static int graphicsShipPartTextureSizeNormal = 1024; //same setting, but for normal mapped shipparts
        public static bool graphicsFXAAenabled = true;

        /// <summary>
        /// Interface setup
        /// </summary>
        public static string UIName = "ModernGlassFrost";
        public static bool uiBlur = true;
        /// <summary>
        /// Written through Color's own ToString and rebuilt in LoadSettingsFromFile by cutting out
        /// the R:, G:, B: and A: parts.
        /// </summary>
        public static Color uiColour = new Color(255, 255, 255);

        /// <summary>
        /// Defaults to the default adapter's current display mode, read when the class is first
        /// used; a value in the settings file replaces it on load.
        /// </summary>
        public static int screenWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
        public static int screenHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

        public static float galaxyScreenStarNameSizeFactor = 0.35f; //scale multiplier or font size modifier
        public static float galaxyScreenStarNameFadeFactor = 0.65f;
        public static float galaxyScreenStarHeightLineAlpha = 0f;
        public static bool galaxyScreenShowGreenSensorSpheres = true;
        public static bool galaxyScreenFadeStarChartDuringSensorSphere = true;
        public static bool galaxyScreenLightenInsideSensorSphere = true;
        public static float galaxyScreenFadeStarsOutsideSensorSphere = 0f;
        public static float galaxyScreenSensorSphereGreenBrightness = 1.5f; //separate to sensor fog brightness to make text look clearer.
        public static float galaxyScreenSensorSphereStencilBrightness = 0.1f;
        public static float galaxyScreenSensorSphereStencilDarkness = 0.5f;
        public static bool galaxyScreenShowTradeRoutes = true;
        public static bool galaxyScreenShowSensorSpheres = true;
        public static bool galaxyScreenShowStarChartPlane = true;
        public static int galaxyScreenMaxTemporalRifts = 8; //a number too high here would crash the game with not enough vertexes

        /// <summary>
        /// Planet screen options
        /// </summary>
        public static int planetScreenPlaneHeight = 20000;
        public static bool planetScreenShowGrid = true;
        public static int planetScreenScoutLineParts = 20;
        public static int planetScreenClosestMapFrequency = 10; //every ten frames, update the mini map
        public static bool planetScreenAdvancedRoadsEnabled = false;

        /// <summary>
        /// Timer options
        /// </summary>
        public static int timerTutorialAnimationFramesClose = 100;
        public static int timerTutorialAnimationFramesOpen = 200;
        public static int timerTooltipAnimationFramesClose = 60;
        public static int timerTooltipAnimationFramesOpen = 60;
        public static int timerTooltipTimer = 500; //how long to wait before tooltip starts animating
        public static int timerDoubleClickTime = 600;
        public static int timerWindowAnimationFrames = 300;

        /// <summary>
        /// Sound options
        /// </summary>
        public static float musicVolume = 1f;
        public static float soundVolume = 1f;
        public static float voiceVolume = 1f;
        public static float musicVolumeExponent = 1f;
        public static float soundVolumeExponent = 1f;
        public static float voiceVolumeExponent = 1f;

        /// <summary>
        /// Other options
        /// </summary>
        public static bool firstLoadSequence = true;
        public static float diplomacyScreenSquish = 1f;
        public static bool firstLoad = true; //set to false when music has started playing after startup looped video
        public static bool skipStartSequence = false;

        /// <summary>
        /// Save Params
        /// </summary>
        public static int saveNumberOfRetries = 3;
        public static int saveDelayOnRetry = 1000;
        public static int saveMemorySkipValue = 20; //leave this at 20
        public static int saveMemorySkipValue2 = 20; //Export Tactical
        public static int loadNumberOfRetries = 3;
        public static int loadDelayOnRetry = 1000;
        public static int lastSavedSlotNumber = -1;

        /// <summary>
        /// Ship designer settings
        /// </summary>
        public static bool shipDesignerClamp = true;
        public static bool shipDesignerSnapRotation = true;
        public static bool shipDesignerShowAnchors = true;
        public static bool shipDesignerScaleAllAxes = true;
        public static bool shipDesignerAdvancedEditorMode = false;

        /// <summary>
        /// New combat setup
        /// </summary>
        public static int fleetCombatNumParticlesPerNebula = 30;
        public static int fleetCombatNumLobesPerNebula = 1;
        public static int fleetCombatNumParticlesPerExplosion = 40;
        public static int fleetCombatNumLobesPerExplosion = 1;
        public static float fleetCombatNumberSpeed = 0.98f;
        public static float fleetCombatNumberFade = 0.98f;
        public static float fleetCombatScreenShakeAmount = 0.2f;
        public static bool fleetCombatScreenShakeEnabled = true;
        public static float fleetCombatScreenShakeRotMult = 0.7f;
        public static float fleetCombatScreenShakePosMult = 1f;
        public static float fleetCombatScreenShakeRotMultPlanet = 1f;
        public static float fleetCombatScreenShakePosMultPlanet = 100f;
        public static bool fleetCombatAutoMoveCameraToShipEachTurn = true;
        public static bool fleetCombatHighlightThreatenedHexes = false;
        public static int fleetCombatModuleWindowStartHeight = 330;
        public static int fleetCombatShipWindowStartHeight = 330;
        public static int fleetCombatModuleWindowStartWidth = 440;
        public static int fleetCombatShipWindowStartWidth = 440;
        public static int fleetCombatInfoHexHeight = 80;
        public static bool fleetCombatRealtimePlanet = true;
        public static bool fleetCombatShowGrid = true;

        /// <summary>
        /// AI combat settings
        /// </summary>
        public static int AIFleetCombatAttackSimulations = 10;
        public static float AIFleetCombatShieldFactor = 0.75f; //amount we hate being shot at by a trying-to-pass-by ship. (0.5f)
        public static float AIFleetCombatArmourFactor = 1.50f; //amount we hate dying when we move away from them. (1f)
        public static float AIFleetCombatDeathFactor = 2.00f; //this is amount we hate dying. (2f)
        public static float AIFleetCombatReactiveStrikeFactor = 1.00f; //amount we hate opponents having reactive strike (1f)
        public static float AIFleetCombatMovingIntoFireRangeFactor = 0.50f; //if this is too bad, ship will always go out of the way instead of sometimes facing a ship to become safer (0.5f)
        public static float AIFleetCombatDistanceFactor = 0.001f; //saves us going all the way home
        public static float AIFleetCombatRecklessFactor = 1.5f; //do we care about ourselves getting shot more than we care about shooting them?
        public static float AIFleetCombatSafetyFactor = 1f; //the importance of not moving into combat and taking damage
        public static float AIFleetCombatDealDamageFactor = 1.5f; //the importance of getting a good shot and killing the target

        /// <summary>
        /// AI setup
        /// </summary>
        public static int AIPlanetActionsToConsider = 3;

        /// <summary>
        /// Popup options
        /// </summary>
        public static bool popupShowEnergyWarning = true;
        public static bool popupShowMetalWarning = false;
        public static bool popupShowFoodWarning = true;
        public static bool popupShowPopulationWarning = false;
        public static bool popupShowLoyaltyWarning = false;
        public static int popupNumTurnsTaskbarIconsLast = 7;

        /// <summary>
        /// Gameplay setup
        /// </summary>
        public static bool gameplayAutoWormholes = true;
        public static bool gameplaySendOnlyExcessColonists = true;
        public static bool gameplayAutoSave = true;
        public static bool gameplayAutoEndTurn = false;
        public static bool gameplayCompletedTutorial = false;
        public static bool gameplayManualInfrastructureOrder = false;

        /// <summary>
        /// PRIVATE settings (won't be save to settings file so unchangeable normally)
        /// </summary>
        public static bool PRIVATEendingTurnsAutomatically = false;
        public static bool PRIVATEplanetScreenShowResourceBlobs = false;
        public static bool PRIVATEplanetScreenShowEnvironments = false;
        public static bool PRIVATEplanetScreenShowEnergy = false;
        /// <summary>
        /// Never written to the settings file because its name contains "PRIVATE". It is filled
        /// from Predestination.ver with the dots removed, and Initialize compares it with
        /// Shared.lastCompatibleSettingsVersion.
        /// </summary>
        public static int PRIVATELastSettingsVersion = 0;
        public static float PRIVATEmaxStarSystemJumpDistance = 120.0f;
        /// <summary>
        /// Unlike the PRIVATE fields, this one is written to the file, but Initialize sets it back
        /// to false on every load path.
        /// </summary>
        public static bool CHEAT_DEBUG_MODE_ENABLED = false;
        /// <summary>
        /// These two are saved and loaded like any other setting; Initialize does not reset them.
        /// </summary>
        public static bool CHEAT_IGNORE_SHIP_RANGE = false;
        public static bool CHEAT_OMNISCIENT = false;

        /// <summary>
        /// Overlays
        /// </summary>
        public static bool galaxyDisplayFriendlySensor = true;
        public static bool galaxyDisplayEnemySensor = false;
        public static bool galaxyDisplayStarClaims = false;
        public static bool galaxyDisplayEnemyTradeRoutes = false;
        public static bool galaxyDisplaySystemNames = true;

        /// <summary>
        /// Performance
        /// </summary>
        public static bool usePlanetCache = true;

        public static bool keepScreenSize = false;

        /// <summary>
        /// Recursively copies every file and subfolder of sourceFolder into destFolder, creating
        /// destFolder when needed. File.Copy is called without overwrite, so a file already present
        /// at the destination makes it throw. Initialize calls it only for a slot folder that does
        /// not yet exist.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                GameOptions.CopyFolder(folder, dest);
            }
        }

        /// <summary>
        /// Chooses the data folder, moves older data into it, loads or rewrites the settings, and
        /// makes sure the Saves folder exists. Call it before any other member that touches files.
        /// </summary>
        public static void Initialize()
        {
            // A Content/portable.txt file switches to portable mode, which keeps all data in an
            // AppData folder under the working directory instead of the user profile.
            string facetPath = Path.Combine(Environment.CurrentDirectory, "Content/portable.txt");
            if (File.Exists(facetPath))
            {
                applicationDataDirectory = Environment.CurrentDirectory + "/AppData/";
                if (!Directory.Exists(applicationDataDirectory))
                {
                    Directory.CreateDirectory(applicationDataDirectory);
                }
            }
            else
            {
                // Falls back from the roaming application data folder to the local one, and then
                // to the personal folder, moving on whenever building or creating the path throws.
                try
                {
                    applicationDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                    applicationDataDirectory = Path.Combine(applicationDataDirectory, "Predestination");
                    if (!Directory.Exists(applicationDataDirectory))
                    {
                        Directory.CreateDirectory(applicationDataDirectory);
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        applicationDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        applicationDataDirectory = Path.Combine(applicationDataDirectory, "Predestination");
                        if (!Directory.Exists(applicationDataDirectory))
                        {
                            Directory.CreateDirectory(applicationDataDirectory);
                        }
                    }
                    catch (Exception)
                    {
                        applicationDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        applicationDataDirectory = Path.Combine(applicationDataDirectory, "Predestination");
                        if (!Directory.Exists(applicationDataDirectory))
                        {
                            Directory.CreateDirectory(applicationDataDirectory);
                        }
                    }
                }
            }
            // Moves settings and saves from the AppData folder under the working directory into
            // the chosen data folder when the two path strings differ. Any exception here is
            // swallowed, so a failed move leaves files where they were and start-up continues.
            try
            {
                string oldDir = Environment.CurrentDirectory + "\\AppData\\";
                if (Directory.Exists(oldDir) && oldDir != applicationDataDirectory)
                {
                    //just move everything from oldDir to applicationDataDirectory
                    string oldSettingsFilePath = applicationDataDirectory + "\\Predestination.ini";
                    string newSettingsFilePath = oldDir + "\\Predestination.ini";
                    // Joining a folder that already ends in a backslash with a piece that starts
                    // with one leaves a doubled backslash; this collapses it to a single one
                    // before the path is used.
                    oldSettingsFilePath = oldSettingsFilePath.Replace("\\\\", "\\");
                    newSettingsFilePath = newSettingsFilePath.Replace("\\\\", "\\");
                    if (File.Exists(newSettingsFilePath))
                    {
                        if (File.Exists(oldSettingsFilePath))
                        {
                            File.Delete(oldSettingsFilePath);
                        }
                        File.Move(newSettingsFilePath, oldSettingsFilePath);
                    }

                    // The version file moves the same way, so the moved settings keep their
                    // recorded version for the compatibility check further down.
                    string oldSettingVersionFilePath = applicationDataDirectory + "\\Predestination.ver";
                    string newSettingVersionFilePath = oldDir + "\\Predestination.ver";
                    oldSettingVersionFilePath = oldSettingVersionFilePath.Replace("\\\\", "\\");
                    newSettingVersionFilePath = newSettingVersionFilePath.Replace("\\\\", "\\");
                    if (File.Exists(newSettingVersionFilePath))
                    {
                        if (File.Exists(oldSettingVersionFilePath))
                        {
                            File.Delete(oldSettingVersionFilePath);
                        }
                        File.Move(newSettingVersionFilePath, oldSettingVersionFilePath);
                    }

                    // Old Saves folder. The new Saves folder below is created even when there is
                    // nothing to move.
                    string oldDir2 = oldDir + "\\Saves\\";
                    oldDir2 = oldDir2.Replace("\\\\", "\\");

                    string newDir = applicationDataDirectory + "\\Saves\\";
                    newDir = newDir.Replace("\\\\", "\\");
                    if (!Directory.Exists(newDir))
                    {
                        Directory.CreateDirectory(newDir);
                    }

                    //if Saves exist, move everything from Saves and Saves/SaveX
                    if (Directory.Exists(oldDir2))
                    {
                        // The two shared save files, missionProgress.dat and memoryEvents.dat,
                        // move one by one with the same delete-then-move rule as the settings
                        // file.
                        string oldSavesMissionProgressFilePath = applicationDataDirectory + "\\Saves\\missionProgress.dat";
                        string newSavesMissionProgressFilePath = oldDir + "\\Saves\\missionProgress.dat";
                        oldSavesMissionProgressFilePath = oldSavesMissionProgressFilePath.Replace("\\\\", "\\");
                        newSavesMissionProgressFilePath = newSavesMissionProgressFilePath.Replace("\\\\", "\\");
                        if (File.Exists(newSavesMissionProgressFilePath))
                        {
                            if (File.Exists(oldSavesMissionProgressFilePath))
                            {
                                File.Delete(oldSavesMissionProgressFilePath);
                            }
                            File.Move(newSavesMissionProgressFilePath, oldSavesMissionProgressFilePath);
                        }
                        string oldSavesMemoryFilePath = applicationDataDirectory + "\\Saves\\memoryEvents.dat";
                        string newSavesMemoryFilePath = oldDir + "\\Saves\\memoryEvents.dat";
                        oldSavesMemoryFilePath = oldSavesMemoryFilePath.Replace("\\\\", "\\");
                        newSavesMemoryFilePath = newSavesMemoryFilePath.Replace("\\\\", "\\");
                        if (File.Exists(newSavesMemoryFilePath))
                        {
                            if (File.Exists(oldSavesMemoryFilePath))
                            {
                                File.Delete(oldSavesMemoryFilePath);
                            }
                            File.Move(newSavesMemoryFilePath, oldSavesMemoryFilePath);
                        }

                        // Collects, in number order, whichever of the old slot folders Save1 to
                        // Save9 exist.
                        List<string> dirs = new List<string>();
                        for (int i = 1; i <= 9; i++)
                        {
                            string oldSaveDir = oldDir2 + "\\Save" + i + "\\";
                            oldSaveDir = oldSaveDir.Replace("\\\\", "\\");
                            if (Directory.Exists(oldSaveDir))
                            {
                                dirs.Add(oldSaveDir);
                            }
                        }
                        // Each old slot goes into the lowest-numbered SaveN folder that does not
                        // yet exist in the new Saves folder, so slots are renumbered rather than
                        // merged. For example, with old Save2 and Save5 and only new Save1
                        // present, old Save2 becomes new Save2 and old Save5 becomes new Save3. If
                        // all nine new slots exist, the old slot is left in place.
                        for (int i = 0; i < dirs.Count; i++)
                        {
                            for (int j = 1; j <= 9; j++)
                            {
                                string save = newDir + "\\Save" + j + "\\";
                                save = save.Replace("\\\\", "\\");
                                if (!Directory.Exists(save))
                                {
                                    GameOptions.CopyFolder(dirs[i], save);
                                    Directory.Delete(dirs[i], true);
                                    // Pushing j past the loop bound and breaking both end the
                                    // search at the first free slot, so each old folder is copied
                                    // and deleted once.
                                    j = 10;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // The debug flag is forced off around loading, so a value read from the settings file
            // never stays on after Initialize.
            GameOptions.CHEAT_DEBUG_MODE_ENABLED = false;
            settingsFilePath = Path.Combine(applicationDataDirectory, "Predestination.ini");
            LoadLastSettingsVersionFromFile();
            GameOptions.CHEAT_DEBUG_MODE_ENABLED = false;
            // A missing settings file, or a recorded version lower than the last compatible one,
            // makes the current field values be written out instead of read. The version is then
            // re-read so it matches the file just written. In that branch LoadSettingsFromFile is
            // not called, so isLoaded stays false.
            if (!File.Exists(settingsFilePath) || GameOptions.PRIVATELastSettingsVersion < Shared.lastCompatibleSettingsVersion)
            {
                SaveSettingsToFile();
                LoadLastSettingsVersionFromFile();
            }
            else
            {
                LoadSettingsFromFile();
            }

            GameOptions.CHEAT_DEBUG_MODE_ENABLED = false;

            saveFileDirectory = Path.Combine(applicationDataDirectory, "Saves");
            if (!Directory.Exists(saveFileDirectory))
            {
                Directory.CreateDirectory(saveFileDirectory);
            }
        }

        /// <summary>
        /// Returns the Saves folder under the data folder with a trailing slash, creating it on
        /// each call if it is missing. Before Initialize the data folder is null, and this falls
        /// back to a Saves folder relative to the working directory.
        /// </summary>
        public static string GetSaveDirectory()
        {
            string saveFileFolder = applicationDataDirectory ?? "";
            saveFileFolder = Path.Combine(saveFileFolder, "Saves");
            if (!Directory.Exists(saveFileFolder))
            {
                Directory.CreateDirectory(saveFileFolder);
            }
            return saveFileFolder + "/";
        }

        /// <summary>
        /// Turns a field value into culture-independent text, so floats are written with a dot
        /// (0.35f as "0.35") and bools as "True" or "False". Null gives an empty string, which
        /// SaveSettingsToFile treats as nothing to write. Values that are neither IConvertible nor
        /// IFormattable use their own ToString.
        /// </summary>
        public static string ToInvariantString(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            else if (obj is IConvertible)
            {
                return ((IConvertible)obj).ToString(CultureInfo.InvariantCulture);
            }
            else if (obj is IFormattable)
            {
                return ((IFormattable)obj).ToString(null, CultureInfo.InvariantCulture);
            }
            else
            {
                return obj.ToString();
            }
        }

        /// <summary>
        /// Writes each public static field as a "name = value" line ending in CRLF, after copying
        /// the menu's galaxy choices into the galaxy fields. Fields whose names contain "font" or
        /// "PRIVATE", and fields whose text is empty, are left out. The .ver file is updated only
        /// after the write succeeds, because a final failure rethrows before reaching it.
        /// </summary>
        public static void SaveSettingsToFile()
        {
            // The old file is deleted before writing. If every write attempt fails, no settings
            // file is left, and the next Initialize writes the field values out again.
            if (File.Exists(settingsFilePath))
            {
                File.Delete(settingsFilePath);
            }

            GrabGalaxySettings();
            string text = "";

            // Only fields are read, and lines appear in the order GetFields returns them.
            FieldInfo[] props = typeof(GameOptions).GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var field in props)
            {
                string value = ToInvariantString(field.GetValue(typeof(GameOptions)));
                if (value.Length > 0 && !field.Name.Contains("font") && !field.Name.Contains("PRIVATE"))
                {
                    text += (field.Name + " = " + value) + "\r\n";
                }
            }

            // The retry count and delay are raised to at least 3 tries and 350 ms, even if the
            // file held smaller values.
            if (GameOptions.saveNumberOfRetries < 3) { GameOptions.saveNumberOfRetries = 3; }
            if (GameOptions.saveDelayOnRetry < 350) { GameOptions.saveDelayOnRetry = 350; }
            // The counter goes up at the start of each try. A success jumps it to the limit to end
            // the loop, and a failure on the last try rethrows. With 3 tries and 1000 ms, a file
            // that stays locked is tried three times, with two one-second waits, before the
            // exception escapes.
            for (int i = 0; i < GameOptions.saveNumberOfRetries; )
            {
                try
                {
                    i++;
                    File.WriteAllText(settingsFilePath, text);
                    i = GameOptions.saveNumberOfRetries;
                }
                catch (Exception ex)
                {
                    if (i == GameOptions.saveNumberOfRetries)
                    {
                        throw ex;
                    }
                    Thread.Sleep(GameOptions.saveDelayOnRetry);
                }
            }
            // Records the running assembly version next to the settings file.
            SaveLastSettingsVersionFromFile();
        }

        /// <summary>
        /// Copies the player's galaxy choices from the live galaxy and the main menu windows into
        /// the galaxy fields so they get saved. It does nothing unless a galaxy has been generated
        /// and races exist. The main menu and its race and galaxy windows must also exist, the
        /// current mission must not be a real singleplayer mission, and no tutorials may be queued.
        /// </summary>
        private static void GrabGalaxySettings()
        {
            if (Level.galaxy == null)
            {
                return;
            }
            if (Level.races == null)
            {
                return;
            }
            if (!Level.galaxy.generated)
            {
                return;
            }
            if (MainMenuScreen.instance == null)
            {
                return;
            }
            if (MainMenuScreen.instance.raceSelectWindow == null)
            {
                return;
            }
            if (MainMenuScreen.instance.galaxyWindow == null)
            {
                return;
            }
            if (Level.singleplayerMission != null)
            {
                if (Level.singleplayerMission.realMission)
                {
                    return;
                }
            }
            if (TutorialPopup.tutorials != null)
            {
                if (TutorialPopup.tutorials.Count > 0)
                {
                    return;
                }
            }

            galaxySelectedRace = MainMenuScreen.instance.raceSelectWindow.selectedRace;
            galaxyPlayerColour = MainMenuScreen.instance.raceSelectWindow.selectedColour;
            galaxyEmpireAge = MainMenuScreen.instance.galaxyWindow.empireAge.ToString();
            galaxyPlanetSize = MainMenuScreen.instance.galaxyWindow.planetSize;

            galaxyGasColour = Level.galaxy.gasColour;
            galaxy2D = Level.galaxy.flat;
            galaxyWormholes = Level.galaxy.wormholesEnabled;
            // One entry of Level.races is not counted, so a list of 5 races stores 4.
            galaxyNumRaces = Level.races.Count - 1;
            galaxyAge = Level.galaxy.gage.ToString();
            galaxySize = Level.galaxy.gsize.ToString();
            galaxyType = Level.galaxy.gtype.ToString();
            galaxyRevenantAttacks = Level.galaxy.revenantAttackTypeRecorded.ToString();
            galaxyDifficulty = Level.difficultyLevel.ToString();
            // Takes the crashed ship type of the race at index Level.myRace.
            galaxyCrashedShipType = Level.races[Level.myRace].crashedShipType.ToString();
        }

        private static void LoadLastSettingsVersionFromFile()
        {
            string settingsFilePath = Path.Combine(applicationDataDirectory, "Predestination.ver");
            if (File.Exists(settingsFilePath))
            {
                string line = File.ReadAllText(settingsFilePath);
                line = (line ?? "").Replace(".", "");
                Int32.TryParse(line, NumberStyles.Any, CultureInfo.InvariantCulture, out GameOptions.PRIVATELastSettingsVersion);
            }
        }
        /// <summary>
        /// Writes the version of the running assembly, in dotted form, as the whole contents of
        /// Predestination.ver, replacing any older text.
        /// </summary>
        private static void SaveLastSettingsVersionFromFile()
        {
            string settingsFilePath = Path.Combine(applicationDataDirectory, "Predestination.ver");
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            File.WriteAllText(settingsFilePath, version);
        }

        /// <summary>
        /// Reads the settings file and assigns each recognised "name=value" line to the public
        /// static field of that name. Unknown names, empty lines, lines starting with '#' and
        /// fields whose value is null are skipped. A value that raises a format, overflow or index
        /// error leaves the field unchanged.
        /// </summary>
        private static void LoadSettingsFromFile()
        {
            if (GameOptions.loadNumberOfRetries < 3) { GameOptions.loadNumberOfRetries = 3; }
            if (GameOptions.loadDelayOnRetry < 350) { GameOptions.loadDelayOnRetry = 350; }

            // Set before reading, so it is true even if reading the file later throws.
            GameOptions.settingsLoaded = true;

            // The dictionaries are rebuilt from the fields' current values, so they reflect
            // defaults or earlier assignments, not the file.
            BuildPropertyDictionary();

            string[] lines = new string[0];

            // Same try-counter pattern as SaveSettingsToFile: the file is read up to
            // loadNumberOfRetries times, with a pause between failures, and the last failure is
            // rethrown.
            for (int i = 0; i < GameOptions.loadNumberOfRetries; )
            {
                try
                {
                    i++;
                    lines = File.ReadAllLines(settingsFilePath);
                    i = GameOptions.loadNumberOfRetries;
                }
                catch (Exception ex)
                {
                    if (i == GameOptions.loadNumberOfRetries)
                    {
                        throw ex;
                    }
                    Thread.Sleep(GameOptions.loadDelayOnRetry);
                }
            }

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // All whitespace is removed, so "uiBlur = True" becomes "uiBlur=True"; this also
                // removes spaces inside string values.
                line = Regex.Replace(line, @"\s+", "");
                // Commas become dots, so a decimal written as "0,35" parses as 0.35 with the
                // invariant culture; commas in any other value change as well.
                line = line.Replace(',', '.');

                if (line.Length > 0 && line[0] != '#')
                {
                    // Only the parts before the first and second '=' are used. A line without '='
                    // has no values[1], and its IndexOutOfRangeException is caught below.
                    string[] values = line.Split('=');
                    object _object = GetObjectByStringName(values[0]);

                    // The looked-up value here only signals a known field with a non-null value;
                    // SetValue ignores the target object for static fields.
                    if (_object != null)
                    {
                        try
                        {
                            Type type = GetObjectTypeByStringName(values[0]);

                            // Rectangle values are cut out between the X:, Y:, Width:, Height: and
                            // closing-brace markers after whitespace removal, so
                            // "{X:1Y:2Width:3Height:4}" gives 1, 2, 3 and 4. A part that does not
                            // parse becomes 0.
                            if (type.Name == "Rectangle")
                            {
                                int indexX = values[1].IndexOf("X:") + 2;
                                int indexXend = values[1].IndexOf("Y:");
                                string X = values[1].Substring(indexX, indexXend - indexX);
                                int indexY = values[1].IndexOf("Y:") + 2;
                                int indexYend = values[1].IndexOf("Width:");
                                string Y = values[1].Substring(indexY, indexYend - indexY);
                                int indexW = values[1].IndexOf("Width:") + 6;
                                int indexWend = values[1].IndexOf("Height:");
                                string W = values[1].Substring(indexW, indexWend - indexW);
                                int indexH = values[1].IndexOf("Height:") + 7;
                                int indexHend = values[1].IndexOf("}");
                                string H = values[1].Substring(indexH, indexHend - indexH);

                                int xx = 0;
                                Int32.TryParse(X, NumberStyles.Any, CultureInfo.InvariantCulture, out xx);

                                int xy = 0;
                                Int32.TryParse(Y, NumberStyles.Any, CultureInfo.InvariantCulture, out xy);

                                int wi = 0;
                                Int32.TryParse(W, NumberStyles.Any, CultureInfo.InvariantCulture, out wi);

                                int he = 0;
                                Int32.TryParse(H, NumberStyles.Any, CultureInfo.InvariantCulture, out he);

                                Rectangle r = new Rectangle(xx, xy, wi, he);
                                typeof(GameOptions).GetField(values[0], BindingFlags.Static | BindingFlags.Public).SetValue(_object, r);
                            }
                            else if (type.Name == "Color")
                            {
                                // Colour values are read the same way from R:, G:, B: and an
                                // optional A:, so "{R:255G:128B:0A:255}" gives 255, 128, 0 and
                                // 255.
                                int indexR = values[1].IndexOf("R:") + 2;
                                int indexRend = values[1].IndexOf("G:");
                                string R = values[1].Substring(indexR, indexRend - indexR);
                                int indexG = values[1].IndexOf("G:") + 2;
                                int indexGend = values[1].IndexOf("B:");
                                string G = values[1].Substring(indexG, indexGend - indexG);
                                string B = "";
                                // When there is no A: part, alpha stays "0", so the loaded colour
                                // has an alpha byte of 0.
                                string A = "0";
                                if (values[1].Contains("A:"))
                                {
                                    int indexB = values[1].IndexOf("B:") + 2;
                                    int indexBend = values[1].IndexOf("A:");
                                    B = values[1].Substring(indexB, indexBend - indexB);
                                    int indexA = values[1].IndexOf("A:") + 2;
                                    int indexAend = values[1].IndexOf("}");
                                    A = values[1].Substring(indexA, indexAend - indexA);
                                }
                                else
                                {
                                    int indexB = values[1].IndexOf("B:") + 2;
                                    int indexBend = values[1].IndexOf("}");
                                    B = values[1].Substring(indexB, indexBend - indexB);
                                }

                                // Each channel is parsed as a byte, so a number outside 0 to 255,
                                // or text that does not parse, becomes 0.
                                byte xx = 0;
                                Byte.TryParse(R, NumberStyles.Any, CultureInfo.InvariantCulture, out xx);

                                byte xy = 0;
                                Byte.TryParse(G, NumberStyles.Any, CultureInfo.InvariantCulture, out xy);

                                byte xb = 0;
                                Byte.TryParse(B, NumberStyles.Any, CultureInfo.InvariantCulture, out xb);

                                byte xa = 0;
                                Byte.TryParse(A, NumberStyles.Any, CultureInfo.InvariantCulture, out xa);

                                var c = new Color(xx, xy, xb, xa);
                                typeof(GameOptions).GetField(values[0], BindingFlags.Static | BindingFlags.Public).SetValue(_object, c);
                            }
                            else
                            {
                                // Other types go through Convert.ChangeType with the invariant
                                // culture, which covers the int, float, bool and string fields;
                                // "True" and "False" become bools.
                                typeof(GameOptions).GetField(values[0], BindingFlags.Static | BindingFlags.Public).SetValue(_object, Convert.ChangeType(values[1], type, CultureInfo.InvariantCulture));
                            }
                        }
                        catch (FormatException)
                        {

                        }
                        catch (OverflowException)
                        {

                        }
                        catch (IndexOutOfRangeException)
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records each public static field's name, current value and declared type in the two
        /// dictionaries. New dictionaries are made on each call, so repeated loads do not hit
        /// duplicate keys.
        /// </summary>
        private static void BuildPropertyDictionary()
        {
            GameOptions.propertyNameDictionary = new Dictionary<string, object>();
            GameOptions.propertyTypeDictionary = new Dictionary<string, Type>();
            FieldInfo[] props = typeof(GameOptions).GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var field in props)
            {
                GameOptions.propertyNameDictionary.Add(field.Name, field.GetValue(typeof(GameOptions)));
                GameOptions.propertyTypeDictionary.Add(field.Name, field.FieldType);
            }
        }

        /// <summary>
        /// Returns the recorded field value for a name, or null for an unknown name; a field whose
        /// recorded value is null looks the same as an unknown one.
        /// </summary>
        private static object GetObjectByStringName(string _name)
        {
            if (GameOptions.propertyNameDictionary.ContainsKey(_name))
                return GameOptions.propertyNameDictionary[_name];
            else
                return null;
        }
        /// <summary>
        /// Returns the recorded field type, or null for an unknown name. LoadSettingsFromFile calls
        /// it only after GetObjectByStringName has found the name.
        /// </summary>
        private static Type GetObjectTypeByStringName(string _name)
        {
            if (GameOptions.propertyTypeDictionary.ContainsKey(_name))
                return GameOptions.propertyTypeDictionary[_name];
            else
                return null;
        }
        /// <summary>
        /// True only once LoadSettingsFromFile has run, not after an Initialize that wrote the
        /// field values out instead.
        /// </summary>
        public static bool isLoaded()
        {
            return GameOptions.settingsLoaded;
        }
        /// <summary>
        /// Returns the folder chosen by Initialize, or null before it runs.
        /// </summary>
        public static string GetAppDataDirectory()
        {
            return applicationDataDirectory;
        }
        /// <summary>
        /// Builds Saves/SaveN/Ships/raceName under the data folder, so slot 2 gives
        /// .../Saves/Save2/Ships/raceName; it does not create the folder.
        /// </summary>
        public static string GetShipSaveFilePath(string raceName, int saveDir)
        {
            string text = Path.Combine(applicationDataDirectory, "Saves/Save" + saveDir + "/Ships/");
            text = Path.Combine(text, raceName);
            return text;
        }
        /// <summary>
        /// Same path as GetShipSaveFilePath with a Deleted subfolder added; nothing is created on
        /// disk.
        /// </summary>
        public static string GetDeletedShipSaveFilePath(string raceName, int saveDir)
        {
            string text = Path.Combine(applicationDataDirectory, "Saves/Save" + saveDir + "/Ships/");
            text = Path.Combine(text, raceName);
            text = Path.Combine(text, "Deleted");
            return text;
        }
    }
}
