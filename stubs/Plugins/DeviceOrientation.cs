// Stand-in for DeviceOrientation.Forms.Plugin (Xam.Plugin.DeviceOrientation): the Android side is told when
// the activity turns; nothing on the device reads the orientation.
namespace DeviceOrientation.Forms.Plugin.Droid
{
    public static class DeviceOrientationImplementation
    {
        public static void Init()
        {
        }

        /// <summary>The activity's configuration changed (it turned).</summary>
        public static void NotifyOrientationChange(global::Android.Content.Res.Configuration newConfig)
        {
        }
    }
}
