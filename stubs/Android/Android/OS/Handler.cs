// Stand-in for android.os.Looper and Handler: work handed to the main looper runs on the host's UI thread.
using System;
using AndroidHost;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }

        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => UiThread.IsCurrent ? MainLooper : null;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }

        public bool Post(Action action) { UiThread.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable r) { UiThread.Post(r.Run); return true; }
        public bool PostDelayed(Action action, long delayMillis) { UiThread.PostDelayed(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) { UiThread.PostDelayed(r.Run, delayMillis); return true; }
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The host behaves as Android 13 (API 33).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }
}
