using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;
using MediaManager.ViewModel;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	[Collection(DataFolderCollection.Name)]
	public class MediaTrackCollectionDuplicatesTests : DataFolderTestBase
	{
		private static MediaFileVm NewFile(string path, string artist, string title, int qualityScore)
		{
			var file = new MediaFile
			{
				Path = path,
				Artist = artist,
				PureTitle = title,
				MediaType = MediaTypes.MusicMp3Cbr,
				QualityScore = qualityScore,
			};
			return new MediaFileVm(file, null);
		}

		[Fact]
		public void VersionsOfOneSongBecomeOneTrackShowingTheBestVersion()
		{
			var tracks = new MediaTrackCollectionDuplicates(DuplicatesConfig.MusicDuplicates);
			var events = new List<CollectionChangedEventArgs>();
			tracks.CollectionChanged += (s, e) => events.Add(e);
			var low = NewFile(@"C:\Music\a.mp3", "Abba", "Waterloo", 1);
			var high = NewFile(@"C:\Music\b.mp3", "ABBA", "waterloo", 5);
			var other = NewFile(@"C:\Music\c.mp3", "Abba", "SOS", 3);

			tracks.AddFiles(new[] { low, high, other });

			Assert.Equal(2, tracks.Count());
			var song = tracks.Single(t => t.TrackItem.MediaFiles.Count == 2);
			Assert.Same(high, song.MediaFile);
			Assert.True(song.WithDuplicates);
			Assert.Equal(1, song.DuplicatesInfo.DuplicatesCount);
			Assert.Single(events);
			Assert.Equal(2, events[0].NewTracks.Count());

			tracks.RemoveFiles(new[] { high });

			Assert.Equal(2, events.Count);
			Assert.Contains(song, events[1].OldTracks);
			Assert.Same(low, events[1].NewTracks.Single().MediaFile);
			Assert.False(tracks.Single(t => t.MediaFile == low).WithDuplicates);
		}

		[Fact]
		public void EditDuplicatesModeShowsHeaderVersionsAndCloseButton()
		{
			var tracks = new MediaTrackCollectionDuplicates(DuplicatesConfig.MusicDuplicates);
			tracks.AddFiles(new[]
			{
				NewFile(@"C:\Music\a.mp3", "Abba", "Waterloo", 1),
				NewFile(@"C:\Music\b.mp3", "Abba", "Waterloo", 2),
			});
			var item = tracks.Single().TrackItem;

			item.IsInEditDuplicatesMode = true;

			var rows = item.Tracks.ToList();
			Assert.IsType<TrackItem_Header>(rows.First());
			Assert.IsType<TrackItem_CloseButton>(rows.Last());
			Assert.Equal(2, rows.Count(r => r.GetType() == typeof(MediaTrack)));
			Assert.True(rows.First().DuplicatesInfo.IsInEditMode);
		}
	}
}
