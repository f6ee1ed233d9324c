/*
 * Three lifecycle states for a tracked asset; an uninitialized value reads as Active, the first
 * member.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination.ContentTracker
{
    public enum AssetStatus
    {
        Active,
        Loading,
        Disposed
    }
}
