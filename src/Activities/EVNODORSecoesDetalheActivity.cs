/*
 * Shows a section's subsections in a horizontal strip and its products in a two-column grid,
 * paging in more products as the grid nears its end. OnCreate starts both loads together. Each
 * runs its request on a worker thread, posts the result to the UI thread, and offers a retry
 * through ProdutosHelper.FalhaConexao on failure. Choosing a subsection, tapping "Ver toda a
 * seção" or picking an order reloads the products for id_grupo from offset 0. The carregando flag
 * and the server's total keep the scroll listener from overlapping loads or requesting past the
 * last product.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Adapters;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using RaltaTor.Models;
using Newtonsoft.Json;

namespace RaltaTor.Activities
{
    /// <summary>
    /// A section ("id_secao", "dsecao"): its subsections and its products in the chosen order, more at the
    /// list's end. A subsection narrows the products to it; "Ver toda a seção" widens them again.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EVNODORSecoesDetalheActivity : AppCompatActivity
    {
        private ISharedPreferences preferences;
        private ProgressBar loader;
        private LinearLayout divSubsecao;
        private TextView lblSubsecao;
        private RecyclerView listaSubsecoes;
        private RecyclerView listaProdutos;
        private EVNODORProdutosAdapter adapterProdutos;
        private List<Models.Produtos> produtos = new List<Models.Produtos>();
        private EVNODORPeriodoEspecial periodoEspecial;
        /// <summary>
        /// The order is sent by name to GetProdutosByCategoria, starting alphabetical until one is
        /// chosen.
        /// </summary>
        private string ordenacao = "alfabetica";
        // id_grupo: the section, or the subsection chosen in it.
        private int id_secao, id_grupo, total;
        private bool carregando;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.evnodor_secoes_detalhe);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);
            // Both ids start at the section, so the first load lists the whole section.
            id_secao = id_grupo = Intent.GetIntExtra("id_secao", 0);

            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            divSubsecao = FindViewById<LinearLayout>(Resource.Id.divSubsecao);
            lblSubsecao = FindViewById<TextView>(Resource.Id.lblSubsecao);
            listaSubsecoes = FindViewById<RecyclerView>(Resource.Id.listaSubsecoes);
            listaProdutos = FindViewById<RecyclerView>(Resource.Id.listaProdutos);
            FindViewById<TextView>(Resource.Id.lblTitulo).Text = Intent.GetStringExtra("dsecao");

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            FindViewById<TextView>(Resource.Id.btnTodaSecao).Click += delegate
            {
                // Hiding the subsection bar and resetting id_grupo to the section undoes
                // SelecionarSubsecao before the reload.
                divSubsecao.Visibility = ViewStates.Gone;
                id_grupo = id_secao;
                asyncLoadProdutos(0);
            };

            FindViewById<LinearLayout>(Resource.Id.btnOrdenar).Click += delegate
            {
                var ordenar = new OrdenarProdutosFragment(ordenacao);
                ordenar.OnCheckboxChanged = (ordem) =>
                {
                    ordenar.Dismiss();
                    ordenacao = ordem;
                    // Unlike the search screen, a new order here always reloads, since a group is
                    // always set.
                    asyncLoadProdutos(0);
                };
                ordenar.Show(SupportFragmentManager, "ordenarProdutos");
            };

            listaSubsecoes.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));
            listaProdutos.SetLayoutManager(new GridLayoutManager(this, 2));
            listaProdutos.AddOnScrollListener(new FimDaListaListener(() =>
            {
                // total stays 0 until the first page arrives, so the listener requests nothing
                // earlier; after that, for example, 20 of 45 loaded asks for offset 20.
                if (!carregando && produtos.Count < total)
                    asyncLoadProdutos(produtos.Count);
            }));

            asyncLoadSubsecoes();
            asyncLoadProdutos(0);
        }

        public async Task asyncLoadSubsecoes()
        {
            string subdominio = preferences.GetString("subdominio", "");
            await Task.Run(() =>
            {
                // A new LoginHelper is created for each call; .Result below blocks only the worker
                // thread.
                var apiEstabelecimentos = new Api.Estabelecimentos(new LoginHelper(this));
                string respon = apiEstabelecimentos.GetSubcategoriasBySubdominio(subdominio, id_secao).Result;

                try
                {
                    // A malformed answer throws here, is logged, and the same retry is offered
                    // from the catch.
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "", subcategorias = new List<Subcategorias>() });
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (response.retorno != "ok")
                        {
                            ProdutosHelper.FalhaConexao(this, () => asyncLoadSubsecoes());
                            return;
                        }

                        var adapterSubsecoes = new EVNODORSubsecoesAdapter(this, subdominio, response.subcategorias);
                        // Tapping a subsection's text and tapping its image both select it in the
                        // same way.
                        adapterSubsecoes.ItemClick += (s, pos) => SelecionarSubsecao(response.subcategorias[pos]);
                        adapterSubsecoes.ImgClick += (s, pos) => SelecionarSubsecao(response.subcategorias[pos]);
                        listaSubsecoes.SetAdapter(adapterSubsecoes);
                    }, null);
                }
                catch (Exception ex)
                {
                    ExceptionTracking.logException("Activities.EVNODORSecoesDetalheActivity: asyncLoadSubsecoes", ex);
                    Application.SynchronizationContext.Post(_ => ProdutosHelper.FalhaConexao(this, () => asyncLoadSubsecoes()), null);
                }
            });
        }

        void SelecionarSubsecao(Subcategorias subsecao)
        {
            // The subsection's id replaces the group, so the following loads list only its
            // products.
            id_grupo = subsecao.id_subgrupo;
            lblSubsecao.Text = subsecao.dsubgrupo;
            divSubsecao.Visibility = ViewStates.Visible;
            asyncLoadProdutos(0);
        }

        /// <summary>Offset 0 starts the list again (another subsection or order); a later page is added to it.</summary>
        public async Task asyncLoadProdutos(int offset)
        {
            // The flag is set before the request so the scroll listener cannot start a second page
            // meanwhile.
            carregando = true;
            if (offset == 0)
            {
                loader.Visibility = ViewStates.Visible;
                listaProdutos.Visibility = ViewStates.Gone;
            }
            else
            {
                // A later page only comes after a first page, which built adapterProdutos.
                adapterProdutos.ShowLoading(true);
                adapterProdutos.NotifyDataSetChanged();
            }

            string ordem = ordenacao, subdominio = preferences.GetString("subdominio", "");
            // Group, order and subdomain are copied on the UI thread, fixing this request's
            // parameters at the moment of the call.
            int grupo = id_grupo;
            await Task.Run(() =>
            {
                var apiProdutos = new Api.Produtos();
                string respon = apiProdutos.GetProdutosByCategoria(subdominio, grupo, offset, ordem).Result;

                try
                {
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "", produtos = new List<Models.Produtos>(), total = 0, periodo_especial = new EVNODORPeriodoEspecial() });
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // The flag is cleared before the retorno check, so a retry or the next
                        // page can run after a failure.
                        carregando = false;
                        if (response.retorno != "ok")
                        {
                            ProdutosHelper.FalhaConexao(this, () => asyncLoadProdutos(offset));
                            return;
                        }

                        loader.Visibility = ViewStates.Gone;
                        total = response.total;
                        periodoEspecial = response.periodo_especial;
                        if (offset == 0)
                        {
                            produtos = response.produtos;
                            // Products become cards in the same order, so the adapter's position
                            // pos indexes produtos in the click handler.
                            adapterProdutos = new EVNODORProdutosAdapter(this, produtos.ConvertAll(ProdutosHelper.Card), 2, periodoEspecial);
                            adapterProdutos.ItemClick += (s, pos) =>
                            {
                                // No shopping-list id is passed here, and the product opens
                                // without waiting for a result.
                                Intent intent = ProdutosHelper.VerProduto(this, produtos[pos], periodoEspecial);
                                if (intent != null)
                                    StartActivity(intent);
                            };
                            listaProdutos.SetAdapter(adapterProdutos);
                            // The grid is shown even when the page is empty; this screen has no
                            // separate empty-state view.
                            listaProdutos.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            // The new page is appended to both lists in the same order, keeping
                            // positions aligned for the click handler.
                            produtos.AddRange(response.produtos);
                            adapterProdutos.mListaPromocoes.AddRange(response.produtos.ConvertAll(ProdutosHelper.Card));
                            adapterProdutos.ShowLoading(false);
                            adapterProdutos.NotifyDataSetChanged();
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    ExceptionTracking.logException("Activities.EVNODORSecoesDetalheActivity: asyncLoadProdutos", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        carregando = false;
                        // The retry repeats the same offset, so a failed later page is requested
                        // again rather than restarting the list.
                        ProdutosHelper.FalhaConexao(this, () => asyncLoadProdutos(offset));
                    }, null);
                }
            });
        }
    }
}
