/*
 * Reads songs from ChordPro-style text and stores them. GetSong walks the content line by line:
 * known directives fill the song's title, number, artist, key, tempo, book and set fields, chorus
 * markers become Common.ChorusStart and Common.ChorusEnd, and every other line is appended to the
 * song text. SaveSong then puts a song into the given data store and can first remove a song with
 * the same name. Both methods write exceptions to the console and return null instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Helpers;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;

namespace SongTextBook.Services
{
    public class ImportService : IImportService
    {
        private readonly ISongsSetDataStore _songsSetDataStore;

        public ImportService()
        {
        }

        /// <summary>
        /// With replace set, the first stored song whose Name equals song.Name exactly is removed
        /// before the insert, so the new song takes its place. The remove and the insert are
        /// separate awaited calls, so a failure in the insert comes after the removal has already
        /// run.
        /// </summary>
        public async Task<Song> SaveSong(ISongDataStore songDataStore, Song song, bool replace = false)
        {
            try
            {
                if (replace)
                {
                    var songs = await songDataStore.LoadAllAsync();
                    var currentSong = songs.Find(s => s.Name == song.Name);
                    await songDataStore.RemoveAsync(currentSong);
                }
                await songDataStore.InsertAsync(song);
                return song;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a song with only Format set when content is null or empty, and returns null only
        /// if an exception escapes the inner handlers.
        /// </summary>
        public Song GetSong(string content, SongFormat format)
        {
            try
            {
                var song = new Song();
                song.Format = format;
                if (!string.IsNullOrEmpty(content))
                {
                    // Lines are split on '\n'. CRLF input leaves a trailing '\r' on each line, so
                    // every branch strips '\r'.
                    var lines = content?.Split('\n');
                    // A trailing '\n' in content yields a final empty element, which adds one more
                    // newline to the song text.
                    foreach (var line in lines)
                    {
                        // The directive tests run in a fixed order, and each one matches on the
                        // start of the line only.
                        if (line.StartsWith("{"))
                        {
                            if (line.StartsWith("{title:"))
                            {
                                // Every '{', '}' and "title:" in the line is removed, not just the
                                // wrapper, and only leading whitespace is trimmed.
                                song.Name = line.Replace("{", "")
                                                .Replace("}", "")
                                                .Replace("title:", "")
                                                .Replace(Environment.NewLine, "")
                                                .Replace("\r", "")
                                                .TrimStart();
                                // The number is the text between the first and second '#', with
                                // ')' removed. Example: "Grace (#12)" splits into "Grace (" and
                                // "12)", which gives SongNr 12 while Name keeps "Grace (#12)". A
                                // non-numeric part such as "(#a)" makes int.Parse throw, and the
                                // catch logs it and leaves SongNr unchanged.
                                if (song.Name.Contains("#"))
                                {
                                    try
                                    {
                                        var num = song.Name.Split(new char[] { '#' })[1].Replace(")", "");
                                        song.SongNr = int.Parse(num);
                                    }
                                    catch (Exception e)
                                    {
                                        System.Console.WriteLine(e);
                                    }
                                }
                            }
                            else if (line.StartsWith("{artist:"))
                            {
                                try
                                {
                                    song.Artist = line.Replace("{", "")
                                                          .Replace("}", "")
                                                          .Replace("artist:", "")
                                                          .Replace(Environment.NewLine, "")
                                                          .Replace("\r", "")
                                                          .TrimStart();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine(e);
                                }
                            }
                            else if (line.StartsWith("{key:"))
                            {
                                try
                                {
                                    song.ChordKey = line.Replace("{", "")
                                                        .Replace("}", "")
                                                        .Replace("key:", "")
                                                        .Replace(Environment.NewLine, "")
                                                        .Replace("\r", "")
                                                        .TrimStart();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine(e);
                                }
                            }
                            else if (line.StartsWith("{tempo:"))
                            {
                                try
                                {
                                    // Tempo is stored as the raw string after the prefix and is
                                    // not parsed as a number.
                                    song.Tempo = line.Replace("{", "")
                                                     .Replace("}", "")
                                                     .Replace("tempo:", "")
                                                     .Replace(Environment.NewLine, "")
                                                     .Replace("\r", "")
                                                     .TrimStart();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine(e);
                                }
                            }
                            else if (line.StartsWith("{book:"))
                            {
                                try
                                {
                                    var bookNamesString = line.Replace("{", "")
                                                          .Replace("}", "")
                                                          .Replace("book:", "")
                                                          .Replace(Environment.NewLine, "")
                                                          .Replace("\r", "")
                                                          .TrimStart();
                                    // Split on ';', the separator export uses when it joins book
                                    // names, so "{book:A;B}" gives "A" and "B". Names are not
                                    // trimmed, so "A; B" keeps the space in " B".
                                    song.BookNames = bookNamesString.Split(';').ToList();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine(e);
                                }
                            }
                            else if (line.StartsWith("{set:"))
                            {
                                try
                                {
                                    var setNamesString = line.Replace("{", "")
                                                          .Replace("}", "")
                                                          .Replace("set:", "")
                                                          .Replace(Environment.NewLine, "")
                                                          .Replace("\r", "")
                                                          .TrimStart();
                                    // Set names are split on ';', as export joins them.
                                    song.SetNames = setNamesString.Split(';').ToList();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine(e);
                                }
                            }
                            else if (line.StartsWith("{soc}")) {
                                song.SongText += (line.Replace("{soc}", Common.ChorusStart).Replace("\r", "") + Environment.NewLine);
                            }
                            else if (line.StartsWith("{eoc}")) {
                                song.SongText += (line.Replace("{eoc}", Common.ChorusEnd).Replace("\r", "") + Environment.NewLine);
                            }
                            else if (line.StartsWith("{start_of_chorus}")) {
                                song.SongText += (line.Replace("{start_of_chorus}", Common.ChorusStart).Replace("\r", "") + Environment.NewLine);
                            }
                            else if (line.StartsWith("{end_of_chorus}")) {
                                song.SongText += (line.Replace("{end_of_chorus}", Common.ChorusEnd).Replace("\r", "") + Environment.NewLine);
                            }
                            else {
                                // Unrecognised directives stay in the song text as they are,
                                // braces included, with only '\r' removed.
                                song.SongText += line.Replace("\r", "") + Environment.NewLine;
                            }
                        }
                        else
                        {
                            // Lines end with Environment.NewLine, so the stored text uses the
                            // platform's line ending whatever the input used.
                            song.SongText += line.Replace("\r", "") + Environment.NewLine;
                        }
                    }
                }
                return song;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return null;
            }
        }
    }
}
