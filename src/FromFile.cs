/*
 * Loads a texture from a file path: opens a read-only stream, decodes it on Shared.Device, then
 * disposes the stream.
 */
namespace Predestination
{
    using System.IO;

    using Microsoft.Xna.Framework.Graphics;

    public static class FromFile
    {
        public static Texture2D Tex2D(string filepath)
        {
            var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
            var texture = Texture2D.FromStream(Shared.Device, stream);
            stream.Dispose();
            return texture;
        }
    }
}
