// Stand-in for Android (the Xamarin.Forms.Platform.Android part): Forms.Init sets Xamarin.Forms'
// platform services as a phone's platform would: a main thread (a loop with its own
// SynchronizationContext), timers, named sizes, RuntimePlatform "Android", the assemblies to scan
// for [Dependency] and [ExportEffect], system resources, and Application.Properties kept in a file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        internal static MainLoop Loop { get; private set; }

        /// <summary>
        /// Makes the calling thread the main thread.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(Loop);
            Device.PlatformServices = new AndroidPlatformServices(Loop);
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone here, and AndroidDeviceInfo gives fixed screen sizes and
            // scale. Xamarin.Forms on Android chooses the idiom from the device's configuration
            // and screen size and reads the real display metrics.
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(Type.EmptyTypes);
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The main thread's loop: work posted to it and due timers run one at a time on the thread
    /// that called Forms.Init.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly object _gate = new object();
        readonly Queue<(Action Action, bool IsActivity)> _queue = new Queue<(Action, bool)>();
        readonly List<LoopTimer> _timers = new List<LoopTimer>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        TimeSpan _lastActivity;
        bool _ticking;
        int _operations;

        public MainLoop()
        {
            ThreadId = Environment.CurrentManagedThreadId;
        }

        public int ThreadId { get; }

        public bool IsQuitting { get; set; }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Work that a clock (a repeating timer) posts is part of that clock, not activity.
        /// </summary>
        public void Enqueue(Action action)
        {
            var isActivity = !_ticking || Environment.CurrentManagedThreadId != ThreadId;
            lock (_gate)
            {
                _queue.Enqueue((action, isActivity));
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>
        /// Runs the callback after each interval while it returns true. Timers of ongoing activity
        /// (animations) keep the loop from counting as idle.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback, bool isActivity = false) => Add(interval, callback, isActivity, false);

        void Add(TimeSpan interval, Func<bool> callback, bool isActivity, bool repeats)
        {
            lock (_gate)
            {
                _timers.Add(new LoopTimer { Due = _clock.Elapsed + interval, Interval = interval, Callback = callback, IsActivity = isActivity, Repeats = repeats });
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>
        /// Runs the next piece of posted work, else the next due timer; false when none is ready.
        /// </summary>
        public bool RunNext()
        {
            (Action Action, bool IsActivity) work = (null, false);
            LoopTimer timer = null;
            lock (_gate)
            {
                if (_queue.Count > 0)
                    work = _queue.Dequeue();
                else
                {
                    timer = _timers.Where(t => t.Due <= _clock.Elapsed).OrderBy(t => t.Due).FirstOrDefault();
                    _timers.Remove(timer);
                }
            }
            if (work.Action == null && timer == null)
                return false;
            var isActivity = work.Action != null ? work.IsActivity : timer.IsActivity || !timer.Repeats;
            _ticking = !isActivity;
            try
            {
                if (work.Action != null)
                    work.Action();
                else if (timer.Callback())
                    Add(timer.Interval, timer.Callback, timer.IsActivity, true);
            }
            finally
            {
                _ticking = false;
            }
            if (isActivity)
                _lastActivity = _clock.Elapsed;
            return true;
        }

        /// <summary>
        /// Idle when no async void method of the app is under way (a command, an event handler),
        /// nothing ran here for the quiet time, and no new timer is about to fire; a timer that
        /// has repeated (a clock) does not count.
        /// </summary>
        public bool IsIdle(TimeSpan quiet)
        {
            bool waiting;
            lock (_gate)
                waiting = _timers.Any(t => t.IsActivity || !t.Repeats && t.Due - _clock.Elapsed < TimeSpan.FromSeconds(1));
            if (waiting || Volatile.Read(ref _operations) > 0)
                _lastActivity = _clock.Elapsed;
            return _clock.Elapsed - _lastActivity >= quiet;
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public void Wait(TimeSpan most)
        {
            lock (_gate)
            {
                if (_queue.Count == 0)
                    Monitor.Wait(_gate, most);
            }
        }

        class LoopTimer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public bool IsActivity;
            public bool Repeats;
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        readonly MainLoop _loop;

        public AndroidPlatformServices(MainLoop loop) => _loop = loop;

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != _loop.ThreadId;

        /// <summary>
        /// Always Light in this stub. Xamarin.Forms on Android reports the theme from the system's
        /// night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Enqueue(action);

        public Ticker CreateTicker() => new LoopTicker(_loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        /// <summary>
        /// Always Color.Default here. Xamarin.Forms on Android looks the name up among the
        /// platform's system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Network streams throw here. Xamarin.Forms on Android downloads the URI over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("No network streams on this phone.");

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this phone.");

        /// <summary>
        /// Only writes the URI to the console. Xamarin.Forms on Android starts an activity to view
        /// it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"(open {uri})");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

        public void QuitApplication() => _loop.IsQuitting = true;

        /// <summary>
        /// Every view measures as 0 by 0 in this stub. Xamarin.Forms on Android measures the native
        /// view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>
    /// Animation frames every 16 ms on the main loop while enabled.
    /// </summary>
    class LoopTicker : Ticker
    {
        readonly MainLoop _loop;
        int _generation;

        public LoopTicker(MainLoop loop) => _loop = loop;

        protected override void EnableTimer()
        {
            var generation = ++_generation;
            _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (generation != _generation)
                    return false;
                SendSignals();
                return generation == _generation;
            }, isActivity: true);
        }

        protected override void DisableTimer() => _generation++;
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary. Xamarin.Forms on Android fills it with the Device.Styles
        /// text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties in PropertyStore.forms in the personal folder.
    /// </summary>
    class Deserializer : IDeserializer
    {
        static readonly object s_lock = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (s_lock)
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (s_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
