/*
 * Shows the windows or processes reported by TaskActions.GetTasks as a list. A tap switches to an
 * entry, and a long press opens a menu to view its details, switch to it or kill it. GetState
 * rebuilds the list on every call and stores it in tasks, and the item actions index into that
 * array, so an index refers to the right entry only while the list on the client matches the last
 * GetState. The two radio buttons set the static ShowAll setting, which both filters GetTasks and
 * decides which radio is checked. A long press remembers its entry in subTask for the follow-up
 * details action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Tasks
{
    [Remote("Task Manager", "Task Manager remote control.", "Zenvodor", "Standard.TaskManager.Icon.png")]
    public class TasksRemote : RemoteBase
    {
        [Setting("The path to taskmgr.exe")]
        public static string ExePath = "taskmgr.exe";
        [Setting("Determines if the process name should be shown.")]
        public static bool ShowProcessName = true;
        /// <summary>
        /// Static and set by the Tasks and Processes radio buttons, so the choice is shared by all
        /// instances of this class.
        /// </summary>
        [Setting("Show all processes.")]
        public static bool ShowAll = false;
        [Setting("Show icons.")]
        public static bool ShowIcons = true;

        /// <summary>
        /// Snapshot from the last GetState; row indexes sent by the client are looked up here, so
        /// it must be filled before any item action.
        /// </summary>
        private WinTask[] tasks;

        /// <summary>
        /// Starts with the Tasks radio checked and a single Loading row; GetState replaces both the
        /// rows and the radio states.
        /// </summary>
        public override rLayout GetLayout()
        {
            var layout = new rLayout
            {
                OnLaunch = "launch",
                Default = new rControl
                {
                    Type = rControlType.Tab,
                    Children = new[] {
                        new rControl {
                            Type = rControlType.Row, Weight = 0,
                            Children = new[] {
                                new rControl {
                                    ID = "t", Type = rControlType.Radio, Checked = true,
                                    Text = "Tasks", OnClick = "tasks"
                                },
                                new rControl {
                                    ID = "p", Type = rControlType.Radio,
                                    Text = "Processes", OnClick = "processes"
                                }
                            }
                        },
                        new rControl {
                            Type = rControlType.Row,
                            Children = new[] {
                                new rControl {
                                    // A tap sends item and a long press sends item_long, both with
                                    // the row index as the item extra.
                                    ID = "lst", Type = rControlType.List, OnItem = "item", OnLong="item_long",
                                    Children = new[] {
                                        new rControl {
                                            Type = rControlType.ListItem,
                                            Text = "Loading..."
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };
            return layout;
        }

        /// <summary>
        /// Each call queries the system again and sends the whole list, plus both radio states.
        /// </summary>
        public override rLayout GetState()
        {
            var list = new rControl { ID = "lst" };
            var items = new List<rControl>();
            UpdateProcesses(items, list);

            var state = new rLayout();
            state.Controls = new List<rControl>();
            state.Controls.Add(list);
            // Exactly one radio is checked, following ShowAll.
            state.Controls.Add(new rControl { ID = "t", Checked = !ShowAll });
            state.Controls.Add(new rControl { ID = "p", Checked = ShowAll });
            return state;
        }

        /// <summary>
        /// Builds one row per task in the order GetTasks returns, so row i stands for tasks[i];
        /// rows are appended to the given list, which then becomes the list control's children.
        /// </summary>
        private void UpdateProcesses(List<rControl> items, rControl list)
        {
            tasks = TaskActions.GetTasks(ShowAll);

            foreach (var item in tasks)
            {
                // With ShowProcessName set, the row has two lines; for example, title Report and
                // process editor show Report with editor below it.
                var control = new rControl
                {
                    Type = rControlType.ListItem,
                    Text = item.Title + (ShowProcessName ? "\n" + item.ProcessName : "")
                };

                // Uses the task's own icon as image bytes when it has one, and a generic apps icon
                // otherwise; with ShowIcons off, neither is set.
                if (ShowIcons)
                {
                    if (item.Icon != null)
                    {
                        control.Image = Utility.GetImageBytes(item.Icon);
                    }
                    else
                        control.Icon = rIcon.Apps;
                }

                items.Add(control);
            }

            list.Children = items.ToArray();
        }

        /// <summary>
        /// Matches on the lowercased name; unknown actions do nothing, and the result is always
        /// null.
        /// </summary>
        public override object OnAction(string action, rExtras extras)
        {
            switch (action.ToLower())
            {
                case "launch":
                    TaskActions.Start(ExePath);
                    break;
                case "refresh":
                    ChangeState();
                    break;
                case "item":
                    OnItem(extras.GetInt("item", 0));
                    break;
                case "item_long":
                    OnItemLong(extras.GetInt("item", 0));
                    break;
                case "details":
                    OnDetailsItem(extras.GetInt("item", 0));
                    break;
                case "tasks":
                    OnChangeMode(false);
                    break;
                case "processes":
                    OnChangeMode(true);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Writes the static setting and requests a state change so the list and the radios follow
        /// it.
        /// </summary>
        private void OnChangeMode(bool processes)
        {
            ShowAll = processes;
            ChangeState();
        }

        private void OnItem(int index)
        {
            // The index refers to the snapshot from the last GetState.
            TaskActions.SwitchTo(tasks[index].Handle);
            ChangeState();
        }

        /// <summary>
        /// Entry chosen by the last long press; details rows 0, 1 and 2 act on it.
        /// </summary>
        private WinTask subTask;

        /// <summary>
        /// Shows a popup menu whose rows map by position to OnDetailsItem (0 details, 1 switch to,
        /// 2 kill); taps on its rows come back as the details action.
        /// </summary>
        private void OnItemLong(int index)
        {
            subTask = tasks[index];
            var details = new rLayout();
            details.Controls = new List<rControl>();
            details.Controls.Add(new rControl
            {
                ID = "sub",
                Type = rControlType.Popup,
                Title = "Task",
                OnItem = "details",
                Children = new[] { 
                    new rControl { Type = rControlType.ListItem, Text = "Details" },
                    new rControl { Type = rControlType.ListItem, Text = "Switch To" },
                    new rControl { Type = rControlType.ListItem, Text = "Kill" }
                }
            });
            ChangeState(details);
        }

        /// <summary>
        /// Any index other than 0, 1 or 2 is ignored.
        /// </summary>
        private void OnDetailsItem(int i)
        {
            switch (i)
            {
                case 0:
                    ChangeState(new[] { GetProcessDetails(subTask) });
                    break;
                case 1:
                    TaskActions.SwitchTo(subTask.Handle);
                    ChangeState();
                    break;
                case 2:
                    // Kills by process id, which ends the whole process and not just one window;
                    // the Process object is disposed afterwards. GetProcessById throws when no
                    // process has that id.
                    using (Process process = Process.GetProcessById(subTask.ProcessID))
                    {
                        process.Kill();
                    }
                    ChangeState();
                    break;
            }
        }

        /// <summary>
        /// Builds a popup with an OK button whose text lists name, title, private memory, process
        /// id, priority, responding flag and thread count.
        /// </summary>
        private rControl GetProcessDetails(WinTask item)
        {
            var details = new rControl
            {
                ID = "details",
                Type = rControlType.Popup,
                Title = "Details",
                Children = new[] { new rControl { Type = rControlType.NegOrPosButton, Text = "OK", Sign = rSign.Positive } }
            };

            using (Process process = Process.GetProcessById(item.ProcessID))
            {
                // The detail text is filled only when the ids match; otherwise the popup says No
                // Details found.
                if (process.Id == item.ProcessID)
                {
                    // Reads the Working Set - Private counter of the Process category by process
                    // name. RawValue is in bytes, so dividing by 1024 gives whole kilobytes; for
                    // example, 5,242,880 bytes show as 5120kb.
                    using (var workingSetCounter = new PerformanceCounter("Process", "Working Set - Private", process.ProcessName))
                    {
                        details.Text = "Name: " + process.ProcessName + "\nTitle = " + item.Title + "\n" + "Memory: " + workingSetCounter.RawValue / 1024 + "kb" +
                            "\nPID = " + item.ProcessID + "\nPriority: " + process.PriorityClass + "\nResponding: " + process.Responding + "\nThreads: " + process.Threads.Count;
                    }
                    return details;
                }
            }

            details.Text = "No Details found";
            return details;
        }
    }
}
