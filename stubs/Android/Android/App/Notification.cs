// Stand-in for android.app's notifications: NotificationManager posts them to the host, which shows them on the
// screen until tapped (AndroidHost.Phone.Notification); a PendingIntent keeps the activity that a tap starts.
using System;
using Android.Content;
using AndroidHost;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Only the id is kept; the name and importance are dropped here, while Android's channel
        /// keeps both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }

        public string Id { get; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Phone.Current.CreateNotificationChannel(channel.Id);

        public void Notify(int id, Notification notification) => Phone.Current.PostNotification(id, notification);
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) { Intent = intent; }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            if ((flags & (PendingIntentFlags.Immutable | PendingIntentFlags.Mutable)) == 0)
                throw new ArgumentException(Manifest.Package + ": Targeting S+ (version 31 and above) requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified when creating a PendingIntent.");
            return new PendingIntent(intent == null ? null : new Intent(intent));
        }
    }

    public sealed class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; private set; }
        internal string Title { get; private set; }
        internal string Text { get; private set; }
        internal bool AutoCancel { get; private set; }
        internal PendingIntent ContentIntent { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            /// <summary>
            /// The icon is dropped in this stub, so a missing small icon goes unnoticed; Android
            /// refuses to post a notification without a valid one.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }
}
