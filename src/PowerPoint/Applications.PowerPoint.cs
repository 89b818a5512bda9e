/*
 * Provides two remote-control profiles for PowerPoint slide shows, each registered through the
 * Remote attribute. The basic profile sends a configurable key sequence for each button and offers
 * a slide-number text box for jumping. The advanced profile steers PowerPoint through the
 * automation interfaces via PowerPointController, which it creates in OnActivated and drops in
 * OnDeactivated. While a controller exists, OnPollStatus calls ChangeState when a show is open,
 * and GetState fills the slide-title, elapsed-time and notes labels. Action names from buttons,
 * list items and volume keys arrive in OnAction, where they are lowercased and sent to controller
 * calls or keystrokes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using Microsoft.Office.Interop.PowerPoint;

namespace PowerPoint
{
    /// <summary>
    /// Both profiles read the static ExePath setting declared here.
    /// </summary>
    public abstract class PowerPointBase : RemoteBase
    {
        /// <summary>
        /// The launch action in both profiles passes this value to TaskActions.Start unchanged.
        /// </summary>
        [Setting("The Path to the Microsoft Office PowerPoint executable.")]
        public static string ExePath = "powerpnt";
    }

    [Remote("PowerPoint Advanced", "PowerPoint advanced remote.", "Zenvodor", "PowerPoint.Icon.png")]
    public class PowerPointRemoteAdvanced : PowerPointBase
    {
        /// <summary>
        /// Null until OnActivated and again after OnDeactivated; OnPollStatus checks it for null,
        /// and GetState falls into its catch when it is null.
        /// </summary>
        private PowerPointController ppi = null;
        /// <summary>
        /// Builds the static layout: one tab holds the slide and time labels, the show buttons and
        /// a notes label, and the other holds a slide list. The IDs sl, ti, com and slides are the
        /// keys that GetState and GetSlides use to address these controls, and a tab change posts
        /// refresh.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout l = new rLayout();
            l.OnLaunch = "launch";
            // Volume down moves the slide forward and volume up moves it back.
            l.OnVolumeDown = "next";
            l.OnVolumeUp = "previous";

            l.Default = new rControl()
            {
                ID = "tabs",
                Type = rControlType.Tabs,
                OnChange = "refresh",
                Children = new rControl[]
                {
                    new rControl()
                        {
                            Type=rControlType.Tab,
                            Text="Presentation",
                            Children=new rControl[]
                            {
                                new rControl()
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new rControl[]
                                    {
                                        new rControl()
                                        {
                                            // Labels start as a single space; GetState supplies
                                            // their text by ID.
                                            ID = "sl",
                                            Type = rControlType.Label,
                                            Text = " "
                                        },
                                        new rControl()
                                        {
                                            ID = "ti",
                                            Type = rControlType.Label,
                                            Text = " "
                                        }
                                    }
                                },
                                new rControl()
                                {
                                    Type = rControlType.Row,
                                    Weight = 0,
                                    Children = new rControl[]
                                    {
                                        new rControl() {Type = rControlType.Button,Text="Start", OnClick="start"},
                                        new rControl() {Type = rControlType.Button,Text=" End ", OnClick="end"},
                                        new rControl() {Type = rControlType.Button,Text="Black", OnClick="black"},
                                        new rControl() {Type = rControlType.Button,Text="White", OnClick="white"},
                                        new rControl() {Type = rControlType.Button,Text="Prev ", OnClick="previous"},
                                        new rControl() {Type = rControlType.Button,Text="Next ", OnClick="next"},
                                    }
                                },
                                new rControl()
                                {
                                    Type = rControlType.Row,
                                    Children = new rControl[]
                                    {
                                        new rControl()
                                        {
                                            // Notes label; tapping it advances the show like the
                                            // Next button.
                                            ID="com",
                                            Type = rControlType.Label,
                                            OnClick="next"
                                        }
                                    }
                                }
                            }
                        },
                    new rControl()
                        {
                            Type=rControlType.Tab,
                            Text="Slides",
                            Children=new rControl[]
                            {
                                new rControl()
                                {
                                    // Empty at first; refresh fills it through GetSlides, and
                                    // picking an item posts slide, which OnAction handles like
                                    // goto_item.
                                    ID="slides",
                                    Type = rControlType.List,
                                    OnItem = "slide"
                                }
                            }
                        }
                }
            };

            // Names are capitalized here, but OnAction lowercases the action, so Start reaches the
            // start case.
            l.Actions = new List<rAction>();
            l.Actions.Add("Start");
            l.Actions.Add("End");
            l.Actions.Add("Black");
            l.Actions.Add("White");
            l.Actions.Add("Previous");
            l.Actions.Add("Next");
            l.Actions.Add("Launch");

            return l;
        }
        /// <summary>
        /// Returns only the three dynamic labels, keyed by ID. Any exception, including the
        /// NullReferenceException from a null ppi, replaces them with placeholder text plus an
        /// Alert that carries the exception message.
        /// </summary>
        public override rLayout GetState()
        {
            rLayout s = new rLayout();
            s.Controls = new List<rControl>();

            try
            {
                s.Controls.Add(new rControl() { ID = "sl", Text = ppi.GetCurrentSlideTitle() });
                s.Controls.Add(new rControl() { ID = "ti", Text = GetTimeString(ppi.GetPresentationTime()) });
                // Notes are read for the slide at the current show position, the same index that
                // GetCurrentSlideTitle uses.
                s.Controls.Add(new rControl() { ID = "com", Text = ppi.GetSlideComments(ppi.GetCurrentSlide()) });
            }
            catch(Exception x)
            {
                s.Controls.Add(new rControl() { ID = "sl", Text = "<Slide>" });
                s.Controls.Add(new rControl() { ID = "ti", Text = "<Time>" });
                s.Controls.Add(new rControl() { ID = "com", Text = "<Comments>" });
                s.Controls.Add(new rControl() { Type = rControlType.Alert, Text = "Could not connect to PowerPoint (" + x.Message + ")" });
            }
            

            return s;
        }
        /// <summary>
        /// Shows a popup list of all slide titles; choosing one posts goto_item, which OnAction
        /// maps from the 0-based item to a 1-based slide.
        /// </summary>
        private void Goto()
        {
            rLayout l = new rLayout();
            l.Controls = new List<rControl>();

            List<rControl> children = new List<rControl>();
            // Item k holds the title of slide k+1, because GetSlideNames reads the slides in
            // SlideIndex order starting from slide 1.
            for (int i = 0; i < ppi.GetSlideNames().Count(); i++)
            {
                children.Add(new rControl() { Type = rControlType.ListItem, Text=ppi.GetSlideNames()[i]});
            }

            l.Controls.Add(new rControl() { ID = "lst", Type = rControlType.Popup, Title = "Select Slide", Children = children.ToArray(), OnItem = "goto_item" });
            if (l.Controls.Count > 0)
                ChangeState(l);
        }
        /// <summary>
        /// Returns a control keyed by the slides ID, with one list item per slide title in slide
        /// order.
        /// </summary>
        private rControl GetSlides()
        {
            List<rControl> ch = new List<rControl>();
            for (int i = 0; i < ppi.GetSlideNames().Count(); i++)
            {
                ch.Add(new rControl() { Type = rControlType.ListItem, Text = ppi.GetSlideNames()[i] });
            }
            return new rControl()
            {
                ID = "slides",
                Children = ch.ToArray()
            };
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower; unmatched actions fall through, and the
        /// result of base.OnAction is returned for every action.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    TaskActions.Start(PowerPointBase.ExePath);
                    break;
                case "start":
                    ppi.GotoFirst();
                    break;
                case "end":
                    ppi.GotoLast();
                    break;
                case "black":
                    ppi.ToggleBlackScreen();
                    break;
                case "white":
                    ppi.ToggleWhiteScreen();
                    break;
                case "previous":
                    ppi.GotoPrevious();
                    break;
                case "next":
                    ppi.GotoNext();
                    break;
                // The list items are in slide order from 0, the slides are counted from 1.
                case "slide":
                case "goto_item":
                    // Example: choosing the third item gives item 2, so Goto(3) shows slide 3.
                    ppi.Goto(extras.GetInt("item") + 1);
                    break;
                case "refresh":
                    // Sent on every tab change, so the slide list is rebuilt from the presentation
                    // as it is at that moment.
                    ChangeState(GetSlides());
                    break;
            }
            return base.OnAction(action, extras);
        }

        public override void OnActivated()
        {
            // Each activation builds a new controller rather than reusing the earlier one.
            ppi = new PowerPointController();
        }

        public override void OnDeactivated()
        {
            // With the controller cleared, OnPollStatus no longer calls ChangeState, and GetState,
            // if it runs, reports the connection alert.
            ppi = null;
        }

        /// <summary>
        /// Calls ChangeState only when a controller exists and PowerPoint has an open presentation
        /// and a slide show window. Exceptions from reading Active or from ChangeState are
        /// discarded, and the one-second sleep runs either way, which spaces out repeated polls.
        /// </summary>
        public override void OnPollStatus()
        {
            try
            {
                if ((ppi != null) && (ppi.Active))
                    ChangeState();
            }
            catch (Exception)
            {
            }
            System.Threading.Thread.Sleep(1000);
        }
        /// <summary>
        /// Formats as minutes:seconds, each part padded to two digits; minutes are whole total
        /// minutes and do not wrap at an hour. Example: 754.3 s gives TotalMinutes 12.57, so m = 12
        /// and s = 34, which yields 12:34; 65 s gives 01:05; 7500 s gives 125:00.
        /// </summary>
        private string GetTimeString(TimeSpan ts)
        {
            int m = (int)ts.TotalMinutes;
            int s = ts.Seconds;
            return string.Format("{0}:{1}", (m < 10 ? "0" : "") + m, (s < 10 ? "0" : "") + s);
        }

    }
    [Remote("PowerPoint Basic", "PowerPoint basic remote.", "Zenvodor", "PowerPoint.Icon.png")]
    public partial class PowerPointRemote : PowerPointBase
    {
        /// <summary>
        /// OnAction sends each key setting through KeyboardActions.KeyStroke when the matching
        /// action arrives; each starts as a new KeySeq until it is configured.
        /// </summary>
        [Setting("Shortcut key for starting the presentation.")]
        public static KeySeq KeyStart = new KeySeq();
        [Setting("Shortcut key for ending the presentation.")]
        public static KeySeq KeyEnd = new KeySeq();
        [Setting("Shortcut key for next slide.")]
        public static KeySeq KeyNext = new KeySeq();
        [Setting("Shortcut key for previous slide.")]
        public static KeySeq KeyPrevious = new KeySeq();
        [Setting("Shortcut key to toggle black screen.")]
        public static KeySeq KeyBlack = new KeySeq();
        [Setting("Shortcut key to toggle white screen.")]
        public static KeySeq KeyWhite = new KeySeq();

        /// <summary>
        /// Single non-scrolling column with a Go To button, a row of show controls, and previous
        /// and next icon buttons in the last row.
        /// </summary>
        public override rLayout GetLayout()
        {
            rLayout l = new rLayout();

            l.NoScroll = true;
            l.OnLaunch = "launch";
            l.OnVolumeDown = "next";
            l.OnVolumeUp = "previous";

            l.Default = new rControl()
            {
                Type = rControlType.Column,
                Children = new rControl[]
                {
                    new rControl()
                    {
                        Type = rControlType.Row,
                        Weight = 0,
                        Children = new rControl[]
                        {
                            new rControl() {Type = rControlType.Button,OnClick="go to", Text="Go To"}
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Row,
                        Weight = 0,
                        Children = new rControl[]
                        {
                            new rControl() {Type = rControlType.Button,OnClick="start", Text="Start"},
                            new rControl() {Type = rControlType.Button,OnClick="end", Text="End"},
                            new rControl() {Type = rControlType.Button,OnClick="black", Text="Black"},
                            new rControl() {Type = rControlType.Button,OnClick="white", Text="White"},
                        }
                    },
                    new rControl()
                    {
                        Type = rControlType.Row,
                        Children = new rControl[]
                        {
                            new rControl() {Type = rControlType.Button,OnClick="previous", Icon=rIcon.Previous},
                            new rControl() {Type = rControlType.Button,OnClick="next", Icon=rIcon.Next}
                        }
                    }
                }
            };

            // Unlike the advanced profile, actions are built as rAction objects with Name set;
            // OnAction lowercases these names to match them.
            l.Actions = new List<rAction>();
            l.Actions.Add(new rAction() { Name="Start"});
            l.Actions.Add(new rAction() { Name = "End" });
            l.Actions.Add(new rAction() { Name = "Black" });
            l.Actions.Add(new rAction() { Name = "White" });
            l.Actions.Add(new rAction() { Name = "Previous" });
            l.Actions.Add(new rAction() { Name = "Next" });
            l.Actions.Add(new rAction() { Name = "Launch" });

            return l;
        }

        /// <summary>
        /// Each slide command replays a configured key sequence instead of using automation; go to
        /// opens the slide-number prompt, and goto_text passes the entered text, or an empty string
        /// when the extra is absent, to GotoText.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    TaskActions.Start(PowerPointBase.ExePath);
                    break;
                case "start":
                    KeyboardActions.KeyStroke(KeyStart);
                    break;
                case "end":
                    KeyboardActions.KeyStroke(KeyEnd);
                    break;
                case "black":
                    KeyboardActions.KeyStroke(KeyBlack);
                    break;
                case "white":
                    KeyboardActions.KeyStroke(KeyWhite);
                    break;
                case "previous":
                    KeyboardActions.KeyStroke(KeyPrevious);
                    break;
                case "next":
                    KeyboardActions.KeyStroke(KeyNext);
                    break;
                case "go to":
                    Goto();
                    break;
                case "goto_text":
                    GotoText(extras.GetStr("text",""));
                    break;
            }
            return base.OnAction(action, extras);
        }

        /// <summary>
        /// Shows a text box prompt; the box's own OnClick and its OK button both post goto_text,
        /// and OnAction reads the text extra from that action.
        /// </summary>
        private void Goto()
        {
            ChangeState(
                new rControl()
                {
                    ID = "lst",
                    Type = rControlType.TextBox,
                    Title = "Enter slide number:",
                    OnClick = "goto_text",
                    Children = new rControl[]
                    {
                        new rControl()
                        {
                            Type=rControlType.Button,
                            Text="OK",
                            Sign=rSign.Positive,
                            OnClick="goto_text"
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Wraps one PowerPoint Application object and reads or steers the slide show of its active
    /// presentation through app.ActivePresentation and its SlideShowWindow.View. Active reports
    /// whether at least one presentation and one slide show window are open, and OnPollStatus
    /// checks it before it updates the state.
    /// </summary>
    public class PowerPointController
    {
        private Microsoft.Office.Interop.PowerPoint.Application app;
        public bool Active
        {
            get { return (app.Presentations.Count > 0) && (app.SlideShowWindows.Count > 0); }
        }
        public PowerPointController()
        {
            // Creates the class that the Application interface names as its own (stubs/Com).
            app = new Microsoft.Office.Interop.PowerPoint.Application();
        }

        /// <summary>
        /// Example: a running show goes black; a show that is black, white, paused or done goes
        /// back to running, so pressing Black during a white screen ends the white screen instead
        /// of going black.
        /// </summary>
        public void ToggleBlackScreen()
        {
            if (app.ActivePresentation.SlideShowWindow.View.State == Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowRunning)
                app.ActivePresentation.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowBlackScreen;
            else
                app.ActivePresentation.SlideShowWindow.View.State = Microsoft.Office.Interop.PowerPoint.PpSlideShowState.ppSlideShowRunning;
        }

        public void ToggleWhiteScreen()
        {
            if (app.ActivePresentation.SlideShowWindow.View.State == PpSlideShowState.ppSlideShowRunning)
                app.ActivePresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowWhiteScreen;
            else
                app.ActivePresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;
        }

        /// <summary>
        /// Reads slides 1 through Count, sorts them by SlideIndex and maps each to its title, so
        /// array element k belongs to the slide at index k+1, which is the mapping OnAction relies
        /// on when it adds 1 to a list item.
        /// </summary>
        public string[] GetSlideNames()
        {
            List<Slide> l = new List<Slide>();
            for (int i = 1; i <= app.ActivePresentation.Slides.Count; i++)
            {
                l.Add(app.ActivePresentation.Slides[i]);
            }
            return l.OrderBy(e => e.SlideIndex).Select(e => GetSlideTitle(e)).ToArray();
        }

        /// <summary>
        /// Result is the slide number and a dot, followed by a space and the title text only when
        /// HasTitle and the title's HasTextFrame both equal msoTrue. Example: slide 4 titled Agenda
        /// gives 4. Agenda; with no title it gives 4.
        /// </summary>
        public string GetSlideTitle(Slide slide)
        {
            Shapes shapes = slide.Shapes;
            string rc = slide.SlideNumber.ToString();
            if ((shapes.HasTitle == Microsoft.Office.Core.MsoTriState.msoTrue) && (shapes.Title.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue))
            {
                return rc + ". " + shapes.Title.TextFrame.TextRange.Text;
            }
            return rc + ".";
        }
        public string GetCurrentSlideTitle()
        {
            // The show position is used directly as the Slides index.
            Slide slide = app.ActivePresentation.Slides[GetCurrentSlide()];
            return GetSlideTitle(slide);
        }
        public int GetSlideCount()
        {
            return app.ActivePresentation.Slides.Count;
        }
        /// <summary>
        /// Collects notes text from a slide's notes page: each shape that has a text frame holding
        /// text and whose Name contains Notes Placeholder adds its text, with no separator and with
        /// each \r turned into \n. An index above the slide count returns an empty string.
        /// </summary>
        public string GetSlideComments(int i)
        {
            string txt = "";
            if (i <= GetSlideCount())
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in app.ActivePresentation.Slides[i].NotesPage.Shapes)
                    if ((shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue) && (shape.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue))
                        if (shape.Name.Contains("Notes Placeholder"))
                            txt += shape.TextFrame.TextRange.Text.Replace("\r", "\n");
            }
            return txt;
        }
        public TimeSpan GetPresentationTime()
        {
            // The float seconds widen to double for TimeSpan.FromSeconds.
            return TimeSpan.FromSeconds(app.ActivePresentation.SlideShowWindow.View.PresentationElapsedTime);
        }
        public TimeSpan GetSlideTime()
        {
            // Same conversion, applied to the time spent on the current slide.
            return TimeSpan.FromSeconds(app.ActivePresentation.SlideShowWindow.View.SlideElapsedTime);
        }
        public int GetCurrentSlide()
        {
            return app.ActivePresentation.SlideShowWindow.View.CurrentShowPosition;
        }
        public void GotoNext()
        {
            // Next, Previous, First and Last pass straight through to the show view, with no
            // bounds or state check here.
            app.ActivePresentation.SlideShowWindow.View.Next();
        }
        public void GotoPrevious()
        {
            app.ActivePresentation.SlideShowWindow.View.Previous();
        }
        public void GotoFirst()
        {
            app.ActivePresentation.SlideShowWindow.View.First();
        }
        public void GotoLast()
        {
            app.ActivePresentation.SlideShowWindow.View.Last();
        }
        /// <summary>
        /// i is a 1-based slide index; msoFalse is passed for ResetSlide instead of the interface
        /// default msoTrue.
        /// </summary>
        public void Goto(int i)
        {
            app.ActivePresentation.SlideShowWindow.View.GotoSlide(i, Microsoft.Office.Core.MsoTriState.msoFalse);
        }
    }

}
