/*
 * Checks how FilterVm.Pass decides on media file view models that differ only in media type,
 * source and review flag. The first test works through the mode settings and then ResetToDefault.
 * The second test covers text matching under each FilterTextMode and what happens when the filter
 * is hidden.
 */
using MediaManager.Model;
using MediaManager.TabMusic;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.TabMusic
{
	public class FilterVmTests
	{
		/// <summary>
		/// Every file gets the same path and tags, so any difference in Pass comes from the three
		/// arguments.
		/// </summary>
		private static MediaFileVm NewFile(MediaTypes mediaType, SourceType source = SourceType.Unknown, bool reviewed = false)
		{
			var file = new MediaFile
			{
				Path = @"C:\Music\a.mp3",
				Artist = "Freddie",
				AlbumArtist = "Queen",
				Album = "Innuendo",
				Genre = "Rock",
				PureTitle = "The Show Must Go On",
				MediaType = mediaType,
				SourceType = source,
				IsReviewed = reviewed,
			};
			return new MediaFileVm(file, null);
		}

		[Fact]
		public void AFilePassesOnlyWhenItMatchesEveryChosenKind()
		{
			// Only the audio file is recorded (Mp3File source) and reviewed; the other two keep
			// Unknown and not reviewed, so each mode splits them differently.
			var audio = NewFile(MediaTypes.MusicMp3Cbr, SourceType.Mp3File, true);
			var video = NewFile(MediaTypes.MusicWmv);
			var other = NewFile(MediaTypes.Unknown);
			var filter = new FilterVm();
			Assert.True(filter.IsDefault);

			filter.AudioVideoMode = AudioVideoModes.Audio;
			Assert.False(filter.IsDefault);
			Assert.True(filter.Pass(audio) && !filter.Pass(video) && !filter.Pass(other));
			filter.AudioVideoMode = AudioVideoModes.Video;
			Assert.True(!filter.Pass(audio) && filter.Pass(video) && !filter.Pass(other));
			filter.AudioVideoMode = AudioVideoModes.Other;
			Assert.True(!filter.Pass(audio) && !filter.Pass(video) && filter.Pass(other));

			filter.AudioVideoMode = AudioVideoModes.All;
			filter.RecordedMode = RecordedModes.Recorded;
			Assert.True(filter.Pass(audio) && !filter.Pass(video));
			filter.RecordedMode = RecordedModes.NotRecorded;
			Assert.True(!filter.Pass(audio) && filter.Pass(video));

			filter.RecordedMode = RecordedModes.All;
			filter.ReviewMode = ReviewModes.Reviewed;
			Assert.True(filter.Pass(audio) && !filter.Pass(video));
			filter.ReviewMode = ReviewModes.NotReviewed;
			Assert.True(!filter.Pass(audio) && filter.Pass(video));

			// This text matches none of the files, and the review mode still excludes the audio
			// file, so the passes below prove that both were reset.
			filter.Text = "nothing like it";
			filter.ResetToDefault();
			Assert.True(filter.IsDefault);
			Assert.True(filter.Pass(audio) && filter.Pass(video) && filter.Pass(other));
		}

		[Fact]
		public void TheTextMatchesNormalizedFieldsThatTheTextModeAllows()
		{
			var file = NewFile(MediaTypes.MusicMp3Cbr);
			// Padding and upper case still match the album artist, so the text is trimmed and
			// compared without regard to case.
			var filter = new FilterVm { Text = "  QUEEN " };

			Assert.True(filter.IsFiltering);
			Assert.True(filter.Pass(file));
			filter.Text = "show must";
			Assert.True(filter.Pass(file));
			// The genre holds this word, yet it is not searched in the default text mode.
			filter.Text = "rock";
			Assert.False(filter.Pass(file));

			filter.Text = "freddie";
			filter.FilterTextMode = FilterTextModes.OnlyTitles;
			Assert.False(filter.Pass(file));
			filter.FilterTextMode = FilterTextModes.OnlyArtists;
			Assert.True(filter.Pass(file));
			filter.Text = "innuendo";
			Assert.False(filter.Pass(file));
			filter.FilterTextMode = FilterTextModes.OnlyAlbums;
			Assert.True(filter.Pass(file));

			// Showing and then hiding the filter sets Text to null and stops filtering.
			filter.IsVisible = true;
			filter.IsVisible = false;
			Assert.Null(filter.Text);
			Assert.False(filter.IsFiltering);
			Assert.True(filter.Pass(NewFile(MediaTypes.MusicMp3Cbr)));
		}
	}
}
