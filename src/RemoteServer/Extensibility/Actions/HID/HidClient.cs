using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RemoteServer.Extensibility.Actions.HID {
    /// <summary>
    /// Describe HID Interface API. Exposes methods to send commands or remote control an HID device.
    /// </summary>
    public class HidClient : IDisposable {

        private IntPtr cHandle { get; set; }
        private IntPtr mHandle { get; set; }

        /// <summary>
        /// Keyboard Status.
        /// </summary>
        public HidKeyboard Keyboard { get; set; }

        /// <summary>
        /// Mouse Status.
        /// </summary>
        public HidMouse Mouse { get; set; }

        /// <summary>
        /// Joystick Status.
        /// </summary>
        public HidJoystick Joystick { get; set; }

        /// <summary>
        /// Digitizer Status.
        /// </summary>
        public HidDigitizer Digitizer { get; set; }

        /// <summary>
        /// Create a new instance of this HidClient.
        /// </summary>
        public HidClient() {
            this.cHandle = IntPtr.Zero;
            this.mHandle = IntPtr.Zero;

            this.Keyboard = new HidKeyboard();
            this.Keyboard.Changed += this.OnKeyboardChanged;
            this.Mouse = new HidMouse();
            this.Mouse.Changed += this.OnMouseChanged;
            this.Joystick = new HidJoystick();
            this.Joystick.Changed += this.OnJoystickChanged;
            this.Digitizer = new HidDigitizer();
            this.Digitizer.Changed += this.OnDigitizerChanged;
        }

        /// <summary>
        /// Digitizer Changed Event.
        /// </summary>
        private void OnDigitizerChanged() {
            // Each change sends the whole current state, not just the field that changed.
            var r = new HidDigiReport();
            
            r.ReportID = HidReportID.Digi;
            r.XValue = this.Digitizer.X;
            r.YValue = this.Digitizer.Y;
            r.Status = this.Digitizer.Status;
            
            this.UpdateControl(r);
        }
        
        /// <summary>
        /// Joystick Changed Event.
        /// </summary>
        private void OnJoystickChanged() {
            var r = new HidJoystickReport();

            r.ReportID    = HidReportID.Joystick;
            r.XValue      = this.Joystick.X;
            r.YValue      = this.Joystick.Y;
            r.Throttle    = this.Joystick.Throttle;
            r.Buttons     = this.Joystick.Buttons;
            
            this.UpdateControl(r);
        }

        /// <summary>
        /// Sends a joystick report with these values, as HidRemote calls it. The report carries
        /// neither the hat nor the rotation.
        /// </summary>
        public bool UpdateJoystick(ushort buttons, byte hat, byte x, byte y, byte rx, byte ry, sbyte throttle) {
            var r = new HidJoystickReport();

            r.ReportID    = HidReportID.Joystick;
            r.XValue      = (sbyte)x;
            r.YValue      = (sbyte)y;
            r.Throttle    = throttle;
            r.Buttons     = buttons;

            return this.UpdateControl(r);
        }

        /// <summary>
        /// Mouse Changed Event.
        /// </summary>
        private void OnMouseChanged() {
            var r         = new HidMouseReport();

            r.ReportID    = HidReportID.Mouse;
            r.Button      = this.Mouse.Buttons;
            r.WheelPosition = this.Mouse.Wheel;
            r.XValue      = this.Mouse.X;
            r.YValue      = this.Mouse.Y;
            this.UpdateControl(r);
        }

        /// <summary>
        /// Keyboard Changed Event.
        /// </summary>
        void OnKeyboardChanged() {
            // Keys is always six entries long, so the report length stays fixed whatever the
            // number of held keys.
            var r = new HidKeyboardReport();

            r.ReportID  = HidReportID.Keyboard;
            r.KeyCodes  = this.Keyboard.Keys;
            r.KeyFlags  = this.Keyboard.Flags;
            this.UpdateControl(r);
        }

        /// <summary>
        /// Connect to the HID device.
        /// </summary>
        /// <returns>True when successfully found and connected to the device. Otherwise, false.</returns>
        public bool Connect() {
            // 0xFF00 does not fit in a signed short, so unchecked keeps the bit pattern instead of
            // failing to compile.
            short pvid = unchecked((short) 0xFF00);

            // Interface 1 is the handle every report is written to. Interface 2 only gets its
            // input-buffer count set here.
            this.cHandle = Native.SearchMatchingHardwareID(pvid, 1);

            // If there was no interface found return
            if (this.cHandle == IntPtr.Zero) {
                // no interface found
                return false;
            }

            // If this lookup fails, the first handle is already open, so Disconnect must close it
            // before returning false.
            this.mHandle = Native.SearchMatchingHardwareID(pvid, 2);

            // If there was no interface found return
            if (this.mHandle == IntPtr.Zero) {
                // no interface found
                this.Disconnect();
                return false;
            }

            // Set the number of buffers
            if (!Win32.HidD_SetNumInputBuffers(this.mHandle, 10)) {
                Console.WriteLine("failed HidD_SetNumInputBuffers {0}\n", Marshal.GetLastWin32Error());
                this.Disconnect();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disconnect from the device.
        /// </summary>
        public void Disconnect() {
            // Both handles are set back to zero afterwards, so calling this again (for example
            // from Dispose after a failed Connect) closes nothing twice.
            if (this.cHandle != IntPtr.Zero) {
                Win32.CloseHandle(this.cHandle);
            }

            if (this.mHandle != IntPtr.Zero) {
                Win32.CloseHandle(this.mHandle);
            }

            this.cHandle = IntPtr.Zero;
            this.mHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Dispose of all of the resources used by this HidClient.
        /// </summary>
        public void Dispose() {
            this.Disconnect();
        }

        /// <summary>
        /// Update the HID Control with a Report Command ID.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>True if successfully send the command. Otherwise, false.</returns>
        public bool UpdateControl(HidCommandID command) {
            return UpdateControl(null, command);
        }

        /// <summary>
        /// Update the HID Control with a report.
        /// </summary>
        /// <param name="report">The data to send with the command.</param>
        /// <returns>True if successfully send the command. Otherwise, false.</returns>
        public bool UpdateControl(object report) {
            // A bare report goes out with command 0. A bare command goes out with no report and a
            // length of 0.
            return UpdateControl(report, 0);
        }

        /// <summary>
        /// Update the HID Control with a report and Report Command ID.
        /// </summary>
        /// <param name="report">The data to send with the command.</param>
        /// <param name="command">The command.</param>
        /// <returns>True if successfully send the command. Otherwise, false.</returns>
        public bool UpdateControl(object report, HidCommandID command) {
            // The packet is the control header followed by the raw report bytes. ReportLength is
            // the report's marshalled size cast to a byte, so it only holds for reports under 256
            // bytes.
            var header = new HidControlReportHeader();
            header.ReportID = HidReportID.Control;
            header.ReportCommand = command;

            if (report != null) {
                header.ReportLength = (byte)Marshal.SizeOf(report);
            } else {
                header.ReportLength = 0;
            }

            var packet = new List<byte>();
            packet.AddRange(Native.RawSerialize(header));

            if (report != null) {
                packet.AddRange(Native.RawSerialize(report));
            }

            // The packet is handed over with a fixed output length of 65 bytes whatever its real
            // size.
            var outputLength = 65; //  1: control  2: header 3: parameter 4: data

            // Reports always go to the first interface handle. When Connect has not succeeded,
            // that handle is IntPtr.Zero.
            return Native.HidOutput(true, this.cHandle, packet.ToArray(), outputLength);
        }

    }
}
