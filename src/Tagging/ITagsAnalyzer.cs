/*
 * Reads, saves and clears file tags. The Safe variants work on a file path, and the read variant
 * takes a flag for keeping tags already present.
 */
using MediaManager.IO;
using MediaManager.Model;

namespace MediaManager.Tagging
{
    public interface ITagsAnalyzer
    {
        TagsCollection ReadTags(IFileInfo fileInfo);
        void SaveTags(MediaFile mediaFile, TagsCollection tags);
        void SafeReadTags(string filePath, TagsCollection tags, bool keepExistingTags);
        void SafeSaveTags(string filePath, TagsCollection tags);

        void ClearTags(string filePath);
    }
}
