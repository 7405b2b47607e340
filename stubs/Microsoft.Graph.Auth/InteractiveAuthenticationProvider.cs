// Stand-in for Microsoft.Graph.Auth: takes a token silently, else interactively, and sends it as
// the bearer token of each Graph request.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Microsoft.Graph.Auth
{
    public class InteractiveAuthenticationProvider : IAuthenticationProvider
    {
        readonly IPublicClientApplication _application;
        readonly string[] _scopes;

        public InteractiveAuthenticationProvider(IPublicClientApplication publicClientApplication, IEnumerable<string> scopes)
        {
            _application = publicClientApplication;
            _scopes = scopes.ToArray();
        }

        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            var account = (await _application.GetAccountsAsync()).FirstOrDefault();
            AuthenticationResult result;
            try
            {
                result = await _application.AcquireTokenSilent(_scopes, account).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                result = await _application.AcquireTokenInteractive(_scopes).ExecuteAsync();
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", result.AccessToken);
        }
    }
}
