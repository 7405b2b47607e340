/*
 * User settings data store on UserSettingsDataStore that passes the connection provider to its
 * base constructor.
 */
using SongTextBook.Contracts;
using SongTextBook.DataStore;

namespace SongTextBook.Services
{
    public class UserSettingsDataStoreService : UserSettingsDataStore
    {
        public UserSettingsDataStoreService(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }
    }
}
