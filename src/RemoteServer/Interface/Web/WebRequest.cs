/*
 * Holds one HTTP request as WebSocket's parser fills it: the method, the full URL, the version,
 * the query pairs, header names in lowercase and the body text. The constructor creates empty
 * Headers and Query dictionaries, so the parser can add to them at once.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Interface.Web
{
    internal class WebRequest
    {
        public string Method
        {
            get;
            set;
        }

        public string URL
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public Dictionary<string, string> Headers
        {
            get;
            set;
        }

        public Dictionary<string, string> Query
        {
            get;
            set;
        }

        /// <summary>
        /// Path is the URL up to the first '?', or the whole URL when there is none.
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        public string Body
        {
            get;
            set;
        }

        public WebRequest()
        {
            Headers = new Dictionary<string, string>();
            Query = new Dictionary<string, string>();
        }
    }
}
