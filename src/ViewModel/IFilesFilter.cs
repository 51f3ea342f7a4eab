namespace MediaManager.ViewModel
{
    /// <summary>
    /// A selectable item of the file browser (a directory, a collection) that decides which files
    /// it lets through.
    /// </summary>
    public interface IFilesFilter : IFilesProvider
    {
        /// <summary>
        /// True when the file belongs to this item.
        /// </summary>
        bool Pass(FileVm file);
    }
}
