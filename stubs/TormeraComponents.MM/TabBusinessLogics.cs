// Stand-in for the host program's interfaces of the module's tabs, through which the host drives them.
using System.Collections.Generic;
using MediaManager.Model;
using MediaManager.ViewModel;
using SearchMusic;

namespace TormeraComponents.MM
{
    public interface IMusicTabBusinessLogic
    {
    }

    public interface IFileBrowserTabBusinessLogic
    {
    }

    public interface IMaeTabBusinessLogic
    {
        /// <summary>
        /// Shows the movies/audiobooks/other tab at a category.
        /// </summary>
        void BrowseToCategory(CategoryVm category);

        /// <summary>
        /// Shows the movies/audiobooks/other tab at a file.
        /// </summary>
        void BrowseToFile(MediaFileVm file);
    }

    public interface IPlaylistsTabBusinessLogic
    {
        /// <summary>
        /// Creates a playlist and returns its id.
        /// </summary>
        string CreateNewPlaylist(string name);

        /// <summary>
        /// Adds search results to the playlist with the given id.
        /// </summary>
        void AddToPlaylist(string playlistUid, IEnumerable<SearchResultData> searchResults);

        /// <summary>
        /// Removes entries from a playlist of the user.
        /// </summary>
        void RemoveFromPlaylist(UserPlaylist playlist, IEnumerable<PlaylistEntry> entries);
    }
}
