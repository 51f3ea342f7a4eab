namespace MediaManager.ViewModel
{
    /// <summary>
    /// A selectable item of the media views (a category, a group) that decides which media files
    /// it lets through.
    /// </summary>
    public interface IMediaFilesFilter : IFilesProvider
    {
        /// <summary>
        /// True when the media file belongs to this item.
        /// </summary>
        bool Pass(MediaFileVm file);
    }
}
