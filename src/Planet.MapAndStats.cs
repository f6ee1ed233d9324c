/*
 * Keeps a planet's surface map and its economic figures in step with its state. The bool overload
 * of UpdateMap reclassifies every grid cell's environment from height, ice and desert factors and
 * the planet's own type, and flags wind and wave hazards. It then recomputes each race's
 * exploration share and the land-type percentages, and can repaint the hex overlay. The int
 * overload instead shades the hex grid to spotlight one square and its six neighbours, while the
 * scout helpers queue, look up and delete survey missions through the planet's PlanetScout list.
 * UpdateStats either clears every figure of a planet with no owner or colonies, or hands off to
 * the static overload, which refreshes colonies and infrastructure, sums colony, leader, module
 * and trade-route figures into locals, and writes them back to the planet near the end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Predestination
{
    public partial class Planet
    {
        /// <summary>
        /// Rebuilds the environment of every grid cell and the statistics derived from them.
        /// Passing true for fullmapscan also repaints each hex as explored or unexplored for the
        /// local race and calls RefreshMapEmpty; false updates the data only.
        /// </summary>
        public void UpdateMap(bool fullmapscan)
        {
            // The seed is fixed per planet, so the calm or windy rolls come out the same on each
            // call as long as the same cells draw from it in the same order.
            var randomTree = new Random(seed + 344);
            if (map == null)
            {
                // With no map yet, PlanetGenerator.SetPlanet is called on this planet first, with
                // both other arguments null; the loop below indexes map directly.
                PlanetGenerator.SetPlanet(this, null, null);
            }
            var changeTerran = 0;
            var changeIce = 0;
            var changeOcean = 0;
            var changeDesert = 0;
            var numberOfTerran = 0;
            var numberOfIce = 0;
            var numberOfOcean = 0;
            var numberOfDesert = 0;

            for (var i = 0; i < numGridsx * numGridsy; i++)
            {
                var oldEnvironmentType = map[i].environment;
                // Each cell is reset to Terran before the rules below. A planet type that neither
                // branch names, meaning one outside the listed surface types, Gaia, Barren, Molten
                // and Toxic, leaves every cell Terran.
                map[i].environment = Planet.EnvironmentType.Terran;
                // True when the planet's own type is one of the seven listed surface types or
                // Gaia. Only these planets get mixed terrain; Barren, Molten and Toxic worlds take
                // the else branch.
                if (!(this.environmentType != Planet.EnvironmentType.Terran && this.environmentType != Planet.EnvironmentType.Ocean
                    && this.environmentType != Planet.EnvironmentType.Swamp && this.environmentType != Planet.EnvironmentType.Ice
                    && this.environmentType != Planet.EnvironmentType.Arid && this.environmentType != Planet.EnvironmentType.Tundra
                    && this.environmentType != Planet.EnvironmentType.Desert) || this.environmentType == Planet.EnvironmentType.Gaia)
                {
                    // A terraformed cell keeps its chosen type and skips the desert and ice rules,
                    // but it can still be flooded to Ocean below.
                    if (map[i].terraformed != Planet.EnvironmentType.INVALID)
                    {
                        map[i].environment = map[i].terraformed;
                    }
                    else
                    {
                        // Later checks overwrite earlier ones, so precedence runs: desert factor,
                        // then peak height or ice factor, then the low-and-dry rule, then water.
                        if (map[i].desertFactor > 128f)
                        {
                            map[i].environment = Planet.EnvironmentType.Desert;
                        }
                        // Comparing squares tests the absolute height, so deep negative heights
                        // count as peaks too. With mountainHeight 100 the limit is 6000, so a
                        // height of 78 (6084) turns to Ice while 77 (5929) does not; the threshold
                        // is about 0.775 of mountainHeight.
                        if (map[i].heightOfTerrainUnderCenter * map[i].heightOfTerrainUnderCenter > mountainHeight * mountainHeight * 0.6f)
                        {
                            map[i].environment = Planet.EnvironmentType.Ice;
                        }
                        else
                        {
                            // The ice factor only applies below the peak threshold, and it
                            // overrides a desert chosen just above.
                            if (map[i].iceFactor > 128f)
                            {
                                map[i].environment = Planet.EnvironmentType.Ice;
                            }
                        }
                        // On a planet with little or no water (waterHeight at most 1), ground
                        // lower than 8 becomes desert instead of staying Terran or ice.
                        if (map[i].heightOfTerrainUnderCenter < 8 && waterHeight <= 1f)
                        {
                            map[i].environment = Planet.EnvironmentType.Desert;
                        }
                    }
                    // Anything under the water line becomes Ocean whatever was chosen before,
                    // terraformed cells included.
                    if (map[i].heightOfTerrainUnderCenter < waterHeight)
                    {
                        map[i].environment = Planet.EnvironmentType.Ocean;
                    }
                }
                else
                {
                    // Barren planets are Barren in every cell.
                    if (environmentType == Planet.EnvironmentType.Barren)
                    {
                        map[i].environment = Planet.EnvironmentType.Barren;
                    }
                    else
                    {
                        if (environmentType == Planet.EnvironmentType.Molten)
                        {
                            // Molten cells stay Molten unless either factor reaches 225. For
                            // example, iceFactor 230 gives a Barren patch.
                            if (map[i].iceFactor < 225f && map[i].desertFactor < 225f)
                            {
                                map[i].environment = Planet.EnvironmentType.Molten;
                            }
                            else
                            {
                                map[i].environment = Planet.EnvironmentType.Barren;
                            }
                        }
                        else
                        {
                            if (environmentType == Planet.EnvironmentType.Toxic)
                            {
                                // Toxic planets have toxic seas below waterHeight and Barren land
                                // above it.
                                if (map[i].heightOfTerrainUnderCenter < waterHeight)
                                {
                                    map[i].environment = Planet.EnvironmentType.Toxic;
                                }
                                else
                                {
                                    map[i].environment = Planet.EnvironmentType.Barren;
                                }
                            }
                        }
                    }
                }
                // Wind and wave flags are only evaluated when the planet has wind. This method
                // only ever sets highWinds and highWaves to true and does not reset them.
                if (windFactor > 0f)
                {
                    // windBand shapes the chance of calm by latitude. The outer 20% of rows at top
                    // and bottom get 0 (always calm), rows between 40% and 60% get 3, and the
                    // bands in between ramp linearly between 0 and 1. With numGridsy 50, row 5
                    // gives 0, row 15 gives 0.5, row 25 gives 3 and row 35 gives 0.5.
                    int row = i / numGridsx;
                    float windBand = 3f;
                    if (row < numGridsy * 0.2f)
                    {
                        windBand = 0f;
                    }
                    else if (row > numGridsy * 0.8f)
                    {
                        windBand = 0f;
                    }
                    else if (row < numGridsy * 0.4f)
                    {
                        windBand = (row - numGridsy * 0.2f) / (numGridsy * 0.2f);
                    }
                    else if (row > numGridsy * 0.6f)
                    {
                        windBand = (numGridsy * 0.8f - row) / (numGridsy * 0.2f);
                    }
                    // The base calm chance depends on planetNumber, and any number not listed
                    // keeps 0.25. windFactor then scales it, so a windFactor of 2 doubles it.
                    float calmChance = 0.25f;
                    if (this.planetNumber == 0)
                    {
                        calmChance = 0.4f;
                    }
                    if (this.planetNumber == 1)
                    {
                        calmChance = 0.3f;
                    }
                    if (this.planetNumber == 2)
                    {
                        calmChance = 0.25f;
                    }
                    if (this.planetNumber == 3)
                    {
                        calmChance = 0.25f;
                    }
                    if (this.planetNumber == 4)
                    {
                        calmChance = 0.15f;
                    }
                    if (this.planetNumber == 5)
                    {
                        calmChance = 0.1f;
                    }
                    calmChance *= windFactor;
                    bool calm = false;
                    // Rows with a band of 0 are calm without drawing from randomTree, so how far
                    // the random sequence advances depends on the grid size.
                    if (windBand == 0f)
                    {
                        calm = true;
                    }
                    else
                    {
                        // A roll in [0, windBand) below calmChance means calm, so the calm
                        // probability is calmChance divided by windBand, capped at 1. With
                        // calmChance 0.25, band 3 gives about 8%, band 0.5 gives 50%, and any band
                        // below 0.25 is always calm.
                        double roll = randomTree.NextDouble() * windBand;
                        if (roll < (double)calmChance)
                        {
                            calm = true;
                        }
                    }
                    // High winds need a cell that rolled windy, that is not ocean, and whose
                    // height exceeds three times waterHeight. For example, with waterHeight 10 the
                    // height must exceed 30.
                    if (!calm && map[i].heightOfTerrainUnderCenter > 3 * waterHeight && map[i].environment != Planet.EnvironmentType.Ocean)
                    {
                        map[i].highWinds = true;
                    }
                    // High waves mark shallow ocean: flooded cells whose height is above half the
                    // water line, for example between 5 and 10 when waterHeight is 10. The calm
                    // roll plays no part.
                    if (map[i].heightOfTerrainUnderCenter > waterHeight * 0.5f && map[i].environment == Planet.EnvironmentType.Ocean)
                    {
                        map[i].highWaves = true;
                    }
                }

                // Counts, per previous type, how many cells changed type in this pass; only the
                // four types below are tracked.
                if (oldEnvironmentType != map[i].environment)
                {
                    if (oldEnvironmentType == EnvironmentType.Terran)
                    {
                        changeTerran++;
                    }
                    if (oldEnvironmentType == EnvironmentType.Ocean)
                    {
                        changeOcean++;
                    }
                    if (oldEnvironmentType == EnvironmentType.Ice)
                    {
                        changeIce++;
                    }
                    if (oldEnvironmentType == EnvironmentType.Desert)
                    {
                        changeDesert++;
                    }
                }
                if (map[i].environment == Planet.EnvironmentType.Terran)
                {
                    numberOfTerran++;
                }
                if (map[i].environment == Planet.EnvironmentType.Ocean)
                {
                    numberOfOcean++;
                }
                if (map[i].environment == Planet.EnvironmentType.Ice)
                {
                    numberOfIce++;
                }
                if (map[i].environment == Planet.EnvironmentType.Desert)
                {
                    numberOfDesert++;
                }
            }
            if (this.map == null)
            {
                return;
            }
            // Rebuilt on each call with one entry per race in Level.races. Each entry is the
            // fraction of cells that race has explored, so 30 of 120 cells gives 0.25. Every
            // cell's isExplored array must have at least that many entries.
            this.explorationPercentage = new float[Level.races.Count];
            for (int j = 0; j < Level.races.Count; j++)
            {
                int exploredCount = 0;
                for (int k = 0; k < this.map.Length; k++)
                {
                    if (this.map[k].isExplored[j])
                    {
                        exploredCount++;
                    }
                }
                this.explorationPercentage[j] = exploredCount / (float)this.map.Length;
                if (exploredCount == 0)
                {
                    this.explorationPercentage[j] = 0f;
                }
            }
            if (fullmapscan)
            {
                for (int m = 0; m < this.map.Length; m++)
                {
                    // Every hex first gets the unexplored colours, then hexes explored by the
                    // local race (Level.myRace) switch to the explored colours.
                    this.mapHex[m].colour = Colours.unexploredSquare.Get(1, 1);
                    this.mapHex[m].borderColour = Colours.unexploredSquare.border.Get(1, 1);
                    if (this.map[m].isExplored[Level.myRace])
                    {
                        this.mapHex[m].colour = Colours.exploredSquare.Get(1, 1);
                        this.mapHex[m].borderColour = Colours.exploredSquare.border.Get(1, 1);
                    }
                }
            }
            // Land shares are fractions of Terran plus Desert plus Ice cells only; Ocean, Barren
            // and other types are left out of both the counts and the total. With 30 Terran, 10
            // Desert and 10 Ice cells the shares are 0.6, 0.2 and 0.2.
            this.percentageTerran = 0f;
            int terranCount = 0;
            this.percentageDesert = 0f;
            int desertCount = 0;
            this.percentageIce = 0f;
            int iceCount = 0;
            for (int n = 0; n < this.map.Length; n++)
            {
                if (this.map[n].environment == Planet.EnvironmentType.Terran)
                {
                    terranCount++;
                }
                else
                {
                    if (this.map[n].environment == Planet.EnvironmentType.Desert)
                    {
                        desertCount++;
                    }
                    else
                    {
                        if (this.map[n].environment == Planet.EnvironmentType.Ice)
                        {
                            iceCount++;
                        }
                    }
                }
            }
            int landCount = terranCount + desertCount + iceCount;
            // With no such land cells, all three shares stay 0 rather than being divided by zero.
            if (landCount > 0)
            {
                this.percentageTerran = terranCount / (float)landCount;
                this.percentageDesert = desertCount / (float)landCount;
                this.percentageIce = iceCount / (float)landCount;
            }
            if (fullmapscan)
            {
                // Runs last, after the hex colours and all statistics above have been refreshed.
                this.RefreshMapEmpty();
            }
        }

        /// <summary>
        /// Shades the hex overlay to spotlight one square: every hex is painted opaque black, the
        /// chosen square fully transparent, and its six neighbours half-transparent black. The
        /// neighbour indices assume a grid that wraps from left to right, with odd rows sitting
        /// half a cell to the right of even rows.
        /// </summary>
        public void UpdateMap(int square)
        {
            var lastSquareWasPainted = square;

            int column = square % this.numGridsx;
            int row = square / this.numGridsx;

            // Left and right neighbours on the same row wrap around: the left neighbour of column
            // 0 is the last cell of the row, and the right neighbour of the last column is column
            // 0.
            int lastSquareWasHere = lastSquareWasPainted - 1;
            if (column == 0)
            {
                lastSquareWasHere += this.numGridsx;
            }
            int newSquareIsHere = lastSquareWasPainted + 1;
            if (column + 1 == this.numGridsx)
            {
                newSquareIsHere -= this.numGridsx;
            }
            // Upper neighbours are at columns c-1 and c of the row above for even rows, and at
            // columns c and c+1 for odd rows, with corrections at the row ends to wrap. With
            // numGridsx 10, square 23 (row 2, column 3) gets 12 and 13, and square 34 (row 3,
            // column 4) gets 24 and 25.
            int lastSquareWasHere2 = lastSquareWasPainted - this.numGridsx;
            if (column == 0)
            {
                lastSquareWasHere2 += this.numGridsx;
            }
            lastSquareWasHere2 -= (row + 1) % 2;
            int lastSquareWasHere3 = lastSquareWasPainted - this.numGridsx;
            if (column + 1 == this.numGridsx)
            {
                lastSquareWasHere3 -= this.numGridsx * (row % 2);
            }
            lastSquareWasHere3 -= (row + 1) % 2;
            lastSquareWasHere3++;
            // Lower neighbours follow the same pattern one row down: square 23 gets 33 and 32, and
            // square 34 gets 45 and 44.
            int newSquareIsHere2 = lastSquareWasPainted + this.numGridsx;
            if (column + 1 == this.numGridsx)
            {
                newSquareIsHere2 -= this.numGridsx * (row % 2);
            }
            newSquareIsHere2 -= (row + 1) % 2;
            newSquareIsHere2++;
            int newSquareIsHere3 = lastSquareWasPainted + this.numGridsx;
            if (column == 0)
            {
                newSquareIsHere3 += this.numGridsx * ((row + 1) % 2);
            }
            newSquareIsHere3 -= (row + 1) % 2;

            // Indices above the first row or below the last fall outside the map, so they never
            // match in the painting loop below.
            List<int> borderingSquares = new List<int>();
            borderingSquares.Add(lastSquareWasHere);
            borderingSquares.Add(lastSquareWasHere2);
            borderingSquares.Add(lastSquareWasHere3);
            borderingSquares.Add(newSquareIsHere);
            borderingSquares.Add(newSquareIsHere2);
            borderingSquares.Add(newSquareIsHere3);
            // The offsets are built before this check, but nothing is painted when there is no
            // map.
            if (this.map == null)
            {
                return;
            }
            else
            {
                for (int m = 0; m < this.map.Length; m++)
                {
                    this.mapHex[m].colour = Color.Black;
                    this.mapHex[m].borderColour = Color.Black;

                    // Later assignments win: the square itself ends with alpha 0, and each
                    // neighbour ends with alpha 0.5.
                    if (m == square)
                    {
                        this.mapHex[m].colour = new Color(0, 0, 0, 0);
                        this.mapHex[m].borderColour = new Color(0, 0, 0, 0);
                    }
                    if (borderingSquares.Contains(m))
                    {
                        this.mapHex[m].colour = new Color(0, 0, 0, 0.5f);
                        this.mapHex[m].borderColour = new Color(0, 0, 0, 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the target square of the owner's survey mission that covers sq, or -1 if none
        /// does. The owner's isScoutSent flag on the cell acts as a gate: when it is false, no
        /// scout is searched. A manual mission covers the whole area Shared.RecursiveHexList builds
        /// around its target using the race's scoutArea, while an automatic mission covers only its
        /// own square. The first match in scout order, then mission order, wins, so the result can
        /// differ from sq when sq lies inside a manual mission's area.
        /// </summary>
        internal int CheckIfSurveyMissionSentToSquare(int sq)
        {
            if (!this.map[sq].isScoutSent[this.owner])
            {
                return -1;
            }
            else
            {
                // Only scouts owned by the planet's owner are searched.
                foreach (PlanetScout i in this.scoutDrones)
                {
                    if (i.owner == this.owner)
                    {
                        for (int j = 0; j < i.surveyMissionSquare.Count; j++)
                        {
                            // surveyMissionManual runs in parallel with surveyMissionSquare, so
                            // both lists must have the same length.
                            if (i.surveyMissionManual[j])
                            {
                                List<int> subhexes = Shared.RecursiveHexList(i.surveyMissionSquare[j], this.numGridsx, this.numGridsy, Level.races[this.owner].scoutArea, true);
                                if (subhexes.Contains(sq))
                                {
                                    return i.surveyMissionSquare[j];
                                }
                            }
                            else
                            {
                                if (i.surveyMissionSquare[j] == sq)
                                {
                                    return i.surveyMissionSquare[j];
                                }
                            }
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Same search, limited to the scout at index whichScout in scoutDrones, which must be a
        /// valid index. The gate checks that scout's owner, while the manual-mission area still
        /// uses the planet owner's scoutArea.
        /// </summary>
        internal int CheckIfSurveyMissionSentToSquare(int sq, int whichScout)
        {
            PlanetScout i = scoutDrones[whichScout];
            if (!this.map[sq].isScoutSent[i.owner])
            {
                return -1;
            }
            else
            {
                for (int j = 0; j < i.surveyMissionSquare.Count; j++)
                {
                    if (i.surveyMissionManual[j])
                    {
                        List<int> subhexes = Shared.RecursiveHexList(i.surveyMissionSquare[j], this.numGridsx, this.numGridsy, Level.races[this.owner].scoutArea, true);
                        if (subhexes.Contains(sq))
                        {
                            return i.surveyMissionSquare[j];
                        }
                    }
                    else
                    {
                        if (i.surveyMissionSquare[j] == sq)
                        {
                            return i.surveyMissionSquare[j];
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Queues a mission for the given scout at the hex under pos, and ignores positions off the
        /// map (GetSquare returns -1). The mission point is the hex centre, not pos itself.
        /// </summary>
        internal void SendScoutMission(Vector3 pos, PlanetScout scout, bool manual)
        {
            int sq = GetSquare(pos);
            if (sq == -1)
            {
                return;
            }
            scout.SendScoutMission(this, this.mapHex[sq].center, sq, manual, false);
        }

        /// <summary>
        /// Picks the scout that ends up nearest the target. Distance is measured from each scout's
        /// last queued mission point, or from its colony if its queue is empty. Because the
        /// comparison is strict, a tie keeps the earlier scout.
        /// </summary>
        internal void SendScoutMission(Vector3 pos, bool manual)
        {
            int sq = this.GetSquare(pos);
            if (sq == -1)
            {
                return;
            }
            // Both values start at float.MaxValue, so any finite distance makes the first scout
            // the candidate.
            float distance = 3.40282347E+38f;
            float closestDistance = 3.40282347E+38f;
            PlanetScout planetScout = null;
            foreach (PlanetScout i in this.scoutDrones)
            {
                if (i.surveyMissions.Count == 0)
                {
                    distance = Vector3.Distance(pos, i.colonyLocation);
                }
                else
                {
                    distance = Vector3.Distance(pos, i.surveyMissions[i.surveyMissions.Count - 1]);
                }
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    planetScout = i;
                }
            }
            // With no scouts, nothing is queued and updated is left unchanged.
            if (planetScout != null)
            {
                this.updated = true;
                planetScout.SendScoutMission(this, this.mapHex[sq].center, sq, manual);
            }
        }

        /// <summary>
        /// Offers sq to every scout and passes the second argument through unchanged. Each scout
        /// that reports a deletion triggers a full map rescan, but only while the planet screen is
        /// active and showing this planet, so several deletions cause several rescans.
        /// </summary>
        internal void DeleteScoutMission(int sq, bool p)
        {
            foreach (PlanetScout i in this.scoutDrones)
            {
                bool deleted = i.DeleteScoutMission(sq, p);
                if (deleted && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == this)
                {
                    PlanetScreen.instance.planet.UpdateMap(true);
                }
            }
        }

        /// <summary>
        /// -1 marks that no mission is highlighted, and it is set on every scout.
        /// </summary>
        internal void ResetHighlightedScoutMission()
        {
            foreach (PlanetScout i in this.scoutDrones)
            {
                i.highlightedScoutMission = -1;
            }
        }

        /// <summary>
        /// Recomputes stats with onlineOverride set to false.
        /// </summary>
        public void UpdateStats()
        {
            UpdateStats(false);
        }

        /// <summary>
        /// A planet counts as empty when it does not exist, has an owner below 0, or has a null or
        /// empty colony list. In that case every listed stat is zeroed and the method returns.
        /// Otherwise the static overload does the full recompute; it indexes Level.races by owner
        /// and takes colonies[0] when adding scouts.
        /// </summary>
        public void UpdateStats(bool onlineOverride)
        {
            bool statsErased = false;
            if (exists == false)
            {
                statsErased = true;
            }
            if (owner < 0)
            {
                statsErased = true;
            }
            if (colonies == null)
            {
                statsErased = true;
            }
            if (colonies != null && colonies.Count == 0)
            {
                statsErased = true;
            }
            if (statsErased)
            {
                this.sensorRange = 0;
                this.powerfailures = false;
                this.starvation = false;
                this.hasStarbase = false;
                this.spyDefense = 0;
                this.energyProduced = 0;
                this.energyUsed = 0;
                this.energyUsed = 0;
                this.foodProduced = 0;
                this.foodUsed = 0;
                this.foodStorage = 0;
                this.metalProduced = 0;
                this.metalUsed = 0;
                this.metalStorage = 0;
                this.populationGrowth = 0;
                this.populationStorage = 0;
                this.populationDeaths = 0;
                this.commandPoints = 0;
                this.moneyFromMetalMarket = 0;
                this.researchPerTurn = 0;
                this.scoutsAvailable = 0;
                this.shipXP = 0;
                this.moraleIncrease = 0;
                this.hospitalIncrease = 0;
                this.securityIncrease = 0;
                this.moneyFromMetalMarket = 0;
                this.moneyFromFoodMarket = 0;
                this.moneyFromEnergyMarket = 0;
                this.spacePort = 0;
                this.researchPerTurn = 0;
                this.scoutsAvailable = 0;
                this.populationGrowthBonusPercentage = 0;
                this.populationGrowthBonusFlat = 0;
                this.oreRefineryBonusGlobal = 0;
                this.farmBonusGlobal = 0;
                this.researchBonusGlobal = 0;
                this.tradeRouteCost = 0;
                this.populationExported = 0;
                this.populationImported = 0;
                this.energyExported = 0;
                this.energyImported = 0;
                this.foodExported = 0;
                this.foodImported = 0;
                this.metalExported = 0;
                this.metalImported = 0;
                // Owner is forced to -99, so an existing planet that only lost its colonies also
                // becomes unowned here.
                owner = -99;
                return;
            }
            Planet.UpdateStats(this, onlineOverride);
        }

        /// <summary>
        /// Full recompute for an owned planet with colonies. Sub-objects are refreshed first:
        /// infrastructure links, planet-wide bonuses, each colony's own stats, and which
        /// infrastructure is staffed and online. Totals are then built in local new* variables and
        /// copied onto the planet in one block near the end, so until that block the planet still
        /// holds its previous figures. planet.owner must index Level.races; callers other than the
        /// instance overload must ensure this.
        /// </summary>
        public static void UpdateStats(Planet planet, bool onlineOverride)
        {
            float newmoneyFromMetalMarket = 0;

            // AI-governed Barren, Molten and Toxic planets get food by import, set to
            // populationStored plus 100, with production zeroed; a blockade cuts the import to 0.
            // These writes only persist when maintenanceMode returns early below, because the
            // later write-back replaces foodProduced and foodImported.
            if (planet.aiGovernor != null)
            {
                if (planet.environmentType == Planet.EnvironmentType.Barren ||
                    planet.environmentType == Planet.EnvironmentType.Molten ||
                    planet.environmentType == Planet.EnvironmentType.Toxic)
                {
                    //Barren and Molten and Toxic worlds give automatically full food

                    planet.foodImported = planet.populationStored + 100; //+100 since starvation is determined by IF THERE IS A FOOD DEFICIT (which is populationStored amount)
                    planet.foodProduced = 0;
                }
                if (planet.blockaded)
                {
                    planet.foodImported = 0;
                }
            }
            // In maintenance mode only the food adjustment above applies, and every other stat
            // keeps its previous value.
            if (planet.aiGovernor != null && planet.aiGovernor.maintenanceMode)
            {
                return;
            }


            bool newpowerfailures = false;
            bool newstarvation = false;
            bool newhasStarbase = false;

            float newsensorRange = 0;
            int newspyDefense = 0;
            int newenergyUsed = 0;
            int newfoodUsed = 0;
            int newmetalUsed = 0;
            int newpopulationGrowth = 0;
            int newpopulationDeaths = 0;
            int newenergyProduced = 0;
            int newfoodProduced = 0;
            int newfoodStorage = 0;
            int newmetalProduced = 0;
            int newmetalStorage = 0;
            int newenergyStorage = 0;
            int newpopulationStorage = 0;
            int newcommandPoints = 0;
            int newspacePort = 0;
            float newresearchPerTurn = 0;
            int newscoutsAvailable = 0;
            float newshipXP = 0;
            int newmoraleIncrease = 0;
            int newhospitalIncrease = 0;
            int newsecurityIncrease = 0;
            int newhealth;
            int newsecurity;
            int newmorale;
            int newmaxColonies;
            int newTotalGDP;
            int newTax;
            int newUpkeep;

            //Cache old variables
            int oldOwner = planet.owner;
            List<Colony> colonies = planet.colonies;
            List<Infrastructure> infrastructure = planet.infrastructure;
            int populationStored = planet.populationStored;
            int energyStored = planet.energyStored;
            int metalStored = planet.metalStored;
            int foodStored = planet.foodStored;
            int health = planet.health;
            int security = planet.security;
            int morale = planet.morale;
            Star parentStar = planet.parentStar;
            PlanetLeader leader = planet.leader;
            List<TradeRoute> exports = planet.exports;
            List<TradeRoute> imports = planet.imports;
            int originalOwner = planet.originalOwner;

            // sizeClass is 1-based into PlanetScreen.maxColonies. The race's extra-city flag adds
            // one slot. One more is added when the race archetype's matching terraform flag is 1:
            // Aquatic with ocean, Humanoid with terran, Reptilian with desert, Robotic with ice.
            // For example, a base of 4 with an extra city and Aquatic with terraformOcean 1 gives
            // 6.
            newmaxColonies = PlanetScreen.maxColonies[planet.sizeClass - 1];
            if (Level.races[oldOwner].enableExtraCity)
            {
                newmaxColonies++;
            }
            if (Level.races[oldOwner].archetype == Race.Archetype.Aquatic && planet.terraformOcean == 1)
            {
                newmaxColonies++;
            }
            if (Level.races[oldOwner].archetype == Race.Archetype.Humanoid && planet.terraformTerran == 1)
            {
                newmaxColonies++;
            }
            if (Level.races[oldOwner].archetype == Race.Archetype.Reptilian && planet.terraformDesert == 1)
            {
                newmaxColonies++;
            }
            if (Level.races[oldOwner].archetype == Race.Archetype.Robotic && planet.terraformIce == 1)
            {
                newmaxColonies++;
            }
            // Any active tutorial fixes the cap at 3, overriding every bonus above.
            if (TutorialPopup.tutorials.Count > 0)
            {
                newmaxColonies = 3;
            }

            //Update infrastructure links
            for (int n = 0; n < planet.infrastructure.Count; n++)
            {
                planet.RefreshInfrastructure(planet.infrastructure[n]);
            }

            // The module list is computed once and shared by the bonus, staffing and per-stat
            // helpers below.
            List<Module> modulesAffectingPlanet = WorkOutShipModulesAffectingPlanet(planet);
            // Global bonuses are refreshed before the colony loop, so they already hold this
            // pass's values when each colony recomputes.
            RecalculateGlobalBonuses(planet, modulesAffectingPlanet);

            for (int j = 0; j < planet.colonies.Count; j++)
            {
                Colony colony = colonies[j];
                colony.WorkOutSpecialisation();

                // Infrastructure is matched to colonies by list position through
                // linkedColonyIndex, and each colony gets a new list of the entries that point at
                // its index. Reordering planet.colonies would therefore reassign infrastructure.
                List<Infrastructure> colonyInfrastructure = new List<Infrastructure>();
                foreach (Infrastructure i in infrastructure)
                {
                    if (i.linkedColonyIndex == j)
                    {
                        colonyInfrastructure.Add(i);
                    }
                }
                colony.infrastructure = colonyInfrastructure;
                colony.UpdateStats(false);
            }
            // Runs only after every colony has recomputed its own stats.
            UpdateStaffedAndOnlineInfrastructure(planet, modulesAffectingPlanet, onlineOverride);


            //New tabulation of resources from infrastructure
            if (Level.races[oldOwner].enableManualScouts)
            {
                newscoutsAvailable = 1;
            }
            newscoutsAvailable += (int)Technology.FetchStat(Level.races[planet.owner].technology, Technology.Stat.ScoutAdditional);
            int newpopulationGrowthPercentage = 0;
            int newpopulationGrowthPerTurn = 0;
            int newhospitalCount = 0;
            float newmoneyFromFoodMarket = 0;
            float newmoneyFromEnergyMarket = 0;
            for (int k = 0; k < colonies.Count; k++)
            {
                Colony colony2 = colonies[k];
                // A positive per-1BC rate means the colony sells that resource. Its output
                // converts to money at that rate, so 90 metal at 30 per 1BC gives 3. The output is
                // zeroed before the sums below so it is not also counted as planet production.
                // Colony energy zeroed here is likewise left out of CalculateEnergyProduction,
                // which reads colony energyProduced after this loop.
                if (colony2.metalPer1BC > 0)
                {
                    newmoneyFromMetalMarket += colony2.metalProduced / colony2.metalPer1BC;
                    colony2.metalProduced = 0; //stop factories adding production to planet
                }
                if (colony2.foodPer1BC > 0)
                {
                    newmoneyFromFoodMarket += colony2.foodProduced / colony2.foodPer1BC;
                    colony2.foodProduced = 0; //stop factories adding production to planet
                }
                if (colony2.energyPer1BC > 0)
                {
                    newmoneyFromEnergyMarket += colony2.energyProduced / colony2.energyPer1BC;
                    colony2.energyProduced = 0; //stop factories adding production to planet
                }
                newenergyStorage += colony2.energyStorage;
                newfoodProduced += colony2.foodProduced;
                newfoodStorage += colony2.foodStorage;
                newmetalProduced += colony2.metalProduced;
                newmetalUsed += colony2.metalUsed;
                newmetalStorage += colony2.metalStorage;
                newpopulationStorage += colony2.populationStorage;
                newpopulationGrowthPercentage += colony2.populationGrowthPercentage;
                newpopulationGrowthPerTurn += colony2.populationGrowthPerTurn;
                newmoraleIncrease += colony2.moraleIncrease;
                newhospitalIncrease += colony2.hospitalIncrease;
                newsecurityIncrease += colony2.securityIncrease;
                newresearchPerTurn += colony2.researchPerTurn;
                newscoutsAvailable += colony2.scoutsAvailable;
                newspacePort += colony2.spacePort;
                newshipXP += colony2.shipXP;
                newspyDefense += colony2.spyDefense;
                if (colony2.hasHospital)
                {
                    newhospitalCount++;
                }
                if (colony2.hasStarbase)
                {
                    newhasStarbase = true;
                }
                // Sensor range is the best colony's value, not a sum. A starbase in any colony
                // sets hasStarbase.
                newsensorRange = (float)System.Math.Max(newsensorRange, colony2.sensorRange);
                newcommandPoints += colony2.commandPoints;
            }
            newfoodUsed = CalculateFoodConsumption(planet);
            newenergyUsed = CalculateEnergyUsage(planet, modulesAffectingPlanet);
            newenergyProduced = CalculateEnergyProduction(planet, modulesAffectingPlanet);
            newhealth = CalculateNetHealth(planet, modulesAffectingPlanet);
            newsecurity = CalculateNetSecurity(planet, modulesAffectingPlanet);
            newmorale = CalculateNetMorale(planet, modulesAffectingPlanet, true);
            // Growth and deaths come back through the two ref arguments.
            CalculatePopulationGrowthPerTurn(planet, modulesAffectingPlanet, ref newpopulationGrowth, ref newpopulationDeaths);

            // Each race index with spies installed and an active Terrorism mission adds 50
            // population deaths. spyMissionActive must be at least as long as spiesInstalled.
            if (planet.spiesInstalled != null && planet.spiesInstalled.Length > 0)
            {
                for (int i = 0; i < planet.spiesInstalled.Length; i++)
                {
                    if (planet.spiesInstalled[i].Count > 0)
                    {
                        if (planet.spyMissionActive[i].type == Spying.SpyMission.MissionType.Terrorism)
                        {
                            newpopulationDeaths += 50;
                        }
                    }
                }
            }

            newTotalGDP = CalculatePlanetGDP(planet);
            newTax = CalculateTaxIncome(planet, newTotalGDP, modulesAffectingPlanet);
            newUpkeep = CalculatePlanetUpkeep(planet);

            // Leader food, metal, spy defence and growth-rate stats are truncated to int and
            // added.
            if (planet.leader != null)
            {
                newfoodProduced += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.food);
                newmetalProduced += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.metal);
                newspyDefense += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.spyDefense);
                newpopulationGrowthPercentage += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.populationGrowthRate);
            }
            newspyDefense += Level.races[oldOwner].spyRollBonusTotal;

            // Low morale weakens ground defence: each colony's groundCombatBonus drops by the
            // shortfall below 100, so morale 85 subtracts 15.
            if (newmorale < 100)
            {
                for (int i = 0; i < colonies.Count; i++)
                {
                    colonies[i].groundCombatBonus -= (100 - newmorale);
                }
            }

            // Counts existing planets in this star system held by the same owner. System-wide
            // module metal below is split among them.
            int planetCount2 = 0;
            for (int i = 0; i < parentStar.planets.Count; i++)
            {
                if (parentStar.planets[i].exists && parentStar.planets[i].owner == oldOwner)
                {
                    planetCount2++;
                }
            }
            for (int i = 0; i < modulesAffectingPlanet.Count; i++)
            {
                for (int j = 0; j < modulesAffectingPlanet[i].passiveEffect.Count; j++)
                {
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.MetalPerTurn)
                    {
                        newmetalProduced += (int)modulesAffectingPlanet[i].effectStrengthPassive[j];
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.MetalPerAsteroidField)
                    {
                        int planetCount3 = 0;
                        for (int l = 0; l < parentStar.planets.Count; l++)
                        {
                            if (parentStar.planets[l].exists
                                && parentStar.planets[l].environmentType == EnvironmentType.AsteroidField)
                            {
                                planetCount3++;
                            }
                        }
                        // The system-wide bonus is split among the owner's planets. Strength 20
                        // with 3 asteroid fields and 2 owned planets gives 20 * 3 / 2 = 30. The
                        // product is truncated to int before the integer division.
                        newmetalProduced += (int)(modulesAffectingPlanet[i].effectStrengthPassive[j] * planetCount3) / planetCount2;
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.MetalPerPlanet)
                    {
                        int planetCount4 = 0;
                        for (int m = 0; m < parentStar.planets.Count; m++)
                        {
                            if (parentStar.planets[m].exists)
                            {
                                planetCount4++;
                            }
                        }
                        // Same split, counting every existing planet in the system.
                        newmetalProduced += (int)(modulesAffectingPlanet[i].effectStrengthPassive[j] * planetCount4) / planetCount2;
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.MetalPerUninhabitedPlanet)
                    {
                        int planetCount5 = 0;
                        for (int l = 0; l < parentStar.planets.Count; l++)
                        {
                            if (parentStar.planets[l].exists && parentStar.planets[l].owner < 0)
                            {
                                planetCount5++;
                            }
                        }
                        // Same split, counting existing planets with no owner.
                        newmetalProduced += (int)(modulesAffectingPlanet[i].effectStrengthPassive[j] * planetCount5) / planetCount2;
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.CommandPoint)
                    {
                        newcommandPoints += (int)modulesAffectingPlanet[i].effectStrengthPassive[j];
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.FoodPerTurnToPlanet)
                    {
                        newfoodProduced += (int)modulesAffectingPlanet[i].effectStrengthPassive[j];
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.RPPerTurn)
                    {
                        newresearchPerTurn += modulesAffectingPlanet[i].effectStrengthPassive[j];
                    }
                    if (modulesAffectingPlanet[i].passiveEffect[j] == Module.PassiveEffect.MaxPopulationToPlanet)
                    {
                        newpopulationStorage += (int)modulesAffectingPlanet[i].effectStrengthPassive[j];
                    }
                }
            }

            // Each colony's cached population is its share of storage: 1000 stored with 300 of
            // 1200 capacity gives 250. The total includes module MaxPopulationToPlanet bonuses, so
            // with such modules the cached shares add up to less than populationStored.
            for (int i = 0; i < colonies.Count; i++)
            {
                float percentage = colonies[i].populationStorage / (float)newpopulationStorage;
                colonies[i].populationLivingHereCache = (int)(populationStored * percentage);
            }

            // scoutDrones is trimmed from the end, or topped up with new scouts at the first
            // colony, until its count equals newscoutsAvailable.
            while (planet.scoutDrones.Count > newscoutsAvailable)
            {
                planet.scoutDrones.RemoveAt(planet.scoutDrones.Count - 1);
            }
            while (planet.scoutDrones.Count < newscoutsAvailable)
            {
                planet.scoutDrones.Add(new PlanetScout(colonies[0].loc, colonies[0].sq, oldOwner));
            }

            //Shield any colonies on the planet from bombardment
            Building shield = null;
            // If several global shield buildings exist, the last one in infrastructure order is
            // used.
            foreach (Infrastructure i in infrastructure)
            {
                if (i.building != null)
                {
                    if (i.building.shieldGlobal)
                    {
                        shield = i.building;
                    }
                }
            }
            if (shield != null)
            {
                // A colony takes the global shield only when it has none or a weaker shieldBlock,
                // so a stronger local shield is kept.
                foreach (Colony i in colonies)
                {
                    if (i.shield == null)
                    {
                        i.shield = shield;
                    }
                    else if (i.shield.shieldBlock < shield.shieldBlock)
                    {
                        i.shield = shield;
                    }
                }
            }

            // Penalties apply in order and compound. For example, 100 metal under both an
            // industrial strike and civilian control ends at 25, and a factory pause sets it to 0
            // outright. Integer halving truncates, so tax 7 becomes 3.
            if (planet.strikeIndustrial)
            {
                newmetalProduced /= 2;
            }
            if (planet.strikeScientific)
            {
                newresearchPerTurn /= 2;
            }
            if (planet.strikeAdministrative)
            {
                newTax /= 2;
            }
            if (planet.pauseFactories > 0)
            {
                newmetalProduced = 0;
            }
            if (planet.pauseFarms > 0)
            {
                newfoodProduced = 0;
            }
            if (planet.pauseResearch > 0)
            {
                newresearchPerTurn = 0;
            }
            // Civilian control halves metal and research and takes 10 off tax, which can push tax
            // below zero.
            if (planet.underCivilianControl)
            {
                newmetalProduced /= 2;
                newresearchPerTurn /= 2;
                newTax -= 10;
            }

            int newpopulationExported = 0;
            int newpopulationImported = 0;
            int newenergyExported = 0;
            int newenergyImported = 0;
            int newfoodExported = 0;
            int newfoodImported = 0;
            int newmetalExported = 0;
            int newmetalImported = 0;
            float newTradeRouteCost = 0;
            // Only routes that are neither Empty nor blockaded count. Amounts are summed by
            // resource type, and the per-turn cost is charged on exports only.
            for (int i = 0; i < exports.Count; i++)
            {
                if (exports[i].state != TradeRoute.TradeRouteState.Empty && !exports[i].blockaded)
                {
                    if (exports[i].type == TradeRoute.TradeRouteType.Colonists)
                        newpopulationExported += exports[i].amount;
                    if (exports[i].type == TradeRoute.TradeRouteType.Energy)
                        newenergyExported += exports[i].amount;
                    if (exports[i].type == TradeRoute.TradeRouteType.Food)
                        newfoodExported += exports[i].amount;
                    if (exports[i].type == TradeRoute.TradeRouteType.Metal)
                        newmetalExported += exports[i].amount;
                    newTradeRouteCost += exports[i].costPerTurn;
                }
            }
            for (int i = 0; i < imports.Count; i++)
            {
                if (imports[i].state != TradeRoute.TradeRouteState.Empty && !imports[i].blockaded)
                {
                    if (imports[i].type == TradeRoute.TradeRouteType.Colonists)
                        newpopulationImported += imports[i].amount;
                    if (imports[i].type == TradeRoute.TradeRouteType.Energy)
                        newenergyImported += imports[i].amount;
                    if (imports[i].type == TradeRoute.TradeRouteType.Food)
                        newfoodImported += imports[i].amount;
                    if (imports[i].type == TradeRoute.TradeRouteType.Metal)
                        newmetalImported += imports[i].amount;
                }
            }

            // Write-back block: from here on, the planet holds this pass's figures.
            planet.sensorRange = newsensorRange;
            planet.powerfailures = newpowerfailures;
            planet.starvation = newstarvation;
            planet.hasStarbase = newhasStarbase;
            planet.spyDefense = newspyDefense;
            planet.energyProduced = newenergyProduced;
            planet.energyUsed = newenergyUsed;
            planet.energyStorage = newenergyStorage;
            planet.foodProduced = newfoodProduced;
            planet.foodUsed = newfoodUsed;
            planet.foodStorage = newfoodStorage;
            planet.metalProduced = newmetalProduced;
            planet.metalUsed = newmetalUsed;
            planet.metalStorage = newmetalStorage;
            planet.populationGrowth = newpopulationGrowth;
            planet.populationStorage = newpopulationStorage;
            planet.populationDeaths = newpopulationDeaths;
            planet.populationGrowthBonusFlat = newpopulationGrowthPerTurn;
            planet.populationGrowthBonusPercentage = newpopulationGrowthPercentage;
            planet.commandPoints = newcommandPoints;
            planet.researchPerTurn = newresearchPerTurn;
            // researchPerTurnInt holds the truncated whole-number value of the float research
            // total.
            planet.researchPerTurnInt = (int)newresearchPerTurn;
            planet.scoutsAvailable = newscoutsAvailable;
            planet.shipXP = newshipXP;
            planet.moraleIncrease = newmoraleIncrease;
            planet.hospitalIncrease = newhospitalIncrease;
            planet.securityIncrease = newsecurityIncrease;
            planet.morale = newmorale;
            planet.health = newhealth;
            planet.security = newsecurity;
            planet.moneyFromMetalMarket = newmoneyFromMetalMarket;
            planet.moneyFromFoodMarket = newmoneyFromFoodMarket;
            planet.moneyFromEnergyMarket = newmoneyFromEnergyMarket;
            planet.spacePort = newspacePort;
            planet.tradeRouteCost = newTradeRouteCost;
            planet.populationExported = newpopulationExported;
            planet.populationImported = newpopulationImported;
            planet.energyExported = newenergyExported;
            planet.energyImported = newenergyImported;
            planet.foodExported = newfoodExported;
            // AI-governed Barren, Molten and Toxic planets that are not blockaded get
            // populationStored plus 100 food on top of any trade imports, keeping the same margin
            // set at the start of the method.
            if (planet.aiGovernor != null && !planet.blockaded &&
                (planet.environmentType == Planet.EnvironmentType.Barren ||
                planet.environmentType == Planet.EnvironmentType.Molten ||
                planet.environmentType == Planet.EnvironmentType.Toxic))
            {
                newfoodImported += populationStored + 100;
            }
            planet.foodImported = newfoodImported;
            planet.metalExported = newmetalExported;
            planet.metalImported = newmetalImported;
            planet.maxColonies = newmaxColonies;
            planet.totalGDP = newTotalGDP;
            planet.tax = newTax;
            planet.upkeep = newUpkeep;

            // Warnings are evaluated for the owner read at the start of this pass.
            planet.UpdateResourceWarnings(oldOwner, false);

            // Mission objectives are rechecked only outside end-of-turn processing and only in a
            // real single-player mission.
            if (!Shared.executingEndTurnMethod)
            {
                if (Level.singleplayerMission.realMission)
                {
                    Level.singleplayerMission.Evaluate(false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the planet's farm, research and ore refinery global bonuses from scratch. Each
        /// is the sum of that field over the buildings each colony lists, and Manufacturing module
        /// strength is added to the ore refinery bonus. Resetting first keeps repeated calls from
        /// accumulating.
        /// </summary>
        private static void RecalculateGlobalBonuses(Planet planet, List<Module> modules)
        {
            planet.researchBonusGlobal = 0;
            planet.farmBonusGlobal = 0;
            planet.oreRefineryBonusGlobal = 0;
            for (int j = 0; j < planet.colonies.Count; j++)
            {
                List<Building> buildingList = planet.colonies[j].BuildingList(true, true);
                for (int n = 0; n < buildingList.Count; n++)
                {
                    planet.farmBonusGlobal += buildingList[n].farmBonusGlobal;
                    planet.researchBonusGlobal += buildingList[n].researchBonusGlobal;
                    planet.oreRefineryBonusGlobal += buildingList[n].oreRefineryBonusGlobal;
                }
            }
            for (int j = 0; j < modules.Count; j++)
            {
                for (int i = 0; i < modules[j].passiveEffect.Count; i++)
                {
                    if (modules[j].passiveEffect[i] == Module.PassiveEffect.Manufacturing)
                    {
                        planet.oreRefineryBonusGlobal += (int)modules[j].effectStrengthPassive[i];
                    }
                }
            }
        }

        /// <summary>
        /// Sums colony energy output, which already holds the leader's percentage bonus, and
        /// per-turn energy from modules. It returns 0 for an unowned planet or a planet with no
        /// colonies.
        /// </summary>
        private static int CalculateEnergyProduction(Planet planet, List<Module> modulesAffectingPlanet)
        {
            if (planet.owner < 0 || planet.colonies == null)
            {
                return 0;
            }
            if (planet.colonies.Count == 0)
            {
                return 0;
            }
            int energy = 0;
            // Colonies that sell energy to the market had energyProduced zeroed earlier in
            // UpdateStats, so they add nothing here.
            foreach (Colony j in planet.colonies)
            {
                energy += j.energyProduced;
            }
            for (int k = 0; k < modulesAffectingPlanet.Count; k++)
            {
                for (int i = 0; i < modulesAffectingPlanet[k].passiveEffect.Count; i++)
                {
                    if (modulesAffectingPlanet[k].passiveEffect[i] == Module.PassiveEffect.EnergyPerTurnToPlanet)
                    {
                        energy += (int)modulesAffectingPlanet[k].effectStrengthPassive[i];
                    }
                }
            }
            return energy;
        }

        /// <summary>
        /// Sums colony energy use, returning 0 for an unowned planet or one with null or empty
        /// colonies. Forge costs are looked up on the race at originalOwner, not the current owner,
        /// so originalOwner must be a valid race index.
        /// </summary>
        private static int CalculateEnergyUsage(Planet planet, List<Module> modulesAffectingPlanet)
        {
            if (planet.owner < 0 || planet.colonies == null)
            {
                return 0;
            }
            if (planet.colonies.Count == 0)
            {
                return 0;
            }
            int energy = 0;
            foreach (Colony j in planet.colonies)
            {
                energy += j.energyUsed;
            }
            // Forge costs apply only when the original owner's race is Robotic. Each active forge
            // mode adds its own cost, so having both growth and science active adds both costs.
            if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
            {
                if (planet.forgeGrowthActive)
                {
                    energy += Level.races[planet.originalOwner].forgeEnergyCostGrowth;
                }
                if (planet.forgeMoneyActive)
                {
                    energy += Level.races[planet.originalOwner].forgeEnergyCostMoney;
                }
                if (planet.forgeScienceActive)
                {
                    energy += Level.races[planet.originalOwner].forgeEnergyCostScience;
                }
                if (planet.forgeSecurityScanActive)
                {
                    energy += Level.races[planet.originalOwner].forgeEnergyCostSecurityScan;
                }
                if (planet.forgeSpyScanActive)
                {
                    energy += Level.races[planet.originalOwner].forgeEnergyCostSpyScan;
                }
            }
            return energy;
        }
    }
}
