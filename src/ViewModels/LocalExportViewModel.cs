/*
 * Exports chosen songs into a folder that the user browses inside the device documents folder.
 * CurrentPath and BackPath are held relative to the documents folder and are joined to
 * _documentFolder.Path for every file-system call. Navigation must pass a List<Song>; songs, books
 * and sets are then loaded so Export.GetSongForExport can build each file. OpenFolder lists a
 * folder through LoadFileList. ExportAsync writes each selected song into a dated subfolder and
 * records the paths. It then adds the database path and zips everything into a dated backup
 * archive in the current folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using Prism.Navigation;
using Prism.Services;
using SongTextBook.Helpers;
using SongTextBook.Model;
using Xamarin.Forms;
using XamStorage;

namespace SongTextBook.ViewModels
{
    public class LocalExportViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced at the start of each export; CancelUpload cancels it, and the token is checked
        /// only between songs, so a song already being written finishes.
        /// </summary>
        private CancellationTokenSource _cancellationExportToken;
        private IFolder _documentFolder;

        /// <summary>
        /// Holds written song file paths plus the database path for the zip; this class only ever
        /// adds to it.
        /// </summary>
        private readonly List<string> savedFiles = new List<string>();

        public bool IsUploading { get; set; }

        public bool GoBackPathVisible { get; set; }

        /// <summary>
        /// Computed, so it refreshes on screen only when RaiseAllPropertiesChanged runs.
        /// </summary>
        public bool IsEmptyFolderVisible => ExportFileList.Count == 0;

        public string BackPath { get; set; }

        public string CountUploadingSongs { get; set; }

        public string CurrentUploadingSong { get; set; }

        public string CurrentPath { get; set; }

        public string CurrentFolder { get; set; }

        public ObservableCollection<ExportFilesInfo> ExportFileList { get; set; }

        private ExportFilesInfo _selectedExportFolderItem;

        /// <summary>
        /// Null values, as sent when a list clears its selection, are ignored and the last item
        /// kept; choosing a folder navigates into it, while choosing a file only stores it.
        /// </summary>
        public ExportFilesInfo SelectedExportFolderItem
        {
            get { return _selectedExportFolderItem; }

            set
            {
                if (value != null)
                {
                    _selectedExportFolderItem = value;

                    if (_selectedExportFolderItem.IsFolder)
                    {
                        OpenFolder(_selectedExportFolderItem.Path);
                    }
                }
            }
        }

        public List<Song> SelectedSongs { get; set; }

        public List<SongsSet> AllSets { get; set; }

        public List<Book> AllBooks { get; set; }

        public List<Song> AllSongs { get; set; }

        public ICommand CancleUploadCommand => new Command(CancelUpload);

        public ICommand GoBackToFolderCommand { get; set; }

        public ICommand AddNewFolderCommand { get; set; }

        public ICommand ExportCommand { get; set; }

        public ICommand DeleteFolderCommand { get; set; }

        public override bool IsModal => true;

        public override bool ShowContentInScrollView => false;
        
        public LocalExportViewModel(INavigationService navigationService)            
            : base(navigationService)
        {
            TitleText = Resources.AppResources.ExportSongs;
            ExportFileList = new ObservableCollection<ExportFilesInfo>();
            SelectedSongs = new List<Song>();

            AllSongs = new List<Song>();
            AllBooks = new List<Book>();
            AllSets = new List<SongsSet>();

            _cancellationExportToken = new CancellationTokenSource();

            GoBackToFolderCommand = new Command(GoBackToFolder);
            AddNewFolderCommand = new Command(AddNewFolderAsync);
            ExportCommand = new Command(ExportAsync);
            DeleteFolderCommand = new Command<ExportFilesInfo>(DeleteFolder);
        }

        /// <summary>
        /// The documents folder is fetched first because every later path is built on it; a missing
        /// parameter set or a value that is not a List&lt;Song&gt; under
        /// ExportViewModel.ExportParameterKey sends the user back.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            _documentFolder = await FileSystem.Current.DocumentsFolderAsync();

            if (parameters != null)
            {
                SelectedSongs = parameters[ExportViewModel.ExportParameterKey] as List<Song>;

                if (SelectedSongs == null)
                {
                    GoBackAsync();
                }
                else
                {
                    CurrentPath = _documentFolder.Path;

                    AllSongs = await SongDataStore.LoadAllAsync();
                    AllBooks = await BookDataStore.LoadAllAsync();
                    AllSets = await SongsSetDataStore.LoadAllAsync();
                    // OpenFolder("") replaces the full documents path set above with the relative
                    // root "".
                    OpenFolder("");
                    RaiseAllPropertiesChanged();
                }
            }
            else
            {
                GoBackAsync();
            }
        }

        /// <summary>
        /// Entries with an empty name are ignored; otherwise the name replaces "#name#" in the
        /// confirm text, the folder or file is deleted from the current folder, and the listing is
        /// reloaded.
        /// </summary>
        private async void DeleteFolder(ExportFilesInfo exportFilesInfo)
        {
            if (!string.IsNullOrEmpty(exportFilesInfo.Name))
            {
                var text = DeleteWithNameTxt.Replace("#name#", exportFilesInfo.Name);
                var delete = await UserDialogs.ConfirmAsync("", text);

                if (!delete)
                {
                    return;
                }

                var folder = await FileSystem.Current.GetFolderFromPathAsync(_documentFolder.Path + CurrentPath);

                if (exportFilesInfo.IsFolder)
                {
                    var f = await folder.GetFolderAsync(exportFilesInfo.Name);
                    await f.DeleteAsync();
                }
                else if (exportFilesInfo.IsFile)
                {
                    var f = await folder.GetFileAsync(exportFilesInfo.Name);
                    await f.DeleteAsync();
                }

                OpenFolder(CurrentPath);
            }
        }

        /// <summary>
        /// Cancel or an empty name does nothing; an existing folder with the same name is replaced
        /// because of ReplaceExisting.
        /// </summary>
        private async void AddNewFolderAsync()
        {
            PromptResult result = await UserDialogs.PromptAsync(Resources.AppResources.AddNewFolderName, string.Empty, inputType: InputType.Name);

            if (result.Ok && !string.IsNullOrEmpty(result.Value))
            {
                var folder = await FileSystem.Current.GetFolderFromPathAsync(_documentFolder.Path + CurrentPath);
                await folder.CreateFolderAsync(result.Value, CreationCollisionOption.ReplaceExisting);
                OpenFolder(CurrentPath);
            }
        }

        private void CancelUpload()
        {
            _cancellationExportToken.Cancel();
            OpenFolder(CurrentPath);
        }

        /// <summary>
        /// Drops the last path segment: "/Songs/Old" splits into "", "Songs", "Old", and joining
        /// indices 0 and 1 gives "/Songs"; "/Songs" splits into "", "Songs" and gives "" (the
        /// root). Any exception falls back to the root.
        /// </summary>
        private void GoBackToFolder()
        {
            try
            {
                if (BackPath == _documentFolder.Path)
                {
                    return;
                }

                var backPathSplited = BackPath.Split('/');

                if (backPathSplited.Length > 0 && backPathSplited.Length - 2 >= 0)
                {
                    var path = "";
                    for (var i = 0; i <= backPathSplited.Length - 2; i++)
                    {
                        path = path + (i > 0 ? ("/" + backPathSplited[i]) : backPathSplited[i]);
                    }

                    OpenFolder(path);
                }
                else
                {
                    if (backPathSplited.Length > 0)
                    {
                        OpenFolder(backPathSplited[1]);
                    }
                    else
                    {
                        OpenFolder("");
                    }
                }
            }
            catch
            {
                OpenFolder("");
            }
        }

        /// <summary>
        /// Sets BackPath and CurrentPath to the same value, so going back from here removes one
        /// segment; the back control is shown only away from the root, and listing errors appear as
        /// a toast with the exception message.
        /// </summary>
        private async void OpenFolder(string path)
        {
            BackPath = path;
            CurrentPath = path;
            ExportFileList.Clear();
            ExportFileList = new ObservableCollection<ExportFilesInfo>();

            GoBackPathVisible = !string.IsNullOrEmpty(path);

            try
            {
                var rootFolder = await FileSystem.Current.GetFolderFromPathAsync(_documentFolder.Path + path);
                
                await LoadFileList(rootFolder);
            }
            catch (Exception e)
            {
                ShowInfo(e.Message, ToastPosition.Bottom, "info.png");
            }

            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Folders and files are fetched in separate try blocks, so a failure in one still lists
        /// the other; the only value returned is true.
        /// </summary>
        private async Task<bool> LoadFileList(IFolder rootFolder)
        {
            IsBusy = true;

            List<ExportFilesInfo> folderList = new List<ExportFilesInfo>();
            List<ExportFilesInfo> fileList = new List<ExportFilesInfo>();

            IList<IFolder> folders = null;

            try
            {
                folders = await rootFolder.GetFoldersAsync();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }


            IList<IFile> files = null;

            try
            {
                files = await rootFolder.GetFilesAsync();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }


            if (folders != null)
            {
                foreach (var f in folders)
                {
                    // Names starting with "." are skipped for both folders and files.
                    if (f.Name.StartsWith("."))
                    {
                        continue;
                    }

                    // Folder paths are stored relative to the documents folder for OpenFolder;
                    // file entries keep the full path.
                    var folder = new ExportFilesInfo
                    {
                        IsFolder = true,
                        IsFile = false,
                        Name = f.Name,
                        Path = f.Path.Replace(_documentFolder.Path, "")
                    };

                    folderList.Add(folder);
                }
            }

            if (files != null)
            {
                foreach (var f in files)
                {
                    if (f.Name.StartsWith("."))
                    {
                        continue;
                    }

                    var file = new ExportFilesInfo
                    {
                        IsFolder = false,
                        IsFile = true,
                        Name = f.Name,
                        Path = f.Path
                    };

                    fileList.Add(file);
                }
            }

            // A new collection replaces the bound one instead of being cleared, which is why all
            // properties are raised at the end.
            ExportFileList = new ObservableCollection<ExportFilesInfo>();

            if (folderList.Count > 0)
            {
                folderList = folderList.OrderBy(f => f.Name).ToList();

                foreach (var folder in folderList)
                {
                    ExportFileList.Add(folder);
                }
            }

            if (fileList.Count > 0)
            {
                fileList = fileList.OrderBy(f => f.Name).ToList();

                foreach (var file in fileList)
                {
                    ExportFileList.Add(file);
                }
            }

            IsBusy = false;

            RaiseAllPropertiesChanged();
            return true;
        }

        /// <summary>
        /// A fresh token source per run means a cancel from an earlier run does not stop this one.
        /// </summary>
        private async void ExportAsync()
        {
            _cancellationExportToken = new CancellationTokenSource();

            var exported = 0;

            if (SelectedSongs != null && SelectedSongs.Count > 0)
            {
                IsUploading = true; RaisePropertyChanged(nameof(IsUploading));
                // The delay runs after the uploading view is shown and before any song is written.
                await Task.Delay(1500);

                foreach (var aSong in SelectedSongs)
                {
                    if (_cancellationExportToken.Token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Only songs flagged IsSelected are written, but the total is the whole list,
                    // so 3 flagged songs out of 5 end at "(3 / 5)".
                    if (aSong.IsSelected)
                    {
                        CountUploadingSongs = "(" + ++exported + " / " + SelectedSongs.Count + ")";
                        RaisePropertyChanged(nameof(CountUploadingSongs));

                        var songBytes = await Export.GetSongForExport(aSong, AllBooks, AllSets);

                        CurrentUploadingSong = aSong.Name;
                        RaisePropertyChanged(nameof(CurrentUploadingSong));

                        await WriteFile(aSong, songBytes);
                    }
                }

                // The database file goes into every archive; a cancelled run still reaches this
                // point, so the archive holds the songs written before the cancel.
                savedFiles.Add(ConnectionProvider.DbPath);

                if (savedFiles.Any())
                {
                    // The archive sits in the current folder, named with the yyyy_MM_dd pattern
                    // followed by "_SongTextBook_BackUp.zip".
                    var path = (await FileSystem.Current.GetFolderFromPathAsync(_documentFolder.Path + CurrentPath)).Path + "/" + DateTime.Now.ToString("yyyy_MM_dd") + "_SongTextBook_BackUp.zip";
                    Helpers.Common.ExportZip(savedFiles.ToArray(), path);
                }

                SelectedSongs = new List<Song>();

                IsUploading = false;

                RaiseAllPropertiesChanged();

                UserDialogs.Alert(Resources.AppResources.ExportDone);

                OpenFolder(CurrentPath);
            }
            else
            {
                // With no songs passed in, the screen alerts and closes.
                UserDialogs.Alert(Resources.AppResources.NoSongSelected);
                GoBackAsync();
            }
        }

        /// <summary>
        /// Songs go into a "yyyy_MM_dd_SongTextBook_Files" subfolder of the current folder, opened
        /// if it exists, so exports on the same day share it.
        /// </summary>
        private async Task WriteFile(Song aSong, byte[] songByte)
        {
            var folder = await (await FileSystem.Current.GetFolderFromPathAsync(_documentFolder.Path + CurrentPath))
                    .CreateFolderAsync(DateTime.Now.ToString("yyyy_MM_dd") + "_SongTextBook_Files", CreationCollisionOption.OpenIfExists);

            // Default-format songs become "Name.txt"; others keep the extension of their FileName,
            // so Name "Hymn" with FileName "x.abc" gives "Hymn.abc"; same-named files are
            // overwritten.
            var fileName = aSong.IsDefaultFormat() ? aSong.Name + ".txt" : aSong.Name + System.IO.Path.GetExtension(aSong.FileName);
            var file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                stream.Write(songByte, 0, songByte.Length);  
            }

            // The written path is recorded so ExportAsync can include it in the zip.
            savedFiles.Add(file.Path);
        }
    }
}
