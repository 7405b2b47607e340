using System.IO;

namespace SongTextBook.Helpers
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the whole stream, from its start where it can seek.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            return Common.GetByte(stream);
        }
    }
}
