/*
 * Stores user preferences as a SQLite row: profile fields and a language string, note-naming
 * flags, text and chord spacing and font sizes, color strings, and a flag for collapsing the menu.
 */
using SQLite;

namespace SongTextBook.Model
{
    public class UserSettings
    {
        /// <summary>
        /// Starts at -1 rather than 0 until a key is assigned.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } = -1;
        public string Name { get; set; }
        public string Email { get; set; }
        public string LanguageValue { get; set; }

        public bool UseHInsteadOfB { get; set; }
        public bool UseAisInsteadOfBb { get; set; }
        public int TextLineSpacing { get; set; }
        public int ChordSpacing { get; set; }
        public int TextFontsize { get; set; }
        public int ChordFontsize { get; set; }
        public string SongChrodColor { get; set; }
        public string SongTextColor { get; set; }
        public string SongTextViewerBgColor { get; set; }
        public bool AutoCollapseMenu { get; set; }
    }
}
