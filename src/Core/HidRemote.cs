/*
 * Offers a service remote with Joystick and Throttle actions; each stores its own axis values and
 * resends the whole joystick state, reusing the last stored values of the other action's axes.
 */
using System;
using System.Collections.Generic;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions.HID;

namespace Core
{
    [Remote("HID", "Core HID service.", "Core", null, Service = true)]
    public class HidRemote : RemoteBase
    {
        private byte lastY = 0;
        private byte lastZ = 0;
        private sbyte lastT = 0;

        public override rLayout GetLayout()
        {
            rLayout l = new rLayout();

            l.Error = "Core HID service.";
            l.Actions = new List<rAction>();
            l.Actions.AddRange(new rAction[]{ "Joystick", "Throttle" });

            return l;
        }
        public override object OnAction(string action, rExtras extras)
        {
            if (action.ToLower() == "joystick") {
                this.lastY = (byte)extras.GetInt("Y", 0);
                this.lastZ = (byte)extras.GetInt("Z", 0);

                HidActions.Client.UpdateJoystick(0, 0, this.lastY, this.lastZ, 0, 0, this.lastT);
            }
            else if (action.ToLower() == "throttle") {
                // T is shifted from 0..255 into the signed range, for example T=200 gives 72 and
                // T=0 gives -128.
                this.lastT = (sbyte)(extras.GetInt("T", 0) - 128);
                // -128 is raised to -127, so the throttle stays within -127..127.
                if(this.lastT == -128) {
                    this.lastT = -127;
                }
                HidActions.Client.UpdateJoystick(0, 0, this.lastY, this.lastZ, 0, 0, this.lastT);
            }
            return null;
        }
    }
}
