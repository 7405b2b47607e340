/*
 * Code-behind for a popup page that clears its BooksSelection list's selection after every tap, so
 * no row stays highlighted.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SongToBooksView : Rg.Plugins.Popup.Pages.PopupPage
	{
        private void SetListViewOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            // Setting null drops the tapped row's selection highlight.
            BooksSelection.SelectedItem = null;
        }

        public SongToBooksView()
		{
          
            InitializeComponent ();
            
            // Subscribing after InitializeComponent matters because BooksSelection is assigned
            // there.
            BooksSelection.ItemTapped += SetListViewOnItemTapped;
            
        }
    }
}
