// Stand-in for android.graphics and android.util's Log and TypedValue: colours are kept as values;
// nothing is drawn on this host.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }

        public int ToArgb { get; }

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha << 24) | (red << 16) | (green << 8) | blue);

        public static Color ParseColor(string colorString)
        {
            // Android also accepts colour names such as "red"; this stub reads only #RRGGBB and
            // #AARRGGBB, and bad hex digits give a FormatException from uint.Parse.
            if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9))
                throw new ArgumentException("Unknown color");
            uint v = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            if (colorString.Length == 7) v |= 0xff000000;
            return new Color(unchecked((int)v));
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));

        public override string ToString() => "#" + ToArgb.ToString("x8");
    }

    [Flags]
    public enum PaintFlags
    {
        StrikeThruText = 16,
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Multiply = 13,
        }
    }

    public class ColorFilter : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
    }

    /// <summary>android.util.Log: written to standard error.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            // Android's Log returns the number of bytes written; this stub always gives 0.
            return 0;
        }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}
