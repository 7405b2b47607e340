/*
 * Shows all stored books sorted by name and lets the user add, open or delete one. OnNavigatedTo
 * reloads the list each time the page appears, so changes made on the detail page show on return.
 * Adding and opening both navigate to BookDetailView with the book under
 * BookDetailViewModel.ParameterKey.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Resources;
using SongTextBook.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    public class BooksViewModel : BaseViewModel
    {
        public bool IsBookListVisible { get; set; }
        public ObservableCollection<Book> Books { get; set; }
        public List<Song> AllSongs { get; set; }
        public List<Book> AllBooks { get; set; }
        public ICommand DeleteItemCommand { get; set; }
        public ICommand OpenItemCommand { get; set; }
        public override bool IsModal => true;
        public override bool IsAddNewButtonVisible => true;
        /// <summary>
        /// The getter returns null and a change is raised after opening, so the list drops its
        /// highlight and the same book can be tapped again.
        /// </summary>
        public Book SelectedItem
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    OpenBook(value);
                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }
        public BooksViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            TitleText = AppResources.Books;
            Books = new ObservableCollection<Book>();
            AllSongs = new List<Song>();
            DeleteItemCommand = new Command<Book>(DeleteBook);
            OpenItemCommand = new Command<Book>(OpenBook);
        }
        public async override void AddNewAsync()
        {
            base.AddNewAsync();
            // AllBooks comes from LoadAllBooks; in the little version, adding stops with a toast
            // once the book count reaches Common.LittleMaxBooks.
            if (AppInfo.IsLittleApp && AllBooks.Count >= Common.LittleMaxBooks)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Bottom, "info.png");
                return;
            }
            var result = await UserDialogs.PromptAsync(AppResources.AddNewBook,
                string.Empty, null,
                AppResources.Cancel, "", InputType.Name);
            // A cancelled or empty prompt does nothing; a name equal, case-sensitive, to an
            // existing book's shows a toast instead.
            if (result.Ok && !string.IsNullOrEmpty(result.Value))
            {
                if (!AllBooks.Exists(b => b.Name == result.Value))
                {
                    var book = new Book
                    {
                        Name = result.Value
                    };
                    // After inserting, the list is reloaded and the book looked up by name, so the
                    // detail page gets the instance as loaded from the store.
                    await BookDataStore.InsertAsync(book);
                    await LoadAllBooks();
                    var currentBook = AllBooks.Find(x => x.Name == result.Value);
                    NavigationParameters parameters = new NavigationParameters();
                    parameters.Add(BookDetailViewModel.ParameterKey, currentBook);
                    await this.NavigateAsync<BookDetailView>(parameters, true);
                }
                else
                {
                    ShowInfo(BookExistTxt, ToastPosition.Bottom, "info.png");
                }
                RaiseAllPropertiesChanged();
            }
        }
        async void OpenBook(Book selectedBook)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add(BookDetailViewModel.ParameterKey, selectedBook);
            await this.NavigateAsync<BookDetailView>(parameters, true);
        }
        async void DeleteBook(Book book)
        {
            var deleteMsg = DeleteWithNameTxt.Replace("#name#", book.Name);
            var confirm = await UserDialogs.ConfirmAsync("", deleteMsg);
            if (confirm)
            {
                await BookDataStore.RemoveAsync(book);
                // The reload is not awaited, so the list refreshes after this method has moved on.
                LoadAllBooks();
            }
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LoadAllBooks();
        }
        /// <summary>
        /// Replaces Books with a new collection ordered by name rather than filling it, then raises
        /// all properties so the view rebinds; IsBookListVisible is false for an empty store.
        /// Exceptions are only written to the console.
        /// </summary>
        async Task LoadAllBooks()
        {
            try
            {
                Books.Clear();
                AllBooks = await BookDataStore.LoadAllAsync();
                Books = new ObservableCollection<Book>(AllBooks.OrderBy(x => x.Name));
                IsBookListVisible = Books.Count > 0;
                RaiseAllPropertiesChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
