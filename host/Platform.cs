using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SongTextBook.Host
{
    /// <summary>
    /// Stand-in for the Xamarin.Forms platform: no renderer draws the pages. Work for the main
    /// thread runs at once, timers and animations run on background timers, the device is an
    /// Android phone, and page dialogs go to <see cref="Dialogs"/>.
    /// </summary>
    public static class HostPlatform
    {
        static bool _initialized;

        /// <summary>Where the host reports dialogs, toasts and opened addresses; null is silent.</summary>
        public static Action<string> Output { get; set; }

        public static void Init()
        {
            if (_initialized) return;
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            Dialogs.Subscribe();
            Acr.UserDialogs.UserDialogs.Notified += text => Output?.Invoke("[info] " + text);
            Xamarin.Essentials.Launcher.Opened += uri => Output?.Invoke("[open] " + uri);
        }

        /// <summary>Starts the app as the phone does and shows its web views through <see cref="WebViews"/>.</summary>
        public static App StartApp(PlatformInitializer initializer)
        {
            Init();
            var app = new App(initializer);
            app.DescendantAdded += (sender, e) => WebViews.Watch(e.Element);
            return app;
        }

        /// <summary>Waits until the condition holds, up to the timeout; returns whether it held.</summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                try
                {
                    if (condition()) return true;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(20);
            }
            return condition();
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            _ => 14
        };

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(40, 40));

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The host keeps no application properties.");

        public void OpenUriAction(Uri uri) => HostPlatform.Output?.Invoke("[open] " + uri);

        public void QuitApplication() { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback()) timer.Dispose();
            }, null, interval, interval);
        }
    }

    class HostTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Answers the pages' dialogs: each takes the next queued answer (true or false for an alert
    /// with two buttons, the text or null for a prompt), else it is dismissed. Every dialog is logged.
    /// </summary>
    public static class Dialogs
    {
        public static ConcurrentQueue<object> Answers { get; } = new ConcurrentQueue<object>();

        public static ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();

        static readonly object Subscriber = new object();

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
            {
                Log("alert", args.Title, args.Message);
                args.SetResult(Answers.TryDequeue(out var a) && a is bool b && b);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, args) =>
            {
                Log("prompt", args.Title, args.Message);
                args.SetResult(Answers.TryDequeue(out var a) ? a as string : null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                Log("choice", args.Title, string.Join(", ", args.Buttons));
                args.SetResult(Answers.TryDequeue(out var a) ? a as string : args.Cancel);
            });
        }

        static void Log(string kind, string title, string message)
        {
            var text = string.Join(": ", new[] { title, message }.Where(t => !string.IsNullOrEmpty(t)));
            Shown.Enqueue(text);
            HostPlatform.Output?.Invoke($"[{kind}] {text}");
        }
    }
}
