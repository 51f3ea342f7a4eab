// Stand-in for the host program's item source kinds: they are the module's own MediaManager.SourceType values, named here
// the way the host names them.
namespace TormeraItems
{
    public static class SourceType
    {
        public const MediaManager.SourceType WishList = MediaManager.SourceType.Wishlist;
    }
}
