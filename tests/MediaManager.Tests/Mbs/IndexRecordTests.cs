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
			var file = await MoTestDevice.ScannedSongAsync(Path.Combine(Folder, "music"));

			var record = MbsUtils.ConvertToMediaAPIFullTrackData(file);

			Assert.Equal(128, record.bitrate);
			Assert.Equal(128, MbsUtils.ConvertToMediaFile(record).Bitrate);
		}
	}
}
