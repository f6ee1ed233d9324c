/*
 * Holds the game's global state in static fields (cameras, fonts, animation timers, turn flags,
 * queued diplomacy and victory results) together with the helpers that use it. UpdateTime runs
 * each frame to derive the pulsing values. Initialize, once Content is set, loads the fonts that
 * Font picks by scaled size for DrawText, MeasureString and DrawTextInBox. The model drawers share
 * lensFlarelightpos, so the order of draws changes the lighting. HexList and RecursiveHexList
 * compute hex-grid neighbourhoods and weapon arcs. SwitchToFleetCombat sets aside popups that
 * CloseFleetCombat restores, and EndTurnThread starts Level.EndTurn only after
 * EndTurnThreadCleanupAndUI has set endingTurnCleanedUp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Predestination.X2Model;

namespace Predestination {
    public static class Shared {
        /// <summary>
        /// Content tracker through which Initialize loads the building shader and every font. It
        /// must be assigned before Initialize runs, since each load goes through it.
        /// </summary>
        public static ContentTracker.ContentTracker Content;
        /// <summary>
        /// Graphics device used to clear the depth buffer in DrawBuilding and to switch render
        /// targets in DrawBuilding2D. It is also read to learn whether a stencil test is active
        /// before a blend state is chosen.
        /// </summary>
        public static GraphicsDevice Device;
        public static bool regenerating;
        /// <summary>
        /// Worker thread for Level.EndTurn. Initialize creates it without starting it, so the
        /// IsAlive checks have a thread to query before the first turn ends. EndTurnThread replaces
        /// it with a fresh thread each turn.
        /// </summary>
        public static System.Threading.Thread endTurnThread;
        public static Matrix backgroundTilt;

        public static Color tint;
        public static Color galaxyColour;

        public static string generationPhase;
        public static int generationProgress;

        /// <summary>
        /// Alignment mode for DrawText and DrawTextInBox. xAxis centres horizontally on the given
        /// point, yAxis centres vertically, bothAxes does both, and none treats the point as the
        /// top-left corner.
        /// </summary>
        public enum CentreAxis { xAxis, yAxis, bothAxes, none };

        public static Camera cameraShipyard;
        public static Camera cameraGalaxy;
        /// <summary>
        /// cameraPlanet is reset by SwitchToPlanetScreen to a fixed pose with a near depth of 1000.
        /// SwitchToGalaxyScreen sets its near depth back to 1.
        /// </summary>
        public static Camera cameraPlanet;
        public static Camera cameraFleet;

        public static TextureCube skybox;

        /// <summary>
        /// Light source position shared by the building drawers. DrawBuildingNew and DrawBuilding
        /// negate and normalise it into a light direction, while DrawBuildingNew (for models away
        /// from the origin) and DrawBuilding2D overwrite it. A building drawn after one of those
        /// writers is lit from wherever the writer left it.
        /// </summary>
        public static Vector3 lensFlarelightpos;
        public static Vector3 lensFlarecolour;

        /// <summary>
        /// Game time stored by the last UpdateTime call; DrawShield reads it to drive the shield
        /// animation frame.
        /// </summary>
        public static GameTime time;
        /// <summary>
        /// Factor that Font multiplies each requested size by before choosing a font. DrawText also
        /// compares it with 0.75 when deciding on the wider outline.
        /// </summary>
        public static float uiScale;
        /// <summary>
        /// Shared random source used by the parameterless RandomEnum and by AutoResolveFleetCombat
        /// to pick targets; it must be assigned before either runs.
        /// </summary>
        public static Random random;
        public static int frame;
        /// <summary>
        /// Set true by each screen switch, by OpenShipyard and by CloseFleetCombat, recording that
        /// a menu action took place.
        /// </summary>
        public static bool interactedWithMenu;

        public static bool paused;

        public static string seed;

        /// <summary>
        /// EndTurnThread sets endingTurn and clears endingTurnCleanedUp before starting the worker.
        /// EndTurnThreadCleanupAndUI sets endingTurnCleanedUp once its UI work is done.
        /// CloseFleetCombat skips mission evaluation while executingEndTurnMethod is true.
        /// </summary>
        public static bool endingTurn;
        public static bool endingTurnCleanedUp;
        public static bool executingEndTurnMethod;

        public static float xturn = 0;
        public static float yturn = 0;
        public static float zturn = 0;

        public static int lastCompatibleSaveVersion = 1200;
        public static int lastCompatibleSettingsVersion = 1203;

        /// <summary>
        /// Recomputed by UpdateTime from total game time. bounce swings between -1 and 1. pulse and
        /// slowPulse are triangle waves from 0 to 1 with periods of 1.8 s and 18 s. cycle is an 18
        /// s sawtooth from 0 to 1.
        /// </summary>
        public static float bounce;
        public static float pulse;
        public static float cycle;
        public static float slowPulse;

        /// <summary>
        /// Pulsing highlight colours, rebuilt on every UpdateTime from pulse. Initialize sets blue
        /// and red fully transparent, so they draw as nothing before the first update.
        /// </summary>
        public static Color blue;
        public static Color red;
        public static Color purple;
        public static Color orange;
        public static Color yellow;

        /// <summary>
        /// animTime is total milliseconds divided by 20. animMult is a per-frame speed factor
        /// between 1 and 4, measured against a 15 ms step. deltaTime is the frame length in
        /// seconds. lasttime holds the total milliseconds at the previous UpdateTime, which
        /// animMult is measured from.
        /// </summary>
        public static int animTime;
        public static float animMult;
        public static float deltaTime;
        private static double lasttime;

        /// <summary>
        /// Building shader loaded by Initialize. DrawBuildingNew installs it on every mesh part of
        /// the model it draws, and DrawBuildingPreview recognises those models by finding this
        /// effect on their first mesh.
        /// </summary>
        public static Effect buildingEffect;
        public static bool GameInitialised;

        /// <summary>
        /// Regular text fonts indexed by point size, loaded by Initialize from the UI theme's Text
        /// folder; Font chooses among them by scaled size.
        /// </summary>
        public static SpriteFont font03, font04, font05, font06, font07, font08, font09, font10, font11, font12, font13, font14,
            font15, font16, font17, font18, font19, font20, font21, font22, font23, font24, font25;
        /// <summary>
        /// Bold counterparts of the text fonts, loaded from the same folder under names ending in
        /// "b".
        /// </summary>
        public static SpriteFont font03b, font04b, font05b, font06b, font07b, font08b, font09b, font10b, font11b, font12b, font13b, font14b,
            font15b, font16b, font17b, font18b, font19b, font20b, font21b, font22b, font23b, font24b, font25b;
        /// <summary>
        /// Square-style fonts from the theme's Square folder, chosen by Font when its square
        /// argument is true.
        /// </summary>
        public static SpriteFont fontSquare03, fontSquare04, fontSquare05, fontSquare06, fontSquare07, fontSquare08, fontSquare09, fontSquare10,
            fontSquare11, fontSquare12, fontSquare13, fontSquare14, fontSquare15, fontSquare16, fontSquare17, fontSquare18, fontSquare19,
            fontSquare20, fontSquare21, fontSquare22, fontSquare23, fontSquare24, fontSquare25;
        /// <summary>
        /// Bold square fonts, loaded under names ending in "b".
        /// </summary>
        public static SpriteFont fontSquare03b, fontSquare04b, fontSquare05b, fontSquare06b, fontSquare07b, fontSquare08b, fontSquare09b, fontSquare10b,
            fontSquare11b, fontSquare12b, fontSquare13b, fontSquare14b, fontSquare15b, fontSquare16b, fontSquare17b, fontSquare18b, fontSquare19b,
            fontSquare20b, fontSquare21b, fontSquare22b, fontSquare23b, fontSquare24b, fontSquare25b;

        /// <summary>
        /// Copies of the planet screen's camera height and zoom flags, captured in EndTurnThread
        /// just before the worker thread starts.
        /// </summary>
        private static float bufferCameraHeight;
        private static bool zoomingBuffer;
        private static bool zoominginBuffer;
        private static bool zoomingoutBuffer;
        private static bool zoomedoutBuffer;
        private static bool zoomedinBuffer;

        /// <summary>
        /// Diplomacy events waiting to be shown. DispatchRevenants adds to it, and each
        /// EndTurnThreadCleanupAndUI call opens and removes at most its first entry.
        /// </summary>
        public static List<Diplomacy.Event> diplomacyEventQueue;
        /// <summary>
        /// Victory or defeat recorded by TestForVictory. VictoryCleanup shows it and resets it to
        /// None.
        /// </summary>
        public static VictoryScreen.VictoryCondition victoryConditionMet;
        /// <summary>
        /// The popup queue that SwitchToFleetCombat sets aside while combat runs with an empty
        /// queue. CloseFleetCombat puts it back when it holds any popups.
        /// </summary>
        public static List<MainUI.PopupInfo> savedPopupQueue;
        /// <summary>
        /// Result window created by AutoResolveFleetCombat when the local player's race took part.
        /// </summary>
        public static FleetCombatVictoryWindow victoryWindow;

        /// <summary>
        /// Called once per frame with that frame's GameTime. Every animation value and pulsing
        /// colour is derived from total elapsed milliseconds, so the waves depend on time rather
        /// than on frame count.
        /// </summary>
        public static void UpdateTime(GameTime gameTime) {
            time = gameTime;
            // One tick per 20 ms: after 10,000 ms of game time animTime is 500.
            animTime = (int)(time.TotalGameTime.TotalMilliseconds * 0.05f);

            // Milliseconds since the previous call, divided by 15, give the number of 15 ms steps
            // that passed; the result is then clamped to 1–4. A 33 ms frame gives 2.2, and a 5 ms
            // frame gives 0.33, which is raised to 1. On the first call lasttime is 0, so the
            // whole running time counts and the value is cut to 4.
            animMult = (float)((time.TotalGameTime.TotalMilliseconds - lasttime) / 15.0f);
            deltaTime = (float)time.ElapsedGameTime.TotalSeconds;
            animMult = Math.Min(animMult, 4);
            animMult = Math.Max(animMult, 1);
            // Stored after animMult is computed, so the next call measures from this frame.
            lasttime = time.TotalGameTime.TotalMilliseconds;
            // Local that shadows the field cycle and counts one unit per 30 ms. The field itself
            // is written through the Shared prefix further down.
            double cycle = (time.TotalGameTime.TotalMilliseconds / 30.0);
            // A cosine of 0.01 per unit repeats every 2π/0.01 ≈ 628 units, about 18.8 s.
            bounce = (float)Math.Cos(cycle * 0.01f);
            // Triangle wave over 60 units (1.8 s). It is 1 when cycle mod 60 is 0, falls to 0 at
            // 30 and rises back to 1 at 60.
            pulse = (float)Math.Abs((cycle % 60) - 30) / 30;
            // Same triangle shape over 600 units, or 18 s.
            slowPulse = (float)Math.Abs((cycle % 600) - 300) / 300;
            // Sawtooth that rises from 0 to just below 1 over 18 s, then restarts.
            Shared.cycle = (float)((cycle % 600) / 600);
            float pulse2 = (float)Math.Abs((cycle % 150) - 75) / 75;

            // Each colour scales with pulse, and its alpha runs from 0.4 at pulse 0 to 1.0 at
            // pulse 1. Blue keeps its blue channel at 1 and only lightens; the others fade toward
            // black. At pulse 0.5, red is (0.5, 0.125, 0.125) with alpha 0.7.
            blue = new Color((0.25f + 0.25f * pulse), (0.25f + 0.25f * pulse), (1), 0.6f * pulse + 0.4f);
            red = new Color((1 * pulse), (0.25f * pulse), (0.25f * pulse), 0.6f * pulse + 0.4f);
            purple = new Color((1 * pulse), (0.25f * pulse), (1 * pulse), 0.6f * pulse + 0.4f);
            orange = new Color((1 * pulse), (0.65f * pulse), (0.15f * pulse), 0.6f * pulse + 0.4f);
            yellow = new Color((1 * pulse), (1 * pulse), (0.05f * pulse), 0.6f * pulse + 0.4f);
        }

        /// <summary>
        /// Forces a garbage collection. With compactLOH, the large object heap is set to compact
        /// once, then a forced, blocking collection of every generation applies that compaction.
        /// Otherwise a default collection runs. UnloadShipModels calls this with both flags after
        /// releasing ship textures.
        /// </summary>
        internal static void MemoryCleanup(bool waitForPendingFinalisers = true, bool compactLOH = true) {
            if (compactLOH)
            {
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);
            }
            else
            {
                GC.Collect();
            }
            if (waitForPendingFinalisers) {
                // Blocks until the finalizers queued by the collection have run, so the memory
                // they hold can be reclaimed by a later collection.
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with '-', one for one, so the
        /// output keeps the input's length. On Windows, "a/b:c" becomes "a-b-c". A null input
        /// throws when converted to a character array.
        /// </summary>
        public static string MakeSafeFileName(string input) {
            List<char> invalid = new List<char>(Path.GetInvalidFileNameChars());
            char[] inputChars = input.ToCharArray();
            string output = "";
            for (int i = 0; i < inputChars.Length; i++) {
                if (invalid.Contains(inputChars[i])) {
                    output += "-";
                }
                else {
                    output += inputChars[i].ToString();
                }
            }
            return output;
        }

        /// <summary>
        /// Loads shared resources and resets state. Content must be assigned and GameOptions.UIName
        /// chosen first, since every font path is built from that UI name.
        /// </summary>
        public static void Initialize() {
            diplomacyEventQueue = new List<Diplomacy.Event>();
            GameInitialised = false;

            // Transparent until UpdateTime first runs and replaces them with pulsing values.
            blue = new Color(0, 0, 0, 0);
            red = new Color(0, 0, 0, 0);

            buildingEffect = Content.Load<Effect>(@"Shaders\BuildingModels");

            string path = "";

            // Each regular text font comes from UIimages\<UI name>\Fonts\Text\fontNN, where NN is
            // the point size from 03 to 25.
            path = "font03";
            font03 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font04";
            font04 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font05";
            font05 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font06";
            font06 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font07";
            font07 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font08";
            font08 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font09";
            font09 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font10";
            font10 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font11";
            font11 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font12";
            font12 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font13";
            font13 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font14";
            font14 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font15";
            font15 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font16";
            font16 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font17";
            font17 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font18";
            font18 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font19";
            font19 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font20";
            font20 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font21";
            font21 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font22";
            font22 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font23";
            font23 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font24";
            font24 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font25";
            font25 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);

            // Bold text fonts come from the same folder, each name ending in "b".
            path = "font03b";
            font03b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font04b";
            font04b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font05b";
            font05b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font06b";
            font06b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font07b";
            font07b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font08b";
            font08b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font09b";
            font09b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font10b";
            font10b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font11b";
            font11b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font12b";
            font12b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font13b";
            font13b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font14b";
            font14b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font15b";
            font15b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font16b";
            font16b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font17b";
            font17b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font18b";
            font18b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font19b";
            font19b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font20b";
            font20b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font21b";
            font21b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font22b";
            font22b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font23b";
            font23b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font24b";
            font24b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);
            path = "font25b";
            font25b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Text\" + path);

            string path2 = "";

            // Square fonts reuse the fontNN file names, but from the Fonts\Square folder of the
            // same theme.
            path2 = "font03";
            fontSquare03 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font04";
            fontSquare04 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font05";
            fontSquare05 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font06";
            fontSquare06 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font07";
            fontSquare07 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font08";
            fontSquare08 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font09";
            fontSquare09 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font10";
            fontSquare10 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font11";
            fontSquare11 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font12";
            fontSquare12 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font13";
            fontSquare13 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font14";
            fontSquare14 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font15";
            fontSquare15 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font16";
            fontSquare16 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font17";
            fontSquare17 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font18";
            fontSquare18 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font19";
            fontSquare19 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font20";
            fontSquare20 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font21";
            fontSquare21 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font22";
            fontSquare22 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font23";
            fontSquare23 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font24";
            fontSquare24 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font25";
            fontSquare25 = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);

            // Bold square fonts, again with the "b" suffix.
            path2 = "font03b";
            fontSquare03b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font04b";
            fontSquare04b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font05b";
            fontSquare05b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font06b";
            fontSquare06b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font07b";
            fontSquare07b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font08b";
            fontSquare08b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font09b";
            fontSquare09b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font10b";
            fontSquare10b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font11b";
            fontSquare11b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font12b";
            fontSquare12b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font13b";
            fontSquare13b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font14b";
            fontSquare14b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font15b";
            fontSquare15b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font16b";
            fontSquare16b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font17b";
            fontSquare17b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font18b";
            fontSquare18b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font19b";
            fontSquare19b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font20b";
            fontSquare20b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font21b";
            fontSquare21b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font22b";
            fontSquare22b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font23b";
            fontSquare23b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font24b";
            fontSquare24b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);
            path2 = "font25b";
            fontSquare25b = Content.Load<SpriteFont>(@"UIimages\" + GameOptions.UIName + @"\Fonts\Square\" + path2);

            // Prepared but not started. Until EndTurnThread builds and starts its own thread, the
            // IsAlive checks query this one, which reports false.
            endTurnThread = new System.Threading.Thread(Level.EndTurn);
            endTurnThread.IsBackground = false;
            endTurnThread.Name = "EndTurnThread";
        }

        /// <summary>
        /// Uses the vector's length, the straight-line distance from the star.
        /// </summary>
        public static float StarLightIntensity(Vector3 planetLocFromStar) {
            return StarLightIntensity(planetLocFromStar.Length());
        }

        /// <summary>
        /// Light falls off with the square root of distance: 2 − √(2d)/18, clamped to 0.12–1.2. At
        /// d = 162, √324 = 18 gives 1.0. Every d up to about 103.7 reaches the 1.2 cap, and from
        /// about 572.6 onward the result stays at the 0.12 floor.
        /// </summary>
        public static float StarLightIntensity(float starDist) {
            starDist *= 2.0f;
            starDist = (float)Math.Sqrt(starDist);
            starDist = 2.0f - starDist / 18.0f;
            if (starDist < 0.12f)
            {
                starDist = 0.12f;
            }
            if (starDist > 1.2f)
            {
                starDist = 1.20f;
            }
            return starDist;
        }

        /// <summary>
        /// The shorter DrawText overloads fill in defaults and forward down the chain: not bold,
        /// CentreAxis.none, no border and no rotation, with scale 1 added at the last step.
        /// </summary>
        public static void DrawText(float fontSize, bool bold, string text, Vector2 position, Color color) {
            DrawText(fontSize, bold, text, position, color, CentreAxis.none, false);
        }

        public static void DrawText(float fontSize, string text, Vector2 position, Color color) {
            DrawText(fontSize, false, text, position, color, CentreAxis.none, false);
        }

        /// <summary>
        /// The point acts as the centre only along the axes that centreAxis names.
        /// </summary>
        public static void DrawText(float fontSize, string text, Vector2 centre, Color color, CentreAxis centreAxis) {
            DrawText(fontSize, false, text, centre, color, centreAxis, false);
        }

        public static void DrawText(float fontSize, bool bold, string text, Vector2 centre, Color color, CentreAxis centreAxis) {
            DrawText(fontSize, bold, text, centre, color, centreAxis, false);
        }

        public static void DrawText(float fontSize, bool bold, string text, Vector2 centre, Color color, CentreAxis centreAxis, bool border) {
            DrawText(fontSize, bold, text, centre, color, centreAxis, border, 0);
        }

        public static void DrawText(float fontSize, string text, Vector2 centre, Color color, CentreAxis centreAxis, bool border) {
            DrawText(fontSize, false, text, centre, color, centreAxis, border, 0);
        }

        public static void DrawText(float fontSize, bool bold, string text, Vector2 centre, Color color, CentreAxis centreAxis, bool border, float rotation) {
            DrawText(fontSize, bold, text, centre, color, centreAxis, border, rotation, 1.0f);
        }

        public static void DrawText(float fontSize, string text, Vector2 centre, Color color, CentreAxis centreAxis, bool border, float rotation) {
            DrawText(fontSize, false, text, centre, color, centreAxis, border, rotation, 1.0f);
        }

        /// <summary>
        /// Draws text split on '\n', each line below the last and each with a dark outline.
        /// textScale is reset to 1 here, so the font depends on fontSize alone and every line is
        /// drawn at that font's own size.
        /// </summary>
        public static void DrawText(float fontSize, bool bold, string text, Vector2 centre, Color color, CentreAxis centreAxis, bool border, float rotation, float textScale) {
            textScale = 1;
            float fontSizeToDraw = fontSize * textScale;

            // One font serves every line. Font applies uiScale, so a size of 12 at uiScale 0.8
            // asks for 9.6 and gets the size-10 font.
            SpriteFont font = Font(fontSizeToDraw, bold);

            // A null text draws nothing instead of throwing, because "" splits into a single empty
            // line.
            if (text == null)
            {
                text = "";
            }

            string[] texts = text.Split('\n');

            float totalHeight = 0;
            // Accumulates each line's measured height so that later lines sit below earlier ones.
            float heightSoFar = 0;
            for (int i = 0; i < texts.Length; i++) {
                Vector2 size = font.MeasureString(texts[i]);
                totalHeight += size.Y;
            }

            for (int i = 0; i < texts.Length; i++) {
                Vector2 newCentre = new Vector2(centre.X, centre.Y);
                Vector2 size = font.MeasureString(texts[i]);
                Vector2 correctionVector = new Vector2(0, 0);
                // Each line is shifted by half of its own width or height, not the block's. With
                // xAxis every line is centred on centre.X separately. With yAxis the first line is
                // centred on centre.Y and later lines hang below it.
                if (centreAxis == CentreAxis.xAxis || centreAxis == CentreAxis.bothAxes) {
                    correctionVector.X -= (size.X / 2);
                }
                if (centreAxis == CentreAxis.yAxis || centreAxis == CentreAxis.bothAxes) {
                    correctionVector.Y -= (size.Y / 2);
                }
                correctionVector.Y += heightSoFar;
                heightSoFar += size.Y;
                newCentre += correctionVector;

                // Truncates the position to whole pixels before drawing.
                newCentre = new Vector2((int)newCentre.X, (int)newCentre.Y);

                textScale = 1;

                // Outline colours are black with a quarter and an eighth of the text's alpha, so
                // fading text fades its outline too. At full alpha the inner ring is 0.25 and the
                // outer 0.125.
                Color borderColour = new Color(0, 0, 0, color.ToVector4().W / 4.0f);
                Color borderColour2 = new Color(0, 0, 0, color.ToVector4().W / 8.0f);
                Color innerColour = new Color(color.ToVector4());

                int borderSize = 1;
                int borderSize2 = 2;

                // Eight copies offset by one pixel in each direction form the inner outline.
                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize, borderSize), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize, 0), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize, -borderSize), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize, borderSize), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize, 0), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize, -borderSize), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(0,  borderSize), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(0, -borderSize), borderColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                // && binds tighter than ||. The two-pixel ring is therefore drawn for any size
                // above 12, or for smaller text when a border is requested and uiScale exceeds
                // 0.75. The size tested is the unscaled fontSize: size 10 with a border gets the
                // ring at uiScale 1 but not at uiScale 0.5.
                if (fontSizeToDraw > 12 || border && uiScale > 0.75f) {
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize2, 0), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize2, -borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize2, borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize2, 0), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize2, -borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(0, borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(0, -borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize2, borderSize), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(-borderSize2, borderSize), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize, borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);

                    SpriteBatchXNA.DrawString(font, texts[i], newCentre + new Vector2(borderSize, -borderSize2), borderColour2, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
                }

                // The text itself is submitted last, after the outline copies, so it lands on top
                // of them.
                SpriteBatchXNA.DrawString(font, texts[i], newCentre, innerColour, rotation, Vector2.Zero, textScale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Non-square font choice. DrawText and MeasureString both use it, so measured text and
        /// drawn text match.
        /// </summary>
        public static SpriteFont Font(float fontSize, bool bold) {
            return Font(fontSize, bold, false);
        }

        /// <summary>
        /// Scales the requested size by uiScale and returns the font for ceil(size), clamped to
        /// 4–25. Every threshold test is strictly greater and later tests overwrite earlier ones.
        /// So 10.0 gives font10, 10.5 gives font11, anything up to 4 gives font04 and anything over
        /// 24 gives font25. bold switches to the b variant at every step.
        /// </summary>
        public static SpriteFont Font(float fontSize, bool bold, bool square) {
            fontSize *= uiScale;

            // Starting choice for sizes of 4 or below. Square text replaces it with fontSquare04
            // just below.
            SpriteFont font = Shared.font04;

            if (square) {
                font = Shared.fontSquare04;
                if (bold) {
                    font = Shared.fontSquare04b;
                }

                if (fontSize > 4f)
                {
                    font = Shared.fontSquare05;
                    if (bold)
                    {
                        font = Shared.fontSquare05b;
                    }
                }
                if (fontSize > 5f)
                {
                    font = Shared.fontSquare06;
                    if (bold)
                    {
                        font = Shared.fontSquare06b;
                    }
                }
                if (fontSize > 6f)
                {
                    font = Shared.fontSquare07;
                    if (bold)
                    {
                        font = Shared.fontSquare07b;
                    }
                }
                if (fontSize > 7f) {
                    font = Shared.fontSquare08;
                    if (bold) {
                        font = Shared.fontSquare08b;
                    }
                }
                if (fontSize > 8f) {
                    font = Shared.fontSquare09;
                    if (bold) {
                        font = Shared.fontSquare09b;
                    }
                }
                if (fontSize > 9f) {
                    font = Shared.fontSquare10;
                    if (bold) {
                        font = Shared.fontSquare10b;
                    }
                }
                if (fontSize > 10) {
                    font = Shared.fontSquare11;
                    if (bold) {
                        font = Shared.fontSquare11b;
                    }
                }
                if (fontSize > 11) {
                    font = Shared.fontSquare12;
                    if (bold) {
                        font = Shared.fontSquare12b;
                    }
                }
                if (fontSize > 12) {
                    font = Shared.fontSquare13;
                    if (bold) {
                        font = Shared.fontSquare13b;
                    }
                }
                if (fontSize > 13) {
                    font = Shared.fontSquare14;
                    if (bold) {
                        font = Shared.fontSquare14b;
                    }
                }
                if (fontSize > 14) {
                    font = Shared.fontSquare15;
                    if (bold) {
                        font = Shared.fontSquare15b;
                    }
                }
                if (fontSize > 15) {
                    font = Shared.fontSquare16;
                    if (bold) {
                        font = Shared.fontSquare16b;
                    }
                }
                if (fontSize > 16) {
                    font = Shared.fontSquare17;
                    if (bold) {
                        font = Shared.fontSquare17b;
                    }
                }
                if (fontSize > 17) {
                    font = Shared.fontSquare18;
                    if (bold) {
                        font = Shared.fontSquare18b;
                    }
                }
                if (fontSize > 18) {
                    font = Shared.fontSquare19;
                    if (bold) {
                        font = Shared.fontSquare19b;
                    }
                }
                if (fontSize > 19) {
                    font = Shared.fontSquare20;
                    if (bold) {
                        font = Shared.fontSquare20b;
                    }
                }
                if (fontSize > 20) {
                    font = Shared.fontSquare21;
                    if (bold) {
                        font = Shared.fontSquare21b;
                    }
                }
                if (fontSize > 21) {
                    font = Shared.fontSquare22;
                    if (bold) {
                        font = Shared.fontSquare22b;
                    }
                }
                if (fontSize > 22) {
                    font = Shared.fontSquare23;
                    if (bold) {
                        font = Shared.fontSquare23b;
                    }
                }
                if (fontSize > 23) {
                    font = Shared.fontSquare24;
                    if (bold) {
                        font = Shared.fontSquare24b;
                    }
                }
                if (fontSize > 24) {
                    font = Shared.fontSquare25;
                    if (bold) {
                        font = Shared.fontSquare25b;
                    }
                }
            } else { 
                // font04 already holds the smallest regular font, so only its bold variant needs
                // setting here.
                if (bold) {
                    font = Shared.font04b;
                }
                if (fontSize > 4f) {
                    font = Shared.font05;
                    if (bold) {
                        font = Shared.font05b;
                    }
                }
                if (fontSize > 5f) {
                    font = Shared.font06;
                    if (bold) {
                        font = Shared.font06b;
                    }
                }
                if (fontSize > 6f) {
                    font = Shared.font07;
                    if (bold) {
                        font = Shared.font07b;
                    }
                }
                if (fontSize > 7f) {
                    font = Shared.font08;
                    if (bold) {
                        font = Shared.font08b;
                    }
                }
                if (fontSize > 8f) {
                    font = Shared.font09;
                    if (bold) {
                        font = Shared.font09b;
                    }
                }
                if (fontSize > 9f) {
                    font = Shared.font10;
                    if (bold) {
                        font = Shared.font10b;
                    }
                }
                if (fontSize > 10) {
                    font = Shared.font11;
                    if (bold) {
                        font = Shared.font11b;
                    }
                }
                if (fontSize > 11) {
                    font = Shared.font12;
                    if (bold) {
                        font = Shared.font12b;
                    }
                }
                if (fontSize > 12) {
                    font = Shared.font13;
                    if (bold) {
                        font = Shared.font13b;
                    }
                }
                if (fontSize > 13) {
                    font = Shared.font14;
                    if (bold) {
                        font = Shared.font14b;
                    }
                }
                if (fontSize > 14) {
                    font = Shared.font15;
                    if (bold) {
                        font = Shared.font15b;
                    }
                }
                if (fontSize > 15) {
                    font = Shared.font16;
                    if (bold) {
                        font = Shared.font16b;
                    }
                }
                if (fontSize > 16) {
                    font = Shared.font17;
                    if (bold) {
                        font = Shared.font17b;
                    }
                }
                if (fontSize > 17) {
                    font = Shared.font18;
                    if (bold) {
                        font = Shared.font18b;
                    }
                }
                if (fontSize > 18) {
                    font = Shared.font19;
                    if (bold) {
                        font = Shared.font19b;
                    }
                }
                if (fontSize > 19) {
                    font = Shared.font20;
                    if (bold) {
                        font = Shared.font20b;
                    }
                }
                if (fontSize > 20) {
                    font = Shared.font21;
                    if (bold) {
                        font = Shared.font21b;
                    }
                }
                if (fontSize > 21) {
                    font = Shared.font22;
                    if (bold) {
                        font = Shared.font22b;
                    }
                }
                if (fontSize > 22) {
                    font = Shared.font23;
                    if (bold) {
                        font = Shared.font23b;
                    }
                }
                if (fontSize > 23) {
                    font = Shared.font24;
                    if (bold) {
                        font = Shared.font24b;
                    }
                }
                if (fontSize > 24) {
                    font = Shared.font25;
                    if (bold) {
                        font = Shared.font25b;
                    }
                }
            }

            return font;
        }

        /// <summary>
        /// Returns where the ray meets the plane, or Vector3.Zero when Ray.Intersects reports no
        /// hit (a ray parallel to the plane or pointing away from it). A real hit at the origin
        /// therefore looks the same as a miss.
        /// </summary>
        public static Vector3 GetRayPlaneIntersectionPoint(Ray ray, Plane plane) {
            float? distance = ray.Intersects(plane);
            return distance.HasValue ? ray.Position + ray.Direction * distance.Value : Vector3.Zero;
        }

        /// <summary>
        /// Convenience overloads that forward to the full DrawTextInBox with scale 1, drawing
        /// enabled and the visibility checks on.
        /// </summary>
        internal static float DrawTextInBox(float fontSize, string p, Rectangle rectangle, Color color, CentreAxis centreAxis, bool border = false) {
            return DrawTextInBox(fontSize, false, p, rectangle, color, centreAxis, border, 1f, false, false);
        }

        internal static float DrawTextInBox(float fontSize, bool bold, string p, Rectangle rectangle, Color color, CentreAxis centreAxis, bool border = false) {
            return DrawTextInBox(fontSize, bold, p, rectangle, color, centreAxis, border, 1f, false, false);
        }

        /// <summary>
        /// Passes 1 for the scale whatever textScale holds. The full overload resets the scale to 1
        /// in any case.
        /// </summary>
        internal static float DrawTextInBox(float fontSize, string p, Rectangle rectangle, Color color, CentreAxis centreAxis, bool border, float textScale) {
            return DrawTextInBox(fontSize, false, p, rectangle, color, centreAxis, border, 1f, false, false);
        }

        /// <summary>
        /// The second argument, named centreText here, fills the bold slot of the full overload.
        /// </summary>
        internal static float DrawTextInBox(float fontSize, bool centreText, string p, Rectangle rectangle, Color color, CentreAxis centreAxis, bool border, float textScale = 1f) {
            return DrawTextInBox(fontSize, centreText, p, rectangle, color, centreAxis, border, textScale, false, false);
        }

        /// <summary>
        /// Word-wraps text into the rectangle and returns the height of the laid-out lines: line
        /// count × line pitch. The height is returned even when dontActuallyDraw is set, so callers
        /// can use this to measure. Lines that do not fit vertically are dropped.
        /// </summary>
        internal static float DrawTextInBox(float fontSize, bool bold, string p, Rectangle rectangle, Color color, CentreAxis centreAxis, bool border, float textScale, bool dontActuallyDraw, bool dontskip = false) {
            textScale = 1;
            // Unless dontskip is set, 0 is returned for a zero-width box, null or empty text, or a
            // box lying wholly off screen. With dontskip set these checks are skipped, so p must
            // not be null.
            if (!dontskip)
            {
                if (!(rectangle.Width != 0 && p != null) || p.Length == 0)
                    return 0;
                if (!(rectangle.Top <= GameOptions.screenHeight && rectangle.Bottom >= 0 && rectangle.Left <= GameOptions.screenWidth) || rectangle.Right < 0)
                    return 0;
            }
            Vector2 pos = new Vector2(rectangle.X, rectangle.Y);
            // Line pitch is the height of a fixed sample string times 0.85, so lines sit slightly
            // closer than the font's full glyph box.
            float fontHeight = (Shared.MeasureString(fontSize, bold, "XMQWER").Y) * textScale * 0.85f;
            List<string> toDraw = new List<string>();

            // Turns the two-character sequence backslash-n into a real newline.
            p = p.Replace("\\n", "\n");

            // Only spaces split words, so a newline inside a word stays in that word. Only a word
            // that is exactly "\n", with spaces on both sides, forces a line break in the loop.
            string[] words = p.Split(' ');
            float currWidth = 0;
            string currentString = "";
            bool overflow = false;
            for (int i = 0; i < words.Length; i++) {
                // Width of the word with its leading space plus 2 px of padding; every fit test
                // uses this.
                float wordWidth = Shared.MeasureString(fontSize, bold, " " + words[i]).X * textScale + 2;
                if (words[i] == "\n") {
                    toDraw.Add(currentString);
                    currentString = "";
                    currWidth = 0;
                }
                else if (currWidth + wordWidth < rectangle.Width) {
                    // The first word on a line gets no leading space, and empty words from
                    // repeated spaces are skipped.
                    if (currentString.Length == 0)
                    {
                        currentString += words[i];
                    }
                    else
                    {
                        if (i == 0)
                        {
                            currentString += words[i];
                        }
                        else if (words[i].Length > 0)
                        {
                            currentString += " " + words[i];
                        }
                    }
                    currWidth += wordWidth;
                }
                else {
                    // The word does not fit, so the current line is closed. If the count of lines
                    // plus this one would exceed the box height, layout stops and the pending line
                    // is discarded. With height 40 and pitch 17, the first two breaks pass (17 and
                    // 34) and the third gives 51 and ends the loop, leaving two lines.
                    if (((double)toDraw.Count + 1.0) * (double)fontHeight > (double)rectangle.Height) {
                        overflow = true;
                        // Jumps the loop index past the end to leave the loop.
                        i = words.Length + 1;
                    }
                    if (!overflow) {
                        // Stops an empty first line from being added when the very first word is
                        // already too wide. That word then starts a line on its own and may
                        // overrun the box width.
                        if (currentString.Length == 0 && toDraw.Count == 0)
                        {
                        }
                        else {
                            toDraw.Add(currentString);
                        }
                        currentString = words[i];
                        currWidth = wordWidth;
                    }
                }
            }
            // The last unfinished line is split on embedded newlines, and each non-empty piece
            // becomes a line of its own. Earlier lines keep any embedded newline, which DrawText
            // splits when it draws them.
            if (currentString.Length > 0 && !overflow)
            {
                string[] strings = currentString.Split('\n');
                foreach (string s in strings)
                    if (s.Length > 0) toDraw.Add(s);
            }
            for (int i = 0; i < toDraw.Count; i++) {
                Vector2 vector2;
                Vector2 textSize = Shared.MeasureString(fontSize, bold, toDraw[i]);
                // bothAxes spreads lines symmetrically about the box centre. With 3 lines and
                // pitch 20 the offsets are 20, 0 and −20, placing the lines at centre.Y − 20,
                // centre.Y and centre.Y + 20. DrawText then centres each line on its point.
                if (centreAxis == CentreAxis.bothAxes) {
                    Vector2 vector2_1 = new Vector2(0, ((toDraw.Count - 1)/ 2.0f - i) * fontHeight);
                    vector2 = new Vector2(rectangle.Center.X, rectangle.Center.Y);
                    vector2 -= vector2_1;
                }
                else if (centreAxis == CentreAxis.xAxis) {
                    // xAxis stacks lines down from the top edge, at the horizontal centre.
                    Vector2 vector2_1 = new Vector2(0, -i * fontHeight);
                    vector2 = new Vector2(rectangle.Center.X, rectangle.Y);
                    vector2 -= vector2_1;
                }
                else if (centreAxis == CentreAxis.yAxis) {
                    // Same spread as bothAxes, but an even line count moves every line down by
                    // half a pitch. With 2 lines and pitch 20, they sit at centre.Y and centre.Y +
                    // 20.
                    Vector2 vector2_1 = new Vector2(0, ((toDraw.Count - 1) / 2.0f - i) * fontHeight);
                    if (toDraw.Count % 2 == 0)
                    {
                        vector2_1.Y -= (fontHeight * 0.5f);
                    }
                    vector2 = new Vector2(rectangle.X, rectangle.Center.Y);
                    vector2 -= vector2_1;
                }
                else {
                    // none stacks lines from the rectangle's top-left corner.
                    vector2 = new Vector2(rectangle.X, rectangle.Y + fontHeight * i);
                }
                if (!dontActuallyDraw) {
                    // centreAxis is passed on, so DrawText applies its own per-line centring
                    // around each computed point.
                    Shared.DrawText(fontSize, bold, toDraw[i], vector2, color, centreAxis, border, 0, textScale);
                }
            }
            return (toDraw.Count * fontHeight);
        }

        /// <summary>
        /// Top-left aligned, with no outline.
        /// </summary>
        internal static float DrawTextInBox(float fontSize, string text, Rectangle bounds, Color textMousedOverColour2) {
            return DrawTextInBox(fontSize, false, text, bounds, textMousedOverColour2, Shared.CentreAxis.none, false);
        }

        internal static float DrawTextInBox(float fontSize, bool fontBold, string text, Rectangle bounds, Color textMousedOverColour2) {
            return DrawTextInBox(fontSize, fontBold, text, bounds, textMousedOverColour2, Shared.CentreAxis.none, false);
        }

        /// <summary>
        /// Draws a shield model through its own effect, setting parameters by name, so the model's
        /// effects must define frame, View, pulse, Projection, World and Colour. Rotations are in
        /// degrees with an extra 180° about Y, and the scale is enlarged by 2.4.
        /// </summary>
        public static void DrawShield(Camera camera, Model model, Vector3 scale, Vector3 offset, float alpha, Vector3 modelPosition, Vector3 modelRotate, Color emissiveColour, int i) {
            Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(modelRotate.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(modelRotate.Y + 180)) * Matrix.CreateRotationZ(MathHelper.ToRadians(modelRotate.Z));

            Matrix modelMatrix = rotationMatrix * Matrix.CreateScale(scale * 2.4f) * Matrix.CreateTranslation(modelPosition);

            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes) {
                foreach (Effect effect in mesh.Effects) {
                    // The frame counter advances every 32 ms. Adding i × 12345 gives each shield
                    // index its own animation phase.
                    effect.Parameters["frame"].SetValue((int)(time.TotalGameTime.TotalMilliseconds / 32.0) + i * 12345);
                    effect.Parameters["View"].SetValue(camera.viewMatrix);
                    effect.Parameters["pulse"].SetValue(pulse);
                    effect.Parameters["Projection"].SetValue(camera.projection);
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * modelMatrix);

                    // The emissive colour's RGB combined with the alpha argument forms the
                    // shader's Colour.
                    Vector3 emiss = emissiveColour.ToVector3();
                    effect.Parameters["Colour"].SetValue(new Vector4(emiss.X, emiss.Y, emiss.Z, alpha));
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Measures with the same font DrawText would use, after StripSpecial has run; null counts
        /// as empty.
        /// </summary>
        public static Vector2 MeasureString(float fontSize, bool bold, string str) {
            if (str == null) {
                str = "";
            }
            str = Shared.StripSpecial(str);
            Vector2 vector2 = Shared.Font(fontSize, bold).MeasureString(str);
            return vector2;
        }

        /// <summary>
        /// Keeps letters, digits and punctuation. Separators and other whitespace, including '\n'
        /// and tabs, become a space. Everything else, such as symbols and control characters, is
        /// dropped. "a+b\nc" becomes "ab c", so a multi-line string measures as one line.
        /// </summary>
        private static string StripSpecial(string str) {
            string textfinal = "";
            char[] chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; i++) {
                if (char.IsLetterOrDigit(chars[i])) {
                    textfinal += chars[i].ToString();
                }
                else if (char.IsPunctuation(chars[i])) {
                    textfinal += chars[i].ToString();
                    continue;
                }
                else if (char.IsSeparator(chars[i])) {
                    textfinal += " ";
                    continue;
                }
                else if (char.IsWhiteSpace(chars[i])) {
                    textfinal += " ";
                }
            }
            str = textfinal;
            return textfinal;
        }

        /// <summary>
        /// Non-bold measurement.
        /// </summary>
        public static Vector2 MeasureString(float fontSize, string str) {
            Vector2 vector2 = Shared.MeasureString(fontSize, false, str);
            return vector2;
        }

        /// <summary>
        /// Full circle around startSquare with horizontal wrapping on. The arc overloads without a
        /// wrap argument turn wrapping off; all of these start at depth 0.
        /// </summary>
        public static List<int> RecursiveHexList(int startSquare, int numGridsx, int numGridsy, int howDeep) {
            return RecursiveHexList(startSquare, numGridsx, numGridsy, howDeep, 0, Weapon.WeaponArc.Circle, 0, true, null);
        }

        public static List<int> RecursiveHexList(int startSquare, int numGridsx, int numGridsy, int howDeep, bool wrap) {
            return RecursiveHexList(startSquare, numGridsx, numGridsy, howDeep, 0, Weapon.WeaponArc.Circle, 0, wrap, null);
        }

        public static List<int> RecursiveHexList(int startSquare, int numGridsx, int numGridsy, int howDeep, Weapon.WeaponArc arc, int facing) {
            return RecursiveHexList(startSquare, numGridsx, numGridsy, howDeep, 0, arc, facing, false, null);
        }

        public static List<int> RecursiveHexList(int startSquare, int numGridsx, int numGridsy, int howDeep, Weapon.WeaponArc arc, int facing, bool wrap) {
            return RecursiveHexList(startSquare, numGridsx, numGridsy, howDeep, 0, arc, facing, wrap, null);
        }

        /// <summary>
        /// Collects grid indices reachable from startSquare within howDeep steps in the given
        /// weapon arc, appending them to hexes. Only the outermost call (depthUsed 0) sorts the
        /// list and removes duplicates.
        /// </summary>
        public static List<int> RecursiveHexList(int startSquare, int numGridsx, int numGridsy, int howDeep, int depthUsed, Weapon.WeaponArc arc, int facing, bool wrap, List<int> hexes) {
            if (hexes == null) {
                hexes = new List<int>();
            }
            // HexList below runs unclamped, so −1 and past-the-end neighbours arrive here and end
            // their branch.
            if (startSquare < 0) {
                return hexes;
            }
            int totalSquares = numGridsy * numGridsx;
            if (startSquare >= totalSquares) {
                return hexes;
            }
            if (hexes == null) {
                hexes = new List<int>();
            }
            // Large full circles use a geometric test instead of recursion. Each tile's centre is
            // placed on a hex lattice, and the tile is kept when its distance from the start,
            // divided by 14.9 and truncated, is within howDeep. This path ignores wrap and always
            // also measures against copies of the grid shifted one width left and right. When
            // hexes starts empty, indices are added in ascending order.
            if (arc == Weapon.WeaponArc.Circle && howDeep + depthUsed > 6) {
                float r = 10; //size

                // With r = 10, dx = 5 and dy ≈ 8.66. Columns are 17.32 apart. Because dx is
                // subtracted once per row, rows are 15 apart, and odd rows are shifted half a
                // column right.
                float dx = (float)Math.Sin(MathHelper.ToRadians(30)) * r;
                float dy = (float)Math.Cos(MathHelper.ToRadians(30)) * r;
                float verticalDistanceBetweenCentres = r + 2 * dx;
                float horizontalDistanceBetweenCentres = 2 * dy;

                float xInLocationLayout = startSquare % numGridsx * horizontalDistanceBetweenCentres + (startSquare / numGridsx) % 2 * horizontalDistanceBetweenCentres / 2;
                float yInLocationLayout = (startSquare / numGridsx) * verticalDistanceBetweenCentres -
                                                   (startSquare / numGridsx) * dx;

                // The start tile's centre, offset by half a cell so the lattice begins at its
                // top-left corner.
                Vector2 startPos = new Vector2(horizontalDistanceBetweenCentres / 2 + xInLocationLayout,
                                          verticalDistanceBetweenCentres / 2 + yInLocationLayout);

                for (int i = 0; i < numGridsx * numGridsy; i++) {
                    // The same layout is applied to every tile. x0 and x1 place copies one grid
                    // width to the right and left, so a start near one edge can reach tiles near
                    // the other.
                    float x = (i % numGridsx) * horizontalDistanceBetweenCentres + (i / numGridsx) % 2 * horizontalDistanceBetweenCentres / 2;
                    float y = (i / numGridsx) * verticalDistanceBetweenCentres -
                                                       (i / numGridsx) * dx;
                    Vector2 mainTilePos = new Vector2(horizontalDistanceBetweenCentres / 2 + x,
                                          verticalDistanceBetweenCentres / 2 + y);
                    float x0 = ((i % numGridsx) + (numGridsx)) * horizontalDistanceBetweenCentres + ((i / numGridsx) + (numGridsx)) % 2 * horizontalDistanceBetweenCentres / 2;
                    Vector2 wrappedTilePosRight = new Vector2(horizontalDistanceBetweenCentres / 2 + x0,
                                          verticalDistanceBetweenCentres / 2 + y);
                    float x1 = ((i % numGridsx) - (numGridsx)) * horizontalDistanceBetweenCentres + ((i / numGridsx) - (numGridsx)) % 2 * horizontalDistanceBetweenCentres / 2;
                    Vector2 wrappedTilePosLeft = new Vector2(horizontalDistanceBetweenCentres / 2 + x1,
                                          verticalDistanceBetweenCentres / 2 + y);
                    float distance = Vector2.Distance(startPos, mainTilePos);
                    float distanceRight = Vector2.Distance(startPos, wrappedTilePosRight);
                    float distanceLeft = Vector2.Distance(startPos, wrappedTilePosLeft);
                    // Dividing by 14.9 turns distance into rings. A side neighbour at 17.32 and a
                    // diagonal neighbour at √(8.66² + 15²) ≈ 17.32 both give 1, and a tile two
                    // columns over at 34.64 gives 2.
                    int distanceSquares = (int)(float)(distance / 14.90f);
                    int distanceSquaresRight = (int)(float)(distanceRight / 14.90f);
                    int distanceSquaresLeft = (int)(float)(distanceLeft / 14.90f);

                    // A tile is taken when it is in range directly or through either wrapped copy,
                    // and it is added at most once.
                    if (distanceSquares <= howDeep) {
                        hexes.Add(i);
                    } else if (distanceSquaresRight <= howDeep) {
                        hexes.Add(i);
                    } else if (distanceSquaresLeft <= howDeep) {
                        hexes.Add(i);
                    }
                }
                return hexes;
            }
            // The start is added on every visit; duplicates from overlapping branches are removed
            // at the end.
            hexes.Add(startSquare);
            if (howDeep > 0) {
                // startSquareMain keeps the start for the Circle branch. The index (k + facing +
                // 6) % 6 stays non-negative only for facing of −6 or more, because C# % keeps the
                // sign of a negative operand.
                int startSquareMain = startSquare;
                int startSquareRow = startSquare % numGridsx;
                int startSquareColumn = startSquare / numGridsx;

                // Neighbour order from HexList is 0 left, 1 top-left, 2 top-right, 3 right, 4
                // bottom-right, 5 bottom-left. The facing is added modulo 6. Neighbours across the
                // grid's edge are left unclamped, so their branches end at the checks above.
                int[] neightbourHoodArray = HexList(startSquare, numGridsx, numGridsy, wrap, false);

                // Forward starts three branches at the first step: along facing and along its two
                // neighbouring directions. Every later step continues only along facing, giving
                // three parallel lanes.
                if (arc == Weapon.WeaponArc.Forward) {
                    RecursiveHexList(neightbourHoodArray[(facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    if (depthUsed == 0) {
                        RecursiveHexList(neightbourHoodArray[(1 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                        RecursiveHexList(neightbourHoodArray[(5 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    }
                }
                // Backward mirrors Forward around the opposite direction (facing + 3), with
                // directions 2 and 4 as the side lanes.
                if (arc == Weapon.WeaponArc.Backward) {
                    RecursiveHexList(neightbourHoodArray[(3 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    if (depthUsed == 0) {
                        RecursiveHexList(neightbourHoodArray[(2 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                        RecursiveHexList(neightbourHoodArray[(4 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    }
                }
                // Right branches toward facing + 1 and facing + 2 at every step, filling a wedge,
                // so the number of calls doubles per step. Left does the same with facing + 5 and
                // facing + 4.
                if (arc == Weapon.WeaponArc.Right) {
                    RecursiveHexList(neightbourHoodArray[(1 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    RecursiveHexList(neightbourHoodArray[(2 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                }
                if (arc == Weapon.WeaponArc.Left) {
                    RecursiveHexList(neightbourHoodArray[(5 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    RecursiveHexList(neightbourHoodArray[(4 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                }
                // Sniper: a single straight line along facing.
                if (arc == Weapon.WeaponArc.Sniper) {
                    RecursiveHexList(neightbourHoodArray[(facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                }
                // Extended branches three ways at every step (facing and both neighbours), filling
                // a 120° wedge, so the number of calls triples per step.
                if (arc == Weapon.WeaponArc.Extended) {
                    RecursiveHexList(neightbourHoodArray[(facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    RecursiveHexList(neightbourHoodArray[(1 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                    RecursiveHexList(neightbourHoodArray[(5 + facing + 6) % 6], numGridsx, numGridsy, howDeep - 1, depthUsed + 1, arc, facing, wrap, hexes);
                }
                // Circle below the geometric threshold is three Extended wedges at facing, facing
                // + 2 and facing + 4, which together cover all six directions. Each restarts at
                // startSquare with the same depth, so the start is added again and overlapping
                // tiles repeat until the final dedup.
                if (arc == Weapon.WeaponArc.Circle) {
                    RecursiveHexList(startSquareMain, numGridsx, numGridsy, howDeep, depthUsed, Weapon.WeaponArc.Extended, (6 + facing) % 6, wrap, hexes);
                    RecursiveHexList(startSquareMain, numGridsx, numGridsy, howDeep, depthUsed, Weapon.WeaponArc.Extended, (6 + facing + 2) % 6, wrap, hexes);
                    RecursiveHexList(startSquareMain, numGridsx, numGridsy, howDeep, depthUsed, Weapon.WeaponArc.Extended, (6 + facing + 4) % 6, wrap, hexes);
                }
            }
            // Outermost call only: sort, then drop each entry equal to the next. [5, 3, 5, 4]
            // becomes [3, 4, 5].
            if (depthUsed == 0) {
                hexes.Sort();
                int i = 0;
                while (i < hexes.Count - 1) {
                    if (hexes[i] == hexes[i + 1]) hexes.RemoveAt(i); else i++;
                }
            }
            return hexes;
        }

        /// <summary>
        /// Returns the six neighbour indices of a row-major offset-hex grid in the order left,
        /// top-left, top-right, right, bottom-right, bottom-left. Neighbours that do not exist end
        /// up clamped to 0 or to the last index rather than -1, so callers always get an index that
        /// is in range. With clamp false they are returned as -1 or past the last index instead.
        /// </summary>
        public static int[] HexList(int startSquare, int numGridsx, int numGridsy, bool wrap = false, bool clamp = true) {
            int startSquareMain = startSquare;
            // startSquareRow holds the position within the row (index mod width), and
            // startSquareColumn holds the row number.
            int startSquareRow = startSquare % numGridsx;
            int startSquareColumn = startSquare / numGridsx;
            int neightbourTopLeft;
            int neightbourBottomLeft;
            int neightbourTopRight;
            int neightbourBottomRight;
            int neightbourLeft;
            int neightbourRight;
            // Raw neighbours first. (startSquareColumn + 1) % 2 is 1 on even rows and 0 on odd
            // rows, so even rows take their diagonal neighbours one index further left. With width
            // 10, index 23 (row 2) gets top 12/13 and bottom 32/33, and index 13 (row 1) gets top
            // 3/4 and bottom 23/24. Left and right are always ±1.
            if (wrap) {
                neightbourLeft = startSquareMain - 1;
                neightbourRight = startSquareMain + 1;
                neightbourTopLeft = startSquareMain - numGridsx;
                neightbourTopLeft -= (startSquareColumn + 1) % 2;
                neightbourTopRight = startSquareMain - numGridsx;
                neightbourTopRight -= (startSquareColumn + 1) % 2;
                neightbourTopRight++;
                neightbourBottomLeft = startSquareMain + numGridsx;
                neightbourBottomLeft -= (startSquareColumn + 1) % 2;
                neightbourBottomRight = startSquareMain + numGridsx;
                neightbourBottomRight++;
                neightbourBottomRight -= (startSquareColumn + 1) % 2;

                // A neighbour whose in-row position jumped by more than one has crossed the row
                // edge. Left-side neighbours that landed on the previous row's end move forward
                // one width onto the far end of the intended row; right-side neighbours that
                // jumped this way become −1. With width 10, index 20's left neighbour 19 becomes
                // 29.
                if (((neightbourLeft % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourLeft = neightbourLeft + numGridsx;
                }
                if (((neightbourTopLeft % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourTopLeft = neightbourTopLeft + numGridsx;
                }
                if (((neightbourTopRight % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourTopRight = -1;
                }
                if (((neightbourBottomRight % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourBottomRight = -1;
                }
                if (((neightbourRight % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourRight = -1;
                }
                if (((neightbourBottomLeft % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourBottomLeft = neightbourBottomLeft + numGridsx;
                }


                // For jumps the other way, left-side neighbours become −1 and right-side ones move
                // back one width onto the start of their row. With width 10, index 19 (row 1) gets
                // right 10, top-right 0 and bottom-right 20.
                if (((neightbourLeft % numGridsx) - (startSquareMain % numGridsx)) < -1) {
                    neightbourLeft = -1;
                }
                if (((neightbourTopLeft % numGridsx) - (startSquareMain % numGridsx)) < -1) {
                    neightbourTopLeft = -1;
                }
                if (((neightbourTopRight % numGridsx) - (startSquareMain % numGridsx)) < -1) {
                    neightbourTopRight -= numGridsx;
                }
                if (((neightbourBottomRight % numGridsx) - (startSquareMain % numGridsx)) < -1) {
                    neightbourBottomRight -= numGridsx;
                }
                if (((neightbourRight % numGridsx) - (startSquareMain % numGridsx)) < -1) {
                    neightbourRight -= numGridsx;
                }
                if (((neightbourBottomLeft % numGridsx) - (startSquareMain % numGridsx)) < -1) {
                    neightbourBottomLeft = -1;
                }
            }
            else {
                neightbourLeft = startSquareMain - 1;
                neightbourRight = startSquareMain + 1;
                neightbourTopLeft = startSquareMain - numGridsx;
                neightbourTopLeft -= (startSquareColumn + 1) % 2;
                neightbourTopRight = startSquareMain - numGridsx;
                neightbourTopRight -= (startSquareColumn + 1) % 2;
                neightbourTopRight++;
                neightbourBottomLeft = startSquareMain + numGridsx;
                neightbourBottomLeft -= (startSquareColumn + 1) % 2;
                neightbourBottomRight = startSquareMain + numGridsx;
                neightbourBottomRight++;
                neightbourBottomRight -= (startSquareColumn + 1) % 2;
                // Without wrapping, any neighbour whose in-row position jumped by more than one
                // crossed the edge and becomes −1. With width 10, index 20 (first in row 2) gets
                // −1 for left 19, top-left 9 and bottom-left 29.
                if (Math.Abs((neightbourLeft % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourLeft = -1;
                }
                if (Math.Abs((neightbourTopLeft % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourTopLeft = -1;
                }
                if (Math.Abs((neightbourTopRight % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourTopRight = -1;
                }
                if (Math.Abs((neightbourBottomRight % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourBottomRight = -1;
                }
                if (Math.Abs((neightbourRight % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourRight = -1;
                }
                if (Math.Abs((neightbourBottomLeft % numGridsx) - (startSquareMain % numGridsx)) > 1) {
                    neightbourBottomLeft = -1;
                }
            }

            // Unclamped results keep −1 and past-the-end values, so RecursiveHexList can stop at
            // them.
            if (!clamp) {
                return new int[] { neightbourLeft, neightbourTopLeft, neightbourTopRight, neightbourRight, neightbourBottomRight, neightbourBottomLeft };
            }
            if (neightbourLeft < 0) {
                neightbourLeft = 0;
            }
            if (neightbourTopLeft < 0) {
                neightbourTopLeft = 0;
            }
            if (neightbourTopRight < 0) {
                neightbourTopRight = 0;
            }
            if (neightbourBottomRight < 0) {
                neightbourBottomRight = 0;
            }
            if (neightbourRight < 0) {
                neightbourRight = 0;
            }
            if (neightbourBottomLeft < 0) {
                neightbourBottomLeft = 0;
            }

            // snum is the last valid index.
            int snum = (numGridsx * numGridsy) - 1;
            if (neightbourLeft > snum) {
                neightbourLeft = snum;
            }
            if (neightbourTopLeft > snum) {
                neightbourTopLeft = snum;
            }
            if (neightbourTopRight > snum) {
                neightbourTopRight = snum;
            }
            if (neightbourBottomRight > snum) {
                neightbourBottomRight = snum;
            }
            if (neightbourRight > snum) {
                neightbourRight = snum;
            }
            if (neightbourBottomLeft > snum) {
                neightbourBottomLeft = snum;
            }
            int[] returnArray = new int[6];
            returnArray[0] = neightbourLeft;
            returnArray[1] = neightbourTopLeft;
            returnArray[2] = neightbourTopRight;
            returnArray[3] = neightbourRight;
            returnArray[4] = neightbourBottomRight;
            returnArray[5] = neightbourBottomLeft;
            return returnArray;
        }

        /// <summary>
        /// Sorts ascending in place, then removes each entry equal to its successor: [4, 1, 4, 4]
        /// becomes [1, 4].
        /// </summary>
        public static void SortAndRemoveDuplicates(List<int> intList) {
            intList.Sort();
            int i = 0;
            while (i < intList.Count - 1) {
                if (intList[i] == intList[i + 1]) intList.RemoveAt(i); else i++;
            }
        }

        /// <summary>
        /// Same for strings: after the default sort, adjacent entries that are equal by == collapse
        /// to one.
        /// </summary>
        public static void SortAndRemoveDuplicates(List<string> intList) {
            intList.Sort();
            int i = 0;
            while (i < intList.Count - 1) {
                if (intList[i] == intList[i + 1])
                {
                    intList.RemoveAt(i);
                }
                else i++;
            }
        }

        /// <summary>
        /// Uniform-scale form of DrawBuildingNew.
        /// </summary>
        public static void DrawBuildingNew(Camera camera, Building building, float scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn, bool isInfrastructure) {
            DrawBuildingNew(camera, building, new Vector3(scale, scale, scale), alpha, modelPosition, modelRotate, planetOn, isInfrastructure);
        }

        /// <summary>
        /// Draws a normal-mapped building with buildingEffect and two directional lights. The scale
        /// is multiplied by 2.75, and some building names get an extra size factor or a fixed turn.
        /// DrawBuilding passes scale × 0.1, so a scale of 1 arrives as 0.1 and is drawn at 0.275,
        /// or at 0.09625 for a name containing "Market".
        /// </summary>
        public static void DrawBuildingNew(Camera camera, Building building, Vector3 scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn, bool isInfrastructure) {
            scale *= 2.75f;
            if (building.name.Contains("Market")) {
                scale *= 0.35f; 
            }
            if (building.name.Contains("Training Facility"))
            {
                scale *= 0.35f;
            }
            // Exact-name matches turn these models about Y, in degrees, before the matrix is
            // built.
            if (building.name == "Housing") {
                modelRotate.Y += 90;
            }
            if (building.name == "Security Station") {
                modelRotate.Y -= 90;
            }
            if (building.name == "Health Centre")
            {
                modelRotate.Y += 90;
            }
            Matrix scaleMatrix = Matrix.CreateScale(scale);
            Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(modelRotate.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(modelRotate.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(modelRotate.Z));
            // Scale, then rotation, then translation, in XNA's row-vector order.
            Matrix modelMatrix = scaleMatrix * rotationMatrix * Matrix.CreateTranslation(modelPosition);
            Model model = building.model;
            if (model == null) {
                return;
            }
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // Fallback lighting when there is no planet or parent star: a fixed sun colour, a
            // light grey atmosphere and full intensity. Otherwise the star's colour, the terrain
            // fog colour for the planet's environment type and the distance-based
            // StarLightIntensity are used.
            Vector3 planetSunColour = new Vector3(0.2f, 0.6f, 0.3f);
            Vector3 planetAtmosphereColour = new Vector3(0.8f, 0.8f, 0.8f);
            float sunLightIntensity = 1;
            if (planetOn != null && planetOn.parentStar != null) {
                planetSunColour = planetOn.parentStar.starColour.ToVector3();
                planetAtmosphereColour = Terrain.fogColours[(int)planetOn.environmentType].ToVector3();
                sunLightIntensity = Shared.StarLightIntensity(planetOn.distanceFromSun);
            }
            // The sun colour is blended one part to two parts white, then the atmosphere colour is
            // added. The fallback values give about (1.53, 1.67, 1.57) before intensity scaling;
            // channels above 1 go to the shader as they are.
            Vector3 diffuseColour = (planetSunColour + new Vector3(1, 1, 1) * 2) / 3 + planetAtmosphereColour * 1;
            diffuseColour *= sunLightIntensity;

            // At the origin (the DrawBuilding2D thumbnail) the diffuse colour becomes plain white
            // and lensFlarelightpos is left as the caller set it. Elsewhere the light comes from
            // the planet screen terrain's daylight vector, so PlanetScreen.instance and its
            // terrain must exist.
            if (modelPosition == Vector3.Zero) {
                diffuseColour = new Vector3(1, 1, 1);
            }
            else {
                Shared.lensFlarelightpos = -new Vector3(PlanetScreen.instance.terrain.dayLightVector.X, PlanetScreen.instance.terrain.dayLightVector.Y, PlanetScreen.instance.terrain.dayLightVector.Z);
            }

            Vector4 diffuseColourWithAlpha = new Vector4(diffuseColour, 1);
            // Ambient is a fifth of the diffuse colour.
            Vector4 ambientColourWithAlpha = new Vector4(diffuseColour * 0.2f, 1);

            buildingEffect.Parameters["Projection"].SetValue(camera.projection);
            buildingEffect.Parameters["View"].SetValue(camera.viewMatrix);
            buildingEffect.Parameters["World"].SetValue(modelMatrix);
            buildingEffect.Parameters["AmbientIntensity"].SetValue(1f);
            buildingEffect.Parameters["AmbientColor"].SetValue(ambientColourWithAlpha);
            buildingEffect.Parameters["alpha"].SetValue(alpha);
            buildingEffect.Parameters["EyePosition"].SetValue(camera.cameraPosition);
            buildingEffect.Parameters["ColorMap"].SetValue(building.textureColour);
            buildingEffect.Parameters["NormalMap"].SetValue(building.textureNormal);
            Vector3 direction = -Shared.lensFlarelightpos;
            direction.Normalize();
            direction *= 1.0f;

            // The second light is the main direction turned −90° about Y and −14° about Z, lit
            // with the ambient colour at 0.34 intensity. Specular is transparent on both lights,
            // so there are no highlights.
            Matrix rotationMatrix2 = Matrix.CreateRotationY(MathHelper.ToRadians(-90)) * Matrix.CreateRotationZ(MathHelper.ToRadians(-14));
            Matrix rotationMatrix3 = Matrix.CreateRotationY(MathHelper.ToRadians(180)) * Matrix.CreateRotationZ(MathHelper.ToRadians(90 - 46));
            Vector3[] lightDirections = new Vector3[2] { direction, Vector3.Transform(direction, rotationMatrix2) };
            Vector4[] diffuseColours = new Vector4[2] { diffuseColourWithAlpha, ambientColourWithAlpha };
            float[] diffuseIntensities = new float[2] { 1, 0.34f };
            Vector4[] specularColours = new Vector4[2] { Color.Transparent.ToVector4(), Color.Transparent.ToVector4() };
            float[] specularIntenisties = new float[2] { 32, 32 };
            buildingEffect.Parameters["DiffuseColor"].SetValue(diffuseColours);
            buildingEffect.Parameters["DiffuseIntensity"].SetValue(diffuseIntensities);
            buildingEffect.Parameters["SpecularColor"].SetValue(specularColours);
            buildingEffect.Parameters["SpecularIntensity"].SetValue(specularIntenisties);
            buildingEffect.Parameters["LightDirection"].SetValue(lightDirections);
            buildingEffect.CurrentTechnique = buildingEffect.Techniques["Technique1"];

            // Replaces every mesh part's effect with buildingEffect on the shared model, so the
            // change outlives this call. DrawBuildingPreview checks for this and skips such
            // models.
            foreach (ModelMesh modelMesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                {
                    meshPart.Effect = buildingEffect;
                }
            }
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (Effect effect in mesh.Effects) {
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Infrastructure is drawn three times larger than a building at the same scale, through
        /// the same DrawBuilding path.
        /// </summary>
        public static void DrawInfrastructure(Camera camera, Infrastructure infrastructure, float scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn) {
            DrawBuilding(camera, infrastructure.building, scale * 3f, alpha, modelPosition, modelRotate, planetOn, true);
        }

        public static void DrawBuilding(Camera camera, Building building, float scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn, bool isInfrastructure) {
            DrawBuilding(camera, building, new Vector3(scale, scale, scale), alpha, modelPosition, modelRotate, planetOn, isInfrastructure);
        }

        /// <summary>
        /// Ground buildings are not drawn here. A building with a normal map goes to
        /// DrawBuildingNew at a tenth of the scale; the others use the BasicEffect path with their
        /// model.
        /// </summary>
        public static void DrawBuilding(Camera camera, Building building, Vector3 scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn, bool isInfrastructure) {
            if (building.orbitalType == Building.OrbitalType.OnGround) {
                return;
            }
            if (building.textureNormal != null) {
                DrawBuildingNew(camera, building, scale * 0.1f, alpha, modelPosition, modelRotate, planetOn, isInfrastructure);
                return;
            }
            Model model = building.model;
            DrawBuilding(camera, model, scale, alpha, modelPosition, modelRotate, planetOn);
        }

        /// <summary>
        /// Draws with BasicEffect, lit by a single sun light from lensFlarelightpos. It returns
        /// without drawing for a null model or an alpha of 0 or less, and every mesh effect must be
        /// a BasicEffect.
        /// </summary>
        public static void DrawBuilding(Camera camera, Model model, Vector3 scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn) {
            Matrix scaleMatrix = Matrix.CreateScale(scale);
            Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(modelRotate.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(modelRotate.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(modelRotate.Z));
            Matrix modelMatrix = scaleMatrix * rotationMatrix * Matrix.CreateTranslation(modelPosition);
            if (model == null) {
                return;
            }
            if (alpha <= 0)
            {
                return;
            }
            Matrix[] transforms = new Matrix[model.Bones.Count];

            // The depth buffer is cleared first, so the building is tested only against its own
            // triangles and is never hidden by earlier scene geometry.
            Device.Clear(ClearOptions.DepthBuffer, Color.Transparent, 1f, 0);

            model.CopyAbsoluteBoneTransformsTo(transforms);

            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

            foreach (ModelMesh mesh in model.Meshes) {
                foreach (BasicEffect effect in mesh.Effects) {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = Vector3.Zero;
                    effect.PreferPerPixelLighting = true;
                    effect.DirectionalLight0.Enabled = true;
                    Vector3 lightDirection = -lensFlarelightpos;
                    lightDirection.Normalize();
                    effect.DirectionalLight0.Direction = lightDirection;

                    effect.DirectionalLight0.SpecularColor = Vector3.Zero;
                    Vector3 sunColour = Vector3.One;
                    Vector3 diffuseColour = Vector3.One;
                    if (planetOn != null) {
                        // With a planet, sunColour is star colour/3 + 1 per channel, so each
                        // channel is at least 1: a star of (1, 0.5, 0) gives (1.33, 1.17, 1.0).
                        // planetOn's parentStar must then be set. The diffuse colour scales this
                        // by StarLightIntensity, and ambient is 15% of the diffuse.
                        sunColour = (planetOn.parentStar.starColour.ToVector3() + Vector3.One + Vector3.One + Vector3.One) / 3;
                        diffuseColour = new Vector3(Shared.StarLightIntensity(planetOn.distanceFromSun)) * sunColour;
                    }
                    effect.DirectionalLight0.DiffuseColor = diffuseColour;
                    effect.AmbientLightColor = diffuseColour * 0.15f;
                    effect.EmissiveColor = Vector3.Zero;
                    effect.DirectionalLight1.Enabled = false;
                    effect.DirectionalLight2.Enabled = false;
                    effect.Alpha = alpha;
                    effect.TextureEnabled = true;
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projection;
                    effect.World = transforms[mesh.ParentBone.Index] * modelMatrix;
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Preview drawing with a fixed light along +X; planetOn and its parentStar must be
        /// non-null. Models already switched to buildingEffect by DrawBuildingNew are skipped,
        /// since their effects are no longer BasicEffects.
        /// </summary>
        public static void DrawBuildingPreview(Camera camera, Building building, float scale, float alpha, Vector3 modelPosition, Vector3 modelRotate, Planet planetOn) {
            Model model = building.model;
            if (model == null) {
                return;
            }
            if (building.model.Meshes[0].Effects[0] == buildingEffect) {
                return;
            }
            model = building.model;
            if (model == null) {
                return;
            }
            Matrix scaleMatrix = Matrix.CreateScale(scale);
            Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(modelRotate.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(modelRotate.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(modelRotate.Z));
            Matrix modelMatrix = scaleMatrix * rotationMatrix * Matrix.CreateTranslation(modelPosition);
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            GraphicsStates.SetState(GraphicsStates.State.Buildings);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (BasicEffect effect in mesh.Effects) {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = Vector3.Zero;
                    effect.DirectionalLight0.Enabled = true;
                    Vector3 lightDirection = new Vector3(30, 0, 0);
                    lightDirection.Normalize();
                    // Normalised, then lengthened to 1.2.
                    lightDirection *= 1.2f;
                    effect.DirectionalLight0.Direction = lightDirection;
                    Vector3 starColour = (planetOn.parentStar.starColour.ToVector3() + Vector3.One + Vector3.One + Vector3.One) / 3;
                    Vector3 diffuseColour = new Vector3(Shared.StarLightIntensity(planetOn.distanceFromSun)) * starColour;
                    effect.DirectionalLight0.DiffuseColor = diffuseColour;
                    effect.AmbientLightColor = diffuseColour * 0.15f;
                    effect.EmissiveColor = Vector3.Zero;
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.DirectionalLight1.Enabled = false;
                    effect.DirectionalLight2.Enabled = false;
                    effect.Alpha = alpha;
                    effect.TextureEnabled = true;
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projection;
                    effect.World = transforms[mesh.ParentBone.Index] * modelMatrix;
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Settings are saved first, then ModelLoader is shut down, then the game is told to exit.
        /// </summary>
        internal static void QuitGame() {
            GameOptions.SaveSettingsToFile();
            ModelLoader.Exit();
            Game1.reference.Exit();
        }

        /// <summary>
        /// Single-building forms: no rotation by default, and no second building.
        /// </summary>
        public static void DrawBuilding2D(Camera camera, float alpha, Building building, Vector2 coords, float scaleMultiplier, Planet planetOn, float scaleArea = 1f) {
            DrawBuilding2D(camera, alpha, building, coords, scaleMultiplier, planetOn, scaleArea, new Vector3(0, 0, 0));
        }

        public static void DrawBuilding2D(Camera camera, float alpha, Building building, Vector2 coords, float scaleMultiplier, Planet planetOn, float scaleArea, Vector3 rotation) {
            DrawBuilding2D(camera, alpha, alpha, building, null, coords, scaleMultiplier, planetOn, scaleArea, rotation);
        }

        /// <summary>
        /// Renders one or two buildings at the origin into ModularShip.shipPartRenderTarget2D from
        /// a fixed camera, then draws that texture as a sprite centred on coords in the global
        /// render target. Whether a stencil test was active is read before any state changes, so
        /// the final sprite can use the stencil blend state.
        /// </summary>
        public static void DrawBuilding2D(Camera camera, float alpha, float alpha2, Building building, Building building2, Vector2 coords, float scaleMultiplier, Planet planetOn, float scaleArea, Vector3 rotation) {
            bool stencil = Device.DepthStencilState.StencilEnable;

            scaleArea *= 3;

            GraphicsStates.SetState(GraphicsStates.State.Buildings);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullCounterClockwiseSolid);

            Device.SetRenderTarget(ModularShip.shipPartRenderTarget2D);
            Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1f, 0);

            Building buildingBase = Building.Fetch(building.name);

            float buildingScale = 1;
            // Buildings of one or more squares use 0.4 × scaleMultiplier; smaller ones use 0.7 ×.
            if (building.sizeInSquares > 1) {
                buildingScale = 0.4f * scaleMultiplier;
            }
            else if (building.sizeInSquares == 1) {
                buildingScale = 0.4f * scaleMultiplier;
            }
            else {
                buildingScale = 0.7f * scaleMultiplier;
            }

            // The camera sits at (40, 80, 40) looking at the origin. The light is that point
            // turned 90° about the up axis, which gives (40, 80, −40).
            Vector3 BaseplatePosition = new Vector3(40, 80, 40);
            ModularShip.camerap.viewMatrix = Matrix.CreateLookAt(BaseplatePosition, new Vector3(0, 0, 0), Vector3.Up);

            Quaternion rotationChange = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(90));
            Shared.lensFlarelightpos = Vector3.Transform(BaseplatePosition, rotationChange);

            GraphicsStates.SetState(GraphicsStates.State.Buildings);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullCounterClockwiseSolid);

            // Both buildings are drawn at the origin, so the DrawBuildingNew path keeps this light
            // and uses white diffuse. The BasicEffect path clears the depth buffer on each call,
            // so the second building always draws over the first.
            DrawBuilding(ModularShip.camerap, building, buildingScale, alpha, Vector3.Zero, rotation, planetOn, false);
            if (building2 != null)
            {
                DrawBuilding(ModularShip.camerap, building2, buildingScale, alpha2, Vector3.Zero, rotation, planetOn, false);
            }

            // Afterwards the global render target is bound, not whatever target was bound before
            // this call.
            Device.SetRenderTarget(ScreenManager.renderTargetGlobal);

            // Sprite size follows the larger of the width/1920 and height/1080 ratios, times 0.9.
            // At 2560×1440 that is 1.2, so a 512-pixel texture at the default scaleArea (1,
            // tripled above) is drawn at 512 × 0.1 × 3 × 1.2 ≈ 184 pixels square.
            float scaleMult = Math.Max((float)GameOptions.screenWidth / (float)1920, (float)GameOptions.screenHeight / (float)1080) * 0.9f;

            Texture2D texture = ModularShip.shipPartRenderTarget2D;

            int buttonWidth = (int)((float)texture.Width * 0.1f * scaleArea * scaleMult);
            int buttonHeight = (int)((float)texture.Height * 0.1f * scaleArea * scaleMult);

            Rectangle drawRectangle = new Rectangle((int)(coords.X - buttonWidth / 2), (int)(coords.Y - buttonHeight / 2), buttonWidth, buttonHeight);
            GraphicsStates.State drawState = GraphicsStates.State.DrawAlphaBlend;
            if (stencil) {
                drawState = GraphicsStates.State.StencilUseAlphaBlend;
            }
            SpriteBatchXNA.Begin(drawState, SpriteSortMode.Immediate);
            // The sprite tint applies alpha again after the models were drawn with it, so a
            // thumbnail at 0.5 is faded by both.
            SpriteBatchXNA.Draw(texture, drawRectangle, new Color((float)1, (float)1, (float)1, alpha));
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Draws a building model directly into the scene, at the world point under screen position
        /// coords.
        /// </summary>
        public static void DrawBuilding2DBuf(Camera camera, float alpha, Building building, Vector2 coords, float scaleMultiplier, Planet planetOn) {
            // This vector is passed to DrawBuilding as the rotation in degrees, not as a position.
            // Cameras above a height of 50,000 use the second set of angles.
            Vector3 ModelPosition = new Vector3(-45, 75, -45);
            if (camera.cameraPosition.Y > 50000) {
                ModelPosition = new Vector3(45, 45 + 120, 45);
            }
            Vector3 ModelRotation = new Vector3(0, 0, 0);
            // Scale is divided by 1.25, then doubled for zero-size buildings that have a colour
            // texture.
            scaleMultiplier /= 1.25f;
            if (building.sizeInSquares == 0 && building.textureColour != null) {
                scaleMultiplier *= 2;
            }
            // Unprojecting at half the viewport's maximum depth, with an identity world matrix,
            // gives the world point under the screen coordinates.
            Vector3 infraObjectPosition = camera.Viewport.Unproject(new Vector3(coords, camera.Viewport.MaxDepth / 2), camera.projection, camera.viewMatrix, Matrix.Identity);
            Matrix matrix3 = Matrix.CreateRotationX(MathHelper.ToRadians(ModelRotation.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(ModelRotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(ModelRotation.Z));
            ModelPosition = Vector3.Transform(ModelPosition, matrix3);
            GraphicsStates.SetState(GraphicsStates.State.Buildings);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            // Draws only when that point's Z is below the viewport's MaxDepth. Buildings larger
            // than one square are drawn at half scale.
            if (infraObjectPosition.Z < camera.Viewport.MaxDepth)
            {
                Building buildingBase = Building.Fetch(building.name);
                if (building.sizeInSquares > 1) {
                    DrawBuilding(camera, building, 0.5f * scaleMultiplier, alpha, infraObjectPosition, ModelPosition, planetOn, false);
                }
                else if (building.sizeInSquares > 0) {
                    DrawBuilding(camera, building, 1 * scaleMultiplier, alpha, infraObjectPosition, ModelPosition, planetOn, false);
                }
                else {
                    DrawBuilding(camera, building, 1 * scaleMultiplier, alpha, infraObjectPosition, ModelPosition, planetOn, false);
                }
            }
        }

        /// <summary>
        /// Draws a BasicEffect model with a fixed three-light rig; every mesh effect must be a
        /// BasicEffect. The blend state is chosen after reading whether a stencil test is active,
        /// so stencil-masked drawing keeps its mask.
        /// </summary>
        public static void DrawBasicModel(Camera camera, Model model, float scale, float alpha, Vector3 modelPosition, Vector3 modelRotate) {
            bool usingStencil = Device.DepthStencilState.StencilEnable;
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            if (usingStencil)
            {
                GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);
            }
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            bool added = false;
            bool whiteEmissive = false;

            // A string Tag can change how the model draws. "nodepthbuffer" turns depth testing and
            // writing off. "whiteemissive" switches to additive blending, using the stencil
            // variant when a stencil is active.
            if (model.Tag != null && model.Tag.GetType() == typeof(string)) {
                string tag = (string)model.Tag;
                if (tag.Contains("nodepthbuffer")) {
                    GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                }
                if (tag.Contains("whiteemissive")) {
                    whiteEmissive = true;
                    GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                    if (usingStencil)
                    {
                        GraphicsStates.SetState(GraphicsStates.State.StencilUseAdditive);
                    }
                }
            }

            Matrix scaleMatrix = Matrix.CreateScale(scale);
            Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(modelRotate.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(modelRotate.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(modelRotate.Z));
            Matrix modelMatrix = scaleMatrix * rotationMatrix * Matrix.CreateTranslation(modelPosition);
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (BasicEffect effect in mesh.Effects) {
                    effect.LightingEnabled = true;
                    effect.PreferPerPixelLighting = true;

                    // The three light directions are turned by one fixed matrix. The same rig
                    // appears, brightened by 1.5, in the matrix-rotation overload and in
                    // DrawHighlightedModel.
                    Matrix lighteffectRotation = Matrix.CreateRotationX(3.783629f) * Matrix.CreateRotationY(0.5104436f) * Matrix.CreateRotationZ(2.893629f);
                    Vector3 lightDirection = new Vector3(-0.526f, -0.573f, -0.627f);
                    Vector3 lightDirection2 = new Vector3(0.719f, 0.342f, 0.604f);
                    Vector3 lightDirection3 = new Vector3(0.454f, -0.766f, 0.454f);
                    lightDirection = Vector3.Transform(lightDirection, lighteffectRotation);
                    lightDirection2 = Vector3.Transform(lightDirection2, lighteffectRotation);
                    lightDirection3 = Vector3.Transform(lightDirection3, lighteffectRotation);
                
                    effect.AmbientLightColor = new Vector3(0.153f, 0.198f, 0.181f);
                    effect.DiffuseColor = new Vector3(1, 1, 1);
                    effect.SpecularColor = new Vector3(0.275f, 0.21f, 0.103999995f);
                    effect.SpecularPower = 27;
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = new Vector3(1, 0.96f, 0.807f);
                    effect.DirectionalLight0.Direction = lightDirection;
                    effect.DirectionalLight0.SpecularColor = new Vector3(1, 0.96f, 0.807f);
                    effect.DirectionalLight1.Enabled = true;
                    effect.DirectionalLight1.DiffuseColor = new Vector3(0.5784f, 0.456f, 0.2442f);
                    effect.DirectionalLight1.Direction = lightDirection2;
                    effect.DirectionalLight1.SpecularColor = new Vector3(0f, 0f, 0f);
                    effect.DirectionalLight2.Enabled = true;
                    effect.DirectionalLight2.DiffuseColor = new Vector3(0.323f, 0.36f, 0.392f);
                    effect.DirectionalLight2.Direction = lightDirection3;
                    effect.DirectionalLight2.SpecularColor = new Vector3(0.32f, 0.36f, 0.393f);
                    effect.EmissiveColor = Vector3.Zero;
                    effect.Alpha = alpha;
                    effect.TextureEnabled = true;
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projection;
                    effect.World = transforms[mesh.ParentBone.Index] * modelMatrix;
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Returns the vector from the planet toward the sun, turned −1.57 rad (about −90°) about
        /// Y, or zero when the planet slot is null or the planet does not exist. The orbit position
        /// uses (planetPhase + 2 × planetOrbitPhase) mod 1, so 0.3 and 0.4 give 0.1.
        /// </summary>
        public static Vector3 WorkOutSunAngle(Star sun, int planetNumber, float planetPhase, float planetOrbitPhase) {
            Planet planetOn = sun.planets[planetNumber];
            Vector3 toSun = Vector3.Zero;
            if (planetOn != null && planetOn.exists) {
                var planetToDrawPos = sun.GetPositionOfPlanet((planetPhase + planetOrbitPhase * 2) % 1, planetNumber);
                var beginningRotationMatrix = Matrix.CreateRotationY(-1.57f);
                toSun = Vector3.Transform(-planetToDrawPos, beginningRotationMatrix);
            }
            return toSun;
        }

        /// <summary>
        /// Example: point (2, 0, 0) turned π about Y around (1, 0, 0) gives (0, 0, 0).
        /// </summary>
        public static Vector3 RotateAroundPoint(Vector3 point, Vector3 originPoint, Vector3 rotationAxis, float radiansToRotate) {
            // Rotate around the world origin, then move the result back relative to the origin point.
            Vector3 sub = point - originPoint;
            Vector3 newOffset = Vector3.Transform(sub, Matrix.CreateFromAxisAngle(rotationAxis, radiansToRotate));
            newOffset += originPoint;
            return newOffset;
        }

        /// <summary>
        /// Uniform-scale form.
        /// </summary>
        public static void DrawBasicModel(Camera camera, Model model, float scale, float alpha, Vector3 modelPosition, Matrix rotationMatrix) {
            DrawBasicModel(camera, model, new Vector3(scale), alpha, modelPosition, rotationMatrix);
        }

        /// <summary>
        /// Like DrawBasicModel, but it takes a rotation matrix, changes no graphics states, returns
        /// on a null model and multiplies every light and material colour by 1.5.
        /// </summary>
        public static void DrawBasicModel(Camera camera, Model model, Vector3 scale, float alpha, Vector3 modelPosition, Matrix rotationMatrix) {
            if (model == null) {
                return;
            }
            Matrix scaleMatrix = Matrix.CreateScale(scale);
            Matrix modelMatrix = scaleMatrix * rotationMatrix * Matrix.CreateTranslation(modelPosition);
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (BasicEffect effect in mesh.Effects) {
                    effect.LightingEnabled = true;
                    effect.PreferPerPixelLighting = true;
                    Matrix lighteffectRotation = Matrix.CreateRotationX(3.783629f) * Matrix.CreateRotationY(0.5104436f) * Matrix.CreateRotationZ(2.893629f);
                    Vector3 lightDirection = new Vector3(-0.526f, -0.573f, -0.627f);
                    Vector3 lightDirection2 = new Vector3(0.719f, 0.342f, 0.604f);
                    Vector3 lightDirection3 = new Vector3(0.454f, -0.766f, 0.454f);
                    lightDirection = Vector3.Transform(lightDirection, lighteffectRotation);
                    lightDirection2 = Vector3.Transform(lightDirection2, lighteffectRotation);
                    lightDirection3 = Vector3.Transform(lightDirection3, lighteffectRotation);

                    effect.AmbientLightColor = new Vector3(0.153f, 0.198f, 0.181f) * 1.5f;
                    effect.DiffuseColor = new Vector3(1, 1, 1) * 1.5f;
                    effect.SpecularColor = new Vector3(0.275f, 0.21f, 0.103999995f) * 1.5f;
                    effect.SpecularPower = 27;
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = new Vector3(1, 0.96f, 0.807f) * 1.5f;
                    effect.DirectionalLight0.Direction = lightDirection;
                    effect.DirectionalLight0.SpecularColor = new Vector3(1, 0.96f, 0.807f) * 1.5f;
                    effect.DirectionalLight1.Enabled = true;
                    effect.DirectionalLight1.DiffuseColor = new Vector3(0.5784f, 0.456f, 0.2442f) * 1.5f;
                    effect.DirectionalLight1.Direction = lightDirection2;
                    effect.DirectionalLight1.SpecularColor = new Vector3(0f, 0f, 0f) * 1.5f;
                    effect.DirectionalLight2.Enabled = true;
                    effect.DirectionalLight2.DiffuseColor = new Vector3(0.323f, 0.36f, 0.392f) * 1.5f;
                    effect.DirectionalLight2.Direction = lightDirection3;
                    effect.DirectionalLight2.SpecularColor = new Vector3(0.32f, 0.36f, 0.393f) * 1.5f;
                    effect.EmissiveColor = Vector3.Zero;
                    effect.Alpha = alpha;
                    effect.TextureEnabled = true;
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projection;
                    effect.World = transforms[mesh.ParentBone.Index] * modelMatrix;
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Picks uniformly among T's declared values using the shared random. Next's upper bound is
        /// exclusive, so the last value can also be picked. T must be an enum type, or
        /// Enum.GetValues throws.
        /// </summary>
        public static T RandomEnum<T>() {
            T[] values = (T[])Enum.GetValues(typeof(T));
            return values[random.Next(0, values.Length)];
        }

        /// <summary>
        /// Same, but with a caller-supplied Random, so a seeded generator gives a repeatable pick.
        /// </summary>
        public static T RandomEnum<T>(Random rand) {
            T[] values = (T[])Enum.GetValues(typeof(T));
            return values[rand.Next(0, values.Length)];
        }

        /// <summary>
        /// Returns to the galaxy view. Ship textures are released, the tax window is closed,
        /// planet-screen placement and any pending colony ship target are cancelled, and the
        /// planet, shipyard and combat screens are exited. PlanetScreen.instance is read without a
        /// null check at the start, so it must exist.
        /// </summary>
        internal static void SwitchToGalaxyScreen() {
            UnloadShipModels();
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }
            if (PlanetScreen.instance.IsActive) {
                PlanetScreen.instance.infrastructureBeingPlaced = null;
                if (PlanetScreen.instance.colonyShip != null) {
                    PlanetScreen.instance.colonyShip.coloniseOnArrival = false;
                    PlanetScreen.instance.colonyShip.coloniseAI = null;
                    PlanetScreen.instance.colonyShip = null;
                }
            }
            // The galaxy screen is added only if it is not already on the stack, so repeated
            // switches never stack two copies.
            GameScreen[] allScreens = Game1.reference.screenManager.GetScreens();
            bool galaxyisActive = false;
            for (int i = 0; i < allScreens.Length; i++) {
                if (allScreens[i].GetType() == typeof(GalaxyScreen)) {
                    galaxyisActive = true;
                }
                if (PlanetScreen.instance != null && allScreens[i] == PlanetScreen.instance) {
                    allScreens[i].ExitScreen();
                }
                if (ShipYardScreen.instance != null && allScreens[i] == ShipYardScreen.instance) {
                    allScreens[i].ExitScreen();
                }
                
                if (FleetCombat.instance != null && allScreens[i] == FleetCombat.instance) {
                    allScreens[i].ExitScreen();
                }
            }
            
            // Undoes the near depth of 1000 that SwitchToPlanetScreen sets.
            Shared.cameraPlanet.Viewport.MinDepth = 1;
            if (!galaxyisActive) {
                Game1.reference.screenManager.AddScreen(Game1.galaxyScreen, null);
            }
            Game1.galaxyScreen.justReOpened = true;

            // While tutorial popups remain, the galaxy camera's left-right rotation is set to 1.
            if (TutorialPopup.tutorials.Count > 0) {
                Shared.cameraGalaxy.leftrightRot = 1;
            }

            interactedWithMenu = true;
        }

        /// <summary>
        /// Opens the planet screen for the given star and planet. Any existing planet or shipyard
        /// screen is removed at once rather than exited, so the new screen is not stacked on an old
        /// one. instant adds the screen with AddScreenInstantly.
        /// </summary>
        internal static void SwitchToPlanetScreen(int starNumber, int planetNumber, bool instant = false) {
            UnloadShipModels();
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }
            // Records which planet to open and clears every pending placement and zoom target left
            // over from a previous visit.
            PlanetScreen.instance.openingPlanetNumber = planetNumber;
            PlanetScreen.instance.openingStarNumber = starNumber;
            PlanetScreen.instance.placingCity = false;
            PlanetScreen.instance.infrastructureBeingPlaced = null;
            PlanetScreen.instance.roadBeingPlaced = null;
            PlanetScreen.instance.openPlanetZoomToColony = null;
            PlanetScreen.instance.openPlanetZoomToDeposit = null;
            PlanetScreen.instance.openPlanetZoomToInfrastructure = null;
            GameScreen[] allScreens = Game1.reference.screenManager.GetScreens();
            for (int i = 0; i < allScreens.Length; i++) {
                if (PlanetScreen.instance != null && allScreens[i] == PlanetScreen.instance) {
                    Game1.reference.screenManager.RemoveScreen(allScreens[i]);
                }
                if (ShipYardScreen.instance != null && allScreens[i] == ShipYardScreen.instance) {
                    Game1.reference.screenManager.RemoveScreen(allScreens[i]);
                }
            }
            if (instant) {
                Game1.reference.screenManager.AddScreenInstantly(Game1.planetScreen, null);
            }
            else {
                Game1.reference.screenManager.AddScreen(Game1.planetScreen, null);
            }
            // Fixed starting pose looking straight down (updownRot ≈ −π/2).
            cameraPlanet.cameraPosition = new Vector3(1861280, 1249000, 1318208);
            cameraPlanet.updownRot = -1.57f;
            cameraPlanet.leftrightRot = -0f;
            cameraPlanet.Update(false);
            cameraPlanet.Viewport.MinDepth = 1000;
            interactedWithMenu = true;
            Game1.galaxyScreen.exportingResources = false;

            Game1.galaxyScreen.justReOpened = true;
            Shared.cameraPlanet.Update(false);
            // The buffer copy is taken after the final Update, so it matches the camera's current
            // matrices.
            PlanetScreen.instance.cameraPlanetBuffer = cameraPlanet.Clone();
        }

        /// <summary>
        /// Starts fleet combat at a star. The pending popup queue is set aside and replaced with an
        /// empty one for the battle, and CloseFleetCombat restores it. Both lists must be
        /// non-empty, because each fleet takes its owner from element 0.
        /// </summary>
        internal static void SwitchToFleetCombat(List<Ship> defenders, List<Ship> attackers, int star) {
            savedPopupQueue = MainUI.popupQueue;
            MainUI.popupQueue = new List<MainUI.PopupInfo>();
            UnloadShipModels();
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }
            Fleet attacker = new Fleet(attackers[0].owner, star, attackers);
            Fleet defender = new Fleet(defenders[0].owner, star, defenders);
            FleetCombat.instance.Start(defender, attacker, null);
            interactedWithMenu = true;
            Game1.galaxyScreen.exportingResources = false;

            Game1.galaxyScreen.justReOpened = true;
        }

        /// <summary>
        /// Same for a battle at a planet. planetCombatIsAt must be non-null, since its parent star
        /// supplies the star number.
        /// </summary>
        internal static void SwitchToFleetCombat(List<Ship> defenders, List<Ship> attackers, Planet planetCombatIsAt) {
            savedPopupQueue = MainUI.popupQueue;
            MainUI.popupQueue = new List<MainUI.PopupInfo>();
            UnloadShipModels();
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }
            bool planetIsOwned = planetCombatIsAt != null && planetCombatIsAt.owner == attackers[0].owner;
            Fleet attacker = new Fleet(attackers[0].owner, planetCombatIsAt.parentStar.starNumber, attackers);
            Fleet defender = new Fleet(defenders[0].owner, planetCombatIsAt.parentStar.starNumber, defenders);
            FleetCombat.instance.Start(defender, attacker, planetCombatIsAt);
            interactedWithMenu = true;
            Game1.galaxyScreen.exportingResources = false;

            Game1.galaxyScreen.justReOpened = true;
        }

        /// <summary>
        /// Same for a battle at a temporal rift, whose star supplies the star number.
        /// </summary>
        internal static void SwitchToFleetCombat(List<Ship> defenders, List<Ship> attackers, TemporalRift riftCombatIsAt) {
            savedPopupQueue = MainUI.popupQueue;
            MainUI.popupQueue = new List<MainUI.PopupInfo>();
            UnloadShipModels();
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }
            Fleet attacker = new Fleet(attackers[0].owner, riftCombatIsAt.star.starNumber, attackers);
            Fleet defender = new Fleet(defenders[0].owner, riftCombatIsAt.star.starNumber, defenders);
            FleetCombat.instance.Start(defender, attacker, riftCombatIsAt);
            interactedWithMenu = true;
            Game1.galaxyScreen.exportingResources = false;

            Game1.galaxyScreen.justReOpened = true;
        }

        /// <summary>
        /// Settles the world after fleet combat. It updates revenant and rift counters, declares
        /// war if needed and applies morale loss for lost crewed modules. It hands captured ships
        /// to their new side, strips structures and planet ships, and removes lost buildings,
        /// captains and ships. Finally it regroups survivors and retreaters into new fleets, sends
        /// surviving revenants on and returns to the right screen.
        /// </summary>
        public static void CloseFleetCombat(Fleet attackingFleet, Fleet defendingFleet, Planet planet, List<Ship> ships, TemporalRift rift) {
            List<Ship> attackers = attackingFleet.ships;
            List<Ship> defenders = defendingFleet.ships;
            int attackerRace = attackingFleet.owner;
            int defenderRace = defendingFleet.owner;
            List<Ship> attackersRetreated = new List<Ship>();
            List<Ship> defendersRetreated = new List<Ship>();
            List<Ship> diedDealingDamage = new List<Ship>();
            int newFleetsStars = defendingFleet.startStar;
            // A revenant attack counts as survived when no living ship in the attacking fleet
            // belongs to any race other than the defender; ships the defender captured count as
            // the defender's.
            if (Level.races[attackerRace].revenant) {
                if (defenderRace >= 0) {
                    bool victory = true;
                    for (int i = 0; i < attackingFleet.ships.Count; i++) {
                        if (attackingFleet.ships[i].state == Ship.ShipState.Alive && attackingFleet.ships[i].owner != defenderRace) {
                            victory = false;
                        }
                    }
                    if (victory) {
                        Level.races[defenderRace].revenantAttacksSurvived++;
                    }
                }
            }
            // A fight at a rift counts as an investigation for each side that has a valid race
            // index.
            if (rift != null) {
                if (attackerRace >= 0) {
                    Level.races[attackerRace].riftsInvestigated++;
                }
                if (defenderRace >= 0) {
                    Level.races[defenderRace].riftsInvestigated++;
                }
            }
            for (int i = 0; i < ships.Count; i++) {
                ships[i].Reset();
            }
            // Outside rifts and revenant fights, a fight between races not at war makes the
            // defender declare war on the attacker.
            if (!Level.RacesAtWar(attackerRace, defenderRace) && !Level.races[attackerRace].revenant && !Level.races[defenderRace].revenant && rift == null) {
                Diplomacy.DeclareWar(defenderRace, attackerRace, true);
            }
            // At an owned planet, every ship that is not alive (destroyed or retreated) is
            // checked. Each MoraleHitOnDestruction effect adds one to races and its strength to
            // total, and the last such module names the message. Effects of strength 5 and 3 give
            // races = 2, a plural module name and an 8% hit through ApplyGlobalMoraleHit for the
            // ship's owner.
            if (planet != null && planet.exists && planet.owner >= 0) {
                for (int i = 0; i < ships.Count; i++) {
                    if (ships[i].state != Ship.ShipState.Alive) {
                        int races = 0;
                        int total = 0;
                        string moduleName = "";
                        for (int j = 0; j < ships[i].modules.Count; j++) {
                            for (int k = 0; k < ships[i].modules[j].passiveEffect.Count; k++) {
                                if (ships[i].modules[j].passiveEffect[k] == Module.PassiveEffect.MoraleHitOnDestruction) {
                                    races++;
                                    total += (int)ships[i].modules[j].effectStrengthPassive[k];
                                    moduleName = ships[i].modules[j].name;
                                }
                            }
                        }
                        if (races > 0) {
                            string eventHeadline = ships[i].name + " Destroyed!";
                            string pluralisation = "";
                            if (races > 1) {
                                pluralisation = "s";
                            }
                            string eventDescription = "The " + ships[i].name + " has been destroyed, killing thousands of citizens living aboard " + races +
                                " " + moduleName + pluralisation + " on the vessel. News of the incident has shocked your citizens, permanently reducing the morale on all planets in the star system by " + total + "%";
                            planet.ApplyGlobalMoraleHit(total, ships[i].owner, eventHeadline, eventDescription);
                        }
                    }
                }
            }
            // Structures, non-ships and planet ships in the defenders' list that are owned by the
            // attacking race are marked destroyed. Living ships there that now belong to the
            // attacker were captured: they move to the attackers' list with their captain and are
            // recorded for tech learning. The i-- after RemoveAt keeps the loop from skipping the
            // next ship.
            for (int i = 0; i < defenders.Count; i++) {
                if (defenders[i].shipClass == Ship.ShipClass.Structure || defenders[i].notAShip || defenders[i].isPlanet) {
                    if (defenders[i].owner == attackerRace) {
                        defenders[i].state = Ship.ShipState.Destroyed;
                    }
                    continue;
                }
                if (defenders[i].state != Ship.ShipState.Alive) {
                    continue;
                }
                if (defenders[i].owner != attackerRace) {
                    continue;
                }
                if (defenders[i].captain != null) {
                    Level.races[defenderRace].shipCaptains.Remove(defenders[i].captain);
                    Level.races[attackerRace].shipCaptains.Add(defenders[i].captain);
                }
                attackers.Add(defenders[i]);
                diedDealingDamage.Add(defenders[i]);
                defenders.RemoveAt(i--);
            }
            // Mirror of the loop above, for ships the defender captured.
            for (int i = 0; i < attackers.Count; i++) {
                if (attackers[i].shipClass == Ship.ShipClass.Structure || attackers[i].notAShip || attackers[i].isPlanet) {
                    if (attackers[i].owner == defenderRace) {
                        attackers[i].state = Ship.ShipState.Destroyed;
                    }
                    continue;
                }
                if (attackers[i].state != Ship.ShipState.Alive) {
                    continue;
                }
                if (attackers[i].owner != defenderRace) {
                    continue;
                }
                if (attackers[i].captain != null) {
                    Level.races[attackerRace].shipCaptains.Remove(attackers[i].captain);
                    Level.races[defenderRace].shipCaptains.Add(attackers[i].captain);
                }
                defenders.Add(attackers[i]);
                diedDealingDamage.Add(attackers[i]);
                attackers.RemoveAt(i--);
            }
            // Each captured ship's new owner learns tech from it at 0.5 when systems analysis is
            // enabled.
            for (int i = 0; i < diedDealingDamage.Count; i++) {
                if (Level.races[diedDealingDamage[i].owner].enableSystemsAnalysis) {
                    Level.races[diedDealingDamage[i].owner].LearnTechFrom(diedDealingDamage[i], 0.5f);
                }
            }
            // Structures, non-ships and planet ships never join the resulting fleets.
            for (int i = 0; i < attackers.Count; i++) {
                if (attackers[i].shipClass == Ship.ShipClass.Structure || attackers[i].notAShip || attackers[i].isPlanet) {
                    attackers.Remove(attackers[i--]);
                }
            }
            for (int i = 0; i < defenders.Count; i++) {
                // A planet ship's first shield HP becomes the planet's stored energy, or 0 if it
                // has no shields. planet must be non-null whenever such a ship is among the
                // defenders.
                if (defenders[i].isPlanet) {
                    if (defenders[i].shields == null || defenders[i].shields.Count == 0) {
                        planet.energyStored = 0;
                    }
                    else {
                        planet.energyStored = (int)defenders[i].shields[0].currentHP;
                    }
                }
                if (defenders[i].shipClass == Ship.ShipClass.Structure || defenders[i].notAShip || defenders[i].isPlanet) {
                    defenders.Remove(defenders[i--]);
                }
            }
            for (int i = 0; i < attackers.Count; i++) {
                if (attackers[i].state == Ship.ShipState.Retreated) {
                    attackersRetreated.Add(attackers[i]);
                }
            }
            for (int i = 0; i < defenders.Count; i++) {
                if (defenders[i].state == Ship.ShipState.Retreated) {
                    defendersRetreated.Add(defenders[i]);
                }
            }

            // Buildings carried by lost ships are demolished from the planet's infrastructure and
            // colonies by reference. If any were removed, the star's shipyard is looked up again.
            if (planet != null) {
                bool removedInfra = false;
                for (int i = 0; i < ships.Count; i++) {
                    if (ships[i].buildings == null) {
                        continue;
                    }
                    if (ships[i].state == Ship.ShipState.Alive) {
                        continue;
                    }
                    for (int j = 0; j < ships[i].buildings.Count; j++) {
                        for (int k = 0; k < planet.infrastructure.Count; k++) {
                            if (planet.infrastructure[k].building == ships[i].buildings[j]) {
                                planet.DemolishInfrastructureInSquare(planet.infrastructure[k].sq);
                                removedInfra = true;
                            }
                        }
                        for (int k = 0; k < planet.colonies.Count; k++) {
                            List<Building> blist = planet.colonies[k].BuildingList();
                            for (int l = 0; l < blist.Count; l++) {
                                if (blist[l] == ships[i].buildings[j]) {
                                    planet.colonies[k].DestroyBuilding(blist[l], false, true);
                                    removedInfra = true;
                                }
                            }
                        }
                    }
                }
                if (removedInfra) {
                    planet.parentStar.FindShipyard();
                }
            }
            // Lost ships are collected once each, then taken out of every fleet and out of the
            // combat lists. A captain is removed from the race's roster unless captainSafety is
            // set, and is unassigned from the ship in both cases.
            List<Ship> oldShips = new List<Ship>();
            for (int i = 0; i < attackers.Count; i++) {
                if (attackers[i].state == Ship.ShipState.Alive || oldShips.Contains(attackers[i]))
                {
                    continue;
                }
                oldShips.Add(attackers[i]);
            }
            for (int i = 0; i < defenders.Count; i++) {
                if (defenders[i].state == Ship.ShipState.Alive || oldShips.Contains(defenders[i])) {
                    continue;
                }
                oldShips.Add(defenders[i]);
            }
            for (int i = 0; i < oldShips.Count; i++) {
                for (int j = 0; j < Level.fleets.Count; j++) {
                    Level.fleets[j].RemoveShip(oldShips[i]);
                }
                if (attackers.Contains(oldShips[i])) {
                    attackers.Remove(oldShips[i]);
                    if (oldShips[i].captain != null) {
                        if (!oldShips[i].captainSafety) {
                            Level.races[attackerRace].shipCaptains.Remove(oldShips[i].captain);
                            MainUI.uiUpdateShipCaptains = true;
                        }
                        oldShips[i].captain = null;
                    }
                }
                if (defenders.Contains(oldShips[i])) {
                    defenders.Remove(oldShips[i]);
                    if (oldShips[i].captain != null) {
                        if (!oldShips[i].captainSafety) {
                            Level.races[defenderRace].shipCaptains.Remove(oldShips[i].captain);
                            MainUI.uiUpdateShipCaptains = true;
                        }
                        oldShips[i].captain = null;
                    }
                }
            }

            for (int i = 0; i < Level.fleets.Count; i++) {
                for (int j = 0; j < Level.fleets[i].ships.Count; j++) {
                    if (Level.fleets[i].ships[j].state != Ship.ShipState.Alive) {
                        oldShips.Add(Level.fleets[i].ships[j]);
                    }
                }
            }
            // Surviving ships are also taken out of every existing fleet so they can be regrouped
            // into new fleets below. Fleets left empty are then deleted.
            for (int i = 0; i < attackers.Count; i++) {
                for (int j = 0; j < Level.fleets.Count; j++) {
                    Level.fleets[j].RemoveShip(attackers[i]);
                }
            }
            for (int i = 0; i < defenders.Count; i++) {
                for (int j = 0; j < Level.fleets.Count; j++) {
                    Level.fleets[j].RemoveShip(defenders[i]);
                }
            }
            for (int i = 0; i < Level.fleets.Count; i++) {
                if (Level.fleets[i].ships.Count == 0) {
                    Level.fleets.RemoveAt(i--);
                }
            }
            // New fleets form at the rift's star, else at the planet's star, else at the defending
            // fleet's start star.
            if (rift != null) {
                newFleetsStars = rift.star.starNumber;
            }
            else if (planet != null) {
                newFleetsStars = planet.parentStar.starNumber;
            }
            // Retreated ships become alive again, in fleets of their own.
            Fleet retreateeFleet = new Fleet(attackerRace, newFleetsStars, attackersRetreated);
            Fleet retreateeFleet2 = new Fleet(defenderRace, newFleetsStars, defendersRetreated);

            for (int i = 0; i < retreateeFleet.ships.Count; i++) {
                retreateeFleet.ships[i].state = Ship.ShipState.Alive;
            }

            for (int i = 0; i < retreateeFleet2.ships.Count; i++) {
                retreateeFleet2.ships[i].state = Ship.ShipState.Alive;
            }
            // Retreaters head for the nearest star (by distance from the fleet's location) that
            // holds an existing planet of their owner, skipping the battle planet's star. If there
            // is no such star, the retreat fleet is not added to Level.fleets.
            if (attackersRetreated.Count > 0) {
                float dist = float.MaxValue;
                int targetStar = -1;
                for (int i = 0; i < Level.galaxy.stars.Count; i++) {
                    if (planet != null && planet.parentStar.starNumber == i) {
                        continue;
                    }
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++) {
                        if (targetStar != i && Level.galaxy.stars[i].planets[j].exists && Level.galaxy.stars[i].planets[j].owner == attackersRetreated[0].owner) {
                            float newDist = Vector3.Distance(Level.galaxy.stars[i].StarPosition, retreateeFleet.currentLoc);
                            if (newDist < dist) {
                                targetStar = i;
                                dist = newDist;
                            }
                        }
                    }
                }
                if (targetStar >= 0) {
                    retreateeFleet.SetDestination(targetStar);
                    Level.fleets.Add(retreateeFleet);
                    retreateeFleet.AdvanceOneTurn();
                }
            }
            // Same search for the defenders' retreaters.
            if (defendersRetreated.Count > 0) {
                float dist = float.MaxValue;
                int targetStar = -1;
                for (int i = 0; i < Level.galaxy.stars.Count; i++) {
                    if (planet != null && planet.parentStar.starNumber == i) {
                        continue;
                    }
                    for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++) {
                        if (targetStar != i && Level.galaxy.stars[i].planets[j].exists && Level.galaxy.stars[i].planets[j].owner == defendersRetreated[0].owner) {
                            float newDist = Vector3.Distance(Level.galaxy.stars[i].StarPosition, retreateeFleet2.currentLoc);
                            if (newDist < dist) {
                                targetStar = i;
                                dist = newDist;
                            }
                        }
                    }
                }
                if (targetStar >= 0) {
                    retreateeFleet2.SetDestination(targetStar);
                    Level.fleets.Add(retreateeFleet2);
                    retreateeFleet2.AdvanceOneTurn();
                }
            }
            for (int i = 0; i < Level.fleets.Count; i++) {
                if (Level.fleets[i].ships.Count == 0) {
                    Level.fleets.RemoveAt(i--);
                }
            }
            // Living attacking ships of a revenant race are sent on to the rift's target or to the
            // battle planet. They are removed from both sides' lists so they are not regrouped.
            List<Ship> shipsToSend = new List<Ship>();
            for (int i = 0; i < attackingFleet.ships.Count; i++) {
                if (attackingFleet.ships[i].state != Ship.ShipState.Alive || !Level.races[attackingFleet.ships[i].owner].revenant || attackingFleet.ships[i].notAShip) {
                    continue;
                }
                shipsToSend.Add(attackingFleet.ships[i]);
            }
            if (shipsToSend.Count > 0) {
                if (rift != null) {
                    Shared.DispatchRevenants(shipsToSend, rift);
                }
                else if (planet != null) {
                    Shared.DispatchRevenants(shipsToSend, planet.planetNumber, planet.parentStar.starNumber, planet.parentStar.starNumber, false);
                }
            }
            for (int i = 0; i < shipsToSend.Count; i++) {
                attackers.Remove(shipsToSend[i]);
                defenders.Remove(shipsToSend[i]);
            }
            // The remaining ships on each side form a fleet at the battle star, and then all
            // fleets are dispatched.
            Fleet remainderFleet = new Fleet(attackerRace, newFleetsStars, attackers);
            Fleet remainderFleet2 = new Fleet(defenderRace, newFleetsStars, defenders);
            Level.fleets.Add(remainderFleet2);
            defendingFleet.SetDestination(newFleetsStars);
            defendingFleet.AdvanceOneTurn();
            Level.fleets.Add(remainderFleet);
            defendingFleet.SetDestination(newFleetsStars);
            defendingFleet.AdvanceOneTurn();
            Level.DispatchFleets();
            // Modules, weapons and stats are recomputed for every ship that fought.
            for (int i = 0; i < ships.Count; i++) {
                ships[i].UpdateModulesAndWeaponsAttached();
                ships[i].UpdateStats();
            }
            interactedWithMenu = true;
            // The combat screen is removed. If a planet screen is open, its hostile and system
            // windows are refreshed; otherwise the galaxy screen is shown.
            GameScreen[] allScreens = Game1.reference.screenManager.GetScreens();
            bool planetScreen = false;
            for (int i = 0; i < allScreens.Length; i++) {
                if (PlanetScreen.instance != null && allScreens[i] == PlanetScreen.instance) {
                    planetScreen = true;
                }
                if (ShipYardScreen.instance != null && allScreens[i] == ShipYardScreen.instance) {
                }
                if (FleetCombat.instance != null && allScreens[i] == FleetCombat.instance) {
                    Game1.reference.screenManager.RemoveScreen(FleetCombat.instance);
                }
            }
            if (planetScreen) {
                if (PlanetScreen.instance.hostileWindow.activated) {
                    PlanetScreen.instance.hostileWindow.Activate(PlanetScreen.instance.hostileWindow.planet);
                }
                if (Game1.galaxyScreen.systemWindow.activated) {
                    Game1.galaxyScreen.systemWindow.UpdateShipsEtc();
                }
            }
            if (!planetScreen)
            {
                Shared.SwitchToGalaxyScreen();
            }
            UnloadShipModels();
            // The set-aside popups return only when there were any; otherwise the empty queue from
            // SwitchToFleetCombat stays.
            if (savedPopupQueue != null && savedPopupQueue.Count > 0)
            {
                MainUI.popupQueue = savedPopupQueue;
                savedPopupQueue = null;
            }
            // Mission progress is checked here only when the combat did not happen during the
            // end-turn method.
            if (!Shared.executingEndTurnMethod) {
                if (Level.singleplayerMission.realMission) {
                    Level.singleplayerMission.Evaluate(false);
                }
            }
            MainUI.uiUpdatePlanetEmpire = true;
            MainUI.uiUpdatePlanetLeader = true;
            MainUI.uiUpdateShipCaptains = true;
        }

        /// <summary>
        /// Rift form: targets the planet near the rift and always issues the threat.
        /// </summary>
        public static void DispatchRevenants(List<Ship> ships, TemporalRift rift) {
            DispatchRevenants(ships, rift.nearPlanet, rift.star.starNumber, rift.nearStar, true);
        }

        /// <summary>
        /// Sends revenant ships from the rift star to attack a planet, but only when that planet is
        /// owned. If the owner is the local player's race and it has no galaxy AI, the threat is
        /// queued as a diplomacy event for the end-turn cleanup. Otherwise a warning popup goes to
        /// the taskbar.
        /// </summary>
        public static void DispatchRevenants(List<Ship> ships, int riftNearPlanet, int riftStarStarNumber, int riftNearStar, bool issueThreat) {
            Planet planetat = Level.galaxy.stars[riftNearStar].planets[riftNearPlanet];
            int planetcolonisedby = planetat.owner;
            if (planetcolonisedby < 0) {
                return;
            }
            if (issueThreat) {
                if (planetcolonisedby == Level.myRace && Level.races[Level.myRace].galaxyAI == null) {
                    Diplomacy.Event diplomacyEvent = new Diplomacy.Event();
                    diplomacyEvent.firstContactCondition = Diplomacy.Event.FirstContactCondition.PlanetInRange;
                    diplomacyEvent.firstContactFavour = 0;
                    diplomacyEvent.raceOrigin = Level.revenants.number;
                    diplomacyEvent.raceTarget = planetcolonisedby;
                    diplomacyEventQueue.Add(diplomacyEvent);
                }
                else {
                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddRightButton("OK", DialogResult.CLOSE);
                    popupInfo.AddTitle("Revenant Attack Fleet!", 16, true);
                    popupInfo.AddImage(Race.raceImages[Level.revenants.name].diplomat, 0.2f, false, new Vector2(0.05f, 0.1f));
                    string diploText = "A Revenant attack force has emerged from a temporal rift and is heading toward the " + Level.galaxy.stars[riftNearStar].name + " system. A threatening transmission has been detected from the Revenants to " + Level.races[planetcolonisedby].properName;
                    popupInfo.AddJingle("Jingle War Negative", 0.5f);
                    popupInfo.AddText(diploText, 12, true, 0.05f, 0.90f);
                    MainUI.taskBar.AddPopup(TaskBar.TaskbarType.Warning, popupInfo, false);
                }
            }
            // Each ship gets a fake fleet origin and destination plus attack orders, and is set to
            // die after bombing the planet.
            for (int i = 0; i < ships.Count; i++) {
                ships[i].fakeFleetStarDest = riftNearStar;
                ships[i].fakeFleetStarOrig = riftStarStarNumber;
                Level.globalSendShips.Add(ships[i]);
                ships[i].attackOnArrival = true;
                ships[i].attackPlanet = riftNearPlanet;
                ships[i].attackingRace = planetcolonisedby;
                ships[i].dieOnBombPlanet = true;
            }
            // After dispatch, every revenant fleet advances a turn at once.
            Level.DispatchFleets();
            for (int i = 0; i < Level.fleets.Count; i++) {
                if (Level.fleets[i].owner == Level.revenants.number) {
                    Level.fleets[i].AdvanceOneTurn();
                }
            }
        }

        /// <summary>
        /// Activates the shipyard screen for shipyard, closes the ship info window and adds the
        /// screen. With a null shipyard, only interactedWithMenu is set.
        /// </summary>
        public static void OpenShipyard(Shipyard shipyard, Planet previousPlanetOptional = null) {
            if (shipyard != null) {
                UnloadShipModels();
                if (MainUI.taxWindow.activated) {
                    MainUI.taxWindow.Close();
                }
                Game1.shipyardScreen.Activate(shipyard, previousPlanetOptional);
                if (Game1.galaxyScreen.shipInfoWindow.shouldDraw) {
                    Game1.galaxyScreen.shipInfoWindow.Close(GameOptions.timerWindowAnimationFrames);
                }
                Game1.reference.screenManager.AddScreen(Game1.shipyardScreen, null);
            }
            interactedWithMenu = true;
        }

        /// <summary>
        /// Angles are in degrees. Concatenate applies its first argument first, so the result turns
        /// about X, then Y, then Z.
        /// </summary>
        public static Microsoft.Xna.Framework.Quaternion GetQuaternionFromEulerAngles(Vector3 rotations) {
            Quaternion rotationX = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(rotations.X));
            Quaternion rotationY = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(rotations.Y));
            Quaternion rotationZ = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(rotations.Z));
            Quaternion final = Quaternion.Concatenate(rotationX, rotationY);
            final = Quaternion.Concatenate(final, rotationZ);
            return final;
        }

        /// <summary>
        /// Builds an orthonormal basis whose third row is vDirection and converts it to a
        /// quaternion. A downward direction is mirrored upward first, and a 180° turn about Right
        /// is appended at the end. For (0, 0, 1) the basis is the identity and so is the result. A
        /// direction straight along ±Y, or a zero vector, makes the first cross product zero, and
        /// the result is not a number.
        /// </summary>
        public static Quaternion GenerateRotationFromDirectionVector(Vector3 vDirection) {
            // We need at first to normalize our vector vDirection.
            vDirection = Vector3.Normalize(vDirection);
            bool flipped = false;
            if (vDirection.Y < 0) {
                vDirection.Y *= -1;
                flipped = true;
            }
            // Build an arbitrary vector v at first we built the vector in (0,1,0).
            Vector3 v = new Vector3(0, 1, 0);
            // At secund we apply a vectorial product betwen v and the normalized vDirection.
            Vector3 vVecProd = Vector3.Cross(v, vDirection);
            vVecProd.Normalize();

            // Again we make a vectorial product.
            v = Vector3.Cross(vDirection, vVecProd);
            v.Normalize();

            /* We have our rotation matrix built from us, and we use it for rotating our
            "terrain up" vector to direction of our "weapon". */
            Matrix m = new Matrix(vVecProd.X, vVecProd.Y, vVecProd.Z, 0f,
                v.X, v.Y, v.Z, 0f,
                vDirection.X, vDirection.Y, vDirection.Z, 0f,
                0f, 0f, 0f, 1f);

            // having the matrix, we can build our quaternion.
            Quaternion q = Quaternion.Identity;
            // Trace formula for a rotation matrix, valid while the trace is above −1.
            q.W = (float)(Math.Sqrt(1f + m.M11 + m.M22 + m.M33) / 2f);
            double w4 = (q.W * 4.0);
            q.X = (float)((m.M32 - m.M23) / w4);
            q.Y = (float)((m.M13 - m.M31) / w4);
            q.Z = (float)((m.M21 - m.M12) / w4);
            if (flipped) {
                var additive = Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(180));
                q = Quaternion.Concatenate(q, additive);
            }
            return q;
        }

        /// <summary>
        /// Returns the rotation by the angle between the two vectors, about their cross product.
        /// Exactly equal inputs give identity. A target with negative Y is first mapped to (−x, −y,
        /// z), and a 180° turn about Forward is appended. Opposite vectors give a zero cross
        /// product and a result that is not a number.
        /// </summary>
        public static Quaternion GetQuaternionBetweenTwoVectors(Vector3 source, Vector3 target) {
            if (source.Equals(target))
            {
                return Quaternion.Identity;
            }
            bool flipped = false;
            if (target.Y < 0) {
                Matrix rotation = Matrix.CreateRotationY(MathHelper.ToRadians(180));
                target = Vector3.Transform(target, rotation);
                target.Y *= -1;
                target.Z *= -1;
                flipped = true;
            }
            source.Normalize();
            target.Normalize();
            float d = Vector3.Dot(source, target);
            double angle = Math.Acos(d);
            Vector3 cross = Vector3.Cross(source, target);
            cross.Normalize();
            Quaternion quat = Quaternion.CreateFromAxisAngle(cross, (float)angle);
            if (flipped) {
                Quaternion additive = Quaternion.CreateFromAxisAngle(Vector3.Forward, MathHelper.ToRadians(180));
                quat = Quaternion.Concatenate(quat, additive);
            }
            return quat;
        }

        /// <summary>
        /// Swing-twist split. The twist keeps the quaternion's vector part projected onto
        /// direction, with the same W; the returned swing is rotation times the twist's conjugate.
        /// direction must be non-zero.
        /// </summary>
        public static Quaternion RestrictQuaternionInAxis(Quaternion rotation, Vector3 direction) {
            Quaternion axisComponent = Quaternion.Identity;
            Quaternion dirComponent = Quaternion.Identity;
            Vector3 r = new Vector3(rotation.X, rotation.Y, rotation.Z);
            Vector3 p = ProjectVectorOnAnotherVector(r, direction);
            dirComponent = new Quaternion(p.X, p.Y, p.Z, rotation.W);
            dirComponent.Normalize();
            Quaternion invDirection = dirComponent;
            invDirection.Conjugate();
            axisComponent = rotation * invDirection;
            // Concatenating with identity leaves the value unchanged.
            axisComponent = Quaternion.Concatenate(axisComponent, Quaternion.Identity);
            return axisComponent;
        }

        /// <summary>
        /// Projects vec onto other as other × (vec·other)/(other·other). (3, 4, 0) on (2, 0, 0)
        /// gives 6/4 = 1.5, so (3, 0, 0). A zero other divides 0 by 0.
        /// </summary>
        public static Vector3 ProjectVectorOnAnotherVector(Vector3 vec, Vector3 other) {
            float dotVecother = Vector3.Dot(vec, other);
            float dotOtherOther = Vector3.Dot(other, other);
            float result = dotVecother / dotOtherOther;
            Vector3 projected = other * result;
            return projected;
        }

        /// <summary>
        /// Builds a rotation from target and a helper up axis a, which is (0, 1, 0) whichever
        /// branch runs. c and b complete the basis, and fixed extra yaw, pitch and roll in degrees
        /// are appended. When target is exactly ±X or ±a after normalising, special fixed bases are
        /// used.
        /// </summary>
        public static Quaternion GetQuaternionBetweenNormalAndDirectionVector(Vector3 source, Vector3 target) {
            target.Normalize();
            Vector3 a = Vector3.Up; // normal always points up in local space
            if (Math.Abs(target.X) < Math.Abs(target.Y) && Math.Abs(target.X) < Math.Abs(target.Y)) {
                a = Vector3.UnitY;
            }
            if (Math.Abs(target.Y) < Math.Abs(target.X) && Math.Abs(target.Y) < Math.Abs(target.Z)) {
                a = Vector3.UnitY;
            }
            if (Math.Abs(target.Z) < Math.Abs(target.Y) && Math.Abs(target.Z) < Math.Abs(target.X)) {
                a = Vector3.UnitY;
            }
            Vector3 c = Vector3.Cross(target, a);
            Vector3 b = Vector3.Cross(target, c);
            float yaw = 0;
            float pitch = 0;
            float roll = 0;
            if (target == Vector3.UnitX) {
                c = Vector3.UnitZ;
                b = Vector3.UnitY;
                yaw = 0f;
                pitch = 90f;
                roll = 180f;
            }
            else if (target == -Vector3.UnitX) {
                c = Vector3.UnitZ;
                b = Vector3.UnitY;
                yaw = 0f;
                pitch = -90f;
                roll = -90f;
            }
            else if (target == a) {
                c = Vector3.UnitX;
                b = Vector3.UnitZ;
                yaw = 180f;
                roll = 180f;
                pitch = 180;
            }
            else if (target == -a) {
                c = -Vector3.UnitX;
                b = -Vector3.UnitZ;
                yaw = 0f;
                roll = -90f;
                pitch = 0f;
            }
            else {
                pitch = 90f;
                roll = -90f;
            }
            c.Normalize();
            b.Normalize();

            float xx = 0;
            float xy = 0;
            float xz = 0;
            float yx = 0;
            float yy = 0;
            float yz = 0;
            float zx = 0;
            float zy = 0;
            float zz = 0;

            xx = target.X;
            xy = c.X;
            xz = b.X;
            yx = target.Y;
            yy = c.Y;
            yz = b.Y;
            zx = target.Z;
            zy = c.Z;
            zz = b.Z;

            // Rows are target, c and b. They are turned into a quaternion and normalised before
            // the extra rotations are applied.
            Matrix m = new Matrix(xx, yx, zx, 0f, xy, yy, zy, 0f, xz, yz, zz, 0f, 0f, 0f, 0f, 1f);
            Quaternion q = Quaternion.CreateFromRotationMatrix(m);
            q.Normalize();

            if (yaw != 0) {
                q = Quaternion.Concatenate(q, Quaternion.CreateFromAxisAngle(a, MathHelper.ToRadians(yaw)));
            }
            if (pitch != 0) {
                q = Quaternion.Concatenate(q, Quaternion.CreateFromAxisAngle(c, MathHelper.ToRadians(pitch)));
            }
            if (roll != 0) {
                q = Quaternion.Concatenate(q, Quaternion.CreateFromAxisAngle(b, MathHelper.ToRadians(roll)));
            }
            return q;
        }

        /// <summary>
        /// Sets each element whose magnitude is below 0.0001 to exactly zero, clearing float noise
        /// such as the −4.4e-8 that cos(π/2) gives in single precision.
        /// </summary>
        public static Matrix CorrectRoundingErrors(Matrix inputMatrix) {
            if (Math.Abs(inputMatrix.M11) < 0.0001)
                inputMatrix.M11 = 0;
            if (Math.Abs(inputMatrix.M12) < 0.0001)
                inputMatrix.M12 = 0;
            if (Math.Abs(inputMatrix.M13) < 0.0001)
                inputMatrix.M13 = 0;
            if (Math.Abs(inputMatrix.M14) < 0.0001)
                inputMatrix.M14 = 0;
            if (Math.Abs(inputMatrix.M21) < 0.0001)
                inputMatrix.M21 = 0;
            if (Math.Abs(inputMatrix.M22) < 0.0001)
                inputMatrix.M22 = 0;
            if (Math.Abs(inputMatrix.M23) < 0.0001)
                inputMatrix.M23 = 0;
            if (Math.Abs(inputMatrix.M24) < 0.0001)
                inputMatrix.M24 = 0;
            if (Math.Abs(inputMatrix.M31) < 0.0001)
                inputMatrix.M31 = 0;
            if (Math.Abs(inputMatrix.M32) < 0.0001)
                inputMatrix.M32 = 0;
            if (Math.Abs(inputMatrix.M33) < 0.0001)
                inputMatrix.M33 = 0;
            if (Math.Abs(inputMatrix.M34) < 0.0001)
                inputMatrix.M34 = 0;
            if (Math.Abs(inputMatrix.M41) < 0.0001)
                inputMatrix.M41 = 0;
            if (Math.Abs(inputMatrix.M42) < 0.0001)
                inputMatrix.M42 = 0;
            if (Math.Abs(inputMatrix.M43) < 0.0001)
                inputMatrix.M43 = 0;
            if (Math.Abs(inputMatrix.M44) < 0.0001)
                inputMatrix.M44 = 0;
            return inputMatrix;
        }

        /// <summary>
        /// Applies source first and then the turn about axis (in degrees), normalising the result.
        /// A zero axis makes the result not a number.
        /// </summary>
        public static Quaternion RotateAroundAxisDegrees(Quaternion source, Vector3 axis, float angle) {
            axis.Normalize();
            Quaternion normRotation = Quaternion.CreateFromAxisAngle(axis, MathHelper.ToRadians(angle));
            normRotation.Normalize();
            Quaternion final = source;
            final = Quaternion.Concatenate(final, normRotation);
            final.Normalize();
            return final;
        }

        /// <summary>
        /// Returns target × conjugate(source). For a unit source, concatenating source with the
        /// result gives target.
        /// </summary>
        public static Quaternion CalculateDifferenceInRotations(Quaternion source, Quaternion target) {
            Quaternion difference = Quaternion.Identity;
            Quaternion normSource = source;
            normSource.Conjugate();
            difference = Quaternion.Concatenate(normSource, target);
            difference.Normalize();
            return difference;
        }

        /// <summary>
        /// Same lighting rig as the matrix-rotation DrawBasicModel, but with a flat grey ambient of
        /// 0.75 that lifts the shadowed sides. model must be non-null and use BasicEffects.
        /// </summary>
        public static void DrawHighlightedModel(Camera camera, Model model, float scale, float alpha, Vector3 modelPosition, Matrix rotationMatrix) {
            Matrix scaleMatrix = Matrix.CreateScale(scale);
            Matrix modelMatrix = scaleMatrix * rotationMatrix * Matrix.CreateTranslation(modelPosition);
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.PreferPerPixelLighting = true;
                    Matrix lighteffectRotation = Matrix.CreateRotationX(3.783629f) * Matrix.CreateRotationY(0.5104436f) * Matrix.CreateRotationZ(2.893629f);
                    Vector3 lightDirection = new Vector3(-0.526f, -0.573f, -0.627f);
                    Vector3 lightDirection2 = new Vector3(0.719f, 0.342f, 0.604f);
                    Vector3 lightDirection3 = new Vector3(0.454f, -0.766f, 0.454f);
                    lightDirection = Vector3.Transform(lightDirection, lighteffectRotation);
                    lightDirection2 = Vector3.Transform(lightDirection2, lighteffectRotation);
                    lightDirection3 = Vector3.Transform(lightDirection3, lighteffectRotation);

                    effect.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f) * 1.5f;
                    effect.DiffuseColor = new Vector3(1, 1, 1) * 1.5f;
                    effect.SpecularColor = new Vector3(0.275f, 0.21f, 0.103999995f) * 1.5f;
                    effect.SpecularPower = 27;
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = new Vector3(1, 0.96f, 0.807f) * 1.5f;
                    effect.DirectionalLight0.Direction = lightDirection;
                    effect.DirectionalLight0.SpecularColor = new Vector3(1, 0.96f, 0.807f) * 1.5f;
                    effect.DirectionalLight1.Enabled = true;
                    effect.DirectionalLight1.DiffuseColor = new Vector3(0.5784f, 0.456f, 0.2442f) * 1.5f;
                    effect.DirectionalLight1.Direction = lightDirection2;
                    effect.DirectionalLight1.SpecularColor = new Vector3(0f, 0f, 0f) * 1.5f;
                    effect.DirectionalLight2.Enabled = true;
                    effect.DirectionalLight2.DiffuseColor = new Vector3(0.323f, 0.36f, 0.392f) * 1.5f;
                    effect.DirectionalLight2.Direction = lightDirection3;
                    effect.DirectionalLight2.SpecularColor = new Vector3(0.32f, 0.36f, 0.393f) * 1.5f;
                    effect.EmissiveColor = Vector3.Zero;
                    effect.Alpha = alpha;
                    effect.TextureEnabled = true;
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projection;
                    effect.World = transforms[mesh.ParentBone.Index] * modelMatrix;
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Closest point to P on segment AB: t projects P onto the line and is clamped to the ends.
        /// A (0,0,0), B (10,0,0) and P (4,3,0) give t = 0.4 and (4,0,0); P (−2,1,0) gives A. When A
        /// equals B, t is not a number, neither comparison holds, and the result is not a number.
        /// </summary>
        public static Vector3 GetNearestPointToLine(Vector3 A, Vector3 B, Vector3 P) {
            Vector3 AP = P - A;
            Vector3 AB = B - A;
            float AB2 = AB.LengthSquared();
            float APAB = Vector3.Dot(AP, AB);
            float t = APAB / AB2; // Determines where the orthogonal of P meets AB

            // Test if we need to clamp
            if (t < 0.0f) {
                return A;
            }
            else if (t > 1.0f) {
                return B;
            }
            else {
                return A + AB * t;
            }
        }

        /// <summary>
        /// Returns the projection parameter t itself, unclamped: below 0 means P projects before A,
        /// above 1 beyond B.
        /// </summary>
        public static float GetDistanceOfNearestPointToLine(Vector3 A, Vector3 B, Vector3 P) {
            Vector3 AP = P - A;
            Vector3 AB = B - A;
            float AB2 = AB.LengthSquared();
            float APAB = Vector3.Dot(AP, AB);
            float t = APAB / AB2; // This gives us value from 0 to 1 which determines where P lies between A and B
            return t;
        }

        internal static void ToggleFullScreen() {
        }

        /// <summary>
        /// Opens diplomacy between the local player's race and raceToContact.
        /// </summary>
        internal static void OpenDiplomacy(int raceToContact) {
            Game1.diplomacyScreen.Activate(Level.myRace, raceToContact, null);
            Game1.reference.screenManager.AddScreen(Game1.diplomacyScreen, null);
        }

        /// <summary>
        /// Events not aimed at the local player's race are ignored. EndTurnThreadCleanupAndUI
        /// removes them from the queue anyway.
        /// </summary>
        internal static void OpenDiplomacy(Diplomacy.Event diplomacyEvent) {
            MainUI.tooltips.opened = false;
            if (diplomacyEvent.raceTarget != Level.myRace) {
                return;
            }
            Game1.diplomacyScreen.Activate(diplomacyEvent.raceTarget, diplomacyEvent.raceOrigin, diplomacyEvent);
            Game1.reference.screenManager.AddScreen(Game1.diplomacyScreen, null);
        }

        /// <summary>
        /// Resolves a battle without the combat screen by trading fire until one side has no living
        /// ships, or until a full pass in which no weapon fires, which counts as an attacker
        /// retreat. Both lists must be non-empty, and each side's race is taken from its element 0.
        /// </summary>
        internal static void AutoResolveFleetCombat(List<Ship> planetDefenseShips, List<Ship> planetAttackShips, Planet planetAttacked, int starNumber) {
            int starnum = starNumber;
            // The battle's star comes from the attacked planet when that planet exists.
            if (planetAttacked != null && planetAttacked.exists) {
                starnum = planetAttacked.parentStar.starNumber;
            }
            Fleet attackingFleet = new Fleet(planetAttackShips[0].owner, starnum, planetAttackShips);
            Fleet defendingFleet = new Fleet(planetDefenseShips[0].owner, starnum, planetDefenseShips);
            int attackerRace = planetAttackShips[0].owner;
            int defenderRace = planetDefenseShips[0].owner;
            List<Ship> ships = new List<Ship>();
            ships.AddRange(planetAttackShips);
            ships.AddRange(planetDefenseShips);
            // Planet ships keep their state; every other ship is refreshed and reset.
            for (int i = 0; i < ships.Count; i++) {
                if (ships[i].isPlanet) {
                    continue;
                }
                ships[i].UpdateModulesAndWeaponsAttached();
                ships[i].UpdateStats();
                ships[i].Reset();
            }
            // With Artemis, non-cloaked attackers not owned by the planet's owner start at half
            // armour and half shields: a maxArmour of 200 gives 100.
            if (planetAttacked != null && planetAttacked.owner >= 0) {
                if (Level.races[planetAttacked.owner].enableArtemis) {
                    for (int i = 0; i < planetAttackShips.Count; i++) {
                        if (planetAttackShips[i].owner != planetAttacked.owner && !planetAttackShips[i].cloaked) {
                            planetAttackShips[i].armour = planetAttackShips[i].maxArmour / 2.0f;
                            for (int j = 0; j < planetAttackShips[i].shields.Count; j++) {
                                planetAttackShips[i].shields[j].currentHP = planetAttackShips[i].shields[j].maxHP / 2.0f;
                            }
                        }
                    }
                }
            }

            List<Ship> defendersDied = new List<Ship>();
            List<Ship> attackersDied = new List<Ship>();
            List<Ship> attackersRetreated = new List<Ship>();
            List<Ship> defendersRetreated = new List<Ship>();
            // Turns follow the rolled initiative, walked from its last entry to its first.
            List<int> initiativeOrder = FleetCombat.RollInitiative(ships);
            bool defenderFleetWiped = false;
            bool defenderFleetRetreated = false;
            bool attackingFleetWiped = false;
            bool attackingFleetRetreated = false;
            Ship nullFleet1 = null;
            Ship nullFleet2 = null;
            while (!defenderFleetWiped && !defenderFleetRetreated && !attackingFleetWiped && !attackingFleetRetreated) {
                bool anyWeaponFired = false;
                for (int i = 0; i < initiativeOrder.Count; i++) {
                    // Each living ship targets a random living ship of the other side, retrying up
                    // to 100 times, and keeps that target across turns until it dies. After 100
                    // misses the target may be a dead ship. Every ship must belong to the race of
                    // one side's first ship; otherwise no target is set.
                    Ship damager = ships[initiativeOrder[initiativeOrder.Count - 1 - i]];
                    if (damager.state == Ship.ShipState.Alive) {
                        Ship damagee = null;
                        if (damager.owner == planetAttackShips[0].owner) {
                            int counter = 0;
                            while ((nullFleet1 == null || nullFleet1.state != Ship.ShipState.Alive) && counter < 100) {
                                nullFleet1 = planetDefenseShips[Shared.random.Next(0, planetDefenseShips.Count)];
                                counter++;
                            }
                            damagee = nullFleet1;
                        }
                        if (damager.owner == planetDefenseShips[0].owner) {
                            int counter = 0;
                            while ((nullFleet2 == null || nullFleet2.state != Ship.ShipState.Alive) && counter < 100) {
                                nullFleet2 = planetAttackShips[Shared.random.Next(0, planetAttackShips.Count)];
                                counter++;
                            }
                            damagee = nullFleet2;
                        }
                        // Effective speed is the ship's speed plus the average reach of its
                        // weapons: range for direct-fire types, speed for missiles and drones.
                        // Speed 4 with a beam of range 6 and a missile of speed 10 gives 4 + 8 =
                        // 12.
                        int damagerSpeed = damager.speed;
                        int damagerAverageRange = 0;
                        int damagerNumWeapons = 0;
                        for (int j = 0; j < damager.weapons.Count; j++) {
                            if (damager.weapons[j].type == Weapon.WeaponType.Beam || damager.weapons[j].type == Weapon.WeaponType.Projectile || damager.weapons[j].type == Weapon.WeaponType.AreaBeam ||
                                damager.weapons[j].type == Weapon.WeaponType.AreaEffect || damager.weapons[j].type == Weapon.WeaponType.SingleSquareEffect) {
                                damagerAverageRange += damager.weapons[j].range;
                                damagerNumWeapons++;
                            }
                            if (damager.weapons[j].type == Weapon.WeaponType.SmartMissile || damager.weapons[j].type == Weapon.WeaponType.DumbMissile || damager.weapons[j].type == Weapon.WeaponType.Drone ||
                                damager.weapons[j].type == Weapon.WeaponType.DroneHeavy || damager.weapons[j].type == Weapon.WeaponType.DumbTrackerMissile || damager.weapons[j].type == Weapon.WeaponType.SmartTrackerMissile) {
                                damagerAverageRange += damager.weapons[j].speed;
                                damagerNumWeapons++;
                            }
                        }
                        if (damagerNumWeapons > 0) {
                            damagerAverageRange = (int)((float)damagerAverageRange / (float)damagerNumWeapons);
                            damagerSpeed += damagerAverageRange;
                        }
                        // Same measure for the target, reusing the weapon counter.
                        int defenderSpeed = damagee.speed;
                        int defenderAverageRange = 0;
                        damagerNumWeapons = 0;
                        for (int j = 0; j < damagee.weapons.Count; j++) {
                            if (damagee.weapons[j].type == Weapon.WeaponType.Beam || damagee.weapons[j].type == Weapon.WeaponType.Projectile || damagee.weapons[j].type == Weapon.WeaponType.AreaBeam ||
                               damagee.weapons[j].type == Weapon.WeaponType.AreaEffect || damagee.weapons[j].type == Weapon.WeaponType.SingleSquareEffect) {
                                defenderAverageRange += damagee.weapons[j].range;
                                damagerNumWeapons++;
                            }
                            if (damagee.weapons[j].type == Weapon.WeaponType.SmartMissile || damagee.weapons[j].type == Weapon.WeaponType.DumbMissile || damagee.weapons[j].type == Weapon.WeaponType.Drone ||
                                damagee.weapons[j].type == Weapon.WeaponType.DroneHeavy || damagee.weapons[j].type == Weapon.WeaponType.DumbTrackerMissile || damagee.weapons[j].type == Weapon.WeaponType.SmartTrackerMissile) {
                                defenderAverageRange += damagee.weapons[j].speed;
                                damagerNumWeapons++;
                            }
                        }
                        if (damagerNumWeapons > 0) {
                            defenderAverageRange = (int)((float)defenderAverageRange / (float)damagerNumWeapons);
                            defenderSpeed += defenderAverageRange;
                        }
                        // Penalty is half the attacker's average reach plus how much faster the
                        // target is, never below 0. Reach 8 with attacker speed 12 and target
                        // speed 9 gives 4 − 3 = 1. Only direct-fire weapons use it; missiles and
                        // drones fire their warhead with no penalty.
                        int bonusPenalty = Math.Max(((int)(damagerAverageRange / 2)) + (defenderSpeed - damagerSpeed), 0);
                        for (int j = 0; j < damager.weapons.Count; j++) {
                            if (damager.weapons[j].ammo <= 0 && damager.weapons[j].hasAmmo) {
                                continue;
                            }
                            if (damager.weapons[j].type == Weapon.WeaponType.Beam || damager.weapons[j].type == Weapon.WeaponType.Projectile || damager.weapons[j].type == Weapon.WeaponType.AreaBeam ||
                                damager.weapons[j].type == Weapon.WeaponType.AreaEffect || damager.weapons[j].type == Weapon.WeaponType.SingleSquareEffect) {
                                float amount = damagee.Attack(damager, damager.weapons[j], bonusPenalty, 0, false, false, false);
                                anyWeaponFired = true;
                            }
                            if (damager.weapons[j].type == Weapon.WeaponType.SmartMissile || damager.weapons[j].type == Weapon.WeaponType.DumbMissile || damager.weapons[j].type == Weapon.WeaponType.Drone ||
                                damager.weapons[j].type == Weapon.WeaponType.DroneHeavy || damager.weapons[j].type == Weapon.WeaponType.DumbTrackerMissile || damager.weapons[j].type == Weapon.WeaponType.SmartTrackerMissile) {
                                Weapon warhead = damager.weapons[j].warhead(damager.owner);
                                float amount = damagee.Attack(damager, warhead, 0, 0, false, false, false);
                                anyWeaponFired = true;
                            }
                        }
                        // A target that is not alive, or has exactly 0 armour, is recorded once as
                        // a loss on its side.
                        if (damagee.state != Ship.ShipState.Alive || damagee.armour == 0) {
                            if (damagee.owner == planetAttackShips[0].owner) {
                                if (!attackersDied.Contains(damagee)) {
                                    attackersDied.Add(damagee);
                                }
                            }
                            else if (damagee.owner == planetDefenseShips[0].owner) {
                                if (!defendersDied.Contains(damagee)) {
                                    defendersDied.Add(damagee);
                                }
                            }
                        }
                    }
                    // After every turn, the living ships on each side are counted. A wiped side
                    // ends the pass by jumping i past the end.
                    bool attackersRemaining = false;
                    int attackersAlive = 0;
                    for (int j = 0; j < planetAttackShips.Count; j++) {
                        if (planetAttackShips[j].state == Ship.ShipState.Alive) {
                            attackersRemaining = true;
                            attackersAlive++;
                        }
                    }
                    bool defendersRemaining = false;
                    int defendersAlive = 0;
                    for (int j = 0; j < planetDefenseShips.Count; j++) {
                        if (planetDefenseShips[j].state == Ship.ShipState.Alive) {
                            defendersRemaining = true;
                            defendersAlive++;
                        }
                    }
                    if (!defendersRemaining) {
                        defenderFleetWiped = true;
                        i = initiativeOrder.Count + 1;
                    }
                    if (!attackersRemaining) {
                        attackingFleetWiped = true;
                        i = initiativeOrder.Count + 1;
                    }
                }
                // A full pass in which no weapon fired and no side was wiped counts as the
                // attacker retreating. This also ends the fight when neither side is armed.
                if (!anyWeaponFired && !defenderFleetWiped && !attackingFleetWiped) {
                    attackingFleetRetreated = true;
                }
            }
            // A result window opens only when the local player's race fought, with the attacking
            // side checked first. All the combat statistics passed to it are zero.
            bool displayVictoryWindow = attackingFleet.owner == Level.myRace || defendingFleet.owner == Level.myRace;
            if (displayVictoryWindow) {
                victoryWindow = new FleetCombatVictoryWindow();
                if (attackingFleet.owner == Level.myRace) {
                    if (attackingFleetWiped || attackingFleetRetreated) {
                        victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Defeat, null, planetAttacked, ships);
                    }
                    else {
                        victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, null, planetAttacked, ships);
                    }
                }
                else if (defendingFleet.owner == Level.myRace) {
                    if (defenderFleetWiped || defenderFleetRetreated) {
                        victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Defeat, null, planetAttacked, ships);
                    }
                    else {
                        victoryWindow.Open(defendingFleet, attackingFleet, 0, 0, 0, 0, 0, 0, FleetCombatVictoryWindow.VictoryCondition.Victory, null, planetAttacked, ships);
                    }
                }
            }
            // A revenant attacker that is wiped out counts as an attack survived by the defender.
            if (Level.races[attackingFleet.owner].revenant) {
                if (attackingFleetWiped) {
                    Level.races[defenderRace].revenantAttacksSurvived++;
                }
            }
        }

        /// <summary>
        /// Starts the end-turn worker. It does nothing while a worker is alive or endingTurn is
        /// set, until the previous cleanup has set endingTurnCleanedUp, or while a dialog or popup
        /// is pending. The flag starts false and only EndTurnThreadCleanupAndUI sets it in this
        /// class, so that method must run before the first turn can end.
        /// </summary>
        internal static void EndTurnThread() {
            if (endTurnThread.IsAlive || endingTurn)
            {
                return;
            }
            if (!endingTurnCleanedUp) {
                return;
            }
            if (MainUI.dialogPopup.isActive || MainUI.dialogPopup.animating || MainUI.popupQueue.Count > 0) {
                return;
            }
            // Before the turn runs, pending placements are cancelled, ship windows are closed and
            // the system window is refreshed.
            if (PlanetScreen.instance != null) {
                PlanetScreen.instance.infrastructureBeingPlaced = null;
            }
            if (PlanetScreen.instance != null) {
                PlanetScreen.instance.buildingBeingPlaced = null;
            }
            if (PlanetScreen.instance != null) {
                PlanetScreen.instance.planetScoutsUpdated = false;
            }
            if (Game1.galaxyScreen != null && Game1.galaxyScreen.shipWindow != null && Game1.galaxyScreen.shipWindow.activated) {
                Game1.galaxyScreen.shipWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
            if (Game1.galaxyScreen != null && Game1.galaxyScreen.shipInfoWindow != null && Game1.galaxyScreen.shipInfoWindow.background.activated) {
                Game1.galaxyScreen.shipInfoWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
            if (Game1.galaxyScreen != null && Game1.galaxyScreen.shipWindow2 != null && Game1.galaxyScreen.shipWindow2.activated) {
                Game1.galaxyScreen.shipWindow2.Close(GameOptions.timerWindowAnimationFrames);
            }
            if (Game1.galaxyScreen != null && Game1.galaxyScreen.systemWindow != null && Game1.galaxyScreen.systemWindow.activated) {
                Game1.galaxyScreen.systemWindow.UpdateShipsEtc();
            }
            if (MainUI.taxWindow.activated) {
                MainUI.taxWindow.Close();
            }
            // PlanetScreen.instance is read without a null check here, so it must exist.
            bufferCameraHeight = PlanetScreen.instance.cameraHeight;
            zoomingBuffer = PlanetScreen.instance.zooming;
            zoominginBuffer = PlanetScreen.instance.zoomingin;
            zoomingoutBuffer = PlanetScreen.instance.zoomingout;
            zoomedoutBuffer = PlanetScreen.instance.zoomedout;
            zoomedinBuffer = PlanetScreen.instance.zoomedin;

            // The flags change before the thread starts, so a second call in the same frame
            // returns early. A new thread is built each time because a thread can be started only
            // once. As a foreground thread, it keeps the process alive until Level.EndTurn
            // returns.
            endingTurn = true;
            endingTurnCleanedUp = false;
            endTurnThread = new System.Threading.Thread(Level.EndTurn);
            endTurnThread.IsBackground = false;
            endTurnThread.Start();
        }

        /// <summary>
        /// Main-thread follow-up to a finished turn. It does nothing while the worker is alive or
        /// endingTurn is set. Otherwise it refreshes windows and planet data, runs rifts, race
        /// meetings, era unlocks and diplomacy, and finally sets endingTurnCleanedUp so the next
        /// turn can start.
        /// </summary>
        public static void EndTurnThreadCleanupAndUI() {
            if (endTurnThread.IsAlive || endingTurn) {
                return;
            }
            if (PlanetScreen.instance != null && PlanetScreen.instance.IsActive) {
                if (PlanetScreen.instance.hostileWindow.activated) {
                    PlanetScreen.instance.hostileWindow.scheduleRefresh = true;
                }
                if (PlanetScreen.instance.colonyWindow.activated) {
                    PlanetScreen.instance.colonyWindow.scheduleRefresh = true;
                }
                if (PlanetScreen.instance.globalWindow.activated) {
                    PlanetScreen.instance.globalWindow.scheduleRefresh = true;
                }
            }
            // The star system window and the taskbar move on to the new turn.
            GalaxyScreen.instance.RefreshStarSystemWindow();
            MainUI.taskBar.NextTurn();
            // A shown planet with colonies reloads its images when flagged, then updates its stats
            // and map.
            if (Game1.planetScreen != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet != null && PlanetScreen.instance.planet.colonies.Count > 0) {
                if (PlanetScreen.instance.planet.updateScreen) {
                    PlanetScreen.instance.planet.LoadImages();
                }
                PlanetScreen.instance.planet.UpdateStats();
                PlanetScreen.instance.planet.UpdateMap(true);
            }
            // The first research panel must be a ResearchPanel. A scheduled refresh there also
            // schedules a refresh of the planet windows.
            if (((ResearchPanel)MainUI.researchMenu.panels[0]).scheduleRefresh) {
                ((ResearchPanel)MainUI.researchMenu.panels[0]).Refresh();
                if (Game1.planetScreen != null && PlanetScreen.instance.planet != null && PlanetScreen.instance.planet.colonies.Count > 0) {
                    PlanetScreen.instance.colonyWindow.scheduleRefresh = true;
                    PlanetScreen.instance.globalWindow.scheduleRefresh = true;
                }
            }
            // Sensor coverage is recomputed for the local player's race.
            Game1.galaxyScreen.UpdateStarsInsideSensorRange(Level.myRace);
            // Rifts flagged as executing run now, on the main thread.
            for (int i = 0; i < Level.galaxy.rifts.Count; i++) {
                if (Level.galaxy.rifts[i].executing) {
                    Level.galaxy.rifts[i].Execute();
                }
            }
            if (Level.races[Level.myRace].brokeWarpBarrier) {
                // Race meetings are tested only once the local race has broken the warp barrier.
                Level.TestForRaceMeeting();
            }

            for (int i = 0; i < Level.races.Count; i++) {
                // Era unlocks are tested for every race on every call.
                Level.TestEraUnlock(i);
            }
            // Copies this turn's met-race flags into the last-turn array element by element;
            // metRacesLastTurn must be at least as long as metRaces.
            for (int i = 0; i < Level.races.Count; i++) {
                for (int j = 0; j < Level.races[i].metRaces.Length; j++) {
                    Level.races[i].metRacesLastTurn[j] = Level.races[i].metRaces[j];
                }
            }
            // At most one queued diplomacy event opens per call; the rest wait for later calls.
            if (diplomacyEventQueue.Count > 0) {
                Shared.OpenDiplomacy(diplomacyEventQueue[0]);
                diplomacyEventQueue.RemoveAt(0);
            }
            VictoryCleanup();
            endingTurnCleanedUp = true;
        }

        /// <summary>
        /// Shows the victory screen for a recorded result unless tutorial popups remain, in which
        /// case the result is kept for a later call. Showing it clears the result, Level's
        /// diplomacy queue and the popup queue.
        /// </summary>
        static void VictoryCleanup() {
            if (TutorialPopup.tutorials.Count > 0) {
                return;
            }
            if (victoryConditionMet != VictoryScreen.VictoryCondition.None) {
                Game1.reference.screenManager.AddScreen(new VictoryScreen(victoryConditionMet, Level.myRace), null);
                Level.victoryCondition = victoryConditionMet;
                victoryConditionMet = VictoryScreen.VictoryCondition.None;
                Level.diplomacyQueue = new List<Diplomacy.Event>();
                MainUI.popupQueue = new List<MainUI.PopupInfo>();
            }
        }

        /// <summary>
        /// Checks results in this order: technology victory (outside real missions, when the local
        /// race has scientific victory enabled), eliminations, defeat when the local race holds no
        /// planets, then, outside missions, domination and the revenant victories.
        /// </summary>
        public static void TestForVictory() {
            if (!Level.singleplayerMission.realMission) {
                for (int i = 0; i < Level.races.Count; i++) {
                    if (Level.races[i].enableScientificVictory) {
                        if (i == Level.myRace) {
                            victoryConditionMet = VictoryScreen.VictoryCondition.Technology;
                            return;
                        }
                    }
                }
            }
            // Eliminations are processed before the defeat check, in missions as well.
            int[] planetsLeft = WorkOutPlanetsLeft();
            bool single = true;
            TestForElimination(planetsLeft);
            if (planetsLeft[Level.myRace] == 0) {
                victoryConditionMet = VictoryScreen.VictoryCondition.Lose;
                return;
            }
            if (Level.singleplayerMission.realMission) {
                return;
            }
            // Domination applies when no race besides the local one and the revenants holds a
            // planet and the revenants have not been released. With the local race 0, revenants 3
            // and planet counts [5, 0, 0, 2], single stays true.
            for (int i = 0; i < Level.races.Count; i++) {
                if (i != Level.myRace && i != Level.revenants.number) {
                    if (planetsLeft[i] > 0) {
                        single = false;
                    }
                }
            }
            if (single) {
                if (Level.galaxy.revenantsReleased) {
                }
                else {
                    victoryConditionMet = VictoryScreen.VictoryCondition.GalacticDomination;
                    return;
                }
            }
            // Once released revenants are destroyed, the victory type depends on whether temporal
            // ships destroyed them.
            if (Level.galaxy.revenantsReleased && Level.galaxy.revenantsDestroyed) {
                if (Level.galaxy.revenantsDestroyedByTemporalShips) {
                    victoryConditionMet = VictoryScreen.VictoryCondition.DestroyRevenantsTemporalShielding;
                }
                else {
                    victoryConditionMet = VictoryScreen.VictoryCondition.DestroyRevenants;
                }
            }
        }

        /// <summary>
        /// Marks planetless races as eliminated, skipping the revenants and races without a
        /// homeworld. The eliminator is the last race to bomb them, or the race they surrendered
        /// to, and it is rewritten on every call. Only a newly eliminated race that did not
        /// surrender queues an announcement to the local player, in Level.diplomacyQueue.
        /// </summary>
        private static void TestForElimination(int[] planetsLeft) {
            for (int i = 0; i < Level.races.Count; i++) {
                if (i == Level.revenants.number) {
                    continue;
                }
                if (planetsLeft[i] > 0) {
                    continue;
                }
                if (Level.races[i].nohomeworld) {
                    continue;
                }
                bool previouslyEliminated = Level.races[i].eliminated;
                bool surrender = Level.races[i].surrendered;
                Level.races[i].eliminated = true;
                Level.races[i].eliminatedBy = Level.races[i].lastRaceToBomb;
                if (surrender) {
                    Level.races[i].eliminatedBy = Level.races[i].surrenderedTo;
                }
                if (!Level.races[i].eliminated || previouslyEliminated || surrender) {
                    continue;
                }
                Diplomacy.Event diplomacyEvent = new Diplomacy.Event();
                diplomacyEvent.raceOrigin = i;
                diplomacyEvent.raceTarget = Level.myRace;
                diplomacyEvent.firstContactCondition = Diplomacy.Event.FirstContactCondition.Eliminated;
                Level.diplomacyQueue.Add(diplomacyEvent);
            }
        }

        /// <summary>
        /// Counts existing, owned planets per race index; every owner must be below the race count.
        /// </summary>
        private static int[] WorkOutPlanetsLeft() {
            int[] planetsLeft = new int[Level.races.Count];
            for (int i = 0; i < Level.galaxy.stars.Count; i++) {
                for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++) {
                    if (Level.galaxy.stars[i].planets[j] == null) {
                        continue;
                    }
                    if (!Level.galaxy.stars[i].planets[j].exists) {
                        continue;
                    }
                    if (Level.galaxy.stars[i].planets[j].owner < 0) {
                        continue;
                    }
                    planetsLeft[Level.galaxy.stars[i].planets[j].owner]++;
                }
            }
            return planetsLeft;
        }

        /// <summary>
        /// Releases ship part textures for every race while holding the lock on
        /// ModularShipModel.loadingThread, which must be non-null. It then forces a full blocking
        /// collection with large object heap compaction. Each screen switch in this class calls it,
        /// so each one pays for that collection.
        /// </summary>
        public static void UnloadShipModels() {
            lock (ModularShipModel.loadingThread)
            {
                foreach (string r in Race.raceModels.Keys)
                {
                    Shared.UnloadShipModels(r);
                }
            }
            Shared.MemoryCleanup(true, true);
        }

        /// <summary>
        /// raceName must be a key of Race.raceModels. Taking the same lock again inside the
        /// all-races loop is allowed, because a C# lock is re-entrant for the thread that holds it.
        /// </summary>
        public static void UnloadShipModels(string raceName) {
            lock (ModularShipModel.loadingThread)
            {
                List<ModularShipPart> list = Race.raceModels[raceName].shipParts;
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].shipModel.UnloadTexture();
                }
            }
        }
    }
}
