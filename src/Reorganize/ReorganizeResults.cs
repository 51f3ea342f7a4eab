/*
 * Outcome of a reorganize run: nothing changed, success or failure.
 */
namespace MediaManager.Reorganize
{
    public enum ReorganizeResults
    {
        NothingChanged,
        Success,
        Fail,
    }
}
