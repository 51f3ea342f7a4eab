// Stand-in for the host program's sign-in session: always the anonymous account, and nothing ever changes it.
using System;

namespace TormeraComponents.TormeraSessions
{
    public class TormeraSession
    {
        public static TormeraSession Instance { get; } = new TormeraSession();

        /// <summary>
        /// Raised by the host when the session changes; the argument tells whether the account changed.
        /// Nobody signs in here, so it is never raised.
        /// </summary>
        public event Action<bool> TormeraSessionChanged;

        public Account CurrentAccount { get; } = new Account();
    }

    /// <summary>
    /// The anonymous account: no user name.
    /// </summary>
    public class Account
    {
        public bool IsAnonymous => true;

        public string Username => string.Empty;
    }
}
