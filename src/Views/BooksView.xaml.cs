/*
 * Code-behind for a view whose list clears its selection after every item tap, so tapped rows do
 * not stay highlighted.
 */
using Prism.Events;
using SongTextBook.Services;
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class BooksView : BaseView
    {
        public BooksView()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, because that call is what assigns
            // BooksListView.
            BooksListView.ItemTapped += SetListViewOnItemTapped;
        }

        void SetListViewOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            BooksListView.SelectedItem = null;
        }
    }
}
