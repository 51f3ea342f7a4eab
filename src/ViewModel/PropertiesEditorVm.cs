/*
 * Backs a properties editor: the UI edits a clone of an item's editable data, and on save only the
 * modified properties are copied back to the item. When exactly one media file is shown, it also
 * manages that file's subtitles. These are read from the file's serialized subtitle text in
 * Initialize and written into the edited data on save. SingleMediaFile, the save command and the
 * tag commands read state that Initialize sets, so it must run first. Selecting a subtitle cancels
 * any earlier decoding and starts loading the new one when it is embedded.
 */
using AudialsItems;
using GlobalPlayer;
using ManagedInterfaces;
using ManagedInterfaces.EditableItems;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using RapidSolution.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
namespace MediaManager.ViewModel
{
	public class PropertiesEditorVm : BindableObject
	{
		public class SubtitleFileWrapper : BindableObject
		{
			private bool isDecoding;
			public SubtitleFile SubtitleFile
			{
				get;
				set;
			}
			public bool IsDecoding
			{
				get
				{
					return isDecoding;
				}
				set
				{
					SetAndNotify(ref isDecoding, value, "IsDecoding");
				}
			}

			/// <summary>
			/// Only embedded subtitles are loaded. IsDecoding is set around the load so the view
			/// can show progress.
			/// </summary>
			internal async void StartDecoding(CancellationToken cancellationToken)
			{
				if (SubtitleFile?.SubtitleType == SubtitleFile.SubtitleTypes.Embedded)
				{
					IsDecoding = true;
					await SubtitleFile.LoadAsync(cancellationToken, false, false);
					IsDecoding = false;
				}
			}
		}
		/// <summary>
		/// The item's own data, which receives the changes on save. editableData is the working
		/// clone bound to the view.
		/// </summary>
		private MoEditableData originalEditableData;
		private MoEditableData editableData;
		private MoItemDisplayData itemDisplayData;
		private bool showSubtitles;
		private CancellationTokenSource cancellationTokenSource;
		private SubtitleFileWrapper selectedSubtitle;
		public ObservableCollection<SubtitleFileWrapper> Subtitles { get; } = new ObservableCollection<SubtitleFileWrapper>();
		public MoEditableData EditableData
		{
			get
			{
				return editableData;
			}
			private set
			{
				SetAndNotify(ref editableData, value, "EditableData");
			}
		}
		public MoItemDisplayData ItemDisplayData
		{
			get
			{
				return itemDisplayData;
			}
			private set
			{
				SetAndNotify(ref itemDisplayData, value, "ItemDisplayData");
			}
		}
		public bool ShowSubtitles
		{
			get
			{
				return showSubtitles;
			}
			set
			{
				SetAndNotify(ref showSubtitles, value, "ShowSubtitles");
			}
		}
		public SubtitleFileWrapper SelectedSubtitle
		{
			get
			{
				return selectedSubtitle;
			}
			set
			{
				// Runs only on an actual change. The previous token is cancelled so the earlier
				// selection's load can stop, and each selection gets a fresh source. Selecting
				// null just cancels.
				if (SetAndNotify(ref selectedSubtitle, value, "SelectedSubtitle"))
				{
					cancellationTokenSource?.Cancel();
					cancellationTokenSource = new CancellationTokenSource();
					value?.StartDecoding(cancellationTokenSource.Token);
				}
			}
		}
		public MediaFile SingleMediaFile
		{
			get
			{
				// Returns null for zero files, for several files, or for an entity that is not a
				// MediaFile.
				if (itemDisplayData.Files.Count() == 1 && itemDisplayData.Files.First().Entity is MediaFile result)
				{
					return result;
				}
				return null;
			}
		}
		public ICommand SaveCommand
		{
			get;
		}
		public ICommand OpenFolderCommand
		{
			get;
		}
		public ICommand MusicTagsFromInternetCommand
		{
			get;
		}
		public ICommand MovieTagsFromInternetCommand
		{
			get;
		}
		public PropertiesEditorVm()
		{
			SaveCommand = new RelayCommand(OnSave);
			OpenFolderCommand = new RelayCommand(() =>
			{
				CommandsCenterBase.OnOpenFolder((MediaFile)editableData.Target);
			});
			MusicTagsFromInternetCommand = new RelayCommand<Window>(SearchMusicTags, IsAutotaggingAllowed);
			MovieTagsFromInternetCommand = new RelayCommand<Window>(SearchMovieTags, IsAutotaggingAllowed);
		}
		private void SearchMusicTags(Window owner)
		{
			CommandsCenterBase.SearchMusicTagsFromInternet(itemDisplayData.Files.OfType<MediaFileVm>(), owner, EditableData);
		}
		private void SearchMovieTags(Window owner)
		{
			CommandsCenterBase.SearchMovieTagsFromInternet(itemDisplayData.Files.OfType<MediaFileVm>().FirstOrDefault(), EditableData, owner, autoSearch: false, canEditTags: false, isSaveTags: false);
		}
		private bool IsAutotaggingAllowed(Window owner)
		{
			// Tag search is enabled only for exactly one file. Missing display data also yields
			// false, because null is not equal to 1.
			if (itemDisplayData?.Files.Count() != 1)
			{
				return false;
			}
			return true;
		}
		public void Initialize(MoItemDisplayData itemDisplayData)
		{
			ItemDisplayData = itemDisplayData;
			originalEditableData = itemDisplayData.EditableData;
			// Edits go to a clone, so closing without saving leaves the item's data untouched.
			// Only the clone enters edit mode.
			EditableData = itemDisplayData.EditableData.Clone();
			EditableData.IsInEditMode = true;
			MediaFile singleMediaFile = SingleMediaFile;
			// With several files or a non-media file, the subtitle list stays empty.
			Subtitles.Clear();
			if (singleMediaFile == null)
			{
				return;
			}
			List<SubtitleFile> subtitleFiles = XmlSerializerHelper.DeserializeFromText<List<SubtitleFile>>(singleMediaFile.Video.Subtitles, false);
			// Each deserialized subtitle is linked back to its media file.
			subtitleFiles.ForEach(s =>
			{
				s.MediaFile = singleMediaFile;
			});
			subtitleFiles.Select(s => new SubtitleFileWrapper
			{
				SubtitleFile = s
			}).ForEach(Subtitles.Add);
		}
		private void OnSave()
		{
			if (editableData != null)
			{
				// The subtitle list is serialized into the working copy first, so
				// CopyModifiedPropertiesTo carries it over with the other edits.
				editableData.Subtitles.Value = XmlSerializerHelper.SerializeAsText((from s in Subtitles
					select s.SubtitleFile).ToList(), null);
				editableData?.CopyModifiedPropertiesTo(originalEditableData);
				// The item currently on display is told that its data changed, so views bound to
				// it can refresh.
				if (GlobalItemDisplayDataModel.Instance.CurrentDisplayItem is MoItemDisplayData moItemDisplayData)
				{
					moItemDisplayData.EditableData.NotifyIsModified();
				}
			}
		}
		public SubtitleFileWrapper AddSubtitle(string filePath)
		{
			MediaFile singleMediaFile = SingleMediaFile;
			// Returns null when there is no single media file, or when a subtitle with exactly the
			// same path string is already listed.
			if (singleMediaFile == null || Subtitles.Any(s => s.SubtitleFile.FilePath == filePath))
			{
				return null;
			}
			SubtitleFile subtitleFile = new SubtitleFile
			{
				FilePath = filePath,
				Name = Path.GetFileName(filePath),
				MediaFile = singleMediaFile,
				SubtitleType = SubtitleFile.SubtitleTypes.Text,
				Text = MediaPlayerNET.Instance.GetFileTextWithEncoding(filePath)
			};
			SubtitleFileWrapper subtitleFileWrapper = new SubtitleFileWrapper
			{
				SubtitleFile = subtitleFile
			};
			Subtitles.Add(subtitleFileWrapper);
			// Selecting the new entry goes through the selection setter, which does not decode a
			// text subtitle.
			SelectedSubtitle = subtitleFileWrapper;
			return subtitleFileWrapper;
		}
	}
}
