// Stand-in for Xamarin.Essentials' phone services that the code uses: Preferences (kept in the same store
// as Plugin.Settings), MainThread (the UI thread), Browser and Launcher (they hand the address to the phone,
// which opens it in another app: the device prints it) and Connectivity.
using System;
using System.Threading.Tasks;
using Plugin.Settings;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => SettingsStore.Get(null, key, defaultValue);
        public static int Get(string key, int defaultValue) => SettingsStore.Get(null, key, defaultValue);
        public static bool Get(string key, bool defaultValue) => SettingsStore.Get(null, key, defaultValue);
        public static void Set(string key, string value) => SettingsStore.Set(null, key, value);
        public static void Set(string key, int value) => SettingsStore.Set(null, key, value);
        public static void Set(string key, bool value) => SettingsStore.Set(null, key, value);
    }

    public static class MainThread
    {
        /// <summary>Runs the action now when already on the UI thread, else queues it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Xamarin.Forms.Device.IsInvokeRequired)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }
    public enum BrowserTitleMode { Default, Show, Hide }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public System.Drawing.Color? PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        /// <summary>Opens the page in the phone's browser.</summary>
        public static Task<bool> OpenAsync(string uri, BrowserLaunchOptions options)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            Xamarin.Forms.Device.OpenUri(new Uri(uri));
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        /// <summary>Hands the address to the app that opens it.</summary>
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            Xamarin.Forms.Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>The phone is online: the services the app talks to answer on this machine.</summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
