/*
 * Code-behind whose constructor only loads the view's XAML-declared content.
 */
using Prism.Navigation;

namespace SongTextBook.Views
{
    public partial class LocalImportView : BaseView
    {
  public LocalImportView()
  {
   // Builds the controls declared in the paired XAML.
   InitializeComponent();
  }
    }
}
