using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System.Globalization;
using System.Threading;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    class SobreActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SobreActivity);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            toolbar.Title = "Sobre";

            SupportActionBar.Title = toolbar.Title;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            TextView lblLinkSite = FindViewById<TextView>(Resource.Id.lblLinkSite);
            TextView lblSobreApp = FindViewById<TextView>(Resource.Id.lblSobreApp);
            Button btnLinkSite = FindViewById<Button>(Resource.Id.btnLinkSite);

            // Both website views are hidden here regardless of how the layout declares them.
            btnLinkSite.Visibility = ViewStates.Gone;
            lblLinkSite.Visibility = ViewStates.Gone;

            lblSobreApp.Text = "Chegou o aplicativo da Mercado Exemplo para facilitar ainda mais sua vida! Faça suas compras de forma prática e segura, arquive seus pedidos e reaproveite ou edite listas de compras anteriores.";
            lblSobreApp.Visibility = ViewStates.Visible;

            // Reads versionName of this app's own installed package; flag 0 asks for no extra
            // package details.
            var version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            TextView lblVersao = FindViewById<TextView>(Resource.Id.lblVersao);
            TextView lblCopyright = FindViewById<TextView>(Resource.Id.lblCopyright);

            lblVersao.Text = "Versão: " + version;
            // The layout text must contain the literal "(ano)" for this to work; each occurrence
            // becomes the current year from the device date, and text without it is left as it is.
            lblCopyright.Text = lblCopyright.Text.Replace("(ano)", DateTime.Today.Year.ToString());

            // Wraps the view intent in a chooser titled "Abrir com", so the user picks which app
            // opens the site.
            btnLinkSite.Click += (sender, e) =>
            {
                Android.Net.Uri uriUrl = Android.Net.Uri.Parse("https://www.raltator.example");
                Intent it = new Intent(Intent.ActionView);
                it.SetData(uriUrl);
                Intent intent = Intent.CreateChooser(it, "Abrir com");
                StartActivity(intent);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar's up arrow, handled as Back before the base handler runs.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
