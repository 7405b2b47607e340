using System;
using System.IO;
using System.Threading;
using Prism.Navigation;

namespace SongTextBook.Host
{
    /// <summary>
    /// Starts the app as the phone would, waits for its start navigation and prints the screen it
    /// shows: the main page and any page over it. The app's personal folder is SONGTEXTBOOK_HOME, else ~/.songtextbook.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var home = Environment.GetEnvironmentVariable("SONGTEXTBOOK_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".songtextbook");
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(home));

            HostPlatform.Output = Console.WriteLine;
            HostPlatform.StartApp(new PlatformInitializer());
            if (!HostPlatform.WaitUntil(() => PageNavigationService.GetCurrentPage() != null))
            {
                Console.WriteLine("The app showed no page.");
                return 1;
            }
            // The start page loads the library and may open a page over itself.
            Thread.Sleep(1500);
            Console.WriteLine(HostPlatform.Run(() =>
            {
                // The main page first, then each page shown over it.
                var main = Xamarin.Forms.Application.Current.MainPage;
                var text = Screen.Describe(main is Xamarin.Forms.NavigationPage navigation ? navigation.CurrentPage : main);
                foreach (var page in main.Navigation.ModalStack)
                    text += "over it:\n" + Screen.Describe(page);
                return text;
            }));
            return 0;
        }
    }
}
