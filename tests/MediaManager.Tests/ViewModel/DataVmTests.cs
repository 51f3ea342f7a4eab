using System.Linq;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.ViewModel;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	[Collection(DataFolderCollection.Name)]
	public class DataVmTests : DataFolderTestBase
	{
		[Fact]
		public void FilesAndTheirGroupsFollowTheData()
		{
			var data = new MoData();
			var dataVm = new DataVm(data, new DeviceConfigVm());
			var collection = new Collection { DeviceId = "dataVmTest" };
			var file = new MediaFile
			{
				Collection = collection,
				Path = @"C:\Music\Abba - Waterloo.mp3",
				Artist = "Abba",
				Album = "Waterloo",
				Genre = "Pop",
				PureTitle = "Waterloo",
				MediaType = MediaTypes.MusicMp3Cbr,
			};

			data.Add(collection);
			data.Add(file);
			data.Wait();

			var fileVm = Assert.IsAssignableFrom<MediaFileVm>(dataVm.GetVm(file));
			Assert.Contains(fileVm, dataVm.AllFiles);
			Assert.Equal("Abba", fileVm.ArtistToUse.Name);
			Assert.Equal("Pop", fileVm.Genre.Name);
			Assert.Same(fileVm.ArtistToUse, fileVm.Album.Artist);
			Assert.Contains(fileVm, fileVm.ArtistToUse.Files);
			Assert.Contains(dataVm.AllArtists, a => a == fileVm.ArtistToUse);
			Assert.Contains(dataVm.AllCategories, c => c.IsMainCategory);

			data.Remove(file, false);
			data.Wait();

			Assert.Null(dataVm.GetVm(file));
			Assert.DoesNotContain(fileVm, dataVm.AllFiles);
			Assert.Equal(0, fileVm.ArtistToUse.FilesCount);
		}
	}
}
