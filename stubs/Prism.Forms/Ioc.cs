// Stand-in for Prism.Core / Prism.Forms (Prism.Ioc): the container contracts the app uses.
using System;
using System.Collections.Generic;
using Prism.Navigation;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        /// <summary>Builds the type; an override gives the instance used for a parameter of its type.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] overrides);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry { }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));

        /// <summary>Registers a page for navigation under its class name, or the name given.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView));
            return registry.Register(typeof(TView), typeof(TView));
        }
    }
}

namespace Prism.Navigation
{
    public static class PageNavigationRegistry
    {
        static readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public static void Register(string name, Type type) { lock (_pages) _pages[name] = type; }

        public static Type GetPageType(string name)
        {
            lock (_pages) return _pages.TryGetValue(name, out var type) ? type : null;
        }
    }
}
