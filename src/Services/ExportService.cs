/*
 * Turns a song into bytes for export. For formats that Common.IsReadableFile accepts,
 * GetSongForExport writes ChordPro-style directive lines for title, artist, key, books and sets,
 * each ended with CRLF. It then adds the song text with its line feeds turned into CRLF and
 * encodes the whole string as UTF-8. For other formats GetSongFile returns the stored file from
 * the songs folder as it is.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Helpers;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;
using XamStorage;

namespace SongTextBook.Services
{
    public class ExportService : IExportService
    {
        /// <summary>
        /// Book and set lists may be null or empty, and then no book or set line is written.
        /// Example: name "Grace", artist "Ann", key "G" and no books or sets give
        /// "{title:Grace}\r\n{artist:Ann}\r\n{key:G}\r\n" followed by the text.
        /// </summary>
        public async Task<byte[]> GetSongForExport(Song song, System.Collections.Generic.List<Book> books, System.Collections.Generic.List<SongsSet> sets)
        {
            byte[] content;

            var songtext = "";
            if (Common.IsReadableFile(song.Format))
            {
                var title = "{title:" + song.Name + "}";
                var artist = "{artist:" + song.Artist + "}";
                var key = "";
                if (!string.IsNullOrEmpty(song.ChordKey))
                {
                    key = "{key:" + song.ChordKey + "}";
                }
                var bookString = "";
                if (books != null && books.Any())
                {
                    var bookNames = song.GetBookNames(books);
                    if (bookNames.Any())
                    {
                        // Names are joined with ';', the separator the import side splits on, so a
                        // song in books "A" and "B" gives "{book:A;B}".
                        bookString = "{book:" + string.Join(";", bookNames.ToArray()) + "}";
                    }
                }
                var setString = "";
                if (sets != null && sets.Any())
                {
                    var setNames = song.GetSetNames(sets);
                    if (setNames.Any())
                    {
                        setString = "{set:" + string.Join(";", setNames.ToArray()) + "}";
                    }
                }
                songtext = songtext + title + "\r\n";
                if (!string.IsNullOrEmpty(artist))
                {
                    songtext = songtext + artist + "\r\n";
                }
                if (!string.IsNullOrEmpty(key))
                {
                    songtext = songtext + key + "\r\n";
                }
                if (!string.IsNullOrEmpty(bookString))
                {
                    songtext = songtext + bookString + "\r\n";
                }
                if (!string.IsNullOrEmpty(setString))
                {
                    songtext = songtext + setString + "\r\n";
                }

                songtext += song.SongText.Replace("\n", "\r\n");
                content = Encoding.UTF8.GetBytes(songtext);
            }
            else
            {
                content = await GetSongFile(song);
            }
            return content;
        }

        /// <summary>
        /// Reads the file named by song.FileName from the songs folder and copies the whole stream
        /// into an array before the using declaration disposes the stream.
        /// </summary>
        private async Task<byte[]> GetSongFile(Song song)
        {
            var songsFolder = await Common.GetSongsFolder();
            var songFile = await songsFolder.GetFileAsync(song.FileName).ConfigureAwait(true);
            using var stream = await songFile.OpenAsync(FileAccess.ReadAndWrite).ConfigureAwait(true);
            return StreamExtensions.ToByteArray(stream);
        }
    }
}
