/*
 * Persists a named book of songs as a SQLite row whose membership is a comma-separated id string
 * in SongIds. SongsId parses that string into a fresh list on every read and writes it back on
 * every assignment. So each add or remove reads the list, changes the copy and assigns it again.
 * GetBookSongs turns the ids into Song objects from a caller-supplied list.
 */
using System.Collections.Generic;
using SQLite;
using System.Linq;
using System;
using Newtonsoft.Json;

namespace SongTextBook.Model
{
    public class Book
    {
        /// <summary>
        /// Starts at -1 rather than 0 until a key is assigned.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } = -1;
        [NotNull]
        public string Name { get; set; }
        public string SongIds { get; set; }

        /// <summary>
        /// Not stored as a column; SongIds is the stored form, e.g. "3,7" reads as [3, 7] and
        /// int.Parse throws on any non-numeric part.
        /// </summary>
        [Ignore]
        public List<int> SongsId
        {
            get
            {
                if (String.IsNullOrEmpty(SongIds))
                    return new List<int>();

                return SongIds.Split(',').Select(s => int.Parse(s)).ToList<int>();
            }
            // An empty list joins to "", which the getter reads back as an empty list.
            set { SongIds = String.Join(",", value); }
        }

        public Book()
        {
            // Goes through the setter, so a new book has SongIds set to "" instead of null.
            SongsId = new List<int>();
        }

        public void AddSong(Song song)
        {
            if (!SongsId.Contains(song.Id))
            {
                // The getter returns a new list, so the Add only sticks after the assignment below
                // rewrites SongIds.
                var ids = SongsId;
                ids.Add(song.Id);
                SongsId = ids;
            }
        }

        public void AddSongs(List<Song> songs)
        {
            // Null or empty input leaves the book unchanged.
            if (songs == null) return;
            if (!songs.Any()) return;

            foreach (var s in songs)
            {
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

            // Contains keeps ids unique, so Remove deletes the only occurrence.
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


        public List<Song> GetBookSongs(List<Song> AllSongs)
        {
            var BookSongs = new List<Song>();
            // Result follows stored id order; ids with no matching song in AllSongs are skipped.
            foreach (var songid in SongsId)
            {
                var song = AllSongs.FirstOrDefault(s => s.Id == songid);
                if (song != null)
                    BookSongs.Add(song);
            }

            return BookSongs;
        }

       

    }
}
