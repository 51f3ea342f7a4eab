// Stand-in for the host program's description of a recording handed to the module by the post-processing queue.
namespace TormeraItems
{
    public class TormeraItemData : AudialsItems.AudialsItemData
    {
        public string tormeraID { get; set; }

        /// <summary>Where the finished file lies now.</summary>
        public string currentFilePath { get; set; }

        /// <summary>The name the queue shows for the item.</summary>
        public string DescriptionInPPQ { get; set; }

        /// <summary>The module's recording session the item belongs to.</summary>
        public int sessionID { get; set; }

        /// <summary>Id of the device the file should go to.</summary>
        public string TargetDeviceId { get; set; }
    }
}
