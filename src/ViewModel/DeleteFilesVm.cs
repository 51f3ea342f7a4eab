/*
 * Serves a delete confirmation: it groups the files to delete by device or by search plugin, lets
 * the user exclude or re-include whole groups, and writes the final choice back on OnOk. The
 * constructor copies the input into ModifiedDeleteList and publishes the counts to static
 * properties that DeviceGroup reads when expanding. It then builds the groups and finds the user
 * playlists holding any file to be deleted. Adding or removing a source changes only the working
 * copy and recomputes AnyItemsToDelete and AffectedPlaylists. DeleteList itself changes only in
 * OnOk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ManagedInterfaces;
using MediaManager.TabPlaylists;
using MediaManager.Utils;
namespace MediaManager.ViewModel
{
	public class DeleteFilesVm : BindableObject
	{
		/// <summary>
		/// One group exists per pair of source and media-file flag. Media files and other files
		/// from the same device therefore land in separate groups.
		/// </summary>
		public class DeviceGroup : BindableObject
		{
			/// <summary>
			/// Static, so it is shared by all groups and dialogs. It is reset by every
			/// CreateDeviceGroups call.
			/// </summary>
			private static DeviceGroup expandedGroup;
			private bool isExpanded;
			public List<FileVm> Files { get; } = new List<FileVm>();
			public int Count => Files.Count;
			public object Source
			{
				get;
			}
			public bool IsMediafilesGroup
			{
				get;
			}
			public bool IsLinksGroup
			{
				get;
			}
			public MediaFileVm FirstMediaFile => Files.OfType<MediaFileVm>().FirstOrDefault();
			/// <summary>
			/// True only when at least one media file in the group has IsDuplicateVisible false and
			/// the group holds more than one media file.
			/// </summary>
			public bool AnyInvisibleDuplicateMediaFiles
			{
				get
				{
					if (Files.OfType<MediaFileVm>().Any(mf => !mf.Entity.IsDuplicateVisible))
					{
						return Files.OfType<MediaFileVm>().Count() > 1;
					}
					return false;
				}
			}
			public bool IsExpanded
			{
				get
				{
					return isExpanded;
				}
				set
				{
					// Acts as an accordion only when DeleteListCount exceeds
					// DeleteListExpandedLimit: expanding a group collapses the tracked group and
					// tracks this one instead. Collapsing goes through this setter with false, so
					// it does not recurse. At or under the limit, groups open independently.
					if (SetAndNotify(ref isExpanded, value, "IsExpanded") && value && expandedGroup != this && DeleteListCount > DeleteListExpandedLimit && expandedGroup != null)
					{
						expandedGroup.IsExpanded = false;
						expandedGroup = this;
					}
				}
			}
			public DeviceGroup(object source, bool isMediafile)
			{
				Source = source;
				IsMediafilesGroup = isMediafile;
				// A string source is a plugin name, which GetFileSource returns for search
				// results.
				IsLinksGroup = source is string;
			}
			public static List<DeviceGroup> CreateDeviceGroups(IEnumerable<FileVm> files)
			{
				List<DeviceGroup> groups = new List<DeviceGroup>();
				foreach (FileVm file in files)
				{
					object fileSource = GetFileSource(file);
					DeviceGroup deviceGroup = groups.FirstOrDefault(g => object.Equals(fileSource, g.Source) && g.IsMediafilesGroup == file is MediaFileVm);
					if (deviceGroup == null)
					{
						deviceGroup = new DeviceGroup(fileSource, file is MediaFileVm);
						groups.Add(deviceGroup);
					}
					deviceGroup.Files.Add(file);
				}
				List<DeviceGroup> sortedGroups = groups.OrderBy(f => f, Comparer<DeviceGroup>.Create(OnCompareGroups)).ToList();
				DeviceGroup firstGroup = sortedGroups.FirstOrDefault();
				// Set before the first group is expanded, so its setter sees expandedGroup == this
				// and collapses nothing.
				expandedGroup = firstGroup;
				if (firstGroup == null)
				{
					return new List<DeviceGroup>();
				}
				firstGroup.IsExpanded = true;
				// With a limit of 10, a list of 8 files opens every group, while a list of 12
				// opens only the first.
				if (DeleteListCount <= DeleteListExpandedLimit)
				{
					sortedGroups.ForEach(g =>
					{
						g.IsExpanded = true;
					});
				}
				return sortedGroups;
			}
			private static int OnCompareGroups(DeviceGroup x, DeviceGroup y)
			{
				// Device groups are keyed by the device's index in AllDevices. Sources that are
				// not devices use the key 99.
				int result = ComparerHelper.CompareDefaultFirst(x, y, i => i.Source is DeviceVm d ? MoManager.Instance.DeviceManager.Vm.AllDevices.IndexOf(d) : 99);
				if (result != 0)
				{
					return result;
				}
				// Ties between link groups are broken by plugin name.
				if (x.Source is string)
				{
					return ComparerHelper.CompareDefaultFirst(x, y, f => f.Source as string);
				}
				return 0;
			}
			/// <summary>
			/// Search results are grouped by plugin name, other media files by their device, and
			/// non-media files by FileVm.Device.
			/// </summary>
			private static object GetFileSource(FileVm file)
			{
				if (file is MediaFileVm mediaFileVm)
				{
					if (!mediaFileVm.IsSearchResult)
					{
						return mediaFileVm.Device;
					}
					return mediaFileVm.PluginName;
				}
				return file.Device;
			}
		}
		private bool anyItemsToDelete;
		private List<PlaylistVm> affectedPlaylists;
		public List<DeviceGroup> DeviceGroups
		{
			get;
		}
		public List<FileVm> DeleteList
		{
			get;
		}
		/// <summary>
		/// Static so that the nested DeviceGroup can read them. Every new DeleteFilesVm overwrites
		/// them.
		/// </summary>
		public static int DeleteListCount
		{
			get;
			set;
		}
		public static int DeleteListExpandedLimit
		{
			get;
			set;
		}
		public List<FileVm> ModifiedDeleteList
		{
			get;
			private set;
		}
		public bool AnyItemsToDelete
		{
			get
			{
				return anyItemsToDelete;
			}
			set
			{
				SetAndNotify(ref anyItemsToDelete, value, "AnyItemsToDelete");
			}
		}
		public List<PlaylistVm> AffectedPlaylists
		{
			get
			{
				return affectedPlaylists;
			}
			set
			{
				SetAndNotify(ref affectedPlaylists, value, "AffectedPlaylists");
			}
		}
		public DeleteFilesVm(List<FileVm> deleteList, int deleteListExpandedLimit)
		{
			DeleteList = deleteList;
			ModifiedDeleteList = deleteList.ToList();
			AnyItemsToDelete = ModifiedDeleteList.Count > 0;
			// Must be set before CreateDeviceGroups, which reads both values to decide which
			// groups start expanded.
			DeleteListCount = DeleteList.Count;
			DeleteListExpandedLimit = deleteListExpandedLimit;
			DeviceGroups = DeviceGroup.CreateDeviceGroups(deleteList);
			RefreshAffectedPlaylists();
		}
		private void RefreshAffectedPlaylists()
		{
			// A playlist is affected when any of its media files is still in the working list.
			// Intersect compares them with default equality.
			AffectedPlaylists = MoManager.Instance.PlaylistsTabBusinessLogic.MiniPlayerVm.UserPlaylists.Where(p => p.MediaFiles.OfType<FileVm>().Intersect(ModifiedDeleteList).Any()).ToList();
		}
		public void AddDeviceToDeleteList(object source)
		{
			switch (source)
			{
			case DeviceVm device:
				if (DeleteList != null)
				{
					// Only files from the original DeleteList can come back. The Contains check
					// makes re-adding the same source a no-op.
					ModifiedDeleteList.AddRange(DeleteList.Where(f => f.Device == device && !ModifiedDeleteList.Contains(f)));
				}
				break;
			case string linkSource:
				ModifiedDeleteList.AddRange(DeleteList.Where(f => f is MediaFileVm mediaFileVm && mediaFileVm.IsSearchResult && string.Equals(linkSource, mediaFileVm.PluginName) && !ModifiedDeleteList.Contains(f)));
				break;
			}
			AnyItemsToDelete = ModifiedDeleteList.Count > 0;
			RefreshAffectedPlaylists();
		}
		public void RemoveDeviceFromDeleteList(object source)
		{
			switch (source)
			{
			case DeviceVm device:
				if (DeleteList != null)
				{
					// Every file of that device is removed, whether or not it is a media file.
					ModifiedDeleteList.RemoveAll(f => f.Device == device);
				}
				break;
			case string linkSource:
				ModifiedDeleteList.RemoveAll(f => f is MediaFileVm mediaFileVm && mediaFileVm.IsSearchResult && string.Equals(linkSource, mediaFileVm.PluginName));
				break;
			}
			AnyItemsToDelete = ModifiedDeleteList.Count > 0;
			RefreshAffectedPlaylists();
		}
		public void OnOk()
		{
			// The list is refilled in place, so a caller holding the same list object sees the
			// confirmed selection.
			DeleteList.Clear();
			DeleteList.AddRange(ModifiedDeleteList);
		}
	}
}
