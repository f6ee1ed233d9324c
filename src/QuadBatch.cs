/*
 * Builds and draws a batch of textured quads in 3D through one shared BasicEffect. AddQuad stores
 * each quad's geometry in parallel lists, sizing it from the texture's pixel dimensions.
 * RegenerateVertices turns those lists into vertex and index arrays, which Draw submits as
 * triangles. Initialise must run before any Draw. SetQuad edits the generated vertices directly,
 * so a later RegenerateVertices replaces those edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
    /// <summary>
    /// Being a struct, a copy shares the same lists, but RegenerateVertices on a copy replaces only
    /// that copy's arrays.
    /// </summary>
    public struct QuadBatch
    {
        /// <summary>
        /// Shared by every batch; Draw resets texture, alpha and matrices on each call, but
        /// EmissiveColor set by the coloured overload stays for later plain Draw calls.
        /// </summary>
        static BasicEffect quadEffect;
        /// <summary>
        /// Parallel lists indexed by quad: AddQuad appends one entry to each list and DeleteOneQuad
        /// removes index 0 from each.
        /// </summary>
        public List<Vector3> Origin, UpperLeft, LowerLeft, UpperRight, LowerRight, Normal;
        public List<Color> Colour;
        public List<Vector3> Up;
        public List<Vector3> Left;
        [NonSerialized] public Texture2D texture;
        /// <summary>
        /// Four vertices and six indexes per quad, filled only by RegenerateVertices.
        /// </summary>
        VertexPositionColorTexture[] Vertices;
        int[] Indexes;
        public float Alpha;

        public QuadBatch(Texture2D texture, float alpha)
        {
            this.texture=texture;
            Vertices=new VertexPositionColorTexture[0];
            Indexes=new int[0];
            Origin=new List<Vector3>();
            Normal=new List<Vector3>();
            Colour=new List<Color>();
            Up=new List<Vector3>();
            Alpha=alpha;
            Left=new List<Vector3>();
            UpperLeft=new List<Vector3>();
            UpperRight=new List<Vector3>();
            LowerLeft=new List<Vector3>();
            LowerRight=new List<Vector3>();
        }

        public static void Initialise()
        {
            quadEffect=new Microsoft.Xna.Framework.Graphics.BasicEffect(Shared.Device);
            quadEffect.TextureEnabled=true;
            quadEffect.VertexColorEnabled=true;
            quadEffect.SpecularColor=new Vector3(0, 0, 0);
            quadEffect.DiffuseColor=new Vector3(0, 0, 0);
            // Zero diffuse and specular with white emissive give a white material, so output is
            // the texel times the vertex colour.
            quadEffect.EmissiveColor=new Vector3(1, 1, 1);
        }

        public void Draw(Matrix World, Matrix View, Matrix Projection, Vector3 Colour)
        {
            quadEffect.Texture=texture;
            quadEffect.EmissiveColor=Colour;
            Draw(World, View, Projection);
        }

        public void Draw(Matrix World, Matrix View, Matrix Projection)
        {
            // Fewer than four vertices means no quad has been generated yet.
            if(Vertices.Length<4)
                return;
            quadEffect.World=World;
            quadEffect.Alpha=Alpha;
            quadEffect.View=View;
            quadEffect.Projection=Projection;
            quadEffect.Texture=texture;
            quadEffect.CurrentTechnique.Passes[0].Apply();
            // Each quad has six indexes, so three quads give 18 indexes and six triangles.
            Shared.Device.DrawUserIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, Vertices, 0, Vertices.Length, Indexes, 0, Indexes.Length/3);
        }

        // Creates a quad from an origin (the center of the quad), a normal that
        // the quad will face (a vector that is orthogonal to the quad's plane)
        // and an 'up' vector (orthogonal to the normal, provides the orientation
        // for the quad). Another positional pair of coordinates is calculated, 
        // giving a set of four coordinates that define the quad's position in 3D space.
        public void AddQuad(Vector3 origin, Vector3 normal, Vector3 up)
        {
            Origin.Add(origin);
            Normal.Add(normal);
            Up.Add(up);
            // For normal (0,0,1) and up (0,1,0) the cross product gives left = (-1,0,0).
            Vector3 left=Vector3.Cross(normal, up);
            // With a 64x32 texture at the origin and unit vectors, upperCenter is (0,16,0),
            // upperLeft (32,16,0) and lowerLeft (32,-16,0). Sizes scale with the lengths of up and
            // left.
            Vector3 upperCenter=(up*(float)texture.Height/2)+origin;
            Vector3 upperLeft=upperCenter+(left*(float)texture.Width/2);
            Vector3 upperRight=upperCenter-(left*(float)texture.Width/2);
            Vector3 lowerLeft=upperLeft-(up*texture.Height);
            Vector3 lowerRight=upperRight-(up*texture.Height);
            Left.Add(left);
            UpperLeft.Add(upperLeft);
            UpperRight.Add(upperRight);
            LowerLeft.Add(lowerLeft);
            LowerRight.Add(lowerRight);
            // The default colour is read only when RegenerateVertices builds the vertices.
            Colour.Add(Color.White);
        }

        public void SetQuad(int whichQuad, Vector3 topLeft, Vector3 topRight,
            Vector3 bottomLeft, Vector3 bottomRight, Color colour, bool terminal)
        {
            // Quad 2 needs vertex 11, so the array must hold at least 12 vertices; otherwise the
            // call does nothing.
            if(Vertices.Length<=3+whichQuad*4)
                return;
            // Texture coordinates already in these slots are kept; only position and colour
            // change.
            Vertices[whichQuad*4].Position=topLeft;
            Vertices[1+whichQuad*4].Position=topRight;
            Vertices[2+whichQuad*4].Position=bottomLeft;
            Vertices[3+whichQuad*4].Position=bottomRight;
            Vertices[whichQuad*4].Color=colour;
            Vertices[1+whichQuad*4].Color=colour;
            Vertices[2+whichQuad*4].Color=colour;
            Vertices[3+whichQuad*4].Color=colour;
            // A terminal quad has zero alpha on slots 0 and 2, so that edge fades out.
            if(terminal)
            {
                Vertices[whichQuad*4].Color.A=0;
                Vertices[2+whichQuad*4].Color.A=0;
            }
        }

        // Reappends vetices for each quad in the QuadBatch
        public void RegenerateVertices()
        {
            // Rebuilt entirely from the lists, discarding any changes made by SetQuad.
            Vertices=new VertexPositionColorTexture[4*UpperLeft.Count];
            Indexes=new int[6*UpperLeft.Count];
            for(int i=0;i<UpperLeft.Count;i++)
            {
                Vector2 uv=new Vector2(0, 0);
                Vector2 Uv=new Vector2(1, 0);
                Vector2 uV=new Vector2(0, 1);
                Vector2 UV=new Vector2(1, 1);
                // The vertex order is lower-left, upper-left, lower-right, upper-right, with V = 1
                // along the bottom edge.
                Vertices[i*4].Position=LowerLeft[i];
                Vertices[i*4].TextureCoordinate=uV;
                Vertices[1+i*4].Position=UpperLeft[i];
                Vertices[1+i*4].TextureCoordinate=uv;
                Vertices[2+i*4].Position=LowerRight[i];
                Vertices[2+i*4].TextureCoordinate=UV;
                Vertices[3+i*4].Position=UpperRight[i];
                Vertices[3+i*4].TextureCoordinate=Uv;
                Vertices[i*4].Color=Colour[i];
                Vertices[1+i*4].Color=Colour[i];
                Vertices[2+i*4].Color=Colour[i];
                Vertices[3+i*4].Color=Colour[i];
                // Each quad has two triangles, (0,1,2) and (2,1,3); quad 1 uses vertices 4 to 7
                // through indexes 6 to 11.
                Indexes[0+i*6]=0+i*4;
                Indexes[1+i*6]=1+i*4;
                Indexes[2+i*6]=2+i*4;
                Indexes[3+i*6]=2+i*4;
                Indexes[4+i*6]=1+i*4;
                Indexes[5+i*6]=3+i*4;
            }
        }

        /// <summary>
        /// Removes the oldest quad from the lists only; the drawn vertices stay until
        /// RegenerateVertices. On an empty batch, RemoveAt(0) throws ArgumentOutOfRangeException.
        /// </summary>
        internal void DeleteOneQuad()
        {
            Origin.RemoveAt(0);
            Normal.RemoveAt(0);
            Up.RemoveAt(0);
            Left.RemoveAt(0);
            UpperLeft.RemoveAt(0);
            UpperRight.RemoveAt(0);
            LowerLeft.RemoveAt(0);
            LowerRight.RemoveAt(0);
            Colour.RemoveAt(0);
        }
    }
}
