// Stand-in for android.content's ClipboardManager and ClipData: the phone keeps one clipboard.
namespace Android.Content
{
    public class ClipData : Java.Lang.Object
    {
        ClipData() { }

        public static ClipData NewPlainText(string label, string text) => new ClipData();
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager() { }

        public ClipData PrimaryClip { get; set; }
    }
}
