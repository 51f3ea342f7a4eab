// Stand-in for the host program's player: it plays nothing, so every request to play reports false.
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
            return false;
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
