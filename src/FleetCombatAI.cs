/*
 * Holds the data types fleet combat works with. WarpIn counts down combat rounds, then frames,
 * before a ship arrives. AIMove, Asteroid and Deployable carry per-object state, and a Deployable
 * can be placed after it is built through Set. FleetCombatMoveList is a stack of a moving ship's
 * steps: SetNextShip or LockMoves seeds it with the current square and facing, Register pushes,
 * RemoveMoves pops, and getDataAtMove counts back from the newest entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    /// <summary>
    /// Has a two-stage countdown. IncrementTurns runs down turnsDelay once per round, and only then
    /// does each Update call run down counter. With delay 12, the twelfth Update after the rounds
    /// reach 0 returns true, and later calls keep returning true.
    /// </summary>
    public class WarpIn
    {
        public int counter;
        /// <summary>
        /// Index into FleetCombat.ships of the arriving ship.
        /// </summary>
        public int i;
        public int turnsDelay;
        public bool friendly;
        public List<int> squares;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="friendlyShip">Friendly or Enemy ship?</param>
        /// <param name="index">Ship ID in the list</param>
        /// <param name="squareList">Squares to move to when we have arrived</param>
        /// <param name="delay">How many FRAMES is the delay?</param>
        public WarpIn(bool friendlyShip, int index, List<int> squareList, int delay, int combatRoundDelay)
        {
            // The list reference is stored, not copied.
            squares = squareList;
            friendly = friendlyShip;
            i = index;
            counter = delay;
            turnsDelay = combatRoundDelay;
        }

        public void IncrementTurns()
        {
            if (turnsDelay > 0)
                turnsDelay--;
        }

        public bool Update()
        {
            if (turnsDelay > 0)
                return false;

            counter--;
            if (counter > 0)
                return false;
            return true;
        }
    }

    public class AIMove
    {
        public List<int> whichShipToFireOn;
        public List<int> whichWeaponToFire;
        public bool moveCompleted;
        public int squareToMoveTo;
        public int directionFacing;

        public float howMuchDamageDoneToEnemy;
        public float howMuchDamageDoneToMe;
        public float howMuchDistanceClosedIn;
        public float howMuchDistanceClosedInToPlanet;
        public float howMuchDistanceClosedInToShips;

        public List<Vector3> movementSequence;
        public List<int> movementSequenceFacing;
        public List<int> movementSequenceSquare;

        public int whichShip;
        /// <summary>
        /// All five lists start empty so callers can add to them at once.
        /// </summary>
        public AIMove(int shipToMove)
        {
            whichShip = shipToMove;
            movementSequence = new List<Vector3>();
            movementSequenceFacing = new List<int>();
            movementSequenceSquare = new List<int>();
            whichShipToFireOn = new List<int>();
            whichWeaponToFire = new List<int>();
        }
    }

    public class Asteroid
    {
        public Vector3 position;
        public List<int> squares;
        public int direction;
        public int moveSpeed;
        public Vector3 rotation;
        public float size;
        public int sizeint;

        public Asteroid(Vector3 pos, int squareNumber, int sizein, int facing, int speed)
        {
            // The covered squares come from the centre with radius sizein.
            squares = Shared.RecursiveHexList(squareNumber, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, sizein);
            position = pos;
            direction = facing;
            moveSpeed = speed;
            rotation = new Vector3((float)Shared.random.NextDouble() * 0.05f, (float)Shared.random.NextDouble() * 0.05f, (float)Shared.random.NextDouble() * 0.05f);
            // The visual size is a random 6 to 12. A size-1 asteroid is scaled up fivefold, to 30
            // to 60, and spins at half speed.
            size = 6f + ((float)Shared.random.NextDouble() * 6f);
            sizeint = sizein;
            if (sizeint == 1)
            {
                size *= 5.0f;
                rotation /= 2.0f;
            }
        }
    }

    [Serializable]
    public class Deployable
    {
        public Vector3 position;
        public int centerSquare;
        public int whoFired;
        public int whenFired;
        public int howManyBits;
        public int facing;
        public List<int> squares;
        public Vector3 rotation;
        public int size;
        public Weapon.WeaponSpawn type;
        /// <summary>
        /// Not serialized, so this is null after deserialization.
        /// </summary>
        [NonSerialized]
        public Nebula nebula;     // If this is a nebula, this is a direct reference to it
        public Ship ship;          // If this is the planet, a direct reference to it.
        public float minDamage;    // Minimum damage
        public float maxDamage;    // Max damage
        public bool exploding;     // Are we exploding?
        public bool visible;       // Visibility?
        public int owner;          // Does it have an owner?
        public bool moving;
        public bool movingFrames;
        public bool movingFramesStarted;
        public bool natural;
        public bool placed;
        public bool dieOnFire;

        public int targetSquare;
        public int targetship;
        public int movementSpeed;
        public string name;

        /// <summary>
        /// Private constructor with no parameters, for serialization only.
        /// </summary>
        private Deployable() { }

        public Deployable(string deployableName, Vector3 pos, int squareNumber, int whoFiredMe, int whenWasIFired, int deployableFacing, int numberOfBits, Weapon.WeaponSpawn deployableType)
        {
            name = deployableName;
            visible = true;
            owner = whoFiredMe;
            type = deployableType;
            whoFired = whoFiredMe;
            whenFired = whenWasIFired;
            centerSquare = squareNumber;
            position = pos;
            facing = deployableFacing;
            rotation = new Vector3((float)Shared.random.NextDouble() * 0.05f, (float)Shared.random.NextDouble() * 0.05f, (float)Shared.random.NextDouble() * 0.05f);
            size = numberOfBits;
            howManyBits = numberOfBits;
            squares = Shared.RecursiveHexList(centerSquare, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, size);
            natural = false;

            // Mines are the only type that sets dieOnFire.
            if (type == Weapon.WeaponSpawn.Mine)
                dieOnFire = true;
        }

        /// <summary>
        /// Constructor to be called from a Ship object's InitializeDeployable method.
        /// </summary>
        /// <param name="deployableName"></param>
        /// <param name="numberOfBits"></param>
        /// <param name="deployableType"></param>
        public Deployable(string deployableName, int numberOfBits, Weapon.WeaponSpawn deployableType)
        {
            // Leaves owner, position and squares unset until Set places it.
            size = numberOfBits;
            name = deployableName;
            type = deployableType;
            howManyBits = numberOfBits;
            natural = false;

            if (type == Weapon.WeaponSpawn.Mine)
                dieOnFire = true;
        }

        /// <summary>
        /// Places the deployable for an owner. Cloaking fields and ion storms cover only their
        /// centre square, and other types cover the radius given by size.
        /// </summary>
        internal void Set(int squareToPlaceIn, Vector3 positionOfSquare, int raceThatOwnsIt)
        {
            owner = raceThatOwnsIt;
            centerSquare = squareToPlaceIn;
            int size = this.size;
            if (type == Weapon.WeaponSpawn.CloakingField || type == Weapon.WeaponSpawn.IonStorm)
                size = 0;
            squares = Shared.RecursiveHexList(squareToPlaceIn, FleetCombat.instance.numGridsx, FleetCombat.instance.numGridsy, size);
            position = positionOfSquare;
            visible = true;
        }

        internal Deployable Clone()
        {
            // Shallow copy: squares, ship and nebula are shared with the original.
            return (Deployable)MemberwiseClone();
        }
    }

    // FLEET COMBAT - AI

    public class FleetCombatMoveList
    {
        public struct FleetCombatMoveData
        {
            public int centerSquareID;
            public int shipFacingDirection;
        }

        /// <summary>
        /// Static, so every instance shares it and each new instance replaces it.
        /// </summary>
        private static FleetCombat combatInstance;
        private List<FleetCombatMoveData> moveData;
        private int movingShipID;

        public FleetCombatMoveList(FleetCombat _instance)
        {
            moveData = new List<FleetCombatMoveData>();
            combatInstance = _instance;
        }

        /// <summary>
        /// Negative squares are ignored.
        /// </summary>
        public void Register(int _nextSquare, int _shipDirection)
        {
            if (_nextSquare >= 0)
            {
                FleetCombatMoveData tempData;
                tempData.centerSquareID = _nextSquare;
                tempData.shipFacingDirection = _shipDirection;
                moveData.Add(tempData);
            }
        }

        /// <summary>
        /// Clears the list and makes the new ship's current centre and facing entry 0.
        /// </summary>
        public void SetNextShip(int nextShipID)
        {
            moveData.Clear();
            movingShipID = nextShipID;
            Register(combatInstance.ships[movingShipID].centreSquare, combatInstance.ships[movingShipID].facing);
        }

        /// <summary>
        /// Keeps only the ship's present position, so later removals cannot undo moves made before
        /// this.
        /// </summary>
        public void LockMoves()
        {
            moveData.Clear(); 
            Register(combatInstance.ships[movingShipID].centreSquare, combatInstance.ships[movingShipID].facing);
        }

        /// <summary>
        /// Pops from the newest end. Asking for more than the list holds makes RemoveAt throw.
        /// </summary>
        public void RemoveMoves(int numberToRemove)
        {
            for (int i = 0; i < numberToRemove; i++)
            {
                moveData.RemoveAt(moveData.Count - 1);
            }
        }

        public FleetCombatMoveData getDataAtMove(int moveNumber)
        {
            // moveNumber 0 is the newest entry. With entries A, B and C, moveNumber 1 returns B.
            return moveData[moveData.Count - moveNumber - 1];
        }
    }
}
