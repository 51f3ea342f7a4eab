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

		/// <summary>
		/// Work of the module that still runs in the background may write into the folder while it
		/// is removed, so the removal is tried a few times; a folder left over in the temp folder
		/// does no harm.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < 5 && Directory.Exists(Folder); i++)
			{
				try
				{
					Directory.Delete(Folder, true);
				}
				catch (IOException)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
		}
	}
}
