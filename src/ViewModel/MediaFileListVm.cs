using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of a media file shown in the list of the movies/audiobooks/other tab.
    /// </summary>
    public class MediaFileListVm : MediaFileVm
    {
        public MediaFileListVm(MediaFile file, DataVm dataVm)
            : base(file, dataVm)
        {
        }
    }
}
