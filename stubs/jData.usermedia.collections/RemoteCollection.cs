// Stand-in for the host program's server records of the user's remote collections.
using System.Collections.Generic;

namespace jData.usermedia.collections
{
    public class RemoteCollection
    {
        public int itemID { get; set; }
        public string deviceID { get; set; }
        public string name { get; set; }
        public IndexStates indexState { get; set; }
    }

    /// <summary>
    /// A collection on another of the user's computers.
    /// </summary>
    public class AnywhereCollection : RemoteCollection
    {
        public DeviceStates deviceState { get; set; }
    }

    /// <summary>
    /// A collection kept by a cloud service.
    /// </summary>
    public class CloudCollection : RemoteCollection
    {
    }

    /// <summary>
    /// The server's list of collections with the revision it belongs to.
    /// </summary>
    public class RemoteCollectionsResultSet
    {
        public string resource { get; set; }
        public long revision { get; set; }
        public List<RemoteCollection> data { get; set; }
    }

    public enum IndexStates
    {
        outdated,
        uptodate
    }

    public enum DeviceStates
    {
        offline,
        online
    }
}
