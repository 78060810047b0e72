// Stand-in for android.content's ClipboardManager and ClipData: the phone keeps one clipboard.
namespace Android.Content
{
    public class ClipData : Java.Lang.Object
    {
        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public string Text { get; }
        }

        readonly Item item;

        ClipData(string text) { item = new Item(text); }

        public Item GetItemAt(int index) => item;

        public static ClipData NewPlainText(string label, string text) => new ClipData(text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager() { }

        public ClipData PrimaryClip { get; set; }
    }
}
