// Stands in for Fabric and Crashlytics crash reporting (IO.Fabric.Sdk.Android, Com.Crashlytics.Android):
// the kits started and the user identifier given are kept; no report leaves the device.
using System.Collections.Generic;

namespace IO.Fabric.Sdk.Android
{
    public abstract class Kit : Java.Lang.Object
    {
    }

    public static class Fabric
    {
        static readonly List<Kit> kits = new List<Kit>();

        public static IReadOnlyList<Kit> Kits => kits;

        public static void With(global::Android.Content.Context context, params Kit[] kitsToStart) => kits.AddRange(kitsToStart);
    }
}

namespace Com.Crashlytics.Android
{
    public class Crashlytics : IO.Fabric.Sdk.Android.Kit
    {
        /// The user that crash reports would be tagged with.
        public static string UserIdentifier { get; private set; }

        public static void SetUserIdentifier(string identifier) => UserIdentifier = identifier;
    }
}
