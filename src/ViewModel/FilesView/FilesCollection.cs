/*
 * A collection of file view models, chained to a parent collection. It filters by its own
 * membership and lazily builds display data over its contents.
 */
using System.Collections;
using System.Collections.Generic;
using TormeraItems;
using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;

namespace MediaManager.ViewModel.FilesView
{
    public class FilesCollection : InOutCollection<FileVm>, IFilesFilter, ICustomItemDisplayDataProvider
    {
        public FilesCollection(IOutputCollection<FileVm> parent, bool addChild = true)
            : base(parent, addChild)
        {
        }

        public IEnumerable<FileVm> Files
        {
            get { return this; }
        }

        /// <summary>
        /// Virtual so subclasses can filter by something other than plain membership.
        /// </summary>
        public virtual bool Pass(FileVm file)
        {
            return Contains(file);
        }

        private MoItemDisplayData itemDisplayData;

        public MoItemDisplayData ItemDisplayData
        {
            // Built once on first access; if the factory returns null, the ?? makes the next
            // access try again.
            get { return itemDisplayData ?? (itemDisplayData = ItemDisplayFactory.New(Files)); }
        }

        /// <summary>
        /// The explicit interface members route to the public ones, so both paths see the same
        /// data.
        /// </summary>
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
