/*
 * Checks the settings page. A badly formed e-mail blocks saving, and a chosen language is stored
 * and comes back on the next start in the same personal folder. The notation, chord size and
 * colour sliders are stored and shape both the rendered song and the editor. The about and licence
 * pages show their content and hand links out of the app. Each test opens settings from Home's
 * menu through OpenSettings.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Controls;
using SongTextBook.Host;
using SongTextBook.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SongTextBook.Tests
{
    public class SettingsTests
    {
        static SettingsViewModel OpenSettings(TestApp app)
        {
            app.Tap("SettingsView");
            app.WaitForPage("SettingsView");
            return app.Vm<SettingsViewModel>();
        }

        [Fact]
        public void CzechStaysAfterSavingAndOnTheNextStart()
        {
            string home;
            using (var app = new TestApp())
            {
                home = app.Home;
                var vm = OpenSettings(app);
                Assert.Equal(2, vm.Languages.Count);
                // A value with no at sign is refused with the format dialog, and the page stays
                // open.
                app.ExpectDialog(Resources.AppResources.WrongEmailFormat, () => app.Do(() =>
                {
                    vm.UserEmail = "jan.novak";
                    vm.SaveAndCloseCommand.Execute(null);
                }));
                // Waiting for idle lets any navigation the save queued run first, so the page
                // check below cannot pass too early.
                HostPlatform.WaitIdle();
                Assert.Equal("SettingsView", app.Current.GetType().Name);
                app.Do(() =>
                {
                    vm.UserEmail = "";
                    // The second language is Czech, as the stored value cs below shows, and an
                    // empty e-mail is accepted.
                    vm.SelectedLanguage = vm.Languages[1];
                    vm.SaveAndCloseCommand.Execute(null);
                });
                app.WaitFor(() => app.Current.GetType().Name == "HomeView" && app.Vm<HomeViewModel>() != null, "Home");
                Assert.Equal("Vše", app.Vm<HomeViewModel>().AllTxt);
                Assert.Equal("cs", app.Resolve<IAppSettingsService>().LanguageValue);
            }
            // Passing the earlier home makes TestApp skip writing first-start settings, so the app
            // reads what the first run stored.
            using (var app = new TestApp(home: home))
            {
                Assert.Equal("Knihy", app.Vm<HomeViewModel>().BooksTxt);
                var vm = OpenSettings(app);
                app.WaitFor(() => vm.SelectedLanguage == vm.Languages[1], "the stored language");
            }
        }

        [Fact]
        public async Task NotationSizesAndSliderColoursAreStoredAndUsed()
        {
            using var app = new TestApp();
            var song = app.AddSong("Grace", "", "[A]Amazing [B]grace [H]how");
            var vm = OpenSettings(app);
            // The second colour picker on the page is the chord colour one, as the ChordColor
            // check below shows.
            var chordPicker = app.Elements().OfType<MyColorPicker>().ElementAt(1);
            app.Do(() =>
            {
                vm.UseH = true;
                vm.ChordFontsize = 30;
                // The sliders are found depth first, and the first three set red, green and blue,
                // so 255, 0 and 128 give FF, 00 and 80, which is #FF0080.
                var sliders = ((IElementController)chordPicker).LogicalChildren.SelectMany(Descendants).OfType<Slider>().ToList();
                sliders[0].Value = 255;
                sliders[1].Value = 0;
                sliders[2].Value = 128;
            });
            Assert.Equal("#FF0080", vm.ChordColor);
            app.Do(() => vm.SaveAndCloseCommand.Execute(null));
            app.WaitForPage("HomeView");

            var stored = (await app.Resolve<IUserSettingsDataStore>().LoadAllAsync()).Single();
            Assert.Equal((true, 30, "#FF0080"), (stored.UseHInsteadOfB, stored.ChordFontsize, stored.SongChrodColor));
            var home = app.Vm<HomeViewModel>();
            app.WaitFor(() => home.HasSongs, "the songs");
            app.Do(() =>
            {
                home.SelectedSongItem = home.SongsList.SelectMany(g => g).Single();
                // These are two steps up in H notation: A goes to H, B (here B flat) goes to C,
                // and H goes to C#, which the chord check below reads from the rendered page.
                home.TransposeUpCommand.Execute(null);
                home.TransposeUpCommand.Execute(null);
            });
            var html = app.Get(() => ((HtmlWebViewSource)((WebView)home.ViewerCtrl).Source).Html);
            Assert.Contains("color:#FF0080;font-size:30px", html);
            Assert.Equal(new[] { "H", "C", "C#" }, Regex.Matches(html, "class=\"chord\">([^<]*)<").Select(m => m.Groups[1].Value));

            app.Tap("NewSongView");
            app.WaitForPage("NewSongView");
            var editor = app.Vm<NewSongViewModel>();
            // Once the H notation is saved, the editor also offers H in its chord list.
            app.WaitFor(() => editor.IsDefaultFormat && editor.Chords.Contains("H"), "the H notation in the editor");
        }

        /// <summary>
        /// Yields the element itself and then all of its logical descendants, depth first.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        [Fact]
        public void AboutShowsTheWebsiteAndLicencesShowTheirText()
        {
            using var app = new TestApp();
            app.Tap("AboutView");
            app.WaitForPage("AboutView");
            var site = app.Elements().OfType<WebView>().Single();
            Assert.Equal("http://lyrics-app.example", app.Get(() => ((UrlWebViewSource)site.Source).Url));
            app.Do(() => app.Vm<AboutViewModel>().CloseCommand.Execute(null));
            app.WaitForPage("HomeView");

            app.Tap("LicensesView");
            app.WaitForPage("LicensesView");
            var vm = app.Vm<LicensesViewModel>();
            app.WaitFor(() => vm.WebViewerCtrl?.Content is WebView, "the licences");
            var browser = (WebView)vm.WebViewerCtrl.Content;
            var html = app.Get(() => ((HtmlWebViewSource)browser.Source).Html);
            Assert.Contains("Xamarin.Forms - MIT License", html);
            // Every licence line that carries a secure link must have that link wrapped in an
            // anchor.
            Assert.All(html.Split("<br />").Where(line => line.Contains("https://")), line => Assert.Matches("<a href=\"https://[^\"]+\">", line));

            string opened = null;
            // Only the first output is kept, because ??= leaves opened alone once it is set.
            HostPlatform.Output = text => opened ??= text;
            try
            {
                // Builds the navigating event the web view raises when the link found in the
                // licence page is tapped.
                var link = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource(), Regex.Match(html, "<a href=\"(https://www.sqlite.org)\"").Groups[1].Value);
                app.Do(() => ((IWebViewController)browser).SendNavigating(link));
                // The app cancels the navigation inside the view and opens the address outside
                // instead, which reaches the host output as an open line.
                Assert.True(link.Cancel);
                Assert.Equal("[open] https://www.sqlite.org/", opened);
            }
            finally
            {
                // Reset so that later tests in the process write no output through this capture.
                HostPlatform.Output = null;
            }
        }
    }
}
