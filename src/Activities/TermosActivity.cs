/*
 * Shows the terms of use in a WebView, with a loading indicator that disappears once the page
 * finishes loading. OnCreate wires the close icon to Back, turns on JavaScript and calls
 * carregaTermos. carregaTermos installs WebViewClientCustom before loading the page, so its
 * OnPageFinished is what hides the indicator.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RaltaTor.Helpers;
using RaltaTor.Api;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    class TermosActivity : AppCompatActivity
    {
        WebView webViewTermos;
        LinearLayout lblLoader;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Termos);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            CrashAnalyticsPush.Start();
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            webViewTermos = FindViewById<WebView>(Resource.Id.webViewTermos);
            lblLoader = FindViewById<LinearLayout>(Resource.Id.lblLoader);

            ImageView btnFechar = FindViewById<ImageView>(Resource.Id.imgBvTermos);

            btnFechar.Click += (s, e) =>
            {
                this.OnBackPressed();
            };

            // JavaScript is turned on before carregaTermos starts the page load.
            webViewTermos.Settings.JavaScriptEnabled = true;

            carregaTermos();

        }

        public void carregaTermos()
        {
            // The client must be set before LoadUrl so it receives the finish callback for this
            // load.
            webViewTermos.SetWebViewClient(new WebViewClientCustom(lblLoader));
            webViewTermos.LoadUrl("https://mercadomodelo.example/termos-de-uso/");
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
                OnBackPressed();

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Keeps a reference to the loader layout and hides it when the WebView reports that a page
        /// has finished. Every other callback is left to the base class.
        /// </summary>
        public class WebViewClientCustom : WebViewClient
        {
            public LinearLayout mLoader;

            public WebViewClientCustom(LinearLayout loader)
            {
                mLoader = loader;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                mLoader.Visibility = ViewStates.Gone;
                base.OnPageFinished(view, url);
            }
        }
    }
}
