/*
 * Keeps the keyboard state for this frame and the last one, and answers edge questions by
 * comparing them: pressed means down now but not before, released is the reverse, and held means
 * down in both. UpdateKeyboardState must run once per frame before any query, because every other
 * member reads the two snapshots it stores. GetKeyboardInputAsString turns the first newly pressed
 * key into a one-character string for text entry. Reset copies the current snapshot over the
 * previous one, so no new press or release is reported until the next update.
 */
namespace Predestination
{
    using System.Collections.Generic;

    using Microsoft.Xna.Framework.Input;

    public static class KeyboardHandler
    {
        /// <summary>
        /// Represents the Keyboard state this frame
        /// </summary>
        private static KeyboardState currentKeyboardState; // the keyboard state in the current frame

        /// <summary>
        /// Represents the Keyboard state last frame
        /// </summary>
        private static KeyboardState previousKeyboardState; // the keyboard state in the previous frame

        public static bool keyboardLock;

        /// <summary>
        /// When true, IsKeyHeld, IsKeyPressed and IsKeyReleased all return false;
        /// GetKeyboardInputAsString and ShouldInputControlCommand do not read it.
        /// </summary>
        public static bool keyboardDisabled;

        /// <summary>
        /// Should be called in Update sequence, after base.Update has been called
        /// </summary>
        public static void UpdateKeyboardState()
        {
            // The old snapshot must be copied before the new one is read; reversing the two steps
            // would leave both fields holding the same state, so no press or release would ever be
            // seen.
            KeyboardHandler.previousKeyboardState = KeyboardHandler.currentKeyboardState;
            KeyboardHandler.currentKeyboardState = Keyboard.GetState();
        }

        /// <summary>
        /// Returns at most one character per frame. A key counts only on the frame it goes down, so
        /// holding a key yields its character once and then empty strings, with no auto-repeat.
        /// </summary>
        public static string GetKeyboardInputAsString()
        {
            Keys[] newKeys = currentKeyboardState.GetPressedKeys();
            Keys[] oldKeys = previousKeyboardState.GetPressedKeys();

            // With no key down at all there is nothing to type.
            if (newKeys.Length == 0)
            {
                return "";
            }

            List<Keys> differentKeys = new List<Keys>();

            // Shift counts if either shift key is down this frame, even if it was held from
            // earlier frames, so holding Shift and then pressing A gives "A".
            bool shift = false;

            for (int i = 0; i < newKeys.Length; i++)
            {
                // Shift keys never produce text themselves, so they are kept out of the list of
                // new keys.
                if (newKeys[i] == Keys.LeftShift || newKeys[i] == Keys.RightShift)
                {
                    shift = true;
                    continue;
                }

                bool addKey = true;
                // A key that was already down last frame is dropped, leaving only keys that went
                // down this frame.
                for (int j = 0; j < oldKeys.Length; j++)
                {
                    if (newKeys[i] == oldKeys[j])
                    { addKey = false; }
                }
                if (addKey)
                { differentKeys.Add(newKeys[i]); }
            }

            // Only the first new key decides the result, because every case returns. With new keys
            // A and B, the result depends on the order GetPressedKeys gave them. If the first new
            // key is unmapped, the result is an empty string even when a mapped key follows it.
            for (int i = 0; i < differentKeys.Count; i++)
            {
                switch (differentKeys[i])
                {
                    case Keys.A:
                        if (shift) { return "A"; } else { return "a"; }
                    case Keys.B:
                        if (shift) { return "B"; } else { return "b"; }
                    case Keys.C:
                        if (shift) { return "C"; } else { return "c"; }
                    case Keys.D:
                        if (shift) { return "D"; } else { return "d"; }
                    case Keys.E:
                        if (shift) { return "E"; } else { return "e"; }
                    case Keys.F:
                        if (shift) { return "F"; } else { return "f"; }
                    case Keys.G:
                        if (shift) { return "G"; } else { return "g"; }
                    case Keys.H:
                        if (shift) { return "H"; } else { return "h"; }
                    case Keys.I:
                        if (shift) { return "I"; } else { return "i"; }
                    case Keys.J:
                        if (shift) { return "J"; } else { return "j"; }
                    case Keys.K:
                        if (shift) { return "K"; } else { return "k"; }
                    case Keys.L:
                        if (shift) { return "L"; } else { return "l"; }
                    case Keys.M:
                        if (shift) { return "M"; } else { return "m"; }
                    case Keys.N:
                        if (shift) { return "N"; } else { return "n"; }
                    case Keys.O:
                        if (shift) { return "O"; } else { return "o"; }
                    case Keys.P:
                        if (shift) { return "P"; } else { return "p"; }
                    case Keys.Q:
                        if (shift) { return "Q"; } else { return "q"; }
                    case Keys.R:
                        if (shift) { return "R"; } else { return "r"; }
                    case Keys.S:
                        if (shift) { return "S"; } else { return "s"; }
                    case Keys.T:
                        if (shift) { return "T"; } else { return "t"; }
                    case Keys.U:
                        if (shift) { return "U"; } else { return "u"; }
                    case Keys.V:
                        if (shift) { return "V"; } else { return "v"; }
                    case Keys.W:
                        if (shift) { return "W"; } else { return "w"; }
                    case Keys.X:
                        if (shift) { return "X"; } else { return "x"; }
                    case Keys.Y:
                        if (shift) { return "Y"; } else { return "y"; }
                    case Keys.Z:
                        if (shift) { return "Z"; } else { return "z"; }

                    // Number-pad digits ignore Shift.
                    case Keys.NumPad0:
                        return "0";
                    case Keys.NumPad1:
                        return "1";
                    case Keys.NumPad2:
                        return "2";
                    case Keys.NumPad3:
                        return "3";
                    case Keys.NumPad4:
                        return "4";
                    case Keys.NumPad5:
                        return "5";
                    case Keys.NumPad6:
                        return "6";
                    case Keys.NumPad7:
                        return "7";
                    case Keys.NumPad8:
                        return "8";
                    case Keys.NumPad9:
                        return "9";

                    // Shifted top-row digits follow a UK layout, for example Shift+3 gives £ and
                    // Shift+2 gives a double quote.
                    case Keys.D1:
                        if (shift) { return "!"; } else { return "1"; }
                    case Keys.D2:
                        if (shift) { return "\""; } else { return "2"; }
                    case Keys.D3:
                        if (shift) { return "£"; } else { return "3"; }
                    case Keys.D4:
                        if (shift) { return "$"; } else { return "4"; }
                    case Keys.D5:
                        if (shift) { return "%"; } else { return "5"; }
                    case Keys.D6:
                        if (shift) { return "^"; } else { return "6"; }
                    case Keys.D7:
                        if (shift) { return "&"; } else { return "7"; }
                    case Keys.D8:
                        if (shift) { return "*"; } else { return "8"; }
                    case Keys.D9:
                        if (shift) { return "("; } else { return "9"; }
                    case Keys.D0:
                        if (shift) { return ")"; } else { return "0"; }

                    case Keys.OemCloseBrackets:
                        if (shift) { return "}"; } else { return "]"; }
                    case Keys.OemComma:
                        if (shift) { return "<"; } else { return ","; }
                    case Keys.OemMinus:
                        if (shift) { return "_"; } else { return "-"; }
                    case Keys.OemOpenBrackets:
                        if (shift) { return "{"; } else { return "["; }
                    case Keys.OemPeriod:
                        if (shift) { return ">"; } else { return "."; }
                    case Keys.OemPipe:
                        if (shift) { return "|"; } else { return "\\"; }
                    case Keys.OemPlus:
                        if (shift) { return "+"; } else { return "="; }
                    case Keys.OemQuestion:
                        if (shift) { return "?"; } else { return "/"; }
                    case Keys.OemQuotes:
                        if (shift) { return "'"; } else { return "@"; }
                    case Keys.OemSemicolon:
                        if (shift) { return ":"; } else { return ";"; }
                    case Keys.OemTilde:
                        if (shift) { return "@"; } else { return "'"; }
                    case Keys.Space:
                        return " ";
                    default:
                        return "";
                }
            }
            // Reached only when no non-shift key went down this frame, for example when only Shift
            // or already-held keys are down.
            return "";
        }

