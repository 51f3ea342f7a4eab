/*
 * Bridges post-processing calls into the media library: one wraps an imported file in a job for
 * the caller to run, one deletes library files by id, and one returns a wishlist session id,
 * creating the session on first use.
 */
namespace MediaManager
{
    using System.Collections.Generic;
    using System.Linq;

    using TormeraItems;

    using Jobs;

    /// <summary>
    /// <see cref="ManagedInterfaces.IMoInterfaceForPPQ"/>
    /// </summary>
    public class MoInterfaceForPPQ : ManagedInterfaces.IMoInterfaceForPPQ
    {
        /// <summary>
        /// See <see cref="ManagedInterfaces.IMoInterfaceForPPQ.addTormeraFileToMO"/>
        /// </summary>
        public PostProcessing.PPQJob addTormeraFileToMO(TormeraItemData itemData, ManagedTormeraItemState tormeraItem, List<int> duplicateFilesList)
        {
            // The job is only constructed here; nothing in this method runs it.
            return new ImportTormeraFileJob(itemData, tormeraItem, duplicateFilesList);
        }

        /// <summary>
        /// See <see cref="ManagedInterfaces.IMoInterfaceForPPQ.deleteTormeraFiles"/>
        /// </summary>
        public void deleteTormeraFiles(List<int> duplicateFilesList)
        {
            // Each id is found by a linear scan of MediaFiles; an id with no match yields null
            // from FirstOrDefault, and NotNull is applied before the array reaches the delete
            // call.
            var files = duplicateFilesList.Select(i => MoManager.Instance.DataProvider.MediaFiles.FirstOrDefault(f => f.Id == i)).NotNull().ToArray();
            MoManager.Instance.MusicOrganizer.DeleteFiles(files, true, true);
        }

        /// <summary>
        /// See <see cref="ManagedInterfaces.IMoInterfaceForPPQ.createWishlistSession"/>
        /// </summary>
        public int createWishlistSession(string wishlistName)
        {
            var data = MoManager.Instance.Data;
            var session = data.GetWishlistSession(wishlistName);
            // Reusing a session found by name means repeated calls with the same name return the
            // same id.
            if (session == null)
            {
                session = new Model.Session
                {
                    Name = wishlistName,
                    SourceType = SourceType.Wishlist
                };
                data.AddAndSave(session);
            }
            return session.Id;
        }
    }
}
