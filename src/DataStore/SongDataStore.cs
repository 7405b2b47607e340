using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Model;

namespace SongTextBook.DataStore
{
    public class SongDataStore : DataStore<Song>, ISongDataStore
    {
        public SongDataStore(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }

        protected override int GetId(Song entity) => entity.Id;

        /// <summary>
        /// A song can be saved when it has a name that no other song has.
        /// </summary>
        public override async Task<bool> CanSaveAsync(Song entity) =>
            !string.IsNullOrEmpty(entity.Name) && await Connection.Table<Song>().Where(s => s.Name == entity.Name && s.Id != entity.Id).CountAsync() == 0;

        public Task<Song> LoadFromNameAsync(string name) => Connection.Table<Song>().Where(s => s.Name == name).FirstOrDefaultAsync();
    }
}
