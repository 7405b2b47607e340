// Stand-in for Microsoft Graph's OneDrive requests: a small HTTP server on 127.0.0.1 that answers
// /me, the drive root's children, and an item, its children and its content, from a local folder.
// A request needs a bearer token.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace OneDriveStandIn
{
    public sealed class OneDriveServer : IDisposable
    {
        readonly string _root;
        readonly HttpListener _listener = new HttpListener();

        /// <summary>Serves the folder; the Graph address to use is <see cref="BaseUrl"/>.</summary>
        public OneDriveServer(string folder, int port = 0)
        {
            _root = Path.GetFullPath(folder);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://127.0.0.1:{port}/v1.0";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string BaseUrl { get; }

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: OneDriveStandIn FOLDER [PORT]");
                return 1;
            }
            using var server = new OneDriveServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine($"Serving {args[0]} as OneDrive at {server.BaseUrl}; Enter ends.");
            Console.ReadLine();
            return 0;
        }

        async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Write(context.Response, 500, new { error = ex.Message });
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            var auth = context.Request.Headers["Authorization"] ?? "";
            // Any non-empty bearer value is accepted without validation, unlike Graph, which
            // checks the token.
            if (!auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) || auth.Length <= 7)
            {
                Write(response, 401, new { error = "No token." });
                return;
            }
            var path = context.Request.RawUrl.Split('?')[0];
            if (path == "/v1.0/me")
            {
                Write(response, 200, new { id = "1", displayName = "OneDrive stand-in", givenName = "OneDrive", surname = "Stand-in", userPrincipalName = "user@onedrive.local" });
                return;
            }
            var match = Regex.Match(path, "^/v1.0/me/drive/(root|items/([^/]+))(/children|/content)?$");
            if (!match.Success)
            {
                // Error bodies here are {"error": message}, whereas Graph sends an error object
                // with code and message fields.
                Write(response, 404, new { error = "Not found." });
                return;
            }
            var relative = match.Groups[2].Success ? FromId(Uri.UnescapeDataString(match.Groups[2].Value)) : "";
            var local = Path.GetFullPath(Path.Combine(_root, relative));
            if (!local.StartsWith(_root) || !File.Exists(local) && !Directory.Exists(local))
            {
                Write(response, 404, new { error = "Not found." });
                return;
            }
            switch (match.Groups[3].Value)
            {
                case "/children":
                    // All children come in one response with no @odata.nextLink, so Graph's paging
                    // never happens here.
                    Write(response, 200, new
                    {
                        value = Directory.GetFileSystemEntries(local).OrderBy(e => e).Select(e => Item(Path.GetRelativePath(_root, e))).ToArray()
                    });
                    break;
                case "/content":
                    var bytes = File.ReadAllBytes(local);
                    response.ContentType = "application/octet-stream";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    response.Close();
                    break;
                default:
                    Write(response, 200, Item(relative));
                    break;
            }
        }

        object Item(string relative)
        {
            relative = relative == "." ? "" : relative.Replace('\\', '/');
            var local = Path.Combine(_root, relative);
            var isFolder = Directory.Exists(local);
            var parent = relative.Contains('/') ? relative.Substring(0, relative.LastIndexOf('/')) : "";
            // Ids here are the relative path in URL-safe base64 (see ToId), not Graph's opaque
            // ids, and a folder's size is 0 rather than the total size of its contents.
            return new
            {
                id = ToId(relative),
                name = relative == "" ? "root" : Path.GetFileName(relative),
                size = isFolder ? 0 : new FileInfo(local).Length,
                createdDateTime = File.GetCreationTimeUtc(local),
                lastModifiedDateTime = File.GetLastWriteTimeUtc(local),
                folder = isFolder ? new { childCount = Directory.GetFileSystemEntries(local).Length } : null,
                parentReference = relative == "" ? null : new
                {
                    id = ToId(parent),
                    name = parent == "" ? "root" : Path.GetFileName(parent),
                    path = parent == "" ? "/drive/root:" : "/drive/root:/" + parent
                }
            };
        }

        static string ToId(string relative) =>
            relative == "" ? "root" : Convert.ToBase64String(Encoding.UTF8.GetBytes(relative)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static string FromId(string id)
        {
            if (id == "root") return "";
            var base64 = id.Replace('-', '+').Replace('_', '/');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
        }

        static void Write(HttpListenerResponse response, int status, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
