/*
 * Callback signatures for server events, per-connection events and batches of log events.
 */
using System.Net.Sockets;

namespace RemoteServer
{
    public delegate void ServerDelegate();
    public delegate void ServerConnectionDelegate(Connection connection);

    public delegate void LogEventsDelegate(LogEvent[] e);
}
