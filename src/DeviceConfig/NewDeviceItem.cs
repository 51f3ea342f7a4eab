/*
 * Represents one choice for creating a new device; its command broadcasts the device type through
 * the default messenger.
 */
using System;
using System.Windows.Input;
using Utils;
using ManagedInterfaces;
using MediaManager.Model;
using System.Windows;
using TormeraComponents;
using TormeraComponents.TormeraKernelBase;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;

namespace MediaManager.DeviceConfig
{
    public class NewDeviceItem : BindableObject
    {
        private bool isOffline = false;
        public NewDeviceItem(NewDeviceType type)
        {
            Type = type;
            // The command sends the NewDeviceType value itself as the message.
            NewCommand = new RelayCommand(
                () => Messenger.Default.Send(Type),
                null);
        }

        public NewDeviceType Type { get; }
        /// <summary>
        /// Two icon slots per type: type value 3 gives index 6.
        /// </summary>
        public int IconIndex => (int)Type * 2;
        public ICommand NewCommand { get; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so Folder, File, Google and Dropbox are enabled only
        /// when the GooglePlayMusic feature is allowed; other types are always enabled.
        /// </summary>
        public bool IsEnabled => Type != NewDeviceType.Folder && Type != NewDeviceType.File &&
            Type != NewDeviceType.Google && Type != NewDeviceType.Dropbox ||
            FeaturesValidator.isFeatureAllowed(EnumTormeraFeatures.GooglePlayMusic, false);
        public bool IsOffline { get { return isOffline; } set { SetAndNotify(ref isOffline, value, "IsOffline"); } }
    }
}
