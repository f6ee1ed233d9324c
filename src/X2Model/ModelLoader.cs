/*
 * Reads a model in two passes that must run in order. ReadFrames splits the whole text into tokens
 * and walks them recursively through one Reader cursor, filling frames, meshes and a dictionary of
 * named materials that is shared across the whole file so later meshes can refer back to it.
 * BuildModel then walks the finished frames depth first on a graphics device, turning each frame
 * into a bone and each mesh container into GPU buffers and effects. Buffers and effects are handed
 * to the caller's callback to own, while textures stay in the shared cache until Exit empties it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SlimDX.Direct3D9;

namespace Predestination.X2Model
{
    /// <summary>
    /// Reads DirectX .x files in the text format into a hierarchy of CustomFrames holding
    /// CustomMeshContainers, and builds a MonoGame Model from that hierarchy: a bone per frame and
    /// a mesh per mesh container, with a BasicEffect mesh part per material. Coordinates are turned
    /// from DirectX's left-handed system into the right-handed one by negating Z. Textures named by
    /// materials are loaded once, shared by every model that names them, and released by Exit.
    /// </summary>
    public static class ModelLoader
    {
        /// <summary>
        /// Keyed by the full texture path, ignoring case, so two materials that name the same file
        /// through one folder get the same Texture2D.
        /// </summary>
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the frames and meshes of a text .x file. The returned root frame holds the file's
        /// top-level frames as children and any top-level meshes as its own.
        /// </summary>
        public static CustomFrame ReadFrames(string fileName)
        {
            string text = File.ReadAllText(fileName);
            // The 16-character header holds the format tag at offset 8; the length test comes
            // before Substring so a short file is rejected rather than throwing
            // ArgumentOutOfRangeException.
            if (!text.StartsWith("xof ") || text.Length < 16 || text.Substring(8, 3) != "txt")
                throw new InvalidDataException(fileName + " is not a text .x file");
            // Tokens are quoted strings, braces, or runs of anything but whitespace, semicolons,
            // commas, braces and quotes, so list separators vanish and "1.0;2.0;" yields "1.0" and
            // "2.0"; comment matches are taken whole and then filtered out.
            List<string> tokens = Regex.Matches(text.Substring(16), "\"[^\"]*\"|//[^\n]*|#[^\n]*|[{}]|[^\\s;,{}\"]+")
                .Cast<Match>().Select(m => m.Value).Where(s => !s.StartsWith("//") && !s.StartsWith("#")).ToList();
            var reader = new Reader { Tokens = tokens };
            var root = new CustomFrame("");
            // The root is read like a frame body that has no closing brace, so top-level objects
            // land on it; the material dictionary lives for this one file only.
            ReadFrameBody(reader, root, new Dictionary<string, ExtendedMaterial>());
            return root;
        }

        /// <summary>
        /// Builds a Model from a frame hierarchy. Textures are looked up relative to folder. Each
        /// vertex buffer, index buffer and effect made is passed to recordDisposableObject.
        /// </summary>
        public static Model BuildModel(GraphicsDevice device, CustomFrame root, string folder, Action<IDisposable> recordDisposableObject)
        {
            var bones = new List<ModelBone>();
            var meshes = new List<ModelMesh>();
            AddBone(device, root, null, folder, bones, meshes, recordDisposableObject);
            // AddBone adds a parent before any of its children, so the frame passed in is always
            // bone 0.
            return new Model(device, bones, meshes) { Root = bones[0] };
        }

        /// <summary>
        /// Releases the textures that loaded models' materials share. Called when the game quits.
        /// </summary>
        public static void Exit()
        {
            // Taken so a release cannot run while LoadTexture is filling the cache.
            lock (textures)
            {
                foreach (Texture2D texture in textures.Values)
                    texture.Dispose();
                textures.Clear();
            }
        }

        class Reader
        {
            public List<string> Tokens;
            public int Position;

            /// <summary>
            /// A closing brace ends the current object's children; reaching the end of the tokens
            /// ends the root.
            /// </summary>
            public bool AtEnd { get { return Position >= Tokens.Count || Tokens[Position] == "}"; } }
            public string Next() { return Tokens[Position++]; }
            public int Int() { return int.Parse(Next(), CultureInfo.InvariantCulture); }
            public float Float() { return float.Parse(Next(), CultureInfo.InvariantCulture); }
            /// <summary>
            /// Only positions and normals pass true; colours read through this keep their third
            /// component as written.
            /// </summary>
            public Vector3 Vector(bool flipZ) { float x = Float(), y = Float(), z = Float(); return new Vector3(x, y, flipZ ? -z : z); }

            /// <summary>Reads a data object's type, name and "{"; a reference "{ name }" returns "{".</summary>
            public string Open(out string name)
            {
                string type = Next();
                // A reference "{ name }" has the name where an opening brace would be, so the
                // following Next consumes its closing brace and the reference is read completely
                // here.
                name = Tokens[Position] == "{" ? null : Next();
                Next();
                return type;
            }

            /// <summary>
            /// Consumes exactly one token, the closing brace of the current object, without
            /// checking it.
            /// </summary>
            public void Close() { Next(); }

            /// <summary>Skips the rest of an object, up to and including its closing brace.</summary>
            public void Skip()
            {
                // Starts at depth 1 because Open has already consumed the opening brace.
                for (int depth = 1; depth > 0; )
                {
                    string token = Next();
                    depth += token == "{" ? 1 : token == "}" ? -1 : 0;
                }
            }

            /// <summary>
            /// A face list is a count, then for each face its corner count and corner indices, so
            /// "2 3 0 1 2 4 0 2 3 4" gives one triangle and one quad.
            /// </summary>
            public int[][] Faces()
            {
                var faces = new int[Int()][];
                for (int f = 0; f < faces.Length; f++)
                {
                    faces[f] = new int[Int()];
                    for (int k = 0; k < faces[f].Length; k++)
                        faces[f][k] = Int();
                }
                return faces;
            }
        }

        /// <summary>
        /// Reads child objects until this frame's closing brace; siblings are chained in file order
        /// through FirstChild and Sibling.
        /// </summary>
        static void ReadFrameBody(Reader reader, CustomFrame frame, Dictionary<string, ExtendedMaterial> materials)
        {
            Frame lastChild = null;
            MeshContainer lastMesh = null;
            while (!reader.AtEnd)
            {
                string name;
                switch (reader.Open(out name))
                {
                    case "Frame":
                        var child = new CustomFrame(name ?? "");
                        ReadFrameBody(reader, child, materials);
                        if (lastChild == null) frame.FirstChild = child; else lastChild.Sibling = child;
                        lastChild = child;
                        break;
                    case "FrameTransformMatrix":
                        var m = new float[16];
                        for (int i = 0; i < 16; i++)
                            m[i] = reader.Float();
                        // Negating Z on both sides negates the elements with exactly one index of 3.
                        frame.TransformationMatrix = new Matrix(m[0], m[1], -m[2], m[3], m[4], m[5], -m[6], m[7],
                            -m[8], -m[9], m[10], -m[11], m[12], m[13], -m[14], m[15]);
                        // Consumes the closing brace after the sixteen floats.
                        reader.Close();
                        break;
                    case "Mesh":
                        MeshContainer mesh = ReadMesh(reader, name, materials);
                        // Several meshes in one frame form a chain through NextMeshContainer, in
                        // file order.
                        if (lastMesh == null) frame.MeshContainer = mesh; else lastMesh.NextMeshContainer = mesh;
                        lastMesh = mesh;
                        break;
                    case "Material":
                        // Stored for later references; a second material with the same name
                        // replaces the first, and unnamed ones share the key "".
                        materials[name ?? ""] = ReadMaterial(reader);
                        break;
                    // A reference at frame level is already fully consumed by Open and is ignored.
                    case "{":
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Nested frames end on their closing brace, which is consumed here; the root ends at
            // the end of the tokens, where there is nothing to consume.
            if (reader.Position < reader.Tokens.Count)
                reader.Close();
        }

        static CustomMeshContainer ReadMesh(Reader reader, string name, Dictionary<string, ExtendedMaterial> namedMaterials)
        {
            // Positions come first in a .x Mesh, then faces, then the optional child objects read
            // in the loop below.
            var positions = new Vector3[reader.Int()];
            for (int i = 0; i < positions.Length; i++)
                positions[i] = reader.Vector(true);
            int[][] faces = reader.Faces();
            Vector3[] normals = null;
            int[][] normalFaces = faces;
            // Texture coordinates are indexed like positions, and positions without any stay at
            // (0, 0).
            var uvs = new Vector2[positions.Length];
            // Without a MeshMaterialList every face gets material 0.
            int[] faceMaterials = new int[1];
            var materials = new List<ExtendedMaterial>();
            while (!reader.AtEnd)
            {
                string ignored;
                switch (reader.Open(out ignored))
                {
                    case "MeshNormals":
                        normals = new Vector3[reader.Int()];
                        for (int i = 0; i < normals.Length; i++)
                            normals[i] = reader.Vector(true);
                        // Normal faces give, for each position face, the normal index of each
                        // corner, so the two face lists must line up corner for corner.
                        normalFaces = reader.Faces();
                        reader.Close();
                        break;
                    case "MeshTextureCoords":
                        int count = reader.Int();
                        for (int i = 0; i < count; i++)
                            uvs[i] = new Vector2(reader.Float(), reader.Float());
                        reader.Close();
                        break;
                    case "MeshMaterialList":
                        // The material count is skipped; the materials actually read below set the
                        // count that is used.
                        reader.Int();
                        faceMaterials = new int[reader.Int()];
                        for (int i = 0; i < faceMaterials.Length; i++)
                            faceMaterials[i] = reader.Int();
                        while (!reader.AtEnd)
                        {
                            string materialName;
                            string type = reader.Open(out materialName);
                            // A reference must name a Material read earlier at frame level, or the
                            // dictionary lookup throws KeyNotFoundException.
                            if (type == "{") materials.Add(namedMaterials[materialName]);
                            else if (type == "Material") materials.Add(ReadMaterial(reader));
                            else reader.Skip();
                        }
                        reader.Close();
                        break;
                    case "{":
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Closes the Mesh object itself.
            reader.Close();

            // Without MeshNormals each vertex gets the average of its faces' normals.
            if (normals == null)
            {
                normals = new Vector3[positions.Length];
                foreach (int[] face in faces)
                    for (int k = 2; k < face.Length; k++)
                    {
                        // The cross product is not normalised, so larger triangles weigh more in
                        // the average; the operand order sets which side the normal faces.
                        Vector3 n = Vector3.Cross(positions[face[k]] - positions[face[0]], positions[face[k - 1]] - positions[face[0]]);
                        normals[face[0]] += n; normals[face[k - 1]] += n; normals[face[k]] += n;
                    }
                // A vertex used by no face, or only by degenerate ones, keeps a zero normal, since
                // normalising zero gives NaN.
                for (int i = 0; i < normals.Length; i++)
                    if (normals[i] != Vector3.Zero) normals[i].Normalize();
            }

            // Faces with more than three corners become fans of triangles; a vertex is made for
            // each distinct pair of position and normal.
            var vertices = new List<VertexPositionNormalTexture>();
            var vertexIndex = new Dictionary<long, int>();
            var indices = new List<int>();
            var attributes = new List<int>();
            for (int f = 0; f < faces.Length; f++)
                for (int k = 2; k < faces[f].Length; k++)
                {
                    // Corners 0, k-1 and k fan the face, so a quad a, b, c, d gives triangles (a,
                    // b, c) and (a, c, d).
                    foreach (int corner in new[] { 0, k - 1, k })
                    {
                        int p = faces[f][corner], n = normalFaces[f][corner], v;
                        // Position index in the high 32 bits, normal index in the low; the cast to
                        // uint stops a sign extension from spilling into the high half, so
                        // position 3 with normal 5 is key 0x0000000300000005.
                        long key = ((long)p << 32) | (uint)n;
                        if (!vertexIndex.TryGetValue(key, out v))
                        {
                            vertexIndex[key] = v = vertices.Count;
                            // Texture coordinates follow the position index, so one position seen
                            // with two normals becomes two vertices with the same coordinates.
                            vertices.Add(new VertexPositionNormalTexture(positions[p], normals[n], uvs[p]));
                        }
                        indices.Add(v);
                    }
                    // One attribute per triangle, so triangle t's indices sit at t * 3, which
                    // BuildMesh relies on; faces past the end of the material list take its last
                    // entry.
                    attributes.Add(faceMaterials[Math.Min(f, faceMaterials.Length - 1)]);
                }
            return new CustomMeshContainer
            {
                Name = name,
                Vertices = vertices.ToArray(),
                Indices = indices.ToArray(),
                Attributes = attributes.ToArray(),
                Materials = materials.ToArray()
            };
        }

        static ExtendedMaterial ReadMaterial(Reader reader)
        {
            // Initialisers run in order, matching the .x layout of a face colour in RGBA, a power,
            // then specular and emissive RGB.
            var material = new ExtendedMaterial
            {
                Diffuse = new Vector4(reader.Float(), reader.Float(), reader.Float(), reader.Float()),
                Power = reader.Float(),
                Specular = reader.Vector(false),
                Emissive = reader.Vector(false)
            };
            while (!reader.AtEnd)
            {
                string ignored;
                if (reader.Open(out ignored).Equals("TextureFilename", StringComparison.OrdinalIgnoreCase))
                {
                    // Quotes are removed here and the name's backslashes are converted only when
                    // the path is built in CreateEffect.
                    material.TextureFileName = reader.Next().Trim('"');
                    reader.Close();
                }
                else
                    reader.Skip();
            }
            // Closes the Material object.
            reader.Close();
            return material;
        }

        static void AddBone(GraphicsDevice device, Frame frame, ModelBone parent, string folder, List<ModelBone> bones, List<ModelMesh> meshes, Action<IDisposable> recordDisposableObject)
        {
            // The index is the bone's position in the list, which AddBone fills in pre-order.
            var bone = new ModelBone { Name = frame.Name, Index = bones.Count, Parent = parent, Transform = frame.TransformationMatrix };
            bones.Add(bone);
            if (parent != null)
                parent.AddChild(bone);
            for (MeshContainer container = frame.MeshContainer; container != null; container = container.NextMeshContainer)
            {
                ModelMesh mesh = BuildMesh(device, container, folder, recordDisposableObject);
                mesh.ParentBone = bone;
                bone.AddMesh(mesh);
                meshes.Add(mesh);
            }
            // Recursion goes depth first, so all of a frame's descendants are numbered before its
            // next sibling.
            for (Frame child = frame.FirstChild; child != null; child = child.Sibling)
                AddBone(device, child, bone, folder, bones, meshes, recordDisposableObject);
        }

        /// <summary>
        /// One vertex buffer and one index buffer per mesh; the triangles are grouped by material
        /// into one mesh part each, drawn with a BasicEffect made from that material.
        /// </summary>
        static ModelMesh BuildMesh(GraphicsDevice device, MeshContainer container, string folder, Action<IDisposable> recordDisposableObject)
        {
            var vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), container.Vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(container.Vertices);
            recordDisposableObject(vertexBuffer);

            var parts = new List<ModelMeshPart>();
            var effects = new List<BasicEffect>();
            var sorted = new List<int>();
            // At least one pass runs, so a mesh with no materials still gets a part for attribute
            // 0, drawn with a default effect.
            for (int m = 0; m < Math.Max(1, container.Materials.Length); m++)
            {
                int start = sorted.Count;
                for (int t = 0; t < container.Attributes.Length; t++)
                    if (container.Attributes[t] == m)
                        sorted.AddRange(new ArraySegment<int>(container.Indices, t * 3, 3));
                // A material no triangle uses adds neither a part nor an effect, which keeps parts
                // and effects aligned by position.
                if (sorted.Count == start)
                    continue;
                // With attributes {1, 0, 1}, material 0 gets triangle 1 at StartIndex 0 with one
                // primitive, and material 1 gets triangles 0 and 2 at StartIndex 3 with two.
                parts.Add(new ModelMeshPart { VertexBuffer = vertexBuffer, NumVertices = container.Vertices.Length, StartIndex = start, PrimitiveCount = (sorted.Count - start) / 3 });
                effects.Add(CreateEffect(device, m < container.Materials.Length ? container.Materials[m] : null, folder));
            }

            // Vertex indices run from 0 to the vertex count minus one, so up to 65535 vertices fit
            // in 16-bit indices.
            bool small = container.Vertices.Length <= ushort.MaxValue;
            var indexBuffer = new IndexBuffer(device, small ? IndexElementSize.SixteenBits : IndexElementSize.ThirtyTwoBits, sorted.Count, BufferUsage.WriteOnly);
            if (small)
                indexBuffer.SetData(sorted.Select(i => (ushort)i).ToArray());
            else
                indexBuffer.SetData(sorted.ToArray());
            recordDisposableObject(indexBuffer);

            var mesh = new ModelMesh(device, parts)
            {
                Name = container.Name,
                BoundingSphere = BoundingSphere.CreateFromBoundingBox(BoundingBox.CreateFromPoints(container.Vertices.Select(v => v.Position)))
            };
            // The index buffer is attached only here because the grouped index list is complete
            // only after the material loop.
            for (int i = 0; i < parts.Count; i++)
            {
                parts[i].IndexBuffer = indexBuffer;
                parts[i].Effect = effects[i];
                recordDisposableObject(effects[i]);
            }
            return mesh;
        }

        static BasicEffect CreateEffect(GraphicsDevice device, ExtendedMaterial material, string folder)
        {
            var effect = new BasicEffect(device);
            // A null material yields BasicEffect's default colours and no texture.
            if (material == null)
                return effect;
            effect.DiffuseColor = new Vector3(material.Diffuse.X, material.Diffuse.Y, material.Diffuse.Z);
            // The diffuse alpha becomes the effect's overall alpha.
            effect.Alpha = material.Diffuse.W;
            effect.SpecularPower = material.Power;
            effect.SpecularColor = material.Specular;
            effect.EmissiveColor = material.Emissive;
            if (material.TextureFileName != null)
            {
                // Backslashes become slashes so a name written as a Windows path combines with the
                // model's folder.
                effect.Texture = LoadTexture(device, Path.Combine(folder, material.TextureFileName.Replace('\\', '/')));
                effect.TextureEnabled = true;
            }
            return effect;
        }

        static Texture2D LoadTexture(GraphicsDevice device, string fileName)
        {
            lock (textures)
            {
                Texture2D texture;
                // The file is read and the texture created only on the first request for a path,
                // and later requests share that texture.
                if (!textures.TryGetValue(fileName, out texture))
                    using (Stream stream = File.OpenRead(fileName))
                        textures[fileName] = texture = Texture2D.FromStream(device, stream);
                return texture;
            }
        }
    }
}
