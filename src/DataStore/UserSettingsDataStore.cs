/*
 * Stores UserSettings rows and finds one by its Name, returning the first match or null when none
 * exists. Unlike the name checks elsewhere, CanSaveAsync accepts any settings object that is not
 * null.
 */
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Model;

namespace SongTextBook.DataStore
{
    public class UserSettingsDataStore : DataStore<UserSettings>, IUserSettingsDataStore
    {
        public UserSettingsDataStore(IConnectionProvider connectionProvider) : base(connectionProvider)
        {
        }

        protected override int GetId(UserSettings entity) => entity.Id;

        public override Task<bool> CanSaveAsync(UserSettings entity) => Task.FromResult(entity != null);

        public Task<UserSettings> LoadSettingsAsync(string username) =>
            Connection.Table<UserSettings>().Where(s => s.Name == username).FirstOrDefaultAsync();
    }
}
