/*
 * Stores the app's persisted preferences and counters as typed static properties over the
 * cross-platform settings plugin. Each property getter reads its value under a fixed string key
 * and falls back to a default when nothing is stored, and each setter writes the value back under
 * that same key. Some key names are public constants, so other code can use them directly, while
 * the rest stay private behind their properties. No call order is needed, because every access
 * goes straight to the settings store.
 */
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace bridavel.Extras
{
    public static class CookSettings
    {
        public const int burblePack = 1;
        public const int leanPack = 2;

        /* How many times to show the pace alert.*/
        public const string timesToShowPaceBanner = "timesToShowPaceBanner";
        public const string shownPaceBanner = "shownPaceBanner";

        public const string timesToShowPurchase = "timesToShowPurchase";
        public const string FavViewMode = "favsViewMode";
        private const string UserIdKey = "userid";
        private const string TimesRunKey = "timesRun";
        private const string InstagramTimesRunKey = "instagramtimesRun";
        private const string FacebookTimesRunKey = "facebooktimesRun";
        private const string VersionRunKey = "versionRun";
        public const string RecipeViewKey = "recipeViewMode";
        public const string FrontViewKey = "frontViewMode";
        public const string AskedHealthKitKey = "askedHealthKit";
        public const string showHelpKey = "showHelp";
        public const string showPushRequest = "showPushRequest";
        public const string ViewsTillInterKey = "ViewsTillInter";

        //Whats New Settings
        public const string NewRecipeView = "NewRecipeView";
        public const string WhatsNewKey = "whatsnew-";
        public const string TimesRunThresholdKey = "timesRunThreshold";
        /// <summary>
        /// These two thresholds are fixed in code and never persisted, unlike TimesRunThreshold,
        /// whose stored value can replace its default of 10.
        /// </summary>
        public static readonly int InstagramTimesRunThreshold = 30;
        public static readonly int FacebookTimesRunThreshold = 50;
        private static readonly string UserIdDefault = string.Empty;
        /// <summary>
        /// A run counter that has never been written reads as 1, not 0. InstagramTimesRun,
        /// FacebookTimesRun and TimesRun all share this default.
        /// </summary>
        private static readonly int TimesRunDefault = 1;
        public static readonly int TimesRunThresholdDefault = 10;

        /// <summary>
        /// Returns CrossSettings.Current on every access and caches nothing here, so every property
        /// below goes through the same store.
        /// </summary>
        public static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string UserId
        {
            // Reads as an empty string until a user id has been stored.
            get { return AppSettings.GetValueOrDefault(UserIdKey, UserIdDefault); }
            set { AppSettings.AddOrUpdateValue(UserIdKey, value); }
        }

        public static bool IsLoggedIn
        {
            // True only when the stored id has at least one non-whitespace character, so the empty
            // default and an id like "  " both count as logged out.
            get { return !string.IsNullOrWhiteSpace(UserId); }
        }

        public static int InstagramTimesRun
        {
            get { return AppSettings.GetValueOrDefault(InstagramTimesRunKey, TimesRunDefault); }
            set { AppSettings.AddOrUpdateValue(InstagramTimesRunKey, value); }
        }
        public static int FacebookTimesRun
        {
            get { return AppSettings.GetValueOrDefault(FacebookTimesRunKey, TimesRunDefault); }
            set { AppSettings.AddOrUpdateValue(FacebookTimesRunKey, value); }
        }
        public static int TimesRun
        {
            get { return AppSettings.GetValueOrDefault(TimesRunKey, TimesRunDefault); }
            set { AppSettings.AddOrUpdateValue(TimesRunKey, value); }
        }
        public static int VersionRun
        {
            // Defaults to 0, unlike the run counters, which default to 1.
            get { return AppSettings.GetValueOrDefault(VersionRunKey, 0); }
            set { AppSettings.AddOrUpdateValue(VersionRunKey, value); }
        }

        public static int TimesRunThreshold
        {
            // Returns 10 until a value is stored, and from then on returns the stored value.
            get { return AppSettings.GetValueOrDefault(TimesRunThresholdKey, TimesRunThresholdDefault); }
            set { AppSettings.AddOrUpdateValue(TimesRunThresholdKey, value); }
        }
    }
}
