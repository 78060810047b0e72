/*
 * Shows the delivery schedules for one address. OnCreate reads the address from the "EnderecoJson"
 * intent extra, fills the address and delivery-fee labels, then calls asyncGetHorariosEntrega.
 * That method queries the schedules on a pool thread, using the subdomain stored in shared
 * preferences and the address's id_bairro. It then posts back to the UI thread to either fill the
 * list through ListaConsultaHorariosEntregaAdapter or show a retry dialog. The fields preferences,
 * LoginHelper and endereco must be set in OnCreate before the fetch starts, because the background
 * work reads all three.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EVNODORHorariosEnderecoActivity : Activity
    {
        /// <summary>
        /// Default shared preferences; only the "subdominio" key is read, and it is passed as the
        /// subdomain to the schedule query (empty string when absent).
        /// </summary>
        ISharedPreferences preferences;
        LoginHelper LoginHelper;

        TextView lblEndereco;
        TextView lblVrTaxa;

        ProgressBar loader2;
        ListView listaHorarios;

        /// <summary>
        /// Address parsed from the intent in OnCreate; its id_bairro drives the schedule query and
        /// its vr_taxa_entrega fills lblVrTaxa.
        /// </summary>
        Endereco endereco;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_consultar_horarios_entrega);
            CrashAnalyticsPush.Start();
            // Sets pt-BR on the UI thread so the C2 format below renders the fee as local
            // currency, e.g. 5.5 becomes "R$ 5,50".
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");
            LoginHelper = new LoginHelper(this);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Application.ApplicationContext);
            // When recreated from saved state, puts the user stored under "savedUsuario" back into
            // LoginHelper before the API helper is built from it.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            // The caller must pass the address as JSON under "EnderecoJson"; every later step
            // reads from this object.
            endereco = JsonConvert.DeserializeObject<Endereco>(Intent.GetStringExtra("EnderecoJson"));

            lblEndereco = FindViewById<TextView>(Resource.Id.lblTextEnderecoCadastro);
            lblVrTaxa = FindViewById<TextView>(Resource.Id.lblTextVrTaxa);

            loader2 = FindViewById<ProgressBar>(Resource.Id.loader2);
            listaHorarios = FindViewById<ListView>(Resource.Id.listaHorarios);

            var btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            var btnHome = FindViewById<ImageView>(Resource.Id.btnHome);

            btnBack.Click += (s, e) => { OnBackPressed(); };

            btnHome.Click += (c, e) =>
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                // ClearTop with SingleTop brings back an existing MainActivity and removes the
                // activities above it, instead of stacking a new instance.
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                StartActivity(intent);
            };

            lblEndereco.Text = endereco.PrintEnderecoCompleto();
            // .Value requires vr_taxa_entrega to hold a value, since reading Value on an empty
            // nullable throws.
            lblVrTaxa.Text = endereco.vr_taxa_entrega.Value.ToString("C2");

            asyncGetHorariosEntrega();

        }

        /// <summary>
        /// Fetches the schedules off the UI thread and applies the outcome back on it; the retry
        /// buttons call this method again, so each retry repeats the whole request.
        /// </summary>
        private async void asyncGetHorariosEntrega()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                Api.Estabelecimentos serviceEstabelecimento = new Api.Estabelecimentos(LoginHelper);
                // Blocking on .Result happens on the pool thread started by Task.Run, so the UI
                // thread stays responsive while the request runs.
                string result = serviceEstabelecimento.GetHorariosEntregaBySubdominio(preferences.GetString("subdominio", ""), 0, endereco.id_bairro, 1, 99).Result;

                try
                {
                    // Template for DeserializeAnonymousType: only retorno and horarios are read
                    // from the response body.
                    var definition = new { retorno = "", horarios = new List<HorariosEntrega>() };
                    var jsonData = JsonConvert.DeserializeAnonymousType(result, definition);

                    // Views may only be touched on the UI thread, so the result is posted to the
                    // application's synchronization context.
                    Application.SynchronizationContext.Post(_ => {
                        // Skips all UI work if the activity is already finishing, for example
                        // because the user left while the request was running.
                        if (this.IsFinishing)
                        {
                            return;
                        }

                        // Any retorno other than "ok" shows a cancelable dialog whose button
                        // reruns the fetch; the loader stays visible in that case.
                        if (jsonData.retorno != "ok")
                        {
                            //alerta
                            var alerta = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alerta.SetTitle("Falha na Conexão");
                            alerta.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                            alerta.SetPositiveButton("Tentar novamente", (senderAlert, args) =>{
                                asyncGetHorariosEntrega();
                            });
                            alerta.Show();
                            return;
                        }
                    
                        // The loader is hidden only on a successful response.
                        loader2.Visibility = Android.Views.ViewStates.Gone;

                        var adapter = new ListaConsultaHorariosEntregaAdapter(this, jsonData.horarios);
                        listaHorarios.DividerHeight = 0;
                        listaHorarios.Adapter = adapter;
                    }, null);
                }
                catch (Exception ex)
                {
                    // Parse failures land here. The posted dialog has the same finishing check but
                    // is not cancelable, so it can only be closed by retrying.
                    ExceptionTracking.logException("Activities.EscolherHorarioActivity: asyncGetHorariosEntrega", ex);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        if(!this.IsFinishing)
                        {
                            var alerta = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alerta.SetTitle("Falha na Conexão");
                            alerta.SetCancelable(false);
                            alerta.SetMessage("Não foi possível obter dados (Cod 01). Por favor, verifique sua conexão com a Internet.");
                            alerta.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                            {
                                asyncGetHorariosEntrega();
                            });
                            alerta.Show();
                        }
                    }, null);

                }
            });
        }

    }
}
