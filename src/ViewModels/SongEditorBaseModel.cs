/*
 * Shared view model for creating and editing a song, either as plain text or as an attached file
 * shown as an image or in a web view. On navigation it loads user settings and the chord list,
 * then fills its fields from a Song passed under ParameterKey, or starts a blank text song when
 * none is passed. Picking a file or taking a photo copies the data into the songs folder and sets
 * SelectedFileName and SelectedFilePath. OnSave copies the fields into CurrentSong, inserts or
 * updates it, and publishes ReloadSongListEvent. Transposing rewrites SongText from the saved text
 * using the offset kept in _currentTranspose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SongTextBook.Model;
using Xamarin.Forms;
using XamStorage;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using SongTextBook.Services.Events;
using static SongTextBook.Model.Enums;
using SongTextBook.Helpers;
using Prism.Navigation;
using SongTextBook.Resources;
using Plugin.Media.Abstractions;
using Plugin.Media;
using DevicePlatform = Xamarin.Essentials.DevicePlatform;
using SongTextBook.Controls;

namespace SongTextBook.ViewModels
{
    public class SongEditorBaseModel : BaseViewModel
    {
        private UserSettings _currentUserSettings;
        /// <summary>
        /// Offset applied to the saved text by the transpose commands. It stays between -11 and 11,
        /// wraps to 0 past either end, and is reset to 0 after each save.
        /// </summary>
        private int _currentTranspose = 0;
        private string _selectedChord;
        private bool _isMol = false;
        private List<string> _chords;
        private bool _isDefaultFormat;
        /// <summary>
        /// Key for the Song read in LoadData and for this view model added to the parameters in
        /// OnNavigatedFrom.
        /// </summary>
        public static string ParameterKey = "currentsong";

        /// <summary>
        /// Each get builds a new Command, as DeleteCommand and SaveCommand also do.
        /// </summary>
        public ICommand TransposeUpCommand
        {
            get
            {
                return new Command(TransposeUp);
            }
        }
        public ICommand TransposeDownCommand
        {
            get
            {
                return new Command(TransposeDown);
            }
        }
        public ICommand OpenOrCloseAdditionalCommand { get; set; }
        public ICommand PickFileCommand { get; set; }
        public ICommand TakePhotoCommand { get; set; }
        public ICommand DeleteCurrentFileCommand { get; set; }
        public ICommand DeleteCommand
        {
            get
            {
                return new Command(DeleteSong);
            }
        }
        public ICommand ToUpperCommand { get; set; }

        public Song CurrentSong { get; set; }

        public string Name { get; set; }
        public string Artist { get; set; }
        public string ChordKey { get; set; }
        public string Tempo { get; set; }

        /// <summary>
        /// Follows IsAdditionalVisible. OpenOrCloseAdditional raises change events for both, since
        /// this property has no setter of its own.
        /// </summary>
        public string AdditionalIcon
        {
            get
            {
                if (IsAdditionalVisible)
                {
                    return "minus.png";
                }
                else
                {
                    return "plus.png";
                }
            }
        }

        public bool IsMol
        {
            get
            {
                return _isMol;
            }
            set
            {
                _isMol = value;
                // Without loaded settings only the flag is stored; the chord list and the selected
                // chord stay as they were.
                if (CurrentUserSettings == null) return;
                // Minor mode swaps the chord list and appends "m" to the selected chord, for
                // example "A" becomes "Am". A chord that already ends in m is left alone. The
                // chord is kept first, as the swap clears the picker's choice.
                var chord = SelectedChord;
                if (_isMol)
                {
                    Chords = Common.GetChordsInMol(CurrentUserSettings.UseAisInsteadOfBb, CurrentUserSettings.UseHInsteadOfB, true);
                }
                else
                {
                    Chords = Common.GetChords(CurrentUserSettings.UseAisInsteadOfBb, CurrentUserSettings.UseHInsteadOfB, true);
                }
                
                if (_isMol && !string.IsNullOrEmpty(chord) && !chord.EndsWith("m"))
                {
                    chord = chord + "m";
                }
                SelectedChord = chord;

                RaisePropertyChanged(nameof(IsMol));
                RaisePropertyChanged(nameof(Chords));
                RaisePropertyChanged(nameof(SelectedChord));
            }
        }

        public List<string> Chords
        {
            get
            {
                return _chords;
            }
            set
            {
                _chords = value;
                RaisePropertyChanged(nameof(Chords));
            }
        }

        /// <summary>
        /// The setter also writes ChordKey, so the chord picked here is the key OnSave stores.
        /// </summary>
        public string SelectedChord
        {
            get
            {
                return _selectedChord;
            }
            set
            {
                if (string.IsNullOrEmpty(value) && value == AppResources.SelectChord)
                {
                    _selectedChord = AppResources.SelectChord;
                    return;
                }

                _selectedChord = value;
                ChordKey = value;
                RaisePropertyChanged(nameof(SelectedChord));
            }
        }

        /// <summary>
        /// True when no song is loaded or the loaded one has no name yet.
        /// </summary>
        public bool IsNewSong
        {
            get
            {
                return CurrentSong?.Name == null;
            }
        }

        public bool IsAdditionalVisible { get; set; }

        public bool IsDefaultFormat
        {
            get
            {
                return _isDefaultFormat;
            }
            set
            {
                _isDefaultFormat = value;
                RaisePropertyChanged(nameof(IsDefaultFormat));
            }
        }

        public bool IsEditMode { get; set; }

        public string SelectedFileName { get; set; }

        public string SelectedFilePath { get; set; }

        public string SongNr { get; set; }

        public string SongText { get; set; }

        public ContentView ViewerCtrl { get; set; }

        public List<Song> AllSongs { get; set; }

        public bool CanDelete
        {
            get
            {
                return CurrentSong != null;
            }
        }

        /// <summary>
        /// CurrentSong starts as an empty Song. LoadData replaces it with whatever arrived under
        /// ParameterKey, which may be null.
        /// </summary>
        public SongEditorBaseModel(INavigationService navigationService) : base(navigationService)
        {
            CurrentSong = new Song();
            ViewerCtrl = new ContentView();
            OpenOrCloseAdditionalCommand = new Command(OpenOrCloseAdditional);
            PickFileCommand = new Command(PickFileAsync);
            TakePhotoCommand = new Command(TakePhoto);
            DeleteCurrentFileCommand = new Command(DeleteCurrentFile);
            ToUpperCommand = new Command(ToUpper);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LoadData(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // This view model is added under the same key used to pass a Song in, so the
            // navigation's target can read the editor back.
            parameters.Add(ParameterKey, this);
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Because this is async void, OnNavigatedTo returns before loading finishes. The chord
        /// list starts in major form, with false for both naming flags when no settings record
        /// exists.
        /// </summary>
        private async void LoadData(INavigationParameters parameters)
        {
            await LoadUserDataAsync();
            Chords = Common.GetChords(CurrentUserSettings?.UseAisInsteadOfBb ?? false, CurrentUserSettings?.UseHInsteadOfB ?? false, true);
            if (parameters != null)
            {
                // The as Song cast gives null when the value is not a Song. The editor then starts
                // a blank text song, and CurrentSong stays null until OnSave creates one.
                CurrentSong = parameters[ParameterKey] as Song;
                if (CurrentSong != null)
                {
                    // A passed song opens in edit mode, so OnSave updates it instead of inserting
                    // it.
                    OpenSong(true);
                }
                else
                {
                    IsDefaultFormat = true;
                    RaiseAllPropertiesChanged();
                }
            }
            else
            {
                IsDefaultFormat = true;
                RaiseAllPropertiesChanged();
            }
        }

        private void ToUpper()
        {
            SongText = Common.UpperText(SongText);
            RaisePropertyChanged(nameof(SongText));
        }

        /// <summary>
        /// For a text song only the text is cleared. For an attached file, the copied file is
        /// deleted at once outside edit mode. In edit mode the stored song's file is left for
        /// OnSave, which deletes it when the song is saved as text.
        /// </summary>
        private async void DeleteCurrentFile()
        {
            if (IsDefaultFormat)
            {
                SongText = "";
                RaisePropertyChanged(nameof(SongText));
                return;
            }

            if (!IsEditMode && !string.IsNullOrEmpty(SelectedFilePath))
            {
                await Common.DeleteFile(SelectedFileName);
            }

            SelectedFilePath = "";
            SelectedFileName = "";
            IsDefaultFormat = true;
            // A fresh empty ContentView replaces the viewer, and its change event lets the view
            // rebind to it.
            ViewerCtrl = new ContentView();
            RaisePropertyChanged(nameof(ViewerCtrl));
        }

        /// <summary>
        /// Returns before the loading dialog is shown when the camera gives no photo. Otherwise the
        /// photo bytes are saved to the songs folder under the current tick count plus ".jpg" and
        /// shown as an image. Any exception is shown as a toast, and the dialog is hidden
        /// afterward.
        /// </summary>
        private async void TakePhoto()
        {
            try
            {
                var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                if (photo == null)
                    return;

                ShowLoadingDialog(AppResources.Loading);
                await Task.Delay(1000);
                using var photoStream = photo.GetStream();
                byte[] datas = Common.GetByte(photoStream);

                string fileName = DateTime.Now.Ticks.ToString() + "." + SongFormat.jpg.ToString();
                await Common.SaveFile(datas, fileName);
                var folder = await Common.GetSongsFolder();

                SelectedFileName = fileName;
                // The path joins folder and name with "//", the same form OpenSong builds for
                // stored songs.
                SelectedFilePath = folder.Path + "//" + fileName;
                SongText = "";
                IsDefaultFormat = false;
                LoadCtrlViewer(SongFormat.jpg);
                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                ShowInfo(ex.Message, ToastPosition.Bottom, "info.png");
            }
            HideLoadingDialog();
        }

        /// <summary>
        /// A cancelled pick returns before anything changes. Readable formats are parsed into a new
        /// Song and opened outside edit mode, so saving inserts it. Other formats are copied into
        /// the songs folder under a tick-count name with their own extension and shown in the
        /// viewer.
        /// </summary>
        private async void PickFileAsync()
        {
            try
            {
                var fileData = await CrossFilePicker.Current.PickFile();

                if (fileData == null)
                    return;

                ShowLoadingDialog(AppResources.Loading);
                await Task.Delay(1000);
                var currentFormat = Common.GetSongFormat(fileData.FileName);
                if (Common.IsReadableFile(currentFormat))
                {
                    using (var streamReader = new System.IO.StreamReader(fileData.GetStream()))
                    {
                        // CurrentSong is replaced by the imported song, whose text becomes the
                        // base for later transposes.
                        CurrentSong = Import.GetSong(streamReader.ReadToEnd(), currentFormat);
                        CurrentSong.Modified = DateTime.Now;
                        OpenSong();
                    }
                }
                else
                {
                    string fileName = DateTime.Now.Ticks.ToString() + "." + currentFormat.ToString();

                    // On Android a format not allowed there is refused before any copy is saved.
                    // This return skips the HideLoadingDialog after the try, so the dialog is
                    // hidden here.
                    if (Device.RuntimePlatform == DevicePlatform.Android.ToString() && !Common.IsAndroidAllowedFile(currentFormat))
                    {
                        await Task.Delay(1000);
                        HideLoadingDialog();
                        ShowInfo(AppResources.NotSuportedFormat, ToastPosition.Bottom, "info.png");
                        return;
                    }

                    await Common.SaveFile(fileData.DataArray, fileName);
                    var folder = await Common.GetSongsFolder();

                    SelectedFileName = fileName;
                    SelectedFilePath = folder.Path + "//" + fileName;
                    SongText = "";
                    IsDefaultFormat = false;
                    LoadCtrlViewer(currentFormat);
                }
                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                ShowInfo(ex.Message, ToastPosition.Bottom, "info.png");
            }
            // Runs on the success path and after the catch.
            HideLoadingDialog();
        }

        private void OpenOrCloseAdditional()
        {
            IsAdditionalVisible = !IsAdditionalVisible;
            RaisePropertyChanged(nameof(IsAdditionalVisible));
            RaisePropertyChanged(nameof(AdditionalIcon));
        }

        /// <summary>
        /// Empty text gives null. Other text goes through int.Parse, which throws on input such as
        /// "12a" or values outside the int range, and OnSave's catch then shows the error alert.
        /// </summary>
        private int? GetSongNr()
        {
            int? nr = null;
            if (!string.IsNullOrEmpty(SongNr))
            {
                nr = int.Parse(SongNr);
            }
            return nr;
        }

        /// <summary>
        /// Readable formats have no viewer and return at once. jpg, jpeg, png and HEIC files go to
        /// an ImageZoom, and any other format goes to a CustomWebView pointed at SelectedFilePath,
        /// so the path must be set before this is called. The new control replaces the content of
        /// the existing ViewerCtrl.
        /// </summary>
        private void LoadCtrlViewer(SongFormat currentFormat)
        {
            if (Common.IsReadableFile(currentFormat))
                return;

            IsDefaultFormat = false;
            var webviewCtrl = new CustomWebView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            List<SongFormat> imgFormats = new List<SongFormat>()
            {
                SongFormat.jpg,
                SongFormat.jpeg,
                SongFormat.png,
                SongFormat.HEIC
            };

            if (Device.RuntimePlatform == DevicePlatform.Android.ToString())
            {
                if (imgFormats.Contains(currentFormat))
                {
                    var imageCtrl = new ImageZoom()
                    {
                        ImgSource = SelectedFilePath,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    ViewerCtrl.Content = imageCtrl;
                    return;
                }
                webviewCtrl.Uri = SelectedFilePath;
                ViewerCtrl.Content = webviewCtrl;
            }
            else
            {
                if (imgFormats.Contains(currentFormat))
                {
                    var imageCtrl = new ImageZoom()
                    {
                        ImgSource = SelectedFilePath,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    ViewerCtrl.Content = imageCtrl;
                    return;
                }
                webviewCtrl.Uri = SelectedFilePath;
                ViewerCtrl.Content = webviewCtrl;
            }
        }

        /// <summary>
        /// Nothing happens when no song is loaded or the user declines. The song is removed from
        /// the store first, then its attached file for non-text formats. After that, lists are told
        /// to reload and the page closes. Any exception shows the error alert.
        /// </summary>
        private async void DeleteSong()
        {
            try
            {
                if (CurrentSong != null)
                {
                    var confirmResult = await UserDialogs.ConfirmAsync(AppResources.ConfirmMsg, AppResources.Delete);
                    if (!confirmResult)
                    {
                        return;
                    }
                    await SongDataStore.RemoveAsync(CurrentSong);
                    if (!CurrentSong.IsDefaultFormat())
                    {
                        await Common.DeleteFile(CurrentSong.FileName);
                    }
                    CurrentSong = null;
                    EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
                    ShowInfo(DeleteSuccessfulTxt, ToastPosition.Bottom, "info.png");
                    CloseAsync();
                }

            }
            catch (Exception)
            {
                UserDialogs.Alert(AppResources.Error);
            }
        }

        /// <summary>
        /// Copies CurrentSong into the editable fields. For an attached file it awaits the songs
        /// folder, so the rest of this async void method, including the chord selection, may run
        /// after the caller has moved on.
        /// </summary>
        private async void OpenSong(bool isEditMode = false)
        {
            IsEditMode = isEditMode;
            Name = CurrentSong.Name;
            Artist = CurrentSong.Artist;
            ChordKey = CurrentSong.ChordKey;
            // A missing number becomes null, which GetSongNr turns back into null on save.
            SongNr = CurrentSong.SongNr?.ToString();
            Tempo = CurrentSong.Tempo;
            IsDefaultFormat = CurrentSong.IsDefaultFormat();
            if (IsDefaultFormat)
            {
                SongText = CurrentSong.SongText;
            }
            else
            {
                SelectedFileName = CurrentSong.FileName;
                var folder = await Common.GetSongsFolder();
                SelectedFilePath = folder.Path + "//" + SelectedFileName;
                LoadCtrlViewer(CurrentSong.Format);
            }
            // A key ending in m switches the view to minor mode, which reloads the chord list,
            // before the key is chosen from it.
            if (!string.IsNullOrEmpty(ChordKey) && ChordKey.EndsWith("m"))
            {
                IsMol = true;
            }
            SelectedChord = CurrentSong.ChordKey;
            RaiseAllPropertiesChanged();

        }

        public ICommand SaveCommand
        {
            get
            {
                return new Command(OnSave);
            }
        }

        /// <summary>
        /// Checks run in order: the limited-edition cap, a missing name, then a duplicate name for
        /// a new song. Each failure shows a toast and stores nothing. The name comparison is exact,
        /// so "Song" and "song" count as different.
        /// </summary>
        private async void OnSave()
        {
            try
            {
                // Limited edition: a new song is refused once 10 songs exist. Edits are always
                // allowed. The checks use the songs stored by now.
                AllSongs = await SongDataStore.LoadAllAsync();
                if (!IsEditMode && AppInfo.IsLittleApp && AllSongs.Count >= 10)
                {
                    ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");
                    return;
                }

                if (string.IsNullOrEmpty(Name))
                {
                    ShowInfo(AddSongNameTxt, ToastPosition.Bottom, "info.png");
                    return;
                }

                if (!IsEditMode && AllSongs.Any(x => x.Name == Name))
                {
                    ShowInfo(AppResources.SongNameExist, ToastPosition.Bottom, "info.png");
                    return;
                }

                // CurrentSong is null, for example, when the page opened without a song. The new
                // song is text unless a file was selected.
                if (CurrentSong == null)
                {
                    CurrentSong = new Song();
                    if (string.IsNullOrEmpty(SelectedFileName))
                    {
                        CurrentSong.Format = SongFormat.txt;
                    }
                    else
                    {
                        CurrentSong.Format = Common.GetSongFormat(SelectedFileName);
                    }
                }

                // For an attached file, the stored name and format follow the file currently
                // selected and replace any earlier one.
                if (!IsDefaultFormat)
                {
                    CurrentSong.FileName = SelectedFileName;
                    CurrentSong.Format = Common.GetSongFormat(SelectedFileName);
                }

                CurrentSong.Name = Name;
                CurrentSong.Artist = Artist;
                CurrentSong.ChordKey = ChordKey;
                CurrentSong.SongNr = GetSongNr();
                CurrentSong.SongText = SongText;
                CurrentSong.Tempo = Tempo;
                CurrentSong.Modified = DateTime.Now;

                if (IsEditMode)
                {
                    // Switching an attached song back to text deletes its old file, and the song is
                    // saved as text.
                    if (IsDefaultFormat && !CurrentSong.IsDefaultFormat())
                    {
                        await Common.DeleteFile(CurrentSong.FileName);
                        CurrentSong.FileName = null;
                        CurrentSong.Format = SongFormat.txt;
                    }
                    await SongDataStore.SaveOrUpdateAsync(CurrentSong);
                }
                else
                {
                    await SongDataStore.InsertAsync(CurrentSong);
                    // The song is stored now, so a further save on this page updates it.
                    IsEditMode = true;
                }
                // The stored text is the text shown now, so a later transpose starts from it.
                _currentTranspose = 0;
                ShowInfo(SavedTxt, ToastPosition.Bottom, "info.png");
                EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
            }
            catch (Exception)
            {
                UserDialogs.Alert(AppResources.Error);
            }
        }

        /// <summary>
        /// Does nothing on empty text. For a saved song, three presses give offsets 1, 2 and 3, and
        /// each time the saved text is transposed by the whole offset. A press at 11 wraps to 0 and
        /// restores the saved text without calling Common.Transpose.
        /// </summary>
        private void TransposeUp()
        {
            if (_currentTranspose == 12)
            {
                return;
            }

            if (!string.IsNullOrEmpty(SongText))
            {
                _currentTranspose = _currentTranspose == 11 ? 0 : _currentTranspose + 1;
                // A saved song is transposed from its saved text rather than the shown text, so
                // steps don't compound. Unsaved edits are replaced by the stored text. A new song
                // has no saved text, so its shown text moves one step.
                var originalText = CurrentSong != null ? CurrentSong.SongText : SongText;
                var step = CurrentSong != null ? _currentTranspose : 1;
                string result = "";
                if (step == 0)
                {
                    result = originalText;
                }
                else
                {
                    result = Common.Transpose(originalText, step, CurrentUserSettings?.UseAisInsteadOfBb ?? false, CurrentUserSettings?.UseHInsteadOfB ?? false);
                }
                // An empty result counts as a failure: the alert shows and the shown text is not
                // replaced.
                if (string.IsNullOrEmpty(result))
                {
                    UserDialogs.Alert(AppResources.Error);
                    return;
                }
                SongText = result;
                RaisePropertyChanged(nameof(SongText));
            }
        }

        /// <summary>
        /// Mirrors TransposeUp: offsets go -1, -2 and so on, and wrap from -11 to 0. A new song
        /// moves its shown text one step down per press.
        /// </summary>
        private void TransposeDown()
        {
            if (_currentTranspose == -12)
            {
                return;
            }

            if (!string.IsNullOrEmpty(SongText))
            {
                _currentTranspose = _currentTranspose == -11 ? 0 : _currentTranspose - 1;
                var originalText = CurrentSong != null ? CurrentSong.SongText : SongText;
                var step = CurrentSong != null ? _currentTranspose : -1;
                string result = "";
                if (step == 0)
                {
                    result = originalText;
                }
                else
                {
                    result = Common.Transpose(originalText, step, CurrentUserSettings?.UseAisInsteadOfBb ?? false, CurrentUserSettings?.UseHInsteadOfB ?? false);
                }

                if (string.IsNullOrEmpty(result))
                {
                    UserDialogs.Alert(AppResources.Error);
                    return;
                }

                SongText = result;
                RaisePropertyChanged(nameof(SongText));
            }
        }
    }
}
