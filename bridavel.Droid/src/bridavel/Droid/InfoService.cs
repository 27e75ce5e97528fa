/*
 * The app's IInfoService on Android: the package name, the app version (from the app's assembly),
 * the screen size in device-independent units, and the store review, Facebook and Instagram pages,
 * opened with the phone's launcher.
 */
using System;
using Android.App;
using bridavel.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(InfoService))]
namespace bridavel.Droid
{
    public class InfoService : IInfoService
    {
        Version AppVersion
        {
            // Comes from the app assembly's version, for example 2.5.3.0.
            get { return typeof(InfoService).Assembly.GetName().Version; }
        }

        public string PackageName
        {
            get { return Android.App.Application.Context.PackageName; }
        }

        public string AppVersionName
        {
            get { return AppVersion.ToString(3); }
        }

        public string AppVersionCode
        {
            get { return AppVersionCodeNumber.ToString(); }
        }

        public int AppVersionCodeNumber
        {
            // Packs the version into one number, with two decimal places each for Minor and Build.
            // For 2.5.3 this is 2*10000 + 5*100 + 3 = 20503.
            get { return AppVersion.Major * 10000 + AppVersion.Minor * 100 + AppVersion.Build; }
        }

        public double DeviceScreenWidth
        {
            get
            {
                var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
                // Pixels divided by density gives device-independent units, so 1080 pixels at
                // density 2.625 is about 411.4. Density is a float, so the division keeps the
                // fraction.
                return metrics.WidthPixels / metrics.Density;
            }
        }

        public double DeviceScreenHeight
        {
            get
            {
                var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
                return metrics.HeightPixels / metrics.Density;
            }
        }

        public bool checkSystemVersionIOS103
        {
            get { return false; }
        }

        /// <summary>
        /// This method is async void, so callers cannot await the launch or catch its failures. The
        /// store listing address is built from PackageName.
        /// </summary>
        public async void showNativeReview()
        {
            await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=" + PackageName));
        }

        public async void OpenFaceBook()
        {
            await Launcher.OpenAsync(new Uri("https://www.facebook.com/zennovex"));
        }

        public async void OpenInstagram()
        {
            await Launcher.OpenAsync(new Uri("https://www.instagram.com/zennovex"));
        }
    }
}
