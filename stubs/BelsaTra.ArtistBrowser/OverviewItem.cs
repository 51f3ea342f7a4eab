// Stand-in for the host artist browser's overview tiles (tracks, albums, artists, playlists); the module derives its own tiles from them.
using System;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace BelsaTra.ArtistBrowser
{
    public enum OverviewTypes
    {
        Track,
        Album,
        Artist,
        Playlist
    }

    /// <summary>
    /// A tile that can be expanded to show its tracks.
    /// </summary>
    public interface IOverviewParent
    {
        ObservableCollectionWithLimit<OverviewTrackItem> Children { get; }
    }

    public abstract class OverviewItem : BindableObject
    {
        protected OverviewItem(object source)
        {
            Source = source;
        }

        /// <summary>
        /// The object the tile shows.
        /// </summary>
        public object Source { get; }

        public string Uid { get; set; }
        public string Title { get; set; }
        public OverviewTypes ItemType { get; set; }

        /// <summary>
        /// The data the player and the properties use; the derived tiles supply it.
        /// </summary>
        public abstract TormeraItems.ItemDisplayData getDisplayItem();

        /// <summary>
        /// Tiles of one kind are equal when they show the same object, so a tile made again for it
        /// finds the one shown.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is OverviewItem other && other.GetType() == GetType() && Equals(other.Source, Source);
        }

        public override int GetHashCode()
        {
            return Source?.GetHashCode() ?? 0;
        }
    }

    public abstract class OverviewTrackItem : OverviewItem
    {
        private string coverPath;

        protected OverviewTrackItem(object source) : base(source)
        {
        }

        public string TrackNr { get; set; }
        public string Artist { get; set; }
        public TimeSpan Duration { get; set; }
        public string PluginName { get; set; }
        public bool IsVideo { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsExpanded { get; set; }
        public bool HasChildren { get; set; }
        public bool IsChild { get; set; }
        public bool IsSeparator { get; set; }

        public virtual string CoverPath
        {
            get { return coverPath; }
            protected set { coverPath = value; }
        }
    }

    public abstract class OverviewAlbumItem : OverviewItem, IOverviewParent
    {
        protected OverviewAlbumItem(object source) : base(source)
        {
        }

        public int Year { get; set; }

        /// <summary>
        /// The counts shown on the tile.
        /// </summary>
        public object CountInfo { get; set; }

        public abstract object CoverPath { get; }

        public ObservableCollectionWithLimit<OverviewTrackItem> Children { get; } = new ObservableCollectionWithLimit<OverviewTrackItem>();
    }

    public abstract class OverviewArtistItem : OverviewItem
    {
        protected OverviewArtistItem(object source) : base(source)
        {
        }

        public string Name { get; set; }

        public abstract string CoverPath { get; }
    }

    public abstract class OverviewPlaylistItem : OverviewItem, IOverviewParent
    {
        protected OverviewPlaylistItem(object source) : base(source)
        {
        }

        public int Year { get; set; }
        public object CountInfo { get; set; }
        public object CoverPath { get; set; }

        public ObservableCollectionWithLimit<OverviewTrackItem> Children { get; } = new ObservableCollectionWithLimit<OverviewTrackItem>();
    }
}
