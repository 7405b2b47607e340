using System.Threading.Tasks;
using SongTextBook.Model;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Rozhraní služby importu písně.
    /// </summary>
    public interface IImportService
    {
        /// <summary>
        /// Uloží píseň včetně vazeb na knihy a sety.
        /// </summary>
        /// <returns>The song.</returns>
        /// <param name="songDataStore">Data store songů.</param>
        /// <param name="song">Song k uložení.</param>
        /// <param name="update">Pokud je true, načte se Song s Id z data store pro kontroly a následně se Id a SongBookId nastaví do zadaného songu a ten se uloží.</param>
        Task<Song> SaveSong(ISongDataStore songDataStore, Song song, bool update = false);

        /// <summary>
        /// Načte píseň z textu dle formátu.
        /// </summary>
        /// <returns>The song.</returns>
        /// <param name="content">Text písně.</param>
        /// <param name="format">Formát.</param>
        Song GetSong(string content, Model.Enums.SongFormat format);
    }
}
