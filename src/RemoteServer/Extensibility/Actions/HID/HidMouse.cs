using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;

using windbg = System.Diagnostics.Debugger;

namespace RemoteServer.Extensibility.Actions.HID {
    /// <summary>
    /// Base for every device state. Any setter that calls NotifyChanged makes the owning HidClient
    /// send a fresh report at once.
    /// </summary>
    public abstract class HidObject {

        public event Action Changed;

        protected void NotifyChanged() {
            // With no subscriber attached, a state change is kept but nothing is sent.
            if (this.Changed != null) {
                this.Changed();
            }
        }
    }

    /// <summary>
    /// Describe HID Digitizer API. Exposes methods to control a digitizer HID device.
    /// </summary>
    public class HidDigitizer : HidObject {

        public ushort X { get; private set; }
        public ushort Y { get; private set; }

        public HidDigiStatus Status { get; private set; }

        public void Move(ushort x, ushort y) {
            this.X = x;
            this.Y = y;
            this.NotifyChanged();
        }

        public void SetStatus(HidDigiStatus status) {
            this.Status = status;
            this.NotifyChanged();
        }

        /// <summary>
        /// This parse is case-sensitive, unlike the keyboard and mouse parsers. On failure TryParse
        /// writes the enum's default value over None.
        /// </summary>
        public static HidDigiStatus GetStatus(string s) {
            var status = HidDigiStatus.None;
            Enum.TryParse(s, out status);
            return status;
        }
    }

    /// <summary>
    /// Describe HID Joystick API. Exposes methods to control a joystick HID device.
    /// </summary>
    public class HidJoystick : HidObject {
        private const int HOLD_TIME = 0;

        public sbyte X { get; private set; }
        public sbyte Y { get; private set; }
        public sbyte Throttle { get; private set; }
        /// <summary>
        /// Hat, RX and RY are never set, and the joystick report built from this object does not
        /// carry them.
        /// </summary>
        public byte Hat { get; private set; }
        public byte RX { get; private set; }
        public byte RY { get; private set; }
        public ushort Buttons { get; private set; }

        public void Move(sbyte x, sbyte y) {
            this.X = x;
            this.Y = y;
            this.NotifyChanged();
        }

        public void Move(int x, int y, int min, int max) {
            // Maps min..max onto -127..127, e.g. min gives 0*254-127 = -127, the midpoint gives 0,
            // and max gives 127. Inputs outside min..max fall outside that range before the sbyte
            // cast.
            this.X = (sbyte) (Normalize(x, min, max) * 0xFE - 0x7F);
            this.Y = (sbyte) (Normalize(y, min, max) * 0xFE - 0x7F);
            this.NotifyChanged();
        }

        /// <summary>
        /// These rotation overloads change no state and send no report.
        /// </summary>
        public void Rotate(sbyte rx, sbyte ry) {
        }

        public void Rotate(int rx, int ry, int min, int max) {
        }

        public void SetThrottle(sbyte throttle) {
            this.Throttle = throttle;
            this.NotifyChanged();
        }

        public void SetThrottle(int throttle, int min, int max) {
            this.Throttle = (sbyte)(Normalize(throttle, min, max) * 0xFE - 0x7F);
            this.NotifyChanged();
        }

        public void SetButtons(ushort buttons) {
            this.Buttons = buttons;
            this.NotifyChanged();
        }

        public void ButtonDown(int button) {
            // Buttons are numbered from 1, so button 1 is bit 0 and button 16 is the highest bit
            // of the ushort. Each call sends the full button mask.
            this.SetButtons((ushort)(this.Buttons | (0x01 << (button - 1))));
        }

        public void ButtonUp(int button) {
            this.SetButtons((ushort)(this.Buttons & ~(0x01 << (button - 1))));
        }

        public void ButtonToggle(int button) {
            this.SetButtons((ushort)(this.Buttons ^ (0x01 << (button - 1))));
        }

        public void ButtonClick(int button) {
            ButtonDown(button);
            // HOLD_TIME is 0, so down and up are sent back to back, with only a thread yield
            // between them.
            Thread.Sleep(HOLD_TIME);
            ButtonUp(button);
        }

        private float Normalize(int v, int min, int max) {
            return (float)(v - min) / (max - min);
        }
    }

    /// <summary>
    /// Describe HID Keyboard API. Exposes methods to control a keyboard HID device.
    /// </summary>
    public class HidKeyboard : HidObject, IDisposable {
        private const int HOLD_TIME = 0;
        private List<HidKeyboardCode> _buffer;
        private HidKeyboardFlag _flags;
        


