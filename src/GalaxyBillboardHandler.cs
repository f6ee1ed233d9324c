/*
 * Builds and draws star billboards for a galaxy view from parallel lists of positions, scales,
 * colours and spectral classes. Callers fill the lists with Add, and Build (run lazily by Draw
 * when built is false) expands each entry into 24 VertexBillboard vertices in one vertex buffer.
 * Draw sets the effect's matrices, scale, alpha, tint and optional glow parameters, then renders
 * the whole buffer as one triangle list. DrawGlow and DrawResearchStars layer several Draw passes
 * with growing scales and shrinking alphas, after marking the hovered star in a 200-slot array
 * sent to the effect. Spread sets a random world rotation that every later Draw applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    //a class that creates and holds billboards as trees
    //each class would have to share the same texture for the billboards though
    public class GalaxyBillboardHandler
    {
        /// <summary>
        /// Per-vertex layout for one billboard corner; its fields are 3+4+1+4+4 floats, which gives
        /// the 64 bytes of SizeInBytes and the offsets 0, 12, 28, 32 and 48 in VertexElements.
        /// </summary>
        public struct VertexBillboard
        {
            public Vector3 position;
            public Vector4 color;
            public float pointSize;
            public Vector4 texCoords;
            public Vector4 flip;

            /// <summary>
            /// Packs the corner UV into texCoords.XY, with sequence and number in ZW, and turns the
            /// four bools into 0/1 in flip. Build sets exactly one of them per quad, so each star's
            /// four quads differ only in flip.
            /// </summary>
            public VertexBillboard(Vector3 position, Vector4 colorin, float pointSize, float sequence, float number, Vector2 texCoords, bool hFlip, bool hFlip2, bool vFlip, bool vFlip2)
            {
                this.position = position;
                color = colorin;
                // Stored point size is 1.5 times the given scale, so a scale of 2 becomes 3 in the
                // vertex.
                this.pointSize = pointSize * 1.5f;
                this.texCoords = new Vector4(texCoords.X, texCoords.Y, sequence, number);
                float flipX = 0, flipX2 = 0, flipY = 0, flipY2 = 0;
                if (hFlip)
                {
                    flipX = 1;
                }
                if (hFlip2)
                {
                    flipX2 = 1;
                }
                if (vFlip)
                {
                    flipY = 1;
                }
                if (vFlip2)
                {
                    flipY2 = 1;
                }
                flip = new Vector4(flipX, flipX2, flipY, flipY2);
            }

            /// <summary>
            /// Offsets must match the struct's field order and sizes; reordering fields without
            /// updating these would feed the shader wrong data.
            /// </summary>
            public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            //position
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            //colour
            //3 floats for the position
            new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            //pointsize
            //3+4 floats for the position and the colour -> start index is 7
            new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.PointSize, 0),
            new VertexElement(32,VertexElementFormat.Vector4,VertexElementUsage.TextureCoordinate,0),
            new VertexElement(48,VertexElementFormat.Vector4,VertexElementUsage.TextureCoordinate,1)
        };

            public static readonly int SizeInBytes = 16 * sizeof(float);
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
        }
        /// <summary>
        /// colours, scales, treeList and spectralClasses are parallel lists indexed by star; Add
        /// and Remove change them together, and numModels follows their count.
        /// </summary>
        public List<Color> colours;
        public List<float> scales;
        /// <summary>
        /// overed and alphas hold 200 entries each and are uploaded whole to the effect's
        /// starOvered and alphas parameters.
        /// </summary>
        public float[] overed;
        public float[] alphas;
        public List<Vector3> treeList;
        public List<int> spectralClasses;

        [NonSerialized]
        public VertexBuffer foliageVertexBuffer;
        [NonSerialized]
        public VertexBuffer foliageVertexBuffer2;

        public int numModels;
        [NonSerialized]
        public Texture2D billboard;
        [NonSerialized]
        VertexBillboard[] billboardVertices;

        private int maxVerts;
        private int noVertices;

        public bool faceCamera = false;
        public bool built;

        public bool reddust;

        public bool subtractive;

        public bool premultiplied;

        public System.Random rand;

        public Matrix randrot = Matrix.Identity;

        public float alpha;

        /// <summary>
        /// Gets one true per Add call.
        /// </summary>
        public List<bool> inside;
        

        /// <summary>
        /// Sets overed to all zeros and alphas to all ones, then starts with empty lists; no vertex
        /// buffer exists until Build runs.
        /// </summary>
        public GalaxyBillboardHandler(ref Texture2D billboardIn,float alphaIn,System.Random randIn,int vertLimit)
        {


            overed = new float[200];
            alphas = new float[200];

            for (var i = 0; i < 200; i++)
            {
                overed[i] = 0f;
            }
            for (var i = 0; i < 200; i++)
            {
                alphas[i] = 1f;
            }


            billboard = billboardIn;

            numModels = 0;

            colours = new List<Color>();
            scales = new List<float>();

            spectralClasses = new List<int>();


            treeList = new List<Vector3>();

            alpha = alphaIn;

            rand = randIn;

            randrot = Matrix.Identity;

            inside = new List<bool>();
        }

        /// <summary>
        /// Picks one random angle per axis in [-spread/2, spread/2) times pi and combines X, Y and
        /// Z rotations into randrot. For example, spread 0.5 gives angles within ±45 degrees. Draw
        /// uses randrot as xWorld.
        /// </summary>
        public void Spread(float spread)
        {
            randrot = Matrix.CreateRotationX((float)((rand.NextDouble() * spread - spread / 2) * Math.PI))
                * Matrix.CreateRotationY((float)((rand.NextDouble() * spread - spread / 2) * Math.PI))
                * Matrix.CreateRotationZ((float)((rand.NextDouble() * spread - spread / 2) * Math.PI));
        }

        /// <summary>
        /// Empties the lists and resets built, so the next Draw rebuilds; with no stars the rebuild
        /// creates no buffer and Draw then skips rendering.
        /// </summary>
        public void Clear()
        {
            built = false;
            treeList.Clear();
            scales.Clear();
            colours.Clear();
            spectralClasses.Clear();
            numModels = 0;
        }

        /// <summary>
        /// Removes index removeat from the four parallel lists; an out-of-range index throws from
        /// List.RemoveAt before numModels changes.
        /// </summary>
        public void Remove(int removeat)
        {
            treeList.RemoveAt(removeat);
            scales.RemoveAt(removeat);
            colours.RemoveAt(removeat);
            spectralClasses.RemoveAt(removeat);
            numModels--;

        }

        /// <summary>
        /// Matches on position alone (the other arguments are not compared) and keeps the last
        /// matching index. It returns false when nothing matches. built is not reset, so the drawn
        /// buffer changes only after Build runs again.
        /// </summary>
        public bool Remove(Vector3 positionIn, int spectral, Color colourIn, float scaleIn)
        {
            int index = -99;
            for (int i = 0; i < numModels; i++)
            {
                if (positionIn == treeList[i])
                {
                    index = i;
                }
            }
            if(index == -99)
            {
                return false;
            }
            else
            {
                treeList.RemoveAt(index);
                scales.RemoveAt(index);
                colours.RemoveAt(index);
                spectralClasses.RemoveAt(index);
                numModels--;
                return true;
            }
        }

        /// <summary>
        /// Appends to every parallel list and counts the star; the overloads without spectral store
        /// class 0.
        /// </summary>
        public void Add(Vector3 positionIn, int spectral, Color colourIn, float scaleIn)
        {
            treeList.Add(positionIn);
            scales.Add(scaleIn);
            colours.Add(colourIn);
            spectralClasses.Add(spectral);
            inside.Add(true);
            numModels++;
        }

        public void Add(Vector3 positionIn, Color colourIn, float scaleIn)
        {
            treeList.Add(positionIn);
            scales.Add(scaleIn);
            colours.Add(colourIn);
            spectralClasses.Add(0);
            inside.Add(true);
            numModels++;
        }

        /// <summary>
        /// alphaIn is not stored; per-star alpha comes from colourIn and the handler's alpha at
        /// Build time.
        /// </summary>
        public void Add(Vector3 positionIn, Color colourIn, float scaleIn, float alphaIn)
        {
            treeList.Add(positionIn);
            scales.Add(scaleIn);
            colours.Add(colourIn);
            spectralClasses.Add(0);
            inside.Add(true);
            numModels++;
        }

        /// <summary>
        /// Draws five layered passes: three plain passes at scales 1.8, 2.3 and 4.0 with 1, 0.75
        /// and 0.2 times this.alpha, then two glow passes at 6.0 and 6.8 with fixed alphas 0.1 and
        /// 0.05.
        /// </summary>
        public void DrawGlow(Effect bbEffect,bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection,int starOvered,float cycleSpeed)
        {
            // Clears any previous hover mark before setting the new one, so at most one slot is 1.
            for (var i = 0; i < 200; i++)
            {
                overed[i] = 0f;
            }

            // Negative or out-of-range starOvered values leave every slot at 0, so nothing is
            // highlighted.
            if (starOvered >= 0 && starOvered < 200)
            {
                overed[starOvered] = 1f;
            }

            bbEffect.Parameters["starOvered"].SetValue(overed);
            bbEffect.Parameters["alphas"].SetValue(alphas);
            
            var time = Shared.frame;
            // Each glowFactor is a sawtooth from 0 to just below 1 over a period of
            // 1050/cycleSpeed frames. With cycleSpeed 1, frame 525 gives 525/1050 = 0.5 and frame
            // 1050 wraps to 0.
            var twiceEvery = 1050 / cycleSpeed;
            var glowFactor = (float)(time % twiceEvery) / twiceEvery;
            var twiceEvery2 = 1200 / cycleSpeed;
            var glowFactor2 = (float)(time % twiceEvery2) / twiceEvery2;
            var twiceEvery3 = 1350 / cycleSpeed;
            var glowFactor3 = (float)(time % twiceEvery3) / twiceEvery3;

            float useAlpha = this.alpha;
            float scaleMe = 1.0f;

            // Draw multiplies alph by this.alpha again, so with alpha 0.8 the first pass sends 0.8
            // × 0.8 = 0.64 to the effect.
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 1.8f * scaleMe, useAlpha);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 2.3f * scaleMe, 0.75f * useAlpha);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 4.0f * scaleMe, 0.2f * useAlpha);
            // Draw with glow true sets glowFactor itself from Shared.frame with cycleSpeed 1,
            // replacing this value before the pass renders.
            bbEffect.Parameters["glowFactor"].SetValue(glowFactor);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 6.0f * scaleMe, 0.1f, true);
            bbEffect.Parameters["glowFactor"].SetValue(glowFactor2);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 6.8f * scaleMe, 0.05f, true);
        }

        /// <summary>
        /// Same layering as DrawGlow, but with scales 2, 3, 4, 6 and 8. Its sawtooth periods are
        /// fixed counts of Shared.animTime, such as 170, instead of frames divided by cycleSpeed.
        /// </summary>
        public void DrawResearchStars(Effect bbEffect, bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection,int starOvered)
        {
            for (var i = 0; i < 200; i++)
            {
                overed[i] = 0f;
            }

            if (starOvered >= 0 && starOvered < 200)
            {
                overed[starOvered] = 1f;
            }

            bbEffect.Parameters["starOvered"].SetValue(overed);
            bbEffect.Parameters["alphas"].SetValue(alphas);

            var time = Shared.animTime;
            var twiceEvery = 170f;
            var glowFactor = (float)(time % twiceEvery) / twiceEvery;
            var twiceEvery2 = 210f;
            var glowFactor2 = (float)(time % twiceEvery2) / twiceEvery2;
            var twiceEvery3 = 200f;
            var glowFactor3 = (float)(time % twiceEvery3) / twiceEvery3;

            float useAlpha = this.alpha;
            float scaleMe = 1.0f;

            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 2.0f * scaleMe, useAlpha);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 3.0f * scaleMe, 0.75f * useAlpha);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 4.0f * scaleMe, 0.2f * useAlpha);
            bbEffect.Parameters["glowFactor"].SetValue(glowFactor);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 6.0f * scaleMe, 0.1f, true);
            bbEffect.Parameters["glowFactor"].SetValue(glowFactor2);
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, 8.0f * scaleMe, 0.05f, true);
        }

        /// <summary>
        /// Each shorter Draw overload forwards its arguments with defaults: scale 1, alph 1, no
        /// glow, tint Vector4.One, cycleSpeed 1 and a zero position offset.
        /// </summary>
        public void Draw(Effect bbEffect,bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection)
        {
            Draw(bbEffect,invisible, galaxyCoordinates, galacticViewMatrix, projection, 1.0f, 1.0f);
        }

        public void Draw(Effect bbEffect,bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection,float scale,float alph)
        {
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, scale, alph,false);
        }

        public void Draw(Effect bbEffect, bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection, float scale, float alph,bool glow)
        {
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, scale, alph, glow, Vector4.One);
        }

        public void Draw(Effect bbEffect, bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection, float scale, float alph, bool glow,Vector4 tint)
        {
            Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, scale, alph, glow, tint, 1f);
        }

        public void Draw(Effect bbEffect, bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection, float scale, float alph, bool glow, Vector4 tint,float cycleSpeed)
        {
           Draw(bbEffect, invisible, galaxyCoordinates, galacticViewMatrix, projection, scale, alph, glow, tint, cycleSpeed,Vector3.Zero);
        }

        /// <summary>
        /// Builds on first use with makeWhite false and nomouseover true, then sets all effect
        /// parameters and draws the buffer. It does nothing when treeList is empty.
        /// </summary>
        public void Draw(Effect bbEffect, bool invisible, Vector3 galaxyCoordinates, Matrix galacticViewMatrix, Matrix projection, float scale, float alph,bool glow,Vector4 tint,float cycleSpeed,Vector3 positionOffset)
        {

            if (built == false)
            {
                Build(false,true);
            }

            if (treeList.Count > 0)
            {
                // Starts from the Billboard technique and switches to GlowBillboard only when glow
                // is requested.
                bbEffect.CurrentTechnique = bbEffect.Techniques["Billboard"];

                if (glow)
                {
                    bbEffect.CurrentTechnique = bbEffect.Techniques["GlowBillboard"];
                }

                bbEffect.Parameters["xWorld"].SetValue(Matrix.Identity * randrot);

                bbEffect.Parameters["positionOffset"].SetValue(positionOffset);
                bbEffect.Parameters["ViewProj"].SetValue(galacticViewMatrix * projection);
                bbEffect.Parameters["xView"].SetValue(galacticViewMatrix);
                bbEffect.Parameters["xProjection"].SetValue(projection);
                bbEffect.Parameters["xCamPos"].SetValue(galaxyCoordinates);
                // The effect gets half the passed scale, so the default scale of 1 reaches the
                // shader as 0.5.
                bbEffect.Parameters["scale"].SetValue(scale*0.5f);
                // alpha is applied twice overall, once into vertex colour at Build time and again
                // here times alph.
                bbEffect.Parameters["alpha"].SetValue(alpha * alph);
                bbEffect.Parameters["tint"].SetValue(tint);
                bbEffect.Parameters["jumpDistance"].SetValue(GameOptions.PRIVATEmaxStarSystemJumpDistance);
                bbEffect.Parameters["invisible"].SetValue(invisible);

                // Period is 1050/cycleSpeed frames. For example, cycleSpeed 2 gives 525, and frame
                // 262 yields about 0.499.
                if (glow)
                {
                    var time = Shared.frame;
                    var twiceEvery = 1050 / cycleSpeed;
                    var glowFactor = (float)(time % twiceEvery) / twiceEvery;
                    
                    var twiceEvery2 = 1200 / cycleSpeed;
                    var glowFactor2 = (float)(time % twiceEvery2) / twiceEvery2;
                    var twiceEvery3 = 1350 / cycleSpeed;
                    var glowFactor3 = (float)(time % twiceEvery3) / twiceEvery3;

                    bbEffect.Parameters["glowFactor"].SetValue(glowFactor);
                }
                
                bbEffect.Parameters["xBillboardTexture"].SetValue(billboard);

                if (reddust)
                {
                    bbEffect.Parameters["dust"].SetValue(true);
                }

                Shared.Device.SetVertexBuffer(foliageVertexBuffer);

                // Every six vertices form two triangles. For example, 10 stars give 240 vertices
                // and 80 triangles, all drawn from pass 0 in one call.
                int primitiveCount = noVertices / 3;
                bbEffect.CurrentTechnique.Passes[0].Apply();
                Shared.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, primitiveCount);

            }
        }

        /// <summary>
        /// Multiplies the stored scales in place before building, so calls compound: two calls with
        /// 0.5 leave each scale at a quarter.
        /// </summary>
        public void BuildSmall(bool makeWhite,float scaleFactor)
        {
            for (var i = 0; i < scales.Count; i++)
            {
                scales[i] *= scaleFactor;
            }
            Build(makeWhite,true);
        }

        /// <summary>
        /// Rebuilds the vertex buffer from the current lists. Each star gets 4 quads × 6 vertices =
        /// 24 entries, and built is set even when there are no stars.
        /// </summary>
        public void Build(bool makeWhite,bool nomouseover)
        {
            Vector4 colInner = Vector4.One;

            // A fixed seed gives every star the same sequence value on each rebuild, so a star's
            // value depends only on its index.
            System.Random randomInner = new System.Random(12398);
            
            if (treeList.Count > 0)
            {
                billboardVertices = new VertexBillboard[treeList.Count * 6 * 4];

                float sequence;
                //prepare billboard foliage

                int i = 0;

                for (int j = 0; j < treeList.Count; j++)
                {
                    sequence = (float)randomInner.NextDouble();

                    // Keeps sequence strictly below 1.
                    if (sequence == 1)
                    {
                        sequence = 0.99f;
                    }

                    // makeWhite ignores the stored colours. Otherwise the colour's alpha is scaled
                    // by the handler's alpha, so a colour alpha of 1 with alpha 0.5 gives 0.5.
                    if (makeWhite)
                    {
                        colInner = new Vector4(1, 1, 1, 1);
                    }
                    else
                    {
                        colInner = colours[j].ToVector4();
                        colInner.W = colInner.W * alpha;
                    }

                    // The star index goes into texCoords.W as the number used with the starOvered
                    // and alphas arrays. With nomouseover, 200 is added, so star 5 becomes 205,
                    // outside the arrays' 0–199 range.
                    var addOvered = j;

                    if(nomouseover)
                    {
                        addOvered = j + 200;
                    }

                    // Each quad is two triangles over UVs (0,0),(1,0),(1,1) and (0,0),(1,1),(0,1),
                    // all at the star's centre. The four quads differ only in which flip flag is
                    // set.
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence,addOvered, new Vector2(0, 0),true,false,false,false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 0), true, false, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), true, false, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), true, false, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), true, false, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 1), true, false, false, false);
                    
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), false, true, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 0), false, true, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), false, true, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), false, true, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), false, true, false, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 1), false, true, false, false);
                    
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), false, false, true, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 0), false, false, true, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), false, false, true, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), false, false, true, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), false, false, true, false);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 1), false, false, true, false);
                    
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), false, false, false, true);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 0), false, false, false, true);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), false, false, false, true);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 0), false, false, false, true);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(1, 1), false, false, false, true);
                    billboardVertices[i++] = new VertexBillboard(treeList[j], colInner, scales[j], sequence, addOvered, new Vector2(0, 1), false, false, false, true);

                }

                int billboardVertexCount = billboardVertices.Length;

                // A new buffer is created on every Build and sized to the whole vertex array;
                // noVertices records the size for Draw's triangle count.
                foliageVertexBuffer = new VertexBuffer(Shared.Device, VertexBillboard.VertexDeclaration, billboardVertexCount, BufferUsage.None);
                foliageVertexBuffer.SetData<VertexBillboard>(billboardVertices, 0, billboardVertexCount);

                noVertices = billboardVertexCount;

            }

            built = true;
        }

        /// <summary>
        /// Replaces each colour with a tinted grey from the RGB average. For example, (0.4, 0.6,
        /// 0.8) gives grey 0.6 and becomes (0.75, 0.45, 0.6); Color clamps results, so grey 1 keeps
        /// red at 1. The change reaches the vertices only on the next Build.
        /// </summary>
        internal void MakeSubtractive()
        {
            subtractive = true;
            for (int i = 0; i < treeList.Count; i++)
            {
                Vector4 colInner = colours[i].ToVector4();
                float gray = (colInner.X + colInner.Y + colInner.Z) / 3;
                colours[i] = new Color(gray * 1.25f, gray * 0.75f, gray * 1f, 1);
            }
        }

        /// <summary>
        /// Clears the state, takes the new texture, alpha and random source, and replaces every
        /// list with a new empty one, leaving the handler as fresh as after construction except for
        /// the overed and alphas arrays.
        /// </summary>
        internal void Reset(ref Texture2D billboardIn, float alphaIn, Random randIn)
        {
            Clear();

            billboard = billboardIn;

            numModels = 0;

            colours = new List<Color>();
            scales = new List<float>();

            spectralClasses = new List<int>();


            treeList = new List<Vector3>();

            alpha = alphaIn;

            rand = randIn;

            randrot = Matrix.Identity;

            inside = new List<bool>();
        }
    }
}
