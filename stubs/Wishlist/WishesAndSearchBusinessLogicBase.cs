// Stand-in for the host's wishlist-and-search module: there is no wishlist here, so wishes are not kept and nothing is selected.
using System.Collections.Generic;

namespace Wishlist
{
    public abstract class WishesAndSearchBusinessLogicBase
    {
        /// <summary>
        /// The host's music search, which is the only wishes-and-search module here.
        /// </summary>
        public static WishesAndSearchBusinessLogicBase Instance { get; } = new SearchMusic.SearchMusicBusinessLogic();

        /// <summary>
        /// Shows the artist in the host's search page; there is no such page here.
        /// </summary>
        public virtual void selectArtistInLoad(string artistName, string artistUid)
        {
        }

        /// <summary>
        /// Adds the wishes to the user's wishlist or removes them; without a wishlist nothing is
        /// kept.
        /// </summary>
        public virtual void executeWishOperation(List<BaseWish> wishes, WishOperation wishOperation)
        {
        }
    }

    public enum SearchTabType
    {
        Overview,
        DirTree,
        Artist,
        Track
    }
}
