/*
 * Drives the main page from full in-memory copies of the songs, books and sets, which
 * LoadDataAsync reloads on every navigation back and on each ReloadSongListEvent. _currentList
 * records which view is up; it decides the visibility flags and the search filter, and it tells
 * LoadDataAsync what to rebuild after a reload. Setting SelectedSongItem resets the transposition
 * and renders the song into ViewerCtrl through ShowSelectedSong. The bound properties are plain
 * fields or auto-properties, so every change is followed by an explicit RaisePropertyChanged;
 * lists are replaced whole rather than edited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using SongTextBook.Contracts;
using SongTextBook.Controls;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Services.Events;
using SongTextBook.Views;
using Xamarin.Forms;
using static SongTextBook.Model.Enums;

namespace SongTextBook.ViewModels
{
    /// <summary>
    /// The main page: finds songs (A-Z, search, artist), browses books, plays sets and shows the
    /// selected song, transposed on demand.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        private List<Song> _allSongs = new List<Song>();
        private List<Book> _allBooks = new List<Book>();
        private List<SongsSet> _allSets = new List<SongsSet>();
        /// <summary>
        /// Which view is shown. It becomes BookSongList or SetSongList only in OpenGroupedSongs,
        /// which sets _openedGroup first.
        /// </summary>
        private AvailibleLists _currentList = AvailibleLists.SongsList;
        /// <summary>
        /// The unfiltered songs of the current view; SearchText always filters this list, never the
        /// filtered result, so clearing the search restores it.
        /// </summary>
        private List<Song> _shownSongs = new List<Song>();
        /// <summary>
        /// The book or set last opened; it is read only while _currentList is BookSongList or
        /// SetSongList, or by OpenNeighbourBook.
        /// </summary>
        private Grouped _openedGroup;
        private Song _selectedSongItem;
        private string _searchText;
        /// <summary>
        /// The semitone offset applied to the shown song. It is kept between -11 and 11 by the
        /// modulo in Transpose, and reset to 0 whenever another song is selected.
        /// </summary>
        private int _transpose;
        /// <summary>
        /// Makes the first-launch and full-version checks in OnNavigatedTo run on the first
        /// navigation only.
        /// </summary>
        private bool _isStarted;

        #region Properties
        public bool HasChord { get; private set; }
        /// <summary>
        /// Transpose buttons are dimmed to 0.3 when the song has no chords to move.
        /// </summary>
        public double OpacityIfNoChord => HasChord ? 1 : 0.3;
        public bool IsSongSelected => _selectedSongItem != null;
        public double OpacityIfSongSelected => IsSongSelected ? 1 : 0.3;

        public bool IsSongListLoaded { get; set; }
        public DeviceOrientations DeviceOrientation { get; set; }
        public bool CollapseMenu { get; set; }

        public bool IsFilterVisible { get; private set; } = true;
        public bool IsSelectedGroupNameVisible { get; private set; }
        public bool IsPreviousBookNaviVisible { get; private set; }
        public bool IsNextBookNaviVisible { get; private set; }
        public string SelectedGroupImg { get; private set; }
        public string SelectedGroupName { get; private set; }

        public bool IsSongListVisible { get; set; } = true;
        public ObservableCollection<Grouping<string, Song>> SongsList { get; private set; } = new ObservableCollection<Grouping<string, Song>>();
        public bool IsGroupingListVisible { get; set; }
        public List<Grouped> GroupedList { get; private set; } = new List<Grouped>();
        public bool IsSetSongListVisible { get; set; }
        public List<Song> SetSongsList { get; private set; } = new List<Song>();

        public Color TxtVierBgColor { get; private set; } = SongTextBook.Style.SongTextViewerBgColor;
        public View ViewerCtrl { get; private set; }
        public string SelectedSongName => _selectedSongItem?.Name;
        public string SelectedSongArtist => _selectedSongItem?.Artist;
        public bool IsSongArtistVisible => !string.IsNullOrEmpty(SelectedSongArtist);
        public Song NextSong { get; private set; }
        public bool NextSongVisible => NextSong != null;

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                // An empty search shows the whole current list again; either way the list is
                // rebuilt, passing true so a book keeps its own order.
                ShowSongs(string.IsNullOrEmpty(value) ? _shownSongs : Common.GetFilteredSongsByNameOrArtist(_shownSongs, value), true);
            }
        }

        public Song SelectedSongItem
        {
            get => _selectedSongItem;
            set
            {
                // Ignores null and re-selecting the same object, so tapping the shown song again
                // keeps its transposition.
                if (value == null || value == _selectedSongItem) return;
                _selectedSongItem = value;
                _transpose = 0;
                // Only songs shown from a set have a following song; any other list hides the
                // next-song button.
                NextSong = _currentList == AvailibleLists.SetSongList ? value.NextSong : null;
                ShowSelectedSong();
            }
        }

        public Grouped SelectedGroupedItem
        {
            // Always null, so the group list never holds a selection and tapping the same group
            // twice opens it both times.
            get => null;
            set
            {
                if (value != null)
                    OpenGroupedSongs(value);
            }
        }
        #endregion

        #region Commands
        public ICommand ShowAz { get; }
        public ICommand ShowBooksCommand { get; }
        public ICommand ShowSets { get; }
        public ICommand OpenGroupedSongsCommand { get; }
        public ICommand OpenGroupedListCommand { get; }
        public ICommand OpenPreviousBookCommand { get; }
        public ICommand OpenNextBookCommand { get; }
        public ICommand OpenGroupedByArtistCommand { get; }
        public ICommand NextSongCommand { get; }
        public ICommand TransposeUpCommand { get; }
        public ICommand TransposeDownCommand { get; }
        public ICommand ResetToOrgChordCommand { get; }
        public ICommand EditSongCommand { get; }
        public ICommand AddSampleSong { get; }
        #endregion

        public HomeViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Switches to the A-Z list of all songs.
            ShowAz = new Command(() => ShowAllSongs());
            ShowBooksCommand = new Command(async () =>
            {
                // Reloads books before showing them, so a change made elsewhere appears without a
                // full reload; the songs inside still come from the last full load.
                _allBooks = await BookDataStore.LoadAllAsync();
                ShowGroups(MyList.BookList);
            });
            ShowSets = new Command(async () =>
            {
                _allSets = await SongsSetDataStore.LoadAllAsync();
                ShowGroups(MyList.SetsList);
            });
            OpenGroupedSongsCommand = new Command<Grouped>(OpenGroupedSongs);
            OpenGroupedListCommand = new Command(OpenGroupedList);
            OpenPreviousBookCommand = new Command(() => OpenNeighbourBook(-1));
            OpenNextBookCommand = new Command(() => OpenNeighbourBook(1));
            OpenGroupedByArtistCommand = new Command(OpenGroupedByArtist);
            NextSongCommand = new Command(() => SelectedSongItem = NextSong);
            TransposeUpCommand = new Command(() => Transpose(1));
            TransposeDownCommand = new Command(() => Transpose(-1));
            // Subtracting the current offset brings the total back to 0, which shows the song's
            // original chords.
            ResetToOrgChordCommand = new Command(() => Transpose(-_transpose));
            EditSongCommand = new Command(EditSong);
            AddSampleSong = new Command(AddSample);

            ViewerCtrl = new ContentView();
            DeviceOrientation = SystemUtils.GetOrientation();
            // A library change published from another page reloads this page's data.
            EventAggregator.GetEvent<ReloadSongListEvent>().Subscribe(ReloadSongList);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The data is reloaded on every navigation to this page, while the checks below run
            // only once.
            base.OnNavigatedTo(parameters);
            // Books, sets and settings may have changed on the page that was closed.
            await LoadDataAsync();
            if (_isStarted) return;
            _isStarted = true;

            // The free edition offers the full version at most once a day, and not on the day of
            // the first launch, which opens the settings instead.
            var today = (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
            var offerFullVersion = AppInfo.IsLittleApp && Settings.LastCheckBuyFullVersion != today;
            // The date is stored on the first launch too, so the offer cannot also appear later
            // that same day.
            if (Settings.FirstLaunchValue || offerFullVersion)
                Settings.LastCheckBuyFullVersion = today;
            // The first launch opens the settings page. The full-version page is only reached when
            // it is not the first launch.
            if (Settings.FirstLaunchValue)
                await NavigationService.NavigateAsync(nameof(SettingsView), null, true);
            else if (offerFullVersion)
                await NavigationService.NavigateAsync(nameof(BuyFullversionView), null, true);
        }

        /// <summary>
        /// async void because the event handler cannot await; exceptions from the reload are not
        /// caught here.
        /// </summary>
        private async void ReloadSongList()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Reloads the library and the user's settings, shows the current list again and keeps the
        /// shown song when it still exists.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // The user settings are loaded first, so the colours and menu setting below use the
            // new values.
            await LoadUserDataAsync();
            _allSongs = await SongDataStore.LoadAllAsync();
            _allBooks = await BookDataStore.LoadAllAsync();
            _allSets = await SongsSetDataStore.LoadAllAsync();

            HasSongs = _allSongs.Any();
            CollapseMenu = CurrentUserSettings?.AutoCollapseMenu ?? false;
            TxtVierBgColor = string.IsNullOrEmpty(CurrentUserSettings?.SongTextViewerBgColor)
                ? SongTextBook.Style.SongTextViewerBgColor
                : Color.FromHex(CurrentUserSettings.SongTextViewerBgColor);
            RaisePropertyChanged(nameof(HasSongs));
            RaisePropertyChanged(nameof(HasNoSongs));
            RaisePropertyChanged(nameof(CollapseMenu));
            RaisePropertyChanged(nameof(TxtVierBgColor));

            // Saved first because the list rebuilds below reset _searchText through SetList.
            var searchText = _searchText;
            switch (_currentList)
            {
                case AvailibleLists.BookList:
                    ShowGroups(MyList.BookList);
                    break;
                case AvailibleLists.SetsList:
                    ShowGroups(MyList.SetsList);
                    break;
                case AvailibleLists.BookSongList:
                case AvailibleLists.SetSongList:
                    // The old group object is stale after a reload, so the group is found again by
                    // name. A deleted or renamed book or set sends the user back to the group
                    // list.
                    var group = CreateGroups(_openedGroup.ListType).FirstOrDefault(g => g.Name == _openedGroup.Name);
                    if (group != null)
                        OpenGroupedSongs(group);
                    else
                        ShowGroups(_openedGroup.ListType);
                    break;
                default:
                    ShowAllSongs();
                    break;
            }
            // The search is restored only where a filter is shown; group lists never get one.
            if (!string.IsNullOrEmpty(searchText) && IsFilterVisible)
                SearchText = searchText;

            // Finds the shown song again by Id in the fresh list, so edits to it appear at once.
            var shown = _selectedSongItem == null ? null : _allSongs.FirstOrDefault(s => s.Id == _selectedSongItem.Id);
            // Clearing it first means a song that no longer exists leaves an empty viewer.
            // Reselecting also resets the transposition to 0.
            _selectedSongItem = null;
            if (shown != null)
                SelectedSongItem = shown;
            else
                ShowSelectedSong();
        }

        #region Lists
        /// <summary>
        /// Clears any artist, book or set heading before the full list is shown.
        /// </summary>
        private void ShowAllSongs()
        {
            _currentList = AvailibleLists.SongsList;
            IsSelectedGroupNameVisible = false;
            SetList(_allSongs);
        }

        /// <summary>
        /// Shows the songs as A-Z groups, or as one group in their own order when the list is a
        /// book's. The letter buttons follow the A-Z groups only.
        /// </summary>
        private void ShowSongs(List<Song> songs, bool keepOrderInBook)
        {
            // Only a book view keeps its own order, and only when the caller asks for it; any
            // other list gets the A-Z groups.
            var inOrder = keepOrderInBook && _currentList == AvailibleLists.BookSongList;
            // Lowered before the list is replaced and raised after, so bindings on it see the
            // reload. It stays false for a book in its own order and for an empty result.
            IsSongListLoaded = false;
            RaisePropertyChanged(nameof(IsSongListLoaded));
            // A book's songs become one group titled with the book's name; every other list is
            // split into letter groups by Common.
            SongsList = inOrder
                ? new ObservableCollection<Grouping<string, Song>> { new Grouping<string, Song>(_openedGroup.Name, songs) }
                : Common.GetObservableGroupedSongs(songs.ToList());
            RaisePropertyChanged(nameof(SongsList));
            IsSongListLoaded = !inOrder && SongsList.Any();
            RaisePropertyChanged(nameof(IsSongListLoaded));
        }

        private void SetList(List<Song> songs)
        {
            _shownSongs = songs;
            // Each new list starts unfiltered; RaiseListProperties raises SearchText so the search
            // box empties too.
            _searchText = null;
            // Search is offered for all songs and for a book's songs. A set's running order is
            // never filtered.
            IsFilterVisible = _currentList == AvailibleLists.SongsList || _currentList == AvailibleLists.BookSongList;
            IsSongListVisible = _currentList != AvailibleLists.SetSongList;
            IsSetSongListVisible = _currentList == AvailibleLists.SetSongList;
            IsGroupingListVisible = false;
            ShowSongs(songs, true);
            RaiseListProperties();
        }

        private List<Grouped> CreateGroups(MyList listType)
        {
            // Builds one entry per book or per set, with its songs taken from the current
            // _allSongs.
            return listType == MyList.BookList
                ? _allBooks.Select(b => new Grouped { ListType = listType, Name = b.Name, Item = b, Songs = b.GetBookSongs(_allSongs) }).ToList()
                : _allSets.Select(s => new Grouped { ListType = listType, Name = s.Name, Item = s, Songs = s.GetSetSongs(_allSongs) }).ToList();
        }

        private void ShowGroups(MyList listType)
        {
            // Anything that is not a book list is treated as the sets list.
            _currentList = listType == MyList.BookList ? AvailibleLists.BookList : AvailibleLists.SetsList;
            GroupedList = CreateGroups(listType);
            IsGroupingListVisible = true;
            IsSongListVisible = false;
            IsSetSongListVisible = false;
            IsFilterVisible = false;
            IsSelectedGroupNameVisible = true;
            IsPreviousBookNaviVisible = false;
            IsNextBookNaviVisible = false;
            // The heading shows the localized word for books or sets, with a matching icon.
            SelectedGroupName = listType == MyList.BookList ? BooksTxt : SetlistTxt;
            SelectedGroupImg = listType == MyList.BookList ? "books.png" : "sets.png";
            RaisePropertyChanged(nameof(GroupedList));
            RaiseListProperties();
        }

        /// <summary>
        /// A book shows its songs in the book's order; a set shows its songs in running order,
        /// each knowing the song that follows it.
        /// </summary>
        private void OpenGroupedSongs(Grouped group)
        {
            if (group == null) return;
            _openedGroup = group;
            var songs = group.Songs.ToList();
            IsSelectedGroupNameVisible = true;
            SelectedGroupName = group.Name;
            if (group.ListType == MyList.BookList)
            {
                _currentList = AvailibleLists.BookSongList;
                SelectedGroupImg = "books.png";
                // Previous and next book buttons appear only when there is another book to move
                // to.
                IsPreviousBookNaviVisible = _allBooks.Count > 1;
                IsNextBookNaviVisible = _allBooks.Count > 1;
                SetList(songs);
            }
            else
            {
                _currentList = AvailibleLists.SetSongList;
                SelectedGroupImg = "sets.png";
                IsPreviousBookNaviVisible = false;
                IsNextBookNaviVisible = false;
                // Links each song to the one after it. For example, a set A, B, C gives A to B, B
                // to C and C to none.
                for (int i = 0; i < songs.Count; i++)
                    songs[i].NextSong = i + 1 < songs.Count ? songs[i + 1] : null;
                // Sets are shown in their own list, which is filled before SetList rebuilds the
                // shared one.
                SetSongsList = songs;
                RaisePropertyChanged(nameof(SetSongsList));
                SetList(songs);
            }
        }

        /// <summary>
        /// Goes back one level: from a book's songs to all books, from a set's songs to all sets,
        /// and from anything else to all songs.
        /// </summary>
        private void OpenGroupedList()
        {
            if (_currentList == AvailibleLists.BookSongList)
                ShowGroups(MyList.BookList);
            else if (_currentList == AvailibleLists.SetSongList)
                ShowGroups(MyList.SetsList);
            else
                ShowAllSongs();
        }

        private void OpenNeighbourBook(int step)
        {
            // Works only inside a book. The empty check also keeps the modulo below from dividing
            // by zero.
            if (_currentList != AvailibleLists.BookSongList || _allBooks.Count == 0) return;
            var books = CreateGroups(MyList.BookList);
            var index = books.FindIndex(b => b.Name == _openedGroup.Name);
            // Wraps around at both ends. For example, with 3 books, index 0 and step -1 give (0 -
            // 1 + 3) % 3 = 2, the last book. A name no longer found gives index -1, so step 1
            // opens the first book.
            OpenGroupedSongs(books[(index + step + books.Count) % books.Count]);
        }

        private void OpenGroupedByArtist()
        {
            var artist = _selectedSongItem?.Artist;
            if (string.IsNullOrEmpty(artist)) return;
            _currentList = AvailibleLists.SongsList;
            // Shows that artist's songs as an A-Z list with search. The heading is set after
            // SetList and raised again, because SetList raised the old values.
            SetList(_allSongs.Where(s => s.Artist == artist).ToList());
            IsSelectedGroupNameVisible = true;
            SelectedGroupName = artist;
            SelectedGroupImg = "microfon.png";
            RaiseListProperties();
        }

        /// <summary>
        /// The visibility flags are plain auto-properties, so each change to them must be announced
        /// through here.
        /// </summary>
        private void RaiseListProperties()
        {
            RaisePropertyChanged(nameof(IsFilterVisible));
            RaisePropertyChanged(nameof(IsSongListVisible));
            RaisePropertyChanged(nameof(IsSetSongListVisible));
            RaisePropertyChanged(nameof(IsGroupingListVisible));
            RaisePropertyChanged(nameof(IsSelectedGroupNameVisible));
            RaisePropertyChanged(nameof(IsPreviousBookNaviVisible));
            RaisePropertyChanged(nameof(IsNextBookNaviVisible));
            RaisePropertyChanged(nameof(SelectedGroupName));
            RaisePropertyChanged(nameof(SelectedGroupImg));
            RaisePropertyChanged(nameof(SearchText));
        }
        #endregion

        #region Viewer
        /// <summary>
        /// Does nothing for songs without chords.
        /// </summary>
        private void Transpose(int step)
        {
            if (!HasChord) return;
            // The remainder of a negative sum keeps its sign. For example, -11 and -1 give 0, as
            // do 11 and 1, so the offset stays between -11 and 11.
            _transpose = (_transpose + step) % 12;
            ShowSelectedSong();
        }

        /// <summary>
        /// A text song is drawn with its chords in the user's colours, sizes and spacing; an
        /// attached file is shown by the image or document viewer.
        /// </summary>
        private async void ShowSelectedSong()
        {
            // Read once, so the whole render uses the same song even though the method awaits
            // below.
            var song = _selectedSongItem;
            // Counts as having chords only for a default-format song whose text contains both "["
            // and "]".
            HasChord = song != null && song.IsDefaultFormat() && !string.IsNullOrEmpty(song.SongText) && song.SongText.Contains("[") && song.SongText.Contains("]");
            if (song == null)
            {
                ViewerCtrl = new ContentView();
            }
            else if (song.IsDefaultFormat())
            {
                // At offset 0 the text is shown as stored; otherwise Common.Transpose moves the
                // chords, using the user's sharp and H naming choices.
                var text = _transpose == 0 ? song.SongText ?? ""
                    : Common.Transpose(song.SongText, _transpose, CurrentUserSettings?.UseAisInsteadOfBb ?? false, CurrentUserSettings?.UseHInsteadOfB ?? false);
                ViewerCtrl = new WebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = new HtmlWebViewSource { Html = SongToHtml(text) }
                };
            }
            else
            {
                // Attached files live in the songs folder under the song's FileName.
                var path = Path.Combine((await Common.GetSongsFolder()).Path, song.FileName);
                // Images go to the zoomable image view, except HEIF and bmp, which join every
                // other file type in the web view.
                ViewerCtrl = Common.IsImageFile(song.Format) && song.Format != SongFormat.HEIF && song.Format != SongFormat.bmp
                    ? new ImageZoom { ImgSource = path, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }
                    : (View)new CustomWebView { Uri = path, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            }
            RaisePropertyChanged(nameof(ViewerCtrl));
            RaisePropertyChanged(nameof(HasChord));
            RaisePropertyChanged(nameof(OpacityIfNoChord));
            RaisePropertyChanged(nameof(IsSongSelected));
            RaisePropertyChanged(nameof(OpacityIfSongSelected));
            RaisePropertyChanged(nameof(SelectedSongItem));
            RaisePropertyChanged(nameof(SelectedSongName));
            RaisePropertyChanged(nameof(SelectedSongArtist));
            RaisePropertyChanged(nameof(IsSongArtistVisible));
            RaisePropertyChanged(nameof(NextSong));
            RaisePropertyChanged(nameof(NextSongVisible));
        }

        private string SongToHtml(string songText)
        {
            // Each setting that is empty, or zero or below for sizes, falls back to the app style
            // default.
            var settings = CurrentUserSettings;
            var textColor = string.IsNullOrEmpty(settings?.SongTextColor) ? Common.ConvertToHex(SongTextBook.Style.SongTextColor) : settings.SongTextColor;
            var chordColor = string.IsNullOrEmpty(settings?.SongChrodColor) ? SongTextBook.Style.SongChordColorHex : settings.SongChrodColor;
            var textSize = settings == null || settings.TextFontsize <= 0 ? SongTextBook.Style.TextFontsize : settings.TextFontsize;
            var chordSize = settings == null || settings.ChordFontsize <= 0 ? SongTextBook.Style.ChordFontsize : settings.ChordFontsize;

            var html = new StringBuilder();
            html.Append("<html><head><style>")
                .Append($"body{{background-color:{Common.ConvertToHex(TxtVierBgColor)};color:{textColor};font-size:{textSize}px;}}")
                .Append($".line{{white-space:pre;margin-bottom:{settings?.TextLineSpacing ?? SongTextBook.Style.TextLineSpacing}px;}}")
                .Append(".part{display:inline-block;vertical-align:bottom;}")
                .Append($".chord{{display:block;color:{chordColor};font-size:{chordSize}px;padding-bottom:{settings?.ChordSpacing ?? SongTextBook.Style.ChordSpacing}px;}}")
                .Append("</style></head><body>");

            string block = null;
            // Normalises Windows line ends, so each piece after the split is exactly one song
            // line.
            foreach (var rawLine in songText.Replace("\r", "").Split('\n'))
            {
                var line = rawLine;
                // A chorus or verse start marker opens a bordered block in the chorus or verse
                // colour. Text after the first "}" on that line stays as content.
                if (line.StartsWith(Common.ChorusStart) || line.StartsWith(Common.VerseStart))
                {
                    block = line.StartsWith(Common.ChorusStart) ? Common.ConvertToHex(Common.ChorusColor) : Common.ConvertToHex(Common.VerseColor);
                    html.Append($"<div style=\"border-left:4px solid {block};padding-left:6px\">");
                    // With no "}" in the line, IndexOf gives -1, so the substring starts at 0 and
                    // keeps the whole line.
                    line = line.Substring(line.IndexOf('}') + 1);
                    if (line.Length == 0) continue;
                }
                if (line.StartsWith(Common.ChorusEnd) || line.StartsWith(Common.VerseEnd))
                {
                    // An end marker closes the block only if one is open; the marker line itself
                    // is never shown.
                    if (block != null) html.Append("</div>");
                    block = null;
                    continue;
                }

                // A line that begins with a section title is drawn bold in that section's colour.
                var sectionColor = SectionColor(line);
                html.Append(sectionColor == null ? "<div class=\"line\">" : $"<div class=\"line\" style=\"color:{sectionColor};font-weight:bold\">");
                // Splitting on "[" gives the text before the first chord, then one "chord]lyrics"
                // piece per chord. For example, "A[C]men[G]go" gives "A", "C]men" and "G]go", so C
                // sits over "men" and G over "go".
                foreach (var part in line.Split('['))
                {
                    var close = part.IndexOf(']');
                    // A line with no "[" is written whole, even if it contains "]".
                    if (close < 0 || !line.Contains("["))
                    {
                        html.Append(WebUtility.HtmlEncode(part));
                        continue;
                    }
                    // Each chord is stacked over the lyrics that follow it; both parts are
                    // HTML-encoded, so "<" or "&" in a song cannot break the markup.
                    html.Append("<span class=\"part\"><span class=\"chord\">")
                        .Append(WebUtility.HtmlEncode(part.Substring(0, close)))
                        .Append("</span>")
                        .Append(WebUtility.HtmlEncode(part.Substring(close + 1)))
                        .Append("</span>");
                }
                html.Append("</div>");
            }
            // Closes a block left open at the end of the song, so the HTML stays balanced.
            if (block != null) html.Append("</div>");
            return html.Append("</body></html>").ToString();
        }

        /// <summary>
        /// A section title (INTRO:, VERSE:, CHORUS: and their short forms ...) gets its section's colour.
        /// </summary>
        private static string SectionColor(string line)
        {
            // Compared upper-case after trimming, so "  chorus:" matches the same as "CHORUS:".
            var title = line.Trim().ToUpperInvariant();
            var sections = new List<(string[] Titles, System.Drawing.Color Color)>
            {
                (new[] { Common.IntroTxt, Common.IntroShortTxt }, Common.IntroColor),
                (new[] { Common.VerseTxt, Common.VerseShortTxt }, Common.VerseColor),
                (new[] { Common.ChorusTxt, Common.ChorusShortTxt, Common.RefrainTxt, Common.RefrainShortTxt }, Common.ChorusColor),
                (new[] { Common.BridgeTxt, Common.BridgeShortTxt, Common.SoloTxt }, Common.BridgeColor),
                (new[] { Common.BrakeDownTxt, Common.BrakeDownShortTxt }, Common.BreakDownColor),
                (new[] { Common.OutorTxt, Common.OutorShortTxt }, Common.OutorColor)
            };
            // The first section whose title starts the line wins; the order of the list decides
            // overlaps.
            foreach (var section in sections)
                if (section.Titles.Any(t => title.StartsWith(t)))
                    return Common.ConvertToHex(section.Color);
            return null;
        }
        #endregion

        private async void EditSong()
        {
            if (_selectedSongItem == null) return;
            // Passes the selected song to the editor under the parameter key the editor reads.
            await NavigateAsync<SongEditView>(new NavigationParameters { { SongEditorBaseModel.ParameterKey, _selectedSongItem } }, true);
        }

        /// <summary>
        /// Writes the sample song file and imports it into the library.
        /// </summary>
        private async void AddSample()
        {
            // Android and other platforms write the sample to different folders under different
            // file names.
            var isAndroid = Device.RuntimePlatform == Device.Android;
            Common.AddSampleFileToFolder(isAndroid);
            string path;
            if (isAndroid)
                path = Path.Combine((await XamStorage.FileSystem.Current.DocumentsFolderAsync()).Path, "SongTextBook", "Import Folder", "SampleSong.txt");
            else
                path = Path.Combine(XamStorage.FileSystem.Current.PersonalStorage.Path, "Import Folder", "SONG-Example.txt");

            // Polls for up to 50 × 100 ms, about five seconds, for the written file to appear. If
            // it never does, the method returns without importing anything.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
                await Task.Delay(100);
            if (!File.Exists(path)) return;

            using (var stream = File.OpenRead(path))
            {
                // The import is given the songs as loaded right now, not the page's cached list.
                await ImportSong(new ImportFileInfo { Name = Path.GetFileName(path), Modified = DateTime.Now }, stream, await SongDataStore.LoadAllAsync());
            }
        }
    }
}
