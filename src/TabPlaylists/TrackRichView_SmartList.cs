/*
 * Track view for a smart playlist. It takes only files whose SourceType is above zero and caps its
 * tracks at the playlist's Limit, keeping the most recently added. Resets requested while a tracks
 * collection change is being processed are deferred and run once after it.
 */
#region

using System;
using System.Linq;
using MediaManager.Utils;
using MediaManager.ViewModel;

#endregion

namespace MediaManager.TabPlaylists {
    public class TrackRichView_SmartList : TrackRichView_Playlist {
        private bool changingTracks;

        private bool isResetNeeded;

        public TrackRichView_SmartList(MediaManager.SpecializedCollections.IOutputCollection<MediaFileVm> parent,
                                       Model.SmartPlaylist playlist, FilterVm                              filter,
                                       DuplicatesConfig    duplicates) : base(parent, playlist, filter,
                                                                              duplicates) {
            InputFilter = f => f.Entity.SourceType > 0;
        }

        protected override void OnReset() {
            // During a tracks change only the flag is set. OnTracksCollectionChanged calls
            // base.OnReset once at the end, so several requests collapse into one.
            if (changingTracks) {
                isResetNeeded = true;
                return;
            }

            base.OnReset();
        }

        protected override void OnTracksCollectionChanged(CollectionChangedEventArgs e) {
            changingTracks = true;
            isResetNeeded  = false;
            try {
                base.OnTracksCollectionChanged(e);
                if (isResetNeeded) base.OnReset();
            }
            finally {
                changingTracks = false;
            }
        }

        protected override void AddTracks(MediaTrack[] tracks) {
            Console.WriteLine($"### add {tracks.Length} tracks on {DebugName}");
            base.AddTracks(tracks);

            int limit = (Playlist as Model.SmartPlaylist).Limit;
            // Example: with Limit 50 and 53 tracks after adding, sorting newest first by AddedTime
            // and skipping 50 removes the three oldest. Tracks with no file have a null key, which
            // sorts last in descending order, so they are removed first.
            if (MediaTracks.Count() > limit) {
                MediaTrack[] removed =
                    MediaTracks.OrderByDescending(t => t.MediaFile?.Entity.AddedTime).Skip(limit).ToArray();
                base.RemoveTracks(removed);
            }
        }

        protected override void RemoveTracks(MediaTrack[] tracks) {
            if (tracks.Length == 0) {
                return;
            }

            base.RemoveTracks(tracks);

            int limit = (Playlist as Model.SmartPlaylist).Limit;
            // Adding back the removed count gives the size before removal. Example: Limit 50 with
            // 50 tracks and 2 removed gives 48 + 2 = 50, which triggers a reset.
            if (MediaTracks.Count() + tracks.Length >= limit) {
                OnReset();
            }
        }
    }
}
