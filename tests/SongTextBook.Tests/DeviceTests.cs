/*
 * Covers import from and export to the local file system through the import and export pages.
 * Files are written under app.Home before a page opens. CrossFilePicker.NextFile sets what the
 * next picker tap returns, and the local folder browser first lists the Documents folder under
 * app.Home. Results are checked both in the stores and on disk, including the dated export folder
 * and the backup zip. One test sends an exported file back through import to check that it
 * round-trips.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker;
using SongTextBook.Contracts;
using SongTextBook.Host;
using SongTextBook.Model;
using SongTextBook.ViewModels;
using Xunit;
using static SongTextBook.Model.Enums;

namespace SongTextBook.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Documents folder inside the per-test home, where imported attachments and exports are
        /// written.
        /// </summary>
        static string Documents(TestApp app) => Path.Combine(app.Home, "Documents");

        /// <summary>
        /// Opens the import page by tapping its entry and returns its view model, so the caller
        /// must be on a page that shows that entry.
        /// </summary>
        static ImportViewModel OpenImport(TestApp app)
        {
            app.Tap("ImportView");
            app.WaitForPage("ImportView");
            return app.Vm<ImportViewModel>();
        }

        /// <summary>
        /// Imports one picker result at a time. A ChordPro file is parsed into song fields, and a
        /// PDF is kept as an attachment copied under Documents/ImportedFiles. The same file
        /// imported again adds no song, and a missing file ends in ErrorTxt.
        /// </summary>
        [Fact]
        public async Task APickedFileBecomesASongOrAnAttachment()
        {
            using var app = new TestApp();
            var chopro = Path.Combine(app.Home, "grace.chopro");
            // The title, artist and key directives fill song fields, while the comment directive
            // and the chord line stay in SongText, as the Contains check below shows.
            File.WriteAllText(chopro, "{title:Amazing Grace}\n{artist:John Newton}\n{key:G}\n{comment: Verse}\n[G]Amazing [C]grace\n");
            var pdf = Path.Combine(app.Home, "Score.pdf");
            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70 });
            var vm = OpenImport(app);
            var songs = app.Resolve<ISongDataStore>();

            CrossFilePicker.NextFile = chopro;
            app.ExpectDialog(vm.SavedTxt, () => app.Tap(vm.SelectFileTxt));
            var song = await songs.LoadFromNameAsync("Amazing Grace");
            Assert.Equal(("John Newton", "G", SongFormat.chopro), (song.Artist, song.ChordKey, song.Format));
            Assert.Contains("{comment: Verse}\n[G]Amazing [C]grace", song.SongText);

            CrossFilePicker.NextFile = pdf;
            app.ExpectDialog(vm.SavedTxt, () => app.Tap(vm.SelectFileTxt));
            // The attachment's song is named after the file without its extension, while FileName
            // keeps the full name.
            song = await songs.LoadFromNameAsync("Score");
            Assert.Equal((SongFormat.pdf, "Score.pdf"), (song.Format, song.FileName));
            Assert.True(File.Exists(Path.Combine(Documents(app), "ImportedFiles", "Score.pdf")));

            CrossFilePicker.NextFile = chopro;
            app.ExpectDialog(vm.SavedTxt, () => app.Tap(vm.SelectFileTxt));
            // Importing grace.chopro a second time still leaves two songs, so the repeat did not
            // add one.
            Assert.Equal(2, await songs.CountAllAsync());

            // A path that was never written makes the import show ErrorTxt.
            CrossFilePicker.NextFile = Path.Combine(app.Home, "gone.chopro");
            app.ExpectDialog(vm.ErrorTxt, () => app.Tap(vm.SelectFileTxt));
        }

        /// <summary>
        /// Browses into Documents/Songs and back, then imports everything left in it. Eight stored
        /// songs plus the two remaining files bring the total to ten, and LittleVersionInfo is
        /// shown during the import.
        /// </summary>
        [Fact]
        public async Task AFolderIsBrowsedAndItsSongsImportedWithTheirBooksUpToTheFreeLimit()
        {
            using var app = new TestApp();
            await app.StoreSongs(Enumerable.Range(1, 8).Select(i => "Stored " + i).ToArray());
            var folder = Path.Combine(Documents(app), "Songs");
            Directory.CreateDirectory(Path.Combine(folder, "More"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "{title:Amazing Grace}\n{book:Worship}\n[G]Amazing grace\n");
            File.WriteAllText(Path.Combine(folder, "b.chopro"), "{title:Be Thou My Vision}\n[D]Be thou\n");
            File.WriteAllText(Path.Combine(folder, "c.cho"), "{title:Come Thou Fount}\n[C]Come\n");
            var import = OpenImport(app);

            app.Tap(import.SelectFolderTxt);
            app.WaitForPage("LocalImportView");
            var vm = app.Vm<LocalImportViewModel>();
            app.WaitFor(() => vm.ImportFileList.Any(f => f.Name == "Songs"), "the documents folder");
            app.Do(() => vm.SelectedItem = vm.ImportFileList.Single(f => f.Name == "Songs"));
            app.WaitFor(() => vm.ImportFileList.Count == 4, "the folder's entries");
            // Entries come back in exactly this order, with the subfolder More among them.
            Assert.Equal(new[] { "More", "a.txt", "b.chopro", "c.cho" }, app.Get(() => vm.ImportFileList.Select(f => f.Name).ToArray()));
            app.Do(() => vm.GoBackToFolderCommand.Execute(null));
            app.WaitFor(() => vm.ImportFileList.Any(f => f.Name == "Songs"), "the documents folder again");
            app.Do(() => vm.SelectedItem = vm.ImportFileList.Single(f => f.Name == "Songs"));
            app.WaitFor(() => vm.ImportFileList.Count == 4, "the folder's entries");
            // c.cho is deleted after it was listed, so selecting its entry must show ErrorTxt
            // instead of importing.
            File.Delete(Path.Combine(folder, "c.cho"));
            app.ExpectDialog(vm.ErrorTxt, () => app.Do(() => vm.SelectedItem = vm.ImportFileList.Single(f => f.Name == "c.cho")));

            // Confirms the import-all prompt.
            Dialogs.Answers.Enqueue(true);
            app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.DownloadAllCommand.Execute(null)));
            Assert.Contains(Dialogs.Shown, d => d.Contains(vm.LittleVersionInfo));

            var songs = await app.Resolve<ISongDataStore>().LoadAllAsync();
            Assert.Equal(new[] { "Amazing Grace", "Be Thou My Vision" }, songs.Select(s => s.Name).Where(n => !n.StartsWith("Stored")).OrderBy(n => n));
            Assert.Equal(10, songs.Count);
            var worship = await app.Resolve<IBookDataStore>().LoadFromNameAsync("Worship");
            // The book directive in a.txt creates the Worship book, which holds only that song's
            // id.
            Assert.Equal(new[] { songs.Single(s => s.Name == "Amazing Grace").Id }, worship.SongsId);
        }

        /// <summary>
        /// Exports two of three songs to files and checks the dated folder and the backup zip. It
        /// then deletes one song and re-imports its exported file, which must restore the song's
        /// artist, key and text.
        /// </summary>
        [Fact]
        public async Task ExportWritesTheSelectedSongsAndABackupThatImportsAgain()
        {
            using var app = new TestApp();
            var store = app.Resolve<ISongDataStore>();
            await store.InsertAsync(new Song { Name = "Amazing Grace", Artist = "John Newton", ChordKey = "G", Format = SongFormat.txt, SongText = "[G]Amazing grace\n[C]how sweet" });
            await app.StoreSongs("Be Thou My Vision", "Come Thou Fount");
            app.Tap("ExportView");
            app.WaitForPage("ExportView");
            var vm = app.Vm<ExportViewModel>();
            app.WaitFor(() => vm.AllSongs.Count == 3, "the songs");

            // Exporting with nothing selected must be refused with NoSongSelectedTxt.
            app.ExpectDialog(vm.NoSongSelectedTxt, () => app.Do(() => vm.ExportToCloudCommand.Execute(null)));
            app.Tap(vm.FilesTxt);
            app.ExportSelected(vm, "Amazing Grace", "Come Thou Fount");
            app.WaitForPage("LocalExportView");
            var export = app.Vm<LocalExportViewModel>();
            app.WaitFor(() => export.AllSongs.Count == 3, "the export page");
            app.ExpectDialog(export.ExportDoneTxt, () => app.Do(() => export.ExportCommand.Execute(null)));

            // The export folder and zip names start with the current date formatted as yyyy_MM_dd,
            // so the test builds the same prefix.
            var day = DateTime.Now.ToString("yyyy_MM_dd");
            var files = Path.Combine(Documents(app), day + "_SongTextBook_Files");
            Assert.Equal(new[] { "Amazing Grace.txt", "Come Thou Fount.txt" }, Directory.GetFiles(files).Select(Path.GetFileName).OrderBy(n => n));
            // The backup zip holds the exported song files plus SongTextBook.db.
            using (var zip = ZipFile.OpenRead(Path.Combine(Documents(app), day + "_SongTextBook_BackUp.zip")))
                Assert.Equal(new[] { "Amazing Grace.txt", "Come Thou Fount.txt", "SongTextBook.db" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));

            var original = await store.LoadFromNameAsync("Amazing Grace");
            await store.RemoveAsync(original);
            app.Do(() => export.CloseCommand.Execute(null));
            app.WaitForPage("ExportView");
            app.Do(() => vm.CloseCommand.Execute(null));
            app.WaitForPage("HomeView");
            var import = OpenImport(app);
            CrossFilePicker.NextFile = Path.Combine(files, "Amazing Grace.txt");
            app.ExpectDialog(import.SavedTxt, () => app.Tap(import.SelectFileTxt));
            var again = await store.LoadFromNameAsync("Amazing Grace");
            // TrimEnd drops any trailing newlines the text gains on the way out and back in, so
            // only the content is compared.
            Assert.Equal((original.Artist, original.ChordKey, original.SongText), (again.Artist, again.ChordKey, again.SongText.TrimEnd('\n')));
        }
    }
}
