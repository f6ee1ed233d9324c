/*
 * Named translucent colour constants, each built from float RGBA channels between 0 and 1, with
 * alpha no higher than 0.5.
 */
namespace Predestination
{
    using Microsoft.Xna.Framework;

    public class HexColours
    {
        /// <summary>
        /// These fields are public static but not readonly, so assigning one changes it for every
        /// user; Color is a struct, so readers get their own copy.
        /// </summary>
        public static Color INVISIBLE = new Color(0, 0, 0, 0);
        public static Color HEX_CENTER_BUILDING_RESERVED = new Color(.125f, .125f, .125f, .25f);
        public static Color HEX_CENTER_BUILDING_BLUEPRINT = new Color(.5f, .5f, .75f, .25f);
        public static Color HEX_CENTER_BUILDING_LOCKED = new Color(.1f, .1f, .1f, .125f);
        public static Color HEX_CENTER_BUILDING_INACTIVE = new Color(.5f, .5f, .5f, .125f);
        public static Color HEX_CENTER_BUILDING_INVALID = new Color(.75f, .5f, .5f, .25f);
        public static Color HEX_CENTER_BUILDING_VALID = new Color(.5f, .75f, .5f, .25f);
        /// <summary>
        /// The hover variants raise the dominant channel to 1 and double the alpha to .5, compared
        /// with the plain valid and invalid colours above.
        /// </summary>
        public static Color HEX_CENTER_BUILDING_INVALID_HOVER = new Color(1f, .5f, .5f, .5f);
        public static Color HEX_CENTER_BUILDING_VALID_HOVER = new Color(.5f, 1f, .5f, .5f);
        public static Color HEX_BORDER_LIGHTGRAY = new Color(.75f, .75f, .75f, .5f);
        public static Color HEX_BORDER_DARKGRAY = new Color(.25f, .25f, .25f, .5f);
        public static Color HEX_BORDER_RED = new Color(1f, .625f, .625f, .5f);
        public static Color HEX_BORDER_GREEN = new Color(.625f, 1f, .625f, .5f);
        public static Color HEX_BORDER_BLUE = new Color(.625f, .625f, 1f, .5f);
    }
}
