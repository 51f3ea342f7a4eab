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
	public class DirectoryViewTests : DataFolderTestBase
	{
		[Fact]
		public void TheFolderTreeFollowsTheFiles()
		{
			var data = new MoData();
			var deviceConfig = new DeviceConfigVm();
			var dataVm = new DataVm(data, deviceConfig);
			var device = new Device { Id = "directoryViewTest", Name = "PC" };
			device.OtherInputFolders.Add(new RootDirectory(@"C:\Music"));
			var deviceVm = new DeviceVm(device);
			deviceConfig.AllDevices.Add(deviceVm);
			var collection = new Collection { Device = device };
			var root = new RootDirectoryView(dataVm.AllFiles, new[] { deviceVm });
			var files = new[] { @"C:\Music\a.mp3", @"C:\Music\Abba\b.mp3", @"C:\Music\Abba\Gold\c.mp3", @"D:\x.mp3" }
				.Select(p => new MediaFile { Path = p, Collection = collection, MediaType = MediaTypes.MusicMp3Cbr })
				.ToList();

			data.Add(collection);
			data.Add(files.ToArray());
			data.Wait();

			var music = Assert.IsType<DirectoryView>(root.ObservableChildren.Single());
			Assert.Equal(3, music.Count);
			var abba = music.SubDirectories.Single();
			Assert.Equal("Abba", abba.Name);
			Assert.Equal(2, abba.Count);
			var gold = abba.SubDirectories.Single();
			var deepFile = (FileVm)dataVm.GetVm(files[2]);
			Assert.Equal(new[] { music, abba, gold }, root.GetAllDirectoryViews(deepFile).ToArray());
			Assert.True(gold.Pass(deepFile));
			Assert.False(abba.Pass(deepFile));
		}
	}
}
