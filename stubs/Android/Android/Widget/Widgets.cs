// Stand-in for the plain android.widget views: layouts, images, progress bars and Toast.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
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
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }

        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int subject) { }
        }

        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public enum LayoutRules
    {
        Below = 3,
        AlignParentBottom = 12,
        CenterInParent = 13,
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void FullScroll(FocusSearchDirection direction) { }
        public void SmoothScrollTo(int x, int y) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            CenterCrop,
            FitCenter,
            FitXY,
        }

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>What the image shows: a resource name or an image address (no image is drawn here).</summary>
        public string Source { get; set; }

        public void SetImageResource(int resId) => Source = AppResources.Name(resId) ?? resId.ToString();
        public void SetImageBitmap(Bitmap bm) => Source = "bitmap";
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Source = drawable == null ? null : "drawable";
        public void SetImageURI(Android.Net.Uri uri) => Source = uri?.ToString();
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetScaleType(ScaleType scaleType) { }

        internal override void OnInflate(Dictionary<string, string> attributes)
        {
            if (attributes.TryGetValue("src", out var src)) Source = src.Substring(src.IndexOf('/') + 1);
        }

        internal override string Describe() => Source == null ? null : "<" + Source + ">";
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : this(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Indeterminate { get; set; } = true;
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A short message: the host shows it on the next screen it prints.</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(string text) { Text = text; }

        public string Text { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(AppResources.String(resId));

        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(text?.ToString());

        public void SetText(string text) => Text = text;

        public void Show() => UiThread.Run(() => Phone.Current.ShowToast(Text));

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
    }
}
