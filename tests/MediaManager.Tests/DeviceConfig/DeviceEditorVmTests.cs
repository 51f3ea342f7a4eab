/*
 * Drives the shared DeviceEditorVm step by step. Each state (Storage, RemovableDevice, Account,
 * None) is moved on by OkCommand and back by BackCommand, and each test checks CurrentState after
 * every step. A new device flow starts when a NewDeviceType message is sent with
 * Messenger.Default, and other tests start the editor at a given state with Initialize. The editor
 * and the static Rules list belong to the module's instance, so a test undoes in finally whatever
 * it added.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.DeviceConfig;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Reorganize;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using Xunit;

namespace MediaManager.Tests.DeviceConfig
{
	/// <summary>
	/// The device editor of the module's view models (MoManager.Instance.MainVm.DeviceEditorVm), to
	/// which the module hands its naming rules and whose end the device manager follows. The steps
	/// are driven as the screen drives them.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class DeviceEditorVmTests : MoTestDeviceTestBase
	{
		/// <summary>
		/// The field is read when each test class instance is created. Because the editor object is
		/// shared, every test first puts it into the state it needs.
		/// </summary>
		private readonly DeviceEditorVm editor = MoManager.Instance.MainVm.DeviceEditorVm;

		[Fact]
		public void TheEditorOffersTheVisibleNamingRulesOfTheModuleAndAnEntryToAddOne()
		{
			var rules = MoManager.Instance.ReorganizeManager.Rules;
			var mine = new Rule(RuleTypes.Music, "Editor test rule");

			// "Artist - Title" is a rule the module already has.
			Assert.Contains(rules["Artist - Title"], DeviceEditorVm.Rules);
			// The rule is added to the module's list, and DeviceEditorVm.Rules must follow both
			// the addition and the hiding, with the add entry always last.
			rules.Add(mine);
			try
			{
				Assert.Contains(mine, DeviceEditorVm.Rules);
				Assert.IsType<DeviceEditorVm.AddEditItem>(DeviceEditorVm.Rules.Last());
				rules.Hide(mine);
				Assert.DoesNotContain(mine, DeviceEditorVm.Rules);
				Assert.IsType<DeviceEditorVm.AddEditItem>(DeviceEditorVm.Rules.Last());
			}
			finally
			{
				// Removed in finally so later tests never see the rule.
				rules.Remove(mine);
			}
		}

		[Fact]
		public async Task ANewLocalCollectionGetsItsFoldersInTheEditorAndIsAddedNamedAfterItsMusicFolder()
		{
			var music = Path.Combine(Folder, "My Music");
			var videos = Path.Combine(Folder, "My Videos");
			Directory.CreateDirectory(music);
			Directory.CreateDirectory(videos);

			// The message opens the editor for a local collection at the Storage step.
			Messenger.Default.Send(NewDeviceType.LocalCollection);
			Assert.Equal(DeviceEditorVm.States.Storage, editor.CurrentState);
			var device = editor.Device;
			// Ok stays disabled until the folders are set.
			Assert.False(editor.OkCommand.CanExecute(null));
			editor.AudioRules.BaseFolder = music;
			editor.VideoRules.BaseFolder = videos;
			editor.OkCommand.Execute(null);

			// The device manager adds and stores the device when the editor's state turns None.
			await MoTestDevice.WaitUntil(() => File.ReadAllText(DeviceManager.LocalDevicesXmlFile).Contains(music));
			Assert.Equal(DeviceEditorVm.States.None, editor.CurrentState);
			Assert.Contains(device, MoManager.Instance.DeviceManager.AllDevices);
			// The device's name is taken from the music folder's name, "My Music".
			Assert.Equal("My Music", device.Name);
			Assert.Contains(music, File.ReadAllText(DeviceManager.LocalDevicesXmlFile));
		}

		[Fact]
		public async Task AConnectedPortableDeviceIsAddedScannedAndTakesACopyByItsRule()
		{
			var phone = Path.Combine(Folder, "Phone");
			TestMp3.Write(Path.Combine(phone, "Music", "a.mp3"), "Alpha", "First");
			TestMp3.Write(Path.Combine(phone, "Music", "b.mp3"), "Beta", "Second");
			Directory.CreateDirectory(Path.Combine(phone, "Videos"));
			// The test counts on the detector taking this folder as a connected device. It is
			// reset in finally.
			Environment.SetEnvironmentVariable("MEDIA_DEVICE_FOLDERS", phone);
			try
			{
				Messenger.Default.Send(NewDeviceType.Android);
				editor.RefreshUsbDevicesCommand.Execute(null);
				// The refresh is not immediate, so the test waits until the phone folder is listed
				// and online.
				await MoTestDevice.WaitUntil(() => UsbMediaDetector.Instance.AllRemovableDevices.Any(d => d.DeviceId == phone && !d.IsOffline));
				editor.SelectedRemovableDevice = UsbMediaDetector.Instance.AllRemovableDevices.Single(d => d.DeviceId == phone);
				// The first Ok leaves the device step. The storage step's folders and rule are
				// then set on the editor.
				editor.OkCommand.Execute(null);
				var device = editor.Device;
				editor.AudioRules.BaseFolder = Path.Combine(phone, "Music");
				editor.VideoRules.BaseFolder = Path.Combine(phone, "Videos");
				// For artist "Gamma" and title "Third", this rule gives Gamma\Gamma - Third.mp3
				// under the music folder, which is the path expected at 514.
				editor.AudioRules.SimpleRule = @"Artist\Artist - Title";
				// Ok does not turn enabled at once after the folders are set, so the test waits
				// for it.
				await MoTestDevice.WaitUntil(() => editor.OkCommand.CanExecute(null));
				editor.OkCommand.Execute(null);

				await MoTestDevice.WaitUntil(() => MoManager.Instance.DeviceManager.AllDevices.Contains(device));
				Assert.Equal(DeviceEditorVm.States.None, editor.CurrentState);
				// The device found through the folder is added as a Wpd device.
				Assert.Equal(DeviceTypes.Wpd, device.Type);

				// The module was not started here, so the added device is loaded and scanned as its start does it.
				await MoTestDevice.ScanAsync(await MoTestDevice.LoadAsync(device, watch: false));
				Assert.Equal(new[] { "First", "Second" }, MoTestDevice.Titles(device));

				// The pc device is loaded before its file is written, so the file only enters the
				// data through the scan.
				var pc = await MoTestDevice.LoadAsync(Path.Combine(Folder, "pc"), watch: false);
				TestMp3.Write(Path.Combine(Folder, "pc", "c.mp3"), "Gamma", "Third");
				await MoTestDevice.ScanAsync(pc);
				// No target folder is given, so the copy's path comes from the device's rule.
				MoManager.Instance.BackgroundJobs.CopyFiles(MoManager.Instance.Data.GetFiles(pc.Collection), device);

				var copy = Path.Combine(phone, "Music", "Gamma", "Gamma - Third.mp3");
				await MoTestDevice.WaitUntil(() => MoManager.Instance.Data.GetFiles(device.Collection).Any(f => f.Path == copy && f.TemporaryStates == TemporaryStates.None));
				Assert.True(File.Exists(copy));
			}
			finally
			{
				// Resets the environment, the editor's selection and the added device so other
				// tests start clean.
				Environment.SetEnvironmentVariable("MEDIA_DEVICE_FOLDERS", null);
				editor.SelectedRemovableDevice = null;
				MoManager.Instance.DeviceManager.RemoveDevicesLocally(MoManager.Instance.DeviceManager.AllDevices.Where(d => d.Id == phone).ToArray());
			}
		}

		[Fact]
		public void OnlyADriveThatIsNotConfiguredYetLeadsOnAndBackReturnsToTheStepLeft()
		{
			// Starts at the removable-device step and treats the device as not new.
			editor.Initialize(DeviceEditorVm.States.RemovableDevice);
			editor.IsNewDevice = false;
			Assert.False(editor.OkCommand.CanExecute(null));
			// A drive that is already configured keeps Ok disabled.
			editor.SelectedRemovableDevice = new RemovabeDeviceInfo("usb-1", RemovableDeviceTypes.Usb, "E", "Stick", 0, 0) { IsConfigured = true };
			Assert.False(editor.OkCommand.CanExecute(null));
			editor.SelectedRemovableDevice.IsConfigured = false;

			editor.OkCommand.Execute(null);

			// Ok moves on to Storage. Back returns there, and Back is not possible from the step
			// the editor started at.
			Assert.Equal(DeviceEditorVm.States.Storage, editor.CurrentState);
			editor.BackCommand.Execute(null);
			Assert.Equal(DeviceEditorVm.States.RemovableDevice, editor.CurrentState);
			Assert.False(editor.BackCommand.CanExecute(null));
		}

		[Fact]
		public void ALoginWithoutItsPluginFailsAndStaysOnTheAccountStep()
		{
			editor.Initialize(DeviceEditorVm.States.Account);
			editor.Login.Username = "me";
			// The password has a single character, so the login goes as far as looking for its
			// plugin.
			editor.Login.Password = new SecureString();
			editor.Login.Password.AppendChar('x');

			editor.OkCommand.Execute(null);

			// The error is a resource key. The editor stays on Account and is not busy.
			Assert.Equal("PluginAccountConfig_LoginFailed_MissingPlugin", editor.Login.Error);
			Assert.Equal(DeviceEditorVm.States.Account, editor.CurrentState);
			Assert.False(editor.IsBusy);
		}
	}
}
