using System.Threading.Tasks;
using SongTextBook.Model;
using System.IO;
using System.Collections.Generic;

namespace SongTextBook.Contracts
{
    /// <summary>
    /// OneDrive access through Microsoft Graph.
    /// </summary>
    public interface IMicrosoftService
    {
        /// <summary>
        /// Inicializuje GraphClienta.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Returns the user who is currently signed in.
        /// </summary>
        Task<MsLogedUser> GetLoggedUser();

        /// <summary>
        /// Validace konta a nastavení výchozího obsahu.
        /// </summary>
        /// <returns>The sign in async.</returns>
        Task<MsLogedUser> OnSignInAsync();

        /// <summary>
        /// Odhlášení uživatele.
        /// </summary>
        /// <returns>The sign out async.</returns>
        Task OnSignOutAsync();

        /// <summary>
        /// Načtení souboru daného podle Id.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="fileId">File identifier.</param>
        Task<Stream> GetFile(string fileId);

        /// <summary>
        /// Načte všechny soubory z rootu OneDrive.
        /// </summary>
        /// <returns>Seznam.</returns>
        /// <param name="rootId">ID kořenového adresáře.</param>
        Task<List<OneDriveFile>> LoadFiles(string rootId = "");

        /// <summary>
        /// Načte příslušný soubor. Pokud je ID prázdné, načte se kořenový adresář.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="id">Identifier.</param>
        Task<OneDriveFile> LoadFile(string id = "");
    }
}
