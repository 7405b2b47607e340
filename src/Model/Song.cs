/*
 * Stores a song as a SQLite row and derives display values from it. Through Prism's BindableBase,
 * a change to IsSelected notifies bound views. Properties marked Ignore exist only in memory.
 * GetBookNames and GetSetNames find the song's memberships by checking this Id against each Book's
 * or SongsSet's parsed SongsId list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Prism.Mvvm;

namespace SongTextBook.Model
{
    public class Song : BindableBase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } = -1;
        [NotNull]
        public string Name { get; set; }
        public string Artist { get; set; }
        public string ChordKey { get; set; }
        public Enums.SongFormat Format { get; set; }
        public int? SongNr { get; set; }
        public bool IsMol { get; set; }
        public string SongText { get; set; }
        public string FileName { get; set; }
        public string Tempo { get; set; }
        public DateTime? Modified { get; set; }
        private bool _isSelected = false;

        [Ignore]
        public string AbcKey
        {
            get
            {
                // Uppercases the first non-blank character, e.g. "  amazing grace" gives "A"; an
                // empty or all-blank Name throws on index 0.
                return Name.TrimStart().ToCharArray()[0].ToString().ToUpper();
            }
        }
        [Ignore]
        public Song NextSong { get; set; }
        [Ignore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Stores the value, then raises PropertyChanged so bindings on IsSelected refresh.
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        [Ignore]
        public string IsSelectedImg
        {
            get
            {
                // Picks the image name from the current selection state.
                return IsSelected == false ? "unselecteddisabled.png" : "selected.png";
            }
        }
        [Ignore]
        public List<string> SetNames { get; set; }
        [Ignore]
        public List<string> BookNames { get; set; }

        public Song()
        {
            SetNames = new List<string>();
            BookNames = new List<string>();
        }

        public List<string> GetBookNames(List<Book> allBooks)
        {
            var bookNames = new List<string>();
            foreach (var b in allBooks)
            {
                // Books that share a name appear once in the result.
                if (b.SongsId.Contains(Id) && !bookNames.Contains(b.Name))
                    bookNames.Add(b.Name);
            }
            return bookNames;
        }

        public List<string> GetSetNames(List<SongsSet> allSets)
        {
            var setNames = new List<string>();
            foreach (var s in allSets)
            {
                // Sets that share a name appear once in the result.
                if (s.SongsId.Contains(Id) && !setNames.Contains(s.Name))
                    setNames.Add(s.Name);
            }
            return setNames;
        }


        public bool IsDefaultFormat()
        {
            // True when no FileName is set, whether null or empty.
            return string.IsNullOrEmpty(FileName);
        }
    }
}
