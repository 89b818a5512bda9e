/*
 * Controls VLC over its HTTP interface. VlcController builds every request from the host, port and
 * password read from VlcRemote at construction. It sends commands as query strings to status.xml
 * and parses each reply into a VlcStatus kept as Status. Update polls without a command and
 * reports whether the reply text changed. VolumeMute relies on the last Status to choose between
 * muting and restoring.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using RemoteServer.Remotes.VLC;

namespace Standard.VLC
{
    /// <summary>
    /// What VLC's status.xml tells of the player.
    /// </summary>
    public class VlcStatus
    {
        public VlcState State;
        public string Filename;
        public int Time;
        public int Length;
        public int Volume;

        internal static VlcStatus Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the XML never fetches external entities or DTDs.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            VlcStatus status = new VlcStatus();
            string state = Text(doc, "/root/state");
            // Any other state, or a missing one, reads as Stopped.
            status.State = state == "playing" ? VlcState.Playing : state == "paused" ? VlcState.Paused : VlcState.Stopped;
            status.Filename = Text(doc, "/root/information/category[@name='meta']/info[@name='filename']");
            // A missing or non-numeric value leaves its field at 0.
            int.TryParse(Text(doc, "/root/time"), out status.Time);
            int.TryParse(Text(doc, "/root/length"), out status.Length);
            int.TryParse(Text(doc, "/root/volume"), out status.Volume);
            return status;
        }

        private static string Text(XmlDocument doc, string path)
        {
            XmlNode node = doc.SelectSingleNode(path);
            return node == null ? null : node.InnerText;
        }
    }

    /// <summary>
    /// Drives VLC through its web interface (requests/status.xml and requests/playlist_jstree.xml)
    /// at the VlcRemote settings, with HTTP Basic authentication (no user name, the password).
    /// </summary>
    public class VlcController
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private string baseUrl;
        private string password;
        private string lastXml;
        /// <summary>
        /// The volume VolumeMute restores when no earlier volume has been seen.
        /// </summary>
        private int unmuted = 256;

        public VlcStatus Status { get; private set; }

        public VlcController()
        {
            // Settings are read only here, so a change to them applies only to controllers created
            // afterwards.
            this.baseUrl = "http://" + VlcRemote.BaseUrl + ":" + VlcRemote.BasePort + "/requests/";
            this.password = VlcRemote.Password;
        }

        private WebClient Client()
        {
            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(":" + this.password));
            return client;
        }

        /// <summary>
        /// Sends a command (none: only asks) with an optional argument to status.xml; the status
        /// XML that VLC answers (kept as Status), or null when it does not answer.
        /// </summary>
        public string Send(string command, string arg, string val)
        {
            string url = this.baseUrl + "status.xml";
            if (command != null)
            {
                url += "?command=" + command;
                if (arg != null)
                {
                    // Only the value is escaped. VolumeUp sends
                    // status.xml?command=volume&val=%2B20, so the plus sign is not read as a
                    // space.
                    url += "&" + arg + "=" + Uri.EscapeDataString(val);
                }
            }
            try
            {
                using (WebClient client = this.Client())
                {
                    string xml = client.DownloadString(url);
                    // Status changes only when a reply parses. A failed request or unparsable XML
                    // is caught below, returns null and leaves the previous Status in place.
                    this.Status = VlcStatus.Parse(xml);
                    return xml;
                }
            }
            catch (Exception ex)
            {
                logger.Debug("VLC did not answer " + url + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the status; true when it differs from the last one read.
        /// </summary>
        public bool Update()
        {
            string xml = this.Send(null, null, null);
            // The whole XML is compared, including the time, so most polls report a change while
            // something plays. Before VLC first answers, null equals the initial null and no
            // change is reported.
            bool changed = xml != this.lastXml;
            this.lastXml = xml;
            if (xml == null)
            {
                // Update is what clears Status when VLC stops answering, since Send leaves it
                // alone.
                this.Status = null;
            }
            return changed;
        }

        public void ToggleFullscreen()
        {
            this.Send("fullscreen", null, null);
        }

        public void PlaylistPlayPause()
        {
            this.Send("pl_pause", null, null);
        }

        public void PlaylistStop()
        {
            this.Send("pl_stop", null, null);
        }

        public void PlaylistNext()
        {
            this.Send("pl_next", null, null);
        }

        public void PlaylistPrevious()
        {
            this.Send("pl_previous", null, null);
        }

        public void VolumeUp()
        {
            this.Send("volume", "val", "+20");
        }

        public void VolumeDown()
        {
            this.Send("volume", "val", "-20");
        }

        /// <summary>
        /// Mutes, or gives back the volume it had before it was muted.
        /// </summary>
        public void VolumeMute()
        {
            if (this.Status == null)
            {
                // When there is no status yet, one is fetched first so the mute knows the current
                // volume.
                this.Send(null, null, null);
            }
            // Example: at volume 200 this stores 200 and sends 0, and the next call sees 0 and
            // sends 200 back. If VLC cannot be reached, Status stays null and the restore branch
            // runs.
            if (this.Status != null && this.Status.Volume > 0)
            {
                this.unmuted = this.Status.Volume;
                this.Send("volume", "val", "0");
            }
            else
            {
                this.Send("volume", "val", this.unmuted.ToString());
            }
        }

        public void Seek(int percent)
        {
            // A value such as "50%" seeks to that share of the length.
            this.Send("seek", "val", percent + "%");
        }

        public void JumpForward(int now)
        {
            // Seeks to the absolute position 10 past now. JumpBack clamps at zero, so from 4 it
            // seeks to 0.
            this.Send("seek", "val", (now + 10).ToString());
        }

        public void JumpBack(int now)
        {
            this.Send("seek", "val", Math.Max(0, now - 10).ToString());
        }

        public void Play(string id)
        {
            this.Send("pl_play", "id", id);
        }

        public VlcPlaylist GetPlaylist()
        {
            // Unlike Send, request and parse errors here are not caught and reach the caller.
            using (WebClient client = this.Client())
            using (System.IO.Stream stream = client.OpenRead(this.baseUrl + "playlist_jstree.xml"))
            {
                return VlcPlaylist.Parse(stream);
            }
        }
    }
}
