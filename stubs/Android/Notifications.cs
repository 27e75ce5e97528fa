// Stand-in for Android's notifications (Mono.Android: PendingIntent, Notification, NotificationManager,
// RingtoneManager; Android.Support.V4.App.NotificationCompat): a notification posted is kept in the
// status bar list that the stand-in device shows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Android.Content.Context context, Android.Content.Intent intent, PendingIntentFlags flags) { Context = context; Intent = intent; Flags = flags; }
        public Android.Content.Context Context { get; }
        public Android.Content.Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        bool sent;
        /// <summary>
        /// The request code is ignored and each call makes a new PendingIntent; on Android, a call
        /// that matches an existing pending intent gets that one back, and with NoCreate it gives
        /// null when none exists.
        /// </summary>
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, flags);

        /// <summary>Starts the activity; a one-shot intent starts it once only.</summary>
        public void Send()
        {
            // A repeated Send of a one-shot intent silently does nothing here; on Android a
            // one-shot pending intent is canceled by its first send, and sending it again throws
            // PendingIntent.CanceledException.
            if (sent && Flags.HasFlag(PendingIntentFlags.OneShot)) return;
            sent = true;
            AndroidStandIn.Host.StartActivity(Context, Intent, null);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public int SmallIcon { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public override string ToString() => (Title + ": " + Text).Trim();
    }

    /// <summary>The status bar: notifications by id, newest last.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly List<KeyValuePair<int, Notification>> shown = new List<KeyValuePair<int, Notification>>();

        public static NotificationManager FromContext(Android.Content.Context context) => Instance;

        public void Notify(int id, Notification notification)
        {
            lock (shown)
            {
                shown.RemoveAll(p => p.Key == id);
                shown.Add(new KeyValuePair<int, Notification>(id, notification));
            }
        }

        /// <summary>The notifications in the status bar.</summary>
        public IList<Notification> Active { get { lock (shown) return shown.Select(p => p.Value).ToList(); } }

        /// <summary>What a tap on a notification does: opens its content intent and, when auto-cancel, removes it.</summary>
        public void Tap(Notification notification)
        {
            if (notification.AutoCancel) lock (shown) shown.RemoveAll(p => p.Value == notification);
            notification.ContentIntent?.Send();
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        sealed class StringUri : Uri { readonly string s; public StringUri(string s) { this.s = s; } public override string ToString() => s; }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>Present so that `using Android.Net.Wifi;` resolves; no member of it is called.</summary>
    public class WifiManager : Java.Lang.Object { }
}

namespace Android.Telephony
{
    /// <summary>Present so that `using Android.Telephony;` resolves; no member of it is called.</summary>
    public class TelephonyManager : Java.Lang.Object { }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification n = new Android.App.Notification();
            public Builder(Android.Content.Context context) { }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// Build hands back the single Notification this builder fills, so setters called after
            /// Build change notifications already built; Android's builder makes a new Notification
            /// on each Build.
            /// </summary>
            public Android.App.Notification Build() => n;
        }
    }
}
