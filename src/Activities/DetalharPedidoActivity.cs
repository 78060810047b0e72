/*
 * Shows the details of one order whose id and subdomain arrive as intent extras. It fetches the
 * order on a background task and fills a title, a summary line and an item list. When the order
 * qualifies, it also opens a rating panel that posts a score and a comment. Every view change is
 * posted back to the main thread through the application's synchronization context. An
 * "unauthorized" reply clears the stored user and starts LoginActivity with request code 1;
 * OnActivityResult then either reloads the order after a successful login or closes the screen.
 * The loaded items and options are kept in fields so the reuse button can hand them to
 * MainActivity as JSON.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Com.Iarcuschin.Simpleratingbar;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// The screen is locked to portrait, and AdjustPan pans the window instead of resizing it when
    /// the keyboard opens for the rating comment.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher",
               ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class DetalharPedidoActivity : AppCompatActivity
    {
        DbConnection localdb;
        /// <summary>
        /// Built with this activity and passed into every UsuariosApp client, so the API calls and
        /// this screen read the same stored user.
        /// </summary>
        LoginHelper LoginHelper;
        /// <summary>
        /// The logged-in user sent with each API call. It is read in OnCreate and read again after
        /// each successful reply and after a returning login.
        /// </summary>
        Models.Usuario usuario;

		TextView lblTitulo;
		TextView lblInfo;
		ProgressBar loader;
		ListView listaItens;
        /// <summary>
        /// Starts empty, so the reuse button serializes an empty list if pressed before a load
        /// succeeds. Each successful load replaces it with the server's item list.
        /// </summary>
        List<TblPedidoItens> itens = new List<TblPedidoItens>();
        /// <summary>
        /// Option rows that go with the items above. They are replaced at the same moment so both
        /// JSON extras describe the same order.
        /// </summary>
        List<TblPedidoItensOpcoesEVNODOR> opcoes = new List<TblPedidoItensOpcoesEVNODOR>();

        /// <summary>
        /// Binds the views and wires the navigation buttons, then starts the order fetch without
        /// waiting for it.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
             
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.layout_tela_detalhes_pedido);
            // Keeps the display awake for as long as this activity is in front.
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            CrashAnalyticsPush.Start();

            // Switches the main thread to Brazilian Portuguese culture. The posted UI callbacks
            // therefore format "C2" as reais and "dd MMMM yyyy" with Portuguese month names, and
            // DateTime.Parse reads the server dates in that culture.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");
            
            localdb = new DbConnection();
            LoginHelper = new LoginHelper(this);
            usuario = LoginHelper.GetUsuario();

            if (usuario == null)
                Finish();

            ImageView btnVoltar = FindViewById<ImageView>(Resource.Id.btnVoltar);
             
            lblTitulo = FindViewById<TextView>(Resource.Id.lblTitulo);
            lblInfo = FindViewById<TextView>(Resource.Id.lblInfo);
            loader = FindViewById<ProgressBar>(Resource.Id.progressBarDetalhePedido);
            listaItens = FindViewById<ListView>(Resource.Id.listaItensPedido);

            Button btnReutilizar = FindViewById<Button>(Resource.Id.btnReutilizarLista);
            Button btnAcompanhar = FindViewById<Button>(Resource.Id.btnAcompanhar);

            btnVoltar.Click += (c, e) =>
            {
                OnBackPressed();
            };
 
            // Serializes whatever itens and opcoes hold when tapped, which is the most recent
            // successful load. It asks MainActivity to open its lists fragment with them.
            btnReutilizar.Click += (c, e) =>
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("openListasFragment", true);
                intent.PutExtra("itensJson", JsonConvert.SerializeObject(itens));
                intent.PutExtra("opcoesJson", JsonConvert.SerializeObject(opcoes));
                StartActivity(intent);
                
            }; 

            btnAcompanhar.Click += (s, e) =>
            {
                Intent intent = new Intent(this, typeof(AcompanharPedidoActivity));
                // Forwards the same order id extra that opened this screen; it is 0 if that extra
                // was absent.
                intent.PutExtra("id_pedido", Intent.GetIntExtra("id_pedido", 0));
                StartActivity(intent);
            };

            // The returned task is not awaited, so OnCreate finishes and the screen shows while
            // the fetch is still running.
            asyncGetDadosPedido();
        }

        /// <summary>
        /// Runs the fetch on a thread-pool thread. It deserializes the reply and then posts exactly
        /// one of three outcomes to the main thread: login, a retry dialog, or filling the views.
        /// Calling it again, from a retry button or after login, simply repeats the whole fetch.
        /// </summary>
        public async Task asyncGetDadosPedido()
        {
            await Task.Run(() =>
            {
                var apiUsuariosApp = new UsuariosApp(LoginHelper);
                // .Result blocks this background thread until the HTTP call completes; the reply
                // is a raw JSON string.
                var response = apiUsuariosApp.GetDadosPedido(usuario, Intent.GetIntExtra("id_pedido", 0), Intent.GetStringExtra("subdominio")).Result;

                try
                {
                    // The anonymous template only gives DeserializeAnonymousType its shape. Only
                    // retorno, pedido and periodo_especial are read from the reply.
                    var resultJson = new
                    {
                        retorno = "",
                        pedido = new Pedido(),
                        periodo_especial = new EVNODORPeriodoEspecial()
                    };

                    var response2 = JsonConvert.DeserializeAnonymousType(response, resultJson);

                    // Once the activity is finishing, the reply is dropped and nothing is posted
                    // to the closing screen.
                    if (!IsFinishing)
                    {
                        if (response2.retorno == "unauthorized")
                        {
                            Application.SynchronizationContext.Post(_ =>
                            {
                                LoginHelper.ClearUsuario(Application);
                                // Request code 1 is the value OnActivityResult checks to decide
                                // between reloading and closing.
                                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                            }, null);
                        }
                        else if (response2.retorno != "ok")
                        {
                            Application.SynchronizationContext.Post(_ =>
                            {
                                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                alert.SetTitle("Falha na Conexão");
                                alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                                alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                                {
                                    // Retrying starts a brand-new fetch; the previous task has
                                    // already ended.
                                    asyncGetDadosPedido();
                                });
                                alert.Show();
                            }, null);
                        }
                        else
                        {
                            Application.SynchronizationContext.Post(_ =>
                            {
                                // Reads the stored user again so the rating request built below
                                // sends the current copy.
                                usuario = LoginHelper.GetUsuario();

                                loader.Visibility = ViewStates.Gone;

                                // The total is computed here, not taken from the server: delivery
                                // fee minus discount plus price times quantity per item. For
                                // example, a fee of 5.00, a discount of 2.00 and items 2×10.00 and
                                // 1×3.50 give 3 + 20 + 3.5 = 26.50.
                                double vr_pedido = response2.pedido.taxa_entrega - response2.pedido.vr_desconto;
                                response2.pedido.itens.ForEach(x => {
                                    vr_pedido += x.preco_venda * x.qtde;
                                });

                                lblTitulo.Text = DateTime.Parse(response2.pedido.dt_pedido).ToString("dd MMMM yyyy");
                                // The count is the number of item lines, not the sum of
                                // quantities. The example above shows "R$ 26,50 - 2 produtos", and
                                // one line would show "produto".
                                lblInfo.Text = $"{vr_pedido.ToString("C2")} - {response2.pedido.itens.Count.ToString()}" +
                                                $"{(response2.pedido.itens.Count == 1 ? " produto" : " produtos")}";
                                // The adapter receives the options and the special-period data
                                // along with the items to draw each row.
                                listaItens.Adapter = new ListaPedidoDetalheItensAdapter(this, response2.pedido.itens, response2.pedido.opcoes, response2.periodo_especial);

                                // Kept for the reuse button only after the views are filled from
                                // this same reply.
                                itens = response2.pedido.itens;
                                opcoes = response2.pedido.opcoes;

                                // The rating panel shows only for an order that is "Entregue", has
                                // no score yet, and was finished at most 5 whole days ago. Only
                                // the first 10 characters of datareg_finalizado (the date part)
                                // are parsed, so the time of day is dropped. For example, finished
                                // on the 10th and viewed on the 15th at any hour gives 5 days and
                                // the panel shows; on the 16th it gives 6 and it stays hidden.
                                // A panel already shown (a reload after a login) keeps its handlers.
                                if (response2.pedido.status == "Entregue" && response2.pedido.avaliacao_pontuacao == null && (DateTime.Now - DateTime.Parse(response2.pedido.datareg_finalizado.Substring(0, 10))).Days <= 5 && FindViewById(Resource.Id.divAvaliarPedido).Visibility != ViewStates.Visible)
                                {
                                    FrameLayout linearMain = FindViewById<FrameLayout>(Resource.Id.linearMain);
                                    LinearLayout divAvaliarPedido = FindViewById<LinearLayout>(Resource.Id.divAvaliarPedido);
                                    SimpleRatingBar starsAvaliacao = FindViewById<SimpleRatingBar>(Resource.Id.starsAvaliacao);
                                    EditText edtAvaliacao = FindViewById<EditText>(Resource.Id.edtAvaliacao);
                                    Button btnAvaliacao = FindViewById<Button>(Resource.Id.btnEnviarAvaliacao);
                                    TextView lblAvalDisponivel = FindViewById<TextView>(Resource.Id.lblAvalDisponivel);

                                    // The send button is enabled and tinted green only while the
                                    // rating is above zero. Below 4 stars the hint loses
                                    // "(Opcional)", because the click handler requires a comment
                                    // for those ratings.
                                    starsAvaliacao.RatingBarChange += (s, e) =>
                                    {
                                        if (starsAvaliacao.Rating > 0)
                                        {
                                            btnAvaliacao.Enabled = true;
                                            // The Multiply color filter tints the button's
                                            // existing background drawable instead of replacing
                                            // it.
                                            btnAvaliacao.Background.SetColorFilter(Android.Graphics.Color.ParseColor("#397552"), Android.Graphics.PorterDuff.Mode.Multiply);
                                            btnAvaliacao.SetTextColor(Android.Graphics.Color.White);
                                            edtAvaliacao.Hint = starsAvaliacao.Rating < 4 ? "Comentário" : "Comentário (Opcional)";
                                        }
                                        else
                                        {
                                            btnAvaliacao.Enabled = false;
                                            btnAvaliacao.Background.SetColorFilter(Android.Graphics.Color.ParseColor("#cccccc"), Android.Graphics.PorterDuff.Mode.Multiply);
                                            btnAvaliacao.SetTextColor(Android.Graphics.Color.ParseColor("#666666"));
                                            edtAvaliacao.Hint = "Comentário";
                                        }
                                    };

                                    // Checks run in this order. First, at least 1 star. Second, a
                                    // non-empty trimmed comment needs 3 or more characters. Third,
                                    // a rating under 4 needs some comment. For example, 5 stars
                                    // with "ok" fails the second check, 3 stars with nothing fails
                                    // the third, and 5 stars with nothing is sent.
                                    btnAvaliacao.Click += async (s, e) =>
                                    {
                                        if (starsAvaliacao.Rating < 1)
                                        {
                                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                            alert.SetTitle("Atenção!");
                                            alert.SetMessage("Selecione pelo menos 1 estrela para avaliar o pedido.");
                                            alert.SetPositiveButton("OK", (s2, e2) => { Console.Write("Button OK Clicked"); });
                                            alert.Show();
                                        }
                                        else if (edtAvaliacao.Text.Trim() != "" && edtAvaliacao.Text.Trim().Length < 3)
                                        {
                                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                            alert.SetTitle("Atenção!");
                                            alert.SetMessage("Informe pelo menos 3 caracteres no comentário de sua avaliação.");
                                            alert.SetPositiveButton("OK", (s2, e2) => { Console.Write("Button OK Clicked"); });
                                            alert.Show();
                                        }
                                        else if (starsAvaliacao.Rating < 4 && edtAvaliacao.Text.Trim() == "")
                                        {
                                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                            alert.SetTitle("Atenção!");
                                            alert.SetMessage("Por favor, forneça um comentário em avaliações de até 3 estrelas para que possamos melhorar nossos serviços.");
                                            alert.SetPositiveButton("OK", (s2, e2) => {
                                                edtAvaliacao.RequestFocus();
                                            });
                                            alert.Show();
                                        }
                                        else
                                        {
                                            // A short fade from full opacity to 0.8 gives tap
                                            // feedback before the request.
                                            btnAvaliacao.StartAnimation(new Android.Views.Animations.AlphaAnimation(1, 0.8F));

                                            Android.App.ProgressDialog progressDialog = new Android.App.ProgressDialog(this);
                                            progressDialog.SetMessage("Enviando avaliação ...");
                                            // The user may dismiss the progress dialog, but the
                                            // request keeps going and its reply is still handled.
                                            progressDialog.SetCancelable(true);
                                            progressDialog.Show();

                                            // Sends the star value as given by the bar and the
                                            // comment text untrimmed. It reuses the API client
                                            // created by the enclosing fetch.
                                            var response3 = await apiUsuariosApp.AvaliarPedido(usuario, Intent.GetIntExtra("id_pedido", 0), Intent.GetStringExtra("subdominio"), starsAvaliacao.Rating, edtAvaliacao.Text);

                                            try
                                            {
                                                 
                                                var resultJson3 = new
                                                {
                                                    retorno = ""
                                                };

                                                var resp = JsonConvert.DeserializeAnonymousType(response3, resultJson3);

                                                // The outcome is posted to the main thread, matching
                                                // the load path: login, a retry dialog, or success.
                                                Application.SynchronizationContext.Post(_2 =>
                                                {
                                                    progressDialog.Dismiss();

                                                    if (resp.retorno == "unauthorized")
                                                    {
                                                        LoginHelper.ClearUsuario(Application);
                                                        // Uses the same request code 1, so a successful
                                                        // login reloads the whole order and re-evaluates
                                                        // whether the panel should show.
                                                        StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                                                    }
                                                    else if (resp.retorno != "ok")
                                                    {
                                                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                                        alert.SetTitle("Falha na Conexão");
                                                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente.");
                                                        alert.SetPositiveButton("Tentar novamente", (s2, e2) => {
                                                            // Retrying replays the click, so validation runs
                                                            // again before a new send.
                                                            btnAvaliacao.PerformClick();
                                                        });
                                                        alert.Show(); 
                                                    }
                                                    else
                                                    {
                                                        usuario = LoginHelper.GetUsuario();
                                                        SoftInputKeyboard softInput = new SoftInputKeyboard(this);

                                                        // The panel is hidden right away. The keyboard is
                                                        // closed only when the success dialog's OK is
                                                        // pressed.
                                                        divAvaliarPedido.Visibility = ViewStates.Gone;
                                                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                                        alert.SetTitle("Sucesso!");
                                                        alert.SetMessage("Sua avaliação foi enviada com sucesso. Agradecemos a participação!");
                                                        alert.SetPositiveButton("OK", (s2, e2) => {
                                                            softInput.HideForced(edtAvaliacao);
                                                        });
                                                        alert.Show();
                                                    }
                                                }, null);
                                            }
                                            catch (Exception ex)
                                            {
                                                // Reached when the reply cannot be parsed or a step
                                                // before the post throws. The error is logged under
                                                // a tag naming the click handler.
                                                ExceptionTracking.logException("Activities.DetalharPedidoActivity: btnAvaliacaoClick", ex);
                                                Application.SynchronizationContext.Post(_2 =>
                                                {
                                                    progressDialog.Dismiss();
                                                    AlertDialog.Builder alert = new AlertDialog.Builder(this);

                                                    alert.SetTitle("Falha na Conexão");
                                                    alert.SetCancelable(false);
                                                    alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                                                    alert.SetPositiveButton("OK", (s2, e2) => { Console.WriteLine("Botão Ok pressionado"); });
                                                    alert.Show();
                                                }, null);
                                            }
                                        }
                                    };

                                    // Shows the last day the rating is accepted: the finish date's
                                    // date part plus 5 days, as dd/MM/yy. A finish on the 10th
                                    // shows the 15th, matching the 5-day window of the condition
                                    // above.
                                    lblAvalDisponivel.Text = $"Avaliação disponível até {DateTime.Parse(response2.pedido.datareg_finalizado.Substring(0, 10)).AddDays(5).ToString("dd/MM/yy")}";
                                    divAvaliarPedido.Visibility = ViewStates.Visible;
                                }
                            }, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches deserialization failures and anything else thrown before a result is
                    // posted. The dialog cannot be cancelled, so the user must choose to retry the
                    // fetch.
                    ExceptionTracking.logException("Activities.DetalharPedidoActivity: asyncGetDadosPedido", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (s, e) => {
                            asyncGetDadosPedido();
                        });
                        alert.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// Handles only request code 1, the login started after an "unauthorized" reply.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 1 && resultCode == Result.Ok)
            {
                // After a successful login, the fresh stored user is loaded before the order is
                // fetched again.
                usuario = LoginHelper.GetUsuario();
                asyncGetDadosPedido();
            }
            else if (requestCode == 1)
            {
                // Any other login result closes this screen and reports Canceled to its caller
                // instead of leaving it without a user.
                SetResult(Result.Canceled);
                Finish();
            }
        }
    }
}
