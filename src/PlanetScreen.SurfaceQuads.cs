/*
 * Draws the planet screen's surface overlays: deposit icons, built and preview roads, building
 * status icons, the hex grid, and orbital tracks for ships. The hex grid colours are blended in by
 * the MergeHexColour overloads. Deposit and status icons share one placement recipe. A point is
 * lowered by the square of its distance from the spot below the camera, scaled by camera height,
 * then tilted and faded by distance and low altitude. WarpNoProject applies the same lowering to
 * any point after choosing the wrapped copy nearest the camera. The MergeHexColour overloads write
 * into the grids and gridsBorder vertex arrays, which PlanePass submits to the device, so colour
 * changes show on the next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {
        #region Planet

        /// <summary>
        /// Draws one icon quad for each deposit the player's race can see, in two passes. The first
        /// pass filters planet.deposits into a list. The second places, tilts, fades and tints a
        /// quad for each entry and picks the icon by deposit type. The alpha argument scales every
        /// icon's opacity, and offset is added to each hex centre before placement.
        /// </summary>
        private void DrawResourceQuads(float alpha, Vector3 offset)
        {
            // Blend, depth and cull states are set once here for all deposit icons, and every Draw
            // below relies on them. With culling off, a tilted quad still shows from either side.
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            // Every quad is translated down by half the camera height. DrawInfrastructureQuads
            // builds the same vector and passes it to DrawQuadOnSurface as camCorrect.
            Vector3 correctWrap = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);

            List<Deposit> visible = new List<Deposit>();

            for (int i = 0; i < planet.deposits.Count; i++)
            {
                int infraSqInThisSquare = -1;

                // A deposit is dropped when it is hidden from Level.myRace, destroyed, or on a map
                // square that race has not explored.
                if (planet.deposits[i].hidden[Level.myRace] || planet.deposits[i].destroyed || !planet.map[planet.deposits[i].sq].isExplored[Level.myRace])
                    continue;

                bool territory = false;

                for (int j = 0; j < planet.infrastructure.Count; j++)
                {
                    if (planet.infrastructure[j].sq == planet.deposits[i].sq)
                    {
                        infraSqInThisSquare = j;
                    }
                    if (planet.infrastructure[j].territory.Contains(planet.deposits[i].sq))
                    {
                        territory = true;
                    }
                }

                visible.Add(planet.deposits[i]);
            }

            for (int i = 0; i < visible.Count; i++)
            {
                // The placement below matches DrawQuadOnSurface step for step, so a change to the
                // curve, tilt or fade has to be made in both places to keep deposit and building
                // icons aligned.
                Vector3 depPos = planet.mapHex[visible[i].sq].center + offset;
                // dd is the distance from the point below the camera at Y zero, so pos.Y counts
                // toward it as well as the X and Z offsets.
                float dd = Vector3.Distance(new Vector3(depPos.X - Shared.cameraPlanet.cameraPosition.X, depPos.Y, depPos.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
                // The drop grows with the square of that distance: dd = 16000 gives 16000² /
                // 2560000 = 100 units before the altitude factor is applied.
                float d = (dd * dd / 2560000);
                // ffreq1 rises linearly from 0 at camera height 218278 to 1 at 1300000. It is
                // forced to 0 below 218278, so low cameras get no drop and no tilt, and it is not
                // capped above 1300000. For camera Y = 759139 it is 540861 / 1081722 = 0.5, which
                // halves the example drop to 50.
                float ffreq1 = (Shared.cameraPlanet.cameraPosition.Y - 218278) / (1300000 - 218278);
                if (Shared.cameraPlanet.cameraPosition.Y < 218278)
                    ffreq1 = 0;
                d *= ffreq1;
                depPos.Y -= d;
                depPos.Z -= terrain.zoffset;

                Vector3 rot = new Vector3(0, 0, 0);
                // The tilt comes from the camera-to-icon vector scaled by the same altitude factor
                // and 0.8. Icons therefore stay flat when ffreq1 is 0 and lean further as the
                // camera climbs.
                rot = Shared.cameraPlanet.cameraPosition - depPos;
                rot *= ffreq1 * 0.8f;
                // Adding 400*24576 = 9830400 before the modulo keeps the remainder non-negative
                // for scaled offsets down to −9830400, because C# % keeps the sign of the
                // dividend. Dividing by the same span turns X and Z into a fraction of a turn.
                // Example: an X difference of 2457600 with ffreq1 0.5 scales to 983040, is still
                // 983040 after the wrap, and becomes 0.1.
                rot.X += 400 * 24576;
                rot.Z += 400 * 24576;
                rot.X %= 400 * 24576;
                rot.Z %= 400 * 24576;
                rot.X /= 400 * 24576;
                rot.Z /= 400 * 24576;

                // The Z fraction becomes a negated rotation about X, and the X fraction a rotation
                // about Z, each times 360 degrees. The example fraction 0.1 gives 36 degrees about
                // Z. The Y rotation is always zero.
                rot = new Vector3(-rot.Z * 360, 0, rot.X * 360);
                rot = new Vector3(MathHelper.ToRadians(rot.X), MathHelper.ToRadians(rot.Y), MathHelper.ToRadians(rot.Z));

                float fade = 1;

                // Beyond dd 1752000 the icon fades linearly to 0 at dd 2000000: dd = 1876000 gives
                // 1 − 124000 / 248000 = 0.5. Past 2000000 fade goes below zero.
                if (dd > 1752000)
                {
                    fade = 1 - ((dd - 1752000) / (2000000 - 1752000));
                }
                // Below camera height 80000 this assignment replaces the distance fade rather than
                // multiplying it. Y 50000 gives 1 − 30000 / 60000 = 0.5, and Y 20000 gives 0.
                if (Shared.cameraPlanet.cameraPosition.Y < 80000f)
                {
                    fade = 1 - ((80000 - (Shared.cameraPlanet.cameraPosition.Y)) / 60000);
                }

                Matrix worldMatrix = Matrix.CreateRotationX(rot.X) * Matrix.CreateRotationY(rot.Y) * Matrix.CreateRotationZ(rot.Z);
                // With XNA's row-vector order, the quad is scaled to 1000 first, then tilted about
                // its own centre, then moved to the lowered position plus correctWrap.
                Matrix modelSpace = Matrix.CreateScale(1000) *
                worldMatrix *   // Rotation
                Matrix.CreateTranslation(depPos + correctWrap); // Translation

                // The default tint is white. Deposits the player's race cannot access get the red
                // tint (1, 0.1, 0.1), and this also applies when the unknown icon is drawn.
                Vector3 col = new Vector3(1, 1, 1);

                if (!visible[i].accessible[Level.myRace])
                {
                    col = new Vector3(1, 0.1f, 0.1f);
                }
                // An unknown deposit gets the unknown icon whatever its type, so the type checks
                // below are reached only for known deposits.
                if (!visible[i].known[Level.myRace])
                {
                    // Each icon Quad is one object reused for every deposit of its kind. Alpha is
                    // therefore written right before each Draw, or the previous deposit's value
                    // would still be in place.
                    unknownIconQuad.Alpha = alpha * fade;
                    unknownIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }

                // Each branch ends in continue, so at most one icon is drawn per deposit, and a
                // type with no branch here draws nothing. Several types share an icon. Ore and
                // OreDepleted use the mineral quad, the three ruins types use the ancient ruins
                // quad, and CrashedShip and ExcavatedShip use the crashed ship quad.
                if (visible[i].type == Deposit.DepositType.Invalid)
                {
                    errorIconQuad.Alpha = alpha * fade;
                    errorIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }

                if (visible[i].type == Deposit.DepositType.Ore)
                {
                    mineralIconQuad.Alpha = alpha * fade;
                    mineralIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.OreDepleted)
                {
                    mineralIconQuad.Alpha = alpha * fade;
                    mineralIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.AncientRuins)
                {
                    ancientruinsIconQuad.Alpha = alpha * fade;
                    ancientruinsIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.ExcavatedRuins)
                {
                    ancientruinsIconQuad.Alpha = alpha * fade;
                    ancientruinsIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.ExcavatedRuins2)
                {
                    ancientruinsIconQuad.Alpha = alpha * fade;
                    ancientruinsIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }

                if (visible[i].type == Deposit.DepositType.Coal)
                {
                    coalIconQuad.Alpha = alpha * fade;
                    coalIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.CrashedShip)
                {
                    crashedshipIconQuad.Alpha = alpha * fade;
                    crashedshipIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.ExcavatedShip)
                {
                    crashedshipIconQuad.Alpha = alpha * fade;
                    crashedshipIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Crystals)
                {
                    crystalsIconQuad.Alpha = alpha * fade;
                    crystalsIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Food)
                {
                    foodIconQuad.Alpha = alpha * fade;
                    foodIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Cactus)
                {
                    cactusIconQuad.Alpha = alpha * fade;
                    cactusIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.GoldDeposits)
                {
                    golddepositsIconQuad.Alpha = alpha * fade;
                    golddepositsIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Research)
                {
                    researchIconQuad.Alpha = alpha * fade;
                    researchIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Uranium)
                {
                    uraniumIconQuad.Alpha = alpha * fade;
                    uraniumIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.GeothermalVent)
                {
                    geothermalIconQuad.Alpha = alpha * fade;
                    geothermalIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.CoffeeBeans)
                {
                    coffeebeanIconQuad.Alpha = alpha * fade;
                    coffeebeanIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Fish)
                {
                    fishIconQuad.Alpha = alpha * fade;
                    fishIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.CoralMetal)
                {
                    coralIconQuad.Alpha = alpha * fade;
                    coralIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.GasMethane)
                {
                    gasMethaneIconQuad.Alpha = alpha * fade;
                    gasMethaneIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.GasAmmonia)
                {
                    gasAmmoniaIconQuad.Alpha = alpha * fade;
                    gasAmmoniaIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.GasXenon)
                {
                    gasXenonIconQuad.Alpha = alpha * fade;
                    gasXenonIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Helium3)
                {
                    heliumIconQuad.Alpha = alpha * fade;
                    heliumIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.LandAnimals)
                {
                    landanimalsIconQuad.Alpha = alpha * fade;
                    landanimalsIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Osmium)
                {
                    osmiumIconQuad.Alpha = alpha * fade;
                    osmiumIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }
                if (visible[i].type == Deposit.DepositType.Neodymium)
                {
                    neodymiumIconQuad.Alpha = alpha * fade;
                    neodymiumIconQuad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, col);
                    continue;
                }

            }
        }

        /// <summary>
        /// Draws road networks, an optional road preview and status icons over buildings. All of
        /// this runs while holding the lock on planet.roads, so code that also locks that list
        /// waits until drawing finishes. Each road handler receives the full road list and is
        /// called only when at least one matching road exists and the handler is not null.
        /// </summary>
        private void DrawInfrastructureQuads(float alpha, Vector3 offset)
        {
            lock (planet.roads)
            {
                GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                Vector3 correctWrap = new Vector3(0, -Shared.cameraPlanet.cameraPosition.Y / 2, 0);

                int st = 0;
                int st2 = 0;
                int st3 = 0;
                int st4 = 0;
                int st5 = 0;
                if (planet == null)
                    return;
                if (planet.roads == null)
                    return;
                if (Shared.cameraPlanet == null)
                    return;

                // One pass counts roads by type. st3 counts roads on Ocean squares whatever their
                // type, and it is what triggers the tube handler. The length check before indexing
                // planet.map keeps an out-of-range square from throwing.
                for (int i = 0; i < planet.roads.Count; i++)
                {
                    if (planet.roads[i].type == Road.RoadType.Road)
                        st += 1;
                    if (planet.roads[i].type == Road.RoadType.Railway)
                        st2 += 1;
                    if (planet.map.Length > planet.roads[i].sq && planet.map[planet.roads[i].sq].environment == Planet.EnvironmentType.Ocean)
                        st3 += 1;
                    if (planet.roads[i].type == Road.RoadType.UnderGround)
                        st4 += 1;
                    if (planet.roads[i].type == Road.RoadType.Teleporter)
                        st5 += 1;
                }
                if (st > 0)
                {
                    if (roadHandler != null)
                        roadHandler.Draw(planet.roads, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (st2 > 0)
                {
                    if (roadHandlerRailway != null)
                        roadHandlerRailway.Draw(planet.roads, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (st3 > 0)
                {
                    if (roadHandlerTube != null)
                        roadHandlerTube.Draw(planet.roads, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (st4 > 0)
                {
                    if (roadHandlerUnderground != null)
                        roadHandlerUnderground.Draw(planet.roads, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (st5 > 0)
                {
                    if (roadHandlerTeleporter != null)
                        roadHandlerTeleporter.Draw(planet.roads, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }

                // ghostRoad is drawn by the ghost handler that matches ghostRoadType. SealedTube
                // selects the ghost tube handler here, while the tube handler for built roads
                // depends on ocean squares instead.
                if (ghostRoad != null && ghostRoadType == Road.RoadType.Road)
                {
                    if (ghostroadHandler != null)
                        ghostroadHandler.Draw(ghostRoad, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (ghostRoad != null && ghostRoadType == Road.RoadType.Railway)
                {
                    if (ghostroadHandlerRailway != null)
                        ghostroadHandlerRailway.Draw(ghostRoad, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (ghostRoad != null && ghostRoadType == Road.RoadType.Teleporter)
                {
                    if (ghostroadHandlerTeleporter != null)
                        ghostroadHandlerTeleporter.Draw(ghostRoad, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (ghostRoad != null && ghostRoadType == Road.RoadType.SealedTube)
                {
                    if (ghostroadHandlerTube != null)
                        ghostroadHandlerTube.Draw(ghostRoad, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }
                if (ghostRoad != null && ghostRoadType == Road.RoadType.UnderGround)
                {
                    if (ghostroadHandlerUnderground != null)
                        ghostroadHandlerUnderground.Draw(ghostRoad, planet, Matrix.Identity, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection);
                }

                // Status icons follow a priority order. A shutdown override shows the error icon.
                // A powered but unstaffed building shows the population icon, and a staffed but
                // unpowered one the energy icon. A building lacking both shows the energy icon
                // 30000 units to the left and the population icon 30000 to the right. A building
                // both staffed and powered gets no icon, and every icon uses the red col2 with
                // pulsing.
                for (int j = 0; j < planet.infrastructure.Count; j++)
                {
                    if (planet.map.Length < planet.infrastructure[j].sq)
                        return;
                    Vector3 infraPos = planet.mapHex[planet.infrastructure[j].sq].center + new Vector3(0, 0, 0) + offset;
                    Vector3 infraPos2 = planet.mapHex[planet.infrastructure[j].sq].center + new Vector3(-30000, 0, 0) + offset;
                    Vector3 infraPos3 = planet.mapHex[planet.infrastructure[j].sq].center + new Vector3(30000, 0, 0) + offset;

                    Color col2 = new Color(1f, 0.1f, 0.1f);


                    if (planet.infrastructure[j].building.shutdownOverride)
                    {
                        DrawQuadOnSurface(j, errorIconQuad, infraPos, alpha, correctWrap, col2, true);
                        continue;
                    }
                    if (!planet.infrastructure[j].staffed && planet.infrastructure[j].powered)
                    {
                        DrawQuadOnSurface(j, populationIconQuad, infraPos, alpha, correctWrap, col2, true);
                        continue;
                    }
                    if (!planet.infrastructure[j].powered && planet.infrastructure[j].staffed)
                    {
                        DrawQuadOnSurface(j, energyIconQuad, infraPos, alpha, correctWrap, col2, true);
                        continue;
                    }
                    if (!planet.infrastructure[j].powered && !planet.infrastructure[j].staffed)
                    {
                        DrawQuadOnSurface(j, energyIconQuad, infraPos2, alpha, correctWrap, col2, true);
                        DrawQuadOnSurface(j, populationIconQuad, infraPos3, alpha, correctWrap, col2, true);
                        continue;
                    }

                }
            }
        }
        /// <summary>
        /// Places, tilts and fades one quad at pos with the same curve as DrawResourceQuads, then
        /// draws it tinted by colour. camCorrect is added only to the final translation, not to the
        /// point used for the drop and tilt. Because Vector3 is a struct, pos is a copy, and
        /// lowering it here leaves the caller's vector unchanged.
        /// </summary>
        public void DrawQuadOnSurface(int j, Quad quad, Vector3 pos, float alpha, Vector3 camCorrect, Color colour, bool pulse = false)
        {
            float dd = Vector3.Distance(new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X, pos.Y, pos.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
            float d = (dd * dd / 2560000);
            float ffreq1 = (Shared.cameraPlanet.cameraPosition.Y - 218278) / (1300000 - 218278);
            if (Shared.cameraPlanet.cameraPosition.Y < 218278)
                ffreq1 = 0;
            d *= ffreq1;
            pos.Y -= d;
            pos.Z -= terrain.zoffset;

            Vector3 rot = new Vector3(0, 0, 0);
            rot = Shared.cameraPlanet.cameraPosition - pos;
            rot *= ffreq1 * 0.8f;
            rot.X += 400 * 24576;
            rot.Z += 400 * 24576;
            rot.X %= 400 * 24576;
            rot.Z %= 400 * 24576;
            rot.X /= 400 * 24576;
            rot.Z /= 400 * 24576;

            rot = new Vector3(-rot.Z * 360, 0, rot.X * 360);
            rot = new Vector3(MathHelper.ToRadians(rot.X), MathHelper.ToRadians(rot.Y), MathHelper.ToRadians(rot.Z));

            float fade = 1;

            if (dd > 1752000)
            {
                fade = 1 - ((dd - 1752000) / (2000000 - 1752000));
            }
            if (Shared.cameraPlanet.cameraPosition.Y < 80000f)
            {
                fade = 1 - ((80000 - (Shared.cameraPlanet.cameraPosition.Y)) / 60000);
            }

            Matrix worldMatrix = Matrix.CreateRotationX(rot.X) * Matrix.CreateRotationY(rot.Y) * Matrix.CreateRotationZ(rot.Z);
            Matrix modelSpace = Matrix.CreateScale(1000) *
            worldMatrix *   // Rotation
            Matrix.CreateTranslation(pos); // Translation

            modelSpace = Matrix.CreateScale(1000) *
            worldMatrix *   // Rotation
            Matrix.CreateTranslation(pos + camCorrect); // Translation

            // With pulse set, opacity is also multiplied by Shared.pulse, so pulsing icons follow
            // whatever value that shared field holds when this runs.
            if (pulse)
                quad.Alpha = alpha * fade * Shared.pulse;
            else
                quad.Alpha = alpha * fade;

            quad.Draw(modelSpace, Shared.cameraPlanet.viewMatrix, Shared.cameraPlanet.projection, colour.ToVector3());
        }
        /// <summary>
        /// Returns x with X moved to whichever of x, x + 9830400 or x − 9830400 lies nearest the
        /// camera in X and Z, and Y lowered by the squared-distance curve the icon paths use.
        /// Unlike those paths, Y is left out of the distance and terrain.zoffset is not subtracted.
        /// It reads only Shared.cameraPlanet, which lets it be static.
        /// </summary>
        public static Vector3 WarpNoProject(Vector3 x)
        {
            float d = Vector3.Distance(new Vector3(x.X - Shared.cameraPlanet.cameraPosition.X, 0, x.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
            float dd = Vector3.Distance(new Vector3((x.X - Shared.cameraPlanet.cameraPosition.X) + 400 * 24576, 0, x.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
            float ee = Vector3.Distance(new Vector3((x.X - Shared.cameraPlanet.cameraPosition.X) - 400 * 24576, 0, x.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
            // The two tests run in order, and the second compares against the possibly updated d.
            // Example: a point 9000000 east of the camera is 18830400 away shifted up but 830400
            // away shifted down, so x.X − 9830400 is chosen.
            if (dd < d)
            {
                d = dd;
                x.X += 400 * 24576;
            }
            if (ee < d)
            {
                d = ee;
                x.X -= 400 * 24576;
            }

            // With the nearest copy chosen, h = d² / 2560000 times the altitude factor. At d =
            // 16000 and camera Y 759139, Y drops by 50.
            float h = d * d / 2560000;
            float ffreq1 = (Shared.cameraPlanet.cameraPosition.Y - 218278) / (1300000 - 218278);
            h *= ffreq1;
            x.Y -= h;
            return x;
        }
        /// <summary>
        /// For each pass of planeEffect's current technique, draws the colony plane fill and its
        /// outline. Triangle count is index count / 3 and line count is index count / 2, so the
        /// index arrays must hold whole triangles and whole vertex pairs.
        /// </summary>
        private void ColonyPlanePass()
        {
            foreach (EffectPass pass in planeEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Shared.Device.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, colonyPlaneVertices, 0, colonyPlaneVertices.Length, colonyPlaneIndices, 0, colonyPlaneIndices.Length / 3);
                Shared.Device.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, colonyLines, 0, colonyLines.Length, colonyLineIndices, 0, colonyLineIndices.Length / 2);
            }
        }
        /// <summary>
        /// For each pass of planeEffect's current technique, draws the hex grid fill, its borders
        /// and any survey lines. It then builds an orbital track for the orbiting survey ship and
        /// for each satellite carrying a combat ship, and draws each track. It also stores each
        /// track's current point into the ship's planetDrawPos or the building's orbitalDrawPos.
        /// </summary>
        private void PlanePass()
        {
            foreach (EffectPass pass in planeEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // DrawUserIndexedPrimitives reads grids and gridsBorder on every call, so blends
                // made by MergeHexColour appear on the next pass.
                Shared.Device.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, grids, 0, grids.Length, planeIndices, 0, planeIndices.Length / 3);
                Shared.Device.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, gridsBorder, 0, gridsBorder.Length, gridindices, 0, gridindices.Length / 2);
                // surveyLines has no index array, so each consecutive pair of vertices forms one
                // segment.
                if (surveyLines != null && surveyLines.Length > 0)
                    Shared.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, surveyLines, 0, surveyLines.Length / 2);

                // ships and infra are parallel lists. Entry i of infra is the satellite building
                // behind ship i, or null for the survey ship, and it decides below which position
                // field receives the track point.
                List<Ship> ships = new List<Ship>();
                List<Building> infra = new List<Building>();

                if (planet.surveyShipInOrbit != null)
                {
                    ships.Add(planet.surveyShipInOrbit as Ship);
                    infra.Add(null);
                }

                if (planet.infrastructure != null && planet.owner >= 0)
                {
                    for (int j = 0; j < planet.infrastructure.Count; j++)
                    {
                        // Only Satellite buildings with at least one entry in shipInFleetCombat
                        // count. The first design name is looked up in the race given by
                        // originalOwner when that is non-negative, otherwise in the planet owner's
                        // race.
                        if (planet.infrastructure[j].building.shipInFleetCombat != null && planet.infrastructure[j].building.shipInFleetCombat.Count > 0)
                        {
                            if (planet.infrastructure[j].building.orbitalType == Building.OrbitalType.Satellite)
                            {
                                int own = planet.owner;
                                if (planet.infrastructure[j].building.originalOwner >= 0)
                                    own = planet.infrastructure[j].building.originalOwner;
                                string design = planet.infrastructure[j].building.shipInFleetCombat[0];
                                Ship ship = Level.races[own].FindShipDesign(design);

                                ships.Add(ship);
                                infra.Add(planet.infrastructure[j].building);
                            }
                        }
                    }
                }
                for (int i = 0; i < ships.Count; i++)
                {
                    int owner = ships[i].owner;
                    // Every track sits at Y = 400000 (40000 * 10). Tracks are spaced 60000 apart
                    // in Z and shifted back by (Count / 2) * 60000 to centre them, so three ships
                    // sit at −60000, 0 and +60000 from Z 2457600.
                    int distance = (int)(40000);

                    Vector3 start = new Vector3(4915200f, distance * 10, 2457600f);
                    start.Z += i * 60000;
                    start.Z -= (ships.Count / 2) * 60000;

                    // The array grows to 180 vertices when shorter and is then reused across ships
                    // and frames, so every vertex is rewritten for each ship before it is drawn.
                    if (orbitalLines.Length < 180)
                    {
                        orbitalLines = new VertexPositionColor[180];
                    }

                    // Integer division: 9830400 / 180 = 54613, so each step moves 109226 along X.
                    var w = 9830400 / orbitalLines.Length;

                    for (int j = 0; j < orbitalLines.Length; j++)
                    {
                        double a = (((float)((j + 1) / 2) / (float)(orbitalLines.Length)) * 2);
                        // b = (j + 1) / 2 maps vertices 0, 1, 2, 3, 4 to steps 0, 1, 1, 2, 2. Each
                        // LineList pair (2k, 2k+1) therefore runs from step k to step k+1, and the
                        // segments join into one continuous line. The glow colour is indexed by
                        // the same step. With 180 vertices the last step is 90, which reaches X =
                        // 54613 * 2 * 90 = 9830340.
                        int b = ((j + 1) / 2);

                        double x4 = (w) * b * 2;
                        Vector3 pos = new Vector3((float)x4, start.Y, start.Z);

                        orbitalLines[j] = new VertexPositionColor(
                            pos, Level.races[owner].hexColourInTacticalCombatGlow.Get((j + 1) / 2));
                    }
                    // The stored point is vertex (Level.turn + 60 * i) % 180, so it advances one
                    // vertex per turn and consecutive ships start 60 vertices apart. For example,
                    // turn 100 and ship 1 give vertex 160.
                    if (infra[i] != null)
                        infra[i].orbitalDrawPos = orbitalLines[(Level.turn + 60 * i) % 180].Position;
                    else
                        ships[i].planetDrawPos = orbitalLines[(Level.turn + 60 * i) % 180].Position;

                    Shared.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, orbitalLines, 0, orbitalLines.Length / 2);
                }
            }
        }
        /// <summary>
        /// Blends newColour into one hex. Without border it changes the six fill vertices at
        /// square*6 to square*6+5. With border it changes the twelve border vertices, two per edge
        /// at square*12 + i*2 and +1. Each channel, alpha included, becomes new * p + old * (1 −
        /// p). So p = 0.25 with an old red of 1 and a new red of 0 gives 0.75, p = 1 replaces the
        /// colour and p = 0 keeps it. Negative squares and those failing the length checks return
        /// unchanged.
        /// </summary>
        public void MergeHexColour(int square, Colour newColour, float percentageOfNewColour, bool border)
        {
            if (square < 0)
            {
                return;
            }
            if (square >= planet.map.Length)
            {
                return;
            }
            if (square >= grids.Length * 6)
            {
                return;
            }
            if (square >= gridsBorder.Length * 12)
            {
                return;
            }

            for (int i = 0; i < 6; i++)
            {
                if (border)
                {
                    gridsBorder[square * 12 + i * 2].Color = new Color(newColour.border.Get(i).ToVector4() * percentageOfNewColour +
                        gridsBorder[square * 12 + i * 2].Color.ToVector4() * (1 - percentageOfNewColour));
                    gridsBorder[square * 12 + i * 2 + 1].Color = new Color(newColour.border.Get(i).ToVector4() * percentageOfNewColour +
                        gridsBorder[square * 12 + i * 2 + 1].Color.ToVector4() * (1 - percentageOfNewColour));
                }
                else
                {
                    grids[square * 6 + i].Color = new Color(newColour.Get(i).ToVector4() * percentageOfNewColour +
                        grids[square * 6 + i].Color.ToVector4() * (1 - percentageOfNewColour));
                }
            }
        }
        /// <summary>
        /// Blends newColour into a set of hexes and then forces alpha to 128. The entries that pass
        /// the range filter are copied into a new list, so the caller's list is not modified. In
        /// border mode, only the outline of the set is recoloured.
        /// </summary>
        public void MergeHexColour(List<int> squaress, Colour newColour, float percentageOfNewColour, bool border, bool transp)
        {
            if (squaress == null || squaress.Count == 0)
            {
                return;
            }
            List<int> squares = new List<int>();

            for (int j = 0; j < squaress.Count; j++)
            {
                if (squaress[j] <= 0 || squaress[j] >= grids.Length - 2)
                {
                    continue;
                }
                squares.Add(squaress[j]);
            }


            for (int j = 0; j < squares.Count; j++)
            {
                if (!border)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        if (grids.Length <= squares[j] * 6 + i)
                        {
                            continue;
                        }
                        Color x = new Color(newColour.Get(i).ToVector4() * percentageOfNewColour +
                            grids[squares[j] * 6 + i].Color.ToVector4() * (1 - percentageOfNewColour));
                        // Alpha is set to 128 after the blend, so every touched fill vertex ends
                        // half-opaque whatever p is.
                        x.A = 128;
                        grids[(int)(squares[j] * 6 + i)].Color = x;
                    }
                }
                else
                {
                    // Shared.HexList returns square indices, which are checked against the set.
                    // Edge i of this hex is tested against entry (i + 1) % 6.
                    int[] state = Shared.HexList(squares[j], planet.numGridsx, planet.numGridsy, false);
                    for (int i = 0; i < 6; i++)
                    {
                        if (grids.Length <= squares[j] * 6 + i)
                        {
                            continue;
                        }
                        // The blend starts from the first vertex of the edge only, and the result
                        // is written to both vertices so the edge is a single colour.
                        Vector4 xA = gridsBorder[squares[j] * 12 + i * 2].Color.ToVector4();
                        Color x = new Color(newColour.border.Get(i).ToVector4() * percentageOfNewColour +
                            xA * (1 - percentageOfNewColour));
                        x.A = 128;
                        // An edge whose paired square is outside the set is recoloured, tracing
                        // the outer outline of the region. An edge shared with another square in
                        // the set is cleared to transparent when transp is set and left unchanged
                        // otherwise.
                        if (!(squares.Contains(state[(i + 1) % 6])))
                        {
                            gridsBorder[squares[j] * 12 + i * 2].Color = x;
                            gridsBorder[squares[j] * 12 + i * 2 + 1].Color = x;
                        }
                        else
                        {
                            if (transp)
                            {
                                gridsBorder[squares[j] * 12 + i * 2].Color = Color.Transparent;
                                gridsBorder[squares[j] * 12 + i * 2 + 1].Color = Color.Transparent;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
