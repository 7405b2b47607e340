// Stand-in for XamStorage: folders and files of the platform's personal folder, over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace XamStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum FileAccess { Read, ReadAndWrite }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        IFolder PersonalStorage { get; }
        Task<IFolder> DocumentsFolderAsync();
        Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default);
        Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default);
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IList<IFolder>> GetFoldersAsync(CancellationToken cancellationToken = default);
        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default);
        Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
        Task WriteAllTextAsync(string contents);
        Task<byte[]> ReadAllBytesAsync();
    }

    /// <summary>
    /// Local, personal and documents storage are the platform's personal folder (on this machine
    /// HOME/Documents; runs and tests point HOME elsewhere).
    /// </summary>
    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        static string Personal => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

        public IFolder LocalStorage => new LocalFolder(Personal);

        public IFolder PersonalStorage => new LocalFolder(Personal);

        public Task<IFolder> DocumentsFolderAsync() => Task.FromResult<IFolder>(new LocalFolder(Personal));

        public Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default) =>
            Task.FromResult<IFolder>(Directory.Exists(path) ? new LocalFolder(path) : null);

        public Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default) =>
            Task.FromResult<IFile>(File.Exists(path) ? new LocalFile(path) : null);
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/', '\\'));

        public string Path { get; }

        string Child(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>
        /// The cancellation token is ignored and the work runs on the caller's thread. A missing
        /// folder throws from the call itself instead of faulting the returned task, as the
        /// library's async methods do, so a caller that keeps the task and awaits it later sees the
        /// exception earlier.
        /// </summary>
        public Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = Child(name);
            if (!Directory.Exists(path)) throw new DirectoryNotFoundException(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = Child(name);
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Unique(desiredName, option, Directory.Exists);
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Unique(desiredName, option, File.Exists);
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
            {
                Directory.CreateDirectory(Path);
                File.WriteAllBytes(path, new byte[0]);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        string Unique(string name, CreationCollisionOption option, Func<string, bool> exists)
        {
            var path = Child(name);
            if (!exists(path)) return path;
            if (option == CreationCollisionOption.FailIfExists) throw new IOException(path + " exists.");
            if (option != CreationCollisionOption.GenerateUniqueName) return path;
            for (int i = 2; ; i++)
            {
                var candidate = Child($"{System.IO.Path.GetFileNameWithoutExtension(name)} ({i}){System.IO.Path.GetExtension(name)}");
                if (!exists(candidate)) return candidate;
            }
        }

        /// <summary>
        /// Entries are sorted by full path with the default string comparer; the library returns
        /// them in whatever order the file system lists them.
        /// </summary>
        public Task<IList<IFolder>> GetFoldersAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).OrderBy(p => p).Select(p => (IFolder)new LocalFolder(p)).ToList());

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).OrderBy(p => p).Select(p => (IFile)new LocalFile(p)).ToList());

        public Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = Child(name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default) =>
            Task.FromResult<Stream>(fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : new FileStream(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite));

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task WriteAllTextAsync(string contents)
        {
            File.WriteAllText(Path, contents);
            return Task.CompletedTask;
        }

        public Task<byte[]> ReadAllBytesAsync() => Task.FromResult(File.ReadAllBytes(Path));
    }
}
