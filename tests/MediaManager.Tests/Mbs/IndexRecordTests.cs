using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Mbs;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using Xunit;

namespace MediaManager.Tests.Mbs
{
	/// <summary>
	/// The record of a scanned file in the index that the module sends to the server, and the file
	/// made from such a record when the index comes back.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class IndexRecordTests : MoTestDeviceTestBase
	{
		[Fact]
		public async Task A128KbpsFileIs128KbpsInTheIndexAndBack()
		{
			var folder = Path.Combine(Folder, "music");
			TestMp3.Write(Path.Combine(folder, "Song.mp3"), "Alpha", "Song");
			var device = await MoTestDevice.LoadAsync(folder, watch: false);
			await MoTestDevice.ScanAsync(device);
			var file = (MediaFile)MoManager.Instance.Data.GetFiles(device.Collection).Single();

			var record = MbsUtils.ConvertToMediaAPIFullTrackData(file);

			Assert.Equal(128, record.bitrate);
			Assert.Equal(128, MbsUtils.ConvertToMediaFile(record).Bitrate);
		}
	}
}
