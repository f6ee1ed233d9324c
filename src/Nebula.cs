/*
 * Represents a gas, storm or explosion effect that covers a set of hex squares, either on a planet
 * map or on the fleet combat grid, as chosen by the planetScreen flag. Both constructors run the
 * same steps in the same order: type settings, a placement calculation from the first or centre
 * square, the square list, sorting with duplicate removal, and then one graphics variant per
 * square. The square list and the variant list are parallel by index. Draw relies on this when it
 * looks up the type's graphics in the fleet combat singleton and draws each square in turn.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Predestination
{
    [System.Serializable]
    public class Nebula
    {
        public enum NebulaColour { Green, Yellow, White, Pink, Red, Purple, Blue, Orange, Black, Gray }
        public enum NebulaEffect { None, Pulsing, Flashing, Lightning, SlowLightning, StaticLightning }
        public enum NebulaType
        {
            Random,
            Warpout,
            CloakingField,
            LightningStorm,
            IonStorm,
            IonStormExplosion,
            IceCloud,
            FlameGas,
            DustCloud,
            OrangeExplosion,
            PurpleExplosion,
            GreenExplosion,
            YellowExplosion,
            PinkExplosion,
            BlueExplosion,
            RedExplosion,
            TemporalRift,
            TemporalRiftHole,
            PlanetCityExplosion,
            PlanetInfrastructureExplosion,
            PlanetBuildingExplosion,
            PlanetRoadExplosion,
            PlanetMissBombExplosion,
            PlanetMissBeamExplosion,
            PlanetMissProjectileExplosion,
            PlanetMissTroopExplosion,
            GravityWell,
        }

        public const int Blue = 0;
        public const int Green = 1;
        public const int Red = 2;
        public const int Orange = 3;
        public const int Purple = 4;
        public Rectangle bounds;
        public List<int> graphicsSelection;
        public List<int> squaresCovered;
        public NebulaType type;
        public int damage;
        public float gasAlpha;
        public float dustAlpha;

        /// <summary>
        /// The caller's list object itself is stored, so pruning sorts and dedupes that same list
        /// in place. Its first element, read before sorting, is the one passed to
        /// SetNebulaPosition, so an empty list makes the indexer throw.
        /// </summary>
        public Nebula(NebulaType nebulaType, List<int> squaresCovered, bool planetScreen)
        {
            SetNebulaType(nebulaType);
            SetNebulaPosition(squaresCovered[0], planetScreen);
            this.squaresCovered = squaresCovered;
            // Pruning must come before the graphics selections so that graphicsSelection[i] lines
            // up with squaresCovered[i], which Draw relies on.
            PruneSquaresCovered();
            SetNebulaGraphicsSelections();
        }

        /// <summary>
        /// Builds the square list from squarenumber and size instead of receiving it. The placement
        /// is worked out from the centre square before the list exists.
        /// </summary>
        public Nebula(NebulaType nebulaType, int squarenumber, int size, bool planetScreen)
        {
            SetNebulaType(nebulaType);
            SetNebulaPosition(squarenumber, planetScreen);
            UpdateSquaresCovered(squarenumber, size, planetScreen);
            PruneSquaresCovered();
            SetNebulaGraphicsSelections();
        }

        /// <summary>
        /// Seeds a fresh Random with the square number plus 123 times its index, so the same square
        /// at the same place in the sorted list always gets the same variant from 0 to 9. For
        /// example, square 40 at index 2 seeds 286.
        /// </summary>
        void SetNebulaGraphicsSelections()
        {
            graphicsSelection = new List<int>();
            for (int i = 0; i < squaresCovered.Count; i++)
            {
                var random = new System.Random(squaresCovered[i] + (i*123));
                graphicsSelection.Add(random.Next(0, 10));
            }
        }

        /// <summary>
        /// The centre square goes first, followed by whatever Shared.RecursiveHexList returns for
        /// the given size. The grid dimensions come from the planet map or from the fleet combat
        /// grid depending on planetScreen, and any repeated squares are removed later by
        /// PruneSquaresCovered.
        /// </summary>
        void UpdateSquaresCovered(int squarenumber, int size, bool  planetScreen)
        {
            squaresCovered = new List<int>();
            if (planetScreen)
            {
                squaresCovered.Add(squarenumber);
                squaresCovered.AddRange(Shared.RecursiveHexList(squarenumber, PlanetScreen.instance.planet.numGridsx,
                    PlanetScreen.instance.planet.numGridsy, size, true));
            }
            else
            {
                squaresCovered.Add(squarenumber);
                squaresCovered.AddRange(Shared.RecursiveHexList(squarenumber, FleetCombat.instance.numGridsx,
                    FleetCombat.instance.numGridsy, size, false));
            }
        }

        /// <summary>
        /// Both alphas start fully opaque. Damage is set only for ion storms (10) and the two
        /// temporal rift types (50), so every other type keeps the field's default of 0 when this
        /// is called from a constructor.
        /// </summary>
        void SetNebulaType(NebulaType nebulaType)
        {
            type = nebulaType;
            gasAlpha = 1;
            dustAlpha = 1;
            if (nebulaType == NebulaType.IonStorm)
            {
                damage= 10;
            }
            if (nebulaType == NebulaType.TemporalRift)
            {
                damage = 50;
            }
            if (nebulaType == NebulaType.TemporalRiftHole)
            {
                damage = 50;
            }
        }

        void SetNebulaPosition(int squarenumber, bool planetScreen)
        {
            Vector3 position = Vector3.Zero;
            if (planetScreen)
            {
                position = PlanetScreen.instance.planet.mapHex[squarenumber].center;
                //FIRST WE CHECK IF WE ARE OVER THE WRAP POINT. WE THEM FIND OUT WHICH POSITION IS CLOSEST TO YOUR CAMERA
                Vector3 pos1 = position;
                // The hex centre is copied one fixed distance either way along X, so that the copy
                // nearest the planet camera can be picked out of the three.
                Vector3 pos2 = position + new Vector3(9830400f, 0, 0);
                Vector3 pos3 = position - new Vector3(9830400f, 0, 0);
                float distancescr1 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, pos1);
                float distancescr2 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, pos2);
                float distancescr3 = Vector3.Distance(Shared.cameraPlanet.cameraPosition, pos3);
                // On a tie the unshifted copy is kept, because a shifted copy is taken only when
                // it is strictly nearer than both of the others.
                position = pos1;
                if (distancescr2 < distancescr1 && distancescr2 < distancescr3) position = pos2;
                if (distancescr3 < distancescr1 && distancescr3 < distancescr2) position = pos3;
                //NOW WE FIND HOW CLOSE WE ARE TO THE PLANET SURFACE AND LOWER THE NEBULA RELATIVE TO OUR DISTANCE TO THE SURFACE
                float distToCenterxz = Vector3.Distance(new Vector3(position.X - Shared.cameraPlanet.cameraPosition.X,0, position.Z - Shared.cameraPlanet.cameraPosition.Z),Vector3.Zero);
                // The drop grows with the square of the horizontal distance from the camera and is
                // scaled by the camera's height above a fixed level, so below that level the
                // factor turns negative.
                float percentofwrath = (distToCenterxz * distToCenterxz) / 2560000f;
                percentofwrath *= (Shared.cameraPlanet.cameraPosition.Y - 218278f) / 1081722f;
                position -= new Vector3(0,(Shared.cameraPlanet.cameraPosition.Y/2)+percentofwrath,0);
                if (type == NebulaType.PlanetMissTroopExplosion)
                {
                    // Troop miss explosions are raised by a random amount from 100000 up to but
                    // not including 200000, drawn from the shared generator.
                    position.Y += Shared.random.Next(100000, 200000);
                }
            }
            else
            {
                // On the fleet combat grid the square's centre is used, lifted 8 units on Y.
                position = (FleetCombat.instance.centres[squarenumber].Position + new Vector3(0, 8, 0));
            }
        }

        /// <summary>
        /// Sorting puts equal numbers side by side. On a match the earlier copy is removed and i
        /// stays put, so runs of any length collapse: [5,3,5,7,3] sorts to [3,3,5,5,7] and becomes
        /// [3,5,7]. An empty list skips the loop because Count-1 is -1.
        /// </summary>
        public void PruneSquaresCovered()
        {
            squaresCovered.Sort();
            var i = 0;
            while (i < squaresCovered.Count-1)
            {
                if (squaresCovered[i] == squaresCovered[i + 1])
                {
                    squaresCovered.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Uses each square's stored variant as an index into the list for this type, so that list
        /// must hold at least ten entries. The alphas are pushed into the shared graphics object
        /// before each square is drawn, and an explosion, when given, is attached for every square.
        /// </summary>
        internal void Draw(Camera camera, Explosion optionalExplosion)
        {
            List<NebulaGraphics> list = FleetCombat.instance.nebulaGraphics[this.type];
            for (int i = 0; i < this.squaresCovered.Count; i++)
            {
                NebulaGraphics graph = list[this.graphicsSelection[i]];
                graph.UpdateAlpha(gasAlpha,dustAlpha);
                if (optionalExplosion!=null)
                {
                    graph.AttachExplosion(optionalExplosion);
                }
                graph.Draw(this, Shared.animTime, i, camera, this.squaresCovered[i]);
            }
        }
    }
}
