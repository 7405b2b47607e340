// Stand-in for Microsoft.Identity.Client: interactive sign-in gives one local account and a token,
// silent sign-in works after it, RemoveAsync signs out. Accounts live for the process, per client id.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }
    }

    public class AuthenticationResult
    {
        public AuthenticationResult(string accessToken, IAccount account) { AccessToken = accessToken; Account = account; }
        public string AccessToken { get; }
        public IAccount Account { get; }
    }

    public class MsalUiRequiredException : Exception
    {
        public MsalUiRequiredException(string message) : base(message) { }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();
        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
        Task RemoveAsync(IAccount account);
    }

    public class PublicClientApplicationBuilder
    {
        readonly string _clientId;

        PublicClientApplicationBuilder(string clientId) { _clientId = clientId; }

        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder(clientId);

        /// <summary>
        /// This setting and WithRedirectUri below are ignored here, whereas MSAL uses the keychain
        /// group for its iOS token cache and the redirect address to finish interactive sign-in.
        /// </summary>
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup) => this;

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;

        public IPublicClientApplication Build() => new PublicClientApplication(_clientId);
    }

    class Account : IAccount
    {
        public string Username { get; set; }
        public string Token { get; set; }
    }

    class PublicClientApplication : IPublicClientApplication
    {
        static readonly ConcurrentDictionary<string, Account> Signedin = new ConcurrentDictionary<string, Account>();
        readonly string _clientId;

        public PublicClientApplication(string clientId) { _clientId = clientId; }

        public Task<IEnumerable<IAccount>> GetAccountsAsync() =>
            Task.FromResult<IEnumerable<IAccount>>(Signedin.TryGetValue(_clientId, out var a) ? new IAccount[] { a } : new IAccount[0]);

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account) =>
            new AcquireTokenSilentParameterBuilder(() =>
            {
                if (account is Account a && Signedin.TryGetValue(_clientId, out var current) && current == a)
                    return new AuthenticationResult(a.Token, a);
                throw new MsalUiRequiredException("No account is signed in.");
            });

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) =>
            new AcquireTokenInteractiveParameterBuilder(() =>
            {
                // No sign-in UI is shown and the scopes are ignored: the first call for a client
                // id makes a local account with a random token, and later calls return that same
                // account and token, which never expires.
                var a = Signedin.GetOrAdd(_clientId, _ => new Account { Username = Environment.UserName + "@local", Token = Guid.NewGuid().ToString("N") });
                return new AuthenticationResult(a.Token, a);
            });

        public Task RemoveAsync(IAccount account)
        {
            if (Signedin.TryGetValue(_clientId, out var current) && current == account)
                Signedin.TryRemove(_clientId, out _);
            return Task.CompletedTask;
        }
    }

    public class AcquireTokenSilentParameterBuilder
    {
        readonly Func<AuthenticationResult> _acquire;
        internal AcquireTokenSilentParameterBuilder(Func<AuthenticationResult> acquire) { _acquire = acquire; }
        public Task<AuthenticationResult> ExecuteAsync() => Task.Run(_acquire);
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        readonly Func<AuthenticationResult> _acquire;
        internal AcquireTokenInteractiveParameterBuilder(Func<AuthenticationResult> acquire) { _acquire = acquire; }
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;
        public Task<AuthenticationResult> ExecuteAsync() => Task.Run(_acquire);
    }
}
