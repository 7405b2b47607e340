/*
 * Uploads songs chosen on an earlier screen to a Dropbox folder the user browses to. Without that
 * song list or a Dropbox login the page goes back; otherwise it loads all songs, books and sets
 * and lists the top folders. Folder taps and the back command go through OpenFolder, and folders
 * added here are kept as a path suffix in virtualDropBoxFolder until an upload creates them.
 * Export writes each selected song to a local Exports folder, reads it back and uploads it under
 * currentSelectedPath, then deletes the local folder. Leaving the page or the cancel command stops
 * the loop between songs.
 */
using System;
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using System.Windows.Input;
using XamStorage;
using System.IO;
using SongTextBook.Resources;

namespace SongTextBook.ViewModels
{
    public class ExportDropBoxViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced by ExportSelectedAsync on each export and checked once per song; leaving the
        /// page or the cancel command cancels it.
        /// </summary>
        CancellationTokenSource _cancellationExportToken;
        CancellationTokenSource _cancellationWaitToken;
        ExportFilesInfo _selectedDropBoxItem;
        /// <summary>
        /// Local scratch folder set by ExportSelectedAsync; WriteAsync needs it set before any
        /// call.
        /// </summary>
        IFolder exportfolder;
        /// <summary>
        /// Folder last opened, used by the back command and the BackPath label; it may end in a
        /// created folder that exists only as a path.
        /// </summary>
        string _backPath;
        string _countUploadingSongs;
        public bool IsDropBoxViewVisible { get; set; }
        public ObservableCollection<ExportFilesInfo> ExportFolderList { get; set; }
        public string BackPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_backPath))
                {
                    return _backPath.TrimStart('/');
                }
                return "";
            }
        }
        public bool ExportingSelected { get; set; }
        public bool IsEmptyFolderVisible { get; set; }
        /// <summary>
        /// BackPath strips the leading '/', so for the top folder "/" it is empty and this is
        /// false.
        /// </summary>
        public bool GoBackPathVisible => !string.IsNullOrEmpty(BackPath);
        public ICommand CancleUploadCommand => new Command(CancelUpload);
        public ICommand GoBackToFolderCommand { get; set; }
        public ICommand ExportSelectedCommand { get; set; }
        public ICommand AddNewFolderCommand { get; set; }
        public List<Song> SelectedSongs { get; set; }
        public List<SongsSet> AllSets { get; set; }
        public List<Book> AllBooks { get; set; }
        public List<Song> AllSongs { get; set; }
        public bool IsExportButtonVisible => SelectedSongs.Any();
        public bool IsUploading { get; set; }
        public string CurrentUploadingSong { get; set; }
        public string CountUploadingSongs
        {
            get
            {
                return _countUploadingSongs;
            }
            set
            {
                _countUploadingSongs = value;
                RaisePropertyChanged(nameof(CountUploadingSongs));
            }
        }
        public override bool IsModal => true;
        public override bool ShowContentInScrollView => false;
        /// <summary>
        /// Dropbox folder that uploads go to; OpenFolder keeps it ending in '/', since WriteAsync
        /// appends the file name directly.
        /// </summary>
        string currentSelectedPath = "/";
        /// <summary>
        /// Folders created with AddNewFolderAsync but not yet in Dropbox, as a suffix of
        /// currentSelectedPath such as "/new/"; empty when there are none.
        /// </summary>
        string virtualDropBoxFolder = "";
        public ExportDropBoxViewModel(INavigationService navigationService) 
            : base(navigationService)
        {
            TitleText = AppResources.ExportSongs;
            ExportFolderList = new ObservableCollection<ExportFilesInfo>();
            SelectedSongs = new List<Song>();
            AllSongs = new List<Song>();
            AllBooks = new List<Book>();
            AllSets = new List<SongsSet>();
            _cancellationExportToken = new CancellationTokenSource();
            GoBackToFolderCommand = new Command(GoBackToFolder);
            AddNewFolderCommand = new Command(AddNewFolderAsync);
            ExportSelectedCommand = new Command(ExportSelectedAsync);
        }
        async void AddNewFolderAsync()
        {
            var result = await UserDialogs.PromptAsync(AppResources.AddNewFolderName,
                string.Empty, null,
                null, "", InputType.Name);
            if (result.Ok)
            {
                // A new folder exists only as a path here; it is created in Dropbox when the first
                // file is written under it. It goes under the folder shown.
                var shownFolder = currentSelectedPath.Remove(currentSelectedPath.Length - virtualDropBoxFolder.Length).TrimEnd('/');
                // E.g. in "/music/" adding "new" gives "/new/" and path "/music/new/"; adding "x"
                // next strips "/new/" to get "/music" back and gives "/new/x/" and
                // "/music/new/x/".
                virtualDropBoxFolder = virtualDropBoxFolder.TrimEnd('/') + "/" + result.Value + "/";
                _backPath = shownFolder + virtualDropBoxFolder;
                currentSelectedPath = shownFolder + virtualDropBoxFolder;
                // A folder that exists only as a path has no entries, so the list is cleared and
                // the empty notice shown.
                IsEmptyFolderVisible = true;
                ExportFolderList.Clear();
                RaisePropertyChanged(nameof(IsEmptyFolderVisible));
                RaisePropertyChanged(nameof(ExportFolderList));
                RaisePropertyChanged(nameof(BackPath));
            }
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Null between loading and the first export; cancelling stops a running export before
            // its next song.
            if (_cancellationExportToken != null)
            {
                _cancellationExportToken.Cancel();
            }
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LoadData(parameters);
        }
        async void LoadData(INavigationParameters parameters)
        {
            if (parameters != null)
            {
                // Expects the songs as a List<Song> under ExportViewModel.ExportParameterKey; any
                // other value, no parameters or no Dropbox login sends the user back.
                SelectedSongs = parameters[ExportViewModel.ExportParameterKey] as List<Song>;
                if (SelectedSongs != null)
                {
                    _cancellationExportToken = null;
                    if (!DropBox.Logged())
                    {
                        GoBackAsync();
                        return;
                    }
                    else
                    {
                        // Books and sets are loaded because Export.GetSongForExport takes them
                        // with each song.
                        AllSongs = await SongDataStore.LoadAllAsync();
                        AllBooks = await BookDataStore.LoadAllAsync();
                        AllSets = await SongsSetDataStore.LoadAllAsync();
                        await GetListsFromDropBox();
                        RaiseAllPropertiesChanged();
                    }
                }
                else
                {
                    GoBackAsync();
                }
            }
            else
            {
                GoBackAsync();
            }
        }
        void CancelUpload()
        {
            _cancellationExportToken.Cancel();
        }
        void GoBackToFolder()
        {
            if (!string.IsNullOrEmpty(virtualDropBoxFolder))
            {
                // Drops the unsaved folders from the path, e.g. "/music/new/" with "/new/" becomes
                // "/music", whose parent "/" is then opened.
                _backPath = _backPath.Replace(virtualDropBoxFolder, "");
            }
            virtualDropBoxFolder = "";
            var segments = _backPath.TrimEnd('/').Split('/');
            if (segments.Length > 0)
            {
                // Opens the parent folder, e.g. "/a/b/c" splits into "", "a", "b", "c" and opens
                // "/a/b"; "/a" opens the top folder.
                var parentDepth = segments.Length - 2;
                if (parentDepth >= 0)
                {
                    OpenFolder("/" + string.Join("/", segments.Skip(1).Take(parentDepth)));
                }
            }
        }
        /// <summary>
        /// Lists the top folder and keeps only folders, unlike OpenFolder, which shows files too;
        /// on an exception the error goes to the console.
        /// </summary>
        async Task GetListsFromDropBox()
        {
            try
            {
                IsBusy = true;
                var list = await DropBox.ListFiles();
                foreach (var meta in list)
                {
                    if (meta.IsFolder)
                    {
                        var info = new ExportFilesInfo
                        {
                            Name = meta.Name,
                            IsFolder = meta.IsFolder,
                            IsFile = meta.IsFile,
                            Path = meta.PathLower,
                            MetaData = meta
                        };
                        ExportFolderList.Add(info);
                    }
                }
                ExportingSelected = true;
                RaisePropertyChanged(nameof(ExportFolderList));
                RaisePropertyChanged(nameof(ExportingSelected));
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Folders open on selection by their display path; picking a file only shows an alert, and
        /// null is ignored.
        /// </summary>
        public ExportFilesInfo SelectedExportFolderItem
        {
            get
            {
                return _selectedDropBoxItem;
            }
            set
            {
                if (value != null)
                {
                    _selectedDropBoxItem = value;
                    if (value.IsFolder)
                    {
                        OpenFolder(value.MetaData.PathDisplay);
                    }
                    else
                    {
                        UserDialogs.Alert(AppResources.SelectFolder);
                    }
                }
            }
        }
        /// <summary>
        /// Lists path into ExportFolderList behind a loading dialog; "/" uses the no-argument
        /// listing for the top folder, and a null result shows the empty notice. It leaves
        /// virtualDropBoxFolder as it is.
        /// </summary>
        async void OpenFolder(string path)
        {
            _backPath = path;
            currentSelectedPath = path;
            // E.g. "/Music" becomes "/Music/", so a file "Hymn.txt" is later written to
            // "/Music/Hymn.txt".
            if (!currentSelectedPath.EndsWith("/"))
            {
                currentSelectedPath += "/";
            }
            ExportFolderList.Clear();
            UserDialogs.ShowLoading();
            IList<Metadata> list;
            if (path == "/")
            {
                list = await DropBox.ListFiles();
            }
            else
            {
                list = await DropBox.ListFiles(path);
            }
            if (list == null)
            {
                IsEmptyFolderVisible = true;
            }
            else
            {
                IsEmptyFolderVisible = false;
            }
            if (list != null)
            {
                foreach (var meta in list)
                {
                    var info = new ExportFilesInfo
                    {
                        Name = meta.Name,
                        IsFolder = meta.IsFolder,
                        IsFile = meta.IsFile,
                        Path = meta.PathLower,
                        MetaData = meta
                    };
                    ExportFolderList.Add(info);
                }
            }
            UserDialogs.HideLoading();
            RaiseAllPropertiesChanged();
        }
        async void ExportSelectedAsync()
        {
            // A fresh source each run, since a previous one may already be cancelled.
            _cancellationExportToken = new CancellationTokenSource();
            exportfolder = await FileSystem.Current.LocalStorage.GetFolderAsync(ConnectionProvider.DocumentsPath);
            // ReplaceExisting starts from an empty Exports folder; it is deleted after the loop.
            exportfolder = await exportfolder.CreateFolderAsync("Exports", CreationCollisionOption.ReplaceExisting);
            var exported = 0;
            if (SelectedSongs != null && SelectedSongs.Count > 0)
            {
                IsUploading = true;
                RaisePropertyChanged(nameof(IsUploading));
                await Task.Delay(1500);
                // Only songs with IsSelected set are exported; the loop stops before the next song
                // once cancellation is requested.
                foreach (var aSong in SelectedSongs)
                {
                    if (_cancellationExportToken.Token.IsCancellationRequested)
                    {
                        break;
                    }
                    if (aSong.IsSelected)
                    {
                        exported++;
                        // The total counts the whole list, selected or not: with 3 songs of which
                        // 2 are selected, the label reads "(1 / 3)" then "(2 / 3)".
                        CountUploadingSongs = $"({exported} / {SelectedSongs.Count})";
                        var bytes = await Export.GetSongForExport(aSong, AllBooks, AllSets);
                        CurrentUploadingSong = aSong.Name;
                        RaisePropertyChanged(nameof(CurrentUploadingSong));
                        var file = aSong.Name;
                        // Songs not in the default format keep their file's extension, e.g. "Hymn"
                        // from "hymn.pdf" becomes "Hymn.pdf"; others get ".txt".
                        if (!aSong.IsDefaultFormat())
                        {
                            file = aSong.Name + Path.GetExtension(aSong.FileName);
                        }
                        else
                        {
                            file = file + ".txt";
                        }

                        await WriteAsync(currentSelectedPath, file, bytes);
                    }
                }
                // This also runs after a cancelled loop; the Dropbox folder is then reopened to
                // show what was uploaded, and the done alert is shown.
                await exportfolder.DeleteAsync();
                SelectedSongs = new List<Song>();
                IsUploading = false;
                OpenFolder(currentSelectedPath);
                RaiseAllPropertiesChanged();
                UserDialogs.Alert(AppResources.ExportDone);

            }
            else
            {
                UserDialogs.Alert(AppResources.NoSongSelected);
                GoBackAsync();
            }
        }
        /// <summary>
        /// Writes the bytes to a file in the local export folder, reads that file back and uploads
        /// it to filePath + fileName, so filePath must end in '/'. A cancelled token returns at
        /// once; ExportSelectedAsync passes none.
        /// </summary>
        public async Task WriteAsync(string filePath, string fileName, byte[] contentBytes, CancellationToken token = default(CancellationToken))
        {
            if (token.IsCancellationRequested)
                return;
            var file = await exportfolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            using (var stream = await file.OpenAsync(XamStorage.FileAccess.ReadAndWrite))
            {
                stream.Write(contentBytes, 0, contentBytes.Length);
            }
            using var fileStream = file.OpenAsync(XamStorage.FileAccess.ReadAndWrite).Result;
            var bytes = StreamExtensions.ToByteArray(fileStream);
            var dropBoxFilePath = $"{filePath}{fileName}";
            await DropBox.WriteFile(bytes, dropBoxFilePath);
            // After an upload the current folder exists in Dropbox, so a later new folder is built
            // on currentSelectedPath alone.
            virtualDropBoxFolder = "";
        }
    }
}
