/*
 * Code-behind for a page that only loads its XAML layout.
 */
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class AboutView : BaseView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
