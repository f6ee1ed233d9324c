/*
 * Sets up a race's starting homeworld, records surface decorations and drives the planet's scout
 * drones. MakeHomeworld builds everything in one pass from a seeded random: a terraform patch,
 * then city, resource and deposit squares chosen from rings around a home hex, then the colony,
 * revealed squares and roads. The AddX methods append lines to modString and redraw the planet
 * screen when it shows this planet. IncrementScoutMissions moves each scout through AdvanceScout,
 * which calls CompleteScoutMission when a trip ends and AutoScout to queue more targets.
 * CompleteScoutMission marks a square explored and applies what lies there; UpdateDeposits then
 * recomputes per-race deposit access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
    public partial class Planet
    {
        /// <summary>
        /// Turns this planet into the starting planet of the given race and marks its star as a
        /// homeworld. Every square choice comes from a local Random seeded from the planet seed, so
        /// the same seed gives the same layout. Each deposit group is drawn from one shared
        /// candidate list and removed as it is drawn, so no two groups share a square. empireAge is
        /// not read here.
        /// </summary>
        public void MakeHomeworld(Race race, Level.EmpireAge empireAge)
        {
            parentStar.homeworld = true;
            owner = race.number;
            originalOwner = race.number;

            // Only square picks use this generator. Deposit constructors and the ore neighbour
            // picks below use the instance field rand, so those calls never shift this sequence.
            Random random = new Random(seed + 335);

            // The home hex is the square under this fixed world position; every ring below is
            // measured from it.
            int home = GetSquare(new Vector3((300f * 16384), 0, (150f * 16384)));
            // Terraforms the home area to the race's first colony environment at scale 5.5. The
            // list must have at least one entry.
            AddTerraform("terraform.png", home, race.environmentsCanPlaceColonyIn[0], 5.5f);
            // The hex map is regenerated with the terraform, so the city and its roads stand on it.
            PlanetGenerator.SetPlanet(this, null, null);

            // Hex lists of growing radius around home, used to carve rings. range6Squares is kept
            // on the planet and is revealed to the owner at the end.
            List<int> col = Shared.RecursiveHexList(home, numGridsx, numGridsy, 1, true);
            List<int> range2 = Shared.RecursiveHexList(home, numGridsx, numGridsy, 2, true);
            List<int> range3 = Shared.RecursiveHexList(home, numGridsx, numGridsy, 3, true);
            List<int> range4 = Shared.RecursiveHexList(home, numGridsx, numGridsy, 4, true);
            List<int> range5 = Shared.RecursiveHexList(home, numGridsx, numGridsy, 5, true);
            range6Squares = Shared.RecursiveHexList(home, numGridsx, numGridsy, 6, true);

            // City ring: squares within two steps of home but not within one. The crashed ship is
            // placed on one of these.
            List<int> cityspread = new List<int>();
            for (int i = 0; i < range2.Count; i++)
            {
                cityspread.Add(range2[i]);
            }
            for (int i = 0; i < col.Count; i++)
            {
                cityspread.Remove(col[i]);
            }

            // Candidate squares for farm, ore and other deposits, taken from the radius-5 list
            // with the inner area removed. Aquatic races lose everything within three steps, the
            // others only what lies within two, so aquatic deposits start farther out.
            List<int> resources = new List<int>();

            if (race.archetype == Race.Archetype.Aquatic)
            {
                for (int i = 0; i < range4.Count; i++)
                {
                    resources.Add(range5[i]);
                }
                for (int i = 0; i < range3.Count; i++)
                {
                    resources.Remove(range3[i]);
                }
            }
            else
            {
                for (int i = 0; i < range4.Count; i++)
                {
                    resources.Add(range5[i]);
                }
                for (int i = 0; i < range2.Count; i++)
                {
                    resources.Remove(range2[i]);
                }
            }

            // Maps the race's crashed ship type to a building. A type matching none of the four
            // checks leaves it null, and no ship is placed.
            Building damagedShip = null;

            if (race.crashedShipType == Race.CrashedShipType.Science)
            {
                damagedShip = Building.Fetch("Damaged Science Vessel");
            }
            if (race.crashedShipType == Race.CrashedShipType.Industry)
            {
                damagedShip = Building.Fetch("Damaged Mining Barge");
            }
            if (race.crashedShipType == Race.CrashedShipType.Colony)
            {
                damagedShip = Building.Fetch("Damaged Colony Ship");
            }
            if (race.crashedShipType == Race.CrashedShipType.Warship)
            {
                damagedShip = Building.Fetch("Damaged Combat Cruiser");
            }

            // The ship sits on a random city-ring square. Everything within two steps of it is
            // removed from the candidates, so deposits are not placed right beside it.
            if (damagedShip != null)
            {
                // Random.Next's upper bound is exclusive, so this draws an index from 0 to Count -
                // 2.
                int damagedSquare = cityspread[random.Next(0, cityspread.Count - 1)];
                List<int> damagedSquareRing = Shared.RecursiveHexList(damagedSquare, numGridsx, numGridsy, 2, true);
                for (int i = 0; i < damagedSquareRing.Count; i++)
                {
                    resources.Remove(damagedSquareRing[i]);
                }
                AddInfrastructure(new Infrastructure(damagedShip, damagedSquare, race.number, numGridsx, numGridsy), damagedSquare, race.number, true);
            }

            // The farm centre is drawn first. Its radius-2 area is then cleared from the
            // candidates, so the ore centre drawn next lies more than two steps from it.
            farmsquare = resources[random.Next(0, resources.Count - 1)];

            List<int> farmspread = Shared.RecursiveHexList(farmsquare, numGridsx, numGridsy, 2, true);
            for (int i = 0; i < farmspread.Count; i++)
            {
                resources.Remove(farmspread[i]);
            }
            // Like the farm square, the ore square's radius-2 area is removed before the coal,
            // uranium, ruin and ship deposits are drawn.
            oresquare = resources[random.Next(0, resources.Count - 1)];

            List<int> orespread = Shared.RecursiveHexList(oresquare, numGridsx, numGridsy, 2, true);
            for (int i = 0; i < orespread.Count; i++)
            {
                resources.Remove(orespread[i]);
            }

            List<int> coalspread = new List<int>();

            // Robotic races that eat coal get one extra coal deposit. For example, a starting coal
            // of 2 becomes 3.
            int coalPlanetAmount = race.homePlanetStartingCoal;
            if (race.archetype == Race.Archetype.Robotic && race.eatscoal)
            {
                coalPlanetAmount++;
            }
            // Each pick is removed right away, so two coal deposits can never share a square. This
            // and the loops below need enough candidates left, or Next throws on an empty range.
            for (int i = 0; i < coalPlanetAmount; i++)
            {
                coalspread.Add(resources[random.Next(0, resources.Count - 1)]);
                resources.Remove(coalspread[coalspread.Count - 1]);
            }

            for (int i = 0; i < coalspread.Count; i++)
            {
                deposits.Add(new Deposit(Deposit.DepositType.Coal, coalspread[i], rand, this));
            }

            // coalsquare is the first coal pick, so at least one coal must be drawn or this index
            // throws.
            coalsquare = coalspread[0];

            // Uranium and ruins follow the same pattern as coal: draw from the candidates, remove
            // each pick, then add one deposit per square.
            List<int> uraniumspread = new List<int>();

            int startingUranium = race.homePlanetStartingUranium;
            for (int i = 0; i < startingUranium; i++)
            {
                uraniumspread.Add(resources[random.Next(0, resources.Count - 1)]);
                resources.Remove(uraniumspread[uraniumspread.Count - 1]);
            }

            for (int i = 0; i < uraniumspread.Count; i++)
            {
                deposits.Add(new Deposit(Deposit.DepositType.Uranium, uraniumspread[i], rand, this));
            }

            List<int> ruinspread = new List<int>();

            int startingRuins = race.homePlanetStartingRuins;
            for (int i = 0; i < startingRuins; i++)
            {
                ruinspread.Add(resources[random.Next(0, resources.Count - 1)]);
                resources.Remove(ruinspread[ruinspread.Count - 1]);
            }

            for (int i = 0; i < ruinspread.Count; i++)
            {
                deposits.Add(new Deposit(Deposit.DepositType.AncientRuins, ruinspread[i], rand, this));
            }

            List<int> shipspread = new List<int>();

            int startingShips = race.homePlanetStartingCrashedShips;
            // A race with the cruiser flag gets one extra crashed ship deposit, but only if it
            // already starts with at least one.
            if (race.homePlanetShipCruiser && startingShips > 0)
            {
                startingShips++;
            }
            for (int i = 0; i < startingShips; i++)
            {
                shipspread.Add(resources[random.Next(0, resources.Count - 1)]);
                resources.Remove(shipspread[shipspread.Count - 1]);
            }

            for (int i = 0; i < shipspread.Count; i++)
            {
                deposits.Add(new Deposit(Deposit.DepositType.CrashedShip, shipspread[i], rand, this));
            }

            // Humanoids get four Food deposits on distinct neighbours of the farm square. They
            // also get Ore on the ore square plus four distinct neighbours. The reptilian and
            // aquatic blocks below repeat this shape with other deposit types.
            if (race.archetype == Race.Archetype.Humanoid)
            {
                List<int> foodSquares = Shared.RecursiveHexList(farmsquare, numGridsx, numGridsy, 1, true);
                foodSquares.Remove(farmsquare);
                int farm1 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm1);
                int farm2 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm2);
                int farm3 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm3);
                int farm4 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm4);

                deposits.Add(new Deposit(Deposit.DepositType.Food, farm1, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Food, farm2, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Food, farm3, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Food, farm4, rand, this));

                List<int> oreSquares = Shared.RecursiveHexList(oresquare, numGridsx, numGridsy, 1, true);
                deposits.Add(new Deposit(Deposit.DepositType.Ore, oresquare, rand, this));
                oreSquares.Remove(oresquare);
                // The ore neighbours are drawn with the rand field, not the seeded local random.
                for (int i = 0; i < 4; i++)
                {
                    int r = oreSquares[rand.Next(0, oreSquares.Count - 1)];
                    deposits.Add(new Deposit(Deposit.DepositType.Ore, r, rand, this));
                    oreSquares.Remove(r);
                }
            }
            if (race.archetype == Race.Archetype.Reptilian)
            {
                List<int> foodSquares = Shared.RecursiveHexList(farmsquare, numGridsx, numGridsy, 1, true);
                foodSquares.Remove(farmsquare);

                int farm1 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm1);
                int farm2 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm2);
                int farm3 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm3);
                int farm4 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm4);

                deposits.Add(new Deposit(Deposit.DepositType.Cactus, farm1, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Cactus, farm2, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Cactus, farm3, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Cactus, farm4, rand, this));

                List<int> oreSquares = Shared.RecursiveHexList(oresquare, numGridsx, numGridsy, 1, true);
                deposits.Add(new Deposit(Deposit.DepositType.Ore, oresquare, rand, this));
                oreSquares.Remove(oresquare);
                for (int i = 0; i < 4; i++)
                {
                    int r = oreSquares[rand.Next(0, oreSquares.Count - 1)];
                    deposits.Add(new Deposit(Deposit.DepositType.Ore, r, rand, this));
                    oreSquares.Remove(r);
                }
            }
            // Robotic races get only the ore cluster and no food deposits around the farm square.
            if (race.archetype == Race.Archetype.Robotic)
            {
                List<int> oreSquares = Shared.RecursiveHexList(oresquare, numGridsx, numGridsy, 1, true);
                deposits.Add(new Deposit(Deposit.DepositType.Ore, oresquare, rand, this));
                oreSquares.Remove(oresquare);
                for (int i = 0; i < 4; i++)
                {
                    int r = oreSquares[rand.Next(0, oreSquares.Count - 1)];
                    deposits.Add(new Deposit(Deposit.DepositType.Ore, r, rand, this));
                    oreSquares.Remove(r);
                }
            }
            // Aquatic races get Fish in place of Food and CoralMetal in place of Ore, on the same
            // five-square cluster layout.
            if (race.archetype == Race.Archetype.Aquatic)
            {
                List<int> foodSquares = Shared.RecursiveHexList(farmsquare, numGridsx, numGridsy, 1, true);
                foodSquares.Remove(farmsquare);

                int farm1 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm1);
                int farm2 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm2);
                int farm3 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm3);
                int farm4 = foodSquares[random.Next(0, foodSquares.Count - 1)];
                foodSquares.Remove(farm4);

                deposits.Add(new Deposit(Deposit.DepositType.Fish, farm1, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Fish, farm2, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Fish, farm3, rand, this));
                deposits.Add(new Deposit(Deposit.DepositType.Fish, farm4, rand, this));

                List<int> oreSquares = Shared.RecursiveHexList(oresquare, numGridsx, numGridsy, 1, true);
                deposits.Add(new Deposit(Deposit.DepositType.CoralMetal, oresquare, rand, this));
                oreSquares.Remove(oresquare);
                for (int i = 0; i < 4; i++)
                {
                    int r = oreSquares[rand.Next(0, oreSquares.Count - 1)];
                    deposits.Add(new Deposit(Deposit.DepositType.CoralMetal, r, rand, this));
                    oreSquares.Remove(r);
                }
            }

            // The colony is founded only after every deposit and the crashed ship exist, so the
            // reveals below find them.
            ColonisePlanet(home, race.number);
            for (int i = 0; i < range6Squares.Count; i++)
            {
                // Initialize home planet's scout range boundary.
                CompleteScoutMission(range6Squares[i], null, owner);
            }

            // Reveals each building's territory to the owner as well. This includes the crashed
            // ship placed above.
            for (int i = 0; i < infrastructure.Count; i++)
            {
                for (int j = 0; j < infrastructure[i].territory.Count; j++)
                {
                    CompleteScoutMission(infrastructure[i].territory[j], null, owner);
                }
            }
            // Runs the road builder with 0 and the index of each building, in order.
            for (int i = 0; i < infrastructure.Count; i++)
            {
                AutoRoad(0, i, Road.RoadType.Road);
            }

            // Stats and the map are refreshed once, after all placement, not after each step.
            UpdateStats();
            UpdateMap(false);
        }

        /// <summary>
        /// Records a colony image at image coordinates as a line in modString. If the planet screen
        /// is active and showing this planet, it redraws at once.
        /// </summary>
        private void AddColony(string image, int imgx, int imgy)
        {
            modString += "\r\ncolony," + image + "," + imgx + "," + imgy;

            if (PlanetScreen.instance.IsActive)
            {
                if (PlanetScreen.instance.planet == this)
                {
                    PlanetScreen.instance.RefreshGraphics();
                }
            }
        }

        /// <summary>
        /// World position to image pixels: X and Z are taken modulo 300f * 32768, scaled to
        /// 0..2048, and Y is doubled. For example, X = 300f * 16384 gives 0.5 of the period, so
        /// imgx = 1024. Z = 150f * 16384 gives 0.25, so imgy = 512, which is sent as 1024.
        /// </summary>
        public void AddMountain(string image, Vector3 pos)
        {
            int imgx = (int)((pos.X % (300f * 32768) / (300f * 32768) * (2048)));
            int imgy = (int)((pos.Z % (300f * 32768) / (300f * 32768) * (2048)));
            AddMountain(image, imgx, imgy * 2);
        }

        /// <summary>
        /// Mountain lines are only appended. Unlike colonies, craters and terraforms, they do not
        /// trigger a redraw.
        /// </summary>
        private void AddMountain(string image, int imgx, int imgy)
        {
            modString += "\r\nmountain," + image + "," + imgx + "," + imgy;
        }

        /// <summary>
        /// Uses the same world-to-image conversion as AddMountain, then appends and redraws through
        /// the private overload.
        /// </summary>
        public void AddColony(string image, Vector3 pos)
        {
            int imgx = (int)((pos.X % (300f * 32768) / (300f * 32768) * (2048)));
            int imgy = (int)((pos.Z % (300f * 32768) / (300f * 32768) * (2048)));
            AddColony(image, imgx, imgy * 2);
        }

        /// <summary>
        /// Converts the position the same way as the other helpers; FindDeposit uses this for
        /// geothermal vents on land.
        /// </summary>
        public void AddCrater(string image, Vector3 pos)
        {
            int imgx = (int)((pos.X % (300f * 32768) / (300f * 32768) * (2048)));
            int imgy = (int)((pos.Z % (300f * 32768) / (300f * 32768) * (2048)));
            AddCrater(image, imgx, imgy * 2);
        }

        /// <summary>
        /// Appends a crater line and redraws the planet screen if it shows this planet. The
        /// one-item lists built first are not used further here.
        /// </summary>
        private void AddCrater(string image, int imgx, int imgy)
        {
            List<string> image_ = new List<string>();
            image_.Add(image);
            List<int> imgx_ = new List<int>();
            imgx_.Add(imgx);
            List<int> imgy_ = new List<int>();
            imgy_.Add(imgy);
            modString += "\r\ncrater," + image + "," + imgx + "," + imgy;

            if (PlanetScreen.instance.IsActive)
            {
                if (PlanetScreen.instance.planet == this)
                {
                    PlanetScreen.instance.RefreshGraphics();
                }
            }
        }

        /// <summary>
        /// Turns the world position into a map square with GetSquare. Only the square is recorded,
        /// not image coordinates.
        /// </summary>
        public void AddTerraform(string image, Vector3 pos, EnvironmentType type, float scale)
        {
            int imgx = (int)((pos.X % (300f * 32768) / (300f * 32768) * (2048)));
            int imgy = (int)((pos.Z % (300f * 32768) / (300f * 32768) * (2048)));
            int sq = GetSquare(pos);
            AddTerraform(image, sq, type, scale);
        }

        /// <summary>
        /// The environment type is written into the line key, and the entry holds the square and
        /// scale rather than pixel coordinates.
        /// </summary>
        private void AddTerraform(string image, int sq, EnvironmentType type, float scale)
        {
            modString += "\r\nterraform-" + type + "," + image + "," + sq + "," + scale;

            if (PlanetScreen.instance.IsActive)
            {
                if (PlanetScreen.instance.planet == this)
                {
                    PlanetScreen.instance.RefreshGraphics();
                }
            }
        }

        /// <summary>
        /// Unowned planets (owner below zero) do nothing. The step count per scout is 3, or 2 for
        /// slow scouts, and it doubles with the double-speed flag: 3, 2, 6 or 4.
        /// </summary>
        public void IncrementScoutMissions()
        {
            if (owner < 0)
            {
                return;
            }

            int max = 3;
            if (Level.races[owner].slowScouts)
            {
                max = 2;
            }
            if (Level.races[owner].enableDoubleScoutSpeed)
            {
                max *= 2;
            }

            // Each scout is advanced max times at the race's travel speed, so the step count
            // multiplies the distance covered per call.
            foreach (PlanetScout scout in scoutDrones)
            {
                for (int i = 0; i < max; i++)
                {
                    AdvanceScout(scout, Level.races[owner].scoutTravelSpeed);
                }
            }
        }

        /// <summary>
        /// Moves one scout along its first queued mission and finishes the mission when the
        /// remaining distance reaches zero. A scout with no missions gets a new target from
        /// AutoScout instead. The six surveyMission lists are parallel: index 0 of each describes
        /// the same current mission.
        /// </summary>
        private void AdvanceScout(PlanetScout scout, float speed)
        {
            // Locks on the scout so the mission lists and location change as one unit.
            lock (scout)
            {
                if (owner < 0)
                {
                    return;
                }

                if (scout.surveyMissions.Count > 0)
                {
                    bool complete = false;
                    // A distance already at or below zero counts as arrived, even before this
                    // step's reduction.
                    if (scout.surveyMissionDistance[0] <= 0)
                    {
                        complete = true;
                    }
                    // The remaining distance drops by speed / distanceFactor per step. Finishing
                    // sets it to 0 and runs CompleteScoutMission for the target position.
                    scout.surveyMissionDistance[0] -= speed / distanceFactor;

                    if (scout.surveyMissionDistance[0] <= 0)
                    {
                        complete = true;
                        scout.surveyMissionDistance[0] = 0;

                        if (complete)
                        {
                            CompleteScoutMission(scout.surveyMissions[0], scout, scout.owner);

                            int max = 3;
                            if (Level.races[owner].slowScouts)
                            {
                                max = 2;
                            }
                            if (Level.races[owner].enableDoubleScoutSpeed)
                            {
                                max *= 2;
                            }

                            // Each queued manual mission counts as 10 toward remaining: 1 for
                            // itself plus 9. A scout with manual work therefore rarely gets
                            // automatic targets added.
                            int remaining = scout.surveyMissions.Count;

                            foreach (bool manual in scout.surveyMissionManual)
                            {
                                if (manual)
                                {
                                    remaining += 9;
                                }
                            }

                            // With auto scouting on, AutoScout is called while remaining <= max,
                            // and max drops by one each time. For example, with remaining 1 and
                            // max 3 it runs three times, at max 3, 2 and 1.
                            if (autoScout)
                            {
                                remaining = scout.surveyMissions.Count;

                                foreach (bool manual in scout.surveyMissionManual)
                                {
                                    if (manual)
                                    {
                                        remaining += 9;
                                    }
                                }

                                while (remaining <= max)
                                {
                                    AutoScout(scout);
                                    max--;
                                }
                            }
                            // The finished mission is removed from all six parallel lists only
                            // after any automatic targets were appended. Index 0 therefore still
                            // refers to it until here.
                            scout.surveyMissions.RemoveAt(0);
                            scout.surveyMissionDistance.RemoveAt(0);
                            scout.surveyMissionSquare.RemoveAt(0);
                            scout.surveyMissionManual.RemoveAt(0);
                            scout.surveyMissionStartLocation.RemoveAt(0);
                            scout.surveyMissionStartLocationSquare.RemoveAt(0);
                        }
                    }
                    if (scout.surveyMissions.Count > 0)
                    {
                        // The location is interpolated: current is the fraction of the trip still
                        // left. With current 0.25, the scout is placed 75% of the way from the
                        // start location to the target.
                        float total = Vector3.Distance(scout.surveyMissionStartLocation[0], scout.surveyMissions[0]);
                        float current = scout.surveyMissionDistance[0] / total;

                        scout.currentLocation = scout.surveyMissions[0] * (1 - current) + scout.surveyMissionStartLocation[0] * current;
                    }
                }
                else
                {
                    // An idle scout gets a new target on this step but does not move yet.
                    AutoScout(scout);
                }
            }
        }

        /// <summary>
        /// Picks the next unexplored hex for a scout. The cost is the distance from the hex to a
        /// colony plus its distance from the scout's last queued target, or from that colony when
        /// nothing is queued. Copies shifted by plus or minus 300f * 32768 along X cover
        /// wrap-around, and the lowest cost wins.
        /// </summary>
        private void AutoScout(PlanetScout scout)
        {
            float dist = float.MaxValue;
            float dist2 = float.MaxValue;
            float dist3 = float.MaxValue;
            float dist4 = float.MaxValue;
            float dist5 = float.MaxValue;
            float dist6 = float.MaxValue;
            float dist7 = float.MaxValue;
            float dist8 = float.MaxValue;
            float shortestDistance = float.MaxValue;
            int bestMatch = -1;

            // Hexes already explored by the scout's race are skipped. Hexes with a scout already
            // sent are costed but never chosen.
            for (int i = 0; i < this.map.Length; i++)
            {
                if (!map[i].isExplored[scout.owner])
                {
                    bool notScout = !map[i].isScoutSent[scout.owner];
                    for (int j = 0; j < colonies.Count; j++)
                    {
                        Vector3 loc = colonies[j].loc;

                        // When missions are queued, the path continues from the last queued
                        // target, not from the scout's current position.
                        if (scout.surveyMissions.Count > 0)
                        {
                            loc = scout.surveyMissions[scout.surveyMissions.Count - 1];
                        }

                        // For example, a hex 10 units from the colony and 4 from the last target
                        // costs 14. If shifting one point by the wrap distance gives 8 and 4, the
                        // cost becomes 12.
                        dist = Vector3.Distance(mapHex[i].center, colonies[j].loc) + Vector3.Distance(mapHex[i].center, loc);
                        dist2 = Vector3.Distance(mapHex[i].center, colonies[j].loc) + Vector3.Distance(mapHex[i].center, loc - new Vector3(300f * 32768, 0, 0));
                        dist3 = Vector3.Distance(mapHex[i].center, colonies[j].loc - new Vector3(300f * 32768, 0, 0)) + Vector3.Distance(mapHex[i].center, loc);
                        dist4 = Vector3.Distance(mapHex[i].center, colonies[j].loc - new Vector3(300f * 32768, 0, 0)) + Vector3.Distance(mapHex[i].center, loc - new Vector3(300f * 32768, 0, 0));
                        dist5 = Vector3.Distance(mapHex[i].center, colonies[j].loc) + Vector3.Distance(mapHex[i].center, loc + new Vector3(300f * 32768, 0, 0));
                        dist6 = Vector3.Distance(mapHex[i].center, colonies[j].loc + new Vector3(300f * 32768, 0, 0)) + Vector3.Distance(mapHex[i].center, loc);
                        dist7 = Vector3.Distance(mapHex[i].center, colonies[j].loc + new Vector3(300f * 32768, 0, 0)) + Vector3.Distance(mapHex[i].center, loc + new Vector3(300f * 32768, 0, 0));

                        if (notScout)
                        {
                            if (shortestDistance > dist)
                            {
                                bestMatch = i;
                                shortestDistance = dist;
                            }
                            if (shortestDistance > dist2)
                            {
                                bestMatch = i;
                                shortestDistance = dist2;
                            }
                            if (shortestDistance > dist3)
                            {
                                bestMatch = i;
                                shortestDistance = dist3;
                            }
                            if (shortestDistance > dist4)
                            {
                                bestMatch = i;
                                shortestDistance = dist4;
                            }
                            if (shortestDistance > dist5)
                            {
                                bestMatch = i;
                                shortestDistance = dist5;
                            }
                            if (shortestDistance > dist6)
                            {
                                bestMatch = i;
                                shortestDistance = dist6;
                            }
                            if (shortestDistance > dist7)
                            {
                                bestMatch = i;
                                shortestDistance = dist7;
                            }
                            if (shortestDistance > dist8)
                            {
                                bestMatch = i;
                                shortestDistance = dist8;
                            }
                        }
                    }
                }
            }

            // If no candidate exists, including when the planet has no colonies, auto scouting is
            // switched off for the whole planet.
            if (bestMatch == -1)
            {
                autoScout = false;
            }
            else
            {
                // If the scout shifted by one wrap period is closer to the target, its location is
                // moved by that period first, so travel goes across the seam.
                float planetArrival = Vector3.Distance(mapHex[bestMatch].center, scout.currentLocation + new Vector3(300f * 32768, 0, 0));
                float negative = Vector3.Distance(mapHex[bestMatch].center, scout.currentLocation);

                if (planetArrival < negative)
                {
                    scout.currentLocation = scout.currentLocation + new Vector3(300f * 32768, 0, 0);
                }

                SendScoutMission(mapHex[bestMatch].center, scout, false);
            }
        }

        /// <summary>
        /// Turns a world position into a square; positions that GetSquare maps to -1 are ignored.
        /// </summary>
        public void CompleteScoutMission(Vector3 pos, PlanetScout scout, int raceID)
        {
            int i = GetSquare(pos);

            if (i > -1)
            {
                CompleteScoutMission(i, scout, raceID);
            }
        }

        /// <summary>
        /// Marks a square explored for raceID and applies what lies there: manual-area follow-ups,
        /// colony discovery, deposit discovery and anomaly rewards. The updated flag is set even
        /// when the square is out of range.
        /// </summary>
        public void CompleteScoutMission(int square, PlanetScout scout, int raceID)
        {
            updated = true;

            if (square < 0)
            {
                return; // Safety check
            }
            if (square >= map.Length)
            {
                return;
            }

            // The scout-sent flag is cleared along with setting explored, so AutoScout never
            // chooses this hex again for this race.
            map[square].isScoutSent[raceID] = false;
            map[square].isExplored[raceID] = true;

            // With a scout, this reads its mission at index 0. AdvanceScout calls here before
            // removing that entry, so index 0 is the mission being finished.
            if (scout != null)
            {
                if (scout.surveyMissionManual[0])
                {
                    // Scout the area around a manual destination.
                    List<int> sounds = Shared.RecursiveHexList(scout.surveyMissionSquare[0], numGridsx, numGridsy, Level.races[scout.owner].scoutArea, true);
                    sounds.Remove(scout.surveyMissionSquare[0]);
                    ClampMap(sounds);

                    // Greedy ordering: each step picks the remaining hex with the smallest
                    // distance from the last picked hex plus distance from the manual destination.
                    // Wrap-shifted copies are also tried, and the <= means ties go to the later
                    // list entry.
                    int current = scout.surveyMissionSquare[0];
                    List<int> missions = new List<int>();
                    while (sounds.Count > 0)
                    {
                        float distance = float.MaxValue;
                        int value = -1;
                        for (int i = 0; i < sounds.Count; i++)
                        {
                            float thisDistance = Vector3.Distance(mapHex[sounds[i]].center, mapHex[current].center) + Vector3.Distance(mapHex[scout.surveyMissionSquare[0]].center, mapHex[sounds[i]].center);
                            float altDistance = Vector3.Distance(mapHex[sounds[i]].center + new Vector3(300f * 32768, 0, 0), mapHex[current].center) + Vector3.Distance(mapHex[scout.surveyMissionSquare[0]].center, mapHex[sounds[i]].center + new Vector3(300f * 32768, 0, 0));
                            float altDistance2 = Vector3.Distance(mapHex[sounds[i]].center - new Vector3(300f * 32768, 0, 0), mapHex[current].center) + Vector3.Distance(mapHex[scout.surveyMissionSquare[0]].center, mapHex[sounds[i]].center - new Vector3(300f * 32768, 0, 0));

                            if (thisDistance <= distance)
                            {
                                distance = thisDistance;
                                value = i;
                            }

                            if (altDistance <= distance)
                            {
                                distance = altDistance;
                                value = i;
                            }

                            if (altDistance2 <= distance)
                            {
                                distance = altDistance2;
                                value = i;
                            }
                        }

                        // value is always set on this pass, because every distance is below
                        // float.MaxValue. The picked hex then becomes the next starting point.
                        current = sounds[value];
                        missions.Add(current);
                        sounds.Remove(current);
                    }

                    // Insert sorted missions.
                    for (int i = missions.Count - 1; i >= 0; i--)
                    {
                        scout.SendScoutMission(this, mapHex[missions[i]].center, missions[i], false, true);
                    }
                }
            }

            // Any colony standing on this square is marked found.
            for (int i = 0; i < colonies.Count; i++)
            {
                if (square == colonies[i].sq)
                {
                    colonies[i].Find();
                }
            }

            // Deposits are revealed only if they are still hidden or not yet known to this race;
            // FindDeposit then decides whether the race's skill shows them.
            for (int i = 0; i < deposits.Count; i++)
            {
                int s = deposits[i].sq;
                if (s == square)
                {
                    if (deposits[i].hidden[raceID] || !deposits[i].known[raceID])
                    {
                        FindDeposit(i, raceID);
                    }
                }
            }
            for (int i = 0; i < anomalies.Count; i++)
            {
                if (anomalies[i].sq == square)
                {
                    // Only anomalies that pass CanBeFound for this race are used. Each is marked
                    // used, and %planet% in its text is replaced with the planet name.
                    bool canBeFound = anomalies[i].CanBeFound(this, raceID);

                    if (canBeFound)
                    {
                        anomalies[i].used = true;
                        anomalies[i].description = anomalies[i].description.Replace("%planet%", name);

                        // Colonists and Metal add to this planet's stores and Money goes to the
                        // race. These three then still reach the final else below, because the
                        // else-if chain starts at the Research check, so they also get a
                        // found-anomaly notice.
                        if (anomalies[i].type == Anomaly.AnomalyType.Colonists)
                        {
                            populationStored += anomalies[i].amount;
                        }
                        if (anomalies[i].type == Anomaly.AnomalyType.Metal)
                        {
                            metalStored += anomalies[i].amount;
                        }
                        if (anomalies[i].type == Anomaly.AnomalyType.Money)
                        {
                            Level.races[raceID].spaceMoney += anomalies[i].amount;
                        }
                        // A research anomaly adds points only while the race has a current
                        // project. With none, nothing is given and no notice is shown.
                        if (anomalies[i].type == Anomaly.AnomalyType.Research)
                        {
                            if (Level.races[raceID].currentResearchProject != null)
                            {
                                if (raceID == Level.myRace)
                                {
                                    if (MainUI.taskBar != null)
                                    {
                                        MainUI.taskBar.AddFoundAnomaly(this, anomalies[i], false, Level.races[raceID].currentResearchProject);
                                    }
                                }
                                Level.races[raceID].currentResearchProject.researchPoints += anomalies[i].amount;
                            }
                        }
                        else if (anomalies[i].type == Anomaly.AnomalyType.SplinterColony)
                        {
                            // A splinter colony is founded here and played forward under a
                            // temporary AI governor that may not build cities.
                            ColonisePlanet(anomalies[i].sq, raceID);

                            PutAIInControl(PlanetAI.PlanetAIDifficulty.Normal, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
                            aiGovernor.banCities = true;

                            int oldMoney = Level.races[raceID].spaceMoney;
                            metalStored = 10000;
                            // Runs 100 turns with metal pinned at 10000 and money at 1000 before
                            // each step's end. The race's real money is restored afterwards, but
                            // metalStored is left at 10000.
                            for (int j = 0; j < 100; j++)
                            {
                                TakeTurn();
                                metalStored = 10000;
                                Level.races[raceID].spaceMoney = 1000;
                            }
                            // Removing the governor returns control after the forced turns.
                            aiGovernor = null;

                            Level.races[raceID].spaceMoney = oldMoney;
                            // The notice says whether the forced turns left any colonies: true
                            // when colonies.Count is 0.
                            if (colonies.Count == 0)
                            {
                                if (raceID == Level.myRace)
                                {
                                    if (MainUI.taskBar != null)
                                    {
                                        MainUI.taskBar.AddSplinterColony(this, true, false);
                                    }
                                }
                            }
                            else
                            {
                                if (raceID == Level.myRace)
                                {
                                    if (MainUI.taskBar != null)
                                    {
                                        MainUI.taskBar.AddSplinterColony(this, false, false);
                                    }
                                }
                            }

                            // Every road square and every building territory square, each with its
                            // neighbours, is marked explored for the race by calling this method
                            // again with no scout.
                            for (int j = 0; j < roads.Count; j++)
                            {
                                List<int> squares = Shared.RecursiveHexList(roads[j].sq, numGridsx, numGridsy, 1, true);
                                for (int k = 0; k < squares.Count; k++)
                                {
                                    CompleteScoutMission(squares[k], null, raceID);
                                }
                            }
                            for (int m = 0; m < infrastructure.Count; m++)
                            {
                                for (int j = 0; j < infrastructure[m].territory.Count; j++)
                                {
                                    List<int> squares = Shared.RecursiveHexList(infrastructure[m].territory[j], numGridsx, numGridsy, 1, true);
                                    for (int k = 0; k < squares.Count; k++)
                                    {
                                        CompleteScoutMission(squares[k], null, raceID);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached by every found anomaly that is not Research or
                            // SplinterColony, including Colonists, Metal and Money; only the local
                            // player's race gets the notice.
                            if (raceID == Level.myRace)
                            {
                                if (MainUI.taskBar != null)
                                {
                                    MainUI.taskBar.AddFoundAnomaly(this, anomalies[i], false, null);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reveals deposit i for a race. If the race's skill shows it, it becomes not hidden and
        /// known. Otherwise it becomes not hidden but stays unknown. Destroyed deposits keep their
        /// flags either way.
        /// </summary>
        public void FindDeposit(int i, int raceID)
        {
            if (IsDepositVisibleBySkill(i, raceID))
            {
                if (!deposits[i].destroyed)
                {
                    deposits[i].hidden[raceID] = false;
                    deposits[i].known[raceID] = true;
                }
            }
            else
            {
                if (!deposits[i].destroyed)
                {
                    deposits[i].hidden[raceID] = false;
                    deposits[i].known[raceID] = false;
                }
            }
            // Only special deposits that end up visible and known trigger effects: a rare-deposit
            // notice for the local player (except geothermal vents), and a crater image for vents
            // not on an ocean hex.
            if (deposits[i].special && !deposits[i].hidden[raceID] && deposits[i].known[raceID])
            {
                if (raceID == Level.myRace && deposits[i].type != Deposit.DepositType.GeothermalVent)
                {
                    if (MainUI.taskBar != null)
                    {
                        MainUI.taskBar.AddFoundRareDeposit(this, deposits[i], false);
                    }
                }
                if (map[deposits[i].sq].environment != EnvironmentType.Ocean && deposits[i].type == Deposit.DepositType.GeothermalVent)
                {
                    AddCrater("GeothermalVent.png", mapHex[deposits[i].sq].center);
                }
            }
        }

        /// <summary>
        /// Recomputes, for every race, which deposits it can reach, then which deposits lie on
        /// building territory. Later passes override earlier ones, so destroyed deposits end
        /// inaccessible.
        /// </summary>
        public void UpdateDeposits()
        {
            for (int i = 0; i < Level.races.Count; i++)
            {
                Race race = Level.races[i];
                for (int j = 0; j < this.deposits.Count; j++)
                {
                    // Access starts false each time, so an environment change that removes access
                    // takes effect here.
                    deposits[j].accessible[i] = false;
                    int sq = deposits[j].sq;
                    // Only deposits with a square above zero are checked; the rest stay
                    // inaccessible.
                    if (sq > 0)
                    {
                        MapHex hex = map[sq];
                        EnvironmentType hexEnv = hex.environment;
                        if (race.environmentsCanAccessResourcesIn.Contains(hexEnv))
                        {
                            deposits[j].accessible[i] = true;
                        }
                        // Besides the hex's own environment, a planet-wide Molten, Toxic or Barren
                        // environment grants access to every deposit when the race can work in it.
                        if (environmentType == EnvironmentType.Molten && race.environmentsCanAccessResourcesIn.Contains(EnvironmentType.Molten))
                        {
                            deposits[j].accessible[i] = true;
                        }
                        if (environmentType == EnvironmentType.Toxic && race.environmentsCanAccessResourcesIn.Contains(EnvironmentType.Toxic))
                        {
                            deposits[j].accessible[i] = true;
                        }
                        if (environmentType == EnvironmentType.Barren && race.environmentsCanAccessResourcesIn.Contains(EnvironmentType.Barren))
                        {
                            deposits[j].accessible[i] = true;
                        }
                    }
                }
            }

            // A deposit counts as used when its square lies in any building's territory, whichever
            // race owns that building.
            List<int> occupied = new List<int>();

            for (int i = 0; i < infrastructure.Count; i++)
            {
                for (int j = 0; j < infrastructure[i].territory.Count; j++)
                {
                    occupied.Add(infrastructure[i].territory[j]);
                }
            }

            for (int i = 0; i < deposits.Count; i++)
            {
                deposits[i].used = false;
                if (occupied.Contains(deposits[i].sq))
                {
                    deposits[i].used = true;
                }
            }

            // Runs last, so a destroyed deposit is inaccessible to every race whatever the
            // environment checks gave.
            for (int i = 0; i < Level.races.Count; i++)
            {
                for (int j = 0; j < deposits.Count; j++)
                {
                    if (deposits[j].destroyed)
                    {
                        deposits[j].accessible[i] = false;
                    }
                }
            }
        }
    }
}
