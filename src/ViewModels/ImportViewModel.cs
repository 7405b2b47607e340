/*
 * Offers the song import choices: a picked file, a local folder browser, Dropbox and OneDrive,
 * while Google Drive only shows a message. Picked files are read, turned into a Song, saved over
 * any stored song with the same name, and then a ReloadSongListEvent is published. The file,
 * folder and Dropbox paths first load all stored songs and stop with a toast when
 * AppInfo.IsLittleApp is set and 10 or more songs exist. Dropbox without a login goes through
 * WebAuthenticationView. A LoggedToDropBox event, subscribed in the constructor, later opens the
 * Dropbox import view.
 */
using System;
using System.IO;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.FilePicker;
using Prism.Navigation;
using Prism.Services;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Services;
using SongTextBook.Services.Events;
using SongTextBook.Views;
using static SongTextBook.Model.Enums;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    public class ImportViewModel : BaseViewModel
    {
        /// <summary>
        /// Expression-bodied, so each read of a command property builds a new Command instance.
        /// </summary>
        public ICommand OpenFolderCommand => new Command(OpenFolder);

        public ICommand OpenFileCommand => new Command(OpenFile);

        public ICommand DropBoxCommand => new Command(LoginToDropBox);

        public ICommand OneDriveCommand => new Command(LoginToOneDriveAsync);

        public ICommand GoogleDriveCommand => new Command(LoginToGoogleDrive);

        public override bool IsModal => true;

        public ImportViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            TitleText = Resources.AppResources.ImportSongs;
            // OpenDropBox runs whenever LoggedToDropBox is published, which lets a completed
            // Dropbox login lead straight to the Dropbox import view.
            EventAggregator.GetEvent<LoggedToDropBox>().Subscribe(OpenDropBox);
        }

        private async void OpenDropBox()
        {            
            await NavigateAsync<ImportDropBoxView>();
        }

        /// <summary>
        /// Any exception anywhere in the load, pick, parse or store steps is caught below and shown
        /// only as the generic error toast.
        /// </summary>
        private async void OpenFile()
        {
            try
            {
                var allSongs = await SongDataStore.LoadAllAsync();

                // The limit is checked before the picker opens; with 9 stored songs one more
                // import is still allowed, with 10 it is refused.
                if (AppInfo.IsLittleApp && allSongs.Count >= 10)
                {
                    ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");

                    return;
                }

                var file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();

                if (file == null)
                {
                    return;
                }

                Stream stream;
                var songFormat = Helpers.Common.GetSongFormat(file.FileName);
                byte[]dataArray = null;

                // The picker result may carry the bytes itself or only a path; in the second case
                // the bytes are read from FilePath, and dataArray is kept in both branches because
                // non-text formats save those raw bytes.
                if (file.DataArray == null)
                {
                    var fileAsync = await XamStorage.FileSystem.Current.GetFileFromPathAsync(file.FilePath);
                    dataArray = await fileAsync.ReadAllBytesAsync();
                    stream = new MemoryStream(dataArray);
                }
                else
                {
                    dataArray = file.DataArray;
                    stream = new MemoryStream(file.DataArray);
                }

                Song song = null;

                // Text formats are parsed from the file content; other formats get an empty song
                // named after the file, so a file "Hymn.xyz" in such a format gives Name "Hymn"
                // and FileName "Hymn.xyz", and its bytes are stored under that file name.
                if (Helpers.Common.IsReadableFile(songFormat))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        song = Import.GetSong(reader.ReadToEnd(), songFormat);
                        song.Modified = DateTime.Now;
                    }
                }
                else
                {
                    song = Import.GetSong("", songFormat);
                    song.Name = Path.GetFileNameWithoutExtension(file.FileName);
                    song.FileName = file.FileName;
                    song.Modified = DateTime.Now;
                    await Helpers.Common.SaveFile(dataArray, song.FileName);
                }

                // A song with an empty name is dropped without any message; otherwise a stored
                // song of the same name (from the list loaded before picking) is removed first, so
                // import replaces by name.
                if (song != null && !string.IsNullOrEmpty(song.Name))
                {
                    var savedItem = allSongs.Find(s => s.Name == song.Name);

                    if (savedItem != null)
                    {
                        await SongDataStore.RemoveAsync(savedItem);
                    }

                    await SongDataStore.InsertAsync(song);
                    // Publishing lets song lists elsewhere reload and show the new entry.
                    EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
                    UserDialogs.Alert(SavedTxt);                    
                }
            }
            catch (Exception)
            {
                ShowInfo(ErrorTxt, ToastPosition.Bottom, "info.png");
            };
        }

        private async void OpenFolder()
        {
            var allSongs = await SongDataStore.LoadAllAsync();

            if (AppInfo.IsLittleApp && allSongs.Count >= 10)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");

                return;
            }

            await NavigateAsync<LocalImportView>();            
        }

        private async void LoginToDropBox()
        {
            var allSongs = await SongDataStore.LoadAllAsync();

            if (AppInfo.IsLittleApp && allSongs.Count >= 10)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");

                return;
            }

            // Without a login, the authorize URL goes under "url" and Clouds.Dropbox under
            // WebAuthenticationViewModel.ParameterKey, and this method stops there.
            if(!DropBox.Logged())
            {
                NavigationParameters parameters = new NavigationParameters();
                var url = DropBox.GetAuthorizeUri();
                parameters.Add("url", url);
                parameters.Add(WebAuthenticationViewModel.ParameterKey, Clouds.Dropbox);
                await NavigateAsync<WebAuthenticationView>(parameters);

                return;
            }

            // Already logged in, the Dropbox import view opens directly.
            OpenDropBox();
        }

        /// <summary>
        /// Neither branch starts any Google Drive import; each only shows a message.
        /// </summary>
        private void LoginToGoogleDrive()
        {
            if (AppInfo.IsLittleApp)
            {
                ShowInfo(NotInLittleVersionTxt, ToastPosition.Bottom, "info.png");

                return;
            }
            else
            {
                UserDialogs.Alert(TemporaryNotAvailableTxt);
            }
        }

        private async void LoginToOneDriveAsync()
        {
            if (AppInfo.IsLittleApp)
            {
                ShowInfo(NotInLittleVersionTxt, ToastPosition.Bottom, "info.png");

                return;
            }
            else
            {
                // The service is initialized before sign-in, and the loading dialog covers only
                // the sign-in await.
                MicrosoftService.Initialize();

                ShowLoadingDialog();
                
                var user = await MicrosoftService.OnSignInAsync();

                HideLoadingDialog();
                
                // A null user means sign-in gave no account, which ends in the error toast.
                if(user != null)
                {
                    OpenOneDriveAsync(user);
                    return;
                }

                ShowInfo(ErrorTxt, ToastPosition.Bottom, "info.png");
            }
        }

        /// <summary>
        /// The signed-in user is passed under ImportOneDriveViewModel.paramKey for the OneDrive
        /// view to read.
        /// </summary>
        private async void OpenOneDriveAsync(MsLogedUser user)
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(ImportOneDriveViewModel.paramKey, user);

            await NavigateAsync<ImportOneDriveView>(navigationParameters);
        }
    }
}
