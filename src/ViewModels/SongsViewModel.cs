/*
 * List item view model for songs that declares nothing of its own and passes its two callbacks
 * straight to ListItemViewModel.
 */
using SongTextBook.Model;
using Xamarin.Forms;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using Prism.Navigation;
using Acr.UserDialogs;
using XamStorage;
using static SongTextBook.Model.Enums;
using SongTextBook.Resources;
using SongTextBook.Helpers;
using DevicePlatform = Xamarin.Essentials.DevicePlatform;

namespace SongTextBook.ViewModels
{
    public class SongsViewModel : ListItemViewModel
    {
        /// <summary>
        /// The first callback is passed as the select action and the second as the click action.
        /// </summary>
        public SongsViewModel(System.Action<ListItemViewModel> selectItemAction, System.Action<ListItemViewModel> clickItemAction) : base(selectItemAction, clickItemAction)
        {
        }
    }
}
