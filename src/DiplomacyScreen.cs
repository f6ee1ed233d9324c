/*
 * Runs the diplomacy screen: it picks the two races in contact and builds or adopts a deal. It
 * then draws the other race's figure over a shader-lit background or, when the event carries a
 * council vote, plays an animated roll call of each member's vote that ends in a result. Activate
 * must run before the screen is shown; it resets the vote state, which RollVotes fills with one
 * entry per council member. Each frame, DrawUnderUI advances the vote timeline and raises click
 * flags, DrawUI tests button hover and tallies the result, and HandleInput consumes those flags to
 * record the player's vote, step to the next member, and pass the resolution and close.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Predestination
{
    //
    // Turn UI - Sits atop the base UI
    //
    public class DiplomacyScreen : GameScreen
    {
        /// <summary>
        /// Set by the constructor to the newest screen; HandleInput and ResetOffer reach the screen
        /// through it, and it is replaced whenever another DiplomacyScreen is built.
        /// </summary>
        public static DiplomacyScreen instance;

        public DiplomacyScreenOptionsWindow friendlyOptions;
        public DiplomacyScreenOptionsWindow enemyOptions;
        public DiplomacyScreenBottomWindow bottomWindow;

        /// <summary>
        /// Shader used for every sprite drawn in DrawUnderUI; the constructor sets its fixed
        /// parameters, and DrawUnderUI switches its technique and per-draw values.
        /// </summary>
        private Effect holographicEffect;

        private double lastClickedTime;
        public Tutorial tutorial;

        /// <summary>
        /// Race id of the member whose vote is being shown, taken from Level.council.members and
        /// not an index into it; DrawUnderUI draws that figure last and brightest.
        /// </summary>
        private int currentVote = 0;
        /// <summary>
        /// Brightness of the current member's figure, 0 to 1: it rises over the first 0.25 s of the
        /// turn and, after the vote is revealed and the click arrives, falls over another 0.25 s.
        /// </summary>
        private float currentVoteFade = 0;
        /// <summary>
        /// Game time in seconds at which the current member's turn began; a value of -1 asks
        /// DrawUnderUI to restart the roll call from the first member.
        /// </summary>
        private float currentVotingTimer = 0;
        /// <summary>
        /// Index into Level.council.members of the member being shown; -2 marks the results phase
        /// after the last member.
        /// </summary>
        private int currentVoteIterator = 0;
        /// <summary>
        /// Fade of the current member's vote icon and caption, 0 to 1, ramping between 0.25 s and
        /// 0.5 s into the turn.
        /// </summary>
        private float currentVoteFadeReveal = 0;
        /// <summary>
        /// Fade of the final result text, 0 to 1, ramping between 0.75 s and 1 s after the last
        /// member's turn began.
        /// </summary>
        private float currentVoteFadeInResults = 0;

        /// <summary>
        /// Vote icons reused for every member: DrawUI moves each one to the member being drawn
        /// before drawing it, and on the player's turn also places them above the vote buttons.
        /// </summary>
        private ColouredUIElement voteTick, voteNo, voteAbstain;
        /// <summary>
        /// One entry per council member, in Level.council.members order: 0 yes, 1 no, 2 abstain.
        /// </summary>
        private List<int> votes;
        /// <summary>
        /// True once the player has voted in the current roll call; it grays out the vote buttons
        /// and ends the hold on the player's turn.
        /// </summary>
        private bool voted = false;
        private ColouredUIElement yesButton, noButton, abstainButton;

        /// <summary>
        /// complete is set by DrawUI on each frame the result is showing and cleared at the end of
        /// HandleInput, so a click is acted on only while the result is on screen; resolutionPassed
        /// holds the tally's outcome.
        /// </summary>
        private bool complete = false, resolutionPassed = false;
        /// <summary>
        /// clickableContinue opens the wait for a click on a revealed vote, and clickedContinue
        /// records that click. clickable is raised by DrawUnderUI once the vote has faded out and
        /// tells HandleInput to step to the next member.
        /// </summary>
        private bool clickable = false, clickableContinue = false, clickedContinue = false;

        /// <summary>
        /// Copy of OpenedFully taken on each HandleInput call.
        /// </summary>
        private bool openedFully = false;

        public DiplomacyScreen()
        {
            // The 1.5 s fade-in also drives the music volume in HandleInput and delays the vote
            // roll call, which is held at its start until the transition ends.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            instance = this;

            Game1.reference.IsMouseVisible = true;

            // Binds the noise and normal textures and the screen size into the shader; these
            // values are set once and kept for the screen's life.
            holographicEffect = Shared.Content.Load<Effect>("Shaders\\holographicEffect");
            Texture2D perlin = Shared.Content.Load<Texture2D>("Races\\Kazzir\\noise.png");
            holographicEffect.Parameters["perlin"].SetValue(perlin);
            Texture2D normaltex = Shared.Content.Load<Texture2D>("Races\\hexnormal.png");
            holographicEffect.Parameters["normalT"].SetValue(normaltex);
            holographicEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            // Ratio of a 1920x1080 layout to the actual screen: at 1280x720 the value is (1.5,
            // 1.5).
            holographicEffect.Parameters["aspect"].SetValue(new Vector2(1920f / GameOptions.screenWidth, 1080f / GameOptions.screenHeight));

            voteTick = new ColouredUIElement(@"RadialMenus\Tick Button", 0, 0);
            voteNo = new ColouredUIElement(@"RadialMenus\No Button", 0, 0);
            voteAbstain = new ColouredUIElement(@"RadialMenus\Planet Info Button", 0, 0);
            // The captions set here are replaced in DrawUI with Yes, No and Abstain each time the
            // buttons are shown.
            yesButton = new ColouredUIElement(@"\DiplomacyScreen\Button", 0, 0);
            yesButton.AddText(12, true, "Yes", Color.White, Color.White);
            noButton = new ColouredUIElement(@"\DiplomacyScreen\Button", 0, 0);
            noButton.AddText(12, true, "Yes", Color.White, Color.White);
            abstainButton = new ColouredUIElement(@"\DiplomacyScreen\Button", 0, 0);
            abstainButton.AddText(12, true, "Yes", Color.White, Color.White);

            Viewport vp = Shared.Device.Viewport;
            // Orthographic projection with its origin at the top left and y running down, matching
            // SpriteBatch pixel coordinates; the half-pixel translation aligns texels with pixel
            // centres under the shader's own vertex transform.
            Matrix viewport = Matrix.CreateOrthographicOffCenter(0, vp.Width, vp.Height, 0, 0, 1);
            Matrix offset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

            holographicEffect.Parameters["MatrixTransform"].SetValue(offset * viewport);
            holographicEffect.Parameters["ViewportSize"].SetValue(new Vector2(vp.Width, vp.Height));

            // The windows are built once with zero bounds and reused; Activate prepares them for
            // each meeting.
            friendlyOptions = new DiplomacyScreenOptionsWindow(@"DiplomacyOptions", 0, 0, 0, 0, false);
            enemyOptions = new DiplomacyScreenOptionsWindow(@"DiplomacyOptions", 0, 0, 0, 0, true);
            bottomWindow = new DiplomacyScreenBottomWindow(@"DiplomacyBottom", 0, 0, 0, 0);
            // Popup owned by this screen; Close shuts it if it is still open.
            techInfoWindow = new DialogPopup(true, false, false);
            techInfoWindow.AddLeftButton("OK", null);
            lastSelectedTechnologyQuestion = -1;
            rejectedCounterOffers = 0;
            aiCounterOfferInEffect = false;
        }

        public DialogPopup techInfoWindow;

        public override void LoadContent()
        {
            // Resets the game clock's elapsed time so that the time spent loading is not treated
            // as one long frame.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Offer under discussion: Activate creates an empty deal for the two races or adopts the
        /// event's deal, and ResetOffer replaces it with an empty one.
        /// </summary>
        public Diplomacy.Deal deal;
        /// <summary>
        /// Race indices into Level.races: friendly is the player's side, and enemy is the race
        /// whose figure, music and shader settings are used.
        /// </summary>
        private int friendly, enemy;
        public Diplomacy.Event devent;

        public int lastSelectedTechnologyQuestion;

        public int rejectedCounterOffers;

        /// <summary>
        /// True while an event-supplied deal is on the table; Close refuses to exit in that state
        /// unless the event is a first-contact event, and ResetOffer clears it.
        /// </summary>
        public bool aiCounterOfferInEffect;

        /// <summary>
        /// Must be called before the screen is shown: it clears every vote-phase field, picks the
        /// two races, sets up the deal and windows, and rolls council votes when the event carries
        /// a vote. An event's target becomes the friendly race and its origin the enemy race,
        /// overriding the arguments.
        /// </summary>
        public void Activate(int myRace, int enemyRace, Diplomacy.Event optionalEvent)
        {
            // These values are overwritten again below; the first member's turn is set up in
            // DrawUnderUI, which forces the timer to -1 while the screen is still transitioning.
            currentVote = Level.council.leader;
            currentVotingTimer = -1;
            currentVoteFade = 0;
            currentVote = 0;
            currentVoteFade = 0;
            currentVotingTimer = 0;
            currentVoteIterator = 0;
            currentVoteFadeReveal = 0;
            currentVoteFadeInResults = 0;
            voted = false;
            complete = false;
            resolutionPassed = false;
            clickable = false;
            clickableContinue = false;
            clickedContinue = false;

            // Empty until RollVotes fills it; DrawUI indexes it only for council-vote events, and
            // those trigger RollVotes at the end of this method.
            votes = new List<int>();

            friendly = myRace;
            enemy = enemyRace;

            lastSelectedTechnologyQuestion = -1;
            rejectedCounterOffers = 0;

            aiCounterOfferInEffect = false;

            if (optionalEvent != null)
            {
                friendly = optionalEvent.raceTarget;
                enemy = optionalEvent.raceOrigin;
            }

            // The deal pairs the myRace argument with the resolved enemy, so with an event the
            // initiator is the passed race while the enemy comes from the event's origin.
            deal = new Diplomacy.Deal(myRace, enemy);
            if (optionalEvent != null && optionalEvent.deal != null) deal = optionalEvent.deal;

            bottomWindow.Activate(myRace, enemyRace, optionalEvent);

            // Trade options are offered only when the enemy has not cut off contact with the
            // friendly race and any event is not a first-contact event; otherwise both windows are
            // switched off, so they neither draw nor take input.
            if (Level.races[enemy].cutOffContact[friendly] == 0 && (optionalEvent == null || optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.None))
            {
                enemyOptions.Activate(enemyRace, myRace, optionalEvent);
                friendlyOptions.Activate(myRace, enemyRace, optionalEvent);
                // An event that brings its own deal counts as an AI counter-offer, which blocks
                // Close until the offer is reset.
                if (optionalEvent != null && optionalEvent.deal != null) aiCounterOfferInEffect = true;
            }
            else
            {
                enemyOptions.activated = false;
                friendlyOptions.activated = false;
            }

            devent = null;
            if (optionalEvent != null)
            {
                devent = optionalEvent;

                // Queues an information popup naming the Revenant home system; the awakening icon
                // and figure are drawn in DrawUnderUI.
                if (devent.firstContactCondition == Diplomacy.Event.FirstContactCondition.RevenantAwaken)
                {
                    MainUI.PopupInfo newInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    newInfo.AddRightButton("OK", DialogResult.CLOSE);
                    newInfo.AddTitle("The Revenants have awoken!", 16, true);
                    newInfo.AddImage(Race.raceImages[Level.revenants.name].soldier, 0.2f, false, new Vector2(0.05f, 0.1f));
                    newInfo.AddText("The Revenants in the " + Level.galaxy.stars[Level.revenants.homeSystem].name + " system have awoken from their deep sleep underground and have reclaimed the planet. Revenant ships have begun preparing to launch from the planet to annhiliate populated worlds. \n \n Destroy the Revenant homeworld to claim their advanced technology and dominate the galaxy.", 12, true, 0.1f, 0.9f);
                    MainUI.popupQueue.Add(newInfo);
                }
            }

            if (devent != null && devent.councilVote != null)
            {
                RollVotes();
            }
        }

        /// <summary>
        /// Fills votes with one entry per council member, in the same order as
        /// Level.council.members. Each vote starts as a random choice among yes, no and abstain.
        /// The race that tabled the motion votes yes, a race at war with it votes no, and an
        /// alliance overrides war because it is checked last. The player's entry is rolled here too
        /// and is replaced when the player clicks a vote button.
        /// </summary>
        private void RollVotes()
        {
            votes = new List<int>();
            voted = false;
            for (int i = 0; i < Level.council.members.Count; i++)
            {
                Race r = Level.races[Level.council.members[i]];
                Race target = Level.races[devent.councilVote.tabledBy];

                //0 = yes, 1 = no, 2 = abstain
                int vote = Shared.random.Next(0, 3);

                if (Level.council.members[i] == devent.councilVote.tabledBy)
                {
                    vote = 0;
                }

                if (Level.RacesAtWar(Level.council.members[i], devent.councilVote.tabledBy)) vote = 1;
                if (Level.RacesHaveAlliance(Level.council.members[i], devent.councilVote.tabledBy)) vote = 0;

                votes.Add(vote);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// On each frame it fades the enemy's music in with the transition and shuts the overlaid
        /// diplomacy menu. Once the screen is fully open, it passes input to the popup and windows,
        /// enforces the contact cut-off, and consumes the vote flags that DrawUnderUI and DrawUI
        /// set on the previous frame.
        /// </summary>
        public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // TransitionPosition runs from 1 to 0 as the screen opens, so x2 goes from 0 to 1 and
            // the race's music rises with the fade-in.
            float x2 = 1.0f - TransitionPosition;
            Music.SetVolume(Level.races[enemy].name, x2, true);

            // If the diplomacy menu is open and has finished opening, it is shut without its
            // closing animation, and its council panel's proposals are recomputed before one more
            // input pass so its data stays current.
            if (MainUI.diplomacyMenu.menuOpen && !MainUI.diplomacyMenu.openingMenu)
            {
                MainUI.diplomacyMenu.CloseInstantly();
                //they sort of close themselves without "closing"
                //go through their handleinput again and set up current available data
                ((CouncilPanel)MainUI.diplomacyMenu.panels[1]).UpdatePossibleProposals();
                MainUI.diplomacyMenu.HandleInput(x, y, click, scrolldif, doubleClick, leftmousedown);
            }

            // Nothing below runs during the opening transition, so clicks made during the fade-in
            // are ignored.
            openedFully = OpenedFully;
            if (!OpenedFully)
            {
                return;
            }

            DialogResult techResult = techInfoWindow.HandleInput();

            // Each window takes input only while activated; Activate and the council-vote drawing
            // switch the option windows off.
            if (bottomWindow.activated) bottomWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
            if (friendlyOptions.activated) friendlyOptions.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
            if (enemyOptions.activated) enemyOptions.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);

            // Close may refuse while an AI counter-offer is pending, in which case Escape does
            // nothing.
            if (KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape)) Close();

            //alterations from other UIs
            MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);

            Debug_Mode.HandleDebugKeys(this);

            // Once the contact counter reaches 5, it is reset and the enemy cuts the friendly race
            // off with a value of 3. The screen is then reactivated with no event and snapped to
            // fully open, so the cut-off state, with no option windows, shows at once.
            if (Level.races[enemy].contactCounter[friendly] >= 5)
            {
                Level.races[enemy].contactCounter[friendly] = 0;
                Level.races[enemy].cutOffContact[friendly] = 3;
                instance.Activate(friendly, enemy, null);
                instance.TransitionPosition = 0;
            }

            // Index of the player's race in the council, or -1 if it is not a member; the vote
            // buttons become visible only on the player's own turn, when this index equals
            // currentVoteIterator, so the writes below see a valid index.
            int myVote = -1;
            for (int i = 0; i < Level.council.members.Count; i++)
            {
                if (Level.council.members[i] == Level.myRace)
                {
                    myVote = i;
                }
            }

            //council vote event
            if (yesButton.visible && !yesButton.grayedOut)
            {
                // The activated flags come from DrawUI's hover test on the previous frame, which
                // sets them only before the player has voted; a yes click records 0.
                if (yesButton.activated || voteTick.activated)
                {
                    if (click)
                    {
                        voted = true;
                        votes[myVote] = 0;
                    }
                }
            }

            if (abstainButton.visible && !abstainButton.grayedOut)
            {
                // An abstain click records 2.
                if (abstainButton.activated || voteAbstain.activated)
                {
                    if (click)
                    {
                        voted = true;
                        votes[myVote] = 2;
                    }
                }
            }

            if (noButton.visible && !noButton.grayedOut)
            {
                // A no click records 1.
                if (noButton.activated || voteNo.activated)
                {
                    if (click)
                    {
                        voted = true;
                        votes[myVote] = 1;
                    }
                }
            }

            // A click while a revealed vote is waiting ends the wait, and DrawUnderUI then lets
            // the vote fade out; the same click that casts the player's vote also lands here.
            if (clickableContinue && !clickedContinue && click)
            {
                clickedContinue = true;
            }

            // Raised by DrawUnderUI after the current vote has faded out. It advances to the next
            // member and restarts the turn clock or, after the last member, enters the results
            // phase (-2). In that case the timer is left at the last member's start, so the result
            // begins fading in at once.
            if (clickable)
            {
                clickable = false;
                clickableContinue = false;
                clickedContinue = false;
                currentVoteIterator++;

                if (currentVoteIterator < Level.council.members.Count)
                {
                    currentVotingTimer = (float)Shared.time.TotalGameTime.TotalSeconds;
                    currentVote = Level.council.members[currentVoteIterator];
                    currentVoteFade = 0;
                    currentVoteFadeInResults = 0;
                }
                else
                {
                    if (currentVoteIterator == Level.council.members.Count)
                    {
                        currentVoteIterator = -2;
                    }
                    else
                    {
                        if (Level.council.members[currentVoteIterator] == myVote)
                        {
                            voted = false;
                        }
                    }
                }
            }

            //Continue - Resolution result
            if (complete && click)
            {
                // complete is true only after DrawUI has shown the result on this frame; a passed
                // motion is applied before the screen closes.
                if (resolutionPassed)
                {
                    Level.council.PassResolution(devent.councilVote);
                }
                Close();
            }

            // Cleared on every frame so a stale result cannot be acted on; DrawUI sets it again
            // while the result is drawn.
            complete = false;
        }

        /// <summary>
        /// Draws the enemy race's background at double size and at normal size, then either the
        /// council members with the current voter highlighted or the enemy's representative figure.
        /// It also runs the vote timeline, so it must be called on every frame for the roll call to
        /// progress. Each sprite's colour carries its screen rectangle, as fractions of the screen
        /// size, for the shader to read.
        /// </summary>
        public override void DrawUnderUI(ref GameTime gameTime)
        {
            float frame = (float)gameTime.TotalGameTime.TotalMilliseconds / 100f;
            holographicEffect.Parameters["frame"].SetValue(Shared.animTime);
            holographicEffect.Parameters["alpha"].SetValue(1f);
            holographicEffect.Parameters["genericdata"].SetValue(Level.races[enemy].images.diplomacyScreenGenericData);
            holographicEffect.Parameters["fadeedges"].SetValue(false);
            holographicEffect.Parameters["blackness"].SetValue(1f);
            Color colour = Color.White;
            // The background technique is chosen by name from the enemy race's image settings.
            holographicEffect.CurrentTechnique = holographicEffect.Techniques[Level.races[enemy].images.effectNameBackground];
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Deferred, holographicEffect);

            colour = new Color(0f, 0f, 1f, 1f);

            Race.RaceImages im = Level.races[enemy].images;

            float x = 0, y = 0, scale = 0, width = 0, height = 0, xpos = 0, ypos = 0;
            // At uiScale 1, widen doubles the first layer; lower is the fraction of the screen
            // height below the bottom window's top edge, and subtracting it moves figures up.
            float widen = 2f * Shared.uiScale;
            float lower = (GameOptions.screenHeight - bottomWindow.bounds.Y) / (float)GameOptions.screenHeight;
            float xScale = GameOptions.screenWidth / 1920f;
            float yScale = GameOptions.screenHeight / 1080f;
            // Scales the layout to cover both axes of a 1920x1080 design: at 2560x1080, xScale is
            // 1.333 and yScale is 1, so 1.333 is used.
            float screenScale = Math.Max(xScale, yScale);

            x = im.diplomacyScreenBackgroundPos.X;
            // With widen 2, y is 0.5 - 0.5 = 0, so the doubled layer is centred on the top edge of
            // the screen.
            y = 0.5f - 0.5f * (widen - 1f);
            scale = im.diplomacyScreenBackgroundPos.Z * widen * screenScale;
            width = im.background.Width * scale;
            height = im.background.Height * scale;
            xpos = (GameOptions.screenWidth * x) - width / 2;
            ypos = (GameOptions.screenHeight * y) - height / 2;
            // The XNA Color float constructor clamps each channel to the range 0 to 1, so a
            // rectangle starting off screen passes 0 for that coordinate.
            colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
            SpriteBatchXNA.Draw(im.background, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);

            x = im.diplomacyScreenBackgroundPos.X;
            y = 0.5f;
            scale = im.diplomacyScreenBackgroundPos.Z;
            width = im.background.Width * scale * screenScale;
            height = im.background.Height * scale * screenScale;
            xpos = (GameOptions.screenWidth * x) - width * 0.5f;
            ypos = (GameOptions.screenHeight * y) - height * 0.5f;
            // The third draw repeats the normal layer cropped by the height of the band below the
            // bottom window. The destination loses skipTo pixels of height, and the source starts
            // skipTo - actualY rows down, which equals the band height times the background
            // position's Y. With a 200-pixel band and a Y of 0.25, the source starts at row 50.
            float actualY = (GameOptions.screenHeight - bottomWindow.bounds.Y) * (1 - im.diplomacyScreenBackgroundPos.Y);
            float skipTo = (GameOptions.screenHeight - bottomWindow.bounds.Y) * 1f;
            colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
            SpriteBatchXNA.Draw(im.background, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), null, colour);
            SpriteBatchXNA.Draw(im.background, new Rectangle((int)xpos, (int)ypos, (int)width, (int)(height - skipTo)), new Rectangle(0, (int)(skipTo - actualY), (int)(width / screenScale), (int)(height / screenScale - skipTo)), colour);

            // Until the screen is fully shown, the timer is held at -1, so the roll call begins
            // from the first member only once the transition has finished.
            if (TransitionPosition > 0)
            {
                currentVotingTimer = -1;
            }
            if (TransitionAlpha < 255)
            {
                currentVotingTimer = -1;
            }

            if (devent != null && devent.councilVote != null)
            {
                int myVote = -1;
                for (int i = 0; i < Level.council.members.Count; i++)
                {
                    if (Level.council.members[i] == Level.myRace)
                    {
                        myVote = i;
                    }
                }

                // Starts the roll call at the first member with a fresh clock and nothing voted or
                // decided.
                if (currentVotingTimer == -1)
                {
                    currentVoteIterator = 0;
                    currentVotingTimer = (float)Shared.time.TotalGameTime.TotalSeconds;
                    currentVote = Level.council.members[currentVoteIterator];
                    currentVoteFade = 0;
                    voted = false;
                    resolutionPassed = false;
                    complete = false;
                    clickableContinue = false;
                    clickedContinue = false;
                }

                // Each member's turn runs on deltaTime: the figure fades in over 0 to 0.25 s, the
                // vote is revealed over 0.25 to 0.5 s, a click is awaited, and the figure fades
                // out over 0.5 to 0.75 s.
                double fadeoutDuration = 0.25;

                double deltaTime = Shared.time.TotalGameTime.TotalSeconds - currentVotingTimer;

                // In the results phase the timer still holds the last member's start, so with
                // deltaTime near 0.75 the result fades in over the next 0.25 s; at a deltaTime of
                // 0.875 the fade is 0.5.
                if (currentVoteIterator == -2)
                {
                    currentVoteFadeInResults = (float)Math.Max(Math.Min(fadeoutDuration, (deltaTime - (fadeoutDuration * 3))) / fadeoutDuration, 0);
                }
                else
                {
                    currentVoteFadeInResults = 0;
                    currentVoteFadeReveal = 0;
                    currentVoteFade = (float)Math.Max(Math.Min(fadeoutDuration, deltaTime) / fadeoutDuration, 0);

                    if (currentVoteFade >= 1)
                    {
                        currentVoteFadeReveal = (float)Math.Max(Math.Min(fadeoutDuration, deltaTime - (fadeoutDuration)) / fadeoutDuration, 0);
                        float currentVoteFadeout = 0;
                        if (currentVoteFadeReveal >= 1)
                        {
                            if (!clickedContinue)
                            {
                                clickableContinue = true;
                                clickedContinue = false;
                            }

                            currentVoteFadeout = (float)Math.Max(Math.Min(fadeoutDuration, deltaTime - (fadeoutDuration * 2)) / fadeoutDuration, 0);
                            currentVoteFade = (1 - currentVoteFadeout);

                            // While a click is awaited, or while it is the player's turn and they
                            // have not voted, the clock is pinned 0.5 s into the turn, which holds
                            // the figure at full brightness with the vote shown.
                            if (((clickableContinue && !clickedContinue) || (currentVoteIterator >= 0 && Level.council.members[currentVoteIterator] == Level.myRace && !voted)))
                            {
                                currentVotingTimer = (float)(Shared.time.TotalGameTime.TotalSeconds - (fadeoutDuration * 2));
                                currentVoteFadeout = 0;
                                currentVoteFade = 1;
                            }

                            // Once the fade-out is done, HandleInput steps to the next member on
                            // its next call.
                            if (currentVoteFadeout >= 1)
                            {
                                clickable = true;
                            }
                        }
                    }
                }

                // During a council vote the option windows are switched off on every frame, so
                // they neither draw nor take input.
                enemyOptions.activated = false;
                friendlyOptions.activated = false;

                // Horizontal offsets from the screen centre, one per member. With two members they
                // sit a quarter of the screen to the right and left; otherwise they are spaced
                // evenly, so at a width of 1920 with three members the offsets are -480, 0 and
                // 480. DrawUI computes the same list to place the vote icons.
                int max = Level.council.members.Count;
                List<int> xOffsets = new List<int>();
                if (Level.council.members.Count == 2)
                {
                    xOffsets.Add(GameOptions.screenWidth / 4);
                    xOffsets.Add(-GameOptions.screenWidth / 4);
                }
                else
                {
                    for (int i = 0; i < max; i++)
                    {
                        xOffsets.Add(-(GameOptions.screenWidth / 2) + ((GameOptions.screenWidth / (Level.council.members.Count + 1)) * (i + 1)));
                    }
                }

                // Members who are not voting are drawn first, dimmed to alpha 0.66 with no
                // blackness; each group gets its own batch so it can use its own shader values.
                SpriteBatchXNA.End();

                holographicEffect.CurrentTechnique = holographicEffect.Techniques[Level.races[enemy].images.effectNameCharacter];
                holographicEffect.Parameters["blackness"].SetValue(0f);
                holographicEffect.Parameters["alpha"].SetValue(0.66f);
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Deferred, holographicEffect);

                for (int i = 0; i < max; i++)
                {
                    if (Level.council.members[i] != currentVote)
                    {
                        x = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.X;
                        y = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower;
                        scale = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.Z;
                        width = Level.races[Level.council.members[i]].images.diplomat.Width * scale * screenScale;
                        height = Level.races[Level.council.members[i]].images.diplomat.Height * scale * screenScale;
                        xpos = (GameOptions.screenWidth * x) - width / 2 + xOffsets[i];
                        ypos = (GameOptions.screenHeight * y) - height / 2;
                        colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
                        Texture2D texture = Level.races[Level.council.members[i]].images.diplomat;
                        // The leader's representative picks the sprite, while the size still comes
                        // from the diplomat texture.
                        if (Level.races[Level.council.members[i]].leader.representative == "Scientist") texture = Level.races[Level.council.members[i]].images.scientist;
                        if (Level.races[Level.council.members[i]].leader.representative == "Soldier") texture = Level.races[Level.council.members[i]].images.soldier;
                        SpriteBatchXNA.Draw(texture, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);
                    }
                }

                SpriteBatchXNA.End();

                // The current voter is drawn last, on top, with alpha and blackness both following
                // currentVoteFade: at a fade of 1, alpha is 1.0 and blackness is 1.
                holographicEffect.CurrentTechnique = holographicEffect.Techniques[Level.races[enemy].images.effectNameCharacter];
                holographicEffect.Parameters["alpha"].SetValue(0.66f + 0.34f * currentVoteFade);
                holographicEffect.Parameters["blackness"].SetValue(currentVoteFade);
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Deferred, holographicEffect);

                for (int i = 0; i < max; i++)
                {
                    if (Level.council.members[i] == currentVote)
                    {
                        x = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.X;
                        y = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower;
                        scale = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.Z;
                        width = Level.races[Level.council.members[i]].images.diplomat.Width * scale * screenScale;
                        height = Level.races[Level.council.members[i]].images.diplomat.Height * scale * screenScale;
                        xpos = (GameOptions.screenWidth * x) - width / 2 + xOffsets[i];
                        ypos = (GameOptions.screenHeight * y) - height / 2;
                        colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
                        Texture2D texture = Level.races[Level.council.members[i]].images.diplomat;
                        if (Level.races[Level.council.members[i]].leader.representative == "Scientist") texture = Level.races[Level.council.members[i]].images.scientist;
                        if (Level.races[Level.council.members[i]].leader.representative == "Soldier") texture = Level.races[Level.council.members[i]].images.soldier;
                        SpriteBatchXNA.Draw(texture, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);
                    }
                }
            }
            else
            {
                // Outside a council vote, the figure is drawn only while contact is open.
                if (Level.races[enemy].cutOffContact[friendly] == 0)
                {
                    // The batch is restarted only when the character technique differs from the
                    // background technique.
                    if (Level.races[enemy].images.effectNameBackground != Level.races[enemy].images.effectNameCharacter)
                    {
                        SpriteBatchXNA.End();

                        holographicEffect.CurrentTechnique = holographicEffect.Techniques[Level.races[enemy].images.effectNameCharacter];
                        SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Deferred, holographicEffect);
                    }

                    if (devent != null && devent.firstContactCondition == Diplomacy.Event.FirstContactCondition.Eliminated)
                    {
                        // For an eliminated race, the figure's alpha follows the bottom window's
                        // elimination value, capped at 1.
                        float op = Math.Min(bottomWindow.eliminate, 1);
                        holographicEffect.Parameters["alpha"].SetValue(op);
                    }

                    // For the Revenant awakening, an icon from the tooltip's planet icon list is
                    // drawn at four times the figure scale, a little higher than the figure
                    // because lower is scaled by 1.125.
                    if (devent != null && devent.firstContactCondition == Diplomacy.Event.FirstContactCondition.RevenantAwaken)
                    {
                        x = Level.races[enemy].images.diplomacyScreenDiplomatPos.X;
                        y = Level.races[enemy].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower * 1.125f;
                        scale = Level.races[enemy].images.diplomacyScreenDiplomatPos.Z;
                        Texture2D eyeTexture = MainUI.tooltips.tooltip.planetIcons[11];
                        width = eyeTexture.Width * scale * 4;
                        height = eyeTexture.Height * scale * 4;
                        xpos = (GameOptions.screenWidth * x) - width / 2;
                        ypos = (GameOptions.screenHeight * y) - height / 2;
                        colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
                        SpriteBatchXNA.Draw(eyeTexture, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);
                    }

                    // With no leader, a leader represented by "All", or an eliminated race, a
                    // soldier and a scientist at 0.8 size flank the main figure at 0.75 and 1.25
                    // times its x position.
                    if ((Level.races[enemy].leader == null || Level.races[enemy].leader.representative == "All")
                        || (devent != null && devent.firstContactCondition == Diplomacy.Event.FirstContactCondition.Eliminated))
                    {

                        x = Level.races[enemy].images.diplomacyScreenDiplomatPos.X * 0.75f;
                        y = Level.races[enemy].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower;
                        scale = Level.races[enemy].images.diplomacyScreenDiplomatPos.Z;
                        width = Level.races[enemy].images.diplomat.Width * scale * 0.8f * screenScale;
                        height = Level.races[enemy].images.diplomat.Height * scale * 0.8f * screenScale;
                        xpos = (GameOptions.screenWidth * x) - width / 2;
                        ypos = (GameOptions.screenHeight * y) - height / 2;
                        colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
                        SpriteBatchXNA.Draw(Level.races[enemy].images.soldier, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);

                        x = Level.races[enemy].images.diplomacyScreenDiplomatPos.X * 1.25f;
                        y = Level.races[enemy].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower;
                        scale = Level.races[enemy].images.diplomacyScreenDiplomatPos.Z;
                        width = Level.races[enemy].images.diplomat.Width * scale * 0.8f * screenScale;
                        height = Level.races[enemy].images.diplomat.Height * scale * 0.8f * screenScale;
                        xpos = (GameOptions.screenWidth * x) - width / 2;
                        ypos = (GameOptions.screenHeight * y) - height / 2;
                        colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
                        SpriteBatchXNA.Draw(Level.races[enemy].images.scientist, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);
                    }

                    // Draws the main figure; as in the council view, its sprite follows the
                    // leader's representative.
                    x = Level.races[enemy].images.diplomacyScreenDiplomatPos.X;
                    y = Level.races[enemy].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower;
                    scale = Level.races[enemy].images.diplomacyScreenDiplomatPos.Z;
                    width = Level.races[enemy].images.diplomat.Width * scale * screenScale;
                    height = Level.races[enemy].images.diplomat.Height * scale * screenScale;
                    xpos = (GameOptions.screenWidth * x) - width / 2;
                    ypos = (GameOptions.screenHeight * y) - height / 2;
                    colour = new Color((float)xpos / GameOptions.screenWidth, (float)ypos / GameOptions.screenHeight, (float)width / GameOptions.screenWidth, (float)height / GameOptions.screenHeight);
                    Texture2D texture2 = Level.races[enemy].images.diplomat;
                    // With no leader, the diplomat image is kept.
                    if (Level.races[enemy].leader != null && Level.races[enemy].leader.representative == "Scientist") texture2 = Level.races[enemy].images.scientist;
                    if (Level.races[enemy].leader != null && Level.races[enemy].leader.representative == "Soldier") texture2 = Level.races[enemy].images.soldier;
                    SpriteBatchXNA.Draw(texture2, new Rectangle((int)xpos, (int)ypos, (int)width, (int)height), colour);
                }
            }

            // Ends whichever batch is open on every path through the method.
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Mask pass: draws only the stencillable parts of the windows.
        /// </summary>
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            DrawUI(true);
        }

        /// <summary>
        /// Full UI pass: draws the windows and the vote overlay, then the heading. For a council
        /// vote the heading is the proposal; otherwise it is the enemy leader's title and
        /// government, unless the race is a revenant race, is eliminated or has no leader.
        /// </summary>
        public override void DrawUI(ref GameTime gameTime)
        {
            DrawUI(false);

            if (devent != null && devent.councilVote != null)
            {
                string title = "Meeting of the Galactic Council";
                Shared.DrawText(16, true, title, new Vector2(GameOptions.screenWidth / 2, (int)(80 * Shared.uiScale)), Color.White, Shared.CentreAxis.bothAxes);
                //centre
                Rectangle r = new Rectangle(bottomWindow.bounds.X + (bottomWindow.bounds.Width / 10), (int)(bottomWindow.bounds.Y + (30 * Shared.uiScale)), bottomWindow.bounds.Width - (bottomWindow.bounds.Width / 5), (int)(1000 * Shared.uiScale));

                // The %race% token in both the description and the name is replaced by the proper
                // name of the race that tabled the motion.
                string d2 = devent.councilVote.description;
                d2 = d2.Replace("%race%", Level.races[devent.councilVote.tabledBy].properName);
                string name = devent.councilVote.name;
                name = name.Replace("%race%", Level.races[devent.councilVote.tabledBy].properName);

                title = "Proposal: " + name;
                Shared.DrawTextInBox(18, true, title, r, Color.White, Shared.CentreAxis.none);

                // The description goes 38 scaled pixels below the title, inside the same box,
                // which is inset by a tenth of the bottom window's width on each side.
                r.Y += (int)(38 * Shared.uiScale);
                Shared.DrawTextInBox(14, true, d2 + " How would you like to vote?", r, Color.White, Shared.CentreAxis.none);
            }
            else
            {
                if (Level.races[enemy].revenant == false)
                {
                    if (!(devent != null && devent.firstContactCondition == Diplomacy.Event.FirstContactCondition.Eliminated) && Level.races[enemy].leader != null)
                    {
                        string title = Level.races[enemy].leader.title + " " + Level.races[enemy].leader.name + "\nof the " + Level.races[enemy].demonym + " " + Race.Leader.governmentNames[Level.races[enemy].leader.governmentType];
                        Shared.DrawText(16, true, title, new Vector2(GameOptions.screenWidth / 2, (int)(80 * Shared.uiScale)), Color.White, Shared.CentreAxis.bothAxes);
                    }
                }
            }

            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Shared by the mask and full passes, and besides drawing it runs the vote overlay logic
        /// on each frame. It hides the vote buttons, shows them only on the player's turn, and sets
        /// their activated flags from the mouse position. Once the result fades in, it tallies the
        /// votes and sets complete and resolutionPassed for HandleInput.
        /// </summary>
        private void DrawUI(bool justStencillableParts)
        {
            techInfoWindow.Draw();

            bottomWindow.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            if (Level.races[enemy].cutOffContact[friendly] == 0)
            {
                if (friendlyOptions.activated) friendlyOptions.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
                if (enemyOptions.activated) enemyOptions.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            }

            // The buttons are hidden on every frame, so they stay visible only while the block
            // below keeps showing them.
            yesButton.visible = false;
            noButton.visible = false;
            abstainButton.visible = false;

            //vote
            int myVote = -1;
            for (int i = 0; i < Level.council.members.Count; i++)
            {
                if (Level.council.members[i] == Level.myRace)
                {
                    myVote = i;
                }
            }

            if (devent != null && devent.councilVote != null)
            {
                // Same offsets as in DrawUnderUI, so each icon sits above its member's figure.
                List<int> xOffsets = new List<int>();
                if (Level.council.members.Count == 2)
                {
                    xOffsets.Add(GameOptions.screenWidth / 4);
                    xOffsets.Add(-GameOptions.screenWidth / 4);
                }
                else
                {
                    for (int i = 0; i < Level.council.members.Count; i++)
                    {
                        xOffsets.Add(-(GameOptions.screenWidth / 2) + ((GameOptions.screenWidth / (Level.council.members.Count + 1)) * (i + 1)));
                    }
                }

                for (int i = 0; i < Level.council.members.Count; i++)
                {

                    // Members before the current one show their icon in full, the current one with
                    // the reveal fade, and later ones not at all; on the player's own turn before
                    // voting, the icon is hidden and the buttons are shown instead.
                    bool showActive = false;
                    float currentVoteEffectiveFade = 0;
                    //highlight
                    //is it our vote?
                    if (currentVoteIterator == myVote && currentVoteIterator == i && !voted)
                    {
                        currentVoteEffectiveFade = 0;
                        showActive = true;
                    }
                    else
                    {
                        if (i < currentVoteIterator)
                        {
                            currentVoteEffectiveFade = 1;
                        }
                        else
                        {
                            if (i == currentVoteIterator)
                            {
                                currentVoteEffectiveFade = currentVoteFadeReveal;
                            }
                        }
                    }

                    float lower = (GameOptions.screenHeight - bottomWindow.bounds.Y) / (float)GameOptions.screenHeight;

                    float x, y, scale, width, height, X, Y;

                    x = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.X;
                    y = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.Y * 1.58f - lower;
                    scale = Level.races[Level.council.members[i]].images.diplomacyScreenDiplomatPos.Z;
                    width = Level.races[Level.council.members[i]].images.diplomat.Width * scale;
                    height = Level.races[Level.council.members[i]].images.diplomat.Height * scale;
                    // Icon anchor: the member's figure x plus its offset, and a third of the
                    // figure height (here without screenScale) above the figure's centre line; the
                    // icon is then raised by two of its own heights.
                    X = (GameOptions.screenWidth * x) + xOffsets[i];
                    Y = (GameOptions.screenHeight * y) - (height / 3);

                    // The icon objects are shared, so their bounds are rewritten for each member
                    // before drawing.
                    ColouredUIElement tick = voteTick;
                    if (votes[i] == 1)
                    {
                        tick = voteNo;
                    }
                    if (votes[i] == 2)
                    {
                        tick = voteAbstain;
                    }
                    Rectangle newr = new Rectangle((int)(X - (tick.bounds.Width / 2)), (int)(Y - (tick.bounds.Height * 2)), tick.bounds.Width, tick.bounds.Height);
                    tick.bounds = newr;

                    if (currentVoteEffectiveFade > 0) tick.Draw(currentVoteEffectiveFade, 0);

                    // On the player's turn, Yes, Abstain and No are laid out along the bottom
                    // centre, each with its icon above it, all faded in with the reveal.
                    if (showActive)
                    {
                        Color c = new Color(1, 1, 1, currentVoteFadeReveal);
                        //draw yes/no/abstain

                        yesButton.visible = true;
                        noButton.visible = true;
                        abstainButton.visible = true;

                        // Abstain is centred, and Yes and No are moved left and right by Abstain's
                        // width plus 20 scaled pixels, all 50 scaled pixels above the bottom edge.
                        int offset = (int)(Shared.uiScale * 20f);

                        abstainButton.Move(GameOptions.screenWidth / 2, GameOptions.screenHeight - (int)(50f * Shared.uiScale));
                        abstainButton.Centre();
                        abstainButton.textColour = c;
                        abstainButton.textMousedOverColour = c;
                        abstainButton.fontSize = 14;
                        abstainButton.text = "Abstain";

                        yesButton.Move(GameOptions.screenWidth / 2, GameOptions.screenHeight - (int)(50f * Shared.uiScale));
                        yesButton.Centre();
                        yesButton.MoveBy(-abstainButton.bounds.Width - offset, 0);
                        yesButton.textColour = c;
                        yesButton.textMousedOverColour = c;
                        yesButton.fontSize = 14;
                        yesButton.text = "Yes";

                        noButton.Move(GameOptions.screenWidth / 2, GameOptions.screenHeight - (int)(50f * Shared.uiScale));
                        noButton.Centre();
                        noButton.MoveBy(abstainButton.bounds.Width + offset, 0);
                        noButton.textColour = c;
                        noButton.textMousedOverColour = c;
                        noButton.fontSize = 14;
                        noButton.text = "No";

                        voteTick.Move(yesButton.bounds.Center.X - voteTick.bounds.Width / 2, yesButton.bounds.Top - voteTick.bounds.Height);
                        voteAbstain.Move(abstainButton.bounds.Center.X - voteAbstain.bounds.Width / 2, abstainButton.bounds.Top - voteAbstain.bounds.Height);
                        voteNo.Move(noButton.bounds.Center.X - voteNo.bounds.Width / 2, noButton.bounds.Top - voteNo.bounds.Height);

                        // grayedOut reflects voted only for this draw and the hover test; it is
                        // cleared again further down.
                        yesButton.grayedOut = voted;
                        voteTick.grayedOut = voted;
                        noButton.grayedOut = voted;
                        voteAbstain.grayedOut = voted;
                        abstainButton.grayedOut = voted;
                        voteNo.grayedOut = voted;

                        voteTick.Draw(c, c, 0);
                        voteNo.Draw(c, c, 0);
                        voteAbstain.Draw(c, c, 0);
                        yesButton.Draw(c, c, 0);
                        noButton.Draw(c, c, 0);
                        abstainButton.Draw(c, c, 0);

                        yesButton.mouseoverOnActivated = true;
                        abstainButton.mouseoverOnActivated = true;
                        noButton.mouseoverOnActivated = true;
                        voteTick.mouseoverOnActivated = true;
                        voteAbstain.mouseoverOnActivated = true;
                        voteNo.mouseoverOnActivated = true;

                        // Hover state is recomputed here rather than in HandleInput; a button and
                        // its icon activate together when the mouse is over either one, and only
                        // before the player has voted.
                        yesButton.activated = false;
                        abstainButton.activated = false;
                        noButton.activated = false;
                        voteTick.activated = false;
                        voteAbstain.activated = false;
                        voteNo.activated = false;

                        if (yesButton.visible && !yesButton.grayedOut)
                        {
                            if (yesButton.bounds.Contains(MouseHandler.x, MouseHandler.y) || voteTick.bounds.Contains(MouseHandler.x, MouseHandler.y))
                            {
                                yesButton.activated = true;
                                voteTick.activated = true;
                            }
                        }

                        if (abstainButton.visible && !abstainButton.grayedOut)
                        {
                            if (abstainButton.bounds.Contains(MouseHandler.x, MouseHandler.y) || voteAbstain.bounds.Contains(MouseHandler.x, MouseHandler.y))
                            {
                                abstainButton.activated = true;
                                voteAbstain.activated = true;
                            }
                        }

                        if (noButton.visible && !noButton.grayedOut)
                        {
                            if (noButton.bounds.Contains(MouseHandler.x, MouseHandler.y) || voteNo.bounds.Contains(MouseHandler.x, MouseHandler.y))
                            {
                                noButton.activated = true;
                                voteNo.activated = true;
                            }
                        }

                        // Cleared after the draw, so HandleInput's grayedOut checks see false and
                        // depend on visible and activated.
                        yesButton.grayedOut = false;
                        voteTick.grayedOut = false;
                        noButton.grayedOut = false;
                        voteAbstain.grayedOut = false;
                        abstainButton.grayedOut = false;
                        voteNo.grayedOut = false;
                    }
                    else
                    {
                        // Other members' captions use alpha 0, so only the current member's name
                        // and vote appear, fading with the reveal; this branch also covers the
                        // player's turn after voting.
                        float currentVoteEffectiveFadeOut = 0;
                        if (i == currentVoteIterator)
                        {
                            currentVoteEffectiveFadeOut = currentVoteFadeReveal;
                        }
                        //show name + vote
                        Color c = new Color(1, 1, 1, currentVoteEffectiveFadeOut);
                        Rectangle r = new Rectangle(bottomWindow.bounds.X + (bottomWindow.bounds.Width / 10), (int)(bottomWindow.bounds.Y + (30 * Shared.uiScale)), bottomWindow.bounds.Width - (bottomWindow.bounds.Width / 5), (int)(1000 * Shared.uiScale));
                        r.Y = GameOptions.screenHeight - (int)(120 * Shared.uiScale);
                        string v = "";
                        if (votes[i] == 0) v = "vote Yes";
                        if (votes[i] == 1) v = "vote No";
                        if (votes[i] == 2) v = "Abstain";
                        Shared.DrawTextInBox(22, true, Level.races[Level.council.members[i]].properName + " " + v, r, c, Shared.CentreAxis.xAxis);
                        r.Y = GameOptions.screenHeight - (int)(40 * Shared.uiScale);
                        Shared.DrawTextInBox(12, true, "<click to continue>", r, c, Shared.CentreAxis.xAxis);
                    }
                }

                // Counts yes and no, ignoring abstentions, and on a tie counts the council
                // leader's vote again. With two yes, two no and a leader who voted yes, the count
                // ends 3 to 2 and the motion passes; if the leader abstained, the tie stands and
                // the motion is rejected because yes must exceed no.
                if (currentVoteFadeInResults > 0)
                {
                    Color c = new Color(1, 1, 1, currentVoteFadeInResults);
                    Rectangle r = new Rectangle(bottomWindow.bounds.X + (bottomWindow.bounds.Width / 10), (int)(bottomWindow.bounds.Y + (30 * Shared.uiScale)), bottomWindow.bounds.Width - (bottomWindow.bounds.Width / 5), (int)(1000 * Shared.uiScale));
                    r.Y = GameOptions.screenHeight - (int)(120 * Shared.uiScale);

                    int yes = 0;
                    int no = 0;
                    for (int i = 0; i < votes.Count; i++)
                    {
                        if (votes[i] == 0) yes++;
                        if (votes[i] == 1) no++;
                    }
                    if (yes == no)
                    {
                        //president vote
                        int president = -1;
                        for (int i = 0; i < Level.council.members.Count; i++)
                        {
                            if (Level.council.members[i] == Level.council.leader)
                            {
                                president = i;
                            }
                        }
                        if (votes[president] == 0) yes++;
                        if (votes[president] == 1) no++;
                    }

                    // These are set on every frame the result is visible, and HandleInput acts on
                    // them at the next click.
                    string result = "Result: ";
                    if (yes > no)
                    {
                        result += " Proposal Passed!";
                        resolutionPassed = true;
                        complete = true;
                    }
                    else
                    {
                        result += " Proposal Rejected!";
                        resolutionPassed = false;
                        complete = true;
                    }

                    Shared.DrawTextInBox(22, true, result, r, c, Shared.CentreAxis.xAxis);
                }
            }
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Refused while an AI counter-offer is pending, unless the event is a first-contact event.
        /// Otherwise it closes the popup, stops speech, tells the galaxy screen it was reopened,
        /// refreshes the research panel and both races' stats, then exits the screen.
        /// </summary>
        internal void Close()
        {
            if (aiCounterOfferInEffect && !(devent != null && devent.firstContactCondition != Diplomacy.Event.FirstContactCondition.None)) return;

            if (techInfoWindow.isActive) techInfoWindow.Close();

            Speech.Stop();

            Game1.galaxyScreen.justReOpened = true;
            ((ResearchPanel)MainUI.researchMenu.panels[0]).Refresh(false);

            Level.UpdateStats(enemy);
            Level.UpdateStats(friendly);

            ExitScreen();
        }

        /// <summary>
        /// Discards the offer and starts an empty deal. For an event's AI counter-offer, the sides
        /// are swapped so that a takes the event deal's receiver. The event is then dropped and
        /// both option windows are reactivated with a as the friendly side and b as the enemy,
        /// which also lifts the block on Close.
        /// </summary>
        internal void ResetOffer()
        {
            int a = deal.raceOfInitiator;
            int b = deal.raceOfReceiver;
            if (instance.aiCounterOfferInEffect && instance.devent != null)
            {
                a = deal.raceOfReceiver;
                b = deal.raceOfInitiator;
            }
            deal = new Diplomacy.Deal(a, b);
            instance.aiCounterOfferInEffect = false;
            devent = null;
            enemyOptions.Activate(b, a, null);
            friendlyOptions.Activate(a, b, null);
        }
    }
}
