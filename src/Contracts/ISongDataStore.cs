using System.Threading.Tasks;
using SongTextBook.Model;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Song store adding lookups by Id and by name on top of the generic data store.
    /// </summary>
    public interface ISongDataStore : IDataStore<Song>
    {
        /// <summary>
        /// Načte z úložiště asynchroně píseň podle Id.
        /// </summary>
        /// <returns>Píseň.</returns>
        /// <param name="id">Id.</param>
        Task<Song> LoadFromIdAsync(int id);

        /// <summary>
        /// Načte z úložiště asynchroně píseň podle jména.
        /// </summary>
        /// <returns>Píseň.</returns>
        /// <param name="name">Jméno.</param>
        Task<Song> LoadFromNameAsync(string name);
    }
}
