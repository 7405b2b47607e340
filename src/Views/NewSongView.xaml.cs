/*
 * Code-behind for a Xamarin.Forms page deriving from BaseView, with its XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSongView : BaseView
    {
        public NewSongView()
        {
            // Builds the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
