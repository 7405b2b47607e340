/*
 * Code-behind view whose constructor builds its XAML-declared layout through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    public partial class ImportOneDriveView : BaseView
    {
        public ImportOneDriveView()
        {
            InitializeComponent();
        }
    }
}
