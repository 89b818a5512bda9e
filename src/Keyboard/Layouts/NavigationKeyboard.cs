/*
 * Defines a compact three-by-three tab of arrows, escape, backspace, enter, tab and alt, built
 * through KeyboardUtility.GetKeyboardGridLayout. The arrow and backspace buttons show icons rather
 * than text.
 */
using RemoteServer.Extensibility;
using System.Collections.Generic;

namespace Keyboard.Layouts
{
    [Remote("Navigation", "Navigation Keyboard", "Zenvodor", "Keyboard.Icon.png", FriendlyName = "Navigation")]
    public class NavigationKeyboard : KeyboardBase
    {
        public override IEnumerable<KeyboardLayout> GetKeyboardLayouts()
        {
            string[][] mainKeys = new string[][]
            {
                new string[]
                {
                    "{ESCAPE}",
                    "{UP}",
                    "{BACK}",
                },
                new string[]
                {
                    "{LEFT}",
                    "{RETURN}",
                    "{RIGHT}"
                },
                new string[]
                {
                    "{TAB}",
                    "{DOWN}",
                    "{MENU}",
                },
            };

            // {MENU} is a modifier, so pressing it starts a chord in OnAction rather than sending
            // alt at once. The grid id NAV is also the tab's caption.
            return new KeyboardLayout[] { KeyboardUtility.GetKeyboardGridLayout("NAV", mainKeys) };
        }

        public override string GetActiveLayout()
        {
            return "NAV";
        }
    }
}
