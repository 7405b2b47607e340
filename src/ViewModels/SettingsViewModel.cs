/*
 * Backs the modal settings screen: it loads the stored user settings into bindable fields, lets
 * the user change language, note naming, menu behavior, font sizes, spacing and three colors, and
 * writes them back. OnNavigatedTo first awaits LoadUserDataAsync, on first launch seeds and stores
 * a default settings record, then copies CurrentUserSettings into the fields through LoadUserData.
 * Edits stay in this view model until SaveAsync copies the fields into CurrentUserSettings and
 * stores the record. If the language was picked anew, SaveAsync also updates the app-wide language
 * setting. SaveAndClose runs SaveAsync and navigates to the root path only when it returns true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.Settings;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using DevicePlatform = Xamarin.Essentials.DevicePlatform;

namespace SongTextBook.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Two-letter code of the language picked through SelectedLanguage. SaveAsync stores it as
        /// the language value, so it stays null until a language is selected or loaded.
        /// </summary>
        private string _selectedTwoLetterISOLanguageName;
        private string _selectedLanguage;
        private string _chordColor;
        private string _textColor;
        private string _textViewerBgColor;
        /// <summary>
        /// The Init* fields hold the color last loaded or picked. Setting an Init* property also
        /// copies the value into the matching live color property.
        /// </summary>
        private string _initTextColor;
        private string _initChordColor;
        private string _initTextViewerBgColor;
        private bool _autoCollapseMenu;
        /// <summary>
        /// The four layout numbers below have plain properties that raise no change event. The view
        /// sees new values only through RaiseAllPropertiesChanged after loading.
        /// </summary>
        private int textLineSpacing;
        private int chordSpacing;
        private int textFontsize;
        private int chordFontsize;

        public string UserName { get; set; }
        public string UserEmail { get; set; }

        public List<string> Languages { get; set; }
        /// <summary>
        /// Set by the SelectedLanguage setter and cleared at the end of LoadUserData. Only a choice
        /// the user makes on this screen counts as a change when saving.
        /// </summary>
        public bool LanguageChanged { get; set; }
        /// <summary>
        /// False on first launch, so the close control is not shown until a save has cleared the
        /// first-launch flag.
        /// </summary>
        public bool ModalCloseVisible { get; set; }
        public bool UseH { get; set; }
        public bool UseAisInsteadOfBb { get; set; }

        public int TextLineSpacing
        {
            get { return textLineSpacing; }
            set { textLineSpacing = value; }
        }

        public int ChordSpacing
        {
            get { return chordSpacing; }
            set { chordSpacing = value; }
        }

        public int TextFontsize
        {
            get { return textFontsize; }
            set { textFontsize = value; }
        }

        public int ChordFontsize
        {
            get { return chordFontsize; }
            set { chordFontsize = value; }
        }

        /// <summary>
        /// Opened as a modal page with no separate save button; SaveAndCloseCommand does the
        /// saving.
        /// </summary>
        public override bool IsModal => true;

        public override bool IsSaveButtonVisible => false;

        public string ChordColor
        {
            get
            {
                return _chordColor;
            }
            set
            {
                _chordColor = value;
                RaisePropertyChanged(nameof(ChordColor));
            }
        }

        public string TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        /// <summary>
        /// Setting this also sets TextColor, so loading or picking a color updates both the
        /// remembered and the shown value in one step.
        /// </summary>
        public string InitTextColor
        {
            get
            {
                return _initTextColor;
            }
            set
            {
                _initTextColor = value;
                TextColor =  _initTextColor;
                RaisePropertyChanged(nameof(InitTextColor));
            }
        }

        public string InitChordColor
        {
            get
            {
                return _initChordColor;
            }
            set
            {
                _initChordColor = value;
                ChordColor = _initChordColor;
                RaisePropertyChanged(nameof(InitChordColor));
            }
        }

        public string InitTextViewerBgColor
        {
            get
            {
                return _initTextViewerBgColor;
            }
            set
            {
                _initTextViewerBgColor = value;
                TextViewerBgColor = _initTextViewerBgColor;
                RaisePropertyChanged(nameof(InitTextViewerBgColor));
            }
        }

        public string TextViewerBgColor
        {
            get
            {
                return _textViewerBgColor;
            }
            set
            {
                _textViewerBgColor = value;
                RaisePropertyChanged(nameof(TextViewerBgColor));
            }
        }

        public string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                // Null and the current value are ignored, so rebinding the same name does not set
                // LanguageChanged.
                if (value == null || value == _selectedLanguage)
                    return;

                _selectedLanguage = value;
                // The display name is mapped back to its language through SupportedLanguages.
                // First throws if no entry has that display name, but any name taken from
                // Languages has a match because Languages is built from the same list.
                var selectedLanguage = LocalizationService.SupportedLanguages.First(l => l.CultureInfo.DisplayName == _selectedLanguage);
                _selectedTwoLetterISOLanguageName = selectedLanguage.CultureInfo.TwoLetterISOLanguageName;
                LanguageChanged = true;
            }
        }

        public ICommand SetTextColorCommand { get; set; }
        public ICommand SetChordColorCommand { get; set; }
        public ICommand SetTextViewerBgColorCommand { get; set; }
        public ICommand SaveAndCloseCommand { get; set; }

        /// <summary>
        /// Colors and sizes start from the current Style values, so the screen shows something
        /// before OnNavigatedTo loads the stored settings and overrides them. Languages lists the
        /// display names of SupportedLanguages in the same order.
        /// </summary>
        public SettingsViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            TitleText = AppResources.Settings;
            ModalCloseVisible = !Settings.FirstLaunchValue;
            Languages = new List<string>();
            LanguageChanged = false;
            ChordColor = Common.ConvertToHex(Style.SongChordColor);
            InitTextColor = Common.ConvertToHex(Style.SongTextColor);
            InitChordColor = Common.ConvertToHex(Style.SongChordColor);
            InitTextViewerBgColor = Common.ConvertToHex(Style.SongTextViewerBgColor);
            TextFontsize = Style.TextFontsize;
            ChordFontsize = Style.ChordFontsize;
            TextLineSpacing = Style.TextLineSpacing;
            ChordSpacing = Style.ChordSpacing;

            SetTextColorCommand = new Command<string>(SetTextColor);
            SetChordColorCommand = new Command<string>(SetChordColor);
            SaveAndCloseCommand = new Command(SaveAndClose);
            SetTextViewerBgColorCommand = new Command<string>(SetTextViewerBgColor);

            foreach (var language in LocalizationService.SupportedLanguages)
            {
                Languages.Add(language.CultureInfo.DisplayName);
            }
        }

        /// <summary>
        /// Close only after the save finishes. When SaveAsync returns false on a bad email, the
        /// screen stays open with the edits.
        /// </summary>
        private async void SaveAndClose()
        {
            if (await SaveAsync())
                CloseAsync();
        }

        /// <summary>
        /// Because this is async void, the navigation call returns at the first await, and the rest
        /// runs once the stored settings are loaded.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The stored settings are read before the fields are filled from them.
            await LoadUserDataAsync();

            // On a phone's first launch the menu defaults to auto-collapse. It is set here, before
            // the values are copied into the first settings record below.
            if (Settings.FirstLaunchValue && Device.Idiom == TargetIdiom.Phone)
            {
                AutoCollapseMenu = true;
            }

            // First launch calls Common.AddSampleFileToFolder with whether the platform is
            // Android. It then seeds a settings record from the current fields with language "en"
            // and stores it.
            if (Settings.FirstLaunchValue)
            {
                Common.AddSampleFileToFolder(Device.RuntimePlatform == Device.Android);
                // The ??= keeps a record loaded by LoadUserDataAsync and creates one only when
                // none exists.
                CurrentUserSettings ??= new UserSettings();
                CurrentUserSettings.LanguageValue = "en";
                CurrentUserSettings.UseHInsteadOfB = UseH;
                CurrentUserSettings.UseAisInsteadOfBb = UseAisInsteadOfBb;
                CurrentUserSettings.AutoCollapseMenu = AutoCollapseMenu;
                CurrentUserSettings.TextFontsize = TextFontsize;
                CurrentUserSettings.ChordFontsize = ChordFontsize;
                CurrentUserSettings.TextLineSpacing = TextLineSpacing;
                CurrentUserSettings.ChordSpacing = ChordSpacing;
                // Empty colors are skipped, so the record keeps whatever color it already has.
                if (!string.IsNullOrEmpty(TextColor))
                {
                    CurrentUserSettings.SongTextColor = TextColor;
                }
                if (!string.IsNullOrEmpty(ChordColor))
                {
                    CurrentUserSettings.SongChrodColor = ChordColor;
                }
                if (!string.IsNullOrEmpty(TextViewerBgColor))
                {
                    CurrentUserSettings.SongTextViewerBgColor = TextViewerBgColor;
                }
                UserSettingsDataStore.SaveOrUpdateAsync(CurrentUserSettings);
            }

            // LoadUserData reads the record back into the fields, which sets SelectedLanguage from
            // the stored code, for example "en" on first launch.
            LoadUserData();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Each Set* command writes the picked hex into both the live and the Init* property, so
        /// the choice is remembered and shows at once.
        /// </summary>
        private void SetTextViewerBgColor(string colorHex)
        {
            TextViewerBgColor = colorHex;
            InitTextViewerBgColor = colorHex;
        }

        private void SetChordColor(string colorHex)
        {
            ChordColor = colorHex;
            InitChordColor = colorHex;
        }

        private void SetTextColor(string colorHex)
        {
            TextColor = colorHex;
            InitTextColor = colorHex;
        }

        private async void CloseAsync()
        {
            await NavigationService.NavigateAsync(App.RootNavigationPath);
        }

        /// <summary>
        /// Returns false without storing anything only when a non-empty email fails
        /// Common.IsEmailValid; an empty email is accepted and stored as is. Otherwise the fields
        /// are copied into CurrentUserSettings, the record is stored, and true is returned after
        /// the saved toast.
        /// </summary>
        public override async Task<bool> SaveAsync()
        {
            if (!string.IsNullOrEmpty(UserEmail) && !Common.IsEmailValid(UserEmail))
            {
                UserDialogs.Alert(AppResources.WrongEmailFormat);
                return false;
            }

            CurrentUserSettings ??= new UserSettings();
            CurrentUserSettings.Name = UserName;
            CurrentUserSettings.Email = UserEmail;
            // This is written on every save, not only when LanguageChanged is set, so it carries
            // the code from the last selection or load.
            CurrentUserSettings.LanguageValue = _selectedTwoLetterISOLanguageName;
            CurrentUserSettings.UseHInsteadOfB = UseH;
            CurrentUserSettings.UseAisInsteadOfBb = UseAisInsteadOfBb;
            CurrentUserSettings.AutoCollapseMenu = AutoCollapseMenu;
            CurrentUserSettings.TextFontsize = TextFontsize;
            CurrentUserSettings.ChordFontsize = ChordFontsize;
            CurrentUserSettings.TextLineSpacing = TextLineSpacing;
            CurrentUserSettings.ChordSpacing = ChordSpacing;
            if (!string.IsNullOrEmpty(TextColor))
            {
                CurrentUserSettings.SongTextColor = TextColor;
            }
            if (!string.IsNullOrEmpty(ChordColor))
            {
                CurrentUserSettings.SongChrodColor = ChordColor;
            }
            if (!string.IsNullOrEmpty(TextViewerBgColor))
            {
                CurrentUserSettings.SongTextViewerBgColor = TextViewerBgColor;
            }
            
            await UserSettingsDataStore.SaveOrUpdateAsync(CurrentUserSettings);

            // Settings.LanguageValue changes only for a new user choice. Loading the stored
            // language resets LanguageChanged and leaves this setting alone.
            if (LanguageChanged)
            {
                Settings.LanguageValue = _selectedTwoLetterISOLanguageName;
            }

            ShowInfo(SavedTxt, ToastPosition.Bottom, "info.png");

            // Clearing the flag after a successful save means the next visit skips first-launch
            // seeding and shows the close control.
            Settings.FirstLaunchValue = false;

            return true;
        }

        public bool AutoCollapseMenu
        {
            get
            {
                return _autoCollapseMenu;
            }
            set
            {
                _autoCollapseMenu = value;
                RaisePropertyChanged(nameof(AutoCollapseMenu));
            }
        }

        /// <summary>
        /// Does nothing when no record is loaded. Otherwise it copies each stored value into the
        /// fields. Colors go through the Init* setters so the shown colors follow, and empty stored
        /// colors keep the current ones.
        /// </summary>
        private void LoadUserData()
        {
            if (CurrentUserSettings != null)
            {
                UserName = CurrentUserSettings.Name;
                UserEmail = CurrentUserSettings.Email;
                UseH = CurrentUserSettings.UseHInsteadOfB;
                UseAisInsteadOfBb = CurrentUserSettings.UseAisInsteadOfBb;
                AutoCollapseMenu = CurrentUserSettings.AutoCollapseMenu;
                TextFontsize = CurrentUserSettings.TextFontsize;
                ChordFontsize = CurrentUserSettings.ChordFontsize;
                TextLineSpacing = CurrentUserSettings.TextLineSpacing;
                ChordSpacing = CurrentUserSettings.ChordSpacing;
                if (!string.IsNullOrEmpty(CurrentUserSettings.SongTextColor))
                {
                    InitTextColor = CurrentUserSettings.SongTextColor;
                }
                if (!string.IsNullOrEmpty(CurrentUserSettings.SongChrodColor))
                {
                    InitChordColor = CurrentUserSettings.SongChrodColor;
                }
                if (!string.IsNullOrEmpty(CurrentUserSettings.SongTextViewerBgColor))
                {
                    InitTextViewerBgColor = CurrentUserSettings.SongTextViewerBgColor;
                }
                // The stored two-letter code, for example "en", is looked up in
                // SupportedLanguages, and First throws if no supported language has that code. The
                // match also becomes the current thread's culture.
                var language = CurrentUserSettings.LanguageValue;
                if (language != null)
                {
                    var selectedLanguage = LocalizationService.SupportedLanguages.First(l => l.CultureInfo.TwoLetterISOLanguageName == CurrentUserSettings.LanguageValue);
                    SelectedLanguage = selectedLanguage.CultureInfo.DisplayName;
                    Thread.CurrentThread.CurrentCulture = selectedLanguage.CultureInfo;
                }

                // Cleared after SelectedLanguage is set from storage, so a later save does not
                // rewrite the app language unless the user picks again.
                LanguageChanged = false;
                
                RaiseAllPropertiesChanged();
            }
        }
    }
}
