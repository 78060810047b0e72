// Stand-in for android.view.Window and its flags, and android.view.animation: the look of a window and
// animations change nothing on this host.
using System;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        ActionBar = 8,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    public class WindowManagerBadTokenException : Exception
    {
        public WindowManagerBadTokenException(string message) : base(message) { }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The host's screen (see Resources.DisplayMetrics).</summary>
    public class Display : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => this;

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            var m = Android.Content.Res.Resources.Instance.DisplayMetrics;
            outMetrics.Density = m.Density;
            outMetrics.DensityDpi = m.DensityDpi;
            outMetrics.ScaledDensity = m.ScaledDensity;
            outMetrics.WidthPixels = m.WidthPixels;
            outMetrics.HeightPixels = m.HeightPixels;
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) { }
        public void SetBackgroundDrawableResource(int resid) { }
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetStatusBarColor(Android.Graphics.Color color) { }
        public void SetLayout(int width, int height) { }
        public void SetGravity(GravityFlags gravity) { }
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        /// <summary>An animation ends at once here: its end event is posted to the UI thread.</summary>
        internal void RunOn(View view)
        {
            if (AnimationEnd != null) AndroidHost.UiThread.Post(() => AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this)));
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }
}
