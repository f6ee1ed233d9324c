/*
 * Keeps a list of Hex references and rotates them in place, so Hex objects that were passed to Add
 * change along with the list.
 */
namespace Predestination
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    public class HexList
    {
        List <Hex> hexList;

        public HexList()
        {
            this.hexList = new List<Hex>();
        }

        public void Add(Hex hex)
        {
            this.hexList.Add(hex);
        }

        public void Add(int X, int Y, int Z)
        {
            this.Add(new Hex(X, Y, Z));
        }

        /// <summary>
        /// Maps (X,Y,Z) to (-Z,-X,-Y); tmp keeps the old X because X is overwritten first. For
        /// example, (1,-1,0) becomes (0,-1,1), and six calls restore the start.
        /// </summary>
        public void RotateClockwise()
        {
            int tmp;
            foreach (Hex hex in this.hexList)
            {
                tmp = hex.X;
                hex.X = -hex.Z;
                hex.Z = -hex.Y;
                hex.Y = -tmp;
            }
        }

        /// <summary>
        /// Inverse of RotateClockwise, mapping (X,Y,Z) to (-Y,-Z,-X), so (0,-1,1) goes back to
        /// (1,-1,0).
        /// </summary>
        public void RotateCounterClockwise()
        {
            int tmp;
            foreach (Hex hex in this.hexList)
            {
                tmp = hex.X;
                hex.X = -hex.Y;
                hex.Y = -hex.Z;
                hex.Z = -tmp;
            }
        }

        public List <Int32> ConvertToArrayGrid(int numGridsX, Hex centerHex)
        {
            List <Int32> intList = new List<int>();
            foreach (Hex hex in this.hexList)
            {
                hex.TranslateBy(centerHex);
            }
            return null;
        }
    }
}
