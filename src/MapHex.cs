/*
 * Stores per-hex planet-map state (terrain kind, height, climate factors, weather flags, terraform
 * target and per-race exploration flags) and a separate render record with a position and colours.
 */
using System;
using Microsoft.Xna.Framework;

namespace Predestination
{
    [Serializable]
    public class MapHex
    {
        //--- terrain ----
        public bool[] isExplored;
        public bool[] isScoutSent;
        public bool isEmpty;
        public Planet.EnvironmentType environment;

        public float heightOfTerrainUnderCenter;
        public float slopeOfTerrainUnderCenter;
        public float iceFactor;
        public float desertFactor;

        public bool highWinds;
        public bool highWaves;

        public Planet.EnvironmentType terraformed;

        public MapHex() {
            environment = Planet.EnvironmentType.INVALID;
            terraformed = Planet.EnvironmentType.INVALID;
            isEmpty = true;
            // Both arrays are indexed by race number and sized from Level.races.Count when the hex
            // is built, so races must be loaded first.
            isExplored = new bool[Level.races.Count];
            isScoutSent = new bool[Level.races.Count];
        }
    }

    public class MapHexGraphics
    {
        public Vector3 center;
        public Color colour = new Color(0, 0, 0, 255);
        public Color borderColour = new Color(255, 255, 255, 18);

        public MapHexGraphics(Vector3 pos)
        {
            center = pos;
            // Both colours end up white, overwriting the field initializer values.
            colour = Color.White;
            borderColour = Color.White;
        }
    }
}
