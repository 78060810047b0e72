// Stand-in for android.content.pm and android.content.res: the package's facts come from
// src/AndroidManifest.xml (AndroidHost.Manifest), the resources from the app's Resources/ folder.
using AndroidHost;

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode => VersionCode;
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new ApplicationInfo();

        public string PackageName => Manifest.Package;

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

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Manifest.Package) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = Manifest.VersionName, VersionCode = Manifest.VersionCode };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);

        /// <summary>The intent that starts the package's launcher activity, null when it has none.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var launcher = packageName == Manifest.Package ? Phone.Current.LauncherActivity : null;
            if (launcher == null) return null;
            return new Intent(Android.App.Application.Context, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
        }
    }

    [System.Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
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

        public string GetString(int id) => AppResources.String(id);

        public string[] GetStringArray(int id) => AppResources.StringArray(id);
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
