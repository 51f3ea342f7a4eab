using MediaManager.Model;

namespace MediaManager.IO
{
  public static class FileExtension
  {
    public static ManagedInterfaces.IMoFileSynchronizer GetDownloader(this FileBase file)
    {
      return FileDownloadManager.Instance.GetDownloader(file);
    }

    /// <summary>
    /// Returns a local path to the full file content, blocking until a download finishes if one is
    /// needed.
    /// </summary>
    public static string Download(this FileBase file)
    {
      var realFileInfo = file.FileInfo as IRealFileInfo;

      if (realFileInfo != null) // file is on a real local disk? Just access file without rendering it first
        return realFileInfo.LocalPath;

      var downloader = FileDownloadManager.Instance.GetDownloader(file);

      downloader.SynchronizeNow();

      return downloader.LocalPath;
    }

    /// <summary>
    /// Pushes the local copy back to the device; local disk files are edited in place so nothing is
    /// sent.
    /// </summary>
    public static void Upload(this FileBase file)
    {
      //
      // if local upload not needed, this method does nothing
      //

      if (file.FileInfo is IRealFileInfo)
        return; // nothing to do

      FileDownloadManager.Instance.GetUploader(file).SynchronizeNow();
    }
  }
}
