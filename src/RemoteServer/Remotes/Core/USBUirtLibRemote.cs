/*
 * Exposes infrared transmission as a hidden remote. GetLayout advertises three action names.
 * OnAction creates a new Controller on each call and sends the "Code" extra in a format chosen by
 * the action. All calls run under one lock, so concurrent requests transmit one at a time. If the
 * controller cannot be created, the failure is logged and the call returns null without sending
 * anything.
 */
using RemoteServer.Extensibility;
using System;
using UsbUirt;

namespace RemoteServer.Remotes.Core
{
    [Remote("UsbUirt", "Core UsbUirt Service.", "Core", Hidden = true)]
    public class USBUirtLibRemote : RemoteBase
    {
        private object lockObject = new object();

        public override rLayout GetLayout()
        {
            var ret = new rLayout()
            {
                Error = "Core UsbUirt Service.",
                Actions = new System.Collections.Generic.List<rAction>()
            };

            // The strings are added directly as rAction values, so rAction must convert implicitly
            // from string. These are the names OnAction matches after lower-casing.
            ret.Actions.AddRange(new rAction[] { "Press", "Pronto", "Uuirt" });

            return ret;
        }

        public override object OnAction(String action, rExtras extras)
        {
            lock (lockObject)
            {
                var format = extras.GetStr("Format", "");
                // Only a Format of "pronto", in any case, changes this value. Any other value,
                // including a missing Format (empty default), keeps CodeFormat.Default. Only the
                // "press" action uses this format.
                var cfmt = CodeFormat.Default;

                switch (format.ToLower())
                {
                    case "pronto":
                        cfmt = CodeFormat.Pronto;
                        break;
                }

                Controller uc;

                try
                {
                    uc = new Controller();
                }
                catch(Exception ex)
                {
                    Host.LogCritical("Unable to initialize USB-UIRT controller. Make sure your USB-UIRT is plugged in and drivers are installed.", ex);
                    return null;
                }

                switch (action.ToLower())
                {
                    case "press":
                        // Repeat defaults to 1 when absent. The other two actions pass no repeat
                        // count and force their own format whatever Format says.
                        uc.Transmit(extras.GetStr("Code",""), cfmt, extras.GetInt("Repeat",1));
                        break;
                    case "pronto":
                        uc.Transmit(extras.GetStr("Code", ""), CodeFormat.Pronto);
                        break;
                    case "uuirt":
                        uc.Transmit(extras.GetStr("Code", ""), CodeFormat.Default);
                        break;
                }

                // Every path returns null, including unknown actions, which send nothing.
                return null;
            }
        }
    }
}
