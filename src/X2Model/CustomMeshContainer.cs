using SlimDX.Direct3D9;

namespace Predestination.X2Model
{
    /// <summary>
    /// MeshData stores the data that makes up a mesh.  The MeshData can be
    /// either a normal list of faces and vertices, or a progressive mesh, 
    /// patch mesh, or PMesh (version 1.0 patch mesh).  MeshContainer 
    /// allows this to be stored in the Mesh member, and stores that mesh's 
    /// materials, adjacency array, and skin information (if it exists).
    /// </summary>
    public class CustomMeshContainer : MeshContainer
    {
        /// <summary>
        /// Adds no members; the mesh, materials, adjacency and skin data live in the MeshContainer
        /// base.
        /// </summary>
        public CustomMeshContainer()
        {

        }
    }
}
