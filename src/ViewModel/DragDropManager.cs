namespace MediaManager.ViewModel
{
    /// <summary>
    /// Shared place of the drag and drop of files between the module's views; the module creates
    /// one and keeps it for its lifetime.
    /// </summary>
    public class DragDropManager
    {
    }
}
