/*
 * Builds a planet-surface terrain grid at nine levels of detail and draws it through the HDTerrain
 * shader, which receives every height, texture and lighting input as effect parameters.
 * LoadGraphicsContent must run first: it fills the static fog and water tables, loads the texture
 * pools from disk through LoadTextureMaps, and for each level it builds calls changeResolution
 * then generateStructures, which share BlockSize and resolutionLevel to size that level's vertex
 * and index buffers and pick their slot. The Draw variants set a shader technique (the scanner
 * also sets its scan position) and hand off to CommonDraw. CommonDraw chooses a level from the
 * camera height and runs one-time setup on the first draw: height and environment images, textures
 * picked by SelectTexture, water colours and fog. It then sets per-frame parameters and draws one
 * indexed triangle strip.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    /// <summary>
    /// Tied to one Planet, whose environment type, seed, terraform fractions, water height and star
    /// data it reads; the fog and water tables below are static, so each LoadGraphicsContent call
    /// replaces them for all instances.
    /// </summary>
    public class Terrain
    {
        /// <summary>
        /// One vertex and one index buffer per level of detail, indexed by resolutionLevel; when
        /// zoomed right out only the last slot is filled and the others stay null.
        /// </summary>
        VertexBuffer[] vb;
        IndexBuffer[] ib;
        /// <summary>
        /// Scratch arrays rebuilt by each generateStructures call; after loading they hold
        /// whichever level was built last.
        /// </summary>
        VertexPosition[] vertices;
        int[] indices;
        /// <summary>
        /// Per-level vertex count and triangle-strip primitive count, read by the draw call for the
        /// level that is bound.
        /// </summary>
        int[] vertexCount;
        int[] indexCount;
        /// <summary>
        /// Recomputed on every CommonDraw from the snapped world matrix and the given view and
        /// projection.
        /// </summary>
        public Matrix worldViewProj;
        Matrix world;
        Matrix scaleMatrix;
        Vector3 pos;
        /// <summary>
        /// Copied from the planet in the constructor and again inside CommonDraw's first-draw
        /// block; CommonDraw maps it to a water-speed index before that refresh runs.
        /// </summary>
        public Planet.EnvironmentType type;
        /// <summary>
        /// Sent to the shader as dayTime; CommonDraw also shifts the camera X used for the x
        /// parameter by dayTime / 24 of a fixed span, wrapping at that span.
        /// </summary>
        public float dayTime = 0;
        /// <summary>
        /// While true, the next CommonDraw binds the height and environment images, picks textures
        /// and sets water and fog; it is cleared at the end of that block, so setting it back to
        /// true makes the setup run again.
        /// </summary>
        public bool neverDrawn = true;
        /// <summary>
        /// Camera X and Z divided by the current snap step and truncated to whole numbers on each
        /// CommonDraw, then sent to the shader.
        /// </summary>
        public float x = 0;
        public float z = 0;
        private int screenWidth, screenHeight;
        private bool updatedResolution = true;
        /// <summary>
        /// changeResolution overwrites this with 513, or 257 when zoomed right out, before
        /// LoadGraphicsContent builds any buffer, so this initial value never sizes a mesh there.
        /// </summary>
        public int BlockSize = 1025; // 513 is the normal setting. Was set to 131 for
                                     //the old x,z version
                                     // (was 129 prior to that)
        public int scale = 10;
        /// <summary>
        /// Sizes the buffer and count arrays and sets how many height thresholds CommonDraw tests.
        /// </summary>
        private int numberOfLODLevels = 9;
        /// <summary>
        /// Set by changeResolution to 2^level for levels 0 to 6 (level 3 gives 8) and to 1 for
        /// levels 7 and 8, then doubled when zoomed right out; CommonDraw multiplies the snap step
        /// and skip by it.
        /// </summary>
        public int numberOfVerticesToSkip = 1;
        /// <summary>
        /// Rebuilt each CommonDraw as resolution × scale × numberOfVerticesToSkip and sent to the
        /// shader as a float.
        /// </summary>
        public int skip = 0;
        public int dod = 204800;
        /// <summary>
        /// Subtracted from the snapped camera position when placing the mesh, and also passed to
        /// the shader unchanged.
        /// </summary>
        public int zoffset;
        public int xoffset;
        public bool nightglow = false;
        public bool nightlights = false;
        /// <summary>
        /// Starts at 64 in CommonDraw and halves once per level, so level 4 sends 4.
        /// </summary>
        private float textureScale = 0;
        /// <summary>
        /// MIN_U and MIN_V are sent as fBiasU and fBiasV on every draw.
        /// </summary>
        protected float MIN_U = -0;
        protected float MIN_V = -0;
        protected float MAX_U = 1;
        protected float MAX_V = 1;
        /// <summary>
        /// Overwritten with scale on every CommonDraw before being sent as fScale.
        /// </summary>
        protected float DEFAULT_SCALE = 8;
        /// <summary>
        /// Reset to 1 each CommonDraw; it divides skip squared, so with 1 the snap step is scale
        /// squared times numberOfVerticesToSkip.
        /// </summary>
        int resolution = 1;
        //Usually 0 to 8
        public int resolutionLevel = 99;
        /// <summary>
        /// Refers to the same Effect object as referenceEffect, so any parameter or technique set
        /// through one is seen through the other.
        /// </summary>
        public Effect gridEffect;
        public Effect referenceEffect;
        public Texture2D waterWaveMap;
        /// <summary>
        /// Seven-entry water tables filled in LoadGraphicsContent; CommonDraw blends entries 0 to 2
        /// by the planet's terraform fractions and uses entry 6 for Revenant planets.
        /// </summary>
        public static Vector3[] waterAttenuationsMax;
        public static Vector3[] waterAttenuationsMin;
        public static Vector3[] waterAttenuations;
        /// <summary>
        /// Indexed by the EnvironmentType value cast to int, twelve entries in all.
        /// </summary>
        public static Color[] fogColours;
        /// <summary>
        /// Indexed by the 0 to 2 envType computed in CommonDraw; a zero speed keeps the shader's
        /// time parameter at 0, so that water does not animate.
        /// </summary>
        public static float[] waterSpeeds;
        bool advancedwater = true;
        bool renderToTarget = false;
        /// <summary>
        /// Normalised in place on every CommonDraw before being sent as dayLightDir, while
        /// nightLightVector is sent as given.
        /// </summary>
        public Vector4 dayLightVector;
        public Vector4 nightLightVector;
        /// <summary>
        /// The int value is added to the planet seed in SelectTexture, so each of the three slots
        /// draws from its own seeded sequence.
        /// </summary>
        public enum TextureType { Grass = 0, Desert = 1, Ice = 2 };

        /// <summary>
        /// Colour pools filled from files whose names start with the matching prefix; SelectTexture
        /// combines them per environment type.
        /// </summary>
        List<Texture2D> terrainTexturesGrass;
        List<Texture2D> terrainTexturesSand;
        List<Texture2D> terrainTexturesDirt;
        List<Texture2D> terrainTexturesSnow;
        List<Texture2D> terrainTexturesLightRock;
        List<Texture2D> terrainTexturesDarkRock;
        List<Texture2D> terrainTexturesIce;
        List<Texture2D> terrainTexturesToxic;
        List<Texture2D> terrainTexturesLava;
        List<Texture2D> terrainTexturesRevenant;

        /// <summary>
        /// Detail pools with the same prefixes, each entry produced by
        /// PlanetGenerator.ProcessDetailMap from the height texture folder; SelectTexture draws
        /// from these when detailMap is true.
        /// </summary>
        List<Texture2D> detailMapsGrass;
        List<Texture2D> detailMapsSand;
        List<Texture2D> detailMapsDirt;
        List<Texture2D> detailMapsSnow;
        List<Texture2D> detailMapsLightRock;
        List<Texture2D> detailMapsDarkRock;
        List<Texture2D> detailMapsIce;
        List<Texture2D> detailMapsToxic;
        List<Texture2D> detailMapsLava;
        List<Texture2D> detailMapsRevenant;

        /// <summary>
        /// When true only the last level is built and CommonDraw never switches level;
        /// changeResolution also halves the grid and doubles the skip.
        /// </summary>
        bool zoomedoutalltheway;

        public Planet planet;
        public float rockiness = 4;

        /// <summary>
        /// Stores the planet and copies its environment type and the current screen size; no
        /// graphics resources are created until LoadGraphicsContent.
        /// </summary>
        public Terrain(Planet planet)
        {
            this.planet = planet;
            
            this.type = planet.environmentType;
            
            screenWidth = GameOptions.screenWidth;
            screenHeight = GameOptions.screenHeight;
        }

        /// <summary>
        /// Must run once before any Draw, since CommonDraw reads the buffers, effect, static tables
        /// and texture pools created here. With zoomedRightOut set only level 8 is built and
        /// selected; otherwise all nine levels are built and level 0 is selected.
        /// </summary>
        public void LoadGraphicsContent(bool zoomedRightOut)
        {
            this.zoomedoutalltheway = zoomedRightOut;
            this.referenceEffect = Shared.Content.Load<Effect>("Shaders//HDTerrain");
            this.gridEffect = referenceEffect;

            // Indexed by the EnvironmentType value cast to int, so every type drawn must have a
            // value below 12.
            fogColours = new Color[12];
            fogColours[(int)Planet.EnvironmentType.Arid] = new Color(0.05f, 0.05f, 0.05f);
            fogColours[(int)Planet.EnvironmentType.Barren] = new Color(0.22f, 0.20f, 0.20f);
            fogColours[(int)Planet.EnvironmentType.Desert] = new Color(0.20f, 0.20f, 0.27f);
            fogColours[(int)Planet.EnvironmentType.Gaia] = new Color(0.16f, 0.11f, 0.10f);
            fogColours[(int)Planet.EnvironmentType.Ice] = new Color(0.15f, 0.15f, 0.27f);
            fogColours[(int)Planet.EnvironmentType.Molten] = new Color(0.2f, 0.27f, 0.2f);
            fogColours[(int)Planet.EnvironmentType.Ocean] = new Color(0.2f, 0.2f, 0.27f);
            fogColours[(int)Planet.EnvironmentType.Revenant] = new Color(0.3f, 0.17f, 0.27f);
            fogColours[(int)Planet.EnvironmentType.Swamp] = new Color(0.3f, 0.3f, 0.3f);
            fogColours[(int)Planet.EnvironmentType.Terran] = new Color(0.3f, 0.3f, 0.3f);
            fogColours[(int)Planet.EnvironmentType.Toxic] = new Color(0.3f, 0.3f, 0.3f);
            fogColours[(int)Planet.EnvironmentType.Tundra] = new Color(0.15f, 0.2f, 0.165f);

            // Each index is one water profile: Max feeds the shader's waterColour, Min its
            // minWaterColour and the third vector its per-channel attenuation distances.
            waterAttenuationsMax = new Vector3[7];
            waterAttenuationsMin = new Vector3[7];
            waterAttenuations = new Vector3[7];
            waterSpeeds = new float[7];

            // The wave map reuses a snow texture from the content folder.
            waterWaveMap = Shared.Content.Load<Texture2D>(@"Textures\snow2");

            waterAttenuationsMax[0] = new Vector3(0.4f, 0.4f, 0.4f);
            waterAttenuationsMin[0] = new Vector3(0.01f, 0.02f, 0.06f);
            waterAttenuations[0] = new Vector3(6, 4, 3);
            waterSpeeds[0] = 0.000008f;

            // Profile 1, weighted by terraformTerran in CommonDraw, is a scaled shape: max (0.4,
            // 0.5, 0.8) and distances (18, 12, 9).
            waterAttenuationsMax[1] = new Vector3(0.2f, 0.25f, 0.4f) * 2;
            waterAttenuationsMin[1] = new Vector3(0.001f, 0.002f, 0.006f);
            waterAttenuations[1] = new Vector3(6, 4, 3) * 3;
            waterSpeeds[1] = 0.000008f;

            waterAttenuationsMax[2] = new Vector3(0.2f, 0.25f, 0.4f);
            waterAttenuationsMin[2] = new Vector3(0.01f, 0.02f, 0.06f);
            waterAttenuations[2] = new Vector3(6, 4, 3);
            waterSpeeds[2] = 0;

            waterAttenuationsMax[3] = new Vector3(0.2f, 0.25f, 0.4f);
            waterAttenuationsMin[3] = new Vector3(0.01f, 0.02f, 0.06f);
            waterAttenuations[3] = new Vector3(6, 4, 3);
            waterSpeeds[3] = 0.000008f;

            waterAttenuationsMax[4] = new Vector3(0.4f, 0.2f, 0.2f);
            waterAttenuationsMin[4] = new Vector3(0.06f, 0.02f, 0.02f);
            waterAttenuations[4] = new Vector3(6, 4, 3);
            waterSpeeds[4] = 0.000008f;

            waterAttenuationsMax[5] = new Vector3(0.4f, 0.35f, 0.25f);
            waterAttenuationsMin[5] = new Vector3(0.06f, 0.05f, 0.01f);
            waterAttenuations[5] = new Vector3(6, 4, 3);
            waterSpeeds[5] = 0;

            waterAttenuationsMax[6] = new Vector3(0.1f, 0.1f, 0.1f);
            waterAttenuationsMin[6] = new Vector3(0.02f, 0.02f, 0.02f);
            waterAttenuations[6] = new Vector3(6, 4, 3);
            waterSpeeds[6] = 0;

            // Texture pools are loaded here so that the first CommonDraw can call SelectTexture on
            // them.
            LoadTextureMaps();

            //THen we create the VB and IB
            vb = new VertexBuffer[numberOfLODLevels];
            ib = new IndexBuffer[numberOfLODLevels];
            vertexCount = new int[numberOfLODLevels];
            indexCount = new int[numberOfLODLevels];

            for (int i = 0; i < numberOfLODLevels; i++)
            {
                // In zoomed-out mode levels 0 to 7 get no buffers; their vb and ib slots stay
                // null, and CommonDraw skips its level switch in this mode so those slots are
                // never bound.
                if (zoomedoutalltheway)
                {
                    if (i < numberOfLODLevels - 1)
                    {
                    }
                    else
                    {
                        //This is the level of detail that is used when running at the farthest zoom.
                        this.changeResolution(i);
                        this.generateStructures();
                    }
                }
                else
                {
                    // changeResolution must come first: generateStructures reads the BlockSize and
                    // resolutionLevel it sets to size the mesh and pick the array slot.
                    this.changeResolution(i);
                    this.generateStructures();
                }
            }
            // Applied before the translation in CommonDraw, so the mesh is scaled about its own
            // origin.
            scaleMatrix = Matrix.CreateScale(scale);
            if (zoomedoutalltheway)
            {
                resolutionLevel = numberOfLODLevels-1;
            }
            else
            {
                resolutionLevel = 0;
            }
            // Because resolutionLevel was just assigned this value, this call returns at its
            // equality check, and BlockSize and numberOfVerticesToSkip keep what the loop's last
            // changeResolution call computed; CommonDraw recomputes them when it moves to a
            // different level.
            this.changeResolution(resolutionLevel);

        }

        /// <summary>
        /// Scans two content folders and sorts each file into a pool by the lower-cased start of
        /// its name; names matching none of the prefixes are ignored, and since no prefix begins
        /// another, a file lands in at most one pool.
        /// </summary>
        private void LoadTextureMaps()
        {
            terrainTexturesGrass = new List<Texture2D>();
            terrainTexturesSand = new List<Texture2D>();
            terrainTexturesDirt = new List<Texture2D>();
            terrainTexturesSnow = new List<Texture2D>();
            terrainTexturesLightRock = new List<Texture2D>();
            terrainTexturesDarkRock = new List<Texture2D>();
            terrainTexturesIce = new List<Texture2D>();
            terrainTexturesToxic = new List<Texture2D>();
            terrainTexturesLava = new List<Texture2D>();
            terrainTexturesRevenant = new List<Texture2D>();

            detailMapsGrass = new List<Texture2D>();
            detailMapsSand = new List<Texture2D>();
            detailMapsDirt = new List<Texture2D>();
            detailMapsSnow = new List<Texture2D>();
            detailMapsLightRock = new List<Texture2D>();
            detailMapsDarkRock = new List<Texture2D>();
            detailMapsIce = new List<Texture2D>();
            detailMapsToxic = new List<Texture2D>();
            detailMapsLava = new List<Texture2D>();
            detailMapsRevenant = new List<Texture2D>();

            //Load All the textures and perform any manipulation on the resultant pixel data if necessary.
            string[] diffuseMaps = System.IO.Directory.GetFiles("Content/PlanetMaps/HiResTextures/");
            for (int i = 0; i < diffuseMaps.Length; i++)
            {
                {
                    // Stripping the folder relies on GetFiles returning paths that begin with the
                    // exact string it was given; dropping .png and .xnb leaves the bare asset name
                    // for the content loader. If both a .png and an .xnb of one name exist, that
                    // name is loaded twice and counts double in SelectTexture's random pick.
                    string trueStringToParse = diffuseMaps[i].Replace("Content/PlanetMaps/HiResTextures/", "");
                    trueStringToParse = trueStringToParse.Replace(".png", "");
                    trueStringToParse = trueStringToParse.Replace(".xnb", "");
                    // Only the prefix test uses the lower-cased copy; the original spelling is
                    // kept for loading.
                    string stringToParse = trueStringToParse.ToLowerInvariant();

                    if (stringToParse.StartsWith("grass"))
                        terrainTexturesGrass.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("sand"))
                        terrainTexturesSand.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("dirt"))
                        terrainTexturesDirt.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("snow"))
                        terrainTexturesSnow.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("lightrock"))
                        terrainTexturesLightRock.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("darkrock"))
                        terrainTexturesDarkRock.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("ice"))
                        terrainTexturesIce.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("toxic"))
                        terrainTexturesToxic.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("lava"))
                        terrainTexturesLava.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("revenant"))
                        terrainTexturesRevenant.Add(Shared.Content.Load<Texture2D>(string.Format("PlanetMaps\\HiResTextures\\{0}", trueStringToParse)));
                }
            }
            // Same sorting for detail maps, but each entry comes from
            // PlanetGenerator.ProcessDetailMap given the content path, not from a direct load.
            string[] detailMaps = System.IO.Directory.GetFiles("Content/PlanetMaps/HiResTexturesHeight/");
            for (int i = 0; i < detailMaps.Length; i++)
            {
                {
                    string trueStringToParse = detailMaps[i].Replace("Content/PlanetMaps/HiResTexturesHeight/", "");
                    trueStringToParse = trueStringToParse.Replace(".png", "");
                    trueStringToParse = trueStringToParse.Replace(".xnb", "");
                    string stringToParse = trueStringToParse.ToLowerInvariant();

                    if (stringToParse.StartsWith("grass"))
                        detailMapsGrass.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("sand"))
                        detailMapsSand.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("dirt"))
                        detailMapsDirt.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("snow"))
                        detailMapsSnow.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("lightrock"))
                        detailMapsLightRock.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("darkrock"))
                        detailMapsDarkRock.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("ice"))
                        detailMapsIce.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("toxic"))
                        detailMapsToxic.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("lava"))
                        detailMapsLava.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                    if (stringToParse.StartsWith("revenant"))
                        detailMapsRevenant.Add(PlanetGenerator.ProcessDetailMap(string.Format("PlanetMaps\\HiResTexturesHeight\\{0}", trueStringToParse)));
                }
            }

        }

        /// <summary>
        /// This function creates a new patchwork of environment type using the three texture types
        /// provided.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="detailMap"></param>
        /// <returns></returns>
        public Texture2D SelectTexture(TextureType type, bool detailMap)
        {
            // Gathers every pool allowed for this environment type and slot, then picks one
            // texture by a seeded random index; at most one environment block below matches.
            // Example: an Arid planet asking for the Desert colour slot gets the sand pool
            // followed by the dirt pool. If the planet's type has no block or the chosen pools are
            // empty, colourMaps is empty, Next(0, 0) returns 0 and the indexer throws.
            List<Texture2D> colourMaps = new List<Texture2D>();

            //Determines which biome maps are included, so these can be mixed for some planets.
            if (planet.environmentType == Planet.EnvironmentType.Arid)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsSand);
                        colourMaps.AddRange(detailMapsDirt);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesSand);
                        colourMaps.AddRange(terrainTexturesDirt);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Barren)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsDarkRock);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsSand);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesDarkRock);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesDarkRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Desert)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsSand);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesSand);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            // Gaia and Revenant use one pool for all three slots; since each slot has its own
            // seed, the three slots may still pick different textures from it.
            if (planet.environmentType == Planet.EnvironmentType.Gaia)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsGrass);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsGrass);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesGrass);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesGrass);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Ice)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsDirt);
                        colourMaps.AddRange(detailMapsLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesDirt);
                        colourMaps.AddRange(terrainTexturesLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Molten)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsLava);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsDarkRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsDarkRock);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesLava);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesDarkRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesDarkRock);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Ocean)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsSand);
                        colourMaps.AddRange(detailMapsDirt);
                        colourMaps.AddRange(detailMapsLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesSand);
                        colourMaps.AddRange(terrainTexturesDirt);
                        colourMaps.AddRange(terrainTexturesLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Revenant)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsRevenant);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsRevenant);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsRevenant);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesRevenant);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesRevenant);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesRevenant);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Swamp)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsSand);
                        colourMaps.AddRange(detailMapsDirt);
                        colourMaps.AddRange(detailMapsLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesSand);
                        colourMaps.AddRange(terrainTexturesDirt);
                        colourMaps.AddRange(terrainTexturesLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Terran)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsSand);
                        colourMaps.AddRange(detailMapsDirt);
                        colourMaps.AddRange(detailMapsLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesSand);
                        colourMaps.AddRange(terrainTexturesDirt);
                        colourMaps.AddRange(terrainTexturesLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Toxic)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsToxic);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsDarkRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsDarkRock);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesToxic);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesDarkRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesDarkRock);
                    }
                }
            }
            if (planet.environmentType == Planet.EnvironmentType.Tundra)
            {
                if (detailMap)
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(detailMapsGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(detailMapsDirt);
                        colourMaps.AddRange(detailMapsLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(detailMapsSnow);
                        colourMaps.AddRange(detailMapsIce);
                    }
                }
                else
                {
                    if (type == TextureType.Grass)
                        colourMaps.AddRange(terrainTexturesGrass);
                    if (type == TextureType.Desert)
                    {
                        colourMaps.AddRange(terrainTexturesDirt);
                        colourMaps.AddRange(terrainTexturesLightRock);
                    }
                    if (type == TextureType.Ice)
                    {
                        colourMaps.AddRange(terrainTexturesSnow);
                        colourMaps.AddRange(terrainTexturesIce);
                    }
                }
            }

            //We have the pool of textures we can choose from, so now we simply randomly select one based
            //on the seed of the planet so it remains consistent throughout.

            Random texturePicker = new Random(planet.seed + (int)type);
            // The seed is planet.seed plus the slot number, so repeated calls for one planet and
            // slot return the same index. The colour and detail calls for a slot share that seed
            // and so the same index, which pairs the n-th colour texture with the n-th detail
            // texture when both pools list matching files in the same order.
            return colourMaps[texturePicker.Next(0, colourMaps.Count)];
        }

        /// <summary>
        /// Changes the resolution of the LOD
        /// </summary>
        /// <param name="resolutionLevelIn">The LOD level to use, between 0 and 8</param>
        public void changeResolution(int resolutionLevelIn)
        {
            // An unchanged level returns at once and leaves BlockSize and numberOfVerticesToSkip
            // as they are.
            if (resolutionLevelIn == resolutionLevel)
                return;
            resolutionLevel = resolutionLevelIn;

            // Recomputed from 1 on each call: 2^level for levels below 7, so level 5 gives 32,
            // while levels 7 and 8 keep 1. No buffers are rebuilt here; only generateStructures
            // does that.
            numberOfVerticesToSkip = 1;
            if (resolutionLevel < 7)
            {
                for (int i = 0; i < resolutionLevel; i++)
                {
                    numberOfVerticesToSkip *= 2;
                }
                BlockSize = 513;
            }
            else
            {
                BlockSize = 513;
            }
            // Halving the grid's intervals keeps an odd vertex count: (513 − 1) / 2 + 1 = 257.
            // BlockSize is reset to 513 above on every call, so the halving never compounds.
            if (zoomedoutalltheway)
            {
                BlockSize--;
                BlockSize /= 2;
                BlockSize++;
                numberOfVerticesToSkip *= 2;
            }
            updatedResolution = true;
        }
        /// <summary>
        /// Builds the mesh for the current resolutionLevel and BlockSize and stores it in that
        /// level's slot. The grid is BlockSize × BlockSize vertices at y = 1 plus a skirt ring of
        /// 4·BlockSize − 4 vertices at y = −1 around its edge; with 513 that is 263169 + 2048 =
        /// 265217 vertices. The index list is one serpentine strip over the grid followed by a
        /// strip stitching the skirt to the grid's perimeter.
        /// </summary>
        protected void generateStructures()
        {
            // Only X is compared, so these keep the whole vertex with the largest and the smallest
            // X; both are printed to the console at the end.
            Vector3 greatest = Vector3.Zero;
            Vector3 smallest = Vector3.One;

            vertices = new VertexPosition[BlockSize * BlockSize + 2 * BlockSize + 2 * BlockSize - 4];
            // Step between neighbouring vertices across the unit square; BlockSize 513 gives
            // 1/512.
            float dx = 1.0f / (BlockSize - 1);
            float dy = 1.0f / (BlockSize - 1);
            int a = 0;

            for (int i = 0; i < BlockSize; i++)
            {
                float v = i * dy;
                for (int j = 0; j < BlockSize; j++)
                {
                    float u = j * dx;
                    //FOR THE GRID
                    VertexPosition vertex = new VertexPosition();
                    // Grid vertex at (u, 1, v); row i has v = i·dy, so row BlockSize − 1 lies on v
                    // = 1 and row 0 on v = 0.
                    vertex.Position = new Vector3(u, 1f, v);
                    vertices[a++] = vertex;
                    //FOR THE GRID
                }
            }
            // Skirt ring, walked once around: the v = 1 edge with u rising, the u = 1 edge with v
            // falling and corners left out, the v = 0 edge with u falling, then the u = 0 edge
            // with v rising, again without corners. The border indices below pair these vertices
            // in this same order.
            float vv = 1;
            for (int i = 0; i < BlockSize; i++)
            {
                float uu = i * dx;
                VertexPosition vertex = new VertexPosition();
                vertex.Position = new Vector3(uu, -1, vv);
                vertices[a++] = vertex;
            }
            float uuu = 1;
            for (int i = BlockSize - 2; i > 0; i--)
            {
                float vvv = i * dy;
                VertexPosition vertex = new VertexPosition();
                vertex.Position = new Vector3(uuu, -1, vvv);
                vertices[a++] = vertex;
            }
            float vvvv = 0f;
            for (int i = BlockSize - 1; i >= 0; i--)
            {
                float uuuu = i * dx;
                VertexPosition vertex = new VertexPosition();
                vertex.Position = new Vector3(uuuu, -1, vvvv);
                vertices[a++] = vertex;
            }
            uuu = 0f;
            for (int i = 1; i < BlockSize - 1; i++)
            {
                float vvv = i * dy;
                VertexPosition vertex = new VertexPosition();
                vertex.Position = new Vector3(uuu, -1, vvv);
                vertices[a++] = vertex;
            }
            // Each pass maps x and z to (value + 0.5) / 2, halving the extent about 0.5: [0, 1]
            // becomes [0.25, 0.75], then [0.375, 0.625], then [0.4375, 0.5625], a width of 1/8. Y
            // is left alone, so grid and skirt keep their heights.
            for (int i = 0; i < a; i++)
            {
                vertices[i].Position = new Vector3((vertices[i].Position.X + 0.5f) / 2, vertices[i].Position.Y, (vertices[i].Position.Z + 0.5f) / 2);
                vertices[i].Position = new Vector3((vertices[i].Position.X + 0.5f) / 2, vertices[i].Position.Y, (vertices[i].Position.Z + 0.5f) / 2);
                vertices[i].Position = new Vector3((vertices[i].Position.X + 0.5f) / 2, vertices[i].Position.Y, (vertices[i].Position.Z + 0.5f) / 2);
            }
            // Each pass maps x and z to (value − 0.25) · 2, doubling the extent about the fixed
            // point 0.5, once per level. The final width is 2^level / 8: level 0 keeps 1/8, level
            // 3 gives 1 and level 8 gives 32, so every level has the same vertex count but covers
            // twice the area of the one before.
            for (int hole = 0; hole < resolutionLevel; hole++)
            {
                for (int i = 0; i < a; i++)
                {
                    //Make a hole in the terrain.
                    vertices[i].Position = new Vector3((vertices[i].Position.X - 0.25f) * 2, vertices[i].Position.Y, (vertices[i].Position.Z - 0.25f) * 2);
                }
            }
            // Subtracting 0.5 centres the square on the origin, so level 3 spans −0.5 to 0.5
            // before the scale matrix.
            for (int i = 0; i < a; i++)
            {
                vertices[i].Position.X -= 0.5f;
                vertices[i].Position.Z -= 0.5f;

                if (vertices[i].Position.X > greatest.X)
                    greatest = vertices[i].Position;
                if (vertices[i].Position.X < smallest.X)
                    smallest = vertices[i].Position;
            }

            // Every slot of the array is written above, so its length is the vertex count.
            vertexCount[resolutionLevel] = vertices.Length;
            vb[resolutionLevel] = new VertexBuffer(Shared.Device, VertexPosition.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            vb[resolutionLevel].SetData<VertexPosition>(vertices);

            int singlerow = BlockSize - 1;

            // Grid strip: 2·BlockSize indices per two-row band, for BlockSize − 1 bands; border: 2
            // indices per skirt vertex, 8·(BlockSize − 1). For 513 that is 525312 + 4096 = 529408
            // indices, filling the array exactly.
            indices = new int[2 * BlockSize * (BlockSize - 1) + 4 * 2 * (BlockSize - 1)];
            a = 0;

            int row = 0;
            //Form an unbroken line of triangle strips, where large polygons are degenerate, and 
            //where small triangles will be the predominant shapes visible.
            while (row < BlockSize - 1)
            {
                // Forward band: for each column, the vertex in this row and then the one in the
                // next row. A band ends on the same column the following band starts on, so the
                // triangles at each turn use three vertices of one column and have zero area.
                for (short col = 0; col < BlockSize; col++)
                {
                    indices[a++] = col + row * BlockSize;
                    indices[a++] = col + (row + 1) * BlockSize;
                }
                row++;
                // The reverse band runs from the last column to the first and lists the lower row
                // first. Each pass of the while loop covers two bands; with BlockSize 513 there
                // are 512 bands, an even number, so the grid strip ends after a reverse band at
                // column 0.
                if (row < BlockSize - 1)
                    for (int col = BlockSize - 1; col >= 0; col--)
                    {
                        indices[a++] = col + (row + 1) * BlockSize;
                        indices[a++] = col + row * BlockSize;
                    }
                row++;
            }

            //In our line of vertices that constitute triangle strips, we now tack on a border of
            //contiguous vertices.
            int w = BlockSize * BlockSize;
            // w walks the skirt vertices in creation order, starting at index BlockSize²; each is
            // paired with the grid vertex at the same u and v, first along grid row BlockSize − 1,
            // the v = 1 edge.
            for (int k = 0; k < BlockSize; k++)
            {
                indices[a++] = w++;
                indices[a++] = (BlockSize - 1) * BlockSize + k;
            }
            // u = 1 edge: grid rows BlockSize − 2 down to 1 in the last column, matching the
            // skirt's falling v.
            for (int k = 2; k < BlockSize; k++)
            {
                indices[a++] = w++;
                indices[a++] = (BlockSize - k) * BlockSize + BlockSize - 1;
            }
            // v = 0 edge: grid row 0, from the last column to the first.
            for (int k = 0; k < BlockSize; k++)
            {
                indices[a++] = w++;
                indices[a++] = BlockSize - k - 1;
            }
            //We skip the first and last because we already did those, and that's why we got
            //the count to 4*2*(blocksize-1). See? We've only got one more vertex to provide.
            for (int k = 1; k < BlockSize - 1; k++)
            {
                // u = 0 edge: grid rows 1 to BlockSize − 2 in column 0.
                indices[a++] = w++;
                indices[a++] = k * BlockSize;
            }

            // A strip of N indices draws N − 2 triangles, and DrawIndexedPrimitives takes a
            // primitive count, so 529408 indices give 529406.
            indexCount[resolutionLevel] = indices.Length - 2;
            // 32-bit indices, since 265217 vertices are more than a 16-bit index can address.
            ib[resolutionLevel] = new IndexBuffer(Shared.Device, typeof(int), indices.Length, BufferUsage.WriteOnly);
            ib[resolutionLevel].SetData<int>(indices);
            System.Console.WriteLine("greatest: " + greatest);
            System.Console.WriteLine("smallest: " + smallest);
        }


        /// <summary>
        /// Writes the four fog parameters straight to the effect; CommonDraw's first-draw block
        /// calls it with the planet's fog colour, near 10000 and far 220000, and the values persist
        /// until that block runs again.
        /// </summary>
        public void SetFog(bool isFogOn, Color fogColour, float nearDistance, float farDistance)
        {
            gridEffect.Parameters["fog"].SetValue(isFogOn);
            gridEffect.Parameters["fogColour"].SetValue(fogColour.ToVector3());
            gridEffect.Parameters["fogNear"].SetValue(nearDistance);
            gridEffect.Parameters["fogFar"].SetValue(farDistance);
        }



        public void SetWater(Color waterColour, Color minimumWaterColour, float redAttenuationDistance,
            float greenAttenuationDistance, float blueAttenuationDistance)
        {
            
        }

        /// <summary>
        /// The overloads without matrices use the planet camera's view, projection and position;
        /// everything beyond the technique and scan position is done by CommonDraw.
        /// </summary>
        public void DrawScanOverlay(int frame, float scanPosition)
        {
            gridEffect.CurrentTechnique = gridEffect.Techniques["Scanner"];
            gridEffect.Parameters["scanPosition"].SetValue(scanPosition);
            CommonDraw(frame, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, Shared.cameraPlanet.cameraPosition);                   
        }
        public void DrawWater(int frame)
        {
            gridEffect.CurrentTechnique = gridEffect.Techniques["Water"];
            CommonDraw(frame, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, Shared.cameraPlanet.cameraPosition);
        }

        public void DrawWater(int frame, Matrix view, Matrix proj, Vector3 camPos)
        {
            gridEffect.CurrentTechnique = gridEffect.Techniques["Water"];
            CommonDraw(frame, view, proj, camPos);
        }

        public void DrawJustFog(int frame)
        {
            gridEffect.CurrentTechnique = gridEffect.Techniques["JustFog"];
            CommonDraw(frame, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, Shared.cameraPlanet.cameraPosition);
        }

        public void DrawJustFog(int frame, Matrix view, Matrix proj, Vector3 camPos)
        {
            gridEffect.CurrentTechnique = gridEffect.Techniques["JustFog"];
            CommonDraw(frame, view, proj, camPos);
        }

        public void Draw(int frame, Matrix view, Matrix proj, Vector3 camPos)
        {
            gridEffect.CurrentTechnique = gridEffect.Techniques["Terrain"];
            CommonDraw(frame, view, proj, camPos);
        }

        /// <summary>
        /// Same as the overload above, using the planet camera.
        /// </summary>
        public void Draw(int frame)
        {
            Draw(frame, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, Shared.cameraPlanet.cameraPosition);
        }
        /// <summary>
        /// Picks and binds the level of detail for the camera height, runs the one-time setup while
        /// neverDrawn is true, sets all per-frame shader parameters, then draws the strip once per
        /// pass of the current technique. camPos is a copy, so the changes made to it near the end
        /// do not reach the caller.
        /// </summary>
        public void CommonDraw(int frame, Matrix view, Matrix proj, Vector3 camPos)
        {
            // Thresholds double from 2850: 2850, 5700, 11400, up to 729600. newRes ends as the
            // highest i whose threshold is below camPos.Y; for example Y = 50000 passes 45600 (i =
            // 4) but not 91200, giving level 4.
            int newRes = 0;
            int d = 2850;
            // Read before the loop doubles d, so totalToNext starts at 5700, twice the first
            // threshold.
            float totalToNext = d * 2f;
            for (int i = 0; i < numberOfLODLevels; i++)
            {
                if (camPos.Y > d)
                {
                    newRes = i;
                }
                d *= 2;
            }
            // Levels 0 to 2 are never chosen here: a camera at Y = 1000 still gets level 3.
            newRes = (int)(Math.Max(newRes, 3));

            // In zoomed-out mode only level 8 has buffers, so the level is left as it is.
            if (resolutionLevel != newRes && zoomedoutalltheway == false)
            {
                this.changeResolution(newRes);
            }

            DEFAULT_SCALE = scale;

            resolution = 1;

            skip = resolution * scale;
            textureScale = 64;
            float textureScale2 = 32;
            float totalToNext2 = totalToNext * 2f;
            // Per level, textureScale (64) and textureScale2 (32) halve and totalToNext doubles;
            // level 4 gives 4, 2 and 91200. Half of totalToNext then equals the threshold that
            // selected the level.
            for (int i = 0; i < resolutionLevel; i++)
            {
                textureScale /= 2f;
                textureScale2 /= 2f;

                totalToNext *= 2f;
                totalToNext2 *= 2f;
            }

            float alltexturingon = 1f - ((camPos.Y - 32000) / 20000f);

            // Binds the buffers generateStructures built for this level; changeResolution above
            // only switched the index.
            Shared.Device.SetVertexBuffer(vb[resolutionLevel]);
            Shared.Device.Indices = ib[resolutionLevel];

            updatedResolution = false;

            // Water-speed index: Terran and Ocean 0, Desert 1, Ice 2, any other type 0. It reads
            // the type field, which the first-draw block refreshes only after this mapping has
            // run.
            int envType = 0;
            if (type == Planet.EnvironmentType.Terran) envType = 0;
            if (type == Planet.EnvironmentType.Desert) envType = 1;
            if (type == Planet.EnvironmentType.Ice) envType = 2;
            if (type == Planet.EnvironmentType.Ocean) envType = 0;



            // Fog colour follows the planet's current environment type on every frame, not the
            // type field.
            gridEffect.Parameters["fogColour"].SetValue(fogColours[(int)planet.environmentType].ToVector3());

            gridEffect.Parameters["dayTime"].SetValue(dayTime);

            gridEffect.Parameters["dod"].SetValue(dod);

            //Set the rainbow levels for resource detection mode.
            Vector3 starColour = Vector3.One;

            // (c + 3) / 3 equals c / 3 + 1, so a star colour of (0.9, 0.6, 0.3) gives (1.3, 1.2,
            // 1.1); without a planet or star the value stays (1, 1, 1).
            if (planet != null && planet.parentStar != null)
                starColour = (planet.parentStar.starColour.ToVector3() + Vector3.One + Vector3.One + Vector3.One) / 3;
            gridEffect.Parameters["starColour"].SetValue(starColour);

            //If we are too close or far, set the lighting so it's uniform.
            float StarProx = Shared.StarLightIntensity(planet.distanceFromSun);

            gridEffect.Parameters["proximityToStar"].SetValue(StarProx);

            gridEffect.Parameters["nightglow"].SetValue(nightglow);

            //Do this stuff once on the front end.
            if (neverDrawn)
            {
                // Both images are locked, in this order, while they may be regenerated and are
                // bound; any code taking both locks must use the same order to avoid a deadlock.
                lock (PlanetGenerator.imageHeight)
                {
                    lock (PlanetGenerator.imageEnv)
                    {                
                        // Regenerates the height and environment images only when the planet
                        // screen marks them dirty, then clears that flag.
                        if (PlanetScreen.instance.imagesDirty == true)
                        {
                            PlanetGenerator.CreateHeightMapImage();
                            PlanetGenerator.CreateEnvMapImage();

                            PlanetScreen.instance.imagesDirty = false;
                        }

                        gridEffect.Parameters["heightmap"].SetValue(PlanetGenerator.imageHeight);
                        gridEffect.Parameters["environmentmap"].SetValue(PlanetGenerator.imageEnv);

                        // Three colour maps and three detail maps, one of each per TextureType
                        // slot; matching colour and detail calls share a seed and so an index.
                        gridEffect.Parameters["grassMap"].SetValue(SelectTexture(TextureType.Grass, false));
                        gridEffect.Parameters["sandMap"].SetValue(SelectTexture(TextureType.Desert, false));
                        gridEffect.Parameters["snowMap"].SetValue(SelectTexture(TextureType.Ice, false));

                        gridEffect.Parameters["grassMapNormal"].SetValue(SelectTexture(TextureType.Grass, true));
                        gridEffect.Parameters["sandMapNormal"].SetValue(SelectTexture(TextureType.Desert, true));
                        gridEffect.Parameters["snowMapNormal"].SetValue(SelectTexture(TextureType.Ice, true));
                    }
                }
                // Water colours are a sum of profiles 0 to 2 weighted by terraform fractions. A
                // fully Terran planet (terraformTerran 1, the rest 0) gets max (0.4, 0.5, 0.8),
                // min (0.001, 0.002, 0.006) and distances (18, 12, 9). Ice is weighted three times
                // in max and distance, and Ocean adds profiles 0 and 2 there but only profile 0 in
                // min.
                Vector3 attenmax = (waterAttenuationsMax[1] * planet.terraformTerran) +
                    (waterAttenuationsMax[0] * planet.terraformDesert) +
                    (waterAttenuationsMax[2] * planet.terraformIce * 3) + (waterAttenuationsMax[0] * planet.terraformOcean) +
                    (waterAttenuationsMax[2] * planet.terraformOcean);
                Vector3 attenmin = (waterAttenuationsMin[1] * planet.terraformTerran) +
                    (waterAttenuationsMin[0] * planet.terraformDesert) +
                    (waterAttenuationsMin[2] * planet.terraformIce) + (waterAttenuationsMin[0] * planet.terraformOcean);
                Vector3 attensdistance = (waterAttenuations[1] * planet.terraformTerran) +
                    (waterAttenuations[0] * planet.terraformDesert) +
                    (waterAttenuations[2] * planet.terraformIce * 3) + (waterAttenuations[0] * planet.terraformOcean) +
                    (waterAttenuations[2] * planet.terraformOcean);
                // Revenant planets replace the whole blend with profile 6.
                if(planet.environmentType == Planet.EnvironmentType.Revenant)
                {
                    attenmax = waterAttenuationsMax[6];
                    attenmin = waterAttenuationsMin[6];
                    attensdistance = waterAttenuations[6];
                }

                // From here on, the envType mapping at the top of this method uses the planet's
                // current type.
                type = planet.environmentType;
                gridEffect.Parameters["waterWaveMap"].SetValue(waterWaveMap);
                SetFog(true, fogColours[(int)planet.environmentType], 10000, 220000);
                gridEffect.Parameters["waterColour"].SetValue(attenmax);
                gridEffect.Parameters["minWaterColour"].SetValue(attenmin);
                gridEffect.Parameters["waterColourAttenuationDistances"].SetValue(attensdistance);
                gridEffect.Parameters["displacementWidth"].SetValue(2048f);
                gridEffect.Parameters["displacementHeight"].SetValue(2048f);

                // Parameters set above stay on the effect, so later frames skip this block and
                // keep them.
                neverDrawn = false;
            }

            //Set animated water speed.
            gridEffect.Parameters["time"].SetValue((frame + 12345) * waterSpeeds[envType]);

            // Sent one unit above the planet's own water height.
            gridEffect.Parameters["waterHeight"].SetValue((float)(planet.waterHeight+1));

            gridEffect.Parameters["textureScale"].SetValue(textureScale);
            gridEffect.Parameters["textureScale2"].SetValue(textureScale2);

            // Half of totalToNext equals the selecting threshold d, so this is (Y − d) / d capped
            // at 1: at level 4, Y = 68400 gives (68400 − 45600) / 45600 = 0.5. There is no lower
            // bound, so at the clamped level 3 a camera below 22800 gives a negative value; Y =
            // 11400 gives −0.5.
            float percentToNextLevel = Math.Min((camPos.Y - (totalToNext / 2)) / (totalToNext / 2),1);
            float percentToNextLevel2 = percentToNextLevel;

            float zoomLevel0 = 0;
            float zoomLevel1 = 0;
            float zoomLevel2 = 0;
            float zoomLevel3 = 0;
            float zoomLevel4 = 0;
            float zoomLevel5 = 0;
            float zoomLevel6 = 0;
            float zoomLevel7 = 0;

            // For level L from 1 to 8, zoomLevel(L − 1) fades as 1 − percent and zoomLevelL to
            // zoomLevel7 are set to 1, with lower ones left at 0. At level 4 with percent 0.5:
            // zoomLevel0 to 2 are 0, zoomLevel3 is 0.5, zoomLevel4 to 7 are 1. Level 0 leaves all
            // eight at 0.
            if (resolutionLevel == 1)
            {
                zoomLevel0 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 2)
            {
                zoomLevel1 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 3)
            {
                zoomLevel2 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 4)
            {
                zoomLevel3 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 5)
            {
                zoomLevel4 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 6)
            {
                zoomLevel5 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 7)
            {
                zoomLevel6 = 1 - percentToNextLevel;
            }
            if (resolutionLevel == 8)
            {
                zoomLevel7 = 1 - percentToNextLevel;
            }

            if (resolutionLevel == 1)
            {
                zoomLevel1 = 1;
                zoomLevel2 = 1;
                zoomLevel3 = 1;
                zoomLevel4 = 1;
                zoomLevel5 = 1;
                zoomLevel6 = 1;
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 2)
            {
                zoomLevel2 = 1;
                zoomLevel3 = 1;
                zoomLevel4 = 1;
                zoomLevel5 = 1;
                zoomLevel6 = 1;
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 3)
            {
                zoomLevel3 = 1;
                zoomLevel4 = 1;
                zoomLevel5 = 1;
                zoomLevel6 = 1;
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 4)
            {
                zoomLevel4 = 1;
                zoomLevel5 = 1;
                zoomLevel6 = 1;
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 5)
            {
                zoomLevel5 = 1;
                zoomLevel6 = 1;
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 6)
            {
                zoomLevel6 = 1;
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 7)
            {
                zoomLevel7 = 1;
            }
            if (resolutionLevel == 8)
            {
            }

            gridEffect.Parameters["zoomLevel0"].SetValue(zoomLevel0);
            gridEffect.Parameters["zoomLevel1"].SetValue(zoomLevel1);
            gridEffect.Parameters["zoomLevel2"].SetValue(zoomLevel2);
            gridEffect.Parameters["zoomLevel3"].SetValue(zoomLevel3);
            gridEffect.Parameters["zoomLevel4"].SetValue(zoomLevel4);
            gridEffect.Parameters["zoomLevel5"].SetValue(zoomLevel5);
            gridEffect.Parameters["zoomLevel6"].SetValue(zoomLevel6);
            gridEffect.Parameters["zoomLevel7"].SetValue(zoomLevel7);

            gridEffect.Parameters["percentToNextLevel"].SetValue(percentToNextLevel);
            gridEffect.Parameters["percentToNextLevel2"].SetValue(percentToNextLevel2);

            // Multiplied by 4 once per two levels (integer resolutionLevel / 2): levels 4 and 5
            // give 8, level 8 gives 128.
            float seaTextureScale = 0.5f;
            float seaTextureScale2 = 11400;
            for (int ii = 0; ii < resolutionLevel / 2; ii++)
            {
                seaTextureScale *= 4;
                seaTextureScale2 *= 4;
            }
            gridEffect.Parameters["seaTextureScale"].SetValue(seaTextureScale);

            // Snap step: skip² / resolution × numberOfVerticesToSkip. With scale 10 and resolution
            // 1 that is 100 × 2^level for levels up to 6, so 1600 at level 4, and 100 at levels 7
            // and 8 (200 when zoomed right out).
            int numVerticesToSkipThisFrame = (skip * skip) / resolution;
            numVerticesToSkipThisFrame *= numberOfVerticesToSkip;

            // skip becomes 10 × numberOfVerticesToSkip, so 160 at level 4, before it is sent to
            // the shader.
            skip *= numberOfVerticesToSkip;

            int howFarToSkipVerticesInDirtMap = (1000 * scale) * (scale);

            // X and Z are snapped down to a multiple of the step so the mesh moves only in whole
            // steps: X = 12345 at step 1600 gives 11200. C#'s % keeps the dividend's sign, so
            // negative positions snap toward zero. Height is minus half the camera Y, and the
            // offsets are subtracted after snapping.
            pos = new Vector3(camPos.X - (camPos.X % numVerticesToSkipThisFrame)-xoffset, -camPos.Y / 2, camPos.Z - (camPos.Z % numVerticesToSkipThisFrame)-zoffset);
            // Scale first, then translate, so the centred mesh is scaled about its own origin
            // before being moved.
            world = scaleMatrix * Matrix.CreateTranslation(pos);
            
            worldViewProj = world * view * proj;
            gridEffect.Parameters["worldViewProj"].SetValue(worldViewProj);
            gridEffect.Parameters["world"].SetValue(world);
            gridEffect.Parameters["maxHeight"].SetValue(16f * scale);
            gridEffect.Parameters["camPos"].SetValue(camPos);
            
            dayLightVector.Normalize();

            gridEffect.Parameters["dayLightDir"].SetValue(dayLightVector);
            gridEffect.Parameters["nightLightDir"].SetValue(nightLightVector);

            // Debug override: while cheat mode is on and the 9 key is held, dayLightDir is
            // replaced by a copy whose X is Shared.slowPulse × 10 − 5, renormalised; the field
            // itself is unchanged.
            if (GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyHeld(Keys.D9))
            {
                Vector4 dayLight2 = new Vector4((Shared.slowPulse * 10) - 5, dayLightVector.Y, dayLightVector.Z, dayLightVector.W);
                dayLight2.Normalize();
                gridEffect.Parameters["dayLightDir"].SetValue(dayLight2);
            }


            gridEffect.Parameters["fBiasU"].SetValue(MIN_U);
            gridEffect.Parameters["fBiasV"].SetValue(MIN_V);

            gridEffect.Parameters["fScale"].SetValue(DEFAULT_SCALE);

            gridEffect.Parameters["scale"].SetValue((float)scale);
            gridEffect.Parameters["skip"].SetValue((float)skip);
            gridEffect.Parameters["xoffset"].SetValue(xoffset);
            gridEffect.Parameters["zoffset"].SetValue(zoffset);

            // The shader already received camPos above, so this day-time shift only affects x. The
            // offset is dayTime / 24 of the span, wrapped by %; dayTime 12 adds half the span.
            camPos.X += 9.8304e+6f * (dayTime / 24);
            camPos.X %= 9.8304e+6f;

            // Cell indices truncated toward zero: with dayTime 0, X = 1000000 at step 1600 gives
            // 625.
            x = camPos.X / numVerticesToSkipThisFrame;
            x = (int)x;
            
            z = camPos.Z / numVerticesToSkipThisFrame;
            z = (int)z;
            
            gridEffect.Parameters["x"].SetValue(x);
            gridEffect.Parameters["z"].SetValue(z);

            // Each pass draws the whole strip from vertex 0: vertexCount vertices and indexCount
            // triangles for the bound level.
            foreach (EffectPass pass in gridEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Shared.Device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, 0, 0, vertexCount[resolutionLevel], 0, indexCount[resolutionLevel]);
            }
        }
    }
}
