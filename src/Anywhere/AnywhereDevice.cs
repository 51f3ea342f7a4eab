/*
 * Turns a remote collection record into a read-only device. Its online and index-up-to-date flags
 * start from the record's states and can later be changed through the two setters. The root
 * directory is made lazily from the root of the first path asked about, stored in
 * OtherInputFolders and returned on every later call.
 */
using System;
using System.IO;
using System.Linq;
using jData.usermedia.collections;
using MediaManager.Model;
using MediaManager.Utils;

namespace MediaManager.Anywhere
{
    class AnywhereDevice : Device
    {
        bool isOnline;
        bool isIndexUpToDate;

        public AnywhereDevice(AnywhereCollection anywhereCollection)
        {
            Type = DeviceTypes.Anywhere;
            Name = anywhereCollection.name;
            Id = MbsIdUtils.GetDeviceId(anywhereCollection.deviceID);
            MbsId = anywhereCollection.deviceID;
            SetIsOnline(anywhereCollection.deviceState == DeviceStates.online);
            SetIndexUpToDate(anywhereCollection.indexState == IndexStates.uptodate);
        }

        public override bool IsOnline { get { return isOnline; } }
        public bool IsIndexUpToDate { get { return isIndexUpToDate; } }
        public override bool IsReadOnly { get { return true; } }

        public void SetIsOnline(bool value)
        {
            isOnline = value;
        }

        public void SetIndexUpToDate(bool value)
        {
            isIndexUpToDate = value;
        }

        internal override RootDirectory GetRootDirectory(NormalizedString path)
        {
            // Only an empty list gets a root, so later paths never replace it; e.g. path
            // D:\Music\a.mp3 gives root D:\.
            if (OtherInputFolders.Count == 0)
            {
                try
                {
                    var rootDir = new RootDirectory(Path.GetPathRoot(path.Original), RootDirectory.Types.SystemRoot);
                    OtherInputFolders.Add(rootDir);
                    LogHelper.Logger.Info("Creating the root directory for anywhere device '" + Id + "':  '" + rootDir.FullPath + "'");
                }
                catch (Exception e)
                {
                    // On failure nothing is added, FirstOrDefault returns null, and the next call
                    // tries again.
                    LogHelper.Error("Cannot create root directory for anywhere device '" + Id + "'", e);
                }
            }

            return OtherInputFolders?.FirstOrDefault();
        }
    }
}
