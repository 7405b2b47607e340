/*
 * Backs a modal page that lists every stored song in groups and lets the user search, tick songs,
 * and delete them one at a time or in bulk. It also sends a song on to the book-assignment or edit
 * pages. AllSongs holds the loaded songs, and SongsGrouped is the bound, grouped view rebuilt from
 * it, or from a filtered subset, after each load, search or selection change. Deleting first
 * strips the songs from every stored set and book, then removes the file of a non-default-format
 * song, then removes the song record, publishes ReloadSongListEvent and reloads. Selection is kept
 * on each Song's IsSelected flag and read back from the grouped list when deleting the selected
 * songs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Navigation;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using SongTextBook.Model;
using SongTextBook.Views;
using SongTextBook.Helpers;
using SongTextBook.Services.Events;
using SongTextBook.Resources;

namespace SongTextBook.ViewModels
{
    public class ManageSongsViewModel : BaseViewModel
    {
        #region Properties
        private string _searchText;
        private Song _selectedSongItem;
        /// <summary>
        /// Full, unfiltered song list from SongDataStore. Searching and regrouping read from it,
        /// and it is passed to sets and books when their songs are resolved during deletion.
        /// </summary>
        public List<Song> AllSongs { get; set; }
        /// <summary>
        /// Filled by LoadAllBooks without awaiting. It stays null until that load finishes, and
        /// keeps its previous value if the load throws. AddSongToBook reads Count and Any on it.
        /// </summary>
        public List<Book> AllBooks { get; set; }
        /// <summary>
        /// Bound grouped list. It is replaced with a new collection rather than edited in place, so
        /// each replacement is followed by a property-changed notice for the view to pick it up.
        /// </summary>
        public ObservableCollection<Grouping<string, Song>> SongsGrouped { get; set; }
        /// <summary>
        /// These expression-bodied getters build a new Command on every read.
        /// </summary>
        public ICommand DeleteSelectedCommand { get { return new Command(DeleteSelected); } }
        public ICommand DeleteItemCommand { get { return new Command<Song>(DeleteSong); } }
        public ICommand SelectedAllCommand { get { return new Command(SelectAllSongs); } }
        /// <summary>
        /// Has no change notice of its own. SelectAllSongs copies its current value into every
        /// shown song, and DeleteSelected resets it to false.
        /// </summary>
        public bool IsSelectAll { get; set; }
        /// <summary>
        /// Assigned once in the constructor, unlike the getter-built commands around it.
        /// </summary>
        public ICommand AddSongToBookCommand { get; set; }
        public ICommand EditSongCommand { get { return new Command<Song>(EditSong); } }

        #endregion
        #region Overrides
        public override bool IsModal => true;
        public override bool ShowContentInScrollView => false;


        #endregion
        /// <summary>
        /// Tapping a row toggles that song's IsSelected instead of opening it, and the grouped list
        /// is then rebuilt so the row redraws with its new state. Setting null only stores null.
        /// </summary>
        public Song SelectedSongItem
        {
            get => _selectedSongItem;
            set
            {
                _selectedSongItem = value;
                if (_selectedSongItem != null)
                {
                    _selectedSongItem.IsSelected = !_selectedSongItem.IsSelected;
                    RefreshGroupedList();
                }
            }
        }
        /// <summary>
        /// A non-empty value filters AllSongs. Null or empty restores the full grouped list.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                if (!string.IsNullOrEmpty(_searchText))
                    FilterSongs();
                else
                    ResetFilter();
            }
        }

        public ManageSongsViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.ManageSongs;
            AllSongs = new List<Song>();
            AddSongToBookCommand = new Command<Song>(AddSongToBook);
        }
        /// <summary>
        /// Both loads start without being awaited, so this returns before AllSongs and AllBooks are
        /// filled.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LoadSongsAsync();
            LoadAllBooks();
        }

        /// <summary>
        /// Hands the song to SongEditView under SongEditorBaseModel.ParameterKey.
        /// </summary>
        private async void EditSong(Song song)
        {
            INavigationParameters param = new NavigationParameters
            {
                {SongEditorBaseModel.ParameterKey,song }
            };
            await NavigateAsync<SongEditView>(param);
        }

        /// <summary>
        /// A null song is ignored. In the limited app, reaching LittleMaxBooks shows a notice and
        /// stops. With no books yet, the user is prompted for a name, a new book is inserted, and
        /// only then is the song sent to SongToBooksView; a cancelled or empty prompt does nothing.
        /// When books exist, it navigates straight to SongToBooksView.
        /// </summary>
        private async void AddSongToBook(Song song)
        {
            if (song != null)
            {
                if (AppInfo.IsLittleApp && AllBooks.Count >= Common.LittleMaxBooks)
                {
                    ShowInfo(LittleVersionInfo, ToastPosition.Top);
                    return;
                }
                if (!AllBooks.Any())
                {
                    //create book
                    var result = await UserDialogs.PromptAsync(AppResources.AddNewBook, string.Empty, cancelText: AppResources.Cancel);
                    if (result.Ok && !string.IsNullOrEmpty(result.Value))
                    {
                        // A name already taken shows BookExistTxt and creates nothing.
                        if (!AllBooks.Exists(b => b.Name == result.Value))
                        {
                            var newBook = new Book { Name = result.Value };
                            await BookDataStore.InsertAsync(newBook);
                            // Reloads AllBooks so the next add sees the new book. The reload is
                            // not awaited before navigating.
                            LoadAllBooks();
                            var param = new NavigationParameters
                            {
                                {SongToBooksViewModel.ParameterKey,song}
                            };
                            await NavigateAsync<SongToBooksView>(param);
                        }
                        else
                        {
                            ShowInfo(BookExistTxt, ToastPosition.Top);
                        }
                        RaiseAllPropertiesChanged();
                    }
                }
                else
                {
                    var param = new NavigationParameters
                    {
                        {SongToBooksViewModel.ParameterKey,song}
                    };

                    await NavigateAsync<SongToBooksView>(param);
                }
            }
        }

        /// <summary>
        /// Matching by name or artist is done in Common.GetFilteredSongsByNameOrArtist. The result
        /// is regrouped, and only SongsGrouped is announced.
        /// </summary>
        private void FilterSongs()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            }
            else
            {
                var filtered = Common.GetFilteredSongsByNameOrArtist(AllSongs, SearchText);
                SongsGrouped = Common.GetObservableGroupedSongs(filtered);
            }
            RaisePropertyChanged(nameof(SongsGrouped));
        }

        /// <summary>
        /// Unlike FilterSongs, this raises change notices for all properties.
        /// </summary>
        private void ResetFilter()
        {
            SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Writes IsSelectAll into every song currently shown, so while a search is active only the
        /// filtered songs change. The grouping is then rebuilt so the rows redraw.
        /// </summary>
        private void SelectAllSongs()
        {
            if (SongsGrouped.Count > 0)
            {
                foreach (var grouping in SongsGrouped)
                {
                    foreach (var item in grouping)
                    {
                        item.IsSelected = IsSelectAll;
                    }
                }
            }
            RefreshGroupedList();
            RaiseAllPropertiesChanged();
        }
        /// <summary>
        /// Replaces AllSongs and regroups every song. This drops any active search from the shown
        /// list, although SearchText keeps its value.
        /// </summary>
        private async void LoadSongsAsync()
        {
            AllSongs = await SongDataStore.LoadAllAsync();
            SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// A load error is written to the console and leaves AllBooks unchanged.
        /// </summary>
        private async void LoadAllBooks()
        {
            try
            {
                AllBooks = await BookDataStore.LoadAllAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Order matters here. The song is first removed from sets and books while AllSongs still
        /// holds it, because their song lookups are given AllSongs. Then the file of a
        /// non-default-format song is deleted, then the record, then ReloadSongListEvent tells
        /// other pages and this list reloads.
        /// </summary>
        private async void DeleteSong(Song song)
        {
            // The title is empty, and the #name# placeholder in the message template is replaced
            // with the song name.
            var confirmed = await UserDialogs.ConfirmAsync("", DeleteWithNameTxt.Replace("#name#", song.Name));
            if (!confirmed) { return; }

            await RemoveSongFromSetAndBook(song);

            if (!song.IsDefaultFormat())
                await Common.DeleteFile(song.FileName);

            await SongDataStore.RemoveAsync(song);
            EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
            LoadSongsAsync();
        }

        /// <summary>
        /// Wraps one song in a list so single and bulk deletes share the same cleanup.
        /// </summary>
        private async Task RemoveSongFromSetAndBook(Song song)
        {
            var songList = new List<Song> { song };
            await RemoveSongFromSetAndBook(songList);
        }

        /// <summary>
        /// Flattens the current groups back into a song list and regroups it, giving the view a new
        /// collection instance. Songs hidden by a search stay hidden.
        /// </summary>
        private void RefreshGroupedList()
        {
            var songs = Common.GetSongList(SongsGrouped.ToList());
            SongsGrouped = Common.GetObservableGroupedSongs(songs);
            RaisePropertyChanged(nameof(SongsGrouped));
        }

        /// <summary>
        /// Each set and book is checked against every given song and edited in memory. Only the
        /// containers that held at least one of the songs are saved, one await at a time. For
        /// example, deleting two songs where a single set holds either of them saves just that set
        /// and no books.
        /// </summary>
        private async Task RemoveSongFromSetAndBook(List<Song> songs)
        {
            //load all song sets ,then remove and resave the set.
            var allSets = await SongsSetDataStore.LoadAllAsync();
            var allBooks = await BookDataStore.LoadAllAsync();

            List<SongsSet> setsToBeUpdated = new List<SongsSet>();
            List<Book> editedBooks = new List<Book>();

            foreach (var set in allSets)
            {
                bool containsSong = false;
                // Resolved once, before any removal, so Contains checks the set's songs as they
                // were when loaded.
                var setSongs = set.GetSetSongs(AllSongs);
                foreach (var song in songs)
                {
                    if (setSongs.Contains(song))
                    {
                        containsSong = true;
                        set.RemoveSong(song);
                    }
                }
                if (containsSong)
                    setsToBeUpdated.Add(set);
            }

            foreach (var book in allBooks)
            {
                bool containsSong = false;
                var bookSongs = book.GetBookSongs(AllSongs);
                    foreach (var song in songs)
                    {
                        if (bookSongs.Contains(song))
                        {
                            containsSong = true;
                            book.RemoveSong(song);
                        }
                    }
                if (containsSong)
                    editedBooks.Add(book);
            }
            // Sets are saved before books. An exception propagates out of this method, so the
            // calling delete stops before any file or song record is removed.
            if (setsToBeUpdated.Any())
            {
                foreach (var set in setsToBeUpdated)
                {
                    await SongsSetDataStore.SaveOrUpdateAsync(set);
                }
            }
            if (editedBooks.Any())
            {
                foreach (var book in editedBooks)
                {
                    await BookDataStore.SaveOrUpdateAsync(book);
                }
            }
        }

        /// <summary>
        /// Collects the checked songs from the grouped list, so while a search is active only
        /// visible checked songs are deleted. An empty selection shows an alert and stops before
        /// the confirmation.
        /// </summary>
        private async void DeleteSelected()
        {
            var allSelectedSongs = SongsGrouped.ToList().GetSelectedSongs();

            if (!allSelectedSongs.Any())
            {
                UserDialogs.Alert(AppResources.NoSongSelected);
                return;
            }

            var confirmed = await UserDialogs.ConfirmAsync(AppResources.ConfirmMsg, AppResources.DeleteSelected);
            if (!confirmed) { return; }

            await RemoveSongFromSetAndBook(allSelectedSongs);


            foreach (var aSong in allSelectedSongs)
            {
                if (!aSong.IsDefaultFormat())
                    await Common.DeleteFile(aSong.FileName);
                await SongDataStore.RemoveAsync(aSong);
            }


            // Clears the select-all toggle and announces it, because the property raises no notice
            // itself.
            IsSelectAll = false;
            RaisePropertyChanged(nameof(IsSelectAll));
            EventAggregator.GetEvent<ReloadSongListEvent>().Publish();
            LoadSongsAsync();
        }

    }
}
