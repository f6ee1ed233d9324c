/*
 * Builds one side of a diplomacy trade panel: the space money, strategic resources and
 * technologies one race can put into a deal with another race. Activate loads the two races, any
 * deal already open on DiplomacyScreen.instance and the list of tradeable technologies. Draw lays
 * out the rows, and while doing so records which row the mouse is over. HandleInput then acts on
 * those recorded indices, so it works from the most recent Draw. Picks are kept in the in-offer
 * lists and spaceMoneyOffered, and each change sets bottomWindow.offerChanged so the deal summary
 * is refreshed.
 */
using System;
using System.Collections.Generic;

namespace Predestination
{
    public class DiplomacyScreenTradeWindow : Window
    {
        #region Fields

        /// <summary>
        /// Clipping area for the scrolling list. Its bottom edge is kept on the window's bottom
        /// edge, and it is drawn into the stencil buffer so that the rows are limited to it.
        /// </summary>
        private ColouredUIElement modulePanelMask;

        /// <summary>
        /// One button element that is moved and redrawn for every header and technology row, rather
        /// than one element per row. Draw calls therefore leave its position, text and flags set to
        /// whatever the last row needed.
        /// </summary>
        public ColouredUIElement technologyButton;
        public ColouredUIElement technologyInfoButton;
        public ColouredUIElement strategicResourceButton;
        public DialogPopup confirmCancelStrategicResourceTrade;
        public DialogPopup confirmCancelStrategicResourceTradeMe;

        public ColouredUIElement moneyIcon;
        public ColouredUIElement plusButton;
        public ColouredUIElement techtut;
        public ColouredUIElement minusButton;
        /// <summary>
        /// Amount of space money currently in the offer. The plus and minus buttons keep it between
        /// 0 and spaceMoneyAvailable.
        /// </summary>
        public int spaceMoneyOffered;
        /// <summary>
        /// Set in Activate to the race's spaceMoney minus its spaceMoneyPerTurn. For example, 500 -
        /// 50 gives a cap of 450.
        /// </summary>
        public int spaceMoneyAvailable;
        public ColouredUIElement resourceCancelIcon;

        /// <summary>
        /// Race whose money, resources and technologies are listed. otherRace is the trading
        /// partner.
        /// </summary>
        public int race;
        public int otherRace;

        /// <summary>
        /// Technologies currently picked. After Activate this may be the very list object held by
        /// the open deal, so toggling entries here changes that deal's list as well.
        /// </summary>
        public List<Technology> technologiesInOffer;
        /// <summary>
        /// Every technology shown as a row. Row index i in Draw and the index stored in techOvered
        /// both refer to this list.
        /// </summary>
        public List<Technology> technologyListTotal;

        public List<Deposit> strategicResourcesInOffer;

        private int delayCounter;
        private int clickCounter;
        private int clickspeed;

        /// <summary>
        /// True when the partner is the player's race, so the window lists the other side's goods
        /// as requests or demands. This changes labels, shifts x by 28 UI units and picks which
        /// cancel dialog to open.
        /// </summary>
        public bool enemyWindow;
        /// <summary>
        /// Set by each plus or minus step. It holds back the money valuation until the left button
        /// is released.
        /// </summary>
        public bool moneychanged;
        public int moneyValue;

        /// <summary>
        /// Index into technologyListTotal under the mouse, or -1. DrawColouredUIElements resets it
        /// to -1 and sets it again on every draw.
        /// </summary>
        private int techOvered;
        /// <summary>
        /// Like techOvered, but for the "?" info button. A click checks it first, so the info
        /// button wins over the row toggle beneath it.
        /// </summary>
        private int techQuestionMarkOvered;

        /// <summary>
        /// Index into the race's strategicResourcesForTrade under the mouse, or -1.
        /// </summary>
        private int mouseoveredStrategicResource;

        /// <summary>
        /// Resource waiting on the confirm dialog. The one without Me goes through
        /// Diplomacy.BreakStrategicResourceTrade; the Me one just removes both races from
        /// sharedWith.
        /// </summary>
        private Deposit strategicResourceCancel;
        private Deposit strategicResourceCancelMe;

        public int topLeftX;
        public int topLeftY;

        private double lastTime;
        /// <summary>
        /// Time the minus (Left) or plus (Right) button has been held, in milliseconds. It shortens
        /// the repeat delay the longer a button is held.
        /// </summary>
        private double pressedTimeLeft;
        private double pressedTimeRight;
        /// <summary>
        /// Game time, in milliseconds, of the last step or of the last frame the button was not
        /// held. Elapsed time is measured from it.
        /// </summary>
        private double lastTimeLeft;
        private double lastTimeRight;

        /// <summary>
        /// activeBounds shows the window on screen; inactiveBounds places it just past the right
        /// screen edge, at the same height and size.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle activeBounds;
        private Microsoft.Xna.Framework.Rectangle inactiveBounds;

        public Scrollbar scrollbar;
        #endregion



