// Stand-in for Prism.Forms (Prism.Navigation): navigation by registered page name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        object this[string key] { get; }
    }

    /// <summary>Key and value pairs; a key may be added more than once, the first one is read.</summary>
    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null);
    }

    /// <summary>
    /// Navigation from the page it belongs to. "/A/B" replaces the main page with A holding B;
    /// "B" pushes B, modally unless asked otherwise from a page inside a NavigationPage.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly IContainerProvider _container;

        public PageNavigationService(IContainerProvider container) { _container = container; }

        public Page Page { get; set; }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            try
            {
                var from = Page ?? GetCurrentPage();
                if (name.StartsWith("/"))
                {
                    var pages = new List<Page>();
                    foreach (var segment in name.Trim('/').Split('/').Reverse())
                    {
                        // Each segment is looked up whole as a registered name, so a query string
                        // such as "B?id=1" is not split off into parameters as Prism does; the
                        // lookup fails, and the exception becomes a failed result.
                        var type = GetPageType(segment);
                        // A NavigationPage segment is built with Activator around the page after
                        // it, outside the container. Only the first page becomes the main page, so
                        // a segment that follows a plain page is built but never shown, while
                        // Prism pushes it modally. For "/NavigationPage/Main", Main is built first
                        // and then wrapped.
                        pages.Insert(0, pages.Count > 0 && typeof(NavigationPage).IsAssignableFrom(type)
                            ? (Page)Activator.CreateInstance(type, pages[0])
                            : (Page)_container.Resolve(type));
                    }
                    if (from != null) OnNavigatedFrom(from, parameters);
                    var main = Application.Current.MainPage;
                    while (main != null && main.Navigation.ModalStack.Count > 0)
                        await main.Navigation.PopModalAsync(false);
                    Application.Current.MainPage = pages[0];
                    foreach (var page in pages.Where(p => !(p is NavigationPage))) OnNavigatedTo(page, parameters);
                }
                else
                {
                    // A page that is no longer shown navigates nowhere.
                    if (!IsShown(from)) return new NavigationResult();
                    // As with absolute navigation, a query string in the name is not parsed here
                    // but becomes part of the looked-up name.
                    var page = CreatePage(name);
                    OnNavigatedFrom(from, parameters);
                    var navigationPage = from.Parent as NavigationPage;
                    if (useModalNavigation != true && navigationPage != null)
                        await navigationPage.PushAsync(page, animated);
                    else
                        await Application.Current.MainPage.Navigation.PushModalAsync(page, animated);
                    OnNavigatedTo(page, parameters);
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new NavigationResult { Exception = ex };
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            try
            {
                var page = Page ?? GetCurrentPage();
                var navigation = Application.Current.MainPage.Navigation;
                var modal = navigation.ModalStack.LastOrDefault();
                if (page.Parent is NavigationPage navigationPage && navigationPage.Navigation.NavigationStack.Count > 1 && navigationPage.CurrentPage == page)
                {
                    OnNavigatedFrom(page, parameters);
                    await navigationPage.PopAsync();
                }
                else if (modal != null && (modal == page || modal == page.Parent))
                {
                    OnNavigatedFrom(page, parameters);
                    await navigation.PopModalAsync();
                }
                else
                {
                    return new NavigationResult();
                }
                // The revealed page gets the parameters as given; Prism also records the back
                // navigation mode in them, which this stub does not.
                OnNavigatedTo(GetCurrentPage(), parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new NavigationResult { Exception = ex };
            }
        }

        /// <summary>The page on top: the last modal page, else the main page, inside its NavigationPage.</summary>
        public static Page GetCurrentPage()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return null;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
        }

        static Type GetPageType(string name) =>
            PageNavigationRegistry.GetPageType(name) ?? throw new InvalidOperationException($"No page is registered for navigation as '{name}'.");

        static bool IsShown(Page page)
        {
            var main = Application.Current.MainPage;
            var shown = main.Navigation.ModalStack.Prepend(main).ToList();
            return shown.Contains(page) || page.Parent is NavigationPage navigationPage && shown.Contains(navigationPage) && navigationPage.Navigation.NavigationStack.Contains(page);
        }

        Page CreatePage(string name) => (Page)_container.Resolve(GetPageType(name));

        static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page?.BindingContext is INavigationAware aware) aware.OnNavigatedFrom(parameters);
        }

        static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page?.BindingContext is INavigationAware aware) aware.OnNavigatedTo(parameters);
        }
    }
}
