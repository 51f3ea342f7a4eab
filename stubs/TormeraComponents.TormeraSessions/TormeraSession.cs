// Stand-in for the host program's sign-in session: always the same signed-in stand-in account, whose share id the
// config stand-in (ManagedConfig.MediaManagerConfig.ShareId) holds; nothing signs in or out, so it never changes.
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
    /// The signed-in stand-in account.
    /// </summary>
    public class Account
    {
        public bool IsAnonymous => false;

        public string Username => "standin";
    }
}
