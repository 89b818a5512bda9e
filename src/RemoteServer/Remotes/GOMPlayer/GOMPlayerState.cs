/*
 * Declares the three playback states a GOM Player remote can report and a callback type taking
 * GOMPlayerInfo.
 */
using Microsoft.Win32;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Exceptions;

namespace RemoteServer.Remotes.GOMPlayer
{
	public enum GOMPlayerState { Playing, Paused, Stopped }
	public delegate void GOMPlayerInfoChangedDelegate(GOMPlayerInfo info);
}
