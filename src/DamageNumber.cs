/*
 * Creates and animates floating combat text such as damage figures, misses and coloured messages.
 * Build picks colour, font size, duration and motion from the DamageType and moves the anchor when
 * the planet camera is used. It then scales the font by camera distance and searches for a screen
 * position that keeps clear of numbers already in MainUI.damageNumbers. Draw derives a fade from
 * Shared.animTime against startFrame and animFrames, offsets the text by the motion flags and
 * returns true once the fade has run out.
 */
using System;
using System.Linq;
using Predestination;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public class DamageNumber
    {
        public enum DamageType
        {
            ShieldNumber,
            ArmourNumber,
            InfoMessage,
            MissShot,
            CriticalShield,
            CriticalArmour,
            MessageWhite,
            MessageBlue,
            MessagePurple,
            MessageRed
        }
        Vector3 origin;
        Vector3 end;
        float anim;
        string text;
        Vector4 colour;
        public DamageType type;
        /// <summary>
        /// Shared.animTime value the animation counts from; may be shifted by a small random amount
        /// in Build.
        /// </summary>
        public int startFrame;
        /// <summary>
        /// Length the progress is measured against; the text finishes once about 0.871 of this many
        /// frames have passed (see Draw).
        /// </summary>
        public int animFrames;
        bool visible;
        Rectangle boundRect;
        /// <summary>
        /// Screen position chosen in Build; later numbers read it to avoid overlapping this one.
        /// </summary>
        Vector2 drawPos;
        Vector2 origPos;
        /// <summary>
        /// Set only for the two critical types, which makes Draw put MainUI.criticalNumber behind
        /// the text.
        /// </summary>
        bool criticalNumber;
        float fontSize;
        bool bob;
        bool rise;
        public DamageNumber(Vector3 pos, float damageNumber, DamageType damageType, Camera camera)
        {
            text = damageNumber.ToString() ?? "";
            Build(pos, text, damageType,camera);
        }
        public DamageNumber(Vector3 pos, string damageText, DamageType damageType, Camera camera)
        {
            text = damageText;
            Build(pos, damageText, damageType, camera);
        }
        private void Build(Vector3 pos, string damageText, DamageType damageType, Camera camera)
        {
            // Defaults that every branch below overrides with its own size, duration, motion flags
            // and colour.
            fontSize = 24;
            animFrames = 30;
            if (damageType == DamageType.ShieldNumber)
            {
                colour = new Vector4(0.5f, 0.5f, 1f, 1f);
                fontSize = 18;
                animFrames = 45;
                bob = true;
                rise = true;
            }
            else if (damageType == DamageType.ArmourNumber)
            {
                colour = new Vector4(1f, 0.5f, 0.5f, 1f);
                fontSize = 18;
                animFrames = 45;
                bob = true;
                rise = true;
            }
            else if (damageType == DamageType.InfoMessage)
            {
                colour = new Vector4(0.5f, 0.5f, 1f, 1f);
                fontSize = 18;
                animFrames = 45;
                bob = false;
                rise = true;
            }
            else if (damageType == DamageType.MissShot)
            {
                colour = new Vector4(0.5f, 0.5f, 0.5f, 1f);
                fontSize = 14;
                animFrames = 30;
                bob = false;
                rise = true;
            }
            else if (damageType == DamageType.CriticalShield)
            {
                colour = new Vector4(0.5f, 0.5f, 1f, 1f);
                fontSize = 24;
                animFrames = 60;
                bob = true;
                rise = true;
                criticalNumber = true;
            }
            else if (damageType == DamageType.CriticalArmour)
            {
                colour = new Vector4(1f, 0.5f, 0.5f, 1f);
                fontSize = 24;
                animFrames = 60;
                bob = true;
                rise = true;
                criticalNumber = true;
            }
            else if (damageType == DamageType.MessageWhite)
            {
                colour = new Vector4(1f,1f,1f,1f);
                fontSize = 14;
                animFrames = 90;
                bob = false;
                rise = true;
            }
            else if (damageType == DamageType.MessageBlue)
            {
                colour = new Vector4(0.5f,0.5f,1f,1f);
                fontSize = 14;
                animFrames = 90;
                bob = false;
                rise = true;
            }
            else if (damageType == DamageType.MessagePurple)
            {
                colour = new Vector4(1f, 0.5f, 1f, 1f);
                fontSize = 24;
                animFrames = 90;
                bob = false;
                rise = true;
            }
            else if (damageType == DamageType.MessageRed)
            {
                colour = new Vector4(1f,0.5f,0.5f,1f);
                fontSize = 14;
                animFrames = 90;
                bob = false;
                rise = true;
            }

            // For the planet camera the anchor is compared with copies shifted 9830400 units
            // either way along X, and the one nearest the camera is kept. It is then lowered by
            // half the camera height plus a term that grows with the square of horizontal
            // distance.
            if (camera == Shared.cameraPlanet)
            {
                Vector3 middlePos = pos;
                Vector3 rightPos = pos + new Vector3(9830400f, 0, 0);
                Vector3 leftPos = pos - new Vector3(9830400f, 0, 0);

                float distanceMiddle = Vector3.Distance(Shared.cameraPlanet.cameraPosition, middlePos);
                float distanceRight = Vector3.Distance(Shared.cameraPlanet.cameraPosition, rightPos);
                float distanceLeft = Vector3.Distance(Shared.cameraPlanet.cameraPosition, leftPos);

                pos = middlePos;
                if (distanceRight < distanceMiddle && distanceRight < distanceLeft) { pos = rightPos; }
                if (distanceLeft < distanceMiddle && distanceLeft < distanceRight) { pos = leftPos; }

                float distanceFromCamera = Vector3.Distance(new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X, 0, pos.Z - Shared.cameraPlanet.cameraPosition.Z),Vector3.Zero);
                // Horizontal distance 1,600,000 gives 1,600,000² / 2,560,000 = 1,000,000, then
                // multiplied by (cameraY - 218278) / 1081722, which is 1 at a camera height of
                // 1,300,000.
                float def = distanceFromCamera * distanceFromCamera / ((3200000) * 0.8f);
                def *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;
                pos -= new Vector3(0, Shared.cameraPlanet.cameraPosition.Y / 2 + def, 0);


            }
            // Longer text stays up longer, overriding the type's duration: 35 frames plus 7 per
            // character, capped at 120. Ten characters give 105 frames, and 13 or more give 120.
            if (damageText.Length > 4)
            {
                animFrames = Math.Min(35 + 7 * damageText.Length, 120); ;
            }
            origin = new Vector3(pos.X, pos.Y, pos.Z);
            // Font shrinks with the square root of camera distance, down to a quarter: distance
            // 100 gives 1 - 10/35 ≈ 0.71, so 18 becomes about 25.7 after doubling. Distance 4900
            // gives sqrt 70 / 35 = 2, clamped to 0.75, so 24 becomes 12.
            float distance = Vector3.Distance(camera.cameraPosition, pos);
            distance = (float)Math.Sqrt(distance);
            distance /= 35f;
            distance = Math.Min(0.75f, distance);
            distance = Math.Max(0,distance); 
            distance = 1 - distance;
            fontSize *= distance;
            fontSize *= 2f;
            Vector2 thisPos = new Vector2(0,0);
            Rectangle testRect = Rectangle.Empty;
            bool colliding = false;
            float adjusterConst = 0;
            float moveFactor = 4;
            Vector3 project = camera.Viewport.Project(origin, camera.projection, camera.viewMatrix, Matrix.Identity);
            origPos = new Vector2(project.X,project.Y);
            if (camera == Shared.cameraPlanet) { moveFactor = 30000; }
            int i = 0;
            // The first try projects the anchor itself. Later tries add a random offset of up to
            // adjusterConst per axis and reject the spot if any existing number's drawPos is
            // closer than twice this font size.
            do
            {
                colliding = false;
                if (i == 1) { adjusterConst = moveFactor; }
                // After 100 tries at one radius the radius grows by moveFactor and the count
                // restarts at 2.
                if (i > 100) { i = 2; adjusterConst += moveFactor; colliding = false; }
                var v = new Vector3((float)(Shared.random.NextDouble() - 0.5), (float)(Shared.random.NextDouble() - 0.5), (float)(Shared.random.NextDouble() - 0.5)) * 2;
                Vector3 thisProj = camera.Viewport.Project(origin + v * adjusterConst, camera.projection, camera.viewMatrix, Matrix.Identity);
                thisPos = new Vector2(thisProj.X, thisProj.Y);
                for (int j = 0; j < MainUI.damageNumbers.Count; j++)
                {
                    float dist = Vector2.Distance(MainUI.damageNumbers[j].drawPos, thisPos); 
                    if (dist < fontSize*2) { colliding = true; }
                }
                i++;
                // Stops once the radius passes twenty moveFactors, keeping the last candidate even
                // if it still overlaps.
                if (adjusterConst > moveFactor * 20) { colliding = false; }
            } while (colliding);

            drawPos = thisPos;
            anim = 1;
            type = damageType;
            visible = true;
            startFrame = Shared.animTime;
            // With more than two numbers already showing, the start is moved by a random
            // Shared.random.Next(-10, 10) frames so their fades are staggered.
            if (MainUI.damageNumbers.Count > 2) { startFrame+=Shared.random.Next(-10,10); }
        }

        public bool Draw(Camera camera)
        {
            bool finished = false;
            float alpa = 1f;
            float alph = 1f;

            // Progress runs from 0 to 2 over animFrames; the text is finished once it reaches
            // 1.742.
            float progress = (Shared.animTime - startFrame) / (float)animFrames * 2f;
            // Alpha rises along a sine to about 1 at progress 0.5 and falls to about 0.49 at 1.0.
            // From there sin((p + 1.4) * 1.5), shifted and scaled, continues from 0.50 down to 0
            // at 1.742.
            if (progress < 0.5f)
            {
                alph = (float)Math.Sin(progress * 3.14f);
            }
            else if (progress < 1.0f)
            {
                alph = (float)Math.Sin((progress + 0.25f) * 2.1f);
            }
            else if (progress < 1.742f)
            {
                alph = ((float)Math.Sin((progress + 1.4f) * 1.5f) + 1.0f) / 2.0f * 1.8f;
            }
            else
            {
                alph = 0.0f;
                colour.W = 0.0f;
                finished = true;
            }
            colour.W = alph;

                Vector2 thisPos = new Vector2(drawPos.X, drawPos.Y);
                // bob lifts the text by twice its font size times the current alpha, so it rises
                // and sinks with the fade; rise adds a steady climb proportional to progress.
                if (bob) { thisPos.Y -= fontSize * 2 * alph; }
                if (rise) { thisPos.Y -= fontSize * 2 * progress; }
                
                
                Color col = new Color(colour.X, colour.Y, colour.Z, colour.W);

                if (criticalNumber)
                {
                    MainUI.criticalNumber.bounds = new Rectangle((int)(thisPos.X - fontSize * 1.8), (int)(thisPos.Y - fontSize * 1.8), (int)(fontSize * 3.6), (int)(fontSize * 3.6));
                    // The badge widens for longer text: 3.6 font sizes by default, 5.4 for three
                    // characters and 7.2 for four, always 3.6 tall and centred on the text.
                    if (text.Length == 3)
                    {
                        MainUI.criticalNumber.bounds = new Rectangle((int)(thisPos.X - fontSize * 2.7), (int)(thisPos.Y - fontSize * 1.8), (int)(fontSize * 5.4), (int)(fontSize * 3.6));
                    }
                    else if (text.Length == 4)
                    {
                        MainUI.criticalNumber.bounds = new Rectangle((int)(thisPos.X - fontSize * 3.6), (int)(thisPos.Y - fontSize * 1.8), (int)(fontSize * 7.2), (int)(fontSize * 3.6));
                    }
                    MainUI.criticalNumber.Draw(col, col, 0);
                }

                float fonttSize = fontSize;
                // Text seen through the planet camera is drawn at twice the computed font size.
                if (camera == Shared.cameraPlanet) { fonttSize *= 2f; }
                Shared.DrawText(fonttSize, true, text, thisPos, col, Shared.CentreAxis.bothAxes, true);
           
            return finished;
        }
    }
}
