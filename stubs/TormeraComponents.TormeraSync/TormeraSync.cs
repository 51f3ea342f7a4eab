// Stand-in for the host program's synchronisation with the user's account; no account server is reached here, so nothing is synchronised.
namespace TormeraComponents.TormeraSync
{
    public class TormeraSync
    {
        private static readonly TormeraSync instance = new TormeraSync();

        public static TormeraSync Instance()
        {
            return instance;
        }

        /// <summary>
        /// The synchronised playlists.
        /// </summary>
        public ISyncCollection Playlists { get; } = new SyncCollection();

        private class SyncCollection : ISyncCollection
        {
            public void Synchronize()
            {
            }
        }
    }

    /// <summary>
    /// A collection kept in step with the user's account.
    /// </summary>
    public interface ISyncCollection
    {
        /// <summary>
        /// Sends local changes to the account.
        /// </summary>
        void Synchronize();
    }
}
