using MediaManager.Config;

namespace MediaManager
{
	/// <summary>
	/// The sort and group order shared by all smart playlists, kept in PlaylistConfig.xml in the
	/// module's data folder. The values are TrackSort and TrackGroup values.
	/// </summary>
	public class PlaylistConfig
	{
		private const string FileName = "PlaylistConfig.xml";
		private static readonly object syncRoot = new object();
		private static PlaylistConfig instance;
		private static string loadedFrom;
		private int smartPlaylistSortBy;
		private int smartPlaylistGroupBy;

		public static PlaylistConfig Instance
		{
			get
			{
				lock (syncRoot)
				{
					if (instance == null || loadedFrom != MoSettings.DataFolder)
					{
						loadedFrom = MoSettings.DataFolder;
						instance = MoSettings.LoadFile<PlaylistConfig>(FileName);
					}

					return instance;
				}
			}
		}

		public int SmartPlaylistSortBy
		{
			get { return smartPlaylistSortBy; }
			set { smartPlaylistSortBy = value; Save(); }
		}

		public int SmartPlaylistGroupBy
		{
			get { return smartPlaylistGroupBy; }
			set { smartPlaylistGroupBy = value; Save(); }
		}

		private void Save()
		{
			if (instance == this)
			{
				MoSettings.SaveFile(this, FileName);
			}
		}
	}
}
