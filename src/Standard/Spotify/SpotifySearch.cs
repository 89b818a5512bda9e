/*
 * Holds one search's results as three lists that the remote shows and that artist and album
 * lookups replace in place.
 */
using System.Collections.Generic;

namespace Standard.Spotify
{
    public class SpotifySearch
    {
        public List<SpotifySearchResult> Tracks
        {
            get;
            set;
        }

        public List<SpotifySearchResult> Albums
        {
            get;
            set;
        }

        public List<SpotifySearchResult> Artists
        {
            get;
            set;
        }
    }
}
