// Stand-in for the host's favorites module: the user's lists of favorite artists; the stand-in account here has none.
using System.Collections.Generic;

namespace TormeraComponents.Favorites
{
    public class FavoritesBusinessLogic
    {
        public static FavoritesBusinessLogic Instance { get; } = new FavoritesBusinessLogic();

        public FavoritesDataModel DataModel { get; } = new FavoritesDataModel();
    }

    public class FavoritesDataModel
    {
        public List<FavList> AllFavLists { get; } = new List<FavList>();
    }

    public class FavList
    {
        public string Uid { get; set; }
        public FavListEntries Favorites { get; } = new FavListEntries();
    }

    /// <summary>
    /// The uids of the artists in one favorites list.
    /// </summary>
    public class FavListEntries
    {
        private readonly HashSet<string> uids = new HashSet<string>();

        public bool IsFavorite(string uid)
        {
            return uid != null && uids.Contains(uid);
        }
    }
}
