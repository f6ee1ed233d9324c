/*
 * Draws billboarded nebula geometry through a shader, holding all settings in static fields shared
 * by every caller. Init fills that state once. After that, the reddust, subtractive and
 * premultiplied flags and the alpha set there steer each DrawNebula call. DrawNebula sets the
 * shader parameters, picks blend and depth states from the flags, then draws the same vertex
 * buffer four times with a different mirror flag each time. DrawDarkNebula wraps it with
 * subtractive blending forced on, and getAlph derives a capped alpha from the shared alpha.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Predestination
{
    class NebulaRenderer_FleetCombat
    {
        public static List<Color> colours;
        public static List<float> scales;
        public static List<int> spectralClasses;
        public static int numModels;
        [NonSerialized]
        public static Texture2D billboard;

        public static bool faceCamera;
        public static bool reddust;
        public static bool subtractive;
        public static bool premultiplied;
        public static Random rand;
        public static Matrix randrot;
        public static float alpha;
        public static List<bool> inside;
        /// <summary>
        /// Guards Init so that only the first call takes effect. Later calls leave the first alpha,
        /// billboard texture and random generator in place.
        /// </summary>
        private static bool hasInitialized;

        public static void Init(ref Texture2D billboardIn, float alphaIn, Random randIn)
        {
            if (!hasInitialized)
            {
                alpha = alphaIn;
                billboard = billboardIn;
                colours = new List<Color>();
                inside = new List<bool>();
                // The lists start empty, the model count starts at zero and the rotation used as
                // the world matrix starts as identity.
                numModels = 0;
                rand = randIn;
                randrot = Matrix.Identity;
                scales = new List<float>();
                spectralClasses = new List<int>();
                hasInitialized = true;
            }
        }

        /// <summary>
        /// Forces subtractive blending for a single DrawNebula call and then restores the caller's
        /// previous flag, so the shared static setting is unchanged afterwards.
        /// </summary>
        public static void DrawDarkNebula(Effect bbEffect, VertexBuffer vBuffer, bool invisible,
        Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection, float scale,
        float alph)
        {
            bool tempSubtractive = subtractive;
            subtractive = true;
            DrawNebula(bbEffect, vBuffer, invisible, galaxyCoordinates, galacticViewMatrix,
            projection, scale, alph);
            subtractive = tempSubtractive;
        }

        /// <summary>
        /// A null buffer draws nothing. The final shader alpha is the Init alpha times alph, so 0.5
        /// and 0.8 give 0.4, and the world matrix is the shared randrot.
        /// </summary>
        public static void DrawNebula(Effect bbEffect, VertexBuffer vBuffer, bool invisible,
        Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection, float scale,
        float alph)
        {
            if (vBuffer != null)
            {
                bbEffect.CurrentTechnique = bbEffect.Techniques["CylBillboard"];
                bbEffect.Parameters["xWorld"].SetValue(Matrix.Identity * randrot);
                bbEffect.Parameters["ViewProj"].SetValue(galacticViewMatrix * projection);
                bbEffect.Parameters["xView"].SetValue(galacticViewMatrix);
                bbEffect.Parameters["xProjection"].SetValue(projection);
                bbEffect.Parameters["xCamPos"].SetValue(galaxyCoordinates);
                bbEffect.Parameters["alpha"].SetValue(alpha * alph);
                bbEffect.Parameters["scale"].SetValue(scale);
                bbEffect.Parameters["jumpDistance"].SetValue(GameOptions.PRIVATEmaxStarSystemJumpDistance);
                bbEffect.Parameters["invisible"].SetValue(invisible);
                bbEffect.Parameters["premultiplied"].SetValue(premultiplied);
                bbEffect.Parameters["xBillboardTexture"].SetValue(billboard);
                // Alpha blending with read-only depth is set first, and the reddust branch keeps
                // it. Reddust wins over subtractive when both flags are set.
                GraphicsStates.SetState(Predestination.GraphicsStates.State.DrawAlphaBlend);
                GraphicsStates.SetDepthState(Predestination.GraphicsStates.DepthState.ReadOnWriteOff);
                if (reddust)
                {
                    bbEffect.Parameters["dust"].SetValue(true);
                }
                else if (subtractive)
                {
                    // Subtractive nebulae use their own blend state and, like dust, do not write
                    // depth.
                    GraphicsStates.SetState(Predestination.GraphicsStates.State.NebulaSubtractive);
                    GraphicsStates.SetDepthState(Predestination.GraphicsStates.DepthState.ReadOnWriteOff);
                    bbEffect.Parameters["dust"].SetValue(false);
                }
                else
                {
                    bbEffect.Parameters["dust"].SetValue(false);
                    GraphicsStates.SetState(Predestination.GraphicsStates.State.DrawAlphaBlend);
                    // Only this plain branch turns depth writes on.
                    GraphicsStates.SetDepthState(Predestination.GraphicsStates.DepthState.ReadOnWriteOn);
                }
                // The buffer is drawn four times with one mirror flag set each time: Hflip, then
                // Hflip2, then Vflip, then Vflip2. The other flags are cleared before each draw.
                bbEffect.Parameters["Hflip"].SetValue(false);
                bbEffect.Parameters["Vflip"].SetValue(false);
                bbEffect.Parameters["Hflip2"].SetValue(false);
                bbEffect.Parameters["Vflip2"].SetValue(false);
                bbEffect.Parameters["Hflip"].SetValue(true);
                Shared.Device.SetVertexBuffer(vBuffer);
                int primitiveCount = vBuffer.VertexCount;
                // The triangle count is the vertex count divided by three, so 12 vertices give 4
                // triangles, and one or two leftover vertices are dropped by integer division.
                int number = primitiveCount/3;
                // The pass is applied again before every draw so that the flag just changed
                // reaches the shader.
                bbEffect.CurrentTechnique.Passes[0].Apply();
                Shared.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, number);
                bbEffect.Parameters["Hflip"].SetValue(false);
                bbEffect.Parameters["Hflip2"].SetValue(true);
                Shared.Device.SetVertexBuffer(vBuffer);
                primitiveCount = vBuffer.VertexCount;
                number = primitiveCount/3;
                bbEffect.CurrentTechnique.Passes[0].Apply();
                Shared.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, number);
                bbEffect.Parameters["Hflip"].SetValue(false);
                bbEffect.Parameters["Vflip"].SetValue(false);
                // Hflip2 is cleared here so that the Vflip draw carries no horizontal flip from
                // the previous draw.
                bbEffect.Parameters["Hflip2"].SetValue(false);
                bbEffect.Parameters["Vflip2"].SetValue(false);
                bbEffect.Parameters["Vflip"].SetValue(true);
                Shared.Device.SetVertexBuffer(vBuffer);
                primitiveCount = vBuffer.VertexCount;
                number = primitiveCount/3;
                bbEffect.CurrentTechnique.Passes[0].Apply();
                Shared.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, number);
                bbEffect.Parameters["Vflip"].SetValue(false);
                bbEffect.Parameters["Vflip2"].SetValue(true);
                Shared.Device.SetVertexBuffer(vBuffer);
                primitiveCount = vBuffer.VertexCount;
                number = primitiveCount/3;
                bbEffect.CurrentTechnique.Passes[0].Apply();
                Shared.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, number);
            }
        }

        /// <summary>
        /// The result depends only on makeWhite and the static alpha. When white, it returns alpha
        /// capped at 1. Otherwise split2 is clamped from 1 to 0.99 and the result is alpha times
        /// 1.99 capped at 1, so 0.4 gives 0.796 and 0.6 gives 1.
        /// </summary>
        public static float getAlph(bool makeWhite, int j, double bobo, int split)
        {
            var random = new System.Random(12398);
            float split2 = 1;
            float percentage = (float)(random.NextDouble());
            if (split2 > 0.99f) split2 = 0.99f;
            if (percentage > 0.99f) percentage = 0.99f;
            if (makeWhite) return Math.Min(alpha, 1.0f);
            else return Math.Min(alpha + alpha * split2, 1.0f);
        }
    }
}
