using System;
using Android.Content;
using Android.Util;

namespace RaltaTor.Helpers
{
    /// <summary>
    /// Sizes for views built in code: dp to pixels by the display's density, and the app's text sizes
    /// (in sp, what TextView.TextSize takes).
    /// </summary>
    public class DipConverter
    {
        private Context context;

        public DipConverter(Context context)
        {
            this.context = context;
        }

        public int Get(int dp)
        {
            return (int)Math.Round(TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics));
        }

        public double GetDefaultTextSize(string size)
        {
            switch (size)
            {
                case "small":
                    return 12;
                case "large":
                    return 18;
                default:
                    return 14;
            }
        }
    }
}
