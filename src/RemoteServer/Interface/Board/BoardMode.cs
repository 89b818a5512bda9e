/*
 * Internal board modes with fixed numeric values: Digi 0, Mouse 1, Sketch 2.
 */
using System.Net.Sockets;
using RemoteServer.Extensibility;

namespace RemoteServer.Interface.Board
{
    internal enum BoardMode
    {
        Digi=0,
        Mouse=1,
        Sketch=2
    }
}
