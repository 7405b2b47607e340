/*
 * Bundles a ListType value, a display name, an untyped Item and a sequence of songs into one
 * settable object with no logic of its own.
 */
using SongTextBook.Model;
using System;
using System.Collections.Generic;
using ItemTuple = System.Tuple<int, string, int, string, Xamarin.Forms.Color>;

namespace SongTextBook.ViewModels
{
    public class Grouped
    {
        public SongTextBook.Model.Enums.MyList ListType { get; set; }
        public string Name { get; set; }
        public object Item { get; set; }
        public IEnumerable<Song> Songs { get; set; }
    }
}
