// Stands in for PCLStorage 1.0.x: LocalStorage is a real folder, the local application-data folder of this machine.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
    }

    public interface IFile
    {
        string Path { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();

        class LocalFileSystem : IFileSystem
        {
            // Read each time, so a test can point XDG_DATA_HOME elsewhere.
            public IFolder LocalStorage
            {
                get { return new LocalFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create)); }
            }
        }
    }

    public static class FileExtensions
    {
        public static Task WriteAllTextAsync(this IFile file, string contents)
        {
            File.WriteAllText(file.Path, contents);
            return Task.CompletedTask;
        }

        public static Task<string> ReadAllTextAsync(this IFile file)
        {
            return Task.FromResult(File.ReadAllText(file.Path));
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (Directory.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            }
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Folder not found: " + path);
            }
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
            {
                File.WriteAllText(path, string.Empty);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + path, path);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }
}
