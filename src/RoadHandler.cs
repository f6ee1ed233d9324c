/*
 * Builds and draws the quads for segments of one road type on one planet, with straight and curved
 * segments in two quad batches, each using its own texture. Draw calls RegenerateQuads on every
 * call. That method counts the visible segments, grows or shrinks each batch to three quads per
 * segment, and rebuilds vertices only when a size changed or Reset was requested. It then writes
 * positions and colours into the quads by index, once unshifted and once shifted each way along X.
 * Textures and batches are not serialized; the star and planet indices are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Predestination
{
    [Serializable]
    public class RoadHandler
    {
        /// <summary>
        /// Excluded from serialization like the textures, so the private constructor leaves these
        /// unset.
        /// </summary>
        [NonSerialized]
        public QuadBatch quads;

        [NonSerialized]
        public QuadBatch quadsCurved;

        [NonSerialized]
        public Texture2D roadTexture;

        [NonSerialized]
        public Texture2D curvedRoadTexture;

        public int planetref; // need to know planet index to re-populate the terrain inside the handler after load
        public int starref; // need to know star index
        /// <summary>
        /// Segments of other types are skipped, except in the SealedTube cases handled by toFar in
        /// RegenerateQuads.
        /// </summary>
        public Road.RoadType roadType;

        /// <summary>
        /// Starts true so the first regeneration rebuilds vertices even when the batch sizes
        /// already match; Reset sets it again and RegenerateQuads clears it.
        /// </summary>
        private bool reset = true;


        // default constructor for save state
        private RoadHandler()
        {
        }

        public RoadHandler(Texture2D road, Texture2D curvedRoad, int star, int planet, Road.RoadType roadType)
        {
            this.roadType = roadType;
            roadTexture = road;
            curvedRoadTexture = curvedRoad;
            this.planetref = planet;
            this.starref = star;
            quads = new QuadBatch(roadTexture, 1f);
            quadsCurved = new QuadBatch(curvedRoadTexture, 1f);
        }


        /// <summary>
        /// regenerate each quad without deleting the quad to prevent garbage collection memory leaks
        /// </summary>
        public void RegenerateQuads(List<Road> roads, Planet planet)
        {
            // Missing roads, planet or map, or an empty map, leave both batches empty. They are
            // replaced with new batches, vertices are rebuilt, and no quad is placed.
            if (roads == null || planet == null || planet.map == null || planet != null && planet.map != null && planet.map.Length == 0)
            {
                quads = new QuadBatch(roadTexture, 1f);
                quadsCurved = new QuadBatch(curvedRoadTexture, 1f);
                quads.RegenerateVertices();
                quadsCurved.RegenerateVertices();
            }
            else
            {

                #region Add/Remove
                // This counting pass must apply the same filters as the placement pass below,
                // because its counts size the batches that the later SetQuad indices write into.
                int curveCount = 0;
                int normalCount = 0;
                for (int i = 0; i < roads.Count; i++)
                {
                    // Squares outside the map, or not explored by Level.myRace, are skipped.
                    if (roads[i].sq < 0 || roads[i].sq >= planet.map.Length)
                        continue;
                    if (!planet.map[roads[i].sq].isExplored[Level.myRace])
                        continue;
                    bool toFar = false;
                    // For a SealedTube handler, toFar is true on non-ocean squares when the
                    // planet's original owner is Aquatic, and on ocean squares otherwise. A true
                    // toFar lets a segment of any type pass the type check.
                    if (Level.races[planet.originalOwner].archetype == Race.Archetype.Aquatic)
                    {
                        if (planet.map[roads[i].sq].environment != Planet.EnvironmentType.Ocean && roadType == Road.RoadType.SealedTube)
                        {
                            toFar = true;
                        }
                    }
                    else
                    {
                        if (planet.map[roads[i].sq].environment == Planet.EnvironmentType.Ocean && roadType == Road.RoadType.SealedTube)
                        {
                            toFar = true;
                        }
                    }

                    if (roads[i].type != roadType && !toFar)
                        continue;
                    if (roads[i].curved)
                    {
                        curveCount++;
                        continue;
                    }
                    normalCount++;
                }
                bool regen = false;
                bool regenCurved = false;
                // The target is three LowerLeft entries per segment, one for each pass below.
                // Quads are added or removed three at a time until the target is reached or
                // passed; four straight segments give a target of 12.
                if (normalCount * 3 > quads.LowerLeft.Count)
                {
                    while (normalCount * 3 > quads.LowerLeft.Count)
                    {
                        quads.AddQuad(Vector3.Zero, Vector3.Up, Vector3.Forward);
                        quads.AddQuad(Vector3.Zero, Vector3.Up, Vector3.Forward);
                        quads.AddQuad(Vector3.Zero, Vector3.Up, Vector3.Forward);
                        regen = true;
                    }
                }
                if (normalCount * 3 < quads.LowerLeft.Count)
                {
                    while (normalCount * 3 < quads.LowerLeft.Count)
                    {
                        quads.DeleteOneQuad();
                        quads.DeleteOneQuad();
                        quads.DeleteOneQuad();
                        regen = true;
                    }
                }
                if (curveCount * 3 > quadsCurved.LowerLeft.Count)
                {
                    while (curveCount * 3 > quadsCurved.LowerLeft.Count)
                    {
                        quadsCurved.AddQuad(Vector3.Zero, Vector3.Up, Vector3.Forward);
                        quadsCurved.AddQuad(Vector3.Zero, Vector3.Up, Vector3.Forward);
                        quadsCurved.AddQuad(Vector3.Zero, Vector3.Up, Vector3.Forward);
                        regenCurved = true;
                    }
                }
                if (curveCount * 3 < quadsCurved.LowerLeft.Count)
                {
                    while (curveCount * 3 < quadsCurved.LowerLeft.Count)
                    {
                        quadsCurved.DeleteOneQuad();
                        quadsCurved.DeleteOneQuad();
                        quadsCurved.DeleteOneQuad();
                        regenCurved = true;
                    }
                }
                // A pending Reset forces both batches to rebuild vertices even when no quad was
                // added or removed.
                if (reset)
                {
                    regen = true;
                    regenCurved = true;
                    reset = false;
                }
                if (regen)
                    quads.RegenerateVertices();
                if (regenCurved)
                    quadsCurved.RegenerateVertices();

                #endregion


                // index and curveCount2 keep counting across all three passes. The unshifted
                // copies fill the first third of each batch, the left-shifted copies the second
                // third and the right-shifted copies the last.
                int index = 0;
                int curveCount2 = 0;
                for (int a = 0; a < 3; a++)
                {
                    for (int i = 0; i < roads.Count; i++)
                    {
                        if (roads[i].sq < 0 || roads[i].sq >= planet.map.Length)
                            continue;
                        if (!planet.map[roads[i].sq].isExplored[Level.myRace])
                            continue;

                        bool toFar = false;
                        if (Level.races[planet.originalOwner].archetype == Race.Archetype.Aquatic)
                        {
                            if (planet.map[roads[i].sq].environment != Planet.EnvironmentType.Ocean && roadType == Road.RoadType.SealedTube)
                            {
                                toFar = true;
                            }
                        }
                        else
                        {
                            if (planet.map[roads[i].sq].environment == Planet.EnvironmentType.Ocean && roadType == Road.RoadType.SealedTube)
                            {
                                toFar = true;
                            }
                        }

                        if (roads[i].type != roadType && !toFar)
                            continue;

                        Vector3 inFrontOfEarth = new Vector3(0f, -Shared.cameraPlanet.cameraPosition.Y / 2f, (float)-PlanetScreen.instance.terrain.zoffset); // this needs to be created to use the same offset as the feature map texture
                        Vector3 wrapAround = Vector3.Zero;
                        // Pass 1 shifts the copy by -9830400 on X and pass 2 by the same amount
                        // the other way; pass 0 leaves it in place.
                        if (a == 1)
                        {
                            wrapAround = new Vector3(-9830400f, 0f, 0f);
                        }
                        if (a == 2)
                        {
                            wrapAround = new Vector3(9830400f, 0f, 0f);
                        }

                        Vector3 position = planet.mapHex[roads[i].sq].center + wrapAround + inFrontOfEarth;

                        // The quad is a square centred on the hex, with half-width 0.866 times
                        // gridSize, turned about Y by rotate times 60 degrees; rotate 2 turns it
                        // 120 degrees.
                        float dist = planet.gridSize * 0.866f;
                        float rot = roads[i].rotate * 60f;


            #region the quad drawing

                        Vector3 topRight = new Vector3(dist, 0, -dist);
                        Vector3 topLeft = new Vector3(-dist, 0, -dist);
                        Vector3 bottomRight = new Vector3(dist, 0, dist);
                        Vector3 bottomLeft = new Vector3(-dist, 0, dist);


                        Matrix rotation = Matrix.CreateRotationY(MathHelper.ToRadians(rot));

                        topRight = Vector3.Transform(topRight, rotation) + position;
                        topLeft = Vector3.Transform(topLeft, rotation) + position;
                        bottomRight = Vector3.Transform(bottomRight, rotation) + position;
                        bottomLeft = Vector3.Transform(bottomLeft, rotation) + position;
                        #endregion

                        // Warping comes after rotation and translation, so
                        // PlanetScreen.WarpNoProject receives each corner's final position.
                        topRight = PlanetScreen.WarpNoProject(topRight);
                        topLeft = PlanetScreen.WarpNoProject(topLeft);
                        bottomRight = PlanetScreen.WarpNoProject(bottomRight);
                        bottomLeft = PlanetScreen.WarpNoProject(bottomLeft);

                        // Uses the camera's X and Z offsets but the quad's own Y; the result
                        // drives the alpha channel below.
                        float distFromCenter = Vector3.Distance(new Vector3(position.X - Shared.cameraPlanet.cameraPosition.X, position.Y, position.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
                        float explored = 1f;
                        // Beyond 1548000, alpha falls linearly over 500000 starting at 1752000, so
                        // a distance of 2002000 gives 1 - 250000/500000 = 0.5. Nearer quads use
                        // camera height minus 0.05 instead.
                        if (distFromCenter > 1548000f)
                        {
                            explored = 1f - (distFromCenter - 1752000f) / 500000f;
                        }
                        else
                        {
                            explored = PlanetScreen.instance.cameraHeight - 0.05f;
                        }

                        Vector3 color = roads[i].color;
                        // Aquatic owners tint every segment toward blue by scaling red and green
                        // to 0.6.
                        if (Level.races[planet.originalOwner].archetype == Race.Archetype.Aquatic)
                            color *= new Vector3(0.6f, 0.6f, 1f);

                        // Unpowered segments have their alpha scaled by 0.5 plus Shared.pulse, so
                        // they follow that shared value from frame to frame.
                        if (!roads[i].powered)
                        {
                            float multiplier = 0.5f + Shared.pulse;
                            explored *= multiplier;
                        }

                        // Segments at or below 0 hp keep their red but halve green and blue, so a
                        // white segment becomes (1, 0.5, 0.5).
                        if (roads[i].hp <= 0)
                        {
                            color.Y = color.Y / 2f;
                            color.Z = color.Z / 2f;
                        }

                        Color coloring = new Color(color.X, color.Y, color.Z, explored);
                        if (roads[i].curved)
                        {
                            quadsCurved.SetQuad(curveCount2++, topRight, topLeft, bottomRight, bottomLeft, coloring, roads[i].terminal);
                        }
                        else
                        {
                            quads.SetQuad(index++, topRight, topLeft, bottomRight, bottomLeft, coloring, roads[i].terminal);
                        }
                    }

                }
            }
            

            

        }

        /// <summary>
        /// Rebuilds quads before drawing on every call, so camera-dependent positions and fading
        /// stay current. Both batches are drawn whenever either one has colour entries.
        /// </summary>
        public void Draw(List<Road> roads, Planet planet, Matrix world, Matrix view, Matrix projection)
        {
            RegenerateQuads(roads, planet);
            if (quads.Colour.Count > 0 || quadsCurved.Colour.Count > 0)
            {
                quads.Draw(world, view, projection);
                quadsCurved.Draw(world, view, projection);
            }
        }

        /// <summary>
        /// Only flags the next RegenerateQuads call to rebuild both batches' vertices; nothing
        /// changes before then.
        /// </summary>
        internal void Reset()
        {
            reset = true;
        }
    }
}
