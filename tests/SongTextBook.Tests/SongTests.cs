/*
 * Drives the song editor and the song management pages through a TestApp. It checks what lands in
 * the song, book and set stores and in the imported-files folder under the personal folder. Songs
 * are added through the editor, via AddSong or OpenNewSong, or straight into the store. Dialogs
 * are awaited by their text, and answers queued in Dialogs.Answers reply to the confirmations and
 * name prompts the app raises. The tests cover text editing and transposing, picked song files,
 * attachments, the free edition's song limit, editing, deletion and book membership.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker;
using Plugin.Media;
using SongTextBook.Contracts;
using SongTextBook.Host;
using SongTextBook.Model;
using SongTextBook.ViewModels;
using Xunit;
using static SongTextBook.Model.Enums;

namespace SongTextBook.Tests
{
    public class SongTests
    {
        /// <summary>
        /// Attachments are copied into Documents/ImportedFiles under the test's personal folder,
        /// which TestApp sets as HOME.
        /// </summary>
        static string ImportedFiles(TestApp app) => Path.Combine(app.Home, "Documents", "ImportedFiles");

        /// <summary>
        /// Opens the editor from Home's menu and waits until it shows the plain text format, the
        /// state a fresh editor starts in.
        /// </summary>
        static NewSongViewModel OpenNewSong(TestApp app)
        {
            app.Tap("NewSongView");
            app.WaitForPage("NewSongView");
            var vm = app.Vm<NewSongViewModel>();
            app.WaitFor(() => vm.IsDefaultFormat, "the song editor");
            return vm;
        }

        [Fact]
        public async Task ANewSongIsStoredAndItsChecksRefuseDuplicateAndEmptyNames()
        {
            using var app = new TestApp();
            app.AddSong("Amazing Grace", "John Newton", "[G]Amazing grace");
            var stored = (await app.Resolve<ISongDataStore>().LoadAllAsync()).Single();
            // A song typed into the editor is stored with the txt format.
            Assert.Equal(("Amazing Grace", "John Newton", "[G]Amazing grace", SongFormat.txt), (stored.Name, stored.Artist, stored.SongText, stored.Format));

            var vm = OpenNewSong(app);
            app.Do(() =>
            {
                // ToUpper raises only the lyrics and leaves the chords as they are; one step up
                // then turns C into C# and Bb into B.
                vm.SongText = "[C]amazing [Bb]grace";
                vm.ToUpperCommand.Execute(null);
                vm.TransposeUpCommand.Execute(null);
            });
            Assert.Equal("[C#]AMAZING [B]GRACE", vm.SongText.TrimEnd());
            // A second step up gives D and C, and one step down returns them to C# and B.
            app.Do(() => vm.TransposeUpCommand.Execute(null));
            Assert.Equal("[D]AMAZING [C]GRACE", vm.SongText.TrimEnd());
            app.Do(() => vm.TransposeDownCommand.Execute(null));
            Assert.Equal("[C#]AMAZING [B]GRACE", vm.SongText.TrimEnd());
            // Deleting the current file empties the text. Saving with no name then asks for a
            // name, and a name already stored is refused, so the store keeps its single song.
            app.Do(() => vm.DeleteCurrentFileCommand.Execute(null));
            Assert.Equal("", vm.SongText);
            app.ExpectDialog(vm.AddSongNameTxt, () => app.Do(() => vm.SaveCommand.Execute(null)));
            app.ExpectDialog("A song with this name already exists", () => app.Do(() =>
            {
                vm.Name = "Amazing Grace";
                vm.SaveCommand.Execute(null);
            }));
            Assert.Single(await app.Resolve<ISongDataStore>().LoadAllAsync());
        }

        [Fact]
        public async Task APickedSongFileFillsTheForm()
        {
            using var app = new TestApp();
            await app.Resolve<IUserSettingsDataStore>().InsertAsync(new UserSettings());
            var file = Path.Combine(app.Home, "grace.chopro");
            File.WriteAllText(file, "{title:Amazing Grace}\n{artist:John Newton}\n{key:F#m}\n[F#m]Amazing [C]grace\n");
            var vm = OpenNewSong(app);

            // A path to a file that does not exist makes the pick fail with a dialog naming that
            // file.
            CrossFilePicker.NextFile = Path.Combine(app.Home, "gone.chopro");
            app.ExpectDialog("gone.chopro", () => app.Do(() => vm.PickFileCommand.Execute(null)));
            CrossFilePicker.NextFile = file;
            app.Do(() => vm.PickFileCommand.Execute(null));
            // The title, artist and key directives fill the form, and a minor key such as F#m sets
            // IsMol.
            app.WaitFor(() => vm.Name == "Amazing Grace", "the picked song");
            Assert.Equal(("John Newton", "F#m", true), (vm.Artist, vm.ChordKey, vm.IsMol));
            app.ExpectDialog(vm.SavedTxt, () => app.Do(() => vm.SaveCommand.Execute(null)));

            var song = await app.Resolve<ISongDataStore>().LoadFromNameAsync("Amazing Grace");
            // The saved text keeps the chord line, and the key stays F#m.
            Assert.Contains("[F#m]Amazing [C]grace", song.SongText);
            Assert.Equal("F#m", song.ChordKey);
        }

        [Fact]
        public async Task APickedPdfAndAPhotoAreKeptAsAttachments()
        {
            using var app = new TestApp();
            var pdf = Path.Combine(app.Home, "score.pdf");
            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            var photo = Path.Combine(app.Home, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 255, 216, 255 });
            var vm = OpenNewSong(app);

            // A PDF leaves the default format, so the editor shows it in a web view instead of as
            // text.
            CrossFilePicker.NextFile = pdf;
            app.Do(() => vm.PickFileCommand.Execute(null));
            app.WaitFor(() => !vm.IsDefaultFormat, "the picked file");
            Assert.IsType<Controls.CustomWebView>(vm.ViewerCtrl.Content);
            app.ExpectDialog(vm.SavedTxt, () => app.Do(() =>
            {
                vm.Name = "Score";
                vm.SaveCommand.Execute(null);
            }));
            var song = await app.Resolve<ISongDataStore>().LoadFromNameAsync("Score");
            Assert.Equal(SongFormat.pdf, song.Format);
            // The saved song points at a copy of the picked file in the imported-files folder,
            // byte for byte equal to the original.
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(ImportedFiles(app), song.FileName)));

            app.Do(() => vm.CloseCommand.Execute(null));
            app.WaitForPage("HomeView");
            var home = app.Vm<HomeViewModel>();
            app.WaitFor(() => home.HasSongs, "the song on Home");
            // Selecting the song on Home shows the attachment from that copy, with no chords to
            // show.
            app.Do(() => home.SelectedSongItem = home.SongsList.SelectMany(g => g).Single());
            app.WaitFor(() => home.ViewerCtrl is Controls.CustomWebView, "the attachment on Home");
            Assert.Equal(Path.Combine(ImportedFiles(app), song.FileName), ((Controls.CustomWebView)home.ViewerCtrl).Uri);
            Assert.False(home.HasChord);
            app.Do(() => home.EditSongCommand.Execute(null));
            app.WaitForPage("SongEditView");
            var edit = app.Vm<SongEditViewModel>();
            app.WaitFor(() => !edit.IsDefaultFormat, "the attachment in the editor");
            app.ExpectDialog(edit.SavedTxt, () => app.Do(() =>
            {
                // Deleting the attachment and typing text turns the song back into a txt song, and
                // the copied file is removed.
                edit.DeleteCurrentFileCommand.Execute(null);
                edit.SongText = "[C]Score";
                edit.SaveCommand.Execute(null);
            }));
            var text = await app.Resolve<ISongDataStore>().LoadFromNameAsync("Score");
            Assert.Equal((SongFormat.txt, true), (text.Format, text.IsDefaultFormat()));
            Assert.False(File.Exists(Path.Combine(ImportedFiles(app), song.FileName)));
            app.Do(() => edit.CloseCommand.Execute(null));
            app.WaitForPage("HomeView");
            vm = OpenNewSong(app);
            // The photo comes through CrossMedia's next photo and is shown zoomable; once saved,
            // it becomes a jpg song whose copy stays in the folder.
            CrossMedia.NextPhoto = photo;
            app.Do(() => vm.TakePhotoCommand.Execute(null));
            app.WaitFor(() => !vm.IsDefaultFormat, "the photo");
            Assert.IsType<Controls.ImageZoom>(vm.ViewerCtrl.Content);
            app.ExpectDialog(vm.SavedTxt, () => app.Do(() =>
            {
                vm.Name = "Photo";
                vm.SaveCommand.Execute(null);
            }));
            song = await app.Resolve<ISongDataStore>().LoadFromNameAsync("Photo");
            Assert.Equal(SongFormat.jpg, song.Format);
            Assert.True(File.Exists(Path.Combine(ImportedFiles(app), song.FileName)));
        }

        [Fact]
        public async Task TheFreeEditionRefusesTheEleventhSongAndASecondSaveUpdatesTheFirst()
        {
            using var app = new TestApp();
            var store = app.Resolve<ISongDataStore>();
            // Nine songs go straight into the store, so the editor's first save makes ten, the
            // free edition's limit.
            for (int i = 0; i < 9; i++)
                await store.InsertAsync(new Song { Name = "Song " + i });
            var vm = OpenNewSong(app);

            // Both saves in the same editor report success, yet the count stays at ten and
            // includes Eleven, so the second save renamed the song the first save stored.
            foreach (var name in new[] { "Ten", "Eleven" })
                app.ExpectDialog(vm.SavedTxt, () => app.Do(() =>
                {
                    vm.Name = name;
                    vm.SaveCommand.Execute(null);
                }));
            var all = await store.LoadAllAsync();
            Assert.Equal(10, all.Count);
            Assert.Contains(all, s => s.Name == "Eleven");

            app.Do(() => vm.CloseCommand.Execute(null));
            app.WaitForPage("HomeView");
            vm = OpenNewSong(app);
            // A fresh editor session would add an eleventh song, which the free edition refuses
            // with its version dialog.
            app.ExpectDialog(vm.LittleVersionInfo, () => app.Do(() =>
            {
                vm.Name = "Twelve";
                vm.SaveCommand.Execute(null);
            }));
            Assert.Equal(10, await store.CountAllAsync());
        }

        [Fact]
        public async Task EditingASongUpdatesItsRow()
        {
            using var app = new TestApp();
            await app.Resolve<IUserSettingsDataStore>().InsertAsync(new UserSettings());
            var song = app.AddSong("Amazing Grace", "Newton", "[G]Amazing grace", editor =>
            {
                // Chord E with IsMol is stored as the key Em.
                editor.SelectedChord = "E";
                editor.IsMol = true;
            });
            Assert.Equal("Em", (await app.Resolve<ISongDataStore>().LoadAllAsync()).Single().ChordKey);
            var home = app.Vm<HomeViewModel>();
            app.Do(() =>
            {
                home.SelectedSongItem = song;
                home.EditSongCommand.Execute(null);
            });
            app.WaitForPage("SongEditView");
            var vm = app.Vm<SongEditViewModel>();
            app.WaitFor(() => vm.Name == "Amazing Grace", "the song in the editor");

            app.ExpectDialog(vm.SavedTxt, () => app.Do(() =>
            {
                vm.Artist = "John Newton";
                vm.SaveCommand.Execute(null);
            }));
            // The first transposition is saved and the second is not; G goes to G# and then to A.
            // The stored key is still Em afterwards, so transposing does not change it.
            app.Do(() => vm.TransposeUpCommand.Execute(null));
            app.ExpectDialog(vm.SavedTxt, () => app.Do(() => vm.SaveCommand.Execute(null)));
            app.Do(() => vm.TransposeUpCommand.Execute(null));
            Assert.Equal("[A]Amazing grace", vm.SongText.TrimEnd());
            app.Do(() => vm.CloseCommand.Execute(null));
            app.WaitForPage("HomeView");

            var all = await app.Resolve<ISongDataStore>().LoadAllAsync();
            // The edit updates the same row, keeping its Id.
            Assert.Equal((song.Id, "John Newton", "Em"), (all.Single().Id, all.Single().Artist, all.Single().ChordKey));
            app.WaitFor(() => home.SelectedSongArtist == "John Newton", "the edited song on Home");
        }

        [Fact]
        public async Task DeletingSongsTakesThemOutOfBooksAndSetsAndDeletesTheirFiles()
        {
            using var app = new TestApp();
            var songs = app.Resolve<ISongDataStore>();
            Directory.CreateDirectory(ImportedFiles(app));
            File.WriteAllBytes(Path.Combine(ImportedFiles(app), "score.pdf"), new byte[] { 1 });
            var score = new Song { Name = "Score", Format = SongFormat.pdf, FileName = "score.pdf" };
            var grace = new Song { Name = "Grace", Format = SongFormat.txt, SongText = "[G]Grace" };
            await songs.InsertAsync(score);
            await songs.InsertAsync(grace);
            var book = new Book { Name = "Hymns" };
            // The book and the set each hold both songs, in different orders.
            book.AddSongs(new[] { score, grace }.ToList());
            await app.Resolve<IBookDataStore>().InsertAsync(book);
            var set = new SongsSet { Name = "Evening" };
            set.AddSongs(new[] { grace, score }.ToList());
            await app.Resolve<ISongsSetDataStore>().InsertAsync(set);

            app.Tap("ManageSongsView");
            app.WaitForPage("ManageSongsView");
            var vm = app.Vm<ManageSongsViewModel>();
            app.WaitFor(() => vm.AllSongs.Count == 2 && vm.AllBooks != null, "the songs");
            // The queued true confirms the delete.
            Dialogs.Answers.Enqueue(true);
            app.Do(() => vm.DeleteItemCommand.Execute(vm.AllSongs.Single(s => s.Name == "Score")));
            app.WaitFor(() => vm.AllSongs.Count == 1, "the song deleted");

            // Deleting Score removes its attached file and takes its id out of the book and the
            // set, leaving only Grace.
            Assert.False(File.Exists(Path.Combine(ImportedFiles(app), "score.pdf")));
            Assert.Equal(new[] { grace.Id }, (await app.Resolve<IBookDataStore>().LoadFromIdAsync(book.Id)).SongsId);
            Assert.Equal(new[] { grace.Id }, (await app.Resolve<ISongsSetDataStore>().LoadFromIdAsync(set.Id)).SongsId);

            // With nothing ticked, deleting the selection only shows the no-song dialog.
            app.ExpectDialog(vm.NoSongSelectedTxt, () => app.Do(() => vm.DeleteSelectedCommand.Execute(null)));
            Dialogs.Answers.Enqueue(true);
            app.Do(() =>
            {
                // Ticking all and deleting, with a queued confirmation, empties both the song list
                // and the book.
                vm.IsSelectAll = true;
                vm.SelectedAllCommand.Execute(null);
                vm.DeleteSelectedCommand.Execute(null);
            });
            app.WaitFor(() => vm.AllSongs.Count == 0, "every song deleted");
            Assert.Empty((await app.Resolve<IBookDataStore>().LoadFromIdAsync(book.Id)).SongsId);
        }

        [Fact]
        public async Task ASongGoesIntoTheBooksTickedAndOutOfTheOthers()
        {
            using var app = new TestApp();
            var grace = await AddAndFind(app);
            app.Tap("ManageSongsView");
            app.WaitForPage("ManageSongsView");
            var manage = app.Vm<ManageSongsViewModel>();
            app.WaitFor(() => manage.AllSongs.Count == 1 && manage.AllBooks != null, "the songs");

            // With no books yet, adding the song to a book asks for a name. Hymns answers that
            // prompt and opens the book list with that book.
            Dialogs.Answers.Enqueue("Hymns");
            app.Do(() => manage.AddSongToBookCommand.Execute(manage.AllSongs[0]));
            app.WaitForPage("SongToBooksView");
            var vm = app.Vm<SongToBooksViewModel>();
            app.WaitFor(() => vm.Books.Count == 1, "the first book");
            Assert.Equal("Amazing Grace", vm.CurrentSongName);
            // Folk answers the new-book prompt.
            Dialogs.Answers.Enqueue("Folk");
            app.Do(() => vm.AddNewBookCommand.Execute(null));
            app.WaitFor(() => vm.Books.Count == 2, "the new book");
            app.Do(() =>
            {
                // Selecting Hymns and saving leaves the song stored in both Hymns and Folk.
                vm.SelectedBook = vm.Books.Single(b => b.Name == "Hymns");
                vm.SaveToBooksCommand.Execute(null);
            });
            app.WaitForPage("ManageSongsView");
            var books = app.Resolve<IBookDataStore>();
            Assert.Contains(grace.Id, (await books.LoadFromNameAsync("Hymns")).SongsId);
            Assert.Contains(grace.Id, (await books.LoadFromNameAsync("Folk")).SongsId);

            app.Do(() => manage.AddSongToBookCommand.Execute(manage.AllSongs[0]));
            app.WaitForPage("SongToBooksView");
            vm = app.Vm<SongToBooksViewModel>();
            app.WaitFor(() => vm.Books.Count == 2, "the books");
            // Both books come back ticked. Selecting Folk flips its tick, so saving takes the song
            // out of Folk and leaves it in Hymns.
            Assert.All(vm.Books, b => Assert.Equal("selected.png", b.IsSelectedImg));
            app.Do(() =>
            {
                vm.SelectedBook = vm.Books.Single(b => b.Name == "Folk");
                vm.SaveToBooksCommand.Execute(null);
            });
            app.WaitForPage("ManageSongsView");
            Assert.Contains(grace.Id, (await books.LoadFromNameAsync("Hymns")).SongsId);
            Assert.Empty((await books.LoadFromNameAsync("Folk")).SongsId);
        }

        /// <summary>
        /// Adds a song through the editor and reads its stored row by name, so its Id can be
        /// checked against the books.
        /// </summary>
        static async Task<Song> AddAndFind(TestApp app)
        {
            app.AddSong("Amazing Grace", "John Newton", "[G]Amazing grace");
            return await app.Resolve<ISongDataStore>().LoadFromNameAsync("Amazing Grace");
        }
    }
}
