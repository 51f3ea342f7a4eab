/*
 * Adds and removes devices through the shared DeviceManager and checks its list, the data, and
 * what a restarted program loads. A restart is simulated by StartTests.RunExample, whose printed
 * "Device <id>:" lines the tests search. NewDevice creates the device's folder and makes its Id
 * unique with a GUID, so devices left by other tests in the shared instance never match.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using Xunit;

namespace MediaManager.Tests.DeviceConfig
{
	/// <summary>
	/// The module's device manager (MoManager.Instance.DeviceManager: it lists the devices in the
	/// module's view models, so it only exists with the module's instance). A restart is the example
	/// program started in a child process on the same data folder; it prints the devices it loaded.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class DeviceManagerTests : MoTestDeviceTestBase
	{
		private Device NewDevice(string name)
		{
			var folder = Path.Combine(Folder, name);
			Directory.CreateDirectory(folder);
			return new Device { Id = name + "-" + Guid.NewGuid().ToString("N"), Name = name, Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(folder) };
		}

		[Fact]
		public void TemporaryAndRemovedDevicesAreGoneAfterARestart()
		{
			var manager = MoManager.Instance.DeviceManager;
			var kept = NewDevice("kept");
			var temporary = NewDevice("temporary");
			var removed = NewDevice("removed");
			manager.AddDevice(kept, false);
			// Added with true, the device that must not outlive a restart.
			manager.AddDevice(temporary, true);
			manager.AddDevice(removed, false);

			manager.RemoveDevicesLocally(removed);

			// The child process loads the devices the manager stored. Only kept may appear in its
			// output.
			var output = RunExample();
			Assert.Contains($"Device {kept.Id}:", output);
			Assert.DoesNotContain(temporary.Id, output);
			Assert.DoesNotContain(removed.Id, output);
		}

		[Fact]
		public void AnUnreadableDeviceListIsKeptAsideAndTheStartCreatesThePcDevice()
		{
			Directory.CreateDirectory(Folder);
			// A devices.xml that is not XML at all.
			File.WriteAllText(Path.Combine(Folder, "devices.xml"), "not a device list");

			var output = RunExample();

			// The start creates a PC device on the music folder given to the example. The
			// unreadable file's content must be moved to exactly one backup\devices_*.xml.
			Assert.Contains($"Device PC: {Path.Combine(Folder, "music")}", output);
			var backup = Assert.Single(Directory.GetFiles(Path.Combine(Folder, "backup"), "devices_*.xml"));
			Assert.Equal("not a device list", File.ReadAllText(backup));
		}

		[Fact]
		public void ADeviceAddedAgainReplacesTheListedOneAndKeepsItsEnabledState()
		{
			var manager = MoManager.Instance.DeviceManager;
			var first = NewDevice("same");
			first.IsEnabled = false;
			manager.AddDevice(first, false);
			var second = NewDevice("other");
			// An Id that differs only in case counts as the same device. The second device
			// replaces the first and takes over its disabled state.
			second.Id = first.Id.ToUpperInvariant();

			manager.AddDevice(second, false);

			Assert.DoesNotContain(first, manager.AllDevices);
			Assert.Contains(second, manager.AllDevices);
			Assert.False(second.IsEnabled);
		}

		[Fact]
		public async Task ARemovedDeviceTakesItsFilesOutOfTheData()
		{
			TestMp3.Write(Path.Combine(Folder, "music", "a.mp3"), "Alpha", "Song");
			var device = await MoTestDevice.LoadAsync(Path.Combine(Folder, "music"), watch: false);
			await MoTestDevice.ScanAsync(device);
			var manager = MoManager.Instance.DeviceManager;
			manager.AddDevice(device, false);
			// The collection is kept so its files can still be queried after the device is gone.
			var collection = device.Collection;

			manager.RemoveDevicesLocally(device);

			// Waits for the data's pending work, so the removal of the files has finished before
			// the check.
			MoManager.Instance.Data.Wait();
			Assert.Empty(MoManager.Instance.Data.GetFiles(collection));
			Assert.DoesNotContain(device, manager.AllDevices);
		}

		private string RunExample()
		{
			// The example is given this folder as its music folder, which the PC device uses when
			// it is created.
			var music = Path.Combine(Folder, "music");
			Directory.CreateDirectory(music);
			return StartTests.RunExample(Folder, music);
		}
	}
}
