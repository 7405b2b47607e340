/*
 * Serves as the shared base for the app's Prism view models. It exposes bindable style values and
 * localized texts, resolves services from the Prism container at construction, and wraps
 * navigation, dialogs and a song import routine for derived pages. Commands route through virtual
 * hooks (SaveAsync, DeleteAsync, AddNewAsync, the CanNavigate checks) that subclasses override.
 * Style and text properties read their sources on every get, so raising change notifications
 * (OnLanguageChanged, RaiseAllPropertiesChanged) is enough to refresh the UI after a theme or
 * language switch. ImportSong parses one file, replaces any stored song with the same name, and
 * publishes ReloadSongListEvent so song lists reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using SongTextBook.Contracts;
using SongTextBook.Helpers;
using SongTextBook.Model;
using static SongTextBook.Model.Enums;
using SongTextBook.Resources;
using SongTextBook.Services.Events;
using Xamarin.Forms;
using Xamarin.Essentials;
using Color = Xamarin.Forms.Color;
using SongTextBook.Services;

namespace SongTextBook.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so Prism calls OnNavigatedTo and OnNavigatedFrom on the page's
    /// view model. Derived classes change toolbar and layout behaviour by overriding the virtual
    /// flags and hooks rather than the commands themselves.
    /// </summary>
    public class BaseViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Backing field for IsBusy; its setter also shows or hides the global loading overlay.
        /// </summary>
        private bool _isBusy = false;
        private string _title = string.Empty;

        /// <summary>
        /// Virtual layout flags that derived view models override to change how the shared page
        /// template renders.
        /// </summary>
        public virtual bool ShowContentInScrollView { get; set; } = true;
        public virtual bool IsGoBackVisible { get; set; } = true;

        /// <summary>
        /// Each style property reads Style on every get and caches nothing, so a later
        /// PropertyChanged for the name picks up the current value.
        /// </summary>
        public int ButtonBorderRadius => Style.ButtonBorderRadius;
        public int ButtonBorderWidth => Style.ButtonBorderWidth;
        public Thickness SelectableCellContentPadding => Style.SelectableCellContentPadding;
        public Thickness HeaderCellContentPadding => Style.HeaderCellContentPadding;
        public Thickness CellContentPadding => Style.CellContentPadding;
        public Color AppBackgroundColor => Style.AppBackgroundColor;
        public Color SpliterColor => Style.SpliterColor;
        public Color MainTextColor => Style.AppFontColor;
        public Color MainBgColor1 => Style.MainBgColor1;
        public Color MainBgColor2 => Style.MainBgColor2;
        public Color ButtonTextColor => Style.ButtonTextColor;
        public Color ButtonBackGroundColor => Style.ButtonBackGroundColor;
        public Color InfoPopupBackGroundColor => Style.InfoPopupBackGroundColor;
        public Color ButtonBorderColor => Style.ButtonBorderColor;
        public Color MainDarkTextColor => Style.MainDarkTextColor;
        public Color SecondaryDarkTextColor => Style.SecondaryDarkTextColor;
        public Color DisabledDarkTextColor => Style.DisabledDarkTextColor;
        public Color LineColor => Style.LineColor;
        public Color MainLightTextColor => Style.MainLightTextColor;
        public Color SecondaryLightTextColor => Style.SecondaryLightTextColor;
        public Color DisabledLightTextColor => Style.DisabledLightTextColor;
        public Color LineLightColor => Style.LineLightColor;
        public Color BarBackGroundColor => Style.BarBackGroundColor;
        public Color MainMenuBackGround => Style.MainMenuBackGround;
        public Color MyEntryBackGroundColor => Style.MyEntryBackGroundColor;
        public Color MyEntryBorderColor => Style.MyEntryBorderColor;

        /// <summary>
        /// Each Localizable property reads AppResources on every get. OnLanguageChanged finds these
        /// properties by this attribute, so a new text property needs the attribute to refresh
        /// after a language switch.
        /// </summary>
        [Localizable] public string AddNameArtistFieldsTxt => AppResources.AddNameArtistFields;
        [Localizable] public string AddNewFolderTxt => AppResources.AddNewFolder;
        [Localizable] public string AddNewFolderNameTxt => AppResources.AddNewFolderName;
        [Localizable] public string AddNewSetTxt => AppResources.AddNewSet;
        [Localizable] public string AddNewSongTxt => AppResources.AddNewSong;
        [Localizable] public string AddSampleSongTxt => AppResources.AddSampleSong;
        [Localizable] public string AddSongNameTxt => AppResources.AddSongName;
        [Localizable] public string AddUserNameAndEmailTxt => AppResources.AddUserNameAndEmail;
        [Localizable] public string ArtistTxt => AppResources.Artist;
        [Localizable] public string AllTxt => AppResources.All;
        [Localizable] public string BooksTxt => AppResources.Books;
        [Localizable] public string BookTxt => AppResources.Book;
        [Localizable] public string AddNewBookTxt => AppResources.AddNewBook;
        [Localizable] public string BookExistTxt => AppResources.BookExist;
        [Localizable] public string BooksInfoTxt => AppResources.BooksInfo;
        [Localizable] public string BackTxt => AppResources.Back;
        [Localizable] public string BuyTxt => AppResources.Buy;
        [Localizable] public string BuyDescTxt => AppResources.BuyDesc;
        [Localizable] public string CancelTxt => AppResources.Cancel;
        [Localizable] public string ChordTxt => AppResources.Chord;
        [Localizable] public string ChordKeyTxt => AppResources.ChordKey;
        [Localizable] public string ConfirmMsgTxt => AppResources.ConfirmMsg;
        [Localizable] public string DatabaseBackupCorruptTxt => AppResources.DatabaseBackupCorrupt;
        [Localizable] public string DataBaseImportFailedTxt => AppResources.DataBaseImportFailed;
        [Localizable] public string DataBaseImportSuccessfulTxt => AppResources.DataBaseImportSuccessful;
        [Localizable] public string DatabasePasswordTxt => AppResources.DatabasePassword;
        [Localizable] public string DeleteTxt => AppResources.Delete;
        [Localizable] public string DeleteWithNameTxt => AppResources.DeleteWithName;
        [Localizable] public string DeleteDataBaseTxt => AppResources.DeleteDataBase;
        [Localizable] public string DeleteSelectedTxt => AppResources.DeleteSelected;
        [Localizable] public string DeleteSuccessfulTxt => AppResources.DeleteSuccessful;
        [Localizable] public string DeSelecteAllTxt => AppResources.DeSelecteAll;
        [Localizable] public string DropBoxTxt => AppResources.DropBox;
        [Localizable] public string DoneTxt => AppResources.Done;
        [Localizable] public string DownloadAllNew => AppResources.DownloadAllNew;
        [Localizable] public string EditSongTxt => AppResources.EditSong;
        [Localizable] public string EditSongSetTxt => AppResources.EditSongSet;
        [Localizable] public string EmailTxt => AppResources.Email;
        [Localizable] public string EmailDescTxt => AppResources.EmailDesc;
        [Localizable] public string EmailRequiredTxt => AppResources.EmailRequired;
        [Localizable] public string EmptyFolderTxt => AppResources.EmptyFolder;
        [Localizable] public string ErrorTxt => AppResources.Error;
        [Localizable] public string ExportDoneTxt => AppResources.ExportDone;
        [Localizable] public string ExportSongsTxt => AppResources.ExportSongs;
        [Localizable] public string GoogleDriveTxt => AppResources.GoogleDrive;
        [Localizable] public string ImportSongDoneTxt => AppResources.ImportSongDone;
        [Localizable] public string ImportSongsTxt => AppResources.ImportSongs;
        [Localizable] public string ImportSongsDoneTxt => AppResources.ImportSongsDone;
        [Localizable] public string InsideAppTxt => AppResources.InsideApp;
        [Localizable] public string LoadingTxt => AppResources.Loading;
        [Localizable] public string LanguageTxt => AppResources.Language;
        [Localizable] public string LanguageSelectTxt => AppResources.LanguageSelect;
        [Localizable] public string LanguageChangedTxt => AppResources.LanguageChangedMsg;
        [Localizable] public string ManageSetsTxt => AppResources.ManageSets;
        [Localizable] public string ManageBooksTxt => AppResources.ManageBooks;
        [Localizable] public string ManageSongsTxt => AppResources.ManageSongs;
        [Localizable] public string MenuTxt => AppResources.Menu;
        [Localizable] public string MolTxt => AppResources.Minor;
        [Localizable] public string NameTxt => AppResources.Name;
        [Localizable] public string NameDescTxt => AppResources.NameDesc;
        [Localizable] public string NameRequiredTxt => AppResources.NameRequired;
        [Localizable] public string NewSongSetTxt => AppResources.NewSongSet;
        [Localizable] public string NoNameOrSongsTxt => AppResources.NoNameOrSongs;
        [Localizable] public string NoSongSelectedTxt => AppResources.NoSongSelected;
        [Localizable] public string OkTxt => AppResources.Ok;
        [Localizable] public string OneDriveTxt => AppResources.OneDrive;
        [Localizable] public string PasswordTxt => AppResources.Password;
        [Localizable] public string SaveTxt => AppResources.Save;
        [Localizable] public string SavedTxt => AppResources.Saved;
        [Localizable] public string SearchTxt => AppResources.Search;
        [Localizable] public string SelectChordTxt => AppResources.SelectChord;
        [Localizable] public string SelecteAllTxt => AppResources.SelecteAll;
        [Localizable] public string SelectFolderTxt => AppResources.SelectFolder;
        [Localizable] public string SelectFileTxt => AppResources.SelectFile;
        [Localizable] public string SetExistTxt => AppResources.SetExist;
        [Localizable] public string SetlistTxt => AppResources.Setlist;
        [Localizable] public string SetNameTxt => AppResources.SetName;
        [Localizable] public string SettingsTxt => AppResources.Settings;
        [Localizable] public string SongImportFailedTxt => AppResources.SongImportFailed;
        [Localizable] public string SongIsExisitingReplaceItTxt => AppResources.SongIsExisitingReplaceIt;
        [Localizable] public string SongOverwriteTxt => AppResources.SongOverwrite;
        [Localizable] public string SongNrTxt => AppResources.SongNr;
        [Localizable] public string SongTitleTxt => AppResources.SongTitle;
        [Localizable] public string TransposeTxt => AppResources.Transpose;
        [Localizable] public string UseHInsteadOfBTxt => AppResources.UseHInsteadOfB;
        [Localizable] public string UseAisInsteadOfBbTxt => AppResources.UseAisInsteadOfBb;
        [Localizable] public string UserTxt => AppResources.User;
        [Localizable] public string WrongEmailFormatTxt => AppResources.WrongEmailFormat;
        [Localizable] public string WrongPaswordTxt => AppResources.WrongPasword;
        [Localizable] public string ChordSpacingTxt => AppResources.ChordSpacing;
        [Localizable] public string LineSpacingTxt => AppResources.LineSpacing;
        [Localizable] public string TextFontsizeTxt => AppResources.TextFontsize;
        [Localizable] public string ChordFontsizeTxt => AppResources.ChordFontsize;
        [Localizable] public string ChordColorTxt => AppResources.ChordColor;
        [Localizable] public string TextColorTxt => AppResources.TextColor;
        [Localizable] public string OverWriteAllSongsTxt => AppResources.OverWriteAllSongs;
        [Localizable] public string TextViewerBgColorTxt => AppResources.TextViewerBgColor;
        [Localizable] public string AutoCollapseMenuTxt => AppResources.AutoCollapseMenu;
        [Localizable] public string UpdatingSongSetsTxt => AppResources.UpdatingSongSets;
        [Localizable] public string UpdatingBooksTxt => AppResources.UpdatingBooks;
        [Localizable] public string NoCloudSelectedTxt => AppResources.NoCloudSelected;
        [Localizable] public string TemporaryNotAvailableTxt => AppResources.TemporaryNotAvailable;
        [Localizable] public string TempoTxt => AppResources.Tempo;
        [Localizable] public string FilesTxt => AppResources.Files;
        [Localizable] public string LicensesTxt => AppResources.Licenses;
        [Localizable] public string NoBooksTxt => AppResources.NoBooks;
        [Localizable] public string NoSetsTxt => AppResources.NoSets;
        [Localizable] public string AddToBooksMsgTxt => AppResources.AddToBooksMsg;
        [Localizable] public string NoBookAddNewTxt => AppResources.NoBookAddNew;
        [Localizable] public string LittleVersionInfo => AppResources.LittleVersionInfo;
        [Localizable] public string WebsiteTxt => AppResources.Website;
        [Localizable] public string AdditionalInformationTxt => AppResources.AdditionalInformation;
        [Localizable] public string SaveHereTxt => AppResources.SaveHere;
        [Localizable] public string ReorderMsgTxt => AppResources.ReorderMsg;
        [Localizable] public string CloseWithoutSavingTxt => AppResources.CloseWithoutSaving;
        [Localizable] public string CopyFilesToImportFolderTxt => AppResources.CopyFilesToImportFolder;
        [Localizable] public string NotInLittleVersionTxt => AppResources.NotInLittleVersion;
        [Localizable] public string SaveAndCloseTxt => AppResources.SaveAndClose;

        /// <summary>
        /// These commands are created once in the constructor and bound by the views; they forward
        /// to GoBackAsync, CloseAsync and the virtual Save, AddNew and Delete hooks.
        /// </summary>
        public ICommand CancelCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand AddNewCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// A new Command is built on every get; executing it flips IsMainMenuOpen, which in turn
        /// swaps MenuIcon.
        /// </summary>
        public ICommand OpenOrCloseMenuCommand => new Command(() => { IsMainMenuOpen = !IsMainMenuOpen; });

        /// <summary>
        /// Filled asynchronously by LoadUserDataAsync from the constructor, so it is null until
        /// that load completes, and it also stays null when the store returns no entries.
        /// </summary>
        public UserSettings CurrentUserSettings { get; set; }

        /// <summary>
        /// Holds only the dialog from the most recent ShowLoadingDialog call; an earlier dialog's
        /// reference is replaced.
        /// </summary>
        public IProgressDialog LoadingDialog { get; set; }

        /// <summary>
        /// HasSongs raises no change notification itself; HasNoSongs is derived from it on each
        /// read.
        /// </summary>
        public bool HasSongs { get; set; }

        public bool HasNoSongs => !HasSongs;
        /// <summary>
        /// Qualified with the namespace because inside this class the name AppInfo refers to the
        /// IAppInfo field, not the static Xamarin.Essentials class.
        /// </summary>
        public string AppVersionNr => "SongTextBook V. " + Xamarin.Essentials.AppInfo.VersionString;
        /// <summary>
        /// Set by ImportSong to the file name in progress so a bound label can show which file is
        /// being imported.
        /// </summary>
        public string CurrentImportingSong { get; set; }

        public virtual bool IsModal { get; set; } = false;

        public virtual bool IsSaveButtonVisible { get; set; } = false;
        public virtual bool IsAddNewButtonVisible { get; set; } = false;
        public virtual bool IsDeleteButtonVisible { get; set; } = false;


        private bool _isMainMenuOpen;

        /// <summary>
        /// Picks the icon image from the menu state: clear.png while the menu is open, menu.png
        /// while it is closed.
        /// </summary>
        public string MenuIcon => IsMainMenuOpen ? "clear.png" : "menu.png";

        public bool IsMainMenuOpen
        {
            get => _isMainMenuOpen;
            // SetProperty stores the value and raises the change under MenuIcon's name, so the
            // icon binding refreshes when the menu flag flips; an unchanged value raises nothing.
            private set => SetProperty(ref _isMainMenuOpen, value, nameof(MenuIcon));
        }

        /// <summary>
        /// Services resolved once in the constructor and shared with every derived view model; they
        /// are assigned only there.
        /// </summary>
        protected readonly IEventAggregator EventAggregator;
        protected readonly IAppInfo AppInfo;
        protected readonly IAppSettingsService Settings;
        protected readonly ILocalizationService LocalizationService;
        protected readonly IUserDialogs UserDialogs;
        protected readonly INavigationService NavigationService;
        protected readonly IConnectionProvider ConnectionProvider;
        protected readonly ISongDataStore SongDataStore;
        protected readonly ISongsSetDataStore SongsSetDataStore;
        protected readonly IBookDataStore BookDataStore;
        protected readonly ISystemUtils SystemUtils;
        protected readonly IImportService Import;
        protected readonly IExportService Export;
        protected readonly IDropBoxService DropBox;
        protected readonly IMicrosoftService MicrosoftService;
        protected readonly IUserSettingsDataStore UserSettingsDataStore;

        /// <summary>
        /// Only the navigation service is injected, because Prism gives each page its own instance;
        /// the rest comes from the application container.
        /// </summary>
        protected BaseViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService;

            // Every service below must already be registered in the container before any view
            // model is constructed, or Resolve fails here.
            AppInfo = GetService<IAppInfo>();
            LocalizationService = GetService<ILocalizationService>();
            Settings = GetService<IAppSettingsService>();
            UserDialogs = GetService<IUserDialogs>();
            SystemUtils = GetService<ISystemUtils>();
            DropBox = GetService<IDropBoxService>();
            MicrosoftService = GetService<IMicrosoftService>();
            Import = GetService<IImportService>();
            Export = GetService<IExportService>();

            EventAggregator = GetService<IEventAggregator>();
            ConnectionProvider = GetService<IConnectionProvider>();
            SongDataStore = GetService<ISongDataStore>();
            SongsSetDataStore = GetService<ISongsSetDataStore>();
            BookDataStore = GetService<IBookDataStore>();
            UserSettingsDataStore = GetService<IUserSettingsDataStore>();

            // Commands bind to the hooks once here; overriding the hooks in a subclass changes
            // behaviour without re-creating commands.
            CancelCommand = new Command(GoBackAsync);
            CloseCommand = new Command(CloseAsync);
            SaveCommand = new Command(async () => { await SaveAsync(); });
            AddNewCommand = new Command(async () => { AddNewAsync(); });
            DeleteCommand = new Command(async () => { await DeleteAsync(); });

            // Not awaited, so the constructor returns before CurrentUserSettings is set.
            LoadUserDataAsync();
        }

        /// <summary>
        /// Shows a non-deterministic, black-masked progress dialog titled with the loading text
        /// plus subTxt; for example subTxt "Songs" gives "Loading Songs" in English, and an empty
        /// subTxt leaves a trailing space. Pressing the dialog's cancel button runs
        /// HideLoadingDialog with the same token source, so a long operation watching that token
        /// stops.
        /// </summary>
        public void ShowLoadingDialog(string subTxt = "", CancellationTokenSource cancellationToken = null)
        {
            LoadingDialog = UserDialogs.Progress(new ProgressDialogConfig()
            {
                Title = LoadingTxt + " " + subTxt,
                AutoShow = true,
                CancelText = CancelTxt,
                MaskType = MaskType.Black,
                IsDeterministic = false,
                OnCancel = () => { HideLoadingDialog(cancellationToken); }
            });
        }

        /// <summary>
        /// Both calls are null-tolerant, so calling this with no dialog shown or no token source is
        /// harmless.
        /// </summary>
        public void HideLoadingDialog(CancellationTokenSource cancellationToken = null)
        {
            LoadingDialog?.Hide();
            cancellationToken?.Cancel();
        }

        /// <summary>
        /// The title for screen
        /// </summary>
        [Localizable]
        public virtual string TitleText
        {
            get => _title;
            // Raises the change on every set, even when the value is unchanged.
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            // Each set calls ShowLoading or HideLoading, even when the value does not change, so
            // setting true twice shows the overlay twice.
            set
            {
                _isBusy = value;

                if (_isBusy)
                    UserDialogs.ShowLoading(AppResources.Loading, MaskType.Black);
                else
                    UserDialogs.HideLoading();

                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Shows a modal alert whose title is the message; the alert config here uses only the
        /// message.
        /// </summary>
        public void ShowInfo(string message, ToastPosition position = ToastPosition.Bottom, string icon = "info.png")
        {
            UserDialogs.Alert(new AlertConfig()
            {
                Title = message,
            });
        }

        public void ShowInfoToast(string message, ToastPosition position = ToastPosition.Bottom, string icon = "info.png")
        {
            // A one-second toast using the popup background colour; the TimeSpan(0, 0, 1) is
            // hours, minutes, seconds.
            UserDialogs.Toast(new ToastConfig(message)
            {
                BackgroundColor = InfoPopupBackGroundColor,
                Position = position,
                Icon = icon,
                Duration = new TimeSpan(0, 0, 1)
            });
        }

        /// <summary>
        /// Resolves from the running Prism application's container, so it only works after the
        /// application has started and set PrismApplicationBase.Current.
        /// </summary>
        protected TService GetService<TService>()
            where TService : class
        {
            return Prism.PrismApplicationBase.Current.Container.Resolve<TService>();
        }

        /// <summary>
        /// Async void because it is a command target; exceptions from the navigation call are not
        /// returned to the caller.
        /// </summary>
        protected async void GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Raises all properties changed.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            // An empty property name tells INotifyPropertyChanged listeners that all properties
            // changed, so every binding re-reads.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Raises all properties changed.
        /// </summary>
        public void OnLanguageChanged()
        {
            // Raises a change for each property carrying LocalizableAttribute among those
            // GetAllProperties returns for the runtime type, so subclass texts are included, then
            // raises the empty-name change so every binding re-reads.
            foreach (var prop in GetType().GetTypeInfo().GetAllProperties()
                .Where(x => x.GetCustomAttributes<LocalizableAttribute>().Any()))
            {
                RaisePropertyChanged(prop.Name);
            }

            RaiseAllPropertiesChanged();
        }

        #region Navigation

        private DelegateCommand<string> _navigateAbsoluteCommand;

        /// <summary>
        /// Gets the NavigateAbsoluteCommand command.
        /// </summary>
        public DelegateCommand<string> NavigateAbsoluteCommand
        {
            // Created lazily on first get and cached, so bindings always receive the same command
            // instance and its CanExecute check.
            get { return _navigateAbsoluteCommand ?? (_navigateAbsoluteCommand = new DelegateCommand<string>(NavigateAbsoluteCommandExecute, CanNavigateAbsoluteCommandExecute)); }
        }

        private DelegateCommand<string> _navigateCommand;

        /// <summary>
        /// Gets the NavigateCommand command.
        /// </summary>
        public DelegateCommand<string> NavigateCommand
        {
            get { return _navigateCommand ?? (_navigateCommand = new DelegateCommand<string>(NavigateCommandExecute, CanNavigateCommandExecute)); }
        }

        private DelegateCommand<string> _navigateModalCommand;

        /// <summary>
        /// Gets the NavigateModalCommand command.
        /// </summary>
        public DelegateCommand<string> NavigateModalCommand
        {
            get { return _navigateModalCommand ?? (_navigateModalCommand = new DelegateCommand<string>(NavigateModalCommandExecute, CanNavigateModalCommandExecute)); }
        }

        private DelegateCommand<string> _navigateNonModalCommand;

        /// <summary>
        /// Gets the NavigateNonModalCommand command.
        /// </summary>
        public DelegateCommand<string> NavigateNonModalCommand
        {
            get { return _navigateNonModalCommand ?? (_navigateNonModalCommand = new DelegateCommand<string>(NavigateNonModalCommandExecute, CanNavigateNonModalCommandExecute)); }
        }

        /// <summary>
        /// The four CanNavigate checks reject null or empty URIs; overrides can add conditions, and
        /// the execute methods call them again before navigating.
        /// </summary>
        protected virtual bool CanNavigateAbsoluteCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        protected virtual bool CanNavigateCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        protected virtual bool CanNavigateModalCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        protected virtual bool CanNavigateNonModalCommandExecute(string uri)
        {
            return !string.IsNullOrEmpty(uri);
        }

        /// <summary>
        /// Navigates by page type; for example NavigateAsync&lt;SongPage&gt;() navigates to the
        /// name "SongPage".
        /// </summary>
        protected async Task NavigateAsync<T>(INavigationParameters parameters = null, bool isModal = false) where T : Page
        {
            await NavigateAsync(typeof(T), parameters, isModal);
        }

        /// <summary>
        /// Uses the type's short Name as the navigation key, so a page must be registered under its
        /// class name for this to resolve.
        /// </summary>
        protected Task NavigateAsync(Type view, INavigationParameters parameters = null, bool isModal = false)
        {
            return NavigationService.NavigateAsync(view.Name, parameters, isModal);
        }

        /// <summary>
        /// Re-checks the URI because the method can be called directly, not only through the
        /// command.
        /// </summary>
        protected virtual async void NavigateAbsoluteCommandExecute(string uri)
        {
            if (!CanNavigateAbsoluteCommandExecute(uri)) return;

            // A leading slash makes Prism navigation absolute, resetting the stack; "MainPage"
            // becomes "/MainPage", while "/MainPage" is left as is.
            if (!uri.StartsWith(RootUriPrependText))
            {
                uri = $"{RootUriPrependText}{uri}";
            }

            await NavigationService.NavigateAsync(uri, null, false);
        }

        protected virtual async void NavigateCommandExecute(string uri)
        {
            if (!CanNavigateCommandExecute(uri)) return;

            // Uses the service's default for modal navigation, unlike the modal and non-modal
            // variants, which pass the flag explicitly.
            await NavigationService.NavigateAsync(uri);
        }

        protected virtual async void NavigateModalCommandExecute(string uri)
        {
            if (!CanNavigateModalCommandExecute(uri)) return;

            await NavigationService.NavigateAsync(uri, null, true);
        }

        protected virtual async void NavigateNonModalCommandExecute(string uri)
        {
            if (!CanNavigateNonModalCommandExecute(uri)) return;

            await NavigationService.NavigateAsync(uri, null, false);
        }

        /// <summary>
        /// Prefix that marks a Prism navigation URI as absolute; used only by
        /// NavigateAbsoluteCommandExecute.
        /// </summary>
        const string RootUriPrependText = "/";

        /// <summary>
        /// Empty hook that derived view models override to react when their page is left.
        /// </summary>
        public virtual async void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Refreshes the BooksTxt binding each time the page is shown; overrides should call the
        /// base to keep this.
        /// </summary>
        public virtual async void OnNavigatedTo(INavigationParameters parameters)
        {
            RaisePropertyChanged(nameof(BooksTxt));
        }

        #endregion

        /// <summary>
        /// Default no-op hooks behind AddNewCommand, SaveCommand and DeleteCommand; Save and Delete
        /// report success with true unless overridden.
        /// </summary>
        public virtual async void AddNewAsync() { }

        public virtual async Task<bool> SaveAsync()
        {
            return true;
        }

        public virtual async Task<bool> DeleteAsync()
        {
            return true;
        }

        /// <summary>
        /// Pops the current page, the same action as GoBackAsync, exposed for CloseCommand.
        /// </summary>
        public async void CloseAsync()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Takes the first stored settings entry; FirstOrDefault yields null when the store is
        /// empty.
        /// </summary>
        public async Task LoadUserDataAsync()
        {
            var userList = await UserSettingsDataStore.LoadAllAsync();
            CurrentUserSettings = userList.FirstOrDefault();
        }

        /// <summary>
        /// Imports one file into the song store and returns the song, or null if the token was
        /// cancelled before starting. Cancellation is checked only on entry; once parsing begins
        /// the import runs to completion.
        /// </summary>
        public async Task<Song> ImportSong(ImportFileInfo file, Stream fileStream, List<Song> allSongs, CancellationToken token = default)
        {
            if (token.IsCancellationRequested)
            {
                return null;
            }

            // The format is chosen from the file name alone and decides both the parsing branch
            // and the format passed to Import.GetSong.
            SongFormat format = Common.GetSongFormat(file.Name);

            // Updated and announced before parsing, so a bound label names the file while it is
            // processed.
            CurrentImportingSong = file.Name;
            RaisePropertyChanged(nameof(CurrentImportingSong));

            Song song = null;

            //Song file or Ug file
            if (Common.IsReadableFile(format))
            {
                // Disposing the StreamReader also disposes fileStream, so callers must not reuse
                // the stream after this call.
                using (var sr = new StreamReader(fileStream))
                {
                    song = Import.GetSong(sr.ReadToEnd(), format);
                    // The file's modified time overrides whatever the parser set, so the stored
                    // song carries the source file's timestamp.
                    song.Modified = file.Modified;
                }
            }
            else
            {
                //Import PDF, Word or other file formats...
                song = Import.GetSong(String.Empty, format);
                // For files that are not parsed as text, the name comes from the file name;
                // "Hymn.pdf" gives Name "Hymn" and FileName "Hymn.pdf".
                song.Name = Path.GetFileNameWithoutExtension(file.Name);
                song.FileName = file.Name;
                song.Modified = file.Modified;
                // The raw bytes are saved under song.FileName, so the stored song refers to the
                // saved copy by that file name.
                await Common.SaveFile(fileStream.ToByteArray(), song.FileName);
            }

            // Songs without a name are not stored but are still returned to the caller.
            if (song != null && !string.IsNullOrEmpty(song.Name))
            {
                // Matches by exact, case-sensitive name against the caller's list; only the first
                // match is removed, and the list itself is not updated, so it should be refreshed
                // between imports that may share names.
                var exists = allSongs.Find(s => s.Name == song.Name);

                if (exists != null)
                {
                    // Removing before inserting makes an import replace an existing song of the
                    // same name instead of adding a duplicate.
                    await SongDataStore.RemoveAsync(exists);
                }

                await SongDataStore.InsertAsync(song);
            }

            //Update song list
            EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
            // The reload event above is published even when no song was stored, so listeners
            // reload after every file that gets past the cancellation check.
            return song;
        }
    }
}
