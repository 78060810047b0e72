/*
 * Small Android helpers: one closes a progress dialog only when it is showing, and one posts
 * notifications on a single channel. The static notificationId counter is shared by every
 * ShowNotification call. It serves as both the PendingIntent request code and the notification id.
 */
using Android.App;
using Android.Content;

namespace RaltaTor.Helpers
{
    public static class AndroidUtils
    {
        const string CHANNEL_ID = "raltator_notificacoes";
        /// <summary>
        /// Starts at 0 in each process and goes up by one for each notification posted.
        /// </summary>
        static int notificationId;

        public static void dismissProgressDialog(ProgressDialog progressDialog)
        {
            // A null dialog, or one that is already hidden, is left alone.
            if (progressDialog != null && progressDialog.IsShowing)
            {
                progressDialog.Dismiss();
            }
        }

        /// <summary>
        /// Posts a notification that opens the launcher activity (SplashActivity) when tapped; each call
        /// gets its own id, so one notification doesn't replace another.
        /// </summary>
        public static void ShowNotification(Context context, string title, string body)
        {
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Runs on every call; creating a channel that already exists with this id leaves it
            // unchanged.
            notificationManager.CreateNotificationChannel(new NotificationChannel(CHANNEL_ID, "Notificações", NotificationImportance.Default));

            var intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            // A different request code on each call keeps each notification's PendingIntent
            // separate; OneShot lets it be used only once.
            var pendingIntent = PendingIntent.GetActivity(context, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var notification = new Notification.Builder(context, CHANNEL_ID)
                .SetSmallIcon(context.ApplicationInfo.Icon)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();
            // Post-increment: the first notification gets id 0 and the next gets 1.
            notificationManager.Notify(notificationId++, notification);
        }
    }
}
