/*
 * Static wrappers around the UserMediaAPI index calls that URL-encode the device id before it goes
 * into each request.
 */
using System.Threading.Tasks;
using AudialsComponents.AudialsServerAPI;
using jData.media;

namespace MediaManager.API
{
    static class AudialsApiHelper
    {
        static public Task<Index> GetIndexAsync(string deviceId)
        {
            return UserMediaAPI.getIndexAsync(System.Web.HttpUtility.UrlEncode(deviceId));
        }

        static public UploadIndexResponse UploadIndex(string deviceId, Index index, bool full)
        {
            // Sends synchronously, and the result is null when the response is not an
            // UploadIndexResponse.
            return UserMediaAPI.uploadIndex(System.Web.HttpUtility.UrlEncode(deviceId), index, full).Request() as UploadIndexResponse;
        }

        static public async Task<UploadIndexResponse> UploadIndexAsync(string deviceId, Index index, bool full)
        {
            // The response is awaited as dynamic and then converted with as, so a response of any
            // other type also yields null.
            dynamic response = await UserMediaAPI.uploadIndex(System.Web.HttpUtility.UrlEncode(deviceId), index, full).RequestAsync();
            return response as UploadIndexResponse;
        }

        static public Task RefreshIndexAsync(string deviceId)
        {
            return UserMediaAPI.refreshIndex(System.Web.HttpUtility.UrlEncode(deviceId)).RequestAsync();
        }
    }
}
