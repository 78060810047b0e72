// Stand-in for android.view's options menu: IMenu, IMenuItem and MenuInflater (reads the app's menu/*.xml).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using AndroidHost;

namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        public int ItemId { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<IMenuItem> items = new List<IMenuItem>();

        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title);
            items.Add(item);
            return item;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        /// <summary>Adds the menu file's items (android:id, android:title, android:visible).</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var file = AppResources.File(menuRes) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + menuRes.ToString("x"));
            foreach (var item in XDocument.Load(file).Descendants("item"))
                menu.Add(0, AppResources.Reference((string)item.Attribute(android + "id")), 0, AppResources.Text((string)item.Attribute(android + "title")))
                    .SetVisible((string)item.Attribute(android + "visible") != "false");
        }
    }
}
