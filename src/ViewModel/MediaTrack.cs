using System.Collections.Generic;
using ManagedInterfaces;
using MediaManager.ItemDisplay;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// One row of a track list: a version of a song, or a header, separator or close row of a song
    /// in edit-duplicates mode.
    /// </summary>
    public class MediaTrack : BindableObject, IRichViewItem, ICustomItemDisplayDataProvider, IFilesProvider
    {
        private TrackItem trackItem;
        private MediaFileVm mediaFile;
        private MoItemDisplayData itemDisplayData;

        /// <summary>
        /// A track of its own; its song has the track's file as only version.
        /// </summary>
        public MediaTrack()
        {
        }

        /// <summary>
        /// A row of the given song.
        /// </summary>
        internal MediaTrack(TrackItem trackItem)
        {
            this.trackItem = trackItem;
        }

        /// <summary>
        /// The file shown in this row; null for rows without a file.
        /// </summary>
        public MediaFileVm MediaFile
        {
            get { return mediaFile; }
            set
            {
                if (mediaFile == value)
                    return;
                mediaFile = value;
                itemDisplayData = null;
                Notify(nameof(MediaFile));
            }
        }

        /// <summary>
        /// The song this row belongs to.
        /// </summary>
        public TrackItem TrackItem => trackItem ?? (trackItem = new TrackItem(this));

        public DuplicatesInfo DuplicatesInfo => TrackItem.DuplicatesInfo;

        /// <summary>
        /// True when the song has other versions besides this one.
        /// </summary>
        public bool WithDuplicates => TrackItem.MediaFiles.Count > 1;

        public string PluginName => MediaFile?.PluginName;

        /// <summary>
        /// Position of the row among the rows of its song.
        /// </summary>
        internal int OrderInItem { get; set; }

        /// <summary>
        /// Display data of the row's file (a single file, not a group), built on first read.
        /// </summary>
        public MoItemDisplayData ItemDisplayData =>
            itemDisplayData ?? (MediaFile == null ? null : itemDisplayData = ItemDisplayFactory.New(new FileVm[] { MediaFile }));

        public IEnumerable<FileVm> Files => MediaFile != null ? new FileVm[] { MediaFile } : new FileVm[0];

        TormeraItems.ItemDisplayData TormeraItems.IItemDisplayDataProvider.getDisplayItem() => ItemDisplayData;

        public override string ToString()
        {
            return MediaFile?.ToString() ?? GetType().Name;
        }
    }
}
