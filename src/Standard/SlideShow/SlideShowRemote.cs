/*
 * Controls a presentation program from the remote client by sending configured shortcut keys.
 * GetLayout returns a non-scrolling grid of toggles and binds the phone's volume keys to slide
 * navigation. OnAction lowercases each command and sends the matching KeySeq through
 * KeyboardActions.KeyStroke. Go To takes two steps: the first command pushes a list prompt to the
 * client through ChangeState, and the client's reply comes back as goto_item carrying the entered
 * text.
 */
using System;
using System.Collections.Generic;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System.Drawing;

namespace Standard.SlideShow
{
    /// <summary>
    /// Provides a generic slide show remote.
    /// </summary>
    [Remote("Slide Show", Description = "A generic Slide Show remote control.", Author = "Zenvodor", Icon = "Standard.SlideShow.icon.png")]
    public partial class SlideShowRemote : RemoteBase
    {
        #region Settings
        /// <summary>
        /// Gets the start key.
        /// </summary>
        [Setting("Shortcut key for starting the presentation.", IsOptional=false)]
        public static KeySeq KeyStart = "";


        /// <summary>
        /// Gets the end key.
        /// </summary>
        [Setting("Shortcut key for ending the presentation.", IsOptional=false)]
        public static KeySeq KeyEnd = "";

        /// <summary>
        /// Gets the next key.
        /// </summary>
        [Setting("Shortcut key for next slide.", IsOptional=false)]
        public static KeySeq KeyNext = "";

        /// <summary>
        /// Gets the previous key.
        /// </summary>
        [Setting("Shortcut key for previous slide.", IsOptional=false)]
        public static KeySeq KeyPrevious = "";

        /// <summary>
        /// Gets the fullscreen key.
        /// </summary>
        [Setting("Shortcut key for toggling fullscreen.", IsOptional = false)]
        public static KeySeq KeyFullscreen = "";
        #endregion

        #region remote

        /// <summary>
        /// Gets the layout for this server.
        /// </summary>
        public override rLayout GetLayout()
        {
            var layout = new rLayout();

            layout.NoScroll = true;
            // Volume down maps to next and volume up to previous, so the hardware keys move
            // between slides instead of changing volume.
            layout.OnVolumeDown = "next";
            layout.OnVolumeUp = "previous";

            // Four rows: Go To alone, then Start/Fullscreen/End, then Prev and Next each on a row
            // of their own.
            layout.Default = new rControl()
            {
                Type = rControlType.Grid,
                Children = new rControl[]
                {
                    new rControl() 
                    { 
                        Type = rControlType.Row, Children=new rControl[]
                        {
                            new rControl() {ID="gt", Type = rControlType.Toggle, Text="Go To", OnClick="go to"}
                        }
                    },
                
                    new rControl() 
                    { 
                        Type = rControlType.Row, Children=new rControl[]
                        {
                            new rControl() {ID="st", Type = rControlType.Toggle, Text="Start", OnClick= "start"},
                            new rControl() {ID="fs", Type = rControlType.Toggle, Text="Fullscreen", OnClick="fullscreen"},
                            new rControl() {ID="en", Type = rControlType.Toggle, Text="End", OnClick="end"}
                        }
                    },
                
                    new rControl() 
                    { 
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl() {ID="p", Type = rControlType.Toggle, Text="Prev", OnClick="previous"}
                        }
                    },
                
                    new rControl() 
                    { 
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl() {ID="n", Type = rControlType.Toggle, Text="Next", OnClick="next"},
                        }
                    }
                }
            };

            layout.Actions = new List<rAction>();
            // Title-case names match the switch labels after lowercasing. "go to" and "goto_item"
            // come only from the layout's button and the prompt, not from this list.
            layout.Actions.AddRange(new rAction[] { "Start", "Fullscreen", "End", "Previous", "Next" });

            return layout;
        }


        #endregion

        #region handlers
        /// <summary>
        /// Fires when an action was performed on this remote.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            // ToLower makes matching case-insensitive, and a null action throws. Unknown commands
            // do nothing and return null.
            switch (action.ToLower())
            {
                case "start":
                    KeyboardActions.KeyStroke(KeyStart);
                    break;

                case "end":
                    KeyboardActions.KeyStroke(KeyEnd);
                    break;

                case "previous":
                    KeyboardActions.KeyStroke(KeyPrevious);
                    break;

                case "next":
                    KeyboardActions.KeyStroke(KeyNext);
                    break;

                case "fullscreen":
                    KeyboardActions.KeyStroke(KeyFullscreen);
                    break;

                case "go to":
                    GetSlideNumber();
                    break;

                case "goto_item":
                    // Passes the text the client sent back to OnGetSlideNumber, or an empty string
                    // when the "text" extra is absent.
                    OnGetSlideNumber(extras.GetStr("text", ""));
                    break;

            }

            return null;
        }

        /// <summary>
        /// Builds a list control with the ID "lst" and the title "Enter slide number:". The list's
        /// own click and its single OK toggle both send "goto_item", so either one returns the
        /// reply to OnAction. The list is then pushed to the client through ChangeState.
        /// </summary>
        private void GetSlideNumber()
        {
            var list = new rControl() { ID = "lst", Type = rControlType.List, Title = "Enter slide number:", OnClick = "goto_item" };
            list.Children = new[] {
                new rControl(){
                    Type=rControlType.Toggle, Text="OK", Sign=rSign.Positive, OnClick="goto_item"
                }
            };
            ChangeState(list);
        }
        #endregion
    }
    }
