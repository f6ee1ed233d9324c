/*
 * Defines one placed segment of a route: its type, map square, rotation, hit points, cost and
 * allowed terrain, with per-type values set in the public constructor. Display names and
 * descriptions live in static dictionaries that Initialise fills and that stay null until it runs.
 * Segments refer to a colony, an infrastructure site and the neighbouring segments by integer
 * index, with -99 meaning no link. LinkRoadNext, LinkRoadPrev and ResetLinks update those indices,
 * Load rebuilds a bare segment from a stored name, and Repair restores hit points from the
 * constructor's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Predestination
{
    /// <summary>
    /// This class defines the structure in which routes taken from colony to a source of power is defined
    /// </summary>
    [Serializable]
    public class Road
    {
        public enum RoadType
        {
            Road,
            Railway,
            SealedTube,
            UnderGround,
            Teleporter
        }

        /// <summary>
        /// Both dictionaries hold one entry per type and are null until Initialise is called.
        /// </summary>
        public static Dictionary<RoadType, String> names;
        public static Dictionary<RoadType, String> description;

        public bool cloaked;
        public bool powered;
        /// <summary>
        /// Chooses which of RoadHandler's two quad batches draws this segment.
        /// </summary>
        public bool curved;
        /// <summary>
        /// Stays true until LinkRoadNext gives the segment a successor.
        /// </summary>
        public bool terminal;
        public RoadType type;
        /// <summary>
        /// Index into the planet's map; RoadHandler skips values outside the map's range.
        /// </summary>
        public int sq;
        public int hp;
        /// <summary>
        /// Counted in 60 degree steps; RoadHandler multiplies it by 60 to get degrees.
        /// </summary>
        public int rotate;
        public int costMetal;
        public int costMoney;
        /// <summary>
        /// Colour multiplier used when drawing; every type starts at Vector3.One.
        /// </summary>
        public Vector3 color;
        public int linkedColonyIndex;
        public int linkedInfrastructureIndex;
        public int linkedNextRoadIndex;
        public int linkedPrevRoadIndex;
        public int terminatingHex;

        /// <summary>
        /// Filled only by the public constructor, so it stays null on the private one.
        /// </summary>
        public List<Planet.EnvironmentType> viableEnvironments;


        // default constructor for save state
        private Road()
        {
        }

        /// <summary>
        /// Initialises the static variables of this class
        /// </summary>
        public static void Initialise()
        {
            // Fresh dictionaries are made on each call, so calling Initialise again replaces them
            // instead of Add failing on duplicate keys.
            names = new Dictionary<RoadType, string>();
            description = new Dictionary<RoadType, string>();
            names.Add(RoadType.Road, "Road");
            description.Add(RoadType.Road, "A road for connecting resource deposits to a city.");
            names.Add(RoadType.Railway, "Railway");
            description.Add(RoadType.Railway, "A reinforced railway with more hitpoints than a normal road.");
            names.Add(RoadType.UnderGround, "Underground Tunnel");
            description.Add(RoadType.UnderGround, "A sealed railway that runs under the ground, making it very difficult to destroy with bombs and allowing deposits under the ocean water to be reached.");
            names.Add(RoadType.Teleporter, "Transporter Relay");
            description.Add(RoadType.Teleporter, "A transporter relay station that is extremely difficult to target and destroy from orbit.");
            names.Add(RoadType.SealedTube, "Sealed Tube");
            description.Add(RoadType.SealedTube, "If you can read this, something has gone wrong in the game.");
            
        }

        /// <summary>
        /// Constructor for building a new road structure
        /// </summary>
        /// <param name="roadType">The type of road structure</param>
        /// <param name="square">The square that the structure has been placed</param>
        /// <param name="rot">The rotation of the structure in steps of 60 degrees</param>
        /// <param name="curved">Is the road curved</param>
        public Road(RoadType roadType, int square, int rot, bool curved)
        {
            viableEnvironments = new List<Planet.EnvironmentType>();
            this.curved = curved;
            rotate = rot;
            // -99 marks every link as unset; ResetLinks reuses the same value for the colony link.
            this.linkedColonyIndex = -99;
            this.linkedInfrastructureIndex = -99;
            this.linkedNextRoadIndex = -99;
            this.linkedPrevRoadIndex = -99;
            this.terminatingHex = -99;
            type = roadType;
            sq = square;
            // Cost is the same for every type; only hp and the environment list differ below.
            costMetal = 10;
            costMoney = 1;
            // A type value matching none of these branches keeps hp 0, a default colour and an
            // empty environment list.
            if (type == RoadType.Road)
            {
                hp = 50;
                color = Vector3.One;
                #region Geography
                viableEnvironments.Add(Planet.EnvironmentType.Terran);
                viableEnvironments.Add(Planet.EnvironmentType.Desert);
                viableEnvironments.Add(Planet.EnvironmentType.Ice);
                viableEnvironments.Add(Planet.EnvironmentType.Ocean);
                viableEnvironments.Add(Planet.EnvironmentType.Barren);
                #endregion
            }
            else if (type == RoadType.Railway)
            {
                hp = 100;
                color = Vector3.One;
                #region Geography
                viableEnvironments.Add(Planet.EnvironmentType.Terran);
                viableEnvironments.Add(Planet.EnvironmentType.Desert);
                viableEnvironments.Add(Planet.EnvironmentType.Ice);
                viableEnvironments.Add(Planet.EnvironmentType.Ocean);
                viableEnvironments.Add(Planet.EnvironmentType.Barren);
                #endregion
            }
            else if (type == RoadType.SealedTube)
            {
                hp = 9999;
                color = Vector3.One;
                #region Geography
                viableEnvironments.Add(Planet.EnvironmentType.Terran);
                viableEnvironments.Add(Planet.EnvironmentType.Desert);
                viableEnvironments.Add(Planet.EnvironmentType.Ice);
                viableEnvironments.Add(Planet.EnvironmentType.Ocean);
                viableEnvironments.Add(Planet.EnvironmentType.Barren);
                #endregion
            }
            else if (type == RoadType.UnderGround)
            {
                hp = 400;
                color = Vector3.One;
                #region Geography
                // Unlike Road, Railway and SealedTube, this list adds Molten and Toxic.
                viableEnvironments.Add(Planet.EnvironmentType.Terran);
                viableEnvironments.Add(Planet.EnvironmentType.Desert);
                viableEnvironments.Add(Planet.EnvironmentType.Ice);
                viableEnvironments.Add(Planet.EnvironmentType.Ocean);
                viableEnvironments.Add(Planet.EnvironmentType.Molten);
                viableEnvironments.Add(Planet.EnvironmentType.Barren);
                viableEnvironments.Add(Planet.EnvironmentType.Toxic);
                #endregion
            }
            else if (type == RoadType.Teleporter)
            {
                hp = 1000;
                color = Vector3.One;
                #region Geography
                viableEnvironments.Add(Planet.EnvironmentType.Terran);
                viableEnvironments.Add(Planet.EnvironmentType.Ocean);
                viableEnvironments.Add(Planet.EnvironmentType.Barren);
                viableEnvironments.Add(Planet.EnvironmentType.Desert);
                viableEnvironments.Add(Planet.EnvironmentType.Molten);
                viableEnvironments.Add(Planet.EnvironmentType.Toxic);
                viableEnvironments.Add(Planet.EnvironmentType.Ice);
                #endregion
            }
            
            terminal = true; // default all new roads to being end of line until reset
        }

        /// <summary>
        /// Clears only the colony link and the power flag; next and previous road links and
        /// terminal are kept.
        /// </summary>
        public void ResetLinks()
        {
            this.linkedColonyIndex = -99;
            powered = false;
        }

        /// <summary>
        /// Setting a successor is what marks the segment as no longer the end of the line;
        /// LinkRoadPrev leaves terminal alone.
        /// </summary>
        internal void LinkRoadNext(int roadIndex)
        {
            this.linkedNextRoadIndex = roadIndex;
            terminal = false;
        }

        internal void LinkRoadPrev(int roadIndex)
        {
            this.linkedPrevRoadIndex = roadIndex;
        }

        /// <summary>
        /// Turns a stored display name into a fresh segment on square 0, unrotated and straight.
        /// The accepted names match the values in names, with "Teleporter Route" also mapping to
        /// Teleporter; any other string, null included, yields a plain Road.
        /// </summary>
        internal static Road Load(string p)
        {
            Road endroad = new Road(RoadType.Road, 0, 0, false);
            if(p == "Railway")
            {
                endroad = new Road(RoadType.Railway, 0, 0, false);
            }
            else if(p == "Sealed Tube")
            {
                endroad = new Road(RoadType.SealedTube, 0, 0, false);
            }
            else if (p == "Underground Tunnel")
            {
                endroad = new Road(RoadType.UnderGround, 0, 0, false);
            }
            else if (p == "Teleporter Route" || p == "Transporter Relay")
            {
                endroad = new Road(RoadType.Teleporter, 0, 0, false);
            }
            return endroad;
        }

        /// <summary>
        /// Builds a throwaway segment of the same type only to read its starting hp, so the
        /// constructor stays the single table of hit points; a damaged Railway goes back to 100. No
        /// other field changes.
        /// </summary>
        internal void Repair()
        {
            Road r = new Road(this.type, -1, 0, false);
            this.hp = r.hp;
        }
    }
}
