// Stand-in for the host program's main-window tab switcher: there is no main window here; selecting a tab does nothing.
using ManagedInterfaces;

namespace TormeraGUI
{
    public class GUITabSelector
    {
        public static GUITabSelector Instance { get; } = new GUITabSelector();

        public void selectTab(TormeraTabViews tab)
        {
        }
    }
}
