/*
 * Describes a point-sprite vertex for the graphics device: a position, a color stored as four
 * floats, a point size, and four texture floats that carry UV plus two extra per-vertex values.
 */
using System;
using System.Linq;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Predestination
{
	public struct VertexPositionColorSizeTexture
	{
		public Vector3 position;
		public Vector4 color;
		public float pointSize;
		public Vector4 texCoords;

		public VertexPositionColorSizeTexture(Vector3 position, Color color, float pointSize, float sequence, float number, Vector2 texCoords)
		{
			this.position = position;
			this.color = color.ToVector4();
			this.pointSize = pointSize;
			// Sequence and number go in Z and W, so they travel in texture coordinate 0 alongside
			// UV.
			this.texCoords = new Vector4(texCoords.X, texCoords.Y, sequence, number);
		}

		/// <summary>
		/// The offsets follow the field order: 3 floats for position give 12, plus 16 bytes of
		/// color gives 28, plus 4 bytes of size gives 32.
		/// </summary>
		public static readonly VertexElement[] VertexElements = new[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
			new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.PointSize, 0),
			new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0)
		};

		/// <summary>
		/// This equals the last offset, 32, plus 16 bytes for the texture Vector4.
		/// </summary>
		public static readonly int SizeInBytes = 48;

		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
	}
}
