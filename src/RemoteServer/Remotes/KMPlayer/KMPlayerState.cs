/*
 * Declares the three playback states a KMPlayer remote can report and a callback type taking
 * KMPlayerInfo.
 */
using Microsoft.Win32;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;
using RemoteServer.Extensibility.Exceptions;

namespace RemoteServer.Remotes.KMPlayer
{
	public enum KMPlayerState { Playing, Paused, Stopped }
	public delegate void KMPlayerInfoChangedDelegate(KMPlayerInfo info);
}
