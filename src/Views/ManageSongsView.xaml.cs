/*
 * Code-behind for a page whose grouped song list clears each selection immediately, so no row
 * stays highlighted.
 */
using SongTextBook.Controls;
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class ManageSongsView : BaseView
    {
        public ManageSongsView()
        {
            InitializeComponent();

            ListOfGroupedSongs.ItemSelected += ListOfGroupedSongs_ItemSelected;
        }

        private void ListOfGroupedSongs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing raises ItemSelected again with a null item, which just clears once more.
            ListOfGroupedSongs.SelectedItem = null;
        }
    }
}
