using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SongTextBook.Helpers
{
    /// <summary>
    /// A group of items under a key, as a grouped ListView shows it.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
