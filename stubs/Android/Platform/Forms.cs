// Stand-in for Xamarin.Forms.Platform.Android's start-up (Forms.Init, Forms.SetFlags, FormsMaterial.Init)
// and its platform services: RuntimePlatform "Android", the UI thread, timers, named font sizes,
// native sizes for layout, the system styles, and the device's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static string[] flags = new string[0];
        public static bool IsInitialized { get; private set; }
        public static Android.Content.Context Context { get; private set; }

        /// <summary>Flags take effect at Init, so they are set before it (each time an activity starts).</summary>
        public static void SetFlags(params string[] flags)
        {
            Forms.flags = flags ?? new string[0];
        }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Context = activity;
            if (AndroidStandIn.Host.AppAssembly == null && activity.GetType().Assembly != typeof(Forms).Assembly)
                AndroidStandIn.Host.AppAssembly = activity.GetType().Assembly;
            Device.PlatformServices = new AndroidPlatformServices();
            // Always sets the idiom to Phone, while Xamarin.Forms picks Tablet on Android when the
            // screen is wide enough.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(flags);
            // The device info gives fixed screen numbers here: 1080 by 1920 pixels at a scale of
            // 2.625, about 411 by 731 units. Xamarin.Forms instead reads these from the device's
            // display metrics.
            Device.Info = new AndroidDeviceInfo();
            if (!IsInitialized)
            {
                DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            }
            IsInitialized = true;
        }
    }

    public static class FormsMaterial
    {
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("call Forms.Init before FormsMaterial.Init");
        }
    }

    /// <summary>Names the renderer the platform creates for elements of a type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static AndroidStandIn.UiThread Ui => AndroidStandIn.Host.Ui;
        public bool IsInvokeRequired => !Ui.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light in this stub. Xamarin.Forms reports Dark when the device's night mode is
        /// on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Ui.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Ui.StartTimer(interval, callback);
        public Ticker CreateTicker() => new UiTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // The sizes Android's platform gives the named sizes (in sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default: return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : (typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18);
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return null;
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore(AndroidStandIn.Host.DataDir);

        /// <summary>The phone would open the address in its browser: the device shows it.</summary>
        public void OpenUriAction(Uri uri) { lock (AndroidStandIn.Host.OpenedUris) AndroidStandIn.Host.OpenedUris.Add(uri.OriginalString); }

        public void QuitApplication() => AndroidStandIn.Host.CurrentActivity?.Finish();

        /// <summary>The size a native view would ask for: text measured at about half its font size per character.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes here are estimates with fixed extra padding and fixed control sizes.
            // Xamarin.Forms measures the native view instead. For example, a Button with the text
            // "OK" at font 14 gives a width of 2 × 7.7 + 32 = 47.4 and a height of 18.62 + 24 =
            // 42.62.
            string text = null; double font = 14; double extraH = 0, extraW = 0;
            switch (view)
            {
                case Label l: text = l.Text ?? l.FormattedText?.ToString(); font = l.FontSize; break;
                case Button b: text = b.Text; font = b.FontSize; extraH = 24; extraW = 32; break;
                case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; font = e.FontSize; extraH = 26; break;
                case Editor ed: text = ed.Text; font = ed.FontSize; extraH = 26; break;
                case Switch _: return new SizeRequest(new Size(52, 32));
                case CheckBox _: return new SizeRequest(new Size(32, 32));
                case Image _: return new SizeRequest(new Size(100, 100));
                case ActivityIndicator _: return new SizeRequest(new Size(48, 48));
                case ProgressBar _: return new SizeRequest(new Size(100, 4));
                case Slider _: return new SizeRequest(new Size(100, 32));
                case SearchBar s: text = s.Text ?? s.Placeholder; font = s.FontSize; extraH = 26; break;
                case DatePicker _: case TimePicker _: case Picker _: text = "          "; extraH = 26; break;
                case ListView _: case CollectionView _: case CarouselView _: case WebView _: case BoxView _:
                    return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 40 : widthConstraint, double.IsInfinity(heightConstraint) ? 40 : heightConstraint));
            }
            if (font <= 0) font = 14;
            var lineH = font * 1.33;
            var charW = font * 0.55;
            var oneLine = (text?.Length ?? 0) * charW;
            var width = oneLine + extraW;
            double lines = 1;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(oneLine / Math.Max(1, widthConstraint - extraW));
                width = widthConstraint;
            }
            var height = lines * lineH + extraH;
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, 40), height));
        }
    }

    /// <summary>Animation frames, about 60 a second, run on the UI thread.</summary>
    sealed class UiTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer()
        {
            var start = DateTime.UtcNow;
            timer = new Timer(_ => AndroidStandIn.Host.Ui.Post(() => SendSignals((long)(DateTime.UtcNow - start).TotalMilliseconds), quiet: true), null, 0, 16);
        }
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411.43, 731.43);
        public override double ScalingFactor => 2.625;
    }

    /// <summary>The styles Android's platform provides for Device.Styles.</summary>
    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            d[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Large, FontAttributes.Bold);
            d[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Medium, FontAttributes.None);
            d[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Small, FontAttributes.None);
            d[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Micro, FontAttributes.None);
            d[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium, FontAttributes.None);
            d[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small, FontAttributes.None);
            return d;
        }

        static Style LabelStyle(NamedSize size, FontAttributes attributes)
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            s.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = attributes });
            return s;
        }
    }

    /// <summary>The app's isolated store: files in its data folder.</summary>
    sealed class IsolatedStore : IIsolatedStorageFile
    {
        readonly string root;
        public IsolatedStore(string root) { this.root = root; }
        string P(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }
}
