// Stand-in for the host program's interface of the module's device list.
using System;
using System.Collections.Generic;
using MediaManager.Model;

namespace ManagedInterfaces
{
    public interface IDeviceManager
    {
        IEnumerable<Device> AllDevices { get; }
        IEnumerable<Device> EnabledDevices { get; }
        Device PrimaryDevice { get; }

        event EventHandler DevicesChanged;
    }
}
