/*
 * Hands recordings to the module through MoInterfaceForPPQ.addTormeraFileToMO, starts the job it
 * returns and waits until the job leaves the started state. The target is a local folder device
 * with the rule "Artist - Title", added to the device manager, so a recording moved into it is
 * named from its tags and added to the collection. With a custom output folder the file is named
 * after the description in the queue. A folder outside the device gets only the moved file, and a
 * second run on a recording that has already been moved fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using PostProcessing;
using TormeraItems;
using Xunit;

namespace MediaManager.Tests.Jobs
{
	/// <summary>
	/// The host's post-processing queue hands a finished recording to the module through
	/// MoInterfaceForPPQ and starts the job it gets back; the module's jobs queue then runs it. The
	/// target is a local folder device loaded as the module does it and listed in the module's
	/// device manager.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class ImportRecordingTests : MoTestDeviceTestBase
	{
		private async Task<Device> TargetDeviceAsync()
		{
			// Watching is off, so the collection changes only through the job itself.
			var device = await MoTestDevice.LoadAsync(Path.Combine(Folder, "music"), watch: false);
			device.MusicSimpleRuleName = "Artist - Title";
			// The job finds its target by TargetDeviceId, so the device must be known to the
			// device manager.
			MoManager.Instance.DeviceManager.AddDevice(device, true);
			return device;
		}

		private static TormeraItemData Recording(string path, Device device)
		{
			// The tags in fileTagsData, not those in the file, drive the rule-based name.
			var itemData = new TormeraItemData { currentFilePath = path, DescriptionInPPQ = "recording 1", TargetDeviceId = device.Id, sourceType = SourceType.Mp3File };
			itemData.fileTagsData.artist = "Alpha";
			itemData.fileTagsData.FILETAGSDATA_pureTitle = "Recorded Song";
			return itemData;
		}

		private static async Task<JobStateType> RunAsync(TormeraItemData itemData)
		{
			var job = new MoInterfaceForPPQ().addTormeraFileToMO(itemData, new ManagedTormeraItemState(), new List<int>());
			Assert.True(job.startJob());
			// The job ends as finished or failed; the test waits for whichever comes first.
			await MoTestDevice.WaitUntil(() => job.getState() != JobStateType.job_started);
			return job.getState();
		}

		[Fact]
		public async Task AFinishedRecordingIsMovedIntoTheTargetDeviceByItsRuleAndAddedToTheData()
		{
			var device = await TargetDeviceAsync();
			var recording = Path.Combine(Folder, "recordings", "rec1.mp3");
			TestMp3.Write(recording, "Alpha", "Recorded Song");

			Assert.Equal(JobStateType.job_finished, await RunAsync(Recording(recording, device)));

			var file = (MediaFile)MoManager.Instance.Data.GetFiles(device.Collection).Single();
			// The rule "Artist - Title" with the tags Alpha and Recorded Song gives this file
			// name.
			Assert.Equal(Path.Combine(Folder, "music", "Alpha - Recorded Song.mp3"), file.Path);
			Assert.Equal(SourceType.Mp3File, file.SourceType);
			// A duration above zero shows the moved file was read as audio.
			Assert.True(file.Duration > TimeSpan.Zero);
			Assert.True(File.Exists(file.Path));
			Assert.False(File.Exists(recording));
		}

		[Fact]
		public async Task AnAudioBookRecordingTakesItsGenreAsArtist()
		{
			var device = await TargetDeviceAsync();
			var recording = Path.Combine(Folder, "recordings", "rec1.mp3");
			TestMp3.Write(recording, "Alpha", "Recorded Song");
			var itemData = Recording(recording, device);
			itemData.sourceType = SourceType.WavFile;
			// For an audio book the genre takes the artist's place in the rule, giving "Author -
			// Recorded Song.mp3"; the result still ends in .mp3.
			itemData.converterData.isAudioBook = true;
			itemData.fileTagsData.genre = "Author";

			Assert.Equal(JobStateType.job_finished, await RunAsync(itemData));
			Assert.Equal(Path.Combine(Folder, "music", "Author - Recorded Song.mp3"), MoManager.Instance.Data.GetFiles(device.Collection).Single().Path);
		}

		[Fact]
		public async Task ADescriptionWithADotNamesARecordingForACustomFolderInFull()
		{
			var device = await TargetDeviceAsync();
			// One custom folder lies outside the device and one inside its music folder; both runs
			// must give the same name.
			foreach (var custom in new[] { Path.Combine(Folder, "custom"), Path.Combine(Folder, "music", "custom") })
			{
				var recording = Path.Combine(Folder, "recordings", "rec1.mp3");
				TestMp3.Write(recording, "Unknown", "rec1");
				var itemData = Recording(recording, device);
				// The dot in "Mr. Smith" must not be taken as the start of an extension, so the
				// file becomes "Mr. Smith.mp3".
				itemData.DescriptionInPPQ = "Mr. Smith";
				itemData.converterData.useCustomOutputFolder = true;
				itemData.converterData.customOutputFolderPath = custom;

				Assert.Equal(JobStateType.job_finished, await RunAsync(itemData));
				Assert.True(File.Exists(Path.Combine(custom, "Mr. Smith.mp3")), custom);
			}
		}

		[Fact]
		public async Task ARecordingForAFolderOutsideTheDeviceIsOnlyMovedThereAndAMissingRecordingFails()
		{
			var device = await TargetDeviceAsync();
			var recording = Path.Combine(Folder, "recordings", "rec1.mp3");
			TestMp3.Write(recording, "Unknown", "rec1");
			var custom = Path.Combine(Folder, "custom");
			var itemData = Recording(recording, device);
			itemData.converterData.useCustomOutputFolder = true;
			itemData.converterData.customOutputFolderPath = custom;

			Assert.Equal(JobStateType.job_finished, await RunAsync(itemData));
			// Without a dot the description "recording 1" becomes the file name.
			Assert.True(File.Exists(Path.Combine(custom, "recording 1.mp3")));
			Assert.False(File.Exists(recording));
			// A folder outside the device adds nothing to its collection.
			Assert.Empty(MoManager.Instance.Data.GetFiles(device.Collection));

			// The recording was moved away by the first run, so the same item now fails.
			Assert.Equal(JobStateType.job_failed, await RunAsync(Recording(recording, device)));
		}
	}
}
