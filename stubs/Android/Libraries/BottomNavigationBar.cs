// Stand-in for BottomNavigationBar (a tab bar library): Attach puts a bar of tabs, one per item of a menu file,
// under the activity's content; a tap selects a tab and tells the listener. Looks are not drawn here.
using System;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHost;
using BottomNavigationBar.Listeners;

namespace BottomNavigationBar.Listeners
{
    public interface IOnMenuTabClickListener : Android.Runtime.IJavaObject
    {
        void OnMenuTabSelected(int menuItemId);
        void OnMenuTabReSelected(int menuItemId);
    }
}

namespace BottomNavigationBar
{
    public class BottomBar : RelativeLayout
    {
        const string StateCurrentTab = "STATE_CURRENT_SELECTED_TAB";
        readonly LinearLayout tabs;
        IOnMenuTabClickListener listener;
        int current;

        BottomBar(Context context) : base(context)
        {
            tabs = new LinearLayout(context) { Orientation = Orientation.Horizontal };
        }

        /// <summary>Moves the activity's content into a new bar, above its tabs; the saved state keeps the tab.</summary>
        public static BottomBar Attach(Activity activity, Bundle savedInstanceState)
        {
            var bar = new BottomBar(activity);
            var views = activity.content.Children.ToList();
            activity.content.RemoveAllViews();
            var userContent = new FrameLayout(activity);
            foreach (var v in views) userContent.AddView(v);
            bar.AddView(userContent);
            bar.AddView(bar.tabs);
            activity.content.AddView(bar);
            if (savedInstanceState != null) bar.current = savedInstanceState.GetInt(StateCurrentTab, 0);
            return bar;
        }

        public void SetItems(int menuRes)
        {
            string file = AppResources.File(menuRes) ?? throw new Android.Content.Res.Resources.NotFoundException("Menu resource ID #0x" + menuRes.ToString("x"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            tabs.RemoveAllViews();
            foreach (var item in XDocument.Load(file).Root.Elements("item"))
                tabs.AddView(new BottomBarTab(Context, this) { Id = AppResources.Reference((string)item.Attribute(android + "id")), Text = AppResources.Text((string)item.Attribute(android + "title")) });
            current = Math.Min(current, tabs.ChildCount - 1);
            ShowSelected();
        }

        /// <summary>As the library does, the listener hears at once of the tab that is selected.</summary>
        public void SetOnMenuTabClickListener(IOnMenuTabClickListener listener)
        {
            this.listener = listener;
            if (listener != null && tabs.ChildCount > 0) listener.OnMenuTabSelected(tabs.GetChildAt(current).Id);
        }

        /// <summary>
        /// The animate argument is ignored in this stub, whereas the library can animate the switch
        /// to the new tab.
        /// </summary>
        public void SelectTabAtPosition(int position, bool animate)
        {
            if (tabs.ChildCount == 0) throw new InvalidOperationException("Can't select tab at position " + position + ". This BottomBar has no items set yet.");
            int id = tabs.GetChildAt(position).Id;
            if (position == current)
            {
                listener?.OnMenuTabReSelected(id);
                return;
            }
            current = position;
            ShowSelected();
            listener?.OnMenuTabSelected(id);
        }

        public void OnSaveInstanceState(Bundle outState) => outState.PutInt(StateCurrentTab, current);

        /// <summary>A user's tap on tab n (from 0).</summary>
        internal void TapTab(int position)
        {
            if (position < 0 || position >= tabs.ChildCount) throw new HostException("the bottom bar has no tab " + position);
            SelectTabAtPosition(position, true);
        }

        void ShowSelected()
        {
            for (int i = 0; i < tabs.ChildCount; i++) tabs.GetChildAt(i).Selected = i == current;
        }

        // The look: nothing is drawn on this host.
        public void UseFixedMode() { }
        public void SetTextAppearance(int resId) { }
        public void SetFixedInactiveIconColor(Color color) { }
        public void SetActiveTabColor(Color color) { }
        public void NoTabletGoodness() { }
        public void MapColorForTab(int tabPosition, Color color) { }

        sealed class BottomBarTab : TextView
        {
            readonly BottomBar bar;

            public BottomBarTab(Context context, BottomBar bar) : base(context) { this.bar = bar; }

            internal override bool HandlesTap()
            {
                bar.TapTab(bar.tabs.IndexOfChild(this));
                return true;
            }

            internal override string Describe() => base.Describe() + (Selected ? " (selected)" : "");
        }
    }
}
