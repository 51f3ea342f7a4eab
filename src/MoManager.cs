/*
 * MoManager is the single app-wide object that builds and connects the media manager's data store,
 * view models, device handling, scanning, sync and tab logic, and exposes them through
 * IMediaManager. The private constructor sets static providers and listeners, initializes EF,
 * creates MainVm first, and then creates the business-logic objects, most of which receive this
 * instance or a tab view model. Initialize then starts device setup, subscribes to account and
 * session events, and begins loading and scanning. Load and scan runs are chained through
 * loadingAndScanningDevicesTask so that each run waits for the previous one. On the first load,
 * data from the previous version is imported into the database before scanning.
 */
using TormeraComponents;
using TormeraComponents.TormeraAccess;
using TormeraComponents.TormeraEvents;
using TormeraComponents.TormeraServerAPI;
using TormeraComponents.TormeraSessions;
using TormeraComponents.MM;
using GalaSoft.MvvmLight.Messaging;
using jData.events;
using ManagedConfig;
using ManagedIO;
using ManagedInterfaces;
using MediaDevices;
using MediaManager;
using MediaManager.API;
using MediaManager.BackgroundJobs;
using MediaManager.Config;
using MediaManager.DeviceConfig;
using MediaManager.EF;
using MediaManager.IO;
using MediaManager.Mbs;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Progress.Statistics;
using MediaManager.Reorganize;
using MediaManager.Scanning;
using MediaManager.SpecializedCollections;
using MediaManager.Tagging;
using MediaManager.TabFileBrowser;
using MediaManager.TabMae;
using MediaManager.TabMusic;
using MediaManager.TabPlaylists;
using MediaManager.Utils;
using MediaManager.ViewModel;
using BelsaTra.Utils;
using BelsaTra.WPF.Utils;
using SearchMusic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MediaManager
{
	/// <summary>
	/// The explicit IMediaManager members further down return the same objects as the typed
	/// properties, so callers get the same instances through the interface and through the class.
	/// </summary>
	public class MoManager : IMediaManager
	{
		/// <summary>
		/// The constructor is private, so this eagerly created instance is the only one;
		/// auto-property initializers such as Data and BackgroundJobs run before the constructor
		/// body, so they already exist when it uses them.
		/// </summary>
		public static MoManager Instance { get; } = new MoManager();

		internal MediaManager.Data.MoData Data { get; } = new MediaManager.Data.MoData();
		public CommandsCenterBase Commands { get; } = new CommandsCenterBase();
		public ITagsAnalyzer TagsAnalyzer { get; } = new TaglibAnalyzer();
		public MediaManager.Reorganize.ReorganizeManager ReorganizeManager { get; } = new MediaManager.Reorganize.ReorganizeManager();
		internal MediaManager.Jobs.JobsQueue JobsQueue { get; } = new MediaManager.Jobs.JobsQueue();
		public BackgroundJobsManager BackgroundJobs { get; } = new BackgroundJobsManager();
		public DragDropManager DragDropManager { get; } = new DragDropManager();

		/// <summary>
		/// Set once in the constructor; MainVm, DataVm and the tab view model properties all read
		/// through this field.
		/// </summary>
		private MediaManager.ViewModel.MainVm mainVm;
		private readonly DeviceManager deviceManager;
		/// <summary>
		/// Starts as a completed task, so the first load run does not wait; every later run awaits
		/// the task stored by the run before it.
		/// </summary>
		private Task loadingAndScanningDevicesTask = Task.FromResult(0);
		/// <summary>
		/// The last session ID that was acted on, so repeated notifications for the same session
		/// are ignored.
		/// </summary>
		private string lastSessionId;

		#region Constructor

		private MoManager()
		{
			// The covers folder starts at the configured one; StartImportingCoversIfNeeded may
			// point it at the old folder while copying and then set it back.
			MediaFile.CoversFolder = MoSettings.Instance.CoversFolder;
			MediaManager.ViewModel.ArtistVm.ArtistDataProvider = new ArtistDataProvider();
			MediaManager.ViewModel.MediaFileVm.ImageCacheProvider = new ImageCacheProvider();
			MediaManager.IO.DeviceIO.Factory = new MediaManager.IO.DeviceIOFactory();
			BackgroundJobsHolder.BackgroundJobs = BackgroundJobs;

			TormeraEventsFacade.Instance.setGetLocalTracksEventsListener(new LocalTracksEventListener().GetLocalTracksEvents);
			CurrentWishlistChangesNotifier.Instance.addWishlistChangesListener(new WishlistChangedListener());
			// EF is initialized before any view model or business-logic object below is created.
			MoDb.InitializeEF();

			//create view models
			var mainVm = this.mainVm = new ViewModel.MainVm(Data);
			// The device editor receives the reorganize rules, which is why ReorganizeManager must
			// already exist from its property initializer.
			mainVm.DeviceEditorVm.SetRules(ReorganizeManager.Rules);
			DataProvider = new DataProvider(this);

			//create business logic
			MbsOperations = new MediaManager.Mbs.MbsOperations(this);
			deviceManager = new MediaManager.DeviceConfig.DeviceManager(this);
			AnywhereBusinessLogic = new MediaManager.Anywhere.AnywhereBusinessLogic(this);
			ScanningManager = new MediaManager.Scanning.ScanningManager(this);
			// Both scan commands call the same ScanDevices method; the second argument is false
			// for a fast scan and true for a full scan.
			mainVm.ScanDeviceCommand = new RelayArrayCommand<Device>((devices) => ScanningManager.ScanDevices(devices, false));
			mainVm.FullScanDeviceCommand = new RelayArrayCommand<Device>((devices) => ScanningManager.ScanDevices(devices, true));
			// Each tab's business logic gets its view model from mainVm, so these objects can only
			// be built after the view model above.
			MusicTabBusinessLogic = new MediaManager.TabMusic.MusicTabBusinessLogic(mainVm.MusicTabVm);
			MaeTabBusinessLogic = new MediaManager.TabMae.MaeTabBusinessLogic(mainVm.MaeTabVm);
			FileBrowserTabBusinessLogic = new MediaManager.TabFileBrowser.FileBrowserTabBusinessLogic(mainVm.FileBrowserTabVm);
			PlaylistsTabBusinessLogic = new MediaManager.TabPlaylists.PlaylistsTabBusinessLogic(mainVm.PlaylistsTabVm, mainVm.MiniPlayerVm);
			MusicOrganizer = new MusicOrganizer(this);

			// Registered with this singleton as the recipient; every IgnorePathMessage is passed
			// on to DeviceWatcher.IgnorePath with its path, file-name flag and seconds.
			Messenger.Default.Register<IgnorePathMessage>(this, (m) =>
			{
				DeviceWatcher.IgnorePath(m.Path, m.IsFileName, m.SecondsToIgnore);
			});
		}

		#endregion

		#region Properties

		public static log4net.ILog Logger
		{
			get { return LogHelper.Logger; }
		}

		public ViewModel.MainVm MainVm
		{
			get { return mainVm; }
		}
		internal ViewModel.DataVm DataVm
		{
			get { return mainVm.DataVm; }
		}

		public MediaManager.TabMusic.MusicTabVm MusicTabVm
		{
			get { return mainVm.MusicTabVm; }
		}

		public MediaManager.TabMae.MaeTabVm MaeTabVm
		{
			get { return mainVm.MaeTabVm; }
		}

		public MediaManager.TabFileBrowser.FileBrowserTabVm FileBrowserTabVm
		{
			get { return mainVm.FileBrowserTabVm; }
		}

		public MediaManager.TabPlaylists.PlaylistsTabVm PlaylistsTabVm
		{
			get { return mainVm.PlaylistsTabVm; }
		}

		public MiniPlayerVm MiniPlayerVm
		{
			get { return mainVm.MiniPlayerVm; }
		}

		public IDataProvider DataProvider
		{
			get;
		}

		public MediaManager.DeviceConfig.DeviceManager DeviceManager
		{
			get { return deviceManager; }
		}

		/// <summary>
		/// Explicit implementation for callers that use the interface; it returns the same
		/// deviceManager field.
		/// </summary>
		IDeviceManager IMediaManager.DeviceManager
		{
			get { return deviceManager; }
		}

		internal MediaManager.Scanning.ScanningManager ScanningManager
		{
			get;
		}

		internal MediaManager.Mbs.MbsOperations MbsOperations
		{
			get;
		}

		public MediaManager.Anywhere.AnywhereBusinessLogic AnywhereBusinessLogic
		{
			get;
		}

		internal MediaManager.TabMusic.MusicTabBusinessLogic MusicTabBusinessLogic
		{
			get;
		}

		internal MediaManager.TabMae.MaeTabBusinessLogic MaeTabBusinessLogic
		{
			get;
		}

		internal MediaManager.TabFileBrowser.FileBrowserTabBusinessLogic FileBrowserTabBusinessLogic
		{
			get;
		}

		public MediaManager.TabPlaylists.PlaylistsTabBusinessLogic PlaylistsTabBusinessLogic
		{
			get;
		}

		public IMusicOrganizer MusicOrganizer
		{
			get;
		}

		/// <summary>
		/// Not owned by this class; it returns the process-wide UsbMediaDetector instance, and
		/// MultiSelectionManager below works the same way.
		/// </summary>
		internal UsbMediaDetector UsbMediaDetector
		{
			get { return MediaManager.UsbMediaDetector.Instance; }
		}

		public MultiSelectionManager MultiSelectionManager
		{
			get { return MediaManager.MultiSelectionManager.Instance; }
		}

		IMusicTabBusinessLogic IMediaManager.MusicTabBusinessLogic
		{
			get { return MusicTabBusinessLogic; }
		}
		IMaeTabBusinessLogic IMediaManager.MaeTabBusinessLogic
		{
			get { return MaeTabBusinessLogic; }
		}
		IFileBrowserTabBusinessLogic IMediaManager.FileBrowserTabBusinessLogic
		{
			get { return FileBrowserTabBusinessLogic; }
		}
		IPlaylistsTabBusinessLogic IMediaManager.PlaylistsTabBusinessLogic
		{
			get { return PlaylistsTabBusinessLogic; }
		}
		IMusicOrganizer IMediaManager.MusicOrganizer
		{
			get { return MusicOrganizer; }
		}
		IMediaDetector IMediaManager.UsbMediaDetector
		{
			get { return UsbMediaDetector; }
		}

		#endregion

		#region Public members

		/// <summary>
		/// Returns early once mainVm.IsInitialized is true; that flag is only set when the load of
		/// all devices begins, after the USB detector has finished initializing.
		/// </summary>
		public void Initialize()
		{
			if (mainVm.IsInitialized)
			{
				return;
			}

			//initialize businesslogic
			UsbMediaDetector.Refresh();
			deviceManager.Initialize();
			// The old-data import step runs before LoadAndScanAllDevices, which uses
			// OldDataImporter.HasData to choose between all devices and only the enabled online
			// ones.
			OldDataImporter.ImportOldDataFromPreviousVersion();
			MbsOperations.Initialize();
			AnywhereBusinessLogic.Initialize();
			TormeraLoginManager.Instance.TormeraAccountChanged += TormeraLoginManager_TormeraAccountChanged;
			TormeraSession.Instance.TormeraSessionChanged += TormeraSession_TormeraSessionChanged;

			// After the data loads, the session handler runs with accountChanged true; because of
			// the lastSessionId check it only acts if the current session differs from the last
			// one handled. The cast chain that follows requires the wishlist singleton to be a
			// SearchMusicBusinessLogic, otherwise an InvalidCastException is thrown.
			Data.Loaded += (s, e) =>
			{
				TormeraSession_TormeraSessionChanged(true);
				((Music.OverviewBusinessLogic)((SearchMusic.SearchMusicBusinessLogic)Wishlist.WishesAndSearchBusinessLogicBase.Instance).OverviewBusinessLogic).PopulateOverviewData();
			};

			// This is async void and returns at its first await, so playlist initialization below
			// runs before the devices are loaded.
			LoadAndScanAllDevices();
			PlaylistsTabBusinessLogic.Initialize();

			// Each update of the AllFiles collection queues a background job for new files.
			DataVm.AllFiles.Updated += (s, e) => BackgroundJobs.AddNewFiles(false);
			// Registers CanExitTormera so the kernel asks BackgroundJobs before allowing exit.
			TormeraKernelBase.addActionThatCanPreventTormeraExit(CanExitTormera);
		}

		/// <summary>
		/// Async void event handler: exceptions from ScanAsync cannot reach the caller. For a real
		/// account the search results device is rescanned if a scanner exists, and a null scanner
		/// becomes a completed task. For an anonymous account the search results are cleared unless
		/// keepSyncData is true.
		/// </summary>
		private async void TormeraLoginManager_TormeraAccountChanged(bool keepSyncData)
		{
			bool anon = TormeraSession.Instance.CurrentAccount.IsAnonymous;

			if(!anon)
			{
				await (ScanningManager.GetDeviceScanner(deviceManager.SearchResultsDevice)?.ScanAsync() ?? Task.CompletedTask);
			}

			if (anon && !keepSyncData)
			{
				ClearSearchResults();
			}
		}

		/// <summary>
		/// A null session ID, or the same ID twice, does nothing. For example, notifications for A,
		/// A, B trigger OnTormeraSessionChanged only for the first A and for B.
		/// </summary>
		private void TormeraSession_TormeraSessionChanged(bool accountChanged)
		{
			string sessionId = TormeraServerBaseAPI.GetCurrentSession()?.TormeraSessionID;

			if (sessionId != null && lastSessionId != sessionId)
			{
				lastSessionId = sessionId;
				OnTormeraSessionChanged(accountChanged);
			}
		}

		/// <summary>
		/// Notifies MBS and then Anywhere, and finally resets the tracks of every playlist so each
		/// one reloads them.
		/// </summary>
		private void OnTormeraSessionChanged(bool accountChanged)
		{
			MbsOperations.OnTormeraSessionChanged(accountChanged);
			AnywhereBusinessLogic.OnAudialsSessionChanged(accountChanged);

			//The Session ID will change after a login/logout. 
			//At this point we need to reset all base tracks of the playlists and they will refresh them on their own.
			PlaylistsTabBusinessLogic.Vm.AllPlaylists.ForEach(p => p.Tracks.ResetAndUpdate());
		}

		/// <summary>
		/// Exit is allowed only when the background jobs manager reports that exit is allowed.
		/// </summary>
		private bool CanExitTormera()
		{
			return BackgroundJobs.CanExitAudials();
		}

		/// <summary>
		/// When old data exists, every device is loaded, including disabled or offline ones, so the
		/// import covers them. The HashSet keeps the search results device from being added twice
		/// if the list already contains it.
		/// </summary>
		private async void LoadAndScanAllDevices()
		{
			await UsbMediaDetector.AwaitInitialization();

			var devices = new HashSet<Device>(OldDataImporter.HasData ? deviceManager.AllDevices : deviceManager.EnabledAndOnlineDevices);
			if(deviceManager.SearchResultsDevice != null)
			{
				devices.Add(deviceManager.SearchResultsDevice);
			}

			await LoadAndScanDevicesInternalAsync(true, devices.ToArray());
		}

		internal async void LoadAndScanDevices(params Device[] devices)
		{
			await LoadAndScanDevicesInternalAsync(false, devices);
		}

		/// <summary>
		/// Only a call with allDevices true sets IsInitialized. Until then, calls for specific
		/// devices return without doing anything, and so does a call with an empty array.
		/// </summary>
		private async Task LoadAndScanDevicesInternalAsync(bool allDevices, params Device[] devices)
		{
			if(allDevices)
			{
				mainVm.IsInitialized = true;
			}
			if (!mainVm.IsInitialized || devices.Length == 0)
			{
				return;
			}

			try
			{
				// Waits for the previous run to finish; its exceptions are discarded here because
				// that run's own caller already handled them.
				await loadingAndScanningDevicesTask;
			}
			catch(Exception)
			{
			}

			// Every run shows a new ProgressCollection, which is set back to null after the run
			// finishes or is handled.
			var progress = new ProgressCollection();
			mainVm.ProgressVm.CurrentProgress = progress;

			string operationInfo;
			if(!allDevices)
			{
				// For devices with Ids A and B this gives "Loading A, B devices".
				operationInfo = "Loading " + String.Join(", ", devices.Select(d => d.Id)) + " devices";
			}
			else
			{
				operationInfo = "Loading all devices";
			}
			
			try
			{
				Logger.Info($"'{operationInfo}' was started");
				// The core runs on the thread pool, and its task is stored before the await so
				// that the next run waits on it.
				loadingAndScanningDevicesTask = Task.Run(async () => await LoadAndScanDevicesCoreAsync(devices, progress));
				await loadingAndScanningDevicesTask;
			}
			catch (OperationCanceledException)
			{
				Logger.Info($"'{operationInfo}' was canceled by the user");
			}
			catch (Exceptions.MoNotImplementedException ex)
			{
				Logger.Error($"'{operationInfo}' has thrown a an error because something important was not implemented in the new MO", ex);
			}
			catch(DbEntityValidationException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error($"'{operationInfo}' has thrown an error", ex);
				MoDb.RecreateDataBase(true);
			}

			mainVm.ProgressVm.CurrentProgress = null;
		}

		/// <summary>
		/// Only devices with no Collection yet are loaded from the database, but all given devices
		/// are scanned. Progress is split into preload (0.02) and load-and-scan (0.98), with an
		/// import item that is filled only on the first run.
		/// </summary>
		private async Task LoadAndScanDevicesCoreAsync(Device[] devices, ProgressCollection progress)
		{
			var data = Data;
			var devicesToLoad = devices.Where(d => d.Collection == null).ToArray();

			var preloadProgress = progress.Add(new ProgressItem{MainText = "Loading database"}.AssignDynamicWeight("Preload", 0.02));
			var loadAndScan = progress.Add(new ProgressCollection().AssignDynamicWeight("LoadAndScan", 0.98));
			var importProgress = progress.Add(new ProgressCollection{MainText = "Importing old database"});

			// A null BasicInfo means nothing has been loaded yet; the old data import happens only
			// in that case.
			var firstTime = Data.BasicInfo == null;
			if(firstTime)
			{
				await ImportOldData(importProgress);
			}

			await data.LoadBasicAsync(devicesToLoad);
			preloadProgress.Finish();

			var loadProgress = loadAndScan.Add(new ProgressCollection { MainText = "Loading database" });
			var scanProgress = loadAndScan.Add(new ProgressCollection { MainText = "Processing local collections" });
			// Full mode means BasicInfo reports every device as empty. Then, or when nothing needs
			// loading, loading gets a small fixed weight of 0.01; otherwise the weights are split
			// 0.75 for load and 0.25 for scan. The same flag is passed to the scanner as the
			// full-scan argument.
			var fullMode = devices.All(d => Data.BasicInfo.IsDeviceEmpty(d));
			if (fullMode || devicesToLoad.Length == 0)
			{
				loadProgress.Weight = 0.01;
			}
			else
			{
				loadProgress.AssignDynamicWeight("Load", 0.75);
				scanProgress.AssignDynamicWeight("Scan", 0.25);
			}

			loadProgress.Start();

			// The index uploader stays disabled while the database loads, and the finally block
			// turns it back on even if LoadAsync throws.
			MbsOperations.IsIndexUploaderEnabled = false;
			try
			{
				await data.LoadAsync(devicesToLoad, loadProgress);
			}
			finally
			{
				MbsOperations.IsIndexUploaderEnabled = true;
			}

			// MBS data is loaded only when the search results device is among the given devices.
			if(devices.Any(d => d is Mbs.SearchResultsDevice))
			{
				MbsOperations.Load();
			}
			BackgroundJobs.AddFilesFromDevices(devicesToLoad);

			scanProgress.Start();
			// Scanning is skipped while data from the previous version is still due to be
			// imported.
			if(!OldDataImporter.ShouldImportDataFromPreviousVersion())
			{
				//if we import data, we don't want to waste time scanning all the devices
				await ScanningManager.ScanDevicesCoreAsync(devices, fullMode, false, scanProgress);
			}

			// Auto-save is turned on only after load and scan have completed without an exception.
			data.IsAutoSaveEnabled = true;

			if(firstTime)
			{
				// Only on the first load are all files reported through UserDataEvents.
				UserDataEvents.MoFiles(data.AllFiles);
			}
		}

		/// <summary>
		/// Copying the covers starts first; because that method is async void, the copy runs
		/// alongside the import. With no old data, the import progress gets weight 0.01 and is
		/// finished at once.
		/// </summary>
		private async Task ImportOldData(ProgressCollection progress)
		{
			StartImportingCoversIfNeeded();

			if (!OldDataImporter.HasData)
			{
				progress.Weight = 0.01;
				progress.Finish();
				return;
			}

			await MoDb.AwaitInitialization();
			string username = TormeraSession.Instance.CurrentAccount.Username;
			// If the old data has a share ID for the current username, it is copied to the config
			// and the PC device's MbsId is rebuilt from it.
			if(OldDataImporter.ShareIds.ContainsKey(username))
			{
				MediaManagerConfig.Instance.ShareId = OldDataImporter.ShareIds[username];
				deviceManager.PcDevice.MbsId = MbsIdUtils.GetMyDeviceMbsId(MediaManager.Share.TormeraShare.ShareId);
			}

			//set local variables so that we don't create more than one instance
			var oldCollections = OldDataImporter.Collections.ToList();
			var oldSessions = OldDataImporter.Sessions.ToList();
			var files = OldDataImporter.MediaFiles.ToList();
			OldDataImporter.CleanUp();

			// For files that have result XML but no plugin name, the plugin name, source name,
			// unique ID and source URL are filled in from the deserialized result.
			foreach (var file in files.Where(f => string.IsNullOrEmpty(f.MusicSearch.PluginName) && !string.IsNullOrEmpty(f.MusicSearch.ResultXml)).ToList())
			{
				var xmlSearchResult = XmlSerializerHelper.DeserializeFromText<MediaManager.Xml.XmlSearchResult>(file.MusicSearch.ResultXml, false);
				file.MusicSearch.PluginName = file.SourceName = xmlSearchResult.PluginName;
				file.MusicSearch.UniqueIdInSource = xmlSearchResult.ResolvingInformation.uniqueIdInSource;
				file.SourceUrl = xmlSearchResult.ResolvingInformation.urlOfSourcePage;
			}

			// Dependent records are collected from the files, skipping default values; they are
			// pruned later if their files get dropped.
			var autoripInfos = files.Select(f => f.Autorip).Where(i => !i.IsDefault).ToList();
			var fpCutInfos = files.Select(f => f.Autorip.FpCutInfo).Where(i => !i.IsDefault).ToList();
			var musicSearchInfos = files.Select(f => f.MusicSearch).Where(i => !i.IsDefault).ToList();
			var convertInfos = files.Select(f => f.Convert).Where(i => !i.IsDefault).ToList();
			var convertQualityInfos = files.Select(f => f.Convert.ConvertQuality).Where(i => !i.IsDefault).ToList();
			var videoInfos = files.Select(f => f.Video).Where(i => !i.IsDefault).ToList();

			// Progress weights scale with record count, so 2500 files gives a weight of 2.5.
			var mediaFilesProgress = progress.Add(new AutoIncrementProgressItem("Import media files", files.Count / 1000.0));
			var autoripProgress = progress.Add(new AutoIncrementProgressItem("Import autorip info", autoripInfos.Count / 1000.0));
			var fpCutInfoProgress = progress.Add(new AutoIncrementProgressItem("Import fp cut info", fpCutInfos.Count / 1000.0));
			var convertProgress = progress.Add(new AutoIncrementProgressItem("Import convert info", convertInfos.Count / 1000.0));
			var convertQualityProgress = progress.Add(new AutoIncrementProgressItem("Import convert quality info", convertQualityInfos.Count / 1000.0));
			var musicSearchProgress = progress.Add(new AutoIncrementProgressItem("Import music search info", musicSearchInfos.Count / 1000.0));
			var videoProgress = progress.Add(new AutoIncrementProgressItem("Import video info", videoInfos.Count / 1000.0));

			using (var moDb = new MoDb())
			{
				moDb.MediaFiles.InhibitAutoIncrement = true;
				var removedMediaFiles = new List<MediaFile>();

				//collections (no depends)
				var removedCollections = await ImportAsync(moDb.Collections, oldCollections, i => $"{i.Id}");
				if (removedCollections.Count > 0)
				{
					removedMediaFiles = files.Where(f => removedCollections.Contains(f.Collection)).ToList();
					removedMediaFiles.ForEach(f => files.Remove(f));
				}

				await ImportAsync(moDb.Sessions, oldSessions, i => i.Name ?? "");

				//files (depends on collections)
				removedMediaFiles.AddRange(await ImportAsync(moDb.MediaFiles, files, f => $"{f.Id} - {f.Path}", mediaFilesProgress));

				//other inherited tables (depend on files)
				if(removedMediaFiles.Count > 0)
				{
					autoripInfos.RemoveAll(i => removedMediaFiles.Contains(i.MediaFile));
					fpCutInfos.RemoveAll(i => removedMediaFiles.Contains(i.MediaFile));
					musicSearchInfos.RemoveAll(i => removedMediaFiles.Contains(i.MediaFile));
					convertInfos.RemoveAll(i => removedMediaFiles.Contains(i.MediaFile));
					convertQualityInfos.RemoveAll(i => removedMediaFiles.Contains(i.MediaFile));
					videoInfos.RemoveAll(i => removedMediaFiles.Contains(i.MediaFile));
				}
				await ImportAsync(moDb.AutoripInfos, autoripInfos, i => $"{i.MediaFileId}", autoripProgress);
				await ImportAsync(moDb.FpCutInfos, fpCutInfos, i => $"{i.MediaFileId}", fpCutInfoProgress);
				await ImportAsync(moDb.MusicSearchInfos, musicSearchInfos, i => $"{i.MediaFileId}", musicSearchProgress);
				await ImportAsync(moDb.ConvertInfos, convertInfos, i => $"{i.MediaFileId}", convertProgress);
				await ImportAsync(moDb.ConvertQualityInfos, convertQualityInfos, i => $"{i.MediaFileId}", convertQualityProgress);
				await ImportAsync(moDb.VideoInfos, videoInfos, i => $"{i.MediaFileId}", videoProgress);

				// Adds the items to the dbSet and saves them; the items that are not valid are left
				// out and returned, so what depends on them is left out too.
				async Task<List<T>> ImportAsync<T>(DbSet<T> dbSet, List<T> items, Func<T, string> itemText, ProgressItem progressItem = null) where T : EntityBase
				{
					progressItem?.Start();
					var removedItems = new List<T>();

					dbSet.AddRange(items);
					try
					{
						await moDb.SaveChangesAsync();
					}
					catch(DbEntityValidationException e)
					{
						Logger.Error("Importing the old data left out items that are not valid", e);
						removedItems.AddRange(e.Entities.OfType<T>());
					}
					finally
					{
						progressItem?.Finish();
					}

					return removedItems;
				}
			}

			// After an import, playlists remove broken entries at their next refresh.
			PlaylistsTabBusinessLogic.RemoveBrokenEntriesAtNextRefresh = true;
		}

		/// <summary>
		/// Async void: errors are only logged. While the old folder is copied into the configured
		/// covers folder on the thread pool, MediaFile.CoversFolder points at the old folder, and
		/// the old path setting is cleared after a successful copy.
		/// </summary>
		private async void StartImportingCoversIfNeeded()
		{
			try
			{
				if(ImportFromOlderVersion.OldCoversFolder != null)
				{
					CommonConfig.Instance.PreviousVersion_CoversFolder = ImportFromOlderVersion.OldCoversFolder;
				}
				if (!System.IO.Directory.Exists(CommonConfig.Instance.PreviousVersion_CoversFolder))
				{
					return;
				}

				Logger.Info("ImportOldData: Started copying the old covers folder " + CommonConfig.Instance.PreviousVersion_CoversFolder);
				MediaFile.CoversFolder = CommonConfig.Instance.PreviousVersion_CoversFolder;
				await Task.Run(() => GenUtils.XCopy(CommonConfig.Instance.PreviousVersion_CoversFolder, MoSettings.Instance.CoversFolder));
				CommonConfig.Instance.PreviousVersion_CoversFolder = "";
			}
			catch(Exception ex)
			{
				Logger.Error("ImportOldData: Cannot copy the old covers folder", ex);
			}

			// Reached after a copy or a failure, and sets the covers folder back to the configured
			// one.
			MediaFile.CoversFolder = MoSettings.Instance.CoversFolder;
		}

		/// <summary>
		/// Fast scan is the non-full scan mode.
		/// </summary>
		public void FastScan(params Device[] devices)
		{
			ScanningManager.ScanDevices(devices, false);
		}

		/// <summary>Allows the user to add files manually to MO's internal database</summary>
		public MediaFile[] AddSearchResults(IEnumerable<SearchResultData> searchResults, bool interpretAsAudio)
		{
			// The streaming device is the first device of type Tormera; without one, an empty
			// array is returned.
			var streamingDevice = deviceManager.Vm.AllDevices.FirstOrDefault(f => f.Type == DeviceType.Tormera);
			if (streamingDevice == null)
			{
				//this happens during tests
				return new MediaFile[0];
			}

			// If the user chooses Cancel, nothing is added. If the user confirms, the device is
			// enabled after a 200 ms delay, and the files are added without waiting for that.
			if (!streamingDevice.IsEnabled)
			{
				var t = new TaskDialogOptions { Content = GUIUtils.GetStringResource("MediaManager_UserMessage_ActivateStreamingCollection"), CommonButtons = TaskDialogCommonButtons.OKCancel, MainIcon = TaskDialogIcon.Info };
				if (TaskDialog.Show(t).Result == TaskDialogSimpleResult.Cancel)
				{
					return new MediaFile[0];
				}
				DelayHelper.Delay(200, () => streamingDevice.IsEnabled = true);
			}

			// Results that map to null are dropped before the files are added.
			var results = searchResults.Select(s => AudialsItemDataHelper.GetOrCreateMediaFile(s, interpretAsAudio)).NotNull().ToArray();
			AddFiles(results);
			return results;
		}

		MediaFile[] IMediaManager.AddSearchResults(IEnumerable<SearchResultData> searchResults, bool interpretAsAudio)
		{
			return AddSearchResults(searchResults, interpretAsAudio);
		}

		/// <summary>Allows the user to add files manually to MO's internal database</summary>
		/// <param name="files"></param>
		public void AddFiles(params FileBase[] files)
		{
			// Only files whose AddedTime is still DateTime.MinValue get a new timestamp; existing
			// times are kept.
			foreach(var f in files)
			{
				if(f.AddedTime == DateTime.MinValue)
				{
					f.AddedTime = TormeraIdGenerator.NewDate();
				}
			}

			// Saves the files, adds the media files to linked playlists, and then sends a message
			// on the AddFiles token.
			Data.AddAndSave(files);
			PlaylistsTabBusinessLogic.AddToLinkedPlaylists(files.OfType<MediaFile>());
			Messenger.Default.Send(new object(), MessengerTokens.AddFiles);
		}

		/// <summary>
		/// A null device falls back to the primary device, and with no primary device the result is
		/// empty. A path is skipped when there is no DeviceScanner or the scan returns null; media
		/// files and other files are copied by ReorganizeManager from their source path.
		/// </summary>
		public List<FileBase> ScanFiles(Device device, RootDirectory.Types rootDirectoryType, params string[] filePaths)
		{
			var results = new List<FileBase>();

			device = device ?? deviceManager.PrimaryDevice;
			if (device == null)
			{
				return results;
			}

			foreach(var path in filePaths)
			{
				var result = (ScanningManager.GetDeviceScanner(device) as DeviceScanner)?.ScanFile(path, rootDirectoryType);
				if (result != null)
				{ 
					results.Add(result);

					var mediaFile = result as MediaFile;
					if(mediaFile != null)
					{
						ReorganizeManager.CopyFile(mediaFile, path);
					}
					else
					{
						var otherFile = result as OtherFile;
						if(otherFile != null)
						{
							ReorganizeManager.CopyFile(otherFile, path);
						}
					}
				}
			}

			return results;
		}

		/// <summary>
		/// The uploader is cleared and disabled before the search results device's files are
		/// removed from Data, so the removal is not uploaded through it.
		/// </summary>
		public void ClearSearchResults()
		{
			var indexUploader = MbsOperations.GetOrCreateIndexUploader(MbsOperations.SearchResultsDevice);
			indexUploader.Clear();
			indexUploader.IsEnabled = false;

			Data.Remove(Data.MediaFiles.Where(f => f.Collection == deviceManager.SearchResultsDevice.Collection), true, false);
		}

		public void UploadSearchResults()
		{
			var indexUploader = MbsOperations.GetOrCreateIndexUploader(MbsOperations.SearchResultsDevice);
			indexUploader.UploadAll();
		}

		public void Debug()
		{
		}

		#endregion

		#region Temporary methods to show to the customer that some things are not yet ready

		/// <summary>
		/// The command passes its parameter's string form as the message; a null parameter uses the
		/// default text.
		/// </summary>
		public static ICommand ShowNotImplementedCommand { get; } = new RelayCommand<object>(o => ShowNotImplemented(o?.ToString()));
		/// <summary>
		/// Sends a MoNotImplementedException through the messenger only when the product check is
		/// true; otherwise it does nothing.
		/// </summary>
		public static void ShowNotImplemented(string message = null)
		{
			if (TormeraInfo.Instance.IsTormeraOneProductOrSubproduct)
			{
				Messenger.Default.Send(new MediaManager.Exceptions.MoNotImplementedException(message ?? "Not implemented yet"));
			}
		}

		#endregion
	}
}
