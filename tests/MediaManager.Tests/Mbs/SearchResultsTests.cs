/*
 * Adds search results through MoManager.Instance.AddSearchResults and checks that they land in the
 * collection of the search results device, get their own paths and stored search info, and leave
 * again on ClearSearchResults. SearchResultsDeviceAsync brings that device up:
 * MbsOperations.Initialize, loading its data if it has no collection yet, then MbsOperations.Load.
 * A result from the own music collection resolves to the library file with that path, even in
 * other case, and a new result for a known artist takes the genre from the library.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using jData.media;
using MediaManager.EF;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using SearchMusic;
using Xunit;

namespace MediaManager.Tests.Mbs
{
	/// <summary>
	/// Music search results the host hands to MoManager.Instance.AddSearchResults go into the
	/// collection of the module's search results device; the device is added and loaded as
	/// MoManager.Initialize and its loading of all devices do it.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class SearchResultsTests : MoTestDeviceTestBase
	{
		private static async Task<Device> SearchResultsDeviceAsync()
		{
			var mo = MoManager.Instance;
			mo.MbsOperations.Initialize();
			var device = mo.DeviceManager.SearchResultsDevice;
			// The device belongs to the shared MoManager, so its data is loaded once and later
			// tests reuse the loaded collection.
			if (device.Collection == null)
			{
				await mo.Data.LoadBasicAsync(new[] { device });
				await mo.Data.LoadAsync(new[] { device }, new ProgressCollection());
			}
			mo.MbsOperations.Load();
			return device;
		}

		private static SearchResultData Result(string artist, string title)
		{
			// The unique id is artist plus title, so the same artist and title handed in again
			// count as the same result.
			var resolving = new ResolvingInformation { uniqueIdInSource = artist + title };
			// The source "Test" is what is stored as PluginName in the search info.
			return new SearchResultData(new TrackSearchResult { artist = artist, title = title, duration = 200, source = "Test", resolvingInformation = resolving }, null, null);
		}

		[Fact]
		public async Task AddedSearchResultsAreInTheSearchResultsCollectionUntilTheyAreCleared()
		{
			var device = await SearchResultsDeviceAsync();

			var added = MoManager.Instance.AddSearchResults(new[] { Result("Alpha", "Found Song") }, true);

			var file = Assert.Single(added);
			Assert.True(file.IsSearchResult);
			Assert.Equal("Alpha - Found Song", $"{file.Artist} - {file.Title}");
			Assert.Contains(file, MoManager.Instance.Data.GetFiles(device.Collection));

			MoManager.Instance.ClearSearchResults();

			// Waits for the data's pending work before checking that the collection is empty.
			MoManager.Instance.Data.Wait();
			Assert.Empty(MoManager.Instance.Data.GetFiles(device.Collection));
		}

		[Fact]
		public async Task TwoResultsAreStoredWithTheirOwnPathsAndSearchInfoAndAResultHandedInAgainIsTheStoredOne()
		{
			var device = await SearchResultsDeviceAsync();

			var added = MoManager.Instance.AddSearchResults(new[] { Result("Alpha", "First"), Result("Beta", "Second") }, true);

			MoManager.Instance.Data.Wait();
			Assert.Equal(new[] { "First", "Second" }, added.Select(f => f.Title));
			Assert.All(added, f => Assert.Contains(f, MoManager.Instance.Data.GetFiles(device.Collection)));
			// Each result gets its own non-null path.
			Assert.Equal(2, added.Select(f => f.Path).Where(p => p != null).Distinct().Count());
			using (var store = new MoDb())
			{
				var stored = await store.MusicSearchInfos.ToListAsync();
				// Each added file has a stored search info row with its id and the source name.
				Assert.All(added, f => Assert.Contains(stored, i => i.MediaFileId == f.Id && i.PluginName == "Test"));
			}
			// Handing in "Beta - Second" again returns the stored instance, not a new file.
			Assert.Same(added[1], MoManager.Instance.AddSearchResults(new[] { Result("Beta", "Second") }, true).Single());
		}

		[Fact]
		public async Task AResultFromTheOwnCollectionIsItsLibraryFileAndANewResultTakesTheArtistsMostUsedGenre()
		{
			await SearchResultsDeviceAsync();
			var path = Path.Combine(Folder, "music", "Song.mp3");
			TestMp3.Write(path, tag =>
			{
				tag.Performers = new[] { "Alpha" };
				tag.Title = "Song";
				tag.Genres = new[] { "Rock" };
			});
			var library = await MoTestDevice.LoadAsync(Path.Combine(Folder, "music"), watch: false);
			await MoTestDevice.ScanAsync(library);
			// The path is upper-cased, so matching the library file must ignore case.
			var own = new SearchResultData(null, null, null, isMusicCollectionSearchResult: true) { Path = path.ToUpperInvariant() };

			var added = MoManager.Instance.AddSearchResults(new[] { own, Result("Alpha", "Other Song") }, true);

			Assert.Equal(2, added.Length);
			// The own-collection result is the scanned library file itself, not a copy in the
			// search results.
			Assert.Same(MoManager.Instance.Data.GetFiles(library.Collection).Single(), added[0]);
			Assert.True(added[1].IsSearchResult);
			// The library's Alpha song is tagged Rock, so the new Alpha result gets Rock as its
			// genre.
			Assert.Equal("Rock", added[1].Genre);
		}
	}
}
