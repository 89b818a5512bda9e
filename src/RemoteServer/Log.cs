/*
 * Static logger that records tagged messages in a bounded in-memory buffer, raises an event and
 * appends each line to a daily text file. Every public logging method passes its tag, message and
 * optional exception to OnLoggerActivity, which stamps a LogItem with the current time. Buffer
 * hands out a snapshot taken under the same lock that guards adding. The static constructor prunes
 * old log files once, before first use. Packet messages turn the packet's fields into one line of
 * text through a FieldTraverser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RemoteServer.Extensibility;
using RemoteServer.Serialization;

namespace RemoteServer
{
	public delegate void LogActivityDelegate(LogItem item);

	public static class Log
	{
		public const string WARNING = "W";
		public const string CRITICAL = "C";
		public const string DEBUG = "D";
		public const string INFO = "I";
		public const string PACKET = "P";
		public const string REMOTE = "R";
		/// <summary>
		/// Cap on items kept in memory: when the 101st item is added, the oldest is removed, so the
		/// count stays at 100.
		/// </summary>
		const int MAX_BUFFER_SIZE = 100;

		static List<LogItem> buffer;
		static object bufferLockObject;

		static Log()
		{
			buffer = new List<LogItem>();
			bufferLockObject = new object();

			// Remove logs
			DeleteOldLogs();
		}

		public static event LogActivityDelegate Activity;

		public static string LogDirectory
		{
			get
			{
				return Program.GetDataFolder("Logs");
			}
		}

		public static string Filename
		{
			get
			{
				// The date part has no path separator in any culture; a new file starts each day.
				return Program.GetDataFile("Logs", "Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
			}
		}

		public static IEnumerable<LogItem> Buffer
		{
			get
			{
				lock (bufferLockObject)
				{
					// Copies under the lock so callers can enumerate while other threads keep
					// logging.
					return buffer.ToArray();
				}
			}
		}

		public static void Debug(string s)
		{
			OnLoggerActivity(Log.DEBUG, s, null);
		}

		public static void Info(string s)
		{
			OnLoggerActivity(Log.INFO, s, null);
		}

		public static void Warning(string s, Exception ex)
		{
			OnLoggerActivity(Log.WARNING, s, ex);
		}

		public static void Critical(string s, Exception ex)
		{
			OnLoggerActivity(Log.CRITICAL, s, ex);
		}

		public static void Packet(string s, rPacket packet)
		{
			OnLoggerActivity(Log.PACKET, s + ": " + GetPacketString(packet), null);
		}

		public static void Remote(string id, Exception ex)
		{
			OnLoggerActivity(Log.REMOTE, "Exception occured in " + id, ex);
		}

		static void OnLoggerActivity(string tag, string message, Exception ex)
		{
			var item = new LogItem()
			{
				Tag = tag,
				Message = message,
				Occured = DateTime.Now,
				Exception = ex
			};

			// Adding and trimming happen under one lock, so the count never stays above
			// MAX_BUFFER_SIZE between calls.
			lock (bufferLockObject)
			{
				// Add
				buffer.Add(item);

				// Make sure we're not too big
				if (buffer.Count > MAX_BUFFER_SIZE)
					buffer.RemoveAt(0);
			}

			// Emit
			try
			{
				// A throwing subscriber is caught here, so the file write below still runs.
				if (Activity != null)
					Activity(item);
			}
			catch { }

			// Log to file..
			try
			{
				// One append at a time: two at once collide on the file.
				lock (bufferLockObject)
				{
					// Filename is read on every write, so an item logged after midnight goes into
					// the next day's file; any failure drops only the file copy.
					File.AppendAllLines(Filename, new string[] { item.ToString() });
				}
			}
			catch { }
		}

		public static void DeleteOldLogs()
		{
			try
			{
				foreach (var file in new DirectoryInfo(LogDirectory).GetFiles())
				{
					// Removes a file once its creation time is more than seven days before now; an
					// exception stops the sweep silently and leaves the remaining files in place.
					if (file.CreationTime < DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0)))
						file.Delete();
				}
			}
			catch { }
		}

		static string GetPacketString(rPacket packet)
		{
			var sb = new StringBuilder();

			// If traversal throws, the text built up to that point is still returned.
			try
			{
				var ft = new FieldTraverser();
				ft.Begin += new Action(ft_Begin);
				ft.End += new Action(ft_End);
				// Nested objects open with 'name: { ' and close with '} ', so a field A=1 followed
				// by a nested B holding C=2 gives "A: '1' B: { C: '2' } ".
				ft.BeginDeep += (s, o) =>
				{
					sb.Append(s + ": { ");
				};
				ft.Value += (s, o) =>
				{
					sb.AppendFormat("{0}: '{1}' ", s, o);
				};
				ft.EndDeep += (s, o) =>
				{
					sb.Append("} ");
				};
				ft.BeginEnumerableEntry += () =>
				{
					sb.Append("{ ");
				};
				ft.EndEnumerableEntry += () =>
				{
					sb.Append("} ");
				};
				ft.Traverse(packet);
			}
			catch { }

			return sb.ToString();
		}

		/// <summary>
		/// Nothing is written at the start or end of a traversal.
		/// </summary>
		static void ft_End()
		{
		}

		static void ft_Begin()
		{
		}
	}
}
