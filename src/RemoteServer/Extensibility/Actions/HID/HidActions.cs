using System.Xml.Serialization;
using System.Windows.Forms;
using System.Media;

namespace RemoteServer.Extensibility.Actions.HID {
    /// <summary>
    /// Describe HID Interface API. Exposes methods to remote control an HID Server device.
    /// </summary>
    public class HidActions {

        private static HidClient client { get; set; }
        
        /// <summary>
        /// Get a new HID client.
        /// </summary>
        public static HidClient Client {
            get { return client; }
        }

        /// <summary>
        /// Initialize a new HID client and connect to the HID device.
        /// </summary>
        static HidActions() {
            // This runs once, on first use of HidActions. The Connect result is not checked, so
            // Client exists even when no device was found, and later sends then go to a zero
            // handle.
            client = new HidClient();
            client.Connect();
        }
    }
}
