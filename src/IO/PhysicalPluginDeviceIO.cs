using System.IO;
using System.Linq;
using AudialsComponents;
using MediaManager.Model;

namespace MediaManager.IO
{
	/// <summary>
	/// IO of a device kept by a storage plugin. The device id is "user@plugin" (or just the plugin
	/// name when there is no account). Only plugins that keep their files in local folders give
	/// file access; their folders are the device's root directories.
	/// </summary>
	internal class PhysicalPluginDeviceIO : LocalDeviceIO
	{
		public PhysicalPluginDeviceIO(Device device) : base(device)
		{
		}

		/// <summary>
		/// The account part of the device id; empty when the plugin needs no login.
		/// </summary>
		public string Username
		{
			get
			{
				var id = Device.Id ?? "";
				var index = id.LastIndexOf('@');
				return index < 0 ? "" : id.Substring(0, index);
			}
		}

		public string PluginName
		{
			get
			{
				var id = Device.Id ?? "";
				return id.Substring(id.LastIndexOf('@') + 1);
			}
		}

		/// <summary>
		/// The installed plugin of this device, or null when it is not installed.
		/// </summary>
		public IMoPluginManaged MoPlugin => MoManager.Instance.MainVm.DeviceEditorVm.AllPlugins.FirstOrDefault(p => p.PluginName == PluginName);

		public override bool IsOnline => MoPlugin?.IsLocal == true && base.IsOnline;

		public override IFileInfo GetFile(string path)
		{
			CheckAccess();
			return base.GetFile(path);
		}

		public override IDirectoryInfo GetDirectory(string path)
		{
			CheckAccess();
			return base.GetDirectory(path);
		}

		private void CheckAccess()
		{
			if (MoPlugin?.IsLocal != true)
				throw new DirectoryNotFoundException($"'{Device.Name}' ({PluginName}) cannot be reached");
		}
	}
}
