/*
 * Builds, recolours, picks and draws the 13 by 13 hex grid laid over a colony, and draws the
 * planet screen's windows and status text. SetUpColonyGrid fills the shared vertex, outline, index
 * and centre arrays, which must exist before DrawColonyPlane runs. Each time DrawColonyPlane
 * draws, it first calls RefreshColonyMap, which sorts the colony's per-square statuses into lists
 * and paints them through RecolourColonySquares. GetColonySquare casts a ray from the cursor onto
 * the grid's plane and returns the nearest square, which RefreshColonyMap uses for hover and
 * building placement. The fields buildingBeingPlaced, placingBuilding and
 * buildingBeingPlacedSquare(s) are read and written here and carry placement state between draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CrashReporterDotNET;

namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {
        /// <summary>
        /// Recolours the grid for the given colony, then sets blend, depth and cull state and the
        /// effect parameters before the pass; the grid's own vertices stay around the origin and
        /// the colony's position is passed separately as offset.
        /// </summary>
        public void DrawColonyPlane(int colony)
        {
            // Colours are recomputed on every draw, so hover and placement highlights follow the
            // mouse without a separate update step.
            RefreshColonyMap(colony);
            float alpha = 1f;
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            // Depth is neither read nor written, so the translucent grid draws over the terrain
            // and does not hide what is drawn after it.
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            planeEffect.CurrentTechnique = planeEffect.Techniques[0];
            planeEffect.Parameters["alpha"].SetValue(alpha);
            planeEffect.Parameters["scale"].SetValue((float)terrain.scale);
            planeEffect.Parameters["activated"].SetValue(activated);
            planeEffect.Parameters["posinworld"].SetValue(true);
            Vector3 location = planet.colonies[colony].loc;
            // When the camera's X is below one fifth of 9.8304e+06 and the colony's X is above
            // half of it, the colony is drawn one 9.8304e+06 step lower so it appears next to the
            // camera; for example a colony at X 9.0e+06 with the camera at 1.0e+06 is drawn at
            // about -0.83e+06.
            if (Shared.cameraPlanet.cameraPosition.X < 1.96608e+06f && location.X > 4.9152e+06f)
            {
                location.X -= 9.8304e+06f;
            }
            // The mirror case: a camera beyond four fifths of the step and a colony below half
            // moves the colony one step higher.
            if (Shared.cameraPlanet.cameraPosition.X > 7.86432e+06f && location.X < 4.9152e+06f)
            {
                location.X += 9.8304e+06f;
            }
            planeEffect.Parameters["offset"].SetValue(new Vector4(location.X, location.Y, location.Z, 0f));
            // The same translation (half the camera's negated Y and the negated terrain zoffset)
            // is used by GetColonySquare, so picking and drawing line up.
            planeEffect.Parameters["worldViewProj"].SetValue(Matrix.CreateTranslation(new Vector3(0f, -Shared.cameraPlanet.cameraPosition.Y / 2f, (float)(-terrain.zoffset))) * Shared.cameraPlanet.viewMatrix * Shared.cameraPlanet.projection);
            planeEffect.Parameters["camPos"].SetValue(Shared.cameraPlanet.cameraPosition);
            ColonyPlanePass();
            // Cleared after the pass so later draws that share planeEffect don't inherit the
            // in-world positioning flag.
            planeEffect.Parameters["posinworld"].SetValue(false);
        }

        /// <summary>
        /// Sorts each of the 169 squares into one list by status, paints base colours, then shows
        /// either the footprint of the building being placed or the single square under the mouse;
        /// later RecolourColonySquares calls overwrite earlier ones for the same squares, so the
        /// order of calls decides which colour wins.
        /// </summary>
        private void RefreshColonyMap(int colonyIndex)
        {
            List<int> occupied = new List<int>();
            List<int> invisible = new List<int>();
            List<int> reserved = new List<int>();
            List<int> valid = new List<int>();
            List<int> unlockable = new List<int>();
            List<int> blueprint = new List<int>();
            // The statuses array is indexed up to 168 below, so it must hold at least 169 entries,
            // one per square of the 13 by 13 grid.
            Colony.BuildingHex.Status[] statuses = planet.colonies[colonyIndex].getBuildingHexStatus();
            for (int square = 0; square < 169; square++)
            {
                switch (statuses[square])
                {
                    case Colony.BuildingHex.Status.BLUEPRINT:
                        blueprint.Add(square);
                        break;
                    case Colony.BuildingHex.Status.INVISIBLE:
                        invisible.Add(square);
                        break;
                    case Colony.BuildingHex.Status.OCCUPIED:
                        occupied.Add(square);
                        break;
                    case Colony.BuildingHex.Status.RESERVED:
                        reserved.Add(square);
                        break;
                    case Colony.BuildingHex.Status.UNLOCKABLE:
                        unlockable.Add(square);
                        break;
                    case Colony.BuildingHex.Status.VALID:
                        valid.Add(square);
                        break;
                    // Any status not listed above is treated as invisible.
                    default:
                        invisible.Add(square);
                        break;
                }
            }
            RecolourColonySquares(invisible, HexColours.INVISIBLE, HexColours.INVISIBLE);
            RecolourColonySquares(valid, HexColours.INVISIBLE, HexColours.HEX_BORDER_LIGHTGRAY);
            RecolourColonySquares(unlockable, HexColours.HEX_CENTER_BUILDING_LOCKED, HexColours.HEX_BORDER_DARKGRAY);
            RecolourColonySquares(reserved, HexColours.HEX_CENTER_BUILDING_RESERVED, HexColours.INVISIBLE);
            RecolourColonySquares(blueprint, HexColours.HEX_CENTER_BUILDING_BLUEPRINT, HexColours.HEX_BORDER_BLUE);
            // Placement mode is switched off whenever there is no building to place, so a stale
            // flag never reaches the placement branch.
            if (buildingBeingPlaced == null)
            {
                placingBuilding = false;
            }
            if (placingBuilding && buildingBeingPlaced != null)
            {
                // While placing, occupied squares show as invalid and valid squares as valid,
                // before the footprint is painted over them.
                RecolourColonySquares(occupied, HexColours.HEX_CENTER_BUILDING_INVALID, HexColours.HEX_BORDER_DARKGRAY);
                RecolourColonySquares(valid, HexColours.HEX_CENTER_BUILDING_VALID, HexColours.HEX_BORDER_DARKGRAY);
                int hoveredSquare = GetColonySquare(MouseHandler.x, MouseHandler.y);
                // The hovered square becomes the anchor; the footprint is the anchor plus the
                // squares Shared.RecursiveHexList returns for a 13 by 13 grid and the building's
                // sizeInSquares, and a size of zero leaves just the anchor.
                buildingBeingPlacedSquare = hoveredSquare;
                buildingBeingPlacedSquares = new List<int>();
                buildingBeingPlacedSquares.Add(buildingBeingPlacedSquare);
                if (buildingBeingPlaced.sizeInSquares > 0)
                    buildingBeingPlacedSquares.AddRange(Shared.RecursiveHexList(buildingBeingPlacedSquare, 13, 13, buildingBeingPlaced.sizeInSquares));
                // A copy is filtered so buildingBeingPlacedSquares keeps the full footprint while
                // only the copy is recoloured.
                List<int> footprint = new List<int>(buildingBeingPlacedSquares);
                bool placementValid = true;
                // Any footprint square missing from the valid list makes the whole placement
                // invalid; index is stepped back after each RemoveAt so the element that slides
                // into the freed slot is still checked.
                for (int index = 0; index < footprint.Count; index++)
                {
                    if (!valid.Contains(footprint[index]))
                    {
                        placementValid = false;
                    }
                    else if (reserved.Contains(footprint[index]))
                    {
                        footprint.RemoveAt(index--);
                    }
                    else if (invisible.Contains(footprint[index]))
                    {
                        footprint.RemoveAt(index--);
                    }
                    else if (unlockable.Contains(footprint[index]))
                    {
                        footprint.RemoveAt(index--);
                    }
                }
                // The footprint is painted last, so its hover colour overrides the valid and
                // invalid colours set above; a square of -99 or outside the grid is skipped by
                // RecolourColonySquares.
                if (placementValid)
                {
                    RecolourColonySquares(footprint, HexColours.HEX_CENTER_BUILDING_VALID_HOVER, HexColours.HEX_BORDER_LIGHTGRAY);
                }
                else
                {
                    RecolourColonySquares(footprint, HexColours.HEX_CENTER_BUILDING_INVALID_HOVER, HexColours.HEX_BORDER_LIGHTGRAY);
                }
            }
            else
            {
                // Outside placement, occupied and valid squares share the inactive colour and only
                // the hovered square stands out.
                RecolourColonySquares(occupied, HexColours.HEX_CENTER_BUILDING_INACTIVE, HexColours.HEX_BORDER_LIGHTGRAY);
                RecolourColonySquares(valid, HexColours.HEX_CENTER_BUILDING_INACTIVE, HexColours.HEX_BORDER_LIGHTGRAY);
                List<int> hovered = new List<int>();
                hovered.Add(GetColonySquare(MouseHandler.x, MouseHandler.y));
                // No highlight is drawn on an invisible square, so hovering off the visible part
                // of the grid shows nothing.
                if (!invisible.Contains(hovered[0]))
                {
                    RecolourColonySquares(hovered, HexColours.HEX_CENTER_BUILDING_RESERVED, HexColours.HEX_BORDER_LIGHTGRAY);
                }
                // -99 marks that no anchor is chosen; it lies outside the grid, so
                // RecolourColonySquares ignores it.
                buildingBeingPlacedSquare = -99;
                buildingBeingPlacedSquares = new List<int>();
            }
        }

        /// <summary>
        /// Returns the grid square under the screen point: 0 when the planet, its ownership or the
        /// colony at colonyNearest fails any check, otherwise the index of the centre nearest to
        /// where the cursor ray meets the horizontal plane, or -99 when colonyPlaneCentres is
        /// empty.
        /// </summary>
        private int GetColonySquare(int x, int y)
        {
            if (planet == null)
            {
                return 0;
            }
            else if (!planet.exists)
            {
                return 0;
            }
            else if (!(planet.owner == Level.myRace))
            {
                return 0;
            }
            else if (planet.colonies == null)
            {
                return 0;
            }
            else if (!(planet.colonies.Count > colonyNearest))
            {
                return 0;
            }
            else if (planet.colonies[colonyNearest] == null)
            {
                return 0;
            }
            else
            {
                // The world matrix adds the colony's location to the drawing translation, so
                // unprojected points come back in the grid's own coordinates, where
                // colonyPlaneCentres live.
                Matrix world = Matrix.CreateTranslation(new Vector3(0f, -Shared.cameraPlanet.cameraPosition.Y / 2f, (float)(-terrain.zoffset)) + planet.colonies[colonyNearest].loc);
                // Two unprojections far apart in depth give two points on the cursor's line of
                // sight; their difference is the ray direction.
                Vector3 nearPoint = Shared.cameraPlanet.Viewport.Unproject(new Vector3((float)x, (float)y, -1e+07f), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, world);
                Vector3 farPoint = Shared.cameraPlanet.Viewport.Unproject(new Vector3((float)x, (float)y, 1e+07f), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, world);
                Vector3 direction = farPoint - nearPoint;
                Ray ray = new Ray(nearPoint, direction);
                // Plane with an upward normal and distance 0, the height at which SetUpColonyGrid
                // builds the centres.
                Plane plane = new Plane(Vector3.Up, 0f);
                Vector3 hit = Shared.GetRayPlaneIntersectionPoint(ray, plane);
                Vector3 wrap = new Vector3(9.8304e+06f, 0f, 0f);
                float distance;
                float nearestDistance = float.MaxValue;
                int nearestSquare = -99;
                // Strict less-than keeps the lowest index on a tie.
                for (int square = 0; square < colonyPlaneCentres.Length; square++)
                {
                    distance = Vector3.Distance(hit, colonyPlaneCentres[square]);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestSquare = square;
                    }
                }
                // The same search is repeated with every centre shifted by plus and then minus
                // 9.8304e+06 in X, so a hit on the other side of that step still resolves to the
                // matching square.
                for (int square = 0; square < colonyPlaneCentres.Length; square++)
                {
                    distance = Vector3.Distance(hit, colonyPlaneCentres[square] + wrap);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestSquare = square;
                    }
                }
                for (int square = 0; square < colonyPlaneCentres.Length; square++)
                {
                    distance = Vector3.Distance(hit, colonyPlaneCentres[square] - wrap);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestSquare = square;
                    }
                }
                return nearestSquare;
            }
        }

        /// <summary>
        /// Same as the two-argument overload, but intersects a plane built from Vector3.Up and
        /// yValueOverride and raises each centre by yValueOverride in Y before measuring distances.
        /// </summary>
        private int GetColonySquare(int x, int y, float yValueOverride)
        {
            if (planet == null)
            {
                return 0;
            }
            else if (!planet.exists)
            {
                return 0;
            }
            else if (!(planet.owner == Level.myRace))
            {
                return 0;
            }
            else if (planet.colonies == null)
            {
                return 0;
            }
            else if (!(planet.colonies.Count > colonyNearest))
            {
                return 0;
            }
            else if (planet.colonies[colonyNearest] == null)
            {
                return 0;
            }
            else
            {
                Matrix world = Matrix.CreateTranslation(new Vector3(0f, -Shared.cameraPlanet.cameraPosition.Y / 2f, (float)(-terrain.zoffset)) + planet.colonies[colonyNearest].loc);
                Vector3 nearPoint = Shared.cameraPlanet.Viewport.Unproject(new Vector3((float)x, (float)y, -1e+07f), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, world);
                Vector3 farPoint = Shared.cameraPlanet.Viewport.Unproject(new Vector3((float)x, (float)y, 1e+07f), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, world);
                Vector3 direction = farPoint - nearPoint;
                Ray ray = new Ray(nearPoint, direction);
                Plane plane = new Plane(Vector3.Up, yValueOverride);
                Vector3 hit = Shared.GetRayPlaneIntersectionPoint(ray, plane);
                float distance;
                float nearestDistance = float.MaxValue;
                int nearestSquare = -99;
                for (int square = 0; square < colonyPlaneCentres.Length; square++)
                {
                    distance = Vector3.Distance(hit, colonyPlaneCentres[square] + new Vector3(0f, yValueOverride, 0f));
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestSquare = square;
                    }
                }
                for (int square = 0; square < colonyPlaneCentres.Length; square++)
                {
                    distance = Vector3.Distance(hit, colonyPlaneCentres[square] + new Vector3(9.8304e+06f, yValueOverride, 0f));
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestSquare = square;
                    }
                }
                for (int square = 0; square < colonyPlaneCentres.Length; square++)
                {
                    distance = Vector3.Distance(hit, colonyPlaneCentres[square] + new Vector3(-9.8304e+06f, yValueOverride, 0f));
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestSquare = square;
                    }
                }
                return nearestSquare;
            }
        }

        /// <summary>
        /// Each square owns six consecutive entries in both colonyPlaneVertices and colonyLines, so
        /// square n uses entries 6n to 6n+5; square 14, for example, covers 84 to 89.
        /// </summary>
        private void RecolourColonySquares(List<int> whichSquares, Color square, Color border)
        {
            for (int index = 0; index < whichSquares.Count; index++)
            {
                // Indices below zero or at or past the square count (vertex count divided by six)
                // are skipped, which lets -99 and other out-of-range values pass through without
                // error.
                if (whichSquares[index] >= 0 && whichSquares[index] < colonyPlaneVertices.Length / 6)
                {
                    // The fill colour goes on all six corners, so the hex is filled flat.
                    colonyPlaneVertices[whichSquares[index] * 6].Color = square;
                    colonyPlaneVertices[whichSquares[index] * 6 + 1].Color = square;
                    colonyPlaneVertices[whichSquares[index] * 6 + 2].Color = square;
                    colonyPlaneVertices[whichSquares[index] * 6 + 3].Color = square;
                    colonyPlaneVertices[whichSquares[index] * 6 + 4].Color = square;
                    colonyPlaneVertices[whichSquares[index] * 6 + 5].Color = square;
                    // The border colour goes on the matching six outline vertices.
                    colonyLines[whichSquares[index] * 6].Color = border;
                    colonyLines[whichSquares[index] * 6 + 1].Color = border;
                    colonyLines[whichSquares[index] * 6 + 2].Color = border;
                    colonyLines[whichSquares[index] * 6 + 3].Color = border;
                    colonyLines[whichSquares[index] * 6 + 4].Color = border;
                    colonyLines[whichSquares[index] * 6 + 5].Color = border;
                }
            }
        }

        /// <summary>
        /// Builds a 13 by 13 grid of flat hexes at height 0: six corner vertices for the fill, six
        /// matching outline vertices, one centre per square for picking, and index lists for
        /// outline segments and fill triangles.
        /// </summary>
        public void SetUpColonyGrid()
        {
            int columns = 13;
            int rows = 13;
            float height = 0f;
            float side = 4000f;
            // With a side of 4000, halfSide is sin 30° × 4000 = 2000 and halfWidth is cos 30° ×
            // 4000 ≈ 3464.1, so a hex is 8000 tall in Z and about 6928.2 wide in X.
            float halfSide = (float)Math.Sin((double)MathHelper.ToRadians(30f)) * side;
            float halfWidth = (float)Math.Cos((double)MathHelper.ToRadians(30f)) * side;
            float hexHeight = side + 2f * halfSide;
            float hexWidth = 2f * halfWidth;
            Vector3 step = new Vector3(hexHeight, 0f, hexWidth);
            // origin works out to (-(8000 × 13)/2 + 8000, 0, -(6928.2 × 13)/2 + 6928.2) ≈ (-44000,
            // 0, -38105.1).
            Vector3 origin = new Vector3(-(hexHeight * columns) / 2f, 0f, -(hexWidth * rows) / 2f) + step;
            colonyPlaneVertices = new VertexPositionColor[columns * rows * 6];
            colonyLines = new VertexPositionColor[columns * rows * 6];
            colonyPlaneCentres = new Vector3[columns * rows];
            for (int square = 0; square < columns * rows; square++)
            {
                // Column is square % 13 and row is square / 13; odd rows shift half a hex in X and
                // rows sit 6000 apart in Z (8000 less 2000) so they interlock; for square 14,
                // column 1 and row 1, offsetX ≈ 6928.2 + 3464.1 = 10392.3 and offsetZ = 6000.
                float offsetX = square % columns * hexWidth + square / columns % 2 * hexWidth / 2f;
                float offsetZ = square / columns * (hexHeight - halfSide);
                // Corners run around the hex in order, with the points at Z offsetZ (corner 1) and
                // hexHeight + offsetZ (corner 4); both index lists below depend on this order.
                colonyPlaneVertices[square * 6] = new VertexPositionColor(origin + new Vector3(0f + offsetX, height, halfSide + offsetZ), Color.Black);
                colonyPlaneVertices[square * 6 + 1] = new VertexPositionColor(origin + new Vector3(halfWidth + offsetX, height, 0f + offsetZ), Color.Black);
                colonyPlaneVertices[square * 6 + 2] = new VertexPositionColor(origin + new Vector3(hexWidth + offsetX, height, halfSide + offsetZ), Color.Black);
                colonyPlaneVertices[square * 6 + 3] = new VertexPositionColor(origin + new Vector3(hexWidth + offsetX, height, hexHeight - halfSide + offsetZ), Color.Black);
                colonyPlaneVertices[square * 6 + 4] = new VertexPositionColor(origin + new Vector3(halfWidth + offsetX, height, hexHeight + offsetZ), Color.Black);
                colonyPlaneVertices[square * 6 + 5] = new VertexPositionColor(origin + new Vector3(0f + offsetX, height, hexHeight - halfSide + offsetZ), Color.Black);
                // The centre sits half a hex in from the same offsets and is what GetColonySquare
                // measures against.
                colonyPlaneCentres[square] = origin + new Vector3(hexWidth / 2f + offsetX, 0f, hexHeight / 2f + offsetZ);
                colonyLines[square * 6] = new VertexPositionColor(origin + new Vector3(0f + offsetX, height, halfSide + offsetZ), Color.DarkGray);
                colonyLines[square * 6 + 1] = new VertexPositionColor(origin + new Vector3(halfWidth + offsetX, height, 0f + offsetZ), Color.DarkGray);
                colonyLines[square * 6 + 2] = new VertexPositionColor(origin + new Vector3(hexWidth + offsetX, height, halfSide + offsetZ), Color.DarkGray);
                colonyLines[square * 6 + 3] = new VertexPositionColor(origin + new Vector3(hexWidth + offsetX, height, hexHeight - halfSide + offsetZ), Color.DarkGray);
                colonyLines[square * 6 + 4] = new VertexPositionColor(origin + new Vector3(halfWidth + offsetX, height, hexHeight + offsetZ), Color.DarkGray);
                colonyLines[square * 6 + 5] = new VertexPositionColor(origin + new Vector3(0f + offsetX, height, hexHeight - halfSide + offsetZ), Color.DarkGray);
            }
            // Twelve indices per square form six segments, one per edge, each a pair of
            // neighbouring corners, with the last pair closing back to corner 0.
            colonyLineIndices = new int[columns * rows * 12];
            for (int square = 0; square < columns * rows; square++)
            {
                colonyLineIndices[square * 12] = square * 6;
                colonyLineIndices[square * 12 + 1] = square * 6 + 1;
                colonyLineIndices[square * 12 + 2] = square * 6 + 1;
                colonyLineIndices[square * 12 + 3] = square * 6 + 2;
                colonyLineIndices[square * 12 + 4] = square * 6 + 2;
                colonyLineIndices[square * 12 + 5] = square * 6 + 3;
                colonyLineIndices[square * 12 + 6] = square * 6 + 3;
                colonyLineIndices[square * 12 + 7] = square * 6 + 4;
                colonyLineIndices[square * 12 + 8] = square * 6 + 4;
                colonyLineIndices[square * 12 + 9] = square * 6 + 5;
                colonyLineIndices[square * 12 + 10] = square * 6 + 5;
                colonyLineIndices[square * 12 + 11] = square * 6;
            }
            // Twelve indices per square form four triangles, (0,1,2), (0,2,3), (0,3,5) and
            // (5,3,4), which cover the hex with no centre vertex.
            colonyPlaneIndices = new int[columns * rows * 12];
            for (int square = 0; square < columns * rows; square++)
            {
                colonyPlaneIndices[square * 12] = square * 6;
                colonyPlaneIndices[square * 12 + 1] = square * 6 + 1;
                colonyPlaneIndices[square * 12 + 2] = square * 6 + 2;
                colonyPlaneIndices[square * 12 + 3] = square * 6;
                colonyPlaneIndices[square * 12 + 4] = square * 6 + 2;
                colonyPlaneIndices[square * 12 + 5] = square * 6 + 3;
                colonyPlaneIndices[square * 12 + 6] = square * 6;
                colonyPlaneIndices[square * 12 + 7] = square * 6 + 3;
                colonyPlaneIndices[square * 12 + 8] = square * 6 + 5;
                colonyPlaneIndices[square * 12 + 9] = square * 6 + 5;
                colonyPlaneIndices[square * 12 + 10] = square * 6 + 3;
                colonyPlaneIndices[square * 12 + 11] = square * 6 + 4;
            }
        }

        /// <summary>
        /// Draws each stat window that is open or still animating, then, unless only the
        /// stencillable parts are wanted, stacks the planet's status lines below MainUI.line.
        /// </summary>
        public void DrawUI(bool justStencillableParts)
        {
            if (resourceWindow.animating || resourceWindow.activated)
            {
                resourceWindow.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            }
            if (colonyWindow.animating || colonyWindow.activated)
            {
                colonyWindow.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            }
            if (hostileWindow.animating || hostileWindow.activated)
            {
                hostileWindow.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            }
            if (globalWindow.animating || globalWindow.activated)
            {
                globalWindow.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            }
            if (infrastructureStatWindow.animating || infrastructureStatWindow.activated)
            {
                infrastructureStatWindow.Draw(Color.White, GameOptions.uiColour, justStencillableParts);
            }
            if (!justStencillableParts)
            {
                // Immediate mode, so each text draw goes out in call order.
                SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
                Vector4 redVector = Shared.red.ToVector4();
                // Alpha and the red channel are moved halfway toward 1, so an alpha of 0.5 becomes
                // 0.75, and the alpha is then scaled by MainUI.taskbarAlpha.
                redVector.W = redVector.W / 2f + 0.5f;
                redVector.X = redVector.X / 2f + 0.5f;
                redVector.W *= MainUI.taskbarAlpha;
                Color warningColour = new Color(redVector);
                // The same treatment for blue gives the colour of the temporal lines.
                Vector4 blueVector = Shared.blue.ToVector4();
                blueVector.W = blueVector.W / 2f + 0.5f;
                blueVector.X = blueVector.X / 2f + 0.5f;
                blueVector.W *= MainUI.taskbarAlpha;
                Color temporalColour = new Color(blueVector);
                // With uiScale 1 the text starts at (50, bottom of MainUI.line + 50); the int
                // casts truncate each scaled value to whole pixels.
                Vector2 textPosition = new Vector2((float)(int)(50f * Shared.uiScale), (float)(MainUI.line.bounds.Bottom + (int)(50f * Shared.uiScale)));
                if (planet.contested)
                {
                    Shared.DrawText(18f, true, "PLANET CONTESTED!", textPosition, warningColour, Shared.CentreAxis.none, true);
                    // Each line shown moves the next down by 100 scaled pixels, so only the lines
                    // that apply take space and no gaps are left.
                    textPosition += new Vector2(0f, (float)(int)(100f * Shared.uiScale));
                }
                if (planet.underCivilianControl)
                {
                    Shared.DrawText(18f, true, "Under Civilian Control", textPosition, warningColour, Shared.CentreAxis.none, true);
                    textPosition += new Vector2(0f, (float)(int)(100f * Shared.uiScale));
                }
                if (planet.temporalAcceleration > 0)
                {
                    Shared.DrawText(18f, true, "Temporal Acceleration!", textPosition, temporalColour, Shared.CentreAxis.none, true);
                    textPosition += new Vector2(0f, (float)(int)(100f * Shared.uiScale));
                }
                if (planet.temporalFreeze > 0)
                {
                    // The freeze line also shows the remaining turns from temporalFreeze.
                    Shared.DrawText(18f, true, "Temporal Freeze! (" + planet.temporalFreeze + " turns)", textPosition, temporalColour, Shared.CentreAxis.none, true);
                    textPosition += new Vector2(0f, (float)(int)(100f * Shared.uiScale));
                }
            }
        }
    }
}
