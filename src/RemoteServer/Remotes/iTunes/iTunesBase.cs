/*
 * Base for iTunes remotes that keeps the iTunes executable path as a static setting and starts it
 * when OnLaunch runs.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using iTunesInterop;

namespace RemoteServer.Remotes.iTunes {
    public abstract class iTunesBase : RemoteBase {

        [Setting("The Path to iTunes executable.", false)]
        public static string ExePath = @"%programfiles(x86)%\iTunes\iTunes.exe";

        protected void OnLaunch() {
            TaskActions.Start(ExePath);
        }
    }

}
