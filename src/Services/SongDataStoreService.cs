/*
 * Song data store on SongDataStore that passes the connection provider to its base constructor.
 */
using SongTextBook.Contracts;
using SongTextBook.DataStore;

namespace SongTextBook.Services
{
    public class SongDataStoreService : SongDataStore
    {
        public SongDataStoreService(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }
    }
}
