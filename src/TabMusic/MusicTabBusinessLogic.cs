/*
 * Keeps the music tab's genre, artist and album columns, its filter and its main search item in
 * step with each other. A main item is first checked by IsMainItemValid, which stores an
 * ApplyConceptResult. ApplyMainItemSelection then turns that item into targets on the three
 * columns or into filter text. Going the other way, single or multiple selections made by the user
 * become new main items, or update the current multiple-selection item in place. Changes to the
 * filter and view options are deferred or replayed so that the columns are retargeted after the
 * filtered file view has refreshed. Search proposals come from local artists, tracks, genres and
 * albums, matched from the start of a word.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TormeraComponents;
using TormeraComponents.TormeraServerAPI;
using TormeraComponents.Favorites;
using TormeraComponents.MM;
using TormeraGUI;
using TormeraItems;
using GalaSoft.MvvmLight.Messaging;
using jData.media;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.Utils;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;
using Music;
using NewArtistBrowser;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using Mess = GalaSoft.MvvmLight.Messaging.Messenger;

namespace MediaManager.TabMusic {
    /// <summary>
    /// Serves the music tab as both its tab and child business logic and keeps per-tab state: the
    /// last applied main item and two one-shot flags that steer how the next apply runs.
    /// </summary>
    class MusicTabBusinessLogic : IMusicTabBusinessLogic, IMusicChildBusinessLogic {
        /// <summary>
        /// Vm is assigned before OverviewBusinessLogic is built from this instance. The
        /// filtered-view message and the three column hooks are registered here, so every later
        /// reaction starts from this constructor.
        /// </summary>
        public MusicTabBusinessLogic(MusicTabVm musicTabVm) {
            Vm = musicTabVm;
            musicTabVm.MusicDataModel = MusicDataModel;
            OverviewBusinessLogic = new OverviewBusinessLogic_MusicTab(this);
            // The handler runs through DelayHelper with 10, not straight away, so
            // OnFilterViewUpdated sees the view after the update that raised the message.
            Mess.Default.Register<object>(this, MusicTabVm.FilteredFilesViewUpdated, _ => DelayHelper.Delay(10, OnFilterViewUpdated));

            var selectionManager = musicTabVm.SelectionManager;
            selectionManager.GenresColumn.AfterSelectionChangedByUser(OnGenreChangedByUser);
            selectionManager.ArtistsColumn.AfterSelectionChangedByUser(OnArtistChangedByUser);
            selectionManager.AlbumsColumn.AfterSelectionChangedByUser(OnAlbumChangedByUser);

            musicTabVm.Filter.PropertyChanged += Filter_PropertyChanged;
            musicTabVm.ViewOptions.PropertyChanged += ViewOptions_PropertyChanged;
        }

        public MusicTabVm Vm { get; }

        #region Properties

        private MusicBusinessLogic MusicBusinessLogic => MusicBusinessLogic.Instance;

        public OverviewBusinessLogic OverviewBusinessLogic { get; }

        private MusicDataModel MusicDataModel => MusicBusinessLogic.DataModel;

        #endregion

        #region Helper methods

        /// <summary>
        /// Base set for the helpers below. It drops files flagged DuringFileDeletion, so a file
        /// being removed never makes a concept valid or sends the tab to a device.
        /// </summary>
        private IEnumerable<MediaFileVm> AllFiles => Vm.DataVm.AllFiles.OfType<MediaFileVm>().Where(f => !f.Entity.TemporaryStates.HasFlag(TemporaryStates.DuringFileDeletion));

        private IEnumerable<MediaFileVm> AllEnabledFiles => AllFiles.Where(f => f.Device.IsEnabled);

        private IEnumerable<MediaFileVm> AllDisabledFiles => AllFiles.Where(f => !f.Device.IsEnabled);

        /// <summary>
        /// Visible files are a subset of enabled files, so a file found here is always also in
        /// AllEnabledFiles.
        /// </summary>
        private IEnumerable<MediaFileVm> AllVisibleFiles => AllEnabledFiles.Where(f => f.Device.IsVisible);

        #endregion

        #region IMusicTabBusinessLogic messages

        /// <summary>
        /// are there tracks that could be played?
        /// </summary>
        public MainItemButtonStates MainItemButtonState {
            // Any playing item gives Playing, even when other items could start, so Playing wins
            // over Stopped. Views outside the listed cases, and items that are all null, give
            // NoPlayableTracks.
            get {
                if (!MusicDataModel.IsMainItemValid)
                    return MainItemButtonStates.NoPlayableTracks;

                IEnumerable<ItemDisplayData> items;
                switch (Vm.ViewOptions.ViewDisplayType) {
                    case ViewDisplayTypes.TopCharts:
                        // In TopCharts the buttons follow the overview's track list and not the
                        // tab's own track list.
                        items = OverviewBusinessLogic.Vm.Tracks.Select(t => t.getDisplayItem());
                        break;
                    case ViewDisplayTypes.FilesReversedReleaseDate:
                    case ViewDisplayTypes.News:
                        items = Vm.Tracks.OfType<IItemDisplayDataProvider>().Select(t => t.getDisplayItem());
                        break;
                    case ViewDisplayTypes.FilesAsDetails:
                        items = Vm.DetailsView.OfType<IItemDisplayDataProvider>().Select(t => t.getDisplayItem());
                        break;
                    default:
                        return MainItemButtonStates.NoPlayableTracks;
                }
                items = items.NotNull();

                if (items.Any()) {
                    if (items.Any(i => i.IsPlaying))
                        return MainItemButtonStates.Playing;

                    if (items.Any(i => i.CanStartPlay))
                        return MainItemButtonStates.Stopped;
                }

                return MainItemButtonStates.NoPlayableTracks;
            }
        }

        /// <summary>
        /// Each category is capped by limit on its own. In the branch without a dash, tracks with
        /// an artist and tracks without one can each return up to limit entries.
        /// </summary>
        public SearchProposalResults GetCustomSearchProposalResults(string filter, int limit) {
            var searchProposalResults = new SearchProposalResults();
            var normalizedFilter = filter.Trim().ToNormalizedString();

            // An artist qualifies when at least one of its files passes the device config and a
            // word in its identifier starts with the filter. The most-used artists come first.
            var localArtists = Vm.DataVm.AllArtists
                                 .Where(a => a.Files.Any(Vm.DeviceConfig.Pass) && PassFilter(a.Entity.Identifier as NormalizedString, normalizedFilter))
                                 .OrderByDescending(a => a.FilesCount)
                                 .Take(limit)
                                 .ToList();


            searchProposalResults.artists.AddRange(localArtists.Select(a => new jData.media.Artist() {artist = a.Name, artistUID = a.Uid}));

            // Artists without a uid are sent to RequestArtistUid, and the callback writes the uid
            // into the already returned entry.
            searchProposalResults.artists.Where(a => string.IsNullOrEmpty(a.artistUID))
                                 .ForEach(a => ArtistVm.ArtistDataProvider.RequestArtistUid(a.artist, uid => a.artistUID = uid));

            // A dash splits the input into artist and title parts. Only the first and last pieces
            // are used, so for "a-b-c" the artist filter is "a" and the title filter is "c".
            if (filter.Contains("-")) {
                var artistFilter = filter.Split('-').FirstOrDefault().ToNormalizedString();
                var trackFilter = filter.Split('-').LastOrDefault().ToNormalizedString();

                var localTracks = Vm.DataVm.AllFiles.OfType<MediaFileVm>()
                    .Where(
                        f =>
                            Vm.DeviceConfig.Pass(f) && f.Entity.IsMusic && PassFilter(f.NormalizedTitle, trackFilter) && PassFilter(f.ArtistToUse?.Name.ToNormalizedString(), artistFilter))
                    .OrderBy(f => f.ArtistToUse.FilesCount)
                    .Take(limit)
                    .ToList();

                searchProposalResults.tracks.AddRange(localTracks.Select(NewTrack));
                
            } else {
                var genericTracks = Vm.DataVm.AllFiles.OfType<MediaFileVm>().Where(
                    f => Vm.DeviceConfig.Pass(f) && f.Entity.IsMusic && PassFilter(f.NormalizedTitle, normalizedFilter)
                );

                // genericTracks is a deferred query, so it is enumerated again for each of these
                // two lines.
                searchProposalResults.tracks.AddRange(genericTracks.Where(t => t.ArtistToUse != null).Take(limit).Select(NewTrack));
                searchProposalResults.tracksForAnyArtist.AddRange(genericTracks.Where(t => t.ArtistToUse == null).Take(limit).Select(NewTrack));
            }

            var genres = Vm.DataVm.AllGenres
                           .Where(a => a.Files.Any(Vm.DeviceConfig.Pass) && PassFilter(a.Entity.Identifier as NormalizedString, normalizedFilter))
                           .OrderByDescending(a => a.FilesCount)
                           .Take(limit)
                           .ToList();

            var allGenres = ArtistsDataProvider.getAllGenresAndSuperGenres();
            // A genre's uid is the uid of the first entry in the full genre and super-genre list
            // whose display name matches ignoring case. If none matches, the uid is left null.
            searchProposalResults.genres.AddRange(genres.Select(g => new jData.media.Genre() { genre = g.Name, genreUID = allGenres.FirstOrDefault(g1 => string.Equals(g1.GenreDisplayName, g.Name, StringComparison.CurrentCultureIgnoreCase))?.GenreUID }));

            var localAlbums = Vm.DataVm.AllAlbums
                .Where(a => a.Files.Any(Vm.DeviceConfig.Pass) && PassFilter(a.Name.ToNormalizedString(), normalizedFilter))
                .OrderByDescending(a => a.FilesCount)
                .Take(limit)
                .ToList();

            searchProposalResults.albums.AddRange(localAlbums.Select(a => new jData.media.Album { albumArtist = a.Artist?.Name, name = a.Name }));

            // Extra proposals from MusicBusinessLogic are marked with the IsMOProposal extended
            // data. ToList runs the call before they are marked.
            MusicBusinessLogic.GetAllProposals(searchProposalResults).ToList().ForEach(o => o.SetExtendedData("IsMOProposal", true));

            return searchProposalResults;
        }

        /// <summary>
        /// Builds a track proposal entry from a local file. Artist name and uid stay null for files
        /// without an artist, and the cover is the file's first picture path, if any.
        /// </summary>
        private jData.media.Track NewTrack(MediaFileVm mediaFile) {
            return new jData.media.Track {
                title = mediaFile.Title,
                artist = mediaFile.ArtistToUse?.Name,
                artistUID = mediaFile.ArtistToUse?.Uid,
                coverURL = mediaFile.Entity.PicturePaths.FirstOrDefault()
            };
        }

        /// <summary>
        /// Matches only when the filter starts at a word in the text. For "the rolling stones",
        /// "roll" matches at index 4, after the space, while "olling" is in the text but starts no
        /// word, so it fails. An empty filter matches any text that has at least one non-whitespace
        /// character.
        /// </summary>
        private static bool PassFilter(NormalizedString normalizedText, NormalizedString normalizedFilter) {
            if (normalizedText == null)
                return false;

            var text = normalizedText.Normalized;
            var filter = normalizedFilter.Normalized;
            if (!text.Contains(filter))
                return false;

            var hasPrecedingWhitespace = true;
            // hasPrecedingWhitespace starts true so that the first character counts as a word
            // start.
            for (var idx = 0; idx < text.Length; idx++) {
                if (char.IsWhiteSpace(text[idx])) {
                    hasPrecedingWhitespace = true;
                    continue;
                }

                if (hasPrecedingWhitespace && text.Substring(idx).StartsWith(filter))
                    return true;

                hasPrecedingWhitespace = false;
            }
            return false;
        }

        /// <summary>
        /// The result is kept in applyConceptResult, and OnInvalidMainItem and
        /// ApplyMainItemSelection copy that field to the Vm. They reflect this item only if this
        /// method ran first for it.
        /// </summary>
        public bool IsMainItemValid(SearchProposalItem proposalItem, out string invalidMessage) {
            applyConceptResult = CanApplyTormeraConcept(proposalItem.getTormeraConcept());
            invalidMessage = applyConceptResult.InvalidMessage;
            return applyConceptResult.IsReallyValid;
        }

        /// <summary>
        /// Only proposals marked IsLocal are accepted. The column handlers below set this on the
        /// artist and multiple-selection proposals they create.
        /// </summary>
        public bool IsProposalValid(SearchProposalItem proposal) {
            return proposal.IsLocal;
        }

        /// <summary>
        /// Shows the stored invalid result, then clears and refreshes every column, so no stale
        /// selection stays behind the message.
        /// </summary>
        public void OnInvalidMainItem() {
            Vm.ApplyConceptResult = applyConceptResult;

            var smgr = Vm.SelectionManager;
            smgr.ClearAll();
            smgr.UpdateAll();
        }

        public void OnSelectionDoneInSearchProposals(SearchProposalItem proposalItem, bool selectionWasMadeInEditBox) {}

        /// <summary>
        /// Only the view type of a music history item is restored here. Other history item types
        /// are ignored.
        /// </summary>
        public void SearchByItemFromHistory(HistoryItem historyItem) {
            var item = historyItem as MoHistoryItem;
            if (item == null)
                return;

            ChangeView(item.TabType);     
        }

        /// <summary>
        /// Last result from IsMainItemValid, waiting to be pushed to the Vm.
        /// </summary>
        private ApplyConceptResult applyConceptResult;
        /// <summary>
        /// The last main item that was applied, used to skip applying the same item again. Set to
        /// null after a failed apply so that the next attempt runs.
        /// </summary>
        private SearchProposalItem currentMainItem;
        /// <summary>
        /// Set only during ReapplyMainItemSelection, so that an equal main item is still applied.
        /// </summary>
        private bool forceApplyMainItemSelection;
        /// <summary>
        /// Set by OnFilterChanged when the filter is not filtering, and used up by the next
        /// OnFilterViewUpdated.
        /// </summary>
        private bool reapplyMainItemAfterUpdatingFilterView;

        public bool ApplyMainItemSelection() {
            Vm.ApplyConceptResult = applyConceptResult;

            var newItem = MusicDataModel.MainItemSelection;
            // Equals decides whether the item changed. Without force, selecting the same item
            // again leaves the columns as they are.
            if (!forceApplyMainItemSelection && Equals(currentMainItem, newItem))
                return true;

            if (ApplyTormeraConcept(newItem.getTormeraConcept())) {
                currentMainItem = newItem;
                Vm.SelectionManager.UpdateAll();
                return true;
            }

            currentMainItem = null;
            return false;
        }

        /// <summary>
        /// The force flag is set around the call into the shared MusicBusinessLogic and reset
        /// afterwards, so it only affects an ApplyMainItemSelection run during that call. Later
        /// calls compare items again.
        /// </summary>
        private void ReapplyMainItemSelection(bool force = true) {
            forceApplyMainItemSelection = force;
            MusicBusinessLogic.ApplyMainItemSelection();
            forceApplyMainItemSelection = false;
        }

        /// <summary>
        /// Only runs in the News view. The uid comes from an artist or artist-track main item. Any
        /// other item, or an empty uid, clears both social links.
        /// </summary>
        public void RefreshNews() {
            if (Vm.ViewOptions.ViewDisplayType != ViewDisplayTypes.News)
                return;

            string uid = null;
            switch (MusicDataModel.MainItemSelection) {
                case ArtistProposal selection:
                    uid = selection.ArtistUid;
                    break;
                case ArtistTrackProposal selection:
                    uid = selection.ArtistUid;
                    break;
            }

            if(string.IsNullOrEmpty(uid)) {
                Vm.FacebookUrl = Vm.TwitterUrl = null;
                return;
            }

            var twitterAndFacebook = StaticInfoAPI.GetArtistTwitterAndFacebook(uid);
            // The pair's Key is taken as the Twitter link and its Value as the Facebook link.
            Vm.TwitterUrl = twitterAndFacebook.Key;
            Vm.FacebookUrl = twitterAndFacebook.Value;
        }

        #endregion IMusicTabBusinessLogic messages

        #region Apply proposals and slot search filters

        /// <summary>
        /// Each cast relies on ConceptType matching the concept's real type. A null concept or an
        /// unlisted type is invalid.
        /// </summary>
        private ApplyConceptResult CanApplyTormeraConcept(TormeraConcept concept) {
            if (concept == null)
                return ApplyConceptResult.InvalidResult;

            switch (concept.ConceptType) {
                case ConceptTypes.SearchTerm: return ApplyConceptResult.ValidResult;
                case ConceptTypes.Genre: return CanApplyGenre((TormeraConcept_Genre)concept);
                case ConceptTypes.Artist: return CanApplyArtist((TormeraConcept_Artist)concept);
                case ConceptTypes.Album: return CanApplyAlbum((TormeraConcept_Album)concept);
                case ConceptTypes.ArtistTrack: return CanApplyArtistTrack((TormeraConcept_ArtistTrack)concept);
                case ConceptTypes.Track: return CanApplyTrack((TormeraConcept_Track)concept);
                case ConceptTypes.MultipleSelection: return CanApplyMultipleSelection((TormeraConcept_MultipleSelection)concept);
                case ConceptTypes.SearchSpecial: return CanApplySpecialConcept((TormeraConcept_SearchSpecial)concept);
                case ConceptTypes.RadioStation: return CanApplyRadio((TormeraConcept_RadioStation)concept);
                default: return ApplyConceptResult.InvalidResult;
            }
        }

        private ApplyConceptResult CanApplyGenre(TormeraConcept_Genre genreConcept) {
            // An empty genre name becomes null before the identifier is built, so it is compared
            // in the same form as files that have no genre.
            var identifier = IdentifierUtils.GetIdentifier(genreConcept.GenreName.ToNullIfEmpty());
            var result = GetResultFromFiles(f => Equals(f.Genre?.Entity.Identifier, identifier));

            // A genre concept that is valid while the genres column is hidden asks for that column
            // to be shown.
            if(result.IsValid)
                result.IsGenreColumnRequested = !Vm.ViewOptions.ShowGenres; 

            return result;
        }

        private ApplyConceptResult CanApplyArtist(TormeraConcept_Artist artistConcept) {
            var identifier = IdentifierUtils.GetIdentifier(artistConcept.ArtistName.ToNullIfEmpty());
            return GetResultFromFiles(f => Equals(f.ArtistToUse?.Entity.Identifier, identifier));
        }

        private ApplyConceptResult CanApplyAlbum(TormeraConcept_Album albumConcept) {
            // Album identity is the artist and album name pair, so the same album name under
            // another artist does not match.
            var identifier = IdentifierUtils.GetIdentifier(albumConcept.ArtistName.ToNullIfEmpty(), albumConcept.AlbumName.ToNullIfEmpty());
            return GetResultFromFiles(f => Equals(f.Album?.Entity.Identifier, identifier));
        }

        private ApplyConceptResult CanApplyArtistTrack(TormeraConcept_ArtistTrack trackConcept) {
            var artistIdentifier = IdentifierUtils.GetIdentifier(trackConcept.Artist.ToNullIfEmpty());
            var normalizedTitle = trackConcept.Title.ToNormalizedString();
            // Both the artist identifier and the normalized title have to match the same file.
            return GetResultFromFiles(f => Equals(f.ArtistToUse?.Entity.Identifier, artistIdentifier) && Equals(f.NormalizedTitle, normalizedTitle));
        }

        private ApplyConceptResult CanApplyTrack(TormeraConcept_Track trackConcept) {
            var normalizedTitle = trackConcept.Title.ToNormalizedString();
            // Plain track concepts only match files that have no artist, which keeps them apart
            // from artist-track concepts.
            return GetResultFromFiles(f => f.ArtistToUse == null && Equals(f.NormalizedTitle, normalizedTitle));
        }

        /// <summary>
        /// Not allowed while Vab is visible. Otherwise valid only if at least one selected genre
        /// and at least one selected artist would be valid; an empty list means no restriction
        /// and counts as valid.
        /// </summary>
        private ApplyConceptResult CanApplyMultipleSelection(TormeraConcept_MultipleSelection multipleSelectionConcept) {
            if (Vm.ViewOptions.IsVabVisible)
                return ApplyConceptResult.InvalidResult;

            // A list without a valid entry gives the default struct, which is the invalid result.
            var genreResult = multipleSelectionConcept.Genres
                .Select(g => CanApplyGenre(new TormeraConcept_Genre(g.Name, g.Uid)))
                .DefaultIfEmpty(ApplyConceptResult.ValidResult)
                .FirstOrDefault(r => r.IsValid);

            // Same rule as for genres. With no artists listed, the default ValidResult stands in,
            // so only the genre side decides.
            var artistResult = multipleSelectionConcept.Artists
                .Select(a => CanApplyArtist(new TormeraConcept_Artist(a.Name, a.Uid)))
                .DefaultIfEmpty(ApplyConceptResult.ValidResult)
                .FirstOrDefault(r => r.IsValid);

            // The genre side wins for DeviceToChange and InvalidMessage when both give one. For
            // genres [invalid, valid] and no artists, the second genre's result is used and the
            // combined result is valid.
            return new ApplyConceptResult {
                IsValid = genreResult.IsValid && artistResult.IsValid,
                IsGenreColumnRequested = genreResult.IsGenreColumnRequested,
                DeviceToChange = genreResult.DeviceToChange ?? artistResult.DeviceToChange,
                InvalidMessage = genreResult.InvalidMessage ?? artistResult.InvalidMessage
            };
        }

        private ApplyConceptResult CanApplySpecialConcept(TormeraConcept_SearchSpecial specialConcept) {
            switch (specialConcept.ProposalType) {
                // MyMusic is always valid and does not look at any files. Unlisted special types
                // are invalid.
                case SearchProposals.MyMusic: return ApplyConceptResult.FromResult(true);
                case SearchProposals.TopCharts: return CanApplyTopCharts();
                case SearchProposals.FavList: return CanApplyFavList(specialConcept.FavlistUid);
                default: return ApplyConceptResult.FromResult(false);
            }
        }

        private ApplyConceptResult CanApplyTopCharts() {
            // The predicate ignores the file, so this is valid only while in the TopCharts view
            // and some file exists anywhere.
            return GetResultFromFiles(f => Vm.ViewOptions.ViewDisplayType == ViewDisplayTypes.TopCharts);
        }

        private ApplyConceptResult CanApplyFavList(string favlistUid) {
            var favlist = FavoritesBusinessLogic.Instance.DataModel.AllFavLists.FirstOrDefault(f => f.Uid == favlistUid);
            if (favlist == null)
                return ApplyConceptResult.InvalidResult;

            // A file matches when its artist or its album artist is a favorite in the list. An
            // unknown list uid is invalid.
            return GetResultFromFiles(f => favlist.Favorites.IsFavorite(f.Artist?.Uid) || favlist.Favorites.IsFavorite(f.AlbumArtist?.Uid));
        }

        private ApplyConceptResult CanApplyRadio(TormeraConcept_RadioStation radioConcept) {
            var identifier = IdentifierUtils.GetIdentifier(radioConcept.getStreamItem().StreamName.ToNullIfEmpty());
            // Only web radio files count. They match when the identifier of either the autorip
            // station name or the source name equals the station's identifier.
            return GetResultFromFiles(f =>
                f.Entity.SourceType == SourceType.Webradio &&
                (Equals(IdentifierUtils.GetIdentifier(f.Entity.Autorip.StationName), identifier) || Equals(IdentifierUtils.GetIdentifier(f.Entity.SourceName), identifier)));
        }

        /// <summary>
        /// Checks files in rising order of cost to the user. A match in the filtered view needs
        /// nothing. In copy mode, a visible file asks to hide the filter. An enabled file asks for
        /// its device in copy mode, and to hide the filter otherwise. A match only on a disabled
        /// device asks to switch to that device.
        /// </summary>
        private ApplyConceptResult GetResultFromFiles(Func<MediaFileVm, bool> predicate) {
            if (Vm.FilteredFilesView?.Any(predicate) == true) {
                return ApplyConceptResult.ValidResult;
            }


            // An enabled device that is not visible fails here in copy mode and falls through to
            // the device change below.
            if (Vm.DeviceConfig.IsCopyMode && AllVisibleFiles.Any(predicate)) {
                return new ApplyConceptResult {
                    IsValid = true,
                    HideFilterRequested = true
                };
            }

            var file = AllEnabledFiles.FirstOrDefault(predicate);
            if (file != null) {
                if (Vm.DeviceConfig.IsCopyMode) {
                    return new ApplyConceptResult {
                        IsValid = true,
                        DeviceToChange = file.Device,
                    };

                }

                return new ApplyConceptResult {
                    IsValid = true,
                    HideFilterRequested = true,
                };
            }

            file = AllDisabledFiles.FirstOrDefault(predicate);
            if (file != null) {

                return new ApplyConceptResult {
                    IsValid = true,
                    DeviceToChange = file.Device,
                };
            }

            return ApplyConceptResult.InvalidResult;
        }

        /// <summary>
        /// returns true if concept is valid and if we found something to select.
        /// </summary>
        /// <param name="concept"></param>
        /// <returns></returns>
        private bool ApplyTormeraConcept(TormeraConcept concept) {
            if (concept == null)
                return false;

            var smgr = Vm.SelectionManager;
            var genresColumn = smgr.GenresColumn;
            var artistsColumn = smgr.ArtistsColumn;
            var albumsColumn = smgr.AlbumsColumn;
            // Each case sets column targets and does not select anything directly. The actual
            // selection happens when the columns update, for example through
            // SelectionManager.UpdateAll after a successful apply.
            switch (concept.ConceptType) {
                case ConceptTypes.SearchTerm:
                    // A search term only sets the filter text and leaves the column targets as
                    // they are.
                    Vm.Filter.Text = ((TormeraConcept_SearchTerm)concept).SearchTerm;
                    return true;
                case ConceptTypes.Genre:
                    albumsColumn.TargetAllItem();
                    artistsColumn.TargetAllItem();

                    var genreName = ((TormeraConcept_Genre)concept).GenreName;
                    // The "other" genre item is targeted for concepts flagged IsOtherGenres,
                    // otherwise the genre is targeted by name.
                    if (((TormeraConcept_Genre)concept).IsOtherGenres)
                        genresColumn.TargetOtherItem();
                    else
                        genresColumn.TargetName(genreName);

                    return true;
                case ConceptTypes.Artist:
                    albumsColumn.TargetAllItem();

                    var artistName = ((TormeraConcept_Artist)concept).ArtistName;
                    if (((TormeraConcept_Artist)concept).IsOtherArtists)
                        artistsColumn.TargetOtherItem();
                    else
                        artistsColumn.TargetName(artistName);
                    
                    genresColumn.TargetAllItem();

                    return true;
                case ConceptTypes.Album:
                    var albumConcept = (TormeraConcept_Album)concept;
                    var identifier = IdentifierUtils.GetIdentifier(albumConcept.ArtistName, albumConcept.AlbumName);

                    // The album is targeted by its artist and album identifier, then the artist by
                    // name, so both columns point at the same album owner.
                    albumsColumn.TargetIdentifier(identifier);

                    artistName = albumConcept.ArtistName;
                    artistsColumn.TargetName(artistName);

                    genresColumn.TargetAllItem();

                    return true;
                case ConceptTypes.ArtistTrack:
                    var trackConcept = (TormeraConcept_ArtistTrack)concept;

                    albumsColumn.TargetAllItem();

                    artistName = trackConcept.Artist;
                    // An artist-track concept without an artist name is treated like the "other"
                    // artists item.
                    if (string.IsNullOrEmpty(artistName))
                        artistsColumn.TargetOtherItem();
                    else
                        artistsColumn.TargetName(artistName);

                    genresColumn.TargetAllItem();

                    // A concept that carries its file selects it directly. Otherwise matching
                    // files are looked up in the current filtered view, which can be empty, and
                    // those are selected after the update.
                    if (trackConcept.MediaFile != null) {
                        smgr.SelectFilesAfterUpdate(trackConcept.MediaFile);
                        return true;
                    }

                    var artistIdentifier = IdentifierUtils.GetIdentifier(artistName.ToNullIfEmpty());
                    var normalizedTitle = trackConcept.Title.ToNormalizedString();

                    var files = Vm.FilteredFilesView.Where(f => Equals(f.ArtistToUse?.Entity.Identifier, artistIdentifier) && Equals(f.NormalizedTitle, normalizedTitle)).ToArray();
                    smgr.SelectFilesAfterUpdate(files);
                    return true;
                case ConceptTypes.Track:
                    var trackConcept2 = (TormeraConcept_Track)concept;

                    albumsColumn.TargetAllItem();
                    // Plain tracks have no artist, so the artists column targets its "other" item.
                    artistsColumn.TargetOtherItem();
                    genresColumn.TargetAllItem();

                    if (trackConcept2.MediaFile != null) {
                        smgr.SelectFilesAfterUpdate(trackConcept2.MediaFile);
                        return true;
                    }

                    var normalizedTitle2 = trackConcept2.Title.ToNormalizedString();
                    var files2 = Vm.FilteredFilesView.Where(f => Equals(f.NormalizedTitle, normalizedTitle2) && f.ArtistToUse == null).ToArray();
                    smgr.SelectFilesAfterUpdate(files2);
                    return true;
                case ConceptTypes.RadioStation:
                    return Vm.ViewOptions.ViewDisplayType == ViewDisplayTypes.TopCharts; // no target for radio - we cannot determine unique target
                case ConceptTypes.MultipleSelection:
                    var multipleSelectionConcept = (TormeraConcept_MultipleSelection)concept;

                    albumsColumn.TargetAllItem();

                    // An empty artist or genre list means no restriction and targets the All item,
                    // as CanApplyMultipleSelection assumes.
                    if (multipleSelectionConcept.Artists.Count == 0)
                        artistsColumn.TargetAllItem();
                    else
                        artistsColumn.TargetIdentifiers(multipleSelectionConcept.Artists.Select(a => IdentifierUtils.GetIdentifier(a.Name)));

                    if (multipleSelectionConcept.Genres.Count == 0)
                        genresColumn.TargetAllItem();
                    else
                        genresColumn.TargetIdentifiers(multipleSelectionConcept.Genres.Select(g => IdentifierUtils.GetIdentifier(g.Name)));

                    return true;
                case ConceptTypes.SearchSpecial:
                    switch (((TormeraConcept_SearchSpecial)concept).ProposalType) {
                        case SearchProposals.MyMusic:
                            albumsColumn.TargetAllItem();
                            artistsColumn.TargetAllItem();
                            genresColumn.TargetAllItem();
                            break;
                        case SearchProposals.TopCharts:
                            // Outside the TopCharts view, the targets are cleared and the apply
                            // fails, so ApplyMainItemSelection resets currentMainItem.
                            if (Vm.ViewOptions.ViewDisplayType != ViewDisplayTypes.TopCharts) {
                                albumsColumn.ClearTarget();
                                artistsColumn.ClearTarget();
                                genresColumn.ClearTarget();
                                return false;
                            }

                            albumsColumn.TargetAllItem();
                            artistsColumn.TargetAllItem();
                            genresColumn.TargetAllItem();
                            return true;
                        case SearchProposals.FavList:
                            return Vm.ViewOptions.ViewDisplayType == ViewDisplayTypes.TopCharts; // favlist has same rules as chart
                    }
                    // MyMusic and any other special proposal type reach this line and count as
                    // applied.
                    return true;
                default:
                    return false;
            }
        }

        #endregion Apply proposals and slot search filters

        #region Data Model was changed

        /// <summary>
        /// Visibility and default-state changes are ignored. Every other filter property
        /// reschedules OnFilterChanged through DelayHelper.
        /// </summary>
        void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(Vm.Filter.IsVisible):
                case nameof(Vm.Filter.IsDefault):
                    return; // skip them as we slot Text Changed event
                default:
                    DelayHelper.Delay(5, OnFilterChanged);
                    break;
            }
        }

        /// <summary>
        /// When the filter is not filtering, a reapply of the main item is requested for after the
        /// view refresh, so the columns go back to the main item once the filter is cleared.
        /// </summary>
        void OnFilterChanged() {
            if (Vm.Filter.IsFiltering == false)
                reapplyMainItemAfterUpdatingFilterView = true;

            Vm.FilteredFilesView.ResetAndUpdate();
        }

        /// <summary>
        /// Runs after the filtered view has refreshed. A pending reapply is forced. Otherwise the
        /// main item is checked again, and nothing happens if its result equals the one already
        /// shown.
        /// </summary>
        void OnFilterViewUpdated() {
            if (reapplyMainItemAfterUpdatingFilterView) {
                reapplyMainItemAfterUpdatingFilterView = false;
                ReapplyMainItemSelection();
                return;
            }

            var result = CanApplyTormeraConcept(MusicDataModel.MainItemSelection.getTormeraConcept());
            if (Vm.ApplyConceptResult.Equals(result))
                return;

            // While the user filters by hand, only the genres column is sent to All and the
            // columns are refreshed. The main item is not applied again.
            if (Vm.Filter.IsFiltering) {
                // user is filtering search results by hand - overwrite Main item selection and select "All Genres", i.e. clear other columns and leave results selected
                Vm.SelectionManager.GenresColumn.TargetAllItem();
                Vm.SelectionManager.UpdateAll();
                return;
            }

            ReapplyMainItemSelection();
        }

        /// <summary>
        /// if there's only one item selected in Vm.SelectionManager.GenresSelector, create genre proposal from selected item or remove result list if selected item is "All Genres"
        /// </summary>
        void OnGenreChangedByUser() {
            // Zero selected genres change nothing else. One non-All genre becomes a genre
            // proposal, with nulls for the "other" item. The All item alone, or several genres, go
            // to SetMultipleSelectionProposal.
            MusicDataModel.IsMainItemValid = true; // to prevent appearance of "No Tracks Found" message
            
            var selectedGenres = Vm.SelectionManager.GenresColumn.SelectedItems;
            if (selectedGenres.Count == 1 && !selectedGenres[0].IsAllItem) {
                var genreProposal = selectedGenres[0].IsOtherItem ? new GenreProposal(null, null) : new GenreProposal("genre_xyz", selectedGenres[0].Key.Name);
                MusicBusinessLogic.SetMainItem(genreProposal, false);
                return;
            }

            if (selectedGenres.Count == 1 && selectedGenres[0].IsAllItem || selectedGenres.Count > 1) {
                SetMultipleSelectionProposal();
                return;
            }
        }

        /// <summary>
        /// if there's only one item selected in Vm.SelectionManager.ArtistsSelector, create artist proposal from selected item or SpecialProposal_MyMusic if it's "All Artists"
        /// </summary>
        void OnArtistChangedByUser() {
            // Mirrors the genre handler. A single artist becomes a local ArtistProposal carrying
            // the uid, and the "other" item gives an artist proposal with null name and uid.
            MusicDataModel.IsMainItemValid = true; // to prevent appearance of "No Tracks Found" message

            var selectedArtists = Vm.SelectionManager.ArtistsColumn.SelectedItems;
            if (selectedArtists.Count == 1 && !selectedArtists[0].IsAllItem) {
                var artistProposal = selectedArtists[0].IsOtherItem ? new ArtistProposal(null, null) : new ArtistProposal(selectedArtists[0].Key.Name, selectedArtists[0].Key.Uid);
                artistProposal.IsLocal = true;
                MusicBusinessLogic.SetMainItem(artistProposal, false);
                return;
            }

            if (selectedArtists.Count == 1 && selectedArtists[0].IsAllItem || selectedArtists.Count > 1) {
                SetMultipleSelectionProposal();
            }
        }

        /// <summary>
        /// Album changes only reset IsMainItemValid and create no proposal, so the main item stays
        /// as it was.
        /// </summary>
        void OnAlbumChangedByUser() {
            MusicDataModel.IsMainItemValid = true;
        }

        /// <summary>
        /// A genre change can retarget the artists column to All before its view resets, so the
        /// artists column's target is read here and not its still old selected items.
        /// </summary>
        private void SetMultipleSelectionProposal() {
            var selectedGenres = Vm.SelectionManager.GenresColumn.SelectedItems;
            var viewOptions = Vm.ViewOptions;
            // With each visible column at its All item, or hidden, there is nothing to restrict,
            // so the main item becomes MyMusic. For example, genres hidden and artists All gives
            // MyMusic.
            if ((!viewOptions.ShowGenres || selectedGenres.Any(g => g.IsAllItem)) && (!viewOptions.ShowArtists || Vm.SelectionManager.ArtistsColumn.IsAllItemTargeted)) {
                MusicBusinessLogic.SetMainItem(new SpecialProposal_MyMusic(), false);
                return;
            }

            var multipleSelection = CreateMultipleSelectionProposal();

            // An existing multiple-selection main item gets its lists replaced in place, and
            // SetMainItem is not called for it.
            if (MusicDataModel.MainItemSelection is MultipleSelectionProposal selection) {
                selection.Genres = multipleSelection.Genres;
                selection.Artists = multipleSelection.Artists;
                return;
            } 

            MusicBusinessLogic.SetMainItem(multipleSelection, false);            
        }

        private MultipleSelectionProposal CreateMultipleSelectionProposal() {
            var selectedGenres = Vm.SelectionManager.GenresColumn.SelectedItems;
            var selectedArtists = Vm.SelectionManager.ArtistsColumn.SelectedItems;

            // Any All item among the selected genres gives an empty genre list, which means no
            // genre restriction.
            var genres = selectedGenres.All(g => !g.IsAllItem)
                ? selectedGenres.Select(g => new TormeraConcept_MultipleSelection.ItemInfo("genre_xyz", g.Key?.Name)).ToList()
                : new List<TormeraConcept_MultipleSelection.ItemInfo>();

            // The artist list is empty while the artists column targets its All item, whatever its
            // selected items still are.
            var artists = !Vm.SelectionManager.ArtistsColumn.IsAllItemTargeted
                ? selectedArtists.Select(a => new TormeraConcept_MultipleSelection.ItemInfo(a.Key.Uid, a.Key?.Name)).ToList()
                : new List<TormeraConcept_MultipleSelection.ItemInfo>();

            return new MultipleSelectionProposal(genres, artists) { IsLocal = true};
        }

        #endregion Data Model was changed

        /// <summary>
        /// The artists column is switched on before the main item is set, so the artist proposal
        /// has a column to target. The uid is null for an artist missing from the local data.
        /// </summary>
        public void BrowseToArtist(string artistName) {
            ActivateTabAndResetFilter();

            //show artists column
            Vm.ViewOptions.ShowArtists = true;

            var artist = Vm.DataVm.Data.GetArtist(artistName);
            MusicBusinessLogic.SetMainItem(new ArtistProposal(artistName, artist?.Uid), true);
        }

        /// <summary>
        /// Files without an artist become a TrackProposal, and files with one an
        /// ArtistTrackProposal, which matches the two track concept kinds above.
        /// </summary>
        public void BrowseToTrack(MediaFileVm fileVm) {
            if (fileVm == null)
                return;

            ActivateTabAndResetFilter();

            //set source
            SearchProposalItem proposal;
            if (fileVm.ArtistToUse == null)
                proposal = new TrackProposal(fileVm);
            else
                proposal = new ArtistTrackProposal(fileVm);

            MusicBusinessLogic.SetMainItem(proposal, true);
        }

        /// <summary>
        /// Selects the music tab only when the product has My Music. The filter is reset only when
        /// it is not already at its default, so no filter events are raised for nothing.
        /// </summary>
        private void ActivateTabAndResetFilter() {
            if (TormeraInfo.Instance.HasMyMusic)
                GUITabSelector.Instance.selectTab(TormeraTabViews.Music);

            if (!Vm.Filter.IsDefault)
                Vm.Filter.ResetToDefault();
        }

        #region View Options and display value

        /// <summary>
        /// Toggling genres forces a reapply, because genre targets depend on whether the column is
        /// shown.
        /// </summary>
        void ViewOptions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(Vm.ViewOptions.ShowGenres):
                    // this occures when user toggles genres left side bar
                    ReapplyMainItemSelection();
                    break;
                // A view change refreshes the news links and stores a history entry. A TopCharts
                // main item is applied again because its validity depends on the view type, and
                // then the overview data is rebuilt.
                case nameof(Vm.ViewOptions.ViewDisplayType):
                    RefreshNews();
                    Vm.MusicDataModel.StoreCurrentHistoryItem(true);

                    if (Vm.MusicDataModel.MainItemSelection.SearchProposalType == SearchProposals.TopCharts) {
                        ReapplyMainItemSelection();
                    }
                    OverviewBusinessLogic.PopulateOverviewData();
                    break;
            }
        }

        /// <summary>
        /// Sets the view type, which is where ViewOptions_PropertyChanged reacts to
        /// ViewDisplayType.
        /// </summary>
        public void ChangeView(ViewDisplayTypes viewtype) {
            Vm.ViewOptions.ViewDisplayType = viewtype;
        }

        /// <summary>
        /// Stores the main item together with the current view type. SearchByItemFromHistory later
        /// restores only the view type from it.
        /// </summary>
        public HistoryItem CreateHistoryItem(SearchProposalItem mainItemSelection) {
            return new MoHistoryItem(mainItemSelection, Vm.ViewOptions.ViewDisplayType);
        }

        #endregion
    }
}
