/*
 * Code-behind for a XAML view derived from BaseView, whose constructor only loads the XAML layout.
 */
using SongTextBook.Controls;
using SongTextBook.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExportDropBoxView : BaseView
	{
		public ExportDropBoxView ()
		{
			// Elements named in the XAML stay null until this call builds them.
			InitializeComponent ();
		}
	}
}
