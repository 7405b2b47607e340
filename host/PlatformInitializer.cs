/*
 * Registers the host's services in the Prism container. The IAppInfo that the app resolves is the
 * very object held in AppInfo, so a test can change it through the initializer. The utility types
 * are singletons, so each service the app resolves shares one instance and its state.
 */
using Prism;
using Prism.Ioc;
using SongTextBook.Contracts;
using Xamarin.Essentials;

namespace SongTextBook.Host
{
    /// <summary>
    /// The platform's services: the free edition of the app on an Android phone.
    /// </summary>
    public class PlatformInitializer : IPlatformInitializer
    {
        /// <summary>
        /// Created with the initializer; RegisterTypes registers this same instance, so a change
        /// here is what the app reads.
        /// </summary>
        public HostAppInfo AppInfo { get; } = new HostAppInfo();

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IAppInfo>(AppInfo);
            // One SystemUtils for the container, so KeepsScreenOn holds the last value any caller
            // set.
            containerRegistry.RegisterSingleton<ISystemUtils, SystemUtils>();
            containerRegistry.RegisterSingleton<IAndroidUtils, AndroidUtils>();
        }
    }

    /// <summary>
    /// The free edition; only a test's own call sets IsLittleApp to false.
    /// </summary>
    public class HostAppInfo : IAppInfo
    {
        public bool IsLittleApp { get; set; } = true;

        /// <summary>
        /// Full name needed because this class's own name hides the Xamarin.Essentials AppInfo.
        /// </summary>
        public string Version => Xamarin.Essentials.AppInfo.VersionString;
    }

    public class SystemUtils : ISystemUtils
    {
        public bool KeepsScreenOn { get; private set; }

        /// <summary>
        /// Only records the request, which a caller can read back through KeepsScreenOn.
        /// </summary>
        public void PreventDeviceSleep(bool shouldPrevent) => KeepsScreenOn = shouldPrevent;

        /// <summary>
        /// Square and Unknown orientations both map to Undefined.
        /// </summary>
        public DeviceOrientations GetOrientation() =>
            DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ? DeviceOrientations.Landscape
            : DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceOrientations.Portrait
            : DeviceOrientations.Undefined;
    }

    public class AndroidUtils : IAndroidUtils
    {
        /// <summary>
        /// Does nothing while no application is current.
        /// </summary>
        public void CloseApp() => Xamarin.Forms.Application.Current?.Quit();
    }
}