        /// <summary>
        /// False on the first frame of a press, because the previous snapshot does not yet show the
        /// key down; true from the second frame on for as long as the key stays down.
        /// </summary>
        public static bool IsKeyHeld(Keys keyToCheck)
        {
            if (keyboardDisabled)
            {
                return false;
            }

            return (currentKeyboardState.IsKeyDown(keyToCheck) && previousKeyboardState.IsKeyDown(keyToCheck));
        }

        /// <summary>
        /// True only on the single frame a key goes down; holding it makes later frames false until
        /// the key is released and pressed again.
        /// </summary>
        public static bool IsKeyPressed(Keys keyToCheck)
        {
            if (keyboardDisabled)
            {
                return false;
            }

            return (currentKeyboardState.IsKeyDown(keyToCheck) && !previousKeyboardState.IsKeyDown(keyToCheck));
        }

        /// <summary>
        /// True only on the first frame the key is up after having been down.
        /// </summary>
        public static bool IsKeyReleased(Keys keyToCheck)
        {
            if (keyboardDisabled)
            {
                return false;
            }

            return (currentKeyboardState.IsKeyUp(keyToCheck) && previousKeyboardState.IsKeyDown(keyToCheck));
        }

        /// <summary>
        /// Reads only the current snapshot, so it is true on every frame that either Control key is
        /// down; keyboardDisabled is not checked.
        /// </summary>
        public static bool ShouldInputControlCommand()
        {
            return currentKeyboardState.IsKeyDown(Keys.LeftControl) || currentKeyboardState.IsKeyDown(Keys.RightControl);
        }

        /// <summary>
        /// After Reset and before the next UpdateKeyboardState, IsKeyPressed and IsKeyReleased
        /// return false for every key, IsKeyHeld is true for every key that is down, and
        /// GetKeyboardInputAsString returns an empty string.
        /// </summary>
        internal static void Reset()
        {
            previousKeyboardState = currentKeyboardState;
        }
    }
}
