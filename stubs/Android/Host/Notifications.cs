// Host: the phone's notifications (posted by the app, shown on the screen until tapped) and what reaches the app
// from outside its screens: a push message to its messaging service, a tap on a notification or on a tab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using BottomNavigationBar;
using Firebase.Messaging;

namespace AndroidHost
{
    public sealed partial class Phone
    {
        const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        readonly HashSet<string> channels = new HashSet<string>();
        readonly List<(int id, Notification notification)> notifications = new List<(int, Notification)>();

        /// <summary>Delivers a push message with those data fields to the app's messaging service.</summary>
        public void Push(IDictionary<string, string> data) => Command(() =>
        {
            if (MessagingServiceType == null) throw new HostException("the app has no messaging service");
            DeliverToMessagingService(service => service.OnMessageReceived(new RemoteMessage(data)));
        });

        /// <summary>Taps notification n (from 0, as the screen lists them): its activity starts in a new task.</summary>
        public void Notification(int n) => Command(() =>
        {
            if (n < 0 || n >= notifications.Count) throw new HostException("there is no notification " + n);
            var notification = notifications[n].notification;
            var intent = notification.ContentIntent?.Intent ?? throw new HostException("notification " + n + " opens nothing");
            if (notification.AutoCancel) notifications.RemoveAt(n);
            outside = null;
            StartActivity(Application, new Intent(intent).AddFlags(ActivityFlags.NewTask), -1, null);
        });

        /// <summary>Taps tab n (from 0) of the bottom bar on the screen.</summary>
        public void Tab(int n) => Command(() =>
        {
            var bar = outside == null ? Top?.content.Descendants().OfType<BottomBar>().FirstOrDefault(b => b.IsShown) : null;
            Modal(bar ?? throw new HostException("no bottom bar is showing"), "the bottom bar");
            bar.TapTab(n);
        });

        /// <summary>The app's service that takes FCM's messages (its intent filter names the messaging event).</summary>
        Type MessagingServiceType => App.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)));

        /// <summary>Runs work on the app's messaging service (started if needed) off the UI thread, as FCM does.</summary>
        internal void DeliverToMessagingService(Action<FirebaseMessagingService> work) => UiThread.Run(() =>
        {
            if (MessagingServiceType == null) return;
            var service = (FirebaseMessagingService)RunService(MessagingServiceType);
            Task.Run(() =>
            {
                try
                {
                    work(service);
                }
                catch (Exception e)
                {
                    UiThread.Post(() => ExceptionDispatchInfo.Throw(e));
                }
            });
        });

        /// <summary>The running instance of a service of the app, created now when it isn't running.</summary>
        Service RunService(Type type)
        {
            if (!services.TryGetValue(type, out var service))
            {
                services[type] = service = (Service)Activator.CreateInstance(type);
                service.OnCreate();
            }
            return service;
        }

        internal void CreateNotificationChannel(string id) => UiThread.Run(() => channels.Add(id));

        /// <summary>Shows a notification (replacing the app's one with that id); one for a channel never created is dropped, as on Android 8+.</summary>
        internal void PostNotification(int id, Notification notification) => UiThread.Run(() =>
        {
            if (!channels.Contains(notification.ChannelId))
            {
                Console.Error.WriteLine("E/NotificationService: No Channel found for pkg=" + Manifest.Package + ", channelId=" + notification.ChannelId);
                return;
            }
            int at = notifications.FindIndex(p => p.id == id);
            if (at >= 0) notifications[at] = (id, notification);
            else notifications.Add((id, notification));
        });

        IEnumerable<string> NotificationLines() => notifications.Select((p, i) =>
            "notification " + i + ": " + p.notification.Title + (p.notification.Text != null ? " — " + p.notification.Text : ""));
    }
}
