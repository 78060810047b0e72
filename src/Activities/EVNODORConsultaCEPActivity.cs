/*
 * Lets the user type a CEP, looks it up through the Cidades API and shows the city, neighbourhood
 * and delivery fee, then loads the delivery time slots for that neighbourhood into a list.
 * PerformSearch runs on the keyboard's Done action, validates the text, resets the result panels
 * and starts asyncBuscaCep. asyncBuscaCep stores the found address in the endereco field and, when
 * a fee exists, starts asyncGetHorariosEntrega. That last method reads endereco.id_bairro, so it
 * must run only after asyncBuscaCep has set the field. View changes after network calls are posted
 * to Application.SynchronizationContext so they run on the UI thread.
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
using Android.Views.InputMethods;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;


namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class EVNODORConsultaCEPActivity : Activity
    {
        ISharedPreferences preferences;

        LoginHelper LoginHelper;

        EditText edtPesquisa;

        ProgressBar loader;

        LinearLayout divContent;
        LinearLayout divEndereco;
        LinearLayout buscaVazia;
        TextView lblNaoEncontrado;

        TextView lblCidade;
        TextView lblBairro;
        TextView lblVrTaxa;

        LinearLayout divHorarios;

        ProgressBar loader2;
        ListView listaHorarios;

        SoftInputKeyboard inputHelper;

        /// <summary>
        /// Address from the latest lookup. asyncBuscaCep sets it, and asyncGetHorariosEntrega reads
        /// its neighbourhood id, including on retries.
        /// </summary>
        Endereco endereco;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.consulta_cep);
            CrashAnalyticsPush.Start();
            // Sets pt-BR culture on the UI thread, where the fee text is later formatted with
            // "C2", so the currency renders in Brazilian style; for example 5.5 shows as R$ 5,50.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // When the activity is recreated, restores the logged-in user from the "savedUsuario"
            // JSON entry if it is present, so LoginHelper carries that user into later API calls.
            if (bundle != null)
            {
                var savedUsuarioJson = bundle.GetString("savedUsuario");
                if (savedUsuarioJson != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuarioJson));
                }
            }

            var btnBack = FindViewById<Button>(Resource.Id.btnBackBottom);

            edtPesquisa = FindViewById<EditText>(Resource.Id.edtPesquisa);

            loader = FindViewById<ProgressBar>(Resource.Id.loader);

            divContent = FindViewById<LinearLayout>(Resource.Id.divContent);
            divEndereco = FindViewById<LinearLayout>(Resource.Id.divEndereco);
            buscaVazia = FindViewById<LinearLayout>(Resource.Id.buscaVazia);
            lblNaoEncontrado = FindViewById<TextView>(Resource.Id.lblNaoEncontrado);

            lblCidade = FindViewById<TextView>(Resource.Id.lblCidade);
            lblBairro = FindViewById<TextView>(Resource.Id.lblBairro);
            lblVrTaxa = FindViewById<TextView>(Resource.Id.lblVrTaxa);

            divHorarios = FindViewById<LinearLayout>(Resource.Id.divHorarios);

            loader2 = FindViewById<ProgressBar>(Resource.Id.loader2);
            listaHorarios = FindViewById<ListView>(Resource.Id.listaHorarios);

            btnBack.Click += (s, e) =>
            {
                OnBackPressed();
            };

            //on keyboard action "Done"
            edtPesquisa.EditorAction += (s, e) =>
            {
                // Only the Done IME action starts a search; other editor actions are ignored.
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    PerformSearch();
                }
            };

            //abre o teclado virtual
            inputHelper = new SoftInputKeyboard(this);
            // Focuses the field and forces the soft keyboard open so the user can type at once.
            edtPesquisa.RequestFocus();
            inputHelper.ShowForced(edtPesquisa, false);
        }

        public void PerformSearch()
        {
            // An invalid CEP stops here with an alert and leaves the current result panels as they
            // were; pressing OK puts focus back on the field.
            if (!RegexValidations.IsValidCEP(edtPesquisa.Text))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Informe um CEP válido.");
                alert.SetPositiveButton("OK", (senderAlert, e2) =>
                {
                    edtPesquisa.RequestFocus();
                });
                alert.Show();
                return;
            }

            //clear content
            divContent.Visibility = ViewStates.Visible;
            // Shows both spinners and hides the previous address, empty-result and schedule
            // panels, so a stale result is not on screen while the new lookup runs.
            loader.Visibility = ViewStates.Visible;
            divEndereco.Visibility = ViewStates.Gone;
            buscaVazia.Visibility = ViewStates.Gone;

            //clear horarios entrega
            loader2.Visibility = ViewStates.Visible;
            divHorarios.Visibility = ViewStates.Gone;

            //fecha o teclado virtual
            inputHelper.HideForced(edtPesquisa);
            // Closes the keyboard and drops focus so the result panels are not covered while
            // loading.
            edtPesquisa.ClearFocus();


            // asyncBuscaCep is async void, so PerformSearch returns before the lookup ends and
            // cannot observe its exceptions.
            asyncBuscaCep();
        }

        /// <summary>
        /// Picks one of four outcomes in this order: a null address (request failure); a non-empty
        /// erro (message from the service); an empty neighbourhood whose city-wide neighbourhood
        /// lookup returns null (no result); otherwise the address panel. Each outcome hides the
        /// main spinner on the UI thread.
        /// </summary>
        public async void asyncBuscaCep()
        {
            var ApiCidades = new Api.Cidades();
            endereco = await ApiCidades.GetEnderecoByCEP(edtPesquisa.Text);

            List<Bairros> bairros = null;

            // A null address gets a generic try-again-later alert instead of a message from the
            // service.
            if (endereco == null)
            {
                Application.SynchronizationContext.Post(_ =>
                {
                    loader.Visibility = ViewStates.Gone;

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage("Ocorreu um erro ao consultar o CEP. Por favor, tente novamente em alguns minutos. Se persistir, entre em contato.");
                    alert.SetTitle("Atenção!");
                    alert.SetPositiveButton("OK", (senderAlert, e2) =>
                    {
                        Console.WriteLine("Button clicked!");
                    });
                    alert.Show();
                }, null);
            }
            else
            if (endereco.erro != "")
            {
                // Any erro value other than the empty string is shown as-is as the alert message.
                Application.SynchronizationContext.Post(_ =>
                {
                    loader.Visibility = ViewStates.Gone;

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Atenção!");
                    alert.SetMessage(endereco.erro);
                    alert.SetPositiveButton("OK", (senderAlert, e2) =>
                    {
                        Console.WriteLine("Button clicked!");
                    });
                    alert.Show();
                }, null);
            }
            else
            if (endereco.bairro == "" && (bairros = await ApiCidades.GetBairrosByCidadeIbge(endereco.ibge)) == null)
            {
                // Reached only when bairro is empty and GetBairrosByCidadeIbge returns null for
                // the address's ibge code. Because && short-circuits, that second request is made
                // only for an empty bairro. The message names the CEP exactly as the user typed
                // it.
                Application.SynchronizationContext.Post(_ =>
                {
                    loader.Visibility = ViewStates.Gone;
                    buscaVazia.Visibility = ViewStates.Visible;
                    lblNaoEncontrado.Text = "Nenhum resultado encontrado para o CEP " + edtPesquisa.Text;
                }, null);

            }
            else
            {
                // Also reached when bairro is empty but the neighbourhood list came back non-null,
                // so the neighbourhood label can be blank here.
                Application.SynchronizationContext.Post(_ =>
                {
                    loader.Visibility = ViewStates.Gone;
                    divEndereco.Visibility = ViewStates.Visible;
                    buscaVazia.Visibility = ViewStates.Gone;

                    lblCidade.Text = endereco.cidade;
                    lblBairro.Text = endereco.bairro;

                    // A null fee means no delivery to this neighbourhood. The label turns red, and
                    // the return skips the schedule panel, which PerformSearch left hidden, so no
                    // slots are requested.
                    if (endereco.vr_taxa_entrega == null)
                    {
                        lblVrTaxa.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                        lblVrTaxa.Text = "Não entregamos";
                        return;
                    }
                    else
                    {
                        lblVrTaxa.SetTextColor(Android.Graphics.Color.ParseColor("#000000"));
                        lblVrTaxa.Text = ((double)endereco.vr_taxa_entrega).ToString("C2");
                    }

                    //horários de entrega
                    divHorarios.Visibility = ViewStates.Visible;

                    // Starts only after the fee is shown and the schedule panel is visible;
                    // loader2 stays on until the slots arrive.
                    asyncGetHorariosEntrega();
                }, null);
            }
        }

        /// <summary>
        /// Fetches delivery slots on a thread-pool thread, blocking on the API task's Result there
        /// rather than on the UI thread, then parses the JSON into a retorno plus horarios shape.
        /// Only a retorno of "ok" fills the list. Any other value, or a parse exception caught
        /// below, shows a retry dialog whose button calls this method again, with loader2 still
        /// visible.
        /// </summary>
        private async void asyncGetHorariosEntrega()
        {
            await Task.Run(() =>
            {
                var EstabelecimentosApi = new Api.Estabelecimentos(LoginHelper);
                // The subdomain comes from the default shared preferences and is an empty string
                // when unset. The neighbourhood id comes from the endereco set by the latest
                // lookup.
                var dados = EstabelecimentosApi.GetHorariosEntregaBySubdominio(preferences.GetString("subdominio", ""), 0, endereco.id_bairro, 1, 99).Result;

                try
                {
                    var anonymousResponse = new { retorno = "", horarios = new List<HorariosEntrega>() };
                    var response = JsonConvert.DeserializeAnonymousType(dados, anonymousResponse);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // Skips the dialog and list update when the activity is closing, since the
                        // call may complete after the user has left the screen.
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
                    // The exception path logs the error and shows a dialog that cannot be
                    // cancelled, so the only way out is to retry.
                    ExceptionTracking.logException("Activities.EscolherHorarioActivity: asyncGetHorariosEntrega", e);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            AlertDialog.Builder d = new AlertDialog.Builder(this);
                            d.SetTitle("Falha na Conexão");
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
