// Stand-in for the host program's server events (only the ones the module handles).
namespace jData.events
{
    public abstract class AudialsAPIEventBase
    {
    }

    /// <summary>
    /// The server asks for all local tracks of a device.
    /// </summary>
    public class GetAllLocalTracks : AudialsAPIEventBase
    {
        public string deviceId { get; set; }
    }
}
