/*
 * Lets the customer pick how an order will be paid, then passes that choice and the order values
 * it received to FinalizarPedidoActivity. OnCreate restores the user and starts
 * asyncGetFormasPagto, whose result fills the type list. Checking a type runs EscolherTipo, which
 * either opens a sheet (change, brand, store card data) or loads the saved cards. Each completed
 * choice ends in Selecionar, the one place that writes the payment fields. Cancelar and Marcar put
 * the radio back on the last completed type. Network work runs in Task.Run and returns to the UI
 * thread through the application's SynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// The store's payment types: cash (with change), a brand for a card or voucher paid on delivery,
    /// a saved card for online payment (3), the store card's data (5). The order values received from
    /// the notes screen go on to FinalizarPedidoActivity with the payment.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EscolherFormaPagtoActivity : AppCompatActivity
    {
        ISharedPreferences preferences;
        LoginHelper LoginHelper;
        Usuario usuario;
        /// <summary>
        /// Shown while the saved cards load; created in EscolherTipo and dismissed by
        /// asyncGetCartoes on every outcome.
        /// </summary>
        ProgressDialog progressDialog;

        ProgressBar loader;
        ListView listaTiposPagto;
        TextView lblFormaPagto;
        LinearLayout lytCartoes;
        ListView listaCartoes;
        TextView lblSemCartao;
        Button btnContinuar;
        ListaTiposPagtoAdapter adapter;
        ListaCartoesAdapter cartoesAdapter;
        /// <summary>
        /// The server's payment types; EscolherCartao looks up type 3 here to find brand ids.
        /// </summary>
        List<TiposFormasPagto> tiposPagto;
        /// <summary>
        /// Starts empty and is replaced whole each time the cards load; the row handler reads this
        /// field at click time.
        /// </summary>
        List<Cartoes> cartoes = new List<Cartoes>();

        // The payment chosen so far; id_tipo_pagto 0 until one is complete.
        int id_tipo_pagto, id_bandeira_cartao;
        /// <summary>
        /// Empty for types without a brand, null while nothing is chosen.
        /// </summary>
        string dbandeira_cartao;
        /// <summary>
        /// The amount the customer will pay cash with, so change can be prepared; null means no
        /// change.
        /// </summary>
        double? vr_a_pagar;
        /// <summary>
        /// Set only by EscolherCartao, after Selecionar has cleared it, so it is non-null only for
        /// an online payment.
        /// </summary>
        Cartoes cartao;
        /// <summary>
        /// uniqid comes from the gateway registration in asyncGetCartoes; the uni_ fields are
        /// filled only by InformarDadosCyleno.
        /// </summary>
        string uniqid, uni_num_cartao, uni_cpf_cartao, uni_rg_cartao;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EscolherFormaPagtoActivity);
            CrashAnalyticsPush.Start();
            // Sets the culture so ToString("C2") gives reais with a comma decimal separator, such
            // as R$ 12,50.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            // After the process is recreated, the saved user goes back into LoginHelper before
            // GetUsuario reads it.
            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            usuario = LoginHelper.GetUsuario();

            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            listaTiposPagto = FindViewById<ListView>(Resource.Id.listaTiposPagto);
            lblFormaPagto = FindViewById<TextView>(Resource.Id.lblFormaPagto);
            lytCartoes = FindViewById<LinearLayout>(Resource.Id.lytCartoes);
            listaCartoes = FindViewById<ListView>(Resource.Id.listaCartoes);
            lblSemCartao = FindViewById<TextView>(Resource.Id.lblSemCartao);
            btnContinuar = FindViewById<Button>(Resource.Id.btnContinuar);

            FindViewById<ImageView>(Resource.Id.btnVoltar).Click += delegate { OnBackPressed(); };
            FindViewById<Button>(Resource.Id.btnCadastrarCartao).Click += delegate
            {
                StartActivityForResult(new Intent(this, typeof(MeusCartoesActivity)), 3);
            };
            btnContinuar.Click += BtnContinuarClick;

            // Not awaited: OnCreate returns with the loader showing while the types load.
            asyncGetFormasPagto();
        }

        async Task asyncGetFormasPagto()
        {
            await Task.Run(() =>
            {
                // Blocks the worker thread until the request finishes; a missing subdominio
                // preference is sent as an empty string.
                var tipos = new Api.Estabelecimentos(LoginHelper).GetFormasPagto(preferences.GetString("subdominio", "")).Result;

                // Views may only be touched on the UI thread, so the result is posted back there.
                Application.SynchronizationContext.Post(_ =>
                {
                    // The screen was closed while loading, so there is nothing to show.
                    if (IsFinishing)
                        return;

                    // A null list means the request failed. The loader stays visible, and the
                    // non-cancelable dialog leaves retrying as the only way on.
                    if (tipos == null)
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) => { asyncGetFormasPagto(); });
                        alert.Show();
                        return;
                    }

                    loader.Visibility = ViewStates.Gone;
                    tiposPagto = tipos;
                    adapter = new ListaTiposPagtoAdapter(this, tiposPagto);
                    // The adapter reports a row position, which maps to the type at the same
                    // index.
                    adapter.OnRadioChecked += pos => EscolherTipo(tiposPagto[pos]);
                    listaTiposPagto.Adapter = adapter;
                }, null);
            });
        }

        /// <summary>
        /// Each type asks for what it needs; a sheet closed without a choice keeps the payment chosen
        /// before.
        /// </summary>
        void EscolherTipo(TiposFormasPagto tipo)
        {
            // Checks the tapped row at once so it shows checked while a sheet is open; Cancelar
            // reverts it if the sheet closes without a choice.
            Marcar(tipo.id_tipo_pagto);
            if (tipo.id_tipo_pagto == 1)
            {
                // Order total for the change sheet, with missing extras counted as 0; for example
                // 50 + 8 − 5 gives 53.
                var total = Intent.GetDoubleExtra("vr_subtotal_itens", 0) + Intent.GetDoubleExtra("vr_frete", 0) - Intent.GetDoubleExtra("vr_desconto", 0);
                var troco = new InformarTrocoFragment(total);
                troco.OnConfirmed += valor =>
                {
                    troco.Dismiss();
                    // Cash carries no brand, so the id is 0 and the name is empty; valor is the
                    // change amount or null.
                    Selecionar(tipo.id_tipo_pagto, 0, "", valor);
                    // For a valor of 100 this reads "<type> - Troco para R$ 100,00".
                    lblFormaPagto.Text = tipo.dtipo_pagto + " - " + (valor != null ? "Troco para " + ((double)valor).ToString("C2") : "Sem troco");
                };
                troco.OnCanceled += Cancelar;
                troco.Show(SupportFragmentManager, "informarTroco");
            }
            else if (tipo.id_tipo_pagto == 3)
            {
                // The brand is the saved card's, paid now: the server refuses one it doesn't take online.
                Selecionar(0, 0, null, null);
                // Selecionar(0, …) cleared the previous payment and unchecked everything through
                // Marcar(0); this checks type 3 again and shows the card area, while Continue
                // stays disabled until a card is picked.
                Marcar(tipo.id_tipo_pagto);
                progressDialog = new ProgressDialog(this);
                progressDialog.SetTitle("Carregando");
                progressDialog.Indeterminate = true;
                progressDialog.SetCancelable(false);
                progressDialog.SetMessage("Carregando cartões ...");
                progressDialog.Show();
                // Not awaited; the progress dialog is dismissed inside asyncGetCartoes.
                asyncGetCartoes();
            }
            else if (tipo.formas_pagto == null || tipo.formas_pagto.Count == 0)
            {
                // A type with no brands is complete as soon as it is checked.
                Selecionar(tipo.id_tipo_pagto, 0, "", null);
                lblFormaPagto.Text = tipo.dtipo_pagto;
            }
            else
            {
                var bandeiras = new EscolherBandeiraFragment(tipo);
                bandeiras.OnRowClick += (id_tipo, id_bandeira, dbandeira) =>
                {
                    bandeiras.Dismiss();
                    // Type 5 commits nothing yet: the choice is made only when its extra data is
                    // confirmed, so cancelling there keeps the earlier payment.
                    if (id_tipo == 5)
                        InformarDadosCyleno(id_tipo, id_bandeira, dbandeira);
                    else
                    {
                        Selecionar(id_tipo, id_bandeira, dbandeira, null);
                        lblFormaPagto.Text = tipo.dtipo_pagto + " - " + dbandeira;
                    }
                };
                bandeiras.OnCanceled += Cancelar;
                bandeiras.Show(SupportFragmentManager, "escolherBandeira");
            }
        }

        /// <summary>
        /// Asks for the store card's number, CPF and RG, and only on confirmation makes the chosen
        /// brand the payment.
        /// </summary>
        void InformarDadosCyleno(int id_tipo, int id_bandeira, string dbandeira)
        {
            var dados = new InformarDadosCylenoFragment(this);
            dados.OnConfirmed += (num, cpf, rg) =>
            {
                dados.Dismiss();
                // Selecionar comes first because it resets the uni_ fields, which are then filled.
                Selecionar(id_tipo, id_bandeira, dbandeira, null);
                uni_num_cartao = num;
                uni_cpf_cartao = cpf;
                uni_rg_cartao = rg;
                // Spaces are stripped and the digits from index 12 are shown; "1234 5678 9012
                // 3456" shows as "3456".
                lblFormaPagto.Text = dbandeira + " **** " + num.Replace(" ", "").Substring(12);
            };
            dados.OnCanceled += Cancelar;
            dados.Show(SupportFragmentManager, "informarDadosCyleno");
        }

        /// <summary>
        /// The one writer of the payment fields. Every call wipes the card and store-card data, so
        /// callers set those afterwards. An id_tipo of 0 means no payment: the label is hidden and
        /// Continue is disabled.
        /// </summary>
        void Selecionar(int id_tipo, int id_bandeira, string dbandeira, double? valor)
        {
            id_tipo_pagto = id_tipo;
            id_bandeira_cartao = id_bandeira;
            dbandeira_cartao = dbandeira;
            vr_a_pagar = valor;
            cartao = null;
            uni_num_cartao = uni_cpf_cartao = uni_rg_cartao = null;

            Marcar(id_tipo);
            lblFormaPagto.Visibility = id_tipo > 0 ? ViewStates.Visible : ViewStates.Gone;
            btnContinuar.Enabled = id_tipo > 0;
        }

        /// <summary>
        /// A sheet was closed without a choice; this re-checks the last completed type, and 0
        /// leaves every row unchecked.
        /// </summary>
        void Cancelar()
        {
            Marcar(id_tipo_pagto);
        }

        /// <summary>
        /// The checked type, with the saved cards below it for online payment.
        /// </summary>
        void Marcar(int id_tipo)
        {
            // Needs the type adapter, which exists once asyncGetFormasPagto has succeeded.
            adapter.UpdateChecked(id_tipo);
            adapter.NotifyDataSetChanged();
            // The saved cards are visible only while type 3 is checked.
            lytCartoes.Visibility = id_tipo == 3 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The saved cards, and the device's registration with the card gateway (uniqid) that goes with
        /// an online payment.
        /// </summary>
        async Task asyncGetCartoes()
        {
            await Task.Run(() =>
            {
                // Blocks the worker thread until the cards reply arrives.
                var strResponse = new UsuariosApp(LoginHelper).GetCartoes(usuario).Result;
                try
                {
                    var response = JsonConvert.DeserializeAnonymousType(strResponse, new { retorno = "", cartoes = new List<Cartoes>() });
                    // The device is registered with the card gateway only when cards came back,
                    // and this waits for it too.
                    if (response.retorno == "ok")
                        uniqid = new Cielo().asyncRegistraDadosDispositivo().Result;

                    Application.SynchronizationContext.Post(_ =>
                    {
                        AndroidUtils.dismissProgressDialog(progressDialog);
                        // An expired session sends the user to login (request code 1);
                        // OnActivityResult reloads the cards or closes the screen.
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                        }
                        else if (response.retorno != "ok")
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) => { asyncGetCartoes(); });
                            alert.Show();
                        }
                        else
                        {
                            // Login may have refreshed the user, so the copy is read again.
                            usuario = LoginHelper.GetUsuario();
                            cartoes = response.cartoes;
                            // An empty list shows the no-card message above the empty list.
                            lblSemCartao.Visibility = cartoes.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                            cartoesAdapter = new ListaCartoesAdapter(this, cartoes);
                            cartoesAdapter.OnRowClick += (s, pos) => EscolherCartao(cartoes[pos]);
                            listaCartoes.Adapter = cartoesAdapter;
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    // A reply that can't be parsed, or a failed gateway registration, ends here
                    // with the same retry dialog.
                    ExceptionTracking.logException("Activities.EscolherFormaPagtoActivity: asyncGetCartoes", e);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        AndroidUtils.dismissProgressDialog(progressDialog);
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) => { asyncGetCartoes(); });
                        alert.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// Finds the brand id by matching the card's brand name, ignoring case, in type 3's brands
        /// ("VISA" matches "Visa"). The id is parsed from its string form, and no match gives 0.
        /// </summary>
        void EscolherCartao(Cartoes escolhido)
        {
            var bandeira = tiposPagto.First(t => t.id_tipo_pagto == 3).formas_pagto?
                .FirstOrDefault(f => string.Equals(f.dbandeira, escolhido.dbandeira, StringComparison.OrdinalIgnoreCase));
            Selecionar(3, bandeira != null ? int.Parse(bandeira.id_bandeira_cartao) : 0, escolhido.dbandeira, null);
            // Set after Selecionar, which clears it.
            cartao = escolhido;
            // Lets the adapter mark the chosen card among the current list.
            cartoesAdapter.UpdateItems(cartoes, escolhido);
            cartoesAdapter.NotifyDataSetChanged();
            lblFormaPagto.Text = "Pagamento Online - " + escolhido.dbandeira + " **** " + escolhido.last4;
        }

        /// <summary>
        /// Reachable only while Continue is enabled, that is with id_tipo_pagto above 0.
        /// </summary>
        void BtnContinuarClick(object sender, EventArgs e)
        {
            // A short fade as tap feedback.
            btnContinuar.StartAnimation(new AlphaAnimation(1F, 0.8F));

            Intent intent = new Intent(this, typeof(FinalizarPedidoActivity));
            intent.PutExtra("id_tipo_pagto", id_tipo_pagto);
            intent.PutExtra("id_bandeira_cartao", id_bandeira_cartao);
            intent.PutExtra("dbandeira_cartao", dbandeira_cartao);
            // Sent only when change is wanted; if the extra is absent, no change is needed.
            if (vr_a_pagar != null)
                intent.PutExtra("vr_a_pagar", (double)vr_a_pagar);
            // The saved card's extras and the gateway registration go only with an online payment.
            if (cartao != null)
            {
                intent.PutExtra("cielo_creditcard_id", cartao.cielo_creditcard_id);
                intent.PutExtra("cielo_cvv", cartao.cielo_cvv);
                intent.PutExtra("last4", cartao.last4);
                intent.PutExtra("uniqid", uniqid);
            }
            // Present only after a type 5 brand was confirmed with its data.
            if (uni_num_cartao != null)
            {
                intent.PutExtra("uni_num_cartao", uni_num_cartao);
                intent.PutExtra("uni_cpf_cartao", uni_cpf_cartao);
                intent.PutExtra("uni_rg_cartao", uni_rg_cartao);
            }

            // The order values go on as they came.
            intent.PutExtra("vr_subtotal_itens", Intent.GetDoubleExtra("vr_subtotal_itens", 0));
            intent.PutExtra("vr_frete", Intent.GetDoubleExtra("vr_frete", 0));
            intent.PutExtra("vr_desconto", Intent.GetDoubleExtra("vr_desconto", 0));
            intent.PutExtra("modo_entrega", Intent.GetIntExtra("modo_entrega", 0));
            intent.PutExtra("endereco_estabelecimento", Intent.GetStringExtra("endereco_estabelecimento"));
            intent.PutExtra("horarioEscolhidoJson", Intent.GetStringExtra("horarioEscolhidoJson"));
            intent.PutExtra("substituir_produtos", Intent.GetBooleanExtra("substituir_produtos", false));
            intent.PutExtra("avisar_alteracoes", Intent.GetBooleanExtra("avisar_alteracoes", false));
            // A voucher takes precedence: the promotional code is forwarded only when no voucher
            // came in.
            if (Intent.HasExtra("id_voucher"))
                intent.PutExtra("id_voucher", Intent.GetIntExtra("id_voucher", 0));
            else if (Intent.HasExtra("codigo_promocional"))
                intent.PutExtra("codigo_promocional", Intent.GetStringExtra("codigo_promocional"));
            // Started normally, not for result, so this screen stays behind it.
            StartActivity(intent);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Back from login or from Meus Cartões the cards are loaded again, to be chosen again; a
            // cancelled login closes this screen.
            if (requestCode == 1 && resultCode != Result.Ok)
            {
                SetResult(Result.Canceled);
                Finish();
            }
            else if (requestCode == 1 || requestCode == 3)
            {
                // The earlier choice is cleared, type 3 stays checked with its card area, and the
                // list reloads so a new or removed card shows.
                usuario = LoginHelper.GetUsuario();
                Selecionar(0, 0, null, null);
                Marcar(3);
                asyncGetCartoes();
            }
        }

        /// <summary>
        /// Saves the user as JSON; OnCreate reads it back under the same key.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
            {
                outState.PutString("savedUsuario", JsonConvert.SerializeObject(usuario));
            }

            base.OnSaveInstanceState(outState);
        }
    }
}
