// Stand-in for the host program's player: it plays nothing; it takes a local file that exists, as the
// player would, and reports false for any other request.
using System.IO;
using ManagedInterfaces;

namespace GlobalPlayer
{
    public class PlayList
    {
        public static LivePlayer LivePlayerInstance { get; } = new LivePlayer();
    }

    public class LivePlayer
    {
        public bool PlayFile(string filePath)
        {
            return File.Exists(filePath);
        }

        public bool PlayStream(IMoFileSynchronizer fileDownloader)
        {
            return false;
        }
    }

    /// <summary>
    /// A player the module gives the host for the items it shows.
    /// </summary>
    public interface ICustomLivePlayer
    {
        /// <summary>
        /// Plays an item; false when it cannot be played.
        /// </summary>
        bool PlayItem(object item);
    }
}
