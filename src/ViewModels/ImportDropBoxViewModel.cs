/*
 * Lets the user browse Dropbox folders and import song files from them into the local song store.
 * On navigation it loads the stored songs into AllSongs and then lists the root folder. Setting
 * SelectedItem either reopens the listing at a folder's path or imports one file through
 * DownLoadFile, while DownloadAllFilesAsync imports each entry of the current listing after a
 * confirmation. Both import paths add new songs to importedSongs, pass them to UpdateBooks and
 * UpdateSongSets, and reload AllSongs so that later listings mark files already present. One
 * cancellationImportToken is shared by the running import, CancelImport and OnNavigatedFrom.
 */
using Acr.UserDialogs;
using Dropbox.Api.Files;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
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
    public class ImportDropBoxViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the answer to the overwrite question in DownloadAllFilesAsync; a false answer ends
        /// the bulk import before any file is read.
        /// </summary>
        private bool overrideExistingFiles;
        private bool isDownloading;
        private ImportFileInfo selectedItem;
        /// <summary>
        /// Path of the folder last opened through OpenFolder; it feeds BackPath, GoBackPathVisible
        /// and GoBackToFolder, and stays unset until a folder is opened.
        /// </summary>
        private string backPath;
        private string currentPath;
        /// <summary>
        /// Each import run replaces this token; it is null after OnNavigatedTo, and OnNavigatedFrom
        /// checks for null before it cancels.
        /// </summary>
        private CancellationTokenSource cancellationImportToken;
        /// <summary>
        /// Gathers every song imported while this view model lives; only Add is called on it, so
        /// UpdateBooks and UpdateSongSets also receive songs from earlier imports.
        /// </summary>
        private List<Song> importedSongs;
        /// <summary>
        /// Snapshot of the stored songs, used by SongExist and passed to ImportSong; it is reloaded
        /// after each successful import so the next check sees the new song.
        /// </summary>
        private List<Song> AllSongs;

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
        /// <summary>
        /// Depends on the trimmed BackPath, so the back control is hidden at the root as well as
        /// before any folder is opened.
        /// </summary>
        public bool GoBackPathVisible => !string.IsNullOrEmpty(BackPath);
        public bool IsImportSongsVisible { get; set; }
        private string _countImportingSongs;
        public string CountImportingSongs 
        { 
            get => _countImportingSongs; 
            set 
            {
                _countImportingSongs = value; 
                RaisePropertyChanged(nameof(CountImportingSongs));
            }
        }

        /// <summary>
        /// Selecting an entry acts as a command: a folder reopens the listing at its path, and a
        /// file starts a single import that shows the done toast. Neither call is awaited, so the
        /// setter returns before the work finishes. Null only raises the notification, which lets
        /// DownloadAllFilesAsync clear the selection without starting anything.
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
                        OpenFolder(value.PathDisplay);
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
        /// Leading slashes are stripped for display, e.g. "/Songs/Hymns" shows "Songs/Hymns" and
        /// "/" gives an empty string.
        /// </summary>
        public string BackPath => !string.IsNullOrEmpty(backPath) ? backPath.TrimStart(new[] { '/' }) : "";


        public override bool IsModal => true;
        public override bool ShowContentInScrollView => false;

        public ImportDropBoxViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = Resources.AppResources.ImportSongs;

            ImportFileList = new ObservableCollection<ImportFileInfo>();
            importedSongs = new List<Song>();
            AllSongs = new List<Song>();
        }

        

        /// <summary>
        /// This method is async void, so navigation does not wait for it. User data loads first.
        /// Then, only when DropBox.Logged() is true, the stored songs load before the root listing
        /// so that SongExist can mark files already imported.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await LoadUserDataAsync();
            // Clears any earlier token so that leaving the page without starting a new import
            // neither cancels nor publishes a reload.
            cancellationImportToken = null;
            if (DropBox.Logged() == true)
            {
                AllSongs = await SongDataStore.LoadAllAsync();
                await LoadFileList();

                RaiseAllPropertiesChanged();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Leaving the page after an import has started cancels that import and publishes
            // ReloadSongListEvent.
            if (cancellationImportToken != null)
            {
                cancellationImportToken.Cancel();
                EventAggregator.GetEvent<Services.Events.ReloadSongListEvent>().Publish();
            }
        }

        /// <summary>
        /// Signals cancellation to the running import and publishes a reload; DownloadAllFilesAsync
        /// checks the token before reading its next entry.
        /// </summary>
        private void CancelImport()
        {
            cancellationImportToken.Cancel();
            EventAggregator.GetEvent<Services.Events.ReloadSongListEvent>().Publish();
        }

        private void GoBackToFolder()
        {
            // The last segment is dropped, so "/a/b/c" opens "/a/b" and a root path like "/a"
            // reopens "/", the root listing.
            var paths = backPath.Split('/');
            // Splitting "/a/b/c" gives "", "a", "b", "c" (length 4), and Skip(1).Take(2) keeps
            // "a", "b". For "/a" the take count is 0, so the join is empty and "/" remains.
            if (paths.Length > 0 && paths.Length - 2 >= 0)
            {
                OpenFolder("/" + string.Join("/", paths.Skip(1).Take(paths.Length - 2)));
            }
        }

        /// <summary>
        /// Stores the path as both the current and the back path, so the next back step drops its
        /// last segment. The collection is replaced again inside LoadFileList.
        /// </summary>
        private async void OpenFolder(string path)
        {
            currentPath = path;
            backPath = path;
            ImportFileList.Clear();
            ImportFileList = new ObservableCollection<ImportFileInfo>();
            await LoadFileList(path);
        }

        /// <summary>
        /// Returns false and clears IsBusy when Dropbox returns null. Otherwise it rebuilds
        /// ImportFileList with folders first and files after, each group ordered by name, and
        /// raises all property changes so the view binds to the new collection.
        /// </summary>
        private async Task<bool> LoadFileList(string path = "/")
        {
            IList<Metadata> files;
            IsBusy = true;
            // The root is listed through the parameterless ListFiles overload; any other path is
            // passed through as given.
            if (path == "/")
            {
                files = await DropBox.ListFiles();
            }
            else
            {
                files = await DropBox.ListFiles(path);
            }
            if (files == null)
            {
                IsBusy = false;
                return false;
            }

            var folList = new List<ImportFileInfo>();
            var fileList = new List<ImportFileInfo>();

            foreach (var item in files)
            {
                var info = new ImportFileInfo
                {
                    IsFolder = item.IsFolder,
                    IsFile = item.IsFile,
                    Name = item.Name,
                    MetaData = item,
                    PathDisplay = item.PathDisplay,
                };

                // A file counts as imported when a stored song has its base name, ignoring case.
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
                    // Only files get a modification time, taken from the client-side timestamp;
                    // folders leave Modified unset.
                    info.Modified = item.AsFile.ClientModified;
                    fileList.Add(info);
                }
            }

            // A new collection is created rather than the old one cleared, so the view sees it
            // only through the notifications raised at the end.
            ImportFileList = new ObservableCollection<ImportFileInfo>();
            
            if (folList.Count > 0)
            {
                // Ordering uses the default string comparer on Name, so each group is
                // alphabetical.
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
                    
                    var fileExtension = System.IO.Path.GetExtension(item.Name);
                    // On Android a file is listed only when IsAndroidAllowedFile accepts its
                    // extension without the dot, e.g. "song.txt" is checked as "txt". Other
                    // platforms list every file.
                    if (Device.RuntimePlatform != Device.Android || Helpers.Common.IsAndroidAllowedFile(fileExtension.Replace(".","")))
                    {
                        ImportFileList.Add(item);
                    }
                }
            }
            IsImportSongsVisible = true;
            IsBusy = false;
            RaiseAllPropertiesChanged();
            return true;
        }

        /// <summary>
        /// Compares the file's base name with each stored song name, both lower-cased, for
        /// equality, e.g. "Amazing.TXT" matches a song named "amazing". An empty store gives false.
        /// </summary>
        private bool SongExist(ImportFileInfo file)
        {
            var fileName = System.IO.Path.GetFileNameWithoutExtension(file.Name);
            var song = AllSongs.FirstOrDefault(song => song.Name.ToLower() == fileName.ToLower());
            return song!=null;
        }
        /// <summary>
        /// Imports one Dropbox file. In the little app it first returns true without importing when
        /// ten or more songs are stored. Otherwise the whole file is read into memory and handed to
        /// ImportSong with the current AllSongs and a fresh token.
        /// </summary>
        private async Task<bool> DownLoadFile(ImportFileInfo file, bool showDoneToast = false, string subTitelInfo = "", bool showLoadingDialog = true)
        {
            var tmpsongs = await SongDataStore.LoadAllAsync();
            if (AppInfo.IsLittleApp && tmpsongs.Count() >= 10)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Top, "info.png");
                return true;
            }
            // Replacing the shared token makes CancelImport and OnNavigatedFrom act on this
            // import; the loading dialog receives the same source.
            cancellationImportToken = new CancellationTokenSource();
            if (showLoadingDialog)
                ShowLoadingDialog(subTitelInfo, cancellationImportToken);

            Song song = null;
            try
            {
                Stream stream = new MemoryStream(await DropBox.ReadFile(file.MetaData.PathLower));

                song = await ImportSong(file, stream, AllSongs, cancellationImportToken.Token);
            }
            catch (Exception)
            {
                // A file that can't be read or imported ends below like one that gave no song.
                ShowInfo(ErrorTxt, ToastPosition.Top, "info.png");
            }
            // On success the song joins importedSongs, books and song sets are updated from
            // everything gathered so far, and the row is marked and the list rebuilt so it
            // redraws. AllSongs is reloaded last.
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
                // When no song came back, or an exception occurred, a reload is published, the
                // dialog closes and the method returns false.
                EventAggregator.GetEvent<Services.Events.ReloadSongListEvent>().Publish();
                HideLoadingDialog();
                return false;
            }
        }
        // Import all files from folder with override
        private async Task<bool> DownloadAllFilesAsync()
        {
            // The same little-app guard as in DownLoadFile; tmpsongs is read once here and reused
            // by the limit check inside the loop.
            var tmpsongs = await SongDataStore.LoadAllAsync();
            if (AppInfo.IsLittleApp && tmpsongs.Count() >= 10)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Top, "info.png");
                return true;
            }
            // The token is created before the confirmation, so a CancelImport issued during the
            // run stops the loop at its next entry.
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
            // Walks the current listing in order, folders included. Any exception while reading or
            // importing an entry is swallowed, that entry is neither marked nor counted, and the
            // loop moves on.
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

                    Stream stream = new MemoryStream(await DropBox.ReadFile(file.MetaData.PathLower));

                    var song = await ImportSong(file, stream, AllSongs, cancellationImportToken.Token);
                    if (song != null)
                        importedSongs.Add(song);
                    // An entry is marked even when ImportSong returned null. The progress counts
                    // against the whole listing, e.g. the third entry to finish out of 12 shows
                    // "(3 / 12)".
                    file.IsDownloaded = true;
                    CountImportingSongs = "(" + (++imported) + " / "+ImportFileList.Count + ")";

                    AllSongs = new List<Song>();
                    AllSongs = await SongDataStore.LoadAllAsync();
                }
                catch (Exception ex)
                {
                    // something happend, continue with next song...
                }
            }

            // Books and song sets are updated once after the loop. The done toast shows even after
            // a cancel or a limit break.
            await UpdateBooks();
            await UpdateSongSets();
            EventAggregator.GetEvent<Services.Events.ReloadSongListEvent>().Publish();
            IsDownloading = false;
            RefreshList();
            UserDialogs.Toast(Resources.AppResources.Done);
            return true;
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
        /// Shows UpdatingBooksTxt through CurrentImportingSong, then passes all songs imported so
        /// far to Helpers.Common.UpdateBooks together with the book store.
        /// </summary>
        private async Task UpdateBooks()
        {
            CurrentImportingSong = UpdatingBooksTxt;
            RaisePropertyChanged(nameof(CurrentImportingSong));
            await Helpers.Common.UpdateBooks(importedSongs, BookDataStore);
        }

        /// <summary>
        /// Shows UpdatingSongSetsTxt, then passes all songs imported so far to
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
