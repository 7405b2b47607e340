// Stand-in for Plugin.FilePicker: the device's picker gives the file the host was told to pick next.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FileName { get; }
        public string FilePath { get; }
        public byte[] DataArray => File.ReadAllBytes(FilePath);
        public Stream GetStream() => File.OpenRead(FilePath);
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();

        /// <summary>Path of the file the next pick gives; null means the user cancels.</summary>
        public static string NextFile { get; set; }

        class FilePickerImplementation : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                var path = NextFile;
                NextFile = null;
                return Task.FromResult(path == null ? null : new FileData(path));
            }
        }
    }
}
