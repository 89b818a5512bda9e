/*
 * Exposes each persisted option as a static property over the Settings store, read under a key
 * equal to the property name, with the default given in its getter. Nothing is cached here: every
 * get reads the store again and every set writes straight back, so the next read sees a change.
 * Consumers may still capture a value at one moment, as a connection does with Sync when it is
 * created.
 */
using System.Text;
using System.Net;

using RemoteServer.Remotes.Clients.Bluetooth;
using RemoteServer.Extensibility;

namespace RemoteServer
{
    public class MainSettings
    {
        #region main settings
        /// <summary>
        /// Boolean options default to true except SuppressWarnings, ForceLegacyInput,
        /// EnablePassword, EnableEncryption, OnlyUsers and WebEnabled.
        /// </summary>
        public static bool AutoRun
        {
            get
            {
                return Settings.GetBool("AutoRun", true);
            }
            set
            {
                Settings.PutBool("AutoRun", value);
            }
        }

        public static bool ShowWelcome
        {
            get
            {
                return Settings.GetBool("ShowWelcome", true);
            }
            set
            {
                Settings.PutBool("ShowWelcome", value);
            }
        }

        public static bool CheckUpdates
        {
            get
            {
                return Settings.GetBool("CheckUpdates", true);
            }
            set
            {
                Settings.PutBool("CheckUpdates", value);
            }
        }

        public static bool ShowSystemTray
        {
            get
            {
                return Settings.GetBool("ShowSystemTray", true);
            }
            set
            {
                Settings.PutBool("ShowSystemTray", value);
            }
        }

        public static bool ShowSettings
        {
            get
            {
                return Settings.GetBool("ShowSettings", true);
            }
            set
            {
                Settings.PutBool("ShowSettings", value);
            }
        }

        public static bool SuppressWarnings
        {
            get { return Settings.GetBool("SuppressWarnings", false); }
            set { Settings.PutBool("SuppressWarnings", value); }
        }

        /// <summary>
        /// Kept as a plain string; no date format is applied or checked here.
        /// </summary>
        public static string LastUpdateCheck
        {
            get { return Settings.GetString("LastUpdateCheck", ""); }
            set { Settings.PutString("LastUpdateCheck", value); }
        }

        /// <summary>
        /// Copied into each connection's server capabilities when the connection is created, so
        /// toggling it affects only connections made afterwards.
        /// </summary>
        public static bool Sync
        {
            get
            {
                return Settings.GetBool("Sync", true);
            }
            set
            {
                Settings.PutBool("Sync", value);
            }
        }

        /// <summary>
        /// Stamped as Source on every reply, pushed packet and remote description a connection
        /// produces.
        /// </summary>
        public static string Identity
        {
            get
            {
                return Settings.GetString("Identity", "");
            }
            set
            {
                Settings.PutString("Identity", value);
            }
        }

        public static bool ForceLegacyInput
        {
            get
            {
                return Settings.GetBool("ForceLegacyInput", false);
            }
            set
            {
                Settings.PutBool("ForceLegacyInput", value);
            }
        }

        public static string DisabledRemotes
        {
            get
            {
                return Settings.GetString("DisabledRemotes", "");
            }
            set
            {
                Settings.PutString("DisabledRemotes", value);
            }
        }

        public static string RootRemotesPath
        {
            get
            {
                return Settings.GetString("RootRemotesPath", "");
            }
            set
            {
                Settings.PutString("RootRemotesPath", value);
            }
        }

        #endregion

        #region security settings

        /// <summary>
        /// When false, any Authenticate request succeeds and neither Password nor EnableEncryption
        /// is consulted.
        /// </summary>
        public static bool EnablePassword
        {
            get
            {
                return Settings.GetBool("EnablePassword", false);
            }
            set
            {
                Settings.PutBool("EnablePassword", value);
            }
        }

        /// <summary>
        /// Takes effect only together with EnablePassword: a connection turns encryption on after a
        /// correct password, never along the passwordless path.
        /// </summary>
        public static bool EnableEncryption
        {
            get
            {
                return Settings.GetBool("EnableEncryption", false);
            }
            set
            {
                Settings.PutBool("EnableEncryption", value);
            }
        }


