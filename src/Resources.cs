namespace MediaManager
{
	/// <summary>
	/// The module's string resources. The texts themselves are the host's; each entry here gives
	/// its own key, which GUIUtils.GetStringResource turns into the text.
	/// </summary>
	public static class Resources
	{
		public static string TabMusic_UnknownGenre => nameof(TabMusic_UnknownGenre);
		public static string TabMusic_UnknownArtist => nameof(TabMusic_UnknownArtist);
		public static string TabMusic_UnknownAlbum => nameof(TabMusic_UnknownAlbum);
		public static string Rule_FallbackValue_Title => nameof(Rule_FallbackValue_Title);
		public static string Rule_FallbackValue_Series => nameof(Rule_FallbackValue_Series);
		public static string Rule_FallbackValue_Station => nameof(Rule_FallbackValue_Station);
		public static string Rule_FallbackValue_Podcast => nameof(Rule_FallbackValue_Podcast);
		public static string Rule_FallbackValue_Author => nameof(Rule_FallbackValue_Author);
		public static string Rule_FallbackValue_Category => nameof(Rule_FallbackValue_Category);
	}
}
