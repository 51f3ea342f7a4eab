// Stand-in for the host program's item display and player; it plays nothing, so stopping does nothing.
namespace TormeraComponents.ItemDisplayAndPlayer
{
    public class ItemDisplayAndPlayerBusinessLogic
    {
        public static ItemDisplayAndPlayerBusinessLogic Instance { get; } = new ItemDisplayAndPlayerBusinessLogic();

        public void Stop()
        {
        }
    }
}
