/*
 * Coordinates the music tab's genre, artist and album column helpers. A user pick in one column
 * widens the columns below it to All, resyncs emptied columns and updates IsAllMusicSelected.
 * PassGenre, PassArtist and PassAlbum let files through according to each column's target.
 * ChangeSelection marks code-driven changes so the columns ignore the selection events they cause
 * themselves. ConvertFilesForSelection maps selected files onto the tab's visible tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;

namespace MediaManager.TabMusic
{
    public class MusicSelectionManager : SelectionManagerBase
    {
        public MusicSelectionManager(MusicTabVm musicTabVm) : base(musicTabVm)
        {
            GenresColumn = new ColumnSelectionHelper<GenreVm>(this);
            ArtistsColumn = new ColumnSelectionHelper<ArtistVm>(this);
            // An album column with nothing targeted passes no files, while empty genre and artist
            // columns pass all.
            AlbumsColumn = new ColumnSelectionHelper<AlbumVm>(this) { PassOnEmptyTarget = false };

            // Only the changing event is hooked, so these cascades finish before SelectionChanged
            // is raised.
            GenresColumn.AfterSelectionChangingByUser(OnGenresSelectionChangedByUser);
            ArtistsColumn.AfterSelectionChangingByUser(OnArtistsSelectionChangedByUser);
            AlbumsColumn.AfterSelectionChangingByUser(OnAlbumsSelectionChangedByUser);
        }

        public ColumnSelectionHelper<GenreVm> GenresColumn { get; }
        public ColumnSelectionHelper<ArtistVm> ArtistsColumn { get; }
        public ColumnSelectionHelper<AlbumVm> AlbumsColumn { get; }

        /// <summary>
        /// A new genre choice widens artists and albums to All, since older picks may not exist in
        /// the new genre. All genres keep the artists, which are all in them.
        /// </summary>
        private void OnGenresSelectionChangedByUser()
        {
            if (!GenresColumn.IsAllItemTargeted)
                ArtistsColumn.TargetAllItem();
            AlbumsColumn.TargetAllItem();
            CheckIfAllMusicSelected();
        }

        private void OnArtistsSelectionChangedByUser()
        {
            // If the user left the genre column empty, it is retargeted to All and its visible
            // list rebuilt to show the All group again.
            if (GenresColumn.SelectedItems.Count == 0)
            {
                GenresColumn.TargetAllItem();
                GenresColumn.UpdateRealSelection();
            }

            AlbumsColumn.TargetAllItem();
            CheckIfAllMusicSelected();
        }

        private void OnAlbumsSelectionChangedByUser()
        {
            // Both upper columns are refilled the same way when emptied, but the album target
            // itself is kept.
            if (GenresColumn.SelectedItems.Count == 0)
            {
                GenresColumn.TargetAllItem();
                GenresColumn.UpdateRealSelection();
            }

            if (ArtistsColumn.SelectedItems.Count == 0)
            {
                ArtistsColumn.TargetAllItem();
                ArtistsColumn.UpdateRealSelection();
            }

            CheckIfAllMusicSelected();
        }

        internal void UpdateAll()
        {
            // Only the genre column raises SelectionChanged here, inside ChangeSelection; all
            // three visible lists are then rebuilt.
            ChangeSelection(GenresColumn.NotifySelectionChanged);
            UpdateAllUpdateRealSelection();
        }

        /// <summary>
        /// True only when all three columns target All.
        /// </summary>
        private void CheckIfAllMusicSelected()
        {
            (TabVm as MusicTabVm).IsAllMusicSelected = GenresColumn.IsAllItemTargeted && ArtistsColumn.IsAllItemTargeted &&
                                                     AlbumsColumn.IsAllItemTargeted;
        }

        internal void ClearAll()
        {
            // Targets are cleared without rebuilding SelectedItems; UpdateAllUpdateRealSelection
            // must follow for the lists to match.
            GenresColumn.ClearTarget();
            ArtistsColumn.ClearTarget();
            AlbumsColumn.ClearTarget();
        }

        internal void UpdateAllUpdateRealSelection()
        {
            GenresColumn.UpdateRealSelection();
            ArtistsColumn.UpdateRealSelection();
            AlbumsColumn.UpdateRealSelection();
        }

        public bool PassGenre(MediaFileVm file)
        {
            return GenresColumn?.Pass(file.Genre) ?? false;
        }

        public bool PassArtist(MediaFileVm file)
        {
            return ArtistsColumn?.Pass(file.ArtistToUse) ?? false;
        }

        public bool PassAlbum(MediaFileVm file)
        {
            return AlbumsColumn?.Pass(file.Album) ?? false;
        }

        /// <summary>
        /// A counter, not a flag, so nested ChangeSelection calls stay marked until the outermost
        /// one ends. The columns also resync from the threads that update their views, so it is
        /// changed with Interlocked.
        /// </summary>
        private int changingSelectionCounter;

        internal bool IsChangingSelection => changingSelectionCounter > 0;

        internal void ChangeSelection(Action action)
        {
            // Incremented before the action and decremented in finally, so an exception still
            // leaves the count balanced.
            Interlocked.Increment(ref changingSelectionCounter);

            try
            {
                action();
            }
            finally
            {
                Interlocked.Decrement(ref changingSelectionCounter);
            }
        }

        protected override IEnumerable<object> ConvertFilesForSelection(DeviceVm device, IEnumerable<FileVm> files)
        {
            var visibleTracks = (TabVm as MusicTabVm).GetVisibleTracks(device);
            // A device without visible tracks yields an empty list.
            if (visibleTracks == null) return new List<object>();
            // Visible tracks are copied to a list once; the returned query itself is lazy and runs
            // only when enumerated.
            var mediaTracks = visibleTracks.OfType<MediaTrack>().ToList();

            // Files that are not MediaFileVm are dropped. Each remaining file maps to the first
            // visible track whose MediaFile equals it, or to null when none does.
            return files.OfType<MediaFileVm>()
                .Select(f => mediaTracks.FirstOrDefault(t => t.MediaFile == f));
        }
    }
}
