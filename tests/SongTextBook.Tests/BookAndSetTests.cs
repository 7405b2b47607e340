/*
 * Drives the book and set pages end to end through a TestApp, which each test creates and
 * disposes. Songs are stored first, a page is opened by a tap, and the test waits for its view
 * model to load before acting on it. The checks cover both the dialogs shown and what the data
 * stores hold afterwards. Answers for name prompts and delete confirmations are queued on Dialogs
 * before the tap or command that asks for them, so that order matters. Stored books and sets keep
 * only song ids, so ids are matched back to names through the song list captured from
 * SongsGrouped.
 */
using System.Linq;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Host;
using SongTextBook.Model;
using SongTextBook.ViewModels;
using Xunit;

namespace SongTextBook.Tests
{
    public class BookAndSetTests
    {
        /// <summary>
        /// Picks three songs in the order Come, Amazing, Be and then removes Amazing. The saved
        /// book must hold Come then Be, which shows that pick order, not alphabetical order, is
        /// what gets stored.
        /// </summary>
        [Fact]
        public async Task ABookIsMadeFilledRenamedAndSavedFromItsPages()
        {
            using var app = new TestApp();
            await app.StoreSongs("Amazing Grace", "Be Thou My Vision", "Come Thou Fount");
            app.Tap("BooksView");
            app.WaitForPage("BooksView");
            // AllBooks stays null until the page has loaded, so the wait keeps plus.png from being
            // tapped too early.
            app.WaitFor(() => app.Vm<BooksViewModel>().AllBooks != null, "the books");

            Dialogs.Answers.Enqueue("Hymns");
            app.Tap("plus.png");
            app.WaitForPage("BookDetailView");
            var vm = app.Vm<BookDetailViewModel>();
            // Both conditions are needed: the song list and the name taken from the queued answer
            // may each arrive after the page is shown.
            app.WaitFor(() => vm.AllSongs?.Count == 3 && vm.BookName == "Hymns", "the book");
            // Captures the flattened song objects once, so the selections and the id-to-name
            // lookups below use the same instances the view model grouped.
            var all = app.Get(() => vm.SongsGrouped.SelectMany(g => g).ToList());
            // Each assignment adds that song to the book, so TempBookSongs ends as Come, Amazing,
            // Be; the count of 2 after one delete confirms three were added.
            app.Do(() =>
            {
                vm.SelectedItemFromAllSongs = all.Single(s => s.Name == "Come Thou Fount");
                vm.SelectedItemFromAllSongs = all.Single(s => s.Name == "Amazing Grace");
                vm.SelectedItemFromAllSongs = all.Single(s => s.Name == "Be Thou My Vision");
            });
            // Confirms the removal prompt that DeleteItemCommand raises.
            Dialogs.Answers.Enqueue(true);
            app.Do(() => vm.DeleteItemCommand.Execute(all.Single(s => s.Name == "Amazing Grace")));
            app.WaitFor(() => vm.TempBookSongs.Count == 2, "the song removed");
            app.Do(() => vm.BookName = "Old Hymns");
            // The rename is made before save.png is tapped, so the stored book must carry the new
            // name, as checked below.
            app.ExpectDialog(vm.SavedTxt, () => app.Tap("save.png"));

            var book = (await app.Resolve<IBookDataStore>().LoadAllAsync()).Single();
            Assert.Equal("Old Hymns", book.Name);
            // With Amazing removed, SongsId keeps the remaining ids in pick order: Come Thou
            // Fount, then Be Thou My Vision.
            Assert.Equal(new[] { "Come Thou Fount", "Be Thou My Vision" }, book.SongsId.Select(id => all.Single(s => s.Id == id).Name));

            // An empty name must be refused with NameRequiredTxt rather than saved.
            app.Do(() => vm.BookName = "");
            app.ExpectDialog(vm.NameRequiredTxt, () => app.Tap("save.png"));
        }

        /// <summary>
        /// Three books inserted through the store fill the free edition, so plus.png must show
        /// LittleVersionInfo and create nothing. Deleting a book must leave the song it referenced.
        /// </summary>
        [Fact]
        public async Task TheFreeEditionRefusesAFourthBookAndADeletedBookLeavesItsSongs()
        {
            using var app = new TestApp();
            var songs = await app.StoreSongs("Amazing Grace");
            var store = app.Resolve<IBookDataStore>();
            foreach (var name in new[] { "A", "B", "C" })
            {
                var book = new Book { Name = name };
                book.AddSong(songs[0]);
                await store.InsertAsync(book);
            }
            app.Tap("BooksView");
            app.WaitForPage("BooksView");
            var vm = app.Vm<BooksViewModel>();
            app.WaitFor(() => vm.AllBooks?.Count == 3, "the books");

            app.ExpectDialog(vm.LittleVersionInfo, () => app.Tap("plus.png"));
            // The count staying at 3 confirms that the refused add did not insert a book.
            Assert.Equal(3, await store.CountAllAsync());

            Dialogs.Answers.Enqueue(true);
            app.Do(() => vm.DeleteItemCommand.Execute(vm.Books.First(b => b.Name == "A")));
            app.WaitFor(() => vm.Books.Count == 2, "the book deleted");
            Assert.Equal(2, await store.CountAllAsync());
            // The single song is still stored after a book that listed it is deleted.
            Assert.Equal(1, await app.Resolve<ISongDataStore>().CountAllAsync());
        }

