// Stand-in for android.net.Uri: an address kept as text.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;

        Uri(string value) { this.value = value; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => value;
    }
}
