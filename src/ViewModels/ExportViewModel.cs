/*
 * Drives a modal screen for exporting songs. It loads every song, groups them for display and lets
 * the user filter by name or artist and toggle selection. It then picks an export target and opens
 * the matching export view with the selected songs. Each target command records its choice in
 * CurrentCloud, which ExportToCloud reads later, so a target must be chosen before exporting.
 * Dropbox login either completes at once or opens a web authentication view, and a LoggedToDropBox
 * event, when published, calls LoggedToCloud.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Services.Events;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;
using SongTextBook.Resources;
using SongTextBook.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using SongTextBook.Helpers;
using System.Collections.ObjectModel;
using SongTextBook.Services.DropBoxStoreDataServices;

namespace SongTextBook.ViewModels
{
    public class ExportViewModel : BaseViewModel
    {
        public static string ExportParameterKey = "SongListForExport";
        /// <summary>
        /// Starts as NONE, which makes ExportToCloud show the no-cloud alert until a target command
        /// runs.
        /// </summary>
        private Clouds CurrentCloud { get; set; }
        /// <summary>
        /// Auto-property with no change notification, so the UI sees updates only through
        /// RaiseAllPropertiesChanged in LoggedToCloud.
        /// </summary>
        public bool IsLoggedToCloud { get; set; }
        /// <summary>
        /// Reset to false on every navigation. SelectAllSongs copies whatever value it holds when
        /// the command runs onto each visible song.
        /// </summary>
        public bool IsSelectAll { get; set; }
        public List<Song> AllSongs { get; set; }
        public ObservableCollection<Grouping<string, Song>> SongsGrouped { get; set; }
        public ICommand SelectedAllCommand { get; set; }
        public ICommand DropBoxCommand { get; set; }
        public ICommand LocalStorageCommand { get; set; }
        public ICommand GoogleDriveCommand { get; set; }
        public ICommand OneDriveCommand { get; set; }
        public ICommand ExportToCloudCommand { get; set; }
        public override bool IsModal => true;
        public override bool ShowContentInScrollView => false;

        private Song _selectedSongItem;
        /// <summary>
        /// Each non-null assignment flips the song's IsSelected flag instead of setting it, so a
        /// second pick of the same song deselects it. Assigning null changes no flag.
        /// </summary>
        public Song SelectedSongItem
        {
            get { return _selectedSongItem; }
            set
            {
                _selectedSongItem = value;
                if (_selectedSongItem != null)
                {
                    _selectedSongItem.IsSelected = !_selectedSongItem.IsSelected;
                }
            }
        }

        private string _searchText;
        /// <summary>
        /// Every assignment rebuilds SongsGrouped, even when the text is unchanged.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                FilterSongs();
            }
        }

        public ExportViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.ExportSongs;
            AllSongs = new List<Song>();
            SongsGrouped = new ObservableCollection<Grouping<string, Song>>();
            // Lets a Dropbox login completed in another view mark this view model as logged in.
            EventAggregator.GetEvent<LoggedToDropBox>().Subscribe(LoggedToCloud);
            CurrentCloud = Clouds.NONE;

            SelectedAllCommand = new Command(SelectAllSongs);
            LocalStorageCommand = new Command(LocalStorage);
            DropBoxCommand = new Command(LoginToDropBox);
            GoogleDriveCommand = new Command(LoginToGoogleDrive);
            OneDriveCommand = new Command(LoginToOneDrive);
            ExportToCloudCommand = new Command(ExportToCloud);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsSelectAll = false;
            // LoadSongsAsync is async void and is not awaited, so the next line raises before the
            // songs arrive. LoadSongsAsync raises SongsGrouped itself once loading finishes.
            LoadSongsAsync();
            RaiseAllPropertiesChanged();
        }

        private void FilterSongs()
        {
            // Null or empty text shows all songs. Otherwise only matches are grouped. Selection
            // flags live on the Song objects, so hidden songs keep their flags.
            if (string.IsNullOrEmpty(SearchText))
            {
                SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            }
            else
            {
                var songs = Helpers.Common.GetFilteredSongsByNameOrArtist(AllSongs, SearchText);
                SongsGrouped = Common.GetObservableGroupedSongs(songs);
            }

            // Needed because SongsGrouped is an auto-property that does not notify on its own.
            RaisePropertyChanged("SongsGrouped");
        }

        private void SelectAllSongs()
        {
            if (SongsGrouped.Count > 0)
            {
                // Only songs in the currently shown groups change, so with a filter active the
                // hidden songs keep their previous selection.
                foreach (var group in SongsGrouped)
                {
                    foreach (var song in group)
                    {
                        song.IsSelected = IsSelectAll;
                    }
                }
            }

            // Raises for every property because only Song flags changed, not the collection
            // reference.
            RaiseAllPropertiesChanged();
        }

        private async void LoadSongsAsync()
        {
            AllSongs = await SongDataStore.LoadAllAsync();
            // Groups the full list without applying SearchText.
            SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            RaisePropertyChanged("SongsGrouped");
        }

        private async void LoginToDropBox()
        {
            CurrentCloud = Clouds.Dropbox;

            // When a login already exists, the authorization view is skipped and the state is
            // updated directly.
            IsLoggedToCloud = DropBox.Logged();

            if (!IsLoggedToCloud)
            {
                var param = new NavigationParameters();
                var url = DropBox.GetAuthorizeUri();
                param.Add("url", url);
                // The web authentication view receives both the authorize URL and which cloud it
                // is for.
                param.Add(WebAuthenticationViewModel.ParameterKey, Clouds.Dropbox);

                await this.NavigateAsync<WebAuthenticationView>(param, true);
            }
            else
            {
                LoggedToCloud();
            }
        }

        private async void LocalStorage()
        {
            CurrentCloud = Clouds.Local;
            LoggedToCloud();
        }

        private async void LoginToGoogleDrive()
        {
            CurrentCloud = Clouds.GoogleDrive;
            // With the flag set to false, the alert branch runs and the method returns.
            // CurrentCloud still stays GoogleDrive.
            IsLoggedToCloud = false;

            if (!IsLoggedToCloud)
            {
                UserDialogs.Alert(TemporaryNotAvailableTxt);
                return;
            }
            else
            {
                LoggedToCloud();
            }
        }

        private async void LoginToOneDrive()
        {
            CurrentCloud = Clouds.OneDrive;
            IsLoggedToCloud = false;

            if (!IsLoggedToCloud)
            {
                UserDialogs.Alert(TemporaryNotAvailableTxt);
                return;
            }
            else
            {
                LoggedToCloud();
            }
        }

        private void LoggedToCloud()
        {
            // Set to true whichever cloud is current, including Local.
            IsLoggedToCloud = true;

            RaiseAllPropertiesChanged();
        }

        private async void ExportToCloud()
        {
            // Takes only songs in the displayed groups. For example, a song selected and then
            // hidden by a search is not exported.
            var songsToExport = Common.GetSelectedSongs(SongsGrouped.ToList());

            if (!songsToExport.Any())
            {
                UserDialogs.Alert(AppResources.NoSongSelected);
                return;
            }

            var param = new NavigationParameters();
            param.Add(Helpers.Common.SongListForExportParameterKey, songsToExport);

            // Only Dropbox and Local open an export view, each receiving the selected songs. The
            // Dropbox branch does not check IsLoggedToCloud here.
            switch (CurrentCloud)
            {
                case Clouds.Dropbox:
                    await this.NavigateAsync<ExportDropBoxView>(param, true);
                    break;
                case Clouds.GoogleDrive:
                    UserDialogs.Alert(TemporaryNotAvailableTxt);
                    break;
                case Clouds.ICloud:
                    UserDialogs.Alert(TemporaryNotAvailableTxt);
                    break;
                case Clouds.OneDrive:
                    UserDialogs.Alert(TemporaryNotAvailableTxt);
                    break;
                case Clouds.NONE:
                    UserDialogs.Alert(NoCloudSelectedTxt);
                    break;
                case Clouds.Local:
                    await this.NavigateAsync<LocalExportView>(param, true);
                    break;
                default:
                    break;
            }
        }
    }
}
