// Stand-in for MR.Gestures: the code uses its StackLayout (a Forms StackLayout that can take gestures; the code
// attaches none) and sets the Android licence key.
namespace MR.Gestures
{
    public class StackLayout : Xamarin.Forms.StackLayout
    {
    }
}

namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}
