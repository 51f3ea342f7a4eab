/*
 * Drives a multi-step wizard for adding or editing a storage device: the user picks a removable
 * drive or a plugin, may log in to an account, and then sets the audio and video base folders and
 * save rules. CurrentState selects the step, and each change through its setter pushes the
 * previous step onto StateHisory so BackCommand can return to it. OkCommand runs OnOk, which fills
 * Device for the current step and chooses the next one, while IsValid gates OK separately for each
 * step. Each time Device is set, ReloadDevice rebuilds the two MediaSaveRulesVM instances, and
 * each of those checks its base folder in the background and caches the result.
 */
using AudialsComponents;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Reorganize;
using MediaManager.Utils;
using MediaManager.ViewModel;
using BelsaTra.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace MediaManager.DeviceConfig
{
	public class DeviceEditorVm : BindableObject
	{
		#region Classes, Enums

		/// <summary>
		/// Per-media-kind view of a Device's save rules: IsAudio selects whether the audio or the
		/// video fields of the shared Device are read and written.
		/// </summary>
		public class MediaSaveRulesVM : BindableObject
		{
			readonly Device device;
			int errorCount;
			/// <summary>
			/// Cached background existence check for BaseFolder; while it is non-null
			/// StartCheckingBaseFolder does not start a new one.
			/// </summary>
			Task<bool> checkingBaseFolderTask;
			CancellationTokenSource cancellationTokenSource;

			public MediaSaveRulesVM(Device device, bool isAudio)
			{
				this.device = device;
				IsAudio = isAudio;
				// The first filter reads as !freeware || (allowed && not Lyrics), so every output
				// folder is kept outside freeware mode, and only allowed types other than Lyrics
				// are kept inside it.
				FoldersView = new ListCollectionView(device.OutputFolders
					.Where(p => !AudialsInfo.Instance.IsAudialsFreeware || p.Key.IsAllowedInAudialsFreeware() && p.Key != MediaTypes.Lyrics)
					.Where(p => isAudio && p.Key.IsAudio() || !isAudio && p.Key.IsVideo())
					.OrderBy(p => p.Key)
					.Select(p => new OutputFolderVM(p.Key, p.Value))
					.ToList());
				// Groups the folder list into music and non-music sections by
				// OutputFolderVM.IsMusic.
				FoldersView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(OutputFolderVM.IsMusic)));
				StartCheckingBaseFolder();
			}

			#region Properties and commands
			public Device Device => device;

			public int ErrorCount
			{
				get => errorCount;
				set => SetAndNotify(ref errorCount, value, nameof(ErrorCount));
			}

			public bool IsLoaded { get; set; }

			public bool IsAudio { get; }

			public bool IsSimple
			{
				get => IsAudio ? device.HasSimpleCfgAudio : device.HasSimpleCfgVideo;
				set
				{
					// Writes are ignored while IsLoaded is false, so the Device flag only changes
					// after an outside caller sets IsLoaded.
					if (!IsLoaded) return;
					if (IsAudio)
						device.HasSimpleCfgAudio = value;
					else
						device.HasSimpleCfgVideo = value;
				}
			}

			public string SimpleRule
			{
				get => IsAudio ? device.MusicSimpleRuleName : device.MoviesSimpleRuleName;
				set
				{
					if (IsAudio)
						device.MusicSimpleRuleName = value;
					else
						device.MoviesSimpleRuleName = value;
				}
			}

			public bool ReapplyRulesWhenTagsChanged
			{
				get => device.ReapplyRulesWhenTagsChanged;
				set => device.ReapplyRulesWhenTagsChanged = value;
			}

			public bool ReapplyRulesWhenFilesChanged
			{
				get => device.ReapplyRulesWhenFilesChanged;
				set => device.ReapplyRulesWhenFilesChanged = value;
			}

			public CollectionView FoldersView { get; }

			public string BaseFolder
			{
				get => (IsAudio ? device.AudioBaseFolder : device.VideoBaseFolder)?.FullPath;
				set
				{
					// Assigning the current path is a no-op, so no recheck is started and no
					// notification is raised.
					if (BaseFolder == value) return;

					if (IsAudio)
					{
						// A missing RootDirectory is created on first assignment; an existing one
						// keeps its identity and only has its path changed.
						if (device.AudioBaseFolder == null)
							device.AudioBaseFolder = new RootDirectory(value);
						else
							device.AudioBaseFolder.FullPath = value;
					}
					else
					{
						if (device.VideoBaseFolder == null)
							device.VideoBaseFolder = new RootDirectory(value);
						else
							device.VideoBaseFolder.FullPath = value;
					}
					// Clearing the cached task is required, otherwise StartCheckingBaseFolder
					// would return early and keep the result for the old path.
					checkingBaseFolderTask = null;
					StartCheckingBaseFolder();
					Notify(nameof(BaseFolder));
				}
			}

			#endregion Properties and commands

			// check base folder in the background and cache the result
			public async Task<bool> BaseFolderExistsAsync()
			{
				// Reuses the cached check when there is one; cancellation and every other failure
				// end up returning false, and only non-cancellation errors are logged.
				try
				{
					StartCheckingBaseFolder();
					return await checkingBaseFolderTask;
				}
				catch (OperationCanceledException)
				{ }
				catch (Exception e)
				{
					LogHelper.Error(nameof(DeviceEditorVm) + "." + nameof(MediaSaveRulesVM) + ".BaseFolderExists", e);
				}
				return false;
			}

			void StartCheckingBaseFolder()
			{
				// No check starts for an offline device or an empty path, and a pending or
				// finished check is kept rather than restarted.
				if (checkingBaseFolderTask != null || !device.IsOnline || string.IsNullOrEmpty(BaseFolder))
					return;

				// Cancels the token of any earlier check so that a Task.Run that has not started
				// yet for an old path does not run.
				cancellationTokenSource?.Cancel();
				cancellationTokenSource = new CancellationTokenSource();
				checkingBaseFolderTask = Task.Run(() => device.IO.GetDirectory(BaseFolder).Exists, cancellationTokenSource.Token);
			}

			public async Task<bool> TryCreateBaseFolderAsync()
			{
				// Creation is only attempted when the existence check did not report true; any
				// exception from Create is logged and turned into false.
				if (await BaseFolderExistsAsync()) return true;

				try
				{
					await Task.Run(() => device.IO.GetDirectory(BaseFolder).Create());
					return true;
				}
				catch (Exception e)
				{
					LogHelper.Error(nameof(DeviceEditorVm) + "." + nameof(MediaSaveRulesVM) + "." + nameof(TryCreateBaseFolderAsync), e);
					return false;
				}
			}
		}

		public class OutputFolderVM : BindableObject
		{
			public OutputFolderVM(MediaTypes mediaType, Device.OutputFolder folder)
			{
				MediaType = mediaType;
				Folder = folder;
			}

			public bool IsMusic => MediaType.IsMusic();

			public MediaTypes MediaType { get; }

			public Device.OutputFolder Folder { get; }

			/// <summary>
			/// Public entry point to the base NotifyAll so that outside code can refresh every
			/// binding of one folder row.
			/// </summary>
			public new void NotifyAll()
			{
				base.NotifyAll();
			}
		}

		public class AddEditItem
		{
			public AddEditItem()
			{
			}
		}

		public class LoginVm : BindableObject
		{
			public string Username { get; set; }
			public SecureString Password { get; set; }
			string error;
			public string Error
			{
				get => error;
				private set => SetAndNotify(ref error, value, nameof(Error));
			}
			public States NextState { get; set; }

			/// <summary>
			/// Valid only with a non-empty user name and a non-empty password.
			/// </summary>
			public bool IsValid => !string.IsNullOrEmpty(Username) && Password != null && Password.Length > 0;

			public void Reset()
			{
				Username = null;
				Password = null;
				Error = null;
				NextState = States.None;
			}

			public async Task<bool> ValidateCredentialsAsync(IMoPluginManaged moPlugin)
			{
				if (moPlugin == null)
				{
					Error = GUIUtils.GetStringResource("PluginAccountConfig_LoginFailed_MissingPlugin");
					return false;
				}

				// Maps the plugin's check result to a localized error; Error stays null only on
				// Success, and the return value is derived from that.
				switch (await moPlugin.CheckCredentialsAsync(Username, SecureStringToString(Password)))
				{
					case PluginCheckResults.Success: Error = null; break;
					case PluginCheckResults.AccountExpired: Error = GUIUtils.GetStringResource("PluginAccountConfig_LoginFailed_AccountExpired"); break;
					case PluginCheckResults.WebDavInvalidServer: Error = GUIUtils.GetStringResource("PluginAccountConfig_LoginFailed_WebDAV_InvalidServer"); break;
					default: Error = GUIUtils.GetStringResource("PluginAccountConfig_LoginFailed_General"); break;
				}

				return Error == null;
			}

			/// <summary>
			/// Copies the secure string into an unmanaged Unicode buffer and reads it back as a
			/// managed string; the finally block zeroes and frees the buffer whatever happens. Null
			/// or empty input gives "".
			/// </summary>
			static string SecureStringToString(SecureString value)
			{
				if (value == null || value.Length == 0) return "";

				var valuePtr = IntPtr.Zero;
				try
				{
					valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
					return Marshal.PtrToStringUni(valuePtr);
				}
				finally
				{
					Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
				}
			}

			public ICommand ShowDetailsConfigDlgCommand { get; } = new RelayCommand<IMoPluginManaged>(p =>
			{
				if (p != null)
					p.OpenCustomConfigDialog();
			});
		}

		public enum States
		{
			None = 0,
			RemovableDevice = 1,
			Plugin = 2,
			Storage = 3,
			Account = 4
		}

		#endregion Classes, Enums

		States currentState;
		Device device;
		bool isNewDevice;
		bool isBusy;
		RemovabeDeviceInfo selectedRemovableDevice;
		IMoPluginManaged selectedPlugin;

		/// <summary>
		/// Stack of previously visited steps: the CurrentState setter pushes onto it and OnBack
		/// pops from it.
		/// </summary>
		public ObservableCollection<States> StateHisory { get; } = new ObservableCollection<States>();

		/// <summary>
		/// Static, so the rule list is shared by every DeviceEditorVm instance.
		/// </summary>
		public static ObservableList<object> Rules { get; } = new ObservableList<object>();
		public RangeObservableCollection<RootDirectory> MediaFolders { get; } = new RangeObservableCollection<RootDirectory>();
		/// <summary>
		/// Shows only removable devices that are not offline, sorted by CompareDefaultFirst keyed
		/// on DriveLetter.
		/// </summary>
		public CollectionView UsbDevicesView { get; } = new ListCollectionView(UsbMediaDetector.Instance.AllRemovableDevices)
		{
			Filter = o => !(o as RemovabeDeviceInfo).IsOffline,
			CustomSort = Comparer<RemovabeDeviceInfo>.Create((x, y) => x.CompareDefaultFirst(y, d => d.DriveLetter))
		};
		public ObservableList<IMoPluginManaged> AllPlugins { get; } = new ObservableList<IMoPluginManaged>();
		public LoginVm Login { get; } = new LoginVm();

		public ICommand RefreshUsbDevicesCommand { get; } = new RelayCommand(() => UsbMediaDetector.Instance.Refresh());

		public DeviceEditorVm()
		{
			RemoveMediaFoldersCommand = new RelayCommand<IEnumerable>(OnRemoveMediaFolders, CanRemoveMediaFolders);
			OkCommand = new RelayCommand(OnOk, () => IsValid);
			BackCommand = new RelayCommand(OnBack, () => StateHisory.Count > 0);
			ExpertCommand = new RelayCommand(OnExpert, () => CurrentState == States.Storage);

			// A UsbMediaDetector message re-applies the filter and sort of the USB device list.
			Messenger.Default.Register<UsbMediaDetector>(this, _ => UsbDevicesView.Refresh());
			Messenger.Default.Register<DeviceVm>(this, DeviceVm.DeviceEnabledToken, _ => NotifyAll()); // device enabled/disabled by the user
		}

		#region Properties and commands
		public States CurrentState
		{
			get => currentState;
			set
			{
				if (currentState == value) return;

				// None is never pushed, so the first real step does not add a blank entry to the
				// history.
				if (currentState != States.None) StateHisory.Add(currentState);

				currentState = value;
				Notify(nameof(CurrentState));
			}
		}

		public Device Device
		{
			get => device;
			set
			{
				if (SetAndNotify(ref device, value, nameof(Device)))
					ReloadDevice();
			}
		}

		public MediaSaveRulesVM AudioRules { get; private set; }
		public MediaSaveRulesVM VideoRules { get; private set; }

		/// <summary>
		/// Only FTP, USB and SD card devices allow their name to be edited; a null device gives
		/// false.
		/// </summary>
		public bool CanEditName => device?.Type is DeviceTypes.Ftp or DeviceTypes.Usb or DeviceTypes.SDCard;

		public bool IsNewDevice
		{
			get => isNewDevice;
			set => SetAndNotify(ref isNewDevice, value, nameof(IsNewDevice));
		}

		public bool IsBusy
		{
			get => isBusy;
			// Busy state also re-raises IsValid, because IsValid returns false while busy.
			set => SetAndNotify(ref isBusy, value, nameof(IsBusy), nameof(IsValid));
		}

		public RemovabeDeviceInfo SelectedRemovableDevice
		{
			get => selectedRemovableDevice;
			set => SetAndNotify(ref selectedRemovableDevice, value, nameof(SelectedRemovableDevice), nameof(IsValid));
		}

		public IMoPluginManaged SelectedPlugin
		{
			get => selectedPlugin;
			set
			{
				if (SetAndNotify(ref selectedPlugin, value, nameof(SelectedPlugin)))
				{
					// Only during the Plugin step does choosing a plugin rename the device,
					// falling back to a localized placeholder when the selection is cleared.
					if (device != null && currentState == States.Plugin)
					{
						device.Name = value?.PluginName ?? GUIUtils.GetStringResource("StorageConfig_Cloud_NoCloudSelected_Title");
						Notify(nameof(Device));
						Notify(nameof(IsValid));
					}
				}
			}
		}

		public ICommand RemoveMediaFoldersCommand { get; }

		public bool IsValid
		{
			get
			{
				if (IsBusy) return false;

				switch (currentState)
				{
					// A removable device is acceptable only when it is known and not already
					// configured; null gives false.
					case States.RemovableDevice: return SelectedRemovableDevice?.IsConfigured == false;
					// A plugin is rejected when any existing device already has the plugin's name,
					// which stops the same plugin from being added twice.
					case States.Plugin: return SelectedPlugin != null && !MoManager.Instance.MainVm.DeviceConfigVm.AllDevices.Any(d => d.Name == SelectedPlugin.PluginName);
					// Storage needs an online device, both base folders set, and no rule errors in
					// either the audio or the video rules.
					case States.Storage: return Device?.IsOnline == true && !string.IsNullOrEmpty(AudioRules.BaseFolder) && !string.IsNullOrEmpty(VideoRules.BaseFolder) && AudioRules.ErrorCount == 0 && VideoRules.ErrorCount == 0;
					case States.Account: return Login.IsValid;
				}

				return false;
			}
		}

		public ICommand OkCommand { get; }

		public ICommand BackCommand { get; }

		public ICommand ExpertCommand { get; }

		#endregion Properties and commands

		/// <summary>
		/// Advances the wizard one step from the current state; each case decides whether to fill
		/// Device and which state comes next, and NotifyAll refreshes every binding at the end.
		/// </summary>
		async void OnOk()
		{
			var sp = SelectedPlugin;
			string pluginName = sp?.PluginName;
			switch (currentState)
			{
				case States.RemovableDevice:
					var selDev = SelectedRemovableDevice;
					// Only a new device takes its identity from the selection; an existing device
					// keeps its id and name and just moves on to Storage.
					if (isNewDevice && selDev?.ModelName != null)
					{
						device.Id = selDev.DeviceId;
						device.Name = selDev.ModelName;
						device.Type = selDev.Type == RemovableDeviceTypes.Usb ? DeviceTypes.Usb : DeviceTypes.Wpd;
						device.Reset();
					}
					CurrentState = States.Storage;
					ReloadDevice();
					break;

				case States.Plugin:
					if (isNewDevice && sp != null)
					{
						if (!sp.HasLogin)
						{
							// A plugin without login that returns no root directory shows an error
							// dialog and stays on the Plugin step; local plugins get a separate
							// explanation text.
							if (sp.GetRootDirectory() == null)
							{
								var options = TaskDialogOptions.Default;
								options.MainIcon = TaskDialogIcon.Error;
								if (sp.IsLocal)
								{
									options.MainInstruction = string.Format(GUIUtils.GetStringResource("StorageConfig_Cloud_ConnectionError_StringFormat"), pluginName);
									options.Content = string.Format(GUIUtils.GetStringResource("StorageConfig_Cloud_ConnectionErrorLocalFolders_StringFormat"), pluginName);
								}
								else
								{
									options.Content = string.Format(GUIUtils.GetStringResource("StorageConfig_Cloud_ConnectionError_StringFormat"), pluginName);
								}
								TaskDialog.Show(options);
							}
							else if (pluginName != null)
							{
								device.Id = pluginName;
								device.Name = pluginName;
								device.Reset();
								CurrentState = States.Storage;
							}
						}
						else if (!sp.HasLoginDialog)
						{
							// Plugins that have a login but no login dialog skip the Account page
							// and validate straight away with the current Login values.
							goto case States.Account;
						}
						else
						{
							CurrentState = States.Account;
						}
					}
					break;

				case States.Account:
					IsBusy = true;
					if (await Login.ValidateCredentialsAsync(sp))
					{
						if (isNewDevice)
						{
							// The id joins user name and plugin name, e.g. "user" and "Drive" give
							// "user@Drive"; with no user name "@Drive" is trimmed to "Drive".
							device.Id = (Login.Username + "@" + pluginName).TrimStart('@');
							device.Name = pluginName;
							device.ExtraSettings = sp.ExtraSettings;
							device.Reset();
						}

						// NextState is set by outside code; while it is None after Reset, the
						// setter stores None and pushes Account onto the history.
						CurrentState = Login.NextState;
					}
					IsBusy = false;
					break;

				case States.Storage:
					IsBusy = true;
					// Folder checks and creation run on a worker thread; only when both folders
					// exist or were created does the wizard move to None.
					if (await Task.Run(TryCreateBaseFolders))
						CurrentState = States.None;
					IsBusy = false;
					break;
			}

			NotifyAll();
		}

		async Task<bool> TryCreateBaseFolders()
		{
			// if both exist, we're done
			bool ok = await AudioRules.BaseFolderExistsAsync();
			if (ok) ok = await VideoRules.BaseFolderExistsAsync();
			if (ok) return true;

			// if any does not exist, ask to create it
			var options = new TaskDialogOptions
			{
				MainInstruction = GUIUtils.GetStringResource("DeviceConfig_NewFolder_CreateTitle"),
				Content = GUIUtils.GetStringResource("DeviceConfig_NewFolder_CreateContent"),
				MainIcon = TaskDialogIcon.ShieldBlueBar,
				CommonButtons = TaskDialogCommonButtons.YesNo
			};
			// Any answer other than Yes cancels, and OnOk then stays on the Storage step.
			if (TaskDialog.Show(options).Result != TaskDialogSimpleResult.Yes) return false;

			// first try to create both folders
			ok = await AudioRules.TryCreateBaseFolderAsync();
			if (ok) ok = await VideoRules.TryCreateBaseFolderAsync();
			if (ok) return true;

			// if failed, show error
			TaskDialog.ShowMessage(GUIUtils.GetStringResource("DeviceConfig_NewFolder_CreateError"));
			return false;
		}

		/// <summary>
		/// Sets the field directly instead of using the CurrentState setter, so going back does not
		/// push the step being left onto the history again.
		/// </summary>
		void OnBack()
		{
			if (StateHisory.Count == 0) return;
			var state = StateHisory.Last();
			StateHisory.RemoveAt(StateHisory.Count - 1);
			this.currentState = state;
			Notify(nameof(CurrentState));
		}

		void OnExpert()
		{
			// Toggles expert mode and re-notifies Device so that bindings on its nested properties
			// refresh.
			Device.IsExpert = !Device.IsExpert;
			Notify(nameof(Device));
		}

		bool CanRemoveMediaFolders(IEnumerable items) => items.OfType<RootDirectory>().Any();
		void OnRemoveMediaFolders(IEnumerable items) => RemoveMediaFolders(items.OfType<RootDirectory>());

		/// <summary>
		/// Device.OtherInputFolders and MediaFolders are updated together so the displayed list
		/// matches the device.
		/// </summary>
		public void AddMediaFolder(RootDirectory rootDirectory)
		{
			device.OtherInputFolders.Add(rootDirectory);
			MediaFolders.Add(rootDirectory);
		}

		void RemoveMediaFolders(IEnumerable<RootDirectory> directories)
		{
			directories.ForEach(d => device.OtherInputFolders.Remove(d));
			MediaFolders.RemoveRange(directories);
		}

		/// <summary>
		/// Fills Rules at once and rebuilds them each time the collection's Rules property changes.
		/// </summary>
		public void SetRules(RuleCollection rules)
		{
			OnRulesChanged(rules);
			rules.IfPropertyChanged(() => OnRulesChanged(rules), nameof(RuleCollection.Rules));
		}

		void OnRulesChanged(IEnumerable<Rule> rules)
		{
			// Hidden rules are left out and an AddEditItem is always appended last; e.g. three
			// rules with one hidden give two rules plus the add item.
			var ruleItems = rules.Where(r => !r.IsHidden).OfType<object>().ToList();
			ruleItems.Add(new AddEditItem());
			Rules.SetAll(ruleItems);
		}

		/// <summary>
		/// Assigns the field rather than the property so that the starting step is not pushed onto
		/// the history; setting Device to null first clears the rule view models.
		/// </summary>
		public void Initialize(States initialState)
		{
			Device = null;
			currentState = initialState;
			SelectedPlugin = null;
			Login.Reset();
			StateHisory.Clear();
			NotifyAll();
		}

		/// <summary>
		/// Rebuilds all per-device view models; each new MediaSaveRulesVM starts its own background
		/// folder check.
		/// </summary>
		void ReloadDevice()
		{
			if (device != null)
			{
				MediaFolders.SetAll(device.OtherInputFolders);

				AudioRules = new MediaSaveRulesVM(device, true);
				VideoRules = new MediaSaveRulesVM(device, false);
				// For an existing plugin device, the login name and plugin are restored from its
				// IO; the SelectedPlugin setter renames the device only in the Plugin state.
				if (!isNewDevice && device.IO is PhysicalPluginDeviceIO pio)
				{
					Login.Username = pio.Username;
					SelectedPlugin = pio.MoPlugin;
				}

				// Changes to a rules object's error count or base folder re-raise IsValid, because
				// the Storage step's validity depends on both.
				AudioRules.IfPropertyChanged(NotifyIsValid, nameof(MediaSaveRulesVM.ErrorCount), nameof(MediaSaveRulesVM.BaseFolder));
				VideoRules.IfPropertyChanged(NotifyIsValid, nameof(MediaSaveRulesVM.ErrorCount), nameof(MediaSaveRulesVM.BaseFolder));
			}
			else
			{
				MediaFolders.SetAll(new List<RootDirectory>());
				AudioRules = null;
				VideoRules = null;
			}

			NotifyAll();
		}

		public void NotifyIsValid()
		{
			Notify(nameof(IsValid));
		}
	}
}
