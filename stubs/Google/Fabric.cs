// Stands in for Fabric and Crashlytics crash reporting (IO.Fabric.Sdk.Android, Com.Crashlytics.Android):
// starting kits and giving the user identifier do nothing; no report leaves the device.
namespace IO.Fabric.Sdk.Android
{
    public abstract class Kit : Java.Lang.Object
    {
    }

    public static class Fabric
    {
        public static void With(global::Android.Content.Context context, params Kit[] kitsToStart) { }
    }
}

namespace Com.Crashlytics.Android
{
    public class Crashlytics : IO.Fabric.Sdk.Android.Kit
    {
        public static void SetUserIdentifier(string identifier) { }
    }
}
