using Android.App;
using Firebase;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace RaltaTor.Helpers
{
    public static class CrashAnalyticsPush
    {
        static bool started;

        /// <summary>
        /// Starts App Center with Analytics and Crashes; every activity calls it, only the first call starts.
        /// </summary>
        public static void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            AppCenter.Start(Application.Context.GetString(Resource.String.appcenter_secret), typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Starts Firebase, which hands MyFirebaseMessagingService the device's token (OnNewToken) the first time.
        /// </summary>
        public static void StartPushNotificationService(Activity activity)
        {
            FirebaseApp.InitializeApp(activity);
        }
    }
}
