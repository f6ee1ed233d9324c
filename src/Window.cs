/*
 * Base class for on-screen windows: a rectangle with a background element and child elements that
 * move with it. It also animates bounds between rectangles using elapsed game time. HandleInput
 * passes mouse state to MouseMoved, MouseDown and MouseUp in that order. A result of 1 closes the
 * window and 2 minimises it. Each AnimateTo variant records the current bounds and a target, and
 * Animate is then called every frame to interpolate. When a closing animation ends, activated is
 * cleared and the window stops drawing and handling input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public class Window
    {
        public Rectangle bounds;
        public Rectangle originalBounds;
        public Rectangle finalBounds;
        public string windowName;
        public string buttonType;

        /// <summary>
        /// Holds the blur setting last seen, so Draw can reload the background texture when
        /// GameOptions.uiBlur changes.
        /// </summary>
        bool cacheblur = GameOptions.uiBlur;

        //The GUI elements inside of this window
        public ColouredUIElement background;
        /// <summary>
        /// Index 0 is always the background, and Draw overwrites that slot with the current
        /// background each frame.
        /// </summary>
        public List<ColouredUIElement> elements;

        //True if currently dragging
        public bool dragging;

        //True if currently being animating
        public bool animating;

        //True if currently being drawn
        public bool activated;
        //Closing is true if the window is animating to close
        public bool closing;
        //True if the window can be moved
        public bool canMove;

        //Time animations started
        public double startTime;
        /// <summary>
        /// timeCalc holds the full animation duration in milliseconds and animTime the milliseconds
        /// remaining.
        /// </summary>
        public double timeCalc;
        public double animTime;

        /// <summary>
        /// Runs from 0 to 1 while opening or moving, and from 1 to 0 while closing.
        /// </summary>
        public float transition;

        /// <summary>
        /// While set, MouseDown will not start a drag. MouseUp clears it.
        /// </summary>
        public bool buttonPressed;

        public int resizex;
        public int resizey;

        /// <summary>
        /// Fraction of the animation still left: 1 at the start, 0 at the end.
        /// </summary>
        public float percentageOfInitial;

        //constructor
        public Window(string windowName, int topLeftX, int topLeftY, int width, int height)
        {
            this.buttonType = "planet";

            this.windowName = windowName;

            // Only the local parameter gets the " noblur" suffix. The windowName field keeps the
            // bare name, and Draw adds the suffix itself.
            if (!GameOptions.uiBlur)
            {
                windowName = windowName + " noblur";
            }

            //Create the background as a properly scaled image
            background = new ColouredUIElement("", "\\Windows\\" + windowName, "", 0, 0);

            //Create an empty list of the GUI elements
            elements = new List<ColouredUIElement>();

            //Add the background to the typical draw list
            elements.Add(background);

            bounds = new Rectangle(topLeftX, topLeftY, width, height);
            originalBounds = new Rectangle(topLeftX, topLeftY, width, height);
            finalBounds = new Rectangle(topLeftX, topLeftY, width, height);

            dragging = false;
            canMove = false;
        }

        /// <summary>
        /// Used by CopyWindow only. It leaves elements and background null.
        /// </summary>
        Window() { }

        public void AnimateTo(int milliseconds, Rectangle newBounds)
        {
            // No animation starts before game time exists.
            if (Shared.time == null) { return; }
            startTime = Shared.time.TotalGameTime.TotalMilliseconds;

            animating = true;
            animTime = milliseconds;
            timeCalc = animTime;
            finalBounds = newBounds;
            // The start rectangle is the current bounds, so a new animation continues smoothly
            // from wherever an earlier one stopped.
            originalBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            closing = false;
        }

        /// <summary>
        /// Creates a copy of the window in a new object
        /// </summary>
        public Window CopyWindow()
        {
            // Copies geometry, flags and animation timing only. Elements, background, names and
            // canMove are not copied.
            Window output = new Window();

            output.bounds = this.bounds;
            output.originalBounds = this.originalBounds;
            output.finalBounds = this.finalBounds;

            output.dragging = this.dragging;

            //True if currently being animating
            output.animating = this.animating;

            //True if currently being drawn
            output.activated = this.activated;

            output.closing = this.closing;

            //Time animations started
            output.startTime = this.startTime;
            output.timeCalc = this.timeCalc;
            output.animTime = this.animTime;

            output.transition = this.transition;
            
            output.buttonPressed = this.buttonPressed;
            
            output.resizex = this.resizex;
            output.resizey = this.resizey;

            return output;
        }

        public void AnimateTo(int milliseconds, int x, int y)
        {
            startTime = Shared.time.TotalGameTime.TotalMilliseconds;

            animating = true;
            animTime = milliseconds;
            timeCalc = animTime;
            // Moves the window while keeping its current size.
            finalBounds = new Rectangle(x, y, bounds.Width, bounds.Height);
            originalBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            closing = false;
        }

        public void AnimateUsingExistingBounds(int milliseconds)
        {
            // Reuses originalBounds and finalBounds exactly as callers have already set them.
            startTime = Shared.time.TotalGameTime.TotalMilliseconds;

            animating = true;
            animTime = milliseconds;
            timeCalc = animTime;
            closing = false;
        }

        public virtual int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif)
        {
            if (!activated)
            {
                return -2;
            }

            // -2 means inactive or no release this tick. The base MouseUp returns -1. Subclass
            // overrides of MouseUp can return 1 or 2 to trigger close or minimise.
            int output = -2;

            //Update for the mouse moving
            MouseMoved(x, y, xdif, ydif);

            //Update for the mouse being down
            if (leftmousedown)
                MouseDown(x, y);

            //Update for the mouse coming back up
            if (clickRelease)
                output = MouseUp();

            //Close the window
            if (output == 1)
            {
                Close(GameOptions.timerWindowAnimationFrames);
            }

            if (output == 2)
            {
                Minimise();
            }

            return output;
        }

        public virtual void Close(int closeTime)
        {
            // The 50 by 50 target's top-left corner is the current centre. Setting closing after
            // AnimateTo makes Animate deactivate the window at the end.
            AnimateTo(closeTime, new Rectangle(bounds.Center.X, bounds.Center.Y, 50, 50));
            closing = true;
        }

        public virtual void CloseSilently(int closeTime)
        {
            AnimateTo(closeTime, new Rectangle(bounds.Center.X, bounds.Center.Y, 50, 50));
            closing = true;
        }

        //Minimise the window to the taskbar
        public void Minimise()
        {
            // Shrinks over 400 ms toward the taskbar's next button slot, then deactivates like a
            // close.
            AnimateTo(400, new Rectangle((int)MainUI.taskBar.NextButtonLocation().X, (int)MainUI.taskBar.NextButtonLocation().Y, 50, 50));
            closing = true;
        }

        public virtual void Animate()
        {
            //Animate the bounds of the window if we are currently animating
            if (animating)
            {
                // Subtracts the time since the last call, so Animate must run every frame for the
                // duration to be correct.
                animTime -= Shared.time.TotalGameTime.TotalMilliseconds - startTime;
                startTime = Shared.time.TotalGameTime.TotalMilliseconds;
                if (animTime < 0) animTime = 0;

                percentageOfInitial = (float)animTime / (float)timeCalc;

                transition = 1 - percentageOfInitial;
                if (closing)
                {
                    transition = percentageOfInitial;
                }

                // Linear blend. With timeCalc 400 and 100 ms elapsed, percentageOfInitial is 0.75,
                // so originalBounds.X 0 and finalBounds.X 200 give newX 50.
                float newX = originalBounds.X * (float)percentageOfInitial + finalBounds.X * (float)(1 - percentageOfInitial);
                float newY = originalBounds.Y * (float)percentageOfInitial + finalBounds.Y * (float)(1 - percentageOfInitial);

                float newWidth = originalBounds.Width * (float)percentageOfInitial + finalBounds.Width * (float)(1 - percentageOfInitial);
                float newHeight = originalBounds.Height * (float)percentageOfInitial + finalBounds.Height * (float)(1 - percentageOfInitial);

                // Shifts child elements by the position change before bounds is replaced. Children
                // are moved, never resized.
                MoveBy((int)newX - bounds.X, (int)newY - bounds.Y);
                bounds = new Rectangle((int)newX, (int)newY, (int)newWidth, (int)newHeight);

                if (animTime <= 0)
                {
                    animating = false;

                    // Snaps exactly to the target, removing any leftover from truncating floats to
                    // ints.
                    MoveBy(finalBounds.X - bounds.X, finalBounds.Y - bounds.Y);

                    bounds.X = finalBounds.X;
                    bounds.Y = finalBounds.Y;
                    bounds.Width = finalBounds.Width;
                    bounds.Height = finalBounds.Height;

                    if (closing)
                    {
                        activated = false;
                    }
                }
            }
        }

        public virtual void Move(int x, int y)
        {
            int oldX = bounds.X;
            int oldY = bounds.Y;

            bounds.X = x;
            bounds.Y = y;

            // Children move by the change in position, so their offsets from the window stay
            // fixed.
            int difX = bounds.X - oldX;
            int difY = bounds.Y - oldY;

            //Loop through all of the GUI elements in the window
            foreach (ColouredUIElement element in elements)
            {
                element.bounds.X += difX;
                element.bounds.Y += difY;
            }
        }

        public virtual void MoveBy(int x, int y)
        {
            bounds.X += x;
            bounds.Y += y;

            foreach (ColouredUIElement element in elements)
            {
                element.bounds.X += x;
                element.bounds.Y += y;
            }
        }

        public virtual void Resize(int width, int height)
        {
            bounds.Width = width;
            bounds.Height = height;

            // Neither side may shrink below 200. Child elements are not touched.
            if (bounds.Width < 200) bounds.Width = 200;
            if (bounds.Height < 200) bounds.Height = 200;
        }

        public virtual void ResizeBy(int width, int height)
        {
            bounds.Width += width;
            bounds.Height += height;

            if (bounds.Width < 200) bounds.Width = 200;
            if (bounds.Height < 200) bounds.Height = 200;
        }

        //Restores this window to the given bounds
        public void Restore(Rectangle startingBounds)
        {
            activated = true;
            closing = false;

            // Jumps to startingBounds, then animates over 400 ms to whatever finalBounds holds at
            // call time.
            originalBounds = startingBounds;
            Move(startingBounds.X, startingBounds.Y);
            bounds = startingBounds;
            AnimateTo(400, new Rectangle(finalBounds.X, finalBounds.Y, finalBounds.Width, finalBounds.Height));
        }

        public virtual void Draw(Color white, Color uiColour)
        {
            if (GameOptions.uiBlur != cacheblur)
            {
                if (!GameOptions.uiBlur)
                {
                    // Reloads from UIimages\<UIName>\Windows\<name>.png, with " noblur" added to
                    // the name when blur is off.
                    background.whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Windows\\" +
                       windowName + " noblur" + ".png");
                }
                else
                {
                    background.whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Windows\\" +
                      windowName + ".png");
                }

                cacheblur = GameOptions.uiBlur;
            }

            // The background is stretched to the current bounds every frame. It is drawn first
            // because it sits at index 0.
            background.bounds = bounds;
            elements[0] = background;

            //Loop through all of the GUI elements in the window
            foreach (ColouredUIElement element in elements)
            {
                element.Draw(white, uiColour, 0);
            }
        }

        //Handles being clicked down this tick
        //x and y represent the position of the mouse
        public virtual void MouseDown(int x, int y)
        {
            // The hit test uses the background bounds from the last Draw. A drag starts only when
            // canMove is set.
            if (background.bounds.Contains(x, y))
            {
                if (!buttonPressed && canMove)
                {
                    dragging = true;
                }
            }
        }

        //Handles being clicked and released this tick
        public virtual int MouseUp()
        {
            dragging = false;

            buttonPressed = false;

            return -1;
        }

        //Handles the mouse moving, called once per tick
        public virtual void MouseMoved(int x, int y, int xdif, int ydif)
        {
            //If we are dragging then move ourselves
            if (dragging)
            {
                MoveBy(xdif, ydif);
            }
        }

        /// <summary>
        /// The point overload tests containment, and the rectangle and window overloads test
        /// overlap.
        /// </summary>
        public bool Intersects(Rectangle rectangle)
        {
            return bounds.Intersects(rectangle);
        }

        public bool Intersects(int x, int y)
        {
            return bounds.Contains(x, y);
        }

        public bool Intersects(Window window)
        {
            return bounds.Intersects(window.bounds);
        }

        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        public virtual void Open()
        {

        }
    }
}
