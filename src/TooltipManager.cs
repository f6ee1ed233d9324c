/*
 * Shows one shared tooltip window for registered UI elements and places it beside the element with
 * an optional arrow. The window opens either after the mouse rests on an element for a delay or on
 * a right click. Register stores each element's tooltip data in parallel lists that share one
 * index, and DeRegister removes that index from all of them. HandleInput takes the mouse state,
 * finds the hovered element, runs the hover delay and the delayed close, and calls
 * ForceTooltipOpen, which sizes, fills and positions the window. Draw renders the result, and
 * ResetCounter marks visible elements as recently drawn so they pass the one-second drawn check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public class TooltipManager
    {
        //list of the elements with tooltips
        private List<ColouredUIElement> elements;
        //list of the tooltip text corresponding to the elements above
        private List<string> tooltipText;
        /// <summary>
        /// Titles, indexed in step with elements like every list below; an entry must be added or
        /// removed in all seven lists together or the indexes drift apart.
        /// </summary>
        private List<string> tooltipTitle;
        private List<string> tooltipBigText;
        /// <summary>
        /// Payload handed to the window: null, the element's whiteImage, or a caller-supplied
        /// object.
        /// </summary>
        private List<object> tooltipObject;
        /// <summary>
        /// When true, the smaller background is used; ForceTooltipOpen can still force it on.
        /// </summary>
        private List<bool> tooltipHalf;
        private List<TooltipWindow.TooltipType> tooltipType;

        /// <summary>
        /// The single window reused for every element; only its content, background and position
        /// change.
        /// </summary>
        public TooltipWindow tooltip;
        /// <summary>
        /// Starts off screen at (-100, -100) until ForceTooltipOpen computes a real position.
        /// </summary>
        private Vector2 arrowEnd;
        private float arrowRotation;
        private Texture2D arrow;
        /// <summary>
        /// When true, tooltips open only by right click and the hover path in HandleInput is
        /// skipped.
        /// </summary>
        private bool openByClick;
        private bool pointatmouse;
        private bool drawarrow;
        /// <summary>
        /// Game time in milliseconds when the current hover started; the hover delay is measured
        /// from here.
        /// </summary>
        private double gameTime;
        //the element that was last hovered over
        private ColouredUIElement lastover;
        public bool opened;
        /// <summary>
        /// Absolute game time in milliseconds at which a pending close is due; zero or less means
        /// no close is pending.
        /// </summary>
        private double closetime;
        public bool tooltipsDisabledTemporarily;

        public TooltipManager(bool openByClick)
        {
            // The constructor creates the seven parallel lists empty, loads the arrow texture, and
            // turns pointing at the mouse on and arrow drawing off.
            tooltip = new TooltipWindow("tooltipbackgroundSmall", "tooltipbackground", "", false, false, false, true);
            elements = new List<ColouredUIElement>();
            tooltipText = new List<string>();
            tooltipBigText = new List<string>();
            tooltipTitle = new List<string>();
            tooltipHalf = new List<bool>();
            arrow = Shared.Content.Load<Texture2D>("tutorialarrow.png");
            arrowEnd = new Vector2(-100, -100);
            lastover = null;
            this.openByClick = openByClick;
            pointatmouse = true;
            drawarrow = false;
            tooltipObject = new List<object>();
            tooltipType = new List<TooltipWindow.TooltipType>();
        }

        /// <summary>
        /// Plain text tooltip with no payload object.
        /// </summary>
        public void Register(ColouredUIElement element, string title, string text)
        {
            // Removing any earlier entry first keeps each element registered at most once, so a
            // new registration replaces the old data.
            DeRegister(element);

            elements.Add(element);
            tooltipText.Add(text);
            tooltipBigText.Add("");
            tooltipTitle.Add(title);
            tooltipObject.Add(null);
            tooltipHalf.Add(false);
            tooltipType.Add(TooltipWindow.TooltipType.Text);
        }

        /// <summary>
        /// Text tooltip that passes the element's whiteImage as payload; icon picks TextIcon,
        /// otherwise plain Text.
        /// </summary>
        public void Register(ColouredUIElement element, string title, string text, bool icon)
        {
            DeRegister(element);

            elements.Add(element);
            tooltipText.Add(text);
            tooltipBigText.Add("");
            tooltipTitle.Add(title);

            tooltipObject.Add(element.whiteImage);

            tooltipHalf.Add(false);

            if (icon)
            {
                tooltipType.Add(TooltipWindow.TooltipType.TextIcon);
            }
            else
            {
                tooltipType.Add(TooltipWindow.TooltipType.Text);
            }
        }

        /// <summary>
        /// Split tooltip with a large and a small text; without icon the type is plain Text, and
        /// bigText is still stored.
        /// </summary>
        public void Register(ColouredUIElement element, string title, string bigText, string smallText, bool icon)
        {
            DeRegister(element);

            elements.Add(element);
            tooltipText.Add(smallText);
            tooltipTitle.Add(title);
            tooltipBigText.Add(bigText);

            tooltipObject.Add(element.whiteImage);

            tooltipHalf.Add(false);

            if (icon)
            {
                tooltipType.Add(TooltipWindow.TooltipType.TextIconSplit);
            }
            else
            {
                tooltipType.Add(TooltipWindow.TooltipType.Text);
            }
        }

        /// <summary>
        /// Same as the split overload, but stores the caller's halfHeight instead of false.
        /// </summary>
        public void Register(ColouredUIElement element, string title, string bigText, string smallText, bool icon, bool halfHeight)
        {
            DeRegister(element);
            elements.Add(element);
            tooltipText.Add(smallText);
            tooltipTitle.Add(title);
            tooltipBigText.Add(bigText);

            tooltipObject.Add(element.whiteImage);

            tooltipHalf.Add(halfHeight);

            if (icon)
            {
                tooltipType.Add(TooltipWindow.TooltipType.TextIconSplit);
            }
            else
            {
                tooltipType.Add(TooltipWindow.TooltipType.Text);
            }
        }

        /// <summary>
        /// Object-driven tooltip whose layout comes from type; the text lists get empty strings
        /// rather than null, so the non-null text check in HandleInput still lets it open.
        /// </summary>
        public void Register(ColouredUIElement element, object mainObject, TooltipWindow.TooltipType type)
        {
            DeRegister(element);

            elements.Add(element);
            tooltipText.Add("");
            tooltipBigText.Add("");
            tooltipTitle.Add("");

            tooltipObject.Add(mainObject);

            tooltipHalf.Add(false);
            tooltipType.Add(type);
        }

        /// <summary>
        /// The window is drawn only while it reports shouldDraw.
        /// </summary>
        public void Draw(Color color)
        {
            if (tooltip.shouldDraw)
            {
                // The arrow uses the window's alpha, so it fades in and out with it.
                Color col = new Color(1, 1, 1, tooltip.alpha);
                if (drawarrow)
                    SpriteBatchXNA.Draw(arrow, arrowEnd, null, col, arrowRotation, new Vector2(arrow.Width / 2, arrow.Height / 2), 1, SpriteEffects.None, 0);

                tooltip.Draw(openByClick);
            }
        }

        /// <summary>
        /// Runs the hover path (when not openByClick), then the delayed close, then the right-click
        /// path.
        /// </summary>
        public void HandleInput(int x, int y, bool leftClick, bool rightclick, bool isEnterPressed = false)
        {
            // While disabled, any open tooltip is closed on every call, and ForceTooltipOpen
            // refuses to open a new one.
            if (tooltipsDisabledTemporarily)
            {
                ForceClose();
            }

            tooltip.HandleInput(x, y, leftClick, isEnterPressed);

                if (!openByClick)
                {
                    int foundindex = -1;
                    ColouredUIElement over = null;
                    //loop through the rectangles
                    for (int i = 0; i < elements.Count; i++)
                    {
                        // An element counts only if it was drawn within the last second of game
                        // time, so hidden screens whose elements stopped drawing cannot trigger
                        // tooltips.
                        if (Math.Abs(Shared.time.TotalGameTime.TotalSeconds - elements[i].lastdrawn) <= 1)
                        {
                            //and if the mouse is hovering with a parent
                            if (elements[i].parent == null || elements[i].parent.Contains(x, y))
                            {
                                //and hovering inside the rectangle
                                if (elements[i].Contains(x, y) || elements[i].containmentOverride)
                                {
                                    if (elements[i].visible)
                                    {
                                        // No break, so when several elements match, the one
                                        // registered last wins.
                                        over = elements[i];
                                        foundindex = i;
                                    }
                                }
                            }
                        }
                    }
                    if (over != null)
                    {
                        // The hand cursor shows as soon as an element is hovered, before the delay
                        // has passed.
                        Game1.cursor = Microsoft.Xna.Framework.Input.MouseCursor.Hand;
                    }
                    // if the tooltip is not being displayed
                    if (!tooltip.shouldDraw && Shared.time != null)
                    {
                        //if its not hovering over anything
                        if (over == null)
                        {
                            //record the time
                            gameTime = Shared.time.TotalGameTime.TotalMilliseconds;
                        }
                        else if (over != lastover)//if it is hovering over something different than last time then record the time
                        {
                            // Example: with a 500 ms delay and the mouse moving onto element B at
                            // 1000 ms, the timer starts at 1000 ms and the tooltip opens on the
                            // first call after 1500 ms.
                            gameTime = Shared.time.TotalGameTime.TotalMilliseconds;
                        }
                        else //if its still hovering on the same thing, then check the time has elapsed
                        {
                            if (Shared.time.TotalGameTime.TotalMilliseconds - gameTime > GameOptions.timerTooltipTimer)
                            {
                                // foundindex is at least zero here because over is not null in
                                // this branch.
                                double sec = Math.Abs(Shared.time.TotalGameTime.TotalSeconds - elements[foundindex].lastdrawn);
                                if (sec <= 1)
                                {
                                    if (foundindex >= 0)
                                    {
                                        if (tooltipText[foundindex] != null)//make sure we have something to show
                                        {
                                            ForceTooltipOpen(x, y, tooltipType[foundindex], tooltipTitle[foundindex], tooltipText[foundindex], tooltipBigText[foundindex], tooltipObject[foundindex], elements[foundindex].bounds, tooltipHalf[foundindex]);
                                            // Clearing forceActivated marks this as a hover-opened
                                            // tooltip so the auto-close branch below can close it;
                                            // opening it directly through ForceTooltipOpen leaves
                                            // it set and exempt.
                                            tooltip.forceActivated = false;
                                        }
                                    }
                                }
                            }
                        }
                        // lastover is only updated while the tooltip is hidden, so while it is
                        // shown it still holds the element that opened it.
                        lastover = over;
                    }
                    else if (!tooltip.background.animating && tooltip.background.activated && !tooltip.forceActivated)
                    {
                        //or if we closed while not hovering over, then close eventually
                        if (closetime <= 0)
                        {
                            //start the close the toolip
                            if (over == null || over != lastover)
                            {
                                // Moving off that element or onto another one schedules a close
                                // 300 ms later, and only one close is scheduled at a time.
                                if (!tooltip.background.animating)
                                    closetime = Shared.time.TotalGameTime.TotalMilliseconds + 300;
                            }
                        }
                    }
                }

                // opened stays true during the closing animation as well as while the window is
                // shown.
                opened = tooltip.shouldDraw || tooltip.background.animating;
                if (opened)
                {
                    if (closetime > 0)
                    {
                        // When the deadline passes while the mouse is over the tooltip window,
                        // closetime is kept, so the close fires on the first later call with the
                        // mouse outside it.
                        if (Shared.time.TotalGameTime.TotalMilliseconds >= closetime)
                        {

                            //close it because we went off of the window
                            if (!tooltip.background.bounds.Contains(x, y))
                            {
                                ForceClose();
                                closetime = 0;
                            }
                        }
                    }
                }

                //if its on click then we need to force an open after right clicking
                if (!tooltip.shouldDraw)
                {
                    //find which tooltip we should open
                    for (int i = 0; i < elements.Count; i++)
                    {
                        //check if it has the correct element first
                        if ((openByClick && elements[i].bounds.Contains(x, y)) && rightclick)
                        {
                            //make sure the element is drawn
                            double sec = Math.Abs(Shared.time.TotalGameTime.TotalSeconds - elements[i].lastdrawn);
                            // Same one-second drawn check as the hover path.
                            if (sec <= 1)
                            {
                                ForceTooltipOpen(x, y, tooltipType[i], tooltipTitle[i], tooltipText[i], tooltipBigText[i], tooltipObject[i], elements[i].bounds, tooltipHalf[i]);
                                // Reset for the same reason as in the hover path.
                                tooltip.forceActivated = false;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Opening is refused while tooltips are disabled or while the window is animating; then
        /// the background size is chosen, the content switched in, and the window placed next to
        /// bounds.
        /// </summary>
        public void ForceTooltipOpen(int x, int y, TooltipWindow.TooltipType type, string title, string text, string bigText, object obj, Rectangle bounds, bool halfHeight = false)
        {
            if (tooltipsDisabledTemporarily)
            {
                return;
            }

            if (tooltip.background.animating)
            {
                return;
            }

            // Deposit tooltips use the small background unless the planet screen is active with
            // its territory icon and the planet belongs to the player's race.
            if (type == TooltipWindow.TooltipType.PlanetTooltipDeposit && (PlanetScreen.instance == null || PlanetScreen.instance.globalWindow == null || PlanetScreen.instance.globalWindow.territoryIcon == null || !PlanetScreen.instance.IsActive || PlanetScreen.instance.planet.owner != Level.myRace))
            {
                halfHeight = true;
            }

            if (text == null)
            {
                // This return comes before any state is touched, so a null text leaves the current
                // tooltip as it was.
                return;
            }
            
            //medium size for text only, since the other text boxes are too large
            if ((type == TooltipWindow.TooltipType.Text || type == TooltipWindow.TooltipType.TextIcon) && text.Length < 150)
            {
                // Example: a 120-character Text tooltip gets the small background even if
                // halfHeight was false; at 150 characters or more the caller's choice stands.
                halfHeight = true;
            }

            if (halfHeight)
            {
                tooltip.background = tooltip.backgroundSmall;
            }
            else
            {
                tooltip.background = tooltip.backgroundLarge;
            }
            // Set before opening; the hover and click paths clear it again right after this call
            // returns.
            tooltip.forceActivated = true;

            tooltip.Switch(type, title,  text, bigText, obj);

            Vector2 mcenter, v, t;
            // Uses integer division, so an odd screen width or height rounds down.
            Vector2 Screencenter = new Vector2(GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);

            // either we start from the top left of the mouse position
            // or we start from the location of the rectangle the mouse is in (some ui element)
            //if the tooltip is to point to the mouse
            if (pointatmouse)
            {
                // The anchor is the mouse position when pointatmouse is true, which the
                // constructor sets.
                mcenter = new Vector2(x, y);
            }
            else
            {
                //find the closest corner
                Vector2 topleft = new Vector2(bounds.Left, bounds.Top);
                // Candidate anchors on the element's edges, using the names as they stand: leftmid
                // and rightmid are the bottom corners.
                Vector2 topmid = new Vector2(bounds.Center.X, bounds.Top);
                Vector2 topright = new Vector2(bounds.Right, bounds.Top);
                Vector2 leftmid = new Vector2(bounds.Left, bounds.Bottom);
                Vector2 bottommid = new Vector2(bounds.Center.X, bounds.Bottom);
                Vector2 rightmid = new Vector2(bounds.Right, bounds.Bottom);
                Vector2 center = new Vector2(bounds.Center.X, bounds.Center.Y);
                Vector2 centerleft = new Vector2(bounds.Left, bounds.Center.Y);
                //distances
                float dtl = Vector2.Distance(topleft,Screencenter);
                // Each candidate's distance to the screen centre; the closest one is used as the
                // anchor.
                float dtm = Vector2.Distance(topmid,Screencenter);
                float dtr = Vector2.Distance(topright,Screencenter);
                float dlm = Vector2.Distance(leftmid,Screencenter);
                float dc = Vector2.Distance(center, Screencenter);
                float dbm = Vector2.Distance(bottommid, Screencenter);
                float drm = Vector2.Distance(rightmid, Screencenter);
                mcenter = Screencenter;
                float min = float.MaxValue;
                // The comparisons are strict, so on a tie the earlier candidate in this order is
                // kept.
                if (dtl < min)
                {
                    mcenter = topleft;
                    min = dtl;
                }
                if (dtm < min)
                {
                    mcenter = topmid;
                    min = dtm;
                }
                if (dtr < min)
                {
                    mcenter = topright;
                    min = dtr;
                }
                if (dlm < min)
                {
                    mcenter = leftmid;
                    min = dlm;
                }
                if (dbm < min)
                {
                    mcenter = bottommid;
                    min = dbm;
                }
                if (drm < min)
                {
                    mcenter = rightmid;
                    min = drm;
                }
                // The centre is tested last, so it is chosen only if it is strictly closer than
                // every edge point.
                if (dc < min)
                {
                    mcenter = center;
                    min = dc;
                }


            }
                // v points from the screen centre toward the anchor and is scaled to half the
                // larger arrow dimension, giving the step the window moves by.
                v = new Vector2(mcenter.X - Screencenter.X, mcenter.Y - Screencenter.Y);
                v.Normalize();
                // Example: a 64 by 32 arrow gives a 32 px step; an anchor at (100, 100) on a 1920
                // by 1080 screen gives v of about (-28.5, -14.6).
                v *= Math.Max(arrow.Width, arrow.Height) / 2;
                t = new Vector2(0, 0);

                //move the tooltip towards that corner based on the arrow size till they dont overlap
                tooltip.background.Move((int)mcenter.X, (int)mcenter.Y);
                // The window is first moved to the anchor and centred there, so it starts on top
                // of the element.
                tooltip.background.Centre();

                // The window is stepped toward the screen centre until it no longer overlaps
                // bounds; it always moves at least once, and each step drops fractions, so the
                // example above moves (28, 14) per step.
                do
                {
                    tooltip.background.MoveBy((int)-v.X, (int)-v.Y);
                    t += new Vector2((int)-v.X, (int)-v.Y);
                } while (tooltip.background.finalBounds.Intersects(bounds));
                // The arrow's middle sits half a step from the anchor toward the screen centre; in
                // the example that is about (114.2, 107.3).
                arrowEnd = new Vector2(mcenter.X - v.X / 2, mcenter.Y - v.Y / 2);

                //arrow pointing to the middle of the bounds from where the tooltip finaly ended
                Vector2 tooltipEnd = new Vector2(arrowEnd.X - tooltip.background.finalBounds.Center.X, arrowEnd.Y - tooltip.background.finalBounds.Center.Y);
                tooltipEnd.Normalize();
                // Angle from the window's centre to the arrow; the added quarter turn makes an
                // arrow image drawn pointing up point from the tooltip toward the element.
                arrowRotation = (float)Math.Atan2(tooltipEnd.Y, tooltipEnd.X) + (float)Math.PI / 2;



            tooltip.Open();
        }

        /// <summary>
        /// Removes the entry at the matching index from all seven lists together, so they stay
        /// aligned.
        /// </summary>
        internal void DeRegister(ColouredUIElement colouredUIElement)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] == colouredUIElement)
                {
                    elements.RemoveAt(i);
                    tooltipText.RemoveAt(i);
                    tooltipTitle.RemoveAt(i);
                    tooltipObject.RemoveAt(i);
                    tooltipType.RemoveAt(i);
                    tooltipBigText.RemoveAt(i);
                    tooltipHalf.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Closes only when the window is shown and not animating; it returns false in every path,
        /// so callers cannot tell from the result whether it closed.
        /// </summary>
        internal bool ForceClose()
        {
            if (!tooltip.shouldDraw)
            {
                return false;
            }

            if (tooltip.background.animating)
            {
                return false;
            }

            tooltip.Close();
            return false;
        }

        /// <summary>
        /// Force close (with lag)
        /// </summary>
        internal bool BeginForceClose()
        {
            // Schedules the same 300 ms delayed close that hovering off an element uses, and
            // returns true only when the window is shown and idle.
            if (!tooltip.shouldDraw)
            {
                return false;
            }

            if (tooltip.background.animating)
            {
                return false;
            }

            // A close that is already pending keeps its original deadline.
            if (closetime <= 0)
            {
                closetime = Shared.time.TotalGameTime.TotalMilliseconds + 300;
            }

            return true;
        }

        /// <summary>
        /// Stamps every visible element as drawn now, so each one passes the one-second drawn check
        /// in HandleInput for the next second even if its own draw has not run yet.
        /// </summary>
        internal void ResetCounter()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i].visible)     
                {
                    //set them to the current time
                    elements[i].lastdrawn = Shared.time.TotalGameTime.TotalSeconds;
                }
            }
        }
    }
}
