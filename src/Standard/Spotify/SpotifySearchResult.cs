/*
 * One search or lookup entry: a display name, the Href to play or look up, and an optional
 * Context.
 */
namespace Standard.Spotify
{
    public class SpotifySearchResult
    {
        public string Name
        {
            get;
            set;
        }

        public string Href
        {
            get;
            set;
        }

        public string Context
        {
            get;
            set;
        }
    }
}
