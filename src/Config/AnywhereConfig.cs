namespace MediaManager.Config
{
	/// <summary>
	/// Settings of the access to the collections from other devices, kept in AnywhereConfig.xml
	/// in the module's data folder.
	/// </summary>
	public class AnywhereConfig
	{
		private const string FileName = "AnywhereConfig.xml";
		private static readonly object syncRoot = new object();
		private static AnywhereConfig instance;
		private static string loadedFrom;
		private bool featureEnabled;

		public static AnywhereConfig Instance
		{
			get
			{
				lock (syncRoot)
				{
					if (instance == null || loadedFrom != MoSettings.DataFolder)
					{
						loadedFrom = MoSettings.DataFolder;
						instance = MoSettings.LoadFile<AnywhereConfig>(FileName);
					}

					return instance;
				}
			}
		}

		/// <summary>
		/// Whether the collections are offered to other devices. Off by default.
		/// </summary>
		public bool FeatureEnabled
		{
			get { return featureEnabled; }
			set
			{
				featureEnabled = value;
				if (instance == this)
				{
					MoSettings.SaveFile(this, FileName);
				}
			}
		}
	}
}
