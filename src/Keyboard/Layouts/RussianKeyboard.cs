/*
 * Defines the Russian tab, built through KeyboardUtility.GetKeyboardGridLayout: a digit row, three
 * rows of Cyrillic letters, and the shared bottom row of modifiers, space and enter. KeyboardBase
 * appends the function tab after it.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Keyboard (Russian)", "Russian Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "Russian")]
    public class RussianKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            // Unlike the Latin layouts, the letters here are bare Cyrillic characters, not VK_
            // names, so each button's text is the letter itself. GetKey returns null for a letter
            // unless VKC has a member of that exact name. OnAction then sends the string through
            // SendKey at once instead of adding it to a held chord.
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
                    "Й",
                    "Ц",
                    "У",
                    "К",
                    "Е",
                    "Н",
                    "Г",
                    "Ш",
                    "Щ",
                    "З",
                    "Х",
                    "Ъ"
                },
                new string[]
                {
                    "Ф",
                    "Ы",
                    "В",
                    "А",
                    "П",
                    "Р",
                    "О",
                    "Л",
                    "Д",
                    "Ж",
                    "Э",
                    "Ё"
                },
                new string[]
                {
                    "{CAPITAL}",
                    "Я",
                    "Ч",
                    "С",
                    "М",
                    "И",
                    "Т",
                    "Ь",
                    "Б",
                    "Ю",
                    ",",
                    ".",
                    "/",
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

            // The grid id Russian names the tab.
            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("Russian", mainKeys) };
        }

        public override string GetActiveLayout()
        {
            // RUS is the fixed code this layout reports through GetActiveLayout.
            return "RUS";
        }
    }
}
