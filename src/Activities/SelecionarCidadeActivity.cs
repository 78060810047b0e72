/*
 * Lets the user pick one of two cities, each tied to a numeric id and a subdomain. If the user
 * picks a city other than the stored one while the cart has items, a dialog asks for confirmation
 * and clears the cart before going on. SelecionarCidade saves the city to the local database and
 * fetches the establishment for the subdomain on a background task. Back on the UI thread, it
 * stores the establishment's settings in the default shared preferences and opens MainActivity.
 * The "subdominio" preference written there is what showDialog reads on the next visit to decide
 * the current city.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using Newtonsoft.Json;
using AndroidX.AppCompat.App;
using Android.Graphics;
using System.Threading;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SelecionarCidadeActivity : AppCompatActivity
    {
        /// <summary>
        /// Default shared preferences, which showDialog reads to find the current city.
        /// </summary>
        ISharedPreferences preferences;
        DbConnection localdb;
        LinearLayout loaderLayout;
        Button btnBP;
        Button btnVAL;
        CarrinhoRepository carrinhoRep;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SelecionarCidade);

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            //Initialize Crash Analytics Push
            CrashAnalyticsPush.Start();
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);
            localdb = new DbConnection();
            btnBP = FindViewById<Button>(Resource.Id.myButton1);
            btnVAL = FindViewById<Button>(Resource.Id.myButton2);
            loaderLayout = FindViewById<LinearLayout>(Resource.Id.loaderLayout);

            // The cart repository shares the local database connection opened just above.
            carrinhoRep = new CarrinhoRepository(localdb.db, this);


            // Each button passes its fixed city id and display name. Ids 1 and 10 are the only
            // ones used here.
            btnBP.Click += delegate {
                showDialog(1, "Barra do Piraí/RJ");
            };


            btnVAL.Click += delegate {
                showDialog(10, "Valença/RJ");
            };
        }

        public void showDialog(int id_cidade, string dcidade_uf)
        {

            IList<TblPedidoItens> pedidoItens = carrinhoRep.GetPedidoItens();

            // The current city is taken from the stored subdomain. "evnodor" maps to 1, and any other
            // value, including none stored yet, maps to 10.
            int idCidadeAtual = preferences.GetString("subdominio", "") == "evnodor" ? 1 : 10;

            // The warning appears only when the cart has items and the chosen city differs from
            // the current one. For example, with nothing stored the current city is 10: choosing
            // id 10 with items skips the dialog, while choosing id 1 shows it.
            if (pedidoItens.Count > 0 && idCidadeAtual != id_cidade)
            {
                AlertDialog.Builder dlg = new AlertDialog.Builder(this);
                dlg.SetTitle("Atenção!");
                dlg.SetMessage("Ao trocar de cidade, você perderá os itens do seu carrinho.");
                // The positive button is the one that cancels, leaving cart and city unchanged.
                // "Continuar" sits on the negative button and clears the cart before selecting.
                dlg.SetPositiveButton("Cancelar", (s, e) => { Console.WriteLine("Button clicked"); });
                dlg.SetNegativeButton("Continuar", (s, e) => { carrinhoRep.Limpar(); SelecionarCidade(id_cidade, dcidade_uf); });
                dlg.Show();
                return;
            }
            SelecionarCidade(id_cidade, dcidade_uf);
        }



        public void SelecionarCidade(int id_cidade, string dcidade_uf)
        {
            // Neither outcome below hides the loader. The failure path ends the task's activities
            // and the success path opens MainActivity.
            loaderLayout.Visibility = ViewStates.Visible;
            // The city goes into the local database before the network call, so it is stored even
            // when the fetch fails.
            localdb.setConfigCidade(id_cidade, dcidade_uf);

            // Only id 1 maps to "evnodor", and every other id maps to "hscval". This is the inverse of
            // the mapping in showDialog.
            string subDominio = id_cidade == 1 ? "evnodor" : "hscval";

            // The request runs off the UI thread, and every dialog or activity change goes back
            // through the application's SynchronizationContext.
            Task.Run(async () =>
            {
                RaltaTor.Api.Estabelecimentos estabelecimentosApp = new RaltaTor.Api.Estabelecimentos(new LoginHelper(this));
                RaltaTor.Models.Estabelecimentos estabelecimento = await estabelecimentosApp.GetEstabelecimento(subDominio, 0);

                // A null establishment is treated as a connection failure. The dialog can't be
                // cancelled, and its button closes all activities in this task through
                // FinishAffinity.
                if (estabelecimento == null)
                {
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        AlertDialog.Builder dlg2 = new AlertDialog.Builder(this);
                        dlg2.SetTitle("Falha na Conexão");
                        dlg2.SetMessage("Por favor, verifique sua conexão com a Internet e tente novamente.");
                        dlg2.SetPositiveButton("Entendi", (s, e) => { this.FinishAffinity(); });
                        dlg2.SetCancelable(false);
                        dlg2.Show();
                    }, null);

                    return;
                }

                Android.App.Application.SynchronizationContext.Post(_ =>

                {
                    // The subdomain is written only after a successful fetch, so a failed attempt
                    // leaves showDialog's idea of the current city unchanged.
                    var preferencias = PreferenceManager.GetDefaultSharedPreferences(Application);
                    ISharedPreferencesEditor prefEdit = preferencias.Edit();
                    prefEdit.PutString("subdominio", subDominio);
                    prefEdit.PutString("logo_cliente", "pelvario.png");
                    prefEdit.PutString("empresa", "Mercado Modelo");
                    prefEdit.PutString("ramo_atuacao", "Supermercados");
                    // Fixed brand values are written alongside data from the fetched record: the
                    // minimum order value, the delivery and pickup flags, the address and the
                    // cover list. The cover list is stored as a JSON string because preferences
                    // hold only simple values.
                    prefEdit.PutFloat("vr_minimo_pedido", estabelecimento.vr_minimo_pedido);

                    prefEdit.PutBoolean("permite_delivery", estabelecimento.permite_delivery);
                    prefEdit.PutBoolean("permite_retirada", estabelecimento.permite_retirada);
                    prefEdit.PutString("endereco_completo", estabelecimento.endereco_completo);

                    prefEdit.PutString("jsonCapas", JsonConvert.SerializeObject(estabelecimento.capas));

                    // Commit writes synchronously, so the MainActivity started next reads the new
                    // values.
                    prefEdit.Commit();

                    StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
                }, null);
            });


        }

    }
}
