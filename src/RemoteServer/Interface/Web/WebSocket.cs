/*
 * Serves one HTTP request per TCP connection on top of SocketEx. Each received chunk is decoded
 * into a growing text buffer, and the whole buffer is parsed again from its start on every read. A
 * request split over several reads therefore completes once its request line has arrived and, when
 * content-length is given, its full body. The parsed WebRequest goes to the Received handler,
 * whose WebResponse is written back with fixed no-cache and close headers, and then the socket is
 * stopped. Disconnects reported by the socket are passed on as Disconnected.
 */
using NLog;
using System;
using System.Net.Sockets;
using System.Text;
using RemoteServer.Sockets.Raw;
using RemoteServer.Interface;

namespace RemoteServer.Interface.Web
{
    internal class WebSocket
    {
        public event Func<WebSocket, WebRequest, WebResponse> Received;
        public event Action<WebSocket> Disconnected;
        private SocketEx client;
        private String buffer;
        private Decoder decoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// Subscribes to the socket's events before Start is called, so no chunk arrives without a
        /// handler.
        /// </summary>
        public WebSocket(SocketEx client)
        {
            this.client = client;
            this.client.Received += OnReceived;
            this.client.Disconnected += OnDisconnected;
            this.buffer = "";
        }

        public SocketEx Client
        {
            get
            {
                return client;
            }
        }

        /// <summary>
        /// Invokes Disconnected directly, so a subscriber must be attached before the socket can
        /// close.
        /// </summary>
        private void OnDisconnected(SocketEx client, IDisconnectReason reason)
        {
            this.Disconnected(this);
        }

        public void Start()
        {
            client.Start();
        }

        public void Stop(IDisconnectReason reason)
        {
            client.Stop(reason);
        }

        /// <summary>
        /// The parser's stages: the first line, then headers until a blank line, then every
        /// remaining line as body.
        /// </summary>
        private enum RequestParseState
        {
            Request,
            Headers,
            Body,
        }

        private void OnReceived(SocketEx client, Byte[] data)
        {
            // One decoder for the connection keeps a character split between two reads whole.
            char[] chars = new char[this.decoder.GetCharCount(data, 0, data.Length)];
            this.decoder.GetChars(data, 0, data.Length, chars, 0);
            buffer += new string(chars);
            // The split keeps empty entries because the blank line is what ends the headers; a
            // request line plus one header, followed by two CRLF pairs, yields the request line,
            // the header and two empty strings.
            string[] headerLines = buffer.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
            // A new request object is built on every call, so an earlier incomplete parse leaves
            // nothing behind except the raw text.
            WebRequest req = new WebRequest();
            WebSocket.RequestParseState state = WebSocket.RequestParseState.Request;
            foreach (string line in headerLines)
            {
                switch (state)
                {
                    case WebSocket.RequestParseState.Request:
                        // Request
                        string[] requestSplit = line.Split(new char[] { ' ' });
                        if (requestSplit.Length < 3)
                        {
                            // Not a whole request line yet: wait for more data.
                            return;
                        }
                        req.Method = requestSplit[0].Trim();
                        req.URL = requestSplit[1].Trim();
                        // Example: /status?id=7&x gives Path /status and Query {id: 7}; x has no
                        // '=' and is dropped.
                        int i = req.URL.IndexOf('?');
                        if (i > -1)
                        {
                            req.Path = req.URL.Substring(0, i);
                            string query = req.URL.Substring(i + 1);
                            string[] queries = query.Split(new char[] { '&' });
                            foreach (string q in queries)
                            {
                                i = q.IndexOf('=');
                                if (i > -1)
                                {
                                    string qn = q.Substring(0, i);
                                    string qv = q.Substring(i + 1);

                                    // A repeated name keeps its last value, so a=1&a=2 leaves a =
                                    // 2. Names and values stay as written, with no
                                    // percent-decoding.
                                    if (req.Query.ContainsKey(qn))
                                    {
                                        req.Query[qn] = qv;
                                    }
                                    else
                                    {
                                        req.Query.Add(qn, qv);
                                    }
                                }
                            }
                        }
                        else
                        {
                            req.Path = req.URL;
                        }
                        req.Version = requestSplit[2].Trim();
                        state = WebSocket.RequestParseState.Headers;
                        break;
                    case WebSocket.RequestParseState.Headers:
                        // Headers
                        if (line == "")
                        {
                            state = WebSocket.RequestParseState.Body;
                        }
                        else
                        {
                            // Split on first ':'; a line without one is no header and is skipped.
                            int index = line.IndexOf(':');
                            if (index > -1)
                            {
                                // Keys are lowercased so lookups such as content-length match any
                                // case. A repeated header keeps its last value.
                                string key = line.Substring(0, index).Trim().ToLower();
                                string value = line.Substring(index + 1).Trim();
                                req.Headers[key] = value;
                            }
                        }
                        break;
                    case WebSocket.RequestParseState.Body:
                        // Body
                        if (String.IsNullOrEmpty(req.Body))
                        {
                            req.Body += line;
                        }
                        else
                        {
                            req.Body += "\r\n" + line;
                        }
                        break;
                }
            }

            // Example: content-length 6 with the body héllo passes, because é is two UTF-8 bytes,
            // while the body hello (5 bytes) waits. Without this header the request is handled as
            // soon as the parse loop ends.
            if (req.Headers.ContainsKey("content-length"))
            {
                // A non-numeric value makes int.Parse throw. The exception reaches
                // SocketEx.HandleRead, which stops the connection.
                int expectedLength = int.Parse(req.Headers["content-length"]);
                // The length counts bytes, not characters.
                if (Encoding.UTF8.GetByteCount(req.Body) != expectedLength)
                {
                    // We don't have the whole body yet, so just skip
                    // and return so we can wait for more data.
                    return;
                }
            }

            // We reset the buffer
            buffer = "";

            // Received is invoked directly, so a handler must be attached; with several handlers,
            // only the last one's response is used.
            WebResponse res = this.Received(this, req);
            // Dictionary.Add throws on an existing key, so the handler must not set any of these
            // five headers itself.
            res.Headers.Add("content-length", res.Body != null ? res.Body.Length.ToString() : "0");
            res.Headers.Add("connection", "close");
            res.Headers.Add("pragma", "no-cache");
            res.Headers.Add("cache-control", "no-cache");
            res.Headers.Add("expires", "-1");
            var sb = new StringBuilder();
            // Output order: the status line, one lowercased header per line, an empty line, then
            // the body bytes.
            sb.AppendLine(res.Version + " " + res.Code + " " + res.CodeName);
            foreach (var kvp in res.Headers)
            {
                sb.AppendLine(kvp.Key.ToLower() + ": " + kvp.Value);
            }
            sb.AppendLine();
            // Written before Stop closes the socket (an asynchronous send would be cut off).
            var header = Encoding.UTF8.GetBytes(sb.ToString());
            this.client.Stream.Write(header, 0, header.Length);
            this.client.Stream.Write(res.Body, 0, res.Body.Length);

            // Stopping here ends the connection after one exchange, which matches the connection:
            // close header. This runs inside SocketEx's read callback, and the cleared active flag
            // keeps it from starting another read.
            this.client.Stop(IDisconnectReason.Stopped);
        }
    }
}
