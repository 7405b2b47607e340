using System.Collections.ObjectModel;
using SongTextBook.Model;

namespace SongTextBook.Controls
{
    /// <summary>
    /// The songs of one group, under its sort key.
    /// </summary>
    public class SongsGroupedCollection : ObservableCollection<Song>
    {
        public string SortKey { get; }

        public SongsGroupedCollection(string key)
        {
            SortKey = key;
        }
    }
}
