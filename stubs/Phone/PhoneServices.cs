// Stand-in for the phone the client app runs on: what a device's Xamarin.Forms platform gives the app
// (its main thread, timers, animations, opening links, system resources) and the installed app version.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppMobile.Phone
{
    /// <summary>The phone's UI thread: a queue of posted work that the thread pumping it runs in order.</summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int pending;

        /// <summary>async void handlers started and not yet finished.</summary>
        public int Pending => Volatile.Read(ref pending);

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }
        public override void OperationStarted() => Interlocked.Increment(ref pending);
        public override void OperationCompleted() => Interlocked.Decrement(ref pending);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs posted work on the calling thread until no async void handler is pending or stop() holds;
        /// what a handler throws comes out here.</summary>
        public void Pump(Func<bool> stop, TimeSpan timeout)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                var until = DateTime.UtcNow + timeout;
                while (true)
                {
                    while (queue.TryTake(out var work)) work.Item1(work.Item2);
                    if (Pending <= 0 || stop()) return;
                    if (queue.TryTake(out var next, 50)) next.Item1(next.Item2);
                    else if (DateTime.UtcNow > until) throw new TimeoutException($"{Pending} handler(s) still running after {timeout.TotalSeconds}s.");
                }
            }
            finally { SetSynchronizationContext(previous); }
        }
    }

    /// <summary>Ticks animations to their end at once: the phone has no screen to draw frames on.</summary>
    class InstantTicker : Ticker
    {
        readonly MainThread main;
        public InstantTicker(MainThread main) { this.main = main; }
        protected override void EnableTimer() => main.Post(_ => SendFinish(), null);
        protected override void DisableTimer() { }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app version installed on the phone.</summary>
    public class InstalledVersion : ILocalVersion
    {
        public string Version { get; set; }
        public string GetLocalVersion() => Version;
    }

    /// <summary>The Android platform services of the phone.</summary>
    public class PhoneServices : IPlatformServices
    {
        readonly MainThread main;
        readonly ConcurrentBag<Timer> timers = new ConcurrentBag<Timer>();
        public PhoneServices(MainThread main) { this.main = main; }

        /// <summary>Called with each link the app opens (the phone's browser).</summary>
        public Action<Uri> UriOpened { get; set; } = _ => { };
        public Action Quit { get; set; } = () => { };

        public bool IsInvokeRequired => SynchronizationContext.Current != main;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);
        public Ticker CreateTicker() => new InstantTicker(main);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone keeps no app storage.");
        public void OpenUriAction(Uri uri) => UriOpened(uri);
        public void QuitApplication() => Quit();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 20;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        /// <summary>Runs callback on the main thread every interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
            timers.Add(timer);
        }
    }
}
