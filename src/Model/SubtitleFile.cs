using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GlobalPlayer;

namespace MediaManager.Model
{
    /// <summary>
    /// A subtitle of a video: a subtitle file beside it or a subtitle stream inside it. The
    /// subtitles of a video are kept as an XML list in its <see cref="VideoInfo.Subtitles"/>.
    /// </summary>
    public class SubtitleFile
    {
        public enum SubtitleTypes
        {
            /// <summary>
            /// A subtitle text file.
            /// </summary>
            Text,

            /// <summary>
            /// A subtitle stream inside the video file.
            /// </summary>
            Embedded
        }

        public string FilePath { get; set; }

        public string Name { get; set; }

        public string Language { get; set; }

        public SubtitleTypes SubtitleType { get; set; }

        /// <summary>
        /// The subtitle text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The subtitle's timing is still to be synchronized with the video.
        /// </summary>
        public bool ToBeSynchronized { get; set; }

        [XmlIgnore]
        public MediaFile MediaFile { get; set; }

        /// <summary>
        /// Reads the text from <see cref="FilePath"/>. Without <paramref name="reload"/> a text that
        /// is already there is kept. Errors are logged, or thrown when
        /// <paramref name="throwOnError"/> is set.
        /// </summary>
        public async Task LoadAsync(CancellationToken cancellationToken, bool reload, bool throwOnError)
        {
            if (!reload && !string.IsNullOrEmpty(Text))
            {
                return;
            }

            try
            {
                var text = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath)
                        ? MediaPlayerNET.Instance.GetFileTextWithEncoding(FilePath)
                        : null;
                }, cancellationToken);

                if (text != null)
                {
                    Text = text;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (throwOnError)
                {
                    throw;
                }

                LogHelper.Error($"Cannot load the subtitle '{FilePath}'", e);
            }
        }

        public override string ToString()
        {
            return Name ?? FilePath;
        }
    }
}
