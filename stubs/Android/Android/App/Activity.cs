// Stand-in for android.app.Activity, Application, Service and the attributes that declare them. The host
// (AndroidHost.Phone) creates them and runs their lifecycle as a phone does.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : ContextWrapper
    {
        /// <summary>The running app's context (set by the host when the app's process starts).</summary>
        public static Context Context { get; internal set; }

        /// <summary>The UI thread's context: work posted here runs on the UI thread.</summary>
        public static SynchronizationContext SynchronizationContext => UiThread.Context;

        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        internal enum State { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal State state;
        internal Activity resultTo;
        internal object resultRequester;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal readonly List<(object requester, int requestCode, Result resultCode, Intent data)> pendingResults = new List<(object, int, Result, Intent)>();
        internal readonly FrameLayout content;
        string title;

        public Activity()
        {
            content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
        }

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new Display();
        public Application Application => Phone.Current.Application;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => state == State.Destroyed;
        public View CurrentFocus => content.FindFocus();

        public string Title
        {
            get => title ?? AppResources.Text(Manifest.Label);
            set => title = value;
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => state = State.Created;
        /// <summary>
        /// Nothing here checks that an override calls base, unlike Android, which throws
        /// SuperNotCalledException; an override that skips base leaves state unchanged, and
        /// IsDestroyed reads that state.
        /// </summary>
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) { }
        /// <summary>
        /// Empty here, whereas Android's default implementation of this overload passes on to
        /// OnCreate(Bundle); in this stub, an override that calls base does not reach
        /// OnCreate(Bundle).
        /// </summary>
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() => state = State.Started;
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => state = State.Resumed;
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() => state = State.Paused;
        protected virtual void OnStop() => state = State.Stopped;
        protected virtual void OnDestroy() => state = State.Destroyed;
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        // The host drives the lifecycle through these.
        internal void PerformCreate(Bundle state) { OnCreate(state); LifecycleChanged(); }
        internal void PerformPostCreate(Bundle state) => OnPostCreate(state);
        internal void PerformStart() { OnStart(); LifecycleChanged(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { OnResume(); OnPostResume(); LifecycleChanged(); }
        internal void PerformPause() { OnPause(); LifecycleChanged(); }
        internal void PerformStop() { OnStop(); LifecycleChanged(); }
        internal void PerformDestroy() { OnDestroy(); LifecycleChanged(); }

        /// <summary>After each lifecycle step (FragmentActivity moves its fragments along).</summary>
        internal virtual void LifecycleChanged() { }
        internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        /// <summary>A result for this activity: to itself, or (in FragmentActivity) to the fragment that asked.</summary>
        internal virtual void DispatchActivityResult(object requester, int requestCode, Result resultCode, Intent data) =>
            OnActivityResult(requestCode, resultCode, data);

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public virtual void SetContentView(View view)
        {
            content.RemoveAllViews();
            content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => content.FindViewById<T>(id);

        public View FindViewById(int id) => content.FindViewById(id);

        public override void StartActivity(Intent intent) => Phone.Current.StartActivity(this, intent, -1, null);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.Current.StartActivity(this, intent, requestCode, null);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public virtual void Finish() => Phone.Current.Finish(this);

        public void FinishAffinity() => Phone.Current.FinishAffinity();
    }

    public class Service : ContextWrapper
    {
        public Application Application => Phone.Current.Application;
        public virtual void OnCreate() { }
    }
}
