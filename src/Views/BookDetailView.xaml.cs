/*
 * Code-behind for a page that loads its XAML layout and clears the grouped song list's selection
 * after every item selection.
 */
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class BookDetailView : BaseView
    {
       public BookDetailView()
        {
            InitializeComponent();
            ListOfGroupedSongs.ItemSelected += ListOfGroupedSongs_ItemSelected;
        }

        private void ListOfGroupedSongs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the row highlight, so tapping the same row again
            // raises ItemSelected once more.
            ListOfGroupedSongs.SelectedItem = null;
        }
    }
}
