/*
 * Defines the Function tab, built through KeyboardUtility.GetKeyboardGridLayout: F1 to F12, three
 * rows of symbols, and a bottom row of editing keys and modifiers. Its grid is named Function, so
 * when KeyboardBase constructs this class it adds no second function tab. Every other layout class
 * gets this grid appended from a new FunctionKeyboard instance.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Keyboard (Function)", "Function Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "Function")]
    public class FunctionKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            // Entries in braces such as {F5} or {TAB} become VK_F5 or VK_TAB in GetKey. Bare
            // symbols like "!" or "£" keep their character as button text. {AT} hits the grid
            // builder's special case and is shown as @.
            string[][] functionKeys = new string[][]
            {
                new string[]
                {
                    "{F1}",
                    "{F2}",
                    "{F3}",
                    "{F4}",
                    "{F5}",
                    "{F6}",
                    "{F7}",
                    "{F8}",
                    "{F9}",
                    "{F10}",
                    "{F11}",
                    "{F12}"
                },
                new string[]
                {
                    "!",
                    "\"",
                    "{AT}",
                    "#",
                    "£",
                    "¤",
                    "$",
                    "%",
                    "&",
                    "/",
                },
                new string[]
                {
                    "(",
                    ")",
                    "[",
                    "]",
                    "=",
                    "?",
                    "+",
                    "\\",
                    "´",
                    "`",
                    "^",
                    "*",
                },
                new string[]
                {
                    "¨",
                    "~",
                    "-",
                    ":",
                    ";",
                    "<",
                    ">",
                    "|",
                    "½",
                    "§",
                    "_",
                    "'",
                },
                new string[]
                {
                    "{ESCAPE}",
                    "{CONTROL}",
                    "{MENU}",
                    "{DELETE}",
                    "{SHIFT}",
                    "{LWIN}",
                    "{CAPITAL}",
                    "{TAB}",
                    "{RETURN}",
                    "{BACK}"
                }
            };

            // The grid id Function is the tab caption and the name KeyboardBase checks.
            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("Function", functionKeys) };
        }

        public override string GetActiveLayout()
        {
            // FUNK is the fixed code GetActiveLayout reports for this class.
            return "FUNK";
        }
    }
}
