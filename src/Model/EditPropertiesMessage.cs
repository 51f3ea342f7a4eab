using MediaManager.ItemDisplay;
using MediaManager.Tagging;

namespace MediaManager.Model
{
    /// <summary>
    /// Asks for the properties editor to be opened for an item, optionally with tags already
    /// edited and a media type to apply.
    /// </summary>
    public class EditPropertiesMessage
    {
        public EditPropertiesMessage(MoItemDisplayData itemDisplayData, TagsCollection editedTags, MediaTypes? mediaType)
        {
            ItemDisplayData = itemDisplayData;
            EditedTags = editedTags;
            MediaType = mediaType;
        }

        public MoItemDisplayData ItemDisplayData { get; }

        public TagsCollection EditedTags { get; }

        public MediaTypes? MediaType { get; }
    }
}
