/*
 * Builds the home screen from four lists: banners read from the jsonCapas preference, plus
 * collections, sections and promoted products fetched for the store's subdominio. OnCreateView
 * sets up the layouts and starts the three loads without awaiting them, so they run side by side.
 * On failure, each load hands ProdutosHelper.FalhaConexao a callback that reruns it. Promotions
 * load in pages: offset 0 creates the adapter, and the scroll listener asks for the next page at
 * offset promocoes.Count while carregando is false and fewer than total are loaded. Results reach
 * the views on the UI thread, either after an await or through
 * Application.SynchronizationContext.Post.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Activities;
using RaltaTor.Adapters;
using RaltaTor.Helpers;
using RaltaTor.Listeners;
using RaltaTor.Models;
using Newtonsoft.Json;

namespace RaltaTor.Fragments
{
    /// <summary>
    /// The home (tab_inicio): the store's banners, collections, sections and promotions (more at the list's end),
    /// with the ways to search, to the cart and to the delivery hours and fees.
    /// </summary>
    public class DashboardEVNODORFragment : AndroidX.Fragment.App.Fragment
    {
        public DashboardEVNODORFragment()
        {
            // The fragment instance, and with it promocoes, total and the adapter, is kept across
            // configuration changes. OnCreateView still runs again for the new view and reloads
            // from offset 0.
            RetainInstance = true;
        }

        ISharedPreferences preferences;
        ProgressBar loader;
        RecyclerView listaColecoes;
        RecyclerView listaSecoes;
        RecyclerView listaPromocoes;
        EVNODORProdutosAdapter adapterPromocoes;
        /// <summary>
        /// Product models in the same order as the adapter's cards, so a position from a click
        /// indexes both.
        /// </summary>
        List<Models.Produtos> promocoes = new List<Models.Produtos>();
        /// <summary>
        /// Replaced by each page's periodo_especial; the click handlers read the latest value.
        /// </summary>
        EVNODORPeriodoEspecial periodoEspecial;
        /// <summary>
        /// The server's total count of promotions. It stays zero until the first page succeeds,
        /// which keeps the scroll listener from asking for more before the adapter exists.
        /// </summary>
        int total;
        /// <summary>
        /// True while a page is loading. It is set at the start of asyncLoadPromocoes and cleared
        /// in its posted callback.
        /// </summary>
        bool carregando;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dashboard_evnodor, null);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Activity.Application);

            loader = view.FindViewById<ProgressBar>(Resource.Id.loader);
            listaColecoes = view.FindViewById<RecyclerView>(Resource.Id.listaColecoes);
            listaSecoes = view.FindViewById<RecyclerView>(Resource.Id.listaSecoes);
            listaPromocoes = view.FindViewById<RecyclerView>(Resource.Id.listaPromocoes);

            view.FindViewById<ImageView>(Resource.Id.btnCarrinho).Click += delegate
            {
                StartActivity(new Intent(Activity, typeof(CarrinhoActivity)));
            };
            view.FindViewById<LinearLayout>(Resource.Id.infoBusca).Click += delegate
            {
                StartActivity(new Intent(Activity, typeof(EVNODORBuscaActivity)));
            };
            view.FindViewById<LinearLayout>(Resource.Id.btnHorariosTaxas).Click += delegate
            {
                StartActivity(new Intent(Activity, typeof(EVNODORHorariosTaxasHomeActivity)));
            };

            // The banners came with the store when the city was chosen.
            var capas = JsonConvert.DeserializeObject<List<CapasPromocionais>>(preferences.GetString("jsonCapas", "[]")) ?? new List<CapasPromocionais>();
            var listaCapas = view.FindViewById<RecyclerView>(Resource.Id.listaCapas);
            listaCapas.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Horizontal, false));
            listaCapas.SetAdapter(new EVNODORCapasAdapter(Activity, capas));

            listaColecoes.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Horizontal, false));
            // Sections go in a four-column grid and promotions in two columns.
            listaSecoes.SetLayoutManager(new GridLayoutManager(Activity, 4));
            listaPromocoes.SetLayoutManager(new GridLayoutManager(Activity, 2));
            listaPromocoes.AddOnScrollListener(new FimDaListaListener(() =>
            {
                // Example: if page 0 brought 20 of a total of 45, the next end-of-list call loads
                // offset 20, then offset 40, and loading stops once 45 are held.
                if (!carregando && promocoes.Count < total)
                    asyncLoadPromocoes(promocoes.Count);
            }));

            // Not awaited: the three loads overlap, and each reports its own failure.
            asyncLoadColecoes();
            asyncLoadSecoes();
            asyncLoadPromocoes(0);
            return view;
        }

        public async Task asyncLoadColecoes()
        {
            string subdominio = preferences.GetString("subdominio", "");
            // Task.Run is given the call's Task and unwraps it. The await resumes on the UI
            // thread's context, where the adapter is then set.
            List<EVNODORColecoes> colecoes = await Task.Run(() => new Api.Estabelecimentos(new LoginHelper(Activity)).GetColecoes(subdominio));

            // A null list is a failed call (GetColecoes logs it).
            if (colecoes == null)
            {
                ProdutosHelper.FalhaConexao(Activity, () => asyncLoadColecoes());
                return;
            }

            var adapterColecoes = new EVNODORColecoesAdapter(Activity, colecoes);
            adapterColecoes.ItemClick += (s, pos) =>
            {
                Intent intent = new Intent(Activity, typeof(EVNODORBuscaActivity));
                // Opens the search filtered to the tapped collection, by its id and with its name.
                intent.PutExtra("id_colecao", colecoes[pos].id_colecao);
                intent.PutExtra("dcolecao", colecoes[pos].dcolecao);
                StartActivity(intent);
            };
            listaColecoes.SetAdapter(adapterColecoes);
        }

        public async Task asyncLoadSecoes()
        {
            string subdominio = preferences.GetString("subdominio", "");
            await Task.Run(() =>
            {
                var apiEstabelecimentos = new Api.Estabelecimentos(new LoginHelper(Activity));
                // Blocks with .Result on the pool thread that Task.Run provides, not on the UI
                // thread.
                string respon = apiEstabelecimentos.GetCategoriasBySubdominio(subdominio).Result;

                try
                {
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "", categorias = new List<Categorias>() });
                    // View work is posted to the application's UI context, because this code runs
                    // on a pool thread.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // Also catches replies without ok, such as the error JSON from a failed
                        // call.
                        if (response.retorno != "ok")
                        {
                            ProdutosHelper.FalhaConexao(Activity, () => asyncLoadSecoes());
                            return;
                        }

                        var adapterSecoes = new EVNODORSecoesHomeAdapter(Activity, response.categorias);
                        adapterSecoes.ItemClick += (s, pos) =>
                        {
                            Intent intent = new Intent(Activity, typeof(EVNODORSecoesDetalheActivity));
                            // A section is a category group: id_grupo and dgrupo become the
                            // id_secao and dsecao extras.
                            intent.PutExtra("id_secao", response.categorias[pos].id_grupo);
                            intent.PutExtra("dsecao", response.categorias[pos].dgrupo);
                            StartActivity(intent);
                        };
                        listaSecoes.SetAdapter(adapterSecoes);
                    }, null);
                }
                catch (Exception ex)
                {
                    ExceptionTracking.logException("Fragments.DashboardEVNODORFragment: asyncLoadSecoes", ex);
                    // A reply that fails to parse is logged and ends in the same retry prompt.
                    Application.SynchronizationContext.Post(_ => ProdutosHelper.FalhaConexao(Activity, () => asyncLoadSecoes()), null);
                }
            });
        }

        /// <summary>Offset 0 loads the first page of promotions; a later page is added to the list.</summary>
        public async Task asyncLoadPromocoes(int offset)
        {
            // Set before the request, so scroll events during it don't start a second load of the
            // same offset.
            carregando = true;
            if (offset > 0)
            {
                // Only later pages use the adapter's loading indicator; the first page has the
                // loader ProgressBar instead.
                adapterPromocoes.ShowLoading(true);
                adapterPromocoes.NotifyDataSetChanged();
            }

            string subdominio = preferences.GetString("subdominio", "");
            await Task.Run(() =>
            {
                var apiProdutos = new Api.Produtos();
                string respon = apiProdutos.GetProdutosPromocionaisEVNODOR(subdominio, offset).Result;

                try
                {
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "", produtos = new List<Models.Produtos>(), total = 0, periodo_especial = new EVNODORPeriodoEspecial() });
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // Cleared before the retorno check, so a failed page doesn't block later
                        // scroll-triggered loads.
                        carregando = false;
                        if (response.retorno != "ok")
                        {
                            ProdutosHelper.FalhaConexao(Activity, () => asyncLoadPromocoes(offset));
                            return;
                        }

                        // The loader is hidden only on success; after a failure it stays visible
                        // while the retry prompt is up.
                        loader.Visibility = ViewStates.Gone;
                        total = response.total;
                        periodoEspecial = response.periodo_especial;
                        if (offset == 0)
                        {
                            // Replaces any list kept by a retained instance instead of adding to
                            // it.
                            promocoes = response.produtos;
                            // ConvertAll keeps the order, so card i belongs to promocoes[i].
                            adapterPromocoes = new EVNODORProdutosAdapter(Activity, promocoes.ConvertAll(ProdutosHelper.Card), 1, periodoEspecial);
                            adapterPromocoes.ItemClick += (s, pos) =>
                            {
                                // VerProduto may return null, in which case nothing opens.
                                Intent intent = ProdutosHelper.VerProduto(Activity, promocoes[pos], periodoEspecial);
                                if (intent != null)
                                    StartActivity(intent);
                            };
                            adapterPromocoes.FichaVinhoClick += (s, pos) =>
                            {
                                // The image name is cproduto plus ".jpg"; for example, 123 gives
                                // 123.jpg.
                                var fichaTecnica = new FichaTecnicaVinhoFragment(Activity, promocoes[pos].sommelier, promocoes[pos].dprodweb, promocoes[pos].cproduto + ".jpg");
                                fichaTecnica.Show(Activity.SupportFragmentManager, "FichaTecnicaVinhoFragment");
                            };
                            listaPromocoes.SetAdapter(adapterPromocoes);
                        }
                        else
                        {
                            // Appended to both lists in the same order, which keeps click
                            // positions pointing at the right model.
                            promocoes.AddRange(response.produtos);
                            adapterPromocoes.mListaPromocoes.AddRange(response.produtos.ConvertAll(ProdutosHelper.Card));
                            adapterPromocoes.ShowLoading(false);
                            adapterPromocoes.NotifyDataSetChanged();
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    ExceptionTracking.logException("Fragments.DashboardEVNODORFragment: asyncLoadPromocoes", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        carregando = false;
                        // Resets carregando too, because the success path that would clear it
                        // never runs.
                        ProdutosHelper.FalhaConexao(Activity, () => asyncLoadPromocoes(offset));
                    }, null);
                }
            });
        }
    }
}
