/*
 * A group of media file view models keyed by T that also serves as a file provider, a filter and a
 * display-data source. Its count info and display data are created lazily on first access. Updates
 * refresh them only if they already exist. Pass defers to the key when the key is itself a filter
 * and otherwise tests membership. For artist keys, the display data is marked as artist-selected
 * and receives the artist's picture once it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TormeraItems;
using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections.Grouping;

namespace MediaManager.ViewModel.FilesView
{
    public class FileGroup<T> : GroupItem<MediaFileVm, T>, ICustomItemDisplayDataProvider, IFilesProvider,
        IMediaFilesFilter
    {
        private CountInfo countInfo;
        private MoItemDisplayData itemDisplayData;

        public FileGroup(GroupItemType type, T key)
            : base(type, key)
        {
        }


        public CountInfo CountInfo
        {
            // Created on first access over the group's items, using the music duplicates setting.
            get { return countInfo ?? (countInfo = new CountInfo(Items, DuplicatesConfig.MusicDuplicates)); }
        }

        protected override void OnChanged()
        {
            if (countInfo != null)
                countInfo.UpdateCount();
        }

        protected override void OnUpdated()
        {
            base.OnUpdated();

            if (countInfo != null)
                countInfo.UpdateCount();

            if (itemDisplayData != null)
                itemDisplayData.Reload();
        }

        /// <summary>
        /// A filtering key such as an album or artist decides on its own, so files need not be in
        /// this group's items.
        /// </summary>
        public bool Pass(MediaFileVm file)
        {
            return Key is IMediaFilesFilter
                       ? ((IMediaFilesFilter) Key).Pass(file)
                       : Items.Contains(file);
        }

        public MoItemDisplayData ItemDisplayData
        {
            get
            {
                // The factory may return null, in which case creation is retried on each access.
                if (itemDisplayData == null) CreateItemDisplay();
                return itemDisplayData;
            }
        }

        private void CreateItemDisplay()
        {
            itemDisplayData = ItemDisplayFactory.New((IFilesProvider) this);

            if (itemDisplayData == null) return;

            var artist = Key as ArtistVm;
            if(artist == null) return;

            itemDisplayData.IsArtistSelected = true;

            // The picture path is set later, when the artist's image finishes loading.
            artist.AfterImageLoaded(i => itemDisplayData.PrimaryPicturePath = i);
        }

        IEnumerable<FileVm> IFilesProvider.Files
        {
            get { return Items; }
        }

        ItemDisplayData IItemDisplayDataProvider.getDisplayItem()
        {
            return ItemDisplayData;
        }
    }
}
