/*
 * Drives interactive code learning. OnActivated creates a Controller and subscribes to its
 * Learning and LearnCompleted events. OnDeactivated unsubscribes and drops the controller. The
 * layout's button sends the "learn" action, which resets the status label and calls LearnAsync.
 * Progress events write a percentage to the label, and completion shows the learned code in a
 * ResultDialog. Status text reaches the label through ChangeState by the ID "status", so that ID
 * must match the one declared in GetLayout.
 */
using RemoteServer.Extensibility;
using System;

namespace UsbUirt
{
    [Remote("USB-UIRT Helper", "Helper remote for USB-UIRT.", "Zenvodor", "UsbUirt.icon.png")]
    public class UsbUirtHelper : RemoteBase
    {
        /// <summary>
        /// This is null when activation failed or after deactivation. OnLearn checks it before
        /// starting, so a failed setup makes the button do nothing.
        /// </summary>
        private Controller mc;
        /// <summary>
        /// This is set only while a ResultDialog is open. A completion in that time reuses the
        /// dialog through SetCode instead of opening a second one.
        /// </summary>
        private ResultDialog diag;

        public override void OnActivated()
        {
            try
            {
                mc = new Controller();
                mc.Learning += OnLearning;
                mc.LearnCompleted += OnLearnCompleted;
            }
            catch(Exception e)
            {
                Host.LogCritical("Unable to initialize USB-UIRT controller.", e);
                // This marks the failure on the status label, which otherwise reads "Ready to
                // learn".
                SetStatus("Error");
            }
        }

        public override void OnDeactivated()
        {
            if (mc != null)
            {
                mc.Learning -= OnLearning;
                mc.LearnCompleted -= OnLearnCompleted;
                mc = null;
            }
        }

        public override rLayout GetLayout()
        {
            return new rLayout()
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
                                    Text="Welcome to the USB-UIRT helper remote. This remote will help you learn codes for your custom remotes. Once learning is complete, the code will be shown on your computer screen for easy access. For more information about USB-UIRT, please visit www.usbuirt.com."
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
                                    // SetStatus targets this "status" ID. Renaming it here stops
                                    // every status update from showing.
                                    ID ="status", Type = rControlType.Label, TextAlign = rTextAlign.Center, Text = "Ready to learn"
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
                                    // OnClick names the action string that OnAction receives.
                                    Type = rControlType.Button, Text = "Press to start learning", OnClick = "learn"
                                }
                            }
                        }

                    }
                }
            };
        }

        public override object OnAction(string action, rExtras extras)
        {
            switch(action.ToLower())
            {
                case "learn":
                    OnLearn();
                    break;
            }

            return null;
        }

        private void OnLearn()
        {
            if (mc != null)
            {
                SetStatus("Waiting for signal...");

                // An open dialog is blanked so the previous code is not mistaken for the new one.
                if (diag != null)
                    diag.SetCode("");

                mc.LearnAsync();
            }
        }

        private void OnLearning(object sender, LearningEventArgs e)
        {
            // For example, a Progress of 40 gives "Learning 40%".
            SetStatus("Learning " + e.Progress + "%");
        }

        private void OnLearnCompleted(object sender, LearnCompletedEventArgs e)
        {
            SetStatus("Learning complete");
            ShowCode(e.Code);
        }

        private void ShowCode(String code)
        {
            if (diag == null)
            {
                diag = new ResultDialog(code);
                // ShowDialog blocks this call until the dialog is closed. diag stays set
                // meanwhile, so any completion handled in that time takes the else branch.
                diag.ShowDialog();
                diag.Close();
                // Clearing diag lets the next completion open a fresh dialog.
                diag = null;
            }
            else
                diag.SetCode(code);
        }

        private void SetStatus(String s)
        {
            ChangeState(new rControl { ID = "status", Text = s });
        }
    }
}
