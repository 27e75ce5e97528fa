/*
 * The app's IMessage on Android: each message is shown as a toast, short or long.
 */
using Android.Widget;
using bridavel.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(MessageAndroid))]
namespace bridavel.Droid
{
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
