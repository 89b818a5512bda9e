/*
 * Wraps the uuirtdrv driver's native calls for one USB-UIRT. The constructor opens a handle that
 * Transmit, LearnAsync and Dispose all reuse, and Dispose closes it. LearnAsync runs the blocking
 * UUIRTLearnIR on a background thread, and the progress delegate handed to the driver raises
 * Learning. A true return raises LearnCompleted with the learned code. A four-byte unmanaged flag
 * is shared with the driver: it is zeroed before each learn and set to 1 by Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace UsbUirt
{
    /// <summary>
    /// Code formats of the USB-UIRT driver.
    /// </summary>
    public enum CodeFormat
    {
        Default = 0x0000,
        Pronto = 0x0010
    }

    public class LearningEventArgs : EventArgs
    {
        public int Progress { get; private set; }

        public LearningEventArgs(int progress)
        {
            this.Progress = progress;
        }
    }

    public class LearnCompletedEventArgs : EventArgs
    {
        public string Code { get; private set; }

        public LearnCompletedEventArgs(string code)
        {
            this.Code = code;
        }
    }

    /// <summary>
    /// A USB-UIRT, opened through its driver (uuirtdrv): transmits codes and learns them.
    /// </summary>
    public class Controller : IDisposable
    {
        /// <summary>
        /// OnProgress matches this signature but passes on only progress; quality, carrier and
        /// userData are dropped.
        /// </summary>
        private delegate void LearnCallback(uint progress, uint quality, uint carrier, IntPtr userData);

        [DllImport("uuirtdrv.dll")]
        private static extern IntPtr UUIRTOpen();

        [DllImport("uuirtdrv.dll")]
        private static extern bool UUIRTClose(IntPtr handle);

        [DllImport("uuirtdrv.dll")]
        private static extern bool UUIRTTransmitIR(IntPtr handle, string code, int format, int repeat, int inactivityWait, IntPtr waitEvent, IntPtr reserved0, IntPtr reserved1);

        [DllImport("uuirtdrv.dll")]
        private static extern bool UUIRTLearnIR(IntPtr handle, int format, StringBuilder code, LearnCallback progress, IntPtr userData, IntPtr abort, uint param1, IntPtr reserved0, IntPtr reserved1);

        private IntPtr handle;
        private IntPtr abort;
        /// <summary>
        /// Kept in a field so the delegate stays referenced as long as the Controller does; a
        /// delegate made inline for the call could be collected while native code still holds its
        /// function pointer.
        /// </summary>
        private LearnCallback callback;

        public event EventHandler<LearningEventArgs> Learning;
        public event EventHandler<LearnCompletedEventArgs> LearnCompleted;

        /// <summary>
        /// Throws when the driver is missing or no USB-UIRT is plugged in.
        /// </summary>
        public Controller()
        {
            this.handle = UUIRTOpen();
            // Only -1 counts as failure; any other handle, zero included, is kept and used.
            if (this.handle == new IntPtr(-1))
            {
                throw new InvalidOperationException("No USB-UIRT found.");
            }
            this.callback = this.OnProgress;
        }

        public void Transmit(string code, CodeFormat format, int repeat = 1)
        {
            // repeat is passed straight through; inactivity wait is 0 and the event and reserved
            // pointers are null.
            UUIRTTransmitIR(this.handle, code, (int)format, repeat, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Learns on a thread of its own: Learning reports the progress, LearnCompleted the code.
        /// </summary>
        public void LearnAsync()
        {
            if (this.abort == IntPtr.Zero)
            {
                // Allocated once on the first learn and reused; its four bytes hold the 32-bit
                // flag passed as the driver's abort argument.
                this.abort = Marshal.AllocHGlobal(4);
            }
            // Reset to 0 before every learn, so a 1 written by an earlier abort does not carry
            // over.
            Marshal.WriteInt32(this.abort, 0);
            var thread = new Thread(() =>
            {
                // The driver writes the learned code into this buffer, which holds up to 4096
                // characters.
                var code = new StringBuilder(4096);
                // LearnCompleted is raised only on a true return, and it runs on this learning
                // thread, not on the caller's.
                if (UUIRTLearnIR(this.handle, (int)CodeFormat.Default, code, this.callback, IntPtr.Zero, this.abort, 0, IntPtr.Zero, IntPtr.Zero) && this.LearnCompleted != null)
                {
                    this.LearnCompleted(this, new LearnCompletedEventArgs(code.ToString()));
                }
            });
            // Background, so a learn still waiting for a signal does not keep the process alive on
            // exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnProgress(uint progress, uint quality, uint carrier, IntPtr userData)
        {
            if (this.Learning != null)
            {
                this.Learning(this, new LearningEventArgs((int)progress));
            }
        }

        /// <summary>
        /// Stops a learning in progress and closes the device.
        /// </summary>
        public void Dispose()
        {
            // abort stays zero until the first LearnAsync, so before that there is no flag to set.
            if (this.abort != IntPtr.Zero)
            {
                Marshal.WriteInt32(this.abort, 1);
            }
            UUIRTClose(this.handle);
        }
    }
}
