/*
 * Lets the user choose which books contain one song, which arrives through navigation under
 * ParameterKey. OnNavigatedTo loads the books once and ticks each whose SongsId already holds the
 * song's Id. Tapping a row through SelectedBook flips its tick, and AddNewBook stores a new book
 * and lists it ticked. SaveToBooks compares each tick with the stored membership, changes and
 * saves only the books that differ, then closes the window.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Mvvm;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Resources;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    /// <summary>
    /// Puts one song into the books the user ticks and takes it out of the others.
    /// </summary>
    public class SongToBooksViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigation parameter key of the song.
        /// </summary>
        public static string ParameterKey = "songtobooks";

        /// <summary>
        /// A book row with its tick.
        /// </summary>
        public class BookItem : BindableBase
        {
            private bool _isSelected;

            public Book Book { get; set; }

            public string Name => Book.Name;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    SetProperty(ref _isSelected, value);
                    // IsSelectedImg is computed from IsSelected, so its change is raised here too;
                    // without it the tick image would not follow the tick.
                    RaisePropertyChanged(nameof(IsSelectedImg));
                }
            }

            public string IsSelectedImg => IsSelected ? SongTextBook.Style.SelectedImg : SongTextBook.Style.UnSelecteddisabledImg;
        }

        private Song _song;

        public override bool IsModal => true;

        public string CurrentSongName => _song?.Name;

        public ObservableCollection<BookItem> Books { get; } = new ObservableCollection<BookItem>();

        /// <summary>
        /// Selecting a book ticks or unticks it.
        /// </summary>
        public BookItem SelectedBook
        {
            // The getter always gives null, so the view model keeps no selection and each set only
            // toggles the row it is given.
            get => null;
            set
            {
                if (value != null)
                    value.IsSelected = !value.IsSelected;
            }
        }

        public ICommand AddNewBookCommand { get; }
        public ICommand SaveToBooksCommand { get; }
        public ICommand CloseWindowCommand { get; }

        public SongToBooksViewModel(INavigationService navigationService) : base(navigationService)
        {
            AddNewBookCommand = new Command(AddNewBook);
            SaveToBooksCommand = new Command(SaveToBooks);
            CloseWindowCommand = new Command(CloseAsync);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Once a song is loaded this returns early, so coming back to the page does not add
            // every book a second time.
            if (_song != null) return;
            _song = parameters[ParameterKey] as Song;
            if (_song == null) return;
            foreach (var book in await BookDataStore.LoadAllAsync())
                Books.Add(new BookItem { Book = book, IsSelected = book.SongsId.Contains(_song.Id) });
            RaisePropertyChanged(nameof(CurrentSongName));
        }

        private async void AddNewBook()
        {
            // The count includes every listed row, ticked or not.
            if (AppInfo.IsLittleApp && Books.Count >= Common.LittleMaxBooks)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Top);
                return;
            }
            var result = await UserDialogs.PromptAsync(AppResources.AddNewBook, string.Empty, cancelText: AppResources.Cancel);
            if (!result.Ok || string.IsNullOrEmpty(result.Value))
                return;
            // Names are compared exactly, so a name that differs only in letter case is accepted
            // as a new book.
            if (Books.Any(b => b.Name == result.Value))
            {
                ShowInfo(BookExistTxt, ToastPosition.Top);
                return;
            }
            var book = new Book { Name = result.Value };
            await BookDataStore.InsertAsync(book);
            // The new book is ticked but does not hold the song yet; the song is added to it only
            // when SaveToBooks runs.
            Books.Add(new BookItem { Book = book, IsSelected = true });
        }

        private async void SaveToBooks()
        {
            if (_song == null) return;
            foreach (var item in Books)
            {
                // A ticked book that already holds the song, or an unticked one that does not, is
                // skipped, so only books whose membership changes are written.
                if (item.IsSelected == item.Book.SongsId.Contains(_song.Id))
                    continue;
                if (item.IsSelected)
                    item.Book.AddSong(_song);
                else
                    item.Book.RemoveSong(_song);
                await BookDataStore.SaveOrUpdateAsync(item.Book);
            }
            ShowInfo(SavedTxt);
            CloseAsync();
        }
    }
}
