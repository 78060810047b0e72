// Stand-in for android.webkit.WebView and WebViewClient: no page is fetched or drawn here; the view keeps
// the address it was given, the screen prints it, and the client hears that the page finished loading.
using Android.Content;
using AndroidHost;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView : Android.Views.ViewGroup
    {
        WebViewClient client;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        /// <summary>Keeps the address; the client's OnPageFinished runs once the load is done (posted).</summary>
        public void LoadUrl(string url)
        {
            Url = url;
            UiThread.Post(() => client?.OnPageFinished(this, url));
        }

        internal override string Describe() => Url == null ? null : "page " + Url;
    }
}
