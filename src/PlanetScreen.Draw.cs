/*
 * Renders the planet view each frame. DrawUnderUI sets the music volume, then draws either an
 * asteroid-field scene or the terrain scene; for terrain it draws ground, water, fog, explosions,
 * orbiting ships, orbital buildings and icons, each behind its own blend, depth and cull setup.
 * DrawUI then paints the UI layer, road cost previews, road repair prompts and damage numbers. The
 * map wraps horizontally, so positions are copied or shifted by 19660800/2 on X to draw objects
 * near the seam on the side nearest the camera. Several passes lower points on screen by half the
 * camera height plus a drop that grows with the square of horizontal distance. Hover state in
 * mouseOverOrbital and repairRoadOver is rebuilt while drawing and kept in fields.
 */
namespace Predestination
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public partial class PlanetScreen : GameScreen
    {
        /// <summary>
        /// Draws the 3D world beneath the UI. The steps run in a fixed order because each pass
        /// resets the blend, depth and cull states it needs before drawing.
        /// </summary>
        public override void DrawUnderUI(ref GameTime gameTime)
        {
            // Galaxy music follows the screen transition, so it fades while this screen is moving
            // in or out.
            float vol = 1 - this.transitionPosition;
            // The volume is forced back to full when the shipyard, diplomacy and fleet combat
            // screens are each either absent or hidden. The transition fade therefore only applies
            // while one of them is showing.
            if ((ShipYardScreen.instance == null || ShipYardScreen.instance.ScreenState == ScreenState.Hidden) && (DiplomacyScreen.instance == null || DiplomacyScreen.instance.ScreenState == ScreenState.Hidden) && (FleetCombat.instance == null || FleetCombat.instance.ScreenState == ScreenState.Hidden))
            {
                vol = 1;
            }
            Predestination.Music.SetVolume("Galaxy", vol, false, 1f);

            float dTimeAmbient = (float)gameTime.TotalGameTime.TotalMilliseconds / 100;
            // The lens flare light position is the terrain's daylight vector negated on every
            // axis; DrawAsteroidField later derives its light direction from this value.
            Predestination.Shared.lensFlarelightpos = new Vector3(-this.terrain.dayLightVector.X, -this.terrain.dayLightVector.Y, -this.terrain.dayLightVector.Z);

            // Asteroid fields have no hex map, so the map refresh is skipped for them.
            if (!(planet.environmentType == Planet.EnvironmentType.AsteroidField))
            {
                RefreshMap();
            }
            // colonyNearest can point past the end of the colony list once a colony is removed or
            // the planet changes. Resetting it to a negative value makes the colony-plane draw
            // below skip it.
            if (colonyNearest >= 0 && planet.colonies.Count <= colonyNearest)
            {
                colonyNearest = -99;//stop error when destroying a colony or switching planet
            }
                       
            
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
            // The clear runs after the states are set, so every frame starts from black before any
            // geometry is drawn.
            Shared.Device.Clear(Color.Black);
            // The skybox is only drawn once the camera is higher than 500000 units; below that the
            // terrain fills the view.
            if (Shared.cameraPlanet.cameraPosition.Y > 500000f)
            {
                Predestination.Skybox.Draw(this.skyboxCamera, gameTime);
            }

            // Asteroid fields take a separate path: they draw only the asteroids and explosions,
            // with no terrain, orbitals or icons.
            if (planet.environmentType == Planet.EnvironmentType.AsteroidField)
            {
                DrawAsteroidField();
                Explosion.ProcessExplosions(true);
                Explosion.Draw(Shared.cameraPlanet);
            }
            else
            {
                GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                // Terrain is drawn with depth reads and writes off, so it never hides the models
                // drawn after it; the draw order alone decides what covers what.
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                terrain.Draw(Shared.animTime);

                // A negative colonyNearest, including the -99 reset above, means no colony plane
                // is drawn.
                if (colonyNearest >= 0)
                {
                    DrawColonyPlane(colonyNearest);
                }

                DrawPlane();

                RenderModels();
                RenderBiospheres();

                // Infrastructure and city quads sit 0.05 below the camera height value.
                float infraHeight = cameraHeight - 0.05f;

                // Quads are drawn at their own position, plus one shifted copy on the side of the
                // wrap seam nearer the camera. For example, a camera at X = 3000000 is below
                // 4915200 (a quarter of 19660800), so the copy shifted by -9830400 is drawn. At
                // exactly a quarter, no copy is drawn.
                DrawInfrastructureQuads(infraHeight, Vector3.Zero);
                if (Shared.cameraPlanet.cameraPosition.X < 19660800 / 4.0f)
                {
                    DrawInfrastructureQuads(infraHeight, new Vector3(-19660800 / 2.0f, 0, 0));
                }
                if (Shared.cameraPlanet.cameraPosition.X > 19660800 / 4.0f)
                {
                    DrawInfrastructureQuads(infraHeight, new Vector3(19660800 / 2.0f, 0, 0));
                }

                // City quads use the same three-copy wrap rule as the infrastructure quads above.
                DrawCityQuads(infraHeight, Vector3.Zero);
                if (Shared.cameraPlanet.cameraPosition.X < 19660800 / 4.0f)
                {
                    DrawCityQuads(infraHeight, new Vector3(-19660800 / 2.0f, 0, 0));
                }
                if (Shared.cameraPlanet.cameraPosition.X > 19660800 / 4.0f)
                {
                    DrawCityQuads(infraHeight, new Vector3(19660800 / 2.0f, 0, 0));
                }
                // Water is drawn additively after the opaque passes, so it brightens what is
                // already on screen and does not replace it.
                GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                terrain.DrawWater(Shared.animTime);


                // Fog is another additive pass after the water; it resets the same states because
                // terrain.DrawWater may change them.
                GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                GraphicsStates.SetCullMode(GraphicsStates.CullState.cullClockwiseSolid);
                terrain.DrawJustFog(Shared.animTime);

                Explosion.ProcessExplosions(true);
                Explosion.Draw(Shared.cameraPlanet);

                // Orbitals are drawn only for visible colonies, using the colony plane centres and
                // the terrain's Z offset.
                foreach (Colony col in planet.colonies)
                {
                    if (col.IsVisible())
                    {
                        col.DrawOrbitals(this.colonyPlaneCentres, this.terrain.zoffset);
                    }
                }


              

                // While any radial menu is open, orbital hovering is turned off so the menu keeps
                // the mouse.
                bool disableMouse = this.radialMenuInfrastructure.isOpen || this.radialMenuBuilding.isOpen
                    || this.radialMenuCity.isOpen || this.radialMenuPlanet.isOpen || this.radialMenuRoad.isOpen;

                if(disableMouse)
                {
                    mouseOverOrbital = null;
                }

                // The two lists stay parallel: orbitalBuildings[i] is the satellite building for
                // shipsInOrbit[i], or null for the survey ship. Every add below pushes to both
                // lists, so their indices keep matching.
                List<Ship> shipsInOrbit = new List<Ship>();
                List<Building> orbitalBuildings = new List<Building>();

                #region ShipsInOrbit
                if (planet.surveyShipInOrbit != null)
                {
                    shipsInOrbit.Add(planet.surveyShipInOrbit);
                    orbitalBuildings.Add(null);
                }

                // Satellite buildings are only listed when the planet has an owner, because the
                // owning race's designs are used to find the ship.
                if (planet.infrastructure != null && planet.owner >= 0)
                {
                    for (int i = 0; i < planet.infrastructure.Count; i++)
                    {
                        if (planet.infrastructure[i].building.shipInFleetCombat != null && planet.infrastructure[i].building.shipInFleetCombat.Count > 0)
                        {
                            if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.Satellite)
                            {
                                // A building's original owner, when set (0 or above), takes the
                                // place of the planet's current owner for the design lookup.
                                int ownerVal = planet.owner;
                                if (planet.infrastructure[i].building.originalOwner >= 0)
                                {
                                    ownerVal = planet.infrastructure[i].building.originalOwner;
                                }
                                  
                                // Only the first design name in the building's fleet-combat list
                                // is drawn.
                                string designName = planet.infrastructure[i].building.shipInFleetCombat[0];
                        
                                Ship ss = Predestination.Level.races[ownerVal].FindShipDesign(designName);
                                shipsInOrbit.Add(ss);
                                orbitalBuildings.Add(planet.infrastructure[i].building);
                                        
                                
                            }
                        }
                    }
                }

                // Each listed ship is placed, turned to face the camera, lowered, and drawn with a
                // distance fade.
                for (int i = 0; i < shipsInOrbit.Count; i++)
                {
                    // The default position is an orbit-line point that moves each turn. For
                    // example, with 100 orbit-line points at turn 3, (3*5) % 100 = 15 gives index
                    // 99 - 15 = 84.
                    Vector3 centre = orbitalLines[(this.orbitalLines.Length - 1) - (Level.turn * 5 % orbitalLines.Length)].Position;
                    // Satellites use their building's orbital draw position. The survey ship keeps
                    // the orbit-line point unless its own planetDrawPos has been set to a non-zero
                    // value.
                    if (orbitalBuildings[i] != null)
                    {
                        centre = orbitalBuildings[i].orbitalDrawPos;
                    }
                    else
                    {
                        Vector3 test2 = shipsInOrbit[i].planetDrawPos;
                        
                        if (shipsInOrbit[i].planetDrawPos != Vector3.Zero)
                        {
                            centre = shipsInOrbit[i].planetDrawPos;
                        }
                    }

                    Vector3 drawShipRot = new Vector3();

                    // The camera offset on X and Z is shifted by half the wrap width and divided
                    // by it, so an offset of 0 becomes 1. In that case yaw is 270 - 1*270 = 0
                    // degrees and roll is 1*360 = 360 degrees.
                    drawShipRot = Shared.cameraPlanet.cameraPosition - centre;
                    drawShipRot.X += 19660800 / 2.0f;
                    drawShipRot.Z += 19660800 / 2.0f;
                    drawShipRot.X /= 19660800 / 2.0f;
                    drawShipRot.Z /= 19660800 / 2.0f;

                    float AdjustRot = 0;

                    drawShipRot = new Vector3(270f + -drawShipRot.Z * 270f, AdjustRot, drawShipRot.X * 360f);

                    // Each orbital is lowered by half the camera height before warping, the same
                    // lowering the infrastructure pass uses.
                    centre.Y -= Shared.cameraPlanet.cameraPosition.Y / 2;
                    centre = WarpNoProject(centre);

                    // Scale follows the planet's grid size; the draw size below is 250*24 = 6000
                    // times it.
                    float scale = planet.gridSize * 3.205128e-05f * 0.5f;

                    if (shipsInOrbit[i].shipDesign != null)
                    {

                        // Only the horizontal distance counts. The ship fades linearly beyond
                        // 1752000: at 2502000 the brightness is 1 - 750000/1500000 = 0.5, and at
                        // 3252000 or more it is 0 or below.
                        float dist = Vector3.Distance(new Vector3(centre.X - Shared.cameraPlanet.cameraPosition.X, 0, centre.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);

                        float brightness = 1.0f;
                        if (dist > 1752000f)
                        {
                            // fade building quad as you go further away.
                            brightness = 1 - ((dist - 1752000f) / 1500000f);
                        }

                        shipsInOrbit[i].shipDesign.DrawFleetCombat(Shared.cameraPlanet,
                            centre, //draw position
                            Quaternion.Identity,
                            Quaternion.CreateFromYawPitchRoll(
                                            MathHelper.ToRadians(drawShipRot.X),
                                            MathHelper.ToRadians(drawShipRot.Y),
                                            MathHelper.ToRadians(drawShipRot.Z)), Ship.ShipState.Alive, 250 * 24 * scale, brightness, 0);
                    }
                    
                }
                #endregion
                #region Infrastructure orbitals

                // The hovered orbital is cleared every frame and set again only when a shipyard
                // under the mouse is drawn below.
                mouseOverOrbital = null;

                if (planet.infrastructure != null)
                {
                    for (int i = 0; i < planet.infrastructure.Count; i++)
                    {
                        // This loop takes buildings that carry a fleet-combat ship or stand on the
                        // ground. Satellites were already drawn in the ships-in-orbit pass, so
                        // they are skipped here.
                        if ((planet.infrastructure[i].building.shipInFleetCombat != null &&
                            planet.infrastructure[i].building.shipInFleetCombat.Count > 0) || planet.infrastructure[i].building.orbitalType == Building.OrbitalType.OnGround)
                        {
                            if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.Satellite)
                            {
                                continue;
                            }
                            
                            // The start point is the centre of the building's hex; the same
                            // camera-facing rotation as in the satellite pass is applied.
                            Vector3 centre = this.centres[planet.infrastructure[i].sq].Position;

                            Vector3 drawShipRot = new Vector3();

                            drawShipRot = Shared.cameraPlanet.cameraPosition - centre;
                            drawShipRot.X += 19660800 / 2.0f;
                            drawShipRot.Z += 19660800 / 2.0f;
                            drawShipRot.X /= 19660800 / 2.0f;
                            drawShipRot.Z /= 19660800 / 2.0f;

                            float AdjustRot = 0;

                            drawShipRot = new Vector3(270f + -drawShipRot.Z * 270f, AdjustRot, drawShipRot.X * 360f);

                            // Most orbitals float 1000000 units up. Shipyards sit at 700000*scale,
                            // so they scale with the planet, and ground buildings sit at 0.
                            int heightAboveGround = 1000000;
                            float scale = planet.gridSize * 3.205128e-05f * 0.5f;

                            // Races whose name contains "Starforged" have their orbitals drawn at
                            // three quarters of the usual size.
                            if (this.planet.owner >= 0 && Level.races[this.planet.owner].name.Contains("Starforged"))
                            {
                                scale *= 0.75f;
                            }
                                

                            if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.Shipyard)
                            {
                                heightAboveGround = (int)(700000 * scale);
                            }
                            if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.OnGround)
                            {
                                heightAboveGround = 0;
                            }

                            centre += new Vector3(0, heightAboveGround, 0);

                            // The building is compared in three places, at its own X and at X plus
                            // or minus half the wrap width, and moved to whichever is closest to
                            // the camera, so it appears on the near side of the seam.
                            float distToOrbitShip = Vector3.Distance(centre, Shared.cameraPlanet.cameraPosition);
                            float distToOrbitShip2 = Vector3.Distance(centre + new Vector3(19660800 / 2.0f, 0, 0), Shared.cameraPlanet.cameraPosition);
                            float distToOrbitShip3 = Vector3.Distance(centre - new Vector3(19660800 / 2.0f, 0, 0), Shared.cameraPlanet.cameraPosition);

                            float minDist = Math.Min(distToOrbitShip3, Math.Min(distToOrbitShip, distToOrbitShip2));

                            if (minDist == distToOrbitShip2)
                            {
                                centre += new Vector3(19660800 / 2.0f, 0, 0);
                            }
                            if (minDist == distToOrbitShip3)
                            {
                                centre -= new Vector3(19660800 / 2.0f, 0, 0);
                            }


                            centre.Y -= Shared.cameraPlanet.cameraPosition.Y / 2;
                            centre = WarpNoProject(centre);

                            // Ground buildings are moved back by the terrain Z offset after
                            // warping, so they line up with the terrain.
                            if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.OnGround)
                            {
                                centre -= new Vector3(0, 0, terrain.zoffset);
                            }



                            // A design can only be looked up when the planet has an owner; unowned
                            // planets draw no orbitals here.
                            if (this.planet.owner >= 0)
                            {
                                int ownerVal = this.planet.owner;
                                if (planet.infrastructure[i].building.originalOwner >= 0)
                                {
                                    ownerVal = planet.infrastructure[i].building.originalOwner;
                                }

                                // The crashed-ship type is read from the owner or original owner
                                // before any orbitalRace override below, so only the design lookup
                                // follows that override.
                                Race.CrashedShipType shipType = Level.races[ownerVal].crashedShipType;
                                string designName = "";


                                if (planet.infrastructure[i].building.shipInFleetCombat != null && planet.infrastructure[i].building.shipInFleetCombat.Count > 0)
                                {
                                    designName = planet.infrastructure[i].building.shipInFleetCombat[0];
                                }

                                Ship ss = null;
                                // When orbitalRace names a race, the design comes from that race;
                                // if several races share the name, the last match in the list
                                // wins. If none match, the owner found above is kept.
                                if (planet.infrastructure[i].building.orbitalRace != null && planet.infrastructure[i].building.orbitalRace.Length > 0)
                                {
                                    //built by a specific race, look that race up
                                    for (int j = 0; j < Level.races.Count; j++)
                                    {
                                        if (Level.races[j].name == planet.infrastructure[i].building.orbitalRace)
                                        {
                                            ownerVal = j;
                                        }
                                    }
                                }

                                if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.Satellite)
                                {
                                    ss = Predestination.Level.races[ownerVal].satelliteDesign;
                                }
                                else if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.OnGround)
                                {
                                    // A ground building shows the crashed-ship design that matches
                                    // the race's crashed-ship type. Any other type leaves ss null,
                                    // and nothing is drawn.
                                    if (shipType == Race.CrashedShipType.Colony)
                                    {
                                        ss = Predestination.Level.races[ownerVal].crashedShipDesignColony;
                                    }
                                    if (shipType == Race.CrashedShipType.Industry)
                                    {
                                        ss = Predestination.Level.races[ownerVal].crashedShipDesignMiner;
                                    }
                                    if (shipType == Race.CrashedShipType.Science)
                                    {
                                        ss = Predestination.Level.races[ownerVal].crashedShipDesignScience;
                                    }
                                    if (shipType == Race.CrashedShipType.Warship)
                                    {
                                        ss = Predestination.Level.races[ownerVal].crashedShipDesignWar;
                                    }
                                }
                                else
                                {
                                    // Other orbitals, including shipyards, use the design named
                                    // first in the building's fleet-combat list; an empty name is
                                    // used when that list is empty.
                                    ss = Predestination.Level.races[ownerVal].FindShipDesign(designName);
                                }
                                        
                                if (ss != null && ss.shipDesign != null)
                                {
                                    // The screen projection is taken here so the hover test below
                                    // can compare it with the mouse position.
                                    Vector3 shipScreen = Shared.cameraPlanet.Viewport.Project(centre, Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);
                                    
                                    //scale with distance from camera
                                    float distFromCamera = 1f;
                                    // Distance is capped at 2000000, so the hover radius factor
                                    // ranges from 1 down to 0.25. At 1000000 it is 1 - 0.75*0.5 =
                                    // 0.625.
                                    float distToOrbitSatellite = Vector3.Distance(Shared.cameraPlanet.cameraPosition, centre);
                                    distToOrbitSatellite = Math.Min(2000000, distToOrbitSatellite);

                                    distFromCamera = 1 - (0.75f * (distToOrbitSatellite / (2000000)));
                                    
                                    // Brightness fades in the same way as the satellites, from
                                    // 1752000 over a further 1500000. Orbitals at or below zero
                                    // brightness are skipped entirely, so they are neither drawn
                                    // nor hoverable.
                                    float dist = Vector3.Distance(Shared.cameraPlanet.cameraPosition, new Vector3(centre.X, 0, centre.Z));
                                    float brightness = 1.0f;
                                    if (dist > 1752000f)
                                    {
                                        // fade building quad as you go further away.
                                        brightness = 1 - ((dist - 1752000f) / 1500000f);
                                    }
                                    if (brightness > 0)
                                    {
                                        GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

                                        // Orbital buildings are drawn at half the satellite size,
                                        // 125*24 = 3000 times the scale.
                                        ss.shipDesign.DrawFleetCombat(Shared.cameraPlanet,
                                            centre, //draw position
                                            Quaternion.Identity,
                                            Quaternion.CreateFromYawPitchRoll(
                                                            MathHelper.ToRadians(drawShipRot.X),
                                                            MathHelper.ToRadians(drawShipRot.Y),
                                                            MathHelper.ToRadians(drawShipRot.Z)), Ship.ShipState.Alive, 125 * 24 * scale, brightness, 0);

                                        // Only shipyards can be hovered. A projected depth below
                                        // the viewport's MaxDepth is required before the mouse
                                        // distance is checked.
                                        if (planet.infrastructure[i].building.orbitalType == Building.OrbitalType.Shipyard)
                                        {
                                            if (shipScreen.Z < Shared.cameraPlanet.Viewport.MaxDepth)
                                            {
                                                float mouseDist = Vector2.Distance(new Vector2(shipScreen.X, shipScreen.Y), new Vector2(MouseHandler.x, MouseHandler.y));
                                                
                                                // The hover radius is in pixels. For example, with
                                                // scale 1 at distance 1000000, it is 105*0.625 =
                                                // about 65.6.
                                                if (mouseDist < 105 * distFromCamera * scale)
                                                {
                                                    // The hovered shipyard is drawn a second time with
                                                    // additive blending, so it appears brightened, and
                                                    // it becomes the current hovered orbital.
                                                    GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                                                    ss.shipDesign.DrawFleetCombat(Shared.cameraPlanet,
                                            centre, //draw position
                                            Quaternion.Identity,
                                            Quaternion.CreateFromYawPitchRoll(
                                                            MathHelper.ToRadians(drawShipRot.X),
                                                            MathHelper.ToRadians(drawShipRot.Y),
                                                            MathHelper.ToRadians(drawShipRot.Z)), Ship.ShipState.Alive, 125 * 24 * scale, brightness, 0);
                                                    mouseOverOrbital = planet.infrastructure[i].building;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // In cheat debug mode, holding F11 hides the icons so the scene can be seen
                    // without them.
                    if (GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyHeld(Keys.F11))
                    {

                    }
                    else
                    {
                        DrawIconsEtc();
                    }


                }
                #endregion
            }
        }

        /// <summary>
        /// Draws the asteroid field from its own orbiting camera. It swaps the shared planet
        /// camera's view and position, then restores both at the end; without the restore, every
        /// later pass would render from the asteroid camera.
        /// </summary>
        private void DrawAsteroidField()
        {
            GraphicsStates.SetState(GraphicsStates.State.Asteroids);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);

            // Asteroid chunks are created when first needed, by generating the planet the first
            // time its field is drawn.
            if (this.planet.asteroidChunks == null)
            {
                this.planet.GeneratePlanet(null, null);
            }

            Matrix originalView = Shared.cameraPlanet.viewMatrix;
            Vector3 originalCameraPosition = Shared.cameraPlanet.cameraPosition;

            // The orbit angle grows by 0.01 radians per second of game time from a fixed start and
            // wraps at 2π. Fields that were asteroid fields from the start turn five times slower
            // and draw their chunks 1.5 times smaller.
            float ang = (float)((12345 + Shared.time.TotalGameTime.TotalSeconds * 0.01f) % (Math.PI * 2));

            float angHeight = 1;
            if (this.planet.environmentTypeOriginal == Planet.EnvironmentType.AsteroidField)
            {
                ang = (float)((12345 + Shared.time.TotalGameTime.TotalSeconds * 0.002f) % (Math.PI * 2));//slower
                angHeight /= 1.5f;
            }

            float angY = 0;

            float camHeight = 1;
            // The camera sits 500000 units out on X, is turned by the orbit angle, and looks at
            // the origin with Y up.
            float mixCamDist = 500000  * camHeight;

            Vector3 newCameraPosition = Vector3.UnitX * mixCamDist;
            Matrix newRot = Matrix.CreateFromYawPitchRoll(ang, angY, 0);
            Vector3.Transform(ref newCameraPosition, ref newRot, out newCameraPosition);
            Shared.cameraPlanet.cameraPosition = newCameraPosition;
            Matrix lookAtMatrix = Matrix.CreateLookAt(newCameraPosition, Vector3.Zero, Vector3.Up);
            Shared.cameraPlanet.viewMatrix = lookAtMatrix;

            // Negating lensFlarelightpos brings back the daylight vector's X and Y; Z is then
            // fixed at -100.
            Vector3 lightDir =- Shared.lensFlarelightpos;
            lightDir.Z = -100;
            // Each chunk turns by its stored rotation times angV times the elapsed seconds.
            // Original asteroid fields use radius 5 and a spin rate five times higher.
            for (int i = 0; i < this.planet.asteroidChunks.Count; i++)
            {
                float radius = 10;
                float angV = 0.00001f;
                if (this.planet.environmentTypeOriginal == Planet.EnvironmentType.AsteroidField)
                {
                    radius = 5;
                    angV = 0.00005f;
                }

                AsteroidModel asteroidModel = AsteroidModel.pool[this.planet.asteroidChunks[i]];
                Vector3 Rotation = this.planet.asteroidChunkRots[i] * angV * (float)Shared.time.TotalGameTime.TotalSeconds;
                Vector3 location = this.planet.asteroidChunkLocs[i] * camHeight;
                AsteroidModel.Draw(this.planet.asteroidChunks[i],
                        Shared.cameraPlanet, 1, 20000f * camHeight * angHeight, location, Rotation, radius, lightDir);
            }

            Shared.cameraPlanet.viewMatrix = originalView;
            Shared.cameraPlanet.cameraPosition = originalCameraPosition;
        }

        /// <summary>
        /// Draws the UI mask pass: the main UI, then the bool overload of DrawUI with true.
        /// </summary>
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            //UI
            MainUI.Draw(gameTime, GameOptions.uiColour);
            DrawUI(true);
        }

        /// <summary>
        /// Draws the UI layer: the cluster sprite, the main UI and its contents, the bool overload
        /// of DrawUI with false, then this screen's own world-anchored overlays.
        /// </summary>
        public override void DrawUI(ref GameTime gameTime)
        {
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            MainUI.cluster.Draw(1, 0);
            SpriteBatchXNA.End();

            MainUI.Draw(gameTime, GameOptions.uiColour);
            MainUI.DrawUIContents(gameTime, GameOptions.uiColour);

            DrawUI(false);

            // When a piece of infrastructure is being placed over a hex, its road cost preview is
            // drawn at that hex.
            if(this.infrastructureBeingPlaced != null && this.mouseoverHex >= 0 && this.infrastructureBeingPlaced.building != null)
            {
                Vector3 c = this.planet.mapHex[this.mouseoverHex].center;
                Vector3 centre = this.planet.mapHex[this.mouseoverHex].center + new Vector3(19660800 / 2.0f, 0f, 0);
                Vector3 centre2 = this.planet.mapHex[this.mouseoverHex].center - new Vector3(19660800 / 2.0f, 0, 0);

                float distToOrbitShip = Vector3.Distance(Shared.cameraPlanet.cameraPosition, c);
                float distToOrbitShip2 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, centre);
                float distToOrbitShip3 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, centre2);

                Vector3 centreToUse = c;

                // Strict comparisons choose the nearest of the three wrapped copies of the hex
                // centre; on a tie, the unshifted centre is kept.
                if (distToOrbitShip2 < distToOrbitShip && distToOrbitShip2 < distToOrbitShip3)
                {
                    centreToUse = centre;
                }
                if (distToOrbitShip3 < distToOrbitShip && distToOrbitShip3 < distToOrbitShip2)
                {
                    centreToUse = centre2;
                }

                float dist = Vector3.Distance(new Vector3(centreToUse.X - Shared.cameraPlanet.cameraPosition.X, 0, centreToUse.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);

                // The drop grows with the square of horizontal distance. For example, a distance
                // of 160000 gives (160000/1600)² = 10000, scaled by (Y - 218278)/1081722; at
                // camera height 1300000 that factor is exactly 1. Below 218278 the factor is
                // negative, so the point rises instead.
                float decreaseHeight = (dist * dist) / (1600 * 1600);
                decreaseHeight *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;

                // The projected point is lowered by half the camera height plus the drop, and
                // moved 50 back on Z, to match how the hex is drawn.
                Vector3 quadScreen = Shared.cameraPlanet.Viewport.Project(centreToUse - new Vector3(0, (Shared.cameraPlanet.cameraPosition.Y / 2) + decreaseHeight , 50), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);
                
                Vector2 quadIconStartPos = new Vector2(quadScreen.X, quadScreen.Y);

                // The metal icon sits left and the money icon right, each 30*uiScale from the
                // anchor, with its cost centred just under it.
                int xIconOffset = (int)(30 * Shared.uiScale);
                int iconSize = (int)(32 * Shared.uiScale);

                Color col = Microsoft.Xna.Framework.Color.White;
                // The costs turn red when the ghost road is not valid.
                if (!this.ghostRoadValid)
                {
                    col = Microsoft.Xna.Framework.Color.Red;
                } 
                
                // The cost preview is shown only when advanced roads are off; the optional message
                // is drawn three icon sizes higher.
                if (!GameOptions.planetScreenAdvancedRoadsEnabled)
                {
                    SpriteBatchXNA.Draw(metalIcon, new Rectangle((int)(quadIconStartPos.X - xIconOffset - iconSize / 2), (int)(quadIconStartPos.Y + xIconOffset - iconSize / 2), iconSize, iconSize), col);
                    Predestination.Shared.DrawText(12f, true, ghostRoadMetalCost.ToString(), new Vector2(quadIconStartPos.X - xIconOffset, quadIconStartPos.Y + xIconOffset + iconSize / 2), col, Predestination.Shared.CentreAxis.xAxis);

                    SpriteBatchXNA.Draw(moneyIcon, new Rectangle((int)(quadIconStartPos.X + xIconOffset - iconSize / 2), (int)(quadIconStartPos.Y + xIconOffset - iconSize / 2), iconSize, iconSize), col);
                    Predestination.Shared.DrawText(12f, true, ghostRoadMoneyCost.ToString(), new Vector2(quadIconStartPos.X + xIconOffset, quadIconStartPos.Y + xIconOffset + iconSize / 2), col, Predestination.Shared.CentreAxis.xAxis);

                    if (ghostRoadMessage != null && ghostRoadMessage.Length > 0)
                    {
                        Shared.DrawText(12f, true, ghostRoadMessage, new Vector2(quadIconStartPos.X, quadIconStartPos.Y + xIconOffset - (iconSize * 3)), col, Shared.CentreAxis.xAxis);
                    }
                }
            }


            // The repair target is cleared every frame, so it only stays set while the mouse is
            // over a destroyed road on one of the player's planets.
            this.repairRoadOver = -1;
            // Only hovered hexes from 1 to map.Length - 1 are checked, and only on planets owned
            // by the local race.
            if (this.mouseoverHex > 0 && this.mouseoverHex < planet.map.Length && planet.owner == Level.myRace)
            {
                for (int i = 0; i < this.planet.roads.Count; i++)
                {
                    // A road counts as destroyed at 0 hp or below. If several destroyed roads
                    // share the hex, each is drawn and the last one is recorded.
                    if (this.planet.roads[i].sq == this.mouseoverHex && this.planet.roads[i].hp <= 0)
                    {
                        // Repair always costs 50 metal and 10 money.
                        int costMetal = 50;
                        int costMoney = 10;

                        Vector3 centre = this.planet.mapHex[this.mouseoverHex].center;
                        Vector3 centre2 = this.planet.mapHex[this.mouseoverHex].center + new Vector3(19660800 / 2.0f, 0, 0);
                        Vector3 centre3 = this.planet.mapHex[this.mouseoverHex].center - new Vector3(19660800 / 2.0f, 0, 0);

                        float distToOrbitShip = Vector3.Distance(Shared.cameraPlanet.cameraPosition, centre);
                        float distToOrbitShip2 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, centre2);
                        float distToOrbitShip3 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, centre3);

                        Vector3 centreToUse = centre;

                        if (distToOrbitShip2 < distToOrbitShip && distToOrbitShip2 < distToOrbitShip3)
                        {
                            centreToUse = centre2;
                        }
                        if (distToOrbitShip3 < distToOrbitShip && distToOrbitShip3 < distToOrbitShip2)
                        {
                            centreToUse = centre3;
                        }

                        float dist = Vector3.Distance(new Vector3(centreToUse.X - Shared.cameraPlanet.cameraPosition.X, 0, centreToUse.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);

                        float decreaseHeight = (dist * dist) / (1600 * 1600);
                        decreaseHeight *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;

                        Vector3 quadScreen = Shared.cameraPlanet.Viewport.Project(centreToUse - new Vector3(0, (Shared.cameraPlanet.cameraPosition.Y / 2) + decreaseHeight, 50), Shared.cameraPlanet.projection, Shared.cameraPlanet.viewMatrix, Matrix.Identity);

                        Vector2 quadIconStartPos = new Vector2(quadScreen.X, quadScreen.Y);

                        int xIconOffset = (int)(30 * Shared.uiScale);
                        int iconSize = (int)(32 * Shared.uiScale);

                        Color col = Microsoft.Xna.Framework.Color.White;
                        // The prompt turns red when the planet's stored metal or the race's money
                        // cannot cover the cost; it is still drawn and recorded.
                        if (this.planet.metalStored < costMetal || Level.races[Level.myRace].spaceMoney < costMoney)
                        {

                            col = Microsoft.Xna.Framework.Color.Red;
                        }
                        SpriteBatchXNA.Draw(metalIcon, new Rectangle((int)(quadIconStartPos.X - xIconOffset - iconSize / 2), (int)(quadIconStartPos.Y + xIconOffset - iconSize / 2), iconSize, iconSize), col);
                        Predestination.Shared.DrawText(12f, true, costMetal.ToString(), new Vector2(quadIconStartPos.X - xIconOffset, quadIconStartPos.Y + xIconOffset + iconSize / 2), col, Predestination.Shared.CentreAxis.xAxis);

                        SpriteBatchXNA.Draw(moneyIcon, new Rectangle((int)(quadIconStartPos.X + xIconOffset - iconSize / 2), (int)(quadIconStartPos.Y + xIconOffset - iconSize / 2), iconSize, iconSize), col);
                        Predestination.Shared.DrawText(12f, true, costMoney.ToString(), new Vector2(quadIconStartPos.X + xIconOffset, quadIconStartPos.Y + xIconOffset + iconSize / 2), col, Predestination.Shared.CentreAxis.xAxis);


                        Shared.DrawText(12f, true, "Repair\n" + this.planet.roads[i].type.ToString(), new Vector2(quadIconStartPos.X, quadIconStartPos.Y + xIconOffset - (iconSize * 2) - (iconSize / 2)), col, Shared.CentreAxis.xAxis);

                        // The hovered road index and its costs are kept in fields, for use after
                        // drawing.
                        repairRoadOver = i;
                        repairRoadOverCostMetal = costMetal;
                        repairRoadOverCostMoney = costMoney;
                    }
                }
            }


            for (int i = 0; i < MainUI.damageNumbers.Count; i++)
            {
                // A damage number whose Draw returns true is removed. Decrementing i keeps the
                // next entry from being skipped once the list shifts down.
                if (MainUI.damageNumbers[i].Draw(Shared.cameraPlanet))
                {
                    MainUI.damageNumbers.RemoveAt(i--);
                }
            }
            
            
            // opened is set only after a full UI draw has finished.
            this.opened = true;
        }

        /// <summary>
        /// Mainly figures out what's visible and draws those models to the screen
        /// </summary>
        private void RenderModels()
        {
            // The passes run in this order each frame; infrastructure is drawn last, with alpha
            // blending.
            this.RenderDeposits();
            this.RenderBuildings();
            this.RenderBiospheres();
            this.RenderBuildingsOnUI();
            this.RenderInfrastructure();
        }

        private void RenderDeposits()
        {
            for (int i = 0; i < this.planet.deposits.Count; i++)
            {
                // Only deposits the local race can see are processed. Each one's height comes from
                // the terrain under its hex times 8, the same factor the infrastructure pass uses.
                if (this.planet.IsDepositVisible(i, Level.myRace))
                {
                    Vector3 pos = this.planet.mapHex[this.planet.deposits[i].sq].center;
                    pos.Y = this.planet.map[this.planet.deposits[i].sq].heightOfTerrainUnderCenter * 8f;

                     float dist = Vector3.Distance(new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X, 0, pos.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
                    
                    float decreaseHeight = (dist * dist) / (1600 * 1600);
                    decreaseHeight *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;
                }
            }
        }

        /// <summary>
        /// Draws a building model for each piece of infrastructure on a hex the local race has
        /// explored. Multi-hex buildings flagged to repeat per hex are drawn on every hex they
        /// cover.
        /// </summary>
        private void RenderInfrastructure()
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

            for (int i = 0; i < this.planet.infrastructure.Count; i++)
            {
                // The alpha is declared once per building, so each building starts fully opaque.
                float alphaInfrastructure = 1f;

                // A negative hex index means the infrastructure has no map position, and it is
                // skipped before the explored lookup.
                if (this.planet.infrastructure[i].sq >= 0 && this.planet.map[this.planet.infrastructure[i].sq].isExplored[Level.myRace])
                {
                    List<int> l = new List<int>();
                    l.Add(this.planet.infrastructure[i].sq);

                    if (planet.infrastructure[i].building.size > 0 && planet.infrastructure[i].building.buildingInEachHex)
                    {
                        // Shared.HexList supplies the surrounding hexes, which are added after the
                        // building's own hex.
                        int[] list = Shared.HexList(this.planet.infrastructure[i].sq, planet.numGridsx, planet.numGridsy, true);         
                        l.AddRange(list);
                    }



                    float sca = this.planet.gridSize * 3.205128e-05f * 0.5f;

                    for(int j = 0; j < l.Count; j++)
                    {
                        int sq = l[j];

                        Vector3 pos = new Vector3(this.planet.mapHex[sq].center.X, this.planet.mapHex[sq].center.Y, this.planet.mapHex[sq].center.Z);

                        // Wrap handling: when the camera X is below 1966080 (a tenth of 19660800),
                        // hexes past 4915200 are shifted left by 9830400. When the camera X is
                        // above 7864320, hexes below 4915200 are shifted right. This way buildings
                        // on the far side of the seam appear next to the camera.
                        if (Shared.cameraPlanet.cameraPosition.X < 19660800 / 10.0f && pos.X > 19660800 / 4.0f)
                        {
                            pos.X -= 19660800 / 2.0f;
                        }
                        if (Shared.cameraPlanet.cameraPosition.X > 19660800 / 10.0f * 4 && pos.X < 19660800 / 4.0f)
                        {
                            pos.X += 19660800 / 2.0f;
                        }

                        // The height comes from the terrain under the hex times 8, lowered by half
                        // the camera height and moved back by the terrain Z offset, as for ground
                        // orbitals.
                        pos.Y = this.planet.map[sq].heightOfTerrainUnderCenter * 8f;

                        pos.Y -= Shared.cameraPlanet.cameraPosition.Y / 2;
                        pos.Z -= terrain.zoffset;

                        float dist = Vector3.Distance(new Vector3(pos.X - Shared.cameraPlanet.cameraPosition.X, 0, pos.Z - Shared.cameraPlanet.cameraPosition.Z), Vector3.Zero);
                        
                        // The same distance-squared drop as the UI overlays keeps the model
                        // aligned with the terrain. For example, 160000 units away at camera
                        // height 1300000, it drops by 10000.
                        float decreaseHeight = (dist * dist) / (1600 * 1600);
                        decreaseHeight *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;
                        
                        pos.Y -= decreaseHeight;

                        Vector3 drawShipRot = new Vector3();
                       
                        drawShipRot = Shared.cameraPlanet.cameraPosition - pos;
                        drawShipRot.X += 19660800 / 2.0f;
                        drawShipRot.Z += 19660800 / 2.0f;
                        drawShipRot.X /= 19660800 / 2.0f;
                        drawShipRot.Z /= 19660800 / 2.0f;

                        float AdjustRot = 0;


                        // Unlike the orbitals, the roll here is 90 + X*270, so a camera directly
                        // above gives a roll of 360 degrees and a yaw of 0.
                        drawShipRot = new Vector3(270f + -drawShipRot.Z * 270f, AdjustRot, 90f + drawShipRot.X * 270f);


                        // Infrastructure fades three times faster than orbitals: at 2002000 the
                        // alpha is 1 - 250000/500000 = 0.5, and it reaches 0 at 2252000.
                        if (dist > 1752000f)
                        {
                            // fade building quad as you go further away.
                            alphaInfrastructure = 1 - ((dist - 1752000f) / 500000f);
                        }

                        {
                            // The model is drawn at 2500 times the grid-based scale, with the
                            // planet passed along.
                            Predestination.Shared.DrawBuilding(Shared.cameraPlanet, planet.infrastructure[i].building, 2500f * sca, alphaInfrastructure, pos, drawShipRot, planet, true);
                        }
                    }
                }
            }
        }
    }
}
