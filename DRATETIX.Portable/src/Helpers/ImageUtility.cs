using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DRATETIX.Portable.Common;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace DRATETIX.Portable.Helpers
{
    public static class ImageUtility
    {
        #region CaptureImage
        /// <summary>
        /// Takes a photo into folder/name. Returns null when there is no camera or the user
        /// cancelled.
        /// </summary>
        public static async Task<MediaFile> CaptureImage(string folder, string name, int customPhotoSize, int compressionQuality)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, "No camera available ", ConstantMessages.Ok);
                    return null;
                }

                return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = folder,
                    SaveToAlbum = false,
                    Name = name,
                    CustomPhotoSize = customPhotoSize,
                    CompressionQuality = compressionQuality,
                    PhotoSize = PhotoSize.Custom,
                });
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "CaptureImage", "Error while capturing image", ex);
                return null;
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Deletes the file at path, if there is one.
        /// </summary>
        public static void Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "Delete", "Error while deleting image", ex);
            }
        }
        #endregion

        #region DownloadImageAsync
        /// <summary>
        /// Returns the bytes at uri, or null when the download fails.
        /// </summary>
        public static async Task<byte[]> DownloadImageAsync(Uri uri)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    return await client.GetByteArrayAsync(uri);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "DownloadImageAsync", "Error while downloading image", ex);
                return null;
            }
        }
        #endregion
    }
}
