// Stand-in for android.view.View and ViewGroup. Views keep the state a screen shows (id, visibility,
// enabled, focus) and raise the events a user's taps cause; the host prints them (AndroidHost.ScreenPrinter).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using AndroidHost;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public interface IViewParent : Android.Runtime.IJavaObject { }

    public enum FocusSearchDirection
    {
        Forward = 2,
    }

    public class View : Java.Lang.Object
    {
        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public int Height => 96;
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }

        /// <summary>Takes the layout attributes this kind of view relies on (text, hint, checked ...).</summary>
        internal virtual void OnInflate(Dictionary<string, string> attributes) { }

        internal void OnFinishInflateInternal() => OnFinishInflate();

        protected virtual void OnFinishInflate() { }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        internal bool HasClickHandler => Click != null;

        public bool HasOnClickListeners => HasClickHandler;
        public bool LongClickable { get; set; }

        Android.OS.IBinder token;

        /// <summary>The token of the window the view is in (kept by its root view).</summary>
        public Android.OS.IBinder WindowToken => RootView.token ??= new Android.OS.Binder();

        public virtual bool PerformClick()
        {
            if (!HasClickHandler) return false;
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        // What a user's input does to this kind of view (the host's commands).

        /// <summary>Reacts to a tap; false when this view takes no taps (the tap goes on to its parent).</summary>
        internal virtual bool HandlesTap()
        {
            if (!HasClickHandler) return Clickable;
            PerformClick();
            return true;
        }

        internal virtual void TypeText(string text) => throw new HostException(AppResources.Name(Id) + " takes no typing");

        internal virtual void TapItem(int position) => throw new HostException(AppResources.Name(Id) + " is not a list");

        internal virtual void ScrollToEnd() => throw new HostException(AppResources.Name(Id) + " is not a list");

        /// <summary>What the screen shows of this view beside its id (its text, state ...), or null.</summary>
        internal virtual string Describe() => null;

        /// <summary>Visible on the screen: this view and all its parents are visible.</summary>
        public bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent as View)
                    if (v.Visibility != ViewStates.Visible) return false;
                return true;
            }
        }

        // Focus: one focused view per window (the root of the tree).
        View focused;

        public bool HasFocus => RootView.focused is View f && (f == this || (this is ViewGroup g && g.Contains(f)));

        public bool RequestFocus()
        {
            var root = RootView;
            var old = root.focused;
            if (old == this) return true;
            root.focused = this;
            old?.OnFocusChanged(false);
            OnFocusChanged(true);
            return true;
        }

        public void ClearFocus()
        {
            var root = RootView;
            if (root.focused != this) return;
            root.focused = null;
            OnFocusChanged(false);
        }

        public View FindFocus() => RootView.focused;

        /// <summary>The next view after this one (in the layout's order) that can take focus, or null.</summary>
        public View FocusSearch(FocusSearchDirection direction)
        {
            var views = RootView.Descendants().Where(v => v == this || (v.Focusable && v.Enabled && v.IsShown)).ToList();
            return views.ElementAtOrDefault(views.IndexOf(this) + 1);
        }

        protected virtual void OnFocusChanged(bool gainFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));

        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>This view and all the views under it, depth first.</summary>
        internal IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup g)
                foreach (var child in g.Children)
                    foreach (var d in child.Descendants()) yield return d;
        }

        // Look and layout: nothing is drawn on this host.
        public void SetBackgroundColor(Color color) { }
        public void SetBackgroundResource(int resid) { }
        public virtual void SetPadding(int left, int top, int right, int bottom) { }
        public void StartAnimation(Android.Views.Animations.Animation animation) => animation?.RunOn(this);
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
        }

        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal IReadOnlyList<View> Children => children;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            var lp = child.LayoutParameters;
            var own = NewLayoutParams(lp?.Width ?? LayoutParams.WrapContent, lp?.Height ?? LayoutParams.WrapContent);
            if (lp == null || !own.GetType().IsInstanceOfType(lp)) child.LayoutParameters = own;
            child.Parent = this;
            if (index < 0 || index > children.Count) children.Add(child);
            else children.Insert(index, child);
        }

        /// <summary>The layout params this kind of group gives its children.</summary>
        internal virtual LayoutParams NewLayoutParams(int width, int height) => new MarginLayoutParams(width, height);

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveViewAt(int index) => RemoveView(children[index]);

        public virtual void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        public int IndexOfChild(View child) => children.IndexOf(child);

        internal bool Contains(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
                if (v == this) return true;
            return false;
        }

        /// <summary>A tap on a child that took no tap itself (a list row ...); false when nothing reacts.</summary>
        internal virtual bool TapChild(View child) => false;

        /// <summary>Typing into a box that holds one field (one made in code, without an id) types into that field.</summary>
        internal override void TypeText(string text)
        {
            var fields = Descendants().OfType<Android.Widget.EditText>().Where(f => f.IsShown).ToList();
            if (fields.Count != 1) base.TypeText(text);
            else fields[0].TypeText(text);
        }

        /// <summary>A label the screen puts before a child (a list's row number ...), or null.</summary>
        internal virtual string ChildLabel(View child) => null;

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }
    }
}
