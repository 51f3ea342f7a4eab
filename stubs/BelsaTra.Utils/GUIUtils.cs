// Stand-in for the maker's GUI helpers: string resources are not available here, so each resource is its key.
namespace BelsaTra.Utils
{
    public static class GUIUtils
    {
        /// <summary>
        /// Returns the text of the string resource; here that is the key itself.
        /// </summary>
        public static string GetStringResource(this string key)
        {
            return key;
        }
    }
}
