// Stand-in for the host program's item display panel: there is no panel here, so no item is displayed.
using TormeraItems;

namespace AudialsItems
{
    public class GlobalItemDisplayDataModel
    {
        protected GlobalItemDisplayDataModel()
        {
        }

        public static GlobalItemDisplayDataModel Instance { get; } = new GlobalItemDisplayDataModel();

        /// <summary>
        /// Whether the panel shows its tag editor.
        /// </summary>
        public bool IsEditMode { get; set; }

        /// <summary>
        /// The item the panel shows; null, since there is no panel.
        /// </summary>
        public ItemDisplayData CurrentDisplayItem => null;
    }
}
