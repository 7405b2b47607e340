/*
 * Code-behind for a build-time-compiled XAML page that adds no logic beyond BaseView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportDropBoxView : BaseView
    {
        public ImportDropBoxView()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
