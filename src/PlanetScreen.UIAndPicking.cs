/*
 * Builds the planet screen's scaled UI quads and picks the map hex under a screen point. SetUpUI
 * loads every texture from a folder chosen by GameOptions.UIName, and BuildQuadsFirstTime then
 * turns those textures into eight sets of quads, one per entry of gridSize. Picking works in two
 * ways: GetClosestMapSquare compares the cursor with hex centres cached in screen space, and
 * GetClosestMapSquareByRayPlaneIntersection casts a ray onto a height-adjusted plane. The
 * screen-space cache is refreshed at most once every planetScreenClosestMapFrequency frames, so
 * between refreshes picks use the positions from the last refresh.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using RenderingImage = System.Drawing.Image;

#endregion




using System.Runtime.InteropServices;




namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {

        /// <summary>
        /// Sequential layout keeps the fields in declared order, so the byte offsets in
        /// VertexElements match the real memory layout of each vertex.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VertexPointSprite
        {
            /// <summary>
            /// Occupies bytes 0 to 11 and matches the Position element at offset 0.
            /// </summary>
            private Vector3 position;
            /// <summary>
            /// Stored as a Vector3, so only red, green and blue are kept and the alpha of the Color
            /// passed in is dropped; it occupies bytes 12 to 23.
            /// </summary>
            private Vector3 color;
            /// <summary>
            /// One float at offset 24, matching the PointSize element.
            /// </summary>
            private float pointSize;

            /// <summary>
            /// Converts the Color to a Vector3 so that it fits the Vector3 Color element of the
            /// declaration.
            /// </summary>
            public VertexPointSprite(Vector3 position, Color color, float pointSize)
            {
                this.position = position;
                this.color = color.ToVector3();
                this.pointSize = pointSize;
            }


            /// <summary>
            /// Offsets 0, 12 and 24 follow from two 12-byte Vector3 fields and one float; changing
            /// a field's type or order requires changing these offsets and SizeInBytes together.
            /// </summary>
            public static readonly VertexElement[] VertexElements =
            {     
                new VertexElement(0,                                   VertexElementFormat.Vector3,  VertexElementUsage.Position, 0), 
                new VertexElement(12,  VertexElementFormat.Vector3,  VertexElementUsage.Color, 0), 
                new VertexElement( 24, VertexElementFormat.Single,   VertexElementUsage.PointSize, 0)
               
            };

            /// <summary>
            /// Stride is 12 + 12 + 4 = 28 bytes, which equals the sum of the three fields.
            /// </summary>
            public static int SizeInBytes = 28;
        }

        /// <summary>
        /// Needs SetUpUI to run first, since every quad reads Width and Height from a loaded
        /// texture, and a null texture would throw here. Each list is recreated rather than
        /// appended to, so calling this again rebuilds the quads instead of doubling them. Each
        /// list ends up with one entry per scale index 0 to 7, and callers index it with the same
        /// index as gridSize.
        /// </summary>
        public void BuildQuadsFirstTime()
        {
            coffeebeanIconQuadList  = new List<Quad>();
            coralIconQuadList       = new List<Quad>();
            gasXenonIconQuadList    = new List<Quad>();
            gasMethaneIconQuadList  = new List<Quad>();
            gasAmmoniaIconQuadList  = new List<Quad>();
            cactusIconQuadList      = new List<Quad>();
            fishIconQuadList        = new List<Quad>();
            heliumIconQuadList      = new List<Quad>();
            landanimalsIconQuadList = new List<Quad>();
            osmiumIconQuadList      = new List<Quad>();
            neodymiumIconQuadList   = new List<Quad>();

            // These three lists hold arrays, one array per scale, because each scale needs a full
            // set of star-rating or digit quads.
            combatQuadStarRatingsList = new List<Quad[]>();
            numbersQuadsList = new List<Quad[]>();
            percentQuadsList = new List<Quad[]>();
            energyIconQuadList = new List<Quad>();
            mineralIconQuadList = new List<Quad>();
            coalIconQuadList = new List<Quad>();
            researchIconQuadList = new List<Quad>();
            cropIconQuadList = new List<Quad>();
            uraniumIconQuadList = new List<Quad>();
            geothermalIconQuadList = new List<Quad>();
            unknownIconQuadList = new List<Quad>();
            errorIconQuadList = new List<Quad>();
            populationIconQuadList = new List<Quad>();
            metalIconQuadList = new List<Quad>();
            foodIconQuadList = new List<Quad>();
            moneyIconQuadList = new List<Quad>();

            ancientruinsIconQuadList = new List<Quad>();
            crashedshipIconQuadList = new List<Quad>();
            crystalsIconQuadList = new List<Quad>();
            golddepositsIconQuadList = new List<Quad>();
            splintercolonyIconQuadList = new List<Quad>();
            tribeIconQuadList = new List<Quad>();

            combatQuadHexList = new List<Quad>();
            combatQuadHealthBackgroundList = new List<Quad>();
            combatQuadHealthRedList = new List<Quad>();
            shieldQuadList = new List<Quad>();

            // Assumes gridSize has at least eight entries. Every quad list gets exactly one item
            // per pass, so list index i always lines up with gridSize[i].
            for (int i = 0; i < 8; i++)
            {
                // Scales the texture pixel sizes by gridSize relative to 31200. For example,
                // gridSize[i] = 31200 gives a ratio of 1, so a quad matches its texture's pixel
                // size, and 15600 gives 0.5, which halves it.
                float ratio = gridSize[i] * (1f / 31200f);

                combatQuadHexList.Add(new Quad(combatQuadHexTex.Width * ratio, combatQuadHexTex.Height * ratio, combatQuadHexTex, 1f));
                combatQuadHealthBackgroundList.Add(new Quad(combatQuadHealthBackgroundTex.Width * ratio, combatQuadHealthBackgroundTex.Height * ratio, combatQuadHealthBackgroundTex, 1f));
                combatQuadHealthRedList.Add(new Quad(combatQuadHealthRedTex.Width * ratio, combatQuadHealthRedTex.Height * ratio, combatQuadHealthRedTex, 1f));

                // Ten entries, one for each texture in combatQuadStarRatingsTex, so rating index 0
                // to 9 maps directly to a quad.
                Quad[] ratingsQuads = new Quad[10];
                for (int j = 0; j < 10; j++)
                {
                    ratingsQuads[j] = new Quad(combatQuadStarRatingsTex[j].Width * ratio, combatQuadStarRatingsTex[j].Height * ratio, combatQuadStarRatingsTex[j], 1f);
                }
                combatQuadStarRatingsList.Add(ratingsQuads);

                // 101 slots cover the values 0 to 100 inclusive, matching the 101 textures loaded
                // for numbers and percents. A value outside that range has no quad.
                Quad[] numbersQuads = new Quad[101];
                Quad[] percentQuads = new Quad[101];
                for (int j = 0; j < 101; j++)
                {
                    numbersQuads[j] = new Quad(numbers[j].Width * ratio, numbers[j].Height * ratio, numbers[j], 1f);

                }
                for (int j = 0; j < 101; j++)
                {
                    // Percent quads are made 0.8 times as wide as the scaled texture but keep its
                    // full height, so they come out narrower than the digit quads.
                    percentQuads[j] = new Quad(percents[j].Width * ratio * 0.8f, percents[j].Height * ratio, percents[j], 1f);

                }
                shieldQuadList.Add(new Quad(shieldTex.Width * ratio, shieldTex.Height * ratio, shieldTex, 1f));
                numbersQuadsList.Add(numbersQuads);
                percentQuadsList.Add(percentQuads);

                // Resource and feature icons use 0.4 of the combat scale. With ratio 1, a
                // 100-pixel icon becomes a 40-unit quad. They are also built with 0.75 as the
                // fourth argument, where the combat quads use 1.
                float ratio2 = 1f * ratio * 0.4f;
                coffeebeanIconQuadList.Add(new Quad(coffeebeanIcon.Width * ratio2, coffeebeanIcon.Height * ratio2, coffeebeanIcon, 0.75f));
                fishIconQuadList.Add(new Quad(fishIcon.Width * ratio2, fishIcon.Height * ratio2, fishIcon, 0.75f));
                coralIconQuadList.Add(new Quad(coralIcon.Width * ratio2, coralIcon.Height * ratio2, coralIcon, 0.75f));
                cactusIconQuadList.Add(new Quad(cactusIcon.Width * ratio2, cactusIcon.Height * ratio2, cactusIcon, 0.75f));
                gasAmmoniaIconQuadList.Add(new Quad(gasAmmoniaIcon.Width * ratio2, gasAmmoniaIcon.Height * ratio2, gasAmmoniaIcon, 0.75f));
                gasMethaneIconQuadList.Add(new Quad(gasMethaneIcon.Width * ratio2, gasMethaneIcon.Height * ratio2, gasMethaneIcon, 0.75f));
                gasXenonIconQuadList.Add(new Quad(gasXenonIcon.Width * ratio2, gasXenonIcon.Height * ratio2, gasXenonIcon, 0.75f));
                heliumIconQuadList.Add(new Quad(heliumIcon.Width * ratio2, heliumIcon.Height * ratio2, heliumIcon, 0.75f));
                landanimalsIconQuadList.Add(new Quad(landanimalsIcon.Width * ratio2, landanimalsIcon.Height * ratio2, landanimalsIcon, 0.75f));
                osmiumIconQuadList.Add(new Quad(osmiumIcon.Width * ratio2, osmiumIcon.Height * ratio2, osmiumIcon, 0.75f));
                neodymiumIconQuadList.Add(new Quad(neodymiumIcon.Width * ratio2, neodymiumIcon.Height * ratio2, neodymiumIcon, 0.75f));
                energyIconQuadList.Add(new Quad(energyIcon.Width * ratio2, energyIcon.Height * ratio2, energyIcon, 0.75f));
                mineralIconQuadList.Add(new Quad(mineralIcon.Width * ratio2, mineralIcon.Height * ratio2, mineralIcon, 0.75f));
                coalIconQuadList.Add(new Quad(coalIcon.Width * ratio2, coalIcon.Height * ratio2, coalIcon, 0.75f));
                researchIconQuadList.Add(new Quad(researchIcon.Width * ratio2, researchIcon.Height * ratio2, researchIcon, 0.75f));
                cropIconQuadList.Add(new Quad(cropIcon.Width * ratio2, cropIcon.Height * ratio2, cropIcon, 0.75f));
                uraniumIconQuadList.Add(new Quad(uraniumIcon.Width * ratio2, uraniumIcon.Height * ratio2, uraniumIcon, 0.75f));
                geothermalIconQuadList.Add(new Quad(geothermalIcon.Width * ratio2, geothermalIcon.Height * ratio2, geothermalIcon, 0.75f));
                unknownIconQuadList.Add(new Quad(unknownIcon.Width * ratio2, unknownIcon.Height * ratio2, unknownIcon, 0.75f));
                errorIconQuadList.Add(new Quad(errorIcon.Width * ratio2, errorIcon.Height * ratio2, errorIcon, 0.75f));
                populationIconQuadList.Add(new Quad(populationIcon.Width * ratio2, populationIcon.Height * ratio2, populationIcon, 0.75f));
                metalIconQuadList.Add(new Quad(metalIcon.Width * ratio2, metalIcon.Height * ratio2, metalIcon, 0.75f));
                foodIconQuadList.Add(new Quad(foodIcon.Width * ratio2, foodIcon.Height * ratio2, foodIcon, 0.75f));
                moneyIconQuadList.Add(new Quad(moneyIcon.Width * ratio2, moneyIcon.Height * ratio2, moneyIcon, 0.75f));

                ancientruinsIconQuadList.Add(new Quad(ancientruinsIcon.Width * ratio2, ancientruinsIcon.Height * ratio2, ancientruinsIcon, 0.75f));
                crashedshipIconQuadList.Add(new Quad(crashedshipIcon.Width * ratio2, crashedshipIcon.Height * ratio2, crashedshipIcon, 0.75f));
                crystalsIconQuadList.Add(new Quad(crystalsIcon.Width * ratio2, crystalsIcon.Height * ratio2, crystalsIcon, 0.75f));
                golddepositsIconQuadList.Add(new Quad(golddepositsIcon.Width * ratio2, golddepositsIcon.Height * ratio2, golddepositsIcon, 0.75f));
                splintercolonyIconQuadList.Add(new Quad(splintercolonyIcon.Width * ratio2, splintercolonyIcon.Height * ratio2, splintercolonyIcon, 0.75f));
                tribeIconQuadList.Add(new Quad(tribeIcon.Width * ratio2, tribeIcon.Height * ratio2, tribeIcon, 0.75f));
            }
        }

        /// <summary>
        /// Every path starts with UIimages and the GameOptions.UIName folder, so changing the UI
        /// name switches the whole texture set. This must run before BuildQuadsFirstTime, because
        /// that method reads these textures.
        /// </summary>
        public void SetUpUI()
        {
            combatQuadHexTex = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\hex plain.png");
            combatQuadHealthBackgroundTex = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\city health hex plain.png");
            combatQuadHealthRedTex = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\city health hex red.png");
            // Ten rating textures ordered bronze one to three, then silver one to three, then gold
            // one to four, so a higher index gives a higher rating image.
            combatQuadStarRatingsTex = new Texture2D[10];
            combatQuadStarRatingsTex[0] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\bronze star one.png");
            combatQuadStarRatingsTex[1] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\bronze star two.png");
            combatQuadStarRatingsTex[2] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\bronze star three.png");
            combatQuadStarRatingsTex[3] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\silver star one.png");
            combatQuadStarRatingsTex[4] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\silver star two.png");
            combatQuadStarRatingsTex[5] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\silver star three.png");
            combatQuadStarRatingsTex[6] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\gold star one.png");
            combatQuadStarRatingsTex[7] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\gold star two.png");
            combatQuadStarRatingsTex[8] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\gold star three.png");
            combatQuadStarRatingsTex[9] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\gold star four.png");
            // Loads files named 0.png through 100.png from the Numbers folder; each missing file
            // makes Load throw.
            numbers = new Texture2D[101];
            for (int i = 0; i < 101; i++)
            {
                numbers[i] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Numbers\" + i + ".png"); ;
            }
            // Same range, 0 to 100, from the Percents folder, giving one texture per whole
            // percentage.
            percents = new Texture2D[101];
            for (int i = 0; i < 101; i++)
            {
                percents[i] = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Percents\" + i + ".png"); ;
            }
            shieldTex = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\PlanetScreen\cityshield.png");
            mineralIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\mineralicon.png");
            coalIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\coalicon.png");
            researchIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\researchicon.png");
            // cropIcon and foodIcon are both loaded from foodicon.png, so they show the same
            // image.
            cropIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\foodicon.png");
            uraniumIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\uraniumicon.png");
            unknownIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\unknowndepositicon.png");
            errorIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\errordepositicon.png");
            populationIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\populationicon.png");
            metalIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\metalicon.png");
            foodIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\foodicon.png");
            moneyIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\moneyicon.png");

            cactusIcon      = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\cactusicon.png");
            gasAmmoniaIcon  = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\gasammoniaicon.png");
            gasMethaneIcon  = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\gasmethaneicon.png");
            gasXenonIcon    = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\gasxenonicon.png");
            coffeebeanIcon  = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\coffeebeansicon.png");
            coralIcon       = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\coralicon.png");
            fishIcon        = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\fishicon.png");
            heliumIcon      = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\helium3icon.png");
            landanimalsIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\landanimalsicon.png");
            osmiumIcon      = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\osmiumicon.png");
            neodymiumIcon   = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\neodymiumicon.png");
            // The terrain hex icons loaded here, along with noEnergyIcon, are kept as textures
            // only; BuildQuadsFirstTime builds no quad lists for them.
            terranHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Terran.png");
            desertHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Desert.png");
            iceHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Ice.png");
            oceanHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Ocean.png");
            toxicHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Toxic.png");
            barrenHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Barren.png");
            moltenHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Molten.png");
            swampHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Swamp.png");
            gaiaHexIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Gaia.png");
            hardyLandIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Hex Icon Hardy.png");
            ancientruinsIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\ancientruinsicon.png");
            crashedshipIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\crashedshipicon.png");
            energyIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\powericonon.png");
            noEnergyIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\powericonoff.png");
            crystalsIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\crystalsicon.png");
            golddepositsIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\golddepositsicon.png");
            splintercolonyIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\splintercolonyicon.png");
            tribeIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\tribeicon.png");
            geothermalIcon = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\geothermalicon.png");
        }

        /// <summary>
        /// Returns the index of the centre nearest in 3D to where the cursor ray meets a horizontal
        /// plane, or -1 if centres is empty. Unlike GetClosestMapSquare, it searches every centre
        /// on each call and does not use the screen-space cache.
        /// </summary>
        private int GetClosestMapSquareByRayPlaneIntersection(int xPosition, int yPosition)
        {
            int returnsq = -1;

            // The terrain is drawn shifted down by half the camera height and back by
            // terrain.zoffset, so unprojecting with the same translation puts the ray in the
            // terrain's own coordinates.
            Matrix worldMatrix = Matrix.CreateTranslation(new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2f, (float)(-terrain.zoffset)));

            // Unprojecting the same pixel at depths of minus and plus ten million gives two points
            // on the line through that pixel; their difference becomes the ray direction.
            Vector3 nearSource = new Vector3(xPosition, yPosition, -10000000f);
            Vector3 nearPoint = Shared.cameraPlanet.Viewport.Unproject(nearSource, Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, worldMatrix);
            Vector3 farSource = new Vector3(xPosition, yPosition, 10000000f);
            Vector3 farPoint = Shared.cameraPlanet.Viewport.Unproject(farSource, Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, worldMatrix);

            // Measures the distance from the camera to the near point, taken mostly in X and Z,
            // plus the configured plane height as the Y component. This distance feeds the
            // curvature below.
            float dist = Vector3.Distance(new Vector3(nearPoint.X - Shared.cameraPlanet.cameraPosition.X, GameOptions.planetScreenPlaneHeight, nearPoint.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
            // The plane is raised by the square of that distance over 2560000, so points farther
            // from the camera are matched against a higher plane.
            float planetScreenPlaneHeight = dist * dist / 2560000f;
            // Scales the lift by how far the camera height lies between 218278 and 1300000. At
            // 218278 the factor is 0 and the plane is flat, at 1300000 it is 1 for the full lift,
            // and a camera below 218278 makes the factor negative.
            planetScreenPlaneHeight *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / (1300000f - 218278f);

            Vector3 direction = farPoint - nearPoint;
            Ray ray = new Ray(nearPoint, direction);
            // XNA planes satisfy Normal·P + D = 0, so with the Up normal this plane sits at y =
            // cameraY/2 - planetScreenPlaneHeight, the same downward shift as the world matrix.
            Plane hPlane = new Plane(Vector3.Up, planetScreenPlaneHeight - Shared.cameraPlanet.cameraPosition.Y / 2f);
            Vector3 hitPoint = Shared.GetRayPlaneIntersectionPoint(ray, hPlane);

            Vector3 rawYZero = Shared.cameraPlanet.Viewport.Unproject(new Vector3(xPosition, yPosition, 0), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, worldMatrix);
            rawYZero.Y = GameOptions.planetScreenPlaneHeight;

            float dist2;
            float mindist = float.MaxValue;
            // A linear scan that keeps the first centre at the smallest distance, so when two
            // distances tie, the lower index wins.
            for (int i = 0; i < centres.Length; i++)
            {
                dist2 = Vector3.Distance(hitPoint, centres[i].Position);
                if (dist2 < mindist)
                {
                    mindist = dist2;
                    returnsq = i;
                }
            }

            return returnsq;
        }

        /// <summary>
        /// Returns the index of the hex whose cached screen-space centre is nearest the given
        /// pixel, counting only hexes within 2048000 horizontally of the camera. If no hex passes
        /// that filter, it returns 0.
        /// </summary>
        private int GetClosestMapSquare(int xPosition, int yPosition)
        {
            // Throttles the costly reprojection. For example, with a frequency of 5 and a last
            // update at frame 100, frames 101 to 104 reuse the cached positions and frame 105
            // refreshes them.
            if (Shared.frame >= xyzLastFrame + GameOptions.planetScreenClosestMapFrequency)
            {
                //set the position of hex centres in screenspace
                UpdateHexPositionsInScreenSpace();

                xyzLastFrame = Shared.frame;

                if (!MouseHandler.IsButtonHeld(MouseButton.LEFT) && !MouseHandler.IsButtonHeld(MouseButton.RIGHT) &&
                    !KeyboardHandler.IsKeyHeld(Keys.D) && !KeyboardHandler.IsKeyHeld(Keys.A) && !KeyboardHandler.IsKeyHeld(Keys.S) && !KeyboardHandler.IsKeyHeld(Keys.D))
                {
                    // movingMap is cleared only during a refresh and only when none of the checked
                    // mouse buttons or keys is held, so it can stay set for up to one refresh
                    // interval after input stops.
                    movingMap = false;
                }
            }

            //check for collisions with mouse cursor and hex centres
            //return hex with closest collision

            float mindistance = float.MaxValue;
            int minindex = 0;

            for (int i = 0; i < hexCenterScreenSpace.Length; i++)
            {
                Vector2 compare = new Vector2(hexCenterScreenSpace[i].X, hexCenterScreenSpace[i].Y);

                // Compares squared pixel distances; the square root is skipped because it does not
                // change which one is smaller.
                float distancesquared = (float)(Math.Pow(xPosition - compare.X,2) + Math.Pow(yPosition - compare.Y,2));
                var dist = Vector3.Distance(new Vector3(centres[i].Position.X - Shared.cameraPlanet.cameraPosition.X, 0, centres[i].Position.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);

                // The horizontal camera distance is checked together with screen distance, so a
                // hex far from the camera cannot be picked even if it projects near the cursor.
                if (dist < 2048000f && distancesquared < mindistance)
                {
                    mindistance = distancesquared;
                    minindex = i;
                }
            }
            // Also checks a copy of the map shifted by +9830400 on X. The same threshold is used
            // in UpdateHexPositionsInScreenSpace, so hexCenterScreenSpacePlus has been filled
            // whenever this branch runs.
            if (Shared.cameraPlanet.cameraPosition.X > 5000000)
            {
                for (int i = 0; i < hexCenterScreenSpacePlus.Length; i++)
                {
                    Vector2 compare = new Vector2(hexCenterScreenSpacePlus[i].X, hexCenterScreenSpacePlus[i].Y);

                    float distancesquared = (float)(Math.Pow(xPosition - compare.X, 2) + Math.Pow(yPosition - compare.Y, 2));

                    // Uses the same +9830400 shift in the distance test as in the projection, so
                    // the filter matches the shifted copy that was projected.
                    var dist = Vector3.Distance(new Vector3(centres[i].Position.X + 9830400f - Shared.cameraPlanet.cameraPosition.X, 0, centres[i].Position.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);

                    if (dist < 2048000f && distancesquared < mindistance)
                    {
                        mindistance = distancesquared;
                        // Stores the original index i, so a hit on the shifted copy returns the
                        // same hex as a hit on the unshifted map.
                        minindex = i;
                    }
                }
            }
            // Mirrors the branch above for the copy shifted by -9830400, used while camera X is
            // below 2000000. The two ranges do not overlap, so at most one shifted copy is
            // checked.
            if (Shared.cameraPlanet.cameraPosition.X < 2000000)
            {
                for (int i = 0; i < hexCenterScreenSpaceMinus.Length; i++)
                {
                    Vector2 compare = new Vector2(hexCenterScreenSpaceMinus[i].X, hexCenterScreenSpaceMinus[i].Y);

                    float distancesquared = (float)(Math.Pow(xPosition - compare.X, 2) + Math.Pow(yPosition - compare.Y, 2));

                    var dist = Vector3.Distance(new Vector3(centres[i].Position.X - 9830400f - Shared.cameraPlanet.cameraPosition.X, 0, centres[i].Position.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);

                    if (dist < 2048000f && distancesquared < mindistance)
                    {
                        mindistance = distancesquared;
                        minindex = i;
                    }
                }
            }

            return minindex;
        }

        /// <summary>
        /// Fills hexCenterScreenSpace with Warp of each centre, and fills a shifted array only
        /// while the camera is in that array's X range. Each array is indexed the same way as
        /// centres.
        /// </summary>
        private void UpdateHexPositionsInScreenSpace()
        {
            for (int i = 0; i < centres.Length; i++)
                hexCenterScreenSpace[i] = Warp(centres[i].Position);


            // Uses the same thresholds as GetClosestMapSquare, so the arrays it reads are the ones
            // refreshed here. An array whose range the camera has left keeps its older values.
            if (Shared.cameraPlanet.cameraPosition.X > 5000000)
            {
                for (int i = 0; i < centres.Length; i++)
                    hexCenterScreenSpacePlus[i] = Warp(centres[i].Position + new Vector3(9830400f, 0, 0));
            }
            if (Shared.cameraPlanet.cameraPosition.X < 2000000)
            {
                for (int i = 0; i < centres.Length; i++)
                    hexCenterScreenSpaceMinus[i] = Warp(centres[i].Position + new Vector3(-9830400f, 0, 0));
            }
        }

        /// <summary>
        /// Calls PlanetGenerator.SetPlanet with null for the other two arguments, and only then
        /// sets terrain.neverDrawn, so the flag is raised after the planet has been set again.
        /// </summary>
        internal void RefreshGraphics()
        {
            PlanetGenerator.SetPlanet(planet, null, null);
            terrain.neverDrawn = true;
        }

        /// <summary>
        /// Does nothing unless the static instance exists, is active and is showing this same
        /// planet, so explosions requested for any other planet are dropped without notice.
        /// </summary>
        internal void AddExplosion(int sq, int timing, int size, Nebula.NebulaType type, Planet planet, bool destroyPlanet = false, Planet.EnvironmentType destroyPlanetEnv = Planet.EnvironmentType.INVALID)
        {
            if (instance != null && instance.IsActive && instance.planet == planet)
            {
                // Builds the affected hex list around sq from the planet's grid dimensions and
                // size, and passes it to the Explosion as its area.
                var src = Shared.RecursiveHexList(sq, instance.planet.numGridsx, instance.planet.numGridsy, size, true);
                Explosion newEx = new Explosion(type, src, true, destroyPlanet, destroyPlanetEnv);
                // Offsets startFrame by timing, so several explosions queued together can start on
                // different frames.
                newEx.startFrame += timing;
                // Explosions are collected in a static list shared by all callers rather than
                // stored on this screen.
                Explosion.explosions.Add(newEx);
            }
        }
    }


    /// <summary>
    /// Event data that carries a single PlayerIndex; it is set once in the constructor and read
    /// through a getter only.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;


        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }


        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
