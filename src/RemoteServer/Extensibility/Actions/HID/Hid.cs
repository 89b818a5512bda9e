/*
 * Defines the byte layouts of the reports sent to a HID device, the enums that fill them, and the
 * Windows calls its client makes. Every report starts with a HidReportID byte, and a
 * HidControlReportHeader carrying the next report's ID and length goes before it. Pack = 1 on each
 * struct keeps the fields back to back. The marshalled size is therefore the sum of the field
 * sizes and matches the wire layout byte for byte.
 */
using System;
using System.Runtime.InteropServices;

namespace RemoteServer.Extensibility.Actions.HID
{
    /// <summary>
    /// The first byte of every report the HID device takes: which report follows.
    /// </summary>
    public enum HidReportID : byte
    {
        Keyboard = 0x01,
        Mouse = 0x02,
        Joystick = 0x03,
        Digi = 0x04,
        Control = 0x40
    }

    /// <summary>
    /// The command of a control report; a report sent alone goes with None.
    /// </summary>
    public enum HidCommandID : byte
    {
        None = 0x00
    }

    /// <summary>
    /// The modifier byte of a keyboard report (USB HID).
    /// </summary>
    [Flags]
    public enum HidKeyboardFlag : byte
    {
        /// <summary>
        /// Bit n stands for the modifier whose key code is 0xE0 + n in HidKeyboardCode. So
        /// LeftShift 0x02 matches LeftShift 0xE1, and RightGUI 0x80 matches RightGui 0xE7.
        /// </summary>
        None = 0x00,
        LeftControl = 0x01,
        LeftShift = 0x02,
        LeftAlt = 0x04,
        LeftGUI = 0x08,
        RightControl = 0x10,
        RightShift = 0x20,
        RightAlt = 0x40,
        RightGUI = 0x80
    }

    /// <summary>
    /// Keyboard key codes: the USB HID usage IDs of the keyboard page.
    /// </summary>
    public enum HidKeyboardCode : byte
    {
        None = 0x00,
        /// <summary>
        /// Members without a value count on from the one before. A is 0x04, so Z is 0x1D, and _1 at
        /// 0x1E follows straight on.
        /// </summary>
        A = 0x04, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        _1 = 0x1E, _2, _3, _4, _5, _6, _7, _8, _9, _0,
        Return = 0x28, Escape, Backspace, Tab, Space, Dash, Equal, LeftBracket, RightBracket, Backslash,
        NonUsHash, SemiColon, Apostrophe, Tilde, Comma, Period, Slash, CapsLock,
        F1 = 0x3A, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Print, ScrollLock,
        Delete = 0x4C,
        NumLockClear = 0x53, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, Keypad0, KeypadPeriod,
        SysReq = 0x9A,
        LeftControl = 0xE0, LeftShift, LeftAlt, LeftGui, RightControl, RightShift, RightAlt, RightGui
    }

    [Flags]
    public enum HidMouseButton : byte
    {
        None = 0x00,
        Left = 0x01,
        Right = 0x02,
        Middle = 0x04
    }

    [Flags]
    public enum HidDigiStatus : byte
    {
        None = 0x00,
        Tip = 0x01,
        InRange = 0x02
    }

    /// <summary>
    /// Goes before each report: the report that follows and its length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HidControlReportHeader
    {
        public HidReportID ReportID;
        public HidCommandID ReportCommand;
        /// <summary>
        /// The header is three bytes in all. ReportLength is a single byte, so the report it
        /// announces can be at most 255 bytes long.
        /// </summary>
        public byte ReportLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HidKeyboardReport
    {
        public HidReportID ReportID;
        public HidKeyboardFlag KeyFlags;
        /// <summary>
        /// Marshals as exactly six key code bytes, which makes the report eight bytes: ID, modifier
        /// flags, then up to six keys held at once, with None (0x00) in unused slots.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public HidKeyboardCode[] KeyCodes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HidMouseReport
    {
        public HidReportID ReportID;
        public HidMouseButton Button;
        /// <summary>
        /// These are signed bytes, so one report moves or scrolls by at most -128..127. The report
        /// is five bytes.
        /// </summary>
        public sbyte XValue;
        public sbyte YValue;
        public sbyte WheelPosition;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HidJoystickReport
    {
        public HidReportID ReportID;
        public sbyte XValue;
        public sbyte YValue;
        public sbyte Throttle;
        /// <summary>
        /// Sixteen button bits in two bytes, little-endian as marshalled on Windows, after three
        /// signed axis bytes. The report is six bytes.
        /// </summary>
        public ushort Buttons;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HidDigiReport
    {
        public HidReportID ReportID;
        public HidDigiStatus Status;
        /// <summary>
        /// Unsigned 16-bit positions (0..65535), unlike the signed bytes of the mouse report. The
        /// report is six bytes.
        /// </summary>
        public ushort XValue;
        public ushort YValue;
    }

    /// <summary>
    /// The Windows calls the HID client makes beside the device search.
    /// </summary>
    public static class Win32
    {
        public enum MapVirtualKeyMapTypes : uint
        {
            MAPVK_VK_TO_VSC = 0x00
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_SetNumInputBuffers(IntPtr hidDeviceObject, int numberBuffers);

        [DllImport("kernel32")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern short VkKeyScanEx(char ch, IntPtr dwhkl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint MapVirtualKeyEx(uint uCode, MapVirtualKeyMapTypes uMapType, IntPtr dwhkl);

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);
    }
}
