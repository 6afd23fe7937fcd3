/*
 * Declares an asynchronous HTTP-style client with a settable BaseUrl and overloaded Get, Delete,
 * Post and Put calls. Each verb comes untyped with a string result, generic with a typed result,
 * or generic with no result, and every call takes a url plus trailing params args.
 */
using System.Threading.Tasks;

namespace DRATETIX.Portable.RestClient
{
    public interface IRestClient
    {
        string BaseUrl { get; set; }

        Task<T> GetAsync<T>(string url, params object[] args);

        Task<string> GetAsync(string url, params object[] args);

        Task DeleteAsync(string url, params object[] args);

        Task<string> DeleteAsync(string url, object payload, params object[] args);

        Task<TResult> DeleteAsync<TPayload, TResult>(string url, TPayload payload, params object[] args);

        Task DeleteAsync<T>(string url, T payload, params object[] args);

        Task<string> PostAsync(string url, object payload, params object[] args);

        Task<TResult> PostAsync<TPayload, TResult>(string url, TPayload payload, params object[] args);

        /// <summary>
        /// Typed-payload overloads with no result type return a bare Task, so callers learn of
        /// completion only.
        /// </summary>
        Task PostAsync<T>(string url, T payload, params object[] args);

        Task<string> PutAsync(string url, object payload, params object[] args);

        Task PutAsync<T>(string url, T payload, params object[] args);

        Task<TResult> PutAsync<TPayload, TResult>(string url, TPayload payload, params object[] args);
    }
}
