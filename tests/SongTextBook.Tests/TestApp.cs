using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Prism.Ioc;
using Prism.Navigation;
using SongTextBook.Controls;
using SongTextBook.Host;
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

        /// <param name="firstStart">false: the first launch and today's full-version offer are behind the user.</param>
        /// <param name="fullEdition">the test's own switch to the full edition.</param>
        public TestApp(bool firstStart = false, bool fullEdition = false, string home = null)
        {
            Home = home ?? Path.Combine(Path.GetTempPath(), "songtextbook-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            AppResources.Culture = null;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = new CultureInfo("en");
            while (Dialogs.Answers.TryDequeue(out _)) { }
            while (Dialogs.Shown.TryDequeue(out _)) { }
            if (!firstStart && home == null)
            {
                var settings = new AppSettingsService(new LocalizationService());
                settings.FirstLaunchValue = false;
                settings.LastCheckBuyFullVersion = (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
            }
            if (fullEdition)
                Platform.AppInfo.IsLittleApp = false;
            App = HostPlatform.StartApp(Platform);
            WaitFor(() => Current?.GetType().Name == "HomeView" || Current?.GetType().Name == "SettingsView", "the start page");
        }

        public Page Current => PageNavigationService.GetCurrentPage();

        public T Vm<T>() => (T)Current.BindingContext;

        public T Resolve<T>() => App.Container.Resolve<T>();

        public void WaitFor(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            Assert.True(HostPlatform.WaitUntil(condition, timeoutMs), "Timed out waiting for " + what);
        }

        public void WaitForPage(string name) => WaitFor(() => Current?.GetType().Name == name && Current.BindingContext != null, name);

        /// <summary>The elements of the current page, depth first.</summary>
        public IEnumerable<Element> Elements(Element root = null)
        {
            root = root ?? Current;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Elements(child))
                    yield return e;
        }

        /// <summary>Taps the button whose text, image or command parameter is the given one.</summary>
        public void Tap(string button)
        {
            var found = Elements().FirstOrDefault(e =>
                e is MyButton b && (b.Text == button || b.Image == button || b.CommandParameter as string == button)
                || e is Button x && (x.Text == button || x.CommandParameter as string == button));
            Assert.True(found != null, "No button " + button + " on " + Current.GetType().Name);
            if (found is MyButton myButton)
                myButton.Click();
            else
                ((IButtonController)found).SendClicked();
        }

        public void Dispose()
        {
        }
    }
}
