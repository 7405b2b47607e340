/*
 * Builds a popup page from its markup and keeps it clear of system bars and the keyboard.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Enums;
namespace SongTextBook.Views
{
	public partial class BuyFullversionView : PopupPage
	{
		public BuyFullversionView()
		{
			InitializeComponent();
			HasSystemPadding = true;
			HasKeyboardOffset = true;
			// The system padding applies on every edge.
			SystemPaddingSides = PaddingSide.All;
		}
	}
}
