// Stands in for the Firebase core (Firebase: FirebaseOptions, FirebaseException), Analytics
// (Firebase.Analytics: logged events are dropped), Instance ID (Firebase.Iid: one token for this device, kept in
// the app data folder; a new one goes to the app's token service) and Cloud Messaging (Firebase.Messaging: the service base class and the message).
using System;
using System.IO;
using System.Linq;
using Google.Services;

namespace Firebase
{
    public class FirebaseException : Java.Lang.Exception
    {
        public FirebaseException(string message) : base(message) { }
    }

    public sealed class FirebaseOptions : Java.Lang.Object
    {
        FirebaseOptions() { }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetApplicationId(string applicationId) => this;
            public Builder SetApiKey(string apiKey) => this;
            public Builder SetDatabaseUrl(string databaseUrl) => this;
            public Builder SetGcmSenderId(string gcmSenderId) => this;
            public FirebaseOptions Build() => new FirebaseOptions();
        }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        FirebaseAnalytics() { }

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => instance;

        public void LogEvent(string name, Android.OS.Bundle parameters) { }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        static readonly FirebaseInstanceId instance = new FirebaseInstanceId();

        public static FirebaseInstanceId Instance => instance;

        /// This device's token, made once and kept in the app data folder.
        public string Token
        {
            get
            {
                lock (instance)
                {
                    var file = DeviceServices.DataFile("instance-id.txt");
                    if (File.Exists(file)) return File.ReadAllText(file).Trim();
                    var token = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
                    AndroidStandIn.Host.WriteFile(file, token);
                    TellTokenService();
                    return token;
                }
            }
        }

        /// A new token: Android starts the app's token service (its [Service] deriving from FirebaseInstanceIdService) and calls OnTokenRefresh on a worker thread.
        static void TellTokenService()
        {
            var service = AndroidStandIn.Host.FindService(typeof(FirebaseInstanceIdService));
            if (service != null) AndroidStandIn.Host.RunService<FirebaseInstanceIdService>(service, s => s.OnTokenRefresh());
        }
    }

    /// Base of the app's token service; OnTokenRefresh is called when the device's token changes.
    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    /// Base of the app's messaging service; the device calls OnMessageReceived for each push message.
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        /// A message as the device delivers it: a notification with title and body.
        public RemoteMessage(string title, string body)
        {
            notification = new Notification(title, body);
        }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}
