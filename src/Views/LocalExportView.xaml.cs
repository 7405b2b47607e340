/*
 * Code-behind for a page whose local folder list drops its selection right after each pick,
 * leaving no row highlighted.
 */
namespace SongTextBook.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalExportView : BaseView
    {
        public LocalExportView()
        {
            this.InitializeComponent();

            this.LocalFolderList.ItemSelected += this.ListOfGroupedSongs_ItemSelected;
        }

        private void ListOfGroupedSongs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing re-raises ItemSelected with null; assigning null again then changes
            // nothing, so no loop follows.
            this.LocalFolderList.SelectedItem = null;
        }
    }
}