        public HidKeyboardFlag Flags {
            get { return _flags; }
        }

        public HidKeyboardCode[] Keys {
            get {
                // The report holds six key slots. Keys beyond the first six pressed are left out,
                // and unused slots keep the enum's default value.
                HidKeyboardCode[] buffer = new HidKeyboardCode[6];

                for (int i = 0; i < buffer.Length && i < _buffer.Count; i++) {
                    buffer[i] = _buffer[i];
                }

                return buffer;
            }
        }

        /// <summary>
        /// Class Constructor.
        /// Set the buffer (list of HidKeyboardCode) for the keystrokes and create a flag object.
        /// </summary>
        public HidKeyboard() {
            _buffer = new List<HidKeyboardCode>();
            _flags = HidKeyboardFlag.None;
        }

        public void Down(params HidKeyboardCode[] keys) {
            this.Down(this.GetFlags(keys), keys);
        }

        public void Down(HidKeyboardFlag flags, params HidKeyboardCode[] keys) {
            // Modifiers are tracked both as flags and as key codes in the buffer. Down appends
            // even if a key is already held, so the same key can occupy two slots.
            _flags |= flags;

            foreach (var key in keys) {
                _buffer.Add(key);
            }

            this.NotifyChanged();
        }

        public void Up(params HidKeyboardCode[] keys) {
            this.Up(this.GetFlags(keys), keys);
        }

        public void Up(HidKeyboardFlag flags, params HidKeyboardCode[] keys) {
            // Clearing the flags drops a modifier even if another held key still carries it.
            // Remove takes out only the first occurrence of a key added more than once.
            _flags &= ~flags;

            foreach (var key in keys) {
                _buffer.Remove(key);
            }

            this.NotifyChanged();
        }

        public void Press(HidKeyboardCode key) {
            this.Press(this.GetFlags(key), key, 1);
        }

        public void Press(HidKeyboardFlag flags, HidKeyboardCode key) {
            this.Press(flags, key, 1);
        }

        public void Press(HidKeyboardCode key, int repeat) {
            this.Press(this.GetFlags(key), key, repeat);
        }

        public void Press(HidKeyboardFlag flags, HidKeyboardCode key, int repeat) {
            // A repeat of 0 or less sends nothing.
            for (int i = 0; i < repeat; i++) {
                this.Down(flags, key);
                Thread.Sleep(HOLD_TIME);
                this.Up(flags, key);
            }
        }

        public void Chord(params HidKeyboardCode[] keys) {
            this.Chord(this.GetFlags(keys), keys);
        }

        public void Chord(HidKeyboardFlag flags, params HidKeyboardCode[] keys) {
            this.Down(flags, keys);
            Thread.Sleep(HOLD_TIME);
            this.Up(flags, keys);
        }

        public void Text(string s) {
            foreach (char c in s) {
                this.Character(c);
            }
        }

        public void Character(char c) {
            // The high byte of VkKeyScanEx is the shift state: bit 0 is Shift, bit 1 is Ctrl, bit
            // 2 is Alt. The low byte is the virtual key, which is then turned into a scan code for
            // the current layout.
            short sKey = Win32.VkKeyScanEx(c, IntPtr.Zero);
            byte bShift = (byte)((sKey >> 8) & 0xFF);
            byte bKey = (byte)(sKey & 0xFF);

            var scanCode = Win32.MapVirtualKeyEx(bKey, Win32.MapVirtualKeyMapTypes.MAPVK_VK_TO_VSC, IntPtr.Zero);

            // A scan code of 0 counts as unmapped, so the 0x00 table entry is never used from
            // here. Characters with no mapped key fall back to Alt plus keypad entry.
            if (scanCode > 0 && HidKeyboardScanCode.Map.ContainsKey(scanCode)) {
                var flags = HidKeyboardFlag.None;

                if ((bShift & 0x01) == 0x01) { flags |= HidKeyboardFlag.LeftShift; }
                if ((bShift & 0x02) == 0x02) { flags |= HidKeyboardFlag.LeftControl; }
                if ((bShift & 0x04) == 0x04) { flags |= HidKeyboardFlag.LeftAlt; }

                this.Press(flags, HidKeyboardScanCode.Map[scanCode]);
            } else {
                this.AltCharacter(c);
            }
        }

        public void AltText(string s) {
            foreach (char c in s) {
                this.AltCharacter(c);
            }
        }

