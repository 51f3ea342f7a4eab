/*
 * Checks QualityScoreHelper.ComputeQualityScore against fixed expected scores for MP3 files built
 * in memory, varying the rip cut quality and its missing milliseconds, the duration and the media
 * type.
 */
using System;
using MediaManager.Model;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.Utils
{
	/// <summary>
	/// The score that picks the best of several versions of a song.
	/// </summary>
	public class QualityScoreHelperTests
	{
		/// <summary>
		/// Every file has the same 5,000,000-byte size, so score differences in these tests come
		/// only from duration, media type and rip data.
		/// </summary>
		private static MediaFile Track(int seconds, MediaTypes mediaType = MediaTypes.MusicMp3Cbr, SourceType source = SourceType.Unknown)
		{
			return new MediaFile { Size = 5000000, Duration = TimeSpan.FromSeconds(seconds), MediaType = mediaType, SourceType = source };
		}

		/// <summary>
		/// Rips are 200 s long with a CustomRipper source, so they differ from Track(200) only in
		/// the Autorip values set here.
		/// </summary>
		private static MediaFile Rip(ECutQuality cutQuality, int beginMissing, int endMissing)
		{
			var file = Track(200, source: SourceType.CustomRipper);
			file.Autorip.CutQuality = cutQuality;
			file.Autorip.UiBeginMissingMillisec = beginMissing;
			file.Autorip.UiEndMissingMillisec = endMissing;
			return file;
		}

		[Fact]
		public void TheCutQualityOfARipSetsTheMissingTimePenalty()
		{
			// A file that is no rip counts as a moderate cut: 1 s missing at the start, 3 s at the end.
			Assert.Equal(6800, QualityScoreHelper.ComputeQualityScore(Track(200)));
			Assert.Equal(6800, QualityScoreHelper.ComputeQualityScore(Rip(ECutQuality.Moderate, 0, 0)));
			Assert.Equal(6920, QualityScoreHelper.ComputeQualityScore(Rip(ECutQuality.Professional, 500, 1000)));
			Assert.Equal(4200, QualityScoreHelper.ComputeQualityScore(Rip(ECutQuality.Poor, 0, 0)));
			// An ECutQuality value outside the defined ones gives -1 instead of a score.
			Assert.Equal(-1, QualityScoreHelper.ComputeQualityScore(Rip((ECutQuality)99, 0, 0)));
		}

		[Fact]
		public void ShortAndVeryLongTracksScoreLessAndVideoSizeCountsATenth()
		{
			Assert.Equal(4800, QualityScoreHelper.ComputeQualityScore(Track(60)));
			Assert.Equal(7800, QualityScoreHelper.ComputeQualityScore(Track(300)));
			// A 1200 s track scores below the 200 s one, while the 300 s track scores above it.
			Assert.Equal(6300, QualityScoreHelper.ComputeQualityScore(Track(1200)));
			Assert.Equal(5900, QualityScoreHelper.ComputeQualityScore(Track(200, MediaTypes.VideoWmv)));
		}
	}
}
