/*
 * Embedded declarations of the iTunes COM interfaces that this program uses. Each member is bound
 * by its DispId, and BStr marshalling converts strings. The controller enumerates collections of
 * these types and compares their ID properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunesInterop {
    #region Interfaces
    /// <summary>
    /// ComImport together with TypeIdentifier lets this local declaration stand for the COM
    /// interface identified by the Guid.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("4CB0915D-1E54-4727-BAF3-CE6CC9A225A1")]
    public interface IITTrack : IITObject {
        string Name {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610743809)]
            get;
            [DispId(1610743809)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// The controller compares this value to decide whether a track is the one playing, rather
        /// than comparing the object wrappers.
        /// </summary>
        int trackID { [DispId(1610743814)] get; }
        [DispId(1610809345)]
        void Play();
        string Artist {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610809351)]
            get;
            [DispId(1610809351)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }        
        int Duration { [DispId(1610809367)] get; }
    }

    [ComImport, Guid("3D5E072F-2A77-4B17-9E73-E03B77CCCCA9"), TypeIdentifier]
    public interface IITPlaylist : IITObject {
        string Name {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610743809)]
            get;
            [DispId(1610743809)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// This serves the same purpose for playlists, in IsCurrentPlaylist.
        /// </summary>
        int playlistID { [DispId(1610743813)] get; }
        [DispId(1610809345)]
        void PlayFirstTrack();
        IITTrackCollection Tracks {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610809358)]
            get;
        }
    }

    [ComImport, TypeIdentifier, Guid("755D76F1-6B85-4CE4-8F5F-F88D9743DCD8")]
    public interface IITTrackCollection : System.Collections.IEnumerable {
        int Count { [DispId(1610743808)] get; }
        [IndexerName("ItemByPlayOrder")]
        IITTrack this[[In] int Index]
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1610743810)]
            get;
        }
    }
    #endregion
}
