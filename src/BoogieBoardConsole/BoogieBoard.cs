/*
 * Declares the board's four light states and the callback signatures for a move to a point, a
 * light change and a general change, each passing the board itself.
 */
using BoogieBoardRip.BL;

namespace BoogieBoardConsole
{
    public enum BoogieBoardLight
    {
        Off,
        Yellow,
        Red,
        Green
    }

    public delegate void BoogieBoardMoveDelegate(BoogieBoard b, BoogieBoardRip.BL.BoardPoint p);
    public delegate void BoogieBoardLightDelegate(BoogieBoard b, BoogieBoardLight l);
    public delegate void BoogieBoardChangeDelegate(BoogieBoard b);
}
