// Stand-in for Dropbox.Api: the client members the app calls, working on a local folder that
// stands in for the Dropbox account, and a sign-in stand-in that answers with a token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public enum OAuthResponseType { Token, Code }

    public class OAuth2Response
    {
        public OAuth2Response(string accessToken, string state) { AccessToken = accessToken; State = state; }
        public string AccessToken { get; }
        public string State { get; }
    }

    public class AuthException : Exception
    {
        public AuthException(string message) : base(message) { }
    }

    public static class DropboxOAuth2Helper
    {
        /// <summary>Address of the stand-in sign-in page.</summary>
        public const string AuthorizeAddress = "https://www.dropbox.com/oauth2/authorize";

        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri, string state = null) =>
            new Uri($"{AuthorizeAddress}?response_type={oauthResponseType.ToString().ToLowerInvariant()}&client_id={Uri.EscapeDataString(clientId)}&redirect_uri={Uri.EscapeDataString(redirectUri)}&state={Uri.EscapeDataString(state ?? "")}");

        /// <summary>Reads the token from a redirect address: redirect#access_token=..&amp;state=..</summary>
        public static OAuth2Response ParseTokenFragment(Uri redirectedUri)
        {
            var values = redirectedUri.Fragment.TrimStart('#').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            if (!values.TryGetValue("access_token", out var token)) throw new ArgumentException("The address carries no access token.");
            values.TryGetValue("state", out var state);
            return new OAuth2Response(token, state);
        }

        /// <summary>
        /// The stand-in sign-in page: the user grants access, and the page redirects to the
        /// redirect address with a new token.
        /// </summary>
        public static Uri AnswerSignIn(Uri authorizeUri)
        {
            var query = authorizeUri.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            return new Uri($"{query["redirect_uri"]}#access_token={Guid.NewGuid():N}&token_type=bearer&state={Uri.EscapeDataString(query["state"])}");
        }
    }

    public class DropboxClient
    {
        /// <summary>
        /// The token is only checked for being empty and is otherwise ignored: every client reads
        /// and writes the same local folder, whereas Dropbox.Api sends the token with each request
        /// and the token picks the account.
        /// </summary>
        public DropboxClient(string oauth2AccessToken)
        {
            if (string.IsNullOrEmpty(oauth2AccessToken)) throw new ArgumentException("An access token is needed.");
            Files = new FilesUserRoutes();
        }

        public FilesUserRoutes Files { get; }
    }

    public interface IDownloadResponse<out TResponse>
    {
        TResponse Response { get; }
        Task<byte[]> GetContentAsByteArrayAsync();
    }
}

namespace Dropbox.Api.Files
{
    public class Metadata
    {
        public string Name { get; protected set; }
        public string PathDisplay { get; protected set; }
        public string PathLower => PathDisplay?.ToLowerInvariant();
        public virtual bool IsFolder => false;
        public virtual bool IsFile => false;
        public FileMetadata AsFile => this as FileMetadata;
    }

    public class FileMetadata : Metadata
    {
        public FileMetadata(string name, string pathDisplay, DateTime clientModified)
        {
            Name = name;
            PathDisplay = pathDisplay;
            ClientModified = clientModified;
        }

        public DateTime ClientModified { get; }
        public override bool IsFile => true;
    }

    public class FolderMetadata : Metadata
    {
        public FolderMetadata(string name, string pathDisplay)
        {
            Name = name;
            PathDisplay = pathDisplay;
        }

        public override bool IsFolder => true;
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; set; }
        public string Cursor { get; set; }
        public bool HasMore { get; set; }
    }

    public class WriteMode
    {
        public static WriteMode Overwrite { get; } = new WriteMode();
    }

    /// <summary>
    /// Paths are "" for the root or "/folder/file", case-insensitive as in Dropbox, inside the
    /// folder named by DROPBOX_STANDIN_FOLDER (default: DropboxStandIn in the personal folder).
    /// </summary>
    public class FilesUserRoutes
    {
        static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("DROPBOX_STANDIN_FOLDER");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "DropboxStandIn");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        /// <summary>
        /// The local path of a Dropbox path, matching each segment without case. As Dropbox does,
        /// it refuses a path that is not "" and does not begin with "/", and "/" for the top.
        /// </summary>
        static string Local(string dropboxPath)
        {
            if (dropboxPath == null || dropboxPath == "/" || (dropboxPath != "" && !dropboxPath.StartsWith("/")))
                throw new ArgumentException("path/malformed_path/: " + dropboxPath);
            var local = Root;
            foreach (var segment in dropboxPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = Directory.Exists(local)
                    ? Directory.GetFileSystemEntries(local).FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase))
                    : null;
                local = match ?? Path.Combine(local, segment);
            }
            return local;
        }

        static string DropboxPath(string local) => "/" + local.Substring(Root.Length).Trim('/', '\\').Replace('\\', '/');

        public Task<ListFolderResult> ListFolderAsync(string path)
        {
            var local = Local(path);
            // A missing folder gives DirectoryNotFoundException here, and so does a path that
            // names a file, where Dropbox.Api throws ApiException<ListFolderError>. The listing
            // comes back whole, with HasMore false and the path as the cursor.
            if (!Directory.Exists(local)) throw new DirectoryNotFoundException("path/not_found/: " + path);
            var entries = Directory.GetDirectories(local).Select(d => (Metadata)new FolderMetadata(Path.GetFileName(d), DropboxPath(d)))
                .Concat(Directory.GetFiles(local).Select(f => new FileMetadata(Path.GetFileName(f), DropboxPath(f), File.GetLastWriteTimeUtc(f))))
                .ToList();
            return Task.FromResult(new ListFolderResult { Entries = entries, HasMore = false, Cursor = path });
        }

        /// <summary>
        /// This always answers with no entries and HasMore false, unlike Dropbox, which continues a
        /// listing or reports the changes made since the cursor.
        /// </summary>
        public Task<ListFolderResult> ListFolderContinueAsync(string cursor) =>
            Task.FromResult(new ListFolderResult { Entries = new List<Metadata>(), HasMore = false, Cursor = cursor });

        public Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            var local = Local(path);
            // A missing file gives FileNotFoundException here rather than Dropbox.Api's
            // ApiException<DownloadError>.
            if (!File.Exists(local)) throw new FileNotFoundException("path/not_found/: " + path);
            return Task.FromResult<IDownloadResponse<FileMetadata>>(new DownloadResponse(local));
        }

        /// <summary>
        /// The write mode is ignored and an existing file is always replaced, as with Overwrite,
        /// whereas Dropbox's default Add mode would report a conflict instead.
        /// </summary>
        public async Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, Stream body = null)
        {
            var local = Local(path);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (var file = File.Create(local))
                await body.CopyToAsync(file);
            return new FileMetadata(Path.GetFileName(local), DropboxPath(local), File.GetLastWriteTimeUtc(local));
        }

        class DownloadResponse : IDownloadResponse<FileMetadata>
        {
            readonly string _local;

            public DownloadResponse(string local)
            {
                _local = local;
                Response = new FileMetadata(Path.GetFileName(local), DropboxPath(local), File.GetLastWriteTimeUtc(local));
            }

            public FileMetadata Response { get; }

            public Task<byte[]> GetContentAsByteArrayAsync() => Task.FromResult(File.ReadAllBytes(_local));
        }
    }
}
