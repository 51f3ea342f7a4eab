/*
 * Base for playlist track views: it keeps the playlist and its filter, and lets in from the parent
 * collection only the files that pass the filter.
 */
#region

using System.Linq;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;

#endregion

namespace MediaManager.TabPlaylists {
    public abstract class TrackRichView_Playlist : TrackRichView {
        public TrackRichView_Playlist(IOutputCollection<MediaFileVm> parent, Playlist playlist, FilterVm filter,
                                      DuplicatesConfig               duplicates) : base(parent, duplicates) {
            Playlist  = playlist;
            Filter    = filter;
            DebugName = "TrackRichView Playlist " + playlist.Name;
        }

        public Playlist Playlist { get; }

        public FilterVm Filter { get; }

        public override void OnParentAdded(MediaFileVm[] items) {
            base.OnParentAdded(items.Where(Filter.Pass).ToArray());
        }

        public void ApplyFilter() {
            OnApplyFilter();
            // The view is rebuilt by OnApplyFilter first, and only then is the observable list
            // refreshed from the result.
            UpdateObservableList();
        }

        protected virtual void OnApplyFilter() {
            Reset();
        }
    }
}
