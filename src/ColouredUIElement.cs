/*
 * Holds one rectangular UI element: its textures, its optional centred text, and three rectangles.
 * Draw and the other draw methods paint the element with the instance alpha and a per-call alpha
 * factor applied, then pick a mouseover state from several flags and the mouse position. Animate
 * moves bounds between originalBounds and finalBounds over time. Each completed animation flips
 * activated, so successive AnimateTo or StartAnimating calls alternate the direction. Every call
 * to the main Draw also widens two static scrollbar extents, which ResetScrollbar must clear
 * before each new measuring pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// The three rectangles are kept in step by Move, MoveBy and Centre: bounds is what gets drawn
    /// and hit-tested, while originalBounds and finalBounds are the two endpoints that Animate
    /// interpolates between.
    /// </summary>
    public class ColouredUIElement
    {
        [NonSerialized]
        public Rectangle bounds; 
        [NonSerialized]
        public Rectangle originalBounds; 
        [NonSerialized]
        public Rectangle finalBounds;
        [NonSerialized]
        public Texture2D whiteImage;
        [NonSerialized]
        public Texture2D mouseoverImage;
        /// <summary>
        /// Game time in seconds of the most recent counted draw; draws with alphamod exactly
        /// 0.8214f do not update it.
        /// </summary>
        public double lastdrawn;
        /// <summary>
        /// Created lazily on the first counted draw and keyed by the id argument, so one element
        /// drawn under several ids keeps a separate last-drawn time for each.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, double> lastdrawnByID;
        public bool animating;
        public bool activated;
        public bool visible;
        public bool fadein;
        /// <summary>
        /// Number of 60 fps frames an animation lasts; StartAnimating turns it into milliseconds,
        /// and every constructor sets 30, which gives 500 ms.
        /// </summary>
        int startFrame;
        public int framesCalc;
        int animFrame;
        /// <summary>
        /// Interpolation weight of originalBounds: 1 puts bounds on originalBounds, 0 puts it on
        /// finalBounds.
        /// </summary>
        public float percentageOfInitial; 
        public float alpha; 
        public float fontSize;
        public bool fontBold;
        public string text;
        public Color textColour;
        public Color textMousedOverColour;
        public object tag; 
        public bool border; 
        public float alphaWhenGray;
        public float textScale;
        [NonSerialized]
        public ColouredUIElement parent;
        public bool containmentOverride;
        public bool grayedOut; 
        double startTime; 
        double timeCalc;
        double animTime;
        /// <summary>
        /// Shared by every element: the smallest top and largest bottom seen by Draw since the last
        /// ResetScrollbar, starting from sentinels that any real coordinate will replace.
        /// </summary>
        public static int lowestItemForScrollbar=99999; 
        public static int highestItemForScrollbar=-99999;
        bool noactivate;
        public bool mouseoverOnActivated;
        public bool forceMouseOver;
        public bool forceableMouseOver;
        public bool swapOnMouseover;
        public bool mouseoverOnActivatedAndMouseover;
        public bool hasMouseover = false;
        public bool additiveHighlight = false;

        /// <summary>
        /// Call before a pass of Draw calls; otherwise the extents keep the values from earlier
        /// passes and can only grow.
        /// </summary>
        public static void ResetScrollbar()
        {
            ColouredUIElement.lowestItemForScrollbar = 99999;
            ColouredUIElement.highestItemForScrollbar = -99999;
        }

        /// <summary>
        /// Records the start time and converts framesCalc to milliseconds, e.g. 30 frames gives 30
        /// / 60 * 1000 = 500 ms. timeCalc keeps that full duration as the divisor Animate uses,
        /// while animTime counts down.
        /// </summary>
        public void StartAnimating()
        {
            startTime = Shared.time.TotalGameTime.TotalMilliseconds;
            animating = true;
            animTime = ((framesCalc / (double)60) * 1000);
            timeCalc = animTime;
        }

        /// <summary>
        /// Only finalBounds is replaced; originalBounds stays as the other endpoint, so the element
        /// travels from originalBounds to newBounds while not activated, or back from newBounds to
        /// originalBounds while activated.
        /// </summary>
        public void AnimateTo(Rectangle newBounds, int animFrames)
        {
            finalBounds = newBounds;
            framesCalc = animFrames;
            StartAnimating();
        }

        /// <summary>
        /// Each AddText overload replaces all text settings. Overloads without blackborder reset
        /// border to false, and overloads without boldFont leave fontBold unchanged.
        /// </summary>
        public void AddText(float fontSizeToUse, string centredText, Color baseColour, Color mousedOverColour)
        {
            text = centredText; 
            fontSize = fontSizeToUse;
            textColour = baseColour; 
            textMousedOverColour = mousedOverColour;
            border = false;
        }

        public void AddText(float fontSizeToUse, string centredText, Color baseColour, Color mousedOverColour, bool blackborder)
        {
            text = centredText;
            fontSize = fontSizeToUse;
            textColour = baseColour;
            textMousedOverColour = mousedOverColour;
            border = blackborder;
        }

        public void AddText(float fontSizeToUse, bool boldFont, string centredText, Color baseColour, Color mousedOverColour)
        {
            fontBold = boldFont;
            text = centredText;
            fontSize = fontSizeToUse;
            textColour = baseColour;
            textMousedOverColour = mousedOverColour;
            border = false;
        }

        public void AddText(float fontSizeToUse, bool boldFont, string centredText, Color baseColour, Color mousedOverColour, bool blackborder)
        {
            fontBold = boldFont;
            text = centredText;
            fontSize = fontSizeToUse;
            textColour = baseColour;
            textMousedOverColour = mousedOverColour;
            border = blackborder;
        }

        /// <summary>
        /// Call once per frame while animating. It does nothing when animating is false, so bounds
        /// stays where the last animation left it.
        /// </summary>
        public void Animate()
        {
            if (animating)
            {
                // Uses elapsed game time since StartAnimating, clamped below at zero so the
                // weights stay within 0 to 1.
                animTime -= Shared.time.TotalGameTime.TotalMilliseconds - startTime;
                if (animTime < 0)
                {
                    animTime = 0;
                }
                // The direction depends on activated. When not activated the weight runs from 1 to
                // 0, moving bounds from originalBounds to finalBounds. When activated it runs from
                // 0 to 1, moving back. Setting noactivate forces the first direction.
                if (activated && !noactivate)
                {
                    percentageOfInitial = (1 - (float)animTime / (float)timeCalc);
                }
                else
                {
                    percentageOfInitial = (float)animTime / (float)timeCalc;
                }

                // Linear blend truncated to int. Example: originalBounds.X 100, finalBounds.X 300,
                // animTime 250 of 500 gives weight 0.5 and x = 50 + 150 = 200.
                float x = (float)(originalBounds.X * percentageOfInitial) + (float)(finalBounds.X * (1.0f - percentageOfInitial));
                float y = (float)(originalBounds.Y * percentageOfInitial) + (float)(finalBounds.Y * (1.0f - percentageOfInitial));
                float w = (float)(originalBounds.Width * percentageOfInitial) + (float)(finalBounds.Width * (1.0f - percentageOfInitial));
                float h = (float)(originalBounds.Height * percentageOfInitial) + (float)(finalBounds.Height * (1.0f - percentageOfInitial));
                bounds = new Rectangle((int)x, (int)y, (int)w, (int)h);
                // Once the time runs out, bounds snaps exactly to the target rectangle to drop any
                // truncation error. Animating stops, and activated flips so the next animation
                // runs the other way.
                if (animTime <= 0 && !activated)
                {
                    if (!noactivate)
                    {
                        activated = true;
                    }
                    animating = false;
                    bounds.X = finalBounds.X;
                    bounds.Y = finalBounds.Y;
                    bounds.Width = finalBounds.Width;
                    bounds.Height = finalBounds.Height;
                }
                else if (animTime <= 0 && activated && !noactivate)
                {
                    activated = false;
                    animating = false;
                    bounds.X = originalBounds.X;
                    bounds.Y = originalBounds.Y;
                    bounds.Width = originalBounds.Width;
                    bounds.Height = originalBounds.Height;
                }

                // With fadein, alpha tracks the move: 0 on originalBounds and 1 on finalBounds.
                // Without it, alpha is forced to 1 while animating.
                if (fadein)
                {
                    alpha = 1 - percentageOfInitial;
                }
                else
                {
                    alpha = 1.0f;
                }
            }
        }

        /// <summary>
        /// Sets the same top-left on all three rectangles and keeps each one's size, so an
        /// animation in progress continues from the new position.
        /// </summary>
        public void Move(int x, int y)
        {
            bounds = new Rectangle(x, y, bounds.Width, bounds.Height);
            originalBounds = new Rectangle(x, y, originalBounds.Width, originalBounds.Height);
            finalBounds = new Rectangle(x, y, finalBounds.Width, finalBounds.Height);
        }

        /// <summary>
        /// Offsets all three rectangles by the same amount, keeping their relative layout and
        /// sizes.
        /// </summary>
        public void MoveBy(int x, int y)
        {
            bounds = new Rectangle(bounds.X + x, bounds.Y + y, bounds.Width, bounds.Height);
            originalBounds = new Rectangle(originalBounds.X + x, originalBounds.Y + y, originalBounds.Width, originalBounds.Height);
            finalBounds = new Rectangle(finalBounds.X + x, finalBounds.Y + y, finalBounds.Width, finalBounds.Height);
        }

        /// <summary>
        /// Moves each rectangle up and left by half its own size, so the point it started at
        /// becomes its centre. Integer halves are used, e.g. width 101 moves by 50, and each call
        /// shifts again.
        /// </summary>
        public void Centre()
        {
            bounds = new Rectangle(bounds.X - bounds.Width / 2, bounds.Y - bounds.Height / 2, bounds.Width, bounds.Height);
            originalBounds = new Rectangle(originalBounds.X - originalBounds.Width / 2, originalBounds.Y - originalBounds.Height / 2, originalBounds.Width, originalBounds.Height);
            finalBounds = new Rectangle(finalBounds.X - finalBounds.Width / 2, finalBounds.Y - finalBounds.Height / 2, finalBounds.Width, finalBounds.Height);
        }

        /// <summary>
        /// Uses an already loaded texture for both images. hasMouseover keeps its false
        /// initializer, so the mouseover highlight in Draw never triggers for elements built this
        /// way.
        /// </summary>
        public ColouredUIElement(Texture2D whiteImageOverride, Rectangle boundsOverride)
        {
            whiteImage = whiteImageOverride;
            mouseoverImage = whiteImageOverride;
            bounds = boundsOverride;
            originalBounds = boundsOverride;
            finalBounds = boundsOverride;
            visible = true;
            alpha = 1;
            framesCalc = 30;
            alphaWhenGray = 0.5f;
            textScale = 1.0f;
        }

        /// <summary>
        /// An empty name or "blank" loads the shared blank texture. Any other name loads
        /// "&lt;name&gt;.png" from the folder of the current GameOptions.UIName, and hasMouseover
        /// records whether a real mouseover texture was given.
        /// </summary>
        public ColouredUIElement(string colouredImageName, string whiteImageName, string mouseoverImageName, int topLeftX, int topLeftY, int width, int height)
        {
            if (whiteImageName.Length == 0 || whiteImageName == "blank")
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            else
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + whiteImageName + ".png");
            }

            if (mouseoverImageName.Length == 0 || mouseoverImageName == "blank")
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                hasMouseover = false;
            }
            else
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + mouseoverImageName + ".png");
                hasMouseover = true;
            }

            bounds = new Rectangle(topLeftX, topLeftY, width, height);
            originalBounds = new Rectangle(topLeftX, topLeftY, width, height);
            finalBounds = new Rectangle(topLeftX, topLeftY, width, height);
            visible = true;
            alpha = 1;
            framesCalc = 30;
            alphaWhenGray = 0.5f;
            textScale = 1.0f;
        }

        /// <summary>
        /// Same loading rules as the previous constructor, but the size comes from the white
        /// texture scaled by Shared.uiScale, e.g. a 200x50 texture at uiScale 1.5 gives a 300x75
        /// rectangle.
        /// </summary>
        public ColouredUIElement(string colouredImageName, string whiteImageName, string mouseoverImageName = "", int topLeftX = 0, int topLeftY = 0)
        {
            if (whiteImageName.Length == 0 || whiteImageName == "blank")
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            else
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + whiteImageName + ".png");
            }

            if (mouseoverImageName.Length == 0 || mouseoverImageName == "blank")
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                hasMouseover = false;
            }
            else
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + mouseoverImageName + ".png");
                hasMouseover = true;
            }

            bounds = new Rectangle(topLeftX, topLeftY, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            originalBounds = new Rectangle(topLeftX, topLeftY, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            finalBounds = new Rectangle(topLeftX, topLeftY, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            visible = true;
            alpha = 1;
            framesCalc = 30;
            alphaWhenGray = 0.5f;
            textScale = 1.0f;
        }

        /// <summary>
        /// Builds asset names from one base name with " White" and " Mouseover" suffixes. The
        /// mouseover texture falls back to the white one when no " Mouseover" file exists on disk.
        /// </summary>
        public ColouredUIElement(string fileName, int topLeftX, int topLeftY, int width, int height)
        {
            if (fileName.Length == 0 || fileName == "blank")
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            else
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png");
            }

            if (fileName.Length == 0 || fileName == "blank")
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                hasMouseover = false;
            }
            else if (System.IO.File.Exists(("Content\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " Mouseover.png").Replace('\\', '/')))
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " Mouseover.png");
                hasMouseover = true;
            }
            else
            {
                if (fileName.Length == 0 || fileName == "blank")
                {
                    mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                    hasMouseover = false;
                }
                else if (System.IO.File.Exists(("Content\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png").Replace('\\', '/')))
                {
                    mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png");
                    hasMouseover = true;
                }
            }

            bounds = new Rectangle(topLeftX, topLeftY, width, height);
            originalBounds = new Rectangle(topLeftX, topLeftY, width, height);
            finalBounds = new Rectangle(topLeftX, topLeftY, width, height);
            visible = true;
            alpha = 1;
            framesCalc = 30;
            alphaWhenGray = 0.5f;
            textScale = 1.0f;
        }

        /// <summary>
        /// The white texture is tried as "&lt;name&gt; White.png" and then "&lt;name&gt;.png". The
        /// mouseover is tried as " Mouseover", then " White", then the plain name, then blank. The
        /// size comes from the white texture times Shared.uiScale.
        /// </summary>
        public ColouredUIElement(string fileName, int topLeftX, int topLeftY)
        {
            if (fileName.Length == 0 || fileName == "blank")
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            else
            {
                // Here the existence checks are rooted at Shared.Content.RootDirectory rather than
                // a fixed Content folder.
                if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png").Replace('\\', '/')))
                {
                    whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png");
                }
                else
                {
                    if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + ".png").Replace('\\', '/')))
                    {
                        whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + ".png");
                    }
                }
            }

            // Each Load runs before hasMouseover is set to true, so if a load throws, the catch
            // installs the blank texture and hasMouseover keeps its earlier value.
            try
            {
                if (fileName.Length == 0 || fileName == "blank")
                {
                    mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                    hasMouseover = false;
                }
                else
                {
                    if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " Mouseover.png").Replace('\\', '/')))
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " Mouseover.png");
                        hasMouseover = true;
                    }
                    else if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png").Replace('\\', '/')))
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png");
                        hasMouseover = true;
                    }
                    else if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + ".png").Replace('\\', '/')))
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + ".png");
                        hasMouseover = true;
                    }
                    else
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                        hasMouseover = false;
                    }
                }
            }
            catch (Exception)
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            bounds = new Rectangle(topLeftX, topLeftY, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            originalBounds = new Rectangle(topLeftX, topLeftY, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            finalBounds = new Rectangle(topLeftX, topLeftY, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            visible = true;
            alpha = 1;
            framesCalc = 30;
            alphaWhenGray = 0.5f;
            textScale = 1.0f;
        }

        /// <summary>
        /// Places the element at 0,0, sized from the white texture times Shared.uiScale. The white
        /// texture load is outside the try, so a failure there propagates to the caller.
        /// </summary>
        public ColouredUIElement(string fileName)
        {
            if (fileName.Length == 0 || fileName == "blank")
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            else
            {
                whiteImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png");
            }

            try
            {
                if (fileName.Length == 0 || fileName == "blank")
                {
                    mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                    hasMouseover = false;
                }
                else
                {
                    if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " Mouseover.png").Replace('\\', '/')))
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " Mouseover.png");
                        hasMouseover = true;
                    }
                    else if (System.IO.File.Exists((Shared.Content.RootDirectory + "\\UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png").Replace('\\', '/')))
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\" + fileName + " White.png");
                        hasMouseover = true;
                    }
                    else
                    {
                        mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
                        hasMouseover = false;
                    }
                }
            }
            catch (Exception)
            {
                mouseoverImage = Shared.Content.Load<Texture2D>("UIimages\\blank.png");
            }
            bounds = new Rectangle(0, 0, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            originalBounds = new Rectangle(0, 0, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            finalBounds = new Rectangle(0, 0, (int)(whiteImage.Width * Shared.uiScale), (int)(whiteImage.Height * Shared.uiScale));
            visible = true;
            alpha = 1;
            framesCalc = 30;
            alphaWhenGray = 0.5f;
            textScale = 1.0f;
        }

        /// <summary>
        /// Draws at full per-call alpha factor (1.0).
        /// </summary>
        public void Draw(Color white, Color uiColour, int id=0)
        {
            Draw(white, uiColour, 1.0f, id);
        }

        /// <summary>
        /// Uses one colour both as the tint and as uiColour.
        /// </summary>
        public void Draw(Color colour, int id = 0)
        {
            Draw(colour, colour, id);
        }

        /// <summary>
        /// The per-call alphamod is multiplied with the element's own alpha. An alphamod of exactly
        /// 0.8214f still draws the base texture but skips last-drawn tracking, the highlight
        /// registration and the text.
        /// </summary>
        public void Draw(Color white, Color uiColour, float alphamod, int id=0)
        {
            // Extents are recorded before the visibility checks, so hidden, transparent and
            // zero-tint elements still count toward the scrollbar range.
            if (bounds.Top < lowestItemForScrollbar)
            {
                lowestItemForScrollbar = bounds.Top;
            }
            if (bounds.Bottom > highestItemForScrollbar)
            {
                highestItemForScrollbar = bounds.Bottom;
            }

            if (alphamod <= 0.0f)
                alphamod = 0.0f;
            // This clamp writes back to the field, so a negative alpha is stored as 0 and stays 0
            // until something sets it again.
            if (alpha <= 0.0f)
                alpha = 0;
            if (visible == false || alphamod == 0.0f || alpha==0.0f)
            { }
            else
            {
                // A fully transparent tint skips everything below, including last-drawn tracking
                // and the UpdateHighlight call.
                if (white.A == 0)
                    return;
                if (alphamod != 0.8214f)
                {
                    lastdrawn = Shared.time.TotalGameTime.TotalSeconds;
                    if (lastdrawnByID == null)
                    {
                        lastdrawnByID = new System.Collections.Generic.Dictionary<int, double>();
                    }
                    if (lastdrawnByID.ContainsKey(id))
                    {
                        lastdrawnByID[id] = lastdrawn;
                    }
                    else
                    {
                        lastdrawnByID.Add(id, lastdrawn);
                    }
                }
                // Only the alpha channel is scaled. Example: tint alpha 1, alpha 0.5 and alphamod
                // 0.8 give alpha 0.4, about 102 of 255.
                white = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha * alphamod));
                uiColour = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha * alphamod));
                Color textCol = new Color(textColour.ToVector4() * new Vector4(1, 1, 1, alpha * alphamod));
                Color textMouseoveCol = new Color(textMousedOverColour.ToVector4() * new Vector4(1, 1, 1, alpha * alphamod));
                if (grayedOut)
                {
                    // Text alpha is taken from the unscaled textColour and scaled once, and the
                    // mouseover text colour is made the same so no hover change shows. The tint,
                    // already scaled above, is scaled again. With alpha 1, alphamod 1 and
                    // alphaWhenGray 0.5 its alpha becomes 0.5.
                    textCol = new Color(textColour.ToVector4() * new Vector4(1, 1, 1, alpha * alphaWhenGray * alphamod));
                    textMouseoveCol = textCol;
                    white = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha * alphaWhenGray * alphamod));
                }

                bool mouseoveractive = false;
                // With swapOnMouseover set, an activated element skips its base texture.
                if (!swapOnMouseover || !activated)
                {
                    SpriteBatchXNA.Draw(whiteImage, bounds, white);
                }

                // Only the first flag set among forceableMouseOver, mouseoverOnActivated and
                // mouseoverOnActivatedAndMouseover decides the state; plain mouse hover is used
                // only when none is set. A grayed-out element gets no mouseover state, because
                // every branch excludes it.
                if (forceableMouseOver && !grayedOut)
                {
                    if (forceMouseOver)
                    {
                        mouseoveractive = true;
                    }
                }
                else if (mouseoverOnActivated && !grayedOut)
                {
                    if (activated)
                    {
                        mouseoveractive = true;
                    }
                }
                else if (mouseoverOnActivatedAndMouseover && !grayedOut)
                {
                    if (activated || bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        mouseoveractive = true;
                    }
                }
                else
                {
                    if ((bounds.Contains(MouseHandler.x, MouseHandler.y) || forceMouseOver) && !grayedOut)
                    {
                        mouseoveractive = true;
                    }
                }

                additiveHighlight = true;
                // A mouse outside the parent's bounds cancels the mouseover state even when it is
                // over this element, so children of a clipped area do not highlight from outside
                // it.
                if (parent != null)
                {
                    if (!parent.bounds.Contains(MouseHandler.x, MouseHandler.y))
                    {
                        mouseoveractive = false;
                    }
                }
                // The highlight needs both a real mouseover texture and an active mouseover state.
                // It is handed to ScreenManager with this element, the tint and the id.
                if (hasMouseover && mouseoveractive)
                {
                    if (additiveHighlight && alphamod!=0.8214f)
                    {
                        ScreenManager.AddHighlight(this, white, id, true);
                    }
                    if (!additiveHighlight)
                    {
                        SpriteBatchXNA.Draw(mouseoverImage, bounds, white);
                    }
                }
                // Called on every visible draw that passes the tint check, with or without an
                // active highlight.
                ScreenManager.UpdateHighlight(this, id);

                if (alphamod != 0.8214f)
                {
                    // Text is centred on both axes within bounds, uses textScale, and switches to
                    // the mouseover colour while the mouseover state is active.
                    if (text != null && text.Length > 0)
                    {
                        Color textCol2 = Color.White;
                        if (mouseoveractive)
                        {
                            textCol2 = textMouseoveCol;
                        }
                        else
                        {
                            textCol2 = textCol;
                        }
                        Shared.DrawTextInBox(fontSize, fontBold, text, bounds, textCol2, Shared.CentreAxis.bothAxes, border, textScale);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites bounds with the given rectangle before drawing, so later Contains and
        /// Intersects calls use it. The literal 0 selects the overload that takes an id, so this
        /// draws with id 0 and alphamod 1.
        /// </summary>
        internal void DrawAt(Color white, Color uiColour, Rectangle rectangle)
        {
            bounds = rectangle;
            Draw(white, uiColour, 0);
        }

        /// <summary>
        /// Draws only the text, centred on the rectangle's centre point. It ignores textScale,
        /// grayedOut, hasMouseover and the mouse position: the mouseover colour is used only when
        /// forced or when activated with one of the activated-mouseover flags. It also replaces
        /// bounds.
        /// </summary>
        internal void DrawTextAt(Color white, Color uiColor, Rectangle rectangle)
        {
            if (visible == false)
            { }
            else
            {
                white = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));
                uiColor = new Color(uiColor.ToVector4() * new Vector4(1, 1, 1, alpha));
                Color textCol = new Color(textColour.ToVector4() * new Vector4(1, 1, 1, alpha));
                Color textMouseoveCol = new Color(textMousedOverColour.ToVector4() * new Vector4(1, 1, 1, alpha));
                bounds = rectangle;
                bool mouseoveractive = false;
                if (forceableMouseOver)
                {
                    if (forceMouseOver)
                    {
                        mouseoveractive = true;
                    }
                }
                else if (mouseoverOnActivated || mouseoverOnActivatedAndMouseover)
                {
                    if (activated)
                    {
                        mouseoveractive = true;
                    }
                }

                // Both branches need non-empty text, so with no text nothing is drawn, though
                // bounds has already changed.
                if (mouseoveractive && !(text == null || text.Length == 0))
                {
                    Shared.DrawText(fontSize, fontBold, text, new Vector2(bounds.Center.X, bounds.Center.Y), textMouseoveCol, Shared.CentreAxis.bothAxes, border);
                }
                else if (!mouseoveractive && text != null && text.Length > 0)
                {
                    Shared.DrawText(fontSize, fontBold, text, new Vector2(bounds.Center.X, bounds.Center.Y), textCol, Shared.CentreAxis.bothAxes, border);
                }
            }
        }


        /// <summary>
        /// Draws both textures rotated about their own texture centres. Unlike Draw, it applies no
        /// alphamod or gray-out, records no scrollbar extent or draw time, and does not check
        /// hasMouseover or parent.
        /// </summary>
        public void DrawRotating(Color white, Color uiColour, float speed)
        {
            if (visible == false)
            { }
            else
            {
                white = new Color(white.ToVector4() * new Vector4(1, 1, 1, alpha));
                uiColour = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));

                // One full turn takes 360 / speed units of Shared.animTime. Example: speed 90
                // gives a period of 4, so at animTime 5 the remainder is 1 and the rotation is 1 /
                // 4 of 2π, a quarter turn.
                float rotation = (float)(Shared.animTime % (360 / speed) / (360 / speed) * Math.PI * 2f);

                SpriteBatchXNA.Draw(whiteImage, bounds, null, white, rotation, new Vector2(whiteImage.Width / 2, whiteImage.Height / 2), SpriteEffects.None, 0.0f);

                // When either activated-mouseover flag is set, the mouseover texture is drawn only
                // when activated or forced. Otherwise it follows mouse hover or forceMouseOver.
                if (mouseoverOnActivated || mouseoverOnActivatedAndMouseover)
                {
                    if (activated || forceMouseOver)
                    {
                        SpriteBatchXNA.Draw(mouseoverImage, bounds, null, white, rotation, new Vector2(mouseoverImage.Width / 2, mouseoverImage.Height / 2), SpriteEffects.None, 0.0f);
                    }
                }
                else
                {
                    if (bounds.Contains(MouseHandler.x, MouseHandler.y) || forceMouseOver)
                    {
                        SpriteBatchXNA.Draw(mouseoverImage, bounds, null, white, rotation, new Vector2(mouseoverImage.Width / 2, mouseoverImage.Height / 2), SpriteEffects.None, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Hit tests use the current bounds, which during an animation is the interpolated
        /// rectangle and after DrawAt or DrawTextAt is the last rectangle passed in.
        /// </summary>
        public bool Contains(int x, int y)
        {
            return bounds.Contains(x, y);
        }
        public bool Intersects(Rectangle rectangle)
        {
            return bounds.Intersects(rectangle);
        }
        /// <summary>
        /// Tests against a zero-size rectangle, which intersects only when the point lies strictly
        /// inside bounds. Unlike Contains, a point on the left or top edge returns false.
        /// </summary>
        public bool Intersects(int x, int y)
        {
            return bounds.Intersects(new Rectangle(x, y, 0, 0));
        }
        public bool Intersects(ColouredUIElement element)
        {
            return bounds.Intersects(element.bounds);
        }
        /// <summary>
        /// Draws with a white tint and the global GameOptions.uiColour at full alphamod.
        /// </summary>
        public void Draw(int id = 0)
        {
            Draw(Color.White, GameOptions.uiColour, id);
        }

        /// <summary>
        /// The alpha argument is stored on the element and persists into later draws and, unless
        /// fadein changes it, into Animate.
        /// </summary>
        public void Draw(float alpha, int id = 0)
        {
            this.alpha = alpha;
            Draw(Color.White, GameOptions.uiColour, id);
        }

        /// <summary>
        /// Only sets grayedOut; clearing it means writing the public field, since no method here
        /// resets it.
        /// </summary>
        public void GrayOut()
        {
            grayedOut = true;
        }
    }
}
