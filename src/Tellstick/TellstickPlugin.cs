/*
 * Builds a RemoteServer page from the device list returned by TellstickController and routes the
 * page's actions back to that controller. GetLayout clears the list of text actions and calls
 * Build, which adds the fixed All On and All Off row plus one row per dimmable or switchable
 * device, recording matching text actions as it goes. OnAction handles the fixed action names
 * directly and passes any other text to DeviceAction. Devices are addressed by name, and
 * GetDeviceId maps a name to an id by fetching the device list again on each call.
 */
namespace Tellstick
{
    using System;
    using RemoteServer.Extensibility;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Tellstick plugin for remoteserver
    /// </summary>
    [Remote("Tellstick", "Tellstick remote", "SamplePluginAuthor", "Tellstick.Icon.png", FriendlyName = "tell stick")]
    public class TellstickPlugin : RemoteBase
    {
        /// <summary>
        /// Action list
        /// </summary>
        private List<string> actions = new List<string>();

        /// <summary>
        /// Gets the layout.
        /// </summary>
        /// <returns>rLayout</returns>
        public override rLayout GetLayout()
        {
            try
            {
                // The list is cleared before Build because GetGridLayout appends to it; without
                // this, each further GetLayout call would duplicate every device action.
                this.actions = new List<string>();

                var row = this.Build();

                row.Actions = new List<rAction>();
                // The fixed actions come first, followed by the per-device actions collected
                // during Build.
                row.Actions.Add("All On");
                row.Actions.Add("All Off");
                row.Actions.Add("Turn On");
                row.Actions.Add("Turn Off");
                row.Actions.Add("Dim");
                foreach (var action in this.actions)
                {
                    row.Actions.Add(action);
                }

                return row;
            }
            catch (DllNotFoundException)
            {
                // A DllNotFoundException raised anywhere in Build, including the device fetch, is
                // turned into a layout that carries only this message.
                return new rLayout
                {
                    Error = "Tellstick not installed."
                };
            }
        }

        /// <summary>
        /// Builds a web UI page for remoteserver
        /// </summary>
        /// <returns>rLayout</returns>
        public rLayout Build()
        {
            // The top row holds two buttons whose OnClick strings "all on" and "all off" match
            // cases in OnAction.
            var row = new rControl
            {
            Type = rControlType.Row, // Row
            Weight = 0, // Not nessesary to have a weight
            Children = new[]
                                   {
                                       new rControl
                                           {
                                           Type = rControlType.Grid,
                                           Weight = 0,
                                           Children = new[]
                                                          {
                                                              new rControl
                                                                  {
                                                                  Type = rControlType.Row,
                                                                  Weight = 0,
                                                                  Children = new[]
                                                                  {
                                                                      new rControl
                                                                          {
                                                                              Type = rControlType.Button,
                                                                              Text
                                                                                  =
                                                                                  "All On",
                                                                              OnClick
                                                                                  =
                                                                                  "all on",
                                                                                  Color = "green"
                                                                          },
                                                                      new rControl
                                                                          {
                                                                              Type = rControlType.Button,
                                                                              Text
                                                                                  =
                                                                                  "All Off",
                                                                              OnClick
                                                                                  =
                                                                                  "all off",
                                                                                  Color = "red"
                                                                          }
                                                                  }
                                                                  }
                                                          }
                                           }
                                   }
        };
            // Device rows are appended after the top row, in the order GetDevices returns the
            // devices.
            var rows = new List<rControl>() { row };

            var devices = TellstickController.GetDevices();

            foreach (var device in devices)
                this.GetGridLayout(rows, device);


            // Default settings that will be applied to every button that doesn't
            // Specify a value

            return new rLayout() { Default = new rControl()
            {
                Type = rControlType.Grid, // Grid
                Scroll = rScroll.Vertical,
                Children = rows.ToArray()
            }};
        }

