// Stand-in for the host's display item (the data its item panel shows for the selected item) and for the interface of the items that supply one.
using ManagedInterfaces;

namespace TormeraItems
{
    public class ItemDisplayData : BindableObject
    {
        private bool isPlaying;

        /// <summary>
        /// Set by the player while the item plays.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set { SetAndNotify(ref isPlaying, value, nameof(IsPlaying)); }
        }

        /// <summary>
        /// An item that is not playing can be started.
        /// </summary>
        public virtual bool CanStartPlay => !IsPlaying;
    }

    public interface IItemDisplayDataProvider
    {
        ItemDisplayData getDisplayItem();
    }
}
