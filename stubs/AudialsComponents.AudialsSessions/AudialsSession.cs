// Stand-in for the host program's server session: always the signed-in stand-in account of
// TormeraComponents.TormeraSessions.TormeraSession, and nothing ever changes it. Its server requests go to the server
// stand-in (AudialsServerBaseAPI) and fail there the way the calling code handles.
namespace AudialsComponents.AudialsSessions
{
    public class AudialsSession
    {
        public static AudialsSession Instance { get; } = new AudialsSession();

        public Account CurrentAccount { get; } = new Account();
    }

    /// <summary>
    /// The signed-in stand-in account.
    /// </summary>
    public class Account
    {
        public bool IsAnonymous => false;
    }
}
