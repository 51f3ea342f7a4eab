// Stand-in for the host program's user-data events under their other name; see AudialsComponents.UserDataEvents.
namespace TormeraComponents
{
    public class UserDataEvents : AudialsComponents.UserDataEvents
    {
    }
}
