/*
 * Builds the XAML-defined view and clears the list's selection after every tap, so tapped rows
 * don't stay highlighted.
 */
using SongTextBook.Resources;
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class SetsView
    {
        public SetsView()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because SetListView is created there.
            SetListView.ItemTapped += SetListViewOnItemTapped;
        }

        private void SetListViewOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            SetListView.SelectedItem = null;
        }
    }
}
