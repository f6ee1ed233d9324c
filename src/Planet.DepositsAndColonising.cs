/*
 * Grows clusters of resource deposits on a planet's hex grid, decides which squares may take a
 * colony, and carries out colonisation, including turning a planet into the Revenant homeworld.
 * placeDepositSplat picks a random seed square, then walks outward one neighbour at a time. Each
 * candidate is tested against the deposits, usedSquares, roads, colony territories and the
 * homeworld's range6Squares, so every deposit added changes what later calls accept. Squares are
 * row-major indices into map and mapHex, and GetSquare turns a world position into such an index.
 * ColonisePlanet(race) mainly chooses a square and hands it to ColonisePlanet(square, race), which
 * sets ownership, star claims, council state, the first city and starting stocks. All of this
 * draws from the shared rand, so call order changes the results.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Predestination
{
    public partial class Planet
    {
        /// <summary>
        /// Aims for minimumRoll to maximumRoll − 1 deposits plus deepCore more, because Random.Next
        /// excludes its upper bound; for example 2, 4 and 1 aim for 3 or 4 deposits. It can stop
        /// early, and it places nothing when no seed square passes either search. The first deposit
        /// goes on a neighbour of the seed square, not on the seed itself.
        /// </summary>
        public void placeDepositSplat(Deposit.DepositType depositType, int minimumRoll, int maximumRoll, int deepCore)
        {
            int head = 0;
            // These five types need a planet environment from the list below; any other type goes
            // straight to the search, where the per-square checks still apply.
            switch (depositType)
            {
                case Deposit.DepositType.Food:
                case Deposit.DepositType.Coal:
                case Deposit.DepositType.Cactus:
                case Deposit.DepositType.CoffeeBeans:
                case Deposit.DepositType.AncientRuins:
                    {
                        // This test reads the planet-wide environmentType, while
                        // CheckIfDepositLocationSuitable later checks each square's own
                        // environment.
                        if (this.environmentType != Planet.EnvironmentType.Terran && this.environmentType != Planet.EnvironmentType.Ice && this.environmentType != Planet.EnvironmentType.Swamp && this.environmentType != Planet.EnvironmentType.Ocean && this.environmentType != Planet.EnvironmentType.Arid && this.environmentType != Planet.EnvironmentType.Tundra && this.environmentType != Planet.EnvironmentType.Desert && this.environmentType != Planet.EnvironmentType.Gaia && this.environmentType != Planet.EnvironmentType.Revenant)
                        {
                            return;
                        }
                        break;
                    }
            }
            // First search: up to 40 random squares, rejecting any that is used, holds a deposit
            // or road, lies in a colony's territory, lies in range6Squares on a homeworld, has a
            // deposit within 3 rings, or fails the suitability test.
            int tries = 0;
            do
            {
                head = this.rand.Next(0, this.map.Length);
                tries++;
            }
            while (tries < 40 && (this.usedSquares.Contains(head) || this.CheckIfDepositHere(head) || this.Homeworld && this.range6Squares.Contains(head) || this.CheckIfColonyHere(head) || this.CheckifRoadHere(head) || this.CheckIfDepositNear(head, 3) || !this.CheckIfDepositLocationSuitable(this.mapHex[head].center, head, depositType, this.map[head].heightOfTerrainUnderCenter, this.map[head].slopeOfTerrainUnderCenter)));
            // The second search drops only the 3-ring spacing rule, so a crowded map can still
            // seed a splat right next to existing deposits.
            if (tries >= 40)
            {
                tries = 0;
                do
                {
                    head = this.rand.Next(0, this.map.Length);
                    tries++;
                }
                while (tries < 40 && (this.usedSquares.Contains(head) || this.CheckIfDepositHere(head) || this.Homeworld && this.range6Squares.Contains(head) || this.CheckIfColonyHere(head) || this.CheckifRoadHere(head) || !this.CheckIfDepositLocationSuitable(this.mapHex[head].center, head, depositType, this.map[head].heightOfTerrainUnderCenter, this.map[head].slopeOfTerrainUnderCenter)));
            }
            // tries reaching 40 means both searches failed.
            if (head > 0 && tries < 40)
            {
                int remaining = this.rand.Next(minimumRoll, maximumRoll);
                // clusterTries starts at 3 but is set to 2 at the top of every step, so the
                // preferred pass makes at most two draws.
                int clusterTries = 3;
                // deepCore is added on top of the roll, and those extra deposits are the ones
                // flagged deepcore further down.
                remaining += deepCore;
                // previousHead keeps the previous cluster head, so growth can step back after a failed
                // expansion.
                int previousHead = head;
                // failedSteps counts step-backs across the whole splat and is never reset, so the
                // 21st failure ends the splat with whatever was placed so far.
                int failedSteps = 0;
                while (remaining > 0)
                {
                    // Indices 0 to 5 are drawn from this array. In each condition below, the
                    // bounds tests come before the map and mapHex lookups, so an index below 0 or
                    // past the map's end is rejected before those arrays are read.
                    int[] neighbours = Shared.HexList(head, this.numGridsx, this.numGridsy, true);
                    int fallbackTries = 0;
                    int clusterAttempts = 0;
                    int candidate = -1;
                    clusterTries = 2;
                    // Preferred pass: the same tests plus CheckIfNearbySimilar, which needs two
                    // same-type deposits already adjacent. On the first step this passes only if
                    // earlier placements already touch the candidate, so it usually falls through
                    // to the fallback. Once the splat has two adjacent pieces, growth favours
                    // squares next to two or more of them, which keeps the cluster compact.
                    do
                    {
                        candidate = neighbours[this.rand.Next(0, 6)];
                        clusterAttempts++;
                    }
                    while ((this.usedSquares.Contains(candidate) || candidate < 0 || candidate > this.map.Length - 1 || this.Homeworld && this.range6Squares.Contains(candidate) || this.CheckIfDepositHere(candidate) || this.Homeworld && this.range6Squares.Contains(candidate) || this.CheckIfColonyHere(candidate) || this.CheckifRoadHere(candidate) || !this.CheckIfDepositLocationSuitable(this.mapHex[candidate].center, candidate, depositType, this.map[candidate].heightOfTerrainUnderCenter, this.map[candidate].slopeOfTerrainUnderCenter) || !this.CheckIfNearbySimilar(candidate, depositType)) && clusterAttempts < clusterTries);
                    // Fallback: up to 20 draws with the same tests minus the similarity rule.
                    if (clusterAttempts >= clusterTries)
                    {
                        do
                        {
                            candidate = neighbours[this.rand.Next(0, 6)];
                            fallbackTries++;
                        }
                        while ((this.usedSquares.Contains(candidate) || candidate < 0 || candidate > this.map.Length - 1 || this.Homeworld && this.range6Squares.Contains(candidate) || this.CheckIfDepositHere(candidate) || this.Homeworld && this.range6Squares.Contains(candidate) || this.CheckIfColonyHere(candidate) || this.CheckifRoadHere(candidate) || !this.CheckIfDepositLocationSuitable(this.mapHex[candidate].center, candidate, depositType, this.map[candidate].heightOfTerrainUnderCenter, this.map[candidate].slopeOfTerrainUnderCenter)) && fallbackTries < 20);
                    }
                    // fallbackTries is only advanced by the fallback, so it reaches 20 only when both
                    // passes failed. The head then moves back to the previous square.
                    if (fallbackTries >= 20)
                    {
                        // The walk resumes from the square before the current head. previousHead
                        // is not updated here, so repeated failures keep retrying from that same
                        // square.
                        head = previousHead;
                        failedSteps++;
                        if (failedSteps > 20)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // previousHead becomes the square just left, which allows one step of
                        // backtracking.
                        previousHead = head;
                        head = candidate;
                        bool isNew = true;
                        // The duplicate check guards the list. The square is still marked used and
                        // remaining still decremented, even when the deposit is not added.
                        for (int j = 0; j < this.deposits.Count; j++)
                        {
                            if (head == this.deposits[j].sq)
                            {
                                isNew = false;
                            }
                        }
                        // The candidate already passed the bounds tests in the search, so this
                        // check only repeats them as a guard before the Deposit is built.
                        if (head >= 0 && head < this.map.Length)
                        {
                            Deposit deposit = new Deposit(depositType, head, this.rand, this);
                            // Marking the square used keeps every later search off it, both in
                            // this splat and in later calls.
                            this.usedSquares.Add(head);
                            // remaining counts down, so only the final deepCore deposits of the splat
                            // get the deepcore flag.
                            if (remaining <= deepCore)
                            {
                                deposit.deepcore = true;
                            }
                            if (isNew)
                            {
                                this.deposits.Add(deposit);
                            }
                            // Only this decrement moves the loop towards its end; failed steps
                            // leave remaining unchanged and are bounded by failedSteps instead.
                            remaining--;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when any deposit lies on a square in the RecursiveHexList result for range
        /// around sq. The cost grows with deposit count times list size, because List.Contains is a
        /// linear scan.
        /// </summary>
        private bool CheckIfDepositNear(int sq, int range)
        {
            List<int> inRange = Shared.RecursiveHexList(sq, this.numGridsx, this.numGridsy, range);
            for (int i = 0; i < this.deposits.Count; i++)
            {
                if (inRange.Contains(this.deposits[i].sq))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when at least two deposits of depositType sit in the range-1 list around sq; a
        /// single match is not enough.
        /// </summary>
        private bool CheckIfNearbySimilar(int sq, Deposit.DepositType depositType)
        {
            List<int> adjacent = Shared.RecursiveHexList(sq, this.numGridsx, this.numGridsy, 1);
            int similar = 0;
            for (int i = 0; i < this.deposits.Count; i++)
            {
                if (this.deposits[i].type == depositType && adjacent.Contains(this.deposits[i].sq))
                {
                    similar++;
                }
            }
            return similar >= 2;
        }


        /// <summary>
        /// Linear scan of roads for an exact square match.
        /// </summary>
        private bool CheckifRoadHere(int sq)
        {
            for (int i = 0; i < this.roads.Count; i++)
            {
                if (this.roads[i].sq == sq)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects squares near the top and bottom edges, squares with a deposit from a different
        /// group in the range-2 hex list, and squares whose own environment does not fit the type.
        /// For example, Ore two rings from Food fails the organic test, and Ore beside Uranium
        /// fails the mineral test.
        /// </summary>
        public bool CheckIfDepositLocationSuitable(Vector3 pos, int sq, Deposit.DepositType depositType, float height, float slope)
        {
            // Dividing by the same X and Z divisors GetSquare uses turns both into map fractions.
            // Only Z is tested: Z = 491520 becomes 0.1 and is rejected. Y is divided by 1 and left
            // as is.
            pos /= new Vector3(9830400f, 1f, 4915200f);
            if (pos.Z < 0.12f || pos.Z > 0.88f)
            {
                return false;
            }
            List<int> nearby = Shared.RecursiveHexList(sq, this.numGridsx, this.numGridsy, 2);
            // Each group test compares membership, not exact type. A pair with one side inside the
            // group and the other outside blocks placement, while two different organic types,
            // such as Food and Fish, may sit together.
            bool newIsOrganic = (depositType == Deposit.DepositType.Food || depositType == Deposit.DepositType.Fish || depositType == Deposit.DepositType.CoffeeBeans || depositType == Deposit.DepositType.LandAnimals || depositType == Deposit.DepositType.Cactus ? true : false);
            for (int i = 0; i < this.deposits.Count; i++)
            {
                bool isOrganic = (this.deposits[i].type == Deposit.DepositType.Food || this.deposits[i].type == Deposit.DepositType.Fish || this.deposits[i].type == Deposit.DepositType.CoffeeBeans || this.deposits[i].type == Deposit.DepositType.LandAnimals ? true : this.deposits[i].type == Deposit.DepositType.Cactus);
                if (isOrganic != newIsOrganic && nearby.Contains(this.deposits[i].sq))
                {
                    return false;
                }
            }
            bool newIsMineral = (depositType == Deposit.DepositType.Ore || depositType == Deposit.DepositType.OreDepleted || depositType == Deposit.DepositType.GoldDeposits || depositType == Deposit.DepositType.Crystals || depositType == Deposit.DepositType.Neodymium || depositType == Deposit.DepositType.CoralMetal ? true : depositType == Deposit.DepositType.Osmium);
            for (int j = 0; j < this.deposits.Count; j++)
            {
                bool isMineral = (this.deposits[j].type == Deposit.DepositType.Ore || this.deposits[j].type == Deposit.DepositType.OreDepleted || this.deposits[j].type == Deposit.DepositType.GoldDeposits || this.deposits[j].type == Deposit.DepositType.Crystals || this.deposits[j].type == Deposit.DepositType.Neodymium || this.deposits[j].type == Deposit.DepositType.CoralMetal ? true : this.deposits[j].type == Deposit.DepositType.Osmium);
                if (isMineral != newIsMineral && nearby.Contains(this.deposits[j].sq))
                {
                    return false;
                }
            }
            // These types accept only their own type nearby; Coal beside AncientRuins fails here
            // even though neither is organic, mineral or gas.
            bool sameTypeOnly = (depositType == Deposit.DepositType.Uranium || depositType == Deposit.DepositType.Coal || depositType == Deposit.DepositType.Research || depositType == Deposit.DepositType.GeothermalVent || depositType == Deposit.DepositType.AncientRuins || depositType == Deposit.DepositType.CrashedShip || depositType == Deposit.DepositType.ExcavatedRuins || depositType == Deposit.DepositType.ExcavatedRuins2 ? true : depositType == Deposit.DepositType.ExcavatedShip);
            if (sameTypeOnly)
            {
                for (int k = 0; k < this.deposits.Count; k++)
                {
                    if (nearby.Contains(this.deposits[k].sq) && this.deposits[k].type != depositType)
                    {
                        return false;
                    }
                }
            }
            bool newIsGas = (depositType == Deposit.DepositType.GasMethane || depositType == Deposit.DepositType.GasAmmonia || depositType == Deposit.DepositType.GasXenon ? true : depositType == Deposit.DepositType.Helium3);
            for (int l = 0; l < this.deposits.Count; l++)
            {
                bool isGas = (this.deposits[l].type == Deposit.DepositType.GasMethane || this.deposits[l].type == Deposit.DepositType.GasAmmonia || this.deposits[l].type == Deposit.DepositType.GasXenon ? true : this.deposits[l].type == Deposit.DepositType.Helium3);
                if (isGas != newIsGas && nearby.Contains(this.deposits[l].sq))
                {
                    return false;
                }
            }
            // From here on the tests read map[sq].environment rather than the planet-wide type, so
            // one planet can hold Fish on ocean squares and Food on Terran ones.
            if ((depositType == Deposit.DepositType.CoralMetal || depositType == Deposit.DepositType.Fish) && this.map[sq].environment != Planet.EnvironmentType.Ocean)
            {
                return false;
            }
            if ((depositType == Deposit.DepositType.LandAnimals || depositType == Deposit.DepositType.CoffeeBeans || depositType == Deposit.DepositType.Food) && this.map[sq].environment != Planet.EnvironmentType.Terran)
            {
                return false;
            }
            if (depositType == Deposit.DepositType.Cactus && this.map[sq].environment != Planet.EnvironmentType.Desert)
            {
                return false;
            }
            if ((depositType == Deposit.DepositType.Uranium || depositType == Deposit.DepositType.Osmium || depositType == Deposit.DepositType.Neodymium || depositType == Deposit.DepositType.Ore || depositType == Deposit.DepositType.Crystals ? true : depositType == Deposit.DepositType.GoldDeposits) && this.map[sq].environment == Planet.EnvironmentType.Ocean)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan; true when any deposit of any type sits on exactly this square.
        /// </summary>
        public bool CheckIfDepositHere(int square)
        {
            for (int i = 0; i < this.deposits.Count; i++)
            {
                if (this.deposits[i].sq == square)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when sq is in the territory list of any colony, whatever its owner. Every colony's
        /// radius comes from the race at Level.myRace, and the list is rebuilt for each colony on
        /// every call.
        /// </summary>
        public bool CheckIfColonyHere(int sq)
        {
            foreach (Colony colony in this.colonies)
            {
                if (!Shared.RecursiveHexList(colony.sq, this.numGridsx, this.numGridsy, Level.races[Level.myRace].colonyTerritorySize, true).Contains(sq))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The position is converted with GetSquare first; the origin yields -1, which is then
        /// tested like any other index.
        /// </summary>
        public bool CheckIfColonyHere(Vector3 pos)
        {
            return this.CheckIfColonyHere(this.GetSquare(pos));
        }

        /// <summary>
        /// Maps a world position to a row-major square index. X wraps by one map width, so X and X
        /// − 9830400 land in the same column. Z uses the same modulus but half the divisor, so Z
        /// from 0 up to 4915200 spans every row. Example: numGridsx 100, numGridsy 50, X 4915200
        /// and Z 2457600 give fractions 0.5 and 0.5, so column 50, row 25, square 2550.
        /// </summary>
        public int GetSquare(Vector3 pos)
        {
            // The exact origin returns -1 instead of going through the maths, which would give
            // square 0.
            if (pos == Vector3.Zero)
            {
                return -1;
            }
            float fractionX = (pos.X + 9830400f) % 9830400f / 9830400f;
            float fractionZ = (pos.Z + 9830400f) % 9830400f / 4915200f;
            int column = (int)(this.numGridsx * fractionX);
            return (int)(this.numGridsy * fractionZ) * this.numGridsx + column;
        }

        /// <summary>
        /// Sets each colony's Y to the terrain height under its square's centre times 9.7; height 2
        /// gives 19.4. Y is overwritten from the terrain before scaling, so repeated calls do not
        /// compound the factor.
        /// </summary>
        public void UpdateColonyHeights()
        {
            if (this.colonies == null)
            {
                return;
            }
            for (int i = 0; i < this.colonies.Count; i++)
            {
                this.colonies[i].loc.Y = this.map[this.colonies[i].sq].heightOfTerrainUnderCenter;
                // Colony is a reference type, since the line above assigns a field through a list
                // element, so this local edits the same object.
                Colony y = this.colonies[i];
                y.loc.Y = y.loc.Y * 9.7f;
            }
        }

        /// <summary>
        /// Recomputes maxColonies, then picks a square and delegates to ColonisePlanet(square,
        /// race), which recomputes it again. When no empty square suits the race, no colony is
        /// founded.
        /// </summary>
        public void ColonisePlanet(int race)
        {
            // sizeClass is used 1-based here. The limit gains one for enableExtraCity and one when
            // the race's archetype matches a terraform value of exactly 1. Because archetype holds
            // a single value, at most two bonuses apply.
            this.maxColonies = PlanetScreen.maxColonies[this.sizeClass - 1];
            if (Level.races[race].enableExtraCity)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Aquatic && this.terraformOcean == 1f)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Humanoid && this.terraformTerran == 1f)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Reptilian && this.terraformDesert == 1f)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Robotic && this.terraformIce == 1f)
            {
                this.maxColonies++;
            }
            // Any pending tutorial fixes the limit at 3, overriding every bonus above.
            if (TutorialPopup.tutorials.Count > 0)
            {
                this.maxColonies = 3;
            }
            List<int> preferredHalf = new List<int>();
            List<int> preferredThird = new List<int>();
            List<int> preferredFifth = new List<int>();
            List<int> preferredTenth = new List<int>();
            List<int> habitableHalf = new List<int>();
            List<int> habitableThird = new List<int>();
            List<int> habitableFifth = new List<int>();
            List<int> habitableTenth = new List<int>();
            // Squares are bucketed into nested bands by distance from the top and bottom rows.
            // Each square goes into the narrowest band containing it, so the lists are disjoint.
            // Example: numGridsx 100 and numGridsy 51 give half 2501–2599, third 1701–3399, fifth
            // 1001–4099 and tenth 501–4599. Squares outside the tenth band are skipped.
            int totalSquares = this.numGridsx * this.numGridsy;
            for (int sq = 0; sq < this.map.Length; sq++)
            {
                List<int> preferred = null;
                List<int> habitable = null;
                if (sq > this.numGridsx * (this.numGridsy / 2) && sq < totalSquares - this.numGridsx * (this.numGridsy / 2))
                {
                    preferred = preferredHalf;
                    habitable = habitableHalf;
                }
                else if (sq > this.numGridsx * (this.numGridsy / 3) && sq < totalSquares - this.numGridsx * (this.numGridsy / 3))
                {
                    preferred = preferredThird;
                    habitable = habitableThird;
                }
                else if (sq > this.numGridsx * (this.numGridsy / 5) && sq < totalSquares - this.numGridsx * (this.numGridsy / 5))
                {
                    preferred = preferredFifth;
                    habitable = habitableFifth;
                }
                else if (sq > this.numGridsx * (this.numGridsy / 10) && sq < totalSquares - this.numGridsx * (this.numGridsy / 10))
                {
                    preferred = preferredTenth;
                    habitable = habitableTenth;
                }
                // Only squares flagged isEmpty are considered; occupied squares and those outside
                // every band are skipped.
                if (preferred == null || !this.map[sq].isEmpty)
                {
                    continue;
                }
                // Preferred means the first entry of environmentsCanPlaceColonyIn. Any other
                // environment in environmentsCanPlaceColonyInReal counts as habitable, and the
                // rest are ignored.
                if (Level.races[race].environmentsCanPlaceColonyIn[0] == this.map[sq].environment)
                {
                    preferred.Add(sq);
                }
                else if (Level.races[race].environmentsCanPlaceColonyInReal.Contains(this.map[sq].environment))
                {
                    habitable.Add(sq);
                }
            }
            // All preferred bands are searched from the centre outward before any habitable band,
            // so a preferred square near the edge beats a habitable one in the middle.
            List<int>[] candidateLists = new List<int>[] { preferredHalf, preferredThird, preferredFifth, preferredTenth, habitableHalf, habitableThird, habitableFifth, habitableTenth };
            foreach (List<int> candidates in candidateLists)
            {
                if (candidates.Count > 0)
                {
                    // The pick draws from the shared rand, and only the first non-empty list is
                    // used.
                    this.ColonisePlanet(candidates[this.rand.Next(0, candidates.Count - 1)], race);
                    return;
                }
            }
        }

        /// <summary>
        /// Founds a colony on square for race, or does nothing if another race already owns the
        /// planet. maxColonies is set before that check, so it changes even when the call returns
        /// early.
        /// </summary>
        public void ColonisePlanet(int square, int race)
        {
            this.maxColonies = PlanetScreen.maxColonies[this.sizeClass - 1];
            if (Level.races[race].enableExtraCity)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Aquatic && this.terraformOcean == 1f)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Humanoid && this.terraformTerran == 1f)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Reptilian && this.terraformDesert == 1f)
            {
                this.maxColonies++;
            }
            if (Level.races[race].archetype == Race.Archetype.Robotic && this.terraformIce == 1f)
            {
                this.maxColonies++;
            }
            if (TutorialPopup.tutorials.Count > 0)
            {
                this.maxColonies = 3;
            }
            if (this.owner >= 0 && race != this.owner)
            {
                return;
            }
            // An empty colony list marks the planet's first colony, which resets the permanent
            // bonuses and settles the star claim.
            if (this.colonies.Count == 0)
            {
                this.permanentBonusHealth = 10;
                this.permanentBonusMorale = 0;
                this.permanentBonusResearch = 0;
                this.permanentBonusSecurity = 10;
                this.underCivilianControl = false;
                if (this.Homeworld)
                {
                    this.permanentBonusMorale = 10;
                }
                // A claim by any other race is recorded as violated. The colonising race's own
                // claim is not.
                if (this.parentStar.starClaim >= 0 && this.parentStar.starClaim != race)
                {
                    Diplomacy.Event claimEvent = new Diplomacy.Event();
                    claimEvent.raceTarget = race;
                    claimEvent.raceOrigin = this.parentStar.starClaim;
                    claimEvent.claimViolated = true;
                    Level.diplomacyQueue.Add(claimEvent);
                }
                // The claim passes to the colonising race when the star was unclaimed or the
                // claimant fails parentStar.Owner; the violation event above is queued either way.
                if (this.parentStar.starClaim < 0 || !this.parentStar.Owner(this.parentStar.starClaim))
                {
                    this.parentStar.starClaim = -1;
                    this.parentStar.Claim(race);
                    Level.races[race].UpdateStarClaims();
                }
            }
            // galaxy.generated is tested first, so the Revenant home lookup runs only on a
            // generated galaxy.
            if (Level.galaxy.generated && this == Level.galaxy.stars[Level.revenants.homeSystem].planets[Level.revenants.homePlanet])
            {
                if (Level.council.resolutionTabled != null && Level.council.resolutionTabled.type == GalacticCouncil.CouncilResolution.ResolutionType.VictoryPlanet)
                {
                    Level.council.resolutionTabled = null;
                }
                Level.galaxy.revenantPlanetColonised = true;
                Level.galaxy.revenantPlanetColonisedBy = race;
                if (Level.council.members.Contains(race))
                {
                    bool agreementFound = false;
                    string agreementName = "";
                    // The loop does not stop at a match, so agreementName comes from the last
                    // accepted VictoryPlanet resolution.
                    for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
                    {
                        if (Level.council.resolutionsAccepted[i].type == GalacticCouncil.CouncilResolution.ResolutionType.VictoryPlanet)
                        {
                            agreementFound = true;
                            agreementName = Level.council.resolutionsAccepted[i].name;
                        }
                    }
                    if (agreementFound)
                    {
                        Level.council.KickedOutOfCouncil(race, "Violated the " + agreementName + " agreement by colonising the off-limits Revenant homeworld.");
                    }
                }
            }
            // Ownership is set for every colony, while originalOwner is written only for the
            // first.
            this.owner = race;
            if (this.colonies.Count == 0)
            {
                this.originalOwner = race;
            }
            Vector3 center = this.mapHex[square].center;
            this.AddColony("colony.png", center);
            // This is read before the new Colony is added to colonies, so it reflects whether the
            // list was empty at this point.
            bool firstColony = this.colonies.Count == 0;
            if (firstColony)
            {
                this.security = 100;
                this.health = 100;
                this.morale = 100;
            }
            // Y is 0 here; UpdateColonyHeights fills it from the terrain when the local race is
            // viewing this planet.
            this.colonies.Add(new Colony(new Vector3(center.X, 0f, center.Z), square, this.map[square].environment, this.distanceFactor, race, this.parentStar.starNumber, this.planetNumber));
            this.colonies[this.colonies.Count - 1].planet = this;
            // Every square in the 3-ring list around the new colony counts as scouted for race.
            List<int> scoutedSquares = Shared.RecursiveHexList(square, this.numGridsx, this.numGridsy, 3, true);
            for (int i = 0; i < scoutedSquares.Count; i++)
            {
                this.CompleteScoutMission(scoutedSquares[i], null, race);
            }
            Building cityBuilding = null;
            // Uses the first technology whose first listed building is a city, copied and marked
            // paid, built and powered so it needs no construction.
            for (int i = 0; i < Level.races[race].technology.Count; i++)
            {
                if (Level.races[race].technology[i].buildings != null && Level.races[race].technology[i].buildings.Count > 0)
                {
                    Building building = Building.Fetch(Level.races[race].technology[i].buildings[0]);
                    if (building.city)
                    {
                        cityBuilding = building.Clone();
                        cityBuilding.paidFor = true;
                        cityBuilding.built = true;
                        cityBuilding.powered = true;
                        break;
                    }
                }
            }
            this.colonies[this.colonies.Count - 1].PlaceBuilding(cityBuilding, 84, true);
            // The blueprint and starting stocks are applied only for the planet's first colony.
            if (firstColony && (this.placingColonyFromOrbit || this.colonies.Count == 1))
            {
                MainUI.uiUpdatePlanetEmpire = true;
                if (TutorialPopup.tutorials.Count > 0 && this.Homeworld)
                {
                    this.colonies[0].ApplyBlueprint(Level.races[race].tutorialBlueprint, false, true, false);
                }
                else if (this.Homeworld)
                {
                    this.colonies[0].ApplyBlueprint(Level.races[race].capitolBlueprint, false, true, false);
                }
                else
                {
                    this.colonies[0].ApplyBlueprint(Level.races[race].newPlanetBlueprint, false, true, false);
                }
                // Stores restart at zero and become the summed storage of every building the
                // blueprint placed, all finished at once; buildings with metalStorage 100 and 50
                // give metalStored 150.
                this.metalStored = 0;
                this.foodStored = 0;
                this.energyStored = 0;
                foreach (Building building in this.colonies[0].BuildingList())
                {
                    building.paidFor = true;
                    building.built = true;
                    building.buildTime = 0;
                    this.metalStored += building.metalStorage;
                    this.foodStored += building.foodStorage;
                    this.energyStored += building.energyStorage;
                }
                this.ProcessBuildQueue();
                this.colonies[0].BreakFromBlueprint();
                // Population starts at 2000 of 2000 capacity. A homeworld whose race has the
                // Colony crashed ship starts with 4000 stored against that same capacity.
                this.populationStored = 2000;
                this.populationStorage = 2000;
                if (this.Homeworld && Level.races[this.owner].crashedShipType == Race.CrashedShipType.Colony)
                {
                    this.populationStored += 2000;
                }
            }
            this.UpdateStats();
            // Heights and the planet screen refresh only when the local race colonises the planet
            // it is viewing; SetPlanet runs only for the first colony.
            if (race == Level.myRace && PlanetScreen.instance.IsActive && Level.galaxy.stars.Count > 0 && PlanetScreen.instance.planet == this)
            {
                this.UpdateColonyHeights();
                if (this.colonies.Count == 1)
                {
                    PlanetScreen.instance.SetPlanet(this.parentStar.starNumber, this.planetNumber);
                }
            }
            // Mission goals are re-checked at once, except while end-of-turn processing is
            // running.
            if (!Shared.executingEndTurnMethod && Level.singleplayerMission.realMission)
            {
                Level.singleplayerMission.Evaluate(false);
            }
        }

        /// <summary>
        /// Rebuilds this planet as the Revenant homeworld. It loads a Revenant map from a cache
        /// file chosen with a Random seeded from seed + 12, zeroes the resource rolls and clears
        /// deposits. It then places two AncientRuins splats sized 2 and three CrashedShip splats of
        /// 2 or 3 each.
        /// </summary>
        internal void MakeRevenantHomeworld()
        {
            this.planetCacheFile = PickCacheFile(Planet.EnvironmentType.Revenant, this.sizeClass, new Random(this.seed + 12));
            this.GeneratePlanet(null, null);
            this.parentStar.homeworld = true;
            // Homeworld is set before the splats, so they keep out of range6Squares.
            this.Homeworld = true;
            this.cloaked = true;
            this.mineralRoll = 0;
            this.foodRoll = 0;
            this.tribe = 0;
            this.uraniumnum = 0;
            this.researchnum = 0;
            this.coalnum = 0;
            this.gravity = 0;
            this.extracoalnum = 0;
            this.extrauraniumnum = 0;
            this.crystals = 0;
            this.ruins = 0;
            this.gold = 0;
            this.crashedship = 0;
            this.splinterColony = 0;
            // With a fresh list, the spacing and group rules in the splats see only these new
            // deposits. AncientRuins and CrashedShip are both same-type-only, so their splats
            // cannot share a range-2 neighbourhood.
            this.deposits = new List<Deposit>();
            this.placeDepositSplat(Deposit.DepositType.AncientRuins, 2, 3, 0);
            this.placeDepositSplat(Deposit.DepositType.AncientRuins, 2, 3, 0);
            this.placeDepositSplat(Deposit.DepositType.CrashedShip, 2, 4, 0);
            this.placeDepositSplat(Deposit.DepositType.CrashedShip, 2, 4, 0);
            this.placeDepositSplat(Deposit.DepositType.CrashedShip, 2, 4, 0);
            this.UpdateStats();
            this.UpdateMap(false);
            // environmentType becomes Revenant only after the splats, so the AncientRuins
            // environment gate in placeDepositSplat sees whatever value GeneratePlanet left.
            this.environmentType = Planet.EnvironmentType.Revenant;
        }
    }
}
