using System.IO;
using MediaManager.Config;
using Xunit;

namespace MediaManager.Tests.Config
{
	[Collection(DataFolderCollection.Name)]
	public class MoSettingsTests : DataFolderTestBase
	{
		[Fact]
		public void StoredValuesAreReadAgainFromTheDataFolder()
		{
			MoSettings.Instance.RecentPlaylists = new[] { "u1", "u2" };
			MoSettings.Instance.CurrentPlaylist = "u2";
			MoSettings.Instance.AppendToBottom = true;
			PlaylistConfig.Instance.SmartPlaylistGroupBy = 2;

			// Setting the folder again makes the settings be read from their files.
			MoSettings.DataFolder = Folder;

			Assert.Equal(new[] { "u1", "u2" }, MoSettings.Instance.RecentPlaylists);
			Assert.Equal("u2", MoSettings.Instance.CurrentPlaylist);
			Assert.True(MoSettings.Instance.AppendToBottom);
			Assert.False(MoSettings.Instance.AppendNewRecordings);
			Assert.Equal(2, PlaylistConfig.Instance.SmartPlaylistGroupBy);
			Assert.False(AnywhereConfig.Instance.FeatureEnabled);
		}

		[Fact]
		public void FoldersAreInTheDataFolder()
		{
			Assert.Equal(Folder, MoSettings.Instance.AppDataFolder);
			Assert.Equal(Path.Combine(Folder, "Covers"), MoSettings.Instance.CoversFolder);
			Assert.True(Directory.Exists(MoSettings.Instance.TempFilesFolder));
		}
	}
}
