// Stand-in for the host program's processing state of a recording in its post-processing queue.
namespace AudialsItems
{
    public class ManagedAudialsItemState
    {
        private readonly MedialoadItem medialoadItem = new MedialoadItem();

        /// <summary>
        /// The queue entry the module reports the export result to.
        /// </summary>
        public MedialoadItem getMedialoadItem()
        {
            return medialoadItem;
        }
    }

    /// <summary>
    /// A queue entry of the host; it shows the export result in the host's queue, which is not shown here.
    /// </summary>
    public class MedialoadItem
    {
        public void CompletedExporting()
        {
        }

        public void setFailedExporting(string reason)
        {
        }
    }
}
