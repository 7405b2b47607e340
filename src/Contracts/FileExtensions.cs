/*
 * Holds two extension constants, one for databases and one for song files.
 */
namespace SongTextBook.Contracts
{
    public static class FileExtensions
    {
        public const string DbExtension = ".db";

        public const string SongFileExtension = ".chopro";
    }
}
