// Stand-in for AndroidX Core's ContextCompat: colours from the app's values, drawables as placeholders.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidHost;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Color GetColor(Context context, int id) =>
            Color.ParseColor(AppResources.Value(id)?.Value.Trim() ?? throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x")));

        public static Drawable GetDrawable(Context context, int id) => new Drawable();
    }
}
