/*
 * Sets up the shared song editor for creating a song: shown modally with a save button and no
 * delete button, titled AddNewSong, with all editing behaviour inherited from SongEditorBaseModel.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Model;
using SongTextBook.Resources;
using SongTextBook.Services.Events;

namespace SongTextBook.ViewModels
{
    public class NewSongViewModel : SongEditorBaseModel
    {
        public override bool IsModal => true;
        public override bool IsSaveButtonVisible => true;
        public override bool IsDeleteButtonVisible => false;

        public NewSongViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.AddNewSong;
        }
    }
}
