/*
 * Abstract remote base that adds one static setting for the MediaMonkey executable path, flagged
 * with canWrite false.
 */
using RemoteServer.Extensibility;

namespace RemoteServer.Remotes.MediaMonkey
{
    public abstract class MediaMonkeyBase : RemoteBase
    {
        #region Constructor

        protected MediaMonkeyBase()
        {

        }
        #endregion

        #region Settings

        /// <summary>
        /// The default keeps %programfiles(x86)% as literal text, since this assignment does not
        /// expand it.
        /// </summary>
        [Setting(
            description: "The Path to MediaMonkey executable.",
            canWrite: false)]
        public static string ExePath = "%programfiles(x86)%/MediaMonkey/MediaMonkey.exe";
        #endregion
    }
}
