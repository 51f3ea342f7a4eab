/*
 * A file group keyed by an album. It exposes the distinct picture paths of its files and raises a
 * change notification for them whenever the group is updated.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.SpecializedCollections.Grouping;

namespace MediaManager.ViewModel.FilesView
{
    public class AlbumFileGroup : FileGroup<AlbumVm>
    {
        public AlbumFileGroup(GroupItemType type, AlbumVm key)
            : base(type, key)
        {
        }

        protected override void OnUpdated()
        {
            base.OnUpdated();

            RefreshImage();
        }

        public IEnumerable<string> ImagePaths
        {
            get
            {
                // Recomputed on every get; Distinct drops picture paths shared by several tracks.
                return Items.SelectMany(f => f.Entity.PicturePaths).Distinct();
            }
        }

        public void RefreshImage()
        {
            Notify("ImagePaths");
        }
        /// <summary>
        /// Shared by all album groups. GroupedFilesCollection clears it during a batched update and
        /// restores it afterwards.
        /// </summary>
        public static bool CanNotify { get; set; } = true;
    }
}
