/*
 * Checks the drive import page in both editions: the free edition refuses it with a dialog, while
 * the full edition lists a temporary folder served by a local drive server, walks into a subfolder
 * and back, imports one file and then all files. The server's address reaches the app through an
 * environment variable, which must be set before TestApp starts the app and cleared afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OneDriveStandIn;
using SongTextBook.Contracts;
using SongTextBook.Host;
using SongTextBook.ViewModels;
using Xunit;

namespace SongTextBook.Tests
{
    public class OneDriveTests
    {
        [Fact]
        public void TheFreeEditionHasNoOneDrive()
        {
            using var app = new TestApp();
            app.Tap("ImportView");
            app.WaitForPage("ImportView");
            var vm = app.Vm<ImportViewModel>();

            // In the free edition, tapping the drive button only shows the not-in-this-version
            // dialog; the page check after it proves no page was pushed.
            app.ExpectDialog(vm.NotInLittleVersionTxt, () => app.Tap(vm.OneDriveTxt));
            Assert.Equal("ImportView", app.Current.GetType().Name);
        }

        [Fact]
        public async Task TheFullEditionSignsInBrowsesAndImports()
        {
            var drive = Path.Combine(Path.GetTempPath(), "songtextbook-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(drive, "Hymns"));
            File.WriteAllText(Path.Combine(drive, "a.txt"), "{title:Amazing Grace}\n[G]Amazing grace\n");
            File.WriteAllText(Path.Combine(drive, "b.chopro"), "{title:Be Thou My Vision}\n{book:Protest}\n{set:Quiet}\n[D]Be thou\n");
            File.WriteAllText(Path.Combine(drive, "Hymns", "c.cho"), "{title:Come Thou Fount}\n[C]Come\n");
            using var server = new OneDriveServer(drive);
            Environment.SetEnvironmentVariable("SONGTEXTBOOK_GRAPH_URL", server.BaseUrl);
            try
            {
                using var app = new TestApp(fullEdition: true);
                app.Tap("ImportView");
                app.WaitForPage("ImportView");

                app.Tap(app.Vm<ImportViewModel>().OneDriveTxt);
                app.WaitForPage("ImportOneDriveView");
                var vm = app.Vm<ImportOneDriveViewModel>();
                // The root holds one folder and two song files, so there are three entries, with
                // the folder listed first.
                app.WaitFor(() => vm.ImportFileList.Count == 3, "the drive's entries");
                Assert.Equal(new[] { "Hymns", "a.txt", "b.chopro" }, app.Get(() => vm.ImportFileList.Select(f => f.Name).ToArray()));

                app.Do(() => vm.SelectedItem = vm.ImportFileList[0]);
                app.WaitFor(() => vm.ImportFileList.Count == 1 && vm.ImportFileList[0].Name == "c.cho", "the folder");
                // The file is deleted after it was listed, so selecting it makes the download fail
                // and shows the error dialog.
                File.Delete(Path.Combine(drive, "Hymns", "c.cho"));
                app.ExpectDialog(vm.ErrorTxt, () => app.Do(() => vm.SelectedItem = vm.ImportFileList[0]));
                app.Do(() => vm.GoBackToFolderCommand.Execute(null));
                app.WaitFor(() => vm.ImportFileList.Count == 3, "the root again");

                app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.SelectedItem = vm.ImportFileList.Single(f => f.Name == "a.txt")));
                var songs = app.Resolve<ISongDataStore>();
                Assert.Equal(new[] { "Amazing Grace" }, (await songs.LoadAllAsync()).Select(s => s.Name));

                // The queued true answers the confirmation that downloading everything asks for.
                Dialogs.Answers.Enqueue(true);
                app.ExpectDialog(vm.DoneTxt, () => app.Do(() => vm.DownloadAllCommand.Execute(null)));
                // a.txt was already imported, yet only two songs result, so importing everything
                // does not add a second copy of it.
                Assert.Equal(new[] { "Amazing Grace", "Be Thou My Vision" }, (await songs.LoadAllAsync()).Select(s => s.Name).OrderBy(n => n));
                // The book and set directives in b.chopro must yield a book and a set that each
                // hold that song.
                await app.AssertBookAndSetHold("Protest", "Quiet", "Be Thou My Vision");
            }
            finally
            {
                Environment.SetEnvironmentVariable("SONGTEXTBOOK_GRAPH_URL", null);
            }
        }
    }
}
