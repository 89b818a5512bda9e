/*
 * Implements a Tellstick Live! remote that shows the user's online devices and sensors and
 * forwards their actions to TellstickLiveController. All controller calls use the connection
 * details in cd, which hold the OAuth token and secret kept with GetString and PutString.
 * GetLayout shows a login screen until cd.isFull is true; after that it fetches devices and
 * sensors and builds one row per online item. While it builds those rows it also records
 * per-device action names. GetState fills in the sensor value labels by matching their IDs. Login
 * is a two-step exchange: the "login" action starts it and the "confirm" action finishes it,
 * sharing the oauth field between the two calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility;
using System.Diagnostics;
using System.Web;
using Tellstick.OAuth;

namespace Tellstick
{
	[Remote("Tellstick Live!", "Tellstick Live! remote", "UnifiedIntents", "Tellstick.Icon.png", FriendlyName = "tell stick live")]
	public class TellstickLive: RemoteBase
	{
		/// <summary>
		/// The Live API and its OAuth endpoints are reached under this address.
		/// </summary>
		[Setting("The Tellstick Live! API address.")]
		public static string Address = "https://api.telldus.com";

		/// <summary>
		/// Connection details passed to every controller call; replaced in the constructor, in
		/// GetLayout and in LoginEnd after a new token is stored.
		/// </summary>
		ConnectionDetails cd;
		/// <summary>
		/// Last device and sensor lists fetched by GetLayout; GetState and GetDeviceId fetch their
		/// own lists instead of reading these.
		/// </summary>
		List<TellStickLiveDevice> devices;
		List<TellStickLiveSensor> sensors;
		/// <summary>
		/// Per-device action names added by GetDeviceGridLayout, appended after the generic names
		/// in layout.Actions; cleared at the start of each full build.
		/// </summary>
		List<string> actions;
		/// <summary>
		/// Set by LoginBegin and read by LoginEnd; while it is null, a confirm reports that login
		/// must come first.
		/// </summary>
		OAuth.Manager oauth;

		public TellstickLive()
		{
			// A session's instance gets no GetLayout call, so its actions start from the stored token.
			cd = new ConnectionDetails("YOUR_CONSUMER_KEY",
				"YOUR_CONSUMER_SECRET",
				GetString("TellstickLive.Token", null),
				GetString("TellstickLive.TokenSecret", null));
			devices = new List<TellStickLiveDevice>();
			sensors = new List<TellStickLiveSensor>();
			actions = new List<string>();
		}

		public override rLayout GetLayout()
		{
			// Rereads the stored token on each build, so the layout matches whatever token is
			// stored at that moment.
			cd = new ConnectionDetails("YOUR_CONSUMER_KEY",
				"YOUR_CONSUMER_SECRET",
				GetString("TellstickLive.Token", null),
				GetString("TellstickLive.TokenSecret", null));

			rLayout layout = new rLayout();
			// Without full connection details, the layout is a grid of hint labels and
			// Login/Confirm buttons, whose OnClick names reach OnAction's "login" and "confirm"
			// cases.
			if (!cd.isFull)
			{
				layout.Default = new rControl()
				{
					Type = rControlType.Grid,
					Children = new rControl[]
						{
							new rControl()
							{
								Type = rControlType.Row,
								Children = new rControl[]
                                {
                                    new rControl()
                                        {
                                            Type = rControlType.Label,
                                            ID = "info1",
                                            Color = rColor.soft,
                                            Text = "You must login to your Telldus account before you can start using Tellstick Live. Pressing login below will open the login screen on your computer."
                                        }
                                }
							},
							
							new rControl() { Type = rControlType.Row, 
								Children = new rControl[] { new rControl() { Type = rControlType.Button, Text = "Login", OnClick = "login" } } },
                               
                            new rControl()
                            {
                                Type = rControlType.Row,
                                Children = new rControl[]
                                {
                                    new rControl()
                                        {
                                            Type = rControlType.Label,
                                            ID = "info2",
                                            Color = rColor.soft,
                                            Text = "Once you have logged in you will be instructed to press the confirm button. This will finish the login process."
                                        }
                                }
                            },

                            new rControl() { Type = rControlType.Row, 
								Children = new rControl[] { new rControl() { Type = rControlType.Button, Text = "Confirm", OnClick = "confirm" } } },

                            new rControl()
                            {
                                Type = rControlType.Row,
                                Children = new rControl[]
                                {
                                    new rControl()
                                        {
                                            Type = rControlType.Label,
                                            ID = "info3",
                                            Color = rColor.soft,
                                            Text = "Now just reload the remote and you should see your devices."
                                        }
                                }
                            }
						} // CHILDREN
				};

				// No named actions are offered until login has completed and the remote is
				// reloaded.
				layout.Actions = new List<rAction>();
			}
			else
			{
				List<rControl> controls = new List<rControl>();
				List<rControl> gridControls = new List<rControl>();

				// Add global on/off buttons
				controls.Add(new rControl()
				{
					Type = rControlType.Row,
					Weight = 0,
					Children = new rControl[]
                        {
                            new rControl()
                                {
                                    Type = rControlType.Grid,
                                    Children = new rControl[]
                                        {
                                            new rControl()
                                                {
                                                    Type = rControlType.Row,
                                                    Weight = 0,
                                                    Children = new rControl[]
                                                        {
                                                            new rControl()
                                                                {
                                                                    Type = rControlType.Button,
                                                                    Text = "All On",
                                                                    OnClick = "all on", Color = rColor.green
                                                                },
                                                            new rControl()
                                                                {
                                                                    Type = rControlType.Button,
                                                                    Text = "All Off",
                                                                    OnClick = "all off",
                                                                    Color = rColor.red
                                                                }
                                                        }
                                                }
                                        }
                                }
                        }
				});

				// Only devices reporting online == 1 get a row; any other value leaves the device
				// out of the layout and the action list, which each build starts anew.
				this.actions.Clear();
				// Devices are fetched live on every build; an online device whose methods value
				// GetDeviceGridLayout does not recognise still adds no row.
				devices = TellstickLiveController.GetDevices(cd);
				foreach (TellStickLiveDevice device in devices)
				{
					if (device.online == 1)
					{
						GetDeviceGridLayout(controls, device);
					}
				}
				sensors = TellstickLiveController.GetSensors(cd);
				foreach (TellStickLiveSensor sensor in sensors)
				{
					if (sensor.online == 1)
					{
						GetSensorGridLayout(controls, sensor);
					}
				}

				// Rows appear in this order: the global buttons, then devices, then sensors, with
				// vertical scrolling over the whole list.
				layout.Default = new rControl()
				{
					Type = rControlType.Grid,
					Scroll = rScroll.Vertical,
					Children = controls.ToArray()
				};


				// OnAction lowercases names, so "All On" and "All Off" match its cases directly;
				// "Turn On" and "Turn Off" act on each device name in the extras, and "Dim" reads
				// "id" and "progress".
				layout.Actions = new List<rAction>();
				layout.Actions.Add("All On");
				layout.Actions.Add("All Off");

				layout.Actions.Add("Turn On");
				layout.Actions.Add("Turn Off");

				layout.Actions.Add("Dim");

				foreach (string s in actions)
				{
					layout.Actions.Add(s);
				}

			}

			return layout;
		}

		/// <summary>
		/// Fetches sensors on every call. Each value's ID is data.name + sensor.id, for example
		/// "temp" and 12 give "temp12", which matches the label ID built in GetSensorGridLayout, so
		/// the value replaces "--". Any exception makes the method return null.
		/// </summary>
		public override rLayout GetState()
		{
			try
			{
				List<TellStickLiveSensor> sensors = TellstickLiveController.GetSensors(cd);
				rLayout state = new rLayout();
				state.Controls = new List<rControl>();
				foreach (TellStickLiveSensor sensor in sensors)
				{
					if (sensor.online == 1)
					{
						foreach (TellStickLiveSensorData data in sensor.data)
						{
							state.Controls.Add(new rControl()
							{
								ID = data.name + sensor.id,
								Text = data.value
							});
						}
					}
				}

				return state;
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// First half of the OAuth login: it gets a request token, opens the authorize page with
		/// it, and keeps the manager in oauth for LoginEnd.
		/// </summary>
		private void LoginBegin()
		{
			try
			{
				// oauth is assigned before the request is made, so after a failed request a
				// confirm still reaches AcquireAccessToken and shows its failure message.
				oauth = new Manager();
				oauth["consumer_key"] = cd.consumerKey;
				oauth["consumer_secret"] = cd.consumerSecret;

				oauth.AcquireRequestToken(Address + "/oauth/requestToken", "POST");

				// The authorize URL carries the request token that AcquireRequestToken just stored
				// in oauth["token"].
				string url = Address + "/oauth/authorize?oauth_token=" + oauth["token"];


				// Launching the URL opens the default browser on the server
				// machine, not on the phone.
				RemoteServer.Extensibility.Actions.TaskActions.Launch(url);

				ChangeState(new rControl[] { new rControl() { Type = rControlType.Label, Text = "Please login on your computer..." } });
			}
			catch (Exception)
			{
				ChangeState(new rControl[] { new rControl() { Type = rControlType.Label, Text = "Could not login. Try again..." } });
			}
		}

		/// <summary>
		/// Second half of the login: it exchanges the request token for an access token and stores
		/// the token and secret. It then rebuilds cd from the store so that later calls use them;
		/// the device layout appears only after a reload.
		/// </summary>
		private void LoginEnd()
		{
			if (oauth != null)
			{
				try
				{
					// Relies on the request token held in oauth since LoginBegin; the result
					// replaces oauth["token"] and sets oauth["token_secret"], which are stored
					// next.
					oauth.AcquireAccessToken(Address + "/oauth/accessToken", "POST", null);

					PutString("TellstickLive.Token", oauth["token"]);
					PutString("TellstickLive.TokenSecret", oauth["token_secret"]);

					cd = new ConnectionDetails("YOUR_CONSUMER_KEY",
					"YOUR_CONSUMER_SECRET",
					GetString("TellstickLive.Token", null),
					GetString("TellstickLive.TokenSecret", null));

					ChangeState(new rControl[] { new rControl() { Type = rControlType.Label, Text = "Login complete. Reload remote..." } });

				}
				catch (Exception)
				{
					ChangeState(new rControl[] { new rControl() { Type = rControlType.Label, Text = "Could not login. Try again..." } });
				}
			}
			else
			{
				ChangeState(new rControl[] { new rControl() { Type = rControlType.Label, Text = "You must login first..." } });
			}

		}


		/// <summary>
		/// Chooses the row by exact methods values: 51 or 19 give a dim slider, and 3 or 35 give
		/// On/Off buttons. Any other value adds neither a row nor any action names.
		/// </summary>
		private void GetDeviceGridLayout(List<rControl> controls, TellStickLiveDevice device)
		{
			if (device.methods == 51 || device.methods == 19)
			{
                rControl dim = new rControl()
                    {
                        Type = rControlType.Row,
                        Weight = 0,
                        Children = new rControl[]
                        {
                            new rControl() 
                                { 
                                    Type = rControlType.Slider,
                                    Text = device.name, 
                                    ProgressMax = 255, 
                                    OnStop = new rAction("dim").Put("id", device.name), 
                                    Color = rColor.orange 
                                }
                        }
                    };
                // These names fall through to DeviceAction. "Dim Off X" dims to 0 and "Dim On X"
                // dims to 255. "Dim 50 X" dims to 127, because 50 / 100 × 255 = 127.5 and the cast
                // truncates it.
                actions.Add("Dim Off " + device.name);
                actions.Add("Dim On " + device.name);
                actions.Add("Dim 50 " + device.name);
                controls.Add(dim);
            
			}
			else if (device.methods == 3 || device.methods == 35)
			{
				rControl row1 = new rControl()
                    {
                        Type = rControlType.Row,
                        Weight = 0,
                        Children = new rControl[]
                        {
                            new rControl() { Type = rControlType.Label, Text = device.name, Weight = 3},
                            new rControl() { Type = rControlType.Button, Text = "On", OnClick = new rAction("turn on").Put("id", device.name), Color = rColor.green },
                            new rControl() { Type = rControlType.Button, Text = "Off", OnClick = new rAction("turn off").Put("id", device.name), Color = rColor.red }
                        }
                    };
                // Handled by DeviceAction's "Turn" branch, with everything after the second space
                // taken as the device name.
                actions.Add("Turn On " + device.name);
                actions.Add("Turn Off " + device.name);
                controls.Add(row1);
			}
		}

		/// <summary>
		/// Adds a header row with the sensor and client names, then one row per data entry. Each
		/// data row holds a "--" placeholder label whose ID GetState uses to fill in the value.
		/// </summary>
		private void GetSensorGridLayout(List<rControl> controls, TellStickLiveSensor sensor)
		{
            controls.Add(
                new rControl()
                {
                    Type = rControlType.Row,
                    Weight = 0,
                    Children = new rControl[] 
                    { 
                        new rControl() { Type = rControlType.Label, Text = sensor.name + " - " + sensor.clientName, Color = rColor.blue}, 
                    }
                });

            
            foreach (TellStickLiveSensorData data in sensor.data)
            {
                rControl row2 = new rControl()
                {
                    Type = rControlType.Row,
                    Weight = 0,
                    Children = new rControl[] 
                    { 
                        new rControl() { Type = rControlType.Label, Text = data.name },
                        new rControl() { ID = data.name + (sensor.id), Type = rControlType.Label, Text = "--", Width = 2, Color = rColor.yellow},
                    }
                };
                controls.Add(row2);
            }
		}

		public override object OnAction(string action, rExtras extras)
		{
			// Matching is case-insensitive here, but unmatched names reach DeviceAction in their
			// original case, where "Turn" is compared case-sensitively.
			switch (action.ToLower())
			{
				case "all on":
					TellstickLiveController.TurnAll(true, cd);
					break;

				case "all off":
					TellstickLiveController.TurnAll(false, cd);
					break;

				case "turn on":
					// Each extra is treated as a device name; the plain "Turn On" action sent with
					// no extras loops zero times and does nothing.
					for (int i = 0; i < extras.Length; i++)
					{
						TellstickLiveController.Action(GetDeviceId(extras.GetStr(i)), "TurnOn", cd);
					}
					break;

				case "turn off":
					for (int i = 0; i < extras.Length; i++)
					{
						TellstickLiveController.Action(GetDeviceId(extras.GetStr(i)), "TurnOff", cd);
					}
					break;

				case "dim":
					// The slider's progress is passed through unchanged; a name that matches no
					// online device resolves to -1, and -1 is still passed to Dim.
					TellstickLiveController.Dim(GetDeviceId(extras.GetStr("id")), extras.GetInt("progress", 0), cd);
					break;

				case "login":
					LoginBegin();
					break;

				case "confirm":
					LoginEnd();
					break;

				default:
					DeviceAction(action);
                    break;
			}

			return null;
		}

        void DeviceAction(string action)
        { 
            // Splitting into at most three parts keeps device names with spaces whole, so "Dim 50
            // Hall Lamp" gives "Dim", "50" and "Hall Lamp". Input with fewer than three words does
            // nothing.
            string[] words = action.Split(new char[] { ' ' }, 3);

            if (words.Length == 3)
            {
                var id = GetDeviceId(words[2]);
                // Only an exact "Turn" takes this branch; any other first word, including "turn",
                // is handled as a dim action.
                if (words[0] == "Turn")
                {
                    if (words[1].ToLower() == "on")
                    {

                        TellstickLiveController.Action(id, "TurnOn", cd);
                    }
                    else if (words[1].ToLower() == "off")
                    {
                        TellstickLiveController.Action(id, "TurnOff", cd);
                    }
                }

                else
                {
                    if (words[1].ToLower() == "on")
                    {
                        TellstickLiveController.Dim(id, 255, cd);
                    }
                    if (words[1].ToLower() == "off")
                    {
                        TellstickLiveController.Dim(id, 0, cd);
                    }
                    var dimLevel = 0;
                    // "on" and "off" fail to parse, so each action makes at most one Dim call. A
                    // number is read as a percentage of 255 before it is sent.
                    if (Int32.TryParse(words[1], out dimLevel))
                    {
                        double dimPercentage = dimLevel / 100d;
                        double newDimLevel = 255 * dimPercentage;
                        TellstickLiveController.Dim(id, (int)newDimLevel, cd);
                    }
                }

            }

        }

		/// <summary>
		/// Fetches the device list again on every lookup and returns the id of the first online
		/// device whose name matches exactly, or -1 if none does.
		/// </summary>
		private int GetDeviceId(string name)
		{
			List<TellStickLiveDevice> devices = TellstickLiveController.GetDevices(cd);
			foreach (TellStickLiveDevice d in devices)
			{
				if (d.name == name && d.online == 1)
					return d.id;
			}
			return -1;
		}
		
	}

}
