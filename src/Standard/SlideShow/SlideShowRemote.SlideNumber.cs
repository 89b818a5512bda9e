using RemoteServer.Extensibility.Actions;

namespace Standard.SlideShow
{
    public partial class SlideShowRemote
    {
        /// <summary>
        /// Goes to the slide whose number was entered: the slide show jumps there when its number is
        /// typed followed by Enter. PowerPoint Basic's "go to" comes here too.
        /// </summary>
        internal static void OnGetSlideNumber(string text)
        {
            foreach (var digit in text)
            {
                KeyboardActions.KeyStroke(KeyboardActions.GetKeys(digit.ToString()));
            }
            KeyboardActions.KeyStroke(VKC.VK_RETURN);
        }
    }
}
