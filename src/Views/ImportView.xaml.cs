/*
 * Code-behind for a page derived from BaseView whose markup is compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportView : BaseView
    {
        public ImportView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
