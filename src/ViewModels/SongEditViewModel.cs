/*
 * Edit screen view model that reuses SongEditorBaseModel's loading, saving and transposing and
 * only sets its own title.
 */
using Prism.Navigation;
using SongTextBook.Resources;

namespace SongTextBook.ViewModels
{
    public class SongEditViewModel : SongEditorBaseModel
    {
        public SongEditViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.EditSong;
        }
    }
}
