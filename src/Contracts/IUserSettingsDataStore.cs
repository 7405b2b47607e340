using SongTextBook.Model;
using System.Threading.Tasks;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// User settings store; LoadSettingsAsync selects one user's settings by user name.
    /// </summary>
    public interface IUserSettingsDataStore : IDataStore<UserSettings>
    {
        /// <summary>
        /// Načte asynchronně nastavení uživatele podle uživatelského jména.
        /// </summary>
        /// <returns>The settings async.</returns>
        /// <param name="username">Username.</param>
        Task<UserSettings> LoadSettingsAsync(string username);
    }
}
