namespace MediaManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using TormeraComponents.MM;

    using TormeraItems;
    using Controls.TagDialog;
    using DeviceConfig;

    using GalaSoft.MvvmLight.Messaging;

    using log4net;

    using BackgroundJobs;
    using Config;
    using Data;
    using Jobs;
    using ManagedConfig;
    using Model;

    using BelsaTra.Utils;

    using Player;

    using SpecializedCollections;

    using TabPlaylists;

    using Utils;

    using ViewModel;

    /// <summary>
    /// MusicOrganizer interface implementation.
    /// </summary>
    internal class MusicOrganizer : IMusicOrganizer
    {
        #region Public

        /// <summary>
        /// Gets a value indicating whether Anywhere is enabled.
        /// </summary>
        public bool IsAnywhereEnabled => AnywhereConfig.Instance.FeatureEnabled && !this.IsOutdatedProtocolVersion;

        /// <summary>
        /// Gets a value indicating whether outdated protocol version.
        /// </summary>
        public bool IsOutdatedProtocolVersion => false;

        #endregion

        #region Private

        private readonly MoManager moManager;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="moManager">Instance of <see cref="MoManager"/>.</param>
        public MusicOrganizer(MoManager moManager)
        {
            this.moManager = moManager;
        }

        /// <summary>
        /// Cuts a track.
        /// </summary>
        /// <param name="file">File to cut.</param>
        public void CutTrack(MediaFile file)
        {
            TormeraComponents.Utils.AudioCutterHelper.CutFile(file);
        }

        /// <summary>
        /// Sets reviewed state.
        /// </summary>
        public bool SetReviewed(MediaFile file, bool isReviewed)
        {
            file.IsReviewed = isReviewed;
            file.Notify();
            return true;
        }

        /// <summary>
        /// Plays track.
        /// </summary>
        /// <param name="file">File to play.</param>
        public bool Play(MediaFile file)
        {
            return CustomLivePlayer.Instance.PlayFile(file);
        }

        /// <summary>
        /// Gets duplicates for specific track.
        /// </summary>
        public List<MediaFile> GetDuplicates(string artist, string title, bool isVideo)
        {
            var normalizedArtist = artist.ToNullIfEmpty().ToNormalizedString();
            var normalizedTitle = title.ToNullIfEmpty().ToNormalizedString();

            // Matching needs the same media kind and equal normalized artist and title; visible
            // duplicates sort first, then higher QualityScore.
            return this.moManager.Data.RealMediaFiles.Where(f => (isVideo && f.IsVideo || !isVideo && f.IsAudio) && Equals(normalizedArtist, f.ArtistToUse.ToNormalizedString()) && Equals(normalizedTitle, f.NormalizedTitle)).OrderByDescending(f => f.IsDuplicateVisible).ThenByDescending(f => f.QualityScore).ToList();
        }

        /// <summary>
        /// Gets the best duplicate.
        /// </summary>
        public MediaFile GetBestDuplicate(string artist, string title, bool isVideo)
        {
            // Returns null when no track matches.
            return this.GetDuplicates(artist, title, isVideo).FirstOrDefault();
        }

        /// <summary>
        /// Saves tags to the file.
        /// </summary>
        public void SaveTagsFromCapture(MediaFile mediaFile, TagsInformation tags)
        {
            // We need to manually assign this information
            if (!string.IsNullOrEmpty(tags.Artist))
            {
                // A non-empty capture artist overwrites both the artist and the album artist;
                // empty tag values leave existing data untouched.
                mediaFile.Artist = mediaFile.AlbumArtist = tags.Artist;
            }
            if (!string.IsNullOrEmpty(tags.Album))
            {
                mediaFile.Album = tags.Album;
            }
            if (!string.IsNullOrEmpty(tags.Title))
            {
                mediaFile.SetTitle(tags.Title);
            }

            // Tags are saved before reorganizing so the file is renamed or moved using the new
            // values.
            this.moManager.TagsAnalyzer.SaveTags(mediaFile, SaveTagsJob.GetTags(mediaFile));
            this.moManager.ReorganizeManager.Reorganize(mediaFile);
        }

        /// <summary>
        /// Deletes the specified files.
        /// </summary>
        /// <param name="files">Files to delete.</param>
        /// <param name="createBgJob">True to create background job (usually true for user interactions).</param>
        /// <param name="silent">True to not show any message to user.</param>
        public async void DeleteFiles(IEnumerable<FileBase> files, bool createBgJob, bool silent)
        {
            // Materialised once because the sequence is enumerated several times during deletion.
            var filesArrray = files.ToArrayIfNeeded();
            if (filesArrray.Length == 0)
            {
                return;
            }

            // async void: exceptions cannot reach the caller, so every failure is only logged
            // here, and callers return before deletion finishes.
            try
            {
                await Task.Run(() => this.OnDeleteFiles(filesArrray, silent, createBgJob));
            }
            catch (Exception ex)
            {
                LogHelper.Error("MusicOrganizer.DeleteFiles", ex);
            }
        }

        private void OnDeleteFiles(FileBase[] files, bool silent, bool createBgJob)
        {
            // Playback is stopped first so files being deleted are not held open by the player.
            DeleteJob.StopPlayingIfNeeded(files);

            // Playlists are collected before deletion, while their tracks still reference the
            // entities.
            var removedFromPlaylists = this.moManager.PlaylistsTabBusinessLogic.MiniPlayerVm.UserPlaylists.Where(p => p.MediaFiles.Select(f => f.Entity).Intersect(files).Any()).ToList();
            if (!silent)
            {
                if (removedFromPlaylists.Count > 0 && !MediaManagerConfig.Instance.DontShowRemovedFromPlaylistDialog)
                {
                    var message = string.Format(GUIUtils.GetStringResource(files.Length == 1 ? "DeleteFiles_RemoveFromPlaylists_Single" : "DeleteFiles_RemoveFromPlaylists_Multiple"), files.Length);
                    var options = new TaskDialogOptions
                    {
                        MainInstruction = message,
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                        VerificationText = GUIUtils.GetStringResource("IDS_DontShowAgain_Text")
                    };

                    var result = TaskDialog.Show(options);
                    // The Yes/No answer is not used; playlist entries are removed in every case,
                    // and the dialog only informs the user and records "don't show again".
                    if (result.VerificationChecked == true)
                    {
                        MediaManagerConfig.Instance.DontShowRemovedFromPlaylistDialog = true;
                    }
                }
            }

            removedFromPlaylists?.ForEach(
                p =>
                    {
                        var plItems = p.MediaTracks.OfType<UserMediaTrack>().Where(mt => files.Contains(mt.MediaFile?.Entity)).Select(m => m.Entry).NotNull().ToList();
                        MMHolder.PlaylistsTabBusinessLogic.RemoveFromPlaylist(p.Playlist as UserPlaylist, plItems);
                    });

            // With createBgJob false, every file, search result or not, is removed directly from
            // the data store.
            if (createBgJob)
            {
                // We need to remove search results immediately and do not run a background job (downloader jobs are running at this time) to delete them.
                var searchResultFiles = files.OfType<MediaFile>().Where(f => f.IsSearchResult).ToList();
                this.moManager.Data.Remove(searchResultFiles, true);

                // Delete all files that are not search results
                this.moManager.BackgroundJobs.DeleteFiles(files.Except(searchResultFiles).ToArray());
            }
            else
            {
                this.moManager.Data.Remove(files, true);
            }

            // UpdateVms is false; the AllFiles view is reset explicitly on the next line instead.
            Messenger.Default.Send(new DataUpdateMessage(files) { UpdateVms = false }, MessengerTokens.DataUpdate);
            this.moManager.DataVm.AllFiles.ResetAndUpdate();
        }

        /// <summary>
        /// Adds an active Tormera session.
        /// </summary>
        public int StartTormeraSession(SourceType source, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty or null name gets a fixed fallback, so a session is always created.
                name = "Unknown Session";
            }

            var session = new Session
            {
                SourceType = source,
                Name = name,
                StartTime = DateTime.Now
            };

            this.moManager.Data.AddAndSave(session);
            return session.Id;
        }

        /// <summary>
        /// Ends an active Tormera session which is present in the database.
        /// </summary>
        public void EndTormeraSession(int sessionId)
        {
            var session = this.moManager.Data.GetSession(sessionId);
            // Unknown ids are ignored without error.
            if (session != null)
            {
                session.EndTime = DateTime.Now;
                MoData.SaveChanges(session);
            }
        }
    }
}
