// Stand-in for Xamarin.Forms.Platform.Android's platform services: the main thread, timers, named sizes and
// the other device services Forms asks the platform for.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidStub;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.IsMainThread;

        /// <summary>
        /// The theme is always Light here, whereas Forms on Android follows the system's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// The URI is only printed here; Forms on Android starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Show($"browser opens {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Phone.Show("app quits");

        /// <summary>
        /// Every view gets a fixed 100 by 40 here, unlike Forms, which measures the native view
        /// against the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        private class TimerTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => Phone.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    internal class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
