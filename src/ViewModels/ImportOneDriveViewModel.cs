/*
 * Lets a signed-in Microsoft user browse OneDrive folders and import song files from them into the
 * local song store. The user arrives as a navigation parameter, and the first listing is loaded
 * only when one is present. Folders are addressed by item Id: opening a folder, or going back,
 * first loads the item through MicrosoftService and then lists its children, recording the item's
 * parent for the next back step. Single imports through SelectedItem and bulk imports through
 * DownloadAllFilesAsync add songs to importedSongs, update books and song sets from them, and
 * reload AllSongs. One cancellationImportToken links the running import to CancelImport.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    public class ImportOneDriveViewModel : BaseViewModel
    {
        /// <summary>
        /// Key under which the caller passes the signed-in MsLogedUser; OnNavigatedTo reads it.
        /// </summary>
        public static string paramKey = "loggeduser";
        private MsLogedUser user;


        private bool overrideExistingFiles;
        private bool isDownloading;
        private ImportFileInfo selectedItem;
        private string countImportingSongs;
        private string backPath;
        /// <summary>
        /// Id of the parent of the folder last opened; GoBackToFolder loads and opens that item, so
        /// each back step climbs one level.
        /// </summary>
        private string backPathId;
        private string currentPath;
        private CancellationTokenSource cancellationImportToken;
        private List<Song> importedSongs;
        /// <summary>
        /// Snapshot of the stored songs, used by SongExist and passed to ImportSong; it is reloaded
        /// after each successful import.
        /// </summary>
        private List<Song> AllSongs;
        public override bool IsModal => true;
        public override bool ShowContentInScrollView => false;
        public ObservableCollection<ImportFileInfo> ImportFileList { get; set; }
        public ICommand CancleImportCommand => new Command(CancelImport);
        public ICommand GoBackToFolderCommand => new Command(GoBackToFolder);
        /// <summary>
        /// The task returned by DownloadAllFilesAsync is discarded, so the command does not observe
        /// its result.
        /// </summary>
        public ICommand DownloadAllCommand => new Command(() => DownloadAllFilesAsync());
        public bool IsDownloading
        {
            get
            {
                return isDownloading;
            }
            set
            {
                isDownloading = value;
                RaisePropertyChanged(nameof(IsDownloading));
            }
        }
        public bool GoBackPathVisible => !string.IsNullOrEmpty(BackPath);
        public bool IsImportSongsVisible { get; set; }
        public string CountImportingSongs
        {
            get => countImportingSongs;
            set
            {
                countImportingSongs = value;
                RaisePropertyChanged(nameof(CountImportingSongs));
            }
        }

        /// <summary>
        /// Selecting a folder fetches it by Id through GetOneDriveFile before listing it, and
        /// selecting a file starts a single import with the done toast. Neither call is awaited.
        /// Null only raises the notification, which lets DownloadAllFilesAsync clear the selection
        /// without starting anything.
        /// </summary>
        public ImportFileInfo SelectedItem
        {
            get => selectedItem;
            set
            {

                if (value != null)
                {
                    selectedItem = value;
                    if (value.IsFolder)
                    {
                        GetOneDriveFile(value);
                    }
                    else
                    {
                        DownLoadFile(selectedItem, true);
                    }

                    RaisePropertyChanged(nameof(ImportFileList));
                }

                RaisePropertyChanged(nameof(SelectedItem));

            }
        }

        /// <summary>
        /// Built from the opened folder's parent name with leading slashes removed; it is empty
        /// before any folder is opened, which hides the back control.
        /// </summary>
        public string BackPath => !string.IsNullOrEmpty(backPath) ? backPath.TrimStart(new[] { '/' }) : "";

        public MsLogedUser User
        {
            get { return user; }
            set { user = value; RaisePropertyChanged(nameof(User)); }
        }

        public ImportOneDriveViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = Resources.AppResources.ImportSongs;

            ImportFileList = new ObservableCollection<ImportFileInfo>();
            importedSongs = new List<Song>();
            AllSongs = new List<Song>();

            // The Microsoft service is initialized during construction, before OnNavigatedTo makes
            // any listing call.
            MicrosoftService.Initialize();
        }

        /// <summary>
        /// This method is async void, so navigation does not wait for it. A user passed in the
        /// parameters replaces the field, user data loads, and only with a user present are the
        /// stored songs and then the root listing loaded.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            base.OnNavigatedTo(parameters);

            if (parameters != null && parameters[paramKey] != null)
            {
                // The as cast leaves user null when the value is not an MsLogedUser, which skips
                // the loading below.
                user = parameters[paramKey] as MsLogedUser;
            }
            await LoadUserDataAsync();
            // Clears any earlier token before the page's first import creates a new one.
            cancellationImportToken = null;
            if (user != null)
            {
                AllSongs = await SongDataStore.LoadAllAsync();
                await LoadFileList();

                RaiseAllPropertiesChanged();
            }
        }

        private void CancelImport()
        {
            cancellationImportToken.Cancel();
            EventAggregator.GetEvent<Services.Events.ReloadSongListEvent>().Publish();
        }
        /// <summary>
        /// Loads the parent item by backPathId and opens it like any folder, which records that
        /// parent's own parent for the next step.
        /// </summary>
        private async void GoBackToFolder()
        {
            var back = await MicrosoftService.LoadFile(backPathId);
            OpenFolder(back);
        }

        private async void GetOneDriveFile(ImportFileInfo selectedFile)
        {
            var file = await MicrosoftService.LoadFile(selectedFile.Id);
            OpenFolder(file);
        }

        /// <summary>
        /// Records the item's parent name and Id as the back target before listing the item's
        /// children by its Id.
        /// </summary>
        private async void OpenFolder(OneDriveFile file)
        {
            backPath = file.ParentName;
            backPathId = file.ParentId;
            ImportFileList.Clear();
            ImportFileList = new ObservableCollection<ImportFileInfo>();
            await LoadFileList(file.Id);
        }

        /// <summary>
        /// An empty rootId asks MicrosoftService for the root listing. A null result clears IsBusy
        /// and returns false; otherwise folders come first and files after, each ordered by name.
        /// </summary>
        private async Task<bool> LoadFileList(string rootId = "")
        {
            IsBusy = true;
            var items = await MicrosoftService.LoadFiles(rootId);

            if (items == null)
            {
                IsBusy = false;
                return false;
            }
            var folList = new List<ImportFileInfo>();
            var fileList = new List<ImportFileInfo>();

            foreach (var item in items)
            {
                var info = new ImportFileInfo
                {
                    Id = item.Id,
                    IsFolder = item.IsFolder,
                    IsFile = !item.IsFolder,
                    Name = item.Name,
                    Modified = item.LastModifiedDateTime.HasValue ? item.LastModifiedDateTime.Value.DateTime : DateTime.MinValue
                };

                if (info.IsFile && SongExist(info))
                {
                    info.IsDownloaded = true;
                }
                if (item.IsFolder)
                {
                    folList.Add(info);
                }
                else
                {
                    fileList.Add(info);
                }
            }
            // A new collection is created rather than the old one cleared, so the view sees it
            // only through the notifications raised at the end.
            ImportFileList = new ObservableCollection<ImportFileInfo>();
            if (folList.Count > 0)
            {
                folList = folList.OrderBy(f => f.Name).ToList();
                foreach (var item in folList)
                {
                    ImportFileList.Add(item);
                }
            }
            if (fileList.Count > 0)
            {
                fileList = fileList.OrderBy(f => f.Name).ToList();
                foreach (var item in fileList)
                {
                    var fileExtension = System.IO.Path.GetExtension(item.Name).Replace(".", "");
                    // On Android a file is listed only when IsAndroidAllowedFile accepts its
                    // extension without the dot; other platforms list every file.
                    if (Device.RuntimePlatform != Device.Android || Helpers.Common.IsAndroidAllowedFile(fileExtension))
                    {
                        ImportFileList.Add(item);
                    }
                }
            }
            IsImportSongsVisible = true;
            IsBusy = false;
            RaiseAllPropertiesChanged();
            RaisePropertyChanged(nameof(ImportFileList));
            return true;
        }

        /// <summary>
        /// A file counts as imported when any stored song name contains its base name, ignoring
        /// case, e.g. "Grace.txt" matches "Amazing Grace". A name with no base part, such as
        /// ".txt", matches any stored song, and an empty store gives false.
        /// </summary>
        private bool SongExist(ImportFileInfo file)
        {
            var fileName = System.IO.Path.GetFileNameWithoutExtension(file.Name);
            var song = AllSongs.FirstOrDefault(song => song.Name.ToLower().Contains(fileName.ToLower()));
            return song != null;
        }

        /// <summary>
        /// Copies the entries into a new collection and raises the change, so the view rebinds rows
        /// whose IsDownloaded flag changed.
        /// </summary>
        private void RefreshList()
        {
            ImportFileList = new ObservableCollection<ImportFileInfo>(ImportFileList?.ToList());
            RaisePropertyChanged(nameof(ImportFileList));
        }

        /// <summary>
        /// Bulk import of the current listing after an overwrite confirmation. The little-app guard
        /// runs first, and tmpsongs, read once here, also feeds the limit check inside the loop.
        /// </summary>
        private async Task<bool> DownloadAllFilesAsync()
        {
            var tmpsongs = await SongDataStore.LoadAllAsync();
            if (AppInfo.IsLittleApp && tmpsongs.Count() >= 10)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Top, "info.png");
                return true;
            }
            cancellationImportToken = new CancellationTokenSource();
            // Clearing the selection relies on the setter ignoring null, so no folder or file
            // action starts.
            SelectedItem = null;
            var question = new ConfirmConfig
            {
                Message = Resources.AppResources.OverWriteAllSongs,
                OkText = Resources.AppResources.Yes,
                CancelText = Resources.AppResources.No
            };
            overrideExistingFiles = await UserDialogs.ConfirmAsync(question);

            if (overrideExistingFiles == false)
                return false;

            IsDownloading = true;

            int imported = 0;
            // Each entry is downloaded by Id in listing order. An exception is swallowed, leaving
            // that entry unmarked and uncounted, and a cancel request or the song limit stops the
            // loop before the next entry.
            foreach (var file in ImportFileList)
            {
                try
                {
                    if (cancellationImportToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // Songs imported in this run are added to the count taken before the loop,
                    // e.g. with 8 songs stored the run stops once imported reaches LittleMaxSongs
                    // minus 8.
                    if (AppInfo.IsLittleApp && imported + tmpsongs.Count() >= Helpers.Common.LittleMaxSongs)
                    {
                        ShowInfo(LittleVersionInfo, ToastPosition.Top, "info.png");
                        break;
                    }
                    var stream = await MicrosoftService.GetFile(file.Id);

                    var song = await ImportSong(file, stream, AllSongs, cancellationImportToken.Token);
                    if (song != null)
                        importedSongs.Add(song);
                    file.IsDownloaded = true;
                    // The count advances even when ImportSong returned null, e.g. the third entry
                    // to finish out of 12 shows "(3 / 12)".
                    CountImportingSongs = "(" + (++imported) + " / " + ImportFileList.Count + ")";

                    AllSongs = new List<Song>();
                    AllSongs = await SongDataStore.LoadAllAsync();
                }
                catch (Exception ex)
                {
                    // something happend, continue with next song...
                }
            }

            // Books and song sets are updated once for everything gathered, then a reload is
            // published and the list is rebuilt; the done toast shows even after a break.
            await UpdateBooks();
            await UpdateSongSets();
            EventAggregator.GetEvent<Services.Events.ReloadSongListEvent>().Publish();
            IsDownloading = false;
            RefreshList();
            UserDialogs.Toast(Resources.AppResources.Done);
            return true;
        }

        /// <summary>
        /// Imports one OneDrive file by Id. In the little app it returns true without importing
        /// when ten or more songs are stored. A fresh token replaces the shared one and goes to
        /// both the dialog and ImportSong.
        /// </summary>
        private async Task<bool> DownLoadFile(ImportFileInfo file, bool showDoneToast = false, string subTitelInfo = "", bool showLoadingDialog = true)
        {
            var tmpsongs = await SongDataStore.LoadAllAsync();
            if (AppInfo.IsLittleApp && tmpsongs.Count() >= 10)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Top, "info.png");
                return true;
            }
            cancellationImportToken = new CancellationTokenSource();
            if (showLoadingDialog)
                ShowLoadingDialog(subTitelInfo, cancellationImportToken);

            Song song = null;
            try
            {
                var stream = await MicrosoftService.GetFile(file.Id);
                song = await ImportSong(file, stream, AllSongs, cancellationImportToken.Token);
            }
            catch (Exception)
            {
                // A file that can't be downloaded or imported ends below like one that gave no song.
                ShowInfo(ErrorTxt, ToastPosition.Top, "info.png");
            }

            // On success the song joins importedSongs, books and song sets are updated, the row is
            // marked and the list rebuilt, and AllSongs is reloaded so the next SongExist check
            // sees the new song.
            if (song != null)
            {
                importedSongs.Add(song);
                await UpdateBooks();
                await UpdateSongSets();
                IsBusy = false;
                file.IsDownloaded = true;
                RefreshList();
                if (showDoneToast)
                    UserDialogs.Toast(Resources.AppResources.Done);
                HideLoadingDialog();
                AllSongs = new List<Song>();
                AllSongs = await SongDataStore.LoadAllAsync();
                return true;
            }
            else
            {
                // When no song came back, or an exception occurred, only the dialog closes and
                // false is returned; no reload is published here.
                HideLoadingDialog();
                return false;
            }
        }

        /// <summary>
        /// Shows UpdatingBooksTxt, then passes every song imported so far to
        /// Helpers.Common.UpdateBooks together with the book store.
        /// </summary>
        private async Task UpdateBooks()
        {
            CurrentImportingSong = UpdatingBooksTxt;
            RaisePropertyChanged(nameof(CurrentImportingSong));
            await Helpers.Common.UpdateBooks(importedSongs, BookDataStore);
        }
        /// <summary>
        /// Shows UpdatingSongSetsTxt, then passes every song imported so far to
        /// Helpers.Common.UpdateSongSets together with the song set store.
        /// </summary>
        private async Task UpdateSongSets()
        {
            CurrentImportingSong = UpdatingSongSetsTxt;
            RaisePropertyChanged(nameof(CurrentImportingSong));
            await Helpers.Common.UpdateSongSets(importedSongs, SongsSetDataStore);
        }
    }
}
