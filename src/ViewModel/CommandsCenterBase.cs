/*
 * Builds the ICommand objects behind the media file context menus and exposes them for binding.
 * Each command takes a loosely typed parameter: a file view model, a track, a group item or a
 * collection of these. It turns that parameter into file view models through GetFile or GetFiles,
 * then passes them to a handler. The handlers call the MoManager singleton, business-logic
 * singletons, dialogs or the MvvmLight messenger. Most commands are built once in the constructor,
 * but some are rebuilt on each property read or method call. Static fields hold the expanded
 * duplicates item and the last export folder, shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using MediaManager.Commands;
using TormeraComponents;
using TormeraComponents.Utils;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaDevices;
using MediaManager.Config;
using MediaManager.IO;
using MediaManager.Jobs;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Tagging;
using MediaManager.TabPlaylists;
using MediaManager.Utils;
using Wishlist;
using Track = MediaDevices.Track;
using System.IO.Pipes;
using System.Drawing.Imaging;
using TormeraItems;
using TormeraGUI;
using MediaManager.ItemDisplay;


namespace MediaManager.ViewModel
{
    /// <summary>
    /// Base view model that holds the menu commands. Commands are built through the protected
    /// factory helpers at the bottom of the class, so each one resolves its parameter in the same
    /// way.
    /// </summary>
    public class CommandsCenterBase : BindableObject
    {
        #region Menu item commands

        /// <summary>
        /// Builds every command that is exposed as a get-only property. Commands exposed through
        /// expression-bodied getters or Get… methods are created at the point of use instead.
        /// </summary>
        public CommandsCenterBase()
        {
            // Download file(s) to PC
            Download = CreateFileCommand<MediaFileVm>(OnDownload);

            // Enter duplicates mode
            EnterDuplicatesMode = new RelayCommand<MediaTrack>(OnEnterDuplicatesMode);

            // Exit duplicates mode
            ExitDuplicatesMode = new RelayCommand(OnExitDuplicatesMode);

            // Show all duplicates
            ShowDuplicates = CmfCommandFactory.CreateArrayCommand<MediaTrack>(t => t.DuplicatesInfo.IsVisible = true,
                                                                              t => t.WithDuplicates);

            // Hide all duplicates
            HideDuplicates = CmfCommandFactory.CreateArrayCommand<MediaTrack>(t => t.DuplicatesInfo.IsVisible = false,
                                                                              t => t.WithDuplicates);

            // Edit tags
            EditTags = new RelayCommand<object>(_ => TormeraItems.GlobalItemDisplayDataModel.Instance.IsEditMode = true);

            // Audio cutter
            AudioCutter = CreateSingleFileCommand<MediaFileVm>(OnAudioCutter);

            // Video editor
            VideoEditor = CreateSingleFileCommand<MediaFileVm>(f => VideoEditorHelper.EditVideoFile(f.Entity));

            // Long audio stream cutter
            LongStreamCutter = NotImplementedCommand;
            
            // Only the file paths are handed to the normalize dialog callback. FileVm is used
            // rather than MediaFileVm, so any file view model in the selection qualifies.
            Normalize = CreateFileCommand<FileVm>(items => TormeraGUICallbacks.Action_ShowNormalizeDialog(items.Select(i => i.Entity.Path)));

            // Submenu --> MusicTag from Internet (like Autotagger)
            MusicTagsFromInternet = CreateFileCommand<MediaFileVm>(OnMenuItem_MusicTagsFromInternet);
            // Single-file command, because the movie search works on one file at a time.
            MovieTagsFromInternet = CreateSingleFileCommand<MediaFileVm>(OnMenuItem_SearchMovieTagsFromInternet);

            SearchSubtitles = CreateSingleFileCommand<MediaFileVm>(OnSearchSubtitles);

            // Properties menu
            Properties = CreateFileCommand<MediaFileVm>(files => OpenPropertiesDialog(ItemDisplayFactory.New(files)));

            // Ringtone
            Ringtone = CreateSingleFileCommand<MediaFileVm>((file) => TormeraKernelBase.Features.executeRC(file.Entity.Path));            

            // Export to folder
            ExportToFolder = CreateFileCommand<FileVm>(OnExportToFolder);

            // Export to Winamp
            ExportToWinamp = CreateFileCommand<MediaFileVm>(files => OnExportToWinampOrVlc(files, isWinamp: true));

            // Export to WMP
            ExportToWmp = CreateFileCommand<MediaFileVm>(OnExportToWmp);

            // Export to VLC
            ExportToVlc = CreateFileCommand<MediaFileVm>(files => OnExportToWinampOrVlc(files, isWinamp: false));

            // Export to iTunes
            ExportToITunes = CreateFileCommand<FileVm>(items => TormeraGUICallbacks.Action_ExportToItunes(items.Select(i => i.Entity.Path)));

            // Send to MAE
            SendToMae = CreateEditTagCommand(MoColumns.MediaType, f => f.Entity.IsAudio ? MediaTypes.Mae : MediaTypes.MoeMaeMovies, withDuplicates: true);
            // Audio files go to the music media type and other files to the music-movies type.
            // Unlike SendToMae, duplicates of the selected track are not included.
            SendToMusic = CreateEditTagCommand(MoColumns.MediaType, f => f.Entity.IsAudio ? MediaTypes.Music : MediaTypes.MoeMusicMovies);

            // Burn on CD
            BurnOnCd = CreateFileCommand<MediaFileVm>(files => TormeraKernelBase.Features.burnToCD(files));

            // Reorganize
            Reorder = CreateFileCommand<MediaFileVm>(files => OnReorder(files), withDuplicates: true);
            // Passes askUser as false, so OnReorder skips the dialog and applies the current
            // reorganize settings directly.
            ReorderAll = CreateFileCommand<MediaFileVm>(files => OnReorder(files, false), withDuplicates: true);

            // Convert with TB
            ConvertWithTB = CreateFileCommand<MediaFileVm>(OnConvertWithTB);

            // Open folder
            OpenFolder = new RelayCommand<object>(OnOpenFolder);

            // Browse to file
            ShowInCollection = CreateSingleFileCommand<MediaFileVm>(OnBrowseToFile);
            BrowseSource = CreateSingleFileCommand<MediaFileVm>(f => BrowsingHelper.openUrl(f.Entity.SourceUrl));

            // Playlist
            PlaylistFromArtist = CreateFileCommand<MediaFileVm>(files =>
            {
                // Uses only the first selected file's artist. The null-conditional chain sends a
                // message with a null artist when nothing is selected rather than throwing.
                Messenger.Default.Send(new GeneratePlaylistVm { Artist = files?.FirstOrDefault()?.ArtistToUse });
            });
            // Same pattern as the artist playlist, keyed on the first file's genre.
            PlaylistFromGenre = CreateFileCommand<MediaFileVm>(files => Messenger.Default.Send(new GeneratePlaylistVm { Genre = files?.FirstOrDefault()?.Genre }));

            // Show artist
            ShowArtist = CreateFileCommand<MediaFileVm>(files =>
            {
                // Only the first file matters; selectArtistInLoad ignores a null file or a file
                // without an artist.
                selectArtistInLoad(files == null ? null : files.FirstOrDefault());
            });
            // Wishing and unwishing artists share GetArtistWishes, so both act on the same
            // de-duplicated artist set.
            WishArtist = CreateFileCommand<MediaFileVm>(files => Wish(GetArtistWishes(files)));
            UnwishArtist = CreateFileCommand<MediaFileVm>(files => Unwish(GetArtistWishes(files)));

            // Wish listen
            WishAlbum = CreateFileCommand<MediaFileVm>(files => Wish(GetAlbumWishes(files)));
            // Album wishes are grouped per album object in GetAlbumWishes; see there for which
            // albums are skipped.
            UnwishAlbum = CreateFileCommand<MediaFileVm>(files => Unwish(GetAlbumWishes(files)));
            // Track wishes are built per file. Files without an artist yield null, and
            // ExecuteWishOperation drops those nulls.
            WishTrack = CreateFileCommand<MediaFileVm>(files => Wish(files.Select(GetTrackWish)));
            UnwishTrack = CreateFileCommand<MediaFileVm>(files => Unwish(files.Select(GetTrackWish)));

            // Radio
            ShowStation = CreateSingleFileCommand<MediaFileVm>(f => MOP.RadioStationsManager.ShowStationInItemDisplay(f.Entity.Autorip.StreamUid));

            // Artist
            GoogleArtist = CreateFileCommand<MediaFileVm>(files => BrowsingHelper.SearchOnGoogleForArtist(files?.FirstOrDefault()?.ArtistToUse?.Name));
            // Passes a null name when nothing is selected or the first file has no artist.
            WikiArtist = CreateFileCommand<MediaFileVm>(files => BrowsingHelper.SearchOnWikipediaForArtist(files?.FirstOrDefault()?.ArtistToUse?.Name));

            // Rescan files (like in Settings)
            Rescan = new RelayCommand<object>(obj => MoManager.Instance.BackgroundJobs.RescanFiles(GetFiles(obj).Select(f => f.Entity).ToArray()));

            // Delete
            Delete = CreateFileCommand<FileVm>(DeleteFiles, withDuplicates: true);
            // Can execute only for a track that has duplicates, since the handler deletes every
            // other file of the same track item.
            OnlyKeepThisVersion = new RelayCommand<MediaTrack>(OnOnlyKeepThisVersion, t => t.WithDuplicates);
            // Receives a set of tracks; non-duplicated tracks are filtered out inside the handler.
            DeleteInvisibleDuplicates = CmfCommandFactory.CreateCommand<MediaTrack>(OnDeleteInvisibleDuplicates);

            // Playlist - Add to NEW playlist
            AddToNewPlaylist = CreateFileCommand<MediaFileVm>(items => OnAddToPlaylist(null, items));
        }

        /// <summary>
        /// Resolved from the MoManager singleton on each access rather than cached, so it always
        /// reflects the manager's current instance.
        /// </summary>
        internal PlaylistsTabBusinessLogic PlaylistsBusinessLogic => MoManager.Instance.PlaylistsTabBusinessLogic;

        #endregion Menu item commands

        #region Delete

        /// <summary>
        /// Includes duplicates of a selected track, so deleting a track also deletes its hidden
        /// duplicate files.
        /// </summary>
        public ICommand Delete { get; }

        /// <summary>
        /// Shared delete path for the delete command and both duplicates-cleanup commands.
        /// </summary>
        private void DeleteFiles(IEnumerable<FileVm> files)
        {
            // The message wraps the requested files and is sent synchronously to recipients
            // registered under the delete token.
            var message = new DeleteFilesMessage(files);
            Messenger.Default.Send(message, MessengerTokens.DeleteFiles);
            // Files are read back from the message after sending, so whatever the recipients leave
            // in it is what gets deleted. Null entities are dropped, and deletion is hard and runs
            // in the background.
            MoManager.Instance.MusicOrganizer.DeleteFiles(message.Files.Select(f => f.Entity).NotNull(), hardDelete: true, inBackground: true);
        }

        #endregion

        #region Download

        /// <summary>
        /// Copies the selection from its current location to the primary device.
        /// </summary>
        public ICommand Download { get; }

        private static void OnDownload(IEnumerable<MediaFileVm> files)
        {
            // Copying is queued as a background job; this method returns before the copy finishes.
            MoManager.Instance.BackgroundJobs.CopyFiles(files.Select(i => i.Entity), MoManager.Instance.DeviceManager.PrimaryDevice);
        }

        #endregion Download

        #region Set/Unset Reviewed flag

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new command that sets the
        /// reviewed column to true. Duplicates are not included.
        /// </summary>
        public ICommand SetReviewed =>
            CreateEditTagCommand(MoColumns.Reviewed, true);

        /// <summary>
        /// Mirror of SetReviewed that writes false; also rebuilt on every read.
        /// </summary>
        public ICommand UnsetReviewed =>
            CreateEditTagCommand(MoColumns.Reviewed, false);

        #endregion Set/Unset Reviewed flag

        #region Add to Playlist

        /// <summary>
        /// Passes a null playlist to OnAddToPlaylist for the "new playlist" entry.
        /// </summary>
        public ICommand AddToNewPlaylist { get; }

        /// <summary>
        /// Builds a new command per playlist, capturing the playlist in the closure so each menu
        /// entry targets its own list.
        /// </summary>
        public ICommand GetAddToPlaylist(UserPlaylist playlist)
        {
            return CreateFileCommand<MediaFileVm>(items => OnAddToPlaylist(playlist, items));
        }

        /// <summary>
        /// Works on the tracks of the selection rather than on file view models.
        /// </summary>
        public ICommand GetRemmoveFromPlaylist(UserPlaylist playlist)
        {
            return CmfCommandFactory.CreateCommand<MediaTrack>(tracks => PlaylistsBusinessLogic.RemoveFromPlaylist(playlist, tracks));
        }

        /// <summary>
        /// Shared handler for adding to an existing playlist or, with a null playlist, to a new
        /// one.
        /// </summary>
        private void OnAddToPlaylist(UserPlaylist playlist, IEnumerable<MediaFileVm> mediaFiles)
        {
            // A null file in the selection becomes a null entity here; handling it is left to the
            // business logic.
            PlaylistsBusinessLogic.AddToPlaylist(playlist, mediaFiles.Select(f => f?.Entity));
        }

        #endregion Add to Playlist

        #region Copy to Device

        /// <summary>
        /// One command per target device; the device is captured and the copy runs as a background
        /// job.
        /// </summary>
        public ICommand GetCopyToDeviceCommand(Device device)
        {
            return CreateFileCommand<FileVm>(
                items => MoManager.Instance.BackgroundJobs.CopyFiles(items.Select(i => i.Entity), device));
        }

        #endregion Copy to Device

        #region Duplicates commands

        /// <summary>
        /// Switches a track item into edit-duplicates mode; only one item can be in that mode at a
        /// time.
        /// </summary>
        public ICommand EnterDuplicatesMode { get; }
        /// <summary>
        /// Clears the mode on whichever item was last expanded.
        /// </summary>
        public ICommand ExitDuplicatesMode { get; }

        /// <summary>
        /// Static, so the single expanded item is shared by every CommandsCenterBase instance. It
        /// is the only record needed to collapse that item later.
        /// </summary>
        private static TrackItem _lastExpandedTrackItem;

                
        /// <summary>
        /// Enters duplicates mode for the track's item after collapsing any previously expanded
        /// item.
        /// </summary>
        private static void OnEnterDuplicatesMode(MediaTrack track)
        {
            TrackItem item = track.TrackItem;
            // A track with no item, or whose item holds only one file, has nothing to compare, so
            // the call does nothing.
            if (item == null || item.MediaFiles.Count == 1)
                return;

            // Collapsing first keeps the one-expanded-item rule before the new item is recorded.
            OnExitDuplicatesMode();
            _lastExpandedTrackItem = item;
            item.IsInEditDuplicatesMode = true;
        }

        /// <summary>
        /// Safe to call when nothing is expanded; it returns early in that case.
        /// </summary>
        private static void OnExitDuplicatesMode()
        {
            if (_lastExpandedTrackItem == null)
                return;

            // The flag is cleared before the reference is dropped, so the item does not stay in
            // the mode without being tracked.
            _lastExpandedTrackItem.IsInEditDuplicatesMode = false;
            _lastExpandedTrackItem = null;
        }

        /// <summary>
        /// Built with a delegate that makes duplicates info visible and a second delegate testing
        /// WithDuplicates.
        /// </summary>
        public ICommand ShowDuplicates { get; }
        /// <summary>
        /// Counterpart of ShowDuplicates that sets the duplicates info to hidden.
        /// </summary>
        public ICommand HideDuplicates { get; }
        public ICommand OnlyKeepThisVersion { get; }

        /// <summary>
        /// Keeps the file behind the clicked track and deletes all the other files of its track
        /// item.
        /// </summary>
        void OnOnlyKeepThisVersion(MediaTrack track)
        {
            // The file to keep is matched by reference, not by value, in the filter below.
            FileVm fileToKeep = track.MediaFile;

            // Example: an item with files A, B and C, clicked on the track for B, deletes A and C.
            // Deletion goes through DeleteFiles, so messenger recipients still see the list first.
            DeleteFiles(track.TrackItem.MediaFiles.Where(f => !ReferenceEquals(f, fileToKeep)));
        }

        public ICommand DeleteInvisibleDuplicates { get; }

        /// <summary>
        /// For every selected track that has duplicates, deletes the item's files whose entity is
        /// not marked as a visible duplicate.
        /// </summary>
        void OnDeleteInvisibleDuplicates(IEnumerable<MediaTrack> tracks)
        {
            // Tracks without duplicates are skipped first, so their single file is never touched.
            DeleteFiles(tracks
                .Where(t => t.WithDuplicates)
                .SelectMany(i => i.TrackItem.MediaFiles
                    .Where(f => !f.Entity.IsDuplicateVisible)));
        }

        #endregion Duplicates commands

        #region Edit Tags

        /// <summary>
        /// Turns on edit mode in the global item display data model; the parameter is ignored.
        /// </summary>
        public ICommand EditTags { get; }

        #endregion Edit Tags

        #region Audio cutter

        /// <summary>
        /// Single-file command that opens the cutter for the file's entity.
        /// </summary>
        public ICommand AudioCutter { get; }

        private static void OnAudioCutter(MediaFileVm file)
        {
            AudioCutterHelper.CutFile(file.Entity);
        }

        /// <summary>
        /// Hands the entity of the single selected file to the video editor helper.
        /// </summary>
        public ICommand VideoEditor { get; }
        /// <summary>
        /// Shares the static NotImplementedCommand instance.
        /// </summary>
        public ICommand LongStreamCutter { get; }

        /// <summary>
        /// Runs through the normalize dialog callback with the selected paths.
        /// </summary>
        public ICommand Normalize { get; }

        #endregion

        #region Music tag from internet

        /// <summary>
        /// Multi-file entry point into the music autotagger.
        /// </summary>
        public ICommand MusicTagsFromInternet { get; }
        /// <summary>
        /// Menu handler: no owner window and no properties-window data are passed.
        /// </summary>
        public static void OnMenuItem_MusicTagsFromInternet(IEnumerable<MediaFileVm> files)
        {
            SearchMusicTagsFromInternet(files, null, null);
        }
        /// <summary>
        /// Also callable from elsewhere with an owner window and properties data, so the autotagger
        /// can attach to a dialog.
        /// </summary>
        public static void SearchMusicTagsFromInternet(IEnumerable<MediaFileVm> files, Window owner, MoEditableData propertiesWindowData)
        {
            // The sequence is materialized once so the count check and the autotagger see the same
            // list.
            List<MediaFileVm> filesList = files.ToList();

            // Does nothing for an empty selection or when the music tagging feature is not
            // allowed.
            if (filesList.Count > 0 && TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.MusicTaggingClient))
            {
                MoAutotagger.executeAutotagging(filesList, owner, propertiesWindowData);                
            }
        }
        /// <summary>
        /// Single-file command for the movie tag search.
        /// </summary>
        public ICommand MovieTagsFromInternet { get; }

        /// <summary>
        /// Menu defaults: no editable data and no owner. Search is not automatic, and tags can be
        /// edited and are saved.
        /// </summary>
        public static void OnMenuItem_SearchMovieTagsFromInternet(MediaFileVm file)
        {
            SearchMovieTagsFromInternet(file, null, null, false, true, true);
        }


        /// <summary>
        /// Returns the movie tags view model from the autotag callback, or null when the movie
        /// tagging feature is not allowed. Callers must handle that null.
        /// </summary>
        public static MovieTagsViewModel SearchMovieTagsFromInternet(MediaFileVm file, MoEditableData editableData, Window owner, bool autoSearch, bool canEditTags, bool isSaveTags)
        {
            if(TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.MovieTaggingClient))
            {
                return TormeraGUICallbacks.Action_AutotagMovie(new MOP.MovieAutotaggingParams(file, editableData, autoSearch, canEditTags, isSaveTags), owner);
            }

            return null;
        }

        /// <summary>
        /// Single-file command that opens the subtitle search for the file.
        /// </summary>
        public ICommand SearchSubtitles { get; }

        /// <summary>
        /// The messenger send is synchronous, so the recipient has finished with the view model
        /// before IsModified is checked below.
        /// </summary>
        private static void OnSearchSubtitles(MediaFileVm file)
        {
            MediaFile mediaFile = file.Entity;
            SubtitleSearchVm vm = new SubtitleSearchVm(mediaFile);
            Messenger.Default.Send(vm);

            // Nothing is saved or synchronized when the user made no change.
            if (vm.IsModified)
            {
                // Subtitles are written to file before any sync job is queued, so the job works on
                // the saved data.
                vm.SaveSubtitlesToFile();

                if(vm.ExistingSubtitles.Any(s => s.SubtitleFile?.ToBeSynchronized == true))
                {
                    // we were syncing already, so sync again anyway
                    MoManager.Instance.BackgroundJobs.SyncSubtitle(mediaFile);
                }                
            }
        }

        #endregion Music tag from internet

        #region Set Genre

        /// <summary>
        /// Uses the canonical name of a known genre when the lookup finds one, otherwise the raw
        /// string. Each call builds a new command, and it applies to duplicates as well.
        /// </summary>
        public ICommand GetSetGenreTo(string genre) => CreateEditTagCommand(MoColumns.Genre, MoManager.Instance.Data.GetGenre(genre)?.Name ?? genre, true);

        #endregion Set Genre

        #region Properties menu

        /// <summary>
        /// Wraps the selected media files in item display data and opens the properties dialog for
        /// them.
        /// </summary>
        public ICommand Properties { get; }

        /// <summary>
        /// Opens the dialog by sending a message under the edit-properties token. The optional
        /// edited tags and media type are passed through as given, defaulting to null.
        /// </summary>
        public static void OpenPropertiesDialog(MoItemDisplayData itemDisplayData, TagsCollection editedTags = null, MediaTypes? mediaType = null)
        {
            Messenger.Default.Send(new EditPropertiesMessage(itemDisplayData, editedTags, mediaType), MessengerTokens.EditProperties);
        }

        #endregion

        #region Ringtone

        /// <summary>
        /// Passes the single file's path to the kernel features call.
        /// </summary>
        public ICommand Ringtone { get; }

        #endregion

        #region Export to folder

        /// <summary>
        /// Asks for a folder, copies the selection there with progress, then opens the folder.
        /// </summary>
        public ICommand ExportToFolder { get; }

        /// <summary>
        /// Static and shared by all instances. Remembers the last valid export folder so the next
        /// browse starts there.
        /// </summary>
        private static string lastExportedFolder;

        /// <summary>
        /// Async void, so callers cannot await it and exceptions after the first await are not
        /// returned to them.
        /// </summary>
        private static async void OnExportToFolder(IEnumerable<FileVm> files)
        {
            // Find a folder to export to
            var browseMessage = new BrowseFolderMessage { FolderPath = lastExportedFolder };
            // The messenger send is synchronous; the browse recipient writes the chosen path back
            // into the message before Send returns.
            Messenger.Default.Send(browseMessage);
            var folderPath = browseMessage.FolderPath;
            // A cancelled browse (empty path) or a folder that no longer exists ends the command
            // without exporting.
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
                return;
            // Remembered only after validation, so a cancelled browse keeps the previous folder.
            lastExportedFolder = folderPath;

            // Export
            if (await ExportWithProgressAsync(files, (file, localPath) => File.Copy(localPath, FileUtils.GetFinalPath(MoManager.Instance.DeviceManager.PcDevice, Path.Combine(folderPath, file.FileName), null, null)),
                                              folderPath))
            {
                // Open the folder
                Process.Start(folderPath);
            }
        }

        /// <summary>
        /// Shared export loop. It makes each file available locally, then calls the action with the
        /// file and its local path, and reports a counter progress item. Returns true only if every
        /// file was processed.
        /// </summary>
        private static async Task<bool> ExportWithProgressAsync(IEnumerable<FileVm> files, Action<FileVm, string> action, string targetName)
        {
            // Materialized so the count, the progress total and the loop use the same snapshot.
            var filesArray = files.ToArray();
            // An empty selection returns false without showing any progress, so callers skip their
            // follow-up step.
            if (filesArray.Length == 0)
                return false;

            // The total equals the file count; example: 5 files show "Exporting 5 to <target>" and
            // advance by one per file.
            CounterProgressItem progress = new CounterProgressItem(filesArray.Length)
                                           {
                                               MainText = $"Exporting {filesArray.Length} to {targetName}"
                                           };
            // Setting the progress before the work starts makes it visible while the background
            // loop runs.
            MoManager.Instance.MainVm.ProgressVm.CurrentProgress = progress;

            // The loop runs on a thread-pool thread, so the action must not touch UI objects.
            return await Task.Run(() =>
                                  {
                                      try
                                      {
                                          foreach (var file in filesArray)
                                          {
                                              // Checked before each file, so a stop or pause takes
                                              // effect between files, not in the middle of one.
                                              progress.CheckStopOrPaused();
                                              var downloader = file.Entity.GetDownloader();
                                              // Synchronizes the file to a local copy first, so
                                              // the action always receives a usable local path.
                                              downloader.SynchronizeNow();
                                              action(file, downloader.LocalPath);
                                              progress.Increment();
                                          }
                                          return true;
                                      }
                                      catch (Exception ex)
                                      {
                                          // Any failure, including one raised by the stop check,
                                          // is logged and turns the result into false. Files
                                          // already processed stay processed.
                                          LogHelper.Info($"Cannot export {filesArray.Length} to {targetName}", ex);
                                          return false;
                                      }
                                      finally
                                      {
                                          // Runs on success and on failure, so the progress item
                                          // never stays open.
                                          progress.Finish();
                                      }
                                  });
        }


        /// <summary>
        /// Exports to an external player by writing a temporary playlist and launching the player
        /// with it.
        /// </summary>
        public ICommand ExportToWinamp { get; }

        /// <summary>
        /// Shared by the two external-player commands; isWinamp picks which player is checked and
        /// named.
        /// </summary>
        private static async void OnExportToWinampOrVlc(IEnumerable<MediaFileVm> files, bool isWinamp)
        {
            string playerPath = null;
            // Since && binds tighter than ||, only the check for the chosen player runs, and its
            // out parameter fills playerPath. If the player is unavailable, the command stops.
            if (isWinamp && !PlayerAppHelper.IsWinampAvailable(out playerPath) ||
                !isWinamp && !PlayerAppHelper.IsVlcAvailable(out playerPath))
                return;

            // Filled from the export loop, so it holds only files that reached a local path, in
            // selection order.
            var localPaths = new List<string>();
            // Returns on an empty selection or on any export failure, so the player is never
            // started with a partial list.
            if (!await ExportWithProgressAsync(files, (file, localPath) => localPaths.Add(localPath), isWinamp ? "Winamp" : "VLC"))
                return;

            // One path per line, the plain M3U8 form.
            var m3u8Content = String.Join(Environment.NewLine, localPaths);
            // GetTempFileName creates a .tmp file. Changing the extension yields a different path,
            // which WriteAllText then creates.
            var playlistPath = Path.ChangeExtension(Path.GetTempFileName(), ".m3u8");
            File.WriteAllText(playlistPath, m3u8Content);

            try
            {
                // The playlist path is quoted so paths containing spaces reach the player as one
                // argument.
                Process process = new Process { StartInfo = { FileName = playerPath, Arguments = "\"" + playlistPath + "\"" } };
                process.Start();
            }
            catch (Exception ex)
            {
                // A failed launch is logged only; the temporary playlist stays on disk.
                LogHelper.Error($"Cannot open {(isWinamp ? "Winamp" : "VLC")}", ex);
            }
        }

        /// <summary>
        /// Same flow as the other player exports, but the playlist is written in the WPL XML
        /// format.
        /// </summary>
        public ICommand ExportToWmp { get; }

        /// <summary>
        /// Async void like the other export handlers.
        /// </summary>
        private static async void OnExportToWmp(IEnumerable<MediaFileVm> files)
        {
            if (!PlayerAppHelper.IsWmpAvailable(out var playerPath)){
                return;
            }

            var localPaths = new List<string>();
            if (!await ExportWithProgressAsync(files, (file, localPath) => localPaths.Add(localPath), "Windows Media Player"))
                return;

            // ItemCount is the number of collected paths. Each path is escaped for XML before
            // being placed in a src attribute, so characters such as & or quotes do not break the
            // document.
            var m3u8Content = $@"<?wpl version=""1.0""?>
<smil>
    <head>
        <meta name=""Generator"" content=""RSminiplayer""/>
        <meta name=""ItemCount"" content=""{localPaths.Count}""/>
        <title>wmpPL</title>
    </head>
    <body>
        <seq>
            {String.Join("\n            ", localPaths.Select(p => $"<media src=\"{System.Security.SecurityElement.Escape(p)}\"/>"))}
        </seq>
    </body>
</smil>";

            // Same temporary-path approach as the M3U8 export, with a .wpl extension.
            var playlistPath = Path.ChangeExtension(Path.GetTempFileName(), ".wpl");
            File.WriteAllText(playlistPath, m3u8Content);

            try
            {
                Process process = new Process { StartInfo = { FileName = playerPath, Arguments = "\"" + playlistPath + "\"" } };
                process.Start();
            }
            catch (Exception ex)
            {
                // A launch failure is logged and the temporary playlist stays in place.
                LogHelper.Error("Cannot open WMP", ex);
            }
        }
        
        /// <summary>
        /// Same handler as ExportToWinamp with isWinamp false.
        /// </summary>
        public ICommand ExportToVlc { get; }


        #endregion Export to folder

        #region Export to ITunes

        /// <summary>
        /// Passes only the file paths to the export callback.
        /// </summary>
        public ICommand ExportToITunes { get; }

        #endregion Export to ITunes

        /// <summary>
        /// Per-file value: audio files get the Mae type and other files the MoeMaeMovies type.
        /// Duplicates of a selected track are included.
        /// </summary>
        public ICommand SendToMae { get; }

        /// <summary>
        /// Per-file value chosen by IsAudio, like SendToMae but without duplicates.
        /// </summary>
        public ICommand SendToMusic { get; }

        #region Burn on CD

        /// <summary>
        /// Passes the media file view models themselves, not paths, to the burn feature.
        /// </summary>
        public ICommand BurnOnCd { get; }

        #endregion Burn on CD

        #region Reorganize 4.16.6 feature

        /// <summary>
        /// Asks the user which reorganize rule to apply.
        /// </summary>
        public ICommand Reorder { get; }
        /// <summary>
        /// Applies the current settings without asking.
        /// </summary>
        public ICommand ReorderAll { get; }

        /// <summary>
        /// Reorganizes the selected files through a background job. Nothing runs unless the
        /// reorganize feature is allowed.
        /// </summary>
        private static void OnReorder(IEnumerable<MediaFileVm> files, bool askUser = true)
        {
            if(!TormeraKernelBase.FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.ReorganiseFiles))
                return;

            // A null rule means the current reorganize settings are used, the same as the
            // CurrentSettings dialog choice.
            if (!askUser)
            {
                MoManager.Instance.BackgroundJobs.ReorderFiles(files.Select(f => f.Entity), null);
                return;
            }

            string selectedRuleName;
            // The dialog returns the user's choice and, for SelectedRule, the chosen rule's name
            // through the out parameter.
            switch (DialogHelper.ShowCommandMenuReorganizeDialog(files.Select(f => f.Entity), out selectedRuleName))
            {
                case ReorganizeCollectionMessage.DialogResult.Cancel:
                    return;
                case ReorganizeCollectionMessage.DialogResult.CurrentSettings:
                    MoManager.Instance.BackgroundJobs.ReorderFiles(files.Select(f => f.Entity), null);
                    break;
                case ReorganizeCollectionMessage.DialogResult.SelectedRule:
                    // The rule is looked up by name; if no rule has that name, nothing is
                    // reordered.
                    var rule = Reorganize.RuleCollection.Instance[selectedRuleName];
                    if (rule != null)
                    {
                        MoManager.Instance.BackgroundJobs.ReorderFiles(files.Select(f => f.Entity), rule);
                    }
                    break;
                // Any other dialog result is treated as a cancel.
                default:
                    return;
            }

        }


        #endregion

        #region Convert with TB

        /// <summary>
        /// Adds the selection to the convert tab's queue.
        /// </summary>
        public ICommand ConvertWithTB { get; }

        /// <summary>
        /// The convert tab is opened only when files were actually added.
        /// </summary>
        public static void OnConvertWithTB(IEnumerable<MediaFileVm> files)
        {
            // A missing business-logic instance counts as false, so the tab is not switched.
            if (ConvertFilesBusinessLogic.Instance?.addFilesForConvertOrReconvert(files.Select(file => file.Entity)) ?? false)
            {
                GUITabSelector.Instance.selectTab(TormeraTabViews.ConvertFilesTab);
            }
        }

        #endregion

        #region Open folder

        /// <summary>
        /// Opens the folder that contains the file resolved from the command parameter.
        /// </summary>
        public ICommand OpenFolder { get; }
        /// <summary>
        /// Accepts a file view model or a track through GetFile; any other parameter resolves to
        /// null and is ignored.
        /// </summary>
        private static void OnOpenFolder(object item)
        {
            OnOpenFolder(GetFile(item)?.Entity);
        }

        /// <summary>
        /// Public overload for callers that already hold the entity. It does nothing for a null
        /// file, a file without file info, or file info that cannot open its folder.
        /// </summary>
        public static void OnOpenFolder(FileBase file)
        {

            if (file != null && file.FileInfo?.CanOpenContainingFolder == true)
            {
                file.FileInfo.OpenContainingFolder();
            }
        }

        #endregion Open folder

        #region Browse to file > from Prev CF

        /// <summary>
        /// Shows the selected file in its collection tab.
        /// </summary>
        public ICommand ShowInCollection { get; }

        /// <summary>
        /// Mae files are browsed in the Mae tab; all other files are browsed in the music tab as
        /// tracks.
        /// </summary>
        private static void OnBrowseToFile(MediaFileVm file)
        {
            if(file.Entity.IsMae)
            {
                MoManager.Instance.MaeTabBusinessLogic.BrowseToFile(file);
            }
            else
            {
                MoManager.Instance.MusicTabBusinessLogic.BrowseToTrack(file);
            }
        }

        #endregion Browse to file

        #region Browse to source > 11.1.4

        /// <summary>
        /// Opens the entity's source URL through the browsing helper.
        /// </summary>
        public ICommand BrowseSource { get; }

        #endregion Browse to source

        #region Create a playlist from artist/genre

        /// <summary>
        /// Each sends a playlist-generation message, filled from the first selected file, to the
        /// messenger.
        /// </summary>
        public ICommand PlaylistFromArtist { get; }
        public ICommand PlaylistFromGenre { get; }

        #endregion Create a playlist from artist/genre

        #region Show playlist/artist/album from dropdown

        /// <summary>
        /// Selects the first file's artist in the wishes and search view.
        /// </summary>
        public ICommand ShowArtist { get; }

        /// <summary>
        /// Passes both the artist name and uid, and skips files that have no artist.
        /// </summary>
        private static void selectArtistInLoad(MediaFileVm file)
        {
            if(file?.ArtistToUse != null)
            {                
                WishesAndSearchBusinessLogicBase.Instance.selectArtistInLoad(file.ArtistToUse.Name, file.ArtistToUse.Uid);
            }
        }
        #endregion Show playlist/artist/album from dropdown

        #region Wish list commands

        #region Artist

        /// <summary>
        /// Wishes every distinct artist of the selection.
        /// </summary>
        public ICommand WishArtist { get; }

        public ICommand UnwishArtist { get; }

        /// <summary>
        /// Drops files without an artist and removes duplicate artist objects. A missing uid is
        /// replaced by a placeholder; names are trimmed.
        /// </summary>
        private static IEnumerable<ArtistWish> GetArtistWishes(IEnumerable<MediaFileVm> files)
        {
            // Distinct uses the artist type's own equality, so two selected files share one wish
            // only when their artists compare equal.
            return files.Select(f => f.ArtistToUse)
                        .NotNull()
                        .Distinct()
                        .Select(a => new ArtistWish(a.Uid ?? "UNDEFINED_WISH_UID", a.Name.Trim()));
        }

        #endregion Artist

        #region Album

        public ICommand WishAlbum { get; }

        public ICommand UnwishAlbum { get; }

        /// <summary>
        /// One wish per album object. Albums that are null or have no artist are skipped, and the
        /// placeholder uid is used for both ids.
        /// </summary>
        private static IEnumerable<ArtistAlbumWish> GetAlbumWishes(IEnumerable<MediaFileVm> files)
        {
            // Grouping is by album object, so files of the same album collapse into one wish
            // holding all their track wishes.
            return files.GroupBy(f => f.Album)
                .Where(g => g.Key?.Artist != null)
                .Select(g => new ArtistAlbumWish(
                    "UNDEFINED_WISH_UID",                    
                    g.Key.Artist.Name.Trim(),
                    g.Key.Name.Trim(),
                    g.Select(GetTrackWish).ToList(),
                    "UNDEFINED_WISH_UID"
                ));
        }

        #endregion Album

        #region Track 

        public ICommand WishTrack { get; }

        public ICommand UnwishTrack { get; }

        /// <summary>
        /// Builds a wish from the file's artist name and title, both trimmed. Returns null when the
        /// file has no artist; a missing title stays null.
        /// </summary>
        private static TrackWish GetTrackWish(MediaFileVm file)
        {
            var artist = file.ArtistToUse?.Name;
            if (artist == null)
                return null;

            return new TrackWish("UNDEFINED_WISH_UID", artist.Trim(), file.Entity.Title?.Trim());
        }
        #endregion Track

        /// <summary>
        /// Thin wrapper that fixes the operation to Wish.
        /// </summary>
        private static void Wish(IEnumerable<BaseWish> wishes)
        {
            ExecuteWishOperation(wishes, WishOperation.Wish);
        }

        /// <summary>
        /// Thin wrapper that fixes the operation to Unwish.
        /// </summary>
        private static void Unwish(IEnumerable<BaseWish> wishes)
        {
            ExecuteWishOperation(wishes, WishOperation.Unwish);
        }

        /// <summary>
        /// Shared end point for all wish commands.
        /// </summary>
        private static void ExecuteWishOperation(IEnumerable<BaseWish> wishes, WishOperation wishOperation)
        {

            // Null wishes are removed and the sequence is materialized before it is handed to the
            // business logic.
            WishesAndSearchBusinessLogicBase.Instance.executeWishOperation(wishes.NotNull().ToList(), wishOperation);
        }

        #endregion Wish list commands

        #region Radio

        /// <summary>
        /// Shows the radio station behind the file, found through its autorip stream uid.
        /// </summary>
        public ICommand ShowStation { get; }

        #endregion Radio

        #region Artist
        /// <summary>
        /// Both search by the first selected file's artist name.
        /// </summary>
        public ICommand GoogleArtist { get; }
        public ICommand WikiArtist { get; }
        #endregion Artist

        public ICommand Rescan { get; }

        /// <summary>
        /// One static command shared by every menu entry that has no implementation yet; executing
        /// it shows the not-implemented notice.
        /// </summary>
        public static ICommand NotImplementedCommand { get; } =
            new RelayCommand(() => MoManager.ShowNotImplemented(null));

        /// <summary>
        /// Wraps a single-file action in a command that takes any parameter. A parameter that is
        /// neither a T nor a track with a T file reaches the action as null. Without a canExecute,
        /// the command is always enabled.
        /// </summary>
        protected static ICommand CreateSingleFileCommand<T>(Action<T> action, Func<T, bool> canExecute = null)
            where T : FileVm
        {
            return new RelayCommand<object>(obj => action(GetFile(obj) as T), obj => canExecute?.Invoke(GetFile(obj) as T) ?? true);
        }

        /// <summary>
        /// Wraps a multi-file action. On execute, the files are materialized into a list before the
        /// action runs. Files that are not T are dropped by OfType. Without a canExecute, the
        /// command is always enabled.
        /// </summary>
        protected static ICommand CreateFileCommand<T>(Action<IEnumerable<T>> action, Func<IEnumerable<T>, bool> canExecute = null, bool withDuplicates = false)
            where T : FileVm
        {
            // withDuplicates is passed to GetFiles so a selected track can also bring in its
            // duplicate files.
            return new RelayCommand<object>(obj => action(GetFiles(obj, withDuplicates).OfType<T>().ToList()),
                    obj => canExecute?.Invoke(GetFiles(obj, withDuplicates).OfType<T>()) ?? true);
        }

        /// <summary>
        /// Fixed-value tag edit. A new edit command is built for each execute and each can-execute
        /// check, and both run on the media files of the selection.
        /// </summary>
        protected static ICommand CreateEditTagCommand(MoColumns moColumn, object newValue, bool withDuplicates = false)
        {
            return new RelayCommand<object>(obj => EditTagCommand.CreateNew(moColumn, newValue).Execute(GetFiles(obj, withDuplicates).OfType<MediaFileVm>().ToArray()),
                obj => EditTagCommand.CreateNew(moColumn, newValue).CanExecute(GetFiles(obj, withDuplicates).OfType<MediaFileVm>().ToArray()));
        }

        /// <summary>
        /// Per-file tag edit: one edit command is built here and reused. If CreateNew returns null,
        /// execute does nothing and can-execute reports false.
        /// </summary>
        protected static ICommand CreateEditTagCommand(MoColumns moColumn, Func<MediaFileVm, object> newValueGetter, bool withDuplicates = false)
        {
            var command = EditTagCommand.CreateNew(moColumn, newValueGetter);
            return new RelayCommand<object>(obj => command?.Execute(GetFiles(obj, withDuplicates).OfType<MediaFileVm>().ToArray()), 
                obj => command?.CanExecute(GetFiles(obj, withDuplicates).OfType<MediaFileVm>().ToArray()) ?? false);
        }

        /// <summary>
        /// A file view model is returned as is, and a track yields its media file. Anything else,
        /// including null, gives null.
        /// </summary>
        public static FileVm GetFile(object item)
        {
            return (item as FileVm) ?? (item as MediaTrack)?.MediaFile;
        }

        /// <summary>
        /// Normalizes any selection shape into a de-duplicated array of file view models. Groups
        /// and collections are resolved recursively, and unknown types give an empty array.
        /// </summary>
        public static FileVm[] GetFiles(object obj, bool withDuplicates = false)
        {
            // Nothing selected
            if (obj == null)
                return new FileVm[0];

            // Single FileVm is selected
            if (obj is FileVm file)
                return new[] { file };

            // Single TagItem/MediaTrack is selected
            if (obj is MediaTrack track)
            {
                // Starts with the track's own file; a null file is removed by the NotNull filter
                // before returning.
                HashSet<FileVm> set = new HashSet<FileVm> { track.MediaFile };

                // For duplicates, adds the item's files that no track of the item refers to.
                // Example: item files A, B, C with tracks on A and B, selecting A gives {A, C}.
                if (withDuplicates)
                {
                    // A track without an item falls back to its own file only.
                    if (track.TrackItem != null)
                        set.UnionWith(track.TrackItem.MediaFiles.NotNull().Except(track.TrackItem.Tracks.Select(t => t.MediaFile)));
                    else if (track.MediaFile != null)
                        set.Add(track.MediaFile);
                }

                return set.NotNull().ToArray();
            }

            // Single GroupRichItem is selected
            if (obj is GroupRichItem groupRichItem)
                return GetFiles(groupRichItem.Tracks, withDuplicates);

            // Collection is selected
            if (obj is IEnumerable collection)
            {
                // The HashSet removes files that appear through more than one selected item, such
                // as a track and its group.
                HashSet<FileVm> set = new HashSet<FileVm>();
                foreach (object item in collection)
                {
                    // Each element is resolved with the same duplicates setting, so nested groups
                    // and tracks behave as they would on their own.
                    set.UnionWith(GetFiles(item, withDuplicates));
                }

                // Element order is not kept, because the result comes from a HashSet.
                return set.ToArray();
            }

            // Unknown parameter
            return new FileVm[0];
        }
    }
}
