/*
 * Static helpers for the song book app. They cover chord naming and transposition in bracketed
 * chord text, grouping and filtering of Song lists, file format checks, file I/O through
 * XamStorage, and linking imported songs to books and sets in the data stores. Transpose splits
 * each line at '[' and ']' and passes every chord first through ChordMapping, which rewrites flat
 * and German spellings to sharps, then through GetTransposedKey, which moves the root along the
 * twelve-name list from GetChords. GetSongText reads a ChordPro-style file, drops its metadata
 * directives and turns chorus directives into the ChorusStart and ChorusEnd tags declared here.
 * The only state is the public static fields, and any caller can change them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;
using XamStorage;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.IO;
using System.IO.Compression;

namespace SongTextBook.Helpers
{
	/// <summary>
	/// Every member is static, and GetSelectedSongs and IsDef can also be called as extension
	/// methods.
	/// </summary>
	public static class Common
	{

		public static int LittleMaxSongs = 10;
		public static int LittleMaxBooks = 3;
		public static int LittleMaxSets = 3;
		public static string SongListForExportParameterKey = "SongListForExport";

		#region Textversion Strings and Color variables
		/// <summary>
		/// These brace pairs mark where a section starts and ends inside song text. GetSongText
		/// writes ChorusStart and ChorusEnd in place of the ChordPro chorus directives it reads.
		/// </summary>
		public static string VerseStart = "{VERSE:}";
		public static string VerseEnd = "{:VERSE}";
		public static string ChorusStart = "{CHORUS:}";
		public static string ChorusEnd = "{:CHORUS}";
		/// <summary>
		/// Section labels in long and short form, each ending with a colon, as they appear on a
		/// line of song text such as "INTRO:" in the sample song.
		/// </summary>
		public static string IntroTxt = "INTRO:";
		public static string VerseTxt = "VERSE:";
		public static string ChorusTxt = "CHORUS:";
		public static string RefrainTxt = "REFRAIN:";
		public static string SoloTxt = "SOLO:";
		public static string BridgeTxt = "BRIDGE:";
		public static string BrakeDownTxt = "BRAKE DOWN:";
		public static string OutorTxt = "OUTOR:";
		public static string IntroShortTxt = "INT:";
		public static string VerseShortTxt = "VRS:";
		public static string ChorusShortTxt = "CHR:";
		public static string RefrainShortTxt = "REF:";
		public static string BridgeShortTxt = "BRG:";
		public static string BrakeDownShortTxt = "BRDW:";
		public static string OutorShortTxt = "OUT:";
		public static string TimeTxt = "{TIME:";

		/// <summary>
		/// Section colors as System.Drawing colors. ConvertToHex turns one into a "#RRGGBB" string,
		/// so DodgerBlue (30, 144, 255) gives "#1E90FF".
		/// </summary>
		public static System.Drawing.Color IntroColor = System.Drawing.Color.LightGreen;
		public static System.Drawing.Color VerseColor = System.Drawing.Color.DodgerBlue;
		public static System.Drawing.Color ChorusColor = System.Drawing.Color.Gold;
		public static System.Drawing.Color BridgeColor = System.Drawing.Color.LightCoral;
		public static System.Drawing.Color BreakDownColor = System.Drawing.Color.DarkCyan;
		public static System.Drawing.Color OutorColor = System.Drawing.Color.LightBlue;

		#endregion

		#region Chord management
		/// <summary>
		/// Only the start of the chord is rewritten and the rest stays, for example "Dbm7" becomes
		/// "C#m7". A written B means B flat only in the H notation. A chord that matches no branch
		/// is returned as it is.
		/// </summary>
		public static string ChordMapping(string chord, bool useAisInsteadOfBb = false, bool useHInsteadOfB = false)
		{
			string transposedChord = "";
			// Each prefix is tested in lower case but the rest of the chord is cut from the
			// original, so "dbm7" gives "C#m7". Three-letter German forms such as "des" and "ges"
			// drop three characters. "es" and "as" skip "esus" and "asus", so "Esus4" and "Asus2"
			// stay as they are and are not read as E flat or A flat. A bare "B" is rewritten only
			// in H notation, where "Bm" gives "Bbm", or "A#m" when useAisInsteadOfBb is set.
			if (chord.ToLower().StartsWith("db"))
				transposedChord = "C#" + chord.Substring(2);
			else if (chord.ToLower().StartsWith("des"))
				transposedChord = "C#" + chord.Substring(3);
			else if (chord.ToLower().StartsWith("eb"))
				transposedChord = "D#" + chord.Substring(2);
			else if (chord.ToLower().StartsWith("es") && !chord.ToLower().StartsWith("esus"))
				transposedChord = "D#" + chord.Substring(2);
			else if (chord.ToLower().StartsWith("gb"))
				transposedChord = "F#" + chord.Substring(2);
			else if (chord.ToLower().StartsWith("ges"))
				transposedChord = "F#" + chord.Substring(3);
			else if (chord.ToLower().StartsWith("ab"))
				transposedChord = "G#" + chord.Substring(2);
			else if (chord.ToLower().StartsWith("as") && !chord.ToLower().StartsWith("asus"))
				transposedChord = "G#" + chord.Substring(2);
			else if (chord.ToLower().StartsWith("bb"))
				transposedChord = (useAisInsteadOfBb == true ? "A#" : "Bb") + chord.Substring(2);
			else if (useHInsteadOfB && chord.ToLower().StartsWith("b"))
				transposedChord = (useAisInsteadOfBb == true ? "A#" : "Bb") + chord.Substring(1);
			else
				transposedChord = chord;

			return transposedChord;
		}

		/// <summary>
		/// The list runs from C in twelve semitone steps, so an entry's index is its distance above
		/// C: D is 2 and the last is 11. With withEmpty a leading "" moves every index up by one,
		/// so Transpose asks for the list without it before it looks up roots.
		/// </summary>
		public static List<string> GetChords(bool useAisInsteadOfBb = false, bool useHInsteadOfB = false, bool withEmpty = false)
		{
			if (withEmpty == true)
			{
				return new List<string> { "", "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", (useAisInsteadOfBb == true ? "A#" : "Bb"), (useHInsteadOfB == true ? "H" : "B") };
			}
			else
			{
				return new List<string> { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", (useAisInsteadOfBb == true ? "A#" : "Bb"), (useHInsteadOfB == true ? "H" : "B") };

			}
		}

		/// <summary>
		/// Minor names in the same semitone order as GetChords, each with "m" added. The same
		/// withEmpty and naming flags apply.
		/// </summary>
		public static List<string> GetChordsInMol(bool useAisInsteadOfBb = false, bool useHInsteadOfB = false, bool withEmpty = false)
		{
			if (withEmpty == true)
			{
				return new List<string> { "", "Cm", "C#m", "Dm", "D#m", "Em", "Fm", "F#m", "Gm", "G#m", "Am", (useAisInsteadOfBb == true ? "A#m" : "Bbm"), (useHInsteadOfB == true ? "Hm" : "Bm") };
			}
			else
			{
				return new List<string> { "Cm", "C#m", "Dm", "D#m", "Em", "Fm", "F#m", "Gm", "G#m", "Am", (useAisInsteadOfBb == true ? "A#m" : "Bbm"), (useHInsteadOfB == true ? "Hm" : "Bm") };
			}
		}


		/// <summary>
		/// Songs are collected group by group in list order. A null or empty list gives an empty
		/// new list, never null.
		/// </summary>
		public static List<SongTextBook.Model.Song> GetSelectedSongs(this List<Grouping<string, SongTextBook.Model.Song>> groupedSongs)
		{
			var allSelectedSongs = new List<SongTextBook.Model.Song>();
			if (groupedSongs != null && groupedSongs.Any())
			{
				groupedSongs.ForEach(group =>
				{
					group.Where(song => song.IsSelected).ForEach(s => allSelectedSongs.Add(s));
				});
			}

			return allSelectedSongs;
		}

		/// <summary>
		/// The match is a case-insensitive substring test on Name or Artist, and songs with both
		/// empty are always left out. An empty filter keeps every other song. A null filter throws
		/// on ToLower.
		/// </summary>
		public static List<SongTextBook.Model.Song> GetFilteredSongsByNameOrArtist(List<SongTextBook.Model.Song> songs, string filter)
		{
			return songs.Where(song => (!string.IsNullOrEmpty(song.Name) && song.Name.ToLower().Contains(filter.ToLower())) || (!string.IsNullOrEmpty(song.Artist) && song.Artist.ToLower().Contains(filter.ToLower())) ).ToList();
		}

		/// <summary>
		/// The complement of GetSelectedSongs, with the same null and empty handling.
		/// </summary>
		public static List<SongTextBook.Model.Song> GetNotSelectedSongs(List<Grouping<string, SongTextBook.Model.Song>> groupedSongs)
		{
			var notSelectedSongs = new List<SongTextBook.Model.Song>();
			if (groupedSongs != null && groupedSongs.Any())
			{
				groupedSongs.ForEach(group =>
				{
					group.Where(song => !song.IsSelected).ForEach(s => notSelectedSongs.Add(s));
				});
			}

			return notSelectedSongs;
		}

		/// <summary>
		/// Flattens every group into one list, keeping group order and the order within each group.
		/// </summary>
		public static List<SongTextBook.Model.Song> GetSongList(List<Grouping<string, SongTextBook.Model.Song>> groupedSongs)
		{
			var allSongs = new List<SongTextBook.Model.Song>();
			if (groupedSongs != null && groupedSongs.Any())
			{
				groupedSongs.ForEach(group =>
				{
					group.ForEach(s => allSongs.Add(s));
				});
			}

			return allSongs;
		}

		public static ObservableCollection<Grouping<string, Song>> GetObservableGroupedSongs(List<Song> songList)
		{
			var observableListOfGroupedSongs = new ObservableCollection<Grouping<string, SongTextBook.Model.Song>>();
			if (songList == null || songList.Count == 0)
			{
				return observableListOfGroupedSongs;
			}

			// Sorts the caller's list in place by name, ignoring case, before grouping. GroupBy
			// keeps that order inside each group and orders the groups by where their AbcKey first
			// occurs in the sorted list.
			songList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase));

			if (songList != null && songList.Any())

				observableListOfGroupedSongs = new ObservableCollection<Grouping<string, SongTextBook.Model.Song>>(songList.GroupBy(song => song.AbcKey).Select(songkey => new Grouping<string, SongTextBook.Model.Song>(songkey.Key, songkey)));

			return observableListOfGroupedSongs;
		}

		public static IEnumerable<Grouping<string, Song>> GetGroupedSongs(List<Song> songs)
		{
			// The sort runs at once and changes the caller's list, but the grouping is deferred
			// until the result is enumerated. A null list throws here, unlike
			// GetObservableGroupedSongs.
			songs.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase));
			return songs.GroupBy(song => song.AbcKey).Select(songkey => new Grouping<string, SongTextBook.Model.Song>(songkey.Key, songkey));
		}

		public static string ConvertToHex(System.Drawing.Color color)
		{
			return ConvertToHex(color.R, color.G, color.B);
		}

		public static string ConvertToHex(double red, double green, double blue)
		{
			// Get the hex values.
			string rHex = ((int)red).ToString("X2");
			// Each channel is cut to an int and written as two upper-case hex digits with "X2", so
			// (255, 128.9, 0) gives "#FF8000". Channels are expected to lie in 0 to 255, so each
			// gives exactly two digits.
			string gHex = ((int)green).ToString("X2");
			string bHex = ((int)blue).ToString("X2");

			// Return the result.
			return "#" + rHex + gHex + bHex;
		}
		#endregion

		#region Helper Methods
		public static string GetTransposedKey(string chord, int transpose, List<string> chordsList)
		{
			if (chord == null)
				return "";

			// The root is the longest key in the list that the chord begins with, and the rest,
			// such as "7", "m7" or "sus4", stays. A text with no key at its start, or more than a
			// chord's suffix after it, is no chord and gives null.
			var root = chordsList.Where(c => chord.StartsWith(c)).OrderByDescending(c => c.Length).FirstOrDefault();
			// The suffix pattern allows only quality words, digits and the signs #, b, +, (, ) and
			// -. So "Am7" passes with root "A" and suffix "m7", while a word such as "Asterisk"
			// has root "A" and fails, giving null.
			if (root == null || !Regex.IsMatch(chord.Substring(root.Length), @"^(maj|min|dim|aug|sus|add|m|M|[0-9#b+()-])*$"))
				return null;
			// Wrapping once by 12 assumes the list holds exactly twelve names and transpose lies
			// within -12 to 12. For example "A" (index 9) moved up 5 gives 14, wraps to 2 and
			// returns "D". "C#m" moved down 2 gives -1, wraps to 11 and returns "Bm" (or "Hm").
			int currentPos = chordsList.IndexOf(root) + transpose;
			if (currentPos < 0)
				currentPos += 12;
			else if (currentPos > 11)
				currentPos -= 12;

			return chordsList[currentPos] + chord.Substring(root.Length);
		}

		public static string UpperText(string songText)
		{
			try
			{
				string txtPart ="";
				// Without both bracket signs the whole text is upper-cased. Otherwise only lyrics
				// are upper-cased and chord names inside brackets keep their case, so "[Am]la"
				// becomes "[Am]LA".
				if (songText.Contains("[") && songText.Contains("]"))
				{
					// Every line, including the last, gets Environment.NewLine added back, so the
					// result ends with a line break that the input may not have.
					string[] allSubstrings = songText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
					foreach (var str in allSubstrings)
					{
						if (!str.Contains("["))
						{
							txtPart += str.ToUpper() + Environment.NewLine;
						}
						else
						{
							// Text before the first '[' has no ']' and is upper-cased whole. Empty
							// parts that come from a leading or doubled '[' are skipped.
							string[] strChordPart = str.Split('[');
							foreach (var part in strChordPart)
							{
								if (!string.IsNullOrEmpty(part))
								{
									if (part.Contains("]"))
									{
										string chord = part.Split(']')[0];
										string txt = part.Split(']')[1];
										txtPart += "[" + chord + "]" + txt.ToUpper();
									}
									else
									{
										txtPart += part.ToUpper();
									}
								}
							}
							txtPart += Environment.NewLine;
						}
					}

				}
				else
				{
					txtPart = songText.ToUpper();
				}

				return txtPart;
			}
			catch (Exception)
			{
				// Any exception during the split gives back the input unchanged.
				return songText;
			}
		}

		public static string Transpose(string songText, int transposeTo, bool useAisInsteadOfBb = false, bool useHInsteadOfB = false)
		{
			try
			{
				// Text with no bracket pair is returned as it is. The line handling matches
				// UpperText: each line is split at '[', and each part is split into chord and
				// lyric at ']'.
				if (songText.Contains("[") && songText.Contains("]"))
				{
					string[] allSubstrings = songText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
					string txtPart = "";
					foreach (var str in allSubstrings)
					{
						if (!str.Contains("["))
						{
							txtPart += str + Environment.NewLine;
						}
						else
						{
							string[] strChordPart = str.Split('[');
							foreach (var part in strChordPart)
							{
								if (!string.IsNullOrEmpty(part))
								{
									if (part.Contains("]"))
									{
										string chord = part.Split(']')[0];
										string txt = part.Split(']')[1];
										// A blank chord such as "[]" or "[ ]" is dropped together
										// with its brackets, and only the lyric after it is kept.
										if (!string.IsNullOrEmpty(chord.Trim()))
										{
											var chordsList = GetChords(useAisInsteadOfBb, useHInsteadOfB, false);
											// Flat and German spellings are first rewritten to
											// sharps, so the lookup only has to match the sharp
											// names held in the list from GetChords. A bass note
											// after "/" is moved as a chord of its own, and a text
											// that is no chord stays as it was written.
											txtPart += "[" + string.Join("/", chord.Split('/').Select(c => Common.GetTransposedKey(Common.ChordMapping(c, useAisInsteadOfBb, useHInsteadOfB), transposeTo, chordsList) ?? c)) + "]" + txt;
										}
										else
											txtPart += txt;
									}
									else
									{
										txtPart += part;
									}
								}
							}
							txtPart += Environment.NewLine;
						}
					}
					return txtPart;
				}
				else
				{
					return songText;
				}
			}
			catch (Exception)
			{
				// Any exception gives an empty string, so a caller gets nothing back rather than
				// the untransposed text.
				return "";
			}
		}

		public static bool IsEmailValid(string emailaddress)
		{
			try
			{
				Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
				Match match = regex.Match(emailaddress);
				return match.Success;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region songformat and file methods

		public static SongFormat GetSongFormat(string filename)
		{
			try
			{
				// The extension loses its dot and is parsed without regard to case, so
				// "Song.ChoPro" gives SongFormat.chopro. A null name gives others here. An empty
				// or unknown extension makes Enum.Parse throw, and the catch gives others too.
				var Extension = Path.GetExtension(filename)?.Replace(".", "");

				if (Extension == null)
				{
					return SongFormat.others;
				}

				return (SongFormat)Enum.Parse(typeof(SongFormat), Extension, true);
			}
			catch (Exception ex)
			{
				System.Console.Write(ex.Message);
				return SongFormat.others;
			}
		}

		public static bool IsFileFormatCorrect(string fileName)
		{
			// Any format except NOTALLOWD passes, including the others value that GetSongFormat
			// returns for unknown extensions.
			return GetSongFormat(fileName) != SongFormat.NOTALLOWD;
		}

		public static bool IsReadableFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return false;

			return IsReadableFile(GetSongFormat(fileName));
		}

		public static bool IsReadableFile(SongFormat songFormat)
		{
			// These are the text formats that GetSongText will open and parse.
			return songFormat == SongFormat.txt || songFormat == SongFormat.chopro || songFormat == SongFormat.chordpro || songFormat == SongFormat.crd || songFormat == SongFormat.pro || songFormat == SongFormat.cho || songFormat == SongFormat.cpm;
		}

		public static bool IsImageFile(SongFormat songFormat)
		{
			return IsImageFile(songFormat.ToString());
		}

		public static bool IsImageFile(string fileExtension)
		{
			// The comparison is exact and case-sensitive against the enum names, so "JPG" or
			// ".jpg" does not match. The SongFormat overload always passes a matching name.
			return (fileExtension == SongFormat.jpeg.ToString()
			|| fileExtension == SongFormat.jpg.ToString()
			|| fileExtension == SongFormat.HEIC.ToString()
			|| fileExtension == SongFormat.HEIF.ToString()
			|| fileExtension == SongFormat.bmp.ToString()
			|| fileExtension == SongFormat.png.ToString());
		}

		public static bool IsPdfFile(string fileExtension)
		{
			return (fileExtension == SongFormat.pdf.ToString());
		}

		public static bool IsWordFile(string fileExtension)
		{
			return (fileExtension == SongFormat.doc.ToString()
				|| fileExtension == SongFormat.docx.ToString()
				|| fileExtension == SongFormat.rtf.ToString());
		}

		public static bool IsAndroidAllowedFile(SongFormat songFormat)
		{
			return IsAndroidAllowedFile(songFormat.ToString());
		}

		public static bool IsAndroidAllowedFile(string fileExtension)
		{
			// Images, the readable text formats, doc, docx and pdf pass. rtf does not, although
			// IsWordFile accepts it.
			return IsImageFile(fileExtension)
							||
							fileExtension == SongFormat.txt.ToString()
							|| fileExtension == SongFormat.chordpro.ToString()
							|| fileExtension == SongFormat.cho.ToString()
							|| fileExtension == SongFormat.chopro.ToString()
							|| fileExtension == SongFormat.cpm.ToString()
							|| fileExtension == SongFormat.crd.ToString()
							|| fileExtension == SongFormat.pro.ToString()
							|| fileExtension == SongFormat.doc.ToString()
							|| fileExtension == SongFormat.docx.ToString()
							|| fileExtension == SongFormat.pdf.ToString()
							;
		}


		public static async Task<string> GetSongText(string fileName)
		{
			string txt = "";
			// Names that are empty or not a readable text format give an empty string without
			// touching storage.
			if (!string.IsNullOrEmpty(fileName) && IsReadableFile(fileName))
			{
				using var folder = await ((await (await FileSystem.Current.LocalStorage
					.GetFolderAsync(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))))			
					.GetFileAsync(fileName)).OpenAsync(XamStorage.FileAccess.Read));

				// The opened file stream is turned into a byte array and read into one string by
				// StreamReader.
				using (StreamReader sr = new StreamReader(new MemoryStream(folder .ToByteArray())))
				{
					string chordText = sr.ReadToEnd();
					if (!string.IsNullOrEmpty(chordText))
					{
						// Lines are split on '\n' and each is rebuilt without its '\r' and with
						// Environment.NewLine.
						string[] allStrings = chordText?.Split('\n');
						foreach (string line in allStrings)
						{
							// The directive tests are case-sensitive and look only at the start of
							// the line, so "{Title:" is kept in the text.
							if (line.StartsWith("{"))
							{
								// Metadata directives are left out of the body text. Chorus
								// markers are changed to the app's own {CHORUS:} tags, and other
								// brace lines are kept as lines of their own.
								if (!line.StartsWith("{title:") && !line.StartsWith("{artist:") && !line.StartsWith("{key:") && !line.StartsWith("{book:") && !line.StartsWith("{set:") && !line.StartsWith("{tempo:"))
								{
									if (line.StartsWith("{soc}"))
									{
										txt += line.Replace("{soc}", ChorusStart).Replace("\r","") + Environment.NewLine;
									}
									else if (line.StartsWith("{eoc}"))
									{
										txt += line.Replace("{eoc}", ChorusEnd).Replace("\r","") + Environment.NewLine;
									}
									else if (line.StartsWith("{start_of_chorus}"))
									{
										txt += line.Replace("{start_of_chorus}", ChorusStart).Replace("\r","") + Environment.NewLine;
									}
									else if (line.StartsWith("{end_of_chorus}"))
									{
										txt += line.Replace("{end_of_chorus}", ChorusEnd).Replace("\r","") + Environment.NewLine;
									}
									else
									{
										txt += line.Replace("\r", "") + Environment.NewLine;
									}
								}
							}
							else
							{
								txt += line.Replace("\r", "") + Environment.NewLine;
							}
						}
					}
				}
			}

			return txt;
		}

		/// <summary>
		/// Copies from the stream's current position to its end. The input stream is neither
		/// rewound nor disposed.
		/// </summary>
		public static byte[] GetByte(Stream input)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				input.CopyTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Opens the "ImportedFiles" folder under local storage, creating it on first use, so
		/// repeated calls return the same folder.
		/// </summary>
		public static async Task<IFolder> GetSongsFolder()
		{
			return await FileSystem.Current.LocalStorage.CreateFolderAsync("ImportedFiles", CreationCollisionOption.OpenIfExists);
		}

		public static async Task<bool> DeleteFile(string fileName)
		{
			try
			{
				var folder = await GetSongsFolder();
				// true only when the file existed and was deleted. A missing file or any exception
				// gives false.
				if (await folder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists)
				{
					var file = await folder.GetFileAsync(fileName);
					if (file != null)
					{
						await file.DeleteAsync();
						return true;
					}

					return false;
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static async Task<bool> SaveFile(byte[] fileBytes, string fileName)
		{
			try
			{
				var folder = await GetSongsFolder();
				// ReplaceExisting makes a fresh file, so no bytes of an older, longer file are
				// left after the write. A null byte array throws and gives false.
				var file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
				using (Stream outFileStream = await file.OpenAsync(XamStorage.FileAccess.ReadAndWrite))
				{
					outFileStream.Write(fileBytes, 0, fileBytes.Length);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool ExportZip(string[] filesToZip, string destinationZipFullPath)
		{
			try
			{
				// ZipFile.Open in Create mode throws if the file already exists, so an older
				// archive is deleted first.
				if (File.Exists(destinationZipFullPath))
				{
					File.Delete(destinationZipFullPath);
				}

				using (ZipArchive zip = System.IO.Compression.ZipFile.Open(destinationZipFullPath, ZipArchiveMode.Create))
				{
					foreach (string filePath in filesToZip)
					{
						// Each entry is named by the file name alone, without its folder. A
						// missing source file throws, and the method returns false.
						zip.CreateEntryFromFile(filePath, Path.GetFileName(filePath), CompressionLevel.Optimal);
					}
				}

				// Success is judged only by the archive file existing after it is closed.
				return File.Exists(destinationZipFullPath);
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// async void, so callers cannot await it or see when it ends, and the catch silently
		/// swallows every failure. The sample text uses the same directives, bracket chords and
		/// {CHORUS:} markers that GetSongText and Transpose handle.
		/// </summary>
		public static async void AddSampleFileToFolder(bool isAndroid)
		{
			try
			{
				string sampleSong = "" +
				"{title:SONG-Example}" + Environment.NewLine +
				"{artist:Artist}" + Environment.NewLine +
				"{key:C}" + Environment.NewLine +
				Environment.NewLine +
				"INTRO:" + Environment.NewLine +
				Environment.NewLine +
				"[C]This here is [F]only a simply[G]" + Environment.NewLine +
				"example[Am]of a song text " + Environment.NewLine +
				"[C]This here is [F]only a simply[G]" + Environment.NewLine +
				"example[Am]of a song text " + Environment.NewLine +
				"[C]This here is [F]only a simply[G]" + Environment.NewLine +
				"example[Am]of a song text" + Environment.NewLine +
				Environment.NewLine +
				Environment.NewLine +
				Environment.NewLine +
				"{CHORUS:}" + Environment.NewLine +
				"[C]And this here is [F]a simply[G]" + Environment.NewLine +
				"example [Am]of a refrain[C]" + Environment.NewLine +
				"[C]And this here is [F]a simply[G]" + Environment.NewLine +
				"example [Am]of a refrain[C]" + Environment.NewLine +
				"[C]And this here is [F]a simply[G]" + Environment.NewLine +
				"example [Am]of a refrain[C]" + Environment.NewLine +
				"{:CHORUS}" + Environment.NewLine +
				Environment.NewLine +
				Environment.NewLine +
				"BRIDGE:" + Environment.NewLine +
				Environment.NewLine +
				"[C] This here is [F] only a simply[G]" + Environment.NewLine +
				"example[Am]of a song text" + Environment.NewLine +
				Environment.NewLine +
				"BRAKE DOWN:" + Environment.NewLine;
				// On Android the folders go under Documents/SongTextBook, and the sample is
				// written only if SampleSong.txt is not there yet.
				if (isAndroid == true)
				{
					var documentFolder = await FileSystem.Current.DocumentsFolderAsync();

					if (await documentFolder.CheckExistsAsync(documentFolder.Path) != ExistenceCheckResult.FolderExists)
					{
						Directory.CreateDirectory(documentFolder.Path);
					}

					var folder = await documentFolder.CreateFolderAsync("SongTextBook", CreationCollisionOption.OpenIfExists);
					var importFolder = await folder.CreateFolderAsync("Import Folder", CreationCollisionOption.OpenIfExists);
					await folder.CreateFolderAsync("Export Folder", CreationCollisionOption.OpenIfExists);
					if (await importFolder.CheckExistsAsync("SampleSong.txt") != ExistenceCheckResult.FileExists)
					{
						var sampleFile = await importFolder.CreateFileAsync("SampleSong.txt", CreationCollisionOption.ReplaceExisting);
						await sampleFile.WriteAllTextAsync(sampleSong);
					}
				}
				else
				{
					// On other platforms the folders go straight under personal storage.
					// SONG-Example.txt is rewritten on every call, but only when that storage
					// folder is reported to exist.
					var importFolder = FileSystem.Current.PersonalStorage;
					if (await importFolder.CheckExistsAsync(importFolder.Path) == ExistenceCheckResult.FolderExists)
					{
						var folder = await importFolder.CreateFolderAsync("Import Folder", CreationCollisionOption.OpenIfExists);
						await importFolder.CreateFolderAsync("Export Folder", CreationCollisionOption.OpenIfExists);
						var sampleFile = await folder.CreateFileAsync("SONG-Example.txt", CreationCollisionOption.ReplaceExisting);
						await sampleFile.WriteAllTextAsync(sampleSong);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Properties
		public static bool IsNotDef(object obj, bool checkType = true)
		{
			return !IsDef(obj, checkType);
		}

		/// <summary>
		/// null is never defined. With checkType false any other object counts. Otherwise only a
		/// non-empty string, an int from 0 to int.MaxValue - 1, or a DateTime strictly between
		/// MinValue and MaxValue counts. So 0 gives true, -1 false, and a double such as 3.5 false.
		/// </summary>
		public static bool IsDef(this object obj, bool checkType = true)
		{
			if (obj == null)
			{
				return false;
			}

			if (checkType == false)
			{
				return true;
			}

			if (obj is string && obj != null && obj.ToString() != "")
			{
				return true;
			}
			else if (obj is int && obj != null && Convert.ToInt32(obj) > -1
				&& Convert.ToInt32(obj) < int.MaxValue)
			{
				return true;
			}
			else if (obj is DateTime && obj != null && Convert.ToDateTime(obj) > DateTime.MinValue
				&& Convert.ToDateTime(obj) < DateTime.MaxValue)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion

		#region persistence methods
		/// <summary>
		/// Adds each imported song to every book named in its BookNames, creating books that do not
		/// exist yet. Names are matched with exact, case-sensitive Equals.
		/// </summary>
		public static async Task UpdateBooks(List<SongTextBook.Model.Song> importedSongs, IBookDataStore BookDataStore)
		{
			if (importedSongs == null)
			{
				return;
			}

			var existedBooks = await BookDataStore.LoadAllAsync();
			foreach (var song in importedSongs)
			{
				if (song.BookNames != null && song.BookNames?.Count > 0)
				{
					foreach (var aBook in song.BookNames)
					{
						var b = existedBooks
							.FirstOrDefault(s => s.Name.Equals(aBook));

						if (b != null)
						{
							// A song whose Id is already in the book is skipped, so importing the
							// same song twice writes nothing new.
							if (!b.SongsId.Contains(song.Id))
							{
								b.AddSong(song);
								await BookDataStore.SaveOrUpdateAsync(b);
							}
						}
						else
						{
							var newBook = new Book() { Name = aBook };
							newBook.AddSong(song);
							await BookDataStore.InsertAsync(newBook);
							// The new book is not added to existedBooks by hand, so the list is
							// reloaded. Without this, a later song naming the same book would
							// insert a second book of that name.
							existedBooks = await BookDataStore.LoadAllAsync();
						}
					}
				}
			}
		}

		/// <summary>
		/// Works like UpdateBooks, but for the sets named in each song's SetNames.
		/// </summary>
		public static async Task UpdateSongSets(List<SongTextBook.Model.Song> importedSongs, ISongsSetDataStore SongsSetDataStore)
		{
			if (importedSongs == null)
			{
				return;
			}

			var allSets = await SongsSetDataStore.LoadAllAsync();
			foreach (var song in importedSongs)
			{
				if (song.SetNames != null && song.SetNames?.Count > 0)
				{
					foreach (var set in song.SetNames)
					{
						var s = allSets
							.FirstOrDefault(songsSet => songsSet.Name.Equals(set));

						if (s != null)
						{
							if (!s.SongsId.Contains(song.Id))
							{
								s.AddSong(song);
								await SongsSetDataStore.SaveOrUpdateAsync(s);
							}
						}
						else
						{
							var newSet = new SongsSet() { Name = set };
							newSet.AddSong(song);
							await SongsSetDataStore.InsertAsync(newSet);
							// Reloading after each insert lets later songs find the new set
							// instead of creating a second set with the same name.
							allSets = await SongsSetDataStore.LoadAllAsync();
						}
					}
				}
			}
		}
		#endregion
	}
}
