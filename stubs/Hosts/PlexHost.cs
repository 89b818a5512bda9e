// Stand-in for a Plex server's remote control (`Hosts.exe plex PORT`): /clients lists two
// players; /system/players/{player}/{controller}/{command} records the command for that player
// and names it, with the player's count of commands, in its log line.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Hosts
{
    public class PlexHost : HttpHost
    {
        private Dictionary<string, string> players = new Dictionary<string, string>
        {
            { "living-room", "Living Room" },
            { "bedroom", "Bedroom" },
        };

        private Dictionary<string, List<string>> commands = new Dictionary<string, List<string>>();

        protected override void Handle(HttpListenerContext context, string body)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length == 1 && path[0] == "clients")
            {
                this.Log("clients");
                this.Reply(context, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><MediaContainer size=\"" + this.players.Count + "\">" +
                    string.Concat(this.players.Select(p => "<Server name=\"" + p.Value + "\" host=\"" + p.Key + "\" protocol=\"plex\"/>")) + "</MediaContainer>");
                return;
            }
            if (path.Length != 5 || path[0] != "system" || path[1] != "players" || !this.players.ContainsKey(path[2]))
            {
                this.Log("404 " + context.Request.Url.AbsolutePath);
                this.Reply(context, "", "text/plain", 404);
                return;
            }
            List<string> list;
            if (!this.commands.TryGetValue(path[2], out list))
            {
                this.commands[path[2]] = list = new List<string>();
            }
            // Any controller and command are recorded and answered OK, and nothing reaches a
            // player; a Plex server passes the command on to the player.
            list.Add(path[3] + "/" + path[4]);
            this.Log("player " + path[2] + " " + path[3] + "/" + path[4] + " (" + list.Count + ")");
            this.Reply(context, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Response code=\"200\" status=\"OK\"/>");
        }
    }
}
