/*
 * Choices for picking among duplicates by recording date: oldest, best or newest.
 */
namespace MediaManager.ViewModel
{
    public enum DuplicatesRecodingDate
    {
        Oldest,
        Best,
        Newest,
    }
}
