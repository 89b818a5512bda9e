using RemoteServer.Extensibility.Actions;

namespace Keyboard
{
    public abstract partial class KeyboardBase
    {
        /// <summary>
        /// Types one key code as the layouts write it: a key name ("VK_A", "{F1}", "{NUMPAD7}") is
        /// pressed as that key; "{AT}" and any other text ("Ü", ",", "Й") are typed as characters.
        /// </summary>
        protected void SendKey(string keyCode)
        {
            VKC? key = KeyboardUtility.GetKey(keyCode);
            if (key != null)
            {
                KeyboardActions.KeyStroke(key.Value);
            }
            else
            {
                KeyboardActions.Type(keyCode == "{AT}" ? "@" : keyCode);
            }
        }
    }
}