        #region Constructors
        /// <summary>
        /// windowName is not passed on; the base always gets "DiplomacyOptions". The base bounds
        /// from the arguments are used to place the mask, and only at the end are bounds replaced
        /// by activeBounds.
        /// </summary>
        public DiplomacyScreenTradeWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
            : base("DiplomacyOptions", topLeftX, topLeftY, width, height)
        {
            this.topLeftX = topLeftX;
            this.topLeftY = topLeftY;
            // The mask is created with its top-left at the window's bottom-left corner. The next
            // step lifts it by its own height, so its bottom edge lines up with the window's
            // bottom.
            this.modulePanelMask = new ColouredUIElement("", "\\DiplomacyScreen\\panelmask", "", this.bounds.Left, bounds.Bottom);
            this.modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height); //should otherwise be at the bottom of the screen
            this.strategicResourcesInOffer = new List<Deposit>();
            this.scrollbar = new Scrollbar(this.modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);
            this.technologyButton = new ColouredUIElement("DiplomacyScreen\\Tech Button", 0, 0);
            this.technologyInfoButton = new ColouredUIElement("DiplomacyScreen\\Tech Info Button", 0, 0);
            this.minusButton = new ColouredUIElement("DiplomacyScreen\\Tech Add Button", 0, 0);
            this.plusButton = new ColouredUIElement("DiplomacyScreen\\Tech Add Button", 0, 0);
            this.techtut = new ColouredUIElement("DiplomacyScreen\\Tech Button", 0, 0);

            // Plus and minus use the same texture, so the only visible difference is their "+" and
            // "-" text.
            plusButton.AddText(16, true, "+", new Microsoft.Xna.Framework.Color(185, 185, 185, 255), new Microsoft.Xna.Framework.Color(255, 255, 255, 255));
            minusButton.AddText(16, true, "-", new Microsoft.Xna.Framework.Color(185, 185, 185, 255), new Microsoft.Xna.Framework.Color(255, 255, 255, 255));

            this.moneyIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);

