/*
 * Builds and draws the side panel of the diplomacy screen where a race attaches threats and
 * demands to a deal with another race, and turns clicks into changes to that selection. Activate
 * reads the game state in Level and the current DiplomacyScreen deal to fill the lists of recent
 * threats, available threats, coercions and star claims. It drops any option that matches one of
 * the race's recent threats, and seeds offeredThreats from the deal. Draw lays the lists out
 * inside a stencil-clipped, scrolling mask and records which entry's button is under the mouse in
 * mouseoverThreat. HandleInput uses that field to toggle entries in offeredThreats, so a frame's
 * Draw must run before its HandleInput for a click to land on the right entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static Predestination.GraphicsStates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predestination
{
    /// <summary>
    /// Side window of the diplomacy screen that slides in from the right edge; its lists are only
    /// valid after Activate has run for a pair of races.
    /// </summary>
    public class DiplomacyScreenCoercionWindow : Window
    {
        /// <summary>
        /// Clipping region for the scrolling list; it is pinned to the window's bottom-left corner
        /// and drawn into the stencil buffer each frame, and the scrollbar is built against it.
        /// </summary>
        private ColouredUIElement modulePanelMask;
        public ColouredUIElement header;
        public ColouredUIElement button;
        public ColouredUIElement fatbutton;
        public ColouredUIElement smallbutton;
        public ColouredUIElement footer;
        public ColouredUIElement peaceTreatyButton;
        /// <summary>
        /// Threats this window's race issued earlier whose raceThreatened is otherRace; they are
        /// drawn greyed out, with the turns they stay in effect instead of an add button.
        /// </summary>
        public List<Diplomacy.Threat> recentThreatsAgainstOtherRace;
        public List<Diplomacy.Threat> availableThreats;
        public List<Diplomacy.Threat> availableCoercions;
        public List<Diplomacy.Threat> availableStarClaims;
        /// <summary>
        /// The player's current selection. Activate rebuilds it from the deal's demandCoercions,
        /// and a click adds or removes the hovered entry. Changes are signalled through
        /// bottomWindow.offerChanged; they are not written into the deal here.
        /// </summary>
        public List<Diplomacy.Threat> offeredThreats;
        public bool war;
        /// <summary>
        /// Set during Draw to the entry whose small button is under the mouse, and cleared at the
        /// start of every Draw; HandleInput reads it on the next click.
        /// </summary>
        public Diplomacy.Threat mouseoverThreat;

        public ColouredUIElement treatyTypeBox;
        public ColouredUIElement treatyTypeBoxheader;
        public ColouredUIElement treatyBox;

        public ColouredUIElement allianceIcon;
        public ColouredUIElement nonaggressionIcon;
        public ColouredUIElement peaceIcon;
        public ColouredUIElement researchIcon;
        public ColouredUIElement warIcon;
        public ColouredUIElement warIcon2;
        public ColouredUIElement sensorsIcon;
        public ColouredUIElement tradeIcon;
        public ColouredUIElement diplomatAdvisor2;

        /// <summary>
        /// Index into Level.races of the race issuing threats; otherRace is the race being
        /// threatened or coerced.
        /// </summary>
        public int race;
        public int otherRace;
        public bool enemyWindow;
        public bool changedOffer;
        private int listHeight = 1000;
        public int topLeftX;
        public int topLeftY;

        /// <summary>
        /// Confirmation dialogs are built once and then polled and drawn every frame; a CONFIRM
        /// result is acted on in HandleInput.
        /// </summary>
        public DialogPopup confirmBreakTreaty;
        public DialogPopup confirmWarDeclaration;

        /// <summary>
        /// Treaty that a confirmed break applies to; if it is still null when the dialog is
        /// confirmed, nothing happens.
        /// </summary>
        public Diplomacy.Treaty breakTreaty;

        /// <summary>
        /// Two positions for the window: on screen, and parked just past the right screen edge.
        /// </summary>
        private Rectangle activeBounds;
        private Rectangle inactiveBounds;

        public Scrollbar scrollbar;

        /// <summary>
        /// Creates every reusable UI element once; DrawThreat repositions and retexts the same
        /// element instances for each list entry instead of allocating per entry.
        /// </summary>
        public DiplomacyScreenCoercionWindow(string windowName, int topLeftX, int topLeftY, int width, int height)
        : base("DiplomacyOptions", topLeftX, topLeftY, width, height)
        {
            this.topLeftX = topLeftX;
            this.topLeftY = topLeftY;

            // The mask is created with its top at the window's bottom edge, then moved up by its
            // own height so its bottom lines up with the window bottom.
            modulePanelMask = new ColouredUIElement("", "\\DiplomacyScreen\\panelmask", "", bounds.Left, bounds.Bottom);
            modulePanelMask.MoveBy(0, -modulePanelMask.bounds.Height);

            // The scrollbar takes its scroll range from the mask; Activate rebuilds it and picks
            // its side.
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

            header = new ColouredUIElement("DiplomacyScreen\\Tech Button", 0, 0);
            footer = new ColouredUIElement("DiplomacyScreen\\Info Footer", 0, 0);
            button = new ColouredUIElement("DiplomacyScreen\\Button", 0, 0);
            fatbutton = new ColouredUIElement("DiplomacyScreen\\Fatbutton", 0, 0);
            smallbutton = new ColouredUIElement("DiplomacyScreen\\SmallButton", 0, 0);
            peaceTreatyButton = new ColouredUIElement("DiplomacyScreen\\SmallButton", 0, 0);
            treatyTypeBox = new ColouredUIElement("", "Tax Numberbox", "", 0, 0);
            treatyTypeBoxheader = new ColouredUIElement("", "Diplomacy Threat Header", "", 0, 0);
            // Background box behind each entry; DrawThreat overwrites its bounds for every entry
            // it draws.
            treatyBox = new ColouredUIElement("", "\\ShipDesign Background", "", topLeftX, topLeftY);

            // Icons start at -200,-200, off screen, and are moved into place by DrawThreat only
            // for the entry that uses them.
            allianceIcon = new ColouredUIElement("RadialMenus\\Military Alliance Button", -200, -200);
            nonaggressionIcon = new ColouredUIElement("RadialMenus\\Planet Bomb Button", -200, -200);
            peaceIcon = new ColouredUIElement("RadialMenus\\Planet Enter Button", -200, -200);
            researchIcon = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);
            warIcon = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
            sensorsIcon = new ColouredUIElement("RadialMenus\\Planet Scan Button", -200, -200);
            tradeIcon = new ColouredUIElement("RadialMenus\\Map Button Resource", -200, -200);
            warIcon2 = new ColouredUIElement("RadialMenus\\Demolish Button", -200, -200);
            diplomatAdvisor2 = new ColouredUIElement("RadialMenus\\Info Button", -200, -200);

            // Dialog image is diplomatAdvisor2; the war dialog below uses warIcon2, not warIcon,
            // which DrawThreat moves every time it draws a war threat.
            confirmBreakTreaty = new DialogPopup(true, false, false);
            confirmBreakTreaty.AddTitle("Really Break Treaty?", 16, true);
            confirmBreakTreaty.AddImage(diplomatAdvisor2, false, new Vector2(0.1f, 0.1f));
            confirmBreakTreaty.AddText("If you break this treaty, it may affect your diplomatic standing with the other race and may affect how they treat you in the future. If you get a reputation for breaking treaties, the other races will be less likely to deal with you.", 12, true, 0.05f, 0.85f);
            confirmBreakTreaty.AddButtons("Yes", "Cancel");

            confirmWarDeclaration = new DialogPopup(true, false, false);
            confirmWarDeclaration.AddTitle("Really Declare War?", 16, true);
            confirmWarDeclaration.AddImage(warIcon2, false, new Vector2(0.1f, 0.1f));
            confirmWarDeclaration.AddText("If you declare war, all other treaties will be immediately broken and diplomatic contact will be cut off for the first 10 turns of the war. Declaring war before launching an attack on the enemy is considered good form and does not incurr a diplomatic penalty with other races.", 12, true, 0.05f, 0.85f);
            confirmWarDeclaration.AddButtons("Yes", "Cancel");

            // Parked just past the right screen edge and centred vertically, e.g. with screen
            // height 1080 and image height 600, Y = (1080 - 600) / 2 = 240.
            inactiveBounds.X = GameOptions.screenWidth + 1;
            inactiveBounds.Y = (GameOptions.screenHeight - background.whiteImage.Height) / 2;
            inactiveBounds.Width = background.whiteImage.Width;
            inactiveBounds.Height = background.whiteImage.Height;

            // Only 75% of the scaled image width is pulled onto the screen, e.g. width 400 at
            // uiScale 1 on a 1920-wide screen gives X = 1920 - 300 = 1620; the width and height
            // fields keep the unscaled image size.
            activeBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * 0.75f * Shared.uiScale);
            activeBounds.Y = inactiveBounds.Y;
            activeBounds.Width = inactiveBounds.Width;
            activeBounds.Height = inactiveBounds.Height;

            // The window starts at its on-screen position; inactiveBounds is not applied here.
            this.bounds = activeBounds;
            this.finalBounds = activeBounds;
        }

        /// <summary>
        /// Rebuilds every list from the current game state for the race pair. It is also called by
        /// Refresh and after a confirmed treaty break, and each call replaces offeredThreats, so
        /// any toggled selection that is not in the deal is dropped.
        /// </summary>
        public void Activate(int raceID, int otherRaceID)
        {
            race = raceID;
            otherRace = otherRaceID;

            // Recent threats are filtered to those aimed at otherRace; the same objects stay in
            // the race's recentThreats list, which DrawThreat relies on when it greys entries out.
            recentThreatsAgainstOtherRace = new List<Diplomacy.Threat>();

            for (int i = 0; i < Level.races[race].recentThreats.Count; i++)
            {
                if (Level.races[race].recentThreats[i].raceThreatened == otherRace)
                {
                    recentThreatsAgainstOtherRace.Add(Level.races[race].recentThreats[i]);
                }
            }

            // availableStarClaims is created empty here, and Activate adds nothing to it.
            availableThreats = new List<Diplomacy.Threat>();
            availableCoercions = new List<Diplomacy.Threat>();
            availableStarClaims = new List<Diplomacy.Threat>();

            // A war threat is offered only while the two races are not at war, and only if no
            // equal war threat is among the race's recent threats.
            bool atWar = Level.RacesAtWar(race, otherRace);

            if (!atWar)
            {
                Diplomacy.Threat newThreat = new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatDeclareWar, race, otherRace, -1, null);

                if (ThreatComparison(newThreat, Level.races[race].recentThreats) == false)
                {
                    availableThreats.Add(newThreat);
                }
            }

            // Own treaties with otherRace become cancel threats, skipping War-type entries. i is
            // the treaty's index in this race's treaty list, so the threat refers to that list
            // position.
            for (int i = 0; i < Level.races[race].treaties.Count; i++)
            {
                if (Level.races[race].treaties[i].raceOfReceiver == otherRace)
                {
                    if (Level.races[race].treaties[i].type != Diplomacy.Treaty.TreatyType.War)
                    {
                        Diplomacy.Threat newThreat = new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatCancelTreaty, race, otherRace, i, Level.races[race].treaties[i]);

                        if (ThreatComparison(newThreat, Level.races[race].recentThreats) == false)
                        {
                            availableThreats.Add(newThreat);
                        }
                    }
                }
            }

            // Treaties held in otherRace's list with this race as receiver give the variant threat
            // type; the index i here points into otherRace's list, not this race's list.
            for (int i = 0; i < Level.races[otherRace].treaties.Count; i++)
            {
                if (Level.races[otherRace].treaties[i].raceOfReceiver == race)
                {
                    if (Level.races[otherRace].treaties[i].type != Diplomacy.Treaty.TreatyType.War)
                    {
                        Diplomacy.Threat newThreat = new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea, race, otherRace, i, Level.races[otherRace].treaties[i]);

                        if (ThreatComparison(newThreat, Level.races[race].recentThreats) == false)
                        {
                            availableThreats.Add(newThreat);
                        }
                    }
                }
            }

            // Scans every race's treaties for ones that involve otherRace and not this race, so
            // the player can demand that otherRace break a treaty with a third party; War-type
            // treaties are skipped. Matches are not checked against each other, only against
            // recent threats.
            for (int i = 0; i < Level.races.Count; i++)
            {
                for (int j = 0; j < Level.races[i].treaties.Count; j++)
                {
                    if (Level.races[i].treaties[j].raceOfReceiver != race && Level.races[i].treaties[j].raceOfInitiator != race &&
                        (Level.races[i].treaties[j].raceOfReceiver == otherRace || Level.races[i].treaties[j].raceOfInitiator == otherRace))
                    {
                        if (Level.races[i].treaties[j].type != Diplomacy.Treaty.TreatyType.War)
                        {
                            Diplomacy.Threat newThreat = new Diplomacy.Threat(Diplomacy.Threat.ThreatType.CoercionBreakTreaty, race, otherRace, -1, Level.races[i].treaties[j]);

                            if (ThreatComparison(newThreat, Level.races[race].recentThreats) == false)
                            {
                                availableCoercions.Add(newThreat);
                            }
                        }
                    }
                }
            }

            // For every third race at war with otherRace, offers a demand that otherRace make
            // peace with it; the third race's index is the fourth constructor argument.
            for (int i = 0; i < Level.races.Count; i++)
            {
                if (i == race) continue;
                if (i == otherRace) continue;

                if (Level.RacesAtWar(otherRace, i) == true)
                {
                    Diplomacy.Threat newThreat = new Diplomacy.Threat(Diplomacy.Threat.ThreatType.CoercionMakePeace, race, otherRace, i, null);

                    if (ThreatComparison(newThreat, Level.races[race].recentThreats) == false)
                    {
                        availableCoercions.Add(newThreat);
                    }
                }
            }

            // A stop-spying demand appears only when RaceSpyingOn reports at least one spy;
            // DrawThreat calls it again with different flags to get the count it shows.
            int spies = Level.RaceSpyingOn(otherRace, race, true, false);

            if (spies > 0)
            {
                Diplomacy.Threat newThreat = new Diplomacy.Threat(Diplomacy.Threat.ThreatType.CoercionStopSpying, race, otherRace, -1, null);

                if (ThreatComparison(newThreat, Level.races[race].recentThreats) == false)
                {
                    availableCoercions.Add(newThreat);
                }
            }

            // Seeds the selection from the deal already on the diplomacy screen, if any.
            offeredThreats = new List<Diplomacy.Threat>();

            if (DiplomacyScreen.instance.deal != null)
            {
                Diplomacy.Deal deal = DiplomacyScreen.instance.deal;

                // Each demand in the deal is matched field by field against the freshly built
                // options. A match replaces the new option with the deal's own object and adds
                // that object to offeredThreats, so both lists hold the same instance and the
                // Contains test in DrawThreat finds it. A deal entry that matches nothing is not
                // carried into offeredThreats.
                for (int i = 0; i < deal.demandCoercions.Count; i++)
                {
                    for (int j = 0; j < availableThreats.Count; j++)
                    {
                        bool sameThreat = ThreatComparison(availableThreats[j], deal.demandCoercions[i]);

                        if (sameThreat == true)
                        {
                            availableThreats[j] = deal.demandCoercions[i];
                            offeredThreats.Add(deal.demandCoercions[i]);
                        }
                    }

                    for (int j = 0; j < availableCoercions.Count; j++)
                    {
                        if (ThreatComparison(availableCoercions[j], deal.demandCoercions[i]) == true)
                        {
                            availableCoercions[j] = deal.demandCoercions[i];
                            offeredThreats.Add(deal.demandCoercions[i]);
                        }
                    }
                }
            }

            // The scrollbar sits on the left when this window is for the local player's race and
            // on the right otherwise.
            if (raceID == Level.myRace)
            {
                scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.LeftWithAngle);
            }
            else
            {
                scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.RightWithAngle);
            }
                 
            this.activated = true;
        }

        /// <summary>
        /// Field-by-field equality of two threats, including turnsEffective. The treaty field is
        /// compared with the != operator on the Treaty values, and the result is false as soon as
        /// any one field differs.
        /// </summary>
        private static bool ThreatComparison(Diplomacy.Threat threat1, Diplomacy.Threat threat2)
        {
            bool equal = true;

            if (threat1.type != threat2.type)
            {
                equal = false;
            }

            if (threat1.coercionBreakTreaty != threat2.coercionBreakTreaty)
            {
                equal = false;
            }

            if (threat1.coercionMakePeaceRaceID != threat2.coercionMakePeaceRaceID)
            {
                equal = false;
            }

            if (threat1.effectRace != threat2.effectRace)
            {
                equal = false;
            }

            if (threat1.raceOfThreatener != threat2.raceOfThreatener)
            {
                equal = false;
            }

            if (threat1.raceThreatened != threat2.raceThreatened)
            {
                equal = false;
            }

            if (threat1.threatTreatyCancelIndex != threat2.threatTreatyCancelIndex)
            {
                equal = false;
            }

            if (threat1.turnsEffective != threat2.turnsEffective)
            {
                equal = false;
            }


            return equal;
        }

        /// <summary>
        /// Returns true if threat1 matches any entry of threatList. The fields are the same as in
        /// the pairwise overload except turnsEffective, so a recent threat still blocks a new one
        /// however long it has left to run. An empty list gives false.
        /// </summary>
        private static bool ThreatComparison(Diplomacy.Threat threat1, List<Diplomacy.Threat> threatList)
        {
            for (int i = 0; i < threatList.Count; i++)
            {
                Diplomacy.Threat threat2 = threatList[i];
                bool equal = true;

                if (threat1.type != threat2.type)
                {
                    equal = false;
                }

                if (threat1.coercionBreakTreaty != threat2.coercionBreakTreaty)
                {
                    equal = false;
                }

                if (threat1.coercionMakePeaceRaceID != threat2.coercionMakePeaceRaceID)
                {
                    equal = false;
                }

                if (threat1.effectRace != threat2.effectRace)
                {
                    equal = false;
                }

                if (threat1.raceOfThreatener != threat2.raceOfThreatener)
                {
                    equal = false;
                }

                if (threat1.raceThreatened != threat2.raceThreatened)
                {
                    equal = false;
                }

                if (threat1.threatTreatyCancelIndex != threat2.threatTreatyCancelIndex)
                {
                    equal = false;
                }

                if (equal == true)
                {
                    return true;
                }
            }

            

            // Reached only when no entry matched, including when the list is empty.
            return false;
        }

        /// <summary>
        /// Rebuilds from the stored race pair; it requires a prior Activate, because race and
        /// otherRace default to 0.
        /// </summary>
        public void Refresh()
        {
            Activate(race, otherRace);
        }

        /// <summary>
        /// Processes one frame of mouse input and always returns an empty string. mouseoverThreat
        /// comes from the last Draw, so the order of Draw and HandleInput decides which entry a
        /// click toggles.
        /// </summary>
        public string HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            // Any press inside the window marks the menu as interacted with; the check itself does
            // not consume the click.
            if (this.bounds.Contains(x, y) == true)
            {
                if (click == true || leftmousedown == true || rightclick == true || rightmousedown == true)
                {
                    Shared.interactedWithMenu = true;
                }
            }
            // Both dialogs are polled every frame, even when hidden, so each can report its result
            // on the frame it is confirmed.
            DialogResult confirmResult = confirmBreakTreaty.HandleInput();

            if (confirmResult == DialogResult.CONFIRM)
            {
                // Breaking a treaty writes the result text into the bottom window's response, then
                // re-runs Activate so the broken treaty's options disappear; that re-run also
                // resets offeredThreats to the deal's contents.
                if (breakTreaty != null)
                {
                    DiplomacyScreen.instance.bottomWindow.responseMessage = Diplomacy.BreakTreaty(breakTreaty, race, otherRace);
                    Activate(race, otherRace);
                    DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                }
            }

            // Declaring war does not re-run Activate, so the lists keep their state until the next
            // Activate or Refresh.
            DialogResult warResult = confirmWarDeclaration.HandleInput();

            if (warResult == DialogResult.CONFIRM)
            {
                Diplomacy.DeclareWar(race, otherRace, false);
            }

            // Clicks only count inside the scroll mask, so entries scrolled outside the visible
            // area cannot be toggled.
            if (modulePanelMask.Contains(x, y) == true)
            {
                if (click == true)
                {
                    // mouseoverThreat is never set for greyed-out recent threats, so those entries
                    // cannot be toggled.
                    if (mouseoverThreat != null)
                    {
                        // A click toggles membership: a hovered entry already selected is removed,
                        // otherwise it is added. Both paths flag the bottom window so the offer is
                        // re-evaluated.
                        if (offeredThreats.Contains(mouseoverThreat) == true)
                        {
                            offeredThreats.Remove(mouseoverThreat);
                            DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                        }
                        else
                        {
                            offeredThreats.Add(mouseoverThreat);
                            DiplomacyScreen.instance.bottomWindow.offerChanged = true;
                        }
                    }
                }
            }

            return "";
        }

        private void AddTechnologyToOffer(Technology technology)
        {
        }
        
        /// <summary>
        /// Snaps bounds to the planet screen resource window's final rectangle and also animates
        /// toward that same rectangle, then marks the window as closing.
        /// </summary>
        public override void Close(int frames)
        {
            this.bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);

            AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));

            closing = true;
        }
        /// <summary>
        /// Keeps the mask glued to the window's bottom-left corner while the window moves, before
        /// the base animation step runs.
        /// </summary>
        public override void Animate()
        {
            modulePanelMask.Move(bounds.X, bounds.Bottom - modulePanelMask.bounds.Height);
            base.Animate();
        }
        /// <summary>
        /// Draws one frame. The order matters: the stencil mask first, then the clipped list, the
        /// scrollbar, a pass that leaves the sprite batch in plain alpha-blend, and finally the
        /// dialogs, so the dialogs sit on top and are not clipped.
        /// </summary>
        public void Draw(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            // Cleared here so only an entry that is hovered during this frame's drawing can be
            // clicked.
            mouseoverThreat = null;
            // Recomputes the mask from the current bounds, as Animate does, so the clip follows
            // the window even on frames where Animate did not run.
            modulePanelMask.bounds = new Rectangle(bounds.X, bounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
            DrawModulePanelMask();
            ColouredUIElement.ResetScrollbar();
            DrawColouredUIElements(alphaRed, alphaWhite);
            scrollbar.Draw(alphaWhite);
            // Ends the stencil-clipped batch, so the dialogs drawn next are not limited to the
            // list area.
            DrawAdditiveElements(alphaRed, alphaWhite);
            DrawWindows(alpha, ref alphaWhite, ref alphaRed, ref alphauiColour);
        }

        /// <summary>
        /// Runs an empty additive batch and then restarts the batch as DrawAlphaBlend; in effect it
        /// switches drawing back to plain alpha blending with no stencil state.
        /// </summary>
        void DrawAdditiveElements(Color alphaRed, Color alphaWhite)
        {
            SpriteBatchXNA.End();

            SpriteBatchXNA.Begin(State.DrawAdditive, SpriteSortMode.Deferred);

            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(State.DrawAlphaBlend, SpriteSortMode.Deferred);
        }

        /// <summary>
        /// Draws both confirmation dialogs every frame; their own state decides whether anything
        /// shows.
        /// </summary>
        public void DrawWindows(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
        {
            confirmBreakTreaty.Draw();
            confirmWarDeclaration.Draw();
        }

        /// <summary>
        /// Writes the mask shape into the stencil buffer and leaves the sprite batch open in
        /// StencilUseAlphaBlend, so everything drawn until the batch is next ended is tied to that
        /// stencil.
        /// </summary>
        void DrawModulePanelMask()
        {
            SpriteBatchXNA.End();
            // The stencil is cleared to 0 first, so that only this frame's mask shape remains in
            // it.
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            // The alpha-test effect lets the mask texture's shape, not its whole rectangle, decide
            // which pixels it writes to the stencil.
            SpriteBatchXNA.Begin(State.StencilMaskDraw, SpriteSortMode.Deferred, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(State.StencilUseAlphaBlend, SpriteSortMode.Deferred);
        }

        /// <summary>
        /// Stacks the four sections top to bottom from a running y. Each section has a heading only
        /// if its list is non-empty, and each entry advances y by the height DrawThreat returns
        /// plus a fixed gap.
        /// </summary>
        void DrawColouredUIElements(Color alphaRed, Color alphaWhite)
        {
            // One header element is reused for every heading; parenting it to the mask ties it to
            // the clipped scroll area.
            header.parent = modulePanelMask;
            header.mouseoverOnActivatedAndMouseover = true;
            header.mouseoverOnActivated = false;

            // x is indented 56 scaled pixels from the window's stored top-left, and y moves up as
            // the list scrolls, so content scrolls by shifting every entry.
            int x = this.topLeftX + (int)(56 * Shared.uiScale);
            int y = topLeftY - this.scrollbar.moduleListScrollOffset;

            header.Move(x, y);
            header.activated = true;

            // Heading advance example with header height 30: y grows by 30 + 30/3 = 40. The later
            // sections also add a half-header gap of 15 above their heading, which this first
            // section does not.
            if (recentThreatsAgainstOtherRace.Count > 0)
            {
                header.Move(x, y);
                header.AddText(14f, true, "Recent Threats & Coercions:", Color.White, Color.White, true);
                header.Draw(1);

                y += header.bounds.Height;
                y += header.bounds.Height / 3;
            }

            // After each entry, y moves by one header height plus 4 scaled pixels; at uiScale 1
            // with header height 30, that is 34 beyond what DrawThreat returned.
            for (int i = 0; i < recentThreatsAgainstOtherRace.Count; i++)
            {
                y = DrawThreat(recentThreatsAgainstOtherRace[i], x, y, i + 1);
                
                y += header.bounds.Height + (int)(4 * Shared.uiScale);
            }

            if (availableThreats.Count > 0)
            {
                y += header.bounds.Height / 2;
                header.Move(x, y);
                header.AddText(14f, true, "Issue Threats:", Color.White, Color.White, true);
                header.Draw(2);

                y += header.bounds.Height;
                y += header.bounds.Height / 3;
            }

            for (int i = 0; i < availableThreats.Count; i++)
            {
                y = DrawThreat(availableThreats[i], x, y, i + 200);
                
                y += header.bounds.Height + (int)(4 * Shared.uiScale);
            }

            if (availableCoercions.Count > 0)
            {
                y += header.bounds.Height / 2;
                header.Move(x, y);
                header.AddText(14f, true, "Make Demands:", Color.White, Color.White, true);
                header.Draw(0);

                y += header.bounds.Height;
                y += header.bounds.Height / 3;
            }

            for (int i = 0; i < availableCoercions.Count; i++)
            {
                y = DrawThreat(availableCoercions[i], x, y, i + 400);

                y += header.bounds.Height + (int)(4 * Shared.uiScale);
            }

            // This section is empty unless some other code fills availableStarClaims after
            // Activate.
            if (availableStarClaims.Count > 0)
            {
                y += header.bounds.Height / 2;
                header.Move(x, y);
                header.AddText(14f, true, "Claim Star Systems:", Color.White, Color.White, true);
                header.Draw(0);

                y += header.bounds.Height;
                y += header.bounds.Height / 3;
            }

            for (int i = 0; i < availableStarClaims.Count; i++)
            {
                
                y = DrawThreat(availableStarClaims[i], x, y, i + 600);

                y += header.bounds.Height + (int)(4 * Shared.uiScale);
            }
        }

        /// <summary>
        /// Draws one entry as a title tab over a box holding an icon, description text and an
        /// Add/Remove button, and returns y plus the box height; the caller adds the title height
        /// gap. Every threat type that reaches this method must set treatyIcon, because its bounds
        /// are read unconditionally further down.
        /// </summary>
        int DrawThreat(Diplomacy.Threat threat, int x, int y, int id)
        {
            ColouredUIElement treatyIcon = null;
            // The shared title element's text is reset for each entry before one of the type
            // branches below sets it.
            treatyTypeBoxheader.AddText(10, true, "", Color.White, Color.White, true);
            fatbutton.mouseoverOnActivated = true;

            string description = "";

            // For a break-treaty demand, the treaty's third party is its initiator unless the
            // initiator is otherRace, in which case it is the receiver.
            if (threat.type == Diplomacy.Threat.ThreatType.CoercionBreakTreaty)
            {
                int otherTreatyRace = threat.coercionBreakTreaty.raceOfInitiator;

                if (otherTreatyRace == otherRace)
                {
                    otherTreatyRace = threat.coercionBreakTreaty.raceOfReceiver;
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Alliance)
                {
                    treatyIcon = allianceIcon;
                    treatyTypeBoxheader.text = "Cancel Alliance With " + Level.races[otherTreatyRace].properName;
                    description = "Persuade " + Level.races[otherRace].properName + " to cancel their Alliance with " + Level.races[otherTreatyRace].properName + ". They value this alliance highly, so you'll have to make it worth their while.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Peace)
                {
                    treatyIcon = peaceIcon;
                    treatyTypeBoxheader.text = "Cancel Peace Treaty With " + Level.races[otherTreatyRace].properName;
                    description = "Persuade " + Level.races[otherRace].properName + " to cancel their Peace Treaty with " + Level.races[otherTreatyRace].properName + ". This treaty provides military stability, so you'll have to offer something good in return.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Research)
                {
                    treatyIcon = researchIcon;
                    treatyTypeBoxheader.text = "Cancel Research Agreement With " + Level.races[otherTreatyRace].properName;
                    description = "Persuade " + Level.races[otherRace].properName + " to cancel their Research Agreement with " + Level.races[otherTreatyRace].properName + ". This will slow down their scientific advancement, but they may be willing to do it in exchange for some new technologies.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Sensors)
                {
                    treatyIcon = sensorsIcon;
                    treatyTypeBoxheader.text = "Cancel Sensor Treaty With " + Level.races[otherTreatyRace].properName;
                    description = "Persuade " + Level.races[otherRace].properName + " to cancel their Sensor Treaty with " + Level.races[otherTreatyRace].properName + ". This will limit their expansion into new territories and could cause a diplomatic incident for them, but they seem willing for the right price.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Trade)
                {
                    treatyIcon = tradeIcon;
                    treatyTypeBoxheader.text = "Cancel Trade Agreement With " + Level.races[otherTreatyRace].properName;
                    description = "Persuade " + Level.races[otherRace].properName + " to cancel their Trade Agreement with " + Level.races[otherTreatyRace].properName + ". This treaty brings in substantial economic gains, but they may be willing to cancel it in exchange for something of immediate use to their empire.";
                }


            }

            // Both cancel-threat variants carry the threatened treaty in coercionBreakTreaty, and
            // its type picks the icon and text. A treaty type with no branch here leaves
            // treatyIcon null.
            if (threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty || threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
            {
                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Alliance)
                {
                    treatyIcon = allianceIcon;
                    treatyTypeBoxheader.text = "Threaten to Cancel Alliance";
                    description = "Threaten to cancel your Alliance with " + Level.races[otherRace].properName + " if they don't accept your proposal. This will add weight to your offer if they value the alliance, but the threat will not be soon forgotten. If they reject your offer, the alliance will be automatically terminated.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Peace)
                {
                    treatyIcon = peaceIcon;
                    treatyTypeBoxheader.text = "Threaten to Cancel Peace Treaty";
                    description = "Threaten to cancel your Peace Treaty with " + Level.races[otherRace].properName + " if they don't accept your proposal. This will add weight to your offer if they want to avert the possibility of war with your empire, but the threat will be remembered. If they reject your offer, the treaty will be automatically terminated.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Research)
                {
                    treatyIcon = researchIcon;
                    treatyTypeBoxheader.text = "Threaten to Cancel Research Agreement";
                    description = "Threaten to cancel your Research Agreement with " + Level.races[otherRace].properName + " if they don't accept your proposal. This will add weight to your offer if they value the treaty, but the threat will be remembered. If they reject your offer, the treaty will be automatically terminated.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Sensors)
                {
                    treatyIcon = sensorsIcon;
                    treatyTypeBoxheader.text = "Threaten to Cancel Sensor Treaty";
                    description = "Threaten to cancel your Sensor Treaty with " + Level.races[otherRace].properName + " if they don't accept your proposal. This will add weight to your offer if they value the treaty, but the threat will be remembered. If they reject your offer, the treaty will be automatically terminated.";
                }

                if (threat.coercionBreakTreaty.type == Diplomacy.Treaty.TreatyType.Trade)
                {
                    treatyIcon = tradeIcon;
                    treatyTypeBoxheader.text = "Threaten to Cancel Trade Agreement";
                    description = "Threaten to cancel your Trade Agreement with " + Level.races[otherRace].properName + " if they don't accept your proposal. This will add weight to your offer if they value the treaty, but the threat will be remembered. If they reject your offer, the treaty will be automatically terminated.";
                }
            }

            // The war threat carries no treaty, so only its type is checked.
            if (threat.type ==  Diplomacy.Threat.ThreatType.ThreatDeclareWar)
            {
                treatyIcon = warIcon;
                treatyTypeBoxheader.text = "Threaten to Declare War";
                description = "Threaten to declare war on " + Level.races[otherRace].properName + " if they don't accept your proposal. This will add some serious weight to your offer if you outmatch them militarily but will make them more wary of your intentions. If they reject your offer, war will be automatically declared and diplomatic contact will end.";
            }

            // Counted for every entry but only shown in the stop-spying text.
            int spies = Level.RaceSpyingOn(otherRace, race, false, false);

            if (threat.type == Diplomacy.Threat.ThreatType.CoercionStopSpying)
            {
                treatyIcon = sensorsIcon;
                treatyTypeBoxheader.text = "Demand " + Level.races[otherRace].properName + " Stop Spying";
                description = "There are currently an estimated " + spies + " " + Level.races[otherRace].demonym + " spies actively engaged in sabotage on your planets. Demand that they cease activity immediately and go back into hiding for the next 100 turns.";
            }

            // The peace demand reuses researchIcon and names the third race from
            // coercionMakePeaceRaceID.
            if (threat.type == Diplomacy.Threat.ThreatType.CoercionMakePeace)
            {
                treatyIcon = researchIcon;
                treatyTypeBoxheader.text = "Make Peace With " + Level.races[threat.coercionMakePeaceRaceID].properName;
                description = Level.races[otherRace].properName + " are currently at war with " + Level.races[threat.coercionMakePeaceRaceID].properName + ". Demand that they attempt to make peace immediately, even if it means they have to offer something valuable to secure peace. Meddling in the politics of other nations is frowned upon and may impact your standing with all races.";
            }

            // xPad is 16 scaled pixels and sets every inset below, e.g. at uiScale 1 the icon sits
            // 16 px in and 4 px down.
            int xPad = (int)(16 * Shared.uiScale);
            // The box starts just below the title tab, ends xPad short of the header's right edge,
            // and is as tall as the icon plus two button heights.
            Rectangle draw = new Rectangle(x, y + treatyTypeBoxheader.bounds.Height, header.bounds.Right - xPad - x, treatyIcon.bounds.Height + button.bounds.Height * 2);

            treatyBox.bounds = draw;
            treatyBox.Draw(0);

            treatyTypeBoxheader.Move(x, y);
            // The title tab's width is forced to its image width times uiScale, whatever its text
            // is.
            treatyTypeBoxheader.bounds = new Rectangle(treatyTypeBoxheader.bounds.X, treatyTypeBoxheader.bounds.Y, (int)(treatyTypeBoxheader.whiteImage.Width * Shared.uiScale), treatyTypeBoxheader.bounds.Height);
            treatyTypeBoxheader.Draw(0);

            treatyIcon.Move(draw.X + xPad, draw.Y + xPad / 4);
            treatyIcon.Draw(0);


            // The button is anchored to the box's bottom-right corner, inset by xPad/4 on both
            // sides.
            smallbutton.Move(draw.Right - smallbutton.bounds.Width - (xPad / 4), draw.Bottom - smallbutton.bounds.Height - xPad / 4);

            Color white = Color.White;
            Color red = new Color(1f, 0.25f, 0.25f);
            Color green = new Color(0.5f, 1f, 0.5f);
            Color blue = new Color(0.5f, 0.5f, 1f);

            // The label depends on membership in offeredThreats and on the kind of entry: coercion
            // types say Demand and threat types say Threat. Remove labels pass blue and Add labels
            // pass red as the second AddText colour.
            if (offeredThreats.Contains(threat) == true)
            {
                if (threat.type == Diplomacy.Threat.ThreatType.CoercionBreakTreaty)
                {
                    smallbutton.AddText(10f, true, "Remove Demand", white, blue, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.CoercionMakePeace)
                {
                    smallbutton.AddText(10f, true, "Remove Demand", white, blue, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.CoercionStopSpying)
                {
                    smallbutton.AddText(10f, true, "Remove Demand", white, blue, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
                {
                    smallbutton.AddText(10f, true, "Remove Threat", white, blue, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
                {
                    smallbutton.AddText(10f, true, "Remove Threat", white, blue, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
                {
                    smallbutton.AddText(10f, true, "Remove Threat", white, blue, true);
                }
            }
            else
            {
                if (threat.type == Diplomacy.Threat.ThreatType.CoercionBreakTreaty)
                {
                    smallbutton.AddText(10f, true, "Add Demand", white, red, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.CoercionMakePeace)
                {
                    smallbutton.AddText(10f, true, "Add Demand", white, red, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.CoercionStopSpying)
                {
                    smallbutton.AddText(10f, true, "Add Demand", white, red, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
                {
                    smallbutton.AddText(10f, true, "Add Threat", white, red, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
                {
                    smallbutton.AddText(10f, true, "Add Threat", white, red, true);
                }
                if (threat.type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
                {
                    smallbutton.AddText(10f, true, "Add Threat", white, red, true);
                }
            }

            // The description fills the space right of the icon and above the button: at uiScale 1
            // it starts 16 px after the icon, 8 px below the box top, and stops 4 px above the
            // button.
            Rectangle draw2 = new Rectangle(treatyIcon.bounds.Right + xPad, draw.Y + (xPad / 2), draw.Right - treatyIcon.bounds.Right - (xPad / 2), smallbutton.bounds.Y - draw.Y - xPad / 4);

            Shared.DrawTextInBox(10f, true, description, draw2, Color.White);

            // Entries that are themselves recent threats show a greyed footer with the turns
            // remaining, and no clickable button is drawn for them.
            if (this.recentThreatsAgainstOtherRace.Contains(threat) == true)
            {
                smallbutton.grayedOut = true;
                footer.grayedOut = true;
                footer.AddText(10, true, "Threat effective for " + threat.turnsEffective + " turns", Color.White, Color.White);
                footer.Move(smallbutton.bounds.Right - footer.bounds.Width - xPad / 8, smallbutton.bounds.Y);
                footer.mouseoverOnActivated = true;

                footer.Draw(0);
                
            }
            else
            {
                smallbutton.grayedOut = false;
                smallbutton.Draw(0);

                // Hover is tested against the live mouse position here, during drawing, and stored
                // for HandleInput.
                if (smallbutton.Contains(MouseHandler.x, MouseHandler.y) == true)
                {
                    mouseoverThreat = threat;
                }
            }

            // The box height does not include the title tab above it.
            return y + draw.Height;
        }
    }
}
