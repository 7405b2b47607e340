/*
 * Edits one book: its name and the songs it holds, picked from all stored songs. Navigation passes
 * the book under ParameterKey. LoadData then loads all songs into a grouped, searchable list and
 * builds the book's songs into the working list TempBookSongs. Adding, removing and selecting
 * songs change only TempBookSongs and its grouped copy CurrentBookSongs, which is rebuilt after
 * each change. SaveAsync writes the name and song list to the book store.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    public class BookDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// True once an existing book was passed in or the book was saved; while false, OnSave
        /// rejects a name already used by a stored book.
        /// </summary>
        bool isEditMode;
        string _bookName;
        string _searchText;
        Song _selectedSongItem;
        public override bool IsModal => true;
        public override bool ShowContentInScrollView => false;
        public override bool IsSaveButtonVisible => true;
        public static string ParameterKey = "currentbook";
        public ICommand DeleteItemCommand => new Command<Song>(DeleteSong);
        public ICommand DeleteCommand => new Command(DeleteBook);
        /// <summary>
        /// Writes through to CurrentBook.Name at once, so the book object carries the new name even
        /// before save.
        /// </summary>
        public string BookName
        {
            get
            {
                return _bookName;
            }
            set
            {
                _bookName = value;
                CurrentBook.Name = value;
            }
        }
        public Book CurrentBook { get; set; }
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                FilterSongs();
            }
        }
        /// <summary>
        /// Each assignment flips IsSelected of the song, so tapping a song again unselects it; null
        /// changes nothing.
        /// </summary>
        public Song SelectedSongItem
        {
            get
            {
                return _selectedSongItem;
            }
            set
            {
                _selectedSongItem = value;
                if (_selectedSongItem != null)
                {
                    _selectedSongItem.IsSelected = !_selectedSongItem.IsSelected;
                }
            }
        }
        public bool IsSelectAll { get; set; }
        public ICommand DeleteSelectedCommand => new Command(DeleteSelected);
        public ICommand SelectedAllCommand => new Command(SelectAllSongs);
        public List<Song> AllSongs { get; set; }
        /// <summary>
        /// Working list of the book's songs; every edit changes this list, and CurrentBook receives
        /// it only in OnSave or DeleteBook.
        /// </summary>
        public List<Song> TempBookSongs { get; set; }
        public List<Song> KeyGroup { get; set; }
        public ObservableCollection<Grouping<string, Song>> SongsGrouped { get; set; }
        public ObservableCollection<Grouping<string, Song>> CurrentBookSongs { get; set; }
        /// <summary>
        /// The getter returns null, so the picked row is not kept as selected and the same song can
        /// be picked again; each pick adds it to the book.
        /// </summary>
        public Song SelectedItemFromAllSongs
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    AddSongToCurrentBook(value);
                }
            }
        }
        public BookDetailViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            TitleText = AppResources.ManageBooks;
            SongsGrouped = new ObservableCollection<Grouping<string, Song>>();
            CurrentBookSongs = new ObservableCollection<Grouping<string, Song>>();
            CurrentBook = new Book();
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
                // Without a Book under ParameterKey, CurrentBook stays the empty Book from the
                // constructor and isEditMode stays false, so the page creates a new book.
                if (parameters[ParameterKey] is Book)
                {
                    CurrentBook = parameters[ParameterKey] as Book;
                    BookName = CurrentBook?.Name;
                    TitleText = CurrentBook?.Name;
                    isEditMode = CurrentBook != null;
                }
            }
            AllSongs = await SongDataStore.LoadAllAsync();
            SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            if (CurrentBook != null)
            {
                CurrentBookSongs.Clear();
                // The working list starts from the songs CurrentBook.GetBookSongs returns for
                // AllSongs.
                TempBookSongs = CurrentBook.GetBookSongs(AllSongs);
                CurrentBookSongs = Common.GetObservableGroupedSongs(TempBookSongs.ToList());
            }
            // The grouped collections are replaced, not filled, so the view only sees them after
            // this notification.
            RaiseAllPropertiesChanged();
        }
        async void DeleteBook()
        {
            // Hands the working list to the book before the dialog, whether or not the user
            // confirms.
            CurrentBook.AddSongs(TempBookSongs);
            // DeleteWithNameTxt holds a #name# placeholder; for a book "Choir" each #name# becomes
            // Choir.
            var deleteMsg = DeleteWithNameTxt.Replace("#name#", CurrentBook.Name);
            var confirm = await UserDialogs.ConfirmAsync("", deleteMsg);
            if (confirm)
            {
                await BookDataStore.RemoveAsync(CurrentBook);
                CloseAsync();
            }
        }
        /// <summary>
        /// An empty search shows all songs; otherwise Common.GetFilteredSongsByNameOrArtist narrows
        /// AllSongs first, and either result is regrouped into a new SongsGrouped.
        /// </summary>
        void FilterSongs()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            }
            else
            {
                var filteredSongs = Common.GetFilteredSongsByNameOrArtist(AllSongs, SearchText);
                SongsGrouped = Common.GetObservableGroupedSongs(filteredSongs);
            }
            RaisePropertyChanged(nameof(SongsGrouped));
        }
        void AddSongToCurrentBook(Song song)
        {
            // The added song takes the current select-all state, so it matches the other songs
            // after SelectAllSongs.
            song.IsSelected = IsSelectAll;
            // A song already in the list is not added twice, and then nothing is rebuilt or
            // raised.
            if (!TempBookSongs.Contains(song))
            {
                TempBookSongs.Add(song);
                CurrentBookSongs = Common.GetObservableGroupedSongs(TempBookSongs.ToList());
                RaiseAllPropertiesChanged();
            }
        }
        /// <summary>
        /// Sets IsSelected of every song in the grouped book list to IsSelectAll, so one command
        /// both selects and unselects all; the search list is left as it is.
        /// </summary>
        void SelectAllSongs()
        {
            if (CurrentBookSongs.Count > 0)
            {
                foreach (var group in CurrentBookSongs)
                {
                    foreach (var song in group)
                    {
                        song.IsSelected = IsSelectAll;
                    }
                }
            }
            RaiseAllPropertiesChanged();
        }
        async void DeleteSelected()
        {
            // Common.GetSelectedSongs checks the grouped book list; with none selected the user
            // gets an alert and no dialog.
            if (Common.GetSelectedSongs(CurrentBookSongs.ToList()).Any())
            {
                var confirm = await UserDialogs.ConfirmAsync(AppResources.ConfirmMsg, AppResources.DeleteSelected);
                if (confirm)
                {
                    // Keeps the unselected songs of the working list in their order; nothing is
                    // stored until save.
                    TempBookSongs = TempBookSongs.Where(s => !s.IsSelected).ToList();
                    CurrentBookSongs = Common.GetObservableGroupedSongs(TempBookSongs.ToList());
                    RaisePropertyChanged(nameof(CurrentBookSongs));
                }
            }
            else
            {
                UserDialogs.Alert(AppResources.NoSongSelected);
            }
        }
        async void DeleteSong(Song song)
        {
            var deleteMsg = DeleteWithNameTxt.Replace("#name#", song.Name);
            var confirm = await UserDialogs.ConfirmAsync("", deleteMsg);
            if (confirm)
            {
                TempBookSongs.Remove(song);
                CurrentBookSongs = Common.GetObservableGroupedSongs(TempBookSongs.ToList());
                RaisePropertyChanged(nameof(CurrentBookSongs));
            }
        }
        /// <summary>
        /// Returns false, with an alert shown, when the name is empty or a new book's name is
        /// taken; then nothing is stored.
        /// </summary>
        public override async Task<bool> SaveAsync()
        {
            await base.SaveAsync();
            var resultBool = await OnSave();
            if (resultBool)
            {
                // From now on the book counts as existing, so saving it again skips the
                // duplicate-name check that its own stored copy would fail.
                isEditMode = true;
                ShowInfo(SavedTxt, ToastPosition.Bottom, "info.png");
            }
            return resultBool;
        }
        async Task<bool> OnSave()
        {
            if (string.IsNullOrEmpty(BookName))
            {
                UserDialogs.Alert(NameRequiredTxt);
                return false;
            }
            var allbooks = await BookDataStore.LoadAllAsync();
            // The name check compares exactly with ==, so "Choir" and "choir" count as different
            // books.
            if (!isEditMode && allbooks.Find(x => x.Name == BookName) != null)
            {
                UserDialogs.Alert(BookExistTxt);
                return false;
            }
            CurrentBook.Name = BookName;
            // The stored song list is replaced, not merged: cleared first, then filled from
            // TempBookSongs.
            CurrentBook.RemoveAllSongs();
            CurrentBook.AddSongs(TempBookSongs);
            await BookDataStore.SaveOrUpdateAsync(CurrentBook);
            return true;
        }
    }
}
