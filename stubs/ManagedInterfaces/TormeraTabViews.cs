// Stand-in for the host program's list of main-window tabs (only the ones the module selects).
namespace ManagedInterfaces
{
    public enum TormeraTabViews
    {
        tabOverview,
        Music,
        ConvertFilesTab,
        tvMovieCategories
    }
}
