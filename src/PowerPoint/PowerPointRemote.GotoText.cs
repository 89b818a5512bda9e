namespace PowerPoint
{
    public partial class PowerPointRemote
    {
        /// <summary>
        /// Goes to the slide whose number was entered, as the Slide Show remote does: the number
        /// typed in the show, then Enter.
        /// </summary>
        private void GotoText(string text)
        {
            Standard.SlideShow.SlideShowRemote.OnGetSlideNumber(text);
        }
    }
}
