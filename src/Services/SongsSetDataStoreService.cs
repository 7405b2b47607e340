/*
 * Song set data store on SongsSetDataStore that passes the connection provider to its base
 * constructor.
 */
using SongTextBook.Contracts;
using SongTextBook.DataStore;

namespace SongTextBook.Services
{
    public class SongsSetDataStoreService : SongsSetDataStore
    {
        public SongsSetDataStoreService(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }
    }
}
