/*
 * Shows the items of one shopping list passed in as JSON, keeps them in step with the server and
 * can copy them into the local cart. Every server call (load, quantity update, removal) goes
 * through asyncItensLista. asyncItensLista takes the call as a delegate and runs it off the UI
 * thread. On success it hands the returned items and options to MostrarItens, so after each change
 * the screen shows the server's copy of the list. The adapter calls back UpdateItem and
 * RemoverItem, and OnActivityResult reloads after login or the product search.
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
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;
using Newtonsoft.Json;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    /// <summary>
    /// The items of one shopping list ("listaJson"): quantities and removal saved on the server, products
    /// added through the search in list mode, and the whole list put into the cart.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ListasCompraItensActivity : AppCompatActivity
    {
        ISharedPreferences preferences;
        LoginHelper LoginHelper;
        Usuario usuario;
        /// <summary>
        /// Read from the listaJson extra; only id_lista and dlista are used.
        /// </summary>
        ListasCompra lista;
        /// <summary>
        /// Created only by RemoverItem; asyncItensLista dismisses whatever dialog is held here.
        /// </summary>
        ProgressDialog progressDialog;

        ProgressBar loader;
        TextView listaVazia;
        TextView lblTotal;
        ListView listaItens;
        ListaListasCompraItensAdapter adapter;
        /// <summary>
        /// Starts empty, so AdicionarAoCarrinho before the first load reports an empty list.
        /// </summary>
        List<TblPedidoItens> itens = new List<TblPedidoItens>();
        /// <summary>
        /// Options are matched to items by id_pedido_item.
        /// </summary>
        List<TblPedidoItensOpcoesEVNODOR> opcoes = new List<TblPedidoItensOpcoesEVNODOR>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ListasCompraItensActivity);
            CrashAnalyticsPush.Start();
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            preferences = PreferenceManager.GetDefaultSharedPreferences(Application);

            if (bundle != null)
            {
                string savedUsuario = bundle.GetString("savedUsuario");
                if (savedUsuario != null)
                {
                    LoginHelper.SetUsuario(JsonConvert.DeserializeObject<Usuario>(savedUsuario));
                }
            }

            usuario = LoginHelper.GetUsuario();
            // The caller must pass the list as JSON under listaJson.
            lista = JsonConvert.DeserializeObject<ListasCompra>(Intent.GetStringExtra("listaJson"));

            FindViewById<TextView>(Resource.Id.lblTitulo).Text = lista.dlista;
            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            listaVazia = FindViewById<TextView>(Resource.Id.listaVazia);
            lblTotal = FindViewById<TextView>(Resource.Id.lblTotal);
            listaItens = FindViewById<ListView>(Resource.Id.listaItens);
            Button btnAdicionarProdutos = FindViewById<Button>(Resource.Id.btnAdicionarProdutos);
            Button btnAdicionarCarrinho = FindViewById<Button>(Resource.Id.btnAdicionarCarrinho);

            FindViewById<ImageView>(Resource.Id.btnVoltar).Click += delegate { OnBackPressed(); };

            // The search passes id_lista on to the product screen, which adds the product to this list.
            btnAdicionarProdutos.Click += delegate
            {
                btnAdicionarProdutos.StartAnimation(new AlphaAnimation(1F, 0.8F));
                Intent intent = new Intent(this, typeof(EVNODORBuscaActivity));
                intent.PutExtra("id_lista", lista.id_lista);
                // Request code 2; on return OnActivityResult reloads the list with whatever was
                // added.
                StartActivityForResult(intent, 2);
            };

            btnAdicionarCarrinho.Click += delegate
            {
                btnAdicionarCarrinho.StartAnimation(new AlphaAnimation(1F, 0.8F));
                AdicionarAoCarrinho();
            };

            // The call is passed as a lambda so a failed attempt can be repeated exactly.
            asyncItensLista(ws => ws.GetItensListaComprasEVNODOR(usuario, lista.id_lista));
        }

        /// <summary>
        /// Called by the adapter after it changed the item's quantity.
        /// </summary>
        public void UpdateItem(TblPedidoItens item)
        {
            // The server answers with the whole updated list, which replaces the local one.
            asyncItensLista(ws => ws.UpdateItemListaComprasEVNODOR(usuario, lista.id_lista, item));
        }

        /// <summary>
        /// Called by the adapter once the removal is confirmed.
        /// </summary>
        public void RemoverItem(TblPedidoItens item)
        {
            // Only removal shows a blocking dialog; loads and quantity updates run without one.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetTitle("Carregando");
            progressDialog.Indeterminate = true;
            progressDialog.SetCancelable(false);
            progressDialog.SetMessage("Removendo produto ...");
            progressDialog.Show();
            asyncItensLista(ws => ws.RemoverItemListaComprasEVNODOR(usuario, lista.id_lista, item.id_pedido_item));
        }

        /// <summary>
        /// Copies of the items go into the cart (the cart gives them their own ids), each with its option.
        /// </summary>
        void AdicionarAoCarrinho()
        {
            // Nothing to copy; the cart is left untouched.
            if (itens.Count == 0)
            {
                Toast.MakeText(this, "A lista não tem produtos.", ToastLength.Short).Show();
                return;
            }

            // A new repository and database connection are made on each tap.
            var CarrinhoRep = new CarrinhoRepository(new DbConnection().getConnection(), this);
            foreach (var item in itens)
            {
                // Only the first option with the item's id is carried; an item without one adds no
                // option.
                var opcao = opcoes.FirstOrDefault(x => x.id_pedido_item == item.id_pedido_item);
                // A new item is built from the fields, so the cart doesn't reuse the list's id; a
                // null promotional price becomes 0.
                CarrinhoRep.AddItem(new TblPedidoItens(item.id_produto, item.dprodweb, item.preco_venda, item.descricao, item.qtde, item.observacao, item.nome_foto, item.fracionada, item.limite_por_pedido, item.estoque_atual, item.periodo_especial, item.valor_promocional ?? 0),
                    null, null, opcao == null ? null : new TblPedidoItensOpcoesEVNODOR(0, opcao.dopcao));
            }
            Toast.MakeText(this, "Produtos adicionados ao carrinho!", ToastLength.Short).Show();
            StartActivity(new Intent(this, typeof(CarrinhoActivity)));
        }

        /// <summary>
        /// The list calls all answer with the list's items; a failed one is repeated as it was.
        /// </summary>
        async Task asyncItensLista(Func<UsuariosApp, Task<string>> chamada)
        {
            await Task.Run(() =>
            {
                // Blocks the worker thread until the chosen call finishes.
                string resultJson = chamada(new UsuariosApp(LoginHelper)).Result;

                try
                {
                    var response = JsonConvert.DeserializeAnonymousType(resultJson, new
                    {
                        retorno = "",
                        itens = new List<TblPedidoItens>(),
                        opcoes = new List<TblPedidoItensOpcoesEVNODOR>()
                    });

                    Application.SynchronizationContext.Post(_ =>
                    {
                        // Nothing is shown if the screen closed meanwhile.
                        if (IsFinishing)
                            return;

                        AndroidUtils.dismissProgressDialog(progressDialog);
                        if (response.retorno == "unauthorized")
                        {
                            LoginHelper.ClearUsuario(Application);
                            // Request code 1; OnActivityResult reloads or closes the screen.
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                        }
                        else if (response.retorno != "ok")
                        {
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Falha na Conexão");
                            alert.SetCancelable(false);
                            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            // Retries the same delegate: a failed removal repeats the removal of
                            // the same item.
                            alert.SetPositiveButton("Tentar novamente", (sender, e) => { asyncItensLista(chamada); });
                            alert.Show();
                        }
                        else
                        {
                            // Login may have refreshed the user.
                            usuario = LoginHelper.GetUsuario();
                            MostrarItens(response.itens, response.opcoes);
                        }
                    }, null);
                }
                catch (Exception ex)
                {
                    ExceptionTracking.logException("Activities.ListasCompraItensActivity: asyncItensLista", ex);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        AndroidUtils.dismissProgressDialog(progressDialog);
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na Conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (sender, e) => { asyncItensLista(chamada); });
                        alert.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// Replaces the held items and options. The adapter is created on the first load and reused
        /// with new data afterwards.
        /// </summary>
        void MostrarItens(List<TblPedidoItens> itens, List<TblPedidoItensOpcoesEVNODOR> opcoes)
        {
            this.itens = itens;
            this.opcoes = opcoes;
            loader.Visibility = ViewStates.Gone;

            if (adapter == null)
            {
                adapter = new ListaListasCompraItensAdapter(this, itens, opcoes, null);
                listaItens.Adapter = adapter;
            }
            else
            {
                adapter.UpdateItems(itens, opcoes, null);
                adapter.NotifyDataSetChanged();
            }

            listaVazia.Visibility = itens.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            // Count with singular or plural, then the sum of price × quantity. Items at 3 × 4.50
            // and 1 × 10.00 give "2 produtos - R$ 23,50".
            lblTotal.Text = itens.Count + (itens.Count == 1 ? " produto - " : " produtos - ") + itens.Sum(x => x.preco_venda * x.qtde).ToString("C2");
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Back from login the list is loaded again (or the screen closes); back from the search it
            // shows the products added there.
            if (requestCode == 1 && resultCode != Result.Ok)
            {
                // A cancelled login leaves the list; any other return, from login or the search
                // with any result, reloads it.
                Finish();
                return;
            }
            usuario = LoginHelper.GetUsuario();
            asyncItensLista(ws => ws.GetItensListaComprasEVNODOR(usuario, lista.id_lista));
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Saved as JSON so OnCreate can put the user back into LoginHelper.
            if (usuario != null)
            {
                outState.PutString("savedUsuario", JsonConvert.SerializeObject(usuario));
            }

            base.OnSaveInstanceState(outState);
        }
    }
}
