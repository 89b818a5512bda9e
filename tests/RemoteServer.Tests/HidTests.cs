/*
 * Checks the HID reports built by the shared HID client, for the joystick through the server's
 * Core.HID actions and for keyboard, mouse, joystick and digitizer by calling the client directly.
 * Each report appears in the desktop log as one line, and the fake desktop is emptied before each
 * test so only that test's reports are compared.
 */
using System.Linq;
using RemoteServer.Extensibility.Actions.HID;
using Xunit;

namespace RemoteServer.Tests
{
    public class HidTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;
        /// <summary>
        /// The client shared through HidActions; the last test shows it is connected to the device,
        /// unlike one made with new.
        /// </summary>
        private HidClient client = HidActions.Client;

        public HidTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            Desktop.Set();
        }

        [Fact]
        public void HidServiceUpdatesTheJoystickReportKeepingTheOtherValues()
        {
            using (var client = this.server.Connect())
            {
                client.Step("action:Core.HID:joystick:Y=10:Z=20");
                client.Step("action:Core.HID:throttle:T=200");
                client.Step("action:Core.HID:throttle:T=0");
                // Each throttle update keeps x and y from the joystick action; throttles of 200
                // and 0 are reported as 72 and -127.
                Assert.Equal(new[] { "hid joystick x 10 y 20 throttle 0 buttons 0x0000", "hid joystick x 10 y 20 throttle 72 buttons 0x0000",
                    "hid joystick x 10 y 20 throttle -127 buttons 0x0000" }, Desktop.Lines(3));
            }
        }

        [Fact]
        public void KeyboardReportsHoldKeysAndModifiersAndTypeCharactersByTheirKeysOrByAltCodes()
        {
            this.client.Keyboard.Chord(HidKeyboardCode.LeftControl, HidKeyboardCode.C);
            this.client.Keyboard.Character('B');
            this.client.Keyboard.Text("Й");
            this.client.Keyboard.Down(HidKeyboardCode.A, HidKeyboardCode.LeftShift);
            this.client.Keyboard.Release();
            // Every press is followed by an all-zero report that releases it; Chord holds the
            // modifier and the key together in one report.
            Assert.Equal(new[] {
                "hid keyboard flags 0x01 keys E0 06 00 00 00 00", "hid keyboard flags 0x00 keys 00 00 00 00 00 00",
                "hid keyboard flags 0x02 keys 05 00 00 00 00 00", "hid keyboard flags 0x00 keys 00 00 00 00 00 00",
                "hid keyboard flags 0x04 keys E2 00 00 00 00 00", "hid keyboard flags 0x04 keys E2 59 00 00 00 00",
            }, Desktop.Lines(6).Take(6));
            // Only the last three of sixteen lines are compared: the release that ends the
            // alt-code text, Down with A and Shift in one report, and Release; the lines between
            // these and the first six are not checked.
            Assert.Equal(new[] {
                "hid keyboard flags 0x00 keys 00 00 00 00 00 00",
                "hid keyboard flags 0x02 keys 04 E1 00 00 00 00", "hid keyboard flags 0x00 keys 00 00 00 00 00 00",
            }, Desktop.Lines(16).Skip(13));
        }

        [Fact]
        public void MouseJoystickAndDigitizerReportTheirState()
        {
            // A move of 300 is split into reports of at most 127 each, 127, 127 and 46, and the y
            // move follows in its own report.
            this.client.Mouse.MoveTo(300, -5);
            this.client.Mouse.DoubleClick(HidMouseButton.Left);
            // Each click of the double click is a pressed report and then a released one.
            this.client.Mouse.Scroll(-3);
            this.client.Joystick.Move(10, -10);
            // Button 3 sets bit 0x0004, 1 shifted left by 2, and clicking reports it set and then
            // cleared.
            this.client.Joystick.ButtonClick(3);
            this.client.Digitizer.Move(1000, 300);
            Assert.Equal(new[] {
                "hid mouse buttons 0 x 127 y 0 wheel 0", "hid mouse buttons 0 x 127 y 0 wheel 0", "hid mouse buttons 0 x 46 y 0 wheel 0",
                "hid mouse buttons 0 x 0 y -5 wheel 0",
                "hid mouse buttons 1 x 0 y 0 wheel 0", "hid mouse buttons 0 x 0 y 0 wheel 0", "hid mouse buttons 1 x 0 y 0 wheel 0", "hid mouse buttons 0 x 0 y 0 wheel 0",
                "hid mouse buttons 0 x 0 y 0 wheel -3",
                "hid joystick x 10 y -10 throttle 0 buttons 0x0000", "hid joystick x 10 y -10 throttle 0 buttons 0x0004", "hid joystick x 10 y -10 throttle 0 buttons 0x0000",
                "hid digitizer status 0 x 1000 y 300",
            }, Desktop.Lines(13));
        }

        [Fact]
        public void OnlyAClientConnectedToTheDeviceSendsReports()
        {
            using (var unconnected = new HidClient())
            {
                unconnected.Keyboard.Press(HidKeyboardCode.A);
                // A client not connected to the device returns false and logs nothing, as the
                // single log line below shows.
                Assert.False(unconnected.UpdateControl(HidCommandID.None));
            }
            // The shared connected client returns true and reports command 0.
            Assert.True(this.client.UpdateControl(HidCommandID.None));
            Assert.Equal(new[] { "hid command 0" }, Desktop.Lines(1));
        }
    }
}
