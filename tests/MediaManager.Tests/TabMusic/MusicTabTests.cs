using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.ArtistBrowser;
using MediaManager.TabMusic;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;
using Music;
using TormeraComponents.MM;
using Xunit;

namespace MediaManager.Tests.TabMusic
{
	/// <summary>
	/// The genre and artist columns of the Music tab of MoManager.Instance, chosen the way its list
	/// boxes bind their SelectedItems, and its commands, on the files of a scanned local folder
	/// device. Names carry the test's own id, as files of other tests stay in the module's data.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class MusicTabTests : MoTestDeviceTestBase
	{
		private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

		private static MusicTabVm Tab => MoManager.Instance.MusicTabVm;

		private static MusicSelectionManager Columns => Tab.SelectionManager;

		private static MusicDataModel Music => MusicBusinessLogic.Instance.DataModel;

		/// <summary>
		/// The titles of the test's tracks in the track list, in title order.
		/// </summary>
		private string[] Tracks => Tab.Tracks.OfType<MediaTrack>().Select(t => t.MediaFile).Where(f => f.ArtistToUse?.Name.EndsWith(id) == true).Select(f => f.Title).OrderBy(t => t).ToArray();

		private async Task AssertTracksAsync(params string[] titles)
		{
			string[] shown = null;
			await MoTestDevice.WaitUntil(() => (shown = Tracks).SequenceEqual(titles));
			Assert.Equal(titles, shown);
		}

		/// <summary>
		/// Chooses the named groups of a column as its list box does, "All" for All. The column takes
		/// a choice made while the module updates its lists from another thread for the module's own,
		/// so the choice is made again until the main item follows it.
		/// </summary>
		private async Task ChooseAsync<T>(ColumnSelectionHelper<T> column, IList groups, params string[] names) where T : EntityVm
		{
			var mainItem = Music.MainItemSelection;
			await MoTestDevice.WaitUntil(() =>
			{
				column.SelectedItems.SetAll(names.Select(n => groups.OfType<FileGroup<T>>().Single(g => n == "All" ? g.IsAllItem : g.Key?.ToString() == n + " " + id)).ToList());
				return Music.MainItemSelection != mainItem;
			});
			Assert.NotSame(mainItem, Music.MainItemSelection);
		}

		/// <summary>
		/// One song each: Alpha Band's in Rock, Beta's in Jazz, Gamma's in Pop; the whole library is
		/// the main item.
		/// </summary>
		private async Task StartAsync()
		{
			Tab.Initialize();
			MusicBusinessLogic.Instance.SetMainItem(new SpecialProposal_MyMusic(), false);
			foreach (var (title, genre, artist) in new[] { ("Rock song", "Rock", "Alpha Band"), ("Jazz song", "Jazz", "Beta"), ("Pop song", "Pop", "Gamma") })
			{
				TestMp3.Write(Path.Combine(Folder, "music", title + ".mp3"), tag =>
				{
					tag.Genres = new[] { genre + " " + id };
					tag.Performers = new[] { artist + " " + id };
					tag.Album = genre + " " + id;
					tag.Title = title;
				});
			}
			await MoTestDevice.ScanAsync(await MoTestDevice.LoadAsync(Path.Combine(Folder, "music"), watch: false));
			await MoTestDevice.WaitUntil(() => Tracks.Length == 3);
		}

		[Fact]
		public async Task TwoArtistsOrTwoGenresListTheMusicOfBoth()
		{
			await StartAsync();

			await ChooseAsync(Columns.ArtistsColumn, Tab.Artists, "Alpha Band", "Beta");
			await AssertTracksAsync("Jazz song", "Rock song");

			MusicBusinessLogic.Instance.SetMainItem(new SpecialProposal_MyMusic(), false);
			await ChooseAsync(Columns.GenresColumn, Tab.Genres, "Jazz", "Pop");
			await AssertTracksAsync("Jazz song", "Pop song");
		}

		[Fact]
		public async Task AfterAnArtistAllGenresKeepItAndTwoGenresListThemOverAllArtists()
		{
			await StartAsync();

			await ChooseAsync(Columns.ArtistsColumn, Tab.Artists, "Alpha Band");
			await ChooseAsync(Columns.GenresColumn, Tab.Genres, "All");
			Assert.True(Music.IsMainItemValid);
			Assert.Equal("Alpha Band " + id, Columns.ArtistsColumn.SelectedItems.Single().Key.Name);
			await AssertTracksAsync("Rock song");

			await ChooseAsync(Columns.ArtistsColumn, Tab.Artists, "Alpha Band");
			await ChooseAsync(Columns.GenresColumn, Tab.Genres, "Jazz", "Pop");
			await AssertTracksAsync("Jazz song", "Pop song");
		}

		[Fact]
		public async Task AfterAnAlbumAndAFilterTheAllMusicViewListsAllMusic()
		{
			await StartAsync();
			// An album choice leaves the main item as it is, so it is made again until the column
			// takes it.
			await MoTestDevice.WaitUntil(() =>
			{
				Columns.AlbumsColumn.SelectedItems.SetAll(Tab.Albums.OfType<FileGroup<AlbumVm>>().Where(g => g.Key?.ToString() == "Rock " + id).ToList());
				return !Columns.AlbumsColumn.IsAllItemTargeted;
			});
			await AssertTracksAsync("Rock song");
			Tab.Filter.Text = "rock";
			await MoTestDevice.WaitUntil(() => Tab.FilteredFiles.Count(f => f.Entity.Path.StartsWith(Folder)) == 1);
			Tab.Filter.Text = "song";
			await MoTestDevice.WaitUntil(() => Tab.FilteredFiles.Count(f => f.Entity.Path.StartsWith(Folder)) == 3);

			await ChooseAsync(Columns.GenresColumn, Tab.Genres, "All");

			Assert.True(Tab.IsAllMusicSelected);
			await AssertTracksAsync("Jazz song", "Pop song", "Rock song");
			Tab.Filter.Text = "";
		}

		[Fact]
		public async Task AFavoritesListThatIsGoneFindsNothing()
		{
			await StartAsync();

			MusicBusinessLogic.Instance.SetMainItem(new FavListProposal(), false);

			Assert.False(Music.IsMainItemValid);
		}

		private class FavListProposal : SearchProposalItem
		{
			public override TormeraConcept getTormeraConcept() => new TormeraConcept_SearchSpecial(SearchProposals.FavList, "gone");
		}

		[Fact]
		public async Task FilesSentToMaeLeaveTheMusicTab()
		{
			await StartAsync();
			var pop = Tab.FilteredFiles.OfType<MediaFileVm>().Where(f => f.Genre?.Name == "Pop " + id).ToArray();

			Tab.Commands.SendToMae.Execute(pop);

			await AssertTracksAsync("Jazz song", "Rock song");
			Assert.Empty(Tab.FilteredFiles.Intersect(pop));
		}
	}
}
