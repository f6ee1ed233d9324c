/*
 * Represents a building placed on a grid square, taking its name, costs and colour from a
 * Building. Starbases are built from a ship design, or from the default Starbase when no ship is
 * given, and can later be rebuilt in place from an updated design while keeping their position,
 * owner and health.
 */
using System;
using System.Collections.Generic;

namespace Predestination
{
    [System.Serializable]
    public class Infrastructure
    {
        public bool cloaked;
        public bool powered;
        public bool staffed;
        public int owner;
        public int raceID;
        public int sq;
        public int hp;
        public int costMetal;
        public int costMoney;
        public int staffAmount;
        public List<int> territory;
        public Colour color;
        public int linkedColonyIndex;
        public int linkedDepositIndex;
        public bool canplace;
        public bool roadDamaged;
        public bool shutdownDueToResourceDepletion;
        public int depletionRate;
        public int depositAmount;
        public int baseDepositAmount;
        public List<int> depositsConnected;
        public int turnPlaced;
        public String name;
        public Building building;
        private Infrastructure()
        {
        }
        public Infrastructure(Building building, int square, int race, int numGridsX, int numGridsY)
        {
            // A negative energy value is forced to -20 on the Building object that was passed in,
            // so callers holding that object see the change; for example, -5 becomes -20, while 0
            // or more is left alone.
            if (building.baseEnergyPerTurn < 0)
            {
                building.baseEnergyPerTurn = -20;
            }
            depositsConnected = new List<int>();
            owner = race;
            linkedColonyIndex = -99;
            linkedDepositIndex = -99;
            sq = square;
            territory = new List<int>();
            // A multi-square building on a real square gets the hex area returned by
            // Shared.RecursiveHexList; anything else, including square -1, gets a one-entry
            // territory holding just sq.
            if ((building.sizeInSquares > 0) && (sq >= 0))
            {
                territory = Shared.RecursiveHexList(sq, numGridsX, numGridsY, building.sizeInSquares, true);
            }
            else
            {
                territory.Add(sq);
            }

            this.building = building;
            name = building.name;
            costMetal = building.buildCostInMetal;
            costMoney = building.buildCostInMoney;
            hp = 100;
            turnPlaced = Level.turn;
            color = Colours.foodDeposit;
            // The first required deposit sets the colour; allowed deposits are consulted only when
            // none are required, and foodDeposit is kept when both lists are empty.
            if (building.depositRequired.Count > 0)
            {
                color = Deposit.color[(int)building.depositRequired[0]];
            }
            else if (building.depositAllowed.Count > 0)
            {
                color = Deposit.color[(int)building.depositAllowed[0]];
            }

        }
        public static Infrastructure GenerateStarbaseFromShip(Ship ship)
        {
            // Square -1 with a 1x1 grid gives the starbase a territory of just [-1].
            Infrastructure b = new Infrastructure(Building.Fetch("Starbase").Clone(), -1, Level.myRace, 1, 1);
            b.building.shipInFleetCombat = new List<string>();
            if (ship == null)
            {
                b.building.shipInFleetCombat.Add("Starbase");
            }
            else
            {
                b.building.shipInFleetCombat.Add(ship.shipDesign.shipName);
                if (ship.shipDesign.editable)
                {
                    b.building.description = "A custom Starbase built to your specifications. If this ship design is modified, you'll be able to update all starbases across your empire simultaneously for a cost.";
                }
                else
                {
                    b.building.description = "A standard Starbase equipped with your best defensive and offensive technologies for defending the planet in Fleet Combat. The starbase also has a built-in shipyard and a space scanner that reveals space out to 25 lightyears. Only one starbase can be built on each planet.";
                }
                b.building.buildCostInMoney = ship.shipDesign.moneyCost;
                b.building.buildCostInMetal = ship.shipDesign.metalCost;
            }
            // Costs are copied after any ship override, so with a null ship they stay at the
            // fetched Starbase values.
            b.costMetal = b.building.buildCostInMetal;
            b.costMoney = b.building.buildCostInMoney;

            if (ship != null)
            {
                b.name = ship.shipDesign.shipName;
            }
            // Taken after the description is chosen, so with a null ship it copies the fetched
            // Starbase description.
            b.building.basedescription = b.building.description;
            return b;
        }
        /// <summary>
        /// Replaces only the building, costs and name; owner, sq, territory, hp and turnPlaced stay
        /// as they were.
        /// </summary>
        public void RegenerateStarbase(Ship ship)
        {
            Infrastructure b = Infrastructure.GenerateStarbaseFromShip(ship);
            building = b.building;
            costMetal = b.costMetal;
            costMoney = b.costMoney;
            name = b.name;
            building.description = b.building.description;
            building.basedescription = b.building.basedescription;
        }
        internal Infrastructure Clone()
        {
            // Shares the same Building reference, while hp, turnPlaced and name are reset from it
            // and territory becomes [-1].
            return new Infrastructure(building, -1, owner, -1, -1);
        }
    }
}
