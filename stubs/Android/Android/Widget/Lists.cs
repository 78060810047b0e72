// Stand-in for android.widget's adapter views (ListView, Spinner, ExpandableListView) and their
// adapters. A list asks its adapter for a view per item at its next layout pass and keeps them as its rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            object item = this[position];
            return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.String(item.ToString()));
        }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context;
        readonly int resource;
        readonly List<T> items;

        public ArrayAdapter(Context context, int resource, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            items = objects.ToList();
        }

        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // A row that is not itself a TextView falls back here to its child with id Text1;
            // Android's ArrayAdapter, built without a text field id, throws IllegalStateException
            // for such a row.
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            // A null item gives an empty row here because SetText turns null into ""; Android's
            // ArrayAdapter calls toString on the item and fails on null.
            text.Text = items[position]?.ToString();
            return view;
        }
    }

    /// <summary>A view whose rows come from an adapter; taps on a row that nobody else takes raise ItemClick.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        bool layoutPending;

        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract IAdapter RawAdapter { get; }

        /// <summary>The rows are rebuilt at the next layout pass (posted, as a phone lays out on its next frame).</summary>
        internal void RequestLayoutPass()
        {
            if (layoutPending) return;
            layoutPending = true;
            UiThread.Post(LayoutNow);
        }

        internal void LayoutNow()
        {
            if (!layoutPending) return;
            layoutPending = false;
            Layout();
        }

        internal abstract void Layout();

        internal void Watch(IAdapter old, IAdapter adapter)
        {
            if (old is BaseAdapter o) o.Changed -= RequestLayoutPass;
            if (adapter is BaseAdapter a) a.Changed += RequestLayoutPass;
            RequestLayoutPass();
        }

        internal bool PerformItemClick(View view, int position)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, RawAdapter.GetItemId(position)));
            return true;
        }

        internal void RaiseItemSelected(View view, int position) =>
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, RawAdapter.GetItemId(position)));

        internal override bool TapChild(View child) => PerformItemClick(child, IndexOfChild(child));

        internal override string ChildLabel(View child) => "row " + IndexOfChild(child) + ": ";

        internal override void TapItem(int position)
        {
            LayoutNow();
            if (position < 0 || position >= ChildCount) throw new HostException(AppResources.Name(Id) + " has no row " + position);
            Phone.Tap(RowTarget(GetChildAt(position)));
        }

        /// <summary>Where a tap on a row lands: the innermost view that takes taps along single-child wrappers.</summary>
        internal static View RowTarget(View row)
        {
            View target = row;
            for (View v = row; v is ViewGroup g && g.Children.Count(c => c.IsShown) == 1;)
            {
                v = g.Children.First(c => c.IsShown);
                if (v.HasClickHandler || v.Clickable) target = v;
            }
            return target;
        }

        internal override void ScrollToEnd() => LayoutNow();
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adapter;

        protected AdapterView(Context context) : base(context) { }

        public virtual T Adapter
        {
            get => adapter;
            set
            {
                Watch(adapter, value);
                adapter = value;
            }
        }

        internal override IAdapter RawAdapter => adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        readonly List<int> types = new List<int>();

        protected AbsListView(Context context) : base(context) { }

        /// <summary>One row per item; a row of the same view type at the same place is handed back to be reused.</summary>
        internal override void Layout()
        {
            var old = Children.ToList();
            var oldTypes = types.ToList();
            RemoveAllViews();
            types.Clear();
            if (Adapter == null) return;
            for (int i = 0; i < Adapter.Count; i++)
            {
                int type = Adapter.GetItemViewType(i);
                // Every item gets a row at once here, and an old row is handed back only at the
                // same index with the same view type; Android's ListView builds only the rows on
                // screen and recycles scrolled-off rows of a matching type at any position.
                var row = Adapter.GetView(i, i < old.Count && oldTypes[i] == type ? old[i] : null, this);
                if (row.Parent is ViewGroup p) p.RemoveView(row);
                AddView(row);
                types.Add(type);
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        /// <summary>
        /// The height is only stored; no divider is drawn in this stub.
        /// </summary>
        public int DividerHeight { get; set; }
    }

    /// <summary>Shows its selected entry; `item ID N` picks entry N. The first entry is selected when the adapter is set.</summary>
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        int shown = -1;

        public Spinner(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; } = -1;
        public Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : Adapter.GetItem(SelectedItemPosition);

        public override ISpinnerAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                SelectedItemPosition = shown = -1;
                base.Adapter = value;
            }
        }

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            RequestLayoutPass();
        }

        internal override void Layout()
        {
            int count = Adapter?.Count ?? 0;
            if (SelectedItemPosition >= count || SelectedItemPosition < -1) SelectedItemPosition = -1;
            if (count == 0) return;
            if (SelectedItemPosition < 0) SelectedItemPosition = 0;
            bool changed = shown != SelectedItemPosition;
            shown = SelectedItemPosition;
            // The view passed with the event is built fresh by GetView here, not the view the
            // spinner shows as on Android.
            if (changed) RaiseItemSelected(Adapter.GetView(SelectedItemPosition, null, this), SelectedItemPosition);
        }

        internal override void TapItem(int position)
        {
            LayoutNow();
            if (Adapter == null || position < 0 || position >= Adapter.Count) throw new HostException(AppResources.Name(Id) + " has no entry " + position);
            SetSelection(position);
        }

        /// <summary>The entries, the selected one marked: (x) "a" | ( ) "b".</summary>
        internal override string Describe()
        {
            if (Adapter == null) return null;
            var entries = Enumerable.Range(0, Adapter.Count).Select(i =>
            {
                var view = Adapter.GetDropDownView(i, null, this);
                string text = string.Join(" ", view.Descendants().OfType<TextView>().Select(t => ScreenPrinter.Quote(t.Text)));
                return (i == SelectedItemPosition ? "(x) " : "( ) ") + text;
            });
            return string.Join(" | ", entries);
        }
    }

    public interface IExpandableListAdapter : Android.Runtime.IJavaObject
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public abstract bool HasStableIds { get; }
    }

    /// <summary>Groups and, under an expanded group, its children; a tap on a group opens or closes it.</summary>
    public class ExpandableListView : ListView
    {
        IExpandableListAdapter groups;
        readonly HashSet<int> expanded = new HashSet<int>();
        readonly List<(int group, int child)> rows = new List<(int, int)>();

        public ExpandableListView(Context context) : base(context) { }

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            groups = adapter;
            expanded.Clear();
            RequestLayoutPass();
        }

        internal override void Layout()
        {
            RemoveAllViews();
            rows.Clear();
            if (groups == null) return;
            for (int g = 0; g < groups.GroupCount; g++)
            {
                rows.Add((g, -1));
                // Group and child rows are always built fresh here, with a null convertView;
                // Android hands recycled rows back to the adapter when it has them.
                AddView(groups.GetGroupView(g, expanded.Contains(g), null, this));
                if (!expanded.Contains(g)) continue;
                int n = groups.GetChildrenCount(g);
                for (int c = 0; c < n; c++)
                {
                    rows.Add((g, c));
                    AddView(groups.GetChildView(g, c, c == n - 1, null, this));
                }
            }
        }

        internal override bool TapChild(View child)
        {
            var (g, c) = rows[IndexOfChild(child)];
            // Android's ExpandableListView reports a child tap to its child-click listener; this
            // stub has no such listener and leaves the tap untaken.
            if (c >= 0) return false;
            // No group-click listener gets a chance to take the tap first here, unlike Android,
            // where such a listener can stop the group from opening or closing.
            if (!expanded.Remove(g)) expanded.Add(g);
            RequestLayoutPass();
            return true;
        }

        internal override string ChildLabel(View child)
        {
            var (g, c) = rows[IndexOfChild(child)];
            return c < 0 ? "group " + g + ": " : "child " + g + "." + c + ": ";
        }
    }
}
