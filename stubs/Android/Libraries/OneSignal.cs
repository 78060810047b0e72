// Stand-in for OneSignal (a push service): there is no OneSignal here; the app's pushes come through Firebase
// Messaging (Firebase.cs).
namespace OneSignalSDK.Xamarin
{
    public sealed class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public void Initialize(string appId) { }
    }
}
