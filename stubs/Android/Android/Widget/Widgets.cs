// Stand-in for the plain android.widget views: layouts, images, progress bars and Toast.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public LinearLayout(Context context) : base(context) { }

        internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);

        public Orientation Orientation { get; set; }

        internal override void OnInflate(Dictionary<string, string> attributes)
        {
            if (attributes.TryGetValue("orientation", out var o)) Orientation = o == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public FrameLayout(Context context) : base(context) { }

        internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public RelativeLayout(Context context) : base(context) { }

        internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>What the image shows: a resource name or an image address (no image is drawn here).</summary>
        public string Source { get; set; }

        public void SetImageResource(int resId) => Source = AppResources.Name(resId) ?? resId.ToString();
        /// <summary>
        /// The color is ignored and nothing is tinted here, while Android's ImageView applies the
        /// filter to its drawable.
        /// </summary>
        public void SetColorFilter(Color color) { }
        public void ClearColorFilter() { }

        internal override void OnInflate(Dictionary<string, string> attributes)
        {
            if (attributes.TryGetValue("src", out var src)) Source = src.Substring(src.IndexOf('/') + 1);
        }

        internal override string Describe() => Source == null ? null : "<" + Source + ">";
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public enum ToastLength
    {
        /// <summary>
        /// Only Short exists in this stub; Android's ToastLength also has Long.
        /// </summary>
        Short = 0,
    }

    /// <summary>A short message: the host shows it on the next screen it prints.</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(string text) { Text = text; }

        public string Text { get; private set; }

        /// <summary>
        /// The duration is ignored here; Android shows the toast for a short or long time according
        /// to it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => UiThread.Run(() => Phone.Current.ShowToast(Text));
    }
}
