/*
 * Describes an HTTP reply that WebSocket turns into bytes: the status line parts, the headers and
 * the raw body. Every constructor ends in the byte-array one, which defaults to HTTP/1.1 200 OK
 * with no headers. String bodies are encoded first, in UTF-8 unless another encoding is given, so
 * Body.Length is a byte count.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RemoteServer.Interface.Web
{
    internal class WebResponse
    {
        public string Version
        {
            get;
            set;
        }

        public string Code
        {
            get;
            set;
        }
         
        public string CodeName
        {
            get;
            set;
        }

        public Dictionary<string, string> Headers
        {
            get;
            set;
        }

        public byte[] Body
        {
            get;
            set;
        }

        /// <summary>
        /// Uses an empty array rather than null, so the content-length written later is 0.
        /// </summary>
        public WebResponse() : this(new byte[0])
        {
        }

        public WebResponse(string body) : 
            this(body, Encoding.UTF8)
        {
        }

        public WebResponse(String body, Encoding encoding) :
            this(encoding.GetBytes(body))
        {
        }

        public WebResponse(byte[] body)
        {
            Version = "HTTP/1.1";
            Code = "200";
            CodeName = "OK";
            Headers = new Dictionary<string, string>();
            Body = body;
        }
    }
}
