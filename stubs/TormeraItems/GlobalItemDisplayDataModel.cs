// Stand-in for the host program's item display panel under its other name; see AudialsItems.GlobalItemDisplayDataModel.
namespace TormeraItems
{
    public class GlobalItemDisplayDataModel : AudialsItems.GlobalItemDisplayDataModel
    {
    }
}
