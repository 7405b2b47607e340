using System.Collections.Generic;
using System.Threading.Tasks;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// Generic async store for one entity type in the local SQLite database.
    /// </summary>
    public interface IDataStore<T>
    {
        /// <summary>
        /// Uloží či aktualizuje entitu.
        /// </summary>
        /// <returns>The or update async.</returns>
        /// <param name="entity">Entity.</param>
        Task SaveOrUpdateAsync(T entity);

        /// <summary>
        /// Uloží či aktualizuje entitu včetně childs.
        /// </summary>
        /// <returns>The or update async.</returns>
        /// <param name="entity">Entity.</param>
        Task SaveOrUpdateWithChildrenAsync(T entity);

        /// <summary>
        /// Načte asynchronně všechny záznamy.
        /// </summary>
        /// <returns>Seznam.</returns>
        Task<List<T>> LoadAllAsync();

        /// <summary>
        /// Načte jednu entitu podle klíče
        /// </summary>
        /// <param name="someKey">Klíč.</param>
        /// <returns>Entita.</returns>
        Task<T> LoadAsync(object someKey);

        /// <summary>
        /// Ověří, zda již entita existuje.
        /// </summary>
        /// <returns><c>true</c>, pokud existuje, jinak <c>false</c>.</returns>
        /// <param name="entity">Entita.</param>
        Task<bool> ExistsAsync(T entity);

        /// <summary>
        /// Ověří, zda lze entitu uložit.
        /// </summary>
        /// <returns>The save async.</returns>
        /// <param name="entity">Entity.</param>
        Task<bool> CanSaveAsync(T entity);

        /// <summary>
        /// Odstraní asynchronně entitu z db
        /// </summary>
        /// <param name="entity">Entita.</param>
        Task RemoveAsync(T entity);

        /// <summary>
        /// Vloží entitu asynchronně v DB.
        /// </summary>
        /// <param name="entity">entita.</param>
        Task InsertAsync(T entity);

        /// <summary>
        /// Vloží entitu asynchronně v DB včetně potomků.
        /// </summary>
        /// <param name="entity">entita.</param>
        Task InsertWithChildrenAsync(T entity);

        /// <summary>
        /// Aktualizuje entitu asynchronně v DB.
        /// </summary>
        /// <param name="entity">entita.</param>
        Task UpdateAsync(T entity);

        /// <summary>
        /// Aktualizuje entitu asynchronně v DB včetně potomků.
        /// </summary>
        /// <param name="entity">entita.</param>
        Task UpdateWithChildrenAsync(T entity);

        /// <summary>
        /// Odstraní všechny asynchronně 
        /// </summary>        
        Task RemoveAllAsync();

        /// <summary>
        /// Vrací počet záznamů asynchronně
        /// </summary>
        /// <returns>počet</returns>
        Task<int> CountAllAsync();
    }
}
