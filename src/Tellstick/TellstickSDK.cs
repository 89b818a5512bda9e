using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace Tellstick
{
    /// <summary>
    /// Class to manage all contact with the telldus shared library.
    /// </summary>
	public class TellstickController
	{
        /// <summary>
        /// Method flags.
        /// </summary>
		public const int TELLSTICK_TURNON = 1;
		/// <summary>
		/// The flags are bits, so combined abilities are sums, e.g. 1 + 2 + 16 = 19.
		/// </summary>
		public const int TELLSTICK_TURNOFF = 2;
		public const int TELLSTICK_DIM = 16;
		/// <summary>
		/// A command's result on success; the library's error codes are negative.
		/// </summary>
		public const int TELLSTICK_SUCCESS = 0;


        /// <summary>
        /// The native library is loaded by name at the first call; a missing library and a command's
        /// error both reach the caller as exceptions.
        /// </summary>
        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdTurnOn")]
        private static extern int tdTurnOn(int intDeviceId);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdTurnOff")]
        private static extern int tdTurnOff(int intDeviceId);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdDim")]
        private static extern int tdDim(int intDeviceId, int intDimLevel);



        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdGetNumberOfDevices")]
        private static extern int tdGetNumberOfDevices();

        /// <summary>
        /// The library owns the strings it returns: they are read with ReadString, which releases them.
        /// </summary>
        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdGetName")]
        private static extern IntPtr tdGetName(int intDeviceId);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdGetModel")]
        private static extern IntPtr tdGetModel(int intDeviceId);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdReleaseString")]
        private static extern void tdReleaseString(IntPtr stringToRelease);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdGetDeviceId")]
        private static extern int tdGetDeviceId(int intDeviceIndex);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdGetDeviceType")]
        private static extern int tdGetDeviceType(int intDeviceId);

        [DllImportAttribute("TelldusCore.dll", EntryPoint = "tdMethods")]
        private static extern int tdMethods(int intDeviceId, int intMethodSupported);

        /// <summary>
        /// Copies a string the library returned and hands it back to the library's release call.
        /// </summary>
        private static string ReadString(IntPtr text)
        {
            string value = Marshal.PtrToStringAnsi(text);
            tdReleaseString(text);
            return value;
        }

        /// <summary>
        /// Throws when the library answers a command with anything but success.
        /// </summary>
        private static void Check(int result, int deviceID, string command)
        {
            if (result != TELLSTICK_SUCCESS)
            {
                throw new InvalidOperationException("Tellstick " + command + " of device " + deviceID + " failed with error " + result);
            }
        }

        /// <summary>
        /// The tdTurnOn method will send a turn on command to the device specified by the deviceId value.
        /// </summary>
        /// <param name="deviceID">The deviceid of the device in question (tdGetDeviceId() can be used to determine id). </param> 
        /// 
        // tdMethods = 3 = tdTurnOn & tdTurnOff
        public static void TurnOn(int deviceID)
        {
            Check(tdTurnOn(deviceID), deviceID, "turn on");
        }

        /// <summary>
        /// The tdTurnOff method will send a turn off command to the device specified by the deviceId value.
        /// </summary>
        /// <param name="deviceID">The deviceid of the device in question (tdGetDeviceId() can be used to determine id). </param> 

        public static void TurnOff(int deviceID)
        {
            Check(tdTurnOff(deviceID), deviceID, "turn off");
        }


        /// <summary>
        /// The tdDim method will send a dim command to the device specified by the deviceId value. The specified level of dim will be set to the device.
        /// If 0 is sent it will call off.
        /// </summary>
        /// <param name="deviceID">The deviceid of the device in question (tdGetDeviceId() can be used to determine id). </param> 
        /// <param name="dimValue">An 8 bit number (0-255) identifying the level of dim.</param> 
        /// 
        // tdMethods = 16 = tdDim
        public static void Dim(int deviceID, int dimValue)
        {
            // Level 0 is sent as a turn off rather than as a dim command.
            if (dimValue == 0)
            {
                TurnOff(deviceID);
                return;
            }
            Check(tdDim(deviceID, dimValue), deviceID, "dim");
        }


        /// <summary>
        /// Set all devices
        /// </summary>
        /// <param name="on"></param>
        public static void TurnAll(bool on)
        {
            // The count is read once, and each index is mapped to a device ID before use, because
            // indexes and IDs differ.
            for (int i = 0, l = tdGetNumberOfDevices(); i < l; i++)
            {
                int id = tdGetDeviceId(i);
                if (on)
                    TurnOn(id);
                else
                    TurnOff(id);
            }
        }

        /// <summary>
        /// Get all the devices and their details
        /// </summary>
        /// <returns></returns>
        public static List<TellstickDevice> GetDevices()
        {
            List<TellstickDevice> devices = new List<TellstickDevice>();
            // tdGetNumberOfDevices is outside the per-device try, so a failure there propagates to
            // the caller.
            for (int i = 0, l = tdGetNumberOfDevices(); i < l; i++)
            {
                // A device that fails while being read is skipped, and the rest are still
                // returned.
                try
                {
                    int id = tdGetDeviceId(i);
                    string name = ReadString(tdGetName(id));
                    string model = ReadString(tdGetModel(id));

                    // 19 asks about TURNON, TURNOFF and DIM together; the answer is tested against
                    // those same flags below.
                    int Ability = tdMethods(id, 19);

                    bool TurnOnEnabled = (Ability & TELLSTICK_TURNON) > 0;
                    bool TurnOffEnabled = (Ability & TELLSTICK_TURNOFF) > 0;
                    bool DimEnabled = (Ability & TELLSTICK_DIM) > 0;

                    devices.Add(new TellstickDevice
                    {
                        ID = id,
                        Name = name,
                        Model = model,
                        TurnOnEnabled = TurnOnEnabled,

                        TurnOffEnabled = TurnOffEnabled,
                        DimEnabled = DimEnabled
                    });
                }
                catch { }
            }
            return devices;
        }

	}

  

    

    /// <summary>
    /// Easier format to work with than the one TellstickController provides.
    /// </summary>
	public class TellstickDevice
	{
		/// <summary>
		/// ID is the native device ID, not the index used to enumerate devices.
		/// </summary>
		public int ID { get; set; }
		public string Name { get; set; }
		public string Model { get; set; }
		public bool TurnOnEnabled { get; set; }
		public bool TurnOffEnabled { get; set; }
		public bool DimEnabled { get; set; }
	}
}
