/*
 * Restricts a text box to letters, digits, a fixed set of punctuation and space. Typed characters
 * are checked directly. Pressed keys are first turned into the character they would produce under
 * the current keyboard state through Win32 calls, then put through the same check. Keys the base
 * class allows, and the space key, are accepted as well.
 */
using ObneVik.Utils;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObneVik.View.Controls
{
    class LimitedTextBox : BaseRestrictingTextBox
    {
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Converts the WPF key to a virtual key and reads the 256-byte state of all keys so that
        /// modifiers such as Shift apply. It then maps the key to a scan code and asks ToUnicode
        /// for its text. A result of 0 or -1 leaves '\0', which fails every allowed check, and any
        /// positive count yields the first character.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = '\0';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        protected override bool IsAllowed(char c, int? position = null)
        {
            return IsSpecialChar(c) || char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// A key passes if the base class allows it, if it is Space, or if the character it
        /// produces passes the same test as typed characters.
        /// </summary>
        protected override bool IsAllowed(Key k)
        {
            return base.IsAllowed(k) || AllowedKey(k) || k == Key.Space;
        }

        private bool AllowedKey(Key key)
        {
            char ch = GetCharFromKey(key);
            return IsSpecialChar(ch) || char.IsLetterOrDigit(ch);
        }

        private bool IsSpecialChar(char c)
        {
            return
                c == '+' ||
                c == '-' ||
                c == '*' ||
                c == '?' ||
                c == '!' ||
                c == '\'' ||
                c == '\"' ||
                c == '.' ||
                c == ',' ||
                c == ':' ||
                c == '&' ||
                c == '^' ||
                c == '%' ||
                c == '$' ||
                c == '#' ||
                c == ' ';
        }
    }
}
