/*
 * Defines an Entry subclass that adds no behavior of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class MyEntry : Entry
	{
		public MyEntry ()
		{
		}
	}
}
