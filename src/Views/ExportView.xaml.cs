/*
 * Code-behind for an export page whose grouped song list never keeps a selection, because each
 * pick is cleared at once.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportView : BaseView
    {       
        ViewModels.ExportViewModel vm;
        public ExportView()
        {
            InitializeComponent();
            this.ListOfGroupedSongs.ItemSelected += ListOfGroupedSongs_ItemSelected;
        }
        private void ListOfGroupedSongs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the highlight, and it lets the same row raise
            // ItemSelected again when it is tapped next.
            this.ListOfGroupedSongs.SelectedItem = null;
        }
    }
}
