/*
 * The media-file counterpart of FilesCollection. It always registers with its parent, filters by
 * membership, and lazily builds display data over its contents.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TormeraItems;
using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;

namespace MediaManager.ViewModel.FilesView
{
	public class MediaFilesCollection : InOutCollection<MediaFileVm>, IMediaFilesFilter, ICustomItemDisplayDataProvider
    {
        public MediaFilesCollection(IOutputCollection<MediaFileVm> parent)
			: base(parent, true)
        {
        }

        public IEnumerable<FileVm> Files
        {
            // OfType exposes the items as FileVm and also skips any null entries.
            get { return this.OfType<FileVm>(); }
        }

        /// <summary>
        /// Virtual so subclasses can replace membership with their own rule.
        /// </summary>
        public virtual bool Pass(MediaFileVm file)
        {
            return Contains(file);
        }

        private MoItemDisplayData itemDisplayData;

        public MoItemDisplayData ItemDisplayData
        {
            // Built once on first access; if the factory returns null, the next access tries
            // again.
            get { return itemDisplayData ?? (itemDisplayData = ItemDisplayFactory.New(Files)); }
        }

        IEnumerable<FileVm> IFilesProvider.Files
        {
            get { return Files; }
        }

        ItemDisplayData IItemDisplayDataProvider.getDisplayItem()
        {
            return ItemDisplayData;
        }
    }
}
