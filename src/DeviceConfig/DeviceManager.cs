using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.Config;
using MediaManager.Mbs;
using MediaManager.Model;
using MediaManager.Utils;
using MediaManager.ViewModel;
using MediaManager.Xml;
using BelsaTra.Utils;

namespace MediaManager.DeviceConfig
{
	/// <summary>
	/// Keeps the configured devices. They are stored in devices.xml in the module's data folder and
	/// read again at the next start; on a new data folder the PC device is created with the music
	/// and video folders of this machine, and the PC device gets the collection id (MbsId) of this
	/// computer's share when it has none. Devices the module creates itself at every start
	/// (temporary ones, such as the search results) are not stored.
	/// </summary>
	public class DeviceManager : IDeviceManager
	{
		public const string PcDeviceId = "PC";

		private readonly MoManager moManager;
		private readonly object syncRoot = new object();
		private readonly HashSet<Device> temporaryDevices = new HashSet<Device>();

		/// <summary>
		/// Stored devices that are added again by their own business logic once it knows them (the
		/// other computers of the account); kept so they stay stored and keep their enabled state.
		/// </summary>
		private readonly Dictionary<string, XmlDevice> pendingRecords = new Dictionary<string, XmlDevice>(StringComparer.OrdinalIgnoreCase);

		public DeviceManager(MoManager moManager)
		{
			this.moManager = moManager;

			// Enabling or disabling a device in the view is kept at once.
			Messenger.Default.Register<DeviceVm>(this, DeviceVm.DeviceEnabledToken, _ => Save());

			var editor = moManager.MainVm.DeviceEditorVm;

			// A kind chosen in the "new device" list starts the editor with a new device of it.
			Messenger.Default.Register<NewDeviceType>(this, OnNewDevice);

			editor.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(DeviceEditorVm.CurrentState) && editor.CurrentState == DeviceEditorVm.States.None && editor.Device != null)
				{
					OnDeviceEdited(editor.Device);
				}
			};
		}

		#region Properties

		/// <summary>
		/// The file that holds the configured devices.
		/// </summary>
		public static string LocalDevicesXmlFile => Path.Combine(MoSettings.Instance.AppDataFolder, "devices.xml");

		/// <summary>
		/// The view model that lists the devices.
		/// </summary>
		public DeviceConfigVm Vm => moManager.MainVm.DeviceConfigVm;

		public IEnumerable<Device> AllDevices
		{
			get
			{
				lock (syncRoot)
				{
					return Vm.AllDevices.Select(d => d.Device).ToList();
				}
			}
		}

		public IEnumerable<Device> EnabledDevices => AllDevices.Where(d => d.IsEnabled);

		public IEnumerable<Device> EnabledAndOnlineDevices => AllDevices.Where(d => d.IsEnabled && d.IsOnline);

		/// <summary>
		/// This computer.
		/// </summary>
		public Device PcDevice => AllDevices.FirstOrDefault(d => d.Id == PcDeviceId);

		/// <summary>
		/// Where new files go when no device is given: the PC, or the first fixed device when there
		/// is no PC device.
		/// </summary>
		public Device PrimaryDevice => PcDevice ?? AllDevices.FirstOrDefault(d => d.Type == DeviceTypes.Fix);

		public SearchResultsDevice SearchResultsDevice => AllDevices.OfType<SearchResultsDevice>().FirstOrDefault();

		#endregion

		public event EventHandler DevicesChanged;

		#region Public methods

		/// <summary>
		/// Takes over the device list of the previous version when there is one, then reads the
		/// stored devices; without a list (a new data folder), the PC device is created and stored.
		/// </summary>
		public void Initialize()
		{
			// The import keeps a copy of the old list in the backup folder.
			Directory.CreateDirectory(Path.Combine(MoSettings.Instance.AppDataFolder, "backup"));
			OldDataImportHelper.ImportOldDevices();

			var records = Load();
			lock (syncRoot)
			{
				foreach (var record in records.Where(r => r.Type == DeviceTypes.Anywhere && !string.IsNullOrEmpty(r.DeviceId)))
				{
					pendingRecords[record.DeviceId] = record;
				}
			}

			var devices = records.Where(r => r.Type != DeviceTypes.Anywhere).Select(CreateDevice).Where(d => d != null).ToList();

			// Only a data folder without a device list gets the PC device; a stored list is kept as
			// the user left it.
			bool changed = false;
			if (records.Count == 0)
			{
				devices.Insert(0, CreatePcDevice());
				changed = true;
			}

			lock (syncRoot)
			{
				foreach (var device in devices)
				{
					if (!Vm.AllDevices.Any(d => d.Device.Id == device.Id))
					{
						Vm.AllDevices.Add(new DeviceVm(device));
					}
				}
			}

			// The PC device without a collection id gets the one of this computer's share, and keeps it.
			var pcDevice = PcDevice;
			if (pcDevice != null && string.IsNullOrEmpty(pcDevice.MbsId))
			{
				pcDevice.MbsId = MbsIdUtils.GetMyDeviceMbsId(Share.TormeraShare.ShareId);
				changed = true;
			}

			if (changed || !File.Exists(LocalDevicesXmlFile))
			{
				if (records.Count == 0 && File.Exists(LocalDevicesXmlFile))
				{
					// A list that cannot be read is kept aside before it is replaced.
					BackUp(LocalDevicesXmlFile);
				}

				Save();
			}

			OnDevicesChanged();
		}

		/// <summary>
		/// Adds a device, or gives the view model when the device is already listed. A device with
		/// the id of a listed one replaces it and keeps its enabled state. A temporary device lives
		/// for this session only and is not stored.
		/// </summary>
		public DeviceVm AddDevice(Device device, bool isTemporary)
		{
			DeviceVm deviceVm;
			lock (syncRoot)
			{
				deviceVm = Vm.AllDevices.FirstOrDefault(d => d.Device == device);
				if (deviceVm != null)
				{
					return deviceVm;
				}

				var sameId = Vm.AllDevices.FirstOrDefault(d => string.Equals(d.Device.Id, device.Id, StringComparison.OrdinalIgnoreCase));
				if (sameId != null)
				{
					device.IsEnabled = sameId.Device.IsEnabled;
					Vm.AllDevices.Remove(sameId);
					temporaryDevices.Remove(sameId.Device);
				}
				else if (device.Id != null && pendingRecords.TryGetValue(device.Id, out var record))
				{
					device.IsEnabled = record.IsEnabled;
				}

				if (device.Id != null)
				{
					pendingRecords.Remove(device.Id);
				}

				deviceVm = new DeviceVm(device);
				Vm.AllDevices.Add(deviceVm);

				if (isTemporary)
				{
					temporaryDevices.Add(device);
				}
			}

			if (!isTemporary)
			{
				Save();
			}

			OnDevicesChanged();
			return deviceVm;
		}

		/// <summary>
		/// Removes the devices from this computer: from the list, from devices.xml and, with their
		/// files, from the local data. Nothing is removed on the server.
		/// </summary>
		public void RemoveDevicesLocally(params Device[] devices)
		{
			var removed = new List<Device>();
			lock (syncRoot)
			{
				foreach (var device in devices.Where(d => d != null))
				{
					var deviceVm = Vm.AllDevices.FirstOrDefault(d => d.Device == device);
					if (deviceVm == null)
					{
						continue;
					}

					Vm.AllDevices.Remove(deviceVm);
					temporaryDevices.Remove(device);
					removed.Add(device);
				}

				foreach (var device in devices.Where(d => d?.Id != null))
				{
					pendingRecords.Remove(device.Id);
				}
			}

			if (removed.Count == 0)
			{
				Save();
				return;
			}

			foreach (var device in removed)
			{
				var collection = device.Collection;
				if (collection != null)
				{
					moManager.Data.Remove(moManager.Data.GetFiles(collection).ToList(), true);
					moManager.Data.Remove(collection, true);
				}
			}

			Save();
			OnDevicesChanged();
		}

		/// <summary>
		/// Writes the devices that are not temporary to devices.xml.
		/// </summary>
		public void Save()
		{
			List<XmlDevice> records;
			lock (syncRoot)
			{
				records = Vm.AllDevices.Select(d => d.Device).Where(d => !temporaryDevices.Contains(d)).Select(ToXml).ToList();
				records.AddRange(pendingRecords.Values.Where(r => !records.Any(d => string.Equals(d.DeviceId, r.DeviceId, StringComparison.OrdinalIgnoreCase))));
			}

			try
			{
				XmlSerializerHelper.Serialize(LocalDevicesXmlFile, new XmlDevicesCollection { Devices = records });
			}
			catch (Exception e)
			{
				LogHelper.Error("Cannot save the devices to '" + LocalDevicesXmlFile + "'", e);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Opens the device editor for a new device of the chosen kind: removable drives and phones
		/// are picked from the found devices, plugins from the installed plugins, and a local
		/// collection gets its folders at once. Kinds without a way to reach them are ignored.
		/// </summary>
		private void OnNewDevice(NewDeviceType type)
		{
			DeviceEditorVm.States state;
			DeviceTypes deviceType;
			switch (type)
			{
				case NewDeviceType.Usb:
				case NewDeviceType.Android:
					state = DeviceEditorVm.States.RemovableDevice;
					deviceType = DeviceTypes.Usb;
					break;
				case NewDeviceType.Plugin:
					state = DeviceEditorVm.States.Plugin;
					deviceType = DeviceTypes.Plugin;
					break;
				case NewDeviceType.LocalCollection:
					state = DeviceEditorVm.States.Storage;
					deviceType = DeviceTypes.Fix;
					break;
				default:
					return;
			}

			// A local collection is named after its music folder once that is chosen; removable
			// devices and plugins get id and name in the editor.
			var id = deviceType == DeviceTypes.Fix ? GetNewDeviceId("Local") : null;
			var editor = moManager.MainVm.DeviceEditorVm;
			editor.Initialize(state);
			editor.IsNewDevice = true;
			editor.Device = new Device { Id = id, Name = id, Type = deviceType };
		}

		/// <summary>
		/// The first of "Local", "Local 2", "Local 3", ... that no device has.
		/// </summary>
		private string GetNewDeviceId(string name)
		{
			var ids = new HashSet<string>(AllDevices.Select(d => d.Id), StringComparer.OrdinalIgnoreCase);
			var id = name;
			for (int i = 2; ids.Contains(id); i++)
			{
				id = name + " " + i;
			}

			return id;
		}

		/// <summary>
		/// The device editor finished: a new device is added, loaded and scanned; the changes of a
		/// listed one are kept.
		/// </summary>
		private void OnDeviceEdited(Device device)
		{
			bool isListed;
			lock (syncRoot)
			{
				isListed = Vm.AllDevices.Any(d => d.Device == device);
			}

			if (isListed)
			{
				Save();
				OnDevicesChanged();
			}
			else
			{
				var folderName = Path.GetFileName(device.AudioBaseFolder?.FullPath?.TrimEnd('\\', '/') ?? "");
				if (device.Type == DeviceTypes.Fix && device.Name == device.Id && !string.IsNullOrEmpty(folderName))
				{
					device.Name = folderName;
				}

				AddDevice(device, false);
				moManager.LoadAndScanDevices(device);
			}
		}

		private void OnDevicesChanged()
		{
			DevicesChanged?.Invoke(this, EventArgs.Empty);
		}

		private static void BackUp(string path)
		{
			try
			{
				File.Copy(path, Path.Combine(MoSettings.Instance.AppDataFolder, "backup", $"devices_{DateTime.Now:yyyyMMdd HHmmss}.xml"), true);
			}
			catch (Exception e)
			{
				LogHelper.Error("Cannot back up '" + path + "'", e);
			}
		}

		private static List<XmlDevice> Load()
		{
			try
			{
				if (File.Exists(LocalDevicesXmlFile))
				{
					return XmlSerializerHelper.Deserialize<XmlDevicesCollection>(LocalDevicesXmlFile)?.Devices ?? new List<XmlDevice>();
				}
			}
			catch (Exception e)
			{
				LogHelper.Error("Cannot read the devices from '" + LocalDevicesXmlFile + "'", e);
			}

			return new List<XmlDevice>();
		}

		/// <summary>
		/// The PC device of a new data folder: the music folder the settings give, else the music and
		/// video folders of this machine's user, or folders in the data folder where the machine names
		/// none.
		/// </summary>
		private static Device CreatePcDevice()
		{
			var device = new Device
			{
				Id = PcDeviceId,
				Name = PcDeviceId,
				Type = DeviceTypes.Fix,
				IsEnabled = true,
				AudioBaseFolder = new RootDirectory(MoSettings.Instance.PcMusicFolder ?? GetUserFolder(Environment.SpecialFolder.MyMusic, "Music")),
				VideoBaseFolder = new RootDirectory(GetUserFolder(Environment.SpecialFolder.MyVideos, "Videos"))
			};

			LogHelper.Logger.Info($"Created the PC device with the folders '{device.AudioBaseFolder.FullPath}' and '{device.VideoBaseFolder.FullPath}'");
			return device;
		}

		private static string GetUserFolder(Environment.SpecialFolder specialFolder, string fallbackName)
		{
			string folder = null;
			try
			{
				folder = Environment.GetFolderPath(specialFolder);
			}
			catch (Exception)
			{
			}

			return string.IsNullOrEmpty(folder) ? Path.Combine(MoSettings.Instance.AppDataFolder, fallbackName) : folder;
		}

		/// <summary>
		/// Device types of the previous version are mapped to the current ones: the PC becomes a
		/// fixed device, players and phones with relative paths become USB or portable devices.
		/// </summary>
		private static DeviceTypes ToCurrentType(DeviceTypes type)
		{
			switch (type)
			{
				case DeviceTypes.PC:
					return DeviceTypes.Fix;
				case DeviceTypes.PocketPC:
				case DeviceTypes.SymbianDevice:
				case DeviceTypes.MpPlayer:
					return DeviceTypes.Usb;
				case DeviceTypes.AndroidDevice:
				case DeviceTypes.WindowsPhone:
					return DeviceTypes.Wpd;
				default:
					return type;
			}
		}

		private static Device CreateDevice(XmlDevice record)
		{
			if (string.IsNullOrEmpty(record?.DeviceId))
			{
				return null;
			}

			var device = new Device
			{
				Id = record.DeviceId,
				Name = string.IsNullOrEmpty(record.DeviceName) ? record.DeviceId : record.DeviceName,
				Type = ToCurrentType(record.Type),
				IsEnabled = record.IsEnabled,
				IsVisible = record.IsVisible,
				MbsId = record.MbsId,
				MusicSimpleRuleName = record.MusicSimpleRuleName,
				MoviesSimpleRuleName = record.MoviesSimpleRuleName,
				HasSimpleCfgAudio = record.HasSimpleCfgAudio,
				HasSimpleCfgVideo = record.HasSimpleCfgVideo,
				ReapplyRulesWhenTagsChanged = record.ReapplyRulesWhenTagsChanged,
				ReapplyRulesWhenFilesChanged = record.ReapplyRulesWhenFilesChanged,
				IsExpert = record.IsExpert,
				ExtraSettings = record.ExtraSettings
			};

			if (!string.IsNullOrEmpty(record.MusicBaseFolder))
			{
				device.AudioBaseFolder = new RootDirectory(record.MusicBaseFolder);
			}

			if (!string.IsNullOrEmpty(record.MoviesBaseFolder))
			{
				device.VideoBaseFolder = new RootDirectory(record.MoviesBaseFolder);
			}

			foreach (var rule in record.AdvancedRules.Where(r => r != null))
			{
				device.OutputFolders[rule.MediaType] = new Device.OutputFolder { Path = rule.Path, RuleName = rule.Rule };
			}

			foreach (var folder in record.OtherInputFolders.Where(f => !string.IsNullOrEmpty(f?.Path)))
			{
				device.OtherInputFolders.Add(new RootDirectory(folder.Path, folder.Type));
			}

			return device;
		}

		private static XmlDevice ToXml(Device device)
		{
			return new XmlDevice
			{
				DeviceId = device.Id,
				DeviceName = device.Name,
				Type = device.Type,
				IsEnabled = device.IsEnabled,
				IsVisible = device.IsVisible,
				MbsId = device.MbsId,
				MusicBaseFolder = device.AudioBaseFolder?.FullPath,
				MoviesBaseFolder = device.VideoBaseFolder?.FullPath,
				MusicSimpleRuleName = device.MusicSimpleRuleName,
				MoviesSimpleRuleName = device.MoviesSimpleRuleName,
				HasSimpleCfgAudio = device.HasSimpleCfgAudio,
				HasSimpleCfgVideo = device.HasSimpleCfgVideo,
				ReapplyRulesWhenTagsChanged = device.ReapplyRulesWhenTagsChanged,
				ReapplyRulesWhenFilesChanged = device.ReapplyRulesWhenFilesChanged,
				IsExpert = device.IsExpert,
				ExtraSettings = device.ExtraSettings,
				AdvancedRules = device.OutputFolders.Select(p => new XmlAdvancedRule { MediaType = p.Key, Path = p.Value?.Path, Rule = p.Value?.RuleName }).ToList(),
				OtherInputFolders = device.OtherInputFolders.Select(f => new XmlInputFolder { Path = f.FullPath, Type = f.Type }).ToList()
			};
		}

		#endregion
	}
}
