/*
 * Loads tutorial popups from a key=value text file, decides each frame which one may open, and
 * draws and drives the one popup that is showing. LoadTutorials turns each block ending in an
 * "end" line into a TutorialPopup in the static tutorials list, which Initialise or Reset must
 * have created first. Each frame Update passes input to the popups and returns 1 or 2 while one
 * holds the screen. Otherwise it opens the first unblocked popup whose trigger is true; the
 * trigger is a boolean expression over calling screen fields read by reflection. Open places the
 * window beside an optional latch target and aims an arrow at it, DrawActive and DrawHighlights
 * draw the first open or animating popup, and Close plays the closing animation and can invoke a
 * named screen method. A popup is dismissed by its Next button or, when a highlight path is set,
 * by clicking the highlighted target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Predestination;
namespace Predestination
{
    public partial class TutorialPopup
    {
        /// <summary>
        /// Popup window whose animation state (animating, activated, alpha, bounds) decides when
        /// the popup counts as open and how transparent every other part is drawn.
        /// </summary>
        ColouredUIElement background;
        /// <summary>
        /// The Next button; drawn and clickable only when nextButton is true, though DrawHighlight
        /// also draws it in the pulsing highlight colour whenever highlight is null.
        /// </summary>
        ColouredUIElement closeButton;
        string title;
        string text;
        /// <summary>
        /// The window area minus a tenth of its width and height on each side; rebuilt each time
        /// Open changes finalBounds.
        /// </summary>
        Rectangle textbounds;

        /// <summary>
        /// Centre of the arrow sprite; Open sets it to (-1000,-1000), off screen, when the popup
        /// latches onto nothing.
        /// </summary>
        Vector2 arrowEnd;
        /// <summary>
        /// Rotation in radians passed to the sprite draw, turning the arrow about its own centre.
        /// </summary>
        float arrowRotation;

        /// <summary>
        /// When set, HandleInput clears the caller's click flag on every frame the popup is open or
        /// animating.
        /// </summary>
        bool disableClick;
        bool disableMove;
        /// <summary>
        /// Makes Update return 2 while this popup is open, or while it animates.
        /// </summary>
        bool pause;

        /// <summary>
        /// Becomes true when the opening animation ends with background.activated set, and false
        /// when the closing animation ends.
        /// </summary>
        public bool open;
        /// <summary>
        /// Set once the popup has finished closing; Update never tests a blocked popup's trigger
        /// again, so each popup shows at most once until the list is rebuilt.
        /// </summary>
        public bool blocked;
        /// <summary>
        /// True when no highlight path is given: the popup is then dismissed with the Next button,
        /// otherwise by clicking the highlight target.
        /// </summary>
        public bool nextButton;

        /// <summary>
        /// Boolean expression over calling screen fields, evaluated by TestActivate; the first test
        /// rewrites it in place with † separators.
        /// </summary>
        public string trigger;
        
        /// <summary>
        /// Dotted field path resolved by GetLatchArea to the rectangle or point the window sits
        /// beside.
        /// </summary>
        public string latchOnto;
        /// <summary>
        /// Optional anchor name such as "topleft" or "centerright" that overrides the anchor Open
        /// would pick.
        /// </summary>
        public string corner;
        /// <summary>
        /// Every loaded popup in file order; Update, DrawActive and DrawHighlights scan it from the
        /// start, so earlier entries take precedence.
        /// </summary>
        public static List<TutorialPopup> tutorials;

        /// <summary>
        /// Text drawn in the window's bottom row, left of the Next button.
        /// </summary>
        public string ticker;
        public string highlightName;
        /// <summary>
        /// Object resolved from highlightName at Open; a ColouredUIElement, an int hex index, a
        /// Colony or an Infrastructure is recognised, and any other type matches no branch in
        /// DrawHighlight or HandleInput.
        /// </summary>
        public object highlight;

        public ColouredUIElement bottomImage;

        Texture2D arrow;

        /// <summary>
        /// Dotted path whose last segment is a method name that Close invokes on the object the
        /// earlier segments reach.
        /// </summary>
        string methodCall;
        /// <summary>
        /// -1 means the method is invoked with no arguments; any other value is passed as its
        /// single int argument.
        /// </summary>
        int methodArg;

        /// <summary>
        /// Set by DrawActive and DrawHighlights when they draw a popup; Update opens no new popup
        /// while it is set.
        /// </summary>
        public static bool opened;
        /// <summary>
        /// Set when Update opens a popup and cleared once some popup is open and finished
        /// animating; Update opens nothing else in between.
        /// </summary>
        public static bool opening;
        /// <summary>
        /// Set by Close; Update clears it when a popup is open and settled, or when no popup is
        /// open or animating.
        /// </summary>
        public static bool closing;

        /// <summary>
        /// Surface quads built once in Initialise and drawn on the planet by DrawHighlight for hex,
        /// colony and building targets.
        /// </summary>
        static Quad highlightPlanetCity, highlightPlanetHex, highlightPlanetColonyHex;

        /// <summary>
        /// Leaves the window centred with its animated bounds collapsed to a zero-size rectangle at
        /// the centre of finalBounds; Open recomputes the size and every position before the popup
        /// is first drawn.
        /// </summary>
        public TutorialPopup(ColouredUIElement backgroundImage, ColouredUIElement closeButtonImage, Texture2D arrowImage,
            string popupTitle, string popupText, string triggerName, string latchOntoName, bool disableClicking, bool pauseScreen, bool disableMapMovement, string latchCorner, string methodToCall, int argumentToCall, string bottomImageName, string ticker, string highlightName)
        {
            // The bottom image is loaded from the TutorialImages folder only when a name is given;
            // Open then uses the full window size instead of 75 percent of it.
            if (bottomImageName != null && bottomImageName.Length > 0)
            {
                bottomImage = new ColouredUIElement("", "TutorialImages\\" + bottomImageName, "", 0, 0);
            }
            this.ticker = ticker;
            this.highlightName = highlightName;
            // A popup without a highlight path needs the Next button to be dismissed; with one,
            // clicking the target dismisses it instead.
            nextButton = highlightName == null || highlightName.Length == 0;
            background = backgroundImage;
            background.Centre();

            // Zero width and height at the centre, so the window has no visible area until it is
            // opened and animated.
            background.originalBounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);
            background.bounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);
            title = popupTitle;
            closeButton = closeButtonImage;
            // Initial button spot, 35 and 8 scaled pixels in from the bottom-right corner; Draw
            // moves the button again every frame to follow the animated bounds.
            closeButton.Move(background.finalBounds.Right - (closeButton.finalBounds.Width + (int)(35 * Shared.uiScale)), background.finalBounds.Bottom - (closeButton.finalBounds.Height + (int)(8 * Shared.uiScale)));
            closeButton.AddText(14, "Next", new Color(0.8f, 0.8f, 0.8f, 1), Color.White);

            text = popupText;
            // Example: finalBounds at X 340 with width 600 gives text bounds at X 400 with width
            // 480, leaving 60 pixels on each side.
            textbounds = new Rectangle(background.finalBounds.X + background.finalBounds.Width / 10, background.finalBounds.Y + background.finalBounds.Height / 10, background.finalBounds.Width - background.finalBounds.Width / 5, background.finalBounds.Height - background.finalBounds.Height / 5);
            trigger = triggerName;
            latchOnto = latchOntoName;
            arrow = arrowImage;

            disableClick = disableClicking;
            disableMove = disableMapMovement;
            pause = pauseScreen;

            corner = latchCorner;

            methodCall = methodToCall;
            methodArg = argumentToCall;
        }

        static int lastFrame;
        
        /// <summary>
        /// Draws nothing unless the popup is open or animating; every part uses background.alpha so
        /// it fades in and out with the window.
        /// </summary>
        public void Draw()
        {
            if (background.animating || open)
            {
                Color colour = new Color(1, 1, 1, background.alpha);
                background.Draw(0);

                Shared.DrawTextInBox(16, true, title, textbounds, colour);
                // The body starts 36 scaled pixels below the title's top edge so the title, which
                // LoadTutorials pads with two blank lines, stays clear.
                Rectangle bounds = new Rectangle(textbounds.X, textbounds.Y + (int)(Shared.uiScale * 36), textbounds.Width, textbounds.Height - (int)(Shared.uiScale * 36));
                // Without a title the body starts only 6 scaled pixels down, but its height is
                // still reduced by the full 36.
                if (title.Length == 0)
                {
                    bounds = new Rectangle(textbounds.X, textbounds.Y + (int)(Shared.uiScale * 6), textbounds.Width, textbounds.Height - (int)(Shared.uiScale * 36));
                }
                if (bottomImage != null)
                {
                    // The bottom image is moved to the body's horizontal centre, half its height
                    // above the window's bottom edge, then centred on that point before drawing.
                    bottomImage.Move((int)(bounds.Center.X), (int)(background.bounds.Bottom - bottomImage.bounds.Height * 0.5f));
                    bottomImage.Centre();
                    bottomImage.Draw(colour, colour);
                }
                Shared.DrawTextInBox(14, false, text, bounds, colour);

                // Positions come from the animated bounds rather than finalBounds, so the button
                // follows the window as it grows and shrinks: it sits one and a quarter button
                // widths in from the right and one and a half heights up from the bottom.
                closeButton.Move(background.bounds.Right - (closeButton.bounds.Width + closeButton.bounds.Width / 4), background.bounds.Bottom - closeButton.bounds.Height - closeButton.bounds.Height / 2);
                if (nextButton)
                {
                    closeButton.Draw(colour, colour);
                }
                // The ticker is centred on half of the window width less the button width; for a
                // window at X 300, 600 wide, with an 80 wide button, that is 300 + 260 = 560,
                // level with the button's centre.
                Shared.DrawText(14, true, ticker, new Vector2((float)(background.bounds.X + (background.bounds.Width - closeButton.bounds.Width) / 2), (float)(closeButton.bounds.Center.Y)), colour);

                // The arrow is drawn even without a latch; Open then leaves it at (-1000,-1000),
                // off screen.
                SpriteBatchXNA.Draw(arrow, arrowEnd, null, colour, arrowRotation, new Vector2(arrow.Width / 2, arrow.Height / 2), 1, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Runs in its own additive sprite batch with depth reads and writes and culling off, so
        /// highlights add light over what is below instead of covering it.
        /// </summary>
        public void DrawHighlight()
        {
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.BackToFront);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            // Alpha pulses with Shared.pulse: with background.alpha 1 and a pulse of 0.5 it is
            // 0.75, and it fades with the window.
            Color colour = new Color(0.5f, 0.7f, 1.0f, background.alpha * (Shared.pulse + 0.25f));

            if (highlight != null)
            {
                // Exact runtime type checks, so an object of a derived type matches none of these
                // branches.
                if (highlight.GetType() == typeof(ColouredUIElement))
                {
                    ((ColouredUIElement)highlight).Draw(colour, colour);
                }
                // An int is a hex index, drawn only while the planet screen is active and not
                // zooming.
                if (highlight.GetType() == typeof(int))
                {
                    if (PlanetScreen.instance.IsActive && !PlanetScreen.instance.zooming)
                    {
                        if (PlanetScreen.instance.zoomedin)
                        {
                            // A negative nearest colony index is written back to the planet screen
                            // as 0 before it is used to index the colonies list.
                            if (PlanetScreen.instance.colonyNearest <  0) 
                            {
                                PlanetScreen.instance.colonyNearest = 0;
                            }
                            Vector3 offset = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);
                            // Zoomed in, the int indexes colonyPlaneCentres, offset from the
                            // nearest colony's location, and uses the smaller colony hex quad.
                            PlanetScreen.instance.DrawQuadOnSurface(0, highlightPlanetColonyHex, PlanetScreen.instance.planet.colonies[PlanetScreen.instance.colonyNearest].loc + PlanetScreen.instance.colonyPlaneCentres[(int)highlight], background.alpha * (Shared.pulse + 0.25f), offset, colour);
                        }
                        else
                        {
                            Vector3 offset = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);
                            // Zoomed out, the int indexes the planet's mapHex and the hex quad is
                            // drawn at that hex's centre.
                            PlanetScreen.instance.DrawQuadOnSurface(0, highlightPlanetHex, PlanetScreen.instance.planet.mapHex[(int)highlight].center, background.alpha * (Shared.pulse + 0.25f), offset, colour);
                        }
                    }
                }
                if (highlight.GetType() == typeof(Colony))
                {
                    if (PlanetScreen.instance.IsActive)
                    {
                        Vector3 offset = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);
                        PlanetScreen.instance.DrawQuadOnSurface(0, highlightPlanetCity, ((Colony)highlight).loc, background.alpha * (Shared.pulse + 0.25f), offset, colour);
                    }
                }
                if (highlight.GetType() == typeof(Infrastructure))
                {
                    if (PlanetScreen.instance.IsActive)
                    {
                        Vector3 offset = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);
                        // Buildings occupying one or more squares get the city shield quad, others
                        // the plain hex quad, both centred on the building's square.
                        if (((Infrastructure)highlight).building.sizeInSquares > 0)
                        {
                            PlanetScreen.instance.DrawQuadOnSurface(0, highlightPlanetCity, PlanetScreen.instance.planet.mapHex[((Infrastructure)highlight).sq].center, background.alpha * (Shared.pulse + 0.25f), offset, colour);
                        }
                        else
                        {
                            PlanetScreen.instance.DrawQuadOnSurface(0, highlightPlanetHex, PlanetScreen.instance.planet.mapHex[((Infrastructure)highlight).sq].center, background.alpha * (Shared.pulse + 0.25f), offset, colour);
                        }
                    }
                }
            }
            else
            {
                // With no highlight target the Next button glows instead, drawn again in the
                // additive colour over its normal image.
                closeButton.Draw(colour, colour);
            }
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Always returns 0; its effects reach the game through the popup's own fields,
        /// MouseHandler and the caller's click flag. It advances the animation, settles open or
        /// closed state and filters mouse clicks.
        /// </summary>
        public int HandleInput(GameScreen callingScreen, ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            if (!open && !background.animating)
            {
                return 0;
            }
            // One animation step per call, so animation speed follows how often Update runs.
            if (background.animating)
            {
                background.Animate();
            }
            // The animation has finished and left the window activated, so the popup now counts as
            // open.
            if (background.activated && !background.animating && !open)
            {
                open = true;
            }
            // The closing animation has finished: the popup stops drawing and is blocked, so
            // Update never activates it again.
            if (!background.activated && !background.animating && open)
            {
                open = false;
                blocked = true;
            }

            // In Next button mode every click that is not on the button is swallowed, so nothing
            // under the popup can be clicked while it shows.
            if (nextButton)
            {
                if (closeButton.Contains(x, y))
                {
                    // Close runs first, then the click is consumed and the mouse state reset, so
                    // the same click does not also act on whatever lies under the button.
                    if (click)
                    {
                        Close(callingScreen);
                        Sound.Play("button clicked");
                        MouseHandler.disableClick = true;
                        Shared.interactedWithMenu = true;
                        MouseHandler.click = false;
                        MouseHandler.leftmousedown = false;

                        MouseHandler.Reset();
                    }
                }
                else
                {
                    // With the pointer anywhere but the button, clicks are disabled and cleared on
                    // every frame.
                    MouseHandler.disableClick = true;
                    MouseHandler.click = false;
                    MouseHandler.leftmousedown = false;

                    MouseHandler.Reset();
                }
                // A click inside the window also counts as a menu interaction.
                if (background.bounds.Contains(x, y) & click)
                {
                    MouseHandler.disableClick = true;
                    Shared.interactedWithMenu = true;
                    MouseHandler.click = false;
                    MouseHandler.leftmousedown = false;

                    MouseHandler.Reset();
                }
            }

            if (!nextButton)
            {
                // In highlight mode clicks are disabled unless the pointer is on the target; a
                // click on the target closes the popup and is left untouched, so the game handles
                // that click as well.
                if (highlight != null)
                {
                    if (highlight.GetType() == typeof(ColouredUIElement))
                    {
                        if (((ColouredUIElement)highlight).bounds.Contains(x, y))
                        {
                            if (click)
                            {
                                Close(callingScreen);
                            }
                        }
                        else
                        {
                            MouseHandler.disableClick = true;
                        }
                    }

                    if (highlight.GetType() == typeof(int))
                    {
                        if (PlanetScreen.instance.IsActive)
                        {
                            if (PlanetScreen.instance.zoomedin)
                            {
                                // Zoomed in, the target is the square where a building is being
                                // placed; a negative square means nothing is being placed, so
                                // clicks stay disabled.
                                if (PlanetScreen.instance.buildingBeingPlacedSquare >= 0 && PlanetScreen.instance.buildingBeingPlacedSquare == (int)highlight)
                                {
                                    if (click)
                                    {
                                        Close(callingScreen);
                                    }
                                }
                                else
                                {
                                    MouseHandler.disableClick = true;
                                }
                            }
                            else
                            {
                                // Zoomed out, the target is the hex nearest the mouse.
                                if (PlanetScreen.instance.closestHexToMouse == (int)highlight)
                                {
                                    if (click)
                                    {
                                        Close(callingScreen);
                                    }
                                }
                                else
                                {
                                    MouseHandler.disableClick = true;
                                }
                            }
                        }
                    }

                    if (highlight.GetType() == typeof(Colony))
                    {
                        if (PlanetScreen.instance.IsActive)
                        {
                            Colony val = (Colony)highlight;
                            // A colony target matches when the hex under the mouse is the colony's
                            // own square.
                            if (PlanetScreen.instance.closestHexToMouse == val.sq)
                            {
                                if (click)
                                {
                                    Close(callingScreen);
                                }
                            }
                            else
                            {
                                MouseHandler.disableClick = true;
                            }
                        }
                    }
                    if (highlight.GetType() == typeof(Infrastructure))
                    {
                        if (PlanetScreen.instance.IsActive)
                        {
                            Infrastructure val = (Infrastructure)highlight;
                            // A building target matches on any square of its territory, not only
                            // its central square.
                            if (val.territory.Contains(PlanetScreen.instance.closestHexToMouse))
                            {
                                if (click)
                                {
                                    Close(callingScreen);
                                }
                            }
                            else
                            {
                                MouseHandler.disableClick = true;
                            }
                        }
                    }
                }
            }
            // The tutorial exit button stays clickable whatever mode the popup is in, since this
            // overrides the disabling done above.
            if (MainUI.tutorialExitButton.bounds.Contains(x, y))
            {
                MouseHandler.disableClick = false;
            }
            // The popup's own flag clears the caller's click after all MouseHandler changes, so
            // the caller sees no click this frame.
            if (disableClick)
            {
                click = false;
            }
            return 0;
        }

        /// <summary>
        /// Evaluates the trigger: terms joined by &amp;&amp; or ||, each an optional ! and then a
        /// dotted field path from the calling screen that must end in a bool. An empty trigger
        /// always passes. A failing lookup or cast returns whatever was accumulated before the
        /// failing term, which is false when the first term fails.
        /// </summary>
        public bool TestActivate(GameScreen callingScreen)
        {
            bool objectSet = false;
            if (trigger.Length > 0)
            {
                string[] triggers = new string[1];

                // put a separator in front of the logical operators so the trigger can be split on them
                trigger = trigger.Replace("&&", "†&");
                // The rewrite is stored back in trigger, so later calls find no && or || and reuse
                // the separated form. Example: "a&&!b.c" becomes "a†&!b.c" and splits into "a" and
                // "&!b.c".
                trigger = trigger.Replace("||", "†|");

                triggers[0] = trigger;

                // A trigger with no operator stays a single term and is not split.
                if (trigger.Contains("&") || trigger.Contains("|"))
                {
                    triggers = trigger.Split('†');
                }
                try
                {
                    // Public and non-public, instance and static fields can all be named in a
                    // path.
                    BindingFlags bindFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                    for (int i = 0; i < triggers.Length; i++)
                    {
                        // Terms are combined strictly left to right with no precedence, and once
                        // the running result is false every later "&" term is skipped; "|" terms
                        // are still evaluated. So "a||b" with a false is true when b is true.
                        if (i == 0 || objectSet || triggers[i].StartsWith("|"))
                        {
                            // Each term is a dotted field path walked from the calling screen;
                            // unlike highlight paths, it takes no [n] indexes.
                            string[] methodVar = new string[1];
                            methodVar[0] = triggers[i];

                            if (triggers[i].Contains("."))
                            {
                                methodVar = triggers[i].Split('.');
                            }
                            bool inver = false;
                            string firstTrigger = methodVar[0];
                            // The operator prefix only picks how the term combines and is stripped
                            // before the field lookup.
                            if (firstTrigger.StartsWith("&") || firstTrigger.StartsWith("|"))
                            {
                                firstTrigger = methodVar[0].Substring(1, methodVar[0].Length - 1);
                            }
                            // A leading ! negates only this term's value.
                            if (firstTrigger.StartsWith("!"))
                            {
                                firstTrigger = firstTrigger.Substring(1, firstTrigger.Length - 1);
                                inver = true;
                            }
                            // An unknown field name gives a null FieldInfo, and the exception this
                            // raises ends evaluation in the catch below.
                            object objectHolder = callingScreen.GetType().GetField(firstTrigger, bindFlags).GetValue(callingScreen);
                            for (int j = 1; j < methodVar.Length; j++)
                            {
                                objectHolder = objectHolder.GetType().GetField(methodVar[j], bindFlags).GetValue(objectHolder);
                            }
                            // The final field must hold a bool; any other type makes the cast
                            // throw.
                            bool value = (bool)objectHolder;
                            if (inver)
                            {
                                if (triggers[i].StartsWith("&"))
                                {
                                    // Example: with a and b.c both true, "a" sets the result to
                                    // true, then "&!b.c" gives true && !true, which is false.
                                    objectSet = objectSet && !value;
                                }
                                else if (triggers[i].StartsWith("|"))
                                {
                                    objectSet = objectSet || !value;
                                }
                                else
                                {
                                    objectSet = !value;
                                }
                            }
                            else
                            {
                                // Without negation the term's value is combined directly; a term
                                // with no prefix, only possible first, replaces the result.
                                if (triggers[i].StartsWith("&"))
                                {
                                    objectSet &= value;
                                }
                                else if (triggers[i].StartsWith("|"))
                                {
                                    objectSet |= value;
                                }
                                else
                                {
                                    objectSet = value;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // typos or just wrong stuff
                }
            }
            else
            {
                // A popup with no trigger can open as soon as Update reaches it.
                objectSet = true;
            }
            return objectSet;
        }

        /// <summary>
        /// Ignored while the window is still animating. Otherwise it sizes and centres the window
        /// and starts the opening animation; with a latch it then moves the window beside the
        /// target and aims the arrow at it.
        /// </summary>
        public void Open(GameScreen callingScreen)
        {
            // An open tooltip is force-closed so it does not overlap the popup.
            if (MainUI.tooltips.opened)
            {
                MainUI.tooltips.ForceClose();
            }
            if (!background.animating)
            {
                bool imageSeen = bottomImage != null;
                int width = (int)(background.whiteImage.Width * Shared.uiScale);
                int height = (int)(background.whiteImage.Height * Shared.uiScale);
                // Without a bottom image the window is 75 percent size: an 800x600 image at
                // uiScale 1 becomes 600x450, centred on a 1280x720 screen at (340,135).
                if (!imageSeen)
                {
                    width = (int)(background.whiteImage.Width * Shared.uiScale * 0.75f);
                    height = (int)(background.whiteImage.Height * Shared.uiScale * 0.75f);
                }
                // Frame count for the opening animation.
                background.framesCalc = GameOptions.timerTutorialAnimationFramesOpen;
                background.finalBounds = new Rectangle((int)(GameOptions.screenWidth / 2 - width / 2), (int)(GameOptions.screenHeight / 2 - height / 2), width, height);
                background.bounds = background.finalBounds;
                background.originalBounds = background.finalBounds;
                // activated starts false; HandleInput sets open only once the animation has ended
                // with activated set.
                background.activated = false;
                background.fadein = true;
                background.StartAnimating();
                // Percentage and alpha are set after StartAnimating, so these are the values the
                // first Animate call starts from.
                background.percentageOfInitial = 0;
                background.alpha = 0;

                textbounds = new Rectangle(background.finalBounds.X + background.finalBounds.Width / 10, background.finalBounds.Y + background.finalBounds.Height / 10, background.finalBounds.Width - background.finalBounds.Width / 5, background.finalBounds.Height - background.finalBounds.Height / 5);

                int width2 = (int)(closeButton.whiteImage.Width * Shared.uiScale);
                int height2 = (int)(closeButton.whiteImage.Height * Shared.uiScale);
                // The button is placed 35 and 5 pixels in from the bottom-right corner; Draw
                // repositions it each frame anyway.
                closeButton.bounds = new Rectangle(background.finalBounds.Right - (width2 + 35), background.finalBounds.Bottom - (height2 + 5), width2, height2);

                // find position closest to centre

                arrowEnd = new Vector2(-1000, -1000);
                // The highlight is resolved again on every open, so it refers to the screen's
                // current objects; a failed lookup leaves it null.
                highlight = null;
                if (highlightName.Length > 0)
                {
                    highlight = GetHighlight(callingScreen);
                }

                if (latchOnto.Length > 0)
                {
                    // Anchors are chosen from the nine corner, edge-midpoint and centre points of
                    // this rectangle.
                    Rectangle otherRect = GetLatchArea(callingScreen);
                    Vector2 TL, TC, TR, CL, CR, BL, BC, BR, CC;
                    TL = new Vector2(otherRect.Left, otherRect.Top);
                    TC = new Vector2(otherRect.Center.X, otherRect.Top);
                    TR = new Vector2(otherRect.Right, otherRect.Top);

                    BL = new Vector2(otherRect.Left, otherRect.Bottom);
                    BC = new Vector2(otherRect.Center.X, otherRect.Bottom);
                    BR = new Vector2(otherRect.Right, otherRect.Bottom);

                    CC = new Vector2(otherRect.Center.X, otherRect.Center.Y);
                    CL = new Vector2(otherRect.Left, otherRect.Center.Y);
                    CR = new Vector2(otherRect.Right, otherRect.Center.Y);

                    // Distances are measured from the screen centre, so the window is placed on
                    // the side of the target facing the middle of the screen.
                    Vector2 screenCent = new Vector2(GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);

                    float distTL = Vector2.Distance(TL, screenCent);
                    float distTC = Vector2.Distance(TC, screenCent);
                    float distTR = Vector2.Distance(TR, screenCent);

                    float distBL = Vector2.Distance(BL, screenCent);
                    float distBC = Vector2.Distance(BC, screenCent);
                    float distBR = Vector2.Distance(BR, screenCent);

                    float distCC = Vector2.Distance(CC, screenCent);
                    float distCL = Vector2.Distance(CL, screenCent);
                    float distCR = Vector2.Distance(CR, screenCent);

                    // Points are tested in the order TL, TC, TR, BL, BC, BR, CC, CL, CR, and the
                    // strict comparison keeps the earlier one on a tie.
                    Vector2 closestPoint = screenCent;
                    Vector2 arrowDir = new Vector2(0, 0);
                    float distance = float.MaxValue;

                    if (distTL < distance)
                    {
                        closestPoint = TL;
                        distance = distTL;
                    }
                    if (distTC < distance)
                    {
                        closestPoint = TC;
                        distance = distTC;
                    }
                    if (distTR < distance)
                    {
                        closestPoint = TR;
                        distance = distTR;
                    }

                    if (distBL < distance)
                    {
                        closestPoint = BL;
                        distance = distBL;
                    }
                    if (distBC < distance)
                    {
                        closestPoint = BC;
                        distance = distBC;
                    }
                    if (distBR < distance)
                    {
                        closestPoint = BR;
                        distance = distBR;
                    }

                    if (distCC < distance)
                    {
                        closestPoint = CC;
                        distance = distCC;
                    }
                    if (distCL < distance)
                    {
                        closestPoint = CL;
                        distance = distCL;
                    }
                    if (distCR < distance)
                    {
                        closestPoint = CR;
                        distance = distCR;
                    }

                    Vector2 lasttime = closestPoint;
                    // Centre-line points win within 20 pixels, with TC checked last so it beats
                    // CC, which beats BC. Example, rect (600,500,40,20) and centre (640,360): TR
                    // is nearest at 140, CC at 151.3 and TC at 141.4 are close enough, and BC at
                    // 161.2 is not, so TC is used.
                    if (Math.Abs(distBC - Vector2.Distance(lasttime, screenCent)) < 20)
                    {
                        closestPoint = BC;
                    }
                    if (Math.Abs(distCC - Vector2.Distance(lasttime, screenCent)) < 20)
                    {
                        closestPoint = CC;
                    }
                    if (Math.Abs(distTC - Vector2.Distance(lasttime, screenCent)) < 20)
                    {
                        closestPoint = TC;
                    }

                    // A recognised corner name, compared case-insensitively, replaces the computed
                    // anchor; an empty or unknown name keeps it.
                    if (corner.ToLowerInvariant() == "topleft")
                    {
                        closestPoint = TL;
                    }
                    if (corner.ToLowerInvariant() == "topcenter")
                    {
                        closestPoint = TC;
                    }
                    if (corner.ToLowerInvariant() == "topright")
                    {
                        closestPoint = TR;
                    }

                    if (corner.ToLowerInvariant() == "bottomleft")
                    {
                        closestPoint = BL;
                    }
                    if (corner.ToLowerInvariant() == "bottomcenter")
                    {
                        closestPoint = BC;
                    }
                    if (corner.ToLowerInvariant() == "bottomright")
                    {
                        closestPoint = BR;
                    }

                    if (corner.ToLowerInvariant() == "centercenter")
                    {
                        closestPoint = CC;
                    }
                    if (corner.ToLowerInvariant() == "centerleft")
                    {
                        closestPoint = CL;
                    }
                    if (corner.ToLowerInvariant() == "centerright")
                    {
                        closestPoint = CR;
                    }

                    Rectangle screenRect = new Rectangle(0, 0, GameOptions.screenWidth, GameOptions.screenHeight);
                    // An anchor off screen falls back to the screen centre; a zero arrow direction
                    // is replaced by a straight down direction before normalising.
                    if (!screenRect.Contains((int)closestPoint.X, (int)closestPoint.Y))
                    {
                        closestPoint = new Vector2(GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
                    }
                    // Direction from the screen centre to the anchor; the window is later moved
                    // against it, back toward the centre.
                    arrowDir = new Vector2(closestPoint.X - screenCent.X, closestPoint.Y - screenCent.Y);
                    if (arrowDir == Vector2.Zero)
                    {
                        arrowDir = Vector2.UnitY;
                    }
                    arrowDir.Normalize();
                    // The step length is half the arrow's larger side, by integer division: a
                    // 64x32 arrow gives steps of 32 pixels.
                    arrowDir *= Math.Max(arrow.Width, arrow.Height) / 2;
                    Vector2 origin = new Vector2(0, 0);

                    // The window starts centred on the anchor and then steps away from it.
                    background.Move((int)closestPoint.X, (int)closestPoint.Y);
                    background.Centre();

                    // The window steps toward the screen centre until it no longer overlaps the
                    // latch rectangle; the do-while takes at least one step even when it starts
                    // clear.
                    do
                    {
                        background.MoveBy((int)-arrowDir.X, (int)-arrowDir.Y);
                        origin = origin + new Vector2((int)-arrowDir.X, (int)-arrowDir.Y);
                    }
                    while (background.finalBounds.Intersects(otherRect));
                    // One extra step leaves at least one arrow half-length of space between window
                    // and target, which the arrow occupies.
                    background.MoveBy((int)-arrowDir.X, (int)-arrowDir.Y);

                    // Copying final bounds into bounds and originalBounds makes the opening
                    // animation start from the latched position rather than the screen centre.
                    background.originalBounds = background.finalBounds;
                    background.bounds = background.finalBounds;


                    closeButton.bounds = new Rectangle(background.finalBounds.Right - (width2 + 35), background.finalBounds.Bottom - (height2 + 5), width2, height2);
                    textbounds = new Rectangle(background.finalBounds.X + background.finalBounds.Width / 10, background.finalBounds.Y + background.finalBounds.Height / 10, background.finalBounds.Width - background.finalBounds.Width / 5, background.finalBounds.Height - background.finalBounds.Height / 5);
                    // The arrow is centred one step back from the anchor toward the screen centre,
                    // inside the gap left above.
                    arrowEnd = new Vector2(closestPoint.X - arrowDir.X, closestPoint.Y - arrowDir.Y);

                    Vector2 rotScreenCent = new Vector2(arrowEnd.X - background.finalBounds.Center.X, arrowEnd.Y - background.finalBounds.Center.Y);
                    rotScreenCent.Normalize();
                    // Direction from the window centre to the arrow; the added quarter turn maps
                    // the texture's upward direction onto that vector.
                    arrowRotation = (float)Math.Atan2(rotScreenCent.Y, rotScreenCent.X) + MathHelper.PiOver2;
                }
            }
        }

        /// <summary>
        /// Resolves a dotted path of fields from the calling screen; segments after the first may
        /// take a [n] index into a list or array. The path defaults to highlightName, and
        /// GetLatchArea passes the latch path instead. Any failure returns null.
        /// </summary>
        private object GetHighlight(GameScreen callingScreen, string path = null)
        {
            string highlightName = path ?? this.highlightName;
            object objectHolder = null;

            string[] methodVar = new string[1];
            methodVar[0] = highlightName;
            if (highlightName.Contains("."))
            {
                methodVar = highlightName.Split('.');
            }
            try
            {
                BindingFlags bindFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                objectHolder = callingScreen.GetType().GetField(methodVar[0], bindFlags).GetValue(callingScreen);
                for (int i = 1; i < methodVar.Length; i++)
                {
                    bool hasBrackets = false;
                    int brackets = 0;
                    if (methodVar[i].Contains("["))
                    {
                        int bracketPos = methodVar[i].IndexOf("[");
                        // Only the single character after the bracket is parsed, so indexes run
                        // from 0 to 9.
                        brackets = int.Parse(methodVar[i].Substring(bracketPos + 1, 1));
                        methodVar[i] = methodVar[i].Substring(0, bracketPos);
                        hasBrackets = true;
                    }

                    if (hasBrackets)
                    {
                        object list = objectHolder.GetType().GetField(methodVar[i], bindFlags).GetValue(objectHolder);
                        // Indexing works only when the field's runtime type is exactly one of
                        // these lists or arrays.
                        if (list.GetType() == typeof(List<ColouredUIElement>))
                        {
                            objectHolder = ((List<ColouredUIElement>)list)[brackets];
                        }
                        if (list.GetType() == typeof(List<Planet>))
                        {
                            objectHolder = ((List<Planet>)list)[brackets];
                        }
                        if (list.GetType() == typeof(List<Star>))
                        {
                            objectHolder = ((List<Star>)list)[brackets];
                        }
                        if (list.GetType() == typeof(List<RadialMenu>))
                        {
                            objectHolder = ((List<RadialMenu>)list)[brackets];
                        }
                        if (list.GetType() == typeof(List<Colony>))
                        {
                            objectHolder = ((List<Colony>)list)[brackets];
                        }
                        if (list.GetType() == typeof(List<PlanetScout>))
                        {
                            objectHolder = ((List<PlanetScout>)list)[brackets];
                        }
                        if (list.GetType() == typeof(List<Infrastructure>))
                        {
                            objectHolder = ((List<Infrastructure>)list)[brackets];
                        }

                        if (list.GetType() == typeof(ColouredUIElement[]))
                        {
                            objectHolder = ((ColouredUIElement[])list)[brackets];
                        }
                        if (list.GetType() == typeof(Planet[]))
                        {
                            objectHolder = ((Planet[])list)[brackets];
                        }
                        if (list.GetType() == typeof(Star[]))
                        {
                            objectHolder = ((Star[])list)[brackets];
                        }
                        if (list.GetType() == typeof(RadialMenu[]))
                        {
                            objectHolder = ((RadialMenu[])list)[brackets];
                        }
                        if (list.GetType() == typeof(Colony[]))
                        {
                            objectHolder = ((Colony[])list)[brackets];
                        }
                        if (list.GetType() == typeof(PlanetScout[]))
                        {
                            objectHolder = ((PlanetScout[])list)[brackets];
                        }
                        if (list.GetType() == typeof(Infrastructure[]))
                        {
                            objectHolder = ((Infrastructure[])list)[brackets];
                        }
                    }
                    else
                    {
                        // A plain segment reads the named field from the current object.
                        objectHolder = objectHolder.GetType().GetField(methodVar[i], bindFlags).GetValue(objectHolder);
                    }
                }
                
            }
            catch (Exception)
            {
                // typos or just wrong stuff
                return null;
            }
            return objectHolder;
        }

        /// <summary>
        /// Resolves the latch path like the highlight path and returns the screen area of what it
        /// names: the bounds of a UI element, or a point for a screen position (Vector2) or a
        /// planet screen world position (Vector3). A rectangle at 0,0 means no area was found.
        /// </summary>
        private Rectangle GetLatchArea(GameScreen callingScreen)
        {
            object latch = GetHighlight(callingScreen, latchOnto);
            if (latch is Vector3)
            {
                // An identity world matrix treats the Vector3 as a world position seen by the
                // planet camera, and the projected depth is dropped.
                Vector3 projected = Shared.cameraPlanet.Viewport.Project((Vector3)latch, Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);
                latch = new Vector2(projected.X, projected.Y);
            }
            if (latch is Vector2)
            {
                // A point becomes a zero-size rectangle, which Open's anchor search and overlap
                // loop still work with.
                return new Rectangle((int)((Vector2)latch).X, (int)((Vector2)latch).Y, 0, 0);
            }
            // GetField without binding flags finds only a public instance field named bounds, and
            // its value must be a Rectangle for the cast.
            FieldInfo bounds = latch == null ? null : latch.GetType().GetField("bounds");
            // Rectangle.Empty lies at 0,0, which Update treats as "not found" — as it also does a
            // real element or point at the screen origin.
            return bounds == null ? Rectangle.Empty : (Rectangle)bounds.GetValue(latch);
        }

        /// <summary>
        /// Ignored while the window is animating, so a click during the opening animation does not
        /// close the popup. It sets the closing frame count and starts the animation; HandleInput
        /// marks the popup closed and blocked when that finishes.
        /// </summary>
        public void Close(GameScreen callingScreen)
        {
            if (!background.animating)
            {
                // The static flag is set before the optional method runs, so that method already
                // sees closing as true.
                closing = true;
                background.framesCalc = GameOptions.timerTutorialAnimationFramesClose;
                background.StartAnimating();
                if (methodCall.Length > 0)
                {
                    object objectHolder = callingScreen;
                    BindingFlags bindFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

                    // Every segment but the last is a field step, indexed as in GetHighlight with
                    // single-digit indexes; the last is the method name. No exception here is
                    // caught, so a bad path or a failing method reaches the caller.
                    string[] methodVar = methodCall.Split('.');
                    objectHolder = callingScreen;
                    for (int i = 0; i < methodVar.Length - 1; i++)
                    {
                        bool hasBrackets = false;
                        int brackets = 0;
                        if (methodVar[i].Contains("["))
                        {
                            int bracketPos = methodVar[i].IndexOf("[");
                            brackets = int.Parse(methodVar[i].Substring(bracketPos + 1, 1));
                            methodVar[i] = methodVar[i].Substring(0, bracketPos);
                            hasBrackets = true;
                        }

                        if (hasBrackets)
                        {
                            object list = objectHolder.GetType().GetField(methodVar[i], bindFlags).GetValue(objectHolder);
                            if (list.GetType() == typeof(List<ColouredUIElement>))
                            {
                                objectHolder = ((List<ColouredUIElement>)list)[brackets];
                            }
                            if (list.GetType() == typeof(List<Planet>))
                            {
                                objectHolder = ((List<Planet>)list)[brackets];
                            }
                            if (list.GetType() == typeof(List<Star>))
                            {
                                objectHolder = ((List<Star>)list)[brackets];
                            }
                            if (list.GetType() == typeof(List<RadialMenu>))
                            {
                                objectHolder = ((List<RadialMenu>)list)[brackets];
                            }
                            if (list.GetType() == typeof(List<Colony>))
                            {
                                objectHolder = ((List<Colony>)list)[brackets];
                            }
                            if (list.GetType() == typeof(List<PlanetScout>))
                            {
                                objectHolder = ((List<PlanetScout>)list)[brackets];
                            }
                            if (list.GetType() == typeof(List<Infrastructure>))
                            {
                                objectHolder = ((List<Infrastructure>)list)[brackets];
                            }

                            if (list.GetType() == typeof(ColouredUIElement[]))
                            {
                                objectHolder = ((ColouredUIElement[])list)[brackets];
                            }
                            if (list.GetType() == typeof(Planet[]))
                            {
                                objectHolder = ((Planet[])list)[brackets];
                            }
                            if (list.GetType() == typeof(Star[]))
                            {
                                objectHolder = ((Star[])list)[brackets];
                            }
                            if (list.GetType() == typeof(RadialMenu[]))
                            {
                                objectHolder = ((RadialMenu[])list)[brackets];
                            }
                            if (list.GetType() == typeof(Colony[]))
                            {
                                objectHolder = ((Colony[])list)[brackets];
                            }
                            if (list.GetType() == typeof(PlanetScout[]))
                            {
                                objectHolder = ((PlanetScout[])list)[brackets];
                            }
                            if (list.GetType() == typeof(Infrastructure[]))
                            {
                                objectHolder = ((Infrastructure[])list)[brackets];
                            }
                        }
                        else
                        {
                            objectHolder = objectHolder.GetType().GetField(methodVar[i], bindFlags).GetValue(objectHolder);
                        }
                    }
                    // The method is found by name alone among public, non-public, instance and
                    // static members.
                    MethodInfo method = objectHolder.GetType().GetMethod(methodVar[methodVar.Length - 1], bindFlags);
                    // Because -1 means "no argument", a method cannot be passed -1 itself.
                    if (methodArg == -1)
                    {
                        method.Invoke(objectHolder, new object[0]);
                    }
                    else
                    {
                        method.Invoke(objectHolder, new object[] { methodArg });
                    }
                }
            }
        }

        /// <summary>
        /// Parses key=value lines in blocks ended by an "end" line and appends one popup per block
        /// to tutorials. Keys are case-insensitive, a repeated key keeps its last value, and
        /// anything after the last "end" is dropped.
        /// </summary>
        public static void LoadTutorials(string filename)
        {
            List<TutorialPopup> newTutorials = new List<TutorialPopup>();
            String texts = System.IO.File.ReadAllText(filename);
            
            string titleHolder = "";
            string descriptionHolder = "";
            string triggerHolder = "";
            string latchHolder = "";
            string cornerHolder = "";
            string methodHolder = "";
            bool disableHolder = false;
            bool clickHolder = false;
            bool pauseHolder = false;
            int argumentHolder = -1;
            string imageHolder = ""; 
            string tickerHolder = "";
            string highlightHolder = "";

            // Single spaces around '=' are removed so "title = Hello" and "title=Hello" read the
            // same.
            texts = texts.Replace(" = ", "=");
            texts = texts.Replace("= ", "=");
            texts = texts.Replace(" =", "=");
            // Both line ending characters become † separators, so Windows and Unix files split the
            // same way.
            texts = texts.Replace("\r", "†");
            texts = texts.Replace("\n", "†");
            texts = texts.Replace("\t", "");
            // Each pass roughly halves a run of separators; five passes collapse runs of up to 32
            // into one, removing blank lines.
            texts = texts.Replace("††", "†");
            texts = texts.Replace("††", "†");
            texts = texts.Replace("††", "†");
            texts = texts.Replace("††", "†");
            texts = texts.Replace("††", "†");
            string[] lines = texts.Split('†');
            if (lines != null && lines.Length > 0)
            {
                // Reading starts at index 1, so the file's first line is never parsed.
                for (int i = 1; i < lines.Length; i++)
                {
                    // Lines starting with // or # are comments.
                    if (lines[i].Length > 0 && lines[i].Length > 0 && !lines[i].StartsWith("//") && !lines[i].StartsWith("#"))
                    {
                        // Only the text between the first and second '=' is kept as the value.
                        string[] entries = lines[i].Split('=');
                        if (entries[0].ToLowerInvariant() == "title")
                        {
                            titleHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "description")
                        {
                            descriptionHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "trigger")
                        {
                            triggerHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "latch")
                        {
                            latchHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "corner")
                        {
                            cornerHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "method call")
                        {
                            methodHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "method arg")
                        {
                            // int.Parse throws on a non-numeric value and nothing here catches it,
                            // so one bad line stops the whole load.
                            argumentHolder = int.Parse(entries[1]);
                        }
                        else if (entries[0].ToLowerInvariant() == "bottom img")
                        {
                            imageHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "ticker")
                        {
                            tickerHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "highlight")
                        {
                            highlightHolder = entries[1];
                        }
                        else if (entries[0].ToLowerInvariant() == "disable map")
                        {
                            // Flag keys are switched on by their presence alone; any value after
                            // '=' is ignored.
                            disableHolder = true;
                        }
                        else if (entries[0].ToLowerInvariant() == "disable click")
                        {
                            clickHolder = true;
                        }
                        else if (entries[0].ToLowerInvariant() == "pause")
                        {
                            pauseHolder = true;
                        }
                        else if (entries[0].ToLowerInvariant() == "end")
                        {
                            // Each popup gets its own window, button and arrow texture, built when
                            // its "end" line is read.
                            ColouredUIElement background = new ColouredUIElement("blank", "Windows\\Ship noblur", "blank", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);//game window bg
                            ColouredUIElement closeButtonImage = new ColouredUIElement("FleetCombat\\Close Button", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);

                            Texture2D arrowImage = Shared.Content.Load<Texture2D>("tutorialarrow.png");

                            // A literal backslash-n in the description becomes a real line break.
                            descriptionHolder = descriptionHolder.Replace("\\n", "\n");
                            if (titleHolder.Length > 0)
                            {
                                // Two padded line breaks after the title keep it apart from the
                                // body, which Draw places just below it.
                                titleHolder = titleHolder + " \n \n ";
                            }
                            // The disable click key feeds disableClicking, pause feeds pauseScreen
                            // and disable map feeds disableMapMovement.
                            TutorialPopup popup = new TutorialPopup(background, closeButtonImage, arrowImage, titleHolder, descriptionHolder, triggerHolder, latchHolder, clickHolder, pauseHolder, disableHolder, cornerHolder, methodHolder, argumentHolder, imageHolder, tickerHolder, highlightHolder);
                            newTutorials.Add(popup);

                            titleHolder = "";
                            descriptionHolder = "";
                            triggerHolder = "";
                            latchHolder = "";
                            cornerHolder = "";
                            methodHolder = "";
                            disableHolder = false;
                            clickHolder = false;
                            pauseHolder = false;
                            argumentHolder = -1;
                            imageHolder = "";
                            tickerHolder = "";
                            highlightHolder = "";
                        }
                    }
                }
            }
            // New popups are appended, so loading a second file adds to the list rather than
            // replacing it.
            tutorials.AddRange(newTutorials);
        }

        /// <summary>
        /// Draws only the first popup that is open or animating and records in opened whether one
        /// was drawn, which Update reads before opening another.
        /// </summary>
        public static void DrawActive()
        {
            opened = false;
            for (int i = 0; i < tutorials.Count; i++)
            {
                if (tutorials[i].open || tutorials[i].background.animating)
                {
                    tutorials[i].Draw();
                    opened = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Same selection as DrawActive, for the additive highlight pass; it also rewrites opened.
        /// </summary>
        public static void DrawHighlights()
        {
            opened = false;
            for (int i = 0; i < tutorials.Count; i++)
            {
                if (tutorials[i].open || tutorials[i].background.animating)
                {
                    tutorials[i].DrawHighlight();
                    opened = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns 2 while a pausing popup is open or animating, 1 while a non-pausing popup is
        /// open, and 0 otherwise. The two return paths end the loop early, so later popups get no
        /// input that frame. When nothing is showing it opens at most one popup whose trigger
        /// passes.
        /// </summary>
        public static int Update(GameScreen callingScreen, ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // Cleared every frame before any popup can set it, so click blocking lasts only while
            // a popup asks for it.
            MouseHandler.disableClick = false;
            bool active = false;
            for (int i = 0; i < tutorials.Count; i++)
            {
                tutorials[i].HandleInput(callingScreen, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);

                // HandleInput can reach arbitrary screen methods through Close, so the list may
                // have been emptied or replaced before it is indexed again.
                if (tutorials.Count == 0)
                    return 0;

                // A popup that is open and done animating ends both the opening and closing
                // phases.
                if (tutorials[i].open && !tutorials[i].background.animating)
                {
                    opening = false;
                }
                if (tutorials[i].open && !tutorials[i].background.animating)
                {
                    closing = false;
                }
                if (tutorials[i].open || tutorials[i].background.animating)
                {
                    active = true;
                }
                // Both pause checks come before the non-pause check for animating popups, so an
                // animating popup without pause does not stop the loop.
                if (tutorials[i].open && tutorials[i].pause)
                {
                    return 2;
                }
                if (tutorials[i].open && !tutorials[i].pause)
                {
                    return 1;
                }
                if (tutorials[i].background.animating && tutorials[i].pause)
                {
                    return 2;
                }
            }
            // With nothing open or animating, any closing phase is over.
            if (!active)
            {
                closing = false;
            }
            for (int i = 0; i < tutorials.Count; i++)
            {
                // A candidate must be unblocked and idle, with no popup drawn last frame and none
                // in the middle of opening.
                if (!tutorials[i].blocked && !opened && !opening && !tutorials[i].background.animating)
                {
                    bool canActivate = tutorials[i].TestActivate(callingScreen);
                    if (canActivate && tutorials[i].latchOnto.Length > 0)
                    {
                        // A latched popup waits until its target resolves, even when its trigger
                        // passes.
                        Rectangle otherRect = tutorials[i].GetLatchArea(callingScreen);
                        // Only the position is checked, so a zero-size point latch counts as found
                        // unless it lies at 0,0.
                        if (otherRect.X == 0 && otherRect.Y == 0)
                        {
                            // no latch rect found
                            canActivate = false;
                        }
                    }
                    // Returning straight after opening means at most one popup opens per frame,
                    // the earliest in the list.
                    if (canActivate)
                    {
                        opening = true;
                        tutorials[i].Open(callingScreen);
                        lastFrame = Shared.frame;
                        return 0;
                    }
                }
            }
            return 0;
        }

        internal static void Initialise()
        {
            tutorials = new List<TutorialPopup>();

            int equal = 90;
            // lets get arbitrary
            int getRidOfZeros = (int)(5675550f / equal);
            // Traced: 5675550 / 90 = 63061.67, truncated to 63061, times 0.00003205128 gives about
            // 2.021 world units per texture pixel.
            float conversion = getRidOfZeros * 0.00003205128f;
            Texture2D cityShield = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\cityshield.png");
            Texture2D hexShield = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\city health hex plain.png");
            highlightPlanetCity = new Quad(cityShield.Width * conversion, cityShield.Height * conversion, cityShield, 1);
            highlightPlanetHex = new Quad(hexShield.Width * conversion, hexShield.Height * conversion, hexShield, 1);

            // asing arbitrary values for other things
            float colonyDif = 0.13f;
            Texture2D colonyShield = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\PlanetScreen\\cityshield.png");
            // The colony quad uses the same city shield texture at 0.13 units per pixel, much
            // smaller than the other two quads.
            highlightPlanetColonyHex = new Quad(colonyShield.Width * colonyDif, colonyShield.Height * colonyDif, colonyShield, 1);

        }

        /// <summary>
        /// Empties the list and clears the static phase flags; the quads built in Initialise are
        /// kept.
        /// </summary>
        internal static void Reset()
        {
            tutorials = new List<TutorialPopup>();
            opened = false;
            opening = false;
            closing = false;
        }
    }
}
