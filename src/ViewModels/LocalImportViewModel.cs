/*
 * Runs a modal page that browses folders and files in device storage and imports the chosen files
 * as songs, one at a time or as a whole listing. On navigation, LoadData caches the stored songs
 * and picks a root folder, then LoadFileList fills ImportFileList with folders first and then
 * files, each sorted by name. Tapping a folder goes through OpenFolder and GoBackToFolder, while
 * tapping a file, or the download-all command, goes through ImportSong. After the imports,
 * UpdateBooks and UpdateSongSets link every song in _importedSongs to its named books and sets,
 * and a ReloadSongListEvent is published. AllSongs, _importedSongs, _documentFolder and the
 * per-import cancellation source are shared by all of these steps.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;
using SongTextBook.Resources;
using SongTextBook.Services.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using XamStorage;

namespace SongTextBook.ViewModels
{
    public class LocalImportViewModel: BaseViewModel
    {
        /// <summary>
        /// Holds the answer to the confirm dialog in DownloadAllFilesAsync; the batch runs only on
        /// a yes.
        /// </summary>
        private bool overrideExistingFiles;
        /// <summary>
        /// Each read of these expression-bodied properties builds a new Command instance.
        /// </summary>
        public  ICommand CancleImportCommand => new Command(CancelImport);
        public ICommand GoBackToFolderCommand => new Command(GoBackToFolder);
        /// <summary>
        /// The returned task is dropped, so the command returns while the batch is still running.
        /// </summary>
        public ICommand DownloadAllCommand => new Command(() => { DownloadAllFilesAsync(); });

        private bool _isDownloading = false;
        public override bool IsModal => true;

        /// <summary>
        /// Neither property raises a change notification itself, so they rely on explicit
        /// RaisePropertyChanged("CurrentImportingSong") calls and on RaiseAllPropertiesChanged.
        /// </summary>
        public string CurrentImportingSong { get; set; }
        public bool IsImportSongsVisible { get; set; }

        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                _isDownloading = value;
                RaisePropertyChanged("IsDownloading");
            }
        }

        public ObservableCollection<ImportFileInfo> ImportFileList { get; set; }

        /// <summary>
        /// Strips leading slashes from the current relative folder, so "/Songs/Rock" displays as
        /// "Songs/Rock"; at the root it is empty, which hides the go-back control through
        /// GoBackPathVisible.
        /// </summary>
        public string BackPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_backPath))
                    return _backPath.TrimStart('/');
                else
                    return "";
            }
        }

        public bool GoBackPathVisible => !string.IsNullOrEmpty(BackPath);

        /// <summary>
        /// Replaced by a new source at the start of each single or batch import, and reset to null
        /// on navigation.
        /// </summary>
        private CancellationTokenSource _cancellationImportToken;
        /// <summary>
        /// Gathers every song inserted by ImportSong; it is not cleared here, so each later book
        /// and set update walks the earlier imports again, and the SongsId checks stop duplicate
        /// links.
        /// </summary>
        private List<Song> _importedSongs;
        /// <summary>
        /// Cache of stored songs, used by SongExist to flag listed files and by ImportSong to find
        /// a same-named song to replace; it is reloaded after each insert.
        /// </summary>
        private List<Song> AllSongs;
        private string _backPath;

        private string _countImportingSongs;

        public string CountImportingSongs
        {
            get => _countImportingSongs;
            set
            {
                _countImportingSongs = value;
                RaisePropertyChanged("CountImportingSongs");
            }
        }

        private ImportFileInfo _selectedItem;

        /// <summary>
        /// A null value leaves the stored item unchanged and only raises the notification, so
        /// clearing the selection never opens a folder or starts an import.
        /// </summary>
        public ImportFileInfo SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (value != null)
                {
                    _selectedItem = value;

                    if (value.IsFolder)
                    {
                        OpenFolder(value.Path);
                    }
                    else
                    {
                        // Not awaited: the import runs with a loading dialog while the setter
                        // returns at once.
                        DownLoadFile(_selectedItem, true, "", true);
                    }
                    RaisePropertyChanged("ImportFileList");
                }
                RaisePropertyChanged("SelectedItem");
            }
        }

        IFolder _documentFolder;

        public LocalImportViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.ImportSongs;
            ImportFileList = new ObservableCollection<ImportFileInfo>();
            _importedSongs = new List<Song>();
            AllSongs = new List<Song>();
        }

        /// <summary>
        /// An optional "importPath" parameter chooses the starting folder; without it the documents
        /// folder is the root.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _cancellationImportToken = null;

            var importPath = "";
            if (parameters != null && parameters.ContainsKey("importPath"))
            {
                importPath = parameters["importPath"].ToString();
            }
            LoadData(importPath);
        }

        /// <summary>
        /// Songs must be loaded before LoadFileList runs, because SongExist reads AllSongs to mark
        /// files that are already imported; any failure here ends in an error toast.
        /// </summary>
        private async void LoadData(string selectedPath = "")
        {
            try
            {
                AllSongs = await SongDataStore.LoadAllAsync();
                _documentFolder = await FileSystem.Current.DocumentsFolderAsync();

                // When Common.IsDef(selectedPath, true) holds, the given folder replaces the
                // documents folder as root, and listed folder paths become relative to it.
                if (Common.IsDef(selectedPath, true))
                {
                    _documentFolder = await FileSystem.Current.GetFolderFromPathAsync(selectedPath);
                }

                await LoadFileList(_documentFolder);

                RaiseAllPropertiesChanged();
            }
            catch (Exception)
            {
                ShowInfo(ErrorTxt, ToastPosition.Bottom, "info.png");
            }
        }

        /// <summary>
        /// ImportSong checks the token only before it reads a file, so a file already being read
        /// still finishes; a batch stops before its next entry, and the reload shows whatever was
        /// imported so far.
        /// </summary>
        private void CancelImport()
        {
            _cancellationImportToken.Cancel();
            EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
        }

        /// <summary>
        /// Folder and file listing fail independently; a failure is only logged and leaves that
        /// group empty. Folder paths are stored relative to _documentFolder, so with documents at
        /// "/data/Documents" the subfolder "/data/Documents/Songs" becomes "/Songs", which
        /// OpenFolder appends back. File paths stay absolute for GetFileFromPathAsync.
        /// </summary>
        async Task<bool> LoadFileList(IFolder rootFolder)
        {
            IsBusy = true;

            List<ImportFileInfo> folderList = new List<ImportFileInfo>();
            List<ImportFileInfo> fileList = new List<ImportFileInfo>();

            IList<IFolder> folders = null;
            try
            {
                folders = await rootFolder.GetFoldersAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            IList<IFile> files = null;
            try
            {
                files = await rootFolder.GetFilesAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            if (folders != null)
            {
                foreach (var folder in folders)
                {
                    if (!folder.Name.StartsWith(".") && !folder.Name.Equals("ImportedFiles"))
                    {
                        var info = new ImportFileInfo
                        {
                            IsFolder = true,
                            IsFile = false,
                            Name = folder.Name,
                            Path = folder.Path.Replace(_documentFolder.Path, "")
                        };
                        folderList.Add(info);
                    }
                }
            }
            if (files != null)
            {
                foreach (var file in files)
                {
                    var info = new ImportFileInfo
                    {
                        IsFolder = false,
                        IsFile = true,
                        Name = file.Name.StartsWith(".") ? file.Name.TrimStart('.') : file.Name,
                        Path = file.Path
                    };
                    if (info.IsFile && SongExist(info))
                    {
                        info.IsDownloaded = true;
                    }
                    fileList.Add(info);
                }
            }

            // A new collection is assigned instead of clearing the old one; the
            // RaiseAllPropertiesChanged call at the end hands it to the binding.
            ImportFileList = new ObservableCollection<ImportFileInfo>();

            if (folderList.Count > 0)
            {
                folderList = folderList.OrderBy(f => f.Name).ToList();
                foreach (var info in folderList)
                {
                    ImportFileList.Add(info);
                }
            }

            if (fileList.Count > 0)
            {
                fileList = fileList.OrderBy(f => f.Name).ToList();
                foreach (var info in fileList)
                {
                    // Yields the extension without its dot, such as "song.cho" giving "cho", or ""
                    // when there is none. On Android only extensions accepted by
                    // Common.IsAndroidAllowedFile are listed; on other platforms every file is
                    // listed.
                    string fileExtension = Path.GetExtension(info.Name).Replace(".", "");
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        if (Common.IsAndroidAllowedFile(fileExtension))
                            ImportFileList.Add(info);
                    }
                    else
                    {
                        ImportFileList.Add(info);
                    }
                }
            }

            IsImportSongsVisible = true;
            IsBusy = false;
            RaiseAllPropertiesChanged();

            return true;
        }

        /// <summary>
        /// In the light edition, once the stored song count reaches LittleMaxSongs, an info toast
        /// is shown and true is returned without importing. The loading dialog gets the new
        /// cancellation source so it can cancel. A failed import returns false and skips the book
        /// and set updates.
        /// </summary>
        async Task<bool> DownLoadFile(ImportFileInfo file, bool showDoneInfo = false, string subTitelInfo = "", bool showLoadingDialog = true)
        {
            var allSongs = await SongDataStore.LoadAllAsync();
            if (AppInfo.IsLittleApp && allSongs.Count() >= Common.LittleMaxSongs)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");
                return true;
            }

            _cancellationImportToken = new CancellationTokenSource();

            if (showLoadingDialog)
            {
                ShowLoadingDialog(subTitelInfo, _cancellationImportToken);
            }

            try
            {
                await ImportSong(file, _cancellationImportToken.Token);
            }
            catch (Exception)
            {
                // A file that can't be read or parsed closes the loading dialog and says so.
                if (showLoadingDialog)
                {
                    HideLoadingDialog(null);
                }
                ShowInfo(ErrorTxt, ToastPosition.Bottom, "info.png");
                return false;
            }
            // Books and then sets are linked for every song in _importedSongs before the entry is
            // marked downloaded and the list is redrawn.
            await UpdateBooks();
            await UpdateSongSets();
            IsBusy = false;
            file.IsDownloaded = true;
            if (showLoadingDialog)
            {
                HideLoadingDialog(null);
            }
            RefreshList();
            EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
            return true;
        }

        /// <summary>
        /// Declining the overwrite prompt aborts the whole batch and returns false. Each entry of
        /// the current listing is tried in order, and a failure on one entry is swallowed so the
        /// rest still run. Afterwards books and sets are updated once for the whole batch.
        /// </summary>
        async Task<bool> DownloadAllFilesAsync()
        {
            var allSongs = await SongDataStore.LoadAllAsync();
            if (AppInfo.IsLittleApp && allSongs.Count() >= Common.LittleMaxSongs)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");
                return true;
            }

            _cancellationImportToken = new CancellationTokenSource();
            // Passing null through the setter raises the notification without opening or importing
            // anything.
            SelectedItem = null;

            ConfirmConfig config = new ConfirmConfig
            {
                Message = AppResources.OverWriteAllSongs,
                OkText = AppResources.Yes,
                CancelText = AppResources.No
            };
            overrideExistingFiles = await UserDialogs.ConfirmAsync(config);
              
            if (!overrideExistingFiles)
                return false;

            IsDownloading = true;

            int imported = 0;

            foreach (ImportFileInfo file in ImportFileList)
            {
                try
                {
                    if (_cancellationImportToken.IsCancellationRequested)
                        break;
                    // In the light edition the batch stops once the files attempted this run and
                    // the songs stored before it reach LittleMaxSongs.
                    if (AppInfo.IsLittleApp && imported + allSongs.Count() >= Common.LittleMaxSongs )
                    {
                        ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");
                        break;
                    }
                    // The counter goes up after the import, so an entry that throws, such as a
                    // folder, counts toward neither the progress text nor the light-edition limit.
                    await ImportSong(file, _cancellationImportToken.Token);
                    file.IsDownloaded = true;
                    // Counts successes against all listed entries, folders included; the third
                    // success in a list of 10 shows "(3 / 10)".
                    CountImportingSongs = $"({++imported} / {ImportFileList.Count})";
                }
                catch (Exception)
                {
                }
            }
            // Clears the progress text once the loop ends, whether it finished, was cancelled or
            // hit the limit.
            CountImportingSongs = "";
            await UpdateBooks();
            await UpdateSongSets();
            EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
            IsDownloading = false;
            RefreshList();
            UserDialogs.Toast(AppResources.Done);
            
            return true;
        }

        /// <summary>
        /// Gives the binding a new collection holding the same items, so the list is redrawn with
        /// their updated IsDownloaded values.
        /// </summary>
        void RefreshList()
        {
            ImportFileList = new ObservableCollection<ImportFileInfo>(ImportFileList.ToList());
            RaisePropertyChanged("ImportFileList");
        }

        /// <summary>
        /// Returns null without reading when cancellation was already requested. Readable formats
        /// are parsed from the file text. Any other format gets an empty song named after the file
        /// without its extension, and the raw bytes are stored under the original file name through
        /// Common.SaveFile. A stored song whose name matches exactly, case included, is removed
        /// first, so an import replaces it instead of adding a second copy.
        /// </summary>
        async Task<Song> ImportSong(ImportFileInfo file, CancellationToken token = default)
        {
            if (token.IsCancellationRequested)
                return null;

            SongFormat format = Common.GetSongFormat(file.Name);
            CurrentImportingSong = file.Name;
            RaisePropertyChanged("CurrentImportingSong");

            var ifile = await FileSystem.Current.GetFileFromPathAsync(file.Path);
            byte[] bytes = await ifile.ReadAllBytesAsync();
            // The stream is disposed with the StreamReader only in the readable branch.
            Stream stream = new MemoryStream(bytes);

            Song song = null;

            if (Common.IsReadableFile(format))
            {
                using (var reader = new StreamReader(stream))
                {
                    song = Import.GetSong(reader.ReadToEnd(), format);
                    song.Modified = file.Modified;
                }
            }
            else
            {
                song = Import.GetSong("", format);
                song.Name = Path.GetFileNameWithoutExtension(file.Name);
                song.FileName = file.Name;
                song.Modified = file.Modified;
                await Common.SaveFile(bytes, song.FileName);
            }

            // A song that ends up with no name is returned but not stored, and is not added to
            // _importedSongs.
            if (song != null && !string.IsNullOrEmpty(song.Name))
            {
                var equalSong = AllSongs.Find(s => s.Name == song.Name);
                if (equalSong != null)
                {
                    await SongDataStore.RemoveAsync(equalSong);
                }

                await SongDataStore.InsertAsync(song);
                AllSongs = new List<Song>();
                // Reloading after each insert lets a later file in the same batch find and replace
                // this song.
                AllSongs = await SongDataStore.LoadAllAsync();
                _importedSongs.Add(song);
            }

            return song;
        }

        /// <summary>
        /// Stores the path before loading so BackPath shows the new folder at once. "/" lists the
        /// platform's personal storage; any other path, the empty one included, is appended to
        /// _documentFolder.Path, so "" reopens the root. Errors show their message in a toast.
        /// </summary>
        private async void OpenFolder(string path)
        {
            _backPath = path;
            ImportFileList.Clear();
            ImportFileList = new ObservableCollection<ImportFileInfo>();
            try
            {
                if (path == "/")
                {
                    await LoadFileList(FileSystem.Current.PersonalStorage);
                }
                else
                {
                    IFolder selectedFolder = await FileSystem.Current.GetFolderFromPathAsync(_documentFolder.Path + path);
                    await LoadFileList(selectedFolder);
                }
            }
            catch (Exception e)
            {
                ShowInfo(e.Message, ToastPosition.Bottom, "info.png");
            }
        }

        /// <summary>
        /// Drops the last segment of _backPath. For "/Songs/Rock", Split gives ["", "Songs",
        /// "Rock"]; the loop joins the first two entries into "/Songs". For "/Songs" only "" is
        /// left, which OpenFolder treats as the root. If _backPath is null, Split throws and the
        /// catch opens the root.
        /// </summary>
        private void GoBackToFolder()
        {
            try
            {
                string[] folders = _backPath.Split('/');
                if (folders.Length > 0)
                {
                    if (folders.Length - 2 >= 0)
                    {
                        string path = "";
                        for (int i = 0; i <= folders.Length - 2; i++)
                        {
                            // The char '/' concatenated with a string yields a string, so the
                            // first entry is kept as it is and later ones are prefixed with a
                            // slash.
                            path += i > 0 ? '/' + folders[i] : folders[i] ?? "";
                        }
                        OpenFolder(path);
                    }
                    else
                    {
                        OpenFolder(folders[1]);
                    }
                }
                else
                {
                    OpenFolder("");
                }

            }
            catch (Exception)
            {
                OpenFolder("");
            }
        }

        /// <summary>
        /// Matches against the file name and only flags entries in the list, while ImportSong
        /// replaces by the song name from the parsed content with case-sensitive equality.
        /// </summary>
        private bool SongExist(ImportFileInfo file)
        {
            var fileName = Path.GetFileNameWithoutExtension(file.Name);

            // The whole name is matched, ignoring case, so a file "Amen.txt" counts as already
            // imported only when a song named "Amen" exists.
            var song = (from s in AllSongs
                where s.Name.ToLower() == fileName.ToLower()
                select s).FirstOrDefault();

            return song != null;
        }


        /// <summary>
        /// For each imported song and each book name, an existing book with exactly that name gets
        /// the song if its Id is missing and is saved. Otherwise a new book holding the song is
        /// inserted, and the book list is reloaded so later songs naming the same book find it. In
        /// the light edition, reaching LittleMaxBooks ends the whole method, skipping the links of
        /// all remaining songs.
        /// </summary>
        private async Task UpdateBooks()
        {
            CurrentImportingSong = UpdatingBooksTxt;
            RaisePropertyChanged("CurrentImportingSong");

            var existedBooks = await BookDataStore.LoadAllAsync();
            foreach (var song in _importedSongs)
            {
                // Songs with a null or empty BookNames list are skipped.
                if (song.BookNames == null || song.BookNames?.Count == 0)
                    continue;


                foreach (var aBook in song.BookNames)
                {
                    var book = (from s in existedBooks
                        where s.Name.Equals(aBook)
                        select s).FirstOrDefault();
                    if (book != null)
                    {
                        if (!book.SongsId.Contains(song.Id))
                        {
                            book.AddSong(song);
                            await BookDataStore.SaveOrUpdateAsync(book);
                        }
                          
                    }
                    else
                    {
                        if (AppInfo.IsLittleApp && existedBooks.Count() >= Common.LittleMaxBooks)
                            return;
                        var newBook = new Book()
                        {
                            Name = aBook
                        };
                        newBook.AddSong(song);
                        await BookDataStore.InsertAsync(newBook);
                        existedBooks = await BookDataStore.LoadAllAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors UpdateBooks for song sets: an existing set gets the song when its Id is missing,
        /// a new set is inserted otherwise, and in the light edition reaching LittleMaxSets ends
        /// the method.
        /// </summary>
        private async Task UpdateSongSets()
        {
          
            CurrentImportingSong = UpdatingSongSetsTxt;
            RaisePropertyChanged("CurrentImportingSong");

            var allSets = await SongsSetDataStore.LoadAllAsync();
            foreach (var song in _importedSongs)
            {
                if (song.SetNames == null || song.SetNames?.Count == 0)
                    continue;

                foreach (var aSet in song.SetNames)
                {
                    var set = (from s in allSets
                        where s.Name.Equals(aSet)
                        select s).FirstOrDefault();
                    if (set != null)
                    {
                        if (!set.SongsId.Contains(song.Id))
                        {
                            set.AddSong(song);
                            await SongsSetDataStore.SaveOrUpdateAsync(set);
                        }              
                    }
                    else
                    {
                        if (AppInfo.IsLittleApp && allSets.Count() >= Common.LittleMaxSets)
                            return;
                        var newSet = new SongsSet() { Name = aSet };
                        newSet.AddSong(song);
                        await SongsSetDataStore.InsertAsync(newSet);
                        // Reloading lets a later song naming the same set attach to the one just
                        // inserted instead of creating another.
                        allSets = await SongsSetDataStore.LoadAllAsync();
                    }
                }
            }
        }
    }
}
