/*
 * Track view for a user playlist that keeps one UserMediaTrack per playlist entry and attaches or
 * detaches library files as the parent collection adds or removes them. Both paths index the
 * incoming files under every key an entry might use. Each entry is then looked up by its own key
 * from GetMatchIdentifier, and all tracks are rebuilt through Regroup when something matched. With
 * no sort comparer, tracks follow entry order in the playlist, and tracks without a file share one
 * unknown group.
 */
#region

using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.Utils;
using MediaManager.ViewModel;

#endregion

namespace MediaManager.TabPlaylists {
    public class TrackRichView_UserList : TrackRichView_Playlist {
        private readonly UserPlaylist playlist;

        /// <summary>
        /// Keyed by entry and replaced wholesale by Clear, which drops every file attached before.
        /// </summary>
        private Dictionary<PlaylistEntry, UserMediaTrack> mediaTracksMap = new Dictionary<PlaylistEntry, UserMediaTrack>();

        public TrackRichView_UserList(IOutputCollection<MediaFileVm> parent, UserPlaylist playlist, FilterVm filter) :
            base(parent, playlist, filter, null) {
            this.playlist = playlist;
            // Builds the entry map and loads the view before the object is used.
            Update();
        }

        internal override Comparer<MediaTrack> MediaTrackComparer {
            set {
                // A null comparer, as SortVm sets for TrackSort.User, is replaced by playlist
                // entry order, so the base never receives null.
                base.MediaTrackComparer = value ??
                                          Comparer<MediaTrack>.Create(
                                              (x, y) => OnCompareDefault(x as UserMediaTrack, y as UserMediaTrack));
            }
        }

        public override void OnParentAdded(MediaFileVm[] files) {
            if (files.Length == 0) {
                return;
            }

            var fileMap = new Dictionary<object, MediaFileVm>(files.Length);
            files.ForEach(
                f => {
                    // Tuples compare by value, so keys built here equal those built by
                    // GetMatchIdentifier. A later file with the same key overwrites an earlier
                    // one.
                    fileMap[new Tuple<string, int>(f.Entity.Device.MbsId, f.Entity.Id)] = f;
                    // The "a:" device id lets an entry match a file by its Id, whatever device the
                    // file is on.
                    fileMap[new Tuple<string, int>("a:", f.Entity.Id)]                  = f;

                    if (f.Entity.Device.Type == DeviceTypes.Dap) {
                        // On a DAP, a numeric ClipUid is also indexed as an int key.
                        if (int.TryParse(f.Entity.ClipUid, out int clipId)) {
                            fileMap[new Tuple<string, int>(f.Entity.Device.MbsId, clipId)] = f;
                        }
                    }
                    if (f.IsSearchResult) {
                        // String tuples never equal int tuples, so these keys only match entries
                        // resolved through the search-results branch of GetMatchIdentifier.
                        fileMap[new Tuple<string, string>(f.Entity.Device.MbsId, f.Entity.ClipUid)]        = f;
                        fileMap[new Tuple<string, string>(f.Entity.Device.MbsId, f.SearchResultUid)] = f;
                    }
                });
            bool any = false;
            foreach (PlaylistEntry entry in mediaTracksMap.Keys.ToList()) {
                MediaFileVm file;
                if (fileMap.TryGetValue(GetMatchIdentifier(entry), out file)) {
                    any                                 = true;
                    // Only the track's file changes; unmatched entries keep the file they already
                    // had.
                    mediaTracksMap[entry].MediaFile = file;
                }
            }

            // An empty view is regrouped even without matches, so entries without a file still
            // appear.
            if (any || Count == 0) {
                Regroup();
            }
        }

        public override void OnParentRemoved(MediaFileVm[] files) {
            if (files.Length == 0) {
                return;
            }

            // The same keys as on the add path, so entries matched through a DAP clip id lose
            // their file too.
            var fileMap = new Dictionary<object, MediaFileVm>(files.Length);
            files.ForEach(
                f => {
                    fileMap[new Tuple<string, int>(f.Entity.Device.MbsId, f.Entity.Id)] = f;
                    fileMap[new Tuple<string, int>("a:", f.Entity.Id)]                  = f;

                    if (f.Entity.Device.Type == DeviceTypes.Dap) {
                        if (int.TryParse(f.Entity.ClipUid, out int clipId)) {
                            fileMap[new Tuple<string, int>(f.Entity.Device.MbsId, clipId)] = f;
                        }
                    }
                    if (f.IsSearchResult) {
                        fileMap[new Tuple<string, string>(f.Entity.Device.MbsId, f.Entity.ClipUid)]        = f;
                        fileMap[new Tuple<string, string>(f.Entity.Device.MbsId, f.SearchResultUid)] = f;
                    }
                });
            bool any = false;
            foreach (PlaylistEntry entry in mediaTracksMap.Keys.ToList()) {
                MediaFileVm file;
                if (fileMap.TryGetValue(GetMatchIdentifier(entry), out file)) {
                    any                                 = true;
                    // The entry stays in the map with no file, so it remains listed and falls into
                    // the unknown group.
                    mediaTracksMap[entry].MediaFile = null;
                }
            }

            if (any) {
                Regroup();
            }
        }

