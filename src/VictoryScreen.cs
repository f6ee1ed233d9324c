/*
 * Plays an end-of-game slideshow of images, revealed text, music and narration, then either starts
 * a pending singleplayer mission or shows the score screen. The constructor prepares two shader
 * effects and passes a script file to LoadVictoryFromFile, which parses it into parallel per-slide
 * lists indexed by whichImage. Update steps a small state machine per slide: text reveal, then
 * waiting, then fading into the next slide, and calls Close after the last one. DrawUnderUI and
 * DrawUI read the same timers and flags to draw images and text, while HandleInput sets the skip
 * flag or closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;

namespace Predestination
{
    /// <summary>
    /// Full-screen screen whose progress lives entirely in the whichImage index and the phase flags
    /// and timers below, so drawing and updating must agree on them.
    /// </summary>
    public class VictoryScreen : GameScreen
    {
        /// <summary>
        /// The value's name picks the default script, e.g. Technology loads
        /// "Content/VictoryConditions/TechnologyText.txt".
        /// </summary>
        public enum VictoryCondition
        {
            None,
            Technology,
            Diplomacy,
            DiplomacyRevenants,
            DestroyRevenants,
            DestroyRevenantsTemporalShielding,
            GalacticDomination,
            Lose
        }
        /// <summary>
        /// Points at the most recently constructed instance; the constructor sets it.
        /// </summary>
        public static VictoryScreen instance;
        /// <summary>
        /// Draws plain slide images; the slide's effect string picks its technique.
        /// </summary>
        private Effect holographicEffect;
        /// <summary>
        /// Draws race images for slides whose effect is "[race]" or "[racerev]".
        /// </summary>
        private Effect raceEffect;
        public ColouredUIElement bottomImage;
        public ColouredUIElement exitButton;
        /// <summary>
        /// One entry per "image" line. The image-side lists, the text-side lists and
        /// slideshowEffects are all indexed by whichImage, so a script must give each image exactly
        /// one text or append text line and one effect line to keep them aligned.
        /// </summary>
        public List<Texture2D> slideshowImages;
        public List<string> slideshowText;
        /// <summary>
        /// For an appended chain, holds the whole chain's text; DrawUI draws it in grey behind the
        /// part revealed so far.
        /// </summary>
        public List<string> slideshowTextFull;
        public List<string> slideshowEffects;
        public List<string> slideshowImageFilenames;
        public List<string> slideshowMusic;
        public List<string> slideshowNarration;
        /// <summary>
        /// Narration key whose clip length sets the reveal time; appended slides without their own
        /// narration take the previous slide's key.
        /// </summary>
        public List<string> slideshowNarrationContinuous;
        /// <summary>
        /// Seconds to wait after the text is fully shown before fading out; 0 for slides that lead
        /// into an appended slide.
        /// </summary>
        public List<double> slideshowDuration;
        /// <summary>
        /// Multiplies the narration clip length when a continuous narration drives the reveal time.
        /// </summary>
        public List<double> slideshowDurationModifier;
        /// <summary>
        /// Number of characters already shown by the previous slide; the reveal starts here, so an
        /// appended slide only types its new words.
        /// </summary>
        public List<int> slideshowTextStartPosition;
        /// <summary>
        /// False makes both the wait and the fade take zero time and keeps the text fully opaque.
        /// </summary>
        public List<bool> slideshowFade;
        public List<bool> slideshowTextAppended;
        /// <summary>
        /// Only set for a real mission that is not yet completed; Close then starts it instead of
        /// showing the score screen, and DrawUI hides the Skip button for it.
        /// </summary>
        public SingleplayerMission missionToActivate;
        /// <summary>
        /// Set by a click in HandleInput and consumed on the next opened Update.
        /// </summary>
        bool skip;

        public Voiceover voiceover;


        /// <summary>
        /// False until the first Update removes the other screens; HandleInput ignores input until
        /// then.
        /// </summary>
        bool gotrid;
        /// <summary>
        /// The first slide has no fade into it, so its narration is started from the reveal branch
        /// of Update, once, guarded by this flag.
        /// </summary>
        private bool firstNarrationPlayed;

        //text
        int textChirp = 0;
        /// <summary>
        /// Number of characters of the current slide's text that DrawUI shows.
        /// </summary>
        int lasttextChirp = 0;

        //waiting
        bool waiting = false;
        /// <summary>
        /// When waiting, shortwaiting and fading are all false, Update is revealing the current
        /// slide's text.
        /// </summary>
        bool fading = false;
        bool shortwaiting = false;
        /// <summary>
        /// Each timer pair holds seconds elapsed and the target length in seconds for its phase.
        /// </summary>
        double waitingTime;
        double waitingTotal;
        double shortwaitingTime;
        double shortwaitingTotal;
        double fadingTime;
        /// <summary>
        /// Grows during the reveal of an appended slide and serves as the alpha of its image fading
        /// in over the previous one.
        /// </summary>
        double fadingTimeAppend;
        double fadingTotal;
        double textChirpTime;
        double textChirpTotal;
        /// <summary>
        /// Seconds per revealed character.
        /// </summary>
        double textChirpRate;
        double longWaitTime = 3.0;
        double fadeTime = 2.0;
        double shortWaitTime = 0.75;
        //effects
        int whichImage = 0;
        /// <summary>
        /// Index of the slide whose music Update should start, or -1 for none; it starts at 0 so
        /// the first slide's music begins on the first Update.
        /// </summary>
        int musicTested = 0;

        public VictoryCondition victoryCondition;
        public int winner;

        private bool playMusicBuffer;
        private float musicVolumeBuffer;

        /// <summary>
        /// A non-empty victoryPathOverride replaces the default script, voiceover and image folders
        /// with the three override paths.
        /// </summary>
        public VictoryScreen(VictoryCondition victory, int winnerRace, string victoryPathOverride = null, string voiceoverPathOverride = null, string imagesPathOverride = null, SingleplayerMission singleplayerMission = null)
        {
            if (singleplayerMission != null)
            {
                // Completed or non-real missions are ignored, leaving missionToActivate null so
                // Close goes to the score screen.
                if (singleplayerMission.realMission && !singleplayerMission.missionCompleted)
                {
                    missionToActivate = singleplayerMission;
                }
            }
            victoryCondition = victory;
            winner = winnerRace;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            #region initialise
            // Static, so other code can reach the running victory screen.
            instance = this;
            Game1.reference.IsMouseVisible = true;
            gotrid = false;
            // Both effects share the same noise and hex normal textures and screen parameters.
            holographicEffect = Shared.Content.Load<Effect>("Shaders\\victoryHolographicEffect");
            Texture2D noise = Shared.Content.Load<Texture2D>("Races\\Kazzir\\noise.png");
            holographicEffect.Parameters["perlin"].SetValue(noise);
            Texture2D hexNormal = Shared.Content.Load<Texture2D>("Races\\hexnormal.png");
            holographicEffect.Parameters["normalT"].SetValue(hexNormal);
            holographicEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            // Ratio of the 1920x1080 reference size to the screen, e.g. 1280x720 gives (1.5, 1.5).
            holographicEffect.Parameters["aspect"].SetValue(new Vector2(1920f / (float)GameOptions.screenWidth, 1080f / (float)GameOptions.screenHeight));

            Viewport viewport = Shared.Device.Viewport;

            // Maps pixel coordinates to clip space with y pointing down; the -0.5 translation is
            // applied first so texels line up with pixels.
            Matrix projection2 = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            Matrix halfpixeloffset2 = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            holographicEffect.Parameters["MatrixTransform"].SetValue(halfpixeloffset2 * projection2);
            holographicEffect.Parameters["ViewportSize"].SetValue(new Vector2(viewport.Width, viewport.Height));


            raceEffect = Shared.Content.Load<Effect>("Shaders\\holographicEffect");
            raceEffect.Parameters["perlin"].SetValue(noise);
            raceEffect.Parameters["normalT"].SetValue(hexNormal);
            raceEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            raceEffect.Parameters["aspect"].SetValue(new Vector2(1920f / (float)GameOptions.screenWidth, 1080f / (float)GameOptions.screenHeight));
            raceEffect.Parameters["MatrixTransform"].SetValue(halfpixeloffset2 * projection2);
            raceEffect.Parameters["ViewportSize"].SetValue(new Vector2(viewport.Width, viewport.Height));

            // At 0.05 s per character, 40 new characters take 2 seconds to appear.
            textChirpRate = 0.05f; //how fast the victory text appears


            // Created at the screen bottom and then shifted up by half its height; its bounds.Y
            // later sets the height of the text strip used by DrawUI and DrawRaceImage.
            bottomImage = new ColouredUIElement("", "\\Windows\\DiplomacyBottom", "", 0, GameOptions.screenHeight);
            bottomImage.MoveBy(0, -bottomImage.bounds.Height / 2);
            exitButton = new ColouredUIElement("\\DiplomacyScreen\\Button", 0, 0);
            exitButton.AddText(12, true, "Skip", Color.White, Color.White);
            #endregion
            // An empty override counts as absent, so the default per-condition script is used.
            if (victoryPathOverride != null && victoryPathOverride.Length > 0)
            {
                LoadVictoryFromFile(victoryPathOverride, voiceoverPathOverride, imagesPathOverride);
            }
            else
            {
                LoadVictoryFromFile("Content/VictoryConditions/" + victoryCondition.ToString() + "Text.txt", "Content/Audio/Voiceover/", "Content/VictoryConditions/");
            }
            // Keeps the time spent loading from arriving as one large elapsed time in the first
            // Update.
            Game1.reference.screenManager.Game.ResetElapsedTime();
        }
        /// <summary>
        /// Reads a script of "key=value" lines, with an optional third "=" field on image lines.
        /// Keys compare case-insensitively and lines starting with "//" or "#" are skipped. Each
        /// "image" line starts a new slide with default settings, and later keys change the most
        /// recent slide, so they must follow an image line.
        /// </summary>
        private void LoadVictoryFromFile(string victoryPath, string voiceoverPath, string imagesPath)
        {
            slideshowImages = new List<Texture2D>();
            slideshowText = new List<string>();
            slideshowImageFilenames = new List<string>();
            slideshowEffects = new List<string>();
            slideshowMusic = new List<string>();
            slideshowDuration = new List<double>();
            slideshowTextStartPosition = new List<int>();
            slideshowFade = new List<bool>();
            slideshowNarration = new List<string>();
            slideshowDurationModifier = new List<double>();
            slideshowNarrationContinuous = new List<string>();
            slideshowTextFull = new List<string>();
            slideshowTextAppended = new List<bool>();
            string text = File.ReadAllText(victoryPath);
            // Every line break becomes a single separator character; the later repeated passes
            // each halve runs of separators, so four passes collapse runs of up to 16 into one,
            // e.g. "\r\n\r\n" becomes four, then two, then one.
            text = text.Replace("\r", "†");
            text = text.Replace("\n", "†");
            text = text.Replace("\r", "†");
            text = text.Replace("\n", "†");
            text = text.Replace("††", "†");
            text = text.Replace("††", "†");
            text = text.Replace("††", "†");
            text = text.Replace("††", "†");

            // Removes spaces around "=" so keys compare exactly, e.g. "text = Hello" becomes
            // "text=Hello".
            text = text.Replace(" = ", "=");
            text = text.Replace(" = ", "=");
            text = text.Replace(" =", "=");
            text = text.Replace(" =", "=");
            text = text.Replace("= ", "=");
            text = text.Replace("= ", "=");

            // Placeholders are whole tokens closed by "%", so "%racedemonym%" does not match
            // inside "%racedemonymplural%". Values come from the player's race,
            // Level.races[Level.myRace].
            text = text.Replace("%race%", Level.races[Level.myRace].name);
            text = text.Replace("%racepropername%", Level.races[Level.myRace].properName);
            text = text.Replace("%racedemonym%", Level.races[Level.myRace].demonym);
            text = text.Replace("%racedemonymplural%", Level.races[Level.myRace].demonymplural);
            // Without a leader the leader, government and empire placeholders stay in the text
            // unreplaced.
            if (Level.races[Level.myRace].leader != null)
            {
                text = text.Replace("%leader%", Level.races[Level.myRace].leader.name);
                text = text.Replace("%government%", Level.races[Level.myRace].leader.governmentType.ToString());
                // The empire name is the proper name, a space, and the government name looked up
                // by government type.
                text = text.Replace("%empire%", Level.races[Level.myRace].properName + " " + Race.Leader.governmentNames[Level.races[Level.myRace].leader.governmentType]);
            }
            if (Level.galaxy.revenantPlanetColonisedBy >= 0)
            {
                text = text.Replace("%revenantcapturerace%", Level.races[Level.galaxy.revenantPlanetColonisedBy].name);
            }
            // The count minus one, spelled out for 2 to 9 races, e.g. 4 races give "three"; 10
            // races give the digits "9".
            string racesnumber = (Level.races.Count - 1).ToString();
            if (Level.races.Count == 2)
            {
                racesnumber = "one";
            }
            if (Level.races.Count == 3)
            {
                racesnumber = "two";
            }
            if (Level.races.Count == 4)
            {
                racesnumber = "three";
            }
            if (Level.races.Count == 5)
            {
                racesnumber = "four";
            }
            if (Level.races.Count == 6)
            {
                racesnumber = "five";
            }
            if (Level.races.Count == 7)
            {
                racesnumber = "six";
            }
            if (Level.races.Count == 8)
            {
                racesnumber = "seven";
            }
            if (Level.races.Count == 9)
            {
                racesnumber = "eight";
            }
            text = text.Replace("%numraces%", racesnumber);
            text = text.Replace("%turns%", Level.turn.ToString());
            // The revenant-capture placeholders are only filled when some race has colonised the
            // revenant planet. The leader placeholders are only filled when that race has a
            // leader.
            if (Level.galaxy.revenantPlanetColonisedBy >= 0)
            {
                Race revenantColonisedRace = Level.races[Level.galaxy.revenantPlanetColonisedBy];
                text = text.Replace("%revenantcapturerace%", Level.races[Level.galaxy.revenantPlanetColonisedBy].name);
                text = text.Replace("%revenantcaptureracepropername%", revenantColonisedRace.properName);
                text = text.Replace("%revenantcaptureracedemonym%", revenantColonisedRace.demonym);
                text = text.Replace("%revenantcaptureracedemonymplural%", revenantColonisedRace.demonymplural);
                if (revenantColonisedRace.leader != null)
                {
                    text = text.Replace("%revenantcaptureleader%", revenantColonisedRace.leader.name);
                    text = text.Replace("%revenantcapturegovernment%", revenantColonisedRace.leader.governmentType.ToString());
                    text = text.Replace("%revenantcaptureempire%", revenantColonisedRace.properName + " " + Race.Leader.governmentNames[revenantColonisedRace.leader.governmentType]);
                }

            }
            // After the collapsing above, each entry is one script line.
            string[] lines = text.Split('†');

            foreach (string s in lines)
            {
                // Empty entries from longer separator runs are dropped here too.
                if (s.Length > 0 && !s.StartsWith("//") && !s.StartsWith("#"))
                {
                    // Keys that take a value need text after "=", since keyAndArgs[1] is read
                    // directly.
                    string[] keyAndArgs = s.Split('=');
                    if (keyAndArgs[0].ToLowerInvariant() == "initialise voiceover")
                    {
                        // The voiceover folder is prefixed to the value.
                        voiceover = new Voiceover(voiceoverPath + keyAndArgs[1]);
                    }
                    // Adds one entry to every image-side list, so those lists always have the same
                    // count.
                    if (keyAndArgs[0].ToLowerInvariant() == "image")
                    {
                        string filename = imagesPath + keyAndArgs[1];
                        slideshowImageFilenames.Add(filename);
                        Texture2D img = null;
                        //cache images!
                        bool found = false;
                        // The bound is the image count, which excludes the filename just added, so
                        // a repeated filename reuses the earlier texture instead of loading it
                        // again.
                        for (int i = 0; i < slideshowImages.Count; i++)
                        {
                            if (slideshowImageFilenames[i] == filename)
                            {
                                img = slideshowImages[i];
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            // Names containing "]", such as a race token, are not loaded; the
                            // slide keeps a null image and is drawn through DrawRaceImage when its
                            // effect is "[race]" or "[racerev]".
                            if (!filename.Contains(']'))
                            {
                                img = FromFile.Tex2D(filename);
                            }
                        }
                        slideshowImages.Add(img);
                        // Defaults: long wait, reveal from the start, fade on, and "[none]" for
                        // music and narration.
                        slideshowDuration.Add(longWaitTime);
                        slideshowTextStartPosition.Add(0);
                        slideshowFade.Add(true);
                        slideshowMusic.Add("[none]");
                        slideshowNarrationContinuous.Add("[none]");
                        slideshowNarration.Add("[none]");
                        double durationModifier = 1f;
                        // double.TryParse leaves 0 when the third field is not a number, so
                        // "image=a.png=x" gets a modifier of 0, not 1.
                        if (keyAndArgs.Length == 3)
                        {
                            double.TryParse(keyAndArgs[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out durationModifier);
                        }
                        slideshowDurationModifier.Add(durationModifier);

                    }
                    if (keyAndArgs[0].ToLowerInvariant() == "text")
                    {
                        slideshowText.Add(keyAndArgs[1]);
                        slideshowTextFull.Add(keyAndArgs[1]);
                        // Plain text always reveals from its first character.
                        slideshowTextStartPosition[slideshowTextStartPosition.Count - 1] = 0;
                        slideshowTextAppended.Add(false);
                    }
                    // The new entry is the previous text, a space and the new words, and its
                    // reveal starts at the previous length. Example: "We won." (7 chars) plus
                    // "Finally." gives "We won. Finally." with start 7, so only " Finally." is
                    // typed.
                    if (keyAndArgs[0].ToLowerInvariant() == "append text")
                    {
                        string newText = slideshowText[slideshowText.Count - 1] + " " + keyAndArgs[1];
                        slideshowText.Add(newText);
                        slideshowTextStartPosition[slideshowTextStartPosition.Count - 1] = (slideshowText[slideshowText.Count - 2].Length);
                        slideshowTextAppended.Add(true);

                        // Walks back through earlier entries, down to index 1, adding the new
                        // words to each slideshowTextFull until it extends the first non-appended
                        // entry, the head of the chain. Example: head "A" plus append "B" sets the
                        // head's full text to "A B" before stopping.
                        for (int i = slideshowTextAppended.Count - 2; i > 0; i--)
                        {
                            slideshowTextFull[i] += " " + keyAndArgs[1];
                            if (!slideshowTextAppended[i])
                            {
                                i = -1; break;
                            }
                        }
                        slideshowTextFull.Add(newText);
                        // The previous slide neither fades nor waits, so it passes straight into
                        // the appended slide.
                        slideshowFade[slideshowFade.Count - 2] = (false);
                        slideshowDuration[slideshowDuration.Count - 2] = (0);
                    }
                    if (keyAndArgs[0].ToLowerInvariant() == "effect")
                    {
                        // Either a holographicEffect technique name or "[race]"/"[racerev]";
                        // DrawUnderUI lower-cases it before comparing.
                        slideshowEffects.Add(keyAndArgs[1]);
                    }
                    if (keyAndArgs[0].ToLowerInvariant() == "music")
                    {
                        // Music names containing "]", like the default "[none]", are never started
                        // by Update.
                        slideshowMusic[slideshowMusic.Count - 1] = keyAndArgs[1];
                    }
                    if (keyAndArgs[0].ToLowerInvariant() == "narration")
                    {
                        // A narrated slide plays its clip and uses the same clip to time its
                        // reveal.
                        slideshowNarration[slideshowNarration.Count - 1] = keyAndArgs[1];
                        slideshowNarrationContinuous[slideshowNarrationContinuous.Count - 1] = keyAndArgs[1];
                    }
                    if (keyAndArgs[0].ToLowerInvariant() == "duration")
                    {
                        double d = longWaitTime;
                        // TryParse leaves 0 for an unreadable value, so a bad duration gives no
                        // wait rather than longWaitTime.
                        double.TryParse(keyAndArgs[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d);
                        slideshowDuration[slideshowDuration.Count - 1] = d;
                    }
                    if (keyAndArgs[0].ToLowerInvariant() == "no fade")
                    {
                        slideshowFade[slideshowFade.Count - 1] = false;
                    }
                }
            }
            // Ascending order lets a whole chain inherit: each appended slide copies from the one
            // before it, which was already filled in.
            for (int i = 0; i < slideshowNarrationContinuous.Count; i++)
            {
                if (slideshowNarrationContinuous[i].ToLowerInvariant() == "[none]")
                {
                    if (i > 0 && slideshowTextAppended[i])
                    {
                        slideshowNarrationContinuous[i] = slideshowNarrationContinuous[i - 1];
                    }
                }
            }
            whichImage = 0;
        }

        public override void LoadContent()
        {
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Once fully opened, runs one phase per frame: reveal, then waiting, then fading, which
        /// advances whichImage or closes after the last slide. Music queued in musicTested starts
        /// at the end, even before the screen is fully open.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Done on the first frame rather than in the constructor, and only once.
            if (!gotrid)
            {
                GetRidOfOldScreens();
                gotrid = true;
            }
            // Initialising race images may take long, so elapsed time is reset afterwards.
            if (!Race.RaceImages.initialised)
            {
                Race.InitialiseImages();
                Game1.reference.screenManager.Game.ResetElapsedTime();
            }
            if (!Music.initialised)
            {
                Music.Initialise();
            }

            if (OpenedFully)
            {
                // A click finishes the current phase: a wait ends at once, a reveal completes, and
                // a fade runs on. Empty text finishes both reveal and wait.
                if (skip)
                {
                    if (fading)
                    {
                    }
                    //if we're waiting, skip to the end of the wait
                    else if (waiting)
                    {
                        waitingTime = waitingTotal;
                    }
                    else //if we're chirping, chirp to the end of it.
                    {
                        textChirpTime = textChirpTotal;
                    }
                    if (slideshowText[whichImage].Length == 0)
                    {
                        textChirpTime = textChirpTotal;
                        waitingTime = waitingTotal;
                    }
                    // Jumps to the last slide of an appended chain, e.g. from slide 2 to 4 when
                    // slides 3 and 4 are appended.
                    while (whichImage < slideshowTextAppended.Count - 1 && slideshowTextAppended[whichImage + 1])
                    {
                        whichImage++;
                        textChirp = 0;
                    }
                    if (voiceover != null)
                    {
                        // Asks the voiceover to fade out so narration does not run past the
                        // skipped text.
                        voiceover.FadeOut("ALLMUSIC", 1f, true, 0.5f);
                    }
                    skip = false;
                }
                if (waiting)
                {
                    waitingTime += gameTime.ElapsedGameTime.TotalSeconds;
                    // Read every frame from the current slide; no-fade slides wait zero seconds.
                    waitingTotal = slideshowDuration[whichImage];
                    if (!slideshowFade[whichImage])
                    {
                        waitingTotal = 0;
                    }
                    if (waitingTime >= waitingTotal)
                    {
                        waitingTime = 0;
                        waiting = false;
                        fading = true;
                        // Queues the next slide's music so it starts while the fade begins; -1
                        // when there is no next slide.
                        musicTested = -1;
                        if (slideshowText.Count > whichImage + 1)
                        {
                            musicTested = whichImage + 1;
                        }
                        fadingTime = 0;
                        fadingTimeAppend = 0;
                    }
                }
                else if (shortwaiting)
                {
                    shortwaitingTime += gameTime.ElapsedGameTime.TotalSeconds;
                    shortwaitingTotal = shortWaitTime;
                    if (shortwaitingTime >= shortwaitingTotal)
                    {
                        shortwaitingTime = 0;
                        shortwaiting = false;

                    }
                }
                else if (fading)
                {
                    // fadingTime is also the cross-fade alpha in DrawUnderUI and DrawUI.
                    fadingTime += gameTime.ElapsedGameTime.TotalSeconds;
                    fadingTotal = fadeTime;
                    if (!slideshowFade[whichImage])
                    {
                        fadingTotal = 0;
                    }
                    if (fadingTime >= fadingTotal)
                    {
                        fadingTime = 0;
                        fading = false;

                        whichImage++;
                        // Past the last slide: step back so the last slide stays valid for
                        // drawing, keep fading set, and close.
                        if (slideshowText.Count <= whichImage)
                        {
                            textChirpTotal = 1;
                            whichImage--;
                            fading = true;
                            Close();
                        }
                        else
                        {
                            // Example: text of 47 characters with start 7 gives 40 × 0.05 = 2
                            // seconds.
                            textChirp = slideshowTextStartPosition[whichImage];
                            textChirpTime = 0;
                            textChirpTotal = textChirpRate * (slideshowText[whichImage].Length - slideshowTextStartPosition[whichImage]);
                            if (voiceover != null)
                            {
                                // Narration of the new slide starts as the fade ends.
                                if (slideshowNarration[whichImage].ToLowerInvariant() != "[none]")
                                {
                                    voiceover.Play(slideshowNarration[whichImage], 1f);
                                }
                                // A continuous narration replaces the character-based time, e.g. a
                                // 6 s clip with modifier 0.8 gives 4.8 s.
                                if (slideshowNarrationContinuous[whichImage].ToLowerInvariant() != "[none]")
                                {
                                    textChirpTotal = voiceover.poolDuration[slideshowNarrationContinuous[whichImage]] * slideshowDurationModifier[whichImage];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A start position above 1 marks an appended slide, whose image fades in over
                    // the previous one.
                    if (slideshowTextStartPosition[whichImage] > 1)
                    {
                        fadingTimeAppend += gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    textChirpTime += gameTime.ElapsedGameTime.TotalSeconds;
                    // Recomputed each frame so a continuous narration below can override it again.
                    textChirpTotal = textChirpRate * (slideshowText[whichImage].Length - slideshowTextStartPosition[whichImage]);
                    if (voiceover != null)
                    {
                        // Slide 0 has no fade into it, so its narration starts here on the first
                        // reveal frame.
                        if (!firstNarrationPlayed && whichImage == 0 && slideshowNarration[whichImage].ToLowerInvariant() != "[none]")
                        {
                            voiceover.Play(slideshowNarration[whichImage], 1f);
                        }
                        firstNarrationPlayed = true;
                        if (slideshowNarrationContinuous[whichImage].ToLowerInvariant() != "[none]")
                        {
                            textChirpTotal = voiceover.poolDuration[slideshowNarrationContinuous[whichImage]] * slideshowDurationModifier[whichImage];
                        }
                    }
                    // Clamped so the reveal fraction below is exactly 1 when the wait begins.
                    if (textChirpTime >= textChirpTotal)
                    {
                        textChirpTime = textChirpTotal;
                        waiting = true;
                        waitingTime = 0;
                        fading = false;
                        fadingTime = 0;
                        fadingTimeAppend = 0;
                    }
                    lasttextChirp = textChirp;
                    // Characters shown are start plus the revealed share of the new characters,
                    // e.g. start 7, length 47, 1 s of 2 s gives 7 + 20 = 27.
                    textChirp = (slideshowTextStartPosition[whichImage] + (int)((slideshowText[whichImage].Length - slideshowTextStartPosition[whichImage]) * Math.Min(textChirpTime / textChirpTotal, 1d)));
                }
            }
            // Runs whether or not the screen is open, which lets slide 0's music start on the
            // first frame.
            if (musicTested >= 0)
            {
                if (slideshowMusic[musicTested].Length > 0 && !slideshowMusic[musicTested].Contains(']'))
                {
                    Music.FadeIn(slideshowMusic[musicTested], 0.5f, 0.25f);
                }
                musicTested = -1;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif,
            ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // The "End Credits" volume follows 1 minus transitionPosition.
            float alpha = (1f - transitionPosition);
            Music.SetVolume("End Credits", alpha, true, 1f);
            Shared.interactedWithMenu = false;
            // Processed every frame, before the open and screen-removal checks that end input
            // handling.
            if (voiceover != null)
                voiceover.Process();
            if (!OpenedFully)
                return;
            if (!gotrid)
                return;
            // Order matters: the Skip button and Escape close the screen, and only other clicks
            // skip ahead within the slideshow.
            if (exitButton.bounds.Contains(x, y) & click)
            {
                Close();
            }
            else if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape))
            {
                Close();
            }
            else if (click)
            {
                skip = true;
            }
        }

        /// <summary>
        /// Draws the current slide plus cross-fading neighbours. During a fade the next slide is
        /// drawn over with alpha fadingTime and the current with 1 minus fadingTime. During the
        /// reveal of an appended slide the previous slide is drawn fully opaque beneath and the
        /// current fades in with fadingTimeAppend.
        /// </summary>
        public override void DrawUnderUI(ref GameTime gameTime)
        {
            float masterPulseVariable = (float)gameTime.TotalGameTime.TotalMilliseconds / 100f;

            float faderAlpha = (float)(1 - fadingTime);
            float faderAlphaAppend = (float)fadingTime;
            float faderAlphaAppendPrequel = 0;
            // Only in the reveal phase of an appended slide.
            if (!fading && !waiting && !shortwaiting && slideshowTextStartPosition[whichImage] > 1)
            {
                faderAlphaAppendPrequel = 1;
                faderAlpha = (float)fadingTimeAppend;
                faderAlphaAppend = 0;
            }
            if (faderAlphaAppendPrequel > 0)
            {
                // Needs a previous slide to draw underneath.
                if (whichImage >= 1)
                {
                    if (slideshowEffects[whichImage - 1].ToLowerInvariant() == "[race]")
                    {
                        DrawRaceImage(slideshowImageFilenames[whichImage - 1], faderAlphaAppendPrequel);
                    }
                    else if (slideshowEffects[whichImage - 1].ToLowerInvariant() == "[racerev]")
                    {
                        DrawRaceImage(slideshowImageFilenames[whichImage - 1], "[Revenants]", faderAlphaAppendPrequel);
                    }
                    else
                    {
                        DrawSlideshowImage(whichImage - 1, faderAlphaAppendPrequel);
                    }
                }
            }
            // "[race]" draws the race named in the image filename on its own background;
            // "[racerev]" puts that race on the Revenants background; anything else is a technique
            // name for the plain image.
            if (slideshowEffects[whichImage].ToLowerInvariant() == "[race]")
            {
                DrawRaceImage(slideshowImageFilenames[whichImage], faderAlpha);
            }
            else if (slideshowEffects[whichImage].ToLowerInvariant() == "[racerev]")
            {
                DrawRaceImage(slideshowImageFilenames[whichImage], "[Revenants]", faderAlpha);
            }
            else
            {
                DrawSlideshowImage(whichImage, faderAlpha);
            }
            // Only during a fade, and only when a next slide exists.
            if (fading && slideshowText.Count > whichImage + 1)
            {
                if (slideshowEffects[whichImage + 1].ToLowerInvariant() == "[race]")
                {
                    DrawRaceImage(slideshowImageFilenames[whichImage + 1], faderAlphaAppend);
                }
                else if (slideshowEffects[whichImage + 1].ToLowerInvariant() == "[racerev]")
                {
                    DrawRaceImage(slideshowImageFilenames[whichImage + 1], "[Revenants]", faderAlphaAppend);
                }
                else
                {
                    DrawSlideshowImage(whichImage + 1, faderAlphaAppend);
                }
            }
        }

        public override void DrawUI(ref GameTime gameTime)
        {
            DrawUI(false, gameTime);
        }
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            DrawUI(true, gameTime);
        }
        /// <summary>
        /// Scales the 1920x1080 image by the larger screen ratio so it covers the screen, centred,
        /// with overflow cropped. Example 1280x1024: ratios 0.667 and 0.948 give 1820x1024 at x =
        /// -270.
        /// </summary>
        private void DrawSlideshowImage(int whichImage, float alpha)
        {

            float multWidth = (float)GameOptions.screenWidth / 1920f;
            float multHeight = (float)GameOptions.screenHeight / 1080f;

            float mult = Math.Max(multWidth, multHeight);
            int scaledWidth = (int)(1920f * mult);
            int scaledHeight = (int)(1080f * mult);

            Rectangle pictureBounds = new Rectangle(GameOptions.screenWidth / 2 - (int)(scaledWidth / 2), GameOptions.screenHeight / 2 - (int)(scaledHeight / 2), scaledWidth, scaledHeight);



            holographicEffect.Parameters["frame"].SetValue(Shared.animTime);
            holographicEffect.Parameters["alpha"].SetValue(1f);
            holographicEffect.Parameters["fadeedges"].SetValue(false);
            holographicEffect.Parameters["blackness"].SetValue(1f);

            Texture2D image = slideshowImages[whichImage];
            // The slide's effect string must name a technique in the holographic shader.
            holographicEffect.CurrentTechnique = holographicEffect.Techniques[slideshowEffects[whichImage]];
            holographicEffect.Parameters["alpha"].SetValue(alpha);
            holographicEffect.Parameters["blackness"].SetValue(1f);
            // Immediate sort mode applies the effect parameters set above to this draw.
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate, holographicEffect);
            SpriteBatchXNA.Draw(image, pictureBounds, Color.White);
            SpriteBatchXNA.End();
        }
        private void DrawRaceImage(string racename, float alpha)
        {
            // The race is used for both the background and the figures.
            DrawRaceImage(racename, racename, alpha);
        }

        /// <summary>
        /// The race names are read from "[Name]" tokens: the text after the first "[", without the
        /// last character, e.g. "x/[Ab]" gives "Ab". Passing a different background token puts the
        /// figures on another race's background.
        /// </summary>
        private void DrawRaceImage(string racename, string racenameBackground, float alpha)
        {
            Color colouring = Color.White;
            int imageNameStart = racename.IndexOf("[");
            string stype = racename.Substring(imageNameStart + 1, racename.Length - 2 - imageNameStart);
            Race.RaceImages images = Race.raceImages[stype];

            int imageNameStartBackground = racenameBackground.IndexOf("[");
            string stypeBackground = racenameBackground.Substring(imageNameStartBackground + 1, racenameBackground.Length - 2 - imageNameStartBackground);
            Race.RaceImages imagesBackground = Race.raceImages[stypeBackground];

            raceEffect.Parameters["frame"].SetValue(Shared.animTime);
            raceEffect.Parameters["alpha"].SetValue(1f);
            // The generic shader data comes from the figures' race, even when the background race
            // differs.
            raceEffect.Parameters["genericdata"].SetValue(images.diplomacyScreenGenericData);
            raceEffect.Parameters["fadeedges"].SetValue(false);
            raceEffect.Parameters["blackness"].SetValue(1f);

            raceEffect.CurrentTechnique = raceEffect.Techniques[imagesBackground.effectNameBackground];
            raceEffect.Parameters["alpha"].SetValue(alpha);
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate, raceEffect);
            // From here each colour carries the sprite's position and size as screen fractions (x,
            // y, width, height) for the shader, instead of a tint.
            colouring = new Color(0f, 0f, 1f, 1f);
            float posX = 0f;
            float posY = 0f;
            float scale = 0f;
            float width = 0f;
            float height = 0f;
            float XPos = 0f;
            float YPos = 0f;
            float backgroundMagnification = 2f;
            // Fraction of the screen below the bottom strip, e.g. 200 pixels of 1080 is about
            // 0.185.
            float bottomImageHeight = ((float)GameOptions.screenHeight - (float)bottomImage.bounds.Y) / (float)GameOptions.screenHeight;

            float multWidth = (float)GameOptions.screenWidth / 1920f;
            float multHeight = (float)GameOptions.screenHeight / 1080f;

            float mult = Math.Max(multWidth, multHeight);

            posX = imagesBackground.diplomacyScreenBackgroundPos.X;
            // With magnification 2 this is 0, so the doubled background layer is centred on the
            // top edge, and it is not scaled by mult.
            posY = 0.5f - 0.5f * (backgroundMagnification - 1f);
            scale = imagesBackground.diplomacyScreenBackgroundPos.Z * backgroundMagnification;
            width = imagesBackground.background.Width * scale;
            height = imagesBackground.background.Height * scale;
            XPos = (GameOptions.screenWidth * posX) - (width / 2);
            YPos = (GameOptions.screenHeight * posY) - (height / 2);
            colouring = new Color((float)(XPos / GameOptions.screenWidth), (float)(YPos / GameOptions.screenHeight), (float)(width / GameOptions.screenWidth), (float)(height / GameOptions.screenHeight));
            SpriteBatchXNA.Draw(imagesBackground.background, new Rectangle((int)XPos, (int)YPos, (int)width, (int)height), colouring);

            //diplobackgroundimage
            posX = imagesBackground.diplomacyScreenBackgroundPos.X;
            posY = 0.5f;
            scale = imagesBackground.diplomacyScreenBackgroundPos.Z;
            width = imagesBackground.background.Width * scale * mult;
            height = imagesBackground.background.Height * scale * mult;
            XPos = (GameOptions.screenWidth * posX) - (width * 0.5f);
            YPos = (GameOptions.screenHeight * posY) - (height * 0.5f);
            // The second background draw uses the full area. The third is squeezed above the
            // bottom strip, reading from a source top of squish × strip height × the position's Y,
            // e.g. strip 200, Y 0.25 and squish 1 give a source top of 50 and a destination height
            // reduced by 200.
            float bottomHeightSquish = ((float)(GameOptions.screenHeight - bottomImage.bounds.Y) * (1f - imagesBackground.diplomacyScreenBackgroundPos.Y));
            float normbottomHeight = ((float)(GameOptions.screenHeight - bottomImage.bounds.Y) * 1f);
            colouring = new Color((float)(XPos / GameOptions.screenWidth), (float)(YPos / GameOptions.screenHeight), (float)(width / GameOptions.screenWidth), (float)(height / GameOptions.screenHeight));
            SpriteBatchXNA.Draw(imagesBackground.background, new Rectangle((int)XPos, (int)YPos, (int)width, (int)height), null, colouring);
            SpriteBatchXNA.Draw(imagesBackground.background, new Rectangle((int)XPos, (int)YPos, (int)width, (int)(height - normbottomHeight)), new Rectangle?(new Rectangle(0, (int)((normbottomHeight * GameOptions.diplomacyScreenSquish) - (bottomHeightSquish * GameOptions.diplomacyScreenSquish)), (int)width, (int)(height - (normbottomHeight * GameOptions.diplomacyScreenSquish)))), colouring);


            // The figures get their own technique only when they share the background's race and
            // the two technique names differ; with "[racerev]" they stay on the background
            // technique.
            if (images.effectNameBackground != images.effectNameCharacter && racenameBackground == racename)
            {
                SpriteBatchXNA.End();
                raceEffect.CurrentTechnique = raceEffect.Techniques[images.effectNameCharacter];
                raceEffect.Parameters["blackness"].SetValue(1f);
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate, raceEffect);
            }
            //second diplomat
            posX = images.diplomacyScreenDiplomatPos.X * 0.75f;
            // Raised by the strip fraction, e.g. Y 0.5 gives 0.79 - 0.185 ≈ 0.605 of the screen
            // height.
            posY = (images.diplomacyScreenDiplomatPos.Y * 1.58f) - bottomImageHeight;
            scale = images.diplomacyScreenDiplomatPos.Z;
            width = images.diplomat.Width * scale * 0.8f;
            height = images.diplomat.Height * scale * 0.8f;
            XPos = (GameOptions.screenWidth * posX) - (width / 2);
            YPos = (GameOptions.screenHeight * posY) - (height / 2);
            colouring = new Color((float)(XPos / GameOptions.screenWidth), (float)(YPos / GameOptions.screenHeight), (float)(width / GameOptions.screenWidth), (float)(height / GameOptions.screenHeight));
            SpriteBatchXNA.Draw(images.soldier, new Rectangle((int)XPos, (int)YPos, (int)width, (int)height), colouring);

            posX = images.diplomacyScreenDiplomatPos.X * 1.25f;
            posY = (images.diplomacyScreenDiplomatPos.Y * 1.58f) - bottomImageHeight;
            scale = images.diplomacyScreenDiplomatPos.Z;
            width = images.diplomat.Width * scale * 0.8f;
            height = images.diplomat.Height * scale * 0.8f;
            XPos = (GameOptions.screenWidth * posX) - (width / 2);
            YPos = (GameOptions.screenHeight * posY) - (height / 2);
            colouring = new Color((float)(XPos / GameOptions.screenWidth), (float)(YPos / GameOptions.screenHeight), (float)(width / GameOptions.screenWidth), (float)(height / GameOptions.screenHeight));
            SpriteBatchXNA.Draw(images.scientist, new Rectangle((int)XPos, (int)YPos, (int)width, (int)height), colouring);
            //main diplomat
            posX = images.diplomacyScreenDiplomatPos.X;
            posY = (images.diplomacyScreenDiplomatPos.Y * 1.58f) - bottomImageHeight;
            scale = images.diplomacyScreenDiplomatPos.Z;
            width = images.diplomat.Width * scale;
            height = images.diplomat.Height * scale;
            XPos = (GameOptions.screenWidth * posX) - (width / 2);
            YPos = (GameOptions.screenHeight * posY) - (height / 2);
            colouring = new Color((float)(XPos / GameOptions.screenWidth), (float)(YPos / GameOptions.screenHeight), (float)(width / GameOptions.screenWidth), (float)(height / GameOptions.screenHeight));

            Texture2D tex = images.diplomat;
            SpriteBatchXNA.Draw(tex, new Rectangle((int)XPos, (int)YPos, (int)width, (int)height), colouring);
            SpriteBatchXNA.End();
        }
        /// <summary>
        /// With justStencillableParts only the bottom strip is drawn, for the mask pass. Strip
        /// alpha: 1 when both current and next slides have text, fadingTime when text is about to
        /// appear, 1 minus fadingTime when it is about to vanish, and nothing is drawn when neither
        /// has text.
        /// </summary>
        private void DrawUI(bool justStencillableParts, GameTime gameTime)
        {
            bool currentText = true;
            bool nextText = false;
            if (slideshowText[whichImage] == null || slideshowText[whichImage].Length == 0)
            {
                currentText = false;
            }
            if (slideshowText.Count > whichImage + 1)
            {
                if (slideshowText[whichImage + 1] == null || slideshowText[whichImage + 1].Length == 0)
                {
                    nextText = false;
                }
                else
                {
                    nextText = true;
                }
            }
            // No text now or next means no strip, button or text at all.
            if (!currentText && !nextText) { return; }
            float alpha = 1f;
            if (!currentText && nextText)
            {
                alpha = (float)fadingTime;
            }
            if (currentText && !nextText)
            {
                alpha = (float)(1 - fadingTime);
            }
            Color colour = new Color(1f, 1f, 1f, alpha);
            bottomImage.Draw(colour, colour, 0);
            if (justStencillableParts)
            {
                return;
            }
            // Bottom-right corner with a margin of half the button's size.
            exitButton.Move(GameOptions.screenWidth - exitButton.bounds.Width - (exitButton.bounds.Width / 2), GameOptions.screenHeight - exitButton.bounds.Height - (exitButton.bounds.Height / 2));
            exitButton.alpha = alpha;
            exitButton.textColour = colour;
            exitButton.textMousedOverColour = colour;
            // The button is hidden while a real, uncompleted mission is waiting to start.
            if (!(missionToActivate != null && missionToActivate.realMission) || missionToActivate.missionCompleted)
            {
                exitButton.Draw(colour, colour, 0);
            }
            // Text box inset by 140 × uiScale at the sides and half that at the top.
            int widthOffset = (int)((Shared.uiScale * 140));
            Rectangle rect = new Rectangle(bottomImage.bounds.X + widthOffset, bottomImage.bounds.Y + (widthOffset / 2), GameOptions.screenWidth - (widthOffset * 2), GameOptions.screenHeight - widthOffset);
            string st = "";
            // At 0 the revealed string stays empty.
            if (textChirp > 0)
            {
                st = slideshowText[whichImage].Substring(0, textChirp);
            }
            float disappear = 0;
            // No-fade slides keep the text at full opacity through Math.Max below.
            if (!slideshowFade[whichImage])
            {
                disappear = 1f;
            }

            // Fades by 1 minus fadingTime squared, e.g. 0.75 at fadingTime 0.5. The grey full text
            // is drawn first, so the white revealed part covers it.
            Color textColourGhost = new Color(0.5f, 0.5f, 0.5f, Math.Max((float)(1d - (fadingTime * fadingTime)) * alpha, disappear));
            Shared.DrawTextInBox(18, true, slideshowTextFull[whichImage], rect, textColourGhost, Shared.CentreAxis.none, true);

            Color textColour = new Color(1f, 1f, 1f, Math.Max((float)(1d - (fadingTime * fadingTime)) * alpha, disappear));
            Shared.DrawTextInBox(18, true, st, rect, textColour, Shared.CentreAxis.none, true);
        }

        public override void UnloadContent()
        {
        }


        /// <summary>
        /// Saves settings, marks the main menu and galaxy screen as reopened, and removes every
        /// screen except MainMenuScreen and this one before freeing memory.
        /// </summary>
        internal void GetRidOfOldScreens()
        {
            GameOptions.SaveSettingsToFile();
            MainMenuScreen.instance.justReOpened = true;
            Game1.galaxyScreen.justReOpened = true;
            foreach (GameScreen g in Game1.reference.screenManager.GetScreens())
            {
                if (g.GetType() != typeof(MainMenuScreen) && g != this)
                {
                    Game1.reference.screenManager.RemoveScreen(g);
                }
            }
            Shared.MemoryCleanup(true, true);
        }
        /// <summary>
        /// With a pending mission the mission is generated and started, and either its opening
        /// conversation is triggered or its first stage is activated with an autosave. The other
        /// screens are kept in that case. Otherwise the old screens are removed and a ScoreScreen
        /// follows. Either way this screen removes itself.
        /// </summary>
        internal void Close()
        {
            if (missionToActivate != null)
            {
                Level.GenerateMission(missionToActivate);
                Level.singleplayerMission.started = true;
                Level.singleplayerMission.Evaluate(false);
                if (Level.singleplayerMission.startWithConversation != null && Level.singleplayerMission.startWithConversation.Length > 0)
                {
                    Level.singleplayerMission.TriggerConversation(Level.singleplayerMission.startWithConversation);
                    // Cleared so the opening conversation is not triggered a second time.
                    Level.singleplayerMission.startWithConversation = "";
                }
                else
                {
                    Level.singleplayerMission.stages[0].active = true;
                    GalaxyScreen.instance.autosave = true;
                }
            }
            else
            {
                GetRidOfOldScreens();
            }
            Game1.reference.screenManager.RemoveScreen(this);
            if (missionToActivate == null)
            {
                Game1.reference.screenManager.AddScreen(new ScoreScreen(), null);
            }
        }
    }
}
