/*
 * Scale options for a board: three sizes plus PDF.
 */
namespace BoogieBoardRip.BL
{
    public enum BoardScale
    {
        Small,
        Medium,
        Large,
        PDF
    }
}
