/*
 * Defines a point-sprite vertex and the XNA vertex declaration that describes its memory layout to
 * the graphics device, so buffers of these structs can feed position, color, point size and a
 * packed texture/sequence vector to a shader. The byte offsets and the size are worked out by hand
 * from float counts, so they must match the field order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    public struct VertexBillboard
    {
        // 48 byte vertex describes all possible values to display sprite. Use shader to discard unused data.
        public Vector3 position;
        public Vector4 color;
        public float pointSize;
        public Vector4 texCoords; // x/y offset tu/tv scale, sequence, number

        /// <summary>
        /// Packs the two texture values into X/Y and the sequence and number into Z/W. For example,
        /// (0.5, 0.25) with sequence 3 and number 7 is stored as (0.5, 0.25, 3, 7).
        /// </summary>
        public VertexBillboard(Vector3 position, Vector4 colorin, float pointSize, float sequence, float number, Vector2 texCoords) {
            this.position = position;
            this.color = colorin;
            this.pointSize = pointSize;
            this.texCoords = new Vector4(texCoords.X, texCoords.Y, sequence, number);
        }

        /// <summary>
        /// Byte offsets 0, 12, 28 and 32 come from the field order: 3 floats, then 4, then 1, then
        /// 4.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
            {
                new VertexElement(offset: 0, elementFormat: VertexElementFormat.Vector3, elementUsage: VertexElementUsage.Position, usageIndex: 0),
                new VertexElement(offset: 3 * 4, elementFormat: VertexElementFormat.Vector4, elementUsage: VertexElementUsage.Color, usageIndex: 0),
                new VertexElement(offset: 7 * 4, elementFormat: VertexElementFormat.Single, elementUsage: VertexElementUsage.PointSize, usageIndex: 0),
                new VertexElement(offset: 8 * 4, elementFormat: VertexElementFormat.Vector4, elementUsage: VertexElementUsage.TextureCoordinate, usageIndex: 0)
            };

        /// <summary>
        /// Evaluates to 12 + 16 + 4 + 16 = 48.
        /// </summary>
        public static readonly int SizeInBytes = sizeof(float) * 3
            + sizeof(float) * 4 + sizeof(float) * 1
            + sizeof(float) * 4;

        /// <summary>
        /// Static initializers run in the order they are written, so VertexElements is already
        /// filled when this line reads it.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
    }
}
