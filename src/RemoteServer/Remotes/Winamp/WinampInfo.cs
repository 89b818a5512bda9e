using System;

namespace RemoteServer.Remotes.Winamp
{
    /// <summary>
    /// What the player shows: its title and its state, passed to WinampInfoChangedDelegate.
    /// </summary>
    public class WinampInfo
    {
        public String Content { get; set; }
        public WinampState State { get; set; }

        public WinampInfo()
        {
            this.Content = "";
            this.State = WinampState.Stopped;
        }

        public override bool Equals(object obj)
        {
            var info = obj as WinampInfo;
            if (info != null)
            {
                return info.Content == this.Content && info.State == this.State;
            }

            return base.Equals(obj);
        }
    }
}
