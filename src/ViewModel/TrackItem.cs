using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using GalaSoft.MvvmLight.Messaging;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// One song of a track list together with all its versions (duplicates). Normally the song is
    /// shown as one track, the best version; in edit-duplicates mode it is shown as a header, one
    /// track per version (versions with the same content hash next to each other, the groups
    /// parted by separators) and a close button.
    /// </summary>
    public class TrackItem : BindableObject, IComparable<TrackItem>
    {
        private readonly object key;
        private readonly MediaTrack ownerTrack;
        private readonly List<MediaFileVm> mediaFiles = new List<MediaFileVm>();
        private MediaTrack[] tracks = new MediaTrack[0];
        private bool isInEditDuplicatesMode;

        /// <summary>
        /// A song of a duplicates collection; its versions are added by the collection.
        /// </summary>
        internal TrackItem(object key)
        {
            this.key = key;
            DuplicatesInfo = new DuplicatesInfo(this);
        }

        /// <summary>
        /// The song of a single track that is not part of a duplicates collection; its only version
        /// is the track's file.
        /// </summary>
        internal TrackItem(MediaTrack ownerTrack)
        {
            this.ownerTrack = ownerTrack;
            tracks = new[] { ownerTrack };
            DuplicatesInfo = new DuplicatesInfo(this);
        }

        /// <summary>
        /// Token of the message sent with the item when it enters or leaves edit-duplicates mode.
        /// </summary>
        public static object DuplicatesModeToken { get; } = new object();

        /// <summary>
        /// Every version of the song, the best one first.
        /// </summary>
        public IReadOnlyList<MediaFileVm> MediaFiles
        {
            get
            {
                if (ownerTrack != null)
                    return ownerTrack.MediaFile != null ? new[] { ownerTrack.MediaFile } : new MediaFileVm[0];
                lock (mediaFiles)
                {
                    return mediaFiles.ToArray();
                }
            }
        }

        internal object Key => key;

        /// <summary>
        /// The version shown for the song.
        /// </summary>
        public MediaFileVm MainFile => MediaFiles.FirstOrDefault();

        /// <summary>
        /// The rows that show the song now.
        /// </summary>
        public IEnumerable<MediaTrack> Tracks => tracks;

        public DuplicatesInfo DuplicatesInfo { get; }

        public ArtistVm Artist => MainFile?.ArtistToUse;

        public string PureTitle => MainFile?.Entity.PureTitle;

        /// <summary>
        /// When the newest version was added.
        /// </summary>
        public DateTime MostRecentAddedTime => MediaFiles.Select(f => f.Entity.AddedTime).DefaultIfEmpty(DateTime.MinValue).Max();

        /// <summary>
        /// Switching rebuilds the rows and announces the item with <see cref="DuplicatesModeToken"/>,
        /// so the track views replace its rows.
        /// </summary>
        public bool IsInEditDuplicatesMode
        {
            get { return isInEditDuplicatesMode; }
            set
            {
                if (ownerTrack != null || !SetAndNotify(ref isInEditDuplicatesMode, value))
                    return;
                RecreateTracks();
                DuplicatesInfo.NotifyChanged();
                Messenger.Default.Send(this, DuplicatesModeToken);
            }
        }

        /// <summary>
        /// Builds the rows anew from the current versions and mode.
        /// </summary>
        public void RecreateTracks()
        {
            if (ownerTrack != null)
                return;

            var files = MediaFiles;
            var newTracks = new List<MediaTrack>();
            if (files.Count > 0)
            {
                if (isInEditDuplicatesMode)
                {
                    // Header, separators and close button carry the shown version too, so the
                    // track views put them into the song's group.
                    newTracks.Add(new TrackItem_Header(this) { MediaFile = files[0] });
                    var hashGroups = files.GroupBy(f => (object)f.Entity.Hash ?? f).ToList();
                    for (int i = 0; i < hashGroups.Count; i++)
                    {
                        if (i > 0)
                            newTracks.Add(new TrackItem_HashGroupSeparator(this) { MediaFile = files[0] });
                        newTracks.AddRange(hashGroups[i].Select(f => new MediaTrack(this) { MediaFile = f }));
                    }
                    newTracks.Add(new TrackItem_CloseButton(this) { MediaFile = files[0] });
                }
                else
                {
                    newTracks.Add(new MediaTrack(this) { MediaFile = files[0] });
                }
            }

            for (int i = 0; i < newTracks.Count; i++)
                newTracks[i].OrderInItem = i;
            tracks = newTracks.ToArray();
        }

        internal void AddFile(MediaFileVm file)
        {
            lock (mediaFiles)
            {
                mediaFiles.Add(file);
                mediaFiles.Sort(CompareMediaFiles);
            }
        }

        internal bool RemoveFile(MediaFileVm file)
        {
            lock (mediaFiles)
            {
                return mediaFiles.Remove(file);
            }
        }

        /// <summary>
        /// Songs in order of artist to use, then title; missing values come last.
        /// </summary>
        public int CompareTo(TrackItem other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            if (other == null)
                return -1;

            var result = ComparerHelper.CompareDefaultLast(this, other, t => t.Artist?.Entity.NormalizedName);
            if (result == 0)
                result = ComparerHelper.CompareDefaultLast(this, other, t => t.PureTitle);
            if (result == 0)
                result = CompareMediaFiles(MainFile, other.MainFile);
            return result;
        }

        /// <summary>
        /// Rows of this item keep the order they were built in; rows of different items follow
        /// the items' order.
        /// </summary>
        public int CompareMediaTracks(MediaTrack x, MediaTrack y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x?.TrackItem == y?.TrackItem)
                return (x?.OrderInItem ?? 0).CompareTo(y?.OrderInItem ?? 0);

            var result = x?.TrackItem?.CompareTo(y?.TrackItem) ?? 1;
            return result != 0 ? result : CompareMediaFiles(x?.MediaFile, y?.MediaFile);
        }

        /// <summary>
        /// The better version first: visible before invisible, then the higher quality score, then
        /// the newer one, then by file name.
        /// </summary>
        public static int CompareMediaFiles(MediaFileVm x, MediaFileVm y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            var nullCompare = ComparerHelper.CompareForNull(x, y);
            if (nullCompare != null)
                return nullCompare.Value;

            var result = y.Entity.IsDuplicateVisible.CompareTo(x.Entity.IsDuplicateVisible);
            if (result == 0)
                result = y.Entity.QualityScore.CompareTo(x.Entity.QualityScore);
            if (result == 0)
                result = y.Entity.AddedTime.CompareTo(x.Entity.AddedTime);
            if (result == 0)
                result = FileVm.FileNameComparer.Compare(x, y);
            return result;
        }

        /// <summary>
        /// Items of different track views that stand for the same song are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            return key != null && obj is TrackItem other && Equals(key, other.key);
        }

        public override int GetHashCode()
        {
            return key?.GetHashCode() ?? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return PureTitle;
        }
    }
}
