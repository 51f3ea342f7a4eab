// Stand-in for the host program's title helper: splits a trailing bracketed part such as "(Live)" off a title.
namespace AudialsComponents
{
    public static class MediaFileUtils
    {
        /// <summary>
        /// Returns the last bracketed part at the end of title ("Song (Live)" gives "(Live)") and sets
        /// pureTitle to the rest; without one the suffix is empty and pureTitle is the title.
        /// </summary>
        public static string GetSuffix(string title, out string pureTitle)
        {
            pureTitle = title;
            var text = title?.TrimEnd();
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            char close = text[text.Length - 1];
            char open = close == ')' ? '(' : close == ']' ? '[' : '\0';
            if (open == '\0')
                return string.Empty;

            int depth = 0;
            for (int i = text.Length - 1; i >= 0; i--)
            {
                if (text[i] == close)
                    depth++;
                else if (text[i] == open && --depth == 0)
                {
                    var rest = text.Substring(0, i).TrimEnd();
                    // A title that is only a bracketed part keeps it as its title.
                    if (rest.Length == 0)
                        return string.Empty;
                    pureTitle = rest;
                    return text.Substring(i);
                }
            }
            return string.Empty;
        }
    }
}
