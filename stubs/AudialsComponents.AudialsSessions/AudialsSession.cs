// Stand-in for the host program's server session: always the anonymous account, and nothing ever changes it.
namespace AudialsComponents.AudialsSessions
{
    public class AudialsSession
    {
        public static AudialsSession Instance { get; } = new AudialsSession();

        public Account CurrentAccount { get; } = new Account();
    }

    /// <summary>
    /// The anonymous account.
    /// </summary>
    public class Account
    {
        public bool IsAnonymous => true;
    }
}
