using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DRATETIX.Portable.RestClient
{
    /// <summary>
    /// Sends JSON requests to BaseUrl + the relative url (an absolute url is used as it is). The
    /// security token, args[0], goes in the "SecurityToken" request header. Only HTTP 200 counts
    /// as success; any other status throws. When the environment variable DRATETIX_API_URL is set,
    /// every request goes to its scheme, host and port, keeping the path and query built here.
    /// </summary>
    public class RestClient : IRestClient
    {
        #region PRIVATE VARIABLES

        public const string SecurityTokenHeader = "SecurityToken";
        public const string ApiUrlVariable = "DRATETIX_API_URL";

        private static readonly HttpClient httpClient = new HttpClient();

        #endregion PRIVATE VARIABLES

        #region PUBLIC PROPERTIES

        public string BaseUrl { get; set; }

        #endregion PUBLIC PROPERTIES

        #region GET

        public async Task<T> GetAsync<T>(string url, params object[] args)
        {
            var content = await GetAsync(url, args);
            return JsonConvert.DeserializeObject<T>(content);
        }

        public async Task<string> GetAsync(string url, params object[] args)
        {
            return await SendAsync(HttpMethod.Get, url, null, args);
        }

        #endregion GET

        #region DELETE

        public async Task DeleteAsync(string url, params object[] args)
        {
            await SendAsync(HttpMethod.Delete, url, null, args);
        }

        public async Task<string> DeleteAsync(string url, object payload, params object[] args)
        {
            return await SendAsync(HttpMethod.Delete, url, JsonConvert.SerializeObject(payload), args);
        }

        public async Task<TResult> DeleteAsync<TPayload, TResult>(string url, TPayload payload, params object[] args)
        {
            var content = await SendAsync(HttpMethod.Delete, url, JsonConvert.SerializeObject(payload), args);
            return JsonConvert.DeserializeObject<TResult>(content);
        }

        public async Task DeleteAsync<T>(string url, T payload, params object[] args)
        {
            await SendAsync(HttpMethod.Delete, url, JsonConvert.SerializeObject(payload), args);
        }

        #endregion DELETE

        #region POST

        public async Task<string> PostAsync(string url, object payload, params object[] args)
        {
            return await SendAsync(HttpMethod.Post, url, JsonConvert.SerializeObject(payload), args);
        }

        public async Task<TResult> PostAsync<TPayload, TResult>(string url, TPayload payload, params object[] args)
        {
            var content = await SendAsync(HttpMethod.Post, url, JsonConvert.SerializeObject(payload), args);
            return JsonConvert.DeserializeObject<TResult>(content);
        }

        public async Task PostAsync<T>(string url, T payload, params object[] args)
        {
            await SendAsync(HttpMethod.Post, url, JsonConvert.SerializeObject(payload), args);
        }

        #endregion POST

        #region PUT

        public async Task<string> PutAsync(string url, object payload, params object[] args)
        {
            return await SendAsync(HttpMethod.Put, url, JsonConvert.SerializeObject(payload), args);
        }

        public async Task PutAsync<T>(string url, T payload, params object[] args)
        {
            await SendAsync(HttpMethod.Put, url, JsonConvert.SerializeObject(payload), args);
        }

        public async Task<TResult> PutAsync<TPayload, TResult>(string url, TPayload payload, params object[] args)
        {
            var content = await SendAsync(HttpMethod.Put, url, JsonConvert.SerializeObject(payload), args);
            return JsonConvert.DeserializeObject<TResult>(content);
        }

        #endregion PUT

        #region PRIVATE METHODS

        /// <summary>
        /// Sends one request and returns the response body. Throws on any status other than 200.
        /// </summary>
        private async Task<string> SendAsync(HttpMethod method, string url, string payloadAsJson, object[] args)
        {
            using (var request = new HttpRequestMessage(method, GetRequestUri(url)))
            {
                if (payloadAsJson != null)
                {
                    request.Content = new StringContent(payloadAsJson, System.Text.Encoding.UTF8, "application/json");
                }

                var securityToken = GetSecurityToken(args);
                if (!string.IsNullOrEmpty(securityToken))
                {
                    request.Headers.TryAddWithoutValidation(SecurityTokenHeader, securityToken);
                }

                using (var response = await httpClient.SendAsync(request))
                {
                    response.EnsureSuccessStatusCodeEx();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// args[0] is the security token, either as it is or wrapped as new object[] { token }.
        /// </summary>
        private static string GetSecurityToken(object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return null;
            }
            var token = args[0];
            var wrapped = token as object[];
            if (wrapped != null)
            {
                token = wrapped.Length > 0 ? wrapped[0] : null;
            }
            return token?.ToString();
        }

        /// <summary>
        /// BaseUrl + url, or url alone when it is absolute; then, when DRATETIX_API_URL is set,
        /// its scheme, host and port with the path and query built here.
        /// </summary>
        private Uri GetRequestUri(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.Scheme.StartsWith(Uri.UriSchemeHttp))
            {
                uri = new Uri((BaseUrl ?? string.Empty) + url);
            }

            var apiUrl = Environment.GetEnvironmentVariable(ApiUrlVariable);
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                return uri;
            }

            var apiUri = new Uri(apiUrl);
            var builder = new UriBuilder(uri)
            {
                Scheme = apiUri.Scheme,
                Host = apiUri.Host,
                Port = apiUri.Port
            };
            return builder.Uri;
        }

        #endregion PRIVATE METHODS
    }
}
