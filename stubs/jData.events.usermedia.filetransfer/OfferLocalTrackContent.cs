// Stand-in for the host program's server event asking a device to offer one of its tracks.
using jData.events;

namespace jData.events.usermedia.filetransfer
{
    /// <summary>
    /// The server asks a device to offer one of its tracks, directly or through a transfer server.
    /// </summary>
    public class OfferLocalTrackContent : AudialsAPIEventBase
    {
        public string deviceId { get; set; }
        public string trackId { get; set; }
        public string transferId { get; set; }
        public string transferServer { get; set; }
        public bool localTransfer { get; set; }
    }
}
