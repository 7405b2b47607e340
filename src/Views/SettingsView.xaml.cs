/*
 * Code-behind for a BaseView-derived view whose XAML is compiled at build time and loaded by the
 * constructor.
 */
using SongTextBook.Helpers;
using SongTextBook.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : BaseView
    {
		public SettingsView ()
		{
			// Builds the XAML-declared elements; fields named with x:Name stay null until this
			// runs.
			InitializeComponent();
		}
	}
}
