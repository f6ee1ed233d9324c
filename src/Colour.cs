/*
 * Produces the Color to draw for a game element, either a fixed colour or one that pulses between
 * a base and a glow colour as a frame counter advances. For glowing instances every Get overload
 * does the same blend. The frame is wrapped into a cycle of 480 / glow speed frames and shifted by
 * a phase offset. That position is then folded into a weight that climbs from 0 to 1 and back.
 * When rotation is on, the index argument moves the phase so neighbouring items pulse out of step.
 * Each instance also carries a border Colour, and Merge builds a new glowing instance by blending
 * colours.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace Predestination
{
    [Serializable]
    public class Colour
    {
        /// <summary>
        /// Outline colour. Each public constructor points it at the instance itself, so the border
        /// matches the fill until SetBorder swaps it.
        /// </summary>
        public Colour border;

        /// <summary>
        /// baseCol is what Get returns at glow weight 1, and glowCol is what it returns at weight
        /// 0.
        /// </summary>
        Color baseCol;
        Color glowCol;
        /// <summary>
        /// Divisor of 480 that gives the cycle length in frames. The glowing constructor stores it
        /// unchecked, and a value of zero makes the integer division in Get throw
        /// DivideByZeroException.
        /// </summary>
        int glowSpd;
        /// <summary>
        /// When set, the phase offset is the index times a third of a cycle. When clear, every
        /// index shares a fixed offset of one third of a cycle.
        /// </summary>
        bool rotatGlow;

        /// <summary>
        /// False for single-colour instances, which makes every Get return baseCol without reading
        /// the frame.
        /// </summary>
        bool glowing;

        /// <summary>
        /// Leaves every field at its default, so border is null and glowing is false.
        /// </summary>
        private Colour ()
        {
            

        }

        /// <summary>
        /// The only constructor that turns the glow on.
        /// </summary>
        public Colour (Color baseColour, Color glowColour, int glowSpeed, bool rotateGlow)
        {
            baseCol = baseColour;
            glowCol = glowColour;
            glowSpd = glowSpeed;
            glowing = true;
            rotatGlow = rotateGlow;
            border = this;
        }

        /// <summary>
        /// Static colour. glowCol mirrors baseCol, and the speed of 1 is never read while glowing
        /// is false.
        /// </summary>
        public Colour(Color baseColour)
        {
            baseCol = baseColour;
            glowCol = baseCol;
            glowSpd = 1;
            glowing = false;
            border = this;
        }

        /// <summary>
        /// Color's three-float form produces an opaque colour.
        /// </summary>
        public Colour(float red, float green, float blue)
        {
            baseCol = new Color(red, green, blue);
            glowCol = baseCol;
            glowSpd = 1;
            glowing = false;
            border = this;
        }

        public Colour(float red, float green, float blue, float alpha)
        {
            baseCol = new Color(red, green, blue, alpha);
            glowCol = baseCol;
            glowSpd = 1;
            glowing = false;
            border = this;
        }

        /// <summary>
        /// Scales only the alpha channel of the index-0 colour. Converting back through Color
        /// clamps the product, so an alpha above 1 cannot push opacity past full.
        /// </summary>
        public Color Get (int frame, float alpha)
        {
            return new Color(this.Get(frame, 0).ToVector4() * new Vector4(1,1,1, alpha));
        }

        public Color Get(int frame, int i, float alpha)
        {
            return new Color(this.Get(frame, i).ToVector4() * new Vector4(1, 1, 1, alpha));
        }

        public Color Get ( int frame, int i )
        {
            if ( !glowing )
            {
                return baseCol;
            }
            else
            {
                // Fixed offset of a third of the cycle. For speed 4 that is 480 / 4 / 3 = 40
                // frames.
                int add = 480 / glowSpd / 3;

                if ( rotatGlow )
                {
                    // With speed 4, index 0 gives an offset of 0, index 1 gives 40 and index 2
                    // gives 80. Index 3 gives 120, which wraps to the same phase as index 0.
                    add = 480 / glowSpd / 3 * i;
                }

                // Wraps frame plus offset into one cycle and divides by half the cycle, giving a
                // value from 0 up to just under 2. With speed 4, frame 50 and offset 40: (50 + 40)
                // % 120 = 90, and 90 / 60 = 1.5.
                int glowInterval = 480 / glowSpd;
                float glow = (frame % glowInterval + add);
                glow %= glowInterval;
                glow /= (glowInterval / 2);

                // Folds the upper half down so the weight rises and falls, turning 1.5 into 0.5.
                if ( glow > 1 )
                {
                    glow = 2 - glow;
                }

                // Linear blend on each channel. A weight of 1 yields baseCol, a weight of 0 yields
                // glowCol, and at 0.5 each channel is the average of the two.
                Color newCol = new Color(baseCol.R / 255f * glow + glowCol.R / 255f * (1 - glow), baseCol.G / 255f * glow + glowCol.G / 255f * (1 - glow), baseCol.B / 255f * glow + glowCol.B / 255f * (1 - glow), baseCol.A / 255f * glow + glowCol.A / 255f * (1 - glow));

                return newCol;
            }
        }

        /// <summary>
        /// Same blend as Get(frame, i). The frame comes from Shared.animTime, or is 0 when
        /// Shared.time is null.
        /// </summary>
        public Color Get ( int i ) 
        {
            int frame = 0;
            if (Shared.time != null)
            {
                frame = Shared.animTime;
            }

            if ( !glowing )
            {
                return baseCol;
            }
            else
            {
                int add = 480 / glowSpd / 3;

                if ( rotatGlow )
                {
                    add = 480 / glowSpd / 3 * i;
                }

                int glowInterval = 480 / glowSpd;
                float glow = ( frame % glowInterval + add );
                glow %= glowInterval;
                glow /= ( glowInterval / 2 );

                if ( glow > 1 )
                {
                    glow = 2 - glow;
                }

                Color newCol = new Color(baseCol.R / 255f * glow + glowCol.R / 255f * ( 1 - glow ), baseCol.G / 255f * glow + glowCol.G / 255f * ( 1 - glow ), baseCol.B / 255f * glow + glowCol.B / 255f * ( 1 - glow ), baseCol.A / 255f * glow + glowCol.A / 255f * ( 1 - glow ) );

                return newCol;
            }
        }

        /// <summary>
        /// Same as Get(i) with index 0, so rotating instances take a zero phase offset.
        /// </summary>
        public Color Get()
        {
            int frame = 0;
            if (Shared.time != null)
            {
                frame = Shared.animTime;
            }

            int i = 0;

            if (!glowing)
            {
                return baseCol;
            }
            else
            {
                int add = 480 / glowSpd / 3;

                if (rotatGlow)
                {
                    add = 480 / glowSpd / 3 * i;
                }

                int glowInterval = 480 / glowSpd;
                float glow = (frame % glowInterval + add);
                glow %= glowInterval;
                glow /= (glowInterval / 2);

                if (glow > 1)
                {
                    glow = 2 - glow;
                }

                Color newCol = new Color(baseCol.R / 255f * glow + glowCol.R / 255f * (1 - glow), baseCol.G / 255f * glow + glowCol.G / 255f * (1 - glow), baseCol.B / 255f * glow + glowCol.B / 255f * (1 - glow), baseCol.A / 255f * glow + glowCol.A / 255f * (1 - glow));

                return newCol;
            }
        }

        /// <summary>
        /// Keeps the reference rather than a copy, so one Colour can serve as the border of several
        /// instances.
        /// </summary>
        public void SetBorder ( Colour borderColour )
        {
            border = borderColour;
        }

        /// <summary>
        /// Interpolates base and glow separately. With a percentage of 0.25, each becomes 75% of
        /// this instance's colour plus 25% of the new one. The result always glows, using this
        /// instance's speed and rotation, and its border is itself rather than this instance's
        /// border.
        /// </summary>
        public Colour Merge ( Color newBaseColour, Color newGlowColour, float percentageOfNewColour )
        {
            Color newBase = new Color(this.baseCol.ToVector4() * ( 1 - percentageOfNewColour ) + newBaseColour.ToVector4() * percentageOfNewColour);
            Color newGlow = new Color(this.glowCol.ToVector4() * ( 1 - percentageOfNewColour ) + newGlowColour.ToVector4() * percentageOfNewColour);

            return new Colour(newBase, newGlow, glowSpd, rotatGlow);
        }
    }
}
