/*
 * Shows a read-only summary of a pending order and sends it to the server when the user confirms.
 * OnCreate reads the payment, delivery and price data from the launching Intent, loads the cart
 * items from the local repository and fills the labels. Tapping the confirm button shows a
 * blocking progress dialog and calls asyncTryFinalizarPedido. That method posts the order on a
 * background task, then goes back to the UI thread to act on the server's "retorno" code. A
 * successful order clears the cart and opens the order summary screen. OnSaveInstanceState stores
 * the user so OnCreate can restore it when the activity is recreated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Views.InputMethods;
using Android.Preferences;
using Android.Graphics;
using Android.Net;
using Android.Views.Animations;

using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using RaltaTor.Helpers;
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RaltaTor.Api;
using ModernHttpClient;

using json = Newtonsoft.Json.JsonConvert;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using static Android.Graphics.ColorFilter;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustNothing)]
    public class FinalizarPedidoActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        DbConnection localdb;
        CarrinhoRepository CarrinhoRep;
        LoginHelper LoginHelper;
        Usuario usuario;
        Android.App.ProgressDialog progressDialog;
        ISharedPreferences preferences;
        /// <summary>
        /// Starts as an empty list but is replaced in OnCreate by the repository's options, and
        /// that list is the one sent to the API and passed to the summary screen.
        /// </summary>
        List<TblPedidoItensOpcoesEVNODOR> opcoesEVNODOR = new List<TblPedidoItensOpcoesEVNODOR>();

        IList<TblPedidoItens> itens;
        /// <summary>
        /// id_tipo_pagto chooses the payment label and whether the online-card extras are read;
        /// both ids default to 0 when the Intent lacks them.
        /// </summary>
        int id_tipo_pagto, id_bandeira_cartao;
        string dbandeira_cartao = "";
        double vr_a_pagar;
        /// <summary>
        /// These stay null unless the matching Intent extras are present, and they are passed as
        /// null to the API in that case.
        /// </summary>
        string cielo_creditcard_id, cielo_cvv, uniqid, last4, uni_num_cartao, uni_cpf_cartao, uni_rg_cartao;
        /// <summary>
        /// 0 means delivery to the user's address; any other value is treated as pickup at the
        /// store.
        /// </summary>
        int modo_entrega;

        /// <summary>
        /// Parsed from the "horarioEscolhidoJson" extra and sent with the order; a local TextView
        /// in OnCreate has the same name, so the field is reached through this.
        /// </summary>
        HorariosEntrega horario_entrega;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_finalizar_pedido);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            CrashAnalyticsPush.Start();

            // The pt-BR culture drives the "C2" currency strings and the DateTime.Parse of the
            // delivery date below, so values are shown and parsed in Brazilian format.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            localdb = new DbConnection();
            CarrinhoRep = new CarrinhoRepository(localdb.getConnection(), this);
            LoginHelper = new LoginHelper(this);

            // After the activity is recreated, the user saved by OnSaveInstanceState is put back
            // into LoginHelper before GetUsuario reads it.
            if (bundle != null)
            {
                var savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(json.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            usuario = LoginHelper.GetUsuario();
            // Without a logged-in user the order can't be built, so the activity returns Canceled
            // to its caller and stops before any view is bound.
            if (usuario == null)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            id_tipo_pagto = Intent.GetIntExtra("id_tipo_pagto", 0);
            id_bandeira_cartao = Intent.GetIntExtra("id_bandeira_cartao", 0);
            dbandeira_cartao = Intent.GetStringExtra("dbandeira_cartao");

            // Only the online payment type (labelled "Pagamento Online" in the switch below)
            // carries the stored card token, CVV, uniqid and last four digits.
            if (id_tipo_pagto == 3)
            {
                cielo_creditcard_id = Intent.GetStringExtra("cielo_creditcard_id");
                cielo_cvv = Intent.GetStringExtra("cielo_cvv");
                uniqid = Intent.GetStringExtra("uniqid");
                last4 = Intent.GetStringExtra("last4");
            }

            // The uni_* card data is read only when "uni_num_cartao" is present; otherwise all
            // three stay null.
            if (Intent.HasExtra("uni_num_cartao"))
            {
                uni_num_cartao = Intent.GetStringExtra("uni_num_cartao");
                uni_cpf_cartao = Intent.GetStringExtra("uni_cpf_cartao");
                uni_rg_cartao = Intent.GetStringExtra("uni_rg_cartao");
            }

            // Without this extra vr_a_pagar stays 0, which the cash label below shows as "Sem
            // troco".
            if (Intent.HasExtra("vr_a_pagar"))
            {
                vr_a_pagar = Intent.GetDoubleExtra("vr_a_pagar", 0);
            }

            modo_entrega = Intent.GetIntExtra("modo_entrega", 0);

            // Missing amounts default to 0. The total is subtotal plus freight minus discount,
            // e.g. 50 + 5 − 10 = 45.
            var vr_frete = Intent.GetDoubleExtra("vr_frete", 0);
            var vr_subtotal = Intent.GetDoubleExtra("vr_subtotal_itens", 0);
            var vr_desconto = Intent.GetDoubleExtra("vr_desconto", 0);
            var vr_total = vr_subtotal + vr_frete - vr_desconto;

            TextView tipo_entrega = FindViewById<TextView>(Resource.Id.tipo_entrega);
            TextView endereco = FindViewById<TextView>(Resource.Id.endereco);
            TextView el_horario_retirada = FindViewById<TextView>(Resource.Id.el_horario_retirada);
            TextView horario_entrega = FindViewById<TextView>(Resource.Id.horario_entrega);
            TextView el_pagar_retirada = FindViewById<TextView>(Resource.Id.el_pagar_retirada);
            TextView pagar_retirada = FindViewById<TextView>(Resource.Id.pagar_retirada);
            TextView forma_pagto = FindViewById<TextView>(Resource.Id.forma_pagto);
            TextView valor_subtotal = FindViewById<TextView>(Resource.Id.valor_subtotal);
            TextView valor_frete = FindViewById<TextView>(Resource.Id.valor_frete);
            TextView valor_total = FindViewById<TextView>(Resource.Id.valor_total);
            LinearLayout ly_desconto = FindViewById<LinearLayout>(Resource.Id.ly_desconto);
            TextView valor_desconto = FindViewById<TextView>(Resource.Id.valor_desconto);

            Button btnFinalizarPedido = FindViewById<Button>(Resource.Id.btnFinalizarPedido);

            ImageView btnVoltar = FindViewById<ImageView>(Resource.Id.btnVoltar);
            btnVoltar.Click += (s, e) =>
            {
                OnBackPressed();
            };

            // For delivery only the address changes and the layout's other labels are kept; pickup
            // relabels the screen and shows the store address from the Intent.
            if (modo_entrega == 0)
                endereco.Text = usuario.endereco.PrintEnderecoCompleto();
            else
            {
                tipo_entrega.Text = "Retirar na Loja (click and collect)";
                endereco.Text = Intent.GetStringExtra("endereco_estabelecimento");
                el_horario_retirada.Text = "Horário de Retirada";
                pagar_retirada.Text = "Pagar na Retirada";
            }

            // The chosen time slot is required. The start and end times are cut to their first
            // five characters, e.g. "18:00:00" becomes "18:00". The date part is added only when
            // dt_entrega is not null.
            this.horario_entrega = json.DeserializeObject<HorariosEntrega>(Intent.GetStringExtra("horarioEscolhidoJson"));
            horario_entrega.Text = this.horario_entrega.ddia_semana_entrega
                + (this.horario_entrega.dt_entrega != null ? " (" + DateTime.Parse(this.horario_entrega.dt_entrega).ToString("dd/MM") + ")" : "")
                + ", de " + this.horario_entrega.horario_ini_entrega.Substring(0, 5)
                + " às " + this.horario_entrega.horario_fim_entrega.Substring(0, 5);

            string txt_pagto = "";
            switch (id_tipo_pagto)
            {
                // Cash shows the change amount only when vr_a_pagar is above zero. Unknown payment
                // types fall back to the card brand text alone.
                case 1: txt_pagto = "Dinheiro - " + (vr_a_pagar > 0 ? "Troco para " + vr_a_pagar.ToString("C2") : "Sem troco"); break;
                case 2: txt_pagto = "Cartão de Crédito - " + dbandeira_cartao; break;
                case 3: txt_pagto = "Pagamento Online - " + dbandeira_cartao + " **** " + last4; break;
                case 4: txt_pagto = "Cartão de Débito - " + dbandeira_cartao; break;
                case 6: txt_pagto = "Vale Refeição - " + dbandeira_cartao; break;
                case 7: txt_pagto = "Vale Alimentação - " + dbandeira_cartao; break;
                default: txt_pagto = dbandeira_cartao; break;
            }
            forma_pagto.Text = txt_pagto;

            valor_subtotal.Text = vr_subtotal.ToString("C2");
            valor_frete.Text = vr_frete.ToString("C2");
            valor_total.Text = vr_total.ToString("C2");

            // The discount is shown as a negative currency value, and its row is made visible only
            // when there is a discount; otherwise it keeps its layout visibility.
            if (vr_desconto > 0)
            {
                valor_desconto.Text = (vr_desconto * -1).ToString("C2");
                ly_desconto.Visibility = ViewStates.Visible;
            }

            // The cart is read once here. This snapshot is what gets sent and later serialized for
            // the summary screen, even after the cart is cleared.
            itens = CarrinhoRep.GetPedidoItens();
            opcoesEVNODOR = CarrinhoRep.GetPedidoItensOpcoesEVNODOR();

            // The non-cancelable progress dialog blocks further taps while the request runs. The
            // call is not awaited, so the handler returns right away.
            btnFinalizarPedido.Click += (c, e) =>
            {
                btnFinalizarPedido.StartAnimation(new AlphaAnimation(1F, 0.8F));

                progressDialog = new Android.App.ProgressDialog(this);
                progressDialog.SetTitle("Carregando");
                progressDialog.Indeterminate = true;
                progressDialog.SetProgressNumberFormat("");
                progressDialog.SetProgressNumberFormat("");
                progressDialog.SetCancelable(false);
                progressDialog.SetMessage("Realizando pedido ...");
                progressDialog.Show();

                asyncTryFinalizarPedido();
            };
        }

        /// <summary>
        /// Runs the whole request on a thread-pool task. Every UI change is posted to the main
        /// thread through Application.SynchronizationContext, and progressDialog is dismissed there
        /// in each outcome.
        /// </summary>
        public async Task asyncTryFinalizarPedido()
        {
            await Task.Run(async () =>
            {
                // The app's version name is sent with the order.
                Android.Content.PM.PackageInfo pInfo = this.PackageManager.GetPackageInfo(this.PackageName, 0);
                String version = pInfo.VersionName;
                // The city id passed to the API is 10 for the "hscval" subdomain and 1 for every
                // other value, including an empty one.
                var id_cidade = preferences.GetString("subdominio", "") == "hscval" ? 10 : 1;

                RaltaTor.Api.Estabelecimentos Api = new RaltaTor.Api.Estabelecimentos(LoginHelper);
                // Parts and add-ons are always sent as empty lists, and the two null arguments are
                // passed as they stand. The voucher id, promo code and the two substitution flags
                // come straight from the Intent.
                var response = await Api.TryFinalizarPedido(
                    preferences.GetString("subdominio", ""),
                    usuario,
                    itens,
                    new List<TblPedidoItensPartes>(),
                    new List<TblPedidoItensAdicionais>(),
                    opcoesEVNODOR,
                    id_tipo_pagto,
                    id_bandeira_cartao,
                    vr_a_pagar,
                    cielo_creditcard_id,
                    cielo_cvv,
                    uniqid,
                    dbandeira_cartao,
                    preferences.GetString("push_notification_token", ""),
                    Intent.GetIntExtra("id_voucher", 0),
                    version,
                    modo_entrega,
                    Intent.GetStringExtra("codigo_promocional"),
                    id_cidade,
                    this.horario_entrega,
                    null,
                    null,
                    Intent.GetBooleanExtra("substituir_produtos", false),
                    Intent.GetBooleanExtra("avisar_alteracoes", false),
                    uni_num_cartao,
                    uni_cpf_cartao,
                    uni_rg_cartao
                );

                try
                {
                    // The anonymous object is only a template for DeserializeAnonymousType. If the
                    // result is null, the template itself is used, and its empty retorno falls
                    // through to the generic failure branch.
                    var definition = new { retorno = "", id_pedido = 0 };                    
                    var json = JsonConvert.DeserializeAnonymousType(response, definition) ?? definition;

                    // The dialog and every branch below touch views, so they must run on the UI
                    // thread rather than inside Task.Run.
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();

                        // On "unauthorized" the stored user is cleared and the login screen is
                        // started; its result returns to this activity under request code 2.
                        if (json.retorno == "unauthorized")
                        {                            
                            LoginHelper.ClearUsuario(Application);
                            
                            var intent = new Intent(this, typeof(LoginActivity));
                            StartActivityForResult(intent, 2);
                        }
                        else if (json.retorno == "fora-de-horario")
                        {
                            // Outside opening hours the dialog can't be dismissed. Its only button
                            // returns to MainActivity with ClearTop and NewTask and finishes this
                            // activity.
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle("Fora do Horário");
                            builder.SetCancelable(false);
                            builder.SetMessage("Desculpe, não estamos aceitando pedidos neste horário.");
                            builder.SetPositiveButton("Cancelar Pedido", delegate
                            {
                                Intent intent = new Intent(this, typeof(MainActivity));
                                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                                StartActivity(intent);
                                Finish();
                            });
                            builder.Show();
                        }
                        else if (json.retorno == "sem-entrega")
                        {
                            // Same flow as outside opening hours, used when the address has no
                            // delivery: the only way out is back to MainActivity.
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle("Atenção!");
                            builder.SetCancelable(false);
                            builder.SetMessage("Desculpe, não estamos aceitando pedidos para seu endereço no momento.");
                            builder.SetPositiveButton("Cancelar Pedido", delegate
                            {
                                Intent intent = new Intent(this, typeof(MainActivity));
                                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                                StartActivity(intent);
                                Finish();
                            });
                            builder.Show();
                        }
                        else if (json.retorno == "codigo-invalido")
                        {
                            // The dialogs for an invalid code, a card failure and an invalid card
                            // brand can be dismissed and leave the user on this screen. Their OK
                            // button only writes to the console.
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle("Código Promocional Inválido");
                            builder.SetMessage("O código promocional informado não é válido. Ele pode ter expirado ou atingido o limite de usuários divulgado.");
                            builder.SetPositiveButton("OK", delegate { Console.WriteLine("Button clicked"); });
                            builder.Show();
                        }
                        else if (json.retorno == "falha-cartao")
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle("Falha no Pagamento");
                            builder.SetMessage("Desculpe, não foi possível processar o pagamento online com o cartão informado. Confira os dados informados e tente novamente.");
                            builder.SetPositiveButton("OK", delegate { Console.WriteLine("Button clicked"); });
                            builder.Show();
                        }
                        else if (json.retorno == "bandeira-cartao-invalida")
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle("Falha no Pagamento");
                            // The brand name shown is the one passed in the Intent, not one
                            // returned by the server.
                            builder.SetMessage("Desculpe, a bandeira " + dbandeira_cartao + " não é aceita para pagamento online.");
                            builder.SetPositiveButton("OK", delegate { Console.WriteLine("Button clicked"); });
                            builder.Show();
                        }                        
                        else if (json.retorno != "ok")
                        {
                            // Any value other than "ok", including the empty retorno from a null
                            // response, offers a retry that runs the full request again with the
                            // same data.
                            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            builder.SetTitle("Falha na Conexão");
                            builder.SetMessage("Não foi possível salvar os dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            builder.SetPositiveButton("Tentar novamente", delegate { asyncTryFinalizarPedido(); });
                            builder.Show();
                        }
                        else
                        {
                            // The user is read again from LoginHelper before the delivery address
                            // is built for the summary. The cart is cleared only after the server
                            // confirmed with "ok".
                            usuario = LoginHelper.GetUsuario();
                            CarrinhoRep.Limpar();
                            
                            // The summary screen gets the new order id, the raw time-slot JSON,
                            // the payment and delivery details, and the items and options
                            // serialized from the in-memory snapshot. This activity is not
                            // finished here.
                            var intent = new Intent(this, typeof(ResumoPedidoEVNODORActivity));
                            intent.PutExtra("id_pedido", json.id_pedido);
                            intent.PutExtra("horario_entrega", Intent.GetStringExtra("horarioEscolhidoJson"));
                            intent.PutExtra("tipo_pagto", this.id_tipo_pagto);
                            intent.PutExtra("dbandeira", this.dbandeira_cartao);
                            intent.PutExtra("modo_entrega", this.modo_entrega);
                            intent.PutExtra("endereco", this.modo_entrega == 0 ? usuario.endereco.PrintEnderecoCompleto() : Intent.GetStringExtra("endereco_estabelecimento"));
                            intent.PutExtra("itensJson", JsonConvert.SerializeObject(itens));
                            intent.PutExtra("opcoesJson", JsonConvert.SerializeObject(opcoesEVNODOR));
                            StartActivity(intent);
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    // Exceptions thrown while parsing the response or posting to the UI thread are
                    // logged before the connection-failure dialog is shown.
                    RaltaTor.Helpers.ExceptionTracking.logException("Activities.FinalizarPedidoActivity: asyncTryFinalizarPedido", e);
                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();

                        AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        builder.SetTitle("Falha na Conexão");
                        // This dialog can't be dismissed, so retrying is the only way to leave it.
                        builder.SetCancelable(false);
                        builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        builder.SetPositiveButton("Tentar novamente", delegate { asyncTryFinalizarPedido(); });
                        builder.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// The user is serialized as JSON under "savedUsuario", the key OnCreate reads from the
        /// bundle. Nothing is saved when no user is loaded.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
            {
                var serialized = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", serialized);
            }
            base.OnSaveInstanceState(outState);
        }
    }
}
