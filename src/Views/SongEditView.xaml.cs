/*
 * Code-behind for a popup page that builds its compiled XAML, then pads its content away from
 * system areas and the keyboard.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SongEditView : PopupPage
	{
		public SongEditView()
		{
			InitializeComponent();

            this.HasSystemPadding = true;
            // Lets the popup shift its content when the on-screen keyboard appears.
            this.HasKeyboardOffset = true;
            this.SystemPaddingSides = PaddingSide.All;
        }
	}
}
