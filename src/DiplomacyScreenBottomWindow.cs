/*
 * Runs the bottom strip of the diplomacy screen. It chooses and shows the other race's spoken
 * reply, draws the deal summary, the favour bar, the propose, reject and exit buttons and three
 * advisor portraits, and turns clicks into deal actions. Activate must run first. It stores the
 * two race indices, builds the opening message from an optional event and sizes the window. On
 * each input pass, HandleInput rebuilds the shared deal from the two option windows whenever
 * offerChanged is set, then sends clicks to ProposeDeal, to rejection, to an advisor report or to
 * closing the screen. Draw renders the strip and records in advisorOver which advisor portrait is
 * under the mouse; HandleInput reads that value on a later click. ProposeDeal asks the shared deal
 * on DiplomacyScreen.instance whether the AI accepts and may otherwise call ExecuteCounterOfferAI,
 * which edits that deal in place and restores it from a clone when no counter-offer balances it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Predestination
{
    /// <summary>
    /// Holds the per-screen UI elements and the conversation state for one pair of races.
    /// Everything about the deal itself is read from and written to DiplomacyScreen.instance rather
    /// than stored here.
    /// </summary>
    public class DiplomacyScreenBottomWindow : Window
    {
        /// <summary>
        /// Strip drawn across the full screen width at the bottom edge of this window. Its Y
        /// position anchors the headings and item rows in Draw and DrawSelectedOptions, and Draw
        /// re-pins it to finalBounds on every frame.
        /// </summary>
        public ColouredUIElement modulePanelMask;

        /// <summary>
        /// Index into Level.races for the race whose side of the screen this is; every report and
        /// message lookup uses it together with otherRace.
        /// </summary>
        public int race;
        /// <summary>
        /// Index into Level.races for the counterpart race. Its favour toward race, read as
        /// Level.races[otherRace].favour[race], drives message tone, the favour bar and the advisor
        /// thresholds.
        /// </summary>
        public int otherRace;

        public bool enemyWindow;

        /// <summary>
        /// Set from outside when either option window changes. HandleInput clears it after
        /// rebuilding the deal through RecalculateDeal, so the deal is rebuilt at most once per
        /// input pass.
        /// </summary>
        public bool offerChanged;

        /// <summary>
        /// Its label and position are recalculated in every Draw call, so the text and coordinates
        /// set in the constructor only last until the first frame.
        /// </summary>
        ColouredUIElement proposeDealButton;
        ColouredUIElement rejectDealButton;

       
        /// <summary>
        /// Horizontal gauge of otherRace's favour toward race. Draw positions favourBarNotch along
        /// it in proportion to favour divided by 100.
        /// </summary>
        ColouredUIElement favourBar;
        ColouredUIElement favourBarNotch;

        ColouredUIElement exitButton;
        ColouredUIElement textBox;

        ColouredUIElement robotButton;

        /// <summary>
        /// When true, every row in DrawSelectedOptions gets the item's value in parentheses.
        /// Activate resets it to false and nothing shown here sets it back.
        /// </summary>
        bool drawScore = false;

        /// <summary>
        /// Text shown in the message box. Activate sets it, and rejection, acceptance or a
        /// counter-offer replace it during HandleInput and ProposeDeal.
        /// </summary>
        public string responseMessage;

        /// <summary>
        /// Which advisor portrait the mouse was over during the last Draw: 0 for none, 1 for
        /// military, 2 for diplomatic, 3 for science. Draw resets it to 0 each frame before
        /// hit-testing the portraits.
        /// </summary>
        int advisorOver = 0;

        /// <summary>
        /// Shared popup that each OpenAdvisorReport method clears with Reset, refills and then
        /// opens; only one report can be shown at a time.
        /// </summary>
        public DialogPopup advisorPopup;

        /// <summary>
        /// Activate sets this to 2, and HandleInput lowers it by Shared.animMult / 100 per call,
        /// clamping at 0.
        /// </summary>
        public float eliminate = 0f;

        /// <summary>
        /// True when Activate was given an event with any first-contact condition, including
        /// elimination and the Revenant awakening. It switches both HandleInput and Draw into the
        /// message-only layout, in which a click just closes the screen.
        /// </summary>
        bool firstContact = false;

        public DiplomacyScreenBottomWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("DiplomacyBottom", topLeftX, topLeftY, width, height)
        {
            // A five-pixel gap at a uiScale of 1, scaled for the current UI size.
            int border = (int)(5f * Shared.uiScale);

            // The mask is created at the window's bottom-left corner, stretched to the full screen
            // width and then moved up by its own height, so that its bottom edge lies on the
            // window's bottom edge.
            modulePanelMask = new ColouredUIElement("", @"\Windows\DiplomacyBottom", "", bounds.Left, bounds.Bottom);
            modulePanelMask.bounds.Width = GameOptions.screenWidth;
            modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);

            favourBar = new ColouredUIElement(@"\DiplomacyScreen\Favour Bar", 0, 0);
            favourBar.mouseoverOnActivated = true;

            favourBarNotch = new ColouredUIElement(@"\DiplomacyScreen\Favour Notch", 0, 0);

            textBox = new ColouredUIElement("", @"\Technology\background", "", 0, 0);
            textBox.mouseoverOnActivated = true;

            exitButton = new ColouredUIElement(@"\DiplomacyScreen\Button", 0, 0);
            exitButton.AddText(12f, true, "Exit", Color.White, Color.White);

            // Used only to read a button's height, so that the propose and reject buttons start
            // one button height plus a border below the top of the mask. Draw moves both buttons
            // again on every frame anyway.
            ColouredUIElement fakeButton = new ColouredUIElement(@"\DiplomacyScreen\Button", 0, 0);

            proposeDealButton = new ColouredUIElement(@"\DiplomacyScreen\Button", GameOptions.screenWidth / 2, modulePanelMask.bounds.Y + fakeButton.bounds.Height + border);
            proposeDealButton.AddText(14f, "Propose Deal", new Color(212, 212, 212), Color.White);

            rejectDealButton = new ColouredUIElement(@"\DiplomacyScreen\Button", GameOptions.screenWidth / 2, modulePanelMask.bounds.Y + fakeButton.bounds.Height + border);
            rejectDealButton.AddText(14f, "Reject Deal", new Color(212, 212, 212), Color.White);

            advisorPopup = new DialogPopup(true, false, false);

            // Created here but not positioned or drawn by any of the methods shown.
            robotButton = new ColouredUIElement(@"\RadialMenus\Planet Info Button", 0, 0);

            


        }

        /// <summary>
        /// Prepares the strip for a conversation between raceID and otherRaceID. It resets the
        /// per-conversation flags, builds responseMessage from optionalEvent, or from contact state
        /// and favour when the event is null, and then sizes and shows the window. Call it before
        /// HandleInput or Draw, because both depend on race, otherRace and firstContact.
        /// </summary>
        public void Activate(int raceID, int otherRaceID, Diplomacy.Event optionalEvent)
        {
            // Despite its name, this value is the background image's unscaled width. It becomes
            // the width of the window rectangle below.
            int startY = background.whiteImage.Width;
            // Height of the window is the background image height scaled by uiScale; at uiScale 1
            // a 300-pixel image gives 300 pixels.
            int botWindowHeight = (int)(background.whiteImage.Height * Shared.uiScale);

            race = raceID;
            otherRace = otherRaceID;

            // Cleared so that an event type which matches none of the branches below leaves an
            // empty message rather than text from an earlier conversation.
            responseMessage = "";

            firstContact = false;

            drawScore = false;

            if (optionalEvent != null)
            {
                // Each first-contact condition selects its own message type through independent if
                // statements. Whichever branch runs, firstContact is then set, which makes this a
                // message-only conversation.
                if (optionalEvent.firstContactCondition != Diplomacy.Event.FirstContactCondition.None)
                {
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.AmbassadorShip)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactAmbassadorShip, true);
                    }
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.ColonyShip)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactColonyShip, true);
                    }
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.CombatShip)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactCombatShip, true);
                    }
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.Missile)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactMissile, true);
                    }
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.PlanetInRange)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactPlanetInRange, true);
                    }
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.ScoutShip)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactScoutShip, true);
                    }
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.Wormhole)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactWormhole, true);
                    }

                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.RevenantAwaken)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.FirstContactWormhole, true);
                    }

                    // For the Revenant awakening the spoken line is followed by a bracketed note
                    // naming the star found at Level.revenants.homeSystem in Level.galaxy.stars.
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.RevenantAwaken)
                    {
                        responseMessage += " \n \n <The Revenants have awoken in the " + Level.galaxy.stars[Level.revenants.homeSystem].name + " system>";
                    }

                    // Elimination notices describe raceOrigin, the race named on the event, and
                    // not otherRace. The note about who did the eliminating is added only when
                    // eliminatedBy is 0 or higher, so a negative value drops that sentence.
                    if (optionalEvent.firstContactCondition == Diplomacy.Event.FirstContactCondition.Eliminated)
                    {
                        string aiString = "";

                        if (Level.races[optionalEvent.raceOrigin].eliminatedBy >= 0)
                        {
                            aiString = " \n \n (Eliminated by " + Level.races[Level.races[optionalEvent.raceOrigin].eliminatedBy].properName + ")";
                        }

                        // Builds the notice from the eliminated race's demonym and the name of its
                        // government type, looked up in Race.Leader.governmentNames.
                        responseMessage = "The " + Level.races[optionalEvent.raceOrigin].demonym + " " + Race.Leader.governmentNames[Level.races[optionalEvent.raceOrigin].leader.governmentType] + " has been eliminated and will no longer wield power in the galaxy." + aiString;
                    }

                    firstContact = true;
                }
                else if (optionalEvent.spyCaught)
                {
                    // A caught spy gets a CaughtSpy line followed by one bracketed explanation.
                    // The war branch takes priority over the treaty branches, and within those,
                    // more than one broken treaty is checked before exactly one.
                    responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.CaughtSpy, true);

                    string spyLockMessage = "";

                    // A positive spyMissionLock entry means a turn count is still running; that
                    // count is written into the explanation, for example "for another 5 turns".
                    if (Level.races[race].spyMissionLock[otherRace] > 0)
                    {
                        spyLockMessage = " and we agreed not to spy on them for another " + Level.races[race].spyMissionLock[otherRace] + " turns";
                    }


                    // Reports a war declaration only when the event asks for war and the races are
                    // not already at war, so an event that repeats a declaration for races already
                    // at war falls through to the treaty or plain wording.
                    if (optionalEvent.declareWar && !Level.RacesAtWar(race, otherRace))
                    {
                        responseMessage += " \n \n (Your spy was caught on " + optionalEvent.spyCaughtPlanet.name + spyLockMessage + ". War has been declared.)";
                    }
                    else if (optionalEvent.breakTreaties != null && optionalEvent.breakTreaties.Count > 1)
                    {
                        responseMessage += " \n \n (Your spy was caught on " + optionalEvent.spyCaughtPlanet.name + spyLockMessage + ". " + optionalEvent.breakTreaties.Count + " treaties have been rescinded.)";
                    }
                    else if (optionalEvent.breakTreaties != null && optionalEvent.breakTreaties.Count == 1)
                    {
                        responseMessage += " \n \n (Your spy was caught on " + optionalEvent.spyCaughtPlanet.name + spyLockMessage + ". A treaty has been rescinded.)";
                    }
                    else
                        responseMessage += " \n \n (Your spy was caught on " + optionalEvent.spyCaughtPlanet.name + spyLockMessage + ".)";

                }
                else if (optionalEvent.claimViolated)
                {
                    // A claim violation uses the same war test twice: once to choose between the
                    // DiplomatBusyWar and GreetingHostile lines, and once more to choose the
                    // bracketed explanation after it.
                    if (optionalEvent.declareWar && !Level.RacesAtWar(race, otherRace))
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.DiplomatBusyWar, true);
                    }
                    else
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.GreetingHostile, true);

                    if (optionalEvent.declareWar && !Level.RacesAtWar(race, otherRace))
                    {
                        responseMessage += " \n \n (You violated a territorial claim. War has been declared.)";
                    }
                    else if (optionalEvent.breakTreaties != null && optionalEvent.breakTreaties.Count > 1)
                    {
                        responseMessage += " \n \n (You violated a territorial claim. " + optionalEvent.breakTreaties.Count + " treaties have been rescinded.)";
                    }
                    else if (optionalEvent.breakTreaties != null && optionalEvent.breakTreaties.Count == 1)
                    {
                        responseMessage += " \n \n (You violated a territorial claim. A treaty has been rescinded.)";
                    }
                    else
                        responseMessage += " \n \n (You violated a territorial claim.)";
                }
                else if (optionalEvent.claimingAStar)
                {
                    // Claim notices are plain beacon text built from otherRace's proper name, its
                    // government name and the claimed star's name, with no line from
                    // Race.SelectMessage.
                    responseMessage = "Territorial beacon transmission received:  \n \n [" + Level.races[otherRace].properName + " " + Race.Leader.governmentNames[Level.races[otherRace].leader.governmentType] + " claims the " + Level.galaxy.stars[optionalEvent.claimStar].name + " star system]";
                }
                else if (optionalEvent.declareWar)
                {
                    responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.DiplomatBusyWar, true);
                    responseMessage += " \n \n (War has been declared)";
                }
                else if (optionalEvent.surrender)
                {
                    // Surrender sets otherRace's cutOffContact entry for race to 0. That counter
                    // is what HandleInput and Draw test to choose the message-only layout.
                    Level.races[otherRace].cutOffContact[race] = 0;
                    responseMessage = Level.races[otherRace].properName + " " + Race.Leader.governmentNames[Level.races[otherRace].leader.governmentType] + " has surrendered to " + Level.races[race].properName + " " + Race.Leader.governmentNames[Level.races[race].leader.governmentType];
                }
            }
            else
            {


                // With no event, a positive cutOffContact value means the counterpart refuses to
                // talk. The busy message is chosen by war first, then by favour below 40 (angry),
                // and otherwise neutral.
                if (Level.races[otherRace].cutOffContact[race] > 0)
                {
                    if (Level.RacesAtWar(race, otherRace))
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.DiplomatBusyWar, true);
                    }
                    else if (Level.races[otherRace].favour[race] < 40)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.DiplomatBusyAngry, true);
                    }
                    else
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.DiplomatBusyNeutral, true);
                    }
                }
                else
                {
                    // Greeting tone comes from favour bands: below 25 hostile, from 25 up to but
                    // not including 75 neutral, and 75 or more friendly. For example, a favour of
                    // 30 gives GreetingNeutral.
                    if (Level.races[otherRace].favour[race] < 25)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.GreetingHostile, true);
                    }
                    else if (Level.races[otherRace].favour[race] < 75)
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.GreetingNeutral, true);
                    }
                    else
                    {
                        responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.GreetingFriendly, true);
                    }
                }



            }

            // The window is placed so that only 60 percent of its height sits above the screen
            // bottom. With a height of 300, Y is the screen height minus 180, and the remaining
            // 120 pixels hang below the screen edge.
            Rectangle newRect = new Rectangle(0, (int)(GameOptions.screenHeight - (botWindowHeight * 0.6f)), startY, botWindowHeight);

            // The live, final and original bounds are all set to the same rectangle so that
            // base-class animation does not start from a stale position.
            bounds = newRect;
            finalBounds = newRect;
            originalBounds = newRect;

            activated = true;

            background.bounds = newRect;
            background.finalBounds = newRect;
            background.originalBounds = newRect;

            background.bounds = newRect;
            background.finalBounds = newRect;
            background.originalBounds = newRect;

            background.activated = true;
            background.visible = true;

            background.activated = true;
            background.visible = true;

            eliminate = 2f;

            activated = true;
        }

        /// <summary>
        /// Handles one frame of mouse input. It first marks menu interaction, then either waits for
        /// a closing click in the message-only layout or handles deal editing, accept or reject
        /// clicks and the advisor portraits, and finally passes everything to the base Window. The
        /// only early return is the closing click in the message-only layout, which returns 0.
        /// </summary>
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {

            // Counts eliminate down toward 0 by Shared.animMult / 100 per call. Starting from the
            // 2 that Activate sets, with an animMult of 1 this takes 200 calls.
            if (eliminate > 0f)
            {
                eliminate -= Shared.animMult / 100f;

                if (eliminate <= 0f)
                {
                    eliminate = 0f;
                }
            }

            // Any button press inside the strip's bounds sets Shared.interactedWithMenu for this
            // frame.
            if (bounds.Contains(x, y))
            {
                if ((click || leftmousedown) || (rightclick || rightmousedown))
                {
                    Shared.interactedWithMenu = true;
                }
            }

            eliminate = 0.1f;

            //Contacted but no deals to be made
            if (Level.races[otherRace].cutOffContact[race] > 0 || firstContact || (DiplomacyScreen.instance != null && DiplomacyScreen.instance.devent != null &&
                (DiplomacyScreen.instance.devent.spyCaught || DiplomacyScreen.instance.devent.claimViolated || DiplomacyScreen.instance.devent.claimingAStar)))
            {
                // Clicks are ignored until the screen's TransitionAlpha is above 250, so a click
                // made while the screen is still fading in does not close it at once.
                if (DiplomacyScreen.instance.TransitionAlpha > 250)
                {
                    if (click)
                    {
                        DiplomacyScreen.instance.Close();
                        return 0;
                    }
                }
            }
            else
            {
                // Deal handling runs only while both the friendly and the enemy option windows are
                // activated.
                if (DiplomacyScreen.instance.friendlyOptions.activated && DiplomacyScreen.instance.enemyOptions.activated)
                {
                    // Rebuilding the deal here discards any counter-offer the AI placed in it.
                    // That is why an active counter-offer is ended and counted as a rejected one,
                    // which brings ProposeDeal closer to its limit of two.
                    if (offerChanged)
                    {
                        RecalculateDeal();
                        offerChanged = false;

                        if (DiplomacyScreen.instance.aiCounterOfferInEffect == true)
                        {
                            DiplomacyScreen.instance.aiCounterOfferInEffect = false;
                            DiplomacyScreen.instance.rejectedCounterOffers += 1;
                        }
                    }

                    if (click)
                    {
                        // The reject button works only while an AI counter-offer is in effect. The
                        // button's grayedOut state is set in Draw, so this click test depends on
                        // the most recent frame having been drawn.
                        if (rejectDealButton.Contains(x, y) && !rejectDealButton.grayedOut && DiplomacyScreen.instance.aiCounterOfferInEffect == true)
                        {
                            DiplomacyScreen.instance.deal.RejectDeal();

                            // Whichever side of the deal is not Level.myRace is treated as the AI.
                            // The offerer and offeree are swapped when the player's race turns out
                            // to be the initiator.
                            int raceAIOfferer = DiplomacyScreen.instance.deal.raceOfInitiator;
                            int raceAIOfferee = DiplomacyScreen.instance.deal.raceOfReceiver;

                            if (raceAIOfferer == Level.myRace)
                            {
                                raceAIOfferer = DiplomacyScreen.instance.deal.raceOfReceiver;
                                raceAIOfferee = DiplomacyScreen.instance.deal.raceOfInitiator;
                            }

                            DiplomacyScreen.instance.ResetOffer();

                            DiplomacyScreen.instance.aiCounterOfferInEffect = false;

                            // A rejection line is written only when contact is not cut off. The
                            // tone uses the AI's favour toward the other race: below 25 hostile,
                            // below 75 neutral, otherwise positive. For example, a favour of 60
                            // selects TheirDealIsRejectedNeutral.
                            if (Level.races[otherRace].cutOffContact[race] == 0)
                            {
                                if (Level.races[raceAIOfferer].favour[raceAIOfferee] < 25)
                                {
                                    responseMessage = Race.SelectMessage(raceAIOfferer, raceAIOfferee, Race.MessageType.TheirDealIsRejectedHostile, true);
                                }
                                else if (Level.races[raceAIOfferer].favour[raceAIOfferee] < 75)
                                {
                                    responseMessage = Race.SelectMessage(raceAIOfferer, raceAIOfferee, Race.MessageType.TheirDealIsRejectedNeutral, true);
                                }
                                else
                                {
                                    responseMessage = Race.SelectMessage(raceAIOfferer, raceAIOfferee, Race.MessageType.TheirDealIsRejectedPositive, true);
                                }
                            }
                        }
                        else if (proposeDealButton.Contains(x, y) && !proposeDealButton.grayedOut)
                        {
                            ProposeDeal();  
                        }
                    }



                    // The popup receives input every pass before the click test below, so its own
                    // OK button is handled before a click on a portrait toggles it.
                    DialogResult dialogResult = advisorPopup.HandleInput();  

                    // advisorOver comes from the previous Draw. A click on a portrait closes the
                    // popup if it is open, and otherwise opens the report for that portrait; 1 is
                    // military, 2 diplomatic and 3 science.
                    if (click && advisorOver > 0)
                    {
                        if (advisorPopup.isActive == true)
                        {
                            advisorPopup.Close();
                        }
                        else
                        {
                            if (advisorOver == 1)
                            {
                                OpenAdvisorReportMilitary();
                            }
                            else if (advisorOver == 2)
                            {
                                OpenAdvisorReportDiplomatic();
                            }

                            else if (advisorOver == 3)
                            {
                                OpenAdvisorReportScience();
                            }
                        }

                  }
                }
            }


            // The exit button closes the screen in every layout, and control still falls through
            // to the base input handler afterwards.
            if (exitButton.Contains(x, y) & click)
            {
                DiplomacyScreen.instance.Close();
            }

            // The base handler gets every argument except scrolldif, and its result becomes this
            // method's return value.
            return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);

        }

        /// <summary>
        /// Builds the military popup. It compares otherRace and race on fleet strength, number of
        /// planets controlled and average planet defence, all taken from GalaxyAI's per-race
        /// tables, and then adds one sentence describing otherRace's current AI goal.
        /// </summary>
        private void OpenAdvisorReportMilitary()
        {
            advisorPopup.Reset();
            advisorPopup.AddButtons("", "OK");
            advisorPopup.AddImage(Race.raceImages[Level.races[race].name].soldier, 0.25f, false, new Vector2(0.01f, 0.01f));

            advisorPopup.AddTitle("Military Advisor's Report:", 16, true);

            PlanetAI.PlanetAIPersonality profile = Level.races[otherRace].leader.personality;

            string updates = "";

            updates += "Their Military: \n ";
            updates += "Fleet Strength: " + GalaxyAI.militaryFleetStrengthScore[otherRace] + " \n ";
            updates += "Planets Controlled: " + GalaxyAI.planetsControlled[otherRace].Count + " \n ";
            updates += "Planet Defense Rating: " + GalaxyAI.militaryAveragePlanetScore[otherRace] + " \n ";

            updates += " \n ";


            updates += "Our Military: \n ";
            updates += "Fleet Strength: " + GalaxyAI.militaryFleetStrengthScore[race] + " \n ";
            updates += "Planets Controlled: " + GalaxyAI.planetsControlled[race].Count + " \n ";
            updates += "Planet Defense Rating: " + GalaxyAI.militaryAveragePlanetScore[race] + " \n ";
            updates += " \n ";


            // The goal checks are independent if statements. A goal value not listed here adds no
            // sentence, and the report ends after the two stat blocks.
            if (Level.races[otherRace].galaxyAI.goal == GalaxyAI.AIGoal.Conquer)
            {
                updates += Level.races[otherRace].properName + " appear to be aggressive and may be planning the conquest of enemy worlds.";
            }
            if (Level.races[otherRace].galaxyAI.goal == GalaxyAI.AIGoal.Consolidate)
            {
                updates += Level.races[otherRace].properName + " appear to be consolidating their power in their existing territories.";
            }
            if (Level.races[otherRace].galaxyAI.goal == GalaxyAI.AIGoal.Defend)
            {
                updates += Level.races[otherRace].properName + " appear to be building up defences in anticipation of hostile invasion.";
            }
            if (Level.races[otherRace].galaxyAI.goal == GalaxyAI.AIGoal.Diplomacy)
            {
                updates += Level.races[otherRace].properName + " appear to be focusing on making diplomatic ties with other races.";
            }
            if (Level.races[otherRace].galaxyAI.goal == GalaxyAI.AIGoal.Expand)
            {
                updates += Level.races[otherRace].properName + " appear to be in a period of rapid exploration and expansion.";
            }

            advisorPopup.AddText(updates, 11f, true, 0.2f, 0.8f);

            advisorPopup.Open();
        }

        /// <summary>
        /// Builds the diplomatic popup, which explains otherRace's favour toward race as a list of
        /// signed contributions. Level.CalculateMemoryScores fills the memory lists and the totals,
        /// then positive items are listed first and negative items after them.
        /// </summary>
        private void OpenAdvisorReportDiplomatic()
        {
            advisorPopup.Reset();
            advisorPopup.AddButtons("", "OK");
            advisorPopup.AddImage(Race.raceImages[Level.races[race].name].diplomat, 0.25f, false, new Vector2(0.01f, 0.01f));

            advisorPopup.AddTitle("Diplomatic Advisor's Report:", 16, true);

            PlanetAI.PlanetAIPersonality profile = Level.races[otherRace].leader.personality;

            string updates = "";



            List<Diplomacy.MemoryEvent> galaxyMemory = new List<Diplomacy.MemoryEvent>();
            List<Diplomacy.MemoryEvent> historyMemory = new List<Diplomacy.MemoryEvent>();

            int unfairDealTotal;
            int fairDealTotal;
            int generousGiftTotal;
            int extortionTotal;
            int ambassadorEffect;
            int commanderEffect;
            int commanderPenalty;
            int treatyCount;
            int allianceCount;
            int treatyBrokenTotal;
            int spyCaughtTotal;
            int mistreatmentCount;
            int conquestCount;
            int councilCount;
            int surpriseAttackTotal;
            int recentCares;
            bool atWar;
            int offerRejectedTotal;
            int conspiracyCount;
            int violatedClaimTotal;

            // Both lists start empty and are filled by this call, with otherRace passed before
            // race; only galaxyMemory is read afterwards, by the two loops below.
            Level.CalculateMemoryScores(galaxyMemory, historyMemory, otherRace, race, out unfairDealTotal, out fairDealTotal, out generousGiftTotal, out extortionTotal, out ambassadorEffect, out commanderEffect, out commanderPenalty, out treatyCount, out allianceCount, out treatyBrokenTotal, out spyCaughtTotal, out mistreatmentCount, out conquestCount, out councilCount, out surpriseAttackTotal, out recentCares, out atWar, out offerRejectedTotal, out conspiracyCount, out violatedClaimTotal);

            // The favour value is truncated to a whole number for display; for example, 67.9 is
            // shown as 67%.
            updates += "Diplomatic Rating: " + (int)Level.races[otherRace].favour[race] + "% \n \n ";
            // This base line is fixed text and is printed regardless of the totals.
            updates += "+50 Base Rating \n ";

            if (fairDealTotal > 0)
                updates += "+" + fairDealTotal + " Fair Deals \n ";

            if (generousGiftTotal > 0)
                updates += "+" + generousGiftTotal + " Generous Gifts \n ";

            if (treatyCount > 0)
                updates += "+" + treatyCount + " Current Treaties \n ";

            if (allianceCount > 0)
                updates += "+" + allianceCount + " Military Alliance \n ";

            // First pass over the memory events: only events with positive strength and of the
            // first contact, 100-turn alliance or unknown types are listed, each with its
            // strength. Events of other types, or with zero strength, are never shown.
            for (int i = 0; i < galaxyMemory.Count; i++)
            {
                if (galaxyMemory[i].eventEffectStrength > 0)
                {
                    if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.FirstContact)
                    {
                        updates += "+" + galaxyMemory[i].eventEffectStrength + " First Contact \n ";
                    }

                    if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.AllianceReached100Turns)
                    {
                        updates += "+" + galaxyMemory[i].eventEffectStrength + " Historic Alliance \n ";
                    }

                   if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.Unknown)
                    {
                        updates += "+" + galaxyMemory[i].eventEffectStrength + " Unknown \n ";
                    }
                }   
            }


            // The race's own diplomacy stat is listed as a bonus when positive; the matching
            // penalty line further down handles negative values.
            if (Level.races[race].diplomacy > 0)
                updates += "+" + Level.races[race].diplomacy + " Race Bonus \n ";

            if (ambassadorEffect > 0)
                updates += "+" + ambassadorEffect + " Ambassador Bonus \n ";

            if (commanderEffect > 0)
                updates += "+" + commanderEffect + " Commander Bonus \n ";

            if (conspiracyCount > 0)
                updates += "+" + conspiracyCount + " Peace Mediator \n ";

            // Negative totals already carry their minus sign, so these lines add a leading space
            // instead of a plus sign; a total of -12 prints as " -12 Unfair Deals".
            if (unfairDealTotal < 0)
                updates += " " + unfairDealTotal + " Unfair Deals \n ";
             if (offerRejectedTotal < 0)
                 updates += " " + offerRejectedTotal + " Rejected Proposals \n ";

            if (extortionTotal < 0)

                updates += " " + extortionTotal + " Extortion \n ";
            if (treatyBrokenTotal < 0)
                updates += " " + treatyBrokenTotal + " Broken Treaties \n ";

            if (surpriseAttackTotal < 0)
                updates += " " + surpriseAttackTotal + " Surprise Attacks \n ";

            // War always prints a fixed -50 line, whatever the other totals are.
            if (atWar)
            {
                updates += "  -50 Currently At War \n ";
            }


            // Second pass: events with negative strength of the first contact, 100-turn war,
            // 200-turn war or unknown types. Their values are printed with the sign that comes
            // from the number itself.
            for (int i = 0; i < galaxyMemory.Count; i++)
            {
                if (galaxyMemory[i].eventEffectStrength < 0)
                {
                    if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.FirstContact)
                    {
                        updates += "" + galaxyMemory[i].eventEffectStrength + " First Contact \n ";
                    }

                    if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.WarReached100Turns)
                    {
                        updates += "" + galaxyMemory[i].eventEffectStrength + " Historic War \n ";
                    }

                    if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.WarReached200Turns)
                    {
                        updates += "" + galaxyMemory[i].eventEffectStrength + " Ancient War \n ";
                    }
                    if (galaxyMemory[i].typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.Unknown)
                    {
                        updates += "" + galaxyMemory[i].eventEffectStrength + " Unknown \n ";
                    }
                }
            }

            if (Level.races[race].diplomacy < 0)
                updates += " " + Level.races[race].diplomacy + " Race Penalty \n ";

            if (ambassadorEffect < 0)
                updates += " " + ambassadorEffect + " Ambassador Penalty \n ";

            if (commanderPenalty < 0)
                updates += " " + commanderPenalty + " Commander Penalty \n ";

            if (recentCares < 0)
                updates += " " + recentCares + " Recent Threats \n ";

            if (violatedClaimTotal < 0)
                updates += " " + violatedClaimTotal + " Violated Star Claims \n ";

            if (spyCaughtTotal < 0)
                updates += " " + spyCaughtTotal + " Caught Spies \n ";

            if (mistreatmentCount < 0)
                updates += " " + mistreatmentCount + " Mistreating Citizens \n ";

            if (conquestCount < 0)
                updates += " " + conquestCount + " Biological Warfare \n ";

            if (councilCount < 0)
                updates += " " + councilCount + " Defying Council Bans \n ";



            updates += " \n ";

            advisorPopup.AddText(updates, 11f, true, 0.2f, 0.8f);

            advisorPopup.Open();
        }

        /// <summary>
        /// Builds the science popup, the only report that judges the current deal. It covers three
        /// cases: nothing but threats offered with nothing demanded, which gives an introduction; a
        /// pure gift; and everything else, which combines a fairness judgement with the simulated
        /// chance of acceptance and advice about threats.
        /// </summary>
        private void OpenAdvisorReportScience()
        {
            advisorPopup.Reset();
            advisorPopup.AddButtons("", "OK");
            advisorPopup.AddImage(Race.raceImages[Level.races[race].name].scientist, 0.25f, false, new Vector2(0.01f, 0.01f));

            advisorPopup.AddTitle("Scientific Advisor's Report:", 16, true);


            string logMessage = "";

            // The simulated chance is scaled to a truncated percentage; a result of 0.678 becomes
            // 67.
            float percentChance = DiplomacyScreen.instance.deal.SimulateDealChances(Level.races[otherRace].leader.personality);
            int percentageChance = (int)(percentChance * 100);

            
            
            float raceAmbassadorMax = Level.RaceAmbassadorMax(otherRace, race);
            float selfAmbassadorMax = Level.RaceAmbassadorMax(race, otherRace);



            // Threats are counted inside itemsInOffer, so subtracting threatsinoffer leaves only
            // real items. A deal made only of threats therefore counts as empty here.
            if ((DiplomacyScreen.instance.deal.itemsInOffer - DiplomacyScreen.instance.deal.threatsinoffer == 0) && DiplomacyScreen.instance.deal.itemsInDemands == 0)
            {
                logMessage += "I'm your scientific advisor. Add some items to the diplomatic deal and I'll calculate the chance that " + Level.races[otherRace].properName + " will accept the deal and give my recommendation.";
            }
            else if ((DiplomacyScreen.instance.deal.itemsInOffer - DiplomacyScreen.instance.deal.threatsinoffer > 0) && DiplomacyScreen.instance.deal.itemsInDemands == 0)
            {
                // With a counter-offer in effect, the gift comes from the AI, so the wording is
                // about receiving it. The bands on valueToReceiver are up to 25, up to 75, up to
                // 125, up to 250, and above 250.
                if (DiplomacyScreen.instance.aiCounterOfferInEffect == true)
                {
                    if (DiplomacyScreen.instance.deal.valueToReceiver <= 25)
                    {
                        logMessage += "This gift isn't really of any value to us.";   
                    }
                    else if (DiplomacyScreen.instance.deal.valueToReceiver <= 75)
                    {
                        logMessage += "It's a small gift but we should accept it.";
                    }
                    else if (DiplomacyScreen.instance.deal.valueToReceiver <= 125)
                    {
                        logMessage += "That's a pretty nice gift, we should definitely accept it.";
                    }
                    else if (DiplomacyScreen.instance.deal.valueToReceiver <= 250)
                    {
                        logMessage += "I had no idea that " + Level.races[race].properName + " could be so generous!";
                    }
                    else
                    {
                        logMessage += "Wow, what a gift! Accept it before they change their minds!";
                    }
                }
                else
                {
                    // Otherwise the player is the giver, and the same value bands judge how the
                    // gift will be received; for example, a value of 100 gives the "pretty nice
                    // gift" line.
                    if (DiplomacyScreen.instance.deal.valueToReceiver <= 25)
                    {
                        logMessage += "I don't think they're going to appreciate this gift much.";
                    }
                    else if (DiplomacyScreen.instance.deal.valueToReceiver <= 75)
                    {
                        logMessage += "It's a small gift but hopefully they appreciate it.";
                    }
                    else if (DiplomacyScreen.instance.deal.valueToReceiver <= 125)
                    {
                        logMessage += "That's a pretty nice gift to give " + Level.races[otherRace].properName + ", I'm sure they'll appreciate it.";
                    }
                    else if (DiplomacyScreen.instance.deal.valueToReceiver <= 250)
                    {
                        logMessage += Level.races[otherRace].properName + " will definitely want to get their hands on this, the gift will definitely buy us some goodwill in future negotiations.";
                    }
                    else
                    {
                        logMessage += "Now that's a gift! This is sure to buy us some serious goodwill in future negotiations and establish our reputations as a generous empire.";
                    }
                }
            }
            else
            {
                if (DiplomacyScreen.instance.aiCounterOfferInEffect == true)
                {


                    // Works out whether the AI proposed this deal: if the initiator is not race,
                    // the AI offered it and the viewpoint races are swapped.
                    int raceLooking = race;
                    int raceEvaluating = otherRace;

                    bool theyOfferedIt = false;

                    if (DiplomacyScreen.instance.deal.raceOfInitiator != raceLooking)
                    {
                        raceLooking = otherRace;
                        raceEvaluating = race;

                        theyOfferedIt = true;

                    }

                    // difference is always the value to us minus the value to them. When they
                    // offered, we are the receiver. For example, with valueToReceiver 80 and
                    // valueToInitiator 120 the difference is -40, which falls in the "not in our
                    // favour" band because it is above -50.
                    int difference = DiplomacyScreen.instance.deal.valueToReceiver - DiplomacyScreen.instance.deal.valueToInitiator;
                    if (!theyOfferedIt)
                        difference = DiplomacyScreen.instance.deal.valueToInitiator - DiplomacyScreen.instance.deal.valueToReceiver;

                    bool mentionedThreats = false;

                    // Threat commentary appears only when the AI offered the deal and it contains
                    // coercions. Both cancel-treaty types set the same flag.
                    if (DiplomacyScreen.instance.deal.demandCoercions.Count > 0 && theyOfferedIt)
                    {
                        bool THREATCancelTreaty = false;
                        for (int i = 0; i < DiplomacyScreen.instance.deal.demandCoercions.Count; i++)
                        {
                            if (DiplomacyScreen.instance.deal.demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
                            {
                                THREATCancelTreaty = true;
                            }
                            else if (DiplomacyScreen.instance.deal.demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
                            {
                                THREATCancelTreaty = true;
                            }
                        }

                        bool THREATDeclareWar = false;
                        for (int i = 0; i < DiplomacyScreen.instance.deal.demandCoercions.Count; i++)
                        {
                            if (DiplomacyScreen.instance.deal.demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
                            {
                                THREATDeclareWar = true;
                            }
                        }

                        // Band edges for difference are above 0, exactly 0, above -25, above -50,
                        // above -100, and everything lower.
                        if (THREATCancelTreaty)
                        {
                            mentionedThreats = true;
                            if (difference > 0)
                            {
                                logMessage = "The threat is unexpected, but we could live with this arrangement.";
                            }
                            else if (difference == 0)
                            {
                                logMessage = "The threat is unexpected, but it's worth holding onto that treaty.";
                            }
                            else if (difference > -25)
                            {
                                logMessage = "Even accounting for the threat, this deal is still in their favour. Do we really need this treaty?";
                            }
                            else if (difference > -50)
                            {
                                logMessage = "It isn't worth giving up this much just to hold onto that treaty, is it?";
                            }
                            else if (difference > -100)
                            {
                                logMessage = "They clearly over-estimate how badly we want to hold onto that treaty. I'd advise against accepting.";
                            }
                            else
                            {
                                logMessage = "This threat is an insult, the treaty obviously isn't worth the paper it's written on. You should definitely reject this.";
                            }
                        }

                        // The war check runs after the treaty check and overwrites logMessage, so
                        // a deal holding both kinds of threat shows only the war wording.
                        if (THREATDeclareWar)
                        {
                            mentionedThreats = true;

                            if (difference > 0)
                            {
                                logMessage = "The threat of war is unexpected, but we could definitely live with this arrangement.";
                            }
                            else if (difference == 0)
                            {
                                logMessage = "The threat of war is unexpected, but they may respect us more for accepting.";
                            }
                            else if (difference > -25)
                            {
                                logMessage = "They're using the threat of war but not for asking for too much in return. Accept if you'd rather avoid war.";
                            }
                            else if (difference > -50)
                            {
                                logMessage = "Are we prepared for a war? It may be worth giving up a little here to hold onto the peace.";
                            }
                            else if (difference > -100)
                            {
                                logMessage = "They're clearly ready for war if they're willing to make so brazen a demand. How badly do you need peace?.";
                            }
                            else
                            {
                                logMessage = "This is blatant extortion from a race of bullies. Reject these absurd demands and get ready for war.";
                            }
                        }
                    }

                    // Used when no threat wording was produced, with the same difference bands as
                    // the threat wording.
                    if (!mentionedThreats)
                    {
                        if (difference > 0)
                        {
                            logMessage = "It's a pretty good offer, I would take it.";
                        }
                        else if (difference == 0)
                        {
                            logMessage = "It's a pretty neutral offer, I would take it.";
                        }
                        else if (difference > -25)
                        {
                            logMessage = "It's a fair enough offer, slightly in their favour but we could live with it.";
                        }
                        else if (difference > -50)
                        {
                            logMessage = "This offer is not in our favour. I'd advise against accepting it.";
                        }
                        else if (difference > -100)
                        {
                            logMessage = "This offer is clearly weighted in their favour. I'd advise against accepting it.";
                        }
                        else
                        {
                            logMessage = "This offer is an insult. You should definitely reject it.";
                        }
                    }

                    logMessage += " \n \n ";

                    // Each value line is labelled from the player's side, using whichever deal
                    // side belongs to us.
                    if (!theyOfferedIt)
                    {
                        logMessage += "Value to us: " + DiplomacyScreen.instance.deal.valueToInitiator + " \n ";
                        logMessage += "Value to them: " + DiplomacyScreen.instance.deal.valueToReceiver + " \n ";
                    }
                    else
                    {
                        logMessage += "Value to us: " + DiplomacyScreen.instance.deal.valueToReceiver + " \n ";
                        logMessage += "Value to them: " + DiplomacyScreen.instance.deal.valueToInitiator + " \n ";
                    }


                }
                else
                {

                    // For the player's own proposal, difference is the value to the initiator
                    // minus the value to the receiver; larger numbers mean we gain more.
                    int difference = DiplomacyScreen.instance.deal.valueToInitiator - DiplomacyScreen.instance.deal.valueToReceiver;



                    bool evalGood = false;
                    bool evalBad = false;

                    // A pure demand, with nothing offered, is judged against the counterpart's
                    // favour. With a favour of 40, a difference of 15 is minor because it is at
                    // most 20, 35 is reasonable, 70 is big ("not on friendly terms", since 40 is
                    // below 50), and 90 is outrageous ("They don't like us enough").
                    if (DiplomacyScreen.instance.deal.itemsInOffer <= 0)
                    {
                        if (difference <= Level.races[otherRace].favour[race] / 2f)
                        {
                            logMessage += "It's a minor request,";
                            evalGood = true;
                        }
                        else if (difference <= Level.races[otherRace].favour[race] * 1f)
                        {
                            logMessage += "It's a pretty reasonable demand,";
                            evalGood = true;
                        }
                        else if (difference <= Level.races[otherRace].favour[race] * 2f)
                        {
                            if (Level.races[otherRace].favour[race] < 25)
                            {
                                logMessage += "That's a big demand considering how much they hate us,";
                                evalBad = true;
                            }
                            else if (Level.races[otherRace].favour[race] < 50)
                            {
                                logMessage += "That's a big demand considering we're not on friendly terms,";
                                evalBad = true;
                            }
                            else if (Level.races[otherRace].favour[race] < 75)
                            {
                                logMessage += "That's a big demand to make of a potential ally,";
                                evalBad = true;
                            }
                            else
                            {
                                logMessage += "That's a big demand to spring on a valuable ally,";
                                evalBad = true;
                            }
                        }
                        else
                        {
                            if (Level.races[otherRace].favour[race] < 25)
                            {
                                logMessage += "They hate us so much,";
                            }
                            else if (Level.races[otherRace].favour[race] < 50)
                            {
                                logMessage += "They don't like us enough,";
                            }
                            else if (Level.races[otherRace].favour[race] < 75)
                            {
                                logMessage += "This is an outrageous demand,";
                            }
                            else
                            {
                                logMessage += "This is an outrageous request for any ally to make,";
                            }

                            evalBad = true;
                        }
                    }
                    else
                    {
                        // With items on both sides the bands are fixed: -200, -100, -50 and -25
                        // mark deals tilted toward them, which counts as evalGood because it helps
                        // acceptance; -25 to 25 is even; 50, 100, 200 and above mark deals tilted
                        // toward us, which counts as evalBad.
                        if (difference <= -200)
                        {
                            logMessage += "This deal is very much weighted in their favour,";
                            evalGood = true;
                        }
                        else if (difference <= -100)
                        {
                            logMessage += "This deal is weighted in their favour,";
                            evalGood = true;
                        }
                        else if (difference <= -50)
                        {
                            logMessage += "They'll get a lot more out of this deal than we will,";
                            evalGood = true;
                        }
                        else if (difference <= -25)
                        {
                            logMessage += "They'll get a little more out of this deal than we will,";
                            evalGood = true;
                        }
                        else if (difference <= 25)
                        {
                            logMessage += "It's a very evenly weighted deal,";
                        }
                        else if (difference <= 50)
                        {
                            logMessage += "We'll get a little more out of this deal than they will,";
                            evalBad = true;
                        }
                        else if (difference <= 100)
                        {
                            logMessage += "We'll get a lot more out of this deal than they will,";
                            evalBad = true;
                        }
                        else if (difference <= 200)
                        {
                            logMessage += "This deal is weighted in our favour,";
                            evalBad = true;
                        }
                        else
                        {
                            logMessage += "This deal is very much weighted in our favour,";
                            evalBad = true;
                        }
                    }


                    string logMessage2 = "";
                    bool happyFinish = false;
                    bool sadFinish = false;

                    //This part sets the tone for how good our chance is
                    if (percentageChance == 0)
                    {
                        logMessage2 += " there's no chance they'll accept it.";
                        sadFinish = true;
                    }
                    else if (percentageChance < 25)
                    {
                        logMessage2 += " I doubt they'll accept it.";
                        sadFinish = true;
                    }
                    else if (percentageChance < 40)
                    {
                        logMessage2 += " there's only a nominal chance they'll accept it.";
                        sadFinish = true;
                    }
                    else if (percentageChance < 60)
                    {
                        logMessage2 += " there's about even odds that they'll accept it.";
                    }
                    else if (percentageChance < 75)
                    {
                        logMessage2 += " there's a very good chance they'll accept it.";
                        happyFinish = true;
                    }
                    else if (percentageChance < 95)
                    {
                        logMessage2 += " I'm confident they'll accept it.";
                        happyFinish = true;
                    }
                    else
                    {
                        logMessage2 += " I guarantee they'll accept it.";
                        happyFinish = true;
                    }

                    string tSwitch = "";

                    if (evalBad && happyFinish == true)
                        tSwitch = " but";
                    if (evalGood && sadFinish == true)
                        tSwitch = " but";

                    logMessage += tSwitch + logMessage2;

                    bool demandsWar = false;
                    bool demandsTreaties = false;
                    bool demandsTreaty1 = false;

                    // Records which kinds of threat the player's demands include; more than one
                    // flag can be set.
                    for (int i = 0; i < DiplomacyScreen.instance.deal.demandCoercions.Count; i++)
                    {
                        if (DiplomacyScreen.instance.deal.demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
                        {
                            demandsWar = true;
                        }

                        if (DiplomacyScreen.instance.deal.demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
                        {
                            demandsTreaties = true;
                        }

                        if (DiplomacyScreen.instance.deal.demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
                        {
                            demandsTreaty1 = true;
                        }
                    }

                    if (demandsWar || demandsTreaties || demandsTreaty1)
                    {
                        logMessage += " \n \n ";

                        // Threat advice is grouped by chance: below 50, below 75, below 100, and
                        // exactly 100. Within each group, war advice takes priority over the
                        // treaty that was their idea, which takes priority over an ordinary
                        // treaty. The bluff chance shown is 100 minus the acceptance chance, so
                        // 30% acceptance shows 70%.
                        if (percentageChance < 50)
                        {
                            if (demandsWar)
                            {
                                logMessage += "I advise against using the threat of war in this negotiation, there's a " + (100 - percentageChance) + "% chance that they'll call our bluff and accept the war delcaration.";
                            }
                            else if (demandsTreaty1)
                            {
                                logMessage += "I advise against threatening to cancel that treaty as a negotiating tactic, the treaty was their idea and they'll take severe offence even if they accept.";
                            }
                            else if (demandsTreaties)
                            {
                                logMessage += "I advise against threatening to cancel that treaty with such a weak negotiating position, they may reject the proposal and take offence.";
                            }
                        }
                        else if (percentageChance < 75)
                        {
                            if (demandsWar)
                            {
                                logMessage += "The threat of war is a gamble, I calculate that there's a " + (100 - percentageChance) + "% chance that they'll call our bluff and accept the war declaration.";
                            }
                            else if (demandsTreaty1)
                            {
                                logMessage += "The threat of cancelling their favourite treaty may work, but it's going to cause some long-term diplomatic tensions even if they accept this deal.";
                            }
                            else if (demandsTreaties)
                            {
                                logMessage += "The threat of cancelling that treaty is a calculated risk, just be prepared to lose it if they turn the offer down.";
                            }
                        }
                        else if (percentageChance < 100)
                        {
                            if (demandsWar)
                            {
                                logMessage += "They're obviously afraid of a war with us, there's only a " + (100 - percentageChance) + "% chance that they'll reject the deal and go to war.";
                            }
                            else if (demandsTreaty1)
                            {
                                logMessage += "They obviously value that treaty highly, it was their idea and there's very little chance they'll want to give it up. The threat will cause some long-term diplomatic tensions, just be sure it's worth it!";
                            }
                            else if (demandsTreaties)
                            {
                                logMessage += "They obviously want to hold onto this treaty, there's very little chance they'll reject this offer and lose it.";
                            }
                        }
                        else
                        {
                            if (demandsWar)
                            {
                                logMessage += "Threatening to declare war will really put them in their place, there's absolutely no chance they'll reject this deal and risk a war with us.";
                            }
                            else if (demandsTreaty1)
                            {
                                logMessage += "Threatening to cancel that treaty adds weight to the proposal, they'll definitely accept the deal but the treaty was their idea and they'll still take offence at the threat.";
                            }
                            else if (demandsTreaties)
                            {
                                logMessage += "Threatening to cancel that treaty is a smart move, cause some diplomatic tension for a while to secure what we want now.";
                            }
                        }
                    }




                    // The value lines and the acceptance percentage end the popup text.
                    logMessage += " \n \n ";

                    logMessage += "Value to us: " + DiplomacyScreen.instance.deal.valueToInitiator + " \n ";
                    logMessage += "Value to them: " + DiplomacyScreen.instance.deal.valueToReceiver + " \n ";
                    logMessage += "Chance of acceptance: " + percentageChance + "% \n \n ";

                }
            }



            advisorPopup.AddText(logMessage, 11f, true, 0.2f, 0.8f);

            advisorPopup.Open();
        }

        /// <summary>
        /// Acts on the propose button. It evaluates the shared deal and asks the AI to consider it.
        /// If a counter-offer is in effect, or the AI initiated the deal, the click means the
        /// player accepts and the deal is executed at once. Otherwise acceptance executes it, and
        /// refusal either ends the deal or triggers one counter-offer. Nothing changes while
        /// contact is cut off, although treaty favour is still recalculated at the end.
        /// </summary>
        private void ProposeDeal()
        {
            DiplomacyScreen.instance.deal.EvaluateDeal(true, true);

            bool accepted = DiplomacyScreen.instance.deal.ConsiderOffer(-1);
            // diff is the value to the receiver minus the value to the initiator, so positive
            // values favour the receiver.
            int diff = DiplomacyScreen.instance.deal.valueToReceiver - DiplomacyScreen.instance.deal.valueToInitiator;
            if (Level.races[otherRace].cutOffContact[race] == 0)
            {
                if (DiplomacyScreen.instance.aiCounterOfferInEffect == true || DiplomacyScreen.instance.deal.raceOfInitiator != Level.myRace)
                {
                    // Raises diff to at least 25 before it is passed to ExecuteDeal: a diff of -10
                    // becomes 25, and 40 stays 40.
                    diff = Math.Max(25, diff);

                    bool atWarNow = Level.RacesAtWar(race, otherRace);

                    // Accepting an AI deal records a FairDeal memory on the receiving race toward
                    // the initiator, with 10 for a pure demand and 5 when both sides contain
                    // items; nothing is recorded for a pure gift.
                    if (DiplomacyScreen.instance.deal.itemsInDemands > 0 && DiplomacyScreen.instance.deal.itemsInOffer == 0)
                    {
                        Level.races[DiplomacyScreen.instance.deal.raceOfReceiver].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.FairDeal, 10, DiplomacyScreen.instance.deal.raceOfInitiator, 50);
                    }
                    else if (DiplomacyScreen.instance.deal.itemsInDemands > 0 && DiplomacyScreen.instance.deal.itemsInOffer > 0)
                    {
                        Level.races[DiplomacyScreen.instance.deal.raceOfReceiver].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.FairDeal, 5, DiplomacyScreen.instance.deal.raceOfInitiator, 50);
                    }

                    DiplomacyScreen.instance.deal.ExecuteDeal(diff);

                    responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.WiseDecision, true);

                    DiplomacyScreen.instance.rejectedCounterOffers = 0;
                    DiplomacyScreen.instance.ResetOffer();

                    // If the races were at war before execution and are not at war afterwards, the
                    // screen closes and the method returns before the treaty favour recalculation
                    // at the end.
                    if (atWarNow == true)
                    {
                        bool peacetimeNow = Level.RacesAtWar(race, otherRace);

                        if (peacetimeNow == false)
                        {
                            DiplomacyScreen.instance.Close();
                            return;
                        }
                    }
                }
                else
                {
                    // Tone of acceptance: any coercion gives a begrudging reply; a pure gift worth
                    // more than 100 to the receiver gives a generous-gift reply; otherwise a diff
                    // of 0 or less is begrudging, 25 or more is positive, and anything between is
                    // neutral. For example, a diff of 10 gives AcceptDealNeutralFair.
                    if (accepted)
                    {
                        if (DiplomacyScreen.instance.deal.demandCoercions.Count > 0)
                        {
                            responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.AcceptDealBegrudgingly, true);
                        }
                        else
                        {
                            if (DiplomacyScreen.instance.deal.valueToInitiator == 0 && DiplomacyScreen.instance.deal.valueToReceiver > 100)
                            {
                                responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.AcceptGiftGenerous, true);
                            }
                            else
                            {
                                if (diff <= 0)
                                {
                                    responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.AcceptDealBegrudgingly, true);
                                }
                                else if (diff >= 25)
                                {
                                    responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.AcceptDealPositive, true);
                                }
                                else
                                {
                                    responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.AcceptDealNeutralFair, true);
                                }
                            }
                        }

                        DiplomacyScreen.instance.rejectedCounterOffers = 0;
                        DiplomacyScreen.instance.deal.ExecuteDeal();
                        DiplomacyScreen.instance.ResetOffer();
                    }
                    else
                    {
                        // The AI refuses outright if two counter-offers have already been
                        // rejected, or the deal includes threats.
                        // Otherwise it tries to make a counter-offer.
                        if ((DiplomacyScreen.instance.rejectedCounterOffers >= 2) || DiplomacyScreen.instance.deal.demandCoercions.Count > 0)
                        {
                            if (DiplomacyScreen.instance.deal.demandCoercions.Count > 0)
                            {
                                responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.OffendedByDeal, true);
                            }

                            // Rejection tone compares diff with the counterpart's favour. With a
                            // favour of 50, a diff of -60 offends because it is at or below -50, 0
                            // or more is fair or positive, and -20 is neutral.
                            if (diff <= -Level.races[otherRace].favour[race])
                            {
                                responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.OffendedByDeal, true);
                            }
                            else if (diff >= 0)
                            {
                                responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.RejectDealFairPositive, true);
                            }
                            else
                            {
                                responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.RejectDealNeutral, true);
                            }

                            // The deal is rejected and the offer cleared, so the player starts
                            // again from empty option windows.
                            DiplomacyScreen.instance.deal.RejectDeal();
                            DiplomacyScreen.instance.ResetOffer();
                        }
                        else
                        {
                            if (DiplomacyScreen.instance.rejectedCounterOffers < 2 && DiplomacyScreen.instance.deal.demandCoercions.Count == 0)
                            {
                                // The counter-offer flag takes the result of the search, and the
                                // CounterOfferMade line is set either way. When the search fails,
                                // the deal has been restored and no counter-offer is in effect.
                                DiplomacyScreen.instance.aiCounterOfferInEffect = ExecuteCounterOfferAI(DiplomacyScreen.instance.deal);

                                responseMessage = Race.SelectMessage(otherRace, race, Race.MessageType.CounterOfferMade, true);
                            }
                        }
                    }
                }
            }

            Level.RecalculateTreatyFavour();
        }

        /// <summary>
        /// Tries to turn a deal the AI refused into one it would accept, by changing the shared
        /// deal in place; currentDiff must reach 0 or more. It first adds one of race's strategic
        /// resources, then, only if that step did not run, up to two technologies, and finally
        /// removes demanded items. It returns true as soon as a step balances the deal; otherwise
        /// every field is copied back from the clone and it returns false.
        /// </summary>
        private bool ExecuteCounterOfferAI(Diplomacy.Deal deal)
        {

            // Snapshot taken before any change. The restore block at the end copies its fields
            // back one by one.
            Diplomacy.Deal clone = deal.Clone();

            bool offeredSomething = false;

            int currentDiff = deal.valueToReceiver - deal.valueToInitiator;

            List<Deposit> availableStrategics = new List<Deposit>();

            // Resources that can be added are those in race's trade list that are not already
            // offered and not already shared with otherRace.
            for (int j = 0; j < Level.races[race].strategicResourcesForTrade.Count; j++)
            {
                if (!deal.offerStrategicResources.Contains(Level.races[race].strategicResourcesForTrade[j]))
                {
                    if (!Level.races[race].strategicResourcesForTrade[j].sharedWith.Contains(otherRace))
                    {
                        availableStrategics.Add(Level.races[race].strategicResourcesForTrade[j]);
                    }
                }
            }

            // A resource is added only when the deal is at least 51 short, below -50, and the
            // choice among eligible resources is random. For example, at -80 a resource is added;
            // if that brings the deal only to -10, the search continues.
            if (availableStrategics.Count > 0 && currentDiff < -50)
            {
                deal.offerStrategicResources.Add(availableStrategics[Shared.random.Next(0, availableStrategics.Count)]);

                offeredSomething = true;

                deal.EvaluateDeal(false, false);

                currentDiff = deal.valueToReceiver - deal.valueToInitiator;

                if (currentDiff >= 0)
                {
                    return true;
                }
            }

            // Technologies are tried only if no resource was added, so one counter-offer never
            // adds both kinds of item.
            if (offeredSomething == false)
            {
                List<Technology> availableTechnologies = new List<Technology>();

                // Candidates come from the full technology list of the friendly option window,
                // minus those already in the offer.
                for (int j = 0; j < DiplomacyScreen.instance.friendlyOptions.tradeWindow.technologyListTotal.Count; j++)
                {
                    if (!deal.offerTechnologies.Contains(DiplomacyScreen.instance.friendlyOptions.tradeWindow.technologyListTotal[j]))
                    {
                        availableTechnologies.Add(DiplomacyScreen.instance.friendlyOptions.tradeWindow.technologyListTotal[j]);
                    }
                }

                if (availableTechnologies.Count > 0)
                {
                    Technology tech1 = availableTechnologies[Shared.random.Next(0, availableTechnologies.Count)];
                    deal.offerTechnologies.Add(tech1);
                    // The first pick is removed from the candidates so that the second random pick
                    // cannot be the same technology.
                    availableTechnologies.Remove(tech1);

                    offeredSomething = true;

                    deal.EvaluateDeal(false, false);

                    currentDiff = deal.valueToReceiver - deal.valueToInitiator;

                    if (currentDiff < 0)
                    {
                        if (availableTechnologies.Count > 0)
                        {
                            deal.offerTechnologies.Add(availableTechnologies[Shared.random.Next(0, availableTechnologies.Count)]);
                            deal.EvaluateDeal(false, false);

                            currentDiff = deal.valueToReceiver - deal.valueToInitiator;
                            if (currentDiff >= 0)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            bool removedSomething = false;
            // Demands are trimmed only when more than one item is demanded. This step runs even
            // after items were added above without balancing the deal, so the additions and
            // removals add up.
            if (deal.itemsInDemands > 1)
            {
                if (deal.demandStrategicResources.Count > 0)
                {
                    deal.demandStrategicResources.Remove(deal.demandStrategicResources[Shared.random.Next(0, deal.demandStrategicResources.Count)]);

                    removedSomething = true;

                    deal.EvaluateDeal(false, false);

                    currentDiff = deal.valueToReceiver - deal.valueToInitiator;

                    // Success here needs a balanced value and at least one item left on each side,
                    // so the counter-offer never turns into a one-sided deal.
                    if (currentDiff >= 0 && deal.itemsInDemands > 0 && deal.itemsInOffer > 0)
                    {
                        return true;
                    }
                }



                // Technologies are removed only if no strategic resource was removed. At most two
                // are removed, and the second only when the first removal still leaves the deal
                // negative.
                if (removedSomething == false)
                {
                    if (deal.demandTechnologies.Count > 0)
                    {
                        deal.demandTechnologies.Remove(deal.demandTechnologies[Shared.random.Next(0, deal.demandTechnologies.Count)]);

                        removedSomething = true;

                        deal.EvaluateDeal(false, false);
                        currentDiff = deal.valueToReceiver - deal.valueToInitiator;
                        if (currentDiff < 0)
                        {
                            if (deal.demandTechnologies.Count > 0)
                            {
                                deal.demandTechnologies.Remove(deal.demandTechnologies[Shared.random.Next(0, deal.demandTechnologies.Count)]);

                                deal.EvaluateDeal(false, false);
                                currentDiff = deal.valueToReceiver - deal.valueToInitiator;
                            }
                        }

                        if (currentDiff >= 0 && deal.itemsInDemands > 0 && deal.itemsInOffer > 0)
                        {
                        return true;
                        }
                    }
                }
            }

            // Failure path: every deal field is assigned back from the clone, including the item
            // counts and both values, so the caller sees the deal exactly as the clone held it.
            deal.demandCoercions = clone.demandCoercions;
            deal.demandShips = clone.demandShips;
            deal.demandSpaceMoney = clone.demandSpaceMoney;
            deal.demandStars = clone.demandStars;
            deal.demandStrategicResources = clone.demandStrategicResources;
            deal.demandTechnologies = clone.demandTechnologies;
            deal.itemsInDemands = clone.itemsInDemands;
            deal.itemsInOffer = clone.itemsInOffer;
            deal.offerShips = clone.offerShips;
            deal.offerSpaceMoney = clone.offerSpaceMoney;
            deal.offerStars = clone.offerStars;
            deal.offerStrategicResources = clone.offerStrategicResources;
            deal.offerTechnologies = clone.offerTechnologies;
            deal.offerTreaties = clone.offerTreaties;
            deal.raceOfInitiator = clone.raceOfInitiator;
            deal.raceOfReceiver = clone.raceOfReceiver;
            deal.threatsinoffer = clone.threatsinoffer;
            deal.valueToInitiator = clone.valueToInitiator;
            deal.valueToReceiver = clone.valueToReceiver;

            return false;
        }

        /// <summary>
        /// Rebuilds the shared deal from the current option windows, with race as the first
        /// constructor argument and otherRace as the second. The offer side comes from
        /// friendlyOptions and the demand side from enemyOptions; stars and ships always start as
        /// empty lists, and coercions come from the enemy coercion window. Evaluating at the end
        /// fills in the values that Draw and the advisors read.
        /// </summary>
        private void RecalculateDeal()
        {
            DiplomacyScreen.instance.deal = new Diplomacy.Deal(race, otherRace);

            DiplomacyScreen.instance.deal.offerSpaceMoney = DiplomacyScreen.instance.friendlyOptions.tradeWindow.spaceMoneyOffered;
            DiplomacyScreen.instance.deal.offerTechnologies = DiplomacyScreen.instance.friendlyOptions.tradeWindow.technologiesInOffer;
            DiplomacyScreen.instance.deal.offerStars = new List<Star>();
            DiplomacyScreen.instance.deal.offerShips = new List<Ship>();
            DiplomacyScreen.instance.deal.offerTreaties = DiplomacyScreen.instance.friendlyOptions.treatiesWindow.offeredTreaties;
            DiplomacyScreen.instance.deal.offerStrategicResources = DiplomacyScreen.instance.friendlyOptions.tradeWindow.strategicResourcesInOffer;

            DiplomacyScreen.instance.deal.demandSpaceMoney = DiplomacyScreen.instance.enemyOptions.tradeWindow.spaceMoneyOffered;
            DiplomacyScreen.instance.deal.demandTechnologies = DiplomacyScreen.instance.enemyOptions.tradeWindow.technologiesInOffer;
            DiplomacyScreen.instance.deal.demandStars = new List<Star>();
            DiplomacyScreen.instance.deal.demandShips = new List<Ship>();
            DiplomacyScreen.instance.deal.demandCoercions = DiplomacyScreen.instance.enemyOptions.coercionWindow.offeredThreats;
            DiplomacyScreen.instance.deal.demandStrategicResources = DiplomacyScreen.instance.enemyOptions.tradeWindow.strategicResourcesInOffer;

            DiplomacyScreen.instance.deal.EvaluateDeal(true, true);
        }

        public override void Animate()
        {
            

            base.Animate();
        }

        /// <summary>
        /// Draws the strip. With justStencillableParts set, only the base window and the advisor
        /// popup are drawn. Otherwise it draws either the message-only box or the full deal layout:
        /// headings, item lists, button states and labels, favour bar, message box, exit button and
        /// the three portraits. During this pass it also sets advisorOver for HandleInput.
        /// </summary>
        public void Draw(Color white, Color uiColour, bool justStencillableParts)
        {
            if (justStencillableParts == true)
            {
                base.Draw(white, uiColour);

                advisorPopup.Draw();
            }
            else
            {
            // transition is set to 1 here, so the alpha multiplier is always 1 and every derived
            // colour keeps the alpha of its source colour.
            transition = 1f;

            float transAlpha = transition;

            Color color = new Color(white.ToVector4() * new Vector4(1f, 1f, 1f, transAlpha));
            Color color2 = new Color(white.ToVector4() * new Vector4(1f, 0.5f, 0.5f, transAlpha));
            Color color3 = new Color(uiColour.ToVector4() * new Vector4(1f, 1f, 1f, transAlpha));

            float border = 5f * Shared.uiScale;


            if (activated)
            {

                base.Draw(color, color3);

                // Re-pins the mask to the bottom of finalBounds on every frame, so the mask
                // follows the window as the base class animates it.
                modulePanelMask.bounds = new Rectangle(finalBounds.X, finalBounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
                modulePanelMask.bounds.Width = GameOptions.screenWidth;

                // Width unit for layout: 200 pixels at uiScale 1. The message boxes are multiples
                // of this width and this height.
                int optionWindowWidth = (int)(200f * Shared.uiScale);
                int optionWindowHeight = (int)(150f * Shared.uiScale);

                DiplomacyScreenOptionsWindow friendlyWindow = DiplomacyScreen.instance.friendlyOptions;
                DiplomacyScreenOptionsWindow hostileWindow = DiplomacyScreen.instance.enemyOptions;


                if (Level.races[otherRace].cutOffContact[race] > 0 || firstContact || (DiplomacyScreen.instance != null && DiplomacyScreen.instance.devent != null &&
                (DiplomacyScreen.instance.devent.spyCaught || DiplomacyScreen.instance.devent.claimViolated || DiplomacyScreen.instance.devent.claimingAStar)))
                {
                    // The message-only box is four units wide and centred: at uiScale 1 on a
                    // 1920-pixel screen it starts at x = 560, is 800 by 300, and its top is 75
                    // pixels below the window's top.
                    Rectangle postBox = new Rectangle(GameOptions.screenWidth / 2 - optionWindowWidth * 2, bounds.Y + optionWindowHeight / 2, optionWindowWidth * 4, optionWindowHeight * 2);

                    Shared.DrawTextInBox(16, responseMessage, postBox, Color.White, Shared.CentreAxis.xAxis);
                }
                else if (friendlyWindow.activated && hostileWindow.activated)
                {
                    if (DiplomacyScreen.instance.deal != null)
                    {
                        // The headings follow the initiator. When race initiated, the friendly
                        // side is what we offer and the enemy side is what we request; otherwise
                        // they read as the AI's request and offer.
                        if (DiplomacyScreen.instance.deal.raceOfInitiator == race)
                        {
                            Shared.DrawText(16, true, "You are Offering:", new Vector2(friendlyWindow.bounds.Center.X + border * 10f, modulePanelMask.bounds.Y + border * 2f), Color.White, Shared.CentreAxis.xAxis);
                        }
                        else
                        {
                            Shared.DrawText(16, true, "They are Requesting:", new Vector2(friendlyWindow.bounds.Center.X + border * 10f, modulePanelMask.bounds.Y + border * 2f), Color.White, Shared.CentreAxis.xAxis);
                        }

                        DrawSelectedOptions(friendlyWindow);

                        if (DiplomacyScreen.instance.deal.raceOfInitiator == race)
                        {
                            Shared.DrawText(16, true, "You are Requesting:", new Vector2(DiplomacyScreen.instance.enemyOptions.bounds.Center.X - border * 20f, modulePanelMask.bounds.Y + border * 2f), Color.White, Shared.CentreAxis.xAxis);
                        }
                        else
                        {
                            Shared.DrawText(16, true, "They are Offering:", new Vector2(DiplomacyScreen.instance.enemyOptions.bounds.Center.X - border * 20f, modulePanelMask.bounds.Y + border * 2f), Color.White, Shared.CentreAxis.xAxis);
                        }

                        DrawSelectedOptions(hostileWindow);
                    }

                    // A null deal greys out both buttons.
                    if (DiplomacyScreen.instance.deal == null || (DiplomacyScreen.instance.deal.valueToInitiator == 0 && DiplomacyScreen.instance.deal.valueToReceiver == 0))
                    {
                        proposeDealButton.grayedOut = true;
                        rejectDealButton.grayedOut = true;
                    }
                    else
                    {
                        proposeDealButton.grayedOut = false;
                        rejectDealButton.grayedOut = false;
                    }

                    // The button label depends on which side gains: value only to the receiver
                    // reads as a gift, or as a threat when nothing but threats is offered; value
                    // only to the initiator reads as demands; anything else reads as a proposal.
                    if (DiplomacyScreen.instance.deal != null && DiplomacyScreen.instance.deal.valueToReceiver > 0 && DiplomacyScreen.instance.deal.valueToInitiator == 0)
                    {
                        if ((DiplomacyScreen.instance.deal.itemsInOffer - DiplomacyScreen.instance.deal.threatsinoffer) <= 0)
                        {
                            proposeDealButton.text = "Issue Threat";
                        }
                        else
                        {
                            proposeDealButton.text = "Offer Gift";
                        }
                    }
                    else if (DiplomacyScreen.instance.deal != null && DiplomacyScreen.instance.deal.valueToReceiver == 0 && DiplomacyScreen.instance.deal.valueToInitiator > 0)
                    {
                        proposeDealButton.text = "Issue Demands";
                    }
                    else
                    {
                        proposeDealButton.text = "Propose Deal";
                    }

                    // During a counter-offer the label switches to accepting. "Accept Demand" is
                    // checked last, so it wins when the offer holds nothing beyond the coercion
                    // count, even if there are no demands.
                    if (DiplomacyScreen.instance.aiCounterOfferInEffect == true)
                    {
                        proposeDealButton.text = "Accept Offer";
                        proposeDealButton.grayedOut = false;

                        if (DiplomacyScreen.instance.deal.itemsInDemands == 0)
                        {
                            proposeDealButton.text = "Accept Gift";
                        }
                        if ((DiplomacyScreen.instance.deal.itemsInOffer - DiplomacyScreen.instance.deal.demandCoercions.Count) == 0)
                        {
                            proposeDealButton.text = "Accept Demand";
                        }

                    }

                    favourBar.Move(GameOptions.screenWidth / 2, (int)(modulePanelMask.bounds.Y + (proposeDealButton.bounds.Height / 2) + border));
                    favourBar.Centre();
                    favourBar.Draw(0);

                    // Notch position is proportional to favour: with a favour of 60, a 200-pixel
                    // bar and a 20-pixel notch, the free space is 180 and the notch sits 108
                    // pixels from the bar's left edge.
                    float modularFav = Level.races[otherRace].favour[race] / 100f;

                    float spaceLeftOver = favourBar.bounds.Width - favourBarNotch.bounds.Width;

                    favourBarNotch.Move((int)(favourBar.bounds.X + (spaceLeftOver * modularFav)), favourBar.bounds.Y);
                    favourBarNotch.AddText(10, true, (int)Level.races[otherRace].favour[race] + "%", Color.Transparent,  Color.White);
                    favourBarNotch.Draw(0);

                    // Exit is unavailable while the AI's counter-offer waits for an answer, and
                    // reject is available only then.
                    exitButton.grayedOut = DiplomacyScreen.instance.aiCounterOfferInEffect;
                    rejectDealButton.grayedOut = !(DiplomacyScreen.instance.aiCounterOfferInEffect);

                    int rejectOffset = 0;

                    // In the counter-offer layout the buttons shift right by one portrait width,
                    // because rejectOffset is that width negated, and reject sits just to the
                    // right of propose. Its label is the propose label with "Accept" replaced by
                    // "Reject".
                    if (DiplomacyScreen.instance.aiCounterOfferInEffect == true)
                    {
                        rejectOffset = -Race.raceImages[Level.races[race].name].smallhexSoldier.bounds.Width;

                        proposeDealButton.AddText(14, false, proposeDealButton.text, white, white);
                        proposeDealButton.Move((int)(favourBar.bounds.Right - (proposeDealButton.bounds.Width * 2) - rejectOffset - border * 2f), (int)(favourBar.bounds.Bottom + border * 2.5f));
                        proposeDealButton.Draw(transition, 0);

                        rejectDealButton.text = proposeDealButton.text.Replace("Accept", "Reject");
                        rejectDealButton.Move((int)(proposeDealButton.bounds.Right + border), proposeDealButton.bounds.Y);
                        rejectDealButton.Draw(transition, 0);
                        rejectDealButton.grayedOut = false;
                    }
                    else  
                    {
                        proposeDealButton.AddText(14, false, proposeDealButton.text, white, white);
                        proposeDealButton.Move(favourBar.bounds.Right - (proposeDealButton.bounds.Width * 1), (int)(favourBar.bounds.Bottom + border * 2.5f));

                        proposeDealButton.Draw(transAlpha, 0);

                    }           

                    // The message box is three units wide and centred. It starts four borders
                    // below the propose button and ends eight borders above the screen bottom;
                    // with a border of 5 that leaves 40 pixels.
                    Rectangle textBoxRect = new Rectangle((int)(GameOptions.screenWidth / 2 - optionWindowWidth * 1.5f), (int)(proposeDealButton.bounds.Bottom + (border * 4)), optionWindowWidth * 3, (int)(GameOptions.screenHeight - proposeDealButton.bounds.Bottom - (border * 12f)));
                    textBox.bounds = textBoxRect;

                    Shared.DrawTextInBox(16, responseMessage, textBoxRect, Color.White, Shared.CentreAxis.bothAxes);

                    exitButton.Move(textBox.bounds.Center.X - exitButton.bounds.Width / 2, (int)(GameOptions.screenHeight - exitButton.bounds.Height - border));
                    exitButton.Draw(0);

                    // Cleared before the portraits are hit-tested, so a frame in which the mouse
                    // is over none of them reports 0.
                    advisorOver = 0;

                    // Portraits are laid out right to left from a point two portrait widths past
                    // the bar's left edge, plus rejectOffset: the soldier first, then the diplomat
                    // and the scientist, each one portrait width further left. All three share the
                    // vertical centre of the propose button.
                    int advisorPosX = rejectOffset + (favourBar.bounds.Left + (Race.raceImages[Level.races[race].name].smallhexSoldier.bounds.Width * 2));
                    int halfHex = Race.raceImages[Level.races[race].name].smallhexSoldier.bounds.Height / 2;

                    Race.raceImages[Level.races[race].name].smallhexSoldier.Move(advisorPosX, proposeDealButton.bounds.Center.Y - halfHex);
                    advisorPosX -= Race.raceImages[Level.races[race].name].smallhexSoldier.bounds.Width;
                    // Hovering over a portrait sets advisorOver to that portrait's number, which
                    // HandleInput maps to the report to open.
                    if (Race.raceImages[Level.races[race].name].smallhexSoldier.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        advisorOver = 1;
                        Race.raceImages[Level.races[race].name].smallhexSoldier.Draw(0);
                    }
                    Race.raceImages[Level.races[race].name].smallhexSoldier.Draw(0);

                    Race.raceImages[Level.races[race].name].smallhexDiplomat.Move(advisorPosX, proposeDealButton.bounds.Center.Y - halfHex);
                    advisorPosX -= Race.raceImages[Level.races[race].name].smallhexDiplomat.bounds.Width;
                    if (Race.raceImages[Level.races[race].name].smallhexDiplomat.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        advisorOver = 2;
                        Race.raceImages[Level.races[race].name].smallhexDiplomat.Draw(0);
                    }
                    Race.raceImages[Level.races[race].name].smallhexDiplomat.Draw(0);

                    Race.raceImages[Level.races[race].name].smallhexScientist.Move(advisorPosX, proposeDealButton.bounds.Center.Y - halfHex);
                    advisorPosX -= Race.raceImages[Level.races[race].name].smallhexScientist.bounds.Width;
                    if (Race.raceImages[Level.races[race].name].smallhexScientist.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        advisorOver = 3;
                        Race.raceImages[Level.races[race].name].smallhexScientist.Draw(0);
                    }
                    Race.raceImages[Level.races[race].name].smallhexScientist.Draw(0);

                    // The popup is drawn last in the deal layout, so it appears above the
                    // portraits and buttons.
                    advisorPopup.Draw();
                }

            }
            }


        }

        /// <summary>
        /// Lists the items of one option window as icon-and-text rows, 24 pixels apart at uiScale
        /// 1, in a column at the mask's left edge for the player's window and 560 pixels at uiScale
        /// 1 in from its right edge otherwise. Once a row passes 48 scaled pixels above the screen
        /// bottom, later threats and technologies are counted instead of drawn.
        /// </summary>
        private void DrawSelectedOptions(DiplomacyScreenOptionsWindow optionWindow)
        {
            float border = 5f * Shared.uiScale;
            int startX = (int)(modulePanelMask.bounds.X + (Shared.uiScale * 44f));
            int startY = (int)(modulePanelMask.bounds.Y + (Shared.uiScale * 44f));
            int buttonHeight = (int)(24f * Shared.uiScale);

            // offerT counts rows hidden after the space ran out; exceeded is set as soon as a row
            // ends below the limit.
            int offerV = 0;
            int offerT = 0;
            bool exceeded = false;

            bool showOurValue = true;

            // For the counterpart's window the column moves to the right side, and value suffixes
            // show the receiver's value instead of ours.
            if (optionWindow.race != Level.myRace)
            {
                startX = (int)(modulePanelMask.bounds.Right - (border * 112));
                showOurValue = false;
            }

            string textToDisplay = "";

            if (optionWindow.tradeWindow.spaceMoneyOffered > 0)
            {
                int valueOfMoney = optionWindow.tradeWindow.moneyValue;

                if (drawScore)
                {
                    textToDisplay = " (" + valueOfMoney + ")";
                }

                SpriteBatchXNA.Draw(optionWindow.tradeWindow.moneyIcon.whiteImage, new Rectangle(startX, startY, buttonHeight, buttonHeight), Color.White);
                Shared.DrawText(12, true, optionWindow.tradeWindow.spaceMoneyOffered + " BC" + textToDisplay, new Vector2(startX + (32f * Shared.uiScale), startY), Color.White, Shared.CentreAxis.none);

                startY += (int)(24f * Shared.uiScale);
            }

            // Treaties are always read from the friendly window's offered treaties, whichever
            // window is passed in.
            List<Diplomacy.Treaty> listOfTreaties = DiplomacyScreen.instance.friendlyOptions.treatiesWindow.offeredTreaties;

            for (int i = 0; i < listOfTreaties.Count; i++)
            {
                Diplomacy.Treaty treaty = listOfTreaties[i];
                int treatyValueForReceiver = treaty.valueToReceiver;
                int treatyValueForInitiator = treaty.valueToInitiator;

                if (drawScore == true && showOurValue == true)
                {
                    textToDisplay = "(" + treatyValueForInitiator + ")";
                }

                if (drawScore == true && showOurValue == false)
                {
                    textToDisplay = "(" + treatyValueForReceiver + ")";
                }

                Texture2D icon = null;
                string stringName = "";

                if (treaty.type == Diplomacy.Treaty.TreatyType.Alliance)
                {
                    icon = optionWindow.treatiesWindow.allianceIcon.whiteImage;
                    stringName = "Military Alliance";
                }
                else if (treaty.type == Diplomacy.Treaty.TreatyType.Peace)
                {
                    icon = optionWindow.treatiesWindow.peaceIcon.whiteImage;
                    stringName = "Peace Treaty";
                }
                else if (treaty.type == Diplomacy.Treaty.TreatyType.Research)
                {
                    icon = optionWindow.treatiesWindow.researchIcon.whiteImage;
                    stringName = "Research Agreement";
                }
                else if (treaty.type == Diplomacy.Treaty.TreatyType.Sensors)
                {
                    icon = optionWindow.treatiesWindow.sensorsIcon.whiteImage;
                    stringName = "Sensor Treaty";
                }
                else if (treaty.type == Diplomacy.Treaty.TreatyType.Trade)
                {
                    icon = optionWindow.treatiesWindow.tradeIcon.whiteImage;
                    stringName = "Trade Agreement";
                }
                else if (treaty.type == Diplomacy.Treaty.TreatyType.War)
                {
                    icon = optionWindow.treatiesWindow.warIcon.whiteImage;
                    stringName = "War Declaration";
                }

                SpriteBatchXNA.Draw(icon, new Rectangle(startX, startY, buttonHeight, buttonHeight), Color.White);
                Shared.DrawText(12, true, stringName + textToDisplay, new Vector2(startX + (32f * Shared.uiScale), startY), Color.White, Shared.CentreAxis.none);

                startY += (int)(24f * Shared.uiScale);
            }

            // Threats are always read from the enemy window's coercion list. Types that match no
            // branch below set no icon and take no row.
            List<Diplomacy.Threat> listOfThreats = DiplomacyScreen.instance.enemyOptions.coercionWindow.offeredThreats;

            for (int i = 0; i < listOfThreats.Count; i++)
            {
                // After the space runs out, threats are skipped and counted. The last threat is
                // still drawn if nothing has been hidden yet, so a single overflowing item is
                // shown rather than reported as "1 more".
                if (exceeded == true && (i < DiplomacyScreen.instance.enemyOptions.coercionWindow.offeredThreats.Count - 1 || offerT > 0))
                {
                    offerT += 1;
                }
                else
                {
                    Diplomacy.Threat threat = listOfThreats[i];
                    int threatValueForReceiver = threat.valueOfThreat;
                    // Both sides show the same threat value, because a threat carries only one
                    // valueOfThreat.
                    int threatValueForInitiator = threat.valueOfThreat;

                    Texture2D icon = null;
                    string stringName = "";

                    bool notIgnoreThreat = false;

                    // When the window's coercion panel is active, threats are labelled as
                    // coercions: breaking a treaty, which names whichever treaty partner is not
                    // otherRace, stopping spying, or making peace with the race given in
                    // coercionMakePeaceRaceID. Otherwise they are labelled as threats to cancel a
                    // treaty or to declare war.
                    if (optionWindow.coercionWindow.activated)
                    {
                        if (threat.type == Diplomacy.Threat.ThreatType.CoercionBreakTreaty)
                        {
                            notIgnoreThreat = true;

                            int raceTreaty = threat.coercionBreakTreaty.raceOfInitiator;
                            if (raceTreaty == otherRace)
                                raceTreaty = threat.coercionBreakTreaty.raceOfReceiver;

                            if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Alliance)
                            {
                                icon = optionWindow.coercionWindow.allianceIcon.whiteImage;
                                stringName = "Cancel Alliance With " + Level.races[raceTreaty].properName;
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Peace)
                            {
                                icon = optionWindow.coercionWindow.peaceIcon.whiteImage;
                                stringName = "Cancel Peace Treaty With " + Level.races[raceTreaty].properName;
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Research)
                            {
                                icon = optionWindow.coercionWindow.researchIcon.whiteImage;
                                stringName = "Cancel Research Agreement With " + Level.races[raceTreaty].properName;
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Sensors)
                            {
                                icon = optionWindow.coercionWindow.sensorsIcon.whiteImage;
                                stringName = "Cancel Sensor Treaty With " + Level.races[raceTreaty].properName;
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Trade)
                            {
                                icon = optionWindow.coercionWindow.tradeIcon.whiteImage;
                                stringName = "Cancel Trade Agreement With " + Level.races[raceTreaty].properName;
                            }
                        }

                        if (threat.type == Diplomacy.Threat.ThreatType.CoercionStopSpying)
                        {
                            icon = optionWindow.coercionWindow.sensorsIcon.whiteImage;
                            stringName = "Demand " + Level.races[otherRace].properName + " Stop Spying";
                            notIgnoreThreat = true;
                        }
                        if (threat.type == Diplomacy.Threat.ThreatType.CoercionMakePeace)
                        {
                            icon = optionWindow.coercionWindow.researchIcon.whiteImage;
                            stringName = "Make Peace With " + Level.races[threat.coercionMakePeaceRaceID].properName;
                            notIgnoreThreat = true;
                        }

                    }
                    else
                    {
                        if (threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty || threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
                        {
                            notIgnoreThreat = true;

                            if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Alliance)
                            {
                                icon = optionWindow.coercionWindow.allianceIcon.whiteImage;
                                stringName = "Threaten to Cancel Alliance";
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Peace)
                            {
                                icon = optionWindow.coercionWindow.peaceIcon.whiteImage;
                                stringName = "Threaten to Cancel Peace Treaty";
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Research)
                            {
                                icon = optionWindow.coercionWindow.researchIcon.whiteImage;
                                stringName = "Threaten to Cancel Research Agreement";
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Sensors)
                            {
                                icon = optionWindow.coercionWindow.sensorsIcon.whiteImage;
                                stringName = "Threaten to Cancel Sensor Treaty";
                            }
                            else if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Trade)
                            {
                                icon = optionWindow.coercionWindow.tradeIcon.whiteImage;
                                stringName = "Threaten to Cancel Trade Agreement";
                            }
                        }
                        if (threat.type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
                        {
                            icon = optionWindow.coercionWindow.warIcon.whiteImage;
                            stringName = "Threaten to Declare War";
                            notIgnoreThreat = true;
                        }
                    }

                    if (notIgnoreThreat)
                    {
                        if (drawScore == true && showOurValue == true)
                        {
                            textToDisplay = "(" + threatValueForInitiator + ")";
                        }

                        if (drawScore == true && showOurValue == false)
                        {
                            textToDisplay = "(" + threatValueForReceiver + ")";
                        }

                        SpriteBatchXNA.Draw(icon, new Rectangle(startX, startY, buttonHeight, buttonHeight), Color.White);
                        Shared.DrawText(12, true, stringName + textToDisplay, new Vector2(startX + (32f * Shared.uiScale), startY), Color.White, Shared.CentreAxis.none);

                        startY += (int)(24f * Shared.uiScale);

                        // The limit is two row heights above the screen bottom: at uiScale 1 on a
                        // 1080-pixel screen, rows that push startY past 1032 set exceeded.
                        if (startY > GameOptions.screenHeight - (int)(24f * Shared.uiScale *2f))
                        {
                            exceeded = true;
                        }
                    }
                }
            }


            // Strategic resources are always drawn, even after exceeded is set, but they can still
            // set it. Each one is valued for otherRace and its name is cut to 28 characters plus
            // an ellipsis.
            for (int i = 0; i < optionWindow.tradeWindow.strategicResourcesInOffer.Count; i++)
            {
                int valueOfSR = Diplomacy.ValueStrategicResource(optionWindow.tradeWindow.strategicResourcesInOffer[i], otherRace);

                textToDisplay = "";

                string resourceName = "Share " + Deposit.name[(int)optionWindow.tradeWindow.strategicResourcesInOffer[i].type];

                if (resourceName.Length > 28)
                {
                    resourceName = resourceName.Substring(0, 28) + "...";
                }

                if (drawScore)
                {
                    textToDisplay = " (" + valueOfSR + ")";
                }

                SpriteBatchXNA.Draw(optionWindow.tradeWindow.strategicResourceButton.whiteImage, new Rectangle(startX, startY, buttonHeight, buttonHeight), Color.White);
                SpriteBatchXNA.Draw(Deposit.icon[(int)optionWindow.tradeWindow.strategicResourcesInOffer[i].type], new Rectangle(startX, startY, buttonHeight, buttonHeight), Color.White);
                Shared.DrawText(12, true, resourceName + textToDisplay, new Vector2(startX + (32f * Shared.uiScale), startY), Color.White, Shared.CentreAxis.none);

                startY += (int)(24f * Shared.uiScale);

                if (startY > GameOptions.screenHeight - (int)(24f * Shared.uiScale * 2f))
                {
                    exceeded = true;
                }
            }

            // Technologies follow the same skip-and-count rule as threats, and their displayed
            // value is the technology's tempValue.
            for (int i = 0; i < optionWindow.tradeWindow.technologiesInOffer.Count; i++)
            {
                if (exceeded == true && (i < optionWindow.tradeWindow.technologiesInOffer.Count - 1 || offerT > 0))
                {
                    offerT += 1;
                    continue;
                }

                int valueOfTech = optionWindow.tradeWindow.technologiesInOffer[i].tempValue;

                textToDisplay = "";

                string techName = optionWindow.tradeWindow.technologiesInOffer[i].name;
                if (techName.Length > 28)
                {
                    techName = techName.Substring(0, 28) + "...";
                }

                if (drawScore)
                {
                    textToDisplay = " (" + valueOfTech + ")";
                }

                SpriteBatchXNA.Draw(optionWindow.tradeWindow.technologyInfoButton.whiteImage, new Rectangle(startX, startY, buttonHeight, buttonHeight), Color.White);
                Shared.DrawText(12, true, techName + textToDisplay, new Vector2(startX + (32f * Shared.uiScale), startY), Color.White, Shared.CentreAxis.none);

                startY += (int)(24f * Shared.uiScale);

                if (startY > GameOptions.screenHeight - (int)(24f * Shared.uiScale * 2f))
                {
                    exceeded = true;
                }
            }

            // The summary line appears only when more than one row was hidden, and it is drawn at
            // the next free row position.
            if (exceeded == true && offerT > 1)
            {
                Shared.DrawText(12, true, "... and " + offerT + " more items.", new Vector2(startX, startY), Color.White, Shared.CentreAxis.none);
            }
        }
    }
}
