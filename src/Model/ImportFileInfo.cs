using System;
using Dropbox.Api.Files;

namespace SongTextBook.Model
{
    /// <summary>
    /// A file or folder offered for import, from the device, Dropbox or OneDrive.
    /// </summary>
    public class ImportFileInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsFolder { get; set; }
        public bool IsFile { get; set; }
        public bool IsDownloaded { get; set; }
        public string Path { get; set; }
        public string PathDisplay { get; set; }
        public Metadata MetaData { get; set; }
        public DateTime Modified { get; set; }
    }
}
