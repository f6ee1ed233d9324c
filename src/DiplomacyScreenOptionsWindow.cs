/*
 * Runs a side panel of the diplomacy screen that hosts three sub-windows (treaties, coercion and
 * trade) behind two tabs. Activate must run before the panel is used: it places the panel at the
 * left or right edge, depending on whether the counterpart race is the player's race, gives all
 * three sub-windows the same rectangle, picks the starting tab and can fill the sub-windows from a
 * pending deal. HandleInput sends input to whichever sub-window the selected tab shows, and
 * otherwise steps any animating sub-windows before falling back to the base window. Draw rebuilds
 * the tab, separator and sub-window layout on every frame from the current bounds.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class DiplomacyScreenOptionsWindow : Window
    {
        /// <summary>
        /// Strip anchored to the panel's bottom edge; Draw re-anchors it every frame, and the tabs
        /// and separator line are placed relative to its top.
        /// </summary>
        public ColouredUIElement modulePanelMask;
        /// <summary>
        /// Tab whose label is "Treaties" on the player side and "Coercion" on the other side; it
        /// selects the treaties window or the coercion window depending on enemyWindow.
        /// </summary>
        private ColouredUIElement treatiesTab;
        private ColouredUIElement tradeTab;
        public DiplomacyScreenCoercionWindow coercionWindow;
        public DiplomacyScreenTreatiesWindow treatiesWindow;
        public DiplomacyScreenTradeWindow tradeWindow;
        public int race;
        public int otherRace;
        /// <summary>
        /// True when otherRace is the player's race (set in Activate); it chooses the panel side,
        /// tab layout, label, and which of treaties or coercion is shown.
        /// </summary>
        public bool enemyWindow;
        ColouredUIElement line;
        Rectangle activeBounds;
        /// <summary>
        /// Parked rectangle that starts 75% of the scaled background width past the right screen
        /// edge, so the panel begins fully off-screen.
        /// </summary>
        Rectangle inactiveBounds;
        
        public DiplomacyScreenOptionsWindow( string windowName, int topLeftX, int topLeftY, int width, int height, bool enemyWindow)
            : base("DiplomacyOptions", topLeftX , topLeftY , width , height )
        {
            modulePanelMask = new ColouredUIElement("", "\\Windows\\DiplomacyOptions", "", bounds.Left, bounds.Bottom);
            // Shifts the mask up by its scaled height, so that it sits above the window's bottom
            // edge instead of below it.
            modulePanelMask.MoveBy(0, (int)(-modulePanelMask.bounds.Height * Shared.uiScale));
            
            line = new ColouredUIElement("\\PlanetScreen\\Line", topLeftX, topLeftY + 100);
            line.forceableMouseOver = true;
            if (enemyWindow)
            {
                // Tabs start at -1000,-1000 so they are out of view until Draw moves them beside
                // the panel; the other side uses a different image for the treaties/coercion tab.
                tradeTab = new ColouredUIElement("DiplomacyScreen\\Tab Button 2", -1000,-1000);            
                treatiesTab = new ColouredUIElement("DiplomacyScreen\\Tab Button 3", -1000 , -1000 );
            }
            else
            {
                tradeTab = new ColouredUIElement("DiplomacyScreen\\Tab Button 2", -1000, -1000);
                treatiesTab = new ColouredUIElement("DiplomacyScreen\\Tab Button 1", -1000, -1000);
            }

            // Trade starts as the selected tab; Activate may switch to treaties depending on side
            // and tutorial state.
            treatiesTab.AddText(14, true, "Treaties", Color.White, Color.White);
            treatiesTab.mouseoverOnActivatedAndMouseover = true;
            treatiesTab.activated = false;
            treatiesWindow = new DiplomacyScreenTreatiesWindow("Window", 0, 0, 0, 0);

            tradeTab.AddText(14, true, "Trade", Color.White, Color.White);
            tradeTab.mouseoverOnActivatedAndMouseover = true;
            tradeWindow = new DiplomacyScreenTradeWindow("Window", 0, 0, 0, 0);
            tradeTab.activated = true;
            
            coercionWindow = new DiplomacyScreenCoercionWindow("Window", 0, 0, 0, 0);

            finalBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * Shared.uiScale);
            finalBounds.Y = GameOptions.screenHeight / 2 - (int)(background.whiteImage.Height * Shared.uiScale) / 2;
            finalBounds.Width = (int)(background.whiteImage.Width * Shared.uiScale);
            finalBounds.Height = (int)(background.whiteImage.Height * Shared.uiScale);

            inactiveBounds.X = GameOptions.screenWidth + (int)(background.whiteImage.Width * 0.75f * Shared.uiScale);
            inactiveBounds.Y = GameOptions.screenHeight / 2 - (int)(background.whiteImage.Height * Shared.uiScale) / 2;
            inactiveBounds.Width = (int)(background.whiteImage.Width * Shared.uiScale);
            inactiveBounds.Height = (int)(background.whiteImage.Height * Shared.uiScale);

            activeBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width * 0.75f * Shared.uiScale);
            activeBounds.Y = inactiveBounds.Y;
            activeBounds.Width = (int)(inactiveBounds.Width * Shared.uiScale);
            activeBounds.Height = (int)(inactiveBounds.Height * Shared.uiScale);

            // Both bounds and finalBounds end on the off-screen rectangle, so the panel stays
            // hidden until Activate moves it.
            bounds = inactiveBounds;
            finalBounds = inactiveBounds;
        }

        public void Activate(int myRace, int enemyRace, Diplomacy.Event optionalEvent)
        {
            int actualWidth = (int)(background.whiteImage.Width * Shared.uiScale);
            int actualHeight = (int)(background.whiteImage.Height * Shared.uiScale);

            race = myRace;
            otherRace = enemyRace;
            enemyWindow = (otherRace == Level.myRace);

            // Player-side placement keeps 20% of the width off the left edge, and its top sits
            // 0.75 heights above mid-screen; e.g. width 500, height 600 on a 1920x1080 screen
            // gives X=-100, Y=540-450=90.
            Rectangle finalBounds = new Rectangle((int)(-actualWidth * 0.2f), (int)(GameOptions.screenHeight / 2 - actualHeight * 0.75f), actualWidth, actualHeight);

            if (enemyWindow)
                finalBounds = new Rectangle((int)(GameOptions.screenWidth - actualWidth * 0.8f), (int)(GameOptions.screenHeight / 2 - actualHeight * 0.75f), actualWidth, actualHeight);

            bounds = finalBounds;
            originalBounds = finalBounds;
            this.finalBounds = finalBounds;

            activated = true;
            animating = false;

            // All three sub-windows get copies of the panel rectangle before their own Activate,
            // so they lay out inside the same area.
            treatiesWindow.bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            treatiesWindow.finalBounds = new Rectangle(finalBounds.X, finalBounds.Y, finalBounds.Width, finalBounds.Height);

            treatiesWindow.Activate(race, otherRace);

            coercionWindow.bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            coercionWindow.finalBounds = new Rectangle(finalBounds.X, finalBounds.Y, finalBounds.Width, finalBounds.Height);

            // Coercion is activated with the races in the reverse order from treaties and trade.
            coercionWindow.Activate(otherRace, race);
            
            tradeWindow.bounds = new Rectangle(finalBounds.X, finalBounds.Y, finalBounds.Width, finalBounds.Height);
            tradeWindow.finalBounds = new Rectangle(finalBounds.X, finalBounds.Y, finalBounds.Width, finalBounds.Height);

            tradeWindow.Activate(race, otherRace);

            tradeTab.grayedOut = false;
            treatiesTab.grayedOut = false;

            treatiesTab.text = "Treaties";

            // In enemy mode the treaties tab drives the coercion window (see HandleInput and
            // Draw), so it is relabelled and trade starts selected.
            if (enemyWindow)
            {
                tradeTab.activated = true;
                treatiesTab.activated = false;
                treatiesTab.text = "Coercion";
            }

            //YOU DON'T SEE TRADE UNTIL A TUTORIAL HAPPENS
            if(!enemyWindow)
            if (TutorialPopup.tutorials.Count > 0)
            {
                  // With tutorials pending, the player side opens on the treaties tab with that
                  // list's scroll offset preset to 22.
                  treatiesTab.activated = true;
                  tradeTab.activated = false;

                  treatiesWindow.scrollbar.moduleListScrollOffset = 22;
            }
            
            activated = true;

            if (optionalEvent != null)
            {
                // Spy, claim and first-contact events clear activated and animating on the panel
                // and on each sub-window. Draw then shows nothing and HandleInput routes nothing
                // to them.
                if (optionalEvent.spyCaught || optionalEvent.claimViolated || optionalEvent.claimingAStar || optionalEvent.firstContactCondition != Diplomacy.Event.FirstContactCondition.None)
                {
                    treatiesWindow.activated = false;
                    treatiesWindow.animating = false;
                    coercionWindow.activated = false;
                    coercionWindow.animating = false;
                    tradeWindow.activated = false;
                    tradeWindow.animating = false;
                    activated = false;
                    animating = false;
                }
                else
                {
                    // A deal preloads the sub-windows. The other side shows the offer fields plus
                    // the demanded coercions. The player side shows the offered treaties but the
                    // demanded technologies, resources and money. Coercion threats are only set on
                    // the other side.
                    if (optionalEvent.deal != null)
                    {
                        if (enemyWindow)
                        {
                            treatiesWindow.offeredTreaties = optionalEvent.deal.offerTreaties;
                            tradeWindow.technologiesInOffer = optionalEvent.deal.offerTechnologies;
                            tradeWindow.strategicResourcesInOffer = optionalEvent.deal.offerStrategicResources;
                            tradeWindow.spaceMoneyOffered = optionalEvent.deal.offerSpaceMoney;
                            coercionWindow.offeredThreats = optionalEvent.deal.demandCoercions;
                        }
                        else
                        {
                            treatiesWindow.offeredTreaties = optionalEvent.deal.offerTreaties;
                            tradeWindow.technologiesInOffer = optionalEvent.deal.demandTechnologies;
                            tradeWindow.strategicResourcesInOffer = optionalEvent.deal.demandStrategicResources;
                            tradeWindow.spaceMoneyOffered = optionalEvent.deal.demandSpaceMoney;
                        }
                    }
                }
            }
        }

        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            // Any press inside the panel is recorded in a shared flag, whether or not a tab or
            // sub-window reacts to it.
            if (bounds.Contains(x, y))
            {
                if (click || leftmousedown || rightclick || rightmousedown)
                {
                    Shared.interactedWithMenu = true;
                }
            }

            // Tab clicks keep the two tabs mutually exclusive. Both checks run, so if the tabs
            // overlap at the click point, the treaties tab wins because it is checked last.
            if (tradeTab.Contains(x, y) && click && (tradeTab.grayedOut == false))
            {
                tradeTab.activated = true;
                treatiesTab.activated = false;
            }

            if (treatiesTab.Contains(x, y) && click && (treatiesTab.grayedOut == false))
            {
                tradeTab.activated = false;
                treatiesTab.activated = true;
            }

            // While trade is shown, input goes only there and 0 is returned; sub-window animation
            // and the base handler are skipped on those calls.
            if (tradeTab.activated && tradeWindow.activated && tradeTab.grayedOut == false)
            {
                tradeWindow.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
                return 0;
            }
            else
            {
                // The treaties tab reaches the treaties window on the player side and the coercion
                // window on the other side, never both.
                if (treatiesTab.activated && treatiesWindow.activated && (treatiesTab.grayedOut == false) && !enemyWindow)
                    treatiesWindow.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);

                if (treatiesTab.activated && coercionWindow.activated && (treatiesTab.grayedOut == false) && enemyWindow)
                    coercionWindow.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);

                // Sub-window animations advance here, once per input call, rather than in Draw.
                if (tradeWindow.animating) 
                {
                    tradeWindow.Animate();
                }

                if (treatiesWindow.animating)
                {
                    treatiesWindow.Animate();
                }

                if (coercionWindow.animating)
                {
                    coercionWindow.Animate();
                }

                // The base handler does not take the scroll delta, so scrolling only reaches
                // sub-windows.
                return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
            }
        }

        public override void Close(int frames)
        {
            // Snaps to the resource window's final rectangle and then animates toward that same
            // rectangle over the configured frame count before marking the panel as closing.
            bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y,
                PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);

            AnimateTo(GameOptions.timerWindowAnimationFrames, new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y,
                PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));

            closing = true;
        }

        public override void Animate()
        {
            base.Animate();
        }

        public void Draw( Color white, Color uiColour, Boolean justStencillableParts)
        {
            // transition is forced to 1, so the alpha multipliers below leave colours fully
            // opaque.
            transition = 1.0f;

            if (justStencillableParts)
            {
                // Stencil pass: only the base window is drawn, with no tabs, line or sub-windows.
                base.Draw(white, uiColour);
            }
            else
            {
                float transition = this.transition;

                Color white2 = new Color(white.ToVector4() * new Vector4(1, 1, 1, transition));
                // Tint with green and blue halved, handed to the sub-windows as a second colour.
                Color white3 = new Color(white.ToVector4() * new Vector4(1, 0.5f, 0.5f, transition));
                Color uiColour2 = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, transition));

                if (activated)
                {

                    base.Draw(white2, uiColour2);

                    modulePanelMask.bounds = new Rectangle(bounds.X, bounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);

                    int tabOffsetX = 0;
                    // Tabs sit 11 scaled pixels below the mask's top.
                    int tabOffsetY = modulePanelMask.bounds.Top + (int)(11 * Shared.uiScale);

                    if (enemyWindow)
                    {
                        // Other side: tabs run left-to-right from an 11-pixel inset, coercion
                        // first and then trade.
                        tabOffsetX = bounds.X + (int)(11 * Shared.uiScale);
                        treatiesTab.Move(tabOffsetX, tabOffsetY);
                        tradeTab.Move(tabOffsetX + treatiesTab.bounds.Width, tabOffsetY);
                    }
                    else
                    {
                        // Player side: tabs run right-to-left from the right inset; e.g. bounds
                        // X=-100, width 500, uiScale 1 gives Right=400, so the treaties tab ends
                        // at 389 and the trade tab ends where treaties begins.
                        tabOffsetX = bounds.Right - (int)(11 * Shared.uiScale) ;
                        treatiesTab.Move(tabOffsetX - treatiesTab.bounds.Width, tabOffsetY);
                        tradeTab.Move(treatiesTab.bounds.X - tradeTab.bounds.Width, tabOffsetY);
                    }

                    tradeTab.Draw(0);
                    treatiesTab.Draw(0);

                    // The separator spans the panel width minus the 11-pixel inset on both sides,
                    // directly under the tabs.
                    line.bounds = new Rectangle((int)(bounds.X + 11 * Shared.uiScale), treatiesTab.bounds.Bottom,
                                        (int)(bounds.Width - 11 * Shared.uiScale * 2), line.finalBounds.Height);
                    line.Draw(transition, 0);

                    treatiesWindow.bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);

                    if (enemyWindow)
                    {
                        // Sub-windows start 4 scaled pixels below the separator; the other side
                        // aligns them with the mask's X, while the player side uses X=0.
                        tradeWindow.topLeftX = modulePanelMask.bounds.X;
                        tradeWindow.topLeftY = line.bounds.Bottom + (int)(4 * Shared.uiScale);
                        treatiesWindow.topLeftX = modulePanelMask.bounds.X;
                        treatiesWindow.topLeftY = line.bounds.Bottom + (int)(4 * Shared.uiScale);
                        coercionWindow.topLeftX = modulePanelMask.bounds.X;
                        coercionWindow.topLeftY = line.bounds.Bottom + (int)(4 * Shared.uiScale);
                    }
                    else
                    {
                        tradeWindow.topLeftX = 0;
                        tradeWindow.topLeftY = line.bounds.Bottom + (int)(4 * Shared.uiScale);
                        treatiesWindow.topLeftX = 0;
                        treatiesWindow.topLeftY = line.bounds.Bottom + (int)(4 * Shared.uiScale);
                        coercionWindow.topLeftX = 0;
                        coercionWindow.topLeftY = line.bounds.Bottom + (int)(4 * Shared.uiScale);
                    }

                    // Only when the panel is activated does this reset which of treaties or
                    // coercion is active from enemyWindow on every frame, overriding the
                    // per-window flags.
                    if (enemyWindow)
                    {
                        treatiesWindow.activated = false;
                        coercionWindow.activated = true;
                    }
                    else
                    {
                        treatiesWindow.activated = true;
                        coercionWindow.activated = false;
                    }

                    // At most one sub-window is drawn per frame, checked in the order treaties,
                    // coercion, trade.
                    if (treatiesTab.activated && treatiesWindow.activated)
                    {
                        treatiesWindow.Draw(transition, ref white2, ref white3, ref uiColour2);
                    }
                    else if(treatiesTab.activated && coercionWindow.activated)
                    {
                        coercionWindow.Draw(transition, ref white2, ref white3, ref uiColour2);
                    }
                    else if (tradeTab.activated && tradeWindow.activated)
                    {
                        tradeWindow.Draw(transition, ref white2, ref white3, ref uiColour2);
                    }
                }
            }
        }
        internal void Refresh()
        {
            // All three sub-windows are refreshed, whichever tab is showing.
            treatiesWindow.Refresh();
            coercionWindow.Refresh();
            tradeWindow.Refresh();
        }
    }
}
