/*
 * Builds a TrackRichView directly over a fresh MoData and its DataVm, with no device, and checks
 * how it groups files into artist groups and tracks, shows one track for a song with two versions,
 * expands that song in edit-duplicates mode and follows removals. NewFile makes mp3 media files
 * with a quality score; of the two versions of "SOS" the one scored 9 is expected to be shown over
 * the one scored 1. A third test checks the details-view comparer on a track with and without a
 * file.
 */
using System.Linq;
using System.Threading;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	[Collection(DataFolderCollection.Name)]
	public class TrackRichViewTests : DataFolderTestBase
	{
		private static MediaFile NewFile(Collection collection, string path, string artist, string title, int qualityScore)
		{
			return new MediaFile
			{
				Collection = collection,
				Path = path,
				Artist = artist,
				PureTitle = title,
				MediaType = MediaTypes.MusicMp3Cbr,
				QualityScore = qualityScore,
			};
		}

		[Fact]
		public void TheTrackViewFollowsTheDataAndShowsOneTrackPerSong()
		{
			var data = new MoData();
			var dataVm = new DataVm(data, new DeviceConfigVm());
			var mediaFiles = new InOutCollection<FileVm, MediaFileVm>(dataVm.AllFiles, true);
			var collection = new Collection { DeviceId = "trackRichViewTest" };
			var worse = NewFile(collection, @"C:\Music\1.mp3", "Abba", "SOS", 1);
			var better = NewFile(collection, @"C:\Music\2.mp3", "Abba", "SOS", 9);
			var other = NewFile(collection, @"C:\Music\3.mp3", "Beatles", "Help", 0);
			data.Add(collection);
			data.Add(worse, better, other);
			// Waits for the adds to finish before the view is built.
			data.Wait();

			// Setting the grouping rebuilds the view from its parent in the background.
			var view = new TrackRichView(mediaFiles, DuplicatesConfig.MusicDuplicates) { GroupType = TrackGroup.Artist };
			// Polled because the view fills in the background: two artist groups plus one track
			// each make 4.
			Assert.True(SpinWait.SpinUntil(() => view.Count == 4, 5000));

			// Two artist groups, each with one track; the song with two versions shows the better one.
			Assert.Equal(4, view.Count);
			Assert.Equal(2, view.OfType<ArtistGroupRichItem>().Count());
			var song = view.OfType<MediaTrack>().Single(t => t.WithDuplicates);
			Assert.Same(better, song.MediaFile.Entity);

			song.TrackItem.IsInEditDuplicatesMode = true;
			// Edit mode grows the view from 4 to 8 items, and the item right after the first group
			// is the song's header.
			Assert.Equal(8, view.Count);
			Assert.IsType<TrackItem_Header>(view.ToList()[1]);

			song.TrackItem.IsInEditDuplicatesMode = false;
			Assert.Equal(4, view.Count);

			// Removing the better version leaves the song with one file: the count stays 4 and the
			// worse version is now shown.
			data.Remove(better, false);
			data.Wait();

			Assert.Equal(4, view.Count);
			Assert.Contains(view.OfType<MediaTrack>(), t => t.MediaFile.Entity == worse);
		}

		[Fact]
		public void RemovingMoreThanTwentyTracksThatEmptyEveryGroupEmptiesTheView()
		{
			var data = new MoData();
			var dataVm = new DataVm(data, new DeviceConfigVm());
			var mediaFiles = new InOutCollection<FileVm, MediaFileVm>(dataVm.AllFiles, true);
			var collection = new Collection { DeviceId = "trackRichViewRemoveTest" };
			// 21 files by one artist, all different songs, so the removal below takes more than
			// twenty tracks at once.
			var files = Enumerable.Range(1, 21).Select(i => NewFile(collection, $@"C:\Music\{i}.mp3", "Abba", "Song " + i, 0)).ToArray();
			data.Add(collection);
			data.Add(files);
			data.Wait();
			var view = new TrackRichView(mediaFiles, DuplicatesConfig.MusicDuplicates) { GroupType = TrackGroup.Artist };
			// One artist group plus 21 tracks make 22.
			Assert.True(SpinWait.SpinUntil(() => view.Count == 22, 5000));

			data.Remove(files, false);
			data.Wait();

			// Polled, as the view empties some time after the data removal.
			Assert.True(SpinWait.SpinUntil(() => view.Count == 0, 5000));
		}

		[Fact]
		public void TheDetailsSortPutsATrackWithoutAFileFirst()
		{
			var data = new MoData();
			var dataVm = new DataVm(data, new DeviceConfigVm());
			var collection = new Collection { DeviceId = "trackRichViewSortTest" };
			var file = NewFile(collection, @"C:\Music\1.mp3", "Abba", "SOS", 0);
			data.Add(collection);
			data.Add(file);
			data.Wait();
			var withFile = new MediaTrack { MediaFile = (MediaFileVm)dataVm.GetVm(file) };
			var withoutFile = new MediaTrack();
			var sort = new SortBaseVm();

			// For both the Artist and the FileName column, the comparer must put the track without
			// a file first, whatever order it is given.
			foreach (var column in new[] { MoColumns.Artist, MoColumns.FileName })
			{
				sort.DetailsViewSortDescription = new SortBaseVm.SortDescription(false, column);
				Assert.Equal(new[] { withoutFile, withFile }, new[] { withFile, withoutFile }.OrderBy(t => t, sort.DetailsViewRichComparer));
			}
		}
	}
}
