// Stand-in for android.os.Build: the Android version the host behaves as.
namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The host behaves as Android 13 (API 33).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }
}
