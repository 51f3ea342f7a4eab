using System;
using System.IO;
using System.Xml.Serialization;

namespace MediaManager.Config
{
	/// <summary>
	/// The module's own settings, kept in MoSettings.xml in the module's data folder. Every change
	/// of a stored value is written at once.
	/// </summary>
	public class MoSettings
	{
		private static readonly object syncRoot = new object();
		private static string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MediaManager");
		private static MoSettings instance;

		private string currentPlaylist;
		private string currentPlaylistMp;
		private string[] recentPlaylists = new string[0];
		private bool appendNewRecordings;
		private bool appendToBottom;
		private string pcMusicFolder;

		/// <summary>
		/// The module's data folder; set by the program that loads the module before the first
		/// use. Setting it makes Instance read the settings of the new folder.
		/// </summary>
		public static string DataFolder
		{
			get { return dataFolder; }
			set
			{
				lock (syncRoot)
				{
					dataFolder = value;
					instance = null;
				}
			}
		}

		public static MoSettings Instance
		{
			get
			{
				lock (syncRoot)
				{
					return instance ?? (instance = LoadFile<MoSettings>(FileName));
				}
			}
		}

		private const string FileName = "MoSettings.xml";

		[XmlIgnore]
		public string AppDataFolder => GetFolder(null);

		/// <summary>
		/// Where the cover pictures of the media files are kept.
		/// </summary>
		[XmlIgnore]
		public string CoversFolder => GetFolder("Covers");

		/// <summary>
		/// Where files are downloaded to for a while, e.g. to save tags of a file on a device.
		/// </summary>
		[XmlIgnore]
		public string TempFilesFolder => GetFolder("Temp");

		/// <summary>
		/// Uid of the playlist selected in the playlists tab.
		/// </summary>
		public string CurrentPlaylist
		{
			get { return currentPlaylist; }
			set { currentPlaylist = value; Save(); }
		}

		/// <summary>
		/// Uid of the playlist selected in the mini-player.
		/// </summary>
		public string CurrentPlaylistMp
		{
			get { return currentPlaylistMp; }
			set { currentPlaylistMp = value; Save(); }
		}

		/// <summary>
		/// Uids of the recently used playlists, most recent first.
		/// </summary>
		public string[] RecentPlaylists
		{
			get { return recentPlaylists; }
			set { recentPlaylists = value ?? new string[0]; Save(); }
		}

		public bool AppendNewRecordings
		{
			get { return appendNewRecordings; }
			set { appendNewRecordings = value; Save(); }
		}

		public bool AppendToBottom
		{
			get { return appendToBottom; }
			set { appendToBottom = value; Save(); }
		}

		/// <summary>
		/// The music folder the PC device gets when it is created; null means this machine's.
		/// </summary>
		public string PcMusicFolder
		{
			get { return pcMusicFolder; }
			set { pcMusicFolder = value; Save(); }
		}

		private static string GetFolder(string subFolder)
		{
			var folder = subFolder == null ? DataFolder : Path.Combine(DataFolder, subFolder);
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Nothing is written while the instance is being read from its file.
		/// </summary>
		private void Save()
		{
			if (instance == this)
			{
				SaveFile(this, FileName);
			}
		}

		/// <summary>
		/// Reads a settings object from <paramref name="fileName"/> in the data folder; a missing or
		/// unreadable file gives the defaults.
		/// </summary>
		internal static T LoadFile<T>(string fileName) where T : new()
		{
			var path = Path.Combine(DataFolder, fileName);
			try
			{
				if (File.Exists(path))
				{
					using (var stream = File.OpenRead(path))
					{
						return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.Error("Cannot read the settings '" + path + "'", e);
			}

			return new T();
		}

		internal static void SaveFile<T>(T settings, string fileName)
		{
			var path = Path.Combine(DataFolder, fileName);
			try
			{
				lock (syncRoot)
				{
					Directory.CreateDirectory(DataFolder);
					using (var stream = File.Create(path))
					{
						new XmlSerializer(typeof(T)).Serialize(stream, settings);
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.Error("Cannot save the settings '" + path + "'", e);
			}
		}
	}
}
