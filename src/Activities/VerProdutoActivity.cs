/*
 * Shows one product's detail page and lets the user set a quantity or weight, pick a required
 * option and write a note, then adds the item to the local cart or, when a list id is supplied, to
 * that shopping list through the API. OnCreate renders everything from Intent extras, and the
 * click handlers read those extras again rather than keeping copies. Meanwhile a background
 * request fills a list of other products from the same group; tapping one opens another instance
 * of this activity. A Result.Ok coming back from that child closes this one too, so a successful
 * add unwinds the whole chain of product pages. Network calls run on the thread pool, and their UI
 * changes are posted back to the main thread.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using static AndroidX.RecyclerView.Widget.RecyclerView;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class VerProdutoActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>
        /// Default shared preferences; its "subdominio" string is sent with both API calls.
        /// </summary>
        private ISharedPreferences preferences;
        /// <summary>
        /// lblMsg holds either the user's note or the placeholder question; AddItemCarrinho tells
        /// them apart by comparing against that exact placeholder text.
        /// </summary>
        private TextView lblPrecoUnitario, lblQtde, lblMsg;
        private Button btnAddCarrinho;
        private RecyclerView promocoes;
        /// <summary>
        /// Current amount being added: whole units for normal products, kilograms for fractional
        /// ones. It starts at 1 in both cases, matching the labels OnCreate writes.
        /// </summary>
        private double quantidade = 1;
        /// <summary>
        /// Options parsed from the "opcoesJson" extra. When this list is not empty, the item cannot
        /// be added until one option is chosen.
        /// </summary>
        private List<ProdutosOpcoesEVNODOR> opcoes = new List<ProdutosOpcoesEVNODOR>();
        /// <summary>
        /// Option picked in the radio group. It stays null until the user checks a radio button.
        /// </summary>
        private ProdutosOpcoesEVNODOR opcaoEVNODORSelecionada = null;
        /// <summary>
        /// Special period data from the "periodo_especial" extra; in this class only its banner_url
        /// is read.
        /// </summary>
        private EVNODORPeriodoEspecial periodoEspecial = new EVNODORPeriodoEspecial();
        private DbConnection localdb;
        private CarrinhoRepository CarrinhoRep;
        /// <summary>
        /// Shared by AddItemCarrinho and asyncSalvarItemLista, so the retry buttons can show the
        /// same dialog again before repeating the request.
        /// </summary>
        private ProgressDialog progressDialog;
        /// <summary>
        /// Target shopping list from the "id_lista" extra. Zero means cart mode and any positive
        /// value means list mode; this switch changes button texts and how AddItemCarrinho saves.
        /// </summary>
        private int id_lista = 0;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_produto);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            CrashAnalyticsPush.Start();

            // Sets the thread culture to pt-BR so every later "C2" and "N3" format shows reais and
            // comma decimals. For example, 37.5 formats as "R$ 37,50".
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("PT-BR");

            localdb = new DbConnection();
            // The cart repository uses the local database connection; BtnAddCarrinhoClick and
            // AddItemCarrinho both depend on it.
            CarrinhoRep = new CarrinhoRepository(localdb.getConnection(), this);

            this.preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this.Application);

            this.promocoes = FindViewById<RecyclerView>(Resource.Id.promocoes);

            var hideBtn = this.Intent.GetBooleanExtra("hide_btn_home", false);

            var produtoLayoutContent = FindViewById<LinearLayout>(Resource.Id.produtoLayoutContent);
            var produtoFoto = FindViewById<ImageView>(Resource.Id.produtoFoto);
            var produtoTitulo = FindViewById<TextView>(Resource.Id.produtoTitulo);
            var produtoReset = FindViewById<ImageView>(Resource.Id.produtoReset);
            var produtoSoma = FindViewById<ImageView>(Resource.Id.produtoSoma);
            var produtoPrecoOriginal = FindViewById<TextView>(Resource.Id.produtoPrecoOriginal);

            var imgIcClubMais = FindViewById<ImageView>(Resource.Id.icClubMais);
            var recyclerProduto = FindViewById<ImageView>(Resource.Id.recyclerProduto);

            var produtoMessage = FindViewById<View>(Resource.Id.produtoMessage);
            lblMsg = FindViewById<TextView>(Resource.Id.lblMsg);
            lblPrecoUnitario = FindViewById<TextView>(Resource.Id.lblPrecoUnitario);
            lblQtde = FindViewById<TextView>(Resource.Id.lblQtde);
            btnAddCarrinho = FindViewById<Button>(Resource.Id.btnAddCarrinho);
            ImageView btnBack = FindViewById<ImageView>(Resource.Id.produtoBack);

            ImageView btnHome = FindViewById<ImageView>(Resource.Id.produtoHome);
            var imgFlagPais = FindViewById<ImageView>(Resource.Id.imgFlagPais);
            var btnFichaTecnica = FindViewById<Button>(Resource.Id.btnFichaTecnica);

            // Starts loading related products without awaiting. The task runs on the thread pool
            // and only touches the UI through posted callbacks, so OnCreate keeps setting up views
            // while it runs.
            asyncLoadProdutosCategoria();

            btnBack.Click += (s, e) =>
            {
                OnBackPressed();
            };

            btnHome.Click += (c, e) =>
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                this.StartActivity(intent);
            };

            // Opens the note editor with the current note text. The reply arrives in
            // OnActivityResult under request code 2.
            produtoMessage.Click += (s, e) =>
            {
                Intent intent = new Intent(this, typeof(VerProdutoMessageActivity));
                intent.PutExtra("message", lblMsg.Text);
                StartActivityForResult(intent, 2);
            };

            if (hideBtn == true)
            {
                btnHome.Visibility = ViewStates.Gone;
            }

            id_lista = this.Intent.GetIntExtra("id_lista", 0);

            // Requests focus for the content layout.
            produtoLayoutContent.RequestFocus();

            string cproduto = this.Intent.GetStringExtra("cproduto");
            if (cproduto != null)
            {
                Glide.With(this).Load("https://uploads.example/products/new-layout/" + cproduto + ".jpg").Into(produtoFoto);
            }

            produtoTitulo.Text = this.Intent.GetStringExtra("dprodweb");

            // A "fracionada" value of 0 means a product sold by unit, shown as "Por <price>". Any
            // other value means a price per kilogram, with the weight starting at 1,000 to match
            // quantidade = 1.
            if (this.Intent.GetIntExtra("fracionada", 0) == 0)
            {
                this.lblPrecoUnitario.Text = "Por " + this.Intent.GetDoubleExtra("preco_venda", 999999.9).ToString("C2");
                this.lblQtde.Text = "Quantidade: " + 1;
            }
            else
            {
                this.lblPrecoUnitario.Text = "Preço Kg " + this.Intent.GetDoubleExtra("preco_venda", 999999.9).ToString("C2");
                this.lblQtde.Text = "Peso: " + (1.0).ToString("N3");
            }

            // The button total starts at one unit or 1 kg times the sale price. UpdateVrTotal
            // rewrites it in the same two forms whenever the amount changes.
            if (id_lista > 0)
            {
                this.btnAddCarrinho.Text = "Adicionar a lista - " + this.Intent.GetDoubleExtra("preco_venda", 999999.9).ToString("C2");
            }
            else
            {
                this.btnAddCarrinho.Text = "Adicionar ao carrinho - " + this.Intent.GetDoubleExtra("preco_venda", 999999.9).ToString("C2");
            }

            if (this.Intent.HasExtra("preco_original"))
            {
                double priceOriginal = this.Intent.GetDoubleExtra("preco_original", 0);
                double priceVenda = this.Intent.GetDoubleExtra("preco_venda", 0);

                // The struck-through "De" price and the badge image appear only when the original
                // price is higher than the sale price. For example, original 20 and sale 15 gives
                // "De R$ 20,00" struck through above "Por R$ 15,00". Equal or lower original
                // prices hide the badge.
                if (priceOriginal > priceVenda)
                {
                    produtoPrecoOriginal.Text = "De " + this.Intent.GetDoubleExtra("preco_original", 999999.9).ToString("C2");
                    produtoPrecoOriginal.PaintFlags = PaintFlags.StrikeThruText;
                    produtoPrecoOriginal.Visibility = ViewStates.Visible;

                    var options = new RequestOptions().Transforms(new Com.Bumptech.Glide.Load.Resource.Bitmap.CenterCrop(), new Com.Bumptech.Glide.Load.Resource.Bitmap.RoundedCorners(20));
                    Glide.With(this).Load("https://uploads.example/periodos_especiais/clube_mais.jpg").Apply(options).Into(imgIcClubMais);
                    imgIcClubMais.Visibility = ViewStates.Visible;
                }
                else
                {
                    imgIcClubMais.Visibility = ViewStates.Gone;
                }
            }

            string tmpSommelier = this.Intent.GetStringExtra("sommelier");
            if (tmpSommelier != null)
            {
                // Wine data supplies the flag image name and the content of the technical sheet
                // fragment. The flag and the sheet button stay hidden when no "sommelier" extra is
                // present.
                var sommelier = JsonConvert.DeserializeObject<Sommelier>(tmpSommelier);

                Glide.With(this).Load("https://uploads.example/bandeiras_vinhos/" + sommelier.dpais + ".png").Into(imgFlagPais);

                btnFichaTecnica.Click += (c, e) =>
                {
                    var fichaTecnica = new FichaTecnicaVinhoFragment(this, sommelier, this.Intent.GetStringExtra("dprodweb"), cproduto + ".jpg");
                    fichaTecnica.Show(this.SupportFragmentManager, "FichaTecnicaVinhoFragment");
                };

                imgFlagPais.Visibility = ViewStates.Visible;
                btnFichaTecnica.Visibility = ViewStates.Visible;
            }

            //OPCOES PRODUTO EVNODOR
            if (this.Intent.HasExtra("opcoesJson"))
            {
                opcoes = JsonConvert.DeserializeObject<List<ProdutosOpcoesEVNODOR>>(this.Intent.GetStringExtra("opcoesJson"));
                if (opcoes.Count > 0)
                {
                    var layoutContentOpcoes = FindViewById<LinearLayout>(Resource.Id.layoutContentOpcoes);
                    var opcaoRadioGroup = FindViewById<RadioGroup>(Resource.Id.opcoesRadioGroup);

                    // Each radio button's Id is its index in opcoes. That lets the CheckedChange
                    // handler turn e.CheckedId straight back into the matching list entry.
                    for (int i = 0; i < opcoes.Count; i++)
                    {
                        RadioButton radioButton = new RadioButton(this);
                        radioButton.Id = i;
                        radioButton.Text = opcoes[i].dopcao;
                        radioButton.SetTextSize(ComplexUnitType.Dip, 14);
                        opcaoRadioGroup.AddView(radioButton);
                    }

                    opcaoRadioGroup.CheckedChange += (s, e) =>
                    {
                        // Once an option is chosen it cannot be cleared, so
                        // opcaoEVNODORSelecionada only changes from one option to another.
                        opcaoEVNODORSelecionada = opcoes[e.CheckedId];
                    };

                    layoutContentOpcoes.Visibility = ViewStates.Visible;
                }
            }

            //VERIFICA SE É PERIODO ESPECIAL
            var periodoEspecialTXT = this.Intent.GetStringExtra("periodo_especial");

            if (periodoEspecialTXT != null)
            {
                periodoEspecial = JsonConvert.DeserializeObject<EVNODORPeriodoEspecial>(periodoEspecialTXT);
                // The banner image is shown only when this product is marked with
                // periodo_especial_produto == 1. Otherwise the banner view is hidden, even though
                // a special period exists.
                if (this.Intent.GetIntExtra("periodo_especial_produto", 0) == 1)
                {
                    recyclerProduto.Visibility = ViewStates.Visible;

                    //ADICIONA IMG BANNER
                    var optionsBanner = new RequestOptions().Transforms(new Com.Bumptech.Glide.Load.Resource.Bitmap.CenterCrop(), new Com.Bumptech.Glide.Load.Resource.Bitmap.RoundedCorners(20));
                    Glide.With(this).Load(periodoEspecial.banner_url).Apply(optionsBanner).Into(recyclerProduto);
                }
                else
                {
                    recyclerProduto.Visibility = ViewStates.Gone;
                }
            }

            // The produtoReset image raises the amount by one step. When a per-order limit is set,
            // the next whole unit must not exceed it. For example, with a limit of 3 and
            // quantidade 3, the check gives 4 > 3 and shows a toast instead. The cast truncates a
            // fractional weight before adding 1.
            produtoReset.Click += (sender, e) =>
            {
                if (this.Intent.GetIntExtra("limite_por_pedido", 0) > 0)
                {
                    int qtde = (int)this.quantidade + 1;
                    int maximo = this.Intent.GetIntExtra("limite_por_pedido", 0);
                    if (qtde <= maximo)
                    {
                        UpdateVrTotal(true);
                    }
                    else
                    {
                        Toast.MakeText(this, "Quantidade máxima atingida", ToastLength.Short).Show();
                    }
                }
                else
                {
                    UpdateVrTotal(true);
                }
            };

            // The produtoSoma image lowers the amount. No limit check is needed because lowering
            // cannot pass the maximum, and UpdateVrTotal enforces the lower bound.
            produtoSoma.Click += (sender, e) =>
            {
                UpdateVrTotal(false);
            };

            btnAddCarrinho.Click += BtnAddCarrinhoClick;
        }

        /// <summary>
        /// Checks the per-order limit against what the cart already holds for this product before
        /// adding. For example, with a limit of 5 and 3 units already in the cart, adding 2 passes
        /// (5 &lt;= 5) but adding 3 shows "Quantidade máxima atingida". With no positive limit the
        /// item is added directly.
        /// </summary>
        private void BtnAddCarrinhoClick(object sender, EventArgs e)
        {
            if (this.Intent.GetIntExtra("limite_por_pedido", 0) > 0)
            {
                int qtde = CarrinhoRep.GetProdutoLimitadoQtde(this.Intent.GetIntExtra("id_produto", 0));
                int maximo = this.Intent.GetIntExtra("limite_por_pedido", 0);
                if ((this.quantidade + qtde) <= maximo)
                {
                    AddItemCarrinho();
                }
                else
                {
                    Toast.MakeText(this, "Quantidade máxima atingida", ToastLength.Short).Show();
                }
            }
            else
            {
                AddItemCarrinho();
            }
        }

        void AddItemCarrinho()
        {
            // Fades the button briefly as visual feedback for the press.
            this.btnAddCarrinho.StartAnimation(new AlphaAnimation(1F, 0.8F));

            // When the product has options, one must be chosen first. The dialog only informs the
            // user, and the method returns without saving anything.
            if (opcoes.Count > 0 && opcaoEVNODORSelecionada == null)
            {
                var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                alert.SetTitle("Atenção");
                alert.SetMessage("É obrigatório escolher uma opção para este produto.");
                alert.SetPositiveButton("OK", (sender, e) =>
                {
                    System.Console.WriteLine("Button clicked");
                });
                alert.Show();
                return;
            }

            int id_produto = this.Intent.GetIntExtra("id_produto", 0);
            string dprodweb = this.Intent.GetStringExtra("dprodweb");
            double preco_venda = this.Intent.GetDoubleExtra("preco_venda", 99999.0);
            string nome_foto = this.Intent.GetStringExtra("cproduto") + ".jpg";
            int fracionada = this.Intent.GetIntExtra("fracionada", 0);
            int limite_por_pedido = this.Intent.GetIntExtra("limite_por_pedido", 0);
            // The placeholder question is turned into an empty note, so only text the user
            // actually entered is stored with the item.
            string observacao_item = (this.lblMsg.Text.Trim() != "Deseja adicionar uma observação?") ? this.lblMsg.Text.Trim() : "";
            int periodo_especial_produto = 0;

            // The special period flag is copied only when a special period extra is present;
            // otherwise the item records 0.
            if (this.Intent.GetStringExtra("periodo_especial") != null)
            {
                periodo_especial_produto = this.Intent.GetIntExtra("periodo_especial_produto", 0);
            }

            var item = new TblPedidoItens(id_produto, dprodweb, preco_venda, null, quantidade, observacao_item, nome_foto, fracionada, limite_por_pedido, 0, periodo_especial_produto, 0);
            TblPedidoItensOpcoesEVNODOR opcao = null;
            if (opcaoEVNODORSelecionada != null)
            {
                // The chosen option is tied to the new item through item.id_pedido_item, and only
                // its description text is stored.
                opcao = new TblPedidoItensOpcoesEVNODOR(item.id_pedido_item, opcaoEVNODORSelecionada.dopcao);
            }

            // In list mode the save goes to the server: a non-cancelable progress dialog blocks
            // the screen while asyncSalvarItemLista runs, and that method dismisses it. In cart
            // mode the item is written locally and the activity finishes at once with Result.Ok.
            if (id_lista > 0)
            {
                progressDialog = new ProgressDialog(this);
                progressDialog.SetTitle("Carregando");
                progressDialog.SetMessage("Adicionando produto à lista");
                progressDialog.Indeterminate = true;
                progressDialog.SetProgressNumberFormat("");
                progressDialog.SetProgressNumberFormat("");
                progressDialog.SetCancelable(false);
                progressDialog.Show();
                asyncSalvarItemLista(item, opcao);
            }
            else
            {
                CarrinhoRep.AddItem(item, null, null, opcao);
                Toast.MakeText(this, "Produto adicionado ao carrinho!", ToastLength.Short).Show();
                // Result.Ok tells a parent VerProdutoActivity, which opened this one with request
                // code 1, to finish as well.
                SetResult(Result.Ok);
                Finish();
            }
        }

        /// <summary>
        /// Applies one step to the amount and refreshes the quantity label and the button total.
        /// Unit products move by 1 and must stay above 0, so from 1 a decrement is ignored and the
        /// minimum is one unit. Weighted products move by 0.1 kg and a change is applied only while
        /// the result is above 0.1. For example, 3 units at 12.50 show "Adicionar ao carrinho - R$
        /// 37,50". When a step is rejected, nothing changes.
        /// </summary>
        public void UpdateVrTotal(bool increment)
        {
            var preco_venda = this.Intent.GetDoubleExtra("preco_venda", 999999.9);
            double qtdeAlterada;

            if (this.Intent.GetIntExtra("fracionada", 0) == 0)
            {
                qtdeAlterada = increment ? this.quantidade + 1 : this.quantidade - 1;
                if (qtdeAlterada > 0)
                {
                    this.lblQtde.Text = "Quantidade: " + qtdeAlterada.ToString("N0");
                    this.quantidade = qtdeAlterada;
                    if (id_lista > 0)
                    {
                        this.btnAddCarrinho.Text = "Adicionar a lista - " + (preco_venda * qtdeAlterada).ToString("C2");
                    }
                    else
                    {
                        this.btnAddCarrinho.Text = "Adicionar ao carrinho - " + (preco_venda * qtdeAlterada).ToString("C2");
                    }
                }
            }
            else
            {
                qtdeAlterada = increment ? this.quantidade + 0.1 : this.quantidade - 0.1;
                if (qtdeAlterada > 0.1)
                {
                    this.lblQtde.Text = "Peso: " + qtdeAlterada.ToString("N3");
                    this.quantidade = qtdeAlterada;
                    if (id_lista > 0)
                    {
                        this.btnAddCarrinho.Text = "Adicionar a lista - " + (preco_venda * qtdeAlterada).ToString("C2");
                    }
                    else
                    {
                        this.btnAddCarrinho.Text = "Adicionar ao carrinho - " + (preco_venda * qtdeAlterada).ToString("C2");
                    }
                }
            }
        }

        /// <summary>
        /// Saves the item to the shopping list on a worker thread and waits synchronously for the
        /// API reply. The reply's "retorno" field decides the result: "unauthorized" closes the
        /// activity without a result, "ok" shows a toast and finishes with Result.Ok, and any other
        /// value offers a retry. Every UI change is posted to the application's main-thread
        /// context, because views cannot be touched from the worker thread.
        /// </summary>
        public async Task asyncSalvarItemLista(TblPedidoItens item, TblPedidoItensOpcoesEVNODOR opcao)
        {
            await Task.Run(() =>
            {
                var log = new LoginHelper(this);
                var apiUsuariosApp = new UsuariosApp(log);

                string respon = apiUsuariosApp.InsertItemListaComprasEVNODOR(log.GetUsuario(), this.preferences.GetString("subdominio", ""), this.id_lista, item, opcao).Result;

                try
                {
                    // Only the "retorno" field of the JSON reply is read.
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "" });

                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        // The progress dialog is dismissed before branching, so each outcome
                        // starts with it hidden.
                        progressDialog.Dismiss();

                        if (response.retorno == "unauthorized")
                        {
                            Finish();
                            return;
                        }

                        if (response.retorno != "ok")
                        {
                            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alert.SetTitle("Falha na conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            // The retry button shows the same progress dialog and repeats the call
                            // with the same item and option. The dialog cannot be canceled, so the
                            // user can only retry.
                            alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                            {
                                progressDialog.Show();
                                asyncSalvarItemLista(item, opcao);
                            });
                            alert.Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Produto adicionado à lista.", ToastLength.Short).Show();
                            SetResult(Result.Ok);
                            Finish();
                        }
                    }, null);
                }
                catch (System.Exception ex)
                {
                    // Errors caught here, such as a reply that is not valid JSON, are logged and
                    // answered with the same kind of retry dialog.
                    ExceptionTracking.logException("Activities.VerProdutoActivity: asyncSalvarItemLista", ex);

                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        progressDialog.Dismiss();
                        var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        alert.SetTitle("Falha na conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                        {
                            progressDialog.Show();
                            asyncSalvarItemLista(item, opcao);
                        });
                        alert.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// Fetches the products of the group from the "id_grupo" extra in alphabetical order,
        /// starting at offset, and shows them in the promocoes list. The retry buttons call it
        /// again with the default offset 0. An "ok" reply with no products leaves the list empty
        /// and shows no message.
        /// </summary>
        public async Task asyncLoadProdutosCategoria(int offset = 0)
        {
            await Task.Run(() =>
            {
                var apiProdutos = new Api.Produtos();

                string respon = apiProdutos.GetProdutosByCategoria(this.preferences.GetString("subdominio", ""), this.Intent.GetIntExtra("id_grupo", 0), offset, "alfabetica").Result;

                try
                {
                    // The reply shape is declared inline. Besides retorno, the products and a
                    // special period block are used, and total is parsed but not read.
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "", produtos = new List<Models.Produtos>(), total = 0, periodo_especial = new EVNODORPeriodoEspecial() });
                    if (response.retorno != "ok")
                    {
                        Android.App.Application.SynchronizationContext.Post(_ =>
                        {
                            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                            {
                                asyncLoadProdutosCategoria();
                            });
                            alert.Show();
                        }, null);
                    }
                    else
                    {
                        if (response.produtos.Count > 0)
                        {
                            Android.App.Application.SynchronizationContext.Post(_ =>
                            {
                                // Each product is reduced to the fields the list adapter shows:
                                // image file name, prices, name, stock and special period flag.
                                List<EVNODORProdutos> ListaPromocoes = new List<EVNODORProdutos>();

                                response.produtos.ForEach(p =>
                                {
                                    ListaPromocoes.Add(new EVNODORProdutos
                                    {
                                        image = p.cproduto + ".jpg",
                                        price = p.preco_venda,
                                        originalPrice = p.preco_original,
                                        product = p.dprodweb,
                                        estoque_atual = p.estoque_atual,
                                        periodo_especial = p.periodo_especial
                                    });
                                });

                                EVNODORProdutosAdapter adapterProdutos = new EVNODORProdutosAdapter(this, ListaPromocoes, 0, response.periodo_especial);
                                // pos indexes response.produtos directly, which works because
                                // ListaPromocoes was built from it in the same order. Products
                                // with stock at or below zero only show a toast.
                                adapterProdutos.ItemClick += (s, pos) =>
                                {
                                    if (response.produtos[pos].estoque_atual <= 0)
                                    {
                                        Toast.MakeText(this, "Produto indisponível no momento.", ToastLength.Short).Show();
                                    }
                                    else
                                    {
                                        // Opens another instance of this activity and fills the
                                        // extras that OnCreate and the handlers read. "sommelier",
                                        // "id_lista" and "hide_btn_home" are not passed, so the
                                        // child runs in cart mode with no wine data.
                                        Intent i = new Intent(this, typeof(VerProdutoActivity));
                                        i.PutExtra("id_produto", response.produtos[pos].id_produto);
                                        i.PutExtra("cproduto", response.produtos[pos].cproduto);
                                        i.PutExtra("dprodweb", response.produtos[pos].dprodweb);
                                        i.PutExtra("descricao", response.produtos[pos].descricao);
                                        i.PutExtra("preco_original", response.produtos[pos].preco_original);
                                        i.PutExtra("preco_venda", response.produtos[pos].preco_venda);
                                        i.PutExtra("id_grupo", response.produtos[pos].id_grupo);
                                        i.PutExtra("permite_adicionais", response.produtos[pos].permite_adicionais);
                                        i.PutExtra("nome_foto", response.produtos[pos].nome_foto);
                                        i.PutExtra("fracionada", response.produtos[pos].fracionada);
                                        i.PutExtra("opcoesJson", JsonConvert.SerializeObject(response.produtos[pos].opcoes));
                                        i.PutExtra("periodo_especial_produto", response.produtos[pos].periodo_especial);
                                        // The special period extra is added only when the reply
                                        // has one, because OnCreate uses the presence of that
                                        // extra to decide whether to parse it.
                                        if (response.periodo_especial != null)
                                        {
                                            i.PutExtra("periodo_especial", JsonConvert.SerializeObject(response.periodo_especial));
                                        }

                                        //LIMITE POR PEDIDO
                                        if (response.produtos[pos].limite_por_pedido != null)
                                        {
                                            i.PutExtra("limite_por_pedido", (System.Int32)response.produtos[pos].limite_por_pedido);
                                        }

                                        // Request code 1 lets OnActivityResult close this page
                                        // when the child reports a successful add.
                                        StartActivityForResult(i, 1);
                                    }
                                };

                                promocoes.SetLayoutManager(new GridLayoutManager(this, 1));
                                promocoes.SetAdapter(adapterProdutos);
                            }, null);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionTracking.logException("Activities.CategoriaActivity: asyncLoadProdutosCategoria", ex);

                    Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                        alert.SetTitle("Falha na conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) =>
                        {
                            asyncLoadProdutosCategoria();
                        });
                        alert.Show();
                    }, null);
                }
            });
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            //RESULTADO DETALHES DO PRODUTO ENCONTRADO NAS PROMOÇÕES
            if ((requestCode == 1) && (resultCode == Result.Ok))
            {
                this.Finish();
            }

            // Request code 2 is the note editor. An empty reply restores the placeholder question,
            // which AddItemCarrinho then turns into an empty note.
            if ((requestCode == 2) && (resultCode == Result.Ok))
            {
                if (data.GetStringExtra("message") != "")
                {
                    this.lblMsg.Text = data.GetStringExtra("message");
                }
                else
                {
                    this.lblMsg.Text = "Deseja adicionar uma observação?";
                }
            }
        }

        /// <summary>
        /// The toolbar's home/up item behaves like the back button; other items go only to the base
        /// handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
