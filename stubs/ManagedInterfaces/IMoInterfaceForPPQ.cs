// Stand-in for the host program's interface through which its post-processing queue hands finished recordings to the module.
using System.Collections.Generic;
using TormeraItems;

namespace ManagedInterfaces
{
    public interface IMoInterfaceForPPQ
    {
        /// <summary>
        /// Creates the job that imports a finished recording; the queue decides when it runs.
        /// </summary>
        PostProcessing.PPQJob addTormeraFileToMO(TormeraItemData itemData, ManagedTormeraItemState tormeraItem, List<int> duplicateFilesList);

        /// <summary>
        /// Deletes the files with the given ids.
        /// </summary>
        void deleteTormeraFiles(List<int> duplicateFilesList);

        /// <summary>
        /// Returns the id of the session that holds the recordings of a wishlist.
        /// </summary>
        int createWishlistSession(string wishlistName);
    }
}
