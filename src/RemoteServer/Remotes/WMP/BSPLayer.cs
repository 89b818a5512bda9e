/*
 * Controls BSPlayer by sending numbered commands to it rather than keystrokes: OnAction maps each
 * action name to one command code and passes it as the second argument of a WM_BSP_CMD message
 * through an InteropController created in the constructor. GetLayout describes a two-tab remote,
 * Player and DVD, whose OnClick names match the case labels in OnAction, and registers an action
 * list. The launch action instead starts the executable at the ExePath setting. Incoming names are
 * lowered before matching, and every call returns null.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System.Collections.Generic;

namespace RemoteServer.Remotes.WMP
{
    /// <summary>
    /// Registers the remote's display name, description, a vendor string and the embedded resource
    /// name of its icon.
    /// </summary>
    [Remote("BSPlayer", "BSPlayer remote control.", "Example Vendor", "Standard.BSPlayer.Icon.jpg")]
    public class BSPLayer : RemoteBase
	{
        /// <summary>
        /// WM_USER is the Windows base for application-defined messages (0x0400), so the command
        /// message below is 1026.
        /// </summary>
        private const int WM_USER = 1024;
        private const int WM_BSP_CMD = WM_USER + 2;
        /// <summary>
        /// Command codes run consecutively from 0 to 122 and travel as the message's second
        /// argument; for example, BSP_ZoomIn is 48, so zoom in sends (1026, 48, 0).
        /// </summary>
        private const int BSP_ExitFScreen = 0;
        private const int BSP_VolUp = 1;
        private const int BSP_VolDown = 2;
        private const int BSP_DeDynUp = 3;
        private const int BSP_DeDynPreUp = 4;
        private const int BSP_DeDynDown = 5;
        private const int BSP_DeDynPreDown = 6;
        private const int BSP_Preferences = 7;
        private const int BSP_FrmCapture = 8;
        private const int BSP_Frm2 = 9;
        private const int BSP_FS_Switch = 10;
        private const int BSP_SubsEnDi = 11;
        private const int BSP_Skins = 12;
        private const int BSP_AStrmVolCyc = 13;
        private const int BSP_Rew = 14;
        private const int BSP_Forw = 15;
        private const int BSP_SubCorInc = 16;
        private const int BSP_SubCorDec = 17;
        private const int BSP_SubCorIncS = 18;
        private const int BSP_SubCorDecS = 19;
        private const int BSP_Play = 20;
        private const int BSP_Pause = 21;
        private const int BSP_Stop = 22;
        private const int BSP_ViewChp = 23;
        private const int BSP_VBlankSwitch = 24;
        private const int BSP_Prev = 25;
        private const int BSP_PrevCh = 26;
        private const int BSP_PrevCD = 27;
        private const int BSP_Next = 28;
        private const int BSP_NextCh = 29;
        private const int BSP_NextCD = 30;
        private const int BSP_ATop = 31;
        private const int BSP_OvrTop = 32;
        private const int BSP_AspCyc = 33;
        private const int BSP_PlayList = 34;
        private const int BSP_Mute = 35;
        private const int BSP_JumpToTime = 36;
        private const int BSP_Zoom50 = 37;
        private const int BSP_Zoom100 = 38;
        private const int BSP_Zoom200 = 39;
        private const int BSP_AspOrg = 40;
        private const int BSP_Asp169 = 41;
        private const int BSP_Asp43 = 42;
        private const int BSP_FSSW640 = 43;
        private const int BSP_FSSW800 = 44;
        private const int BSP_VInf = 45;
        private const int BSP_PanIn = 46;
        private const int BSP_PanOut = 47;
        private const int BSP_ZoomIn = 48;
        private const int BSP_ZoomOut = 49;
        private const int BSP_MoveLeft = 50;
        private const int BSP_MoveRight = 51;
        private const int BSP_MoveUp = 52;
        private const int BSP_MoveDown = 53;
        private const int BSP_FRSizeLeft = 54;
        private const int BSP_FRSizeRight = 55;
        private const int BSP_FRSizeUp = 56;
        private const int BSP_FRSizeDown = 57;
        private const int BSP_ResetMov = 58;
        private const int BSP_HideCtrl = 59;
        private const int BSP_EQ = 60;
        private const int BSP_OpenAud = 61;
        private const int BSP_OpenSub = 62;
        private const int BSP_OpenMov = 63;
        private const int BSP_PanScan = 64;
        private const int BSP_CusPanScan = 65;
        private const int BSP_DeskMode = 66;
        private const int BSP_AddBk = 67;
        private const int BSP_EditBK = 68;
        private const int BSP_SkinRefr = 69;
        private const int BSP_About = 70;
        private const int BSP_CycleAS = 71;
        private const int BSP_CycleSub = 72;
        private const int BSP_IncPBRate = 73;
        private const int BSP_DecPBRate = 74;
        private const int BSP_IncPP = 75;
        private const int BSP_DecPP = 76;
        private const int BSP_Exit = 77;
        private const int BSP_CloseM = 78;
        private const int BSP_JumpF = 79;
        private const int BSP_JumpB = 80;
        private const int BSP_ChBordEx = 81;
        private const int BSP_CycleVid = 82;
        private const int BSP_IncFnt = 83;
        private const int BSP_DecFnt = 84;
        private const int BSP_IncBri = 85;
        private const int BSP_DecBri = 86;
        private const int BSP_MovSubUp = 87;
        private const int BSP_MovSubDown = 88;
        private const int BSP_SHTime = 89;
        private const int BSP_IncBriHW = 90;
        private const int BSP_DecBriHW = 91;
        private const int BSP_IncConHW = 92;
        private const int BSP_DecConHW = 93;
        private const int BSP_IncHueHW = 94;
        private const int BSP_DecHueHW = 95;
        private const int BSP_IncSatHW = 96;
        private const int BSP_DecSatHW = 97;
        private const int BSP_ShowHWClr = 98;
        private const int BSP_IncMovWin = 99;
        private const int BSP_DecMovWin = 100;
        private const int BSP_IncPBRate1 = 101;
        private const int BSP_DecPBRate1 = 102;
        private const int BSP_SWRepeat = 103;
        private const int BSP_SWDispFmt = 104;
        private const int BSP_FastForw = 105;
        private const int BSP_FastRew = 106;
        private const int BSP_BossBtn = 107;
        private const int BSP_MediaLib = 108;
        private const int BSP_OpenURL = 109;
        private const int BSP_Minimize = 110;
        private const int BSP_ShowMenu = 111;
        private const int BSP_LoadSwSub = 112;
        private const int BSP_CycleSubR = 113;
        private const int BSP_SubNextFnt = 114;
        private const int BSP_SubPrevFnt = 115;
        private const int BSP_AspCycR = 116;
        private const int BSP_DVDTitle = 117;
        private const int BSP_DVDChapter = 118;
        private const int BSP_DVDSub = 119;
        private const int BSP_DVDLang = 120;
        private const int BSP_Res8 = 121;
        private const int BSP_Res9 = 122;

        /// <summary>
        /// The default holds a %programfiles(x86)% environment-variable token and is passed to
        /// TaskActions.Start unchanged by the launch action.
        /// </summary>
        [Setting("The path to the wmplayer executable.", false)]
        public static string ExePath = "%programfiles(x86)%/Webteh/BSPlayer/bsplayer.exe";

		/// <summary>
		/// Created once per instance and reused by every Send in OnAction; launch is the only
		/// action that does not go through it.
		/// </summary>
		private InteropController interop;

		public BSPLayer() : base()
		{
			// Built before any action can run, so OnAction can rely on interop being set.
			this.interop = new InteropController ("BSPlayer", "BSPlayer");
		}
		/// <summary>
		/// Returns a fresh layout on each call: a tab control with ID tabs whose OnChange names a
		/// refresh action, holding a Player grid and a DVD grid.
		/// </summary>
		public override rLayout GetLayout()
		{
			// The hooks route the client's pause and volume events to OnAction; pause has its own
			// case label, which falls through to the play-pause command.
			rLayout layout = new rLayout ()
			{
				OnLaunch = "launch",
				OnPause = "pause",
				OnVolumeDown = "volume down",
				OnVolumeUp = "volume up",

				Default = new rControl
				{
                    ID = "tabs",
					Type = rControlType.Tabs,
					OnChange = "refresh",
					Children = new rControl[]
					{
                        new rControl()
                        {
                            // Player tab: four rows covering volume and fullscreen, the four seek
                            // steps, track and playback control, and zoom.
                            Type = rControlType.Grid,
                            Text = "Player",
							Children = new rControl[]
							{
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.VolumeDown, OnClick = "volume down"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Fullscreen, OnClick = "fullscreen"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.VolumeUp, OnClick = "volume up"},
									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Rewind, OnClick = "frew"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Back, OnClick = "rew"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Forward, OnClick = "forw"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.FastForward, OnClick = "fforw"},

									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Previous,  OnClick = "previous"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Stop,  OnClick = "stop"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.PlayPause,  OnClick = "play pause"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Next,  OnClick = "next"},
									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = 33, OnClick = "zoom in"},
                                        new rControl() { Type = rControlType.Button,  Icon = 39, OnClick = "zoom normal"},
                                        new rControl() { Type = rControlType.Button,  Icon = 34,  OnClick = "zoom out"},
									}
								},
							}
                        },
                        new rControl()
                        {
                            Type = rControlType.Grid,
                            Text = "DVD",
							Children = new rControl[]
							{
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Up,  OnClick = "up"},
									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = 60,  OnClick = "left"},
                                        new rControl() { Type = rControlType.Button,  Icon = 61,  OnClick = "right"},
									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Down,  OnClick = "down"},
									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Text = "Sub", OnClick = "sub"},
                                        new rControl() { Type = rControlType.Button,  Text = "Title", OnClick = "title"},
                                        new rControl() { Type = rControlType.Button,  Text = "Lang", OnClick = "lang"},
									}
								},
								new rControl(){ Type = rControlType.Row,
									Children = new rControl[]
									{
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Previous,  OnClick = "previous chapter"},
                                        new rControl() { Type = rControlType.Button,  Text = "Chapter", OnClick = "chapter"},
                                        new rControl() { Type = rControlType.Button,  Icon = rIcon.Next,  OnClick = "next chapter"},
									}
								}
							}
						}
					}
				}
			};

			// The list is assigned after construction and holds nineteen names; the DVD tab's sub,
			// title, lang, chapter and chapter-stepping actions are not in it, but OnAction still
			// handles them when a button sends them.
			layout.Actions = new List<rAction> ();
            // Each string converts implicitly to rAction, and all of them are already lowercase,
            // so they match OnAction's labels directly.
            layout.Actions.AddRange(new rAction[]{"launch","zoom in","zoom out","zoom normal","play pause","fullscreen",
				"volume up","volume down",
				"left","right","up","down",
				"previous","next","stop",
				"frew","rew","forw","fforw"});

            		return layout;
        }

		/// <summary>
		/// Lowers the action name, then either starts the player or sends one WM_BSP_CMD message
		/// whose second argument selects the command and whose third is 0 in every case; a name
		/// with no case sends nothing.
		/// </summary>
		public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                // Launch does not use interop; it only passes ExePath to TaskActions.Start.
                case "launch": TaskActions.Start(ExePath); break;

                case "zoom in": this.interop.Send(WM_BSP_CMD, BSP_ZoomIn,0); break;
                case "zoom out":this.interop.Send(WM_BSP_CMD, BSP_ZoomOut, 0); break;
                // Sends the Zoom100 command, code 38, rather than stepping zoom in or out.
                case "zoom normal":this.interop.Send(WM_BSP_CMD, BSP_Zoom100, 0); break;
                // pause comes from the layout's OnPause hook and shares the play-pause case, so
                // both send BSP_Pause, code 21.
                case "pause":
                case "play pause":this.interop.Send(WM_BSP_CMD, BSP_Pause, 0); break;
                // Sends code 10 on every press.
                case "fullscreen":this.interop.Send(WM_BSP_CMD, BSP_FS_Switch, 0); break;
                // The volume steps use codes 1 and 2 and are also reached through the layout's
                // volume hooks.
                case "volume up":this.interop.Send(WM_BSP_CMD, BSP_VolUp, 0); break;
                case "volume down":this.interop.Send(WM_BSP_CMD, BSP_VolDown, 0); break;

                // The arrow actions send the move commands 50 to 53; the DVD tab's up, down, left
                // and right buttons use these same cases.
                case "left":this.interop.Send(WM_BSP_CMD, BSP_MoveLeft, 0); break;
                case "right":this.interop.Send(WM_BSP_CMD, BSP_MoveRight, 0); break;
                case "up":this.interop.Send(WM_BSP_CMD, BSP_MoveUp, 0); break;
                case "down":this.interop.Send(WM_BSP_CMD, BSP_MoveDown, 0); break;

                // previous and next send the track commands 25 and 28; stop sends 22.
                case "previous":this.interop.Send(WM_BSP_CMD, BSP_Prev, 0); break;
                case "next":this.interop.Send(WM_BSP_CMD, BSP_Next, 0); break;
                case "stop": this.interop.Send(WM_BSP_CMD, BSP_Stop, 0); break;
                // The four seek steps send fast rewind 106, rewind 14, forward 15 and fast forward
                // 105, in the order the Player tab's second row shows them.
                case "frew": this.interop.Send(WM_BSP_CMD, BSP_FastRew, 0); break;
                case "rew": this.interop.Send(WM_BSP_CMD, BSP_Rew, 0); break;
                case "forw": this.interop.Send(WM_BSP_CMD, BSP_Forw, 0); break;
                case "fforw": this.interop.Send(WM_BSP_CMD, BSP_FastForw, 0); break;

                // The DVD tab's buttons.
                case "sub": this.interop.Send(WM_BSP_CMD, BSP_DVDSub, 0); break;
                case "title": this.interop.Send(WM_BSP_CMD, BSP_DVDTitle, 0); break;
                case "lang": this.interop.Send(WM_BSP_CMD, BSP_DVDLang, 0); break;
                // Chapter stepping uses the general previous and next chapter commands, 26 and 29,
                // while sub, title, lang and chapter use the codes 117 to 120.
                case "previous chapter": this.interop.Send(WM_BSP_CMD, BSP_PrevCh, 0); break;
                case "chapter": this.interop.Send(WM_BSP_CMD, BSP_DVDChapter, 0); break;
                case "next chapter": this.interop.Send(WM_BSP_CMD, BSP_NextCh, 0); break;
            }

			// Null for every action; whatever Send returns is not used, and nothing is reported to
			// the caller.
			return null;
        }
    }
}
