/*
 * Checks the start state and the menu. Home is the root of a navigation page with its view model
 * bound, and each menu page opens from Home and closes back to it.
 */
using System.Linq;
using SongTextBook.Host;
using SongTextBook.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SongTextBook.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsHomeAtTheRootOfANavigationPage()
        {
            using var app = new TestApp();
            var navigation = Assert.IsType<NavigationPage>(app.Get(() => app.App.MainPage));
            Assert.Equal("HomeView", navigation.RootPage.GetType().Name);
            Assert.IsType<HomeViewModel>(navigation.RootPage.BindingContext);
            // A default TestApp runs the free edition, and the app keeps the screen on.
            Assert.True(app.Platform.AppInfo.IsLittleApp);
            Assert.True(((SystemUtils)app.Resolve<Contracts.ISystemUtils>()).KeepsScreenOn);
        }

        [Fact]
        public void EveryMenuPageOpensAndGoesBackToHome()
        {
            using var app = new TestApp();
            var vm = app.Vm<HomeViewModel>();
            // A fresh store leaves Home empty, which shows the add-sample-song button.
            app.WaitFor(() => vm.HasNoSongs, "the empty state");
            Assert.Contains(app.Elements(), e => e is Button b && b.Text == vm.AddSampleSongTxt && b.IsVisible);

            foreach (var page in new[] { "NewSongView", "ManageSongsView", "SetsView", "BooksView", "ImportView", "ExportView", "SettingsView", "AboutView", "LicensesView" })
            {
                app.Tap(page);
                app.WaitForPage(page);
                // Every menu page's view model is a BaseViewModel, whose close command returns to
                // Home.
                app.Do(() => ((BaseViewModel)app.Current.BindingContext).CloseCommand.Execute(null));
                app.WaitForPage("HomeView");
            }
        }
    }
}