            this.strategicResourceButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);

            // Starts off screen at -200,-200. It is used only as the image inside both confirm
            // dialogs.
            this.resourceCancelIcon = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
            // Warns that cancelling costs diplomatic standing. It is opened when the listed
            // resources belong to the player.
            this.confirmCancelStrategicResourceTrade = new DialogPopup(true, false, false);
            this.confirmCancelStrategicResourceTrade.AddTitle("Really Cancel Resource Share?", 16, true);
            this.confirmCancelStrategicResourceTrade.AddImage(this.resourceCancelIcon, false, new Microsoft.Xna.Framework.Vector2(0.1f, 0.1f));
            this.confirmCancelStrategicResourceTrade.AddText("Strategic Resources are highly coveted by all races. If you cancel this resource sharing agreement, you will take a diplomatic hit with this race. \n \n You can share the same strategic resource with many races, and both you and your trading partner will get the full benefit of the resource. \n \n Are you sure you want to cancel this strategic resource sharing deal?.", 12, true, 0.05f, 0.85f);
            this.confirmCancelStrategicResourceTrade.AddButtons("Yes", "Cancel");

            // Warns only that the player loses the resource bonus. It is opened when enemyWindow
            // is true, so the resource belongs to the other race.
            this.confirmCancelStrategicResourceTradeMe = new DialogPopup(true, false, false);
            this.confirmCancelStrategicResourceTradeMe.AddTitle("Really Cancel Resource Share?", 16, true);
            this.confirmCancelStrategicResourceTradeMe.AddImage(this.resourceCancelIcon, false, new Microsoft.Xna.Framework.Vector2(0.1f, 0.1f));
            this.confirmCancelStrategicResourceTradeMe.AddText("Strategic Resources give bonuses to your entire empire. If you cancel this resource sharing agreement, you will no longer receive the bonus it grants. Cancelling this agreement will have no effect on the other race or your diplomatic status. \n \n Are you sure you want to cancel this strategic resource sharing deal?.", 12, true, 0.05f, 0.85f);
            this.confirmCancelStrategicResourceTradeMe.AddButtons("Yes", "Cancel");


            this.technologiesInOffer = new List<Technology>();

            // Kept off screen one pixel past the right edge and centred vertically. For example,
            // on a 1080-high screen a 600-high image gives y = 240.
            this.inactiveBounds.X = GameOptions.screenWidth + 1;
            this.inactiveBounds.Y = (GameOptions.screenHeight - this.background.whiteImage.Height) / 2;
            this.inactiveBounds.Width = this.background.whiteImage.Width;
            this.inactiveBounds.Height = this.background.whiteImage.Height;

            // Only part of the image is on screen: x = screenWidth - width*0.75*uiScale. For
            // example, 1920 - 800*0.75*1 gives 1320.
            this.activeBounds.X = GameOptions.screenWidth - (int)(this.background.whiteImage.Width * 0.75f * Shared.uiScale);
            this.activeBounds.Y = inactiveBounds.Y;
            this.activeBounds.Width = inactiveBounds.Width;
            this.activeBounds.Height = inactiveBounds.Height;
            // bounds and finalBounds both start at the on-screen rectangle, so the window appears
            // in place without sliding in.
            this.bounds = activeBounds;
            this.finalBounds = activeBounds;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Resets every pick and the hover state, then loads the open deal, if any, for this race's
        /// side. Refresh calls it again with the same races, which throws away edits that were not
        /// written back to the deal.
        /// </summary>
        public void Activate(int raceID, int otherRaceID)
        {
            this.strategicResourceCancelMe = null;
            this.strategicResourceCancel = null;
            this.race = raceID;
            this.mouseoveredStrategicResource = -1;
            this.otherRace = otherRaceID;
            // When the partner is the player, these listed goods are being requested from the
            // other race rather than offered.
            this.enemyWindow = this.otherRace == Level.myRace;

            this.technologiesInOffer = new List<Technology>();
            this.strategicResourcesInOffer = new List<Deposit>();
            this.spaceMoneyOffered = 0;
            // Money kept back for per-turn spending cannot be offered.
            this.spaceMoneyAvailable = Level.races[this.race].spaceMoney - Level.races[this.race].spaceMoneyPerTurn;

            // Loads the existing deal. This race is the initiator, whose offer fields apply, or
            // the receiver, whose demand fields apply. The money only loads when it is above 0, so
            // an empty deal leaves spaceMoneyOffered at 0.
            if (DiplomacyScreen.instance.deal != null)
            {
                Diplomacy.Deal deal = DiplomacyScreen.instance.deal;
                if (deal.offerSpaceMoney > 0 && this.race == deal.raceOfInitiator)
                {
                    this.spaceMoneyOffered = deal.offerSpaceMoney;
                }
                if (deal.demandSpaceMoney > 0 && this.race == deal.raceOfReceiver)
                {
                    this.spaceMoneyOffered = deal.demandSpaceMoney;
                }
                if (this.race == deal.raceOfInitiator)
                {
                    // Plain reference assignment, so later adds and removes in HandleInput go
                    // straight into the deal's own lists.
                    this.strategicResourcesInOffer = deal.offerStrategicResources;
                    this.technologiesInOffer = deal.offerTechnologies;
                }
                if (this.race == deal.raceOfReceiver)
                {
                    this.strategicResourcesInOffer = deal.demandStrategicResources;
                    this.technologiesInOffer = deal.demandTechnologies;
                }
            }

            List<Technology> technologies = new List<Technology>();
            this.technologyListTotal = new List<Technology>();
            // technologyListTotal is handed over as a new empty list, and the rows drawn come from
            // it, not from the returned list.
            technologies = Diplomacy.TechnologiesForTrade(technologyListTotal, this.race, this.otherRace);

            // The scrollbar sits on the left for the other race's panel and on the right for the
            // player's panel.
            if (raceID != Level.myRace)
            {
                this.scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.LeftWithAngle);
            }
            else
            {
                this.scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.RightWithAngle);
            }
            this.activated = true;

        }

        /// <summary>
        /// Reloads selections and technology lists from the current deal and game state.
        /// </summary>
        public void Refresh()
        {
            Activate(this.race, this.otherRace);
        }

        /// <summary>
        /// Acts on hover indices recorded during the last Draw. It runs the dialog results first,
        /// then clicks inside the list mask, then the held plus and minus buttons. The money
        /// valuation waits until the left button is up. The shown code returns an empty string on
        /// every path.
        /// </summary>
        public string HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            // Any press inside the window is marked as used by a menu.
            if (this.bounds.Contains(x, y))
            {
                if ((click || leftmousedown || rightclick || rightmousedown))
                {
                    Shared.interactedWithMenu = true;
                }
            }
            // The dialogs are polled on every call, whether or not they are open.
            DialogResult result = this.confirmCancelStrategicResourceTrade.HandleInput();
            if (result == DialogResult.CONFIRM)
            {
                DiplomacyScreen.instance.bottomWindow.responseMessage = Diplomacy.BreakStrategicResourceTrade(this.strategicResourceCancel, this.race, this.otherRace);
            }
            DialogResult result2 = this.confirmCancelStrategicResourceTradeMe.HandleInput();
            if (result2 == DialogResult.CONFIRM)
            {
                // Ends the share for both races at once by removing each from the deposit's
                // sharedWith.
                this.strategicResourceCancelMe.sharedWith.Remove(this.race);
                this.strategicResourceCancelMe.sharedWith.Remove(this.otherRace);
            }
            // Clicks are only handled inside the visible list area, so rows scrolled out of the
            // mask cannot be hit.
            if (this.modulePanelMask.Contains(x, y))
            {
                if (click)
                {
                    if (this.techQuestionMarkOvered >= 0)
                    {
                        // Clicking the same "?" again while its info window is open closes it.
                        // Clicking any other "?" rebuilds the window for that technology.
                        if (DiplomacyScreen.instance.techInfoWindow.isActive && DiplomacyScreen.instance.lastSelectedTechnologyQuestion == techQuestionMarkOvered)
                        {
                            DiplomacyScreen.instance.techInfoWindow.Close();
                            DiplomacyScreen.instance.lastSelectedTechnologyQuestion = -1;
                        }
                        else
                        {
                            DiplomacyScreen.instance.techInfoWindow.Reset();

                            DiplomacyScreen.instance.techInfoWindow.AddLeftButton("OK", null);
                            DiplomacyScreen.instance.techInfoWindow.AddImage(Race.raceImages[Level.races[this.race].name].scientist, 0.25f, false, new Microsoft.Xna.Framework.Vector2(0.01f, -0.05f));
                            DiplomacyScreen.instance.techInfoWindow.AddTitle(this.technologyListTotal[this.techQuestionMarkOvered].name, 16, true);
                            DiplomacyScreen.instance.techInfoWindow.AddText(this.technologyListTotal[this.techQuestionMarkOvered].description, 12, true, 0.2f, 0.84f);

                            if (DiplomacyScreen.instance.techInfoWindow.isActive == false)
                            {
                                DiplomacyScreen.instance.techInfoWindow.Open();
                            }

                            DiplomacyScreen.instance.lastSelectedTechnologyQuestion = this.techQuestionMarkOvered;
                        }
                    }

                    else if (this.techOvered >= 0)
                    {
                        // Each click toggles membership. Adding also stores the technology's value
                        // to the partner in tempValue.
                        if (this.technologiesInOffer.Contains(technologyListTotal[this.techOvered]))
                        {
                            technologiesInOffer.Remove(technologyListTotal[this.techOvered]);
                            DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                        }
                        else
                        {
                            technologiesInOffer.Add(technologyListTotal[this.techOvered]);
                            technologyListTotal[this.techOvered].tempValue = (int)Diplomacy.ValueTechnology(technologyListTotal[this.techOvered], Level.races[this.otherRace], Level.races[this.race]);
                            DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                        }
                        Sound.Play("button clicked");
                    }
                    else if (this.mouseoveredStrategicResource >= 0)
                    {
                        // A resource already shared with the partner cannot be added again.
                        // Clicking it instead asks whether to cancel the share, and enemyWindow
                        // picks which dialog is used.
                        if (Level.races[this.race].strategicResourcesForTrade[this.mouseoveredStrategicResource].sharedWith.Contains(this.otherRace))
                        {
                            if (this.enemyWindow)
                            {
                                this.strategicResourceCancelMe = Level.races[this.race].strategicResourcesForTrade[this.mouseoveredStrategicResource];
                                this.confirmCancelStrategicResourceTradeMe.Open();
                            }
                            else
                            {
                                this.strategicResourceCancel = Level.races[this.race].strategicResourcesForTrade[this.mouseoveredStrategicResource];
                                this.confirmCancelStrategicResourceTrade.Open();
                            }
                        }
                        else
                        {
                            if (this.strategicResourcesInOffer.Contains(Level.races[this.race].strategicResourcesForTrade[this.mouseoveredStrategicResource]))
                            {
                                this.strategicResourcesInOffer.Remove(Level.races[this.race].strategicResourcesForTrade[this.mouseoveredStrategicResource]);
                                DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                            }
                            else
                            {
                                this.strategicResourcesInOffer.Add(Level.races[this.race].strategicResourcesForTrade[this.mouseoveredStrategicResource]);
                                DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                            }
                        }
                        Sound.Play("button clicked");
                    }
                    // Any click in the list that is not on a "?" closes the tech info window.
                    if (this.techQuestionMarkOvered < 0)
                    {
                        if (DiplomacyScreen.instance.techInfoWindow.isActive)
                        {
                            DiplomacyScreen.instance.techInfoWindow.Close();
                        }
                    }
                }

                // The minus button steps while the left button is pressed or held. Hovering
                // without pressing goes to the else branch, which resets the repeat timers.
                if (this.minusButton.Contains(x, y) && (MouseHandler.IsButtonHeld(MouseButton.LEFT) || MouseHandler.IsButtonPressed(MouseButton.LEFT)))
                {
                    // Time since the last step, or since the button was last not held. The first
                    // frame of a fresh press still steps at once because rightMouse is true.
                    double timeSinceLastClick = Shared.time.TotalGameTime.TotalMilliseconds - lastTimeLeft;

                    int clickDelay = 200;
                    int amountToAdd = 1;

                    if (this.spaceMoneyOffered < 250)
                    {
                        amountToAdd = 10;
                    }
                    else if (this.spaceMoneyOffered < 1000)
                    {
                        amountToAdd = 10;
                    }
                    else
                    {
                        amountToAdd = 100;
                    }
                    amountToAdd = 100;
                    // The repeat delay drops as the button is held longer: 200 ms, then 140 after
                    // 1 s, 100 after 5 s, 60 after 10 s, 40 after 15 s and 20 after 20 s.
                    if (this.pressedTimeLeft > 1000)
                    {
                        clickDelay -= 60;
                    }
                    if (this.pressedTimeLeft > 5000)
                    {
                        clickDelay -= 40;
                    }
                    if (this.pressedTimeLeft > 10000)
                    {
                        clickDelay -= 40;
                    }
                    if (this.pressedTimeLeft > 15000)
                    {
                        clickDelay -= 20;
                    }
                    if (this.pressedTimeLeft > 20000)
                    {
                        clickDelay -= 20;
                    }
                    // True only on the frame the left button goes down, which forces a step no
                    // matter how much time has passed.
                    bool rightMouse = MouseHandler.IsButtonPressed(MouseButton.LEFT);
                    if (timeSinceLastClick > clickDelay || rightMouse)
                    {
                        this.lastTimeLeft = Shared.time.TotalGameTime.TotalMilliseconds;
                        this.spaceMoneyOffered -= amountToAdd;
                        // Rounds down to a multiple of the step and then clamps at 0. For example,
                        // 250 - 100 = 150, which rounds to 100; and 40 - 100 = -60, which rounds
                        // to 0.
                        this.spaceMoneyOffered = (this.spaceMoneyOffered / amountToAdd) * amountToAdd;
                        this.spaceMoneyOffered = Math.Max(spaceMoneyOffered, 0);

                        moneychanged = true;
                    }
                    // Adds the time since the last step on every held frame, so the repeat speeds
                    // up sooner than wall-clock time.
                    this.pressedTimeLeft += timeSinceLastClick;
                    if (rightMouse)
                    {
                        this.pressedTimeRight = 0;
                        this.lastTimeRight = Shared.time.TotalGameTime.TotalMilliseconds;
                    }
                }
                else
                {
                    // Not holding: the timers restart, so the next press starts at the slow 200 ms
                    // delay.
                    this.pressedTimeLeft = 0.0f;
                    this.lastTimeLeft = Shared.time.TotalGameTime.TotalMilliseconds;
                }

                if (this.plusButton.Contains(x, y) && (MouseHandler.IsButtonHeld(MouseButton.LEFT) || MouseHandler.IsButtonPressed(MouseButton.LEFT)))
                {
                    // Mirrors the minus logic, but uses the Right timers.
                    double timeSinceLastClick = Shared.time.TotalGameTime.TotalMilliseconds - lastTimeRight;
                    int clickDelay = 200;
                    int amountToAdd = 1;
                    if (this.spaceMoneyOffered < 250)
                    {
                        amountToAdd = 10;
                    }
                    else if (this.spaceMoneyOffered < 1000)
                    {
                        amountToAdd = 10;
                    }
                    else
                    {
                        amountToAdd = 100;
                    }
                    amountToAdd = 100;
                    if (this.pressedTimeRight > 1000)
                    {
                        clickDelay -= 60;
                    }
                    if (this.pressedTimeRight > 5000)
                    {
                        clickDelay -= 40;
                    }
                    if (this.pressedTimeRight > 10000)
                    {
                        clickDelay -= 40;
                    }
                    if (this.pressedTimeRight > 15000)
                    {
                        clickDelay -= 20;
                    }
                    if (this.pressedTimeRight > 20000)
                    {
                        clickDelay -= 20;
                    }
                    bool rightMouse = MouseHandler.IsButtonPressed(MouseButton.LEFT);
                    // On the plus side, the value snaps to a multiple of 100 and is then capped at
                    // spaceMoneyAvailable. The cap is applied after the snap, so the result can be
                    // a value that is not a multiple of 100. It never drops below zero.
                    if (timeSinceLastClick > clickDelay || rightMouse)
                    {
                        this.lastTimeRight = Shared.time.TotalGameTime.TotalMilliseconds;
                        // Example with 450 available: 120 + 100 = 220, rounds to 200; 400 + 100 =
                        // 500, rounds to 500, capped to 450.
                        this.spaceMoneyOffered += amountToAdd;
                        this.spaceMoneyOffered = (this.spaceMoneyOffered / amountToAdd) * amountToAdd;
                        this.spaceMoneyOffered = Math.Min(spaceMoneyOffered, spaceMoneyAvailable);
                        this.spaceMoneyOffered = Math.Max(spaceMoneyOffered, 0);
                        moneychanged = true;
                    }
                    this.pressedTimeRight += timeSinceLastClick;
                    if (rightMouse)
                    {
                        // A fresh press restarts the hold time, so the acceleration starts over.
                        this.pressedTimeRight = 0;
                        this.lastTimeRight = Shared.time.TotalGameTime.TotalMilliseconds;
                    }
                }
                else
                {
                    this.pressedTimeRight = 0.0f;
                    this.lastTimeRight = Shared.time.TotalGameTime.TotalMilliseconds;
                }
            }

            // The money is valued once, after release, instead of on every step of a held button.
            // The value uses the partner as the first race argument.
            if (!leftmousedown && moneychanged)
            {
                moneyValue = (int)Diplomacy.ValueMoney(spaceMoneyOffered,
                    Level.races[this.otherRace], Level.races[this.race]);
                DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                moneychanged = false;
            }

            return "";
        }


        void AddTechnologyToOffer(Technology technology)
        {

        }

        /// <summary>
        /// Snaps bounds to the PlanetScreen resource window's final rectangle and animates to that
        /// same rectangle over the global frame count; the frames argument is not read.
        /// </summary>
        public override void Close(int frames)
        {
            this.bounds = new Microsoft.Xna.Framework.Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
            this.AnimateTo(GameOptions.timerWindowAnimationFrames, new Microsoft.Xna.Framework.Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));
            this.closing = true;
        }

        public override void Animate()
        {
            // Keeps the clip mask glued to the window's bottom edge as the window moves.
            this.modulePanelMask.Move(this.bounds.X, this.bounds.Bottom - this.modulePanelMask.bounds.Height);

            // The mask is moved before the base animation, so it follows the bounds from the
            // previous step.
            base.Animate();
        }

        /// <summary>
        /// Order matters: the stencil mask must be drawn before the clipped elements, and the
        /// additive highlights go over the normal pass. The dialogs come last so they sit above
        /// everything else.
        /// </summary>
        public void Draw(float alpha, ref Microsoft.Xna.Framework.Color alphaWhite, ref Microsoft.Xna.Framework.Color alphaRed, ref Microsoft.Xna.Framework.Color alphauiColour)
        {
            //used to move the scrollbar with the window position
            this.modulePanelMask.bounds = new Microsoft.Xna.Framework.Rectangle(this.bounds.X, this.bounds.Bottom - this.modulePanelMask.bounds.Height, this.modulePanelMask.bounds.Width, this.modulePanelMask.bounds.Height);

            this.DrawModulePanelMask();
            ColouredUIElement.ResetScrollbar();
            this.DrawColouredUIElements(alphaRed, alphaWhite);

            this.scrollbar.Draw(alphaWhite);
            this.DrawAdditiveElements(alphaRed, alphaWhite);
            this.DrawWindows(alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
        }

        /// <summary>
        /// Redraws only the picked resources and technologies with the additive stencil state to
        /// light them up. Its y steps must stay the same as in DrawColouredUIElements, or the
        /// highlights land on the wrong rows.
        /// </summary>
        private void DrawAdditiveElements(Microsoft.Xna.Framework.Color alphaRed, Microsoft.Xna.Framework.Color alphaWhite)
        {
            SpriteBatchXNA.End();

            //used to draw the white lines
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAdditive, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate);

            Microsoft.Xna.Framework.Color color = Shared.blue;

            // Starts at the same x as DrawColouredUIElements, shifted a further 28 UI units when
            // enemyWindow is true.
            int xStart = this.topLeftX + (int)(28.0f * Shared.uiScale);
            if (enemyWindow)
            {
                xStart += (int)(28.0f * Shared.uiScale);
            }
            // Scrolling moves every row up by moduleListScrollOffset.
            int yStart = this.topLeftY - this.scrollbar.moduleListScrollOffset;

            yStart += this.technologyButton.bounds.Height / 2;

            //"Offer Money:" button
            yStart += this.technologyButton.bounds.Height;

            yStart += this.technologyButton.bounds.Height / 2;

            //not in the middle of the button
            yStart += this.technologyButton.bounds.Height;

            //"Share Strategic Resource:" button
            yStart += this.technologyButton.bounds.Height / 2;

            // After the resource header: one full height plus a third. For example, with a height
            // of 60 this is 60 + 20 = 80, the same gap the normal pass uses.
            yStart += this.technologyButton.bounds.Height;
            yStart += this.technologyButton.bounds.Height / 3;
            int regularX = xStart;

            this.technologyButton.parent = this.modulePanelMask;
            this.technologyInfoButton.parent = this.modulePanelMask;
            // Placing this button here fixes the right edge that the resource wrap test below
            // compares against.
            this.technologyButton.Move(xStart, yStart);

            for (int i = 0; i < Level.races[race].strategicResourcesForTrade.Count; i++)
            {
                this.strategicResourceButton.parent = this.modulePanelMask;
                this.strategicResourceButton.Move(xStart, yStart);

                if (strategicResourcesInOffer.Contains(Level.races[race].strategicResourcesForTrade[i]))
                {
                    // Drawn twice under the additive state, so the colour is added twice and the
                    // glow is brighter.
                    this.strategicResourceButton.containmentOverride = strategicResourceButton.Contains(MouseHandler.x, MouseHandler.y);
                    this.strategicResourceButton.text = "";
                    strategicResourceButton.Draw(color, color, 0);
                    strategicResourceButton.Draw(color, color, 0);
                }

                // Each icon takes its width plus a tenth as gap. For example, 50-wide icons step
                // by 55, and with a 300-wide header row they wrap after five icons (275 + 50 >
                // 300).
                xStart += this.strategicResourceButton.bounds.Width;
                xStart += (this.strategicResourceButton.bounds.Width / 10);

                // The last icon also forces a wrap, so the next header starts on a fresh row at
                // the left edge. With no resources, y does not move here.
                if (xStart + this.strategicResourceButton.bounds.Width > this.technologyButton.bounds.Right || i == Level.races[race].strategicResourcesForTrade.Count - 1)
                {
                    xStart = regularX;
                    yStart += this.strategicResourceButton.bounds.Height;
                    yStart += (this.strategicResourceButton.bounds.Height / 10);
                }
            }

            // Same gap as after the resource header in the normal pass, which puts the first
            // technology row under the "Offer Technology" header.
            yStart += this.technologyButton.bounds.Height;
            yStart += this.technologyButton.bounds.Height / 3;

            for (int i = 0; i < this.technologyListTotal.Count; i++)
            {
                if (this.technologiesInOffer.Contains(this.technologyListTotal[i]))
                {
                    this.technologyButton.Move(xStart, yStart);
                    this.technologyButton.containmentOverride = technologyButton.Contains(MouseHandler.x, MouseHandler.y);
                    this.technologyButton.text = "";
                    this.technologyButton.Draw(color, color, 0);
                    this.technologyButton.Draw(color, color, 0);

                    this.technologyInfoButton.Move(xStart, yStart);
                    this.technologyInfoButton.containmentOverride = technologyInfoButton.Contains(MouseHandler.x, MouseHandler.y);
                    this.technologyInfoButton.text = "";
                    this.technologyInfoButton.Draw(color, color, 0);
                }
                // Every technology row advances y, picked or not, so picked highlights stay on
                // their own rows. Each row is the button height plus 4 UI units.
                yStart += technologyButton.bounds.Height + (int)(4.0f * Shared.uiScale);
            }

            SpriteBatchXNA.End();
            // Leaves the batch open with normal alpha blending for the dialogs drawn next.
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate);
        }

        public void DrawWindows(float alpha, ref Microsoft.Xna.Framework.Color alphaWhite, ref Microsoft.Xna.Framework.Color alphaRed, ref Microsoft.Xna.Framework.Color alphauiColour)
        {
            this.confirmCancelStrategicResourceTrade.Draw();
            this.confirmCancelStrategicResourceTradeMe.Draw();
        }

        private void DrawModulePanelMask()
        {
            // Clears the stencil to 0 and writes the mask shape into it. The batch is then
            // reopened under the stencil-use state so that the following element draws are
            // restricted by that stencil.
            SpriteBatchXNA.End();

            Shared.Device.Clear(Microsoft.Xna.Framework.Graphics.ClearOptions.Stencil, Microsoft.Xna.Framework.Color.Black, 0, 0);

            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);

            SpriteBatchXNA.Draw(this.modulePanelMask.whiteImage, this.modulePanelMask.bounds, Microsoft.Xna.Framework.Color.White);

            SpriteBatchXNA.End();

            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Draws the money row, the resource grid and the technology rows in one vertical pass. As
        /// a side effect it records techOvered, techQuestionMarkOvered and
        /// mouseoveredStrategicResource for HandleInput, so the x and y layout here decides where
        /// clicks land.
        /// </summary>
        private void DrawColouredUIElements(Microsoft.Xna.Framework.Color alphaRed, Microsoft.Xna.Framework.Color alphaWhite)
        {
            this.technologyButton.mouseoverOnActivatedAndMouseover = false;
            this.technologyButton.mouseoverOnActivated = false;
            this.technologyButton.activated = false;
            this.technologyButton.parent = modulePanelMask;
            this.strategicResourceButton.parent = modulePanelMask;
            this.plusButton.parent = modulePanelMask;
            this.minusButton.parent = modulePanelMask;

            // Cleared before the rows are drawn. If the mouse is over no row, both stay -1 and a
            // click does nothing.
            this.techOvered = -1;
            this.techQuestionMarkOvered = -1;

            int topLeftX = this.topLeftX + (int)(28.0f * Shared.uiScale);
            if (enemyWindow)
            {
                topLeftX += (int)(28.0f * Shared.uiScale);
            }
            int topLeftY = this.topLeftY - this.scrollbar.moduleListScrollOffset;

            // Half a button height of top margin before the money header.
            topLeftY += this.technologyButton.bounds.Height / 2;

            this.technologyButton.Move(topLeftX, topLeftY);
            this.technologyButton.activated = true;
            // The header is the shared technologyButton drawn as activated. enemyWindow swaps the
            // label afterwards.
            this.technologyButton.AddText(14, true, "Offer Money:", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            if (enemyWindow)
            {
                this.technologyButton.text = "Request Money:";
            }
            this.technologyButton.Draw(1);
            //Button: "Offer Money"

            topLeftY += this.technologyButton.bounds.Height;

            topLeftY += this.technologyButton.bounds.Height / 2;

            // The money row is laid out from the header's width W and the minus width m. For
            // example, with W=300 and m=30 the icon sits at +45. The minus button is at buttonX =
            // +135, the number box at 165 to 225 and the plus button at 225.
            moneyIcon.bounds = new Microsoft.Xna.Framework.Rectangle(topLeftX + (technologyButton.bounds.Width / 4) - minusButton.bounds.Width,
                topLeftY, technologyButton.bounds.Height, technologyButton.bounds.Height);

            moneyIcon.Draw(1);

            // Minus is greyed at 0. Plus is greyed at or above the cap, matching the clamps in
            // HandleInput.
            minusButton.grayedOut = (this.spaceMoneyOffered == 0);

            int buttonX = topLeftX + ((technologyButton.bounds.Width / 4) * 3) - minusButton.bounds.Width * 3;

            minusButton.Move(buttonX, topLeftY);
            minusButton.Draw(1);

            plusButton.grayedOut = (this.spaceMoneyOffered >= this.spaceMoneyAvailable);
            Microsoft.Xna.Framework.Rectangle moneyDisplayRectangle = new Microsoft.Xna.Framework.Rectangle(buttonX + minusButton.bounds.Width, topLeftY, minusButton.bounds.Width * 2, minusButton.bounds.Height);
            Shared.DrawTextInBox(14, true, "" + this.spaceMoneyOffered, moneyDisplayRectangle,
                Microsoft.Xna.Framework.Color.White, Shared.CentreAxis.bothAxes, true);

            plusButton.Move(buttonX + minusButton.bounds.Width * 3, topLeftY);
            plusButton.Draw(1);

            //not in the middle of the button
            topLeftY += this.technologyButton.bounds.Height;

            //Button: "Share Strategic Resource:"
            topLeftY += this.technologyButton.bounds.Height / 2;

            // Clears the greyed flag, which may still be set from the previous frame's "No
            // Strategic Resources" state.
            this.technologyButton.grayedOut = false;
            this.technologyButton.Move(topLeftX, topLeftY);
            this.technologyButton.AddText(14, true, "Share Strategic Resource:", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            if (enemyWindow)
            {
                this.technologyButton.text = "Share Strategic Resource:";
            }
            // With nothing to trade, the header says so and is greyed out; the loop below then
            // draws nothing.
            if (Level.races[race].strategicResourcesForTrade.Count == 0)
            {
                technologyButton.text = "No Strategic Resources";
                technologyButton.grayedOut = true;
            }
            this.technologyButton.Draw(2);

            //not in the middle of the button
            topLeftY += this.technologyButton.bounds.Height;
            topLeftY += this.technologyButton.bounds.Height / 3;
            int regularX = topLeftX;
            // Reset before the loop, so it stays -1 unless an icon is under the mouse.
            this.mouseoveredStrategicResource = -1;
            for (int i = 0; i < Level.races[race].strategicResourcesForTrade.Count; i++)
            {
                this.strategicResourceButton.Move(topLeftX, topLeftY);

                Microsoft.Xna.Framework.Graphics.Texture2D resourceIcon = null;
                // Picks the PlanetScreen icon that matches the deposit type.
                if (Level.races[race].strategicResourcesForTrade[i].type == Deposit.DepositType.CoffeeBeans)
                {
                    resourceIcon = PlanetScreen.instance.coffeebeanIcon;
                }
                if (Level.races[race].strategicResourcesForTrade[i].type == Deposit.DepositType.Helium3)
                {
                    resourceIcon = PlanetScreen.instance.heliumIcon;
                }
                if (Level.races[race].strategicResourcesForTrade[i].type == Deposit.DepositType.Neodymium)
                {
                    resourceIcon = PlanetScreen.instance.neodymiumIcon;
                }
                if (Level.races[race].strategicResourcesForTrade[i].type == Deposit.DepositType.Osmium)
                {
                    resourceIcon = PlanetScreen.instance.osmiumIcon;
                }
                // A red tint marks resources already shared with the partner. Clicking those opens
                // a cancel dialog instead of toggling them in the offer.
                if (Level.races[race].strategicResourcesForTrade[i].sharedWith.Contains(this.otherRace))
                {
                    SpriteBatchXNA.Draw(resourceIcon, strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.Red);
                    strategicResourceButton.Draw(Microsoft.Xna.Framework.Color.Red, Microsoft.Xna.Framework.Color.Red, i + 1);
                }
                else
                {
                    SpriteBatchXNA.Draw(resourceIcon, strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.White);
                    strategicResourceButton.Draw(i + 1);

                }
                // On hover the icon is redrawn in white with a label. The label reads "Cancel
                // Sharing" for shared resources and "Add ... to Offer" or "to Demands" for the
                // rest, and enemyWindow chooses between the last two.
                if (strategicResourceButton.Contains(MouseHandler.x, MouseHandler.y))
                {
                    mouseoveredStrategicResource = i;
                    if (Level.races[race].strategicResourcesForTrade[i].sharedWith.Contains(this.otherRace))
                    {
                        SpriteBatchXNA.Draw(resourceIcon, strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.White);
                        strategicResourceButton.Draw(i + 1);
                        Shared.DrawTextInBox(10, true, "Cancel Sharing of " + Deposit.name[(int)Level.races[race].strategicResourcesForTrade[i].type], this.strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.Red, Shared.CentreAxis.bothAxes, true);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(resourceIcon, strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.White);
                        strategicResourceButton.Draw(i + 1);
                        if (!enemyWindow)
                        {
                            Shared.DrawTextInBox(10, true, "Add " + Deposit.name[(int)Level.races[race].strategicResourcesForTrade[i].type] + " to Offer", this.strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.Green, Shared.CentreAxis.bothAxes, true);
                        }
                        else
                        {
                            Shared.DrawTextInBox(10, true, "Add " + Deposit.name[(int)Level.races[race].strategicResourcesForTrade[i].type] + " to Demands", this.strategicResourceButton.bounds, Microsoft.Xna.Framework.Color.Green, Shared.CentreAxis.bothAxes, true);
                        }
                    }
                }

                topLeftX += this.strategicResourceButton.bounds.Width;
                topLeftX += (this.strategicResourceButton.bounds.Width / 10);

                // Same wrap rule as in DrawAdditiveElements. Right is that of the header moved to
                // the row start just above.
                if (topLeftX + this.strategicResourceButton.bounds.Width > this.technologyButton.bounds.Right || i == Level.races[race].strategicResourcesForTrade.Count - 1)
                {
                    topLeftX = regularX;
                    topLeftY += this.strategicResourceButton.bounds.Height;
                    topLeftY += (this.strategicResourceButton.bounds.Height / 10);
                }
            }

            //Button: "Offer Technologies"
            this.technologyButton.grayedOut = false;
            this.technologyButton.Move(topLeftX, topLeftY);
            this.technologyButton.AddText(14, true, "Offer Technology:", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, true);
            if (enemyWindow)
            {
                this.technologyButton.text = "Request Technology:";
            }
            // The header says "No Tradeable Technologies" and is greyed out when Activate produced
            // an empty list.
            if (technologyListTotal.Count == 0)
            {
                technologyButton.text = "No Tradeable Technologies";
                technologyButton.grayedOut = true;
            }
            this.technologyButton.Draw(3);




            topLeftY += this.technologyButton.bounds.Height;
            topLeftY += this.technologyButton.bounds.Height / 3;

            // draw every technology to offer
            for (int i = 0; i < this.technologyListTotal.Count; i++)
            {
                this.technologyButton.Move(topLeftX, topLeftY);

                // Picked rows are drawn as activated. Hover is forced through containmentOverride
                // and recorded in techOvered.
                if (this.technologiesInOffer.Contains(this.technologyListTotal[i]))
                {
                    this.technologyButton.activated = true;
                }
                else
                {
                    this.technologyButton.activated = false;
                }

                this.technologyButton.containmentOverride = technologyButton.Contains(MouseHandler.x, MouseHandler.y);
                if (this.technologyButton.containmentOverride)
                {
                    this.techOvered = i;
                }
                this.technologyButton.text = "";
                // Each row gets its own ID, 100 + i.
                this.technologyButton.Draw(100 + i);
                Shared.DrawText(12, false, this.technologyListTotal[i].name, new Microsoft.Xna.Framework.Vector2(this.technologyButton.bounds.X + this.technologyButton.bounds.Width * 0.15f, this.technologyButton.bounds.Center.Y), Microsoft.Xna.Framework.Color.White, Shared.CentreAxis.yAxis);
                // The research point cost is drawn right-aligned at 82% of the row width. The name
                // is drawn at 15%, leaving room for the "?" at the row's left.
                Shared.DrawText(10, true, "(" + this.technologyListTotal[i].researchPointCost + " RP)", new Microsoft.Xna.Framework.Vector2(this.technologyButton.bounds.X + this.technologyButton.bounds.Width * 0.82f, this.technologyButton.bounds.Center.Y), Microsoft.Xna.Framework.Color.White, Shared.CentreAxis.yAxis);

                // The "?" uses the same position as the row, and its own hit test sets
                // techQuestionMarkOvered.
                this.technologyInfoButton.Move(topLeftX, topLeftY);

                this.technologyInfoButton.containmentOverride = technologyInfoButton.Contains(MouseHandler.x, MouseHandler.y);
                this.technologyInfoButton.AddText(12, true, "?", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
                if (this.technologyInfoButton.Contains(MouseHandler.x, MouseHandler.y))
                {
                    this.techQuestionMarkOvered = i;
                }
                this.technologyInfoButton.Draw(100 + i);
                // While any tutorial is queued, the "?" hover is cleared, so a click toggles the
                // row instead of opening the info window.
                if (TutorialPopup.tutorials.Count > 0)
                {
                    this.techQuestionMarkOvered = -1;
                }

                // techtut is given the bounds of the first technology row.
                if (i == 0)
                {
                    this.techtut.bounds = this.technologyButton.bounds;
                }

                // Same row spacing as in DrawAdditiveElements: the button height plus 4 UI units.
                topLeftY += this.technologyButton.bounds.Height + (int)(4.0f * Shared.uiScale);
            }
        }

        #endregion
    }
}
