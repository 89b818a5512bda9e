using RemoteServer.Extensibility;
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility.Actions;
using Keyboard.Layouts;

namespace Keyboard
{
    public abstract partial class KeyboardBase : RemoteBase
    {
        #region "Variables"

        protected rTheme activeLight = new rTheme() { ButtonColorStart = "#F9F3A5", ButtonColorEnd = "#FAA447" };
        protected rTheme activeDark = new rTheme() { ButtonColorStart = "#FCB24C", ButtonColorEnd = "#704927" };

        protected List<VKC> modifiers;
        protected List<VKC> history;

        protected List<KeyboardLayout> gridLayouts;
        protected List<string> toggled;

        #endregion

        /// <summary>
        /// This needs to return all used keyboard layouts as <see cref="KeyboardLayout"/> objects.
        /// </summary>
        /// <returns>All keyboard layouts for this instance.</returns>
        public abstract IEnumerable<KeyboardLayout> GetKeyboardLayouts();

        /// <summary>
        /// This needs to return its active layout for interoperability.
        /// </summary>
        /// <returns>The active layout to interop with.</returns>
        public abstract string GetActiveLayout();

        /// <summary>
        /// Each subclass gets its own grid plus the Function grid, so one tab set always offers
        /// function and symbol keys.
        /// </summary>
        public KeyboardBase()
        {
            // This is a virtual call from the base constructor, so the subclass's fields are not
            // yet initialised. The overrides shown only build local arrays, so they are
            // unaffected. First() below throws if the sequence is empty.
            gridLayouts = new List<KeyboardLayout>(GetKeyboardLayouts());

            // Add function keys if it didn't exist already
            if (gridLayouts.First().Name != "Function")
            {
                gridLayouts.Add(new FunctionKeyboard().GetKeyboardLayouts().First());
            }

            // Held modifiers, in the order they were tapped. They are sent first in the
            // combination.
            modifiers = new List<VKC>();
            // Non-modifier keys chosen while at least one modifier is held, sent after the
            // modifiers.
            history = new List<VKC>();

            // Key codes currently shown as checked on the client, so they can all be unchecked
            // after a send.
            toggled = new List<string>();
        }

        /// <summary>
        /// The client has called for the layout and we can give it the layout information.
        /// </summary>
        /// <returns>The layout to apply.</returns>
        public override rLayout GetLayout()
        {
            rLayout layout = new rLayout
            {
                Dark = new rTheme() { ButtonCorners = 0, ButtonBorder = 2 },
                Light = new rTheme() { ButtonCorners = 0, ButtonBorder = 2 },
                NoScroll = true
            };
            layout.Default = new rControl()
            {
                Type = rControlType.Grid,
                Children = new rControl[]
                {
                    new rControl()
                    {
                        // Each grid's ID and Text equals its layout name, so tab names come from
                        // the strings passed to GetKeyboardGridLayout.
                        ID = "tabs",
                        Type = rControlType.Tabs,
                        Children = gridLayouts.Select(e => e.Layout).ToArray(),
                        OnChange = "refresh"
                    }
                }
            };

            return layout;
        }

        /// <summary>
        /// The client has requested a state update.
        /// </summary>
        /// <returns>The state to apply.</returns>
        public override rLayout GetState()
        {
            // Only Caps Lock is mirrored. Held modifiers are shown through SetKeyState when they
            // are tapped.
            rLayout state = new rLayout();
            state.Controls = new List<rControl>();
            if (InputState.CapsLock)
                state.Controls.Add(new rControl() { ID = "{CAPITAL}", Light = activeLight, Dark = activeDark });
            return state;
        }

        /// <summary>
        /// The client has performed an action and we respond by reacting to it on our server.
        /// </summary>
        /// <param name="action">The action that was brought from the client. This would be the ID of the control unless a specialized action was set.</param>
        /// <returns>We may return something to the client but we don't have to.</returns>
        public override object OnAction(string action, rExtras extras)
        {
            // Sent when the user switches tabs. The client refetches state itself, so no key is
            // pressed.
            if (action.ToLower() == "refresh")
            {
                return null;
            }

            string keyCode = action;

            // Null for codes that are not VKC names, such as "," or "Ü".
            VKC? key = KeyboardUtility.GetKey(keyCode);
            VKC? modifier = KeyboardUtility.GetModifierKey(keyCode);

            // The first tap of a modifier holds it. A second tap of any held modifier sends the
            // whole combination. Example: CTRL, C, CTRL sends Ctrl+C.
            if(modifier != null)
            {
                if(!modifiers.Contains(modifier.Value))
                {
                    SetKeyState(keyCode, true);
                    modifiers.Add(modifier.Value);
                }
                else
                {
                    SendKeys();
                }
            }
            else if(modifiers.Count > 0 && key != null)
            {
                // Tapping an already chosen key again deselects it, so a mistaken key can be
                // dropped before sending.
                if(!history.Contains(key.Value))
                {
                    SetKeyState(keyCode, true);
                    history.Add(key.Value);
                }
                else
                {
                    SetKeyState(keyCode, false);
                    history.Remove(key.Value);
                }
            }
            else
            {
                // Reached with no modifier held, or with modifiers held when the code is not a VKC
                // name. In that case the key goes out alone and the held modifiers stay held.
                SendKey(keyCode);
                ChangeState(new rControl[] { new rControl() { ID = keyCode, Icon = KeyboardUtility.GetIcon(keyCode), Checked = false } });
            }

            return null;
        }

        #region "Classes"

        protected void SendKeys()
        {
            // Modifiers come before the other keys so they are down when those keys are pressed.
            KeyboardActions.KeyStroke(modifiers.Concat(history).ToArray());

            // Clears the client checkmarks before the lists, because ClearKeyStates works from
            // toggled and not from these lists.
            ClearKeyStates();
            history.Clear();
            modifiers.Clear();
        }

        /// <summary>
        /// Keeps toggled and the client's checked state in step. The icon is resent so that arrow
        /// and backspace keys keep their icon after the update.
        /// </summary>
        protected void SetKeyState(string keyCode, bool toggle)
        {
            if(toggle && !toggled.Contains(keyCode))
                toggled.Add(keyCode);
            else if(!toggle && toggled.Contains(keyCode))
                toggled.Remove(keyCode);

            var state = new rControl() { ID = keyCode };

            state.Icon = KeyboardUtility.GetIcon(keyCode);

            if(toggle)
                state.Checked = true;
            else
                state.Checked = false;

            ChangeState(new rControl[] { state });
        }

        protected void ClearKeyStates()
        {
            // Copies first because SetKeyState removes entries from toggled while the loop runs.
            string[] keys = toggled.ToArray();

            foreach(string keyCode in keys)
            {
                SetKeyState(keyCode, false);
            }
        }

        #endregion
    }

    public class KeyboardLayout
    {
        public rControl Layout;
        public string Name;

        public KeyboardLayout(rControl layout, string name)
        {
            Layout = layout;
            Name = name;
        }
    }
}
