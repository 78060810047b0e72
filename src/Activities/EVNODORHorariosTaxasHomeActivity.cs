/*
 * A menu screen with two tappable rows: one opens the delivery hours and fees screen, the other
 * opens the pickup query screen. A close button acts as back. It keeps no state, and each tap
 * starts a new activity on top of this one.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Net;
using Android.Preferences;
using System.Globalization;
using RaltaTor.Helpers;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class EVNODORHorariosTaxasHomeActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.horarios_taxas_home);
            CrashAnalyticsPush.Start();
            // Sets pt-BR culture on the UI thread, as the consultation screens also do on create.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            var btnFechar = FindViewById<ImageView>(Resource.Id.btnFechar);

            var btnLayoutHorarioEntrega = FindViewById<LinearLayout>(Resource.Id.btnLayoutHorarioEntrega);
            var btnLayoutConsultaRetirada = FindViewById<LinearLayout>(Resource.Id.btnLayoutConsultaRetirada);

            btnLayoutHorarioEntrega.Click += (c, e) =>
            {
                this.StartActivity(new Intent(this, typeof(EVNODORHorariosTaxasActivity)));
            };
            btnLayoutConsultaRetirada.Click += (c, e) =>
            {
                this.StartActivity(new Intent(this, typeof(EVNODORConsultaRetiradaActivity)));
            };
            btnFechar.Click += (s, e) =>
            {
                OnBackPressed();
            };
        }
    }
}
