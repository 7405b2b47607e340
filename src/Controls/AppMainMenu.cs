/*
 * Xamarin.Forms content view that builds its layout on construction.
 */
using Xamarin.Forms;

namespace SongTextBook.Controls
{
    public partial class AppMainMenu : ContentView
    {
        public AppMainMenu()
        {
            // Creates the view's declared child elements.
            InitializeComponent();
        }
    }
}
