// Stand-in for Firebase Cloud Messaging (Google's push service): InitializeApp hands the app's messaging
// service a token the first time, as FCM does (the token is kept in the app's data folder); the host delivers
// push messages to it (AndroidHost.Phone.Push).
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidHost;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        public static void InitializeApp(Context context)
        {
            var prefs = context.GetSharedPreferences("com.google.firebase.messaging", FileCreationMode.Private);
            if (prefs.GetString("token", null) != null) return;
            string token = Guid.NewGuid().ToString("N").Substring(0, 11) + ":APA91b" + Guid.NewGuid().ToString("N");
            prefs.Edit().PutString("token", token).Commit();
            Phone.Current.DeliverToMessagingService(service => service.OnNewToken(token));
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data) { Data = new Dictionary<string, string>(data); }

        public IDictionary<string, string> Data { get; }
    }
}
