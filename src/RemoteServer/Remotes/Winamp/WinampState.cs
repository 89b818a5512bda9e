/*
 * Declares the three playback states a Winamp remote can report and a callback type taking
 * WinampInfo.
 */
using Microsoft.Win32;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Exceptions;

namespace RemoteServer.Remotes.Winamp
{
	public enum WinampState { Playing, Paused, Stopped }
	public delegate void WinampInfoChangedDelegate(WinampInfo info);
}
