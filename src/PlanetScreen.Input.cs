/*
 * Turns mouse, wheel and keyboard input on the planet map into camera moves, radial-menu actions
 * and placements, and repaints the hex tint layers that preview them. HandleInput first passes
 * input to the shared UI and the side windows, then finds the hovered hex and hands right clicks
 * to HandleRadialMenus. It then pans, starts zooms and applies a left click to whichever placement
 * mode is active. ProcessZoom advances the zoom animation and turns cameraHeight into camera
 * position, pitch and terrain offset. RefreshMap rebuilds the tint layers in a fixed order; its
 * facility preview sets infrastructureBeingPlaced.canplace, which the click in HandleInput reads.
 * The placement fields (placingBuilding, placingCity, infrastructureBeingPlaced, roadBeingPlaced
 * and the selected scout) are shared by all of these methods.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Predestination
{
public partial class PlanetScreen : GameScreen
{
    /// <summary>
    /// Advances any running pan or height animation and derives the camera from cameraHeight, which
    /// is kept between zoomLimit (closest) and 1 (farthest). scrolldif is not read here; the wheel
    /// is handled in HandleInput.
    /// </summary>
    void ProcessZoom(int scrolldif)
    {
        // Both flags are read from the height as it stood before this frame's step, so they lag
        // one frame behind the height changes made below.
        if (cameraHeight >= 1)
        {
            zoomedout = true;
        }
        else
        {
            zoomedout = false;
        }
        if (cameraHeight <= 0.2f)
        {
            zoomedin = true;
        }
        else
        {
            zoomedin = false;
        }
        // Fully zoomed out with no pan animation running, no colony counts as nearest; -99 is only
        // a negative marker that every colonyNearest >= 0 check rejects.
        if (zoomedout)
        {
            if (!zooming)
            {
                colonyNearest = -99;
            }
        }

        // While paused, the animation and the height stay frozen, but the camera position below is
        // still recomputed from them.
        if (!Shared.paused)
        {
            if (zooming)
            {
                // Each step removes a share of the remaining value plus a floor of 0.5 per second,
                // so the move slows near its end but still finishes. With deltaTime 0.016 and
                // zoomPercentage 1, the step is 0.016 + 0.008 = 0.024; near zero it is about
                // 0.008.
                zoomPercentage -= Math.Max((zoomPercentage * Shared.deltaTime) + (0.5f * Shared.deltaTime), 0.5f * Shared.deltaTime);
                // Below 0.001 the pan snaps onto its target and ends, so the last tiny steps are
                // not run.
                if (zoomPercentage < 0.001f)
                {
                    zoomPercentage = 0;
                    zooming = false;
                }
                // Linear blend from the start point (zoomPercentage 1) to the target (0). At 0.25
                // the centre is 0.25 × start + 0.75 × target, three quarters of the way there.
                // Only X and Z are taken; the height comes from cameraHeight.
                Vector3 zoomCenter = ((originalToLocation * zoomPercentage) + (zoomToLocation * (1 - zoomPercentage)));
                Shared.cameraPlanet.cameraPosition.X = zoomCenter.X;
                Shared.cameraPlanet.cameraPosition.Z = zoomCenter.Z;
            }
            // Height moves with the same eased step as the pan; zooming in wins if both flags are
            // set.
            if (zoomingin)
            {
                cameraHeight -= Math.Max((cameraHeight * Shared.deltaTime) + (0.5f * Shared.deltaTime), 0.5f * Shared.deltaTime);
            }
            else if (zoomingout)
            {
                cameraHeight += Math.Max((cameraHeight * Shared.deltaTime) + (0.5f * Shared.deltaTime), 0.5f * Shared.deltaTime);
            }
            // The clamps run after the step, so an overshoot past either bound ends the zoom
            // exactly on that bound. Reaching the top also clears the nearest colony.
            if (cameraHeight <= zoomLimit)
            {
                zoomingin = false;
                cameraHeight = zoomLimit;
            }
            if (cameraHeight >= 1)
            {
                zoomingout = false;
                cameraHeight = 1;
                colonyNearest = -99;
            }
        }

        // Near a colony the camera is kept above its terrain. The terrain height under the
        // colony's centre square is scaled by 50 / (6144 × 1600) into cameraHeight units and used
        // as a floor. cameraHeight itself is left unchanged, so the floor stops applying once
        // colonyNearest is cleared.
        float actualCameraHeight = cameraHeight;
        if (planet != null)
        {
            // The count check stops an index left over from a removed colony from throwing.
            if (colonyNearest >= 0)
            {
                if (planet.colonies.Count > colonyNearest)
                {
                    int sq = planet.colonies[colonyNearest].sq;
                    float hgt = planet.map[sq].heightOfTerrainUnderCenter;
                    actualCameraHeight = Math.Max(cameraHeight, (hgt * 50f) / (6144f * 1600f));
                }
            }
        }

        // X wraps round over a span of 6144 × 1600 = 9,830,400. C# % keeps the sign of a negative
        // operand, so a negative X is first shifted up by one span; for example -1000 becomes
        // 9,829,400. Z only gets the modulo and is clamped below.
        if (Shared.cameraPlanet.cameraPosition.X < 0)
        {
            Shared.cameraPlanet.cameraPosition.X += 6144 * 1600;
        }
        Shared.cameraPlanet.cameraPosition.X %= 6144 * 1600;
        Shared.cameraPlanet.cameraPosition.Z %= 6144 * 1600;

        // Maps cameraHeight 0..1 to a height between 0.015 and 0.99 of 1,300,000. A cameraHeight
        // of 1 gives 1,287,000; 0.2 gives 0.21 × 1,300,000 = 273,000.
        Shared.cameraPlanet.cameraPosition.Y = ((actualCameraHeight * 0.975f) + 0.015f) * 1300000f;
        // The margin equals 1,300,000 minus the camera height, so the lower the camera, the
        // further Z may move past the band from 1,713,120 to 3,305,920. At Y 1,287,000 the margin
        // is 13,000, which allows 1,700,120 to 3,318,920; at Y 273,000 the margin is 1,027,000.
        float yLim = 400000 + 800000f - Shared.cameraPlanet.cameraPosition.Y + 100000;
        if (Shared.cameraPlanet.cameraPosition.Z < 1713120f - yLim)
        {
            Shared.cameraPlanet.cameraPosition.Z = 1713120f - yLim;
        }
        if (Shared.cameraPlanet.cameraPosition.Z > 3305920f + yLim)
        {
            Shared.cameraPlanet.cameraPosition.Z = 3305920f + yLim;
        }

        // Pitch and terrain offset use the floored height, capped at 1.
        float colonyzoomHeight = 1;
        if (actualCameraHeight < 1)
        {
            colonyzoomHeight = actualCameraHeight;
        }
        // Pitch blends from -1.57 at height 1 to -0.9 at height 0, weighted by the square root of
        // the height, so it changes fastest near the ground. At height 0.25 the weight is 0.5,
        // giving -0.785 - 0.45 = -1.235.
        Shared.cameraPlanet.updownRot = -1.57f * (float)Math.Sqrt((double)colonyzoomHeight) + -0.9f * (1f - (float)Math.Sqrt((double)colonyzoomHeight));
        // The terrain offset grows from 0 at height 1 to 30,000 at height 0; a height of 0.25
        // gives 22,500.
        terrain.zoffset = 30000 - (int)((float)colonyzoomHeight * 30000f);
    }

    /// <summary>
    /// After the shared UI, the side windows take their input, then the hex under the mouse is
    /// found, the ring menus run, the map pans (drag or WASD) and zooms (wheel), and a click on the
    /// map places whatever the windows picked: a building, a city, a facility, a road, a scout
    /// target, a bomb, troops or a spy pod. A right click drops the picked building, facility or
    /// scout.
    /// </summary>
    public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
    {
        // The shared UI gets the input first, even when the early return below then skips this
        // screen's own handling.
        MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);
        // Nothing on this screen reacts while the end-turn step runs, the game is paused, menus
        // are disabled or no planet is shown.
        if (Shared.executingEndTurnMethod || Shared.paused || MainUI.menusDisabled || planet == null)
            return;
        // Each side window takes input only while it is activated; the resource window below
        // always does.
        if (globalWindow.activated)
            globalWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
        if (colonyWindow.activated)
            colonyWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
        if (hostileWindow.activated)
            hostileWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
        if (infrastructureStatWindow.activated)
            infrastructureStatWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
        // Last, as its press marks the rectangle the side windows share, which would block their
        // own checks of Shared.interactedWithMenu (the Stats tab's city icons).
        resourceWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        // Handled only when not already fully zoomed out. Setting interactedWithMenu makes overUI
        // true below, so the same click is not also applied to the map.
        if (click && !zoomedout && zoomOutButton.Contains(x, y))
        {
            ZoomOut();
            Shared.interactedWithMenu = true;
        }
        // On an asteroid field handling stops after the windows and the zoom-out button: there is
        // no hex picking, radial menu, panning, wheel zoom or placement.
        if (planet.environmentType == Planet.EnvironmentType.AsteroidField)
            return;
        // All the side windows share the resource window's rectangle.
        bool overUI = Shared.interactedWithMenu || resourceWindow.bounds.Contains(x, y);
        // Negative when the mouse is over no hex; the click handling below returns early in that
        // case.
        closestHexToMouse = GetClosestMapSquare(x, y);
        mouseoverHex = closestHexToMouse;
        // The ghost road exists only while a facility is being placed. Its path search reruns only
        // when the hovered hex changes, not every frame.
        if (infrastructureBeingPlaced == null)
            ghostRoad = null;
        else if (ghostRoad == null || previousMouseoverHex != closestHexToMouse)
            RefreshGhostRoad();
        // The radial menus run before the pan code and receive the right-button release. After a
        // right drag, movedMap is still true on the release frame, so that release opens no menu.
        HandleRadialMenus(x, y, click, rightClickRelease);

        // Dragging with either button pans the map, unless the mouse is over a window or a zoom
        // animation is moving the camera.
        if ((leftmousedown || rightmousedown) && (xdif != 0 || ydif != 0) && !overUI && !zooming)
        {
            // The map follows the mouse; a pixel covers more ground the higher the camera.
            float panSpeed = Shared.cameraPlanet.cameraPosition.Y * 1.7f / GameOptions.screenHeight;
            // At Y 1,287,000 on a 1080-pixel-high screen, one pixel is about 1,287,000 × 1.7 /
            // 1080 ≈ 2,026 units. The camera moves against the mouse delta.
            Shared.cameraPlanet.cameraPosition.X -= xdif * panSpeed;
            Shared.cameraPlanet.cameraPosition.Z -= ydif * panSpeed;
            movingMap = true;
            movedMap = true;
        }
        // WASD panning scales with camera height and frame time: at Y 273,000 and deltaTime 0.016,
        // a held key moves 4,368 units that frame. It is skipped while keyboardLock is set or a
        // zoom animates.
        if (!KeyboardHandler.keyboardLock && !zooming)
        {
            float keySpeed = Shared.cameraPlanet.cameraPosition.Y * Shared.deltaTime;
            if (KeyboardHandler.IsKeyHeld(Keys.W)) Shared.cameraPlanet.cameraPosition.Z -= keySpeed;
            if (KeyboardHandler.IsKeyHeld(Keys.S)) Shared.cameraPlanet.cameraPosition.Z += keySpeed;
            if (KeyboardHandler.IsKeyHeld(Keys.A)) Shared.cameraPlanet.cameraPosition.X -= keySpeed;
            if (KeyboardHandler.IsKeyHeld(Keys.D)) Shared.cameraPlanet.cameraPosition.X += keySpeed;
        }
        // Wheel up zooms in anywhere off the windows; wheel down zooms out unless the camera is
        // already at the top.
        if (scrolldif > 0 && !overUI)
            TryToZoomIn();
        if (scrolldif < 0 && !overUI && !zoomedout)
            ZoomOut();
        // movedMap stays true until both buttons are up, which lets the radial menus ignore the
        // release that ends a drag.
        if (!leftmousedown && !rightmousedown)
            movedMap = false;

        // A right click off the windows cancels building, facility and scout selection; city and
        // road placement are not touched here.
        if (rightClick && !overUI)
        {
            placingBuilding = false;
            infrastructureBeingPlaced = null;
            globalWindow.selectedScout = -1;
        }
        // Everything below is left-click placement, which needs a click on a hex outside the
        // windows.
        if (!click || overUI || closestHexToMouse < 0)
            return;
        // The branches form a priority order: building, city, facility, road, scout, bomb, troops,
        // spy pod. Only the first that applies acts on a click. The building branch also needs the
        // placement check to have passed and a nearest colony index within range.
        if (placingBuilding && canPlaceBuildingHere && buildingBeingPlaced != null && buildingBeingPlacedSquare >= 0 && colonyNearest >= 0 && colonyNearest < planet.colonies.Count)
        {
            Colony colony = planet.colonies[colonyNearest];
            if (colony.CanBuildMore(buildingBeingPlaced, Level.myRace))
            {
                colony.PlaceBuilding(buildingBeingPlaced, buildingBeingPlacedSquare);
                planet.UpdateStats();
                // A moved building (placeOnlyOne) ends placement after one drop; otherwise the
                // same building stays selected for further drops.
                placingBuilding = !placeOnlyOne;
            }
        }
        else if (placingCity && planet.CheckIfCanPlaceColonyHere(closestHexToMouse, Level.myRace))
        {
            // The blueprint below is applied to the last colony in the list, which the code takes
            // to be the one just founded.
            planet.ColonisePlanet(closestHexToMouse, Level.myRace);
            // A city from a blueprint costs the race's colony price; one landed from orbit costs
            // its colony ship.
            if (cityBeingPlacedBlueprint != null)
            {
                planet.colonies[planet.colonies.Count - 1].ApplyBlueprint(cityBeingPlacedBlueprint, false, false, false);
                planet.metalStored -= Level.races[Level.myRace].colonyCostInMetal;
                Level.races[Level.myRace].spaceMoney -= Level.races[Level.myRace].colonyCostInMoney;
            }
            if (colonyShip != null)
            {
                // The colony ship is used up: it no longer colonises on arrival, and its state is
                // set to Unexist.
                colonyShip.coloniseOnArrival = false;
                colonyShip.state = Ship.ShipState.Unexist;
                colonyShip = null;
            }
            // All city-placement state is reset, so the next click is not another city.
            planet.placingColonyFromOrbit = false;
            placingCity = false;
            cityBeingPlacedBlueprint = null;
        }
        else if (infrastructureBeingPlaced != null && infrastructureBeingPlaced.canplace)
        {
            if (planet.AddInfrastructure(infrastructureBeingPlaced, closestHexToMouse, Level.myRace, false) != null)
            {
                planet.metalStored -= infrastructureBeingPlaced.costMetal;
                Level.races[Level.myRace].spaceMoney -= infrastructureBeingPlaced.costMoney;
                infrastructureBeingPlaced = null;
            }
        }
        else if (roadBeingPlaced != null && planet.AddRoad(roadBeingPlaced.type, closestHexToMouse))
        {
            planet.metalStored -= roadBeingPlaced.costMetal;
            Level.races[Level.myRace].spaceMoney -= roadBeingPlaced.costMoney;
            planet.RefreshRoads(false);
        }
        else if (globalWindow.selectedScout >= 0 && !planet.map[closestHexToMouse].isExplored[Level.myRace])
        {
            // Clicking a target this scout is already heading for cancels it.
            int sent = planet.CheckIfSurveyMissionSentToSquare(closestHexToMouse, globalWindow.selectedScout);
            // A non-negative result is the mission to delete; otherwise a new mission is sent to
            // the centre stored in mapHex for the clicked hex.
            if (sent >= 0)
                planet.DeleteScoutMission(sent, true);
            else
                planet.SendScoutMission(planet.mapHex[closestHexToMouse].center, planet.scoutDrones[globalWindow.selectedScout], true);
        }
        else if (hostileWindow.activated && hostileWindow.selectedBomb >= 0)
        {
            // The icon pools every ship's copy of the weapon; the first one ready fires.
            Weapon bomb = ((List<Weapon>)hostileWindow.bombIcon[hostileWindow.selectedBomb].tag).FirstOrDefault(w => w.CanFire());
            // When no copy can fire, the click does nothing and the bomb stays selected.
            if (bomb != null)
                planet.DropBombOnPlanet(bomb, closestHexToMouse, Level.myRace, false);
        }
        else if (hostileWindow.activated && hostileWindow.selectedTroop >= 0)
        {
            // A troop icon holds a single weapon, unlike the bomb icon's list; its own
            // fired-from-ship and crew flags are passed on.
            Weapon troops = (Weapon)hostileWindow.troopIcon[hostileWindow.selectedTroop].tag;
            planet.DropTroopOnPlanet(troops, closestHexToMouse, Level.myRace, troops.firedFromShip, true, false, troops.isShipCrew);
        }
        else if (hostileWindow.activated && hostileWindow.selectedSpyPod >= 0)
        {
            // The spy pod module and the ship it comes from are looked up by the same icon index.
            planet.DropSpyOnPlanet((Module)hostileWindow.spyPodIcon[hostileWindow.selectedSpyPod].tag, closestHexToMouse, Level.myRace, hostileWindow.spyPodIconShip[hostileWindow.selectedSpyPod], true, false);
        }
    }

    /// <summary>
    /// Previews the road a facility on the hovered hex would be joined by: the shortest route from
    /// any city. AddInfrastructure builds it and charges its cost; it is valid only when a route
    /// exists and the facility and road together are affordable.
    /// </summary>
    void RefreshGhostRoad()
    {
        // Remembered so that HandleInput reruns this method only when the hovered hex changes.
        previousMouseoverHex = closestHexToMouse;
        ghostRoadInts = null;
        // Each colony gets a path search to a trial facility at the hovered hex. A strictly
        // shorter, non-empty path wins, so a tie keeps the lower colony index; lengths 5, 3, 3
        // pick colony 1.
        for (int c = 0; c < planet.colonies.Count; c++)
        {
            List<int> path = planet.CalculateRoadPath(c, new Infrastructure(infrastructureBeingPlaced.building, closestHexToMouse, Level.myRace, planet.numGridsx, planet.numGridsy));
            if (path != null && path.Count > 0 && (ghostRoadInts == null || path.Count < ghostRoadInts.Count))
            {
                ghostRoadInts = path;
                ghostRoadColony = c;
            }
        }
        // The list is rebuilt even when there is no route, so an empty list is what marks "no
        // road".
        ghostRoad = new List<Road>();
        if (ghostRoadInts != null)
            foreach (int sq in ghostRoadInts)
                ghostRoad.Add(new Road(ghostRoadType, sq, 0, false));
        // A sample road of the chosen type gives the cost per hex; a 3-hex path at 2 metal each
        // costs 6 metal.
        Road road = new Road(ghostRoadType, 0, 0, false);
        ghostRoadMetalCost = ghostRoad.Count * road.costMetal;
        ghostRoadMoneyCost = ghostRoad.Count * road.costMoney;
        // Validity needs at least one hex and enough stock for road and facility together. For
        // example, 6 road metal plus 20 facility metal needs metalStored of at least 26; money is
        // checked the same way.
        ghostRoadValid = ghostRoad.Count > 0 && planet.metalStored >= ghostRoadMetalCost + infrastructureBeingPlaced.costMetal && Level.races[Level.myRace].spaceMoney >= ghostRoadMoneyCost + infrastructureBeingPlaced.costMoney;
        ghostRoadMessage = ghostRoad.Count == 0 ? "No road to a city" : ghostRoadValid ? "" : "Not enough metal or money";
    }

    /// <summary>
    /// Works in two modes. Above colony zoom (not zoomed in and not zooming), the road, city,
    /// facility and planet menus run in that order; at colony zoom only the building menu runs. A
    /// menu's HandleInput returns text when a button is chosen: the prefix names the action and the
    /// rest parses as the index given to Open. alreadyOpenedOne stops one right click from opening
    /// more than one menu.
    /// </summary>
    void HandleRadialMenus(int x, int y, bool click, bool rightclick)
    {
        if (!zoomedin && !zooming)
        {
            bool alreadyOpenedOne = false;
            // While a facility, a building or a scout target is being placed, right clicks are
            // withheld from the menus, so they only cancel the placement in HandleInput.
            if (infrastructureBeingPlaced != null)
            {
                rightclick = false;
            }
            if (placingBuilding == true)
            {
                rightclick = false;
            }
            if (globalWindow.selectedScout >= 0)
            {
                rightclick = false;
            }
            string radialMenuResult = radialMenuRoad.HandleInput(x, y, click, rightclick);
            if (radialMenuResult.Length > 0)
            {
                if (radialMenuResult.StartsWith("Info Road"))
                {
                    // A result of "Info Road" followed by 7 gives road 7. Health is shown against
                    // a fresh road of the same type, which the code uses as the full value.
                    int inf = int.Parse(radialMenuResult.Replace("Info Road", ""));
                    Road newRoad2 = new Road(planet.roads[inf].type, 0, 0, false);
                    string description = planet.roads[inf].hp + " / " + newRoad2.hp + " HP.";
                    // A road may be linked to a facility, a city or both, and each link adds a
                    // line.
                    if (planet.roads[inf].linkedInfrastructureIndex >= 0)
                    {
                        description = description + " \n Connected to " + planet.infrastructure[planet.roads[inf].linkedInfrastructureIndex].name;
                    }
                    if (planet.roads[inf].linkedColonyIndex >= 0)
                    {
                        // A city without a blueprint is named from the planet owner's demonym.
                        if (planet.colonies[planet.roads[inf].linkedColonyIndex].blueprint == null)
                        {
                            description = description + " \n Connected to " + Level.races[planet.owner].demonym + " City";
                        }
                        else
                        {
                            description = description + " \n Connected to " + planet.colonies[planet.roads[inf].linkedColonyIndex].blueprint.blueprintName;
                        }
                    }
                    MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.Text, planet.roads[inf].type.ToString(), description, "", null, new Rectangle(x - 5, y - 5, 10, 10), false);
                }
                if (radialMenuResult.StartsWith("Demolish Road"))
                {
                    int inf = int.Parse(radialMenuResult.Replace("Demolish Road", ""));
                    // Demolish, repair and upgrade all act on every index GetRoadIndices returns
                    // for the chosen road, not just the one segment.
                    List<int> roadIndices = planet.GetRoadIndices(inf);
                    planet.DemolishRoad(roadIndices, true);
                }
                if (radialMenuResult.StartsWith("Repair Road"))
                {
                    int inf = int.Parse(radialMenuResult.Replace("Repair Road", ""));
                    List<int> roadIndices = planet.GetRoadIndices(inf);
                    Road newRoad = new Road(planet.roads[inf].type, 0, 0, false);
                    // Each segment below full health is set to full, at a money cost of a tenth of
                    // the full health in integer division, however much health was missing. With
                    // full health 100, every damaged segment costs 10.
                    for (int i = 0; i < roadIndices.Count; i++)
                    {
                        if (planet.roads[roadIndices[i]].hp < newRoad.hp)
                        {
                            planet.roads[roadIndices[i]].hp = newRoad.hp;
                            Level.races[Level.myRace].spaceMoney -= newRoad.hp / 10;
                        }
                    }
                }
                if (radialMenuResult.StartsWith("Upgrade Road"))
                {
                    int inf = int.Parse(radialMenuResult.Replace("Upgrade Road", ""));
                    List<int> roadIndices = planet.GetRoadIndices(inf);
                    // Upgrade chain is Road, Railway, UnderGround, Teleporter. A Teleporter, the end
                    // of the chain, or a type outside it is left as it is, unpaid.
                    Road.RoadType newType = planet.roads[inf].type;
                    // Each test reads the stored type, not newType, so a road moves up only one
                    // step per upgrade.
                    if (planet.roads[inf].type == Road.RoadType.Road)
                    {
                        newType = Road.RoadType.Railway;
                    }
                    if (planet.roads[inf].type == Road.RoadType.Railway)
                    {
                        newType = Road.RoadType.UnderGround;
                    }
                    if (planet.roads[inf].type == Road.RoadType.UnderGround)
                    {
                        newType = Road.RoadType.Teleporter;
                    }
                    Road newRoad3 = new Road(newType, 0, 0, false);
                    Road oldRoad = new Road(planet.roads[inf].type, 0, 0, false);
                    // The loop does not run when the type is unchanged. Per segment, the price is
                    // the health gained: going from 100 to 250 costs 150 metal and 150 / 10 = 15
                    // money.
                    for (int i = 0; i < roadIndices.Count && newType != oldRoad.type; i++)
                    {
                        planet.roads[roadIndices[i]].hp = newRoad3.hp;
                        planet.roads[roadIndices[i]].type = newType;
                        int price = newRoad3.hp - oldRoad.hp;
                        Level.races[Level.myRace].spaceMoney -= price / 10;
                        planet.metalStored -= price;
                    }
                }
            }
            else
            {
                // With no menu result, a right-click release over a hex with a road opens the road
                // menu for the last road found on that hex.
                if (closestHexToMouse >= 0)
                {
                    int nrind = -1;
                    for (int i = 0; i < planet.roads.Count; i++)
                    {
                        if (planet.roads[i].sq == closestHexToMouse)
                        {
                            nrind = i;
                        }
                    }
                    if (nrind >= 0)
                    {
                        // Set whenever the hex has a road, even without a right click, so the
                        // city, facility and planet menus never open on a road hex.
                        alreadyOpenedOne = true;
                        if (((((!radialMenuPlanet.isOpen && !radialMenuRoad.isOpen) && movedMap == false)) && (!radialMenuPlanet.animating)) && rightclick)
                        {
                            radialMenuRoad.EnableAllButtons();
                            // On planets the player does not own, Demolish is disabled.
                            if (planet.owner != Level.myRace)
                            {
                                radialMenuRoad.DisableButton("Demolish");
                            }
                            radialMenuRoad.Open(x, y, nrind, true);
                        }

                    }
                }
            }
            // City menu results carry a colony index.
            string radialMenuResult3 = radialMenuCity.HandleInput(x, y, click, rightclick);
            if (radialMenuResult3.Length > 0)
            {
                if (radialMenuResult3.StartsWith("Info City"))
                {
                    int inf = int.Parse(radialMenuResult3.Replace("Info City", ""));
                    MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipCity, "", "", "", planet.colonies[inf],
                        new Rectangle(x - 5, y - 5, 10, 10), false);
                }
                if (radialMenuResult3.StartsWith("Open City"))
                {
                    int inf = int.Parse(radialMenuResult3.Replace("Open City", ""));
                    ZoomToColony(planet.colonies[inf]);
                }
                if (radialMenuResult3.StartsWith("Demolish City"))
                {
                    int inf = int.Parse(radialMenuResult3.Replace("Demolish City", ""));
                    planet.DestroyColony(inf, false);
                }
                // Zooms to the city and switches the colony window straight to its blueprint tab,
                // closing the resource graph.
                if (radialMenuResult3.StartsWith("Change Blueprint"))
                {
                    int inf = int.Parse(radialMenuResult3.Replace("Change Blueprint", ""));
                    ZoomToColony(planet.colonies[inf]);
                    colonyWindow.cityStatsTab.activated = false;
                    colonyWindow.buildingListTab.activated = false;
                    colonyWindow.blueprintTab.activated = true;
                    PlanetScreen.instance.resourceWindow.CloseGraph();
                }
            }
            else
            {
                // The menu opens when the hovered hex is in the range-1 hex list around a city's
                // square. The first matching city wins, and setting i to 99999 ends the loop.
                for (int i = 0; i < planet.colonies.Count; i++)
                {
                    List<int> list = Shared.RecursiveHexList(planet.colonies[i].sq, planet.numGridsx, planet.numGridsy, 1);
                    if (((((!radialMenuPlanet.isOpen && !radialMenuCity.isOpen) && movedMap == false)) && (!radialMenuPlanet.animating)) && rightclick)
                    {
                        if (list.Contains(closestHexToMouse) && alreadyOpenedOne == false)
                        {
                            alreadyOpenedOne = true;
                            radialMenuCity.EnableAllButtons();
                            // On planets the player does not own, Demolish, Open and Blueprint are
                            // disabled.
                            if (planet.owner != Level.myRace)
                            {
                                radialMenuCity.DisableButton("Demolish");
                            }
                            if (planet.owner != Level.myRace)
                            {
                                radialMenuCity.DisableButton("Open");
                            }
                            if (planet.owner != Level.myRace)
                            {
                                radialMenuCity.DisableButton("Blueprint");
                            }
                            radialMenuCity.Open(x, y, i, true);
                            i = 99999;
                        }
                    }
                }
            }
            // Facility menu results carry an index into planet.infrastructure.
            string radialMenuResult2 = radialMenuInfrastructure.HandleInput(x, y, click, rightclick);
            if (radialMenuResult2.Length > 0)
            {
                if (radialMenuResult2.StartsWith("Info Infrastructure"))
                {
                    int inf = int.Parse(radialMenuResult2.Replace("Info Infrastructure", ""));
                    MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipInfrastructure, "", "", "", planet.infrastructure[inf],
                        new Rectangle(x - 5, y - 5, 10, 10), false);
                }
                if (radialMenuResult2.StartsWith("Open Infrastructure"))
                {
                    int inf = int.Parse(radialMenuResult2.Replace("Open Infrastructure", ""));
                    ZoomToInfrastructure(inf);
                }
                if (radialMenuResult2.StartsWith("Demolish Infrastructure"))
                {
                    int inf = int.Parse(radialMenuResult2.Replace("Demolish Infrastructure", ""));
                    // Demolition goes by the facility's square, not by its index.
                    planet.DemolishInfrastructureInSquare(planet.infrastructure[inf].sq);
                }
            }
            else
            {
                // Only salvageable facilities whose territory holds the hovered hex open the menu,
                // and only when no road or city menu opened first; the first match ends the loop.
                for (int i = 0; i < planet.infrastructure.Count; i++)
                {
                    if (((((!radialMenuInfrastructure.isOpen) && movedMap == false)) && (!radialMenuPlanet.animating)) && rightclick)
                    {
                        if (planet.infrastructure[i].territory.Contains(closestHexToMouse) && planet.infrastructure[i].building.salvageable && alreadyOpenedOne == false)
                        {
                            alreadyOpenedOne = true;
                            radialMenuInfrastructure.EnableAllButtons();
                            if (planet.owner != Level.myRace)
                            {
                                radialMenuInfrastructure.DisableButton("Demolish");
                            }
                            if (planet.owner != Level.myRace)
                            {
                                radialMenuInfrastructure.DisableButton("Open");
                            }
                            radialMenuInfrastructure.Open(x, y, i, true);
                            i = 99999;
                        }
                    }
                }
            }

            string radialMenuResult4 = radialMenuPlanet.HandleInput(x, y, click, rightclick);
            if (radialMenuResult4.Length > 0)
            {
                // Each map mode turns the grid off and switches on at most one overlay, so the
                // modes stay exclusive.
                if (radialMenuResult4 == "Map: Basic")
                {
                    GameOptions.planetScreenShowGrid = false;
                    GameOptions.PRIVATEplanetScreenShowResourceBlobs = false;
                    GameOptions.PRIVATEplanetScreenShowEnvironments = false;
                    GameOptions.PRIVATEplanetScreenShowEnergy = false;
                }
                if (radialMenuResult4 == "Map: Resource")
                {
                    GameOptions.planetScreenShowGrid = false;
                    GameOptions.PRIVATEplanetScreenShowResourceBlobs = true;
                    GameOptions.PRIVATEplanetScreenShowEnvironments = false;
                    GameOptions.PRIVATEplanetScreenShowEnergy = false;
                }
                if (radialMenuResult4 == "Map: Environment")
                {
                    GameOptions.planetScreenShowGrid = false;
                    GameOptions.PRIVATEplanetScreenShowResourceBlobs = false;
                    GameOptions.PRIVATEplanetScreenShowEnvironments = true;
                    GameOptions.PRIVATEplanetScreenShowEnergy = false;
                }
                if (radialMenuResult4 == "Map: Energy")
                {
                    GameOptions.planetScreenShowGrid = false;
                    GameOptions.PRIVATEplanetScreenShowResourceBlobs = false;
                    GameOptions.PRIVATEplanetScreenShowEnvironments = false;
                    GameOptions.PRIVATEplanetScreenShowEnergy = true;
                }
            }
            else
            {
                // The planet menu opens off the map, on an empty hex or on an unexplored one, and
                // only if no other menu opened this frame. Each overlay button is disabled until
                // the matching sensor is enabled for the player's race.
                if (((((((!radialMenuPlanet.isOpen && !radialMenuCity.isOpen)) && movedMap == false)) && (!radialMenuPlanet.animating)) && rightclick) && (closestHexToMouse < 0 || planet.map[closestHexToMouse].isEmpty || planet.map[closestHexToMouse].isExplored[Level.myRace] == false) && alreadyOpenedOne == false)
                {
                    alreadyOpenedOne = true;
                    radialMenuPlanet.EnableAllButtons();
                    if (!Level.races[Level.myRace].enableResourceSensors)
                    {
                        radialMenuPlanet.DisableButton("Resource");
                    }
                    if (!Level.races[Level.myRace].enableEnvironmentalSensors)
                    {
                        radialMenuPlanet.DisableButton("Environment");
                    }
                    if (!Level.races[Level.myRace].enableSolarSensors)
                    {
                        radialMenuPlanet.DisableButton("Energy");
                    }
                    radialMenuPlanet.Open(x, y, true);

                }
            }
        }
        else
        {
            // At colony zoom, the building menu runs only once the zoom has ended, the player owns
            // the planet and the nearest colony exists.
            if (!zooming)
            {
                if (colonyNearest >= 0)
                {
                    // The checks are chained through go, so each test runs only if the earlier
                    // ones passed; the index is compared with Count before the colony is read.
                    bool go = true;
                    if (go == true)
                    {
                        if (planet == null)
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        if (!planet.exists)
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        if (planet.owner != Level.myRace)
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        if (planet.colonies == null)
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        if (!(planet.colonies.Count > colonyNearest))
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        if (colonyNearest < 0)
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        if (planet.colonies[colonyNearest] == null)
                        {
                            go = false;
                        }
                    }
                    if (go == true)
                    {
                        // Building results carry the building's square in the colony, and
                        // GetBuildingAt turns it back into a building.
                        string radialMenuResult5 = radialMenuBuilding.HandleInput(x, y, click, rightclick);
                        if (radialMenuResult5.Length > 0)
                        {
                            if (radialMenuResult5.StartsWith("Info Building"))
                            {
                                int inf = int.Parse(radialMenuResult5.Replace("Info Building", ""));
                                Building building = planet.colonies[colonyNearest].GetBuildingAt(inf);
                                MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipBuilding, "", "", "", building,
                                    new Rectangle(x - 5, y - 5, 10, 10), false);
                            }
                            if (radialMenuResult5.StartsWith("Demolish Building"))
                            {
                                int inf = int.Parse(radialMenuResult5.Replace("Demolish Building", ""));
                                planet.colonies[colonyNearest].DemolishBuilding(planet.colonies[colonyNearest].GetBuildingAt(inf));
                            }
                            // Moving lifts the building out and makes it the one being placed,
                            // with placeOnlyOne set so that HandleInput ends placement after one
                            // drop. It is removed with different DemolishBuilding arguments from a
                            // plain demolish, and the colony is detached from its blueprint.
                            if (radialMenuResult5.StartsWith("Move Building"))
                            {
                                int inf = int.Parse(radialMenuResult5.Replace("Move Building", ""));
                                Building building = planet.colonies[colonyNearest].GetBuildingAt(inf);
                                buildingBeingPlaced = building;
                                MainUI.tooltips.tooltipsDisabledTemporarily = true;
                                placingBuilding = true;
                                placeOnlyOne = true;
                                Shared.interactedWithMenu = true;

                                planet.colonies[colonyNearest].DemolishBuilding(building, false, true);
                                planet.colonies[colonyNearest].BreakFromBlueprint();
                            }
                        }
                        if (zoomedin && !zooming && colonyWindow.activated && !colonyWindow.animating && colonyNearest >= 0)
                        {
                            Building bMouseover = null;
                            // The hovered building's own hex replaces the hex under the mouse, so
                            // the menu and the tooltip check below are keyed to the building's
                            // square.
                            int squareMouseover = GetColonySquare(x, y, 0f);
                            if (this.mousedOverBuilding != null)
                            {
                                bMouseover = this.mousedOverBuilding;
                                squareMouseover = bMouseover.hexIndex;
                            }
                            // A right click on a building opens its menu, with Demolish and Move
                            // disabled for city buildings. If that menu is already open or
                            // animating and the same input also holds a click, the building
                            // tooltip is toggled instead.
                            if (rightclick && this.mousedOverBuilding != null)
                            {
                                if (bMouseover != null && ((!radialMenuBuilding.isOpen && movedMap == false) && !radialMenuBuilding.animating))
                                {
                                    radialMenuBuilding.EnableAllButtons();
                                    if (bMouseover.city)
                                    {
                                        radialMenuBuilding.DisableButton("Demolish");
                                        radialMenuBuilding.DisableButton("Move");
                                    }
                                    radialMenuBuilding.Open(x, y, squareMouseover, true);
                                }
                                else if (click)
                                {
                                    if (MainUI.tooltips.opened == true || MainUI.tooltips.tooltip.shouldDraw == true)
                                    {
                                        MainUI.tooltips.ForceClose();
                                    }
                                    else
                                    {
                                        MainUI.tooltips.ForceTooltipOpen(x, y, TooltipWindow.TooltipType.PlanetTooltipBuilding, "", "", "", bMouseover,
                                            new Rectangle(x - 5, y - 5, 10, 10), false);
                                    }
                                }
                            }
                            // An open building tooltip closes once the mouse leaves that
                            // building's hex and its range-1 ring, using 13 by 13 as the grid
                            // size. It stays open while the mouse is over the tooltip or the
                            // colony window.
                            if (MainUI.tooltips.opened == true && MainUI.tooltips.tooltip.background.animating == false && MainUI.tooltips.tooltip.building != null && MainUI.tooltips.tooltip.background.bounds.Contains(x, y) == false
                                && colonyWindow.background.Contains(x, y) == false)
                            {
                                List<int> bhexes = Shared.RecursiveHexList(MainUI.tooltips.tooltip.building.hexIndex, 13, 13, 1);
                                if (!bhexes.Contains(squareMouseover))
                                {
                                    MainUI.tooltips.ForceClose();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the hex tint layers in a fixed order, with each later layer painted over the
    /// earlier ones. The order is: base, environment or energy overlay, deposits, scout drones,
    /// colonies, the active placement preview, facility territories, scout targeting, and last the
    /// hovered-hex highlight. The guards return without painting when the planet, the map or the
    /// colour buffers are missing or too small; each buffer needs six entries per map square.
    /// </summary>
    public void RefreshMap()
    {
        if (planet == null)
        {
            return;
        }
        if (planet.map == null)
        {
            return;
        }
        if (planet.map.Length == 0)
        {
            return;
        }
        // Only the upper bound of closestHexToMouse is checked here; a negative value passes.
        if (!(closestHexToMouse < planet.map.Length))
        {
            return;
        }
        if (planet.mapHex.Length == 0)
        {
            return;
        }
        if (!(closestHexToMouse < planet.mapHex.Length))
        {
            return;
        }
        if (grids == null)
        {
            return;
        }
        if (gridsBorder == null)
        {
            return;
        }
        if (grids.Length < planet.map.Length * 6)
        {
            return;
        }
        if (gridsBorder.Length < planet.map.Length * 6)
        {
            return;
        }
        RefreshMapSubBlank();
		// The environment view wins over energy when both flags are set.
		if (GameOptions.PRIVATEplanetScreenShowEnvironments)
		{
			RefreshMapSubEnvironments();
		}
        else if (GameOptions.PRIVATEplanetScreenShowEnergy)
        {
            RefreshMapSubEnergy();
        }
		RefreshMapSubDeposits();
		// Scout drones are painted only on owned planets that have at least one drone.
		if (!(planet.owner < 0))
		{
			if (planet.scoutDrones != null && planet.scoutDrones.Count > 0)
			{
				RefreshMapSubScoutDrones();
			}
		}
		RefreshMapSubColonies();
		// At most one placement preview runs, with city first. The facility preview also sets
		// canplace, which the click in HandleInput reads.
		if (placingCity)
		{
			RefreshMapSubPlacingCity();
		}
		else if (infrastructureBeingPlaced != null)
		{
			RefreshMapSubPlacingInf();
		}
		else if (roadBeingPlaced != null)
		{
			RefreshMapSubPlacingRoad();
		}
		// Equal to zoomedout || zoomingout || zooming, so facility territories are tinted only
		// away from colony zoom or while the camera is moving between zooms.
		if (!(!zoomedout && !zoomingout) || zooming)
		{
			RefreshMapSubInfColour();
		}
		// Scout targeting is painted only when the planet has colonies and a hex is hovered.
		if (planet.colonies.Count > 0)
		{
			if (!(mouseoverHex < 0))
			{
                RefreshMapSubColonisedMouseover();
			}
		}
		// The white highlight is skipped while the map is being dragged or any radial menu is
		// open.
		if (!movingMap && !radialMenuPlanet.isOpen && !radialMenuBuilding.isOpen && !radialMenuCity.isOpen && !radialMenuInfrastructure.isOpen)
		{
			if (!(closestHexToMouse < 0))
			{
				MergeHexColour(closestHexToMouse, Colours.White, 100f, true);
			}
		}
    }

    /// <summary>
    /// Only previews scout targets: with a scout selected and an unexplored hex hovered, it tints a
    /// scoutArea-sized region and its centre. When the selected scout already has this target, the
    /// delete colour is used, since a click cancels it. A hex another mission already covers gets a
    /// faint tint, and a new target gets full strength.
    /// </summary>
    void RefreshMapSubColonisedMouseover()
    {
        if (globalWindow.selectedScout >= 0)
        {
            int hex = closestHexToMouse;
            if (hex > -1 && planet.map[hex].isExplored[Level.myRace] == false)
            {

                int alreadyOnWayIndex = planet.CheckIfSurveyMissionSentToSquare(hex);
                int ourselvesAlready = planet.CheckIfSurveyMissionSentToSquare(hex, globalWindow.selectedScout);
                if (ourselvesAlready >= 0)
                {
                    List<int> scoutHexes = Shared.RecursiveHexList(alreadyOnWayIndex, planet.numGridsx, planet.numGridsy, Level.races[Level.myRace].scoutArea, true);
                        MergeHexColour(scoutHexes, Colours.planetScoutLineDelete, 0.5f, true, false);
                        MergeHexColour(scoutHexes, Colours.planetScoutLineDelete, 0.25f, false, false);
						MergeHexColour(alreadyOnWayIndex, Colours.planetScoutLineDelete, 0.5f, true);
                        MergeHexColour(alreadyOnWayIndex, Colours.planetScoutLineDelete, 0.35f, false);
                }
                else if (alreadyOnWayIndex >= 0)
                {
                    List<int> scoutHexes = Shared.RecursiveHexList(hex, planet.numGridsx, planet.numGridsy, Level.races[Level.myRace].scoutArea, true);
                        MergeHexColour(scoutHexes, Colours.planetScoutLine, 0.25f, true, false);
                        MergeHexColour(scoutHexes, Colours.planetScoutLine, 0.05f, false, false);
						MergeHexColour(alreadyOnWayIndex, Colours.planetScoutLine, 0.3f, true);
                        MergeHexColour(alreadyOnWayIndex, Colours.planetScoutLine, 0.15f, false);
                }
                else
                {
                    List<int> scoutHexes = Shared.RecursiveHexList(hex, planet.numGridsx, planet.numGridsy, Level.races[Level.myRace].scoutArea, true);
                        MergeHexColour(scoutHexes, Colours.planetScoutLine, 0.5f, true, false);
                        MergeHexColour(scoutHexes, Colours.planetScoutLine, 0.25f, false, false);
						MergeHexColour(hex, Colours.planetScoutLine, 0.5f, true);
                        MergeHexColour(hex, Colours.planetScoutLine, 0.35f, false);
                }
            }
        }
    }

	/// <summary>
	/// In the environment view nothing is tinted here. Otherwise each facility with at least one
	/// explored hex in its territory is first painted in the explored colour at full weight, then
	/// in its own colour at 0.25, or 0.5 while the mouse is on its territory. Facilities with no
	/// explored hex are skipped.
	/// </summary>
	void RefreshMapSubInfColour()
	{
        if (GameOptions.PRIVATEplanetScreenShowEnvironments)
        {

        }
        else
        {
            for (int i = 0; i < planet.infrastructure.Count; i++)
            {
                bool anyOfThemExplored = false;
                for (int j = 0; j < planet.infrastructure[i].territory.Count; j++)
                {
                    if (planet.map[planet.infrastructure[i].territory[j]].isExplored[Level.myRace])
                    {
                        anyOfThemExplored = true;
                    }
                }
                if (anyOfThemExplored)
                {
                    MergeHexColour(planet.infrastructure[i].territory, Colours.exploredSquare, 1, false, false);
                    MergeHexColour(planet.infrastructure[i].territory, Colours.exploredSquare, 1, true, false);
                    float light = 0.25f;
                    if (planet.infrastructure[i].territory.Contains(closestHexToMouse))
                    {
                        light = 0.5f;
                    }
                    MergeHexColour(planet.infrastructure[i].territory, planet.infrastructure[i].color, light, false, true);
                    MergeHexColour(planet.infrastructure[i].territory, planet.infrastructure[i].color, light, true, true);
                }
            }
            // On the player's planet, hovering a city's centre square tints it in the owner's race
            // colour, unless a window took the input this frame.
            if (planet.owner == Level.myRace)
            {
                for (int i = 0; i < planet.colonies.Count; i++)
                {
                    if (!Shared.interactedWithMenu)
                    {
                        if (closestHexToMouse == planet.colonies[i].sq)
                        {
                            MergeHexColour(closestHexToMouse, Level.races[planet.owner].hexColourInTacticalCombat, 0.5f, false);
                            MergeHexColour(closestHexToMouse, Level.races[planet.owner].hexColourInTacticalCombat, 0.5f, true);
                        }
                    }
                }
            }
        }
	}

    /// <summary>
    /// Lists the hexes where a road of the selected type may be laid and tints them. The candidates
    /// are the hexes Shared.HexList gives around the player's cities. For each terminal road of
    /// this type, the hexes behind it and to either side, relative to its rotate value, are added
    /// too.
    /// </summary>
    void RefreshMapSubPlacingRoad()
    {
        List<int> final = new List<int>();
        if (planet.owner == Level.myRace)
        {
            for (int c = 0; c < planet.colonies.Count; c++)
            {
                int[] first = Shared.HexList(planet.colonies[c].sq, planet.numGridsx, planet.numGridsy, false);
                for (int i = 0; i < first.Length; i++)
                {
                    final.Add(first[i]);
                }
            }
        }
        for (int i = 0; i < planet.roads.Count; i++)
        {
            if (planet.roads[i].terminal && planet.roads[i].type == roadBeingPlaced.type)
            {
                int[] first = Shared.HexList(planet.roads[i].sq, planet.numGridsx, planet.numGridsy, false);
                // Adding 12 keeps the operand non-negative before % 6 for rotate values up to 15.
                // With rotate 1, the back, left and right slots are 14 % 6 = 2, 13 % 6 = 1 and 15
                // % 6 = 3.
                int backIndex = first[(3 - planet.roads[i].rotate + 12) % 6];
                int leftIndex = first[(2 - planet.roads[i].rotate + 12) % 6];
                int rightIndex = first[(4 - planet.roads[i].rotate + 12) % 6];
                // When the original owner is Aquatic, roads extend onto ocean hexes, or onto any
                // hex once the current owner has sealed tubes. Other races extend onto non-ocean
                // hexes, or onto ocean as well with aquatic tubes.
                if (Level.races[planet.originalOwner].archetype == Race.Archetype.Aquatic)
                {
                    if (planet.map[backIndex].environment == Planet.EnvironmentType.Ocean || Level.races[planet.owner].enableSealedTubes)
                    {
                        final.Add(backIndex);
                    }
                    if (planet.map[leftIndex].environment == Planet.EnvironmentType.Ocean || Level.races[planet.owner].enableSealedTubes)
                    {
                        final.Add(leftIndex);
                    }
                    if (planet.map[rightIndex].environment == Planet.EnvironmentType.Ocean || Level.races[planet.owner].enableSealedTubes)
                    {
                        final.Add(rightIndex);
                    }
                }
                else
                {
                    if (planet.map[backIndex].environment != Planet.EnvironmentType.Ocean || Level.races[planet.owner].enableAquaticTubes)
                    {
                        final.Add(backIndex);
                    }
                    if (planet.map[leftIndex].environment != Planet.EnvironmentType.Ocean || Level.races[planet.owner].enableAquaticTubes)
                    {
                        final.Add(leftIndex);
                    }
                    if (planet.map[rightIndex].environment != Planet.EnvironmentType.Ocean || Level.races[planet.owner].enableAquaticTubes)
                    {
                        final.Add(rightIndex);
                    }
                }
            }
        }
        // Duplicates from overlapping cities and road ends are dropped before the removals below.
        Shared.SortAndRemoveDuplicates(final);
        // City-adjacent hexes that already hold a road are removed. Deposit squares, facility
        // territory and hexes whose environment the road type cannot use are removed too.
        for (int cl = 0; cl < planet.colonies.Count; cl++)
        {
            int[] first = Shared.HexList(planet.colonies[cl].sq, planet.numGridsx, planet.numGridsy, false);
            for (int i = 0; i < first.Length; i++)
            {
                foreach (Road t in planet.roads)
                {
                    if (t.sq == first[i])
                    {
                        final.Remove(first[i]);
                    }
                }
            }
        }
        for (int i = 0; i < planet.deposits.Count; i++)
        {
            final.Remove(planet.deposits[i].sq);
        }
        for (int i = 0; i < planet.infrastructure.Count; i++)
        {
            for (int j = 0; j < planet.infrastructure[i].territory.Count; j++)
            {
                final.Remove(planet.infrastructure[i].territory[j]);
            }
        }

        for (int i = 0; i < final.Count; i++)
        {
            if (!roadBeingPlaced.viableEnvironments.Contains(planet.map[final[i]].environment))
            {
                // i-- keeps the index on the element that moved into the removed slot.
                final.RemoveAt(i--);
            }
        }
        for (int i = 0; i < final.Count; i++)
        {
            MergeHexColour(final[i], Colours.deepCoreBorder.border, 0.5f, false);
            MergeHexColour(final[i], Colours.deepCoreBorder.border, 0.5f, true);
        }
    }

	/// <summary>
	/// Decides whether the selected facility fits at the hovered hex and stores the answer in
	/// canplace. It then tints the usable deposits, and tints the footprint in the valid or the
	/// invalid colour.
	/// </summary>
	void RefreshMapSubPlacingInf()
	{
		if (infrastructureBeingPlaced.building == null)
		{
			return;
		}
		if (!(closestHexToMouse >= 0))
		{
			return;
		}
		if (!(closestHexToMouse < planet.map.Length))
		{
			return;
		}
		List<int> final = new List<int>();
		// A size of 1 or more takes the hex list Shared.RecursiveHexList builds at that range;
		// below 1, the footprint is the hovered hex alone.
		if (!(infrastructureBeingPlaced.building.sizeInSquares < 1))
		{
			final = Shared.RecursiveHexList(closestHexToMouse, planet.numGridsx, planet.numGridsy, infrastructureBeingPlaced.building.sizeInSquares, true);
		}
		else
		{
			final.Add(closestHexToMouse);
		}
		List<int> cols = new List<int>();
		// Candidate deposits are visible to the player, of a type the facility requires, and
		// accessible to the player.
		for (int i = 0; i < planet.deposits.Count; i++)
		{
			int sq = planet.deposits[i].sq;
            if (planet.IsDepositVisible(i, Level.myRace))
            {
                if (infrastructureBeingPlaced.building.depositRequired.Contains(planet.deposits[i].type))
                {
                    if (planet.deposits[i].accessible[Level.myRace])
                    {
                        cols.Add(sq);
                    }
                }
            }
		}
		// canplace starts true on each refresh, and the checks below can only clear it. Without
		// advanced roads, the facility also needs a valid ghost road.
		infrastructureBeingPlaced.canplace = true;
        if (!GameOptions.planetScreenAdvancedRoadsEnabled)
        {
            if (ghostRoadValid == false)
            {
                infrastructureBeingPlaced.canplace = false;
            }
        }
        // Deposits already inside a facility's territory are taken out, so they are neither tinted
        // nor usable.
        for (int i = 0; i < planet.infrastructure.Count; i++)
        {
            foreach (int j in planet.infrastructure[i].territory)
            {
                if (cols.Contains(j))
                {
                    cols.Remove(j);
                }
            }
        }

        // A facility that needs no deposit may instead go on a hex whose environment and planet
        // type it is viable in.
        bool requiresNone = false;
        if (infrastructureBeingPlaced.building.depositRequired.Count == 0)
        {
            requiresNone = true;
            Planet.EnvironmentType targetEnv = planet.map[closestHexToMouse].environment;
            if (!infrastructureBeingPlaced.building.viableInWhichEnvironments.Contains(targetEnv))
            {
                requiresNone = false;
            }
            if (!infrastructureBeingPlaced.building.viableInWhichPlanetTypes.Contains(planet.environmentType))
            {
                requiresNone = false;
            }
        }

        // Either the hovered hex is a free deposit of a required type, or no deposit is needed. In
        // both cases the footprint must not overlap any facility territory, any city territory, or
        // a deposit the building neither allows nor ignores.
        if (cols.Contains(closestHexToMouse) || requiresNone)
        {
            foreach (Infrastructure inf2 in planet.infrastructure)
            {
                foreach (int i in inf2.territory)
                {
                    if (final.Contains(i))
                    {
                        infrastructureBeingPlaced.canplace = false;
                    }
                }
            }
            foreach (Colony col in planet.colonies)
            {
                // Every city's territory is measured with the player's race territory size.
                List<int> bhexes = Shared.RecursiveHexList(col.sq, planet.numGridsx, planet.numGridsy, Level.races[Level.myRace].colonyTerritorySize);
                foreach (int i in bhexes)
                {
                    if (final.Contains(i))
                    {
                        infrastructureBeingPlaced.canplace = false;
                    }
                }
            }

            foreach (Deposit d in planet.deposits)
            {
                if (final.Contains(d.sq))
                {
                    if (!infrastructureBeingPlaced.building.depositAllowed.Contains(d.type) && !infrastructureBeingPlaced.building.depositIgnored.Contains(d.type))
                    {
                        infrastructureBeingPlaced.canplace = false;
                    }
                }
            }
        }
        else
        {
            infrastructureBeingPlaced.canplace = false;
        }
        // The free required deposits are tinted whatever the outcome, so the player can see where
        // the facility could go.
        MergeHexColour(cols, Colours.deepCoreBorder.border, 0.3f, false, false);
        MergeHexColour(cols, Colours.deepCoreBorder.border, 0.3f, true, false);
		if (!(infrastructureBeingPlaced.canplace == false))
		{
			MergeHexColour(final, Colours.placeColonyValidHex, 0.5f, false, false);
			MergeHexColour(final, Colours.placeColonyValidHex, 0.5f, true, false);
		}
		else
		{
			MergeHexColour(final, Colours.placeColonyInvalidHex, 0.5f, false, false);
			MergeHexColour(final, Colours.placeColonyInvalidHex, 0.5f, true, false);
		}
	}

	/// <summary>
	/// Checks the hovered hex, then tints the proposed city's territory, centred on
	/// planet.placingColonySquare. The valid or invalid colour is chosen from
	/// planet.canPlaceColony; both fields are read right after the check. The hovered hex gets an
	/// extra white tint.
	/// </summary>
	void RefreshMapSubPlacingCity()
	{
		CheckIfCanPlaceCityHere(closestHexToMouse, Level.myRace);
		List<int> list = Shared.RecursiveHexList(planet.placingColonySquare, planet.numGridsx, planet.numGridsy, Level.races[Level.myRace].colonyTerritorySize, true);
		if (!(planet.canPlaceColony == false))
		{
			MergeHexColour(list, Colours.placeColonyValidHex, 0.5f, false, false);
			MergeHexColour(list, Colours.placeColonyValidHex, 0.5f, true, false);
		}
		else
		{
			MergeHexColour(list, Colours.placeColonyInvalidHex, 0.5f, false, false);
			MergeHexColour(list, Colours.placeColonyInvalidHex, 0.5f, true, false);
		}
		MergeHexColour(closestHexToMouse, Colours.White, 0.5f, true);
	}
}
}
