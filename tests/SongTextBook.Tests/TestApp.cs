using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Prism.Ioc;
using Prism.Navigation;
using SongTextBook.Controls;
using System.Threading;
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Host;
using SongTextBook.Model;
using SongTextBook.ViewModels;
using SongTextBook.Resources;
using SongTextBook.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SongTextBook.Tests
{
    /// <summary>
    /// Starts the app as the host does, in a personal folder of its own, and acts on its pages.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public string Home { get; }
        public PlatformInitializer Platform { get; } = new PlatformInitializer();
        public App App { get; }

        /// <param name="firstStart">false: the first launch is behind the user, and so is today's full-version offer unless offerFullVersion.</param>
        /// <param name="fullEdition">the test's own switch to the full edition.</param>
        /// <param name="home">the personal folder of an earlier start, to start again.</param>
        public TestApp(bool firstStart = false, bool fullEdition = false, string home = null, bool offerFullVersion = false)
        {
            Home = home ?? Path.Combine(Path.GetTempPath(), "songtextbook-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            AppResources.Culture = null;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = new CultureInfo("en");
            while (Dialogs.Answers.TryDequeue(out _)) { }
            while (Dialogs.Shown.TryDequeue(out _)) { }
            while (HostPlatform.Errors.TryDequeue(out _)) { }
            if (!firstStart && home == null)
            {
                var settings = new AppSettingsService(new LocalizationService());
                settings.FirstLaunchValue = false;
                settings.LastCheckBuyFullVersion = offerFullVersion ? 0 : (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
            }
            if (fullEdition)
                Platform.AppInfo.IsLittleApp = false;
            HostPlatform.Output = Environment.GetEnvironmentVariable("SONGTEXTBOOK_TEST_OUTPUT") == null ? null : Console.WriteLine;
            App = HostPlatform.StartApp(Platform);
            WaitFor(() => App.MainPage is NavigationPage navigation && navigation.RootPage.GetType().Name == "HomeView", "the start page");
            HostPlatform.WaitIdle();
        }

        /// <summary>Clears the dialog log, acts, and waits for a dialog holding the text.</summary>
        public void ExpectDialog(string text, Action act)
        {
            while (Dialogs.Shown.TryDequeue(out _)) { }
            act();
            WaitFor(() => Dialogs.Shown.Any(d => d.Contains(text)), "the dialog " + text + " (shown: " + string.Join(" / ", Dialogs.Shown) + ")");
        }

        /// <summary>Stores text songs named so, each with its name as a chord line.</summary>
        public async Task<Song[]> StoreSongs(params string[] names)
        {
            var store = Resolve<ISongDataStore>();
            foreach (var name in names)
                await store.InsertAsync(new Song { Name = name, Format = Model.Enums.SongFormat.txt, SongText = "[C]" + name });
            return (await store.LoadAllAsync()).ToArray();
        }

        /// <summary>Checks that the book and the set, made by an import, hold the song named so.</summary>
        public async Task AssertBookAndSetHold(string book, string set, string song)
        {
            var id = (await Resolve<ISongDataStore>().LoadFromNameAsync(song)).Id;
            Assert.Equal(new[] { id }, (await Resolve<IBookDataStore>().LoadFromNameAsync(book)).SongsId);
            Assert.Equal(new[] { id }, (await Resolve<ISongsSetDataStore>().LoadFromNameAsync(set)).SongsId);
        }

        /// <summary>Selects the named songs on ExportView and exports them to the destination chosen.</summary>
        public void ExportSelected(ExportViewModel vm, params string[] names) => Do(() =>
        {
            var all = vm.SongsGrouped.SelectMany(g => g).ToList();
            foreach (var name in names)
                vm.SelectedSongItem = all.Single(s => s.Name == name);
            vm.ExportToCloudCommand.Execute(null);
        });

        /// <summary>Types a song into NewSongView, opened from Home's menu, fills in more if given, saves it and goes back to Home.</summary>
        public Song AddSong(string name, string artist, string text, Action<NewSongViewModel> more = null)
        {
            Tap("NewSongView");
            WaitForPage("NewSongView");
            var vm = Vm<NewSongViewModel>();
            WaitFor(() => vm.IsDefaultFormat, "the song editor");
            ExpectDialog(vm.SavedTxt, () => Do(() =>
            {
                vm.Name = name;
                vm.Artist = artist;
                vm.SongText = text;
                more?.Invoke(vm);
                vm.SaveCommand.Execute(null);
            }));
            Do(() => vm.CloseCommand.Execute(null));
            WaitForPage("HomeView");
            var home = Vm<HomeViewModel>();
            WaitFor(() => home.SongsList.SelectMany(g => g).Any(s => s.Name == name), name + " on Home");
            Thread.Sleep(200);
            return Get(() => home.SongsList.SelectMany(g => g).First(s => s.Name == name));
        }

        public Page Current => HostPlatform.Run(PageNavigationService.GetCurrentPage);

        public T Vm<T>() => (T)Current.BindingContext;

        /// <summary>Acts on the app on its main thread.</summary>
        public void Do(Action action) => HostPlatform.Run(action);

        /// <summary>Reads from the app on its main thread.</summary>
        public T Get<T>(Func<T> function) => HostPlatform.Run(function);

        public T Resolve<T>() => App.Container.Resolve<T>();

        public void WaitFor(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            Assert.True(HostPlatform.WaitUntil(condition, timeoutMs), "Timed out waiting for " + what);
        }

        public void WaitForPage(string name) => WaitFor(() => Current?.GetType().Name == name && Current.BindingContext != null, name);

        /// <summary>The elements of the current page, depth first.</summary>
        public List<Element> Elements() => Get(() =>
        {
            var all = new List<Element>();
            void Add(Element e)
            {
                all.Add(e);
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Add(child);
            }
            Add(PageNavigationService.GetCurrentPage());
            return all;
        });

        /// <summary>Taps the button whose text, image or command parameter is the given one.</summary>
        public void Tap(string button)
        {
            var found = Elements().FirstOrDefault(e =>
                e is MyButton b && (b.Text == button || b.Image == button || b.CommandParameter as string == button)
                || e is Button x && (x.Text == button || x.CommandParameter as string == button || x.ImageSource is FileImageSource f && f.File == button));
            Assert.True(found != null, "No button " + button + " on " + Current.GetType().Name);
            Do(() =>
            {
                if (found is MyButton myButton)
                    myButton.Click();
                else
                    ((IButtonController)found).SendClicked();
            });
        }

        /// <summary>Fails the test when the app's work on the main thread threw.</summary>
        public void Dispose()
        {
            HostPlatform.WaitIdle();
            var errors = new List<Exception>();
            while (HostPlatform.Errors.TryDequeue(out var error))
                errors.Add(error);
            Assert.Empty(errors);
        }
    }
}
