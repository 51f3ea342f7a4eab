using AudialsComponents;

namespace MediaManager.Model
{
    public static class TitleExtension
    {
        /// <summary>
        /// Splits a title into its pure title and its suffix, e.g. "Song (Live)" into "Song" and
        /// "(Live)"; returns the suffix.
        /// </summary>
        public static string GetSuffix(this string title, out string pureTitle)
        {
            return MediaFileUtils.GetSuffix(title, out pureTitle);
        }
    }
}
