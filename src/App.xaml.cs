/*
 * Starts the app under Prism with DryIoc. RegisterTypes first fills the container with every page
 * and shared service. OnInitialized then registers the Syncfusion license, loads the XAML, builds
 * the app-wide styles in code and starts a few services by resolving them. Only after that does it
 * navigate to the home page inside a navigation page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using SongTextBook.Contracts;
using SongTextBook.DataStore;
using SongTextBook.Services;
using SongTextBook.Services.Data;
using SongTextBook.Services.DropBoxStoreDataServices;
using SongTextBook.Views;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public static object ParentWindow { get; set; }
        /// <summary>
        /// The leading slash makes this an absolute Prism path, which resets the navigation stack
        /// so HomeView becomes the root inside a NavigationPage; both segment names must match the
        /// navigation registrations below.
        /// </summary>
        public static readonly string RootNavigationPath = "/NavigationPage/HomeView";
        /// <summary>
        /// Chains with a null initializer, so no platform initializer adds its types and only the
        /// registrations in RegisterTypes are present.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }
        /// <summary>
        /// Awaits Task.Delay, so it yields rather than blocking the caller's thread; a ms of -1
        /// waits forever and any other negative value throws ArgumentOutOfRangeException.
        /// </summary>
        public static async Task Sleep(int ms)
        {
            await Task.Delay(ms);
        }
        protected override async void OnInitialized()
        {
            try
            {
                // Registered as the first step, so the license is in place before
                // InitializeComponent or any page can create a Syncfusion control.
                SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
                InitializeComponent();
                // Runs before navigation so the keyed button styles and the navigation page style
                // exist when the first page is built.
                CreateStyles();
                // ISystemUtils is not registered in RegisterTypes, so Resolve throws unless the
                // platform initializer added it, and startup then ends through the rethrow below.
                Container.Resolve<ISystemUtils>().PreventDeviceSleep(true);
                // The result is discarded: resolving only forces the singleton to be built now, so
                // its constructor runs before any page, and pages later receive this same
                // instance.
                Container.Resolve<IAppSettingsService>();
                // Runs before navigation, so this service's setup starts before the home page is
                // shown.
                Container.Resolve<IMicrosoftService>().Initialize();
                // Last step, after the services above are set up; awaiting hands control back to
                // the platform while the pages are created.
                await NavigationService.NavigateAsync(RootNavigationPath);
            }
            catch (Exception ex)
            {
                // Logged and then rethrown so the failure still stops startup; because the method
                // is async void, the exception goes to the UI synchronization context rather than
                // to a caller.
                Console.WriteLine(ex);
                throw;
            }

        }

        /// <summary>
        /// Every page under its class name for navigation, and the shared services, one instance
        /// each. The platform services come from the platform's initializer.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The first segment of RootNavigationPath resolves to this registration, so removing
            // it breaks the startup navigation.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<HomeView>();
            containerRegistry.RegisterForNavigation<NewSongView>();
            containerRegistry.RegisterForNavigation<SongEditView>();
            containerRegistry.RegisterForNavigation<ManageSongsView>();
            containerRegistry.RegisterForNavigation<SongToBooksView>();
            containerRegistry.RegisterForNavigation<SetsView>();
            containerRegistry.RegisterForNavigation<SetDetailView>();
            containerRegistry.RegisterForNavigation<BooksView>();
            containerRegistry.RegisterForNavigation<BookDetailView>();
            containerRegistry.RegisterForNavigation<ImportView>();
            containerRegistry.RegisterForNavigation<LocalImportView>();
            containerRegistry.RegisterForNavigation<ImportDropBoxView>();
            containerRegistry.RegisterForNavigation<ImportOneDriveView>();
            containerRegistry.RegisterForNavigation<ExportView>();
            containerRegistry.RegisterForNavigation<LocalExportView>();
            containerRegistry.RegisterForNavigation<ExportDropBoxView>();
            containerRegistry.RegisterForNavigation<WebAuthenticationView>();
            containerRegistry.RegisterForNavigation<SettingsView>();
            containerRegistry.RegisterForNavigation<AboutView>();
            containerRegistry.RegisterForNavigation<LicensesView>();
            containerRegistry.RegisterForNavigation<BuyFullversionView>();

            // Type inference registers the shared dialogs object under its static type,
            // IUserDialogs, so constructors must ask for that interface.
            containerRegistry.RegisterInstance(UserDialogs.Instance);
            // Singletons are built on first resolve, not here, so the order of these lines does
            // not matter.
            containerRegistry.RegisterSingleton<ILocalizationService, LocalizationService>();
            containerRegistry.RegisterSingleton<IAppSettingsService, AppSettingsService>();
            containerRegistry.RegisterSingleton<IConnectionProvider, ConnectionProvider>();
            containerRegistry.RegisterSingleton<ISongDataStore, SongDataStoreService>();
            containerRegistry.RegisterSingleton<ISongsSetDataStore, SongsSetDataStoreService>();
            containerRegistry.RegisterSingleton<IBookDataStore, BookDataStore>();
            containerRegistry.RegisterSingleton<IUserSettingsDataStore, UserSettingsDataStoreService>();
            containerRegistry.RegisterSingleton<IImportService, ImportService>();
            containerRegistry.RegisterSingleton<IExportService, ExportService>();
            containerRegistry.RegisterSingleton<IDropBoxService, DropBoxService>();
            containerRegistry.RegisterSingleton<IMicrosoftService, MicrosoftService>();
        }

        private void CreateStyles()
        {
            // Explicit keyed style with a full border; the bare name Style refers to the app's own
            // type holding colors and sizes, which is why the framework class is written as
            // Xamarin.Forms.Style.
            Xamarin.Forms.Style buttonStyle = new Xamarin.Forms.Style(typeof(Button))
            {
                Setters =
                {
                    new Setter()
                    {
                        Property = Button.TextColorProperty,
                        Value = Style.AppFontColor
                    },
                    new Setter()
                    {
                        Property = Button.BackgroundColorProperty,
                        Value = Style.ButtonBackGroundColor
                    },
                    new Setter()
                    {
                        Property = Button.HorizontalOptionsProperty,
                        Value = LayoutOptions.Center
                    },
                    new Setter()
                    {
                        Property = Button.VerticalOptionsProperty,
                        Value = LayoutOptions.CenterAndExpand
                    },
                    new Setter()
                    {
                        Property = Button.BorderColorProperty,
                        Value = Style.ButtonBorderColor
                    },
                    new Setter()
                    {
                        Property = Button.CornerRadiusProperty,
                        Value = Style.ButtonBorderRadius
                    },
                    new Setter()
                    {
                        Property = Button.BorderWidthProperty,
                        Value = Style.ButtonBorderWidth
                    }
                }
            };

            // Same as buttonStyle minus the three border setters, so border color, radius and
            // width fall back to Button defaults.
            Xamarin.Forms.Style buttonStyleNoBorder = new Xamarin.Forms.Style(typeof(Button))
            {
                Setters =
                {
                    new Setter()
                    {
                        Property = Button.TextColorProperty,
                        Value = Style.AppFontColor
                    },
                    new Setter()
                    {
                        Property = Button.BackgroundColorProperty,
                        Value = Style.ButtonBackGroundColor
                    },
                    new Setter()
                    {
                        Property = Button.HorizontalOptionsProperty,
                        Value = LayoutOptions.Center
                    },
                    new Setter()
                    {
                        Property = Button.VerticalOptionsProperty,
                        Value = LayoutOptions.CenterAndExpand
                    }
                }
            };

            // Like buttonStyleNoBorder plus a CornerRadius of 0, giving square corners.
            Xamarin.Forms.Style buttonStyleNoBorderAndRadius = new Xamarin.Forms.Style(typeof(Button))
            {
                Setters =
                {
                    new Setter()
                    {
                        Property = Button.TextColorProperty,
                        Value = Style.AppFontColor
                    },
                    new Setter()
                    {
                        Property = Button.BackgroundColorProperty,
                        Value = Style.ButtonBackGroundColor
                    },
                    new Setter()
                    {
                        Property = Button.HorizontalOptionsProperty,
                        Value = LayoutOptions.Center
                    },
                    new Setter()
                    {
                        Property = Button.VerticalOptionsProperty,
                        Value = LayoutOptions.CenterAndExpand
                    },
                    new Setter()
                    {
                        Property = Button.CornerRadiusProperty,
                        Value = 0
                    }
                }
            };


            #region NavigationPage

            // Becomes an implicit style, applying to pages whose type is exactly
            // Xamarin.Forms.NavigationPage, since ApplyToDerivedTypes stays false.
            var style = new Xamarin.Forms.Style(typeof(Xamarin.Forms.NavigationPage));

            var setter = new Setter()
            {
                Property = NavigationPage.BarTextColorProperty,
                Value = Color.White
            };
            style.Setters.Add(setter);

            var setter2 = new Setter()
            {
                Property = NavigationPage.BackgroundColorProperty,
                Value = Color.Black
            };
            style.Setters.Add(setter2);
            #endregion

            // A new dictionary replaces the one InitializeComponent loaded, so anything App.xaml
            // put in Resources is dropped and only these four styles stay app-wide; being empty,
            // it also lets the Add calls run without a duplicate-key ArgumentException.
            Resources = new ResourceDictionary();
            Resources.Add("buttonStyle", buttonStyle);
            Resources.Add("buttonStyleNoBorder", buttonStyleNoBorder);
            Resources.Add("buttonStyleNoBorderAndRadius", buttonStyleNoBorderAndRadius);
            // Added without a key, so the dictionary stores it under its target type's name, which
            // is how implicit styles are found.
            Resources.Add(style);
        }
    }
}
