/*
 * Draws the planet surface view's 3D layer: biosphere domes over colony and infrastructure squares
 * whose terrain differs from the owning race's first listed environment, a see-through preview of
 * a building being placed in the nearest colony, the flat hex-grid plane, resource quads and
 * combat overlays for colonies. The world wraps horizontally with a period of 9,830,400 units.
 * Objects past the half-period mark are shifted by one period when the camera sits near the
 * opposite edge, and the plane and resource quads get one extra shifted copy. Positions are
 * lowered by half the camera height, moved back by the terrain Z offset and dropped further with
 * distance to fake curvature. SetUpPlane builds the grid vertex and index arrays, and ReInitialise
 * resets the camera and zooms to a chosen target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {
        /// <summary>
        /// Draws the tooltip's building preview only when the tooltip currently holds a building
        /// and the FXAA option is switched on; otherwise nothing is drawn.
        /// </summary>
        void RenderBuildingsOnUI()
        {
            if (MainUI.tooltips.tooltip.building != null)
            {
                if (GameOptions.graphicsFXAAenabled)
                {
                    MainUI.tooltips.tooltip.DrawBuilding(planet);
                }
            }
        }

        /// <summary>
        /// Draws one biosphere dome, an opaque metal frame and then tinted glass, centred on square
        /// sq. sizeInSquares picks the footprint and alphaOverride replaces the computed fade when
        /// it is positive; passing 0 keeps the computed fade.
        /// </summary>
        void DrawBiosphere(int sizeInSquares, int sq, float alphaOverride)
        {
            // Scale grows linearly with the planet's grid size. For example, gridSize 31200 gives
            // 31200 / 31200 * 0.5 = 0.5, so the default 3000 footprint becomes 1500.
            float scale = (planet.gridSize * (1.0f / 31200)) * 0.5f;
            // Copies the hex centre so the wrap, height and offset adjustments below do not touch
            // the shared map data.
            Vector3 pos = new Vector3(planet.mapHex[sq].center.X, planet.mapHex[sq].center.Y, planet.mapHex[sq].center.Z); 

            // The thresholds are 20%, 50% and 80% of the 9,830,400 wrap period. With the camera in
            // the left fifth, a dome in the right half moves one period left. With the camera in
            // the right fifth, a dome in the left half moves one period right, so it is drawn
            // beside the camera instead of a whole world away.
            if (Shared.cameraPlanet.cameraPosition.X < 1.96608E+06f && pos.X > 4.9152E+06f)
            {
                pos.X -= 9.8304E+06f;
            }
            if (Shared.cameraPlanet.cameraPosition.X > 7.86432E+06f && pos.X < 4.9152E+06f)
            {
                pos.X += 9.8304E+06f;
            }

            // The hex centre's own Y is replaced by the terrain height scaled by 8. Subtracting
            // half the camera height and the terrain Z offset matches the translation DrawPlane
            // applies to the plane, so domes stay seated on it.
            pos.Y = planet.map[sq].heightOfTerrainUnderCenter * 8;
            pos.Y -= Shared.cameraPlanet.cameraPosition.Y / 2;
            pos.Z -= terrain.zoffset;

            // spherise it
            float distance = Vector3.Distance(new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X, 0, pos.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
            // The curvature drop grows with the square of the ground distance and with camera
            // height. For example, distance 1,600,000 gives 1.6e6² / 2.56e6 = 1,000,000, and
            // camera Y 1,300,000 gives the factor (1,300,000 - 218,278) / 1,081,722 = 1, so the
            // dome sinks 1,000,000. At camera Y 218,278 there is no drop.
            float distanceMultDown = distance * distance / 2.560000E+06f;
            distanceMultDown *= (Shared.cameraPlanet.cameraPosition.Y - 218278) / 1081722;
            pos.Y -= distanceMultDown;

            // orient it pointed at the camera
            Vector3 rot = new Vector3(0, 0, 0);

            // The camera-minus-dome offset on X and Z is shifted by one period and divided by it,
            // mapping -period..period onto 0..2. Those values are then mixed into the rotation
            // passed to Shared.DrawBuilding. For example, with the camera straight above, both
            // normalise to 1, giving rotation (0, 0, 360).
            rot = Shared.cameraPlanet.cameraPosition - pos;
            rot.X += 9.8304E+06f;
            rot.Z += 9.8304E+06f;
            rot.X /= 9.8304E+06f;
            rot.Z /= 9.8304E+06f;
            rot = new Vector3(270 + (-rot.Z * 270), 0, 90 + (rot.X * 270));

            // alpha fading
            float cHeight = cameraHeight;
            // Camera height is clamped to 0..1 before it is used as a fade base, so Math.Pow never
            // sees a negative base.
            cHeight = Math.Max(cHeight, 0);
            cHeight = Math.Min(cHeight, 1);
            float distanceFade = 1.0f;
            // Beyond ground distance 1,752,000 the fade falls linearly, reaching 0 at 2,252,000.
            // For example, at 2,002,000 the factor is 1 - 250,000 / 500,000 = 0.5.
            if (distance > 1752000)
            {
                distanceFade = 1.0f - ((distance - 1752000) / 500000.0f);
            }

            // The exponent is 0.75. For example, a clamped camera height of 0.5 gives about 0.595,
            // which is then scaled by the distance fade.
            float alpha = (float)Math.Pow(cHeight, 0.5f + 0.25f) * distanceFade;

            if (alphaOverride > 0)
                alpha = alphaOverride;

            // scale it
            float sizeX = 3000 * scale;
            float sizeY = 3000 * scale;
            // Footprint 0 is 3000 × 3000, 1 is 8000 wide by 4500 tall, and 2 is 4000 × 3000, all
            // before scale. Any other value keeps the 3000 default. The width is used for both X
            // and Z when drawing.
            if (sizeInSquares == 0)
            {
                sizeX = 3000 * scale;
                sizeY = 3000 * scale;
            }
            else if (sizeInSquares == 1)
            {
                sizeX = 8000 * scale;
                sizeY = 4500 * scale;
            }
            else if (sizeInSquares == 2)
            {
                sizeX = 4000 * scale;
                sizeY = 3000 * scale;
            }


            // draw it
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

            Shared.DrawBuilding(Shared.cameraPlanet, biosphereMetal, new Vector3(sizeX, sizeY, sizeX), alpha, pos, rot, planet, true);

            

            // Glass is drawn alpha-blended with depth writes off and back faces culled, at half
            // the dome's alpha. It blends over the frame and terrain without blocking anything
            // drawn after it.
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOff);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullCounterClockwiseSolid);

            //glass
            if (planet.environmentType == Planet.EnvironmentType.Barren)
            {
                Shared.DrawBuilding(Shared.cameraPlanet, biosphereGlassGray, new Vector3(sizeX, sizeY, sizeX), alpha * 0.5f, pos, rot, planet, true);
            }
            else if (planet.environmentType == Planet.EnvironmentType.Toxic)
            {
                Shared.DrawBuilding(Shared.cameraPlanet, biosphereGlassPurple, new Vector3(sizeX, sizeY, sizeX), alpha * 0.5f, pos, rot, planet, true);
            }
            else if (planet.environmentType == Planet.EnvironmentType.Molten)
            {
                Shared.DrawBuilding(Shared.cameraPlanet, biosphereGlassRed, new Vector3(sizeX, sizeY, sizeX), alpha * 0.5f, pos, rot, planet, true);
            }
            else 
            {
                Shared.DrawBuilding(Shared.cameraPlanet, biosphereGlass, new Vector3(sizeX, sizeY, sizeX), alpha * 0.5f, pos, rot, planet, true);
            }

            
        }

        /// <summary>
        /// Draws domes for colonies and infrastructure standing on terrain whose environment is not
        /// the first entry in the original owner's colonisable list. No domes are drawn when the
        /// planet has no original owner or that list is missing or empty.
        /// </summary>
        void RenderBiospheres()
        {
            if (planet.originalOwner < 0)
                return;

            if (Level.races[planet.originalOwner].environmentsCanPlaceColonyIn == null)
                return;

            // The environment list is copied afresh from the race only outside end-of-turn
            // processing. During an end turn, the list from the last normal frame is reused.
            if (!Shared.endingTurn && !Shared.executingEndTurnMethod )
                envs = new List<Planet.EnvironmentType>(Level.races[planet.originalOwner].environmentsCanPlaceColonyIn.ToArray());

            if (envs == null)
                return;

            if (envs.Count == 0)
                return;

            // render biospheres
            for (int i = 0; i < planet.colonies.Count; i++)
            {
                // Squares at or below 0, and within the last two entries of mapHex, are skipped,
                // so DrawBiosphere never indexes those squares.
                if (planet.colonies[i].sq <= 0)
                    continue;
                if (planet.colonies[i].sq >= planet.mapHex.Length-2)
                    continue;

                // Only the first listed environment counts as native here; a colony on any other
                // environment gets a dome, even if that environment appears later in the list.
                if (envs[0] == planet.map[planet.colonies[i].sq].environment)
                    continue;

                DrawBiosphere(0, planet.colonies[i].sq, 0);
            }

            for (int i = 0; i < planet.infrastructure.Count; i++)
            {
                if (planet.infrastructure[i].sq <= 0)
                    continue;
                if (planet.infrastructure[i].sq >= planet.mapHex.Length - 2)
                    continue;
                // Unlike colonies, infrastructure domes also require the square to be explored by
                // the player's race.
                if (!planet.map[planet.infrastructure[i].sq].isExplored[Level.myRace])
                    continue;

                if (envs[0] == planet.map[planet.infrastructure[i].sq].environment)
                    continue;

                // The building's own sizeInSquares chooses the dome footprint, while colonies
                // always use footprint 0.
                DrawBiosphere(planet.infrastructure[i].building.sizeInSquares, planet.infrastructure[i].sq, 0);
            }
        }

        /// <summary>
        /// Draws the nearest colony, and while a building is being placed, a ghost of it at the
        /// hovered colony square. It returns early when there is no nearest colony.
        /// </summary>
        void RenderBuildings()
        {
            if (colonyNearest < 0)
                return;

            #region Colony and building rendering

            // Each check runs only while the flag is still true, so later checks never dereference
            // a null planet or colony list.
            bool canRenderColony = true;

            if (canRenderColony && planet == null)
                canRenderColony = false;

            if (canRenderColony && !planet.exists)
                canRenderColony = false;

            if (canRenderColony && planet.owner != Level.myRace)
                canRenderColony = false;

            if (canRenderColony && planet.colonies == null)
                canRenderColony = false;

            if (canRenderColony && planet.colonies.Count <= colonyNearest)
                canRenderColony = false;

            if (canRenderColony && colonyNearest < 0)
                canRenderColony = false;

            if (canRenderColony && planet.colonies[colonyNearest] == null)
                canRenderColony = false;

            if (canRenderColony)
            {

                // Only the depth buffer is cleared, so the colony draws over the terrain already
                // on screen instead of being hidden by it.
                Shared.Device.Clear(ClearOptions.DepthBuffer, Color.Transparent, 1, 0);

                // The third argument is the colony square under the mouse, looked up from the
                // current mouse coordinates.
                planet.colonies[colonyNearest].Draw(colonyPlaneCentres, terrain.zoffset, GetColonySquare(MouseHandler.x, MouseHandler.y, 0));


                //Draw building to place
                Colony colony = planet.colonies[colonyNearest];
                // Reset every frame and cleared below when the ghost's squares are occupied or
                // invalid, so its value always reflects the current hover position.
                canPlaceBuildingHere = true;

                if (placingBuilding)
                {
                    if (buildingBeingPlacedSquare >= 0 && buildingBeingPlaced != null && colony != null)
                    {
                        // The list always starts with the anchor square. Buildings larger than one
                        // square add the squares returned by RecursiveHexList for their size, and
                        // the occupancy and validity checks test the whole footprint.
                        buildingBeingPlacedSquares = new List<int>();
                        buildingBeingPlacedSquares.Add(buildingBeingPlacedSquare);

                        if (buildingBeingPlaced.sizeInSquares > 0)
                        {
                            buildingBeingPlacedSquares.AddRange(Shared.RecursiveHexList(buildingBeingPlacedSquare, 13, 13, buildingBeingPlaced.sizeInSquares));
                        }

                        // The ghost's position is the colony-local plane centre plus the colony's
                        // world location.
                        Vector3 pos = colonyPlaneCentres[buildingBeingPlacedSquare] + colony.loc;

                        Vector3 posCentre = pos;
                        // Same 20%/50%/80% wrap test as for domes, so a ghost near the seam
                        // appears on the camera's side.
                        if (Shared.cameraPlanet.cameraPosition.X < 1.96608E+06f && posCentre.X > 4.9152E+06f)
                        {
                            posCentre.X -= 9.8304E+06f;
                        }
                        if (Shared.cameraPlanet.cameraPosition.X > 7.86432E+06f && posCentre.X < 4.9152E+06f)
                        {
                            posCentre.X += 9.8304E+06f;
                        }

                        // Same curvature drop as for domes, but it is folded into the offset
                        // subtracted at draw time instead of being applied to the position first.
                        float distance = Vector3.Distance(new Vector3(posCentre.X - Shared.cameraPlanet.cameraPosition.X, 0, posCentre.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
                        float distanceMultDown = distance * distance / 2.560000E+06f;
                        distanceMultDown *= (Shared.cameraPlanet.cameraPosition.Y - 218278) / 1081722;

                        float alpha = 1.0f;

                        // An occupied or invalid footprint makes the ghost draw at 0.3 alpha and
                        // blocks placement.
                        if (
                            colony.IsHexOccupied(buildingBeingPlacedSquares) ||
                            !colony.IsValidHexToPlace(buildingBeingPlacedSquares))
                        {
                            alpha = 0.3f;
                            canPlaceBuildingHere = false;
                        }

                        // When the colony planet lacks the metal to build it, the ghost is
                        // overlaid with scaffolding at half its alpha. Small scaffolding is used
                        // for footprint 0 and large for footprint 1; other sizes get no
                        // scaffolding.
                        if (buildingBeingPlaced.buildCostInMetal > planet.metalStored)
                        {
                            Shared.DrawBuilding(Shared.cameraPlanet, buildingBeingPlaced, buildingBeingPlaced.size, alpha,
                                posCentre - new Vector3(0, Shared.cameraPlanet.cameraPosition.Y / 2 + distanceMultDown, terrain.zoffset), Vector3.Zero, planet, false);

                            if (buildingBeingPlaced.sizeInSquares == 0)
                            {
                                Shared.DrawBuilding(Shared.cameraPlanet, smallscaffolding, buildingBeingPlaced.size, alpha * 0.5f,
                                posCentre - new Vector3(0, Shared.cameraPlanet.cameraPosition.Y / 2 + distanceMultDown, terrain.zoffset), Vector3.Zero, planet, false);
                            }
                            else if (buildingBeingPlaced.sizeInSquares == 1)
                            {
                                Shared.DrawBuilding(Shared.cameraPlanet, largescaffolding, buildingBeingPlaced.size, alpha * 0.5f,
                                    posCentre - new Vector3(0, Shared.cameraPlanet.cameraPosition.Y / 2 + distanceMultDown, terrain.zoffset), Vector3.Zero, planet, false);
                            }
                        }
                        else
                        {
                            Shared.DrawBuilding(Shared.cameraPlanet, buildingBeingPlaced, buildingBeingPlaced.size, alpha,
                                            posCentre - new Vector3(0, Shared.cameraPlanet.cameraPosition.Y / 2 + distanceMultDown, terrain.zoffset), Vector3.Zero, planet, false);
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Resets the planet view to its starting camera and then zooms to a target chosen by
        /// priority.
        /// </summary>
        public void ReInitialise()
        {
            imagesDirty = true;
            terrain.neverDrawn = true;
            // Camera X and Z are wrapped into one period, the height is set to 1,300,000, and the
            // pitch to about -π/2. At that height the curvature factor used for domes and ghosts
            // is exactly 1.
            Shared.cameraPlanet.cameraPosition = new Vector3(Shared.cameraPlanet.cameraPosition.X % 9830400, 1300000, Shared.cameraPlanet.cameraPosition.Z % 9830400);
            Shared.cameraPlanet.updownRot = -1.57f;
            Shared.cameraPlanet.leftrightRot = -0;
            Shared.cameraPlanet.zRot = -0;
            // Z is held between 1,613,120 and 2,325,920 before the first camera update.
            if (Shared.cameraPlanet.cameraPosition.Z < 1613120)
            {
                Shared.cameraPlanet.cameraPosition.Z = 1613120;
            }
            if (Shared.cameraPlanet.cameraPosition.Z > 2325920)
            {
                Shared.cameraPlanet.cameraPosition.Z = 2325920;
            }
            Shared.cameraPlanet.Update(false);
            // The position is zeroed before the rotations are derived from it. As a result,
            // leftrightRot becomes 2π × 0 = 0 and updownRot becomes π × 0 - π/4 = -π/4 for the
            // second update.
            Shared.cameraPlanet.cameraPosition = new Vector3(0, 0, 0);
            Shared.cameraPlanet.leftrightRot = (((float)Math.PI) * 2.0f) * ((Shared.cameraPlanet.cameraPosition.X % 9830400.0f) / 9830400.0f);
            Shared.cameraPlanet.updownRot = (((float)Math.PI)) * ((Shared.cameraPlanet.cameraPosition.Z % 9830400.0f) / 9830400.0f) - (((float)Math.PI / 2) / 2);
            Shared.cameraPlanet.zRot = 0;
            Shared.cameraPlanet.Update(false);

            drawui = true;

            if (planet != null)
            {
                // Priority order: a requested colony, then a requested deposit with a square above
                // 0, then requested infrastructure. Otherwise it zooms at level 5 to colony 0
                // while tutorials are pending, or else to the last colony. Nothing is zoomed when
                // the planet is null or has no colonies and no target.
                if (openPlanetZoomToColony != null)
                {
                    ZoomToColony(openPlanetZoomToColony);
                }
                else if (openPlanetZoomToDeposit != null && openPlanetZoomToDeposit.sq > 0)
                {
                    ZoomToLocation(planet.mapHex[openPlanetZoomToDeposit.sq].center, 5, openPlanetZoomToDeposit.sq);
                }
                else if (openPlanetZoomToInfrastructure != null)
                {
                    ZoomToInfrastructure(openPlanetZoomToInfrastructure);
                }
                else if (planet.colonies.Count > 0)
                {
                    if (TutorialPopup.tutorials.Count > 0)
                    {
                        ZoomToColony(0, 5);
                    }
                    else
                    {
                        ZoomToColony(planet.colonies.Count - 1, 5);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a grid of hexagons, one per map square, at the configured plane height. It fills
        /// six fill vertices, one centre and twelve border vertices per hex, plus line and triangle
        /// index arrays, and it prepares basicEffect.
        /// </summary>
        public void SetUpPlane()
        {
            int numGridsx = planet.numGridsx;
            int numGridsy = planet.numGridsy;

            float height = GameOptions.planetScreenPlaneHeight;
            float gridsize = planet.gridSize;


            // length = gridsize / 2 and width ≈ 0.866 × gridsize are the offsets of a pointy-top
            // hexagon with circumradius gridsize. For example, gridsize 100 gives length 50, width
            // 86.6, columnHeight 200 and columnWidth 173.2.
            float length = (float)Math.Sin(MathHelper.ToRadians(30)) * gridsize;
            float width = (float)Math.Cos(MathHelper.ToRadians(30)) * gridsize;

            float columnHeight = gridsize + (length * 2);
            float columnWidth = width * 2;

            grids = new VertexPositionColor[numGridsx * numGridsy * 6];
            centres = new VertexPositionColor[numGridsx * numGridsy];
            gridsBorder = new VertexPositionColor[numGridsx * numGridsy * 12];

            for (int i = 0; i < (numGridsx * numGridsy); i++)
            {
                // Square i lies at column i % numGridsx and row i / numGridsx. Odd rows shift
                // right by half a column. Rows step down by columnHeight - length (150 for
                // gridsize 100), so neighbouring rows overlap by one triangle's height.
                float specialW = ((i % numGridsx)) * (columnWidth) + (((i / numGridsx) % 2) * (columnWidth / 2));
                float specialH = (i / numGridsx) * (columnHeight) - ((i / numGridsx) * length);
                // The corners run from upper-left through top, upper-right, lower-right and bottom
                // to lower-left, relative to the hex's bounding-box origin.
                grids[i * 6 + 0] = new VertexPositionColor(new Vector3(0 + specialW, height, length + specialH), Color.Black);
                grids[i * 6 + 1] = new VertexPositionColor(new Vector3(width + specialW, height, 0 + specialH), Color.Black);
                grids[i * 6 + 2] = new VertexPositionColor(new Vector3(columnWidth + specialW, height, length + specialH), Color.Black);
                grids[i * 6 + 3] = new VertexPositionColor(new Vector3(columnWidth + specialW, height, columnHeight - length + specialH), Color.Black);
                grids[i * 6 + 4] = new VertexPositionColor(new Vector3(width + specialW, height, columnHeight + specialH), Color.Black);
                grids[i * 6 + 5] = new VertexPositionColor(new Vector3(0 + specialW, height, columnHeight - length + specialH), Color.Black);

                centres[i] = new VertexPositionColor(new Vector3(columnWidth / 2 + specialW, height, columnHeight / 2 + specialH), Color.Red);

                // Each of the six edges stores both of its endpoints, so shared corners appear
                // twice and vertices 2k and 2k+1 form edge k.
                gridsBorder[(i * 12) + 0] = new VertexPositionColor(new Vector3(0 + specialW, height, length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 1] = new VertexPositionColor(new Vector3(width + specialW, height, 0 + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 2] = new VertexPositionColor(new Vector3(width + specialW, height, 0 + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 3] = new VertexPositionColor(new Vector3(columnWidth + specialW, height, length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 4] = new VertexPositionColor(new Vector3(columnWidth + specialW, height, length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 5] = new VertexPositionColor(new Vector3(columnWidth + specialW, height, columnHeight - length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 6] = new VertexPositionColor(new Vector3(columnWidth + specialW, height, columnHeight - length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 7] = new VertexPositionColor(new Vector3(width + specialW, height, columnHeight + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 8] = new VertexPositionColor(new Vector3(width + specialW, height, columnHeight + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 9] = new VertexPositionColor(new Vector3(0 + specialW, height, columnHeight - length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 10] = new VertexPositionColor(new Vector3(0 + specialW, height, columnHeight - length + specialH), Color.DarkGray);
                gridsBorder[(i * 12) + 11] = new VertexPositionColor(new Vector3(0 + specialW, height, length + specialH), Color.DarkGray);
            }

            // Consecutive pairs 0-1, 1-2 through 11-0 are emitted as lines. Pairs such as 1-2 join
            // coincident duplicate corners, so only the six real edges have length.
            gridindices = new int[numGridsx * numGridsy * 24];
            for (int i = 0; i < (numGridsx * numGridsy); i++)
            {
                gridindices[i * 24 + 0] = i * 12 + 0;
                gridindices[i * 24 + 1] = i * 12 + 1;
                gridindices[i * 24 + 2] = i * 12 + 1;
                gridindices[i * 24 + 3] = i * 12 + 2;
                gridindices[i * 24 + 4] = i * 12 + 2;
                gridindices[i * 24 + 5] = i * 12 + 3;
                gridindices[i * 24 + 6] = i * 12 + 3;
                gridindices[i * 24 + 7] = i * 12 + 4;
                gridindices[i * 24 + 8] = i * 12 + 4;
                gridindices[i * 24 + 9] = i * 12 + 5;
                gridindices[i * 24 + 10] = i * 12 + 5;
                gridindices[i * 24 + 11] = i * 12 + 6;
                gridindices[i * 24 + 12] = i * 12 + 6;
                gridindices[i * 24 + 13] = i * 12 + 7;
                gridindices[i * 24 + 14] = i * 12 + 7;
                gridindices[i * 24 + 15] = i * 12 + 8;
                gridindices[i * 24 + 16] = i * 12 + 8;
                gridindices[i * 24 + 17] = i * 12 + 9;
                gridindices[i * 24 + 18] = i * 12 + 9;
                gridindices[i * 24 + 19] = i * 12 + 10;
                gridindices[i * 24 + 20] = i * 12 + 10;
                gridindices[i * 24 + 21] = i * 12 + 11;
                gridindices[i * 24 + 22] = i * 12 + 11;
                gridindices[i * 24 + 23] = i * 12 + 0;
            }

            // Four triangles fan the hexagon: (0,1,2), (0,2,3), (0,3,5) and (5,3,4) together cover
            // its whole area.
            planeIndices = new int[numGridsx * numGridsy * 12];
            for (int i = 0; i < (numGridsx * numGridsy); i++)
            {
                planeIndices[i * 12 + 0] = i * 6 + 0;
                planeIndices[i * 12 + 1] = i * 6 + 1;
                planeIndices[i * 12 + 2] = i * 6 + 2;
                planeIndices[i * 12 + 3] = i * 6 + 0;
                planeIndices[i * 12 + 4] = i * 6 + 2;
                planeIndices[i * 12 + 5] = i * 6 + 3;
                planeIndices[i * 12 + 6] = i * 6 + 0;
                planeIndices[i * 12 + 7] = i * 6 + 3;
                planeIndices[i * 12 + 8] = i * 6 + 5;
                planeIndices[i * 12 + 9] = i * 6 + 5;
                planeIndices[i * 12 + 10] = i * 6 + 3;
                planeIndices[i * 12 + 11] = i * 6 + 4;
            }

            basicEffect.VertexColorEnabled = true;
            basicEffect.World = Matrix.Identity;
            basicEffect.Projection = Shared.cameraPlanet.projection;
        }

        /// <summary>
        /// Draws the grid plane and resource quads once at their true position. When the camera is
        /// left of the half-period mark it adds one copy shifted a period left, and when right of
        /// it one copy shifted right. Exactly at the mark no copy is drawn.
        /// </summary>
        public void DrawPlane()
        {
            // The plane fades with camera height, reaching zero alpha at a height value of 0.05.
            float alpha = cameraHeight - 0.05f;

            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            planeEffect.CurrentTechnique = planeEffect.Techniques[0];
            planeEffect.Parameters["alpha"].SetValue(alpha);
            planeEffect.Parameters["scale"].SetValue((float)terrain.scale);
            planeEffect.Parameters["activated"].SetValue(activated);
            // The plane gets the same downward half-camera-height shift and Z offset as domes and
            // ghosts, so they line up with it.
            planeEffect.Parameters["worldViewProj"].SetValue(Matrix.CreateTranslation(0, -Shared.cameraPlanet.cameraPosition.Y / 2, -terrain.zoffset)
                * Shared.cameraPlanet.viewMatrix * Shared.cameraPlanet.projection);
            planeEffect.Parameters["camPos"].SetValue(Shared.cameraPlanet.cameraPosition);

            PlanePass();

            if (Shared.cameraPlanet.cameraPosition.X < 4.9152E+06f)
            {
                // For the copy, the camera position handed to the shader moves by the period with
                // the opposite sign to the geometry's translation.
                planeEffect.Parameters["camPos"].SetValue(Shared.cameraPlanet.cameraPosition + new Vector3(9.8304E+06f, 0, 0));
                planeEffect.Parameters["worldViewProj"].SetValue(Matrix.CreateTranslation(-9.8304E+06f, -Shared.cameraPlanet.cameraPosition.Y / 2, -terrain.zoffset)
                    * Shared.cameraPlanet.viewMatrix * Shared.cameraPlanet.projection);
                PlanePass();
            }
            if (Shared.cameraPlanet.cameraPosition.X > 4.9152E+06f)
            {
                planeEffect.Parameters["camPos"].SetValue(Shared.cameraPlanet.cameraPosition - new Vector3(9.8304E+06f, 0, 0));
                planeEffect.Parameters["worldViewProj"].SetValue(Matrix.CreateTranslation(9.8304E+06f, -Shared.cameraPlanet.cameraPosition.Y / 2, -terrain.zoffset)
                    * Shared.cameraPlanet.viewMatrix * Shared.cameraPlanet.projection);
                PlanePass();
            }

            SpriteBatchXNA.End();

            // Resource quads use the plane's alpha and get the same wrap copies, drawn after the
            // sprite batch is closed.
            DrawResourceQuads(alpha, Vector3.Zero);

            if (Shared.cameraPlanet.cameraPosition.X < 4.9152E+06f)
            {
                DrawResourceQuads(alpha, new Vector3(-9.8304E+06f, 0, 0));
            }
            if (Shared.cameraPlanet.cameraPosition.X > 4.9152E+06f)
            {
                DrawResourceQuads(alpha, new Vector3(9.8304E+06f, 0, 0));
            }
        }

        /// <summary>
        /// Draws combat markers for each colony: hex frames, a health bar, a troop count, a bonus
        /// rating and a shield overlay. They are shown only on planets the player does not own, or
        /// owns while contested.
        /// </summary>
        private void DrawCityQuads(float alpha, Vector3 offset)
        {
            if (planet == null)
                return;

            if (planet.owner == Level.myRace && !planet.contested)
                return;

            if (Shared.cameraPlanet == null)
                return;

            // do render

            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);


            // Quads are lowered by half the camera height, matching the plane.
            Vector3 bobble = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);

            for (int i = 0; i < planet.colonies.Count; i++)
            {
                // The colony square's neighbours come from HexList. The entries at indices 0 and 3
                // anchor the left and right markers.
                int[] hexes = Shared.HexList(planet.colonies[i].sq, planet.numGridsx, planet.numGridsy, true);

                Vector3 topCenter = planet.mapHex[planet.colonies[i].sq].center + offset;
                Vector3 left = planet.mapHex[hexes[0]].center + offset;
                Vector3 right = planet.mapHex[hexes[3]].center + offset;


                Color red = new Color(1, 0, 0, 1);
                Color orange = new Color(1, 0.5f, 0, 1);
                Color yellow = new Color(1, 1, 0, 1);
                Color green = new Color(0, 1, 0, 1);

                
                    Building shield = planet.colonies[i].shield;
                    Color colorHitpoints = Color.White;
                    int hp = 0;
                    int maxHp = 0;
                    hp = planet.colonies[i].totalHP;
                    maxHp = planet.colonies[i].maxHP;

                    // Thresholds are truncated to whole numbers. For example, maxHp 10 gives
                    // cut-offs 7, 5 and 2, so hp 7 is green, 5 yellow, 2 orange and 1 red.
                    if (hp >= (int)(maxHp * 0.75f))
                        colorHitpoints = green;
                    else if (hp >= (int)(maxHp * 0.5f))
                        colorHitpoints = yellow;
                    else if (hp >= (int)(maxHp * 0.25f))
                        colorHitpoints = orange;
                    else
                        colorHitpoints = red;

                    DrawQuadOnSurface(i, combatQuadHex, left, 1.0f, bobble, Color.White, false);
                    DrawQuadOnSurface(i, combatQuadHex, right, 1.0f, bobble, Color.White, false);

                    DrawQuadOnSurface(i, combatQuadHealthBackground, topCenter, 1.0f, bobble, Color.White, false);
                    // Only the health bar uses the fade alpha; the frames and background draw
                    // fully opaque.
                    DrawQuadOnSurface(i, combatQuadHealthRed, topCenter, alpha, bobble, colorHitpoints, false);


                    bool mouseoverColonyCentre = false;

                    // The colony counts as hovered when the mouse is over its square or any
                    // neighbour returned by HexList.
                    for (int j = 0; j < hexes.Length; j++)
                    {
                        if (hexes[j] == mouseoverHex)
                            mouseoverColonyCentre = true;
                    }
                    if (planet.colonies[i].sq == mouseoverHex)
                        mouseoverColonyCentre = true;

                    Color colorAmplifier = Color.White;
                    // The rating is a tenth of the bonus's magnitude, capped at 9. For example, 47
                    // gives 4 and 150 gives 9. Any negative bonus is forced to 0 and tinted red.
                    int amplifier = (int)(Math.Abs((float)planet.colonies[i].groundCombatBonus / 10.0f));
                    if (amplifier > 9)
                        amplifier = 9;
                    if (amplifier < 0)
                        amplifier = 0;
                    if (planet.colonies[i].groundCombatBonus < 0)
                    {
                        colorAmplifier = red;
                        amplifier = 0;
                    }
                    // The star rating is shown only when the colony is not hovered; hovering shows
                    // the numeric bonus instead.
                    if (mouseoverColonyCentre == false)
                        DrawQuadOnSurface(i, combatQuadStarRatings[amplifier], right, 1.0f, bobble, colorAmplifier, false);

                    Color colorNumber = Color.White;
                    int number = 0;
                    // Troops are clamped to 0..100 so numbersQuads is indexed only within 0..100,
                    // and any non-positive count shows as a red 0.
                    if (planet.colonies[i].groundCombatTroops >= 100)
                    {
                        number = 100;
                    }
                    else if (planet.colonies[i].groundCombatTroops < 0)
                    {
                        number = 0;
                    }
                    else
                    {
                        number = planet.colonies[i].groundCombatTroops;
                    }
                    if (planet.colonies[i].groundCombatTroops <= 0)
                    {
                        colorNumber = red;
                        number = 0;
                    }


                    DrawQuadOnSurface(i, numbersQuads[number], left, 1.0f, bobble, colorNumber, false);

                    if (mouseoverColonyCentre)
                    {
                        // The health percentage is clamped to 0..100 to index percentQuads.
                        float percent = ((float)planet.colonies[i].totalHP / (float)planet.colonies[i].maxHP);
                        int percentInt = (int)(float)(percent * 100);
                        if (percentInt >= 100)
                        {
                            percentInt = 100;
                        }
                        if (percentInt < 0)
                        {
                            percentInt = 0;
                        }
                        DrawQuadOnSurface(i, percentQuads[percentInt], topCenter, 1.0f, bobble, Color.White, false);

                        // The raw bonus is clamped to 0..100 and drawn with the same tint as the
                        // star rating, so a negative bonus shows as a red 0.
                        int amp = (int)planet.colonies[i].groundCombatBonus;
                        if (amp >= 100)
                        {
                            amp = 100;
                        }
                        if (amp < 0)
                        {
                            amp = 0;
                        }
                        DrawQuadOnSurface(i, numbersQuads[amp], right, 1.0f, bobble, colorAmplifier, false);
                    }

                    if (shield != null)
                    {
                        // Both stored and maximum energy are converted into damage points the
                        // shield could absorb, rounded up. For example, stored 30, storage 100 and
                        // 10 energy per damage give 3 of 10.
                        int addAmount = (int)Math.Ceiling((float)planet.energyStored / (float)shield.shieldEnergyPerDamage);
                        int maxAdd = (int)Math.Ceiling((float)planet.energyStorage / (float)shield.shieldEnergyPerDamage);

                        float percentCombat = (float)addAmount / (float)maxAdd;

                        // Any stored shield energy is remapped into 0.5..1, so a shield with some
                        // charge never drops below half strength. In the example above, 0.3
                        // becomes 0.65. Tutorials force 0.8.
                        if (addAmount > 0)
                        {
                            percentCombat /= 2.0f;
                            percentCombat += 0.5f;
                        }
                        if (TutorialPopup.tutorials.Count > 0)
                            percentCombat = 0.8f;

                        float mult = 1.0f;

                        if (percentCombat < 0.25f)
                        {
                            if (Shared.random.NextDouble() < Shared.pulse / 2)
                            {
                                mult = 0.75f;
                            }
                        }

                        mult *= (percentCombat * 0.5f + 0.5f);

                        // The shield overlay's alpha is percentCombat, tinted with the shared blue
                        // colour.
                        DrawQuadOnSurface(i, shieldQuad, topCenter, percentCombat, bobble, Shared.blue, false);
                    }
                }
            }
        }
    }
