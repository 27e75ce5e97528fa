// Stand-in for DeviceOrientation.Forms.Plugin (Xam.Plugin.DeviceOrientation): the Android side records the
// orientation the activity is told about.
namespace DeviceOrientation.Forms.Plugin.Droid
{
    public static class DeviceOrientationImplementation
    {
        static global::Android.Content.Res.Orientation orientation = global::Android.Content.Res.Orientation.Portrait;

        public static void Init()
        {
        }

        /// <summary>The activity's configuration changed (it turned): keeps the new orientation.</summary>
        public static void NotifyOrientationChange(global::Android.Content.Res.Configuration newConfig)
        {
            if (newConfig != null) orientation = newConfig.Orientation;
        }
    }
}
