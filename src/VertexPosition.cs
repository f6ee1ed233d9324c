using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Struct representing a 3d triange's vertex position
    /// </summary>
    public struct VertexPosition
    {
        /// <summary>
        /// The only field, so the memory layout is one Vector3 at offset 0, which is what
        /// VertexElements declares.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The parameter shares the field's name, so the assignment needs this. to reach the field.
        /// </summary>
        public VertexPosition(Vector3 Position)
        {
            // Keep SizeInBytes and VertexElements in step with the fields if any field is added.
            this.Position = Position;
        }

        /// <summary>
        /// Elements of the vertex
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(0, VertexElementFormat.Vector3,
                    VertexElementUsage.Position, 0),
            };

        /// <summary>
        /// Size, in bytes, of the vertex
        /// </summary>
        public static readonly int SizeInBytes = sizeof(float) * 3; //12 bytes

        /// <summary>
        /// Returns the vertex elements and declaration to manage it
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
    }
}