        public override void Clear() {
            base.Clear();
            // ToDictionary throws if two entries are equal as keys.
            mediaTracksMap = playlist.Entries.ToDictionary(e => e, e => new UserMediaTrack(e));
        }

        private void Regroup() {
            // Calls base.Clear rather than the override, so the entry map and its file links
            // survive the rebuild.
            base.Clear();
            AddTracks(mediaTracksMap.Values.ToArray());
        }

        protected override void AddTracks(MediaTrack[] tracks) {
            if (Filter.IsFiltering) {
                // Tracks without a file are dropped only while filtering; otherwise they are kept.
                tracks = tracks.Where(t => t.MediaFile != null && Filter.Pass(t.MediaFile)).ToArray();
            }

            base.AddTracks(tracks);
        }

        private int OnCompareDefault(UserMediaTrack x, UserMediaTrack y) {
            // Sorts by position in Entries: with entries [a, b, c], c comes after a. The -1 is the
            // default key passed to the helper.
            return ComparerHelper.CompareDefaultLast(x, y, t => playlist.Entries.IndexOf(t.Entry), -1);
        }

        internal void Update() {
            // Clear runs first so that the map matches the current entries before the view is
            // reset.
            Clear();
            this.ResetAndUpdate();
        }

        protected override void OnApplyFilter() {
            // Re-adds the tracks from the entry map instead of using the base reset, and AddTracks
            // applies the filter again.
            Regroup();
        }

        private static object GetMatchIdentifier(PlaylistEntry entry) {
            if (entry == null) {
                throw new ArgumentNullException(nameof(entry));
            }

            // Key order: for a search-results device, use SearchResultId if it is set and not
            // "-1", then MbsId under the same test. Otherwise, or if both are unset, use
            // (DeviceId, LocalId). Example: SearchResultId "-1" with MbsId set gives the string
            // tuple (DeviceId, MbsId).
            if (entry.DeviceId.IsSearchResults()) {
                if (entry.SearchResultId != "-1" && !string.IsNullOrEmpty(entry.SearchResultId)) {
                    return new Tuple<string, string>(entry.DeviceId, entry.SearchResultId);
                }

                if (entry.MbsId != "-1" && !string.IsNullOrEmpty(entry.MbsId)) {
                    return new Tuple<string, string>(entry.DeviceId, entry.MbsId);
                }
            }

            return new Tuple<string, int>(entry.DeviceId, entry.LocalId);
        }

        internal override GroupRichItemFactory OnCreateGroupFactory() {
            var baseFactory = base.OnCreateGroupFactory();
            // A NullGroupRichItemFactory is returned unwrapped, so no unknown group is added when
            // the base factory is that type.
            if (baseFactory is NullGroupRichItemFactory) {
                return baseFactory;
            }

            return new SpecialGroupItemFactory(baseFactory);
        }

        private class SpecialGroupItemFactory : GroupRichItemFactory {
            private readonly GroupRichItemFactory baseFactory;
            /// <summary>
            /// One shared identifier puts all tracks without a file into the same group.
            /// </summary>
            private static readonly object        nullMediaFileIdentifier = new object();
            public SpecialGroupItemFactory(GroupRichItemFactory baseFactory) {
                this.baseFactory = baseFactory;
            }

            internal override object GetIdentifier(MediaTrack track) {
                if (track.MediaFile != null) {
                    return baseFactory.GetIdentifier(track);
                }

                return nullMediaFileIdentifier;
            }

            internal override GroupRichItem OnCreateGroup(MediaTrack track) {
                if (track.MediaFile != null) {
                    return baseFactory.OnCreateGroup(track);
                }

                return new UnknownGroupRichItem();
            }
        }
    }
}
