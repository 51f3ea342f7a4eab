/*
 * Tests the file browser tab over an MoData and a DeviceConfigVm, with devices whose root folders
 * are given as other input folders. Files are added to and removed from the data; after each
 * change the tests wait until the browser's lists settle. They check the root folders, the chosen
 * folder's files, the per-device browsers in copy mode, and the playing state of folders.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.TabFileBrowser;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.TabFileBrowser
{
	/// <summary>
	/// The file browser tab joined the way MainVm joins it: created over the data's view models and
	/// the device configuration, and initialized before the files arrive. (A whole MainVm can't be
	/// initialized without the music business logic MoManager adds. Devices get their file access
	/// from the factory MoManager.Instance sets, so that instance is created, not initialized.)
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class FileBrowserTabTests : DataFolderTestBase
	{
		/// <summary>
		/// The tab sees the files of this data only through dataVm.
		/// </summary>
		private readonly MoData data;
		private readonly DeviceConfigVm deviceConfig = new DeviceConfigVm();
		private readonly DataVm dataVm;
		private readonly FileBrowserTabVm tab;

		public FileBrowserTabTests()
		{
			// Getting MoManager.Instance creates it, which sets the factory the devices take their
			// file access from.
			Assert.NotNull(MoManager.Instance);
			data = new MoData();
			dataVm = new DataVm(data, deviceConfig);
			tab = new FileBrowserTabVm(dataVm, deviceConfig);
		}

		/// <summary>
		/// The device is added to the configuration so the tab lists it, and its collection is
		/// added to the data so files can belong to it.
		/// </summary>
		private Collection AddDevice(string name, params string[] rootFolders)
		{
			var device = new Device { Id = "fileBrowserTest" + name, Name = name, Type = DeviceTypes.Fix };
			device.OtherInputFolders.AddRange(rootFolders.Select(f => new RootDirectory(f)));
			deviceConfig.AllDevices.Add(new DeviceVm(device));
			var collection = new Collection { Device = device };
			data.Add(collection);
			return collection;
		}

		private MediaFile[] AddFiles(Collection collection, params string[] paths)
		{
			var files = paths.Select(p => new MediaFile { Path = p, Collection = collection, MediaType = MediaTypes.MusicMp3Cbr }).ToArray();
			data.Add(files);
			// Waits until the data has handled the additions before the test looks at the view.
			data.Wait();
			return files;
		}

		private static string[] Shown(FbDeviceCollectionWrapper browser) => browser.ObservableList.Cast<FileVm>().Select(f => f.Entity.Path).ToArray();

		private static string[] Folders(FbDeviceCollectionWrapper browser) => browser.RootDirectories.Cast<DirectoryView>().Select(d => d.Name).ToArray();

		[Fact]
		public async Task TheBrowserShowsTheFilesOfTheChosenFolderAndKeepsItWhileFilesComeAndGo()
		{
			var pc = AddDevice("PC", @"C:\Videos", @"C:\Music");
			tab.Initialize();
			var browser = tab.DefaultWrapper;
			// D:\x.mp3 lies under neither root folder.
			var files = AddFiles(pc, @"C:\Music\a.mp3", @"C:\Music\Abba\b.mp3", @"C:\Music\Abba\Gold\c.mp3", @"C:\Videos\v.mp3", @"D:\x.mp3");

			// The root folders are listed by name and the first one is chosen at once.
			Assert.Equal(new[] { @"C:\Music", @"C:\Videos" }, Folders(browser));
			var music = (DirectoryView)browser.RootDirectories[0];
			Assert.Same(music, browser.SelectionManager.SelectedDirectory);
			// Only the files directly in the chosen folder are shown. a.mp3 is shown, the files in
			// Abba and below are not.
			await MoTestDevice.WaitUntil(() => Shown(browser).Length == 1);
			Assert.Equal(new[] { @"C:\Music\a.mp3" }, Shown(browser));

			// Abba is the only direct subfolder, because Gold lies below Abba.
			var abba = music.SubDirectories.Single();
			browser.SelectionManager.SelectDirectoryCommand.Execute(abba);
			await MoTestDevice.WaitUntil(() => Shown(browser).Length == 1 && Shown(browser)[0].EndsWith("b.mp3"));
			Assert.Equal(new[] { @"C:\Music\Abba\b.mp3" }, Shown(browser));

			AddFiles(pc, @"C:\Music\Abba\d.mp3", @"C:\Music\e.mp3");
			data.Remove(files[1], false);
			data.Wait();
			await MoTestDevice.WaitUntil(() => Shown(browser).Length == 1 && Shown(browser)[0].EndsWith("d.mp3"));
			Assert.Equal(new[] { @"C:\Music\Abba\d.mp3" }, Shown(browser));
			Assert.Same(abba, browser.SelectionManager.SelectedDirectory);
			// The count covers the whole tree: a.mp3, e.mp3, Abba\d.mp3 and Abba\Gold\c.mp3 make
			// 4, now that b.mp3 is removed.
			Assert.Equal(4, music.Count);
		}

		[Fact]
		public async Task SideBySideEachVisibleDeviceGetsABrowserOfItsOwnUnlessTheDetailsViewIsShown()
		{
			var pc = AddDevice("PC", @"C:\Music");
			var stick = AddDevice("Stick", @"E:\Music");
			tab.Initialize();
			AddFiles(pc, @"C:\Music\a.mp3");
			AddFiles(stick, @"E:\Music\b.mp3");
			FbDeviceCollectionWrapper[] Browsers() => tab.DeviceCollectionWrappers.ObservableList.Cast<FbDeviceCollectionWrapper>().ToArray();

			Assert.Equal(new[] { @"C:\Music", @"E:\Music" }, Folders(tab.DefaultWrapper));
			// Outside copy mode, no per-device browsers exist.
			Assert.Empty(Browsers());

			deviceConfig.IsCopyMode = true;
			// Copy mode gives each device a browser of its own, once each browser shows its one
			// file.
			await MoTestDevice.WaitUntil(() => Browsers().Length == 2 && Browsers().All(b => Shown(b).Length == 1));
			Assert.Equal(new[] { new[] { @"C:\Music" }, new[] { @"E:\Music" } }, Browsers().Select(Folders));
			Assert.Equal(new[] { new[] { @"C:\Music\a.mp3" }, new[] { @"E:\Music\b.mp3" } }, Browsers().Select(Shown));

			var viewOptions = (ViewOptionsVm)tab.ViewOptions;
			try
			{
				viewOptions.SetDetailsViewCommand.Execute(null);
				await MoTestDevice.WaitUntil(() => Browsers().Length == 0);
				Assert.Empty(Browsers());
			}
			finally
			{
				// Goes back to the simple view even if an assertion fails, so the details view is
				// not left set.
				viewOptions.SetSimpleViewCommand.Execute(null);
			}
			await MoTestDevice.WaitUntil(() => Browsers().Length == 2);
			Assert.Equal(2, Browsers().Length);
		}

		[Fact]
		public async Task TheFoldersHoldingAPlayingFilePlayToo()
		{
			var pc = AddDevice("PC", @"C:\Music");
			tab.Initialize();
			var file = AddFiles(pc, @"C:\Music\Abba\b.mp3", @"C:\Music\Cream\c.mp3")[0];
			var music = (DirectoryView)tab.DefaultWrapper.RootDirectories[0];
			await MoTestDevice.WaitUntil(() => music.Count == 2 && music.SubDirectories.Count() == 2);
			Assert.Equal(new[] { "Abba", "Cream" }, music.SubDirectories.Select(d => d.Name));
			// A display over the file's view model, through which the file is marked as playing.
			var display = ItemDisplayFactory.New(new[] { (FileVm)dataVm.GetVm(file) });

			display.IsPlaying = true;
			// The order is Music, Abba, Cream. Only the folders on the playing file's path, Music
			// and Abba, play.
			Assert.Equal(new[] { true, true, false }, new[] { music }.Concat(music.SubDirectories).Select(d => d.IsPlaying));

			display.IsPlaying = false;
			Assert.DoesNotContain(new[] { music }.Concat(music.SubDirectories), d => d.IsPlaying);
		}
	}
}
