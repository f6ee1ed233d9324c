/*
 * Recolours the planet's hex map for each display mode and drives the camera zoom toward colonies,
 * infrastructure or single squares. Each square owns six fill entries in grids, at square × 6, and
 * twelve border entries in gridsBorder, at square × 12; the map-mode passes overwrite or blend
 * these entries. Zoom requests first pass guards such as road or infrastructure placement, planet
 * ownership and a contested planet. They then reach ZoomToLocation, which sets the zoom state
 * fields: zooming, zoomingin, zoomingout, zoomPercentage, originalToLocation, zoomToLocation and
 * zoomLimit. X offsets of 9.8304e6 treat two positions that far apart as the same point across the
 * map seam.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Predestination
{
    public partial class PlanetScreen : GameScreen
    {
        /// <summary>
        /// For each colony, blends the owner race's tactical hex colour over every square
        /// Shared.RecursiveHexList returns around the colony for the race's colonyTerritorySize. It
        /// uses 0.5 with the flag set and 0.1 with it cleared. The colony's own square is then
        /// blended again on top, so it ends up stronger than the rest of its territory.
        /// </summary>
        private void RefreshMapSubColonies()
        {
            for (int i = 0; i < planet.colonies.Count; i++)
            {
                int sq = planet.colonies[i].sq;
                List<int> hexList = Shared.RecursiveHexList(sq, planet.numGridsx, planet.numGridsy, Level.races[planet.colonies[i].owner].colonyTerritorySize);
                MergeHexColour(hexList, Level.races[planet.colonies[i].owner].hexColourInTacticalCombat, 0.5f, true, false);
                MergeHexColour(hexList, Level.races[planet.colonies[i].owner].hexColourInTacticalCombat, 0.1f, false, false);

                // A one-element list lets the list overload of MergeHexColour tint just the colony
                // square, at 0.5 and 0.25.
                List<int> hexList2 = new List<int>();
                hexList2.Add(sq);
                MergeHexColour(hexList2, Level.races[planet.colonies[i].owner].hexColourInTacticalCombat, 0.5f, true, false);
                MergeHexColour(hexList2, Level.races[planet.colonies[i].owner].hexColourInTacticalCombat, 0.25f, false, false);
            }
        }

        private void RefreshMapSubScoutDrones()
        {
            for (int i = 0; i < planet.scoutDrones.Count; i++)
            {
                // Holding the drone's lock while reading its parallel surveyMissionSquare and
                // surveyMissionManual lists means any code taking the same lock cannot change them
                // partway through this loop.
                lock (planet.scoutDrones[i])
                {
                    for (int o = 0; o < planet.scoutDrones[i].surveyMissionSquare.Count; o++)
                    {
                        // surveyMissionManual is indexed in step with surveyMissionSquare, so it
                        // must be at least as long. Manual missions highlight the whole scoutArea
                        // around the target, passed through planet.ClampMap. Other missions tint
                        // only the target square.
                        if (planet.scoutDrones[i].surveyMissionManual[o])
                        {
                            int sq = planet.scoutDrones[i].surveyMissionSquare[o];
                            List<int> hexList = Shared.RecursiveHexList(sq, planet.numGridsx, planet.numGridsy, Level.races[planet.owner].scoutArea);
                            planet.ClampMap(hexList);
                            instance.MergeHexColour(hexList, Colours.planetScoutLine, 0.8f, true, false);
                            instance.MergeHexColour(hexList, Colours.planetScoutLine, 0.25f, false, false);
                        }
                        else
                        {
                            int sq = planet.scoutDrones[i].surveyMissionSquare[o];
                            instance.MergeHexColour(sq, Colours.planetScoutLine, 0.8f, true);
                            instance.MergeHexColour(sq, Colours.planetScoutLine, 0.25f, false);
                        }
                    }
                }
            }
        }

        private void RefreshMapSubDeposits()
        {
            // Deposits and environments are separate modes, so deposits draw nothing while the
            // environments option is on.
            if (GameOptions.PRIVATEplanetScreenShowEnvironments == true)
            {
                /// stop! we only want to display deposits if we're on the deposit mode!
                return;
            }

            for (int i = 0; i < planet.deposits.Count; i++)
            {

                int sq = planet.deposits[i].sq;
                // Square 0 and the last two squares of planet.map are excluded, both here and for
                // resource blobs below.
                if (sq > 0 && sq < planet.map.Length - 2 && planet.IsDepositVisible(i, Level.myRace))
                {
                    // A visible deposit is tinted at its exact square, at 0.5 with the flag
                    // cleared and then set, plus a deepCoreBorder blend for special deposits.
                    MergeHexColour(sq, Deposit.color[(int)planet.deposits[i].type], 0.5f, false);
                    MergeHexColour(sq, Deposit.color[(int)planet.deposits[i].type], 0.5f, true);

                    if (planet.deposits[i].special == true)
                    {
                        MergeHexColour(sq, Colours.deepCoreBorder, 0.75f, true);
                    }

                    // Geothermal vents leave isEmpty untouched. Every other visible deposit marks
                    // its square as not empty.
                    if (planet.deposits[i].type != Deposit.DepositType.GeothermalVent)
                    {
                        planet.map[sq].isEmpty = false;
                    }
                }
                else if (GameOptions.PRIVATEplanetScreenShowResourceBlobs && sq > 0 && sq < planet.map.Length - 2)
                {
                    // An unseen deposit becomes a blob only if it is not depleted and not special,
                    // and is never a geothermal vent. Deep-core, ancient-ruin, crashed-ship and
                    // uranium deposits also need the matching enable flag on the player's race.
                    if (planet.IsDepositVisible(i, Level.myRace) == false && planet.deposits[i].depleted == false && planet.deposits[i].special == false && GameOptions.PRIVATEplanetScreenShowResourceBlobs == true && (planet.deposits[i].deepcore == false || Level.races[Level.myRace].enableDeepCoreMining == true) && (planet.deposits[i].type != Deposit.DepositType.AncientRuins || Level.races[Level.myRace].enableArtifactDeposits == true) && (planet.deposits[i].type != Deposit.DepositType.CrashedShip || Level.races[Level.myRace].enableArtifactDeposits == true) && (planet.deposits[i].type != Deposit.DepositType.Uranium || Level.races[Level.myRace].enableUranium == true) && planet.deposits[i].type != Deposit.DepositType.GeothermalVent)
                    {
                        // Blob radius: 2 squares by default, or 1 when the race has resource
                        // sensor accuracy, so the research shrinks the area the player must
                        // search.
                        int accuracy = 2;
                        if (Level.races[Level.myRace].enableResourceSensorAccuracy == true)
                        {
                            accuracy = 1;
                        }

                        // Seeding with the deposit square gives the same blob placement on every
                        // refresh. A deposit at square 500 always picks the same neighbour, so the
                        // blob does not jump around.
                        Random r = new Random(sq);

                        List<int> hexList = Shared.RecursiveHexList(sq, planet.numGridsx, planet.numGridsy, accuracy);
                        // Both loops step n back after RemoveAt so the element that shifts into
                        // slot n is still checked. Squares at or below 0 and past the map end are
                        // dropped.
                        for (int n = 0; n < hexList.Count; n++)
                        {
                            if (hexList[n] <= 0)
                            {
                                hexList.RemoveAt(n--);
                            }
                        }
                        for (int n = 0; n < hexList.Count; n++)
                        {
                            if (hexList[n] >= planet.map.Length)
                            {
                                hexList.RemoveAt(n--);
                            }
                        }

                        if (hexList.Count > 0)
                        {
                            // A random square near the deposit becomes the blob centre, and the
                            // blob uses the same radius around it. With accuracy 1, the centre is
                            // the deposit or a neighbour, so the deposit lies inside the blob but
                            // not always at its middle.
                            hexList = Shared.RecursiveHexList(hexList[r.Next(0, hexList.Count)], planet.numGridsx, planet.numGridsy, accuracy);
                            // Colours.Transparent is merged at full strength with both flags set
                            // before the deposit colour is layered at 0.25 and 0.5.
                            MergeHexColour(hexList, Colours.Transparent, 1f, true, true);
                            MergeHexColour(hexList, Deposit.color[(int)planet.deposits[i].type], 0.25f, false, false);
                            MergeHexColour(hexList, Deposit.color[(int)planet.deposits[i].type], 0.5f, true, false);
                            if (planet.deposits[i].special == true)
                            {
                                MergeHexColour(hexList, Colours.deepCoreBorder, 0.5f, true, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// High-wind and high-wave squares get their six fill entries replaced with per-vertex
        /// palette colours. A square with both shows waves, because that pass runs second. Other
        /// squares' fills are left as they were, while every border is reset to its base colour.
        /// </summary>
        private void RefreshMapSubEnergy()
        {
            for (int i = 0; i < planet.map.Length; i++)
            {
                if (planet.map[i].highWinds == true)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnergyWind.Get(o);
                    }
                }
                if (planet.map[i].highWaves == true)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnergyWave.Get(o);
                    }
                }

                for (int o = 0; o < 12; o++)
                {
                    gridsBorder[i * 12 + o].Color = planet.mapHex[i].borderColour;
                }
            }

            // Geothermal vents are drawn only on squares the player's race has explored, and only
            // once the race has enabled geothermal vents. They override both fill and border, so
            // they win over wind and wave colours.
            for (int i = 0; i < planet.deposits.Count; i++)
            {
                int sq = planet.deposits[i].sq;
                if (sq > 0 && sq < planet.map.Length - 2 && planet.map[sq].isExplored[Level.myRace] == true && Level.races[Level.myRace].enableGeothermalVents == true)
                {
                    if (planet.deposits[i].type == Deposit.DepositType.GeothermalVent)
                    {
                        for (int o = 0; o < 6; o++)
                        {
                            grids[sq * 6 + o].Color = Colours.planetEnergyGeothermal.Get(o);
                        }
                        for (int o = 0; o < 12; o++)
                        {
                            gridsBorder[sq * 12 + o].Color = Colours.planetEnergyGeothermal.border.Get(o);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each of the seven listed environment types paints the six fill entries with its palette.
        /// A type not listed leaves the fill unchanged. Borders are reset, and unexplored squares
        /// are darkened afterwards, so fog sits over the environment colour.
        /// </summary>
        private void RefreshMapSubEnvironments()
        {
            for (int i = 0; i < planet.map.Length; i++)
            {
                if (planet.map[i].environment == Planet.EnvironmentType.Desert)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentDesert.Get(o);
                    }
                }
                if (planet.map[i].environment == Planet.EnvironmentType.Terran)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentTerran.Get(o);
                    }
                }
                if (planet.map[i].environment == Planet.EnvironmentType.Ice)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentIce.Get(o);
                    }
                }
                if (planet.map[i].environment == Planet.EnvironmentType.Ocean)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentOcean.Get(o);
                    }
                }
                if (planet.map[i].environment == Planet.EnvironmentType.Toxic)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentToxic.Get(o);
                    }
                }
                if (planet.map[i].environment == Planet.EnvironmentType.Barren)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentBarren.Get(o);
                    }
                }
                if (planet.map[i].environment == Planet.EnvironmentType.Molten)
                {
                    for (int o = 0; o < 6; o++)
                    {
                        grids[i * 6 + o].Color = Colours.planetEnvironmentMolten.Get(o);
                    }
                }

                for (int o = 0; o < 12; o++)
                {
                    gridsBorder[i * 12 + o].Color = planet.mapHex[i].borderColour;
                }
                
                if (planet.map[i].isExplored[Level.myRace] == false)
                {
                    MergeHexColour(i, Colours.unexploredSquare, 0.6f, false);
                }
            }
        }

        /// <summary>
        /// Resets every square's six fill and twelve border entries to the base colours stored in
        /// planet.mapHex, giving a clean map for the other passes to tint.
        /// </summary>
        private void RefreshMapSubBlank()
        {
            for (int i = 0; i < planet.mapHex.Length; i++)
            {
                grids[i * 6].Color = planet.mapHex[i].colour;
                grids[i * 6 + 1].Color = planet.mapHex[i].colour;
                grids[i * 6 + 2].Color = planet.mapHex[i].colour;
                grids[i * 6 + 3].Color = planet.mapHex[i].colour;
                grids[i * 6 + 4].Color = planet.mapHex[i].colour;
                grids[i * 6 + 5].Color = planet.mapHex[i].colour;

                gridsBorder[i * 12].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 1].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 2].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 3].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 4].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 5].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 6].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 7].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 8].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 9].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 10].Color = planet.mapHex[i].borderColour;
                gridsBorder[i * 12 + 11].Color = planet.mapHex[i].borderColour;
            }
        }

        /// <summary>
        /// Caches by square only: a repeat query for the square in closestHexToMouseCityBuffer
        /// returns planet.canPlaceColony without calling CheckIfCanPlaceColonyHere. A call for a
        /// different race on the same square gets that stored value too.
        /// </summary>
        bool CheckIfCanPlaceCityHere(int sq, int race)
        {
            if (closestHexToMouseCityBuffer == sq)
            {
                return planet.canPlaceColony;
            }
            else
            {
                closestHexToMouseCityBuffer = sq;
                return planet.CheckIfCanPlaceColonyHere(sq, race);
            }
        }

        /// <summary>
        /// Does nothing while a zoom is active, on another race's planet, or while infrastructure
        /// is being placed. Otherwise it zooms to whichever colony or infrastructure lies nearest
        /// the square under the camera.
        /// </summary>
        public void TryToZoomIn()
        {
            if (zoomedin == true || zoomingin == true)
            {
                return;
            }
            if (planet.owner != Level.myRace)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            CloseAllRadialMenus();

            // Distances are measured between hex centres, so the camera position is first reduced
            // to its square.
            int sq = planet.GetSquare(Shared.cameraPlanet.cameraPosition);

            bool colonyNearestBool = false;
            bool infraNearestBool = false;

            float closest = float.MaxValue;
            int whichFound = -99;

            // find closest colony
            for (int i = 0; i < planet.colonies.Count; i++)
            {
                float distance = Vector3.Distance(planet.mapHex[planet.colonies[i].sq].center, planet.mapHex[sq].center);

                if (distance < closest)
                {
                    // we found a closer colony
                    closest = distance;
                    whichFound = i;

                    colonyNearestBool = true;
                    infraNearestBool = false;
                }
            }

            // Infrastructure replaces the pick only when strictly closer, so a tie goes to the
            // colony found first. whichFound indexes whichever list set its flag.
            for (int i = 0; i < planet.infrastructure.Count; i++)
            {
                float distance = Vector3.Distance(planet.mapHex[planet.infrastructure[i].sq].center, planet.mapHex[sq].center);

                if (distance < closest)
                {
                    // we found a closer infrastructure
                    closest = distance;
                    whichFound = i;

                    colonyNearestBool = false;
                    infraNearestBool = true;
                }
            }

            // The stat window is closed even when nothing is found. With no colonies and no
            // infrastructure, both flags stay false and no zoom starts.
            if (infrastructureStatWindow.activated == true)
            {
                infrastructureStatWindow.Close(GameOptions.timerWindowAnimationFrames);
            }

            if (colonyNearestBool == true)
            {
                ZoomInToColony(whichFound);
            }
            if (infraNearestBool == true)
            {
                ZoomToInfrastructure(whichFound);
            }
        }

        /// <summary>
        /// Switches the colony window to its building-list tab for next time and closes the window.
        /// It then zooms to level 3 over the structure. Activate must follow ZoomToLocation,
        /// because ZoomToLocation closes an active infrastructureStatWindow.
        /// </summary>
        public void ZoomToInfrastructure(int index)
        {
            if (roadBeingPlaced != null)
            {
                return;
            }
            if (plantedRecently == true)
            {
                return;
            }
            if (planet.contested == true)
            {
                return;
            }

            if (planet.owner != Level.myRace)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            CloseAllRadialMenus();

            colonyWindow.buildingListTab.activated = true;
            colonyWindow.cityStatsTab.activated = false;

            if (colonyWindow.activated == true)
            {
                colonyWindow.Close(GameOptions.timerWindowAnimationFrames);
            }

            ZoomToLocation(planet.infrastructure[index].sq, 3);
            infrastructureStatWindow.Activate(planet, index);
            resourceWindow.CloseGraph();
        }

        /// <summary>
        /// Same guards as the index overload, but it resolves the index by reference and leaves
        /// colonyWindow alone. If the object is not in planet.infrastructure, only the radial menus
        /// and the resource graph are closed.
        /// </summary>
        internal void ZoomToInfrastructure(Infrastructure infrastructure)
        {
            if (roadBeingPlaced != null)
            {
                return;
            }
            if (plantedRecently == true)
            {
                return;
            }
            if (planet.contested == true)
            {
                return;
            }

            if (planet.owner != Level.myRace)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            CloseAllRadialMenus();

            int index = planet.infrastructure.IndexOf(infrastructure);

            if (index >= 0)
            {
                ZoomToLocation(planet.infrastructure[index].sq, 3);
                infrastructureStatWindow.Activate(planet, index);
            }

            resourceWindow.CloseGraph();
        }

        /// <summary>
        /// Zoom levels handled here: 2 opens the colony window, 5 goes through ZoomOutInstantly,
        /// and a contested planet always forces 5. When cameraHeight is already below 0.3, a
        /// request for level 4 becomes level 2.
        /// </summary>
        public void ZoomToColony(int whichColony, int zoomLevel)
        {
            if (roadBeingPlaced != null)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            if (planet.contested == true)
            {
                zoomLevel = 5;
            }

            // The tabs are ungreyed before any level change, so a zoom that does not open the
            // window still leaves them enabled.
            colonyWindow.cityStatsTab.grayedOut = false;
            colonyWindow.buildingListTab.grayedOut = false;

            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            CloseAllRadialMenus();

            // if the player is already quite zoomed in, don't zoom all the way
            if (cameraHeight < 0.3f)
            {
                if (zoomLevel == 4)
                {
                    zoomLevel = 2;
                }
            }

            // The target is the colony's own loc rather than its hex centre, while sq still
            // selects the terrain height for zoomLimit.
            Vector3 realLocation = planet.colonies[whichColony].loc;

            ZoomToLocation(realLocation, zoomLevel, planet.colonies[whichColony].sq);

            placingBuilding = false;
            globalWindow.selectedScout = -1;


            if (zoomLevel == 2)
            {
                // While tutorials are queued, or when no tab is active, the building-list tab is
                // forced on so the window never opens blank.
                if (TutorialPopup.tutorials.Count > 0 || (colonyWindow.blueprintTab.activated == false && colonyWindow.buildingListTab.activated == false && colonyWindow.cityStatsTab.activated == false))
                {
                    colonyWindow.blueprintTab.activated = false;
                    colonyWindow.buildingListTab.activated = true;
                    colonyWindow.cityStatsTab.activated = false;
                    colonyWindow.buildingListTab.activated = true;
                }

                colonyNearest = whichColony;

                colonyWindow.Activate(planet, whichColony);
                resourceWindow.CloseGraph();
            }
        }

        /// <summary>
        /// Goes through ZoomInToColony, so the zoom level follows planet ownership rather than a
        /// caller's choice. A colony not on this planet is ignored.
        /// </summary>
        internal void ZoomToColony(Colony colony)
        {
            if (roadBeingPlaced != null)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            int index = planet.colonies.IndexOf(colony);

            if (index >= 0)
            {
                ZoomInToColony(index);
            }
        }

        internal void ZoomToColony(Colony colony, int zoomLevel)
        {
            if (roadBeingPlaced != null)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            int index = planet.colonies.IndexOf(colony);

            if (index >= 0)
            {
                ZoomToColony(index, zoomLevel);
            }
        }

        /// <summary>
        /// An owned planet opens the colony at level 2. Any other owner gets level 5, which zooms
        /// out instead.
        /// </summary>
        public void ZoomInToColony(int whichColony)
        {
            if (roadBeingPlaced != null)
            {
                return;
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            if (planet.owner == Level.myRace)
            {
                ZoomToColony(whichColony, 2);
            }
            else
            {
                ZoomToColony(whichColony, 5);
            }
        }

        public void ZoomToLocation(int sq, int zoomLevel)
        {
            ZoomToLocation(planet.mapHex[sq].center, zoomLevel, sq);
        }

        /// <summary>
        /// Always uses level 5, so the camera recentres over the square zoomed out.
        /// </summary>
        public void ZoomToSquare(int sq)
        {
            ZoomToLocation(planet.mapHex[sq].center, 5, sq);
        }

        /// <summary>
        /// Snaps the target to a multiple of onepoint = numberOfVerticesToSkip × 64. With a skip of
        /// 4, onepoint is 256 and X 1000 becomes 1000 − 232 = 768.
        /// </summary>
        public void ZoomToLocation(Vector3 loc, int zoomLevel, int sq)
        {
            if (infrastructureStatWindow.activated == true)
            {
                infrastructureStatWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
            if (infrastructureBeingPlaced != null)
            {
                return;
            }

            CloseAllRadialMenus();

            float onepoint = terrain.numberOfVerticesToSkip * 64;
            loc.X -= loc.X % onepoint;
            loc.Z -= loc.Z % onepoint;

            float resRatio = (float)GameOptions.screenWidth / (float)GameOptions.screenHeight;

            // zoomLimit rises with terrain height up to 5000, with smaller uiScale, and with
            // narrower screens. For height 2500 on 1920×1080 at uiScale 1: 0.0028 − 0.0112 + 0.003
            // + 0 + 0.009 = 0.0036.
            zoomLimit = 0.0028f;

            /// if it's high up on a mountain, then zoom in less as zoomingin is janky this high up
            if (planet.map[sq].heightOfTerrainUnderCenter < 5000)
            {
                zoomLimit -= 0.0224f * (5000 - planet.map[sq].heightOfTerrainUnderCenter) / 5000;
            }

            zoomLimit += 0.003f;

            zoomLimit += 0.016f * (1 - Shared.uiScale);

            zoomLimit += 0.016f / resRatio;

            // Added after snapping, so this fixed X shift is not rounded away.
            loc.X += 10813.439f;

            zooming = true;
            // The start position, z offset and up-down rotation are stored with zoomPercentage at
            // 1. The target keeps the camera's current Y, so only X and Z change.
            originalToLocation = Shared.cameraPlanet.cameraPosition;
            originalToZOffset = terrain.zoffset;
            originalToCameraRot = Shared.cameraPlanet.updownRot;
            zoomPercentage = 1;
            zoomToLocation = new Vector3(loc.X, Shared.cameraPlanet.cameraPosition.Y, loc.Z);

            if (zoomLevel == 2)
            {
                zoomingin = true;
            }

            // Level 3 discards the computed limit. For gridSize 31200, perc = 1 × 0.6 = 0.6, so
            // zoomLimit becomes 0.048 and the target Z moves by 24000. Levels other than 0, 2, 3
            // and 5 only set zooming.
            if (zoomLevel == 3)
            {
                zoomingin = true;

                float perc = planet.gridSize * 0.0000320512820512821f;
                perc *= 0.6f;

                zoomLimit = 0.08f * perc;
                zoomToLocation.Z += 40000 * perc;
            }

            else if (zoomLevel == 0)
            {
                ZoomOut();
            }

            else if (zoomLevel == 5)
            {
                // ZoomOutInstantly clears zooming and zoomingout, so both are set again here to
                // start a zoom-out toward the new target.
                ZoomOutInstantly();
                zooming = true;
                zoomingin = false;
                zoomingout = true;
            }

            /// Cheat and never zoom out through the seam
            if (Vector3.Distance(Shared.cameraPlanet.cameraPosition, zoomToLocation) > Vector3.Distance(Shared.cameraPlanet.cameraPosition + new Vector3(9.8304e6f, 0, 0), zoomToLocation))
            {
                originalToLocation = Shared.cameraPlanet.cameraPosition + new Vector3(9.8304e6f, 0, 0);
            }
            else if (Vector3.Distance(Shared.cameraPlanet.cameraPosition, zoomToLocation) > Vector3.Distance(Shared.cameraPlanet.cameraPosition - new Vector3(9.8304e6f, 0, 0), zoomToLocation))
            {
                originalToLocation = Shared.cameraPlanet.cameraPosition - new Vector3(9.8304e6f, 0, 0);
            }
        }

        /// <summary>
        /// Starts an animated zoom-out where start and target are the same point: the camera
        /// position moved one map width toward the other half. An X exactly at half the width is
        /// not shifted.
        /// </summary>
        public void ZoomOut()
        {
            placingBuilding = false;


            zooming = true;
            zoomingout = true;



            originalToLocation = new Vector3(Shared.cameraPlanet.cameraPosition.X, Shared.cameraPlanet.cameraPosition.Y, Shared.cameraPlanet.cameraPosition.Z);
            if (Shared.cameraPlanet.cameraPosition.X < 9.8304e6 / 2)
            {
                originalToLocation.X += 9.8304e6f;
            }
            if (Shared.cameraPlanet.cameraPosition.X > 9.8304e6 / 2)
            {
                originalToLocation.X -= 9.8304e6f;
            }

            zoomToLocation = new Vector3(Shared.cameraPlanet.cameraPosition.X, Shared.cameraPlanet.cameraPosition.Y, Shared.cameraPlanet.cameraPosition.Z);
            if (Shared.cameraPlanet.cameraPosition.X < 9.8304e6 / 2)
            {
                zoomToLocation.X += 9.8304e6f;
            }
            if (Shared.cameraPlanet.cameraPosition.X > 9.8304e6 / 2)
            {
                zoomToLocation.X -= 9.8304e6f;
            }

            zoomPercentage = 1;
            globalWindow.selectedScout = -1;

            // As in ZoomToColony, queued tutorials or no active tab force the infrastructure tab
            // on in the global window.
            if (TutorialPopup.tutorials.Count > 0 || (globalWindow.infrastructureTab.activated == false && globalWindow.statsTab.activated == false && globalWindow.servicesTab.activated == false))
            {
                globalWindow.infrastructureTab.activated = true;
                globalWindow.statsTab.activated = false;
                globalWindow.servicesTab.activated = false;
            }

            resourceWindow.CloseGraph();
            if (colonyWindow.activated == true)
            {
                colonyWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
            if (infrastructureStatWindow.activated == true)
            {
                infrastructureStatWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
            CloseAllRadialMenus();
        }

        /// <summary>
        /// Unlike ZoomOut, stops any animation at once and sets cameraHeight to 1. colonyNearest
        /// becomes -99, so no colony counts as nearest. It does not check tutorials before choosing
        /// the default tab.
        /// </summary>
        public void ZoomOutInstantly()
        {
            CloseAllRadialMenus();

            placingBuilding = false;

            zooming = false;
            zoomingout = false;
            cameraHeight = 1;
            colonyNearest = -99;
            originalToLocation = Shared.cameraPlanet.cameraPosition;
            zoomPercentage = 1;

            globalWindow.selectedScout = -1;

            if (globalWindow.infrastructureTab.activated == false && globalWindow.statsTab.activated == false && globalWindow.servicesTab.activated == false)
            {
                globalWindow.infrastructureTab.activated = true;
                globalWindow.statsTab.activated = false;
                globalWindow.servicesTab.activated = false;
            }

            resourceWindow.CloseGraph();
            if (colonyWindow.activated == true)
            {
                colonyWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
            if (infrastructureStatWindow.activated == true)
            {
                infrastructureStatWindow.Close(GameOptions.timerWindowAnimationFrames);
            }
        }

        /// <summary>
        /// Closes all five radial menus. Most zoom entry points call this first, so no menu stays
        /// open over a moved camera.
        /// </summary>
        void CloseAllRadialMenus()
        {
            radialMenuBuilding.Close();
            radialMenuCity.Close();
            radialMenuInfrastructure.Close();
            radialMenuPlanet.Close();
            radialMenuRoad.Close();
        }
    }
}
