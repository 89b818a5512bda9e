/*
 * Exposes system power operations to the remote client. PowerRemote builds a grid of toggles and a
 * list of action names. OnAction lowercases each incoming command and forwards it to a
 * PowerController created with the remote instance. PowerController carries out each operation
 * through a native call, Windows Forms SetSuspendState, or the shutdown command-line tool. Restart
 * and shutdown wait Timeout seconds, and abort can cancel them during that wait.
 */
using System;
using System.Collections.Generic;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace RemoteServer.Remotes.Power
{
    /// <summary>
    /// Provides a power remote.
    /// </summary>
    [Remote("Power", Description = "Remote system power control.", Author = "Zenvodor", Icon = "Standard.Power.Icon.png")]
    public class PowerRemote : RemoteBase
    {
        /// <summary>
        /// Created once in the constructor and reused for every action on this instance.
        /// PowerController itself holds no per-instance state.
        /// </summary>
        private PowerController power;

        #region settings

        /// <summary>
        /// Gets the power timeout amount.
        /// </summary>
        [Setting("Time before shutdown/restart in seconds.", IsOptional=false)]
        public static int Timeout = 5;


        #endregion

        #region constructor
        /// <summary>
        /// Initialize a new instance of PowerRemote.
        /// </summary>
        public PowerRemote()
        {
            power = new PowerController();
        }

        #endregion

        #region remote
        /// <summary>
        /// Gets the layout for this server.
        /// </summary>
        public override rLayout GetLayout()
        {
            var layout = new rLayout();


            layout.Default = new rControl()
            {
                Type = rControlType.Grid,
                Children = new rControl[]
                { 
                    new rControl() 
                    { 
                        Type = rControlType.Row, 
                        Children=new[]
                        {
                            new rControl() { Type = rControlType.Toggle, Text = "Restart", OnClick="restart", Color="red"},
                            new rControl() { Type = rControlType.Toggle, Text = "Shutdown", OnClick="shutdown", Color="red"}
                        }
                    },

                    new rControl() 
                    { 
                        Type = rControlType.Row,
                        Children = new[]
                        {
                            new rControl() { Type = rControlType.Toggle, Text = "Log Off", OnClick="logoff"},
                            new rControl() { Type = rControlType.Toggle, Text = "Lock", OnClick="lock"}
                        }
                    },

                    new rControl() 
                    { 
                        Type = rControlType.Row, 
                        Children=new[]
                        {
                            new rControl() { Type = rControlType.Toggle, Text="Sleep", OnClick="sleep"},
                            new rControl() { Type = rControlType.Toggle, Text="Wake On Lan", OnClick="@wol"}
                        }
                    },

                    new rControl() 
                    { 
                        Type = rControlType.Row, 
                        Children=new[]
                        {
                            new rControl() { Type = rControlType.Toggle, Text="Hibernate", OnClick="hibernate"},
                            new rControl() { Type = rControlType.Toggle, Text="Abort", OnClick="abort"}
                        }
                    }
                }
            };

            layout.Actions = new List<rAction>();
            // Both "Logoff" and "Log off" are listed, and after lowercasing they reach the same
            // case.
            layout.Actions.AddRange(new rAction[] { "Lock", "Hibernate", "Shutdown", "Abort", "Logoff", "Log off", "Sleep", "Restart"});

            return layout;
        }

        #endregion

        #region handlers
        /// <summary>
        /// Fires when an action was performed on this remote.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {

            // ToLower makes matching case-insensitive, and a null action throws. An unmatched
            // string does nothing, and null is returned.
            switch (action.ToLower())
            {
                case "lock":
                    power.Lock();
                    break;

                case "log off":
                case "logoff":
                    power.Logoff();
                    break;

                case "hibernate":
                    power.Hibernate();
                    break;

                case "sleep":
                    power.Sleep();
                    break;

                case "shutdown":
                    power.Shutdown();
                    break;

                case "restart":
                    power.Restart();
                    break;

                case "abort":
                    power.Abort();
                    break;
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Provides power controller functions.
    /// </summary>
    class PowerController
    {
        /// <summary>
        /// One NLog logger named after this class, shared by all instances and used to record the
        /// suspend results.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public void Lock()
        {
            Native.LockWorkStation();
        }

        public void Logoff()
        {
            // Both arguments are zero. In the Win32 ExitWindowsEx call, a zero flag value requests
            // a normal log off of the current user.
            Native.ExitWindowsEx(0, 0);
        }

        public void Hibernate()
        {
            // force is true, so programs are not asked before hibernating. disableWakeEvent is
            // false, so wake events stay enabled.
            // Mono's SetSuspendState is an empty stub that returns false: the result is logged.
            var done = System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Hibernate, true, false);
            logger.Info("SetSuspendState(Hibernate) returned " + done);
        }

        /// <summary>
        /// Uses the same force and wake-event arguments as Hibernate, but with PowerState.Suspend.
        /// </summary>
        public void Sleep()
        {
            // Mono's SetSuspendState is an empty stub that returns false: the result is logged.
            var done = System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, true, false);
            logger.Info("SetSuspendState(Suspend) returned " + done);
        }

        public void Restart()
        {
            // With the default Timeout of 5 the arguments are "/r /f /t 5": restart, force running
            // programs to close, and wait 5 seconds. Timeout is read on each call, so a changed
            // setting applies to the next request.
            System.Diagnostics.Process.Start("shutdown", "/r /f /t " + PowerRemote.Timeout.ToString());
        }


        public void Shutdown()
        {
            // Same as Restart but with /s, which shuts down instead of restarting.
            System.Diagnostics.Process.Start("shutdown", "/s /f /t " + PowerRemote.Timeout.ToString());
        }

        public void Abort()
        {
            // /a cancels a pending shutdown or restart, so it only has an effect within the
            // Timeout delay started by Restart or Shutdown.
            System.Diagnostics.Process.Start("shutdown", "/a");
        }
    }
}
