/*
 * Hands out synchronizers that give local access to files on media devices, and keeps fetched
 * copies in a temp folder indexed by an XML file. GetDownloader returns a direct-path synchronizer
 * for files already on a local disk, or reuses a cached or still valid temp copy. Otherwise it
 * starts a device-specific download, and that download's record joins the index only when it
 * finishes. The shared tempFiles index is loaded once by the private constructor and saved after
 * each change. CleanUp trims it at most once an hour and drops files unused for a day.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ManagedInterfaces;
using MediaManager.Anywhere;
using MediaManager.Config;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;

namespace MediaManager.IO
{
  public class FileDownloadManager
  {
    /// <summary>
    /// The constructor is private, so every caller shares one index and one downloader cache.
    /// </summary>
    public static FileDownloadManager Instance { get; } = new FileDownloadManager();

    private readonly string tempFolder = MoSettings.Instance.TempFilesFolder;
    /// <summary>
    /// Index of temp copies keyed by normalized file name; CleanUp matches the names of files in
    /// the folder against these keys.
    /// </summary>
    private readonly ConcurrentDictionary<NormalizedString, TempFile> tempFiles;
    /// <summary>
    /// Holds the last synchronizer handed out for each file, so repeated requests can reuse a
    /// download that is running or finished.
    /// </summary>
    private readonly ConcurrentDictionary<FileBase, IMoFileSynchronizer> downloaders = new ConcurrentDictionary<FileBase, IMoFileSynchronizer>();
    /// <summary>
    /// Starts at DateTime.MinValue, so the first CleanUp call always runs.
    /// </summary>
    private DateTime lastCleanup;

    private FileDownloadManager()
    {
      var tempFileList = XmlSerializerHelper.Deserialize<List<TempFile>>(Path.Combine(tempFolder, "TempFiles.xml"), false);

      // ToDictionary throws if two saved records produce the same normalized file name.
      tempFiles = new ConcurrentDictionary<NormalizedString, TempFile>
        ( tempFileList.ToDictionary(t => t.FileName.ToNormalizedString(), t => t)
        );

      // The first cleanup runs off the calling thread, so deleting files does not hold up
      // construction.
      Task.Run(() => CleanUp());
    }

    public IMoFileSynchronizer GetDownloader(FileBase file)
    {
      IMoFileSynchronizer downloader;

      // A cached synchronizer is reused only while its local file exists and it is either still
      // running or at Progress 1; a stopped, partial one is replaced.
      if (downloaders.TryGetValue(file, out downloader) && File.Exists(downloader.LocalPath) && (downloader.IsRunning || downloader.Progress == 1))
        return downloader;

      var fileInfo = file.FileInfo;
      var realFileInfo = fileInfo as IRealFileInfo;

      if (realFileInfo != null) // file is on a real local disk? Just access file without rendering it first
        return new MoFileSynchronizer_Finished(realFileInfo.LocalPath);

      TempFile tempFile = null;
      var tempFileValid = false;

      // Without device file info no temp copy can be checked for freshness, so a new download
      // starts.
      if (fileInfo != null)
      {
        tempFile = tempFiles.Values.FirstOrDefault(t => t.DeviceId == file.Collection.DeviceId && t.FileId == file.Id);

        // A copy counts as fresh when its recorded modification time is not older than the
        // device's. For example, a copy stamped 10:00 for a file now modified at 10:05 is
        // downloaded again.
        if (tempFile != null && File.Exists(Path.Combine(tempFolder, tempFile.FileName)) && tempFile.LastTimeModified >= fileInfo.LastModifiedTime) // we have a temp file and it still valid?
        {
          downloader = new MoFileSynchronizer_Finished(Path.Combine(tempFolder, tempFile.FileName));
          tempFileValid = true;
        }
      }

      if (!tempFileValid)
      {
        // copy from remote device
        downloader = file.Device.Type != DeviceTypes.Anywhere ? new MoFileDownloader(file) : (IMoFileSynchronizer) new AnywhereDownloader(file as MediaFile);
        // The record is built now but stored only when the download finishes, so the index does
        // not list a half-fetched copy.
        tempFile = new TempFile {DeviceId = file.Collection.DeviceId, FileId = file.Id, Extension = file.PathInfo.Extension, LastTimeModified = file.ModifiedTime, Size = file.Size};

        // Declared before it is assigned so the handler can unsubscribe itself and run only once.
        EventHandler onFinished = null;
        onFinished = delegate {
                       downloader.Finished -= onFinished;
                       tempFiles[tempFile.FileName.ToNormalizedString()] = tempFile;
                       SaveXml();
                     };
        downloader.Finished += onFinished;
      }

      // For a fresh copy this stamps the indexed record itself, which the SaveXml below persists.
      // The new stamp keeps CleanUp from deleting the copy for another day.
      tempFile.LastTimeUsed = DateTime.Now;
      downloaders[file] = downloader;

      SaveXml();
      // CleanUp is throttled to once an hour, so most calls return at once.
      CleanUp();

      return downloader;
    }

    public IMoFileSynchronizer GetUploader(FileBase file)
    {
      // Uploaders are not cached; each call makes a new MoFileUploader unless the file is on a
      // local disk.
      var realFileInfo = file.FileInfo as IRealFileInfo;

      if (realFileInfo != null) // file is on a real local disk? Just access file without rendering it first
        return new MoFileSynchronizer_Finished(realFileInfo.LocalPath);

      return new MoFileUploader(file);
    }

    private void CleanUp()
    {
      if ((DateTime.Now - lastCleanup).TotalHours < 1)
        return;

      lastCleanup = DateTime.Now;

      MediaManager.LogHelper.Logger.Info("Started cleaning up temp folder '" + tempFolder + "'"); 

      try
      {
        var dir = new DirectoryInfo(tempFolder);

        if (!dir.Exists)
          return;

        // This snapshot of the folder is taken before deleting and is used again below to find
        // index entries that have no file.
        var files = dir.GetFiles().ToList();

        foreach (var file in files)
        {
          var fileName = file.Name.ToNormalizedString();

          // The index file lives in this folder and must survive.
          if (fileName.Normalized.EndsWith(".XML"))
            continue;

          TempFile tempFile;

          if (tempFiles.TryGetValue(fileName, out tempFile))
          {
            // Indexed copies used within the last 24 hours stay.
            if ((DateTime.Now - tempFile.LastTimeUsed).TotalDays < 1)
              continue; // keep still recently used temp files

            try
            {
              file.Delete();
                 
              TempFile dummy;

              // The entry leaves the index only after the delete succeeded, so a file that can't
              // be deleted keeps its record.
              tempFiles.TryRemove(fileName, out dummy);
            }
            catch (Exception ex)
            {
              LogHelper.Info("Cannot delete old file '" + file.Name + "'", ex);
            }
          }
          else
          {
            try
            {
              // Files with no index record are deleted whatever their age.
              file.Delete();
            }
            catch (Exception ex)
            {
              LogHelper.Info("Cannot delete old file '" + file.Name + "'", ex);
            }
          }
        }

        // remove stale entries
        foreach (var pair in tempFiles.ToArray())
        {
          // Entries whose file was not in the snapshot are dropped; entries deleted above were
          // already removed.
          if (!files.Any(f => pair.Key == f.Name.ToNormalizedString()))
          {
            TempFile dummy;

            tempFiles.TryRemove(pair.Key, out dummy);
          }
        }
      }
      catch (Exception ex)
      {
        LogHelper.Info("Error in TempFileManager.CleanUp", ex);
      }

      // The index is saved even when the loop above failed partway and only logged the error.
      SaveXml();
    }

    private void SaveXml()
    {
      // Downloads, their ends and the cleanup write the index from several threads, one at a time.
      lock (tempFiles)
        XmlSerializerHelper.Serialize(Path.Combine(tempFolder, "TempFiles.xml"), tempFiles.Values.ToList(), null);
    }

    [XmlRoot("TempFile")]
    public class TempFile
    {
      [XmlAttribute]
      public string DeviceId { get; set; }

      [XmlAttribute]
      public int FileId { get; set; }

      [XmlAttribute]
      public string Extension { get; set; }

      /// <summary>
      /// Builds the copy's name in the temp folder from device id, file id and extension. For
      /// example, device "D1", id 42 and extension ".mp4" give "D1-42.mp4" before AssureValidName.
      /// </summary>
      public string FileName => (DeviceId + "-" + FileId + Extension).AssureValidName();

      [XmlAttribute]
      public long Size { get; set; }

      /// <summary>
      /// Dates are stored as tick counts because the DateTime properties are marked XmlIgnore. The
      /// DateTime Kind is not stored, so a loaded value has Kind Unspecified.
      /// </summary>
      [XmlAttribute]
      public long LastTimeUsedTicks { get { return LastTimeUsed.Ticks; } set { LastTimeUsed = new DateTime(value); } }

      [XmlIgnore]
      public DateTime LastTimeUsed { get; set; }

      [XmlAttribute]
      public long LastTimeModifiedTicks { get { return LastTimeModified.Ticks; } set { LastTimeModified = new DateTime(value); } }

      [XmlIgnore]
      public DateTime LastTimeModified { get; set; }
    }
  }
}
