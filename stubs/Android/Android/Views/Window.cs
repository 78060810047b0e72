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
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum SoftInput
    {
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
        /// <summary>
        /// Flags are dropped in this stub, so the window keeps no record of them; Android's
        /// Window.addFlags sets them on the window's layout attributes.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) { }
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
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
        /// <summary>
        /// Both alpha values are ignored here, since the animation ends at once; Android's
        /// AlphaAnimation keeps them and fades the view between them.
        /// </summary>
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }
}
