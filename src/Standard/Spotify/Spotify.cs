/*
 * Declares the callback type for Spotify info changes and the fixed long values that stand for
 * each playback and volume command.
 */
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Exceptions;
using RemoteServer.Extensibility.Monitoring;
using RemoteServer.Servers.Media;

namespace Standard.Spotify
{
	public delegate void SpotifyInfoChangedDelegate(SpotifyInfo info);
	
	internal enum SpotifyCommand : long {
		PlayPause		= 917504,
		Mute			= 524288,
		VolumeDown		= 589824,
		VolumeUp		= 655360,
		Stop			= 851968,
		PreviousTrack	= 786432,
		NextTrack		= 720896
	}
}
