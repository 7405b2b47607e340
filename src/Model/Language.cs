/*
 * Wraps a CultureInfo and exposes its native name as Name.
 */
using System.Globalization;
namespace SongTextBook.Model
{
    public class Language
    {
        public string Name => CultureInfo.NativeName;
        public CultureInfo CultureInfo { get; set; }
    }
}
