// Stand-in for TellStick Live, the online service of the TellStick devices: the OAuth 1.0a token
// endpoints, for any consumer, and the XML API calls of the Tellstick Live! remote (and of adding and
// renaming a device, and a fixed list of two scheduled jobs), over devices and sensors in memory that
// the calls change. The signatures are not checked (a consumer's secret is not
// known here), a request token needs no visit to the authorize page before it is exchanged, and an
// API call needs an access token that this host issued.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Hosts
{
    public class TellstickHost : HttpHost
    {
        private class Device
        {
            public int Id;
            public string Name;
            public int Methods;
            public int State = 2;
            public int Level;
        }

        private readonly List<Device> devices = new List<Device>
        {
            new Device { Id = 1, Name = "Lamp", Methods = 3 },
            new Device { Id = 2, Name = "Hall", Methods = 19 },
            new Device { Id = 3, Name = "Porch", Methods = 3 },
        };

        /// <summary>
        /// The tokens issued, by kind ("request", "access"), with their secrets.
        /// </summary>
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        protected override void Handle(HttpListenerContext context, string body)
        {
            var request = context.Request;
            var oauth = Regex.Matches(request.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            string consumer, token, kind = null;
            oauth.TryGetValue("oauth_consumer_key", out consumer);
            if (oauth.TryGetValue("oauth_token", out token))
            {
                this.tokens.TryGetValue(token, out kind);
            }
            var path = request.Url.AbsolutePath.ToLowerInvariant();
            if (path == "/oauth/authorize")
            {
                this.Log("authorize " + request.QueryString["oauth_token"]);
                this.Reply(context, "<html><body>Authorized. Press Confirm in the remote.</body></html>", "text/html");
                return;
            }
            if (string.IsNullOrEmpty(consumer) || !oauth.ContainsKey("oauth_signature")
                || (path == "/oauth/accesstoken" ? kind != "request" : path != "/oauth/requesttoken" && kind != "access"))
            {
                this.Log("refused " + path);
                this.Reply(context, "<error>Unauthorized</error>", "text/xml", 401);
                return;
            }
            if (path.StartsWith("/oauth/"))
            {
                var issued = Guid.NewGuid().ToString("N");
                this.tokens[issued] = path == "/oauth/requesttoken" ? "request" : "access";
                this.tokens.Remove(token ?? "");
                this.Log(this.tokens[issued] + " token " + issued + " for " + consumer);
                this.Reply(context, "oauth_token=" + issued + "&oauth_token_secret=" + Guid.NewGuid().ToString("N"), "application/x-www-form-urlencoded");
                return;
            }
            int id;
            int.TryParse(request.QueryString["id"], out id);
            var device = this.devices.FirstOrDefault(d => d.Id == id);
            switch (path)
            {
                case "/xml/devices/list":
                    this.Reply(context, new XElement("devices", this.devices.Select(d => new XElement("device",
                        new XAttribute("id", d.Id), new XAttribute("clientName", "Home"), new XAttribute("name", d.Name),
                        new XAttribute("state", d.State), new XAttribute("statevalue", d.Level), new XAttribute("methods", d.Methods),
                        new XAttribute("type", "device"), new XAttribute("client", 1), new XAttribute("online", 1), new XAttribute("editable", 1)))).ToString());
                    return;
                case "/xml/sensors/list":
                    this.Reply(context, new XElement("sensors", new XElement("sensor", new XAttribute("id", 10), new XAttribute("name", "Garden"),
                        new XAttribute("lastUpdate", 0), new XAttribute("ignored", 0), new XAttribute("client", 1), new XAttribute("clientName", "Home"),
                        new XAttribute("online", 1), new XAttribute("editable", 1))).ToString());
                    return;
                case "/xml/sensor/info":
                    // Any id gets the same name and fixed temperature and humidity, where the
                    // service answers with that sensor's own readings.
                    this.Reply(context, new XElement("sensor", new XAttribute("id", id), new XAttribute("name", "Garden"),
                        new XElement("data", new XAttribute("name", "temp"), new XAttribute("value", "21.5")),
                        new XElement("data", new XAttribute("name", "humidity"), new XAttribute("value", "40"))).ToString());
                    return;
                case "/xml/scheduler/joblist":
                    this.Reply(context, "<scheduler><job id=\"5\" deviceId=\"1\" method=\"1\" methodValue=\"\" type=\"time\" hour=\"7\" minute=\"0\"/>"
                        + "<job id=\"6\" deviceId=\"2\" method=\"16\" methodValue=\"128\" type=\"time\" hour=\"22\" minute=\"30\"/></scheduler>");
                    return;
                case "/xml/device/turnon":
                case "/xml/device/turnoff":
                case "/xml/device/dim":
                    var method = path == "/xml/device/turnon" ? 1 : path == "/xml/device/turnoff" ? 2 : 16;
                    if (device == null || (device.Methods & method) == 0)
                    {
                        this.Log(path.Substring(12) + " " + id + ": no such device or method");
                        this.Reply(context, "<device error=\"Device not found\"/>");
                        return;
                    }
                    device.State = method;
                    device.Level = method == 16 ? int.Parse(request.QueryString["level"]) : method == 1 ? 255 : 0;
                    this.Log(path.Substring(12) + " " + id + " " + device.Name + " " + (method == 16 ? device.Level.ToString() : method == 1 ? "on" : "off"));
                    this.Reply(context, "<device status=\"success\"/>");
                    return;
                case "/xml/device/add":
                    // Protocol and model are only logged, and a new device always gets on and off
                    // (3) as its methods; on the service they decide how the device is controlled.
                    device = new Device { Id = this.devices.Max(d => d.Id) + 1, Name = request.QueryString["name"], Methods = 3 };
                    this.devices.Add(device);
                    this.Log("add " + device.Id + " " + device.Name + " " + request.QueryString["protocol"] + " " + request.QueryString["model"]);
                    this.Reply(context, "<device id=\"" + device.Id + "\"/>");
                    return;
                case "/xml/device/setname":
                    device.Name = request.QueryString["name"];
                    this.Log("setname " + id + " " + device.Name);
                    this.Reply(context, "<device status=\"success\"/>");
                    return;
                default:
                    this.Log("unknown " + path);
                    this.Reply(context, "<error>Unknown method</error>", "text/xml", 404);
                    return;
            }
        }
    }
}