        /// <summary>
        /// Reorders a set by moving items in SetSongs and checks that the order survives saving and
        /// is the order Home plays.
        /// </summary>
        [Fact]
        public async Task ASetIsMadeReorderedAndPlayedInThatOrder()
        {
            using var app = new TestApp();
            await app.StoreSongs("Amazing Grace", "Be Thou My Vision", "Come Thou Fount");
            app.Tap("SetsView");
            app.WaitForPage("SetsView");
            app.WaitFor(() => app.Vm<SetsViewModel>().AllSets != null, "the sets");

            Dialogs.Answers.Enqueue("Evening");
            app.Tap("plus.png");
            app.WaitForPage("SetDetailView");
            var vm = app.Vm<SetDetailViewModel>();
            app.WaitFor(() => vm.AllSongs?.Count == 3 && vm.SetName == "Evening", "the set");
            var all = app.Get(() => vm.SongsGrouped.SelectMany(g => g).ToList());
            app.Do(() =>
            {
                // Picks each song once, then picks all[0] again. The final set still has three
                // entries, so the repeat neither removes nor duplicates it. Move(2, 0) then takes
                // the third song to the front, turning Amazing, Be, Come into Come, Amazing, Be.
                foreach (var song in all)
                    vm.SelectedItemFromAllSongs = song;
                vm.SelectedItemFromAllSongs = all[0];
                vm.SetSongs.Move(2, 0);
            });
            app.ExpectDialog(vm.SavedTxt, () => app.Tap("save.png"));

            var set = (await app.Resolve<ISongsSetDataStore>().LoadAllAsync()).Single();
            Assert.Equal(new[] { "Come Thou Fount", "Amazing Grace", "Be Thou My Vision" }, set.SongsId.Select(id => all.Single(s => s.Id == id).Name));

            // Walks back to HomeView through both close commands so the saved set can be opened
            // from Home.
            app.Do(() => vm.CloseCommand.Execute(null));
            app.WaitForPage("SetsView");
            app.Do(() => app.Vm<SetsViewModel>().CloseCommand.Execute(null));
            app.WaitForPage("HomeView");
            var home = app.Vm<HomeViewModel>();
            // Waits for Home to load before switching it to sets.
            app.WaitFor(() => home.HasSongs, "the songs on Home");
            app.Do(() => home.ShowSets.Execute(null));
            app.WaitFor(() => home.GroupedList.Count == 1, "the set on Home");
            app.Do(() => home.OpenGroupedSongsCommand.Execute(home.GroupedList[0]));
            // Home must play the set in the saved order, not alphabetically.
            Assert.Equal(new[] { "Come Thou Fount", "Amazing Grace", "Be Thou My Vision" }, home.SetSongsList.Select(s => s.Name));
        }

        /// <summary>
        /// An emptied set cannot be saved, and closing without saving leaves the stored set in
        /// place. Deleting the set removes it but not its song.
        /// </summary>
        [Fact]
        public async Task ASetNeedsANameAndSongsAndADeletedSetLeavesItsSongs()
        {
            using var app = new TestApp();
            var songs = await app.StoreSongs("Amazing Grace");
            var set = new SongsSet { Name = "Evening" };
            set.AddSong(songs[0]);
            await app.Resolve<ISongsSetDataStore>().InsertAsync(set);
            app.Tap("SetsView");
            app.WaitForPage("SetsView");
            var sets = app.Vm<SetsViewModel>();
            app.WaitFor(() => sets.SongsSets?.Count == 1, "the set");

            app.Do(() => sets.SelectedItem = sets.SongsSets[0]);
            app.WaitForPage("SetDetailView");
            var vm = app.Vm<SetDetailViewModel>();
            app.WaitFor(() => vm.SetSongs.Count == 1, "the set's songs");
            Dialogs.Answers.Enqueue(true);
            app.Do(() => vm.DeleteItemCommand.Execute(vm.SetSongs[0]));
            app.WaitFor(() => vm.SetSongs.Count == 0, "the song taken out");
            // With no songs left, save must refuse with NoNameOrSongsTxt.
            app.ExpectDialog(vm.NoNameOrSongsTxt, () => app.Tap("save.png"));
            app.Do(() => vm.CloseCommand.Execute(null));
            app.WaitForPage("SetsView");
            // The list still has one set after closing, since the emptied version was never saved.
            app.WaitFor(() => sets.SongsSets?.Count == 1, "the set again");

            Dialogs.Answers.Enqueue(true);
            app.Do(() => sets.DeleteItemCommand.Execute(sets.SongsSets[0]));
            app.WaitFor(() => sets.SongsSets.Count == 0, "the set deleted");
            Assert.Equal(0, await app.Resolve<ISongsSetDataStore>().CountAllAsync());
            // The song outlives the set that listed it.
            Assert.Equal(1, await app.Resolve<ISongDataStore>().CountAllAsync());
        }
    }
}
