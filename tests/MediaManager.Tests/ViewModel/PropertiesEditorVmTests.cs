/*
 * Drives PropertiesEditorVm the way the host's dialog does, on files scanned from a local folder.
 * ScannedFilesAsync writes and scans mp3 files and returns their view models in path order;
 * OpenEditor runs the Properties command and builds and initializes an editor from the
 * EditPropertiesMessage it sends. Subtitles live in a media file's video part as XML text, which
 * Subtitles deserializes. One test follows an added subtitle from the editor to the entity and the
 * database file; the other checks which subtitles a multi-file selection shows and saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using RapidSolution.Utils;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	/// <summary>
	/// The properties editor as the host's dialog opens it: the Music tab's Properties command
	/// sends the display data of the selected files of a scanned device, the test plays the dialog
	/// that initializes a PropertiesEditorVm with it, edits and saves.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class PropertiesEditorVmTests : MoTestDeviceTestBase
	{
		private async Task<MediaFileVm[]> ScannedFilesAsync(params string[] titles)
		{
			var folder = Path.Combine(Folder, "music");
			foreach (var title in titles)
			{
				TestMp3.Write(Path.Combine(folder, title + ".mp3"), "Alpha", title);
			}
			var device = await MoTestDevice.LoadAsync(folder, watch: false);
			await MoTestDevice.ScanAsync(device);
			// Ordered by path, so for "One" and "Two" files[0] is One.mp3 and files[1] Two.mp3.
			var files = MoManager.Instance.Data.GetFiles(device.Collection).OrderBy(f => f.Path).ToArray();
			await MoTestDevice.WaitUntil(() => files.All(f => MoManager.Instance.DataVm.GetVm(f) != null));
			return files.Select(f => (MediaFileVm)MoManager.Instance.DataVm.GetVm(f)).ToArray();
		}

		private static PropertiesEditorVm OpenEditor(object selection)
		{
			var recipient = new object();
			PropertiesEditorVm editor = null;
			// The editor is built inside the handler while Execute runs; if no message arrives,
			// null is returned.
			Messenger.Default.Register<EditPropertiesMessage>(recipient, MessengerTokens.EditProperties, m =>
			{
				editor = new PropertiesEditorVm();
				editor.Initialize(m.ItemDisplayData);
			});
			try
			{
				MoManager.Instance.MusicTabVm.Commands.Properties.Execute(selection);
			}
			finally
			{
				// Unregistered in finally, so later commands build no extra editors.
				Messenger.Default.Unregister(recipient);
			}
			return editor;
		}

		private static List<SubtitleFile> Subtitles(MediaFile file)
		{
			return XmlSerializerHelper.DeserializeFromText<List<SubtitleFile>>(file.Video.Subtitles);
		}

		[Fact]
		public async Task ASubtitleAddedInTheEditorReachesTheFileOnlyWhenSavedAndIsStored()
		{
			var fileVm = (await ScannedFilesAsync("Song")).Single();
			var srt = Path.Combine(Folder, "Song.srt");
			File.WriteAllText(srt, "1\n00:00:01,000 --> 00:00:02,000\nHello\n");
			var editor = OpenEditor(fileVm);
			var updates = new List<DataUpdateMessage>();
			// Collects the data updates sent during the save, to check that the file is sent for
			// saving to the database.
			Messenger.Default.Register<DataUpdateMessage>(updates, MessengerTokens.DataUpdate, updates.Add);

			try
			{
				Assert.Same(fileVm.Entity, editor.SingleMediaFile);
				Assert.Equal("Song.srt", editor.AddSubtitle(srt).SubtitleFile.Name);
				// A second add of the same path returns null, so each subtitle is listed once.
				Assert.Null(editor.AddSubtitle(srt));
				// Nothing reaches the entity before the save.
				Assert.Empty(Subtitles(fileVm.Entity));

				editor.SaveCommand.Execute(null);
			}
			finally
			{
				Messenger.Default.Unregister(updates);
			}

			var saved = Assert.Single(Subtitles(fileVm.Entity));
			Assert.Equal(srt, saved.FilePath);
			Assert.Contains("Hello", saved.Text);
			Assert.Contains(updates, u => u.Entities.SequenceEqual(new EntityBase[] { fileVm.Entity }) && u.SaveToDataBase != DataUpdateMessage.SaveMode.Off);
			// Flushes pending database writes, so VideoInfos.xml holds the subtitle name.
			MoManager.Instance.Data.SaveChangesAndWait();
			Assert.Contains("Song.srt", File.ReadAllText(Path.Combine(Folder, "Database", "VideoInfos.xml")));
		}

		[Fact]
		public async Task TheEditorListsTheSubtitlesOfOneFileAndForSeveralFilesOnlyTheirCommonValueAndSavesNone()
		{
			var files = await ScannedFilesAsync("One", "Two");
			var text = XmlSerializerHelper.SerializeAsText(new List<SubtitleFile> { new SubtitleFile { FilePath = "One.srt", Name = "One", Text = "Hi" } }, null);
			// One gets a subtitle straight on its entity; Two keeps none.
			files[0].Entity.Video.Subtitles = text;

			var subtitle = Assert.Single(OpenEditor(files[0]).Subtitles).SubtitleFile;
			Assert.Equal("Hi", subtitle.Text);
			Assert.Same(files[0].Entity, subtitle.MediaFile);

			var editor = OpenEditor(files);
			// With two files there is no single media file, and since their subtitles differ the
			// common value is null.
			Assert.Null(editor.SingleMediaFile);
			var reused = OpenEditor(files[0]);
			// Initializing a single-file editor with the two-file display data replaces its list
			// with an empty one.
			reused.Initialize(editor.ItemDisplayData);
			Assert.Empty(reused.Subtitles);
			// Adding is refused while the editor has no single file.
			Assert.Null(editor.AddSubtitle(Path.Combine(Folder, "Two.srt")));
			Assert.Null(editor.EditableData.Subtitles.Value);
			editor.SaveCommand.Execute(null);
			// Saving the two-file editor leaves One's subtitles unchanged.
			Assert.Equal(text, files[0].Entity.Video.Subtitles);
			files[1].Entity.Video.Subtitles = text;
			// Once both files hold the same text, a new editor shows it as the common value.
			Assert.Equal(text, OpenEditor(files).EditableData.Subtitles.Value);
		}
	}
}
