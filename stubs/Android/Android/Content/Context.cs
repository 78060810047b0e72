// Stand-in for android.content.Context and its wrappers. A context's services come from the host.
using System;
using Android.Content.PM;
using Android.Content.Res;
using AndroidHost;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ClipboardService = "clipboard";
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual string PackageName => Manifest.Package;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual ApplicationInfo ApplicationInfo => ApplicationInfo.Instance;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual Resources Resources => Resources.Instance;

        public string GetString(int resId) => AppResources.String(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(null, intent, -1, null);

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.Current.SystemService(this, name);
    }

    public class ContextWrapper : Context { }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            // The class name here is the .NET type's full name; in Xamarin.Android it is the Java
            // name the type is registered under.
            ClassName = type.FullName;
            Type = type;
        }

        public string ClassName { get; }
        internal Type Type { get; }
    }
}
