/*
 * Checks the Home page through HomeViewModel and the controls on the current page. This covers the
 * letter-grouped song list and its jump buttons, search, grouping by artist, book and set
 * navigation, the rendered chords and their transposition, the sample song, and opening the
 * editor. Chords are read back from the HTML handed to the viewer WebView, so the checks see what
 * the page would display. The last two tests start a second TestApp on the same home folder to see
 * how flags stored by the first run change the next start.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Controls;
using SongTextBook.Model;
using SongTextBook.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SongTextBook.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// Flattens the grouped SongsList into song names, read through app.Get.
        /// </summary>
        static string[] Names(TestApp app, HomeViewModel vm) => app.Get(() => vm.SongsList.SelectMany(g => g).Select(s => s.Name).ToArray());

        /// <summary>
        /// Pulls the text of each element with class chord out of the viewer's HTML, in document
        /// order. ViewerCtrl must be a WebView holding an HtmlWebViewSource, or the casts throw.
        /// </summary>
        static string[] ShownChords(TestApp app, HomeViewModel vm) => app.Get(() =>
            Regex.Matches(((HtmlWebViewSource)((WebView)vm.ViewerCtrl).Source).Html, "class=\"chord\">([^<]*)<").Select(m => m.Groups[1].Value).ToArray());

        /// <summary>
        /// Groups are keyed by first letter, and each navigation button holds the first song of its
        /// group; clicking the last button must ask the list to scroll to that song. Search matches
        /// artist text regardless of case, since dyl finds both songs whose artist contains Dylan.
        /// </summary>
        [Fact]
        public void SongsAreListedUnderTheirLettersAndFoundByArtist()
        {
            using var app = new TestApp();
            app.AddSong("Blowin in the Wind", "Bob Dylan", "[G]How many roads");
            app.AddSong("Amazing Grace", "John Newton", "[G]Amazing grace");
            var knockin = app.AddSong("Knockin on Heavens Door", "Bob Dylan", "[G]Mama");
            var vm = app.Vm<HomeViewModel>();

            Assert.Equal(new[] { "A", "B", "K" }, app.Get(() => vm.SongsList.Select(g => g.Key).ToArray()));
            var letters = app.Get(() => app.Elements().OfType<SelectionView>().Single().GetAllNaviButtons());
            Assert.Equal(new[] { "A", "B", "K" }, letters.Select(b => b.Text));
            Assert.Equal("Knockin on Heavens Door", letters.Last().FirstSongInList.Name);
            var list = app.Get(() => app.Elements().OfType<SongListView>().Single());
            object scrolledTo = null;
            // Captures the item the list is asked to scroll to, so the click can be checked
            // without real scrolling.
            list.ScrollToRequested += (sender, e) => scrolledTo = ((ITemplatedItemsListScrollToRequestedEventArgs)e).Item;
            app.Do(() => ((IButtonController)letters.Last()).SendClicked());
            Assert.Same(letters.Last().FirstSongInList, scrolledTo);

            app.Do(() => vm.SearchText = "dyl");
            Assert.Equal(new[] { "Blowin in the Wind", "Knockin on Heavens Door" }, Names(app, vm));
            // Clearing the search restores all three songs.
            app.Do(() => vm.SearchText = "");
            Assert.Equal(3, Names(app, vm).Length);

            // Grouping by artist uses the selected song's artist, so SelectedSongItem is set
            // before the command runs.
            app.Do(() =>
            {
                vm.SelectedSongItem = knockin;
                vm.OpenGroupedByArtistCommand.Execute(null);
            });
            Assert.Equal(new[] { "Blowin in the Wind", "Knockin on Heavens Door" }, Names(app, vm));
            Assert.Equal("Bob Dylan", vm.SelectedGroupName);
            // OpenGroupedListCommand returns to the full list.
            app.Do(() => vm.OpenGroupedListCommand.Execute(null));
            Assert.Equal(3, Names(app, vm).Length);
        }

        /// <summary>
        /// Two books with one song each. Opening Hymns filters the list to its song, the next arrow
        /// shows the other book's song, and the previous arrow returns to Hymns.
        /// </summary>
        [Fact]
        public async Task ABookShowsOnlyItsSongsAndTheArrowsMoveBetweenBooks()
        {
            using var app = new TestApp();
            var grace = app.AddSong("Amazing Grace", "John Newton", "[G]Amazing grace");
            var wind = app.AddSong("Blowin in the Wind", "Bob Dylan", "[G]How many roads");
            var books = app.Resolve<IBookDataStore>();
            var hymns = new Book { Name = "Hymns" };
            hymns.AddSong(grace);
            await books.InsertAsync(hymns);
            var folk = new Book { Name = "Folk" };
            folk.AddSong(wind);
            await books.InsertAsync(folk);
            var vm = app.Vm<HomeViewModel>();

            app.Do(() => vm.ShowBooksCommand.Execute(null));
            app.WaitFor(() => vm.GroupedList.Count == 2, "the books");
            Assert.True(vm.IsGroupingListVisible);
            app.Do(() => vm.OpenGroupedSongsCommand.Execute(vm.GroupedList.Single(g => g.Name == "Hymns")));
            Assert.Equal(new[] { "Amazing Grace" }, Names(app, vm));
            Assert.Equal("Hymns", vm.SelectedGroupName);

            app.Do(() => vm.OpenNextBookCommand.Execute(null));
            Assert.Equal(new[] { "Blowin in the Wind" }, Names(app, vm));
            app.Do(() => vm.OpenPreviousBookCommand.Execute(null));
            Assert.Equal("Hymns", vm.SelectedGroupName);
            app.Do(() => vm.OpenGroupedListCommand.Execute(null));
            // From a book, OpenGroupedListCommand returns to the list of books.
            Assert.True(vm.IsGroupingListVisible);
        }

        /// <summary>
        /// The set is filled second song first, and the set list keeps that order. With the first
        /// entry selected, NextSong points to the other song. After moving on to it, no next song
        /// is shown.
        /// </summary>
        [Fact]
        public async Task ASetPlaysInItsOrderAndNextMovesOn()
        {
            using var app = new TestApp();
            var first = app.AddSong("Amazing Grace", "John Newton", "[G]Amazing grace");
            var second = app.AddSong("Blowin in the Wind", "Bob Dylan", "[G]How many roads");
            var set = new SongsSet { Name = "Evening" };
            set.AddSong(second);
            set.AddSong(first);
            await app.Resolve<ISongsSetDataStore>().InsertAsync(set);
            var vm = app.Vm<HomeViewModel>();

            app.Do(() => vm.ShowSets.Execute(null));
            app.WaitFor(() => vm.GroupedList.Count == 1, "the set");
            app.Do(() => vm.SelectedGroupedItem = vm.GroupedList[0]);
            Assert.True(vm.IsSetSongListVisible);
            Assert.Equal(new[] { "Blowin in the Wind", "Amazing Grace" }, vm.SetSongsList.Select(s => s.Name));

            app.Do(() => vm.SelectedSongItem = vm.SetSongsList[0]);
            Assert.Equal("Amazing Grace", vm.NextSong.Name);
            app.Do(() => vm.NextSongCommand.Execute(null));
            Assert.Equal("Amazing Grace", vm.SelectedSongName);
            Assert.False(vm.NextSongVisible);
        }

        /// <summary>
        /// Each up step raises every chord one semitone and each down step lowers it, with suffixes
        /// and slash basses moved too. Two ups take C to D, Bb to C, C/E to D/F# and Bm to C#m. As
        /// and Es move like A flat and E flat, to Bb and F. Bracketed words such as Chorus and
        /// Esther are left unchanged.
        /// </summary>
        [Fact]
        public void TransposingMovesEveryChordAndResetRestoresThem()
        {
            using var app = new TestApp();
            var song = app.AddSong("Grace", "", "[C]Amazing [Bb]grace [G7]how [Dm7]sweet [Cmaj7]the [C/E]sound [B]that [Bm]saved [Asus4]a [Esus4]wretch [As]like [Es]me [Chorus] [Esther]");
            var vm = app.Vm<HomeViewModel>();
            // The chords as written, shown before any transpose and again after reset.
            var written = new[] { "C", "Bb", "G7", "Dm7", "Cmaj7", "C/E", "B", "Bm", "Asus4", "Esus4", "As", "Es", "Chorus", "Esther" };

            app.Do(() => vm.SelectedSongItem = song);
            Assert.True(vm.HasChord);
            Assert.Equal(written, ShownChords(app, vm));
            app.Do(() =>
            {
                vm.TransposeUpCommand.Execute(null);
                vm.TransposeUpCommand.Execute(null);
            });
            Assert.Equal(new[] { "D", "C", "A7", "Em7", "Dmaj7", "D/F#", "C#", "C#m", "Bsus4", "F#sus4", "Bb", "F", "Chorus", "Esther" }, ShownChords(app, vm));
            app.Do(() => vm.TransposeDownCommand.Execute(null));
            // One down from two ups leaves a net rise of one semitone: D becomes C#, A7 becomes
            // G#7, and Bsus4 becomes Bbsus4.
            Assert.Equal(new[] { "C#", "B", "G#7", "D#m7", "C#maj7", "C#/F", "C", "Cm", "Bbsus4", "Fsus4", "A", "E", "Chorus", "Esther" }, ShownChords(app, vm));
            app.Do(() => vm.ResetToOrgChordCommand.Execute(null));
            Assert.Equal(written, ShownChords(app, vm));
            // Counting restarts from the written chords after reset, so a single down gives B for
            // C, A for Bb and F#7 for G7.
            app.Do(() => vm.TransposeDownCommand.Execute(null));
            Assert.Equal(new[] { "B", "A", "F#7", "C#m7", "Bmaj7", "B/D#", "Bb", "Bbm", "G#sus4", "D#sus4", "G", "D", "Chorus", "Esther" }, ShownChords(app, vm));

            // The top toolbar shows when its button is clicked and then hides again by itself,
            // which the wait for IsVisible to turn false checks.
            var toolBar = app.Get(() => app.Current.FindByName<Grid>("SongToolBarTop"));
            app.Do(() => ((IButtonController)app.Current.FindByName<Button>("ShowToolBarButton")).SendClicked());
            Assert.True(app.Get(() => toolBar.IsVisible));
            app.WaitFor(() => !toolBar.IsVisible, "the toolbar hidden again");
        }

        /// <summary>
        /// With no songs, Home offers the sample song. Tapping it adds SONG-Example and turns
        /// HasSongs true.
        /// </summary>
        [Fact]
        public void TheSampleSongFillsAnEmptyLibrary()
        {
            using var app = new TestApp();
            var vm = app.Vm<HomeViewModel>();
            Assert.True(vm.HasNoSongs);

            app.Tap(vm.AddSampleSongTxt);

            app.WaitFor(() => Names(app, vm).Contains("SONG-Example"), "the sample song");
            Assert.True(vm.HasSongs);
        }

        /// <summary>
        /// EditSongCommand opens the editor in edit mode for the song currently selected on Home.
        /// </summary>
        [Fact]
        public void EditOpensTheShownSongInTheEditor()
        {
            using var app = new TestApp();
            var song = app.AddSong("Grace", "Newton", "[C]Amazing grace");
            var vm = app.Vm<HomeViewModel>();
            app.Do(() =>
            {
                vm.SelectedSongItem = song;
                vm.EditSongCommand.Execute(null);
            });

            app.WaitForPage("SongEditView");
            var editor = app.Vm<SongEditViewModel>();
            app.WaitFor(() => editor.Name == "Grace", "the song in the editor");
            Assert.True(editor.IsEditMode);
        }

        /// <summary>
        /// A first start pushes Settings above HomeView as the navigation root. Saving clears
        /// FirstLaunchValue, so a second TestApp on the same home folder stays on HomeView.
        /// </summary>
        [Fact]
        public void TheFirstStartOpensSettingsAndTheNextStartShowsHome()
        {
            string home;
            using (var app = new TestApp(firstStart: true))
            {
                home = app.Home;
                app.WaitForPage("SettingsView");
                Assert.Equal("HomeView", app.Get(() => ((NavigationPage)app.App.MainPage).RootPage.GetType().Name));
                app.Do(() => app.Vm<SettingsViewModel>().SaveAndCloseCommand.Execute(null));
                app.WaitForPage("HomeView");
                Assert.False(app.Resolve<IAppSettingsService>().FirstLaunchValue);
            }
            using (var app = new TestApp(home: home))
            {
                // Half a second gives any start-up page push time to happen, so the assertion can
                // check that none did.
                System.Threading.Thread.Sleep(500);
                Assert.Equal("HomeView", app.Current.GetType().Name);
            }
        }

        /// <summary>
        /// With offerFullVersion set, the offer page opens on start, and Buy launches the store
        /// page, caught through Launcher.Opened. After cancelling, a second start on the same home
        /// folder does not show the offer again.
        /// </summary>
        [Fact]
        public void TheFreeEditionOffersTheFullVersionOnceADay()
        {
            string home;
            string opened = null;
            Action<string> launcher = uri => opened = uri;
            // Launcher.Opened is a static event, so the handler is removed in finally to keep
            // launches from reaching it in other tests.
            Xamarin.Essentials.Launcher.Opened += launcher;
            try
            {
                using (var app = new TestApp(offerFullVersion: true))
                {
                    home = app.Home;
                    app.WaitForPage("BuyFullversionView");
                    app.Do(() => app.Vm<BuyFullversionViewModel>().BuyCommand.Execute(null));
                    app.WaitFor(() => opened != null, "the store");
                    Assert.Equal("https://play.google.com/store/apps/details?id=com.songtextbook", opened);
                    app.Do(() => app.Vm<BuyFullversionViewModel>().CancleBuyCommand.Execute(null));
                    app.WaitForPage("HomeView");
                }
                using (var app = new TestApp(home: home))
                {
                    System.Threading.Thread.Sleep(500);
                    Assert.Equal("HomeView", app.Current.GetType().Name);
                }
            }
            finally
            {
                Xamarin.Essentials.Launcher.Opened -= launcher;
            }
        }
    }
}
