using System;
using System.IO;
using InTheHand.Net.Sockets;

namespace Drarotec
{
    /// <summary>
    /// Drarotec AsONE Remote - connecting to the paired AsONE
    /// </summary>
    partial class AsOneController
    {
        /// <summary>
        /// Connects to the first AsONE among the paired Bluetooth devices.
        /// </summary>
        public void Connect()
        {
            if (client == null)
                client = new BluetoothClient();

            foreach (BluetoothDeviceInfo device in client.PairedDevices)
            {
                if (device.DeviceName.IndexOf("AsONE", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Connect(device.DeviceAddress.ToString());
                    return;
                }
            }
            throw new IOException("No AsONE is paired with this computer.");
        }
    }
}
