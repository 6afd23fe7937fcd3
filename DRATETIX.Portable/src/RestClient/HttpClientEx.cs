/*
 * Adds extensions to HttpClient and HttpResponseMessage: a strict success check, and a DELETE call
 * that can carry a JSON body.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DRATETIX.Portable.RestClient
{
    public static class HttpClientEx
    {
        public static void EnsureSuccessStatusCodeEx(this HttpResponseMessage sender)
        {
            // Only status 200 passes. Other 2xx codes, such as 201 or 204, still throw, unlike the
            // built-in EnsureSuccessStatusCode.
            if (sender.StatusCode == HttpStatusCode.OK)
                return;
            // The thrown exception carries only the reason phrase, not the status code or the
            // body.
            throw new System.Exception(sender.ReasonPhrase);
        }

        private static async Task<HttpResponseMessage> GetHttpResponse(HttpMethod method, string url, string payloadAsJson, HttpClient httpClient)
        {
            var request = new HttpRequestMessage(method, url);
            // With a null or empty payload, the request is sent with no content and no content
            // type.
            if (!string.IsNullOrEmpty(payloadAsJson))
            {
                request.Content = new StringContent(payloadAsJson);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }

            return await httpClient.SendAsync(request);
        }

        /// <summary>
        /// Goes through GetHttpResponse because HttpClient.DeleteAsync has no overload that takes a
        /// request body.
        /// </summary>
        public static async Task<HttpResponseMessage> DeleteAsJsonAsync(this HttpClient httpClient, string url, string payloadAsJson)
        {
            return await GetHttpResponse(HttpMethod.Delete, url, payloadAsJson, httpClient);
        }
    }
}
