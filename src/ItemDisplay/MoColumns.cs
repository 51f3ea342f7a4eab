namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// The columns of the details lists: each names the file field that is shown, sorted by or
	/// edited. SortIndex is the list's default order.
	/// </summary>
	public enum MoColumns
	{
		SortIndex,
		Genre,
		Artist,
		AlbumArtist,
		Album,
		Title,
		Subtitle,
		FileName,
		TrackNumber,
		Year,
		CoverImage,
		Reviewed,
		SongFullTitle,
		SongShortTitles,
		Actors,
		Directors,
		Producers,
		Writers,
		ProductionCompany,
		Countries,
		TvSeasonNumber,
		TvEpisodeNumber,
		IsTaggingRequired,
		Duration,
		QualityScore,
		AddedTime,
		Resolution,
		Bitrate,
		FileSize,
		Path,
		FileType,
		InternetMediaSourceName,
		SongMatchPercentage,
		ShowName,
		DuplicatesCount,
		MediaType,
	}
}
