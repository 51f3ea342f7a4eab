using System.Collections.Generic;
using System.Linq;

using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// Creates the display data of files: a single media file gets its own display data, any
	/// other set of files the display data of several files. Linked collections and lazy
	/// sequences change later, so only a fixed set of files can make a single file's data.
	/// </summary>
	public static class ItemDisplayFactory
	{
		public static MoItemDisplayData New(IEnumerable<FileVm> files)
		{
			return New(files, false);
		}

		/// <summary>
		/// The provider stands for a group, so even with one file the display data is a group's.
		/// </summary>
		public static MoItemDisplayData New(IFilesProvider filesProvider)
		{
			return New(filesProvider.Files, true);
		}

		private static MoItemDisplayData New(IEnumerable<FileVm> files, bool isGroup)
		{
			files = files ?? new FileVm[0];

			var isFixed = files is IReadOnlyCollection<FileVm> && !(files is IInOutCollection);
			if (isFixed || isGroup)
			{
				// Only the first two files are read to tell a single file from a set.
				var firstFiles = files.Take(2).ToList();
				if (firstFiles.Count == 1 && firstFiles[0] is MediaFileVm mediaFileVm)
					return new MediaFileItemDisplayData(mediaFileVm, files, isGroup);
			}

			return new MoItemDisplayData(files);
		}
	}
}
