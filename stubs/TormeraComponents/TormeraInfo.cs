// Stand-in for the host program's product information: an unlicensed (freeware) copy without the extra program parts.
namespace TormeraComponents
{
    public class TormeraInfo
    {
        public static TormeraInfo Instance { get; } = new TormeraInfo();

        /// <summary>
        /// No licence is present here, so the freeware limits apply.
        /// </summary>
        public bool IsTormeraFreeware => true;

        public bool IsTormeraOneProductOrSubproduct => false;

        /// <summary>
        /// Whether the host shows its own music tab; it has none here.
        /// </summary>
        public bool HasMyMusic => false;

        /// <summary>
        /// The last error the module reported to the host.
        /// </summary>
        public TormeraErrorType CurrentError { get; set; }

        public enum TormeraErrorType
        {
            None,
            DrivingBackError
        }
    }
}
