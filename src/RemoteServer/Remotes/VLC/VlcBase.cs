/*
 * Holds the shared VLC executable path setting and starts that path when a derived remote calls
 * OnLaunch.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.VLC
{
    public abstract class VlcBase : RemoteBase
    {
        [Setting("The Path to VLC executable.")]
        public static string ExePath = @"%programfiles(x86)%\VideoLAN\VLC\vlc.exe";

        protected void OnLaunch()
        {
            TaskActions.Start(ExePath);
        }
    }
}
