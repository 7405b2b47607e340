/*
 * Popup page compiled from XAML; its code-behind only loads the markup.
 */
using Prism.Mvvm;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesView : PopupPage
    {
        /// <summary>
        /// Builds the controls declared in the XAML.
        /// </summary>
        public LicensesView() => InitializeComponent();
    }
}
