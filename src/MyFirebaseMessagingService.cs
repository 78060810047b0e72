/*
 * Firebase messaging service that Android starts for MESSAGING_EVENT intents. OnMessageReceived
 * reads the text from the data payload, trying the keys message, default and body in that order,
 * and shows it in a notification titled with the app's label. OnNewToken logs each new token and
 * registers it through SNSUtils.
 */
using System;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Graphics;

using RaltaTor.Helpers;

using Firebase.Messaging;

namespace RaltaTor
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage message)
        {

            // Stays null when the data has none of the three keys, and it is passed on to the
            // notification all the same.
            string messageBody = null;

            if (message.Data.ContainsKey("message"))
            {
                messageBody = message.Data["message"];
            }
            else if (message.Data.ContainsKey("default"))
            {
                messageBody = message.Data["default"];
            }
            else if (message.Data.ContainsKey("body"))
            {
                messageBody = message.Data["body"];
            }
            AndroidUtils.ShowNotification(this, ApplicationInfo.LoadLabel(PackageManager), messageBody);

        }


        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            // A registration error is caught and logged, so it does not escape the token callback.
            try
            {
                Log.Debug(TAG, "Refreshed token: " + token);

                SNSUtils.RegisterDevice(this.Application, token);
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Error on refreshing token: " + e.Message);
            }
        }
    }

}
