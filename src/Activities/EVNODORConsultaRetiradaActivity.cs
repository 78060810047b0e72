/*
 * Shows the store's pickup time slots, loaded once on create, with header buttons for going back,
 * returning to MainActivity, and opening Street View at a fixed location. asyncGetHorariosEntrega
 * follows the same request, parse and retry pattern as the CEP screen, but passes fixed arguments
 * instead of a looked-up neighbourhood id. UI updates are posted to
 * Application.SynchronizationContext from the background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Net;
using System.Threading;
using System.Net.Http;
using Newtonsoft.Json;
using RaltaTor.Models;
using RaltaTor.Helpers;
using RaltaTor.Api;
using Android.Text;
using Android.Preferences;
using Android.Graphics;
using System.Globalization;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;


namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class EVNODORConsultaRetiradaActivity : Activity
    {
        ISharedPreferences preferences;

        LoginHelper LoginHelper;

        ProgressBar loader2;
        ListView listaHorarios;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.consulta_retirada);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // When the activity is recreated, restores the logged-in user from the "savedUsuario"
            // bundle entry before any API call uses LoginHelper.
            if (bundle != null)
            {
                var savedUsuarioJson = bundle.GetString("savedUsuario");
                if (savedUsuarioJson != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuarioJson));
                }
            }

            var btnVerLoja = FindViewById<Button>(Resource.Id.btnVerLoja);
            var btnBack = FindViewById<ImageView>(Resource.Id.btnBackHeader);
            var btnHome = FindViewById<ImageView>(Resource.Id.btnHomeHeader);

            loader2 = FindViewById<ProgressBar>(Resource.Id.loader2);
            listaHorarios = FindViewById<ListView>(Resource.Id.listaHorarios);

            btnBack.Click += (s, e) =>
            {
                OnBackPressed();
            };
            btnHome.Click += (c, e) =>
            {
                // ClearTop with NewTask removes any activities stacked above MainActivity when it
                // is already in the task, so going home does not leave this screen on the back
                // stack.
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                StartActivity(intent);
            };
            btnVerLoja.Click += (c, e) =>
            {
                // Opens a Street View URI at fixed coordinates; SetPackage limits the intent to
                // the Google Maps app.
                var gmmIntentUri = Android.Net.Uri.Parse("google.streetview:cbll=-23.0000000,-44.0000000");
                var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                mapIntent.SetPackage("com.google.android.apps.maps");
                StartActivity(mapIntent);
            };

            // Loading starts at once; loader2 stays visible until a successful response replaces
            // it with the list.
            asyncGetHorariosEntrega();
        }

        /// <summary>
        /// Blocks on the API task's Result inside Task.Run so the UI thread is not held. It passes
        /// 1 and 42 as the second and third arguments, where the CEP screen passes 0 and a
        /// neighbourhood id. The subdomain comes from preferences and is empty when unset. A
        /// retorno of "ok" fills the list; any other value, or a parse exception, shows a retry
        /// dialog that calls this method again.
        /// </summary>
        private async void asyncGetHorariosEntrega()
        {
            await Task.Run(() =>
            {
                var EstabelecimentosApi = new Api.Estabelecimentos(LoginHelper);
                var dados = EstabelecimentosApi.GetHorariosEntregaBySubdominio(preferences.GetString("subdominio", ""), 1, 42, 1, 99).Result;

                try
                {
                    var anonymousResponse = new { retorno = "", horarios = new List<HorariosEntrega>() };
                    var response = JsonConvert.DeserializeAnonymousType(dados, anonymousResponse);
                    Application.SynchronizationContext.Post(_ =>
                {
                    // Skips dialogs and list updates if the activity is finishing, since the
                    // response may arrive after the user has left.
                    if (!IsFinishing)
                    {
                        if (response.retorno != "ok")
                        {
                            AlertDialog.Builder d = new AlertDialog.Builder(this);
                            d.SetTitle("Falha na Conexão");
                            d.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                            d.SetPositiveButton("Tentar novamente", delegate
                            {
                                asyncGetHorariosEntrega();
                            });
                            d.Show();
                        }
                        else
                        {
                            loader2.Visibility = ViewStates.Gone;

                            var adapter = new Adapters.ListaConsultaHorariosEntregaAdapter(this, response.horarios);
                            listaHorarios.DividerHeight = 0;
                            listaHorarios.Adapter = adapter;
                        }
                    }
                }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.EVNODORConsultaRetiradaActivity: asyncGetHorariosEntrega", e);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            AlertDialog.Builder d = new AlertDialog.Builder(this);
                            d.SetTitle("Falha na Conexão");
                            // Unlike the dialog for a non-"ok" reply, this one cannot be dismissed
                            // with back or an outside touch, so the only way out is retrying.
                            d.SetCancelable(false);
                            d.SetMessage("Não foi possível obter dados (Cod 01). Por favor, verifique sua conexão com a Internet.");
                            d.SetPositiveButton("Tentar novamente", delegate
                            {
                                asyncGetHorariosEntrega();
                            });
                            d.Show();
                        }
                    }, null);
                }
            });
        }
    }
}
