using System;
using System.Threading;
using System.Threading.Tasks;
using DRATETIX.Portable.Interfaces;
using Newtonsoft.Json;
using PCLStorage;
using Xamarin.Forms;

namespace DRATETIX.Portable.Helpers
{
    public class StorageHelper
    {
        #region Constructor
        public StorageHelper()
        { }
        #endregion

        #region GetDeviceScanner
        public IBleDeviceScanner GetDeviceScanner()
        {
            return DependencyService.Get<IBleDeviceScanner>();
        }
        #endregion

        #region Write support method
        /// <summary>
        /// One write at a time: a write left running in the background (such as the push token's)
        /// and one from the pages would otherwise interleave in the same file and leave it unreadable.
        /// </summary>
        static readonly SemaphoreSlim writeGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Saves prop as indented JSON in the DRATETIX folder of local storage. A blank key uses the
        /// file name "T". All failures are swallowed, so the caller cannot tell whether the write
        /// succeeded.
        /// </summary>
        public static async Task Write<T>(T prop, string key = "")
        {
            await writeGate.WaitAsync().ConfigureAwait(false);
            try
            {
                string fileName = string.IsNullOrWhiteSpace(key) ? "T" : key;
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                IFolder folder;
                if (await rootFolder.CheckExistsAsync("DRATETIX") != ExistenceCheckResult.FolderExists)
                {
                    folder = await rootFolder.CreateFolderAsync("DRATETIX", CreationCollisionOption.OpenIfExists);
                }
                else
                {
                    folder = await rootFolder.GetFolderAsync("DRATETIX");
                }

                IFile file = null;
                // An existing file is opened rather than replaced. WriteAllTextAsync then
                // overwrites its whole content.
                if (await folder.CheckExistsAsync(fileName) == ExistenceCheckResult.NotFound)
                {
                    file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    file = await folder.GetFileAsync(fileName);
                }

                string json = JsonConvert.SerializeObject(prop, Formatting.Indented);
                await file.WriteAllTextAsync(json);
            }
            catch (Exception) { }
            finally
            {
                writeGate.Release();
            }
        }
        #endregion



        #region Read support method
        /// <summary>
        /// Returns default(T), which is null for reference types, when the folder or file is
        /// missing. It returns a fresh new T() if reading or parsing throws, and it can return null
        /// if the file holds the JSON literal null.
        /// </summary>
        public static async Task<T> Read<T>(string key = "") where T : new()
        {
            var result = new T();
            try
            {
                string fileName = string.IsNullOrWhiteSpace(key) ? "T" : key;

                IFolder rootFolder = FileSystem.Current.LocalStorage;

                if (await rootFolder.CheckExistsAsync("DRATETIX") != ExistenceCheckResult.FolderExists)
                {
                    return default(T);
                }

                IFolder folder = await rootFolder.GetFolderAsync("DRATETIX");
                if (await folder.CheckExistsAsync(fileName) == ExistenceCheckResult.NotFound)
                {
                    return default(T);
                }

                var file = await folder.GetFileAsync(fileName);
                var content = await file.ReadAllTextAsync();
                result = JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception) { }
            return result;
        }

        #endregion
    }
}
