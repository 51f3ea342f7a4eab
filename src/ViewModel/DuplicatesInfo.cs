using System.Linq;
using ManagedInterfaces;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// The duplicates of a track: how many other versions of the song there are, and whether they
    /// are shown.
    /// </summary>
    public class DuplicatesInfo : BindableObject
    {
        private readonly TrackItem trackItem;

        internal DuplicatesInfo(TrackItem trackItem)
        {
            this.trackItem = trackItem;
        }

        /// <summary>
        /// The number of versions besides the one shown.
        /// </summary>
        public int DuplicatesCount => System.Math.Max(0, trackItem.MediaFiles.Count - 1);

        public bool HasDuplicates => DuplicatesCount > 0;

        /// <summary>
        /// True while the track lists all its versions for editing.
        /// </summary>
        public bool IsInEditMode => trackItem.IsInEditDuplicatesMode;

        /// <summary>
        /// True when every version is marked visible. Hiding keeps the version shown for the track
        /// visible and marks the others invisible, so they can be deleted together later; the
        /// change is saved to the store.
        /// </summary>
        public bool IsVisible
        {
            get { return trackItem.MediaFiles.All(f => f.Entity.IsDuplicateVisible); }
            set
            {
                var mainFile = trackItem.MainFile;
                var changed = trackItem.MediaFiles
                    .Where(f => f.Entity.IsDuplicateVisible != (value || f == mainFile))
                    .ToList();
                if (changed.Count == 0)
                    return;

                changed.ForEach(f => f.Entity.IsDuplicateVisible = value || f == mainFile);
                Messenger.Default.Send(
                    new DataUpdateMessage(changed.Select(f => (EntityBase)f.Entity).ToArray()) { UpdateVms = false, SaveToDataBase = DataUpdateMessage.SaveMode.Soon },
                    MessengerTokens.DataUpdate);
                Notify(nameof(IsVisible));
            }
        }

        internal void NotifyChanged()
        {
            Notify(string.Empty);
        }
    }
}