        public void AltCharacter(char c) {
            string code;

            // Alt stays held across all digits. The keypad presses use GetFlags, which yields no
            // flags for digit keys, so they never clear the Alt flag.
            this.Down(HidKeyboardFlag.LeftAlt, HidKeyboardCode.LeftAlt);

            // Left-pads the decimal char code to at least four digits, e.g. 'A' (65) becomes
            // "0065". Codes above 9999 keep all five digits.
            for (code = ((int)c).ToString(); code.Length < 4; code = "0" + code)
                ;

            foreach (char digit in code) {
                switch (digit) {
                    case '0':
                        this.Press(HidKeyboardCode.Keypad0);
                        break;
                    case '1':
                        this.Press(HidKeyboardCode.Keypad1);
                        break;
                    case '2':
                        this.Press(HidKeyboardCode.Keypad2);
                        break;
                    case '3':
                        this.Press(HidKeyboardCode.Keypad3);
                        break;
                    case '4':
                        this.Press(HidKeyboardCode.Keypad4);
                        break;
                    case '5':
                        this.Press(HidKeyboardCode.Keypad5);
                        break;
                    case '6':
                        this.Press(HidKeyboardCode.Keypad6);
                        break;
                    case '7':
                        this.Press(HidKeyboardCode.Keypad7);
                        break;
                    case '8':
                        this.Press(HidKeyboardCode.Keypad8);
                        break;
                    case '9':
                        this.Press(HidKeyboardCode.Keypad9);
                        break;
                    default:
                        break;
                }
            }

            this.Up(HidKeyboardFlag.LeftAlt, HidKeyboardCode.LeftAlt);
        }

        public void CtrlAltDel() {
            this.Press(HidKeyboardFlag.LeftControl | HidKeyboardFlag.LeftAlt, HidKeyboardCode.Delete);
        }

        public void AltTab(int times) {
            this.Down(HidKeyboardFlag.LeftAlt, HidKeyboardCode.LeftAlt);

            for (int i = 0; i < times; i++) {
                // Tab goes through GetFlags, which adds no flags for it, so the Alt flag set above
                // stays on between tabs. The 50 ms pause sets the pace between tabs.
                this.Down(HidKeyboardCode.Tab);
                Thread.Sleep(50);
                this.Up(HidKeyboardCode.Tab);
            }

            this.Up(HidKeyboardFlag.LeftAlt, HidKeyboardCode.LeftAlt);
        }

        /// <summary>
        /// Release.
        /// Clear buffer and HidKeyboardFlag by setting them to 0 (no key pushed).
        /// </summary>
        public void Release() {
            // Flags are cleared first because GetFlags only yields flags for modifier keys still
            // in the buffer. The buffer is copied with ToArray since Up removes from that same
            // list while looping over keys.
            _flags = HidKeyboardFlag.None;
            this.Up(_buffer.ToArray());
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose() {
            this.Release();
        }

        /// <summary>
        /// GetFlags.
        /// </summary>
        /// <param name="keys">Key array.</param>
        /// <returns>The combined modifier flags of the keys.</returns>
        public HidKeyboardFlag GetFlags(params HidKeyboardCode[] keys) {
            var flags = HidKeyboardFlag.None;

            foreach (var key in keys) {
                switch (key) {
                    case HidKeyboardCode.LeftAlt: flags |= HidKeyboardFlag.LeftAlt; break;
                    case HidKeyboardCode.LeftControl: flags |= HidKeyboardFlag.LeftControl; break;
                    case HidKeyboardCode.LeftGui: flags |= HidKeyboardFlag.LeftGUI; break;
                    case HidKeyboardCode.LeftShift: flags |= HidKeyboardFlag.LeftShift; break;
                    case HidKeyboardCode.RightAlt: flags |= HidKeyboardFlag.RightAlt; break;
                    case HidKeyboardCode.RightControl: flags |= HidKeyboardFlag.RightControl; break;
                    case HidKeyboardCode.RightGui: flags |= HidKeyboardFlag.RightGUI; break;
                    case HidKeyboardCode.RightShift: flags |= HidKeyboardFlag.RightShift; break;
                }
            }

            return flags;
        }

        public HidKeyboardCode GetCode(string s) {
            var code = HidKeyboardCode.None;
            // This parse ignores case. On failure TryParse writes the enum's default value, not
            // necessarily None.
            Enum.TryParse(s, true, out code);
            return code;
        }

        public HidKeyboardFlag GetFlag(string s) {
            var flag = HidKeyboardFlag.None;
            Enum.TryParse(s, true, out flag);
            return flag;
        }
    }
    
