/*
 * Builds usermedia server requests that list collections or remove a device's collection, and
 * shows the server's error text to the user for one specific failure case.
 */
using System.Net;
using AudialsComponents.AudialsServerAPI;
using AudialsComponents.Common;
using MediaManager.Model;
using BelsaTra.Utils;

namespace MediaManager.API
{
    public class MediaCollectionAPI : AudialsServerBaseAPI
    {
        public const string Functionality = "usermedia";
        public const string DefaultResource = "default";

        protected MediaCollectionAPI(AudialsServerBaseAPI apiBase) : base(apiBase)
        {
        }

        static public MediaCollectionAPI GetCollections()
        {
            var parameters = System.Web.HttpUtility.ParseQueryString("");
            parameters.Add("resource", DefaultResource);

            // Queries usermedia/collections with resource=default. The caller sends the request.
            return new MediaCollectionAPI(AudialsServerBaseAPI.GET(Functionality, "usermedia/collections", parameters));
        }

        static public MediaCollectionAPI RemoveDevice(Device device)
        {
            string functionPath = "usermedia/collections/" + device.MbsId + "/remove";

            return new MediaCollectionAPI(AudialsServerBaseAPI.POST(Functionality, functionPath));
        }

        protected override void HandleError(System.Uri requestUrl)
        {
            // The dialog appears only for a web exception with HTTP 400, a non-empty description
            // and error number 3. Base handling runs in every case afterwards.
            if (Error.Exception is WebException && Error.HttpStatusCode == HttpStatusCode.BadRequest &&
                !string.IsNullOrEmpty(Error.Description) && Error.ErrorNumber == 3)
            {
                // Queued to the UI dispatcher so the dialog opens on the UI thread.
                UIDispatcher.BeginInvoke(() =>
                {
                    TaskDialog.Show(new MainInstructionAndContent(Error.Description),
                        TaskDialogCommonButtons.Cancel,
                        TaskDialogIcon.Error);
                });
            }
            base.HandleError(requestUrl);
        }
    }
}
