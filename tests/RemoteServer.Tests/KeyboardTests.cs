/*
 * Drives the keyboard remotes of the shared server through an authenticated client. It checks both
 * what the client is shown and what the desktop records. Layout steps read the tab row, which is
 * the first child of the default layout. Action steps press keys, after which Desktop.Lines
 * returns the recorded key and char events and client.Receive returns the control states pushed
 * for them. The constructor turns the password off and calls Desktop.Set, so each test starts from
 * a fresh desktop.
 */
using System.Linq;
using RemoteServer.Extensibility;
using Xunit;

namespace RemoteServer.Tests
{
    public class KeyboardTests : IClassFixture<ServerFixture>
    {
        private ServerFixture server;

        public KeyboardTests(ServerFixture server)
        {
            this.server = server;
            // Settings are static and shared by every test class, so the password is turned off
            // again here after tests that turn it on.
            MainSettings.EnablePassword = false;
            Desktop.Set();
        }

        [Fact]
        public void KeyboardsShowTheirGridsTypeKeysAndSendHeldModifiersWithTheNextKeys()
        {
            using (var client = this.server.Connect())
            {
                foreach (var name in new[] { "Keyboard (Swedish)", "Keyboard (German)", "Keyboard (Russian)", "Navigation", "Numpad" })
                {
                    // Every keyboard and pad ends its tab row with the Function tab.
                    Assert.Equal("Function", client.Step("layout:Zenvodor." + name).Layout.Default.Children[0].Children.Last().Text);
                }
                var tabs = client.Step("layout:Zenvodor.Keyboard").Layout.Default.Children[0].Children;
                Assert.Equal(new[] { "English", "Function" }, tabs.Select(t => t.Text));
                // The Function keyboard's own row holds only one tab.
                Assert.Single(client.Step("layout:Zenvodor.Keyboard (Function)").Layout.Default.Children[0].Children);

                client.Step("open:Zenvodor.Keyboard");
                // {SHIFT}, {CONTROL} and {F1} are held rather than typed: a held key is sent only
                // around the next typed key, and {SHIFT} is let go after VK_B.
                foreach (var key in new[] { "VK_A", "{SHIFT}", "VK_B", "{SHIFT}", "{CONTROL}", "{F1}" })
                {
                    client.Step("action::" + key);
                }
                // Only six lines are recorded: VK_B is wrapped in the held VK_SHIFT, while the
                // later {SHIFT}, {CONTROL} and {F1} presses send nothing yet.
                Assert.Equal(new[] { "key VK_A down", "key VK_A up", "key VK_SHIFT down", "key VK_B down", "key VK_B up", "key VK_SHIFT up" }, Desktop.Lines(6));
                var states = Enumerable.Range(0, 7).Select(i => client.Receive().Layout.Controls.Single()).ToArray();
                Assert.Equal(new[] { "VK_A", "{SHIFT}", "VK_B", "{SHIFT}", "VK_B", "{CONTROL}", "{F1}" }, states.Select(c => c.ID));
                // Checked tracks whether a key is held: VK_B shows true while it is sent with
                // SHIFT held, and false afterwards, once SHIFT is shown released.
                Assert.Equal(new bool?[] { false, true, true, false, false, true, true }, states.Select(c => c.Checked));

                Desktop.Set();
                client.Step("action::{CONTROL}");
                // Pressing the held {CONTROL} again sends it around {F1}: control down, F1 down
                // and up, then control up.
                Assert.Equal(new[] { "key VK_CONTROL down", "key VK_F1 down", "key VK_F1 up", "key VK_CONTROL up" }, Desktop.Lines(4));
            }
        }

        [Fact]
        public void LettersOfOtherLanguagesAreTypedAsCharacters()
        {
            using (var client = this.server.Connect())
            {
                client.Step("action:Zenvodor.Keyboard (German):Ü");
                client.Step("action:Zenvodor.Keyboard (Russian):Й");
                client.Step("action:Zenvodor.Keyboard (Function):{AT}");
                Assert.Equal(new[] { "char Ü down", "char Ü up", "char Й down", "char Й up", "char @ down", "char @ up" }, Desktop.Lines(6));
            }
        }

        [Fact]
        public void CapsLockIsShownWhileItIsOn()
        {
            using (var client = this.server.Connect())
            {
                client.Step("open:Zenvodor.Keyboard (Swedish)");
                client.Step("action::{CAPITAL}");
                client.Receive();
                Assert.Equal("{CAPITAL}", client.Step("state").Layout.Controls.Single().ID);

                client.Step("action::{CAPITAL}");
                client.Receive();
                Assert.Empty(client.Step("state").Layout.Controls);
                Assert.Equal(new[] { "key VK_CAPITAL down", "key VK_CAPITAL up", "key VK_CAPITAL down", "key VK_CAPITAL up" }, Desktop.Lines(4));
            }
        }
    }
}
