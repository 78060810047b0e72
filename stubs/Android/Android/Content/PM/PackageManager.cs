// Stand-in for android.content.pm and android.content.res: the package's facts come from
// src/AndroidManifest.xml (AndroidHost.Manifest), the resources from the app's Resources/ folder.
using AndroidHost;

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new ApplicationInfo();

        public string LoadLabel(PackageManager pm) => AppResources.Text(Manifest.Label);

        public int Icon => AppResources.Reference(Manifest.Icon);
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : System.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>
        /// Only the app's own package is known here, so any other name throws, even one that
        /// Android would find installed; the flags are ignored.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Manifest.Package) throw new NameNotFoundException(packageName);
            return new PackageInfo { VersionName = Manifest.VersionName };
        }

        /// <summary>The intent that starts the package's launcher activity, null when it has none.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var launcher = packageName == Manifest.Package ? Phone.Current.LauncherActivity : null;
            if (launcher == null) return null;
            return new Intent(Android.App.Application.Context, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
        }
    }
}

namespace Android.Content.Res
{
    using Android.Util;

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The host's screen: 360 x 640 dp at density 2 (xhdpi).</summary>
        public float Density { get; set; } = 2f;
        public int DensityDpi { get; set; } = 320;
        public float ScaledDensity { get; set; } = 2f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }
}
