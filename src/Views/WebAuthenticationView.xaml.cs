/*
 * Code-behind whose only job is loading the view's XAML layout at construction.
 */
using Xamarin.Forms;

namespace SongTextBook.Views
{
    public partial class WebAuthenticationView : BaseView
    {
        public WebAuthenticationView()
        {
            InitializeComponent();
        }
    }
}
