/*
 * Generic async store contract for items of T, with bool results for add, update and delete,
 * lookup by string id or in bulk, and initialize, pull and sync steps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);

        Task<bool> UpdateItemAsync(T item);

        Task<bool> DeleteItemAsync(T item);

        Task<T> GetItemAsync(string id);

        /// <summary>
        /// forceRefresh is false when a caller omits it.
        /// </summary>
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);

        Task InitializeAsync();

        Task<bool> PullLatestAsync();

        Task<bool> SyncAsync();
    }
}
