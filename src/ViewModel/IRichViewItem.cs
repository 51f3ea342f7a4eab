namespace MediaManager.ViewModel
{
    /// <summary>
    /// Marks a row of a rich track view: a group header, a track or a fixed custom item.
    /// </summary>
    public interface IRichViewItem
    {
    }
}
