/*
 * Builds and draws a cloud of billboard particles placed on a grid of squares. The constructor
 * resolves the cloud type, loads the texture and shader, calls Generate, and records the covered
 * squares from RecursiveHexList. Generate picks the colour, effect and sizes for the type, then
 * scatters blobs around the centre. Each blob is a pair of handlers filled by AddTacticalNebula
 * and stored through Add at the same index of the colour and dark lists. On its first call, Draw
 * bakes those handlers into vertex buffers with a per-blob flicker value, then renders the colour
 * buffer with a fade scaled by the multiplier that UpdateAlpha compounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CrashReporterDotNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Point = System.Drawing.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Predestination
{
    public class Nebula_FleetCombat
    {
        /// <summary>
        /// Declared in the same order as the int constants Green through White below, so each
        /// constant equals the enum member's underlying value.
        /// </summary>
        public enum FNebulaColour
        {
            Green,
            Yellow,
            Red,
            Purple,
            Blue,
            Orange,
            Pink,
            White
        };

        /// <summary>
        /// Generate assigns None, Lightning, SlowLightning or StaticLightning by type; Pulsing and
        /// Flashing are only handled in Draw.
        /// </summary>
        public enum FNebulaEffect
        {
            None,
            Pulsing,
            Flashing,
            Lightning,
            SlowLightning,
            StaticLightning
        };

        /// <summary>
        /// Random is never kept: the constructor replaces it with LightningStorm or CloakingField
        /// before Generate reads the type.
        /// </summary>
        public enum FNebulaType
        {
            Random,
            Warpout,
            CloakingField,
            LightningStorm,
            IonStorm,
            IonStormExplosion,
            FlameGas,
            OrangeExplosion,
            PurpleExplosion,
            GreenExplosion
        };

        /// <summary>
        /// Set by the constructor to the given position raised 8 units on Y; Generate offsets every
        /// blob from this point.
        /// </summary>
        public Vector3 centre;

        public Color colour;
        public Rectangle bounds;
        public int size;
        /// <summary>
        /// Paired by index with darkNebulae: Draw reads darkNebulae[j] for every j below
        /// nebulae.Count, so both lists must stay the same length.
        /// </summary>
        [NonSerialized] public List<GalaxyBillboardHandler_FleetCombat> nebulae;
        [NonSerialized] public List<GalaxyBillboardHandler_FleetCombat> darkNebulae;
        [NonSerialized] public VertexBuffer nebulaVertexBuffer;
        [NonSerialized] public VertexBuffer darkNebulaVertexBuffer;
        /// <summary>
        /// Blob positions parallel to nebulae, appended together in Add.
        /// </summary>
        public List<Vector3> posListColour;
        public List<Vector3> posListDark;
        /// <summary>
        /// The centre square first, followed by the squares RecursiveHexList returns for the stored
        /// size.
        /// </summary>
        public List<int> squaresCovered;
        public int damage;
        public int centreSquare;

        public FNebulaType type;
        public const int Green = 0;
        public const int Yellow = 1;
        public const int Red = 2;
        public const int Purple = 3;
        public const int Blue = 4;
        public const int Orange = 5;
        public const int Pink = 6;
        public const int White = 7;

        public FNebulaEffect effect;
        [NonSerialized] private Texture2D starBillboard;
        private Effect starEffect;

        /// <summary>
        /// Starts at 1 and is compounded by UpdateAlpha; Draw multiplies the fade by it.
        /// </summary>
        private float colAlphMult = 1f;
        private float darkAlphMult = 1f;

        public Nebula_FleetCombat(FNebulaType nebulaType, Vector3 pos, int squarenumber, int numGridsx, int numGridsy, int sizeIn)
        {
            if (nebulae == null) nebulae = new List<GalaxyBillboardHandler_FleetCombat>();
            if (darkNebulae == null) darkNebulae = new List<GalaxyBillboardHandler_FleetCombat>();
            if (posListColour == null) posListColour = new List<Vector3>();
            if (posListDark == null) posListDark = new List<Vector3>();
            centreSquare = squarenumber;
            size = sizeIn;
            // This must be set before Generate runs, because every blob position is derived from
            // centre.
            centre = pos + new Vector3(0, 8, 0);

            type = nebulaType;
            if (nebulaType == FNebulaType.Random)
            {
                // Next(0, 2) yields only 0 or 1, so exactly one of the two branches below replaces
                // Random.
                int i = Shared.random.Next(0, 2);
                if (i == 0)
                {
                    type = FNebulaType.LightningStorm;
                }
                if (i == 1)
                {
                    type = FNebulaType.CloakingField;
                }
            }

            // Loaded before Generate because each handler it creates receives this texture by
            // reference.
            starBillboard = Shared.Content.Load<Texture2D>(@"Nebulae\gas3");

            starEffect = Shared.Content.Load<Effect>(@"Shaders\galaxybillboard");

            // Generate depends on type, centre and starBillboard being set, and it fills the
            // handler lists; squaresCovered is built after it and is not used by it.
            Generate();

            squaresCovered = new List<int>();
            squaresCovered.Add(squarenumber);
            squaresCovered.AddRange(Shared.RecursiveHexList(squarenumber, numGridsx, numGridsy, sizeIn));
        }

        /// <summary>
        /// Channels are 0–255 bytes and kept dim; Generate converts them to 0–1 with ToVector3, so
        /// Blue (28, 36, 64) becomes about (0.11, 0.14, 0.25) before dustSize scaling.
        /// </summary>
        private void SetColour(FNebulaColour colour)
        {
            if (colour == FNebulaColour.Green)
            {
                this.colour = new Color(32, 64, 32);
            }
            else if (colour == FNebulaColour.Yellow)
            {
                this.colour = new Color(64, 64, 16);
            }
            else if (colour == FNebulaColour.Red)
            {
                this.colour = new Color(64, 32, 32);
            }
            else if (colour == FNebulaColour.Purple)
            {
                this.colour = new Color(32, 20, 32);
            }
            else if (colour == FNebulaColour.Blue)
            {
                this.colour = new Color(28, 36, 64);
            }
            else if (colour == FNebulaColour.Orange)
            {
                this.colour = new Color(64, 54, 16);
            }
            else if (colour == FNebulaColour.Pink)
            {
                this.colour = new Color(64, 58, 58);
            }
            else if (colour == FNebulaColour.White)
            {
                this.colour = new Color(128, 128, 128);
            }
        }

        /// <summary>
        /// Each handler list grows together with its position list, so index k in one matches index
        /// k in the other.
        /// </summary>
        public void Add(GalaxyBillboardHandler_FleetCombat nebula, Vector3 pos, bool isDark)
        {
            if (isDark)
            {
                darkNebulae.Add(nebula);
                posListDark.Add(pos);
            }
            else
            {
                nebulae.Add(nebula);
                posListColour.Add(pos);
            }
        }

        /// <summary>
        /// Calling this again appends more blobs to the existing lists; Draw only rebuilds its
        /// buffers while they are null.
        /// </summary>
        public void Generate()
        {
            // The base seed lies in [12345, 54321); blob i uses s + i, so each blob gets its own
            // repeatable particle layout.
            int s = Shared.random.Next(12345, 54321);

            // These defaults stay in force where a type's branch does not override them:
            // LightningStorm, IonStorm, CloakingField and FlameGas keep 9 blobs, sizeVariation 1
            // and fixed light positions.
            float gasAlpha = 0.015f;
            float dustAlpha = 0.7f;
            float dustSize = 1f;
            float gasSize = 0.02f;
            float colMap = 0.03f;
            int blobs = 9;
            float sizeVariation = 1f;
            bool lightPositionsVary = false;

            if (type == FNebulaType.GreenExplosion)
            {
                SetColour(FNebulaColour.Green);
                dustSize = 2f;
                effect = FNebulaEffect.Lightning;
                gasAlpha = 0.007f;
                dustAlpha = 0.3f;
                gasSize = 0.045f;
                colMap = 0.006f;
                // Next(2, 8) gives between 2 and 7 blobs.
                blobs = Shared.random.Next(2, 8);
                lightPositionsVary = true;
            }
            if (type == FNebulaType.Warpout)
            {
                SetColour(FNebulaColour.White);
                dustSize = 3f;
                effect = FNebulaEffect.None;
                gasAlpha = 0.0145f;
                dustAlpha = 0.4f;
                gasSize = 0.001f;
                colMap = 0.01f;
                blobs = 1;
                lightPositionsVary = true;
            }
            if (type == FNebulaType.OrangeExplosion)
            {
                SetColour(FNebulaColour.Orange);
                dustSize = 2f;
                effect = FNebulaEffect.None;
                gasAlpha = 0.0075f;
                dustAlpha = 0.4f;
                gasSize = 0.045f;
                colMap = 0.01f;
                blobs = Shared.random.Next(2, 8);
                lightPositionsVary = true;
            }
            if (type == FNebulaType.PurpleExplosion)
            {
                SetColour(FNebulaColour.Purple);
                dustSize = 2f;
                effect = FNebulaEffect.Lightning;
                gasAlpha = 0.0075f;
                dustAlpha = 0.4f;
                gasSize = 0.015f;
                colMap = 0.01f;
                sizeVariation = 0.5f;
                blobs = 4;
            }
            if (type == FNebulaType.IonStormExplosion)
            {
                SetColour(FNebulaColour.Blue);
                dustSize = 2f;
                effect = FNebulaEffect.Lightning;
                gasAlpha = 0.0075f;
                dustAlpha = 0.4f;
                gasSize = 0.01f;
                colMap = 0.01f;
                sizeVariation = 0.5f;
                blobs = 4;
            }
            if (type == FNebulaType.LightningStorm)
            {
                SetColour(FNebulaColour.Blue);
                dustSize = 2f;
                effect = FNebulaEffect.SlowLightning;
                gasAlpha = 0.015f;
                dustAlpha = 0.8f;
                gasSize = 0.075f;
                colMap = 0.03f;
            }
            if (type == FNebulaType.IonStorm)
            {
                SetColour(FNebulaColour.Blue);
                dustSize = 2f;
                effect = FNebulaEffect.None;
                gasAlpha = 0.015f;
                dustAlpha = 0.8f;
                gasSize = 0.045f;
                colMap = 0.02f;
            }
            if (type == FNebulaType.CloakingField)
            {
                SetColour(FNebulaColour.Green);
                dustSize = 1f;
                effect = FNebulaEffect.StaticLightning;
                gasAlpha = 0.015f;
                dustAlpha = 0.75f;
                gasSize = 0.036f;
                colMap = 0.024f;
            }
            if (type == FNebulaType.FlameGas)
            {
                SetColour(FNebulaColour.Red);
                dustSize = 1f;
                effect = FNebulaEffect.StaticLightning;
                gasAlpha = 0.015f;
                dustAlpha = 0.75f;
                gasSize = 0.04f;
                colMap = 0.03f;
            }

            // Each pass creates one blob, made of a gas handler stored as dark and a dust handler
            // stored as colour.
            for (int i = 0; i < blobs; i++)
            {
                // This resamples until |x| is at least 0.25, so each offset lies in [-0.5, -0.25]
                // or [0.25, 0.5), keeping outer blobs away from the centre.
                float x = (float) (Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(x) < 0.25f) x = (float) (Shared.random.NextDouble() - 0.5f);
                float y = (float) (Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(y) < 0.25f) y = (float) (Shared.random.NextDouble() - 0.5f);
                float z = (float) (Shared.random.NextDouble() - 0.5f);
                while (Math.Abs(z) < 0.25f) z = (float) (Shared.random.NextDouble() - 0.5f);

                // The first blob is pinned to the centre, so even a single-blob type such as
                // Warpout sits exactly at centre.
                if (i == 0)
                {
                    x = 0;
                    y = 0;
                    z = 0;
                }

                // Blobs spread 18 units per offset unit horizontally and only 4 vertically, e.g. x
                // = 0.4, y = -0.3 with sizeVariation 0.5 gives (3.6, -0.6) from the centre.
                Vector3 nebPos = centre + new Vector3(x*18*sizeVariation, y*4*sizeVariation, z*18*sizeVariation);
                Vector3 lightPos = centre + new Vector3(x*18*sizeVariation, y*4*sizeVariation, z*18*sizeVariation);
                float lightDustAlpha = dustAlpha;
                float lightGasAlpha = gasAlpha;
                if (lightPositionsVary)
                {
                    // This pulls the gas blob inward to two thirds of the horizontal offset and
                    // three quarters of the vertical one.
                    lightPos = centre + new Vector3(x*12*sizeVariation, y*3*sizeVariation, z*12*sizeVariation);
                }
                if (lightPositionsVary)
                {
                    // Varying types also get their gas-blob alphas raised by 10 percent, e.g. 0.4
                    // dust alpha becomes 0.44.
                    lightDustAlpha *= 1.1f;
                    lightGasAlpha *= 1.1f;
                }

                // gasSize and colMap are passed as each handler's size value; both handlers share
                // the global Random.
                GalaxyBillboardHandler_FleetCombat gas = new GalaxyBillboardHandler_FleetCombat(ref starBillboard, gasSize, Shared.random);
                GalaxyBillboardHandler_FleetCombat dust = new GalaxyBillboardHandler_FleetCombat(ref starBillboard, colMap, Shared.random);
                gas.premultiplied = true;
                dust.premultiplied = true;

                // Arguments map as 80 particles, sizeOfParticles = gas alpha, sizeOfNebula = dust
                // alpha, variability 0, colour scaled by dustSize, shape 5 and alpha 1. Both calls
                // use seed s + i, so the two clouds start from the same random sequence.
                AddTacticalNebula(gas, new Random(s + i), 80, lightGasAlpha, lightDustAlpha, lightPos.X, lightPos.Y, lightPos.Z, 0, colour.ToVector3()*dustSize, 5, 1);
                AddTacticalNebula(dust, new Random(s + i), 80, gasAlpha, dustAlpha, nebPos.X, nebPos.Y, nebPos.Z, 0, colour.ToVector3()*dustSize, 5, 1);
                // The gas handler goes to the dark lists at lightPos, and the dust handler goes to
                // the colour lists at nebPos.
                Add(gas, lightPos, true);
                Add(dust, nebPos, false);
            }
        }

        /// <summary>
        /// Multipliers compound rather than replace: two calls with 0.9 leave colAlphMult at 0.81.
        /// </summary>
        public void UpdateAlpha(float gasAlphaMultiplier, float dustAlphaMultiplier)
        {
            colAlphMult *= gasAlphaMultiplier;
            darkAlphMult *= dustAlphaMultiplier;
        }

        /// <summary>
        /// All blobs go into the one handler. The first sits at pos with the base sizes; each later
        /// blob gets particle size in [s, 3s) and nebula size in [n, 3n), and is offset up to
        /// distBetweenBlobs on each axis.
        /// </summary>
        public static void AddBlobbyNebula(GalaxyBillboardHandler_FleetCombat handler, int nebSeed, int numberOfParticles, int sizeOfParticles,
            int sizeOfNebula, Vector3 pos, int variability, Vector3 nebulaColour, int nebulaType, int numberOfBlobs, float distBetweenBlobs, float alpha)
        {
            // A single Random drives every blob, so the whole group repeats exactly for the same
            // nebSeed; numberOfBlobs of 1 or less adds only the first blob.
            Random r = new Random(nebSeed);
            AddNebula(handler, r, numberOfParticles, sizeOfParticles, sizeOfNebula, pos.X, pos.Y, pos.Z, variability, nebulaColour, nebulaType, alpha);

            for (int i = 1; i < numberOfBlobs; i++)
            {
                AddNebula(handler, r, numberOfParticles, sizeOfParticles + r.Next(0, sizeOfParticles*2), sizeOfNebula + r.Next(0, sizeOfNebula*2),
                    pos.X + ((float)r.NextDouble()*2f - 1f)*distBetweenBlobs, pos.Y + ((float)r.NextDouble()*2f - 1f)*distBetweenBlobs, pos.Z + ((float)r.NextDouble()*2f - 1f)*distBetweenBlobs, variability, nebulaColour, nebulaType, alpha);
            }
        }

        /// <summary>
        /// Works in integer grid steps with colour on a 0–255 scale. The shell shapes 5, 6, 7, 11
        /// and 12 place particles in a hollow sphere, and other shapes use a solid one; coordinates
        /// are then shrunk and stretched per shape and offset to (inX, inY, inZ).
        /// </summary>
        public static void AddNebula(GalaxyBillboardHandler_FleetCombat handler, Random rand, int numberOfParticles, int sizeOfParticles, int sizeOfNebula, float inX, float inY, float inZ, int variability, Vector3 nebulaColour, int nebulaType, float alpha)
        {
            Star str;
            for (int i = 0; i < numberOfParticles; i++)
            {
                // Integer division sets the radius range, e.g. 80 particles give rad 40 up to 119,
                // so later particles reach further out.
                int rad = i + numberOfParticles/2;
                float x, y, z, scale;

                // The shell keeps points between half the radius and the full radius times
                // sizeOfNebula; about 46 percent of cube samples pass, because a sphere fills π/6
                // of its cube and the hollow core removes an eighth of that.
                if (nebulaType == 5 || nebulaType == 6 || nebulaType == 7 || nebulaType == 11 || nebulaType == 12)
                {
                    do
                    {
                        x = rand.Next(-rad, rad)*sizeOfNebula;
                        y = rand.Next(-rad, rad)*sizeOfNebula;
                        z = rand.Next(-rad, rad)*sizeOfNebula;

                        // Next throws when its upper bound is below rad, so sizeOfParticles must
                        // be at least 1 here; a value of 1 always yields rad.
                        scale = rand.Next(rad, rad*sizeOfParticles);
                        if (Math.Sqrt(x*x + y*y + z*z) > rad*sizeOfNebula ||
                            Math.Sqrt(x*x + y*y + z*z) < (rad*0.5f)*sizeOfNebula)
                        {
                            continue;
                        }
                        break;
                    } while (true);
                }
                else
                {
                    do
                    {
                        // Samples step by sizeOfNebula across [-rad, rad - 1] and are redrawn
                        // until they fall inside the sphere.
                        x = rand.Next(-rad, rad)*sizeOfNebula;
                        y = rand.Next(-rad, rad)*sizeOfNebula;
                        z = rand.Next(-rad, rad)*sizeOfNebula;

                        scale = rand.Next(rad, rad*sizeOfParticles);
                    } while (Math.Sqrt(x*x + y*y + z*z) > rad*sizeOfNebula);
                }

                // For example, rad 100 with sizeOfParticles 10 gives scale in [100, 1000), then 5
                // to 50 after dividing by 20, and 15 to 50 after the floor, so scale ends at 0.15
                // to 0.5.
                scale = Math.Max(15, scale/20);

                scale *= 0.01f;
                x *= 0.005f;
                y *= 0.005f;
                z *= 0.005f;

                // Each shape squashes the axes differently, e.g. 9 and 10 nearly flatten Y into a
                // disc; any value not listed, including 0, uses the last stretch.
                if (nebulaType == 1)
                {
                    str = new Star(0, x*0.7f + inX, y*0.2f + inY, z*0.5f + inZ, scale, 0);
                }
                else if (nebulaType == 2)
                {
                    str = new Star(0, x*0.2f + inX, y*0.2f + inY, z*0.4f + inZ, scale, 0);
                }
                else if (nebulaType == 3)
                {
                    str = new Star(0, x*0.2f + inX, y*0.3f + inY, z*0.1f + inZ, scale, 0);
                }
                else if (nebulaType == 4)
                {
                    str = new Star(0, x*0.3f + inX, y*0.3f + inY, z*0.3f + inZ, scale, 0);
                }
                else if (nebulaType == 5)
                {
                    str = new Star(0, x*0.3f + inX, y*0.3f + inY, z*0.3f + inZ, scale, 0);
                }
                else if (nebulaType == 6)
                {
                    str = new Star(0, x*1.3f + inX, y*0.2f + inY, z*0.5f + inZ, scale, 0);
                }
                else if (nebulaType == 7)
                {
                    str = new Star(0, x*0.7f + inX, y*0.08f + inY, z*0.5f + inZ, scale, 0);
                }
                else if (nebulaType == 8)
                {
                    str = new Star(0, x*1.3f + inX, y*0.1f + inY, z*0.7f + inZ, scale, 0);
                }
                else if (nebulaType == 9)
                {
                    str = new Star(0, x*1.3f + inX, y*0.03f + inY, z*0.7f + inZ, scale, 0);
                }
                else if (nebulaType == 10)
                {
                    str = new Star(0, x*1.3f + inX, y*0.01f + inY, z*0.7f + inZ, scale, 0);
                }
                else if (nebulaType == 11)
                {
                    str = new Star(0, x*0.2f + inX, y*0.2f + inY, z*0.4f + inZ, scale, 0);
                }
                else
                    if (nebulaType == 12)
                    {
                        str = new Star(0, x*0.2f + inX, y*0.3f + inY, z*0.1f + inZ, scale, 0);
                    }
                    else
                        if (nebulaType == 13)
                        {
                            str = new Star(0, x * 0.8f + inX, y * 0.2f + inY, z * 0.5f + inZ, scale, 0);
                        }
                        else
                        {
                            str = new Star(0, x*1.3f + inX, y*0.3f + inY, z*0.7f + inZ, scale, 0);
                }

                // Each channel gets a jitter in [-variability, variability - 1] and is divided by
                // 255, so nebulaColour must be on the 0–255 scale; the last argument is the
                // handler's own alpha.
                handler.Add(str.StarPosition, new Microsoft.Xna.Framework.Color((rand.Next(-variability, variability) + nebulaColour.X)/255f,
                        (rand.Next(-variability, variability) + nebulaColour.Y)/255f, (rand.Next(-variability, variability) + nebulaColour.Z)/255f, alpha), str.size, handler.alpha);
            }
        }

        /// <summary>
        /// Mirrors AddNebula with continuous sampling. Unlike AddNebula, it has no 0.01 and 0.005
        /// rescaling, and colour is expected in 0–1. Shape 5 here stretches Y by 0.2 instead of
        /// 0.3.
        /// </summary>
        public static void AddTacticalNebula(GalaxyBillboardHandler_FleetCombat handler, Random rand, int numberOfParticles, float sizeOfParticles, float sizeOfNebula, float inX, float inY, float inZ, int variability, Vector3 nebulaColour, int nebulaType, float alpha)
        {
            Star str;
            for (int i = 0; i < numberOfParticles; i++)
            {
                // The division is integer before the float conversion: 80 particles give rad 40 up
                // to 79.
                float rad = i + numberOfParticles / 2;
                float x, y, z, scale;

                if (nebulaType == 5 || nebulaType == 6 || nebulaType == 7 || nebulaType == 11 || nebulaType == 12)
                {
                    do
                    {
                        // Each coordinate is uniform in [-rad·size, rad·size), and the same shell
                        // test as AddNebula rejects samples outside the band.
                        x = (float)((rand.NextDouble() * 2 - 1) * rad * sizeOfNebula);
                        y = (float)((rand.NextDouble() * 2 - 1) * rad * sizeOfNebula);
                        z = (float)((rand.NextDouble() * 2 - 1) * rad * sizeOfNebula);

                        // For Generate's inputs (sizeOfParticles at most about 0.017), scale / 20
                        // is tiny, so the floor below sets every particle's scale to 15.
                        scale = (float)rand.NextDouble() * sizeOfParticles;
                        if (Math.Sqrt(x * x + y * y + z * z) > rad * sizeOfNebula ||
                            Math.Sqrt(x * x + y * y + z * z) < (rad * 0.5f) * sizeOfNebula)
                        {
                            continue;
                        }
                        break;
                    } while (true);
                }
                else
                {
                    do
                    {
                        x = (float)((rand.NextDouble() * 2 - 1) * rad * sizeOfNebula);
                        y = (float)((rand.NextDouble() * 2 - 1) * rad * sizeOfNebula);
                        z = (float)((rand.NextDouble() * 2 - 1) * rad * sizeOfNebula);

                        scale = (float)rand.NextDouble() * sizeOfParticles;
                    } while (Math.Sqrt(x * x + y * y + z * z) > rad * sizeOfNebula);
                }

                scale = Math.Max(15, scale / 20);

                if (nebulaType == 1)
                {
                    str = new Star(0, x * 0.7f + inX, y * 0.2f + inY, z * 0.5f + inZ, scale, 0);
                }
                else if (nebulaType == 2)
                {
                    str = new Star(0, x * 0.2f + inX, y * 0.2f + inY, z * 0.4f + inZ, scale, 0);
                }
                else if (nebulaType == 3)
                {
                    str = new Star(0, x * 0.2f + inX, y * 0.3f + inY, z * 0.1f + inZ, scale, 0);
                }
                else if (nebulaType == 4)
                {
                    str = new Star(0, x * 0.3f + inX, y * 0.3f + inY, z * 0.3f + inZ, scale, 0);
                }
                else if (nebulaType == 5)
                {
                    str = new Star(0, x * 0.3f + inX, y * 0.2f + inY, z * 0.3f + inZ, scale, 0);
                }
                else if (nebulaType == 6)
                {
                    str = new Star(0, x * 1.3f + inX, y * 0.2f + inY, z * 0.5f + inZ, scale, 0);
                }
                else if (nebulaType == 7)
                {
                    str = new Star(0, x * 0.7f + inX, y * 0.08f + inY, z * 0.5f + inZ, scale, 0);
                }
                else if (nebulaType == 8)
                {
                    str = new Star(0, x * 1.3f + inX, y * 0.1f + inY, z * 0.7f + inZ, scale, 0);
                }
                else if (nebulaType == 9)
                {
                    str = new Star(0, x * 1.3f + inX, y * 0.03f + inY, z * 0.7f + inZ, scale, 0);
                }
                else if (nebulaType == 10)
                {
                    str = new Star(0, x * 1.3f + inX, y * 0.01f + inY, z * 0.7f + inZ, scale, 0);
                }
                else if (nebulaType == 11)
                {
                    str = new Star(0, x * 0.2f + inX, y * 0.2f + inY, z * 0.4f + inZ, scale, 0);
                }
                else if (nebulaType == 12)
                {
                    str = new Star(0, x * 0.2f + inX, y * 0.3f + inY, z * 0.1f + inZ, scale, 0);
                }
                else if (nebulaType == 13)
                {
                    str = new Star(0, x * 0.8f + inX, y * 0.2f + inY, z * 0.5f + inZ, scale, 0);
                }
                    else
                {
                    str = new Star(0, x * 1.3f + inX, y * 0.3f + inY, z * 0.7f + inZ, scale, 0);
                }

                // The float Color constructor clamps to [0, 1], so alpha × 255 gives full alpha
                // for any alpha of 1/255 or more; jitter with variability 0 is Next(0, 0), which
                // returns 0.
                handler.Add(str.StarPosition, new Color(rand.Next(-variability, variability) + nebulaColour.X,
                    rand.Next(-variability, variability) + nebulaColour.Y, nebulaColour.Z + rand.Next(-variability, variability), alpha * 255), str.size, alpha);
            }
        }

        /// <summary>
        /// As in the constructor, the centre square goes first, followed by what RecursiveHexList
        /// returns. The existing vertex buffers are
        /// kept, so the particles are not moved to the new centre.
        /// </summary>
        internal void Move(int p, int numGridsx, int numGridsy, Vector3 vector3)
        {
            // The given vector becomes the centre directly, without the 8-unit Y lift the
            // constructor adds.
            centre = vector3;
            centreSquare = p;
            squaresCovered = new List<int>();
            squaresCovered.Add(centreSquare);
            squaresCovered.AddRange(Shared.RecursiveHexList(centreSquare, numGridsx, numGridsy, size));
        }

        /// <summary>
        /// Only the first call that finds a buffer null builds it; later calls reuse the baked
        /// vertices and only recompute the fade.
        /// </summary>
        public void Draw(int frame, int i)
        {
            // The fade comes from the renderer and is scaled below by colAlphMult, the only
            // per-call change to how the cloud looks.
            float fade = NebulaRenderer_FleetCombat.getAlph(false, 0, 0f, 20);

            if (nebulaVertexBuffer == null || darkNebulaVertexBuffer == null)
            {
                // Array entries default to 0, which is the flicker for None.
                double[] flicker = new double[nebulae.Count];
                List<VertexBillboard> vertices = new List<VertexBillboard>();
                List<VertexBillboard> darkVertices = new List<VertexBillboard>();

                for (int j = 0; j < nebulae.Count; j++) {
                    if (effect == FNebulaEffect.Pulsing) {
                        // A triangle wave over 360 frames, e.g. frame 270 gives 1.5, which folds
                        // to 0.5.
                        flicker[j] = frame % 360;
                        flicker[j] /= 180.0;
                        if (flicker[j] > 1.0)
                            flicker[j] = 2.0 - flicker[j];
                    }
                    else if (effect == FNebulaEffect.Flashing) {
                        flicker[j] = Shared.random.NextDouble() - 0.5;
                    }
                    else if (effect == FNebulaEffect.Lightning) {
                        // i and j offset each blob's phase, e.g. frame 0, i = 1, j = 2 gives
                        // (10000 + 17 + 634) × 0.01 = 106.51.
                        flicker[j] = (frame % 10000 + 10000 + i * 17 + 317 * j) * 0.01;
                    }
                    else if (effect == FNebulaEffect.SlowLightning) {
                        flicker[j] = (frame % 10000 + 10000 + i * 17 + 317 * j) * 0.003;
                    }
                    else if (effect == FNebulaEffect.StaticLightning) {
                        // This is independent of frame, so the value depends only on the i and j
                        // offsets.
                        flicker[j] = (12345 + i * 17 + 317*j)*0.005;
                    }
                    // Flicker is sampled only while the buffers are being built, so frame-based
                    // effects are fixed at their first Draw values.
                    vertices.AddRange(nebulae[j].Build(false, flicker[j], 20, true));
                    darkVertices.AddRange(darkNebulae[j].Build(true, flicker[j], 20, true));
                }

                // Each buffer is created only if still null, so one surviving buffer is not
                // overwritten even though both vertex lists are rebuilt.
                if (nebulaVertexBuffer == null) {
                    nebulaVertexBuffer = new VertexBuffer(Shared.Device, VertexBillboard.VertexDeclaration, vertices.Count,
                        BufferUsage.WriteOnly);
                    nebulaVertexBuffer.SetData(vertices.ToArray());
                }

                if (darkNebulaVertexBuffer == null) {
                    darkNebulaVertexBuffer = new VertexBuffer(Shared.Device, VertexBillboard.VertexDeclaration, darkVertices.Count,
                        BufferUsage.WriteOnly);
                    darkNebulaVertexBuffer.SetData(darkVertices.ToArray());
                }
            }

            // Only the colour buffer is drawn; its alpha is the fade times the compounded colour
            // multiplier.
            NebulaRenderer_FleetCombat.DrawNebula(starEffect, nebulaVertexBuffer, false, Vector3.Zero, Shared.cameraFleet.viewMatrix, Shared.cameraFleet.projection, 1f,
                fade * colAlphMult);
        }
    }
}
