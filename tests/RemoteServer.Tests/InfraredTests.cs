/*
 * Checks the infrared remotes: USB-UIRT transmission and learning, and the AsONE remotes without
 * an adapter. The device is named through RS_UUIRT_DEVICE, set in the native environment before
 * each test. The learning test needs an X display for its result dialog, which Display starts
 * through xvfb-run when none is set. Transmitted codes are read from the desktop log, and progress
 * from the status control of pushed layouts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RemoteServer.Extensibility;
using Xunit;

namespace RemoteServer.Tests
{
    public class InfraredTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Used both in the steps and in the expected log lines, so the code must reach the log
        /// unchanged.
        /// </summary>
        private const string Pronto = "0000 006D 0000 0002 0157 00AB 0015 0040";
        private ServerFixture server;

        /// <summary>
        /// setenv and unsetenv change the C library's environment, which native code reads; DISPLAY
        /// has to be set this way for libX11 to see it.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        public InfraredTests(ServerFixture server)
        {
            this.server = server;
            MainSettings.EnablePassword = false;
            Desktop.Set();
            // Set again before each test because the first test removes it.
            setenv("RS_UUIRT_DEVICE", "USB-UIRT", 1);
        }

        private static string Status(rPacket packet)
        {
            // Single fails unless the layout holds exactly one status control.
            return packet.Layout.Controls.Single(c => c.ID == "status").Text;
        }

        [Fact]
        public void UsbUirtTransmitsEachCodeInItsFormatAndNothingWithoutADevice()
        {
            using (var client = this.server.Connect())
            {
                // Format and Repeat are fields of the press action; without them the code goes out
                // in uuirt format once, as the second line shows.
                client.Step("action:Core.UsbUirt:press:Code=" + Pronto + ":Format=pronto:Repeat=2");
                client.Step("action:Core.UsbUirt:press:Code=R1234ABCD");
                // The pronto action sends a Pronto code without a Format field.
                client.Step("action:Core.UsbUirt:pronto:Code=" + Pronto);
                Assert.Equal(new[] { "uuirt transmit pronto repeat 2 " + Pronto, "uuirt transmit uuirt repeat 1 R1234ABCD", "uuirt transmit pronto repeat 1 " + Pronto }, Desktop.Lines(3));

                unsetenv("RS_UUIRT_DEVICE");
                client.Step("action:Core.UsbUirt:press:Code=R1234ABCD");
                // The hash round trip shows the press without a device was handled before the log
                // count is checked.
                Assert.NotNull(client.Step("hash").Hash);
                Assert.Equal(3, Desktop.Lines().Length);
            }
        }

        [Fact]
        public void UsbUirtHelperReportsLearningProgressThenShowsTheCodeInItsDialog()
        {
            // Runs before connecting so the dialog has a display to open on.
            Display.Ensure();
            using (var client = this.server.Connect())
            {
                // The code pressed before learning is the one the dialog is expected to show.
                client.Step("action:Core.UsbUirt:press:Code=R1234ABCD");
                client.Step("open:Zenvodor.USB-UIRT Helper");
                client.Step("action::learn");
                // Six pushes arrive in order, from waiting through four steps of progress to
                // completion.
                Assert.Equal(new[] { "Waiting for signal...", "Learning 25%", "Learning 50%", "Learning 75%", "Learning 100%", "Learning complete" },
                    Enumerable.Range(0, 6).Select(i => Status(client.Receive())));

                // The dialog runs its modal loop on the thread that learned; its text is read from here.
                Form dialog = null;
                // Polls up to 400 times, 50 ms apart, about 20 seconds, until the dialog exists
                // and is visible.
                for (int i = 0; i < 400 && (dialog == null || !dialog.Visible); i++)
                {
                    Thread.Sleep(50);
                    dialog = Application.OpenForms.OfType<UsbUirt.ResultDialog>().FirstOrDefault();
                }
                // The text is read before closing; BeginInvoke runs Close on the dialog's own
                // thread, and the assertion comes after so a mismatch still closes the dialog.
                var code = dialog.Controls[0].Text;
                dialog.BeginInvoke(new Action(dialog.Close));
                Assert.Equal("R1234ABCD", code);
            }
        }

        [Fact]
        public void AsOneRemotesSayThereIsNoAdapterAndTheSessionGoesOn()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:UnifiedIntents.AsONE");
                // Shooting without an adapter must not end the session.
                client.Step("action::shoot:Code=0A1F");
                client.Step("open:UnifiedIntents.AsONE Helper");
                // The helper pushes its connection attempt and then its failure.
                Assert.Equal("Connecting...", Status(client.Receive()));
                Assert.Equal("Could not connect", Status(client.Receive()));
                client.Step("action::learn");
                Assert.NotNull(client.Step("hash").Hash);
                // After the hash answer, learn pushes nothing within the 500 given to Receive.
                Assert.Null(client.Receive(500));
            }
        }

        /// <summary>
        /// The learn dialogs are windows: without a display, one of xvfb-run's, kept for as long
        /// as this process runs (its cat ends when this process closes its input).
        /// </summary>
        private static class Display
        {
            private static Process xvfb;

            public static void Ensure()
            {
                // Returns when a display is already set or this process started one earlier.
                if (Environment.GetEnvironmentVariable("DISPLAY") != null || xvfb != null)
                {
                    return;
                }
                // -a picks a free display number; the inner shell prints the display and its
                // authority file, then cat keeps xvfb-run alive reading the redirected input.
                xvfb = Process.Start(new ProcessStartInfo("xvfb-run", "-a sh -c 'echo $DISPLAY $XAUTHORITY; exec cat'")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                });
                // The first output line gives the display name and the authority path separated by
                // a space.
                var display = xvfb.StandardOutput.ReadLine().Split(' ');
                setenv("DISPLAY", display[0], 1);
                setenv("XAUTHORITY", display[1], 1);
                // xvfb-run may start its command before the server answers: wait until it does.
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                {
                    // Up to 100 tries, with the sleep after each failed one, about ten seconds; if
                    // none succeeds the method returns anyway.
                    var connection = XOpenDisplay(display[0]);
                    if (connection != IntPtr.Zero)
                    {
                        XCloseDisplay(connection);
                        break;
                    }
                }
            }
        }
    }
}
