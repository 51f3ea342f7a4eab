/*
 * Orders six files of one collection with SortVm.AlbumArtistTrackComparer, first with the default
 * year ordering and then with ByYear off.
 */
using System.Linq;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.TabMusic;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.TabMusic
{
	public class SortVmTests
	{
		[Fact]
		public void TracksAreSortedByArtistThenAlbumThenTrackNumberThenTitle()
		{
			var data = new MoData();
			var dataVm = new DataVm(data, new DeviceConfigVm());
			var collection = new Collection { DeviceId = "musicSortTest" };
			var files = new[]
			{
				("Beatles", "Help", 1965, 1, "Help"),
				("Abba", "Arrival", 1976, 1, "Money"),
				("Abba", "Gold", 1992, 0, "Fernando"),
				("Abba", "Gold", 1992, 2, "SOS"),
				("Abba", "Gold", 1992, 1, "Waterloo"),
				("Abba", "Gold", 1992, 1, "Dancing Queen"),
			}.Select((f, i) => new MediaFile
			{
				Collection = collection,
				Path = $@"C:\Music\{i}.mp3",
				Artist = f.Item1,
				Album = f.Item2,
				Year = f.Item3,
				TrackNumber = f.Item4,
				PureTitle = f.Item5,
				MediaType = MediaTypes.MusicMp3Cbr,
			}).ToArray();
			data.Add(collection);
			// The collection goes in before its files, and Wait lets the store finish so GetVm
			// finds a view model for every file.
			data.Add(files);
			data.Wait();
			var fileVms = files.Select(f => (MediaFileVm)dataVm.GetVm(f)).ToList();
			// Abba sorts before Beatles. Within Abba, Gold (1992) comes before Arrival (1976).
			// Within Gold, the two track 1 songs break their tie by title, Dancing Queen before
			// Waterloo, and track 2 SOS follows.
			var sort = new SortVm();

			// Newest album first; without a track number last in its album.
			Assert.Equal(new[] { "Dancing Queen", "Waterloo", "SOS", "Fernando", "Money", "Help" },
				fileVms.OrderBy(f => f, sort.AlbumArtistTrackComparer).Select(f => f.Entity.PureTitle).ToArray());

			// Without years, Arrival precedes Gold by album name, so Money moves to the front.
			sort.ByYear = false;
			Assert.Equal(new[] { "Money", "Dancing Queen", "Waterloo", "SOS", "Fernando", "Help" },
				fileVms.OrderBy(f => f, sort.AlbumArtistTrackComparer).Select(f => f.Entity.PureTitle).ToArray());
		}
	}
}
