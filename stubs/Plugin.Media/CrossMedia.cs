// Stands in for Xam.Plugin.Media: the camera takes a blank picture into the file the caller names, under local app data.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new BlankCamera();

        class BlankCamera : IMedia
        {
            // A 1x1 white PNG.
            static readonly byte[] blankPng =
            {
                0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
                0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x00, 0x00, 0x00, 0x00, 0x3A, 0x7E, 0x9B,
                0x55, 0x00, 0x00, 0x00, 0x0A, 0x49, 0x44, 0x41, 0x54, 0x78, 0x9C, 0x63, 0xF8, 0x0F, 0x00, 0x01,
                0x01, 0x01, 0x00, 0xB1, 0x38, 0xF6, 0x14, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE,
                0x42, 0x60, 0x82
            };

            public Task<bool> Initialize()
            {
                return Task.FromResult(true);
            }

            public bool IsCameraAvailable
            {
                get { return true; }
            }

            public bool IsTakePhotoSupported
            {
                get { return true; }
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), options.Directory);
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, options.Name);
                File.WriteAllBytes(path, blankPng);
                Console.WriteLine("[camera] took a blank picture into " + path);
                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}
