/*
 * A mutable three-integer coordinate; TranslateBy adds another Hex's components in place, so every
 * holder of the same instance sees the change.
 */
namespace Predestination
{
    using Microsoft.Xna.Framework;

    public class Hex
    {
        public int X, Y, Z;

        public Hex(int X, int Y, int Z)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        public void TranslateBy(Hex coords)
        {
            this.X += coords.X;
            this.Y += coords.Y;
            this.Z += coords.Z;
        }
    }
}
