// Stand-in for the host program's subtitle search dialog: no dialog is shown, so nothing is searched or changed; the
// subtitles already kept with a file are the ones stored in its video tags.
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using MediaManager.Model;
using MediaManager.ViewModel;

namespace TormeraItems
{
    public class SubtitleSearchVm
    {
        private readonly MediaFile mediaFile;

        public SubtitleSearchVm(MediaFile mediaFile)
        {
            this.mediaFile = mediaFile;
            ExistingSubtitles = GetAllSubtitles(mediaFile).Select(s => new PropertiesEditorVm.SubtitleFileWrapper { SubtitleFile = s }).ToList();
        }

        /// <summary>
        /// True when the user changed the subtitles in the dialog; never, here.
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// The subtitles the file had when the dialog was opened.
        /// </summary>
        public List<PropertiesEditorVm.SubtitleFileWrapper> ExistingSubtitles { get; }

        /// <summary>
        /// Stores the dialog's subtitle list in the file's video tags.
        /// </summary>
        public void SaveSubtitlesToFile()
        {
            mediaFile.Video.Subtitles = XmlSerializerHelper.SerializeAsText(ExistingSubtitles.Select(s => s.SubtitleFile).ToList());
        }

        /// <summary>
        /// The subtitles stored in the video tags of a file, each linked to the file; empty when it has none.
        /// </summary>
        public static List<SubtitleFile> GetAllSubtitles(MediaFile file)
        {
            var text = file?.Video?.Subtitles;
            var subtitles = string.IsNullOrEmpty(text) ? null : XmlSerializerHelper.DeserializeFromText<List<SubtitleFile>>(text, false);
            subtitles = subtitles ?? new List<SubtitleFile>();
            subtitles.ForEach(s => s.MediaFile = file);
            return subtitles;
        }
    }
}
