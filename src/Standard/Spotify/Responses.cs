namespace Standard.Spotify
{
    /// <summary>
    /// The JSON answers of Spotify's local helper, read by SpotifyLocalApi; the field names are
    /// those of the JSON.
    /// </summary>
    public static class Responses
    {
        public class Error
        {
            public string type;
            public string message;
        }

        public class CFID
        {
            public Error error;
            public string token;
        }

        public class Resource
        {
            public string name;
            public string uri;
        }

        public class Track
        {
            public Resource track_resource;
            public Resource artist_resource;
            public Resource album_resource;
            public double length;
        }

        public class Status
        {
            public Error error;
            public bool playing;
            public bool shuffle;
            public bool repeat;
            public double playing_position;
            public double volume;
            public Track track;
        }
    }
}
