// Replacement of the PCLStorage library (not served by NuGet): the members the project calls, on
// System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        OpenIfExists,
        ReplaceExisting,
    }

    public enum FileAccess
    {
        ReadAndWrite,
    }

    public interface IFileSystem
    {
        Task<IFolder> GetFolderFromPathAsync(string path);
        Task<IFile> GetFileFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IList<IFolder>> GetFoldersAsync();
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task DeleteAsync();
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new LocalFolder(path) : null);
        }

        public Task<IFile> GetFileFromPathAsync(string path)
        {
            return Task.FromResult<IFile>(File.Exists(path) ? new LocalFile(path) : null);
        }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public string Path { get; }

        public Task<IList<IFolder>> GetFoldersAsync()
        {
            return Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).Select(d => (IFolder)new LocalFolder(d)).ToList());
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            return Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new LocalFile(f)).ToList());
        }

        // Only OpenIfExists is called: an existing entry is opened as it is.
        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            // The option is ignored, so ReplaceExisting keeps an existing folder and its contents,
            // whereas PCLStorage deletes that folder and creates it anew.
            string path = System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        // ReplaceExisting starts the file anew; OpenIfExists keeps an existing one as it is.
        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        // The deletion runs off the caller's thread and ends with the returned task.
        public Task DeleteAsync()
        {
            return Task.Run(() => Directory.Delete(Path, true));
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            // ReadAndWrite opens the file as it is, without truncating it.
            return Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }
    }
}
