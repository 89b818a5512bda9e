/*
 * Why a socket connection ended: stopped, an exception, or not allowed.
 */
using System;

namespace RemoteServer.Sockets
{
	public enum SocketDisconnectReason
	{
		Stopped,
		Exception,
		NotAllowed
	}
}