        private void GetGridLayout(List<rControl> rows, TellstickDevice device)
        {
            // The dim check comes first, so a dimmable device gets only a slider even if it also
            // supports on and off. A device that supports neither gets no row and no actions.
            if (device.DimEnabled)
            {
                var rowDim = new rControl
                                 {
                                     Type = rControlType.Row,
                                     Weight = 0,
                                     Children = new[]
                                                    {
                                                        new rControl
                                                        {
                                                            // The slider's maximum of 255 matches the 0–255 dim
                                                            // range. On release it sends "dim" with the device
                                                            // name as id, which OnAction maps back through
                                                            // GetDeviceId, where duplicate names resolve to the
                                                            // first match.
                                                            Type
                                                                = 
                                                                rControlType
                                                                .Slider,
                                                            Text
                                                                =
                                                                device.
                                                                Name,
                                                            ProgressMax
                                                                =
                                                                255,
                                                            OnStop
                                                                =
                                                                new rAction
                                                                    ("dim")
                                                                    .
                                                                    Put
                                                                    ("id"
                                                                     ,
                                                                     device
                                                                         .
                                                                         Name),
                                                                     Color = "orange"
                                                        }
                                                    }
                                 };

                rows.Add(rowDim);

                // These strings are handled by DeviceAction, which splits them into the verb, the
                // level and the device name, spaces in the name kept.
                this.actions.Add("Dim off " + device.Name);
                this.actions.Add("Dim on " + device.Name);
                this.actions.Add("Dim 50 " + device.Name);
            }
            else
                if (device.TurnOnEnabled && device.TurnOffEnabled)
                {
                    var rowTurn = new rControl
                                      {
                                          Type = rControlType.Row,
                                          Weight = 0,
                                          Children = new[]
                                                         {
                                                             new rControl
                                                             {
                                                                 // The label has weight 3 so the name takes more
                                                                 // width than each of the two buttons.
                                                                 Type = rControlType.Label, Text = device.Name, Weight = 3
                                                             },
                                                             new rControl
                                                                 {
                                                                     Type = rControlType.Button,
                                                                     Text = "On",
                                                                     OnClick =
                                                                         new rAction("turn on").Put
                                                                         ("id", device.Name), Color = "green"
                                                                 },
                                                             new rControl
                                                                 {
                                                                     Type = rControlType.Button,
                                                                     Text = "Off",
                                                                     OnClick =
                                                                         new rAction("turn off").Put
                                                                         ("id", device.Name), Color = "red"
                                                                 }
                                                         }
                                      };

                    // OnAction lowercases "Turn On Lamp" to "turn on lamp", which matches no case,
                    // so it falls to DeviceAction. There "Turn" is compared exactly and "On" is
                    // lowercased.
                    this.actions.Add("Turn On " + device.Name);
                    this.actions.Add("Turn Off " + device.Name);

                    rows.Add(rowTurn);
                }
        }

        /// <summary>
        /// Called when action is called
        /// </summary>
        /// <param name="action">action to perform</param>
        /// <param name="extras">parameters, etc.</param>
        /// <returns>rResult</returns>
        public override object OnAction(string action, rExtras extras)
        {
            // Only the switch value is lowercased, and DeviceAction receives the original text;
            // the method returns null in every case.
            switch (action.ToLower())
            {
                case "all on":
                    TellstickController.TurnAll(true);
                    break;
                case "all off":
                    TellstickController.TurnAll(false);
                    break;
                case "turn on":
                    // Each extra is read by position and looked up as a device name. A name with
                    // no match gives -1, which is passed on as it is.
                    for (var i = 0; i < extras.Length; i++)
                        TellstickController.TurnOn(this.GetDeviceId(extras.GetStr(i, "")));
                    break;
                case "turn off":
                    for (var i = 0; i < extras.Length; i++)
                        TellstickController.TurnOff(this.GetDeviceId(extras.GetStr(i, "")));
                    break;
                case "dim":
                    // The level comes from the progress extra and defaults to 0 when it is absent.
                    TellstickController.Dim(this.GetDeviceId(extras.GetStr("id", "")), extras.GetInt("progress", 0));
                    break;
                default:
                    this.DeviceAction(action);
                    break;
            }

            return null;
        }

        /// <summary>
        /// Device actions
        /// </summary>
        /// <param name="action">Action to take</param>
        private void DeviceAction(string action)
        {
            // The expected form is "<Turn|Dim> <on|off|percent> <name>"; the limit of 3 keeps spaces
            // inside the name.
            var commands = action.Split(new[] { ' ' }, 3);
            // Text with fewer than three words does nothing.
            if (commands.Length == 3)
            {
                int deviceID = this.GetDeviceId(commands[2]);
                // The first word is compared case-sensitively, so any other first word, including
                // "dim" in lower case, takes the dim branch.
                if (commands[0] == "Turn")
                {
                    if (commands[1].ToLower() == "on")
                        TellstickController.TurnOn(deviceID);
                    else
                        if (commands[1].ToLower() == "off")
                            TellstickController.TurnOff(deviceID);
                }
                else
                {
                    // "on" means full level 255 and "off" means 0.
                    if (commands[1].ToLower() == "on")
                        TellstickController.Dim(deviceID, 255);
                    else
                        if (commands[1].ToLower() == "off")
                            TellstickController.Dim(deviceID, 0);
                        else
                        {
                            // If the middle word is not a number, TryParse fails and no command is
                            // sent.
                            int level = 0;

                            // get level from string like "Dim 50 " + Some Device
                            if (int.TryParse(commands[1], out level))
                            {
                                // convert percentage to device value
                                double value = level / 100.0 * 255.0;
                                // The cast truncates: 50 gives 127.5 and then 127, and 100 gives
                                // 255. No clamping is applied, so 120 gives 306.
                                TellstickController.Dim(deviceID, (int)value);
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Get device id with name
        /// </summary>
        /// <param name="name">Name of device</param>
        /// <returns>Device Id</returns>
        private int GetDeviceId(string name)
        {
            // Fetches a fresh device list on every lookup. The first exact, case-sensitive name
            // match wins, and -1 is returned when no device has that name.
            var devices = TellstickController.GetDevices();
            foreach (var device in devices)
            {
                if (device.Name == name)
                    return device.ID;
            }

            return -1;
        }


    }
}
