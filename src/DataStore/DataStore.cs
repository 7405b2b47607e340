using System.Collections.Generic;
using System.Threading.Tasks;
using SongTextBook.Contracts;

namespace SongTextBook.DataStore
{
    /// <summary>
    /// Generic store over the SQLite connection. The connection is read on every call, so a
    /// reopened database is used at once. A new entity has an Id below 1 and is inserted; SQLite
    /// gives it its Id.
    /// </summary>
    public abstract class DataStore<T> : IDataStore<T> where T : new()
    {
        protected readonly IConnectionProvider ConnectionProvider;

        protected DataStore(IConnectionProvider connectionProvider)
        {
            ConnectionProvider = connectionProvider;
        }

        protected SQLite.SQLiteAsyncConnection Connection => ConnectionProvider.Connection;

        protected abstract int GetId(T entity);

        public async Task SaveOrUpdateAsync(T entity)
        {
            if (GetId(entity) < 1 || !await ExistsAsync(entity))
                await InsertAsync(entity);
            else
                await UpdateAsync(entity);
        }

        public Task SaveOrUpdateWithChildrenAsync(T entity) => SaveOrUpdateAsync(entity);

        public Task<List<T>> LoadAllAsync() => Connection.Table<T>().ToListAsync();

        public Task<T> LoadAsync(object someKey) => Connection.FindAsync<T>(someKey);

        /// <summary>
        /// The entity with the Id, or null.
        /// </summary>
        public Task<T> LoadFromIdAsync(int id) => LoadAsync(id);

        public async Task<bool> ExistsAsync(T entity) => await Connection.FindAsync<T>(GetId(entity)) != null;

        public abstract Task<bool> CanSaveAsync(T entity);

        public async Task RemoveAsync(T entity)
        {
            if (entity != null)
                await Connection.DeleteAsync(entity);
        }

        public Task InsertAsync(T entity) => Connection.InsertAsync(entity);

        public Task InsertWithChildrenAsync(T entity) => InsertAsync(entity);

        public Task UpdateAsync(T entity) => Connection.UpdateAsync(entity);

        public Task UpdateWithChildrenAsync(T entity) => UpdateAsync(entity);

        public Task RemoveAllAsync() => Connection.DeleteAllAsync<T>();

        public Task<int> CountAllAsync() => Connection.Table<T>().CountAsync();
    }
}
