using SongTextBook.Model;
using System.Threading.Tasks;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Store for song sets, adding lookups by Id and by name on top of the generic data store.
    /// </summary>
    public interface ISongsSetDataStore : IDataStore<SongsSet>
    {
        /// <summary>
        /// Načte z úložiště asynchroně sadu podle Id.
        /// </summary>
        /// <returns>Sada.</returns>
        /// <param name="id">Id.</param>
        Task<SongsSet> LoadFromIdAsync(int id);

        /// <summary>
        /// Načte z úložiště asynchroně sadu podle jména.
        /// </summary>
        /// <returns>Sada.</returns>
        /// <param name="name">Jméno.</param>
        Task<SongsSet> LoadFromNameAsync(string name);
    }
}
