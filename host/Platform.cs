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
    /// Stand-in for the Xamarin.Forms platform: no renderer draws the pages. The app runs on one
    /// main thread, as on the phone: work for it runs at once there and is queued to it from other
    /// threads, where timers and animations tick. The device is an Android phone, and page dialogs
    /// go to <see cref="Dialogs"/>.
    /// </summary>
    public static class HostPlatform
    {
        static bool _initialized;

        internal static MainThread Main { get; } = new MainThread();

        /// <summary>Exceptions that escaped the app's work on the main thread.</summary>
        public static ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Run(Action action) => Main.Invoke(action);

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public static T Run<T>(Func<T> function)
        {
            T result = default;
            Main.Invoke(() => result = function());
            return result;
        }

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
            Acr.UserDialogs.UserDialogs.Notified += text => Dialogs.Log("info", text, null);
            Xamarin.Essentials.Launcher.Opened += uri => Output?.Invoke("[open] " + uri);
        }

        /// <summary>Starts the app as the phone does and shows its web views through <see cref="WebViews"/>.</summary>
        public static App StartApp(PlatformInitializer initializer)
        {
            Init();
            return Run(() => CreateApp(initializer));
        }

        static App CreateApp(PlatformInitializer initializer)
        {
            var app = new App(initializer);
            app.ModalPushed += (sender, e) => Attach(e.Modal);
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Attach(app.MainPage);
            };
            Attach(app.MainPage);
            foreach (var modal in app.MainPage?.Navigation.ModalStack ?? new Page[0])
                Attach(modal);
            return app;
        }

        /// <summary>Puts a page and all that it will hold on screen.</summary>
        static void Attach(Page page)
        {
            if (page == null) return;
            page.DescendantAdded += (sender, e) => Show(e.Element);
            Show(page);
            foreach (var element in Descendants(page).ToList())
                Show(element);
        }

        /// <summary>What a renderer does for an element put on screen: it is live, and a web view loads.</summary>
        static void Show(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            WebViews.Watch(element);
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>Waits until no work has been queued to the main thread for the quiet time.</summary>
        public static void WaitIdle(int quietMs = 300, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end && DateTime.UtcNow - quietSince < TimeSpan.FromMilliseconds(quietMs))
            {
                Run(() => { });
                if (!Main.IsIdle) quietSince = DateTime.UtcNow;
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until the condition holds, up to the timeout; returns whether it held.</summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (Holds(condition)) return true;
                Thread.Sleep(20);
            }
            return Holds(condition);
        }

        static bool Holds(Func<bool> condition)
        {
            try
            {
                return Run(condition);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !HostPlatform.Main.IsCurrent;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (HostPlatform.Main.IsCurrent)
                action();
            else
                HostPlatform.Main.Post(action);
        }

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
            timer = new Timer(_ => HostPlatform.Main.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }

    class HostTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(_ => HostPlatform.Main.Post(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// The app's main thread: it runs queued work in order, with itself as the synchronization
    /// context, so awaits in the app come back to it.
    /// </summary>
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        public MainThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public bool IsIdle => _queue.Count == 0;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    HostPlatform.Errors.Enqueue(ex);
                    HostPlatform.Output?.Invoke("[error] " + ex);
                }
            }
        }

        public void Post(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            _queue.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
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
    /// with two buttons, the text or null for a prompt), else it is dismissed. Every dialog is
    /// logged, and so are the texts of loading dialogs and toasts.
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

        internal static void Log(string kind, string title, string message)
        {
            var text = string.Join(": ", new[] { title, message }.Where(t => !string.IsNullOrEmpty(t)));
            Shown.Enqueue(text);
            HostPlatform.Output?.Invoke($"[{kind}] {text}");
        }
    }
}
