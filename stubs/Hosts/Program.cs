// Stand-in for the programs the remotes reach over HTTP: one console program, one subcommand per host
// (`Hosts.exe vlc 8080`), each a small HttpListener server on 127.0.0.1 with its own state in memory
// that the requests really change. Every request is written as one line to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Hosts
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = args.Length == 2 ? Create(args[0]) : null;
            if (host == null)
            {
                Console.Error.WriteLine("usage: Hosts.exe HOST PORT   (HOST: " + string.Join(", ", Names) + ")");
                return 2;
            }
            host.Echo = true;
            host.Start(int.Parse(args[1]));
            Console.WriteLine("listening on http://127.0.0.1:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public static readonly string[] Names = { "vlc", "plex", "tellstick", "spotify", "xbmc" };

        public static HttpHost Create(string name)
        {
            switch (name)
            {
                case "vlc":
                    return new VlcHost();
                case "plex":
                    return new PlexHost();
                case "tellstick":
                    return new TellstickHost();
                case "spotify":
                    return new SpotifyHost();
                case "xbmc":
                    return new XbmcHost();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// One host: answers each request on its own listener thread; its log lines are kept for the tests.
    /// </summary>
    public abstract class HttpHost : IDisposable
    {
        private HttpListener listener = new HttpListener();

        public bool Echo { get; set; }
        public List<string> Lines { get; } = new List<string>();

        public void Start(int port)
        {
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Start();
            new Thread(this.Loop) { IsBackground = true }.Start();
        }

        private void Loop()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    lock (this)
                    {
                        this.Handle(context, body);
                    }
                }
                catch (Exception e)
                {
                    this.Log("error " + e.Message);
                    this.Reply(context, e.Message, "text/plain", 500);
                }
            }
        }

        /// <summary>
        /// Answers one request (its body already read) with Reply.
        /// </summary>
        protected abstract void Handle(HttpListenerContext context, string body);

        protected void Reply(HttpListenerContext context, string body, string contentType = "text/xml", int status = 200)
        {
            this.Reply(context, Encoding.UTF8.GetBytes(body ?? ""), contentType + "; charset=utf-8", status);
        }

        protected void Reply(HttpListenerContext context, byte[] body, string contentType, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Log(string line)
        {
            lock (this.Lines)
            {
                this.Lines.Add(line);
            }
            if (this.Echo)
            {
                Console.WriteLine(line);
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
