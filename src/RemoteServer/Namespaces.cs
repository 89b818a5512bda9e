// Namespaces that files import but that hold nothing in this program.
namespace RemoteServer.Objects.Hashing { }
namespace RemoteServer.Remotes.Clients.Bluetooth { }
namespace RemoteServer.Remotes.Keyboard { }
namespace RemoteServer.Remotes.Mouse { }
namespace RemoteServer.Remotes.Volume { }
namespace RemoteServer.Security { }
namespace RemoteServer.Updates { }
namespace RemoteServer.Extensibility.Automate { }
namespace RemoteServer.Extensibility.Client { }
namespace RemoteServer.Extensibility.Exceptions { }
namespace RemoteServer.Extensibility.Extensions { }
namespace RemoteServer.Extensibility.Monitoring { }
namespace RemoteServer.Servers.Media { }
