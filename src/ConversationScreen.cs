/*
 * Plays a scripted conversation or cutscene as a slideshow. LoadConversationFromFile turns a
 * key=value text file into per-slide lists and one Message per text line. Update moves each slide
 * through typing, waiting and fading, and the draw methods render the slide image or race
 * portraits through a shader, with the typed text or the response choices on top. When a slide's
 * message has responses, Update pauses until HandleInput applies the clicked response's rewards,
 * effects, mission stages and follow-up file. Slide triggers and responses can append more files
 * to the same lists while it plays, and closing runs ExitCleanup, which can complete the mission,
 * open the score screen or start a victory sequence.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Linq.Expressions;

#endregion

namespace Predestination
{
    /// <summary>
    /// A slideshow screen whose constructor also stores itself in the static instance field, so
    /// other code reaches the most recently created conversation through
    /// ConversationScreen.instance.
    /// </summary>
    public class ConversationScreen : GameScreen
    {
        /// <summary>
        /// Assigned in every constructor call and never cleared here, so after a conversation
        /// closes it still refers to that finished screen until another one is created.
        /// </summary>
        public static ConversationScreen instance;
        /// <summary>
        /// Both effects are loaded from the same shader asset with the same parameters.
        /// holographicEffect draws plain slide images and raceEffect draws race backgrounds and
        /// portraits. Each gets its technique chosen by name just before drawing.
        /// </summary>
        Effect holographicEffect, raceEffect;
        public ColouredUIElement bottomImage;
        /// <summary>
        /// The slideshow lists are parallel and indexed by slide number (whichImage). Most get one
        /// entry per image line. slideshowText, slideshowTextFull, slideshowTextAppended and
        /// messages get one per text or append text line, and slideshowEffects one per effect line.
        /// A file must therefore give each image exactly one text line and one effect line for the
        /// indexes to line up.
        /// </summary>
        public List<Texture2D> slideshowImages = new List<Texture2D>();
        public List<string> slideshowText = new List<string>();
        /// <summary>
        /// Complete text of a chain of appended slides. Every slide in the chain can draw the whole
        /// passage in grey behind the part typed so far.
        /// </summary>
        public List<string> slideshowTextFull = new List<string>();
        public List<string> slideshowEffects = new List<string>();
        public List<string> slideshowImageFilenames = new List<string>();
        public List<string> slideshowMusic = new List<string>();
        /// <summary>
        /// Clip to play when the slide begins, or "[none]"; played through voiceover in Update.
        /// </summary>
        public List<string> slideshowNarration = new List<string>();
        /// <summary>
        /// When not "[none]", the length of this clip in voiceover.poolDuration, times the slide's
        /// duration modifier, replaces the per-character typing time.
        /// </summary>
        public List<string> slideshowNarrationContinuous = new List<string>();
        public List<double> slideshowDuration = new List<double>();
        /// <summary>
        /// Multiplier for narration-based typing time, taken from the optional third field of an
        /// image line. It defaults to 1.
        /// </summary>
        public List<double> slideshowDurationModifier = new List<double>();
        /// <summary>
        /// Index of the first character to type on this slide. For an appended slide it equals the
        /// length of the preceding slide's text, so only the new words type in. Draw code treats
        /// values above 1 as marking an appended slide.
        /// </summary>
        public List<int> slideshowTextStartPosition = new List<int>();
        public List<bool> slideshowFade = new List<bool>();
        /// <summary>
        /// True for slides created by append text; Update's skip and the append loop in the loader
        /// walk these flags to find the ends of a chain.
        /// </summary>
        public List<bool> slideshowTextAppended = new List<bool>();
        /// <summary>
        /// Slide triggers fire once, when the slide finishes fading in Update: mission stages, an
        /// immediate victory sequence, a victory or points screen remembered for closing, and a
        /// follow-up conversation file. Null, empty or false means no trigger.
        /// </summary>
        public List<List<string>> slideshowTriggerMissionStage = new List<List<string>>();
        public List<string> slideshowTriggerVictoryScreen = new List<string>();
        public List<string> slideshowTriggerSetVictoryScreen = new List<string>();
        public List<bool> slideshowTriggerPointsScreen = new List<bool>();
        public List<bool> slideshowTriggerSetPointsScreen = new List<bool>();
        public List<string> slideshowTriggerConversation = new List<string>();
        /// <summary>
        /// Victory file recorded by a set victory slide. ExitCleanup starts it when the screen
        /// leaves, instead of immediately.
        /// </summary>
        public string victoryTriggerOnClose;
        /// <summary>
        /// Set by either points screen trigger. ExitCleanup then marks the mission completed and
        /// successful and opens the score screen.
        /// </summary>
        public bool pointsTriggerOnClose;
        /// <summary>
        /// Set by a plain click in HandleInput and consumed by the next Update, which jumps the
        /// current typing or wait to its end.
        /// </summary>
        bool skip;
        /// <summary>
        /// textChirp is how many characters of the current slide's text are shown so far; DrawUI
        /// draws that prefix in white.
        /// </summary>
        int textChirp, lasttextChirp;
        /// <summary>
        /// State flags for Update. With none set the current slide is typing; typing then leads to
        /// waiting, and waiting to fading.
        /// </summary>
        bool waiting, fading, shortwaiting;
        /// <summary>
        /// Elapsed and target times in seconds for each state. The *Total values are recomputed
        /// every frame from the current slide's settings. fadingTimeAppend fades in an appended
        /// slide's image while its words type.
        /// </summary>
        double waitingTime, waitingTotal, shortwaitingTime, shortwaitingTotal, fadingTime, fadingTimeAppend, fadingTotal;
        /// <summary>
        /// textChirpRate is seconds per character, and textChirpTotal is the time to type the
        /// current slide.
        /// </summary>
        double textChirpTime, textChirpTotal, textChirpRate;
        /// <summary>
        /// Default durations in seconds, set in the constructor: 2 for the pause after text, 1 for
        /// the fade and 0.5 for the short wait.
        /// </summary>
        double longWaitTime, fadeTime, shortWaitTime;
        /// <summary>
        /// Current slide; indexes every slideshow list and messages.
        /// </summary>
        int whichImage;
        public int winner;

        /// <summary>
        /// Which race portraits DrawRaceImage shows: a single figure, the diplomat flanked by
        /// soldier and scientist (AllThree), or no figure (None).
        /// </summary>
        public enum LeaderDisplayType
        {
            Scientist, Diplomat, Soldier, AllThree, None
        }

        /// <summary>
        /// One Message per text or append text line, indexed like the slides. A message with
        /// responses makes Update pause for a choice at the end of its slide.
        /// </summary>
        public List<Message> messages = new List<Message>();
        /// <summary>
        /// Holds one slide's text and its clickable responses; only the first three can be shown or
        /// chosen. Every per-response list is indexed by response number and kept the same length
        /// by AddResponse. The inner lists allow several rewards of one kind on one response.
        /// </summary>
        [Serializable]
        public class Message
        {
            /// <summary>
            /// Effects a response can carry. They are matched by name, ignoring case, in response
            /// special effect lines. ProcessMissionEffects applies the scoring and diplomacy ones,
            /// and DrawUI picks the response icon from them.
            /// </summary>
            public enum MessageEffect
            {
                None, DecreaseFavour, IncreaseFavour, DeclareWar, ResearchBreakthrough, Peaceful, Warmonger, HiddenEnding, CanonEnding, BonusPoints
            }

            /// <summary>
            /// Heading drawn above the response rows while the responses are on screen.
            /// </summary>
            public string topMessage;
            public string messageText;
            public List<string> responses;

            /// <summary>
            /// Per response: mission stages passed to mission.TriggerActiveStage when it is chosen.
            /// </summary>
            public List<List<string>> triggerMissionStage;
            public List<string> triggerVictoryScreen;
            /// <summary>
            /// Per response: a conversation file name, relative to the base path, appended to the
            /// slideshow when chosen. An empty string means none.
            /// </summary>
            public List<string> triggerMessage;
            /// <summary>
            /// Per response: effects, with effectStrength holding the matching strength at the same
            /// inner index.
            /// </summary>
            public List<List<MessageEffect>> effect;
            public List<List<int>> effectStrength;
            public List<List<string>> responseFreeTech;
            /// <summary>
            /// Race index per free tech, parallel to responseFreeTech; -1 means the player's race
            /// when granted.
            /// </summary>
            public List<List<int>> responseFreeTechRace;
            public List<List<string>> responseFreeShipCaptain;
            public List<List<string>> responseFreePlanetLeader;
            public List<List<string>> responseMemoryEvent;
            /// <summary>
            /// Per response, three parallel lists describing planets to transfer: environment type,
            /// thief race and race stolen from.
            /// </summary>
            public List<List<Planet.EnvironmentType>> stealPlanetType;
            public List<List<int>> stealPlanetThief;
            public List<List<int>> stealPlanetStealFrom;

            /// <summary>
            /// Starts with empty text and no responses; the loader fills in messageText and adds
            /// responses line by line.
            /// </summary>
            public Message()
            {
                topMessage = "";
                messageText = "";
                responses = new List<string>();

                triggerMissionStage = new List<List<string>>();
                triggerVictoryScreen = new List<string>();
                triggerMessage = new List<string>();
                effect = new List<List<MessageEffect>>();
                effectStrength = new List<List<int>>();
                responseFreeTech = new List<List<string>>();
                responseFreeTechRace = new List<List<int>>();
                responseMemoryEvent = new List<List<string>>();
                responseFreePlanetLeader = new List<List<string>>();
                responseFreeShipCaptain = new List<List<string>>();

                stealPlanetType = new List<List<Planet.EnvironmentType>>();
                stealPlanetThief = new List<List<int>>();
                stealPlanetStealFrom = new List<List<int>>();
            }

            /// <summary>
            /// Adds a response together with an empty slot in every per-response list. Later
            /// response lines in the file write to the last slot, so they attach to this response.
            /// </summary>
            public void AddResponse(string text)
            {
                responses.Add(text);

                triggerMissionStage.Add(new List<string>());
                triggerVictoryScreen.Add("");
                triggerMessage.Add("");
                effect.Add(new List<MessageEffect>());
                effectStrength.Add(new List<int>());
                responseFreeTech.Add(new List<string>());
                responseFreeTechRace.Add(new List<int>());
                responseMemoryEvent.Add(new List<string>());
                responseFreePlanetLeader.Add(new List<string>());
                responseFreeShipCaptain.Add(new List<string>());

                stealPlanetType.Add(new List<Planet.EnvironmentType>());
                stealPlanetThief.Add(new List<int>());
                stealPlanetStealFrom.Add(new List<int>());
            }

            /// <summary>
            /// Attaches an effect and its strength to the most recently added response. AddResponse
            /// must have run first, since the last slot is indexed.
            /// </summary>
            internal void AddResponseSpecialEffect(MessageEffect typeFound, int effectStrengthSpecified)
            {
                effect[effect.Count - 1].Add(typeFound);
                effectStrength[effectStrength.Count - 1].Add(effectStrengthSpecified);
            }

            /// <summary>
            /// Records one planet transfer on the most recently added response. As with effects, a
            /// response must already exist.
            /// </summary>
            internal void AddResponseStealPlanet(Planet.EnvironmentType typeFound, int thiefRace, int stealFromRace)
            {
                stealPlanetType[stealPlanetType.Count - 1].Add(typeFound);
                stealPlanetThief[stealPlanetThief.Count - 1].Add(thiefRace);
                stealPlanetStealFrom[stealPlanetStealFrom.Count - 1].Add(stealFromRace);
            }
        }

        /// <summary>
        /// Set only when the caller's mission is real and not yet completed; otherwise it stays
        /// null.
        /// </summary>
        public SingleplayerMission mission;
        public Voiceover voiceover;
        /// <summary>
        /// Race index of the conversation partner, read from the file's conversation partner line.
        /// It feeds the enemy placeholders, the music choice and the diplomacy effects.
        /// </summary>
        public int whichRaceTalkingTo;

        /// <summary>
        /// True while the current message's responses are on screen. Update then does nothing, and
        /// HandleInput watches for a click on a response.
        /// </summary>
        public bool pausedWaitingForResponses;
        /// <summary>
        /// Set when a response is chosen, so the next fading pass continues instead of pausing
        /// again. It is cleared once that fade completes.
        /// </summary>
        public bool selectedResponse;
        /// <summary>
        /// Index of the response under the mouse, or -1. It is rebuilt on every HandleInput call.
        /// </summary>
        public int responseHighlight;
        /// <summary>
        /// Three stacked row rectangles for the response text, with icon squares to their left, all
        /// sized in the constructor from the bottom panel.
        /// </summary>
        public Rectangle responseArea1, responseArea2, responseArea3;
        public Rectangle responseIcon1, responseIcon2, responseIcon3;
        public ColouredUIElement iconDecreaseFavour, iconIncreaseFavour, iconMission, iconDeclareWar, iconResearchBreakthrough, iconHiddenEndingBonus, iconCanonEndingBonus;

        public string voiceoverPath;
        public string imagesPath;
        /// <summary>
        /// Folder that every conversation file name, first or triggered, is appended to.
        /// </summary>
        public string conversationBaseFilePath;

        /// <summary>
        /// Per-slide portrait choice and the name drawn at the top of the screen; the defaults are
        /// AllThree and an empty name.
        /// </summary>
        public List<LeaderDisplayType> slideshowLeaderDisplayType = new List<LeaderDisplayType>();
        public List<string> slideshowLeaderNameOverride = new List<string>();

        /// <summary>
        /// Builds the screen, sets up both shaders and the response layout, then loads the first
        /// conversation file at once. All slide lists are therefore filled before the first Update
        /// or draw.
        /// </summary>
        public ConversationScreen(int winnerRace, string conversationBaseFilePath, string conversationFileName, string voiceoverPath, string imagesPath, SingleplayerMission singleplayerMission)
        {
            // Completed or non-real missions are not kept, so triggers and rewards that go through
            // mission have no mission object in that case.
            if(singleplayerMission != null && singleplayerMission.realMission && !singleplayerMission.missionCompleted)
            {
                mission = singleplayerMission;
            }

            Planet.EnvironmentType ourEnv = Planet.EnvironmentType.INVALID;
            int radius = -1;
            int costOrCount = -1;
            // Default timings in seconds, used by the loader as slide defaults and by Update as
            // state lengths.
            longWaitTime = 2;
            fadeTime = 1;
            shortWaitTime = 0.5;

            winner = winnerRace;
            // The screen takes 1.5 seconds to open; Update only advances the slideshow once it has
            // opened fully.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);


            instance = this;
            // The mouse is shown because responses are chosen by clicking.
            Game1.reference.IsMouseVisible = true;
            this.voiceoverPath = voiceoverPath;
            this.imagesPath = imagesPath;
            this.conversationBaseFilePath = conversationBaseFilePath;

            string filePath = conversationBaseFilePath + conversationFileName;

            // A mission may ship its own shader. If any file whose name contains
            // conversationShader sits directly in the mission folder, that asset is loaded, with
            // Content/ or /Content removed from the path so Content.Load gets a name below the
            // content root. Otherwise the default holographic shader is used.
            string shaderPath = mission.directory + "/conversationShader";
            shaderPath = shaderPath.Replace("Content/", "");
            shaderPath = shaderPath.Replace("/Content", "");
            string[] shaderMatches = Directory.GetFiles(mission.directory, "*conversationShader*", SearchOption.TopDirectoryOnly);
            if(shaderMatches.Length == 0)
            {
                shaderPath = "Shaders\\victoryHolographicEffect";
            }
            holographicEffect = Shared.Content.Load<Effect>(shaderPath);
            // Both effects receive the same noise texture, hex normal map, screen size and aspect
            // values.
            Texture2D noise = Shared.Content.Load<Texture2D>("Races\\Kazzir\\noise.png");
            holographicEffect.Parameters["perlin"].SetValue(noise);
            Texture2D normalMap = Shared.Content.Load<Texture2D>("Races\\hexnormal.png");
            holographicEffect.Parameters["normalT"].SetValue(normalMap);
            holographicEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            // aspect maps screen pixels back to the 1920x1080 layout. At 1280x720 it is (1.5,
            // 1.5), and at 3840x2160 it is (0.5, 0.5).
            holographicEffect.Parameters["aspect"].SetValue(new Vector2(1920f / GameOptions.screenWidth, 1080f / GameOptions.screenHeight));
            Viewport viewport = Shared.Device.Viewport;
            // Orthographic projection from pixel coordinates with a top-left origin, combined with
            // a half-pixel shift. This is the usual transform for a custom sprite effect, so
            // textures land on whole pixels.
            var projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            var halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            holographicEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);
            holographicEffect.Parameters["ViewportSize"].SetValue(new Vector2(viewport.Width, viewport.Height));

            // The race effect is loaded from the same asset and set up the same way; DrawRaceImage
            // picks its technique per race.
            raceEffect = Shared.Content.Load<Effect>(shaderPath);
            raceEffect.Parameters["perlin"].SetValue(noise);
            raceEffect.Parameters["normalT"].SetValue(normalMap);
            raceEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            raceEffect.Parameters["aspect"].SetValue(new Vector2(1920f / GameOptions.screenWidth, 1080f / GameOptions.screenHeight));
            raceEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);
            raceEffect.Parameters["ViewportSize"].SetValue(new Vector2(viewport.Width, viewport.Height));

            // 0.1 seconds per character, so a 50-character slide types in 5 seconds unless
            // narration sets the time.
            textChirpRate = 0.1f;

            // The diplomacy panel is placed at the bottom edge and raised by half its height. Its
            // top edge is where the text box and the response rows begin.
            bottomImage = new ColouredUIElement("", "\\Windows\\DiplomacyBottom", "", 0, GameOptions.screenHeight);
            bottomImage.MoveBy(0, -bottomImage.bounds.Height / 2);

            // Rows fill the panel minus a tenth margin top and bottom, split into thirds. With a
            // 300-pixel panel, rows start 30 pixels below its top and are 80 tall. At 1920 wide
            // with uiScale 1, each row starts at x = 192 + 100 = 292 and is 1920 - 384 - 100 =
            // 1436 wide.
            int responseHeight = GameOptions.screenHeight - bottomImage.bounds.Top;
            int iconSize = (int)(Shared.uiScale * 100);
            responseArea1 = new Rectangle((GameOptions.screenWidth / 10) + iconSize, bottomImage.bounds.Top + (responseHeight / 10), GameOptions.screenWidth - (GameOptions.screenWidth / 5) - iconSize, (responseHeight - (responseHeight / 5)) / 3);
            // The second row is offset down by one row height and the third by two, so the three
            // rows stack without gaps.
            responseArea2 = new Rectangle((GameOptions.screenWidth / 10) + iconSize, bottomImage.bounds.Top + (responseHeight / 10), GameOptions.screenWidth - (GameOptions.screenWidth / 5) - iconSize, (responseHeight - (responseHeight / 5)) / 3); responseArea2.Offset(0, ((responseHeight - (responseHeight / 5)) / 3));
            responseArea3 = new Rectangle((GameOptions.screenWidth / 10) + iconSize, bottomImage.bounds.Top + (responseHeight / 10), GameOptions.screenWidth - (GameOptions.screenWidth / 5) - iconSize, (responseHeight - (responseHeight / 5)) / 3); responseArea3.Offset(0, ((responseHeight - (responseHeight / 5)) / 3)); responseArea3.Offset(0, ((responseHeight - (responseHeight / 5)) / 3));
            // Icon squares share each row's top edge and sit in the left margin, before the text.
            responseIcon1 = new Rectangle((GameOptions.screenWidth / 10), responseArea1.Top, iconSize, iconSize);
            responseIcon2 = new Rectangle((GameOptions.screenWidth / 10), responseArea2.Top, iconSize, iconSize);
            responseIcon3 = new Rectangle((GameOptions.screenWidth / 10), responseArea3.Top, iconSize, iconSize);

            iconDecreaseFavour = new ColouredUIElement("", "Conversation Response Icons\\FavourDecrease", "", 0, 0);
            iconIncreaseFavour = new ColouredUIElement("", "Conversation Response Icons\\FavourIncrease", "", 0, 0);
            iconMission = new ColouredUIElement("", "Conversation Response Icons\\Mission", "", 0, 0);
            iconDeclareWar = new ColouredUIElement("", "Conversation Response Icons\\DeclareWar", "", 0, 0);
            iconResearchBreakthrough = new ColouredUIElement("", "Conversation Response Icons\\ResearchBreakthrough", "", 0, 0);
            iconHiddenEndingBonus = new ColouredUIElement("", "Conversation Response Icons\\HiddenEnding", "", 0, 0);
            iconCanonEndingBonus = new ColouredUIElement("", "Conversation Response Icons\\CanonEnding", "", 0, 0);

            // No response is highlighted until the mouse is over one.
            responseHighlight = -1;

            voiceover = new Voiceover(voiceoverPath);

            // Loads with append false, so every list starts empty and whichImage is reset to 0.
            LoadConversationFromFile(filePath, voiceoverPath, imagesPath, false);
            // Clears the accumulated game time, so the next frame's elapsed time does not include
            // the file and texture loading and the timers do not jump.
            Game1.reference.screenManager.Game.ResetElapsedTime();

            // Fades in the partner race's music track. The partner is known only after the file is
            // loaded.
            Music.FadeIn(Level.races[whichRaceTalkingTo].name, 0.5f, 1f);
        }

        /// <summary>
        /// Parses a conversation file into the slideshow lists and messages. With append false
        /// every list is replaced. With append true, new slides go after all existing ones, which
        /// is how triggered follow-up files continue the same slideshow. Each line's text before
        /// '=' picks the action, and most actions change the entry made by the latest image line or
        /// the latest text message.
        /// </summary>
        private void LoadConversationFromFile(string conversationFilePath, string voiceoverPath, string imagesPath, bool append)
        {
            if(!append || slideshowImages == null)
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

                messages = new List<Message>();

                slideshowLeaderDisplayType = new List<LeaderDisplayType>();
                slideshowLeaderNameOverride = new List<string>();

                slideshowTriggerMissionStage = new List<List<string>>();
                slideshowTriggerVictoryScreen = new List<string>();
                slideshowTriggerSetVictoryScreen = new List<string>();
                slideshowTriggerConversation = new List<string>();
                slideshowTriggerPointsScreen = new List<bool>();
                slideshowTriggerSetPointsScreen = new List<bool>();
            }

            // All line breaks become the dagger character, so the text splits into lines on one
            // separator. Each double-dagger pass halves a run of breaks, so the four passes merge
            // up to 16 consecutive breaks into one. Any empty lines left are skipped by the length
            // check.
            string fileText = File.ReadAllText(conversationFilePath);
            fileText = fileText.Replace("\r", "†");
            fileText = fileText.Replace("\n", "†");
            fileText = fileText.Replace("\r", "†");
            fileText = fileText.Replace("\n", "†");
            fileText = fileText.Replace("††", "†");
            fileText = fileText.Replace("††", "†");
            fileText = fileText.Replace("††", "†");
            fileText = fileText.Replace("††", "†");

            // Spaces around '=' are dropped, so "text = Hello" and "text=Hello" parse alike and
            // values carry no leading space.
            fileText = fileText.Replace(" = ", "=");
            fileText = fileText.Replace(" = ", "=");
            fileText = fileText.Replace(" =", "=");
            fileText = fileText.Replace(" =", "=");
            fileText = fileText.Replace("= ", "=");
            fileText = fileText.Replace("= ", "=");

            // This first pass only looks for the conversation partner, because the enemy
            // placeholders below need its race index. The index is reset to 0 on every load,
            // appended files included. A file without that line, or with a value that does not
            // parse, therefore talks to race 0.
            whichRaceTalkingTo = 0;
            string[] components = fileText.Split('†');
            foreach(string line in components)
            {
                // Lines starting with // or # are comments in the file format.
                if(line.Length > 0 && !line.StartsWith("//") && !line.StartsWith("#"))
                {
                    // Values are split on '=', so they cannot contain '='. Where a third field
                    // exists, it is an extra argument.
                    string[] parameters = line.Split('=');
                    if(parameters[0].ToLowerInvariant() == "conversation partner")
                    {
                        int.TryParse(parameters[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out whichRaceTalkingTo);
                    }
                }
            }

            // Placeholders are filled in before the slides are parsed, so they may appear in any
            // text, response, file name or key value. %empire% becomes the proper name followed by
            // the government's display name.
            fileText = fileText.Replace("%race%", Level.races[Level.myRace].name);
            fileText = fileText.Replace("%racepropername%", Level.races[Level.myRace].properName);
            fileText = fileText.Replace("%racedemonym%", Level.races[Level.myRace].demonym);
            fileText = fileText.Replace("%racedemonymplural%", Level.races[Level.myRace].demonymplural);

            if(Level.races[Level.myRace].leader != null)
            {
                fileText = fileText.Replace("%leader%", Level.races[Level.myRace].leader.name);
                fileText = fileText.Replace("%government%", Level.races[Level.myRace].leader.governmentType.ToString());
                fileText = fileText.Replace("%empire%", Level.races[Level.myRace].properName + " " + Race.Leader.governmentNames[Level.races[Level.myRace].leader.governmentType]);
            }
            // Enemy placeholders are replaced only when the partner index is inside the race list;
            // otherwise they remain in the text as written.
            if(Level.races.Count > whichRaceTalkingTo)
            {
                fileText = fileText.Replace("%enemyrace%", Level.races[whichRaceTalkingTo].name);
                fileText = fileText.Replace("%enemyracepropername%", Level.races[whichRaceTalkingTo].properName);
                fileText = fileText.Replace("%enemyracedemonym%", Level.races[whichRaceTalkingTo].demonym);
                fileText = fileText.Replace("%enemyracedemonymplural%", Level.races[whichRaceTalkingTo].demonymplural);
                if(Level.races[whichRaceTalkingTo].leader != null)
                {
                    fileText = fileText.Replace("%enemyleader%", Level.races[whichRaceTalkingTo].leader.name);
                    fileText = fileText.Replace("%enemygovernment%", Level.races[whichRaceTalkingTo].leader.governmentType.ToString());
                    fileText = fileText.Replace("%enemyempire%", Level.races[whichRaceTalkingTo].properName + " " + Race.Leader.governmentNames[Level.races[whichRaceTalkingTo].leader.governmentType]);
                }
            }

            if(Level.galaxy.revenantPlanetColonisedBy >= 0)
            {
                fileText = fileText.Replace("%revenantcapturerace%", Level.races[Level.galaxy.revenantPlanetColonisedBy].name);
            }

            // Number of other races, spelled out for 2 to 9 races: with 4 races %numraces% becomes
            // "three". Other counts use digits, so 10 races gives "9".
            string racesNum = (Level.races.Count - 1).ToString();
            if(Level.races.Count == 2) racesNum = "one";
            if(Level.races.Count == 3) racesNum = "two";
            if(Level.races.Count == 4) racesNum = "three";
            if(Level.races.Count == 5) racesNum = "four";
            if(Level.races.Count == 6) racesNum = "five";
            if(Level.races.Count == 7) racesNum = "six";
            if(Level.races.Count == 8) racesNum = "seven";
            if(Level.races.Count == 9) racesNum = "eight";
            fileText = fileText.Replace("%numraces%", racesNum);
            fileText = fileText.Replace("%turns%", Level.turn.ToString());

            // Fills the full set of placeholders for the race that colonised the revenant planet,
            // including its leader and empire names.
            if(Level.galaxy.revenantPlanetColonisedBy >= 0)
            {
                Race tempRace = Level.races[Level.galaxy.revenantPlanetColonisedBy];
                fileText = fileText.Replace("%revenantcapturerace%", tempRace.name);
                fileText = fileText.Replace("%revenantcaptureracepropername%", tempRace.properName);
                fileText = fileText.Replace("%revenantcaptureracedemonym%", tempRace.demonym);
                fileText = fileText.Replace("%revenantcaptureracedemonymplural%", tempRace.demonymplural);

                fileText = fileText.Replace("%revenantcaptureleader%", tempRace.leader.name);
                fileText = fileText.Replace("%revenantcapturegovernment%", tempRace.leader.governmentType.ToString());
                fileText = fileText.Replace("%revenantcaptureempire%", tempRace.properName + " " + Race.Leader.governmentNames[tempRace.leader.governmentType]);
            }

            // Responses attach to the most recent text message. This first Message is not in
            // messages and only receives response lines that appear before any text line.
            Message newMessage = new Message();
            // Second pass, over the substituted text, builds the slides.
            components = fileText.Split('†');
            foreach(string line in components)
            {
                if(line.Length > 0 && !line.StartsWith("//") && !line.StartsWith("#"))
                {
                    string[] parameters = line.Split('=');
                    if(parameters[0].ToLowerInvariant() == "image")
                    {
                        // An image line starts a new slide: each per-slide list gets its default
                        // entry here, and later keys overwrite that entry. The value is joined to
                        // imagesPath.
                        string imageFilePath = imagesPath + parameters[1];
                        slideshowImageFilenames.Add(imageFilePath);

                        Texture2D image = null;
                        // Reuses the texture of an earlier slide with the same path. The new
                        // filename is already in the list, but the loop stops at
                        // slideshowImages.Count, one short of it, so only earlier slides are
                        // compared.
                        for(int z = 0; z < slideshowImages.Count; z++)
                        {
                            if(slideshowImageFilenames[z] == imageFilePath)
                            {
                                image = slideshowImages[z];
                            }
                        }
                        if(image == null)
                        {
                            // Paths containing ']' are race tags such as "[Name]" and are drawn by
                            // DrawRaceImage. No texture is loaded for them, and the slot holds
                            // null.
                            if(!imageFilePath.Contains("]"))
                            {
                                image = FromFile.Tex2D(imageFilePath);
                            }
                        }

                        slideshowImages.Add(image);
                        slideshowDuration.Add(longWaitTime);
                        slideshowTextStartPosition.Add(0);
                        slideshowFade.Add(true);
                        slideshowMusic.Add("[none]");
                        slideshowNarrationContinuous.Add("[none]");
                        slideshowNarration.Add("[none]");
                        // The optional third field, as in image=file=1.5, scales narration-based
                        // typing time. A value that does not parse becomes 0, since TryParse
                        // writes 0 on failure.
                        double durationModifier = 1;
                        if(parameters.Length == 3)
                        {
                            double.TryParse(parameters[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out durationModifier);
                        }
                        slideshowDurationModifier.Add(durationModifier);
                        slideshowLeaderNameOverride.Add("");
                        slideshowLeaderDisplayType.Add(LeaderDisplayType.AllThree);
                        slideshowTriggerMissionStage.Add(new List<string>());
                        slideshowTriggerVictoryScreen.Add(null);
                        slideshowTriggerSetVictoryScreen.Add(null);
                        slideshowTriggerPointsScreen.Add(false);
                        slideshowTriggerSetPointsScreen.Add(false);
                        slideshowTriggerConversation.Add(null);
                    }
                    // A text line sets the slide's text, opens a new Message and types from the
                    // first character.
                    if(parameters[0].ToLowerInvariant() == "text")
                    {
                        slideshowText.Add(parameters[1]);
                        slideshowTextFull.Add(parameters[1]);
                        slideshowTextStartPosition[slideshowTextStartPosition.Count - 1] = 0;
                        slideshowTextAppended.Add(false);

                        newMessage = new Message();
                        messages.Add(newMessage);
                        newMessage.messageText = parameters[1];
                    }
                    // Append text continues the previous text: the new slide's string is the old
                    // text plus the new words, and typing starts after the old text. "Hello"
                    // followed by append "there" gives "Hello there" with start position 5, so
                    // only " there" types. It expects an image line just before it, because it
                    // edits the previous slide at Count - 2.
                    if(parameters[0].ToLowerInvariant() == "append text")
                    {
                        string newText = slideshowText[slideshowText.Count - 1] + " " + parameters[1];
                        slideshowText.Add(newText);
                        slideshowTextStartPosition[slideshowTextStartPosition.Count - 1] = slideshowText[slideshowText.Count - 2].Length;
                        slideshowTextAppended.Add(true);
                        // Walks back through the chain of appended slides, adding the new words to
                        // each full text. It stops after the first slide that was not appended, so
                        // each slide in the chain can show the whole passage in grey.
                        for(int appendIndex = slideshowTextAppended.Count - 2; appendIndex > 0; appendIndex--)
                        {
                            slideshowTextFull[appendIndex] = slideshowTextFull[appendIndex] + " " + parameters[1];
                            if(!slideshowTextAppended[appendIndex])
                            {
                                appendIndex = -1;
                                break;
                            }
                        }
                        slideshowTextFull.Add(newText);

                        // The previous slide neither waits nor fades, so play flows straight into
                        // the appended words.
                        slideshowFade[slideshowFade.Count - 2] = false;
                        slideshowDuration[slideshowDuration.Count - 2] = 0;

                        // Appended text gets its own Message holding only the new words, so
                        // responses can follow it.
                        newMessage = new Message();
                        messages.Add(newMessage);
                        newMessage.messageText = parameters[1];
                    }
                    // Response lines after this one edit the newest response of the current
                    // message, so new response must come before its details.
                    if(parameters[0].ToLowerInvariant() == "new response")
                    {
                        newMessage.AddResponse(parameters[1]);
                    }
                    if(parameters[0].ToLowerInvariant() == "response trigger message")
                    {
                        newMessage.triggerMessage[newMessage.triggerMessage.Count - 1] = parameters[1];
                    }
                    if(parameters[0].ToLowerInvariant() == "response trigger mission stage")
                    {
                        newMessage.triggerMissionStage[newMessage.triggerMissionStage.Count - 1].Add(parameters[1]);
                    }
                    if(parameters[0].ToLowerInvariant() == "response trigger victory screen")
                    {
                        newMessage.triggerVictoryScreen[newMessage.triggerVictoryScreen.Count - 1] = parameters[1];
                    }
                    // Format is response free tech=Name=race. Without a race field the race stays
                    // -1, which means the player's race when the tech is granted.
                    if(parameters[0].ToLowerInvariant() == "response free tech")
                    {
                        newMessage.responseFreeTech[newMessage.responseFreeTech.Count - 1].Add(parameters[1]);
                        int raceNum = -1;
                        if(parameters.Length > 2) int.TryParse(parameters[2].Replace(" ", ""), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out raceNum);
                        newMessage.responseFreeTechRace[newMessage.responseFreeTechRace.Count - 1].Add(raceNum);
                    }
                    // Leader and captain names are resolved against the available lists only when
                    // the response is chosen.
                    if(parameters[0].ToLowerInvariant() == "response grant planet leader")
                    {
                        newMessage.responseFreePlanetLeader[newMessage.responseFreePlanetLeader.Count - 1].Add(parameters[1]);
                    }
                    if(parameters[0].ToLowerInvariant() == "response grant ship captain")
                    {
                        newMessage.responseFreeShipCaptain[newMessage.responseFreeShipCaptain.Count - 1].Add(parameters[1]);
                    }
                    if(parameters[0].ToLowerInvariant() == "response memory event")
                    {
                        newMessage.responseMemoryEvent[newMessage.responseMemoryEvent.Count - 1].Add(parameters[1]);
                    }
                    // Format is name,strength, for example IncreaseFavour,5. An unknown name
                    // becomes None and an unparsable strength 0. The strength field is required.
                    if(parameters[0].ToLowerInvariant() == "response special effect")
                    {
                        string[] data = parameters[1].Split(',');
                        Message.MessageEffect typeFound = Message.MessageEffect.None;
                        foreach(Message.MessageEffect t in Enum.GetValues(typeof(Message.MessageEffect)))
                        {
                            if(t.ToString().ToLowerInvariant() == data[0].ToLowerInvariant())
                            {
                                typeFound = t;
                            }
                        }
                        int effectStrengthSpecified = 0;
                        int.TryParse(data[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out effectStrengthSpecified);
                        newMessage.AddResponseSpecialEffect(typeFound, effectStrengthSpecified);
                    }
                    // Format is thief,victim,environment with all spaces removed. An unknown
                    // environment name stays INVALID, and a race number that does not parse
                    // becomes 0.
                    if(parameters[0].ToLowerInvariant() == "response steal system")
                    {
                        string[] data = parameters[1].Replace(" ", "").Replace(" ", "").Split(',');
                        
                        Planet.EnvironmentType typeFound = Planet.EnvironmentType.INVALID;


                        int thiefRace = -1;
                        int.TryParse(data[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out thiefRace);
                        int stealFromRace = -1;
                        int.TryParse(data[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out stealFromRace);
                        foreach(Planet.EnvironmentType t in Enum.GetValues(typeof(Planet.EnvironmentType)))
                        {
                            if(t.ToString().ToLowerInvariant() == data[2].ToLowerInvariant())
                            {
                                typeFound = t;
                            }
                            string same = t.ToString().ToLowerInvariant();
                            string same2 = data[2].ToLowerInvariant();
                        }

                        newMessage.AddResponseStealPlanet(typeFound, thiefRace, stealFromRace);
                    }
                    // Case-insensitive match against LeaderDisplayType names; an unknown value
                    // keeps AllThree.
                    if(parameters[0].ToLowerInvariant() == "leadertodisplay")
                    {
                        foreach(LeaderDisplayType t in Enum.GetValues(typeof(LeaderDisplayType)))
                        {
                            if(t.ToString().ToLowerInvariant() == parameters[1].ToLowerInvariant())
                            {
                                slideshowLeaderDisplayType[slideshowLeaderDisplayType.Count - 1] = t;
                            }
                        }
                    }
                    if(parameters[0].ToLowerInvariant() == "leadernameoverride")
                    {
                        slideshowLeaderNameOverride[slideshowLeaderNameOverride.Count - 1] = parameters[1];
                    }
                    if(parameters[0].ToLowerInvariant() == "top message")
                    {
                        newMessage.topMessage = parameters[1];
                    }
                    // Names a shader technique. It is appended rather than set per slide, so
                    // slides and effect lines pair up only by order.
                    if(parameters[0].ToLowerInvariant() == "effect")
                    {
                        slideshowEffects.Add(parameters[1]);
                    }
                    // Value is a track name, [race] for the partner's track, or [none].
                    if(parameters[0].ToLowerInvariant() == "music")
                    {
                        slideshowMusic[slideshowMusic.Count - 1] = parameters[1];
                    }
                    // Narration both plays the clip when the slide begins and times the typing to
                    // the clip's length.
                    if(parameters[0].ToLowerInvariant() == "narration")
                    {
                        slideshowNarration[slideshowNarration.Count - 1] = parameters[1];
                        slideshowNarrationContinuous[slideshowNarrationContinuous.Count - 1] = parameters[1];
                    }
                    // Without a duration line the slide waits longWaitTime. A value that does not
                    // parse becomes 0, because TryParse overwrites useTime.
                    if(parameters[0].ToLowerInvariant() == "duration")
                    {
                        double useTime = longWaitTime;
                        double.TryParse(parameters[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out useTime);
                        slideshowDuration[slideshowDuration.Count - 1] = useTime;
                    }
                    // A slide without fade also skips its wait, and its text stays fully opaque.
                    if(parameters[0].ToLowerInvariant() == "no fade")
                    {
                        slideshowFade[slideshowFade.Count - 1] = false;
                    }
                    // Trigger lines apply to the latest slide and fire in Update when that slide
                    // finishes fading.
                    if(parameters[0].ToLowerInvariant() == "trigger conversation")
                    {
                        slideshowTriggerConversation[slideshowTriggerConversation.Count - 1] = parameters[1];
                    }
                    if(parameters[0].ToLowerInvariant() == "trigger victory")
                    {
                        slideshowTriggerVictoryScreen[slideshowTriggerVictoryScreen.Count - 1] = parameters[1];
                    }
                    if(parameters[0].ToLowerInvariant() == "set victory")
                    {
                        slideshowTriggerSetVictoryScreen[slideshowTriggerSetVictoryScreen.Count - 1] = parameters[1];
                    }
                    if(parameters[0].ToLowerInvariant() == "trigger points screen")
                    {
                        slideshowTriggerPointsScreen[slideshowTriggerPointsScreen.Count - 1] = true;
                    }
                    if(parameters[0].ToLowerInvariant() == "set points screen")
                    {
                        slideshowTriggerSetPointsScreen[slideshowTriggerSetPointsScreen.Count - 1] = true;
                    }
                    if(parameters[0].ToLowerInvariant() == "trigger mission stage")
                    {
                        slideshowTriggerMissionStage[slideshowTriggerMissionStage.Count - 1].Add(parameters[1]);
                    }
                }
            }

            // Appending keeps the current slide position, so play continues where it was.
            if(!append) whichImage = 0;
        }

        public override void LoadContent()
        {
            // Clears accumulated game time, so content loading does not count as one long first
            // frame.
            ScreenManager.Game.ResetElapsedTime();
        }
        
        /// <summary>
        /// Runs the slide state machine once per frame: typing (no flag set), then waiting, then
        /// fading. After the fade the slide's triggers fire and the next slide starts typing.
        /// Responses stop the machine at the fading step until HandleInput records a choice, and
        /// nothing advances until the screen has fully opened.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Race portrait images and music are initialised on first use. Resetting elapsed time
            // keeps the image load from counting against the timers.
            if(!Race.RaceImages.initialised)
            {
                Race.InitialiseImages();
                Game1.reference.screenManager.Game.ResetElapsedTime();
            }
            if(!Music.initialised)
            {
                Music.Initialise();
            }

            if(OpenedFully)
            {
                // Debug mode only: holding the left mouse pushes the wait and typing timers to
                // their totals every frame, which fast-forwards the slideshow.
                if(MouseHandler.leftmousedown && !pausedWaitingForResponses && GameOptions.CHEAT_DEBUG_MODE_ENABLED)
                {
                    fadeTime = fadingTotal;
                    waitingTime = waitingTotal;
                    textChirpTime = textChirpTotal;
                }

                if(pausedWaitingForResponses)
                {
                    //wait for response
                }
                else if(skip)
                {
                    // A skip completes the wait when waiting, or the typing otherwise; during a
                    // fade it leaves the timers alone.
                    if(fading)
                    {
                    }
                    else
                    {
                        if(waiting)
                        {
                            waitingTime = waitingTotal;
                        }
                        else
                        {
                            textChirpTime = textChirpTotal;
                        }
                    }

                    // Slides with no text have nothing to type or wait for, so both timers
                    // complete.
                    if(slideshowText[whichImage].Length == 0)
                    {
                        textChirpTime = textChirpTotal;
                        waitingTime = waitingTotal;
                    }

                    // Advances to the last slide of a chain of appended slides, so the rest of the
                    // passage appears at once.
                    while(whichImage < slideshowTextAppended.Count - 1 && slideshowTextAppended[whichImage + 1])
                    {
                        whichImage++;
                        textChirp = 0;
                    }

                    skip = false;
                }
                else if(waiting)
                {
                    waitingTime += gameTime.ElapsedGameTime.TotalSeconds;
                    // Recomputed from the slide each frame. With no fade the wait is zero, so the
                    // slide moves on as soon as typing ends.
                    waitingTotal = slideshowDuration[whichImage];
                    if(!slideshowFade[whichImage])
                    {
                        waitingTotal = 0;
                    }
                    if(waitingTime >= waitingTotal)
                    {
                        waitingTime = 0;
                        waiting = false;
                        fading = true;
                        fadingTime = 0;
                        fadingTimeAppend = 0;
                    }
                }
                else if(shortwaiting)
                {
                    shortwaitingTime += gameTime.ElapsedGameTime.TotalSeconds;
                    shortwaitingTotal = shortWaitTime;
                    if(shortwaitingTime >= shortwaitingTotal)
                    {
                        shortwaitingTime = 0;
                        shortwaiting = false;
                    }
                }
                else if(fading)
                {
                    // A message with responses stops here until one is chosen. selectedResponse,
                    // set by HandleInput, lets the same slide continue afterwards.
                    Message thisMessage = messages[whichImage];
                    if(thisMessage.responses.Count > 0 && !selectedResponse)
                    {
                        pausedWaitingForResponses = true;
                        if(whichImage > 0) slideshowText[whichImage - 1] = "DELETED END TEXT";
                    }
                    else
                    {
                        fadingTime += gameTime.ElapsedGameTime.TotalSeconds;
                        // fadingTime climbs from 0 to fadeTime (1 second), and the draw code uses
                        // it directly as the incoming slide's alpha. A no-fade slide finishes its
                        // fade at once.
                        fadingTotal = fadeTime;
                        if(!slideshowFade[whichImage])
                        {
                            fadingTotal = 0;
                        }
                        if(fadingTime >= fadingTotal)
                        {
                            fadingTime = 0;
                            fading = false;
                            selectedResponse = false;

                            // When the fade ends, triggers fire in this order: mission stages,
                            // immediate victory sequence, deferred victory, follow-up file, points
                            // screen. A points trigger closes the screen before the slide index
                            // advances.
                            if(slideshowTriggerMissionStage[whichImage] != null)
                            {
                                for(int ts = 0; ts < slideshowTriggerMissionStage[whichImage].Count; ts++)
                                {
                                    if(slideshowTriggerMissionStage[whichImage][ts] != null && slideshowTriggerMissionStage[whichImage][ts].Length > 0)
                                    {
                                        string missionStage = slideshowTriggerMissionStage[whichImage][ts];
                                        mission.TriggerActiveStage(missionStage);
                                    }
                                }
                            }
                            if(slideshowTriggerVictoryScreen[whichImage] != null && slideshowTriggerVictoryScreen[whichImage].Length > 0)
                            {
                                string victoryFilePath = slideshowTriggerVictoryScreen[whichImage];
                                mission.TriggerVictorySequence(victoryFilePath, false);
                            }
                            if(slideshowTriggerSetVictoryScreen[whichImage] != null && slideshowTriggerSetVictoryScreen[whichImage].Length > 0)
                            {
                                victoryTriggerOnClose = slideshowTriggerSetVictoryScreen[whichImage];
                            }
                            if(slideshowTriggerConversation[whichImage] != null && slideshowTriggerConversation[whichImage].Length > 0 )
                            {
                                string newText = slideshowTriggerConversation[whichImage];
                                // The follow-up file's slides go after all existing slides, so
                                // they play once the current list runs out.
                                LoadConversationFromFile(conversationBaseFilePath + newText, voiceoverPath, imagesPath, true);
                            }
                            // A trigger points screen slide closes the conversation immediately. A
                            // set points screen slide only flags it and lets play continue.
                            if(slideshowTriggerPointsScreen[whichImage])
                            {
                                pointsTriggerOnClose = true;
                                Close();
                                return;
                            }
                            if(slideshowTriggerSetPointsScreen[whichImage])
                            {
                                pointsTriggerOnClose = true;
                            }



                            // Move to the next slide. If there is none, the screen closes.
                            whichImage++;
                            if(slideshowText.Count > whichImage)
                            {
                                // Typing restarts at the slide's start position. 40 characters
                                // from start position 10 at 0.1 seconds each takes 3 seconds.
                                textChirp = slideshowTextStartPosition[whichImage];
                                textChirpTime = 0;
                                textChirpTotal = textChirpRate * (slideshowText[whichImage].Length - slideshowTextStartPosition[whichImage]);

                                if(voiceover != null)
                                {
                                    if(slideshowNarration[whichImage].ToLowerInvariant() != "[none]")
                                    {
                                        voiceover.Play(slideshowNarration[whichImage], 1);
                                    }
                                    // Continuous narration replaces the character-based time: a
                                    // 6-second clip with modifier 1.5 types over 9 seconds.
                                    if(slideshowNarrationContinuous[whichImage].ToLowerInvariant() != "[none]")
                                    {
                                        textChirpTotal = voiceover.poolDuration[slideshowNarrationContinuous[whichImage]] * slideshowDurationModifier[whichImage];
                                    }
                                }
                            }
                            else
                            {
                                // Past the last slide the index steps back, so draw code still
                                // indexes a real slide while the screen transitions off.
                                textChirp = 0;
                                textChirpTotal = 1;
                                whichImage--;
                                Close();
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // An appended slide (start position above 1) fades its image in while its
                    // words type.
                    if(slideshowTextStartPosition[whichImage] > 1)
                    {
                        fadingTimeAppend += gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    textChirpTime += gameTime.ElapsedGameTime.TotalSeconds;
                    // Recomputed every frame so that narration timing holds after a skip or after
                    // appended files change the lists.
                    textChirpTotal = textChirpRate * (slideshowText[whichImage].Length - slideshowTextStartPosition[whichImage]);

                    if(voiceover != null)
                    {
                        if(slideshowNarrationContinuous[whichImage].ToLowerInvariant() != "[none]")
                        {
                            textChirpTotal = voiceover.poolDuration[slideshowNarrationContinuous[whichImage]] * slideshowDurationModifier[whichImage];
                        }
                    }

                    // Typing is done. The timer is pinned at its total so the full text stays
                    // shown, and the wait begins.
                    if(textChirpTime >= textChirpTotal)
                    {
                        textChirpTime = textChirpTotal;
                        waiting = true;
                        waitingTime = 0;
                        fading = false;
                        fadingTime = 0;
                        fadingTimeAppend = 0;
                    }

                    lasttextChirp = textChirp;
                    // Shown characters grow linearly with time. With start 0 and length 50, at 2
                    // of 5 seconds 20 characters show. Math.Min caps the count at the full length.
                    textChirp = slideshowTextStartPosition[whichImage] + (int)((slideshowText[whichImage].Length - slideshowTextStartPosition[whichImage]) * Math.Min(textChirpTime / textChirpTotal, 1));
                }
            }
        }

        /// <summary>
        /// Processes voiceover, response hover and clicks. A click on a highlighted response
        /// applies everything attached to that response; any other click outside a fade requests a
        /// skip.
        /// </summary>
        public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // Voiceover is processed on every call, even before the screen has fully opened.
            if (voiceover != null)
            {
                voiceover.Process();
            }

            if (!OpenedFully)
            {
            }
            else
            {
                // Any open tooltip is closed, so it cannot cover the conversation.
                if (MainUI.tooltips.opened)
                {
                    MainUI.tooltips.ForceClose();
                }
                Predestination.MainUI.tooltips.HandleInput(x, y, click, rightClick, false);



                // The highlight is rebuilt from scratch each call. A row counts only if the
                // message has that many responses, and hovering either the text row or its icon
                // selects it.
                responseHighlight = -1;
                if(pausedWaitingForResponses)
                {
                    if(responseArea1.Contains(x, y) && messages[whichImage].responses.Count > 0)
				    {
					    responseHighlight = 0;
				    }
                    if(responseArea2.Contains(x, y) && messages[whichImage].responses.Count > 1)
                    {
                        responseHighlight = 1;
                    }
                    if(responseArea3.Contains(x, y) && messages[whichImage].responses.Count > 2)
                    {
                        responseHighlight = 2;
                    }
                    if(responseIcon1.Contains(x, y) && messages[whichImage].responses.Count > 0)
				    {
					    responseHighlight = 0;
				    }
                    if(responseIcon2.Contains(x, y) && messages[whichImage].responses.Count > 1)
                    {
                        responseHighlight = 1;
                    }
                    if(responseIcon3.Contains(x, y) && messages[whichImage].responses.Count > 2)
                    {
                        responseHighlight = 2;
                    }
			    }
			    // responseHighlight can only be 0 or more while paused, so a click here always
			    // chooses a response. The tech, leader, captain, effect and steal helpers run
			    // first, then memory events, mission stages, victory sequence and follow-up file,
			    // all for the chosen index.
			    if(responseHighlight >= 0 & click)
			    {
                    ProcessMissionFreeTechs();
                    ProcessMissionFreePlanetLeader();
                    ProcessMissionFreeShipCaptain();
                    ProcessMissionEffects();
                    ProcessMissionStealSystem();
                    if(messages[whichImage].responseMemoryEvent[responseHighlight] != null)
                    {
                        for(int m = 0; m < messages[whichImage].responseMemoryEvent[responseHighlight].Count; m++)
                        {
                            if(messages[whichImage].responseMemoryEvent[responseHighlight][m] != null && messages[whichImage].responseMemoryEvent[responseHighlight][m].Length > 0)
                            {
                                string eventName = messages[whichImage].responseMemoryEvent[responseHighlight][m];
                                mission.AddMemoryEvent(eventName);
                            }
                        }
                    }
                    if(messages[whichImage].triggerMissionStage[responseHighlight] != null)
                    {
                        for(int m = 0; m < messages[whichImage].triggerMissionStage[responseHighlight].Count; m++)
                        {
                            if(messages[whichImage].triggerMissionStage[responseHighlight][m] != null && messages[whichImage].triggerMissionStage[responseHighlight][m].Length > 0)
                            {
                                string missionStage = messages[whichImage].triggerMissionStage[responseHighlight][m];
                                mission.TriggerActiveStage(missionStage);
                            }
                        }
                    }
                    if(messages[whichImage].triggerVictoryScreen[responseHighlight] != null && messages[whichImage].triggerVictoryScreen[responseHighlight].Length > 0)
                    {
                        string victoryFilePath = messages[whichImage].triggerVictoryScreen[responseHighlight];
                        mission.TriggerVictorySequence(victoryFilePath, false);
                    }
                    if(messages[whichImage].triggerMessage[responseHighlight] != null && messages[whichImage].triggerMessage[responseHighlight].Length > 0)
                    {
                        string newText = messages[whichImage].triggerMessage[responseHighlight];
                        LoadConversationFromFile(conversationBaseFilePath + newText, voiceoverPath, imagesPath, true);
                    }
                    // Unpausing with selectedResponse set lets Update finish the fade past the
                    // message that held the responses.
                    pausedWaitingForResponses = false;
                    selectedResponse = true;
                    textChirp = 0;
                }
                else if(click && !fading && !pausedWaitingForResponses)
                {
                    skip = true;
                }
            }
        }

        /// <summary>
        /// Grants each tech named by the chosen response. The active singleplayer mission's special
        /// techs are checked first by case-insensitive name, and a match is completed and added.
        /// Only if none matched is the race's research tree searched by field, era, block and slot,
        /// and a match granted with GrantTechnology. Names that match nothing are ignored, and a
        /// name listed twice is granted twice.
        /// </summary>
        private void ProcessMissionFreeTechs()
        {
            if(messages[whichImage].responseFreeTech[responseHighlight] != null)
            {
                for(int m = 0; m < messages[whichImage].responseFreeTech[responseHighlight].Count; m++)
                {
                    int raceToFreeTech = messages[whichImage].responseFreeTechRace[responseHighlight][m];
                    // A race of -1, the loader's default, means the player's own race.
                    if(raceToFreeTech < 0)
                    {
                        raceToFreeTech = Level.myRace;
                    }

                    Technology techFound = null;
                    //first check extra tech list
                    for(int eT = 0; eT < Level.singleplayerMission.specialTechs.Count; eT++)
                    {
                        if(messages[whichImage].responseFreeTech[responseHighlight][m].ToLowerInvariant() == Level.singleplayerMission.specialTechs[eT].name.ToLowerInvariant())
                        {
                            techFound = Level.singleplayerMission.specialTechs[eT];
                            Level.races[raceToFreeTech].CompleteResearch(techFound, true, true);
                            Level.races[raceToFreeTech].AddTechnology(techFound, true, true);
                        }
                    }
                    //if not find in the main list
                    if(techFound == null)
                    {
                        for(int rF = 0; rF < Level.races[raceToFreeTech].researchFields.Count; rF++)
                        {
                            for(int eR = 0; eR < Level.races[raceToFreeTech].researchFields[rF].eras.Count; eR++)
                            {
                                for(int bl = 0; bl < Level.races[raceToFreeTech].researchFields[rF].eras[eR].blocks.Count; bl++)
                                {
                                    for(int tc = 0; tc < Level.races[raceToFreeTech].researchFields[rF].eras[eR].blocks[bl].technologies.Length; tc++)
                                    {
                                        if(Level.races[raceToFreeTech].researchFields[rF].eras[eR].blocks[bl].technologies[tc] != null)
                                        {
                                            Technology possibility = Level.races[raceToFreeTech].researchFields[rF].eras[eR].blocks[bl].technologies[tc];
                                            if(messages[whichImage].responseFreeTech[responseHighlight][m].ToLowerInvariant() == possibility.name.ToLowerInvariant())
                                            {
                                                techFound = possibility;
                                                Level.races[raceToFreeTech].GrantTechnology(techFound.name, raceToFreeTech);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up each named captain in Level.availableCaptains by case-insensitive name; if
        /// several share a name, the last match wins. The captain always goes to the player's race,
        /// and unknown names are skipped.
        /// </summary>
        private void ProcessMissionFreeShipCaptain()
        {
            if(messages[whichImage].responseFreeShipCaptain[responseHighlight] != null)
            {
                for(int m = 0; m < messages[whichImage].responseFreeShipCaptain[responseHighlight].Count; m++)
                {
                    ShipCaptain shipCaptain = null;
                    for(int p = 0; p < Level.availableCaptains.Count; p++)
                    {
                        if(messages[whichImage].responseFreeShipCaptain[responseHighlight][m].ToLowerInvariant() == Level.availableCaptains[p].name.ToLowerInvariant())
                        {
                            shipCaptain = Level.availableCaptains[p];
                        }
                    }
                    if(shipCaptain != null)
                    {
                        Level.races[Level.myRace].AddShipCaptain(shipCaptain);
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as for captains, against Level.availableLeaders; a found leader always goes
        /// to the player's race.
        /// </summary>
        private void ProcessMissionFreePlanetLeader()
        {
            if(messages[whichImage].responseFreePlanetLeader[responseHighlight] != null)
            {
                for(int m = 0; m < messages[whichImage].responseFreePlanetLeader[responseHighlight].Count; m++)
                {
                    PlanetLeader planetLeader = null;
                    for(int p = 0; p < Level.availableLeaders.Count; p++)
                    {
                        if(messages[whichImage].responseFreePlanetLeader[responseHighlight][m].ToLowerInvariant() == Level.availableLeaders[p].name.ToLowerInvariant())
                        {
                            planetLeader = Level.availableLeaders[p];
                        }
                    }
                    if(planetLeader != null)
                    {
                        Level.races[Level.myRace].AddPlanetLeader(planetLeader);
                    }
                }
            }
        }

        /// <summary>
        /// Applies each effect of the chosen response with its strength. Ending, Peaceful,
        /// Warmonger and BonusPoints add score points. IncreaseFavour and DecreaseFavour also
        /// record a FairDeal or UnfairDeal memory involving the partner race. DeclareWar calls
        /// Diplomacy.DeclareWar with the partner first and the player second, and scores as
        /// Warmonger. ResearchBreakthrough and None have no branch here.
        /// </summary>
        private void ProcessMissionEffects()
        {
            if(messages[whichImage].effect[responseHighlight] != null && messages[whichImage].effect[responseHighlight].Count > 0)
            {
                for(int e = 0; e < messages[whichImage].effect[responseHighlight].Count; e++)
                {
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.CanonEnding)
                    {
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.CanonEnding, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.HiddenEnding)
                    {
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.HiddenEnding, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.IncreaseFavour)
                    {
                        Level.races[Level.myRace].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.FairDeal, messages[whichImage].effectStrength[responseHighlight][e], whichRaceTalkingTo, 0);
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.IncreaseFavour, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.DecreaseFavour)
                    {
                        Level.races[Level.myRace].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.UnfairDeal, messages[whichImage].effectStrength[responseHighlight][e], whichRaceTalkingTo, 0);
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.DecreaseFavour, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.DeclareWar)
                    {
                        Diplomacy.DeclareWar(whichRaceTalkingTo, Level.myRace, false);
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.Warmonger, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.Peaceful)
                    {
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.Peaceful, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.Warmonger)
                    {
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.Warmonger, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                    if(messages[whichImage].effect[responseHighlight][e] == Message.MessageEffect.BonusPoints)
                    {
                        mission.scoreCard.AddBonusPoints(SingleplayerMission.ScoreCard.ScoreType.BonusPoints, messages[whichImage].effectStrength[responseHighlight][e]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one planet transfer for each steal entry on the chosen response, using the three
        /// parallel lists at the same index.
        /// </summary>
        private void ProcessMissionStealSystem()
        {
            if(messages[whichImage].stealPlanetType[responseHighlight] != null && messages[whichImage].stealPlanetType[responseHighlight].Count > 0)
            {
                for(int e = 0; e < messages[whichImage].stealPlanetType[responseHighlight].Count; e++)
                {
                    Planet.EnvironmentType envType = messages[whichImage].stealPlanetType[responseHighlight][e];
                    int thiefRace = messages[whichImage].stealPlanetThief[responseHighlight][e];
                    int stealFromRace = messages[whichImage].stealPlanetStealFrom[responseHighlight][e];

                    ExecuteStealPlanet(envType, thiefRace, stealFromRace);
                }
            }
        }

        /// <summary>
        /// Transfers one planet from stealFromRace to thiefRace. Candidates are existing planets
        /// the victim owns with the given environment that are neither a homeworld nor in the
        /// victim's home system. The one whose star is nearest the thief's home star is conquered,
        /// and its star is marked visited by the thief. Distance is star to star, so planets in one
        /// system tie and the first found is kept. If none qualifies, nothing happens.
        /// </summary>
        private static void ExecuteStealPlanet(Planet.EnvironmentType envType, int thiefRace, int stealFromRace)
        {
            // A race's homeSystem is used as an index into the galaxy's star list.
            Star thief = Level.galaxy.stars[Level.races[thiefRace].homeSystem];
            Planet bestPlanet = null;
            float bestDistance = float.MaxValue;
            List<Planet> candidates = new List<Planet>();
            for(int s = 0; s < Level.galaxy.stars.Count; s++)
            {
                for(int p = 0; p < Level.galaxy.stars[s].planets.Count; p++)
                {
                    if(Level.galaxy.stars[s].planets[p] != null && Level.galaxy.stars[s].planets[p].exists)
                    {
                        if(Level.galaxy.stars[s].planets[p].owner == stealFromRace)
                        {
                            if(Level.galaxy.stars[s].planets[p].environmentType == envType)
                            {
                                if(!Level.galaxy.stars[s].planets[p].Homeworld)
                                {
                                    if(Level.galaxy.stars[s].planets[p].parentStar.starNumber != Level.races[stealFromRace].homeSystem)
                                    {
                                        candidates.Add(Level.galaxy.stars[s].planets[p]);
                                        float newDistance = Vector3.Distance(Level.galaxy.stars[s].StarPosition, thief.StarPosition);
                                        if(newDistance < bestDistance)
                                        {
                                            bestDistance = newDistance;
                                            bestPlanet = Level.galaxy.stars[s].planets[p];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if(bestPlanet != null)
            {
                bestPlanet.ConquerPlanet(thiefRace, true);
                bestPlanet.parentStar.visited[thiefRace] = true;
            }
        }

        /// <summary>
        /// Draws up to three image layers and sets music volume from them. The layers are the
        /// previous slide under an appended slide that is typing, the current slide, and the next
        /// slide at alpha fadingTime during a fade. The layer with the highest alpha picks the
        /// music track, and that alpha becomes its volume.
        /// </summary>
        public override void DrawUnderUI(ref GameTime gameTime)
        {
            float blinkTime = (float)gameTime.TotalGameTime.TotalMilliseconds / 100;

            bottomImage.bounds.Width = GameOptions.screenWidth;


            string raceMusic = "";
            float maxMusicVolume = 0;

            float alpha = (float)fadingTime;
            float alphaMessageAppend = 1;
            float alphaMessageAppendPrev = 0;
            // While an appended slide types, the previous slide is drawn fully opaque beneath and
            // the new image fades in with fadingTimeAppend, hiding the change.
            if(!fading && !waiting && !shortwaiting)
            {
                if(slideshowTextStartPosition[whichImage] > 1)
                {
                    alphaMessageAppendPrev = 1;
                    alphaMessageAppend = (float)fadingTimeAppend;
                    alpha = 0;
                }
            }

            if(alphaMessageAppendPrev > 0 && whichImage >= 1)
            {
                // Image choice: a [racerev] effect draws the named race in front of the revenant
                // background, a path containing '[' draws a race scene, and anything else draws
                // the loaded texture with the slide's effect technique.
                if(slideshowEffects[whichImage - 1].ToLowerInvariant() == "[racerev]")
                {
                    DrawRaceImage(slideshowImageFilenames[whichImage - 1], "[Revenants]", alphaMessageAppendPrev, slideshowLeaderDisplayType[whichImage - 1], slideshowLeaderNameOverride[whichImage - 1]);
                }
                else if(slideshowImageFilenames[whichImage - 1].Contains("["))
                {
                    DrawRaceImage(slideshowImageFilenames[whichImage - 1], alphaMessageAppendPrev, slideshowLeaderDisplayType[whichImage - 1], slideshowLeaderNameOverride[whichImage - 1]);
                }
                else
                {
                    DrawSlideshowImage(whichImage - 1, alphaMessageAppendPrev);
                }
                if(alphaMessageAppendPrev > maxMusicVolume)
                {
                    maxMusicVolume = alphaMessageAppendPrev;
                    raceMusic = slideshowMusic[whichImage - 1];
                }
            }
            if(slideshowEffects[whichImage].ToLowerInvariant() == "[racerev]")
            {
                DrawRaceImage(slideshowImageFilenames[whichImage], "[Revenants]", alphaMessageAppend, slideshowLeaderDisplayType[whichImage], slideshowLeaderNameOverride[whichImage]);
            }
            else if(slideshowImageFilenames[whichImage].Contains("["))
            {
                DrawRaceImage(slideshowImageFilenames[whichImage], alphaMessageAppend, slideshowLeaderDisplayType[whichImage], slideshowLeaderNameOverride[whichImage]);
            }
            else
            {
                DrawSlideshowImage(whichImage, alphaMessageAppend);

            }

            if(alphaMessageAppend > maxMusicVolume)
            {
                maxMusicVolume = alphaMessageAppend;
                raceMusic = slideshowMusic[whichImage];
            }

            // The next slide is drawn only during a fade and only if it exists; its alpha rises
            // with fadingTime.
            if(fading && slideshowText.Count > (whichImage + 1))
            {
                if(slideshowEffects[whichImage + 1].ToLowerInvariant() == "[racerev]")
                {
                    DrawRaceImage(slideshowImageFilenames[whichImage + 1], "[Revenants]", alpha, slideshowLeaderDisplayType[whichImage + 1], slideshowLeaderNameOverride[whichImage + 1]);
                }
                else if(slideshowImageFilenames[whichImage + 1].Contains("["))
                {
                    DrawRaceImage(slideshowImageFilenames[whichImage + 1], alpha, slideshowLeaderDisplayType[whichImage + 1], slideshowLeaderNameOverride[whichImage + 1]);
                }
                else
                {
                    DrawSlideshowImage(whichImage + 1, alpha);
                }
                if(alpha > maxMusicVolume)
                {
                    maxMusicVolume = alpha;
                    raceMusic = slideshowMusic[whichImage + 1];
                }
            }


            Music.playingJingle = false;
            // While the screen transitions off, all music fades with it, reaching 0.5 volume
            // halfway through.
            if(ScreenState == ScreenState.TransitionOff)
            {
                Music.SetVolume("allmusic", 1 - TransitionPosition, true, 1);
            }
            else if(raceMusic != "")
            {
                // [race] becomes the partner race's track, and [none] sets the volume of all music
                // to the layer alpha. Any other value containing ']' sets no track volume.
                if(raceMusic.ToLowerInvariant() == "[race]")
                {
                    raceMusic = Level.races[whichRaceTalkingTo].name;
                }
                if(raceMusic.ToLowerInvariant() == "[none]")
                {
                    Music.SetVolume("allmusic", maxMusicVolume, false, 1);
                }
                if(!raceMusic.Contains("]"))
                {
                    Music.SetVolume(raceMusic, (float)maxMusicVolume, false, 1);
                }
            }
        }

        /// <summary>
        /// The mask pass draws only the bottom panel; the normal pass adds text and responses.
        /// </summary>
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            DrawUI(true, gameTime);
        }

        public override void DrawUI(ref GameTime gameTime)
        {
            DrawUI(false, gameTime);
        }

        /// <summary>
        /// Scales a 1920x1080 frame to cover the whole screen, centres it and crops the axis that
        /// overflows. At 2560x1080 the scale is max(1.333, 1) = 1.333, giving a 2560x1440 rectangle
        /// placed at y = -180. The slide's effect string picks the shader technique.
        /// </summary>
        private void DrawSlideshowImage(int whichImage, float alpha)
        {
            float aspect1920 = GameOptions.screenWidth / 1920f;
            float aspect1080 = GameOptions.screenHeight / 1080f;
            float aspect = Math.Max(aspect1920, aspect1080);
            int the1920x1080ImageWidthExtendedToAspectRatio = (int)((1920f * aspect));
            int the1920x1080ImageHeightExtendedToAspectRatio = (int)((1080f * aspect));
            Rectangle imageBounds = new Rectangle(
                GameOptions.screenWidth / 2 - the1920x1080ImageWidthExtendedToAspectRatio / 2,
                GameOptions.screenHeight / 2 - the1920x1080ImageHeightExtendedToAspectRatio / 2,
                the1920x1080ImageWidthExtendedToAspectRatio,
                the1920x1080ImageHeightExtendedToAspectRatio);

            holographicEffect.Parameters["frame"].SetValue(Shared.animTime);
            holographicEffect.Parameters["alpha"].SetValue((float)1);
            holographicEffect.Parameters["fadeedges"].SetValue(false);
            holographicEffect.Parameters["blackness"].SetValue((float)1);
            Texture2D image = slideshowImages[whichImage];
            holographicEffect.CurrentTechnique = holographicEffect.Techniques[slideshowEffects[whichImage]];
            // The slide's alpha replaces the default set above, so the technique fades the image
            // in or out.
            holographicEffect.Parameters["alpha"].SetValue(alpha);
            holographicEffect.Parameters["blackness"].SetValue((float)1);
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Texture, holographicEffect);
            SpriteBatchXNA.Draw(image, imageBounds, Color.White);
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Uses the same race for the background and the figures.
        /// </summary>
        private void DrawRaceImage(string racename, float alpha, LeaderDisplayType leaderDisplayType, string leaderDisplayName)
        {
            DrawRaceImage(racename, racename, alpha, leaderDisplayType, leaderDisplayName);
        }

        /// <summary>
        /// Draws a race's background and leader portraits through raceEffect. Each race name is the
        /// text between the '[' and the final character of its argument, so "path/[Abc]" gives
        /// "Abc", which is looked up in Race.raceImages. The background may come from another race,
        /// as with [racerev].
        /// </summary>
        private void DrawRaceImage(string racename, string racenameBackground, float alpha, LeaderDisplayType leaderDisplayType, string leaderDisplayName)
        {

            Color diplomatEffHolo = Color.White;

            int whereis = racename.IndexOf("[");
            string curRaceName = racename.Substring(whereis + 1, racename.Length - 2 - whereis);
            Race.RaceImages curRace = Race.raceImages[curRaceName];

            whereis = racenameBackground.IndexOf("[");
            string curRaceNameBackground = racenameBackground.Substring(whereis + 1, racenameBackground.Length - 2 - whereis);
            Race.RaceImages curRaceBackground = Race.raceImages[curRaceNameBackground];

            raceEffect.Parameters["frame"].SetValue(Shared.animTime);
            raceEffect.Parameters["alpha"].SetValue((float)1);
            // The figure race's generic data goes to the shader, even when the background belongs
            // to another race.
            raceEffect.Parameters["genericdata"].SetValue(curRace.diplomacyScreenGenericData);
            raceEffect.Parameters["fadeedges"].SetValue(false);
            raceEffect.Parameters["blackness"].SetValue((float)1);
            raceEffect.CurrentTechnique = raceEffect.Techniques[curRaceBackground.effectNameBackground];
            raceEffect.Parameters["alpha"].SetValue(alpha);
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Texture, raceEffect);

            diplomatEffHolo = new Color(0, 0, 1, 1);

            float positionx = 0;
            float positiony = 0;
            float scale = 0;
            float scaled_width = 0;
            float scaled_height = 0;
            float finalX = 0;
            float finalY = 0;

            float factor = 2 * Shared.uiScale;
            // Fraction of the screen height taken by the bottom panel. Figures are raised by it so
            // they stand above the panel; a 300-pixel panel on 1080 gives about 0.278.
            float stationaryOnScreenBottomLine = (GameOptions.screenHeight - bottomImage.bounds.Y) / (float)GameOptions.screenHeight;

            float aspect1920 = GameOptions.screenWidth / 1920f;
            float aspect1080 = GameOptions.screenHeight / 1080f;
            float aspect = Math.Max(aspect1920, aspect1080);
            //backgrounds
            {
                positionx = curRaceBackground.diplomacyScreenBackgroundPos.X;
                positiony = 0.5f - (0.5f * (factor - 1));
                scale = curRaceBackground.diplomacyScreenBackgroundPos.Z * factor * Shared.uiScale;
                scaled_width = curRaceBackground.background.Width * scale;
                scaled_height = curRaceBackground.background.Height * scale;
                finalX = (GameOptions.screenWidth * positionx) - (scaled_width / 2);
                finalY = (GameOptions.screenHeight * positiony) - (scaled_height / 2);
                // The draw colour carries the sprite's position and size as fractions of the
                // screen. Float colours are clamped to 0..1, so negative positions or oversize
                // widths are clipped in what the shader gets.
                diplomatEffHolo = new Color(finalX / GameOptions.screenWidth, finalY / GameOptions.screenHeight, scaled_width / GameOptions.screenWidth, scaled_height / GameOptions.screenHeight);
            } {
                positionx = curRaceBackground.diplomacyScreenBackgroundPos.X;
                positiony = 0.5f;
                scale = curRaceBackground.diplomacyScreenBackgroundPos.Z;
                // The background is scaled by its Z value and the screen's cover aspect and
                // centred on its X position.
                scaled_width = curRaceBackground.background.Width * scale * aspect;
                scaled_height = curRaceBackground.background.Height * scale * aspect;
                finalX = (GameOptions.screenWidth * positionx) - (scaled_width * 0.5f);
                finalY = (GameOptions.screenHeight * positiony) - (scaled_height * 0.5f);

                float bottomLine = (GameOptions.screenHeight - bottomImage.bounds.Y) * (1 - curRaceBackground.diplomacyScreenBackgroundPos.Y);
                float topLine = (GameOptions.screenHeight - bottomImage.bounds.Y) * (1);
                diplomatEffHolo = new Color(finalX / GameOptions.screenWidth, finalY / GameOptions.screenHeight, scaled_width / GameOptions.screenWidth, scaled_height / GameOptions.screenHeight);
                // The background is drawn once raised by the panel height. A second draw fills the
                // area from the panel's top with a centred region of the same texture.
                SpriteBatchXNA.Draw(curRaceBackground.background, new Rectangle((int)finalX, (int)(finalY - topLine), (int)scaled_width, (int)scaled_height), null, diplomatEffHolo);
                SpriteBatchXNA.Draw(curRaceBackground.background, new Rectangle((int)finalX, bottomImage.bounds.Y, (int)scaled_width, (int)(scaled_height - bottomImage.bounds.Y)), new Rectangle((int)((scaled_width - (int)(scaled_width / (aspect * 2))) / 2), (int)(scaled_height - (int)((scaled_height - bottomImage.bounds.Y) / (aspect * 2))), (int)(scaled_width / (aspect * 2)), (int)((scaled_height - bottomImage.bounds.Y) / (aspect * 2))), diplomatEffHolo);
            }

            // A technique applies to a whole Begin/End batch, so switching to the character
            // technique needs a new batch. This happens only when the background is the race's
            // own; with a borrowed background the figures keep the background's technique.
            if(curRace.effectNameBackground != curRace.effectNameCharacter && racenameBackground == racename)
            {
                SpriteBatchXNA.End();
                raceEffect.CurrentTechnique = raceEffect.Techniques[curRace.effectNameCharacter];
                raceEffect.Parameters["blackness"].SetValue((float)1);
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Texture, raceEffect);
            }


            // In AllThree mode the soldier and scientist flank the diplomat at 0.75 and 1.25 of
            // its X position, at 80 percent size. Both are sized from the diplomat texture's
            // dimensions.
            Texture2D temp = curRace.soldier;
            positionx = curRace.diplomacyScreenDiplomatPos.X * 0.75f;
            // Y is the diplomat position times 1.58, lifted by the panel fraction.
            positiony = (curRace.diplomacyScreenDiplomatPos.Y * 1.58f) - stationaryOnScreenBottomLine;
            scale = curRace.diplomacyScreenDiplomatPos.Z;
            scaled_width = curRace.diplomat.Width * scale * 0.8f;
            scaled_height = curRace.diplomat.Height * scale * 0.8f;
            finalX = (GameOptions.screenWidth * positionx) - (scaled_width * 0.5f * aspect);
            finalY = (GameOptions.screenHeight * positiony) - (scaled_height * 0.5f * aspect);
            diplomatEffHolo = new Color(finalX / GameOptions.screenWidth, finalY / GameOptions.screenHeight, scaled_width / GameOptions.screenWidth, scaled_height / GameOptions.screenHeight);
            if(leaderDisplayType == LeaderDisplayType.AllThree)
                SpriteBatchXNA.Draw(
                    curRace.soldier,
                    new Rectangle((int)finalX, (int)finalY, (int)(scaled_width * aspect), (int)(scaled_height * aspect)),
                    diplomatEffHolo);

            positionx = curRace.diplomacyScreenDiplomatPos.X * 1.25f;
            positiony = (curRace.diplomacyScreenDiplomatPos.Y * 1.58f) - stationaryOnScreenBottomLine;
            scale = curRace.diplomacyScreenDiplomatPos.Z;
            scaled_width = curRace.diplomat.Width * scale * 0.8f;
            scaled_height = curRace.diplomat.Height * scale * 0.8f;
            finalX = (GameOptions.screenWidth * positionx) - (scaled_width * 0.5f * aspect);
            finalY = (GameOptions.screenHeight * positiony) - (scaled_height * 0.5f * aspect);
            diplomatEffHolo = new Color(finalX / GameOptions.screenWidth, finalY / GameOptions.screenHeight, scaled_width / GameOptions.screenWidth, scaled_height / GameOptions.screenHeight);
            if(leaderDisplayType == LeaderDisplayType.AllThree)
                SpriteBatchXNA.Draw(
                    curRace.scientist,
                    new Rectangle((int)finalX, (int)finalY, (int)(scaled_width * aspect), (int)(scaled_height * aspect)),
                    diplomatEffHolo);

            // The central figure uses the diplomat position at full scale, centred on it after the
            // cover aspect is applied.
            positionx = curRace.diplomacyScreenDiplomatPos.X;
            positiony = (curRace.diplomacyScreenDiplomatPos.Y * 1.58f) - stationaryOnScreenBottomLine;
            scale = curRace.diplomacyScreenDiplomatPos.Z;
            scaled_width = curRace.diplomat.Width * scale;
            scaled_height = curRace.diplomat.Height * scale;
            finalX = (GameOptions.screenWidth * positionx) - (scaled_width * 0.5f * aspect);
            finalY = (GameOptions.screenHeight * positiony) - (scaled_height * 0.5f * aspect);
            diplomatEffHolo = new Color(finalX / GameOptions.screenWidth, finalY / GameOptions.screenHeight, scaled_width / GameOptions.screenWidth, scaled_height / GameOptions.screenHeight);

            // temp starts as the soldier. Soldier, Diplomat and Scientist pick that figure,
            // AllThree puts the diplomat in the centre, and None draws no figure.
            if(leaderDisplayType == LeaderDisplayType.Soldier)
            {
                temp = curRace.soldier;
            }
            if(leaderDisplayType == LeaderDisplayType.Diplomat)
            {
                temp = curRace.diplomat;
            }
            if(leaderDisplayType == LeaderDisplayType.Scientist)
            {
                temp = curRace.scientist;
            }
            if(leaderDisplayType == LeaderDisplayType.AllThree)
            {
                temp = curRace.diplomat;
            }

            if(leaderDisplayType != LeaderDisplayType.None)
            {
                SpriteBatchXNA.Draw(
                    temp,
                    new Rectangle((int)finalX, (int)finalY, (int)(scaled_width * aspect), (int)(scaled_height * aspect)),
                    diplomatEffHolo);
            }

            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Draws the bottom panel, then either the response choices or the typed slide text. The
        /// panel's alpha follows whether the current and next slides have text: it fades in with
        /// fadingTime when text starts, fades out with 1 - fadingTime when text ends, and is full
        /// otherwise. With no text on either slide nothing is drawn.
        /// </summary>
        private void DrawUI(bool justStencillableParts, GameTime gameTime)
        {
            bool thisHasText = slideshowText[whichImage] != null && slideshowText[whichImage].Length > 0;
            bool nextHasText = false;
            if(slideshowText.Count > whichImage + 1)
            {
                nextHasText = slideshowText[whichImage + 1] != null && slideshowText[whichImage + 1].Length > 0;
            }
            if(!thisHasText && !nextHasText)
            {
                return;
            }

            float alpha = 1;
            if(!thisHasText && nextHasText)
            {
                alpha = (float)fadingTime;
            }
            if(thisHasText && !nextHasText)
            {
                alpha = (float)(1 - fadingTime);
            }

            Color tempColour = new Color(1, 1, 1, alpha);
            bottomImage.Draw(tempColour, tempColour, 0);

            // The stencil pass stops after the panel.
            if(justStencillableParts)
            {
                return;
            }

            if(pausedWaitingForResponses)
            {
                List<Rectangle> responseAreas = new List<Rectangle>();
                responseAreas.Add(responseArea1);
                responseAreas.Add(responseArea2);
                responseAreas.Add(responseArea3);

                List<Rectangle> responseIcons = new List<Rectangle>();
                responseIcons.Add(responseIcon1);
                responseIcons.Add(responseIcon2);
                responseIcons.Add(responseIcon3);

                // A slide without fade keeps its responses fully opaque through the fade.
                float minAlpha = 0f;
                if(!slideshowFade[whichImage])
                {
                    minAlpha = 1.0f;
                }
                Color responseColour = new Color(0.5f, 0.5f, 0.5f, Math.Max((float)(1 - fadingTime) * alpha, minAlpha));
                Color responseHighlightedColour = new Color(1, 1, 1, Math.Max((float)(1 - fadingTime) * alpha, minAlpha));
                // Each response is drawn grey, and the highlighted one is drawn again in white
                // over it.
                for(int i = 0; i < 3; i++)
                {
                    if(messages[whichImage].responses.Count > i)
                    {
                        Shared.DrawTextInBox(14, true, messages[whichImage].responses[i], responseAreas[i], responseColour, Shared.CentreAxis.yAxis, true);
                        if(responseHighlight == i)
                        {
                            Shared.DrawTextInBox(14, true, messages[whichImage].responses[i], responseAreas[i], responseHighlightedColour, Shared.CentreAxis.yAxis, true);
                        }

                        // Icon choice: later checks override earlier ones, so a mission stage
                        // outranks every effect, followed by Warmonger, Peaceful, CanonEnding,
                        // HiddenEnding, DeclareWar, IncreaseFavour, DecreaseFavour and
                        // ResearchBreakthrough. A response with IncreaseFavour and DeclareWar
                        // shows the war icon. Peaceful and Warmonger reuse the favour icons with a
                        // magenta pulse.
                        ColouredUIElement responseIcon = null;
                        Color iconPulseCol = Color.White;
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.ResearchBreakthrough))
                        {
                            responseIcon = iconResearchBreakthrough;
                            iconPulseCol = new Color(0.25f, 0.25f, 1.0f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.DecreaseFavour))
                        {
                            responseIcon = iconDecreaseFavour;
                            iconPulseCol = new Color(1.0f, 0.25f, 0.25f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.IncreaseFavour))
                        {
                            responseIcon = iconIncreaseFavour;
                            iconPulseCol = new Color(0.25f, 1f, 0.25f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.DeclareWar))
                        {
                            responseIcon = iconDeclareWar;
                            iconPulseCol = new Color(1f, 0.15f, 0.15f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.HiddenEnding))
                        {
                            responseIcon = iconHiddenEndingBonus;
                            iconPulseCol = new Color(1f, 0.25f, 1f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.CanonEnding))
                        {
                            responseIcon = iconCanonEndingBonus;
                            iconPulseCol = new Color(1f, 0.25f, 1f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.Peaceful))
                        {
                            responseIcon = iconIncreaseFavour;
                            iconPulseCol = new Color(1.0f, 0.25f, 1.0f, 0.25f + Shared.pulse);
                        }
                        if(messages[whichImage].effect[i].Contains(Message.MessageEffect.Warmonger))
                        {
                            responseIcon = iconDecreaseFavour;
                            iconPulseCol = new Color(1.0f, 0.25f, 1.0f, 0.25f + Shared.pulse);
                        }

                        if(messages[whichImage].triggerMissionStage[i].Count > 0)
                        {
                            responseIcon = iconMission;
                            iconPulseCol = new Color(1f, 1f, 1f, 0.25f + Shared.pulse);
                        }
                        if(responseIcon != null)
                        {
                            // The icon is centred on its square's horizontal centre and on the
                            // row's vertical centre.
                            responseIcon.Move(responseIcons[i].Center.X, responseAreas[i].Center.Y);
                            responseIcon.Centre();
                            // The icon is drawn normally, then its pulse tint is layered on top
                            // while highlighted. Shared.pulse raises the tint alpha above its 0.25
                            // base.
                            responseIcon.Draw(responseHighlightedColour, responseHighlightedColour, 0);
                            if(responseHighlight == i)
                            {
                                responseIcon.Draw(iconPulseCol, iconPulseCol, 0);
                            }
                            if(responseHighlight == i)
                            {
                                responseIcon.Draw(iconPulseCol, iconPulseCol, 0);
                            }
                        }
                    }
                }
                Color color = new Color(1, 1, 1, Math.Max((float)(1 - fadingTime) * alpha, minAlpha));
                // The top message sits in a 30-pixel (ui-scaled) strip just above the panel.
                Shared.DrawTextInBox(12, true, messages[whichImage].topMessage, new Rectangle(0, bottomImage.bounds.Top - (int)(Predestination.Shared.uiScale * 30), GameOptions.screenWidth, (int)(Predestination.Shared.uiScale * 30)), color, Shared.CentreAxis.bothAxes, true);
            }
            else
            {
                // The text box is inset 140 ui-scaled pixels from the sides and half that from the
                // panel's top.
                int buffer = (int)(Shared.uiScale * 140);

                Rectangle textBox = new Rectangle(bottomImage.bounds.X + buffer, bottomImage.bounds.Y + buffer / 2, GameOptions.screenWidth - (buffer * 2), GameOptions.screenHeight - buffer);

                string drawText = "";

                // Only the first textChirp characters are drawn in white. The full passage,
                // including later appended words, is drawn grey underneath, so unread words show
                // dimly.
                if(textChirp > 0)
                {
                    drawText = slideshowText[whichImage].Substring(0, textChirp);
                }

                // A slide without fade keeps its text fully opaque while the next slide fades in.
                float minAlpha = 0f;
                if(!slideshowFade[whichImage])
                {
                    minAlpha = 1.0f;
                }
                Color grey = new Color(0.5f, 0.5f, 0.5f, Math.Max((float)(1 - fadingTime) * alpha, minAlpha));
                Shared.DrawTextInBox(18, true, slideshowTextFull[whichImage], textBox, grey, Shared.CentreAxis.none, true);
                Color white = new Color(1, 1, 1, Math.Max((float)(1 - fadingTime) * alpha, minAlpha));
                Shared.DrawTextInBox(18, true, drawText, textBox, white, Shared.CentreAxis.none, true);

                // The slide's leader name override is drawn centred in a 60-pixel strip at the top
                // of the screen.
                Shared.DrawTextInBox(16, true, slideshowLeaderNameOverride[whichImage], new Rectangle(0, 0, GameOptions.screenWidth, (int)(Shared.uiScale * 60)), white, Shared.CentreAxis.bothAxes, true);
            }
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Flags the main UI panels for refresh, since the conversation can change planets, leaders
        /// and captains. ExitScreen runs only while the screen is Active, so a second Close during
        /// the transition does nothing more.
        /// </summary>
        internal void Close()
        {
            MainUI.uiUpdatePlanetEmpire = true;
            MainUI.uiUpdatePlanetExplore = true;
            MainUI.uiUpdatePlanetLeader = true;
            MainUI.uiUpdateShipFleets = true;
            MainUI.uiUpdateShipDesigns = true;
            MainUI.uiUpdateShipCaptains = true;

            if(ScreenState == ScreenState.Active)
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// Runs as the screen leaves and applies the work deferred to closing.
        /// </summary>
        public override void ExitCleanup()
        {
            // The mission is evaluated unless the end-turn routine is already running.
            if(Shared.executingEndTurnMethod == false)
            {
                if(Level.singleplayerMission.realMission)
                {
                    Level.singleplayerMission.Evaluate(false);
                }
            }

            // A conversation closed within the first turn requests an autosave from the galaxy
            // screen.
            if(Level.turn < 2)
            {
                GalaxyScreen.instance.autosave = true;
            }

            // Finds the mission in the global list by case-insensitive name and marks it completed
            // and successful; if it is missing, an exception is thrown. Progress is saved, every
            // screen except the main menu and this one is removed, and the score screen is added.
            if(pointsTriggerOnClose)
            {
                SingleplayerMission sPMission = null;
                for(int m = 0; m < SingleplayerMission.missions.Count; m++)
                {
                    if(SingleplayerMission.missions[m].name.ToLowerInvariant() == mission.name.ToLowerInvariant())
                    {
                        sPMission = SingleplayerMission.missions[m];
                    }
                }
                if(sPMission == null)
                {
                    throw new Exception("Failure attempting to complete mission. Singleplayer mission " + mission.name + " was not found in the mission list. This can happen if you load a save game from a mission that no longer exists or has had its name changed.");
                }
                else
                {
                    sPMission.missionCompleted = true;
                    sPMission.missionSuccess = true;
                }
                SingleplayerMission.SaveMemoryEvents();
                SingleplayerMission.SaveMissionCompletion();
                MainMenuScreen.instance.justReOpened = true;

                {
                    GameScreen[] screens = Game1.reference.screenManager.GetScreens();
                    for(int i = 0; i < screens.Length; i++)
                    {
                        if(screens[i].GetType() != typeof(MainMenuScreen) && screens[i] != this)
                        {
                            Game1.reference.screenManager.RemoveScreen(screens[i]);
                        }
                    }
                }

                ScoreScreen scoreScreen = new ScoreScreen();
                Game1.reference.screenManager.AddScreen(scoreScreen, null);
            }

            // A victory recorded by a set victory slide starts only now.
            if(victoryTriggerOnClose != null && victoryTriggerOnClose.Length > 0)
            {
                mission.TriggerVictorySequence(victoryTriggerOnClose, false);
            }

            // Music is re-initialised however the conversation ended, after the volume changes
            // made while drawing.
            Music.Initialise();
        }
    }
}
