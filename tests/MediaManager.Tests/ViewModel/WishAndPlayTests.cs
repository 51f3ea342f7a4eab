using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BelsaTra.ArtistBrowser;
using MediaManager.Commands;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.TabMae;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using SearchMusic;
using TormeraComponents.MM;
using Wishlist;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	/// <summary>
	/// The wish and browse commands of the Music tab (MoManager.Instance.MusicTabVm.Commands) on the
	/// view models of files of a scanned local folder device, as the screen hands them the
	/// selection. What the module hands to the host's wishlist is caught by a recording
	/// wishes-and-search module put in the host's place for the test. Names carry the test's own
	/// id, as files of other tests stay in the module's data.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class WishAndPlayTests : MoTestDeviceTestBase
	{
		private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

		private class RecordingWishes : SearchMusicBusinessLogic
		{
			public readonly List<string> Calls = new List<string>();

			public override void executeWishOperation(List<BaseWish> wishes, WishOperation wishOperation)
			{
				Calls.Add(wishOperation + ": " + string.Join(" | ", wishes.Select(Describe)));
			}

			public override void selectArtistInLoad(string artistName, string artistUid)
			{
				Calls.Add($"Select: {artistName} {artistUid}");
			}

			private static string Describe(BaseWish wish)
			{
				switch (wish)
				{
					case ArtistWish a: return $"artist {a.Uid} {a.ArtistName}";
					case ArtistAlbumWish a: return $"album {a.ArtistName} / {a.AlbumName} [{string.Join(", ", a.Tracks.Select(Describe))}]";
					default: return $"track {((TrackWish)wish).ArtistName} / {((TrackWish)wish).Title}";
				}
			}
		}

		private static void WithRecordingWishes(Action<RecordingWishes> action)
		{
			var field = typeof(WishesAndSearchBusinessLogicBase).GetField("<Instance>k__BackingField", BindingFlags.Static | BindingFlags.NonPublic);
			var host = field.GetValue(null);
			var recording = new RecordingWishes();
			field.SetValue(null, recording);
			try
			{
				action(recording);
			}
			finally
			{
				field.SetValue(null, host);
			}
		}

		/// <summary>
		/// The view models of the scanned files, by title: Alpha has One and Two on the album First,
		/// Beta has Three on no album, Four has no artist but the album Lost. The device also has a
		/// video folder, so that files can be given a video media type.
		/// </summary>
		private async Task<Dictionary<string, MediaFileVm>> ScannedFilesAsync()
		{
			var folder = Path.Combine(Folder, "music");
			void Write(string title, string artist, string album) => TestMp3.Write(Path.Combine(folder, title + ".mp3"), tag =>
			{
				if (artist != null)
					tag.Performers = new[] { artist + " " + id };
				if (album != null)
					tag.Album = album + " " + id;
				tag.Title = title;
			});
			Write("One", "Alpha", "First");
			Write("Two", "Alpha", "First");
			Write("Three", "Beta", null);
			Write("Four", null, "Lost");
			var device = await MoTestDevice.LoadAsync(folder, watch: false);
			device.VideoBaseFolder = new RootDirectory(folder);
			await MoTestDevice.ScanAsync(device);
			var files = MoManager.Instance.Data.GetFiles(device.Collection).Cast<MediaFile>().ToList();
			await MoTestDevice.WaitUntil(() => files.All(f => MoManager.Instance.DataVm.GetVm(f) != null));
			return files.ToDictionary(f => f.Title, f => (MediaFileVm)MoManager.Instance.DataVm.GetVm(f));
		}

		[Fact]
		public async Task TheWishlistGetsOneWishPerArtistAlbumAndTrackThatHasAnArtistAndShowArtistOnlyTheFirstFilesArtist()
		{
			var files = await ScannedFilesAsync();
			var commands = MoManager.Instance.MusicTabVm.Commands;
			var selection = new[] { files["One"], files["Two"], files["Three"], files["Four"] };
			string alpha = "Alpha " + id, beta = "Beta " + id;

			WithRecordingWishes(wishes =>
			{
				commands.WishArtist.Execute(selection);
				commands.UnwishAlbum.Execute(selection);
				commands.WishTrack.Execute(selection);
				commands.ShowArtist.Execute(new[] { files["Four"], files["One"] });
				commands.ShowArtist.Execute(new[] { files["Three"], files["One"] });

				Assert.Equal(new[]
				{
					$"Wish: artist UNDEFINED_WISH_UID {alpha} | artist UNDEFINED_WISH_UID {beta}",
					$"Unwish: album {alpha} / First {id} [track {alpha} / One, track {alpha} / Two]",
					$"Wish: track {alpha} / One | track {alpha} / Two | track {beta} / Three",
					$"Select: {beta} ",
				}, wishes.Calls);
			});
		}

		[Fact]
		public async Task TheWebSearchesForTheArtistTakeAFileWithoutArtist()
		{
			var files = await ScannedFilesAsync();
			var commands = MoManager.Instance.MusicTabVm.Commands;

			commands.GoogleArtist.Execute(files["Four"]);
			commands.WikiArtist.Execute(files["Four"]);
		}

		[Fact]
		public async Task ShowInCollectionBrowsesTheMusicTabToTheTrackAndTheOtherMediaTabToTheFileInItsCategory()
		{
			MoManager.Instance.MusicTabVm.Initialize();
			MoManager.Instance.MaeTabVm.Initialize();
			var files = await ScannedFilesAsync();
			var commands = MoManager.Instance.MusicTabVm.Commands;
			var music = MusicBusinessLogic.Instance.DataModel;

			commands.ShowInCollection.Execute(files["One"]);
			Assert.Same(files["One"], Assert.IsType<ArtistTrackProposal>(music.MainItemSelection).MediaFile);
			Assert.True(music.IsMainItemValid);

			commands.ShowInCollection.Execute(files["Four"]);
			Assert.Same(files["Four"], Assert.IsType<TrackProposal>(music.MainItemSelection).MediaFile);
			Assert.True(music.IsMainItemValid);

			var movie = files["Three"];
			EditTagCommand.CreateNew(MoColumns.MediaType, MediaTypes.MoeMaeMovies).Execute(new[] { movie });
			await MoTestDevice.WaitUntil(() => movie.Category != null);
			var mae = MoManager.Instance.MaeTabVm.SelectionManager;

			commands.ShowInCollection.Execute(movie);

			Assert.Same(movie.Category, Assert.IsType<CategoryGroup>(mae.SelectedCategories.Single()).Key);
			await MoTestDevice.WaitUntil(() => mae.SelectedItems.Contains(movie));
			Assert.Same(movie, mae.SelectedItems.Single());
		}
	}
}
