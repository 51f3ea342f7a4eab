/*
 * Tests the tab for other media. Files added to an MoData are grouped under one collection per
 * main media type, with one group per category key inside it. Each test builds its own data,
 * device configuration, DataVm and tab, and waits for the asynchronous grouping before checking
 * the groups, the filter, a change of media type, a late Initialize, and the device lists in copy
 * mode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.TabMae;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.TabMae
{
	/// <summary>
	/// These tests join no data folder collection. Each one creates every object it uses itself.
	/// </summary>
	public class MaeTabVmTests
	{
		/// <summary>
		/// Each group becomes an array: the key name first, then the pure titles of its files in
		/// order.
		/// </summary>
		private static string[][] Groups(GroupedCategoriesCollection grouped)
		{
			return grouped.Select(g => new[] { g.Key.Name }.Concat(g.Items.Select(f => f.Entity.PureTitle).OrderBy(t => t)).ToArray()).ToArray();
		}

		[Fact]
		public async Task OtherMediaAreGroupedByTheirCategoryUnderTheirMediaType()
		{
			var data = new MoData();
			var deviceConfig = new DeviceConfigVm();
			var dataVm = new DataVm(data, deviceConfig);
			var tab = new MaeTabVm(dataVm, deviceConfig);
			var collection = new Collection { DeviceId = "maeTest" };
			// The id gives each file a path of its own.
			MediaFile NewFile(int id, MediaTypes mediaType, string artist, string title) => new MediaFile
			{
				Collection = collection,
				Path = $@"C:\Videos\{id}.mp4",
				Artist = artist,
				PureTitle = title,
				MediaType = mediaType,
			};
			// The tab is initialized before any files arrive, unlike in the late-start test below.
			tab.Initialize();

			data.Add(collection);
			data.Add(
				NewFile(1, MediaTypes.MoeMaeMovies, "Spielberg", "Jaws"),
				NewFile(2, MediaTypes.MoeMaeMovies, "Lucas", "Star Wars"),
				NewFile(3, MediaTypes.MoeMaeMovies, "SPIELBERG ", "E.T."),
				NewFile(4, MediaTypes.VideoWmv, "Nolan", "Memento"),
				NewFile(5, MediaTypes.AudioBook, "Tolkien", "The Hobbit"),
				NewFile(6, MediaTypes.MusicMp3Cbr, "Abba", "SOS"));
			// Waits until the data has handled the additions; the tab's groups may still follow
			// later.
			data.Wait();

			// The stand-in host is the freeware edition: no audiobooks, one collection per main
			// category, each holding one group per category, ordered by name.
			var collections = tab.AllLeftItems.OfType<GroupedCategoriesCollection>().ToList();
			Assert.DoesNotContain(collections, c => c.Category.MediaType == MediaTypes.AudioBook);
			var movies = collections.Single(c => c.Category.MediaType == MediaTypes.MoeMaeMovies);
			var videos = collections.Single(c => c.Category.MediaType == MediaTypes.VideoWmv);
			await MoTestDevice.WaitUntil(() => Groups(movies).Length == 2 && videos.Any());
			// "SPIELBERG " differs from "Spielberg" only in case and a trailing space, and its
			// E.T. still lands in the Spielberg group.
			Assert.Equal(new[] { new[] { "Lucas", "Star Wars" }, new[] { "Spielberg", "E.T.", "Jaws" } }, Groups(movies));
			Assert.Equal(new[] { new[] { "Nolan", "Memento" } }, Groups(videos));
			// The three movies and Memento are counted; the audiobook and the music file are not.
			Assert.Equal(4, tab.FilteredFiles.Count());

			// The filter matches the title "Jaws" although it is written in lower case. The videos
			// collection empties.
			tab.Filter.Text = "jaws";
			await MoTestDevice.WaitUntil(() => Groups(movies).Length == 1 && !videos.Any());
			Assert.Equal(new[] { new[] { "Spielberg", "Jaws" } }, Groups(movies));
			Assert.Empty(videos);
		}

		[Fact]
		public async Task AFileGivenAnotherMediaTypeLeavesTheGroupsOfItsOldOneOnTheNextReset()
		{
			var data = new MoData();
			var deviceConfig = new DeviceConfigVm();
			var tab = new MaeTabVm(new DataVm(data, deviceConfig), deviceConfig);
			var collection = new Collection { DeviceId = "maeRetypeTest" };
			var jaws = new MediaFile { Collection = collection, Path = @"C:\Videos\1.mp4", Artist = "Spielberg", PureTitle = "Jaws", MediaType = MediaTypes.MoeMaeMovies };
			tab.Initialize();
			data.Add(collection);
			data.Add(jaws);
			data.Wait();
			var collections = tab.AllLeftItems.OfType<GroupedCategoriesCollection>().ToList();
			var movies = collections.Single(c => c.Category.MediaType == MediaTypes.MoeMaeMovies);
			var videos = collections.Single(c => c.Category.MediaType == MediaTypes.VideoWmv);
			await MoTestDevice.WaitUntil(() => movies.Any());

			// The change of media type alone does not regroup the file. The filter change that
			// follows resets the groups.
			jaws.MediaType = MediaTypes.VideoWmv;
			tab.Filter.Text = "jaws";

			await MoTestDevice.WaitUntil(() => videos.Any() && !movies.Any());
			Assert.Equal(new[] { new[] { "Spielberg", "Jaws" } }, Groups(videos));
			Assert.Empty(movies);
		}

		[Fact]
		public async Task ATabStartedAfterTheFilesAreLoadedGroupsThemToo()
		{
			var data = new MoData();
			var deviceConfig = new DeviceConfigVm();
			var tab = new MaeTabVm(new DataVm(data, deviceConfig), deviceConfig);
			var collection = new Collection { DeviceId = "maeLateTest" };
			data.Add(collection);
			data.Add(new MediaFile { Collection = collection, Path = @"C:\Videos\1.mp4", Artist = "Nolan", PureTitle = "Memento", MediaType = MediaTypes.VideoWmv });
			data.Wait();

			tab.Initialize();

			// SingleOrDefault is used because the videos collection may not exist yet; until it
			// does, the wait condition sees null and keeps waiting.
			Func<GroupedCategoriesCollection> videos = () => tab.AllLeftItems.OfType<GroupedCategoriesCollection>().SingleOrDefault(c => c.Category.MediaType == MediaTypes.VideoWmv);
			await MoTestDevice.WaitUntil(() => videos()?.Any() == true);
			Assert.Equal(new[] { new[] { "Nolan", "Memento" } }, Groups(videos()));
		}

		[Fact]
		public void InCopyModeEachVisibleDeviceButTheSearchResultsGetsItsOwnList()
		{
			// The local device below needs file access, so the factory is set first.
			MediaManager.IO.DeviceIO.Factory = new MediaManager.IO.DeviceIOFactory();
			var deviceConfig = new DeviceConfigVm { IsCopyMode = true };
			var local = new DeviceVm(new Device { Id = "maeLocal", Name = "Local", Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(System.IO.Path.GetTempPath()) });
			// The search results device counts as visible but gets no list of its own.
			deviceConfig.AllDevices.Add(new DeviceVm(new MediaManager.Mbs.SearchResultsDevice()));
			deviceConfig.AllDevices.Add(local);
			var tab = new MaeTabVm(new DataVm(new MoData(), deviceConfig), deviceConfig);

			tab.Initialize();

			Assert.Equal(2, deviceConfig.VisibleDevices.Count());
			// Of the two visible devices, only the local one gets a list.
			Assert.Equal(new[] { local }, tab.DeviceCollectionWrappers.Select(w => w.Device));
		}

		[Fact]
		public async Task ADeviceListMadeAfterTheStartHoldsOnlyTheChosenCategory()
		{
			MediaManager.IO.DeviceIO.Factory = new MediaManager.IO.DeviceIOFactory();
			var deviceConfig = new DeviceConfigVm { IsCopyMode = true };
			var local = new DeviceVm(new Device { Id = "maeLateList", Name = "Local", Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(System.IO.Path.GetTempPath()) });
			deviceConfig.AllDevices.Add(local);
			var data = new MoData();
			var tab = new MaeTabVm(new DataVm(data, deviceConfig), deviceConfig);
			var viewOptions = (ViewOptionsVm)tab.ViewOptions;
			var shown = viewOptions.ViewDisplayType;
			// In the details view no device lists are made, so the list comes into being only when
			// the view is switched back, after the start.
			viewOptions.ViewDisplayType = ViewDisplayTypes.DetailsView;
			var collection = new Collection { Device = local.Device };
			tab.Initialize();
			data.Add(collection);
			data.Add(
				new MediaFile { Collection = collection, Path = @"C:\Videos\1.mp4", Artist = "Spielberg", PureTitle = "Jaws", MediaType = MediaTypes.MoeMaeMovies },
				new MediaFile { Collection = collection, Path = @"C:\Videos\2.mp4", Artist = "Nolan", PureTitle = "Memento", MediaType = MediaTypes.VideoWmv });
			data.Wait();
			var movies = tab.AllLeftItems.OfType<GroupedCategoriesCollection>().Single(c => c.Category.MediaType == MediaTypes.MoeMaeMovies);
			await MoTestDevice.WaitUntil(() => tab.FilteredFiles.Count() == 2);
			// Choosing the movies category leaves only Jaws among the tab's files.
			tab.SelectionManager.SelectCategoriesCommand.Execute(new IMediaFilesFilter[] { movies });
			await MoTestDevice.WaitUntil(() => tab.Files.Count == 1);

			viewOptions.ViewDisplayType = shown;

			// The list made only now holds the chosen category's file alone, not Memento.
			var list = ((DeviceCollectionWrapper)tab.DeviceCollectionWrappers.Single()).Collection;
			Assert.Equal(new[] { "Jaws" }, list.Select(f => f.Entity.PureTitle));
		}
	}
}
