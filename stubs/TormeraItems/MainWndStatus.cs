// Stand-in for the host program's main-window state: there is no main window here; it is taken to show the overview tab.
using ManagedInterfaces;

namespace TormeraItems
{
    public class MainWndStatus
    {
        public static MainWndStatus Instance { get; } = new MainWndStatus();

        public TormeraTabViews CurrentTabSelection => TormeraTabViews.tabOverview;
    }
}
