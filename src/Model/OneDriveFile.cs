/*
 * Plain data for a file or folder entry: id, name, parent id and name, an IsFolder flag, and
 * timestamps and size that may be absent.
 */
using System;

namespace SongTextBook.Model
{
    public class OneDriveFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public long? Size { get; set; }
        public string ParentId { get; set; }
        public string ParentName { get; set; }
        public bool IsFolder { get; set; }
    }
}
