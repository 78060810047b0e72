/*
 * Searches products and shows them in a two-column grid, loading further pages as the list nears
 * its end. A term submitted with Done, or a new order chosen in OrdenarProdutosFragment, starts a
 * fresh load, but only when there is a term or a collection. asyncBuscarProdutos calls
 * GetProdutosByColecao for a collection without a term and SearchProdutos otherwise. It runs the
 * request on a worker thread and posts the UI update back through
 * Application.SynchronizationContext. The carregando flag and the server's total keep the scroll
 * listener from asking for a page while one is loading or once every result is shown. Tapping a
 * product registers the click and opens it with request code 1.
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
using Android.Views.InputMethods;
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
    /// Product search by term (IME Done) in the chosen order, more at the list's end. Opened with "id_colecao"
    /// and "dcolecao" (home) it lists that collection; with "id_lista" the product goes to that shopping list.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class EVNODORBuscaActivity : AppCompatActivity
    {
        // The orders by their number in Produtos.GetProdutosByColecao.
        private static readonly string[] Ordens = { "recomendados", "alfabetica", "promocoes", "menor_preco", "maior_preco" };

        private ISharedPreferences preferences;
        private EditText edtBusca;
        private ProgressBar loader;
        private LinearLayout divSemResultados;
        private RecyclerView listaProdutos;
        private EVNODORProdutosAdapter adapterProdutos;
        private List<Models.Produtos> produtos = new List<Models.Produtos>();
        private EVNODORPeriodoEspecial periodoEspecial;
        /// <summary>
        /// This is the last term submitted with Done, not the box's current text; edits without
        /// Done do not count.
        /// </summary>
        private string termo = "";
        private string ordenacao = "recomendados";
        /// <summary>
        /// total is the server's count for the whole result; the scroll listener compares it with
        /// produtos.Count to decide whether more pages exist.
        /// </summary>
        private int id_colecao, id_lista, total;
        private bool carregando;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.evnodor_busca);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);
            id_colecao = Intent.GetIntExtra("id_colecao", 0);
            id_lista = Intent.GetIntExtra("id_lista", 0);

            edtBusca = FindViewById<EditText>(Resource.Id.edtBusca);
            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            divSemResultados = FindViewById<LinearLayout>(Resource.Id.divSemResultados);
            listaProdutos = FindViewById<RecyclerView>(Resource.Id.listaProdutos);

            FindViewById<ImageView>(Resource.Id.btnBack).Click += delegate
            {
                OnBackPressed();
            };

            FindViewById<LinearLayout>(Resource.Id.btnOrdenar).Click += delegate
            {
                var ordenar = new OrdenarProdutosFragment(ordenacao);
                ordenar.OnCheckboxChanged = (ordem) =>
                {
                    ordenar.Dismiss();
                    ordenacao = ordem;
                    // With neither a term nor a collection, the new order is only stored and
                    // applies to the next search.
                    if (termo != "" || id_colecao > 0)
                        asyncBuscarProdutos(0);
                };
                ordenar.Show(SupportFragmentManager, "ordenarProdutos");
            };

            edtBusca.EditorAction += (s, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    termo = edtBusca.Text.Trim();
                    new SoftInputKeyboard(this).HideForced(edtBusca);
                    if (termo != "" || id_colecao > 0)
                        asyncBuscarProdutos(0);
                }
            };

            listaProdutos.SetLayoutManager(new GridLayoutManager(this, 2));
            listaProdutos.AddOnScrollListener(new FimDaListaListener(() =>
            {
                // Example: with total 45 and 20 products loaded, the next request uses offset 20.
                // total stays 0 until a first page arrives, so no page is requested before it.
                if (!carregando && produtos.Count < total)
                    asyncBuscarProdutos(produtos.Count);
            }));

            if (id_colecao > 0)
            {
                FindViewById<TextView>(Resource.Id.lblTitulo).Text = Intent.GetStringExtra("dcolecao");
                asyncBuscarProdutos(0);
            }
            else
            {
                // Without a collection there is nothing to list yet, so the keyboard opens for
                // typing a term.
                new SoftInputKeyboard(this).ShowForced(edtBusca, true);
            }
        }

        /// <summary>
        /// Offset 0 starts the list again (a new term or order); a later page is added to it. Without a term a
        /// collection lists all its products.
        /// </summary>
        public async Task asyncBuscarProdutos(int offset)
        {
            // The flag is set on the UI thread before the request starts, so the scroll listener
            // cannot start an overlapping page.
            carregando = true;
            if (offset == 0)
            {
                loader.Visibility = ViewStates.Visible;
                divSemResultados.Visibility = ViewStates.Gone;
                listaProdutos.Visibility = ViewStates.Gone;
            }
            else
            {
                // A later page only follows a first page, which built adapterProdutos, so the
                // loading row goes at the end of the existing grid.
                adapterProdutos.ShowLoading(true);
                adapterProdutos.NotifyDataSetChanged();
            }

            // Term, order and subdomain are copied on the UI thread, so the request uses the
            // values from the moment it was made.
            string busca = termo, ordem = ordenacao, subdominio = preferences.GetString("subdominio", "");
            await Task.Run(() =>
            {
                var apiProdutos = new Api.Produtos();
                string respon = (busca == "" && id_colecao > 0)
                    ? apiProdutos.GetProdutosByColecao(subdominio, id_colecao, Array.IndexOf(Ordens, ordem), offset).Result
                    : apiProdutos.SearchProdutos(busca, id_colecao, 0, 0, 0, offset, ordem, subdominio).Result;

                try
                {
                    // Malformed text throws here and is handled by the catch below, which offers
                    // the same retry.
                    var response = JsonConvert.DeserializeAnonymousType(respon, new { retorno = "", produtos = new List<Models.Produtos>(), total = 0, periodo_especial = new EVNODORPeriodoEspecial() });
                    // Views and fields are only touched on the UI thread, through this Post.
                    Application.SynchronizationContext.Post(_ =>
                    {
                        // The flag is cleared before the retorno check, so a retry or the next
                        // page can start after a failure.
                        carregando = false;
                        if (response.retorno != "ok")
                        {
                            ProdutosHelper.FalhaConexao(this, () => asyncBuscarProdutos(offset));
                            return;
                        }

                        loader.Visibility = ViewStates.Gone;
                        total = response.total;
                        periodoEspecial = response.periodo_especial;
                        if (offset == 0)
                        {
                            produtos = response.produtos;
                            // ProdutosHelper.Card turns each product into an adapter item, in the
                            // same order, so the adapter's position pos also indexes produtos.
                            adapterProdutos = new EVNODORProdutosAdapter(this, produtos.ConvertAll(ProdutosHelper.Card), 2, periodoEspecial);
                            adapterProdutos.ItemClick += (sender, pos) => AbrirProduto(produtos[pos]);
                            listaProdutos.SetAdapter(adapterProdutos);
                            listaProdutos.Visibility = produtos.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                            // With no results, the empty-state panel replaces the grid.
                            divSemResultados.Visibility = produtos.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
                        }
                        else
                        {
                            // Both lists grow by the same page in the same order, which keeps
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
                    ExceptionTracking.logException("Activities.EVNODORBuscaActivity: asyncBuscarProdutos", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        carregando = false;
                        ProdutosHelper.FalhaConexao(this, () => asyncBuscarProdutos(offset));
                    }, null);
                }
            });
        }

        /// <summary>Registers the click (the search's "recomendados" order) and opens the product.</summary>
        void AbrirProduto(Models.Produtos produto)
        {
            // When VerProduto returns null, nothing opens and no click is registered.
            Intent intent = ProdutosHelper.VerProduto(this, produto, periodoEspecial, id_lista);
            if (intent != null)
            {
                var apiProdutos = new Api.Produtos();
                // The click is registered on a worker thread without awaiting its result, so
                // opening the product does not wait for it.
                Task.Run(() => apiProdutos.SearchRegisterClick(produto.dfid, termo));
                StartActivityForResult(intent, 1);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A product added to a shopping list returns to the list, which reloads its items.
            if (requestCode == 1 && resultCode == Result.Ok && id_lista > 0)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }
    }
}
