/*
 * Shows the signed-in user's orders. On creation it either sends the user to the login screen or
 * starts loading the orders, and login results come back through OnActivityResult under request
 * code 1. Loading runs on a worker thread and posts each outcome to the UI thread, which hides the
 * loader and shows either the empty-list view or a list adapter. An unauthorized reply clears the
 * stored user and reopens login under the same request code, so a successful login restarts the
 * load and a cancelled one closes this screen. Every failure shows a non-cancelable dialog whose
 * only button repeats the load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Newtonsoft.Json;
using RaltaTor.Adapters;
using RaltaTor.Api;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace RaltaTor.Activities
{
    [Activity(Theme = "@style/MyTheme.Base", Icon = "@mipmap/ic_launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MeusPedidosActivity : AppCompatActivity
    {
        LoginHelper LoginHelper;
        /// <summary>
        /// Cached signed-in user sent with each orders request; null at creation means nobody is
        /// signed in, which routes to login instead of loading.
        /// </summary>
        Usuario usuario;
        LinearLayout listaVazia;
        ProgressBar loader;
        ListView listaPedidos;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Meus_pedidos);

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            CrashAnalyticsPush.Start();

            // Sets both the formatting and the UI culture of the UI thread to pt-BR, so
            // culture-dependent formatting done on this thread uses Brazilian conventions.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("PT-BR");

            LoginHelper = new LoginHelper(this);
            usuario = LoginHelper.GetUsuario();

            listaVazia = FindViewById<LinearLayout>(Resource.Id.listaVazia);
            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            listaPedidos = FindViewById<ListView>(Resource.Id.listaPedidos);

            LinearLayout btnFazerPedido = FindViewById<LinearLayout>(Resource.Id.fazerPedidoBtn);

            ImageView btnBack = FindViewById<ImageView>(Resource.Id.btnBack);
            btnBack.Click += delegate
            {
                OnBackPressed();
            };

            btnFazerPedido.Click += delegate
            {
                // Opening the order search screen doesn't finish this one, so going back from it
                // returns to this list.
                Intent intent = new Intent(this, typeof(EVNODORBuscaActivity));
                StartActivity(intent);
            };

            if (usuario == null)
            {
                // VAMOS FAZER LOGIN!
                StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
            }
            else
            {
                // CARREGA OS PEDIDOS
                asyncGetPedidos();
            }
        }

        /// <summary>
        /// Being async void, it can't be awaited: it returns to the caller at the first await, and
        /// all results surface only through UI posts.
        /// </summary>
        public async void asyncGetPedidos()
        {
            await Task.Run(() =>
            {
                UsuariosApp api = new UsuariosApp(LoginHelper);

                // Blocking on Result here holds a pool thread, not the UI thread, because the
                // whole body runs inside Task.Run.
                String json = api.GetPedidos(this.usuario).Result;

                try
                {
                    // Template that gives DeserializeAnonymousType the expected shape: a retorno
                    // status string plus the pedidos list.
                    var jsonType = new
                    {
                        retorno = "",
                        pedidos = new List<Pedidos>()
                    };

                    var response = JsonConvert.DeserializeAnonymousType(json, jsonType);

                    // Views and dialogs may only be touched on the UI thread, so every outcome is
                    // posted through the application's synchronization context.
                    Application.SynchronizationContext.Post(delegate
                    {
                        if (response.retorno == "unauthorized")
                        {
                            // The stored session is dropped before reopening login, so the
                            // returning user is read fresh in OnActivityResult.
                            LoginHelper.ClearUsuario(this.Application);
                            StartActivityForResult(new Intent(this, typeof(LoginActivity)), 1);
                        }
                        else if (response.retorno != "ok")
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Atenção!");
                            builder.SetCancelable(false);
                            builder.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
                            builder.SetPositiveButton("Tentar novamente", delegate (object sender, DialogClickEventArgs e) {
                                asyncGetPedidos();
                            });
                            builder.Show();
                        }
                        else
                        {
                            usuario = LoginHelper.GetUsuario();
                            loader.Visibility = ViewStates.Gone;
                            // With zero orders only the placeholder is shown and the list keeps no
                            // adapter; for example, an ok reply with an empty pedidos array
                            // reaches this branch.
                            if (response.pedidos.Count == 0)
                            {
                                listaVazia.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                listaPedidos.Adapter = new ListaPedidosAdapter(this, response.pedidos);
                            }
                        }
                    }, null);
                }
                catch (Exception e)
                {
                    ExceptionTracking.logException("Activities.MeusPedidosActivity: asyncGetPedidos", e);

                    Application.SynchronizationContext.Post(_ =>
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetTitle("Falha na conexão");
                        alert.SetCancelable(false);
                        alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet.");
                        alert.SetPositiveButton("Tentar novamente", (senderAlert, args) =>
                        {
                            asyncGetPedidos();
                        });

                        //run the alert in UI thread to display in the screen  
                        alert.Show();
                    }, null);
                }
            });
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Request code 1 is used both for the first login and for re-login after an
            // unauthorized reply; success reloads the user and the orders.
            if (requestCode == 1 && resultCode == Result.Ok)
            {
                usuario = LoginHelper.GetUsuario();
                asyncGetPedidos();

            }
            else if (requestCode == 1)
            {
                // Any non-OK result from login closes this screen, since there is no user whose
                // orders could be shown.
                Finish();
            }
        }
    }
}
