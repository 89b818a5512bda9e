using System;
using System.Collections.Generic;

namespace RemoteServer.Extensibility
{
    public delegate void RemoteStateChangedDelegate(IRemote remote, rLayout layout);

    /// <summary>
    /// A remote: its layout, its state, and the actions it runs.
    /// </summary>
    public interface IRemote
    {
        event RemoteStateChangedDelegate StateChanged;
        IRemoteHost Host { get; set; }
        string ID { get; set; }
        rLayout GetLayout();
        rLayout GetState();
        object OnAction(string action, rExtras extras);
        void OnActivated();
        void OnDeactivated();
        void OnPollStatus();
    }

    /// <summary>
    /// What runs the remotes: it runs actions for them and logs for them.
    /// </summary>
    public interface IRemoteHost
    {
        object RunAction(IRemote remote, rAction action);
        void LogInfo(string s);
        void LogWarning(string s, Exception ex);
        void LogCritical(string s, Exception ex);
    }

    public abstract class RemoteBase : IRemote
    {
        public event RemoteStateChangedDelegate StateChanged;

        public IRemoteHost Host { get; set; }

        public string ID { get; set; }

        public virtual rLayout GetLayout()
        {
            return null;
        }

        public virtual rLayout GetState()
        {
            return null;
        }

        public virtual object OnAction(string action, rExtras extras)
        {
            return null;
        }

        public virtual void OnActivated()
        {
        }

        public virtual void OnDeactivated()
        {
        }

        public virtual void OnPollStatus()
        {
        }

        /// <summary>
        /// A value of the settings store, by key.
        /// </summary>
        protected string GetString(string key, string def)
        {
            return Settings.GetString(key, def);
        }

        protected void PutString(string key, string value)
        {
            Settings.PutString(key, value);
        }

        /// <summary>
        /// Pushes the remote's state; polled remotes call this often, and a state in which no
        /// control changed is not sent.
        /// </summary>
        protected void ChangeState()
        {
            var state = this.GetState();
            if (state != null && state.Default == null && state.Controls != null && state.Controls.Count == 0)
            {
                return;
            }
            this.ChangeState(state);
        }

        protected void ChangeState(params rControl[] controls)
        {
            this.ChangeState(new rLayout { Controls = new List<rControl>(controls) });
        }

        protected void ChangeState(rLayout layout)
        {
            if (layout != null && this.StateChanged != null)
            {
                this.StateChanged(this, layout);
            }
        }
    }
}