    internal class HidKeyboardScanCode {
        /// <summary>
        /// Keys are the scan codes returned by MapVirtualKeyEx with MAPVK_VK_TO_VSC. Values are the
        /// matching HidKeyboardCode for the report.
        /// </summary>
        private static Dictionary<uint, HidKeyboardCode> map = new Dictionary<uint, HidKeyboardCode> {
            { 0x29,   HidKeyboardCode.Tilde },
            { 0x02,   HidKeyboardCode._1    },
            { 0x03,   HidKeyboardCode._2    },
            { 0x04,   HidKeyboardCode._3    },
            { 0x05,   HidKeyboardCode._4    },
            { 0x06,   HidKeyboardCode._5    },
            { 0x07,   HidKeyboardCode._6    },
            { 0x08,   HidKeyboardCode._7    },
            { 0x09,   HidKeyboardCode._8    },
            { 0x0A,   HidKeyboardCode._9    },
            { 0x0B,   HidKeyboardCode._0    },
            { 0x0C,   HidKeyboardCode.Dash  },
            { 0x0D,   HidKeyboardCode.Equal },

            { 0x0E,   HidKeyboardCode.Backspace },
            { 0x0F,   HidKeyboardCode.Tab       },

            { 0x10,   HidKeyboardCode.Q },
            { 0x11,   HidKeyboardCode.W },
            { 0x12,   HidKeyboardCode.E },
            { 0x13,   HidKeyboardCode.R },
            { 0x14,   HidKeyboardCode.T },
            { 0x15,   HidKeyboardCode.Y },
            { 0x16,   HidKeyboardCode.U },
            { 0x17,   HidKeyboardCode.I },
            { 0x18,   HidKeyboardCode.O },
            { 0x19,   HidKeyboardCode.P },

            { 0x1A,   HidKeyboardCode.LeftBracket  },
            { 0x1B,   HidKeyboardCode.RightBracket },

            { 0x2B,   HidKeyboardCode.Backslash },
            { 0x3A,   HidKeyboardCode.CapsLock  },

            { 0x1E,   HidKeyboardCode.A },
            { 0x1F,   HidKeyboardCode.S },
            { 0x20,   HidKeyboardCode.D },
            { 0x21,   HidKeyboardCode.F },
            { 0x22,   HidKeyboardCode.G },
            { 0x23,   HidKeyboardCode.H },
            { 0x24,   HidKeyboardCode.J },
            { 0x25,   HidKeyboardCode.K },
            { 0x26,   HidKeyboardCode.L },

            { 0x27,   HidKeyboardCode.SemiColon  },
            { 0x28,   HidKeyboardCode.Apostrophe },
            { 0x00,   HidKeyboardCode.NonUsHash  },
            { 0x1C,   HidKeyboardCode.Return     },

            { 0x2A,   HidKeyboardCode.LeftShift },
            { 0x2C,   HidKeyboardCode.Z         },
            { 0x2D,   HidKeyboardCode.X         },
            { 0x2E,   HidKeyboardCode.C         },
            { 0x2F,   HidKeyboardCode.V         },
            { 0x30,   HidKeyboardCode.B         },
            { 0x31,   HidKeyboardCode.N         },
            { 0x32,   HidKeyboardCode.M         },
            { 0x36,   HidKeyboardCode.RightShift },

            { 0x33,   HidKeyboardCode.Comma  },
            { 0x34,   HidKeyboardCode.Period },
            { 0x35,   HidKeyboardCode.Slash  },

            { 0x1D,   HidKeyboardCode.LeftControl },
            { 0x38,   HidKeyboardCode.LeftAlt },
            { 0x39,   HidKeyboardCode.Space   },

            { 0x45,   HidKeyboardCode.NumLockClear   },
            { 0x47,   HidKeyboardCode.Keypad7        },
            { 0x4B,   HidKeyboardCode.Keypad4        },
            { 0x4F,   HidKeyboardCode.Keypad1        },
            { 0x48,   HidKeyboardCode.Keypad8        },
            { 0x4C,   HidKeyboardCode.Keypad5        },
            { 0x50,   HidKeyboardCode.Keypad2        },
            { 0x52,   HidKeyboardCode.Keypad0        },
            { 0x37,   HidKeyboardCode.KeypadMultiply },
            { 0x49,   HidKeyboardCode.Keypad9        },
            { 0x4D,   HidKeyboardCode.Keypad6        },
            { 0x51,   HidKeyboardCode.Keypad3        },
            { 0x53,   HidKeyboardCode.KeypadPeriod   },
            { 0x4A,   HidKeyboardCode.KeypadMinus    },
            { 0x4E,   HidKeyboardCode.KeypadPlus     },

            { 0x01,   HidKeyboardCode.Escape },

            { 0x3B,   HidKeyboardCode.F1  },
            { 0x3C,   HidKeyboardCode.F2  },
            { 0x3D,   HidKeyboardCode.F3  },
            { 0x3E,   HidKeyboardCode.F4  },
            { 0x3F,   HidKeyboardCode.F5  },
            { 0x40,   HidKeyboardCode.F6  },
            { 0x41,   HidKeyboardCode.F7  },
            { 0x42,   HidKeyboardCode.F8  },
            { 0x43,   HidKeyboardCode.F9  },
            { 0x44,   HidKeyboardCode.F10 },
            { 0x57,   HidKeyboardCode.F11 },
            { 0x58,   HidKeyboardCode.F12 },

            { 0xBB,   HidKeyboardCode.Print       },
            { 0x54,   HidKeyboardCode.SysReq      },
            { 0x46,   HidKeyboardCode.ScrollLock  },
        };

