/*
 * Signs a user in to a Microsoft account with MSAL and reads the user's profile and OneDrive files
 * through Microsoft Graph. Initialize builds the public client application, the interactive
 * authentication provider and the Graph client that the other methods use, so it must run first.
 * GetLoggedUser tries a silent token for a cached account, OnSignInAsync falls back to an
 * interactive sign-in, and RefreshUserDataAsync fetches the profile with the token. The OneDrive
 * methods map Graph drive items to OneDriveFile objects and return null on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using SongTextBook.Contracts;
using SongTextBook.Helpers;
using SongTextBook.Model;

namespace SongTextBook.Services
{
    public class MicrosoftService : IMicrosoftService
    {
        IPublicClientApplication publicClientApplication;
        private readonly string ClientID = "YOUR_CLIENT_ID";
        /// <summary>
        /// Profile reading and read access to the user's files, requested by both the silent and
        /// the interactive token calls.
        /// </summary>
        private readonly string[] Scopes = { "User.Read", "Files.Read.All" };
        /// <summary>
        /// The Graph address: the setting SONGTEXTBOOK_GRAPH_URL, else Microsoft's.
        /// </summary>
        private readonly string GraphBaseUrl = Environment.GetEnvironmentVariable("SONGTEXTBOOK_GRAPH_URL") ?? "https://graph.microsoft.com/v1.0";
        /// <summary>
        /// Profile endpoint of the signed-in user, which RefreshUserDataAsync calls with a bearer
        /// token.
        /// </summary>
        private string GraphUrl => GraphBaseUrl + "/me";
        InteractiveAuthenticationProvider authProvider;
        GraphServiceClient graphClient;

        public void Initialize()
        {
            // The keychain security group is used for the token cache on iOS, and the redirect URI
            // is where the interactive sign-in returns to the app.
            publicClientApplication = PublicClientApplicationBuilder.Create(ClientID)
                .WithIosKeychainSecurityGroup("com.microsoft.adalcache")
                .WithRedirectUri($"msauth.com.songtextbook://auth")
                .Build();
            authProvider = new InteractiveAuthenticationProvider(publicClientApplication, Scopes);
            graphClient = new GraphServiceClient(GraphBaseUrl, authProvider);
        }

        /// <summary>
        /// Uses the first cached account only. With no account, or when no silent token can be had,
        /// MSAL throws and the method returns null. A failed profile request also ends in null,
        /// because setting Token on a null user throws into the same empty catch.
        /// </summary>
        public async Task<MsLogedUser> GetLoggedUser()
        {
            MsLogedUser currentUser = null;
            try
            {
                var accounts = await publicClientApplication.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();
                AuthenticationResult authResult = await publicClientApplication
                    .AcquireTokenSilent(Scopes, firstAccount)
                    .ExecuteAsync();
                currentUser = await RefreshUserDataAsync(authResult?.AccessToken).ConfigureAwait(false);
                currentUser.Token = authResult?.AccessToken;
            }
            catch (Exception)
            {
            }

            return currentUser;
        }

        public async Task<MsLogedUser> OnSignInAsync()
        {
            // The silent path is tried first, so the interactive prompt appears only when no
            // cached account yields a token; a cancelled or failed prompt returns null.
            var currentUser = await GetLoggedUser();
            if (currentUser == null)
            {
                try
                {
                    var authResult = await publicClientApplication.AcquireTokenInteractive(Scopes).WithParentActivityOrWindow(App.ParentWindow).ExecuteAsync();
                    currentUser = await RefreshUserDataAsync(authResult?.AccessToken).ConfigureAwait(false);
                    currentUser.Token = authResult?.AccessToken;
                }
                catch (Exception)
                {
                }
            }
            return currentUser;
        }

        public async Task OnSignOutAsync()
        {
            var accounts = await publicClientApplication.GetAccountsAsync();
            try
            {
                // Removes one account at a time and re-reads the list after each removal until the
                // cache holds no account. Only errors inside the loop are swallowed, because the
                // first GetAccountsAsync call is outside the try.
                while (accounts.Any())
                {
                    await publicClientApplication.RemoveAsync(accounts.FirstOrDefault());
                    accounts = await publicClientApplication.GetAccountsAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task<MsLogedUser> RefreshUserDataAsync(string token)
        {
            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, GraphUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
            var response = await client.SendAsync(request);

            MsLogedUser currentUser = null;
            // A non-success status leaves the result null rather than throwing; otherwise the JSON
            // body is deserialized into MsLogedUser.
            if (response.IsSuccessStatusCode)
            {
                currentUser = JsonConvert.DeserializeObject<MsLogedUser>(await response.Content.ReadAsStringAsync());
            }

            return currentUser;
        }
        #region Files from onedrive

        public async Task<List<OneDriveFile>> LoadFiles(string rootId = "")
        {
            try
            {
                var fileInfos = new List<OneDriveFile>();
                // Asks Graph for up to 1000000 children in one page. Only the items of the
                // returned page are read, and no next-page request is made.
                var queryOptions = new List<QueryOption>()
                {
                    new QueryOption("top", "1000000")
                };

                IDriveItemChildrenCollectionPage filesResponse;
                // When IsDef(true) holds for rootId, the children of that item are listed,
                // otherwise those of the drive root.
                if (rootId.IsDef(true))
                {
                    filesResponse = await graphClient.Me.Drive.Items[rootId].Children
                                                           .Request(queryOptions)
                                                           .GetAsync();
                }
                else
                {
                    filesResponse = await graphClient.Me.Drive.Root.Children
                                                           .Request(queryOptions)
                                                           .GetAsync();
                }


                foreach (var item in filesResponse)
                {
                    var file = new OneDriveFile();
                    file.Id = item.Id;
                    file.Name = item.Name;
                    file.Size = item.Size;
                    file.CreatedDateTime = item.CreatedDateTime;
                    // An item counts as a folder when Graph gives it a Folder facet.
                    file.IsFolder = item.Folder != null;
                    file.ParentId = item.ParentReference?.Id;
                    file.ParentName = item.ParentReference?.Name;
                    fileInfos.Add(file);
                }

                return fileInfos;
            }
            catch (Exception)
            {
                // Null signals failure, as distinct from an empty list for an empty folder.
                return null;
            }
        }

        public async Task<OneDriveFile> LoadFile(string id = "")
        {
            try
            {
                var file = await graphClient.Me.Drive.Items[id]
                                                        .Request()
                                                        .GetAsync();
                if (file == null)
                {
                    return null;
                }
                // ParentName is "root" when the parent path is the drive root's path, the parent's
                // name otherwise, and an empty string when there is no parent reference.
                return new OneDriveFile
                {
                    Id = file.Id,
                    Name = file.Name,
                    Size = file.Size,
                    CreatedDateTime = file.CreatedDateTime,
                    IsFolder = file.Folder != null,
                    ParentId = file.ParentReference?.Id,
                    ParentName = file.ParentReference != null ? file.ParentReference.Path == "/drive/root:" ? "root" : file.ParentReference.Name : ""
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw content stream of the file from Graph, or null on any error.
        /// </summary>
        public async Task<System.IO.Stream> GetFile(string fileId)
        {
            try
            {
                return await graphClient.Me.Drive.Items[fileId]
                                                   .Content
                                                   .Request().GetAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
