using System;
using MediaManager.Model;
using MediaManager.Scanning;
using MediaManager.Tagging;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Writes the tags kept in the library into the media files.
    /// </summary>
    public class SaveTagsJob : BackgroundJob
    {
        public SaveTagsJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeTagged;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_SaveTags"), GetDeviceOrPluginName(Device));

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            if (!(fileItem.File is MediaFile mediaFile))
            {
                fileItem.FailReason = FailReasons.TagsNotSupported;
                return false;
            }

            var fileInfo = mediaFile.FileInfo;
            if (fileInfo == null || !fileInfo.Exists)
            {
                fileItem.FailReason = FailReasons.MissingFile;
                return false;
            }

            DeviceWatcher.IgnorePath(fileInfo.Path);
            MoManager.Instance.TagsAnalyzer.SaveTags(mediaFile, GetTags(mediaFile));

            // The file changed; its data is taken again so the next scan sees it as up to date.
            fileInfo = mediaFile.FileInfo;
            mediaFile.Size = fileInfo.Length;
            mediaFile.ModifiedTime = fileInfo.LastModifiedTime;
            mediaFile.Hash = fileInfo.FileHash;
            mediaFile.ScanTime = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// The tags of the file as the library holds them.
        /// </summary>
        internal static TagsCollection GetTags(MediaFile mediaFile)
        {
            return new TagsCollection
            {
                Genre = mediaFile.Genre,
                Artist = mediaFile.Artist,
                AlbumArtist = mediaFile.AlbumArtist,
                Album = mediaFile.Album,
                PureTitle = mediaFile.PureTitle,
                TitleSuffix = mediaFile.TitleSuffix,
                TrackNumber = mediaFile.TrackNumber,
                Year = mediaFile.Year,
                Lyrics = mediaFile.Lyrics
            };
        }
    }
}
