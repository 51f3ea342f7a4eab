using System.Collections.Concurrent;
using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of an entity that groups media files (genre, artist, album, category). The data
    /// view model keeps the files of each group as files are added, updated and removed.
    /// </summary>
    public abstract class EntityGroupVm : EntityVm
    {
        private readonly ConcurrentDictionary<MediaFileVm, byte> files = new ConcurrentDictionary<MediaFileVm, byte>();

        protected EntityGroupVm(EntityBase entity)
            : base(entity)
        {
        }

        /// <summary>
        /// The media files of the group, as a snapshot.
        /// </summary>
        public IEnumerable<MediaFileVm> Files => files.Keys;

        public int FilesCount => files.Count;

        internal void AddFile(MediaFileVm file)
        {
            if (files.TryAdd(file, 0))
                Notify(nameof(FilesCount));
        }

        internal void RemoveFile(MediaFileVm file)
        {
            if (files.TryRemove(file, out _))
                Notify(nameof(FilesCount));
        }
    }
}
