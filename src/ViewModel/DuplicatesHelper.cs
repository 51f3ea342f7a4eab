using System;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// What makes two media files versions of the same song.
    /// </summary>
    public static class DuplicatesHelper
    {
        /// <summary>
        /// The id that ties a file to a search result: a search result's own clip id, or for a file
        /// made from a search result the id of that result. Null when there is none.
        /// </summary>
        public static string GetSearchResultUid(MediaFile mediaFile)
        {
            if (mediaFile == null)
                return null;
            if (mediaFile.IsSearchResult)
                return string.IsNullOrEmpty(mediaFile.ClipUid) ? null : mediaFile.ClipUid;
            return mediaFile.SearchLinkId > 0 ? mediaFile.SearchLinkId.ToString() : null;
        }

        /// <summary>
        /// Audio or video, the normalized artist to use and the normalized pure title; null for a
        /// file without a title, which has no duplicates.
        /// </summary>
        internal static object GetDuplicatesKey(MediaFile mediaFile)
        {
            if (mediaFile?.NormalizedPureTitle == null)
                return null;
            return Tuple.Create(mediaFile.IsVideo, mediaFile.NormalizedArtistToUse, mediaFile.NormalizedPureTitle);
        }
    }
}
