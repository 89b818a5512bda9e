/*
 * Exposes Windows Media Player as a remote. GetLayout builds a grid of buttons whose click
 * strings, along with the launch, pause, resume and volume hooks, are action names that OnAction
 * handles. OnAction lowercases the name and then acts on it. For "launch" it starts the
 * executable. For the other known names it sends a command message through an InteropController
 * made in the constructor. Unknown names do nothing, and OnAction always returns null.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Exceptions;
using System;

namespace RemoteServer.Remotes.WMP
{
	[Remote("Windows Media Player", "Windows Media Player remote control.", "Zenvodor", "Standard.WMP.Icon.png")]
	public class WmpRemote : RemoteBase
	{
		// Settings
		[Setting("The path to the wmplayer executable.", false)]
		public static string ExePath = "wmplayer.exe";

		// Variables
		InteropController interop;


		/// <summary>
		/// Creates the single interop controller that every command case in OnAction sends through,
		/// so it must exist before any action arrives.
		/// </summary>
		public WmpRemote()
		{
			// Create an interop controller for the remote
			interop = new InteropController("WMPlayerApp", "Windows Media Player");
		}
		
		
		// GetLayout
		public override rLayout GetLayout()
		{
			rLayout layout = new rLayout();

			// Build layout
			layout.OnLaunch = "launch";
			// Pause and resume both map to the same toggle action, so the result depends on the
			// player's current state rather than forcing one.
			layout.OnPause = "play/pause";
			layout.OnResume = "play/pause";
			layout.OnVolumeDown = "volume down";
			layout.OnVolumeUp = "volume up";
			// The default layout is a column of four rows with two buttons each; every OnClick
			// string must equal a lowercase case label in OnAction, or the click is silently
			// ignored.
			layout.Default = new rControl()
			{
				Type = rControlType.Column, Children = new rControl[]
				{
					// Row 1.1
					new rControl() {
						Type = rControlType.Row, Children = new rControl[] {
							// Fullscreen
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.Fullscreen, OnClick = "fullscreen"
							},
							// Volume mute
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.VolumeMute, OnClick = "volume mute"
							},
						}
					},
					// Row 1.2
					new rControl() {
						Type = rControlType.Row, Children = new rControl[] {
							// Volume down
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.VolumeDown, OnClick = "volume down"
							},
							// Volume up
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.VolumeUp, OnClick = "volume up"
							},
						}
					},
					// Row 2
					new rControl() {
						Type = rControlType.Row, Children = new rControl[] {
							// Previous
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.Previous, OnClick = "previous"
							},
							// Next
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.Next, OnClick = "next"
							},
						}
					},
					// Row 3
					new rControl() {
						Type = rControlType.Row, Children = new rControl[] {
							// Stop
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.Stop, OnClick = "stop"
							},
							// Play/Pause
							new rControl()
							{
								Type = rControlType.Button, Icon = rIcon.PlayPause, OnClick = "play/pause"
							},
						}
					}
				}
			};

			// Define available actions
			layout.Actions = new System.Collections.Generic.List<rAction>();
			// These names are mixed case and may use a space or slash; OnAction lowercases them,
			// so both "Play/Pause" and "Play Pause" reach the same toggle case.
			layout.Actions.AddRange(new rAction[] { "Fullscreen", "Volume Mute", "Volume Down", "Volume Up", "Previous",
				"Next", "Stop", "Play/Pause", "Play Pause", "Launch" });

			return layout;
		}


		// OnAction
		public override object OnAction(string action, rExtras extras)
		{
			// Lowercasing makes matching case-insensitive, for example "Volume Up" becomes "volume
			// up"; action must not be null, since ToLower is called on it.
			switch (action.ToLower())
			{
				case "launch":
					// ExePath is a static setting shared by all instances and defaults to the bare
					// executable name.
					TaskActions.Start(ExePath);
					break;
				case "fullscreen":
					// Every interop case sends WC_COMMAND as the message, the matching command
					// constant as the first parameter and 0 as the second.
					interop.Send(WC_COMMAND, PLAY_FULLSCREEN, 0);
					break;
				case "play pause":
				case "play/pause":
					interop.Send(WC_COMMAND, PLAY_PAUSE, 0);
					break;
				case "stop":
					interop.Send(WC_COMMAND, PLAY_STOP, 0);
					break;
				case "volume down":
					interop.Send(WC_COMMAND, VOLUME_DOWN, 0);
					break;
				case "volume up":
					interop.Send(WC_COMMAND, VOLUME_UP, 0);
					break;
				case "volume mute":
					interop.Send(WC_COMMAND, VOLUME_MUTE, 0);
					break;
				case "next":
					interop.Send(WC_COMMAND, PLAY_NEXT, 0);
					break;
				case "previous":
					interop.Send(WC_COMMAND, PLAY_PREVIOUS, 0);
					break;
			}

			// Names with no matching case fall through the switch untouched, and no action
			// produces a result value.
			return null;
		}
		
		
		// Constants
		const int PLAY_FULLSCREEN = 18782;
		const int PLAY_PAUSE = 18808;
		const int PLAY_NEXT = 18811;
		const int PLAY_PREVIOUS = 18810;
		const int PLAY_STOP = 18809;
		const int VOLUME_MUTE = 18817;
		const int VOLUME_DOWN = 18816;
		const int VOLUME_UP = 18815;
		/// <summary>
		/// This is the message value used for every send; the constants above are only the command
		/// ids carried with it.
		/// </summary>
		const int WC_COMMAND = 0x0111;
	}
}
