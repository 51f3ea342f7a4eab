using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of a configured device (the PC, a drive, a portable player, a cloud or the search
    /// results).
    /// </summary>
    public class DeviceVm : BindableObject
    {
        /// <summary>
        /// Token of the message sent with this view model when the user enables or disables the
        /// device.
        /// </summary>
        public const string DeviceEnabledToken = "DeviceEnabledToken";

        private bool isOnline;

        public DeviceVm(Device device)
        {
            Device = device;
            isOnline = device.IsOnline;
        }

        public Device Device { get; }

        public string Name => Device.Name;

        public DeviceTypes Type => Device.Type;

        public bool IsSearchResults => Device is Mbs.SearchResultsDevice;

        /// <summary>
        /// Enabling or disabling the device is announced with <see cref="DeviceEnabledToken"/>, so
        /// the device list is saved and the device editor refreshes.
        /// </summary>
        public bool IsEnabled
        {
            get { return Device.IsEnabled; }
            set
            {
                if (Device.IsEnabled == value)
                    return;
                Device.IsEnabled = value;
                Notify(nameof(IsEnabled));
                Messenger.Default.Send(this, DeviceEnabledToken);
            }
        }

        public bool IsVisible => Device.IsVisible;

        public bool IsOnline => isOnline;

        /// <summary>
        /// Asks the device again whether it can be reached and tells the bindings when that
        /// changed.
        /// </summary>
        public void RefreshIsOnline()
        {
            var value = Device.IsOnline;
            if (isOnline == value)
                return;
            isOnline = value;
            Notify(nameof(IsOnline));
        }

        /// <summary>
        /// Tells the bindings that every property may have changed, after the device itself was
        /// changed.
        /// </summary>
        public new void NotifyAll()
        {
            isOnline = Device.IsOnline;
            Notify(string.Empty);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
