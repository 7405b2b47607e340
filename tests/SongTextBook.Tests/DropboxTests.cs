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

        [Fact]
        public async Task ImportSignsInListsFoldersAndImportsOneFileThenAll()
        {
            using var app = new TestApp();
            Directory.CreateDirectory(Path.Combine(Account(app), "Hymns", "Old"));
            File.WriteAllText(Path.Combine(Account(app), "a.txt"), "{title:Amazing Grace}\n{book:Worship}\n[G]Amazing grace\n");
            File.WriteAllText(Path.Combine(Account(app), "b.chopro"), "{title:Be Thou My Vision}\n[D]Be thou\n");
            File.WriteAllText(Path.Combine(Account(app), "Hymns", "c.cho"), "{title:Come Thou Fount}\n[C]Come\n");
            app.Tap("ImportView");
            app.WaitForPage("ImportView");

            app.Tap(app.Vm<ImportViewModel>().DropBoxTxt);
            app.WaitForPage("ImportDropBoxView");
            Assert.True(app.Resolve<IDropBoxService>().Logged());
            var vm = app.Vm<ImportDropBoxViewModel>();
            app.WaitFor(() => vm.ImportFileList.Count == 3, "the account's entries");
            Assert.Equal(new[] { "Hymns", "a.txt", "b.chopro" }, app.Get(() => vm.ImportFileList.Select(f => f.Name).ToArray()));

            app.Do(() => vm.SelectedItem = vm.ImportFileList[0]);
            app.WaitFor(() => vm.ImportFileList.Count == 2 && vm.ImportFileList[1].Name == "c.cho", "the folder");
            app.Do(() => vm.SelectedItem = vm.ImportFileList[0]);
            app.WaitFor(() => vm.ImportFileList.Count == 0 && vm.BackPath == "Hymns/Old", "the inner folder");
            app.Do(() => vm.GoBackToFolderCommand.Execute(null));
            app.WaitFor(() => vm.ImportFileList.Count == 2, "the folder again");
            app.Do(() => vm.GoBackToFolderCommand.Execute(null));
            app.WaitFor(() => vm.ImportFileList.Count == 3, "the root again");

            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            vm.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(vm.CurrentImportingSong)) shown.Enqueue(vm.CurrentImportingSong);
            };
            app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.SelectedItem = vm.ImportFileList.Single(f => f.Name == "a.txt")));
            Assert.Equal(new[] { "a.txt", vm.UpdatingBooksTxt, vm.UpdatingSongSetsTxt }, shown);
            var songs = app.Resolve<ISongDataStore>();
            Assert.Equal(new[] { "Amazing Grace" }, (await songs.LoadAllAsync()).Select(s => s.Name));
            Assert.NotNull(await app.Resolve<IBookDataStore>().LoadFromNameAsync("Worship"));

            Dialogs.Answers.Enqueue(true);
            app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.DownloadAllCommand.Execute(null)));
            Assert.Equal(new[] { "Amazing Grace", "Be Thou My Vision" }, (await songs.LoadAllAsync()).Select(s => s.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task ExportSignsInAndWritesTheSelectedSongsIntoANewFolder()
        {
            using var app = new TestApp();
            await app.StoreSongs("Amazing Grace", "Be Thou My Vision", "Come Thou Fount");
            Directory.CreateDirectory(Path.Combine(Account(app), "Old"));
            app.Tap("ExportView");
            app.WaitForPage("ExportView");
            var vm = app.Vm<ExportViewModel>();
            app.WaitFor(() => vm.AllSongs.Count == 3, "the songs");

            app.Tap(vm.DropBoxTxt);
            app.WaitFor(() => vm.IsLoggedToCloud && app.Current.GetType().Name == "ExportView", "the sign-in");
            app.ExportSelected(vm, "Amazing Grace", "Come Thou Fount");
            app.WaitForPage("ExportDropBoxView");
            var export = app.Vm<ExportDropBoxViewModel>();
            app.WaitFor(() => export.ExportFolderList.Any(f => f.Name == "Old"), "the account's folders");

            Dialogs.Answers.Enqueue("Backup");
            app.Do(() => export.AddNewFolderCommand.Execute(null));
            app.WaitFor(() => export.BackPath == "Backup/", "the new folder");
            app.ExpectDialog(export.ExportDoneTxt, () => app.Do(() => export.ExportSelectedCommand.Execute(null)));

            Assert.Equal(new[] { "Amazing Grace.txt", "Come Thou Fount.txt" }, Directory.GetFiles(Path.Combine(Account(app), "Backup")).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
