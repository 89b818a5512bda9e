/*
 * Turns key-sequence text into Win32 virtual-key codes and plays them on the desktop, and also
 * types text as Unicode characters. GetKeys parses a sequence into VKC values, expanding aliases
 * from Names recursively. KeyStroke(KeySeq) feeds that result into KeyStroke(VKC[]), which presses
 * every key down and then lifts them all. Type does not use virtual keys and sends each character
 * on its own. InputState reads the Caps Lock toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RemoteServer.Extensibility.Actions
{
    /// <summary>
    /// Win32 virtual-key codes.
    /// </summary>
    public enum VKC : byte
    {
        VK_BACK = 0x08, VK_TAB = 0x09, VK_CLEAR = 0x0C, VK_RETURN = 0x0D, VK_SHIFT = 0x10, VK_CONTROL = 0x11,
        VK_MENU = 0x12, VK_PAUSE = 0x13, VK_CAPITAL = 0x14, VK_ESCAPE = 0x1B, VK_SPACE = 0x20, VK_PRIOR = 0x21,
        VK_NEXT = 0x22, VK_END = 0x23, VK_HOME = 0x24, VK_LEFT = 0x25, VK_UP = 0x26, VK_RIGHT = 0x27,
        VK_DOWN = 0x28, VK_SELECT = 0x29, VK_PRINT = 0x2A, VK_EXECUTE = 0x2B, VK_SNAPSHOT = 0x2C,
        VK_INSERT = 0x2D, VK_DELETE = 0x2E, VK_HELP = 0x2F,
        VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
        VK_A = 0x41, VK_B, VK_C, VK_D, VK_E, VK_F, VK_G, VK_H, VK_I, VK_J, VK_K, VK_L, VK_M, VK_N, VK_O, VK_P,
        VK_Q, VK_R, VK_S, VK_T, VK_U, VK_V, VK_W, VK_X, VK_Y, VK_Z,
        VK_LWIN = 0x5B, VK_RWIN = 0x5C, VK_APPS = 0x5D, VK_SLEEP = 0x5F,
        VK_NUMPAD0 = 0x60, VK_NUMPAD1, VK_NUMPAD2, VK_NUMPAD3, VK_NUMPAD4, VK_NUMPAD5, VK_NUMPAD6, VK_NUMPAD7,
        VK_NUMPAD8, VK_NUMPAD9, VK_MULTIPLY, VK_ADD, VK_SEPARATOR, VK_SUBTRACT, VK_DECIMAL, VK_DIVIDE,
        VK_F1 = 0x70, VK_F2, VK_F3, VK_F4, VK_F5, VK_F6, VK_F7, VK_F8, VK_F9, VK_F10, VK_F11, VK_F12,
        VK_F13, VK_F14, VK_F15, VK_F16, VK_F17, VK_F18, VK_F19, VK_F20, VK_F21, VK_F22, VK_F23, VK_F24,
        VK_NUMLOCK = 0x90, VK_SCROLL = 0x91,
        VK_LSHIFT = 0xA0, VK_RSHIFT, VK_LCONTROL, VK_RCONTROL, VK_LMENU, VK_RMENU,
        VK_BROWSER_BACK = 0xA6, VK_BROWSER_FORWARD, VK_BROWSER_REFRESH, VK_BROWSER_STOP, VK_BROWSER_SEARCH,
        VK_BROWSER_FAVORITES, VK_BROWSER_HOME, VK_VOLUME_MUTE, VK_VOLUME_DOWN, VK_VOLUME_UP,
        VK_MEDIA_NEXT_TRACK, VK_MEDIA_PREV_TRACK, VK_MEDIA_STOP, VK_MEDIA_PLAY_PAUSE, VK_LAUNCH_MAIL,
        VK_LAUNCH_MEDIA_SELECT, VK_LAUNCH_APP1, VK_LAUNCH_APP2,
        VK_OEM_1 = 0xBA, VK_OEM_PLUS, VK_OEM_COMMA, VK_OEM_MINUS, VK_OEM_PERIOD, VK_OEM_2, VK_OEM_3,
        VK_OEM_4 = 0xDB, VK_OEM_5, VK_OEM_6, VK_OEM_7, VK_OEM_8, VK_OEM_102 = 0xE2,
        VK_PLAY = 0xFA, VK_ZOOM = 0xFB
    }

    /// <summary>
    /// Presses keys on the desktop.
    /// </summary>
    public static class KeyboardActions
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Key names of this program that are no Win32 key name (without "VK_"), as key sequences.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "CTRL", "CONTROL" }, { "ALT", "MENU" }, { "WIN", "LWIN" }, { "ESC", "ESCAPE" }, { "ENTER", "RETURN" },
            { "PLUS", "OEM_PLUS" }, { "MINUS", "OEM_MINUS" }, { "PAGE_UP", "PRIOR" }, { "PAGE_DOWN", "NEXT" },
            { "STOP", "MEDIA_STOP" }, { "FAST_FORWARD", "MEDIA_NEXT_TRACK" }, { "REWIND", "MEDIA_PREV_TRACK" },
            { "EHOME_CONTEXT_CHANNELGUIDE", "CTRL+G" }, { "CONTEXT_CONTENTRECORD", "CTRL+R" },
        };

        /// <summary>
        /// The keys of a sequence, modifiers first: "ctrl+shift+up", or a leading ^ (ctrl), + (shift),
        /// % (alt) before a key name ("^FAST_FORWARD").
        /// </summary>
        public static VKC[] GetKeys(string text)
        {
            var keys = new List<VKC>();
            // Prefix characters are stripped one at a time while more than one character remains.
            // So "^+X" gives VK_CONTROL, VK_SHIFT, VK_X, while a lone "^" stays as the key name.
            for (; text.Length > 1 && "^+%".IndexOf(text[0]) >= 0; text = text.Substring(1))
            {
                keys.Add(text[0] == '^' ? VKC.VK_CONTROL : text[0] == '+' ? VKC.VK_SHIFT : VKC.VK_MENU);
            }
            foreach (var name in text.Split('+'))
            {
                VKC key;
                string alias;
                // Enum.TryParse is case-sensitive here, hence the upper-casing. A direct VK_ name
                // is tried before any alias of the same spelling.
                if (Enum.TryParse("VK_" + name.Trim().ToUpperInvariant(), out key))
                {
                    keys.Add(key);
                }
                else if (Names.TryGetValue(name.Trim(), out alias))
                {
                    // Aliases recurse. For "^FAST_FORWARD", the prefix gives VK_CONTROL, then
                    // FAST_FORWARD maps to MEDIA_NEXT_TRACK and adds VK_MEDIA_NEXT_TRACK.
                    // EHOME_CONTEXT_CHANNELGUIDE expands through CTRL+G to VK_CONTROL, VK_G.
                    keys.AddRange(GetKeys(alias));
                }
                else
                {
                    // Any unknown part fails the whole sequence before a key is pressed. An empty
                    // part, as in "a++b", fails the same way. The message shows the text left
                    // after prefix stripping.
                    throw new FormatException("Unknown key '" + name + "' in: " + text);
                }
            }
            return keys.ToArray();
        }

        public static void KeyStroke(KeySeq seq)
        {
            // A null or empty sequence is only logged. Bad key names still throw from GetKeys.
            if (seq == null || string.IsNullOrEmpty(seq.Text))
            {
                logger.Warn("No key sequence set: nothing pressed");
                return;
            }
            KeyStroke(GetKeys(seq.Text));
        }

        /// <summary>
        /// Presses the keys in order and releases them in reverse.
        /// </summary>
        public static void KeyStroke(params VKC[] keys)
        {
            foreach (var key in keys)
            {
                // A flag of 0 means key down, and the scan code is left 0.
                Native.keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            }
            // Lifting in reverse keeps the modifiers held until the main key is up. For CONTROL,
            // SHIFT, T the order is: down CONTROL, SHIFT, T, then up T, SHIFT, CONTROL.
            foreach (var key in keys.Reverse())
            {
                Native.keybd_event((byte)key, 0, Native.KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
        }

        /// <summary>
        /// Types the text as characters, whatever keys the keyboard layout has for them.
        /// </summary>
        public static void Type(string text)
        {
            foreach (char c in text)
            {
                // With KEYEVENTF_UNICODE the character goes in wScan and no virtual key is set, so
                // the layout and Shift state play no part. Each UTF-16 unit is sent as its own
                // down/up pair, one SendInput call per unit.
                var down = new Native.INPUT() { type = Native.INPUT_KEYBOARD, ki = new Native.KEYBDINPUT() { wScan = c, dwFlags = Native.KEYEVENTF_UNICODE } };
                var up = down;
                up.ki.dwFlags |= Native.KEYEVENTF_KEYUP;
                Native.SendInput(2, new[] { down, up }, Marshal.SizeOf(typeof(Native.INPUT)));
            }
        }
    }

    public static class InputState
    {
        public static bool CapsLock
        {
            // The low bit of GetKeyState is the toggle state, which is set while Caps Lock is on.
            get { return (Native.GetKeyState((int)VKC.VK_CAPITAL) & 1) != 0; }
        }
    }
}
