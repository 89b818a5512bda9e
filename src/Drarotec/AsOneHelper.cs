/*
 * Presents a visible remote that guides a user through learning an infrared code. On activation it
 * subscribes to the shared controller's learn events and connects if needed. The Learn button
 * starts learning, and a status label shows progress. A topmost dialog shows the learned hex code.
 * LearnComplete arrives on a pool thread, so the dialog runs modally there, and codes learned
 * while it is open are pushed into it through SetCode.
 */
using System;
using RemoteServer.Extensibility;
using System.Windows.Forms;

namespace Drarotec
{
    /// <summary>
    /// Drarotec AsONE Helper
    /// </summary>
    [Remote("AsONE Helper", "Helper remote for AsONE.", "UnifiedIntents", "UsbUirt.icon.png")]
    public class AsOneHelper : RemoteBase
    {
        private AsOneController asOne;
        /// <summary>
        /// Non-null only while the dialog is shown; it is set and cleared on the pool thread that
        /// runs ShowCode.
        /// </summary>
        private ResultDialog diag;

        public override void OnActivated()
        {
            try
            {
                SetStatus("Connecting...");
                asOne = AsOneController.Instance;
                // Subscribes on every activation; OnDeactivated removes these handlers so the
                // long-lived controller stops calling this remote.
                asOne.LearnRelease += new Action(asOne_LearnRelease);
                asOne.LearnComplete += new Action<string>(asOne_LearnComplete);
                // Connects only if not already connected, since another remote may share the same
                // controller.
                if (!asOne.Connected)
                    asOne.Connect();

                SetStatus("Connected");
            }
            catch (Exception ex)
            {
                // A failed connect still leaves asOne set and the handlers subscribed, so pressing
                // Learn later retries the connection through Learn.
                Host.LogCritical("Unable to initialize AsONE controller.", ex);
                SetStatus("Could not connect");
            }

        }

        public override void OnDeactivated()
        {
            if (asOne != null)
            {
                // Removing freshly built delegates works because delegates compare equal by target
                // and method.
                asOne.LearnRelease -= new Action(asOne_LearnRelease);
                asOne.LearnComplete -= new Action<string>(asOne_LearnComplete);
                asOne = null;
            }
        }

        public override rLayout GetLayout()
        {
            return new rLayout
            {
                Default = new rControl
                {
                    Type = rControlType.Grid,
                    Children = new rControl[]
                    {
                        new rControl
                        {
                            Type = rControlType.Row,
                            Children = new rControl[]
                            {
                                new rControl
                                {
                                    Type = rControlType.Label,
                                    TextAlign = rTextAlign.Center,
                                    Text = "Welcome to the AsONE helper remote. This remote will help you "
                                        + "learn codes for your custom remotes. Once learning is complete, "
                                        + "the code will be shown on your computer screen for easy access. For "
                                        + "more information about AsONE, please visit ..."
                                }
                            }
                        },
                        new rControl
                        {
                            Type = rControlType.Row,
                            Children = new rControl[]
                            {
                                new rControl
                                {
                                    // SetStatus finds this label by its ID.
                                    ID = "status",
                                    Type = rControlType.Label,
                                    TextAlign = rTextAlign.Center,
                                    Text = ""
                                }
                            }
                        },
                        new rControl
                        {
                            Type = rControlType.Row,
                            Children = new rControl[]
                            {
                                new rControl
                                {
                                    // The click sends the "learn" action to OnAction.
                                    Type = rControlType.Button,
                                    Text = "Press to start learning",
                                    OnClick = "learn"
                                }
                            }
                        }
                    }
                }
            };

        }

        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "learn":
                    OnLearn();
                    break;
            }

            // Returns null instead of passing the action to the base handler.
            return null;
        }

        void OnLearn()
        {
            // Does nothing before activation or after deactivation, when asOne is null.
            if (asOne != null)
            {
                SetStatus("Waiting for signal...");
                // Clears the previous code in an open dialog so a stale result is not mistaken for
                // the new one. The field is read once, as the pool thread nulls it on closing.
                ResultDialog open = diag;
                if (open != null)
                    open.SetCode("");
                asOne.Learn();
            }
        }

        void asOne_LearnComplete(string code)
        {
            SetStatus("Learning complete");
            // Runs on a pool thread, so ShowCode may block here without stalling device reads.
            ShowCode(code);
        }

        void asOne_LearnRelease()
        {
            SetStatus("Got signal. Release.");
        }

        /// <summary>
        /// The first code opens a modal dialog and blocks this thread until the user closes it,
        /// then clears diag. Codes arriving meanwhile come on other pool threads and update the
        /// open dialog instead.
        /// </summary>
        void ShowCode(string code)
        {
            ResultDialog open = diag;
            if (open == null)
            {
                diag = new ResultDialog(code);
                diag.ShowDialog();
                diag.Close();
                diag = null;
            }
            else
                open.SetCode(code);
        }

        /// <summary>
        /// Replaces the text of the control whose ID is "status".
        /// </summary>
        void SetStatus(string s)
        {
            ChangeState(new rControl
            {
                ID = "status",
                Text = s
            });
        }
    }
}
