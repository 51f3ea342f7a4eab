/*
 * Every call goes through Host, which is MoManager.Instance typed as IMediaManager. Each test
 * removes the devices it added in finally. Device ids and the artist name end in an
 * eight-character part of a GUID that is new for each test instance, so they never match leftovers
 * from other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ManagedInterfaces;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.TabMae;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests
{
	/// <summary>
	/// What the host calls on the module through its interfaces, reached as the host reaches them:
	/// through MoManager.Instance as IMediaManager (its device manager, removable media detector and
	/// the Movies/Audiobooks/Other tab's business logic). Devices and files of other tests stay in
	/// the module's instance, so each test adds its own and removes its devices again.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class HostInterfaceTests : MoTestDeviceTestBase
	{
		private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

		private static IMediaManager Host => MoManager.Instance;

		private Device NewDevice(string deviceId, DeviceTypes type, bool isEnabled = true)
		{
			var folder = Path.Combine(Folder, deviceId);
			Directory.CreateDirectory(folder);
			return new Device { Id = deviceId, Name = deviceId, Type = type, IsEnabled = isEnabled, AudioBaseFolder = new RootDirectory(folder) };
		}

		[Fact]
		public void ThePrimaryDeviceIsThePcElseAFixedDeviceAndDisabledDevicesAreNotEnabled()
		{
			var manager = MoManager.Instance.DeviceManager;
			var usb = NewDevice("usb-" + id, DeviceTypes.Usb);
			var disabled = NewDevice("off-" + id, DeviceTypes.Fix, false);
			// The device with Id "PC" is added last and must still be the primary one.
			var pc = NewDevice("PC", DeviceTypes.Fix);
			manager.AddDevice(usb, false);
			manager.AddDevice(disabled, false);
			manager.AddDevice(pc, false);
			try
			{
				Assert.Same(pc, Host.DeviceManager.PrimaryDevice);
				Assert.Contains(usb, Host.DeviceManager.EnabledDevices);
				Assert.DoesNotContain(disabled, Host.DeviceManager.EnabledDevices);

				manager.RemoveDevicesLocally(pc);
				// Once PC is gone, the primary device is only checked for its type.
				Assert.Equal(DeviceTypes.Fix, Host.DeviceManager.PrimaryDevice.Type);
			}
			finally
			{
				manager.RemoveDevicesLocally(usb, disabled, pc);
			}
		}

		[Fact]
		public void DevicesChangedIsRaisedOnceForEachAddedOrRemovedDeviceAndNotWhenNothingChanged()
		{
			var manager = MoManager.Instance.DeviceManager;
			var device = NewDevice("changed-" + id, DeviceTypes.Fix);
			int changes = 0;
			EventHandler handler = (s, e) => changes++;
			Host.DeviceManager.DevicesChanged += handler;
			try
			{
				manager.AddDevice(device, false);
				// Adding the same device a second time must raise no event, and neither must a
				// second removal.
				manager.AddDevice(device, false);
				Assert.Equal(1, changes);

				manager.RemoveDevicesLocally(device);
				manager.RemoveDevicesLocally(device);
				Assert.Equal(2, changes);
			}
			finally
			{
				Host.DeviceManager.DevicesChanged -= handler;
			}
		}

		[Fact]
		public async Task ADeviceMessageRefreshesTheRemovableDevicesSoAGoneConfiguredOneIsOfflineAndConfigured()
		{
			var device = NewDevice("stick-" + id, DeviceTypes.Usb);
			// The info carries the device's Id, so the refresh is expected to mark it as
			// configured.
			var info = new RemovabeDeviceInfo(device.Id, RemovableDeviceTypes.Usb, "E", "Stick", 100, 50);
			MoManager.Instance.DeviceManager.AddDevice(device, false);
			// Added by hand, since no real drive exists in the test.
			UsbMediaDetector.Instance.AllRemovableDevices.Add(info);
			try
			{
				// DBT_DEVICEREMOVECOMPLETE: no removable device is found here.
				Host.UsbMediaDetector.deviceChanged((IntPtr)0x8004, IntPtr.Zero);

				// The refresh after the message is not immediate, so the test waits for both
				// flags.
				await MoTestDevice.WaitUntil(() => info.IsConfigured && info.IsOffline);
				Assert.True(info.IsConfigured);
				Assert.True(info.IsOffline);
			}
			finally
			{
				UsbMediaDetector.Instance.AllRemovableDevices.Remove(info);
				MoManager.Instance.DeviceManager.RemoveDevicesLocally(device);
			}
		}

		[Fact]
		public async Task BrowsingToAFileSelectsItsCategoryGroupAndTheFileAndBrowsingToAMainCategorySelectsItsCollection()
		{
			var tab = MoManager.Instance.MaeTabVm;
			tab.Initialize();
			var device = await MoTestDevice.LoadAsync(Path.Combine(Folder, "videos"), watch: false);
			// A video entry whose artist is unique to this test, added straight to the data.
			var entity = new MediaFile { Collection = device.Collection, Path = Path.Combine(Folder, "videos", "m.mp4"), Artist = "Nolan " + id, PureTitle = "Memento", MediaType = MediaTypes.VideoWmv };
			MoManager.Instance.Data.Add(entity);
			MoManager.Instance.Data.Wait();
			// Looks the file's view model up in a snapshot of all files, because the view model
			// appears only later.
			Func<MediaFileVm> fileVm = () => MoManager.Instance.DataVm.AllFiles.ToArray().OfType<MediaFileVm>().FirstOrDefault(f => f.Entity == entity);
			// Waits until the tab lists a category group for the file's category. Before that,
			// browsing would have no group to select.
			await MoTestDevice.WaitUntil(() => tab.AllLeftItems.OfType<CategoryGroup>().Any(g => g.Key == fileVm()?.Category));
			var file = fileVm();

			Host.MaeTabBusinessLogic.BrowseToFile(file);

			// Browsing selects exactly one group, the one for the file's category. The file itself
			// is selected later, so the test waits for it.
			var group = Assert.IsType<CategoryGroup>(Assert.Single(tab.SelectionManager.SelectedCategories));
			Assert.Same(file.Category, group.Key);
			await MoTestDevice.WaitUntil(() => tab.SelectionManager.SelectedItems.ToArray().Contains(file));
			Assert.Equal(new object[] { file }, tab.SelectionManager.SelectedItems.ToArray());

			// Browsing to the main category for the file's media type selects one
			// GroupedCategoriesCollection of that category.
			var mainCategory = MoManager.Instance.DataVm.GetMainCategoryVm(file.MediaType);
			Host.MaeTabBusinessLogic.BrowseToCategory(mainCategory);

			var main = Assert.IsType<GroupedCategoriesCollection>(Assert.Single(tab.SelectionManager.SelectedCategories));
			Assert.Same(mainCategory, main.Category);
		}
	}
}
