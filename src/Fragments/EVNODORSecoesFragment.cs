/*
 * Lists product sections (categories) for the store chosen by the "subdominio" preference, and
 * shows a summary of the local cart. OnCreateView starts loading the categories, which are fetched
 * on a worker thread and bound to a RecyclerView on the UI thread. OnStart rebuilds the cart
 * summary from the local database each time the fragment starts. Tapping a section opens its
 * detail screen; the cart and search areas open their own activities.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using RaltaTor.Activities;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using Color = Android.Graphics.Color;

namespace RaltaTor.Fragments
{
    class EVNODORSecoesFragment : AndroidX.Fragment.App.Fragment
    {
        public EVNODORSecoesFragment()
        {
            // Keeps this instance across configuration changes.
            RetainInstance = true;
        }

        ISharedPreferences preferences;
        CarrinhoRepository carrinhoRep;

        LinearLayout infoCarrinho;
        TextView lblQtdeItens;
        TextView lblVrItens;

        ProgressBar loader;
        RecyclerView mRecyclerView;
        EVNODORSecoesAdapter mAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = base.OnCreateView(inflater, container, savedInstanceState);
            View vMain = inflater.Inflate(Resource.Layout.evnodor_secoes, null);

            HasOptionsMenu = true;
            // The cart repository reads the local database; OnStart depends on it being set here
            // first.
            carrinhoRep = new CarrinhoRepository(new DbConnection().db, Activity);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Activity.Application);

            //Instanciando componentes de interface
            ImageView btnCarrinho = vMain.FindViewById<ImageView>(Resource.Id.btnCarrinho);
            LinearLayout infoBusca = vMain.FindViewById<LinearLayout>(Resource.Id.infoBusca);
            infoCarrinho = vMain.FindViewById<LinearLayout>(Resource.Id.infoCarrinho);
            lblQtdeItens = vMain.FindViewById<TextView>(Resource.Id.lblQtdeItens);
            lblVrItens = vMain.FindViewById<TextView>(Resource.Id.lblVrItens);

            loader = vMain.FindViewById<ProgressBar>(Resource.Id.loader);
            mRecyclerView = vMain.FindViewById<RecyclerView>(Resource.Id.listaSecoes);

            //Actions
            btnCarrinho.Click += delegate
            {
                StartActivity(new Intent(Activity, typeof(CarrinhoActivity)));
            };
            infoCarrinho.Click += delegate
            {
                StartActivity(new Intent(Activity, typeof(CarrinhoActivity)));
            };
            infoBusca.Click += delegate
            {
                StartActivity(new Intent(Activity, typeof(EVNODORBuscaActivity)));
            };


            // Not awaited, so the view is returned while the categories load; the loader stays
            // visible until they are bound.
            asyncLoadCategorias();
            return vMain;
        }

        /// <summary>
        /// Runs on every start, so returning from the cart or a section shows the current cart
        /// totals.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            //INFO CARRINHO
            IList<TblPedidoItens> itensCarrinho = carrinhoRep.GetPedidoItens();
            if (itensCarrinho.Count > 0)
            {
                infoCarrinho.Visibility = ViewStates.Visible;

                int qtdeItensCarrinho = 0;
                double vrItensCarrinho = 0;
                foreach (TblPedidoItens item in itensCarrinho)
                {
                    // Fractional items count as one line whatever their quantity. For example,
                    // qtde 2 non-fractional plus qtde 0.5 fractional gives 3 "itens", and at
                    // prices 5.00 and 12.00 the value is 2*5 + 0.5*12 = 16.00.
                    qtdeItensCarrinho += (item.fracionada == 0) ? (int)item.qtde : 1;
                    vrItensCarrinho += (item.qtde * item.preco_venda);
                }
                // Exactly 1 uses the singular "item"; 0 cannot occur here because the list is
                // non-empty.
                lblQtdeItens.Text = qtdeItensCarrinho.ToString() + (qtdeItensCarrinho == 1 ? " item" : " itens");
                // "C2" formats as currency with two decimals in the current culture.
                lblVrItens.Text = vrItensCarrinho.ToString("C2");
            }
            else
                infoCarrinho.Visibility = ViewStates.Gone;
        }

        public async Task asyncLoadCategorias()
        {
            //CARREGA API - START
            await Task.Run(() =>
            {
                Api.Produtos ws = new Api.Produtos();
                Api.Estabelecimentos ws2 = new Api.Estabelecimentos(new LoginHelper(Activity));
                // Blocking on .Result happens on the Task.Run worker thread.
                string response = ws2.GetCategoriasBySubdominio(preferences.GetString("subdominio", "")).Result;

                try
                {
                    var definition = new { retorno = "", categorias = new List<Categorias>() };
                    var data = JsonConvert.DeserializeAnonymousType(response, definition);
                    // Any status other than "ok" shows a retry dialog that cannot be cancelled and
                    // that runs the whole load again.
                    if (data.retorno != "ok")
                    {
                        Application.SynchronizationContext.Post(_ =>
                        {
                            if (Activity == null) return;
                            AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                            dialog.SetTitle("Falha na Conexão");
                            dialog.SetCancelable(false);
                            dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            dialog.SetPositiveButton("Tentar novamente", (object sender, DialogClickEventArgs e) =>
                            {
                                asyncLoadCategorias();
                            });
                            dialog.Show();
                        }, null);
                    } else {
                        Application.SynchronizationContext.Post(_ =>
                        {
                            if (Activity == null) return;
                            loader.Visibility = ViewStates.Gone;

                            // The adapter receives the store's subdomain along with the
                            // categories.
                            mAdapter = new EVNODORSecoesAdapter(Activity, preferences.GetString("subdominio", ""), data.categorias);
                            mRecyclerView.SetAdapter(mAdapter);
                            mRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
                            mRecyclerView.AddItemDecoration(new DividerItemDecoration(Activity, DividerItemDecoration.Vertical));

                            // One handler serves both row and image clicks. pos indexes
                            // data.categories, and id_grupo and dgrupo are sent as "id_secao" and
                            // "dsecao".
                            EventHandler<int> abrirSecao = (s, pos) =>
                            {
                                Intent intent = new Intent(Activity, typeof(EVNODORSecoesDetalheActivity));
                                intent.PutExtra("id_secao", data.categorias[pos].id_grupo);
                                intent.PutExtra("dsecao", data.categorias[pos].dgrupo);
                                StartActivityForResult(intent, 1);
                            };
                            mAdapter.ItemClick += abrirSecao;
                            mAdapter.ImgClick += abrirSecao;
                        }, null);
                    }
                }
                catch (Exception e)
                {
                    // Only parsing failures land here; the posted callbacks run later, outside
                    // this try.
                    ExceptionTracking.logException("Fragments.EVNODORSecoesFragment: asyncLoadCategorias", e);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (Activity == null) return;
                        AndroidX.AppCompat.App.AlertDialog.Builder dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                        dialog.SetTitle("Falha na Conexão");
                        dialog.SetCancelable(false);
                        dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        dialog.SetPositiveButton("Tentar novamente", (object sender, DialogClickEventArgs e) =>
                        {
                            asyncLoadCategorias();
                        });
                        dialog.Show();
                    }, null);
                }
            });
        }
    }
}
