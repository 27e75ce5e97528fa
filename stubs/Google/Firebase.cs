// Stands in for the Firebase core (Firebase: FirebaseOptions, FirebaseApp, FirebaseException), Analytics
// (Firebase.Analytics: events kept in memory), Instance ID (Firebase.Iid: one token for this device, kept in
// the app data folder; a new one goes to the app's token service) and Cloud Messaging (Firebase.Messaging: the service base class and the message).
using System;
using System.Collections.Generic;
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

        public string ApplicationId { get; private set; }
        public string ApiKey { get; private set; }
        public string DatabaseUrl { get; private set; }
        public string GcmSenderId { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly FirebaseOptions options = new FirebaseOptions();

            public Builder SetApplicationId(string applicationId) { options.ApplicationId = applicationId; return this; }
            public Builder SetApiKey(string apiKey) { options.ApiKey = apiKey; return this; }
            public Builder SetDatabaseUrl(string databaseUrl) { options.DatabaseUrl = databaseUrl; return this; }
            public Builder SetGcmSenderId(string gcmSenderId) { options.GcmSenderId = gcmSenderId; return this; }
            public FirebaseOptions Build() => options;
        }
    }

    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp instance;

        FirebaseApp(FirebaseOptions options) { Options = options; }

        public FirebaseOptions Options { get; }

        public static FirebaseApp Instance => instance;

        public static FirebaseApp InitializeApp(Android.Content.Context context, FirebaseOptions options) =>
            instance = new FirebaseApp(options);
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
        readonly List<string> events = new List<string>();

        FirebaseAnalytics() { }

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => instance;

        /// The names of the events logged in this run, oldest first.
        public IReadOnlyList<string> LoggedEvents
        {
            get { lock (events) return events.ToArray(); }
        }

        public void LogEvent(string name, Android.OS.Bundle parameters)
        {
            lock (events) events.Add(name);
        }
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
                    DeviceServices.WriteFile(file, token);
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

        /// A message as the device delivers it: a notification with title and body, and optional data.
        public RemoteMessage(string title, string body, IDictionary<string, string> data = null)
        {
            notification = new Notification(title, body);
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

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
