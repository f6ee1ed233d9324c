/*
 * Declares enumerations for six hex directions, mouse buttons, screen transitions, sprite blending
 * and save mode, several with explicitly pinned integer values.
 */
namespace Predestination
{
    public enum HexDirection
    {
        FORWARD = 0,
        FORWARD_PORT = 1,
        FORWARD_STARBOARD = 2,
        BACKWARD = 3,
        BACKWARD_PORT = 4,
        BACKWARD_STARBOARD = 5,
    }

    public enum MouseButton
    {
        LEFT = 0,
        RIGHT = 1,
        MIDDLE = 2,
    }

    public enum ScreenState
    {
        TransitionOn,
        TransitionOff,
        Active,
        Hidden,
        FadingFromBlack,
        FadingToBlack
    }

    public enum SpriteBlendMode
    {
        AlphaBlend,
        Additive,
        None
    }

    public enum SaveStateMode : int
    {
        /// <summary>
        /// Being zero, SaveState is what an uninitialized SaveStateMode field holds, not None.
        /// </summary>
        SaveState = 0,
        None = 1,
    }
}
