/*
 * Code-behind for the set detail page, which builds its XAML layout and clears the song list's
 * selection after every item tap.
 */
using MovableListView;
using SongTextBook.Controls;
using SongTextBook.Converters;
using SongTextBook.ViewModels;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class SetDetailView : BaseView
    {
        public SetDetailView()
        {
            InitializeComponent();
            // Subscribes after InitializeComponent, because SetSongList exists only once the XAML
            // has been loaded.
            SetSongList.ItemTapped += SetListViewOnItemTapped;
        }

        private void SetListViewOnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            SetSongList.SelectedItem = null;
        }
    }
}
