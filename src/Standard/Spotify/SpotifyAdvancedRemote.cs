/*
 * Controls the Spotify desktop app from a remote through three tabs: player, playlists and search.
 * GetLayout declares the controls, and their action strings are lower-cased and dispatched in
 * OnAction to SpotifyController or SpotifyLocalApi calls. OnActivated resets the cached state and
 * calls Connect, which builds a SpotifyLocalApi against 127.0.0.1. OnPollStatus then reads the
 * helper's status into a SpotifyInfo and calls ChangeState only when it differs from lastInfo, and
 * GetState turns that cached snapshot into control updates. Playlist browsing steps through users,
 * playlists and tracks using tapped list indices and a Back label. Search stores the text box's
 * latest value and runs the query on "search"; artist and album picks then replace the album or
 * track list with lookup results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using RemoteServer.Extensibility;
using RemoteServer.Extensibility.Actions;

namespace Standard.Spotify
{
	/// <summary>
	/// Handles Spotify (desktop app) via its local API.
	/// </summary>
	[RemoteAttribute("Spotify Advanced", "Advanced Spotify media remote control.", "Zenvodor", "Standard.Spotify.Icon.png")]
	public class SpotifyAdvancedRemote : RemoteBase
	{
		/// <summary>
		/// The Path to the Spotify executable.
		/// </summary>
		[SettingAttribute("The Path to the Spotify executable.", false)]
		public static string ExePath = @"%appdata%\Spotify\spotify.exe";
		/// <summary>
		/// Fallback started by the "launch" action when starting ExePath throws; it has no
		/// SettingAttribute, so it is not offered as a setting.
		/// </summary>
		private static string OldPath = @"%programfiles(x86)%\Spotify\spotify.exe";
		/// <summary>
		/// The web addresses SpotifyLocalApi and SpotifyController reach: the local helper ({0} is
		/// the host it is reached on), its token, the cover art and the search and lookup service.
		/// </summary>
		[SettingAttribute("The address of Spotify's local helper ({0}: its host).")]
		public static string LocalApiAddress = "https://{0}:4370/";
		[SettingAttribute("The address that gives the local helper's token.")]
		public static string TokenAddress = "https://open.spotify.com/token";
		[SettingAttribute("The address that gives an album's cover art.")]
		public static string CoverAddress = "https://embed.spotify.com/oembed/";
		[SettingAttribute("The address of the search and lookup service.")]
		public static string LookupAddress = "http://ws.spotify.com/";

		/// <summary>
		/// Created once in the constructor and used for transport commands, volume, position,
		/// shuffle and repeat, user and playlist listing, search and lookup.
		/// </summary>
		private SpotifyController spotify;

		/// <summary>
		/// Null until Connect first builds it, and replaced by a new instance on every reconnect
		/// from OnActivated or OnPollStatus; it also supplies cover art addresses and starts tracks
		/// picked in the playlists and search tabs.
		/// </summary>
		private SpotifyLocalApi api;

		/// <summary>
		/// Latest status snapshot from OnPollStatus; null before the first good poll and after any
		/// failed one, and while null GetState sends no player controls and the shuffle and repeat
		/// actions do nothing.
		/// </summary>
		private SpotifyInfo lastInfo;
		/// <summary>
		/// Album URI whose cover was last sent; GetState compares against it so the cover is
		/// downloaded and resized only when the album changes.
		/// </summary>
		private string lastAlbum;

		/// <summary>
		/// Depth of the playlists tab: Users lists account names, Playlists lists the chosen user's
		/// playlists, Tracks lists the chosen playlist's tracks; PlaylistsItem moves one level
		/// deeper and PlaylistsBack one level up.
		/// </summary>
		private enum PlaylistState
		{
			Users,
			Playlists,
			Tracks
		};
		/// <summary>
		/// Starts at Users, the enum's default value.
		/// </summary>
		private PlaylistState playlistState;
		/// <summary>
		/// Set by PlaylistsItem (or by the single-user skip) when moving deeper; Back does not
		/// clear it, so the next level down is rebuilt from the new choice.
		/// </summary>
		private string currentUser;
		private Playlist currentPlaylist;
		/// <summary>
		/// Last track started from the playlists tab.
		/// </summary>
		private Track currentTrack;

		/// <summary>
		/// Null until the first search finishes; SearchArtist and SearchAlbum overwrite its Albums
		/// and Tracks lists in place.
		/// </summary>
		private SpotifySearch search;
		/// <summary>
		/// Created by PrepareSearch with SearchTimerElapsed as its callback.
		/// </summary>
		private Timer searchTimer;
		/// <summary>
		/// Latest text from the search box, stored on every "search change" event; when null or
		/// empty, a search does nothing.
		/// </summary>
		private string searchQuery;

		/// <summary>
		/// Only the controller and the search timer are made here; the local API connection is made
		/// later, on activation.
		/// </summary>
		public SpotifyAdvancedRemote()
		{
			this.spotify = new SpotifyController();

			this.PrepareSearch();
		}

		/// <summary>
		/// Gets the Remote Layout.
		/// </summary>
		public override rLayout GetLayout()
		{
			// The IDs here are the targets that GetState and the ChangeState calls update, and the
			// OnClick/OnChange strings are lower-cased and matched in OnAction, so renaming either
			// side breaks the link between them.
			return new rLayout
			{

				Default = new rControl
				{
	                ID = "tabs",
	                Type = rControlType.Tabs,
					OnChange = "refresh",
					Children = new rControl[]
						{
							new rControl
				            {
				               	Type = rControlType.Tab,
                                Text = "Player",
								Children = new rControl[]
								{
									new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
                                        Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // Shows "Connecting..." until Connect writes an
                                                // error or "[Not Playing]", and GetState later
                                                // writes "Artist - Track".
                                                ID = "info",
                                                Type = rControlType.Text,
                                                Text = "Connecting...",
                                                TextAlign = rTextAlign.Center
                                            }
                                        }
					                },
					                new rControl
					                {
										Type = rControlType.Row,
                                        Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // Empty in the layout; GetCover fills it with a
                                                // 320x320 JPEG whenever the playing album changes.
                                                ID = "coverart",
                                                Type = rControlType.Switch
                                            }
                                        }
					                },
					                new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
                                        Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // OnAction handles only the release event
                                                // "vol_stop", so the volume is applied once, when
                                                // the slider is let go, using its 0–100 Progress.
                                                ID = "vol",
                                                Type = rControlType.Slider,
                                                Text = "Volume",
                                                ProgressMax = 100,
                                                Progress = 0,
                                                OnProgress = "set volume",
                                                OnStop = "vol_stop"
                                            }
                                        }
					                },
					                new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
                                        Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // Progress is a percentage of the track length, the
                                                // same scale OnPollStatus computes; the new position
                                                // is applied on release through "pos_stop".
                                                ID = "pos",
                                                Type = rControlType.Slider,
                                                Text = "Position",
                                                ProgressMax = 100,
                                                Progress = 0,
                                                OnProgress = "set position",
                                                OnStop = "pos_stop"
                                            }
                                        }
					                },
									new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
                                        Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // Each toggle sends its new Checked state, and
                                                // OnAction flips shuffle or repeat only when that
                                                // differs from the last polled state, so a toggle
                                                // that echoes the current state does nothing.
                                                ID = "shf",
                                                Type = rControlType.Toggle,
                                                Icon = rIcon.Shuffle,
                                                OnChange = "Shuffle"
                                            },
                                            new rControl
                                            {
                                                ID = "p",
                                                Type = rControlType.Button,
                                                Icon = rIcon.Play,
                                                OnClick = "play/pause"
                                            },
                                            new rControl
                                            {
                                                ID = "rep",
                                                Type = rControlType.Toggle,
                                                Icon = rIcon.Repeat,
                                                OnChange = "Repeat"
                                            }
                                        }
					                },
                                    new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
                                        Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // These buttons have no ID because no state update
                                                // ever targets them.
                                                Type = rControlType.Button,
                                                Icon = rIcon.Previous,
                                                OnClick = "previous"
                                            },
                                            new rControl
                                            {
                                                Type = rControlType.Button,
                                                Icon = rIcon.Next,
                                                OnClick = "next"
                                            }
                                        }
					                }
								}
							},
							new rControl
				            {
				               	Type = rControlType.Tab,
                                Text = "Playlists",
								Children = new rControl[]
								{
									new rControl
					                {
										Type = rControlType.Row,
										Children = new rControl[]
                                        {
                                            new rControl
                                            {
                                                // Filled by the tabs' "refresh" action and by
                                                // PlaylistsItem and PlaylistsBack; a tap sends the
                                                // tapped entry's position as "item".
                                                ID = "playlists",
                                            	Type = rControlType.List,
                                                OnItem = "playlists item"
                                            }
                                        }
					                },
									new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
										Children = new rControl[]
                                        {
											new rControl
                                            {
                                                // Previous and next reuse the player tab's actions;
                                                // the Back label moves up one level through
                                                // PlaylistsBack.
                                                Type = rControlType.Button,
                                                Icon = rIcon.Previous,
                                                OnClick = "previous"
                                            },
                                            new rControl
                                            {
                                                Type = rControlType.Label,
                                                Text = "Back",
                                                OnClick = "playlists back"
                                            },
                                            new rControl
                                            {
                                                Type = rControlType.Button,
                                                Icon = rIcon.Next,
                                                OnClick = "next"
                                            }
                                        }
					                }
								}
							},
							new rControl
				            {
				               	Type = rControlType.Tab,
                                Text = "Search",
								Children = new rControl[]
								{
									new rControl
					                {
										Type = rControlType.Row,
										Weight = 0,
										Children = new rControl[]
										{
											new rControl
											{
												// Each edit sends "search change", which only stores
												// the text; finishing the entry or pressing Go sends
												// "search".
												Type = rControlType.Text,
												Hint = "Search...",
                                                Weight = 6,
												OnChange = "search change",
												OnDone = "search"
											},
											new rControl
											{
												Type = rControlType.Label,
												Text = "Go",
												OnClick = "search"
											}
										}
					                },
									new rControl
					                {
										Type = rControlType.Row,
										Children = new rControl[]
										{
											new rControl
											{
												// Tab order Artists (0), Albums (1), Tracks (2) is
												// what SearchArtist and SearchAlbum rely on when
												// they switch tabs by Index.
												ID = "search tabs",
												Type = rControlType.Tabs,
												OnChange = "refresh search",
												Children = new rControl[]
												{
													new rControl
													{
														Type = rControlType.Tab,
														Text = "Artists",
														Children = new rControl[]
														{
															new rControl
															{
																ID = "artists",
																Type = rControlType.List,
																OnItem = "artist"
															}
														}
													},
													new rControl
													{
														Type = rControlType.Tab,
														Text = "Albums",
														Children = new rControl[]
														{
															new rControl
															{
																ID = "albums",
																Type = rControlType.List,
																OnItem = "album"
															}
														}
													},
													new rControl
													{
														Type = rControlType.Tab,
														Text = "Tracks",
														Children = new rControl[]
														{
															new rControl
															{
																// A tapped track is played through the local API by
																// SearchTrack.
																ID = "tracks",
																Type = rControlType.List,
																OnItem = "track"

															}
														}
													}
												}
											}
										}
					                }
								}
							}
						}
				},
	            Color = "green",
	            Actions = new List<rAction>
	            {
	                new rAction { Name = "Play" },
	                new rAction { Name = "Pause" },
					new rAction { Name = "Play/Pause" },
					new rAction { Name = "Play Pause" },
	                new rAction { Name = "Volume Down" },
	                new rAction { Name = "Volume Up" },
	                new rAction { Name = "Volume Mute" },
	                new rAction { Name = "Next" },
	                new rAction { Name = "Previous" },
					new rAction { Name = "Stop" },
					new rAction { Name = "Set Volume" },
					new rAction { Name = "Set Position" }
	            },
				OnLaunch = "launch",
				OnPause = "pause",
				OnResume = "play",
				OnVolumeDown = "volume down",
				OnVolumeUp = "volume up"
			};
		}

		/// <summary>
		/// Gets the Remote State.
		/// </summary>
		public override rLayout GetState()
		{
			// Only controls whose values may have changed are listed; when lastInfo is null the
			// list is empty.
			rLayout layout = new rLayout();
			layout.Controls = new List<rControl>();

			// add info.
			if (this.lastInfo != null)
			{
				// get it.
				SpotifyInfo info = this.lastInfo;

				// text.
				string text = "[Not Playing]";
				// Both artist and track must be non-empty; with no track loaded OnPollStatus
				// leaves them null, which gives "[Not Playing]".
				if (!string.IsNullOrEmpty(info.Artist) && !string.IsNullOrEmpty(info.Track))
				{
					text = info.Artist + " - " + info.Track;
				}

				layout.Controls.Add(new rControl
				{
					ID = "info",
					Text = text
				});

				// volume.
				layout.Controls.Add(new rControl
				{
					ID = "vol",
					Progress = info.Volume
				});

				// position.
				layout.Controls.Add(new rControl
				{
					ID = "pos",
					Progress = info.Position
				});

				// playing.
				layout.Controls.Add(new rControl
				{
					ID = "p",
					Icon = info.IsPlaying ? rIcon.Pause : rIcon.Play
				});

				// shuffle.
				layout.Controls.Add(new rControl
				{
					ID = "shf",
					Checked = info.Shuffle
				});

				// repeat.
				layout.Controls.Add(new rControl
				{
					ID = "rep",
					Checked = info.Repeat
				});

				// if album art.
				if (info.Album != null && info.Album != this.lastAlbum)
				{
					// The album is recorded before the cover is built, so if GetCover throws,
					// later calls do not try that album again until it changes or the remote is
					// activated again.
					this.lastAlbum = info.Album;
					layout.Controls.Add(this.GetCover(info.Album));
				}
			}

			// return.
			return layout;
		}

		/// <summary>
		/// Handles Remote events.
		/// </summary>
		public override object OnAction(string action, rExtras extras)
		{
			// Matching is case-insensitive through ToLower, so the layout's "Shuffle" and "Repeat"
			// and action names such as "Volume Down" reach the lowercase cases; unmatched actions
			// fall through, and every path returns null.
			switch (action.ToLower())
			{
				case "launch":

					// run executable.
					try
					{
						// If starting ExePath throws, OldPath is tried; an exception from that
						// second start is not caught here.
						TaskActions.Start(ExePath);
					}
					catch
					{
						TaskActions.Start(OldPath);
					}
					break;

				case "play":

					// play.
					this.spotify.Play();
					break;
				case "pause":

					// pause.
					this.spotify.Pause();
					break;
				// Both spellings appear in the Actions list, so both map to the same toggle.
				case "play pause":
				case "play/pause":

					// play pause.
					this.spotify.PlayPause();
					break;
				case "volume down":

					// volume down.
					this.spotify.VolumeDown();
					break;
				case "volume up":

					// volume up.
					this.spotify.VolumeUp();
					break;
				case "volume mute":

					// volume mute.
					this.spotify.Mute();
					break;
				case "next":

					// next.
					this.spotify.Next();
					break;
				case "previous":

					// previous.
					this.spotify.Previous();
					break;
				case "stop":

					// stop.
					this.spotify.Stop();
					break;
				case "vol_stop":

					// vol stop.
					this.spotify.SetVolume(extras.GetInt("Progress"));
					break;
				case "pos_stop":

					// pos stop.
					this.spotify.SetPosition(extras.GetInt("Progress"));
					break;
				case "shuffle":

					// shuffle.
					if (this.lastInfo != null && this.lastInfo.Shuffle != extras.GetBool("Checked"))
					{
						this.spotify.ToggleShuffle();
					}
					break;
				case "repeat":

					// repeat.
					if (this.lastInfo != null && this.lastInfo.Repeat != extras.GetBool("Checked"))
					{
						this.spotify.ToggleRepeat();
					}
					break;
				case "refresh":

					// refresh state.
					this.ChangeState(new rControl
					{
						ID = "playlists",
						Children = this.GetPlaylist().Children
					});
					break;
				case "playlists item":

					// playlists item.
					this.PlaylistsItem(extras.GetInt("item"));
					break;
				case "playlists back":

					// playlists back.
					this.PlaylistsBack();
					break;
				case "search change":
					// Stores the text only; no search runs here.
					this.SearchChange(extras.GetStr("text"));
					break;
				case "search":
					this.Search();
					break;
				case "refresh search":
					// Resends all three result lists built from the current search object.
					this.ChangeState(this.GetSearch());
					break;
				case "artist":
					// The artist, album and track handlers index the matching list in the current
					// search results.
					this.SearchArtist(extras.GetInt("item"));
					break;
				case "album":
					this.SearchAlbum(extras.GetInt("item"));
					break;
				case "track":
					this.SearchTrack(extras.GetInt("item"));
					break;
			}

			// return.
			return null;
		}

		/// <summary>
		/// Handles the Status Poll call event.
		/// </summary>
		public override void OnPollStatus()
		{
			// Each call ends by sleeping 0.5 s, and after an error it sleeps an extra 1 s, so a
			// failing connection is retried roughly every 1.5 s plus the time Connect takes.
			try
			{
				// get.
				Responses.Status status = this.api.Status();

				// check error.
				if (status.error == null)
				{
					// set.
					SpotifyInfo info = new SpotifyInfo();
					info.Shuffle = status.shuffle;
					info.Repeat = status.repeat;
					if (status.track != null)
					{
						// Scaled by 100 to fit the 0–100 range of the "pos" slider.
						info.Position = (int)((status.playing_position / status.track.length) * 100);
					}
					else
					{
						info.Position = 0;
					}
					// A fractional volume of 0.75 becomes 75, the "vol" slider's scale.
					info.Volume = (int)(status.volume * 100);
					info.IsPlaying = status.playing;

					// With no track, Artist, Track and Album stay null, which GetState shows as
					// "[Not Playing]" with no cover change.
					if (status.track != null)
					{
						if (status.track.artist_resource != null)
						{
							info.Artist = status.track.artist_resource.name;
						}
						else
						{
							info.Artist = "Unknown";
						}

						if (status.track.track_resource != null)
						{
							info.Track = status.track.track_resource.name;
						}
						else
						{
							info.Track = "Unknown";
						}

						if (status.track.album_resource != null)
						{
							// Album holds the album URI, not its name; GetState passes it to
							// GetCover as the key for the cover art lookup.
							info.Album = status.track.album_resource.uri;
						}
						else
						{
							info.Album = null;
						}
						
					}


					// changed?
					if (!info.Equals(this.lastInfo))
					{
						// yes, cache.
						this.lastInfo = info;

						// request state change.
						this.ChangeState();
					}
				}
				else
				{
					// An error in the status reply is handled like an exception: the snapshot is
					// dropped and Connect runs again, which also rewrites the "info" text.
					this.lastInfo = null;
					this.Connect();
					Thread.Sleep(1000);
				}
			}
			catch (Exception)
			{
				// clear info.
				this.lastInfo = null;

				// try connecting again...
				this.Connect();
				// An exception thrown by Connect inside this catch is not caught here and leaves
				// the method.
				Thread.Sleep(1000);
			}

			// wait 0.5 seconds.
			Thread.Sleep(500);
		}

		private void Connect()
		{
			SpotifyLocalApi.GetOAuth();

			// authenticate.
			this.api = new SpotifyLocalApi(SpotifyLocalApi.GetOAuth(), "127.0.0.1");

			// get info, this should auth.
			Responses.CFID cfid = this.api.GetCFID();

			// check errors.
			if (cfid.error != null && cfid.error.message != null)
			{
				this.ChangeState(new rControl
						{
							ID = "info",
							Text = cfid.error.message
						});
			}
			else
			{
				this.ChangeState(new rControl
						{
							ID = "info",
							Text = "[Not Playing]"
						});
			}
		}

		/// <summary>
		/// Handles an Active event.
		/// </summary>
		public override void OnActivated()
		{
			// clear.
			this.lastAlbum = null;
			// Clearing both makes the next successful poll push state and the next GetState resend
			// the cover.
			this.lastInfo = null;

			// try to connect.
			try
			{
				this.Connect();
			}
			catch (Exception)
			{
				// connection error.
				this.ChangeState(new rControl
				{
					Type = rControlType.Popup,
					Title = "Spotify Connection",
					Text = "A connection to Spotify could not be established. Make sure that Spotify is running on your computer. Note that the Spotify window needs to be open to control volume and position.\n\n",
					Children = new rControl[]
					{
						new rControl
						{
							// The popup's only child is an OK label with no action.
							Type = rControlType.Label,
							Text = "OK"
						}
					}
				});
			}

			// continue.
			base.OnActivated();
		}

		/// <summary>
		/// Handles an Deactive event.
		/// </summary>
		public override void OnDeactivated()
		{
			// continue.
			base.OnDeactivated();
		}

		/// <summary>
		/// With fewer than two users the Users level is skipped: the first user name is chosen and
		/// the state moves to Playlists. The entries are rebuilt from the controller on every call,
		/// and their order is what PlaylistsItem indexes into.
		/// </summary>
		private rControl GetPlaylist()
		{
			if (this.playlistState == PlaylistState.Users && this.spotify.GetUsernames().Count < 2)
			{
				this.currentUser = this.spotify.GetUsernames()[0];
				this.playlistState = PlaylistState.Playlists;
			}

			List<rControl> children = new List<rControl>();

			switch (this.playlistState)
			{
				case PlaylistState.Users:

					foreach (string user in this.spotify.GetUsernames())
					{
						children.Add(new rControl
						{
							Type = rControlType.ListItem,
							Text = user
						});
					}
					break;
				case PlaylistState.Playlists:

					foreach (Playlist playlist in this.spotify.GetPlaylists(this.Host, this.currentUser))
					{
						children.Add(new rControl
						{
							Type = rControlType.ListItem,
							Text = playlist.Name
						});
					}
					break;
				case PlaylistState.Tracks:

					// Track entries show the name and the artist on two lines.
					foreach (Track track in this.currentPlaylist.GetTracks())
					{
						children.Add(new rControl
						{
							Type = rControlType.ListItem,
							Text = track.Name + "\n" + track.Artist
						});
					}
					break;
			}

			return new rControl
			{
				ID = "playlists",
				Children = children.ToArray()
			};
		}

		/// <summary>
		/// Asks the local API for the cover address of this album URI, downloads the image, draws
		/// it onto a 320x320 bitmap and returns the JPEG bytes for "coverart"; download and decode
		/// errors reach GetState.
		/// </summary>
		private rControl GetCover(string album)
		{
			string rawUriString = this.api.GetCoverArt(album);

			// create a client to request the cover art.
			using (WebClient coverClient = new WebClient())
			// Get the cover art data and the bitmaps associated with it.
			using (MemoryStream coverStream = new MemoryStream(coverClient.DownloadData(rawUriString)))
			using (Image coverArtImage = Image.FromStream(coverStream))
			using (Bitmap bitmap = new Bitmap(320, 320))
			{
				// Configure the resize action.
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					// The aspect ratio is not kept: every cover is stretched to exactly 320x320.
					graphics.DrawImage(coverArtImage, 0, 0, 320, 320);
				}

				// Save and return the cover art image data.
				using (MemoryStream outputStream = new MemoryStream())
				{
					bitmap.Save(outputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
					return new rControl
					{
						ID = "coverart",
						Image = outputStream.ToArray()
					};
				}
			}
		}

		/// <summary>
		/// Repeats GetPlaylist's single-user skip so the index is read against the list the client
		/// shows. Each level fetches its list again, so the index assumes the list has not changed
		/// since it was shown.
		/// </summary>
		private void PlaylistsItem(int index)
		{
			if (this.playlistState == PlaylistState.Users && this.spotify.GetUsernames().Count < 2)
			{
				this.currentUser = this.spotify.GetUsernames()[0];
				this.playlistState = PlaylistState.Playlists;
			}

			switch (this.playlistState)
			{
				case PlaylistState.Users:

					this.currentUser = this.spotify.GetUsernames()[index];
					this.playlistState = PlaylistState.Playlists;
					this.ChangeState(new rControl
					{
						ID = "playlists",
						Children = this.GetPlaylist().Children
					});
					break;
				case PlaylistState.Playlists:

					// Host is passed as in GetPlaylist, so both calls fetch the same list.
					this.currentPlaylist = this.spotify.GetPlaylists(this.Host, this.currentUser)[index];
					this.playlistState = PlaylistState.Tracks;
					this.ChangeState(new rControl
					{
						ID = "playlists",
						Children = this.GetPlaylist().Children
					});
					break;
				case PlaylistState.Tracks:

					// A track is started only if it has a LongURI, with the playlist's LongURI
					// passed as the second argument.
					this.currentTrack = this.currentPlaylist.GetTracks()[index];
					if (currentTrack.LongURI != null)
					{
						api.Play(currentTrack.LongURI, currentPlaylist.LongURI);
					}
					break;
			}
		}

		/// <summary>
		/// Moves up one level, and at Users nothing changes. With a single user GetPlaylist skips
		/// straight back to Playlists, so Back from Playlists shows the same list again.
		/// </summary>
		private void PlaylistsBack()
		{
			switch (this.playlistState)
			{
				case PlaylistState.Playlists:
					this.playlistState = PlaylistState.Users;
					break;
				case PlaylistState.Tracks:
					this.playlistState = PlaylistState.Playlists;
					break;
			}
			this.ChangeState(new rControl
			{
				ID = "playlists",
				Children = this.GetPlaylist().Children
			});
		}

		/// <summary>
		/// A Timer built with only a callback has no due time, so SearchTimerElapsed does not fire
		/// until the timer is changed.
		/// </summary>
		private void PrepareSearch()
		{
			this.searchTimer = new Timer(SearchTimerElapsed);
		}

		/// <summary>
		/// Shows "Searching..." in all three lists, runs the search on this thread, then sends the
		/// results; with an empty query nothing happens and the old results stay.
		/// </summary>
		private void SearchTimerElapsed(object state)
		{
			if (!string.IsNullOrEmpty(this.searchQuery))
			{
				// show searching.
				this.ChangeState(this.GetSearching());

				// get.
				this.search = this.spotify.Search(this.searchQuery);

				// refresh search.
				this.ChangeState(this.GetSearch());
			}
		}

		/// <summary>
		/// Runs the search immediately and synchronously by calling the timer callback directly.
		/// </summary>
		private void Search()
		{
			this.SearchTimerElapsed(null);
		}

		private void SearchChange(string text)
		{
			// No search starts here; the text waits for a "search" action.
			this.searchQuery = text;
		}

		/// <summary>
		/// Replaces only the track list with the album's tracks from Lookup and switches to the
		/// Tracks tab (index 2); an entry without an Href is ignored.
		/// </summary>
		private void SearchAlbum(int index)
		{
			SpotifySearchResult searchResult = this.search.Albums[index];
			if (searchResult.Href != null)
			{
				this.search.Tracks = this.spotify.Lookup("album", "track", searchResult.Href);
				this.ChangeState(this.GetSearch());
				this.ChangeState(new rControl
				{
					ID = "search tabs",
					Index = 2
				});
			}
		}

		/// <summary>
		/// Replaces only the album list with the artist's albums from Lookup and switches to the
		/// Albums tab (index 1); the track list keeps its earlier results.
		/// </summary>
		private void SearchArtist(int index)
		{
			SpotifySearchResult searchResult = this.search.Artists[index];
			if (searchResult.Href != null)
			{
				this.search.Albums = this.spotify.Lookup("artist", "album", searchResult.Href);
				this.ChangeState(this.GetSearch());
				this.ChangeState(new rControl
				{
					ID = "search tabs",
					Index = 1
				});
			}
		}

		/// <summary>
		/// Plays the entry's Href, and passes Context as the second argument when one is set.
		/// </summary>
		private void SearchTrack(int index)
		{
			SpotifySearchResult searchResult = this.search.Tracks[index];
			if (!string.IsNullOrEmpty(searchResult.Context))
			{
				api.Play(searchResult.Href, searchResult.Context);
			}
			else
			{
				api.Play(searchResult.Href);
			}
		}

		/// <summary>
		/// Placeholder entries shown while a search runs; tapping one still indexes into the
		/// previous results.
		/// </summary>
		private rControl[] GetSearching()
		{
			return new rControl[]
			{
				new rControl
				{
					ID = "albums",
					Children = new rControl[]
					{
						new rControl
						{
							Type = rControlType.ListItem,
							Text = "Searching..."
						}
					}
				},
				new rControl
				{
					ID = "artists",
					Children = new rControl[]
					{
						new rControl
						{
							Type = rControlType.ListItem,
							Text = "Searching..."
						}
					}
				},
				new rControl
				{
					ID = "tracks",
					Children = new rControl[]
					{
						new rControl
						{
							Type = rControlType.ListItem,
							Text = "Searching..."
						}
					}
				}
			};
		}

		/// <summary>
		/// Rebuilds all three lists from the current results; before any search each list is empty.
		/// </summary>
		private rControl[] GetSearch()
		{
			return new rControl[]
			{
				this.GetSearchAlbums(),
				this.GetSearchArtists(),
				this.GetSearchTracks()
			};
		}

		/// <summary>
		/// The entry order matches search.Albums, which SearchAlbum indexes into.
		/// </summary>
		private rControl GetSearchAlbums()
		{
			var controls = new List<rControl>();

			if (this.search != null && this.search.Albums != null)
			{
				foreach (var album in this.search.Albums)
				{
					controls.Add(new rControl
					{
						Type = rControlType.ListItem,
						Text = album.Name
					});
				}
			}

			return new rControl
			{
				ID = "albums",
				Children = controls.ToArray()
			};
		}

		/// <summary>
		/// The entry order matches search.Artists, which SearchArtist indexes into.
		/// </summary>
		private rControl GetSearchArtists()
		{
			var controls = new List<rControl>();

			if (this.search != null && this.search.Artists != null)
			{
				foreach (var artist in this.search.Artists)
				{
					controls.Add(new rControl
					{
						Type = rControlType.ListItem,
						Text = artist.Name
					});
				}
			}

			return new rControl
			{
				ID = "artists",
				Children = controls.ToArray()
			};
		}

		/// <summary>
		/// The entry order matches search.Tracks, which SearchTrack indexes into.
		/// </summary>
		private rControl GetSearchTracks()
		{
			var controls = new List<rControl>();

			if (this.search != null && this.search.Tracks != null)
			{
				foreach (var track in this.search.Tracks)
				{
					controls.Add(new rControl
					{
						Type = rControlType.ListItem,
						Text = track.Name
					});
				}
			}
			
			return new rControl
			{
				ID = "tracks",
				Children = controls.ToArray()
			};
		}
	}
}
