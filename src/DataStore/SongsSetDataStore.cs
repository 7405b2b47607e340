using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Model;

namespace SongTextBook.DataStore
{
    public class SongsSetDataStore : DataStore<SongsSet>, ISongsSetDataStore
    {
        public SongsSetDataStore(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }

        protected override int GetId(SongsSet entity) => entity.Id;

        /// <summary>
        /// A set can be saved when it has a name that no other set has.
        /// </summary>
        public override async Task<bool> CanSaveAsync(SongsSet entity) =>
            !string.IsNullOrEmpty(entity.Name) && await Connection.Table<SongsSet>().Where(s => s.Name == entity.Name && s.Id != entity.Id).CountAsync() == 0;

        public Task<SongsSet> LoadFromNameAsync(string name) => Connection.Table<SongsSet>().Where(s => s.Name == name).FirstOrDefaultAsync();
    }
}
