/*
 * A rule element that uses no file data: it gives a backslash when it separates folders, otherwise
 * empty text, and is always valid.
 */
using MediaManager.Model;


namespace MediaManager.Reorganize
{
    public class SeparatorAttribute : IRuleAttribute
    {
        public SeparatorAttribute(bool isDirectorySeparator)
        {
            IsDirectorySeparator = isDirectorySeparator;
        }

        public bool IsDirectorySeparator { get; }
        public bool IsValid => true;

        public string ErrorMessage => null;

        public string GetText(FileBase file) => IsDirectorySeparator ? @"\" : "";
    }
}
