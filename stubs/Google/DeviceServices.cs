// Stand-in support shared by the Google Play services, Firebase and Facebook stand-ins: the app data
// folder where they keep their files, the device's accounts, and delivery of callbacks on the UI thread
// as the real SDKs deliver them.
using System;
using System.IO;

namespace Google.Services
{
    internal static class DeviceServices
    {
        /// The app data folder (BRIDAVEL_DATA if set, else ~/.bridavel), as the Android host keeps it.
        public static string DataFolder => AndroidStandIn.Host.DataDir;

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

        /// Runs a callback later on the UI thread, as the SDKs do.
        public static void Post(Action action) => AndroidStandIn.Host.Ui.Post(action);

        /// Lets another app's activity answer intents with this action (an account chooser, a login screen).
        public static void ProvideActivity(string action, Func<Android.Content.Intent, Tuple<Android.App.Result, Android.Content.Intent>> answer)
        {
            lock (AndroidStandIn.Host.ExternalActivities) AndroidStandIn.Host.ExternalActivities[action] = answer;
        }
    }
}
