/*
 * A rule part that reports its validity and yields text per file.
 */
using MediaManager.Model;

namespace MediaManager.Reorganize
{
    public interface IRuleAttribute
    {
        bool IsValid { get; }
        string ErrorMessage { get; }

        string GetText(FileBase file);
    }
}
