using System.Threading.Tasks;
using SongTextBook.Model;
using System.Collections.Generic;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Rozhraní služby pro export písně.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Získá píseň s nastavením pro export.
        /// </summary>
        /// <returns>The song for export.</returns>
        /// <param name="song">Song.</param>
        /// <param name="books">Books.</param>
        /// <param name="sets">Sets.</param>
        Task<byte[]> GetSongForExport(Song song, List<Book> books, List<SongsSet> sets);
    }
}
