// Stand-in for AndroidX Fragment: FragmentActivity, Fragment, FragmentManager, FragmentTransaction and
// DialogFragment. Transactions run on the UI thread after Commit; fragments follow their activity's
// lifecycle; a dialog fragment's dialog is shown on top by the host; back pops the back stack.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager fragments;

        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);

        internal override void LifecycleChanged() => fragments?.MoveAll();

        internal override void DispatchActivityResult(object requester, int requestCode, Result resultCode, Intent data)
        {
            if (requester is Fragment f)
            {
                if (f.IsAdded) f.OnActivityResult(requestCode, (int)resultCode, data);
            }
            else base.DispatchActivityResult(requester, requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            if (fragments == null || !fragments.PopBackStackImmediate()) base.OnBackPressed();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        // -1: not created; 0: created without a view; 1: view created; 2: started; 3: resumed.
        internal int state = -1;
        internal FragmentManager manager;
        internal int containerId;
        FragmentManager children;

        public FragmentActivity Activity { get; private set; }
        public View View { get; private set; }
        public bool RetainInstance { get; set; }
        public bool HasOptionsMenu { get; set; }
        public bool IsAdded => manager != null && manager.added.Contains(this);

        /// <summary>The fragments placed in this fragment's own views; they follow its lifecycle.</summary>
        public FragmentManager ChildFragmentManager => children ??= new FragmentManager(manager.activity, this);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

        public void StartActivity(Intent intent) => Attached.StartActivity(intent);

        /// <summary>The result comes back to this fragment's OnActivityResult.</summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Phone.Current.StartActivity(Attached, intent, requestCode, this);

        FragmentActivity Attached => Activity ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to an activity.");

        /// <summary>Brings the fragment to that state, one lifecycle step at a time.</summary>
        internal void MoveTo(int target)
        {
            if (target < state) children?.MoveAll(target);
            while (state < target)
            {
                state++;
                if (state == 0)
                {
                    Activity = manager.activity;
                    // savedInstanceState is null in every lifecycle call of this stub, so no state
                    // comes back the way Android restores it after the activity is recreated.
                    OnCreate(null);
                }
                else if (state == 1) CreateView();
                else if (state == 2) OnStart();
                else OnResume();
            }
            while (state > target)
            {
                if (state == 3) OnPause();
                else if (state == 2) OnStop();
                else if (state == 1) DestroyView();
                else
                {
                    OnDestroy();
                    Activity = null;
                }
                state--;
            }
            children?.MoveAll(state);
        }

        internal virtual void CreateView()
        {
            var container = containerId == 0 ? null : (manager.parent == null ? Activity.FindViewById<ViewGroup>(containerId) : manager.parent.View?.FindViewById<ViewGroup>(containerId))
                ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " (" + AppResources.Name(containerId) + ") for fragment " + GetType().Name);
            View = OnCreateView(Activity.LayoutInflater, container, null);
            if (View != null)
            {
                if (View.Parent is ViewGroup p) p.RemoveView(View);
                container?.AddView(View);
                OnViewCreated(View, null);
            }
            OnActivityCreated(null);
        }

        internal virtual void DestroyView()
        {
            OnDestroyView();
            if (View?.Parent is ViewGroup p) p.RemoveView(View);
            View = null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity activity;
        internal readonly Fragment parent;
        internal readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity, Fragment parent = null)
        {
            this.activity = activity;
            this.parent = parent;
        }

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>The state the activity (or the parent fragment) lets its fragments reach.</summary>
        int Target => parent != null ? parent.state : activity.state switch
        {
            Activity.State.Created or Activity.State.Stopped => 1,
            Activity.State.Started or Activity.State.Paused => 2,
            Activity.State.Resumed => 3,
            Activity.State.Destroyed => -1,
            _ => 0,
        };

        internal void MoveAll() => MoveAll(Target);

        internal void MoveAll(int target)
        {
            foreach (var f in added.ToList()) f.MoveTo(target);
        }

        void Add(Fragment f, int containerId)
        {
            if (added.Contains(f)) throw new InvalidOperationException("Fragment already added: " + f.GetType().Name);
            f.manager = this;
            f.containerId = containerId;
            added.Add(f);
            f.MoveTo(Target);
        }

        /// <summary>A fragment kept on the back stack loses only its view; otherwise it is destroyed.</summary>
        void Remove(Fragment f, bool kept)
        {
            if (!added.Remove(f)) return;
            f.MoveTo(kept ? 0 : -1);
        }

        internal void Execute(FragmentTransaction tx)
        {
            if (activity.IsDestroyed) return;
            foreach (var op in tx.ops)
            {
                if (op.kind != 'a')
                {
                    var gone = op.kind == 'r' ? added.Where(f => f.containerId == op.container).ToList() : new List<Fragment> { op.fragment };
                    op.removed.AddRange(gone.Where(added.Contains));
                    foreach (var f in gone) Remove(f, tx.backStack);
                }
                if (op.kind != 'x') Add(op.fragment, op.container);
            }
            if (tx.backStack) backStack.Add(tx);
        }

        /// <summary>
        /// Posted transactions are not run first, unlike Android's PopBackStackImmediate, which
        /// executes pending ones before it pops. A pop right after Commit therefore does not yet
        /// see that transaction on the stack.
        /// </summary>
        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            var tx = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            foreach (var op in tx.ops.AsEnumerable().Reverse())
            {
                if (op.kind != 'x') Remove(op.fragment, false);
                foreach (var f in op.removed) Add(f, f.containerId);
            }
            return true;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal sealed class Op
        {
            public char kind;
            public int container;
            public Fragment fragment;
            public readonly List<Fragment> removed = new List<Fragment>();
        }

        readonly FragmentManager manager;
        internal readonly List<Op> ops = new List<Op>();
        internal bool backStack;
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        FragmentTransaction Do(char kind, int container, Fragment fragment)
        {
            ops.Add(new Op { kind = kind, container = container, fragment = fragment });
            return this;
        }

        /// <summary>
        /// The tag is dropped here, whereas Android records it so the fragment can later be found
        /// by that tag.
        /// </summary>
        public FragmentTransaction Add(Fragment fragment, string tag) => Do('a', 0, fragment);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do('r', containerViewId, fragment);
        public FragmentTransaction Remove(Fragment fragment) => Do('x', fragment.containerId, fragment);

        /// <summary>
        /// The name is ignored here; Android keeps it on the back stack entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            backStack = true;
            return this;
        }

        /// <summary>The transaction runs on the UI thread, after the code that commits it.</summary>
        public int Commit()
        {
            if (committed) throw new InvalidOperationException("commit already called");
            committed = true;
            UiThread.Post(() => manager.Execute(this));
            return backStack ? manager.BackStackEntryCount : -1;
        }
    }

    /// <summary>A fragment shown in its own dialog, on top of the screen; back cancels it.</summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        bool closing;

        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag)
        {
            closing = false;
            this.manager = manager;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss()
        {
            if (closing) return;
            closing = true;
            Dialog?.Dismiss();
            if (manager != null) manager.BeginTransaction().Remove(this).Commit();
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!closing) Dismiss();
        }

        internal override void CreateView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.SetOnCancelListener(this);
            Dialog.SetOnDismissListener(this);
            base.CreateView();
            if (View != null) Dialog.SetContentView(View);
        }

        internal override void DestroyView()
        {
            closing = true;
            Dialog?.Dismiss();
            Dialog = null;
            base.DestroyView();
        }
    }
}
