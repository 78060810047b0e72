// Host: the part of the phone that runs the app. It starts activities and runs their lifecycle, keeps the
// task's back stack, the dialogs and toasts on the screen, and takes a user's taps and typing. The Launcher
// and the tests drive the app through it, one command at a time, each followed by running the UI thread
// until the app is quiet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using WindowManagerBadTokenException = Android.Views.WindowManagerBadTokenException;

namespace AndroidHost
{
    /// <summary>A command that can't be carried out on the current screen (no such view, disabled ...).</summary>
    public class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }

    public sealed partial class Phone
    {
        readonly List<Activity> stack = new List<Activity>();
        readonly List<(Dialog dialog, Activity owner)> dialogs = new List<(Dialog, Activity)>();
        readonly List<string> toasts = new List<string>();
        readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        readonly ClipboardManager clipboard = new ClipboardManager();
        readonly Android.Views.InputMethods.InputMethodManager keyboard = new Android.Views.InputMethods.InputMethodManager();
        string outside;
        Intent root;

        /// <summary>The phone the app runs on (one at a time).</summary>
        public static Phone Current { get; private set; }

        /// <summary>The app's data folder: SharedPreferences and Environment.SpecialFolder.Personal live here.</summary>
        public static string DataFolder { get; private set; } = Path.Combine(Path.GetTempPath(), "android-data");

        public Assembly App { get; }

        public Application Application { get; }

        /// <summary>
        /// Starts the app's process: its resources, its data folder (created when missing) and its Application.
        /// </summary>
        public Phone(Assembly app, string dataFolder)
        {
            App = app;
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            // Environment.SpecialFolder.Personal resolves to this folder, as the app's files folder on a phone.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataFolder);
            Current = this;
            UiThread.Clear();
            UiThread.Attach();
            AppResources.Load(app);
            Type appType = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            Application = appType == null ? new Application() : (Application)Activator.CreateInstance(appType);
            Application.Context = Application;
            Application.OnCreate();
        }

        /// <summary>The activity the app declares with [Activity(MainLauncher = true)], or null.</summary>
        public Type LauncherActivity => App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        public Activity Top => stack.LastOrDefault(a => !a.IsFinishing);

        IEnumerable<Dialog> VisibleDialogs => dialogs.Where(d => d.owner == Top && outside == null).Select(d => d.dialog);

        // ---- commands (the Launcher's and the tests') ----

        /// <summary>Starts the launcher activity as the icon or a link does: a new task, with those extras.</summary>
        public void Start(IDictionary<string, string> extras = null)
        {
            Command(() =>
            {
                Type launcher = LauncherActivity ?? throw new HostException("no launcher activity ([Activity(MainLauncher = true)]) is in the build yet");
                var intent = new Intent(Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                foreach (var kv in extras ?? new Dictionary<string, string>())
                {
                    if (bool.TryParse(kv.Value, out bool b)) intent.PutExtra(kv.Key, b);
                    else if (int.TryParse(kv.Value, out int i)) intent.PutExtra(kv.Key, i);
                    else intent.PutExtra(kv.Key, kv.Value);
                }
                outside = null;
                StartActivity(Application, intent, -1, null);
            });
        }

        /// <summary>Sets the text of a field as a user types it, one character at a time (empty text clears it).</summary>
        public void Type(string id, string text) => Command(() => Find(id).TypeText(text ?? ""));

        /// <summary>Presses the keyboard's action key in that field.</summary>
        public void Done(string id) => Command(() =>
        {
            var view = Find(id);
            var fields = view.Descendants().OfType<EditText>().Where(f => f.IsShown).ToList();
            if (!(view is TextView field) && (field = fields.Count == 1 ? fields[0] : null) == null) throw new HostException(id + " takes no typing");
            field.RequestFocus();
            field.OnEditorAction(field.ImeOptions == Android.Views.InputMethods.ImeAction.Unspecified ? Android.Views.InputMethods.ImeAction.Done : field.ImeOptions);
        });

        /// <summary>Taps a view (the n-th visible one with that id); a tap on a part of a row or button reaches it.</summary>
        public void Click(string id, int index = 0) => Command(() => Tap(Find(id, index)));

        /// <summary>Taps row n of a list, spinner or recycler view.</summary>
        public void Item(string id, int row) => Command(() => Find(id).TapItem(row));

        /// <summary>Brings a list to its end.</summary>
        public void Scroll(string id) => Command(() => Find(id).ScrollToEnd());

        /// <summary>Taps the button (or entry) with that text on the dialog on top.</summary>
        public void Dialog(string text) => Command(() =>
        {
            var top = VisibleDialogs.LastOrDefault() ?? throw new HostException("no dialog is showing");
            if (!top.Tap(text)) throw new HostException("the dialog has no \"" + text + "\"");
        });

        /// <summary>The phone's back key.</summary>
        public void Back() => Command(() =>
        {
            var top = VisibleDialogs.LastOrDefault();
            if (top != null)
            {
                if (top.Cancelable) top.Cancel();
                return;
            }
            if (outside != null)
            {
                outside = null;
                ResumeTop();
                return;
            }
            Top?.OnBackPressed();
        });

        /// <summary>Runs the UI thread until the app is quiet.</summary>
        public void RunUntilQuiet()
        {
            if (!UiThread.RunUntilQuiet()) Console.Error.WriteLine("(the app did not become quiet)");
        }

        void Command(Action action)
        {
            toasts.Clear();
            UiThread.Crashes.Clear();
            UiThread.Attach();
            UiThread.Execute(action);
            RunUntilQuiet();
        }

        View Find(string id, int index = 0)
        {
            int value = AppResources.Id("Id", id);
            if (value == 0) throw new HostException("the app has no view id " + id);
            IEnumerable<View> roots = VisibleDialogs.Reverse().Select(d => (View)d.content);
            if (outside == null && Top != null) roots = roots.Append(Top.content);
            var found = roots.SelectMany(r => r.Descendants()).Where(v => v.Id == value && v.IsShown).Skip(index).FirstOrDefault();
            if (found != null) Modal(found, id);
            return found ?? throw new HostException("no " + id + " is showing");
        }

        /// <summary>A dialog or sheet is modal, as on the phone: the views under the one on top take no tap or typing.</summary>
        void Modal(View view, string id)
        {
            var dialog = VisibleDialogs.LastOrDefault();
            if (dialog != null && view.RootView != dialog.content) throw new HostException(id + " is under the dialog " + ScreenPrinter.Quote(dialog.Name));
        }

        internal static void Tap(View view)
        {
            if (!view.Enabled) throw new HostException(AppResources.Name(view.Id) + " is disabled");
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.HandlesTap()) return;
                if (v.Parent is ViewGroup parent && parent.TapChild(v)) return;
            }
            if (view is EditText) view.RequestFocus();
            else throw new HostException("tapping " + AppResources.Name(view.Id) + " does nothing");
        }

        // ---- activities ----

        internal void StartActivity(Context from, Intent intent, int requestCode, object requester) =>
            UiThread.Post(() => Launch(from as Activity, intent, requestCode, requester));

        void Launch(Activity from, Intent intent, int requestCode, object requester)
        {
            Type type = intent.Component?.Type;
            if (type == null)
            {
                LeaveApp(intent.Action == Intent.ActionMain ? "the phone's home screen" : "another app: " + intent);
                return;
            }
            // A new-task start of the running task's own first intent (the icon, a notification) brings the task forward.
            bool newTask = intent.Flags.HasFlag(ActivityFlags.NewTask), clearTask = newTask && intent.Flags.HasFlag(ActivityFlags.ClearTask);
            if (newTask && !clearTask && Top != null && root?.Component?.Type == type && root.Action == intent.Action && root.Categories.SequenceEqual(intent.Categories))
            {
                outside = null;
                ResumeTop();
                return;
            }
            if (clearTask || Top == null) root = intent;
            if (clearTask)
            {
                foreach (var a in stack.AsEnumerable().Reverse().ToList()) Destroy(a);
                stack.Clear();
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                int at = stack.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
                if (at >= 0)
                    foreach (var a in stack.Skip(at).Reverse().ToList())
                    {
                        stack.Remove(a);
                        Destroy(a);
                    }
            }
            var previous = Top;
            outside = null;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (requestCode >= 0 && from != null)
            {
                activity.resultTo = from;
                activity.requestCode = requestCode;
                activity.resultRequester = requester;
            }
            if (previous != null && previous.state == Activity.State.Resumed) previous.PerformPause();
            stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformPostCreate(null);
            activity.PerformResume();
            if (previous != null && stack.Contains(previous))
            {
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.IsFinishing = true;
                    stack.Remove(previous);
                    Destroy(previous);
                }
                else Stop(previous);
            }
        }

        internal void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            UiThread.Post(() =>
            {
                if (!stack.Contains(activity)) return;
                if (activity.state == Activity.State.Resumed) activity.PerformPause();
                stack.Remove(activity);
                if (activity.resultTo != null && activity.requestCode >= 0)
                    activity.resultTo.pendingResults.Add((activity.resultRequester, activity.requestCode, activity.resultCode, activity.resultData));
                if (outside == null) ResumeTop();
                Destroy(activity);
            });
        }

        internal void FinishAffinity()
        {
            foreach (var a in stack) a.IsFinishing = true;
            UiThread.Post(() =>
            {
                foreach (var a in stack.AsEnumerable().Reverse().ToList())
                {
                    if (a.state == Activity.State.Resumed) a.PerformPause();
                    Destroy(a);
                }
                stack.Clear();
            });
        }

        void LeaveApp(string where)
        {
            var top = Top;
            outside = where;
            if (top == null) return;
            if (top.state == Activity.State.Resumed) top.PerformPause();
            Stop(top);
        }

        void ResumeTop()
        {
            var top = Top;
            if (top == null || top.state == Activity.State.Resumed) return;
            if (top.state == Activity.State.Stopped)
            {
                top.PerformRestart();
                top.PerformStart();
            }
            foreach (var r in top.pendingResults.ToList())
            {
                top.pendingResults.Remove(r);
                top.DispatchActivityResult(r.requester, r.requestCode, r.resultCode, r.data);
            }
            top.PerformResume();
        }

        static void Stop(Activity activity)
        {
            if (activity.state != Activity.State.Paused) return;
            activity.PerformSaveInstanceState(new Bundle());
            activity.PerformStop();
        }

        void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            if (activity.state == Activity.State.Destroyed) return;
            if (activity.state == Activity.State.Resumed) activity.PerformPause();
            if (activity.state == Activity.State.Paused || activity.state == Activity.State.Started) activity.PerformStop();
            activity.PerformDestroy();
            dialogs.RemoveAll(d => d.owner == activity);
        }

        // ---- dialogs, toasts, services ----

        internal void ShowDialog(Dialog dialog)
        {
            var owner = dialog.Context as Activity ?? Top;
            if (owner == null || owner.IsDestroyed)
                throw new WindowManagerBadTokenException("Unable to add window -- token is not valid; is your activity running?");
            UiThread.Run(() => dialogs.Add((dialog, owner)));
        }

        internal void RemoveDialog(Dialog dialog) => dialogs.RemoveAll(d => d.dialog == dialog);

        internal void ShowToast(string text) => toasts.Add(text);

        internal Java.Lang.Object SystemService(Context context, string name) => name switch
        {
            Context.LayoutInflaterService => new LayoutInflater(context),
            Context.ClipboardService => clipboard,
            Context.InputMethodService => keyboard,
            Context.NotificationService => new NotificationManager(),
            _ => null,
        };

        // ---- the screen ----

        /// <summary>What the screen shows: the activity on top and its visible views, dialogs, toasts, app errors.</summary>
        public string Screen()
        {
            var printer = new ScreenPrinter();
            var top = Top;
            if (outside != null) printer.Line(0, "(outside the app: " + outside + ")");
            else if (top == null) printer.Line(0, "(the app is not running)");
            else
            {
                printer.Line(0, "== " + top.GetType().Name + " \"" + top.Title + "\"");
                printer.Views(top.content, 1);
                foreach (var d in VisibleDialogs)
                {
                    printer.Line(0, "== dialog");
                    foreach (var line in d.Lines()) printer.Line(1, line);
                    printer.Views(d.content, 1);
                }
            }
            if (keyboard.Shown) printer.Line(0, "(keyboard up)");
            foreach (var t in toasts) printer.Line(0, "toast: " + t);
            foreach (var line in NotificationLines()) printer.Line(0, line);
            foreach (var e in UiThread.Crashes) printer.Line(0, "app error: " + e.GetType().Name + ": " + e.Message);
            return printer.ToString();
        }
    }
}
