/*
 * Shows the cart to the user, keeps its totals current and sends the order on to choosing a time
 * slot. OnCreate loads the items from the local repository, wires the adapter and buttons, and
 * starts two background chains. asyncAtualizarCarrinho syncs prices with the server.
 * asyncLoadFrete fetches the delivery fee and then hands off to asyncLoadCupons. Each call runs
 * inside Task.Run and posts its result back to the UI thread, where it updates shared fields such
 * as _vrFrete, isencoes, voucher and codigoPromocional. UpdateTotal recomputes subtotal, fee,
 * discount and the finish button from those fields, and at most one discount is active: a user
 * coupon or a typed promo code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using Newtonsoft.Json;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CarrinhoActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Default shared preferences. They supply the store subdomain sent with each API call
        /// here, the store minimum order and the store address shown for pickup.
        /// </summary>
        private ISharedPreferences preferences;

        private DbConnection localdb;
        private LoginHelper LoginHelper;
        private Usuario usuario;
        /// <summary>
        /// Cart rows held by this screen and read by UpdateTotal and the remove handler. The field
        /// is replaced by a fresh repository read after the server sync and by an empty list after
        /// clearing. Any change to it must also reach the adapter.
        /// </summary>
        private List<TblPedidoItens> itens;
        private CarrinhoRepository CarrinhoRep;
        private LinearLayout loader;
        private TextView lblTotal;
        private TextView lblFrete;
        private TextView lblVrDesconto;
        private Button btnFinalizarPedido;
        /// <summary>
        /// Store address read from preferences. It appears in the pickup dialog, can be copied to
        /// the clipboard, and is passed on to the slot screen.
        /// </summary>
        private string endereco_estabelecimento;
        /// <summary>
        /// Fee charged on the order after exemptions and after a fee-only code. Null means delivery
        /// is unavailable for the address or the fee has not loaded. UpdateTotal resets it from
        /// _vrFreteOriginal at the start of every run, then applies reductions again.
        /// </summary>
        private double? _vrFrete = null;
        /// <summary>
        /// Fee as returned by the server, or 0 for pickup. It is kept apart so that reductions do
        /// not compound. Example: without the reset, a 50% fee code on 8.00 would give 4.00 on one
        /// recalculation and 2.00 on the next.
        /// </summary>
        private double? _vrFreteOriginal = null;
        /// <summary>
        /// Coupons returned for the user by asyncLoadCupons. LblCupomClick builds its radio buttons
        /// from this list, and a radio id maps back to an entry here.
        /// </summary>
        private List<CuponsDesconto> usuarioCupons;
        public CustomDialog? dialogCupons;
        /// <summary>
        /// Part of the selected coupon that exceeds the order total and would be lost. UpdateTotal
        /// sets it, and the coupon dialog reads it to ask for confirmation.
        /// </summary>
        private double vrRestanteVoucher;
        /// <summary>
        /// Discount value of the selected coupon as UpdateTotal computes it. It can exceed the
        /// order total, and it is sent as is to the slot screen.
        /// </summary>
        private double vrVoucher;
        /// <summary>
        /// Sum of quantity times price, without fee or discount. This is the figure compared
        /// against vr_minimo_pedido.
        /// </summary>
        private double vrSubtotalItens;
        /// <summary>
        /// Number of volumes in the order as counted by UpdateTotal. Only this value is passed to
        /// the slot screen.
        /// </summary>
        private int qtdeVolumes;
        /// <summary>
        /// Minimum subtotal. It starts from the store preference and is raised to a promo code's
        /// minimum while that code is applied. RemoverDesconto restores it from preferences.
        /// </summary>
        private float vr_minimo_pedido;
        /// <summary>
        /// Set by UpdateTotal when the subtotal is under the minimum. The finish button stays
        /// enabled, but a click then shows the minimum alert instead of continuing.
        /// </summary>
        private bool vrPedidoInsuficiente = false;
        /// <summary>
        /// Once true, asyncLoadFrete stops asking users with several addresses to confirm which one
        /// the order is for. OnActivityResult sets it on any request code from 2 up.
        /// </summary>
        private bool pularConfirmacaoEndereco;
        private RvCarrinhoAdapter rvAdapter;
        /// <summary>
        /// Delivery mode reported by the adapter's radio group. The value 1 is handled as pickup
        /// and 0 as delivery; asyncLoadFrete ignores its response unless this is 0.
        /// </summary>
        private int modoEntrega;
        /// <summary>
        /// Subtotal plus the charged fee (subtotal alone when the fee is null). Percentage coupons
        /// and promo codes of type 0 and 1 are computed on this figure.
        /// </summary>
        private double total_pedido;
        /// <summary>
        /// Per-product fee exemptions from the fee response. An entry zeroes the fee once an item
        /// of that product reaches qtde_minima.
        /// </summary>
        private List<ProdutoIsentoTaxa> isencoes = new List<ProdutoIsentoTaxa>();
        /// <summary>
        /// Special period passed in the intent as JSON. It is handed to the adapter at creation,
        /// and the adapter later receives the one from the sync response.
        /// </summary>
        private EVNODORPeriodoEspecial periodoEspecial;
        /// <summary>
        /// Applied promo code. It is non-null only after the user confirms "Usar" in the rules
        /// dialog, and RemoverDesconto sets it back to null.
        /// </summary>
        private string? codigoPromocional;
        /// <summary>
        /// Promo code type as used by UpdateTotal: 0 is a fixed amount, 1 a percentage of the order
        /// total, 2 a percentage of the delivery fee.
        /// </summary>
        private int codigo_tipo_desconto;
        private double codigo_valor_desconto;
        /// <summary>
        /// Cap on a promo code discount; null means no cap.
        /// </summary>
        private double? codigo_vr_max_desconto = null;
        /// <summary>
        /// Discount value of the applied promo code, last computed by UpdateTotal. It is sent as
        /// vr_desconto only while codigoPromocional is set.
        /// </summary>
        private double vrCodigoPromocional;
        /// <summary>
        /// Mirrors the enabled state of the promo entry as set by DesabilitaClickCodigoPromocional:
        /// true while entry is blocked.
        /// </summary>
        private bool codigo_promocional_selected = false;
        private Android.App.Dialog? codigoPromocionalDialog;
        private LinearLayout descontoLayout;
        private TextView lblTituloCupom;
        private TextView lblCupom;
        private TextView lblRemoverDesconto;
        private TextView lblCodigoPromocional;
        private EditText edtCodPromocional;
        private Button btnCodPromocional;
        private Android.App.ProgressDialog? progressDialog;
        /// <summary>
        /// Selected coupon. It starts as a placeholder with id_voucher 0, which every check here
        /// treats as "no coupon", so callers read id_voucher without a null check.
        /// </summary>
        private CuponsDesconto voucher = new CuponsDesconto() { id_voucher = 0 };
        /// <summary>
        /// Set by UpdateTotal when an exemption zeroed the fee. When it is set, the slot screen
        /// receives a zero fee instead of _vrFreteOriginal.
        /// </summary>
        private bool hasProdutoIsentoTaxa;

        /// <summary>
        /// Builds the screen in a fixed order: culture, repository and login state first, then
        /// views and handlers, then the adapter, and last the server sync, whose callback needs the
        /// adapter to exist.
        /// </summary>
        protected override void OnCreate(Bundle? bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_carrinho);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            CrashAnalyticsPush.Start();
            // pt-BR culture makes ToString("C2") on this thread render 8.5 as "R$ 8,50", matching
            // the hardcoded "R$ 0,00" labels. The callbacks posted back to the UI thread format
            // and parse in this culture too.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            localdb = new DbConnection();
            CarrinhoRep = new CarrinhoRepository(localdb.getConnection(), this);
            LoginHelper = new LoginHelper(this);

            // On recreation, the user saved by OnSaveInstanceState is pushed back into LoginHelper
            // before GetUsuario reads it, so the screen keeps the signed-in user.
            if (bundle != null)
            {
                string? savedUsuarioJson = bundle.GetString("savedUsuario");
                if (savedUsuarioJson != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuarioJson));
                }
            }

            usuario = LoginHelper.GetUsuario();

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);
            // Items are read before the adapter is built, because the adapter and the remove
            // handler share this list.
            itens = CarrinhoRep.GetPedidoItens().ToList();
            loader = FindViewById<LinearLayout>(Resource.Id.loader);
            LinearLayout emptyCard = FindViewById<LinearLayout>(Resource.Id.emptyCard);
            RecyclerView recyclerView = FindViewById<RecyclerView>(Resource.Id.cart_products);
            ImageView arrow_back = FindViewById<ImageView>(Resource.Id.arrow_back);
            ImageView btnHome = FindViewById<ImageView>(Resource.Id.btnHome);
            // The back arrow goes through OnBackPressed, so the backToMain extra is honoured here
            // as well.
            arrow_back.Click += (s, e) => { OnBackPressed(); };
            btnHome.Click += (c, e) =>
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                StartActivity(intent);
            };
            // Callers can hide the home button with the hide_btn_home extra; it defaults to
            // visible.
            if (Intent.GetBooleanExtra("hide_btn_home", false))
            {
                btnHome.Visibility = ViewStates.Gone;
            }
            lblFrete = FindViewById<TextView>(Resource.Id.vr_frete);
            descontoLayout = FindViewById<LinearLayout>(Resource.Id.descontoLayout);
            lblVrDesconto = FindViewById<TextView>(Resource.Id.vr_desconto);
            lblTotal = FindViewById<TextView>(Resource.Id.vr_total);
            lblRemoverDesconto = FindViewById<TextView>(Resource.Id.lblRemoverDesconto);
            lblTituloCupom = FindViewById<TextView>(Resource.Id.lblTituloCupom);
            lblCupom = FindViewById<TextView>(Resource.Id.lblCupom);
            edtCodPromocional = FindViewById<EditText>(Resource.Id.edtCodPromocional);
            btnCodPromocional = FindViewById<Button>(Resource.Id.btnCodPromocional);

            // A default of 0 means no minimum, because a subtotal is never below 0, so
            // vrPedidoInsuficiente stays false.
            vr_minimo_pedido = preferences.GetFloat("vr_minimo_pedido", 0);
            endereco_estabelecimento = preferences.GetString("endereco_completo", "");
            btnFinalizarPedido = FindViewById<Button>(Resource.Id.finalizar_pedido_btn);
            btnFinalizarPedido.Click += BtnFinalizarPedidoClick;
            usuarioCupons = new List<CuponsDesconto>();

            // The fee is loaded only for a signed-in user. Without one, the first UpdateTotal
            // shows the sign-in prompt on the fee label and the button.
            if (usuario != null)
            {
                asyncLoadFrete();
            }

            
            if(Intent.GetStringExtra("periodo_especial") != null)
            {
                periodoEspecial = JsonConvert.DeserializeObject<EVNODORPeriodoEspecial>(Intent.GetStringExtra("periodo_especial"));
            } 
 
            // The keyboard's Done action runs the same path as tapping the verify button.
            edtCodPromocional.EditorAction += (s, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    btnCodPromocional.PerformClick();
                }
            };

            rvAdapter = new RvCarrinhoAdapter(this, itens, CarrinhoRep, periodoEspecial);
            // The radio callback switches between pickup (1) and other modes. Pickup shows
            // instructions with the store address and fixes the fee at zero. Any other mode
            // disables the finish button and reloads the fee, and UpdateTotal re-enables the
            // button once asyncLoadCupons finishes. With no user signed in, nothing changes for a
            // non-pickup mode.
            rvAdapter.OnRadioGroupChanged += modo_entrega =>
            {
                modoEntrega = modo_entrega;

                if (modo_entrega == 1)
                {
                    AndroidX.AppCompat.App.AlertDialog.Builder localFilial = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    localFilial.SetTitle("Retirar no local - Click and Collect");

                    string msg = "- Habilite notificações deste App em Ajustes/Configurações - Notificações - Permitir/Exibir Notificações." +
                                         "<br/><br/>- Após realização do pedido, aguarde nossa notificação de <b>Pedido pronto para ser retirado</b> - " + endereco_estabelecimento + ".";
                    localFilial.SetMessage(Html.FromHtml(msg, FromHtmlOptions.ModeCompact | FromHtmlOptions.ModeLegacy));
                    localFilial.SetPositiveButton("Copiar Endereço", (s2, e2) =>
                    {
                        Android.Content.ClipboardManager clipboard = (Android.Content.ClipboardManager)GetSystemService(ClipboardService);
                        ClipData clipData = ClipData.NewPlainText("endereço", endereco_estabelecimento);
                        clipboard.PrimaryClip = clipData;
                        Toast.MakeText(this, "Endereço copiado.", ToastLength.Short).Show();
                    });
                    localFilial.SetNeutralButton("OK", (s2, e2) =>
                    {
                        Console.WriteLine("Botao Clicado");
                    });
                    localFilial.Show();

                    // Both fields are set to 0 rather than null, so UpdateTotal treats this as a
                    // known zero fee. The label then shows R$ 0,00 and the finish button is
                    // enabled.
                    _vrFrete = 0;
                    _vrFreteOriginal = 0;
                    lblFrete.Text = "R$ 0,00";
                    UpdateTotal();
                }
                else
                {
                    if (usuario != null)
                    {
                        btnFinalizarPedido.Enabled = false;
                        btnFinalizarPedido.SetTextColor(Color.ParseColor("#000000"));
                        asyncLoadFrete();
                    }
                }
            };
            rvAdapter.OnBtnRemoverClick += (pos) =>
            {
                // Adapter positions are one above list indexes, so position 1 maps to itens[0].
                // The item is captured before the dialog, so confirming removes the row that was
                // tapped.
                var item = itens[pos-1];

                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle("Remover produto?");
                alert.SetMessage("Este produto será removido do seu carrinho de compras");
                alert.SetPositiveButton("Remover", (s2, e2) =>
                {
                    // The in-memory list and the totals change only when the repository reports
                    // that the row was removed.
                    if (CarrinhoRep.RemoveItem(item))
                    {
                        itens.Remove(item);
                        rvAdapter.NotifyDataSetChanged();

                        UpdateTotal();
                    }
                });
                alert.SetNegativeButton("Cancelar", (s2, e2) =>
                {
                    System.Console.Write("Botao Cancelar pressionado");
                });
                alert.Show();
            };
            var tagLimpar = FindViewById<TextView>(Resource.Id.limparCarrinho);
            // Clearing asks for confirmation. On success it swaps in an empty list and a new
            // adapter. On failure the cart is left as it was and an error dialog is shown.
            tagLimpar.Click += (s, e) =>
            {
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle("Atenção!");
                alert.SetMessage("Tem certeza de que deseja limpar o seu carrinho?");
                alert.SetPositiveButton("Sim", (s2, e2) =>
                {
                    if (CarrinhoRep.Limpar())
                    {
                        itens = new List<TblPedidoItens>();
                        // The handlers are copied from the old adapter because they were attached
                        // to that instance. Without them, the new adapter would not notify this
                        // screen of removals or mode changes.
                        rvAdapter = new RvCarrinhoAdapter(this, itens, CarrinhoRep, periodoEspecial) { OnRadioGroupChanged = rvAdapter.OnRadioGroupChanged, OnBtnRemoverClick = rvAdapter.OnBtnRemoverClick };
                        recyclerView.SetAdapter(rvAdapter);

                        UpdateTotal();
                    }
                    else
                    {
                        AndroidX.AppCompat.App.AlertDialog.Builder alertErro = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        alertErro.SetTitle("Falha na Operação");
                        alertErro.SetMessage("Ocorreu um erro durante a operação. Por favor, tente novamente em alguns minutos. Se persistir, entre em contato.");
                        alertErro.SetPositiveButton("OK", (sender, x) =>
                        {
                            System.Console.WriteLine("Button clicked");
                        });
                        alertErro.Show();
                    }
                });
                alert.SetNegativeButton("Cancelar", (s2, e2) =>
                {
                    System.Console.Write("Botao Cancelar pressionado");
                });
                alert.Show();
            };

            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
            recyclerView.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
            // The adapter is set after the layout manager and divider are configured on the
            // RecyclerView.
            recyclerView.SetAdapter(rvAdapter);

            // Clears whichever discount is active, coupon or promo code.
            lblRemoverDesconto.Click += (c, e) => { RemoverDesconto(); };

            if (!codigo_promocional_selected)
            {
                btnCodPromocional.StartAnimation(new AlphaAnimation(1f, 0.8f));
                // The verify button's handler is attached once here.
                // DesabilitaClickCodigoPromocional later toggles only the enabled state.
                btnCodPromocional.Click += BtnCodPromocionalClick;
            }

            // The sync starts last because its result handler calls rvAdapter.UpdateItems and
            // UpdateTotal, which need the views and adapter set above.
            asyncAtualizarCarrinho();
        }

        /// <summary>
        /// Sends the current cart to the server and reconciles the local copy with the reply. The
        /// network call runs in Task.Run. Results and errors are posted to the UI thread. The
        /// loader is hidden only on success, so a failure leaves it showing under a retry dialog,
        /// and each retry starts the whole sync again.
        /// </summary>
        private async void asyncAtualizarCarrinho()
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                Api.Estabelecimentos api = new Api.Estabelecimentos(LoginHelper);
                string response = await api.AtualizarCarrinho(preferences.GetString("subdominio", ""), itens);

                try
                {
                    // The anonymous template fixes the expected reply shape. Only retorno, itens
                    // and periodo_especial are read from it.
                    var response_ = JsonConvert.DeserializeAnonymousType(response, new { retorno = "", itens = new List<TblPedidoItens>(), periodo_especial = new EVNODORPeriodoEspecial() });
                    // Views and dialogs are touched only on the UI thread. The IsFinishing check
                    // skips the update when the screen is closing, so no dialog opens on a
                    // finishing activity.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            // A null parse result also fails the "ok" test, so an empty reply
                            // takes this retry branch.
                            if (response_?.retorno != "ok")
                            {
                                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                alert.SetTitle("Falha na Conexão");
                                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                                alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                                {
                                    asyncAtualizarCarrinho();
                                });
                                alert.Show();
                            }
                            else
                            {
                                // Each local item is matched by id_pedido_item against the server
                                // list. A missing item is deleted from the repository, and a
                                // matched one takes only the three server fields. Deletion touches
                                // the repository, not itens, so the ForEach iterates an unchanged
                                // list. Example: local items 5 and 7, server returns only 7, so 5
                                // is deleted, 7 is updated and the reread yields just 7.
                                itens.ForEach(x =>
                                {
                                    TblPedidoItens pedidoItem = response_.itens.Where(y => y.id_pedido_item == x.id_pedido_item).FirstOrDefault();
                                    if(pedidoItem == null)
                                    {
                                        CarrinhoRep.RemoveItem(x);
                                    }
                                    else
                                    {
                                        //apenas os campos preco_venda, periodo_especial, valor_promocional devem ser atualizados
                                        x.preco_venda = pedidoItem.preco_venda;
                                        x.periodo_especial = pedidoItem.periodo_especial;
                                        x.valor_promocional = pedidoItem.valor_promocional;
                                        CarrinhoRep.UpdateItem(x);
                                    }
                                });

                                // Reread from the repository so that removed rows disappear and
                                // updated prices come from the stored state.
                                itens = CarrinhoRep.GetPedidoItens().ToList();

                                // The adapter receives the new list reference and special period,
                                // then the totals are recomputed with the refreshed prices.
                                rvAdapter.UpdateItems(itens, response_.periodo_especial);
                                rvAdapter.NotifyDataSetChanged();

                                UpdateTotal();

                                loader.Visibility = ViewStates.Gone;
                            }
                        }
                    }, null);
                }
                catch (System.Exception ex)
                {
                    // Parsing or posting failures are logged and shown with a non-cancelable retry
                    // dialog, so the user can only retry the sync.
                    ExceptionTracking.logException("Activities.CarrinhoActivity: asyncAtualizarCarrinho", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados (Cod 01). Por favor, verifique sua conexão com a Internet.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                            {
                                asyncAtualizarCarrinho();
                            });
                            alert.Show();
                        }
                    }, null);
                }
            });
        }

        /// <summary>
        /// Loads the delivery fee for the user's current address, then chains to asyncLoadCupons.
        /// "Carregando..." is set synchronously first, and UpdateTotal leaves the finish button
        /// alone while the label shows it, until the chain finishes. Blocked users are sent to
        /// BloqueioUsuarioActivity, addresses without delivery get a null fee, and users with
        /// several addresses may be asked to confirm one.
        /// </summary>
        private async void asyncLoadFrete()
        {
            lblFrete.Text = "Carregando...";

            await System.Threading.Tasks.Task.Run(async () =>
            {
                Api.Estabelecimentos api = new Api.Estabelecimentos(LoginHelper);
                string response = await api.GetUsuarioFrete(preferences.GetString("subdominio", ""), usuario);

                try
                {
                    // Template defaults: qtde_enderecos_usuario 1 skips address confirmation, and
                    // a null isencoes is replaced by an empty list below.
                    var response_ = JsonConvert.DeserializeAnonymousType(response, new { retorno = "", permite_entrega = "", taxa_entrega = 0.0, qtde_enderecos_usuario = 1, valor_promocional = -1.0, isencoes = new List<ProdutoIsentoTaxa>() });
                    // The mode is checked when the reply arrives. If the user switched to pickup
                    // meanwhile, the reply is dropped, so it cannot overwrite the zero pickup fee.
                    if (modoEntrega == 0)
                    {
                        Application.SynchronizationContext.Post(_ =>
                        {
                            if (!IsFinishing)
                            {
                                // An unauthorized reply signs the user out locally. With usuario
                                // null and the label no longer "Carregando...", UpdateTotal turns
                                // the finish button into a sign-in button.
                                if (response_?.retorno == "unauthorized")
                                {
                                    LoginHelper.ClearUsuario(Application);
                                    usuario = null;
                                    lblFrete.Text = "Entre ou Cadastre-se";
                                    UpdateTotal();
                                }
                                else if (response_?.retorno != "ok")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Falha na Conexão");
                                    alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                                    alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                                    {
                                        asyncLoadFrete();
                                    });
                                    alert.Show();
                                }
                                else
                                {
                                    // The user is reread from LoginHelper so that the address
                                    // printed below is the stored current one.
                                    usuario = LoginHelper.GetUsuario();

                                    if(response_.permite_entrega == "B")
                                    {
                                        StartActivity(new Intent(this, typeof(BloqueioUsuarioActivity)));
                                    }
                                    else
                                    {
                                        // No delivery: both fee fields become null, so UpdateTotal
                                        // charges no fee. Promo entry is disabled, and "Alterar
                                        // endereço" opens address selection under request code 2,
                                        // which reloads the fee when the user returns.
                                        if (response_.permite_entrega == "N")
                                        {
                                            lblFrete.Text = "Sem entrega";
                                            _vrFrete = null;
                                            _vrFreteOriginal = null;

                                            DesabilitaClickCodigoPromocional(true);

                                            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                            alert.SetTitle("Sem entrega");
                                            // The message depends on whether the user has an
                                            // address; with one, it names neighbourhood, city and
                                            // state.
                                            alert.SetMessage(usuario.endereco == null ? "Desculpe, não estamos realizando entregas sem um endereço cadastrado." : "Desculpe, não estamos realizando entregas para " + usuario.endereco.bairro + " - " + usuario.endereco.cidade + "/" + usuario.endereco.uf + ".");
                                            alert.SetPositiveButton("Alterar endereço", (sender, e) =>
                                            {
                                                var intent = new Intent(this, typeof(SelecionarEnderecoActivity));
                                                intent.PutExtra("selectOnly", true);
                                                StartActivityForResult(intent, 2);
                                            });
                                            alert.SetNegativeButton("Cancelar", (sender, e) => {
                                                Console.WriteLine("Button clicked");
                                            });
                                            alert.Show();
                                        }
                                        else
                                        {
                                            _vrFrete = response_.taxa_entrega;
                                            _vrFreteOriginal = response_.taxa_entrega;

                                            // A loaded fee re-enables promo entry that an earlier
                                            // "no delivery" reply may have disabled.
                                            DesabilitaClickCodigoPromocional(false);

                                            // UpdateTotal calls Any on this list, so a missing
                                            // list is replaced by an empty one instead of being
                                            // stored as null.
                                            isencoes = response_.isencoes != null ? response_.isencoes : new List<ProdutoIsentoTaxa>();

                                            // Confirmation is asked only for users with more than
                                            // one address, and only until pularConfirmacaoEndereco
                                            // is set by a return from another screen.
                                            if (response_.qtde_enderecos_usuario > 1 && !pularConfirmacaoEndereco)
                                            {
                                                // Confirmar endereço
                                                string enderecoUsuario = "Confirme se este pedido é para o seguinte endereço:<br/><br/><b>" + usuario.endereco.PrintEnderecoCompleto() + "</b>";
                                                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                                alert.SetTitle("Confirmar endereço");
                                                // API 24 and up use the flags overload of
                                                // Html.FromHtml; older versions use the
                                                // single-argument form.
                                                if ((int)Build.VERSION.SdkInt >= 24)
                                                {
                                                    alert.SetMessage(Html.FromHtml(enderecoUsuario, FromHtmlOptions.ModeLegacy));
                                                }
                                                else
                                                {
                                                    alert.SetMessage(Html.FromHtml(enderecoUsuario));
                                                }
                                                alert.SetNegativeButton("Alterar endereço", (sender, e) =>
                                                {
                                                    var intent = new Intent(this, typeof(SelecionarEnderecoActivity));
                                                    intent.PutExtra("selectOnly", true);
                                                    StartActivityForResult(intent, 2);
                                                });
                                                alert.SetPositiveButton("Endereço correto", (sender, e) => {
                                                    Console.WriteLine("Button clicked");
                                                });
                                                alert.Show();
                                            }

                                            // Coupons load only after the fee is stored, because
                                            // asyncLoadCupons writes _vrFrete into the label and
                                            // calls UpdateTotal. It starts even while the address
                                            // confirmation dialog is open.
                                            asyncLoadCupons();
                                        }
                                    }
                                }
                            }
                        }, null);
                    }

                }
                catch (System.Exception ex)
                {
                    // Failures here are logged and offered a non-cancelable retry that reruns the
                    // whole fee load.
                    ExceptionTracking.logException("Activities.CarrinhoActivity: asyncLoadFrete", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados (Cod 01). Por favor, verifique sua conexão com a Internet.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                            {
                                asyncLoadFrete();
                            });
                            alert.Show();
                        }
                    }, null);
                }
            });
        }

        /// <summary>
        /// Last step of the fee chain. It fetches the user's coupons, shows the coupon picker when
        /// there are any, writes the fee label and calls UpdateTotal, which then enables the finish
        /// button. Its unauthorized branch sets the sign-in button directly instead of going
        /// through UpdateTotal.
        /// </summary>
        private async void asyncLoadCupons()
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                UsuariosApp api = new UsuariosApp(LoginHelper);
                string response = await api.GetUsuarioCupons(usuario, preferences.GetString("subdominio", ""), true);

                try
                {
                    var response_ = JsonConvert.DeserializeAnonymousType(response, new { retorno = "", cupons = new List<CuponsDesconto>() });
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            if (response_?.retorno == "unauthorized")
                            {
                                LoginHelper.ClearUsuario(Application);
                                lblFrete.Text = "Entre ou Cadastre-se";
                                btnFinalizarPedido.Text = "Entrar ou Cadastrar-se";
                                btnFinalizarPedido.Enabled = true;
                                btnFinalizarPedido.SetTextColor(Color.ParseColor("#FFFFFF"));
                            }
                            else if (response_?.retorno != "ok")
                            {
                                // The fee label shows "Falha" under the retry dialog. Retrying
                                // puts back "Carregando...", so UpdateTotal keeps the button
                                // untouched until the reload ends.
                                lblFrete.Text = "Falha";
                                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                alert.SetTitle("Falha na Conexão");
                                alert.SetCancelable(false);
                                alert.SetMessage("Não foi possível obter dados (Cod 02). Por favor, verifique sua conexão com a Internet.");
                                alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                                {
                                    lblFrete.Text = "Carregando...";
                                    asyncLoadCupons();
                                });
                                alert.Show();
                            }
                            else
                            {
                                usuario = LoginHelper.GetUsuario();

                                usuarioCupons = response_.cupons;
                                // The picker opens only when at least one coupon exists.
                                // HasOnClickListeners prevents stacking a second handler on
                                // reload, which would open one dialog per handler.
                                if (usuarioCupons.Count > 0)
                                {
                                    if (!lblCupom.HasOnClickListeners)
                                    {
                                        lblCupom.Click += LblCupomClick;
                                    }
                                    lblTituloCupom.Visibility = ViewStates.Visible;
                                    lblCupom.Visibility = ViewStates.Visible;
                                }

                                // Replacing "Carregando..." here is what allows UpdateTotal to set
                                // the finish button. UpdateTotal then rewrites the label with the
                                // fee after exemptions. It relies on _vrFrete having been set by
                                // asyncLoadFrete or by pickup.
                                lblFrete.Text = ((double)_vrFrete!).ToString("C2");
                                UpdateTotal();
                            }
                        }
                    }, null);
                }
                catch (System.Exception ex)
                {
                    ExceptionTracking.logException("Activities.CarrinhoActivity: asyncLoadCupons", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (!IsFinishing)
                        {
                            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                            {
                                asyncLoadCupons();
                            });
                            alert.Show();
                        }
                    }, null);
                }
            });
        }

        /// <summary>
        /// Builds a fresh coupon picker on each tap: a "no coupon" row with id 0, then one radio
        /// per coupon whose view id is its id_voucher. On confirm, the checked id is mapped back to
        /// a coupon, any promo code is dropped, totals are recomputed, and the dialog closes unless
        /// the coupon exceeds the order total.
        /// </summary>
        private void LblCupomClick(object sender, EventArgs e)
        {
            dialogCupons = new CustomDialog(this, "Cupons de Desconto", "Confirmar", "");

            // Height is 60 dp per row including the "no coupon" row, capped at 300 dp from five
            // rows on. Example: 3 coupons give 240 dp.
            int registros = (usuarioCupons.Count + 1) < 5 ? (usuarioCupons.Count + 1) * 60 : 300;
            var dp = new DipConverter(this);
            dialogCupons.divConteudo.LayoutParameters = new LinearLayout.LayoutParams(-1, dp.Get(registros));

            var radioGroup = new RadioGroup(this);
            RadioButton rdb0 = new RadioButton(this);
            rdb0.Text = "Não usar Cupom de Desconto";
            rdb0.Id = 0;
            rdb0.SetPadding(0, 0, 0, 10);
            radioGroup.AddView(rdb0);
            foreach (var c in usuarioCupons)
            {
                LinearLayout divider = new LinearLayout(this);
                divider.SetBackgroundColor(Color.ParseColor("#CCCCCC"));
                divider.LayoutParameters = new LinearLayout.LayoutParams(-1, 1);

                RadioButton rdb1 = new RadioButton(this);
                // Percentage coupons (tipo_desconto 1) show "N2%" and others show currency; the id
                // is padded to six digits, so 42 becomes "000042".
                rdb1.Text = "Usar Cupom " + c.id_voucher.ToString().PadLeft(6, '0') + " de " + (c.tipo_desconto == 1 ? c.valor.ToString("N2") + "%" : c.valor.ToString("C2")) + " de desconto";
                // The radio id carries the voucher id, so CheckedRadioButtonId identifies the
                // chosen coupon without a separate map.
                rdb1.Id = c.id_voucher;
                rdb1.SetPadding(0, 10, 0, 10);
                radioGroup.AddView(divider);
                radioGroup.AddView(rdb1);
            }

            dialogCupons.divConteudo.AddView(radioGroup);
            dialogCupons.btn1.Click += (s2, e2) =>
            {
                // Choosing a coupon drops an applied code, since only one discount is active at a
                // time.
                if (radioGroup.CheckedRadioButtonId > 0 && codigoPromocional != null)
                {
                    // This runs before voucher is assigned, because RemoverDesconto resets voucher
                    // to the placeholder and would otherwise discard the choice.
                    RemoverDesconto();
                }

                // CheckedRadioButtonId is -1 when nothing is checked, and the "no coupon" row is
                // 0, so the > 0 test treats both as no coupon.
                if (radioGroup.CheckedRadioButtonId > 0)
                {
                    voucher = usuarioCupons.Where(x => x.id_voucher == radioGroup.CheckedRadioButtonId).FirstOrDefault()!;
                }
                else
                {
                    voucher = new CuponsDesconto() { id_voucher = 0 };
                }

                if (voucher.id_voucher == 0)
                {
                    descontoLayout.Visibility = ViewStates.Gone;
                    lblCupom.Text = "ESCOLHER CUPOM";
                }
                else
                {
                    descontoLayout.Visibility = ViewStates.Visible;
                    lblCupom.Text = "CUPOM " + voucher.id_voucher.ToString().PadLeft(6, '0');
                }

                // Totals are recomputed before the excess check, because vrRestanteVoucher is set
                // by UpdateTotal for the coupon just chosen.
                UpdateTotal();

                // Example: a fixed 50.00 coupon on a 40.00 order gives vrRestanteVoucher 10.00, so
                // the user is warned before confirming.
                if (vrRestanteVoucher > 0)
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle("Atenção!");
                    alert.SetMessage("O valor de desconto do cupom selecionado excede em " + vrRestanteVoucher.ToString("C2") + " o valor total do seu pedido e este valor excedente será perdido. Deseja continuar mesmo assim?");
                    alert.SetPositiveButton("Continuar", (e3, s) => { dialogCupons.Dismiss(); });
                    // Cancel reverts to no coupon and recomputes, but the picker stays open so
                    // another choice can be made.
                    alert.SetNegativeButton("Cancelar", (e3, s) =>
                    {
                        voucher = new CuponsDesconto() { id_voucher = 0 };
                        lblCupom.Text = "ESCOLHER CUPOM";
                        descontoLayout.Visibility = ViewStates.Gone;
                        UpdateTotal();
                    });
                    alert.Show();
                }
                else
                {
                    dialogCupons.Dismiss();
                }
            };
            dialogCupons.Show();

            // The radio matching the current coupon is checked after Show; id 0 selects the "no
            // coupon" row.
            radioGroup.Check(voucher.id_voucher);
        }

        /// <summary>
        /// A blank or whitespace-only code is refused with a dialog that refocuses the field.
        /// Otherwise a non-cancelable progress dialog opens, and the verification callbacks dismiss
        /// it.
        /// </summary>
        private void BtnCodPromocionalClick(object? sender, EventArgs e)
        {
            if (edtCodPromocional.Text!.Trim() == "")
            {
                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle("Atenção");
                alert.SetCancelable(false);
                alert.SetMessage("Informe o código promocional para ser verificado.");
                alert.SetPositiveButton("OK", (s3, e3) =>
                {
                    edtCodPromocional.RequestFocus();
                });
                alert.Show();
                return;
            }

            progressDialog = new Android.App.ProgressDialog(this);
            progressDialog.SetTitle("Carregando");
            progressDialog.SetMessage("Verificando código informado...");
            progressDialog.SetCancelable(false);
            progressDialog.Show();

            asyncVerificaCodigoPromocional(false);
        }

        /// <summary>
        /// Clears both discount kinds, the coupon and the promo code. It restores the store
        /// minimum, recomputes the totals, resets the code field's look and text, and re-enables
        /// code entry. Called from the remove label and from the coupon dialog when a coupon
        /// replaces a code.
        /// </summary>
        private void RemoverDesconto()
        {
            voucher = new CuponsDesconto() { id_voucher = 0 };
            vrRestanteVoucher = 0;
            vrVoucher = 0;
            codigoPromocional = null;
            lblCupom.Text = "ESCOLHER CUPOM";
            lblRemoverDesconto.Text = "Remover";

            descontoLayout.Visibility = ViewStates.Gone;
            // A code may have raised the minimum; removing it returns to the store value from
            // preferences.
            vr_minimo_pedido = preferences.GetFloat("vr_minimo_pedido", 0);

            UpdateTotal();

            edtCodPromocional.SetBackgroundResource(Resource.Drawable.box_edittext_codpromocional);
            edtCodPromocional.SetTextColor(Color.ParseColor("#397552"));
            edtCodPromocional.SetHintTextColor(Color.ParseColor("#397552"));
            edtCodPromocional.Text = "";
            edtCodPromocional.Hint = "Digite aqui";
            DesabilitaClickCodigoPromocional(false);
        }

        /// <summary>
        /// Toggles the promo code field and button together and records the state in
        /// codigo_promocional_selected. Disabling is used when a code is applied, when there is no
        /// delivery, and when no user is signed in.
        /// </summary>
        private void DesabilitaClickCodigoPromocional(bool disabled)
        {
            if (disabled)
            {
                codigo_promocional_selected = true;
                edtCodPromocional.ClearFocus();
                edtCodPromocional.Enabled = false;
                btnCodPromocional.Enabled = false;
                edtCodPromocional.Hint = "Digite aqui";
                btnCodPromocional.SetBackgroundResource(Resource.Drawable.btn_codpromocional_disabled);
            }
            else
            {
                codigo_promocional_selected = false;
                edtCodPromocional.ClearFocus();
                edtCodPromocional.Enabled = true;
                btnCodPromocional.Enabled = true;
                btnCodPromocional.SetBackgroundResource(Resource.Drawable.btn_codpromocional_default);
            }
        }

        /// <summary>
        /// Validates the typed code with the server. With back_finalizar false, the rules dialog
        /// is shown and the code is kept on "Usar". With true, the code is reapplied directly.
        /// </summary>
        public async void asyncVerificaCodigoPromocional(bool back_finalizar = false, bool is_finalizar_pedido = false)
        {
            // Without a signed-in user, the progress dialog is closed and login opens under
            // request code 4. OnActivityResult for 4 only sets pularConfirmacaoEndereco, so the
            // code must be submitted again after login.
            if (LoginHelper.GetUsuario() == null)
            {
                progressDialog?.Dismiss();
                Intent c = new Intent(this, typeof(LoginActivity));
                StartActivityForResult(c, 4);
            }
            else
            {
                // Totals are recomputed first so _vrFrete reflects the current exemptions, which
                // the fee-only check below reads.
                UpdateTotal();
                // The city id is derived only from the subdomain: "evnodor" maps to 1 and any
                // other value maps to 10.
                int id_cidade = preferences.GetString("subdominio", "") == "evnodor" ? 1 : 10;
                // A reapply uses the stored code; a new check uses the typed text.
                string codigo = back_finalizar ? codigoPromocional! : edtCodPromocional.Text!;

                await System.Threading.Tasks.Task.Run(async () =>
                {
                    UsuariosApp api = new UsuariosApp(LoginHelper);
                    string response = await api.VerificarCodigoPromocional(usuario, codigo, id_cidade, preferences.GetString("subdominio", ""));

                    try
                    {
                        var response_ = JsonConvert.DeserializeAnonymousType(response, new
                        {
                            retorno = "",
                            tipo_desconto = 0,
                            vr_minimo_pedido = 0.0,
                            valor_desconto = 0.0,
                            vr_max_desconto = 0.0,
                            limite_por_usuario = 0,
                            dt_final = "",
                            apenas_primeiro_pedido = 0
                        });
                        // Each known rejection status shows its own message and closes the
                        // progress dialog. "unauthorized" signs out and opens login under request
                        // code 4.
                        Application.SynchronizationContext.Post(_ =>
                        {
                            if (!IsFinishing)
                            {
                                if (response_?.retorno == "unauthorized")
                                {
                                    LoginHelper.ClearUsuario(Application);
                                    progressDialog?.Dismiss();
                                    StartActivityForResult(new Intent(this, typeof(LoginActivity)), 4);
                                } 
                                else if (response_?.retorno == "codigo-inexistente")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Atenção");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("O código promocional informado não existe. Verifique se foi digitado corretamente.");
                                    alert.SetPositiveButton("OK", (sender, e) =>
                                    {
                                        Console.Write("Button clicked");
                                    });
                                    alert.Show();

                                    if (progressDialog != null)
                                    {
                                        progressDialog.Dismiss();
                                    }
                                }
                                else if (response_?.retorno == "codigo-invalido")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Atenção");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("O código promocional informado não é válido. Ele pode ter expirado ou atingido o limite de usuários divulgado.");
                                    alert.SetPositiveButton("OK", (sender, e) =>
                                    {
                                        Console.Write("Button clicked");
                                    });
                                    alert.Show();
                                    progressDialog!.Dismiss();
                                }
                                else if (response_?.retorno == "cidade-invalida")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Atenção");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("O código promocional informado não é válido para sua cidade. Por favor, consulte a cidade válida na divugação do código.");
                                    alert.SetPositiveButton("OK", (sender, e) =>
                                    {
                                        Console.Write("Button clicked");
                                    });
                                    alert.Show();
                                    progressDialog!.Dismiss();
                                }
                                else if (response_?.retorno == "estabelecimento-invalido")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Atenção");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("O código promocional informado não é válido para este estabelecimento. Por favor, consulte os estabelecimentos válidos na divugação do código.");
                                    alert.SetPositiveButton("OK", (sender, e) =>
                                    {
                                        Console.Write("Button clicked");
                                    });
                                    alert.Show();
                                    progressDialog!.Dismiss();
                                }
                                else if (response_?.retorno == "codigo-ja-utilizado")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Atenção");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("Você já utilizou o código promocional informado.");
                                    alert.SetPositiveButton("OK", (sender, e) =>
                                    {
                                        Console.Write("Button clicked");
                                    });
                                    alert.Show();
                                    progressDialog!.Dismiss();
                                }
                                else if (response_?.retorno == "apenas-primeiro-pedido")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Atenção");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("O código promocional informado é válido apenas para a primeira compra do usuário.");
                                    alert.SetPositiveButton("OK", (sender, e) =>
                                    {
                                        Console.Write("Button clicked");
                                    });
                                    alert.Show();
                                    progressDialog!.Dismiss();
                                }
                                else if (response_?.retorno != "ok")
                                {
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Falha na Conexão");
                                    alert.SetCancelable(false);
                                    alert.SetMessage("Não foi possível obter dados (Cod 03). Por favor, verifique sua conexão com a Internet.");
                                    alert.SetPositiveButton("Tentar novamente", (s, e) =>
                                    {
                                        asyncVerificaCodigoPromocional(false, false);
                                    });
                                    alert.Show();
                                }
                                else // VALIDO
                                {
                                    if(response_.tipo_desconto == 2)
                                    {
                                        // A fee-only code is refused when the fee the order is
                                        // charged (after exemptions) is exactly zero. A null fee
                                        // does not match, but promo entry is disabled in that state.
                                        if(_vrFrete == 0)
                                        {
                                            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                            alert.SetTitle("Atenção");
                                            alert.SetCancelable(false);
                                            alert.SetMessage("O código promocional informado daria direito a desconto na taxa de entrega, mas seu pedido já não possui taxa de entrega a ser cobrada.");
                                            alert.SetPositiveButton("OK", (sender, e) =>
                                            {
                                                Console.Write("Button clicked");
                                            });
                                            alert.Show();
                                            progressDialog!.Dismiss();
                                            return; // n continua o codigo
                                        }
                                    }

                                    // First validation stores the code's terms and shows the rules
                                    // dialog. The code itself becomes active only when the user
                                    // taps "Usar".
                                    if (!back_finalizar)
                                    {
                                        // validado
                                        usuario = LoginHelper.GetUsuario();

                                        edtCodPromocional.Text = codigo.ToUpperInvariant();
                                        codigo_tipo_desconto = response_.tipo_desconto;
                                        codigo_valor_desconto = response_.valor_desconto;
                                        // A cap of 999.99 from the server is stored as null, which
                                        // means no cap; any other value is kept as the cap.
                                        codigo_vr_max_desconto = response_.vr_max_desconto == 999.99 ? (double?)null : response_.vr_max_desconto;

                                        // The effective minimum is the larger of the code's and
                                        // the current one. Example: code 50.00 and store 30.00
                                        // give 50.00. It is applied to vr_minimo_pedido only on
                                        // "Usar".
                                        float minimo = response_.vr_minimo_pedido > vr_minimo_pedido ? (float)response_.vr_minimo_pedido : vr_minimo_pedido;

                                        progressDialog!.Dismiss();

                                        Android.App.Dialog dialogRegrasCod = new Android.App.Dialog(this);
                                        dialogRegrasCod.RequestWindowFeature((int)WindowFeatures.NoTitle);
                                        dialogRegrasCod.SetContentView(Resource.Layout.dialog_regras_codigopromocional);
                                        var drawable = new ColorDrawable(Color.Transparent);
                                        dialogRegrasCod.Window.SetBackgroundDrawable(drawable);
                                        dialogRegrasCod.Show();

                                        TextView lblTitulo = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblTitulo);

                                        TextView lblValorMinimo = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblValorMinimo);
                                        TextView lblTituloMinimo = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblTituloMinimo);

                                        TextView lblTituloMaximo = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblTituloMaximo);
                                        TextView lblValorMaximo = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblValorMaximo);

                                        TextView lblValidade = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblValidade);
                                        Button btnUsar = dialogRegrasCod.FindViewById<Button>(Resource.Id.btnUsar);
                                        Button btnFechar = dialogRegrasCod.FindViewById<Button>(Resource.Id.btnFechar);
                                        LinearLayout layoutContent = dialogRegrasCod.FindViewById<LinearLayout>(Resource.Id.layoutContent);
                                        LinearLayout divider2 = dialogRegrasCod.FindViewById<LinearLayout>(Resource.Id.divider2);
                                        LinearLayout divider3 = dialogRegrasCod.FindViewById<LinearLayout>(Resource.Id.divider3);
                                        Button btnIncluirCarrinho = dialogRegrasCod.FindViewById<Button>(Resource.Id.btnIncluirCarrinho);
                                        LinearLayout limiteLayout = dialogRegrasCod.FindViewById<LinearLayout>(Resource.Id.limiteLayout);
                                        TextView lblLimitePorUsuario = dialogRegrasCod.FindViewById<TextView>(Resource.Id.lblLimitePorUsuario);
                                        LinearLayout dividerPrimeiraCompraLayout = dialogRegrasCod.FindViewById<LinearLayout>(Resource.Id.dividerPrimeiraCompraLayout);

                                        divider2.Visibility = ViewStates.Gone;
                                        layoutContent.Visibility = ViewStates.Visible;
                                        divider3.Visibility = ViewStates.Visible;

                                        // Types 1 and 2 are shown as a percentage and type 0 as
                                        // currency. Example in pt-BR: 15 gives "15,00%", and 10 of
                                        // type 0 gives "R$ 10,00".
                                        string descontoLabel = codigo_tipo_desconto > 0 ? codigo_valor_desconto.ToString("N2") + "%" : codigo_valor_desconto.ToString("C2");

                                        if (response_.apenas_primeiro_pedido == 1)
                                        {
                                            dividerPrimeiraCompraLayout.Visibility = ViewStates.Visible;
                                        }
                                        else
                                        {
                                            dividerPrimeiraCompraLayout.Visibility = ViewStates.Gone;
                                        }

                                        if (codigo_tipo_desconto == 0)
                                        {
                                            lblTitulo.Text = "Código de " + descontoLabel;
                                        }
                                        else if (codigo_tipo_desconto == 1)
                                        {
                                            lblTitulo.Text = "Código de " + descontoLabel + " OFF";
                                        }
                                        else if (codigo_tipo_desconto == 2)
                                        {
                                            lblTitulo.Text = "Código de " + descontoLabel + " OFF na Taxa de Entrega";
                                            lblTitulo.TextSize = 20;
                                        }

                                        // Parsed with the thread culture, which OnCreate set to
                                        // pt-BR on this UI thread.
                                        DateTime validade = DateTime.Parse(response_.dt_final);
                                        lblValidade.Text = validade.ToString("dd/MM/yyyy");

                                        // A per-user limit is shown only when positive.
                                        if (response_.limite_por_usuario > 0)
                                        {
                                            limiteLayout.Visibility = ViewStates.Visible;
                                            lblLimitePorUsuario.Text = response_.limite_por_usuario.ToString() + " por usuário";
                                        }
                                        else
                                        {
                                            limiteLayout.Visibility = ViewStates.Gone;
                                        }

                                        if (minimo > 0)
                                        {
                                            lblValorMinimo.Visibility = ViewStates.Visible;
                                            lblTituloMinimo.Visibility = ViewStates.Visible;
                                            lblValorMinimo.Text = minimo.ToString("C2");
                                        }
                                        else
                                        {
                                            lblValorMinimo.Visibility = ViewStates.Gone;
                                            lblTituloMinimo.Visibility = ViewStates.Gone;
                                        }

                                        // The cap row is shown only for percentage codes (type 1)
                                        // with a positive cap.
                                        if (codigo_vr_max_desconto != null && codigo_vr_max_desconto > 0 && codigo_tipo_desconto == 1)
                                        {
                                            lblValorMaximo.Visibility = ViewStates.Visible;
                                            lblTituloMaximo.Visibility = ViewStates.Visible;
                                            lblValorMaximo.Text = ((double)codigo_vr_max_desconto).ToString("C2");
                                        }
                                        else
                                        {
                                            lblValorMaximo.Visibility = ViewStates.Gone;
                                        }

                                        // The divider's top margin, in pixels, is 30 when neither
                                        // minimum nor cap applies and 50 otherwise.
                                        if ((minimo == 0) && codigo_vr_max_desconto == null)
                                        {
                                            LinearLayout.LayoutParams btnParam = (LinearLayout.LayoutParams)divider3.LayoutParameters;
                                            btnParam.Width = -1;
                                            btnParam.TopMargin = 30;
                                        }
                                        else
                                        {
                                            LinearLayout.LayoutParams btnParam = (LinearLayout.LayoutParams)divider3.LayoutParameters;
                                            btnParam.Width = -1;
                                            btnParam.TopMargin = 50;
                                        }

                                        // "Usar" activates the code. It replaces any coupon,
                                        // raises the minimum to the value computed above, hides
                                        // the keyboard, recomputes the totals and disables further
                                        // code entry. The handler keeps the codigo and minimo of
                                        // this reply.
                                        btnUsar.Click += (c, e) =>
                                        {
                                            descontoLayout.Visibility = ViewStates.Visible;
                                            lblRemoverDesconto.Text = "Remover Código";

                                            voucher = new CuponsDesconto() { id_voucher = 0 };
                                            vrRestanteVoucher = 0;
                                            vrVoucher = 0;
                                            lblCupom.Text = "ESCOLHER CUPOM";
                                            codigoPromocional = codigo;
                                            vr_minimo_pedido = minimo;

                                            SoftInputKeyboard si = new SoftInputKeyboard(this);
                                            si.HideForced(edtCodPromocional);

                                            dialogRegrasCod.Dismiss();

                                            UpdateTotal();

                                            DesabilitaClickCodigoPromocional(true);
                                        };
                                    }
                                    else
                                    {
                                        // A reapply only restores the code when one is already
                                        // active. It keeps the codigo_* terms from the first
                                        // validation and does not reread them from this reply.
                                        if (codigoPromocional != null)
                                        {
                                            descontoLayout.Visibility = ViewStates.Visible;
                                            lblRemoverDesconto.Text = "Remover Código";

                                            voucher = new CuponsDesconto() { id_voucher = 0 };
                                            vrRestanteVoucher = 0;
                                            vrVoucher = 0;

                                            UpdateTotal();

                                            DesabilitaClickCodigoPromocional(true);
                                        }
                                    }
                                }
                            }
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        ExceptionTracking.logException("Activities.CarrinhoActivity: asyncVerificaCodigoPromocional", ex);
                        Application.SynchronizationContext.Post(_ =>
                        {
                            if (!IsFinishing)
                            {
                                AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                alert.SetTitle("Falha na Conexão");
                                alert.SetCancelable(false);
                                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                                alert.SetPositiveButton("Tentar novamente", (s2, e2) =>
                                {
                                    asyncVerificaCodigoPromocional(false);
                                });
                                alert.Show();
                            }
                        }, null);
                    }
                });
            }
        }

        /// <summary>
        /// Checks run in order: sign-in (login under request code 1), then the minimum subtotal,
        /// then an empty cart, and only then the slot screen. With a minimum above zero, an empty
        /// cart hits the minimum alert first, because its subtotal is 0.
        /// </summary>
        private void BtnFinalizarPedidoClick(object sender, EventArgs e)
        {
            btnFinalizarPedido.StartAnimation(new AlphaAnimation(1f, 0.8f));

            if (LoginHelper.GetUsuario() == null)
            {
                var intent = new Intent(this, typeof(LoginActivity));
                StartActivityForResult(intent, 1);
            }
            else
            {
                // Example: a minimum of 30.00 and a subtotal of 25.00 show this alert; fee and
                // discounts are not part of the comparison.
                if (vrPedidoInsuficiente)
                {
                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    alert.SetTitle("Atenção");
                    alert.SetMessage(Html.FromHtml("O subtotal dos itens do seu pedido (desconsiderando taxa de entrega e descontos) é de <b>" + vrSubtotalItens.ToString("C2") + "</b>, mas o pedido mínimo é de <b>" + vr_minimo_pedido.ToString("C2") + "</b>."));
                    alert.SetPositiveButton("OK", (s2, e2) =>
                    {
                        Console.Write("Botao OK pressionado");
                    });
                    alert.Show();
                }
                else if (itens.Count == 0)
                {
                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                    alert.SetTitle("Atenção");
                    alert.SetMessage("Seu carrinho está vazio. Adicione itens no carrinho para fazer um pedido.");
                    alert.SetPositiveButton("OK", (s2, e2) =>
                    {
                        Console.Write("Botao OK pressionado");
                    });
                    alert.Show();
                }
                else
                {
                    var intent = new Intent(this, typeof(EscolherHorarioActivity));
                    intent.PutExtra("vr_subtotal_itens", vrSubtotalItens);
                    intent.PutExtra("qtde_volumes", qtdeVolumes);
                    // An exemption sends a zero fee; otherwise the original fee is sent, not the
                    // promo-discounted one, and the discount travels separately as vr_desconto.
                    // The button is enabled only once a fee is loaded.
                    intent.PutExtra("vr_frete",this.hasProdutoIsentoTaxa ? 0 : ((double)_vrFreteOriginal!));
                    intent.PutExtra("modo_entrega", modoEntrega);
                    intent.PutExtra("endereco_estabelecimento", endereco_estabelecimento);

                    // The coupon is checked before the code. The two are not active together,
                    // because each clears the other when chosen.
                    if (voucher.id_voucher > 0)
                    {
                        intent.PutExtra("id_voucher", voucher.id_voucher);
                        intent.PutExtra("vr_voucher", vrVoucher);
                        intent.PutExtra("vr_desconto", vrVoucher);
                    }
                    else if (codigoPromocional != null)
                    {
                        intent.PutExtra("codigo_promocional", codigoPromocional);
                        intent.PutExtra("codigo_tipo_desconto", codigo_tipo_desconto);
                        intent.PutExtra("codigo_valor_desconto", codigo_valor_desconto);
                        // A code with no cap is sent with 9999 in place of null.
                        intent.PutExtra("codigo_vr_max_desconto", codigo_vr_max_desconto != null ? (double)codigo_vr_max_desconto : 9999);
                        intent.PutExtra("vr_desconto", vrCodigoPromocional);
                    }

                    // The slot screen opens under request code 3. OnActivityResult reloads fee or
                    // coupons when it returns.
                    StartActivityForResult(intent, 3); // vai finalizar compra
                }
            }
        }

        /// <summary>
        /// The toolbar Home item goes through OnBackPressed, and the base handler still runs
        /// afterward.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Callers set backToMain to make back return to MainActivity with the stack above it
        /// cleared, instead of the previous screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (Intent.GetBooleanExtra("backToMain", false) == true)
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                StartActivity(intent);
                Finish();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Reloads after returning from login (1), address selection (2) or the slot screen (3),
        /// whatever the result code. Delivery mode reloads the fee and with it the coupons. Pickup
        /// keeps the zero fee and reloads only the coupons.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Codes 2, 3 and 4 all skip further address confirmation, since the user has already
            // been through another screen.
            if (requestCode >= 2)
            {
                pularConfirmacaoEndereco = true;
            }

            if (requestCode == 1 || requestCode == 2 || requestCode == 3) // 1: login || 2: alterar endereco || 3: finalizar pedido
            {
                if (modoEntrega == 0)
                {
                    usuario = LoginHelper.GetUsuario();
                    if (usuario != null)
                    {
                        lblFrete.Text = "Carregando...";
                        // The button is disabled and darkened until asyncLoadCupons calls
                        // UpdateTotal with the new fee.
                        btnFinalizarPedido.Enabled = false;
                        btnFinalizarPedido.SetTextColor(Color.ParseColor("#000000"));
                        asyncLoadFrete();
                    }
                }
                else
                {
                    usuario = LoginHelper.GetUsuario();
                    if (usuario != null)
                    {
                        lblFrete.Text = "Carregando...";
                        asyncLoadCupons();
                        btnFinalizarPedido.Text = "Escolher um horário de retirada";
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes everything from the current items and discount state. It resets fee and
        /// subtotal, applies exemptions, adds the fee, applies either the coupon or the promo code,
        /// then sets the finish button unless the fee is loading or unavailable. Example with no
        /// discount: two items at 10.00 and a fee of 8.00 give a total of R$ 28,00.
        /// </summary>
        public void UpdateTotal()
        {
            vrSubtotalItens = 0;
            qtdeVolumes = 0;
            // The fee is reset from the server value on each run so exemptions and fee codes are
            // applied once, not compounded.
            _vrFrete = _vrFreteOriginal;
            hasProdutoIsentoTaxa = false;

            foreach (var item in itens)
            {
                // Subtotal is quantity times price. Example: 2 × 10.00 plus 1.5 × 4.00 gives
                // 26.00.
                vrSubtotalItens += (item.qtde * item.preco_venda);
                // Non-fractional items add their quantity as volumes and fractional ones add 1.
                // Example: 3 units add 3, and 1.5 kg of a fractional item adds 1.
                qtdeVolumes += (item.fracionada == 0) ? (int)item.qtde : 1;

                bool temIsencao = isencoes.Any(x => x.id_produto == item.id_produto);
                if (temIsencao)
                {
                    // If several exemptions list the same product, only the first one's
                    // qtde_minima is checked.
                    var isencao = isencoes.Where(x => x.id_produto == item.id_produto).FirstOrDefault();
                    // One qualifying item is enough to zero the fee for the whole order. An
                    // exemption whose qtde_minima is not reached, or an address without delivery
                    // (no fee), leaves the fee unchanged.
                    if (item.qtde >= isencao.qtde_minima && _vrFreteOriginal != null)
                    {
                        _vrFrete = 0;
                        this.hasProdutoIsentoTaxa = true;
                    }
                }
            }

            if (_vrFrete != null)
            {
                lblFrete.Text = ((double)_vrFrete).ToString("C2");
                total_pedido = vrSubtotalItens + (double)_vrFrete;
            }
            else
            {
                total_pedido = vrSubtotalItens;
            }

            // The excess is cleared on each run, so only a coupon still larger than the total
            // leaves it above zero.
            vrRestanteVoucher = 0;

            if (voucher.id_voucher > 0)
            {
                // Percentage coupons apply to the total including the fee. Example: 10% of 100.00
                // plus an 8.00 fee gives 10.80; fixed coupons use valor as is.
                vrVoucher = voucher.tipo_desconto == 1 ? total_pedido * (voucher.valor / 100) : voucher.valor;

                // With _vrFrete null (no delivery) the fee label keeps its text.
                if (_vrFrete != null)
                {
                    lblFrete.Text = ((double)_vrFrete!).ToString("C2");
                }

                // The shown discount is capped at the total. Example: a 50.00 coupon on a 40.00
                // total shows "- R$ 40,00", a total of R$ 0,00 and an excess of 10.00.
                if (vrVoucher >= total_pedido)
                {
                    lblVrDesconto.Text = "- " + total_pedido.ToString("C2");
                    lblTotal.Text = "R$ 0,00";

                    vrRestanteVoucher = vrVoucher - total_pedido;
                }
                else
                {
                    lblVrDesconto.Text = "- " + vrVoucher.ToString("C2");
                    lblTotal.Text = (total_pedido - vrVoucher).ToString("C2");
                }
            }
            else if (codigoPromocional != null)
            {
                if (codigo_tipo_desconto < 2)
                {
                    // Type 1 takes a percentage of the total including the fee, and type 0 a fixed
                    // amount.
                    vrCodigoPromocional = codigo_tipo_desconto == 1 ? total_pedido * (codigo_valor_desconto / 100) : codigo_valor_desconto;

                    // With a null cap the lifted comparison is false, so no cap applies. Example:
                    // 15% of 120.00 is 18.00, and a 10.00 cap lowers it to 10.00.
                    if (vrCodigoPromocional >= codigo_vr_max_desconto)
                    {
                        vrCodigoPromocional = (double)codigo_vr_max_desconto!;
                    }

                    lblFrete.Text = ((double)_vrFrete!).ToString("C2");

                    // As with coupons, the shown discount never goes beyond the total, which then
                    // reads R$ 0,00.
                    if (vrCodigoPromocional >= total_pedido)
                    {
                        lblVrDesconto.Text = "- " + total_pedido.ToString("C2");
                        lblTotal.Text = "R$ 0,00";
                    }
                    else
                    {
                        lblVrDesconto.Text = "- " + vrCodigoPromocional.ToString("C2");
                        lblTotal.Text = (total_pedido - vrCodigoPromocional).ToString("C2");
                    }
                }
                else
                {
                    lblVrDesconto.Text = "";
                    // The fee discount is a percentage of the fee the order is charged, so an
                    // exemption that zeroed _vrFrete in the loop above leaves nothing to discount.
                    // Example: 50% off a 8.00 fee gives 4.00.
                    vrCodigoPromocional = ((double)_vrFrete!) * (codigo_valor_desconto / 100);

                    lblFrete.Text = ((double)_vrFrete).ToString("C2");
                    lblVrDesconto.Text = "- " + vrCodigoPromocional.ToString("C2");
                    // Total is the full order minus the fee discount. Example: 100.00 plus an 8.00
                    // fee with a 50% fee code gives R$ 104,00.
                    lblTotal.Text = (total_pedido - vrCodigoPromocional).ToString("C2");

                    // The charged fee is lowered after the labels are written. It stays lowered
                    // until the next run resets it from _vrFreteOriginal.
                    _vrFrete = (double)_vrFrete - vrCodigoPromocional;
                }
            }
            else
            {
                lblTotal.Text = total_pedido.ToString("C2");
                if (_vrFrete != null)
                {
                    lblFrete.Text = ((double)_vrFrete!).ToString("C2");
                }
            }

            // While the fee is still loading (or there is no delivery), the button state is left
            // alone so asyncLoadFrete/asyncLoadCupons decide it once data arrives.
            if (lblFrete.Text != "Carregando..." && lblFrete.Text != "Sem entrega")
            {
                // atualizar botao finalizar pedido
                if (usuario == null)
                {
                    // Without a user, the fee label and button invite sign-in and code entry is
                    // disabled; the button's click then opens login.
                    lblFrete.Text = "Entre ou Cadastre-se";
                    btnFinalizarPedido.Text = "Entrar ou Cadastrar-se";
                    btnFinalizarPedido.Enabled = true;
                    btnFinalizarPedido.SetTextColor(Color.ParseColor("#FFFFFF"));
                    DesabilitaClickCodigoPromocional(true);
                }
                else
                {
                    // Example: a minimum of 30.00 with a 25.00 subtotal marks the order as
                    // insufficient and shows the minimum on the button; 30.00 or more enables the
                    // normal slot text.
                    if (vrSubtotalItens < vr_minimo_pedido)
                    {
                        vrPedidoInsuficiente = true;
                        btnFinalizarPedido.Enabled = true;
                        btnFinalizarPedido.SetTextColor(Color.ParseColor("#FFFFFF"));
                        btnFinalizarPedido.Text = "SUBTOTAL MÍNIMO: " + vr_minimo_pedido.ToString("C2");
                    }
                    else
                    {
                        vrPedidoInsuficiente = false;

                        btnFinalizarPedido.Enabled = true;
                        btnFinalizarPedido.SetTextColor(Color.ParseColor("#FFFFFF"));
                        // The button text reads "entrega" for mode 0 and "retirada" for any other
                        // mode.
                        btnFinalizarPedido.Text = "Escolher um horário de " + (modoEntrega == 0 ? "entrega" : "retirada");
                    }
                }
            }
        }

        /// <summary>
        /// Saves the signed-in user as JSON so OnCreate can restore it into LoginHelper when the
        /// activity is recreated; nothing is saved when no user is signed in.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (usuario != null)
            {
                string userJson = JsonConvert.SerializeObject(usuario);
                outState.PutString("savedUsuario", userJson);
            }
            base.OnSaveInstanceState(outState);
        }
    }
}
