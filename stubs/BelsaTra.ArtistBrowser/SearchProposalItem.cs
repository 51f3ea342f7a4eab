// Stand-in for the host artist browser's search proposals: the entries the user picks as the main item (an artist, a genre, a track, "my music", ...).
using System.Collections.Generic;
using MediaManager.ViewModel;
using ItemInfo = BelsaTra.ArtistBrowser.TormeraConcept_MultipleSelection.ItemInfo;

namespace BelsaTra.ArtistBrowser
{
    public enum SearchProposals
    {
        None,
        MyMusic,
        TopCharts,
        FavList
    }

    public abstract class SearchProposalItem
    {
        /// <summary>
        /// True when the proposal comes from the local library rather than from the server.
        /// </summary>
        public bool IsLocal { get; set; }

        public virtual SearchProposals SearchProposalType => SearchProposals.None;

        public abstract TormeraConcept getTormeraConcept();
    }

    public class ArtistProposal : SearchProposalItem
    {
        public ArtistProposal(string artistName, string artistUid)
        {
            ArtistName = artistName;
            ArtistUid = artistUid;
        }

        public string ArtistName { get; }
        public string ArtistUid { get; }

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_Artist(ArtistName, ArtistUid);

        public override string ToString() => $"Artist: {ArtistName}";
    }

    public class GenreProposal : SearchProposalItem
    {
        public GenreProposal(string uid, string name)
        {
            UId = uid;
            Name = name;
        }

        public string UId { get; }
        public string Name { get; }

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_Genre(Name, UId);

        public override string ToString() => $"Genre: {Name}";
    }

    public class ArtistTrackProposal : SearchProposalItem
    {
        public ArtistTrackProposal(MediaFileVm mediaFile)
        {
            MediaFile = mediaFile;
            ArtistName = mediaFile?.ArtistToUse?.Name;
            ArtistUid = mediaFile?.ArtistToUse?.Uid;
            TrackTitle = mediaFile?.Title;
        }

        public MediaFileVm MediaFile { get; }
        public string ArtistName { get; }
        public string ArtistUid { get; }
        public string TrackTitle { get; }

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_ArtistTrack(ArtistName, TrackTitle, MediaFile);

        public override string ToString() => $"Track: {ArtistName} - {TrackTitle}";
    }

    /// <summary>
    /// A track without an artist.
    /// </summary>
    public class TrackProposal : SearchProposalItem
    {
        public TrackProposal(MediaFileVm mediaFile)
        {
            MediaFile = mediaFile;
            TrackTitle = mediaFile?.Title;
        }

        public MediaFileVm MediaFile { get; }
        public string TrackTitle { get; }

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_Track(TrackTitle, MediaFile);

        public override string ToString() => $"Track: {TrackTitle}";
    }

    public class MultipleSelectionProposal : SearchProposalItem
    {
        public MultipleSelectionProposal(List<ItemInfo> genres, List<ItemInfo> artists)
        {
            Genres = genres;
            Artists = artists;
        }

        public List<ItemInfo> Genres { get; set; }
        public List<ItemInfo> Artists { get; set; }

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_MultipleSelection(Genres, Artists);

        public override string ToString() => $"Multiple selection: {Genres?.Count ?? 0} genres, {Artists?.Count ?? 0} artists";
    }

    /// <summary>
    /// The whole local library.
    /// </summary>
    public class SpecialProposal_MyMusic : SearchProposalItem
    {
        public override SearchProposals SearchProposalType => SearchProposals.MyMusic;

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_SearchSpecial(SearchProposals.MyMusic);

        /// <summary>
        /// The uid of the temporary list built from the local library.
        /// </summary>
        public string getMainItemUid()
        {
            return nameof(SearchProposals.MyMusic);
        }

        public override string ToString() => "My music";
    }

    public class SpecialProposal_TopCharts : SearchProposalItem
    {
        public override SearchProposals SearchProposalType => SearchProposals.TopCharts;

        public override TormeraConcept getTormeraConcept() => new TormeraConcept_SearchSpecial(SearchProposals.TopCharts);

        public override string ToString() => "Top charts";
    }

    /// <summary>
    /// Proposals for a text typed into the search box: the artists, genres, albums and tracks
    /// that match it.
    /// </summary>
    public class SearchProposalResults
    {
        public List<jData.media.Artist> artists = new List<jData.media.Artist>();
        public List<jData.media.Genre> genres = new List<jData.media.Genre>();
        public List<jData.media.Album> albums = new List<jData.media.Album>();
        public List<jData.media.Track> tracks = new List<jData.media.Track>();

        /// <summary>
        /// Tracks that have no artist.
        /// </summary>
        public List<jData.media.Track> tracksForAnyArtist = new List<jData.media.Track>();
    }

    /// <summary>
    /// One step of the browsing history; the tabs derive their own with what they need to go back.
    /// </summary>
    public class HistoryItem
    {
        public HistoryItem(SearchProposalItem mainItem)
        {
            MainItem = mainItem;
        }

        public SearchProposalItem MainItem { get; }
    }

    public enum MainItemButtonStates
    {
        NoPlayableTracks,
        Stopped,
        Playing
    }

    /// <summary>
    /// The genres and super genres the server knows; without a server there are none.
    /// </summary>
    public static class ArtistsDataProvider
    {
        public static List<GenreInfo> getAllGenresAndSuperGenres()
        {
            return new List<GenreInfo>();
        }
    }

    public class GenreInfo
    {
        public string GenreUID { get; set; }
        public string GenreDisplayName { get; set; }
    }
}
