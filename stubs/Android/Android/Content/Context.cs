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
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ClipboardService = "clipboard";
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";
        public const string ConnectivityService = "connectivity";
        public const string WindowService = "window";

        public virtual string PackageName => Manifest.Package;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual ApplicationInfo ApplicationInfo => ApplicationInfo.Instance;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual Resources Resources => Resources.Instance;
        public virtual ContentResolver ContentResolver => null;

        public string GetString(int resId) => AppResources.String(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => string.Format(AppResources.String(resId), formatArgs);

        public string GetText(int resId) => AppResources.String(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(null, intent, -1, null);

        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent intent) => Phone.Current.StartService(intent);

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.Current.SystemService(this, name);

        public virtual void SendBroadcast(Intent intent) { }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            ClassName = type.FullName;
            Type = type;
        }

        public string ClassName { get; }
        internal Type Type { get; }
    }

    public abstract class ContentResolver : Java.Lang.Object { }
}
