/*
 * Defines the German tab, a QWERTZ grid built through KeyboardUtility.GetKeyboardGridLayout.
 * Compared with the English rows, Z and Y trade places, and Ü, Ö and Ä are added at the row ends.
 * The grid is not named Function, so KeyboardBase appends the function tab after it.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Keyboard (German)", "German Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "German")]
    public class GermanKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            // The umlaut keys are bare characters, so GetKey gives null for them unless VKC has a
            // member of that exact name. OnAction then sends them straight through SendKey instead
            // of holding them for a modifier chord.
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
                    "VK_Z",
                    "VK_U",
                    "VK_I",
                    "VK_O",
                    "VK_P",
                    "Ü"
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
                    "VK_L",
                    "Ö",
                    "Ä",
                },
                new string[]
                {
                    "{CAPITAL}",
                    "VK_Y",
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

            // The grid id German becomes both the tab's ID and its caption.
            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("German", mainKeys) };
        }

        public override string GetActiveLayout()
        {
            // GER is the fixed code this layout reports through GetActiveLayout.
            return "GER";
        }
    }
}
