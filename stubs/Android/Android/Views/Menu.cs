// Stand-in for android.view's menu item: what OnOptionsItemSelected is given (the toolbar's Up arrow is item Home).
namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id) { ItemId = id; }

        public int ItemId { get; }
    }
}
