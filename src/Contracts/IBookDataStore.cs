using System.Threading.Tasks;
using SongTextBook.Model;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Book store adding lookups by Id and by name on top of the generic data store.
    /// </summary>
    public interface IBookDataStore : IDataStore<Book>
    {
        /// <summary>
        /// Načte z úložiště asynchroně knihu podle Id.
        /// </summary>
        /// <returns>Kniha.</returns>
        /// <param name="id">Id.</param>
        Task<Book> LoadFromIdAsync(int id);

        /// <summary>
        /// Načte z úložiště asynchroně knihu podle jména.
        /// </summary>
        /// <returns>Kniha.</returns>
        /// <param name="name">Jméno.</param>
        Task<Book> LoadFromNameAsync(string name);
    }
}
