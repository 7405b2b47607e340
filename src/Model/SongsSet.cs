/*
 * Persists a named song set as a SQLite row whose membership is a comma-separated id string in
 * SongIds. SongsId parses that string into a fresh list on each read and writes it back on each
 * assignment. So each add or remove reads the list, changes the copy and assigns it again.
 * GetSetSongs resolves the ids against a supplied song list.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace SongTextBook.Model
{
    public class SongsSet
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } = -1;
        [NotNull]
        public string Name { get; set; }
        /// <summary>
        /// The constructor gives this column "" so the NotNull constraint holds for a new set.
        /// </summary>
        [NotNull]
        public string SongIds { get; set; }

        [Ignore]
        public List<int> SongsId
        {
            get
            {
                if (string.IsNullOrEmpty(SongIds))
                    return new List<int>();

                // e.g. "5,2,9" reads as [5, 2, 9]; int.Parse throws on any non-numeric part.
                return SongIds.Split(',').Select(s => int.Parse(s)).ToList<int>();
            }
            set { SongIds = string.Join(",", value); }
        }

        public SongsSet()
        {
            SongsId = new List<int>();
        }

        public void AddSong(Song song)
        {
            if (!SongsId.Contains(song.Id))
            {
                // The getter returns a new list, so the change only sticks after the assignment
                // rewrites SongIds.
                var ids = SongsId;
                ids.Add(song.Id);
                SongsId = ids;
            }
        }

        public void AddSongs(List<Song> songs)
        {
            foreach (var s in songs)
            {
                // Checking each id keeps the list free of duplicates, even within the input.
                if (!SongsId.Contains(s.Id))
                {
                    var ids = SongsId;
                    ids.Add(s.Id);
                    SongsId = ids;
                }
            }
        }

        public void RemoveSong(Song song)
        {
            if (song == null) return;

            if (SongsId.Contains(song.Id))
            {
                var ids = SongsId;
                ids.Remove(song.Id);
                SongsId = ids;
            }
        }

        public void RemoveSongs(List<Song> songs)
        {
            if (!songs.Any())
                return;

            foreach (var s in songs)
            {
                if (SongsId.Contains(s.Id))
                {
                    var ids = SongsId;
                    ids.Remove(s.Id);
                    SongsId = ids;
                }
            }
        }

        public void RemoveAllSongs()
        {
            // The setter already sets SongIds to "".
            SongsId = new List<int>();
            SongIds = "";
        }


        public List<Song> GetSetSongs(List<Song> AllSongs)
        {
            var SetSongs = new List<Song>();
            // Result follows stored id order; ids with no matching song are skipped.
            foreach (var songid in SongsId)
            {
                var song = AllSongs.FirstOrDefault(s => s.Id == songid);
                if (song != null)
                    SetSongs.Add(song);
            }

            return SetSongs;
        }
    }
}
