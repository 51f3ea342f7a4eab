using System.IO;
using MediaManager.BackgroundJobs;
using MediaManager.IO;
using MediaManager.Utils;
using MediaManager.Xml;
using Xunit;

namespace MediaManager.Tests.IO
{
	public class FileUtilsTests
	{
		[Fact]
		public void NamesLoseTheCharactersWindowsDoesNotAllow()
		{
			Assert.Equal("AC_DC_ Live.", "AC/DC: Live.".AssureValidName());
			Assert.Equal("a_b_c", FileUtils.AssureValidName("a?b*c"));
			Assert.Equal("", FileUtils.AssureValidName(null));
		}

		[Fact]
		public void PathsKeepTheirRootAndGetValidParts()
		{
			var root = Path.GetPathRoot(Path.GetTempPath());
			var sep = Path.DirectorySeparatorChar;

			Assert.Equal(root + "Music" + sep + "A_B" + sep + "x.mp3", FileUtils.AssureValidPath(root + @"Music\A?B\x.mp3"));
			Assert.Equal("Artist" + sep + "Title.mp3", FileUtils.AssureValidPath(@"Artist\\Title.mp3"));
			Assert.Equal("Live" + sep + "3 Bijou.mp3", FileUtils.AssureValidPath(@"Live. \3 Bijou.mp3 "));
		}

		[Fact]
		public void ACopiedFileEntryKeepsItsSourceInItsHash()
		{
			Assert.True(CopyJob.TryParseHash(CopyJob.CreateHash(42, @"C:\Music\a|b.mp3"), out var id, out var path));
			Assert.Equal(42, id);
			Assert.Equal(@"C:\Music\a|b.mp3", path);

			Assert.True(CopyJob.TryParseHash(CopyJob.CreateHash(-1, "/tmp/x.mp3"), out id, out _));
			Assert.Equal(-1, id);

			Assert.False(CopyJob.TryParseHash("5d41402abc4b2a76b9719d911017c592", out _, out _));
			Assert.False(CopyJob.TryParseHash(null, out _, out _));
		}

		[Fact]
		public void ARemovableDeviceFoundAgainIsUpdatedAndOneNotFoundGoesOffline()
		{
			var info = new RemovabeDeviceInfo("USB\\1", RemovableDeviceTypes.Usb, "E", "Stick", 100, 50);

			Assert.False(info.Update(new RemovabeDeviceInfo("usb\\1", RemovableDeviceTypes.Usb, "E", "Stick", 100, 50)));
			Assert.True(info.Update(new RemovabeDeviceInfo("USB\\1", RemovableDeviceTypes.Usb, "F", "Stick", 100, 40)));
			Assert.Equal("F", info.DriveLetter);
			Assert.Equal(40, info.FreeSpace);

			Assert.True(info.Update(null));
			Assert.True(info.IsOffline);
			Assert.False(info.Update(null));
			Assert.Equal(info, new RemovabeDeviceInfo("usb\\1", RemovableDeviceTypes.Usb, null, null, 0, 0));
		}

		[Fact]
		public void TheDeviceListIsWrittenAndReadAsXml()
		{
			var path = Path.Combine(Path.GetTempPath(), "mm-devices-" + System.Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				var list = new XmlDevicesCollection();
				list.Devices.Add(new XmlDevice { DeviceId = "PC", DeviceName = "PC", Type = MediaManager.Model.DeviceTypes.Fix, MusicBaseFolder = @"C:\Music", IsEnabled = false });
				list.Devices[0].OtherInputFolders.Add(new XmlInputFolder { Path = @"D:\More" });
				list.Devices[0].AdvancedRules.Add(new XmlAdvancedRule { Path = "Audio", Rule = "Artist - Title" });
				BelsaTra.Utils.XmlSerializerHelper.Serialize(path, list);

				var read = BelsaTra.Utils.XmlSerializerHelper.Deserialize<XmlDevicesCollection>(path);
				var device = Assert.Single(read.Devices);
				Assert.Equal("PC", device.DeviceId);
				Assert.False(device.IsEnabled);
				Assert.True(device.HasSimpleCfgAudio);
				Assert.Equal(@"C:\Music", device.MusicBaseFolder);
				Assert.Equal(@"D:\More", Assert.Single(device.OtherInputFolders).Path);
				Assert.Equal("Artist - Title", Assert.Single(device.AdvancedRules).Rule);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
