// Stand-in for the host program's login manager: no one logs in here, so the account never changes.
using System;

namespace TormeraComponents.TormeraAccess
{
    public class TormeraLoginManager
    {
        public static TormeraLoginManager Instance { get; } = new TormeraLoginManager();

        /// <summary>
        /// Raised by the host after a login or logout; the argument tells whether synchronized data is kept.
        /// Never raised here.
        /// </summary>
        public event Action<bool> TormeraAccountChanged;
    }
}