        /// <summary>
        /// A connection appends it to its per-connection nonce, hashes the result with SHA-256 and
        /// compares that with the client's digest, ignoring letter case.
        /// </summary>
        public static string Password
        {
            get
            {
                return Settings.GetString("Password", "");
            }
            set
            {
                Settings.PutString("Password", value);
            }
        }

        public static bool OnlyUsers
        {
            get
            {
                return Settings.GetBool("OnlyUsers", false);
            }
            set
            {
                Settings.PutBool("OnlyUsers", value);
            }
        }

        public static string Users
        {
            get
            {
                return Settings.GetString("Users", "");
            }
            set
            {
                Settings.PutString("Users", value);
            }
        }



        #endregion

        #region connection settings

        #region TCP settings

        /// <summary>
        /// TCP, UDP and Bluetooth are enabled by default, while web access is not.
        /// </summary>
        public static bool TcpEnabled
        {
            get
            {
                return Settings.GetBool("TcpEnabled", true);
            }
            set
            {
                Settings.PutBool("TcpEnabled", value);
            }
        }

        /// <summary>
        /// Shares its default with UdpPort; the two are stored under separate keys, so changing one
        /// leaves the other as it was.
        /// </summary>
        public static int TcpPort
        {
            get
            {
                return Settings.GetInt("TcpPort", 9512);
            }
            set
            {
                Settings.PutInt("TcpPort", value);
            }
        }

        /// <summary>
        /// Stored as text; the default is the string form of IPAddress.Any, meaning all IPv4
        /// interfaces.
        /// </summary>
        public static string TcpAddress
        {
            get
            {
                return Settings.GetString("TcpAddress", IPAddress.Any.ToString());
            }
            set
            {
                Settings.PutString("TcpAddress", value);
            }
        }

        #endregion

        #region Web settings

        public static bool WebEnabled
        {
            get
            {
                return Settings.GetBool("WebEnabled", false);
            }
            set
            {
                Settings.PutBool("WebEnabled", value);
            }
        }

        public static int WebPort
        {
            get
            {
                return Settings.GetInt("WebPort", 80);
            }
            set
            {
                Settings.PutInt("WebPort", value);
            }
        }

        public static string WebAddress
        {
            get
            {
                return Settings.GetString("WebAddress", IPAddress.Any.ToString());
            }
            set
            {
                Settings.PutString("WebAddress", value);
            }
        }

        /// <summary>
        /// Keys.GenerateKey() runs as the default argument on every read, whether or not a key is
        /// stored; when one is stored, the generated value goes unused.
        /// </summary>
        public static string WebKey
        {
            get
            {
                return Settings.GetString("WebKey", Keys.GenerateKey());
            }
            set
            {
                Settings.PutString("WebKey", value);
            }
        }

        #endregion

        #region UDP settings

        public static bool UdpEnabled
        {
            get
            {
                return Settings.GetBool("UdpEnabled", true);
            }
            set
            {
                Settings.PutBool("UdpEnabled", value);
            }
        }

        public static int UdpPort
        {
            get
            {
                return Settings.GetInt("UdpPort", 9512);
            }
            set
            {
                Settings.PutInt("UdpPort", value);
            }
        }

        #endregion

        #region bluetooth settings

        public static bool BluetoothEnabled
        {
            get
            {
                return Settings.GetBool("BluetoothEnabled", true);
            }
            set
            {
                Settings.PutBool("BluetoothEnabled", value);
            }
        }

        public static string BluetoothServiceGuid
        {
            get
            {
                return Settings.GetString("BluetoothServiceGuid", "B4406055-BAC6-4426-BB64-9D390B668328");
            }
            set
            {
                Settings.PutString("BluetoothServiceGuid", value);
            }
        }

        public static string DefaultMac
        {
            get
            {
                return Settings.GetString("DefaultMac", "");
            }
            set
            {
                Settings.PutString("DefaultMac", value);
            }
        }

        #endregion

        #region discovery settings

        /// <summary>
        /// Held as a single host:port string; nothing here parses or checks it.
        /// </summary>
        public static string DiscoveryEndPoint
        {
            get
            {
                return Settings.GetString("DiscoveryEndPoint", "224.237.248.237:64555");
            }
            set
            {
                Settings.PutString("DiscoveryEndPoint", value);
            }
        }

        #endregion

        #endregion
    }
}
