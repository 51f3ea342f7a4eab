/*
 * Marks a group item as the all-group, a normal group or other.
 */
namespace MediaManager.SpecializedCollections.Grouping
{
    public enum GroupItemType
    {
        All,
        Normal,
        Other,
    }

    public interface IGroupItem
    {
        GroupItemType Type { get; }
    }
}
