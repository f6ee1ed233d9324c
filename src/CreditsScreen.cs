/*
 * Shows a scrolling credits screen: the constructor reads a text script into two parallel lists,
 * one image or one line of text per entry, and sets up a shader-drawn background, an exit button
 * and the music. Each frame DrawUnderUI lays the entries out top to bottom from a scroll offset
 * and records where the last entry ended in lastTextLocY. Update reads that value and moves the
 * scroll by scrollSpeed, which HandleInput sets each call. Once the last entry has risen above the
 * top edge, or the player uses the button or Escape, Close switches the music, makes sure a main
 * menu exists and exits this screen.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO;
using System.Security.Cryptography;


namespace Predestination
{
    public class CreditsScreen : GameScreen
    {
        #region Fields

        Effect holographicEffect;
        Effect raceEffect;

        public ColouredUIElement exitButton;

        /// <summary>
        /// Parallel to textS: entry i is either an image (textS[i] empty) or null with the text in
        /// textS[i], so both lists always have the same count.
        /// </summary>
        public List<Texture2D> images;
        public List<string> textS;
        public Texture2D background;

        public double scrollSpeed;
        /// <summary>
        /// Total distance scrolled since the screen fully opened; it only grows, and it is reset to
        /// zero while the fade-in is finishing.
        /// </summary>
        public double scrollDowned;

        public int scrollOffset;
        /// <summary>
        /// Screen Y of the last entry's end, written by DrawUnderUI; it stays 0 until a draw sets
        /// it, so Update cannot close the screen before then.
        /// </summary>
        public int lastTextLocY;

        /// <summary>
        /// Set by Close so that Update stops scrolling and does not call Close again.
        /// </summary>
        private bool closing;

        #endregion

        #region Initialization
        public CreditsScreen()
        {
            
            scrollDowned = 0;
            // Starting speed only; HandleInput replaces it with 36 or 144 once the screen is fully
            // open.
            scrollSpeed = 3;

            // With nothing scrolled yet, the first entry starts at the bottom edge of the screen.
            scrollOffset = (int)(GameOptions.screenHeight - scrollDowned);

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Game1.reference.IsMouseVisible = true;

            Texture2D noise = Shared.Content.Load<Texture2D>("Races\\Kazzir\\noise.png");
            Texture2D normal = Shared.Content.Load<Texture2D>("Races\\hexnormal.png");

            //  Vector Positions and transformations
            Viewport viewport = Shared.Device.Viewport;
            // Maps pixel coordinates to clip space with the origin at the top-left and Y pointing
            // down; combined with the half-pixel shift below, it is passed to the shader as
            // MatrixTransform.
            Matrix projection = Matrix.CreateOrthographicOffCenter(
                0,
                viewport.Width,
                viewport.Height,
                0,
                0, 1);
            Matrix offset =
                Matrix.CreateTranslation(-.5f, -.5f, 0);
            holographicEffect = Shared.Content.Load<Effect>("Shaders\\victoryHolographicEffect");
            holographicEffect.Parameters["perlin"].SetValue(noise);
            holographicEffect.Parameters["normalT"].SetValue(normal);
            holographicEffect.Parameters["screenSize"].SetValue(new Vector2(GameOptions.screenWidth, GameOptions.screenHeight));
            // Scale relative to a 1920x1080 reference; at 1280x720 this is (1.5, 1.5).
            holographicEffect.Parameters["aspect"].SetValue(new Vector2(1920 / (float)GameOptions.screenWidth, 1080 / (float)GameOptions.screenHeight));
            holographicEffect.Parameters["MatrixTransform"].SetValue(offset * projection);
            holographicEffect.Parameters["ViewportSize"].SetValue(new Vector2(viewport.Width, viewport.Height));

            exitButton = new ColouredUIElement("\\DiplomacyScreen\\Button", 0, 0);
            exitButton.AddText(12f, true, "Exit Credits", Color.White, Color.White);

            LoadCreditsFromFile("Content/CreditsSequence/CreditsData.txt");

            if (!Music.initialised)
            {
                Music.Initialise();
            }

            background = Race.raceImages["Sauros"].background;

            
            // Flush the gameTime with stuff from the last run
            Game1.reference.screenManager.Game.ResetElapsedTime();
        }
        #endregion

        /// <summary>
        /// Turns every line break into '†' and collapses the runs, so that splitting on '†' gives
        /// one token per non-blank line. Tokens starting with "//" or "#" are comments.
        /// "imglogo=name" loads an image from the CreditsSequence folder. Any other line becomes
        /// text, and only the part before its first '=' is kept.
        /// </summary>
        private void LoadCreditsFromFile(string p)
        {
            images = new List<Texture2D>();
            textS = new List<string>();
            string encoding = File.ReadAllText(p);

            encoding = encoding.Replace("\r", "†");
            encoding = encoding.Replace("\n", "†");
            encoding = encoding.Replace("\r", "†");
            encoding = encoding.Replace("\n", "†");
            // Each pass turns a run of n markers into ceil(n/2), so four passes reduce a run of up
            // to 16 to one; a CRLF pair gives a run of 2. Any empty tokens left over are skipped
            // by the Length check below.
            encoding = encoding.Replace("††", "†");
            encoding = encoding.Replace("††", "†");
            encoding = encoding.Replace("††", "†");
            encoding = encoding.Replace("††", "†");

            // Strips the spaces around '=' so that "imglogo = a.png" splits into exactly "imglogo"
            // and "a.png".
            encoding = encoding.Replace(" = ", "=");
            encoding = encoding.Replace(" = ", "=");
            encoding = encoding.Replace(" =", "=");
            encoding = encoding.Replace(" =", "=");
            encoding = encoding.Replace("= ", "=");
            encoding = encoding.Replace("= ", "=");

            string[] tags = encoding.Split('†');
            foreach (string s in tags)
            {
                if (s.Length > 0 && s.StartsWith("//") == false && s.StartsWith("#") == false)
                {
                    string[] arguments = s.Split('=');

                    if (arguments[0].ToLowerInvariant() == "imglogo")
                    {
                        string path = "Content/CreditsSequence/" + arguments[1];

                        images.Add(FromFile.Tex2D(path));
                        // Adds an empty string to keep the two lists aligned by index.
                        textS.Add("");
                    }
                    else
                    {
                        textS.Add(arguments[0]);
                        images.Add(null);
                    }
                }
            }

            
           

        }

        #region Load Content

        /// <summary>
        /// Load any graphical or other content that the game screen needs
        /// </summary>
        public override void LoadContent()
        {
            // Flush the gameTime with stuff from the last run
            this.ScreenManager.Game.ResetElapsedTime();
            
        }
        #endregion

        #region Update

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (OpenedFully && !closing)
            {
                // The distance grows by deltaTime times the speed; for example 0.016 × 36 ≈ 0.58
                // per update.
                scrollDowned += Shared.deltaTime * scrollSpeed;
                scrollOffset = (int)(GameOptions.screenHeight - scrollDowned);

                // Uses the lastTextLocY from the most recent draw; a negative value means the
                // final entry has passed the top of the screen.
                if (lastTextLocY < 0) { Close(); }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion

        #region Input
        /// <summary>
        /// Function which controls the exit button, the escape key and the scroll speed
        /// </summary>

        public override void HandleInput(ref GameTime gameTime,
            ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, 
            ref Boolean click, ref Boolean clickRelease, ref Boolean rightClick, ref Boolean rightClickRelease, 
            ref Boolean leftmousedown, ref Boolean rightmousedown, ref Boolean doubleClick)
        {
            // Music volume follows 1 − transitionPosition, so the credits track rises and falls
            // with the screen's fade.
            float fadeWithTransition = 1f - transitionPosition;
            Music.SetVolume("End Credits", fadeWithTransition, true, 1f);

            if (!OpenedFully) { }
            else
            {
                // The speed is reset on every call, so the faster speed lasts only while the mouse
                // is clicked or held.
                scrollSpeed = 36;
                if (exitButton.bounds.Contains(x, y) & click == true)
                {
                    //end it!
                    Close();
                }
                else if (KeyboardHandler.IsKeyPressed(Keys.Escape))
                {
                    //end it!
                    Close();
                }
                else if (click || leftmousedown)
                {
                    // Four times the normal speed of 36.
                    scrollSpeed = 144;
                }
                
            }
        }

        public override void DrawUnderUI(ref GameTime gameTime)
        {
            #region imminence
            float time = (float)gameTime.TotalGameTime.TotalMilliseconds / 100;

            float screenRatio = GameOptions.screenWidth / (float)1920;
            float screenHeightRatio = GameOptions.screenHeight / (float)1080;
            // Takes the larger ratio so the background covers the whole screen and crops the
            // overflow. At 1280x1024 the ratios are about 0.667 and 0.948, giving a 1820x1024
            // rectangle at x = −270.
            float biggestRatio = Math.Max(screenRatio, screenHeightRatio);
            int width = (int)(1920 * biggestRatio);
            int height = (int)(1080 * biggestRatio);
            
            Rectangle distroCloudRect = new Rectangle(GameOptions.screenWidth / 2 - width / 2, GameOptions.screenHeight / 2 - height / 2, width, height);
            holographicEffect.Parameters["frame"].SetValue(Shared.animTime);
            holographicEffect.Parameters["alpha"].SetValue(1f);

            holographicEffect.Parameters["fadeedges"].SetValue(false);
            background = Race.raceImages["Sauros"].background;
            holographicEffect.CurrentTechnique = this.holographicEffect.Techniques["Ancient"];

            holographicEffect.Parameters["alpha"].SetValue(1f);
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Deferred, holographicEffect);
            SpriteBatchXNA.Draw(background, distroCloudRect, Color.White);

            SpriteBatchXNA.End();

            Color stringColour = Color.White;

            Rectangle destinationPosition = new Rectangle(0, 0, 0, 0);

            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Deferred);

            // Recomputed here with a margin of 40 × uiScale; this replaces the value Update set.
            scrollOffset = (int)(GameOptions.screenHeight - scrollDowned - 40f * Shared.uiScale);

            //iterate through text strings and images, draw them in a line
            //section headers have a large font!

            float cursorY = 0;
            // cursorY is the layout position below all earlier entries; the on-screen Y is cursorY
            // + scrollOffset.
            for (int i = 0; i < images.Count; i++)
            {
                int sizeX = 600;
                int sizeY = 1000;
                if (images[i] != null)
                {
                    sizeX = (int)(images[i].Width * Shared.uiScale); 
                    sizeY = (int)(images[i].Height * Shared.uiScale); 
                    destinationPosition = new Rectangle(GameOptions.screenWidth / 2 - sizeX / 2, (int)cursorY + scrollOffset, sizeX, sizeY);
                    SpriteBatchXNA.Draw(images[i], destinationPosition, Color.White);

                    // Leaves a gap of 26 × uiScale below each image.
                    cursorY += sizeY + 26f * Shared.uiScale;
                    if (i == images.Count - 1) { lastTextLocY = destinationPosition.Bottom; }
                }
                else if (textS[i] != null && textS[i].Length > 0) {
                    sizeX = 600;
                    sizeY = 1000;
                    string s = textS[i];
                    float fontSize = 12f;
                    Shared.CentreAxis ca = Shared.CentreAxis.xAxis;

                    // A tag prefix picks the font size and adds space above: 52 × uiScale for a
                    // Section, 36 × uiScale for a Heading. Replace removes every copy of the tag,
                    // not only the leading one.
                    if (s.StartsWith("[Section] "))
                    {
                        s = s.Replace("[Section] ", "");
                        fontSize = 26f;
                        cursorY += fontSize * 2f * Shared.uiScale;
                        stringColour = Color.White;
                        
                    }
                    if (s.StartsWith("[Heading] "))
                    {
                        s = s.Replace("[Heading] ", "");
                        fontSize = 18f;
                        cursorY += fontSize * 2f * Shared.uiScale;
                        stringColour = Color.White;
                    }
                    // stringColour is declared outside the loop, so untagged lines after a NameTxt
                    // line stay grey until a Section or Heading sets it back to white.
                    if (s.StartsWith("[NameTxt] "))
                    {
                        s = s.Replace("[NameTxt] ", "");
                        fontSize = 14;
                        stringColour = new Color(0.7f, 0.7f, 0.7f, 1f);
                    }

                    destinationPosition = new Rectangle(GameOptions.screenWidth / 2 - sizeX / 2, (int)cursorY + scrollOffset, sizeX, sizeY);
                    // Called twice with the same text and box. The value from the second call,
                    // whose last two arguments are true, is multiplied by 1.5 and moves cursorY
                    // down.
                    Shared.DrawTextInBox(fontSize, true, s, destinationPosition, stringColour, ca, true, 1f, false, false);
                    cursorY += Shared.DrawTextInBox(fontSize, true, s, destinationPosition, stringColour, ca, true, 1f, true, true) * 1.5f;

                    // Same test as comparing with images.Count, since the lists are parallel; the
                    // end position is estimated as the line's Y plus twice the font size.
                    if (i == textS.Count - 1) { lastTextLocY = destinationPosition.Y + (int)(fontSize * 2); }
                }


            }
            

            // Repositioned every frame, so that its left edge is two button widths in from the
            // right and its top two heights up from the bottom.
            exitButton.Move(GameOptions.screenWidth - exitButton.bounds.Width * 2, GameOptions.screenHeight - exitButton.bounds.Height * 2);
            exitButton.Draw(id: 0);
            SpriteBatchXNA.End();
            #endregion
            
            // While the fade-in is still marked unfinished at full alpha, the scroll is held at
            // zero so the credits begin from the bottom once the screen is open.
            if (TransitionAlpha == 255 && !OpenedFully) 
            {
                Game1.reference.screenManager.Game.ResetElapsedTime();
                scrollOffset = 0;
                scrollDowned = 0;
            }
        }

        #endregion

        public override void UnloadContent()
        {
        }

        internal void Close()
        {
            // Brings back the "Galaxy" track in place of the credits music.
            Music.FadeIn("Galaxy", 1f, 1f);

            closing = true;

            //if we didnt already open main menu by clicking on the exit button, we should open the main menu after the credits screen has closed
            bool mainMenuOpen = false;
            // Compares each open screen with MainMenuScreen.instance by reference, so a new menu
            // is added only when that instance is not already on the stack.
            foreach (GameScreen g in Game1.reference.screenManager.GetScreens())
            {
                if (g == MainMenuScreen.instance)
                {
                    mainMenuOpen = true;
                }
            }
            if (!mainMenuOpen)
            {
                Game1.reference.screenManager.AddScreen(new MainMenuScreen());
            }
            this.ExitScreen();
        }
    }
}
