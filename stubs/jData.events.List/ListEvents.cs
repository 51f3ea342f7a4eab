// Stand-in for the host program's server events that edit a list: items inserted, deleted or replaced.
using System.Collections.Generic;

namespace jData.events.List
{
    public class InsertItems : AudialsAPIEventBase
    {
        public List<object> data { get; set; } = new List<object>();
    }

    public class DeleteItems : AudialsAPIEventBase
    {
        /// <summary>Ids of the deleted items.</summary>
        public List<int> target { get; set; } = new List<int>();
    }

    public class ReplaceItems : AudialsAPIEventBase
    {
        public List<object> data { get; set; } = new List<object>();
    }
}
