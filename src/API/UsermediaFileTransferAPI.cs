/*
 * Talks to the usermedia file-transfer endpoints to resolve a track's download URL, push a local
 * file to a transfer server, and report the state of a local HTTP server for a transfer. Request
 * objects come from the base class's GET and POST helpers and carry a RequestTypes tag.
 * ProcessJSON reads that tag so download-URL replies are parsed into DownloadUrlData. UploadFile
 * uses raw HttpWebRequest calls instead, with one POST per chunk, and it logs failures rather than
 * throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using AudialsComponents.AudialsServerAPI;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;

namespace MediaManager.API
{
    public class UsermediaFileTransferAPI : AudialsServerBaseAPI
    {
        public const string Functionality = "usermedia";

        /// <summary>
        /// Set at construction and read by ProcessJSON to choose how the reply body is
        /// deserialized.
        /// </summary>
        private readonly RequestTypes requestType;

        private UsermediaFileTransferAPI(AudialsServerBaseAPI apiBase, RequestTypes requestType = RequestTypes.Default)
            : base(apiBase)
        {
            this.requestType = requestType;
        }

        public static string GetDownloadUrl(string deviceId, int trackId, bool serverOnly)
        {
            // Sends synchronously. Yields null when the reply did not parse into DownloadUrlData
            // or carries no URL.
            return (GetDownloadUrlApi(deviceId, trackId, serverOnly).Request() as DownloadUrlData)?.downloadurl;
        }

        static UsermediaFileTransferAPI GetDownloadUrlApi(string deviceId, int trackId, bool serverOnly)
        {
            var parameters = System.Web.HttpUtility.ParseQueryString("");
            parameters.Add("trackID", trackId.ToString());
            parameters.Add("serverOnly", serverOnly.ToString());

            // Tagged DownloadUrl so ProcessJSON returns a DownloadUrlData for GetDownloadUrl to
            // read.
            return new UsermediaFileTransferAPI(AudialsServerBaseAPI.GET(Functionality, "usermedia/filetransfer/device/" + deviceId + "/downloadFile", parameters), RequestTypes.DownloadUrl);
        }

        /// <summary>
        /// Incremented on each UploadFile call so log lines from overlapping uploads can be told
        /// apart.
        /// </summary>
        static int uploadFileCounter;
        public static void UploadFile(string transferServer, string connectionId, FileBase file, string logId)
        {
            int currentUploadFileCounter = ++uploadFileCounter;

            try
            {
                var parameters = System.Web.HttpUtility.ParseQueryString("");
                parameters.Add("command", "scputfile");
                parameters.Add("connectionid", connectionId);
                parameters.Add("shareid", MbsIdUtils.GetDeviceId(file.Device.MbsId));
                parameters.Add("fileid", file.Id.ToString());
                parameters.Add("filesize", file.Size.ToString());

                // The encoded query is decoded back before it is handed to UriBuilder.
                UriBuilder uriBuilder = new UriBuilder(transferServer) { Query = System.Web.HttpUtility.UrlDecode(parameters.ToString()) };
				LogHelper.Logger.Info($"ANYWHERE UploadFile({currentUploadFileCounter}) {logId} : URL is {uriBuilder.Uri}");
				// The stream is disposed when reading ends or when any exception leaves the block.
				using (var fileStream = file.FileInfo.OpenRead(true))
                {
                    long singleReadBlockSize = 8192;
                    byte[] fileData = new byte[singleReadBlockSize];
                    int writtenByteCount = 0;
                    // Each chunk that is read goes out as its own POST to the same URL. A
                    // zero-length read ends the loop, so an empty file sends no request.
                    while (true)
                    {
                        int readByteCount = fileStream.Read(fileData, 0, fileData.Length);
                        if (readByteCount <= 0)
                            break;

                        HttpWebRequest httpRequest = WebRequest.Create(uriBuilder.Uri) as HttpWebRequest;
						httpRequest.Method = "POST";
                        httpRequest.ProtocolVersion = new Version("1.0");
                        httpRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                        httpRequest.Timeout = 5000;
                        // Raises the per-host connection cap to at least 100, so the many chunk
                        // requests to the transfer server are not held back by a lower limit.
                        if (httpRequest.ServicePoint.ConnectionLimit < 100)
                            httpRequest.ServicePoint.ConnectionLimit = 100;

						using (Stream requestStream = httpRequest.GetRequestStream())
                        {
                            requestStream.Write(fileData, 0, readByteCount);
                        }

                        using (var response = httpRequest.GetResponse()) // Makes sure the response is consumed and closed. Otherwise it gets sometimes really slow down.
                        {
                            // The count advances only after the server's response arrives, so the
                            // progress log reflects answered chunks.
                            writtenByteCount += readByteCount;
                            LogHelper.Logger.Debug($"ANYWHERE UploadFile({currentUploadFileCounter}) wrote {writtenByteCount}/{file.Size} bytes, connections={httpRequest.ServicePoint.CurrentConnections}/{httpRequest.ServicePoint.ConnectionLimit}");
                        }

                        // The buffer grows by 8192 bytes after each chunk until it reaches 65536:
                        // 8192, 16384, 24576 and so on up to 65536. From then on each chunk is at
                        // most 64 KiB.
                        if (fileData.Length < singleReadBlockSize * 8)
                            fileData = new byte[fileData.Length + singleReadBlockSize];
                    }
                }
                LogHelper.Logger.Debug($"ANYWHERE UploadFile({currentUploadFileCounter}) {logId} finished ok");
            }
            catch (Exception exception)
            {
                // Any failure is logged and swallowed, so the caller gets no signal.
                LogHelper.Error($"ANYWHERE UploadFile({currentUploadFileCounter}) {logId} FAILED", exception);
            }
        }

        /// <summary>
        /// Sent by name, through ToString, as the state field of reportLocalServerAvailability.
        /// </summary>
        public enum LocalServerState
        {
            serverAvailable = 0,
            serverNotAvailable = 1,
            trackDownloadOffered = 2,
            trackDownloadNotOffered = 3,
            trackUploadAcceptable = 4,
            trackUploadNotAcceptable = 5
        }

        public static bool reportLocalServerAvailability(LocalServerState state,
                                                         string deviceId,
                                                         string transferId,
                                                         string trackId,
                                                         string trackName)
        {
            // state is sent as the enum member name, for example serverAvailable.
            var data = new Dictionary<string, object>()
            {
                { "state", state.ToString() },
                { "transferId", transferId },
                { "trackId", trackId },
            };

            var api = new UsermediaFileTransferAPI(POST(Functionality, "usermedia/filetransfer/device/" + System.Web.HttpUtility.UrlEncode(deviceId) + "/localServerAvailability", data));
            api.Request();
            // Success means the synchronous request left no Error on the API object.
            return api.Error == null;
        }

        protected override void HandleError(Uri requestUrl)
        {
            base.HandleError(requestUrl);
        }

        /// <summary>
        /// For DownloadUrl requests the JSON is mapped onto DownloadUrlData with fastJSON. Any
        /// other request falls back to the base parser.
        /// </summary>
        protected override dynamic ProcessJSON(string jsonString)
        {
            if (requestType == RequestTypes.DownloadUrl)
            {
                return fastJSON.JSON.Instance.ToObject(jsonString, typeof(DownloadUrlData));
            }
            else
            {
                return base.ProcessJSON(jsonString);
            }
        }

        private enum RequestTypes
        {
            Default,
            DownloadUrl
        }

        /// <summary>
        /// Reply shape for the downloadFile call. downloadurl is the only field that is read.
        /// </summary>
        public class DownloadUrlData
        {
            public string downloadurl { get; set; }
        }
    }
}
