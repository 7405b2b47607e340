/*
 * Talks to Dropbox through a client built from AccessToken, which the sign-in flow sets before
 * Login is called. Login only builds the client, so Logged reports whether a non-empty token was
 * given, not whether Dropbox accepted it. Listing and reading catch every exception, write its
 * message to the console and return null. Uploading lets its exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dropbox.Api;
using Dropbox.Api.Files;
using SongTextBook.Contracts;

namespace SongTextBook.Services.DropBoxStoreDataServices
{
    /// <summary>
    /// Dropbox access with the token the sign-in page hands back. Listing and reading give null
    /// on any error.
    /// </summary>
    public class DropBoxService : IDropBoxService
    {
        public const string AppKey = "DROPBOX_APP_KEY";
        public const string RedirectUri = "https://songtextbook.example/dropbox-authorize";

        private DropboxClient _client;

        public string AccessToken { get; set; }

        /// <summary>
        /// True once Login ran with a non-empty token; the token itself is not checked here.
        /// </summary>
        public bool Logged()
        {
            return _client != null;
        }

        public Task Login()
        {
            // An empty or null token sets the client back to null, which signs the service out.
            _client = string.IsNullOrEmpty(AccessToken) ? null : new DropboxClient(AccessToken);
            return Task.CompletedTask;
        }

        public Task<IList<Metadata>> ListFiles()
        {
            return ListFiles(string.Empty);
        }

        /// <summary>
        /// Dropbox returns a folder in pages. The loop follows the cursor until HasMore is false
        /// and joins every page into one list.
        /// </summary>
        public async Task<IList<Metadata>> ListFiles(string folder)
        {
            try
            {
                var result = await _client.Files.ListFolderAsync(folder);
                var entries = new List<Metadata>(result.Entries);
                while (result.HasMore)
                {
                    result = await _client.Files.ListFolderContinueAsync(result.Cursor);
                    entries.AddRange(result.Entries);
                }
                return entries;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public async Task<byte[]> ReadFile(string file)
        {
            try
            {
                var response = await _client.Files.DownloadAsync(file);
                return await response.GetContentAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Overwrites any existing file at that path. There is no catch here, so a failed upload,
        /// or a call with no client, throws to the caller.
        /// </summary>
        public async Task<FileMetadata> WriteFile(byte[] fileContent, string filename)
        {
            using (var stream = new MemoryStream(fileContent))
            {
                return await _client.Files.UploadAsync(filename, WriteMode.Overwrite, body: stream);
            }
        }

        public string GetAuthorizeUri()
        {
            // Asks for a token-type response. A fresh random state value is generated on each
            // call.
            return DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, AppKey, RedirectUri, Guid.NewGuid().ToString("N")).ToString();
        }
    }
}
