// Stand-in for the host program's processing state of a recording in its post-processing queue.
namespace TormeraItems
{
    public class ManagedTormeraItemState : AudialsItems.ManagedAudialsItemState
    {
    }
}
