// Stand-in for the host's notifier of wishlist changes: there is no wishlist here, so the listeners are never called.
using System.Collections.Generic;

namespace SearchMusic
{
    public class CurrentWishlistChangesNotifier
    {
        private readonly List<WishlistChangedListener> listeners = new List<WishlistChangedListener>();

        public static CurrentWishlistChangesNotifier Instance { get; } = new CurrentWishlistChangesNotifier();

        public void addWishlistChangesListener(WishlistChangedListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }
    }

    /// <summary>
    /// The listener the module registers for wishlist changes.
    /// </summary>
    public class WishlistChangedListener
    {
    }
}
