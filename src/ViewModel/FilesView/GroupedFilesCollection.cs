/*
 * Groups media file view models by a key selector. When the key is an album, album groups are
 * created so each group can expose picture paths. For an album collection with dirty groups, the
 * update runs with album notifications turned off, then sends a single messenger notification.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.SpecializedCollections;
using MediaManager.SpecializedCollections.Grouping;

namespace MediaManager.ViewModel.FilesView
{
    public class GroupedFilesCollection<T> : GroupedCollection<MediaFileVm, T>
    {
        public GroupedFilesCollection(IOutputCollection<MediaFileVm> parent, Func<MediaFileVm, T> keySelector)
            : base(parent, keySelector)
        {
        }

        public bool IsAlbumsCollection
        {
            get { return typeof(T) == typeof(AlbumVm); }
        }

        protected override GroupItem<MediaFileVm, T> CreateGroup(GroupItemType type, T key)
        {
            // The cast is valid because T is AlbumVm whenever this branch runs.
            return IsAlbumsCollection
                       ? new AlbumFileGroup(type, key as AlbumVm) as
                         FileGroup<T>
                       : new FileGroup<T>(type, key);
        }

        protected override void OnUpdated()
        {
            // Take(50).Any() only checks whether any dirty group exists and stops at the first
            // one.
            if (IsAlbumsCollection && (from g in this where g.IsDirty select g).Take(50).Any())
            {
                try
                {
                    AlbumFileGroup.CanNotify = false;
                    base.OnUpdated();
                    // A null payload with the Notify token replaces the per-group notifications
                    // that were suppressed.
                    Messenger.Default.Send<AlbumFileGroup>(null, MessengerTokens.Notify);
                }
                finally
                {
                    // Restored in finally, so an exception in the base update cannot leave
                    // notifications off.
                    AlbumFileGroup.CanNotify = true;
                }
            }
            else
                base.OnUpdated();
        }
    }
}
