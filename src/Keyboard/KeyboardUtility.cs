/*
 * Turns rows of key strings into the button grids the layout classes return, and maps those same
 * strings to key codes and icons for KeyboardBase. GetKeyboardGridLayout runs while KeyboardBase
 * builds its tab list. GetModifierKey and GetKey sort each action string in OnAction, and GetIcon
 * restores a button's icon whenever its state is pushed back to the client. A key string is both a
 * button's ID and its click action, so the string a layout lists is the exact string these lookups
 * receive.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using System;
using System.Collections.Generic;

namespace Keyboard
{
    internal class KeyboardUtility
    {
        /// <summary>
        /// Each inner array becomes one Row control, in order, and each string becomes one Button.
        /// The returned layout's Name equals id, and KeyboardBase compares it with "Function" to
        /// decide whether to append the function tab.
        /// </summary>
        public static KeyboardLayout GetKeyboardGridLayout(string id, string[][] keys)
        {
            var rows = new List<rControl>();
            for(int y = 0; y < keys.Length; y++)
            {
                var row = new rControl()
                {
                    Type = rControlType.Row
                };

                List<rControl> columns = new List<rControl>();
                for(int x = 0; x < keys[y].Length; x++)
                {
                    string keyString = keys[y][x];
                    // ID and OnClick are both the raw key string, so pressing the button sends
                    // that string back as the action OnAction parses.
                    rControl key = new rControl()
                    {
                        Type = rControlType.Button,
                        ID = keyString,
                        OnClick = keyString
                    };

                    // Arrow and backspace keys show icons rather than text, the same five icons
                    // GetIcon returns, so later state updates keep them.
                    switch(keys[y][x])
                    {
                        case "{BACK}":
                            key.Icon = rIcon.Backspace;
                            break;
                        case "{UP}":
                            key.Icon = rIcon.DPad_Up;
                            break;
                        case "{DOWN}":
                            key.Icon = rIcon.DPad_Down;
                            break;
                        case "{LEFT}":
                            key.Icon = rIcon.DPad_Left;
                            break;
                        case "{RIGHT}":
                            key.Icon = rIcon.DPad_Right;
                            break;
                        case "{AT}":
                            key.Text = "@";
                            break;
                        case "{SPACE}":
                            key.Text = " ";
                            break;
                        case "{CAPITAL}":
                            key.Text = "CAPS";
                            break;
                        case "{CONTROL}":
                            key.Text = "CTRL";
                            break;
                        case "{SHIFT}":
                            key.Text = "SHIFT";
                            break;
                        case "{LWIN}":
                            key.Text = "WIN";
                            break;
                        case "{MENU}":
                            key.Text = "ALT";
                            break;
                        case "{RMENU}":
                            key.Text = "ALTGR";
                            break;
                        case "{RETURN}":
                            key.Text = "ENTER";
                            break;
                        case "{DELETE}":
                            key.Text = "DEL";
                            break;
                        case "{ESCAPE}":
                            key.Text = "ESC";
                            break;
                        default:
                            // Every other string is shown without braces or the NUMPAD and VK_
                            // markers: "VK_Q" shows Q, "{NUMPAD7}" shows 7, "{F1}" shows F1, and a
                            // plain "," stays ",".
                            key.Text = keys[y][x].Replace("NUMPAD", "").Replace("}", "").Replace("{", "").Replace("VK_", "");
                            break;
                    }
                    
                    columns.Add(key);
                }
                row.Children = columns.ToArray();
                rows.Add(row);
            }

            // The grid's ID and Text are both id, which gives the tab its caption in the Tabs
            // control KeyboardBase builds.
            rControl grid = new rControl()
            {
                Type = rControlType.Grid,
                ID = id,
                Children = rows.ToArray(),
                Visibility = rVisiblity.Visible,
                Text = id
            };
            return new KeyboardLayout(grid, id);
        }

        /// <summary>
        /// Only these five strings count as modifiers, and OnAction collects them until one is
        /// pressed again. Every other string, {CAPITAL} included, returns null.
        /// </summary>
        public static VKC? GetModifierKey(string key)
        {
            VKC keyCode = 0;

            switch(key)
            {
                case "{CONTROL}":
                    keyCode = VKC.VK_CONTROL;
                    break;
                case "{SHIFT}":
                    keyCode = VKC.VK_SHIFT;
                    break;
                case "{MENU}":
                    keyCode = VKC.VK_MENU;
                    break;
                case "{RMENU}":
                    keyCode = VKC.VK_RMENU;
                    break;
                case "{LWIN}":
                    keyCode = VKC.VK_LWIN;
                    break;
                default:
                    return null;
            }

            return keyCode;
        }

        /// <summary>
        /// A bare character such as "Ü" or "Й" gives null unless VKC has a member with exactly that
        /// name. OnAction then sends it straight through SendKey, even while modifiers are held.
        /// </summary>
        public static VKC? GetKey(string key)
        {
            try
            {
                // "VK_A" parses only if VKC has a member named exactly VK_A; "{F1}" is read as
                // VK_F1. Enum.Parse is case-sensitive here, and any failure yields null.
                string keyString = key.Replace("{", "VK_").Replace("}", "");
                return (VKC)Enum.Parse(typeof(VKC), keyString);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for every key except these five, so SetKeyState and OnAction can rebuild a
        /// button's look when they change whether it is checked.
        /// </summary>
        public static sbyte? GetIcon(string key)
        {
            switch(key)
            {
                case "{BACK}":
                    return rIcon.Backspace;
                case "{UP}":
                    return rIcon.DPad_Up;
                case "{DOWN}":
                    return rIcon.DPad_Down;
                case "{LEFT}":
                    return rIcon.DPad_Left;
                case "{RIGHT}":
                    return rIcon.DPad_Right;
            }

            return null;
        }
    }
}
