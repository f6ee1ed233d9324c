// Stand-in for SlimDX (DirectX for Windows): only the Direct3D9 frame hierarchy types that
// src/X2Model's CustomFrame and CustomMeshContainer derive from, holding the frame transforms
// and mesh data that X2Model's ModelLoader reads from .x files (in MonoGame's vector types).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SlimDX.Direct3D9
{
    /// <summary>A named node of a mesh hierarchy with its sibling, first child and mesh container.</summary>
    public class Frame
    {
        public string Name { get; set; }
        public Frame Sibling { get; set; }
        public Frame FirstChild { get; set; }
        public MeshContainer MeshContainer { get; set; }
        public Matrix TransformationMatrix { get; set; } = Matrix.Identity;
    }

    /// <summary>The mesh data of a frame.</summary>
    public class MeshContainer
    {
        public string Name { get; set; }
        public MeshContainer NextMeshContainer { get; set; }
        /// <summary>Triangles as three indices into Vertices each; Attributes holds each triangle's index into Materials.</summary>
        public VertexPositionNormalTexture[] Vertices { get; set; }
        public int[] Indices { get; set; }
        public int[] Attributes { get; set; }
        public ExtendedMaterial[] Materials { get; set; }
    }

    /// <summary>A mesh material: colours, specular power and texture file (null when it has none).</summary>
    public class ExtendedMaterial
    {
        public Vector4 Diffuse;
        public float Power;
        public Vector3 Specular, Emissive;
        public string TextureFileName;
    }
}
