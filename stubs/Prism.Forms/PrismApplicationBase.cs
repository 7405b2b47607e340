// Stand-in for Prism.Forms: the application base that builds the container and navigation.
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        readonly IPlatformInitializer _platformInitializer;
        IContainerExtension _container;

        protected PrismApplicationBase(IPlatformInitializer platformInitializer = null)
        {
            _platformInitializer = platformInitializer;
            _container = CreateContainerExtension();
            ViewModelLocator.ViewModelFactory = (view, type) =>
                _container.Resolve(type, (typeof(INavigationService), CreateNavigationService(view as Page)));
            // Only the event aggregator is registered here; Prism also registers a navigation
            // service, so outside a view model build this container cannot resolve
            // INavigationService.
            _container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            _platformInitializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            NavigationService = CreateNavigationService(null);
            OnInitialized();
        }

        public static new PrismApplicationBase Current => (PrismApplicationBase)Application.Current;

        public IContainerProvider Container => _container;

        protected INavigationService NavigationService { get; set; }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        INavigationService CreateNavigationService(Page page) => new PageNavigationService(_container) { Page = page };
    }
}
