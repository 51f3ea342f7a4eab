using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.ArtistBrowser;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using Music;
using TormeraComponents.MM;
using Xunit;

namespace MediaManager.Tests.TabMusic
{
	/// <summary>
	/// The overview page of the Music tab as the module builds it: the music tab business logic of
	/// MoManager.Instance creates it on the tab's views, the tab is initialized as the module's main
	/// view model does it, the files come from a scanned local folder device, and the host's
	/// music module picks the main item. The page is shown once the device is scanned. Names carry
	/// the test's own id, as files of other tests stay in the module's data.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class OverviewTests : MoTestDeviceTestBase
	{
		private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

		private string Music => Path.Combine(Folder, "music");

		private static OverviewBusinessLogic Overview => MoManager.Instance.MusicTabBusinessLogic.OverviewBusinessLogic;

		private string[] Artists => Mine(Overview.Vm.Artists.ToArray().Select(a => a.Name));

		private string[] Albums => Mine(Overview.Vm.Albums.ToArray().Select(a => a.Title)).OrderBy(a => a).ToArray();

		private string[] Tracks => Overview.Vm.Tracks.ToArray().Where(t => t.Artist?.EndsWith(id) == true).Select(t => t.Title).OrderBy(t => t).ToArray();

		private string[] Mine(IEnumerable<string> names)
		{
			return names.Where(n => n?.EndsWith(" " + id) == true).Select(n => n.Substring(0, n.Length - id.Length - 1)).ToArray();
		}

		private void Write(string file, string artist, string album, string title)
		{
			TestMp3.Write(Path.Combine(Music, file), tag =>
			{
				tag.Performers = new[] { artist + " " + id };
				tag.Album = album + " " + id;
				tag.Title = title;
			});
		}

		/// <summary>
		/// Zulu has two tracks on "First", Alpha one on "Second"; the whole library is the main item.
		/// </summary>
		private async Task<Device> StartAsync()
		{
			MoManager.Instance.MusicTabVm.Initialize();
			Overview.IsVisible = false;
			MusicBusinessLogic.Instance.SetMainItem(new SpecialProposal_MyMusic(), false);
			Write("z1.mp3", "Zulu", "First", "Z One");
			Write("z2.mp3", "Zulu", "First", "Z Two");
			Write("a1.mp3", "Alpha", "Second", "A One");
			var device = await MoTestDevice.LoadAsync(Music, watch: false);
			await MoTestDevice.ScanAsync(device);

			Overview.IsVisible = true;
			await MoTestDevice.WaitUntil(() => Artists.Length == 2 && Albums.Length == 2 && Tracks.SequenceEqual(new[] { "A One", "Z One", "Z Two" }));
			Overview.PopulateOverviewData();
			return device;
		}

		[Fact]
		public async Task TheOverviewShowsTheArtistsWithMostFilesFirstTheirAlbumsAndTracksOnceAndTakesInAddedFiles()
		{
			var device = await StartAsync();

			Assert.Equal(new[] { "Zulu", "Alpha" }, Artists);
			Assert.Equal(new[] { "First", "Second" }, Albums);
			Assert.Equal(new[] { "A One", "Z One", "Z Two" }, Tracks);

			Write("g1.mp3", "Gamma", "Third", "G One");
			await MoTestDevice.ScanAsync(device);

			await MoTestDevice.WaitUntil(() => Artists.Length == 3 && Albums.Length == 3);
			Assert.Equal(new[] { "Zulu", "Alpha", "Gamma" }, Artists);
			Assert.Equal(new[] { "First", "Second", "Third" }, Albums);
		}

		[Fact]
		public async Task ChoosingAnAlbumTileListsItsTracksChoosingAnArtistNarrowsTheTracksAndAlbumsAndABrowsedTrackIsSelectedInItsAlbum()
		{
			await StartAsync();
			var first = Overview.Vm.Albums.Single(a => a.Title == "First " + id);

			Overview.Vm.ExpandedTile = first;
			Overview.SetTileTracks(first, 10);
			await MoTestDevice.WaitUntil(() => first.Children.Count == 2);
			Assert.Equal(new[] { "Z One", "Z Two" }, first.Children.Select(t => t.Title).OrderBy(t => t));

			MoManager.Instance.MusicTabBusinessLogic.BrowseToArtist("Zulu " + id);
			await MoTestDevice.WaitUntil(() => Tracks.SequenceEqual(new[] { "Z One", "Z Two" }) && Albums.SequenceEqual(new[] { "First" }));
			Assert.Equal(new[] { "Z One", "Z Two" }, Tracks);
			Assert.Equal(new[] { "First" }, Albums);
			// The page was filled anew for the artist, which closes the tile; with many files in
			// the module's data the album tiles are made anew too, so the tile is opened again.
			first = Overview.Vm.Albums.Single(a => a.Title == "First " + id);
			Overview.Vm.ExpandedTile = first;
			Overview.SetTileTracks(first, 10);
			await MoTestDevice.WaitUntil(() => first.Children.Count == 2);

			var file = MoManager.Instance.MusicTabVm.FilteredFiles.OfType<MediaFileVm>().Single(f => f.Title == "Z Two" && f.ArtistToUse.Name == "Zulu " + id);
			MoManager.Instance.MusicTabBusinessLogic.BrowseToTrack(file);

			Assert.Same(first, Overview.Vm.ExpandedTile);
			Assert.Contains(first, Overview.Vm.SelectedItems);
			Assert.Equal("Z Two", Overview.Vm.SelectedTracks.Single().Title);
		}
	}
}
