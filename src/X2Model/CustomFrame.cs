using System;
using SlimDX.Direct3D9;

namespace Predestination.X2Model
{
    /// <summary>
    /// Frames are the objects that comprise the hierarchy of a mesh.  Every
    /// frame in a mesh file can have a MeshContainer, which contains the actual
    /// mesh data.  If a frame does have a MeshContainer, the meshcontainer
    /// contains the link to the frame's bone information.
    /// </summary>
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Only Name is set; the rest of the Frame is left as its base constructor leaves it.
        /// </summary>
        public CustomFrame(String name)
        {
            Name = name;
        }
    }
}