        public static Dictionary<uint, HidKeyboardCode> Map {
            get { return map; }
        }
    }

    /// <summary>
    /// A class to send Mouse commands to MCHP HID.
    /// This class supports only 3 button mice with a scroll wheel with a USB interface.
    /// Joystick, Keyboard and/or Ethernet are not supported.
    /// </summary>
    public class HidMouse : HidObject {
        private const int HOLD_TIME = 0;

        public HidMouseButton Buttons { get; private set; }
        public sbyte X { get; private set; }
        public sbyte Y { get; private set; }
        public sbyte Wheel { get; private set; }

        /// <summary>
        /// X and Y are relative deltas. They go back to 0 after sending, so a later button or wheel
        /// report does not repeat the motion.
        /// </summary>
        public void MoveBy(sbyte dx, sbyte dy) {
            this.X = dx;
            this.Y = dy;
            this.NotifyChanged();
            this.X = 0;
            this.Y = 0;
        }

        public void MoveTo(int x, int y) {
            Win32.POINT p;
            // The target is relative to the current cursor position on this machine. Any pointer
            // acceleration on the receiving side can make the real motion differ from dx and dy.
            Win32.GetCursorPos(out p);
            int dx = x - p.X;

            // Moves in 127-step chunks because a delta must fit in an sbyte. Integer division and
            // % both keep the sign, e.g. dx=300 gives 127+127+46 and dx=-300 gives -127-127-46.
            // The remainder is sent even when it is 0.
            int countDX = Math.Abs(dx / 127);
            int remainDX = dx % 127;
            int i;
            for(i = 0; i < countDX; i++) {
                this.MoveBy((sbyte) (dx < 0 ? -127 : 127), 0);
            }
            this.MoveBy((sbyte) remainDX, 0);

            int dy = y - p.Y;
            int countDY = Math.Abs(dy / 127);
            int remainDY = dy % 127;
            for(i = 0; i < countDY; i++) {
                this.MoveBy(0, (sbyte) (dy < 0 ? -127 : 127));
            }
            this.MoveBy(0, (sbyte) remainDY);
        }

        public void Scroll(sbyte dw) {
            // Like MoveBy, the wheel delta goes out in one report and is then reset to 0, so it is
            // not repeated.
            this.Wheel = dw;
            this.NotifyChanged();
            this.Wheel = 0;
        }

        public void Down(params HidMouseButton[] buttons) {
            foreach (var button in buttons) {
                this.Buttons |= button;
            }
            this.NotifyChanged();
        }

        public void Up(params HidMouseButton[] buttons) {
            foreach (var button in buttons) {
                this.Buttons &= ~button;
            }
            this.NotifyChanged();
        }

        public void Click(HidMouseButton button) {
            this.Click(button, 1);
        }

        public void Click(HidMouseButton button, int repeat) {
            for (int i = 0; i < repeat; i++) {
                this.Down(button);
                Thread.Sleep(HOLD_TIME);
                this.Up(button);
            }
        }

        public void DoubleClick(HidMouseButton button) {
            this.Click(button, 2);
        }

        public HidMouseButton GetButton(string s) {
            var button = HidMouseButton.None;
            // This parse ignores case. On failure the enum's default value is returned.
            Enum.TryParse(s, true, out button);
            return button;
        }
    }
}
