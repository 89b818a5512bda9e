/*
 * Lists why a connection can end, and whether client authentication is required or partial.
 */
using System;
using System.Net.Sockets;

namespace RemoteServer.Interface
{
    public enum IDisconnectReason
    {
        Stopped,
        Exception,
        NotAllowed
    }

    public enum IClientAuth
    {
        Required,
        Partial
    }
}
