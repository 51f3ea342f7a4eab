/*
 * Holds the sort order and grouping chosen for one playlist view and turns the sort into comparers
 * for TrackItem and MediaTrack. Where the choice is stored depends on the playlist. A user
 * playlist keeps it in its PlaylistDescription, all smart playlists share PlaylistConfig, and any
 * other playlist keeps it in this object. Every instance listens on one shared messenger token. A
 * setter that changes a value broadcasts the playlist, and each instance showing that playlist, or
 * any smart playlist when both are smart, rebuilds its comparers and raises change notifications.
 */
#region

using System;
using System.Collections.Generic;
using TormeraComponents.TormeraSync;
using GalaSoft.MvvmLight.Messaging;
using ManagedConfig;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Utils;
using MediaManager.ViewModel;

#endregion

namespace MediaManager.TabPlaylists {
    public class SortVm : BindableObject {
        private readonly Playlist playlist;
        /// <summary>
        /// Used only for playlists that are neither user nor smart, and starts at the enum's
        /// default value.
        /// </summary>
        private TrackSort        currentSort;
        private TrackGroup       currentGroup;

        public SortVm(Playlist playlist) {
            this.playlist = playlist;
            // The true flag also delivers messages typed as subclasses of Playlist, such as
            // UserPlaylist, to this handler.
            Messenger.Default.Register<Playlist>(this, Token, true, OnMessageReceived);
            // Builds comparers from the sort already stored, so they exist before any message
            // arrives.
            UpdateComparer();
        }

        public TrackSort CurrentSort {
            get {
                switch (playlist) {
                case UserPlaylist user:
                    return (TrackSort)user.PlaylistDescription.SortBy;
                case SmartPlaylist _:
                    return (TrackSort)PlaylistConfig.Instance.SmartPlaylistSortBy;
                default:
                    return currentSort;
                }
            }
            set {
                // Returning early when the value is unchanged skips the store write, the sync and
                // the broadcast.
                if (CurrentSort == value) {
                    return;
                }

                switch (playlist) {
                case UserPlaylist user:
                    user.PlaylistDescription.SortBy = (int)value;
                    ((ISyncCollection)TormeraSync.Instance().Playlists).Synchronize();
                    break;
                case SmartPlaylist _:
                    PlaylistConfig.Instance.SmartPlaylistSortBy = (int)value;
                    break;
                default:
                    currentSort                                 = value;
                    break;
                }

                // There is no Notify here because this instance receives its own broadcast, and
                // OnMessageReceived then rebuilds the comparers and notifies CurrentSort.
                Messenger.Default.Send(playlist, Token);
            }
        }

        public TrackGroup CurrentGroup {
            get {
                switch (playlist) {
                case UserPlaylist user:
                    return (TrackGroup)user.PlaylistDescription.GroupBy;
                case SmartPlaylist _:
                    return (TrackGroup)PlaylistConfig.Instance.SmartPlaylistGroupBy;
                default:
                    return currentGroup;
                }
            }
            set {
                if (CurrentGroup == value) {
                    return;
                }

                switch (playlist) {
                case UserPlaylist user:
                    user.PlaylistDescription.GroupBy = (int)value;
                    ((ISyncCollection)TormeraSync.Instance().Playlists).Synchronize();
                    break;
                case SmartPlaylist _:
                    PlaylistConfig.Instance.SmartPlaylistGroupBy = (int)value;
                    break;
                default:
                    currentGroup                                 = value;
                    break;
                }

                Notify(nameof(CurrentGroup));
                Messenger.Default.Send(playlist, Token);
            }
        }

        private void OnMessageReceived(Playlist message) {
            // Smart playlists share one config entry, so a change on any smart playlist must
            // refresh every smart playlist view. Other playlists react only to their own playlist.
            if (Equals(playlist, message) || playlist is SmartPlaylist && message is SmartPlaylist) {
                UpdateComparer();
                Notify(nameof(CurrentSort));
                Notify(nameof(CurrentGroup));
            }
        }

        public DuplicatesRecodingDate CurrentDuplicateRecordingDate {
            get {
                return currentDuplicateRecordingDate;
            }
            set {
                SetAndNotify(ref currentDuplicateRecordingDate, value);
            }
        }

        internal Comparer<TrackItem>  TrackItemComparer { get; private set; }

        internal Comparer<MediaTrack> MediaTrackComparer { get; private set; }

        private DuplicatesRecodingDate currentDuplicateRecordingDate;

        public static object Token { get; } = new object();

        /// <summary>
        /// Each listed TrackSort case sets both comparers. TrackItems compare by PureTitle, artist
        /// name or MostRecentAddedTime, and MediaTracks by the matching value of their MediaFile,
        /// with null-conditional access for a missing file or artist. TrackSort.User, and any value
        /// not listed, leaves both null.
        /// </summary>
        private void UpdateComparer() {
            Comparer<TrackItem>  trackItemComparer  = null;
            Comparer<MediaTrack> mediaTrackComparer = null;
            switch (CurrentSort) {
            case TrackSort.Track:
                trackItemComparer = Comparer<TrackItem>.Create(
                    (x, y) => ComparerHelper.CompareDefaultLast(x, y, t => t.PureTitle, null));
                mediaTrackComparer = Comparer<MediaTrack>.Create(
                    (x, y) => ComparerHelper.CompareDefaultLast(x, y, t => t.MediaFile?.NormalizedTitle, null));
                break;
            case TrackSort.Artist:
                trackItemComparer =
                    Comparer<TrackItem>.Create((x, y) => ComparerHelper.CompareDefaultLast(x, y, t => t.Artist?.Entity.NormalizedName, null));
                mediaTrackComparer = Comparer<MediaTrack>.Create(
                    (x, y) => ComparerHelper.CompareDefaultLast(
                        x, y, t => t.MediaFile?.ArtistToUse?.Entity.NormalizedName,
                        null));
                break;
            case TrackSort.TimeAsc:
                trackItemComparer = Comparer<TrackItem>.Create(
                    (x, y) => x.MostRecentAddedTime.CompareTo(y.MostRecentAddedTime));
                mediaTrackComparer = Comparer<MediaTrack>.Create(
                    (x, y) => ComparerHelper.CompareDefaultLast(
                        x, y, t => t.MediaFile?.Entity.AddedTime ?? default(DateTime),
                        default(DateTime)));
                break;
            case TrackSort.TimeDesc:
                // Descending order comes from swapping x and y rather than negating the result.
                trackItemComparer = Comparer<TrackItem>.Create(
                    (x, y) => y.MostRecentAddedTime.CompareTo(x.MostRecentAddedTime));
                mediaTrackComparer = Comparer<MediaTrack>.Create(
                    (x, y) => ComparerHelper.CompareDefaultLast(
                        y, x, t => t.MediaFile?.Entity.AddedTime ?? default(DateTime),
                        default(DateTime)));
                break;
            case TrackSort.User:
                break;
            }

            // Both are assigned together at the end, so the two properties always reflect the same
            // sort.
            TrackItemComparer  = trackItemComparer;
            MediaTrackComparer = mediaTrackComparer;
        }
    }
}
