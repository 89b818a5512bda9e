/*
 * Listens for RFCOMM connections on one service GUID and raises ClientAccepted for each client.
 * Start opens the listener and launches a background accept thread. Stop clears the active flag
 * and stops the listener, which ends that thread.
 */
using System;
using System.Threading;
using InTheHand.Net.Sockets;
using NLog;

namespace RemoteServer.Sockets.Raw
{
    /// <summary>
    /// The raw Bluetooth (RFCOMM) listener: a thread accepts the clients of a service and hands
    /// each socket on as a SocketEx.
    /// </summary>
    internal class BluetoothServerEx : ServerEx<BluetoothServerEx>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private BluetoothListener listener;
        private Guid service;

        /// <summary>
        /// Text that is not a GUID makes the Guid constructor throw here.
        /// </summary>
        public BluetoothServerEx(string service)
            : this(new Guid(service))
        {
        }

        public BluetoothServerEx(Guid service)
        {
            this.service = service;
        }

        public override void Start()
        {
            if (active)
            {
                return;
            }
            try
            {
                listener = new BluetoothListener(service);
                listener.Start();
                active = true;
            }
            catch (Exception ex)
            {
                // The server stays inactive and no thread starts, so Start can be called again
                // later.
                logger.ErrorException("Could not start Bluetooth listener (is there a Bluetooth adapter?)", ex);
                return;
            }
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public override void Stop()
        {
            if (!active)
            {
                return;
            }
            // Cleared before the listener stops, so the exception that unblocks the pending accept
            // is treated as shutdown and not logged.
            active = false;
            try
            {
                listener.Stop();
            }
            catch (Exception ex)
            {
                logger.TraceException("Exception while stopping Bluetooth listener", ex);
            }
        }

        private void AcceptLoop()
        {
            while (active)
            {
                try
                {
                    var client = listener.AcceptBluetoothClient();
                    // Handlers run on the accept thread, so the next client waits until they
                    // return.
                    OnClientAccepted(this, new SocketEx(client.Client));
                }
                catch (Exception ex)
                {
                    if (active)
                    {
                        logger.WarnException("Could not accept Bluetooth client", ex);
                        // Any other accept failure stops the server and reports the exception. The
                        // loop then exits because active is false.
                        Stop();
                        OnException(this, ex);
                    }
                }
            }
        }
    }
}
