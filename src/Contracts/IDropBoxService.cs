/*
 * Declares Dropbox access: a login check, an authorize URI, and login driven by the access token.
 * Also lists folder metadata and reads or writes whole files as byte arrays.
 */
using Dropbox.Api.Files;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SongTextBook.Contracts
{
    public interface IDropBoxService
    {
        bool Logged();

        /// <summary>
        /// Token from the sign-in page; Login uses it.
        /// </summary>
        string AccessToken { get; set; }

        Task Login();
        Task<IList<Metadata>> ListFiles();

        Task<IList<Metadata>> ListFiles(string folder);

        Task<byte[]> ReadFile(string file);

        Task<FileMetadata> WriteFile(byte[] fileContent, string filename);

        string GetAuthorizeUri();
    }
}
