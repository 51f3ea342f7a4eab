/*
 * Maps a device's type to the IO object that serves it. Fixed and removable drives share
 * LocalDeviceIO, and server, container and MTP devices get a NullDeviceIO. Any other type is
 * logged as an error and yields null.
 */
using System;
using MediaManager.Exceptions;
using MediaManager.Model;

namespace MediaManager.IO
{
	internal class DeviceIOFactory : IDeviceIOFactory
	{
		public DeviceIO CreateNew(Device device)
		{
			switch (device.Type)
			{
				case DeviceTypes.Fix:
				case DeviceTypes.Removable:
					return new LocalDeviceIO(device);
				case DeviceTypes.Usb:
					return new UsbDeviceIO(device);
				case DeviceTypes.Wpd:
					return new WpdDeviceIO(device);
				case DeviceTypes.Plugin:
					return new PhysicalPluginDeviceIO(device);
				case DeviceTypes.Server:
				case DeviceTypes.Container:
				case DeviceTypes.Mtp:
					return new NullDeviceIO(device);
				default:
					LogHelper.Error($"DeviceIOFactory", new MoNotImplementedException($"{device.Type} not implemented yet."));
					return null;
			}
		}
	}
}
