/*
 * Copies one remote media file to its local path. The input is an HTTP stream fetched from a
 * download URL built from the device's id and the file's clip id. The output creates or overwrites
 * the local file. A clip id that is not an integer, an empty URL or a failed request returns null
 * instead of a stream.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MediaManager.IO;
using MediaManager.API;
using MediaManager.Model;
using System.Web;

namespace MediaManager.Anywhere
{
    class AnywhereDownloader : MoFileSynchronizer
    {
        public AnywhereDownloader(Model.MediaFile file)
            : base(file)
        {
        }

        public Model.MediaFile File { get { return file as Model.MediaFile; } }

        protected override Stream GetInputStream()
        {
            int clipUid;
            if (!int.TryParse(File.ClipUid, out clipUid))
                return null;

            var downloadUrl = UsermediaFileTransferAPI.GetDownloadUrl(HttpUtility.UrlEncode(file.Device.MbsId), clipUid, false);
            LogHelper.Logger.Info(string.Format("AnywhereDownloader: downloadUrl for track {0} ({1}) is {2}", clipUid, file.Device.MbsId, downloadUrl ?? "NULL"));
            if (string.IsNullOrEmpty(downloadUrl))
                return null;

            try
            {
                // .Result blocks until the response starts; request errors arrive wrapped in an
                // AggregateException and end in the catch.
                return GetDownloadStreamAsync(downloadUrl).Result;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Failed to download image from " + downloadUrl, ex);
                return null;
            }
        }

        /// <summary>
        /// Static, so one client and its connections serve every downloader.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        private async Task<Stream> GetDownloadStreamAsync(string downloadUrl)
        {
            return await httpClient.GetStreamAsync(downloadUrl);
        }

        protected override Stream GetOutputStream()
        {
            return new FileStream(LocalPath, FileMode.Create, FileAccess.ReadWrite);
        }
    }
}
