using System;
using System.IO;
using MediaManager.Config;
using Xunit;

namespace MediaManager.Tests.Config
{
	/// <summary>
	/// Tests that use the module's data folder run one after the other, each with a new empty
	/// folder.
	/// </summary>
	[CollectionDefinition(Name)]
	public class DataFolderCollection
	{
		public const string Name = "DataFolder";
	}

	public abstract class DataFolderTestBase : IDisposable
	{
		protected DataFolderTestBase()
		{
			Folder = Path.Combine(Path.GetTempPath(), "mm-tests-" + Guid.NewGuid().ToString("N"));
			MoSettings.DataFolder = Folder;
		}

		protected string Folder { get; }

		public void Dispose()
		{
			if (Directory.Exists(Folder))
			{
				Directory.Delete(Folder, true);
			}
		}
	}
}
