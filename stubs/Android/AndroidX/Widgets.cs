// Stand-in for the AndroidX layout widgets: SwipeRefreshLayout (`scroll ID` pulls it: the app's Refresh
// handler runs and its spinner shows while Refreshing).
using System;
using Android.Content;

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        public void SetColorSchemeResources(params int[] colorResIds) { }

        /// <summary>`scroll ID` on it is the user's pull: the spinner shows and the app's Refresh runs.</summary>
        internal override void ScrollToEnd()
        {
            if (!Enabled || Refreshing) return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        internal override string Describe() => Refreshing ? "(refreshing)" : null;
    }
}
