using Xamarin.Forms;

namespace SongTextBook.Controls
{
    /// <summary>
    /// Shows a local document (PDF, Word) given by its file path.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            nameof(Uri), typeof(string), typeof(CustomWebView), null,
            propertyChanged: (bindable, value, newValue) => ((CustomWebView)bindable).Source = new UrlWebViewSource { Url = (string)newValue });

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}
