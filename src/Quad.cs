/*
 * Builds a textured rectangle in 3D from an origin, facing normal, up direction and size. It
 * stores the four corners and a four-vertex array, and draws the rectangle as two indexed
 * triangles through one BasicEffect and one index list that every Quad shares. Initialise must run
 * once, after Shared.Device exists and before any Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Wrapper around some basic vertex and effect set-up code for rendering a quad in 3D.
    /// </summary>
    public struct Quad
    {
        /// <summary>
        /// Shared by all quads, so a colour set by the four-argument Draw stays in effect for later
        /// calls that pass no colour.
        /// </summary>
        private static BasicEffect quadEffect;
        private static int[] Indexes;

        public Vector3 Origin, UpperLeft, LowerLeft, UpperRight, LowerRight, Normal, Up, Left;
        /// <summary>
        /// An array reference, so copies of this struct share one vertex array, and SetCorners on
        /// any copy moves the vertices for all of them.
        /// </summary>
        VertexPositionNormalTexture[] Vertices;
        public float Alpha;

        [NonSerialized]
        Texture2D texture;

        public Quad(float width, float height, Texture2D texture, float alpha)
            : this(Vector3.Zero, Vector3.Up, Vector3.Forward, width, height, texture, alpha)
        {
        }

        public Quad(Vector3 origin, Vector3 normal, Vector3 up, float width, float height, Texture2D texture, float alpha)
        {
            Vertices = new VertexPositionNormalTexture[4];
            Origin = origin;
            Normal = normal;
            Up = up;
            Alpha = alpha;
            this.texture = texture;
            // With the short constructor's defaults, normal Up crossed with up Forward gives Left
            // as (-1,0,0). A 2 by 4 quad at the origin then has its upper corners at (-1,0,-2) and
            // (1,0,-2) and its lower corners at (-1,0,2) and (1,0,2).
            Left = Vector3.Cross(normal, Up);
            Vector3 uppercenter = (Up * height / 2) + origin;
            UpperLeft = uppercenter + (Left * width / 2);
            UpperRight = uppercenter - (Left * width / 2);
            LowerLeft = UpperLeft - (Up * height);
            LowerRight = UpperRight - (Up * height);
        
            FillVertices();
        }

        public static void Initialise()
        {
            // Vertices 0-1-2 form the lower-left, upper-left, lower-right triangle, and 2-1-3 form
            // the lower-right, upper-left, upper-right triangle.
            Indexes = new int[6];
            Indexes[0] = 0;
            Indexes[1] = 1;
            Indexes[2] = 2;
            Indexes[3] = 2;
            Indexes[4] = 1;
            Indexes[5] = 3;
            quadEffect = new BasicEffect(Shared.Device);
            quadEffect.TextureEnabled = true;
            quadEffect.SpecularColor = new Vector3(0, 0, 0);
            quadEffect.DiffuseColor = new Vector3(0, 0, 0);
            quadEffect.EmissiveColor = new Vector3(1, 1, 1);
        }

        public void Draw(Matrix World, Matrix View, Matrix Projection, Vector3 Colour)
        {
            quadEffect.EmissiveColor = Colour;
            Draw(World, View, Projection);
        }

        public void Draw(Matrix World, Matrix View, Matrix Projection)
        {
            quadEffect.World = World;
            quadEffect.View = View;
            quadEffect.Projection = Projection;
            quadEffect.Alpha = this.Alpha;
            quadEffect.Texture = texture;
            
            quadEffect.CurrentTechnique.Passes[0].Apply();
            // Draws straight from the array each time, so corner changes appear on the next draw.
            Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Vertices, 0, 4, Indexes, 0, 2);


        }
        /// <summary>
        /// Changes the corner vertices.
        /// </summary>

        public void SetCorners(Vector3 x, Vector3 y, Vector3 z, Vector3 w)
        {
            // Slots follow vertex order: lower-left, upper-left, lower-right, upper-right.
            // Normals, texture coordinates and the corner fields stay unchanged.
            Vertices[0].Position = x;
            Vertices[1].Position = y;
            Vertices[2].Position = z;
            Vertices[3].Position = w;
        }
        private void FillVertices()
        {
            Vector2 textureLowerLeft = new Vector2(0.0f, 0.0f);
            Vector2 textureLowerRight = new Vector2(1.0f, 0.0f);
            Vector2 textureUpperLeft = new Vector2(0.0f, 1.0f);
            Vector2 textureUpperRight = new Vector2(1.0f, 1.0f);

            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].Normal = Normal;
            }

            // Set the position and texture coordinate for each vertex.
            Vertices[0].Position = LowerLeft;
            // Lower corners take V = 1 and upper corners take V = 0, so the texture's top row
            // lands on the upper edge.
            Vertices[0].TextureCoordinate = textureUpperLeft;
            Vertices[1].Position = UpperLeft;
            Vertices[1].TextureCoordinate = textureLowerLeft;
            Vertices[2].Position = LowerRight;
            Vertices[2].TextureCoordinate = textureUpperRight;
            Vertices[3].Position = UpperRight;
            Vertices[3].TextureCoordinate = textureLowerRight;
        }
    }
}
