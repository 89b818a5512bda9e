/*
 * Defines a four-by-four number pad tab built through KeyboardUtility.GetKeyboardGridLayout. It
 * holds numpad digits, three punctuation keys, enter, backspace and space.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Numpad", "Numpad Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "Number Pad")]
    public class NumpadKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            // {NUMPAD7} is shown as 7 because the grid builder strips NUMPAD and the braces, and
            // GetKey reads it as VK_NUMPAD7. {SPACE} gets a blank caption.
            string[][] numpadKeys = new string[][]
            {
                new string[]
                {
                    "{NUMPAD7}",
                    "{NUMPAD8}",
                    "{NUMPAD9}",
                    ".",
                },
                new string[]
                {
                    "{NUMPAD4}",
                    "{NUMPAD5}",
                    "{NUMPAD6}",
                    ",",
                },
                new string[]
                {
                    "{NUMPAD1}",
                    "{NUMPAD2}",
                    "{NUMPAD3}",
                    "-",
                },
                new string[]
                {
                    "{NUMPAD0}",
                    "{RETURN}",
                    "{BACK}",
                    "{SPACE}",
                }
            };

            // This grid has no modifier keys, so OnAction sends each press at once unless a
            // modifier is already held from the appended Function tab.
            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("NUM", numpadKeys) };
        }

        public override string GetActiveLayout()
        {
            return "NUM";
        }
    }
}
