/*
 * Renders a star-system view into two off-screen render targets: one holds the star (or, for a
 * temporal rift, the rift scene) over black, the other holds orbit rings, planets and asteroid
 * belts over transparency. The constructor loads the shader, the sphere model, the planet textures
 * and the mask. It also builds ten pre-baked gas and dust billboard sets, one per spectral-class
 * index, and creates both targets. SetStar must run before Draw: it picks the camera and, for
 * ordinary stars, fills per-planet tables of 360 world-space orbit points and their projected
 * screen positions. DrawPlanets reads those tables and writes each planet's projected location
 * back onto the planet, and both draw methods leave the device bound to the target they return.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public class SunRenderer
    {
        private float BlurIntensity = 8f;
        private int ScreenWidth;
        private int ScreenHeight;
        /// <summary>
        /// Set only by SetStar. Draw returns null while it is false, so star is non-null for any
        /// Draw that renders.
        /// </summary>
        private bool starset;
        private Model SunModel;
        private RenderTarget2D sunRenderTarget;
        private RenderTarget2D planetRenderTarget;
        /// <summary>
        /// Ten gas and ten dust sets, filled by CreateStarGraphics and indexed by
        /// star.spectralClass in DrawSun, so a spectral class outside 0–9 has no set.
        /// </summary>
        private GalaxyBillboardHandler[] gasses;
        private GalaxyBillboardHandler[] dusts;
        private Effect starEffect;
        Texture2D mask;

        /// <summary>
        /// Both are rewritten at the start of every Draw call.
        /// </summary>
        private Vector3 starLocation;
        private Color starColour;

        /// <summary>
        /// Rotate advances these angles, which wrap back to zero after passing pi.
        /// </summary>
        private Vector3 vecRotationAxis;
        private Vector3 vecLayer1Axis;
        private Vector3 vecLayer2Axis;
        private float fRotationAngle;
        private float fLayer1Angle;
        private float fLayer2Angle;
        private Texture2D[] planetTextures;
        private Model planetModel;
        private Star star;
        /// <summary>
        /// Pixel-space projection with the origin at the top-left and y pointing down. Draw swaps
        /// it in so the mask sprite is placed in screen pixels.
        /// </summary>
        private Matrix FLATprojection;

        /// <summary>
        /// Indexed [planet][degree]: orbits holds 360 world-space points per planet and orbitLines
        /// holds the same points projected to screen pixels. Both are built together in SetStar.
        /// </summary>
        private Vector2[][] orbitLines;
        private Vector3[][] orbits;

        private BasicEffect basicEffect;

        /// <summary>
        /// Public and replaced by SetStar for ordinary stars. The orbit projections and the planet
        /// draws all use these current values.
        /// </summary>
        public Microsoft.Xna.Framework.Matrix viewMatrix;
        public Microsoft.Xna.Framework.Matrix projection;
        private short[] orbitindices;

        private float size;

        private Texture2D background;

        private Vector2 offset;

        /// <summary>
        /// One camera serves every view here: the rift scene, the nebula backdrop and the orbit
        /// projection. Each user repositions it before drawing.
        /// </summary>
        private Camera riftCamera;

        public SunRenderer(int width, int height)
        {
            ScreenWidth = width;
            ScreenHeight = height;

            // Must be loaded before CreateStarGraphics runs, because that method sets the
            // perlinTexture parameter on this effect.
            starEffect = Shared.Content.Load<Effect>("Shaders\\optimisedfleetbillboard");

            riftCamera = new Camera();
            riftCamera.Viewport = new Viewport();
            riftCamera.Viewport.X = 0;
            riftCamera.Viewport.Y = 0;
            riftCamera.Viewport.Width = width;
            riftCamera.Viewport.Height = height;
            riftCamera.Viewport.MinDepth = 0.001f;
            riftCamera.Viewport.MaxDepth = 1000f;
            // Update(false) produces the initial view matrix, which is copied so viewMatrix is
            // valid before any SetStar call.
            riftCamera.Update(false);
            viewMatrix = riftCamera.viewMatrix;

            offset = new Vector2(0, 0);

            // Orthographic volume sized to the screen in world units. SetStar swaps in the
            // camera's projection for ordinary stars, and DrawSun draws with whichever value is
            // current.
            projection = Matrix.CreateOrthographic(ScreenWidth, ScreenHeight, 0.00001f, 1000000);
            // Maps (0,0) to the top-left and (ScreenWidth, ScreenHeight) to the bottom-right. A
            // 1920x1080 screen therefore puts pixel (1920,1080) at the bottom-right corner of clip
            // space.
            FLATprojection = Matrix.CreateOrthographicOffCenter(0, ScreenWidth, ScreenHeight, 0, 0, 1);

            basicEffect = new BasicEffect(Shared.Device);
            basicEffect.VertexColorEnabled = false;
            basicEffect.World = Matrix.Identity;
            basicEffect.Projection = projection;

            CreateStarGraphics();

            vecRotationAxis = Vector3.Normalize(new Vector3(1, 2, 1));
            fRotationAngle = 0.0f;

            vecLayer1Axis = Vector3.Normalize(new Vector3(3, 1, 1));
            fLayer1Angle = 0.0f;

            vecLayer2Axis = Vector3.Normalize(new Vector3(1, 5, 2));
            fLayer2Angle = 0.0f;

            SunModel = Shared.Content.Load<Model>("Models\\Planets\\sphere");

            planetModel = Shared.Content.Load<Model>("Models\\Planets\\sphere");

            // DrawPlanet picks a texture as planetTextures[(int)environmentType], so each slot's
            // position must match that enum's integer values. Slot 3 is also reused for every
            // atmosphere shell.
            planetTextures = new Texture2D[13];
            planetTextures[0] = Shared.Content.Load<Texture2D>("Models\\Planets\\Gaia\\1");
            planetTextures[1] = Shared.Content.Load<Texture2D>("Models\\Planets\\Terran\\1");
            planetTextures[2] = Shared.Content.Load<Texture2D>("Models\\Planets\\Ocean\\1");
            planetTextures[3] = Shared.Content.Load<Texture2D>("Models\\Planets\\Ice\\1");
            planetTextures[4] = Shared.Content.Load<Texture2D>("Models\\Planets\\Desert\\1");
            planetTextures[5] = Shared.Content.Load<Texture2D>("Models\\Planets\\Swamp\\1");
            planetTextures[6] = Shared.Content.Load<Texture2D>("Models\\Planets\\Arid\\1");
            planetTextures[7] = Shared.Content.Load<Texture2D>("Models\\Planets\\Tundra\\1");
            planetTextures[8] = Shared.Content.Load<Texture2D>("Models\\Planets\\Barren\\1");
            planetTextures[9] = Shared.Content.Load<Texture2D>("Models\\Planets\\Molten\\1");
            planetTextures[10] = Shared.Content.Load<Texture2D>("Models\\Planets\\Toxic\\1");
            planetTextures[11] = Shared.Content.Load<Texture2D>("Models\\Planets\\Gas\\1");
            planetTextures[12] = Shared.Content.Load<Texture2D>("Models\\Planets\\Tech\\1");
            
            // The path is built from the UI theme name. This texture is drawn into the stencil
            // before the nebula passes in Draw.
            mask = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Windows\\SystemMask.png");

            CreateRenderTargets();
        }

        /// <summary>
        /// Builds ten gas/dust billboard pairs, tinting pair n with the colour that a Star
        /// constructed with n as its first argument reports. Calling it again, as DrawSun does on a
        /// key press, replaces every pair.
        /// </summary>
        private void CreateStarGraphics()
        {
            starEffect.Parameters["perlinTexture"].SetValue(Shared.Content.Load<Texture2D>("Textures\\noise"));

            Texture2D gas = Shared.Content.Load<Texture2D>("Nebulae\\gas3");
            Texture2D dust = Shared.Content.Load<Texture2D>("Nebulae\\gas4");

            gasses = new GalaxyBillboardHandler[10];
            dusts = new GalaxyBillboardHandler[10];
            for (int n = 0; n < gasses.Length; n++)
            {
                Star tempStar = new Star(n, 0, 0, 0, 150, 0);
                Vector3 col = tempStar.starColour.ToVector3();
                // Brightens and softens the tint, e.g. pure red (1,0,0) becomes (1.2,0.5,0.5). The
                // same formula tints the sun and planet lighting elsewhere in this class.
                col = (col * 0.7f) + new Vector3(0.5f);
                GalaxyBillboardHandler local_gas = new GalaxyBillboardHandler(ref gas, 0.5f, Shared.random, 40000);
                GalaxyBillboardHandler local_dust = new GalaxyBillboardHandler(ref dust, 0.1f, Shared.random, 40000);
                // Each handler is constructed and then Reset with the same texture and value
                // before any nebula is added to it.
                local_gas.Reset(ref gas, 0.5f, Shared.random);
                local_gas.subtractive = false;
                local_dust.Reset(ref dust, 0.1f, Shared.random);
                local_dust.subtractive = true;
                // Sets 8 and 9 get a single strong gas layer at 45 times the tint. Every other set
                // gets two gas layers (10 and 15 times) plus a dust layer, and sets 0 and 7 add a
                // further 45-times gas layer below.
                if (n == 8)
                {
                    NebulaGraphics.AddNebula(local_gas, Shared.random, 100, 100, 50, 0, 0, 0, 1, col * 45, 1337, 1f);
                }
                else if (n == 9)
                {
                    NebulaGraphics.AddNebula(local_gas, Shared.random, 100, 200, 100, 0, 0, 0, 1, col * 45, 1337, 1f);
                }
                else
                {
                    NebulaGraphics.AddNebula(local_gas, Shared.random, 100, 160, 100, 0, 0, 0, 1, col * 10, 1337, 1f);
                    NebulaGraphics.AddNebula(local_gas, Shared.random, 100, 160, 100, 0, 0, 0, 1, col * 15, 1337, 1f);
                    NebulaGraphics.AddNebula(local_dust, Shared.random, 100, 200, 200, 0, 0, 0, 1, col * 15, 1337, 1f);
                }
                if (n == 7 || n == 0)
                {
                    NebulaGraphics.AddNebula(local_gas, Shared.random, 100, 200, 100, 0, 0, 0, 1, col * 45, 1337, 1f);
                }

                // Build runs only after every AddNebula call for this pair, so that all added
                // clouds are included in the built set.
                local_gas.Build(false, true);
                local_dust.Build(false, true);
                local_dust.subtractive = true;

                gasses[n] = local_gas;
                dusts[n] = local_dust;
            }
        }
        /// <summary>
        /// Stores the star and prepares the camera. For an ordinary star it also rebuilds the orbit
        /// tables, one row per entry in planets, including planets that do not exist.
        /// </summary>
        public void SetStar(Star generator)
        {
            star = generator;
            // The rift branch only moves the camera. orbits and orbitLines keep whatever an
            // earlier SetStar left, or stay null.
            if (star.temporalRift)
            {
                riftCamera.cameraPosition = star.StarPosition + new Vector3(0, 0, 0);
                riftCamera.leftrightRot = 0;
                riftCamera.updownRot = 0;
                riftCamera.zRot = 0;
                riftCamera.Update(false);
            }
            else
            {
                // Fixed viewpoint looking at the origin, which is where DrawSun centres the star.
                riftCamera.cameraPosition = new Vector3(20f, 84, 0);
                riftCamera.viewMatrix = Matrix.CreateLookAt(riftCamera.cameraPosition, Vector3.Zero, Vector3.Up);
                viewMatrix = riftCamera.viewMatrix;
                // From here on the orthographic projection set in the constructor is replaced by
                // the camera's own projection.
                projection = riftCamera.projection;

                // One point per degree, so the animOffset values in the range 0–359 computed by
                // the planet draws index directly into these rows.
                int numPoints = 360;

                orbitLines = new Vector2[generator.planets.Count][];
                orbits = new Vector3[generator.planets.Count][];
                for (int a = 0; a < generator.planets.Count; a++)
                {
                    orbitLines[a] = new Vector2[numPoints];
                    orbits[a] = new Vector3[numPoints];

                    // Rows for planets that do not exist stay filled with zero vectors.
                    if (generator.planets[a].exists)
                    {

                        for (int n = 0; n < numPoints; n++)
                        {

                            // 0.017453292519943295 is pi/180, which turns degree n into radians.
                            // The orbit offsets are divided by 1000 before being added to the unit
                            // circle.
                            double x = (Math.Cos(n * 0.017453292519943295) + (generator.planets[a].orbitOffsetX / 1000f));
                            // The ring rises and falls with cos(n): a tilt of 30 gives y = 0.5 at
                            // n = 0 and y = -0.5 at n = 180.
                            double y = Math.Cos(n * 0.017453292519943295) * generator.planets[a].orbitAxialTilt / 60.0;
                            double z = (Math.Sin(n * 0.017453292519943295) + (generator.planets[a].orbitOffsetY / 1000f));

                            float scale = (float)0.9;

                            float elipseScaling = 1;

                            // Radius is distanceFromSun/6 + 10, with x squashed to half. Distance
                            // 60 gives radius 20, so x spans ±10 and z ±20, and the final ×0.9×1.4
                            // = 1.26 makes that ±12.6 and ±25.2.
                            Vector3 v3 = new Vector3((float)x * (generator.planets[a].distanceFromSun / 6.0f + 10) * 0.5f * elipseScaling, (float)y, (float)z * (generator.planets[a].distanceFromSun / 6.0f + 10)) * scale * 1.4f;

                            orbits[a][n] = v3;
                            
                            // Projecting once here lets DrawOrbits draw in pixel space every
                            // frame. The cached points match only the camera, viewport and
                            // projection in effect at this moment.
                            Vector3 screenPos = riftCamera.Viewport.Project(v3, projection, viewMatrix, Matrix.Identity);
                            orbitLines[a][n] = new Vector2(screenPos.X, screenPos.Y);
                        }
                    }
                }
            }
            starset = true;
        }

        /// <summary>
        /// Copies the given texture into the sun target at the origin over black and returns the
        /// target. The device is left rendering to that target.
        /// </summary>
        public Texture2D ImprintSunFrame(Texture2D newSunFrame)
        {
            Shared.Device.SetRenderTarget(sunRenderTarget);
            Shared.Device.Clear(Color.Black);

            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            SpriteBatchXNA.Draw(newSunFrame, Vector2.Zero, Color.White);
            SpriteBatchXNA.End();

            return sunRenderTarget;
        }
        /// <summary>
        /// Same as ImprintSunFrame, but for the planet target, cleared to transparent.
        /// </summary>
        public Texture2D ImprintPlanetFrame(Texture2D newPlanetFrame)
        {
            Shared.Device.SetRenderTarget(planetRenderTarget);
            Shared.Device.Clear(Color.Transparent);

            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            SpriteBatchXNA.Draw(newPlanetFrame, Vector2.Zero, Color.White);
            SpriteBatchXNA.End();

            return planetRenderTarget;
        }

        /// <summary>
        /// Both targets are screen-sized with mipmaps and use the back buffer's colour, depth and
        /// multisample settings. PreserveContents keeps their pixels when another target is bound
        /// in between.
        /// </summary>
        public void CreateRenderTargets()
        {
            float screenAspectRatio = (float)ScreenWidth / (float)ScreenHeight;
            sunRenderTarget = new RenderTarget2D(Shared.Device, ScreenWidth, ScreenHeight, true, Shared.Device.PresentationParameters.BackBufferFormat, Shared.Device.PresentationParameters.DepthStencilFormat, Shared.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            planetRenderTarget = new RenderTarget2D(Shared.Device, ScreenWidth, ScreenHeight, true, Shared.Device.PresentationParameters.BackBufferFormat, Shared.Device.PresentationParameters.DepthStencilFormat, Shared.Device.PresentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
        }

        public Texture2D Draw(float mapTransition, int planetOver)
        {
            // Returns null until SetStar has run.
            if (!starset) return null;

            // Advances the three rotation angles once for each Draw call.
            Rotate();

            // For example, a star.size of 100 gives 5. DrawSun declares its own local size, so
            // this field does not change the sun passes.
            size = (star.size) * 0.03f + 2f;
            starColour = new Color(star.starColour.ToVector3());
            if (star.temporalRift)
            {
                starColour = Color.White;
            }

            starLocation = Vector3.Zero;

            Shared.Device.SetRenderTarget(sunRenderTarget);
            // Clears colour and then depth separately, so the rift and nebula passes start from an
            // empty depth buffer.
            Shared.Device.Clear(Color.Black);
            Shared.Device.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
            if (star.temporalRift)
            {
                // Any exception raised while finding or drawing the rift is caught and discarded,
                // and the target is still returned.
                try
                {
                    TemporalRift rift = null;
                    // Linear search over all rifts by reference equality with star. If several
                    // match, the last one wins.
                    for (int r=0; r<Level.galaxy.rifts.Count; r++)
                    {
                        if (Level.galaxy.rifts[r].star == star)
                        {
                            rift = Level.galaxy.rifts[r];
                        }
                    }
                    if (rift != null)
                    {                        

                        Shared.Device.Clear(Color.Black);
                        GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

                        // Looks at the star from an offset of (5,10,5) from its position.
                        riftCamera.cameraPosition = star.StarPosition + new Vector3(5, 10, 5);
                        riftCamera.viewMatrix = Matrix.CreateLookAt(riftCamera.cameraPosition, star.StarPosition, Vector3.Up);

                        rift.Draw(GalaxyScreen.instance.starEffect, riftCamera, Galaxy.nebulas.billboard);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // alphaTestEffect is shared by the sprite batch, so its projection is saved and
                // restored around the mask draw.
                Matrix oldproj = SpriteBatchXNA.alphaTestEffect.Projection;
                SpriteBatchXNA.alphaTestEffect.Projection = FLATprojection;
                // The mask is drawn with the StencilMaskDraw state before the gas and dust passes,
                // which switch to StencilState.Use.
                SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
                SpriteBatchXNA.Draw(mask, new Rectangle(0, 0, mask.Width, mask.Height), Color.White);
                SpriteBatchXNA.End();
                SpriteBatchXNA.alphaTestEffect.Projection = oldproj;
                // The nebula backdrop is drawn only when nebulaNumber is zero or more. The camera
                // sits 20×uiScale above the star.
                if (star.nebulaNumber >= 0)
                {
                    riftCamera.cameraPosition = star.StarPosition + new Vector3(1, 20 * Shared.uiScale, 1);
                    riftCamera.viewMatrix = Matrix.CreateLookAt(riftCamera.cameraPosition, star.StarPosition, Vector3.Up);

                    GraphicsStates.SetState(GraphicsStates.State.StencilUseAdditive);
                    GraphicsStates.SetStencilMode(GraphicsStates.StencilState.Use);
                    GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

                    Galaxy.nebulas.Draw(GalaxyScreen.instance.starEffect, false, riftCamera.cameraPosition, riftCamera.viewMatrix, riftCamera.projection, 1f, 0.1f, true);

                    // Dust goes after the gas with the subtractive state, so it darkens what the
                    // additive gas pass wrote.
                    GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
                    GraphicsStates.SetStencilMode(GraphicsStates.StencilState.Use);
                    GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

                    Galaxy.dust.Draw(GalaxyScreen.instance.starEffect, false, riftCamera.cameraPosition, riftCamera.viewMatrix, riftCamera.projection, 1f, 0.2f, true);
                }
                // The sun itself is drawn only for ordinary stars, after the backdrop, so it is
                // added on top.
                DrawSun();
            }

            return sunRenderTarget;
        }
        /// <summary>
        /// Clears to transparent so the result can be layered over the sun target. Orbit rings are
        /// drawn first so the bodies cover them, and cloaked or nonexistent planets are skipped.
        /// planetOver is compared with each index to flag the hovered body.
        /// </summary>
        public Texture2D DrawPlanets(float mapTransition, int planetOver)
        {
            Shared.Device.SetRenderTarget(planetRenderTarget);
            Shared.Device.Clear(Color.Transparent);

            DrawOrbits(star, mapTransition);

            for (int i = 0; i < star.planets.Count; i++)
            {
                if (star.planets[i].exists && !star.planets[i].cloaked)
                {
                    if (star.planets[i].environmentType == Planet.EnvironmentType.AsteroidField)
                    {
                        DrawAsteroidField(star, i, planetOver == i, star.planets[i].owner);
                    }
                    else
                    {
                        DrawPlanet(star, i, planetOver == i, star.planets[i].owner);
                    }
                }
            }
            return planetRenderTarget;
        }

        /// <summary>
        /// Draws sizeClass×20 rock models spread around the planet's orbit point. A random source
        /// seeded from the planet gives the same models and jitter on every frame.
        /// </summary>
        private void DrawAsteroidField(Star star, int i, bool mousedOver, int owner)
        {
            GraphicsStates.SetState(GraphicsStates.State.Asteroids);

            Planet planet = star.planets[i];
            // Chunk data is generated on first draw if it is missing.
            if (planet.asteroidChunks == null)
                planet.GeneratePlanet(null, null);
            // Orbit slot in degrees. With orbitSpeed 2, turn 10 and orbitOffset 1 this gives
            // 2×(10+12345+4321) = 33352, and 33352 % 360 = 232. DrawPlanet uses the same formula.
            int animOffset = ((int)(star.planets[i].orbitSpeed * (Level.turn + 12345 +  (star.planets[i].orbitOffset * 4321)))) % 360;

            // A GetPlanetSize of 10 gives (4+4)×0.07+0.4 = 0.96, before uiScale and the 1.33 hover
            // boost are applied.
            float planetScale = (float)(4f + (star.planets[i].GetPlanetSize() * 0.4f)) * 0.07f + 0.4f;
            planetScale *= Shared.uiScale;
            float extralight = 0.1f;

            if (mousedOver)
            {
                extralight = 0.3f;
                planetScale *= 1.33f;
            }

            // A body whose original type was not an asteroid field draws from the molten model
            // list instead of rocks.
            bool molten = planet.environmentTypeOriginal != Planet.EnvironmentType.AsteroidField;

            Vector3 orbitGetPos = orbits[i][animOffset];
            Vector3 locationp2 = riftCamera.Viewport.Project(orbitGetPos, projection, viewMatrix, Matrix.Identity);
            Vector3 locationp2Plus = riftCamera.Viewport.Project(orbitGetPos + new Vector3(10, 0, 0), projection, viewMatrix, Matrix.Identity); // comparing for sorting
            // Z is replaced by the on-screen length of a 10-unit world step at this point, then
            // the vector is stored on the planet.
            locationp2.Z = Vector3.Distance(locationp2, locationp2Plus);
            star.planets[i].locTransformed = locationp2;
            Vector3 light = Vector3.Zero;

            Random rand = new Random(planet.seed);

            // i+1 capped at 4: index 0 gives 1, index 5 gives 4. It widens both the belt spread
            // divisor and the jitter.
            float spaceMultiplier = 1 * (i + 1);
            if (spaceMultiplier > 4)
                spaceMultiplier = 4;

            // With sizeClass 3 this loop draws 60 rocks. Rocks 0–14 get full jitter, 15–29 half,
            // and the rest full again because of the default.
            for (int a = 0; a < planet.sizeClass * 20; a++)
            {
                string modelType = AsteroidModel.rockSmall[rand.Next(0, AsteroidModel.rockSmall.Count)];
                if (molten)
                    modelType = AsteroidModel.moltenSmall[rand.Next(0, AsteroidModel.moltenSmall.Count)];
                float thissize = 1f * spaceMultiplier;
                if (a < planet.sizeClass * 5)
                    thissize = 1f * spaceMultiplier;
                else if (a < planet.sizeClass * 10)
                    thissize = 0.5f * spaceMultiplier;

                // The offset grows as a^1.7/(5×spaceMultiplier) and alternates sign, spreading
                // rocks ahead of and behind the centre. For a = 10 and multiplier 1, 50.1/5
                // truncates to 10, and because a is even it becomes -10.
                int belt = (int)(Math.Pow(a, 1.7f) / (5 * spaceMultiplier));
                if (a % 2 == 0)
                    belt = -belt;

                // Adding 36000 keeps the sum non-negative before % 360 when belt is negative, e.g.
                // (232+36000-10) % 360 = 222.
                int thisAnimOffset = (animOffset + 36000 + belt) % 360;

                Vector3 orbitGetPos2 = orbits[i][thisAnimOffset];

                // Shrinks 1% per rock from 0.3, bottoming out at 0.15 after roughly 69 rocks.
                float asteroidScale = (float)Math.Max(0.15f, 0.3f * Math.Pow(0.99f, a));

                AsteroidModel model = AsteroidModel.pool[modelType];
                // Jitter is within ±0.5 on x and z and a tenth of that on y, scaled by thissize.
                Vector3 worldPos = orbitGetPos2 + new Vector3((float)rand.NextDouble() - 0.5f, ((float)rand.NextDouble() - 0.5f) * 0.1f, (float)rand.NextDouble() - 0.5f)*thissize;
                Vector3 rot = new Vector3(0, 0, 0);
                Matrix mat = Matrix.CreateScale(planetScale * asteroidScale) * Matrix.CreateRotationX(MathHelper.ToRadians(rot.X % 360f)) * Matrix.CreateRotationY(MathHelper.ToRadians(rot.Y % 360f)) *
                       Matrix.CreateRotationZ(MathHelper.ToRadians(rot.Z % 360f)) * Matrix.CreateTranslation(worldPos);

                // Points from the rock toward the origin, where the star is drawn.
                light = -new Vector3(worldPos.X, worldPos.Y, worldPos.Z);
                light.Normalize();

                model.Draw(viewMatrix, projection, mat, Microsoft.Xna.Framework.Vector3.Zero, 1f, light);
            }
        }
        /// <summary>
        /// Draws three passes of the sphere at the planet's orbit point: a tinted atmosphere shell,
        /// a slightly smaller shell, then the textured surface with depth on. It also records the
        /// projected screen position on the planet.
        /// </summary>
        private void DrawPlanet(Star star, int i, bool mousedOver, int owner)
        {
            int animOffset = ((int)(star.planets[i].orbitSpeed * (Level.turn + 12345 + (star.planets[i].orbitOffset * 4321)))) % 360;

            float planetScale = (float)(4f + (star.planets[i].GetPlanetSize() * 0.4f)) * 0.07f + 0.4f;
            planetScale *= Shared.uiScale;
            float extralight = 0.1f;

            if (mousedOver)
            {
                extralight = 0.3f;
                planetScale *= 1.33f;
            }

            Vector3 orbitGetPos = orbits[i][animOffset];
            // Spin about Y advances by orbitSpeed degrees per step of animTime×0.04, truncated to
            // whole steps. The fixed 80° Z tilt is applied after the spin.
            Matrix modelTransforms = Matrix.CreateScale(planetScale) * Matrix.CreateRotationX(MathHelper.ToRadians(0f)) * Matrix.CreateRotationY(MathHelper.ToRadians(star.planets[i].orbitSpeed * (int)(Shared.animTime * 0.04f))) * Matrix.CreateRotationZ(MathHelper.ToRadians(80f)) * Matrix.CreateTranslation(orbitGetPos);

            Vector3 locationp2 = riftCamera.Viewport.Project(orbitGetPos, projection, viewMatrix, Matrix.Identity);
            Vector3 locationp2Plus = riftCamera.Viewport.Project(orbitGetPos + new Vector3(10, 0, 0), projection, viewMatrix, Matrix.Identity); // comparing for sorting
            locationp2.Z = Vector3.Distance(locationp2, locationp2Plus);
            star.planets[i].locTransformed = locationp2;
            Microsoft.Xna.Framework.Matrix[] transforms = new Matrix[planetModel.Bones.Count];
            planetModel.CopyAbsoluteBoneTransformsTo(transforms);

            float atmoAlpha = 0.75f;
            // Owned planets pulse the atmosphere: a pulse of 0.5 gives alpha 0.75, the same value
            // unowned planets always get.
            if (owner > -1)
            {
                atmoAlpha = 0.5f + 0.5f * Shared.pulse;
            }

            // Owner's race colour or an environment tint. It becomes the only light on the
            // atmosphere shell, since every directional light is zeroed below.
            Vector3 col = GetPlanetColour(star, i) ;

            // Mesh #2 AtmosphereDraw
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            // Shell scale is 1.25×planetScale + 0.1, e.g. 0.96 gives 1.3.
            Matrix atmoTransforms = Matrix.CreateScale(planetScale * 1.25f + 0.1f) * Matrix.CreateTranslation(orbitGetPos);
            foreach (ModelMesh mesh in planetModel.Meshes)
            {
                
                // EnableDefaultLighting is called first and then every directional colour is
                // zeroed, so the shell shows only the ambient tint and texture slot 3.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.Alpha = atmoAlpha;
                    effect.EnableDefaultLighting();
                    effect.TextureEnabled = true;
                    effect.DirectionalLight0.Direction = orbitGetPos*0.02f;
                    effect.DirectionalLight1.Direction = orbitGetPos * 0.01f;
                    effect.DirectionalLight2.Direction = -orbitGetPos * 0.01f;

                    effect.DirectionalLight0.DiffuseColor = Vector3.Zero;
                    effect.DirectionalLight1.DiffuseColor = Vector3.Zero;
                    effect.DirectionalLight2.DiffuseColor = Vector3.Zero;

                    effect.DirectionalLight0.SpecularColor = Vector3.Zero;
                    effect.DirectionalLight1.SpecularColor = Vector3.Zero;
                    effect.DirectionalLight2.SpecularColor = Vector3.Zero;

                    effect.AmbientLightColor = col;

                    effect.View = viewMatrix;
                    effect.Projection = projection;
                    effect.World = transforms[mesh.ParentBone.Index] * atmoTransforms;
                    effect.Texture = planetTextures[3];
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }

            // Mesh #3 DarkDraw
            Matrix shadowTransforms = Matrix.CreateScale(planetScale *1.1f + 0.1f) * Matrix.CreateTranslation(orbitGetPos);
            foreach (ModelMesh mesh in planetModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.AmbientLightColor = Vector3.Zero;
                    effect.World = transforms[mesh.ParentBone.Index] * shadowTransforms;
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }

            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            // Depth test and write are turned back on for the solid surface.
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);


            foreach (ModelMesh mesh in planetModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.Alpha = 1f;
                    effect.EnableDefaultLighting();
                    effect.TextureEnabled = true;
                    effect.DirectionalLight0.Direction = orbitGetPos * 0.02f;
                    effect.DirectionalLight1.Direction = orbitGetPos * 0.01f;
                    effect.DirectionalLight2.Direction = -orbitGetPos * 0.01f;

                    Vector3 starcolour = star.starColour.ToVector3();
                    starcolour = (starcolour * 0.7f) + new Vector3(0.5f);
                    // Inner planets get stronger diffuse light: index 0 is ×6 and index 5 is ×1.
                    effect.DirectionalLight0.DiffuseColor = starcolour * (6-i);
                    effect.DirectionalLight1.DiffuseColor = starcolour * (6 - i);
                    effect.DirectionalLight2.DiffuseColor = starcolour * 0.25f;

                    Vector3 specular = new Vector3(0.1f) * starcolour;
                    effect.DirectionalLight0.SpecularColor = specular;
                    effect.DirectionalLight1.SpecularColor = specular;
                    effect.DirectionalLight2.SpecularColor = specular;

                    effect.AmbientLightColor = new Vector3(extralight, extralight, extralight);
                    effect.SpecularPower = 2;
                    effect.View = viewMatrix;
                    effect.Projection = projection;
                    effect.World = transforms[mesh.ParentBone.Index] * modelTransforms;
                    // Chooses the surface texture by the environment type's integer value. The
                    // table's order is set in the constructor.
                    effect.Texture = planetTextures[(int)star.planets[i].environmentType];
                    effect.CurrentTechnique.Passes[0].Apply();
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// An owned planet returns its race colour from Level.races[owner]. Otherwise it looks up
        /// an 0–255 RGB tint by environment type and divides by 255, so Desert (192,163,64) becomes
        /// about (0.75,0.64,0.25).
        /// </summary>
        public static Vector3 GetPlanetColour(Star star, int i)
        {
            Vector3 col = new Vector3(0.5f, 0.5f, 0.5f);
            if (star.planets[i].owner > -1)
            {
                col = Level.races[star.planets[i].owner].colour.ToVector3();
            }
            else
            {
                if (star.planets[i].environmentType == Planet.EnvironmentType.Barren)
                    col = new Vector3(112, 112, 112);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Desert)
                    col = new Vector3(192, 163, 64);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Gaia)
                    col = new Vector3(129, 181, 135);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Molten)
                    col = new Vector3(161, 75, 75);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Ocean)
                    col = new Vector3(95, 115, 161);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Swamp)
                    col = new Vector3(151, 161, 95);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Arid)
                    col = new Vector3(157, 162, 80);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Tundra)
                    col = new Vector3(149, 173, 175);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Terran)
                    col = new Vector3(123, 161, 95);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Toxic)
                    col = new Vector3(150, 75, 150);
                if (star.planets[i].environmentType == Planet.EnvironmentType.Ice)
                    col = new Vector3(175, 185, 195);
                col = new Vector3(col.X / 255f, col.Y / 255f, col.Z / 255f);
            }
            return col;
        }

        private void DrawOrbits(Star star, float mapTransition)
        {
            // Nothing is drawn before an ordinary star has filled the tables, or while
            // mapTransition is below 1.
            if (orbitLines == null)
                return;

            if (mapTransition < 1)
                return;
            
            SpriteBatchXNA.Begin(GraphicsStates.State.TestState, SpriteSortMode.Immediate);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            for (int i = 0; i < star.planets.Count; i++)
            {
                if (star.planets[i].exists && !star.planets[i].cloaked)
                {
                    // Colours default to grey, asteroid fields are dimmer, and an owner's race
                    // colour at half strength overrides both because the owner check comes last.
                    Color col = new Color(0.5f, 0.5f, 0.5f, 0.25f);
                    Color pulseCol = new Color(0.5f, 0.5f, 0.5f, 0.5f);

                    if (star.planets[i].environmentType == Planet.EnvironmentType.AsteroidField)
                    {
                        col = new Color(0.25f, 0.25f, 0.25f, 0.25f);
                        pulseCol = new Color(0.25f, 0.25f, 0.25f, 0.25f);
                    }
                    if (star.planets[i].owner >= 0)
                    {
                        col = new Color(Level.races[star.planets[i].owner].colour.ToVector4() * new Vector4(0.5f, 0.5f, 0.5f, 0.5f));
                        pulseCol = new Color(Level.races[star.planets[i].owner].colour.ToVector4() * new Vector4(0.5f, 0.5f, 0.5f, 0.75f));
                    }

                    // Each segment joins point n to n+2, two degrees apart, and wraps with modulo
                    // so the ring closes. Every segment is drawn as a 4-pixel base line with a
                    // 2-pixel line in the pulse colour on top.
                    for (int n = 0; n < orbitLines[i].Length + 2; n++)
                    {
                        SpriteBatchXNA.DrawLine(orbitLines[i][n % (orbitLines[i].Length)], orbitLines[i][(n + 2) % (orbitLines[i].Length)], col, 4f);
                        SpriteBatchXNA.DrawLine(orbitLines[i][n % (orbitLines[i].Length)], orbitLines[i][(n + 2) % (orbitLines[i].Length)], pulseCol, 2f);
                    }
                }
            }
            SpriteBatchXNA.End();
        }

        private void DrawSun()
        {
            // Pressing 0 rebuilds all ten billboard sets.
            if (KeyboardHandler.IsKeyPressed(Keys.D0))
                CreateStarGraphics();

            float subanim = (Shared.animTime / 100) % (float)(Math.PI / 2);
            // Classes 0 and 7 animate at half the default speed (divider 60), and classes 8 and 9
            // at three times it (divider 10).
            double speeddivider = 30;
            if (star.spectralClass == 7 || star.spectralClass == 0)
                speeddivider = 60;
            if (star.spectralClass == 8 || star.spectralClass == 9)
                speeddivider = 10;
            double animTime = Shared.time.TotalGameTime.TotalMilliseconds / speeddivider;
            // The four periods differ, so the layers drift against each other. At 90000 ms with
            // divider 30, animTime is 3000, angle1 completes a full turn to 0, and angle2 =
            // 3000/3500×2π ≈ 5.39.
            float angle1 = (float)(Math.Abs(animTime % 3000) / 3000) * (float)Math.PI * 2;
            float angle2 = (float)(Math.Abs(animTime % 3500) / 3500) * (float)Math.PI * 2;
            float angle3 = (float)(Math.Abs(animTime % 4000) / 4000) * (float)Math.PI * 2;
            float angle4 = (float)(Math.Abs(animTime % 4500) / 4500) * (float)Math.PI * 2;

            Vector3 col = star.starColour.ToVector3();
            col = (col * 0.7f) + new Vector3(0.5f);

            float boosize = (Shared.animTime % 10000 + 10000 + star.starNumber * 17 + 317) * 0.015f;

            float starspin = 1;
            float size = 1;

            // Four additive passes of the same gas set follow, each seen from a camera circling
            // the origin at 60 units. Two look from above and two from the side, turning in
            // opposite directions.
            Vector3 cameraPosition = Vector3.Transform(new Vector3(1, 60*size, 1), Matrix.CreateRotationY(angle1));
            Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);

            GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

            // The first pass uses a value of 1. Later passes mix animTime with starNumber:
            // animTime 5000, starNumber 2 and multiplier 23 give (5000+10000+46+3170)×0.015 =
            // 273.24.
            starEffect.Parameters["bobo"].SetValue((float)starspin);
            starEffect.Parameters["animating"].SetValue(true);
            gasses[star.spectralClass].Draw(starEffect, false, Vector3.Zero, viewMatrix, projection);

            boosize = (Shared.animTime % 10000 + 10000 + star.starNumber * 23 + 3170) * 0.015f;

            starEffect.Parameters["bobo"].SetValue((float)boosize);

            cameraPosition = Vector3.Transform(new Vector3(1, 60 * size, 1), Matrix.CreateRotationY(-angle4));
            viewMatrix = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);
            
            gasses[star.spectralClass].Draw(starEffect, false, Vector3.Zero, viewMatrix, projection);

            boosize = (Shared.animTime % 10000 + 10000 + star.starNumber * 31 + 3170) * 0.015f;

            starEffect.Parameters["bobo"].SetValue((float)boosize);

            cameraPosition = Vector3.Transform(new Vector3(60*size, 1, 60*size), Matrix.CreateRotationY(angle3));
            viewMatrix = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);

            gasses[star.spectralClass].Draw(starEffect, false, Vector3.Zero, viewMatrix, projection);

            boosize = (Shared.animTime % 10000 + 10000 + star.starNumber * 27 + 3170) * 0.015f;

            starEffect.Parameters["bobo"].SetValue((float)boosize);

            cameraPosition = Vector3.Transform(new Vector3(60*size, 1, 60*size), Matrix.CreateRotationY(-angle2));
            viewMatrix = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up);

            gasses[star.spectralClass].Draw(starEffect, false, Vector3.Zero, viewMatrix, projection);
        }
        
        /// <summary>
        /// The first two angles gain 0.0005 per call and wrap after about 6283 calls. The third
        /// gains 0.0008 and wraps after about 3927.
        /// </summary>
        public void Rotate()
        {
            if (fRotationAngle < MathHelper.Pi)
            {
                fRotationAngle += 0.0005f;
            }
            else
            {
                fRotationAngle = 0;
            }
            if (fLayer1Angle < MathHelper.Pi)
            {
                fLayer1Angle += 0.0005f;
            }
            else
            {
                fLayer1Angle = 0;
            }
            if (fLayer2Angle < MathHelper.Pi)
            {
                fLayer2Angle += 0.0008f;
            }
            else
            {
                fLayer2Angle = 0;
            }
        }
    }
}
