using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Model;

namespace SongTextBook.DataStore
{
    public class BookDataStore : DataStore<Book>, IBookDataStore
    {
        public BookDataStore(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }

        protected override int GetId(Book entity) => entity.Id;

        /// <summary>
        /// A book can be saved when it has a name that no other book has.
        /// </summary>
        public override async Task<bool> CanSaveAsync(Book entity) =>
            !string.IsNullOrEmpty(entity.Name) && await Connection.Table<Book>().Where(s => s.Name == entity.Name && s.Id != entity.Id).CountAsync() == 0;

        public Task<Book> LoadFromNameAsync(string name) => Connection.Table<Book>().Where(s => s.Name == name).FirstOrDefaultAsync();
    }
}
