/*
 * Supplies an on-screen keyboard with English, Swedish, German, Russian and a symbol and
 * function-key layout, and lets the user switch between them from a "Select Language" list.
 * GetKeyboardLayouts builds all five layouts fresh from row and size tables through
 * KeyboardUtility. A switch arrives either as actions ("menu" shows the list, "menu_item" applies
 * the picked index) or as events on a control whose action is "menu". Both paths store the picked
 * name in lastActiveLayout and pass it to SetLayout. GetActiveLayout reports that name and falls
 * back to the Language setting until a pick has been made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemoteServer.Extensibility;

namespace Keyboard.Layouts
{
    [Remote("Keyboard", "Advanced Keyboard", "Zenvodor", "Keyboard.Icon.png")]
    public class LanguageKeyboard : KeyboardBase
    {
        /// <summary>
        /// Codes written into rControl.Type for the menu's text items and for the list that holds
        /// them, shared by both menu builders below.
        /// </summary>
        private const sbyte ControlTypeText = 6;
        private const sbyte ControlTypeList = 10;
        /// <summary>
        /// Codes compared against control.Event in OnEvent; a null Event is turned into 0 there,
        /// which matches neither.
        /// </summary>
        private const sbyte EventCreated = 9;
        private const sbyte EventPressed = 1;

        /// <summary>
        /// Offers only the four language names, so Function can never be the default.
        /// GetActiveLayout returns CurrentValue as a layout name, so these strings must match the
        /// names given to KeyboardUtility.
        /// </summary>
        [Setting("Default keyboard layout", false)]
        public static StringEnum Language = new StringEnum(0, new[] { "English", "Swedish", "German", "Russian" });
        /// <summary>
        /// Stays null until GetActiveLayout seeds it from the setting or the user picks from the
        /// menu; each later pick overwrites it.
        /// </summary>
        private string lastActiveLayout;

        /// <summary>
        /// The menu lists names in this same order, and a picked item is turned into a layout by
        /// its index into layouts, so keep the two in step.
        /// </summary>
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            return new[] { English, Swedish, German, Russian, Function };
        }

        public override object OnAction(string action, rExtras extras)
        {
            // Matching ignores case, so "MENU" and "menu" behave the same; a null action throws
            // here.
            switch(action.ToLower())
            {
                case "menu":
                    List<rControl> sub = new List<rControl>();
                    foreach (String str in new[]{"English", "Swedish", "German", "Russian", "Function"})
                    {
                        sub.Add(new rControl()
                        {
                            Type = ControlTypeText,
                            Text = str
                        });
                    }

                    // OnItem names the action that carries the selection back, which the
                    // "menu_item" case below handles.
                    rControl menu = new rControl()
                    {
                        ID = "lst",
                        Type = ControlTypeList,
                        Title = "Select Language",
                        Children = sub.ToArray(),
                        OnItem = "menu_item"
                    };
                    ChangeState(menu);
                    break;
                case "menu_item":
                    // A missing "item" value falls back to 0, the first entry.
                    lastActiveLayout = layouts[extras.GetInt("item", 0)].Name;
                    SetLayout(lastActiveLayout);
                    break;
                default:
                    // Any action not handled here is passed on unchanged to the base keyboard.
                    base.OnAction(action, extras);
                    break;
            }
            // No action produces a result, so every branch returns null.
            return null;
        }
        public override string GetActiveLayout()
        {
            // Seeded lazily so the Language setting is read on first use rather than at
            // construction.
            if (lastActiveLayout == null) lastActiveLayout = Language.CurrentValue;
            return lastActiveLayout;
        }
        /// <summary>
        /// Built anew on each access. Compared with English, it adds Å to the second row and Ö and
        /// Ä to the third.
        /// </summary>
        private KeyboardLayout Swedish
        {
            get
            {
                string[][] rows = new[]
                { new[]{ "VK_1", "VK_2", "VK_3", "VK_4", "VK_5", "VK_6", "VK_7", "VK_8", "VK_9", "VK_0" }, 
                new[]{ "VK_Q", "VK_W", "VK_E", "VK_R", "VK_T", "VK_Y", "VK_U", "VK_I", "VK_O", "VK_P", "Å"}, 
                new[]{ "VK_A", "VK_S", "VK_D", "VK_F", "VK_G", "VK_H", "VK_J", "VK_K", "VK_L", "Ö", "Ä" }, 
                new[]{ "{CAPITAL}", "VK_Z", "VK_X", "VK_C", "VK_V", "VK_B", "VK_N", "VK_M", ",", ".", "-", "{BACK}" }, 
                new[]{ "{CONTROL}", "{SHIFT}", "{LWIN}", "{MENU}", "{SPACE}", "{RMENU}", "{RETURN}" } };
                // In the bottom row the seven sizes line up with the seven keys, giving SPACE 10
                // units and RETURN 2 while the other keys get 1.
                sbyte[][] sizes = new[]{ 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1 , 1, 1}, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, 
                    new sbyte[]{ 1, 1, 1, 1, 10, 1, 2 } };
                return KeyboardUtility.GetKeyboardLayout("Swedish", rows, sizes);
            }
        }
        /// <summary>
        /// Same frame as Swedish, but Y and Z trade places: VK_Z sits in the top letter row and
        /// VK_Y starts the bottom one. Ü replaces Å.
        /// </summary>
        private KeyboardLayout German    
        {
            get
            {
                string[][] rows = new[]
                { new[]{ "VK_1", "VK_2", "VK_3", "VK_4", "VK_5", "VK_6", "VK_7", "VK_8", "VK_9", "VK_0" }, 
                new[]{ "VK_Q", "VK_W", "VK_E", "VK_R", "VK_T", "VK_Z", "VK_U", "VK_I", "VK_O", "VK_P", "Ü"}, 
                new[]{ "VK_A", "VK_S", "VK_D", "VK_F", "VK_G", "VK_H", "VK_J", "VK_K", "VK_L", "Ö", "Ä" }, 
                new[]{ "{CAPITAL}", "VK_Y", "VK_X", "VK_C", "VK_V", "VK_B", "VK_N", "VK_M", ",", ".", "-", "{BACK}" }, 
                new[]{ "{CONTROL}", "{SHIFT}", "{LWIN}", "{MENU}", "{SPACE}", "{RMENU}", "{RETURN}" } };
                sbyte[][] sizes = new[]{ 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1 , 1, 1}, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, 
                    new sbyte[]{ 1, 1, 1, 1, 10, 1, 2 } };
                return KeyboardUtility.GetKeyboardLayout("German", rows, sizes);
            }
        }
        /// <summary>
        /// The plain base layout: digits, the Latin letters as VK_ names, punctuation and the
        /// shared bottom row of braced control keys.
        /// </summary>
        private KeyboardLayout English
        {
            get
            {
                string[][] rows = new[]
                { new[]{ "VK_1", "VK_2", "VK_3", "VK_4", "VK_5", "VK_6", "VK_7", "VK_8", "VK_9", "VK_0" }, 
                new[]{ "VK_Q", "VK_W", "VK_E", "VK_R", "VK_T", "VK_Y", "VK_U", "VK_I", "VK_O", "VK_P"}, 
                new[]{ "VK_A", "VK_S", "VK_D", "VK_F", "VK_G", "VK_H", "VK_J", "VK_K", "VK_L" }, 
                new[]{ "{CAPITAL}", "VK_Z", "VK_X", "VK_C", "VK_V", "VK_B", "VK_N", "VK_M", ",", ".", "-", "{BACK}" }, 
                new[]{ "{CONTROL}", "{SHIFT}", "{LWIN}", "{MENU}", "{SPACE}", "{RMENU}", "{RETURN}" } };
                sbyte[][] sizes = new[]{ 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1 , 1, 1}, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, 
                    new sbyte[]{ 1, 1, 1, 1, 10, 1, 2 } };
                return KeyboardUtility.GetKeyboardLayout("English", rows, sizes);
            }
        }
        /// <summary>
        /// Letters are given as literal Cyrillic characters rather than VK_ names. This gives the
        /// middle letter rows 12 keys each, and the bottom letter row ends in / instead of -.
        /// </summary>
        private KeyboardLayout Russian
        {
            get
            {
                string[][] rows = new[]
                { new[]{ "VK_1", "VK_2", "VK_3", "VK_4", "VK_5", "VK_6", "VK_7", "VK_8", "VK_9", "VK_0" }, 
                new[]{ "Й", "Ц", "У", "К", "Е", "Н", "Г", "Ш", "Щ", "З", "Х", "Ъ" }, 
                new[]{ "Ф", "Ы", "В", "А", "П", "Р", "О", "Л", "Д", "Ж", "Э", "Ё" }, 
                new[]{ "{CAPITAL}", "Я", "Ч", "С", "М", "И", "Т", "Ь", "Б", "Ю", ",", ".", "/", "{BACK}" }, 
                new[]{ "{CONTROL}", "{SHIFT}", "{LWIN}", "{MENU}", "{SPACE}", "{RMENU}", "{RETURN}" } };
                sbyte[][] sizes = new[]{ 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, 
                    new sbyte[]{ 1, 1, 1, 1, 10, 1, 2 } };
                return KeyboardUtility.GetKeyboardLayout("Russian", rows, sizes);
            }
        }
        /// <summary>
        /// Holds F1 to F12, punctuation as literal characters, and a bottom row of braced editing
        /// and modifier keys. Every size is 1, so no key is widened.
        /// </summary>
        private KeyboardLayout Function
        {
            get
            {
                string[][] rows = new[]
                { new[]{ "{F1}", "{F2}", "{F3}", "{F4}", "{F5}", "{F6}", "{F7}", "{F8}", "{F9}", "{F10}", "{F11}", "{F12}" },  
                new[]{ "!", "\"", "@", "#", "£", "¤", "$", "%", "&", "/" }, 
                new[]{ "(", ")", "[", "]", "=", "?", "+", "\\", "´", "`", "^", "*" }, 
                new[]{ "¨", "~", "-", ":", ";", "<", ">", "|", "½", "§", "_", "'"}, 
                new[]{ "{CONTROL}", "{MENU}", "{DELETE}", "{SHIFT}", "{LWIN}", "{CAPITAL}", "{TAB}", "{RETURN}", "{BACK}" } };
                sbyte[][] sizes = new[]{ 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1 , 1, 1, 1}, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, 
                    new sbyte[]{ 1, 1, 1, 1, 1, 1, 1, 1, 1 } };
                return KeyboardUtility.GetKeyboardLayout("Function", rows, sizes);
            }
        }

        public override void OnEvent(rControl control)
        {
            switch(control.Event ?? 0)
            {
                // Builds the same five-entry list as the "menu" action but sets no OnItem; the
                // pick is handled by the EventPressed case below.
                case EventCreated:
                    if (control.Action == "menu")
                    {
                        List<rControl> sub = new List<rControl>();
                        foreach (String str in new[]{"English", "Swedish", "German", "Russian", "Function"})
                        {
                            sub.Add(new rControl()
                                        {
                                            Type = ControlTypeText,
                                            Text = str
                                        });
                        }

                        rControl menu = new rControl()
                                            {
                                                ID = "lst",
                                                Type = ControlTypeList,
                                                Title = "Select Language",
                                                Children = sub.ToArray()
                                            };
                        ChangeState(menu);
                    }
                    break;
                case EventPressed:
                    if (control.Action == "menu")
                    {
                        // Uses the pressed item's position as the index into layouts, so the menu
                        // order and GetKeyboardLayouts order must agree here as well.
                        lastActiveLayout = layouts[(int)control.Item].Name;
                        SetLayout(lastActiveLayout);
                    }
                    break;
            }
            // Runs for every event, including the two handled above, so the base keyboard still
            // sees menu events.
            base.OnEvent(control);
        }
    }
}
