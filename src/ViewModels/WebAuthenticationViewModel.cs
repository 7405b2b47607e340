using System;
using Dropbox.Api;
using Prism.Navigation;
using SongTextBook.Services.DropBoxStoreDataServices;
using SongTextBook.Services.Events;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    /// <summary>
    /// Shows a cloud's sign-in page. When the page redirects back with a token, the Dropbox
    /// service signs in with it, the page closes and LoggedToDropBox is published.
    /// </summary>
    public class WebAuthenticationViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation parameter key of the cloud to sign in to; the address comes under "url".
        /// </summary>
        public static string ParameterKey = "cloud";

        public override bool IsModal => true;

        public View MyWebView { get; set; }

        public WebAuthenticationViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (MyWebView != null || !(parameters["url"] is string url)) return;
            var webView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            webView.Navigating += OnNavigating;
            webView.Source = url;
            MyWebView = webView;
            RaisePropertyChanged(nameof(MyWebView));
        }

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.StartsWith(DropBoxService.RedirectUri, StringComparison.OrdinalIgnoreCase))
                return;
            e.Cancel = true;
            DropBox.AccessToken = DropboxOAuth2Helper.ParseTokenFragment(new Uri(e.Url)).AccessToken;
            await DropBox.Login();
            await NavigationService.GoBackAsync();
            EventAggregator.GetEvent<LoggedToDropBox>().Publish();
        }
    }
}
