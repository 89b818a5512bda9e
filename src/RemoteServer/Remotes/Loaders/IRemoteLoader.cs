/*
 * Contract for a loader whose single method produces an IRemote.
 */
using System.Net.Sockets;
using RemoteServer.Objects;

namespace RemoteServer.Remotes.Loaders
{
    public interface IRemoteLoader
    {
        RemoteServer.Extensibility.IRemote Create();
    }
}
