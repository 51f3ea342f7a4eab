/*
 * Filter choice between all, recorded and not recorded items.
 */
namespace MediaManager.ViewModel
{
    public enum RecordedModes
    {
        All,
        Recorded,
        NotRecorded,
    }
}
