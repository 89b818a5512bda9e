/*
 * Defines the Swedish tab, a QWERTY grid built through KeyboardUtility.GetKeyboardGridLayout. It
 * matches the English rows except that Å ends the top letter row and Ö and Ä end the home row.
 * KeyboardBase appends the function tab after it.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Keyboard (Swedish)", "Swedish Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "Swedish")]
    public class SwedishKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            // Å, Ö and Ä are bare characters, so their buttons show them as they are. With no VK_
            // name, GetKey gives null unless VKC has a member of that exact name. OnAction then
            // sends them at once, even while a modifier is held.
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
                    "VK_P",
                    "Å"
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
                    "Ä"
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

            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("Swedish", mainKeys) };
        }

        public override string GetActiveLayout()
        {
            // SWE is the fixed code reported through GetActiveLayout, while the tab caption comes
            // from the grid id Swedish.
            return "SWE";
        }
    }
}
