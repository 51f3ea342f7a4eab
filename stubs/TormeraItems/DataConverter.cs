// Stand-in for the host program's converter between item source kinds and the numbers the server stores.
namespace TormeraItems
{
    public static class DataConverter
    {
        public static MediaManager.SourceType IntToSourceType(int value)
        {
            return (MediaManager.SourceType)value;
        }

        public static int SourceTypeToInt(MediaManager.SourceType sourceType)
        {
            return (int)sourceType;
        }
    }
}
