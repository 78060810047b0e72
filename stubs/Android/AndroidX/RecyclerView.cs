// Stand-in for AndroidX RecyclerView: at its next layout pass the list binds a holder per item (holders
// of the same view type are reused, as a phone recycles them) and keeps their item views as its rows.
// `scroll ID` brings it to its end and raises the scroll callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidHost;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;

        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
            }

            public View ItemView { get; }
            public int LayoutPosition { get; internal set; } = NoPosition;
            public int ItemViewType { get; internal set; }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView owner;

            /// <summary>Rows that fit on the host's screen at once.</summary>
            internal const int Window = 6;

            internal int first;

            public int ItemCount => owner?.adapter?.ItemCount ?? 0;
            public int ChildCount => Math.Max(0, Math.Min(Window, ItemCount - first));
        }

        public class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                V = v;
                ScrollX = scrollX;
                ScrollY = scrollY;
                OldScrollX = oldScrollX;
                OldScrollY = oldScrollY;
            }

            public View V { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }

        Adapter adapter;
        LayoutManager layout;
        bool layoutPending;
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();

        public RecyclerView(Context context) : base(context) { }

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null) adapter.Changed -= RequestLayoutPass;
            adapter = value;
            if (adapter != null) adapter.Changed += RequestLayoutPass;
            foreach (var h in holders) h.LayoutPosition = NoPosition;
            holders.Clear();
            RemoveAllViews();
            RequestLayoutPass();
        }

        public LayoutManager GetLayoutManager() => layout;

        public void SetLayoutManager(LayoutManager value)
        {
            layout = value;
            layout.owner = this;
            RequestLayoutPass();
        }

        /// <summary>
        /// Decorations are ignored and nothing is drawn, unlike Android, which draws them around
        /// the items.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) { }
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        void RequestLayoutPass()
        {
            if (layoutPending) return;
            layoutPending = true;
            UiThread.Post(LayoutNow);
        }

        /// <summary>Binds a holder per item, taking first the old holders of the item's view type.</summary>
        void LayoutNow()
        {
            if (!layoutPending) return;
            layoutPending = false;
            if (adapter == null || layout == null) return;
            var pool = holders.ToList();
            holders.Clear();
            RemoveAllViews();
            // Every item is bound and added as a child on each pass, not only the rows on screen
            // as in Android.
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                int type = adapter.GetItemViewType(i);
                var holder = pool.FirstOrDefault(h => h.ItemViewType == type);
                if (holder != null) pool.Remove(holder);
                else
                {
                    holder = adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                }
                holder.LayoutPosition = i;
                adapter.OnBindViewHolder(holder, i);
                holders.Add(holder);
                AddView(holder.ItemView);
            }
            foreach (var h in pool) h.LayoutPosition = NoPosition;
            layout.first = Math.Min(layout.first, Math.Max(0, adapter.ItemCount - 1));
        }

        internal override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);

        internal override string ChildLabel(View child) => "row " + IndexOfChild(child) + ": ";

        internal override void TapItem(int position)
        {
            LayoutNow();
            if (position < 0 || position >= ChildCount) throw new HostException(AppResources.Name(Id) + " has no row " + position);
            Phone.Tap(Android.Widget.AdapterView.RowTarget(GetChildAt(position)));
        }

        /// <summary>A user's fling to the end: the list moves so its last item shows, and tells its listeners.</summary>
        internal override void ScrollToEnd()
        {
            LayoutNow();
            if (layout == null) return;
            int old = layout.first;
            layout.first = Math.Max(0, layout.ItemCount - LayoutManager.Window);
            int dy = Math.Max(1, (layout.first - old) * Height);
            bool vertical = !(layout is LinearLayoutManager l) || l.Orientation == LinearLayoutManager.Vertical;
            foreach (var s in scrollListeners.ToList()) s.OnScrollStateChanged(this, ScrollStateDragging);
            foreach (var s in scrollListeners.ToList()) s.OnScrolled(this, vertical ? 0 : dy, vertical ? dy : 0);
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, 0, layout.first * Height, 0, old * Height));
            foreach (var s in scrollListeners.ToList()) s.OnScrollStateChanged(this, ScrollStateIdle);
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            // reverseLayout is ignored here; when it is true, Android lays the items out from the
            // end.
            Orientation = orientation;
        }

        public int Orientation { get; set; }

        /// <summary>
        /// This counts a fixed window of rows from first, not the rows that Android actually
        /// measures on screen.
        /// </summary>
        public int FindLastVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : first + ChildCount - 1;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// spanCount is ignored, so here the grid acts as a one-column vertical list, unlike
        /// Android's grid of spanCount columns.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context) { }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation) { }
    }
}
