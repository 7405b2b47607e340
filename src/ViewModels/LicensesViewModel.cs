/*
 * Shows the software license text in a WebView built fresh on each navigation. The text comes from
 * the localized resource LicenseInfo.txt, its line breaks become HTML breaks, and it is wrapped in
 * a minimal HTML page. Links starting with http open outside the app instead of inside the view.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Resources;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    public class LicensesViewModel : BaseViewModel
    {
        public ContentView WebViewerCtrl { get; set; }

        public override bool IsModal => true;

        public LicensesViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = "Software licenses";
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A new ContentView is created on each navigation; the property change raised at the
            // end of Initialize lets the binding pick it up.
            WebViewerCtrl = new ContentView();

            Initialize();
        }

        public void Initialize()
        {
            try
            {
                // The name is built from the namespace of AppResources, e.g.
                // "SongTextBook.Resources.LicenseInfo.txt" if that namespace is
                // SongTextBook.Resources.
                string rsName = typeof(AppResources).Namespace + ".LicenseInfo.txt";

                string licenseInfo = string.Empty;

                var stream = ResourceUtils.GetLocalizedResourceStream(LocalizationService, rsName);

                // With no stream, licenseInfo stays empty and the page shows an empty div.
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        licenseInfo = reader.ReadToEnd();
                    }
                }

                // The pattern matches "\r\n", a lone "\r" or "\n", so "a\r\nb" and "a\nb" both
                // become "a<br />b".
                string textHTMLWithoutImages = $"<div>{Regex.Replace(licenseInfo, @"\r\n?|\n", "<br />")}</div>";
                
                var browser = new WebView
                {
                    
                };

                browser.Navigating += Browser_Navigating;

                var htmlSource = new HtmlWebViewSource
                {
                    Html = $@"<!DOCTYPE html>
<html>
<body>
{textHTMLWithoutImages}
</body>
</html>"
                };

                browser.Source = htmlSource;

                WebViewerCtrl.Content = browser;
            }
            catch
            {
                // ignored
            }

            // Raised even when building failed, in which case the view gets the empty ContentView.
            RaisePropertyChanged(nameof(WebViewerCtrl));
        }

        private void Browser_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // ToLower makes the test case-insensitive, and "https" also matches; such links open
            // through the device and are cancelled in the WebView, while other loads such as the
            // inline HTML source go ahead.
            if (e.Url.ToLower().StartsWith("http"))
            {
                Device.OpenUri(new Uri(e.Url));
                e.Cancel = true;

                return;
            }

            e.Cancel = false;
        }
    }
}
