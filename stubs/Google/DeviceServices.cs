// Stand-in support shared by the Google Play services, Firebase and Facebook stand-ins: the app data
// folder where they keep their files, the device's accounts, and delivery of callbacks on the UI thread
// as the real SDKs deliver them.
using System;
using System.IO;

namespace Google.Services
{
    internal static class DeviceServices
    {
        /// The app data folder: BRIDAVEL_DATA if set, else ~/.bridavel.
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("BRIDAVEL_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bridavel");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string DataFile(string name) => Path.Combine(DataFolder, name);

        /// The device's Google account (an email), or null when the device has none.
        public static string GoogleAccount => Account("BRIDAVEL_GOOGLE_ACCOUNT");

        /// The device's Facebook account (an email), or null when the device has none.
        public static string FacebookAccount => Account("BRIDAVEL_FACEBOOK_ACCOUNT");

        static string Account(string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// Runs a callback later on the UI thread, as the SDKs do; before Forms is initialised it runs at once.
        public static void Post(Action action)
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            }
            catch (InvalidOperationException)
            {
                action();
            }
        }

        /// Writes a file whole, through a temporary file, so a reader never sees half of it.
        public static void WriteFile(string path, string text)
        {
            var temp = path + ".tmp";
            File.WriteAllText(temp, text);
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
