/*
 * Builds each job directly for one Fix device whose root is a new music folder, then runs it
 * synchronously, so no waiting is needed. The entries are MediaFile or OtherFile objects set on
 * the test's collection and never added to MoData. Run hands each file to the job together with
 * its current TemporaryStates and then runs the job once. WriteMp3 writes files with "Old" tags,
 * so each test can see which tags a job replaced and which it removed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaManager.BackgroundJobs;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.BackgroundJobs
{
	/// <summary>
	/// The background jobs behind the music organizer's saving of tags and deleting of files, and
	/// the subtitle sync job, run on a local device. The jobs reach the module's tags analyzer and
	/// data through MoManager; the host's sync tool is not installed here.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class SaveTagsAndDeleteJobTests : DataFolderTestBase
	{
		private readonly string music;
		private readonly Device device;
		private readonly Collection collection;

		public SaveTagsAndDeleteJobTests()
		{
			music = Path.Combine(Folder, "music");
			Directory.CreateDirectory(music);
			// The static DeviceIO factory is set in the constructor, so every test's jobs find it
			// already set.
			DeviceIO.Factory = new DeviceIOFactory();
			device = new Device { Id = "Jobs", Name = "Jobs", Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(music) };
			collection = new Collection { Device = device };
		}

		private string WriteMp3(string name)
		{
			var path = Path.Combine(music, name);
			TestMp3.Write(path, tag =>
			{
				tag.Performers = new[] { "Old Artist" };
				tag.Title = "Old Title";
				tag.Genres = new[] { "Old Genre" };
			});
			return path;
		}

		private static void Run(BackgroundJob job, params FileBase[] files)
		{
			// Each file is passed with the state it has at that moment. ToDictionary throws if the
			// same file is passed twice.
			job.AddNewFiles(files.ToDictionary(f => f, f => f.TemporaryStates));
			job.Run();
		}

		[Fact]
		public void ASaveTagsJobWritesTheLibraryTagsIntoTheFile()
		{
			var path = WriteMp3("a.mp3");
			// The job is expected to write the title as PureTitle plus TitleSuffix, which gives
			// "New Title (Live)". The entry has no genre, so "Old Genre" must disappear from the
			// file.
			var mediaFile = new MediaFile
			{
				Collection = collection,
				Path = path,
				Artist = "New Artist",
				Album = "New Album",
				PureTitle = "New Title",
				TitleSuffix = "(Live)",
				Year = 2001,
				TemporaryStates = TemporaryStates.ToBeTagged,
			};
			var job = new SaveTagsJob(device);

			Run(job, mediaFile);

			Assert.Equal(FileStates.Success, job.GetFileItem(mediaFile).State);
			Assert.Equal(TemporaryStates.None, mediaFile.TemporaryStates);
			using (var file = TagLib.File.Create(path))
			{
				Assert.Equal("New Artist", file.Tag.JoinedPerformers);
				Assert.Equal("New Album", file.Tag.Album);
				Assert.Equal("New Title (Live)", file.Tag.Title);
				Assert.Equal(2001u, file.Tag.Year);
				Assert.Empty(file.Tag.Genres);
			}
			// After the write the entry's size and hash must match the file as it now is on disk.
			Assert.Equal(new FileInfo(path).Length, mediaFile.Size);
			Assert.Equal(FileUtils.BuildFileHash(path), mediaFile.Hash);
		}

		[Fact]
		public void FilesTheSaveTagsJobCannotTagFailAndKeepTheirState()
		{
			// A text file cannot hold tags, and missing.mp3 is never written. The two files fail
			// for different reasons.
			var other = new OtherFile { Collection = collection, Path = Path.Combine(music, "a.txt"), TemporaryStates = TemporaryStates.ToBeTagged };
			File.WriteAllText(other.Path, "text");
			var missing = new MediaFile { Collection = collection, Path = Path.Combine(music, "missing.mp3"), TemporaryStates = TemporaryStates.ToBeTagged };
			var job = new SaveTagsJob(device);

			Run(job, other, missing);

			Assert.Equal(FailReasons.TagsNotSupported, job.GetFileItem(other).FailReason);
			Assert.Equal(FailReasons.MissingFile, job.GetFileItem(missing).FailReason);
			Assert.All(new FileBase[] { other, missing }, f =>
			{
				Assert.Equal(FileStates.Failed, job.GetFileItem(f).State);
				// A failed file keeps ToBeTagged, so the work stays pending.
				Assert.Equal(TemporaryStates.ToBeTagged, f.TemporaryStates);
			});
			Assert.Equal("text", File.ReadAllText(other.Path));
		}

		[Fact]
		public void ADeleteJobDeletesTheFileAndAFileAlreadyGoneCountsAsDeleted()
		{
			var present = new MediaFile { Collection = collection, Path = WriteMp3("a.mp3"), TemporaryStates = TemporaryStates.ToBeDeleted };
			// gone.mp3 is never written, and the job must still count it as deleted. kept.mp3 is
			// not given to the job and must survive.
			var gone = new MediaFile { Collection = collection, Path = Path.Combine(music, "gone.mp3"), TemporaryStates = TemporaryStates.ToBeDeleted };
			var kept = WriteMp3("kept.mp3");
			var job = new DeleteJob(device);

			Run(job, present, gone);

			Assert.False(File.Exists(present.Path));
			Assert.True(File.Exists(kept));
			Assert.All(new[] { present, gone }, f =>
			{
				Assert.Equal(FileStates.Success, job.GetFileItem(f).State);
				Assert.False(f.TemporaryStates.HasFlag(TemporaryStates.ToBeDeleted));
			});
		}

		[Fact]
		public void ASubtitleTheSyncToolLeavesUnsyncedStaysMarkedAndTheJobFailsTheFile()
		{
			var srt = Path.Combine(music, "a.srt");
			// An SRT file holding a single cue.
			File.WriteAllText(srt, "1\n00:00:01,000 --> 00:00:02,000\nHello\n");
			var mediaFile = new MediaFile { Collection = collection, Path = WriteMp3("a.mp3"), TemporaryStates = TemporaryStates.ToBeSynced };
			// The entry stores its subtitles as XML text of a SubtitleFile list that has one entry
			// marked for syncing.
			mediaFile.Video.Subtitles = RapidSolution.Utils.XmlSerializerHelper.SerializeAsText(new List<SubtitleFile> { new SubtitleFile { FilePath = srt, ToBeSynchronized = true } }, null);
			var job = new SyncSubtitleJob(device);

			Run(job, mediaFile);

			Assert.Equal(FileStates.Failed, job.GetFileItem(mediaFile).State);
			Assert.True(File.Exists(srt));
			// The stored list must still hold the same path and still be marked for syncing.
			var subtitle = Assert.Single(RapidSolution.Utils.XmlSerializerHelper.DeserializeFromText<List<SubtitleFile>>(mediaFile.Video.Subtitles));
			Assert.Equal(srt, subtitle.FilePath);
			Assert.True(subtitle.ToBeSynchronized);
		}
	}
}
