/*
 * Shows the signed-in user's shopping lists and lets them create new ones. OnStart fetches the
 * lists from the API on a worker thread and posts the result to the UI thread. The result fills a
 * ListView, shows an empty state, sends the user to login, or opens a retry dialog. Creating a
 * list goes through the CriarListaFragment sheet and then asyncCadastrarLista, which reloads the
 * lists on success. When a host fills itensToAdd, each successful load reopens the create sheet so
 * the new list is saved with those items and options.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using RaltaTor.Models.Repositories;
using AndroidX.Fragment.App;

namespace RaltaTor.Fragments
{
    public class EVNODORListaComprasFragment : AndroidX.Fragment.App.Fragment
    {
        public EVNODORListaComprasFragment()
        {
            // Keeps this instance across configuration changes, so fields such as itensToAdd and
            // cancelLoad keep their values.
            RetainInstance = true;
        }

        ISharedPreferences preferences;
        LoginHelper loginHelper;
        Usuario usuario;

        ProgressBar loader;
        LinearLayout listaVazia;
        ListView listaListasCompra;
        Button btnNovaLista;
        Button btnNovaLista2;

        /// <summary>
        /// Pending items to put into the next created list. While non-null, each successful load
        /// opens the create sheet automatically, and they are cleared only after a create call
        /// returns "ok".
        /// </summary>
        public List<TblPedidoItens> itensToAdd;
        public List<TblPedidoItensOpcoesEVNODOR> opcoesToAdd;

        /// <summary>
        /// Set by OnActivityResult so the OnStart that follows returning from login does not start
        /// another load.
        /// </summary>
        bool cancelLoad;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.evnodor_lista_compras, null);

            // loginHelper and preferences are set here and are needed by both the load and create
            // calls, so those calls can only run after the view is created.
            loginHelper = new LoginHelper(Activity);
            usuario = loginHelper.GetUsuario();
            preferences = PreferenceManager.GetDefaultSharedPreferences(Activity.Application);

            //Instanciando componentes de interface
            loader = view.FindViewById<ProgressBar>(Resource.Id.loader);
            listaVazia = view.FindViewById<LinearLayout>(Resource.Id.listaVazia);
            listaListasCompra = view.FindViewById<ListView>(Resource.Id.listaListasCompra);
            btnNovaLista = view.FindViewById<Button>(Resource.Id.btnNovaLista);
            btnNovaLista2 = view.FindViewById<Button>(Resource.Id.btnNovaLista2);

            //Actions
            btnNovaLista.Click += delegate
            {
                // A new sheet is built on each tap, and its OnConfirmed handler captures this
                // instance so it can dismiss it.
                CriarListaFragment bottomSheetFragment = new CriarListaFragment();
                bottomSheetFragment.Show(Activity.SupportFragmentManager, "criarLista");
                bottomSheetFragment.OnConfirmed += delegate (string nomeLista)
                {
                    //Mostrando Loader
                    loader.Visibility = ViewStates.Visible;
                    // The list and empty state are hidden while the create call runs; the reload
                    // that follows success decides what to show again.
                    listaVazia.Visibility = ViewStates.Gone;
                    listaListasCompra.Visibility = ViewStates.Gone;

                    bottomSheetFragment.Dismiss();

                    // Not awaited; the result is handled entirely inside asyncCadastrarLista.
                    asyncCadastrarLista(nomeLista);
                };
            };
            btnNovaLista2.Click += delegate
            {
                // The second button only plays a short fade and then reuses the first button's
                // handler, so both open the same sheet.
                btnNovaLista2.StartAnimation(new Android.Views.Animations.AlphaAnimation(1, 0.8f));
                btnNovaLista.PerformClick();
            };

            return view;
        }

        /// <summary>
        /// Runs on every start, including returning from a list's detail screen, so the lists are
        /// fetched again each time unless cancelLoad is set.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            //CARREGA API - START
            if (!cancelLoad)
            {
                loader.Visibility = ViewStates.Visible;
                // Reads the user again because the stored login may have changed since the view
                // was created.
                usuario = loginHelper.GetUsuario();
                asyncGetListasCompra();  
            }
        }

        public async Task asyncGetListasCompra()
        {
            // The network call and parsing run off the UI thread; every view change is posted back
            // to the main thread, and dropped when the fragment has left its activity meanwhile.
            await Task.Run(() =>
            {
                var ws = new UsuariosApp(loginHelper);
                // Blocking on .Result is done on the Task.Run worker thread, not the UI thread.
                var response = ws.GetListasCompraEVNODOR(usuario, preferences.GetString("subdominio", "")).Result;

                try
                {
                    // Template for JsonConvert, giving the expected shape: a status string plus
                    // the lists.
                    var definition = new { retorno = "", listas = new List<ListasCompra>() };
                    var data = JsonConvert.DeserializeAnonymousType(response, definition);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (Activity == null) return;
                        // Clears the stored user and opens login with request code 1; the outcome
                        // comes back through OnActivityResult.
                        if (data.retorno == "unauthorized")
                        {
                            loginHelper.ClearUsuario(Activity.Application);
                            StartActivityForResult(new Intent(Activity, typeof(LoginActivity)), 1);
                        }
                        else if (data.retorno == "ok")
                        {
                            //Update Usuario
                            usuario = loginHelper.GetUsuario();

                            loader.Visibility = ViewStates.Gone;
                            // With no lists, only the empty state is shown; pending items still
                            // open the create sheet.
                            if (data.listas.Count == 0)
                            {
                                listaVazia.Visibility = ViewStates.Visible;
                                if (itensToAdd != null)
                                    btnNovaLista.PerformClick();
                            }
                            else
                            {
                                ListaListasCompraAdapter adapter = new ListaListasCompraAdapter(Activity, data.listas);
                                // pos indexes data.listas, which is the same list given to the
                                // adapter. The chosen list is sent to the detail activity as JSON
                                // in the "listaJson" extra.
                                adapter.OnRowClick += (pos) =>
                                {
                                    ListasCompra selecao = data.listas[pos];
                                    Intent intent = new Intent(Activity, typeof(ListasCompraItensActivity));
                                    intent.PutExtra("listaJson", JsonConvert.SerializeObject(selecao));
                                    StartActivity(intent);
                                };

                                listaListasCompra.Adapter = adapter;
                                listaListasCompra.Visibility = ViewStates.Visible;

                                listaVazia.Visibility = ViewStates.Gone;
                                if (itensToAdd != null)
                                    btnNovaLista.PerformClick();
                            }
                        } else {
                            // Any other status, including a missing one, shows a retry dialog that
                            // cannot be cancelled; the retry runs the whole load again.
                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(Activity);
                            dialog.SetTitle("Falha na conexão");
                            dialog.SetCancelable(false);
                            dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            dialog.SetPositiveButton("Tentar novamente", (object sender, DialogClickEventArgs e) =>
                            {
                                asyncGetListasCompra();
                            });
                            dialog.Show();

                        }
                    }, null);
                }
                catch (Exception e)
                {
                    // Covers failures while parsing the response. Code inside the posted callbacks
                    // runs later on the UI thread, outside this try.
                    ExceptionTracking.logException("Fragments.EVNODORListaComprasFragment: asyncGetListasCompra", e);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (Activity == null) return;
                        Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this.Activity);
                        dialog.SetTitle("Falha na conexão");
                        dialog.SetCancelable(false);
                        dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        dialog.SetPositiveButton("Tentar novamente", (object s, DialogClickEventArgs e) =>
                        {
                            asyncGetListasCompra();
                        });
                        dialog.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// Sends the name together with itensToAdd and opcoesToAdd, which are null when the user
        /// creates an empty list from the button. It follows the same status handling as the load.
        /// </summary>
        public async Task asyncCadastrarLista(string nomeLista)
        {
            await Task.Run(() =>
            {
                var ws = new UsuariosApp(loginHelper);
                var response = ws.TryCadastrarListaCompraEVNODOR(usuario, preferences.GetString("subdominio", ""), nomeLista, itensToAdd, opcoesToAdd).Result;

                try
                {
                    var definition = new { retorno = "" };
                    var data = JsonConvert.DeserializeAnonymousType(response, definition);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (Activity == null) return;
                        if (data.retorno == "unauthorized")
                        {
                            loginHelper.ClearUsuario(Activity.Application);
                            // Request code 2, which is also handled by OnActivityResult.
                            StartActivityForResult(new Intent(Activity, typeof(LoginActivity)), 2);
                        }
                        else if (data.retorno == "ok")
                        {

                            // Cleared, in the activity's intent too, before reloading so neither
                            // the reload nor a later visit to the tab opens the create sheet again.
                            itensToAdd = null;
                            opcoesToAdd = null;
                            Activity.Intent.RemoveExtra("itensJson");
                            asyncGetListasCompra();

                        }
                        else
                        {
                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this.Activity);
                            dialog.SetTitle("Falha na conexão");
                            dialog.SetCancelable(false);
                            dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            dialog.SetPositiveButton("Tentar novamente", (object sender, DialogClickEventArgs e) =>
                            {
                                // The retry sends the same name and the current pending items
                                // again.
                                asyncCadastrarLista(nomeLista);
                            });
                            dialog.Show();
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Fragments.EVNODORListaComprasFragment: asyncCadastrarLista", e);
                    Application.SynchronizationContext.Post(_ =>
                    {
                        if (Activity == null) return;
                        Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this.Activity);
                        dialog.SetTitle("Falha na conexão");
                        dialog.SetCancelable(false);
                        dialog.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        dialog.SetPositiveButton("Tentar novamente", (object sender, DialogClickEventArgs e) =>
                        {
                            asyncCadastrarLista(nomeLista);
                        });
                        dialog.Show();
                    }, null);
                }
            });
        }

        /// <summary>
        /// The request and result codes are not checked. cancelLoad is set first so OnStart skips
        /// reloading, and the host must be MainActivity so the bottom bar can be switched to tab 0.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            cancelLoad = true;

            ((MainActivity)Activity).bottomBar.SelectTabAtPosition(0, true);
        }

    }
}
