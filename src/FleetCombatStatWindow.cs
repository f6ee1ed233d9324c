/*
 * Shows one combat ship's shields and armour in a panel that slides up from the bottom of the
 * screen. Shield arcs and armour are drawn as textures around a shared centre point, each cropped
 * to show how much is left, with optional HP labels. OpenOrUpdate sets the ship and starts the
 * slide on first open; until then HandleInput and Draw return early. Each HandleInput call
 * advances the slide, moves the centre with the panel and sets showHP from the cursor position,
 * and Draw reads both. MoveTo and MoveBy set the centre directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public class FleetCombatStatWindow
    {
        public Vector2 center;
        /// <summary>
        /// Indexed directly by Shield.shieldClass, so a shield's class must lie in 0..4.
        /// </summary>
        Texture2D[] shieldClasses;

        public ColouredUIElement panel;
        public Texture2D shieldBase;
        public Texture2D armourBase;
        List<ColouredUIElement> armourPips;
        /// <summary>
        /// Font size for the HP labels; Draw sets it to 9 on every call, and DrawShip may lower it
        /// to 8.
        /// </summary>
        float font;

        Ship ship;
        public int shipNumber;

        public float shipScale;

        public bool showHP;
        /// <summary>
        /// When set, HandleInput shows the HP labels whatever the cursor position.
        /// </summary>
        public bool showHPOverride;

        public bool open;

        public FleetCombatStatWindow()
        {
            open = false;
            shieldClasses = new Texture2D[5];
            shieldClasses[0] = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\class1shield.png");
            shieldClasses[1] = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\class2shield.png");
            shieldClasses[2] = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\class3shield.png");
            shieldClasses[3] = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\class4shield.png");
            shieldClasses[4] = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\class5shield.png");

            shieldBase = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\shieldBase.png");
            armourBase = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\FleetCombat\\armourBase.png");

            // Ship drawing scale relative to a 60-pixel hex, so a hex height of 30 gives 0.5.
            shipScale = GameOptions.fleetCombatInfoHexHeight / 60.0f;

            panel = new ColouredUIElement("FleetCombat\\Victory Pane", GameOptions.screenWidth / 2, GameOptions.screenHeight);
            panel.Centre();
            // Starts the panel at the bottom edge of the screen, keeping the centred X and size
            // that Centre computed into finalBounds.
            panel.bounds = new Rectangle(panel.finalBounds.X, GameOptions.screenHeight, panel.finalBounds.Width, panel.finalBounds.Height);
            panel.originalBounds = new Rectangle(panel.finalBounds.X, GameOptions.screenHeight, panel.finalBounds.Width, panel.finalBounds.Height);
            panel.forceableMouseOver = true;
            panel.framesCalc = 30;

            // The centre sits one hex height, scaled by the UI, above the panel's middle.
            center = new Vector2(panel.bounds.Center.X, panel.bounds.Center.Y - GameOptions.fleetCombatInfoHexHeight * Shared.uiScale);
        }

        public void OpenOrUpdate(Ship newShip, int newShipNumber)
        {
            // Only the first open starts the slide; later calls swap the displayed ship without
            // restarting it.
            if (!open)
            {
                panel.StartAnimating();
            }

            open = true;

            ship = newShip;
            shipNumber = newShipNumber;
        }

        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
            if (!open)
            {
                return 0;
            }
            // Stays 0 on every path, so the caller always gets 0.
            int aux = 0;

            if (panel.animating)
            {
                panel.Animate();
                // Keeps the centre tracking the panel while it slides.
                center = new Vector2(panel.bounds.Center.X, panel.bounds.Center.Y - GameOptions.fleetCombatInfoHexHeight);
            }

            // Hit box is the middle 60% of the shield base texture, scaled by uiScale and centred
            // on the centre; a 100-pixel texture at uiScale 1 gives a 60x60 box starting 30 pixels
            // up and left of the centre.
            Rectangle br = new Rectangle((int)(center.X - shieldBase.Bounds.Width * 0.3f * Shared.uiScale), (int)(center.Y - shieldBase.Bounds.Height * 0.3f * Shared.uiScale), (int)(shieldBase.Bounds.Width * 0.6f * Shared.uiScale), (int)(shieldBase.Bounds.Height * 0.6f * Shared.uiScale));
            if (br.Contains(x, y))
            {
                showHP = true;
                aux = 0;
            }
            else
            {
                showHP = false;
            }

            if (showHPOverride)
            {
                showHP = true;
            }

            return aux;
        }

        public void Draw(bool justStencillableParts)
        {
            if (!open)
            {
                return;
            }
            // Drawn both during the slide and once the panel is activated.
            if (panel.activated || panel.animating)
            {
                font = 9;
                float scale = 0.45f * shipScale * Shared.uiScale;
                SpriteBatchXNA.Draw(shieldBase, center, null, Color.White, 0.0f, new Vector2(shieldBase.Width / 2, shieldBase.Height / 2), scale, SpriteEffects.None, 0.0f);

                foreach (Shield s in ship.shields)
                {
                    foreach (Shield.ShieldArc shieldArc in s.shieldArcs)
                    {
                        // Fraction of shield left, which picks the tint: 0.5 and above is green,
                        // below 0.5 olive, below 0.25 red, and exactly 0 fully transparent.
                        float percent = s.currentHP / s.maxHP;

                        Color col = new Color(0.25f, 1.0f, 0.25f, 0.5f);
                        if (percent < 0.5f)
                        {
                            col = new Color(0.35f, 0.5f, 0.25f, 0.5f);
                        }
                        if (percent < 0.25f)
                        {
                            col = new Color(0.5f, 0.25f, 0.25f, 0.5f);
                        }
                        if (percent == 0)
                        {
                            col = new Color(0, 0, 0, 0);
                        }

                        // Rows cut from the top of the shield texture as HP drops; at 30% left, 64
                        // * 0.7 = 44.8 truncates to 44 rows.
                        int yAdjust = (int)(64 * (1.0f - percent));
                        Vector4 a = col.ToVector4();
                        Color col2 = new Color(a.X, a.Y, a.Z, a.W * 0.4f);

                        // Degrees per arc in 60-degree steps around the hexagon, with forward
                        // centre at 0 and rear centre at 180.
                        float rot = 0;
                        if (shieldArc == Shield.ShieldArc.ForwardCenter)
                        {
                            rot = 0;
                        }
                        else if (shieldArc == Shield.ShieldArc.ForwardLeft)
                        {
                            rot = 300;
                        }
                        else if (shieldArc == Shield.ShieldArc.ForwardRight)
                        {
                            rot = 60;
                        }
                        else if (shieldArc == Shield.ShieldArc.RearCenter)
                        {
                            rot = 180;
                        }
                        else if (shieldArc == Shield.ShieldArc.RearLeft)
                        {
                            rot = 240;
                        }
                        else if (shieldArc == Shield.ShieldArc.RearRight)
                        {
                            rot = 120;
                        }

                        // The source rectangle skips the cropped rows and the origin moves up by
                        // the same amount, so the part left stays where it would sit in the full
                        // texture.
                        SpriteBatchXNA.Draw(shieldClasses[s.shieldClass], center, new Rectangle(0, yAdjust, shieldClasses[s.shieldClass].Width, shieldClasses[s.shieldClass].Height - yAdjust), col, MathHelper.ToRadians(rot), new Vector2(shieldClasses[s.shieldClass].Width / 2, shieldClasses[s.shieldClass].Height / 2 - yAdjust), scale, SpriteEffects.None, 0.0f);

                        // A full-size copy at 40% of the tint's alpha shows the arc's whole
                        // outline behind the filled part.
                        SpriteBatchXNA.Draw(shieldClasses[s.shieldClass], center, null, col2, MathHelper.ToRadians(rot), new Vector2(shieldClasses[s.shieldClass].Width / 2, shieldClasses[s.shieldClass].Height / 2), scale, SpriteEffects.None, 0.0f);

                        if (showHP)
                        {
                            String s2 = "[" + s.currentHP + " / " + s.maxHP + "]";
                            Vector2 vec = Shared.MeasureString(font, s2);
                            // The label origin lies shipScale * 60 pixels out from the centre, so
                            // rotating about the centre places the text along its arc.
                            float yPos = shipScale * 60 - vec.Y / 2;
                            SpriteEffects spr = SpriteEffects.None;
                            // The rear arcs are rotated 120 to 240 degrees, so their text is
                            // flipped both ways to avoid reading upside down.
                            if (shieldArc == Shield.ShieldArc.RearCenter)
                            {
                                spr = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                            }
                            else if (shieldArc == Shield.ShieldArc.RearLeft)
                            {
                                spr = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                            }
                            else if (shieldArc == Shield.ShieldArc.RearRight)
                            {
                                spr = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                            }

                            Vector2 origin = new Vector2(vec.X / 2, yPos + vec.Y / 2);

                            // Wraps the angle into 0..359 before converting it to radians.
                            SpriteBatchXNA.DrawString(Shared.Font(font, false), s2, center, Color.White, MathHelper.ToRadians((360 + rot) % 360), origin, 1.0f, spr, 0.0f);
                        }
                    }

                }

                Color armourCol = new Color(1.0f, 0.5f, 0.5f, 0.5f);
                // Fraction of armour lost, not left; with 75 of 100 armour the top quarter of the
                // armour texture is drawn.
                float armourPercent = 1.0f - ship.armour / ship.maxArmour;
                SpriteBatchXNA.Draw(armourBase, center, new Rectangle(0, 0, armourBase.Width, (int)(armourBase.Height * armourPercent)), armourCol, 0, new Vector2(armourBase.Width / 2, armourBase.Height / 2), scale, SpriteEffects.None, 0.0f);
                if (showHP)
                {
                    String s = "[" + ship.armour + " / " + ship.maxArmour + "]";
                    Vector2 vec = Shared.MeasureString(font, s);
                    float armourYPos = 0 - vec.Y / 2 + vec.Y * 2;
                    Vector2 topleft = new Vector2(center.X - vec.X / 2, center.Y + armourYPos);
                    SpriteBatchXNA.DrawString(Shared.Font(font, false), "Armour:", topleft + new Vector2(0, -vec.Y), Color.White);
                    SpriteBatchXNA.DrawString(Shared.Font(font, false), s, topleft, Color.White);
                }
            }
        }

        public void DrawShip()
        {
            // Smaller ships get font 8, but only until the next Draw call sets it back to 9.
            if (shipScale < 0.5f)
            {
                font = 8;
            }
            // Sets the shared lens flare light position before the ship is drawn.
            Vector3 lightpos = new Vector3(-3, 0, 0);
            Shared.lensFlarelightpos = lightpos;

            Vector3 rot0 = new Vector3(0, 0, 0);
            // Draws the ship model flat at the panel centre through the combat view's static
            // camera.
            ship.Draw2D(FleetCombat.instance.staticCamera, center, rot0, 0.025f, 1);
        }

        internal void MoveTo(int x, int y)
        {
            // Sets an absolute position; HandleInput replaces it again for as long as the panel is
            // sliding.
            center = new Vector2(x, y);
        }

        internal void MoveBy(int x, int y)
        {
            // Shifts the centre by an offset from where it is now.
            center = new Vector2(center.X + x, center.Y + y);
        }
    }
}
