/*
 * Shows each incoming Firebase Cloud Messaging notification as a system notification that opens
 * MainActivity when tapped.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;


using Android.Media;
using Android.Support.V4.App;
using System.Threading.Tasks;
using static System.Threading.Tasks.Task;
using Java.IO;
using System.Net.Http;
using bridavel;

namespace bridavel.Droid
{
    [Service, IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // Only the notification body is used; the title is fixed in SendNotification. A message
            // with no notification part (data only) shows nothing.
            var notification = message.GetNotification();
            if (notification != null)
                SendNotification(notification.Body);
        }

        void SendNotification(string body)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop removes any activities above an existing MainActivity, so the tap does not
            // stack a second copy above them.
            intent.AddFlags(ActivityFlags.ClearTop);
            // OneShot lets this pending intent be sent only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            var notificationBuilder = new NotificationCompat.Builder(this)
                            .SetSmallIcon(Resource.Drawable.smallheader)
                            .SetContentTitle("ZennoVex")
                            .SetContentText(body)
                            .SetAutoCancel(true)
                            .SetSound(defaultSoundUri)
                            .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);

            // Every notification uses id 0, so a new message replaces the one still shown instead
            // of adding another.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }

}
