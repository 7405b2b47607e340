using System;
using Dropbox.Api;
using Xamarin.Forms;

namespace SongTextBook.Host
{
    /// <summary>
    /// Stand-in for the platform's web view: nothing is drawn. An address is reported as loaded;
    /// the Dropbox sign-in page answers at once with its redirect, as a user who grants access.
    /// </summary>
    public static class WebViews
    {
        internal static void Watch(Element element)
        {
            if (!(element is WebView webView)) return;
            Load(webView);
            webView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName) Load(webView);
            };
        }

        static void Load(WebView webView)
        {
            if (!(webView.Source is UrlWebViewSource source) || string.IsNullOrEmpty(source.Url)) return;
            HostPlatform.Output?.Invoke("[web] " + source.Url);
            if (!source.Url.StartsWith(DropboxOAuth2Helper.AuthorizeAddress)) return;
            var redirect = DropboxOAuth2Helper.AnswerSignIn(new Uri(source.Url)).ToString();
            HostPlatform.Main.Post(() =>
                ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = redirect }, redirect)));
        }
    }
}
