/*
 * Covers the cloud import and export pages against an account folder inside Documents under
 * app.Home, so files placed there appear as the account's contents. Import browses into and out of
 * folders, imports one file and then all files, and checks that book and set directives create
 * books and sets. Export chooses existing folders and creates new ones as destinations, and checks
 * that exported songs carry their set names. Each test signs in by tapping the page's DropBoxTxt
 * entry. BackPath follows the current folder as a slash-separated path.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Host;
using SongTextBook.ViewModels;
using Xunit;

namespace SongTextBook.Tests
{
    public class DropboxTests
    {
        /// <summary>The stand-in's default account folder, in the app's personal folder.</summary>
        static string Account(TestApp app) => Path.Combine(app.Home, "Documents", "DropboxStandIn");

        /// <summary>
        /// The root holds Hymns, a.txt and b.chopro, and Hymns holds the empty Old folder and
        /// c.cho. Deleting c.cho after it is listed checks that a stale entry ends in ErrorTxt.
        /// </summary>
        [Fact]
        public async Task ImportSignsInListsFoldersAndImportsOneFileThenAll()
        {
            using var app = new TestApp();
            Directory.CreateDirectory(Path.Combine(Account(app), "Hymns", "Old"));
            File.WriteAllText(Path.Combine(Account(app), "a.txt"), "{title:Amazing Grace}\n{book:Worship}\n{set:Friday;Saturday}\n[G]Amazing grace\n");
            File.WriteAllText(Path.Combine(Account(app), "b.chopro"), "{title:Be Thou My Vision}\n{book:Protest}\n{set:Quiet}\n[D]Be thou\n");
            File.WriteAllText(Path.Combine(Account(app), "Hymns", "c.cho"), "{title:Come Thou Fount}\n[C]Come\n");
            app.Tap("ImportView");
            app.WaitForPage("ImportView");

            app.Tap(app.Vm<ImportViewModel>().DropBoxTxt);
            app.WaitForPage("ImportDropBoxView");
            Assert.True(app.Resolve<IDropBoxService>().Logged());
            var vm = app.Vm<ImportDropBoxViewModel>();
            app.WaitFor(() => vm.ImportFileList.Count == 3, "the account's entries");
            // Only the root's own three entries are listed; the nested Old folder and c.cho appear
            // only after Hymns is entered.
            Assert.Equal(new[] { "Hymns", "a.txt", "b.chopro" }, app.Get(() => vm.ImportFileList.Select(f => f.Name).ToArray()));

            app.Do(() => vm.SelectedItem = vm.ImportFileList[0]);
            // Inside Hymns the list holds Old then c.cho, which is why index 1 is c.cho and index
            // 0 is Old below.
            app.WaitFor(() => vm.ImportFileList.Count == 2 && vm.ImportFileList[1].Name == "c.cho", "the folder");
            File.Delete(Path.Combine(Account(app), "Hymns", "c.cho"));
            app.ExpectDialog(vm.ErrorTxt, () => app.Do(() => vm.SelectedItem = vm.ImportFileList[1]));
            app.Do(() => vm.SelectedItem = vm.ImportFileList[0]);
            // Old is empty, so the list is empty, and BackPath reads Hymns/Old with no leading
            // slash.
            app.WaitFor(() => vm.ImportFileList.Count == 0 && vm.BackPath == "Hymns/Old", "the inner folder");
            app.Do(() => vm.GoBackToFolderCommand.Execute(null));
            app.WaitFor(() => vm.ImportFileList.Count == 1, "the folder again");
            app.Do(() => vm.GoBackToFolderCommand.Execute(null));
            app.WaitFor(() => vm.ImportFileList.Count == 3, "the root again");

            // Records every CurrentImportingSong value so the progress messages of a single-file
            // import can be checked in order.
            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            vm.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(vm.CurrentImportingSong)) shown.Enqueue(vm.CurrentImportingSong);
            };
            app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.SelectedItem = vm.ImportFileList.Single(f => f.Name == "a.txt")));
            // A single-file import reports the file name, then the books step, then the sets step.
            Assert.Equal(new[] { "a.txt", vm.UpdatingBooksTxt, vm.UpdatingSongSetsTxt }, shown);
            var songs = app.Resolve<ISongDataStore>();
            Assert.Equal(new[] { "Amazing Grace" }, (await songs.LoadAllAsync()).Select(s => s.Name));
            Assert.NotNull(await app.Resolve<IBookDataStore>().LoadFromNameAsync("Worship"));
            var sets = app.Resolve<ISongsSetDataStore>();
            // The semicolon-separated set directive yields one set per name: Friday and Saturday.
            Assert.Equal(new[] { "Friday", "Saturday" }, (await sets.LoadAllAsync()).Select(s => s.Name));

            // Confirms the import-all prompt. Afterwards only the two titles are stored, so a.txt
            // is not added a second time.
            Dialogs.Answers.Enqueue(true);
            app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.DownloadAllCommand.Execute(null)));
            Assert.Equal(new[] { "Amazing Grace", "Be Thou My Vision" }, (await songs.LoadAllAsync()).Select(s => s.Name).OrderBy(n => n));
            await app.AssertBookAndSetHold("Protest", "Quiet", "Be Thou My Vision");
        }

        /// <summary>
        /// The first export writes to the account root. The second walks three folders down and
        /// back up, then creates Backup and a folder inside it and writes two songs there. Amazing
        /// Grace belongs to two sets, so its exported file must contain a set directive naming
        /// both.
        /// </summary>
        [Fact]
        public async Task ExportSignsInAndWritesTheSelectedSongsWithTheirSetsAtTheTopAndIntoANewFolder()
        {
            using var app = new TestApp();
            var songs = await app.StoreSongs("Amazing Grace", "Be Thou My Vision", "Come Thou Fount");
            foreach (var name in new[] { "Friday", "Saturday" })
            {
                var set = new Model.SongsSet { Name = name };
                set.AddSong(songs[0]);
                await app.Resolve<ISongsSetDataStore>().InsertAsync(set);
            }
            Directory.CreateDirectory(Path.Combine(Account(app), "Shared", "Sub", "Deeper"));
            app.Tap("ExportView");
            app.WaitForPage("ExportView");
            var vm = app.Vm<ExportViewModel>();
            app.WaitFor(() => vm.AllSongs.Count == 3, "the songs");

            app.Tap(vm.DropBoxTxt);
            // After sign-in the page must still be ExportView with IsLoggedToCloud true before any
            // songs are chosen.
            app.WaitFor(() => vm.IsLoggedToCloud && app.Current.GetType().Name == "ExportView", "the sign-in");
            app.ExportSelected(vm, "Be Thou My Vision");
            app.WaitForPage("ExportDropBoxView");
            var export = app.Vm<ExportDropBoxViewModel>();
            app.WaitFor(() => export.ExportFolderList.Any(f => f.Name == "Shared"), "the account's folders");
            app.ExpectDialog(export.ExportDoneTxt, () => app.Do(() => export.ExportSelectedCommand.Execute(null)));
            // With no folder selected, the file lands at the account root, named after the song
            // with a .txt extension.
            Assert.True(File.Exists(Path.Combine(Account(app), "Be Thou My Vision.txt")));

            // Keeps the current SongsGrouped instance so the wait below can tell when closing the
            // export page has replaced the list.
            var shown = app.Get(() => vm.SongsGrouped);
            app.Do(() => export.CloseCommand.Execute(null));
            app.WaitFor(() => app.Current.GetType().Name == "ExportView" && vm.SongsGrouped != shown, "the songs again");
            app.ExportSelected(vm, "Amazing Grace", "Come Thou Fount");
            app.WaitForPage("ExportDropBoxView");
            export = app.Vm<ExportDropBoxViewModel>();
            foreach (var folder in new[] { "Shared", "Sub", "Deeper" })
            {
                app.WaitFor(() => export.ExportFolderList.Any(f => f.Name == folder), "the folder " + folder);
                app.Do(() => export.SelectedExportFolderItem = export.ExportFolderList.Single(f => f.Name == folder));
            }
            // Folders reached by selection are joined with slashes, with no leading or trailing
            // slash.
            app.WaitFor(() => export.BackPath == "Shared/Sub/Deeper", "the inner folder");
            // Each back step drops the last segment, ending with an empty BackPath at the root,
            // where Shared is listed again.
            foreach (var (back, inside) in new[] { ("Shared/Sub", "Deeper"), ("Shared", "Sub"), ("", "Shared") })
            {
                app.Do(() => export.GoBackToFolderCommand.Execute(null));
                app.WaitFor(() => export.BackPath == back && export.ExportFolderList.Any(f => f.Name == inside), "the folder " + back);
            }

            // Each new folder is created inside the current one and entered at once. BackPath
            // after a creation ends with a slash, unlike the paths built by selecting folders.
            Dialogs.Answers.Enqueue("Backup");
            app.Do(() => export.AddNewFolderCommand.Execute(null));
            app.WaitFor(() => export.BackPath == "Backup/", "the new folder");
            Dialogs.Answers.Enqueue("2026");
            app.Do(() => export.AddNewFolderCommand.Execute(null));
            app.WaitFor(() => export.BackPath == "Backup/2026/", "the folder in the new folder");
            app.ExpectDialog(export.ExportDoneTxt, () => app.Do(() => export.ExportSelectedCommand.Execute(null)));

            var backup = Path.Combine(Account(app), "Backup", "2026");
            Assert.Equal(new[] { "Amazing Grace.txt", "Come Thou Fount.txt" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
            // Both set names appear in one set directive, joined by a semicolon.
            Assert.Contains("{set:Friday;Saturday}", File.ReadAllText(Path.Combine(backup, "Amazing Grace.txt")));
        }
    }
}
