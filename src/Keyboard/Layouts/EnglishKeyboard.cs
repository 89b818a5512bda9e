/*
 * Defines the English tab, built through KeyboardUtility.GetKeyboardGridLayout: a five-row QWERTY
 * grid of digits, letters, punctuation and backspace, with a bottom row of modifiers, space and
 * enter. Its one grid is named English rather than Function, so KeyboardBase appends the function
 * tab after it.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Keyboard", "English Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "English")]
    public class EnglishKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            // Letters and digits use VK_ names that KeyboardUtility.GetKey can parse into key
            // codes. ",", "." and "-" are plain strings whose button text is the character itself.
            // {CAPITAL} is captioned CAPS, and GetState highlights it while caps lock is on.
            string[][] mainKeys = new string[][]
            {
                new string[]
                {
                    "VK_1",
                    "VK_2",
                    "VK_3",
                    "VK_4",
                    "VK_5",
                    "VK_6",
                    "VK_7",
                    "VK_8",
                    "VK_9",
                    "VK_0"
                },
                new string[]
                {
                    "VK_Q",
                    "VK_W",
                    "VK_E",
                    "VK_R",
                    "VK_T",
                    "VK_Y",
                    "VK_U",
                    "VK_I",
                    "VK_O",
                    "VK_P"
                },
                new string[]
                {
                    "VK_A",
                    "VK_S",
                    "VK_D",
                    "VK_F",
                    "VK_G",
                    "VK_H",
                    "VK_J",
                    "VK_K",
                    "VK_L"
                },
                new string[]
                {
                    "{CAPITAL}",
                    "VK_Z",
                    "VK_X",
                    "VK_C",
                    "VK_V",
                    "VK_B",
                    "VK_N",
                    "VK_M",
                    ",",
                    ".",
                    "-",
                    "{BACK}",
                },
                new string[]
                {
                    "{CONTROL}",
                    "{SHIFT}",
                    "{LWIN}",
                    "{MENU}",
                    "{SPACE}",
                    "{RMENU}",
                    "{RETURN}"
                }
            };

            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("English", mainKeys) };
        }

        public override string GetActiveLayout()
        {
            // ENG is the fixed code this layout reports through GetActiveLayout. The tab caption
            // comes from the grid name English.
            return "ENG";
        }
    }
}
