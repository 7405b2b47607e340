using Dropbox.Api.Files;

namespace SongTextBook.Model
{
    /// <summary>
    /// A file or folder shown as an export destination, on the device or in Dropbox.
    /// </summary>
    public class ExportFilesInfo
    {
        public string Name { get; set; }
        public bool IsFolder { get; set; }
        public bool IsFile { get; set; }
        public string Path { get; set; }
        public Metadata MetaData { get; set; }
    }
}
